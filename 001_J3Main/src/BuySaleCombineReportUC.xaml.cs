/*
 * Runs a five-tab report screen, each tab with its own grid. The constructor loads a per-user form
 * configuration and a grid configuration linked to it. On Loaded, the screen formats the grids and
 * fills the filter combos, finder boxes and checkboxes from saved values. ContentRendered then
 * closes the screen if the user lacks view rights. Checkbox clicks write their state back to the
 * form configuration and re-run the refresh for the selected tab, and closing saves every grid's
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using MjLib;
using MjWpfControls;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 매입매출상세조회 및 집계
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class BuySaleCombineReportUC : J3Main.MdiChildCommon
    {
        #region Member
        private DataTable m_dtTable1_1 = null; //매입매출일계
        private DataTable m_dtTable1_2 = null; //매입매출일계_비과세

        private double m_TotalPreBalance1;

        private string m_custCode2 = "-1";  //-1:전체, '','':특정1건
        private string m_compName2 = "";
        private string m_dealDate2_1 = "";
        private string m_dealDate2_2 = "";
        private DataTable m_dtTable2_1 = null; //매입매출상세
        private DataTable m_dtTable2_2 = null; //매입매출상세_비과세
        private int m_custCount2 = 0;
        private double m_TotalPreBalance2;

        private DataTable m_dtTable3_1 = null; //매입매출집계(담당 or 실적별)
        private DataTable m_dtTable3_2 = null; //매입매출집계(담당 or 실적별)_비과세
        private double m_TotalPreBalance3;

        private DataTable m_dtTable4 = null; //품목별매입매출비교

        private DataTable m_dtTable5 = null;    //매입매출월별집계
        /// <summary>
        /// Sized for exactly five totals, so any index of 5 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        private double[] m_TotalSummaryValue5 = new double[5];

        IConfigManager m_cfgForm = null;
        /// <summary>
        /// Looked up by the form configuration's ID in the constructor, so it exists only if
        /// m_cfgForm was loaded first.
        /// </summary>
        IConfigManager m_cfgGrid = null;
        //Common Format사용을 위해 필요
        private System.Windows.GridLengthConverter m_glc = new GridLengthConverter();      

        #endregion

        #region Constructor
        public BuySaleCombineReportUC()
        {
            InitializeComponent();

            // Keyed by the runtime type name, so every instance of this screen shares one set of
            // saved settings.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

            // Must follow the line above, because the grid configuration is found through
            // m_cfgForm.GetID().
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }
        #endregion

        #region Private Method

        /// <summary>
        /// 지정한 일자로부터 개월 수 차이
        /// </summary>
        /// <returns></returns>
        private int GetDiffMonthCnt()
        {
            // Counts the months from date 1 to date 2 inclusive, ignoring the day of month. Across
            // years it adds the full years in between, the rest of the first year and the months
            // of the last year.
            if (dtpDate.SelectedDate2.Date.Year != dtpDate.SelectedDate1.Date.Year)
            {
                // Example: November of one year to February of the next gives (1 - 1) * 12 + (12 -
                // 11 + 1) + 2 = 0 + 2 + 2 = 4, which covers November, December, January and
                // February.
                return (dtpDate.SelectedDate2.Date.Year - dtpDate.SelectedDate1.Date.Year - 1) * 12
                    + (12 - dtpDate.SelectedDate1.Date.Month + 1)
                    + dtpDate.SelectedDate2.Date.Month;
            }
            else
            {
                // Example: March to May of the same year gives 5 - 3 + 1 = 3. If date 2 is earlier
                // than date 1, the result is zero or negative.
                return dtpDate.SelectedDate2.Date.Month - dtpDate.SelectedDate1.Date.Month + 1;
            }
        }
        #endregion

        #region Event

        private void searchManageBox_Query(Object sender, EventArgs e)
        {
            // The search box's query event reuses the Query button's click, so both paths run the
            // same query.
            ControlsUtil.PerformClick(btnQuery);
        }

        private void btnNewPage_Click(object sender, RoutedEventArgs e)
        {
            // Opens a second, independent copy of this screen. It loads its own configuration
            // through the constructor and shares no DataTables with this one.
            MdiChildCommon c = new BuySaleCombineReportUC();
            ((MainWindow)(App.Current.MainWindow)).MdiChildShow(c, true);
        }

        /// <summary>
        /// Tab변경이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void myTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step or any setup in InitControls reports failure, the screen
            // closes before it is shown to the user.
            if (!InitControls())
                this.Close();
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // The form configuration is handed over first, then each grid's layout is saved.
            ClosingCommon(m_cfgForm);
            // These are the same five grids styled in InitSpread. A grid added there needs a
            // matching save call here.
            dataGrid1.MjSaveLayout();
            dataGrid2.MjSaveLayout();
            dataGrid3.MjSaveLayout();
            dataGrid4.MjSaveLayout();
            dataGridTab5.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region Ctrl + Function Key
            // The function keys fire only without Ctrl, Alt or Shift: F5 runs the query, F7 prints
            // and F8 exports to Excel, each through its button's click.
            switch (e.Key)
            {
                case System.Windows.Input.Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(this.btnQuery);
                    break;
                case System.Windows.Input.Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(this.btnPrint);
                    break;
                case System.Windows.Input.Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        ControlsUtil.PerformClick(this.btnExcel);
                    break;
            }
            #endregion
        }

        /// <summary>
        /// 조회전 사전세팅
        /// </summary>
        /// <returns></returns>
        private bool InitControls()
        {
            // Stops setup at once if the shared load step fails, and the Loaded handler then
            // closes the screen.
            if (!this.LoadedCommon(m_cfgForm))
                return false;

            // The grids are styled and formatted before any filter value is restored, so the
            // column setup is in place before a query can run.
            InitSpread();

            //상품의류분류
            FillComboBoxUtil.Fill(this.cmbProductCategory,
                DbObject.ProductCategoryTable.GetFillComboBoxData(true, -1),
                FillComboBoxUtil.TopItemType.ALL, null);

            //상품그룹1, 2
            FillComboBoxUtil.Fill(cmbProductGroup1,
                DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category2"),
                "상품그룹1", m_cfgForm.GetValue("매입매출집계현황_상품그룹1", "-1"));

            // Each group and customer category combo restores its last saved choice under its own
            // key. The fallback is -1 when nothing is stored.
            FillComboBoxUtil.Fill(cmbProductGroup2,
                DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category3"),
                "상품그룹2", m_cfgForm.GetValue("매입매출집계현황_상품그룹2", "-1"));

            //거래처분류
            FillComboBoxUtil.Fill(cmbCustomerCategory,
                DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category"),
                "분류1", m_cfgForm.GetValue("매입매출집계현황_분류변경", "-1"));
            FillComboBoxUtil.Fill(cmbCustomerCategory2,
               DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category2"),
               "분류2", m_cfgForm.GetValue("매입매출집계현황_분류변경2", "-1"));
            FillComboBoxUtil.Fill(cmbCustomerCategory3,
               DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category3"),
               "분류3", m_cfgForm.GetValue("매입매출집계현황_분류변경3", "-1"));

            //find box 
            CustomersFindWindow.Params fp = new CustomersFindWindow.Params("");
            // Both finder boxes allow several selections and are limited to the logged-in user's
            // office code.
            fp.IsAllowMultiSelect = true;
            fp.Ocode = GVar.LoginUser.OfficeCode;
            fbCustomersBuy.Parms = fp;

            //find box 
            ProductFindWindow.Params fp2 = new ProductFindWindow.Params("");
            fp2.IsAllowMultiSelect = true;
            fp2.Ocode = GVar.LoginUser.OfficeCode;
            fbProduct.Parms = fp2;

            //매입매출처만
            checkbox1.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출집계_매입매출처만", "False"));

            //부가세포함
            checkbox2.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출집계_부가세포함", "False"));

            //매입매출상세조회_무거래업체숨김
            checkbox1_1.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출상세조회_무거래업체숨김", "False"));

            //매입매출상세조회_상계업체보기
            checkbox1_2.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출상세조회_상계업체보기", "False"));

            //입출금내역포함
            checkbox1_3.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출상세조회_입출금내역포함", "False"));

            //잔액0포함
            checkbox3_1.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출상세조회_잔액0포함", "False"));

            //매출원가 체크 유무
            checkbox5_1.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출월별집계_매출원가","False"));



            // In each list the int key matches the item's position. This lets a stored integer be
            // used directly as SelectedIndex.
            List<KeyValuePair<int, string>> items4 = new List<KeyValuePair<int, string>>();
            items4.Add(new KeyValuePair<int, string>(0, "담당:"));
            items4.Add(new KeyValuePair<int, string>(1, "실적:"));
            CmbUserType.ItemsSource = items4;
            CmbUserType.SelectedIndex = 0;

            List<KeyValuePair<int, string>> items5 = new List<KeyValuePair<int, string>>();
            items5.Add(new KeyValuePair<int, string>(0, "코드순"));
            items5.Add(new KeyValuePair<int, string>(1, "이름순"));
            cmbOrderBY.ItemsSource = items5;
            // The saved order index goes through int.Parse, so a non-numeric stored value throws
            // FormatException. Only 0 and 1 select an item.
            cmbOrderBY.SelectedIndex = int.Parse(m_cfgForm.GetValue("매입매출집계현황_정렬구분", "0"));

            List<KeyValuePair<int, string>> items6 = new List<KeyValuePair<int, string>>();
            items6.Add(new KeyValuePair<int, string>(0, "일 집계"));
            items6.Add(new KeyValuePair<int, string>(1, "월 집계"));
            cmbGroupBy.ItemsSource = items6;
            // Restores the day or month grouping choice the same way: 0 for daily, 1 for monthly.
            cmbGroupBy.SelectedIndex = int.Parse(m_cfgForm.GetValue("매입매출집계현황_일월집계", "0"));

            //잔액0포함
            checkbox3_1.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출상세조회_잔액0포함", "False"));

            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
            items.Add(new KeyValuePair<int, string>(0, "담당:"));
            items.Add(new KeyValuePair<int, string>(1, "실적:"));
            CmbUserType.ItemsSource = items;
            CmbUserType.SelectedIndex = int.Parse(m_cfgForm.GetValue("업체집계_담당구분", "0"));

            List<KeyValuePair<int, string>> items2 = new List<KeyValuePair<int, string>>();
            items2.Add(new KeyValuePair<int, string>(0, "담당:"));
            items2.Add(new KeyValuePair<int, string>(1, "실적:"));
            // This is the last assignment to CmbUserType in the method. The list shown is items4,
            // and the selection comes from the saved value under this key, defaulting to 0.
            CmbUserType.ItemsSource = items4;
            CmbUserType.SelectedIndex = int.Parse(m_cfgForm.GetValue("업체집계_담당구분", "0"));

            //매출원가 체크 유무
            checkbox5_1.IsChecked = bool.Parse(m_cfgForm.GetValue("매입매출월별집계_매출원가", "False"));

            // The date range is set last, after all the filters.
            dtpDate.ThisMonth();

            // Returning true lets the Loaded handler keep the screen open.
            return true;
        }

        /// <summary>
        /// 그리드 초기화
        /// </summary>
        private void InitSpread()
        {
            //Mj 그리드 스타일 설정
            this.dataGrid1.SetMjStyle(m_cfgGrid, this);

            //Set cell Type
            this.dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            // Decimal places for price and amount columns come from the database configuration, so
            // a display change there applies here with no code edit.
            this.dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            this.dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("buy_tot", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("sale_tot", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("receive", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("payment", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("remainAmount", GVar.ConfigDB.OptAmtDecNum);
            // Box and piece quantity columns are shown, printed and offered in the column chooser
            // only when box units are in use.
            this.dataGrid1.Columns["box_qty"].Visible = GVar.IsBoxUse;
            this.dataGrid1.Columns["box_qty"].AllowPrinting = GVar.IsBoxUse;
            this.dataGrid1.Columns["box_qty"].ShowInColumnChooser = GVar.IsBoxUse;

            this.dataGrid1.Columns["piece_qty"].Visible = GVar.IsBoxUse;
            this.dataGrid1.Columns["piece_qty"].AllowPrinting = GVar.IsBoxUse;
            this.dataGrid1.Columns["piece_qty"].ShowInColumnChooser = GVar.IsBoxUse;
            // Box and piece counts are whole numbers, so they are formatted with zero decimals
            // whatever the configured quantity precision is.
            this.dataGrid1.SetColumnTypeNumber("box_qty", 0);
            this.dataGrid1.SetColumnTypeNumber("piece_qty", 0);





            // Grids 2 and 3 share the buy, pay, sale, receive and balance amount columns. Grid 3
            // also has the two pre-balance columns.
            this.dataGrid2.SetMjStyle(m_cfgGrid, this);
            this.dataGrid2.SetColumnTypeNumber("buy_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid2.SetColumnTypeNumber("pay_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid2.SetColumnTypeNumber("buy_balance", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid2.SetColumnTypeNumber("sale_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid2.SetColumnTypeNumber("recv_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid2.SetColumnTypeNumber("sale_balance", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid2.SetColumnTypeNumber("setoff_balance", GVar.ConfigDB.OptAmtDecNum);

            this.dataGrid3.SetMjStyle(m_cfgGrid, this);
            this.dataGrid3.SetColumnTypeNumber("buy_pre_balance", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("sale_pre_balance", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("buy_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("pay_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("buy_balance", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("sale_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("recv_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("sale_balance", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid3.SetColumnTypeNumber("setoff_balance", GVar.ConfigDB.OptAmtDecNum);

            this.dataGrid4.SetMjStyle(m_cfgGrid, this);
            this.dataGrid4.SetColumnTypeNumber("buy_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid4.SetColumnTypeNumber("sale_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid4.SetColumnTypeNumber("diff_price", GVar.ConfigDB.OptAmtDecNum);
            // Only grid 4 and the tab-5 grid get footer totals, on the buy, sale and difference
            // columns.
            this.dataGrid4.AddTotalSummary("buy_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid4.AddTotalSummary("sale_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid4.AddTotalSummary("diff_price", GVar.ConfigDB.OptAmtDecNum);

            this.dataGridTab5.SetMjStyle(m_cfgGrid, this);
            this.dataGridTab5.SetColumnTypeNumber("buy_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGridTab5.SetColumnTypeNumber("sale_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGridTab5.SetColumnTypeNumber("diff_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGridTab5.AddTotalSummary("buy_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGridTab5.AddTotalSummary("sale_price", GVar.ConfigDB.OptAmtDecNum);
            this.dataGridTab5.AddTotalSummary("diff_price", GVar.ConfigDB.OptAmtDecNum);
        }

        /// <summary>
        /// 컨트롤 로딩완료후 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // This check runs after rendering. If view-or-use rights are missing, the screen
            // closes and focus is never set.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, DbObject.AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close();
                return;
            }

            this.dtpDate.Focus();
        }

        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            // A nullable bool gives "True" or "False" here. These are the same strings bool.Parse
            // reads back in InitControls on the next load.
            string val = ((CheckBox)sender).IsChecked.ToString();
            // Every checkbox wired to this handler must carry an integer Tag, otherwise
            // Int32.Parse throws FormatException. The Tag picks the config key to update.
            int switch_on = Int32.Parse(((CheckBox)sender).Tag.ToString());

            switch (switch_on)
            {
                #region Tab1

                case 0:
                    m_cfgForm.SetValue("매입매출집계_매입매출처만", val);
                    break;

                case 1:
                    // This option also relabels the tab-5 buy column, so the header matches the
                    // figure the grid shows.
                    m_cfgForm.SetValue("매입매출집계_부가세포함", val);

                    //매출원가인지 매입금액인지 알기 위해서
                    if (bool.Parse(val))
                    {
                        dataGridTab5.Columns["buy_price"].Header = "매출원가";
                    }
                    else
                    {
                        dataGridTab5.Columns["buy_price"].Header = "매입금액";
                    }
                    break;

                case 2:
                    m_cfgForm.SetValue("매입매출상세조회_무거래업체숨김", val);
                    break;

                case 3:
                    m_cfgForm.SetValue("매입매출상세조회_상계업체보기", val);
                    break;

                case 4:
                    m_cfgForm.SetValue("매입매출상세조회_일자별소계보기", val);
                    break;

                case 5:
                    m_cfgForm.SetValue("매입매출상세조회_입출금내역포함", val);
                    break;

                case 6:
                    m_cfgForm.SetValue("매입매출상세조회_잔액0포함", val);
                    break;
                #endregion


                #region Tab5

                case 7:
                    m_cfgForm.SetValue("매입매출월별집계_매출원가", val);
                    break;

                    #endregion
            }

            // After any checkbox change, only the selected tab is refreshed. Other tabs keep their
            // current rows until they are queried again.
            switch (this.myTabCtrl.SelectedIndex)
            {
                case 0:
                    // The grid is detached from its old source before the refresh, so stale rows
                    // are not shown while new data loads.
                    if (dataGrid1.ItemsSource != null)
                        dataGrid1.ItemsSource = null;
                    // Every tab's refresh is called with false here. Tabs 0 to 4 map in order to
                    // dataGrid1 through dataGridTab5.
                    RefreshSheet1(false);
                    break;

                case 1:
                    if (dataGrid2.ItemsSource != null)
                        dataGrid2.ItemsSource = null;
                    RefreshSheet2(false);
                    break;

                case 2:
                    if (dataGrid3.ItemsSource != null)
                        dataGrid3.ItemsSource = null;
                    RefreshSheet3(false);
                    break;

                case 3:
                    if (dataGrid4.ItemsSource != null)
                        dataGrid4.ItemsSource = null;
                    RefreshSheet4(false);
                    break;

                case 4:
                    if (dataGridTab5.ItemsSource != null)
                        dataGridTab5.ItemsSource = null;
                    RefreshSheet5(false);
                    break;
            }

        }
        #endregion
    }
}
