/*
 * Lists customers on the sales side that had no sale matching the chosen period and product,
 * warehouse and sales-staff filters. On load, InitControls fills the filter combos, restoring some
 * selections from m_cfgForm, and prepares the grid. The query button, F5 or the search box calls
 * RefreshSheet, which builds one SQL string, loads it into m_dtTable and binds it to dataGrid1.
 * Changing a filter clears the grid so old results are not shown under new conditions. The
 * category and product-group combos also write their selection back to m_cfgForm, which is saved
 * on closing and read again on the next open.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.UserControls;
using MjLib;
using MjWpfForms;
using MjWpfControls;
using System.Data;
using System.Collections.Generic;

#endregion

namespace 
 
J3Main {
    /// <summary>
    ///     NonDealCustomerReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class NonDealCustomerReportUC : MdiChildCommon {
        // DB 테이블
        private DataTable m_dtTable;

        /// <summary>
        /// Customer-finder parameters. InitControls replaces them, and cmbOffice_SelectionChanged
        /// updates Ocode; each time they are reassigned to fbCustomersBuy.Parms.
        /// </summary>
        private CustomersFindWindow.Params m_CustParams = new CustomersFindWindow.Params("");

        // 종료 시 Config 값 저장용
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        #region 생성자

        public NonDealCustomerReportUC() {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            // The grid config is looked up by the form config's ID, so m_cfgForm must be obtained
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #endregion

        #region 버튼

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e) {
            // If InitControls fails (LoadedCommon returned false), the window closes before any
            // query can run.
            if (!InitControls()) {
                Close();
                return;
            }
        }

        private void MdiChildCommon_Closing(object sender,
        DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e) {
            // Saves the form config, including the combo selections stored by the SelectionChanged
            // handlers, and then the grid layout.
            ClosingCommon(m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// F5, F7 and F8 work only with no modifier key and go through PerformClick, so they run
        /// the same handlers as the buttons; F6 is matched but does nothing.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnQuery);
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnPrint);
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnExcel);
                    }
                    break;
                case Key.F6:
                    break;
            }
        }

        // 인쇄
        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = this.Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            // The print header shows the search period from dtpDate's two selected dates in short
            // date format.
            content.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " +
                                        this.dtpDate.SelectedDate2.ToShortDateString() + ")";
            content.IsLandscape = true;

            dataGrid1.PrintDialog(content);
        }

        // 엑셀로내보내기
        private void btnExcel_Click(object sender, RoutedEventArgs e) {
            GMod.ExportToExcel(dataGrid1);
        }

        // 조회
        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            RefreshSheet();
        }

        // 닫기
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Searching from the search box runs the same path as the query button.
        /// </summary>
        private void searchManageBox_Query(object sender, EventArgs e) {
            ControlsUtil.PerformClick(btnQuery);
        }

        #endregion

        #region 함수

        // 화면 컨트롤 초기화

        private bool InitControls() {
            // Common load step driven by the form config; a false result makes the Loaded handler
            // close the window.
            if (!LoadedCommon(m_cfgForm)) {
                return false;
            }

            // 상품분류
            FillComboBoxUtil.Fill(cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true, -1),
                FillComboBoxUtil.TopItemType.ALL);


            // 상품그룹
            FillComboBoxUtil.Fill(cmbProductGroup1, ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1",
                            m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹1", "-1"));
            // Each product-group combo gets a caption and its last saved selection from m_cfgForm;
            // "-1" is used when nothing was stored.
            FillComboBoxUtil.Fill(cmbProductGroup2, ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2",
                            m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹2", "-1"));

            // 거래처분류1,2,3
            FillComboBoxUtil.Fill(cmbCustomerCategory, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1",
                m_cfgForm.GetValue("무거래(매출)거래처현황_분류변경", "-1"));

            // The three customer-category combos restore their saved selections the same way, each
            // under its own config key.
            FillComboBoxUtil.Fill(cmbCustomerCategory2, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2",
                m_cfgForm.GetValue("무거래(매출)거래처현황_분류변경2", "-1"));

            FillComboBoxUtil.Fill(cmbCustomerCategory3, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3",
                m_cfgForm.GetValue("무거래(매출)거래처현황_분류변경3", "-1"));

            // 사업장
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false),
                FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            // The office combo starts on the login user's office; users who are not admins cannot
            // change it.
            if (!GVar.LoginUser.IsAdmin) { //부관리자는 타사업장 이동불가
                this.cmbOffice.IsEnabled = false;
            }

            // 창고
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode),
                FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            // 담당,실적
            List<KeyValuePair<int, string>> CT = new List<KeyValuePair<int, string>>();
            // Index 0 (담당) filters on the customer's own charge employee, and index 1 (실적) filters
            // on the employee recorded on the sale lines; RefreshSheet branches on this index.
            CT.Add(new KeyValuePair<int, string>(0, "담당:"));
            CT.Add(new KeyValuePair<int, string>(1, "실적:"));
            CmbUserType.ItemsSource = CT;
            CmbUserType.SelectedIndex = 0;

            // 기간
            dtpDate.ThisMonth();

            m_CustParams = new CustomersFindWindow.Params(""); 
            // Reads the office code after cmbOffice has been filled, so the customer finder starts
            // limited to that office.
            m_CustParams.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
            m_CustParams.BizMode = BizMode.SALE;
            m_CustParams.IsAllowMultiSelect = true;
            fbCustomersBuy.Parms = m_CustParams;

            InitSpread();

            return true;
        }

        // 초기화
        private void InitSpread() {
            dataGrid1.SetMjStyle(m_cfgGrid, this);
            // cur_bal (alias of c.cur_recvbl) and limit_amt are shown as numbers with the
            // configured price decimal places.
            dataGrid1.SetColumnTypeNumber("cur_bal", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("limit_amt", GVar.ConfigDB.OptPriceDecNum, false, false, true);
        }

        // 화면 갱신
        private void RefreshSheet(bool isSkipMsgBox = false) {
            // Filters on customers go in the outer WHERE and narrow the list. Filters on sales go
            // inside the subquery and widen it: fewer sales count as deals, so more customers have
            // none. The isSkipMsgBox parameter is not read.
            string sql = string.Empty;

            #region SQL 문

            sql += " SELECT cc.name as cust_group1, cc2.name as cust_group2, cc3.name as cust_group3, e.name as charge_name, ";
            sql +=
                " c.code1, c.comp_name, c.comp_alias, c.ceo_name, c.telno, c.hpno, c.faxno, c.comp_sn, c.cur_recvbl AS cur_bal, c.settlement_day, c.zipcode, ";
            sql +=
                " c.addr_m, c.addr_d, c.biz_status, c.biz_item, c.email, c.login_id, c.remarks, c.memo, c.limit_amt";
            // The outer joins are INNER, so a customer whose charge employee or any of the three
            // categories has no matching row never appears. The parenthesised join chain and
            // #date# literals follow Access SQL syntax.
            sql += " FROM ((((customers as c";
            sql += " INNER JOIN employees AS e ON (c.charge_code = e.code))";
            sql += " INNER JOIN customer_category AS cc ON (c.cust_cate_code = cc.code))";
            sql += " INNER JOIN customer_category2 AS cc2 ON (c.cust_cate2_code = cc2.code))";
            sql += " INNER JOIN customer_category3 AS cc3 ON (c.cust_cate3_code = cc3.code))";
            sql += " LEFT JOIN (";
            // Subquery of customer codes that had at least one qualifying sale. Its INNER joins
            // also require product_d and all three product categories to exist for the sold
            // product.
            sql += " SELECT sm.ccode FROM (((((sale_m AS sm";
            sql += " INNER JOIN sale_d AS sd ON ( sm.midx = sd.midx ))";
            sql += " INNER JOIN product_m AS pm ON ( sd.pcode = pm.code ))";
            sql += " INNER JOIN product_d AS pd ON ( pm.code = pd.pcode ))";
            sql += " INNER JOIN product_category AS pc ON ( pm.prod_cate_code = pc.code ))";
            sql += " INNER JOIN product_category2 AS pc2 ON ( pm.prod_cate_code2 = pc2.code ))";
            sql += " INNER JOIN product_category3 AS pc3 ON ( pm.prod_cate_code3 = pc3.code )";
            // Both period bounds are included by BETWEEN.
            sql += string.Format(" WHERE sm.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1,
                                 dtpDate.Text2);

            #region 상품코드가 있으면

            // Only one product condition applies, in this order: a numeric code above 0, then the
            // typed name, then the product category. Example: no code and text "abc" gives
            // sd.pname LIKE 'abc', an exact match unless the user types wildcards. Single quotes
            // are doubled.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sql += " AND sd.pcode = " + fbProduct.Code;
            }
            else if (fbProduct.Text != string.Empty)
            {
                sql += " AND sd.pname LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
            }
            else if (cmbProductCategory.SelectedIndex > 0)
            {
                // 상품분류1
                sql += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }

            #endregion

            // 실적담당자
            if (fbEmployees.Code != string.Empty && CmbUserType.SelectedIndex == 1) {
                // Applies only in 실적 mode and limits the sales that count to those recorded under
                // this employee.
                sql += " AND sd.charge_code = " + fbEmployees.Code;
            }

            // 창고
            if (cmbStoreHouses.SelectedIndex > 0) {
                // Limits the sales that count to one warehouse; index 0 is the ALL item and adds
                // nothing.
                sql += " AND sd.scode = " + cmbStoreHouses.SelectedValue;
            }

            // 상품그룹1
            if (cmbProductGroup1.SelectedIndex > 0) {
                // Product groups restrict the sales that count by the product's second and third
                // category codes.
                sql += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            // 상품그룹2
            if (cmbProductGroup2.SelectedIndex > 0) {
                sql += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            // Grouping by customer gives one row per customer, so the many sale lines and
            // product_d rows per customer cannot duplicate customers through the LEFT JOIN.
            sql += " GROUP BY sm.ccode) AS b ON ( c.code = b.ccode )";
            // Anti-join: a customer is kept only when the subquery found no qualifying sale.
            // Example: customer A bought the filtered product in the period and is dropped;
            // customer B bought nothing and is kept.
            sql += " WHERE b.ccode is null";

            // 매출 거래처만
            sql += " AND (c.biztype = 1 or c.biztype = 2) "; // 매출, 매입/매출

            // Hidden customers are excluded.
            sql += " AND c.hidden = 0";

            #region 거래처코드가 있으면
            // 사업장
            if (cmbOffice.SelectedIndex > 0) {
                // The office filter is on the customer, so it narrows the result list directly.
                sql += " AND c.ocode = " + cmbOffice.SelectedValue;
            }
            // 거래처코드가 없으면
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                // Used only when no multi-selection result exists; a single chosen customer code
                // is matched exactly.
                if (!fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
                {
                    sql += string.Format(" AND c.code = {0}", fbCustomersBuy.Code);

                }
            }
            else
            {
                // ResultMutiCode is appended right after "c.code", so it must already hold the
                // comparison operator and its operand.
                sql += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);

            }

            // 담당
            if (fbEmployees.Code != string.Empty && CmbUserType.SelectedIndex == 0) {
                // In 담당 mode the same employee code filters the customer's charge employee instead
                // of the sales.
                sql += " AND c.charge_code = " + fbEmployees.Code;
            }

            // 거래처분류1
            if (cmbCustomerCategory.SelectedIndex > 0) {
                // Customer category filters apply only when a specific item is chosen; index 0 is
                // the top item and adds nothing.
                sql += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            }
            // 거래처분류2
            if (cmbCustomerCategory2.SelectedIndex > 0) {
                sql += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            }
            // 거래처분류3
            if (cmbCustomerCategory3.SelectedIndex > 0) {
                sql += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            }
              #endregion

            // Sorted by alias, then name, then code, so customers with the same alias and name
            // keep a stable order.
            sql += " ORDER BY c.comp_alias, c.comp_name, c.code";
            
            #endregion

            try {
                m_dtTable = GVar.Db.GetDataTable(sql);
            } catch (Exception ex) {
                // On a query error the method returns after reporting it, and the grid keeps
                // whatever it showed before.
                GMod.ExceptionCommon(ex, true);
                return;
            }
            // An empty result still shows a message and is then bound, which leaves the grid
            // empty.
            if (m_dtTable.Rows.Count == 0) {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }

            // 기본 키 설정
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "code1" });

            // The primary key on code1 is set before the table is bound.
            dataGrid1.ItemsSource = m_dtTable;

            dataGrid1.Focus();

        }

        #endregion

        #region 상품분류 이벤트

        private void btnProduct_Click(object sender, RoutedEventArgs e) {
            bool? result = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH) {
                                                                                                            Owner =
                                                                                                                Owner
                                                                                                        }.ShowDialog();

            // The grid is cleared only when the category popup returns true.
            if (result == true) {
                dataGrid1.ItemsSource = null;
            }
        }

        private void fbProduct_AfterFind(object sender, bool succ) {
            dataGrid1.ItemsSource = null;

        }

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A selection change with nothing removed, such as the first selection set when the
            // combo is filled, is ignored, so filling does not clear the grid.
            if (e.RemovedItems.Count == 0) {
                return;
            }
            dataGrid1.ItemsSource = null;
        }

        #endregion


        #region 사업장 이벤트

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            dataGrid1.ItemsSource = null;

            // 창고
            int ocode = (int)cmbOffice.SelectedValue;
            // The warehouse list is reloaded for the newly chosen office, and the login user's
            // warehouse is selected again as the default.
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(ocode),
                FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);
            // Re-limits the customer finder to the new office; the cast requires SelectedValue to
            // be a boxed int.
            m_CustParams.Ocode = ocode;
            fbCustomersBuy.Parms = m_CustParams;
        }

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            dataGrid1.ItemsSource = null;
        }

        #endregion


        private void MdiChildCommon_ContentRendered(object sender, System.EventArgs e) {
            // Without VIEW_OR_USE permission for this screen, the window closes as soon as it is
            // rendered.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE)) {
                Close();
                return;
            }

            dtpDate.Focus();
        }

        private void fbCustomersBuy_AfterFind(object sender, bool succ) {
        }

        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            dataGrid1.ItemsSource = null;
            // The same employee code moves between the customer filter and the sales filter when
            // the mode changes, so the query reruns at once if an employee is chosen.
            if (fbEmployees.Code != string.Empty)
            {
                RefreshSheet();
            }
        }

        private void fbEmployees_AfterFind(object sender, bool succ) {
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e) {
            // Tells the user which conditions narrow the customers and which narrow the sales, and
            // that the result is the inverse of the sales conditions.
            MessageBox.Show(
                "※사업장, 거래처, 담당자, 검색은 거래처에 대한 검색 조건이며\n\n" +
                "  기간, 실적담당자, 상품분류, 상품명은 매출에 대한 검색 조건입니다.\n\n" +
                "  매출에 대한 검색 조건의 역으로 거래처가 검색되는 화면이므로\n\n" +
                "  착오 없으시기 바랍니다.\n\n\n" +
                "ex) 1월 1일부터 1월 15일까지 상품명(테스트)로 검색 시\n\n" +
                "해당기간에 상품명(테스트)의 매출이 없는 거래처가 검색됩니다.", ApplicationDetails.ProductName, MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            if (cmbCustomerCategory.SelectedValue != null)
            {
                // Stores the new selection under the key InitControls reads, so it is restored on
                // the next open once ClosingCommon saves the config.
                m_cfgForm.SetValue("무거래(매출)거래처현황_분류변경", cmbCustomerCategory.SelectedValue.ToString());
            }
            else {
                // With no selection, the key is rewritten with its current value, or "-1" if it
                // was never set.
                m_cfgForm.SetValue("무거래(매출)거래처현황_분류변경", m_cfgForm.GetValue("무거래(매출)거래처현황_분류변경", "-1"));
            }
            dataGrid1.ItemsSource = null;
        }

        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            if (cmbCustomerCategory2.SelectedValue != null)
            {
                // Same save-on-change pattern for category 2, using its own config key.
                m_cfgForm.SetValue("무거래(매출)거래처현황_분류변경2", cmbCustomerCategory2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("무거래(매출)거래처현황_분류변경2", m_cfgForm.GetValue("무거래(매출)거래처현황_분류변경2", "-1"));
            }
            dataGrid1.ItemsSource = null;
        }

        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            if (cmbCustomerCategory3.SelectedValue != null)
            {
                // Same pattern for category 3.
                m_cfgForm.SetValue("무거래(매출)거래처현황_분류변경3", cmbCustomerCategory3.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("무거래(매출)거래처현황_분류변경3", m_cfgForm.GetValue("무거래(매출)거래처현황_분류변경3", "-1"));
            }
            dataGrid1.ItemsSource = null;
        }

        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            if (cmbProductGroup1.SelectedValue != null)
            {
                // Product group 1 selection is saved for the next open.
                m_cfgForm.SetValue("무거래(매출)거래처현황_상품그룹1", cmbProductGroup1.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("무거래(매출)거래처현황_상품그룹1", m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹1", "-1"));
            }
            dataGrid1.ItemsSource = null;
        }

        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) {
                return;
            }
            if (cmbProductGroup2.SelectedValue != null)
            {
                // Product group 2 selection is saved for the next open.
                m_cfgForm.SetValue("무거래(매출)거래처현황_상품그룹2", cmbProductGroup2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("무거래(매출)거래처현황_상품그룹2", m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹2", "-1"));
            }
            dataGrid1.ItemsSource = null;
        }
    }
}
