/*
 * Loads, shows and edits the multiple prices (several numbered price slots) for one product in buy
 * or sale mode, with each grid edit saved to the multi_price table at once. Window_ContentRendered
 * checks permissions and calls After_Product, which reloads the grid through Search_Grid and loads
 * the product's buy, sale and base prices. Search_Grid builds the grid's DataTable in three steps:
 * it queries the columns, adds one placeholder row per price slot (FirstRowsSet), then copies
 * saved rows over them by seq (SetDataTableRealValue). A row whose nidx is -1 is not yet in the
 * database, so the next save inserts it and any other row is updated. The unbound price_cal column
 * computes each slot's final price from the base price chosen in cmbBasePrice and the row's price
 * type.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;

using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    public partial class MultiPriceSaveUpdateWindow : Window
    {
        /// <summary>
        /// Database helper for multi_price; it creates, inserts, updates and deletes the rows of
        /// the bound table.
        /// </summary>
        MultpriceTable m_dbObject;
        /// <summary>
        /// DataTable bound to dataGrid1. It is replaced on each reload and set to null when no
        /// product is loaded; handlers that use it check for null first.
        /// </summary>
        DataTable m_dtTable;

        /// <summary>
        /// Per-user settings for this window. Window_Loaded and Window_Closing pass them to the
        /// shared load and close helpers.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings. The constructor looks them up by the id of m_cfgForm, so m_cfgForm
        /// must be loaded first.
        /// </summary>
        IConfigManager m_cfgGrid;

        /// <summary>
        /// Current mode. Every query and new row uses it to pick the biztype, and it is also the
        /// key under which the chosen base-price type is stored.
        /// </summary>
        BizMode M_BizMode = BizMode.BUY;

        /// <summary>
        /// Buy, sale and base prices of the loaded product. SetPrice copies one of them into
        /// txtBasePrice, and all three are zeroed when no product is found.
        /// </summary>
        double m_dBuyPrice;
        double m_dSalePrice;
        double m_dBasePrice;

        public MultiPriceSaveUpdateWindow(BizMode _bizmode)
        {
            // The grid config is read through m_cfgForm's id, so the form config has to be read
            // before it.
            InitializeComponent();

            m_dbObject = new MultpriceTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            M_BizMode = _bizmode;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load helper refuses the window, it closes before any control is set
            // up.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            // Setting IsChecked from code does not raise Click, so the radio handlers do not run
            // here. The grid is first filled later, in Window_ContentRendered.
            if (M_BizMode == BizMode.SALE)
            {
                rdoSale.IsChecked = true;

                // Sets the base-price combo from the saved sale setting. Index 0 is the buy price,
                // 1 the sale price and 2 the base price. Any other stored value leaves the
                // selection as it is.
                switch ((MultiPriceBaseType)GVar.ConfigDB.SaleMultiPriceBaseType)
                {
                    case MultiPriceBaseType.BuyPrice:
                        cmbBasePrice.SelectedIndex = 0;
                        break;
                    case MultiPriceBaseType.SalePrice:
                        cmbBasePrice.SelectedIndex = 1;
                        break;
                    case MultiPriceBaseType.BasePrice:
                        cmbBasePrice.SelectedIndex = 2;
                        break;
                }
            }
            else
            {
                rdoBuy.IsChecked = true;

                switch ((MultiPriceBaseType)GVar.ConfigDB.BuyMultiPriceBaseType)
                {
                    case MultiPriceBaseType.BuyPrice:
                        cmbBasePrice.SelectedIndex = 0;
                        break;
                    case MultiPriceBaseType.SalePrice:
                        cmbBasePrice.SelectedIndex = 1;
                        break;
                    case MultiPriceBaseType.BasePrice:
                        cmbBasePrice.SelectedIndex = 2;
                        break;
                }
            }

            // Runs after the combo index is set, because InitSpread's visibility rules read that
            // index.
            InitSpread();
        }

        private void InitSpread()
        {
            // The amount columns and txtBasePrice use the configured number of price decimal
            // places, so the grid and the text box round the same way.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ShowAll, MjDataGrid.CustomSummaryType.None, true);

            // 숫자 컬럼 세팅
            dataGrid1.SetColumnTypeNumber(col_price.FieldName, GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber(col_price_cal.FieldName, GVar.ConfigDB.OptPriceDecNum);
            txtBasePrice.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            // Fills the price type drop-down from code table 22. The number only selects which
            // code table is used.
            cmbPriceType.ItemsSource = GMod.GetCodeDictionary(22);

            // Index 0 bases the calculation on the buy price. If the user may not see buy prices,
            // the base price box, its label and the price_cal column are hidden and removed from
            // the column chooser. The sale and base choices always show them.
            if(cmbBasePrice.SelectedIndex == 0)
            {
                if(!GVar.Auth.IsShowBuyPrice)
                {
                    txtBasePrice.Visibility = Visibility.Collapsed;
                    labBasePrice.Visibility = Visibility.Collapsed;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = false;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = false;
                }
                else
                {
                    txtBasePrice.Visibility = Visibility.Visible;
                    labBasePrice.Visibility = Visibility.Visible;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = true;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = true;
                }
            }
            else if(cmbBasePrice.SelectedIndex == 1)
            {
                txtBasePrice.Visibility = Visibility.Visible;
                labBasePrice.Visibility = Visibility.Visible;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = true;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = true;
            }
            else if(cmbBasePrice.SelectedIndex == 2)
            {
                txtBasePrice.Visibility = Visibility.Visible;
                labBasePrice.Visibility = Visibility.Visible;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = true;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = true;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view rights the window closes. Without input rights, price, price_type and
            // remarks are made read-only and take the read-only look of the nidx column.
            if (GVar.Auth.CheckAuth("MultiPriceManageUC", AuthorityType.VIEW_OR_USE) == false)
            {
                Close();
                return;
            }

            if(GVar.Auth.CheckAuth("MultiPriceManageUC", AuthorityType.INPUT) == false)
            {
                dataGrid1.Columns["price"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["price_type"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["remarks"].AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                dataGrid1.Columns["price"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;     // 편집불가셀 SET BACKGROUND COLOR
                dataGrid1.Columns["price_type"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;   // 편집불가셀 SET BACKGROUND COLOR
                dataGrid1.Columns["remarks"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;     // 편집불가셀 SET BACKGROUND COLOR
            }

            // An empty product code loads nothing and zeroes the prices. Any other code reloads
            // the grid and the product's prices.
            if (fbProduct.Code != "")
                After_Product(true);
            else
                After_Product(false);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the window settings and the grid layout, so column changes made this session
            // persist.
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // Escape with no modifier key acts like the close button. Shift+Escape and
                    // similar combinations are not handled here.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }

        }

        private string GetSqlSelect()
        {
            // Shared column list for both the empty-table query and the saved-row query.
            // SetDataTableRealValue copies these same columns, so a new column must be added in
            // both places.
            string sql = "select nidx, ocode, biztype, pcode, seq, price , price_type, remarks, data_created, data_creator, data_updated, data_updater from multi_price";
            return sql;
        }

        /// <summary>
        /// Parses the product code as a whole number so that only digits go into the SQL text. A
        /// code that does not parse becomes -1.
        /// </summary>
        private string GetProductCodeSql()
        {
            long code;
            if (long.TryParse(fbProduct.Code, out code))
                return code.ToString();
            return "-1";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Search_Grid()
        {
            // With no product selected the grid is left as it is.
            if (fbProduct.Code == "")
                return;

            string SqlCmd = GetSqlSelect();

            string strWhere = String.Empty;
            // Conditions are built as " and x = y", and Substring(4) drops the leading " and". For
            // example, " and pcode = -1" becomes " WHERE pcode = -1". This query always filters on
            // pcode -1. The working rows come from FirstRowsSet and SetDataTableRealValue.
            strWhere += string.Format(" and pcode = {0}", -1);

            if (strWhere != string.Empty)
                SqlCmd += " WHERE" + strWhere.Substring(4);

            SqlCmd += " order by seq asc";

            // Disposes the previous table before replacing it, because a reload replaces the whole
            // table.
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(SqlCmd);

            if (m_dtTable == null)
                return;

            // seq is made the primary key, because MinusRow deletes rows from this table by their
            // seq value.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "seq" });

            dataGrid1.ItemsSource = m_dtTable;      // 바인딩

            // Order matters here. The placeholder rows must exist first, because
            // SetDataTableRealValue only overwrites rows whose seq already exists and adds none.
            FirstRowsSet(this.M_BizMode);
            SetDataTableRealValue();
        }

        private void FirstRowsSet(BizMode _bizMode)
        {
            int maxSeqData;
            int pricenameData;
            int settingRows = 0;

            // Reads the highest saved seq and the number of named price slots for the mode.
            // Neither query is limited to the current product or office, so every product shows
            // the same number of slots.
            maxSeqData = Int32.Parse(GVar.Db.ExecuteScalar("select IIF(ISNULL(max(seq)), 0, max(seq)) from multi_price where biztype = " + (int)_bizMode, false));

            pricenameData = Int32.Parse(GVar.Db.ExecuteScalar("select count(*) from multi_price_name where biztype = " + (int)_bizMode, false));

            // When nothing is saved or named yet, one blank row is still added so the grid has a
            // slot to edit.
            if (maxSeqData + pricenameData == 0)
            {
                this.AddEmptyRow();
                return;
            }

            // The three branches amount to the larger of the two counts. For example, max seq 3
            // and 5 names gives 5 rows, and 4 and 4 gives 4.
            if (maxSeqData > pricenameData)
            {
                settingRows = maxSeqData;
            }
            else if (pricenameData > maxSeqData)
            {
                settingRows = pricenameData;
            }
            else if (pricenameData == maxSeqData)
            {
                settingRows = maxSeqData;
            }

            for (int i = 0; i < settingRows; i++)
            {
                this.AddEmptyRow();
            }

        }

        private void SetDataTableRealValue()
        {
            DataTable tempDt = null;
            string sql = GetSqlSelect();

            string strWhere = String.Empty;
            // Saved rows are limited to the current mode, product and user office, using the same
            // " and" trimming as Search_Grid.
            strWhere += string.Format(" and biztype = {0}", (int)M_BizMode);
            strWhere += string.Format(" and pcode = {0}", GetProductCodeSql());
            strWhere += string.Format(" and ocode = {0}", GVar.LoginUser.OfficeCode);

            if (strWhere != string.Empty)
                sql += " WHERE" + strWhere.Substring(4);

            sql += " order by seq asc";

            tempDt = GVar.Db.GetDataTable(sql);

            if (tempDt == null)
                return;

            // Matches saved rows to placeholder rows by comparing seq as text, and copies every
            // column of a match. A saved seq with no placeholder row is skipped.
            for (int i = 0; i < tempDt.Rows.Count; i++)
            {
                DataRow tempRow = tempDt.Rows[i];

                for (int j = 0; j < m_dtTable.Rows.Count; j++)
                {
                    DataRow mRow = m_dtTable.Rows[j];

                    if (tempRow["seq"].ToString() == mRow["seq"].ToString())
                    {
                        mRow["nidx"] = tempRow["nidx"];
                        mRow["ocode"] = tempRow["ocode"];
                        mRow["biztype"] = tempRow["biztype"];
                        mRow["pcode"] = tempRow["pcode"];
                        mRow["seq"] = tempRow["seq"];
                        mRow["price"] = tempRow["price"];
                        mRow["price_type"] = tempRow["price_type"];
                        mRow["remarks"] = tempRow["remarks"];
                        mRow["data_created"] = tempRow["data_created"];
                        mRow["data_creator"] = tempRow["data_creator"];
                        mRow["data_updated"] = tempRow["data_updated"];
                        mRow["data_updater"] = tempRow["data_updater"];
                    }

                }
            }
            // Marks the merged values as unchanged, so the loaded data is not seen as pending
            // edits.
            m_dtTable.AcceptChanges();
        }

        private void dataview_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            bool _boolSave = false;
            // Each edit is saved at once. The grid row handle is mapped to its list index first.
            DataRow _selectRow = m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(e.RowHandle)];

            // Inserts or updates just the edited row. On failure a message is shown and
            // AcceptChanges is skipped, so the row keeps its pending change.
            _boolSave = Save_MutilPrice(_selectRow);

            if (_boolSave == false)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
           
            if (m_dtTable != null)
                m_dtTable.AcceptChanges();
        }

        private bool Save_MutilPrice(DataRow _nRow)
        {
            bool _boolSave = false;
            bool _boolInsert;

            // nidx "-1" marks a row that is not yet in the database. AddEmptyRow and MinusRow set
            // this value. Any other value means the row is updated by its existing nidx.
            if (_nRow["nidx"].ToString() == "-1")
                _boolInsert = true;
            else
                _boolInsert = false;

            if (_boolInsert == true)
            {
                _boolSave = DbInsert(_nRow);
                if (_boolSave == false)
                    return false;
            }
            else
            {
                _boolSave = DbUpdate(_nRow);
                if (_boolSave == false)
                    return false;
            }

            return true;
        }

        private bool DbInsert(DataRow _nRow)
        {
            // Both creator and updater are stamped with the logged-in user before the insert. The
            // row is accepted only when the insert succeeds.
            _nRow["data_creator"] = GVar.LoginUser.UserCode;
            _nRow["data_updater"] = GVar.LoginUser.UserCode;

            if (m_dbObject.InsertRow(_nRow) == false)
                return false;

            _nRow.AcceptChanges();

            return true;
        }

        private bool DbUpdate(DataRow _nRow)
        {
            // Only the updater is stamped. AcceptChanges is left to the caller,
            // dataview_CellValueChanged.
            _nRow["data_updater"] = GVar.LoginUser.UserCode;

            return m_dbObject.UpdateRow(_nRow);
        }

        private void AddEmptyRow()
        {
            // Fills a new row with insert defaults. nidx -1 marks it as unsaved, and office, mode,
            // product and user come from the current session. seq is taken from the table's
            // current row count.
            DataRow tempRow = m_dbObject.GetNewRow(m_dtTable);
            tempRow["nidx"] = -1;
            tempRow["ocode"] = GVar.LoginUser.OfficeCode;
            tempRow["biztype"] = M_BizMode;
            tempRow["pcode"] = fbProduct.Code;
            tempRow["seq"] = m_dtTable.Rows.Count;
            // 0 is the plain price type, in which price_cal equals the entered price.
            tempRow["price_type"] = 0;      // 컨텍스트메뉴의 디폴트값에 맞춤
            tempRow["data_creator"] = GVar.LoginUser.UserCode;
            tempRow["data_updater"] = GVar.LoginUser.UserCode;

            // Accepted at once, so a blank slot does not count as an edit until the user changes a
            // cell.
            m_dtTable.AcceptChanges();
        }

        private void rdoSale_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
            // M_BizMode is set before the combo index changes. The SelectionChanged handler that
            // this may fire saves the setting under the new mode's key, and Search_Grid queries
            // the new mode.
            M_BizMode = BizMode.SALE;

            switch ((MultiPriceBaseType)GVar.ConfigDB.SaleMultiPriceBaseType)
            {
                case MultiPriceBaseType.BuyPrice:
                    cmbBasePrice.SelectedIndex = 0;
                    break;
                case MultiPriceBaseType.SalePrice:
                    cmbBasePrice.SelectedIndex = 1;
                    break;
                case MultiPriceBaseType.BasePrice:
                    cmbBasePrice.SelectedIndex = 2;
                    break;
            }

            // The reload runs on the UI thread, so the wait cursor is shown only while Search_Grid
            // runs.
            this.Cursor = Cursors.Wait;
            Search_Grid();
            this.Cursor = Cursors.Arrow;
            dataGrid1.Focus();
        }

        private void rdoBuy_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
            // Same sequence as rdoSale_Click, applied to buy mode and its saved base-price type.
            M_BizMode = BizMode.BUY;

            switch ((MultiPriceBaseType)GVar.ConfigDB.BuyMultiPriceBaseType)
            {
                case MultiPriceBaseType.BuyPrice:
                    cmbBasePrice.SelectedIndex = 0;
                    break;
                case MultiPriceBaseType.SalePrice:
                    cmbBasePrice.SelectedIndex = 1;
                    break;
                case MultiPriceBaseType.BasePrice:
                    cmbBasePrice.SelectedIndex = 2;
                    break;
            }

            this.Cursor = Cursors.Wait;
            Search_Grid();
            this.Cursor = Cursors.Arrow;
            dataGrid1.Focus();
        }

        private void fbProduct_AfterFind(object sender, bool succ)
        {
            After_Product(succ);
        }

        public void After_Product(bool _bsucc)
        {
            // The grid is reloaded before the prices are read. SetPrice runs last, so price_cal
            // values produced during the reload use the previous txtBasePrice text.
            if(_bsucc)
            {
                this.Cursor = Cursors.Wait;
                Search_Grid();
                this.Cursor = Cursors.Arrow;
                dataGrid1.Focus();

                // If the lookup control returned no data row, the three prices are read from the
                // product tables for the user's office.
                if (fbProduct.ResultDataRow == null)
                {
                    string sql = string.Empty;
                    sql = " select d.buyprice, d.saleprice, d.baseprice from product_m as m ";
                    sql += " inner join product_d as d on (m.code = d.pcode and d.ocode = " + GVar.LoginUser.OfficeCode + ")";
                    sql += " where";
                    sql += " m.code = " + GetProductCodeSql();
                    DataTable _dt = GVar.Db.GetDataTable(sql);

                    if (_dt != null && _dt.Rows.Count > 0)
                    {
                        DataRow _row = _dt.Rows[0];

                        m_dBuyPrice = double.Parse(_row["buyprice"].ToString());
                        m_dSalePrice = double.Parse(_row["saleprice"].ToString());
                        m_dBasePrice = double.Parse(_row["baseprice"].ToString());
                    }
                    else
                    {
                        // An unknown product clears the grid and zeroes the prices, the same as a
                        // failed lookup.
                        if (m_dtTable != null)
                            m_dtTable = null;

                        dataGrid1.ItemsSource = null;
                        m_dBuyPrice = 0;
                        m_dSalePrice = 0;
                        m_dBasePrice = 0;
                    }
                }
                else
                {
                    DataRow _row = fbProduct.ResultDataRow;
                    m_dBuyPrice = double.Parse(_row["buyprice"].ToString());
                    m_dSalePrice = double.Parse(_row["saleprice"].ToString());
                    m_dBasePrice = double.Parse(_row["baseprice"].ToString());
                }
            }
            else
            {
                if (m_dtTable != null)
                    m_dtTable = null;

                dataGrid1.ItemsSource = null;
                m_dBuyPrice = 0;
                m_dSalePrice = 0;
                m_dBasePrice = 0;
            }

            // Runs on every path, so the base price box always matches the current combo choice
            // and product.
            SetPrice();
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In the price type column, keys 1 to 4 (top row or numeric pad) choose drop-down
            // items 0 to 3. Key.D1 - Key.D1 is 0 and Key.D4 - Key.D1 is 3. Any other key leaves
            // iIndex at -1 and keeps its normal effect.
            if(dataGrid1.CurrentColumn == col_price_type)
            {
                // 테이블뷰에 설정한 칼럼에 따른 ComboBoxEdit 핸들
                sbyte iIndex = -1;
                switch (e.Key)
                {
                    case Key.D1: case Key.NumPad1:
                        iIndex = Convert.ToSByte(Key.D1 - Key.D1);
                        break;
                    case Key.D2: case Key.NumPad2:
                        iIndex = Convert.ToSByte(Key.D2 - Key.D1);
                        break;
                    case Key.D3: case Key.NumPad3:
                        iIndex = Convert.ToSByte(Key.D3 - Key.D1);
                        break;
                    case Key.D4: case Key.NumPad4:
                        iIndex = Convert.ToSByte(Key.D4 - Key.D1);
                        break;
                }

                if (iIndex == -1)
                    return;

                // If an editor is active, ShowEditor is called and the active editor is used as a
                // ComboBoxEdit. With no combo editor the method returns and the key passes
                // through.
                if (dataview.ActiveEditor != null)
                    dataview.ShowEditor();

                DevExpress.Xpf.Editors.ComboBoxEdit combobox = dataview.ActiveEditor as DevExpress.Xpf.Editors.ComboBoxEdit;

                if (combobox == null)
                    return;

                combobox.SelectedIndex = iIndex;

                // Closing the editor commits the chosen index as a cell change, which
                // dataview_CellValueChanged then saves.
                dataview.CloseEditor();
            }
        }

        private void cmbBasePrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means there was no previous selection, as happens when
            // Window_Loaded first sets the index. In that case nothing is written to the
            // configuration.
            if (e.RemovedItems.Count == 0 || cmbBasePrice.Items.Count == 0)
                return;

            if (M_BizMode == BizMode.BUY)
            {
                // Stores the index as text under the buy key and casts it back to
                // MultiPriceBaseType. This is the reverse of the switches above only while the
                // enum's values are 0, 1 and 2 in that order.
                GVar.ConfigDB.SetValue("다중단가계산기준Buy", cmbBasePrice.SelectedIndex.ToString());
                GVar.ConfigDB.BuyMultiPriceBaseType = (MultiPriceBaseType)cmbBasePrice.SelectedIndex;
            }
            else
            {
                GVar.ConfigDB.SetValue("다중단가계산기준Sale", cmbBasePrice.SelectedIndex.ToString());
                GVar.ConfigDB.SaleMultiPriceBaseType = (MultiPriceBaseType)cmbBasePrice.SelectedIndex;
            }

            SetPrice();

            if (m_dtTable != null)
                m_dtTable.AcceptChanges();
        }

        private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            // Only events that carry a routed event accept pending table changes.
            if (e.RoutedEvent == null)
                return;

            if (m_dtTable != null)
                m_dtTable.AcceptChanges();
        }

        private void SetPrice()
        {
            // Shows the price matching the combo index. Index 0 (buy price) also hides the box,
            // its label and price_cal for users without buy-price rights, the same rule as in
            // InitSpread.
            if (cmbBasePrice.SelectedIndex == 0)
            {
                txtBasePrice.Text = m_dBuyPrice.ToString();
                if(!GVar.Auth.IsShowBuyPrice)
                {
                    txtBasePrice.Visibility = Visibility.Collapsed;
                    labBasePrice.Visibility = Visibility.Collapsed;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = false;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = false;
                }
                else
                {
                    txtBasePrice.Visibility = Visibility.Visible;
                    labBasePrice.Visibility = Visibility.Visible;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = true;
                    dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = true;
                }
            }
            else if (cmbBasePrice.SelectedIndex == 1)
            {
                txtBasePrice.Text = m_dSalePrice.ToString();
                txtBasePrice.Visibility = Visibility.Visible;
                labBasePrice.Visibility = Visibility.Visible;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = true;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = true;
            }
            else if (cmbBasePrice.SelectedIndex == 2)
            {
                txtBasePrice.Text = m_dBasePrice.ToString();
                txtBasePrice.Visibility = Visibility.Visible;
                labBasePrice.Visibility = Visibility.Visible;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").Visible = true;
                dataGrid1.Columns.GetColumnByFieldName("price_cal").ShowInColumnChooser = true;
            }
        }

        private void dataGrid1_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            string strSql = string.Empty;
            string strResult = "다중단가";
            double dblResult = 0, dblBasePrc = 0, dblPrice = 0;
            int _iPriceType;

            // Rows without a seq get no unbound values.
            if (e.GetListSourceFieldValue("seq") == null || e.GetListSourceFieldValue("seq").ToString() == string.Empty)
                return;

            if (e.Column.FieldName == "mname")
            {
                if (e.IsGetData)
                {
                    // Looks up the slot's name with one query per row and mode. If the query
                    // fails, finds nothing or the name is empty, the literal prefix is followed by
                    // seq, so slot 3 shows the prefix and then "3".
                    strSql = " select pricename from multi_price_name as a where a.biztype = " + (int)M_BizMode + " and a.seq = " + e.GetListSourceFieldValue("seq").ToString();

                    DataTable dt = GVar.Db.GetDataTable(strSql);
                    if (dt == null)
                    {
                        strResult = strResult + e.GetListSourceFieldValue("seq").ToString();
                    }
                    else if (dt.Rows.Count == 0)
                    {
                        strResult = strResult + e.GetListSourceFieldValue("seq").ToString();
                    }
                    else if (dt.Rows[0]["pricename"].ToString() != "")
                    {
                        strResult = dt.Rows[0]["pricename"].ToString();
                    }
                    else
                    {
                        strResult = strResult + e.GetListSourceFieldValue("seq").ToString();
                    }

                    e.Value = strResult;
                    return;
                }
            }
            else if (e.Column.FieldName == "price_cal") //  단가계산
            {
                int nIdx;

                // A missing nidx counts as -1, and unsaved rows show 0 in price_cal.
                if (e.GetListSourceFieldValue("nidx") == null || e.GetListSourceFieldValue("nidx").ToString() == string.Empty)
                    nIdx = -1;
                else
                    nIdx = int.Parse(e.GetListSourceFieldValue("nidx").ToString());

                if (nIdx == -1)
                {
                    e.Value = 0;
                    return;
                }

                dblResult = 0;
                // txtBasePrice.Text is parsed as a double, so the result depends on what SetPrice
                // last wrote there.
                dblBasePrc = double.Parse(txtBasePrice.Text);
                dblPrice = double.Parse(e.GetListSourceFieldValue("price").ToString());
                // Worked examples with a base price of 12000: type 0 with price 500 gives 500,
                // type 1 with price 500 gives 12500, and type 2 with price 15 gives
                // Math.Round(12000 × 0.15) = 1800. Math.Round rounds halves to even, so 2.5 gives
                // 2. An unknown type leaves 0.
                _iPriceType = int.Parse(e.GetListSourceFieldValue("price_type").ToString());
                // 0: 다중단가, 1: 기준단가 + 다중단가, 2: 기준단가 * (다중단가%)
                if (_iPriceType == 0)
                    dblResult = dblPrice;
                else if (_iPriceType == 1)
                    dblResult = dblBasePrc + dblPrice;
                else if (_iPriceType == 2)
                    dblResult = Math.Round(dblBasePrc * (dblPrice / 100));

                e.Value = dblResult;
            }
            else
                return;
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            // A row is added only while a product's table is loaded.
            if (m_dtTable == null)
                return;

            this.AddEmptyRow();
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            MinusRow();
        }

        private void dataview_ShownEditor(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // SelectAll is queued on the dispatcher so it runs after the editor has finished
            // showing, not during the ShownEditor call.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                e.Editor.SelectAll();
            }));
        }

        private void MinusRow()
        {
            if (m_dtTable == null)
                return;

            DataRow _sRow;
            // Compares the focused row handle with the handle of the last list index. The same
            // handle values are then used as positions in m_dtTable.Rows.
            int _nfocusedRowHandle = dataGrid1.View.FocusedRowHandle;
            int _nlastRowIndex = dataGrid1.GetRowHandleByListIndex(m_dtTable.Rows.Count - 1);

            if (m_dtTable.Rows.Count > 0)
            {
                // Only the last slot is removed from the table. It is deleted from the database
                // first if it was saved, and an unsaved row is only dropped. If the database
                // delete fails, the row stays and a failure message is shown.
                if (_nfocusedRowHandle == _nlastRowIndex)    // 행포커스가 마지막 행일경우 삭제해야한다.
                {
                    _sRow = m_dtTable.Rows[_nlastRowIndex];

                    if (_sRow["nidx"].ToString() == "-1")
                        GVar.Db.DataRowDelete(m_dtTable, _sRow["seq"].ToString());
                    else if (m_dbObject.DeleteRow(_sRow["nidx"].ToString()))
                    {
                        GVar.Db.DataRowDelete(m_dtTable, _sRow["seq"].ToString());
                        FloatMsg.Show("자료가 삭제되었습니다.", this);
                    }
                    else
                        MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_FAIL);
                }
                else // 아니면 수정해야 한다.
                {
                    // A row in the middle stays in the grid and is only cleared. A removed middle
                    // row would leave a gap in the seq numbers that AddEmptyRow takes from the row
                    // count.
                    _sRow = m_dtTable.Rows[_nfocusedRowHandle];

                    if (_sRow["nidx"].ToString() != "-1")
                    {
                        if (m_dbObject.DeleteRow(_sRow["nidx"].ToString()))
                        {
                            // After a successful database delete the row is reset to unsaved (nidx
                            // -1, price 0), so the next edit inserts it again. An unsaved middle
                            // row is left as it is.
                            _sRow["nidx"] = -1;
                            _sRow["price"] = 0;

                            _sRow["data_creator"] = GVar.LoginUser.UserCode;
                            _sRow["data_updater"] = GVar.LoginUser.UserCode;
                            FloatMsg.Show("자료가 삭제되었습니다.", this);
                        }
                    }
                }
            }
        }

        private void SetPriceCal()
        {
        }

        private void DataDelete()
        {

        }

    }
}
