/*
 * Builds a daily stock report for a chosen date range, office and storehouse, shows it in a
 * DevExpress grid, and lets the user print, export, change options and record stock adjustments. A
 * query runs in three stages. One SQL statement lists products per storehouse. Two families of SQL
 * statements gather the quantities before the range and inside it, and each family is merged with
 * Union and then summed per product and storehouse by GetGroupBySum. Those totals are left-joined
 * to the product list in LINQ to give opening, in, out and current quantities, with an optional
 * cost for each row from GetCost. After an adjustment is saved, RefreshSheetRow and RefreshRowSum
 * patch the focused row and its subtotal rows in place instead of querying again.
 */
namespace J3Main
{
    using System.Collections.Generic;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using DevExpress.Data;
    using DevExpress.Xpf.Grid;
    using MjLib;
    using MjWpfControls;
    using MjWpfForms;
    using J3Main.DbObject;
    using J3Main.Modules;
    using J3Main.UserControls;

    [DesignTimeVisible(false)]
    public partial class StockDailyReportUC : MdiChildCommon
    {
        /// <summary>
        /// Table bound to the grid after a query, with the subtotal and grand-total rows that
        /// RefreshRowSum later looks up by their marker text. It starts as null, and
        /// StockEditWindowShow checks it before opening the edit window.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Per-user form settings, keyed by this class name. Checkbox states and option flags are
        /// stored in it as "True"/"False" strings.
        /// </summary>
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings, looked up through the form config's ID and handed to SetMjStyle.
        /// </summary>
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// These six flags are copied from m_cfgForm by LoadOptions and read only when a query
        /// runs, so an option change takes effect on the next query. chkHidePD lets hidden products
        /// through. chkViewZero keeps rows with zero stock. chkViewNoPD drops the stock-management
        /// filter and excludes set parents. chkViewCategory and chkViewPD add subtotal rows.
        /// chkNoBuyVat makes GetCost use purchase prices without VAT.
        /// </summary>
        private bool chkHidePD;
        private bool chkViewZero;
        private bool chkViewNoPD;
        private bool chkViewCategory;
        private bool chkViewPD;
        private bool chkNoBuyVat;
        /// <summary>
        /// Number of selected grid rows, refreshed on every selection change.
        /// </summary>
        private int selectCount;
        /// <summary>
        /// Accumulators for the multi-query merges. The first query of each builder assigns the
        /// field outright, which drops the previous run's rows. Every later query is appended
        /// through AddPreQtyTable or AddInOutQtyTable.
        /// </summary>
        private DataTable GetPreQtySQL_Dt;
        private DataTable GetInOutQtySQL_Dt;

        public StockDailyReportUC()
        {
            InitializeComponent();
            // The form config has to exist before the grid config, because the grid config is
            // keyed by the form config's ID.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// Doubles each single quote so that text can sit inside a quoted SQL literal; for example
        /// a'b becomes a''b. A null value becomes an empty string. It is applied to text the user
        /// types (product name, load place), while numeric codes are concatenated without it.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // InitControls returns false when LoadedCommon fails, and the window is then closed.
            if (!InitControls())
            {
                Close();
            }
            ProductFindWindow.Params findParams = new ProductFindWindow.Params("");
            findParams.IsShowBoxData = false;
            findParams.IsShowSetData = false;
            fbProduct.Parms = findParams;
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Form settings are written through ClosingCommon, and then the grid is asked to save
            // its layout for the next opening.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The function keys work only when pressed without modifiers: F5 runs the query, F7
            // prints and F8 exports. Each one triggers the matching button, so the button's own
            // handler runs.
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

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent printContent = new MjDataGridPrintContent();
            printContent.Header.Title = Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            // The header keeps only the text after the first ']' of the storehouse combo, which
            // cuts off a bracketed prefix. When the text has no ']', IndexOf returns -1 and
            // Substring(0) keeps the whole text.
            string storeText = cmbStoreHouses.Text;
            printContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ", 창고: " + storeText.Substring(storeText.IndexOf("]") + 1) + " )";
            printContent.IsLandscape = true;
            dataGrid1.PrintDialog(printContent, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Passing false means a query with no narrowing filter still asks the user for
            // confirmation.
            RefreshSheet(false);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
            {
                return false;
            }

            FillComboBoxUtil.Fill(cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL, null);
            // The office combo starts on the user's own office, and non-admins cannot change it.
            // The storehouse list is built for the login office and preselects the user's
            // storehouse.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            if (!GVar.LoginUser.IsAdmin)
            {
                cmbOffice.IsEnabled = false;
            }
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode, ""), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

            InitSpread();
            // Load places depend on the office and storehouse selected just above, so this call
            // has to follow the combo fills.
            InitLoadPlace(cmbOffice.SelectedValue, cmbStoreHouses.SelectedValue);
            InitQueryMethod();

            // Checkbox states are restored from config strings. bool.Parse throws on anything
            // other than True or False (case is ignored), so these keys must only be written with
            // bool.ToString, as the click handlers do.
            chkShowMinus.IsChecked = bool.Parse(m_cfgForm.GetValue("마이너스_재고만_보기", "False"));
            chkShowOnlyDeal.IsChecked = bool.Parse(m_cfgForm.GetValue("입출_품목만_조회", "False"));
            LoadOptions();
            return true;
        }

        /// <summary>
        /// Re-reads the six option flags, treating a missing key as False. It is called at start-up
        /// and again after the option window closes.
        /// </summary>
        private void LoadOptions()
        {
            chkHidePD = bool.Parse(m_cfgForm.GetValue("일별재고현황_비관리상품포함", "False"));
            chkViewZero = bool.Parse(m_cfgForm.GetValue("일별재고현황_재고0포함", "False"));
            chkViewNoPD = bool.Parse(m_cfgForm.GetValue("일별재고현황_비재고상품보기", "False"));
            chkViewCategory = bool.Parse(m_cfgForm.GetValue("일별재고현황_분류별소계보기", "False"));
            chkViewPD = bool.Parse(m_cfgForm.GetValue("일별재고현황_품목별소계보기", "False"));
            chkNoBuyVat = bool.Parse(m_cfgForm.GetValue("일별재고현황_매입전표자료부가세제외", "False"));
        }

        private void InitQueryMethod()
        {
            // The order of the items matters. Index 0 skips costing entirely. Index 1 makes
            // RefreshSheet compute a cost through GetCost, and makes
            // cmbQueryMethod_SelectionChanged show the price columns.
            cmbQueryMethod.Items.Add("빠른조회(금액생략)");
            cmbQueryMethod.Items.Add("기본조회(평균단가)");
            cmbQueryMethod.SelectedIndex = 0;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.Report, MjDataGrid.CustomSummaryType.Sum, true, null);

            // Quantity columns use the configured number of quantity decimals and money columns
            // the price decimals. Every listed column also gets a custom total summary in the
            // footer.
            int qtyDec = GVar.ConfigDB.OptQtyDecNum;
            int priceDec = GVar.ConfigDB.OptPriceDecNum;

            dataGrid1.SetColumnTypeNumber("safe_min_qty", qtyDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("safe_max_qty", qtyDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("pre_qty", qtyDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("in_qty", qtyDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("out_qty", qtyDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("cur_qty", qtyDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("price", priceDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("stockprice", priceDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("buyprice", priceDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("buystockprice", priceDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("saleprice", priceDec, false, false, true);
            dataGrid1.SetColumnTypeNumber("salestockprice", priceDec, false, false, true);

            dataGrid1.AddTotalSummary("safe_min_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("safe_max_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("pre_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("in_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("out_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("cur_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("box_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("piece_qty", qtyDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("price", priceDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("stockprice", priceDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("buyprice", priceDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("buystockprice", priceDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("saleprice", priceDec, SummaryItemType.Custom, false, null);
            dataGrid1.AddTotalSummary("salestockprice", priceDec, SummaryItemType.Custom, false, null);

            // The box-unit columns are visible only when box units are turned on globally. Box and
            // piece counts are shown with no decimals.
            dataGrid1.SetColumnHidden("packqty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnHidden("piece_qty", !GVar.IsBoxUse);
            dataGrid1.SetColumnTypeNumber("box_qty", 0, false, false, true);
            dataGrid1.SetColumnTypeNumber("piece_qty", 0, false, false, true);

            // Without buy-price permission, both buy-price columns are hidden and a floating
            // notice is shown when the form sets up its grid.
            if (!GVar.Auth.IsShowBuyPrice)
            {
                dataGrid1.SetColumnHidden("buyprice", true);
                dataGrid1.SetColumnHidden("buystockprice", true);
                FloatMsg.Show("[매입가 보기] 권한이 없습니다.", this);
            }
        }

        /// <summary>
        /// Applies a just-saved adjustment to the focused row without running the query again. Only
        /// ADDNEW edits are applied, only when the deal date is not after the range end, and only
        /// when the storehouse matches the row's scode. A date before the range start goes to
        /// pre_qty. Otherwise a positive amount goes to in_qty and a negative one to out_qty with
        /// its minus sign stripped. For example, -3 inside the range adds 3 to out_qty. cur_qty
        /// always changes by the signed amount, here down by 3.
        /// </summary>
        private void RefreshSheetRow(SaveMode _mode, string _editDealdate, string _editStorehouseCode, string _editQty, string _editPrice)
        {
            if (_mode != SaveMode.ADDNEW)
            {
                return;
            }
            if (DateTime.Parse(_editDealdate) > DateTime.Parse(dtpDate.Text2))
            {
                return;
            }

            int rowHandle = dataGrid1.View.FocusedRowHandle;
            if (_editStorehouseCode != dataGrid1.GetCellValue(rowHandle, "scode").ToString())
            {
                return;
            }

            // The quantity arrives from the edit window as text, so double.Parse throws if it is
            // not numeric.
            double editQty = double.Parse(_editQty);
            if (DateTime.Parse(_editDealdate) < DateTime.Parse(dtpDate.Text1))
            {
                dataGrid1.SetCellValue(rowHandle, "pre_qty", double.Parse(dataGrid1.GetCellValue(rowHandle, "pre_qty").ToString()) + editQty);
            }
            else if (editQty > 0d)
            {
                dataGrid1.SetCellValue(rowHandle, "in_qty", double.Parse(dataGrid1.GetCellValue(rowHandle, "in_qty").ToString()) + editQty);
            }
            else
            {
                dataGrid1.SetCellValue(rowHandle, "out_qty", double.Parse(dataGrid1.GetCellValue(rowHandle, "out_qty").ToString()) + double.Parse(_editQty.Replace("-", "")));
            }
            dataGrid1.SetCellValue(rowHandle, "cur_qty", double.Parse(dataGrid1.GetCellValue(rowHandle, "cur_qty").ToString()) + editQty);

            // Subtotal rows are patched in the order they were created: product subtotal and
            // category subtotal when those options are on, then the grand-total row. The
            // grand-total row is always patched because RefreshSheet always adds it with its
            // marker in category_name.
            if (chkViewPD)
            {
                RefreshRowSum("[상품계]", "pname", _editDealdate, _editQty);
            }
            if (chkViewCategory)
            {
                RefreshRowSum("[분류계]", "category_name", _editDealdate, _editQty);
            }
            RefreshRowSum("[합계]", "category_name", _editDealdate, _editQty);
        }

        /// <summary>
        /// Uses the focused row handle directly as the starting index into m_dtTable.Rows. From
        /// there it takes the first row whose marker column holds the given text, and adds the
        /// amount to it using the same pre/in/out rule as RefreshSheetRow. The break means only one
        /// row changes, and if no marker row is found nothing changes. BeginDataUpdate and
        /// EndDataUpdate wrap the edits so the grid refreshes once.
        /// </summary>
        private void RefreshRowSum(string _printText, string _printTextColumnName, string _editDealdate, string _editQty)
        {
            dataGrid1.BeginDataUpdate();
            for (int i = dataGrid1.View.FocusedRowHandle; i < m_dtTable.Rows.Count; i++)
            {
                DataRow row = m_dtTable.Rows[i];
                if (row[_printTextColumnName].ToString() == _printText)
                {
                    if (DateTime.Parse(_editDealdate) < DateTime.Parse(dtpDate.Text1))
                    {
                        row["pre_qty"] = double.Parse(row["pre_qty"].ToString()) + double.Parse(_editQty);
                    }
                    else if (double.Parse(_editQty) > 0d)
                    {
                        row["in_qty"] = double.Parse(row["in_qty"].ToString()) + double.Parse(_editQty);
                    }
                    else
                    {
                        row["out_qty"] = double.Parse(row["out_qty"].ToString()) + double.Parse(_editQty.Replace("-", ""));
                    }
                    row["cur_qty"] = double.Parse(row["cur_qty"].ToString()) + double.Parse(_editQty);
                    break;
                }
            }
            dataGrid1.EndDataUpdate();
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // The popup is owned by this window's Owner. Nothing is read back from it; an accepted
            // dialog only clears the grid, so the next query starts fresh.
            ProductCategoryPopUpWindow popup = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH) { Owner = Owner };
            if (popup.ShowDialog() == true)
            {
                dataGrid1.ItemsSource = null;
            }
        }

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When no item was deselected, as on a first selection, the handler does nothing and
            // the grid is not cleared.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            dataGrid1.ItemsSource = null;
            // Storehouses are reloaded for the new office with nothing preselected, and then load
            // places are rebuilt for the new pair. The grid is cleared so rows from the old office
            // are not left on screen.
            FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(int.Parse(cmbOffice.SelectedValue.ToString()), ""), FillComboBoxUtil.TopItemType.ALL, null);
            InitLoadPlace(cmbOffice.SelectedValue, cmbStoreHouses.SelectedValue);
        }

        private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            dataGrid1.ItemsSource = null;
            InitLoadPlace(cmbOffice.SelectedValue, cmbStoreHouses.SelectedValue);
        }

        private void cmbLoadPlace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the load-place combo from the distinct non-empty load places for the office and
        /// storehouse. Each argument must be null or a boxed int because of the direct casts, and 0
        /// or null means no filter on that code. A blank first item is added, so that index 0 means
        /// no load-place filter in RefreshSheet. If ExecuteReader reports failure, the combo stays
        /// empty without the blank item.
        /// </summary>
        private void InitLoadPlace(object _ocode, object _scode)
        {
            int officeCode = 0;
            int storeHouseCode = 0;
            if (_ocode != null)
            {
                officeCode = (int)_ocode;
            }
            if (_scode != null)
            {
                storeHouseCode = (int)_scode;
            }

            string sql = "SELECT DISTINCT loadplace FROM product_loadplace ";
            sql += " WHERE 1=1 ";
            if (officeCode > 0)
            {
                sql += " AND ocode = " + officeCode;
            }
            sql += " AND loadplace <> '' ";
            if (storeHouseCode > 0)
            {
                sql += " AND scode = " + storeHouseCode;
            }
            sql += " ORDER BY loadplace ";

            // The combo is cleared before the query, so a failed read leaves no old entries
            // behind.
            cmbLoadPlace.Items.Clear();
            DbDataReader reader = null;
            try
            {
                if (!GVar.Db.ExecuteReader(sql, out reader, true))
                {
                    return;
                }
                cmbLoadPlace.Items.Add("");
                while (reader.Read())
                {
                    cmbLoadPlace.Items.Add(reader["loadplace"].ToString());
                }
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
            }
            finally
            {
                // The reader is disposed in finally, so it is released even when the loop throws.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        private void dataGrid1_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            selectCount = dataGrid1.SelectedItems.Count;
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // A double-click at or to the left of the norm column opens the product editor for
            // that row. Anywhere to the right opens the stock adjustment window. Only the left
            // button counts.
            int normIndex = dataGrid1.Columns.GetColumnByFieldName("norm").VisibleIndex;
            if (dataGrid1.CurrentColumn.VisibleIndex <= normIndex)
            {
                // The notice about product edits keeps appearing until the user answers Yes once,
                // which stores "True" under the key. The check compares strings, so a missing key
                // reads as "False" and the notice shows.
                if (m_cfgForm.GetValue("재고조회 상품수정설명", false.ToString()) == false.ToString()
                    && MsgBox.ShowYesNo("상품정보 수정내용은 현 화면(재고현황)에 바로 적용되지 않고, 다시 열 때부터 적용됩니다.\r\n다음부터 이 메시지를 생략할까요?", ApplicationDetails.ProductName, true) == MessageBoxResult.Yes)
                {
                    m_cfgForm.SetValue("재고조회 상품수정설명", true.ToString());
                }

                DataRowView rowView = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
                string pcode = rowView.Row["pcode"].ToString();
                // An empty pcode gives no product to edit, so focus goes back to the grid and no
                // editor opens.
                if (pcode == string.Empty)
                {
                    dataGrid1.Focus();
                    return;
                }
                // The editor is modal. Changes it saves are not pushed into this grid, which is
                // what the notice above tells the user.
                new ProductSaveWindow(SaveMode.EDIT) { Owner = Owner, Code = pcode }.ShowDialog();
                return;
            }

            StockEditWindowShow();
        }

        private void chkShowMinus_Click(object sender, RoutedEventArgs e)
        {
            // The state is saved to config and the grid is cleared, so a new query is needed; the
            // filter itself is applied only inside RefreshSheet. A null (indeterminate) state is
            // ignored.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsChecked.HasValue)
            {
                m_cfgForm.SetValue("마이너스_재고만_보기", checkBox.IsChecked.ToString());
                dataGrid1.ItemsSource = null;
            }
        }

        private void chkShowOnlyDeal_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsChecked.HasValue)
            {
                m_cfgForm.SetValue("입출_품목만_조회", checkBox.IsChecked.ToString());
                dataGrid1.ItemsSource = null;
            }
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // The option window receives the grid and the form config. After it closes, the flags
            // are reloaded from config, but the grid keeps its current rows until the next query.
            new StockDailyOptionWindow(dataGrid1, m_cfgForm) { Owner = Window.GetWindow(this) }.ShowDialog();
            LoadOptions();
            dataGrid1.Focus();
        }

        /// <summary>
        /// Feeds the unbound color_display column from the integer color field, and writes edits
        /// back. When reading, BitConverter splits the int into four bytes in machine order. On a
        /// little-endian machine, 0x11223344 gives the bytes 44, 33, 22, 11 (hex), so A=0x44,
        /// R=0x33, G=0x22 and B=0x11. An empty color leaves the value unset. When writing, the
        /// Color value is stored into the color cell as given.
        /// </summary>
        private void dataGrid1_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.Column.FieldName != "color_display")
            {
                return;
            }

            if (e.IsGetData)
            {
                if (e.GetListSourceFieldValue("color").ToString() != string.Empty)
                {
                    byte[] bytes = BitConverter.GetBytes(int.Parse(e.GetListSourceFieldValue("color").ToString()));
                    Color color = new Color();
                    color.A = bytes[0];
                    color.R = bytes[1];
                    color.G = bytes[2];
                    color.B = bytes[3];
                    e.Value = color;
                }
            }
            else
            {
                dataGrid1.SetCellValue(dataGrid1.GetRowHandleByListIndex(e.ListSourceRowIndex), "color", e.Value);
            }
        }

        private void btnStockEdit_Click(object sender, RoutedEventArgs e)
        {
            StockEditWindowShow();
        }

        /// <summary>
        /// Opens the adjustment window for the focused row. It refuses when no query result is
        /// bound. It also refuses when the office or storehouse combo is on index 0, the ALL item
        /// added by the fill, because an adjustment needs one concrete office and storehouse.
        /// </summary>
        private void StockEditWindowShow()
        {
            if (m_dtTable == null || dataGrid1.ItemsSource == null)
            {
                MessageBox.Show("먼저 수정할 상품을 재고 목록에서 선택하세요.", ApplicationDetails.ProductName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (cmbOffice.SelectedIndex == 0)
            {
                MessageBox.Show("전체 사업장에 대한 재고는 수정 할 수 없습니다.", ApplicationDetails.ProductName);
                return;
            }
            if (cmbStoreHouses.SelectedIndex == 0)
            {
                MessageBox.Show("전체 창고에 대한 재고는 수정 할 수 없습니다.", ApplicationDetails.ProductName);
                return;
            }

            DataRowView rowView = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            StockDailyEditWindow editWindow = new StockDailyEditWindow();
            editWindow.Owner = Window.GetWindow(this);
            editWindow.SetProductInformation(rowView.Row, cmbOffice.SelectedValue.ToString());
            editWindow.SetFormMode(SaveMode.ADDNEW);
            // Only a confirmed dialog patches the grid. The window's getters return text, which
            // RefreshSheetRow parses.
            if (editWindow.ShowDialog() == true)
            {
                RefreshSheetRow(SaveMode.ADDNEW, editWindow.GetEditDealdate(), editWindow.GetEditStoreHouseCode(), editWindow.GetEditQty(), editWindow.GetEditPrice());
            }
        }

        private void btnStockEditList_Click(object sender, RoutedEventArgs e)
        {
            // Opens the adjustment list as a separate MDI child of the main window. No filter or
            // selection is passed to it.
            MdiChildCommon child = new StockDailyEditListReportUC();
            ((MainWindow)Application.Current.MainWindow).MdiChildShow(child);
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Permission is checked after rendering, and without VIEW_OR_USE the form closes at
            // once.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }
            dtpDate.Focus();
        }

        /// <summary>
        /// Runs the whole report and binds the result. The steps are: confirm an unfiltered query,
        /// build the shared WHERE text for the quantity queries, load the product list, load the
        /// opening and in-range quantities, join them in LINQ, copy the result into a table shaped
        /// by an empty product_m query, apply the checkbox filters, and add subtotal and total
        /// rows. Exceptions are reported through GMod.ExceptionCommon. The finally block closes the
        /// wait dialog and restores the cursor on every path, including the early returns.
        /// </summary>
        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            // A query counts as covering all products unless a product code, a category, a load
            // place, or both the minus and deal-only filters narrow it. In that case the user must
            // confirm unless isSkipMsgBox is true.
            bool isAllProduct = true;
            if (fbProduct.Code != string.Empty)
            {
                isAllProduct = false;
            }
            else if (cmbProductCategory.SelectedIndex > 0)
            {
                isAllProduct = false;
            }
            else if (cmbLoadPlace.SelectedIndex > 0)
            {
                isAllProduct = false;
            }
            else if (chkShowMinus.IsChecked == true && chkShowOnlyDeal.IsChecked == true)
            {
                isAllProduct = false;
            }

            if (isAllProduct && !isSkipMsgBox && MsgBox.ShowYesNo("정말 전체 품목을 조회하시겠습니까?\n\n전체조회시 많은 시간과 메모리를 필요로 합니다.", ApplicationDetails.ProductName, false) == MessageBoxResult.No)
            {
                return;
            }

            dataGrid1.ItemsSource = null;
            this.Cursor = Cursors.Wait;
            WaitDialog waitDialog = new WaitDialog(Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            try
            {
                string sWhere = string.Empty;
                // The returned year-month gets "-01" appended and then goes back one month. So the
                // opening balance reads stock_begin for the month before the last begin month, and
                // movements are summed from that month's first day. When no begin month exists,
                // "0000-00" becomes the marker "0000-01-01", which GetPreQtySQL_Datatable turns
                // into yyyymm = 000000.
                string beginDate = Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";
                if (beginDate == "0000-00-01")
                {
                    beginDate = "0000-01-01";
                }
                else
                {
                    beginDate = DateTime.Parse(beginDate).AddMonths(-1).ToString("yyyy-MM-01");
                }
                // This is the day before the range start. The opening quantity covers movements up
                // to and including it, so the start day's own deals land in in_qty and out_qty.
                string preDateTo = dtpDate.SelectedDate1.AddDays(-1d).ToString("yyyy-MM-dd");

                // sWhere is appended at the end of several quantity queries, so it ends with the
                // GROUP BY on s.pcode and s.scode. Those queries must alias the detail table as s,
                // the product as p and the category as pc for its conditions to bind. The pb and
                // pl aliases come from addTable.
                if (cmbStoreHouses.SelectedIndex > 0)
                {
                    sWhere += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
                }
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sWhere += " AND s.pcode = " + fbProduct.Code;
                }
                else
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sWhere += " AND p.name LIKE '%" + SqlText(fbProduct.Text) + "%'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sWhere += " AND pc.code2 LIKE '%" + cmbProductCategory.SelectedValue + "%'";
                    }
                }
                if (!string.IsNullOrEmpty(fbCustomersBuy.Code))
                {
                    sWhere += " AND pb.ccode = " + fbCustomersBuy.Code;
                }
                if (cmbLoadPlace.SelectedIndex > 0)
                {
                    sWhere += " AND pl.loadplace = '" + SqlText(cmbLoadPlace.Text) + "'";
                }
                // Unless a specific product is picked or non-stock items are turned on, only
                // products flagged for stock management are counted.
                if (fbProduct.Code == string.Empty && !chkViewNoPD)
                {
                    sWhere += " AND p.stock_mng_yn = true";
                }
                sWhere += " GROUP BY s.pcode, s.scode ";

                string sql = string.Empty;
                bool isAllOffice = false;
                // Index 0 of the office combo is the ALL item.
                if (cmbOffice.SelectedIndex == 0)
                {
                    isAllOffice = true;
                }
                if (isAllOffice)
                {
                    // For all offices, the product query is wrapped as the derived table s and
                    // cross-joined with storehouses. Each product then appears once per
                    // storehouse, or for one storehouse when one is chosen. The storehouse name
                    // and code come from that outer table rather than from office_x_storehouse.
                    sql += " SELECT *,  sh.name AS storehouse, sh.code AS scode  FROM ( ";
                }
                sql += "SELECT p.code AS pcode, p.code1 AS pcode1, p.code2 AS pcode2, p.pce_bcode1, p.name AS pname, p.norm, p.unit, p.pic1 AS `image`, p.packqty, p.color_code AS color, ";
                if (!isAllOffice)
                {
                    sql += "sh.name AS storehouse, sh.code AS scode,";
                }
                sql += " pc.name AS category_name, IIF(ISNULL(pl.min_optimum_qty),0, pl.min_optimum_qty) AS safe_min_qty, IIF(ISNULL(pl.max_optimum_qty),0, pl.max_optimum_qty) AS safe_max_qty, pl.loadplace, d.buyprice, d.buyprice AS price, d.saleprice";
                sql += " FROM ";
                // Each join except the last is wrapped in its own parentheses, so the number of
                // opening parentheses must be one fewer than the number of joins that follow. With
                // all offices there are three joins (category, detail, load place). One office
                // adds office_x_storehouse and storehouses, and a chosen supplier adds product_buy
                // to either case.
                if (isAllOffice)
                {
                    if (!string.IsNullOrEmpty(fbCustomersBuy.Code))
                    {
                        sql += "(((";
                    }
                    else
                    {
                        sql += "((";
                    }
                }
                else if (!string.IsNullOrEmpty(fbCustomersBuy.Code))
                {
                    sql += "(((((";
                }
                else
                {
                    sql += "((((";
                }
                sql += "product_m AS p";
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)) ";
                sql += " INNER JOIN product_d AS d ON (p.code = d.pcode ";
                // Product detail prices are taken for the chosen office, or for the login office
                // when ALL is chosen.
                if (cmbOffice.SelectedIndex > 0)
                {
                    sql += " AND d.ocode = " + cmbOffice.SelectedValue;
                }
                else
                {
                    sql += " AND d.ocode = " + GVar.LoginUser.OfficeCode;
                }
                sql += ")) ";
                if (cmbOffice.SelectedIndex > 0)
                {
                    sql += " LEFT JOIN office_x_storehouse os ON ( d.ocode = os.ocode AND os.ocode = " + cmbOffice.SelectedValue;
                    if (cmbStoreHouses.SelectedIndex > 0)
                    {
                        sql += " AND os.scode = " + cmbStoreHouses.SelectedValue;
                    }
                    sql += ")) ";
                    sql += " LEFT JOIN storehouses sh ON (os.scode = sh.code ))";
                }
                // Load-place rows are matched to the detail office and, when no storehouse is
                // chosen, to the login user's storehouse. Because this is a LEFT JOIN, a product
                // with no such row still appears, with a null load place, and IIF/ISNULL turns its
                // safe quantities into 0.
                sql += " LEFT JOIN product_loadplace AS pl ON (  d.pcode = pl.pcode AND d.ocode = pl.ocode ";
                if (cmbOffice.SelectedIndex <= 0)
                {
                    sql += " AND pl.ocode = " + GVar.LoginUser.OfficeCode;
                }
                if (cmbStoreHouses.SelectedIndex > 0)
                {
                    sql += " AND pl.scode = " + cmbStoreHouses.SelectedValue.ToString();
                }
                else
                {
                    sql += " AND pl.scode = " + GVar.LoginUser.StoreHouseCode;
                }
                sql += ")";
                if (!string.IsNullOrEmpty(fbCustomersBuy.Code))
                {
                    sql += ") LEFT JOIN product_buy AS pb ON (d.pcode = pb.pcode AND d.ocode = pb.ocode ) ";
                }
                // Product codes of 1 or less are left out of the list.
                sql += " WHERE 1=1 AND p.code > 1";
                if (!string.IsNullOrEmpty(fbCustomersBuy.Code))
                {
                    sql += " AND pb.ccode = " + fbCustomersBuy.Code;
                }
                if (cmbLoadPlace.Text != string.Empty)
                {
                    sql += " AND pl.loadplace = '" + SqlText(cmbLoadPlace.Text) + "'";
                }
                // When chkHidePD is on, hidden products are included; otherwise only rows with
                // p.hidden = 0 pass.
                if (!chkHidePD)
                {
                    sql += " AND p.hidden = 0 ";
                }
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sql += " AND p.code = " + fbProduct.Code;
                }
                else
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sql += " AND p.name LIKE '%" + SqlText(fbProduct.Text) + "%'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
                }
                if (fbProduct.Code == string.Empty && !chkViewNoPD)
                {
                    sql += " AND p.stock_mng_yn = true";
                }
                if (isAllOffice)
                {
                    sql += " ) AS s, storehouses sh WHERE 1=1 ";
                    if (cmbStoreHouses.SelectedIndex > 0)
                    {
                        sql += " AND sh.code = " + cmbStoreHouses.SelectedValue;
                    }
                }
                // With chkViewNoPD on, products that appear as a parent in product_set are
                // excluded. In the all-office form this condition sits outside the derived table,
                // where the product code is only reachable as s.pcode.
                if (chkViewNoPD)
                {
                    sql += " AND " + (isAllOffice ? "s.pcode" : "p.code") + " NOT IN ( SELECT parent_pcode from product_set) ";
                }
                DataTable productTable = GVar.Db.GetDataTable(sql, false, false);

                // When a supplier or load-place filter is set, the quantity queries need the pd,
                // pl and pb aliases to evaluate the pb.ccode and pl.loadplace conditions in
                // sWhere. These joins are inserted after each query's own joins. The pd join is
                // limited to the office only when one is chosen.
                string addTable = string.Empty;
                if (!string.IsNullOrEmpty(fbCustomersBuy.Code) || cmbLoadPlace.SelectedIndex > 0)
                {
                    addTable += " INNER JOIN product_d AS pd ON (p.code = pd.pcode ";
                    if (cmbOffice.SelectedIndex > 0)
                    {
                        addTable += " AND pd.ocode = " + cmbOffice.SelectedValue.ToString();
                    }
                    addTable += " ) ";
                    addTable += " LEFT JOIN product_loadplace AS pl ON (  pd.pcode = pl.pcode AND pd.ocode = pl.ocode ) ";
                    addTable += " LEFT JOIN product_buy AS pb ON (pd.pcode = pb.pcode AND pd.ocode = pb.ocode  ) ";
                }

                // Both builders return one row per (pcode, scode). A null from either one ends the
                // run with an empty grid, and the finally block still runs on this return.
                DataTable preTable = GetPreQtySQL_Datatable(sWhere, beginDate, preDateTo, addTable);
                DataTable inOutTable = GetInOutQtySQL_Datatable(sWhere, addTable);
                if (preTable == null || inOutTable == null)
                {
                    dataGrid1.ItemsSource = null;
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                // Left-joins the product list to both totals on (pcode, scode), so a product with
                // no matching row gets 0 for that quantity. GetGroupBySum leaves one total row per
                // key, so each product row yields one output row. cur_qty = pre + in − out; for
                // example, 10 opening, 5 in and 3 out give 12.
                var stockList = from p in productTable.AsEnumerable()
                                join a in preTable.AsEnumerable()
                                    on new { pcode = p.Field<int>("pcode"), scode = p.Field<int>("scode") }
                                    equals new { pcode = a.Field<int>("pcode"), scode = a.Field<int>("scode") } into preRows
                                from pre in preRows.DefaultIfEmpty()
                                join b in inOutTable.AsEnumerable()
                                    on new { pcode = p.Field<int>("pcode"), scode = p.Field<int>("scode") }
                                    equals new { pcode = b.Field<int>("pcode"), scode = b.Field<int>("scode") } into inOutRows
                                from inOut in inOutRows.DefaultIfEmpty()
                                orderby p.Field<string>("category_name"), p.Field<string>("pname"), p.Field<string>("category_name"), p.Field<string>("norm"), p.Field<int>("pcode"), p.Field<string>("storehouse"), p.Field<int>("scode")
                                let preQty = pre == null ? 0d : pre.Field<double>("pre_qty")
                                let inQty = inOut == null ? 0d : inOut.Field<double>("in_qty")
                                let outQty = inOut == null ? 0d : inOut.Field<double>("out_qty")
                                select new
                                {
                                    pcode = p.Field<int>("pcode"),
                                    pcode1 = p.Field<string>("pcode1"),
                                    pcode2 = p.Field<string>("pcode2"),
                                    pce_bcode1 = p.Field<string>("pce_bcode1"),
                                    pname = p.Field<string>("pname"),
                                    norm = p.Field<string>("norm"),
                                    unit = p.Field<string>("unit"),
                                    image = p.Field<string>("image"),
                                    packqty = p.Field<int>("packqty"),
                                    color = p.Field<int>("color"),
                                    storehouse = p.Field<string>("storehouse"),
                                    category_name = p.Field<string>("category_name"),
                                    safe_min_qty = p.Field<double>("safe_min_qty"),
                                    safe_max_qty = p.Field<double>("safe_max_qty"),
                                    loadplace = p.Field<string>("loadplace"),
                                    buyprice = p.Field<double>("buyprice"),
                                    price = p.Field<double>("price"),
                                    pricelist = string.Empty,
                                    saleprice = p.Field<double>("saleprice"),
                                    scode = p.Field<int>("scode"),
                                    pre_qty = preQty,
                                    in_qty = inQty,
                                    out_qty = outQty,
                                    cur_qty = preQty + inQty - outQty,
                                    buystockprice = p.Field<double>("buyprice"),
                                    salestockprice = 0,
                                    stockprice = 0,
                                    box_qty = GMod.DivisionOrMod(preQty + inQty - outQty, p.Field<int>("packqty"), 0),
                                    piece_qty = GMod.DivisionOrMod(preQty + inQty - outQty, p.Field<int>("packqty"), 1)
                                };

                // The WHERE 1<>1 query returns no rows but gives m_dtTable the product_m column
                // types for the copied fields. The computed money and quantity columns are added
                // afterwards as double.
                sql = "SELECT p.code AS pcode, p.code1 AS pcode1, p.code2 AS pcode2, p.pce_bcode1, p.name AS pname, p.norm, p.unit, p.pic1 AS `image`, p.packqty, p.color_code AS color, '' AS storehouse, 0 AS scode,";
                sql += " '' AS category_name, 0.0 AS safe_min_qty, 0.0 AS safe_max_qty, '' AS loadplace, '' AS pricelist, ";
                sql += " 0.0 AS pre_qty, 0.0 AS in_qty, ";
                sql += " 0 AS box_qty, 0 AS piece_qty";
                sql += " FROM product_m AS p WHERE 1<> 1 ";
                m_dtTable = GVar.Db.GetDataTable(sql, true, false);
                m_dtTable.Columns.Add("price", typeof(double));
                m_dtTable.Columns.Add("buyprice", typeof(double));
                m_dtTable.Columns.Add("saleprice", typeof(double));
                m_dtTable.Columns.Add("buystockprice", typeof(double));
                m_dtTable.Columns.Add("salestockprice", typeof(double));
                m_dtTable.Columns.Add("stockprice", typeof(double));
                m_dtTable.Columns.Add("cur_qty", typeof(double));
                m_dtTable.Columns.Add("out_qty", typeof(double));

                int qtyDec = GVar.ConfigDB.OptQtyDecNum;
                foreach (var stock in stockList)
                {
                    double cost = 0d;
                    double unitPrice = 0d;
                    double curQty = 0d;
                    string priceList = string.Empty;

                    DataRow newRow = m_dtTable.NewRow();
                    newRow["pcode"] = stock.pcode;
                    newRow["pcode1"] = stock.pcode1;
                    newRow["pcode2"] = stock.pcode2;
                    newRow["pce_bcode1"] = stock.pce_bcode1;
                    newRow["pname"] = stock.pname;
                    newRow["norm"] = stock.norm;
                    newRow["unit"] = stock.unit;
                    newRow["image"] = stock.image;
                    newRow["packqty"] = stock.packqty;
                    newRow["color"] = stock.color;
                    newRow["storehouse"] = stock.storehouse;
                    newRow["category_name"] = stock.category_name;
                    newRow["safe_min_qty"] = stock.safe_min_qty;
                    newRow["safe_max_qty"] = stock.safe_max_qty;
                    newRow["loadplace"] = stock.loadplace;
                    newRow["buyprice"] = stock.buyprice;
                    newRow["saleprice"] = stock.saleprice;
                    newRow["scode"] = stock.scode;
                    // Rounding to 5 places first removes floating-point noise before rounding to
                    // the configured decimals. For example, 0.1 + 0.2 gives 0.30000000000000004,
                    // which becomes 0.3 first.
                    newRow["pre_qty"] = Math.Round(Math.Round(stock.pre_qty, 5), qtyDec);
                    newRow["in_qty"] = Math.Round(Math.Round(stock.in_qty, 5), qtyDec);
                    newRow["cur_qty"] = Math.Round(Math.Round(stock.cur_qty, 5), qtyDec);
                    newRow["out_qty"] = Math.Round(Math.Round(stock.out_qty, 5), qtyDec);

                    curQty = Math.Round(Math.Round(stock.cur_qty, 5), qtyDec);
                    // A cost is computed only for positive stock and only in the cost query mode.
                    // The profit-calculation setting is read for each row: values 0 and 1 call
                    // GetCost, and any other value leaves cost at 0. unitPrice = cost / curQty
                    // rounded to 2 places, so 960 for 10 units gives 96. Negative stock falls back
                    // to the row's price, which the product query sets to the buy price. Zero
                    // stock leaves the price at 0.
                    if (curQty > 0d)
                    {
                        if (cmbQueryMethod.SelectedIndex == 1)
                        {
                            IConfigManager profitConfig = GMod.GetUserConfig("ProfitCalcWindow", BizConfigLocation.UserConfig);
                            switch (int.Parse(profitConfig.GetValue("매출이익계산_계산법", "0").ToString()))
                            {
                                case 0:
                                case 1:
                                    cost = GetCost(stock.pcode, stock.scode, curQty, stock.buyprice, ref priceList, beginDate);
                                    break;
                            }
                            // A cost of -1 is treated as no cost and leaves unitPrice at 0.
                            if (cost == -1d)
                            {
                                cost = 0d;
                            }
                            else
                            {
                                unitPrice = Math.Round(cost / curQty, 2);
                            }
                        }
                        else
                        {
                            cost = 0d;
                            unitPrice = 0d;
                        }
                    }
                    else if (curQty < 0d)
                    {
                        unitPrice = stock.price;
                    }

                    newRow["price"] = unitPrice;
                    newRow["pricelist"] = priceList;
                    // The stock values multiply the unrounded cur_qty by each unit price and are
                    // rounded to 5 places.
                    newRow["stockprice"] = Math.Round(stock.cur_qty * unitPrice, 5);
                    newRow["buystockprice"] = Math.Round(stock.cur_qty * stock.buyprice, 5);
                    newRow["salestockprice"] = Math.Round(stock.cur_qty * stock.saleprice, 5);
                    newRow["box_qty"] = stock.box_qty;
                    newRow["piece_qty"] = stock.piece_qty;
                    m_dtTable.Rows.Add(newRow);
                }

                // The filters run on the complete table after it is built. Minus-only keeps
                // cur_qty < 0, deal-only keeps rows with any in or out, and zero-stock rows are
                // dropped unless chkViewZero is set.
                string filter = " 1 = 1 ";
                if (chkShowMinus.IsChecked == true)
                {
                    filter += " AND cur_qty < 0 ";
                }
                if (chkShowOnlyDeal.IsChecked == true)
                {
                    filter += " AND ( in_qty <> 0 OR out_qty <> 0 ) ";
                }
                if (!chkViewZero)
                {
                    filter += " AND cur_qty <> 0";
                }
                DataRow[] rows = m_dtTable.Select(filter);
                // CopyToDataTable throws on an empty row set, so the empty case returns early with
                // a message and the grid stays empty. m_dtTable then still holds the unfiltered
                // rows.
                if (rows.Length == 0)
                {
                    this.Cursor = Cursors.Arrow;
                    FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO, this);
                    return;
                }
                m_dtTable = rows.CopyToDataTable();
                dataGrid1.ItemsSource = m_dtTable;

                string groupColumn = string.Empty;
                // Subtotals are added in the order product, category, grand total. Each marker
                // text goes into pname or category_name, which is where RefreshRowSum later looks
                // for it.
                string[] sumColumns = new string[] { "safe_min_qty", "safe_max_qty", "pre_qty", "in_qty", "out_qty", "cur_qty", "price", "stockprice", "buyprice", "buystockprice", "saleprice", "salestockprice" };
                if (chkViewPD)
                {
                    groupColumn = "pcode";
                    dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable, groupColumn, sumColumns, "[상품계]", "pname");
                }
                if (chkViewCategory)
                {
                    groupColumn = "category_name";
                    dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable, groupColumn, sumColumns, "[분류계]", "category_name");
                }
                dataGrid1.AddGrandTotalSummaryRow(m_dtTable, "", sumColumns, "[합계]", "category_name");
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
            }
            finally
            {
                waitDialog.Close();
                dataGrid1.Focus();
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Estimates the cost of the current quantity by walking incoming records from the newest
        /// back, over the period from sDateFrom to the range end. The records are begin stock,
        /// purchases, set-purchase children, transfers in, adjustments, and sale lines with
        /// negative quantity. Each record covers as much of the remaining quantity as it holds, at
        /// its own unit price. For example, 10 on hand, with the newest receipt 6 at 100 and the
        /// previous one 8 at 90, gives 6×100 + 4×90 = 960. _sPriceDesc collects one "date kind
        /// price * qty" piece for each record used.
        /// </summary>
        private double GetCost(int _pcode, int _scode, double _fTotQnt, double _fBuyPrice, ref string _sPriceDesc, string sDateFrom)
        {
            double remainQty = _fTotQnt;
            double useQty = 0d;
            double unitPrice = 0d;
            double totalCost = 0d;
            string kind = string.Empty;
            string dateTo = dtpDate.SelectedDate2.ToString("yyyy-MM-dd");
            string lastBeginMonth = Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1.Date);
            string beginMonth;
            // beginMonth is the last begin month as a yyyymm number, or 0 when none exists. Only
            // the first union branch uses it.
            if (lastBeginMonth != "0000-00")
            {
                beginMonth = lastBeginMonth.Replace("-", "");
            }
            else
            {
                beginMonth = "0";
            }

            string sql = "";
            sql += " SELECT ";
            // The part column tags the source: 0 begin stock, 1 purchase, 6 set purchase, 2
            // transfer in, 3 adjustment, 5 and 7 negative sale lines. It is the second sort key
            // and chooses the label in the loop below.
            sql += " 0 as part, ";
            sql += " FORMAT(s.data_created, 'yyyy-mm-dd') as dealdate,";
            sql += "s.nidx as midx, s.qty, s.price, '' AS ccode";
            sql += " from stock_begin as s";
            sql += " inner join product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sql += " where";
            sql += " s.yyyymm = " + beginMonth;
            sql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sql += " and s.pcode <> 1";
            sql += " AND s.pcode = " + _pcode;
            sql += " union all";

            sql += " SELECT 1 AS part, m.dealdate, m.midx, s.qty, ";
            // With chkNoBuyVat, the VAT is taken off the line total before dividing by the
            // quantity, so the unit price is net of VAT.
            if (chkNoBuyVat)
            {
                sql += "((s.tot_amt - s.vat)/s.qty)  AS price ";
            }
            else
            {
                sql += " (s.tot_amt/s.qty) AS price ";
            }
            sql += ", '' AS ccode ";
            sql += " FROM (buy_m AS m ";
            sql += " INNER JOIN buy_d AS s ON (m.midx = s.midx)) ";
            sql += " INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, dateTo);
            sql += " AND s.qty > 0 ";
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += " AND s.pcode = " + _pcode;
            sql += " AND s.scode = " + _scode;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue;
            }
            else
            {
                // When no office is chosen, these branches filter on office code 1.
                sql += " AND m.ocode = 1";
            }
            sql += " UNION ALL ";

            sql += " SELECT 6 AS part, m.dealdate, m.midx, ds.qty, ";
            if (chkNoBuyVat)
            {
                sql += "((s.tot_amt - s.vat)/ds.qty)  AS price ";
            }
            else
            {
                sql += " (s.tot_amt/ds.qty) AS price ";
            }
            sql += ", '' AS ccode ";
            sql += " FROM ((((buy_m AS m";
            sql += " INNER JOIN buy_d AS s on (m.midx = s.midx))";
            sql += " INNER JOIN buy_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq))";
            sql += " INNER JOIN product_m as p on (s.pcode = p.code))";
            sql += " INNER JOIN product_set AS ps ON (s.pcode = ps.parent_pcode AND ds.pcode = ps.child_pcode))";
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, dateTo);
            sql += " AND ds.qty > 0 ";
            sql += " AND ds.pcode = " + _pcode;
            sql += " AND s.scode = " + _scode;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue;
            }
            else
            {
                sql += " AND m.ocode = 1";
            }
            sql += " UNION ALL ";

            // Transfers are matched on the receiving side, ocode_i and scode_i, and only when
            // those combos are not on ALL.
            sql += " SELECT 2, s.dealdate, s.nidx, s.qty, s.price, '' AS ccode ";
            sql += " FROM stock_move AS s";
            sql += " INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, dateTo);
            sql += " AND s.qty > 0 ";
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString();
            }
            sql += " AND s.pcode = " + _pcode;
            sql += " UNION ALL ";

            sql += " SELECT 3, s.dealdate, s.nidx, s.qty, s.price, '' AS ccode ";
            sql += " FROM stock_edit AS s";
            sql += " INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, dateTo);
            sql += " AND s.qty > 0 ";
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += " AND s.scode = " + _scode;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode = " + cmbOffice.SelectedValue;
            }
            else
            {
                sql += " AND s.ocode = 1";
            }
            sql += " AND s.pcode = " + _pcode;
            sql += " UNION ALL ";

            // Sale lines with negative quantity are flipped to positive with a price of 0, so they
            // use up the remaining quantity without adding cost.
            sql += " SELECT  5, m.dealdate, m.midx, s.qty*-1 AS qty, 0 AS price, m.ccode ";
            sql += " FROM (sale_m AS m ";
            sql += " INNER JOIN sale_d AS s ON (m.midx = s.midx)) ";
            sql += " INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, dateTo);
            sql += " AND s.qty < 0 ";
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += " AND s.pcode = " + _pcode;
            sql += " AND s.scode = " + _scode;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue;
            }
            else
            {
                sql += " AND m.ocode = 1";
            }
            sql += " UNION ALL ";

            sql += " SELECT  7, m.dealdate, m.midx, ds.qty*-1 AS qty, 0 AS price, m.ccode ";
            sql += " FROM (((sale_m AS m";
            sql += " INNER JOIN sale_d AS s on (m.midx = s.midx))";
            sql += " INNER JOIN sale_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq))";
            sql += " INNER JOIN product_m as p on (s.pcode = p.code))";
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, dateTo);
            sql += " AND ds.qty < 0 ";
            sql += " AND ds.pcode = " + _pcode;
            sql += " AND s.scode = " + _scode;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue;
            }
            else
            {
                sql += " AND m.ocode = 1";
            }
            // Sorting by date, then part, then document index, all descending, puts the newest
            // record first. This order is what makes the loop below use the newest stock first.
            sql += " ORDER BY 2 DESC, 1 DESC, 3 DESC ";

            DataTable dealTable = GVar.Db.GetDataTable(sql, true, false);
            if (dealTable.Rows.Count > 0)
            {
                foreach (DataRow row in dealTable.Rows)
                {
                    double rowQty = double.Parse(row["qty"].ToString());
                    // useQty is the smaller of what is still needed and what this record holds.
                    if (remainQty <= rowQty)
                    {
                        useQty = remainQty;
                    }
                    else
                    {
                        useQty = rowQty;
                    }
                    unitPrice = double.Parse(row["price"].ToString());
                    totalCost += useQty * unitPrice;
                    remainQty -= useQty;

                    switch (int.Parse(row[0].ToString()))
                    {
                        case 1:
                            kind = "매입";
                            break;
                        case 2:
                            kind = "이동";
                            break;
                        case 3:
                            kind = "조정";
                            break;
                        case 4:
                            kind = "생산";
                            break;
                        case 5:
                            kind = "반품입고";
                            break;
                        case 6:
                            kind = "세트매입";
                            break;
                        default:
                            // Parts without a label here, such as 0 and 7, show their number in
                            // brackets.
                            kind = " [" + row[0].ToString() + "]";
                            break;
                    }
                    _sPriceDesc += DateTime.Parse(row["dealdate"].ToString()).ToString("yyyy-MM-dd") + " " + kind + " " + string.Format("{0:#,##0.#####}", unitPrice) + " * " + useQty.ToString() + " ";

                    // The walk stops as soon as the quantity is covered. If the records run out
                    // first, the cost of the covered part is returned.
                    if (remainQty <= 0d)
                    {
                        return totalCost;
                    }
                }
                return totalCost;
            }

            // This fallback is reached only when no record exists in the period. The positive
            // stock_begin rows of the last begin month for this product and storehouse are then
            // used the same way, each adding its own description line.
            sql = "";
            sql += " SELECT s.data_created AS dealdate,  s.nidx, s.qty, s.price ";
            sql += " FROM stock_begin AS s ";
            sql += " WHERE s.yyyymm = '" + Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1.Date) + "'";
            sql += " AND s.qty > 0 ";
            sql += " AND s.pcode = " + _pcode;
            sql += " AND s.scode = " + _scode;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode = " + cmbOffice.SelectedValue;
            }
            else
            {
                sql += " AND s.ocode = 1";
            }

            DataTable beginTable = GVar.Db.GetDataTable(sql, true, false);
            if (beginTable.Rows.Count > 0)
            {
                foreach (DataRow row in beginTable.Rows)
                {
                    double rowQty = double.Parse(row["qty"].ToString());
                    if (remainQty <= rowQty)
                    {
                        useQty = remainQty;
                    }
                    else
                    {
                        useQty = rowQty;
                    }
                    unitPrice = double.Parse(row["price"].ToString());
                    totalCost += useQty * unitPrice;
                    remainQty -= useQty;
                    _sPriceDesc += "기초 재고 " + string.Format("{0:#,##0.#####}", unitPrice) + " * " + useQty.ToString() + Environment.NewLine;

                    if (remainQty <= 0d)
                    {
                        return totalCost;
                    }
                }
            }
            return totalCost;
        }

        /// <summary>
        /// Collects the movements before the range to build the opening quantity per product and
        /// storehouse. These are stock_begin for the month, then adjustments, purchases,
        /// set-purchase children, transfers in, sales (negated), transfers out (negated) and
        /// set-sale children (negated), each from sDateFrom to sDateTo. Every query returns iType,
        /// pcode, scode, pre_qty in that order, because Union copies rows by position.
        /// GetGroupBySum then adds all iTypes together per key.
        /// </summary>
        private DataTable GetPreQtySQL_Datatable(string sWHERE, string sDateFrom, string sDateTo, string sAddTable)
        {
            // The category table is joined only when no product name is typed and a category is
            // chosen. The pc.code2 conditions rely on this join.
            bool isCategoryJoin = fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0;
            string sql = string.Empty;

            sql += " SELECT 1 AS iType, s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_begin AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            // The marker start date selects yyyymm 000000. Otherwise the first six digits of the
            // date are used, so a start written as YYYY-MM-01 becomes YYYYMM.
            if (sDateFrom == "0000-01-01")
            {
                sql += " WHERE s.yyyymm = 000000 ";
            }
            else
            {
                sql += " WHERE s.yyyymm = " + int.Parse(sDateFrom.Replace("-", "").Substring(0, 6));
            }
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            // Assigning here instead of appending resets the accumulator left over from the
            // previous run.
            GetPreQtySQL_Dt = GVar.Db.GetDataTable(sql, true, false);

            sql = string.Empty;
            sql += " SELECT 2 AS iType, s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            AddPreQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT 3 AS iType, s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM buy_m AS m ";
            sql += " INNER JOIN buy_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            AddPreQtyTable(sql);

            sql = string.Empty;
            // Set purchases count each child product (ds.pcode) in the parent line's storehouse.
            // This query does not take sWhere, so it repeats the storehouse, product and category
            // conditions itself and ends with its own GROUP BY.
            sql += " SELECT 8 AS iType, ds.pcode, s.scode, SUM(ds.qty) AS pre_qty ";
            sql += " FROM ((((buy_m AS m";
            sql += " INNER JOIN buy_d AS s on (m.midx = s.midx))";
            sql += " INNER JOIN buy_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq))";
            sql += " INNER JOIN product_m as p on (s.pcode = p.code))";
            sql += " INNER JOIN customers as c on (m.ccode = c.code))";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sql += " AND ds.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    sql += " AND ds.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '%" + SqlText(fbProduct.Text) + "%'";
                    if (fbProduct.Code == string.Empty && !chkViewNoPD)
                    {
                        sql += " AND pm.stock_mng_yn = true";
                    }
                    sql += ")";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " AND pc.code2 LIKE '%" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            sql += " GROUP BY ds.pcode, s.scode ";
            AddPreQtyTable(sql);

            sql = string.Empty;
            // Transfers count once per side. Incoming rows add to the receiving storehouse scode_i
            // here, and outgoing rows subtract from scode_o in the iType 6 query below.
            sql += " SELECT 4 AS iType, s.pcode, s.scode_i AS scode, SUM(s.qty) AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode_i");
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += GetProductCondition();
            sql += " GROUP BY s.pcode, s.scode_i ";
            AddPreQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT 5 AS iType, s.pcode, s.scode, SUM(s.qty)*-1 AS pre_qty FROM sale_m AS m ";
            sql += " INNER JOIN sale_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            // Sale lines with slip_type 11 are not counted.
            sql += " AND s.slip_type <> " + 11;
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            AddPreQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT 6 AS iType, s.pcode, s.scode_o AS scode, SUM(s.qty)*-1 AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode_o");
            sql += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += GetProductCondition();
            sql += " GROUP BY s.pcode, s.scode_o ";
            AddPreQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT 7 AS iType, dset.pcode, s.scode AS scode, SUM(dset.qty)*-1 AS pre_qty ";
            sql += " FROM sale_m AS m ";
            sql += " INNER JOIN sale_d AS s ON (m.midx = s.midx)";
            sql += " INNER JOIN sale_d_set AS dset ON (s.midx = dset.midx AND s.seq = dset.seq)";
            sql += " INNER JOIN product_m AS p ON (p.code = dset.pcode)";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sql += " AND dset.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    sql += " AND dset.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '%" + SqlText(fbProduct.Text) + "%'";
                    if (fbProduct.Code == string.Empty && !chkViewNoPD)
                    {
                        sql += " AND pm.stock_mng_yn = true";
                    }
                    sql += ")";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " AND pc.code2 LIKE '%" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            sql += " GROUP BY dset.pcode, s.scode ";
            AddPreQtyTable(sql);

            // Sums pre_qty over all iType rows for each (pcode, scode). The iType column is
            // carried into the result but left null.
            return GetGroupBySum(GetPreQtySQL_Dt, new string[] { "pre_qty" }, new string[] { "pcode", "scode" }, true);
        }

        /// <summary>
        /// Runs the query and appends its rows to GetPreQtySQL_Dt, or uses the result as the
        /// accumulator when none exists yet.
        /// </summary>
        private void AddPreQtyTable(string sql)
        {
            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(sql, true, false);
            }
            else
            {
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, GVar.Db.GetDataTable(sql, true, false));
            }
        }

        private void AddInOutQtyTable(string sql)
        {
            if (GetInOutQtySQL_Dt == null)
            {
                GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sql, true, false);
            }
            else
            {
                GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, GVar.Db.GetDataTable(sql, true, false));
            }
        }

        /// <summary>
        /// Product filter for queries whose detail alias is s and that do not use sWhere. It is an
        /// exact code when one is picked, otherwise name and category LIKE conditions.
        /// </summary>
        private string GetProductCondition()
        {
            string condition = string.Empty;
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                condition += " AND s.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    condition += " AND p.name LIKE '%" + SqlText(fbProduct.Text) + "%'";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    condition += " AND pc.code2 LIKE '%" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            return condition;
        }

        /// <summary>
        /// Groups dt by the key columns and sums the sum columns. DefaultView.ToTable gives the
        /// distinct keys. For each key, a Select filter of col = 'value' pairs picks the matching
        /// source rows, and their values are added with TryParse. For example, rows (5,2,10),
        /// (5,2,-3) and (5,3,4) give (5,2,7) and (5,3,4). Empty or missing arguments return dt
        /// unchanged. On an exception the error is reported and the table built so far, or null, is
        /// returned.
        /// </summary>
        private DataTable GetGroupBySum(DataTable dt, string[] sumColumnNames, string[] groupByColumnNames, bool reAllColumn)
        {
            DataTable result = null;
            try
            {
                if (dt == null || dt.Rows.Count < 1)
                {
                    return dt;
                }
                if (sumColumnNames == null || sumColumnNames.Length < 1)
                {
                    return dt;
                }
                if (groupByColumnNames == null || groupByColumnNames.Length < 1)
                {
                    return dt;
                }

                result = dt.DefaultView.ToTable(true, groupByColumnNames);
                if (reAllColumn)
                {
                    // With reAllColumn, every other source column is added empty, so columns that
                    // are neither keys nor sums stay null. Otherwise only the sum columns are
                    // added.
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        if (!result.Columns.Contains(dt.Columns[i].ColumnName))
                        {
                            result.Columns.Add(new DataColumn(dt.Columns[i].ColumnName, dt.Columns[i].DataType));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sumColumnNames.Length; i++)
                    {
                        if (dt.Columns.Contains(sumColumnNames[i]))
                        {
                            result.Columns.Add(new DataColumn(sumColumnNames[i], dt.Columns[sumColumnNames[i]].DataType));
                        }
                    }
                }

                for (int r = 0; r < result.Rows.Count; r++)
                {
                    // Each key row runs one Select over the whole source, so the work grows with
                    // the number of keys times the number of rows.
                    string filter = " 1=1 ";
                    foreach (string groupColumn in groupByColumnNames)
                    {
                        filter += "AND " + groupColumn + " = '" + result.Rows[r][groupColumn].ToString() + "'";
                    }
                    DataRow[] rows = dt.Select("(" + filter + ")");
                    foreach (DataRow row in rows)
                    {
                        foreach (string sumColumn in sumColumnNames)
                        {
                            double sum;
                            double value = 0d;
                            // A new result cell holds DBNull, whose text is empty, so TryParse
                            // gives 0 for the first addition. A null source value also counts as
                            // 0.
                            double.TryParse(result.Rows[r][sumColumn].ToString(), out sum);
                            double.TryParse(row[sumColumn].ToString(), out value);
                            result.Rows[r][sumColumn] = sum + value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
            }
            return result;
        }

        /// <summary>
        /// Builds a new table with First's column names and types, then loads the rows of both
        /// tables by position through ItemArray. Second therefore needs its columns in the same
        /// order, and its column names are not used. LoadDataRow with true marks the loaded rows as
        /// unchanged.
        /// </summary>
        private DataTable Union(DataTable First, DataTable Second)
        {
            DataTable table = new DataTable("Union");
            DataColumn[] columns = new DataColumn[First.Columns.Count];
            for (int i = 0; i < First.Columns.Count; i++)
            {
                columns[i] = new DataColumn(First.Columns[i].ColumnName, First.Columns[i].DataType);
            }
            table.Columns.AddRange(columns);
            // BeginLoadData turns off notifications, index upkeep and constraints until
            // EndLoadData.
            table.BeginLoadData();
            foreach (DataRow row in First.Rows)
            {
                table.LoadDataRow(row.ItemArray, true);
            }
            foreach (DataRow row in Second.Rows)
            {
                table.LoadDataRow(row.ItemArray, true);
            }
            table.EndLoadData();
            return table;
        }

        /// <summary>
        /// Sums the movements inside the report range per product and storehouse. in_qty comes from
        /// purchases, set-purchase children, transfers in and positive adjustments. out_qty comes
        /// from sales, transfers out, negative adjustments (sign flipped) and set-sale children.
        /// Every query returns pcode, scode, in_qty, out_qty in that order for Union, and
        /// GetGroupBySum adds the rows per key.
        /// </summary>
        private DataTable GetInOutQtySQL_Datatable(string sWHERE, string sAddTable)
        {
            bool isCategoryJoin = fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0;
            // The {2} slot takes the alias of the table that holds dealdate: m for slip headers, s
            // for moves and adjustments.
            string dateWhere = " WHERE {2}.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#";
            string sql = string.Empty;

            sql += " SELECT s.pcode, s.scode, SUM(s.qty) AS in_qty FROM buy_m AS m ";
            sql += " INNER JOIN buy_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "m");
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sql, true, false);
            // The first query has no out_qty column, so one is added at position 3 to match the
            // column order of the later queries. Its cells stay null and count as 0 when summed.
            GetInOutQtySQL_Dt.Columns.Add("out_qty", typeof(double)).SetOrdinal(3);

            sql = string.Empty;
            sql += " SELECT ds.pcode, s.scode, SUM(ds.qty) AS in_qty, 0.0 AS out_qty ";
            sql += " FROM ((((buy_m AS m";
            sql += " INNER JOIN buy_d AS s on (m.midx = s.midx))";
            sql += " INNER JOIN buy_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq))";
            sql += " INNER JOIN product_m as p on (s.pcode = p.code))";
            sql += " INNER JOIN customers as c on (m.ccode = c.code))";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "m");
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sql += " AND ds.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    sql += " AND ds.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '%" + SqlText(fbProduct.Text) + "%";
                    sql += "')";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " AND pc.code2 LIKE '%" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            sql += " GROUP BY ds.pcode, s.scode ";
            AddInOutQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT s.pcode, s.scode_i AS scode, SUM(s.qty) AS in_qty, 0.0 AS out_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode_i");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "s");
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += GetProductCondition();
            sql += " GROUP BY s.pcode, s.scode_i ";
            AddInOutQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT s.pcode, s.scode, SUM(s.qty) AS in_qty, 0.0 AS out_qty FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "s");
            // Only positive adjustments count as in. Negative ones go to out_qty in a later query
            // through SUM(qty)*-1, so both adjustment columns stay non-negative.
            sql += " AND s.qty > 0 ";
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            AddInOutQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT s.pcode, s.scode, 0 AS in_qty, SUM(s.qty) AS out_qty FROM sale_m AS m ";
            sql += " INNER JOIN sale_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "m");
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += " AND s.slip_type <> " + 11;
            sql += sWHERE;
            AddInOutQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT s.pcode, s.scode_o AS scode, 0 AS in_qty, SUM(s.qty) AS out_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode_o");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "s");
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (fbProduct.Code == string.Empty && !chkViewNoPD)
            {
                sql += " AND p.stock_mng_yn = true";
            }
            sql += GetProductCondition();
            sql += " GROUP BY s.pcode, s.scode_o ";
            AddInOutQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT s.pcode, s.scode, 0 AS in_qty, SUM(s.qty)*-1 AS out_qty FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            sql += string.Format(sAddTable, "scode");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "s");
            sql += " AND s.qty < 0 ";
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            sql += sWHERE;
            AddInOutQtyTable(sql);

            sql = string.Empty;
            sql += " SELECT t.pcode, d.scode AS scode, 0 AS in_qty, SUM(t.qty) AS out_qty ";
            // The extra opening parenthesis is added together with the category join, so the
            // parenthesis count stays one fewer than the joins whether or not the category is
            // joined.
            if (isCategoryJoin)
            {
                sql += " FROM ((((sale_m AS m";
            }
            else
            {
                sql += " FROM (((sale_m AS m";
            }
            sql += " INNER JOIN sale_d AS d ON (m.midx = d.midx))";
            sql += " INNER JOIN sale_d_set AS t ON ( d.midx = t.midx AND d.seq = t.seq))";
            sql += " INNER JOIN product_m AS p ON ( d.pcode = p.code)) ";
            if (isCategoryJoin)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code))";
            }
            sql += string.Format(sAddTable, "scode").Replace("s.scode", "d.scode");
            sql += string.Format(dateWhere, dtpDate.Text1, dtpDate.Text2, "m");
            if (cmbOffice.SelectedIndex > 0)
            {
                sql += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND d.scode = " + cmbStoreHouses.SelectedValue.ToString();
            }
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sql += " AND t.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    sql += " AND t.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '%" + SqlText(fbProduct.Text) + "%'";
                    if (fbProduct.Code == string.Empty && !chkViewNoPD)
                    {
                        sql += " AND pm.stock_mng_yn = true";
                    }
                    sql += ")";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " AND pc.code2 LIKE '%" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            sql += " GROUP BY t.pcode, d.scode ";
            AddInOutQtyTable(sql);

            return GetGroupBySum(GetInOutQtySQL_Dt, new string[] { "in_qty", "out_qty" }, new string[] { "pcode", "scode" }, true);
        }

        /// <summary>
        /// Quick mode hides the price, stock value and price list columns. Cost mode shows them
        /// right after cur_qty, in that order. The grid is cleared because the rows on screen were
        /// computed in the other mode. A change with nothing removed, such as the first selection,
        /// is ignored.
        /// </summary>
        private void cmbQueryMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            dataGrid1.ItemsSource = null;

            int curQtyIndex = dataGrid1.Columns.GetColumnByFieldName("cur_qty").VisibleIndex;
            GridColumn priceColumn = dataGrid1.Columns.GetColumnByFieldName("price");
            GridColumn stockPriceColumn = dataGrid1.Columns.GetColumnByFieldName("stockprice");
            GridColumn priceListColumn = dataGrid1.Columns.GetColumnByFieldName("pricelist");
            if (cmbQueryMethod.SelectedIndex == 0)
            {
                priceListColumn.Visible = false;
                priceColumn.Visible = false;
                stockPriceColumn.Visible = false;
                return;
            }

            priceColumn.Visible = true;
            priceColumn.VisibleIndex = curQtyIndex + 1;
            stockPriceColumn.Visible = true;
            stockPriceColumn.VisibleIndex = curQtyIndex + 2;
            priceListColumn.Visible = true;
            priceListColumn.VisibleIndex = curQtyIndex + 3;
        }
    }
}
