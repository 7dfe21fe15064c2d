/*
 * Manages cashbook account records (section below 2) in an editable grid, with add, edit, delete,
 * search, print and Excel export. After the window renders and the permission check passes, it
 * stores the total account count and runs btnQuery_Click, which rebuilds the SQL from the hide
 * filter and search box and rebinds the grid to a fresh DataTable. Add and edit open
 * CashBookAccountsSaveWindow; each saved code is re-read through RefreshSheetRow and merged into
 * the loaded table instead of reloading it. m_isDataModified records any change and becomes the
 * DialogResult on close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using System.Drawing.Printing;

using MjLib;
using MjWpfForms;
using MjWpfControls;
using DevExpress.Xpf.Grid;

using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// CashBookAccountsManageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CashBookAccountsManageWindow : Window
    {
        //변수
        private CashBookAccountsTable m_dbObject;
        /// <summary>
        /// Table bound to the grid. Each query disposes and replaces it, and RefreshSheetRow and
        /// DataDelete change its rows in place.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private bool m_isDataModified = false;              //창이 닫힐 때 상위 폼에 변경여부를 전달한다.
        /// <summary>
        /// Number of section-below-2 rows in the database, ignoring the hide and search filters. It
        /// stays -1 until ContentRendered sets it, then add and delete adjust it by one.
        /// </summary>
        private int m_countAll = -1;
        /// <summary>
        /// Its settings are stored under the form config ID plus "_FindSetup"; it is closed in
        /// Window_Closing.
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;

        //함수
        public CashBookAccountsManageWindow()
        {
            InitializeComponent();

            m_dbObject = new CashBookAccountsTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is keyed by the form config ID, so the form config must be loaded
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        //이벤트
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes before the grid or search fields
            // are set up.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }

            InitSpread();

            // Registers a.name as the only searchable field, matched from the start of the text,
            // before the last used search settings are restored.
            m_FindSetupWindow.AddA("a.name", "계정명", FindSetupWindow.OperatorType.StartString, true);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EditableProtectRowStatus, MjDataGrid.CustomSummaryType.None, true);

            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            // Creator and updater columns show employee names through combo lists taken from the
            // employees table.
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Closes before any data is read if the user lacks view or use permission.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true) == false) { Close(); return; }

            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, @"`section` < 2", false);
            // Raising Click sends the first load through the same path as the query button.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_FindSetupWindow.Close();

            GMod.WindowClosingCommon(this, m_cfgForm);

            dataGrid1.MjSaveLayout();
            // Tells the owner whether any row was added, edited or deleted while the window was
            // open.
            DialogResult = m_isDataModified;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Each shortcut works only with no modifier keys held, and is marked handled so it
                // goes no further.
                case Key.F2: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnAdd); e.Handled = true; } break;
                case Key.F3: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnEdit); e.Handled = true; } break;
                case Key.F4: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnDel); e.Handled = true; } break;
                case Key.F5: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnQuery); e.Handled = true; } break;
                case Key.F7: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnPrint); e.Handled = true; } break;
                case Key.F8: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnExcel); e.Handled = true; } break;
                case Key.Escape: if (e.KeyboardDevice.Modifiers == ModifierKeys.None) { ControlsUtil.PerformClick(btnClose); e.Handled = true; } break;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            string sql = GetSqlSelect();

            // where절
            string sqlWhere = string.Empty;

            // 구분
            sqlWhere += " AND a.`section` < 2";

            // 숨김
            if (cmbHideData.SelectedIndex > 0)
            {
                // Index 0 means no filter; index 1 gives Convert.ToBoolean(0) = False (visible
                // rows) and index 2 gives True (hidden rows).
                sqlWhere += string.Format(" AND a.hidden = {0}", Convert.ToBoolean(cmbHideData.SelectedIndex - 1));
            }

            // 찾기
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                sqlWhere += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            }

            if (sqlWhere != string.Empty)
            {
                // The section clause makes sqlWhere non-empty; Substring(4) drops the first "
                // AND", so " AND a.`section` < 2" becomes "WHERE a.`section` < 2".
                sql = sql + " WHERE" + sqlWhere.Substring(4);
            }

            // Lists section 1 before section 0, then by code within each section.
            sql += " ORDER BY a.`section` DESC, a.code";

            if (m_dtTable != null) { m_dtTable.Dispose(); }
            m_dtTable = GVar.Db.GetDataTable(sql, true, false);
            AddLocalColumns(m_dtTable);

            // Sets code as the primary key of the loaded table.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "code" });
            dataGrid1.ItemsSource = m_dtTable;
            RefreshDataCount();

            // The no-rows notice appears only for a search; an empty unfiltered list shows
            // nothing.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            if (m_dtTable.Rows.Count > 0) { dataGrid1.View.Focus(); }
        }

        private void AddLocalColumns(DataTable _dtTable)
        {
            // Computed column: section 0 shows as 수입 and any other value as 지출. It is added to
            // every fetched table, so rows merged by RefreshSheetRow have the same columns as
            // m_dtTable.
            _dtTable.Columns.Add("section_name", typeof(String), "IIF(section=0, '수입', '지출')");
        }

        private string GetSqlSelect()
        {
            string sql = @"SELECT a.* FROM cashbook_accounts AS a";

            return sql;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string code = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (code == null) { MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT); return; }

            bool? dlgResult = new CashBookAccountsSaveWindow(SaveMode.EDIT) { Owner = this, Code = code }.ShowDialog();
            // A cancelled or closed dialog (null or false) leaves the grid and the modified flag
            // as they were.
            if (dlgResult == null || dlgResult == false) { return; }

            m_isDataModified = true;
            RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Single quotes in the code are doubled before it is placed in the SQL literal; a null
            // code becomes an empty string.
            string sql = string.Format(@"{0} WHERE a.code = '{1}'", GetSqlSelect(), (_code ?? string.Empty).Replace("'", "''"));

            DataTable dtTempTable = GVar.Db.GetDataTable(sql, true, false);
            // If the row cannot be read back, the grid is left unchanged.
            if (dtTempTable == null || dtTempTable.Rows.Count == 0) { return; }
            AddLocalColumns(dtTempTable);

            DataRow dr = dtTempTable.Rows[0];

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    m_dtTable.ImportRow(dr);
                    // The imported row goes to the end of the table, so the last list index
                    // selects it.
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    m_countAll++;
                    RefreshDataCount();
                    break;

                case SaveMode.EDIT:
                    // In edit mode the re-read row is written over the loaded table, and the
                    // counts stay the same.
                    GVar.Db.DataRowOverwrite(dr, m_dtTable);
                    break;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            CashBookAccountsSaveWindow windowSave = new CashBookAccountsSaveWindow(SaveMode.ADDNEW);
            windowSave.Owner = this;
            // Lets the user save several accounts in one dialog; each earlier save reaches
            // SaveWindowHandler.
            windowSave.IsShowContinue = true;
            windowSave.CallerHandler = new SaveWindowDelegate(SaveWindowHandler);

            bool? dlgResult = windowSave.ShowDialog();
            if (dlgResult == null || dlgResult == false) { return; }

            m_isDataModified = true;
            // The code of the last save, read after the dialog closes.
            string rowKey = windowSave.Code;
            RefreshSheetRow(rowKey, SaveMode.ADDNEW);
        }

        /// <summary>
        /// Assigned as CallerHandler in btnAdd_Click; it forwards each code saved with 계속 입력
        /// to RefreshSheetRow. The last save, which closes the window, is shown by btnAdd_Click.
        /// </summary>
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            m_isDataModified = true;
            RefreshSheetRow(_code, _saveMode);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Needs delete permission on top of the view permission checked when the window
            // rendered.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL, false, true) == false) { return; }

            DataDelete(dataGrid1.View.FocusedRowHandle);
        }

        private bool DataDelete(int _rowHandle)
        {
            string code = GetRowKey(_rowHandle);
            if (code == null) { MessageBox.Show(Properties.Resources.MSG_DEL_SELECT); return false; }

            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "경비 계정 삭제", false) == MessageBoxResult.No) { return false; }
            // If the user says no or the database delete fails, the grid row and counts stay as
            // they are.
            if (m_dbObject.DeleteRow(code, false) == false) { return false; }

            m_isDataModified = true;
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            // Takes the row out of the loaded table in place instead of running the query again.
            GVar.Db.DataRowDelete(m_dtTable, code);
            dataGrid1.View.Focus();
            m_countAll--;
            RefreshDataCount();
            return true;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent _dgPrintContent = new MjDataGridPrintContent();
            _dgPrintContent.Header.Title = Title;
            _dgPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
            dataGrid1.PrintDialog(_dgPrintContent, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection with no removed item, such as the first one, does not start a query.
            if (e.RemovedItems.Count == 0) { return; }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private string GetRowKey(int _rowHandle)
        {
            // A negative handle means no data row is focused, and null makes the callers show
            // their select-a-row message.
            if (_rowHandle < 0) { return null; }

            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return drv.Row[m_dbObject.KeyField].ToString();
        }

        private void RefreshDataCount()
        {
            // The first box shows the database total and the second shows the rows loaded with the
            // current filters.
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click opens the edit dialog.
            if (e.ChangedButton != MouseButton.Left) { return; }

            btnEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the grid opens the focused row for editing and is marked handled so the
                // grid does not act on it.
                e.Handled = true;
                btnEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
    }
}
