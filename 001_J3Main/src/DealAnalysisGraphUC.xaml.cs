/*
 * Builds a chart of buy or sale deals that can be grouped by date, weekday, week, month, year,
 * product category level, customer, customer category, staff member, product or hour. InitControls
 * fills the filter combos and then raises a click on the day radio button, which only sets the
 * chart titles and axis patterns. RefreshSheet runs only later, from the query button, F5, the
 * search box, a style change or a later radio click. RefreshSheet builds one SQL string from the
 * filters and the analysis index that cate_Click stores from the radio button's Tag. It binds the
 * resulting table to the chart's first series, whose value column is always sumval. The two style
 * methods rebuild that series, and the checkbox handlers save their state in the per-form user
 * config.
 */
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Printing;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.UserControls;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// DealAnalysisGraphUC.xaml에 대한 상호 작용 논리입니다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class DealAnalysisGraphUC : MdiChildCommon
    {
        /// <summary>
        /// Result of the last successful query; it is bound as the data source of the chart's first
        /// series.
        /// </summary>
        DataTable       m_dtTable;
        /// <summary>
        /// User settings store looked up by this class's type name, so the buy and sale instances
        /// share the same keys.
        /// </summary>
        IConfigManager  m_cfgForm;
        BizMode         m_bizMode;
        /// <summary>
        /// Tag of the selected analysis radio button; it stays -1 until the first cate_Click, so
        /// that first click is never skipped as a repeat. RefreshSheet switches on this value.
        /// </summary>
        int             m_AnalysisSelectedIndex = -1;
        /// <summary>
        /// Stays true only through the first cate_Click, which InitControls raises itself, so the
        /// initial category setup does not run a query before the user asks for one.
        /// </summary>
        bool            m_Loading = true;
        /// <summary>
        /// Search parameters shared with the customer finder; the office handler updates Ocode in
        /// place and assigns the object to the finder again.
        /// </summary>
        CustomersFindWindow.Params  m_CustParams = new CustomersFindWindow.Params("");
        /// <summary>
        /// 생성자
        /// </summary>
        public DealAnalysisGraphUC(BizMode _mode)
        {
            InitializeComponent();
            m_bizMode = _mode;
            // The mode text also serves as the sub-key for the view-right check in
            // MdiChildCommon_ContentRendered.
            Name = m_bizMode.ToString();
            if (m_bizMode == BizMode.BUY)
                Title = "거래 분석 그래프 - 매입";
            else
                Title = "거래 분석 그래프 - 매출";

            m_cfgForm = GMod.GetUserConfig(GetType().Name);
        }

        #region 창내 공통 Event

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadedCommon can fail inside InitControls, and the window then closes without being
            // shown filled.
            if (!InitControls()) Close();
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // F5 runs the query and F7 opens the print preview, but only when no modifier
                    // key is held, so combinations such as Ctrl+F5 pass through untouched.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(btnQuery);
                    break;
                case Key.F6:
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(btnPrint);
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // A new print option set each time makes the chart stretch to the printable area
            // before the link captures it.
            dataChart1.PrintOptions = new ChartPrintOptions();
            dataChart1.PrintOptions.SizeMode = DevExpress.Xpf.Charts.PrintSizeMode.StretchToPrintArea;

            PrintableControlLink link = new PrintableControlLink(dataChart1);

            link.Landscape = true;
            link.CreateDocument(true);

            // The preview hides the open, save, document-map and send commands, leaving only
            // viewing and printing, and it opens maximized as a modal dialog owned by the host
            // window.
            LinkPreviewModel model = new LinkPreviewModel(link);
            model.IsOpenButtonVisible = false;
            model.IsSaveButtonVisible = false;
            model.IsDocumentMapVisible = false;
            model.IsSendVisible = false;
            DocumentPreviewWindow dpw = new DocumentPreviewWindow() { Owner = Window.GetWindow(this), Model = model };
            dpw.WindowState = WindowState.Maximized;
            dpw.ShowDialog();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet(false);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }
        #endregion

        #region 사용자 함수

        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm)) return false;

            // Index 0 of both combos is the "all" item, which is why RefreshSheet treats
            // SelectedIndex > 0 as "a filter is chosen". The office combo starts on the logged-in
            // user's office.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            FillComboBoxUtil.Fill(cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true), FillComboBoxUtil.TopItemType.ALL);

            cmbStyle.Items.Add(new KeyValuePair<int, string>(0, "선 스타일"));
            cmbStyle.Items.Add(new KeyValuePair<int, string>(1, "막대 스타일"));
            cmbStyle.SelectedIndex = 0;

            cmbDataCate1.Items.Add(new KeyValuePair<int, string>(0, "수 량"));
            cmbDataCate1.Items.Add(new KeyValuePair<int, string>(1, "금 액"));
            cmbDataCate1.SelectedIndex = 0;

            cmbDataCate2.Items.Add(new KeyValuePair<int, string>(0, "합 계"));
            cmbDataCate2.Items.Add(new KeyValuePair<int, string>(1, "평 균"));
            cmbDataCate2.SelectedIndex = 0;

            // bool.Parse accepts only true/false text and throws on anything else; a missing key
            // falls back to "False".
            chkShowNoDealCust.IsChecked = bool.Parse(m_cfgForm.GetValue("무거래업체_포함", "False"));
            chkShowHideCust.IsChecked = bool.Parse(m_cfgForm.GetValue("숨긴업체_제외", "False"));

            // Non-admin users stay locked to their own office, which was preselected above.
            if (!GVar.LoginUser.IsAdmin)
                cmbOffice.IsEnabled = false;

            var res = new List<KeyValuePair<int, string>>();
            res.Add(new KeyValuePair<int, string>(0, "담당:"));
            res.Add(new KeyValuePair<int, string>(1, "실적:"));
            res.Add(new KeyValuePair<int, string>(2, "처리:"));
            CmbUserType.ItemsSource = res;
            CmbUserType.SelectedIndex = 0;

            // Moves the start date back to the first of its month: a day value of 17 gives
            // AddDays(-16).
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // The chart needs a series before any query runs, because RefreshSheet writes to
            // Series[0] directly.
            Set2DSplineGraphStyle();
            cate_day.IsChecked = true;
            // Runs cate_Click for the day analysis while m_Loading is still true, so titles and
            // axis patterns are set but no query runs.
            cate_day.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            m_CustParams = new CustomersFindWindow.Params("");
            // The office value is read after the combo was filled and preselected above, so the
            // customer finder starts limited to that office.
            m_CustParams.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
            m_CustParams.BizMode = m_bizMode;

            fbCustomersBuy.Parms = m_CustParams;
            ControlsUtil.SetDocumentPanelBackground(backPanel, m_bizMode);
            return true;
        }

        /// <summary>
        /// 조회 조건에 맞게 내용을 다시 조회
        /// </summary>
        /// <param name="isSkipMsgBox">메시지 표시 생략 여부</param>
        void RefreshSheet(bool isSkipMsgBox = false)
        {
            string strSQL = string.Empty;
            string strSQLBase = string.Empty;
            string strOrderBy = string.Empty;
            int nXCodeLength = 0;
            string strSqlSelectCateDesc = string.Empty;
            string strSqlJoinStrProd = string.Empty;            
            string strPCGetBracketL = string.Empty;
            string strPCGetBracketR = string.Empty;
            string strPCGetBracketStr = string.Empty;

            #region 상품분류 그림

            // 상품에 대한 조건이 분석 구분이 상품별, 상품분류별에 존재할 경우 분류로 등록된 상품을 가져오는 쿼리에서 옵션값에 따른 상품분류 사용유무 체크
            if (m_AnalysisSelectedIndex < 3)
            {
                // Each opening bracket added here is matched by one strPCGetBracketL appended
                // after the product_m or product_d join below. With product text, two joins need
                // two extra brackets.
                if (fbProduct.Text != string.Empty) strPCGetBracketR += "((";

                // Without product text the category join brings in product_m too, which needs its
                // own parenthesis.
                if (cmbProductCategory.SelectedIndex > 0) strPCGetBracketR += fbProduct.Text != string.Empty ? "(" : "((";

                // Outside this branch all three bracket strings stay empty, so the index 3 and
                // higher queries get flat joins without any nesting.
                strPCGetBracketL = ")";
                // Used twice before the master table, it opens one bracket for the detail join and
                // one for the customer join. For example, with no product text and no category,
                // FROM gets "((" and each of those two joins ends with ")", so the brackets
                // balance.
                strPCGetBracketStr = "(";
            }
            #endregion

            // The first combo picks the column (quantity or total amount) and the second picks SUM
            // or AVG. Every variant is aliased sumval because that is the fixed ValueDataMember of
            // both chart styles.
            if (cmbDataCate1.SelectedIndex == 0)
            {
                if (cmbDataCate2.SelectedIndex == 0)
                    strSqlSelectCateDesc = " SUM(d.qty) AS sumval";
                else
                    strSqlSelectCateDesc = " AVG(d.qty) AS sumval";
            }
            else
            {
                if (cmbDataCate2.SelectedIndex == 0)
                    strSqlSelectCateDesc = " SUM(d.tot_amt) AS sumval";
                else
                    strSqlSelectCateDesc = " AVG(d.tot_amt) AS sumval";
            }

            if (m_bizMode == BizMode.BUY)
                strSQLBase = " FROM " + strPCGetBracketR + strPCGetBracketStr + strPCGetBracketStr + "buy_m AS s INNER JOIN buy_d AS d ON (";
            else
                strSQLBase = " FROM " + strPCGetBracketR + strPCGetBracketStr + strPCGetBracketStr + "sale_m AS s INNER JOIN sale_d AS d ON (";

            strSQLBase = strSQLBase + " s.midx = d.midx)" + strPCGetBracketL;
            // The customer join is always present, so later filters and groupings may use the c
            // alias in every analysis.
            strSQLBase = strSQLBase + " INNER JOIN customers AS c ON (s.ccode = c.code)" + strPCGetBracketL;

            if (fbProduct.Text != string.Empty)
            {
                // p.code > 1 drops product codes 0 and 1 from every product join, whether the join
                // is added here or in the analysis cases below.
                strSQLBase = strSQLBase + " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.code > 1)" + strPCGetBracketL;
                strSQLBase += " INNER JOIN product_d AS pd ON (pd.pcode = p.code ";
                if (cmbOffice.SelectedIndex > 0)
                    strSQLBase = strSQLBase + " AND pd.ocode = " + cmbOffice.SelectedValue + " )" + strPCGetBracketL;
                else
                    strSQLBase = strSQLBase + ")" + strPCGetBracketL;
            }

            if (cmbProductCategory.SelectedIndex > 0)
            {
                // When a product text was given, product_m is already joined, so only the category
                // join is added and the single extra bracket from above is enough.
                if (!strSQLBase.Contains("product_m"))
                    strSQLBase = strSQLBase + " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.code > 1)" + strPCGetBracketL;
                strSQLBase = strSQLBase + " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)" + strPCGetBracketL;
            }

            // BETWEEN includes both ends of the chosen range, and the dates are written as
            // #-delimited literals.
            string strWhere = string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            if (fbCustomersBuy.Code != string.Empty)
                strWhere = strWhere + " AND s.ccode = " + fbCustomersBuy.Code;

            if (fbEmployees.Code != string.Empty)
            {
                // Type 0 filters on the staff member assigned to the customer; types 1 and 2 both
                // filter on the charge code of the detail line.
                switch (CmbUserType.SelectedIndex)
                {
                    case 0: strWhere = strWhere + " AND c.charge_code = " + fbEmployees.Code; break;
                    case 1: strWhere = strWhere + " AND d.charge_code = " + fbEmployees.Code; break;
                    case 2: strWhere = strWhere + " AND d.charge_code = " + fbEmployees.Code; break;
                }
            }

            // Office value is put into the text directly, as are the customer and employee codes
            // above.
            if (cmbOffice.SelectedIndex > 0)
                strWhere = strWhere + " AND s.ocode = " + cmbOffice.SelectedValue;

            #region 상품개별분석

            // An exact product code is used only if it parses to a number above 0; a non-numeric
            // Code counts as none. Otherwise the typed text is matched with LIKE as typed, with
            // quotes doubled.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
                strWhere = strWhere + " AND d.pcode = " + fbProduct.Code;
            else
            {
                if (fbProduct.Text != string.Empty)
                    strWhere = strWhere + " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                #region 상품분류분석

                // 상품 개별 분석은 아닐는데 상품분류 선택으로 진행할 경우 실행
                if (cmbProductCategory.SelectedIndex > 0)
                    strWhere = $"{strWhere} AND pc.code2 LIKE '{cmbProductCategory.SelectedValue}%'";
                #endregion
            }

            #endregion

            // The hidden filter is applied to the whole joined set here. The no-deal customer
            // branch of case 8 also applies it again to the outer customer list.
            if (chkShowHideCust.IsChecked == true)
                strWhere += " AND c.hidden = 0";

            strSQL = "";
            strSQL += " SELECT";

            switch (m_AnalysisSelectedIndex)
            {
                case 0:
                case 2:
                    if (m_AnalysisSelectedIndex == 2)
                        // 주별에 대한 내용은 기존 날짜에서 범위값을 넣어주는 방식으로 변경 처리
                        strSQL += " FORMAT(s.dealdate, 'mm') &  '-' & (FIX((FORMAT(s.dealdate,'dd') + (WEEKDAY(FORMAT(s.dealdate,'yyyy-mm-01'))-2))/7)+1)  AS dealdate, ";
                    else
                        strSQL = strSQL + " s.dealdate, ";
                    
                    strSQL = strSQL + strSqlSelectCateDesc + strSQLBase + strWhere;

                    if (m_AnalysisSelectedIndex == 2)
                    {
                        strSQL += " GROUP BY FORMAT(s.dealdate, 'mm'), (FIX((FORMAT(s.dealdate,'dd') + (WEEKDAY(FORMAT(s.dealdate,'yyyy-mm-01'))-2))/7)+1)";
                        strSQL += " ORDER BY FORMAT(s.dealdate, 'mm'), (FIX((FORMAT(s.dealdate,'dd') + (WEEKDAY(FORMAT(s.dealdate,'yyyy-mm-01'))-2))/7)+1)";
                    }
                    else
                    {
                        // Grouping also by s.midx gives one row per deal header, so a date with
                        // several headers yields several points on the chart.
                        strSQL += " GROUP BY s.dealdate, s.midx ORDER BY s.dealdate";
                    }

                    dataChart1.Diagram.Series[0].ArgumentDataMember = "dealdate";
                    break;
                case 1:
                    // Each weekday name is three characters long, so WEEKDAY * 3 - 2 is the start
                    // of the matching name: WEEKDAY 1 takes characters 1 to 3 and WEEKDAY 2 takes
                    // characters 4 to 6. Grouping on WEEKDAY keeps the points in weekday order.
                    strSQL = strSQL + " MID('일요일월요일화요일수요일목요일금요일토요일', WEEKDAY(s.dealdate)*3 -2, 3) AS dealdate, " + strSqlSelectCateDesc;
                    strSQL = strSQL + strSQLBase + strWhere;
                    strSQL += " GROUP BY WEEKDAY(s.dealdate)";
                    strSQL += " ORDER BY WEEKDAY(s.dealdate)";

                    dataChart1.Diagram.Series[0].ArgumentDataMember = "dealdate";
                    break;
                case 3:
                    // Groups on the first seven characters of the date as text; cate_Click sets a
                    // year-month label pattern for this index, and index 4 below uses the first
                    // four characters with a year pattern.
                    strSQL = strSQL + " LEFT(s.dealdate, 7) AS dealdate, " + strSqlSelectCateDesc;
                    strSQL = strSQL + strSQLBase + strWhere;
                    strSQL += " GROUP BY LEFT(s.dealdate, 7) ORDER BY LEFT(s.dealdate, 7)";

                    dataChart1.Diagram.Series[0].ArgumentDataMember = "dealdate";
                    break;
                case 4:
                    strSQL = strSQL + " LEFT(s.dealdate, 4) AS dealdate, " + strSqlSelectCateDesc;
                    strSQL = strSQL + strSQLBase + strWhere;
                    strSQL += " GROUP BY LEFT(s.dealdate, 4) ORDER BY LEFT(s.dealdate, 4)";

                    dataChart1.Diagram.Series[0].ArgumentDataMember = "dealdate";
                    break;
                case 5:
                    strSQL = strSQL + " pc.code, pc.name, " + strSqlSelectCateDesc;
                    strSQL += strSQLBase;
                    // When neither a product text nor a category was chosen, the product and
                    // category tables are not in the base joins, so they are added here without
                    // brackets.
                    if (!strSQLBase.Contains("product_m"))
                    {
                        strSQL += " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.code > 1)";
                        strSQL += " INNER JOIN product_d AS pd ON (pd.pcode = p.code ";
                        if (cmbOffice.SelectedIndex > 0)
                            strSQL += " AND pd.ocode = " + cmbOffice.SelectedValue + " )";
                        else
                            strSQL += ")";                        
                    }

                    if (!strSQLBase.Contains("product_category"))
                        strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";

                    strSQL += strWhere;
                    strSQL += " GROUP BY pc.code, pc.name ORDER BY pc.name, pc.code";
                    dataChart1.Diagram.Series[0].ArgumentDataMember = "name";
                    break;
                case 6:
                case 7:
                    if (m_AnalysisSelectedIndex == 6)
                    {
                        // Index 6 groups on the first 6 characters of code2 and labels each group
                        // with the parent category's name. Index 7 uses 4 characters and the
                        // grandparent's name. MAX only serves to pick one name per group.
                        nXCodeLength = 6;
                        strSqlSelectCateDesc += " , MAX(pc2.name) as name";
                    }
                    else
                    {
                        nXCodeLength = 4;
                        strSqlSelectCateDesc += " , MAX(pc3.name) as name";
                    }
                    strSQL = strSQL + " LEFT(pc.code2, " + nXCodeLength + ") AS code2, " + strSqlSelectCateDesc;
                    strSQL += strSQLBase;
                    if (!strSQLBase.Contains("product_m"))
                    {
                        strSQL += " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.code > 1)";
                        strSQL += " INNER JOIN product_d AS pd ON (pd.pcode = p.code ";
                        if (cmbOffice.SelectedIndex > 0)
                            strSQL += " AND pd.ocode = " + cmbOffice.SelectedValue + " )";
                        else
                            strSQL += ")";
                    }

					// A category chosen in the filter has already joined pc in the base, so pc is
					// only joined here when it is missing.
					if (!strSQLBase.Contains("product_category"))
                        strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    if (m_AnalysisSelectedIndex == 6)
                    {
                        strSQL += " INNER JOIN product_category AS pc2 ON (pc.parent_code = pc2.code)";
                    }
                    else
                    {
                        strSQL += " INNER JOIN product_category AS pc2 ON (pc.parent_code = pc2.code)";
                        strSQL += " INNER JOIN product_category AS pc3 ON (pc2.parent_code = pc3.code)";
                    }

                    strSQL += strWhere;
                    strSQL = strSQL + " GROUP BY LEFT(pc.code2, " + nXCodeLength + ") ORDER BY LEFT(pc.code2, " + nXCodeLength + ")";
                    dataChart1.Diagram.Series[0].ArgumentDataMember = "name";
                    break;
                case 8:
                    // This variant starts from customers with a LEFT JOIN on the deal lines that
                    // strSQLBase and strWhere select, so a customer with no such line keeps its
                    // row. Only the customer's own filters stay outside the subquery.
                    if (chkShowNoDealCust.IsChecked == true)
                    {
                        // SUM or AVG over the left-joined d columns gives no value for customers
                        // without matching lines, so those customers still appear as points.
                        strSQL = strSQL + " c.code AS ccode, c.comp_alias, " + strSqlSelectCateDesc;
                        // The subquery exposes only ccode, qty and tot_amt as d, so these outer
                        // filters can refer only to customer columns.
                        strSQL += " FROM customers AS c LEFT JOIN (SELECT s.ccode, d.qty, d.tot_amt" + strSQLBase + strWhere + ") AS d ON (c.code = d.ccode) WHERE 1=1";
                        if (fbCustomersBuy.Code != string.Empty)
                            strSQL += " AND c.code = " + fbCustomersBuy.Code;
                        // Only type 0 is repeated outside, because types 1 and 2 filter on
                        // d.charge_code, which the subquery does not return.
                        if (fbEmployees.Code != string.Empty && CmbUserType.SelectedIndex == 0)
                            strSQL += " AND c.charge_code = " + fbEmployees.Code;
                        if (chkShowHideCust.IsChecked == true)
                            strSQL += " AND c.hidden = 0";
                        strSQL += " GROUP BY c.code, c.comp_alias ORDER BY c.comp_alias, c.code";
                    }
                    else
                    {
                        strSQL = strSQL + " s.ccode, c.comp_alias, " + strSqlSelectCateDesc;
                        strSQL = strSQL + strSQLBase + strWhere;
                        strSQL += " GROUP BY s.ccode, c.comp_alias ORDER BY c.comp_alias, s.ccode";
                    }

                    dataChart1.Diagram.Series[0].ArgumentDataMember = "comp_alias";
                    break;
                case 9:
                    // The customer category join comes after the base joins; the base never joins
                    // customer_category, so g is always added here.
                    strSQL = strSQL + " c.cust_cate_code, g.name, " + strSqlSelectCateDesc;
                    strSQL += strSQLBase;
                    strSQL += " INNER JOIN customer_category AS g ON (c.cust_cate_code = g.code) ";
                    strSQL += strWhere;
                    strSQL += " GROUP BY c.cust_cate_code, g.name ORDER BY g.name, c.cust_cate_code";
                    dataChart1.Diagram.Series[0].ArgumentDataMember = "name";
                    break;
                case 10:
                    string strGroupBy = string.Empty;
                    // Index 0 groups by the customer's assigned staff member. Otherwise it groups
                    // by the detail line's charge_code, as the filter does. There is no ORDER BY here.
                    if (CmbUserType.SelectedIndex == 0)
                    {
                        strSQL = strSQL + " c.charge_code, u.name, " + strSqlSelectCateDesc;
                        strSQL += strSQLBase;
                        strSQL += " INNER JOIN employees AS u ON (c.charge_code = u.code)";

                        strGroupBy = " GROUP BY c.charge_code, u.name";
                    }
                    else
                    {
                        strSQL = strSQL + " d.charge_code, u.name, " + strSqlSelectCateDesc;
                        strSQL += strSQLBase;
                        strSQL += " INNER JOIN employees AS u ON (d.charge_code = u.code)";

                        strGroupBy = " GROUP BY d.charge_code, u.name";
                    }

                    strSQL = strSQL + strWhere + strGroupBy;
                    dataChart1.Diagram.Series[0].ArgumentDataMember = "name";
                    break;
                case 11:
                    // Product name and norm are selected and grouped, but the chart labels each
                    // point only by the name column.
                    strSQL = strSQL + " d.pcode, p.name, p.norm, " + strSqlSelectCateDesc;
                    strSQL += strSQLBase;
                    if (!strSQLBase.Contains("product_m"))
                    {
                        strSQL += " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.code > 1)";
                        strSQL += " INNER JOIN product_d AS pd ON (pd.pcode = p.code ";
                        if (cmbOffice.SelectedIndex > 0)
                            strSQL += " AND pd.ocode = " + cmbOffice.SelectedValue + " )";
                        else
                            strSQL += ")";
                    }

                    strSQL += strWhere;
                    strSQL += " GROUP BY d.pcode, p.name, p.norm ORDER BY p.name, p.norm, d.pcode";
                    dataChart1.Diagram.Series[0].ArgumentDataMember = "name";
                    break;
                case 12:
                    // Groups by the hour the deal header was created, not by the deal date, and
                    // the argument column is ctime instead of dealdate.
                    strSQL = strSQL + " FORMAT(s.data_created, 'hh') AS ctime, " + strSqlSelectCateDesc;
                    strSQL = strSQL + strSQLBase + strWhere;
                    strSQL += " GROUP BY FORMAT(s.data_created, 'hh') ORDER BY FORMAT(s.data_created, 'hh')";
                    dataChart1.Diagram.Series[0].ArgumentDataMember = "ctime";
                    break;
            }

            try
            {
                // The second argument is false only for the three analyses whose FROM clause
                // carries the nested brackets, and true for all others.
                if (m_AnalysisSelectedIndex < 3)    //상품번호가 포함되는 조회조건에만 쿼리 내 처리
                    m_dtTable = GVar.Db.GetDataTable(strSQL, false, false);
                else
                    m_dtTable = GVar.Db.GetDataTable(strSQL, true, false);
            }
            catch (Exception ex)
            {
                // On failure the chart keeps the data of the previous query.
                GMod.ExceptionCommon(ex);
                return;
            }

            // An empty result still gets bound, so the chart is cleared as well as the message
            // being shown.
            if (m_dtTable.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);

            dataChart1.Diagram.Series[0].DataSource = m_dtTable;
        }

        private void fbProduct_AfterFind(object sender, bool succ)
        {

        }

        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {

        }

        private void fbEmployees_AfterFind(object sender, bool succ)
        {

        }
        #endregion

        #region 이벤트 처리 함수
        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // The cast needs the combo's values to be boxed ints, while InitControls parses the
            // value from text.
            int officeCode = (int)cmbOffice.SelectedValue;
            m_CustParams.Ocode = officeCode;
            fbCustomersBuy.Parms = m_CustParams;
        }

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
        }

        #endregion

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Without view or use rights for this form and mode, the window closes as soon as it
            // is first rendered.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, m_bizMode.ToString(), AuthorityType.VIEW_OR_USE))
            {
                Close();
                return;
            }

            dtpDate.Focus();
        }

        private void chkShowNoDealCust_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // A null (indeterminate) state is not saved, so the stored setting always stays
            // true/false text that bool.Parse in InitControls can read.
            if (chk.IsChecked != null)
            {
                m_cfgForm.SetValue("무거래업체_포함", chk.IsChecked.ToString());
            }
        }

        private void chkShowHideCust_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk.IsChecked != null)
            {
                m_cfgForm.SetValue("숨긴업체_제외", chk.IsChecked.ToString());
            }
        }

        private void cate_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the analysis that is already selected does nothing, not even a new query.
            if (m_AnalysisSelectedIndex == int.Parse(((RadioButton)sender).Tag.ToString())) return;

            if (m_bizMode == BizMode.BUY)
                dataChart1.Titles[0].Content = "거래 분석 그래프 - 매입(" + ((RadioButton)sender).Content + ")";
            else if (m_bizMode == BizMode.SALE)
                dataChart1.Titles[0].Content = "거래 분석 그래프 - 매출(" + ((RadioButton)sender).Content + ")";

            xTitle.Content = ((RadioButton)sender).Content;

            m_AnalysisSelectedIndex = int.Parse(((RadioButton)sender).Tag.ToString());

            #region X축 label 내 포멧설정
            // Only indexes 0 to 4 reset the X label pattern; 1 and 2 get an empty pattern because
            // their labels come from SQL text. Higher indexes keep whatever pattern was last set.
            if (m_AnalysisSelectedIndex >= 0 && m_AnalysisSelectedIndex < 5)
            {
                string strX = string.Empty;
                switch (m_AnalysisSelectedIndex)
                {
                    case 0:
                        strX = "{A:MM-dd}";
                        break;
                    case 3:
                        strX = "{A:yyyy-MM}";
                        break;
                    case 4:
                        strX = "{A:yyyy년}";
                        break;
                }

                ((XYDiagram2D)dataChart1.Diagram).ActualAxisX.ActualLabel.TextPattern = strX;
            }

            ((XYDiagram2D)dataChart1.Diagram).ActualAxisY.ActualLabel.TextPattern = "{V:n" + GVar.ConfigDB.OptQtyDecNum + "}";
            #endregion

            if (m_Loading)
                m_Loading = false;
            else
                RefreshSheet(false);
        }

        /// <summary>
        /// 스타일을 바꾸면 초기화 해준다. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the series drops its data binding as well, so a new query is needed to show
            // data in the new style.
            dataChart1.Diagram.Series.Clear();
            switch (cmbStyle.SelectedIndex)
            {
                case 0:
                    Set2DSplineGraphStyle();
                    break;
                case 1:
                    Set2DStackedBarStyle();
                    break;
            }

            // The first selection, which removes no item, only builds the series and skips the
            // query.
            if (e.RemovedItems.Count == 0) return;
            RefreshSheet(false);
        }

        /// <summary>
        /// 스플라인 얼개선 그래프 설정.
        /// </summary>
        private void Set2DSplineGraphStyle()
        {
            SplineSeries2D series = new SplineSeries2D();
            series.Name = "DealSeriesLine";
            series.MarkerSize = 15;
            series.MarkerVisible = true;
            // The value column must match the sumval alias that every RefreshSheet query selects.
            series.ValueDataMember = "sumval";
            series.LineTension = 0.3;
            series.MarkerModel = new CircleMarker2DModel();

            series.Label = new SeriesLabel();
            series.Label.ConnectorVisible = true;
            series.Label.ResolveOverlappingMode = DevExpress.Xpf.Charts.ResolveOverlappingMode.Default;
            series.Label.TextPattern = "{V:n" + GVar.ConfigDB.OptQtyDecNum + "}";
            series.LabelsVisibility = true;

            series.PointAnimation = new Marker2DSlideFromLeftBottomCornerAnimation();
            dataChart1.Diagram.Series.Add(series);
        }

        /// <summary>
        /// Stacked 막대그래프 스타일
        /// </summary>
        private void Set2DStackedBarStyle()
        {
            BarStackedSeries2D series = new BarStackedSeries2D();
            series.Name = "DealSeriesStack";
            // Same value column as the spline style, so either style can take the same query
            // result.
            series.ValueDataMember = "sumval";
            series.Model = new TransparentBar2DModel();

            series.Label = new SeriesLabel();
            series.Label.Indent = 20;
            series.Label.ConnectorThickness = 1;
            series.Label.ResolveOverlappingMode = DevExpress.Xpf.Charts.ResolveOverlappingMode.Default;            
            series.Label.TextPattern = "{V:n" + GVar.ConfigDB.OptQtyDecNum + "}";
            series.LabelsVisibility = true;
            series.PointAnimation = new Bar2DFadeInAnimation();
            dataChart1.Diagram.Series.Add(series);
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            var win = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH) { Owner = this.Owner };
            var res = win.ShowDialog();

            if ((res == true))
            {
                // The popup's result code becomes the category filter, and the chart is emptied
                // until the next query uses it.
                cmbProductCategory.SelectedValue = win.Code2_Sub_Result;
                dataChart1.Diagram.Series[0].DataSource = null;
            }
        }
    }
}
