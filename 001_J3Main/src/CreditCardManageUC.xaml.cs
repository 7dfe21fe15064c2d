/*
 * Shows the office's credit-card records in a grid and lets the user search, add, edit, delete,
 * print and export them. When the control loads, it restores the saved layout and sets up the
 * searchable columns. Once it is rendered, it checks view permission, counts all table rows, and
 * runs the first query. Every query rebuilds the same select text from GetSqlSelect. After that,
 * adds, edits and deletes patch m_dtTable one row at a time rather than reloading it. m_countAll
 * and the grid's row count are kept in step by hand and shown through RefreshDataCount.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Data;

using MjLib;
using MjWpfForms;

using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main {
    /// <summary>
    /// CreditCardManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class CreditCardManageUC : MdiChildCommon
    {
        /// <summary>
        /// Table object for the card records; this file uses it for the table name, the key column
        /// name, and row deletion.
        /// </summary>
        private CreditCardTable m_dbObject;
        /// <summary>
        /// Result of the last query and the grid's ItemsSource; the single-row add, edit and delete
        /// updates all act on this same instance until the next query replaces it.
        /// </summary>
        private DataTable m_dtTable = null;

        /// <summary>
        /// Total row count of the whole table, with no filters applied. It stays -1 until
        /// ContentRendered counts it, and after that it is adjusted by plus or minus one on each
        /// add or delete instead of being re-counted.
        /// </summary>
        private int m_countAll = -1;

        /// <summary>
        /// Form-level user settings; the grid settings and the find-setup settings are stored under
        /// keys derived from this config's ID.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private FindSetupWindow m_FindSetupWindow;

        public CreditCardManageUC() {
            InitializeComponent();

            m_dbObject = new CreditCardTable(GVar.Db);

            // The grid config and the find-setup config both depend on m_cfgForm's ID, so this
            // line must run before the two below it.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // If the shared load step fails, the control closes and skips all grid and search
            // setup.
            if (!LoadedCommon(m_cfgForm)) {
                Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);

            InitSpread();

            // Registers the searchable columns, each with a column expression and a display label.
            // Only the code column is passed the extra true flag. LoadRecentSetting comes after
            // these calls so it has a column list to apply the saved choices to.
            m_FindSetupWindow.AddN("a.nidx", "코드", FindSetupWindow.OperatorType.EQUAL_ENABLE, true);
            m_FindSetupWindow.AddA("a.name", "카드명", FindSetupWindow.OperatorType.EQUAL_ENABLE);
            m_FindSetupWindow.AddA("a.cardnumber", "카드번호", FindSetupWindow.OperatorType.EQUAL_ENABLE);
            m_FindSetupWindow.AddN("a.fee", "수수료율", FindSetupWindow.OperatorType.EQUAL_ENABLE);
            m_FindSetupWindow.AddN("a.setday", "결제일수", FindSetupWindow.OperatorType.EQUAL_ENABLE);
            m_FindSetupWindow.AddA("a.remarks", "비고");
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = Owner;
        }
        private void InitSpread() {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.EditView);
        }
        private void Window_ContentRendered(object sender, EventArgs e) {
            // The view permission check runs here rather than in Loaded. A failed check closes the
            // control before the row count or the first query runs.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true)) {
                Close();
                return;
            }

            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName);
            // Starts the first load by raising the query button's click, so it follows exactly the
            // same path as a user-triggered search.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e) {
            // The find-setup window is owned separately, so it is closed here along with saving
            // the form state and the grid layout.
            m_FindSetupWindow.Close();
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Each function key or Escape maps to a button click only when no modifier is held; a
            // combination such as Shift+F5 is left unhandled and passes on.
            switch (e.Key) {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnAdd);
                        e.Handled = true;
                    }
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnEdit);
                        e.Handled = true;
                    }
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }
        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            MjWpfControls.MjDataGridPrintContent pContent = new MjWpfControls.MjDataGridPrintContent();
            pContent.Header.Title = this.Title;
            pContent.Header.LeftText = GVar.LoginUser.OfficeName;

            pContent.IsLandscape = true;

            dataGrid1.PrintDialog(pContent, false);
        }
        private void btnExcel_Click(object sender, RoutedEventArgs e) {
            GMod.ExportToExcel(dataGrid1);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            // Each filter adds a leading " AND" clause; the first four characters are stripped
            // before the clauses are attached after WHERE.
            string strWhere = "";
            string strSelect = GetSqlSelect();

            if (this.cmbBizType.SelectedIndex > 0) {
                // The business type combo uses index 0 to mean no filter, so index n filters on
                // biztype n-1; for example, index 2 gives biztype = 1.
                strWhere += string.Format(" AND a.biztype = {0}", (this.cmbBizType.SelectedIndex - 1));
            }
            if (this.cmbHideData.SelectedIndex > 0) {
                // For the hidden combo, index 1 produces "a.hidden = 0". Index 2 takes this branch
                // and formats the boolean true into the text instead of the number 1.
                if (this.cmbHideData.SelectedIndex - 1 == 1)
                    strWhere += string.Format(" AND a.hidden = {0}", true);
                else
                    strWhere += string.Format(" AND a.hidden = {0}", (this.cmbHideData.SelectedIndex - 1));
            }
            // The free-text search is applied only when there is text and at least one search
            // column is selected; the find window builds the condition from the text.
            if (this.txtFind.Text != string.Empty && this.m_FindSetupWindow.SelCount() > 0) {
                strWhere += " AND (" + m_FindSetupWindow.GetSQL(this.txtFind.Text) + ")";
            }
            // The office condition is always appended, so strWhere is never empty here. For
            // example, " AND a.ocode = 5" becomes "WHERE a.ocode = 5" after Substring(4).
            strWhere += string.Format(" AND a.ocode = {0}", GVar.LoginUser.OfficeCode);
            if (strWhere != string.Empty) {
                strSelect += " WHERE" + strWhere.Substring(4);
            }

            strSelect += " ORDER BY a.nidx";

            // When the limit box is checked, the finished statement, including its ORDER BY, is
            // handed to the database helper to be wrapped with a row limit.
            if (searchLimitBox.IsChecked) {
                strSelect = GVar.Db.MakeSqlLimit(strSelect, searchLimitBox.GetIntValue());
            }

            // The previous result table is disposed before it is replaced, because the grid is
            // rebound to the new one just below.
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(strSelect, true);
            // Makes nidx the table's primary key; the add, edit and delete paths later locate rows
            // in this table by that code.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "nidx");

            dataGrid1.ItemsSource = m_dtTable;
            RefreshDataCount();

            // The "no rows" message appears only for a text search that found nothing, not for an
            // empty result from the combo filters alone.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty) {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            if (m_dtTable.Rows.Count > 0) {
                dataGrid1.View.Focus();
            }
        }
        /// <summary>
        /// Builds the select and join part without WHERE or ORDER BY, so both the full query and
        /// the single-row refresh can append their own conditions. biztype 0 is shown as one label
        /// and any other value as the second. The creator and updater names come from left joins,
        /// so a record with no matching employee is still returned.
        /// </summary>
        private string GetSqlSelect() {
            string strSelect = " select ";
            strSelect += " a.nidx,  ";
            strSelect += " IIF(a.biztype = 0, '지불', '입금') as bizname, ";
            strSelect += " a.name, ";
            strSelect += " a.cardnumber, ";
            strSelect += " cstr(val(fee)) & '%' as fee,";
            strSelect += " a.setday, ";
            strSelect += " a.remarks, ";
            strSelect += " a.hidden, ";

            /* data field */
            strSelect += " a.data_created, ";
            strSelect += " a.data_creator, ";
            strSelect += " a.data_updated, ";
            strSelect += " a.data_updater, ";
            strSelect += " c.name as data_creator_name, ";
            strSelect += " d.name as data_updater_name ";

            strSelect += " from  ";
            strSelect += " credit_card a  ";
            strSelect += " left join employees c on a.data_creator = c.code ";
            strSelect += " left join employees d on a.data_updater = d.code ";
            
            return strSelect;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            // The add window is given SaveWindowHandler as a callback. Each saved record is
            // reported back with its code, so the grid is updated per save instead of from the
            // dialog result.
            bool? result = new CreditCardSaveWindow(SaveMode.ADDNEW) { Owner = this.Owner, BizType= BizMode.BOTH, IsShowContinue= true, CallerHandler = this.SaveWindowHandler }.ShowDialog();
        }
        private void SaveWindowHandler(string _code, SaveMode _saveMode) {
            RefreshSheetRow(_code, _saveMode);
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e) {
            // Reads the key of the focused row; a null result means no row is focused.
            string strCode = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (strCode == null) {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }
            bool? result = new CreditCardSaveWindow(SaveMode.EDIT) { Owner = Owner, Code = strCode }.ShowDialog();
            // The row is re-read only when the dialog returns true.
            if (result != null && result == true) {
                RefreshSheetRow(strCode, SaveMode.EDIT);
            }
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode) {
            // Re-runs the shared select narrowed to one nidx, so the new or changed row has the
            // same computed columns as a full query. If no row comes back, nothing changes.
            string strSelect = string.Format("{0} WHERE a.nidx = {1}", GetSqlSelect(), _code);
            DataRow dr = GVar.Db.GetDataRow(strSelect);

            if (dr == null) return;

            switch (_savemode) {
                case SaveMode.ADDNEW:
                    // The imported row goes to the end of m_dtTable, so the last list index is
                    // selected, and the total count rises by one without re-counting.
                    m_dtTable.ImportRow(dr);
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count-1);
                    ++m_countAll;
                    RefreshDataCount();
                    break;
                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite(dr, m_dtTable);
                    break;
            }
        }
        private void btnDel_Click(object sender, RoutedEventArgs e) {
            // The delete permission is checked on every delete request, separately from the view
            // check at startup.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL, false, true)) return;
            DataDelete(dataGrid1.View.FocusedRowHandle);
        }
        private bool DataDelete(int _rowHandle) {
            var code = GetRowKey(_rowHandle);
            if (code == null) {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }
            // Nothing is deleted unless the user answers Yes, and a false result from DeleteRow
            // leaves the grid and counts unchanged.
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "은행계좌정보 삭제", false) == MessageBoxResult.No) {
                return false;
            }
            if (!m_dbObject.DeleteRow(code, false)) {
                return false;
            }
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            // After a successful database delete, the matching row is removed from the in-memory
            // table by its code and the total count is lowered by one.
            GVar.Db.DataRowDelete(m_dtTable, code);
            dataGrid1.View.Focus();

            --m_countAll;
            RefreshDataCount();
            return true;
        }

        private void cmbBizType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // No query runs when nothing was deselected, such as when the combo gets its first
            // selection. Later changes re-run the search.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private string GetRowKey(int _rowHandle) {
            // A negative handle means no data row is focused, so null is returned. Callers treat
            // that as "nothing selected".
            if (_rowHandle < 0)
                return null;
            DataRowView rowData = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return rowData.Row[m_dbObject.KeyField].ToString();
        }
        private void RefreshDataCount() {
            // Both counts are shown with thousands separators; for example, 1234 is shown as
            // "1,234".
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e) {
            // Only a left-button double-click opens the editor, and it does so through the edit
            // button's click.
            if (e.ChangedButton != MouseButton.Left)
                return;
            ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Enter inside the grid is marked handled before it opens the edit window, so the grid
            // does not also process the key.
            if (e.Key == Key.Return) {
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e) {
            // Enter in the search box runs the query right away, using the current find settings.
            if (e.Key == Key.Return) {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e) {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }
    }
}
