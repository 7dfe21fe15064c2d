/*
 * A docked child window that lists storehouses in a grid, filtered by office, hidden flag and a
 * configurable text search, and lets the user add, edit, delete, print and export rows. The
 * constructor creates the table adapter and the per-user form, grid and search settings. Loaded
 * fills the office combo, styles the grid and registers the searchable columns. ContentRendered
 * checks view permission, reads the total row count and runs the first query. Each query rebuilds
 * m_dtTable from SQL assembled as GetSqlSelect, a WHERE clause, then GetSqlGroup; after that,
 * adds, edits and deletes patch single rows and keep m_countAll in step without querying again.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using MjWpfForms.ZipCode;
using System.Data;
using System.Data.SqlClient;
using J3Main.DbObject;
using J3Main.Modules;
using DevExpress.Xpf.LayoutControl;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// StoreHouseManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class StoreHouseManageUC : MdiChildCommon
    {
        #region 멤버

        StoreHousesTable m_dbObject;            // m_dbObject는 창고 리스트의 테이블 어댑터
        System.Data.DataTable m_dtTable;                        // 그리드자료 소스

        /// <summary>
        /// Per-user form settings stored under this class's name; the grid and search settings
        /// below are keyed from its ID.
        /// </summary>
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        private int m_countAll = -1;            // 전체 데이터 개수, -1이면 not ready
        /// <summary>
        /// Search column picker whose choices are turned into SQL by GetSQL when querying.
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;

        #endregion

        #region Consctructor

        public StoreHouseManageUC()
        {
            InitializeComponent();

            this.m_dbObject = new StoreHousesTable(GVar.Db);
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // Must run after m_cfgForm is assigned, because the grid settings key comes from
            // m_cfgForm.GetID(); the next line depends on it the same way.
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
            this.m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(this.m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        #endregion

        #region 이벤트 Handling

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes before any control is filled or
            // styled.
            if (false == LoadedCommon(this.m_cfgForm)) { Close(); return; }
            // The list starts with an "all" item and preselects the logged-in user's office.
            FillComboBoxUtil.Fill(cmbOfficeCategory, OfficesTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);

            // Only admin users get the office combo enabled here; for other users its IsEnabled is
            // left as it is.
            if (GVar.LoginUser.IsAdmin)
            {
                cmbOfficeCategory.IsEnabled = true;
            }
            searchLimitBox.Setting(this.m_cfgForm);
            this.InitSpread();

            // Column names carry alias a because GetSQL output is placed inside the inner query of
            // GetSqlSelect, where storehouses is aliased a.
            m_FindSetupWindow.AddN("a.code", "코드", FindSetupWindow.OperatorType.SSS);
            m_FindSetupWindow.AddA("a.name", "창고명", FindSetupWindow.OperatorType.SSC);
            m_FindSetupWindow.AddA("a.telno", "Tel", FindSetupWindow.OperatorType.SSC, false);
            m_FindSetupWindow.AddA("a.hpno", "HP", FindSetupWindow.OperatorType.SSC, false);
            m_FindSetupWindow.AddA("a.addr_m", "주소일반", FindSetupWindow.OperatorType.SSC, false);
            m_FindSetupWindow.AddA("a.addr_d", "주소번지", FindSetupWindow.OperatorType.SSC, false);
            m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.SSC, false);
            // Recent settings are loaded only after every searchable column has been registered.
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;
        }

        void InitSpread()
        {
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MjBasicWithCheckBox);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Permission is checked without a message, and a failure closes the window silently.
            if (false == GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, _isShowMsg: false)) { Close(); return; }
            // Counted with an empty condition, so this is the whole table's size regardless of the
            // filters used later.
            this.m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "", false);
            this.btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            m_FindSetupWindow.Close();
            this.ClosingCommon(m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// Each shortcut fires only with no modifier pressed; otherwise the case breaks with e
        /// unhandled and the key passes on.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnAdd);
                    e.Handled = true;
                    break;

                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnEdit);
                    e.Handled = true;
                    break;

                case Key.F4:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnDel);
                    e.Handled = true;
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnQuery);
                    e.Handled = true;
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnPrint);
                    e.Handled = true;
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnExcel);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                    ControlsUtil.PerformClick(this.btnClose);
                    e.Handled = true;
                    break;
            }
        }

        void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent dataGridPrintContent = new MjDataGridPrintContent();
            dataGridPrintContent.Header.Title = this.Title;            // 헤더 인쇄에 windows title을 사용함
            dataGridPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
            dataGridPrintContent.IsLandscape = true;
            this.dataGrid1.PrintDialog(dataGridPrintContent);
        }

        void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each condition is appended as " AND ..."; Substring(4) cuts the first " AND". For
        /// example, " AND d.ocode = 3 AND a.hidden = False" becomes " WHERE d.ocode = 3 AND
        /// a.hidden = False".
        /// </summary>
        void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            String sql = this.GetSqlSelect();
            String sqlWhere = String.Empty;
            // A selected value of zero or below adds no office condition.
            if (int.Parse(cmbOfficeCategory.SelectedValue.ToString()) > 0)
            {
                sqlWhere += String.Format(" AND d.ocode = {0}", cmbOfficeCategory.SelectedValue);
            }
            if (cmbHideData.SelectedIndex > 0)
            {
                // Index 0 adds no condition; index 1 gives ToBoolean(0) = False and index 2 gives
                // True.
                sqlWhere += String.Format(" AND a.hidden = {0}", Convert.ToBoolean(cmbHideData.SelectedIndex - 1));
            }
            // Text search applies only when there is text and at least one column is ticked in the
            // search setup.
            if (this.txtFind.Text != String.Empty && this.m_FindSetupWindow.SelCount() > 0)
            {
                sqlWhere += " AND (" + this.m_FindSetupWindow.GetSQL(this.txtFind.Text) + ")";
            }
            if (sqlWhere != String.Empty)
            {
                sql += " WHERE" + sqlWhere.Substring(4);
            }
            // Closes the inner query and groups every column, so a storehouse linked to several
            // offices through office_x_storehouse appears once.
            sql += GetSqlGroup();
            sql += " ORDER BY a.code";
            // The row limit wraps the finished statement, including the ORDER BY.
            if (searchLimitBox.IsChecked)
            {
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }
            // The previous table is disposed before it is replaced.
            if (this.m_dtTable != null) { this.m_dtTable.Dispose(); }
            this.m_dtTable = GVar.Db.GetDataTable(sql, true, false);
            // Keys the table on code, the same value that GetRowKey returns and that row reloads
            // and deletes pass on.
            GVar.Db.CreateTablePrimaryKey(this.m_dtTable, new string[] { "code" });

            this.dataGrid1.ItemsSource = this.m_dtTable;
            this.RefreshDataCount();

            // The "no rows" message appears only for an empty result from a text search, not for
            // an empty office or hidden filter.
            if (m_dtTable.Rows.Count == 0 && this.txtFind.Text != String.Empty)
            {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Returns SQL that ends inside an open subquery, aliased a for storehouses and d for
        /// office links. Callers may append a WHERE against those aliases and must then append
        /// GetSqlGroup. The address is built as addr_m, a space, then addr_d.
        /// </summary>
        String GetSqlSelect()
        {
            String sql = " SELECT a.code, a.name, a.zipcode, a.addr, a.addr_m, a.addr_d, a.telno, " +
                          "  a.faxno, a.hpno, a.hidden, a.remarks, a.data_created, a.data_creator, a.data_updated " +
                          "  FROM " +
                          "    (select a.code, a.name, a.zipcode, CONCAT(a.addr_m,' ', a.addr_d) as addr, a.addr_m, a.addr_d, " +
                          " a.telno, a.faxno, a.hpno, a.hidden, a.remarks, a.data_created, a.data_creator, a.data_updated, a.data_updater, " +
                          " b.name as data_creator_name, c.name as data_updater_name from (((storehouses as a " +
                          " left join employees as b on a.data_creator = b.code) "
                          + " left join employees as c on a.data_updater = c.code) "
                          + " inner join office_x_storehouse as d on d.scode = a.code)";
            return sql;
        }

        /// <summary>
        /// Must come after GetSqlSelect and any WHERE, since its leading ")" closes the subquery
        /// that GetSqlSelect opens.
        /// </summary>
        String GetSqlGroup()
        {
            String sql = " ) as a " +
                         " GROUP BY a.code, a.name, a.zipcode, a.addr, a.addr_m, a.addr_d, a.telno, a.faxno, " +
                         "a.hpno, a.hidden, a.remarks, a.data_created, a.data_creator, a.data_updated";
            return sql;
        }

        void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the focused row; a null key means nothing is focused.
            String keyValue = this.GetRowKey(this.dataGrid1.View.FocusedRowHandle);
            if (keyValue == null) { MessageBox.Show(J3Main.Properties.Resources.MSG_EDIT_SELECT); return; }

            StoreHouseSaveWindow f = new StoreHouseSaveWindow(SaveMode.EDIT);
            f.Owner = Owner;
            f.Code = keyValue;
            // Only a dialog result of true reloads the row; cancel or close leaves the grid as it
            // is.
            if (true != f.ShowDialog()) { return; }

            RefreshSheetRow(keyValue, SaveMode.EDIT);
        }

        /// <summary>
        /// Reloads one storehouse by code using the same SELECT and GROUP as the grid. A code that
        /// is not numeric, or a row that no longer matches, returns without changing anything. For
        /// example, code "17" gives "... WHERE a.code = 17 ) as a GROUP BY ...".
        /// </summary>
        void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            long codeValue;
            if (!long.TryParse(_code, out codeValue)) { return; }
            String sql = String.Format("{0} WHERE a.code = {1}" + this.GetSqlGroup(), this.GetSqlSelect(), codeValue);
            DataRow reloadRow = GVar.Db.GetDataRow(sql);
            if (null == reloadRow) { return; }

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    // ImportRow appends the row, so the new row is the last list index, which is
                    // selected next.
                    this.m_dtTable.ImportRow(reloadRow);
                    this.dataGrid1.SelectedItem = this.dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    // A new row raises the total count by one without querying it again.
                    this.m_countAll++;
                    RefreshDataCount();
                    break;

                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite(reloadRow, this.m_dtTable);
                    break;
            }
        }

        /// <summary>
        /// Saves are reported through SaveWindowHandler as they happen, so several rows can be
        /// added in one session; the dialog result itself triggers nothing.
        /// </summary>
        void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            StoreHouseSaveWindow f = new StoreHouseSaveWindow(SaveMode.ADDNEW);
            f.Owner = Owner;
            f.IsShowContinue = true;
            f.CallerHandler = SaveWindowHandler;
            // When a specific office is chosen, the new storehouse dialog starts with that office.
            if (this.cmbOfficeCategory.SelectedIndex > 0)
            {
                f.m_ocode = int.Parse(this.cmbOfficeCategory.SelectedValue.ToString());
            }
            if (true != f.ShowDialog()) { return; }
        }

        void SaveWindowHandler(String _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, _saveMode);
        }

        void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Without delete permission the button does nothing and shows no message.
            if (false == GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL, _isShowMsg: false)) { return; }
            this.DataDelete(this.dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// Confirms first, deletes in the database next, and only on success removes the local row
        /// and lowers the total. A failure at any step leaves the grid unchanged and returns false.
        /// </summary>
        bool DataDelete(int _rowHandle)
        {
            String keyValue = this.GetRowKey(_rowHandle);
            if (keyValue == null) { MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_SELECT); return false; }

            if (MessageBoxResult.No == MsgBox.ShowYesNo(J3Main.Properties.Resources.MSG_DEL_YN, "창고 삭제", false)) { return false; }
            if (false == m_dbObject.DeleteRow(keyValue)) { return false; }

            FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, this);
            GVar.Db.DataRowDelete(this.m_dtTable, keyValue);
            // Focus goes back to the grid so keyboard work can continue after the confirmation
            // dialog.
            this.dataGrid1.View.Focus();
            this.m_countAll--;
            this.RefreshDataCount();
            return true;
        }

        void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips a selection with nothing removed, such as the first fill, so only real changes
            // run a query.
            if (e.RemovedItems.Count == 0) { return; }
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) { return; }
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// A negative handle, as when no row is focused, yields null; callers treat that as nothing
        /// selected.
        /// </summary>
        String GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0) { return null; }
            DataRowView drv = this.dataGrid1.GetRow(_rowHandle) as DataRowView;
            return drv.Row[this.m_dbObject.KeyField].ToString();
        }

        void RefreshDataCount()
        {
            // Shown as, for example, 12345 → "12,345"; the total shows "-1" until ContentRendered
            // has counted.
            this.txtDataCntAll.Text = this.m_countAll.ToString("#,##0");
            // The second figure is the number of rows currently loaded in the grid.
            this.txtDataCntActive.Text = this.m_dtTable.Rows.Count.ToString("#,##0");
        }

        void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double click opens the edit dialog.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }
            ControlsUtil.PerformClick(this.btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marked handled before editing so the grid does not also process Enter itself.
                e.Handled = true;
                ControlsUtil.PerformClick(this.btnEdit);
            }
        }

        private void btnOfficeStore_Click(object sender, RoutedEventArgs e)
        {
            Window f = new Office_X_storehouseWindow();
            f.Owner = Window.GetWindow(this);
            f.ShowDialog();
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the search box runs the same query as the search button.
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            // Choices made here change which columns the next query searches.
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }
        #endregion
    }

}
