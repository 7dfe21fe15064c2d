/*
 * Shows one customer's pricing conditions in read-only form: its header data, its per-category
 * discount rates, its special unit prices and special discounts, and the multi-price tier prices
 * assigned to it for buying and selling. Choosing a customer in fbCustomers, or pressing the query
 * button, runs RefreshData. That loads the customer row first and stores its office and buy/sale
 * tier numbers in fields, and the multi-price query then reads those fields. Choosing a product in
 * fbProduct reruns only the three product-level queries, filtered to that product. Clearing the
 * customer resets the header fields, the stored keys and every loaded table.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using J3Main.DbObject;
using J3Main.UserControls;
using J3Main.Modules;
using MjWpfControls;
using MjLib;
using MjWpfForms;

using DevExpress.Xpf;
using DevExpress.Xpf.Grid;
using DevExpress.Data;
using System.Windows.Input;
using System.Data;

namespace J3Main {
    /// <summary>
    /// CustPriceConditionUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class CustPriceConditionUC : MdiChildCommon {

        /// <summary>
        /// Each table below is disposed and replaced on every refresh, and is also the ItemsSource
        /// of its grid, except the customer table, which only feeds the header text boxes.
        /// </summary>
        private DataTable m_dtTable_Cust;
        private DataTable m_dtTable_Category_Dc;
        private DataTable m_dtTable_Special_P;
        private DataTable m_dtTable_Special_D;
        private DataTable m_dtTable_Mutil_P;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        private FindSetupWindow m_FindSetupWindow = null;

        /// <summary>
        /// Office code of the loaded customer; -1 means no customer is loaded. The multi-price
        /// query joins product_d on this value.
        /// </summary>
        private int m_iOcode = -1;
        /// <summary>
        /// Multi-price tier numbers (buy_price_no / sale_price_no) of the loaded customer, used as
        /// multi_price.seq filters; -1 when nothing is loaded.
        /// </summary>
        private int m_iMutilSeq_Buy = -1;
        private int m_iMutilSeq_Sale = -1;

        public CustPriceConditionUC() {
            InitializeComponent();

            // The form settings come first because the grid settings and the find window's
            // settings are keyed by the form settings' ID.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID(), BizConfigLocation.UserConfig) );
        }

        private void Window_Loaded( object sender, RoutedEventArgs e ) {
            // If the shared load step fails, the window closes before any grid is formatted.
            if ( LoadedCommon( m_cfgForm ) == false ) {
                Close();
                return;
            }

            InitSpread();

            // Restores the expander states saved by the expander handlers at the end of the file;
            // a missing key defaults to expanded. bool.Parse throws on any stored text other than
            // True/False.
            expander1.IsExpanded = bool.Parse(m_cfgForm.GetValue("expander1", true.ToString()));
            expander2.IsExpanded = bool.Parse(m_cfgForm.GetValue("expander2", true.ToString()));
            expander3.IsExpanded = bool.Parse(m_cfgForm.GetValue("expander3", true.ToString()));
        }

        /// <summary>
        /// 그리드 관련 초기화
        /// </summary>
        private void InitSpread() {
            InitSpread_Category_Dc();
            InitSpread_Special_P();
            InitSpread_Special_D();
            InitSpread_Mutil_P();

            // 매입단가 숨길때
            if (!GVar.Auth.IsShowBuyPrice) {
                GridColumn gc = dataGrid_SP.Columns.GetColumnByFieldName("buyprice");
                gc.Visible = false;
                gc.ShowInColumnChooser = false;

                gc = dataGrid_SD.Columns.GetColumnByFieldName("buyprice");
                gc.Visible = false;
                gc.ShowInColumnChooser = false;

                gc = dataGrid_MP.Columns.GetColumnByFieldName("buyprice");
                gc.Visible = false;
                gc.ShowInColumnChooser = false;
            }
        }

        /// <summary>
        /// 품목별 할인율 그리드 포맷 정보
        /// </summary>
        private void InitSpread_Category_Dc() {
            dataGrid_CD.SetMjStyle(m_cfgGrid, this);
            // The category discount is shown as a percent with two decimals.
            dataGrid_CD.SetColumnTypePercent("dc", 2);
        }

        /// <summary>
        /// 거래처별 품목단가 그리드 포맷 정보
        /// </summary>
        private void InitSpread_Special_P() {
            dataGrid_SP.SetMjStyle(m_cfgGrid, this);
            // Price columns use the decimal count from the database configuration, the same count
            // CalcPrice rounds percent-based prices to.
            dataGrid_SP.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_SP.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_SP.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true, false, true);
        }

        /// <summary>
        /// 거래처별 할인율 그리드 포맷 정보
        /// </summary>
        private void InitSpread_Special_D() {
            dataGrid_SD.SetMjStyle(m_cfgGrid, this);
            dataGrid_SD.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_SD.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_SD.SetColumnTypeNumber("dc", 2, true, false, true);
        }

        /// <summary>
        /// 적용다중단가 그리드 포맷 정보
        /// </summary>
        private void InitSpread_Mutil_P() {
            // The price_cal_* and percent_* columns are not stored values; SetMutilPrice fills
            // them for each row after the multi-price query runs.
            dataGrid_MP.SetMjStyle(m_cfgGrid, this);
            dataGrid_MP.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("price_buy", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("price_cal_buy", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("percent_buy", 2, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("price_sale", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("price_cal_sale", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGrid_MP.SetColumnTypeNumber("percent_sale", 2, true, false, true);
        }

        /// <summary>
        /// The view permission is checked once the window has rendered. Without it the window
        /// closes, even though Window_Loaded has already run.
        /// </summary>
        private void Window_ContentRendered( object sender, EventArgs e ) {
            // 보기 권한 체크
            if ( !GVar.Auth.CheckAuth( this.GetType().Name, J3Main.DbObject.AuthorityType.VIEW_OR_USE, false, true, true ) ) {
                Close();
            }
        }

        private void Window_Closing( object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e ) {
            // The find-settings window created in the constructor is closed together with this
            // form.
            m_FindSetupWindow.Close();

            ClosingCommon( m_cfgForm );

            // Only the category-discount grid's layout is saved here.
            dataGrid_CD.MjSaveLayout();
        }

        #region [Util Function]
        #region [Shortcut Key 관련]
        private void Window_PreviewKeyDown( object sender, KeyEventArgs e ) {
            // F5 조회
            if ( e.Key == Key.F5 && e.KeyboardDevice.Modifiers == ModifierKeys.None ) {
                ControlsUtil.PerformClick( btnQuery );
                e.Handled = true;
            }
            // ESC 닫기
            else if ( e.Key == Key.Escape && e.KeyboardDevice.Modifiers == ModifierKeys.None ) {
                ControlsUtil.PerformClick( btnClose );
                e.Handled = true;
            }
        }
        #endregion

        private void btnClose_Click( object sender, RoutedEventArgs e ) {
            Close();
        }
        #endregion

        #region [Find Box 관련]
        /// <summary>
        /// A successful find with a non-empty code loads everything. A find that succeeds with an
        /// empty code, or fails, resets the header and empties every table already loaded; tables
        /// still null stay null.
        /// </summary>
        private void fbCustomers_AfterFind( object sender, bool succ ) {
            if ( succ ) {
                if (fbCustomers.Code == null || fbCustomers.Code == "")
                {
                    ClearLoadData();

                    if (m_dtTable_Cust != null)
                    {
                        m_dtTable_Cust.Clear();
                    }

                    if (m_dtTable_Category_Dc != null)
                    {
                        m_dtTable_Category_Dc.Clear();
                    }

                    if (m_dtTable_Special_P != null)
                    {
                        m_dtTable_Special_P.Clear();
                    }

                    if (m_dtTable_Special_D != null)
                    {
                        m_dtTable_Special_D.Clear();
                    }

                    if (m_dtTable_Mutil_P != null)
                    {
                        m_dtTable_Mutil_P.Clear();
                    }
                }
                else
                {
                    RefreshData();
                }
            }
            else
            {
                ClearLoadData();

                if (m_dtTable_Cust != null)
                {
                    m_dtTable_Cust.Clear();
                }

                if (m_dtTable_Category_Dc != null)
                {
                    m_dtTable_Category_Dc.Clear();
                }

                if (m_dtTable_Special_P != null)
                {
                    m_dtTable_Special_P.Clear();
                }

                if (m_dtTable_Special_D != null)
                {
                    m_dtTable_Special_D.Clear();
                }

                if (m_dtTable_Mutil_P != null)
                {
                    m_dtTable_Mutil_P.Clear();
                }
            }
        }

        private void fbProduct_AfterFind(object sender, bool succ) {
            // Reruns only the product-level queries, and only when a customer is selected. The
            // header and category discounts do not depend on the product. The succ flag is not
            // checked: HasProductCode decides whether the product filter applies, so clearing the
            // product lists all products again.
            if (fbCustomers.Code != null && fbCustomers.Code != "") {
                RefreshData_Special_P();
                RefreshData_Special_D();
                RefreshData_Mutil();
            }
        }
        #endregion

        #region [조회버튼 관련]
        /// <summary>
        /// Resets the header text boxes, with the discount rates set to "0", and sets the stored
        /// keys back to -1. After this a multi-price query filters on office -1 and tier -1.
        /// </summary>
        private void ClearLoadData() {
            txtCode1.Text = "";
            txtCode2.Text = "";
            txtCompName.Text = "";
            txtCompAlias.Text = "";
            txtBiztype.Text = "";
            txtOffice.Text = "";
            txtVattype.Text = "";
            txtBuyDcrate.Text = "0";
            txtBuyMutilSeq.Text = "";
            txtSaleDcrate.Text = "0";
            txtSaleMutilSeq.Text = "";

            m_iOcode = -1;
            m_iMutilSeq_Buy = -1;
            m_iMutilSeq_Sale = -1;

            // With no customer loaded, the panels use the sale background.
            SetDocumentBack(1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            // Without a customer code, the form is reset as in fbCustomers_AfterFind and the user
            // is told to pick a customer; no query runs.
            if (fbCustomers.Code == null || fbCustomers.Code == "") {
                ClearLoadData();

                if (m_dtTable_Cust != null) {
                    m_dtTable_Cust.Clear();
                }

                if (m_dtTable_Category_Dc != null) {
                    m_dtTable_Category_Dc.Clear();
                }

                if (m_dtTable_Special_P != null) {
                    m_dtTable_Special_P.Clear();
                }

                if (m_dtTable_Special_D != null) {
                    m_dtTable_Special_D.Clear();
                }

                if (m_dtTable_Mutil_P != null) {
                    m_dtTable_Mutil_P.Clear();
                }

                MessageBox.Show("거래처를 선택하여주십시오!", "확인");
                return;
            }

            RefreshData();
        }

        /// <summary>
        /// 거래처 코드 (숫자가 아니면 -1)
        /// </summary>
        private long GetCustCode() {
            // A code that is not a whole number, for example "A12", gives -1, so the queries
            // filter on code -1 instead of failing to build.
            long lCode = 0;
            if (long.TryParse(fbCustomers.Code, out lCode)) {
                return lCode;
            }
            return -1;
        }

        private bool HasProductCode() {
            int iCode = 0;
            // Non-numeric codes, "0" and negative values all count as no product. Only a positive
            // integer code is put into the SQL filters.
            return int.TryParse(fbProduct.Code, out iCode) && iCode > 0;
        }

        private void RefreshData() {
            // The order matters: RefreshData_Cust sets m_iOcode and the tier numbers that
            // RefreshData_Mutil builds its query from. Run later, that query would use the
            // previous customer's values.
            RefreshData_Cust();
            RefreshData_Category_Dc();
            RefreshData_Special_P();
            RefreshData_Special_D();
            RefreshData_Mutil();
        }

        private void RefreshData_Cust() {
            string sQry = string.Empty;

            sQry = "";
            sQry += " SELECT ";
            sQry += " a.code, a.code1, a.code2,  ";
            sQry += " a.comp_name, a.comp_alias,  ";
            sQry += " a.biztype, ";
            // SWITCH turns the numeric business and VAT type codes into display labels. A code
            // outside the listed values gets no label.
            sQry += " SWITCH(a.biztype = 0, '매입처',a.biztype = 1, '매출처',a.biztype = 2, '매입/매출처') as bizname, ";
            sQry += " b.comp_name as officename,  ";
            sQry += " a.vattype, ";
            sQry += " SWITCH(a.vattype = 0, '계산안함',a.vattype = 1, '부가세포함',a.vattype = 2, '부가세별도',a.vattype = 3, '영세율') as vatname, ";
            sQry += " a.buy_dcrate, a.sale_dcrate, a.ocode, a.buy_price_no, a.sale_price_no, a.biztype";
            sQry += " FROM customers AS a ";
            // The inner join with offices means a customer whose ocode has no office row comes
            // back empty, and the form is then reset.
            sQry += " INNER JOIN offices AS b ON a.ocode = b.code ";
            sQry += " where ";
            sQry += " a.code = " + GetCustCode();

            if (m_dtTable_Cust != null) {
                // The previous result is disposed before the new one replaces it.
                m_dtTable_Cust.Dispose();
            }

            m_dtTable_Cust = GVar.Db.GetDataTable(sQry);

            if (m_dtTable_Cust.Rows.Count > 0) {
                // biztype 0 shows only the buy group, 1 shows only the sale group, and any other
                // value shows both. The panel background follows the same choice through
                // SetDocumentBack.
                if (int.Parse(m_dtTable_Cust.Rows[0]["biztype"].ToString()) == 0) {
                    GrpBuy.Visibility = Visibility.Visible;
                    GrpSale.Visibility = Visibility.Collapsed;
                    SetDocumentBack(0);
                }
                else if (int.Parse(m_dtTable_Cust.Rows[0]["biztype"].ToString()) == 1) {
                    GrpBuy.Visibility = Visibility.Collapsed;
                    GrpSale.Visibility = Visibility.Visible;
                    SetDocumentBack(1);
                }
                else {
                    GrpBuy.Visibility = Visibility.Visible;
                    GrpSale.Visibility = Visibility.Visible;
                    SetDocumentBack(2);
                }

                txtCode1.Text = m_dtTable_Cust.Rows[0]["code1"].ToString();
                txtCode2.Text = m_dtTable_Cust.Rows[0]["code2"].ToString();
                txtCompName.Text = m_dtTable_Cust.Rows[0]["comp_name"].ToString();
                txtCompAlias.Text = m_dtTable_Cust.Rows[0]["comp_alias"].ToString();
                txtBiztype.Text = m_dtTable_Cust.Rows[0]["bizname"].ToString();
                txtOffice.Text = m_dtTable_Cust.Rows[0]["officename"].ToString();
                txtVattype.Text = m_dtTable_Cust.Rows[0]["vatname"].ToString();

                // int.Parse throws if ocode or the tier numbers are null in the row.
                m_iOcode = int.Parse(m_dtTable_Cust.Rows[0]["ocode"].ToString());

                txtBuyDcrate.Text = m_dtTable_Cust.Rows[0]["buy_dcrate"].ToString();
                txtSaleDcrate.Text = m_dtTable_Cust.Rows[0]["sale_dcrate"].ToString();

                m_iMutilSeq_Buy = int.Parse(m_dtTable_Cust.Rows[0]["buy_price_no"].ToString());
                m_iMutilSeq_Sale = int.Parse(m_dtTable_Cust.Rows[0]["sale_price_no"].ToString());

                // The tier names shown come from MultpriceTable, looked up by business mode and
                // tier number.
                txtBuyMutilSeq.Text = MultpriceTable.GetMultiPriceName(BizMode.BUY, m_iMutilSeq_Buy);
                txtSaleMutilSeq.Text = MultpriceTable.GetMultiPriceName(BizMode.SALE, m_iMutilSeq_Sale);
            }
            else {
                // No matching customer row: the header is cleared and the stored keys go back to
                // -1 before the later queries run.
                ClearLoadData();
            }
        }

        private void RefreshData_Category_Dc() {
            string sQry = string.Empty;

            sQry = "";
            sQry += " select ";
            sQry += " a.prod_cate_code, b.name, a.dc, a.remarks ";
            sQry += " from ";
            sQry += " product_category_dc as a ";
            sQry += " inner join product_category as b on a.prod_cate_code = b.code ";
            sQry += " where ";
            // Rows are filtered only by customer and listed in category-code order. The inner join
            // drops discounts whose category no longer exists.
            sQry += " ccode = " + GetCustCode();
            sQry += " order by a.prod_cate_code ";

            if (m_dtTable_Category_Dc != null) {
                m_dtTable_Category_Dc.Dispose();
            }

            m_dtTable_Category_Dc = GVar.Db.GetDataTable(sQry);

            dataGrid_CD.ItemsSource = m_dtTable_Category_Dc;
        }

        private void RefreshData_Special_P() {
            string sQry = string.Empty;

            sQry = "";
            sQry += " select ";
            sQry += " p.code1, p.code2, p.name, p.norm, p.pce_bcode1, ";
            sQry += " d.buyprice, d.saleprice, a.start_date, a.end_date, a.price ";
            sQry += " from  ";
            sQry += " special_price as a ";
            sQry += " inner join customers as b on a.ccode = b.code ";
            sQry += " inner join product_m as p on p.code = a.pcode ";
            // product_d is joined on the customer's own office (b.ocode), so buyprice and
            // saleprice are that office's prices. Special prices for products with no product_d
            // row for that office do not appear.
            sQry += " inner join product_d as d on p.code = d.pcode and b.ocode = d.ocode ";
            sQry += " where ";
            sQry += " a.ccode = " + GetCustCode();

            // fbProduct.Code is added to the SQL only after HasProductCode has confirmed it is a
            // positive integer.
            if (HasProductCode()) {
                sQry += " AND a.pcode = " + fbProduct.Code;
            }

            sQry += " ORDER BY p.code";

            if (m_dtTable_Special_P != null) {
                m_dtTable_Special_P.Dispose();
            }

            m_dtTable_Special_P = GVar.Db.GetDataTable(sQry);

            dataGrid_SP.ItemsSource = m_dtTable_Special_P;
        }

        private void RefreshData_Special_D() {
            string sQry = string.Empty;

            sQry = "";
            sQry += " select ";
            sQry += " p.code1, p.code2, p.name, p.norm, p.pce_bcode1, ";
            sQry += " d.buyprice, d.saleprice, a.start_date, a.end_date, a.dc ";
            sQry += " from  ";
            sQry += " special_dc as a ";
            sQry += " inner join customers as b on a.ccode = b.code ";
            sQry += " inner join product_m as p on p.code = a.pcode ";
            // Same office-specific join as the special-price query, here with the special discount
            // rate (dc) instead of a price.
            sQry += " inner join product_d as d on p.code = d.pcode and b.ocode = d.ocode ";
            sQry += " where ";
            sQry += " a.ccode = " + GetCustCode();

            if (HasProductCode()) {
                sQry += " AND a.pcode = " + fbProduct.Code;
            }

            sQry += " ORDER BY p.code";

            if (m_dtTable_Special_D != null) {
                m_dtTable_Special_D.Dispose();
            }

            m_dtTable_Special_D = GVar.Db.GetDataTable(sQry);

            dataGrid_SD.ItemsSource = m_dtTable_Special_D;
        }

        private void RefreshData_Mutil() {
            string sQry = string.Empty;

            sQry = "";
            // The outer level groups by product and sums, so each product ends up as one row
            // holding both its buy and its sale tier values. The zero columns and empty-string
            // columns are placeholders that SetMutilPrice fills.
            sQry += " select ";
            sQry += " a.code1, a.code2, a.name, a.norm, a.pce_bcode1, a.buyprice, a.saleprice, a.baseprice, ";
            sQry += " sum(a.price_type_buy) as price_type_buy,  ";
            sQry += " sum(a.price_buy) as price_buy,  ";
            sQry += " 0 as price_cal_buy,  ";
            sQry += " '' as price_type_buy_name, 0 as percent_buy,  ";
            sQry += " sum(a.price_type_sale) as price_type_sale,  ";
            sQry += " sum(a.price_sale) as price_sale,  ";
            sQry += " 0 as price_cal_sale,  ";
            sQry += " '' as price_type_sale_name, 0 as percent_sale ";
            sQry += " from  ";
            sQry += " (  ";
            sQry += " select   ";
            // The middle level moves each row's price_type and price into either the buy columns
            // (biztype 0) or the sale columns (biztype 1), with 0 in the other pair. Example: buy
            // row type 1 price 100 plus sale row type 2 price 120 for one product gives
            // price_type_buy 1, price_buy 100, price_type_sale 2, price_sale 120 after the sum.
            sQry += " a.code1, a.code2, a.name, a.norm, a.pce_bcode1, a.buyprice, a.saleprice, a.baseprice, a.biztype,   ";
            sQry += " IIF(a.biztype = 0, a.price_type,0) as price_type_buy,  ";
            sQry += " IIF(a.biztype = 1 ,a.price_type,0) as price_type_sale, ";
            sQry += " IIF(a.biztype = 0 ,a.price,0) as price_buy, ";
            sQry += " IIF(a.biztype = 1 ,a.price,0) as price_sale ";
            sQry += " from  ";
            sQry += " (";
            sQry += " select ";
            sQry += " p.code1, p.code2, p.name, p.norm, p.pce_bcode1, d.buyprice, d.saleprice, d.baseprice, ";
            sQry += " a.biztype, a.price_type, a.price ";
            sQry += " from  ";
            sQry += " ((multi_price as a ";
            sQry += " inner join product_m as p on p.code = a.pcode) ";
            // The product prices come from the loaded customer's office (m_iOcode), not from a
            // join on customers as in the special-price queries.
            sQry += " inner join product_d as d on (p.code = d.pcode and d.ocode = " + m_iOcode + "))";
            // The buy half takes only the customer's buy tier (m_iMutilSeq_Buy). A product with no
            // sale-tier row still appears, with sale type 0 and price 0.
            sQry += " where a.biztype = 0 and a.seq = " + m_iMutilSeq_Buy;

            if (HasProductCode()) {
                sQry += " AND a.pcode = " + fbProduct.Code;
            }

            sQry += " union all ";
            sQry += " select ";
            sQry += " p.code1, p.code2, p.name, p.norm, p.pce_bcode1, d.buyprice, d.saleprice, d.baseprice, ";
            sQry += " a.biztype, a.price_type, a.price ";
            sQry += " from  ";
            sQry += " ((multi_price as a ";
            sQry += " inner join product_m as p on p.code = a.pcode) ";
            sQry += " inner join product_d as d on (p.code = d.pcode and d.ocode = " + m_iOcode + "))";
            // The sale half takes only the customer's sale tier. The product filter has to be
            // added to both halves of the UNION ALL.
            sQry += " where a.biztype = 1 and a.seq = " + m_iMutilSeq_Sale;

            if (HasProductCode()) {
                sQry += " AND a.pcode = " + fbProduct.Code;
            }

            sQry += " ) as a) as a ";
            sQry += " group by a.code1, a.code2, a.name, a.norm, a.pce_bcode1, a.buyprice, a.saleprice, a.baseprice";

            if (m_dtTable_Mutil_P != null) {
                m_dtTable_Mutil_P.Dispose();
            }

            m_dtTable_Mutil_P = GVar.Db.GetDataTable(sQry);

            // Calculated columns are filled only when rows came back; an empty table is bound as
            // it is.
            if (m_dtTable_Mutil_P.Rows.Count > 0) {
                SetMutilPrice();
            }

            dataGrid_MP.ItemsSource = m_dtTable_Mutil_P;
        }
        #endregion

        private void SetDocumentBack( int _iType ) {
            // 0 gives the buy background, 1 the sale background and 2 both, on all four panels at
            // once. Any other value leaves the backgrounds unchanged.
            switch ( _iType ) {
                case 0:
                    this.basePnl.SetDocumentPanelBackground( BizMode.BUY );
                    this.GrpMain.SetDocumentPanelBackground( BizMode.BUY );
                    this.GrpBuy.SetDocumentPanelBackground( BizMode.BUY );
                    this.GrpSale.SetDocumentPanelBackground( BizMode.BUY );
                    break;
                case 1:
                    this.basePnl.SetDocumentPanelBackground( BizMode.SALE );
                    this.GrpMain.SetDocumentPanelBackground( BizMode.SALE );
                    this.GrpBuy.SetDocumentPanelBackground( BizMode.SALE );
                    this.GrpSale.SetDocumentPanelBackground( BizMode.SALE );
                    break;
                case 2:
                    this.basePnl.SetDocumentPanelBackground( BizMode.BOTH );
                    this.GrpMain.SetDocumentPanelBackground( BizMode.BOTH );
                    this.GrpBuy.SetDocumentPanelBackground( BizMode.BOTH );
                    this.GrpSale.SetDocumentPanelBackground( BizMode.BOTH );
                    break;
            }
        }

        private void SetMutilPrice() {
            // For each row, the buy side and then the sale side get a type label and a calculated
            // price and percent. Type codes other than 0, 1 and 2 keep the empty label from the
            // query.
            for (int i = 0; i < m_dtTable_Mutil_P.Rows.Count; i++) {
                DataRow nRow = m_dtTable_Mutil_P.Rows[i];

                switch (int.Parse(nRow["price_type_buy"].ToString())) {
                    case 0:
                        nRow["price_type_buy_name"] = "단가=";
                        break;
                    case 1:
                        nRow["price_type_buy_name"] = "단가+";
                        break;
                    case 2:
                        nRow["price_type_buy_name"] = "단가%";
                        break;
                }

                CalcPrice(BizMode.BUY, nRow);

                switch (int.Parse(nRow["price_type_sale"].ToString())) {
                    case 0:
                        nRow["price_type_sale_name"] = "단가=";
                        break;
                    case 1:
                        nRow["price_type_sale_name"] = "단가+";
                        break;
                    case 2:
                        nRow["price_type_sale_name"] = "단가%";
                        break;
                }

                CalcPrice(BizMode.SALE, nRow);
            }

            // Marks the calculated values as unchanged, so the table shows no pending edits after
            // the fill.
            m_dtTable_Mutil_P.AcceptChanges();
        }

        /// <summary>
        /// Works out the effective tier price and its percent of the base price for one side of a
        /// grouped multi-price row, and writes them into that side's price_cal_* and percent_*
        /// columns.
        /// </summary>
        private void CalcPrice(BizMode _bizMode, DataRow _nRow) {
            int iPriceType = 0;
            double dPrice = 0, dBasePrice = 0;

            double dRealPrice = 0;

            double dRealPercent = 0;

            if (_bizMode == BizMode.BUY) {
                iPriceType = int.Parse(_nRow["price_type_buy"].ToString());
                dPrice = double.Parse(_nRow["price_buy"].ToString());

                // The configuration picks which product price is the base. If the setting matches
                // none of the three cases, the base stays 0.
                switch (GVar.ConfigDB.BuyMultiPriceBaseType) {
                    case MultiPriceBaseType.BuyPrice:
                        dBasePrice = double.Parse(_nRow["buyprice"].ToString());
                        break;
                    case MultiPriceBaseType.SalePrice:
                        dBasePrice = double.Parse(_nRow["saleprice"].ToString());
                        break;
                    case MultiPriceBaseType.BasePrice:
                        dBasePrice = double.Parse(_nRow["baseprice"].ToString());
                        break;
                }
            } else if (_bizMode == BizMode.SALE) {
                iPriceType = int.Parse(_nRow["price_type_Sale"].ToString());
                dPrice = double.Parse(_nRow["price_Sale"].ToString());

                switch (GVar.ConfigDB.SaleMultiPriceBaseType) {
                    case MultiPriceBaseType.BuyPrice:
                        dBasePrice = double.Parse(_nRow["buyprice"].ToString());
                        break;
                    case MultiPriceBaseType.SalePrice:
                        dBasePrice = double.Parse(_nRow["saleprice"].ToString());
                        break;
                    case MultiPriceBaseType.BasePrice:
                        dBasePrice = double.Parse(_nRow["baseprice"].ToString());
                        break;
                }
            }

            // Type 0 uses the tier price as it is, type 1 adds it to the base, and type 2 treats
            // it as a percent of the base. Example: base 1234 at type 2 with 90 gives 1110.6 with
            // one decimal. Any other type leaves the price at 0.
            if (iPriceType == 0) { // 단가=
                dRealPrice = dPrice;
            } else if (iPriceType == 1) { // 단가+
                dRealPrice = dBasePrice + dPrice;
            } else if (iPriceType == 2) { // 단가%
                dRealPrice = Math.Round(dBasePrice * (dPrice / 100), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
            }

            int iRoundType = 0; // ( 0 : 처리안함, 1 : 반올림, 2 : 올림, 3 : 내림 )
            int iRoundDigit = 0; // 원단위 자리수

            int iTemp = 0;
            // The rounding mode and digit count are read from the database configuration on every
            // call. Values that are missing or not numeric fall back to 0, which means no rounding
            // with digit 0.
            if (int.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0", false), out iTemp)) {
                iRoundType = iTemp;
            }
            if (int.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0", false), out iTemp)) {
                iRoundDigit = iTemp;
            }

            // Fixed prices (type 0) are never rounded. For the other types the price is rounded to
            // a unit of 10^(|digit|+1): digit 0 gives 10, digit 1 gives 100. Example: 1110.6 with
            // unit 10 becomes 1110 for mode 1 (half away from zero), 1120 for mode 2 (ceiling) and
            // 1110 for mode 3 (floor).
            if (iPriceType != 0 && iRoundType != 0) {
                double dRoundCalc = Math.Pow(10, Math.Abs(iRoundDigit) + 1);

                switch (iRoundType) {
                    case 1:
                        dRealPrice = Math.Round(dRealPrice / dRoundCalc, MidpointRounding.AwayFromZero) * dRoundCalc;
                        break;
                    case 2:
                        dRealPrice = Math.Ceiling(dRealPrice / dRoundCalc) * dRoundCalc;
                        break;
                    case 3:
                        dRealPrice = Math.Floor(dRealPrice / dRoundCalc) * dRoundCalc;
                        break;
                }
            }

            // For type 2 the stored percent is the entered rate, even when rounding has changed
            // the price. For the other types the percent is taken from the rounded price. Example:
            // base 1000, type 1, price 200 gives 1200, so 120. A zero base gives 0 instead of
            // dividing by zero.
            if (iPriceType == 2) { // 단가%
                dRealPercent = dPrice;
            } else {
                if (dBasePrice == 0) {
                    dRealPercent = 0;
                } else {
                    dRealPercent = dRealPrice / dBasePrice * 100;
                }
            }

            if (_bizMode == BizMode.BUY) {
                _nRow["price_cal_buy"] = dRealPrice;
                _nRow["percent_buy"] = dRealPercent;
            } else if (_bizMode == BizMode.SALE) {
                _nRow["price_cal_Sale"] = dRealPrice;
                _nRow["percent_sale"] = dRealPercent;
            }
        }

        /// <summary>
        /// Each expander writes its state on every collapse and expand, under the same key that
        /// Window_Loaded reads when the form opens.
        /// </summary>
        private void expander1_Collapsed(object sender, RoutedEventArgs e) {
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }

        private void expander1_Expanded(object sender, RoutedEventArgs e) {
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }

        private void expander2_Collapsed(object sender, RoutedEventArgs e) {
            m_cfgForm.SetValue("expander2", expander2.IsExpanded.ToString());
        }

        private void expander2_Expanded(object sender, RoutedEventArgs e) {
            m_cfgForm.SetValue("expander2", expander2.IsExpanded.ToString());
        }

        private void expander3_Collapsed(object sender, RoutedEventArgs e) {
            m_cfgForm.SetValue("expander3", expander3.IsExpanded.ToString());
        }

        private void expander3_Expanded(object sender, RoutedEventArgs e) {
            m_cfgForm.SetValue("expander3", expander3.IsExpanded.ToString());
        }

    }
}
