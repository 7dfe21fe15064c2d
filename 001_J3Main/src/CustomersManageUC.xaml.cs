/*
 * Customer list tab for the logged-in office. It builds a parameterized query from the
 * hidden-state combo, the find text and the chosen search columns, and binds the result to a
 * multi-select grid. m_countAll holds the office's total customer count; it is read once after the
 * permission check and then moved by one on each add or delete. The second counter shows the rows
 * currently loaded. Single adds and edits go through CustomersSaveWindow and merge just the saved
 * row, while bulk edits through CustomersMultiSaveWindow trigger a full requery. Function keys
 * pressed without modifiers map to the toolbar buttons.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 거래처 관리 (탭 화면) : 로그인 사업장의 거래처를 나열하고 CustomersSaveWindow 로 추가/수정, 삭제한다.
    /// 고른 거래처들을 CustomersMultiSaveWindow 로 일괄수정하고, 새 거래처의 부가세 구분을 [설정]에서 정한다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class CustomersManageUC : MdiChildCommon
    {
        private CustomersTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// -1 until ContentRendered counts the office's rows. Later queries never recount it; only
        /// adds and deletes move it.
        /// </summary>
        private int m_countAll = -1;

        public CustomersManageUC()
        {
            InitializeComponent();

            Title = "거래처 관리";
            m_dbObject = new CustomersTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            // Search-column choices are stored under this form's ID plus _FindSetup, apart from
            // the layout config.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MultiSelect);
            dataGrid1.SetColumnTypeNumber("cur_recvbl", 0);
            dataGrid1.SetColumnTypeNumber("cur_arrear", 0);

            m_FindSetupWindow.AddA("a.comp_name", "상호");
            m_FindSetupWindow.AddA("a.comp_alias", "약칭");
            m_FindSetupWindow.AddA("a.code1", "코드", false);
            m_FindSetupWindow.AddA("a.ceo_name", "대표자", false);
            m_FindSetupWindow.AddA("a.comp_sn", "사업자번호", false);
            m_FindSetupWindow.AddA("a.telno", "Tel", false);
            m_FindSetupWindow.AddA("a.hpno", "HP", false);
            m_FindSetupWindow.LoadRecentSetting();
            // This is the tab's own Owner, the same window the dialogs opened below are given as
            // owner.
            m_FindSetupWindow.Owner = Owner;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            // Counts every customer of the office, whatever the hidden flag or find text.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "ocode = " + GVar.LoginUser.OfficeCode, false);
            RefreshSheet();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            m_FindSetupWindow.Close();
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys pressed with Ctrl, Alt or Shift are left to the focused control.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            Button btn = null;
            switch (e.Key)
            {
                case Key.F2: btn = btnAdd; break;
                case Key.F3: btn = btnEdit; break;
                case Key.F4: btn = btnDel; break;
                case Key.F5: btn = btnQuery; break;
                case Key.F8: btn = btnExcel; break;
                case Key.Escape: btn = btnClose; break;
            }
            if (btn == null) return;

            ControlsUtil.PerformClick(btn);
            // Marked handled only when a button was triggered, so other keys pass through.
            e.Handled = true;
        }

        private string GetSqlSelect()
        {
            // Creator and updater names come from two left joins on employees. A customer whose
            // creator or updater has no matching employee still appears, with an empty name.
            return "SELECT a.*, b.name AS data_creator_name, c.name AS data_updater_name"
                + " FROM (customers AS a LEFT JOIN employees AS b ON a.data_creator = b.code)"
                + " LEFT JOIN employees AS c ON a.data_updater = c.code";
        }

        private static void AddLocalColumns(DataTable _dtTable)
        {
            // Expression column computed by the DataTable: biztype 0 shows 매입처, 1 shows 매출처, and
            // any other value shows 매입매출처. It must be added again to each freshly loaded table.
            _dtTable.Columns.Add("biztype_name", typeof(string), "IIF(biztype = 0, '매입처', IIF(biztype = 1, '매출처', '매입매출처'))");
        }

        private void RefreshSheet()
        {
            string sql = GetSqlSelect() + " WHERE a.ocode = @ocode";
            var ps = new List<DbParameter> { GVar.Db.CreateDbParameter("@ocode", GVar.LoginUser.OfficeCode) };
            // Index 0 shows all rows. Otherwise the index minus one gives the flag: index 1 maps
            // to hidden = false and index 2 to hidden = true.
            if (cmbHideData.SelectedIndex > 0)
            {
                sql += " AND a.hidden = @hidden";
                ps.Add(GVar.Db.CreateDbParameter("@hidden", Convert.ToBoolean(cmbHideData.SelectedIndex - 1)));
            }
            // The find clause is added only when there is text and at least one search column is
            // chosen. Otherwise the text is ignored.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
                sql += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            sql += " ORDER BY a.code";
            // The limit wraps the finished, ordered statement, so it keeps the first rows by code.
            if (searchLimitBox.IsChecked)
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());

            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(sql, ps.ToArray(), false);
            if (m_dtTable == null) return;

            // Runs after every load because the table is new each time. The code key set next is
            // what later per-row merges and deletes look rows up by.
            AddLocalColumns(m_dtTable);
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable.DefaultView;
            // Example: 250 customers in the office and a search that returns 12 rows shows 250 and
            // 12.
            RefreshDataCount();

            // An empty result shows a message only when a search text was used. When rows are
            // present, focus moves to the grid instead.
            if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            else if (m_dtTable.Rows.Count > 0)
                dataGrid1.View.Focus();
        }

        private void RefreshSheetRow(string _code, SaveMode _saveMode)
        {
            // Fetches the saved customer with the same joins as the list, so the merged row
            // carries the employee name columns. biztype_name is computed by the expression once
            // the row lands in m_dtTable.
            DataTable dt = GVar.Db.GetDataTable(GetSqlSelect() + " WHERE a.code = @code", new[] { GVar.Db.CreateDbParameter("@code", int.Parse(_code)) }, false);
            DataRow row = dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
            if (row == null) return;

            if (_saveMode == SaveMode.ADDNEW)
            {
                // A new row is added even if it would not match the current find text or hidden
                // setting.
                m_dtTable.ImportRow(row);
                m_countAll++;
                RefreshDataCount();
            }
            else
            {
                // Edits replace the existing row in place, so both counters stay unchanged.
                GVar.Db.DataRowOverwrite(row, m_dtTable);
            }
        }

        private void RefreshDataCount()
        {
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private string GetRowKey()
        {
            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            return (drv == null) ? null : drv.Row["code"].ToString();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            CustomersSaveWindow w = new CustomersSaveWindow(SaveMode.ADDNEW, true);
            w.Owner = Owner;
            // The callback drops the third argument and merges any rows the dialog reports while
            // it is open.
            w.CallerHandler = (code, saveMode, bizMode) => RefreshSheetRow(code, saveMode);
            if (w.ShowDialog() == true)
                RefreshSheetRow(w.Code, SaveMode.ADDNEW);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string code = GetRowKey();
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            CustomersSaveWindow w = new CustomersSaveWindow(SaveMode.EDIT);
            w.Owner = Owner;
            w.Code = code;
            if (w.ShowDialog() == true)
                RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL, false, true, true)) return;

            string code = GetRowKey();
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "거래처 삭제", false) == MessageBoxResult.No) return;
            if (!m_dbObject.DeleteRow(code)) return;

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            // Local removal and the count change happen only after the database delete has
            // succeeded.
            GVar.Db.DataRowDelete(m_dtTable, int.Parse(code));
            m_countAll--;
            RefreshDataCount();
        }

        private void btnMultiEdit_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            // 매입처와 매출처를 함께 보이는 목록이라 매입/매출 항목을 모두 보인다.
            CustomersMultiSaveWindow w = new CustomersMultiSaveWindow(dataGrid1) { BizType = BizMode.BOTH };
            w.Owner = Owner;
            // A bulk edit can change many rows, so the whole list is requeried rather than merged
            // row by row.
            if (w.ShowDialog() == true)
                RefreshSheet();
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // The option window is handed this form's config. Its result is ignored, and no reload
            // follows.
            new CustomersSaveOptionWindow(m_cfgForm) { Owner = Owner }.ShowDialog();
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            ControlsUtil.PerformClick(btnQuery);
            e.Handled = true;
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty on the very first selection, so only a change away from an
            // earlier selection requeries.
            if (e.RemovedItems.Count > 0) RefreshSheet();
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;

            // Marked handled before the edit opens, so Enter in the grid only triggers the edit
            // button.
            e.Handled = true;
            ControlsUtil.PerformClick(btnEdit);
        }
    }
}
