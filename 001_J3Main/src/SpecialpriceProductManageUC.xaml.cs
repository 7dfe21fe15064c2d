/*
 * Manages per-customer special prices for one product at a time, in purchase or sale mode. The
 * product grid is filled from product_m, product_category and product_d for the chosen office.
 * Focusing or picking a product sets m_Pcode and reloads the special-price grid, which lists
 * customers of that mode and office next to any SPECIAL_PRICE record for the product. A changed
 * cell in either grid is written to the database at once; special prices are inserted or updated
 * depending on whether the row already has an nidx. Both tables end with a blank placeholder row
 * for entering a new product or customer, and the margin columns pPercentage and spPercentage are
 * computed client-side after each load and edit.
 */
using MjLib;
using MjLib.DB;
using MjWpfForms;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using J3Main.BaseClasses;
using MjWpfControls;

namespace J3Main
{
    /// <summary>
    /// 거래처별 특별단가(상품별) 관리 화면에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class SpecialpriceProductManageUC : MdiChildCommon
    {
        /// <summary>
        /// Data object for special prices: used for inserts, updates and deletes by nidx, for
        /// GetNewRow on the placeholder row, and also for UpdateRow_Product when a product's prices
        /// are edited.
        /// </summary>
        private SpecialpriceTable m_dbObject;               // specialprice 테이블 인스턴스

        /// <summary>
        /// Backing table of the special-price grid. Search_Special disposes and replaces it on
        /// every reload, and handlers reach its rows by turning grid row handles into list indexes.
        /// </summary>
        private System.Data.DataTable m_dtTable;            // SPECIAL_PRICE 테이블을 조작하는 DataTable
        /// <summary>
        /// Backing table of the product grid, replaced on every Search_Product. AddEmptyRow_Special
        /// reads the focused product's row from it.
        /// </summary>
        private System.Data.DataTable m_dtTable_Product;    // product_m 테이블을 조작하는 DataTable
        
        /// <summary>
        /// Keys such as chkLock, chkPrice and cmbProduct are stored with the BizMode name appended,
        /// so the purchase and sale screens remember separate values.
        /// </summary>
        private IConfigManager m_cfgForm;                   // form 환경설정 정보
        private IConfigManager m_cfgGrid;                   // grid 환경설정 정보

        /// <summary>
        /// Cast to int and put into the SQL biztype filters and the biztype column on save; the
        /// customer filter in Search_Special also accepts biztype 2.
        /// </summary>
        private BizMode m_BizMode;                          // 매입, 매출 구분
        /// <summary>
        /// Code of the product whose special prices are shown: 0 after construction, the chosen
        /// product's code after a selection, and -1 when the focused product row has no code.
        /// </summary>
        private int m_Pcode;                                // 상품 DB의 KEY값

        /// <summary>
        /// Authority key for every CheckAuth call. Only the BUY and SALE branches of the
        /// constructor set it, so in BOTH mode it stays empty.
        /// </summary>
        private string m_Title_Name = string.Empty;

        /// <summary>
        /// Read from ConfigDB in Window_Loaded; when true, Search_Product keeps only product_d rows
        /// with hidden = 0.
        /// </summary>
        private bool m_bOfficeProdView = false;             // 사업장별지정상품만검색
        /// <summary>
        /// When true, and the selected office has category assignments, GetSqlSelect_Product adds
        /// an inner join that limits products to those categories.
        /// </summary>
        private bool m_bOfficePCategoryView = false;        // 사업장별지정상품소분류만검색

        /// <summary>
        /// 생성자
        /// </summary>
        public SpecialpriceProductManageUC(BizMode _bizMode = BizMode.BOTH)
        {
            InitializeComponent();

            // The settings id joins the type name and the mode name, so each mode keeps its own
            // form and grid configuration.
            m_dbObject = new SpecialpriceTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + _bizMode.ToString());
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_BizMode = _bizMode;
            m_Pcode = 0;
            // Only BUY and SALE set the panel background, title, Name and authority key; BOTH
            // falls to default and leaves them unset.
            switch (m_BizMode)
            {
                case BizMode.BUY:
                    J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
                    this.Title = "특별단가(상품별) 관리 - 매입";
                    this.Name = BizMode.BUY.ToString();
                    m_Title_Name = this.GetType().Name + "_BUY";
                    break;
                case BizMode.SALE:
                    J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
                    this.Title = "특별단가(상품별) 관리 - 매출";
                    this.Name = BizMode.SALE.ToString();
                    m_Title_Name = this.GetType().Name + "_SALE";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 창이 로딩될때
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When LoadedCommon fails, the window closes before any combo or grid is filled.
            if (!this.LoadedCommon(m_cfgForm))
            {
                this.Close();
                return;
            }
            // 사업장 콤보박스 채우기
            FillComboBoxUtil.Fill(cmbOfficeCategory,
                OfficesTable.GetFillComboBoxData(false),
                FillComboBoxUtil.TopItemType.NONE);

            // 상품중분류 채우기
            FillComboBoxUtil.Fill(cmbProduct,
                ProductCategoryTable.GetFillComboBoxData(true, -1),
                FillComboBoxUtil.TopItemType.ALL);

            // 사업장별지정상품만검색
            m_bOfficeProdView = Boolean.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False", false));
            // 사업장별지정카테고리상품만검색
            m_bOfficePCategoryView = Boolean.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false));
            
            // The office starts as the login user's office. This first assignment has no
            // previously selected item, so cmbOfficeCategory_SelectionChanged ignores it, and the
            // first query comes from Window_ContentRendered.
            cmbOfficeCategory.SelectedValue = GVar.LoginUser.OfficeCode;
            // Only admin users get the office combo enabled here.
            if (GVar.LoginUser.IsAdmin)     // 관리자 계열만 사업장 변경 설정
                cmbOfficeCategory.IsEnabled = true;

            // 조회제한 정보 설정
            this.searchLimitBox.Setting(m_cfgForm);

            // 그리드 초기화
            InitSpread();
            
            //상품조회 검색어 필드 정보
            ArrayList list = new ArrayList();
            // Product search columns carry the a. prefix because the SQL from
            // searchManageBox.GetSQL is added to the product query, where a is product_m.
            list.Add(new SearchManageBox.SearchItem("a.code", "코드", true));
            list.Add(new SearchManageBox.SearchItem("a.name", "상품명", false));
            list.Add(new SearchManageBox.SearchItem("a.norm", "규격", false));
            this.searchManageBox.Setting(list, 1, this.m_cfgForm);

            //거래처조회 검색어 필드 정보
            ArrayList custList = new ArrayList();
            // Customer search columns have no prefix; Search_Special adds their SQL to the WHERE
            // clause of the outer special-price query.
            custList.Add(new SearchManageBox.SearchItem("code", "코드", true));
            custList.Add(new SearchManageBox.SearchItem("code2", "관리코드", false));
            custList.Add(new SearchManageBox.SearchItem("comp_name", "거래처명", false));
            custList.Add(new SearchManageBox.SearchItem("com_alias", "약칭", false));
            this.searchManageBox_Customers.Setting(custList, 1, this.m_cfgForm);

            // 수정잠금 체크박스 상태 가져오기
            if (m_cfgForm.GetValue("chkLock" + m_BizMode.ToString(), false.ToString()) == false.ToString())
            {
                this.chkLock.IsChecked = false;
            }
            else
            {
                this.chkLock.IsChecked = true;
            }
            // 해당 상품만 체크박스상태가져오기
            if (m_cfgForm.GetValue("chkPrice" + m_BizMode.ToString(), false.ToString()) == false.ToString())
            {
                this.chkPrice.IsChecked = false;
            }
            else
            {
                this.chkPrice.IsChecked = true;
            }
            // Restores the last chosen product category for this mode, "-1" if none was saved.
            this.cmbProduct.SelectedValue  = m_cfgForm.GetValue("cmbProduct" + m_BizMode.ToString(), "-1");
        }

        /// <summary>
        /// 그리드를 초기화 해준다.
        /// </summary>
        private void InitSpread()
        {
            // 1. 상품정보.
            dataGridProduct.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ALL_EXCEPT_HIERARCHY_ROW, MjDataGrid.CustomSummaryType.None);
            // Price columns use the configured price decimal count. The percent columns show the
            // values that setpPercentage and setspPercentage compute.
            dataGridProduct.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGridProduct.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGridProduct.SetColumnTypePercent("pPercentage");

            // 2. 특별단가정보.
            dataGridSpecial.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ALL_EXCEPT_HIERARCHY_ROW, MjDataGrid.CustomSummaryType.None);
            dataGridSpecial.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGridSpecial.SetColumnTypePercent("spPercentage");

            // 매출단가 매입단가 표시 여부 설정
            if (GVar.Auth.IsShowBuyPrice == false)
            {
                ((DevExpress.Xpf.Grid.GridColumn)dataGridProduct.Columns.GetColumnByFieldName("buyprice")).Visible = false;
                ((DevExpress.Xpf.Grid.GridColumn)dataGridProduct.Columns.GetColumnByFieldName("buyprice")).ShowInColumnChooser = false;
            }
        }

        /// <summary>
        /// 창이 처음에 보여 질때
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 화면권한
            if (GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.VIEW_OR_USE, false, true, true) == false)
            {
                // Without view authority the window closes before any data is queried.
                Close();
                return;
            }
            // 입력권한
            if (GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.INPUT, false, true, true) == false)
            {
                // Without input authority, the product name, spec and prices, the customer name,
                // the dates and the special price can no longer be edited.
                dataGridProduct.Columns["name"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridProduct.Columns["norm"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridProduct.Columns["buyprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False ;
                dataGridProduct.Columns["saleprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                
                dataGridSpecial.Columns["comp_name"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridSpecial.Columns["start_date"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridSpecial.Columns["end_date"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridSpecial.Columns["price"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                // The code and percent columns take the cell style of a locked column, so every
                // column looks the same in read-only mode.
                dataGridProduct.Columns["code"].CellStyle = dataGridProduct.Columns["buyprice"].CellStyle;
                dataGridProduct.Columns["pPercentage"].CellStyle = dataGridProduct.Columns["buyprice"].CellStyle;
                dataGridSpecial.Columns["ccode"].CellStyle = dataGridSpecial.Columns["start_date"].CellStyle ;
                dataGridSpecial.Columns["spPercentage"].CellStyle = dataGridSpecial.Columns["start_date"].CellStyle;
            }
            // 조회한다.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 창이 닫힐때
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves form settings first, then the layout of both grids.
            this.ClosingCommon(m_cfgForm);

            this.dataGridProduct.MjSaveLayout();
            this.dataGridSpecial.MjSaveLayout();
        }

        /// <summary>
        /// 마지막에 활성화된 창이 숨겨지기 직전에 발생하는 이벤트
        /// </summary>
        private void Window_MdiTabActivated(object sender, DevExpress.Xpf.Docking.Base.DockItemActivatedEventArgs ea)
        {
            BugFixGridFocus(this.dataGridProduct, cmbOfficeCategory);
        }

        #region 기타 이벤트( 에디터 포커스, 키이벤트, 버튼클릭 이벤트, 출력, 엑셀 )--

        private void dataview_product_ShownEditor(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // SelectAll is queued on the dispatcher so it runs after the product editor has
            // finished opening, and typing then replaces the whole cell text.
            this.Dispatcher.BeginInvoke(
                new Action(() => { e.Editor.SelectAll(); }));
        }

        private void dataview_ShownEditor(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // The same deferred select-all for editors in the special-price grid.
            this.Dispatcher.BeginInvoke(
                new Action(() => { e.Editor.SelectAll(); }));
        }

        /// <summary>
        /// Enter키 이벤트
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Function keys act only without modifiers, and the method returns even when a
            // modifier is held, so Ctrl+F5, for example, does nothing here and stays unhandled.
            // Escape closes the screen only when neither grid has an open editor.
            switch (e.Key)
            {
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    return;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    return;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    return;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    return;

                case Key.Escape:
                    if (null == dataGridProduct.View.ActiveEditor)      // 상품정보 에디팅 중에는 처리하지 않음
                        if (null == dataGridSpecial.View.ActiveEditor)      // 에디팅 중에는 처리하지 않음
                            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                            {
                                ControlsUtil.PerformClick(btnClose);
                                e.Handled = true;
                            }
                    break;
                case Key.Tab:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 인쇄 버튼 클릭
        /// </summary>
        private void btnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Prints only the special-price grid, landscape, with the title and the login office
            // name in the header.
            MjDataGridPrintContent printContent = new MjDataGridPrintContent();

            printContent.Header.Title = this.Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            printContent.IsLandscape = true;
            dataGridSpecial.PrintDialog(printContent, false);
        }

        /// <summary>
        /// Excel 버튼을 클릭
        /// </summary>
        private void btnExcel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Exports only the special-price grid.
            GMod.ExportToExcel(dataGridSpecial);
        }
        
        /// <summary>
        /// 닫기를 클릭.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 조회 버튼 클릭
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The query button reloads only the product grid. Search_Special runs on product
            // selection, product edits, the price checkbox and the customer search box.
            Search_Product();
        }
        
        #endregion
        #region 상품조회 및 데이터 삽입 삭제( 상품검색, 상품조회, 거래처데이터 추가, 삭제 )--

        /// <summary>
        /// 상품조회 처리에 사용하는 SQL문을 반환한다.
        /// </summary>
        private string GetSqlSelect_Product()
        {
            string strQuery = string.Empty;
            // Product master is inner-joined to its category and to product_d, so products with no
            // product_d row are left out. NULL product_d prices come back as 0. The office filter
            // on c.ocode is added later in Search_Product.
            strQuery = " SELECT a.name, a.norm, a.code, a.code1 as pcode1, a.code2 as pcode2, a.pce_bcode1, ";
            strQuery += " c.cust_buy_code_d, c.ocode, c.pcode, ";
            strQuery += " IIF(ISNULL(c.buyprice), 0, c.buyprice) AS buyprice, IIF(ISNULL(c.saleprice), 0, c.saleprice) AS saleprice, ";
            strQuery += " b.code2, a.data_updater, a.hidden ";
            strQuery += " FROM  product_m as a ";
            strQuery += " INNER JOIN product_category as b ON b.code = a.prod_cate_code ";
            strQuery += " INNER JOIN product_d as c ON a.code = c.pcode ";

            // The extra join is added only when the setting is on and GetOfficeXProudctCateogry
            // returns true for the selected office. The office code is parsed from the combo's
            // value, so an office must be selected.
            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(int.Parse(cmbOfficeCategory.SelectedValue.ToString())) == true)
                strQuery += " INNER JOIN office_x_product_category i on (i.prod_cate_code = a.prod_cate_code and i.ocode = " + int.Parse(cmbOfficeCategory.SelectedValue.ToString()) + ")";

            return strQuery;
        }

        /// <summary>
        /// 검색 처리
        /// </summary>
        private void Search_Product()
        {
            string strQuery = GetSqlSelect_Product();
            // Each condition below begins with " AND"; the first one is cut off when WHERE is
            // built.
            string strWhere = string.Empty;

            // 2-1. 사업장
            if (cmbOfficeCategory.SelectedIndex > -1)
                strWhere += string.Format(" AND c.ocode = {0}", Convert.ToInt32(cmbOfficeCategory.SelectedValue));

            // 2-2. 사업장별지정상품만검색 여부
            if (m_bOfficeProdView)
                strWhere += "  AND c.hidden = 0";      // 매입이나 매출이나 둘다 적용되도록

            // 2-3. 상품중분류
            if (cmbProduct.SelectedIndex > 0)
            {
                // Prefix match on the category code2, with single quotes doubled inside the
                // literal. Index 0 is the top "all" item added in Window_Loaded, so it adds no
                // filter.
                strWhere += " AND b.code2 LIKE '" + Convert.ToString(cmbProduct.SelectedValue).Replace("'", "''") + "%'";
            }
            // 2-4. 검색어
            if (!searchManageBox.IsEmpty())
            {
                strWhere += string.Format(" AND ({0})", this.searchManageBox.GetSQL());
            }
            // 2-5. 상품코드 1 제외
            strWhere += string.Format(" AND a.code <> 1");

            // The a.code <> 1 clause means strWhere is never empty here. Substring(4) removes the
            // leading " AND": " AND c.ocode = 3 AND a.code <> 1" becomes " WHERE c.ocode = 3 AND
            // a.code <> 1".
            if (strWhere != string.Empty)
            {
                strQuery = strQuery + " WHERE" + strWhere.Substring(4) ;
            }

            // 3. 상품코드순으로 정렬
            strQuery += " ORDER BY a.code";

            // The row limit from searchLimitBox is applied to the finished query, after ORDER BY.
            if (searchLimitBox.IsChecked == true)
                strQuery = GVar.Db.MakeSqlLimit(strQuery, searchLimitBox.GetIntValue());

            // The previous table is disposed before it is replaced; the grid is rebound to the new
            // table below.
            if (m_dtTable_Product != null)
                m_dtTable_Product.Dispose();

            m_dtTable_Product = GVar.Db.GetDataTable(strQuery);

            // pPercentage Coulumn 추가
            setpPercentage(m_dtTable_Product);

            // The table is bound only after pPercentage is added, so the column exists when the
            // grid reads it.
            dataGridProduct.ItemsSource = m_dtTable_Product;

            // 4. 데이터 갯수 검사
            if (m_dtTable_Product.Rows.Count == 0 && !(this.searchManageBox.IsEmpty()))
            {
                // The no-rows message appears only when a search term was entered; an empty list
                // without a term shows nothing.
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            // 5. 포커스
            if (m_dtTable_Product.Rows.Count > 0)
            {
                // Focus moves into the product grid only when it has rows.
                dataGridProduct.View.Focus( );
            }

            // 6. 빈행추가
            AddEmptyRow_Product();
        }

        /// <summary>
        /// Builds the placeholder product row that a new product is entered into through
        /// name_Validate_product. dataGridProduct_CustomColumnSort keeps the table's last row at
        /// the bottom.
        /// </summary>
        private void AddEmptyRow_Product()
        {
            // A ProductTable is created on each call only to get a new row for the product table.
            ProductTable m_dbObject_Product = new ProductTable(GVar.Db);
            DataRow dtRow = m_dbObject_Product.GetNewRow(m_dtTable_Product);
            // The blank row shows no margin, and its updater is the login user.
            dtRow["pPercentage"] = DBNull.Value;
            dtRow["data_updater"] = GVar.LoginUser.UserCode;
        }

        /// <summary>
        /// 특별단가 조회 처리에 사용하는 SQL문을 반환한다.
        /// </summary>
        private string GetSqlSelect_Special()
        {
            string strQuery = string.Empty;
            // The outer part lists customers left-joined to their SPECIAL_PRICE record for m_Pcode
            // and the current mode, so customers without a price still appear, with NULL nidx,
            // savecheck 'False' and price 0.
            strQuery = " SELECT * ";
            strQuery += " FROM ( ";
            strQuery += " SELECT ";
            strQuery += " IIF(ISNULL(b.nidx), 'False', b.nidx) as savecheck, ";
            strQuery += " a.code as ccode, a.code1, a.code2, a.ocode, a.comp_name, a.comp_alias, a.biztype AS c_biztype, ";
            strQuery += " b.start_date, b.end_date, b.nidx, b.biztype AS biztype, ";
            strQuery += " IIF(ISNULL(b.price), 0, b.price) AS price,";
            strQuery += " b.data_created AS data_created, b.data_creator AS data_creator, b.data_updated AS data_updated, b.data_updater AS data_updater  ";
            strQuery += " FROM (((CUSTOMERS as a  ";
            strQuery += " LEFT JOIN SPECIAL_PRICE b ON (a.code = b.ccode AND b.pcode = " + m_Pcode;
            strQuery += " AND b.biztype = " + (int)m_BizMode + "))";
            strQuery += " LEFT JOIN employees c ON b.data_updater = c.code) ";
            strQuery += " LEFT JOIN employees d ON b.data_creator = d.code)) as a, ( ";
            // The inner part is the product_d row for m_Pcode in the selected office. The comma
            // cross-joins it to every customer row to add product name and prices. If the product
            // has no product_d row for that office, the result is empty.
            strQuery += " SELECT a.code AS pcode, a.name, a.norm, ";
            strQuery += " IIF(ISNULL(b.buyprice), 0, b.buyprice) AS buyprice, ";
            strQuery += " IIF(ISNULL(b.saleprice), 0, b.saleprice) AS saleprice ";
            strQuery += " FROM product_m as a  ";
            strQuery += " INNER JOIN product_d as b ON (a.code = b.pcode AND a.code = " + m_Pcode;
            strQuery += " AND b.ocode = " + Convert.ToInt32(cmbOfficeCategory.SelectedValue);
            strQuery += " )) as b  ";

            return strQuery;
        }

        /// <summary>
        /// 선택된 상품의 거래처별 특별단가 조회
        /// </summary>
        private void Search_Special()
        {
            string strQuery = GetSqlSelect_Special();
            // Customer biztype 2 is accepted in both modes. The office filter uses the customer's
            // ocode, the only ocode column in the combined query.
            string strWhere = string.Empty;

            // 1. 매입, 매출 구분 (2 : 공통)
            strWhere += string.Format(" AND (c_biztype = {0} or c_biztype = 2)", (int)m_BizMode);

            // 2. 사업장
            if (cmbOfficeCategory.SelectedIndex > -1)
                strWhere += string.Format(" AND ocode = {0}", Convert.ToInt32(cmbOfficeCategory.SelectedValue));

            // 3. 거래처 검색어
            if (!searchManageBox_Customers.IsEmpty())
            {
                strWhere += string.Format(" AND ({0})", this.searchManageBox_Customers.GetSQL());
            }

            // 4. 특별단가가 등록된 거래처만
            if (chkPrice.IsChecked == true)
                strWhere += string.Format(" AND nidx IS NOT NULL");

            // The biztype clause is always added, so strWhere is never empty here; Substring(4)
            // drops its leading " AND".
            if (strWhere != string.Empty)
            {
                strQuery = strQuery + " WHERE" + strWhere.Substring(4);
            }

            // 5. 거래처코드순으로 정렬
            strQuery += " ORDER BY ccode";

            // The same row limit as the product query, applied after ORDER BY ccode.
            if (searchLimitBox.IsChecked == true)
                strQuery = GVar.Db.MakeSqlLimit(strQuery, searchLimitBox.GetIntValue());

            // The old table is disposed before the new one replaces it.
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(strQuery);

            // spPercentage Column 추가
            setspPercentage(m_dtTable);

            // The table is bound only after spPercentage is added.
            dataGridSpecial.ItemsSource = m_dtTable;

            // 상품이 선택되지 않았으면 상품정보 표시를 비운다.
            if (m_dtTable.Rows.Count == 0 && m_Pcode == -1)
            {
                // With no product (-1) and no rows, the labels reset and no placeholder is added,
                // because AddEmptyRow_Special needs a focused product row.
                lab_pcode.Content = "상품코드 : ";
                lab_pname.Content = "상품명 : ";
                lab_norm.Content = "상품규격 : ";
                return;
            }

            // 빈행추가
            AddEmptyRow_Special();
        }

        // 특별단가 컬럼
        private void AddEmptyRow_Special()
        {
            // Reads the focused product by turning the product grid's focused row handle into a
            // list index in m_dtTable_Product, so a data row must be focused there.
            DataRow rowSelectedProduct = this.m_dtTable_Product.Rows[dataGridProduct.GetListIndexByRowHandle(dataGridProduct.View.FocusedRowHandle)];
            
            // The placeholder takes the product's code, name, spec, office and prices, so a
            // customer chosen into it can be saved and its margin computed.
            DataRow dtRow = m_dbObject.GetNewRow(m_dtTable);

            dtRow["pcode"] = rowSelectedProduct["code"];
            dtRow["name"] = rowSelectedProduct["name"];
            dtRow["norm"] = rowSelectedProduct["norm"];
            dtRow["ocode"] = rowSelectedProduct["ocode"];
            dtRow["buyprice"] = rowSelectedProduct["buyprice"];
            dtRow["saleprice"] = rowSelectedProduct["saleprice"];
            
            // An empty ccode marks this row as the placeholder. name_Validate and
            // Grid_CellValueChanged test for it.
            dtRow["ccode"] = System.DBNull.Value;
            dtRow["spPercentage"] = System.DBNull.Value;

            // Creator and updater are both set to the login user.
            dtRow["data_creator"] = GVar.LoginUser.UserCode;
            dtRow["data_updater"] = GVar.LoginUser.UserCode;

            // Labels come from the focused product row. The code label reads its pcode column,
            // which comes from product_d.
            lab_pcode.Content = "상품코드 : " + rowSelectedProduct["pcode"];
            lab_pname.Content = "상품명 : " + rowSelectedProduct["name"];
            lab_norm.Content = "상품규격 : " + rowSelectedProduct["norm"];
        }
        #endregion
        #region 거래처 표시 및 데이터 입력 수정 ( 상품리스트에 Enter키 이벤트, 상품에서 Validate⓵, 진짜Validate⓶, Insert, Update )--

        /// <summary>
        /// 특별단가 테이블의 Enter키 이벤트
        /// </summary>
        private void GridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete clears the start and end dates to null and sets the price to 0. Other columns
            // ignore Delete here.
            if  (e.Key == Key.Delete)
            {
                if (dataGridSpecial.CurrentColumn.FieldName.Equals("start_date") || dataGridSpecial.CurrentColumn.FieldName.Equals("end_date"))
                {
                    dataGridSpecial.SetCellValue(dataGridSpecial.View.FocusedRowHandle, dataGridSpecial.CurrentColumn.FieldName, null);
                }
                else if (dataGridSpecial.CurrentColumn.FieldName.Equals("price"))
                {
                    dataGridSpecial.SetCellValue(dataGridSpecial.View.FocusedRowHandle, dataGridSpecial.CurrentColumn.FieldName, 0);
                }
            }

            // Enter acts only on comp_name. When both the cell and the editor are empty, the
            // editor is set to 1 and then back to empty, so it registers a change and
            // name_Validate can open the customer find window again.
            if (e.Key == Key.Return)
            {
                string strValue = string.Empty;
                string strRowValue = string.Empty;
                string[] arrFieldNames = new string[] { "comp_name" };
                if (!arrFieldNames.Contains(dataGridSpecial.CurrentColumn.FieldName))
                    return;
                if (dataGridSpecial.GetFocusedValue() != null)
                    strRowValue = dataGridSpecial.GetFocusedValue().ToString();
                if (dataGridSpecial.View.ActiveEditor != null && dataGridSpecial.View.ActiveEditor.EditValue != null)
                    strValue = dataGridSpecial.View.ActiveEditor.EditValue.ToString();

                if (strRowValue == string.Empty && strValue == string.Empty)
                {
                    if (dataGridSpecial.View.ActiveEditor != null)
                    {
                        dataGridSpecial.View.ActiveEditor.EditValue = 1;
                        dataGridSpecial.View.ActiveEditor.EditValue = string.Empty;
                    }
                }
            }
        }
        

        /// <summary>
        /// 특별단가 테이블에서 Validate⓵ (정확히 매치된 거래처인지 체크하고 매치거래처가 없을경우에는 거래처찾기창 팝업)
        /// </summary>
        private void name_Validate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            // 특별단가정보 로우
            DataRow dtRow = m_dtTable.Rows[this.dataGridSpecial.GetListIndexByRowHandle(this.dataGridSpecial.View.FocusedRowHandle)];
            
            // The typed text seeds the customer find window, limited to the selected office and
            // mode, and adding new customers is allowed. A null result means the window was
            // cancelled.
            CustomersFindWindow.Params param = new CustomersFindWindow.Params(e.Value == null ? String.Empty : e.Value.ToString());
            param.Ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());   // 사업장코드
            param.BizMode = m_BizMode;
            param.IsAllowAddNew = true;

            IFindBox findBox = new CustomersTable.DataFind();
            DataRow drClice = TableBase.ShowFindWindow(findBox, param, Window.GetWindow(this));
            if (drClice != null)
            {
                // 3-1. Grid에 거래처 중복입력 불가.
                if (!this.Check_CustomersCode(drClice["code"].ToString()))
                {
                    // A customer already in the grid is refused: a message shows, the editor
                    // closes, and the row stays unchanged.
                    System.Windows.MessageBox.Show("이미 입력된 거래처입니다", "확인");
                    this.dataGridSpecial.View.HideEditor();
                    return;
                }
                // If this row is the placeholder, a new placeholder is added first, so a blank row
                // remains after this one gets a customer.
                if (dtRow["ccode"].ToString() == "" || dtRow["ccode"].ToString() == String.Empty)       // 들어온거래처 내용이 하나도 없으면
                {
                    AddEmptyRow_Special();                                                              // 외부에 빈행하나 색성해줌
                }

                // 3-2. Clice(Cust)에 렌더링
                this.dataGridSpecial.View.ActiveEditor.EditValue = drClice["comp_name"];

                // A row that already has an nidx is switched to the chosen customer and saved at
                // once with AssignData and UpdateRow. On failure a message shows and savecheck is
                // not refreshed.
                if (dtRow["nidx"].ToString() != "" || dtRow["nidx"].ToString() != String.Empty)     // 자료가 이미 특가에 등록이 되어있으면 바로 Update
                {
                    dtRow["ccode"] = drClice["code"];
                    dtRow["code1"] = drClice["code1"];
                    dtRow["comp_name"] = drClice["comp_name"];

                    if (!AssignData(dtRow))
                        return;

                    if (!m_dbObject.UpdateRow(dtRow))
                    {
                        FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                        dataGridSpecial.Focus();
                        return;
                    }
                    // After a successful update, savecheck mirrors nidx.
                    dtRow["savecheck"] = dtRow["nidx"];
                }
                // 3-2. 자료가 특가에 등록이 안되어있으면 등록여부 조회
                else
                {
                    // A row without an nidx takes the customer fields. Search_Specialprice then
                    // loads any stored record for this product, customer and mode, so later edits
                    // update that record and do not insert a new one.
                    dtRow["ccode"] = drClice["code"];
                    dtRow["code1"] = drClice["code1"];
                    dtRow["comp_name"] = drClice["comp_name"];
                    Search_Specialprice(dtRow);
                }
            }
            else            // 3. 거래처찾기창에서 선택하지 않은 경우
            {
                this.dataGridSpecial.View.HideEditor();
            }

            // The margin is recomputed for the focused row, also when the find window was
            // cancelled.
            DispRealPercentage(dataGridSpecial.View.FocusedRowHandle);
            return;
        }

        /// <summary>
        /// 중복된 거래처 있는지 Check
        /// </summary>
        /// <returns>중복된 거래처가 있으면 False, 없으면 True</returns>
        private Boolean Check_CustomersCode(String _code)
        {
            // Linear scan comparing ccode as strings; it returns false at the first match. The
            // placeholder's empty ccode does not match a real customer code.
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                if (m_dtTable.Rows[i]["ccode"].ToString() == _code)     // 입력된 거래처 찾으면 리턴
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 등록여부 조회
        /// </summary>
        private void Search_Specialprice(DataRow dtRow)
        {
            string sSql = " select nidx, price, start_date, end_date from special_price ";
            // pcode and ccode are parsed as integers, so both must be set on the row.
            sSql += " where pcode = " + int.Parse(dtRow["pcode"].ToString());
            sSql += " and ccode = " + int.Parse(dtRow["ccode"].ToString());
            sSql += " and biztype = " + (int)m_BizMode;
            DataTable dt = GVar.Db.GetDataTable(sSql);
            // No stored record: savecheck becomes "False", and the next cell change on this row
            // inserts one.
            if (dt.Rows.Count == 0)
            {
                dtRow["savecheck"] = "False";
                return;
            }
            // Only the first matching record is used. Copying its nidx into the row turns later
            // edits into updates.
            DataRow specialPriceInfo = dt.Rows[0];
            dtRow["start_date"] = specialPriceInfo["start_date"];
            dtRow["end_date"] = specialPriceInfo["end_date"];
            dtRow["price"] = specialPriceInfo["price"];
            dtRow["nidx"] =  specialPriceInfo["nidx"];
            dtRow["savecheck"] = specialPriceInfo["nidx"];
        }

        /// <summary>
        /// 특별단가 그리드 내용입력 리스너 (Insert, Update)
        /// </summary>
        private void Grid_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // 특별단가정보 로우
            DataRow dtRow = m_dtTable.Rows[this.dataGridSpecial.GetListIndexByRowHandle(e.RowHandle)];
            
            // The row view is used only to write the old value back when the user cancels or the
            // save fails.
            System.Data.DataRowView dataView = dataGridSpecial.GetRow(e.RowHandle) as System.Data.DataRowView;

            Boolean isRegistered = false;   // ★★외부에서 거래처(CCode) 클릭으로 빈행추가 대신 에디터 데이터입력 부터 시작되는경우 신규에 Insert를 시키기 위함.(이전에는 ccode가 생성되있는 상태로 행상에 추가되서 에디터에서 값만 넣어주면됬다.)

            if (e.OldValue == e.Value)              // 데이터가 변경됬을때만 처리
                return;

            // With the edit lock on, every change asks for confirmation and shows the old value;
            // No restores it and nothing is saved.
            if (chkLock.IsChecked == true)
            {
                if (System.Windows.MessageBox.Show("정말 수정하시겠습니까?" + "\n" + "이전데이터:" + e.OldValue,
                                    "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    dataView.Row[e.Column.Name] = e.OldValue;
                    return;
                }
            }

            // isRegistered 여부에 따른 Ccode, PCode, price 값의 입력여부체크 ★★
            if (dtRow["nidx"].ToString() == "" || dtRow["nidx"].ToString() == String.Empty)       // 자료가 아직 특가에 등록이 안되어있으면 Insert
            {
                // An empty nidx means no SPECIAL_PRICE record exists yet, so this change is
                // inserted; otherwise it is updated.
                isRegistered = false;
            }
            else
            {
                isRegistered = true;
            }

             // 3-2. Insert모드 (단 데이터행이 비었다면 거래처에대한 내용이없기 때문에 Insert하지 않는다.)
             if (isRegistered == false)
             {
                // Both paths first need a customer. Without one, price and dates are reset, so a
                // value typed into the placeholder is discarded.
                if (dtRow["ccode"].ToString() == "" || dtRow["ccode"].ToString() == String.Empty)
                {
                    System.Windows.MessageBox.Show("거래처를 먼저 선택하여 주십시오!", "확인");
                    dtRow["price"] = 0;
                    dtRow["start_date"] = System.DBNull.Value;
                    dtRow["end_date"] = System.DBNull.Value;
                    return;
                }

                // Insert path: AssignData, then InsertRow. On failure only a message shows, and
                // the typed value stays in the row.
                if (!AssignData(dtRow))
                    return;

                if (!m_dbObject.InsertRow(dtRow))
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                    return;
                }
             }
             // 3-1. Update모드 (단 데이터행이 비었다면 거래처에대한 내용이없기 때문에 Update하지 않는다.)
             else
             {
                if (dtRow["ccode"].ToString() == "" || dtRow["ccode"].ToString() == String.Empty)
                {
                    System.Windows.MessageBox.Show("거래처를 먼저 선택하여 주십시오!", "확인");
                    dtRow["price"] = 0;
                    dtRow["start_date"] = System.DBNull.Value;
                    dtRow["end_date"] = System.DBNull.Value;
                    return;
                }

                if (!AssignData(dtRow))
                    return;
                // Update path: on failure the old value is written back into the row.
                if (!m_dbObject.UpdateRow(dtRow))
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                    dataView.Row[e.Column.Name] = e.OldValue;
                    return;
                }
            }
            
             // 특별단가 등록 안되있을시 Update에 필요한 PK값을 넣어준다
             dtRow["savecheck"] = dtRow["nidx"];

            // 3-3 역마진 붉은숫자 이벤트
            DispRealPercentage(e.RowHandle);

            // After a save the margin is recomputed and focus returns to the special-price grid.
            dataGridSpecial.View.Focus();
        }

        /// <summary>
        /// Selected Values ㅡ> dtRow 에 할당한다.
        /// </summary>
        /// <param name="dtRow"></param>
        /// <returns></returns>
        private Boolean AssignData(DataRow dtRow)
        {
            
            // Each column goes through ChangedAssign with its current value, plus biztype from
            // m_BizMode and the login user as creator and updater.
            TableBase.ChangedAssign (dtRow, "nidx"        , dtRow["nidx"]);
            TableBase.ChangedAssign (dtRow, "pcode"       , dtRow["pcode"]        );
            TableBase.ChangedAssign (dtRow, "ccode"       , dtRow["ccode"]      );
            TableBase.ChangedAssign (dtRow, "ocode"       , dtRow["ocode"]          );
            TableBase.ChangedAssign (dtRow, "biztype", (int)m_BizMode);
            TableBase.ChangedAssign(dtRow, "norm", dtRow["norm"])
                ;
            if (dtRow["buyprice"].ToString() == "" || dtRow["buyprice"].ToString() == String.Empty )  // 매입,매출가 비우면 테이블 유니크키 충돌방지를 위해 0입력.
                TableBase.ChangedAssign(dtRow, "buyprice",  0);
            else
                TableBase.ChangedAssign (dtRow, "buyprice"    , dtRow["buyprice"]         );

            if (dtRow["saleprice"].ToString() == "" || dtRow["saleprice"].ToString() == String.Empty )  // 매입,매출가 비우면 테이블 유니크키 충돌방지를 위해 0입력.
                TableBase.ChangedAssign(dtRow, "saleprice", 0);
            else
                 TableBase.ChangedAssign (dtRow, "saleprice"   , dtRow["saleprice"]      );


            // A blank special price is stored as 0, as blank purchase and sale prices are above.
            if (dtRow["price"].ToString() == "" || dtRow["price"].ToString() == String.Empty )
                TableBase.ChangedAssign(dtRow, "price", 0);
            else
                TableBase.ChangedAssign (dtRow, "price"       , dtRow["price"]        );

            TableBase.ChangedAssign (dtRow, "start_date"  , dtRow["start_date"]       );
            TableBase.ChangedAssign (dtRow, "end_date"  , dtRow["end_date"]       );

            TableBase.ChangedAssign(dtRow, "data_creator", GVar.LoginUser.UserCode); 
            TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);

            // Returns true to its callers.
            return true;
        }

        #endregion

        /// <summary>
        /// 상품 그리드 내용입력 리스너
        /// </summary>
        private void dataview_product_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {

            // 상품정보 로우
            DataRow dtRow = m_dtTable_Product.Rows[this.dataGridProduct.GetListIndexByRowHandle(e.RowHandle)];

            //에디터에서 넘어온 이벤트의 열 , 행 개체
            System.Data.DataRowView dataView = dataGridProduct.GetRow( e.RowHandle) as System.Data.DataRowView;

            if ( e.OldValue == e.Value ) // 데이터가 변경됬을때만 처리
                return;

            // Same edit-lock confirmation as the special-price grid; No restores the old value.
            if ( chkLock.IsChecked == true )
            {
                
                    if ( System.Windows.MessageBox.Show( "정말 수정하시겠습니까?" + "\n" + "이전데이터:" + e.OldValue,
                        "확인", MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.No )
                    {
                        dataView.Row[e.Column.Name] = e.OldValue;
                        return;
                    }
            }

            // 상품이 있으면
            if (dtRow["code"].ToString() != "" || dtRow["code"].ToString() != String.Empty)
            {
                // Product changes are saved with UpdateRow_Product on the special-price data
                // object. On failure the old value is written back.
                if (!AssignData_Product(dtRow))                 // 데이터입력 검사 수행
                    return;

                if (!m_dbObject.UpdateRow_Product(dtRow))
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                    dataView.Row[e.Column.Name] = e.OldValue;
                    return;
                }
                // After a save the margin is recomputed, the edited product becomes current, and
                // the special-price grid reloads, so its placeholder copies the new prices.
                DispRealPercentage_Product(e.RowHandle);
                m_Pcode = int.Parse(dtRow["code"].ToString());

                Search_Special();
                
            }
        }

        /// <summary>
        /// 상품 테이블의 Enter키 이벤트
        /// </summary>
        private void dataview_product_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab moves focus to the special-price grid only when that grid has rows.
            if (e.Key == Key.Tab)       // 탭키 ㅡ>  특별단가에 포커스, 특가항목이 있을경우에만 이동
            {
                if (m_dtTable.Rows.Count > 0)
                    dataGridSpecial.View.Focus();
            }
            
            // 엔터키를 눌럿을경우 에디팅 아이템 밸류를 '' 로 오버라이드 해준다.( 팝업을 다시보기 위함 )
            if (e.Key == Key.Return)
            {
                string strValue = string.Empty;
                string strRowValue = string.Empty;
                // Enter acts only on the name column, with the same reset trick as the
                // special-price grid.
                string[] arrFieldNames = new string[] { "name" };
                if (!arrFieldNames.Contains(dataGridProduct.CurrentColumn.FieldName))
                    return;

                if (dataGridProduct.GetFocusedValue() != null)
                    strRowValue = dataGridProduct.GetFocusedValue().ToString();
                if (dataGridProduct.View.ActiveEditor != null && dataGridProduct.View.ActiveEditor.EditValue != null)
                    strValue = dataGridProduct.View.ActiveEditor.EditValue.ToString();

                if (strRowValue == string.Empty && strValue == string.Empty)
                {
                    if (dataGridProduct.View.ActiveEditor != null)
                    {
                        dataGridProduct.View.ActiveEditor.EditValue = 1;       // 숫자 에던져서 초기화
                        dataGridProduct.View.ActiveEditor.EditValue = string.Empty;
                    }
                }
            }
        }

       
        /// <summary>
        ///  상품정보에서 엔터치면 (맞는 코드인지 체크하고, 돋보기 팝업창 호출. 아직 밸류는 널) 
        /// </summary>
        private void name_Validate_product(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            // 상품정보 로우
            DataRow dtRow = m_dtTable_Product.Rows[this.dataGridProduct.GetListIndexByRowHandle(this.dataGridProduct.View.FocusedRowHandle)];

            // The typed text seeds the product find window, limited to the selected office, and
            // adding new products is allowed.
            ProductFindWindow.Params param = new ProductFindWindow.Params(e.Value == null ? String.Empty : e.Value.ToString());
            param.Ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());   // 사업장코드
            param.IsAllowAddNew = true;

            IFindBox findBox = new ProductTable.DataFind();

            DataRow drClice = TableBase.ShowFindWindow(findBox, param, Window.GetWindow(this));
            if (drClice != null)
            {
                // 3-1. Grid에 상품 중복입력 불가.
                if (!this.Check_ProductCode(drClice["code"].ToString()))   
                {
                    // A product already in the grid is refused and the editor closes.
                    System.Windows.MessageBox.Show("이미 입력된 상품입니다", "확인");
                    this.dataGridProduct.View.HideEditor();
                    return;
                }
                // Filling the placeholder adds a new placeholder first, so a blank row stays at
                // the end.
                if (dtRow["code"].ToString() == "" || dtRow["code"].ToString() == String.Empty)       // 들어온 상품 내용이 하나도 없으면
                {
                    AddEmptyRow_Product();                                                              // 외부에 빈행하나 색성해줌
                }
                // 3-2. Clice(Product)에 렌더링                
                this.dataGridProduct.View.ActiveEditor.EditValue = drClice["name"];
                
                // 검색된 상품정보를 원본에 넣어준다
                dtRow["norm"] = drClice["norm"];
                
                // The found product's prices, code, name and office go into the row, so margin and
                // special prices can be computed from them.
                dtRow["buyprice"] = drClice["buyprice"];
                dtRow["saleprice"] = drClice["saleprice"];
                
                dtRow["code"] = drClice["code"];
                dtRow["name"] = drClice["name"];
                dtRow["ocode"] = drClice["ocode"];

                // code1 and code2 are stored under pcode1 and pcode2, the aliases the product
                // query uses.
                dtRow["pcode1"] = drClice["code1"];
                dtRow["pcode2"] = drClice["code2"];
                dtRow["pce_bcode1"] = drClice["pce_bcode1"];

                DispRealPercentage_Product(this.dataGridProduct.View.FocusedRowHandle);

                // 4. 상품 코드 조건을 1번째 조건으로 바인딩
                m_Pcode = int.Parse(drClice["code"].ToString());
                // The chosen product becomes current and its special prices are loaded.
                Search_Special();
            }
            else            // 3. 상품찾기창에서 선택하지 않은 경우
            {
                this.dataGridProduct.View.HideEditor();
            }
        }

        /// <summary>
        /// 중복된 상품코드가 있는지 Check
        /// </summary>
        /// <returns>중복된 상품코드가 있으면 False, 없으면 True</returns>
        private Boolean Check_ProductCode(String _code)
        {
            // Linear scan on code as strings; it returns false at the first match. The
            // placeholder's empty code never matches a real code.
            for (int i = 0; i < m_dtTable_Product.Rows.Count; i++)
            {
                if (m_dtTable_Product.Rows[i]["code"].ToString() == _code)     // 입력된 상품 찾으면 리턴
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 상품테이블에서 AssignData
        /// </summary>
        private Boolean AssignData_Product(DataRow dtRow)
        {
            // pcode is taken from the row's code column (product_m code), not from the pcode
            // column the query read from product_d.
            TableBase.ChangedAssign(dtRow, "pcode",dtRow["code"]);
            TableBase.ChangedAssign(dtRow, "ocode", dtRow["ocode"]);
            TableBase.ChangedAssign(dtRow, "norm", dtRow["norm"]);

            if (dtRow["buyprice"].ToString() == "" || dtRow["buyprice"].ToString() == String.Empty)  // 매입,매출가 비우면 테이블 유니크키 충돌방지를 위해 0입력.
                TableBase.ChangedAssign(dtRow, "buyprice", 0);
            else
                TableBase.ChangedAssign(dtRow, "buyprice", dtRow["buyprice"]);

            if (dtRow["saleprice"].ToString() == "" || dtRow["saleprice"].ToString() == String.Empty)  // 매입,매출가 비우면 테이블 유니크키 충돌방지를 위해 0입력.
                TableBase.ChangedAssign(dtRow, "saleprice", 0);
            else
                TableBase.ChangedAssign(dtRow, "saleprice", dtRow["saleprice"]); 
                
            // Only the updater is set; no creator is assigned for product edits.
            TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);


            return true;
        }

        /// <summary>
        /// 삭제버튼 클릭일 Delete수행
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
                // Deleting needs DEL authority, in addition to view authority.
                if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.DEL, false, true, true))
                    return;

                // A negative focused handle means no data row is focused.
                if (this.dataGridSpecial.View.FocusedRowHandle < 0)
                {
                    MjLib.MsgBox.ShowInformation("삭제할 대상이 없습니다.", "");
                    return;
                }

                DataDelete(dataGridSpecial.View.FocusedRowHandle);
        }

        /// <summary>
        /// 특별단가 삭제
        /// </summary>
        /// <returns></returns>
        private Boolean DataDelete(int _rowHandle)
        {
            // Maps the row handle to the special-price table row.
            DataRow dtRow = m_dtTable.Rows[this.dataGridSpecial.GetListIndexByRowHandle(_rowHandle)];

            // Only rows with a stored record (non-empty nidx) can be deleted.
            if (dtRow["nidx"].ToString() != string.Empty || dtRow["nidx"].ToString() != "")
            {
                // Answering No returns false and nothing is deleted.
                if (MjLib.MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "특별 단가 삭제") == System.Windows.MessageBoxResult.No)
                    return false;

                // A failed DeleteRow returns false and leaves the row unchanged.
                if (!m_dbObject.DeleteRow(dtRow["nidx"].ToString()))
                {
                    dataGridSpecial.View.Focus();
                    return false;
                }
                // 삭제하면 form을 비운다.
                dtRow["nidx"] = System.DBNull.Value;
                // The row drops back to the unregistered state but keeps its customer, so a later
                // edit inserts a new record.
                dtRow["price"] = 0;
                dtRow["spPercentage"] = System.DBNull.Value;
                dtRow["start_date"] = System.DBNull.Value;
                dtRow["end_date"] = System.DBNull.Value;
                dtRow["savecheck"] = "False";
                DispRealPercentage(_rowHandle);
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                dataGridSpecial.View.Focus();
            }
            else
            {
                // A row without a record only shows a notice; the method still returns true.
                MjLib.MsgBox.ShowInformation("특별단가이 등록되지 않은 행입니다.", "");
                dataGridSpecial.View.Focus();
            }
            return true;
        }

        /// <summary>
        /// 역마진 퍼센티지 표시
        /// </summary>
        /// ( 특별단가 - 매입가 ) / 특별단가 * 100
        private void DispRealPercentage(int _Row)
        {
            // Reads the special-price row for the handle.
            DataRow dtRow = m_dtTable.Rows[this.dataGridSpecial.GetListIndexByRowHandle(_Row)];

            double dBPrice = 0;
            double dSPrice = 0;
            if (dtRow["buyprice"].ToString() != "" || dtRow["buyprice"].ToString() != String.Empty)
            {
                dBPrice = double.Parse(dtRow["buyprice"].ToString());
            }
            if (dtRow["saleprice"].ToString() != "" || dtRow["saleprice"].ToString() != String.Empty)
            {
                dSPrice = double.Parse(dtRow["saleprice"].ToString());
            }
            // price is parsed without a blank check; blank prices are stored as 0 by AssignData
            // and when rows are reset.
            double dPPrice = double.Parse(dtRow["price"].ToString());

            // Margin of the special price over purchase: price 900, buyprice 800 gives
            // (900-800)/900*100 = 11.11; price 700 gives -14.29, a negative margin.
            double fTot = ((dPPrice - dBPrice) / dPPrice)* 100 ;

            // Price 0 gives NaN (0/0) or an infinity, so the cell is left empty.
            if (!double.IsNaN(fTot) && !double.IsInfinity(fTot))
            {
                dtRow["spPercentage"] = fTot;
            }
            else
            {
                dtRow["spPercentage"] = System.DBNull.Value;
            }
        }

        /// <summary>
        /// 상품검색 이벤트
        /// </summary>
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // 1. 상품대분류검색창 띄우기
            ProductCategoryPopUpWindow win = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            // The category popup is owned by this screen's owner. On OK the chosen sub-category
            // goes into the combo and the product grid is queried again.
            win.Owner = this.Owner;
            if (win.ShowDialog() == true)
            {
                // 2. 상품중분류 설정
                cmbProduct.SelectedValue = win.Code2_Sub_Result;
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// 상품테이블에 마진율(pPercentage) 컬럼을 추가해 계산한다.
        /// </summary>
        private void setpPercentage(System.Data.DataTable Table)
        {
            // Adds the column, so it must run only on a freshly loaded table; Search_Product calls
            // it right after each query.
            Table.Columns.Add("pPercentage", typeof(double));
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                double dBPrice = 0;
                double dSPrice = 0;
                if (Table.Rows[i]["buyprice"].ToString() != String.Empty || Table.Rows[i]["buyprice"].ToString() != "")
                {
                    dBPrice = double.Parse(Table.Rows[i]["buyprice"].ToString());
                }
                if (Table.Rows[i]["saleprice"].ToString() != String.Empty || Table.Rows[i]["saleprice"].ToString() != "")
                {
                    dSPrice = double.Parse(Table.Rows[i]["saleprice"].ToString());
                }

                //  역마진 게산식 
                double fTot = ((dSPrice - dBPrice) / dSPrice) * 100;

                // Sale margin: saleprice 1000, buyprice 800 gives (1000-800)/1000*100 = 20.
                // Saleprice 0 gives NaN or an infinity, so the cell is left empty.
                if (!double.IsNaN(fTot) && !double.IsInfinity(fTot))
                {
                    Table.Rows[i]["pPercentage"] = fTot;
                }
                else
                {
                    Table.Rows[i]["pPercentage"] = System.DBNull.Value;
                }
            }
        }
        /// <summary>
        /// 특가에서 역마진을 계산해준다.
        /// </summary>
        private void setspPercentage(System.Data.DataTable Table)
        {
            // Same formula as DispRealPercentage, applied to every row right after Search_Special
            // loads the table.
            Table.Columns.Add("spPercentage", typeof(double));
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                double dBPrice = 0;
                double dSPrice = 0;
                if (Table.Rows[i]["buyprice"].ToString() != String.Empty || Table.Rows[i]["buyprice"].ToString() != "")
                {
                    dBPrice = double.Parse(Table.Rows[i]["buyprice"].ToString());
                }
                if (Table.Rows[i]["saleprice"].ToString() != String.Empty || Table.Rows[i]["saleprice"].ToString() != "")
                {
                    dSPrice = double.Parse(Table.Rows[i]["saleprice"].ToString());
                }
                double dPPrice = double.Parse(Table.Rows[i]["price"].ToString());

                double fTot = ((dPPrice - dBPrice) / dPPrice)* 100 ;

                if (!double.IsNaN(fTot) && !double.IsInfinity(fTot))
                {
                    Table.Rows[i]["spPercentage"] = fTot;
                }
                else
                {
                    Table.Rows[i]["spPercentage"] = System.DBNull.Value;
                }
            }
        }

        /// <summary>
        /// 수정잠금 체크박스 상태를 저장한다.
        /// </summary>
        private void chkLock_Click(object sender, RoutedEventArgs e)
        {
            // Saved per mode. The lock only adds the confirmation prompt on cell changes.
            m_cfgForm.SetValue("chkLock" + m_BizMode.ToString(), chkLock.IsChecked.ToString());             // (키값, void)            
        }

        /// <summary>
        /// 해당 상품만 체크박스 상태를 저장하고 다시 조회한다.
        /// </summary>
        private void chkPrice_Click(object sender, RoutedEventArgs e)
        {
            // Saved per mode, then the special-price grid reloads. When checked, only customers
            // with a stored record (nidx not null) are listed.
            m_cfgForm.SetValue("chkPrice" + m_BizMode.ToString(), chkPrice.IsChecked.ToString());             // (키값, void)
            Search_Special();
        }

        /// <summary>
        /// 공통 검색창에서 이벤트
        /// </summary>
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            // The product search box runs a query through the query button.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 사업장콤보박스에서 changed시
        /// </summary>
        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes with no removed item are ignored, such as the first assignment in
            // Window_Loaded; later office changes reload the product grid.
            if (e.RemovedItems.Count == 0)
                return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 상품 종류 콤보박스에서 changed시
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
            if (cmbProduct.SelectedValue != null)
            {
                // The chosen category is saved per mode.
                m_cfgForm.SetValue("cmbProduct" + m_BizMode, cmbProduct.SelectedValue.ToString());
            }
            else
            {
                // A null selection saves the value of the mode-less cmbProduct key, or "-1".
                m_cfgForm.SetValue("cmbProduct" + m_BizMode, m_cfgForm.GetValue("cmbProduct", "-1"));
            }
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// 상품정보 테이블에서 행 클릭시 의 이벤트Hander 
        /// </summary>
        private void dataGridProduct_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            // Changes that arrive without a routed event are ignored.
            if (e.RoutedEvent == null)
                return;

            DataRowView dr = e.NewItem as DataRowView;
            // A row without a code, such as the placeholder, sets -1; with no rows returned,
            // Search_Special then clears the product labels.
            if (dr != null && dr.Row["code"].ToString() != "")
                m_Pcode = int.Parse(dr.Row["code"].ToString());
            else
                m_Pcode = -1;      // 상품코드가 없으면 초기화
            Search_Special();
        }
        
        /// <summary>
        /// 특별단가 복사 
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copying needs a loaded special-price table.
            if (m_dtTable.Rows.Count < 0)
            {
                MjLib.MsgBox.ShowInformation("먼저 특별단가 조회 후 [복사]가능합니다.", "");
                return;
            }
            bool bIn = false;
            
            // Searches for at least one row with a stored record; without one there is nothing to
            // copy.
            for(int i=0;i<m_dtTable.Rows.Count;i++) 
            {
                if (m_dtTable.Rows[i]["nidx"].ToString() != null && m_dtTable.Rows[i]["nidx"].ToString() != "")
                {
                    bIn = true;
                    break;
                }
            }
            if (bIn == false)
            {
                MjLib.MsgBox.ShowInformation("복사할 특별단가가 한건도 없습니다.", "");
                return;
            }
            
            // 복사할 상품이 없는경우
            if (this.dataGridProduct.GetCellValue(this.dataGridProduct.View.FocusedRowHandle, "code") == null)
                return;

            // 1. 복사할 상품 코드
            string sName = this.dataGridProduct.GetCellValue(this.dataGridProduct.View.FocusedRowHandle, "name").ToString();
            // The focused product's name and code, and the selected office, identify the copy
            // source.
            int nPcode = int.Parse(this.dataGridProduct.GetCellValue(this.dataGridProduct.View.FocusedRowHandle, "code").ToString());

            // 2. 사업장 코드
            int nOcode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());
            
            // 3. 복사창 팝업
            SpecialpriceProductCopyWindow win = new SpecialpriceProductCopyWindow(m_BizMode, this.m_dtTable, sName, nPcode, nOcode);
            // The copy window gets the current special-price table together with the product name,
            // code and office, and opens as a modal dialog.
            win.Owner = this.Owner;
            win.ShowDialog();
        }

        // 역마진 : 상품리스트(퍼센트표시)
        private void DispRealPercentage_Product(int _Row)
        {
            // Recomputes pPercentage for one product row with the same formula as setpPercentage.
            DataRow dtRow = m_dtTable_Product.Rows[this.dataGridProduct.GetListIndexByRowHandle(_Row)];

            double dBPrice = 0;
            double dSPrice = 0;
            if (dtRow["buyprice"].ToString() != "" || dtRow["buyprice"].ToString() != String.Empty)
            {
                dBPrice = double.Parse(dtRow["buyprice"].ToString());
            }
            if (dtRow["saleprice"].ToString() != "" || dtRow["saleprice"].ToString() != String.Empty)
            {
                dSPrice = double.Parse(dtRow["saleprice"].ToString());
            }

            double fTot = ((dSPrice - dBPrice) / dSPrice) * 100 ;
                
            if (!double.IsNaN(fTot) && !double.IsInfinity(fTot))
            {
                dtRow["pPercentage"] = fTot;
            }
            else
            {
                dtRow["pPercentage"] = System.DBNull.Value;
            }
        }

        /// <summary>
        /// 상품정보 DataGrid에서 마지막 행(빈행)을 항상 최하단에 배치시키기
        /// </summary>
        private void dataGridProduct_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
        {
            // The last row of the product table is the placeholder added after each query.
            int nLastIndex = m_dtTable_Product.Rows.Count - 1;

            // Assumes the pair is handled; pairs without the placeholder fall back to the default
            // comparison below.
            e.Handled = true;

            if (e.ListSourceRowIndex1 == nLastIndex)
            {
                // If the first row is the placeholder, it sorts after the other row: 1 for
                // ascending, -1 for descending, so it stays at the bottom in both orders.
                e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? 1 : -1;
            }
            else if (e.ListSourceRowIndex2 == nLastIndex)
            {
                e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? -1 : 1;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// 특별단가정보 DataGrid에서 마지막 행(빈행)을 항상 최하단에 배치시키기
        /// </summary>
        private void dataGridSpecial_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
        {
            int nLastIndex = m_dtTable.Rows.Count - 1; // NewItemRow 앞의 행(=DataRow)인 EmptyRow의 번호

            e.Handled = true;

            // Same rule as the product grid: the placeholder row is placed last in either sort
            // order.
            if (e.ListSourceRowIndex1 == nLastIndex)
            {
                e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? 1 : -1;
            }
            else if (e.ListSourceRowIndex2 == nLastIndex)
            {
                e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? -1 : 1;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// 거래처 검색창에서 이벤트
        /// </summary>
        private void searchManageBox_Customers_Query(object sender, EventArgs e)
        {
            // The customer search box reloads only the special-price grid, for the current
            // product.
            Search_Special();
        }
    }
}
