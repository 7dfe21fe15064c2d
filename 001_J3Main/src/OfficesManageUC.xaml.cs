/*
 * Lists office records from the offices table joined to office_category, with filters, keyword
 * search, add/edit/delete, print and Excel export. The constructor builds the configs and the
 * find-setup window, and Window_Loaded fills the controls from them. Window_ContentRendered checks
 * authority, counts all rows and fires the first query. btnQuery_Click rebuilds m_dtTable each
 * time, while add, edit and delete patch it one row at a time and adjust m_countAll, so both
 * counters stay current without a requery. Function keys, Enter and double-click are routed to the
 * toolbar buttons.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib.DB;
using MjLib;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using MjWpfForms;
using MjWpfControls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using Newtonsoft.Json;
using MjWpfForms.ZipCode;

namespace J3Main
{
    /// <summary>
    /// OfficesManageUC.xaml에 대한 상호 작용 논리
    /// ID:1110A-사업장관리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class OfficesManageUC : MdiChildCommon
    {
        /// <summary>
        /// Source of TableName, KeyField and DeleteRow for this screen.
        /// </summary>
        private OfficesTable m_dbObject;
        /// <summary>
        /// Grid data source; null until the first query, replaced by each query and patched in
        /// place by RefreshSheetRow and DataDelete.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// m_cfgForm holds per-user form settings keyed by the type name; m_cfgGrid holds the grid
        /// layout keyed by that form config's ID.
        /// </summary>
        private IConfigManager m_cfgForm, m_cfgGrid;
        /// <summary>
        /// Built once here, reused for every query, and closed in Window_Closing.
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Total row count of the table with no filter; -1 until Window_ContentRendered sets it,
        /// then kept in step by adds and deletes rather than recounted.
        /// </summary>
        private int m_countAll = -1;

        public OfficesManageUC()
        {
            InitializeComponent();

            m_dbObject = new OfficesTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // m_cfgForm must be created first because the grid config and the find-setup config
            // both derive their keys from its ID, the latter as ID + "_FindSetup".
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the form closes before any control is filled.
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // The state is stored as the string "True" or "False"; a missing key leaves the
            // expander collapsed.
            expander1.IsExpanded = m_cfgForm.GetValue("expander1.IsExpanded", "False") == "True";

            // btnQuery_Click treats index 0 of this combo as no category filter, matching the ALL
            // top item added here.
            FillComboBoxUtil.Fill(cmbOfficeCategory, OfficeCategoryTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL);
            searchLimitBox.Setting(m_cfgForm);

            InitSpread();

            // Each entry maps a column of alias a to a label and a match operator that GetSQL
            // applies to txtFind; all columns must be registered before LoadRecentSetting restores
            // the last selection.
            m_FindSetupWindow.AddN("a.code", "코드", FindSetupWindow.OperatorType.IN_LIST, false);
            m_FindSetupWindow.AddA("a.comp_name", "상호명", FindSetupWindow.OperatorType.LIKE, true);
            m_FindSetupWindow.AddA("a.comp_sn", "사업자번호", FindSetupWindow.OperatorType.IN_LIST, false);
            m_FindSetupWindow.AddA("a.ceo_name", "대표자명", FindSetupWindow.OperatorType.LIKE, true);
            m_FindSetupWindow.AddA("a.telno1", "전화번호1", FindSetupWindow.OperatorType.INCLUDE, false);
            m_FindSetupWindow.AddA("a.telno2", "전화번호2", FindSetupWindow.OperatorType.INCLUDE, false);
            m_FindSetupWindow.AddA("a.hpno", "핸드폰번호", FindSetupWindow.OperatorType.INCLUDE, false);
            m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.LIKE, false);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = Owner;

            // findBox1 is set up to allow picking several offices, starting from an empty
            // argument.
            OfficesFindWindow.Params param = new OfficesFindWindow.Params("");
            param.IsAllowMultiSelect = true;
            findBox1.Parms = param;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this
                , MjDataGrid.MjDataGridStyle.INDICATOR_USE
                , MjDataGrid.CustomSummaryType.COUNT_RECORD);

            // The creator and updater columns get the same employee list, fetched once for each
            // column.
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
        }

        /// <summary>
        /// WPF DockPanel 에서 Loaded, Loaded 가 다음엔 ContentRendered 순으로 호출됨
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Authority is checked here rather than in Loaded; on failure the form closes before
            // any data is queried.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            //화면 Load 전체 건수
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "", false);

            // Raising Click runs btnQuery_Click for the initial load, exactly as a user click
            // would.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // The find-setup window is owned by this form and must be closed with it.
            m_FindSetupWindow.Close();

            // The expander state is written back only when it differs from the stored value.
            if (expander1.IsExpanded.ToString() != m_cfgForm.GetValue("expander1.IsExpanded", "False"))
                m_cfgForm.SetValue("expander1.IsExpanded", expander1.IsExpanded.ToString());
            ClosingCommon(m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Without modifiers F2 adds, F3 edits, F4 deletes, F5 queries, F7 prints, F8 exports
            // and Escape closes; a handled key goes no further, and F6 is left unhandled.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnAdd);
                    e.Handled = true;
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnEdit);
                    e.Handled = true;
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnDel);
                    e.Handled = true;
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.F6:
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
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

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            //쿼리에 조회조건 추가
            string strSql = GetSqlSelect();

            // Each condition is appended with a leading " AND", so the first one can be trimmed
            // below.
            string strWhere = string.Empty;

            if (cmbOfficeCategory.SelectedIndex > 0) strWhere += string.Format(" AND a.office_cate_code = {0}", cmbOfficeCategory.SelectedValue);

            // Index 1 gives Convert.ToBoolean(0), so "a.hidden = False"; index 2 gives "a.hidden =
            // True"; index 0 adds no filter.
            if (cmbHideData.SelectedIndex > 0)
                strWhere += string.Format(" AND a.hidden = {0}", Convert.ToBoolean(cmbHideData.SelectedIndex - 1));

            // Keyword search applies only when text is entered and at least one column is selected
            // in the find setup.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0) strWhere += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";

            // Substring(4) drops the first " AND": " AND a.office_cate_code = 3" becomes "
            // a.office_cate_code = 3", giving " WHERE a.office_cate_code = 3".
            if (strWhere != string.Empty)
                strSql += " WHERE" + strWhere.Substring(4);

            strSql += " ORDER BY a.code";

            // The row limit wraps the finished statement, after ORDER BY has been added.
            if (searchLimitBox.IsChecked) strSql = GVar.Db.MakeSqlLimit(strSql, searchLimitBox.GetIntValue());

            // The old table is disposed before the new one replaces it as the grid source.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(strSql, true, false);
            // The new table is keyed on code, the column that RefreshSheetRow and DataDelete work
            // with.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "code" });
            dataGrid1.ItemsSource = m_dtTable;

            RefreshDataCount();

            // The no-rows message appears only for an empty keyword search; an empty result from
            // the combo filters alone is shown silently.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

            if (m_dtTable.Rows.Count > 0) dataGrid1.View.Focus();

            this.Cursor = Cursors.Arrow;
        }
        private string GetSqlSelect()
        {
            // Because of the inner join, an office whose category code has no match in
            // office_category is not listed; the same select feeds RefreshSheetRow, so refreshed
            // rows carry office_cate_name too.
            string strSql = "SELECT a.*, b.name AS office_cate_name FROM offices AS a INNER JOIN office_category b ON b.code = a.office_cate_code";
            return strSql;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A negative focused row handle yields null, meaning no row is selected.
            string strKey = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (strKey == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            OfficesSaveWindow dlgForm = new OfficesSaveWindow(SaveMode.EDIT);
            dlgForm.Owner = Owner;
            dlgForm.Code = strKey;
            bool? b = dlgForm.ShowDialog();

            // Only a true dialog result reloads the edited row; cancel leaves the grid as it was.
            if (b.HasValue && b.Value) RefreshSheetRow(strKey, SaveMode.EDIT);
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // The code is placed into the WHERE clause as given, without quotes.
            string Sql = string.Format("{0} WHERE a.code = {1}", GetSqlSelect(), _code);

            DataRow drRow = GVar.Db.GetDataRow(Sql);
            // If the row cannot be read back, the grid and counters stay unchanged.
            if (drRow == null) return;

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    // A new row is imported at the end of the table, selected by its last list
                    // index, and counted in the total.
                    m_dtTable.ImportRow(drRow);
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    m_countAll++;
                    RefreshDataCount();
                    break;
                case SaveMode.EDIT:
                    // An edited row overwrites the matching row in m_dtTable instead of adding
                    // one.
                    GVar.Db.DataRowOverwrite(drRow, m_dtTable);
                    break;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            OfficesSaveWindow dlgForm = new OfficesSaveWindow(SaveMode.ADDNEW);
            dlgForm.Owner = Owner;
            dlgForm.IsShowContinue = true;
            // Added rows reach the grid through this handler, which the dialog calls with a code
            // and save mode; the ShowDialog result is not used.
            dlgForm.CallerHandler = SaveWindowHandler;
            dlgForm.ShowDialog();
        }
       
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, _saveMode);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // DataDelete's result is ignored; the grid and counters are updated inside it.
            DataDelete(dataGrid1.View.FocusedRowHandle);

            //삭제후 새로고침 효과!!!
            //RowDataDeleted 를 그냥 BindingView가 처리해 줌으로 Refresh 필요가 없어짐

            this.Cursor = Cursors.Arrow;
        }

        private bool DataDelete(int _rowHandle)
        {
            // Only an admin login may delete; everyone else gets a warning and nothing is removed.
            if (GVar.LoginUser.IsAdmin == false)
            {
                MsgBox.ShowExclamation("[총 관리자(ADMIN)]만 사업장 삭제가 가능합니다.");
                return false;
            }


            string strKey = GetRowKey(_rowHandle);
            if (strKey == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            // The order is selection, confirmation, database delete, then local removal, so a
            // declined or failed delete leaves the grid untouched.
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "사업장 삭제") == MessageBoxResult.No)
                return false;

            if (m_dbObject.DeleteRow(strKey, false) == false)
                return false;

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            // The row is removed from m_dtTable by key only after the database delete succeeded.
            GVar.Db.DataRowDelete(m_dtTable, strKey);

            //삭제 후 SHEET Row가 세개였다가 두개 되면 행 포커스가 순간적으로 안 보여서 이렇게 다시 잡아줌
            dataGrid1.View.Focus();

            // The total is reduced locally rather than recounted from the database.
            m_countAll--;
            RefreshDataCount();

            return true;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = Title;
            // The printout is landscape, titled with the form title, and shows the logged-in
            // user's office name on the left.
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            content.IsLandscape = true;

            dataGrid1.PrintDialog(content);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
        
        private void btnCategory_Click(object sender, RoutedEventArgs e)
        {
            OfficeCategoryManageWindow form = new OfficeCategoryManageWindow();
            form.Owner = Owner;
            bool? b = form.ShowDialog();
            // The category combo is refilled only when the category dialog returns true.
            if (b.HasValue && b.Value)
                FillComboBoxUtil.Fill(cmbOfficeCategory, OfficeCategoryTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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
            // No items are removed on the first selection, such as the one made when the combo is
            // filled, so only a real change requeries.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private string GetRowKey(int _rowHandle)
        {
            // Negative handles mean no data row, so null is returned and callers show their
            // select-a-row message.
            if (_rowHandle < 0) return null;

            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            // The key column comes from the table object, read from the row behind the grid handle
            // and returned as text.
            return drv.Row[m_dbObject.KeyField].ToString();
        }

        private void RefreshDataCount()
        {
            // Counts use thousands separators, so 1234 shows as "1,234".
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click opens the edit dialog.
            if (e.ChangedButton != MouseButton.Left) return;
            ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter is marked handled before the edit dialog opens, so the grid does not
                // process it as well.
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }
        
        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            //부모 윈도우도 넘김, Height, Width 및 MultiSelect 설정값도 넘김
            FindWindowParamsBase param = new OfficesFindWindow.Params("");
            param.IsAllowAddNew = true;
            param.IsAllowMultiSelect = true;

            //이렇게 한줄로 표현한 것은 성능보다는 간단히 하기 위해서임, 필요하면 소스로 풀어 쓰세요
            IFindBox iFindBox = new OfficesTable.DataFind();

            //MultiSelect 인 경우는 반환 타입 DataTable (인데 데이터 행만 있고 Column 은 없다)
            //MultiSelect 인 경우 또다른 부칙 : 검색윈도우에서 있던 View 자료가 이리로 넘어오면 ColumnName 이 메타데이터* (테이블명.컬럼명으로 뿌려짐)로 표현됨 
            DataTable dtResult = TableBase.ShowMuitiFindWindow(iFindBox, param, Window.GetWindow(this));

            // A null or empty result is reported as a failed search.
            if (dtResult == null || dtResult.Rows.Count == 0)
            {
                MessageBox.Show("검색실패!");
                return;
            }
            
            string _str = "검색결과:\n";
            // Each selected row adds one line with its code and comp_name.
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                _str += string.Format("{0}, {1}\n", dtResult.Rows[i]["code"], dtResult.Rows[i]["comp_name"]);
            }

            MessageBox.Show(_str);
        }

        /// <summary>
        ///  엑셀로 내보내기
        /// </summary>
        /// <param name="_isXlsxType">true : xlsx(엑셀 2007) 파일, false : xls(엑셀 2003) 파일</param>
        /// <returns></returns>
        private bool ExportToExcel(MjDataGrid _dataGrid, bool _isXlsxType = false)
        {
            bool bRet = false;

            // Export is refused when the grid shows no rows.
            if (_dataGrid.VisibleRowCount == 0)
            {
                MessageBox.Show("엑셀로 보낼 데이터가 없습니다.\r\n" +
                    "자료 조회 후 엑셀로 보내세요.", "엑셀 내보내기");
                return false;
            }

            if (MessageBox.Show("엑셀로 자료를 내보내기 하시겠습니까?", "엑셀 내보내기",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
            {
                return false;
            }
            
            // Files go into an ExpExcel folder under the application base directory, created when
            // missing.
            string strRoot = System.AppDomain.CurrentDomain.BaseDirectory + "ExpExcel";
            if (System.IO.Directory.Exists(strRoot) == false)
                System.IO.Directory.CreateDirectory(strRoot);
            
            // The file name is "Exp" plus the current time as yyMMdd_HHmmss, with .xlsx or .xls
            // chosen by _isXlsxType.
            string strExpFilePath = strRoot + @"\Exp" + DateTime.Now.ToString("yyMMdd_HHmmss");
            if (_isXlsxType)
                strExpFilePath += ".xlsx";
            else
                strExpFilePath += ".xls";

            // Only a TableView can export; any other view type ends with an error message.
            DevExpress.Xpf.Grid.TableView tv = _dataGrid.View as DevExpress.Xpf.Grid.TableView;
            if (tv == null)
            {
                MessageBox.Show("Error: TableView 타입이 아닙니다.");
                return false;
            }
            // Grid lines are switched off on the view before export and are not switched back on
            // afterwards.
            tv.ShowHorizontalLines = false;
            tv.ShowVerticalLines = false;
            

            if (_isXlsxType)
            {
                DevExpress.XtraPrinting.XlsxExportOptions excelOptions = new DevExpress.XtraPrinting.XlsxExportOptions();
                excelOptions.ShowGridLines = false;

                // An export exception goes to GMod.ExceptionCommon and leaves bRet false, which
                // shows the failure message below.
                try
                {
                    tv.ExportToXlsx(strExpFilePath, excelOptions);
                    bRet = true;
                }
                catch (Exception ex)
                {
                    GMod.ExceptionCommon(ex);
                }
            }
            else
            {
                DevExpress.XtraPrinting.XlsExportOptions excelOptions = new DevExpress.XtraPrinting.XlsExportOptions();
                excelOptions.ShowGridLines = false;

                try
                {
                    tv.ExportToXls(strExpFilePath, excelOptions);
                    bRet = true;
                }
                catch (Exception ex)
                {
                    GMod.ExceptionCommon(ex);
                }
            }

            if (bRet == false)
            {
                MessageBox.Show("엑셀 내보내기를 실패했습니다.", "엑셀 내보내기");
                return false;
            }

            // A failure to launch Excel is reported, but the method still returns true because the
            // file was written.
            try
            {
                System.Diagnostics.Process.Start("excel.exe", "\"" + strExpFilePath + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show("엑셀이 내컴퓨터에 설치되어 있는지 확인바랍니다.\r\n" + ex.Message, "ExportToExcel Error!");
            }

            return bRet;
        }

        private void btnSpecCCo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the link window modally; its result is not used.
            OfficesCustLinkWindow form = new OfficesCustLinkWindow();
            form.Owner = Owner;

            form.ShowDialog();
        }
        
    }
}
