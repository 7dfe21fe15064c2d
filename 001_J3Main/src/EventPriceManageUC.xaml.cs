/*
 * Manages event prices in three linked grids: events at the top, and the customers and products of
 * the focused event below. Moving focus to an event row stores its nidx and ocode in m_iNidx and
 * m_iOcode, then reloads both lower grids, whose queries and inserts all read those two fields.
 * Ticking a customer's regist checkbox, or toggling a multi-row selection, inserts or deletes an
 * event_x_customer row right away. The product grid always ends in one blank new row: picking a
 * product in its name cell saves the row and appends a fresh blank one. Editing an existing row
 * saves on each cell change, and prices for new rows come from the event's pricing rule.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    // MdiChild

    [DesignTimeVisible(false)]
    public partial class EventPriceManageUC : MdiChildCommon
    {
        #region 필드 선언
        /// <summary>
        /// Column name of the computed 0/1 flag in the customer query; a true value means the
        /// customer is linked to the current event.
        /// </summary>
        private const string REGIST_FIELD_NAME = "regist";
        
        /// <summary>
        /// Data access objects for the event_price and event_x_product tables; the product one does
        /// validation, insert, update and delete of event product rows.
        /// </summary>
        private EventPriceTable m_dbObject_Event;
        private Event_X_ProductTable m_dbObject_Prod;
        /// <summary>
        /// Data sources of the event, customer and product grids; each is disposed and replaced on
        /// every reload of its grid.
        /// </summary>
        private DataTable m_dtTable_Event;
        private DataTable m_dtTable_Cust;
        private DataTable m_dtTable_Prod;
        /// <summary>
        /// Products returned by the last product search in the name cell; read later by the
        /// cell-change handler to save several picked products into consecutive rows.
        /// </summary>
        private DataTable m_prodFindedTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        private FindSetupWindow m_FindSetupWindow_Event;
        private FindSetupWindow m_FindSetupWindow_Cust;
        private FindSetupWindow m_FindSetupWindow_Prod;

        /// <summary>
        /// Set by the name-cell validation when the same product is picked again, so the
        /// cell-change handler still runs even though old and new values match; cleared right after
        /// use.
        /// </summary>
        private bool m_bForceCellValueChanged;     // 셀값 변경 강제 실행(인터벌 효과로 최초 셀값 변경시 이벤트 강제 실행)

        /// <summary>
        /// Key and office code of the focused event; -1 means no event is focused, and the customer
        /// and product queries use these values directly.
        /// </summary>
        private int m_iNidx;
        private int m_iOcode;
        #endregion

        #region 생성자
        public EventPriceManageUC()
        {
            InitializeComponent();

            // Both table objects share the global database connection.
            this.m_dbObject_Event = new EventPriceTable(GVar.Db);
            this.m_dbObject_Prod = new Event_X_ProductTable(GVar.Db);
            // The grid config is keyed by the form config's ID, so each form keeps its own grid
            // layouts.
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
            // Start with no event focused, so the lower grids have nothing to load until an event
            // row gets focus.
            m_iNidx = -1;
            m_iOcode = -1;

            // Three separate search setups, one per grid, all created from the same form config
            // ID; each keeps its own field list and recent settings.
            m_FindSetupWindow_Event = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID()));
            m_FindSetupWindow_Cust = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID()));
            m_FindSetupWindow_Prod = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID()));
        }
        #endregion
        #region 이벤트 핸들러(Window, KeyDown...)
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Common load and config restore; if it fails, the window closes before any grid or
            // combo is set up.
            if (!LoadedCommon(m_cfgForm)) // 로딩실패
            {
                Close();
                return;
            }

            // Grid styles must be applied before data binding, which happens when the query first
            // runs at content render.
            InitSpread();

            // 지점구분 로딩
            FillComboBoxUtil.Fill(cmbOfficeCategory,
                                  OfficesTable.GetFillComboBoxData(false),
                                  FillComboBoxUtil.TopItemType.ALL,
                                  GVar.LoginUser.OfficeCode);

            // Only admins can switch office; others stay on their login office.
            if (GVar.LoginUser.IsAdmin) cmbOfficeCategory.IsEnabled = true;

            m_FindSetupWindow_Event.AddA("a.name", "행사명", FindSetupWindow.OperatorType.TEXT);
            // Load last-used search options after the fields are registered, so the saved choices
            // can match them.
            m_FindSetupWindow_Event.LoadRecentSetting();
            m_FindSetupWindow_Event.Owner = this.Owner;

            // Restore the last customer state filter index; "0" is used when nothing is stored.
            cmbState.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbState", "0"));

            m_FindSetupWindow_Cust.AddA("a.code1", "거래처코드", FindSetupWindow.OperatorType.NUM);
            m_FindSetupWindow_Cust.AddA("a.comp_name", "거래처명", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Cust.AddA("a.comp_alias", "거래처약칭", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Cust.LoadRecentSetting();
            m_FindSetupWindow_Cust.Owner = this.Owner;

            // The setting is stored as a bool string, so it is compared against false.ToString();
            // any other stored value turns the selection rectangle on.
            if (m_cfgForm.GetValue("chkShowRectangle", false.ToString()) == false.ToString())
            {
                chkShowRectangle.IsChecked = false;
                dataview_cust.ShowSelectionRectangle = false;
            }
            else
            {
                chkShowRectangle.IsChecked = true;
                dataview_cust.ShowSelectionRectangle = true;
            }
            // Restore the last product category, falling back to the smallest category value.
            FillComboBoxUtil.Fill(cmbProduct, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbProduct", ProductCategoryTable.GetCateGoryMinValue()));

            // Only the product code is added with AddN; the other product search fields use AddA.
            m_FindSetupWindow_Prod.AddN("p.code", "코드", FindSetupWindow.OperatorType.NUM);
            m_FindSetupWindow_Prod.AddA("p.code2", "관리코드", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Prod.AddA("p.name", "상품명", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Prod.AddA("p.norm", "규격", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Prod.AddA("p.remarks", "비고", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Prod.AddA("p.unit", "단위", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Prod.AddA("p.pce_bcode1", "바코드", FindSetupWindow.OperatorType.TEXT);
            m_FindSetupWindow_Prod.LoadRecentSetting();
            m_FindSetupWindow_Prod.Owner = this.Owner;
        }

        /// <summary>
        /// Styles the three grids; the product grid gets the editable style, the others the
        /// default.
        /// </summary>
        private void InitSpread()
        {
            InitSpread_Event();
            InitSpread_Cust();
            InitSpread_Prod();
        }

        private void InitSpread_Event()
        {
            dataGrid_event.SetMjStyle(m_cfgGrid, this);
            // Show event price with the configured number of price decimals.
            dataGrid_event.SetColumnTypeNumber("e_price", GVar.ConfigDB.OptPriceDecNum);
        }

        private void InitSpread_Cust()
        {
            dataGrid_cust.SetMjStyle(m_cfgGrid, this);
        }

        private void InitSpread_Prod()
        {
            // The creator and updater columns show employee names through combo lookups.
            this.cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            this.cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            dataGrid_prod.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EDIT);
            dataGrid_prod.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
        }

        /// <summary>
        /// Checks permission after the content renders, then runs the first event query by raising
        /// the query button's click.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 권한 체크
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                Close();
                return;
            }

            // 강제 조회
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Save form settings, grid layouts and then close the search windows, which were
            // created in the constructor and are owned separately.
            ClosingCommon(m_cfgForm);

            dataGrid_event.MjSaveLayout();
            dataGrid_cust.MjSaveLayout();
            dataGrid_prod.MjSaveLayout();

            m_FindSetupWindow_Event.Close();
            m_FindSetupWindow_Cust.Close();
            m_FindSetupWindow_Prod.Close();
        }

        /// <summary>
        /// Function keys and Escape act only with no modifier pressed; a match is marked handled so
        /// the grids do not also process it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnAdd);
                        e.Handled = true;
                    }
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnEdit);
                        e.Handled = true;
                    }
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

        #region 버튼 Click 이벤트
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshData_Event();
        }

        /// <summary>
        /// Builds the event query from the office combo, the hidden filter and the search text,
        /// then rebinds the event grid.
        /// </summary>
        private void RefreshData_Event()
        {
            string sql = GetSqlSelect_Event();

            // Each condition is added with a leading " AND" so they can be joined without tracking
            // which one came first.
            string where = string.Empty;
            // 지점 카테고리 조건 ComboBox
            if (int.Parse(cmbOfficeCategory.SelectedValue.ToString()) > 0)
            {
                where += string.Format(" AND a.ocode = {0}", cmbOfficeCategory.SelectedValue);
            }
            // Index 0 shows all; index 1 becomes hidden = False and index 2 becomes hidden = True
            // through Convert.ToBoolean(index - 1).
            if (cmbHideData.SelectedIndex > 0)
            {
                where += string.Format(" AND a.hidden = {0}", Convert.ToBoolean(cmbHideData.SelectedIndex - 1));
            }

            // 검색
            if (txtFind_Event.Text != string.Empty && m_FindSetupWindow_Event.SelCount() > 0)
                where += string.Format(" AND ({0})", m_FindSetupWindow_Event.GetSQL(txtFind_Event.Text));

            // Substring(4) drops the first " AND": " AND a.ocode = 3 AND a.hidden = False" becomes
            // " WHERE a.ocode = 3 AND a.hidden = False".
            if (where != string.Empty)
            {
                sql = sql + " WHERE" + where.Substring(4);
            }
            sql = sql + " ORDER BY a.nidx";

            // Dispose the previous table before replacing it, as it is no longer bound after the
            // reassignment below.
            if (m_dtTable_Event != null) m_dtTable_Event.Dispose();

            m_dtTable_Event = GVar.Db.GetDataTable(sql, true);
            // The primary key on nidx lets DataRowOverwrite and DataRowDelete locate rows by the
            // event key later.
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Event, "nidx");
            dataGrid_event.ItemsSource = m_dtTable_Event;
            if (m_dtTable_Event.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Event select shared by the full reload and the single-row refresh after a save; it has
        /// no WHERE clause, so callers append their own.
        /// </summary>
        private string GetSqlSelect_Event()
        {
            // 조회 쿼리 문장    
            string sql = string.Empty;

            sql = "";
            sql += " SELECT ";
            sql += " a.*, ";
            // Turns the numeric base price and type codes 0/1/2 into display labels; other values
            // give no label.
            sql += " SWITCH(a.e_base_price = 0, '매입단가',a.e_base_price = 1, '매출단가',a.e_base_price = 2, '기준단가') as base_name, ";
            sql += " SWITCH(a.e_type = 0, '단가=',a.e_type = 1, '단가+',a.e_type = 2, '단가%') as type_name, ";
            // Two left joins on employees give creator and updater names and keep events whose
            // employee code has no match.
            sql += " b.name AS data_creator_name, c.name AS data_updater_name";
            sql += " FROM event_price AS a";
            sql += " LEFT JOIN employees AS b ON a.data_creator = b.code";
            sql += " LEFT JOIN employees AS c ON a.data_updater = c.code";

            return sql;
        }

        /// <summary>
        /// Loads customers for the focused event's office; the join in GetSqlSelect_Cust marks each
        /// customer with its link state.
        /// </summary>
        private void RefreshData_Cust()
        {
            // 조회 쿼리 문장    
            string sql = GetSqlSelect_Cust();
            // Only customers with a nonzero biztype, in the event's office; with no event focused,
            // m_iOcode is -1.
            sql += " WHERE a.biztype <> 0 ";
            sql += " and a.ocode = " + m_iOcode;

            // 검색
            if (txtFind.Text != string.Empty && m_FindSetupWindow_Cust.SelCount() > 0)
                sql += string.Format(" AND ({0})", m_FindSetupWindow_Cust.GetSQL(txtFind.Text));

            // 상태 선택 = 미지정
            if (cmbState.SelectedIndex == 2) sql += " AND ISNULL(b.ccode) ";

            sql += " ORDER BY a.code ";

            if (m_dtTable_Cust != null) m_dtTable_Cust.Dispose();

            m_dtTable_Cust = GVar.Db.GetDataTable(sql, true);
            // The customer code is the key used by DataTable.Select and by the insert and delete
            // statements.
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Cust, "code");     // 거래처코드가 PK
            dataGrid_cust.ItemsSource = m_dtTable_Cust;
            if (m_dtTable_Cust.Rows.Count > 0)
            {
                dataGrid_cust.View.Focus();
            }
        }

        /// <summary>
        /// Builds the customer select joined to event_x_customer for the current event only, so b.*
        /// is null when the customer is not linked.
        /// </summary>
        private string GetSqlSelect_Cust()
        {
            string sql = string.Empty;

            sql = " SELECT ";
            sql += " a.code, a.code1, a.code2, a.comp_name, a.comp_alias, b.nidx, ";
            // ISNULL gives -1 (true) when unlinked, the inner IIF gives -1 or 0, and the outer IIF
            // maps -1 to 0 and 0 to 1: a linked customer gets regist 1, an unlinked one gets 0.
            sql += " IIF(IIF(ISNULL(b.ccode), -1, 0) , 0, 1) as regist ";
            sql += " FROM customers as a ";
            // State index 1 uses an inner join so only linked customers appear; other indexes use
            // a left join and show all customers.
            sql += (cmbState.SelectedIndex == 1) ? " INNER " : " LEFT ";
            sql += " JOIN event_x_customer as b ON (b.ccode = a.code ";
            // The nidx test sits in the ON clause, not in WHERE, so unlinked customers survive the
            // left join.
            sql += " and b.nidx = " + m_iNidx + ")";

            return sql;
        }

        /// <summary>
        /// Loads the products of the focused event and ends the list with a blank row for new
        /// input.
        /// </summary>
        private void RefreshData_Prod()
        {
            // 기본 상품군 테이블 데이터 Clear
            if (m_iNidx == -1 && m_dtTable_Prod != null)
            {
                m_dtTable_Prod.Clear();
                return;
            }

            string sql = GetSqlSelect_Prod();
            sql += " WHERE a.nidx = " + m_iNidx;

            // 상품카테고리 조건
            if (int.Parse(cmbProduct.SelectedValue.ToString()) != -1)
            {
                sql += " AND c.code2 like  '" + cmbProduct.SelectedValue + "%' ";
            }

            // 검색 조건
            if (txtFind_Prod.Text != string.Empty && m_FindSetupWindow_Prod.SelCount() > 0)
                sql += " AND (" + m_FindSetupWindow_Prod.GetSQL(txtFind_Prod.Text) + ")";

            sql += " ORDER BY a.pcode ";
            if (m_dtTable_Prod != null) m_dtTable_Prod.Dispose();

            m_dtTable_Prod = GVar.Db.GetDataTable(sql, true);
            // pcode is the key; DeleteDetail removes local rows by it, so each product appears
            // once per event.
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Prod, "pcode");
            dataGrid_prod.ItemsSource = m_dtTable_Prod;
            // A blank row is only added when an event is focused, so no entry row shows for "no
            // event".
            if (m_iNidx == -1) return;
            AddNewRow();
        }

        /// <summary>
        /// Product select for one event: joins the event for its rule and dates, and product_d on
        /// the event's office, so the buy, sale and base prices are those of that office.
        /// </summary>
        private string GetSqlSelect_Prod()
        {
            string sql = string.Empty;

            sql = " SELECT ";
            sql += " p.code1 AS pcode1, p.code2 AS pcode2, p.pce_bcode1, p.name AS pname, ";
            sql += " p.norm AS pnorm, a.price, a.nidx, a.pcode,";
            sql += " d.buyprice, d.saleprice, d.baseprice, ";
            sql += " e.start_date, e.end_date, e.e_base_price, e.e_type, e.e_price, ";
            sql += " a.data_created, a.data_creator, a.data_updated, a.data_updater ";
            sql += " FROM event_x_product AS a ";
            sql += " INNER JOIN event_price AS e ON a.nidx = e.nidx ";
            // These are inner joins, so an event product missing its master, office detail or
            // category row is not listed.
            sql += " INNER JOIN product_m AS p ON a.pcode = p.code ";
            sql += " INNER JOIN product_d AS d ON p.code = d.pcode AND e.ocode = d.ocode ";
            sql += " INNER JOIN product_category as c on p.prod_cate_code = c.code ";

            return sql;
        }
        #endregion

        #region 헤드 버튼
        /// <summary>
        /// Opens the new-event dialog; when a specific office is chosen, it is passed on as the
        /// default office.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            EventPriceSaveWindow wndDetail = new EventPriceSaveWindow(SaveMode.ADDNEW);
            wndDetail.Owner = this.Owner;
            wndDetail.IsShowContinue = true;
            // The dialog calls this handler for each save it makes, with the saved key and mode,
            // so the grid updates without a full reload.
            wndDetail.CallerHandler = SaveWindowHandler;
            if(cmbOfficeCategory.SelectedIndex > 0) wndDetail.m_ocode = int.Parse(cmbOfficeCategory.SelectedValue.ToString());
            wndDetail.ShowDialog();
        }

        private void SaveWindowHandler(string _nidx, SaveMode _saveMode)
        {
            RefreshSheetRow(_nidx, _saveMode);
        }

        /// <summary>
        /// Re-reads one event with the shared select and merges it into the bound table instead of
        /// reloading the whole grid.
        /// </summary>
        private void RefreshSheetRow(string _nidx, SaveMode _savemode)
        {
            string sql = string.Format("{0} WHERE a.nidx = {1}", GetSqlSelect_Event(), _nidx);

            DataRow drRow = GVar.Db.GetDataRow(sql);
            // If the row is not found, the grid is left unchanged.
            if (drRow == null) return;

            switch (_savemode)
            {
                // 신규 추가
                case SaveMode.ADDNEW:
                    // ImportRow appends at the end of the table, so the new event is the last list
                    // index, and that row is selected.
                    m_dtTable_Event.ImportRow(drRow);
                    dataGrid_event.SelectedItem = dataGrid_event.GetRowByListIndex(m_dtTable_Event.Rows.Count - 1);
                    break;

                case SaveMode.EDIT:
                    // Finds the existing row by the nidx primary key and copies the fresh values
                    // over it.
                    GVar.Db.DataRowOverwrite(drRow, m_dtTable_Event);
                    break;
            }
        }

        /// <summary>
        /// Opens the edit dialog for the focused event and refreshes only that row when the dialog
        /// returns true.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string key = GetRowKey(dataGrid_event.View.FocusedRowHandle);
            if (key == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            EventPriceSaveWindow wndDetail = new EventPriceSaveWindow(SaveMode.EDIT);
            wndDetail.Owner = this.Owner;
            wndDetail.Nidx = key;
            bool? result = wndDetail.ShowDialog();
            // Closing or cancelling the dialog (null or false) skips the refresh.
            if (!result.HasValue || !result.Value) return;

            RefreshSheetRow(key, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DataDelete(dataGrid_event.View.FocusedRowHandle);
        }

        /// <summary>
        /// Deletes the event at the given row handle after confirmation; the local row is removed
        /// only after the database delete succeeds.
        /// </summary>
        private bool DataDelete(int _rowHandle)
        {
            string key = GetRowKey(_rowHandle);
            if (key == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "행사 삭제") == MessageBoxResult.No) return false;
            if (!this.m_dbObject_Event.DeleteRow(key)) return false;

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            GVar.Db.DataRowDelete(m_dtTable_Event, key);

            dataGrid_event.View.Focus();
            return true;
        }

        /// <summary>
        /// Returns the event key of a grid row, or null for negative handles such as group or
        /// new-item rows.
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0) return null;
            DataRowView drvData = dataGrid_event.GetRow(_rowHandle) as DataRowView;

            return drvData.Row[m_dbObject_Event.KeyField].ToString();
        }

        /// <summary>
        /// Enter on the event grid opens the edit dialog instead of moving to the next row.
        /// </summary>
        private void dataGrid_event_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }

        private void dataview_event_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;
            ControlsUtil.PerformClick(btnEdit);
        }


        /// <summary>
        /// Changes of the focused event drive both lower grids: the key and office are set first
        /// because both refresh methods read them.
        /// </summary>
        private void dataGrid_event_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Only routed notifications are handled here.
            if (e.RoutedEvent == null) return;

            DataRowView drViewFocus = e.NewItem as DataRowView;

            // A focused row with an empty nidx, or no row at all, is treated as no event.
            if(drViewFocus != null && drViewFocus.Row["nidx"].ToString() != "")
            {
                m_iNidx = int.Parse(drViewFocus.Row["nidx"].ToString());
                m_iOcode = int.Parse(drViewFocus.Row["ocode"].ToString());
            }    
            else
            {
                m_iNidx = -1;
                m_iOcode = -1;
            }

            RefreshData_Cust();
            RefreshData_Prod();
        }

        /// <summary>
        /// After a drag or multi-row selection in the customer grid, flip the link state of all
        /// selected rows.
        /// </summary>
        private void dataGrid_cust_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dataview_cust.ShowSelectionRectangle)
            {
                this.Cursor = Cursors.Wait;
                ChangeMutilRowState();
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Clicking the regist column turns the selection rectangle off so the click toggles one
        /// checkbox; elsewhere the rectangle follows the checkbox setting.
        /// </summary>
        private void dataGrid_cust_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string selectedColumn = dataGrid_cust.CurrentColumn != null ? dataGrid_cust.CurrentColumn.FieldName : string.Empty;
            if(selectedColumn == REGIST_FIELD_NAME)
            {
                dataview_cust.ShowSelectionRectangle = false;
                return;
            }
            if (chkShowRectangle.IsChecked == false)
            {
                dataview_cust.ShowSelectionRectangle = false;
                return;
            }
            dataview_cust.ShowSelectionRectangle = true;
        }

        private void dataview_cust_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            DataRegist(dataGrid_cust.View.FocusedRowHandle);
        }

        /// <summary>
        /// Editing the regist cell toggles the link right away, using the value from before the
        /// edit.
        /// </summary>
        private void dataview_cust_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.RoutedEvent == null) return;
            DataRegist(e.RowHandle);
        }

        private void dataview_cust_ShownEditor(object sender, EditorEventArgs e)
        {
            // Defers SelectAll until the editor has finished showing, so the editor text is fully
            // selected.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                e.Editor.SelectAll();
            }));
        }

        /// <summary>
        /// Reads the row's current regist value: a linked customer is unlinked, an unlinked one is
        /// linked.
        /// </summary>
        private void DataRegist(int _rowIndex)
        {
            bool check = Convert.ToBoolean(dataGrid_cust.GetCellValue(_rowIndex, REGIST_FIELD_NAME));
            if(check)
                DataDelete_Cust(_rowIndex);
            else
                DataAdd_Cust(_rowIndex);
        }

        /// <summary>
        /// Links or unlinks every customer in the grid with a progress dialog, then requeries so
        /// the regist column matches the database.
        /// </summary>
        private void DataRegistAll(bool _isAdd)
        {
            string message = string.Empty;
            if (_isAdd) message = "전체선택중...";
            else message = "전체해제중...";
            ProgressDialog progWnd = new ProgressDialog();
            progWnd.Show(Owner, message, m_dtTable_Cust.Rows.Count);

            for (int index = 0; index < m_dtTable_Cust.Rows.Count; index++)
            {
                bool check = Convert.ToBoolean(m_dtTable_Cust.Rows[index][REGIST_FIELD_NAME]);

                // When adding, rows already linked are skipped; when removing, rows not linked are
                // skipped, so each row gets at most one statement.
                if(_isAdd)
                {
                    if (!check) DataAdd_Row_Cust(m_dtTable_Cust.Rows[index]);
                }

                else
                {
                    if (check) DataDelete_Row_Cust(m_dtTable_Cust.Rows[index]);
                }

                // 프로그레스 바 증가
                progWnd.Increase();
            }
            progWnd.Close();
            RefreshData_Cust();
        }

        /// <summary>
        /// Inserts the link for one table row; used by the select-all path, which does not check
        /// first because regist has already been tested.
        /// </summary>
        private bool DataAdd_Row_Cust(DataRow _nRow)
        {
            // 거래처코드가 PK
            string sql = "INSERT INTO event_x_customer (nidx, ccode, data_created, data_creator) " +
                                " VALUES ( " + m_iNidx + ", " + _nRow["code"].ToString() + ", " +
                                " NOW(), " + GVar.LoginUser.UserCode + " )";

            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
                MsgBox.ShowInformation("행사별 거래처 지정에 실패하였습니다.", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Links the customer at a grid row after checking the database; on success the grid cell
        /// and the source row are both set to true.
        /// </summary>
        private bool DataAdd_Cust(int _rowIndex)
        {
            // DataExist returns null when the customer is already linked, otherwise a non-null
            // value that lets the insert go ahead.
            string code = DataExist(true, _rowIndex);
            if (code == null) return false;

            string sql = "INSERT INTO event_x_customer (nidx, ccode, data_created, data_creator) " +
                                " VALUES ( " + m_iNidx + ", " + GetRowKeySetTable(_rowIndex) + ", " +
                                " NOW(), " + GVar.LoginUser.UserCode + " )";

            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
                MsgBox.ShowInformation("행사별 거래처 지정에 실패하였습니다.", "");
                return false;
            }

            dataGrid_cust.SetCellValue(_rowIndex, REGIST_FIELD_NAME, true);
            DataRow drRow = GetDataRow_Cust(_rowIndex);
            drRow[REGIST_FIELD_NAME] = true;
            // AcceptChanges stops the flag update from looking like a pending edit of the row.
            drRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Removes one customer's link to the current event by ccode and nidx; a result of zero
        /// affected rows counts as failure.
        /// </summary>
        private bool DataDelete_Row_Cust(DataRow _nRow)
        {
            if (GVar.Db.ExecuteDeleteN("event_x_customer", "ccode", _nRow["code"].ToString(), "nidx", m_iNidx) <= 0)
            {
                MsgBox.ShowInformation("해당 행사별 거래처 지정삭제에 실패하였습니다.", "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlinks the customer at a grid row; the code to delete comes from the existing link row
        /// found in the database.
        /// </summary>
        private bool DataDelete_Cust(int _rowIndex)
        {
            string code = DataExist(false, _rowIndex);
            if (code == null) return false;

            // 거래처코드가 PK
            if (GVar.Db.ExecuteDeleteN("event_x_customer", "ccode", code, "nidx", m_iNidx) <= 0)
            {
                MsgBox.ShowInformation("해당 행사별 거래처 지정삭제에 실패하였습니다.", "");
                return false;
            }

            dataGrid_cust.SetCellValue(_rowIndex, REGIST_FIELD_NAME, false);
            DataRow drRow = GetDataRow_Cust(_rowIndex);
            drRow[REGIST_FIELD_NAME] = false;
            drRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Checks the current link in the database. Adding: null if the link exists, otherwise a
        /// non-null value. Removing: null if no link exists, otherwise the stored ccode.
        /// </summary>
        private string DataExist(bool _isAdd, int _rowIndex)
        {
            string sql = "SELECT ccode FROM event_x_customer " +
                                "WHERE nidx = " + m_iNidx + " AND ccode = " + GetRowKeySetTable(_rowIndex);

            DataTable dtExist = GVar.Db.GetDataTable(sql, true);
            if (_isAdd)
            {
                if (dtExist.Rows.Count >= 1)
                {
                    MsgBox.ShowInformation("해당 거래처는 이미 지정되어있습니다.", "");
                    return null;
                }
                else return "";
            }
            else
            {
                if (dtExist.Rows.Count <= 0)
                {
                    MsgBox.ShowInformation("해당 거래처는 이미 미지정 되었습니다.", "");
                    return null;
                }
            }
            return dtExist.Rows[0]["ccode"].ToString();
        }

        /// <summary>
        /// Finds the source row with the grid row's customer code; returns null unless exactly one
        /// row matches.
        /// </summary>
        private DataRow GetDataRow_Cust(int _rowIndex)
        {
            DataRow drRow = null;
            object o = dataGrid_cust.GetCellValue(_rowIndex, "code");
            string filter = string.Empty;
            filter = " code = " + o.ToString();

            DataRow[] foundRows = m_dtTable_Cust.Select(filter);
            if (foundRows.Length == 1)
                drRow = foundRows[0];

            return drRow;
        }

        /// <summary>
        /// Returns the customer code of a grid row; if the handle does not map to a data row, the
        /// first row's code is used instead.
        /// </summary>
        private string GetRowKeySetTable(int _rowHandle)
        {
            if (_rowHandle < 0) return null;
            DataRowView drvData = dataGrid_cust.GetRow(_rowHandle) as DataRowView;
            if (drvData == null) drvData = dataGrid_cust.GetRow(0) as DataRowView;

            return drvData.Row["code"].ToString();
        }

        /// <summary>
        /// Toggles the link of each selected customer; a single selection is left to the checkbox
        /// path, and the selection is cleared at the end.
        /// </summary>
        private void ChangeMutilRowState()
        {
            if (dataGrid_cust == null) return;
            if (dataGrid_cust.SelectedItems == null) return;
            if (dataGrid_cust.SelectedItems.Count <= 1) return;
            ProgressDialog progWnd = new ProgressDialog();
            progWnd.Show(Owner, "상태변경중...", dataGrid_cust.SelectedItems.Count);

            foreach (DataRowView d in dataGrid_cust.SelectedItems)
            {
                progWnd.Increase();
                // Each row is handled by its own regist value, so a selection with both linked and
                // unlinked customers flips each one the other way.
                bool check = Convert.ToBoolean(d.Row[REGIST_FIELD_NAME]);
                if(check)
                {
                    DataDeleteMutil_Cust(d.Row);
                    // The local flag is written as 0 or 1 to match the integer values the query
                    // produces.
                    d.Row[REGIST_FIELD_NAME] = 0;
                }
                else
                {
                    DataAddMutil_Cust(d.Row);
                    d.Row[REGIST_FIELD_NAME] = 1;
                }
            }
            progWnd.Close();
            dataGrid_cust.SelectedItems.Clear();
        }

        /// <summary>
        /// Unlink for the multi-row path: checks the database first, then deletes by the ccode
        /// found.
        /// </summary>
        private bool DataDeleteMutil_Cust(DataRow _nRow)
        {
            string code = DataExistMutil_Cust(false, _nRow);
            if (code == null) return false;

            // 거래처코드가 PK
            if (GVar.Db.ExecuteDeleteN("event_x_customer", "ccode", code, "nidx", m_iNidx) <= 0)
            {
                MsgBox.ShowInformation("해당 상품소분류 지정삭제에 실패하였습니다.", "");
                return false;
            }
            m_dtTable_Cust.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Link for the multi-row path: inserts only when the database has no link yet.
        /// </summary>
        private bool DataAddMutil_Cust(DataRow _nRow)
        {
            string code = DataExistMutil_Cust(true, _nRow);
            if (code == null) return false;

            string sql = "INSERT INTO event_x_customer (nidx, ccode, data_created, data_creator) " +
                                " VALUES ( " + m_iNidx + ", " + _nRow["code"].ToString() + ", " +
                                " NOW(), " + GVar.LoginUser.UserCode + " )";

            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
                MsgBox.ShowInformation("행사별 거래처 지정에 실패하였습니다.", "");
                return false;
            }
            m_dtTable_Cust.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Same check as DataExist, but the customer code is taken straight from a DataRow instead
        /// of a grid handle.
        /// </summary>
        private string DataExistMutil_Cust(bool _isAdd, DataRow _ExistRow)
        {
            string sql = "SELECT ccode FROM event_x_customer " +
                                "WHERE nidx = " + m_iNidx + " AND ccode = " + _ExistRow["code"].ToString();

            DataTable dtExist = GVar.Db.GetDataTable(sql, true);
            if (_isAdd)
            {
                if (dtExist.Rows.Count >= 1)
                {
                    MsgBox.ShowInformation("해당 거래처는 이미 지정되어있습니다.", "");
                    return null;
                }
                else return "";
            }
            else
            {
                if (dtExist.Rows.Count <= 0)
                {
                    MsgBox.ShowInformation("해당 거래처는 이미 미지정 되었습니다.", "");
                    return null;
                }
            }
            return dtExist.Rows[0]["ccode"].ToString();
        }

        /// <summary>
        /// Appends a blank product row for the focused event, with no price and the login user as
        /// creator and updater.
        /// </summary>
        private DataRow AddNewRow()
        {
            // GetNewRow adds the row to the table, so the row appears in the grid as the trailing
            // entry row.
            DataRow newRow = m_dbObject_Prod.GetNewRow(m_dtTable_Prod);

            newRow["nidx"] = m_iNidx;
            newRow["price"] = DBNull.Value;
            newRow["data_creator"] = GVar.LoginUser.UserCode;
            newRow["data_updater"] = GVar.LoginUser.UserCode;

            return newRow;
        }

        /// <summary>
        /// Runs when the product name cell is committed: opens the product search with the typed
        /// text and fills the row from the first result.
        /// </summary>
        private void GridColumn_Pname_Validate(object sender, GridCellValidationEventArgs e)
        {
            DataRowView drv = (DataRowView)e.Row;   // 코드, 상품명, 규격
            int listIndex = dataGrid_prod.GetListIndexByRowHandle(e.RowHandle);

            // 상품코드 값 설정됨
            bool hasValue = (int)drv["pcode"] > 0;

            string sFilter = (e.Value == null) ? string.Empty : e.Value.ToString();
            ProductFindWindow.Params param = new ProductFindWindow.Params(sFilter);

            // Several products can be picked only on the blank row; the cell-change handler then
            // spreads them over consecutive new rows.
            param.IsAllowMultiSelect = !hasValue;   // 값이 설정되지 않은 상태
            param.IsAllowProdAddNew = false;        // 신규 품목 등록 불가능
            // The event key and office go to the search window with the typed text.
            param.Event_Nidx = (int)drv["nidx"];
            param.Ocode = m_iOcode;

            IFindBox findBox = new ProductTable.DataFind();
            m_prodFindedTable = TableBase.ShowMuitiFindWindow(findBox, param, Window.GetWindow(this));
            if (m_prodFindedTable != null && m_prodFindedTable.Rows.Count > 0)
            {
                // 기존 설정된 값인데 같은 코드를 다시 설정하는 경우, 편집모드를 유지해야 하므로 강제로 셀값 변경 이벤트 실행
                if (hasValue && (int)drv["pcode"] == (int)m_prodFindedTable.Rows[0]["code"])
                {
                    m_bForceCellValueChanged = true;
                }
                // Only the first found product is put into this row; any more are handled in the
                // cell-change handler.
                if (!InputProduct(listIndex, m_prodFindedTable.Rows[0], true))
                {
                    dataGrid_prod.View.HideEditor();
                    if (dataGrid_prod.IsEnterKeyPressed) { dataGrid_prod.StayCurrentCell(e); }
                }
            }
            else
            {
                // With no product picked, the editor closes; after Enter, the cursor stays on the
                // same cell.
                dataGrid_prod.View.HideEditor();
                if (dataGrid_prod.IsEnterKeyPressed) { dataGrid_prod.StayCurrentCell(e); }
            }
        }

        /// <summary>
        /// Copies a found product into the table row at the list index; an existing product row
        /// keeps its price, while a new row gets its price from the event rule.
        /// </summary>
        private bool InputProduct(int _listindex, DataRow _prodFindedRow, bool _isActiveEditor)
        {
            DataRow nRow = m_dtTable_Prod.Rows[_listindex];
            bool exist = (int)nRow["pcode"] > 0;
            // 상품코드
            int pcode = (int)_prodFindedRow["code"];    // 상품코드
            double price;
            if (exist)
            {
                //기존 가격의 변동여부
                price = (double)nRow["price"];
            }
            else
            {
                price = this.CalcEventPrice((int)nRow["nidx"], pcode);
            }
            nRow["pcode"] = pcode;
            nRow["pcode1"] = _prodFindedRow["code1"];
            nRow["pcode2"] = _prodFindedRow["code2"];
            nRow["pce_bcode1"] = _prodFindedRow["pce_bcode1"];

            // 상품명
            if (_isActiveEditor)
            {
                dataGrid_prod.View.ActiveEditor.EditValue = _prodFindedRow["name"];
            }
            else
            {
                nRow["pname"] = _prodFindedRow["name"];
            }

            nRow["pnorm"] = _prodFindedRow["norm"];
            nRow["price"] = price;
            return true;
        }

        /// <summary>
        /// Works out a product's event price from the event's rule and the product's office prices,
        /// then applies the configured unit rounding for the + and % types.
        /// </summary>
        private double CalcEventPrice(int _iNidx, int _iPcode)
        {
            string sql = string.Empty;
            int e_base_price = 0;
            int e_type = 0;
            int decpos = 0;
            int rounding = 0;
            double e_price = 0;
            double p_base_price = 0;
            double result = 0;
            DataTable dt = null;

            sql = "";
            sql += "SELECT a.e_base_price, a.e_type, a.e_price, b.saleprice, b.buyprice, b.baseprice";
            sql += " FROM event_price AS a ";
            sql += " INNER JOIN product_d AS b ON (a.ocode = b.ocode AND b.pcode = " + _iPcode + ")";
            sql += " WHERE";
            sql += " a.nidx = " + _iNidx;

            dt = GVar.Db.GetDataTable(sql, true);
            // If the product has no detail row for the event's office, the join gives no row and
            // the price is 0.
            if (dt == null) return 0;
            if (dt.Rows.Count != 1) return 0;

            e_base_price = int.Parse(dt.Rows[0]["e_base_price"].ToString());
            e_type = int.Parse(dt.Rows[0]["e_type"].ToString());
            e_price = (double)dt.Rows[0]["e_price"];
            // e_base_price picks the base price: 0 buy, 1 sale, 2 base; any other value leaves the
            // base at 0.
            switch (e_base_price)
            {
                case 0: // 매입
                    p_base_price = (double)dt.Rows[0]["buyprice"];
                    break;
                case 1: // 매출
                    p_base_price = (double)dt.Rows[0]["saleprice"];
                    break;
                case 2: // 기준
                    p_base_price = (double)dt.Rows[0]["baseprice"];
                    break;
            }


            // Type 0 uses e_price as is; type 1 adds it to the base (base 2000, e_price 300 gives
            // 2300); type 2 takes that percent of the base (2000 at 15 gives 300), rounded to the
            // price decimals.
            if (e_type == 0) // 단가=
            {
                result = e_price;
            }
            else if (e_type == 1) // 'A합'
            {
                result = p_base_price + e_price;
            }
            else if (e_type == 2) // 'A비율'
            {
                result = Math.Round(p_base_price * (e_price / 100), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
            }

            // 원단위 설정을 로딩함
            decpos = 0;
            rounding = 0;
            int pos;
            // Rounding mode and digit count come from config; a missing or non-numeric value
            // leaves them at 0, which means no rounding.
            if (int.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0"), out pos))
            {
                rounding = pos;
            }
            if (int.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0"), out pos))
            {
                decpos = pos;
            }

            // A합, A비율 값에만 적용
            if ((e_type != 0) && (rounding != 0))
            {
                // The step is 10 to the power |digits| + 1: digits 0 gives step 10, digits 1 gives
                // 100.
                double div = Math.Pow(10, (Math.Abs(decpos) + 1));
                switch (rounding)
                {
                    // With step 10 and result 1234: mode 1 rounds to 1230, mode 2 raises to 1240,
                    // mode 3 lowers to 1230; other modes leave the result unchanged.
                    case 1:
                        result = Math.Round(result / div, MidpointRounding.AwayFromZero) * div;
                        break;
                    case 2:
                        result = Math.Ceiling(result / div) * div;
                        break;
                    case 3:
                        result = Math.Floor(result / div) * div;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Handles Enter in the product name editor when both the stored cell value and the typed
        /// text are empty.
        /// </summary>
        private void dataview_prod_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            if (dataGrid_prod.View.ActiveEditor == null) return;

            string[] sColName = { "pname" };
            if (!sColName.Contains(dataGrid_prod.CurrentColumn.FieldName)) return;

            string 셀숫자string = string.Empty;
            string 입력에딧string = string.Empty;

            if (dataGrid_prod.GetFocusedValue() != null) 셀숫자string = dataGrid_prod.GetFocusedValue().ToString();
            if (dataGrid_prod.View.ActiveEditor != null && dataGrid_prod.View.ActiveEditor.EditValue != null) 입력에딧string = dataGrid_prod.View.ActiveEditor.EditValue.ToString();

            // 각셀에 이전값과 입력값이 공백이라면
            if (셀숫자string == string.Empty && 입력에딧string == string.Empty)
            {
                // The editor passes through a throwaway value and ends empty again, so its value
                // has changed even though the text is still blank.
                dataGrid_prod.View.ActiveEditor.EditValue = 1;
                dataGrid_prod.View.ActiveEditor.EditValue = string.Empty;
            }
        }

        /// <summary>
        /// Saves product rows when a cell changes: a change of the name cell on the blank row
        /// inserts it, together with any extra picked products, and a change on an existing row
        /// updates it.
        /// </summary>
        private void dataview_prod_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // 값이 DBNull인 경우, 컬럼 DataType에 맞는 기본값 설정함
            object objValue = e.Value;
            DataRow newrow = ((DataRowView)e.Row).Row;
            // A cleared cell is replaced by the column type's non-null default, both in the row
            // and in the value compared below.
            if (objValue == DBNull.Value)
            {
                objValue = GVar.Db.GetDbNotNullValue(m_dtTable_Prod.Columns[e.Column.FieldName].DataType);
                newrow[e.Column.FieldName] = objValue;
            }

            // 변경되지 않았다면, 아무일도 하지 않음
            if (e.OldValue == objValue || e.OldValue.Equals(objValue))
            {
                if (!m_bForceCellValueChanged) return;
            }
            m_bForceCellValueChanged = false;

            int listIndex = dataGrid_prod.GetListIndexByRowHandle(e.RowHandle);
            // Rows still in Added state are not yet in the database; only a change of the product
            // name inserts them.
            if (newrow.RowState == DataRowState.Added)
            {
                // 상품명이 입력되면 자동 추가하고
                if (e.Column.FieldName != "pname") return;

                ProgressDialog progWnd = null;
                // The progress dialog is shown only when more than one product was picked.
                if (m_prodFindedTable != null && m_prodFindedTable.Rows.Count > 1)
                {
                    progWnd = new ProgressDialog();
                    progWnd.Show(Owner, "저장중...", m_prodFindedTable.Rows.Count);
                }

                int savedCount = 0;
                int prodFoundIndex = 0;
                // Starts with the edited row, already filled by InputProduct; later passes take
                // the following rows.
                DataRow saveRow = newrow;
                while (true)
                {
                    if (!m_dbObject_Prod.IsValidInput(SaveMode.ADDNEW, saveRow))
                    {
                        if (m_dbObject_Prod.LastInvalidErrMessage != string.Empty)
                        {
                            MessageBox.Show(m_dbObject_Prod.LastInvalidErrMessage);
                        }
                        else
                        {
                            MessageBox.Show("알 수 없는 오류 발생!");
                        }
                        // On invalid input, the changed cell gets its old value back and the loop
                        // stops.
                        saveRow[e.Column.FieldName] = e.OldValue; // 이전값 설정
                        break;
                    }

                    // 새로운 ROW를 추가하고
                    if (!m_dbObject_Prod.InsertRow(saveRow)) break;
                    savedCount++;

                    // 마지막 줄이면 새 줄 추가
                    if (listIndex == m_dtTable_Prod.Rows.Count - 1)
                    {
                        // 새 줄 추가
                        AddNewRow();
                    }

                    prodFoundIndex++;
                    // Ends after the last found product, so three picked products fill this row
                    // and the two after it.
                    if (m_prodFindedTable == null || prodFoundIndex >= m_prodFindedTable.Rows.Count) break;

                    listIndex++;
                    // Moves to the next row, which is the blank row appended above, and fills it
                    // with the next picked product.
                    saveRow = m_dtTable_Prod.Rows[listIndex];
                    if (!InputProduct(listIndex, m_prodFindedTable.Rows[prodFoundIndex], false)) break;

                    if (progWnd != null) { progWnd.Increase(); }
                }

                if (progWnd != null) { progWnd.Close(); }
            }
            else
            {
                // Finish a pending edit so the proposed values become current before saving.
                if (newrow.RowState == DataRowState.Unchanged && newrow.HasVersion(DataRowVersion.Proposed))
                {
                    newrow.EndEdit();
                }

                // 기본 정보 저장
                int command_key = (int)newrow["pcode"];
                // If the update fails, the row goes back to its original values.
                if (!this.UpdateDetail(newrow))
                {
                    newrow.RejectChanges();
                }
            }
        }

        /// <summary>
        /// Validates and saves an existing product row; the original pcode is passed on so the
        /// stored row can be found even if the product was changed.
        /// </summary>
        private bool UpdateDetail(DataRow _dtRow)
        {
            // Read before any change is written, since the Original version holds the key as last
            // loaded or saved.
            int originalCommand = (int)_dtRow["pcode", DataRowVersion.Original];

            _dtRow["data_updater"] = GVar.LoginUser.UserCode;

            if (!m_dbObject_Prod.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                if (m_dbObject_Prod.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject_Prod.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }
                return false;
            }

            if (!m_dbObject_Prod.UpdateRow_New(_dtRow, originalCommand))
            {
                return false;
            }

            return true;
        }

        private bool m_bFirstGridFocus;

        /// <summary>
        /// If the grid has only its blank entry row, open the editor at once so typing can start
        /// right away.
        /// </summary>
        private void dataview_prod_GotFocus(object sender, RoutedEventArgs e)
        {
            // 데이터가 1 줄인 경우, 무조건 Editor를 보여줌
            if (m_dtTable_Prod != null && m_dtTable_Prod.Rows.Count == 1 && dataview_prod.ActiveEditor == null)
            {
                dataview_prod.ShowEditor();
            }
            m_bFirstGridFocus = false;
        }

        /// <summary>
        /// On the first focus or after Enter, a move onto a column other than name or price jumps
        /// on to the next cell.
        /// </summary>
        private void dataGrid_prod_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            if (!IsInitialized) return;
            // 첫진입시 GotFocus 이벤트에서 ShowEditor 하므로, 먼저 포커스 받았는데 포커스가 일반 컬럼에 있는 경우, 탭스톱 컬럼으로 이동
            if ((m_bFirstGridFocus || Keyboard.IsKeyDown(Key.Return) || dataGrid_prod.IsEnterKeyPressed))
            {
                if (!IsTabStopColumn(e.NewColumn.FieldName))
                {
                    dataview_prod.MoveNextCell();
                }
            }
        }

        /// <summary>
        /// Name and price are the only input stops of the product grid.
        /// </summary>
        private bool IsTabStopColumn(string _fieldName)
        {
            return (_fieldName == "pname" || _fieldName == "price");
        }

        private void dataGrid_prod_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            dataGrid_prod.RowChangedSelection(e);
        }

        private void btnDel_Prod_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            int delCount = DeleteDetail(false);
            if (delCount > 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            }
            dataGrid_prod.View.Focus();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Deletes the selected product rows, or all of them, but never the trailing blank row;
        /// returns how many were deleted.
        /// </summary>
        private int DeleteDetail(bool _isAllDelete)
        {
            // 마지막 줄
            if (m_dtTable_Prod.Rows.Count <= 1) return 0;

            bool reSelect = false;
            // 선택삭제
            if (!_isAllDelete)
            {
                // 선택된 줄 없으면
                if (dataGrid_prod.SelectedItems.Count == 0)
                {
                    dataGrid_prod.SelectItem(dataview_prod.FocusedRowHandle);
                    reSelect = true;
                }
            }
            // 전체삭제
            else
            {
                dataGrid_prod.SelectAll();
                reSelect = true;
            }

            // 맨마지막 줄을 선택했으면, 선택해제
            int lastRowHandle = dataGrid_prod.GetRowHandleByListIndex(m_dtTable_Prod.Rows.Count - 1);
            // If the only selected row is the blank entry row, show a message and delete nothing.
            if (dataGrid_prod.SelectedItems.Count == 1 && dataGrid_prod.GetSelectedRowHandles()[0] == lastRowHandle)
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_DEL_LAST_ROW, "");
                if (reSelect)
                {
                    dataGrid_prod.UnselectAll();
                }
                return 0;
            }
            // 마지막 줄은 삭제 안되게
            dataGrid_prod.UnselectItem(lastRowHandle);

            // 선택 삭제인 경우, 메시지
            string strTitle, message;
            if (!_isAllDelete)
            {
                strTitle = "선택삭제";
                message = string.Format("{0}\n\n({1}건 선택됨)", Properties.Resources.MSG_DEL_YN, dataGrid_prod.SelectedItems.Count);
            }
            else
            {
                strTitle = "전체삭제";
                message = string.Format("{0}", Properties.Resources.MSG_DEL_ALL_YN);
            }
            if (MsgBox.ShowYesNo(message, strTitle) == MessageBoxResult.No)
            {
                if (reSelect)
                {
                    dataGrid_prod.UnselectAll();
                }
                return 0;
            }

            // 상품코드기준으로 리스트인덱스 배열
            string[] pcodeArray = new string[dataGrid_prod.SelectedItems.Count];
            // 수정명령 코드 배열
            string[] nidxArray = new string[dataGrid_prod.SelectedItems.Count];
            // 선택된 줄 있으면, 가격정보를 삭제
            int index1 = 0;
            int index2 = 0;
            foreach (DataRowView drv in dataGrid_prod.SelectedItems)
            {
                nidxArray[index2++] = drv["nidx"].ToString();
                pcodeArray[index1++] = drv["pcode"].ToString();
            }
            ProgressDialog progWnd = null;
            if (pcodeArray.Length > 1)
            {
                progWnd = new ProgressDialog();
                progWnd.Show(Owner, "삭제중...", pcodeArray.Length);
            }
            int delCount = 0;
            for (int j = 0; j < pcodeArray.Length; j++)
            {
                // Each row is validated before deleting; the first failure stops the loop, and the
                // count so far is returned.
                if (!this.m_dbObject_Prod.IsValidDelete(nidxArray[j], pcodeArray[j]))
                {
                    if (this.m_dbObject_Prod.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(this.m_dbObject_Prod.LastInvalidErrMessage);
                    }
                    else
                    {
                        MessageBox.Show("알수 없는 오류 발생!");
                    }
                    return delCount;
                }

                if (!this.m_dbObject_Prod.DeleteRow(nidxArray[j], pcodeArray[j])) return delCount;
                delCount++;

                // 테이블에서도 삭제
                GVar.Db.DataRowDelete(m_dtTable_Prod, pcodeArray[j]);
                if (progWnd != null) { progWnd.Increase(); }
            }
            if (progWnd != null) { progWnd.Close(); }

            return delCount;
        }

        private void btnMultiEdit_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            MutilEdit();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sets the price of every selected product row from the event rule and saves each one; a
        /// row that fails to save goes back to its old values.
        /// </summary>
        private bool MutilEdit()
        {
            string strTitle = "행사단가로 일괄수정";

            if (!IsValidSelectedEdit(strTitle)) return false;
            string message = string.Format("선택된 자료를 정말로 {0} 하시겠습니까?\n\n({1}건 선택됨)",
                                            strTitle, dataGrid_prod.SelectedItems.Count);
            if (MsgBox.ShowYesNo(message, strTitle) == MessageBoxResult.No) return false;

            ProgressDialog progWnd = null;
            progWnd = new ProgressDialog();
            progWnd.Show(Owner, "일괄변경중...", dataGrid_prod.SelectedItems.Count);

            foreach (DataRowView drv in dataGrid_prod.SelectedItems)
            {
                DataRow nRow = drv.Row;
                // 일괄수정 부분
                nRow["price"] = this.CalcEventPrice((int)nRow["nidx"], (int)nRow["pcode"]);
                if (!UpdateDetail(nRow)) { nRow.RejectChanges(); }

                if (progWnd != null) { progWnd.Increase(); }
            }
            if (progWnd != null) { progWnd.Close(); }
            return true;
        }

        /// <summary>
        /// Checks that at least one real product row is selected, not only the blank entry row,
        /// then unselects the blank row so batch edits skip it.
        /// </summary>
        private bool IsValidSelectedEdit(string _title)
        {
            if (m_dtTable_Prod.Rows.Count <= 1)
            {
                MsgBox.ShowInformation(_title + " 할 자료를 먼저 선택해주세요.", "");
                return false;
            }
            int lastRowhandle = dataGrid_prod.GetRowHandleByListIndex(m_dtTable_Prod.Rows.Count - 1);
            if (dataGrid_prod.SelectedItems.Count == 0)
            {
                MsgBox.ShowInformation(_title + " 할 자료를 먼저 선택해주세요.", "");
                return false;
            }
            if (dataGrid_prod.SelectedItems.Count == 1 && dataGrid_prod.GetSelectedRowHandles()[0] == lastRowhandle)
            {
                MsgBox.ShowInformation(_title + " 할 자료를 먼저 선택해주세요.", "");
                return false;
            }
            dataGrid_prod.UnselectItem(lastRowhandle);

            return true;
        }
        #endregion

        #region 콤보박스, 텍스트박스, 체크박스, 팝업 이벤트
        /// <summary>
        /// The initial fill removes no item, so only a real change of office reruns the event
        /// query.
        /// </summary>
        private void cmbOfficeCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void txtFind_Event_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RefreshData_Event();
                e.Handled = true;
            }
        }

        private void btnFindSetup_Event_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow_Event.ShowDialog(btnFindSetup_Event, System.Windows.HorizontalAlignment.Center);
        }

        private void cmbHideData_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Saves the state filter index and reloads the customers, since the index decides both the
        /// join type and the unlinked-only filter.
        /// </summary>
        private void cmbState_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            if (cmbState.SelectedValue != null)
                m_cfgForm.SetValue("cmbState", cmbState.SelectedIndex.ToString());
            else
                m_cfgForm.SetValue("cmbState", m_cfgForm.GetValue("cmbState", "0"));
            RefreshData_Cust();
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RefreshData_Cust();
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow_Cust.ShowDialog(btnFindSetup, System.Windows.HorizontalAlignment.Center);
        }

        /// <summary>
        /// Links or unlinks every listed customer after confirmation; on No the checkbox goes back
        /// to its earlier state.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (m_dtTable_Cust == null)
            {
                MsgBox.ShowInformation("조회 후 선택해주십시오,", "");
                return;
            }
            if (m_dtTable_Cust.Rows.Count <= 0)
            {
                MsgBox.ShowInformation("조회 후 선택해주십시오,", "");
                return;
            }


            this.Cursor = Cursors.Wait;
            if (chkSelectAll.IsChecked == true)
            {
                if (MsgBox.ShowYesNo("정말 전체선택 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체선택") == MessageBoxResult.No)
                {
                    chkSelectAll.IsChecked = false;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                // The checkbox caption switches to the opposite action once the links are applied.
                chkSelectAll.Content = "전체해제";
                DataRegistAll(true);
            }
            else
            {
                if (MsgBox.ShowYesNo("정말 전체해제 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체해제") == MessageBoxResult.No)
                {
                    chkSelectAll.IsChecked = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                chkSelectAll.Content = "전체선택";
                DataRegistAll(false);
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clears the current selection so no rectangle selection is left behind, then saves the
        /// setting as a bool string for the next load.
        /// </summary>
        private void chkShowRectangle_Click(object sender, RoutedEventArgs e)
        {
            dataGrid_cust.SelectedItems.Clear();
            if (chkShowRectangle.IsChecked == false)
            {
                dataview_cust.ShowSelectionRectangle = false;
            }
            else
            {
                dataview_cust.ShowSelectionRectangle = true;
            }
            m_cfgForm.SetValue("chkShowRectangle", chkShowRectangle.IsChecked.ToString());
        }

        private void cmbProduct_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // 다른 데이터에서 날릴떄 Items.Count가 0이 된다. 
            // 예를 들어 코드 70 selected된 cmbProduct를 실행한 상태에서
            // 다른 데이터를 select하면 실행되는 과정에서 DataSource 가 의미없어져 
            // Items.Count는 0이된다.
            if (e.RemovedItems.Count == 0 || cmbProduct.Items.Count == 0) return;

            // Saves the chosen category, or keeps the stored one when nothing is selected, then
            // reloads the products.
            if (cmbProduct.SelectedValue != null)
                m_cfgForm.SetValue("cmbProduct", cmbProduct.SelectedValue.ToString());
            else
                m_cfgForm.SetValue("cmbProduct", m_cfgForm.GetValue("cmbProduct", "-1"));
            RefreshData_Prod();
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow window = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            window.Owner = Owner;

            bool? result = window.ShowDialog();
            if (result == true)
            {
                // Setting the combo value raises its SelectionChanged, which saves the category
                // and reloads the products.
                cmbProduct.SelectedValue = window.Code2_Sub_Result;
            }
        }

        private void txtFind_Prod_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RefreshData_Prod();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the product search setup next to its button.
        /// </summary>
        private void btnFindSetup_Prod_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow_Prod.ShowDialog(btnFindSetup_Prod, System.Windows.HorizontalAlignment.Center);
        }

        
        #endregion
    }
}
