/*
 * Lists customers with their opening point balance, taken from the yyyymm = 0 row of
 * customer_begin_balance, and their current points. The list can be filtered by office, by hidden
 * state and by a free-text search whose fields are set up in a FindSetupWindow. Window_Loaded
 * fills the office combo and registers the searchable columns. Window_ContentRendered checks view
 * permission, counts all rows of the point table and runs the first query. btnQuery_Click rebuilds
 * m_dtTable, keyed by code, and binds the grid to it. Add and Edit open save dialogs for the
 * focused row, then re-read only that customer's row and overwrite it in place instead of querying
 * again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.DbObject;
using MjLib;
using DevExpress.Xpf.Grid;
using System.Data;
using MjWpfControls;
using MjWpfForms;
using DevExpress.Xpf.Scheduler;
using J3Main.Modules;
using DevExpress.Xpf.Docking.Base;

namespace J3Main
{
    /// <summary>
    /// 거래처 기초포인트 관리(CustomersBeginPointManageUC.xaml)에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class CustomersBeginPointManageUC : MdiChildCommon
    {
        /// <summary>
        /// Provides the TableName used for the unfiltered total count.
        /// </summary>
        private PointEditTable m_dbObject = null;
        /// <summary>
        /// Result set bound to the grid; each query disposes and replaces it, and RefreshSheetRow
        /// overwrites rows in it by its "code" key.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// Total row count shown beside the filtered count; it stays -1 until ContentRendered
        /// computes it.
        /// </summary>
        private int m_countAll = -1;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Search-field dialog created once here, reused for every search and closed in
        /// Window_Closing.
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;

        public CustomersBeginPointManageUC()
        {
            InitializeComponent();

            m_dbObject = new PointEditTable(GVar.Db);

	        // The grid config and the find-setup config ("_FindSetup" suffix) are both derived
	        // from this form config's ID.
	        m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            
            // 찾기 환경설정
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup")); 
        }

        #region 창 열렸을 때, 닫혔을 때
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
	        if (LoadedCommon(m_cfgForm) == false)
	        {
		        Close();
		        return;
	        }

            // Adds an ALL item on top and preselects the logged-in user's office; only admins get
            // the combo enabled here.
            FillComboBoxUtil.Fill(cmbOfficeCategory, OfficesTable.GetFillComboBoxData(false), 
                FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            if (GVar.LoginUser.IsAdmin == true)
            {
                cmbOfficeCategory.IsEnabled = true;
            }
            

            this.searchLimitBox.Setting(m_cfgForm);
            this.InitSpread();

            // 찾기 필드 추가
            m_FindSetupWindow.AddA("a.code1", "코드", FindSetupWindow.OperatorType.코드, true);
            m_FindSetupWindow.AddA("a.code2", "관리코드", FindSetupWindow.OperatorType.코드, true);
            m_FindSetupWindow.AddA("a.comp_name", "상호", FindSetupWindow.OperatorType.문자, true);
            m_FindSetupWindow.AddA("a.comp_alias", "약칭", FindSetupWindow.OperatorType.문자, true);
            m_FindSetupWindow.AddA("a.ceo_name", "대표자명", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.telno", "전화번호", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.hpno", "핸드폰번호", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.comp_sn", "사업자번호", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.addr_m", "주소", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.addr_d", "번지", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.AddA("a.memo", "메모", FindSetupWindow.OperatorType.문자, false);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;
        }
        #endregion

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this);

            // Both point columns are formatted as numbers with the configured quantity decimal
            // digits.
            this.dataGrid1.SetColumnTypeNumber("begin_pt", GVar.ConfigDB.OptQtyDecNum, true, false, true);
            this.dataGrid1.SetColumnTypeNumber("cur_pt", GVar.ConfigDB.OptQtyDecNum, true, false, true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Permission is checked once the view has rendered; failing closes it before any query
            // runs.
            if(GVar.Auth.CheckAuth(this.GetType().Name, 
                AuthorityType.VIEW_OR_USE, false, true, true) == false)
            {
                this.Close();
                return;
            }

            // Unfiltered count of the point table, displayed as the overall total.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, string.Empty, false);
            // Raising Click reuses the query handler, so the first load runs the same code as the
            // Query button.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // The find dialog is closed before the shared closing logic and the grid layout save.
            m_FindSetupWindow.Close();
	        ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnAdd);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F3:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnEdit);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F5:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnQuery);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F7:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(this.btnPrint);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F8:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(this.btnExcel);
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.Escape:
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(this.btnClose);
                            e.Handled = true;
                        }
                        break;
                    }
            }
        }

        #region 인쇄/엑셀
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent prtContent = new MjDataGridPrintContent();
            prtContent.Header.Title = this.Title;
            prtContent.Header.LeftText = GVar.LoginUser.OfficeName;
            prtContent.IsLandscape = true;

            dataGrid1.PrintDialog(prtContent);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }
        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            string strSQL = string.Empty;
           
			strSQL = GetSqlSelect();

            // 필터 조건
			string strFilter = string.Empty;
            // SelectedValue is parsed as an int; the ALL item (0) adds no office clause.
            if (int.Parse(cmbOfficeCategory.SelectedValue.ToString()) > 0)
            {
                strFilter += string.Format(" AND a.ocode = {0}", cmbOfficeCategory.SelectedValue);
            }
            // Index 0 means no filter. Index 1 adds " AND a.hidden = 0", and index 2 takes the
            // other branch and adds " AND a.hidden = True", since string.Format writes the bool as
            // True.
            if (cmbHideData.SelectedIndex > 0)
            {
                if ((cmbHideData.SelectedIndex - 1) == 1)
                    strFilter += string.Format(" AND a.hidden = {0}", true);
                else
                    strFilter += string.Format(" AND a.hidden = {0}", cmbHideData.SelectedIndex - 1);
            }

            // Free text is applied only when it is non-empty and at least one search field is
            // selected.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                strFilter = strFilter + " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            }

            // Every clause starts with " AND", and Substring(4) drops the first one; e.g. " AND
            // a.ocode = 3 AND a.hidden = 0" becomes " WHERE a.ocode = 3 AND a.hidden = 0".
            if (strFilter != string.Empty)
            {
                strSQL = strSQL + " WHERE" + strFilter.Substring(4);
            }

            strSQL += " ORDER BY a.code1";

            // The row limit is applied last, after ORDER BY, through the database-specific helper.
            if (this.searchLimitBox.IsChecked == true)
            {
                strSQL = GVar.Db.MakeSqlLimit(strSQL, this.searchLimitBox.GetIntValue());
            }

            // The previous result table is disposed before it is replaced.
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(strSQL, true, false);
            // The primary key on code lets DataRowOverwrite find the matching grid row later.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "code" });

            this.dataGrid1.ItemsSource = m_dtTable;
            
            //전체건수/조회건수
            RefreshDataCount();

            //조회 결과 Message1
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

#region SQL, 행 데이터 가져오기

        private string GetSqlSelect()
        {
            string strSQL;

            // The inner join leaves out customers that have no yyyymm = 0 balance row.
            strSQL = " select a.code, a.code1, a.comp_name, a.comp_alias, a.telno, b.begin_pt, a.cur_pt, a.hidden"
                + " from customers as a "
                + "  inner join customer_begin_balance as b on (a.code = b.ccode and b.yyyymm = 0)";

            return strSQL;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // GetRowKey returns null when no row is focused, which triggers the select-a-row
            // message.
            string code = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            // Add opens the single save window in ADDNEW mode; the row is refreshed only when the
            // dialog returns true.
            CustomersBeginPointSaveWindow window = new CustomersBeginPointSaveWindow(SaveMode.ADDNEW);
            window.Owner = this.Owner;
            window.Code = code;

            bool? result = window.ShowDialog();
            if (result != true)
            {
                return;
            }

            this.RefreshSheetRow(code);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string code = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            // Edit ignores the dialog result and refreshes through SaveWindowHandler whenever the
            // window calls it back.
            CustomersBeginPointMutilSaveWindow window = new CustomersBeginPointMutilSaveWindow();
            window.Owner = this.Owner;
            window.Code = code;
            window.CallerHandler = SaveWindowHandler;

            window.ShowDialog();
        }

        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            this.RefreshSheetRow(_code);
        }

        private void RefreshSheetRow(string _code)
        {
            // The select has no WHERE of its own, so one is appended; the code goes in unquoted as
            // numeric text.
            string strSql = string.Format("{0} WHERE a.code = {1}", this.GetSqlSelect(), _code);
            DataRow row = GVar.Db.GetDataRow(strSql);
            // If the row no longer matches, for example because the join finds no balance row, the
            // grid is left unchanged.
            if (row == null)
            {
                return;
            }

            GVar.Db.DataRowOverwrite(row, this.m_dtTable);
        }
        #endregion

        #region dataview 이벤트
        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means an initial selection, such as during combo filling, so
            // no query runs then.
            if (e.RemovedItems.Count == 0) return;
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private string GetRowKey(int _rowHandle)
        {
            // Negative handles mean no data row is focused.
            if (_rowHandle < 0)
            {
                return null;
            }

            DataRowView row = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return row.Row["code"].ToString();
        }

        private void RefreshDataCount()
        {
            // "#,##0" adds thousands separators, e.g. 12345 becomes "12,345".
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = this.m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double click opens Edit.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }

            ControlsUtil.PerformClick(this.btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set so the grid does not also process Enter before Edit opens.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(this.btnEdit);
            }
        }
        #endregion

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box runs the query.
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            // The find-setup dialog is shown anchored to its button, centered horizontally.
            m_FindSetupWindow.ShowDialog(this.btnFindSetup, System.Windows.HorizontalAlignment.Center);
        }
	}
}
