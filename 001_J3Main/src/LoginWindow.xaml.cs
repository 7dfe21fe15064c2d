/*
 * Handles sign-in and the license gate for the application. On load it restores the saved ID,
 * password and recent-ID list from user settings, then runs a registration check that may close
 * the window before anyone logs in. Login, by button or Enter in the password box, looks up an
 * active employee in an active office by ID and SHA-256 password hash and loads that user through
 * GMod. It then records the ID in the recent list and replaces this window with MainWindow.
 * Window_Closing writes the fields back to settings, keeping the password AES-encrypted only when
 * the save box is ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.Common;
using System.IO;
using System.Diagnostics;
using MjLib;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Properties;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// LoginWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginWindow : System.Windows.Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is written back, so the empty check, the login query and the recent
            // list all see the ID without surrounding spaces.
            cmbUserID.Text = cmbUserID.Text.Trim();

            if (cmbUserID.Text == string.Empty)
            {
                System.Windows.MessageBox.Show("아이디를 입력해 주십시요.");
                cmbUserID.Focus();

                return;
            }

            // IsLoginOk returns false for a missing row, a failed query or a failed user load, so
            // this one message covers all three cases.
            if (!IsLoginOk())
            {
                System.Windows.MessageBox.Show("아이디와 암호가 일치하지 않거나, 사용중단 된 아이디 또는 사업장입니다.\n\n" +
                                               "※ 최초 접속인 경우, 아이디는 ADMIN 이며 암호는 비우고 엔터키를 치세요.",
                                               "로그인 실패");

                txtPassword.Focus();
                return;
            }
            
            // The ID joins the recent list only after a successful login; Window_Closing later
            // turns that list into the saved setting.
            RecentListUtil.Insert(cmbUserID.ItemsSource as List<string>, cmbUserID.Text);
            // MainWindow is shown first and then this window closes, which also runs
            // Window_Closing and saves the login fields.
            MainWindow OP = new MainWindow();
            OP.Show();
            this.Close();
        }

        /// <summary>
        /// Builds a query matching login_id and the stored password hash, restricted to rows where
        /// neither the employee nor its office is hidden. It reads the first row's code and hands
        /// it to GMod.LoadLoginUserInfo, whose result becomes the login result.
        /// </summary>
        private bool IsLoginOk()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append("SELECT e.code FROM employees e");
            sql.Append(" INNER JOIN offices o ON e.ocode = o.code");
            sql.Append(" WHERE e.hidden=0");
            sql.Append(" AND o.hidden=0");
            // The ID goes through AddSlashes before being placed in the quoted literal; the
            // password itself is never sent, only its SHA-256 hash.
            sql.AppendFormat(" AND e.login_id = '{0}'", GVar.Db.AddSlashes(cmbUserID.Text));
            sql.AppendFormat(" AND e.login_passwd = '{0}'", Crypto.GetSHA256Hash(txtPassword.Password));

            string sCmd = sql.ToString();

            DbDataReader dr;

            // A query that cannot run counts as a failed login.
            if (!GVar.Db.ExecuteReader(sCmd, out dr, true))
            {
                return false;
            }

            if (!dr.Read())
            {
                dr.Close();
                return false;
            }

            // Only the first matching row is used, and the cast requires the code column to come
            // back as an int.
            int nCode = (int)dr["code"];

            dr.Close();

            return GMod.LoadLoginUserInfo(nCode);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = string.Format("{0} {1}", ApplicationDetails.ProductName, Title);

            ControlsUtil.CenterWindowOnPrimaryScreen(this);

            lblVer.Content = "Ver." + GVar.AppVer;

            // The editable text box inside the ComboBox template is found by its part name so that
            // typed IDs are forced to upper case.
            TextBox txtEdit = cmbUserID.Template.FindName("PART_EditableTextBox", cmbUserID) as TextBox;
            txtEdit.CharacterCasing = CharacterCasing.Upper;

            cmbUserID.Text = J3Main.Properties.Settings.Default.Login2ID;
            // The saved password is decrypted with the shared key; when saving was off,
            // Window_Closing stored an empty string here.
            txtPassword.Password = Crypto.DecryptAES128(Settings.Default.Login2Passwd, GVar.CRYPT_KEY);
            chkSavePwd.IsChecked = J3Main.Properties.Settings.Default.Login2PasswdSaved;

            cmbUserID.ItemsSource = RecentListUtil.LoadList(Settings.Default.Login2IdRecent);

            // The registration check runs after the saved login is in the fields: when it fails it
            // closes the window, and Window_Closing then saves those fields back unchanged.
            GetRegistrationInfo();
        }

        /// <summary>
        /// Focus goes to the ID box when no ID was restored, otherwise to the password box so a
        /// returning user only types the password.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (cmbUserID.Text == string.Empty)
            {
                cmbUserID.Focus();
            }
            else
            {
                
                txtPassword.Focus();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A blank ID leaves the previously saved ID in place rather than clearing it.
            if (cmbUserID.Text.Trim() != string.Empty)
            {
                J3Main.Properties.Settings.Default.Login2ID = cmbUserID.Text;
            }

            J3Main.Properties.Settings.Default.Login2IdRecent = RecentListUtil.GetString(cmbUserID.ItemsSource as List<string>);

            // The password is persisted only while the save box is ticked; unticking it stores an
            // empty string and so erases any earlier saved password.
            J3Main.Properties.Settings.Default.Login2Passwd =
                (chkSavePwd.IsChecked == true) ? Crypto.EncryptAES128(txtPassword.Password, GVar.CRYPT_KEY) : string.Empty;

            J3Main.Properties.Settings.Default.Login2PasswdSaved = (chkSavePwd.IsChecked == true);

            J3Main.Properties.Settings.Default.Save();

            // Resets the input method to native conversion mode as the window closes.
            System.Windows.Input.InputMethod.Current.ImeConversionMode = ImeConversionModeValues.Native;
        }


        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter raises the Login button's Click event as if it were clicked; marking it
            // handled stops further processing of the key.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnLogin.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void txtPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtPassword.SelectAll();
        }

        private void txtPassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlsUtil.PreviewMouseLeftButtonDownCommon(sender, e);
        }

        private void txtPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ControlsUtil.MyMoveFocus(sender, e, false);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            AppUpdate au = new AppUpdate();

            // The login window closes only when ShowUpdateWindow reports true.
            if (!au.ShowUpdateWindow(this, true)) return;

            this.Close();
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
        }

        #region 프로그램 등록 관리시스템
        private void GetRegistrationInfo()
        {
            // When PrevCheck fails, Close is called, but execution continues and
            // SetLicenseOptions_MDB still runs afterwards.
            if (!PrevCheck())
            {
                Close();
            }
            
            GVar.License.SetLicenseOptions_MDB();
        }

        /// <summary>
        /// An empty stored serial sends the check down the demo path in ChkDemoEnd. Otherwise the
        /// stored serial must equal the one derived from the current app version, or the user must
        /// register through RegManageWindow and leave it no longer marked as a demo user.
        /// </summary>
        private bool PrevCheck()
        {
            string sSerialNumber = string.Empty;
            string sSavedSerialNumber = string.Empty;
            string sTmp = string.Empty;

            sSavedSerialNumber = GVar.ConfigDB.GetValue("Serialnum", "", false).ToString();

            if (sSavedSerialNumber == "")
            {
                return ChkDemoEnd();
            }
            else
            {
                sTmp = GVar.ConfigDB.GetValue("BRegistration", "0", false).ToString();
            }

            sSerialNumber = GetSerialNumber(6786700);

            if (sSavedSerialNumber != sSerialNumber)
            {
                // No ends the check with false; Yes opens the registration dialog, and the check
                // passes only if IsDemoUser is false once the dialog closes.
                if (MsgBox.ShowYesNo(@"제품버전과 인증번호가 일치하지 않습니다!

제품버전에 맞는 인증번호를 입력하시겠습니까?", "제품등록 관리자", false) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                else
                {
                    RegManageWindow l_rm = new RegManageWindow(RegManageWindow.RegMode.BASIC, false) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
                    l_rm.ShowDialog();
                    if (GVar.License.IsDemoUser)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // A matching serial marks the session as non-demo without showing any dialog.
                GVar.License.IsDemoUser = false;
            }

            return true;
        }
        /// <summary>
        /// Enforces two demo limits, each of which can prompt registration in the same run. The
        /// first is more than 15 days since the first-use day recorded in the config store. The
        /// second is 200 or more combined rows in sale_d and buy_d.
        /// </summary>
        private bool ChkDemoEnd()
        {
            string sChkDay = string.Empty;
            string sTmp = string.Empty;
            double dRecordCnt = 0;

            sChkDay = GVar.ConfigDB.GetValue("UseDay", "", false);
            
            // On the first demo run no day is stored yet, so today is saved in yyyy-MM-dd form and
            // becomes the start of the trial.
            if (sChkDay == "")
            {
                sChkDay = DateTime.Today.ToString("yyyy-MM-dd");
                GVar.ConfigDB.SetValue("UseDay", sChkDay);
            }

            DateTime dtChkDay = Convert.ToDateTime(sChkDay);
            DateTime dtToday = DateTime.Today;

            TimeSpan ts = dtToday - dtChkDay;

            double dDiffDays = ts.TotalDays;

            // The comparison uses whole days, since both values are midnight dates; 15 days after
            // the stored day still passes, and 16 days triggers the expiry prompt.
            if (dDiffDays > 15)
            {
                if (MsgBox.ShowYesNo("데모버전 사용기간이 만료되었습니다!\n\n정품등록을 하시겠습니까?", "제품등록 관리자", false) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                else
                {
                    RegManageWindow l_rm = new RegManageWindow(RegManageWindow.RegMode.BASIC, false) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
                    l_rm.ShowDialog();
                    if (GVar.License.IsDemoUser)
                    {
                        return false;
                    }
                }
            }

            // Both counts are parsed from ExecuteScalar's string result and added. For example,
            // 120 sales rows plus 40 purchase rows gives 160, which only shows the warning; 150
            // rows or fewer shows nothing.
            sTmp = "select count(*) as cnt from sale_d";
            dRecordCnt = double.Parse(GVar.Db.ExecuteScalar(sTmp, false));
            sTmp = "select count(*) as cnt from buy_d";
            dRecordCnt += double.Parse(GVar.Db.ExecuteScalar(sTmp, false));

            if (dRecordCnt >= 200)
            {
                if (MsgBox.ShowYesNo("등록된 매입,매출자료수가 200건이 넘어 데모버전 사용이 만료되었습니다!\n\n정품등록을 하시겠습니까?", "제품등록 관리자", false) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                else
                {
                    RegManageWindow l_rm = new RegManageWindow(RegManageWindow.RegMode.BASIC, false) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
                    l_rm.ShowDialog();
                    if (GVar.License.IsDemoUser)
                    {
                        return false;
                    }
                }
            }
            else if (dRecordCnt > 150)
            {
                System.Windows.MessageBox.Show("현재 등록된 매입,매출자료수는" + dRecordCnt.ToString() + "건 입니다.\n\n" +
                    "등록건수가 200건이상이 되면 데모버전 사용이 만료됩니다.", "확인");
            }

            return true;
        }

        /// <summary>
        /// Derives the expected serial from the key and the app version. With key K and version
        /// 1.5, the minor part pads to "05", giving 0.05, and the result is Math.Round(K * 0.05 + K
        /// * 1) as a string. With version 1.12 the fraction is 0.12 instead.
        /// </summary>
        private string GetSerialNumber(object _fKey)
        {
            string fGetSerialNumber = string.Empty;
            
            string fxVersion = string.Empty;
            string fyVersion = string.Empty;
            string[] Versions;

            try
            {
                Versions = GVar.AppVer.Split(new char[] { '.' });
                fxVersion = Versions[0];
                
                // Padding to two digits makes minor version 5 count as 0.05 rather than 0.5.
                fyVersion = Versions[1].PadLeft(2, '0');
                
                double fy2 = double.Parse("0." + fyVersion);

                double ffxVer = double.Parse(_fKey.ToString()) * fy2;
                ffxVer = double.Parse(ffxVer.ToString()) + (double.Parse(_fKey.ToString()) * double.Parse(fxVersion));

                fGetSerialNumber = Math.Round(double.Parse(ffxVer.ToString())).ToString();
            }
            catch (Exception e)
            {
                // Any parse or index failure, such as a version string with no dot, is shown to
                // the user, and an empty string is returned.
                System.Windows.MessageBox.Show(e.Message, "Reg Receive Error!");
                return fGetSerialNumber;
            }

            return fGetSerialNumber;
        }
        #endregion
        #region DB인증
        /// <summary>
        /// Asks ModDBKey.CheckOnlineCert to confirm the stored member ID and cert key. A result of
        /// -1 or 0 counts down cntstop, 1 adopts the returned ID and key, and 2 returns false. Any
        /// other result falls through to true.
        /// </summary>
        private bool DBConfirm()
        {
            string sRegMem;
            string sSavedRegMem;            

            sRegMem = GVar.ConfigDB.GetValue("mjmemberid", "", false).ToString();
            int nCert = int.Parse(GVar.ConfigDB.GetValue("certkey", "0", false).ToString());
            sSavedRegMem = sRegMem;
            int nSavedCert = nCert;
            string ls;
            int nKey;
            int nR;
            int nRe = ModDBKey.CheckOnlineCert(53, sRegMem, nCert, out ls, out nKey);

            //정상적인 요청이 아닌 무조건 차단
            if (nRe == -1 || nRe == 0)
            {
                // cntstop defaults to 20 and loses one per failed run. With the default, the first
                // failure stores 19 and the message says 19 runs remain; once it reaches 0 the
                // member ID is cleared and the check returns false.
                if (
                        int.Parse(GVar.ConfigDB.GetValue("cntstop", System.Convert.ToString(20), false).ToString()) <= 0
                    )
                {
                    GVar.ConfigDB.SetValue("mjmemberid", System.Convert.ToString(""));
                    sRegMem = "";

                    System.Windows.MessageBox.Show("정상적인 인증을 거치지 않아 차단되었습니다.", "확인");

                    return false;
                }
                else
                {
                    nR = int.Parse(GVar.ConfigDB.GetValue("cntstop", System.Convert.ToString(20), false).ToString());
                    nR--;
                    GVar.ConfigDB.SetValue("cntstop", System.Convert.ToString(nR));

                    System.Windows.MessageBox.Show("데이터베이스 인증에 실패했습니다.(ID:" + ls + ")\n\n"+
                        "다른 pc에서 데이터베이스가 이미 인증된 것으로 감지되어\n\n"+
		                "해당 데이터베이스는 인증에 실패하였습니다.\n\n"+
                        "본 소프트웨어는 구매한 제품 수 만큼 사용 가능하며\n\n"+
                        "여러pc에 허용 제품 수 이상 설치하여 사용하실 수 없습니다.\n\n"+
                        "앞으로 " + System.Convert.ToString(nR) + "회 실행 후 자동 차단됩니다.\n\n"+
		                "차단되기 전에 당사로 연락하여 인증을 확인하세요.\n\n문의전화: 1500-0000", "확인");

                    // The ID returned by the check is saved here, and this branch then goes on to
                    // return true while runs remain.
                    GVar.ConfigDB.SetValue("mjmemberid", ls);
                    
                }
            }
            //인증 정상인 경우
            else if (nRe == 1)
            {
                // On success the returned ID and key replace the stored ones, and cntstop is reset
                // to 20 if any failures had lowered it.
                sRegMem = ls;
                nCert = nKey;
                nR = int.Parse(GVar.ConfigDB.GetValue("cntstop", System.Convert.ToString(20), false).ToString());
                if (nR < 20)
                {
                    GVar.ConfigDB.SetValue("cntstop", System.Convert.ToString(20));
                }

                if (sSavedRegMem != sRegMem)
                {
                    // A changed member ID launches the helper executable beside the app with the
                    // product number and ID as arguments; if that file is missing, the check
                    // fails.
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "AppAssistNet.exe"))
                    {
                        Process.Start(AppDomain.CurrentDomain.BaseDirectory + "AppAssistNet.exe", "/rgs2" + ";p=" + System.Convert.ToString(53) + ";i=" + sRegMem);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("AppAssistNet.exe 파일을 찾을 수 없습니다.\n\n데이터베이스 인증을 위한 필수 파일입니다.", "확인");
                        return false;
                    }
                }

            }
            else if (nRe == 2)
            {
                return false;
            }

            if (sSavedRegMem != sRegMem)
            {
                GVar.ConfigDB.SetValue("mjmemberid", sRegMem);
            }

            // A changed cert key is stored twice, under certkey and under a key suffixed with the
            // product number.
            if (nSavedCert != nCert)
            {
                GVar.ConfigDB.SetValue("certkey", System.Convert.ToString(nCert));
                GVar.ConfigDB.SetValue("certkey_" + System.Convert.ToString(53), System.Convert.ToString(nCert));
            }
            return true;
        }
        #endregion
    }
}
