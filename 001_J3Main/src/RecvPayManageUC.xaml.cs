/*
 * Lists the login office's receive (SALE) or payment (BUY) entries for a date range and an
 * optional customer, leaving out dealtype 4, and lets the user add, edit and delete them. Each
 * query rebuilds m_dtTable keyed on nidx. Add and edit open RecvPaySaveWindow with callbacks that
 * re-read single rows through the same SELECT as the query and either append them or overwrite
 * them in m_dtTable, so the grid updates without a full requery. Delete checks rights, the closing
 * date, the tax number and a confirmation. It then calls RecvPaySaveWindow.DeleteEntry and removes
 * the row locally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 입금(매출 : receive) / 출금(매입 : payment) 관리. 탭 이름은 "RecvPayManageUC_SALE", "RecvPayManageUC_BUY" 이며,
    /// 입출금 전표(RecvPaySaveWindow)와 계산서 발행 화면이 이 이름으로 찾아 거래처를 바꾸거나 줄을 새로 읽게 한다.
    /// 상계(dealtype 4)는 상계 관리(RecvPaySlipManageUC)가 맡는다.
    /// </summary>
    public partial class RecvPayManageUC : MdiChildCommon
    {
        private BizMode m_bizMode;
        /// <summary>
        /// "payment" for BUY and "receive" otherwise; it is pasted into the FROM clause of
        /// GetSqlSelect and used for the row lookup in btnDel_Click.
        /// </summary>
        private string MainTable;
        /// <summary>
        /// Used only once, in Window_Loaded; 0 or a negative value clears the customer filter.
        /// </summary>
        private int m_ccode;
        /// <summary>
        /// Null until a query returns a table; the row refresh and delete helpers return early
        /// while it is null.
        /// </summary>
        private DataTable m_dtTable;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <param name="_bizMode">SALE : 입금, BUY : 출금</param>
        /// <param name="_ccode">처음 조회할 거래처 (0 : 전체)</param>
        public RecvPayManageUC(BizMode _bizMode, int _ccode)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            m_ccode = _ccode;
            this.Name = _bizMode.ToString();
            MainTable = (_bizMode == BizMode.BUY) ? "payment" : "receive";
            Title = (_bizMode == BizMode.BUY) ? "출금 관리" : "입금 관리";
            ControlsUtil.SetDocumentPanelBackground(backPanel, _bizMode, true);

            // The key joins the class name and the mode, e.g. "RecvPayManageUC_SALE", so each mode
            // keeps its own form and grid settings. The grid config is looked up by the form
            // config's ID, so it must be created after it.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode);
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
            ccodeparam.BizMode = m_bizMode;
            ccodeparam.Ocode = GVar.LoginUser.OfficeCode;
            fbCustomers.Parms = ccodeparam;
            SetCustomer(m_ccode);

            // 이번 달 1일 ~ 말일
            dtpDate.SelectedDate1 = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            dtpDate.SelectedDate2 = dtpDate.SelectedDate1.AddMonths(1).AddDays(-1);

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.CustomColumnChooser);
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("total", GVar.ConfigDB.OptPriceDecNum, false, false, true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Uses the same key as the config. Without view rights the tab closes before the first
            // query runs.
            if (!GVar.Auth.CheckAuth(this.GetType().Name + "_" + m_bizMode, AuthorityType.VIEW_OR_USE, false))
            {
                this.Close();
                return;
            }

            // The first query runs here, after rendering, so the grid opens on the current month
            // and the starting customer.
            ControlsUtil.PerformClick(btnQuery);
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any Ctrl, Shift or Alt combination is left to other handlers.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
            switch (e.Key)
            {
                case Key.F2: ControlsUtil.PerformClick(btnAdd); e.Handled = true; break;
                case Key.F3: ControlsUtil.PerformClick(btnEdit); e.Handled = true; break;
                case Key.F4: ControlsUtil.PerformClick(btnDel); e.Handled = true; break;
                case Key.F5: ControlsUtil.PerformClick(btnQuery); e.Handled = true; break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); e.Handled = true; break;
            }
        }

        /// <summary>
        /// 거래처를 바꾸어 다시 조회 (이미 열린 탭을 입출금 전표에서 부를 때)
        /// </summary>
        public void RefreshDataTable(int _ccode)
        {
            // A _ccode of 0 or less clears the finder, so the query that follows covers all
            // customers.
            SetCustomer(_ccode);
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// 한 줄(_nidx)을 다시 읽어 그리드에 덮어쓴다. 목록에 없는 줄은 _isAddNew 일 때만 더한다.
        /// </summary>
        public void RefreshBridgeSheetRow(int _nidx, bool _isAddNew)
        {
            // Before the first query there is no table to update.
            if (m_dtTable == null) return;

            // Rows.Find needs the primary key set in btnQuery_Click; without a key DataTable
            // throws MissingPrimaryKeyException.
            if (m_dtTable.Rows.Find(_nidx) != null)
            {
                RefreshSheetRow(_nidx.ToString(), SaveMode.EDIT);
            }
            else if (_isAddNew)
            {
                RefreshSheetRow(_nidx.ToString(), SaveMode.ADDNEW);
            }
        }

        private void SetCustomer(int _ccode)
        {
            if (_ccode <= 0)
            {
                fbCustomers.ClearTextAndCode();
                return;
            }

            // If the customer row is not found, the finder keeps whatever customer it showed
            // before.
            DataRow row = GVar.Db.GetDataRow("customers", "code", _ccode.ToString(), true);
            if (row != null)
            {
                fbCustomers.SetTextCode(_ccode.ToString(), row["comp_name"].ToString());
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            string sql = GetSqlSelect();
            // BETWEEN is inclusive at both ends, and both bounds are plain dates.
            sql += " WHERE m.ocode = @ocode AND m.dealtype <> 4 AND m.dealdate BETWEEN @from AND @to";
            var ps = new List<DbParameter> {
                GVar.Db.CreateDbParameter("@ocode", GVar.LoginUser.OfficeCode),
                GVar.Db.CreateDbParameter("@from", dtpDate.SelectedDate1.Date),
                GVar.Db.CreateDbParameter("@to", dtpDate.SelectedDate2.Date) };
            // An empty code means no customer filter.
            if (fbCustomers.Code != "")
            {
                sql += " AND m.ccode = @ccode";
                ps.Add(GVar.Db.CreateDbParameter("@ccode", fbCustomers.GetCodeToInt()));
            }
            sql += " ORDER BY m.dealdate, m.nidx";

            m_dtTable = GVar.Db.GetDataTable(sql, ps.ToArray(), false);
            if (m_dtTable == null) return;
            // RefreshBridgeSheetRow finds rows by nidx through this key.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "nidx");
            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        private string GetSqlSelect()
        {
            // The inner joins drop entries whose customer is missing or whose dealtype has no name
            // in code_dictionary category 6. The left join keeps entries without a charge employee
            // (charge_name is null). RefreshSheetRow reuses this SELECT so re-read rows have the
            // grid's columns.
            return "SELECT m.nidx, m.dealdate, m.ccode, c.comp_name, m.dealtype, d.name AS dealtypename"
                + ", m.amount, m.dc, m.total, m.submemo, m.remarks, e.name AS charge_name"
                + " FROM ((" + MainTable + " m INNER JOIN customers c ON m.ccode = c.code)"
                + " INNER JOIN code_dictionary d ON (m.dealtype = d.code AND d.cate_code = 6))"
                + " LEFT JOIN employees e ON m.charge_code = e.code";
        }

        private void RefreshSheetRow(string _nidx, SaveMode _saveMode)
        {
            // int.Parse throws on a non-numeric string; callers pass nidx values taken from rows.
            DataTable dt = GVar.Db.GetDataTable(GetSqlSelect() + " WHERE m.nidx = @nidx", new[] { GVar.Db.CreateDbParameter("@nidx", int.Parse(_nidx)) }, false);
            DataRow drow = dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
            // A row no longer in the database, or a missing table, changes nothing.
            if (drow == null || m_dtTable == null) return;

            if (_saveMode == SaveMode.ADDNEW)
            {
                // ImportRow appends at the end, so index Rows.Count - 1 is the new row and it
                // becomes selected.
                m_dtTable.ImportRow(drow);
                dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
            }
            else
            {
                GVar.Db.DataRowOverwrite(drow, m_dtTable);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // RefreshSheetRow matches the (string, SaveMode) handler shape, so the dialog can
            // report saved rows back with their mode.
            new RecvPaySaveWindow(SaveMode.ADDNEW, m_bizMode)
            {
                Owner = this.Owner,
                IsShowContinue = true,
                CallerHandler = RefreshSheetRow,
            }.ShowDialog();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Null when no row has focus, including an empty grid.
            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            string nidx = drv["nidx"].ToString();
            // RefreshBridgeSheetRow is passed as the callback so rows the dialog reports that are
            // not yet listed get appended. DeleteHandler drops rows deleted from the dialog.
            bool? dresult = new RecvPaySaveWindow(SaveMode.EDIT, m_bizMode)
            {
                Owner = this.Owner,
                Nidx = nidx,
                CallerHandler = RefreshBridgeSheetRow,
                DeleteHandler = DeleteWindowHandler,
            }.ShowDialog();

            // Only a true result re-reads the edited row; false or null leaves the grid as it is.
            if (dresult == true)
            {
                RefreshSheetRow(nidx, SaveMode.EDIT);
            }
        }

        /// <summary>
        /// 수정 중에 복합결제로 나누어 저장한 줄들도 그리드에 보인다.
        /// </summary>
        private void RefreshBridgeSheetRow(string _nidx, SaveMode _saveMode)
        {
            // Ignores _saveMode and always allows adding. While editing nidx 10, a report for 10
            // overwrites that row and a report for a new nidx 11 appends it.
            RefreshBridgeSheetRow(int.Parse(_nidx), true);
        }

        /// <summary>
        /// 초점 줄을 지운다 (삭제 권한이 있을 때, 마감일 이후이고 계산서가 발행되지 않은 줄만). 거래처 잔액, 어음, 포인트는 입출금 전표의 삭제와 같이 되돌린다.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name + "_" + m_bizMode, AuthorityType.DEL, false)) return;

            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }

            string nidx = drv["nidx"].ToString();
            // Re-reads the entry from MainTable so dealdate and taxno are current. A null row
            // (already gone) stops here.
            DataRow row = GVar.Db.GetDataRow(MainTable, "nidx", nidx, true);
            if (row == null) return;
            // 마감체크 (상계 관리의 삭제와 같이)
            if (DateTime.Compare((DateTime)row["dealdate"], GVar.ConfigDB.LastClosingDate) <= 0)
            {
                // Compare <= 0 refuses entries dated on or before LastClosingDate, so an entry
                // dated exactly on the closing date is refused too.
                MessageBox.Show(string.Format("마감일({0:yyyy-MM-dd}) 이전의 데이터기 때문에 변경, 등록 및 삭제할 수 없습니다.\n\n[마감해제] 후 처리가 가능합니다.",
                    GVar.ConfigDB.LastClosingDate), "확인");
                return;
            }
            // Any non-empty taxno blocks the delete.
            if (row["taxno"].ToString() != "")
            {
                MsgBox.ShowInformation("(세금)계산서가 발행된 입금건은 삭제를 할 수 없습니다.", "");
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, Title) == MessageBoxResult.No) return;

            // On false the grid is left unchanged.
            if (RecvPaySaveWindow.DeleteEntry(row, nidx, m_bizMode))
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                // Reuses the dialog's delete callback; that callback does not read the SaveMode
                // argument.
                DeleteWindowHandler(nidx, SaveMode.EDIT);
            }
        }

        /// <summary>
        /// 입출금 전표에서 삭제한 줄을 그리드에서도 뺀다.
        /// </summary>
        private void DeleteWindowHandler(string _nidx, SaveMode _saveMode)
        {
            if (m_dtTable != null)
            {
                GVar.Db.DataRowDelete(m_dtTable, int.Parse(_nidx));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // Queries whatever the value of succ, so a cleared or failed lookup also reruns the
            // list.
            ControlsUtil.PerformClick(btnQuery);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handling Return keeps the grid from moving to the next row before the edit window
            // opens.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }
    }
}
