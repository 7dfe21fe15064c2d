/*
 * Builds a customer ledger grid for either the purchase or the sales side, depending on the
 * BizMode passed to the constructor. A query of transaction lines and payment lines joined by
 * UNION ALL fills m_dtTable, and a second query sums each customer's opening balance into
 * m_dtTable2. RefreshSheet then post-processes the bound table in a fixed order: it inserts
 * brought-forward rows with running balances, adds optional subtotal rows, blank separator rows
 * and a grand total, and finally copies balances into the summary rows. Option flags in isChecked
 * and the three combo boxes are loaded from the user config in InitControls, and every query
 * builder reads them. The Loaded event must run InitControls before any query, because the combo
 * indexes and the find-box parameters it sets are read when the SQL is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;
using DevExpress.Xpf.Docking;
using MjWpfControls;
using MjLib;
using J3Main.UserControls;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 매입 및 매출처원장 Report
    /// </summary>
    [DesignTimeVisible(false)] // This will hide control runtime preview in VS designer
    public partial class CustomerLedgerReportUC : MdiChildCommon
    {
        /// <summary>
        /// Option flags read by index throughout the query and post-processing code. InitControls
        /// fills indexes 0–7 and 9–14 from config. btnOption_Click replaces the whole array with
        /// the option window's result.
        /// </summary>
        private bool[] isChecked = new bool[16];
        /// <summary>
        /// Ledger rows from Refresh_Sheet1. The table is bound to dataGrid1 and then changed in
        /// place: RefreshSheet inserts brought-forward, subtotal, blank and total rows into it.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// One row per customer code with a summed sumtot opening balance, filled by
        /// Refresh_Sheet2. AddPreBalanceRow looks customers up in it. RefreshSheet only re-queries
        /// it when no product filter is set.
        /// </summary>
        private DataTable m_dtTable2 = null;
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;
        /// <summary>
        /// Master, detail and payment table names, plus the opening-balance column. The constructor
        /// chooses them by mode, and the SQL builders splice them into their FROM and SELECT
        /// clauses.
        /// </summary>
        private string m_TableName_M = string.Empty;
        private string m_TableName_D = string.Empty;
        private string m_TableName2 = string.Empty;
        private string m_sFieldName = string.Empty;
        private string m_PrintTitle = string.Empty;
        private BizMode m_BizMode = BizMode.SELECT;
        private bool m_isMessageBoxHidden = false;
        private int m_custCount = 0;
        private double[,] m_CustTotalValue = null;
        /// <summary>
        /// Grand-total accumulators filled by AddPreBalanceRow. Index 0 holds summed opening
        /// balances, 1–5 hold qty, sup_amt, vat, dc and tot_amt, 6–8 hold amount, dc_1 and sumval,
        /// and 9 holds the closing balance that CalculateBalance writes to the total row.
        /// </summary>
        private double[] m_TotalSummaryValue = new double[10];
        /// <summary>
        /// Project finder parameters. They exist only when the project add-on is on, and
        /// fbCustomersBuy_AfterFind rewrites their CCode.
        /// </summary>
        private ProjectFindWindow.Params m_parm = null;
        private CustomersFindWindow.Params m_parm_cust = null;
        private ProductFindWindow.Params m_parm_prod = null;
        /// <summary>
        /// Set by RefreshSheetFromCustomerBalance when the panel is not yet visible.
        /// MdiChildCommon_ContentRendered consumes it to run the deferred query once.
        /// </summary>
        private bool m_bRefresh = false;
        /// <summary>
        /// Progress dialog created at the start of each RefreshSheet. It is closed on the error
        /// path, the empty-result paths and after a successful post-processing pass.
        /// </summary>
        WaitDialog m_WaitWin = null;

        public CustomerLedgerReportUC(BizMode _bizMode)
        {
            InitializeComponent();

            m_BizMode = _bizMode;

            #region 거래구분
            // The panel name becomes the enum name of the mode, so a purchase ledger and a sales
            // ledger get different names.
            this.Name = m_BizMode.ToString();

            // Any mode other than BUY, including the SELECT default, takes the sales tables and
            // the receive table.
            if (m_BizMode == BizMode.BUY)
            {
                m_TableName_M = "buy_m";
                m_TableName_D = "buy_d";
                m_TableName2 = "payment";
                m_sFieldName = "begin_arrear";
                this.Title = "매입처 원장";
            }
            else
            {
                m_TableName_M = "sale_m";
                m_TableName_D = "sale_d";
                m_TableName2 = "receive";
                m_sFieldName = "begin_recvbl";
                this.Title = "매출처 원장";
            }
            #endregion

            // Form options are stored under this class's type name. Grid layout is stored under
            // the ID of that same form config, so both modes share one set of options.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_bRefresh = false;
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If LoadedCommon fails inside InitControls, the panel closes before any query runs.
            if (InitControls() == false) this.Close();
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves the form config and the grid layout, so the column arrangement is restored the
            // next time the panel is opened.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5, F7 and F8 trigger query, print and Excel export only when no modifier key is
            // held, so Ctrl+F5 and similar combinations pass through.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(btnQuery);
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(btnPrint);
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(btnExcel);
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent dc = new MjDataGridPrintContent();
            // The title is chosen from two switches: a custom print title overrides this.Title,
            // and option 14 with a chosen customer prefixes the customer text. For example, option
            // 14 on, customer text "ABC" and an empty custom title give "ABC " followed by
            // this.Title.
            if (m_PrintTitle == string.Empty)
            {
                if (isChecked[14] && fbCustomersBuy.Code != string.Empty)
                    dc.Header.Title = fbCustomersBuy.Text + " " + this.Title;
                else
                    dc.Header.Title = this.Title;
            }
            else
            {
                if (isChecked[14] && fbCustomersBuy.Code != string.Empty)
                    dc.Header.Title = fbCustomersBuy.Text + " " + m_PrintTitle;
                else
                    dc.Header.Title = m_PrintTitle;
            }

            dc.Header.LeftText = GVar.LoginUser.OfficeName;
            // The header shows the selected period as short dates taken from both ends of the date
            // picker.
            dc.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")";
            // 가로방향
            dc.IsLandscape = true;
            dataGrid1.PrintDialog(dc, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports whatever the grid currently shows, including the inserted subtotal and blank
            // rows.
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        private void searchManageBox_Query(object sender, EventArgs e)
        {
            // The search box's query event is routed through the query button, so both paths run
            // the same RefreshSheet.
            ControlsUtil.PerformClick(btnQuery);
        }

        private bool InitControls()
        {
            // Grid styling in InitSpread runs before the config values are applied, so the later
            // column show/hide calls act on a grid that already has its style.
            if (LoadedCommon(m_cfgForm) == false) return false;

            InitSpread();

            #region Config

            // Each option is stored as a bool string with "False" as the default. bool.Parse
            // throws FormatException if a stored value is not "True" or "False".
            isChecked[0] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_일계생략", false.ToString()));
            isChecked[1] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_월계생략", false.ToString()));
            isChecked[2] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_업체계생략", false.ToString()));
            isChecked[3] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_할인금액을입금액에포함", false.ToString()));
            isChecked[4] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_건별잔액숨김", false.ToString()));
            isChecked[5] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_거래번호별조회", false.ToString()));
            isChecked[6] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_일별빈줄삽입", false.ToString()));
            isChecked[7] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_거래처별빈줄삽입", false.ToString()));
            isChecked[9] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_메일전송시비고숨김", false.ToString()));
            isChecked[10] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_무거래업체숨김", false.ToString()));
            isChecked[11] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_숨김업체포함", false.ToString()));
            isChecked[12] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_명세표발행분조회", false.ToString()));
            isChecked[13] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_계산서발행분조회", false.ToString()));
            isChecked[14] = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_인쇄시거래처명포함", false.ToString()));
            m_PrintTitle = m_cfgForm.GetValue("매입_매출처원장_인쇄제목", "");
            m_isMessageBoxHidden = bool.Parse(m_cfgForm.GetValue("매입_매출처원장_계산서작성일메세지생략", false.ToString()));

            // The project checkbox is shown and restored only when the project add-on is on.
            // Without the add-on its checked state is not loaded here.
            if (GVar.ConfigDB.AddonProjectManage)
            {
                chkShowProject.Visibility = Visibility.Visible;
                chkShowProject.IsChecked =
                    bool.Parse(m_cfgForm.GetValue("매입_매출처원장_프로젝트별조회", false.ToString()));
            }

            // Exactly one of comp_name and comp_alias is visible at a time, and the visible one is
            // moved to the first position. chkShowCompName_Click repeats the same swap.
            chkShowCompName.IsChecked =
                bool.Parse(m_cfgForm.GetValue("매입_매출처원장_상호명조회", false.ToString()));
            if (chkShowCompName.IsChecked == true)
            {
                dataGrid1.SetColumnHidden("comp_name", false);
                dataGrid1.SetColumnHidden("comp_alias", true);
                dataGrid1.Columns["comp_name"].VisibleIndex = 0;
            }
            else
            {
                dataGrid1.SetColumnHidden("comp_name", true);
                dataGrid1.SetColumnHidden("comp_alias", false);
                dataGrid1.Columns["comp_alias"].VisibleIndex = 0;
            }

            // 집계구분
            List<KeyValuePair<int, string>> GroupByList = new List<KeyValuePair<int, string>>();
            GroupByList.Add(new KeyValuePair<int, string>(0, "상세"));
            GroupByList.Add(new KeyValuePair<int, string>(1, "상품별"));
            GroupByList.Add(new KeyValuePair<int, string>(2, "일집계"));
            GroupByList.Add(new KeyValuePair<int, string>(3, "월집계"));

            cmbGroupBy.ItemsSource = GroupByList;
            // The selection handlers return when RemovedItems is empty, so restoring the saved
            // index here does not start a query.
            cmbGroupBy.SelectedIndex = int.Parse(m_cfgForm.GetValue("매출처원장_집계구분", "0"));

            // 정렬구분
            List<KeyValuePair<int, string>> OrderByList = new List<KeyValuePair<int, string>>();
            OrderByList.Add(new KeyValuePair<int, string>(0, "코드순"));
            OrderByList.Add(new KeyValuePair<int, string>(1, "이름순"));
            OrderByList.Add(new KeyValuePair<int, string>(2, "처리시간순"));

            cmbOrderBY.ItemsSource = OrderByList;
            cmbOrderBY.SelectedIndex = int.Parse(m_cfgForm.GetValue("매출처원장_정렬구분", "0"));

            // Type
            List<KeyValuePair<int, string>> TypeList = new List<KeyValuePair<int, string>>();
            TypeList.Add(new KeyValuePair<int, string>(0, "기간전체:"));
            TypeList.Add(new KeyValuePair<int, string>(1, "거래일자:"));
            TypeList.Add(new KeyValuePair<int, string>(2, "계산서작성일:"));

            cmbType.ItemsSource = TypeList;
            // Type index 0 means the whole period, 1 means transaction date and 2 means
            // tax-invoice write date. The default is 1.
            cmbType.SelectedIndex = int.Parse(m_cfgForm.GetValue("매출처원장_조회구분", "1"));
            dtpDate.ThisMonth();
            #endregion

            if (GVar.ConfigDB.AddonProjectManage)
            {
                // CCode starts at -1 until a customer is picked. fbCustomersBuy_AfterFind then
                // sets it to the customer code, or to 0 when the pick fails.
                m_parm = new ProjectFindWindow.Params("");
                m_parm.Ocode = GVar.LoginUser.OfficeCode;
                m_parm.CCode = -1;
                fbProject.Parms = m_parm;
                pnlFbProject.Visibility = Visibility.Visible;
            }
            else
            {
                pnlFbProject.Visibility = Visibility.Collapsed;
            }

            // 거래처
            m_parm_cust = new CustomersFindWindow.Params("");
            m_parm_cust.BizMode = m_BizMode;
            // With multi-select on, ResultMutiCode is appended directly after "c.code" in the
            // WHERE clause, so it must carry its own operator, such as an IN list.
            m_parm_cust.IsAllowMultiSelect = true;
            fbCustomersBuy.Parms = m_parm_cust;

            // 상품
            m_parm_prod = new ProductFindWindow.Params("");
            m_parm_prod.IsAllowMultiSelect = true;
            fbProduct.Parms = m_parm_prod;

            return true;
        }

        private void InitSpread()
        {
            // Sets the grid style with a fixed two-band header, using the saved grid
            // configuration.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.HeaderInFixedTwoBand);

            #region 그리드 설정
            // Numeric columns get their decimal places from global options: quantity, price and
            // amount each have their own setting.
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("dc_1", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("sumval", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("remainAmount", GVar.ConfigDB.OptAmtDecNum);

            // In BUY mode only the amount and sumval headers are relabelled. The column bindings
            // stay the same.
            if (m_BizMode == BizMode.BUY)
            {
                dataGrid1.Columns["amount"].Header = "출금액";
                dataGrid1.Columns["sumval"].Header = "출금+할인";
            }

            // The project name column is visible, printable and offered in the column chooser only
            // with the project add-on.
            if (GVar.ConfigDB.AddonProjectManage)
            {
                dataGrid1.Columns["const_name"].Visible = true;
                dataGrid1.Columns["const_name"].AllowPrinting = true;
                dataGrid1.Columns["const_name"].ShowInColumnChooser = true;
            }
            else
            {
                dataGrid1.Columns["const_name"].Visible = false;
                dataGrid1.Columns["const_name"].AllowPrinting = false;
                dataGrid1.Columns["const_name"].ShowInColumnChooser = false;
            }

            // Box and piece quantity columns follow the global box setting and are formatted as
            // whole numbers.
            dataGrid1.Columns["box_qty"].Visible = GVar.IsBoxUse;
            dataGrid1.Columns["box_qty"].AllowPrinting = GVar.IsBoxUse;
            dataGrid1.Columns["box_qty"].ShowInColumnChooser = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].Visible = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].AllowPrinting = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].ShowInColumnChooser = GVar.IsBoxUse;
            dataGrid1.SetColumnTypeNumber("box_qty", 0);
            dataGrid1.SetColumnTypeNumber("piece_qty", 0);

            #endregion

            ControlsUtil.SetDocumentPanelBackground(this.backPanel, m_BizMode, true);
        }

        private void TotalSummaryValueClear()
        {
            // Resets every accumulator to zero. AddPreBalanceRow only adds with +=, so skipping
            // this would carry totals over from the previous query.
            for (int i = 0; i < m_TotalSummaryValue.Length; i++)
            {
                m_TotalSummaryValue[i] = 0;
            }
        }

        #region  조회
        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            // The grid is unbound first, so a failed or empty query leaves nothing from the
            // previous result on screen.
            dataGrid1.ItemsSource = null;

            #region 집계 초기화
            if (m_CustTotalValue != null) m_CustTotalValue.Initialize();
            // The summary array is created with the field, so this reset runs on every refresh.
            if (m_TotalSummaryValue != null) TotalSummaryValueClear();
            #endregion

            this.Cursor = Cursors.Wait;
            m_WaitWin = new WaitDialog(Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            try
            {
                #region Where절 생성 및 매출처원장 시작일 구하기
                string _sWHERE = string.Empty;
                // The opening-balance window ends on the day before the period starts. A period
                // beginning on the 1st of a month therefore sums through the last day of the
                // previous month.
                string _sDateTo = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");
                // The helper's result gets "-01" appended, so it is used as a year-month. The
                // resulting first day is the lower bound of the opening-balance window and
                // supplies the yyyymm key of customer_begin_balance.
                string _sDateFrom = DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";

                if (GVar.ConfigDB.AddonProjectManage)
                {
                    if (chkShowProject.IsChecked == true)
                    {
                        // In project view the start becomes the sentinel "0000-00-01".
                        // Refresh_Sheet1 turns it into yyyymm "000000", and Refresh_Sheet2 maps it
                        // to "0000-01-01".
                        _sDateFrom = "0000-00-01";
                    }
                }

                // Customer filter precedence: a multi-select fragment wins, then a single code,
                // otherwise every customer of the login office whose biztype is 2 or equals the
                // mode's integer value.
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    if (!fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                    {
                        _sWHERE += string.Format(" AND c.code = {0}", fbCustomersBuy.Code);
                    }
                    else
                    {
                        _sWHERE = _sWHERE + " AND c.ocode = " + GVar.LoginUser.OfficeCode;
                        _sWHERE = _sWHERE + " AND (c.biztype = " + 2 + " OR c.biztype = " + (int)m_BizMode + ")";
                        // Hidden customers are excluded unless option 11 is on. This applies only
                        // when no customer was picked.
                        if (isChecked[11] == false)
                        {
                            _sWHERE = _sWHERE + " AND c.hidden = 0";
                        }
                    }
                }
                else
                {
                    _sWHERE += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
                }

                if (fbEmployees.Code != string.Empty)
                {
                    // The employee filter is added on top of whichever customer filter was chosen
                    // above.
                    _sWHERE = _sWHERE + " AND c.charge_code = " + fbEmployees.Code;
                }

                string parm = string.Empty;
                // Product filter precedence: multi-select fragment, then a positive product code,
                // then a LIKE on the typed name. No wildcards are added, so LIKE matches the whole
                // text unless the user types wildcards; single quotes are doubled.
                if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
                {
                    if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    {
                        parm = " AND b.pcode = " + fbProduct.Code;
                    }
                    else
                    {
                        if (fbProduct.Text != string.Empty)
                        {
                            parm = " AND b.pname LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                        }
                    }
                }
                else
                {
                    parm = string.Format(" AND b.pcode  {0}", fbProduct.ResultMutiCode);
                }
                #endregion

                #region Sheet1 전표년월과 거래처별로 건수를 조회
                // A product filter makes Refresh_Sheet1 select 0 as balance. Because payment rows
                // are not tied to products, the payment and balance columns are hidden and the
                // opening-balance query is skipped.
                Refresh_Sheet1(_sWHERE, _sDateFrom, parm != string.Empty, parm);
                if (parm != string.Empty)
                {
                    dataGrid1.Columns["amount"].Visible = false;
                    dataGrid1.Columns["dc_1"].Visible = false;
                    dataGrid1.Columns["sumval"].Visible = false;
                    dataGrid1.Columns["remainAmount"].Visible = false;
                }
                #endregion

                // Without a product filter, m_dtTable2 is rebuilt. With one, m_dtTable2 keeps
                // whatever an earlier query left in it.
                if (parm == string.Empty)
                {
                    #region Sheet2 전표일자에 해당하는 발생 매출액(VAT포함)과 입금액(+할인액)을 거래처별로 조회
                    Refresh_Sheet2(_sWHERE, _sDateTo, _sDateFrom);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // On a query error the cursor and wait dialog are restored before the exception is
                // reported, and post-processing is skipped.
                this.Cursor = Cursors.Arrow;
                m_WaitWin.Close();
                GMod.ExceptionCommon(ex, true, "");

                return;
            }

            this.Cursor = Cursors.Arrow;

            // If neither the ledger nor the opening balances returned rows, the empty message is
            // shown and post-processing is skipped.
            if (m_dtTable.Rows.Count == 0 && (m_dtTable2 == null || m_dtTable2.Rows.Count == 0))
            {
                m_WaitWin.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

                return;
            }
            // The table is bound before post-processing because setAddRowValue and
            // CalculateBalance write through grid cells by row handle as well as through the
            // table.
            dataGrid1.ItemsSource = m_dtTable;

            #region 거래원장 처리
            if (m_dtTable.Rows.Count > 0)
            {

                #region 전기이월 잔액 계산 및 Row추가
                // Brought-forward rows and running balances are computed first, on the raw query
                // rows. The subtotal rows added later take their balance from the row above them
                // in CalculateBalance.
                AddPreBalanceRow(m_dtTable);
                #endregion

                // 소계시 표기할 칼럼리스트
                string[] _sSubTitle;
                // These columns are summed into every subtotal and into the grand total. delAddRow
                // tests the same columns for zero.
                string[] _sCol_SubTotal = { 
                "box_qty", "piece_qty", "qty", "sup_amt", "vat", "dc", "tot_amt"
              , "amount", "dc_1", "sumval" };

                #region 1. 거래번호별 소계
                // With option 5 on, a subtotal row is added per customer, deal number and date.
                // The project name joins the key in project view.
                if (isChecked[5])
                {
                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSubTitle = new string[] { "code", "const_name", "dealnum", "dealdate" };
                        }
                        else
                        {
                            _sSubTitle = new string[] { "code", "dealnum", "dealdate" };
                        }
                    }
                    else
                    {
                        _sSubTitle = new string[] { "code", "dealnum", "dealdate" };
                    }

                    dataGrid1.AddSubTotalRowMutliIndicate(m_dtTable, _sSubTitle, _sCol_SubTotal, "[거래번호계]", "pname");

                    // Subtotals whose listed amounts all sum to zero are removed, and r-- revisits
                    // the index that the next row slides into. Kept subtotals get the customer and
                    // date fields of the row above them.
                    for (int r = 0; r < m_dtTable.Rows.Count; r++)
                    {
                        if (m_dtTable.Rows[r]["pname"].ToString() == "[거래번호계]")
                        {
                            if (delAddRow(r))
                            {
                                m_dtTable.Rows.RemoveAt(r);
                                r--;
                            }
                            else
                            {
                                setAddRowValue(r);
                            }
                        }
                    }
                }
                #endregion

                #region 2. 일계

                // Daily subtotals are added unless option 0 is on. The key is customer plus deal
                // date, plus the project name in project view.
                if (isChecked[0] == false)
                {
                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSubTitle = new string[] { "code", "const_name", "dealdate" };
                        }
                        else
                        {
                            _sSubTitle = new string[] { "code", "dealdate" };
                        }
                    }
                    else
                    {
                        _sSubTitle = new string[] { "code", "dealdate" };
                    }

                    dataGrid1.AddSubTotalRowMutliIndicate(m_dtTable, _sSubTitle, _sCol_SubTotal, "[일계]", "pname");

                    for (int r = 0; r < m_dtTable.Rows.Count; r++)
                    {
                        if (m_dtTable.Rows[r]["pname"].ToString() == "[일계]")
                        {
                            if (delAddRow(r))
                            {
                                m_dtTable.Rows.RemoveAt(r);
                                r--;
                            }
                            else
                            {
                                setAddRowValue(r);
                            }
                        }
                    }
                }
                #endregion

                #region 3. 월계
                // Monthly subtotals are added unless option 1 is on. They group on dealdate_month,
                // which both halves of the query select under the same condition.
                if (isChecked[1] == false)
                {
                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSubTitle = new string[] { "code", "const_name", "dealdate_month" };
                        }
                        else
                        {
                            _sSubTitle = new string[] { "code", "dealdate_month" };
                        }
                    }
                    else
                    {
                        _sSubTitle = new string[] { "code", "dealdate_month" };
                    }

                    dataGrid1.AddSubTotalRowMutliIndicate(m_dtTable, _sSubTitle, _sCol_SubTotal, "[월계]", "pname");

                    for (int r = 0; r < m_dtTable.Rows.Count; r++)
                    {
                        if (m_dtTable.Rows[r]["pname"].ToString() == "[월계]")
                        {
                            if (delAddRow(r))
                            {
                                m_dtTable.Rows.RemoveAt(r);
                                r--;
                            }
                            else
                            {
                                // Only the customer fields are copied. Date, deal number and
                                // project name are set to four spaces, which read as non-empty to
                                // the != string.Empty checks but as blank after Trim in
                                // EmptyRowAdd.
                                setAddRowValue(r, false);
                                m_dtTable.Rows[r]["dealdate"] = EmptyCnt(4);
                                m_dtTable.Rows[r]["dealnum"] = EmptyCnt(4);

                                if (GVar.ConfigDB.AddonProjectManage)
                                {
                                    if (chkShowProject.IsChecked == true)
                                    {
                                        m_dtTable.Rows[r]["const_name"] = EmptyCnt(4);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 4. 업체계
                // Customer subtotals are added unless option 2 is on. Unlike the other subtotal
                // kinds, zero-sum rows are kept.
                if (isChecked[2] == false)
                {
                    dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable, "code", _sCol_SubTotal, "[업체계]", "pname");
                    for (int r = 0; r < m_dtTable.Rows.Count; r++)
                    {
                        if (m_dtTable.Rows[r]["pname"].ToString() == "[업체계]")
                        {
                            // Date and deal number get five spaces instead of copied values, so
                            // the row shows only customer fields apart from its amounts.
                            setAddRowValue(r, false);
                            m_dtTable.Rows[r]["dealdate"] = EmptyCnt(5);
                            m_dtTable.Rows[r]["dealnum"] = EmptyCnt(5);

                            if (GVar.ConfigDB.AddonProjectManage)
                            {
                                if (chkShowProject.IsChecked == true)
                                {
                                    m_dtTable.Rows[r]["const_name"] = EmptyCnt(5);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 5. 일자별 빈줄삽입

                // With option 6, a blank row goes between different dates of the same customer,
                // and the grid is rebound to show the inserted rows.
                if (isChecked[6])
                {
                    EmptyRowAdd(m_dtTable, "dealdate", 2);
                    dataGrid1.ItemsSource = m_dtTable;
                }
                #endregion

                #region 6. 거래처별 빈줄삽입
                // With option 7, a blank row goes between customers. The rebind is wrapped in
                // Begin/EndDataUpdate.
                if (isChecked[7])
                {
                    EmptyRowAdd(m_dtTable, "code", 3);
                    dataGrid1.BeginDataUpdate();
                    dataGrid1.ItemsSource = m_dtTable;
                    dataGrid1.EndDataUpdate();
                }
                #endregion

                #region 7. 총합계
                // The grand total row is added after all subtotals and blank rows, with an empty
                // key and the same summed columns.
                dataGrid1.AddGrandTotalSummaryRow(m_dtTable, "", _sCol_SubTotal, "[총 합계]", "pname");
                #endregion

                #region 8. Balance 계산
                // Runs last, because it fills balances into subtotal and total rows using the row
                // directly above each one.
                CalculateBalance(m_dtTable);


                // Cell merging on the project name is enabled only in project view, where that
                // column carries real values.
                if (GVar.ConfigDB.AddonProjectManage)
                {
                    if (chkShowProject.IsChecked == true)
                    {
                        dataGrid1.Columns["const_name"].AllowCellMerge = true;
                    }
                    else
                    {
                        dataGrid1.Columns["const_name"].AllowCellMerge = false;
                    }
                }
                else
                {
                    dataGrid1.Columns["const_name"].AllowCellMerge = false;
                }

                #endregion

                // The wait dialog and success message are handled inside this branch, so an empty
                // ledger with opening balances skips both here.
                m_WaitWin.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC, this);
            }
            #endregion

        }

        private void EmptyRowAdd(DataTable _table, string _field, int emptyCnt)
        {
            // Walks m_dtTable and inserts a blank row wherever the value of _field changes between
            // neighbours. Inserts happen while walking, so i++ after each insert skips the new
            // row.
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                if (i < m_dtTable.Rows.Count - 1)
                {
                    // For date separators, a row is skipped when the next row belongs to another
                    // customer or the current date is blank, so separators only split dates within
                    // one customer. For example, dates D1, D1, D2 for one customer give one blank
                    // row after the second row.
                    if (_field != "code")
                    {
                        if (m_dtTable.Rows[i]["code"].ToString() != m_dtTable.Rows[i + 1]["code"].ToString())
                            continue;
                        if (m_dtTable.Rows[i][_field].ToString().Trim() == "")
                            continue;
                    }
                    // No row is inserted when the value is unchanged, or when the next value is
                    // blank, such as a subtotal row's whitespace date.
                    if (m_dtTable.Rows[i][_field].ToString() == m_dtTable.Rows[i + 1][_field].ToString())
                        continue;
                    if (m_dtTable.Rows[i + 1][_field].ToString().Trim() == "")
                        continue;


                    #region 일자별, 거래번호별, 거래처별 빈줄삽입을 위한 코드
                    DataRow nRow = m_dtTable.NewRow();
                    // Date separators copy the customer code and names, so the blank row stays
                    // inside that customer's block. Customer separators leave them empty.
                    if (_field != "code")
                    {
                        nRow["code"] = m_dtTable.Rows[i]["code"];
                        nRow["comp_name"] = m_dtTable.Rows[i]["comp_name"];
                        nRow["comp_alias"] = m_dtTable.Rows[i]["comp_alias"];
                    }

                    // Three spaces mark separator rows, distinct from the 1, 2, 4 and 5 space
                    // markers used by other row kinds.
                    nRow["dealdate"] = EmptyCnt(3);
                    nRow["dealnum"] = EmptyCnt(3);

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            nRow["const_name"] = EmptyCnt(3);
                        }
                    }
                    m_dtTable.Rows.InsertAt(nRow, i + 1);
                    i++;
                    #endregion
                }
            }
        }

        private string EmptyCnt(int emptyCnt)
        {
            // Builds a string of emptyCnt spaces. Because it starts from null, a count of zero
            // returns null rather than an empty string.
            string str = null;
            for (int j = 0; j < emptyCnt; j++) str += " ";
            return str;
        }

        /// <summary>
        /// Returns true when the eleven parsed values add up to zero. Values that cancel out, such
        /// as 5 and -5, also count as zero. Every listed cell must format as a number, because
        /// double.Parse throws on an empty string.
        /// </summary>
        private bool delAddRow(int row)
        {
            string boxQty = m_dtTable.Rows[row]["box_qty"].ToString();
            string pieceQty = m_dtTable.Rows[row]["piece_qty"].ToString();
            string qty = m_dtTable.Rows[row]["qty"].ToString();
            string supAmt = m_dtTable.Rows[row]["sup_amt"].ToString();
            string vat = m_dtTable.Rows[row]["vat"].ToString();
            string dc = m_dtTable.Rows[row]["dc"].ToString();
            string dc2 = m_dtTable.Rows[row]["dc"].ToString();
            string totAmt = m_dtTable.Rows[row]["tot_amt"].ToString();
            string amount = m_dtTable.Rows[row]["amount"].ToString();
            string dc1 = m_dtTable.Rows[row]["dc_1"].ToString();
            string sumval = m_dtTable.Rows[row]["sumval"].ToString();

            double result = double.Parse(boxQty) + double.Parse(pieceQty) + double.Parse(qty) + double.Parse(supAmt) + double.Parse(vat) + double.Parse(dc)
                          + double.Parse(dc2) + double.Parse(totAmt) + double.Parse(amount) + double.Parse(dc1) + double.Parse(sumval);

            if (result == 0) return true;
            else return false;


        }

        /// <summary>
        /// Copies customer code and names, and with allFill also date, deal number and project
        /// name, from the row above into both the DataTable and the grid cells. Row must be at
        /// least 1. The table index is used as the grid row handle.
        /// </summary>
        private void setAddRowValue(int row, bool allFill = true)
        {
            m_dtTable.Rows[row]["code"] = m_dtTable.Rows[row - 1]["code"];
            m_dtTable.Rows[row]["comp_name"] = m_dtTable.Rows[row - 1]["comp_name"];
            m_dtTable.Rows[row]["comp_name"] = m_dtTable.Rows[row - 1]["comp_name"];
            m_dtTable.Rows[row]["comp_alias"] = m_dtTable.Rows[row - 1]["comp_alias"];

            dataGrid1.SetCellValue(row, dataGrid1.Columns["code"], dataGrid1.GetCellValue(row - 1, dataGrid1.Columns["code"]));
            dataGrid1.SetCellValue(row, dataGrid1.Columns["comp_name"], dataGrid1.GetCellValue(row - 1, dataGrid1.Columns["comp_name"])); // 강제
            dataGrid1.SetCellValue(row, dataGrid1.Columns["comp_alias"], dataGrid1.GetCellValue(row - 1, dataGrid1.Columns["comp_alias"])); // 강제




            // Subtotals per deal or day keep the date and deal number of their group. Monthly and
            // customer subtotals pass false and blank those fields instead.
            if (allFill)
            {
                m_dtTable.Rows[row]["dealdate"] = m_dtTable.Rows[row - 1]["dealdate"];
                m_dtTable.Rows[row]["dealnum"] = m_dtTable.Rows[row - 1]["dealnum"];

                dataGrid1.SetCellValue(row, dataGrid1.Columns["dealdate"], dataGrid1.GetCellValue(row - 1, dataGrid1.Columns["dealdate"])); // 강제 
                dataGrid1.SetCellValue(row, dataGrid1.Columns["dealnum"], dataGrid1.GetCellValue(row - 1, dataGrid1.Columns["dealnum"])); // 강제 
                if (GVar.ConfigDB.AddonProjectManage)
                {
                    if (chkShowProject.IsChecked == true)
                    {
                        m_dtTable.Rows[row]["const_name"] = m_dtTable.Rows[row - 1]["const_name"];

                        dataGrid1.SetCellValue(row, dataGrid1.Columns["const_name"], dataGrid1.GetCellValue(row - 1, dataGrid1.Columns["const_name"])); // 강제 
                    }
                }
            }
        }

        private void CalculateBalance(DataTable _table)
        {

            // Reads the first row's code and remainAmount. Row 0 is a brought-forward row from
            // AddPreBalanceRow, which always sets code, so the int cast has a value there.
            int precode = (int)_table.Rows[0]["code"];
            Int32 _nRow = _table.Rows.Count;

            double _dRemainAmount = double.Parse(_table.Rows[0]["remainAmount"].ToString());

            double TotalRemainAmount = 0;

            dataGrid1.BeginDataUpdate();

            for (int i = 0; i < _nRow; i++)
            {

                if (_table.Rows[i]["code"].ToString() != string.Empty)
                {
                    if (precode != (int)_table.Rows[i]["code"])
                    {
                        precode = (int)_table.Rows[i]["code"];
                    }
                }

                // Every row must hold an isSubTotal value that parses as an integer. 1 marks
                // subtotal rows and 2 marks the grand total row; other values leave the row
                // untouched.
                switch (int.Parse(_table.Rows[i]["isSubTotal"].ToString()))
                {
                    // A subtotal shows the balance of the line directly above it. For example, a
                    // daily total after a row with remainAmount 120 also shows 120.
                    case 1:
                        _table.Rows[i]["comp_name"] = _table.Rows[i - 1]["comp_name"];
                        _table.Rows[i]["comp_alias"] = _table.Rows[i - 1]["comp_alias"];
                        _table.Rows[i]["remainAmount"] = _table.Rows[i - 1]["remainAmount"];

                        if (_table.Rows[i]["pname"].ToString() == "[업체계]")
                        {
                            TotalRemainAmount += _dRemainAmount;
                        }
                        break;
                    case 2:
                        // The total row shows the summed opening balances in pnorm as "#,##0", for
                        // example "[이월: 1,000]", and the closing balance from index 9 as its
                        // remainAmount.
                        _table.Rows[i]["pnorm"] = "[이월: " + m_TotalSummaryValue[0].ToString("#,##0") + "]";
                        _table.Rows[i]["remainAmount"] = m_TotalSummaryValue[9];
                        break;
                }
            }



            dataGrid1.EndDataUpdate();
        }
        private void AddPreBalanceRow(DataTable _table)
        {
            // Starting at 0 means a first customer whose code is 0 is not treated as a new
            // customer. New customers are detected by a code change, so each customer's rows must
            // be adjacent.
            int pre_custCode = 0;
            Int32 _nRow = _table.Rows.Count;
            double _dRemainAmount = 0;

            dataGrid1.BeginDataUpdate();

            // Adds a marker column for brought-forward rows. Adding it a second time to the same
            // table would throw, and each query returns a fresh table.
            DataColumn dc = new DataColumn("isPreBalance", typeof(int));
            _table.Columns.Add(dc);

            for (int i = 0; i < _nRow; i++)
            {
                if (pre_custCode != (int)_table.Rows[i]["code"])
                {
                    pre_custCode = (int)_table.Rows[i]["code"];

                    DataRow newRow;
                    // If the customer's first row is a real transaction, a new brought-forward row
                    // is built. If it has no date, such as a customer row from the LEFT JOIN with
                    // no deals, that row itself becomes the brought-forward row.
                    if (_table.Rows[i]["dealdate"] != DBNull.Value && (_table.Rows[i]["dealdate"].ToString() != string.Empty))
                    {
                        newRow = _table.NewRow();
                    }
                    else
                    {
                        newRow = _table.Rows[i];
                    }
                    newRow["code"] = pre_custCode;
                    newRow["comp_name"] = _table.Rows[i]["comp_name"];
                    newRow["comp_alias"] = _table.Rows[i]["comp_alias"];
                    newRow["telno"] = _table.Rows[i]["telno"];
                    newRow["hpno"] = _table.Rows[i]["hpno"];
                    newRow["faxno"] = _table.Rows[i]["faxno"];
                    newRow["address"] = _table.Rows[i]["address"];
                    newRow["ceo_name"] = _table.Rows[i]["ceo_name"];
                    newRow["pname"] = "[전기이월]";
                    newRow["dealdate"] = _table.Rows[i]["dealdate"];
                    newRow["dealnum"] = EmptyCnt(1);
                    newRow["isPreBalance"] = 1;

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            newRow["const_name"] = EmptyCnt(1);
                        }
                    }

                    // The inserted row gets the month of the first transaction, so monthly
                    // subtotals group it with that month.
                    if (isChecked[1] == false && _table.Rows[i]["dealdate"].ToString() != string.Empty)
                    {
                        newRow["dealdate_month"] = DateTime.Parse(_table.Rows[i]["dealdate"].ToString()).ToString("yyyy-MM");
                    }

                    _dRemainAmount = 0;
                    // The customer's opening balance is read from sumtot in m_dtTable2 and becomes
                    // both the row's remainAmount and the start of the running balance. A customer
                    // missing from m_dtTable2 starts at 0.
                    if (m_dtTable2 != null)
                    {
                        int nCustCode = int.Parse(newRow["code"].ToString());
                        DataRow[] findrow = m_dtTable2.Select("code = " + nCustCode);
                        if (findrow != null && findrow.Length > 0)
                        {
                            double _dBalance = double.Parse(findrow[0]["sumtot"].ToString());
                            newRow["remainAmount"] = _dBalance;
                            _dRemainAmount = _dBalance;
                        }
                    }
                    m_TotalSummaryValue[0] += _dRemainAmount;

                    // After InsertAt, the new row sits at index i and the customer's first
                    // transaction moves to i+1. _nRow++ keeps the loop covering every original
                    // row, and the next pass reaches that transaction through the else branch.
                    if ((_table.Rows[i]["dealdate"] != DBNull.Value) && (_table.Rows[i]["dealdate"].ToString() != string.Empty))
                    {
                        _table.Rows.InsertAt(newRow, i);
                        _nRow++;
                    }
                    // Either way, index i now points at the brought-forward row, so its date and
                    // deal number become two spaces.
                    _table.Rows[i]["dealdate"] = EmptyCnt(2); // 중간인 경우 전기이월로 강제 UPDATE칠 경우 모두 전기이월로 변경됨 
                    _table.Rows[i]["dealnum"] = EmptyCnt(2); // 다음 행부터 표시되도록 위에서 새로 추가할 수 도 있음

                    // Unlike the surrounding checks, this one tests the checkbox's visibility
                    // instead of the add-on flag.
                    if (chkShowProject.IsChecked == true && chkShowProject.Visibility == Visibility.Visible)
                    {
                        _table.Rows[i]["const_name"] = EmptyCnt(2);
                    }

                    m_custCount++;
                }
                else
                {
                    // With option 4 on, no running balances are written and no totals are
                    // gathered. In that case index 9 ends up equal to index 0 after the final
                    // line.
                    if (isChecked[4] == false)
                    {
                        // Transaction rows carry a balance value, while payment rows from
                        // Refresh_Sheet4 carry '' there. Transactions add tot_amt and payments
                        // subtract dc_1 plus amount. For example, an opening balance of 100, a
                        // sale of 50 and a receipt of 30 give 100, 150 and 120.
                        if (_table.Rows[i]["balance"].ToString() != string.Empty)
                        {
                            // Transaction rows without a date, such as a customer row with no
                            // deals, add nothing but still receive the current balance.
                            if (_table.Rows[i]["dealdate"].ToString() != string.Empty)
                            {
                                _dRemainAmount += double.Parse(_table.Rows[i]["tot_amt"].ToString());

                                #region  전체
                                m_TotalSummaryValue[1] += double.Parse(_table.Rows[i]["qty"].ToString());
                                m_TotalSummaryValue[2] += double.Parse(_table.Rows[i]["sup_amt"].ToString());
                                m_TotalSummaryValue[3] += double.Parse(_table.Rows[i]["vat"].ToString());
                                m_TotalSummaryValue[4] += double.Parse(_table.Rows[i]["dc"].ToString());
                                m_TotalSummaryValue[5] += double.Parse(_table.Rows[i]["tot_amt"].ToString());

                                m_TotalSummaryValue[9] += double.Parse(_table.Rows[i]["tot_amt"].ToString());
                                #endregion

                            }

                        }
                        else
                        {
                            _dRemainAmount -= double.Parse(_table.Rows[i]["dc_1"].ToString()) + double.Parse(_table.Rows[i]["amount"].ToString());

                            m_TotalSummaryValue[6] += double.Parse(_table.Rows[i]["amount"].ToString());
                            m_TotalSummaryValue[7] += double.Parse(_table.Rows[i]["dc_1"].ToString());
                            m_TotalSummaryValue[8] += double.Parse(_table.Rows[i]["sumval"].ToString());

                        }
                        _table.Rows[i]["remainAmount"] = _dRemainAmount;
                    }
                }
            }

            // Closing balance is the summed transaction totals plus openings minus summed sumval.
            // With the numbers above: 50 + 100 − 30 = 120.
            m_TotalSummaryValue[9] += m_TotalSummaryValue[0] - m_TotalSummaryValue[8]; // 총합계

            dataGrid1.EndDataUpdate();
        }

        // 매출처 원장
        private void Refresh_Sheet1(string _sWHERE, string _sDateFrom, bool bIsSkipBalance, string temp)
        {
            // Builds the ledger query as customers joined with their opening-balance month row and
            // the transaction subquery from Refresh_Sheet3, then appends the payment rows from
            // Refresh_Sheet4 with UNION ALL. The halves are matched by position, so any column
            // added here needs a column at the same position in Refresh_Sheet4.
            string _sSQLStr = string.Empty;

            #region _sSQLStr문 생성
            _sSQLStr += " SELECT c.code";

            // With a product filter, balance is 0 instead of the opening-balance field. It stays
            // non-empty either way, so AddPreBalanceRow still treats these rows as transactions.
            if (bIsSkipBalance)
            {
                _sSQLStr += ", 0 AS balance";
            }
            else
            {
                _sSQLStr += ", b." + m_sFieldName + " AS balance";
            }

            // data_type is 0 here and 1 in the payment half. It is the second-to-last sort key, so
            // on the same date transactions sort before payments.
            _sSQLStr += ", c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, CONCAT(c.zipcode , ' ', c.addr_m , ' ', c.addr_d) AS address"
                                + ", 0.0 AS remainAmount, 0 AS data_type ";

            // Detail mode also carries midx, seq and taxno, which the double-click handler uses to
            // open a deal. Daily and monthly modes return 0 for box and piece quantities.
            int SelectIndex = cmbGroupBy.SelectedIndex;
            switch (SelectIndex)
            {
                case 0:
                    _sSQLStr += ", j1.dealdate, j1.dealnum, j1.remarks, j1.pname, j1.pnorm, j1.price, j1.qty, j1.unit, j1.sup_amt, j1.vat"
                                    + ", j1.dc, j1.tot_amt, j1.midx, j1.seq, j1.taxno, j1.color, j1.color_name, j1.box_qty, j1.piece_qty";
                    break;
                case 1:
                    _sSQLStr += ", j1.dealdate, j1.dealnum, j1.remarks, j1.pname, j1.pnorm, j1.price, j1.qty, j1.unit, j1.sup_amt, j1.vat"
                                    + ", j1.dc, j1.tot_amt, j1.color, j1.color_name, j1.box_qty, j1.piece_qty";
                    break;
                case 2:
                case 3:
                    _sSQLStr += ", j1.dealdate, j1.dealnum, j1.remarks, j1.pname, j1.pnorm, j1.price, j1.qty, j1.unit, j1.sup_amt, j1.vat"
                                    + ", j1.dc, j1.tot_amt, 0 AS box_qty, 0 AS piece_qty";
                    break;
            }


            // Payment-only columns are null or empty for transaction rows, so the positional union
            // lines up with Refresh_Sheet4.
            _sSQLStr += ", null AS dc_1, null AS amount, null as sumval, '' AS usepoint"
                    + ", '' AS submemo, '' AS dealidx, '' AS nidx";

            if (GVar.ConfigDB.AddonProjectManage)
            {
                if (chkShowProject.IsChecked == true)
                {
                    // ord is 1 for rows with a date and 0 for customer rows without deals. Sorting
                    // ord descending puts dated rows first within each customer.
                    _sSQLStr += ", j1.const_code, j1.const_name, IF(j1.dealdate IS NOT NULL, 1, 0) AS ord";
                }
            }

            // dealdate_month is selected under the same condition as in Refresh_Sheet4, so both
            // halves keep the same column count.
            if (isChecked[1] == false)
            {
                _sSQLStr += ", FORMAT(j1.dealdate, 'yyyy-mm') AS dealdate_month";
            }

            _sSQLStr += ", j1.data_updated";
            _sSQLStr += ", j1.code1, j1.code2, j1.pce_bcode1";

            // Each JOIN closes one of the opening parentheses. Any JOIN added here must also add a
            // matching "(" to keep the nesting balanced.
            _sSQLStr += " FROM ((customers AS c";
            _sSQLStr += " INNER JOIN customer_begin_balance AS b ON c.code = b.ccode)";

            // With option 10, an INNER JOIN drops customers that have no transactions in the
            // subquery. Otherwise they appear as a single undated row.
            if (isChecked[10])
            {
                _sSQLStr += " INNER JOIN (";
            }
            else
            {
                _sSQLStr += " LEFT JOIN (";
            }

            // The subquery gets the customer filter plus the product filter, while the outer WHERE
            // gets only the customer filter.
            _sSQLStr += Refresh_Sheet3(_sWHERE + temp);

            _sSQLStr += ")  j1 ON (c.code = j1.ccode))";

            // The yyyymm key is the first six digits of the start date with dashes removed. The
            // project sentinel "0000-00-01" becomes "000000".
            _sSQLStr += " WHERE b.yyyymm = " + _sDateFrom.Replace("-", "").Substring(0, 6);
            _sSQLStr += _sWHERE;

            // The project filter is applied to the outer query only in project view.
            if (fbProject.Code != string.Empty && (GVar.ConfigDB.AddonProjectManage && chkShowProject.IsChecked == true))
            {
                _sSQLStr += " AND j1.const_code = " + fbProject.Code;
            }

            _sSQLStr += " UNION ALL";

            _sSQLStr += Refresh_Sheet4(_sWHERE);

            _sSQLStr += " ORDER BY ";
            // The sort index 0 orders by code, 1 by name and 2 by last update time. The customer
            // key comes first in all of them.
            if (cmbOrderBY.SelectedIndex == 0)
            {
                _sSQLStr += "code, comp_name, comp_alias";
            }
            else if (cmbOrderBY.SelectedIndex == 1)
            {
                _sSQLStr += "comp_name, comp_alias, code";
            }
            else
            {
                _sSQLStr += "data_updated, code, comp_name, comp_alias";
            }

            if (GVar.ConfigDB.AddonProjectManage)
            {
                if (chkShowProject.IsChecked == true)
                {
                    _sSQLStr += ", ord desc, const_code ";
                }
            }

            // Deal-number ordering within a date applies only to sales in detail mode with option
            // 5 on.
            if (m_BizMode == BizMode.SALE && isChecked[5] && cmbGroupBy.SelectedIndex == 0)
            {
                _sSQLStr += ", dealdate, dealnum";
            }
            else
            {
                _sSQLStr += ", dealdate";
            }

            _sSQLStr += ", data_type, balance";

            #endregion

            try
            {

                // On failure the error is reported and m_dtTable keeps its previous value.
                m_dtTable = GVar.Db.GetDataTable(_sSQLStr, true, false);

            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
                return;
            }

            // An empty result closes the wait dialog and shows the empty message. RefreshSheet
            // runs its own empty check afterwards.
            if (m_dtTable.Rows.Count == 0)
            {
                m_WaitWin.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return;
            }
        }

        private void Refresh_Sheet2(string _sWHERE, string _sDateTo, string _sDateFrom)
        {
            // Builds a per-customer opening balance as three UNION ALL parts summed by code: the
            // begin-balance month row, transaction totals in the window, and negated payments in
            // the same window.
            string _sSQLStr = string.Empty;
            string str = string.Empty;
            string _sExtraDate = string.Empty;
            string _sBeginDate = string.Empty;

            // The whole-period type reads the "000000" begin-balance row. The other types read the
            // month returned by GetLastBeginMonth.
            _sExtraDate = (cmbType.SelectedIndex > 0) ?
                DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1).Replace("-", string.Empty).Substring(0, 6) : "000000";

            _sBeginDate = _sDateFrom;
            // Maps the project sentinel to a date literal with month 01.
            if (_sDateFrom == "0000-00-01") _sBeginDate = "0000-01-01";

            #region _SQLStr문 생성

            // The tax-date type adds one join, so one extra opening parenthesis is prepared for
            // it.
            if (cmbType.SelectedIndex == 2)
            {
                str += "(";
            }
            _sSQLStr = " SELECT a.code, SUM(a.sumtot) AS sumtot FROM (";
            // The opening balance is signed by mode: BUY takes begin_arrear minus begin_recvbl,
            // and sales take the reverse.
            if (m_BizMode == BizMode.BUY)
                _sSQLStr += " SELECT c.code, b.begin_arrear - b.begin_recvbl as sumtot";
            else
                _sSQLStr += " SELECT c.code, b.begin_recvbl - b.begin_arrear as sumtot";
            _sSQLStr += " FROM customers AS c";
            _sSQLStr += " INNER JOIN customer_begin_balance AS b on (c.code = b.ccode)";
            _sSQLStr += " WHERE b.yyyymm = " + _sExtraDate + " AND c.ocode = " + GVar.LoginUser.OfficeCode;

            // Only explicit customer picks narrow this part. The office filter is applied above,
            // and biztype and hidden filters are not added here.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (!fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                {
                    _sSQLStr += string.Format(" AND c.code = {0}", fbCustomersBuy.Code);
                }
            }
            else
            {
                _sSQLStr += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbEmployees.Code != string.Empty)
            {
                _sSQLStr = _sSQLStr + " AND c.charge_code = " + fbEmployees.Code;
            }

            _sSQLStr += " UNION ALL";

            // 매입액/매출액
            _sSQLStr += " SELECT a.ccode AS code, SUM(b.tot_amt) AS sumtot";
            _sSQLStr = _sSQLStr + " FROM " + str + "((" + m_TableName_M + " AS a";
            _sSQLStr = _sSQLStr + " INNER JOIN " + m_TableName_D + " AS b ON a.midx = b.midx)";
            _sSQLStr += " INNER JOIN customers AS c ON a.ccode = c.code)";

            // 계산서 발행분조회
            if (cmbType.SelectedIndex == 2)
            {
                _sSQLStr += " INNER JOIN sale_tax_m AS d ON d.ccode = c.code AND d.midx = b.taxno)";
            }

            _sSQLStr += " WHERE ";
            if (cmbType.SelectedIndex == 0)
            {
                // For the whole-period type the upper bound becomes year 0000, so no dated
                // transaction or payment falls inside the window and only the begin-balance row
                // counts.
                _sDateTo = "0000-01-01";
            }

            // 계산서 발행분조회
            if (cmbType.SelectedIndex == 2)
            {
                // The tax-date type compares invoice write dates; the other types compare
                // transaction dates.
                _sSQLStr += " d.writedate";
            }
            else
            {
                _sSQLStr += " a.dealdate";
            }


            // Dates are written as #yyyy-MM-dd# literals between the begin date and the day before
            // the period.
            _sSQLStr = _sSQLStr + " >= #" + _sBeginDate + "#";

            // 계산서 발행분조회
            if (cmbType.SelectedIndex == 2)
            {
                _sSQLStr += " AND d.writedate";
            }
            else
            {
                _sSQLStr += " AND a.dealdate";
            }

            _sSQLStr = _sSQLStr + " <= #" + _sDateTo + "#";

            // 명세서 발행분만 조회
            if (isChecked[12] && m_BizMode == BizMode.SALE)
            {
                // Option 12 limits sales to rows with receipt_yn set. It has no effect in BUY
                // mode.
                _sSQLStr += " AND a.receipt_yn = true";
            }

            // 계산서발행 분조회
            if (cmbType.SelectedIndex == 1 && isChecked[13])
            {
                // Option 13 with the transaction-date type keeps only lines that carry a tax
                // number.
                _sSQLStr += " AND b.taxno <> ''";
            }

            _sSQLStr += _sWHERE;

            // 프로젝트 찾기
            if (fbProject.Code != string.Empty)
            {
                // The project filter is applied whenever a project code is set, without checking
                // project view.
                _sSQLStr = _sSQLStr + " AND b.gcode = " + fbProject.Code;
            }

            _sSQLStr += " GROUP BY a.ccode";

            _sSQLStr += " UNION ALL";

            // 입금액
            _sSQLStr += " SELECT a.ccode AS code, SUM(a.amount + a.dc + a.usepoint) * -1 AS sumtot";
            _sSQLStr = _sSQLStr + " FROM " + m_TableName2 + " AS a";
            _sSQLStr += " INNER JOIN customers AS c ON a.ccode = c.code";
            _sSQLStr = _sSQLStr + " WHERE a.dealdate >= #" + _sBeginDate + "# AND a.dealdate <= #" + _sDateTo + "#";
            _sSQLStr += _sWHERE;

            // 프로젝트 찾기
            if (fbProject.Code != string.Empty)
            {
                _sSQLStr = _sSQLStr + " AND a.gcode = " + fbProject.Code;
            }

            _sSQLStr += " GROUP BY a.ccode";
            _sSQLStr += " ORDER BY code";
            // The outer query adds the three parts per code. For example, begin 100, sales 50 and
            // payments -35 give a sumtot of 115.
            _sSQLStr += ") AS a GROUP BY a.code";
            #endregion

            try
            {

                m_dtTable2 = GVar.Db.GetDataTable(_sSQLStr, true, false);

            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
                return;
            }

            // Shows the empty message without returning an error. RefreshSheet then continues with
            // whatever the ledger table holds.
            if (m_dtTable2.Rows.Count == 0)
            {
                m_WaitWin.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        // 매출처 원장
        private string Refresh_Sheet3(string _sWHERE)
        {
            // Returns the transaction subquery text that Refresh_Sheet1 wraps in its JOIN. Which
            // columns and which grouping it uses depends on the group-by index. Its leading
            // parentheses are built up to match each optional join's closing ")".
            string _sSQLStr = string.Empty;
            string sLeftJoin1 = string.Empty;
            string sLeftJoin2 = string.Empty;
            string sLeftJoin2_1 = string.Empty;
            string rightJoin = string.Empty;
            string sGroupBy = string.Empty;
            string sOrderBy = string.Empty;

            string selectStr2 = string.Empty;

            if (GVar.ConfigDB.AddonProjectManage)
            {
                if (chkShowProject.IsChecked == true)
                {
                    // One extra "(" is added for each optional join that will be appended: the
                    // project table and the tax-invoice table.
                    rightJoin += "(";
                }
            }

            // 계산서 발행분조회
            if (cmbType.SelectedIndex == 2)
            {
                rightJoin += "(";
            }

            // This left join to the distinct dealidx values of the payment table closes one of the
            // four fixed parentheses, so it is appended in every mode.
            sLeftJoin2 = " LEFT JOIN (SELECT dealidx FROM " + m_TableName2
                        + " GROUP BY dealidx) f ON a.midx = f.dealidx)";

            selectStr2 = ", f.dealidx";

            // 계산서 발행분조회
            if (cmbType.SelectedIndex == 2)
            {
                // This date column drives the selected dealdate, the period filter, grouping and
                // ordering.
                sLeftJoin1 = "d.writedate";
            }
            else
            {
                sLeftJoin1 = "a.dealdate";
            }
            switch (cmbGroupBy.SelectedIndex)
            {
                case 0:
                    // Detail mode returns one row per detail line, with master and line indexes so
                    // the double-click handler can open the deal.
                    _sSQLStr = " SELECT a.ccode, " + sLeftJoin1 + " as dealdate";
                    _sSQLStr += ", a.dealnum, b.remarks, b.pcode, e.code2, e.pce_bcode1, b.pname, b.pnorm, b.price, e.packqty, b.qty, e.unit, b.sup_amt";
                    _sSQLStr += ", e.code1";
                    _sSQLStr += ", b.vat, b.dc, b.tot_amt, b.midx, b.seq, b.taxno, e.color_code as color, e.color_name, b.box_qty, b.pce_qty AS piece_qty";
                    _sSQLStr += selectStr2;

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSQLStr += ", IIF(ISNULL(b.gcode), 0, b.gcode) AS const_code, IIF(ISNULL(t.const_name), 0, t.const_name) AS const_name, 1 AS ord";
                        }
                    }

                    _sSQLStr += ", b.data_updated";

                    _sSQLStr += " FROM " + rightJoin + "((((" + m_TableName_M + " AS a";

                    _sSQLStr += " INNER JOIN " + m_TableName_D + " AS b ON a.midx = b.midx)";
                    _sSQLStr += " INNER JOIN customers AS c ON a.ccode = c.code)";
                    _sSQLStr += " INNER JOIN product_m AS e ON b.pcode = e.code)";

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSQLStr += " LEFT JOIN constrt AS t ON b.gcode = t.code)";
                        }
                    }

                    // 계산서 발행분조회
                    if (cmbType.SelectedIndex == 2)
                    {
                        _sSQLStr += " INNER JOIN sale_tax_m AS d ON d.ccode = c.code AND d.midx = b.taxno)";
                    }

                    _sSQLStr += sLeftJoin2;

                    // Lines sort by customer, then date, optionally deal number, then master and
                    // line order.
                    sOrderBy = " ORDER BY a.ccode, " + sLeftJoin1;

                    if (isChecked[5])
                    {
                        sOrderBy += ", a.dealnum";
                    }

                    sOrderBy += ", b.midx, b.seq";
                    break;
                case 1:
                    _sSQLStr = " SELECT a.ccode, " + sLeftJoin1 + " AS dealdate";
                    // Product mode sums quantities and amounts per customer, date and product, and
                    // shows the highest deal number and latest update of each group.
                    _sSQLStr += ", MAX(a.dealnum) AS dealnum, '' AS remarks, b.pcode, e.code2, e.pce_bcode1, b.pname, b.pnorm, b.price"
                              + ", e.packqty, e.unit, e.color_code AS color, e.color_name";
                    _sSQLStr += ", e.code1";
                    _sSQLStr += ", SUM(b.qty) AS qty, SUM(b.box_qty) AS box_qty, SUM(b.pce_qty) AS piece_qty, SUM(b.sup_amt) AS sup_amt"
                              + ", SUM(b.vat) AS vat, SUM(b.dc) AS dc, SUM(b.tot_amt) AS tot_amt";

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSQLStr += ", IFNULL(b.gcode, '') AS const_code, IFNULL(t.const_name, '') AS const_name, 1 AS ord";
                        }
                    }

                    _sSQLStr += ", MAX(b.data_updated) AS data_updated";

                    _sSQLStr += " FROM " + rightJoin + "((((" + m_TableName_M + " AS a";
                    _sSQLStr += " INNER JOIN " + m_TableName_D + " AS b ON a.midx = b.midx)";
                    _sSQLStr += " INNER JOIN customers AS c ON a.ccode = c.code)";
                    _sSQLStr += " INNER JOIN product_m AS e ON b.pcode = e.code)";

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSQLStr += " LEFT JOIN constrt AS t ON b.gcode = t.code)";
                        }
                    }

                    // 계산서 발행분조회
                    if (cmbType.SelectedIndex == 2)
                    {
                        _sSQLStr += " INNER JOIN sale_tax_m AS d ON d.ccode = c.code AND d.midx = b.taxno)";
                    }

                    _sSQLStr += sLeftJoin2;

                    sGroupBy = " GROUP BY a.ccode, " + sLeftJoin1 + ", b.pcode, e.code2, e.pce_bcode1, b.pname, b.pnorm, b.price"
                              + ", e.packqty, e.unit, e.color_code, e.color_name";

                    sGroupBy += ", e.code1";

                    sOrderBy = " ORDER BY a.ccode, " + sLeftJoin1 + ", b.pname, b.pnorm, b.price";

                    break;
                case 2:
                // Daily mode groups by the date column. Monthly mode groups by a "yyyy-mm" text,
                // which then fills dealdate.
                case 3: // 월집계
                    sLeftJoin2_1 = string.Empty;
                    if (cmbGroupBy.SelectedIndex == 2)
                    {
                        sLeftJoin2_1 = sLeftJoin1;
                    }
                    else
                    {
                        sLeftJoin2_1 = "FORMAT(a.dealdate, 'yyyy-mm')";
                    }

                    _sSQLStr = " SELECT a.ccode, " + sLeftJoin2_1 + " AS dealdate, '' AS remarks";
                    // Product columns become empty placeholders and a fixed product name, so each
                    // customer gets one row per day or month.
                    _sSQLStr += ", MAX(a.dealnum) AS dealnum, '' as pcode, '' AS code2, '' AS pce_bcode1, '전체' as pname, '' AS pnorm, 0 AS price"
                               + ", 0 AS packqty, '' AS unit";
                    _sSQLStr += ", '' AS code1";
                    _sSQLStr += ", SUM(b.qty) AS qty, NULL AS box_qty, NULL AS piece_qty, SUM(b.sup_amt) AS sup_amt"
                              + ", SUM(b.vat) AS vat, SUM(b.dc) AS dc, SUM(b.tot_amt) AS tot_amt";

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSQLStr += ", IIF(ISNULL(b.gcode), '', b.gcode) AS const_code, IIF(ISNULL(t.const_name), '', t.const_name) AS const_name, 1 AS ord";
                        }
                    }
                    _sSQLStr += ", MAX(b.data_updated) AS data_updated";
                    _sSQLStr += " FROM " + rightJoin + "((((" + m_TableName_M + " AS a";
                    _sSQLStr += " INNER JOIN " + m_TableName_D + " as b ON a.midx = b.midx)";
                    _sSQLStr += " INNER JOIN customers AS c ON a.ccode = c.code)";
                    _sSQLStr += " INNER JOIN product_m AS e ON b.pcode = e.code)";

                    if (GVar.ConfigDB.AddonProjectManage)
                    {
                        if (chkShowProject.IsChecked == true)
                        {
                            _sSQLStr += " LEFT JOIN constrt AS t ON b.gcode = t.code)";
                        }
                    }

                    // 계산서 발행분조회
                    if (cmbType.SelectedIndex == 2)
                    {
                        _sSQLStr += " INNER JOIN sale_tax_m AS d ON d.ccode = c.code AND d.midx = b.taxno)";
                    }

                    _sSQLStr += sLeftJoin2;

                    sGroupBy = " GROUP BY a.ccode, " + sLeftJoin2_1;
                    sOrderBy = " ORDER BY a.ccode, " + sLeftJoin2_1;

                    break;
            }


            // "1=1" lets every following condition start with AND.
            _sSQLStr += " WHERE 1=1";

            // 계산서 발행분조회
            if (cmbType.SelectedIndex > 0)
            {
                _sSQLStr += string.Format(" AND {2} BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2, sLeftJoin1);
            }

            // 명세서 발행분만 조회
            if (isChecked[12] && m_BizMode == BizMode.SALE)
            {
                _sSQLStr += " AND a.receipt_yn = true";
            }

            // 계산서 발행분조회
            if (cmbType.SelectedIndex == 1 && isChecked[13])
            {
                _sSQLStr += " AND b.taxno <> ''";
            }

            // The customer and product filter goes into WHERE before GROUP BY and ORDER BY are
            // appended.
            _sSQLStr += _sWHERE + sGroupBy + sOrderBy;

            return _sSQLStr;

        }

        private string Refresh_Sheet4(string _sWHERE)
        {
            // Returns the payment half of the union. balance '' and data_type 1 mark these rows
            // for AddPreBalanceRow and the sort.
            string _sSQLStr = string.Empty;
            string dealStr = string.Empty;
            string leftJoinStr = string.Empty;

            if (GVar.ConfigDB.AddonProjectManage)
            {
                if (chkShowProject.IsChecked == true)
                {
                    leftJoinStr += "(";
                }
            }

            // The payment label in pname depends on the mode, followed by the payment type name in
            // parentheses.
            if (m_BizMode == BizMode.SALE)
            {
                dealStr = "입금";
            }
            else
            {
                dealStr = "출금";
            }

            // Column order mirrors Refresh_Sheet1's SELECT list. UNION ALL takes column names from
            // the first SELECT, so the unaliased deal-number expression below still lands in
            // dealnum.
            _sSQLStr = " SELECT a.ccode AS code, '' AS balance, c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name"
                            + ", CONCAT(c.zipcode, ' ', c.addr_m, ' ', c.addr_d) AS address, 0 AS remainAmount, 1 AS data_type";


            switch (cmbGroupBy.SelectedIndex)
            {
                case 0:
                    // Deal numbers come from the linked master row, or a single space when the
                    // payment is not linked to a deal.
                    _sSQLStr += ", FORMAT(a.dealdate, 'yyyy-mm-dd') AS dealdate, IIF(ISNULL(d.dealnum), ' ', d.dealnum)";
                    _sSQLStr += ", a.remarks, CONCAT('" + dealStr + "','(', b.name, ')') AS pname, '' AS pnorm, null AS price, null AS qty"
                              + ", '' AS unit, null AS sup_amt, null AS vat, null AS dc, null AS tot_amt, '' AS midx, '' AS seq, '' AS taxno"
                              + ", '' AS color, '' AS color_name";
                    _sSQLStr += ", null AS box_qty, null AS piece_qty";
                    _sSQLStr += ", a.dc AS dc_1, a.amount, a.dc + a.amount AS sumval, a.usepoint, a.submemo, a.dealidx, a.nidx";
                    break;
                case 1:
                    _sSQLStr += ", FORMAT(a.dealdate, 'yyyy-mm-dd') AS dealdate, IIF(ISNULL(d.dealnum), ' ', d.dealnum)";
                    _sSQLStr += ", a.remarks, CONCAT('" + dealStr + "','(', b.name, ')') AS pname, '' AS pnorm, null AS price, null AS qty"
                               + ", '' AS unit, null AS sup_amt, null AS vat, null AS dc, null AS tot_amt, '' AS color, '' AS color_name";
                    _sSQLStr += ", null AS box_qty, null AS piece_qty";
                    _sSQLStr += ", a.dc AS dc_1, a.amount, a.dc + a.amount as sumval, a.usepoint, a.submemo, a.dealidx, a.nidx";
                    break;
                case 2:
                case 3:
                    if (cmbGroupBy.SelectedIndex == 3) // 월집계
                    {
                        // Monthly mode writes the date as "yyyy-mm" and sums the payment amounts
                        // per group.
                        _sSQLStr += ", FORMAT(a.dealdate, 'yyyy-mm') AS dealdate";
                    }
                    else // 일집계
                    {
                        _sSQLStr += ", FORMAT(a.dealdate, 'yyyy-mm-dd') AS dealdate";
                    }

                    _sSQLStr += ", IIF(ISNULL(d.dealnum), ' ', d.dealnum), a.remarks, CONCAT('" + dealStr + "','(', b.name, ')') AS pname, '' AS pnorm"
                              + ", null AS price, null AS qty, null AS unit, null AS sup_amt, null AS vat, null AS dc, null AS tot_amt, null AS box_qty, null AS piece_qty";

                    if (cmbGroupBy.SelectedIndex == 3)
                    {
                        _sSQLStr += ", SUM(a.dc) AS dc_1, SUM(a.amount) AS amount, SUM(a.dc) + SUM(a.amount) AS sumval, SUM(a.usepoint) AS usepoint, '' as submemo"
                                  + ", '' AS dealidx, a.nidx";
                    }
                    else
                    {
                        _sSQLStr += ", a.dc as dc_1, a.amount, a.dc + a.amount as sumval, a.usepoint, a.submemo, a.dealidx, a.nidx";
                    }

                    break;
            }

            if (GVar.ConfigDB.AddonProjectManage)
            {
                if (chkShowProject.IsChecked == true)
                {
                    _sSQLStr += ", IIF(ISNULL(a.gcode), '', a.gcode) AS const_code, IIF(ISNULL(t.const_name), '', t.const_name) AS const_name, 1 AS ord";
                }
            }

            // dealdate_month is added under the same condition as in Refresh_Sheet1, to keep the
            // column count equal.
            if (isChecked[1] == false)
            {
                _sSQLStr += ", FORMAT(a.dealdate, 'yyyy-mm') AS dealdate_month";
            }

            if (cmbGroupBy.SelectedIndex == 3) // 월집계
            {
                _sSQLStr += ", MAX(a.data_updated) AS data_updated";
            }
            else
            {
                _sSQLStr += ", a.data_updated";
            }

            _sSQLStr += ", '' AS code1, '' AS code2, '' AS pce_bcode1";

            _sSQLStr += " FROM " + leftJoinStr + "(((" + m_TableName2 + " AS a";
            // Payment type names come from code_dictionary entries of one fixed category.
            _sSQLStr += " INNER JOIN code_dictionary AS b ON (a.dealtype = b.code AND b.cate_code = 6))";
            _sSQLStr += " INNER JOIN customers AS c ON a.ccode = c.code)";
            // The left join keeps payments that are not linked to any master row.
            _sSQLStr += " LEFT JOIN " + m_TableName_M + " AS d ON a.dealidx = d.midx)";

            if (GVar.ConfigDB.AddonProjectManage)
            {
                if (chkShowProject.IsChecked == true)
                {
                    _sSQLStr += " LEFT JOIN constrt AS t ON (a.gcode = t.code))";
                }
            }

            _sSQLStr += " WHERE 1=1";

            // The whole-period type returns every payment. Other types restrict to the picker
            // period by payment date.
            if (cmbType.SelectedIndex > 0)
            {
                _sSQLStr += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            }

            _sSQLStr += _sWHERE;

            // 프로젝트 찾기
            if (fbProject.Code != string.Empty)
            {
                _sSQLStr = _sSQLStr + " AND a.gcode = " + fbProject.Code;
            }
            // Only monthly mode groups. Daily mode returns one row per payment even though its
            // date is formatted per day.
            if (cmbGroupBy.SelectedIndex == 3)
            {
                _sSQLStr += " GROUP BY a.ccode, FORMAT(a.dealdate, 'yyyy-mm')";
                _sSQLStr += ", a.dealtype, c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, c.zipcode, c.addr_m, c.addr_d";
                _sSQLStr += ", dealnum, a.remarks, b.name, a.nidx";
            }

            return _sSQLStr;

        }
        #endregion

        // 상품검색 버튼 클릭
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow _Window = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            _Window.Owner = this.Owner;
            // Confirming the category popup unbinds the grid, so the current result disappears
            // until the next query.
            bool? dialogResult = _Window.ShowDialog();
            if (dialogResult == true)
            {
                dataGrid1.ItemsSource = null;
            }
        }

        // 상품을 사용자가 임의로 변경 시(비워줌)
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // Any change of the product pick clears the grid, so a ledger computed for another
            // product filter is no longer shown.
            dataGrid1.ItemsSource = null;
        }

        // 행을 더블클릭한 경우 거래 전표 수정화면으로 이동
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only a left double-click opens a record. The row is read from the focused handle.
            if (e.ChangedButton != MouseButton.Left) return;
            DataRowView dr = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            string panelTagName = string.Empty;

            if (m_BizMode == BizMode.BUY)
            {
                panelTagName = "SaleSaveUC_BUY";
            }
            else if (m_BizMode == BizMode.SALE)
            {
                panelTagName = "SaleSaveUC_SALE";
            }


            if (dr != null)
            {
                // Transaction rows have both balance and dealdate non-empty; whitespace marker
                // dates also pass this test. Every other row is treated as a payment and needs an
                // nidx.
                if ((dr["balance"].ToString() != string.Empty) && (dr["dealdate"].ToString() != string.Empty))
                {


                    // In product, daily or monthly mode, the row's dealdate and customer open a
                    // sales management panel. Any open instance is closed first, then the new one
                    // is shown.
                    if (cmbGroupBy.SelectedIndex > 0)
                    {
                        SaleManageUC.Params param = new SaleManageUC.Params();
                        param.DealYearMonth = dr["dealdate"].ToString();
                        param.CustomerCode = int.Parse(dr["code"].ToString());
                        // A saved boolean option chooses between the full company name and the
                        // alias as the customer name passed on.
                        if (bool.Parse(m_cfgForm.GetValue("거래처검색_상호명보기", false.ToString())) == true)
                            param.CustomerName = dr["comp_name"].ToString();
                        else
                            param.CustomerName = dr["comp_alias"].ToString();

                        MdiChildCommon mdichild = new SaleManageUC(m_BizMode, param);


                        if (mdichild != null)
                        {
                            MainWindow mainWinSale = (MainWindow)System.Windows.Application.Current.MainWindow;
                            mainWinSale.MdiChildClose(mdichild);
                            mainWinSale.MdiChildShow(mdichild, false, true);
                        }
                    }
                    else
                    {
                        // Detail rows without a master index, such as subtotal rows, do nothing.
                        if (dr["midx"].ToString() == "" || dr["midx"].ToString() == null)
                            return;

                        SaleSaveUC ssUc = null;

                        // An already open deal-entry panel for this mode is reused and reloaded.
                        // Otherwise a new one is created for the master index.
                        ssUc = ((MainWindow)System.Windows.Application.Current.MainWindow).GetPanelByTagName(panelTagName, true) as SaleSaveUC;

                        if (ssUc == null)
                        {
                            ssUc = new SaleSaveUC(m_BizMode, int.Parse(dr["midx"].ToString()));
                            ((MainWindow)System.Windows.Application.Current.MainWindow).MdiChildShow(ssUc);
                        }
                        else
                        {
                            ssUc.RefreshDataTable(int.Parse(dr["midx"].ToString()), -1);
                        }
                        return;
                    }
                }
                else
                {
                    string nidx = dr["nidx"].ToString();
                    // Rows without a payment index, such as brought-forward or blank rows, do
                    // nothing. After the edit window returns true, the ledger is queried again.
                    if (nidx == null || nidx == string.Empty)
                        return;
                    RecvPaySaveWindow _Window = new RecvPaySaveWindow(SaveMode.EDIT, this.m_BizMode);
                    _Window.Owner = this.Owner;
                    _Window.Nidx = nidx;
                    bool? dialogResult = _Window.ShowDialog();

                    if (dialogResult == true)
                        RefreshSheet();
                    return;

                }
            }
        }

        // 거래처검색에서 선택을 해제한 경우
        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            if (succ == true)
            {
                // In project mode a successful customer pick clears the project and limits the
                // project finder to that customer. A failed pick sets CCode to 0.
                if (GVar.ConfigDB.AddonProjectManage)
                {
                    fbProject.ClearTextAndCode();
                    // int.Parse of Code throws if the pick leaves a non-numeric code.
                    m_parm.CCode = int.Parse(fbCustomersBuy.Code);
                    fbProject.Parms = m_parm;
                }
            }
            else
            {
                if (GVar.ConfigDB.AddonProjectManage)
                {
                    fbProject.ClearTextAndCode();
                    m_parm.CCode = 0;
                    fbProject.Parms = m_parm;
                }
            }

            // Picking a customer starts a query at once.
            if (fbCustomersBuy.Code != string.Empty)
            {
                ControlsUtil.PerformClick(btnQuery);
            }
        }

        // 매입 및 매출처 원장 화면 중 좌측 상단의 환경설정 버튼 클릭 시
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            CustomerLedgerOptionWindow _Window = new CustomerLedgerOptionWindow(dataGrid1, m_cfgForm, m_BizMode);
            _Window.Owner = Window.GetWindow(this);
            _Window.ShowDialog();

            // The option window's values replace the whole flag array, but the grid is not
            // requeried here, so the new options apply from the next query.
            isChecked = _Window.GetCheckValue();
            m_PrintTitle = _Window.GetPrintTitle();

            dataGrid1.Focus();
        }

        private void dataGrid1_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            // Rows without a color value get no color cell.
            if (e.GetListSourceFieldValue("color") == null || e.GetListSourceFieldValue("color").ToString() == string.Empty) return;

            if (e.Column.FieldName == "color_display")
            {
                if (e.IsGetData) // GET
                {
                    // The stored int is split by BitConverter in machine byte order, with bytes 0
                    // to 3 mapped to A, R, G, B. On a little-endian machine 0x11223344 gives A
                    // 0x44, R 0x33, G 0x22, B 0x11.
                    byte[] bytes = BitConverter.GetBytes(int.Parse(e.GetListSourceFieldValue("color").ToString()));
                    Color c = new Color();
                    c.A = bytes[0];
                    c.R = bytes[1];
                    c.G = bytes[2];
                    c.B = bytes[3];

                    e.Value = c;
                }
                else // SET
                {
                    // Edits to the unbound color cell write the raw value back into the color
                    // field.
                    dataGrid1.SetCellValue(dataGrid1.GetRowHandleByListIndex(e.ListSourceRowIndex), "color", e.Value);
                }
            }
        }

        private void btnStockEditList_Click(object sender, RoutedEventArgs e)
        {
            MdiChildCommon mdiChild = new StockDailyEditListReportUC();
            ((MainWindow)System.Windows.Application.Current.MainWindow).MdiChildShow(mdiChild);
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Without view permission the panel closes before any deferred query runs.
            if (GVar.Auth.CheckAuth(this.GetType().Name, m_BizMode.ToString(), AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                this.Close();
                return;
            }
            // Runs the query deferred by RefreshSheetFromCustomerBalance once and then clears the
            // flag.
            if (m_bRefresh)
            {
                RefreshSheet();
                m_bRefresh = false;
            }

            this.dtpDate.Focus();
        }

        private void fbEmployees_AfterFind(object sender, bool succ)
        {
        }

        private void cmbGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means the initial selection, as when InitControls restores the
            // saved index, so that case neither saves nor queries.
            if (e.RemovedItems.Count == 0) return;

            // Color and unit columns are hidden for daily and monthly modes, where the query
            // returns no product data.
            if (cmbGroupBy.SelectedIndex > 1)
            {
                dataGrid1.Columns["color_display"].Visible = false;
                dataGrid1.Columns["unit"].Visible = false;
            }
            else
            {
                dataGrid1.Columns["color_display"].Visible = true;
                dataGrid1.Columns["unit"].Visible = true;
            }

            // The new index is saved before querying, so it is restored next time.
            m_cfgForm.SetValue("매출처원장_집계구분", cmbGroupBy.SelectedIndex.ToString());
            RefreshSheet();
        }

        private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard as for group-by: only a real change saves the sort index and requeries.
            if (e.RemovedItems.Count == 0) return;

            m_cfgForm.SetValue("매출처원장_정렬구분", cmbOrderBY.SelectedIndex.ToString());
            RefreshSheet();
        }

        private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            // The detail panel is filled only when the ledger has rows and a row is focused.
            if (m_dtTable == null || m_dtTable.Rows.Count < 1)
                return;

            if (e.NewItem == null) return;

            #region 정보 표시]


            // 상호
            txtCompName.Text = dataGrid1.GetCellValue(dataview.FocusedRowHandle, "comp_name").ToString();

            // 연락처
            string telno = "T: ";
            string hpno = "H: ";
            string faxno = "F: ";

            telno += dataGrid1.GetCellValue(dataview.FocusedRowHandle, "telno").ToString();
            hpno += dataGrid1.GetCellValue(dataview.FocusedRowHandle, "hpno").ToString();
            faxno += dataGrid1.GetCellValue(dataview.FocusedRowHandle, "faxno").ToString();

            txtTelFax.Text = telno + ", " + hpno + ", " + faxno;

            // 대표자
            txtCeoName.Text = dataGrid1.GetCellValue(dataview.FocusedRowHandle, "ceo_name").ToString();

            // 주소
            txtAddress.Text = dataGrid1.GetCellValue(dataview.FocusedRowHandle, "address").ToString();

            #endregion
        }

        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // Switching to the tax-date type shows a notice unless it was suppressed before.
            // Answering yes stores the suppression in config.
            if (cmbType.SelectedIndex == 2 && !m_isMessageBoxHidden)
            {
                if (MsgBox.ShowYesNo("계산서 작성일 기준으로 조회 시 [계산서 발행분만 조회]가 됩니다.\n[계산서 발행분만 조회]는 환경설정 창에서 설정이 가능합니다.\n\n다음부터 이 메세지를 생략할까요?", "") == MessageBoxResult.Yes)
                {
                    m_cfgForm.SetValue("매입_매출처원장_계산서작성일메세지생략", true.ToString());
                    m_isMessageBoxHidden = true;
                }
            }

            // The type index is saved and the ledger requeried whatever the answer to the notice.
            m_cfgForm.SetValue("매출처원장_조회구분", cmbType.SelectedIndex.ToString());
            RefreshSheet();
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            #region 인쇄 데이터 체크 및 정보 기입
            // Email needs a queried ledger and a single customer, so it is blocked when multiple
            // customers are picked.
            if (m_dtTable == null || m_dtTable.Rows.Count == 0)
            {
                MsgBox.ShowExclamation("조회된 자료가 없습니다.", "");
                return;
            }

            if (fbCustomersBuy.ResultMutiCode != "" && fbCustomersBuy.ResultMutiCode != null)
            {
                MsgBox.ShowExclamation("메일전송은 한 거래처만 가능합니다.\n(다수의 거래처는 지원되지 않습니다.)", "");
                return;
            }

            string custCode = fbCustomersBuy.Code;
            #endregion

            #region 거래처 E-mail 정보 검증 절차
            // Reads the customer row by the picked code. A missing row, an empty address or an
            // invalid address each stop with a message.
            DataRow custRow = GVar.Db.GetDataRow("SELECT * FROM customers WHERE code = " + custCode);
            if (custRow == null)
            {
                MsgBox.ShowError("거래처 조회 중 에러가 발생했습니다.", "");
                return;
            }
            if (custRow["email"].ToString() == string.Empty)
            {
                MsgBox.ShowExclamation("해당 거래처의 E-mail이 등록되어 있지 않습니다.\n\nE-mail등록 후 이용바랍니다.", "");
                return;
            }
            if (MjLib.DataVerify.IsValidEmail(custRow["email"].ToString()) == false)
            {
                MsgBox.ShowError("거래처의 E-mail 형식이 올바르지 않습니다.", "");
                return;
            }

            // custName holds the customer's email address and is passed as the recipient to the
            // send window.
            string custName = custRow["email"].ToString();
            #endregion

            this.Cursor = Cursors.Wait;

            #region 이메일 보낼 인쇄양식 세팅
            MjDataGridPrintContent dc = new MjDataGridPrintContent();
            // The print header uses the same title rules as btnPrint_Click.
            if (m_PrintTitle == string.Empty)
            {
                if (isChecked[14] && fbCustomersBuy.Code != string.Empty)
                    dc.Header.Title = fbCustomersBuy.Text + " " + this.Title;
                else
                    dc.Header.Title = this.Title;
            }
            else
            {
                if (isChecked[14] && fbCustomersBuy.Code != string.Empty)
                    dc.Header.Title = fbCustomersBuy.Text + " " + m_PrintTitle;
                else
                    dc.Header.Title = m_PrintTitle;
            }

            dc.Header.LeftText = GVar.LoginUser.OfficeName;
            dc.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")";
            dc.IsLandscape = true;

            string path = System.AppDomain.CurrentDomain.BaseDirectory + "ExpCustLedger";
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            // The export is written as a timestamped .htm file under the application folder, which
            // is created if needed, and that file is handed to the send window.
            string htmlfile = path + "\\Img" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".htm";
            dataGrid1.SendEmail(dc, htmlfile);
            #endregion

            Window _Window = new MjWpfForms.Email.SendEmailWindow(GVar.ConfigEmail,
                                GVar.LoginUser.OfficeName, custRow["comp_alias"].ToString(), custName, htmlfile, GVar.CRYPT_KEY);

            _Window.Owner = Window.GetWindow(this);
            _Window.ShowDialog();

            // The wait cursor stays until the send window is closed.
            this.Cursor = Cursors.Arrow;
        }

        public void RefreshSheetFromCustomerBalance(string _code, string _name, bool _Visible, DateTime _dtpDate1, DateTime _dtpDate2)
        {
            // Public entry that sets the customer and period, then queries at once or defers the
            // query until the panel is rendered.
            fbCustomersBuy.SetTextCode(_code, _name);

            dtpDate.SelectedDate1 = _dtpDate1;
            dtpDate.SelectedDate2 = _dtpDate2;
            if (_Visible == true)
            {
                RefreshSheet();
            }
            else
            {
                m_bRefresh = true;
            }
        }

        private void chkShowProject_Click(object sender, RoutedEventArgs e)
        {
            // Only saves the setting. The query reads the checkbox, so the project view applies
            // from the next query.
            m_cfgForm.SetValue("매입_매출처원장_프로젝트별조회", chkShowProject.IsChecked.ToString());
        }

        private void chkShowCompName_Click(object sender, RoutedEventArgs e)
        {
            // Saves the setting, swaps the visible name column the same way InitControls does, and
            // requeries.
            m_cfgForm.SetValue("매입_매출처원장_상호명조회", chkShowCompName.IsChecked.ToString());

            if (chkShowCompName.IsChecked == true)
            {
                dataGrid1.SetColumnHidden("comp_name", false);
                dataGrid1.SetColumnHidden("comp_alias", true);
                dataGrid1.Columns["comp_name"].VisibleIndex = 0;
            }
            else
            {
                dataGrid1.SetColumnHidden("comp_name", true);
                dataGrid1.SetColumnHidden("comp_alias", false);
                dataGrid1.Columns["comp_alias"].VisibleIndex = 0;
            }
            RefreshSheet();
        }
    }
}
