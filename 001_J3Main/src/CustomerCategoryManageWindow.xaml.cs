/*
 * Lists the rows of one of three customer category tables and lets the user add, edit and delete
 * them. The table is picked by cmbCate's index into TABLE_NAMES. That index sets the table name on
 * the shared CustomerCategoryTable, so the grid, the save dialog and deletes all act on whichever
 * table is current. Adds and edits fetch just the saved row into the local DataTable, and deletes
 * remove the local row after the database delete succeeds. Each such change sets m_isDataModified,
 * which becomes DialogResult on closing.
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
    /// 거래처 분류1~3 관리 : 고른 분류 테이블(customer_category, 2, 3)을 나열하고 CustomerCategorySaveWindow 로
    /// 추가/수정, 삭제한다. 하나라도 바뀌었으면 DialogResult 가 true 이다.
    /// </summary>
    public partial class CustomerCategoryManageWindow : Window
    {
        /// <summary>
        /// Indexed by cmbCate.SelectedIndex, so the combo's items must be in this same order (0, 1,
        /// 2).
        /// </summary>
        private static readonly string[] TABLE_NAMES = { "customer_category", "customer_category2", "customer_category3" };

        /// <summary>false 이면 처음 고른 분류만 다룬다 (분류 콤보 잠금)</summary>
        public bool m_cmbCateEnable = true;

        /// <summary>
        /// Shared across all three tables; RefreshSheet retargets it by setting TableName.
        /// </summary>
        private CustomerCategoryTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Set by every successful add, edit or delete and never cleared, so one change anywhere
        /// makes the result true.
        /// </summary>
        private bool m_isDataModified = false;

        /// <param name="_cateIndex">0:분류1, 1:분류2, 2:분류3</param>
        public CustomerCategoryManageWindow(int _cateIndex)
        {
            InitializeComponent();

            m_dbObject = new CustomerCategoryTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            // Setting the index here raises SelectionChanged before the window is loaded. The
            // IsLoaded guard in that handler blocks an early query, so the first load waits for
            // the permission check in ContentRendered.
            cmbCate.SelectedIndex = _cateIndex;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            cmbCate.IsEnabled = m_cmbCateEnable;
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
            DialogResult = m_isDataModified;
        }

        private void RefreshSheet()
        {
            // The data object is switched to the chosen table before querying, so later saves and
            // deletes go to that table too.
            m_dbObject.TableName = TABLE_NAMES[cmbCate.SelectedIndex];
            // The previous table is disposed before being replaced. If the new query returns null,
            // the method stops before binding it to the grid.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(string.Format("SELECT * FROM {0} ORDER BY code", m_dbObject.TableName), true, false);
            if (m_dtTable == null) return;

            // Keys the local table on code, the value that per-row replace and delete pass in.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable.DefaultView;
        }

        private void RefreshSheetRow(string _code, SaveMode _saveMode)
        {
            // Parsing and re-formatting normalizes the code text, so " 007" becomes "7". A code
            // that is not numeric throws here.
            DataRow row = GVar.Db.GetDataRow(m_dbObject.TableName, "code", int.Parse(_code).ToString(), true);
            if (row == null) return;

            // Flagged only once the row is actually found in the database.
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

        private void cmbCate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded) RefreshSheet();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            CustomerCategorySaveWindow w = new CustomerCategorySaveWindow(SaveMode.ADDNEW, m_dbObject.TableName);
            w.Owner = this;
            // Also handed to the dialog as a callback, so rows can be pushed into this list while
            // the dialog is open.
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

            CustomerCategorySaveWindow w = new CustomerCategorySaveWindow(SaveMode.EDIT, m_dbObject.TableName);
            w.Owner = this;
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
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "거래처 분류 삭제", false) == MessageBoxResult.No) return;
            // Stops with no local change when the database delete fails.
            if (!m_dbObject.DeleteRow(code)) return;

            m_isDataModified = true;
            // The local row is removed only after the database delete has succeeded.
            GVar.Db.DataRowDelete(m_dtTable, int.Parse(code));
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnEdit);
        }
    }
}
