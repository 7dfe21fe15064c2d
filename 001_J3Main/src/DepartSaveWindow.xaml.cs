/*
 * Edits a single department row held in m_dtTable and saves it through DepartTable. On load it
 * reads the row for Code when editing, and fails if none is found, or builds a blank row carrying
 * the caller's office when adding. RefreshData copies the row into the controls and AssignData
 * copies them back through ChangedAssign. Both saving and the closing check in SaveWindowHelper go
 * through AssignData, so only fields the user edited mark the row changed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 부서 등록/수정 (depart). 새 부서는 부른 화면이 넘긴 사업장(ocode)에 등록된다.
    /// 연속입력으로 저장할 때만 CallerHandler 로 알리고, 닫으며 저장하면 DialogResult 로 알린다.
    /// </summary>
    public partial class DepartSaveWindow : Window
    {
        private DepartTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;
        /// <summary>
        /// Office code given by the caller; it is set on every new row, including the ones started
        /// by continuous entry.
        /// </summary>
        private int m_ocode;

        public string Code { get; set; }
        public SaveWindowDelegate CallerHandler { private get; set; }

        public DepartSaveWindow(SaveMode _saveMode, string _tableName, int _ocode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_ocode = _ocode;
            m_dbObject = new DepartTable(GVar.Db);
            // The caller's table name replaces the one the DepartTable constructor chose.
            m_dbObject.TableName = _tableName;
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // Code stays -1 until a save succeeds; an editing caller sets it before the window
            // loads, and LoadDataTable reads with it.
            Code = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || !LoadDataTable())
            {
                Close();
                return;
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            chkContinueSave.Visibility = (m_saveMode == SaveMode.ADDNEW) ? Visibility.Visible : Visibility.Collapsed;
            RefreshData();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Input authority is checked under the DepartManageWindow name.
            if (!GVar.Auth.CheckAuth("DepartManageWindow", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ConfirmClosing uses AssignData and may set e.Cancel; the window config is saved only
            // when the close goes ahead.
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        private bool LoadDataTable()
        {
            m_dtTable = m_dbObject.GetDataTable(Code);
            if (m_dtTable == null)
                return false;

            // Editing needs the fetched row; an empty result makes Window_Loaded close the window.
            if (m_saveMode == SaveMode.EDIT)
                return m_dtTable.Rows.Count > 0;

            NewRow();
            return true;
        }

        // 빈 새 행 (변경 전 상태로 두어 닫을 때 입력한 내용만 변경으로 잡힌다)
        private void NewRow()
        {
            // Clearing first keeps the table at one row, since RefreshData, AssignData and the
            // save all use Rows[0].
            m_dtTable.Rows.Clear();
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["ocode"] = m_ocode;
            row.AcceptChanges();
        }

        private void RefreshData()
        {
            DataRow row = m_dtTable.Rows[0];
            txtCode.Text = row["code"].ToString();
            txtName.Text = row["name"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Focusing the button first takes focus away from the control being edited before its
            // value is read.
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;

            // The saved row's code is exposed through Code so the caller can refresh that row.
            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

            // With continuous entry the caller is told at once, a blank row for the same office
            // replaces the saved one, and the window stays open.
            if (m_saveMode == SaveMode.ADDNEW && chkContinueSave.IsChecked == true)
            {
                if (CallerHandler != null) CallerHandler(Code, m_saveMode);
                NewRow();
                RefreshData();
                txtName.Focus();
            }
            else
            {
                DialogResult = true;
            }
        }
    }
}
