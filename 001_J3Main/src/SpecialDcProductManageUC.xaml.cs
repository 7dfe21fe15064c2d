/*
 * Manages per-product special discounts for one business mode, buy or sale. The left grid lists
 * the selected office's products with their prices. Focusing or picking a product sets m_Pcode and
 * reloads the right grid, which lists the office's customers, each left-joined to its saved
 * discount for that product and mode. Edits in either grid are written to the database at once
 * from the CellValueChanged handlers. Margin percentages are computed on the client into columns
 * added after each load. Each load appends one blank entry row, and the custom sort handlers keep
 * the table's last row at the bottom.
 */
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

namespace J3Main
{
    /// <summary>
    /// SpecialDcProductManageUC.xaml에 대한 상호 작용 논리
    /// </summary>

    [DesignTimeVisible(false)]
    public partial class SpecialDcProductManageUC : MdiChildCommon
    {
        /// <summary>
        /// Data-access object for this screen: inserts, updates and deletes discount rows, and
        /// writes product price changes through UpdateRow_Product.
        /// </summary>
        private SpecialDcTable m_dbObject;

        /// <summary>
        /// Rows of the discount grid. Search_Special replaces it on every load and disposes the
        /// previous table; its last row is normally the blank entry row.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Rows of the product grid, rebuilt by Search_Product. AddEmptyRow_Special reads the
        /// focused product's code, prices and office from this table.
        /// </summary>
        private DataTable m_dtTable_Product;

        /// <summary>
        /// Per-user form settings, keyed by type name plus mode. They hold the lock and price
        /// checkbox states and the last category, each stored under a key with the mode appended.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Selects BUY or SALE. Its int value is written as biztype on discount rows, used in every
        /// discount query, and appended to settings keys.
        /// </summary>
        private BizMode m_BizMode;

        /// <summary>
        /// Authority key for the view, input and delete checks. It is set only for BUY and SALE, so
        /// for BOTH it stays empty.
        /// </summary>
        private string m_Title_Name = string.Empty;
        /// <summary>
        /// Product code that the discount grid is filtered by; it is concatenated into the SQL. It
        /// starts at 0 and becomes -1 when no product row is focused or the focused row has no
        /// code.
        /// </summary>
        private int m_Pcode;

        /// <summary>
        /// Read from ConfigDB in Window_Loaded. When true, Search_Product adds a filter on c.hidden
        /// = 0.
        /// </summary>
        private bool m_bOfficeProdView = false;
        /// <summary>
        /// When true, and the selected office has product category links, GetSqlSelect_Product
        /// joins office_x_product_category.
        /// </summary>
        private bool m_bOfficePCategoryView = false;

        public SpecialDcProductManageUC(BizMode _bizMode = BizMode.BOTH)
        {


            InitializeComponent();

            m_dbObject = new SpecialDcTable(GVar.Db);

            // The config ID includes the mode, for example the type name followed by "BUY", so buy
            // and sale windows keep separate settings. The grid config is derived from that ID.
            m_cfgForm = GMod.GetUserConfig(GetType().Name + _bizMode, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            this.m_BizMode = _bizMode;
            this.m_Pcode = 0;

            // Only BUY and SALE set the background, title, name and authority key; BOTH keeps the
            // defaults.
            switch (this.m_BizMode)
            {
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    this.Title = "특별할인(상품별) 관리 - 매입";
                    this.Name = BizMode.BUY.ToString();
                    this.m_Title_Name = GetType().Name + "_BUY";
                    break;
                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    this.Title = "특별할인(상품별) 관리 - 매출";
                    this.Name = BizMode.SALE.ToString();
                    this.m_Title_Name = GetType().Name + "_SALE";
                    break;
                default:
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If common loading fails, the window closes before any combo or grid is set up.
            if (!LoadedCommon(m_cfgForm))
            {
                this.Close();
                return;
            }

            // The office combo has no top item. The category combo gets an "all" item at index 0,
            // which is why Search_Product filters only when SelectedIndex > 0.
            FillComboBoxUtil.Fill(this.cmbOfficeCategory, OfficesTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE, null);
            FillComboBoxUtil.Fill(this.cmbProduct, ProductCategoryTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL, null);

            // bool.Parse accepts only "True" or "False" (any case), so any other stored value
            // throws. A missing key reads as "False".
            this.m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False"));
            this.m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False"));

            // Preselects the login user's office. Only admins get the combo enabled here, so other
            // users stay on their own office.
            this.cmbOfficeCategory.SelectedValue = GVar.LoginUser.OfficeCode;

            if (GVar.LoginUser.IsAdmin)
                this.cmbOfficeCategory.IsEnabled = true;

            this.searchLimitBox.Setting(m_cfgForm);

            this.InitSpread();

            // Product search columns carry the "a." prefix because they are matched against the
            // product_m alias in GetSqlSelect_Product.
            var items = new System.Collections.ArrayList();
            items.Add(new UserControls.SearchManageBox.SearchItem("a.code", "코드", true));
            items.Add(new UserControls.SearchManageBox.SearchItem("a.name", "상품명"));
            items.Add(new UserControls.SearchManageBox.SearchItem("a.norm", "규격"));

            this.searchManageBox.Setting(items, 1, m_cfgForm);

            //거래처 combobox 셋팅
            var custItems = new System.Collections.ArrayList();
            // Customer search columns have no prefix because Search_Special filters the outer
            // SELECT * over derived tables, where column names stand alone.
            custItems.Add(new UserControls.SearchManageBox.SearchItem("code", "코드", true));
            custItems.Add(new UserControls.SearchManageBox.SearchItem("code2", "관리코드"));
            custItems.Add(new UserControls.SearchManageBox.SearchItem("comp_name", "거래처명"));
            custItems.Add(new UserControls.SearchManageBox.SearchItem("com_alias", "약칭"));

            this.searchManageBox_Customers.Setting(custItems, 1, m_cfgForm);

            // Checkbox states are stored as "True" or "False" strings. Any value other than
            // "False" checks the box.
            if (m_cfgForm.GetValue("chkLock" + m_BizMode, false.ToString()) == false.ToString())
                chkLock.IsChecked = false;
            else
                chkLock.IsChecked = true;

            if (m_cfgForm.GetValue("chkPrice" + m_BizMode, false.ToString()) == false.ToString())
                chkPrice.IsChecked = false;
            else
                chkPrice.IsChecked = true;

            // Restores the last category for this mode. "-1" is the default when nothing has been
            // saved.
            cmbProduct.SelectedValue = m_cfgForm.GetValue("cmbProduct" + m_BizMode, "-1");

        }
        /// <summary>
        /// Sets both grids to edit style. Prices use the configured decimal count, and dc and both
        /// margin columns use 2 decimals. Buy price is hidden, and removed from the column chooser,
        /// for users not allowed to see it.
        /// </summary>
        private void InitSpread()
        {
            dataGridProduct.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EDIT);// 매출제품
            dataGridProduct.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGridProduct.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum, true, false, true);
            dataGridProduct.SetColumnTypePercent("pPercentage", 2);

            dataGridSpecial.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EDIT);//특별할인특매 
            dataGridSpecial.SetColumnTypeNumber("dc", 2, true, false, true);
            dataGridSpecial.SetColumnTypePercent("spPercentage", 2);

            if (!GVar.Auth.IsShowBuyPrice)
            {
                dataGridProduct.Columns.GetColumnByFieldName("buyprice").Visible = false;
                dataGridProduct.Columns.GetColumnByFieldName("buyprice").ShowInColumnChooser = false;
            }
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Authority is checked after rendering. Without view rights the window closes before
            // any query runs.
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close();
                return;
            }

            // Without input rights the editable columns become read-only. The code and margin
            // columns take the same cell style as the locked price and date columns.
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.INPUT, false, true, true))
            {
                dataGridProduct.Columns["name"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridProduct.Columns["norm"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridProduct.Columns["buyprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridProduct.Columns["saleprice"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                dataGridSpecial.Columns["comp_name"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridSpecial.Columns["start_date"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridSpecial.Columns["end_date"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGridSpecial.Columns["dc"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;

                dataGridProduct.Columns["code"].CellStyle = dataGridProduct.Columns["buyprice"].CellStyle;
                dataGridProduct.Columns["pPercentage"].CellStyle = dataGridProduct.Columns["buyprice"].CellStyle;
                dataGridSpecial.Columns["ccode"].CellStyle = dataGridSpecial.Columns["start_date"].CellStyle;
                dataGridSpecial.Columns["spPercentage"].CellStyle = dataGridSpecial.Columns["start_date"].CellStyle;
            }

            // Raising the button's click event runs btnQuery_Click, so the first product load
            // happens here rather than in Window_Loaded.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves the common form state, then each grid's layout, so column changes persist per
            // user and mode.
            this.ClosingCommon(m_cfgForm);

            dataGridProduct.MjSaveLayout();
            dataGridSpecial.MjSaveLayout();
        }



        private void Window_MdiTabActivated(object sender, DockItemActivatedEventArgs ea)
        {
            // Called on every tab activation with the product grid and the office combo.
            BugFixGridFocus(dataGridProduct, cmbOfficeCategory);

        }

        private void dataview_product_ShownEditor(object sender, EditorEventArgs e)
        {
            // Selection is queued on the dispatcher so it runs after the editor has finished
            // showing. Typing then replaces the whole cell value.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                e.Editor.SelectAll();
            }));
        }
        private void dataview_ShownEditor(object sender, EditorEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                e.Editor.SelectAll();
            }));
        }



        /// <summary>
        /// Window shortcuts, each acting only with no modifier keys. Esc closes the window but
        /// yields to any open grid editor, so it cancels that edit instead. F4 deletes, F5 queries,
        /// F7 prints and F8 exports; F6 does nothing.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        if (dataGridProduct.View.ActiveEditor != null)
                            return;
                        if (dataGridSpecial.View.ActiveEditor != null)
                            return;
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnClose);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F4:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnDel);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F5:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnQuery);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F6:
                    {
                        break;
                    }
                case Key.F7:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnPrint);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F8:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnExcel);
                            e.Handled = true;
                        }
                        break;
                    }
            }
        }


        /// <summary>
        /// Prints only the discount grid, in landscape, with the window title and the user's office
        /// name in the header.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent p = new MjDataGridPrintContent();
            p.Header.Title = this.Title;
            p.Header.LeftText = GVar.LoginUser.OfficeName;
            p.IsLandscape = true;


            dataGridSpecial.PrintDialog(p, false);

        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports only the discount grid.
            GMod.ExportToExcel(dataGridSpecial);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads only the product grid. The discount grid reloads through product focus changes
        /// and the other calls to Search_Special.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            //Spread에 넣어질 Searching문 

            Search_Product();


        }
        /// <summary>
        /// Base product query: master a, category b and office-level detail c. Null prices become
        /// 0, and b.code2 is the category code used by the prefix filter. int.Parse throws when no
        /// office is selected.
        /// </summary>
        private string GetSqlSelect_Product()
        {
            string strSql = string.Empty;

            strSql = " SELECT a.name, a.norm, a.code, a.code1 as pcode1, ";
            strSql += " a.code2 as pcode2, a.pce_bcode1, c.cust_buy_code_d, c.ocode, c.pcode, ";
            strSql += " IIF(ISNULL(c.buyprice), 0, c.buyprice) AS buyprice, ";
            strSql += " IIF(ISNULL(c.saleprice), 0, c.saleprice) AS saleprice, ";
            strSql += " b.code2, a.data_updater, a.hidden ";
            strSql += " FROM  product_m a  ";
            strSql += " INNER JOIN product_category b ON b.code = a.prod_cate_code  ";
            strSql += " INNER JOIN product_d c ON a.code = c.pcode ";
            // Narrows products to categories linked to the selected office, but only when the
            // setting is on and that office has such links.
            if (this.m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(int.Parse(cmbOfficeCategory.SelectedValue.ToString())))
            {
                strSql += " INNER JOIN office_x_product_category i on (i.prod_cate_code = a.prod_cate_code and i.ocode = " + int.Parse(cmbOfficeCategory.SelectedValue.ToString()) + ")";
            }

            return strSql;
        }
        /// <summary>
        /// Every condition is appended with a leading " AND", and Substring(4) strips the first
        /// one. For example " AND c.ocode = 3 AND a.code &lt;&gt; 1" becomes " WHERE c.ocode = 3
        /// AND a.code &lt;&gt; 1". The product-code condition is always added, so a WHERE clause is
        /// always emitted.
        /// </summary>
        private void Search_Product()
        {
            string strSql = GetSqlSelect_Product();

            string strWhere = string.Empty;

            if (this.cmbOfficeCategory.SelectedIndex > -1)
            {
                strWhere += string.Format(" AND c.ocode = {0}", Convert.ToInt32(this.cmbOfficeCategory.SelectedValue));
            }
            if (this.m_bOfficeProdView)
            {
                strWhere += "  AND c.hidden = 0";
            }
            if (this.cmbProduct.SelectedIndex > 0)
            {
                // Prefix match on the category code, with quotes doubled. Selecting "01" matches
                // "01" and "0102".
                strWhere += " AND b.code2 LIKE '" + Convert.ToString(cmbProduct.SelectedValue).Replace("'", "''") + "%'";
            }
            if (!this.searchManageBox.IsEmpty())
            {
                strWhere += string.Format(" AND ({0})", this.searchManageBox.GetSQL());
            }

            // Product code 1 is always excluded from this list.
            strWhere += string.Format(" AND a.code <> 1");

            if (strWhere != string.Empty)
            {
                strSql += " WHERE" + strWhere.Substring(4);
            }
            strSql += " ORDER BY a.code";

            // The row limit is applied by wrapping the finished SQL, so it must run after ORDER BY
            // has been appended.
            if (this.searchLimitBox.IsChecked)
            {
                strSql = GVar.Db.MakeSqlLimit(strSql, this.searchLimitBox.GetIntValue());
            }

            if (m_dtTable_Product != null)
                m_dtTable_Product.Dispose();

            m_dtTable_Product = GVar.Db.GetDataTable(strSql);
            // The margin column must be added before binding so the grid's pPercentage column has
            // data.
            setpPercentage(m_dtTable_Product);
            dataGridProduct.ItemsSource = m_dtTable_Product;



            // The no-rows message appears only when search text was entered. An empty list with no
            // search text stays silent.
            if (m_dtTable_Product.Rows.Count == 0 && !this.searchManageBox.IsEmpty())
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            if (m_dtTable_Product.Rows.Count > 0)
            {
                this.dataGridProduct.View.Focus();
            }

            // The entry row is appended after binding, even when the result is empty, so new
            // products can be picked from it.
            AddEmptyRow_Product();

        }

        /// <summary>
        /// Builds the product entry row through ProductTable.GetNewRow. The margin is cleared and
        /// the updater stamped. The sort handlers treat the table's last row as this entry row.
        /// </summary>
        private void AddEmptyRow_Product()
        {
            ProductTable pTable = new ProductTable(GVar.Db);
            DataRow dtRow = pTable.GetNewRow(m_dtTable_Product);

            dtRow["pPercentage"] = DBNull.Value;
            dtRow["data_updater"] = GVar.LoginUser.UserCode;
        }
        /// <summary>
        /// Two derived tables are joined with a comma, a cross join. Table a is every customer,
        /// left-joined to its SPECIAL_DC row for m_Pcode and the current mode, so customers without
        /// a discount still appear with a null nidx. Table b is the single product_d row for
        /// m_Pcode at the selected office. If that product has no row for the office, table b is
        /// empty and no rows return.
        /// </summary>
        private string GetSqlSelect_Special()//특매 할인
        {
            string strSql = string.Empty;


            strSql = " SELECT * ";
            strSql += " FROM ( ";
            strSql += " SELECT ";
            // savecheck holds the saved nidx, or 'False' when no discount exists. The edit and
            // delete code sets it the same way.
            strSql += " IIF(ISNULL(b.nidx), 'False', b.nidx) as savecheck, ";
            // The customer's biztype is renamed c_biztype so it can sit beside the discount's
            // biztype in the same outer SELECT.
            strSql += " a.code as ccode, a.code1, a.code2, a.ocode, a.comp_name, a.comp_alias, a.biztype AS c_biztype, ";//a.biztype를 c_biztype로 바꿈
            strSql += " b.start_date, b.end_date, b.nidx, b.biztype AS biztype, ";
            strSql += " IIF(ISNULL(b.dc), 0, b.dc) AS dc,";

            strSql += " b.data_created AS data_created, b.data_creator AS data_creator, b.data_updated AS data_updated, b.data_updater AS data_updater ";

            strSql += " FROM (((CUSTOMERS as a ";
            strSql += " LEFT JOIN SPECIAL_DC as b ON (a.code = b.ccode AND b.pcode = " + m_Pcode;
            strSql += " AND b.biztype = " + (int)m_BizMode + "))";
            strSql += " LEFT JOIN employees c ON b.data_updater = c.code)  ";
            strSql += " LEFT JOIN employees d ON b.data_creator = d.code)) as a, ( ";
            strSql += " SELECT a.code AS pcode, a.name, a.norm, ";
            strSql += " IIF(ISNULL(b.buyprice), 0, b.buyprice) AS buyprice, ";
            strSql += " IIF(ISNULL(b.saleprice), 0, b.saleprice) AS saleprice ";
            strSql += " FROM product_m as a ";
            strSql += " INNER JOIN product_d as b ON (a.code = b.pcode AND a.code = " + m_Pcode;
            strSql += " AND b.ocode = " + Convert.ToInt32(cmbOfficeCategory.SelectedValue);
            strSql += " )) as b ";

            return strSql;
        }

        /// <summary>
        /// Loads the discount grid for m_Pcode. The mode condition always comes first, so WHERE is
        /// always emitted and Substring(4) drops its leading " AND".
        /// </summary>
        private void Search_Special()
        {
            string strSql = GetSqlSelect_Special();

            string strWhere = string.Empty;

            // Keeps customers whose type equals the mode's int value or equals 2.
            strWhere += string.Format(" AND (c_biztype = {0} or c_biztype = 2)", (int)this.m_BizMode);
            if (this.cmbOfficeCategory.SelectedIndex > -1)
            {
                strWhere += string.Format(" AND ocode = {0}", Convert.ToInt32(this.cmbOfficeCategory.SelectedValue));
            }

            if (!this.searchManageBox_Customers.IsEmpty())
            {
                strWhere += string.Format(" AND ({0})", this.searchManageBox_Customers.GetSQL());
            }

            // With the price checkbox on, only customers that already have a saved discount for
            // this product are listed.
            if ((bool)chkPrice.IsChecked)
            {
                strWhere += string.Format(" AND nidx IS NOT NULL");
            }

            if (strWhere != string.Empty)
            {
                strSql += " WHERE" + strWhere.Substring(4);
            }
            strSql += " ORDER BY ccode";

            if (this.searchLimitBox.IsChecked)
            {
                strSql = GVar.Db.MakeSqlLimit(strSql, this.searchLimitBox.GetIntValue());
            }

            if (m_dtTable != null)
                m_dtTable.Dispose();

            // The margin column is added to the fresh table before binding, as in Search_Product.
            m_dtTable = GVar.Db.GetDataTable(strSql);

            setspPercentage(m_dtTable);
            dataGridSpecial.ItemsSource = m_dtTable;


            // With no product selected (m_Pcode -1) and no rows, the labels are reset to their
            // bare captions and no entry row is added. In every other case an entry row is
            // appended, which also refreshes the labels.
            if (m_dtTable.Rows.Count == 0)
            {
                if (m_Pcode == -1)
                {
                    lab_pcode.Content = "상품코드 : ";
                    lab_pname.Content = "상품명 : ";
                    lab_norm.Content = "상품규격 : ";
                    return;
                }

                AddEmptyRow_Special();
                return;
            }

            if (m_dtTable.Rows.Count > 0)
            {
                AddEmptyRow_Special();
            }

        }

        /// <summary>
        /// Creates the discount entry row by copying pcode, name, norm, ocode and prices from the
        /// focused product row. An insert from this row therefore carries the product's data, while
        /// ccode stays null until a customer is picked. The product grid's focused handle must map
        /// to a valid row in m_dtTable_Product.
        /// </summary>
        private void AddEmptyRow_Special()
        {
            DataRow product_obj = m_dtTable_Product.Rows[dataGridProduct.GetListIndexByRowHandle(dataGridProduct.View.FocusedRowHandle)];

            DataRow dtRow = m_dbObject.GetNewRow(m_dtTable);

            dtRow["pcode"] = product_obj["code"];
            dtRow["name"] = product_obj["name"];
            dtRow["norm"] = product_obj["norm"];
            dtRow["ocode"] = product_obj["ocode"];
            dtRow["buyprice"] = product_obj["buyprice"];
            dtRow["saleprice"] = product_obj["saleprice"];
            dtRow["ccode"] = DBNull.Value;
            dtRow["spPercentage"] = DBNull.Value;
            dtRow["data_creator"] = GVar.LoginUser.UserCode;
            dtRow["data_updater"] = GVar.LoginUser.UserCode;

            // The header labels show the product's code1 (selected as pcode1), its name and its
            // norm.
            lab_pcode.Content = "상품코드 : " + product_obj["pcode1"];
            lab_pname.Content = "상품명 : " + product_obj["name"];
            lab_norm.Content = "상품규격 : " + product_obj["norm"];
        }
        /// <summary>
        /// Delete clears the focused cell: the dates become null and dc becomes 0. Other columns
        /// are left alone.
        /// </summary>
        private void GridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (dataGridSpecial.CurrentColumn.FieldName.Equals("start_date")
                    || dataGridSpecial.CurrentColumn.FieldName.Equals("end_date"))
                    dataGridSpecial.SetCellValue(dataGridSpecial.View.FocusedRowHandle, dataGridSpecial.CurrentColumn.FieldName, null);
                else if (dataGridSpecial.CurrentColumn.FieldName.Equals("dc"))
                    dataGridSpecial.SetCellValue(dataGridSpecial.View.FocusedRowHandle, dataGridSpecial.CurrentColumn.FieldName, 0);
            }
            // Return acts only in the customer-name column.
            if (e.Key == Key.Return)
            {
                string strField = string.Empty;
                string[] editColumns = { "comp_name" };

                if (!editColumns.Contains<string>(dataGridSpecial.CurrentColumn.FieldName))
                    return;
                string s = string.Empty;
                string editorValue = string.Empty;
                if (dataGridSpecial.GetFocusedValue() != null)
                    s = dataGridSpecial.GetFocusedValue().ToString();
                if (dataGridSpecial.View.ActiveEditor != null && (dataGridSpecial.View.ActiveEditor.EditValue != null))
                    editorValue = dataGridSpecial.View.ActiveEditor.EditValue.ToString();

                // When both the stored value and the editor text are empty, the editor value is
                // set to 1 and then back to empty. The editor then holds a changed empty value
                // rather than an untouched one.
                if (s == string.Empty && editorValue == string.Empty)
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
        /// Validation handler for the customer-name cell. It opens the customer finder with the
        /// typed text, office and mode, and allows adding a new customer there.
        /// </summary>
        private void name_Validate(object sender, GridCellValidationEventArgs e)
        {
            DataRow rDataRow = m_dtTable.Rows[dataGridSpecial.GetListIndexByRowHandle(dataGridSpecial.View.FocusedRowHandle)];
            CustomersFindWindow.Params pParams = new CustomersFindWindow.Params(e.Value == null ? string.Empty : e.Value.ToString());
            pParams.Ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());
            pParams.BizMode = this.m_BizMode;
            pParams.IsAllowAddNew = true;
            IFindBox fBox = new CustomersTable.DataFind();
            DataRow findRow = CustomersTable.ShowFindWindow(fBox, pParams, Window.GetWindow(this));

            if (findRow != null)
            {
                // The duplicate check scans every row, including the one being edited, so picking
                // the customer already on this row is rejected too.
                if (Check_CustomersCode(findRow["code"].ToString()) == false)
                {
                    System.Windows.MessageBox.Show("이미 입력된 거래처입니다", "확인");
                    dataGridSpecial.View.HideEditor();
                    return;
                }

                // If this row is the blank entry row, a new entry row is added first, so one blank
                // row always stays at the bottom.
                if (rDataRow["ccode"].ToString() == "" || rDataRow["ccode"].ToString() == string.Empty)
                {
                    AddEmptyRow_Special();
                }

                // The picked name is written into the editor so the committed cell value matches
                // the chosen customer.
                dataGridSpecial.View.ActiveEditor.EditValue = findRow["comp_name"];
                rDataRow["ccode"] = findRow["code"];
                rDataRow["code1"] = findRow["code1"];
                rDataRow["comp_name"] = findRow["comp_name"];

                // A row with a saved discount is updated to point at the new customer. Otherwise
                // any existing discount for this product, customer and mode is loaded into the
                // row.
                if (rDataRow["nidx"].ToString() != "" || rDataRow["nidx"].ToString() != string.Empty)
                {
                    if (!this.AssignData(rDataRow))
                        return;

                    if (!m_dbObject.UpdateRow(rDataRow))
                    {
                        FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                        dataGridSpecial.Focus();
                        return;
                    }
                    rDataRow["savecheck"] = rDataRow["nidx"];
                }//변화가 없을시 데이터는 불러오는 역할만
                else
                {
                    Search_SpecialDc(rDataRow);
                }

            }
            else
            {
                // When the finder is cancelled, the editor is closed; the margin is still
                // recomputed below.
                dataGridSpecial.View.HideEditor();
            }

            DispRealPercentage(dataGridSpecial.View.FocusedRowHandle);

        }
        /// <summary>
        /// Compares codes as strings. A blank or DBNull ccode becomes "", so a real code never
        /// matches an empty row. Returns false when the code is already present.
        /// </summary>
        private bool Check_CustomersCode(string _code)
        {
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                if (m_dtTable.Rows[i]["ccode"].ToString() == _code)
                {
                    return false;
                }
            }

            return true;

        }
        /// <summary>
        /// Fills the row from any saved discount for its product, customer and mode. Both pcode and
        /// ccode must parse as integers. If several rows match, the first is used.
        /// </summary>
        private void Search_SpecialDc(DataRow dtRow)
        {
            string strSql = " select nidx, dc, start_date, end_date from special_dc ";
            strSql += " where pcode = " + int.Parse(dtRow["pcode"].ToString());
            strSql += " and ccode = " + int.Parse(dtRow["ccode"].ToString());
            strSql += " and biztype = " + (int)this.m_BizMode;

            DataTable Table = GVar.Db.GetDataTable(strSql);

            // Nothing is saved yet, so the row is marked unsaved and its dates and dc are left as
            // they are.
            if (Table.Rows.Count == 0)
            {
                dtRow["savecheck"] = "False";
                return;
            }

            DataRow Row = Table.Rows[0];
            dtRow["start_date"] = Row["start_date"];
            dtRow["end_date"] = Row["end_date"];
            dtRow["dc"] = Row["dc"];
            dtRow["nidx"] = Row["nidx"];
            // savecheck mirrors nidx, the same way GetSqlSelect_Special reports saved rows.
            dtRow["savecheck"] = Row["nidx"];//특매일자가 입력될 시, 업데이트만 실행.

        }



        /// <summary>
        /// Saves each discount-cell edit as soon as it is made. An empty nidx means an insert and a
        /// present nidx means an update; either way a row without a customer is reset instead of
        /// saved.
        /// </summary>
        private void Grid_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            DataRow dtRow = m_dtTable.Rows[dataGridSpecial.GetListIndexByRowHandle(e.RowHandle)];
            DataRowView DataCheck = dataGridSpecial.GetRow(e.RowHandle) as DataRowView;

            bool b;


            if (e.OldValue == e.Value)
                return;

            // With the lock checkbox on, each change needs confirmation. Answering No writes the
            // old value back into the underlying row.
            if ((bool)chkLock.IsChecked)
            {
                if (MessageBox.Show("정말 수정하시겠습니까?" + "\n" + "이전데이터:" + e.OldValue.ToString(), "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    DataCheck.Row[e.Column.Name] = e.OldValue;
                    return;
                }
            }


            if (dtRow["nidx"].ToString() == "" || dtRow["nidx"].ToString() == string.Empty)
                b = false;
            else
                b = true;

            if (!b)
            {
                if (dtRow["ccode"].ToString() == "" || dtRow["ccode"].ToString() == string.Empty)
                {
                    // Without a customer there is nothing to key the record on, so dc goes back to
                    // 0 and both dates are cleared.
                    MessageBox.Show("거래처를 먼저 선택하여 주십시오!", "확인");
                    dtRow["dc"] = 0;
                    dtRow["start_date"] = DBNull.Value;
                    dtRow["end_date"] = DBNull.Value;
                    return;
                }
                else
                {
                    if (!AssignData(dtRow))
                        return;

                    if (!m_dbObject.InsertRow(dtRow))
                    {
                        FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                        return;
                    }
                }
            }
            else
            {
                if (dtRow["ccode"].ToString() == "" || dtRow["ccode"].ToString() == string.Empty)
                {
                    MessageBox.Show("거래처를 먼저 선택하여 주십시오!", "확인");
                    dtRow["dc"] = 0;
                    dtRow["start_date"] = DBNull.Value;
                    dtRow["end_date"] = DBNull.Value;
                    return;
                }
                else
                {
                    if (!AssignData(dtRow))
                        return;

                    if (!m_dbObject.UpdateRow(dtRow))
                    {
                        FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                        // Only a failed update restores the old value; a failed insert leaves the
                        // edited value in the row.
                        DataCheck.Row[e.Column.Name] = e.OldValue;//저장시 실패일 시 원상 복귀
                        return;
                    }
                }
            }
            // After a successful save, savecheck takes the row's nidx, so after an insert it holds
            // whatever index InsertRow left there.
            dtRow["savecheck"] = dtRow["nidx"];

            DispRealPercentage(e.RowHandle);
            dataGridSpecial.View.Focus();

        }

        /// <summary>
        /// Passes each discount column through TableBase.ChangedAssign with the value it already
        /// holds. Blank prices and dc become 0, biztype is forced to the mode's int value, and
        /// creator and updater become the login user. Always returns true.
        /// </summary>
        private bool AssignData(DataRow dtRow)
        {
            //특별할인
            TableBase.ChangedAssign(dtRow, "nidx", dtRow["nidx"]);
            TableBase.ChangedAssign(dtRow, "pcode", dtRow["pcode"]);
            TableBase.ChangedAssign(dtRow, "ccode", dtRow["ccode"]);
            TableBase.ChangedAssign(dtRow, "ocode", dtRow["ocode"]);
            TableBase.ChangedAssign(dtRow, "biztype", (int)m_BizMode);
            TableBase.ChangedAssign(dtRow, "norm", dtRow["norm"]);

            if (dtRow["buyprice"].ToString() == "" || dtRow["buyprice"].ToString() == string.Empty)
                TableBase.ChangedAssign(dtRow, "buyprice", 0);
            else
                TableBase.ChangedAssign(dtRow, "buyprice", dtRow["buyprice"]);

            if (dtRow["saleprice"].ToString() == "" || dtRow["saleprice"].ToString() == string.Empty)
                TableBase.ChangedAssign(dtRow, "saleprice", 0);
            else
                TableBase.ChangedAssign(dtRow, "saleprice", dtRow["saleprice"]);

            if (dtRow["dc"].ToString() == "" || dtRow["dc"].ToString() == string.Empty)
                TableBase.ChangedAssign(dtRow, "dc", 0);
            else
                TableBase.ChangedAssign(dtRow, "dc", dtRow["dc"]);

            TableBase.ChangedAssign(dtRow, "start_date", dtRow["start_date"]);
            TableBase.ChangedAssign(dtRow, "end_date", dtRow["end_date"]);

            TableBase.ChangedAssign(dtRow, "data_creator", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);

            return true;
        }
        /// <summary>
        /// Saves product-cell edits. Rows without a code, such as the entry row, are not written.
        /// </summary>
        private void dataview_product_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            DataRow dtRow = m_dtTable_Product.Rows[dataGridProduct.GetListIndexByRowHandle(e.RowHandle)];
            DataRowView DataCheck = dataGridProduct.GetRow(e.RowHandle) as DataRowView;
            if (e.OldValue == e.Value)
                return;

            if ((bool)chkLock.IsChecked)
            {
                if (MessageBox.Show("정말 수정하시겠습니까?" + "\n" + "이전데이터:" + e.OldValue.ToString(), "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    DataCheck.Row[e.Column.Name] = e.OldValue;
                    return;
                }
            }

            if (!(dtRow["code"].ToString() == "" || dtRow["code"].ToString() == string.Empty))
            {
                if (!AssignData_Product(dtRow))
                    return;

                if (!m_dbObject.UpdateRow_Product(dtRow, false))
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
                    DataCheck.Row[e.Column.Name] = e.OldValue;//저장시 실패일 시 원상 복귀
                    return;
                }

                DispRealPercentage_Product(e.RowHandle);

                // After a successful save the discount grid is reloaded for this product, so the
                // margins use the new prices.
                m_Pcode = int.Parse(dtRow["code"].ToString());

                Search_Special();

            }


        }

        private void dataview_product_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab moves focus to the discount grid, but only when it has rows.
            if (e.Key == Key.Tab && m_dtTable.Rows.Count > 0)
            {
                dataGridSpecial.View.Focus(); //특별할인 데이터 그리드 포커스
            }
            // Same Return handling as the customer-name cell, here for the product-name column.
            if (e.Key == Key.Return)
            {
                string strField = string.Empty;
                string[] editColumns = { "name" };

                if (!editColumns.Contains<string>(dataGridProduct.CurrentColumn.FieldName))
                    return;
                string s = string.Empty;
                string editorValue = string.Empty;
                if (dataGridProduct.GetFocusedValue() != null)
                    s = dataGridProduct.GetFocusedValue().ToString();
                if (dataGridProduct.View.ActiveEditor != null && (dataGridProduct.View.ActiveEditor.EditValue != null))
                    editorValue = dataGridProduct.View.ActiveEditor.EditValue.ToString();

                if (s == string.Empty && editorValue == string.Empty)
                {
                    if (dataGridProduct.View.ActiveEditor != null)
                    {
                        dataGridProduct.View.ActiveEditor.EditValue = 1;
                        dataGridProduct.View.ActiveEditor.EditValue = string.Empty;
                    }
                }

            }
        }
        /// <summary>
        /// Validation handler for the product-name cell. It opens the product finder for the
        /// selected office and allows adding a new product. Nothing is written to the database
        /// here; the picked product's fields are copied into the row.
        /// </summary>
        private void name_Validate_product(object sender, GridCellValidationEventArgs e)
        {
            DataRow rDataRow = m_dtTable_Product.Rows[dataGridProduct.GetListIndexByRowHandle(dataGridProduct.View.FocusedRowHandle)];
            ProductFindWindow.Params pParams = new ProductFindWindow.Params(e.Value == null ? string.Empty : e.Value.ToString());
            pParams.Ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());
            pParams.IsAllowAddNew = true;
            IFindBox fBox = new ProductTable.DataFind();
            DataRow findRow = ProductTable.ShowFindWindow(fBox, pParams, Window.GetWindow(this));

            if (findRow != null)
            {
                // The whole product table is scanned, including the current row, so picking the
                // product already on this row is rejected.
                if (Check_ProductCode(findRow["code"].ToString()) == false)
                {
                    System.Windows.MessageBox.Show("이미 입력된 상품입니다", "확인");
                    dataGridProduct.View.HideEditor();
                    return;
                }

                // Filling the blank entry row first appends a fresh entry row, so one stays at the
                // bottom.
                if (rDataRow["code"].ToString() == "" || rDataRow["code"].ToString() == string.Empty)
                {
                    AddEmptyRow_Product();
                }

                dataGridProduct.View.ActiveEditor.EditValue = findRow["name"];


                rDataRow["norm"] = findRow["norm"];

                rDataRow["buyprice"] = findRow["buyprice"];
                rDataRow["saleprice"] = findRow["saleprice"];

                rDataRow["code"] = findRow["code"];
                rDataRow["name"] = findRow["name"];
                rDataRow["ocode"] = findRow["ocode"];
                // The finder's code1 and code2 are stored as pcode1 and pcode2, the aliases used
                // by the product query.
                rDataRow["pcode1"] = findRow["code1"];

                rDataRow["pcode2"] = findRow["code2"];
                rDataRow["pce_bcode1"] = findRow["pce_bcode1"];

                DispRealPercentage_Product(dataGridProduct.View.FocusedRowHandle);


                // Points the discount grid at the picked product and reloads it.
                m_Pcode = int.Parse(findRow["code"].ToString());

                Search_Special();


            }

            else
            {
                dataGridProduct.View.HideEditor();
            }
        }
        /// <summary>
        /// String comparison against each row's code. Returns false when the product is already
        /// listed.
        /// </summary>
        private bool Check_ProductCode(string _code)
        {
            for (int i = 0; i < m_dtTable_Product.Rows.Count; i++)
            {
                if (m_dtTable_Product.Rows[i]["code"].ToString() == _code)
                {
                    return false;
                }
            }

            return true;

        }
        /// <summary>
        /// Prepares a product row for UpdateRow_Product. pcode is taken from the row's code column,
        /// blank prices become 0, and the updater is set. Always returns true.
        /// </summary>
        private bool AssignData_Product(DataRow dtRow)
        {
            TableBase.ChangedAssign(dtRow, "pcode", dtRow["code"]);//pcode
            TableBase.ChangedAssign(dtRow, "ocode", dtRow["ocode"]);

            TableBase.ChangedAssign(dtRow, "norm", dtRow["norm"]);


            if (dtRow["buyprice"].ToString() == "" || dtRow["buyprice"].ToString() == string.Empty)
                TableBase.ChangedAssign(dtRow, "buyprice", 0);
            else
                TableBase.ChangedAssign(dtRow, "buyprice", dtRow["buyprice"]);

            if (dtRow["saleprice"].ToString() == "" || dtRow["saleprice"].ToString() == string.Empty)
                TableBase.ChangedAssign(dtRow, "saleprice", 0);
            else
                TableBase.ChangedAssign(dtRow, "saleprice", dtRow["saleprice"]);

            TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);

            return true;
        }
        /// <summary>
        /// Deletion requires delete rights. A negative focused handle means no data row is focused.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.DEL, false, true, true))
                return;

            if (dataGridSpecial.View.FocusedRowHandle < 0)
            {
                MsgBox.ShowInformation("삭제할 대상이 없습니다.", "");
                return;
            }

            DataDelete(dataGridSpecial.View.FocusedRowHandle);

        }

        /// <summary>
        /// Deletes only rows with a saved nidx, after confirmation. On success the row stays listed
        /// with its customer, but is reset to unsaved: nidx null, dc 0, dates cleared, savecheck
        /// "False". Returns false only when the user declines or the delete fails.
        /// </summary>
        private bool DataDelete(int _rowHandle)
        {
            DataRow dtRow = m_dtTable.Rows[dataGridSpecial.GetListIndexByRowHandle(_rowHandle)];

            if (dtRow["nidx"].ToString() != string.Empty || dtRow["nidx"].ToString() != "")
            {
                if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "특별 할인 삭제", false) == MessageBoxResult.No)
                    return false;

                if (!m_dbObject.DeleteRow(dtRow["nidx"].ToString()))
                {
                    dataGridSpecial.View.Focus();
                    return false;
                }

                dtRow["nidx"] = DBNull.Value;
                dtRow["dc"] = 0;
                dtRow["spPercentage"] = DBNull.Value;

                dtRow["start_date"] = DBNull.Value;
                dtRow["end_date"] = DBNull.Value;
                dtRow["savecheck"] = "False";
                DispRealPercentage(_rowHandle);
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                dataGridSpecial.View.Focus();


            }
            else
            {
                MsgBox.ShowInformation("특별할인이 등록되지 않은 행입니다.", "");
                dataGridSpecial.View.Focus();
            }

            return true;

        }

        /// <summary>
        /// Margin after discount = (sale - buy - dc) / sale * 100. With sale 10000, buy 7000 and dc
        /// 500, that gives 25. A sale price of 0 gives NaN or infinity, which is stored as DBNull.
        /// dc is parsed directly, so it must hold a number; the query turns null into 0.
        /// </summary>
        private void DispRealPercentage(int _Row)
        {
            DataRow dr = m_dtTable.Rows[dataGridSpecial.GetListIndexByRowHandle(_Row)];
            double d_BuyPrice = 0;
            double d_SalePrice = 0;

            if (dr["buyprice"].ToString() != "" || dr["buyprice"].ToString() != string.Empty)
                d_BuyPrice = double.Parse(dr["buyprice"].ToString());

            if (dr["saleprice"].ToString() != "" || dr["saleprice"].ToString() != string.Empty)
                d_SalePrice = double.Parse(dr["saleprice"].ToString());

            double checkDc = double.Parse(dr["dc"].ToString());

            double d_Buyper = ((d_SalePrice - d_BuyPrice - checkDc) / d_SalePrice) * 100;

            if (!double.IsNaN(d_Buyper) && (!double.IsInfinity(d_Buyper)))
            {
                dr["spPercentage"] = d_Buyper;
            }

            else
            {
                dr["spPercentage"] = DBNull.Value;
            }
        }
        /// <summary>
        /// Opens the category picker. On OK it selects the chosen sub-category code in the category
        /// combo and reruns the product query.
        /// </summary>
        private void btnProduct_Click(object sender, RoutedEventArgs e)//상품정보
        {
            ProductCategoryPopUpWindow productPopUp = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            productPopUp.Owner = this.Owner;
            bool? result = productPopUp.ShowDialog();
            if (result == true)
            {
                cmbProduct.SelectedValue = productPopUp.Code2_Sub_Result;
                this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Adds and fills pPercentage = (sale - buy) / sale * 100 for each row. Sale 1200 and buy
        /// 900 give 25. A zero sale price gives DBNull. Adding the column throws if it already
        /// exists, so this must run once per freshly loaded table.
        /// </summary>
        private void setpPercentage(DataTable Table)
        {
            Table.Columns.Add("pPercentage", typeof(double));

            for (int i = 0; i < Table.Rows.Count; i++)
            {
                double d_BuyPrice = 0;
                double d_SalePrice = 0;

                if (Table.Rows[i]["buyprice"].ToString() != string.Empty || Table.Rows[i]["buyprice"].ToString() != "")
                    d_BuyPrice = double.Parse(Table.Rows[i]["buyprice"].ToString());

                if (Table.Rows[i]["saleprice"].ToString() != string.Empty || Table.Rows[i]["saleprice"].ToString() != "")
                    d_SalePrice = double.Parse(Table.Rows[i]["saleprice"].ToString());

                double d_Buyper = ((d_SalePrice - d_BuyPrice) / d_SalePrice) * 100;

                if (!double.IsNaN(d_Buyper) && (!double.IsInfinity(d_Buyper)))
                {
                    Table.Rows[i]["pPercentage"] = d_Buyper;
                }

                else
                {
                    Table.Rows[i]["pPercentage"] = DBNull.Value;
                }
            }
        }
        /// <summary>
        /// Same as setpPercentage, but dc is also subtracted, and the result goes into
        /// spPercentage. Sale 1200, buy 900 and dc 60 give 20.
        /// </summary>
        private void setspPercentage(DataTable Table)
        {
            Table.Columns.Add("spPercentage", typeof(double));

            for (int i = 0; i < Table.Rows.Count; i++)
            {
                double d_BuyPrice = 0;
                double d_SalePrice = 0;

                if (Table.Rows[i]["buyprice"].ToString() != string.Empty || Table.Rows[i]["buyprice"].ToString() != "")
                    d_BuyPrice = double.Parse(Table.Rows[i]["buyprice"].ToString());

                if (Table.Rows[i]["saleprice"].ToString() != string.Empty || Table.Rows[i]["saleprice"].ToString() != "")
                    d_SalePrice = double.Parse(Table.Rows[i]["saleprice"].ToString());

                double checkDc = double.Parse(Table.Rows[i]["dc"].ToString());

                double d_Buyper = ((d_SalePrice - d_BuyPrice - checkDc) / d_SalePrice) * 100;

                if (!double.IsNaN(d_Buyper) && (!double.IsInfinity(d_Buyper)))
                {
                    Table.Rows[i]["spPercentage"] = d_Buyper;
                }

                else
                {
                    Table.Rows[i]["spPercentage"] = DBNull.Value;
                }
            }
        }
        private void chkLock_Click(object sender, RoutedEventArgs e)
        {
            // Saved per mode so buy and sale windows keep separate lock states.
            m_cfgForm.SetValue("chkLock" + m_BizMode, chkLock.IsChecked.ToString());

        }

        private void chkPrice_Click(object sender, RoutedEventArgs e)
        {
            // Saved per mode, then the discount grid reloads so the saved-only filter takes effect
            // immediately.
            m_cfgForm.SetValue("chkPrice" + m_BizMode, chkPrice.IsChecked.ToString());
            Search_Special();
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// A change with no removed item, such as the first selection, is ignored, so only a real
        /// switch between offices reruns the query.
        /// </summary>
        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            // A null selection stores the value under the key without the mode suffix, defaulting
            // to "-1".
            if (cmbProduct.SelectedValue != null)
                m_cfgForm.SetValue("cmbProduct" + m_BizMode, cmbProduct.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("cmbProduct" + m_BizMode, m_cfgForm.GetValue("cmbProduct", "-1"));

            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        /// <summary>
        /// Keeps the discount grid in step with the focused product. Notifications without a routed
        /// event are ignored. A row without a code, or no row, sets m_Pcode to -1 before the
        /// reload.
        /// </summary>
        private void dataGridProduct_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;

            DataRowView dataRowView = e.NewItem as DataRowView;

            if (dataRowView != null && dataRowView.Row["code"].ToString() != "")
                m_Pcode = int.Parse(dataRowView.Row["code"].ToString());
            else m_Pcode = -1;

            Search_Special();
        }// 상품정보를 행으로 선택 시 자동 이벤트 발생

        private void btnCopy_Click(object sender, RoutedEventArgs e)//복사 버튼
        {


            if (m_dtTable.Rows.Count < 0)
            {
                MsgBox.ShowInformation("먼저 특별할인 조회 후 [복사]가능합니다.", "");
                return;
            }

            // Copying needs at least one row with a saved discount (non-empty nidx).
            bool b = false;
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                if (m_dtTable.Rows[i]["nidx"].ToString() != null && m_dtTable.Rows[i]["nidx"].ToString() != "")
                {
                    b = true;
                    break;
                }
            }

            if (!b)
            {
                MsgBox.ShowInformation("복사할 특별할인이 한건도 없습니다.", "");
                return;
            }


            // The focused product's name, code and the selected office are passed with the current
            // discount table to the copy window.
            if (dataGridProduct.GetCellValue(dataGridProduct.View.FocusedRowHandle, "code") == null)
                return;
            var name = dataGridProduct.GetCellValue(dataGridProduct.View.FocusedRowHandle, "name").ToString();

            var pCode = int.Parse(dataGridProduct.GetCellValue(dataGridProduct.View.FocusedRowHandle, "code").ToString());
            var oCode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());

            SpecialDcProductCopyWindow bWin = new SpecialDcProductCopyWindow(this.m_BizMode, this.m_dtTable, name, pCode, oCode);
            bWin.Owner = this.Owner;


            bWin.ShowDialog();

        }
        /// <summary>
        /// Same formula as setpPercentage for a single product row: (sale - buy) / sale * 100. It
        /// runs after a price edit or a product pick.
        /// </summary>
        private void DispRealPercentage_Product(int _Row)
        {
            DataRow dr = m_dtTable_Product.Rows[dataGridProduct.GetListIndexByRowHandle(_Row)];
            double d_BuyPrice = 0;
            double d_SalePrice = 0;

            if (dr["buyprice"].ToString() != "" || dr["buyprice"].ToString() != string.Empty)
                d_BuyPrice = double.Parse(dr["buyprice"].ToString());

            if (dr["saleprice"].ToString() != "" || dr["saleprice"].ToString() != string.Empty)
                d_SalePrice = double.Parse(dr["saleprice"].ToString());

            double d_Buyper = ((d_SalePrice - d_BuyPrice) / d_SalePrice) * 100;

            if (!double.IsNaN(d_Buyper) && (!double.IsInfinity(d_Buyper)))
            {
                dr["pPercentage"] = d_Buyper;
            }

            else
            {
                dr["pPercentage"] = DBNull.Value;
            }
        }

        /// <summary>
        /// The table's last row (the entry row) always compares as larger when ascending and as
        /// smaller when descending, which keeps it at the same end in both directions. All other
        /// pairs fall back to the grid's default comparison.
        /// </summary>
        private void dataGridProduct_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            var rowIndex = m_dtTable_Product.Rows.Count - 1;
            e.Handled = true;

            if (e.ListSourceRowIndex1 == rowIndex)
            {
                e.Result = (e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending) ? 1 : -1;
                return;
            }

            if (e.ListSourceRowIndex2 == rowIndex)
            {
                e.Result = (e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending) ? -1 : 1;
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Same entry-row ordering rule as the product grid, applied to the discount table.
        /// </summary>
        private void dataGridSpecial_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            var rowIndex = m_dtTable.Rows.Count - 1;
            e.Handled = true;

            if (e.ListSourceRowIndex1 == rowIndex)
            {
                e.Result = (e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending) ? 1 : -1;
                return;
            }

            if (e.ListSourceRowIndex2 == rowIndex)
            {
                e.Result = (e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending) ? -1 : 1;
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// A customer search refreshes only the discount grid; the product list is left as it is.
        /// </summary>
        private void searchManageBox_Customers_Query(object sender, EventArgs e)
        {
            Search_Special();
        }
    }
}
