/*
 * Edits the multi-price rows for buying and selling in two grids, one per business mode, each
 * bound to its own DataTable. A caller may hand in tables and prices through the public fields;
 * otherwise each table is loaded from multi_price for the login office with pcode -1 and then
 * padded with placeholder rows. Cell edits are checked row by row through a MultpriceTable object
 * and committed into the table with AcceptChanges. Unbound columns show each row's name and a
 * price computed from the chosen base price. The caller must set the public fields before the
 * window loads, because Window_Loaded copies the prices into text boxes and Window_ContentRendered
 * decides from the tables whether to query.
 */
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// MultiPriceSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MultiPriceSaveWindow : Window
    {
        /// <summary>
        /// Creates the new rows for the buy grid and checks the buy rows when a cell changes.
        /// </summary>
        MultpriceTable m_dbObject_Buy;
        MultpriceTable m_dbObject_Sale;

        /// <summary>
        /// Public so a caller can pass in rows that are already loaded; a null or empty table makes
        /// Window_ContentRendered query the database instead.
        /// </summary>
        public DataTable m_dtTable_Buy;
        public DataTable m_dtTable_Sale;

        /// <summary>
        /// The form settings drive the shared load and close handling; the grid settings are keyed
        /// by the form settings' ID and feed the grid style and saved layout.
        /// </summary>
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;

        /// <summary>
        /// These are read at load time to fill the base-price text boxes, and again whenever a
        /// price_cal cell is computed with base type 0 or 1.
        /// </summary>
        public double m_dBuyPrice = 0;
        public double m_dSalePrice = 0;
        public double m_dBasePrice = 0;

        public MultiPriceSaveWindow()
        {
            InitializeComponent();

            m_dbObject_Buy = new MultpriceTable(GVar.Db);
            m_dbObject_Sale = new MultpriceTable(GVar.Db);

            //환경설정
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // Loaded here because both Window_Loaded and Window_Closing pass m_cfgForm to the
            // shared window routines.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load routine refuses the window, it closes before any grid or combo
            // box is set up.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // Both panels are coloured by mode so the buy and sale halves can be told apart.
            Modules.ControlsUtil.SetDocumentPanelBackground(backPanel_buy, BizMode.BUY, true);
            Modules.ControlsUtil.SetDocumentPanelBackground(backPanel_sale, BizMode.SALE, true);

            //매입 다중단가 계산 기준
            switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString())
            {
                // Each case must match the combo box order used everywhere else: index 0 is buy
                // price, 1 is sale price, 2 is a typed base price, and only index 2 shows the
                // base-price input panel. Setting SelectedIndex from no selection leaves
                // RemovedItems empty, so cmbBasePrice_SelectionChanged returns early and does not
                // write the config back.
                case "BuyPrice":
                    backBasePrice.Visibility = Visibility.Collapsed;
                    cmbBasePrice.SelectedIndex = 0;
                    break;
                case "SalePrice":
                    backBasePrice.Visibility = Visibility.Collapsed;
                    cmbBasePrice.SelectedIndex = 1;
                    break;
                case "BasePrice":
                    backBasePrice.Visibility = Visibility.Visible;
                    cmbBasePrice.SelectedIndex = 2;
                    break;
            }

            //매출 다중단가 계산 기준
            switch (GVar.ConfigDB.SaleMultiPriceBaseType.ToString())
            {
                case "BuyPrice":
                    backBasePriceSale.Visibility = Visibility.Collapsed;
                    cmbBasePriceSale.SelectedIndex = 0;
                    break;
                case "SalePrice":
                    backBasePriceSale.Visibility = Visibility.Collapsed;
                    cmbBasePriceSale.SelectedIndex = 1;
                    break;
                case "BasePrice":
                    backBasePriceSale.Visibility = Visibility.Visible;
                    cmbBasePriceSale.SelectedIndex = 2;
                    break;
            }

            // Both base-price boxes start from the same m_dBasePrice, so the buy and sale grids
            // share a starting base value until one is edited.
            txtBaseBuyPirce.Text = m_dBuyPrice.ToString();
            txtBaseSalePirce.Text = m_dSalePrice.ToString();
            txtBasePirce.Text = m_dBasePrice.ToString();
            txtBasePirceSale.Text = m_dBasePrice.ToString();

            InitSpread();
        }

        void InitSpread()
        {
            // The two grids get different styles, and only the buy grid formats the computed
            // price_cal column with the configured price decimals.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MAIN_ADD_COLUMN_STYLE_ADD_MODIFY);

            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true);
            dataGrid1.SetColumnTypeNumber("price_cal", GVar.ConfigDB.OptPriceDecNum, true);

            txtBaseBuyPirce.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;

            // The price_type combo boxes list the entries of code dictionary 22; their item order
            // must line up with the type numbers 0, 1 and 2 used by the price_cal computation.
            cmbPriceType.ItemsSource = GMod.GetCodeDictionary(22);



            dataGrid2.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SALE_SPREAD_EDITABLE_HIDE_COLUMN_STYLE);

            dataGrid2.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true);

            txtBaseSalePirce.DecimalPlaces = GVar.ConfigDB.OptPriceDecNum;
            cmbPriceType2.ItemsSource = GMod.GetCodeDictionary(22);
        }

        void Window_ContentRendered(object sender, EventArgs e)
        {
            // 사용/조회 권한 없으면 이벤트에서 창 닫기.
            if (!GVar.Auth.CheckAuth("MultiPriceManageUC", AuthorityType.VIEW_OR_USE))
            {
                Close();
                return;
            }

            // 입력권한 없으면 수정 불가
            if (!GVar.Auth.CheckAuth("MultiPriceManageUC", AuthorityType.INPUT))
            {
                // Without input rights, the editable columns are locked and given the read-only
                // look of the nidx column. Both grids take their style from dataGrid1's nidx
                // column.
                dataGrid1.Columns["price"].AllowEditing = DefaultBoolean.False;
                dataGrid1.Columns["price_type"].AllowEditing = DefaultBoolean.False;
                dataGrid1.Columns["remarks"].AllowEditing = DefaultBoolean.False;

                dataGrid1.Columns["price"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;
                dataGrid1.Columns["price_type"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;
                dataGrid1.Columns["remarks"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;

                dataGrid2.Columns["price"].AllowEditing = DefaultBoolean.False;
                dataGrid2.Columns["price_type"].AllowEditing = DefaultBoolean.False;
                dataGrid2.Columns["remarks"].AllowEditing = DefaultBoolean.False;

                dataGrid2.Columns["price"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;
                dataGrid2.Columns["price_type"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;
                dataGrid2.Columns["remarks"].CellStyle = dataGrid1.Columns["nidx"].CellStyle;
            }

            // A table supplied by the caller is only bound and keyed on seq, with no database
            // query and no placeholder rows. A null or empty table falls through to a fresh query.
            if (m_dtTable_Buy == null)
            {
                Search_Grid_Buy();
            }
            else
            {
                if (m_dtTable_Buy.Rows.Count == 0)
                {
                    Search_Grid_Buy();
                }
                else
                {
                    // A primary key on seq lets rows be found by seq; it assumes seq values in the
                    // supplied table are unique.
                    GVar.Db.CreateTablePrimaryKey(m_dtTable_Buy, new[] { "seq" });
                    dataGrid1.ItemsSource = m_dtTable_Buy;
                }
            }

            if (m_dtTable_Sale == null)
            {
                Search_Grid_Sale();
            }
            else
            {
                if (m_dtTable_Sale.Rows.Count == 0)
                {
                    Search_Grid_Sale();
                }
                else
                {
                    GVar.Db.CreateTablePrimaryKey(m_dtTable_Sale, new[] { "seq" });
                    dataGrid2.ItemsSource = m_dtTable_Sale;
                }
            }
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            // Grid layouts are saved after the shared closing routine, on every close path
            // including Escape and the close button.
            dataGrid1.MjSaveLayout();
            dataGrid2.MjSaveLayout();
        }

        void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // Only a bare Escape closes the window; it goes through btnClose so the same
                    // DialogResult path runs.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                        return;
                    }
                    break;
            }
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends a window shown with ShowDialog and reports true to the
            // caller on every close.
            DialogResult = true;
        }

        /// <summary>
        /// Returns the same column list whatever mode is passed; callers append their own WHERE and
        /// ORDER BY.
        /// </summary>
        string GetSqlSelect(BizMode _bizMode = BizMode.BUY)
        {
            string strSql = "select nidx, ocode, biztype, pcode, seq, price " +
                            ", price_type, remarks, data_created, data_creator, data_updated, data_updater from multi_price";
            return strSql;
        }


        void Search_Grid_Buy()
        {
            string strSql = GetSqlSelect();
            string strWhere = string.Empty;

            // Each condition begins with " and", and Substring(4) cuts that prefix from the first
            // one. The query becomes "... WHERE pcode = -1 and biztype = <buy> and ocode =
            // <office> order by seq asc".
            strWhere += string.Format(" and pcode = {0}", -1);
            strWhere += string.Format(" and biztype = {0}", (int)BizMode.BUY);

            strWhere += string.Format(" and ocode = {0}", GVar.LoginUser.OfficeCode);

            if (strWhere != string.Empty)
            {
                strSql = strSql + " WHERE" + strWhere.Substring(4);
            }


            strSql = strSql + " order by seq asc";
            // The previous table is disposed before it is replaced, so nothing else should keep
            // using the old reference.
            if (m_dtTable_Buy != null)
            {
                m_dtTable_Buy.Dispose();
            }
            m_dtTable_Buy = GVar.Db.GetDataTable(strSql, true);
            // On a null result the method stops before binding the grid or adding placeholder
            // rows.
            if (m_dtTable_Buy == null)
            {
                return;
            }
            else
            {
                GVar.Db.CreateTablePrimaryKey(m_dtTable_Buy, new[] { "seq" });
                dataGrid1.ItemsSource = m_dtTable_Buy;
                FirstRowsSet(BizMode.BUY);
                return;
            }
        }

        /// <summary>
        /// Appends placeholder rows to the table just loaded for the given mode. The count is the
        /// larger of the highest seq in multi_price and the number of names in multi_price_name for
        /// that biztype, with at least one row. For example, a highest seq of 3 and 5 names add 5
        /// rows; no rows in either table adds one row.
        /// </summary>
        private void FirstRowsSet(BizMode _bizMode)
        {
            int nMultiPriceCount;
            int nMultiPriceNameCount;
            int nCount = 0;

            // IIF/ISNULL turns the max of an empty set into 0. Neither query is filtered by
            // office, so these counts cover every office.
            nMultiPriceCount = Int32.Parse(GVar.Db.ExecuteScalar("select IIF(ISNULL(max(seq)), 0, max(seq)) from multi_price where biztype = " + (int)_bizMode));
            nMultiPriceNameCount = Int32.Parse(GVar.Db.ExecuteScalar("select count(*) from multi_price_name where biztype = " + (int)_bizMode));

            if (nMultiPriceCount + nMultiPriceNameCount == 0)
            {
                AddEmptyRow(_bizMode);
                return;
            }
            else if(nMultiPriceCount > nMultiPriceNameCount)
            {
                nCount = nMultiPriceCount;
            }
            else if(nMultiPriceNameCount > nMultiPriceCount)
            {
                nCount = nMultiPriceNameCount;
            }
            else if(nMultiPriceNameCount == nMultiPriceCount)
            {
                nCount = nMultiPriceCount;
            }
            // The rows are added after any rows the query returned, so their seq values continue
            // from the current row count.
            for (int i = 0; i < nCount; i++)
            {
                AddEmptyRow(_bizMode);
            }
        }

        void Search_Grid_Sale()
        {
            // The same column list as the buy grid; only the biztype condition below differs.
            string strSql = GetSqlSelect(BizMode.BUY);
            string strWhere = string.Empty;

            strWhere += string.Format(" and pcode = {0}", -1);
            strWhere += string.Format(" and biztype = {0}", (int)BizMode.SALE);

            strWhere += string.Format(" and ocode = {0}", GVar.LoginUser.OfficeCode);

            if (strWhere != string.Empty)
            {
                strSql = strSql + " WHERE" + strWhere.Substring(4);
            }


            strSql = strSql + " order by seq asc";
            if (m_dtTable_Sale != null)
            {
                m_dtTable_Sale.Dispose();
            }
            m_dtTable_Sale = GVar.Db.GetDataTable(strSql, true);
            if (m_dtTable_Sale == null)
            {
                return;
            }
            else
            {
                GVar.Db.CreateTablePrimaryKey(m_dtTable_Sale, new[] { "seq" });
                dataGrid2.ItemsSource = m_dtTable_Sale;
                FirstRowsSet(BizMode.SALE);
                return;
            }
        }


        void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            bool bRet = false;
            // The row handle is resolved through the grid, so sorting does not change the row.
            DataRow row = ((DataRowView)dataGrid1.GetRow(e.RowHandle)).Row;

            // When the check fails, the message is shown and the row keeps its pending edit
            // uncommitted. When it passes, the edit is committed into the table.
            bRet = lsValid(row, BizMode.BUY);
            if (!bRet)
            {
                MessageBox.Show("데이터 변경에 실패하였습니다", "확인");
                return;
            }
            row.AcceptChanges();
        }

        /// <summary>
        /// Checks a row through the mode's MultpriceTable. A row whose nidx is -1 is a placeholder
        /// from AddEmptyRow; on its first valid edit its nidx becomes 0, which lets price_cal
        /// compute a value for it instead of showing 0. Returns false only when the check fails,
        /// leaving nidx unchanged.
        /// </summary>
        bool lsValid(DataRow _nRow, BizMode _bizMode)
        {
            bool bInsert = true;

            if (_nRow["nidx"].ToString() == "-1")
                bInsert = true;
            else
                bInsert = false;

            if (_bizMode == BizMode.BUY)
            {
                if (!m_dbObject_Buy.IsValidInput_MutitPrice(_nRow))
                {
                    return false;
                }

                if (bInsert == true)
                {
                    _nRow["nidx"] = 0;
                    _nRow.AcceptChanges();
                }
            }
            else
            {
                if (!m_dbObject_Sale.IsValidInput_MutitPrice(_nRow))
                {
                    return false;
                }

                if (bInsert == true)
                {
                    _nRow["nidx"] = 0;
                    _nRow.AcceptChanges();
                }
            }

            return true;
        }


        /// <summary>
        /// Adds a placeholder row with nidx -1, pcode -1, price_type 0 and the login office and
        /// user. seq is taken from Rows.Count as read after GetNewRow returns, and AcceptChanges
        /// then marks the whole table as unchanged.
        /// </summary>
        void AddEmptyRow(BizMode _bizMode)
        {
            DataRow row = null;

            if (_bizMode == BizMode.BUY)
            {
                // The buy and sale branches differ only in which table, table object and biztype
                // they use.
                row = m_dbObject_Buy.GetNewRow(m_dtTable_Buy);
                row["nidx"] = -1;
                row["ocode"] = GVar.LoginUser.OfficeCode;


                row["biztype"] =(int)BizMode.BUY;

                row["pcode"] = (int)-1;

                row["seq"] = m_dtTable_Buy.Rows.Count;
                row["price_type"] = 0;
                row["data_creator"] = GVar.LoginUser.UserCode;
                row["data_updater"] = GVar.LoginUser.UserCode;



                m_dtTable_Buy.AcceptChanges();
            }
            else
            {
                row = m_dbObject_Sale.GetNewRow(m_dtTable_Sale);
                row["nidx"] = -1;
                row["ocode"] = GVar.LoginUser.OfficeCode;
                row["biztype"] = (int)BizMode.SALE;
                row["pcode"] = (int)-1;
                row["seq"] = m_dtTable_Sale.Rows.Count;
                row["price_type"] = 0;
                row["data_creator"] = GVar.LoginUser.UserCode;
                row["data_updater"] = GVar.LoginUser.UserCode;

                m_dtTable_Sale.AcceptChanges();
            }
        }

        void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In the price_type column, keys 1 to 4 on the main row or the number pad pick the
            // combo item directly: D1 selects index 0 and D3 selects index 2. Any other key passes
            // through untouched.
            if (dataGrid1.CurrentColumn == col_price_type)
            {
                sbyte newIndex = -1;

                if (e.Key >= Key.D1 && e.Key <= Key.D4)
                {
                    newIndex = Convert.ToSByte(e.Key - Key.D1);
                }
                else if (e.Key >= Key.NumPad1 && e.Key <= Key.NumPad4)
                {
                    newIndex = Convert.ToSByte(e.Key - Key.NumPad1);
                }
                if (newIndex == -1)
                {
                    return;
                }

                // The editor is opened if needed so the selection can be set on a live
                // ComboBoxEdit and then committed with CloseEditor.
                if (dataview.ActiveEditor == null)
                {
                    dataview.ShowEditor();
                }

                // Check whether the active cell is a cell to which the ComboBoxEdit control is assigned.
                ComboBoxEdit currentItem = dataview.ActiveEditor as ComboBoxEdit;
                if (currentItem == null)
                {
                    return;
                }

                currentItem.SelectedIndex = newIndex;
                dataview.CloseEditor();
            }                    
        }

        void dataview_ShownEditor(object sender, EditorEventArgs e)
        {
            // SelectAll is queued on the dispatcher, so it runs after the current event finishes
            // rather than while the editor is still being shown.
            Dispatcher.BeginInvoke(
                new Action(() => {
                    e.Editor.SelectAll();
                }));
        }

        /// <summary>
        /// Supplies the two unbound columns of the buy grid from each row's source fields. Rows
        /// with no seq get no value.
        /// </summary>
        void dataGrid1_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            string strSql = string.Empty;
            string multiPriceName = "다중단가";

            if (e.GetListSourceFieldValue("seq") == null || e.GetListSourceFieldValue("seq").ToString() == string.Empty)
            {
                return;
            }

            if (e.Column.FieldName == "mname")
            {
                if (e.IsGetData)
                {
                    // Runs one query for each row the grid asks about, using a fixed biztype of 0
                    // for this grid. A missing table, a missing row or an empty name all fall back
                    // to the fixed prefix followed by seq; for example, seq 2 with no stored name
                    // shows the prefix plus "2".
                    strSql = " select pricename from multi_price_name as a where a.biztype = 0 and a.seq = " + (e.GetListSourceFieldValue("seq")).ToString();
                    DataTable dtRow = GVar.Db.GetDataTable(strSql, true);

                    if (dtRow == null)
                    {
                        multiPriceName += e.GetListSourceFieldValue("seq").ToString();
                    }
                    else if (dtRow.Rows.Count == 0)
                    {
                        multiPriceName += e.GetListSourceFieldValue("seq").ToString();
                    }
                    else if (dtRow.Rows[0]["pricename"].ToString() != "")
                    {
                        multiPriceName = dtRow.Rows[0]["pricename"].ToString();
                    }
                    else
                    {
                        multiPriceName += e.GetListSourceFieldValue("seq").ToString();
                    }
                    e.Value = multiPriceName;
                }

            }
            else if (e.Column.FieldName == "price_cal")
            {
                double dBasePrice;
                double dPrice;
                double dPriceCal = (double)0.0;
                int nPriceType;
                int nNidx;
                if (e.GetListSourceFieldValue("nidx") == null || e.GetListSourceFieldValue("nidx").ToString() == string.Empty)
                {
                    nNidx = -1;
                }
                else
                {
                    nNidx = Int32.Parse(e.GetListSourceFieldValue("nidx").ToString());
                }

                // Placeholder rows (nidx -1 or missing) always show 0 until lsValid has accepted
                // an edit on them.
                if (nNidx == -1)
                {
                    e.Value = 0;
                    return;
                }
                // Combo index 0 uses the buy price and 1 the sale price. Any other index parses
                // the base-price text box, which throws if the text is not a number.
                if (cmbBasePrice.SelectedIndex == 0)
                {
                    dBasePrice = m_dBuyPrice;
                }
                else if (cmbBasePrice.SelectedIndex == 1)
                {
                    dBasePrice = m_dSalePrice;
                }
                else
                {
                    dBasePrice = Double.Parse(txtBasePirce.Text);
                }

                dPrice = Double.Parse(e.GetListSourceFieldValue("price").ToString());
                nPriceType = Int32.Parse(e.GetListSourceFieldValue("price_type").ToString());

                // Type 0 uses the entered price as is, type 1 adds it to the base, and type 2
                // treats it as a percentage rounded to a whole number. For example, with a base of
                // 10000 and a price of 90, type 1 gives 10090 and type 2 gives 9000. Any other
                // type gives 0.
                if (nPriceType == 0)
                {
                    dPriceCal = dPrice;
                }
                else if (nPriceType == 1)
                {
                    dPriceCal = dBasePrice + dPrice;
                }
                else if (nPriceType == 2)
                {
                    dPriceCal = Math.Round(dBasePrice * (dPrice / 100));
                }

                e.Value = dPriceCal;
                
            }
        }

        private void cmbBasePrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when nothing was deselected, which covers the first selection set in
            // Window_Loaded, so only a change made by the user is written to the config.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            if (cmbBasePrice.Items.Count == 0)
            {
                return;
            }

            //매입 다중단가 계산 기준
            if (cmbBasePrice.SelectedIndex == 0)
            {
                backBasePrice.Visibility = Visibility.Collapsed;
            }
            else if (cmbBasePrice.SelectedIndex == 1)
            {
                backBasePrice.Visibility = Visibility.Collapsed;
            }
            else
            {
                backBasePrice.Visibility = Visibility.Visible;
            }

            // The setting is stored both under its config key and on the in-memory config; the
            // cast relies on the enum following the same 0, 1, 2 order as the combo box.
            GVar.ConfigDB.SetValue("다중단가계산기준Buy", cmbBasePrice.SelectedIndex.ToString());
            GVar.ConfigDB.BuyMultiPriceBaseType = (MultiPriceBaseType)cmbBasePrice.SelectedIndex;

            
            // The table is committed after the base type changes.
            if (m_dtTable_Buy != null)
            {
                m_dtTable_Buy.AcceptChanges();
            }
        }

        private void cmbBasePriceSale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            if (cmbBasePriceSale.Items.Count == 0)
            {
                return;
            }

            //매출 다중단가 계산 기준
            if (cmbBasePriceSale.SelectedIndex == 0)
            {
                backBasePriceSale.Visibility = Visibility.Collapsed;
            }
            else if (cmbBasePriceSale.SelectedIndex == 1)
            {
                backBasePriceSale.Visibility = Visibility.Collapsed;
            }
            else
            {
                backBasePriceSale.Visibility = Visibility.Visible;
            }

            GVar.ConfigDB.SetValue("다중단가계산기준Sale", cmbBasePriceSale.SelectedIndex.ToString());
            GVar.ConfigDB.SaleMultiPriceBaseType = (MultiPriceBaseType)cmbBasePriceSale.SelectedIndex;

            if (m_dtTable_Sale != null)
            {
                m_dtTable_Sale.AcceptChanges();
            }
           
        }

        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Events with no routed event attached are ignored. Otherwise every pending change in
            // the buy table is committed whenever the focused row moves.
            if(e.RoutedEvent == null)
            {
                return;
            }
            if (m_dtTable_Buy != null)
            {
                m_dtTable_Buy.AcceptChanges();
            }
        }

        private void dataGrid2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Works the same way as the buy grid's key handler, on the sale grid's price_type
            // column and editor.
            if (dataGrid2.CurrentColumn == col2_price_type)
            {
                sbyte newIndex = -1;

                if (e.Key >= Key.D1 && e.Key <= Key.D4)
                {
                    newIndex = Convert.ToSByte(e.Key - Key.D1);
                }
                else if (e.Key >= Key.NumPad1 && e.Key <= Key.NumPad4)
                {
                    newIndex = Convert.ToSByte(e.Key - Key.NumPad1);
                }
                if (newIndex == -1)
                {
                    return;
                }

                if (dataview2.ActiveEditor == null)
                {
                    dataview2.ShowEditor();
                }

                // Check whether the active cell is a cell to which the ComboBoxEdit control is assigned.
                ComboBoxEdit currentItem = dataview2.ActiveEditor as ComboBoxEdit;
                if (currentItem == null)
                {
                    return;
                }

                currentItem.SelectedIndex = newIndex;
                dataview2.CloseEditor();
            }
        }

        /// <summary>
        /// Same flow as the buy grid's handler, but the row is checked with the sale table object.
        /// </summary>
        void dataview2_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            bool bRet = false;
            DataRow row = ((DataRowView)dataGrid2.GetRow(e.RowHandle)).Row;

            bRet = lsValid(row, BizMode.SALE);
            if (!bRet)
            {
                MessageBox.Show("데이터 변경에 실패하였습니다", "확인");
                return;
            }
            row.AcceptChanges();
        }

        private void dataGrid2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
            {
                return;
            }
            if (m_dtTable_Sale != null)
            {
                m_dtTable_Sale.AcceptChanges();
            }
        }

        /// <summary>
        /// Same as the buy grid's unbound columns, except the name lookup uses biztype 1 and
        /// price_cal reads the sale-side combo box and base-price box.
        /// </summary>
        void dataGrid2_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            string strSql = string.Empty;
            string multiPriceName = "다중단가";

            if (e.GetListSourceFieldValue("seq") == null || e.GetListSourceFieldValue("seq").ToString() == string.Empty)
            {
                return;
            }

            if (e.Column.FieldName == "mname")
            {
                if (e.IsGetData)
                {
                    strSql = " select pricename from multi_price_name as a where a.biztype = 1 and a.seq = " + (e.GetListSourceFieldValue("seq")).ToString();
                    DataTable dtRow = GVar.Db.GetDataTable(strSql, true);

                    if (dtRow == null)
                    {
                        multiPriceName += e.GetListSourceFieldValue("seq").ToString();
                    }
                    else if (dtRow.Rows.Count == 0)
                    {
                        multiPriceName += e.GetListSourceFieldValue("seq").ToString();
                    }
                    else if (dtRow.Rows[0]["pricename"].ToString() != "")
                    {
                        multiPriceName = dtRow.Rows[0]["pricename"].ToString();
                    }
                    else
                    {
                        multiPriceName += e.GetListSourceFieldValue("seq").ToString();
                    }
                    e.Value = multiPriceName;
                }

            }
            else if (e.Column.FieldName == "price_cal")
            {
                double dBasePrice;
                double dPrice;
                double dPriceCal = (double)0.0;
                int nPriceType;
                int nNidx;
                if (e.GetListSourceFieldValue("nidx") == null || e.GetListSourceFieldValue("nidx").ToString() == string.Empty)
                {
                    nNidx = -1;
                }
                else
                {
                    nNidx = Int32.Parse(e.GetListSourceFieldValue("nidx").ToString());
                }

                if (nNidx == -1)
                {
                    e.Value = 0;
                    return;
                }
                if (cmbBasePriceSale.SelectedIndex == 0)
                {
                    dBasePrice = m_dBuyPrice;
                }
                else if (cmbBasePriceSale.SelectedIndex == 1)
                {
                    dBasePrice = m_dSalePrice;
                }
                else
                {
                    dBasePrice = Double.Parse(txtBasePirceSale.Text);
                }

                dPrice = Double.Parse(e.GetListSourceFieldValue("price").ToString());
                nPriceType = Int32.Parse(e.GetListSourceFieldValue("price_type").ToString());

                if (nPriceType == 0)
                {
                    dPriceCal = dPrice;
                }
                else if (nPriceType == 1)
                {
                    dPriceCal = dBasePrice + dPrice;
                }
                else if (nPriceType == 2)
                {
                    dPriceCal = Math.Round(dBasePrice * (dPrice / 100));
                }

                e.Value = dPriceCal;

            }
        }

        void dataview2_ShownEditor(object sender, EditorEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    e.Editor.SelectAll();
                }));
        }

        private void txtBaseSalePirce_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #region 추가삭제버튼이벤트

        private void btnPlus_Buy_Click(object sender, RoutedEventArgs e)
        {
            AddEmptyRow(BizMode.BUY);
        }

        private void btnMinus_Buy_Click(object sender, RoutedEventArgs e)
        {
            MinusRow(BizMode.BUY);
        }

        private void btnPlus_Sale_Click(object sender, RoutedEventArgs e)
        {
            AddEmptyRow(BizMode.SALE);
        }

        private void btnMinus_Sale_Click(object sender, RoutedEventArgs e)
        {
            MinusRow(BizMode.SALE);
        }

        /// <summary>
        /// Removes the last row in the table's row order, found by its seq through DataRowDelete.
        /// Nothing happens when the table has no rows.
        /// </summary>
        private void MinusRow(BizMode _bizMode)
        {
            DataRow dr;
            if (_bizMode == BizMode.BUY)
            {
                if (m_dtTable_Buy.Rows.Count > 0)
                {
                    dr = m_dtTable_Buy.Rows[m_dtTable_Buy.Rows.Count - 1];
                    GVar.Db.DataRowDelete(m_dtTable_Buy, dr["seq"].ToString());
                }
            }
            else
            {
                if (m_dtTable_Sale.Rows.Count > 0)
                {
                    dr = m_dtTable_Sale.Rows[m_dtTable_Sale.Rows.Count - 1];
                    GVar.Db.DataRowDelete(m_dtTable_Sale, dr["seq"].ToString());
                }
            }
        }

        #endregion
    }
}
