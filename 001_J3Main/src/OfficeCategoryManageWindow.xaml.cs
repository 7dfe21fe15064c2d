/*
 * Edits office categories in a single-row editor beside a read-only grid. Picking a grid row shows
 * that row in the name and remarks boxes, and the new button shows a blank row that is not in the
 * grid table. Saving writes the edited row through SaveWindowHelper, appends a newly saved row to
 * the grid table and marks the window as modified. Deleting removes the database row and then the
 * grid row. The data loads only after the input-authority check passes, and the modified flag
 * becomes the dialog result on closing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 사업장 분류 관리 (office_category) : 고른 분류를 위 입력칸에서 고쳐 저장하고, [신규]로 새 분류를 넣는다.
    /// 하나라도 바뀌었으면 DialogResult 가 true 이다 (부른 화면이 분류 콤보를 다시 채운다).
    /// </summary>
    public partial class OfficeCategoryManageWindow : Window
    {
        private OfficeCategoryTable m_dbObject;
        private DataTable m_dtTable;
        private DataRow m_editRow;          // 입력칸에 보이는 행 (새 분류는 목록 밖의 새 행)
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private bool m_isDataModified = false;

        public OfficeCategoryManageWindow()
        {
            InitializeComponent();

            m_dbObject = new OfficeCategoryTable(GVar.Db);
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
            if (!GVar.Auth.CheckAuth("OfficesManageUC", AuthorityType.INPUT, false, true, true))
            {
                Close();
                return;
            }

            // A null result leaves the grid empty and the editor without a row.
            m_dtTable = GVar.Db.GetDataTable("SELECT * FROM office_category ORDER BY code", true, false);
            if (m_dtTable == null) return;

            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable.DefaultView;
            ShowRow(null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
            // DialogResult is set on every close: true once any save or delete has succeeded.
            DialogResult = m_isDataModified;
        }

        // 입력칸에 행을 보인다. null 이면 새 분류를 입력할 빈 행
        private void ShowRow(DataRow _row)
        {
            if (_row == null)
            {
                // The blank row is built on a clone of the table's schema, so it belongs to a
                // separate table, and the rest of the window uses row.Table == m_dtTable to tell a
                // new category from an existing one. AcceptChanges makes the blank values its
                // baseline, so a later RejectChanges goes back to them.
                _row = m_dbObject.GetNewRow(m_dtTable.Clone());
                _row.AcceptChanges();
            }

            m_editRow = _row;
            txtName.Text = _row["name"].ToString();
            txtRemarks.Text = _row["remarks"].ToString();
            // Delete is offered only for rows that already belong to the grid table.
            btnDel.IsEnabled = _row.Table == m_dtTable;
        }

        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            DataRowView drv = e.NewItem as DataRowView;
            if (drv != null) ShowRow(drv.Row);
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            ShowRow(null);
            txtName.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DataRow row = m_editRow;
            // Example: after [New], m_editRow belongs to the cloned table, so saveMode is ADDNEW;
            // after a grid row is picked, it is EDIT.
            SaveMode saveMode = (row.Table == m_dtTable) ? SaveMode.EDIT : SaveMode.ADDNEW;

            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            // On a failed save, RejectChanges puts the row's last accepted values back, while the
            // text boxes keep what the user typed.
            if (!SaveWindowHelper.Save(this, m_dbObject, saveMode, row))
            {
                row.RejectChanges();
                return;
            }

            if (saveMode == SaveMode.ADDNEW)
            {
                // ImportRow copies the saved row to the end of the grid table. The editor then
                // switches to that copy, so a second save edits it instead of inserting again.
                m_dtTable.ImportRow(row);
                ShowRow(m_dtTable.Rows[m_dtTable.Rows.Count - 1]);
            }

            m_isDataModified = true;
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted while the editor shows a new, unsaved row.
            if (m_editRow.Table != m_dtTable) return;
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "사업장 분류 삭제", false) == MessageBoxResult.No) return;

            string code = m_editRow["code"].ToString();
            if (!m_dbObject.DeleteRow(code)) return;

            m_isDataModified = true;
            // The grid row is removed by its integer code only after the database delete has
            // succeeded.
            GVar.Db.DataRowDelete(m_dtTable, int.Parse(code));
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            // After a delete the editor falls back to a blank new row.
            ShowRow(null);
        }
    }
}
