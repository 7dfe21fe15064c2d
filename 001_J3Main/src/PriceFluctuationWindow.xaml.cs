/*
 * Shows the price history of one product: buy and sale lines within a date range, plus the
 * product's reference price, unit and current stock. The constructor fixes the business mode,
 * product, customer and form mode. After the window renders and the view authority check passes,
 * Refresh clears the display and then runs the product, customer, buy and sale queries in that
 * order. The three grids share the selected-grid and selected-view fields, which focus and
 * double-click handlers set so that Select can copy the focused row's price into the public price
 * field and close with DialogResult true.
 */
namespace J3Main {
    
    
    public partial class PriceFluctuationWindow : System.Windows.Window {
        /// <summary>
        /// Per-window user settings keyed by this type's name; its ID also keys the grid layout
        /// settings in m_cfgGrid.
        /// </summary>
        private MjLib.IConfigManager m_cfgForm;
        
        private MjLib.IConfigManager m_cfgGrid;
        
        private System.Data.DataTable m_dtTableProd;
        
        private System.Data.DataTable m_dtTableCust;
        
        private System.Data.DataTable m_dtTableBuy1;
        
        private System.Data.DataTable m_dtTableSale1;
        
        private BizMode m_BizMode;
        
        /// <summary>
        /// Product being shown; starts as the constructor value and is replaced by the product
        /// box's code whenever that box is non-empty at refresh.
        /// </summary>
        private int pcode;
        
        /// <summary>
        /// Customer fixed at construction; used for the customer name lookup and to narrow the sale
        /// lines shown in dataGrid2.
        /// </summary>
        private int ccode;
        
        /// <summary>
        /// Reference price read from whichever product_d column the configured base type names
        /// (buy, sale or base price).
        /// </summary>
        private double m_fBasePrice;
        
        /// <summary>
        /// 1 opens the window as a picker with the product locked; any other value opens it for
        /// viewing only, with the Select button hidden.
        /// </summary>
        private int formMode;
        
        /// <summary>
        /// Result for the caller, set only by DataSelect just before DialogResult becomes true.
        /// </summary>
        public double price;
        
        private MjLib.IConfigManager m_cfgForm_PriceFluctuation;
        
        /// <summary>
        /// Grid and view last focused or double-clicked; both stay null until the user touches a
        /// grid, which DataSelect reports as nothing selected.
        /// </summary>
        private DevExpress.Xpf.Grid.TableView selectedtableView;
        
        private MjWpfControls.MjDataGrid selecteddatagrid;
        
        /// <summary>
        /// Lets the first Refresh_Prod run on the constructor's product code even when the product
        /// box is still empty.
        /// </summary>
        private bool m_firstRefresh = true;
        
        public PriceFluctuationWindow(BizMode _bizmode, int _pcode, int _ccode, int _formMode = 0) {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_BizMode = _bizmode;
            pcode = _pcode;
            ccode = _ccode;
            formMode = _formMode;
            // Picker mode locks the product box so the returned price always belongs to the
            // product the caller passed in.
            if ((formMode == 1)) {
                this.Title = "단가변동 선택";
                this.fbProduct.IsEnabled = false;
            } else {
                this.Title = "단가변동 조회";
                this.btnSelect.Visibility = System.Windows.Visibility.Collapsed;
                this.sep1.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Common load handling comes first; if it fails the window closes before any control
            // setup runs.
            if ((GMod.WindowLoadedCommon(this, m_cfgForm) == false)) {
                this.Close();
                return;
            }
            if ((this.InitControls() == false)) {
                this.Close();
            }
        }
        
        /// <summary>
        /// Saves each grid's column layout so the next opening restores it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            GMod.WindowClosingCommon(this, m_cfgForm);
            this.dataGrid1.MjSaveLayout();
            this.dataGrid2.MjSaveLayout();
            this.dataGrid3.MjSaveLayout();
        }
        
        private void Window_ContentRendered(object sender, System.EventArgs e) {
            // Authority is checked after rendering, and the first data load happens only when it
            // passes.
            if ((GVar.Auth.CheckAuth(this.GetType().Name, this.m_BizMode.ToString(), J3Main.DbObject.AuthorityType.VIEW_OR_USE, false, true) == false)) {
                this.Close();
                return;
            }
            this.Refresh();
        }
        
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            System.Windows.Input.Key keyCode = e.Key;
            if ((keyCode == System.Windows.Input.Key.F5)) {
                // Plain F5 reruns the query; F5 with Ctrl, Shift or Alt is ignored.
                if ((e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)) {
                    J3Main.Modules.ControlsUtil.PerformClick(this.btnQuery);
                }
            }
        }
        
        private bool InitControls() {
            this.InitSpread();
            // Default range is the last 365 days: if today is 10 March, SelectedDate1 becomes 10
            // March of the previous year.
            this.dtpDate.SelectedDate2 = System.DateTime.Now;
            this.dtpDate.SelectedDate1 = this.dtpDate.SelectedDate2.AddDays(-365);
            m_cfgForm_PriceFluctuation = GMod.GetUserConfig("PriceFluctuation", BizConfigLocation.UserConfig);
            this.chkAllOffice.IsChecked = bool.Parse(m_cfgForm_PriceFluctuation.GetValue("단가변동표_전체거래처보기", false.ToString()));
            this.chkOnlyCngView.IsChecked = bool.Parse(m_cfgForm_PriceFluctuation.GetValue("단가변동표_변동시점만보기", false.ToString()));
            // Users who are neither office admins nor admins can see only their own office's
            // lines, so the all-offices box is cleared and disabled.
            if (((GVar.LoginUser.IsOfficeAdmin || GVar.LoginUser.IsAdmin) == false)) {
                this.chkAllOffice.IsEnabled = false;
                this.chkAllOffice.IsChecked = false;
            }
            // When buy prices are hidden from this user and buy price is the reference type, the
            // reference price box is swapped for a masked one and the buy grid's price column is
            // hidden.
            if (((GVar.Auth.IsShowBuyPrice == false) 
                        && (GVar.ConfigDB.BuyMultiPriceBaseType.ToString() == "BuyPrice"))) {
                this.dock_buy.Visibility = System.Windows.Visibility.Collapsed;
                this.dock_buy_hide.Visibility = System.Windows.Visibility.Visible;
                this.dataGrid1.SetColumnHidden("price", true);
            }
            return true;
        }
        
        /// <summary>
        /// Sets qty and price display precision from the database options; the buy grid passes
        /// different flags from the two sale grids.
        /// </summary>
        private void InitSpread() {
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Normal);
            this.dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            this.dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, true, true);
            this.dataGrid2.SetMjStyle(this.m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Normal);
            this.dataGrid2.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            this.dataGrid2.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            this.dataGrid3.SetMjStyle(this.m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Normal);
            this.dataGrid3.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            this.dataGrid3.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
        }
        
        private void btnQuery_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Refresh();
        }
        
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void btnSelect_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Closes only when a row was actually picked; on failure DataSelect has already shown
            // a message.
            if ((this.DataSelect(selectedtableView, selecteddatagrid) == true)) {
                this.Close();
            }
        }
        
        private void dataview1_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e) {
            // Only left-button double-clicks select; the grid becomes the selection target and the
            // Select button is clicked through code.
            if ((e.ChangedButton != System.Windows.Input.MouseButton.Left)) {
                return;
            }
            selecteddatagrid = dataGrid1;
            selectedtableView = dataview1;
            J3Main.Modules.ControlsUtil.PerformClick(this.btnSelect);
        }
        
        private void dataview2_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e) {
            if ((e.ChangedButton != System.Windows.Input.MouseButton.Left)) {
                return;
            }
            selecteddatagrid = dataGrid2;
            selectedtableView = dataview2;
            J3Main.Modules.ControlsUtil.PerformClick(this.btnSelect);
        }
        
        private void dataview3_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e) {
            if ((e.ChangedButton != System.Windows.Input.MouseButton.Left)) {
                return;
            }
            selecteddatagrid = dataGrid3;
            selectedtableView = dataview3;
            J3Main.Modules.ControlsUtil.PerformClick(this.btnSelect);
        }
        
        /// <summary>
        /// Clears grids and text boxes first so a query that finds nothing leaves no stale values
        /// from the previous product.
        /// </summary>
        private void Refresh_New() {
            this.dataGrid1.ItemsSource = null;
            this.dataGrid2.ItemsSource = null;
            this.dataGrid3.ItemsSource = null;
            this.txtPrice.Text = string.Empty;
            this.txtStock.Text = string.Empty;
            this.txtUnit.Text = string.Empty;
        }
        
        private void Refresh() {
            this.Refresh_New();
            this.Refresh_Prod();
            this.Refresh_CustInfo();
            this.Refresh_Buy();
            this.Refresh_Sale();
        }
        
        private void Refresh_Prod() {
            string szSQL = string.Empty;
            string szPriceName = string.Empty;
            // An empty product box keeps the constructor's code on the first refresh only; later
            // refreshes return early, skipping both the product and stock queries.
            if ((this.fbProduct.Code != string.Empty)) {
                this.pcode = GMod.ConvertToInt(this.fbProduct.Code);
            }
            else {
                if ((m_firstRefresh == true)) {
                    m_firstRefresh = false;
                }
                else {
                    return;
                }
            }
            // The configured base type chooses both the label text and which of the three price
            // columns becomes the reference price.
            switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString()) {
                case "BuyPrice":
                    this.lblPriceName.Content = "매입단가:";
                    szPriceName = "buyprice";
                    break;
                case "SalePrice":
                    this.lblPriceName.Content = "매출단가:";
                    szPriceName = "saleprice";
                    break;
                case "BasePrice":
                    this.lblPriceName.Content = "기준단가:";
                    szPriceName = "baseprice";
                    break;
            }
            this.lblPriceName2.Content = this.lblPriceName.Content;
            szSQL = (szSQL + " SELECT m.code,  m.name, m.norm, m.unit, m.prod_cate_code, d.buyprice, d.saleprice, d.baseprice");
            szSQL = (szSQL + " FROM product_m AS m");
            szSQL = (szSQL + " INNER JOIN product_d AS d ON m.code = d.pcode");
            // Product detail rows are per office, so the join is limited to the login user's
            // office.
            szSQL = (szSQL + (" WHERE m.code = " 
                            + (this.pcode + (" AND d.ocode = " + GVar.LoginUser.OfficeCode))));
            m_dtTableProd = GVar.Db.GetDataTable(szSQL, true);
            // When the product has no row for this office, the name, price and unit are left
            // blank, but stock is still queried.
            if ((m_dtTableProd.Rows.Count > 0)) {
                string strProductName = m_dtTableProd.Rows[0]["name"].ToString();
                // A non-empty spec is appended in brackets: name "Bolt" with spec "M6" shows as
                // "Bolt(M6)".
                if ((m_dtTableProd.Rows[0]["norm"].ToString() != "")) {
                    strProductName = (strProductName 
                                + ("(" 
                                + (m_dtTableProd.Rows[0]["norm"].ToString() + ")")));
                }
                this.fbProduct.SetTextCode(m_dtTableProd.Rows[0]["code"].ToString(), strProductName);
                m_fBasePrice = double.Parse(m_dtTableProd.Rows[0][szPriceName].ToString());
                this.txtPrice.Text = m_fBasePrice.ToString();
                this.txtBuyPrice_Hide.Password = this.txtPrice.Text;
                this.txtUnit.Text = m_dtTableProd.Rows[0]["unit"].ToString();
            }
            // Stock is read for the login user's office and storehouse, formatted with thousands
            // separators and up to five decimals.
            SetStockQnt(this.pcode, GVar.LoginUser.StoreHouseCode);
        }
        
        private void SetStockQnt(int _iPcode, int _iScode) {
            double dQty = 0.0;
            dQty = J3Main.DbObject.StockCurrentTable.GetQty(GVar.Db, _iPcode, GVar.LoginUser.OfficeCode, _iScode);
            this.txtStock.Text = string.Format("{0:#,##0.#####}", dQty);
        }
        
        private void Refresh_CustInfo() {
            string szSQL = string.Empty;
            if ((m_dtTableCust != null)) {
                m_dtTableCust.Dispose();
            }
            string biz = string.Empty;
            // Buy mode reads the customer's buy price number column, any other mode the sale price
            // number column; only the alias is shown.
            if ((this.m_BizMode == BizMode.BUY)) {
                biz = "buy_price_no";
            }
            else {
                biz = "sale_price_no";
            }
            szSQL = (szSQL + (" SELECT comp_name, comp_alias, " + biz));
            szSQL = (szSQL + " FROM customers ");
            szSQL = (szSQL + (" WHERE code = " + ccode));
            m_dtTableCust = GVar.Db.GetDataTable(szSQL, true);
            if ((m_dtTableCust.Rows.Count > 0)) {
                this.txtCustomerName.Text = m_dtTableCust.Rows[0]["comp_alias"].ToString();
            }
        }
        
        private void Refresh_Buy() {
            this.dataGrid1.ItemsSource = null;
            // Buy lines come from buy_m/buy_d; when no rows return, dataGrid1 stays empty.
            string szSQL = this.select_SQL("buy_m", "buy_d");
            if ((m_dtTableBuy1 != null)) {
                m_dtTableBuy1.Dispose();
            }
            this.Cursor = System.Windows.Input.Cursors.Wait;
            m_dtTableBuy1 = GVar.Db.GetDataTable(szSQL, true);
            if (((m_dtTableBuy1 == null) 
                        || (m_dtTableBuy1.Rows.Count == 0))) {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            this.dataGrid1.ItemsSource = m_dtTableBuy1;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        
        private void Refresh_Sale() {
            this.dataGrid2.ItemsSource = null;
            this.dataGrid3.ItemsSource = null;
            // Sale lines come from sale_m/sale_d using the same filters as the buy query.
            string szSQL = this.select_SQL("sale_m", "sale_d");
            if ((m_dtTableBuy1 != null)) {
                m_dtTableBuy1.Dispose();
            }
            this.Cursor = System.Windows.Input.Cursors.Wait;
            m_dtTableSale1 = GVar.Db.GetDataTable(szSQL, true);
            if (((m_dtTableSale1 == null) 
                        || (m_dtTableSale1.Rows.Count == 0))) {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            // dataGrid3 shows sales to every customer, while dataGrid2 gets only rows whose ccode
            // matches this window's customer.
            this.dataGrid3.ItemsSource = m_dtTableSale1;
            System.Data.DataRow[] filteredRows = m_dtTableSale1.Select(("ccode = " + this.ccode));
            if ((filteredRows.Length > 0)) {
                System.Data.DataTable result = System.Data.DataTableExtensions.CopyToDataTable(filteredRows);
                // With the change-only box checked, the customer's rows are reduced to the points
                // where the price changed.
                if (((this.chkOnlyCngView.IsChecked != null) 
                            && (bool)this.chkOnlyCngView.IsChecked)) {
                    result = this.OnlyChngView(result);
                }
                this.dataGrid2.ItemsSource = result;
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        
        /// <summary>
        /// Builds the shared query for a master/detail table pair, joined to customers and sorted
        /// newest deal date first.
        /// </summary>
        private string select_SQL(string mstTb, string detTb) {
            string szSQL = string.Empty;
            szSQL = " SELECT m.dealdate, d.price , d.qty, c.comp_name, c.comp_alias, m.ccode";
            szSQL = (szSQL 
                        + (" FROM " + (mstTb + (" AS m" 
                        + (" INNER JOIN " + (detTb + " AS d ON m.midx = d.midx"))))));
            szSQL = (szSQL + " INNER JOIN customers AS c ON m.ccode = c.code");
            szSQL = (szSQL + (" WHERE d.pcode = " + this.pcode));
            // Unless the all-offices box is checked, only the login user's office is included.
            if ((this.chkAllOffice.IsChecked == false)) {
                szSQL = (szSQL + (" AND m.ocode = " + GVar.LoginUser.OfficeCode));
            }
            // Both dates are formatted as yyyy-MM-dd and wrapped in # delimiters, and BETWEEN
            // includes both end dates.
            szSQL = (szSQL + string.Format(" AND m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", this.dtpDate.SelectedDate1.ToString("yyyy-MM-dd"), this.dtpDate.SelectedDate2.ToString("yyyy-MM-dd")));
            szSQL = (szSQL + " ORDER BY m.dealdate desc");
            return szSQL;
        }
        
        /// <summary>
        /// Returns a copy with the same columns that keeps a row only when its price differs from
        /// the last kept price, starting from 0.
        /// </summary>
        private System.Data.DataTable OnlyChngView(System.Data.DataTable dt) {
            System.Data.DataTable tmptable = dt.Clone();
            tmptable.Clear();
            if ((dt.Rows.Count > 0)) {
                double DataValue = 0;
                foreach (System.Data.DataRow row in dt.Rows) {
                    // Because rows arrive newest first, prices 1200, 1200, 1100, 1200 keep the
                    // first 1200, the 1100 and the last 1200.
                    if ((DataValue != double.Parse(row["price"].ToString()))) {
                        DataValue = double.Parse(row["price"].ToString());
                        tmptable.Rows.Add(row.ItemArray);
                    }
                }
            }
            return tmptable;
        }
        
        /// <summary>
        /// Fails with a not-selected message when no grid has been touched, when no row is focused
        /// (a negative handle), or when the row is not a DataRowView.
        /// </summary>
        private bool DataSelect(DevExpress.Xpf.Grid.TableView tableView, MjWpfControls.MjDataGrid datagrid) {
            if (((tableView == null) 
                        || (datagrid == null))) {
                System.Windows.MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }
            int fr = tableView.FocusedRowHandle;
            if ((fr < 0)) {
                System.Windows.MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }
            System.Data.DataRowView dataRow = (datagrid.GetRow(fr) as System.Data.DataRowView);
            if ((dataRow == null)) {
                System.Windows.MessageBox.Show(J3Main.Properties.Resources.MSG_NOT_SELECT);
                return false;
            }
            // Reads price straight from the underlying row, so the value comes from whichever grid
            // was last focused.
            this.price = ((double)(dataRow.Row["price"]));
            this.DialogResult = true;
            return true;
        }
        
        /// <summary>
        /// Saves the box state under the change-only key and reloads only the sale grids; the buy
        /// grid is not queried again.
        /// </summary>
        private void chkOnlyCngView_Click(object sender, System.Windows.RoutedEventArgs e) {
            MjLib.IConfigManager m_cfg = GMod.GetUserGridConfig("PriceFluctuation");
            m_cfg.SetValue("단가변동표_변동시점만보기", this.chkOnlyCngView.IsChecked.ToString());
            this.Refresh_Sale();
        }
        
        /// <summary>
        /// Focusing a row in any grid makes that grid the target for the Select button.
        /// </summary>
        private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e) {
            selecteddatagrid = dataGrid1;
            selectedtableView = dataview1;
        }
        
        private void dataGrid2_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e) {
            selecteddatagrid = dataGrid2;
            selectedtableView = dataview2;
        }
        
        private void dataGrid3_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e) {
            selecteddatagrid = dataGrid3;
            selectedtableView = dataview3;
        }
        
        /// <summary>
        /// Only stores the setting; the grids change on the next query.
        /// </summary>
        private void chkAllOffice_Click(object sender, System.Windows.RoutedEventArgs e) {
            m_cfgForm_PriceFluctuation.SetValue("단가변동표_전체거래처보기", this.chkAllOffice.IsChecked.ToString());
        }
    }
}
