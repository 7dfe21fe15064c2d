/*
 * Builds a report that lists buy and sale detail lines in a date range, each paired with the
 * remaining (not yet shipped) order quantity for the same customer, product and side. The
 * constructor loads the per-user form and grid settings, Loaded fills the filter combos through
 * InitControls, and ContentRendered checks view permission. The query button, F5, the search box
 * and several combo changes all end in RefreshSheet, which builds one SQL string from the current
 * filters and binds the resulting table to the grid. Combo selections are saved into m_cfgForm and
 * read back on the next load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjWpfForms;
using MjWpfControls;

using MjLib;

namespace J3Main
{
    /// <summary>
    /// 출고수주잔량현황 컨트롤입니다.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class SaleOrderRemainingReportUC : MdiChildCommon
    {
        /// <summary>
        /// Last query result, bound as the grid's ItemsSource; replaced only when a query succeeds.
        /// </summary>
        private System.Data.DataTable m_dtTable;

        /// <summary>
        /// Per-user form settings keyed by the class name; the combo handlers write selections here
        /// and InitControls reads them back.
        /// </summary>
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings; they depend on m_cfgForm's ID, so the form config must be loaded
        /// first.
        /// </summary>
        private IConfigManager m_cfgGrid;

        public SaleOrderRemainingReportUC()
        {
            InitializeComponent();

            // 로그인 화면의 설정, 기본 설정의 순서를 따른다
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
        }

        #region 상단 버튼 및 기본 이벤트 구현

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before any combo is filled or any
            // query runs.
            if (this.InitControls() == false) { this.Close(); return; }
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves the form settings, then the grid layout, so column changes made in this
            // session persist.
            this.ClosingCommon(this.m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5, F7 and F8 with no modifier keys act as the query, print and Excel buttons; with
            // a modifier they do nothing, and F6 is swallowed with no action.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

                    Modules.ControlsUtil.PerformClick(this.btnQuery);
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

                    Modules.ControlsUtil.PerformClick(this.btnPrint);
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

                    Modules.ControlsUtil.PerformClick(this.btnExcel);
                    break;

                case Key.F6:
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {

            // 헤더 정보
            MjDataGridPrintContent header = new MjDataGridPrintContent();

            header.Header.Title = this.Title;
            header.Header.LeftText = GVar.LoginUser.OfficeName;

            string msg = string.Empty;
            // The closing parenthesis is added in both branches. With a product category chosen
            // the text ends ", 상품분류: <category text> )". Index 0 is the "all" item, so it adds
            // nothing.
            msg = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
            if (this.cmbProductCategory.SelectedIndex > 0)
                msg = msg + ", 상품분류: " + this.cmbProductCategory.Text + " )";
            else
                msg += " )";

            // The search period and category go in the centre of the printed header, and the
            // office name on the left.
            header.Header.CenterText = msg;

            // 용지 방향 - 가로로 출력한다.
            // @ 가로 출력
            header.IsLandscape = true;

            // 프린트
            this.dataGrid1.PrintDialog(header, false); 
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Clears the grid first. If the query then fails, RefreshSheet returns before
            // rebinding, so no stale rows stay visible.
            if (this.dataGrid1.ItemsSource != null) this.dataGrid1.ItemsSource = null;
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region 컨트롤 이벤트 구현

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            Modules.ControlsUtil.PerformClick(this.btnQuery);
        }

        #endregion

        #region 사용자 함수 구현

        /// <summary>
        /// Returns false only when the shared load step fails; the Loaded handler then closes the
        /// window.
        /// </summary>
        private bool InitControls()
        {
            if (LoadedCommon(this.m_cfgForm) == false) return false;

            // 컨트롤 초기화
            Modules.FillComboBoxUtil.Fill(this.cmbProductCategory, DbObject.ProductCategoryTable.GetFillComboBoxData(true,-1), Modules.FillComboBoxUtil.TopItemType.ALL);


            // Each group and customer category combo is filled with a label and reselects the
            // value saved under its key, or "-1" when nothing is saved.
            Modules.FillComboBoxUtil.Fill(this.cmbProductGroup1, DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1", this.m_cfgForm.GetValue("출고분주문잔량현황_상품그룹1","-1"));
            Modules.FillComboBoxUtil.Fill(this.cmbProductGroup2, DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2", this.m_cfgForm.GetValue("출고분주문잔량현황_상품그룹2", "-1"));

            Modules.FillComboBoxUtil.Fill(this.cmbCustomerCategory, DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", this.m_cfgForm.GetValue("출고분주문잔량현황_분류1", "-1"));
            Modules.FillComboBoxUtil.Fill(this.cmbCustomerCategory2, DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", this.m_cfgForm.GetValue("출고분주문잔량현황_분류2", "-1"));
            Modules.FillComboBoxUtil.Fill(this.cmbCustomerCategory3, DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", this.m_cfgForm.GetValue("출고분주문잔량현황_분류3", "-1"));
            
            this.InitSpread();

            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
            items.Add(new KeyValuePair<int, string>(0, "코드순"));
            items.Add(new KeyValuePair<int, string>(1, "이름순"));
            this.cmbOrderBY.ItemsSource = items;
            // The saved sort choice is parsed as an int index, so the stored value must be "0" or
            // "1", as cmbOrderBY_SelectionChanged writes it.
            this.cmbOrderBY.SelectedIndex = int.Parse(this.m_cfgForm.GetValue("출고분주문잔량현황_정렬구분", "0"));

            // 거래처 검색 (검색 클래스)

            // 팝업용 매개변수 클래스 구성 및 초기화
            CustomersFindWindow.Params param = new CustomersFindWindow.Params("");
            param.Ocode = GVar.LoginUser.OfficeCode;

            // Multi-select lets the customer finder fill ResultMutiCode, which RefreshSheet uses
            // in place of the single Code.
            param.IsAllowMultiSelect = true;

            this.fbCustomersBuy.Parms = param;

            // Sets the date range to the current month before the first query.
            dtpDate.ThisMonth();

            return true;
        }

        private void InitSpread()
        {
            // Applies the saved grid layout in view-only style before the number columns and
            // totals are set up.
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.VIEW);

            // @ 수량
            this.dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            // qty uses the quantity decimal setting; residual_qty uses the price decimal setting,
            // both for the cell format and for its footer total below.
            this.dataGrid1.SetColumnTypeNumber("residual_qty", GVar.ConfigDB.OptPriceDecNum);

            // @ 합계 추가
            this.dataGrid1.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid1.AddTotalSummary("residual_qty", GVar.ConfigDB.OptPriceDecNum);
        }

        /// <summary>
        /// 검색조건에 맞게 시트를 갱신한다.
        /// </summary>
        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            string sql = string.Empty;
            string sqlQuery = string.Empty;
            string tables = string.Empty;

            string custCode;
            string chargeCode;
            try
            {
                // Turns the codes into plain integer text, for example " 0042 " becomes "42". A
                // non-integer code raises FormatException, which is reported, and the query is
                // abandoned.
                custCode = ToSqlNumber(this.fbCustomersBuy.Code);
                chargeCode = ToSqlNumber(this.fbEmployees_cust.Code);
            }
            catch (FormatException ex)
            {
                GMod.ExceptionCommon(ex, true);
                return;
            }

            // Adds one opening parenthesis for each optional join. Each optional INNER JOIN below
            // closes with ")", so the counts match. For example, with customer category 1 and
            // product group 1 chosen, "((" is put before "(((buy_m" to pair with three base joins
            // and two optional ones.
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                tables += "(";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                tables += "(";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                tables += "(";
            }
            if (this.cmbProductCategory.SelectedIndex > 0)
            {
                tables += "(";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                tables += "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                tables += "(";
            }

            // Access-style #...# date literals; this WHERE text is shared by both the buy and the
            // sale branch of the union.
            sqlQuery += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
              dtpDate.Text1, dtpDate.Text2);

            if (this.cmbProductCategory.SelectedIndex > 0)
                sqlQuery = sqlQuery + " AND pc1.code2 LIKE '" + Convert.ToString(this.cmbProductCategory.SelectedValue).Replace("'", "''") + "%'";

            if (this.cmbProductGroup1.SelectedIndex > 0)
                sqlQuery += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
            if (this.cmbProductGroup2.SelectedIndex > 0)
                sqlQuery += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;


            // 검색 조건에 입력한 코드가 있을때
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {  
                if (!this.fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                {
                        sqlQuery += string.Format(" AND c.code = {0}", custCode);
                }               
            }
            else
            {
                sqlQuery += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }
            // 코드 조건이 없을 때
            if (this.fbCustomersBuy.Code == string.Empty )
            {
                if(  fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null )
                { 
                    sqlQuery += " AND c.ocode = " + GVar.LoginUser.OfficeCode;
                    
                    // 거래처 분류가 '전체'가 없을때 조건 추가
                    if (this.cmbCustomerCategory.SelectedIndex > 0)
                    {
                        sqlQuery += " AND c.cust_cate_code = " + this.cmbCustomerCategory.SelectedValue;
                    }
                    // 거래처 분류2 가 '전체'가 없을때 조건 추가
                    if (this.cmbCustomerCategory2.SelectedIndex > 0)
                    {
                        sqlQuery += " AND c.cust_cate2_code = " + this.cmbCustomerCategory2.SelectedValue;
                    }
                    // 거래처 분류3이 '전체'가 없을때 조건 추가
                    if (this.cmbCustomerCategory3.SelectedIndex > 0)
                    {
                        sqlQuery += " AND c.cust_cate3_code = " + this.cmbCustomerCategory3.SelectedValue;
                    }

                    sqlQuery += " AND c.hidden = 0";
                }
               
            }

            // The employee filter applies in every case, using the normalised charge code.
            if (this.fbEmployees_cust.Code != string.Empty)
            {
                sqlQuery = sqlQuery + " AND c.charge_code = " + chargeCode;
            }
                       
            // The outer query takes every detail column from a and adds residual_qty from the
            // order subquery b.
            sql = " SELECT a.*, b.residual_qty";
            sql += " FROM (";

            // 매입 매출 구매, 판매주문
            sql += " SELECT '매입' as cate, m.ccode, c.comp_name, c.comp_alias, m.dealdate, m.midx, d.pcode, d.pname, d.pnorm, d.qty";
            // Base joins for the buy side. Each of the three joins closes one of the three "("
            // written before buy_m.
            sql += " FROM " + tables +"(((buy_m as m";
            sql += " INNER JOIN buy_d as d on (m.midx = d.midx))";
            sql += " INNER JOIN customers as c on (m.ccode = c.code))";
            sql += " INNER JOIN product_m as p on (d.pcode = p.code))";
           
            // 거래처 분류 width 의 SQL문
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                // Each optional join is added only when its combo filter is active, because the
                // WHERE clause refers to its alias (cc1..cc3, pc1..pc3).
                sql += " INNER JOIN customer_category as cc1 on (c.cust_cate_code = cc1.code))";
            }

            // 거래처 분류2
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category as cc2 on (c.cust_cate2_code = cc2.code))";
            }

            // 거래처 분류3
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category as cc3 on (c.cust_cate3_code = cc3.code))";
            }

            //상품분류
            if (this.cmbProductCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }

            //상품그룹1
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }

            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            
            // where 절 입력한것 sqlQeruy 를 추가합니다.

            sql += sqlQuery;

            sql += " UNION ALL";
            // The sale branch mirrors the buy branch; the cate literal tells the two sides apart
            // and is later used to match each side to its own order table.
            sql += " SELECT '매출' as cate, m.ccode, c.comp_name, c.comp_alias, m.dealdate, m.midx, d.pcode, d.pname, d.pnorm, d.qty";
            sql += " FROM " + tables + "(((sale_m as m";
            sql += " INNER JOIN sale_d as d on (m.midx = d.midx))";
            sql += " INNER JOIN customers as c on (m.ccode = c.code))";
            sql += " INNER JOIN product_m as p on (d.pcode = p.code))";


            // 거래처 분류 width 의 SQL문
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category as cc1 on (c.cust_cate_code = cc1.code))";
            }

            // 거래처 분류2
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category as cc2 on (c.cust_cate2_code = cc2.code))";
            }

            // 거래처 분류3
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category as cc3 on (c.cust_cate3_code = cc3.code))";
            }

           
            // 상품분류
            if (this.cmbProductCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }

            //상품그룹1
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }

            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }

            // where 절 입력한것 sqlQeruy 를 추가합니다.

            sql += sqlQuery;

            // This inner ORDER BY belongs to derived table a; the order shown on screen comes from
            // the final ORDER BY.
            sql += " ORDER BY comp_name, comp_alias, ccode, dealdate, midx) as a";


            // Left join, so detail lines with no matching order row keep residual_qty as null.
            sql += " LEFT JOIN (";

            // Remaining quantity is the ordered qty minus the shipped out_tot_qty, summed per
            // customer and product. The date and category filters are not applied here.
            sql += " SELECT '매입' as cate, m.ccode, d.pcode, SUM(d.qty - d.out_tot_qty) as residual_qty";
            sql += " FROM buy_ord_m as m";
            sql += " INNER JOIN buy_ord_d as d on (m.midx = d.midx)";
            // Exactly one condition follows WHERE: the single customer code, the multi-code list,
            // or the login office when neither is given.
            sql += " WHERE ";

            // 거래처 코드 조건이 맞을 때
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (!this.fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                {
                    sql += string.Format(" m.ccode = {0}", custCode);
                }
            }
            else
            {
                sql += string.Format(" m.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }
            // 거래처 코드가 없을때
            if (this.fbCustomersBuy.Code == string.Empty )
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sql += " m.ocode = " + GVar.LoginUser.OfficeCode;
                }
            }
            // Grouping matches the join key (ccode, pcode); cate is a constant per branch, so each
            // side gives one row per pair.
            sql += " GROUP BY m.ccode, d.pcode";

            sql += " UNION ALL";

            sql += " SELECT '매출' as cate, m.ccode, d.pcode, SUM(d.qty - d.out_tot_qty) as residual_qty";
            sql += " FROM sale_ord_m as m";
            sql += " INNER JOIN sale_ord_d as d on (m.midx = d.midx)";
            sql += " WHERE ";

            // 거래처 코드 조건이 맞을 때
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (!this.fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                {
                    sql += string.Format(" m.ccode = {0}", custCode);
                }
            }
            else
            {
                sql += string.Format(" m.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }

            // 거래처 코드가 없을때
            if (this.fbCustomersBuy.Code == string.Empty )
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sql += " m.ocode = " + GVar.LoginUser.OfficeCode;
                }
            }

            sql += " GROUP BY m.ccode, d.pcode";
            sql += " ORDER BY ccode, pcode";
            // Joins on customer, product and side together, so buy lines get buy-order remainders
            // and sale lines get sale-order remainders.
            sql += " ) as b on (a.ccode = b.ccode AND a.pcode = b.pcode AND a.cate = b.cate)";

            // Index 0 sorts by customer code first, index 1 by customer name first; both then sort
            // by side, product and date.
            if (this.cmbOrderBY.SelectedIndex == 0)
                sql += " ORDER BY a.ccode, a.comp_name, a.cate, a.pcode, a.dealdate";
            else
                sql += " ORDER BY a.comp_name, a.ccode, a.cate, a.pcode, a.dealdate";

            try
            {
                // On failure the error is shown and the method returns. m_dtTable and the grid
                // keep whatever they held before this call.
                m_dtTable = GVar.Db.GetDataTable(sql);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);
                return;
            }

            this.dataGrid1.ItemsSource = m_dtTable;

            // Puts the mouse cursor back to the normal arrow once the table is bound.
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // Shows a float message for an empty result or for a successful query.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }
            else
            {
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }

            this.dataGrid1.Focus();
        }

        /// <summary>
        /// 코드 값을 SQL 숫자 리터럴로 변환한다.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            // Null or empty input is returned unchanged, so callers can still test for an empty
            // code.
            if (string.IsNullOrEmpty(value)) return value;

            long number;
            // Accepts an optionally signed integer in the invariant culture. For example "12a"
            // fails and throws; "-7" returns "-7".
            if (!long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw new FormatException();

            return number.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes with no removed item, such as the first selection made while the combo is
            // filled, do not trigger a query.
            if (e.RemovedItems.Count == 0)
                return;

            this.RefreshSheet();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            this.RefreshSheet();
        }

        private void MdiChildCommon_ContentRendered(object sender, System.EventArgs e)
        {
            //Loaded 상태일 때 권한 체크
            if (GVar.Auth.CheckAuth(this.GetType().Name, DbObject.AuthorityType.VIEW_OR_USE, false, true, true) == false)
            {
                this.Close();
                return;
            }

            this.dtpDate.Focus();
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow popUp = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            popUp.Owner = this.Owner;
            // Opens the product category search popup as a modal dialog.
            bool? dialog = popUp.ShowDialog();

            // Only a confirmed dialog applies the choice. Setting SelectedValue can raise
            // cmbProductCategory_SelectionChanged, which also calls RefreshSheet.
            if (dialog == true && dialog != null)
            {

                this.cmbProductCategory.SelectedValue = popUp.Code2_Sub_Result;
                RefreshSheet();
            }
            
        }

        private void fbEmployees_cust_AfterFind(object sender, bool succ)
        {
 
        }

        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            // Saves the new group selection for the next load without running a query. A null
            // selection writes back the value already stored.
            if (this.cmbProductGroup1.SelectedValue != null)
                this.m_cfgForm.SetValue("출고분주문잔량현황_상품그룹1", this.cmbProductGroup1.SelectedValue.ToString());
            else
                this.m_cfgForm.SetValue("출고분주문잔량현황_상품그룹1", this.m_cfgForm.GetValue("출고분주문잔량현황_상품그룹1", "-1"));

        }

        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            if (this.cmbProductGroup2.SelectedValue != null)
                this.m_cfgForm.SetValue("출고분주문잔량현황_상품그룹2", this.cmbProductGroup2.SelectedValue.ToString());
            else
                this.m_cfgForm.SetValue("출고분주문잔량현황_상품그룹2", this.m_cfgForm.GetValue("출고분주문잔량현황_상품그룹2", "-1"));

        }
        private void fbProduct_AfterFind(object sender, bool succ)
        {

        }

        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {

        }

        private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // Saves the sort index as text, matching the int.Parse in InitControls, and then runs
            // the query again.
            this.m_cfgForm.SetValue("출고분주문잔량현황_정렬구분", this.cmbOrderBY.SelectedIndex.ToString());

            this.RefreshSheet();
        }

        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            // Customer category combos only save their selection; the new filter takes effect on
            // the next query.
            if (this.cmbCustomerCategory.SelectedValue != null)
                this.m_cfgForm.SetValue("출고분주문잔량현황_분류1", this.cmbCustomerCategory.SelectedValue.ToString());
            else
                this.m_cfgForm.SetValue("출고분주문잔량현황_분류1", this.m_cfgForm.GetValue("출고분주문잔량현황_분류1", "-1"));
        }


        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            if (this.cmbCustomerCategory2.SelectedValue != null)
                this.m_cfgForm.SetValue("출고분주문잔량현황_분류2", this.cmbCustomerCategory2.SelectedValue.ToString());
            else
                this.m_cfgForm.SetValue("출고분주문잔량현황_분류2", this.m_cfgForm.GetValue("출고분주문잔량현황_분류2", "-1"));
        }

        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            if (this.cmbCustomerCategory3.SelectedValue != null)
                this.m_cfgForm.SetValue("출고분주문잔량현황_분류3", this.cmbCustomerCategory3.SelectedValue.ToString());
            else
                this.m_cfgForm.SetValue("출고분주문잔량현황_분류3", this.m_cfgForm.GetValue("출고분주문잔량현황_분류3", "-1"));
        } 
    }
}
