/*
 * Builds a per-customer outstanding-balance grid for either purchases or sales. The BizMode passed
 * to the constructor fixes the master/detail deal tables, the payment table and the
 * opening-balance column used in every query. On load, InitControls restores option flags, sort
 * order and month-split count from the user config and prepares the grid columns. The Query
 * button, F5, sort changes and split changes run DispPrevMonText and then RefreshSheet.
 * RefreshSheet concatenates one SQL statement of LEFT JOINed per-customer aggregates, then reworks
 * the returned DataTable in memory: it spreads earlier months into pre_bal_N columns, applies
 * payments to them oldest first, computes delay days and drops rows by option. DispPrevMonText
 * must run first because it sets m_sPrevFromDate, which bounds several subqueries and the month
 * columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;

namespace J3Main
{
    /// <summary>
    /// CustomerBalanceReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class CustomerBalanceReportUC : MdiChildCommon
    {
        /// <summary>
        /// Seven option flags, read from config in InitControls and replaced wholesale by the
        /// option window. [0] computes delay days instead of showing settlement_day. [1] keeps
        /// zero-balance rows. [2] restricts customers to exactly this BizMode instead of also
        /// accepting BOTH. [3] excludes hidden customers. [4] drops rows whose amounts sum to zero.
        /// [6] adds to recv the period deals that are paid after the period end.
        /// </summary>
        bool[] isChecked = new bool[7] { false, false, false, false, false, false, false };
        /// <summary>
        /// Result of the main query. RefreshSheet edits its rows in place and binds it to the grid,
        /// and the current-item handler checks it for emptiness.
        /// </summary>
        DataTable m_dtTable = null;
        /// <summary>
        /// Per-customer, per-month deal totals inside the split window, built only when cmbDivide
        /// is above zero.
        /// </summary>
        DataTable m_PreTable = null;
        /// <summary>
        /// Customer finder parameters. InitControls and the office combo handler keep its office
        /// code in step with cmbOffice.
        /// </summary>
        CustomersFindWindow.Params m_parm = new CustomersFindWindow.Params("");
        IConfigManager m_cfgForm = null;
        IConfigManager m_cfgGrid = null;

        /// <summary>
        /// Table and column names chosen by BizMode and pasted into the SQL text: the deal master
        /// table, the deal detail table, the payment table, and the opening-balance column of
        /// customer_begin_balance.
        /// </summary>
        string m_TableName_M = string.Empty;
        string m_TableName_D = string.Empty;
        string m_TableName2 = string.Empty;
        string m_sFieldName = string.Empty;
        /// <summary>
        /// Start of the month-split window as date text, set by DispPrevMonText. It equals the
        /// report start when no split is chosen, and it bounds subqueries b, c, c1, c2 and the
        /// month query.
        /// </summary>
        string m_sPrevFromDate = string.Empty;
        /// <summary>
        /// End of the split window: the day before the report start when split, otherwise the
        /// report end.
        /// </summary>
        string m_sPrevToDate = string.Empty;

        BizMode m_BizMode;

        public CustomerBalanceReportUC(BizMode _bizMode)
        {
            InitializeComponent();

            m_BizMode = _bizMode;
            // Names the panel after the mode text, so a buy instance and a sale instance get
            // distinct names.
            this.Name = m_BizMode.ToString();

            // BUY reads the purchase tables and the payment table. Every other mode, including
            // BOTH, falls through to the sale tables and the receive table.
            switch (m_BizMode = _bizMode)
            {
                case BizMode.BUY:
                    m_TableName_M = "buy_m";
                    m_TableName_D = "buy_d";
                    m_TableName2 = "payment";
                    m_sFieldName = "begin_arrear";
                    this.Title = "미불금 현황";
                    break;
                default:
                    m_TableName_M = "sale_m";
                    m_TableName_D = "sale_d";
                    m_TableName2 = "receive";
                    m_sFieldName = "begin_recvbl";
                    this.Title = "미수금 현황";
                    break;
            }
            // Per-user form and grid settings are fetched here, before Loaded. InitControls, the
            // Closing handler and the option window all rely on m_cfgForm being set.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // A false from InitControls means the shared load step failed, so the panel closes
            // before any query runs.
            if (InitControls() == false)
                this.Close();
        }

        void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Persists form settings and the grid layout when the panel closes.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcut keys act only when no modifier is held: F5 queries, F7 prints, F8 exports
            // to Excel. Each goes through its button, so the normal click handler runs.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        btnQuery.PerformClick();
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        btnExcel.PerformClick();
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        btnPrint.PerformClick();
                    break;
            }
        }

        #region 이벤트 핸들러

        ///////////////////////////////////////////////////////////////////////
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the grid with the window title, the login user's office name and the selected
            // date range as the header.
            var data = new MjDataGridPrintContent();
            data.Header.Title = this.Title;
            data.Header.LeftText = GVar.LoginUser.OfficeName;
            data.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")";

            // The report has many amount columns plus up to 18 month columns, so printing is
            // forced to landscape.
            data.IsLandscape = true;

            dataGrid1.PrintDialog(data, false);
        }
        ///////////////////////////////////////////////////////////////////////
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports the grid as currently shown, including hidden-column and sort state, through
            // the shared helper.
            GMod.ExportToExcel(dataGrid1);
        }
        ///////////////////////////////////////////////////////////////////////
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // DispPrevMonText runs first so the split window matches the current date range before
            // RefreshSheet builds its SQL.
            DispPrevMonText();
            RefreshSheet();
        }
        ///////////////////////////////////////////////////////////////////////
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing the panel fires the Closing handler, which saves config and layout.
            this.Close();
        }
        ///////////////////////////////////////////////////////////////////////
        void searchManageBox_Query(object sender, System.EventArgs e)
        {
            // The search box's Query event reuses the Query button path, so the split window is
            // refreshed too.
            btnQuery.PerformClick();
        }

        #endregion 이벤트 핸들러

        /// <summary>
        /// InitControls
        /// </summary>
        /// <returns>T/F</returns>
        bool InitControls()
        {
            // The shared load step reads saved form state. On failure nothing else is set up and
            // the caller closes the panel.
            if (LoadedCommon(m_cfgForm) == false)
                return false;

            // Fills the office list with an ALL entry at index 0 and preselects the user's office.
            // Non-admins cannot change it, so their queries keep whatever office was preselected.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            if (GVar.LoginUser.IsAdmin == false)
                cmbOffice.IsEnabled = false;

            // Each category combo has a caption item at index 0. RefreshSheet treats SelectedIndex
            // 0 as "no category filter" and adds no join for it.
            FillComboBoxUtil.Fill(cmbCustomerCategory, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", null);
            FillComboBoxUtil.Fill(cmbCustomerCategory2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", null);
            FillComboBoxUtil.Fill(cmbCustomerCategory3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", null);

            // Each flag defaults to False when its key is absent. bool.Parse throws on any stored
            // text other than True or False.
            isChecked[0] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_지연일계산", "False"));
            isChecked[1] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_잔액0포함", "False"));
            isChecked[2] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_양거래업체제외", "False"));
            isChecked[3] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_숨김업체제외", "False"));
            isChecked[4] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_무거래업체제외", "False"));
            isChecked[5] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_연락처숨김", "False"));
            isChecked[6] = bool.Parse(m_cfgForm.GetValue("미수_미불금현황_입금건거래번호연결", "False"));

            // InitSpread reads isChecked[0] to pick the delay_day header, so the flags must be
            // loaded before this call.
            InitSpread();

            //CmbOrderBy
            List<KeyValuePair<int, string>> cmbOrderBY = new List<KeyValuePair<int, string>>();
            cmbOrderBY.Add(new KeyValuePair<int, string>(0, "코드순"));
            cmbOrderBY.Add(new KeyValuePair<int, string>(1, "이름순"));
            this.cmbOrderBY.ItemsSource = cmbOrderBY;
            // Applies the stored sort index. Setting it here does not re-query, because the change
            // handler ignores a selection with no removed item.
            this.cmbOrderBY.SelectedIndex = int.Parse(m_cfgForm.GetValue("미수금현황_정렬구분", "0"));

            // The default range is the current month. The split-window fields start equal to it,
            // which is what DispPrevMonText sets when there is no split.
            dtpDate.ThisMonth();
            m_sPrevFromDate = dtpDate.Text1;
            m_sPrevToDate = dtpDate.Text2;

            //CmbDivide
            List<KeyValuePair<int, string>> cmbDivide = new List<KeyValuePair<int, string>>();
            // Split choices run from 0 to 18, matching the 18 pre_bal_N grid columns. A value of 0
            // means no split.
            for (int i = 0; i < 19; i++)
                cmbDivide.Add(new KeyValuePair<int, string>(i, i.ToString()));
            this.cmbDivide.ItemsSource = cmbDivide;
            // Setting the stored split count fires cmbDivide_SelectionChanged. That handler shows
            // the first N month columns and sets their headers, but skips the query on this first
            // selection.
            this.cmbDivide.SelectedIndex = int.Parse(m_cfgForm.GetValue("미수금현황_개월분할", "0"));

            m_parm = new CustomersFindWindow.Params("");
            // cmbOffice.SelectedValue is parsed as an int for the customer finder, so every office
            // item, including ALL, must carry a numeric value.
            m_parm.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
            m_parm.BizMode = m_BizMode;
            fbCustomersBuy.Parms = m_parm;

            return true;
        }
        ///////////////////////////////////////////////////////////////////////
        void InitSpread()
        {
            // Applies the saved grid style, then formats every amount column with the configured
            // decimal count and adds a sum footer to each.
            dataGrid1.SetMjStyle(m_cfgGrid, this);
            dataGrid1.SetColumnTypeNumber("pre_bal", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            // All 18 month columns are configured even when fewer are used;
            // cmbDivide_SelectionChanged hides the unused ones.
            for (int i = 1; i <= 18; i++)
                dataGrid1.SetColumnTypeNumber("pre_bal_" + i, GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("recv", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("remainamount", GVar.ConfigDB.OptAmtDecNum, false, false, true);

            dataGrid1.AddTotalSummary("pre_bal", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            for (int i = 1; i <= 18; i++)
                dataGrid1.AddTotalSummary("pre_bal_" + i, GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("sup_amt", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("vat", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("dc", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("tot_amt", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("recv", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("remainamount", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);

            // Only the caption changes for purchases; the column still binds to recv.
            if (m_BizMode == BizMode.BUY)
                dataGrid1.Columns["recv"].Header = "출금액";
            // The header follows option 0: with it the column holds computed delay days, without
            // it the customer's settlement day.
            if (isChecked[0]) dataGrid1.Columns["delay_day"].Header = "지연일";
            else dataGrid1.Columns["delay_day"].Header = "결제일";
            // Panel background depends on the mode, so buy and sale views look different.
            this.backPanel.SetDocumentPanelBackground(m_BizMode);
        }
        ///////////////////////////////////////////////////////////////////////
        void RefreshSheet(bool isSkipMsgBox = false)
        {
            // Clears the grid first, so any early return below leaves it empty rather than showing
            // stale rows.
            dataGrid1.ItemsSource = null;
            this.Cursor = Cursors.Wait;

            long codeValue;
            // Customer and employee codes go straight into the SQL text. A non-numeric code
            // therefore stops the refresh silently. This check runs before the wait dialog is
            // created, so this return needs no Close.
            if ((fbCustomersBuy.Code != string.Empty && !long.TryParse(fbCustomersBuy.Code, out codeValue))
                || (fbEmployees.Code != string.Empty && !long.TryParse(fbEmployees.Code, out codeValue)))
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            // Start of the balance period: the first day of the month that GetLastBeginMonth
            // returns for the report start. That same month, with the dash removed, selects the
            // customer_begin_balance row.
            string sBeginDate = Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";
            // A month part of 00 would not form a valid date, so that result becomes January 1 of
            // year 0000.
            if (sBeginDate == "0000-00-01")
                sBeginDate = "0000-01-01";

            string lastdate;
            // Day before the report start. When there is no split, deals and payments up to this
            // day count toward the opening balance.
            lastdate = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");

            string sWhere = string.Empty;
            string strSQL = string.Empty;
            string wstrSQL = string.Empty;
            string wstrWhere = string.Empty;

            // Every later exit path closes this wait dialog: a query error, zero rows, a
            // month-query error, or normal completion.
            WaitDialog dlg = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

            // Shared filter for the period subqueries d and e: deals or payments dated within the
            // report range, plus the customer filters that are repeated in every other subquery.
            sWhere += " WHERE s.dealdate BETWEEN #" + dtpDate.Text1 + "# AND #" + dtpDate.Text2 + "#";
            // A chosen customer overrides the office, business-type and hidden filters. Employee
            // and category filters still apply.
            if (fbCustomersBuy.Code != string.Empty)
                sWhere += " AND c.code = " + fbCustomersBuy.Code;
            else
            {
                if (cmbOffice.SelectedIndex > 0)
                    sWhere += " AND c.ocode = " + cmbOffice.SelectedValue;
                // Without option 2, customers of type BOTH are included alongside those matching
                // this mode.
                if (isChecked[2])
                    sWhere += " AND c.biztype = " + (int)this.m_BizMode;
                else
                    sWhere += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                if (isChecked[3])
                    sWhere += " AND c.hidden = 0";
            }
            if (fbEmployees.Code != string.Empty)
                sWhere += " AND c.charge_code = " + fbEmployees.Code;
            if (cmbCustomerCategory.SelectedIndex > 0)
                sWhere += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            if (cmbCustomerCategory2.SelectedIndex > 0)
                sWhere += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            if (cmbCustomerCategory3.SelectedIndex > 0)
                sWhere += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;

            // The outer SELECT reads customer rows a, LEFT JOINed to aggregate subqueries b, c, d,
            // e and optionally c1, c2 and f. Each subquery is grouped by customer code, so every
            // customer appears once.
            strSQL = " SELECT a.* FROM (";
            // With option 0, delay_day starts at 0 and is filled in after the query. Otherwise it
            // shows the customer's settlement_day.
            if (isChecked[0])
                strSQL += " SELECT a.code, a.code1, a.comp_name, a.comp_alias, a.telno, a.hpno, a.faxno, 0 AS delay_day, a.ceo_name, a.comp_sn, a.address, a.remarks, a.name as charge_name";
            else
                strSQL += " SELECT a.code, a.code1, a.comp_name, a.comp_alias, a.telno, a.hpno, a.faxno, a.settlement_day AS delay_day, a.ceo_name, a.comp_sn, a.address, a.remarks, a.name as charge_name";
            // Opening balance = stored begin amount + deals since the begin month (b) + payments
            // since then (c, already negated). A missing subquery row counts as 0 through
            // IIF(ISNULL()).
            strSQL += ", a." + m_sFieldName + " + IIF(ISNULL(b.tot_amt), 0, b.tot_amt) + IIF(ISNULL(c.tot_amt), 0, c.tot_amt) AS pre_bal";

            // Placeholder month columns pre_bal_1..N, filled from m_PreTable after the query. Only
            // the selected count exists in the result.
            if (cmbDivide.SelectedIndex > 0)
            {
                for (int i = 1; i <= cmbDivide.SelectedIndex; i++)
                    strSQL += ", 0.0 AS pre_bal_" + i;
            }

            // Period supply amount from subquery d, or 0 when the customer had no deals in the
            // range.
            strSQL += ", IIF(ISNULL(d.sumamt), 0, d.sumamt) AS sup_amt";

            strSQL += ", IIF(ISNULL(d.sumvat), 0, d.sumvat) AS vat";

            // Discount combines line discounts on deals with discounts recorded on payments.
            // tot_amt then nets out the payment discounts so they are not counted twice in the
            // balance.
            strSQL += ", IIF(ISNULL(d.sumdc), 0, d.sumdc)" +
                      " + IIF(ISNULL(e.sumdc), 0, e.sumdc) "
                      + " AS dc";

            strSQL += ", IIF(ISNULL(d.sumtot), 0, d.sumtot)" +
                      " - IIF(ISNULL(e.sumdc), 0, e.sumdc)" +
                      " AS tot_amt";
            // Option 6: recv also counts period deal totals that are settled by payments dated
            // after the period end (subquery f). The closing balance is reduced by the same
            // amount.
            if (isChecked[6])
            {
                strSQL += ", IIF(ISNULL(e.tot_amt), 0, e.tot_amt) + IIF(ISNULL(f.tot_amt), 0, f.tot_amt) AS recv";
                // Closing balance = opening part + net period deals (total minus payment
                // discounts) − period payments, minus f under option 6.
                strSQL += ", a." + m_sFieldName
                        + " + IIF(ISNULL(b.tot_amt), 0, b.tot_amt) + IIF(ISNULL(c.tot_amt), 0, c.tot_amt) ";
                // When split, b and c stop before the split window. The window's payments are
                // therefore added here through c1, and its deals are added later from m_PreTable.
                if (cmbDivide.SelectedIndex > 0)
                    strSQL += "+ IIF(ISNULL(c1.tot_amt), 0, c1.tot_amt) ";
                strSQL += " + (IIF(ISNULL(d.sumtot), 0, d.sumtot) - IIF(ISNULL(e.sumdc), 0, e.sumdc)) ";
                strSQL += "- IIF(ISNULL(e.tot_amt), 0, e.tot_amt) - IIF(ISNULL(f.tot_amt), 0,  f.tot_amt) as remainamount";
            }
            else
            {
                // Without option 6, recv is only the period payment amount plus used points from
                // subquery e.
                strSQL += ", IIF(ISNULL(e.tot_amt), 0, e.tot_amt) AS recv";
                strSQL += ", a." + m_sFieldName +
                          " + IIF(ISNULL(b.tot_amt), 0, b.tot_amt) + IIF(ISNULL(c.tot_amt), 0, c.tot_amt) ";
                if (cmbDivide.SelectedIndex > 0)
                    strSQL += "+ IIF(ISNULL(c1.tot_amt), 0, c1.tot_amt) ";
                strSQL += "+ (IIF(ISNULL(d.sumtot), 0, d.sumtot) - IIF(ISNULL(e.sumdc), 0, e.sumdc))";
                strSQL += "- IIF(ISNULL(e.tot_amt), 0, e.tot_amt) as remainamount";
            }
            // One opening parenthesis per category join. Each such join below ends with '))', so
            // the nested join text stays balanced in every subquery that reuses wstrSQL.
            if (cmbCustomerCategory.SelectedIndex > 0)
                wstrSQL += "(";
            if (cmbCustomerCategory2.SelectedIndex > 0)
                wstrSQL += "(";
            if (cmbCustomerCategory3.SelectedIndex > 0)
                wstrSQL += "(";
            // Split mode adds two more joins (c1 and c2), so two more opening parentheses go
            // before the outer FROM. pre_recv exposes c2 for the in-memory payment allocation.
            if (cmbDivide.SelectedIndex > 0)
            {
                wstrWhere += "((";
                strSQL += ", IIF(ISNULL(c2.tot_amt), 0, c2.tot_amt) AS pre_recv";
            }
            // The run of parentheses matches the joins appended later: b, c, d and e, plus f under
            // option 6. Each of them closes with '))'.
            if (isChecked[6])
                strSQL += " FROM " + wstrWhere + "(((((";
            else
                strSQL += " FROM " + wstrWhere + "((((";

            // Subquery a has one row per customer that has a begin-balance row for the begin month
            // and a matching employee. Both are INNER JOINs, so customers lacking either never
            // appear.
            strSQL += " SELECT c.code, c.code1, c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.settlement_day, c.ceo_name, c.comp_sn, CONCAT(c.addr_m, ' ', c.addr_d) AS address, c.remarks, e.name, b." + m_sFieldName;
            strSQL += " FROM " + wstrSQL + "((customers AS c";
            strSQL += " INNER JOIN customer_begin_balance AS b ON (c.code = b.ccode))";
            strSQL += " INNER JOIN employees AS e ON (c.charge_code = e.code))";
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            // The begin month is compared as yyyyMM, turning yyyy-MM into a number-like text by
            // removing the dash.
            strSQL += " WHERE b.yyyymm = " + Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1).Replace("-", string.Empty);
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;

            if (fbCustomersBuy.Code != string.Empty)
                strSQL += " AND c.code = " + fbCustomersBuy.Code;
            else
            {
                if (cmbOffice.SelectedIndex > 0)
                    strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                if (isChecked[2])
                    strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                else
                    strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                if (isChecked[3])
                    strSQL += " AND c.hidden = 0";
            }
            if (fbEmployees.Code != string.Empty)
                strSQL += " AND c.charge_code = " + fbEmployees.Code;
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            strSQL += ") AS a";

            // Upper bound for subquery b: the day before the split window when split, otherwise
            // the day before the report start.
            string sColumn = string.Empty;
            if (cmbDivide.SelectedIndex > 0)
            {
                DateTime dt = Convert.ToDateTime(m_sPrevFromDate);
                DateTime dt1 = dt.AddDays(-1);
                sColumn = dt1.ToString("yyyy-MM-dd");
            }
            else sColumn = lastdate;
            // Subquery b: deal line totals per customer from the begin month up to sColumn.
            strSQL += " LEFT JOIN (";
            strSQL += " SELECT s.ccode" +
                      ", SUM(sd.tot_amt) AS tot_amt"
                      + " FROM " + wstrSQL
                      + "((" + m_TableName_M + " AS s" +
                      " INNER JOIN " + m_TableName_D + " AS sd ON (s.midx = sd.midx))" +
                      " INNER JOIN customers AS c ON (s.ccode = c.code))";
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            // A customer with no deals in this range gets no b row, and the outer IIF(ISNULL())
            // turns that into 0.
            strSQL += " WHERE s.dealdate BETWEEN #" + sBeginDate + "#" +
                      " AND #" + sColumn + "#";
            if (fbCustomersBuy.Code != string.Empty)
                strSQL += " AND c.code = " + fbCustomersBuy.Code;
            else
            {
                if (cmbOffice.SelectedIndex > 0)
                    strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                if (isChecked[2])
                    strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                else
                    strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                if (isChecked[3])
                    strSQL += " AND c.hidden = 0";
            }
            if (fbEmployees.Code != string.Empty)
                strSQL += " AND c.charge_code = " + fbEmployees.Code;
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            strSQL += " GROUP BY s.ccode";
            strSQL += ") AS b ON (a.code = b.ccode))";

            if (cmbDivide.SelectedIndex > 0)
            {
                // Subquery c1: payments (amount + discount + used points) inside the split window
                // before the report start. They are negated so that adding them reduces the
                // balance.
                strSQL += " LEFT JOIN (";
                strSQL += " SELECT s.ccode" +
                          ", SUM(s.amount + s.dc + s.usepoint) * -1 AS tot_amt";
                strSQL += " FROM " + wstrSQL + "(" + m_TableName2 + " AS s" +
                          " INNER JOIN customers AS c ON (s.ccode = c.code))";
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
                // From the split window start to the day before the report start.
                strSQL += " WHERE s.dealdate BETWEEN #" + this.m_sPrevFromDate + "#" +
                          " AND #" + lastdate + "#";
                if (fbCustomersBuy.Code != string.Empty)
                    strSQL += " AND c.code = " + fbCustomersBuy.Code;
                else
                {
                    if (cmbOffice.SelectedIndex > 0)
                        strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                    if (isChecked[2])
                        strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                    else
                        strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                    if (isChecked[3])
                        strSQL += " AND c.hidden = 0";
                }
                if (fbEmployees.Code != string.Empty)
                    strSQL += " AND c.charge_code = " + fbEmployees.Code;
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                strSQL += " GROUP BY s.ccode";
                strSQL += ") AS c1 ON (a.code = c1.ccode))";

                // Subquery c2: negated payments from the split window start through the report
                // end. It is surfaced as pre_recv and later applied to the month columns.
                strSQL += " LEFT JOIN (";
                strSQL += " SELECT s.ccode" +
                          ", SUM(s.amount + s.dc + s.usepoint) * -1 AS tot_amt";
                strSQL += " FROM " + wstrSQL + "(" + m_TableName2 + " AS s" +
                          " INNER JOIN customers AS c ON (s.ccode = c.code))";
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
                // This range reaches the report end, unlike c1, so period payments are also
                // allocated against the earlier months.
                strSQL += " WHERE s.dealdate BETWEEN #" + this.m_sPrevFromDate + "#" +
                          " AND #" + dtpDate.Text2 + "#";
                if (fbCustomersBuy.Code != string.Empty)
                    strSQL += " AND c.code = " + fbCustomersBuy.Code;
                else
                {
                    if (cmbOffice.SelectedIndex > 0)
                        strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                    if (isChecked[2])
                        strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                    else
                        strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                    if (isChecked[3])
                        strSQL += " AND c.hidden = 0";
                }
                if (fbEmployees.Code != string.Empty)
                    strSQL += " AND c.charge_code = " + fbEmployees.Code;
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                strSQL += " GROUP BY s.ccode";
                strSQL += ") AS c2 ON (a.code = c2.ccode))";
            }

            // Subquery c: negated payments from the begin month up to the day before the split
            // window, or up to the day before the report start when not split.
            strSQL += " LEFT JOIN (";
            strSQL += " SELECT s.ccode" +
                      ", SUM(s.amount + s.dc + s.usepoint) * -1 AS tot_amt";
            strSQL += " FROM " + wstrSQL + "(" + m_TableName2 + " AS s" +
                      " INNER JOIN customers AS c ON (s.ccode = c.code))";
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            // When split, this bound equals sColumn, so b and c cover the same span before the
            // window.
            if (cmbDivide.SelectedIndex > 0)
                strSQL += " WHERE s.dealdate BETWEEN #" + sBeginDate + "#" +
                          " AND #" + Convert.ToDateTime(m_sPrevFromDate).AddDays(-1).ToString("yyyy-MM-dd") + "#";
            else
                strSQL += " WHERE s.dealdate BETWEEN #" + sBeginDate + "#" +
                          " AND #" + lastdate + "#";
            if (fbCustomersBuy.Code != string.Empty)
                strSQL += " AND c.code = " + fbCustomersBuy.Code;
            else
            {
                if (cmbOffice.SelectedIndex > 0)
                    strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                if (isChecked[2])
                    strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                else
                    strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                if (isChecked[3])
                    strSQL += " AND c.hidden = 0";
            }
            if (fbEmployees.Code != string.Empty)
                strSQL += " AND c.charge_code = " + fbEmployees.Code;
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            strSQL += " GROUP BY s.ccode";
            strSQL += ") AS c ON (a.code = c.ccode))";
            // Subquery d: period deal totals per customer, broken into supply amount, VAT, line
            // discount and total.
            strSQL += " LEFT JOIN (";
            strSQL += " SELECT s.ccode" +
                      ", SUM(sd.sup_amt) AS sumamt" +
                      ", SUM(sd.vat) AS sumvat" +
                      ", SUM(sd.dc) AS sumdc" +
                      ", SUM(sd.tot_amt) AS sumtot";
            strSQL += " FROM " + wstrSQL + "((" + m_TableName_M + " AS s" +
                      " INNER JOIN " + m_TableName_D + " AS sd ON (s.midx = sd.midx))" +
                      " INNER JOIN customers AS c ON (c.code = s.ccode))";
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            // Same date range and filters as subquery e, both taken from sWhere.
            strSQL += sWhere;
            strSQL += " GROUP BY s.ccode";
            strSQL += ") AS d ON (a.code = d.ccode))";

            // Subquery e: period payments per customer. The discount is kept apart from amount
            // plus used points.
            strSQL += " LEFT JOIN (";
            strSQL += " SELECT s.ccode" +
                      ", SUM(s.dc) AS sumdc" +
                      ", SUM(s.amount + s.usepoint) AS tot_amt";
            strSQL += " FROM " + wstrSQL + "(" + m_TableName2 + " AS s";
            strSQL += " INNER JOIN customers AS c ON (s.ccode = c.code))";
            if (cmbCustomerCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
            if (cmbCustomerCategory2.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            if (cmbCustomerCategory3.SelectedIndex > 0)
                strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            strSQL += sWhere;
            strSQL += " GROUP BY s.ccode";
            if (isChecked[6])
            {
                strSQL += ") AS e ON (a.code = e.ccode))";

                strSQL += " LEFT JOIN (";
                strSQL += " SELECT s.ccode" +
                          ", SUM(sd.tot_amt) AS tot_amt";
                strSQL += " FROM " + wstrSQL + "(((" + m_TableName_M + " AS s" +
                          " INNER JOIN " + m_TableName_D + " AS sd ON (s.midx = sd.midx))" +
                          " INNER JOIN customers AS c ON (c.code = s.ccode))";
                // Subquery f: period deals whose master index appears as dealidx on a payment
                // dated after the report end. DISTINCT keeps a deal paid in several later payments
                // from being counted more than once.
                strSQL += " INNER JOIN (SELECT DISTINCT dealidx FROM " + m_TableName2 + " WHERE dealdate >'" + dtpDate.Text2 + "') AS d ON (s.midx = d.dealidx))";
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
                strSQL += " WHERE s.dealdate BETWEEN #" + dtpDate.Text1 + "#" +
                          " AND #" + dtpDate.Text2 + "#";
                if (fbCustomersBuy.Code != string.Empty)
                    strSQL += " AND c.code = " + fbCustomersBuy.Code;
                else
                {
                    if (cmbOffice.SelectedIndex > 0)
                        strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                    if (isChecked[2])
                        strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                    else
                        strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                    if (isChecked[3])
                        strSQL += " AND c.hidden = 0";
                }
                if (fbEmployees.Code != string.Empty)
                    strSQL += " AND c.charge_code = " + fbEmployees.Code;
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                strSQL += " GROUP BY s.ccode";
                // Closes the last join and the outer derived table opened by "SELECT a.* FROM (",
                // so ORDER BY can use a.* names.
                strSQL += ") AS f ON (a.code = f.ccode)) AS a";
            }
            else
                strSQL += ") AS e ON (a.code = e.ccode)) AS a";

            // sWhere is reused for ORDER BY. Index 0 sorts by code; otherwise rows sort by alias,
            // then code.
            sWhere = string.Empty;
            if (this.cmbOrderBY.SelectedIndex == 0)
            {
                sWhere += " ORDER BY a.code";
            }
            else
            {
                sWhere += " ORDER BY a.comp_alias, a.code";
            }

            strSQL += sWhere;

            try
            {
                // Any database error resets the cursor, closes the dialog, reports through the
                // shared handler and leaves the grid empty.
                m_dtTable = GVar.Db.GetDataTable(strSQL, true);
            }
            catch (System.Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                dlg.Close();
                GMod.ExceptionCommon(ex);
                return;
            }

            this.Cursor = Cursors.Arrow;
            // When no customers match, only a message is shown and the grid stays unbound.
            if (m_dtTable.Rows.Count == 0)
            {
                this.Cursor = Cursors.Arrow;
                dlg.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }

            // Month split: deal totals per customer and month, where the month is the first seven
            // characters of dealdate (yyyy-MM), inside the split window up to the day before the
            // report start.
            if (cmbDivide.SelectedIndex > 0)
            {
                strSQL = "";
                strSQL += " SELECT s.ccode" +
                          ", IIF(ISNULL(SUM(sd.tot_amt)), 0, SUM(sd.tot_amt)) AS tot_amt" +
                          ", LEFT(s.dealdate, 7) AS mon";
                strSQL += " FROM " + wstrSQL + "((" + m_TableName_M + " AS s" +
                          " INNER JOIN " + m_TableName_D + " AS sd ON (s.midx = sd.midx))" +
                          " INNER JOIN customers AS c ON (s.ccode = c.code))";
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category AS cc1 ON (c.cust_cate_code = cc1.code))";
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
                strSQL += " WHERE s.dealdate BETWEEN #" + m_sPrevFromDate + "#" +
                          " AND #" + lastdate + "#";
                if (fbCustomersBuy.Code != string.Empty)
                    strSQL += " AND c.code = " + fbCustomersBuy.Code;
                else
                {
                    if (cmbOffice.SelectedIndex > 0)
                        strSQL += " AND c.ocode = " + cmbOffice.SelectedValue;
                    if (isChecked[2])
                        strSQL += " AND c.biztype = " + (int)this.m_BizMode;
                    else
                        strSQL += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)this.m_BizMode + ")";
                    if (isChecked[3])
                        strSQL += " AND c.hidden = 0";
                }
                if (fbEmployees.Code != string.Empty)
                    strSQL += " AND c.charge_code = " + fbEmployees.Code;
                if (cmbCustomerCategory.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                if (cmbCustomerCategory2.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                if (cmbCustomerCategory3.SelectedIndex > 0)
                    strSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                // Grouping and ordering by customer and month give one row per customer per month,
                // oldest first.
                strSQL += " GROUP BY s.ccode, LEFT(s.dealdate, 7)";
                strSQL += " ORDER BY s.ccode, LEFT(s.dealdate, 7)";

                try
                {
                    m_PreTable = GVar.Db.GetDataTable(strSQL, true);
                    if (m_PreTable.Rows.Count > 0)
                    {
                        string colTitle = string.Empty;
                        double dLast = 0;
                        // Each month total goes into the column for its offset from the window
                        // start. The customer's sum is added to remainamount, because b and c
                        // stopped before the window.
                        foreach (DataRow row in m_dtTable.Rows)
                        {
                            dLast = 0;
                            // Select filters on ccode. Customers with no deals in the window keep
                            // the 0.0 placeholders and an unchanged remainamount.
                            DataRow[] pre_rows = m_PreTable.Select("ccode=" + row["code"]);
                            for (int j = 0; j < pre_rows.Length; j++)
                            {
                                DateTime windowStart = Convert.ToDateTime(m_sPrevFromDate);
                                DateTime dealMonth = Convert.ToDateTime(pre_rows[j]["mon"] + "-01");
                                // Month offset example: a window starting in month 11 and a deal
                                // in month 1 of the next year give 12*1 + (1 − 11) = 2, so the
                                // total goes to pre_bal_3.
                                int monGap = 12 * (dealMonth.Year - windowStart.Year) + (dealMonth.Month - windowStart.Month);
                                colTitle = "pre_bal_" + (monGap + 1);
                                row[colTitle] = pre_rows[j]["tot_amt"];
                                dLast += double.Parse(pre_rows[j]["tot_amt"].ToString());
                            }
                            row["remainamount"] = double.Parse(row["remainamount"].ToString()) + dLast;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    this.Cursor = Cursors.Arrow;
                    dlg.Close();
                    GMod.ExceptionCommon(ex);
                    return;
                }
            }

            // Option 0: delay days are counted from the customer's latest payment (config basis 0,
            // ignoring dealtype 4) or latest deal (any other basis) up to now.
            if (isChecked[0])
            {
                int ndel = int.Parse(m_cfgForm.GetValue("미수_미불금현황_지연일계산기준", "0"));
                string fName = string.Empty;
                if (ndel == 0)
                    fName = m_TableName2;
                else
                    fName = m_TableName_M;

                string temp = string.Empty;
                foreach (DataRow row in m_dtTable.Rows)
                {
                    // Only customers still owing get a delay; others are set to 0. If no dated row
                    // is found, the SQL default of 0 stays.
                    if (double.Parse(row["remainamount"].ToString()) > 0)
                    {
                        temp = "ccode = " + row["code"];
                        if (ndel == 0)
                            temp += " AND dealtype <> 4 ";
                        temp = GVar.Db.GetMaxData(fName, "dealdate", temp);
                        if (temp != "")
                        {
                            // span.Days counts whole days between the latest deal date and the
                            // current local time.
                            TimeSpan span = DateTime.Now - Convert.ToDateTime(temp);
                            row["delay_day"] = span.Days;
                        }
                    }
                    else
                        row["delay_day"] = 0;
                }
            }

            // Applies split-window payments (pre_recv) to the month buckets oldest first: pre_bal,
            // then pre_bal_1 through pre_bal_(N−1). Any remainder comes off pre_bal_N, the newest
            // month.
            if (cmbDivide.SelectedIndex > 0)
            {
                foreach (DataRow row in m_dtTable.Rows)
                {
                    double remainamount = double.Parse(row["pre_recv"].ToString());
                    if (remainamount < 0)
                    {
                        // Example with N=2: pre_bal 100, pre_bal_1 50, pre_bal_2 30 and pre_recv
                        // −120. pre_bal drops to 0 leaving 20, pre_bal_1 becomes 30 and the loop
                        // stops; pre_bal_2 stays 30.
                        double tempamt = remainamount * -1;
                        for (int j = 0; j < cmbDivide.SelectedIndex; j++)
                        {
                            string fieldName = "pre_bal";
                            if (j > 0)
                                fieldName = "pre_bal_" + j;
                            double temp = double.Parse(row[fieldName].ToString());
                            if (temp >= tempamt)
                            {
                                row[fieldName] = temp - tempamt;
                                tempamt = 0;
                                break;
                            }
                            else
                            {
                                // Buckets that are zero or negative are skipped and keep the
                                // payment for later buckets.
                                if (temp > 0)
                                {
                                    tempamt -= temp;
                                    row[fieldName] = 0;
                                }
                            }
                        }
                        if (tempamt > 0)
                        {
                            // Payments larger than all earlier positive buckets come off the
                            // newest month, which may go negative.
                            row["pre_bal_" + cmbDivide.SelectedIndex] = double.Parse(row["pre_bal_" + cmbDivide.SelectedIndex].ToString()) - tempamt;
                        }
                    }
                    else
                    {
                        // A pre_recv of zero or more is added to the newest month.
                        row["pre_bal_" + cmbDivide.SelectedIndex] = double.Parse(row["pre_bal_" + cmbDivide.SelectedIndex].ToString()) + remainamount;
                    }
                    // Second pass: a negative bucket among pre_bal through pre_bal_(N−1) is pushed
                    // into later months.
                    for (int j = 0; j < cmbDivide.SelectedIndex; j++)
                    {
                        string fieldName = "pre_bal";
                        if (j > 0)
                            fieldName = "pre_bal_" + j;
                        double balAmt = double.Parse(row[fieldName].ToString());
                        //전전월에서 마이너스가 나왔을떄 한칸내려보내자
                        if (balAmt < 0)
                        {
                            double tempamt = balAmt * -1;
                            // Later positive buckets absorb the deficit in order, and zero buckets
                            // are skipped. A negative later bucket takes the rest and stops the
                            // walk. Example: pre_bal −40, pre_bal_1 25, pre_bal_2 30 gives
                            // pre_bal_1 0, pre_bal_2 15, pre_bal 0.
                            for (int k = j + 1; k <= cmbDivide.SelectedIndex; k++)
                            {
                                double balNbAmt = 0;
                                balNbAmt = double.Parse(row["pre_bal_" + k].ToString());
                                if (balNbAmt >= tempamt)
                                {
                                    row["pre_bal_" + k] = balNbAmt - tempamt;
                                    tempamt = 0;
                                    break;
                                }
                                else
                                {
                                    if (balNbAmt > 0)
                                    {
                                        tempamt -= balNbAmt;
                                        row["pre_bal_" + k] = 0;
                                    }
                                    else if (balNbAmt < 0)
                                    {
                                        row["pre_bal_" + k] = balNbAmt - tempamt;
                                        tempamt = 0;
                                        break;
                                    }
                                }
                            }
                            // Whatever could not be absorbed stays as a negative amount in the
                            // original bucket; a fully absorbed deficit leaves 0.
                            row[fieldName] = tempamt * -1;
                        }
                    }
                }

            }

            // Option 4 drops customers whose closing balance, period total, receipts, opening
            // balance and used month columns add up to zero after rounding to 5 places.
            if (isChecked[4]) //무거래업체 제외
            {
                for (int i = 0; i < m_dtTable.Rows.Count; i++)
                {
                    double dTotal = 0;
                    dTotal = double.Parse(m_dtTable.Rows[i]["remainamount"].ToString()) + double.Parse(m_dtTable.Rows[i]["tot_amt"].ToString())
                        + double.Parse(m_dtTable.Rows[i]["recv"].ToString()) + double.Parse(m_dtTable.Rows[i]["pre_bal"].ToString());
                    for (int j = 1; j <= cmbDivide.SelectedIndex; j++)
                    {
                        dTotal += double.Parse(m_dtTable.Rows[i]["pre_bal_" + j].ToString());
                    }

                    if (Math.Round(dTotal, 5) == 0)
                    {
                        m_dtTable.Rows[i].Delete();
                    }
                }
                // AcceptChanges commits the deletions before the next filter and before binding.
                m_dtTable.AcceptChanges();
            }

            // Unless option 1 keeps them, rows whose remainamount text is empty or exactly "0" are
            // dropped. This runs after the month allocation and delay calculation.
            if (isChecked[1] == false)
            {
                for (int i = 0; i < m_dtTable.Rows.Count; i++)
                {
                    if (m_dtTable.Rows[i]["remainamount"].ToString() == "" || m_dtTable.Rows[i]["remainamount"].ToString() == "0")
                    {
                        m_dtTable.Rows[i].Delete();
                    }
                }
                m_dtTable.AcceptChanges();
            }

            dlg.Close();
            // Binding happens only on full success. The DataTable itself is bound, so later edits
            // to m_dtTable show in the grid.
            dataGrid1.ItemsSource = m_dtTable;
        }
        ///////////////////////////////////////////////////////////////////////
        void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only left double-clicks drill down, and the clicked column picks the target report.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            string mdiKey = string.Empty;
            // Target panels are looked up by type name plus _BUY or _SALE, so each mode keeps its
            // own drill-down instance.
            string postFix = m_BizMode == BizMode.BUY ? "_BUY" : "_SALE";

            // The customer is taken from the focused row, not from the hit info.
            DataRowView currRow = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;

            switch (e.HitInfo.Column.FieldName)
            {
                case "recv":
                    // A receipts column click opens the payment report for this customer, office
                    // and date range. The bool argument is false for a new panel and true when an
                    // open one is reused.
                    mdiKey = "RecvPayReportUC" + postFix;
                    RecvPayReportUC psheet1 = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(mdiKey) as RecvPayReportUC;

                    if (psheet1 == null)
                    {
                        psheet1 = new RecvPayReportUC(m_BizMode);
                        psheet1.RefreshSheetFromCustomerBalance(currRow["code"].ToString(),
                            currRow["comp_name"].ToString(), false,
                            cmbOffice.SelectedValue.ToString(),
                            dtpDate.SelectedDate1, dtpDate.SelectedDate2);

                        ((MainWindow)Application.Current.MainWindow).MdiChildShow(psheet1);
                    }
                    else
                    {
                        psheet1.RefreshSheetFromCustomerBalance(currRow["code"].ToString(),
                            currRow["comp_name"].ToString(), true,
                            cmbOffice.SelectedValue.ToString(),
                            dtpDate.SelectedDate1, dtpDate.SelectedDate2);
                    }

                    break;
                case "remainamount":
                    // A balance column click opens the customer ledger for the same customer and
                    // date range; no office is passed here.
                    mdiKey = "CustomerLedgerReportUC" + postFix;
                    CustomerLedgerReportUC psheet2 = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(mdiKey) as CustomerLedgerReportUC;

                    if (psheet2 == null)
                    {

                        psheet2 = new CustomerLedgerReportUC(m_BizMode);
                        psheet2.RefreshSheetFromCustomerBalance(currRow["code"].ToString(),
                            currRow["comp_name"].ToString(), false,
                            dtpDate.SelectedDate1, dtpDate.SelectedDate2);

                        ((MainWindow)Application.Current.MainWindow).MdiChildShow(psheet2);
                    }
                    else
                    {
                        psheet2.RefreshSheetFromCustomerBalance(currRow["code"].ToString(),
                            currRow["comp_name"].ToString(), true,
                            dtpDate.SelectedDate1, dtpDate.SelectedDate2);
                    }

                    break;
                default:
                    // Any other column opens the deal-type report with the customer, office and
                    // date range.
                    mdiKey = "BuySaleTypeReportUC" + postFix;
                    BuySaleTypeReportUC psheet3 = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(mdiKey) as BuySaleTypeReportUC;

                    if (psheet3 == null)
                    {
                        psheet3 = new BuySaleTypeReportUC(m_BizMode);
                        psheet3.RefreshSheetFromCustomerBalance(currRow["code"].ToString(),
                            currRow["comp_name"].ToString(), false,
                            cmbOffice.SelectedValue.ToString(),
                            dtpDate.SelectedDate1, dtpDate.SelectedDate2);

                        ((MainWindow)Application.Current.MainWindow).MdiChildShow(psheet3);
                    }
                    else
                    {
                        psheet3.RefreshSheetFromCustomerBalance(currRow["code"].ToString(),
                            currRow["comp_name"].ToString(), true,
                            cmbOffice.SelectedValue.ToString(),
                            dtpDate.SelectedDate1, dtpDate.SelectedDate2);
                    }

                    break;
            }
        }
        ///////////////////////////////////////////////////////////////////////
        void fbCustomersBuy_AfterFind(object sender, bool succ)
        {

        }
        ///////////////////////////////////////////////////////////////////////
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // The option window edits m_cfgForm. Afterwards its flags replace isChecked. Only the
            // delay_day header updates now; the other options take effect on the next query.
            CustomerBalanceOptionWindow customerbalanceOptionWindow = new CustomerBalanceOptionWindow(m_cfgForm);
            customerbalanceOptionWindow.Owner = System.Windows.Window.GetWindow(this);
            customerbalanceOptionWindow.ShowDialog();
            isChecked = customerbalanceOptionWindow.GetCheckValue();
            if (isChecked[0])
                this.dataGrid1.Columns["delay_day"].Header = "지연일";
            else
                this.dataGrid1.Columns["delay_day"].Header = "결제일";
            this.dataGrid1.Focus();
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Without view/use permission for this form and mode, the panel closes after it first
            // renders.
            if (GVar.Auth.CheckAuth(this.GetType().Name, this.m_BizMode.ToString(), AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                this.Close();
                return;
            }

            this.dtpDate.Focus();
        }
        ///////////////////////////////////////////////////////////////////////
        void fbEmployees_AfterFind(object sender, bool succ)
        {

        }
        ///////////////////////////////////////////////////////////////////////
        private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the first selection (no removed item), which happens when InitControls
            // applies the saved index. Later changes are saved and re-query at once.
            if (e.RemovedItems.Count == 0)
                return;
            m_cfgForm.SetValue("미수금현황_정렬구분", cmbOrderBY.SelectedIndex.ToString());
            DispPrevMonText();
            RefreshSheet();
        }

        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (m_dtTable == null || m_dtTable.Rows.Count < 1)
                return;

            if (e.NewItem == null)
            {
                return;
            }

            // Fills the detail line from the focused row: name, phone/mobile/fax, CEO and address.
            this.txtCompName.Text = this.dataGrid1.GetCellValue(dataview.FocusedRowHandle, "comp_name").ToString();

            string txt1 = "T: ";
            string txt2 = "H: ";
            string txt3 = "F: ";
            txt1 += this.dataGrid1.GetCellValue(dataview.FocusedRowHandle, "telno").ToString();
            txt2 += this.dataGrid1.GetCellValue(dataview.FocusedRowHandle, "hpno").ToString();
            txt3 += this.dataGrid1.GetCellValue(dataview.FocusedRowHandle, "faxno").ToString();
            this.txtTelFax.Text = txt1 + ", " + txt2 + ", " + txt3;
            this.txtCeoName.Text = this.dataGrid1.GetCellValue(dataview.FocusedRowHandle, "ceo_name").ToString();
            this.txtAddress.Text = this.dataGrid1.GetCellValue(dataview.FocusedRowHandle, "address").ToString();
        }

        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
            // Keeps the customer finder limited to the chosen office. This does not re-query.
            m_parm.Ocode = int.Parse(this.cmbOffice.SelectedValue.ToString());
            fbCustomersBuy.Parms = m_parm;
        }

        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
            // Saves the chosen category value. With no selection, it writes back the stored value,
            // or -1 if none is stored.
            if (this.cmbCustomerCategory.SelectedValue != null)
                m_cfgForm.SetValue("미수금 현황_분류변경", this.cmbCustomerCategory.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("미수금 현황_분류변경", m_cfgForm.GetValue("미수금 현황_분류변경", "-1"));
        }

        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
            // Same save rule for the second category combo.
            if (this.cmbCustomerCategory2.SelectedValue != null)
                m_cfgForm.SetValue("미수금 현황_분류변경2", this.cmbCustomerCategory2.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("미수금 현황_분류변경2", m_cfgForm.GetValue("미수금 현황_분류변경2", "-1"));
        }

        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
            // Same save rule for the third category combo.
            if (this.cmbCustomerCategory3.SelectedValue != null)
                m_cfgForm.SetValue("미수금 현황_분류변경3", this.cmbCustomerCategory3.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("미수금 현황_분류변경3", m_cfgForm.GetValue("미수금 현황_분류변경3", "-1"));
        }

        private void cmbDivide_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            int nowSelCount = 0;
            
            // N is the split count; pre_bal_1..N are shown and N+1..18 hidden. This runs on every
            // selection, including the first.
            nowSelCount = int.Parse(this.cmbDivide.SelectedIndex.ToString());
            for (int i = 1; i <= 18; i++)
            {                
                this.dataGrid1.SetColumnHidden("pre_bal_" + i, false);
            }

            for (int i = 18; i > nowSelCount;i-- )
            {
                this.dataGrid1.SetColumnHidden("pre_bal_" + i, true);                
            }

            // Headers and the split window refresh before the first-selection check, so
            // InitControls gets correct headers without querying.
            this.DispPrevMonText();

            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            // Re-queries with the new split count, then stores it.
            RefreshSheet();

            m_cfgForm.SetValue("미수금현황_개월분할", cmbDivide.SelectedIndex.ToString());
        }

        private void DispPrevMonText()
        {
            // No split: the window equals the report range.
            if (this.cmbDivide.SelectedIndex == 0)
            {
                this.m_sPrevFromDate = this.dtpDate.Text1;
                this.m_sPrevToDate = this.dtpDate.Text2;
            }
            else
            {
                // The day before the report start, taken as the first 10 characters of the default
                // date string. This assumes that string begins with a 10-character date.
                this.m_sPrevToDate = Convert.ToDateTime(this.dtpDate.Text1).AddDays(-1).ToString().Substring(0, 10);
                int nStartMon = this.cmbDivide.SelectedIndex;
                // If the report starts mid-month, that partial month is itself one of the N
                // buckets, so the window goes back one month less.
                if (Convert.ToDateTime(this.dtpDate.Text1).Day > 1)
                    nStartMon = this.cmbDivide.SelectedIndex - 1;

                // Example with N = 3 and a start on the 1st of month M: the window begins on the
                // 1st of M−3, with buckets M−3, M−2 and M−1. A start on the 15th gives M−2, M−1
                // and M up to the 14th. The first 8 characters are taken as the year-month prefix.
                this.m_sPrevFromDate = Convert.ToDateTime(this.dtpDate.Text1).AddMonths(-nStartMon).ToString().Substring(0, 8) + "01";

                for (int i = 0; i < this.cmbDivide.SelectedIndex; i++)
                {
                    // Each header names its bucket's calendar month, followed by 미불 for BUY or 미수
                    // otherwise.
                    this.dataGrid1.Columns["pre_bal_" + (i + 1)].Header = Convert.ToDateTime(this.m_sPrevFromDate).AddMonths(i).Month + "월분 " + (m_BizMode == BizMode.BUY ? "미불" : "미수");
                }
            }
        }
    }
}
