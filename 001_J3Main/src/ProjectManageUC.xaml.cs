/*
 * Shows a two-pane project screen: a customer list on the left and the projects linked to them on
 * the right, each loaded by building SQL text against the shared database object. The customer
 * list must be loaded first, because the project query reads the customer code from the focused
 * customer row, and every refresh path checks that customers exist before reloading projects. Add
 * and edit open a project save dialog whose result is fetched back as one row and merged into the
 * project table. Delete removes the row from both the database and the local table. A running
 * total and the visible row count are kept in two text blocks, and the show-all and show-hidden
 * switches are saved to the per-user form config.
 */
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.UserControls;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace J3Main
{
    // 프로젝트 관리화면
    [DesignTimeVisible(false)]
    public partial class ProjectManageUC : MdiChildCommon
    {        
        /// <summary>
        /// Table helper used here only to delete a project row by its code; its TableName also
        /// feeds the total count.
        /// </summary>
        private ProjectTable m_dbObject;

        /// <summary>
        /// Customer rows (ccode, code1, comp_alias) behind the left grid. It is null until the
        /// first customer load, and project refreshes are skipped while it is null or empty.
        /// </summary>
        private DataTable m_CustomerTable = null;
        /// <summary>
        /// Project rows behind the right grid. The table is replaced on each project query and
        /// changed in place by RefreshSheetRow and by deletes.
        /// </summary>
        private DataTable m_ProjectTable = null;

        /// <summary>
        /// Per-user form settings, loaded in the constructor; they hold the show-all and
        /// show-hidden flags and the search box setup.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Total project count shown in txtDataCntAll. It stays -1 until the content is rendered,
        /// then changes by one on each add, delete or customer change made from this screen.
        /// </summary>
        private int m_countAll = -1;

        /// <summary>
        /// Finder parameters for the project lookup box; their customer code is set whenever a
        /// customer is picked in the customer finder.
        /// </summary>
        private ProjectFindWindow.Params m_parm;
        private CustomersFindWindow.Params m_parm2;

        public ProjectManageUC()
        {
            InitializeComponent();
            m_dbObject = new ProjectTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is keyed by the form config's ID, so the form config must be loaded
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the screen closes at once and none of the grids or
            // search boxes are set up.
            if(LoadedCommon(m_cfgForm) == false){
                this.Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);

            InitSpread();

            // 기본조회 컬럼 설정
            ArrayList searchList = new ArrayList();
            // Each entry pairs a column of the constrt alias g used in GetSqlSelect with its
            // label; only the code entry is passed true.
            searchList.Add(new SearchManageBox.SearchItem("g.code", "코드", true));
            searchList.Add(new SearchManageBox.SearchItem("g.const_name", "현장명", false));
            searchList.Add(new SearchManageBox.SearchItem("g.cust_charge_name", "업체담당", false));
            searchList.Add(new SearchManageBox.SearchItem("g.hpno", "전화번호", false));
            searchList.Add(new SearchManageBox.SearchItem("g.faxno", "팩스번호", false));
            searchList.Add(new SearchManageBox.SearchItem("g.start_date", "개시일자", false));
            searchList.Add(new SearchManageBox.SearchItem("g.complete_date", "완료일자", false));
            searchList.Add(new SearchManageBox.SearchItem("g.remarks", "메모", false));

            searchManageBox_Project.Setting(searchList, 1, m_cfgForm);

            // Saved flags are stored as bool text, and a missing key falls back to "False", so
            // both boxes start unchecked on first use.
            chkShowAllProj.IsChecked = bool.Parse(m_cfgForm.GetValue("프로젝트관리_전체보기", false.ToString()));
            chkHidden.IsChecked = bool.Parse(m_cfgForm.GetValue("프로젝트관리_숨김보기", false.ToString()));

            // Only the customer grid is hidden here; pnlCustInfo is toggled together with it only
            // in chkShowAllProj_Click.
            if (chkShowAllProj.IsChecked == true)
            {// 전체보기
                customerGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                customerGrid.Visibility = Visibility.Visible;
            }
            
            m_parm = new ProjectFindWindow.Params("");
            m_parm.Ocode = GVar.LoginUser.OfficeCode;

            // The customer finder is limited to the login office and to sale mode before it is
            // used.
            m_parm2 = new CustomersFindWindow.Params("");
            m_parm2.BizMode = BizMode.SALE;
            m_parm2.Ocode = GVar.LoginUser.OfficeCode;
            fbCustomersBuy.Parms = m_parm2;
        }

        private void InitSpread()
        {
            dataGridCustomer.SetMjStyle(m_cfgGrid, (Control)this, MjDataGrid.MjDataGridStyle.MasterDetail, MjDataGrid.CustomSummaryType.OnlyCount);
            dataGridProject.SetMjStyle(m_cfgGrid, (Control)this, MjDataGrid.MjDataGridStyle.MasterDetail, MjDataGrid.CustomSummaryType.OnlyCount);

            // Opening balance columns are formatted with the office's configured number of amount
            // decimals.
            dataGridProject.SetColumnTypeNumber("begin_recvbl", GVar.ConfigDB.OptAmtDecNum);
            dataGridProject.SetColumnTypeNumber("begin_arrear", GVar.ConfigDB.OptAmtDecNum);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // View permission is checked only once the content is rendered; without it, the screen
            // closes before any query runs.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE) == false)
            {
                this.Close();
                return;
            }
            
            // The total is one less than the raw row count of the project table, e.g. 51 rows give
            // 50.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName) - 1;

            btnCustRefresh.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)); // 좌측 거래처 조회 버튼과 똑같은 기능이므로 그냥 호출함
            // This runs after the customer refresh, so the project grid is queried again with a
            // focused customer; it does nothing when no customers were found.
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Form settings and both grid layouts are saved when the screen closes.
            ClosingCommon(m_cfgForm);
            dataGridCustomer.MjSaveLayout();
            dataGridProject.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Function keys act only without Ctrl, Alt or Shift, and are marked handled so they go
            // no further; F6 does nothing.
            switch (e.Key)
            {
                case Key.F2:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None) {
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
                case Key.F6:
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    // Escape is left to an open cell editor in either grid, so it cancels the edit
                    // instead of closing the screen.
                    if(dataGridCustomer.View.ActiveEditor != null) {
                        return;
                    }
                    if (dataGridProject.View.ActiveEditor != null)
                    {
                        return;
                    }

                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Only the project grid is printed, in landscape, with the screen title and office
            // name in the header.
            MjDataGridPrintContent printSetting = new MjDataGridPrintContent();
            printSetting.Header.Title = Title;
            printSetting.Header.LeftText = GVar.LoginUser.OfficeName;
            printSetting.IsLandscape = true;

            dataGridProject.PrintDialog(printSetting);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGridProject);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region 조회

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Project queries need a focused customer row to read ccode from, so the query button
            // does nothing when there are no customers.
            if(m_CustomerTable == null || m_CustomerTable.Rows.Count == 0) {
                return;
            }

            Cursor = Cursors.Wait;
            
            Refresh_Sheet_Project();

            Cursor = Cursors.Arrow;
        }

        private void Refresh_Sheet_Customer()
        {
            // The grid is detached and the old rows are cleared before the new table is fetched,
            // so a failed query leaves an empty customer table rather than stale rows.
            dataGridCustomer.ItemsSource = null;
            if (m_CustomerTable != null)
            {
                m_CustomerTable.Clear();
            }
            
            string sql = string.Empty;
            sql = " SELECT code as ccode, code1, comp_alias FROM customers";
            sql += " WHERE ocode = " + GVar.LoginUser.OfficeCode;
            sql += " AND hidden = 0";
            // Only visible customers of the login office with a biztype of 1 or more are listed.
            sql += " AND biztype >= 1";
            // When a customer was picked in the finder, the list is narrowed to that one code;
            // ToSqlNumber turns a non-numeric code into NULL, which matches no row.
            if (fbCustomersBuy.Code != String.Empty)
            {
                sql += " AND code = " + ToSqlNumber(fbCustomersBuy.Code);
            }            
            sql += " ORDER BY code1, code, comp_alias";

            try
            {
                m_CustomerTable = GVar.Db.GetDataTable(sql, true);
            }
            catch (Exception e)
            {
                // On error the previous, already cleared table stays in place, so callers see zero
                // rows, or null before the first load.
                GMod.ExceptionCommon(e);
                return;
            }

            // An empty result leaves the grid unbound; callers check the row count themselves.
            if (m_CustomerTable.Rows.Count == 0)
            {
                return;
            }

            GVar.Db.CreateTablePrimaryKey(m_CustomerTable, new string[] { "ccode" });
            dataGridCustomer.ItemsSource = m_CustomerTable;

            dataGridCustomer.Focus();
        }
        
        private void Refresh_Sheet_Project()
        {
            // ccode is read from the focused customer row by mapping the grid's row handle to the
            // table index, so a sorted grid still picks the right row. This runs in show-all mode
            // too, where the value is then unused.
            int ccode = (int)m_CustomerTable.Rows[dataGridCustomer.GetListIndexByRowHandle(dataGridCustomer.View.FocusedRowHandle)]["ccode"];
            string sql = string.Empty;
            dataGridProject.ItemsSource = null;
            if (m_ProjectTable != null)
            {
                m_ProjectTable.Clear();
            }
            
            sql = GetSqlSelect();
            // 프로젝트의 시작일에 바로 등록되는 기초잔액
            sql += " WHERE f.yyyymm = 0";

            // Hidden projects are excluded unless the show-hidden box is checked.
            if (chkHidden.IsChecked == false)
            {
                sql += " AND g.hidden = 0";
            }

            if (chkShowAllProj.IsChecked == false)
            {// 전체보기가 아닐때 선택한 거래처 프로젝트만 가져온다
                sql += " AND cg.ccode = " + ccode;
            }
            // The office filter applies in both show-all and per-customer mode.
            sql += " AND g.ocode = " + GVar.LoginUser.OfficeCode;
            // The search box supplies its own condition text, wrapped in parentheses so any OR
            // inside it stays within this AND.
            if (searchManageBox_Project.IsEmpty() == false)
            {
                sql += String.Format(" AND ({0})", searchManageBox_Project.GetSQL());
            }
            if (fbEmployees.Code != String.Empty)
            {
                sql += " AND g.charge_code = " + ToSqlNumber(fbEmployees.Code);
            }
            sql += " ORDER BY g.const_name, g.code";

            // The row limit is applied to the finished query, after ORDER BY, so it keeps the
            // first N projects by name, then code.
            if (searchLimitBox.IsChecked == true)
            {
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }

            try
            {
                m_ProjectTable = GVar.Db.GetDataTable(sql, true);
            }
            catch (Exception e)
            {
                GMod.ExceptionCommon(e);
                return;
            }

            // When nothing matches, the grid stays unbound and the counters are not updated.
            if (m_ProjectTable.Rows.Count == 0)
            {
                return;
            }

            GVar.Db.CreateTablePrimaryKey(m_ProjectTable, new string[] { "code" });
            dataGridProject.ItemsSource = m_ProjectTable;

            RefreshDataCount();
        }
        #endregion

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Delete permission is checked first; a failed check returns without any message from
            // this method.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL) == false)
            {
                return;
            }

            // A negative handle means no project row is focused.
            if (dataGridProject.View.FocusedRowHandle < 0)
            {
                MsgBox.ShowInformation("삭제할 대상이 없습니다.", "");
                return;
            }

            DataDelete(dataGridProject.View.FocusedRowHandle);
        }


        bool DataDelete(int _rowHandle)
        {
            string code = GetRowKey(_rowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "사업장 삭제") == MessageBoxResult.No)
            {
                return false;
            }

            // The local row removal and the count change happen only after the database delete
            // succeeds.
            if(m_dbObject.DeleteRow(code) == false)
            {
                return false;
            }

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            GVar.Db.DataRowDelete(m_ProjectTable, code);
            dataGridProject.View.Focus();
            // The total is kept in step without recounting the table, e.g. 50 becomes 49.
            m_countAll--;
            RefreshDataCount();

            return true;
        }
                        
        private void searchManageBox_Query(object sender, System.EventArgs e)
        {
            // The search box query event reuses the query button's click handler.
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            // On a successful find, the project finder is reset and limited to the chosen
            // customer; Int32.Parse expects a numeric code here.
            if (succ)
            {
                fbProject.ClearTextAndCode();
                m_parm.CCode = Int32.Parse(fbCustomersBuy.Code);
                fbProject.Parms = m_parm;
            }

            // The customer list is reloaded whether or not the find succeeded, using whatever code
            // the finder now holds.
            Refresh_Sheet_Customer();
            if (m_CustomerTable != null && m_CustomerTable.Rows.Count > 0)
            {
                Refresh_Sheet_Project();
            }
        }
        
        private void fbEmployees_AfterFind(object sender, bool succ)
        {
            
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Projects are attached to customers, so with none loaded the customer screen opens
            // instead of the save dialog.
            if (m_CustomerTable == null || m_CustomerTable.Rows.Count == 0)
            {
                MsgBox.ShowExclamation("등록된 거래처가 없습니다. 거래처를 등록해주세요.", ApplicationDetails.ProductName);
                MdiChildCommon customer = new CustomersManageUC();
                MainWindow mw = (MainWindow)App.Current.MainWindow;
                mw.MdiChildShow(customer);
                return;
            }

            var f = new ProjectSaveWindow(SaveMode.ADDNEW);
            f.IsShowContinue = true;
            f.Owner = Window.GetWindow(this);
            // 거래처 조회 상태가 보여지는 상태일 때
            if (customerGrid.Visibility == Visibility.Visible)
            {
                // The focused customer is passed in as the default; in show-all mode no customer
                // is passed.
                f.CCode = m_CustomerTable.Rows[dataGridCustomer.GetListIndexByRowHandle(dataGridCustomer.View.FocusedRowHandle)]["ccode"].ToString();
            }
            // The dialog calls back SaveWindowHandler with the saved code and mode, which reloads
            // that row.
            f.CallerHandler = new SaveWindowDelegate(SaveWindowHandler);
            f.ShowDialog();
        }

        void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            // 저장직후 조회된 Sheet에 해당 결과값 출력
            RefreshSheetRow(_code, _saveMode);
        }

        void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Fetches one project with the same column list as the grid query, but without the
            // yyyymm, hidden or office filters.
            string sql = string.Format("{0} WHERE g.code = {1}", GetSqlSelect(), ToSqlNumber(_code));

            DataRow dr = GVar.Db.GetDataRow(sql);
            if (dr == null)
            {
                return;
            }

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    // The new row is appended and selected and the total is raised by one. Then
                    // the whole project sheet is queried again with the current filters.
                    m_ProjectTable.ImportRow(dr);
                    dataGridProject.SelectedItem = dataGridProject.GetRowByListIndex(m_ProjectTable.Rows.Count - 1);

                    m_countAll++;
                    Refresh_Sheet_Project();
                    RefreshDataCount();
                    break;
                case SaveMode.EDIT:
                    // An edit overwrites the matching row in the loaded table with the fresh
                    // values.
                    GVar.Db.DataRowOverwrite(dr, m_ProjectTable);
                    break;
            }
        }

        void RefreshDataCount()
        {
            // Counts use thousands separators, e.g. 12345 shows as 12,345.
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_ProjectTable.Rows.Count.ToString("#,##0");

        }

        string GetSqlSelect()
        {
            string sql = string.Empty;

            // 횡으로 VIEW화면을 합쳐서 사용
            sql = " SELECT g.code as code, g.const_name, e.name as proj_charge_name, g.cust_charge_name, g.hpno, g.faxno, g.start_date, g.complete_date, g.remarks";
            // The inner joins keep only projects that have a customer link, a charge employee and
            // a balance row, so a project missing any of these is not listed.
            sql += ", c.code as ccode_p, c.code1 AS ccode1, c.comp_name, f.begin_arrear, f.begin_recvbl, g.hidden";
            sql += " FROM constrt AS g";
            sql += " INNER JOIN customer_x_constrt as cg ON (g.code = cg.gcode)";
            sql += " INNER JOIN customers AS c ON (c.code = cg.ccode)";
            sql += " INNER JOIN employees AS e ON (g.charge_code = e.code)";
            // Balance rows are matched on both customer and project code; callers add the yyyymm
            // filter.
            sql += " INNER JOIN constrt_begin_balance AS f ON c.code = f.ccode AND g.code = f.gcode"; 

            return sql;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string code = GetRowKey(dataGridProject.View.FocusedRowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT, ApplicationDetails.ProductName);
                return;
            }

            var f = new ProjectSaveWindow(SaveMode.EDIT);
            f.IsShowContinue = false;
            f.Owner = Window.GetWindow(this);
            f.Code = code;
            // The row's current customer is passed in, and after the dialog f.CCode holds the
            // customer chosen there.
            f.CCode = dataGridProject.GetCellValue(dataGridProject.View.FocusedRowHandle, "ccode_p").ToString();
            // Nothing is refreshed when the dialog is cancelled.
            if (f.ShowDialog() != true)
            {
                return;
            }

			// ccode_p 가 다르다면 dataView에서 삭제한다.
			if (dataGridProject.GetCellValue(dataGridProject.View.FocusedRowHandle, "ccode_p").ToString() == f.CCode)
			{
				// Same customer: the row is reloaded in place from the database.
				RefreshSheetRow(code, SaveMode.EDIT);
			}
			else
			{
				// Moved to another customer: the row is dropped from this list and the total falls
				// by one, with no database delete here.
				GVar.Db.DataRowDelete(m_ProjectTable, code);
				dataGridProject.View.Focus();
				m_countAll--;
				RefreshDataCount();
			}
        }

        string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }

            // The code column is the table key set in Refresh_Sheet_Project.
            DataRowView drv = dataGridProject.GetRow(_rowHandle) as DataRowView;
            return drv.Row["code"].ToString();
        }

        // 숫자 코드만 SQL에 넣는다
        string ToSqlNumber(string _value)
        {
            long number;
            // Parses the value as a 64-bit integer, e.g. "0123" becomes 123 and "12a" becomes
            // NULL, so only digits reach the SQL text.
            if (Int64.TryParse(_value, out number) == false)
            {
                return "NULL";
            }

            return number.ToString();
        }

        //select된 행이 변할때 마다 그 정보를 보내줌
        private void dataGridCustomer_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Only routed changes are handled, and only when both the old and new item exist, so
            // the first selection after binding does not reload projects.
            if (e.RoutedEvent == null)
            {
                return;
            }

            if (e.OldItem == null || e.NewItem == null)
            {
                return;
            }

            DataRowView row = (DataRowView)e.NewItem;

            // The info panel shows the newly focused customer before its projects are queried.
            lab_ccode.Content = "거래처코드 : " + row["code1"].ToString();
            lab_comp_name.Content = "거래처명 : " + row["comp_alias"].ToString();
            // 프로젝트 조회 시작
            Refresh_Sheet_Project();

            RefreshDataCount();
        }

        private void searchManageBox_Project_Query(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reloads customers, then projects for the focused customer, or opens the customer screen
        /// when none exist.
        /// </summary>
        private void btnCustRefresh_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            Refresh_Sheet_Customer();
            if (m_CustomerTable == null || m_CustomerTable.Rows.Count == 0)
            {
                MsgBox.ShowExclamation("등록된 거래처가 없습니다. 거래처를 등록해주세요.", ApplicationDetails.ProductName);
                MdiChildCommon customer = new CustomersManageUC();
                MainWindow mw = (MainWindow)App.Current.MainWindow;
                mw.MdiChildShow(customer);
            }
            else
            {
                Refresh_Sheet_Project();
            }
            Cursor = Cursors.Arrow;
        }

        private void chkShowAllProj_Click(object sender, RoutedEventArgs e)
        {
            // Show-all hides both the customer grid and the customer info panel, and the project
            // query then drops the customer filter.
            if (chkShowAllProj.IsChecked == true)
            {
                customerGrid.Visibility = Visibility.Hidden;
                pnlCustInfo.Visibility = Visibility.Hidden;
            }
            else
            {
                customerGrid.Visibility = Visibility.Visible;
                pnlCustInfo.Visibility = Visibility.Visible;
            }
            // The flag is saved before the reload, so it persists even when there are no customers
            // to query.
            m_cfgForm.SetValue("프로젝트관리_전체보기", chkShowAllProj.IsChecked.ToString());
            if (m_CustomerTable != null && m_CustomerTable.Rows.Count > 0)
            {
                Refresh_Sheet_Project();
            }
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left double click opens the edit dialog.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            ControlsUtil.PerformClick(btnEdit);
        }

		private void chkHidden_Click(object sender, RoutedEventArgs e)
		{
			// Saves the show-hidden flag, then reloads projects if customers are loaded.
			m_cfgForm.SetValue("프로젝트관리_숨김보기", chkHidden.IsChecked.ToString());
			if (m_CustomerTable != null && m_CustomerTable.Rows.Count > 0)
			{
				Refresh_Sheet_Project();
			}
		}
	}
}
