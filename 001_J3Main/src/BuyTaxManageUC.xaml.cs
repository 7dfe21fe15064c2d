/*
 * Lists purchase tax invoices (buy_tax_m with their buy_tax_d amounts summed) for the login office
 * and a write-date range, or one invoice chosen through SetResult, and deletes the focused
 * invoice. SetResult either shows an existing invoice or first issues invoices from a purchase
 * slip's lines that have no invoice yet, one invoice per tax type, using the date and options
 * entered in BuyTaxPrintWindow. m_findTaxIndex is the state the calls share: while it is nonzero,
 * RefreshSheet ignores the date and customer filters, and the query button sets it back to zero.
 * If SetResult runs before the first query, it only records the index, and the query in
 * ContentRendered uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 매입 세금계산서 (buy_tax_m / buy_tax_d). 매입 전표 관리와 임의발행 화면이 SetResult 로 계산서를 보이게 하거나,
    /// 아직 계산서가 없는 매입 전표의 계산서를 발행(BuyTaxPrintWindow 에서 작성일자 등을 받음)하게 한다. 삭제는 발행을 되돌린다.
    /// </summary>
    public partial class BuyTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Holds the grid rows from the last query, keyed by midx. It stays null until a query
        /// returns a table, and SetResult uses that to tell whether the sheet has been filled yet.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>조회할 계산서 하나 (0 : 작성일자/거래처 조건으로 조회)</summary>
        private int m_findTaxIndex;

        /// <summary>
        /// Holds this user's settings for the form. Its ID also selects the grid layout settings in
        /// the constructor.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public BuyTaxManageUC()
        {
            InitializeComponent();

            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            CustomersFindWindow.Params ccodeparam = new CustomersFindWindow.Params("");
            ccodeparam.BizMode = BizMode.BUY;
            fbCustomers.Parms = ccodeparam;
            // Sets the range to the current month. For example, on the 17th, AddDays(1 - 17) gives
            // the 1st, and the next line adds one month less one day to reach the last day, such
            // as the 31st or the 28th/29th.
            dtpDate.SelectedDate1 = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            dtpDate.SelectedDate2 = dtpDate.SelectedDate1.AddMonths(1).AddDays(-1);

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ_ONLY_NO_CHECKBOX);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("total", GVar.ConfigDB.OptAmtDecNum, false, false, true);
        }

        /// <summary>
        /// The view permission is checked here, before any data is read. Without it the panel
        /// closes and never queries.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false))
            {
                Close();
                return;
            }

            RefreshSheet();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// Only unmodified keys act. They click the buttons, so the same handlers (including the
        /// delete permission check) run as for a mouse click.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
            switch (e.Key)
            {
                case Key.F4: ControlsUtil.PerformClick(btnDel); e.Handled = true; break;
                case Key.F5: ControlsUtil.PerformClick(btnQuery); e.Handled = true; break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); e.Handled = true; break;
            }
        }

        /// <summary>
        /// _isTaxIssued 이면 계산서 _taxIndex 를 보여 준다. 아니면 매입 전표 _transDealIndex 의 계산서를 발행하고
        /// 발행한 계산서를 보여 준다.
        /// </summary>
        public void SetResult(int _transDealIndex, int _taxIndex, bool _isTaxIssued)
        {
            // An invoice that has not been issued yet is issued first. If nothing was issued (no
            // lines, dialog cancelled, or the first group failed), the sheet is left as it is.
            if (!_isTaxIssued)
            {
                _taxIndex = IssueFromSlip(_transDealIndex);
                if (_taxIndex <= 0) return;
            }

            m_findTaxIndex = _taxIndex;
            // 아직 그려지기 전이면 ContentRendered 에서 조회한다.
            if (m_dtTable != null) RefreshSheet();
        }

        /// <summary>
        /// 매입 전표에서 아직 계산서가 없는 줄들로 과세구분(tax_type : 0 면세, 1 과세, 2 영세)마다 계산서 하나(한 줄 :
        /// "첫 품명 외 n건", 공급가액/부가세 합계)를 만들고, 그 줄들에 계산서 번호(taxno)를 적는다. 발행한 첫 계산서 번호,
        /// 발행하지 않았으면 0.
        /// </summary>
        private int IssueFromSlip(int _midx)
        {
            // The line query only takes lines whose taxno is NULL, so lines that already have an
            // invoice are never issued again.
            DataRow slip = GVar.Db.GetDataRow("buy_m", "midx", _midx.ToString(), true);
            DataTable lines = GVar.Db.GetDataTable("SELECT pname, sup_amt, vat, tax_type FROM buy_d WHERE midx = @midx AND taxno IS NULL ORDER BY seq",
                new[] { GVar.Db.CreateDbParameter("@midx", _midx) }, false);
            if (slip == null || lines == null || lines.Rows.Count == 0)
            {
                MsgBox.ShowInformation("계산서를 발행할 매입 자료가 없습니다.");
                return 0;
            }

            BuyTaxPrintWindow wnd = new BuyTaxPrintWindow() { Owner = this.Owner };
            wnd.ShowDialog();
            // Only a dialog result of 1 continues. Any other result issues nothing and returns 0.
            if (wnd.M_iResult != 1) return 0;

            int firstTaxIndex = 0;
            // Groups follow the order in which each tax type first appears in seq order. For
            // example, lines with tax types 1, 1, 0 give two invoices: type 1 with two lines, then
            // type 0. The returned number is the first invoice made.
            foreach (var group in lines.Rows.Cast<DataRow>().GroupBy(line => Convert.ToInt32(line["tax_type"])))
            {
                // 계산서 마스터 : 청구 0 / 영수 1, 카드 1 / 현금 2 / 그 외 0, 전자는 승인번호 자리표시 (임의발행과 같은 값)
                SaleTaxMstTable mst = new SaleTaxMstTable(GVar.Db, BizMode.BUY);
                DataRow rowM = mst.GetNewRow(GVar.Db.GetEmptyDataTable("buy_tax_m"));
                rowM["ocode"] = slip["ocode"];
                rowM["immd_yn"] = 0;
                rowM["tax_type"] = group.Key;
                rowM["ccode"] = slip["ccode"];
                rowM["writedate"] = wnd.dtpWriteDate.DateTime;
                rowM["blank"] = 0;
                rowM["remarks"] = wnd.txtRemarks.Text;
                rowM["recved_yn"] = (wnd.rdoBillType_Receipt.IsChecked == true) ? 1 : 0;
                rowM["card_yn"] = (wnd.rdoCard.IsChecked == true) ? 1 : (wnd.rdoCash.IsChecked == true) ? 2 : 0;
                rowM["etax_appv_no"] = (wnd.rdoEtax.IsChecked == true) ? "0000000000" : "";
                rowM["data_creator"] = GVar.LoginUser.UserCode;
                rowM["data_updater"] = GVar.LoginUser.UserCode;
                // Each group is written on its own, without a shared transaction. A failure
                // returns the first invoice number issued so far, or 0, and invoices from earlier
                // groups stay in place.
                if (!mst.InsertRow(rowM)) return firstTaxIndex;
                // The new invoice number is read back from the master row after the insert, and
                // the detail row and the slip lines use it.
                int taxIndex = Convert.ToInt32(rowM["midx"]);

                SaleTaxDetTable det = new SaleTaxDetTable(GVar.Db, BizMode.BUY);
                DataRow rowD = det.GetNewRow(GVar.Db.GetEmptyDataTable("buy_tax_d"));
                rowD["midx"] = taxIndex;
                rowD["dealdate"] = slip["dealdate"];
                // Makes one detail line per invoice. For example, names "A", "B", "C" give "A 외
                // 2건", and a single line keeps its name unchanged.
                rowD["pname"] = group.First()["pname"] + (group.Count() > 1 ? string.Format(" 외 {0}건", group.Count() - 1) : "");
                rowD["sup_amt"] = group.Sum(line => Convert.ToDouble(line["sup_amt"]));
                rowD["vat"] = group.Sum(line => Convert.ToDouble(line["vat"]));
                rowD["data_creator"] = GVar.LoginUser.UserCode;
                rowD["data_updater"] = GVar.LoginUser.UserCode;
                // If the detail insert fails, the master that was just inserted is removed, so no
                // invoice is left without a line.
                if (!det.InsertRow(rowD, null))
                {
                    mst.DeleteEmptyMaster(taxIndex);
                    return firstTaxIndex;
                }

                // 줄들에 계산서 번호를 적지 못하면 다시 발행되지 않도록 계산서를 지운다.
                if (GVar.Db.ExecuteNonQuery("UPDATE buy_d SET taxno = @taxno WHERE midx = @midx AND taxno IS NULL AND tax_type = @tax_type",
                    new[] { GVar.Db.CreateDbParameter("@taxno", taxIndex), GVar.Db.CreateDbParameter("@midx", _midx), GVar.Db.CreateDbParameter("@tax_type", group.Key) }) <= 0)
                {
                    // The detail row is deleted before the master, so that DeleteEmptyMaster finds
                    // the master empty.
                    GVar.Db.ExecuteDeleteN("buy_tax_d", "midx", taxIndex);
                    mst.DeleteEmptyMaster(taxIndex);
                    MsgBox.ShowError("매입데이터 업데이트중 오류가 발생했습니다.");
                    return firstTaxIndex;
                }
                if (firstTaxIndex == 0) firstTaxIndex = taxIndex;
            }

            // The success message appears only when every group was issued.
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC);
            return firstTaxIndex;
        }

        private void RefreshSheet()
        {
            // Sums the detail rows per invoice. The LEFT JOIN keeps invoices that have no detail
            // rows, and the INNER JOIN with customers shows only invoices whose ccode matches a
            // customer.
            string sql = "SELECT m.midx, m.writedate, m.ccode, c.comp_name, m.remarks"
                + ", SUM(d.sup_amt) AS sup_amt, SUM(d.vat) AS vat, SUM(d.sup_amt + d.vat) AS total"
                + " FROM (buy_tax_m m INNER JOIN customers c ON m.ccode = c.code)"
                + " LEFT JOIN buy_tax_d d ON m.midx = d.midx";
            var ps = new List<DbParameter>();
            // A single invoice is shown by number only. The office, dates and customer are not
            // applied.
            if (m_findTaxIndex > 0)
            {
                sql += " WHERE m.midx = @midx";
                ps.Add(GVar.Db.CreateDbParameter("@midx", m_findTaxIndex));
            }
            else
            {
                sql += " WHERE m.ocode = @ocode AND m.writedate BETWEEN @from AND @to";
                ps.Add(GVar.Db.CreateDbParameter("@ocode", GVar.LoginUser.OfficeCode));
                // Only the date parts are passed, and BETWEEN includes both ends, so the whole
                // last day is covered.
                ps.Add(GVar.Db.CreateDbParameter("@from", dtpDate.SelectedDate1.Date));
                ps.Add(GVar.Db.CreateDbParameter("@to", dtpDate.SelectedDate2.Date));
                if (fbCustomers.Code != "")
                {
                    sql += " AND m.ccode = @ccode";
                    ps.Add(GVar.Db.CreateDbParameter("@ccode", fbCustomers.GetCodeToInt()));
                }
            }
            // Groups by every column that is not summed, and orders the rows by write date, then
            // by invoice number.
            sql += " GROUP BY m.midx, m.writedate, m.ccode, c.comp_name, m.remarks ORDER BY m.writedate, m.midx";

            m_dtTable = GVar.Db.GetDataTable(sql, ps.ToArray(), false);
            // Keys the table by midx. The delete handler later passes that midx to DataRowDelete.
            if (m_dtTable != null) GVar.Db.CreateTablePrimaryKey(m_dtTable, "midx");
            dataGrid1.ItemsSource = m_dtTable;

            // A null table means the query failed. The "no rows" message is shown only for a
            // successful empty result.
            if (m_dtTable != null && m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The query button always returns to searching by date and customer, dropping any
            // single invoice set by SetResult.
            m_findTaxIndex = 0;
            RefreshSheet();
        }

        /// <summary>
        /// 초점 계산서를 지운다 (매출 세금계산서의 발행취소와 같이) : 매입 줄의 계산서 번호를 풀고 계산서와 회계전표를 지운다.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL)) return;

            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, Title) == MessageBoxResult.No) return;

            // DeleteTax reports success, and separately whether the accounting voucher was left
            // behind. A left voucher still counts as a deleted invoice and only adds a message.
            int midx = Convert.ToInt32(drv["midx"]);
            bool isVoucherLeft;
            if (!new SaleTaxMstTable(GVar.Db, BizMode.BUY).DeleteTax(midx, out isVoucherLeft))
            {
                FloatMsg.Show("발행취소중 오류가 발생하였습니다!", this);
                return;
            }
            if (isVoucherLeft) MessageBox.Show("회계전표 삭제시 오류가 발생하였습니다.");
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            // Removes the row from the local table without querying again.
            GVar.Db.DataRowDelete(m_dtTable, midx);

            // 열린 매입 전표 관리는 다시 읽어야 풀린 줄을 지울 수 있다.
            SaleManageUC ucPanel = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("SaleManageUC_" + BizMode.BUY, false) as SaleManageUC;
            // Only a panel marked as already refreshed is flagged. Other states are left as they
            // are.
            if (ucPanel != null && ucPanel.NeedRefreshState == RefreshState.ALREADY_REFRESHED)
                ucPanel.NeedRefreshState = RefreshState.JUST_NEED_REFRESH;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Re-runs the query after a customer lookup. This also clears any single-invoice search.
        /// </summary>
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            ControlsUtil.PerformClick(btnQuery);
        }
    }
}
