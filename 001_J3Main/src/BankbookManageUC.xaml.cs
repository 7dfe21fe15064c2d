/*
 * Bank account (bankbook) list screen: it loads bankbook rows for the logged-in office into a
 * read-only grid and opens a separate save window to add or edit a record. Data moves from a SQL
 * query into m_dtTable, which is the grid's source, and adds, edits and deletes then patch that
 * table in place rather than reloading it. m_countAll holds the database-wide row count: it is
 * read once when content is rendered and is then adjusted by one on each add or delete. The first
 * query runs only after the authority check in Window_ContentRendered passes.
 */
using DevExpress.Xpf.Grid;
using J3Main.Modules;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using static System.Windows.Controls.Primitives.ButtonBase;
using static J3Main.GVar;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class BankbookManageUC : MdiChildCommon
    {
        private J3Main.DbObject.BankbookTable m_dbObject;
        /// <summary>
        /// Grid source, replaced on each query. Single-row adds, edits and deletes change this
        /// table directly.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// Per-user window settings keyed by the type name. Their ID also keys the grid settings
        /// and the search-setup settings.
        /// </summary>
        private MjLib.IConfigManager m_cfgForm = null;
        private MjLib.IConfigManager m_cfgGrid = null;
        private FindSetupWindow m_FindSetupWindow = null;
        /// <summary>
        /// Stays -1 until Window_ContentRendered reads the real count, so a count shown earlier
        /// reads "-1".
        /// </summary>
        private int m_countAll = -1;

        public BankbookManageUC()
        {
            InitializeComponent();

            // Insert code required on object creation below this point.
            m_dbObject = new DbObject.BankbookTable(Db);
            // 각종 환경파일 읽기
            m_cfgForm = GMod.GetUserConfig(GetType().Name, (int)MjLib.ConfigIndexType.Window);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", (int)MjLib.ConfigIndexType.Window));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!base.LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // Search fields must be registered before LoadRecentSetting, so that the saved choices
            // can be applied to them.
            this.searchLimitBox.Setting(m_cfgForm);

            this.InitSpread();

            // 검색 SETUP
            m_FindSetupWindow.AddN("a.nidx", "코드", FindSetupWindow.OperatorType.Equal, true);
            m_FindSetupWindow.AddA("b.bankalias", "은행명", FindSetupWindow.OperatorType.Like, false);
            m_FindSetupWindow.AddA("a.acntnumber", "계좌번호", FindSetupWindow.OperatorType.Like, false);
            m_FindSetupWindow.AddA("a.name", "계좌명", FindSetupWindow.OperatorType.Like, false);
            m_FindSetupWindow.AddA("a.accountholder", "예금주명", FindSetupWindow.OperatorType.Like, false);
            m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.Like, false);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.READONLY);
            dataGrid1.SetColumnTypeNumber("begin_amount", 0);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view rights the screen closes before any count or query runs.
            if (!Auth.CheckAuth(GetType().Name, J3Main.DbObject.AuthorityType.VIEW_OR_USE))
            {
                Close();
                return;
            }

            // 총 데이타 개수는 메뉴가 완성된 이후에 읽음
            m_countAll = Db.GetRowCount(m_dbObject.TableName);

            // 자료표시 
            btnQuery.RaiseEvent(new RoutedEventArgs(ClickEvent));
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            m_FindSetupWindow.Close();
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Shortcuts fire only for bare keys. Ctrl+F5, for example, falls through to other
            // handlers.
            if (e.KeyboardDevice.Modifiers != System.Windows.Input.ModifierKeys.None)
                return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2:
                    btnAdd.PerformClick();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.F3:
                    btnEdit.PerformClick();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.F4:
                    btnDel.PerformClick();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.F5:
                    btnQuery.PerformClick();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.F7:
                    btnPrint.PerformClick();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.F8:
                    btnExcel.PerformClick();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Escape:
                    btnClose.PerformClick();
                    e.Handled = true;
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = this.Title;
            content.Header.LeftText = LoginUser.OfficeName;
            content.IsLandscape = true;
            dataGrid1.PrintDialog(content);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            string strSql = GetSqlSelect();

            //// Where 조건 clause 
            string sWhere = string.Empty;
            // Index 0 shows all rows. Index 1 filters hidden = 0 and index 2 filters hidden = 1,
            // because one is subtracted from the index.
            if (cmbHideData.SelectedIndex > 0)
                sWhere += string.Format(" AND a.hidden = {0}", (cmbHideData.SelectedIndex - 1));
            // Search text is ignored when no search column is selected in the setup window.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
                sWhere += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            // The office filter is always added. Every fragment starts with " AND", so
            // Substring(4) strips the first one: " AND a.ocode = 5" becomes "WHERE a.ocode = 5".
            sWhere += string.Format(" AND a.ocode = {0}", LoginUser.OfficeCode);
            if (sWhere != string.Empty)
                strSql += " WHERE" + sWhere.Substring(4);
            //// Sort 조건
            strSql += " ORDER BY a.nidx";
            // The limit wraps the full statement, including ORDER BY, so the rows kept are the
            // lowest codes.
            if (searchLimitBox.IsChecked)
                strSql = Db.MakeSqlLimit(strSql, searchLimitBox.GetIntValue());

            //// 표 그리기
            if (m_dtTable != null)
                m_dtTable.Dispose();
            m_dtTable = Db.GetDataTable(strSql); //// 시간이 많이 소요되므로 방대한 정보를 가져올때는 스크린 락을 겸한다.
            // nidx is made the primary key, so later single-row changes can find rows by code.
            Db.CreateTablePrimaryKey(m_dtTable, "nidx");
            dataGrid1.ItemsSource = m_dtTable;

            RefreshDataCount();

            //// 아무런 자료도 읽어 오지 못할 때 특별 메세지 출력
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
                FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO, this);
            //// Focus 이동
            if (m_dtTable.Rows.Count > 0)
                dataGrid1.View.Focus();
        }

        private string GetSqlSelect()
        {
            // The statement has no WHERE clause, because callers append their own. The inner joins
            // mean that a bankbook appears only if it has a matching bank row and a bankbook_begin
            // row.
            string sSql = " SELECT a.*, b.code, b.bankalias, c.yyyymm, c.begin_amount, d.name AS data_updater_name, e.name AS data_creator_name";
            sSql += " FROM bankbook as a ";
            sSql += " INNER JOIN bank as b ON a.bankcode=b.code ";
            sSql += " INNER JOIN bankbook_begin as c ON a.nidx = c.bankbook_code ";
            sSql += " LEFT JOIN employees as d ON a.data_updater=d.code ";
            sSql += " LEFT JOIN employees as e ON a.data_creator=e.code ";
            return sSql;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // In add mode the grid is updated through CallerHandler, not after ShowDialog returns,
            // so the dialog's result is not used to refresh the grid.
            BankbookSaveWindow win = new BankbookSaveWindow(SaveMode.ADDNEW);
            win.Owner = Owner;
            win.IsShowContinue = true;
            win.CallerHandler = new SaveWindowDelegate(SaveWindowHandler);

            bool? bRetVal = win.ShowDialog();
            if (bRetVal != null)
                if ((bool)bRetVal == false)
                    return;
        }

        /// <summary>
        /// The save window calls this after a save, passing the saved code and mode.
        /// </summary>
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, _saveMode);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A code is needed to open the window in edit mode. Without a focused data row, a
            // message is shown instead.
            string sCode = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (sCode == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            BankbookSaveWindow win = new BankbookSaveWindow(SaveMode.EDIT);
            win.Owner = Owner;
            win.Code = sCode;
            bool? bRetVal = win.ShowDialog();
            // The row is re-read only when the dialog returns true, so a cancel leaves the grid
            // unchanged.
            if (bRetVal == null || (bool)bRetVal == false)
                return;
            RefreshSheetRow(sCode, SaveMode.EDIT);
        }
        // 단, DataRow 가 Table 에 속해 있을 경우(Clone 이 아닐 경우) DataRow.ItemArray 으로 Data 를 Copy 해서는 안 된다.
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // The same SELECT as the full list is reused, so the columns of the fetched row match
            // m_dtTable. If no row comes back, for example because a join now fails, nothing
            // changes.
            string strSql = string.Format("{0} WHERE a.nidx = {1}", GetSqlSelect(), _code);
            DataRow r = Db.GetDataRow(strSql);
            if (r == null)
                return;
            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    // ImportRow appends a copy at the end of the table. The last list index is
                    // then selected, and the total goes up by one.
                    m_dtTable.ImportRow(r);
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    m_countAll++;
                    RefreshDataCount();
                    break;
                case SaveMode.EDIT:
                    // Edit mode overwrites the existing row that has the same key. Any other save
                    // mode is ignored.
                    Db.DataRowOverwrite(r, m_dtTable);
                    break;
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Without delete rights the method returns with no message.
            if (!Auth.CheckAuth(GetType().Name, J3Main.DbObject.AuthorityType.DEL))
                return;
            DataDelete(dataGrid1.View.FocusedRowHandle);
        }
        /// <summary>
        /// 하나의 아이템을 삭제한다.
        /// </summary>
        /// <param name="_rowHandle">삭제할 아이템의 ROW HANDLE</param>
        /// <returns>삭제되었으면 true, 아니면 false</returns>
        private bool DataDelete(int _rowHandle)
        {
            string sCode = GetRowKey(_rowHandle);
            if (sCode == null)
            {
                MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            if (MjLib.MsgBox.ShowYesNo(J3Main.Properties.Resources.MSG_DEL_YN, "은행계좌정보 삭제") == MessageBoxResult.No)
                return false;

            // The database delete runs first. Only when it succeeds is the local row removed and
            // the total lowered, so a failed delete leaves the grid and the counts unchanged.
            if (m_dbObject.DeleteRow(sCode, false) == false)
                return false;

            FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, this);
            Db.DataRowDelete(m_dtTable, sCode);
            dataGrid1.View.Focus();
            m_countAll--;
            RefreshDataCount();
            return true;
        }

        private void txtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the search box runs the same query as F5.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnQuery.PerformClick();
                e.Handled = true;
            }
        }


        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection made while the form loads has no removed items. Skipping it
            // avoids running a query before ContentRendered.
            if (e.RemovedItems.Count == 0) //// 초기 Form load 시
                return;
            // RaiseEvent is used here, as in ContentRendered, to run the query handler directly.
            btnQuery.RaiseEvent(new RoutedEventArgs(ClickEvent));
        }

        
        private string GetRowKey(int _rowHandle) // 선택된 ROW 의 KEY(CODE) 를 얻어온다.
        {
            // A negative handle means that no data row is focused, and callers treat the null
            // result as "nothing selected".
            if (_rowHandle < 0)
                return null;
            DataRowView dataRowView = dataGrid1.GetRow(_rowHandle) as DataRowView;
            // The key column name comes from the table object, and the value is returned as a
            // string to build the WHERE clause in RefreshSheetRow.
            return dataRowView.Row[m_dbObject.KeyField].ToString();
        }

        private void RefreshDataCount()
        {
            // The format adds thousands separators, so 12345 is shown as "12,345".
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click opens the edit window.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;
            btnEdit.PerformClick();
        }

        private void dataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // The key is marked handled first, so the grid does not also process Enter itself.
                // The edit window then opens for the focused row.
                e.Handled = true;
                btnEdit.PerformClick();
            }
        }
    }



}
