/*
 * Runs the first login step of the application. On load the window fills the ID and password
 * either from a one-time registry hand-off or from saved user settings. On login it checks the
 * input and posts the credentials to a web login service, then parses the tagged reply into the
 * shared GVar.License state. For a new user it first asks a server to create a database over a TCP
 * socket; for an expired paid licence it makes the user type a confirmation word. A full login
 * calls App.AppInit with the database address and name from the reply, then opens LoginWindow, and
 * every close path saves the settings in Window_Closing.
 */
namespace J3Main
{
    /// <summary>
    /// LoginFirstWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginFirstWindow : System.Windows.Window
    {
        /// <summary>
        /// Sent as the application code to the web login and the database-creation socket, and used
        /// as the suffix of the registry value names read by GetReg.
        /// </summary>
        private const int CS_APP_CODE = 15;
        /// <summary>
        /// Set from the reply's "dbip" and "db" fields by IsLoginOk and passed to AppInit; cleared
        /// at the start of every login attempt so a failed attempt leaves nothing behind.
        /// </summary>
        private string m_dbIP = string.Empty;
        private string m_dbName = string.Empty;
        private string m_UserName = string.Empty;
        /// <summary>
        /// True when the reply's "isnew" field is "1"; it makes IsLoginOk create the database
        /// instead of checking the expiry date.
        /// </summary>
        private bool m_isNewUser;
        /// <summary>
        /// Counts failed IsLoginOk calls for the window's lifetime and is never reset; input
        /// rejected by isValid does not count.
        /// </summary>
        private int m_iTryLoginCount;

        public LoginFirstWindow()
        {
            this.InitializeComponent();
        }

        #region Events
        /// <summary>
        /// Also reached by Enter in the password box and by auto-login in Window_ContentRendered,
        /// so every login takes this path.
        /// </summary>
        private void btnLogin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string inputId = cmbUserID.Text.Trim();
            string inputPasswd = txtPassword.Password.Trim();
            if (this.isValid(inputId, inputPasswd) == false) return;

            if (this.IsLoginOk(inputId, inputPasswd) == false)   // JEGO3C 로그인
            {
                ++m_iTryLoginCount;
                // The first and second failures only move focus back; the third closes the window,
                // which saves the settings.
                if (m_iTryLoginCount >= 3)
                {
                    MjLib.MsgBox.ShowInformation("제한된 암호 입력횟수(3번)를 초과하여 프로그램을 종료합니다.");
                    this.Close();
                }
                else
                {
                    // The password box is disabled while the demo ID "mj" is entered, so focus
                    // goes to the ID box instead.
                    if (txtPassword.IsEnabled)
                        txtPassword.Focus();
                    else
                        cmbUserID.Focus();
                }
                return;
            }

            // The demo ID is kept out of the recent-ID list that Window_Closing saves.
            if (cmbUserID.Text != "mj")
                MjLib.RecentListUtil.Insert(cmbUserID.ItemsSource as System.Collections.Generic.List<string>, cmbUserID.Text);   // 최근 목록에 추가

            // AppInit depends on m_dbIP and m_dbName having been filled by the successful
            // IsLoginOk call just above.
            if (((App)System.Windows.Application.Current).AppInit(this.m_dbIP, this.m_dbName, inputId) == false)   // 로컬DB 사용시에도 실행(backup/restore)
            {
                if (AppOffDbPatch.IsAppUpgrading)
                {
                    var dlg = new Modules.AppUpdate();   // (2019/05/06)
                    dlg.ShowUpdateWindow(this, true);
                }

                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // Closing this window still runs Window_Closing, so the login settings are saved
                // before the next window takes over.
                var loginWindow = new LoginWindow();
                loginWindow.Show();
                this.Close();
            }
        }



        private void txtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Simulates a click so Enter follows the same checks as the button, and marks the
                // key as handled.
                btnLogin.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape closes without logging in; Window_Closing still saves the ID and options.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Selecting everything on focus means typing replaces the stored password instead of
        /// appending to it.
        /// </summary>
        private void txtPassword_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtPassword.SelectAll();
        }

        private void txtPassword_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Modules.ControlsUtil.PreviewMouseLeftButtonDownCommon(sender, e);  // 포커스가 아닌 상태에서 클릭시 전체선택(20.04.01)
        }

        private void txtPassword_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Modules.ControlsUtil.MyMoveFocus(sender, e, false);  // Enter로 다음 컨트롤 이동, Shift+Enter는 역방향 이동
        }

        private void btnJoin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the sign-up page in the system's default browser.
            System.Diagnostics.Process.Start("http://www.ralnetia.example/html/millennium/join.php");
        }

        private void btnFindIdPw_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.ralnetia.example//html/millennium/findidpw.php");
        }

        /// <summary>
        /// The window closes only when the update window reports that the application was updated.
        /// </summary>
        private void btnUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dlg = new Modules.AppUpdate();
            bool isAppUpdated = dlg.ShowUpdateWindow(this, true);
            if (isAppUpdated == false) return;

            this.Close();  // (2019/05/06)
        }
        #endregion Events

        /// <summary>
        /// The demo ID disables the password box and fills in its fixed password; any other ID
        /// re-enables the box but leaves its current text.
        /// </summary>
        private void cmbUserID_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (cmbUserID.Text == "mj")   // 데모ID일경우 
            {
                this.txtPassword.IsEnabled = false;
                txtPassword.Password = "1111";
            }
            else
                this.txtPassword.IsEnabled = true;
        }


        /// <summary>
        /// Reads one-time credentials from the current user's registry under the settings key, from
        /// values named I_ and P_ followed by the app code, e.g. "I_15". It returns true only when
        /// both values exist and are non-empty. When both exist they are deleted whether or not
        /// they are empty, which is why the key is opened writable. When either is missing, or any
        /// exception occurs, it returns false.
        /// </summary>
        private bool GetReg()
        {
            string mySetting = @"SOFTWARE\VB and VBA Program Settings\미진Soft 접속관리자\Options";
            string sId = @"";
            string sPasswd = @"";
            try
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey rSubKey = rkey.OpenSubKey(mySetting, true);
                if (rSubKey == null) return false;

                if (rSubKey.GetValue(@"I_" + CS_APP_CODE.ToString()) == null) return false;
                if (rSubKey.GetValue(@"P_" + CS_APP_CODE.ToString()) == null) return false;
                sId = rSubKey.GetValue(@"I_" + CS_APP_CODE.ToString()).ToString();
                sPasswd = rSubKey.GetValue(@"P_" + CS_APP_CODE.ToString()).ToString();

                if (sId != @"" && sPasswd != @"")
                {
                    this.cmbUserID.Text = sId;
                    this.txtPassword.Password = sPasswd;

                    // Deleting the values makes the hand-off single-use, so the next start falls
                    // back to the saved settings.
                    rSubKey.DeleteValue(@"I_" + CS_APP_CODE.ToString(), true);
                    rSubKey.DeleteValue(@"P_" + CS_APP_CODE.ToString(), true);
                }
                else
                {
                    rSubKey.DeleteValue(@"I_" + CS_APP_CODE.ToString(), true);
                    rSubKey.DeleteValue(@"P_" + CS_APP_CODE.ToString(), true);
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        #region Window event
        /// <summary>
        /// Runs once before the first render. It centres the window, shows the version and makes
        /// typed IDs lowercase. It then loads the credentials, the checkboxes and the recent-ID
        /// list, in that order.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Modules.ControlsUtil.CenterWindowOnPrimaryScreen(this);
            this.lblVer.Content = " Ver." + GVar.AppVer;
            (this.cmbUserID.Template.FindName("PART_EditableTextBox", this.cmbUserID) as System.Windows.Controls.TextBox).CharacterCasing = System.Windows.Controls.CharacterCasing.Lower;   // 20.04.01 검색.소문자
            // Registry credentials take precedence over saved ones; the saved password is
            // decrypted only for IDs other than the demo ID.
            if (GetReg() == false)  // camRegist에서 전달받은 메모리상 정보
            {
                this.cmbUserID.Text = Properties.Settings.Default.Login1ID;
                if (this.cmbUserID.Text != "mj")
                    this.txtPassword.Password = MjLib.Crypto.DecryptAES128(Properties.Settings.Default.Login1Passwd, GVar.CRYPT_KEY);
            }
            this.chkSavePwd.IsChecked = Properties.Settings.Default.Login1PasswdSaved;
            this.chkAutoLogin.IsChecked = Properties.Settings.Default.Login1Auto;
            // This list instance is the one cast back to List<string> in btnLogin_Click and
            // Window_Closing.
            cmbUserID.ItemsSource = MjLib.RecentListUtil.LoadList(Properties.Settings.Default.Login1IdRecent);
        }

        /// <summary>
        /// Runs after the window is first drawn, so focus changes take effect here, and the
        /// auto-login click happens once the window is visible.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)   // 자동로그인처리
        {
            if (cmbUserID.Text == string.Empty)
                cmbUserID.Focus();
            else
                txtPassword.Focus();   // 20.04.01 로그인펑션에서는 포커스이동이 안됨.

            if (this.chkAutoLogin.IsChecked == true)
            {
                btnLogin.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Runs on every close, including the closes after failed logins.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A blank ID box keeps the previously saved ID.
            if (cmbUserID.Text.Trim() != string.Empty)
                Properties.Settings.Default.Login1ID = cmbUserID.Text;
            Properties.Settings.Default.Login1IdRecent = MjLib.RecentListUtil.GetString(cmbUserID.ItemsSource as System.Collections.Generic.List<string>);
            // The password is stored AES-encrypted only when Save password is checked; otherwise
            // the saved value is cleared.
            Properties.Settings.Default.Login1Passwd = (this.chkSavePwd.IsChecked == true) ? MjLib.Crypto.EncryptAES128(this.txtPassword.Password, GVar.CRYPT_KEY) : string.Empty;
            Properties.Settings.Default.Login1PasswdSaved = (this.chkSavePwd.IsChecked == true) ? true : false;
            Properties.Settings.Default.Login1Auto = (this.chkAutoLogin.IsChecked == true) ? true : false;
            Properties.Settings.Default.Save();
        }
        #endregion Window event

        #region Methods
        /// <summary>
        /// Checks the trimmed input in a fixed order: empty ID, numeric first character, demo-ID
        /// confirmation, reserved names, then empty password. Each rejection shows a message,
        /// focuses the offending box and returns false. For example "1abc" fails on the second
        /// check and "admin" on the reserved-name check. The demo ID skips the password check
        /// entirely.
        /// </summary>
        private bool isValid(string uid, string pwd)
        {
            if (uid == string.Empty)
            {
                MjLib.MsgBox.ShowInformation("아이디를 입력해 주십시요.", "아이디 확인");
                cmbUserID.Focus();
                return false;
            }
            else if (MjLib.DataVerify.IsNumeric(uid.Substring(0, 1)) == true)
            {
                MjLib.MsgBox.ShowInformation("아이디의 첫글자는 반드시 영문이어야 합니다.", "아이디 확인");
                cmbUserID.Focus();
                return false;
            }
            else if (uid == "mj")
            {
                if (MjLib.MsgBox.ShowYesNo(@"잠깐!


telvavo 홈페이지에 가입한 ID를 사용하여

접속하시면 고객님의 단독 데이터를 입력하여

사용 할 수 있습니다.


현재 설정된 공용ID(MJ)로 접속하시면

공용 테스트 데이타를 사용합니다.


공용ID로 접속하시겠습니까?", "아이디 확인", true) == System.Windows.MessageBoxResult.No)
                {
                    cmbUserID.Focus();
                    return false;
                }
            }
            else
            {
                // The comparison is case-sensitive; typed IDs are already forced to lowercase by
                // the ID box set up in Window_Loaded.
                switch (uid)
                {
                    case "root":
                    case "admin":
                    case "system":
                        MjLib.MsgBox.ShowInformation(uid + "은(는) 사용할 수 없는 아이디입니다.", "아이디 확인");
                        cmbUserID.Focus();
                        return false;
                }
                if (pwd == string.Empty)
                {
                    MjLib.MsgBox.ShowInformation("비밀번호를 입력해 주십시요.", "비밀번호 확인");
                    txtPassword.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Calls the web login, then copies the reply's fields into GVar.License in a fixed order.
        /// Any integer or date field that fails to parse shows a message, closes the window and
        /// returns false. After that, a new user gets a database created, and an existing user gets
        /// the expiry warning or the expired-licence confirmation.
        /// </summary>
        private bool IsLoginOk(string uid, string upwd)
        {
            this.m_dbIP = string.Empty;
            this.m_dbName = string.Empty;
            this.m_UserName = string.Empty;
            this.m_isNewUser = false;
            // 가입이 안되어 있으면 프로그램을 종료시킨다.
            int iTmpVal, appCode = CS_APP_CODE;
            string strResult;
            int errno;

            if (this.GetRegistrationInfo(uid, upwd, appCode, out strResult, out errno) == false) {
                // errno is non-zero only when an "[err]" reply carries both a msg and a numeric cd
                // field; every other failure leaves it 0 and so closes the window.
                if (errno != 1)  // web error가 아니면 종료
                    this.Close();
                return false;
            }

            m_dbIP = Modules.NetUtil.WebResultParseData(strResult, "dbip");
            m_dbName = Modules.NetUtil.WebResultParseData(strResult, "db");
            GVar.License.RegisterDbIp = this.m_dbIP;
            GVar.License.RegisterDbName = this.m_dbName;
                m_UserName = Modules.NetUtil.WebResultParseData(strResult, "uname");
            m_isNewUser = Modules.NetUtil.WebResultParseData(strResult, "isnew") == "1" ? true : false;
            GVar.License.IsDemoUser = Modules.NetUtil.WebResultParseData(strResult, "demo") == "1" ? true : false;
            GVar.License.RegisterID = uid;
            GVar.License.RegisterName = Modules.NetUtil.WebResultParseData(strResult, "uname");

            // Each parse helper closes the window itself on failure, so a false here needs no
            // further handling.
            if (this.WebResultParseDataToInt(strResult, "regusr", "유저수", out iTmpVal) == false) return false;
            GVar.License.UserLicenseNum = iTmpVal;

            if (this.WebResultParseDataToInt(strResult, "dbmax", "DB허용량", out iTmpVal) == false) return false;
            GVar.License.MaxDbSize = iTmpVal;

            if (this.WebResultParseDataToInt(strResult, "dbcur", "DB사용량", out iTmpVal) == false) return false;
            GVar.License.CurDbSize = iTmpVal;

            System.DateTime temp;
            if (this.WebResultParseDataToDate(strResult, "edate", "만료일자", out temp) == false) return false;
            GVar.License.ExpirationDate = temp;

            // The fee is kept locally and used only in the payment part of the expiry warning.
            int fee;
            if (this.WebResultParseDataToInt(strResult, "fee", "사용요금", out iTmpVal) == false) return false;
            fee = iTmpVal;

            if (this.WebResultParseDataToInt(strResult, "eord", "온라인 주문서 사용자수", out iTmpVal) == false) return false;
            GVar.License.SmartOrderLicenseNum = iTmpVal;

            GVar.License.SetLicenseOptions(Modules.NetUtil.WebResultParseData(strResult, "opt"));

            if (m_isNewUser)
            {
                MjLib.MsgBox.ShowInformation(m_UserName + @"님 본 소프트웨어를 사용하여 주셔서 감사합니다.
고객님께서 사용할 데이터베이스를 자동으로 생성 및 준비합니다.
생성시 데모버전(체험판)으로 등록되며,【15일】
동안 무료사용 가능합니다.

- 데모 사용기한이 지나면 자동으로 접속이 차단됩니다.
- 데모 사용기한이 지나도 자료는 최종접속일 + 15일까지 보관되었다가,
 자동 삭제 됩니다.
- 기간내 정식 사용자로 등록시 자료를 계속해서 사용 가능합니다.

※ 동시 접속 제한수는【2명】입니다.

기타 문의사항은【1500-0000】으로 전화주세요.");  //.... 체험서버 운영 안내

                // A new user's login stops here if the database cannot be created on the server
                // given by dbip, using port 10085.
                if (this.CreateNewDB(this.m_dbIP, 10085, uid, upwd) == false) return false;
            }
            else
            {
                // The warning shows when the expiry date is between today and five days ahead,
                // inclusive; an expiry three days after today gives ts.Days = 3, and an expiry of
                // today gives 0.
                if (GVar.License.ExpirationDate >= System.DateTime.Today)
                {
                    if (GVar.License.ExpirationDate <= System.DateTime.Today.AddDays(5))
                    {
                        var ts = GVar.License.ExpirationDate - System.DateTime.Today;
                        string strMessage = "사용기한이 얼마남지 않았습니다.\n\n"
                                    + GVar.License.ExpirationDate.ToString("yyyy-MM-dd (dddd)") + " 24:00에 사용기한이 만료됩니다.\n\n"
                                    + "남은일수: " + ts.Days + "일\n\n" +
@"-----------------------------------------------

만료일까지 서버이용료가 납부되지 않을시

만료일 5일후 사용이 중지 될 예정입니다.
(체험판 사용 유저는 만료일 다음날 바로 중단됩니다.)

사용 만료일까지 꼭 납부해주세요~

-----------------------------------------------

";
                        // Payment details are added only for users who are not demo users.
                        if (!GVar.License.IsDemoUser)
                            strMessage += "사용요금: 매월 " + $"{fee:#,##0}원\n\n" +
                            "입금계좌: 농협 000-0000-0000-00 홍길동(telvavo)\n\n";
                        strMessage += "문의전화: 1500-0000";
                        MjLib.MsgBox.ShowInformation(strMessage);
                    }
                }

                // Applies only to non-demo users past expiry; the hdate field gives the stop date,
                // and the message shows the days left until it.
                if (GVar.License.IsDemoUser == false && GVar.License.ExpirationDate < System.DateTime.Today)
                {
                    if (this.WebResultParseDataToDate(strResult, "hdate", "만료 연장일자", out temp) == false)
                        return false;
                    System.DateTime hDate = temp;
                    var ts = (hDate - System.DateTime.Today);
                    string msg = @"서버이용료 사용기한이 만료되었습니다.
만료일자: " + GVar.License.ExpirationDate.ToString("yyyy-MM-dd") + @"

" + ts.Days + @"일 후 사용이 중지 될 예정입니다.(중지일자: " + hDate.ToString("yyyy-MM-dd") + @")
사용 중지일까지 꼭 납부해주세요.

-----------------------------------------------

입금계좌: 농협 000-0000-0000-00 홍길동(telvavo)

문의전화: 1500-0000

-----------------------------------------------

고객님의 확인을 위해 아래 입력란에

""만료확인"" 을 입력후 [확인]버튼을 누르면 실행됩니다.";
                    string errMsg = @"잘못 입력하였습니다.

정확하게 ""만료확인""을 입력해 주시기 바랍니다.";
                    string sRes = MjWpfForms.InputBox.Show(this, msg, string.Empty, "만료확인");
                    // The loop repeats until the trimmed input matches the confirmation word; a
                    // null result ends it and is treated as a refusal.
                    while (sRes != null)
                    {
                        if (sRes.Trim() == "만료확인") break;
                        sRes = MjWpfForms.InputBox.Show(this, errMsg, string.Empty, "만료확인");
                    }
                    // A refusal closes the window and fails the login.
                    if (sRes == null)
                    {
                        this.Close();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Posts the app code, credentials, PC name, local IP, version, OS number and screen size
        /// as form fields, using UTF-8 both ways. A wait cursor and dialog are shown while the
        /// blocking call runs. Only a reply starting with "[ok]" succeeds; otherwise the message is
        /// shown and false is returned.
        /// </summary>
        private bool GetRegistrationInfo(string uid, string upwd, int csAppCode, out string result, out int errno)
        {
            result = string.Empty;
            errno = 0;
            // The screen size is sent as width x height, for example "1920x1080".
            string scr = $"{System.Windows.SystemParameters.PrimaryScreenWidth}x{System.Windows.SystemParameters.PrimaryScreenHeight}";
            string v = $"{GVar.AppVer}/{3}";   // 서버에서 파싱가능하도록
            string postData = $"&appcode={csAppCode}&uid={uid}&passwd={upwd}&pcname={GVar.MyPC.MyComputerName}&pvip={GVar.MyPC.LocalIPAddress}&appver={v}&os={(int)GVar.MyPC.OS}&scr={scr}";   // v18.04.09 os정보 전송
            this.Cursor = System.Windows.Input.Cursors.Wait;
            MjWpfForms.WaitDialog waitDlg = new MjWpfForms.WaitDialog(this, "회원등록여부를 확인중입니다. 잠시만 기다려주세요...");
            result = J3Main.Modules.NetUtil.GetWebPostResult("http://was.ralnetia.example/login/cs_login.php", postData, System.Text.Encoding.UTF8, System.Text.Encoding.UTF8);
            waitDlg.Close();
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            if (result.StartsWith("[ok]") == false) {
                string msg;
                if (result.StartsWith("[err]"))
                {
                    // An "[err]" reply without a msg field shows the whole raw reply and leaves
                    // errno at 0.
                    msg = Modules.NetUtil.WebResultParseData(result, "msg");
                    if (msg == string.Empty) msg = result;
                    else int.TryParse(Modules.NetUtil.WebResultParseData(result, "cd"), out errno);
                }
                else
                    msg = result;
                MjLib.MsgBox.ShowInformation(msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one field from the reply and parses it as an integer. On failure it shows the
        /// title with the raw value, closes the window and returns false, leaving iVal at 0.
        /// </summary>
        private bool WebResultParseDataToInt(string resultAllText, string skey, string title, out int iVal)
        {
            string sval = Modules.NetUtil.WebResultParseData(resultAllText, skey);
            if (int.TryParse(sval, out iVal) == false)
            {
                MjLib.MsgBox.ShowExclamation(string.Format("{0} 형식 오류!\n{0}: {1}", title, sval));
                this.Close();
                return false;
            }

            return true;
        }


        /// <summary>
        /// Same as the integer helper, but parses a date with DateTime.TryParse under the current
        /// culture.
        /// </summary>
        private bool WebResultParseDataToDate(string resultAllText, string skey, string title, out System.DateTime _date)
        {
            string sval = Modules.NetUtil.WebResultParseData(resultAllText, skey);
            if (System.DateTime.TryParse(sval, out _date) == false)
            {
                MjLib.MsgBox.ShowExclamation(string.Format("{0} 형식 오류!\n{0}: {1}", title, sval));
                this.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a TCP connection and sends ASCII text "/1;code;uid;passwd", then reads the reply
        /// with a single Read of at most 256 bytes. It succeeds only when the reply is exactly "1";
        /// any other reply shows an error and closes the window. A thrown exception is reported
        /// through GMod.ExceptionCommon without closing the window, and the finally block always
        /// restores the cursor.
        /// </summary>
        private bool CreateNewDB(string server, int port, string uid, string passwd)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient(server, port);
                string postData = $"/1;{CS_APP_CODE};{uid};{passwd}";
                byte[] data = System.Text.Encoding.ASCII.GetBytes(postData);
                System.Net.Sockets.NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);  // Send the data
                string responseData = string.Empty;
                data = new byte[256];

                // Receive the TcpServer.response.
                MjWpfForms.WaitDialog waitDlg = new MjWpfForms.WaitDialog(this, "신규 DB 생성중입니다. 잠시만 기다려 주십시요.");
                // Blocks until the server answers, which is why the wait dialog is opened just
                // before the read.
                int bytes = stream.Read(data, 0, data.Length);  // Buffer to store the response bytes.
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bytes);
                waitDlg.Close();

                // Close everything.
                stream.Close();
                client.Close();

                if (responseData != "1")
                {
                    MjLib.MsgBox.ShowError("데이터베이스 생성을 실패하였습니다.\n당사 고객센터로 문의바랍니다.(☏1500-0000)");
                    this.Close();
                    return false;
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                GMod.ExceptionCommon(e, "신규유저 DB생성 실패!(소켓오류:" + e.ErrorCode + ")");
                return false;
            }
            catch (System.Exception e)
            {
                GMod.ExceptionCommon(e, "신규유저 DB생성 실패!");
                return false;
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            return true;
        }
        #endregion Methods
    }
}
