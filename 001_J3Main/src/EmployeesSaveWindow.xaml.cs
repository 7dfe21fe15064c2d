/*
 * Edits one employee row from EmployeesTable, with the office, warehouse, department and authority
 * group picked from combo boxes. Loading decrypts ssn into the row and accepts the change, so the
 * plain number is shown and compared, and the row looks changed only after the user edits it.
 * Saving encrypts a non-empty ssn inside the Save callback. The office and group lists are limited
 * by the login user's role, and changing the office refills the warehouse and department lists.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 사원 등록/수정 (employees). 창고와 부서는 고른 사업장의 것을 보인다. 비밀번호는 입력했을 때만 바뀐다.
    /// 주민번호(ssn)는 암호화되어 저장된다 : 사원관리 목록처럼 풀어서 보이고, 입력한 번호로 검증한 뒤 사원 가져오기처럼 암호화하여 저장한다.
    /// 연속입력으로 저장할 때만 CallerHandler 로 알리고, 닫으며 저장하면 DialogResult 로 알린다.
    /// </summary>
    public partial class EmployeesSaveWindow : Window
    {
        private EmployeesTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        public string Code { get; set; }
        /// <summary>
        /// Set by the caller; continuous entry is offered only when this is true and the mode is
        /// ADDNEW.
        /// </summary>
        public bool IsShowContinue { private get; set; }
        public SaveWindowDelegate CallerHandler { private get; set; }

        public EmployeesSaveWindow(SaveMode _saveMode, bool _isShowContinue = false)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            IsShowContinue = _isShowContinue;
            m_dbObject = new EmployeesTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // Code stays -1 until a save succeeds; an editing caller sets it before the window
            // loads.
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
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
                chkContinueSave.Visibility = Visibility.Visible;

            // 관리자가 아니면 사원관리 목록처럼 자기 사업장만, 관리자 그룹(1 총관리자, 지점관리자가 아니면 2 지점관리자도) 없이
            FillComboBoxUtil.FillComboBoxData offices = OfficesTable.GetFillComboBoxData();
            // Non-admins see only their own office; the office code is appended to the SQL filter
            // as text.
            if (!GVar.LoginUser.IsAdmin) offices.SqlWhere += " AND code = " + GVar.LoginUser.OfficeCode;
            FillComboBoxUtil.Fill(cmbOcode, offices, FillComboBoxUtil.TopItemType.NONE);
            // Admins see every group, office admins every group except code 1, and other users
            // only codes above 2.
            FillComboBoxUtil.Fill(cmbAuthGroupCode, AuthorityUserGroupTable.GetFillComboBoxData(
                GVar.LoginUser.IsAdmin ? "" : GVar.LoginUser.IsOfficeAdmin ? "code <> 1" : "code > 2"), FillComboBoxUtil.TopItemType.NONE);
            RefreshData();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Input authority is checked under the EmployeesManageUC name.
            if (!GVar.Auth.CheckAuth("EmployeesManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ConfirmClosing uses AssignData and may set e.Cancel; the config is saved only when
            // the close goes ahead.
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
            if (!m_dbObject.LoadDataTable(out m_dtTable, Code))
                return false;

            if (m_saveMode == SaveMode.EDIT)
            {
                if (m_dtTable.Rows.Count == 0)
                    return false;

                // ssn is decrypted with GVar.CRYPT_KEY and AcceptChanges follows, so the
                // decryption by itself does not mark the row modified.
                m_dtTable.Rows[0]["ssn"] = Crypto.DecryptAES128(m_dtTable.Rows[0]["ssn"].ToString(), GVar.CRYPT_KEY);
                m_dtTable.Rows[0].AcceptChanges();
                return true;
            }

            NewRow();
            return true;
        }

        private void NewRow()
        {
            m_dtTable.Rows.Clear();
            // The blank row is accepted so that closing without typing finds nothing to save.
            m_dbObject.GetNewRow(m_dtTable).AcceptChanges();
        }

        // 사업장을 바꾸면 그 사업장의 창고와 부서로 다시 채운다
        private void cmbOcode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Convert.ToInt32 gives 0 when no office is selected; each refill passes the current
            // selection so it stays chosen when the new office also has it.
            int ocode = Convert.ToInt32(cmbOcode.SelectedValue);
            FillComboBoxUtil.Fill(cmbScode, StoreHousesTable.GetFillComboBoxData(ocode), FillComboBoxUtil.TopItemType.NONE, cmbScode.SelectedValue);
            FillComboBoxUtil.Fill(cmbDeptcode, DepartTable.GetFillComboBoxData(ocode), FillComboBoxUtil.TopItemType.NONE, cmbDeptcode.SelectedValue);
        }

        private void RefreshData()
        {
            DataRow row = m_dtTable.Rows[0];
            txtCode.Text = row["code"].ToString();
            txtName.Text = row["name"].ToString();
            txtEmplNo.Text = row["empl_no"].ToString();
            // ocode is set before scode and deptcode so the selection change can refill those two
            // lists before their values are applied.
            cmbOcode.SelectedValue = row["ocode"];
            cmbScode.SelectedValue = row["scode"];
            cmbDeptcode.SelectedValue = row["deptcode"];
            txtTelno.Text = row["telno"].ToString();
            txtHpno.Text = row["hpno"].ToString();
            txtEmail.Text = row["email"].ToString();
            txtLoginId.Text = row["login_id"].ToString();
            // The stored password is not loaded; the box starts empty every time.
            txtLoginPasswd.Password = string.Empty;
            cmbAuthGroupCode.SelectedValue = row["auth_group_code"];
            txtRemarks.Text = row["remarks"].ToString();
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
            txtSsn.Text = row["ssn"].ToString();
            // DBNull dates become null so the date editors show empty.
            dtpJoinDate.EditValue = row["joindate"] is DBNull ? null : row["joindate"];
            dtpRejoinDate.EditValue = row["rejoindate"] is DBNull ? null : row["rejoindate"];
            dtpLeaveDate.EditValue = row["leavedate"] is DBNull ? null : row["leavedate"];
            txtZipcode.Text = row["zipcode"].ToString();
            txtAddrM.Text = row["addr_m"].ToString();
            txtAddrD.Text = row["addr_d"].ToString();
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "empl_no", txtEmplNo.Text);
            TableBase.ChangedAssign(row, "ocode", cmbOcode.SelectedValue);
            // An empty warehouse or department selection is stored as DBNull.
            TableBase.ChangedAssign(row, "scode", cmbScode.SelectedValue ?? DBNull.Value);
            TableBase.ChangedAssign(row, "deptcode", cmbDeptcode.SelectedValue ?? DBNull.Value);
            TableBase.ChangedAssign(row, "telno", txtTelno.Text);
            TableBase.ChangedAssign(row, "hpno", txtHpno.Text);
            TableBase.ChangedAssign(row, "email", txtEmail.Text);
            TableBase.ChangedAssign(row, "login_id", txtLoginId.Text);
            TableBase.ChangedAssign(row, "login_passwd", txtLoginPasswd.Password);
            TableBase.ChangedAssign(row, "auth_group_code", cmbAuthGroupCode.SelectedValue);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
            TableBase.ChangedAssign(row, "ssn", txtSsn.Text);
            // An empty date editor yields DBNull for these three dates.
            TableBase.ChangedAssign(row, "joindate", dtpJoinDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "rejoindate", dtpRejoinDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "leavedate", dtpLeaveDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "zipcode", txtZipcode.Text);
            TableBase.ChangedAssign(row, "addr_m", txtAddrM.Text);
            TableBase.ChangedAssign(row, "addr_d", txtAddrD.Text);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            // The callback runs inside SaveWindowHelper.Save and encrypts ssn with the same key
            // used for decryption; an empty ssn is left empty.
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row, () =>
                {
                    if (row["ssn"].ToString() != string.Empty)
                        row["ssn"] = Crypto.EncryptAES128(row["ssn"].ToString(), GVar.CRYPT_KEY);
                })) return;

            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

            // Visibility is the test here because the box is shown only for ADDNEW when
            // IsShowContinue is true.
            if (chkContinueSave.Visibility == Visibility.Visible && chkContinueSave.IsChecked == true)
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
