/*
 * Builds a sales-profit report. The report is an SQL query assembled from the filter controls, and
 * its rows are shown in a grid with subtotals, a grand total and a profit rate per row. The Loaded
 * handler calls InitControls, which fills the combo boxes and restores saved options from
 * m_cfgForm. A query (F5, the query button, a finder selection or some option changes) runs
 * RefreshSheet. RefreshSheet checks the stored cost-calculation period and may open
 * ProfitCalcWindow instead. Otherwise it wraps one of eight GetTypeSQL_n inner selects, each of
 * which appends GetWhere, in an outer select, loads m_dtTable, adds total rows and recalculates
 * their rates. Changing the rate formula rewrites the rate column in memory through CalcPriPCT,
 * without querying again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using DevExpress;
using J3Main.Modules;
using System.Data;
using J3Main.DbObject;
using J3Main.UserControls;
using MjWpfControls;

namespace J3Main
{
    /// <summary>
    /// ProfitReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    /// 


    [System.ComponentModel.DesignTimeVisible(false)]
	public partial class ProfitReportUC : MdiChildCommon
	{
        /// <summary>
        /// Result of the last query, bound to the grid. It is null before the first query and reset
        /// to null at the start of every RefreshSheet. CalcPriPCT and CalcAvgrate_Det overwrite its
        /// rate column in place.
        /// </summary>
        private System.Data.DataTable m_dtTable = null;
        /// <summary>
        /// Per-form settings: search period, grouping choice, charge type, check boxes and expander
        /// state. They are passed to LoadedCommon and ClosingCommon.
        /// </summary>
        private MjLib.IConfigManager m_cfgForm = null;
        /// <summary>
        /// Grid layout settings, looked up by the form config's ID, so this field can only be
        /// filled after m_cfgForm.
        /// </summary>
        private MjLib.IConfigManager m_cfgGrid = null;
        /// <summary>
        /// Enables the project filter. It is read from ConfigDB in InitControls and decides both
        /// whether fbProject is shown and whether GetWhere adds the sd.gcode condition.
        /// </summary>
        private bool m_bProjectUseYn;

        #region ♣♣♣ 내부 사용자 정의 함수&리스너 ♣♣♣ #########################################################

        public ProfitReportUC()
        {
            // Must run first so that the named controls exist before anything else touches them.
            InitializeComponent();
            // Loads the form settings under the class name, with the two-month period option
            // passed for the search-period initialisation.
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name
                , MjWpfControls.MjWpfForm.ConfigTableSearchPeriodInit.TWO_MONTH_1STDATE);
            // Depends on m_cfgForm being set on the line above, because the grid config is keyed
            // by its ID.
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
            this.m_bProjectUseYn = false;
        }

        //#################################################################################################
        //                                         이벤트
        //#################################################################################################


        #region MdiChildCommon_Loaded
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step or control setup fails, the window closes straight away,
            // before any query can run.
            if(this.InitControls() == false)
            {
                this.Close();
                return;
            }
        }
        #endregion
        #region MdiChildCommon_Closing
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Hands the form settings to the shared close handling first, then stores the grid's
            // column layout.
            base.ClosingCommon(this.m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }
        #endregion
        #region MdiChildCommon_PreviewKeyDown
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Maps function keys to buttons: F5 queries, F7 prints and F8 exports. F6 is
            // deliberately a no-op and any other key passes through. The event is never marked
            // handled.
            switch (e.Key)
            {
                case Key.F5:
                    // Ctrl+F5, Shift+F5 and other combinations are ignored, so only a bare F5
                    // queries. F7 and F8 below follow the same rule.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

                    // Goes through the button, so the shortcut follows exactly the same path as a
                    // mouse click.
                    ControlsUtil.PerformClick(this.btnQuery);
                    break;
                case Key.F6:
                    return;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

                    ControlsUtil.PerformClick(this.btnPrint);
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

                    ControlsUtil.PerformClick(this.btnExcel);
                    break;
            }
        }
        #endregion
        #region btnPrint_Click
        private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
            // The printout header carries the window title, the user's office name and the search
            // period, and prints in landscape.
            MjWpfControls.MjDataGridPrintContent printContent = new MjWpfControls.MjDataGridPrintContent();
            printContent.Header.Title = this.Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            // Uses the picker's SelectedDate values, while the query itself reads Text1 and Text2
            // of the same picker.
            printContent.Header.CenterText = "검색기간: " + this.dtpDate.SelectedDate1.ToShortDateString() + " ~ " + this.dtpDate.SelectedDate2.ToShortDateString();
            printContent.IsLandscape = true;
            this.dataGrid1.PrintDialog(printContent);
		}
        #endregion
        #region btnExcel_Click
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports whatever the grid currently shows, including the added subtotal and total
            // rows.
            GMod.ExportToExcel(this.dataGrid1);
        }
        #endregion
        #region btnQuery_Click
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshSheet();
        }
        #endregion
        #region btnClose_Click
        private void btnClose_Click(object sender, RoutedEventArgs e)
		{
            this.Close();
        }
        #endregion
        #region btnCngCalc_Click
        private void btnCngCalc_Click(object sender, RoutedEventArgs e)
        {
            // Opens the cost calculation without preset dates, unlike the prompts in RefreshSheet,
            // which pass the current search range.
            ProfitCalcWindow window = new ProfitCalcWindow();
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }
        #endregion
        #region searchManageBox_Query
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            // The search box's query request is routed through the query button so it reaches
            // RefreshSheet the same way a click does.
            J3Main.Modules.ControlsUtil.PerformClick(this.btnQuery);
        }
        #endregion
        #region InitControls
        private bool InitControls()
        {
            // Returns false only when the shared load step fails; every later step assumes it
            // succeeded. Order matters: the office combo must be filled before the store-house
            // list and the finder params, because those cast cmbOffice.SelectedValue to int.
            if (base.LoadedCommon(this.m_cfgForm) == false)
            {
                return false;
            }

            // Read here rather than in the constructor, so it reflects ConfigDB at load time.
            // GetWhere relies on it staying in step with fbProject's visibility.
            this.m_bProjectUseYn = GVar.ConfigDB.AddonProjectManage;

            // Sets the column formats before any data is bound.
            this.InitSpread();

            // for 지점관리자 부문 선택 제한
            if (GVar.LoginUser.IsAdmin == false)
            {
                // A non-admin cannot change office. The fill below preselects the user's own
                // office, so their queries stay limited to it.
                this.cmbOffice.IsEnabled = false;
            }

            // for 부문
            FillComboBoxUtil.Fill(this.cmbOffice, OfficesTable.GetFillComboBoxData(false)
                                    , FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);

            // for 창고
            FillComboBoxUtil.Fill(this.cmbStoreHouses, StoreHousesTable.GetFillComboBoxData((int)this.cmbOffice.SelectedValue)
                        , FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            // The customer finder allows multi-select, so GetWhere checks its ResultMutiCode
            // before its single Code. The finder is scoped to the selected office and to sale
            // mode.
            CustomersFindWindow.Params cfParams = new CustomersFindWindow.Params();
            cfParams.IsAllowMultiSelect = true;
            cfParams.Ocode = (int)this.cmbOffice.SelectedValue;
            cfParams.BizMode = BizMode.SALE;
            this.fbCustomers.Parms = cfParams;

            // The project finder is shown and configured only when the add-on is on. With CCode -1
            // and IsAllowAddNew false it is a pure lookup.
            if (this.m_bProjectUseYn)
            {
                ProjectFindWindow.Params pfParams = new ProjectFindWindow.Params();
                pfParams.IsAllowAddNew = false;
                pfParams.CCode = -1;
                this.fbProject.Parms = pfParams;
                this.fbProject.Visibility = System.Windows.Visibility.Visible;
            }

            // The product finder is also multi-select and office-scoped.
            // cmbOffice_SelectionChanged rebuilds both finders' params when the office changes.
            ProductFindWindow.Params pParams = new ProductFindWindow.Params();
            pParams.IsAllowMultiSelect = true;
            pParams.Ocode = (int)this.cmbOffice.SelectedValue;
            this.fbProduct.Parms = pParams;

            // for 상품카테고리
            FillComboBoxUtil.Fill(this.cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true)
                                    , FillComboBoxUtil.TopItemType.ALL, null);

            // for 상품그룹1 ...
            FillComboBoxUtil.Fill(this.cmbProductGroup1, ProductCategoryGroupTable.GetFillComboBoxData(ProductCategoryGroupTable.TableGubunType.PRODUCT_CATEGORY2)
                                    , "상품그룹1", null);

            // for 상품그룹2 ...
            FillComboBoxUtil.Fill(this.cmbProductGroup2, ProductCategoryGroupTable.GetFillComboBoxData(ProductCategoryGroupTable.TableGubunType.PRODUCT_CATEGORY3)
                                    , "상품그룹2", null);

            // The keys 0–7 are the grouping types. They match the case numbers in GetWhere and
            // RefreshSheet and the suffix of each GetTypeSQL_n, so the list order must not change.
            List<KeyValuePair<int, string>> itemList = new List<KeyValuePair<int, string>>();
            itemList.Add(new KeyValuePair<int, string>(0, "상세"));
            itemList.Add(new KeyValuePair<int, string>(1, "상품"));
            itemList.Add(new KeyValuePair<int, string>(2, "매출처"));
            itemList.Add(new KeyValuePair<int, string>(3, "담당"));
            itemList.Add(new KeyValuePair<int, string>(4, "구매처"));
            itemList.Add(new KeyValuePair<int, string>(5, "상품분류"));
            itemList.Add(new KeyValuePair<int, string>(6, "거래그룹"));
            itemList.Add(new KeyValuePair<int, string>(7, "상품중분류"));
            this.cmbType.ItemsSource = itemList;
            // Restores the saved grouping, with 0 (detail) as the default. int.Parse throws if the
            // stored text is not an integer. Because nothing was selected before, this first
            // selection carries no removed item, so cmbType_SelectionChanged returns early and
            // loading does not start a query.
            this.cmbType.SelectedIndex = int.Parse(this.m_cfgForm.GetValue("영업이익현황_집계구분", "0").ToString());

            // Charge type: 0 selects c.charge_code, 1 selects c.charge_code2, and 2 selects
            // sd.charge_code. GetWhere and GetTypeSQL_3 both derive their column from this index.
            List<KeyValuePair<int, string>> itemList1 = new List<KeyValuePair<int, string>>();
            itemList1.Add(new KeyValuePair<int, string>(0, "주담당:"));
            itemList1.Add(new KeyValuePair<int, string>(1, "부담당:"));
            itemList1.Add(new KeyValuePair<int, string>(2, "실적:"));
            this.cmbChType.ItemsSource = itemList1;
            this.cmbChType.SelectedIndex = int.Parse(this.m_cfgForm.GetValue("영업이익현황_담당구분", "0").ToString());

            // Compares against the text "False" that bool.ToString produces. Any other stored
            // text, including an empty one, checks the box. The four blocks below repeat this rule
            // for their own keys.
            if (m_cfgForm.GetValue("chkDisUse", false.ToString()) == false.ToString())
            {
                this.chkDisUse.IsChecked = false;
            }
            else
            {
                this.chkDisUse.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkAddVat", false.ToString()) == false.ToString())
            {
                this.chkAddVat.IsChecked = false;
            }
            else
            {
                this.chkAddVat.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkCashBook", false.ToString()) == false.ToString())
            {
                this.chkCashBook.IsChecked = false;
            }
            else
            {
                this.chkCashBook.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkShareView", false.ToString()) == false.ToString())
            {
                this.chkShareView.IsChecked = false;
            }
            else
            {
                this.chkShareView.IsChecked = true;
            }

            if (m_cfgForm.GetValue("chkProdHidden", false.ToString()) == false.ToString())
            {
                this.chkProdHidden.IsChecked = false;
            }
            else
            {
                this.chkProdHidden.IsChecked = true;
            }

            // bool.Parse throws if the stored text is not a boolean. The expander handlers write
            // this value back on every change.
            this.expander1.IsExpanded = bool.Parse(this.m_cfgForm.GetValue("expander1", false.ToString()));

            // Rate formulas by index. For a sale of 1000 and a cost of 800, they give 20, 25, 125
            // and 80 respectively. The same index chooses the branch in RefreshSheet, CalcPriPCT
            // and CalcAvgrate_Det.
            List<KeyValuePair<int, string>> itemLis2 = new List<KeyValuePair<int, string>>();
            itemLis2.Add(new KeyValuePair<int, string>(0, "(매출가 - 매입가) / 매출가 * 100%"));
            itemLis2.Add(new KeyValuePair<int, string>(1, "(매출가 - 매입가) / 매입가 * 100%"));
            itemLis2.Add(new KeyValuePair<int, string>(2, "매출가 / 매입가 * 100%"));
            itemLis2.Add(new KeyValuePair<int, string>(3, "매입가 / 매출가 * 100%"));
            this.cmbPriPCT.ItemsSource = itemLis2;
            // Taken from the shared option, not from m_cfgForm. cmbPriPCT_SelectionChanged writes
            // changes back to ConfigDB.
            this.cmbPriPCT.SelectedIndex = GVar.ConfigDB.OptProfitFormulaType;

            this.dtpDate.ToDay();

            return true;
        }
        #endregion
        #region InitSpread
        private void InitSpread()
        {
            // Applies the shared grid style with the stored layout and average-type custom
            // summaries.
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.NORMAL, MjDataGrid.CustomSummaryType.AVG, true);

            // The column names must equal the aliases produced by the SQL in RefreshSheet and
            // GetTypeSQL_n. Quantity uses the quantity decimals, the cost columns use the price
            // decimals, and the sale and profit columns use the amount decimals.
            this.dataGrid1.SetColumnTypeNumber("sumqnt", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("ucost", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("cost", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("usale", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("sale", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("prft", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            // Both rate columns are shown as percentages with two decimals.
            this.dataGrid1.SetColumnTypePercent("rate", 2);
            this.dataGrid1.SetColumnTypePercent("buy_dcrate", 2);
            ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.SALE, true);
        }
        #endregion

        //#################################################################################################
        //                                         사용자 정의 함수
        //#################################################################################################

        #region GetWhere
        private string GetWhere()
        {
            // Builds the FROM and WHERE part shared by every GetTypeSQL_n. Each join is wrapped in
            // parentheses, so the number of leading "(" must equal the number of joins. For
            // example, with grouping 3 and product group 1 chosen, two extra "(" are added before
            // the fixed six, and the employee and product_category2 joins each add the matching
            // ")".
            string sResult = string.Empty;
            string sChType = string.Empty;
            // This mapping is duplicated in GetTypeSQL_3. Both copies must agree, because the
            // employee join here and the GROUP BY there use the same column.
            if(this.cmbChType.SelectedIndex == 0)
            {
                sChType = "c.charge_code";
            }
            else if (this.cmbChType.SelectedIndex == 1)
            {
                sChType = "c.charge_code2";
            }
            else
            {
                sChType = "sd.charge_code";
            }

            sResult = string.Empty;
            sResult = " FROM  ";
            // Opens one extra parenthesis only for the grouping types that add their own join
            // further down.
            switch (this.cmbType.SelectedIndex)
            {
                case 3: // 담당
                    sResult += "(";
                    break;
                case 6: // 거래그룹
                    sResult += "(";
                    break;
                case 7: // 상품중분류
                    sResult += "(";
                    break;
            }

            // Opens a parenthesis only when a product group 1 is chosen, matching the optional
            // join at 357. Index 0 is the top item, meaning no filter.
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sResult += "(";
            }

            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sResult += "(";
            }

            // Six opening parentheses: the five fixed inner joins close five of them and the LEFT
            // JOIN at 364 closes the last.
            sResult += " ((((((sale_m as s ";
            sResult += " INNER JOIN sale_d as sd ON s.midx = sd.midx) ";
            sResult += " INNER JOIN product_m as p on sd.pcode = p.code) ";
            // Product detail is matched per office as well as per product, so each sale line picks
            // up the detail row of its own office. The c1 join below depends on it.
            sResult += " INNER JOIN product_d AS d on p.code = d.pcode and s.ocode = d.ocode) ";
            sResult += " INNER JOIN customers as c on s.ccode = c.code) ";
            sResult += " INNER JOIN product_category as pc on pc.code = p.prod_cate_code)  ";
            // Adds the join whose alias the chosen select needs: e for GetTypeSQL_3, g for
            // GetTypeSQL_6 and pc2 for GetTypeSQL_7. Other grouping types need no extra join.
            switch (this.cmbType.SelectedIndex)
            {
                case 3: // 담당
                    sResult += " INNER JOIN employees AS e on " + sChType + " = e.code)  ";
                    break;
                case 6: // 거래그룹
                    sResult += " INNER JOIN customer_category AS g ON c.cust_cate_code = g.code)  ";
                    break;
                case 7: // 상품중분류
                    sResult += " INNER JOIN product_category AS pc2 ON pc.parent_code = pc2.code) ";
                    break;
            }

            // The aliases pg2 and pc3 exist only when their filter is set. The matching conditions
            // further down use them, so a join and its condition must be added together.
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sResult += " INNER JOIN product_category2 AS pg2 ON p.prod_cate_code2 = pg2.code)";
            }

            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sResult += " INNER JOIN product_category3 AS pc3 ON p.prod_cate_code3 = pc3.code)";
            }
            // A LEFT JOIN, so sales whose product detail has no purchase customer still appear.
            // The selects turn the resulting null discount into 0 with IIF.
            sResult += " LEFT JOIN customers as c1 ON d.cust_buy_code_d  = c1.code) ";

            sResult += " WHERE ";
            // Lets every later condition start with AND, whether or not the earlier ones were
            // added.
            sResult += " 1 = 1 ";

            // Inclusive range on the deal date, using the picker's text between # delimiters.
            sResult += " AND s.dealdate BETWEEN #" + this.dtpDate.Text1 + "# AND #" + this.dtpDate.Text2 + "#";
            // Lines with zero quantity are dropped. Negative quantities stay in and reduce the
            // sums.
            sResult += " AND sd.qty <> 0 ";
            // Customer filter priority: a multi-selection wins, then a single customer code, then
            // the office. The office filter applies only when no customer is chosen.
            if (this.fbCustomers.ResultMutiCode == "" || this.fbCustomers.ResultMutiCode == null)
            {
                if (this.fbCustomers.Code != string.Empty
                    && this.fbCustomers.Code != null
                    && this.fbCustomers.Code != "")
                {
                    sResult += " AND s.ccode = " + this.fbCustomers.Code;
                }
                else if (this.cmbOffice.SelectedIndex > 0)
                {
                    // With share view off, sales are filtered by the office that made them. With
                    // it on, they are filtered by the customer's own office.
                    if (this.chkShareView.IsChecked == false)
                    {
                        sResult += " AND s.ocode = " + this.cmbOffice.SelectedValue;
                    }
                    else
                    {
                        sResult += " AND c.ocode = " + this.cmbOffice.SelectedValue;
                    }
                }
            }
            else
            {
                // The multi-selection text is appended right after the column with no operator, so
                // that text has to begin with one.
                sResult += " AND s.ccode " + this.fbCustomers.ResultMutiCode;
            }

            // Filters on the project only when the add-on is on and a project is chosen.
            if( this.m_bProjectUseYn && this.fbProject.Code != "" && this.fbProject.Code != null)
            {
                sResult += " and sd.gcode = " + this.fbProject.Code;
            }

            if (this.fbEmployees.Code != string.Empty)
            {
                // Uses the same charge column as the charge-type combo, so the employee filter and
                // the charge grouping look at the same field.
                sResult += " AND " + sChType + " = " + this.fbEmployees.Code;
            }

            // Product filter priority: a multi-selection, then a single product code above 0. Only
            // when neither is set do the name pattern and the category and group filters apply.
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                {
                    sResult += " AND  sd.pcode = " + this.fbProduct.Code;
                }
                else
                {
                    if (this.fbProduct.Text != string.Empty)
                    {
                        // Single quotes are doubled. No wildcards are added, so a text without
                        // them matches the whole product name exactly.
                        sResult += " AND p.name LIKE '" + (this.fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";
                    }

                    if (this.cmbProductCategory.SelectedIndex > 0)
                    {
                        // Prefix match: a selected value of "01" also matches category codes such
                        // as "0103", so subcategories are included.
                        sResult += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                    }

                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sResult += " AND pg2.code = " + this.cmbProductGroup1.SelectedValue;
                    }

                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sResult += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                    }
                }
            }
            else
            {
                sResult += " AND sd.pcode " + this.fbProduct.ResultMutiCode;
            }

            if (this.cmbStoreHouses.SelectedIndex > 0)
            {
                sResult += " AND sd.scode = " + this.cmbStoreHouses.SelectedValue;
            }

            if (this.chkProdHidden.IsChecked == true)
            {
                // Excludes products whose code1 equals this literal when the check box is ticked.
                sResult += " AND p.code1 <> '000000'";
            }

            return sResult;
        }
        #endregion
        #region GetTypeSQL
        /// <summary>
        /// Detail grouping gives one row per sale line. cname joins the deal date and the customer
        /// alias, so each subtotal covers one customer on one date. sFidName is the per-line sale
        /// expression chosen in RefreshSheet.
        /// </summary>
        private string GetTypeSQL_0(string sFidName)
        {
            string sResult = string.Empty;

            sResult = " concat(s.dealdate,' ', c.comp_alias) as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit,pc.name as pcname, sd.qty as sumqnt";
            sResult += " ,0 as ucost";
            // The cost is reduced by the purchase customer's discount rate, with a null rate
            // treated as 0. For example, cost_amt 1000 with buy_dcrate 10 gives 1000 × (100 − 10)
            // / 100 = 900.
            sResult += " ,sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            // When chkDisUse is ticked, a line with a negative quantity whose remarks match the
            // pattern counts with zero cost, while its sale amount is still included. The same
            // factor appears in every grouping type.
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += " as cost";
            sResult += " , 0 as usale";
            sResult += " ," + sFidName + " as sale";
            // Placeholders: the outer select in RefreshSheet recomputes ucost, usale, prft and
            // rate from cost, sale and sumqnt.
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            sResult += " ,s.remarks ";
            // Deal date and customer code are carried only in this type, because RefreshSheet
            // orders detail rows by a.ccode and a.dealdate.
            sResult += " ,s.dealdate, c.code as ccode ";
            sResult += GetWhere();
            // Closes the derived table that RefreshSheet opens with "( SELECT", and names it a.
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// Product grouping. cname is a constant, so the subtotal step treats all rows as one
        /// group. Rows are split wherever any grouped column differs, including buy_dcrate, so one
        /// product can yield several rows.
        /// </summary>
        private string GetTypeSQL_1(string sFidName)
        {
            string sResult = string.Empty;

            sResult = " '상품별 집계' as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit, pc.name as pcname, sum(sd.qty) as sumqnt";
            sResult += " ,0 as ucost";
            // Sums the discounted cost over all lines of the group. The sale is summed the same
            // way below.
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ,sum(" + sFidName + ") as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            // Remarks are blank in every grouped type. Only the detail type shows the remarks
            // column.
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            sResult += " sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, c1.buy_dcrate, pc.name";
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// Groups by customer and product. cname is the customer code plus alias, so each subtotal
        /// covers one customer's products.
        /// </summary>
        private string GetTypeSQL_2(string sFidName)
        {
            string sResult = string.Empty;

            sResult = " concat(c.code,' ', c.comp_alias) as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit, pc.name as pcname, sum(sd.qty) as sumqnt";
            sResult += " ,0 as ucost";
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ,sum(" + sFidName + ") as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            sResult += " c.code, c.comp_alias, sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, c1.buy_dcrate, pc.name";
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// Groups by the charge person and product. The charge column is selected unaliased ahead
        /// of cname, and e.name comes from the employee join that GetWhere adds only for grouping
        /// 3.
        /// </summary>
        private string GetTypeSQL_3(string sFidName)
        {
            string sResult = string.Empty;
            // Same index-to-column mapping as GetWhere. If the two differ, the GROUP BY and the
            // join would use different columns.
            string sChType = string.Empty;
            if (this.cmbChType.SelectedIndex == 0)
            {
                sChType = "c.charge_code";
            }
            else if (this.cmbChType.SelectedIndex == 1)
            {
                sChType = "c.charge_code2";
            }
            else
            {
                sChType = "sd.charge_code";
            }

            sResult = sChType;
            sResult += " , e.name as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit, pc.name as pcname, sum(sd.qty) as sumqnt";
            sResult += " ,0 as ucost";
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ,sum(" + sFidName + ") as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            sResult += sChType + " , e.name, sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, c1.buy_dcrate, pc.name";
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// Groups by the purchase customer from the product detail. When no purchase customer is
        /// linked, c1 is null and cname shows the placeholder label.
        /// </summary>
        private string GetTypeSQL_4(string sFidName)
        {
            string sResult = string.Empty;

            sResult = "";
            sResult += " d.cust_buy_code_d, IIF(c1.comp_name IS NULL,'(미지정)', c1.comp_name) as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit, pc.name as pcname, sum(sd.qty) as sumqnt";
            sResult += " ,0 as ucost";
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ,sum(" + sFidName + ") as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            // Repeats the whole IIF expression rather than the cname alias, so the grouping uses
            // the same value as the select.
            sResult += " d.cust_buy_code_d, IIF(c1.comp_name IS NULL,'(미지정)', c1.comp_name), sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, c1.buy_dcrate, pc.name";
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// Groups by the product category. pcname is left blank because the category name is
        /// already in cname.
        /// </summary>
        private string GetTypeSQL_5(string sFidName)
        {
            string sResult = string.Empty;

            sResult = " p.prod_cate_code, pc.name as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit, '' as pcname, sum(sd.qty) as sumqnt";
            sResult += " ,0 as ucost";
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ,sum(" + sFidName + ") as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            sResult += " p.prod_cate_code, sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, c1.buy_dcrate, pc.name";
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// Groups by customer category through the g join that GetWhere adds only for grouping 6.
        /// </summary>
        private string GetTypeSQL_6(string sFidName)
        {
            string sResult = string.Empty;

            sResult = " c.cust_cate_code, g.name as cname";
            sResult += " ,sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname";
            sResult += " ,sd.pnorm, p.unit, pc.name as pcname, sum(sd.qty) as sumqnt";
            sResult += " ,0 as ucost";
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ,sum(" + sFidName + ") as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate) as buy_dcrate";
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            sResult += " c.cust_cate_code, g.name, sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, c1.buy_dcrate, pc.name";
            sResult += ") AS a";

            return sResult;
        }
        /// <summary>
        /// One row per mid-level category name. The product columns are empty strings and the
        /// discount rate is 0. The sale expression is used as given, so RefreshSheet passes a
        /// version that is already summed for this type.
        /// </summary>
        private string GetTypeSQL_7(string sFidName)
        {
            string sResult = string.Empty;

            sResult = " pc2.name as cname";
            sResult += " ,'' AS code,'' AS code1, '' as code2, '' as pce_bcode1, '' as pname";
            sResult += " , '' as pnorm, '' as unit, pc2.name AS pcname, sum(sd.qty) AS sumqnt";
            sResult += " ,0 as ucost";
            sResult += " ,sum(sd.cost_amt * ((100 - IIF(c1.buy_dcrate IS NULL, 0, c1.buy_dcrate)) / 100)";
            if (this.chkDisUse.IsChecked == true) sResult += " * IIF(sd.qty < 0 AND s.remarks LIKE '%(폐기%', 0, 1)";
            sResult += ") as cost";
            sResult += " , 0 as usale";
            sResult += " ," + sFidName + " as sale";
            sResult += " ,0 as prft";
            sResult += " ,0 as rate";
            sResult += " ,0 as buy_dcrate";
            sResult += " ,'' as remarks ";
            sResult += GetWhere();
            sResult += " GROUP BY ";
            // Groups only by the pc2 name, which the join GetWhere adds for grouping 7 provides.
            sResult += " pc2.name";
            sResult += ") AS a";

            return sResult;
        }
        #endregion
        #region RefreshSheet
        private void RefreshSheet()
        {
            // Each query starts from a cleared grid and table. It may stop early to offer a cost
            // recalculation, or when the query fails or returns nothing.
            string sSql = string.Empty;
            string sSaleFid = string.Empty;
            string sFinaltDate = string.Empty;
            string sFinaleDate = string.Empty;
            string sFinalType = string.Empty;
            string sTemp = string.Empty;

            // 원가 최종계산일
            sFinaltDate = GVar.ConfigDB.GetValue("이익분석_START", string.Empty, false);

            sFinaleDate = GVar.ConfigDB.GetValue("이익분석_END", string.Empty, false);

            // Turns the stored method code into a label for the prompt below. Codes other than 0
            // and 1 show an empty label.
            sFinalType = GVar.ConfigDB.GetValue("이익분석_TYPE", "-1", false);
            if (sFinalType == "-1")
                sFinalType = "";
            else if (sFinalType == "0")
                sFinalType = "선입선출법";
            else if (sFinalType == "1")
                sFinalType = "이동평균법";
            else
                sFinalType = "";

            // With no stored period, asks whether to recalculate. Yes opens ProfitCalcWindow with
            // the current search range and returns without querying. No continues with the query.
            if (sFinaltDate == "" || sFinaleDate == "")
            {
                sTemp = "";
                sTemp += "※ 원가계산이 되지 않았습니다.\n\n";
                sTemp += "정확한 결과를 위하여 재계산 하시겠습니까?";
                if (MjLib.MsgBox.ShowYesNo(sTemp, "매출이익 계산여부") == MessageBoxResult.Yes)
                {
                    ProfitCalcWindow window = new ProfitCalcWindow();
                    window.Owner = Window.GetWindow(this);
                    window.m_sSdate = this.dtpDate.Text1;
                    window.m_sEdate = this.dtpDate.Text2;
                    window.ShowDialog();
                    return;
                }
            }
            else if (Convert.ToDateTime(sFinaltDate) > Convert.ToDateTime(this.dtpDate.Text1)
                || Convert.ToDateTime(sFinaleDate) < Convert.ToDateTime(this.dtpDate.Text2))
            {
                sTemp = "";
                sTemp += "※최근 진행된 원가 계산은\n\n";
                sTemp += sFinaltDate + " ~ " + sFinaleDate + " 기준일로\n\n";
                sTemp += "[" + sFinalType + "] 방식으로 계산되었습니다.\n\n";
                sTemp += "정확한 결과를 위하여 재계산 하시겠습니까?";
                if (MjLib.MsgBox.ShowYesNo(sTemp, "매출이익 계산여부") == MessageBoxResult.Yes)
                {
                    ProfitCalcWindow window = new ProfitCalcWindow();
                    window.Owner = Window.GetWindow(this);
                    window.m_sSdate = this.dtpDate.Text1;
                    window.m_sEdate = this.dtpDate.Text2;
                    window.ShowDialog();
                    return;
                }
            }

            // Cleared first so that a failed or empty query leaves no stale rows on screen.
            this.dataGrid1.ItemsSource = null;
            this.m_dtTable = null;

            this.Cursor = Cursors.Wait;

            // Sale expression. Without VAT it is tot_amt minus vat, so 11000 with 1000 VAT gives
            // 10000. Grouping 7 gets the summed form because GetTypeSQL_7 does not wrap it in sum.
            if (this.chkAddVat.IsChecked == false)
            {
                if (this.cmbType.SelectedIndex == 7)
                    sSaleFid = "sum(sd.tot_amt) - sum(sd.vat)";
                else
                    sSaleFid = "sd.tot_amt - sd.vat";
            }
            else if (this.cmbType.SelectedIndex == 7)
            {
                sSaleFid = "sum(sd.tot_amt)";
            }
            else
            {
                sSaleFid = "sd.tot_amt";
            }
            sSql = "";
            // The outer select derives the unit values and profit from the inner sums. A zero
            // quantity becomes 1, so a cost of 900 over 3 gives ucost 300, and over 0 gives ucost
            // 900.
            sSql = "SELECT";
            sSql += " a.cname";
            sSql += " ,a.code";
            sSql += " ,a.code1, a.code2, a.pce_bcode1, a.pname";
            sSql += " ,a.pnorm, a.unit, a.pcname, a.sumqnt";
            sSql += " ,a.cost/IIF(a.sumqnt = 0, 1, a.sumqnt) as ucost";
            sSql += " ,a.cost";
            sSql += " ,a.sale/IIF(a.sumqnt = 0, 1, a.sumqnt) as usale";
            sSql += " ,a.sale";
            // Profit is sale minus cost. With cost 800 and sale 1000, prft is 200.
            sSql += " ,(a.sale - a.cost) as prft";
            // Same formulas as cmbPriPCT, with a zero divisor replaced by 1. For a sale of 0 and a
            // cost of 500, formula 0 gives (0 − 500) / 1 × 100 = −50000.
            if (this.cmbPriPCT.SelectedIndex == 0)
                sSql += " ,((a.sale - a.cost) / IIF(a.sale = 0, 1, a.sale)) * 100";
            else if (this.cmbPriPCT.SelectedIndex == 1)
                sSql += " ,((a.sale - a.cost) / IIF(a.cost = 0, 1, a.cost)) * 100";
            else if (this.cmbPriPCT.SelectedIndex == 2)
                sSql += " ,(a.sale / IIF(a.cost = 0, 1, a.cost)) * 100";
            else if (this.cmbPriPCT.SelectedIndex == 3)
                sSql += " ,(a.cost / IIF(a.sale = 0, 1, a.sale)) * 100";
            sSql += " as rate";
            sSql += " ,a.buy_dcrate";
            sSql += " ,a.remarks ";
            sSql += " FROM ";
            sSql += " ( ";
            sSql += " SELECT ";
            // Appends the inner select for the chosen grouping after the "( SELECT" opened above.
            // Only the detail type adds an ORDER BY.
            switch (this.cmbType.SelectedIndex)
            {
                case 0: // 상세
                    sSql += GetTypeSQL_0(sSaleFid);
                    sSql += " order by a.ccode, a.dealdate, a.code";
                    break;
                case 1: // 상품
                    sSql += GetTypeSQL_1(sSaleFid);
                    break;
                case 2: // 매출처
                    sSql += GetTypeSQL_2(sSaleFid);
                    break;
                case 3: // 담당
                    sSql += GetTypeSQL_3(sSaleFid);
                    break;
                case 4: // 구매처
                    sSql += GetTypeSQL_4(sSaleFid);
                    break;
                case 5: // 상품분류
                    sSql += GetTypeSQL_5(sSaleFid);
                    break;
                case 6: // 거래그룹
                    sSql += GetTypeSQL_6(sSaleFid);
                    break;
                case 7: // 상품중분류
                    sSql += GetTypeSQL_7(sSaleFid);
                    break;
            }

            try
            {
                // On failure the cursor is restored and the exception is passed to the common
                // handler. The grid and m_dtTable both stay null.
                this.m_dtTable = GVar.Db.GetDataTable(sSql, true);
            }
            catch (Exception excep)
            {
                this.Cursor = Cursors.Arrow;
                GMod.ExceptionCommon(excep);
                return;
            }

            this.Cursor = Cursors.Arrow;

            // For grouping 7, an empty match is recognised by a single row whose sumqnt is null. A
            // zero-row result falls through, binds an empty table and skips the totals.
            if (this.cmbType.SelectedIndex == 7)
            {
                if (this.m_dtTable.Rows.Count == 1)
                {
                    DataRow dr = this.m_dtTable.Rows[0];
                    if(dr["sumqnt"] is System.DBNull == true)
                    {
                        FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                        return;
                    }
                }
            }
            else
            {
                if (this.m_dtTable.Rows.Count == 0)
                {
                    FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                    return;
                }
            }

            this.dataGrid1.ItemsSource = this.m_dtTable;

            if (this.m_dtTable.Rows.Count > 0)
            {
                this.Cursor = Cursors.Wait;
                // Subtotal rows per cname and a grand total row are added to m_dtTable for
                // quantity, cost, sale and profit. CalcAvgrate_Mast reads the isSubTotal column of
                // every row, so it must run after these calls.
                string[] colname = { "sumqnt", "cost", "sale", "prft" };
                string groupColName = "cname";
                this.dataGrid1.AddSubTotalRowSingleIndicate(this.m_dtTable, groupColName, colname, "[소계]", "cname");
                this.dataGrid1.AddGrandTotalSummaryRow(this.m_dtTable, groupColName, colname, "[합계]", "cname");

                // Subtotal and total rows hold summed sale and cost, but their rate must be
                // recomputed from those sums rather than added up.
                this.CalcAvgrate_Mast();
                this.Cursor = Cursors.Arrow;

                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }
        #endregion
        #region MdiChildCommon_ContentRendered
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // The window closes when the user lacks view rights, even after the load step
            // succeeded.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE) == false)
            {
                this.Close();
                return;
            }

            this.dtpDate.Focus();
        }
        #endregion
        #region fbProduct_AfterFind
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // Runs a query after every finder close, whether or not a product was found.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        #endregion
        #region cmbProductCategory_SelectionChanged
        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
        }
        #endregion 
        #region cmbProductGroup1_SelectionChanged
        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
        }
        #endregion
        #region cmbProductGroup2_SelectionChanged
        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
        }
        #endregion
        #region cmbType_SelectionChanged
        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection made while loading has nothing removed, so that selection
            // neither saves nor queries.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            this.m_cfgForm.SetValue("영업이익현황_집계구분", this.cmbType.SelectedIndex.ToString());

            // Remarks are filled only by the detail type, so the column is shown only for grouping
            // 0.
            if (this.cmbType.SelectedIndex == 0)
                this.col_remarks.Visible = true;
            else
                this.col_remarks.Visible = false;

            // Changing the grouping runs a query at once, unlike the charge type and check boxes,
            // which take effect on the next query.
            RefreshSheet();
        }
        #endregion
        #region cmbChType_SelectionChanged
        private void cmbChType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            // Only persisted. The new charge column is used by the next query.
            this.m_cfgForm.SetValue("영업이익현황_담당구분", this.cmbChType.SelectedIndex.ToString());
        }
        #endregion
        #region chkDisUse_Click
        private void chkDisUse_Click(object sender, RoutedEventArgs e)
        {
            // Each check box writes its state on click. The stored "True"/"False" text is what
            // InitControls compares on the next load.
            m_cfgForm.SetValue("chkDisUse", this.chkDisUse.IsChecked.ToString());
        }
        #endregion
        #region chkAddVat_Click
        private void chkAddVat_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkAddVat", this.chkAddVat.IsChecked.ToString());
        }
        #endregion
        #region chkCashBook_Click
        private void chkCashBook_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkCashBook", this.chkCashBook.IsChecked.ToString());
        }
        #endregion
        #region chkShareView_Click
        private void chkShareView_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkShareView", this.chkShareView.IsChecked.ToString());
        }
        #endregion
        #region chkProdHidden_Click
        private void chkProdHidden_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("chkProdHidden", this.chkProdHidden.IsChecked.ToString());
        }
        #endregion
        #region fbCustomers_AfterFind
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // Any customer finder result triggers a query.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        #endregion
        #region fbProject_AfterFind
        private void fbProject_AfterFind(object sender, bool succ)
        {
            // Any project finder result triggers a query.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        #endregion
        #region cmbOffice_SelectionChanged
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // Clears the grid first. The finder params are then rebuilt so that customer and
            // product searches use the new office.
            this.dataGrid1.ItemsSource = null;

            // The cast throws if the combo has no selected value.
            int ocode = (int)this.cmbOffice.SelectedValue;
            CustomersFindWindow.Params cfParams = new CustomersFindWindow.Params();
            cfParams.IsAllowMultiSelect = true;
            cfParams.Ocode = ocode;
            cfParams.BizMode = BizMode.SALE;
            this.fbCustomers.Parms = cfParams;

            ProductFindWindow.Params pParams = new ProductFindWindow.Params();
            pParams.IsAllowMultiSelect = true;
            pParams.Ocode = ocode;
            this.fbProduct.Parms = pParams;

            // The store-house list is refilled only for a specific office. For a value of 0 or
            // less, the previous list stays.
            if (ocode > 0)
            {
                FillComboBoxUtil.Fill(this.cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(ocode)
                            , FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);
            } 
            // Changing the office queries immediately with the new filters.
            this.RefreshSheet();
        }
        #endregion 
        #region cmbStoreHouses_SelectionChanged
        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // Only clears the grid. The store house is applied on the next query.
            this.dataGrid1.ItemsSource = null;
        }
        #endregion
        #region btnProduct_Click
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // Category picker in search mode. On OK, the category combo is selected by the
            // returned code, which GetWhere then uses as a prefix.
            ProductCategoryPopUpWindow w = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            w.Owner = this.Owner;
            bool? bResult = w.ShowDialog();
            if (bResult == true)
            {
                this.cmbProductCategory.SelectedValue = w.Code2_Sub_Result;
            }
        }
        #endregion
        #region cmbPriPCT_SelectionChanged
        private void cmbPriPCT_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // The shared option is written only when it differs, and the in-memory value changes
            // only if ConfigDB.SetValue reports success.
            if (this.cmbPriPCT.SelectedIndex != GVar.ConfigDB.OptProfitFormulaType)
            {
                if (GVar.ConfigDB.SetValue("이익률계산방식", this.cmbPriPCT.SelectedIndex.ToString()))
                {
                    GVar.ConfigDB.OptProfitFormulaType = this.cmbPriPCT.SelectedIndex;
                }
            }

            // Recomputes the rates on the rows already loaded, with no new query.
            this.CalcPriPCT();
        }
        #endregion
        #region CalcPriPCT
        private void CalcPriPCT()
        {
            // Does nothing before a successful query or when the table is empty.
            if (this.m_dtTable != null && this.m_dtTable.Rows.Count > 0)
            {
                Double dSales;
                Double dCost;
                Double dResult = 0;
                MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
                dlg.Show(this.Owner, "이익률 계산중...", this.m_dtTable.Rows.Count);
                for (int n = 0; n < this.m_dtTable.Rows.Count; n++)
                {
                    DataRow dr = m_dtTable.Rows[n];

                    // Rows whose code is DBNull are skipped here. The subtotal and total rows get
                    // their rate from CalcAvgrate_Mast afterwards.
                    if (dr["code"] != System.DBNull.Value)
                    {
                        // The casts assume the sale and cost columns hold Double. Any other column
                        // type throws here.
                        dSales = (Double)dr["sale"];
                        dCost = (Double)dr["cost"];
                        if (this.cmbPriPCT.SelectedIndex == 0)
                        {
                            // A zero divisor is replaced by 1, and the replacement also enters the
                            // numerator. For a sale of 0 and a cost of 500, the result is (1 −
                            // 500) / 1 × 100 = −49900.
                            if (dSales == 0d)
                            {
                                dSales = 1;
                            }
                            dResult = ((dSales - dCost) / dSales) * 100;
                            dr["rate"] = dResult;
                        }
                        else if (this.cmbPriPCT.SelectedIndex == 1)
                        {
                            if (dCost == 0d)
                            {
                                dCost = 1;
                            }
                            dResult = ((dSales - dCost) / dCost) * 100;
                            dr["rate"] = dResult;
                        }
                        else if (this.cmbPriPCT.SelectedIndex == 2)
                        {
                            if (dCost == 0d)
                            {
                                dCost = 1;
                            }
                            dResult = (dSales / dCost) * 100;
                            dr["rate"] = dResult;
                        }
                        else if (this.cmbPriPCT.SelectedIndex == 3)
                        {
                            if (dSales == 0d)
                            {
                                dSales = 1;
                            }
                            dResult = (dCost / dSales) * 100;
                            dr["rate"] = dResult;
                        }
                        // Accepts the edit at once, so the table holds no pending changes after
                        // each row.
                        this.m_dtTable.AcceptChanges();
                    }

                    // Advances the progress dialog for every row, including the rows that were
                    // skipped.
                    dlg.Increase();
                }
                dlg.Close();

                this.Cursor = Cursors.Wait;
                // Recomputes the total rows with the new formula after the per-row rates.
                CalcAvgrate_Mast();
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
        /// <summary>
        /// Visits every row and recalculates the rate only on rows with isSubTotal 1 or 2, using
        /// their summed sale and cost. int.Parse throws if a row has no such value. The progress
        /// dialog counts every row.
        /// </summary>
        private void CalcAvgrate_Mast()
        {
            MjWpfForms.ProgressDialog dlg = new MjWpfForms.ProgressDialog();
            dlg.Show(this.Owner, "이익률 평균 계산중...", this.m_dtTable.Rows.Count);

            for (int n = 0; n < this.m_dtTable.Rows.Count; n++)
            {
                switch (int.Parse(this.m_dtTable.Rows[n]["isSubTotal"].ToString()))
                {
                    case 1://중소계
                        CalcAvgrate_Det(this.m_dtTable.Rows[n]);
                        break;
                    case 2: //대소계
                        CalcAvgrate_Det(this.m_dtTable.Rows[n]);
                        break;
                }
                dlg.Increase();
            }
            dlg.Close();
        }
        /// <summary>
        /// Computes the rate for one total row. Unlike the per-row calculation, a zero divisor
        /// leaves the rate DBNull, so it shows blank. For a subtotal with sale 3000 and cost 2400,
        /// formula 1 gives 600 / 2400 × 100 = 25.
        /// </summary>
        private void CalcAvgrate_Det(DataRow _nRow)
        {
            Double dSales;
            Double dCost;
            Double dResult = 0;

            // The same Double cast as in CalcPriPCT. The summed columns must keep that type in the
            // total rows.
            dSales = (Double)_nRow["sale"];
            dCost = (Double)_nRow["cost"];

            if (this.cmbPriPCT.SelectedIndex == 0)
            {
                if (dSales == 0d)
                {
                    _nRow["rate"] = DBNull.Value;
                }
                else
                {
                    dResult = ((dSales - dCost) / dSales) * 100;
                    _nRow["rate"] = dResult;
                }
            }
            else if (this.cmbPriPCT.SelectedIndex == 1)
            {
                if (dCost == 0d)
                {
                    _nRow["rate"] = DBNull.Value;
                }
                else
                {
                    dResult = ((dSales - dCost) / dCost) * 100;
                    _nRow["rate"] = dResult;
                }
            }
            else if (this.cmbPriPCT.SelectedIndex == 2)
            {
                if (dCost == 0d)
                {
                    _nRow["rate"] = DBNull.Value;
                }
                else
                {
                    dResult = (dSales / dCost) * 100;
                    _nRow["rate"] = dResult;
                }
            }
            else if (this.cmbPriPCT.SelectedIndex == 3)
            {
                if (dSales == 0d)
                {
                    _nRow["rate"] = DBNull.Value;
                }
                else
                {
                    dResult = (dCost / dSales) * 100;
                    _nRow["rate"] = dResult;
                }
            }
            // Accepts the change so the total row keeps no pending edit.
            _nRow.AcceptChanges();
        }
        #region expander_Collaps_Expanded
        /// <summary>
        /// Both expander handlers store the current state, which InitControls restores through
        /// bool.Parse.
        /// </summary>
        private void expander1_Collapsed(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("expander1", this.expander1.IsExpanded.ToString());
        }

        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("expander1", this.expander1.IsExpanded.ToString());
        }
        #endregion
    }
    #endregion
}
