/*
 * Shows a read-only grid of employee rows for the signed-in user, and opens the add, edit, delete,
 * print, export, import and related screens from it. Each query joins the employee table to its
 * office, storehouse, authority-group and department tables. It narrows rows by the user's level,
 * the find text, the hidden filter and an optional row limit. Then it decrypts the ssn column
 * before binding. After an add or edit, only the changed row is fetched again and merged into the
 * bound DataTable. Deletes remove the row from both the database and that table. A pair of
 * counters in the footer is kept in step with these changes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;

namespace J3Main
{
    public partial class EmployeesManageUC : MdiChildCommon
    {
        /// <summary>
        /// Handles deleting by key and names the key column that GetRowKey reads from grid rows.
        /// </summary>
        private EmployeesTable m_dbObject;
        /// <summary>
        /// The table bound to dataGrid1; DataSelect replaces it and RefreshSheetRow or DataDelete
        /// change it in place, so it is null until the first query.
        /// </summary>
        private DataTable m_dtTable;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Shown as the footer's total count; it is set once on ContentRendered, then moved by one
        /// on each add or delete rather than read again from the database.
        /// </summary>
        private int m_countAll = -1;

        /// <summary>
        /// The grid config and find-setup config are keyed from the form config's ID, so the form
        /// config has to be loaded first.
        /// </summary>
        public EmployeesManageUC()
        {
            InitializeComponent();

            m_dbObject = new EmployeesTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // Made once and reused for every btnFindSetup click, which is why Closing must close
            // it explicitly.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID()
                + "_FindSetup", BizConfigLocation.UserConfig));
        }

        /// <summary>
        /// If LoadedCommon or the rest of the setup fails, the window closes before any query runs.
        /// </summary>
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls())
            {
                Close();
            }
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Takes the database row count of the employee table minus one, so 50 stored rows show
            // a total of 49.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName) - 1;
            // The first query runs here, after rendering, not on Loaded;
            // cmbHideData_SelectionChanged skips its initial selection for the same reason.
            ControlsUtil.PerformClick(btnQuery);

            // An empty first result, for example a new database, opens the add dialog at once.
            if (dataGrid1.VisibleRowCount == 0)
            {
                ControlsUtil.PerformClick(btnAdd);
            }
        }

        /// <summary>
        /// Saves the form config and grid layout so the next opening restores them, then closes the
        /// reused find popup.
        /// </summary>
        private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
            m_FindSetupWindow.Close();
        }

        /// <summary>
        /// Function keys stand in for the toolbar buttons, but only with no modifier held; with
        /// Ctrl or Shift they fall through unhandled.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnAdd);
                    e.Handled = true;
                    break;

                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnEdit);
                    e.Handled = true;
                    break;

                case Key.F4:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnDel);
                    e.Handled = true;
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;

                // F6 is matched but does nothing and is left unhandled.
                case Key.F6:
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;
            }
        }

        #region Buttons

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var frm = new EmployeesSaveWindow(SaveMode.ADDNEW);
            frm.Owner = Owner;
            // With "continue" enabled, rows saved before the dialog closes reach this grid through
            // SaveWindowHandler, which appends each of them.
            frm.IsShowContinue = true;
            frm.CallerHandler = SaveWindowHandler;

            bool? ret = frm.ShowDialog();
            // A cancelled or closed dialog (false or null) changes nothing in the grid.
            if (ret == null || ret == false)
                return;

            string code = frm.Code;
            RefreshSheetRow(code, SaveMode.ADDNEW);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A negative focused handle, meaning no data row is focused, makes GetRowKey return
            // null and shows the select message.
            string code = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            var frm = new EmployeesSaveWindow(SaveMode.EDIT);
            frm.Owner = Owner;
            frm.Code = code;
            bool? ret = frm.ShowDialog();
            if (ret == null || ret == false)
                return;

            // Only this employee's row is fetched again and overwritten, not the whole query.
            RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // The delete right is checked per form type name, before any row checks in DataDelete.
            var vAuth = GVar.Auth.CheckAuth(GetType().Name,
                AuthorityType.DEL);
            if (!vAuth)
                return;

            DataDelete(dataGrid1.View.FocusedRowHandle);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var mds = new MjDataGridPrintContent();
            mds.Header.Title = Title;
            // The print header's left text carries the signed-in user's office name.
            mds.Header.LeftText = "사업장 : " + GVar.LoginUser.OfficeName;
            mds.IsLandscape = true;
            dataGrid1.PrintDialog(mds);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            var frm = (MainWindow)Application.Current.MainWindow;
            // Import opens as a separate MDI child of the main window rather than as a modal
            // dialog.
            frm.MdiChildShow(new EmployeesImportUC());
        }

        private void btnDepart_Click(object sender, RoutedEventArgs e)
        {
            var frm = new DepartManageWindow();
            frm.Owner = Owner;
            frm.ShowDialog();
        }

        private void btnAuthoritySet_Click(object sender, RoutedEventArgs e)
        {
            MdiChildCommon frm = new AuthoritySetManageUC();
            var frmMain = (MainWindow)Application.Current.MainWindow;
            frmMain.MdiChildShow(frm);
        }
        #endregion

        #region Events
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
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
            // An empty RemovedItems means the combo's initial selection, so no query runs before
            // the form is ready.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// Only left double-clicks open the editor.
        /// </summary>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnEdit);
                e.Handled = true;
            }
        }
        #endregion

        #region Private Methods
        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
                return false;

            // Users who are neither admin nor office admin can only view and edit, because the add
            // and delete buttons are hidden.
            if (!GVar.LoginUser.IsAdmin && !GVar.LoginUser.IsOfficeAdmin)
            {
                btnAdd.Visibility = Visibility.Collapsed;
                btnDel.Visibility = Visibility.Collapsed;
            }

            // FindSetup PopupWIndow
            m_FindSetupWindow.AddN("a.code", "코드",
                FindSetupWindow.OperatorType.EQUAL, true);
            // Registration order sets the order of the find fields; LoadRecentSetting runs after
            // all of them are added.
            m_FindSetupWindow.AddA("a.name", "성명", true);
            m_FindSetupWindow.AddA("a.empl_no", "사원번호");

            m_FindSetupWindow.AddA("a.telno", "전화번호", true);
            m_FindSetupWindow.AddA("a.hpno", "휴대전화", true);
            m_FindSetupWindow.AddA("a.addr_m", "주소");
            m_FindSetupWindow.AddA("a.addr_d", "번지");
            m_FindSetupWindow.AddA("a.remarks", "비고");

            // 입력한 최근 기록을 셋업한다.
            m_FindSetupWindow.LoadRecentSetting();

            m_FindSetupWindow.Owner = Owner;

            searchLimitBox.Setting(m_cfgForm);

            InitSpread();        // Spread Init
            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);
        }

        /// <summary>
        /// The row scope depends on the user. User code 1 sees every code above 0, and other admins
        /// see codes above 1. Everyone else sees only their own office, and never rows in authority
        /// group 1.
        /// </summary>
        private void DataSelect()
        {
            string sql = GetSelectSql();

            if (GVar.LoginUser.UserCode == 1)
            {
                sql += " WHERE a.code > 0 ";
            }
            else if (GVar.LoginUser.IsAdmin)
            {
                sql += " WHERE a.code > 1 ";
            }
            else
            {
                sql += $" WHERE a.code > 0 AND a.auth_group_code <> 1 AND a.ocode = {GVar.LoginUser.OfficeCode} ";
            }

            // Generate Find Query
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                // The find clause is only added when there is text and at least one field is
                // ticked; it is wrapped in parentheses so its ORs stay inside the AND.
                sql += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            }

            if (cmbHideData.SelectedIndex > 0)
            {
                // Index 0 means no filter; index 1 gives Convert.ToBoolean(0), so "a.hidden =
                // False"; index 2 gives "a.hidden = True".
                sql += $" AND a.hidden = {Convert.ToBoolean(cmbHideData.SelectedIndex - 1)}";
            }

            // 정렬옵션
            sql += " ORDER BY a.code ";

            // 자료수량 제한
            if (searchLimitBox.IsChecked)
            {
                // The limit is applied after ORDER BY so the first N codes are kept; the database
                // object builds the dialect-specific form.
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }

            // select
            if (m_dtTable != null)
            {
                // The old table is disposed before it is replaced, because the grid is rebound to
                // the new one just below.
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(sql);

            // Primary Key
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new[] { "code" });

            // 주민번호 역암호화
            for (var i = 0; i < m_dtTable.Rows.Count; i++)
            {
                // The ssn values arrive encrypted and are replaced in the table with plain text,
                // so every later read from the grid sees the decrypted value.
                m_dtTable.Rows[i]["ssn"] = Crypto.DecryptAES128(m_dtTable.Rows[i]["ssn"].ToString(), GVar.CRYPT_KEY);
            }

            // Databinding
            dataGrid1.ItemsSource = m_dtTable;

            // 수량 표시
            RefreshDataCount();

            // The "no rows" float message only appears for an empty search, not for an empty
            // filter alone.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            if (m_dtTable.Rows.Count > 0)
                dataGrid1.View.Focus();
        }

        /// <summary>
        /// Returns the join without a WHERE clause so callers can add either the list filters or a
        /// single-code filter. The INNER JOINs drop employees whose office, storehouse, group or
        /// department is missing.
        /// </summary>
        private string GetSelectSql()
        {
            string sql = string.Empty;
            sql += "SELECT a.*, ";
            sql += " b.comp_name AS oname, ";
            sql += " c.name AS sname, ";
            sql += " d.name AS auth_user_group_name, ";
            sql += " e.name AS dname ";
            sql += " FROM ";
            sql += " employees AS a";
            sql += " INNER JOIN offices b ON b.code = a.ocode ";
            sql += " INNER JOIN storehouses c ON c.code = a.scode ";
            sql += " INNER JOIN authority_user_group d ON d.code = a.auth_group_code ";
            sql += " INNER JOIN depart e ON  e.code = a.deptcode  ";
            return sql;
        }

        /// <summary>
        /// Merges one saved employee into the bound table without querying again. The row is
        /// fetched with the same join, so its columns match the table's.
        /// </summary>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            long codeValue;
            // A code that is not a number stops the refresh and leaves the grid unchanged; this
            // also keeps the value put into the SQL numeric.
            if (!long.TryParse(_code, out codeValue))
            {
                return;
            }
            string sql = string.Format("{0} WHERE a.code = {1}", GetSelectSql(), codeValue);

            DataRow row = GVar.Db.GetDataRow(sql);
            if (row == null)
            {
                return;
            }
            // Decrypted like the rows in DataSelect, so merged rows have the same form.
            row["ssn"] = Crypto.DecryptAES128(row["ssn"].ToString(), GVar.CRYPT_KEY);

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    m_dtTable.ImportRow(row);
                    // ImportRow appends at the end of the table, so the last list index is the new
                    // row; the total grows by one.
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);   // Cursor move to last one
                    ++m_countAll;
                    RefreshDataCount();
                    break;

                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite(row, m_dtTable);
                    break;
            }
        }

        /// <summary>
        /// Shows the running total next to the number of rows currently loaded, with thousands
        /// separators, for example 1,234.
        /// </summary>
        private void RefreshDataCount()
        {
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }



        /// <summary>
        /// Checks run in a set order before the confirmation dialog. A user can't delete their own
        /// account or code 1. Non-root admins can't delete group 1 accounts, and office admins
        /// can't delete group 2. Returns true only once the database delete succeeded and the local
        /// row was removed.
        /// </summary>
        private bool DataDelete(int _rowHandle)
        {
            string code = GetRowKey(_rowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }
            // 지우려는 계정의 rowhandle 및 권한 레벨 가져오기
            int rowhandle = dataGrid1.View.FocusedRowHandle;
            // The target's authority group is read from the focused grid row as text and compared
            // with "1" and "2" below.
            string InformationAuth_GroupCode = dataGrid1.GetCellValue(rowhandle, "auth_group_code").ToString();

            // 1차. 본인 계정 여부 확인

            int LoginUserCode = GVar.LoginUser.UserCode;
            if (LoginUserCode.ToString().Equals(code))
            {
                MessageBox.Show("본인 계정은 삭제할 수 없습니다.\n상위 권한의 관리자에게 문의해주십시오.", ApplicationDetails.ProductName);
                return false;
            }

            // 2. ADMIN 계정에 대한 삭제유무 확인 (code=1 계정을 삭제할 수 없음. Admiin계정은 접속시 DB에 데이터가 nul이 될 수 있음)
            if (code.Equals("1"))
            {
                MessageBox.Show("ADMIN 계정은 삭제할 수 없습니다.", ApplicationDetails.ProductName);
                return false;
            }
            // 3. 총괄 Admin 계정에 대한 삭제유무 확인 (정보 계정은 권한자에 한해 상위 관리자 계정을 삭제할 수 없음)
            if ((GVar.LoginUser.UserCode != 1) && GVar.LoginUser.IsAdmin && InformationAuth_GroupCode.Equals("1"))
            {
                MessageBox.Show("총관리자 계정은 삭제할 수 없습니다.", ApplicationDetails.ProductName);
                return false;
            }
            // 4. 지점관리자 계정에 대한 삭제유무 확인 (정보 계정은 권한자에 한해 상위 관리자 계정을 삭제할 수 없음)
            if ((GVar.LoginUser.UserCode != 1) && GVar.LoginUser.IsOfficeAdmin && InformationAuth_GroupCode.Equals("2") )
            {
                System.Windows.MessageBox.Show("지점관리자 계정은 삭제할 수 없습니다.", ApplicationDetails.ProductName);
                return false;
            }
            // 5. 정상적인 유저로서 계정을 삭제할 경우의 메시지 및 절차.
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "사용자(직원) 삭제") == MessageBoxResult.No)
                return false;

            ProgressDialog progBar = new ProgressDialog();
            progBar.Show(Owner, "처리이력 확인중...", dataGrid1.SelectedItems.Count);

            // A failed database delete closes the progress bar and leaves the grid and counts
            // unchanged.
            if (!m_dbObject.DeleteRow(code))
            {
                progBar.Close();
                return false;
            }

            progBar.Increase();
            System.Threading.Thread.Sleep(1000);
            progBar.Close();

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, Owner);

            // Removes the row from the bound table by its primary key rather than querying again,
            // and then the total drops by one.
            GVar.Db.DataRowDelete(m_dtTable, code);

            dataGrid1.View.Focus();
            --m_countAll;
            RefreshDataCount();
            return true;
        }

        private string GetRowKey(int _rowHandle)
        {
            // Negative handles mean no data row, so callers get null.
            if (_rowHandle < 0)
            {
                return null;
            }
            // The grid rows are DataRowViews over m_dtTable, so the key column is read through the
            // view.
            var row = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return row[m_dbObject.KeyField].ToString();
        }

        /// <summary>
        /// Wired only as the add dialog's callback, so it always appends, whatever save mode it is
        /// given.
        /// </summary>
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, SaveMode.ADDNEW);
        }
        #endregion

       

    }
}
