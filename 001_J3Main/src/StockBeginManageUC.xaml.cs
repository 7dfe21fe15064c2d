/*
 * Shows and edits each product's opening stock (stock_begin rows with yyyymm 0) for the logged-in
 * office and a chosen storehouse, next to the current stock from stock_current. The constructor
 * loads the configs, and the Loaded handler fills the combos, search boxes and grid columns.
 * ContentRendered then checks authority and may lock the editable columns. RefreshSheet combines
 * the SELECT from GetSheetSelectSQL with filters from the controls and binds the result to the
 * grid as m_dtTable, a new table on every query. Grid_CellValueChanged keeps qty, cur_qty and the
 * box/piece split of each edited row consistent in m_dtTable and then inserts or updates the
 * stock_begin row, choosing by the row's nidx.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 기초재고 관리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class StockBeginManageUC
    {
        #region 멤버변수

        /// <summary>
        /// 기초재고 테이블
        /// </summary>
        private StockBeginTable m_dbObject;

        /// <summary>
        /// 시트에 보여지는 DataTable
        /// </summary>
        private DataTable m_dtTable;

        /// <summary>
        /// 폼 클래스 정보
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// 그리드 정보
        /// </summary>
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// 전체 제품 수
        /// </summary>
        private int m_countAll;

        #endregion

        #region 생성자

        public StockBeginManageUC()
        {
            InitializeComponent();

            m_dbObject = new StockBeginTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is keyed by the form config's ID, so m_cfgForm must be obtained
            // before this line.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #endregion

        #region [ 기본 이벤트 ] ----------

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // InitControls returns false only when LoadedCommon fails; the window then closes
            // before any query runs.
            if (!InitControls()) //화면에 사용되는 컨트롤 초기화
            {
                Close();
                return;
            }
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Authority is checked after rendering; without view/use authority the window closes
            // at once.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            // Without input authority the four editable columns become read-only and take the
            // remarks column's cell style, so they no longer look editable.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.INPUT, false, true, true))
            {
                dataGrid1.Columns["qty"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["price"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["box_qty"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;                
                dataGrid1.Columns["piece_qty"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["qty"].CellStyle = dataGrid1.Columns["remarks"].CellStyle;
                dataGrid1.Columns["price"].CellStyle = dataGrid1.Columns["remarks"].CellStyle;
                dataGrid1.Columns["box_qty"].CellStyle = dataGrid1.Columns["remarks"].CellStyle;
                dataGrid1.Columns["piece_qty"].CellStyle = dataGrid1.Columns["remarks"].CellStyle;
            }

            // Counts products with code above 0, the same product filter that GetSheetSelectSQL
            // starts from.
            m_countAll = GVar.Db.GetRowCount("product_m", "code > 0");
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves the form settings and the grid layout so the next opening restores them.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5, F7 and F8 with no modifier key simulate clicks on the query, print and Excel
            // buttons, so the same click handlers run as for the mouse.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                    }
                    break;
            }
        }

        #endregion

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the grid in landscape, with the window title as the header title and the
            // user's office name on the left.
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            content.IsLandscape = true;

            dataGrid1.PrintDialog(content);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region [ 공용 이벤트 ]

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means the combo went from no selection to its first one, as
            // happens while it is being filled, so no query is run then.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            ControlsUtil.PerformClick(btnQuery);
        }

        #endregion

        #region 화면구성

        private bool InitControls()
        {
            // LoadedCommon gets the form config first; when it fails the caller closes the window.
            if (!LoadedCommon(m_cfgForm))
            {
                return false;
            }

            // The category combo gets an "all" entry at index 0, which RefreshSheet treats as "no
            // category filter".
            FillComboBoxUtil.Fill(cmbProductCategory,
                ProductCategoryTable.GetFillComboBoxData(true), FillComboBoxUtil.TopItemType.ALL, null);


            // Only storehouses of the login office are listed, with no "all" entry, and the user's
            // own storehouse is preselected; GetSheetSelectSQL casts SelectedValue to int, so it
            // relies on a value always being selected.
            FillComboBoxUtil.Fill(cmbStoreHouses,
                StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode, ""), FillComboBoxUtil.TopItemType.NONE,
                GVar.LoginUser.StoreHouseCode);

            ArrayList arrSearchItems = new ArrayList();
            // Each search item pairs an SQL column expression with a label; the barcode item
            // searches the three piece and three box barcode columns together.
            arrSearchItems.Add(new SearchManageBox.SearchItem("m.code1", "코드", true));
            arrSearchItems.Add(new SearchManageBox.SearchItem("m.code2", "관리코드"));
            arrSearchItems.Add(new SearchManageBox.SearchItem("m.name", "상품명"));
            arrSearchItems.Add(new SearchManageBox.SearchItem("m.norm", "규격"));
            arrSearchItems.Add(new SearchManageBox.SearchItem("m.remarks", "비고"));
            arrSearchItems.Add(new SearchManageBox.SearchItem("m.pce_bcode1, m.pce_bcode2, m.pce_bcode3, " +
                "m.box_bcode1, m.box_bcode2, m.box_bcode3", "바코드"));
            // The search box is configured with this list and the form config; its GetSQL result
            // is later wrapped in parentheses by RefreshSheet.
            searchManageBox.Setting(arrSearchItems, 4, m_cfgForm);
            searchLimitBox.Setting(m_cfgForm);

            // Restores the hide-zero checkbox from the form config, defaulting to unchecked;
            // HiddenZero_Clicked writes the value back.
            chkHiddenZero.IsChecked = Boolean.Parse(m_cfgForm.GetValue("기초재고_0_숨김", false.ToString()));
            // spread 초기화
            InitSpread();
            return true;
        }

        /// <summary>
        /// sprd 설정
        /// </summary>
        private void InitSpread()
        {
            // Applies the saved grid config with click-to-sort and no custom summary.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ClickableSort,
                MjDataGrid.CustomSummaryType.None, true);

            // The creator and updater columns show employee entries in place of the stored user
            // codes.
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // Quantity and price columns use the decimal places set in the database config.
            dataGrid1.SetColumnTypeNumber("cur_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, true, true);

            // The box and piece columns are shown, printed and offered in the column chooser only
            // when box units are in use, and they are formatted with 0 decimals.
            dataGrid1.Columns["box_qty"].Visible = GVar.IsBoxUse;
            dataGrid1.Columns["box_qty"].AllowPrinting = GVar.IsBoxUse;
            dataGrid1.Columns["box_qty"].ShowInColumnChooser = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].Visible = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].AllowPrinting = GVar.IsBoxUse;
            dataGrid1.Columns["piece_qty"].ShowInColumnChooser = GVar.IsBoxUse;
            dataGrid1.SetColumnTypeNumber("box_qty", 0, false, true, true);
            dataGrid1.SetColumnTypeNumber("piece_qty", 0, false, true, true);
        }

        #endregion

        #region 데이터 처리

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            // A storehouse change reloads the whole sheet, because both stock joins in the SQL
            // depend on the selected storehouse.
            RefreshSheet();
        }

        private void RefreshSheet()
        {
            // The base SQL ends with "WHERE m.code > 0", so every filter below is appended with
            // AND.
            string sql = GetSheetSelectSQL();

            if (m_dtTable != null)
            {
                m_dtTable = null;
            }

            // Index 0 is the "all" entry; other categories match by code2 prefix, so subcategories
            // whose code2 starts with the selected code are included.
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sql += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }

            if (!searchManageBox.IsEmpty())
            {
                sql += " AND (" + searchManageBox.GetSQL() + ")";
            }

            // Hidden products and set products (set_yn) are always left out, whatever the filters.
            sql += " AND m.hidden = 0";

            if (chkHiddenZero.IsChecked == true)
            {
                // Products with no stock_begin row have a NULL qty, and in SQL NULL <> 0 is not
                // true, so they are hidden as well when this option is on.
                sql += " AND b.qty <> 0";
            }

            sql += " AND m.set_yn = 0";
            sql += " ORDER BY m.code";

            // The limit is applied last, after ORDER BY, so it keeps the first rows in
            // product-code order.
            if (searchLimitBox.IsChecked)
            {
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }

            try
            {
                // On a query error the exception is reported and the grid keeps its previous
                // source, while m_dtTable is already null.
                m_dtTable = GVar.Db.GetDataTable(sql);
                dataGrid1.ItemsSource = m_dtTable;

            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            }

            // Sets the product code as the table's primary key, so rows can be identified by code.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new[] { "code" });

            // An empty result gets a floating message; otherwise focus moves into the grid view.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }

            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// Returns 0 for null or empty input, the parsed number for integer text, 1 for "True" and
        /// 0 for "False"; any other text gives 0, because TryParse leaves result at 0 when it
        /// fails.
        /// </summary>
        private int ConvertInt(string value)
        {
            int result = 0;

            if (value == null || value.Length == 0)
                return 0;

            if (Int32.TryParse(value, out result) != true)
            {
                if (value == "True")
                {
                    result = 1;                
                }
                else if (value == "False")
                {
                    result = 0;
                }
            }

            return  result; 
            

        }

        // 데이터를 조회한다.
        private string GetSheetSelectSQL()
        {
            string ocode = string.Empty;
            string scode = string.Empty;

            // ocode is the login office; scode is the selected storehouse code, taken only when
            // the value is above 0.
            ocode = GVar.LoginUser.OfficeCode.ToString();
            scode = (int)cmbStoreHouses.SelectedValue > 0 ? cmbStoreHouses.SelectedValue.ToString() : "";

            string sql = "SELECT";
            sql += " m.code, m.code1, m.code2, m.name, m.norm, m.packqty, m.remarks, m.pce_bcode1, m.pce_bcode2, m.pce_bcode3, m.box_bcode1, m.box_bcode2, m.box_bcode3, pc.code2,";
            // ISNULL defaults give products without a stock_begin row nidx 0, remarks '' and zero
            // timestamps; nidx 0 is how Grid_CellValueChanged knows to insert, not update.
            sql += " IIF(ISNULL(b.nidx), 0, b.nidx) AS nidx, b.qty, b.price, IIF(ISNULL(b.remarks), '', b.remarks) AS sb_remarks,";
            sql += " IIF(ISNULL(b.data_created), 0, b.data_created) AS data_created, IIF(ISNULL(b.data_updated), 0, b.data_updated) AS data_updated, b.data_updater, b.data_creator";

            // Without box use the box and piece columns are constant zeros. With box use, qty is
            // split into whole boxes (FIX truncates) and leftover pieces (MOD). For example, qty
            // 25 with packqty 12 gives box_qty 2 and piece_qty 1. A packqty of 0 yields 0 for
            // both.
            if (!GVar.IsBoxUse)
            {
                sql += ", 0 as box_qty, 0 as piece_qty, sc.qty AS cur_qty";
            }
            else
            {
                sql += ", IIF(m.packqty = 0 , 0,  FIX(b.qty / m.packqty)) as box_qty";
                sql += ", IIF(m.packqty = 0 , 0,  b.qty MOD m.packqty) as piece_qty";
                sql += ", sc.qty AS cur_qty";
            }

            sql += " FROM";
            sql += " product_m AS m";  
            // The inner join drops products whose category row does not exist.
            sql += " INNER JOIN product_category as pc ON (pc.code = m.prod_cate_code )";

            // Current stock for the selected storehouse and office; the LEFT JOIN keeps products
            // with no stock_current row, whose cur_qty is then NULL.
            sql += " LEFT JOIN stock_current AS sc ON (m.code = sc.pcode"
                + " AND sc.scode = " + cmbStoreHouses.SelectedValue
                + " AND sc.ocode = " + GVar.LoginUser.OfficeCode
                + ")";

            // Only the opening-stock rows (yyyymm 0) for this office and storehouse are joined,
            // again as a LEFT JOIN, so every product appears whether or not it has an opening
            // quantity.
            sql += " LEFT JOIN stock_begin AS b ON (m.code = b.pcode"
                + " AND b.ocode = " + ocode
                + " AND b.yyyymm = 0"
                + " AND b.scode = " + scode
                + ")";

            sql += " WHERE";
            // A fixed first condition, so that RefreshSheet and RefreshSheetRow can append their
            // own AND clauses.
            sql += " m.code > 0";


            return sql;
        }

        private void Grid_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {            
            if (e.OldValue == e.Value)
                return;

            // nidx is the stock_begin key read from the row; 0 means the product has no
            // opening-stock row yet.
            int? nidx = int.Parse(dataGrid1.GetCellValue(e.RowHandle, "nidx").ToString());

            int officeCode = GVar.LoginUser.OfficeCode;
            int storeHouseCode = int.Parse(cmbStoreHouses.SelectedValue.ToString());
            int productCode = int.Parse(dataGrid1.GetCellValue(e.RowHandle, "code").ToString());


            // On a row without a stock_begin record, the typed qty or cur_qty is written into
            // m_dtTable as a number at once; editing cur_qty there resets qty to 0.
            if (nidx == 0 || nidx == null)
            {
                if (e.Column.FieldName == "cur_qty")
                {
                    m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["cur_qty"] = GMod.ConvertToDouble((e.Value).ToString());
                    m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["qty"] = 0;
                }
                else if (e.Column.FieldName == "qty")
                {
                    m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["qty"] = GMod.ConvertToDouble((e.Value).ToString());
                }
            }

            // Quantity columns share one path: work out the old and new total, move the difference
            // onto the related columns, then save.
            if (e.Column.FieldName == "box_qty" || e.Column.FieldName == "piece_qty" || e.Column.FieldName == "qty" || e.Column.FieldName == "cur_qty")
            {
                if ((e.Value).ToString() != string.Empty)
                {
                    double diff_value = 0;
                    // oldValue starts as the row's current qty, an empty cell counting as 0; the
                    // box/piece branch compares the rebuilt total against it, and the qty/cur_qty
                    // branch replaces it with the edit's old value.
                    double oldValue = (dataGrid1.GetCellValue(e.RowHandle, "qty")).ToString() == string.Empty ? 0 : GMod.ConvertToDouble(dataGrid1.GetCellValue(e.RowHandle, "qty").ToString());
                    double newValue = 0;
                    double box_qty = 0;
                    double piece_qty = 0; 
                    //for box_qty/ piece_qty qty                                          

                    if (e.Column.FieldName == "box_qty" || e.Column.FieldName == "piece_qty")
                    {                        
                        if ((e.Value).ToString() != string.Empty)
                        {
                            double packqty = GMod.ConvertToDouble(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["packqty"].ToString());
                            // A box count needs a pack quantity; without one the box edit is
                            // undone in the table and the method returns before anything is saved.
                            if (packqty <= 0 && e.Column.FieldName == "box_qty")
                            {
                                MsgBox.ShowExclamation("내품수량이 관리되지 않는 품목입니다.\n"
                                                + "상품관리창에서 내품수량을 입력 후, 현재 창을 다시 여세요.");
                                m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["box_qty"] = e.OldValue;
                                return;
                            }
                            else if (packqty <= 0)
                            {
                                // Without a pack quantity, pieces alone make up the total.
                                newValue = GMod.ConvertToDouble(dataGrid1.GetCellValue(e.RowHandle, "piece_qty").ToString());
                            }
                            else
                            {
                                string str_box = dataGrid1.GetCellValue(e.RowHandle, "box_qty").ToString();
                                string str_pcs = dataGrid1.GetCellValue(e.RowHandle, "piece_qty").ToString();
                                box_qty = str_box == string.Empty ? 0 : GMod.ConvertToDouble(dataGrid1.GetCellValue(e.RowHandle, "box_qty").ToString());
                                piece_qty = str_pcs == string.Empty ? 0 : GMod.ConvertToDouble(dataGrid1.GetCellValue(e.RowHandle, "piece_qty").ToString());

                                // Pieces at or above one pack are folded into boxes. For example,
                                // with packqty 12, box 1 and piece 30 become box 3 and piece 6,
                                // and newValue is 3 * 12 + 6 = 42.
                                if (packqty > 0 && Math.Abs(piece_qty) >= packqty)
                                {
                                    box_qty = box_qty + (int)(piece_qty / packqty);
                                    piece_qty = piece_qty % packqty;
                                    
                                    m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["box_qty"] = box_qty;
                                    m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["piece_qty"] = piece_qty;
                                }
                                newValue = (box_qty * packqty + piece_qty);
                            }

                            // If the rebuilt total equals the stored qty, nothing is changed or
                            // saved.
                            if(oldValue == newValue)
                            {
                                // qty modify process skip.
                                return;
                            }
                        }
                    }
                    else if (e.Column.FieldName == "qty" || e.Column.FieldName == "cur_qty")
                    {
                        //qty modify process
                        if ((e.OldValue).ToString() == string.Empty)
                        {
                            // An empty old or new value counts as 0, so clearing a cell is treated
                            // as a change to zero.
                            oldValue = 0; 
                        }
                        else
                        {
                            oldValue = GMod.ConvertToDouble((e.OldValue).ToString());
                        }

                        if ((e.Value).ToString() == string.Empty)
                        {
                            newValue = 0;
                        }
                        else
                        {
                            newValue = GMod.ConvertToDouble((e.Value).ToString());
                        }
                        //end qty vaule retreive.
                    }                    

                    // The difference is added onto the other columns below. For example, editing
                    // qty from 10 to 15 gives diff 5, and cur_qty then goes from 40 to 45.
                    diff_value = newValue - oldValue;

                    //qty check
                    if (e.Column.FieldName == "qty")
                    {
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["cur_qty"] = GMod.ConvertToDouble(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["cur_qty"].ToString()) + diff_value;
                    }
                    else if ((e.Column.FieldName == "box_qty" || e.Column.FieldName == "piece_qty"))
                    {
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["cur_qty"] = GMod.ConvertToDouble(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["cur_qty"].ToString()) + diff_value;
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["qty"] = GMod.ConvertToDouble(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["qty"].ToString()) + diff_value;
                    }
                    else
                    {
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["qty"] = GMod.ConvertToDouble(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["qty"].ToString()) + diff_value;
                    }
                    //qty modifier process

                    dataGrid1.BeginDataUpdate();
                    // Recalculates box_qty and piece_qty from the row's qty; the
                    // Begin/EndDataUpdate pair around it batches the grid refresh.
                    GMod.ReCalculateBoxQty(m_dtTable, dataGrid1.GetListIndexByRowHandle(e.RowHandle), "box_qty", "piece_qty", "qty");
                    dataGrid1.EndDataUpdate();

                    // Rows without a stock_begin record are inserted with both creator and updater
                    // set to the login user; existing rows are updated with the updater stamped.
                    // Either way, a failed save puts the old value back into the edited cell.
                    if (nidx == null || nidx == 0)
                    {
                        //insert data
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["data_creator"] = GVar.LoginUser.UserCode;
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["data_updater"] = GVar.LoginUser.UserCode;

                        if (m_dbObject.DBInsert(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)], officeCode, storeHouseCode) == false)
                        {
                            dataGrid1.SetCellValue(e.RowHandle, e.Column, e.OldValue);
                        }
                    }
                    else
                    {
                        //update
                        m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["data_updater"] = GVar.LoginUser.UserCode;
                        if (m_dbObject.UpdateStockBeginQty(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)], officeCode, storeHouseCode) == false)
                        {
                            dataGrid1.SetCellValue(e.RowHandle, e.Column, e.OldValue);
                        }
                    }
                }
            }
            else if (e.Column.FieldName == "price" && (e.Value).ToString() != string.Empty)
            {
                // A price can be entered only when the row already has a qty; otherwise a message
                // is shown and the cell is reset to its old value.
                string sr_qnt = (dataGrid1.GetCellValue(e.RowHandle, "qty")).ToString();

                if (sr_qnt == string.Empty && (e.Value).ToString() != string.Empty)
                {
                    System.Windows.MessageBox.Show("수량이 입력된 경우만 재고단가 입력이 가능합니다.", ApplicationDetails.ProductName);
                    dataGrid1.SetCellValue(e.RowHandle, e.Column, e.OldValue);
                    return;
                }
                else
                {
                    // The price is saved with the updater stamp; if the update fails, the old
                    // price is put back into the cell.
                    m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]["data_updater"] = GVar.LoginUser.UserCode;
                    if (!m_dbObject.UpdateStockBeginPrice(m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)]))
                    {
                        dataGrid1.SetCellValue(e.RowHandle, e.Column, e.OldValue);
                    }
                }
            }
            // Marks all edits in m_dtTable as accepted, so the table holds no pending row changes
            // after each handled edit.
            m_dtTable.AcceptChanges();
        }

        private void RefreshSheetRow(string _code)
        {
            // Reloads one row, selected by its stock_begin nidx, with the same column list, and
            // writes it over the matching row in m_dtTable; if no row is found, nothing changes.
            string sql = GetSheetSelectSQL();
            sql += " AND b.nidx = " + _code;

            DataRow dr = GVar.Db.GetDataRow(sql);

            if (dr == null)
            {
                return;
            }

            GVar.Db.DataRowOverwrite(dr, m_dtTable);
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // Opens the category search popup owned by this window's owner; on OK the chosen code
            // is selected in the combo and the sheet is reloaded.
            ProductCategoryPopUpWindow popUp =
                new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH)
                {
                    Owner = Owner
                };

            bool? ret = popUp.ShowDialog();
            if (ret == true)
            {
                cmbProductCategory.SelectedValue = popUp.Code2_Sub_Result;
                RefreshSheet();
            }
        }

        #endregion

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the first selection made while the combo is being filled, as with the other
            // combos.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            RefreshSheet();
        }

        private void GridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete pressed while no cell editor is open sets a quantity or price cell to 0.0 and
            // redraws the row; other columns ignore it.
            if (e.Key == Key.Delete)
            {
                if (dataview.ActiveEditor == null)
                {
                    if (dataGrid1.CurrentColumn.FieldName.Equals("box_qty") || dataGrid1.CurrentColumn.FieldName.Equals("piece_qty")
                        || dataGrid1.CurrentColumn.FieldName.Equals("qty") || dataGrid1.CurrentColumn.FieldName.Equals("price"))
                    {
                        dataGrid1.SetCellValue(dataGrid1.View.FocusedRowHandle, dataGrid1.CurrentColumn.FieldName, 0.0);
                        dataGrid1.RefreshRow(dataGrid1.View.FocusedRowHandle);
                    }
                }
            }

            if (e.Key == Key.Return)
            {
                // Enter in the price column moves to the next row's first quantity column: cur_qty
                // if visible, else box_qty when box units are in use, else qty. On the last row
                // the key is not marked handled, so the grid's default Enter behavior applies.
                if (dataGrid1.CurrentColumn == dataGrid1.Columns["price"])
                {
                    if (dataGrid1.View.FocusedRowHandle != dataGrid1.VisibleRowCount - 1) // 마지막 행이 아니면
                    {
                        dataGrid1.View.MoveNextRow();
                        if (dataGrid1.Columns["cur_qty"].Visible)
                        {
                            dataGrid1.CurrentColumn = dataGrid1.Columns["cur_qty"];
                        }
                        else if (GVar.IsBoxUse && dataGrid1.Columns["box_qty"].Visible)
                        {
                            dataGrid1.CurrentColumn = dataGrid1.Columns["box_qty"];
                        }
                        else
                        {
                            dataGrid1.CurrentColumn = dataGrid1.Columns["qty"];
                        }                        
                        e.Handled = true;
                    }
                }
            }
        }

        private void HiddenZero_Clicked(object sender, RoutedEventArgs e)
        {
            // Saves the checkbox state to the form config, under the key that InitControls reads,
            // and reloads with the new filter.
            m_cfgForm.SetValue("기초재고_0_숨김", chkHiddenZero.IsChecked.ToString());
            RefreshSheet();
        }
    }
}
