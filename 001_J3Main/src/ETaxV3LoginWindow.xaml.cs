/*
 * Shows a login dialog for an electronic tax invoice service. On load it restores a remembered ID
 * and password from a per-form user configuration store, and it writes them back as the save
 * checkboxes and a successful login allow. The password is stored only as Base64 text of data
 * protected for the current Windows user. Login is handed to ModETax_OpenNet.ETAX_V3_Init, and the
 * dialog returns true only when that call succeeds.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using System.Data;
using MjLib;
using MjLib.DB;
using MjWpfForms;
using MjWpfControls;
using J3Main.BaseClasses;

namespace J3Main
{
    /// <summary>
    /// ETaxV3LoginWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ETaxV3LoginWindow : Window
    {
        /// <summary>
        /// Per-form configuration created in the constructor under the class name; the load, click
        /// and closing handlers all read or write through it.
        /// </summary>
        IConfigManager m_cfgForm;

        public ETaxV3LoginWindow()
        {
            InitializeComponent();

            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load handling rejects the window, it closes at once and none of the
            // fields below are filled.
            if (GMod.WindowLoadedCommon(this, this.m_cfgForm) == false) { this.Close(); return; }

            this.wb1.Navigate(new Uri("http://ralnetia.co/html/millennium/programbanner/etaxnotice.php"));

            // Flags are stored as bool text, and a missing key defaults to False. Only the exact
            // text False leaves the box unchecked; any other value, including the empty text of a
            // null IsChecked, counts as checked.
            if (this.m_cfgForm.GetValue("chkSaveId", false.ToString()) == false.ToString())
            {
                this.chkSaveId.IsChecked = false;
            }
            else
            {
                this.chkSaveId.IsChecked = true;
                this.txtUserID.Text = this.m_cfgForm.GetValue("txtUserID", "");
            }

            if (this.m_cfgForm.GetValue("chkSavePwd", false.ToString()) == false.ToString())
            {
                this.chkSavePwd.IsChecked = false;
            }
            else
            {
                this.chkSavePwd.IsChecked = true;
                // The stored password is unprotected before it is shown; an empty value comes back
                // unchanged.
                this.txtPassword.Password = UnprotectPassword(this.m_cfgForm.GetValue("txtPassword", ""));
            }

            this.txtUserID.Focus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, this.m_cfgForm);
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtUserID.Text == "")
            {
                MessageBox.Show("아이디를 입력해 주세요");
                this.txtUserID.Focus();
                return;
            }

            if (this.txtPassword.Password == "")
            {
                MessageBox.Show("비밀번호를 입력해 주세요");
                this.txtPassword.Focus();
                return;
            }

            string userID = this.txtUserID.Text;
            string password = this.txtPassword.Password;

            // The ID is written before the login attempt, so it stays saved even if the attempt
            // fails. The password below is saved only after ETAX_V3_Init returns true.
            if (this.chkSaveId.IsChecked == true)
                this.m_cfgForm.SetValue("txtUserID", userID);

            if (ModETax_OpenNet.ETAX_V3_Init(userID, password, this.Owner) == true)
            {
                if (this.chkSavePwd.IsChecked == true)
                    this.m_cfgForm.SetValue("txtPassword", ProtectPassword(password));

                // Setting DialogResult closes the dialog and reports success to the caller. On
                // failure the window stays open.
                this.DialogResult = true;
            }

            return;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes for the current Windows user with no extra entropy, then
        /// Base64-encodes them so they can be stored as text. Only the same user account can
        /// reverse this.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            byte[] data = Encoding.UTF8.GetBytes(password);
            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reverses ProtectPassword. Text that is not valid Base64, or that cannot be decrypted
        /// under this user, is returned as is instead of throwing.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
                return stored;

            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        #region << 버튼 이벤트 >>

        /// <summary>
        /// 도움말
        /// </summary>
        private void btnHelpPage_Click(object sender, RoutedEventArgs e)
        {
            string url = "http://ralnetia.co/html/millennium/programbanner/etaxinfo.php";
            System.Diagnostics.Process.Start(url);

            return;
        }

        /// <summary>
        /// 충전 페이지
        /// </summary>
        private void btnCharge_Click(object sender, RoutedEventArgs e)
        {
            // Opens the first provider's charge page when that radio button is checked; in every
            // other case it opens the second provider's page.
            if (this.rdoTaxKind_Mj.IsChecked == true)
            {
                string url = "http://ralnetia.co/html/millennium/buyservice2.php";
                System.Diagnostics.Process.Start(url);
            }
            else
            {
                string url = "http://www.trusbill.or.kr/use/use3.jsp";
                System.Diagnostics.Process.Start(url);
            }

            return;
        }
        private void btnCertRgst_Click(object sender, RoutedEventArgs e)
        {
            string serverIP = ModETax_OpenNet.EBILL_DB_HOST;

            // The certificate registration page is served on port 7000 of the host named by
            // EBILL_DB_HOST.
            string url = "http://" + serverIP + ":7000/applet.jsp";
            System.Diagnostics.Process.Start(url);

        }


        #endregion




        private void chkSaveId_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox state is saved on each click, whether or not a login follows.
            this.m_cfgForm.SetValue("chkSaveId", this.chkSaveId.IsChecked.ToString());
        }

        private void chkSavePwd_Click(object sender, RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkSavePwd", this.chkSavePwd.IsChecked.ToString());
        }


        #region << 라디오 버튼 체크 변경시 >>

        /// <summary>
        /// 매직라인 선택
        /// </summary>
        private void rdoTaxKind_Mj_Click(object sender, RoutedEventArgs e)
        {

            // Acts only once this button is checked: it shows the first panel and the certificate
            // button and hides the second panel.
            if (this.rdoTaxKind_Mj.IsChecked == true)
            {
                this.btnCertRgst.Visibility = Visibility.Visible;
                this.grd_view1.Visibility = Visibility.Visible;
                this.grd_view2.Visibility = Visibility.Collapsed;
            }

            return;
        }
        
        /// <summary>
        /// 트러스빌 선택
        /// </summary>
        private void rdoTaxKind_Tr_Click(object sender, RoutedEventArgs e)
        {
            // Does the reverse of the first handler: it hides the certificate button and first
            // panel and shows the second panel.
            if (this.rdoTaxKind_Tr.IsChecked == true)
            {
                this.btnCertRgst.Visibility = Visibility.Collapsed;
                this.grd_view1.Visibility = Visibility.Collapsed;
                this.grd_view2.Visibility = Visibility.Visible;
            }

            return;
        }

        #endregion

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Enter in the password box raises the login button's Click event, so the
                // same checks and login path run. Marking the event handled stops the key from
                // going any further.
                this.btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }
    }
}
