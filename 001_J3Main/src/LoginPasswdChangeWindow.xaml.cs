/*
 * Changes the logged-in user's own login password. Window_Loaded decides the mode: user code 1
 * gets the reset button, and every other user must first enter the current password in a panel
 * that is made visible. Saving, by button or plain F2, runs IsValidate and then writes the SHA-256
 * hash of the new password to that user's employees row. IsValidate reads the panel's visibility
 * as its flag for the old-password checks, so those checks depend on Window_Loaded having run.
 */
using MjLib;
using MjWpfForms;
using J3Main.Modules;
using J3Main.Modules;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// LoginPasswdChangeWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginPasswdChangeWindow : Window
    {
        public LoginPasswdChangeWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Code 1 leaves the current-password panel hidden, so IsValidate skips both
            // old-password checks for this user.
            if (GVar.LoginUser.UserCode == 1/*admin*/)
            {
                this.btnLoginPasswdReset.Visibility = Visibility.Visible;
                this.txtLoginPasswd.Focus();
                return;
            }

            this.pnlLoginPasswdOld.Visibility = Visibility.Visible; // 2014/08/09 현 로그인 암호 확인 후 변경 가능
            this.txtLoginPasswdOld.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only F2 without modifiers saves; Ctrl+F2 and other combinations pass
                    // through.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnLoginPasswdReset_Click(object sender, RoutedEventArgs e) // ADMIN 계정 암호 초기화
        {
            // The user code is checked again here, so the reset applies only when user code 1 is
            // logged in.
            if (GVar.LoginUser.UserCode != 1)
                return;

            MessageBoxResult r = MsgBox.ShowYesNo("ADMIN 계정의 비밀번호를 초기화하시겠습니까?", ApplicationDetails.ProductName, false);
            if (r == MessageBoxResult.Yes)
            {
                // The new hash is computed by the database's SHA2 function, while normal saves
                // hash on the client, so both must yield the same text for later logins to match.
                string strSql = "UPDATE employees SET login_passwd = SHA2('', 256) WHERE code = 1";
                // Zero affected rows is treated as a failed save.
                if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
                {
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return;
                }

                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            }
        }

        private void txtLoginPasswdOld_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // When MyMoveFocus reports that it acted on the key, the event is marked handled so
            // nothing else processes it.
            if (ControlsUtil.MyMoveFocus(sender, e, true))
                e.Handled = true;
        }

        private void txtLoginPasswd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ControlsUtil.MyMoveFocus(sender, e, true))
                e.Handled = true;
        }

        private void txtLoginPasswdConfirm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ControlsUtil.MyMoveFocus(sender, e, true))
                e.Handled = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            passwdSave();
        }

        private void passwdSave()
        {
            if (!IsValidate())
                return;

            // The hash is computed on the client and written only to the row of the current user's
            // code.
            string strSql = string.Format("UPDATE employees SET login_passwd = '{0}' WHERE code = {1}", Crypto.GetSHA256Hash(txtLoginPasswd.Password), GVar.LoginUser.UserCode);
            if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            // The window closes only after a successful update, so on failure the user can retry.
            this.Close();
        }

        private bool IsValidate()
        {
            if (string.IsNullOrEmpty(this.txtLoginPasswd.Password))
            {
                MessageBox.Show("[새 비밀번호]를 입력해 주시기 바랍니다.");
                this.txtLoginPasswd.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtLoginPasswdConfirm.Password))
            {
                MessageBox.Show("[비밀번호]를 입력해 주시기 바랍니다.");
                this.txtLoginPasswdConfirm.Focus();
                return false;
            }

            if (!this.txtLoginPasswd.Password.Equals(this.txtLoginPasswdConfirm.Password))
            {
                MessageBox.Show("[새 비밀번호]와 [비밀번호 확인]이 일치하지 않습니다.");
                this.txtLoginPasswd.Focus();
                return false;
            }

            // This check runs only in panel mode: a new password equal to the current one is
            // refused.
            if (this.pnlLoginPasswdOld.Visibility == Visibility.Visible && txtLoginPasswdOld.Password.Equals(txtLoginPasswd.Password))
            {
                MessageBox.Show("[현재 비밀번호]와 [새 비밀번호]가 일치합니다.");
                this.txtLoginPasswdConfirm.Focus();
                return false;
            }

            if (this.pnlLoginPasswdOld.Visibility == Visibility.Visible)
            {
                // The old password is escaped and hashed by the database here, not by
                // Crypto.GetSHA256Hash, and is matched against the same row as the update.
                string strWhere = string.Format("code = {0} AND login_passwd = SHA2('{1}',256)", GVar.LoginUser.UserCode, GVar.Db.AddSlashes(txtLoginPasswdOld.Password));
                if (!GVar.Db.IsExistRow("employees", strWhere))
                {
                    MessageBox.Show("[현재 비밀번호]가 일치하지 않습니다.");
                    this.txtLoginPasswdOld.Focus();
                    return false;
                }
            }

            // The policy check runs last, after the database lookup; on failure only the focus is
            // moved here.
            if (!DataVerify.IsValidPassword(txtLoginPasswd.Password, false)) { this.txtLoginPasswd.Focus(); return false; } // 2014/08/11 암호보안방식에 맞게 체크 

            return true;
        }
    }
}
