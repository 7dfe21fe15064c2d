/*
 * Edits a single accounts row held in a one-row DataTable. LoadDataTable fetches that row by Code
 * in edit mode or builds a blank one in add mode. RefreshData copies the row to the controls and
 * AssignData copies the controls back. Saving goes through SaveWindowHelper.Save; on success Code
 * is taken from the row, and the form either resets for another entry or closes. Closing calls
 * SaveWindowHelper.ConfirmClosing with AssignData, which may cancel the close.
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
    /// 계정과목 등록/수정 (accounts). 새 계정은 추가 계정(is_extra)으로 등록되어 수정, 삭제할 수 있다.
    /// 코드, 분류, 합산계정은 등록할 때만 정한다 (AccountsTable.UpdateRow 는 이름, 비고, 관련계정, 숨김만 고친다).
    /// 저장할 때마다 CallerHandler 로 알리고, 닫으며 저장하면 DialogResult 로 알린다.
    /// </summary>
    public partial class AcntSaveWindow : Window
    {
        private AccountsTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        /// <summary>
        /// In edit mode the caller sets this before showing the window; after each save it holds
        /// the saved code.
        /// </summary>
        public string Code { get; set; }
        /// <summary>새 계정의 분류 (계정과목 화면에서 고른 분류)</summary>
        public string CateCode { private get; set; }
        /// <summary>
        /// The continue-save checkbox appears only in add mode and only when the caller sets this.
        /// </summary>
        public bool IsShowContinue { private get; set; }
        public SaveWindowDelegate CallerHandler { private get; set; }

        public AcntSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new AccountsTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            Code = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both the common window setup and the row load must succeed, or the window closes
            // before any control is filled.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || !LoadDataTable())
            {
                Close();
                return;
            }

            DataTable accounts = GVar.Db.GetDataTable("SELECT code, name FROM accounts ORDER BY code");
            // Two DataViews over the same table, so the two combos do not share one view.
            cmbSumCode.ItemsSource = new DataView(accounts);
            cmbRelCode.ItemsSource = new DataView(accounts);
            cmbCateCode.ItemsSource = GVar.Db.GetDataTable("SELECT code, name FROM account_category WHERE kind_code < 5 ORDER BY code").DefaultView;

            bool isNew = (m_saveMode == SaveMode.ADDNEW);
            Title += isNew ? " - 『신규등록』" : " - 『수정』";
            // Code, category and sum code are fixed after creation, so they are locked in edit
            // mode.
            txtCode.IsReadOnly = !isNew;
            cmbCateCode.IsEnabled = isNew;
            cmbSumCode.IsEnabled = isNew;
            chkContinueSave.Visibility = (isNew && IsShowContinue) ? Visibility.Visible : Visibility.Collapsed;
            RefreshData();

            if (isNew) txtCode.Focus();
            else txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The rights checked belong to the AcntManageUC screen, not to this window.
            if (!GVar.Auth.CheckAuth("AcntManageUC", AuthorityType.INPUT, false, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            // When ConfirmClosing cancels, the window stays open and its config is not saved.
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        private bool LoadDataTable()
        {
            if (m_saveMode == SaveMode.EDIT)
            {
                DataRow row = GVar.Db.GetDataRow("accounts", "code", Code, false);
                // The fetched row's own table becomes m_dtTable, and RefreshData and AssignData
                // read Rows[0] of it.
                m_dtTable = (row == null) ? null : row.Table;
                return m_dtTable != null;
            }

            m_dtTable = m_dbObject.GetEmptyDataTable();
            if (m_dtTable == null)
                return false;

            NewRow();
            return true;
        }

        // 빈 새 행 (변경 전 상태로 두어 닫을 때 입력한 내용만 변경으로 잡힌다)
        private void NewRow()
        {
            // Clearing first keeps the fresh row at Rows[0] when continued entry reuses the table.
            m_dtTable.Rows.Clear();
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["code"] = "";
            row["cate_code"] = CateCode ?? "";
            // 합산계정을 고르지 않으면 InsertRow 가 계정 자신의 코드로 채운다.
            row["sum_code"] = DBNull.Value;
            row["is_extra"] = true;
            row["hidden"] = false;
            row.AcceptChanges();
        }

        private void RefreshData()
        {
            DataRow row = m_dtTable.Rows[0];
            txtCode.Text = row["code"].ToString();
            cmbCateCode.SelectedValue = row["cate_code"].ToString();
            txtName.Text = row["name"].ToString();
            cmbSumCode.SelectedValue = row["sum_code"].ToString();
            cmbRelCode.SelectedValue = row["rel_code"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            // The code is trimmed before it is stored and later copied back into Code.
            TableBase.ChangedAssign(row, "code", txtCode.Text.Trim());
            TableBase.ChangedAssign(row, "cate_code", cmbCateCode.SelectedValue);
            TableBase.ChangedAssign(row, "name", txtName.Text);
            // An unselected combo stores DBNull, not null.
            TableBase.ChangedAssign(row, "sum_code", cmbSumCode.SelectedValue ?? DBNull.Value);
            TableBase.ChangedAssign(row, "rel_code", cmbRelCode.SelectedValue ?? DBNull.Value);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first lets a control being edited give up focus before
            // AssignData reads the controls.
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;

            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            if (CallerHandler != null) CallerHandler(Code, m_saveMode);

            // In continued add mode the window stays open with a fresh row; otherwise it closes
            // with DialogResult true.
            if (m_saveMode == SaveMode.ADDNEW && chkContinueSave.IsChecked == true)
            {
                NewRow();
                RefreshData();
                txtCode.Focus();
            }
            else
            {
                DialogResult = true;
            }
        }
    }
}
