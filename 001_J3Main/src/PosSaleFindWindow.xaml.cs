/*
 * Lets a POS operator search offline-POS sales slips, and optionally receivable payments, for the
 * login office, then act on the focused row: change payment, return the whole slip, return and
 * re-register, copy the sale, cancel a receivable payment, or issue a cash receipt. RefreshSheet
 * builds one Access-style SQL string from the filter controls, binds the result to the main grid,
 * and SetBigo then fills each row's note. Moving the focused row loads that row's item lines and
 * payment lines into the two side grids. The action validators read m_dtTable_receipt and store
 * the focused row's midx and receivetype in ResultMasterIdx and M_iReceiveType, which the later
 * steps depend on. Returns stage negated copies in the m_dtTable_M_* tables, insert them, and try
 * to delete what was inserted when a later step fails; the caller reads DialogResult,
 * ResultMasterIdx and returnType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using DevExpress.Xpf.Grid;
using MjLib;
using System.ComponentModel;
using J3Main.UserControls;
using J3Main.BaseClasses;
using MjWpfControls;
using DevExpress.Xpf.Core;

using J3Main.DbObject;
using J3Main.Modules;
using MjWpfForms;

namespace J3Main
{
    public partial class PosSaleFindWindow : Window
    {
        #region Property
        /// <summary>
        /// The caller sets these before showing the window; Window_ContentRendered fills the
        /// customer finder with them when M_Cname is not the empty string, so the first query is
        /// already filtered by that customer.
        /// </summary>
        public int                              M_Ccode { get; set; }
        public string                           M_Cname { get; set; }

        /// <summary>
        /// Starts at -1. The validators overwrite it with the focused row's midx, and successful
        /// actions replace that with the index of the record they created. For a receivetype 1 row
        /// it holds a receive nidx rather than a sale_m midx.
        /// </summary>
        public int                              ResultMasterIdx { get; private set; }
        /// <summary>
        /// Copied from the row's receivetype column: 0 for a sale slip row, 1 for a
        /// receivable-payment row from the UNION branch of RefreshSheet.
        /// </summary>
        public int                              M_iReceiveType { get; private set; }
        /// <summary>
        /// Set by InsertSaleMst to the midx of the negative slip that a full return, or a return
        /// before re-registration, has just inserted.
        /// </summary>
        public int ResultMinusMasterIdx { get; private set; }//전체반품번호
        #endregion
        

        #region  Variant
        /// <summary>
        /// Set once in the constructor to sale_m and sale_d and spliced into the master and detail
        /// SQL strings.
        /// </summary>
        private readonly string MST_TABLE_NAME;
        private readonly string DET_TABLE_NAME;

        /// <summary>
        /// Main grid rows, item lines of the focused slip, and payment lines of the focused row.
        /// The validators treat m_dtTable_receipt as the payments of the focused row, so it is only
        /// meaningful after dataGrid1_CurrentItemChanged has run for that row.
        /// </summary>
        private DataTable m_dtTable;
        private DataTable m_dtTable_det;
        private DataTable m_dtTable_receipt;

        /// <summary>
        /// Staging tables for the records about to be inserted or updated. They are created empty
        /// from a "where midx = -1" or "where nidx = -1" query to get the schema, then filled with
        /// one master row, negated detail rows, or one receive row. Several methods read their
        /// Rows[0] in turn.
        /// </summary>
        private DataTable m_dtTable_M_SaleMst;
        private DataTable m_dtTable_M_SaleDet;
        private DataTable m_dtTable_M_Receipt;

        private SaleMstTable m_dbSaleMst;
        private SaleDetTable m_dbSaleDet;
        private RecvPayTable m_dbReceipt;

        /// <summary>
        /// Fixed to SALE; it is passed to the customer finder and the receive helpers, and its enum
        /// text becomes the window's Name.
        /// </summary>
        private BizMode m_bizMode;

        /// <summary>
        /// Per-user settings: m_cfgForm keeps the two checkbox states between sessions, and
        /// m_cfgGrid keeps the layout applied to the three grids.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Copied from the point add-on flag in Window_Loaded, and read by InitSpread to hide the
        /// usepoint column.
        /// </summary>
        private bool m_bPointUseYn;
        #endregion

        //결제 변경, 전체반품, 반품후재등록, 판매복사, 미수금입금취소
        public PosFindSlipReturnType returnType; 

        /// <summary>
        /// Builds the table helpers for sale mode and loads the user settings. The grid config is
        /// keyed by m_cfgForm.GetID(), so the form config has to be loaded first.
        /// </summary>
        public PosSaleFindWindow()
        {
            InitializeComponent();

            // -1 stands for no chosen slip until a validator or DataSelect sets it.
            ResultMasterIdx = -1;

            M_iReceiveType = 0; 

            m_bizMode = BizMode.SALE;
            this.Name = m_bizMode.ToString();

            MST_TABLE_NAME = "sale_m";
            DET_TABLE_NAME = "sale_d";

            m_dbSaleMst = new SaleMstTable(GVar.Db, BizMode.SALE);
            m_dbSaleDet = new SaleDetTable(GVar.Db, BizMode.SALE);
            m_dbReceipt = new RecvPayTable(GVar.Db);

            // The form config is looked up by the class name, so every PosSaleFindWindow shares
            // one set of saved settings per user.
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }
        #region 초기화
        /// <summary>
        /// Runs the shared load step, reads the point flag, builds the controls, then restores the
        /// two checkboxes and fills the employee-type combo. The point flag must be set before
        /// InitControls, because InitSpread reads it to decide whether the usepoint column stays
        /// visible.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                // 오류발생시 폼그대로 휴면시켜 모듈이 정리되게 한 후 폼 닫기
                Close();
                return;
            }

            // Must be assigned before InitControls runs, because InitSpread reads it.
            m_bPointUseYn = GVar.ConfigDB.AddonPointManage;//Point사용하는지 안하는지

            if (InitControls() == false)
            {
                // 오류발생시 폼그대로 휴면시켜 모듈이 정리되게 한 후 폼 닫기
                Close();
                return;
            }

            // 미수금입금 포함 체크 설정
            if (m_cfgForm.GetValue("chkMisuReceive", false.ToString()) == false.ToString())
            {
                // The setting is stored as the text of IsChecked. A missing key defaults to the
                // text of false, so the box starts unchecked; any other stored text checks it.
                chkMisuReceive.IsChecked = false;
            }
            else
            {
                chkMisuReceive.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkNoReceipt", false.ToString()) == false.ToString())
            {
                chkNoReceipt.IsChecked = false;
            }
            else
            {
                chkNoReceipt.IsChecked = true;
            }


            // Index 0 filters by the customer's charge_code and index 1 by the charge_code on the
            // sale line or receive row; RefreshSheet switches on SelectedIndex, so this order must
            // match.
            List<KeyValuePair<int, string>> lst = new List<KeyValuePair<int, string>>();

            lst.Add(new KeyValuePair<int, string>(0, "담당:"));
            lst.Add(new KeyValuePair<int, string>(1, "처리:"));
            CmbUserType.ItemsSource = lst;
            // This first selection has no removed items, so CmbUserType_SelectionChanged returns
            // early and no query runs during load.
            CmbUserType.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs after the first render: it fills in the caller's customer, focuses the date range
        /// and runs the first query. Because the customer is set before RefreshSheet, that query is
        /// already filtered by it.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (M_Cname != "")
            {
                fbCustomer.SetTextCode(M_Ccode, M_Cname);
            }

            termDate.Focus();

            RefreshSheet();
        }
        #endregion

        /// <summary>
        /// Saves the form settings and the column layout of all three grids, so the next window
        /// opens with the same layout.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);

            // Grid Layout 저장
            dataGrid1.MjSaveLayout();
            dataGrid_P.MjSaveLayout();
            dataGrid_R.MjSaveLayout();
        }

        /// <summary>
        /// F5 queries, F8 exports and Esc closes, by clicking the matching buttons. A key pressed
        /// with any modifier returns unhandled and goes on to the focused control.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;
                case Key.Escape: // ESC 키 처리
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Only a left double-click selects the row; other buttons fall through to the grid.
        /// </summary>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            ControlsUtil.PerformClick(btnSelect);
        }

        /// <summary>
        /// Enter is marked handled before the click, so the grid does not also move to the next
        /// row; the focused row is returned through btnSelect.
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {      
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }

        /// <summary>
        /// Reloads both side grids for the newly focused main row. A sale row (receivetype 0) loads
        /// its sale_d lines and the receive rows whose dealidx is its midx. A payment row
        /// (receivetype 1) has no lines, so the items grid is cleared and the receive row with that
        /// nidx is loaded. Example: midx 120, receivetype 0 reads sale_d where midx = 120 and
        /// receive where dealidx = 120.
        /// </summary>
        private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            // Changes whose event args carry no RoutedEvent are ignored, so the side grids keep
            // their rows.
            if (e.RoutedEvent == null)
            {
                return;
            }

            DataRowView drv = e.NewItem as DataRowView;
            
            if (drv == null)
            {
                return;
            }

            if(m_dtTable_det != null)
            {
                m_dtTable_det.Dispose();
            }

            if(m_dtTable_receipt != null)
            {
                m_dtTable_receipt.Dispose();
            }

            // Both columns come from the SELECT in RefreshSheet. For payment rows midx holds the
            // receive nidx, which is why the branch below passes true to look up by nidx.
            int Midx = int.Parse(drv.Row["midx"].ToString());
            int iRYn = int.Parse(drv.Row["receivetype"].ToString());

            if (iRYn == 0)
            {
                RefreshSheet_Det(Midx);
                RefreshSheet_Receive(Midx, false);
            }
            else
            {
                // Cleared so the items grid shows nothing for a payment row and no later code sees
                // a disposed table.
                m_dtTable_det = null;

                dataGrid_P.ItemsSource = m_dtTable_det;

                RefreshSheet_Receive(Midx, true);
            }
        }
        #region 각 버튼이벤트
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any radio button, including the row-limit choice, re-runs the query at once.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// Re-queries only when the customer lookup succeeded; a failed lookup leaves the grid as
        /// it was.
        /// </summary>
        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            if (!succ)
            {
                return;
            }

            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// Enter runs the query and keeps the cursor in the deal-number box for the next number;
        /// other keys go to the shared focus-moving helper.
        /// </summary>
        private void txtDealListNum_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
                txtDealListNum.Focus();
                return;
            }

            ControlsUtil.MyMoveFocus(sender, e);
        }
        // 거래번호 있을 경우 기간, 거래처 리스트에서 제외
        private void txtDealListNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The box counts as empty only when its text is the empty string. The early return
            // skips the assignments when the controls already have the wanted state; the employee
            // finder stays enabled because RefreshSheet applies its filter either way.
            bool bEnabled = (txtDealListNum.Text == string.Empty);

            if (termDate.IsEnabled == bEnabled) return;
            termDate.IsEnabled = bEnabled; 
            fbCustomer.IsEnabled = bEnabled;
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
        /// <summary>
        /// A change with no removed items is the initial selection, so it does not start a query.
        /// </summary>
        private void cmbReceiptYn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbTaxYn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// The employee type only affects the query when an employee code is set, so without one
        /// the change is not re-queried.
        /// </summary>
        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            if (fbEmployees.Code != string.Empty)
            {
                ControlsUtil.PerformClick(btnQuery);
            }
        }

        /// <summary>
        /// Re-queries after every employee lookup, whatever succ is.
        /// </summary>
        private void fbEmployees_AfterFind(object sender, bool succ)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        #endregion

        #region ControlInit, InitSpread
        /// <summary>
        /// Sets the date range to today, gives the customer finder sale-mode parameters, applies
        /// the Default theme to the two finders and styles the grids. It returns true in every
        /// case, so Window_Loaded's failure branch is not reached from here.
        /// </summary>
        private bool InitControls()
        {
            termDate.ToDay();

            CustomersFindWindow.Params fc = new CustomersFindWindow.Params(string.Empty);

            fc.BizMode = m_bizMode;
            fbCustomer.Parms = fc;


            // 컨트롤 테마 변경
            ThemeManager.SetThemeName(fbCustomer, "Default");
            ThemeManager.SetThemeName(termDate, "Default");

            InitSpread();


            return true;
        }
        /// <summary>
        /// Applies the saved grid style and the configured decimal places to the numeric columns.
        /// The column names must match the aliases in RefreshSheet, RefreshSheet_Det and
        /// RefreshSheet_Receive.
        /// </summary>
        private void InitSpread()
        {
            // 그리드 컬럼 타입 (일반형)
            dataGrid1.SetMjStyle(m_cfgGrid, this);
            dataGrid_P.SetMjStyle(m_cfgGrid, this);
            dataGrid_R.SetMjStyle(m_cfgGrid, this);

            dataGrid1.SetColumnTypeNumber("cnt", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("cash_amount", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("card_amount", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("usepoint", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptAmtDecNum);

            dataGrid_P.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid_P.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum);

            dataGrid_R.SetColumnTypeNumber("total", GVar.ConfigDB.OptAmtDecNum);

            // Without the point add-on, usepoint is hidden and removed from the column chooser, so
            // the user cannot show it again.
            if(m_bPointUseYn == false)
            {
                dataGrid1.Columns.GetColumnByFieldName("usepoint").Visible = false;
                dataGrid1.Columns.GetColumnByFieldName("usepoint").ShowInColumnChooser = false;
            }

        }

        #endregion

        #region 메인그리드 조회(RefreshSheet)
        /// <summary>
        /// Rebuilds the main grid. The SQL has two parts: sales slips with their payment totals
        /// and, when enabled, unlinked receivable payments, joined by UNION ALL and sorted
        /// together. After loading, SetBigo adds the notes.
        /// </summary>
        private void RefreshSheet()
        {

            // A deal number is stored as 12 characters without hyphens, so text shorter than 12 is
            // rejected. A typed "2401150001" (10 characters) is refused, while a 14-character
            // value with hyphens passes and has the hyphens removed below.
            if (txtDealListNum.Text != string.Empty && txtDealListNum.Text.Length < 12)
            {
                MsgBox.ShowInformation("거래번호 전체를 다 입력해야 조회가능합니다.");
                txtDealListNum.Focus();
                return;
            }

            // The side grids are cleared because their rows belong to the row that was focused in
            // the old result.
            dataGrid_P.ItemsSource = null;
            dataGrid_R.ItemsSource = null;

            this.Cursor = System.Windows.Input.Cursors.Wait;

            // Innermost, one row per slip: sale_m joined to sale_d and customers and grouped, so
            // cnt is the number of detail lines and tot_amt their sum. Left-joining receive on
            // dealidx gives one row per payment. The outer GROUP BY sums the payments back into
            // one row per slip.
            StringBuilder sb = new StringBuilder();

            // 거래번호별로 합계 (결제일반(0) 미수금입금(1)에 대해서 UNION ALL 후 다시 재 정렬함) 

            sb.Append(" select ");
            // MID and & cut the 12-character dealnum into a 6-4-2 form with hyphens. The
            // data_created time is formatted as hours and minutes.
            sb.Append(" a.dealdate, FORMAT(a.data_created,'hh-nn') as dealtime, ");
            sb.Append(" mid(a.dealnum,1,6) & '-' & mid(a.dealnum,7,4) & '-' & mid(a.dealnum,11,2) AS  dealnum, ");
            sb.Append(" a.comp_name as compname, a.cnt, a.tot_amt,");
            sb.Append(" sum(a.amount1) as cash_amount, sum(a.amount2) as card_amount,");
            sb.Append(" sum(a.dc) as dc, SUM(a.usepoint) as usepoint,");
            sb.Append(" SUM(a.amount1) + SUM(a.amount2) + SUM(a.dc) + SUM(a.usepoint) as amount,");
            // bigo is an empty placeholder that SetBigo fills in. receivetype 0 marks sale rows so
            // the grid handlers and validators can tell them from payment rows.
            sb.Append(" '' as bigo, a.midx, a.ccode, 0 as receivetype");
            sb.Append(" from (");
            sb.Append(" select ");
            sb.Append(" a.*, b.dealidx,");
            // A missing payment (null dealtype) becomes 10, which is neither 0 nor 1, so it adds
            // nothing. dealtype 0 goes to cash and 1 to card. Example: payments of 3000 (type 0)
            // and 7000 (type 1) on a 10000 slip give cash 3000, card 7000, amount 10000.
            sb.Append(" IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 0 , b.amount, 0) as amount1,");
            sb.Append(" IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 1 , b.amount, 0) as amount2,");
            sb.Append(" IIF(ISNULL(b.dc), 0, b.dc) as dc, IIF(ISNULL(b.usepoint), 0, b.usepoint) as usepoint");
            sb.Append(" from ");
            sb.Append(" (select ");
            sb.Append(" m.dealdate, m.data_created, m.dealnum, count(*) as cnt, sum(d.tot_amt) as tot_amt, m.midx, m.ccode, c.comp_name, c.comp_alias");
            sb.AppendFormat(" from (({0} as m", MST_TABLE_NAME);
            sb.AppendFormat(" inner join {0} as d on m.midx = d.midx)", DET_TABLE_NAME);
            sb.Append(" inner join customers as c on m.ccode = c.code)");
            sb.Append(" where ");
            // Only slips entered through the offline POS path are listed.
            sb.Append(" m.input_type = " + (int)DataInputPath.OFFLINE_POS);

            if (txtDealListNum.Text != string.Empty)
            {

                // A deal number replaces the date and customer filters. Hyphens are removed to
                // match the stored form, and single quotes are doubled because the value is
                // spliced into the SQL text.
                sb.AppendFormat(" And m.dealnum = '{0}'", txtDealListNum.Text.Replace("-", "").Replace("'", "''"));

            }
            else
            {
                // Both ends are taken from the range control's texts as date literals, and BETWEEN
                // includes both ends.
                sb.AppendFormat(" And m.dealdate BETWEEN #{0}# AND #{1}#", termDate.Text1, termDate.Text2);

                if (fbCustomer.Code != string.Empty)
                {
                    sb.AppendFormat(" AND m.ccode = {0}", fbCustomer.Code);
                }
            }
            // The office filter is applied in every case, so only the login user's office is
            // listed.
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);

            if (fbEmployees.Code != string.Empty)
            {
                // Index 0 compares the customer's charge_code and index 1 the detail line's
                // charge_code. Another index adds no employee filter.
                int iIndex = CmbUserType.SelectedIndex;

                switch (iIndex)
                {
                    case 0://담당
                        sb.AppendFormat(" AND c.charge_code = {0}", fbEmployees.Code);
                        break;
                    case 1://처리
                        sb.AppendFormat(" AND d.charge_code = {0}", fbEmployees.Code);
                        break;
                }
            }


            sb.Append(" group by m.dealdate, m.data_created, m.dealnum, m.midx, m.ccode, c.comp_name, c.comp_alias) as a");
            // The left join keeps slips with no receive rows; their payment columns become 0
            // through the ISNULL guards above.
            sb.Append(" left join receive as b on a.midx = b.dealidx) as a");
            sb.Append(" group by a.dealdate, a.data_created, a.dealnum, a.cnt, a.tot_amt, a.midx, a.ccode, a.comp_name, a.comp_alias");

            // Keeps only slips whose payments, discounts and points add up to zero. A slip with no
            // receive row qualifies, and so does one whose 5000 payment is cancelled by a -5000
            // receive row on the same slip.
            if (chkNoReceipt.IsChecked == true && chkNoReceipt.IsChecked != null)
            {
                sb.Append(" having SUM(a.amount1) + SUM(a.amount2) + SUM(a.dc) + SUM(a.usepoint) = 0");
            }

            // The payment branch is added only when 미수금입금 포함 is checked, 입금없는 건만 is unchecked
            // and no deal number is searched.
            // A null IsChecked on the second box also leaves the branch out.
            if (chkMisuReceive.IsChecked == true && chkMisuReceive.IsChecked != null && chkNoReceipt.IsChecked == false && txtDealListNum.Text == string.Empty)
            {

                // Payment rows take the same 15 columns in the same order as the sale rows: cnt
                // and tot_amt are 0, dealnum is the literal '미수금 입금', midx carries the receive
                // nidx, and receivetype is 1. This column order is what the positional ORDER BY
                // below relies on.
                sb.Append(" UNION ALL ");
                sb.Append(" SELECT a.dealdate, a.dealtime, a.dealnum, a.compname, a.cnt, a.tot_amt, a.cash_amount,  ");
                sb.Append(" a.card_amount, a.dc, a.usepoint, a.amount, a.bigo, a.midx, a.ccode, a.receivetype  ");
                sb.Append(" FROM ( ");
                sb.Append(" SELECT  ");
                sb.Append(" a.dealdate, a.dealtime, a.dealnum, a.comp_name AS compname,  ");
                sb.Append(" 0 as cnt,  0 as tot_amt, SUM(a.amount1) AS cash_amount, SUM(a.amount2) AS card_amount,  ");
                sb.Append(" SUM(a.dc) AS dc, SUM(a.usepoint) AS usepoint, SUM(a.amount1) + SUM(a.amount2) + SUM(a.dc) + SUM(a.usepoint) AS amount, '' AS bigo,  ");
                sb.Append(" a.nidx as  midx, a.code as ccode, 1 as receivetype ");
                sb.Append(" FROM  ");
                sb.Append(" (SELECT  ");
                sb.Append(" r.nidx, ");
                sb.Append(" r.dealdate, ");
                sb.Append(" c.comp_name,  ");
                sb.Append(" FORMAT(r.data_created,'hh-nn') AS dealtime, '미수금 입금' as dealnum, ");
                sb.Append(" IIF(IIF(ISNULL(r.dealtype), 10, r.dealtype) = 0 , r.amount, 0) AS amount1, ");
                sb.Append(" IIF(IIF(ISNULL(r.dealtype), 10, r.dealtype) = 1 , r.amount, 0) AS amount2, ");
                sb.Append(" IIF(ISNULL(r.dc), 0, r.dc) AS dc, IIF(ISNULL(r.usepoint), 0, r.usepoint) AS usepoint, c.code ");
                sb.Append(" FROM receive as r  ");
                sb.Append(" INNER JOIN customers as c on r.ccode = c.code ");
                sb.Append(" WHERE r.input_type = " + (int)DataInputPath.OFFLINE_POS);
                sb.AppendFormat(" And r.dealdate BETWEEN #{0}# AND #{1}#", termDate.Text1, termDate.Text2);
                if (fbCustomer.Code != string.Empty)
                {
                    sb.AppendFormat(" AND r.ccode = {0}", fbCustomer.Code);
                }
                
                sb.AppendFormat(" AND r.ocode = {0}", GVar.LoginUser.OfficeCode);

                if (fbEmployees.Code != string.Empty)
                {
                    int iIndex = CmbUserType.SelectedIndex;

                    switch (iIndex)
                    {
                        case 0://담당
                            sb.AppendFormat(" AND c.charge_code = {0}", fbEmployees.Code);
                            break;
                        case 1://처리
                            sb.AppendFormat(" AND r.charge_code = {0}", fbEmployees.Code);
                            break;
                    }
                }

                // A payment with a null or zero dealidx is tied to no slip, so it counts as a
                // receivable payment; receive rows on a slip are already counted in the first
                // part.
                sb.Append(" AND (r.dealidx is null or r.dealidx = 0)) AS a ");
                sb.Append(" group by a.dealdate, a.dealtime, a.dealnum, a.comp_name, a.nidx, a.code ");
                sb.Append(" ) AS a ");
                sb.Append(" WHERE a.dealnum <> '' ");
            }

            // The positions refer to dealdate, dealtime and dealnum (newest first), then
            // receivetype and midx in ascending order, so on equal date, time and number a sale
            // row comes before a payment row.
            sb.Append(" order by 1 desc,2 desc, 3 desc, 15, 13");

            string sSql = sb.ToString();

            // With rdoLimit0 checked the result is cut to 10 rows by the database helper's limit
            // wrapper.
            if (rdoLimit0.IsChecked == true && rdoLimit0.IsChecked != null)
            {
                sSql = GVar.Db.MakeSqlLimit(sSql, 10);// 최대갯수 제한
            }

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();//이전글 먼저 삭제
            }

            // The grid is rebound to the new table, and the previous table has already been
            // disposed.
            m_dtTable = GVar.Db.GetDataTable(sSql);

            dataGrid1.ItemsSource = m_dtTable;

            // On an empty result only a floating message appears and SetBigo is skipped; otherwise
            // the grid takes focus so the arrow keys and Enter work at once.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_FIND_FAIL);
            }
            else
            {
                dataGrid1.View.Focus();
                SetBigo();
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        #region 비고 설정
        /// <summary>
        /// Fills bigo on every main row with one receive query per row. A sale row looks up receive
        /// by dealidx and a payment row by nidx. The rows are accepted afterwards, so the edit does
        /// not stay as a pending change on the bound table.
        /// </summary>
        private void SetBigo()
        {
            string sSql;

            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                string bigo = "";
                DataRow dr = m_dtTable.Rows[i];

                // The cast of midx to int assumes the column is typed int in the query result;
                // receivetype is parsed from text instead.
                if (int.Parse(dr["receivetype"].ToString()) == 0)
                {
                    sSql = "select submemo, ret_pair_nidx from receive where dealidx = " + (int)dr["midx"] + " order by nidx";

                    DataTable dt = GVar.Db.GetDataTable(sSql); 

                    // No payment leaves the note empty. One payment shows its submemo, prefixed
                    // with "[반품]" when ret_pair_nidx is nonzero (that is, it has been paired with
                    // a reversal). An empty memo on an unpaired payment leaves the note empty.
                    if (dt.Rows.Count == 0)
                    {
                        bigo = "";
                    }
                    else if (dt.Rows.Count == 1)
                    {
                        if (int.Parse(dt.Rows[0]["ret_pair_nidx"].ToString()) == 0)
                        {
                            if (dt.Rows[0]["submemo"].ToString() != "")
                            {
                                bigo = dt.Rows[0]["submemo"].ToString();
                            }
                        }
                        else
                        {
                            if (dt.Rows[0]["submemo"].ToString() != "")
                            {
                                bigo = "[반품]" + dt.Rows[0]["submemo"].ToString();
                            }
                            else
                            {
                                bigo = "[반품]";
                            }
                        }
                    }
                    else
                    {
                        // With several payments the note starts with "[복합결제]" and adds each memo
                        // followed by a space. Example: memo "A" unpaired and an empty memo paired
                        // gives "[복합결제]A [반품] ".
                        bigo = "[복합결제]";

                        for (int a = 0; a < dt.Rows.Count; a++)
                        {
                            if (int.Parse(dt.Rows[a]["ret_pair_nidx"].ToString()) == 0)
                            {
                                if (dt.Rows[a]["submemo"].ToString() != "")
                                {
                                    bigo = bigo + dt.Rows[a]["submemo"].ToString() + " ";
                                }
                            }
                            else
                            {
                                if (dt.Rows[a]["submemo"].ToString() != "")
                                {
                                    bigo = bigo + "[반품]" + dt.Rows[a]["submemo"].ToString() + " ";
                                }
                                else
                                {
                                    bigo = bigo + "[반품] ";
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Payment rows use the same rules, but a single paired row is tagged
                    // "[미수금입금취소]"; with several rows the paired ones are still tagged "[반품]".
                    sSql = "select submemo, ret_pair_nidx from receive where nidx = " + (int)dr["midx"] + " order by nidx";

                    DataTable dt = GVar.Db.GetDataTable(sSql);

                    if (dt.Rows.Count == 0)
                    {
                        bigo = "";
                    }
                    else if (dt.Rows.Count == 1)
                    {
                        if (int.Parse(dt.Rows[0]["ret_pair_nidx"].ToString()) == 0)
                        {
                            if (dt.Rows[0]["submemo"].ToString() != "")
                            {
                                bigo = dt.Rows[0]["submemo"].ToString();
                            }
                        }
                        else
                        {
                            if (dt.Rows[0]["submemo"].ToString() != "")
                            {
                                bigo = "[미수금입금취소]" + dt.Rows[0]["submemo"].ToString();
                            }
                            else
                            {

                                bigo = "[미수금입금취소]";
                            }
                        }
                    }
                    else
                    {
                        bigo = "[복합결제]";

                        for (int a = 0; a < dt.Rows.Count; a++)
                        {
                            if (int.Parse(dt.Rows[a]["ret_pair_nidx"].ToString()) == 0)
                            {
                                if (dt.Rows[a]["submemo"].ToString() != "")
                                {
                                    bigo = bigo + dt.Rows[a]["submemo"].ToString() + " ";
                                }
                            }
                            else
                            {
                                if (dt.Rows[a]["submemo"].ToString() != "")
                                {
                                    bigo = bigo + "[반품]" + dt.Rows[a]["submemo"].ToString() + " ";
                                }
                                else
                                {
                                    bigo = bigo + "[반품] ";
                                }
                            }
                        }
                    }
                }
                // AcceptChanges keeps the grid's DataTable free of pending edits after the note is
                // written.
                dr["bigo"] = bigo;
                dr.AcceptChanges();
            }
        }
        #endregion

        #region 서브 그리드 조회
        //  (메인그리드 상세 판매내역)
        private void RefreshSheet_Det(int _iMidx)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // Lists the slip's lines in seq order with product codes. The inner join on product_m
            // drops any line whose pcode has no product row.
            string sSql = @" SELECT s.pname, s.pnorm, s.qty, s.tot_amt, p.code1, p.code2, p.pce_bcode1 FROM sale_d as s " +
                @"  INNER JOIN product_m as p on s.pcode = p.code " +
                @"  where " +
                @"  s.midx = " + _iMidx +
                @" order by seq ";

            if (m_dtTable_det != null)
            {
                m_dtTable_det.Dispose();//이전글 먼저 삭제
            }

            m_dtTable_det = GVar.Db.GetDataTable(sSql);

            dataGrid_P.ItemsSource = m_dtTable_det;

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        //  (메인그리드 결제 및 외상처리내역)
        private void RefreshSheet_Receive(int _iMidx, bool _bRYn)
        {
            //  dealtypename        
            //  amount                  
            //  submemo                    
            //  remarks

            this.Cursor = System.Windows.Input.Cursors.Wait;

            string sSql = "";
            string sTmp = "";

            // A payment row is found by its own nidx and a sale slip by the dealidx of its receive
            // rows.
            if (_bRYn)
            {
                sTmp = "m.nidx";
            }
            else
            {
                sTmp = "m.dealidx";
            }

            // The three UNION parts give one row for each payment, one more when it has a discount
            // (labelled '할인') and one more when it used points (labelled '포인트'). Ordering by nidx
            // and then sorttype keeps each payment's extra rows right after it. Example: nidx 10
            // with amount 9000 and dc 1000 gives a 9000 row followed by a 1000 discount row.
            sSql = " SELECT a.dealtypename, a.submemo, a.amount as total, a.remarks, a.nidx  FROM ";
            sSql += " (SELECT 1 as sorttype, d.name AS dealtypename, m.submemo, m.amount, m.remarks, m.nidx ";
            sSql += " FROM ((receive m ";
            sSql += " INNER JOIN customers c ON m.ccode = c.code) ";
            // The join on code_dictionary category 6 supplies the payment-type name; a receive row
            // whose dealtype has no entry in that category appears in none of the three parts.
            sSql += " INNER JOIN code_dictionary d ON (m.dealtype = d.code AND d.cate_code = 6)) ";
            sSql += " WHERE  ";
            sSql += " " + sTmp + " = " + _iMidx;

            sSql += " union all ";

            sSql += " SELECT 2 as sorttype, '할인' AS dealtypename, '' AS submemo, m.dc as amount, '' AS remarks, m.nidx ";
            sSql += " FROM ((receive m ";
            sSql += " INNER JOIN customers c ON m.ccode = c.code) ";
            sSql += " INNER JOIN code_dictionary d ON (m.dealtype = d.code AND d.cate_code = 6)) ";
            sSql += " WHERE  ";
            sSql += " " + sTmp + " = " + _iMidx;
            sSql += " and m.dc <> 0 ";

            sSql += " union all ";

            sSql += " SELECT 3 as sorttype, '포인트' AS dealtypename, '' AS submemo, m.usepoint as amount, '' AS remarks, m.nidx ";
            sSql += " FROM ((receive m ";
            sSql += " INNER JOIN customers c ON m.ccode = c.code) ";
            sSql += " INNER JOIN code_dictionary d ON (m.dealtype = d.code AND d.cate_code = 6)) ";
            sSql += " WHERE  ";
            sSql += " " + sTmp + " = " + _iMidx;
            sSql += " and m.usepoint <> 0 ";
            sSql += " ) AS a ";
            sSql += " ORDER BY a.nidx, a.sorttype ";

            if (m_dtTable_receipt != null)
            {
                m_dtTable_receipt.Dispose();//이전글 먼저 삭제
            }

            m_dtTable_receipt = GVar.Db.GetDataTable(sSql);

            dataGrid_R.ItemsSource = m_dtTable_receipt;

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        #region 판매 및 미수입금 선정(DataSelect)
        /// <summary>
        /// Returns the focused row to the caller without changing any data. returnType keeps
        /// whatever value it already had.
        /// </summary>
        private void DataSelect()
        {
            int iRow = dataview.FocusedRowHandle;

            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            DataRowView dr = dataGrid1.GetRow(iRow) as DataRowView;

            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // Both results are taken from the row; for a payment row ResultMasterIdx is a receive
            // nidx, and the caller tells the two apart by M_iReceiveType.
            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());
            ResultMasterIdx = (int)dr.Row["midx"];
            DialogResult = true;
        }

        #endregion

        #region 결제취소
        //결제변경
        private void btnRecvCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            RecvCancel();

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// Payment change: after validation and confirmation the slip's payments are cancelled, its
        /// POS tax record is removed, and the window closes with RECV_CANCEL so the POS screen can
        /// take the new payment.
        /// </summary>
        private void RecvCancel()
        {
            string message
                = "결제취소가 완료되었습니다." + "\n\n" + "변경할 결제방법으로 포스화면에서 입금처리하시면 됩니다.";

            // RecvCancelValidate sets ResultMasterIdx and M_iReceiveType from the focused row; the
            // steps below use them.
            if (!RecvCancelValidate()) { return; }

            if (MsgBox.ShowYesNo("정말 선택한 판매건에 대해 [결제변경]을 하시겠습니까?" + "\n\n" +
                "※ [결제변경]이란 현금을 카드로 바꾸는 것과 같이" + "\n" + "계산방법을 변경하기 위한 기능입니다." , "결제변경") == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            // 영업 결제정보 등록 (마이너스)

            if (!RecvPayTable.PosUpdateCancel(GVar.Db, ResultMasterIdx))
            {
                // When PosUpdateCancel returns false, RecvMinus(true) is the fallback: it inserts
                // a negative receive row for each open payment on the old slip and marks the
                // original with cancel_flag 1 and the reversal with 2.
                if (!RecvMinus(true))
                {
                    MessageBox.Show("결제취소 중 오류가 발생하였습니다.", "확인"); ;
                    return;
                }
            }

            // 세금계산서등록
            
            SaleTaxTable dbSaleTax = new SaleTaxTable(GVar.Db);
            // Runs once either path has succeeded, so the slip's POS tax record is removed before
            // the window closes.
            dbSaleTax.PosDelTax(GVar.Db, ResultMasterIdx);

            MessageBox.Show(message, "확인");


            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // returnType and DialogResult tell the caller which action finished; DialogResult
            // closes the modal window.
            returnType = PosFindSlipReturnType.RECV_CANCEL;
            DialogResult = true;

        }

        /// <summary>
        /// Checks, in order: a row is focused, it is a sale row, its total is not negative,
        /// payments were loaded and amount is not zero, it is dated today, it is after the last
        /// closing date, and none of its payments has been paired with a reversal. The first
        /// failing check shows its message and returns false.
        /// </summary>
        private bool RecvCancelValidate()
        {
            string que;
            DataTable dt;
            double dTot;
            string dealdate;

            #region 선택페이지검사
            int iRow = dataview.FocusedRowHandle;
            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            DataRowView dr = dataGrid1.GetRow(iRow) as DataRowView;
            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }
            #endregion

            // The two shared fields are set before the checks, so a rejected row still leaves them
            // pointing at it.
            ResultMasterIdx = (int)dr.Row["midx"];
            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());

            dTot = (double)dr.Row["tot_amt"];//전체 합계금액
            dealdate = dr.Row["dealdate"].ToString(); //거래일자

            // 미수금입금 체크
            if (M_iReceiveType == 1)
            {
                MessageBox.Show("미수금 입금은 [결제변경] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 마이너스건 제한
            if (dTot < 0)
            {
                MessageBox.Show("마이너스건은 [결제변경] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 입금액 체크
            if (m_dtTable_receipt == null || m_dtTable_receipt.Rows.Count == 0)
            {
                // m_dtTable_receipt holds the payments loaded for the focused row by
                // dataGrid1_CurrentItemChanged, so an empty table means that row had no payment
                // lines.
                MessageBox.Show("입금액이 없는 건은 [결제변경] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            if (double.Parse(dr.Row["amount"].ToString()) == 0)
            {
                MessageBox.Show("입금액이 없는 건은 [결제변경] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 오늘자 거래 이외 제한 준수
            if (dealdate != DateTime.Today.ToString())
            {
                // Both sides are turned into text, so the row's dealdate must format exactly like
                // DateTime.Today to pass.
                MessageBox.Show("오늘 판매한 자료만 결제변경이 가능합니다." + "\n\n" + "지난일자는 [반품 후 재등록]처리를 하셔야 합니다.", "확인");
                return false;
            }

            //마감체크
            if (DateTime.Compare(DateTime.Parse(dealdate), GVar.ConfigDB.LastClosingDate) <= 0)
            {
                // Compare returning 0 also blocks, so a slip dated exactly on LastClosingDate is
                // treated as closed.
                MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다."
                                + "\r\n" + "처리를 위해선 [마감해제]를 해야 합니다.", "확인");
                return false;
            }

            //취소 및 반품건 검사

            que = "select * from receive where dealidx = " + ResultMasterIdx;
            // A nonzero ret_pair_nidx on any receive row of the slip means a return already paired
            // one of its payments.
            que += " and ret_pair_nidx <> 0"; 

            dt = GVar.Db.GetDataTable(que);

            if(dt.Rows.Count > 0)
            {
                MessageBox.Show("반품건은 처리할 수 없습니다.", "확인");
                return false;
            }

            return true;
        }
        #endregion

        #region 미수금입금(입금)취소
        //미수금입금취소
        private void btnMinusMisu_Click(object sender, RoutedEventArgs e)
        {
            // Cancels a receivable payment by inserting its negative copy. MinusMisuValidate has
            // set M_iReceiveType to 1, so MinusReceive runs no sale rollback if this fails.
            if (!MinusMisuValidate()) { return; }

            //해당일자
            if (MsgBox.ShowYesNo("정말 선택한 미수금입금건에 대해 [취소]을 하시겠습니까?", "미수금입금취소") == System.Windows.MessageBoxResult.No)
            {
                return;
            }
            
            //입금 반품
            if(!MinusReceive()) { return; }

            // After the insert, Rows[0] of the staging table holds the new reversal, so the caller
            // gets the nidx of the cancelling payment rather than the original.
            ResultMasterIdx = (int)m_dtTable_M_Receipt.Rows[0]["nidx"];

            DialogResult = true;
        }
        #endregion

        #region 외상처리취소(미사용)
        //외상처리취소
        private void btnDeleteCredit_Click(object sender, RoutedEventArgs e)
        {
            //외상체크
            if (!CreditDelValidate()) {return;}

            // CreditDelValidate has already asked for confirmation and deleted the receive row, so
            // this only reports and closes.
            MjWpfForms.FloatMsg.Show("외상처리내역이 취소 처리되었습니다.", Owner);
            DialogResult = true;
        }

        /// <summary>
        /// Despite the name, it also asks for confirmation and deletes. It needs a sale row whose
        /// payment lines exist but whose amount is zero, then takes the first receive row on the
        /// slip with cancel_flag 0 and total 0 and deletes it through DeleteRow_Biz.
        /// </summary>
        private bool CreditDelValidate()
        {
            #region 선택페이지검사
            DataRowView dr;
            string que;
            DataTable dt;
            string checkNidx = string.Empty;
            double dTot;

            int iRow = dataview.FocusedRowHandle;
            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            dr = dataGrid1.GetRow(iRow) as DataRowView;
            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }
            #endregion
            ResultMasterIdx = (int)dr.Row["midx"];
            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());
            dTot = (double)dr.Row["tot_amt"];

            #region 특정 페이지 검사
            // 미수금입금 체크
            if (M_iReceiveType == 1)
            {
                MessageBox.Show("미수금 입금은 [외상처리취소] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 마이너스건 제한
            if (dTot < 0)
            {
                MessageBox.Show("마이너스건은 [외상처리취소] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 입금액 체크
            if (m_dtTable_receipt == null || m_dtTable_receipt.Rows.Count == 0)
            {
                MessageBox.Show("외상처리가 없는 건은 [외상처리취소] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // The opposite of the payment-change rule: a nonzero amount means real money was
            // received, so the row is rejected here.
            if (double.Parse(dr.Row["amount"].ToString()) != 0)
            {
                MessageBox.Show("외상처리가 없는 건은 [외상처리취소] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 최종 확인
            if (MsgBox.ShowYesNo("정말 선택한 외상처리건에 대해 [외상처리취소]를 하시겠습니까?", "외상처리취소") == System.Windows.MessageBoxResult.No)
            {
                return false;
            }

            // Only the first matching row's nidx is used; no matching row returns false without a
            // message.
            que = "select nidx from receive ";
            que += " where ";
            que += " dealidx = " + ResultMasterIdx;
            que += " and cancel_flag = 0 ";
            que += " and total = 0 ";

            dt = GVar.Db.GetDataTable(que);

            if (dt != null && dt.Rows.Count > 0)

            {

                checkNidx = dt.Rows[0]["nidx"].ToString();

            }

            else

            {

                return false;

            }

            if (checkNidx == "")//미수금처리 없는 건
            {
                return false;
            }

            // 영업 결제정보 등록 (0 으로 미수금 등록)
            if (!m_dbReceipt.DeleteRow_Biz(checkNidx, false, BizMode.SALE, true))
            {
                return false;
            }
            #endregion

            return true;
           

        }
        #endregion

        #region 전체반품
        //전체 반품
        private void btnMinusAll_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            MinusAll();

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Full return: validation, confirmation, a negative copy of the slip, then negative copies
        /// of its payments. On success ResultMasterIdx points at the negative slip, an optional tax
        /// record is saved for it, and the window closes with MINUS_ALL.
        /// </summary>
        private void MinusAll()
        {
            if (!MinusAllValidate()) { return; }

            if (MsgBox.ShowYesNo("정말 선택한 판매건에 대해 [전체반품]을 하시겠습니까?", "전체반품") == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            //판매등록
            if (!MinusSale()) { return; }//마이너스 판매 및 확인

            //입금처리
            if (!MinusReceive()) { return; }//마이너스 입금 및 확인

            // ResultMasterIdx changes from the original slip to the negative slip here, so the tax
            // record and the caller both see the new one.
            ResultMasterIdx = (int)m_dtTable_M_SaleMst.Rows[0]["midx"];

            //세금계산서 자동저장
            if (GVar.ConfigDB.GetValue("POS_SAVE_TAX", false.ToString()) == true.ToString())
            {
                // The tax record is saved only when the POS_SAVE_TAX setting's text equals the
                // text of true.
                SaleTaxTable dbSaleTax = new SaleTaxTable(GVar.Db);
                dbSaleTax.PosSaveTax(GVar.Db, ResultMasterIdx);
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            returnType = PosFindSlipReturnType.MINUS_ALL;

            DialogResult = true;
        }
        #region -판매등록
        /// <summary>
        /// Stages the negative master and lines, inserts the master (which also hands its new midx
        /// to the staged lines), then inserts the lines. Only a failure while inserting lines
        /// starts RollBackSale.
        /// </summary>
        private bool MinusSale()
        {
            if (!MinusSaleMst()) { return false; }//마이너스 자료 조회
            if (!MinusSaleDet()) { return false; }//마이너스 자료 조회
            if (!InsertSaleMst()) { return false; }//마이너스 판매 확인
            if (!InsertSaleDet()) //마이너스 판매 등록
            {
                MessageBox.Show("처리도중 오류가 발생했습니다. 처리된 자료를 원위치(롤백)시킵니다." + "\n" + "\n" +
                    "확인버튼 클릭후 잠시만 기다려 주십시오", "확인");
                
                // The staged master row now holds the midx given at insert, so the rollback
                // targets the negative slip and not the original.
                if (!RollBackSale((int)m_dtTable_M_SaleMst.Rows[0]["midx"]))
                {
                    MessageBox.Show("롤백도중 오류가 발행했습니다." + "\n" + "\n"
                                      + "매출전표등록창에서 해당건을 직접삭제바랍니다.", "확인");
                }
                return false;
            }//검증 실패 시


            return true;
        }
        /// <summary>
        /// Deletes the negative slip's lines by seq and then removes the master once it is empty.
        /// It stops and returns false at the first line that fails validation or deletion, so later
        /// lines stay in place.
        /// </summary>
        private bool RollBackSale(int _midx)//전체반품 시 매출전표 오류
        {
            {
                // The seq values are copied from the staged lines, which kept the original slip's
                // seq numbers.
                string[] Seqs = new string[m_dtTable_M_SaleDet.Rows.Count];
                int i = 0;

                for (int r = 0; r < m_dtTable_M_SaleDet.Rows.Count; r++)
                {
                    Seqs[i++] = m_dtTable_M_SaleDet.Rows[r]["seq"].ToString();
                }
                for (i = 0; i < Seqs.Length; i++)
                {
                    if (!m_dbSaleDet.IsValidDelete(_midx.ToString(), Seqs[i]))
                    {
                        if (m_dbSaleDet.LastInvalidErrMessage != string.Empty)
                        {
                            MessageBox.Show(m_dbSaleDet.LastInvalidErrMessage);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("알수 없는 오류 발생!");
                        }
                        return false;
                    }
                    if (!m_dbSaleDet.DeleteRow(_midx.ToString(), Seqs[i], true))
                    {
                        return false;
                    }

                    m_dbSaleDet.WriteDeletedLog(m_dtTable_M_SaleMst.Rows[0], m_dtTable_M_SaleDet.Rows[i]);

                }
                // Removes the master once its lines are gone; its result is not checked, so the
                // method still returns true.
                m_dbSaleMst.DeleteEmptyMaster(_midx);
            }
            return true;
        }
        /// <summary>
        /// Creates one new master row dated today with the original's customer, office and input
        /// type, and the current user as creator and updater. The original must exist as exactly
        /// one row, or staging fails.
        /// </summary>
        private bool MinusSaleMst()
        {
            m_dtTable_M_SaleMst = null;

            // midx = -1 is expected to match no slip, so the query returns an empty table with the
            // sale_m schema to build the new row in.
            string sSql = "select * from " + MST_TABLE_NAME + " where midx = -1";//중간에 들어가는것들
            if (m_dtTable_M_SaleMst != null)
            {
                m_dtTable_M_SaleMst.Dispose();
            }
            m_dtTable_M_SaleMst = GVar.Db.GetDataTable(sSql);
            if (m_dtTable_M_SaleMst == null) { return false; }//거터블 검증 실패 시

            sSql = "select * from " + MST_TABLE_NAME + " where midx = " + ResultMasterIdx;

            DataTable dt = GVar.Db.GetDataTable(sSql);
            if (dt == null) { return false; }//테이블 검증 실패시

            // Zero rows or more than one row for the midx stops the return before anything is
            // written.
            if (dt.Rows.Count != 1) { return false; }



            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                DataRow dRow = m_dbSaleMst.GetNewRow(m_dtTable_M_SaleMst);

                dRow["dealdate"] = DateTime.Today;
                dRow["ccode"] = dr["ccode"];
                dRow["ocode"] = dr["ocode"];
                dRow["input_type"] = dr["input_type"];
                dRow["data_creator"] = GVar.LoginUser.UserCode;
                dRow["data_updater"] = GVar.LoginUser.UserCode;

                dRow.AcceptChanges();
            }
            return true;
        }
        /// <summary>
        /// Copies every line of the original slip with the quantity and money columns negated.
        /// Example: qty 3, price 1000, tot_amt 3000 becomes qty -3, price 1000, tot_amt -3000. A
        /// slip without lines returns false.
        /// </summary>
        private bool MinusSaleDet()
        {
            m_dtTable_M_SaleDet = null;

            string sSql = "select * from " + DET_TABLE_NAME + " where midx = -1";//중간에 들어가는것들

            if (m_dtTable_M_SaleDet != null)
            {
                m_dtTable_M_SaleDet.Dispose();
            }
            m_dtTable_M_SaleDet = GVar.Db.GetDataTable(sSql);
            if (m_dtTable_M_SaleDet == null) { return false; }


            sSql = "select * from " + DET_TABLE_NAME + " where midx = " + ResultMasterIdx;

            DataTable dt = GVar.Db.GetDataTable(sSql);

            if (dt == null) { return false; }

            // A slip with no lines cannot be returned, so nothing is staged or written for it.
            if (dt.Rows.Count == 0) { return false; }


            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];//전표 자료에 디테일

                DataRow dRow = m_dbSaleDet.GetNewRow(m_dtTable_M_SaleDet);

                dRow["seq"] = dr["seq"];
                dRow["pcode"] = dr["pcode"];
                dRow["pname"] = dr["pname"];
                dRow["pnorm"] = dr["pnorm"];
                // These casts expect the columns to hold doubles; price, tax type, warehouse and
                // codes are copied unchanged.
                dRow["qty"] = (double)dr["qty"] * -1;
                dRow["price"] = dr["price"];
                dRow["sup_amt"] = (double)dr["sup_amt"] * -1;
                dRow["vat"] = (double)dr["vat"] * -1;
                dRow["dc"] = (double)dr["dc"] * -1;
                dRow["tot_amt"] = (double)dr["tot_amt"] * -1;
                dRow["tax_type"] = dr["tax_type"];
                dRow["scode"] = dr["scode"];
                dRow["charge_code"] = dr["charge_code"];
                dRow["gcode"] = dr["gcode"];
                dRow["box_qty"] = (double)dr["box_qty"] * -1;
                dRow["pce_qty"] = (double)dr["pce_qty"] * -1;
                // origin_midx and origin_seq link each negative line to the original line;
                // GetMinusMasterIdx finds the negative slip through origin_midx.
                dRow["origin_midx"] = dr["midx"];
                dRow["origin_seq"] = dr["seq"];
                dRow["input_type"] = dr["input_type"];
                dRow["data_creator"] = GVar.LoginUser.UserCode;
                dRow["data_updater"] = GVar.LoginUser.UserCode;

                dRow.AcceptChanges();
            }
            return true;
        }
        /// <summary>
        /// Validates and inserts the staged master, then copies its new midx into every staged line
        /// and records it in ResultMinusMasterIdx. InsertSaleDet cannot run before this, because
        /// the lines have no midx until then.
        /// </summary>
        private bool InsertSaleMst()
        {
            if (!m_dbSaleMst.IsValidInput(SaveMode.ADDNEW, m_dtTable_M_SaleMst.Rows[0]))
            {
                if (m_dbSaleMst.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbSaleMst.LastInvalidErrMessage);
                }
                else
                {
                    System.Windows.MessageBox.Show("알 수 없는 오류 발생!");
                }
                return false;
            }

            if (!m_dbSaleMst.InsertRow(m_dtTable_M_SaleMst.Rows[0], true)) //거터블에 첫 열
            {
                return false;
            }
            // InsertRow has filled midx on the staged row, so it is read back here.
            int iMidx = (int)m_dtTable_M_SaleMst.Rows[0]["midx"];

            for (int i = 0; i < m_dtTable_M_SaleDet.Rows.Count; i++) // 외상만들기
            {
                DataRow dRow = m_dtTable_M_SaleDet.Rows[i];

                dRow["midx"] = iMidx;
                dRow.AcceptChanges();
            }

            // PosCloseKeyUpdate is called with the new slip's midx once the master is stored.
            m_dbSaleMst.PosCloseKeyUpdate(iMidx);
            this.ResultMinusMasterIdx = iMidx;
            return true;
        }
        /// <summary>
        /// Validates and inserts the lines one by one with the staged master row. The first failure
        /// returns false and leaves the earlier lines inserted; MinusSale then removes them.
        /// </summary>
        private bool InsertSaleDet()
        {
            for (int i = 0; i < m_dtTable_M_SaleDet.Rows.Count; i++)
            {
                DataRow dRow = m_dtTable_M_SaleDet.Rows[i];

                if (!m_dbSaleDet.IsValidInput(SaveMode.ADDNEW, dRow))
                {
                    if (m_dbSaleDet.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(m_dbSaleDet.LastInvalidErrMessage);
                        return false;//맞는 것
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("알 수 없는 오류 발생!");
                        return false;
                    }
                }

                if (!m_dbSaleDet.InsertRow(dRow, m_dtTable_M_SaleMst.Rows[0], true))
                {
                    return false;
                }
            }

            return true;

        }
        #endregion
        #region -입금처리
        /// <summary>
        /// The return is rolled back only for sales: the reversals already inserted and the
        /// negative slip are taken back in one transaction. A receivable payment (receivetype 1)
        /// has no negative slip to delete.
        /// </summary>
        private bool MinusReceive()
        {
            // A failed receivable-payment cancel (M_iReceiveType 1) simply returns false. For a
            // sale, the reversals already made and the negative slip are removed, with the slip
            // taken from m_dtTable_M_SaleMst, which MinusSale must have filled first.
            if (!RecvMinus(false))//전체 반품하기
            {
                if (M_iReceiveType == 0)
                {
                    MessageBox.Show("입금처리를 실패하여, 진행중인 전체반품을 원위치시킵니다." + "\n" + "\n" +
                      "확인버튼 클릭후 잠시만 기다려 주십시오", "확인");
                    
                    int iMidx = (int)m_dtTable_M_SaleMst.Rows[0]["midx"];
                    // Because of &&, RollBackSale runs only when RollBackRecv returned true.
                    if (!GVar.Db.RunInTransaction(() => RollBackRecv(iMidx) && RollBackSale(iMidx)))//오류뜰 경우
                    {
                        MessageBox.Show("롤백도중 오류가 발행했습니다." + "\n" + "\n"
                                          + "매출전표등록창에서 해당건을 직접삭제바랍니다.", "확인");
                    }
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes back the reversals RecvMinus has inserted on the negative slip _midx: the
        /// original's ret_pair_nidx is cleared, and the reversal is deleted with its balance,
        /// points and account entry. A card already cancelled at the VAN stays cancelled there.
        /// </summary>
        private bool RollBackRecv(int _midx)
        {
            // Every receive row on the negative slip is a reversal made by RecvMinus, and its
            // ret_pair_nidx holds the original payment's nidx.
            DataTable dt = GVar.Db.GetDataTable("select * from receive where dealidx = @midx", new[] { GVar.Db.CreateDbParameter("@midx", _midx) });
            if (dt == null) { return false; }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                // A result below zero counts as failure; zero affected rows still passes.
                if (GVar.Db.ExecuteNonQuery("update receive set ret_pair_nidx = 0 where nidx = @nidx", new[] { GVar.Db.CreateDbParameter("@nidx", dr["ret_pair_nidx"]) }) < 0) { return false; }
                if (!RecvPaySaveWindow.DeleteEntry(dr, dr["nidx"].ToString(), BizMode.SALE)) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Reverses each open, non-negative payment: by dealidx for a sale slip or by nidx for a
        /// receivable payment. For each one it stages the negative row, cancels the card or cash
        /// receipt at the VAN when needed, then inserts the row in its own transaction. No matching
        /// payment returns false.
        /// </summary>
        private bool RecvMinus(bool _bCancel_flag = false)
        {
            string sSql = "";

            // cancel_flag = 0 skips payments already cancelled by an earlier payment change, and
            // amount >= 0 skips reversal rows.
            if (M_iReceiveType == 0)
            {
                sSql = "select * from receive as a where a.dealidx = " + ResultMasterIdx;
                sSql += " and amount >= 0 ";
                sSql += " and cancel_flag = 0";
            }
            else
            {
                sSql = "select * from receive as a where a.nidx = " + ResultMasterIdx;
                sSql += " and amount >= 0 ";
                sSql += " and cancel_flag = 0";
            }

            DataTable dt = GVar.Db.GetDataTable(sSql);
            if (dt == null) { return false; }

            // No open payment means nothing to reverse, and callers treat that as failure.
            if (dt.Rows.Count == 0) { return false; }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                bool bVanOk = true;
                DataRow dr = dt.Rows[i];
                // Rebuilds m_dtTable_M_Receipt for this payment; later steps in this iteration
                // read its Rows[0].
                if (!RecvMinusAssign((int)dr["nidx"], _bCancel_flag)) { return false; }//입금 데이터를 셋팅
                //입금 번호
                //입금 번호에 해당되는 카드 결재 취소
                
                if (dr["remarks"].ToString() == "")
                {
                    // Empty remarks means no VAN approval number is stored, so no cancellation is
                    // sent.
                    bVanOk = true; //카드나 현금결재에 대한 V.A.N 통신 성공확인
                    
                }
                else
                {
                    // A cash payment with a nonzero approvaltype carries a cash receipt and gets a
                    // cash-cancel request. A card payment (dealtype 1) with approvaltype 4 gets a
                    // card cancel. Other combinations send nothing and keep bVanOk true.
                    if (int.Parse(dr["dealtype"].ToString()) == 0)
                    {
                        
                        if (int.Parse(dr["approvaltype"].ToString()) != 0)
                        {
                            bVanOk = VanCommunication(PosCashPayWindow.CashPayType.CASH, PosVanCommonWindow.VanRequestType.CASH_CANCEL);
                        }
                    }
                    else if (int.Parse(dr["dealtype"].ToString()) == 1 && int.Parse(dr["approvaltype"].ToString()) == 4 )
                    {
                        // VanCommunication opens a modal window that works on m_dtTable_M_Receipt,
                        // the reversal staged just above.
                        bVanOk = VanCommunication(PosCashPayWindow.CashPayType.CARD, PosVanCommonWindow.VanRequestType.CARD_CANCEL);
                    }
                    if (bVanOk)
                    {
                        // The reversal's remarks takes the agreeno from the shared ModVan output
                        // row instead of the original's approval number.
                        m_dtTable_M_Receipt.Rows[0]["remarks"] = BaseClasses.ModVan.m_dbRowVanOut["agreeno"];
                    }

                    dr.AcceptChanges();
                }
                // A failed or declined VAN request stops the loop before the row is inserted.
                // Earlier payments in the loop were committed in their own transactions and stay
                // in place.
                if (!bVanOk) { return false; }
                //결제 수단 등록 
                if (!GVar.Db.RunInTransaction(() => RecvMinusMst((int)dr["nidx"], _bCancel_flag))) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Stages one negative copy of receive row _iNidx in a fresh m_dtTable_M_Receipt. The
        /// schema query adds joined names and the computed vat and allot columns, so the row can be
        /// given to the VAN window. The source must exist exactly once.
        /// </summary>
        private bool RecvMinusAssign(int _iNidx, bool _bCancel_flag)
        {
            m_dtTable_M_Receipt = null;

            string sSql;
            DataTable dt;
            double dGetVat = 0;
            string sGetAllot = "";
            //입금 및 카드 결재에 필요한 데이터들 불러오기
            sSql = " select  m.nidx, m.dealdate,  m.ocode, m.ccode, c.comp_alias, c.comp_name,  m.amount, m.total, m.dc, m.dealtype,  m.fee, m.subcode, m.submemo,  m.expiredate, m.charge_code,  e3.name as charge_name, m.remarks,  m.dealidx, m.input_type,  m.billnote_code, bi.code as billnote_name,  m.card_code, cc.name as card_name,  m.bankbook_code, bb.name as bank_name,  m.`savepoint`,  m.usepoint,  m.amount + m.dc + m.usepoint as oldtot,  m.usepoint - m.`savepoint` as oldpoint, m.gcode, ct.const_name as const_name, m.accountbook_code, m.data_creator, e2.name as data_creator_name,  m.data_updater, e3.name as data_updater_name,  m.data_updated, m.data_created, c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, m.ret_pair_nidx, m.approvaltype, 0 as vat, '00' as allot, m.changemoney from receive m " +
            @" inner join customers c on m.ccode = c.code " +
            @" left join employees e1 on m.data_updater = e1.code " +
            @" left join employees e2 on m.data_creator = e2.code " +
            @" left join employees e3 on m.charge_code = e3.code " +
            @" LEFT JOIN billnote bi ON m.billnote_code = bi.code " +
            @" LEFT JOIN credit_card cc on m.card_code = cc.nidx " +
            @" LEFT JOIN bankbook bb on m.bankbook_code = bb.nidx " +
            @" LEFT JOIN constrt ct ON m.gcode = ct.code " +
            @" where m.nidx = -1 ";//중간 테이블

            if (m_dtTable_M_Receipt != null)
            {
                m_dtTable_M_Receipt.Dispose();
            }
            // nidx = -1 is expected to match nothing, so this yields an empty table with the wide
            // column set used by the VAN and receipt code.
            m_dtTable_M_Receipt = GVar.Db.GetDataTable(sSql);

            if (m_dtTable_M_Receipt == null) { return false; }


            sSql = "select * from receive where nidx = " + _iNidx;

            dt = GVar.Db.GetDataTable(sSql);

            if (dt == null) { return false; }
            if (dt.Rows.Count != 1) { return false; }

            //분할결재및 취소 데이터 셋팅
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                DataRow drM = m_dbReceipt.GetNewRow(m_dtTable_M_Receipt);


                drM["ocode"] = dr["ocode"];
                drM["dealdate"] = DateTime.Today;
                drM["ccode"] = dr["ccode"];
                drM["dealtype"] = dr["dealtype"];
                // Every money and point column is negated, while codes, memo, card and remarks are
                // copied. Example: amount 8000 with dc 500 becomes amount -8000 with dc -500.
                drM["amount"] = (double)dr["amount"] * -1;
                drM["dc"] = (double)dr["dc"] * -1;
                drM["total"] = (double)dr["total"] * -1;
                drM["fee"] = (double)dr["fee"] * -1;
                drM["savepoint"] = (double)dr["savepoint"] * -1;
                drM["usepoint"] = (double)dr["usepoint"] * -1;
                drM["changemoney"] = (double)dr["changemoney"] * -1;
                drM["subcode"] = dr["subcode"];
                drM["submemo"] = dr["submemo"];
                drM["card_code"] = dr["card_code"];
                drM["expiredate"] = dr["expiredate"];
                drM["charge_code"] = dr["charge_code"];
                drM["remarks"] = dr["remarks"];


                // dealidx decides which slip the reversal belongs to: the old slip for a payment
                // change, the new negative slip for a return (so MinusSale must run first), and
                // none for a receivable payment.
                if (M_iReceiveType == 0)
                {
                    if (_bCancel_flag)//결제변경으로 입한 경우
                    {
                        drM["dealidx"] = ResultMasterIdx;//구 판매전표 번호
                    }
                    else
                    {
                        drM["dealidx"] = (int)m_dtTable_M_SaleMst.Rows[0]["midx"];//새로운 판매 전표 번호
                    }
                }
                else
                {

                    drM["dealidx"] = DBNull.Value;
                }

                // Get_cur subtracts the passed total from the customer's cur_recvbl, so a negated
                // total adds it back. Example: balance 50000 and original total 20000 gives 50000
                // - (-20000) = 70000, stored as text.
                drM["cur_recvbl"] = Get_cur(drM["ccode"].ToString(), (double)dr["total"] * -1);
                drM["gcode"] = dr["gcode"];
                drM["input_type"] = DataInputPath.OFFLINE_POS;

                // A return keeps the original's nidx in ret_pair_nidx, which RollBackRecv uses to
                // clear the original's pairing; a payment change leaves it 0 and relies on
                // cancel_flag instead.
                if (_bCancel_flag){ drM["ret_pair_nidx"] = 0;}
                else{drM["ret_pair_nidx"] = _iNidx;}
                // VAT and instalment code come from the stored approval data for the original's
                // agreeno. VAT is negated; without a match the defaults are 0 and "00".
                GetApprovalData(dr["remarks"].ToString(), out dGetVat, out sGetAllot);
                drM["vat"] = dGetVat * -1;
                
                drM["allot"] = sGetAllot;
                
                drM["approvaltype"] = dr["approvaltype"];
                drM["data_creator"] = GVar.LoginUser.UserCode;
                drM["data_updater"] = GVar.LoginUser.UserCode;

                drM.AcceptChanges();
            }
            return true;

        }
        /// <summary>
        /// Inserts the staged reversal, then marks the pair. A payment change sets cancel_flag 1 on
        /// the original and 2 on the reversal. A return points the original's ret_pair_nidx at the
        /// reversal, which the validators and SetBigo read. RecvMinus calls this inside a
        /// transaction.
        /// </summary>
        private bool RecvMinusMst(int _iNidx, bool _bCancel_flag)
        {
            if (!m_dbReceipt.InsertRow_Biz(m_dtTable_M_Receipt.Rows[0], true, BizMode.SALE))
            {
                return false;
            }
            string sSql;
            // InsertRow_Biz has filled the new row's nidx, which the pairing updates need.
            int iSNidx = (int)m_dtTable_M_Receipt.Rows[0]["nidx"];


            if (_bCancel_flag)
            {
                sSql = "update receive set cancel_flag = 1 where nidx = " + _iNidx;
                GVar.Db.ExecuteNonQuery(sSql);

                sSql = "update receive set cancel_flag = 2 where nidx = " + iSNidx;
                GVar.Db.ExecuteNonQuery(sSql);
            }
            else
            {
                sSql = "update receive set ret_pair_nidx = " + iSNidx + " where nidx = " + _iNidx;
                GVar.Db.ExecuteNonQuery(sSql);
            }
            // PosCloseKeyUpdate and SetAccount run after the pairing updates, for the new reversal
            // row.
            m_dbReceipt.PosCloseKeyUpdate(iSNidx);
            m_dbReceipt.SetAccount(GVar.Db, m_dtTable_M_Receipt, BizMode.SALE, SaveMode.ADDNEW, -1);
            return true;
        }
        /// <summary>
        /// Shows the VAN window modally on m_dtTable_M_Receipt. M_iReceiveType is passed as the
        /// receivable flag and ResultMasterIdx as the slip or payment index. The result is true
        /// only when the window closes with DialogResult true; closing it any other way counts as
        /// failure.
        /// </summary>
        private bool VanCommunication(PosCashPayWindow.CashPayType _PayType, PosVanCommonWindow.VanRequestType _VanType)
        {
            PosVanCommonWindow winv = new PosVanCommonWindow(_PayType);

            winv.Owner = this;
            winv.m_dtTable = m_dtTable_M_Receipt;

            if (M_iReceiveType == 0)
            {
                winv.m_bMisuSave = false;
            }
            else
            {
                winv.m_bMisuSave = true;
            }
            winv.ResultMasterIdx = ResultMasterIdx;
            winv.m_iCcode = -1;
            winv.m_VanType = _VanType;

            bool? ret = winv.ShowDialog();

            // A null result is handled like false, so only a confirmed request counts.
            if (ret == null || ret == false)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Checks a receivable-payment row before its cancellation: a payment row is required, with
        /// a non-negative total, loaded payment lines, a date after the last closing date, and no
        /// earlier reversal.
        /// </summary>
        private bool MinusMisuValidate()
        {
            #region 선택페이지검사
            string que;
            DataTable dt;
            int iRow = dataview.FocusedRowHandle;
            double dTot;
            string dealdate;

            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            DataRowView dr = dataGrid1.GetRow(iRow) as DataRowView;
            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            #endregion

            ResultMasterIdx = (int)dr.Row["midx"];
            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());

            dTot = (double)dr.Row["tot_amt"];//전체 합계금액
            dealdate = dr.Row["dealdate"].ToString(); //거래일자

            // 판매건 제한
            if (M_iReceiveType == 0)
            {
                // Sale slips are rejected here; they go through the full-return path instead.
                MessageBox.Show("미수금 입금내역만 취소 처리를 할 수 있습니다.", "확인");
                return false;
            }

            // 마이너스건 제한
            if (dTot < 0)
            {
                MessageBox.Show("마이너스건은 [취소] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 입금액 체크
            if (m_dtTable_receipt == null || m_dtTable_receipt.Rows.Count == 0)
            {
                MessageBox.Show("입금액이 없는 건은 [취소] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            //마감체크
            if (DateTime.Compare(DateTime.Parse(dealdate), GVar.ConfigDB.LastClosingDate) <= 0)
            {
                MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다."
                                + "\r\n" + "처리를 위해선 [마감해제]를 해야 합니다.", "확인");
                return false;
            }

            //취소건 검사
            que = "select * from receive where nidx = " + ResultMasterIdx;
            // RecvMinusMst writes the reversal's nidx into the original's ret_pair_nidx, so a
            // nonzero value means this payment was already cancelled.
            que += " and ret_pair_nidx <> 0";

            dt = GVar.Db.GetDataTable(que);

            if (dt.Rows.Count > 0)
            {
                MessageBox.Show("이미 취소된 건입니다.", "확인");
                return false;
            }

            return true;
        }
        #region 전체 반품을 위한 검사


        /// <summary>
        /// Shared by full return and return-then-re-register. A sale row is required, with a
        /// non-negative total, loaded payments and nonzero amount, a date after the last closing
        /// date, and no payment already paired with a reversal. There is no today-only rule here,
        /// unlike RecvCancelValidate.
        /// </summary>
        private bool MinusAllValidate()
        {
            #region 선택페이지검사
            string que;
            DataTable dt;
            int iRow = dataview.FocusedRowHandle;
            double dTot;
            string dealdate;

            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            DataRowView dr = dataGrid1.GetRow(iRow) as DataRowView;
            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            #endregion

            ResultMasterIdx = (int)dr.Row["midx"];
            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());

            dTot = (double)dr.Row["tot_amt"];//전체 합계금액
            dealdate = dr.Row["dealdate"].ToString(); //거래일자

            // 미수금입금 체크
            if (M_iReceiveType == 1)
            {
                MessageBox.Show("미수금 입금은 [반품] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 마이너스건 제한
            if (dTot < 0)
            {
                MessageBox.Show("마이너스건은 [반품] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // 입금액 체크
            if (m_dtTable_receipt == null || m_dtTable_receipt.Rows.Count == 0)
            {
                MessageBox.Show("입금액이 없는 건은 [반품] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            // A slip whose payments net to zero, as listed by the "no payment" filter, is refused
            // here.
            if (double.Parse(dr.Row["amount"].ToString()) == 0)
            {
                MessageBox.Show("입금액이 없는 건은 [반품] 처리를 할 수 없습니다.", "확인");
                return false;
            }

            //마감체크
            if (DateTime.Compare(DateTime.Parse(dealdate), GVar.ConfigDB.LastClosingDate) <= 0)
            {
                MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다."
                                + "\r\n" + "처리를 위해선 [마감해제]를 해야 합니다.", "확인");
                return false;
            }




            //취소 및 반품건 검사

            que = "select * from receive where dealidx = " + ResultMasterIdx;
            // One paired payment anywhere on the slip is enough to refuse a second return.
            que += " and ret_pair_nidx <> 0";

            dt = GVar.Db.GetDataTable(que);

            if (dt.Rows.Count > 0)
            {
                MessageBox.Show("이미 반품된 건입니다.", "확인");
                return false;
            }


            return true;
        }

        
        #endregion

        #endregion

        #region 옵션 저장(chkMisuReceive, chkNoReceipt)
        // 미수금입금 포함 설정 저장
        private void chkMisuReceive_Click(object sender, RoutedEventArgs e)
        {
            // The value saved is the text of IsChecked, which Window_Loaded reads back on the next
            // opening; the query then re-runs with the new filter.
            m_cfgForm.SetValue("chkMisuReceive", chkMisuReceive.IsChecked.ToString());

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // 입금없는 건만 조회 설정 저장

        private void chkNoReceipt_Click(object sender, RoutedEventArgs e)
        {
            // Saved and re-queried the same way; while this box is checked RefreshSheet leaves the
            // receivable-payment branch out.
            m_cfgForm.SetValue("chkNoReceipt", chkNoReceipt.IsChecked.ToString());

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        #endregion

        #region 반품 후 재등록(ReSale)
        /// <summary>
        /// Wraps ReSale in a wait cursor; the cursor is reset after ReSale returns.
        /// </summary>
        private void btnReSale_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ReSale();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        //반품 후 재등록 
        private void ReSale()
        {

            // Unlike MinusAll, ResultMasterIdx keeps pointing at the original slip after the
            // return, which GetMinusMasterIdx and SaleCopy below need.
            if (!MinusAllValidate()) { return; }

            int ResLidx;

            if (MsgBox.ShowYesNo("정말 선택한 판매건에 대해 [반품후 재등록]을 하시겠습니까?" + "\n\n" +
                "※ [반품후 재등록]이란 일부반품, 교환등의 업무에 사용되는" + "\n" + "기능입니다.", "반품 후 재등록") == System.Windows.MessageBoxResult.No)
            {
                return;
            }
            if (!MinusSale()) { return; }
            if (!MinusReceive()) { return; }

            if (GVar.ConfigDB.GetValue("POS_SAVE_TAX", false.ToString()) == true.ToString())
            {
                // The negative slip is found again through origin_midx rather than read from the
                // staging table.
                int ResultMasterIdx_New = GetMinusMasterIdx();

                if (ResultMasterIdx_New != -1)
                {
                    SaleTaxTable dbSaleTax = new SaleTaxTable(GVar.Db);
                    dbSaleTax.PosSaveTax(GVar.Db, ResultMasterIdx_New);
                }
            }

            // -1 is the index of no slip; in that case the return stays and no copy is made.
            if (ResultMasterIdx == -1)
            {
                System.Windows.MessageBox.Show("반품은 성공하였으나 복사할 매출자료를" + "\n" + "\n" + "가져오지 못하였습니다.", "확인");
                
                return;//재등록 오류
            }
            else
            {
                ResLidx = ResultMasterIdx;
            }

            // SaleCopy creates a new positive slip dated today from the original. On success
            // ResultMasterIdx becomes its midx, so the caller opens the copy for editing.
            ResultMasterIdx = SaleCopy(ResLidx);
            
            if (ResultMasterIdx == -1)
            {
                System.Windows.MessageBox.Show("반품은 성공하였으나 매출복사는 실패하였습니다.", "확인");
                return;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            returnType = PosFindSlipReturnType.RESALE;
            DialogResult = true;
        }
        #endregion

        #region 판매복사(SaleCopy)
        /// <summary>
        /// Copies a slip's master and lines (payments are not copied) into a new slip dated today
        /// under the current user. It returns the new midx, or -1 after a failure, removing already
        /// inserted lines when a line insert fails.
        /// </summary>
        private int SaleCopy(int _iSaleMidx)
        {
            int iResLidx = -1;

            DataTable dtMst;
            DataTable dtDet;

            SaleMstTable dbMst = new SaleMstTable(GVar.Db, BizMode.SALE);
            SaleDetTable dbDet = new SaleDetTable(GVar.Db, BizMode.SALE);
            // GetSaleMast has already set today's date and the current user on the loaded row, and
            // the copy is what gets inserted.
            dtMst = GetSaleMast(_iSaleMidx).Copy();



            if (dtMst == null) { return -1; }

            dtDet = GetSaleDet(_iSaleMidx).Copy();

            if (dtDet == null) { return -1; }

            if (!dbMst.IsValidInput(SaveMode.ADDNEW, dtMst.Rows[0]))
            {
                if (dbMst.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(dbMst.LastInvalidErrMessage);
                }
                else
                {
                    System.Windows.MessageBox.Show("알 수 없는 오류 발생!");
                }
                return -1;
            }
            // The master row still carries the original's columns; the new midx is read back from
            // it after InsertRow.
            if (!dbMst.InsertRow(dtMst.Rows[0], true))
            {
                return -1;
            }

            // PosCloseKeyUpdate is called with the copy's midx before the lines are inserted.
            iResLidx = (int)dtMst.Rows[0]["midx"];
            dbMst.PosCloseKeyUpdate(iResLidx);
            MjWpfForms.ProgressDialog d = new MjWpfForms.ProgressDialog();

            d.Show(Owner, "매출복사진행중..", dtDet.Rows.Count);
            for (int i = 0; i < dtDet.Rows.Count; i++)
            {
                d.Increase();
                DataRow dr = dtDet.Rows[i];

                // Each line is moved to the new slip before insert; its seq stays as in the
                // original.
                dr["midx"] = iResLidx;
                dr.AcceptChanges();

                if (!InsertDetail(dr, dtMst.Rows[0], dbDet))
                {
                    d.Close();
                    MessageBox.Show("처리도중 오류가 발생했습니다. 처리된 자료를 원위치(롤백)시킵니다." + "\n" + "\n" +
                    "확인버튼 클릭후 잠시만 기다려 주십시오", "확인");

                    // The rollback gets the full line table, including lines not yet inserted, and
                    // deletes by the copy's midx.
                    if (!RollBackCopySale((int)dtMst.Rows[0]["midx"], dtMst, dtDet, dbMst, dbDet))
                    {
                        MessageBox.Show("롤백도중 오류가 발행했습니다." + "\n" + "\n"
                                          + "매출전표등록창에서 해당건을 직접삭제바랍니다.", "확인");
                    }
                    return -1;

                }
            }
            d.Close();

            return iResLidx;
        }
        /// <summary>
        /// Loads the slip with its creator and updater names, then resets the date to today and
        /// both users to the current login. The inner joins on employees need both users to exist.
        /// </summary>
        private DataTable GetSaleMast(int _iKey)
        {
            DataTable dt = null;

            StringBuilder sb = new StringBuilder();
            sb.Append("select s.*");
            sb.Append(", e1.name AS data_updater_name, e2.name AS data_creator_name");
            sb.AppendFormat(" from {0} as s", MST_TABLE_NAME);
            sb.Append(" inner join employees as e1 on s.data_updater=e1.code");
            sb.Append(" inner join employees as e2 on s.data_creator=e2.code");
            sb.AppendFormat(" where s.midx = {0}", _iKey);

            string sSql = sb.ToString();

            dt = GVar.Db.GetDataTable(sSql);

            if (dt == null)
            {
                return null;
            }

            // Only Rows[0] is changed, so the query is expected to return the single slip for that
            // midx.
            dt.Rows[0]["dealdate"] = DateTime.Today;
            dt.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            dt.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            dt.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            dt.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            return dt;
        }
        /// <summary>
        /// Loads the slip's lines in seq order with product, employee and warehouse names, and puts
        /// the current user as creator and updater on every line. The inner joins mean a line is
        /// returned only if its product, charge employee and warehouse all exist.
        /// </summary>
        private DataTable GetSaleDet(int _iKey)
        {
            DataTable dt = null;

            StringBuilder sb = new StringBuilder();
            sb.Append("select a.*");
            sb.Append(", p.code1 AS pcode1, p.packqty");
            sb.Append(", e.name AS charge_name");
            sb.Append(", s.name AS sname");
            sb.Append(", p.pce_bcode1");
            sb.AppendFormat(" from {0} as a", DET_TABLE_NAME);
            sb.Append(" inner join product_m as p on a.pcode=p.code");
            sb.Append(" inner join employees as e on a.charge_code=e.code");
            sb.Append(" inner join storehouses as s on a.scode=s.code");
            sb.AppendFormat(" where a.midx = {0}", _iKey);
            sb.Append(" order by a.seq");

            string sSql = sb.ToString();

            dt = GVar.Db.GetDataTable(sSql);

            if (dt == null)
            {
                return null;
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                dr["data_creator"] = GVar.LoginUser.UserCode;
                dr["data_updater"] = GVar.LoginUser.UserCode;

                dr.AcceptChanges();
            }

            return dt;
        }
        /// <summary>
        /// Validates one line for a new insert, shows the helper's message (or a generic one) on
        /// failure, then inserts it with its master row.
        /// </summary>
        private bool InsertDetail(DataRow _dRow, DataRow _dRMst, SaleDetTable _dbDet)
        {
            if (!_dbDet.IsValidInput(SaveMode.ADDNEW, _dRow))
            {
                if (_dbDet.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(_dbDet.LastInvalidErrMessage);
                    return false;
                }
                else
                {
                    System.Windows.MessageBox.Show("알 수 없는 오류 발생!");
                    return false;
                }
            }

            if (!_dbDet.InsertRow(_dRow, _dRMst, true))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Works like RollBackSale on the copy's tables and helpers. A row that fails IsValidDelete
        /// stops the loop with false, while a DeleteRow failure only skips that row's log and the
        /// loop goes on.
        /// </summary>
        private bool RollBackCopySale(int _midx, DataTable _dtSaleMst, DataTable _dtSaleDet, SaleMstTable _dbMst, SaleDetTable _dbDet)
        {
            {
                string[] Seqs = new string[_dtSaleDet.Rows.Count];
                int i = 0;

                for (int r = 0; r < _dtSaleDet.Rows.Count; r++)
                {
                    Seqs[i++] = _dtSaleDet.Rows[r]["seq"].ToString();
                }
                for (i = 0; i < Seqs.Length; i++)
                {
                    if (!_dbDet.IsValidDelete(_midx.ToString(), Seqs[i]))
                    {
                        if (_dbDet.LastInvalidErrMessage != string.Empty)
                        {
                            MessageBox.Show(_dbDet.LastInvalidErrMessage);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("알수 없는 오류 발생!");
                        }
                        return false;
                    }
                    // The deleted-row log is written only for lines that were actually deleted.
                    if (_dbDet.DeleteRow(_midx.ToString(), Seqs[i], true))
                    {
                        _dbDet.WriteDeletedLog(_dtSaleMst.Rows[0], _dtSaleDet.Rows[i]);
                    }

                }
                _dbMst.DeleteEmptyMaster(_midx);
            }
            return true;
        }

        /// <summary>
        /// Sale copy from the grid: checks the selection, rejects payment rows and negative totals,
        /// confirms, and copies. On success the window closes with ResultMasterIdx set to the new
        /// slip; returnType is not set here.
        /// </summary>
        private void btnSaleCopy_Click(object sender, RoutedEventArgs e)
        {
            int iResMidx = 0;
            #region 선택페이지검사
            int iRow = dataview.FocusedRowHandle;


            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            DataRowView dr = dataGrid1.GetRow(iRow) as DataRowView;

            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return;
            }



            ResultMasterIdx = (int)dr.Row["midx"];


            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());


            double dTot = (double)dr.Row["tot_amt"];

            #endregion
            // 미수금입금 체크
            if (M_iReceiveType == 1)
            {
                // Only sale rows can be copied, since a payment row's midx is a receive nidx and
                // not a slip.
                MessageBox.Show("미수금 입금은 [판매복사] 처리를 할 수 없습니다.", "확인");
                return;
            }

            // 마이너스건 제한
            if (dTot < 0)
            {
                MessageBox.Show("마이너스건은 [판매복사] 처리를 할 수 없습니다.", "확인");
                return;
            }

            // 최종 확인
            if (MsgBox.ShowYesNo("정말 판매복사를 하시겠습니까?", "판매복사") == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            this.Cursor = System.Windows.Input.Cursors.Wait;


            iResMidx = SaleCopy(ResultMasterIdx);

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            if (iResMidx == -1)
            {
                MessageBox.Show("판매복사가 실패되었습니다.", "확인");
                return;
            }

            MessageBox.Show("판매복사가 완료되었습니다.", "확인");

            // The caller receives the new copy's midx, not the original selection.
            ResultMasterIdx = iResMidx;

            DialogResult = true;
        }

        #endregion

        #region 도움말
        /// <summary>
        /// Shows the operator a fixed description of each action button.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation("◆결제변경" + "\n"
                                + "   선택된 매출전표의 입금정보만 수정하는 기능입니다." + "\n\n"
                                + "◆현금영수증발행" + "\n"
                                + "   선택된 매출전표의 현금결제된 건에 대한" + "\n"
                                + "   현금영수증 추가발행 기능입니다." + "\n\n"
                                + "◆전체반품" + "\n"
                                + "   선택된 매출전표의 내용을 수량 마이너스 및" + "\n"
                                + "   입금정보 마이너스로 등록되는 기능입니다." + "\n\n"
                                + "◆반품후재등록" + "\n"
                                + "   선택된 매출전표의 내용을 수량 마이너스 및" + "\n"
                                + "   입금정보 마이너스 등록 처리 후 동일한 매출전표를" + "\n"
                                + "   자동으로 화면에 띄어주는 기능입니다." + "\n"
                                + "   (매출일부수정, 판매추가/일부판매삭제 시 사용)" + "\n\n"
                                + "◆판매복사" + "\n"
                                + "   선택된 매출전표의 내용을 입금정보를 빼고" + "\n"
                                + "   판매내역만 복사하는 기능입니다." + "\n\n"
                                + "◆미수금입금취소" + "\n"
                                + "   선택된 미수금입금 내역을 취소하는 기능입니다." + "\n"
                                , MjLib.ApplicationDetails.ProductName);
        }
        #endregion

        #region 기타(Get_cur, GetApprovalData)
        //입력실 미수금 정보 가져오기
        private string Get_cur(string _ccode, double _dTotal)
        {
            // Returns the customer's cur_recvbl minus _dTotal, as text. A customer code with no
            // row gives "0".
            string sSql, sCode;
            double dGetMisu = 0;

            sSql = " SELECT cur_arrear, cur_recvbl FROM customers ";
            sSql += " WHERE code = " + int.Parse(_ccode);

            DataTable dtTemp = GVar.Db.GetDataTable(sSql);
            if (dtTemp.Rows.Count > 0)
            {
                DataRow dRow = dtTemp.Rows[0];

                // With cur_recvbl 30000 and _dTotal -12000 the result is 42000.
                dGetMisu = double.Parse(dRow["cur_recvbl"].ToString()) - _dTotal;
            }

            return dGetMisu.ToString();
        }
        /// <summary>
        /// Looks up VAT and instalment code for an approval number in vanindata. Null is treated as
        /// the empty string and quotes are doubled before splicing. Without a match the outputs
        /// stay 0 and "00".
        /// </summary>
        private void GetApprovalData(string _sAgreeno, out double _dVat, out string _sAllot)
        {
            string sSql = string.Empty;
            DataTable dt = null;
            _dVat = 0;
            _sAllot = "00";

            sSql = "select vat, allot from vanindata where agreeno = '" + (_sAgreeno ?? string.Empty).Replace("'", "''") + "'";

            dt = GVar.Db.GetDataTable(sSql);

            if (dt != null && dt.Rows.Count > 0)
            {
                _dVat = (double)dt.Rows[0]["vat"];
                _sAllot = dt.Rows[0]["allot"].ToString();
            }

        }
        #endregion        

        #region 현금영수증 발행
        /// <summary>
        /// Issues a cash receipt for the focused row's cash payments after validation and
        /// confirmation, then re-queries so the new memos appear in the notes.
        /// </summary>
        private void btnCashRcpt_Click(object sender, RoutedEventArgs e)
        {
            if (!CashRcptValidate()) { return; }

            if (MsgBox.ShowYesNo("정말 선택한 현금입금건에 대해 [현금영수증]을 발행하시겠습니까?", "현금영수증 발행") == System.Windows.MessageBoxResult.No)
            {
                return;
            }

            // 입금처리
            if (!CashRcpt()) { return; } // 0원짜리 영업입금같은건 에러검사 통과시킴. 문제삼지 않음.

            // The grid is refreshed below so the new submemo shows up in SetBigo's note.
            FloatMsg.Show("현금영수증이 발행 되었습니다.");

            RefreshSheet();
        }

        /// <summary>
        /// Finds the row's open, positive cash payments (dealtype 0, amount &gt; 0, cancel_flag 0).
        /// It rejects the row when there is none, when the single one already carries a receipt
        /// memo, or when several exist and all carry one.
        /// </summary>
        private bool CashRcptValidate()
        {
            #region 선택페이지검사
            string sSql = string.Empty;
            DataTable dt;
            int iCount = 0;
            int iRow = dataview.FocusedRowHandle;

            if (iRow < 0)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }

            DataRowView dr = dataGrid1.GetRow(iRow) as DataRowView;

            if (dr == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }
            #endregion
            ResultMasterIdx = (int)dr.Row["midx"];

            M_iReceiveType = int.Parse(dr.Row["receivetype"].ToString());

            sSql = " select a.nidx, a.amount, a.submemo from receive as a ";
            sSql += " where";

            // Sale rows look up payments by dealidx, payment rows by their own nidx.
            if (M_iReceiveType == 0)
            {
                sSql += " a.dealidx = " + ResultMasterIdx;
            }
            else
            {
                sSql += " a.nidx = " + ResultMasterIdx;
            }

            sSql += " and a.dealtype = 0";
            sSql += " and a.amount > 0";
            sSql += " and a.cancel_flag = 0";

            dt = GVar.Db.GetDataTable(sSql);


            if (dt == null)
            {
                MessageBox.Show("현금입금만 [현금영수증]처리 가능합니다.", "확인");
                return false;
            }
            else if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dRow = dt.Rows[i];

                    // Example: two cash payments with one memo set to "소득공제" gives iCount 1 of 2,
                    // so issuing is allowed; CashRcpt then handles only the other payment.
                    if (dt.Rows.Count == 1)
                    {
                        if (dRow["submemo"].ToString() == "지출증빙" || dRow["submemo"].ToString() == "소득공제" || dRow["submemo"].ToString() == "자진발급")
                        {
                            MessageBox.Show("이미 현금영수증이 발행 된 건 입니다.", "확인");
                            return false;
                        }
                    }
                    else
                    {
                        if (dRow["submemo"].ToString() == "지출증빙" || dRow["submemo"].ToString() == "소득공제" || dRow["submemo"].ToString() == "자진발급")
                        {
                            iCount++;
                        }
                    }
                }

                if (dt.Rows.Count > 1 && dt.Rows.Count == iCount)
                {
                    MessageBox.Show("이미 현금영수증이 발행 된 건 입니다.", "확인");
                    return false;
                }
            }
            else
            {
                MessageBox.Show("현금입금만 [현금영수증]처리 가능합니다.", "확인");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the same payment query as the validator and issues a receipt for each payment whose
        /// submemo is not one of the three receipt kinds. The first failure stops the loop, and
        /// receipts already issued stay.
        /// </summary>
        private bool CashRcpt()
        {
            string sSql = "";
            if (M_iReceiveType == 0)
            {
                sSql = "select a.nidx, a.amount, a.submemo from receive as a where a.dealidx = " + ResultMasterIdx;
                sSql += " and a.dealtype = 0";
                sSql += " and a.amount > 0";
                sSql += " and a.cancel_flag = 0";
            }
            else
            {
                sSql = "select a.nidx, a.amount, a.submemo from receive as a where a.nidx = " + ResultMasterIdx;
                sSql += " and a.dealtype = 0";
                sSql += " and a.amount > 0";
                sSql += " and a.cancel_flag = 0";
            }

            DataTable dt = GVar.Db.GetDataTable(sSql);

            if (dt == null) { return false; }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                // Payments already marked with a receipt kind are skipped, so no receipt is issued
                // twice for one payment.
                if (dr["submemo"].ToString() != "지출증빙" && dr["submemo"].ToString() != "소득공제" && dr["submemo"].ToString() != "자진발급")
                {
                    if (!CashRcpt_Det((int)dr["nidx"])) { return false; }
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the payment, asks the operator for the receipt type, sends the approval to the
        /// VAN, then writes the receipt kind and approval number back to the receive row.
        /// Afterwards it optionally saves the slip's tax record and prints the receipt.
        /// </summary>
        private bool CashRcpt_Det(int _iNidx)
        {
            if (!CashRcptAssign(_iNidx))
            {
                MessageBox.Show("현금영수증 발행 중 취소를 하였거나" + "\n" + "\n" +
                                "오류가 발생 하였습니다.", "확인");
                return false;
            }

            if (!VanCommunication(PosCashPayWindow.CashPayType.CASH, PosVanCommonWindow.VanRequestType.CASH_APP))
            {
                MessageBox.Show("현금영수증 발행 중 취소를 하였거나" + "\n" + "\n" +
                                "오류가 발생 하였습니다.", "확인");
                return false;
            }

            // approvaltype 1, 2 and 3, as chosen in PosCashNumWindow, map to the three submemo
            // texts the validators check for; other values leave submemo unchanged.
            if (int.Parse(m_dtTable_M_Receipt.Rows[0]["approvaltype"].ToString()) == 1)
            {
                m_dtTable_M_Receipt.Rows[0]["submemo"] = "소득공제";
            }
            else if (int.Parse(m_dtTable_M_Receipt.Rows[0]["approvaltype"].ToString()) == 2)
            {
                m_dtTable_M_Receipt.Rows[0]["submemo"] = "지출증빙";
            }
            else if (int.Parse(m_dtTable_M_Receipt.Rows[0]["approvaltype"].ToString()) == 3)
            {
                m_dtTable_M_Receipt.Rows[0]["submemo"] = "자진발급";
            }

            // remarks takes the new approval number, which RecvMinus later needs to cancel this
            // receipt at the VAN.
            m_dtTable_M_Receipt.Rows[0]["remarks"] = BaseClasses.ModVan.m_dbRowVanOut["agreeno"];
            m_dtTable_M_Receipt.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable_M_Receipt.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            m_dtTable_M_Receipt.Rows[0].AcceptChanges();

            // The update happens after the VAN approval, so a failure here leaves a receipt issued
            // without its receive row updated, and the message says so.
            if (!m_dbReceipt.UpdateRow_Biz(m_dtTable_M_Receipt.Rows[0], true, BizMode.SALE))
            {
                MessageBox.Show("현금영수증은 발행 되었으나 입금처리시 오류가 발생하였습니다.", "확인");
                return false;
            }

            #region 세금계산서 생성

            // A tax record is saved only for sale rows (M_iReceiveType 0), since a payment row's
            // ResultMasterIdx is not a slip.
            if (GVar.ConfigDB.GetValue("POS_SAVE_TAX", false.ToString()) == true.ToString() && M_iReceiveType == 0)
            {
                SaleTaxTable dbSaleTax = new SaleTaxTable(GVar.Db);
                dbSaleTax.PosSaveTax(GVar.Db, ResultMasterIdx);
            }
            #endregion

            // 영수증 출력
            BaseClasses.PosReceiptPrint.PrintRcpt(_iNidx, 2, Owner, 2, false);

            return true;
        }

        /// <summary>
        /// Loads the real receive row _iNidx into m_dtTable_M_Receipt with the same wide column set
        /// RecvMinusAssign uses, so VanCommunication can work on it. It returns false if the row is
        /// not found exactly once or the operator cancels the type dialog.
        /// </summary>
        private bool CashRcptAssign(int _iNidx)
        {
            string sSql;
            int iApprovalType = 0;
            double dVat = 0;

            bool bCancel = false;

            m_dtTable_M_Receipt = null;


            sSql = " select  m.nidx, m.dealdate,  m.ocode, m.ccode, c.comp_alias, c.comp_name,  m.amount, m.total, m.dc, m.dealtype,  m.fee, m.subcode, m.submemo,  m.expiredate, m.charge_code,  e3.name as charge_name, m.remarks,  m.dealidx, m.input_type,  m.billnote_code, bi.code as billnote_name,  m.card_code, cc.name as card_name,  m.bankbook_code, bb.name as bank_name,  m.`savepoint`,  m.usepoint,  m.amount + m.dc + m.usepoint as oldtot,  m.usepoint - m.`savepoint` as oldpoint, m.gcode, ct.const_name as const_name, m.accountbook_code, m.data_creator, e2.name as data_creator_name,  m.data_updater, e3.name as data_updater_name,  m.data_updated, m.data_created, c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, m.ret_pair_nidx, m.approvaltype, 0 as vat, '00' as allot, m.changemoney from receive as m " +
            @" inner join customers as c on m.ccode = c.code " +
            @" left join employees as e1 on m.data_updater = e1.code " +
            @" left join employees as e2 on m.data_creator = e2.code " +
            @" left join employees as e3 on m.charge_code = e3.code " +
            @" LEFT JOIN billnote as bi ON m.billnote_code = bi.code " +
            @" LEFT JOIN credit_card as cc on m.card_code = cc.nidx " +
            @" LEFT JOIN bankbook as bb on m.bankbook_code = bb.nidx " +
            @" LEFT JOIN constrt as ct ON m.gcode = ct.code " +
            @" where m.nidx = " + _iNidx;

            // Unlike the reversal staging, this table holds the existing row itself, so
            // UpdateRow_Biz later updates the original payment.
            m_dtTable_M_Receipt = GVar.Db.GetDataTable(sSql);

            if (m_dtTable_M_Receipt == null) { return false; }
            if (m_dtTable_M_Receipt.Rows.Count != 1) { return false; }

            DataRow dr = m_dtTable_M_Receipt.Rows[0];

            // The payment's total is the amount shown in the receipt-number dialog.
            SetCashRcptType((double)dr["total"], out iApprovalType, out dVat, out bCancel);
            if (bCancel) { return false; }

            dr["approvaltype"] = iApprovalType;
            dr["vat"] = dVat;
            dr["allot"] = "00";

            dr.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Shows PosCashNumWindow with the total, VAT 0 and type 1 as defaults, and returns the
        /// chosen type and VAT. If the dialog is closed without true, _bCancelYn is set and the
        /// defaults are returned.
        /// </summary>
        private void SetCashRcptType(double _dTotal, out int _iApprovalType, out double _dVat, out bool _bCancelYn)
        {
            _iApprovalType = 1;
            _dVat = 0;
            _bCancelYn = false;


            PosCashNumWindow winv = new PosCashNumWindow();
            winv.Owner = this;

            winv.m_dApproveTotal = _dTotal;
            winv.m_dVat = _dVat;
            winv.m_iApproveType = _iApprovalType;

            bool? ret = winv.ShowDialog();

            // A null or false result counts as a cancel, so the caller stops before contacting the
            // VAN.
            if (ret == null || ret == false)
            {
                _bCancelYn = true;
                return;
            }

            _dVat = winv.m_dVat;
            _iApprovalType = winv.m_iApproveType;
        }
        #endregion

        #region 전체반품, 반품 후 재등록의 마이너스Idx구하기
        /// <summary>
        /// Finds the negative slip created for ResultMasterIdx through the origin_midx its lines
        /// carry. It returns -1 when ResultMasterIdx is -1 or no line points back.
        /// </summary>
        private int GetMinusMasterIdx()
        {
            String sSql = string.Empty;
            string sMidx = "";
            int iMidx = -1;

            if (ResultMasterIdx == -1) { return -1; }

            // GROUP BY collapses the lines to one row per negative slip; ExecuteScalar returns the
            // first value.
            sSql = " select a.midx from sale_d as a where a.origin_midx = " + ResultMasterIdx;
            sSql += " group by a.midx";

            sMidx = GVar.Db.ExecuteScalar(sSql);

            // The helper returns text, and an empty string is kept as -1; anything else is parsed
            // as an int.
            if (sMidx != "")
            {
                iMidx = int.Parse(sMidx);
            }
            return iMidx;
        }
        #endregion

        #region 준비중(RPT)
        //RPT 준비중
        private void btnRPT_Pos_Click(object sender, RoutedEventArgs e)
        {
            // The button only shows a fixed message and changes no data.
            MessageBox.Show("준비중입니다.", "확인");

        }
        #endregion
    }
}
