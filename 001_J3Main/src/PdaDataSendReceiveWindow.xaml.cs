/*
 * A WPF window that moves data between this PC and a Windows Mobile handheld over RAPI. It creates
 * local work folders, checks the registry for .NET Framework 3.5 and SQL Server Compact 3.5, and
 * restores saved option settings. Export builds a fresh SQL CE database file on the PC, fills it,
 * backs up the device's current copy, then uploads the new file. The shared `rapi` connection is
 * opened and closed around each device operation. Progress goes to an on-screen list and a daily
 * log file through AddLog.
 */
using Microsoft.Win32;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace J3Main
{
    public partial class PdaDataSendReceiveWindow : Window
    {
        /// <summary>
        /// Walks the device's window list remotely; TaskIsRunning calls it with GetWindow_Cmd
        /// values to go from one window to the next.
        /// </summary>
        [DllImport("rapi.dll", SetLastError = true)]
        internal static extern System.IntPtr CeGetWindow(System.IntPtr hWnd, GetWindow_Cmd uCmd);
        /// <summary>
        /// Copies a device window's title into the caller's StringBuilder, at most nMaxCount
        /// characters.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int CeGetWindowText(System.IntPtr hWnd, System.Text.StringBuilder name, int nMaxCount);

        /// <summary>
        /// Local working folders under the application's startup folder; InitControls creates all
        /// three if they are missing.
        /// </summary>
        string pda_workPath = System.Windows.Forms.Application.StartupPath + "\\PDA_WORK";
        string pda_LogsPath = System.Windows.Forms.Application.StartupPath + "\\PDA_WORK\\Logs";
        string pda_RollbackPath = System.Windows.Forms.Application.StartupPath + "\\PDA_WORK\\Rollback";

        /// <summary>
        /// Path of the SQL CE file built on the PC; it is set to PDA_WORK\dbMain.sdf each time
        /// SendToPda runs.
        /// </summary>
        string pcSdfFile = string.Empty;
        /// <summary>
        /// Default device paths; SendToPda replaces both with paths under the folder reported by
        /// the registration helper before any transfer.
        /// </summary>
        string pdaSdfFile = @"\Program Files\MJPDAL3\DBS\dbMain.sdf";
        string pdaSdfDirectory = @"\Program Files\MJPDAL3\DBS";

        string m_sPDA_Ver = string.Empty;

        //fatabase
        const string CUSTOMERS_TABLE_NAME = "customers";

        private J3Main.BaseClasses.OptionWindowHelper m_helper = null;

        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;

        DataTable m_dtTable = null;

        string sPath = System.Windows.Forms.Application.StartupPath + "\\PDA_WORK\\WhoDevice.txt";

        string m_sFileNameLog = string.Empty;
        string m_sFileNameRollback = string.Empty;

        string appPath = System.Windows.Forms.Application.StartupPath;

        /// <summary>
        /// Option groups that LoadSettings hands to the settings helper as one unit per group, so
        /// exactly one button per group is restored.
        /// </summary>
        RadioButton[] customerSend;         //거래처 전송방법
        RadioButton[] productClass;         //상품분류전송방법

        /// <summary>
        /// Shared RAPI session; it stays null if the constructor in Window_Loaded throws, and
        /// RapiConnect then reports the driver as missing.
        /// </summary>
        OpenNETCF.Desktop.Communication.RAPI rapi;

        /// <summary>
        /// Set only by GetVersionFromRegistry; when either flag is false, export is refused and the
        /// installation tab is selected.
        /// </summary>
        bool m_bNetFramework3Installed = false;
        bool m_bSqlCEInstalled = false;

        WaitDialog waitWin = null;

        string mDeviePath = string.Empty;

        DbSqlCe dbCE = new DbSqlCe();
        bool m_isReadOnlyAuth;

        int input_type = 20;

        //재고실사 테이블
        J3Main.DbObject.StockCheckTable m_StockCheckDt;
        DataTable m_StockCheckTable = null;

        string m_sCategoryCodes = string.Empty;

        public PdaDataSendReceiveWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs the common load check, then the controls and grid setup, then creates the RAPI
        /// object; if either of the first two steps fails, the window closes before any device
        /// work.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            if (!InitControls()) { Close(); return; }
            InitSpread();

            try
            {
                // A failure here is reported but does not close the window, so the options and
                // install tabs stay usable without the device driver.
                rapi = new OpenNETCF.Desktop.Communication.RAPI();
            }
            catch
            {
                MsgBox.ShowExclamation("PDA 관련 드라이버(Windows Mobile Center)가 설치가 되어있지 않습니다.\n설치 후 다시 실행바랍니다.");
            }
        }

        #region 초기화
        /// <summary>
        /// Makes sure the work folders exist, loads the form and grid configurations, detects
        /// prerequisites and restores options; it always returns true.
        /// </summary>
        private bool InitControls()
        {
            if (!Directory.Exists(pda_workPath))
            {
                Directory.CreateDirectory(pda_workPath);
            }
            if (!Directory.Exists(pda_LogsPath))
            {
                Directory.CreateDirectory(pda_LogsPath);
            }
            if (!Directory.Exists(pda_RollbackPath))
            {
                Directory.CreateDirectory(pda_RollbackPath);
            }

            // The grid configuration is looked up by the form configuration's ID, so this order
            // must be kept.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_helper = new J3Main.BaseClasses.OptionWindowHelper(m_cfgForm);

            GetVersionFromRegistry();

            // Tab index 3 is the tab that SendToPda also selects when the required installs are
            // missing.
            if (m_bNetFramework3Installed == false || m_bSqlCEInstalled == false)
            {
                tabMain.SelectedIndex = 3;
            }

            LoadSettings();
            return true;
        }

        private void InitSpread()
        {
            dataGrid_Before.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.Default);
        }

        /// <summary>
        /// Restores each option control from the stored settings and enables dependent controls
        /// from the user's permissions and from the restored values.
        /// </summary>
        private void LoadSettings()
        {
            //CustomerPro
            m_helper.LoadSettingCheckBox(chkCustPro, "PDA자료송수신_거래처별상품");
            //CustomerNameAlias
            m_helper.LoadSettingCheckBox(chkCompalias, "PDA자료송수신_거래처명약칭");
            //Buyprice Show
            if (GVar.Auth.IsShowBuyPrice == true)
            {
                // Buy-price visibility is restored only for users allowed to see buy prices; for
                // other users the box is disabled and its stored value is not loaded.
                chkBuyPriceHide.IsEnabled = true;
                m_helper.LoadSettingCheckBox(chkBuyPriceHide, "PDA자료송수신_매입가보기");
            }
            else
            {
                chkBuyPriceHide.IsEnabled = false;
            }
            //PriceChange
            if (GVar.LoginUser.IsAdmin == true)
            {
                chkPriceChange.IsEnabled = true;
            }
            else
            {
                chkPriceChange.IsEnabled = false;
            }
            // Price editing is read from the shared config database, not from the per-form
            // settings; only the exact string "True" checks it, and the "false" default leaves it
            // unchecked.
            chkPriceChange.IsChecked = GVar.ConfigDB.GetValue("PDA단가수정가능", "false") == "True";

            //Customer Send
            customerSend = new RadioButton[3] { optCusSendAll, optCusSendCharge, optCusSendSelf };
            // If no value is stored, "All" is selected; the picker button is enabled only when the
            // "self" choice comes back selected.
            m_helper.LoadSettingRadioButton(customerSend, "PDA자료송수신_거래처전송방법", "All");
            if (optCusSendSelf.IsChecked == true)
            {
                btnCust.IsEnabled = true;
            }
            //ClassDiscount
            m_helper.LoadSettingCheckBox(chkPclsDC, "PDA자료송수신_소분류별할인");
            //ProductClass
            productClass = new RadioButton[2] { optAll, optSelf };
            m_helper.LoadSettingRadioButton(productClass, "PDA자료송수신_상품분류전송방법", "All");
            if (optSelf.IsChecked == true)
            {
                btnCategory.IsEnabled = true;
            }
            //AllOffice
            m_helper.LoadSettingCheckBox(chkAllOffice, "PDA자료송수신_전체사업장전송");
            //ProcessSpecial
            m_helper.LoadSettingCheckBox(chkProcessSpecial, "PDA자료송수신_특별단가적용");
            //Special
            m_helper.LoadSettingCheckBox(chkSpecial, "PDA자료송수신_특별단가0적용");
            //Special Default
            if (chkProcessSpecial.IsChecked == true)
            {
                // The zero-special-price option depends on special-price processing; when that is
                // off, it is also forced unchecked.
                chkSpecial.IsEnabled = true;
            }
            else
            {
                chkSpecial.IsEnabled = false;
                chkSpecial.IsChecked = false;
            }
            //SilSaMap
            m_helper.LoadSettingComboBox(cmbSilsa, "PDA자료송수신_실사자료", "기존 실사자료에 더하기");

            // The last export and import times are stored per user code; SendToPda writes the
            // export key after a successful upload.
            lblPdaLastdtExp.Content = "최종 전송일: " + GVar.ConfigDB.GetValue("PdaLastdtExp_" + GVar.LoginUser.UserCode, string.Empty);
            lblPdaLastdtImp.Content = "최종 전송일: " + GVar.ConfigDB.GetValue("PdaLastdtImp_" + GVar.LoginUser.UserCode, string.Empty);

            lblPcUser.Content = GVar.LoginUser.UserID.ToString() + "(" + GVar.LoginUser.UserName + ")";
        }
        #endregion

        //창 닫힐때
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the form and grid layouts, then drops any open device connection.
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid_Before.MjSaveLayout();

            // The null check covers the case where the RAPI constructor failed during load.
            if ((rapi != null) && (rapi.Connected))
            {
                rapi.Disconnect();
            }
        }

        //필수 설치파일(.NET Framework 3.5, SQL CE 3.5) 설치여부 확인
        private void GetVersionFromRegistry()
        {
            try
            {
                // Each installed framework version is a subkey starting with "v" under the NDP
                // key; a missing NDP key yields no names and skips the loop.
                using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
                {
                    string[] versionKeyNames = ndpKey == null ? null : ndpKey.GetSubKeyNames();
                    if (versionKeyNames != null)
                    {
                        foreach (string versionKeyName in versionKeyNames)
                        {
                            if (!versionKeyName.StartsWith("v")) continue;

                            RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                            string version = (string)versionKey.GetValue("Version", "");
                            string shortVersion = string.Empty;
                            // Keeps the first three characters, for example "3.5.30729.01" becomes
                            // "3.5"; versions of two characters or fewer leave an empty string
                            // that never matches.
                            if (version.Length > 2)
                            {
                                shortVersion = version.Substring(0, 3);
                            }
                            string sp = versionKey.GetValue("SP", "").ToString();
                            string install = versionKey.GetValue("Install", "").ToString();

                            // A version counts as installed only when it has a service-pack value
                            // and Install equals "1"; entries with no Install value are only
                            // written to the console.
                            if (install == "")
                            {
                                Console.WriteLine(versionKeyName + "  " + version);
                            }
                            else if (sp != "" && install == "1")
                            {
                                Console.WriteLine(versionKeyName + "  " + version + "  SP" + sp);
                                if (shortVersion == "3.5")
                                {
                                    lblNetFramework3.Content = "..... 내컴퓨터에 이미 설치되어 있습니다.";
                                    lblNetFramework3.Tag = "Y";
                                    m_bNetFramework3Installed = true;
                                }
                            }
                        }
                    }
                }

                // Any subkey under the v3.5 Compact key marks SQL CE as installed; a key with no
                // subkeys leaves the flag false.
                using (RegistryKey sqlCeKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server Compact Edition\\v3.5\\"))
                {
                    // Returning here leaves m_bSqlCEInstalled false, and the install tab is shown.
                    if (sqlCeKey == null) return;

                    string[] subKeyNames = sqlCeKey.GetSubKeyNames();
                    if (subKeyNames == null) return;

                    foreach (string subKeyName in subKeyNames)
                    {
                        lblSqlCE.Content = "..... 내컴퓨터에 이미 설치되어 있습니다.";
                        lblSqlCE.Tag = "Y";
                        m_bSqlCEInstalled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry errors are passed to the common handler, and any flag not yet set stays
                // false.
                GMod.ExceptionCommon(ex, true, "");
            }
        }

        #region PDA 등록
        /// <summary>
        /// Values match the Win32 GetWindow command codes and are passed to CeGetWindow on the
        /// device.
        /// </summary>
        public enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        //RAPI 프로그램 현재 실행중인지 파악
        public bool TaskIsRunning(string windowName, string sendOrReceive)
        {
            try
            {
                // Starts from the first child of the device's desktop, jumps to the last sibling,
                // then walks backwards with GW_HWNDPREV until a null handle ends the list.
                IntPtr strt = CeGetWindow(System.IntPtr.Zero, GetWindow_Cmd.GW_CHILD);
                strt = CeGetWindow(strt, GetWindow_Cmd.GW_HWNDLAST);
                List<string> nw = new List<string>();
                while (strt != IntPtr.Zero)
                {
                    System.Text.StringBuilder title = new System.Text.StringBuilder(255);
                    CeGetWindowText(strt, title, 255);
                    nw.Add(title.ToString());
                    // Titles must match exactly; on a match the failure is logged with the
                    // operation name and the user is told to close the device program.
                    if (title.ToString() == windowName)
                    {
                        AddLog("(" + sendOrReceive + " 실패) PDA 프로그램 사용 중");
                        MsgBox.ShowExclamation("PDA 프로그램이 사용중입니다\n종료 후 다시 실행바랍니다.");
                        return true;
                    }
                    strt = CeGetWindow(strt, GetWindow_Cmd.GW_HWNDPREV);
                }
                return false;
            }
            catch
            {
                // Any error during the remote walk is treated as "not running", so the caller
                // continues.
                return false;
            }
        }

        //디바이스로 데이타 보내기
        private bool DataToTermial(string LocalFile, string RemoteFile)
        {
            // Uploads one file: connects, deletes the old remote file, makes sure the DBS folder
            // exists, copies with overwrite, then disconnects; returns false only if no connection
            // is made or a RAPI error occurs.
            try
            {
                // Disconnects when the session reports no connection, then calls Connect.
                if (!rapi.Connected)
                {
                    rapi.Disconnect();
                }
                rapi.Connect(true, 100);

                // Gives up quietly when the connection attempt does not succeed; the caller logs
                // the failure.
                if (!rapi.Connected)
                    return false;

                // Delete existing file on device if exists
                if (rapi.DeviceFileExists(RemoteFile))
                    rapi.DeleteDeviceFile(RemoteFile);

                // Make sure the DBS directory exists on the device.
                if (rapi.DeviceFileExists(pdaSdfDirectory) == false)
                    rapi.CreateDeviceDirectory(pdaSdfDirectory);


                // Copy file to device - Destination file wildcards not supported.
                rapi.CopyFileToDevice(LocalFile, RemoteFile, true);
                rapi.Disconnect();
                return true;
            }
            catch (OpenNETCF.Desktop.Communication.RAPIException e)
            {
                // Only RAPI errors are caught here; any other exception reaches the caller.
                MsgBox.ShowExclamation("디바이스에 해당 파일 복사 실패" + "\n" + e.Message);
                rapi.Disconnect();
                return false;
            }
        }

        //디바이스로 데이타 가져오기
        private bool DataFromTerminal(string LocalFile, string RemoteFile)
        {
            // Download counterpart: returns false when the remote file is missing or when any
            // exception occurs, and disconnects in every path.
            try
            {
                if (!rapi.Connected)
                {
                    rapi.Disconnect();
                }
                rapi.Connect(true);
                if (!rapi.Connected)
                    return false;

                // Copy file from device
                if (rapi.DeviceFileExists(RemoteFile))
                {
                    rapi.CopyFileFromDevice(LocalFile, RemoteFile, true);
                    rapi.Disconnect();
                    return true;
                }
                else
                {
                    rapi.Disconnect();
                    return false;
                }
            }
            catch (Exception)
            {
                rapi.Disconnect();
                return false;
            }
        }
        #endregion

        //Action=======================================================================
        //-------------------------------------------------------------------------------------------------------
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            SendToPda();
        }

        private void btnReceive_Click(object sender, RoutedEventArgs e)
        {
            ReceivePDA();
        }

        /// <summary>
        /// The registration dialog shares this window's RAPI session, so it is opened only after
        /// RapiConnect succeeds.
        /// </summary>
        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            if (!RapiConnect()) return;

            PdaRegistWindow pdaReg = new PdaRegistWindow(rapi);
            pdaReg.Owner = this;
            pdaReg.ShowDialog();
        }

        //연결테스트
        private bool RapiConnect()
        {
            // Returns false with a message when the device is absent; a null RAPI object or any
            // exception falls through to the driver-missing message.
            try
            {
                if ((rapi != null))
                {
                    if (rapi.DevicePresent == false)
                    {
                        MjLib.MsgBox.ShowExclamation("PDA와 PC간에 연결이 되어 있지 않습니다.\n연결 후 다시 실행바랍니다.");
                        return false;
                    }

                    if (!rapi.Connected)
                    {
                        rapi.Disconnect();
                    }
                    // True is returned after Connect without rechecking Connected; later calls
                    // such as DataToTermial check the connection again.
                    rapi.Connect(true, 100);
                    return true;
                }
            }
            catch
            {
            }
            MsgBox.ShowExclamation("PDA 관련 드라이버(Windows Mobile Center)가 설치가 되어있지 않습니다.\n설치 후 다시 실행바랍니다.");
            return false;
        }

        /// <summary>
        /// Opens the file repeatedly to test whether another process holds it; when the open
        /// succeeds, it returns false at once.
        /// </summary>
        private bool IsFileLocked(string filePath, int secondsToWait)
        {
            bool isLocked = true;
            int i = 0;

            // Each failed attempt counts as one second; with secondsToWait of 1, one locked
            // attempt waits a second and then returns true.
            while (isLocked && ((i < secondsToWait) || (secondsToWait == 0)))
            {
                try
                {
                    using (File.Open(filePath, FileMode.Open)) { }
                    return false;
                }
                catch (IOException e)
                {
                    // The low 16 bits of the HRESULT hold the Win32 error code; only 32 or 33
                    // count as locked.
                    var errorCode = Marshal.GetHRForException(e) & ((1 << 16) - 1);
                    // Any other IO error, such as a missing file giving code 2, ends the loop and
                    // returns false, so a file that does not exist yet counts as free.
                    isLocked = errorCode == 32 || errorCode == 33;
                    i++;

                    // Blocks for one second on an event that is never signalled, which is simply a
                    // pause before the next attempt.
                    if (secondsToWait != 0)
                        new System.Threading.ManualResetEvent(false).WaitOne(1000);
                }
            }

            return isLocked;
        }

        //TO PDA
        //==========================================================
        private void SendToPda()
        {
            // Export flow: confirm, check prerequisites, connect, make sure the device program is
            // closed, resolve and verify the device, build and fill the local database, back up
            // the device copy, upload, then record the time.
            MessageBoxResult dr = MsgBox.ShowYesNo(this, "정말 PC의 자료를 PDA로 내보내기 하시겠습니까?", "내보내기(PC -> PDA)");
            if (dr == MessageBoxResult.No) return;

            if (m_bNetFramework3Installed == false || m_bSqlCEInstalled == false)
            {
                MsgBox.ShowInformation("자료 송수신을 위한 필수파일이 설치되어 있지 않습니다.", "설치 확인");
                tabMain.SelectedIndex = 3;
                return;
            }
            // Switches to the first tab before any device work starts.
            tabMain.SelectedIndex = 0;
            if (!RapiConnect())
            {
                return;
            }

            // The device database file must not be overwritten while the handheld program has it
            // open.
            if (TaskIsRunning("MJPDAL3", "내보내기") == true)
            {
                return;
            }

            PdaRegistWindow pdaReg = new PdaRegistWindow(rapi);
            mDeviePath = pdaReg.GetDevicePath();
            if (mDeviePath == string.Empty)
            {
                AddLog("내보내기 시작 실패 - PDA 연결 확인 필요");
                return;
            }
            // Both device paths are rebuilt from the reported folder; for example "\Program
            // Files\App" gives "\Program Files\App\DBS\dbMain.sdf".
            pdaSdfDirectory = mDeviePath + @"\DBS";
            pdaSdfFile = mDeviePath + @"\DBS\dbMain.sdf";

            // The device must be registered before data is sent; the argument is passed as false.
            if (!pdaReg.CheckDeviceRegist(false))
            {
                AddLog("내보내기 시작 실패 - 등록되지 않은 PDA 장비입니다.");
                return;
            }

            m_sFileNameLog = DateTime.Now.ToString("yyyy_MM_dd") + "_exp.log";

            AddLog("내보내기 시작 - PC USER: " + GVar.LoginUser.UserID.ToString() + "(" + GVar.LoginUser.UserName + ")");

            // Every early return after this point closes the wait dialog and restores the arrow
            // cursor itself.
            WaitDialog waitWin = new WaitDialog(Owner, "내보내기 중입니다. 잠시만 기다려주세요...");

            //Cursor
            Cursor = Cursors.Wait;

            //PDA전송용 SDF 생성
            string path = System.Windows.Forms.Application.StartupPath + @"\PDA_WORK";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            pcSdfFile = path + @"\dbMain.sdf";
            DbSqlCe dbCE = new DbSqlCe();

            //PDA전송용 테이블 생성
            AddLog("DB 생성중...");

            // Waits at most one second for the previous output file to be released before giving
            // up.
            if (IsFileLocked(pcSdfFile, 1) == true)
            {
                MsgBox.ShowInformation("다른 프로세스에서 사용 중이므로 프로세스에서 액세스할 수 없습니다.\n[" + pcSdfFile + "]", "내보내기 실패");
                AddLog("다른 프로세스에서 사용 중이므로 프로세스에서 액세스할 수 없습니다.\n[" + pcSdfFile + "]");
                waitWin.Close();
                Cursor = Cursors.Arrow;
                return;
            }

            // The database is always rebuilt from scratch, so old rows from an earlier export
            // cannot carry over.
            if (File.Exists(pcSdfFile)) File.Delete(pcSdfFile);   //기존 파일 있는지 확인

            dbCE.CreateDB(pcSdfFile, true);                                        //DB 생성

            AddLog("테이블 생성중...");
            // Table creation and data insertion run against pcSdfFile; their failures are logged
            // here and end the export.
            if (!CreateSdfTables())
            {
                AddLog("테이블 생성이 정상적으로 되지 않았습니다.");
                waitWin.Close();
                Cursor = Cursors.Arrow;
                return;
            }
            //-----------------------------------------------------------------------
            AddLog("DB 여는중...");
            try
            {
                InsertSdfData();        //각종 테이블에 PDA자료 생성
            }
            catch (Exception e)
            {
                waitWin.Close();
                Cursor = Cursors.Arrow;
                MessageBox.Show(e.Message.ToString());
                AddLog("데이터 생성실패");
                return;
            }
            AddLog("데이터 생성완료");

            // The upload goes ahead whatever the backup returns, so a failed backup does not block
            // sending.
            BackupSDFfile();

            AddLog("PDA로 전송 시작...");
            if (DataToTermial(pcSdfFile, pdaSdfFile))            //생성된 테이블 PDA에 업로드
            {
                waitWin.Close();
                Cursor = Cursors.Arrow;

                AddLog("PDA로 전송 완료...");
                MsgBox.ShowInformation(this, "PDA로 전송 완료되었습니다.", "전송 완료");
                // Stored in the same text format shown in the label, under the per-user key that
                // LoadSettings reads back.
                string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");		// 생성시간
                lblPdaLastdtExp.Content = "최종 전송일: " + dt;
                GVar.ConfigDB.SetValue("PdaLastdtExp_" + GVar.LoginUser.UserCode.ToString(), dt);
            }
            else
            {
                waitWin.Close();
                Cursor = Cursors.Arrow;
                AddLog("PDA로 전송 실패...");
            }
        }

        /// <summary>
        /// Prefixes the current time, adds the line to the on-screen list, and appends it to
        /// Logs\yyyy_MM_dd_exp.log.
        /// </summary>
        private void AddLog(string logText)
        {
            logText = DateTime.Now.ToString("HH:mm:ss ") + logText;

            // Past 3000 entries the whole list is cleared, not trimmed, to keep the list bounded.
            if (lstAddonNew.Items.Count > 3000)
            {
                lstAddonNew.Items.Clear();
            }

            UpdateListboxUtil.AddListboxItem(lstAddonNew, logText);

            string sPath = System.Windows.Forms.Application.StartupPath + "\\PDA_WORK\\Logs\\";
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
            File.AppendAllText(sPath + "\\" + DateTime.Now.ToString("yyyy_MM_dd") + "_exp.log", logText + System.Environment.NewLine);

            // Scrolls to the newest entry; the list always has at least the line just added.
            lstAddonNew.ScrollIntoView(lstAddonNew.Items[lstAddonNew.Items.Count - 1]);
        }

        /// <summary>
        /// Copies the device's current database into PDA_WORK\Backup_PC2PDA before it is
        /// overwritten, using a second-resolution timestamp in the name so earlier backups are
        /// kept.
        /// </summary>
        private bool BackupSDFfile()
        {
            string path = System.Windows.Forms.Application.StartupPath + @"\PDA_WORK";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string sPath = System.Windows.Forms.Application.StartupPath + "\\PDA_WORK\\Backup_PC2PDA";
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            try
            {
                // A failed connection shows RapiConnect's own message and returns false.
                if (!RapiConnect())
                {
                    return false;
                }

                // When the device has no database yet, nothing is copied and the result is still
                // true.
                if (rapi.DeviceFileExists(pdaSdfFile))          // SDF 존재 확인
                {
                    // The file name follows the pattern dbMain_yyyy_MM_dd_HHmmss.sdf.
                    rapi.CopyFileFromDevice(sPath + "\\dbMain_" + DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + ".sdf", pdaSdfFile);
                }
                rapi.Disconnect();

                return true;
            }
            catch (OpenNETCF.Desktop.Communication.RAPIException e)
            {
                // Only RAPI errors are caught; the session is not disconnected on this path.
                MsgBox.ShowExclamation("SDF 파일 복사 실패" + "\n" + e.Message);
                return false;
            }
        }
    }
}
