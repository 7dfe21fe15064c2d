/*
 * Edits one storehouse row in a form window, for both new and existing entries. LoadDataTable
 * fetches the row for Code, which is "-1" unless the caller sets it, and in add mode replaces it
 * with one fresh row. RefreshData copies the row into the controls, and AssignData copies them
 * back. Saving writes the row through SaveWindowHelper with m_ocode handed to the table object,
 * and reports the code to CallerHandler. The window then either clears the form for another entry
 * or closes with DialogResult true. Closing runs ConfirmClosing, which can cancel the close.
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
    /// 창고 등록/수정 (storehouses). 새 창고는 m_ocode 의 사업장(지정하지 않으면 로그인 사업장)에 연결된다.
    /// 저장할 때마다 CallerHandler 로 알린다.
    /// </summary>
    public partial class StoreHouseSaveWindow : Window
    {
        private StoreHousesTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        /// <summary>새 창고를 연결할 사업장 (-1 : 로그인 사업장)</summary>
        public int m_ocode = -1;

        public string Code { get; set; }
        public bool IsShowContinue { private get; set; }
        public SaveWindowDelegate CallerHandler { private get; set; }

        public StoreHouseSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new StoreHousesTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // This default stays in effect for new entries. A caller editing a storehouse sets
            // Code before the window loads.
            Code = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If loading fails, or edit mode finds no row, the window closes at once.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || !LoadDataTable())
            {
                Close();
                return;
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            // 숨김(종결)은 사용 중인지 창고 코드로 검사하므로 코드가 생긴 뒤(수정)에만
            chkHidden.IsEnabled = m_saveMode == SaveMode.EDIT;
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
            {
                chkContinueSave.Visibility = Visibility.Visible;
                // The setting is stored as the text form of a bool, so only the exact value "True"
                // checks the box.
                chkContinueSave.IsChecked = m_cfgForm.GetValue("chkContinueSave", false.ToString()) == true.ToString();
            }
            RefreshData();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth("StoreHouseManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            // If the close was cancelled, the continue-save setting and window settings are not
            // saved.
            if (e.Cancel) return;

            if (chkContinueSave.Visibility == Visibility.Visible) m_cfgForm.SetValue("chkContinueSave", (chkContinueSave.IsChecked == true).ToString());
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

            if (m_saveMode == SaveMode.EDIT)
                return m_dtTable.Rows.Count > 0;

            NewRow();
            return true;
        }

        private void NewRow()
        {
            m_dtTable.Rows.Clear();
            // AcceptChanges marks the fresh row as unchanged, so its default values do not count
            // as edits of their own.
            m_dbObject.GetNewRow(m_dtTable).AcceptChanges();
        }

        private void RefreshData()
        {
            DataRow row = m_dtTable.Rows[0];
            txtCode.Text = row["code"].ToString();
            txtName.Text = row["name"].ToString();
            txtTelno.Text = row["telno"].ToString();
            txtFaxno.Text = row["faxno"].ToString();
            txtHpno.Text = row["hpno"].ToString();
            txtZipcode.Text = row["zipcode"].ToString();
            txtAddrM.Text = row["addr_m"].ToString();
            txtAddrD.Text = row["addr_d"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            // hidden is converted to a check state, so the row's hidden value must be convertible
            // to Boolean.
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            // code is not assigned here; it is read back from the row only after a save.
            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "telno", txtTelno.Text);
            TableBase.ChangedAssign(row, "faxno", txtFaxno.Text);
            TableBase.ChangedAssign(row, "hpno", txtHpno.Text);
            TableBase.ChangedAssign(row, "zipcode", txtZipcode.Text);
            TableBase.ChangedAssign(row, "addr_m", txtAddrM.Text);
            TableBase.ChangedAssign(row, "addr_d", txtAddrD.Text);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first lets the control being edited finish its input
            // before the values are read.
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            // -1 leaves the choice of office to the table object, which per the field comment
            // means the login office.
            m_dbObject.Office_code = m_ocode;
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;

            // The code is read back after saving, so a new storehouse reports the code that the
            // save gave it.
            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            if (CallerHandler != null) CallerHandler(Code, m_saveMode);

            if (chkContinueSave.Visibility == Visibility.Visible && chkContinueSave.IsChecked == true)
            {
                // The mode stays ADDNEW, because continue-save is only visible in add mode. The
                // next Save inserts another storehouse.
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
