/*
 * Signs a member in against a remote web service and reports the outcome through DialogResult and
 * MembInfo. The Login button trims the id and password, checks that neither is empty and posts
 * them; a reply starting with "[ok]" fills MembInfo, which the caller reads after a true result.
 * Each failure raises a per-window counter, and the third failure closes the window. An error
 * reply whose code is not 1 closes it at once. The saved id and AES-encrypted password are read
 * from user settings on load and written back on every close.
 */
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.Modules;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace J3Main
{
    /// <summary>
    /// LoginWebWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginWebWindow : Window
    {
        /// <summary>
        /// Holds the constructor defaults until a successful login overwrites the id, end flag and
        /// end date.
        /// </summary>
        public CMemberInfo MembInfo { get; private set; }
        /// <summary>
        /// Counts failed attempts for the life of this window, starting at zero; it is never reset.
        /// </summary>
        int m_iTryLoginCount;

        public LoginWebWindow()
        {
            InitializeComponent();
            MembInfo = new CMemberInfo();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            string uid = txtUserID.Text.Trim();
            // The password is trimmed as well, so leading and trailing spaces are never sent.
            string upwd = txtPassword.Password.Trim();

            if (!isValid(uid, upwd)) return;

            bool bRes = IsLoginOk(uid, upwd);

            if (!bRes)
            {
                m_iTryLoginCount++;

                // For example, a third wrong password makes the count 3, so a message is shown and
                // the window closes without DialogResult set, and ShowDialog returns false.
                if (m_iTryLoginCount >= 3)
                {
                    MsgBox.ShowInformation("제한된 암호 입력횟수(3번)를 초과하였습니다.", "");
                    this.Close();
                    return;
                }

                // Focus falls back to the id box when the password box is disabled.
                if (this.txtPassword.IsEnabled) this.txtPassword.Focus();
                else txtUserID.Focus();

                return;
            }

            DialogResult = true;
        }

        private bool isValid(string uid, string pwd)
        {
            if (uid == string.Empty)
            {
                MsgBox.ShowInformation("아이디를 입력해 주십시요.", "아이디 확인");
                txtUserID.Focus();
                return false;
            }

            if (pwd == string.Empty)
            {
                MsgBox.ShowInformation("비밀번호를 입력해 주십시요.", "비밀번호 확인");
                txtPassword.Focus();
                return false;
            }

            return true;
        }

        private bool IsLoginOk(string uid, string upwd)
        {
            string result = string.Empty;
            int nErrNo = 0;

            // 1. 로그인 정보 확인
            bool bRes = GetRegistrationInfo(uid, upwd, out result, out nErrNo);

            if (!bRes)
            {
                // Only error code 1 keeps the window open for another try; any other code closes
                // it, including 0 when none was parsed.
                if (nErrNo != 1) this.Close();
                return false;
            }

            MembInfo.LoginID = uid;
            // Only an "isend" value of "1" sets IsEndDate; a missing or other value clears it, and
            // EndDay keeps the raw "edate" text.
            MembInfo.IsEndDate = NetUtil.WebResultParseData(result, "isend") == "1";
            MembInfo.EndDay = NetUtil.WebResultParseData(result, "edate");

            return true;
        }

        private bool GetRegistrationInfo(string uid, string upwd, out string result, out int errno)
        {
            result = string.Empty;
            errno = 0;

            // The id and password are sent as form fields after a leading '&'.
            string parameter = string.Format("&uid={0}&passwd={1}", uid, upwd);

            // The post blocks the UI thread, so a wait cursor and a wait dialog are shown only for
            // its duration.
            this.Cursor = Cursors.Wait;

            WaitDialog dlg = new WaitDialog(this, "회원 사용자 여부를 확인중입니다. 잠시만 기다려주세요...");
            result = NetUtil.GetWebPostResult("http://was.vendor.example/login/web_membinfo.php", parameter, Encoding.UTF8, Encoding.UTF8);
            dlg.Close();

            this.Cursor = Cursors.Arrow;

            // The reply prefix picks the case: "[ok]" succeeds, "[err]" is parsed for msg and cd,
            // and any other text is shown verbatim.
            if (result.StartsWith("[ok]"))
                return true;

            string msg;
            if (result.StartsWith("[err]"))
            {
                msg = NetUtil.WebResultParseData(result, "msg");
                // When no msg field parses, the whole reply is shown and errno stays 0, so
                // IsLoginOk closes the window.
                if (msg == string.Empty) msg = result; // parsing error
                else
                    int.TryParse(NetUtil.WebResultParseData(result, "cd"), out errno);
            }
            else
            {
                msg = result;
            }

            MsgBox.ShowInformation(msg, "");
            return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtUserID.Text = Settings.Default.Login1ID;
            if (this.txtUserID.Text == "vendor") this.txtUserID.Text = string.Empty;

            this.txtPassword.Password = Crypto.DecryptAES128(Settings.Default.Login1Passwd, GVar.CRYPT_KEY); ;
            this.chkSavePwd.IsChecked = Settings.Default.Login1PasswdSaved;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // This runs after the window is drawn: an empty id puts focus in the id box, otherwise
            // in the password box.
            if (this.txtUserID.Text == string.Empty)
                this.txtUserID.Focus();
            else
                this.txtPassword.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A blank id does not overwrite the id already saved.
            if (this.txtUserID.Text.Trim() != string.Empty)
                Settings.Default.Login1ID = this.txtUserID.Text;

            // The password is stored encrypted only when the checkbox is ticked; otherwise the
            // saved value is cleared. Settings are saved on every close, whether the login
            // succeeded or not.
            Settings.Default.Login1Passwd = this.chkSavePwd.IsChecked == true ? Crypto.EncryptAES128(this.txtPassword.Password, GVar.CRYPT_KEY) : string.Empty;
            Settings.Default.Login1PasswdSaved = (this.chkSavePwd.IsChecked == true);

            Settings.Default.Save();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(this.btnLogin);
                e.Handled = true;
                return;
            }
        }

        private void txtPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.txtPassword.SelectAll();
        }

        private void txtPassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) // 처음에만 전체선택 된 상태로 바꾸기
        {
            ControlsUtil.PreviewMouseLeftButtonDownCommon(sender, e);
        }

        private void txtPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ControlsUtil.MyMoveFocus(sender, e, false);
        }

        private void btnJoin_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start on a web address opens it in the system's default handler.
            Process.Start("http://www.vendor.example/html/millennium/join.php");
        }
        private void btnFindIdPw_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example//html/millennium/findidpw.php");
        }

        #region class CMemberInfo
        public class CMemberInfo
        {
            public string LoginID { get; set; }
            public bool IsEndDate { get; set; }
            public string EndDay { get; set; }

            public CMemberInfo()
            {
                // By default the membership counts as ended, so the caller sees an ended member
                // unless a successful login overwrites it.
                this.IsEndDate = true;
                this.EndDay = string.Empty;
                this.LoginID = string.Empty;
            }
        }
        #endregion
    }

}
