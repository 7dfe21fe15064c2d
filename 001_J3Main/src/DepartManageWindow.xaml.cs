/*
 * Lists the departments of the selected office plus the shared department with code 0, and carries
 * out adds, edits and deletes through DepartTable and DepartSaveWindow. The grid is bound to
 * m_dtTable's DefaultView: a full reload replaces the table, while single saves merge one
 * re-queried row into it by code. The VIEW_OR_USE authority check runs once content has rendered,
 * and the list is loaded only after it passes. F2 to F5 pressed without modifiers click add, edit,
 * delete and query.
 */
using System;
using System.ComponentModel;
using System.Data;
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
    /// 부서 관리 : 사업장의 부서(공통 부서 0 포함)를 나열하고 DepartSaveWindow 로 추가/수정, 삭제한다.
    /// 사업장은 관리자만 바꿀 수 있다.
    /// </summary>
    public partial class DepartManageWindow : Window
    {
        private DepartTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Grid settings are looked up by the form config's ID, so the grid layout is stored under
        /// this window's config.
        /// </summary>
        private IConfigManager m_cfgGrid;

        public DepartManageWindow()
        {
            InitializeComponent();

            m_dbObject = new DepartTable(GVar.Db);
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

            // The office list preselects the user's own office; only admins can switch it, and a
            // switch reloads the list.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            cmbOffice.IsEnabled = GVar.LoginUser.IsAdmin;
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            RefreshSheet();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any modifier such as Ctrl, Shift or Alt leaves the key to other handlers.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            Button btn = null;
            switch (e.Key)
            {
                case Key.F2: btn = btnAdd; break;
                case Key.F3: btn = btnEdit; break;
                case Key.F4: btn = btnDel; break;
                case Key.F5: btn = btnQuery; break;
            }
            if (btn == null) return;

            // Keys go through PerformClick so the buttons' own handlers, with their checks, run in
            // both cases.
            ControlsUtil.PerformClick(btn);
            e.Handled = true;
        }

        private int Ocode
        {
            // Convert.ToInt32 turns a null SelectedValue into 0.
            get { return Convert.ToInt32(cmbOffice.SelectedValue); }
        }

        private string GetSqlSelect()
        {
            // Both joins are LEFT joins, so departments whose creator or updater is missing from
            // employees still appear, with null names.
            return "SELECT a.*, b.name AS data_creator_name, c.name AS data_updater_name"
                + " FROM (depart AS a LEFT JOIN employees AS b ON a.data_creator = b.code)"
                + " LEFT JOIN employees AS c ON a.data_updater = c.code";
        }

        private void RefreshSheet()
        {
            if (m_dtTable != null) m_dtTable.Dispose();
            // Rows of code 0 are included for every office; if the query returns null, the grid is
            // not rebound.
            m_dtTable = GVar.Db.GetDataTable(GetSqlSelect() + " WHERE a.ocode = @ocode OR a.code = 0 ORDER BY a.code", new[] { GVar.Db.CreateDbParameter("@ocode", Ocode) }, false);
            if (m_dtTable == null) return;

            // The primary key on code is set so later single-row merges and deletes can locate a
            // row by its code.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable.DefaultView;
        }

        private void RefreshSheetRow(string _code, SaveMode _saveMode)
        {
            // Re-reads one department with the same joins so the creator and updater names match
            // the list; int.Parse throws on a non-numeric code.
            DataTable dt = GVar.Db.GetDataTable(GetSqlSelect() + " WHERE a.code = @code", new[] { GVar.Db.CreateDbParameter("@code", int.Parse(_code)) });
            DataRow row = dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
            if (row == null) return;

            // A new department is imported as an extra row; an edited one overwrites the row
            // already in the table.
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

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty for the first selection made while filling, so only a real
            // change of office reloads the list.
            if (e.RemovedItems.Count > 0) RefreshSheet();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DepartSaveWindow w = new DepartSaveWindow(SaveMode.ADDNEW, m_dbObject.TableName, Ocode);
            w.Owner = this;
            // CallerHandler receives each row saved by continuous entry; the last save is reported
            // by DialogResult and merged here.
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
            // Code 0 is the shared department and cannot be edited from this window.
            if (code == "0")
            {
                MsgBox.ShowInformation("[미지정]은 수정할 수 없습니다.", "");
                return;
            }

            DepartSaveWindow w = new DepartSaveWindow(SaveMode.EDIT, m_dbObject.TableName, Ocode);
            w.Owner = this;
            w.Code = code;
            if (w.ShowDialog() == true)
                RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Delete authority is checked on every click, separately from the view check made on
            // rendering.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL, false, true, true)) return;

            string code = GetRowKey();
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "부서 삭제", false) == MessageBoxResult.No) return;
            // If DeleteRow fails, the grid is left as it is.
            if (!m_dbObject.DeleteRow(code)) return;

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            // The deleted row is removed locally by its integer code instead of reloading the
            // whole list.
            GVar.Db.DataRowDelete(m_dtTable, int.Parse(code));
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only the left button opens the edit window.
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnEdit);
        }
    }
}
