/*
 * Lists authority_user_group rows in a read-only grid and keeps that in-memory table in step with
 * the database without requerying it. Adds and edits reload only the affected row through
 * RefreshSheetRow, and deletes remove the row from both the database and the table.
 * m_isDataModified records any change and becomes DialogResult when the window closes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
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
    /// 권한그룹 관리 (authority_user_group) : AuthorityUserGroupSaveWindow 로 추가/수정하고 삭제한다.
    /// 하나라도 바뀌었으면 DialogResult 가 true 이다 (권한설정 화면이 그룹을 다시 조회한다).
    /// </summary>
    public partial class AuthorityUserGroupManageWindow : Window
    {
        private AuthorityUserGroupTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private bool m_isDataModified = false;

        public AuthorityUserGroupManageWindow()
        {
            InitializeComponent();

            m_dbObject = new AuthorityUserGroupTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Loaded after rendering, once the grid style from Window_Loaded is in place.
            m_dtTable = GVar.Db.GetDataTable("SELECT * FROM authority_user_group ORDER BY code", true, false);
            // On a failed query the grid stays empty and the buttons act on no row.
            if (m_dtTable == null) return;

            // Sets code as the table's key, the value the edit and delete paths use to find rows.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable.DefaultView;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
            // Set on every close, including the window's close button, so the caller always gets
            // the change flag.
            DialogResult = m_isDataModified;
        }

        private void RefreshSheetRow(string _code, SaveMode _saveMode)
        {
            // The row is reread from the database; if it is missing, nothing changes and the flag
            // stays as it was.
            DataRow row = m_dbObject.GetDataRow(_code);
            if (row == null) return;

            m_isDataModified = true;
            if (_saveMode == SaveMode.ADDNEW)
                m_dtTable.ImportRow(row);
            else
                GVar.Db.DataRowOverwrite(row, m_dtTable);
        }

        private string GetRowKey()
        {
            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            return (drv == null) ? null : drv.Row["code"].ToString();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AuthorityUserGroupSaveWindow w = new AuthorityUserGroupSaveWindow(SaveMode.ADDNEW);
            w.Owner = this;
            // The save window can report each saved code through this handler.
            w.CallerHandler = RefreshSheetRow;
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

            AuthorityUserGroupSaveWindow w = new AuthorityUserGroupSaveWindow(SaveMode.EDIT);
            w.Owner = this;
            w.Code = code;
            if (w.ShowDialog() == true)
                RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            string code = GetRowKey();
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "권한그룹 삭제", false) == MessageBoxResult.No) return;
            if (!m_dbObject.DeleteRow(code)) return;

            m_isDataModified = true;
            // The code string is turned into an int to remove the row by key.
            GVar.Db.DataRowDelete(m_dtTable, int.Parse(code));
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left double-click opens the edit window, through btnEdit.
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnEdit);
        }
    }
}
