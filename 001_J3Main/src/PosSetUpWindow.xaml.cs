/*
 * Edits point-of-sale settings in one dialog: the card-terminal connection, the sale-screen
 * options and receipt printing. On load it fills the controls from three stores: this window's
 * config manager m_cfgForm, the shared GVar.ConfigDB, and GVar properties. The save button, or a
 * bare F2, writes them back in the order SetVan, SetMain, SetReceipt and then closes with
 * DialogResult true. The port search, the connection test and the print test talk to hardware
 * directly and write the port and rate they used into GVar at once, so those values change even if
 * the dialog is closed without saving. Switching the terminal type rebuilds the terminal group and
 * may check for, download and launch a helper program.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;

namespace J3Main
{
    public partial class PosSetUpWindow : Window
    {
        /// <summary>
        /// Settings store for this window, obtained in the constructor under the class name. Every
        /// Load* and Set* method reads or writes it, and Window_Loaded and Window_Closing pass it
        /// to the shared window helpers.
        /// </summary>
        private IConfigManager m_cfgForm;

        public PosSetUpWindow()
        {
            InitializeComponent();
            // Created here rather than in Window_Loaded because Window_Loaded hands it to
            // GMod.WindowLoadedCommon before any control is filled.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load step returns false, the window closes before InitControls runs,
            // so none of the load methods execute.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }
            // InitControls goes first because it fills cmbReceiptType and the printer list, which
            // LoadReceipt and SetReceipt later select from.
            InitControls();
            LoadVan();
            LoadMain();
            LoadReceipt();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F2)
                return;

            // Only a bare F2 saves; F2 with Shift, Ctrl or Alt falls through untouched. Handling
            // it in the preview event catches the key even when a child control has focus, and
            // marking it handled keeps that control from seeing it.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(btnSave);
                e.Handled = true;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void InitControls()
        {
            SetTheme();
            // No selection is passed here because LoadReceipt selects the stored receipt form
            // later.
            FillComboBoxUtil.Fill(cmbReceiptType, ReceiptTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE, null);
            SetPrint();

            // The customer finder opens in sale mode with adding new customers allowed. LoadMain
            // later sets its code and name, and SetMain reads fbCustomer.Code back.
            CustomersFindWindow.Params findParams = new CustomersFindWindow.Params("");
            findParams.IsAllowAddNew = true;
            findParams.BizMode = BizMode.SALE;
            fbCustomer.Parms = findParams;
        }

        //설치된 프린터 목록, 저장된 프린터가 없으면 기본 프린터 선택
        private void SetPrint()
        {
            foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cmbPrint_Setting.Items.Add(printerName);
            }

            // The FullName of the local default queue is the fallback selection. It only takes
            // effect if it matches one of the installed-printer names added above.
            PrintQueue defaultQueue = new LocalPrintServer().DefaultPrintQueue;
            string defaultPrinter = defaultQueue.FullName;
            string savedPrinter = GVar.Printer_PosReceipt;
            // Only an empty string counts as "no saved printer". If the saved name is not among
            // the installed printers, the combo box ends up with no selection, and SetReceipt then
            // leaves GVar.Printer_PosReceipt unchanged because it skips a null SelectedItem.
            if (savedPrinter == "")
            {
                cmbPrint_Setting.SelectedItem = defaultPrinter;
                return;
            }
            cmbPrint_Setting.SelectedItem = savedPrinter;
        }

        private void SetTheme()
        {
            // Every control in this list gets the same theme name; controls not listed are not
            // touched here.
            Control[] themedControls =
            {
                chkOutsidePaymentlLock, ChkTerminalNoLock, chkNoSign, chkKcpSelfPrint, chkKcpPrintYn,
                chkLocalSet, chkPointYn, ChkOpenCD, chkNoQMsg, chkNewSaleNoQust, ChkViewStock, ChkTotalView,
                chkCRCardLodWrite, chkAutoDC, chkDCview, chkDCFieldview, chkChangeCustomer, chkEditCustMsg,
                ChkPosDisplay, ChkPosDisplay_Misu, chkAddOutstanding, chkViewReceive, chkNewSaleBefore,
                chkSaleDirectSave, chkSpecialPrice, chkSaveTax, chkVatTypeUse, rdoClose1, rdoClose2, rdoClose3,
                chkCardBillType, chkRePrint, chkPrintDc, chkSumQnt, rdoPrintType1, rdoPrintType2, chk2Line
            };
            foreach (Control control in themedControls)
            {
                DevExpress.Xpf.Core.ThemeManager.SetThemeName(control, "VS2010");
            }
        }

        #region VAN 설정
        private void LoadVan()
        {
            // The stored index drives both the combo box and SetVanSetUp. cmbVan_SelectionChanged
            // ignores a change from no selection, so SetVanSetUp is called here directly with
            // false to lay out the group without the helper-program checks.
            cmbVan.SelectedIndex = GVar.POS_Van;
            SetVanSetUp(false);
            txtTerminalNo.Text = GVar.POS_TerminalNo;
            cmbPort_Kcp.Text = GVar.POS_KcpPort;
            cmbRate_Kcp.Text = GVar.POS_KcpRate.ToString();

            chkOutsidePaymentlLock.IsChecked = GVar.POS_OutsideLock;

            ChkTerminalNoLock.IsChecked = GVar.POS_TerminalNoLock;
            // The text box follows the lock flag here and again in ChkTerminalNoLock_Click.
            txtTerminalNo.IsEnabled = !GVar.POS_TerminalNoLock;

            chkNoSign.IsChecked = GVar.POS_NoSign;
            chkKcpSelfPrint.IsChecked = GVar.POS_KcpSelfPrint;
            chkKcpPrintYn.IsChecked = GVar.POS_PrintYn;
        }

        private void SetVan()
        {
        }

        private void cmbVan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty when the combo goes from no selection to a first one, as when
            // LoadVan restores the stored index. Skipping that case limits the helper-program
            // checks to later changes.
            if (e.RemovedItems.Count == 0 || cmbVan.Items.Count == 0)
                return;

            SetVanSetUp(true);
        }

        //VAN사에 따른 화면 구성, bCheckYn이면 IC리더기 프로그램 실행여부 확인
        private void SetVanSetUp(bool bCheckYn = false)
        {
            // Indexes 0 and 2 show the terminal group with its own header and hide chkNoSign.
            // Index 0 also shows the port panel and the self-print box, while index 2 hides both.
            // Indexes 1 and 3 hide the group, show chkNoSign and, when bCheckYn is true, check
            // that the matching helper process is running. Any other index, such as -1, leaves the
            // layout as it was.
            switch (cmbVan.SelectedIndex)
            {
                case 0:
                    grp_Vantype.Header = "KS-NET(단말기) 환경설정";
                    grp_Vantype.Visibility = Visibility.Visible;
                    chkKcpSelfPrint.Visibility = Visibility.Visible;
                    dcp_Port.Visibility = Visibility.Visible;
                    chkNoSign.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    grp_Vantype.Visibility = Visibility.Collapsed;
                    chkNoSign.Visibility = Visibility.Visible;
                    if (bCheckYn)
                        CheckKSCAT();
                    break;
                case 2:
                    grp_Vantype.Header = "KICC(단말기) 환경설정";
                    grp_Vantype.Visibility = Visibility.Visible;
                    chkKcpSelfPrint.Visibility = Visibility.Collapsed;
                    dcp_Port.Visibility = Visibility.Collapsed;
                    chkNoSign.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    grp_Vantype.Visibility = Visibility.Collapsed;
                    chkNoSign.Visibility = Visibility.Visible;
                    if (bCheckYn)
                        CheckEasyCard();
                    break;
            }
        }

        private void CheckKSCAT()
        {
            // The check runs only after the user dismisses this notice. If the helper is not
            // running, a second notice follows, and answering Yes to the question downloads and
            // starts the installer; No ends without any change.
            MessageBox.Show("KSNET IC리더기 사용 시 별도의 KSNET 프로그램(KSCAT)\n\n실행이 되어 있어야 합니다.\n\nKSCAT프로그램이 실행 중인지 확인합니다.", "확인");
            if (UsedKSCAT())
            {
                MessageBox.Show("KSNET 프로그램(KSCAT) 실행되어 있습니다.", "확인");
                return;
            }

            MessageBox.Show("KSNET 프로그램(KSCAT) 실행되어 있지 않습니다.\n\nKSCAT프로그램이 실행되어 있지 않으면\n\nVan사와 통신이 되지 않습니다.\n\n확인 후 사용하시길 바랍니다.", "확인");
            if (MessageBox.Show("KSCAT 프로그램이 설치되어 있지 않다면 설치하여 주시고\n\nKSCAT 프로그램이 실행되어 있지 않다면 실행하여 주십시오\n\n프로그램 업데이트 필요시 설치하시길 바랍니다.\n\n지금 설치하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SetUpKSCAT();
            }
        }

        private bool UsedKSCAT()
        {
            // Matches processes by name without the extension; one or more instances counts as
            // running.
            return Process.GetProcessesByName("KSCAT").Length >= 1;
        }

        private void SetUpKSCAT()
        {
            // The installer goes into a DownLoadFile folder under the application base directory,
            // which is created if absent, and it overwrites any earlier copy of the same name.
            // DownloadFile blocks the window until the transfer ends and lets its exceptions
            // propagate, in which case Process.Start is not reached.
            string downloadDir = AppDomain.CurrentDomain.BaseDirectory + "\\DownLoadFile";
            string url = "http://download.example/download/module_update/ksnet/KSCAT_Setup.msi";
            FileDir.CreateDirectoryIfNotExist(downloadDir);
            WebClient client = new WebClient();
            client.DownloadFile(url, downloadDir + "\\KSCAT_Setup.msi");
            Process.Start(downloadDir + "\\KSCAT_Setup.msi");
        }

        private void CheckEasyCard()
        {
            // Same sequence as CheckKSCAT for terminal index 3, with its own process name and
            // installer.
            MessageBox.Show("KICC IC리더기 사용 시 별도의 KICC 프로그램(EASYCARD)\n\n실행이 되어 있어야 합니다.\n\nEASYCARD프로그램이 실행 중인지 확인합니다.", "확인");
            if (UsedEasyCard())
            {
                MessageBox.Show("KICC 프로그램(EASYCARD) 실행되어 있습니다.", "확인");
                return;
            }

            MessageBox.Show("KICC 프로그램(EASYCARD) 실행되어 있지 않습니다.\n\nEASYCARD프로그램이 실행되어 있지 않으면\n\nVan사와 통신이 되지 않습니다.\n\n확인 후 사용하시길 바랍니다.", "확인");
            if (MessageBox.Show("EasyCard 프로그램이 설치되어 있지 않다면 설치하여 주시고\n\nEasyCard 프로그램이 실행되어 있지 않다면 실행하여 주십시오\n\n프로그램 업데이트 필요시 설치하시길 바랍니다.\n\n지금 설치하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SetUpEasyCard();
            }
        }

        private bool UsedEasyCard()
        {
            // Same one-or-more rule as UsedKSCAT, under a different process name.
            return Process.GetProcessesByName("EasyCard").Length >= 1;
        }

        private void SetUpEasyCard()
        {
            // Same download-then-launch steps as SetUpKSCAT, saved under a different file name.
            string downloadDir = AppDomain.CurrentDomain.BaseDirectory + "\\DownLoadFile";
            string url = "http://download.example/download/module_update/kicc/EasyCard2.exe";
            FileDir.CreateDirectoryIfNotExist(downloadDir);
            WebClient client = new WebClient();
            client.DownloadFile(url, downloadDir + "\\EasyCard2.exe");
            Process.Start(downloadDir + "\\EasyCard2.exe");
        }

        private void btnPortSearch_Click(object sender, RoutedEventArgs e)
        {
            PortSearch();
        }

        private bool PortSearch()
        {
            // The rate typed in the combo is stored before the search. A found port is written to
            // both the combo and GVar.POS_KcpPort right away, so both globals change without Save.
            // A result of "-1" means no port was found: the method returns false with no message
            // and leaves the port fields as they were, although the rate is already stored.
            GVar.POS_KcpRate = GMod.ConvertToInt(cmbRate_Kcp.Text.ToString());
            string port = ModksNet_Dongle.SearchPort();
            if (port == "-1")
                return false;

            cmbPort_Kcp.Text = port;
            GVar.POS_KcpPort = port;
            MjWpfForms.FloatMsg.Show("포트 자동 검색 성공", this);
            return true;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Only indexes 0 and 2 have a connection test; for 1 and 3 the button does nothing.
            if (cmbVan.SelectedIndex == 0)
            {
                KsNet_Open();
                return;
            }
            if (cmbVan.SelectedIndex == 2)
            {
                Kicc_Open();
            }
        }

        private void KsNet_Open()
        {
            // A fresh port search runs first, and if it fails the test stops silently. "COM" is
            // stripped from the port text before conversion, so "COM3" becomes 3; int.Parse on the
            // rate throws if the text is not a whole number.
            if (!PortSearch())
                return;

            int port = Convert.ToInt32(cmbPort_Kcp.Text.Replace("COM", ""));
            int rate = int.Parse(cmbRate_Kcp.Text);
            WindowInteropHelper helper = new WindowInteropHelper(this);
            ModksNet_Dongle.CATSerialPort(port, rate);
            // A return of 0 is success. In both outcomes the connection is closed first, and only
            // on success does PrintSucc print a confirmation through its own port open.
            int result = ModksNet_Dongle.CATAsyncOpen(helper.Handle);
            if (result == 0)
            {
                MessageBox.Show("연결성공");
                ModksNet_Dongle.CATAsyncClose();
                PrintSucc();
                return;
            }
            MessageBox.Show("연결실패");
            ModksNet_Dongle.CATAsyncClose();
        }

        //KICC 단말기 연결 테스트 후 성공시 영수증 출력 테스트
        private void Kicc_Open()
        {
            int cmd = 0;
            int param1 = 0;
            int param2 = 0;
            int param3 = 0;
            int result = 0;
            // message receives the driver's error text and recvData the reply whose characters 2
            // to 5 are read as the result code.
            byte[] recvData = new byte[2048];
            byte[] recvExtra = new byte[4096];
            byte[] message = new byte[4096];
            bool connected = false;

            // Unlike KsNet_Open, no port search runs here; the port and rate text in the combos
            // are used as they stand.
            int port = Convert.ToInt32(cmbPort_Kcp.Text.Replace("COM", ""));
            int rate = int.Parse(cmbRate_Kcp.Text);
            // A negative load result shows the text the driver wrote into message, decoded with
            // the system default code page, and unloads the driver before returning.
            result = ModKicc_Dongle.KLoad(port, rate, message);
            if (result < 0)
            {
                MessageBox.Show(Encoding.Default.GetString(message));
                ModKicc_Dongle.KUnLoad();
                return;
            }

            // A negative reset result tells the user to check the connection and the rate, then
            // unloads the driver.
            if (ModKicc_Dongle.KReqReset() < 0)
            {
                MessageBox.Show("장비가 정상적으로 연결되지 않았습니다.\n\n장비가 정상적으로 연결되어 있는지, 통신속도가 올바르게\n\n적용되어 있는지 다시 확인 하여 주십시오", "확인");
                ModKicc_Dongle.KUnLoad();
                return;
            }

            MessageBox.Show("연결테스트를 위해 보안단말기에\n\n테스트용 전문을 전송합니다.\n\n보안단말기에 지움버튼을 눌려주십시오.\n\n※ 연결테스트를 위함으로 실제 결제를 하시면 안됩니다.", "확인");
            // Command 253 is sent first with "TM" and then with a fixed test request. The same
            // "TM" send is repeated after the wait, just before unloading, whatever the outcome.
            result = ModKicc_Dongle.KReqCmd(253, 0, 0, "TM", message);
            result = ModKicc_Dongle.KReqCmd(253, 0, 0, "D1                                         00                      1004       0      91                    ", message);
            cmd = 253;
            // cmd is set back to 253 before the wait because it is passed by ref, and the call may
            // overwrite it along with the three params.
            result = ModKicc_Dongle.KWaitCmdN(ref cmd, ref param1, ref param2, ref param3, recvData, recvExtra, 5, 1, "테스트 전문전송입니다.\n단말기의 지움버튼을 클릭하세요!", message);
            if (result >= 0)
            {
                // The code is read from characters 2 to 5 of the reply. Both "9999" and "0000"
                // count as connected, but "0000" warns that a real approval went through and must
                // be cancelled on the terminal. Any other code shows no message and leaves
                // connected false.
                string responseCode = Encoding.Default.GetString(recvData).Substring(2, 4);
                if (responseCode == "9999")
                {
                    MessageBox.Show("연결성공", "확인");
                    connected = true;
                }
                else if (responseCode == "0000")
                {
                    MessageBox.Show("연결테스트는 성공하였으나\n\n실제 결제진행을 하여 결제승인이 되었습니다.\n\n해당 승인내역은 단말기에서 직전거래취소를 하여주십시오!", "확인");
                    connected = true;
                }
            }
            else if (result == -1)
            {
                // Results -1, -2 and -3 each get their own message; any other negative value ends
                // silently.
                MessageBox.Show("연결성공이 실패하였습니다.\n\n단말기 설정이 올바르게 되어 있는지 다시 확인바랍니다.", "확인");
            }
            else if (result == -2)
            {
                MessageBox.Show("사용자가 취소하였습니다.\n\n단말기 설정이 올바르게 되어 있는지 다시 확인바랍니다.", "확인");
            }
            else if (result == -3)
            {
                MessageBox.Show("알수없는 오류로 인해 실패하였습니다.\n\n단말기 설정이 올바르게 되어 있는지 다시 확인바랍니다.", "확인");
            }

            result = ModKicc_Dongle.KReqCmd(253, 0, 0, "TM", message);
            ModKicc_Dongle.KUnLoad();

            // Printing is skipped unless one of the two accepted codes arrived.
            if (!connected)
                return;

            // The terminal's port and rate replace the receipt-printer globals just before
            // OpenPortSerial, which takes no arguments. These globals stay changed even if the
            // dialog is closed without saving.
            GVar.POS_ReceiptPort = cmbPort_Kcp.Text.ToString();
            GVar.POS_ReceiptRate = GMod.ConvertToInt(cmbRate_Kcp.Text.ToString());
            if (ModSerialPrint.OpenPortSerial())
            {
                ModSerialPrint.PrintInit();
                // Lines here are 48 characters wide, against 41 in btnTest_Click and PrintSucc.
                // The first blank line is printed with all three flags set and the rest with only
                // the last, and six blank lines follow the text. ClosePortSerial runs whether or
                // not the open succeeded.
                ModSerialPrint.PrintDrawText(" ".PadLeft(48, ' '), true, true, true);
                ModSerialPrint.PrintDrawText("-".PadLeft(48, '-'), false, false, true);
                ModSerialPrint.PrintDrawText("출력 테스트!! : 정상출력", false, false, true);
                ModSerialPrint.PrintDrawText("출력 일시 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false, false, true);
                ModSerialPrint.PrintDrawText("출력 방식 : 제어코드방식", false, false, true);
                ModSerialPrint.PrintDrawText("통신 포트 : " + cmbPort_Kcp.Text.ToString(), false, false, true);
                ModSerialPrint.PrintDrawText("통신 속도 : " + cmbRate_Kcp.Text.ToString(), false, false, true);
                ModSerialPrint.PrintDrawText("-".PadLeft(48, '-'), false, false, true);
                for (int i = 0; i < 6; i++)
                {
                    ModSerialPrint.PrintDrawText(" ", false, false, true);
                }
                ModSerialPrint.PrintEnd();
            }
            ModSerialPrint.ClosePortSerial();
        }

        private void ChkTerminalNoLock_Click(object sender, RoutedEventArgs e)
        {
            // The comparison with true enables the box for both the unchecked and the
            // indeterminate state.
            txtTerminalNo.IsEnabled = ChkTerminalNoLock.IsChecked != true;
        }
        #endregion

        #region 판매 화면 설정
        private bool IsCfgChecked(string key)
        {
            // Any stored value other than "False" reads as checked, including an empty string. A
            // missing key falls back to "False" and reads as unchecked. Values are written with
            // bool?.ToString(), which gives "True" or "False" for a checked or unchecked box.
            return m_cfgForm.GetValue(key, false.ToString()) != false.ToString();
        }

        private bool IsConfigDbChecked(string key)
        {
            // Same rule as IsCfgChecked, but read from the shared GVar.ConfigDB instead of this
            // window's store.
            return GVar.ConfigDB.GetValue(key, false.ToString(), false) != false.ToString();
        }

        private void LoadMain()
        {
            chkLocalSet.IsChecked = IsConfigDbChecked("POS_CCODE_SET");
            chkPointYn.IsChecked = IsConfigDbChecked("POS_CCODE_NO_PT");

            // An empty base code leaves the finder blank. Otherwise the code must parse as an int,
            // or int.Parse throws before the query runs; the parsed number goes into the query
            // text, and the returned alias is shown beside the code.
            string baseCode = CustomersTable.GetPosBaseCCode();
            if (baseCode != "")
            {
                string alias = GVar.Db.ExecuteScalar("SELECT comp_alias FROM customers WHERE code = " + int.Parse(baseCode), false);
                fbCustomer.SetTextCode(baseCode, alias);
            }

            ChkOpenCD.IsChecked = IsCfgChecked("POS_금전함사용");
            chkNoQMsg.IsChecked = IsCfgChecked("POS_삭제시묻지않기");
            chkNewSaleNoQust.IsChecked = IsCfgChecked("POS_신규등록시묻지않기");
            ChkViewStock.IsChecked = IsCfgChecked("POS_재고보기");
            ChkTotalView.IsChecked = IsCfgChecked("POS_합계보기");
            chkCRCardLodWrite.IsChecked = IsCfgChecked("POS_카드결제로그남김");
            chkAutoDC.IsChecked = IsCfgChecked("POS_할인금액계산");
            chkViewReceive.IsChecked = IsCfgChecked("POS_미수금숨김");
            chkSumQnt.IsChecked = IsCfgChecked("POS_동일상품한건처리");
            ChkPosDisplay.IsChecked = IsCfgChecked("POS_고객표시화면띄우기");
            ChkPosDisplay_Misu.IsChecked = IsCfgChecked("POS_고객표시화면미수금표시");
            chkChangeCustomer.IsChecked = IsCfgChecked("POS_고객변경시단가재계산");
            chkEditCustMsg.IsChecked = IsCfgChecked("POS_고객변경시경고메시지생략");
            chkAddOutstanding.IsChecked = IsCfgChecked("POS_입금액미수금포함");
            chkDCview.IsChecked = IsCfgChecked("POS_할인기능숨김");
            chkNewSaleBefore.IsChecked = IsCfgChecked("POS_고객유지");
            chkSaleDirectSave.IsChecked = IsCfgChecked("POS_바로저장사용");
            chkSpecialPrice.IsChecked = IsCfgChecked("POS_특별단가저장묻지않기");
            chkSaveTax.IsChecked = IsConfigDbChecked("POS_SAVE_TAX");
            chkVatTypeUse.IsChecked = IsCfgChecked("POS_세액재계산");

            //할인기능숨김, 세금계산서 발행은 관리자만 변경
            bool isAdmin = GVar.LoginUser.IsAdminOrOfficeAdmin;
            chkDCview.IsEnabled = isAdmin;
            chkSaveTax.IsEnabled = isAdmin;

            // A missing key defaults to "1", which selects rdoClose2. A value other than "0", "1"
            // or "2" leaves all three unchecked, and SetMain then writes nothing for this key.
            string closeType = m_cfgForm.GetValue("POS_종료시처리", "1");
            if (closeType == "0")
                rdoClose1.IsChecked = true;
            else if (closeType == "1")
                rdoClose2.IsChecked = true;
            else if (closeType == "2")
                rdoClose3.IsChecked = true;

            chkDCFieldview.IsChecked = IsCfgChecked("POS_할인필드사용");
        }

        private void SetPrintType()
        {
            // The first print type shows the P2 panels and enables btnTest, the serial test print.
            // The second type shows the P1 panels instead and disables the test. With neither
            // radio checked, it behaves as the second type.
            bool controlCodeType = rdoPrintType1.IsChecked == true;
            Visibility driverVisibility = controlCodeType ? Visibility.Collapsed : Visibility.Visible;
            Visibility serialVisibility = controlCodeType ? Visibility.Visible : Visibility.Collapsed;

            dck_P1Type_1.Visibility = driverVisibility;
            dck_P1Type_2.Visibility = driverVisibility;
            dck_P2Type_1.Visibility = serialVisibility;
            dck_P2Type_2.Visibility = serialVisibility;
            btnTest.IsEnabled = controlCodeType;
        }

        private void SetMain()
        {
            // The customer code is saved under a key that includes the login office code, so
            // office 3 gives "POS_CCODE_3", in both the window store and the shared DB store.
            // LoadMain reads the default back through CustomersTable.GetPosBaseCCode, not from
            // this key directly.
            string customerKey = "POS_CCODE_" + GVar.LoginUser.OfficeCode.ToString();
            m_cfgForm.SetValue(customerKey, fbCustomer.Code);
            GVar.ConfigDB.SetValue(customerKey, fbCustomer.Code);
            // These two flags and the tax flag further down go to the shared DB store; every other
            // option goes to this window's store.
            GVar.ConfigDB.SetValue("POS_CCODE_SET", chkLocalSet.IsChecked.ToString());
            GVar.ConfigDB.SetValue("POS_CCODE_NO_PT", chkPointYn.IsChecked.ToString());

            m_cfgForm.SetValue("POS_금전함사용", ChkOpenCD.IsChecked.ToString());
            m_cfgForm.SetValue("POS_삭제시묻지않기", chkNoQMsg.IsChecked.ToString());
            m_cfgForm.SetValue("POS_신규등록시묻지않기", chkNewSaleNoQust.IsChecked.ToString());
            m_cfgForm.SetValue("POS_재고보기", ChkViewStock.IsChecked.ToString());
            m_cfgForm.SetValue("POS_합계보기", ChkTotalView.IsChecked.ToString());
            m_cfgForm.SetValue("POS_카드결제로그남김", chkCRCardLodWrite.IsChecked.ToString());
            m_cfgForm.SetValue("POS_할인금액계산", chkAutoDC.IsChecked.ToString());
            m_cfgForm.SetValue("POS_미수금숨김", chkViewReceive.IsChecked.ToString());
            m_cfgForm.SetValue("POS_동일상품한건처리", chkSumQnt.IsChecked.ToString());
            m_cfgForm.SetValue("POS_고객표시화면띄우기", ChkPosDisplay.IsChecked.ToString());
            m_cfgForm.SetValue("POS_고객표시화면미수금표시", ChkPosDisplay_Misu.IsChecked.ToString());
            m_cfgForm.SetValue("POS_고객변경시단가재계산", chkChangeCustomer.IsChecked.ToString());
            m_cfgForm.SetValue("POS_고객변경시경고메시지생략", chkEditCustMsg.IsChecked.ToString());
            m_cfgForm.SetValue("POS_입금액미수금포함", chkAddOutstanding.IsChecked.ToString());
            m_cfgForm.SetValue("POS_할인기능숨김", chkDCview.IsChecked.ToString());
            m_cfgForm.SetValue("POS_고객유지", chkNewSaleBefore.IsChecked.ToString());
            m_cfgForm.SetValue("POS_바로저장사용", chkSaleDirectSave.IsChecked.ToString());
            m_cfgForm.SetValue("POS_특별단가저장묻지않기", chkSpecialPrice.IsChecked.ToString());
            m_cfgForm.SetValue("POS_세액재계산", chkVatTypeUse.IsChecked.ToString());
            GVar.ConfigDB.SetValue("POS_SAVE_TAX", chkSaveTax.IsChecked.ToString());

            // If no close radio is checked, the stored value is left as it was.
            if (rdoClose1.IsChecked == true)
                m_cfgForm.SetValue("POS_종료시처리", "0");
            else if (rdoClose2.IsChecked == true)
                m_cfgForm.SetValue("POS_종료시처리", "1");
            else if (rdoClose3.IsChecked == true)
                m_cfgForm.SetValue("POS_종료시처리", "2");

            m_cfgForm.SetValue("POS_할인필드사용", chkDCFieldview.IsChecked.ToString());
        }
        #endregion

        #region 영수증 설정
        private void LoadReceipt()
        {
            string printType = GVar.POS_PrintType;
            // "0" checks the first print type and "1" the second; any other value checks neither.
            // SetPrintType must run after this so the panels match the radios.
            if (printType == "0")
                rdoPrintType1.IsChecked = true;
            else if (printType == "1")
                rdoPrintType2.IsChecked = true;
            SetPrintType();

            cmbPort_R.Text = GVar.POS_ReceiptPort;
            cmbRate_R.Text = GVar.POS_ReceiptRate.ToString();
            cmbPort_M.Text = GVar.POS_BoxPort;
            cmbRate_M.Text = GVar.POS_BoxRate.ToString();

            // If the stored form value matches no item, SelectedValue becomes null; "1" is then
            // written back and selected. If no item has the value "1" either, SelectedValue stays
            // null.
            cmbReceiptType.SelectedValue = m_cfgForm.GetValue("POS_영수증양식", "1");
            if (cmbReceiptType.SelectedValue == null)
            {
                m_cfgForm.SetValue("POS_영수증양식", "1");
                cmbReceiptType.SelectedValue = m_cfgForm.GetValue("POS_영수증양식", "1");
            }

            txtUpMargin.Text = GVar.POS_UpMargin;
            txtLeftMargin.Text = GVar.POS_LeftMargin;
            txtPosBillTitle.Text = m_cfgForm.GetValue("POS_영수증제목", "");
            // Defaults when a key is missing: one customer copy, one merchant copy, no
            // card-company copy, one simple receipt and two cash receipts.
            txtCardNum1.Text = m_cfgForm.GetValue("POS_영수증매수_고객용", "1");
            txtCardNum2.Text = m_cfgForm.GetValue("POS_영수증매수_가맹점용", "1");
            txtCardNum3.Text = m_cfgForm.GetValue("POS_영수증매수_카드사용", "0");
            txtCardSimpleNum.Text = m_cfgForm.GetValue("POS_간이영수증매수", "1");
            txtCashNum.Text = m_cfgForm.GetValue("POS_현금영수증매수", "2");
            chkCardBillType.IsChecked = IsCfgChecked("POS_카드영수증구분");
            txtPosName.Text = m_cfgForm.GetValue("POS_기기명칭", "");
            chkRePrint.IsChecked = IsCfgChecked("POS_영수증재발행1장출력");
            chkPrnVat.IsChecked = IsCfgChecked("POS_영수증부가세정보");
            chkPointListPrint.IsChecked = IsCfgChecked("POS_영수증포인트정보");
            chkPrintDc.IsChecked = IsCfgChecked("POS_할인표시");
            chk2Line.IsChecked = IsCfgChecked("POS_2줄인쇄");
        }

        private void SetReceipt()
        {
            // If neither radio is checked, GVar.POS_PrintType stays unchanged.
            if (rdoPrintType1.IsChecked == true)
                GVar.POS_PrintType = "0";
            else if (rdoPrintType2.IsChecked == true)
                GVar.POS_PrintType = "1";

            GVar.POS_ReceiptPort = cmbPort_R.Text.ToString();
            // int.Parse throws if either rate text is not a whole number. By then SetMain has
            // written its values and the print type is set, but DialogResult is never set and the
            // cursor stays on Wait, so the window stays open.
            GVar.POS_ReceiptRate = int.Parse(cmbRate_R.Text.ToString());
            GVar.POS_BoxPort = cmbPort_M.Text.ToString();
            GVar.POS_BoxRate = int.Parse(cmbRate_M.Text.ToString());
            // A null selection, as when the saved printer is not installed, keeps the stored
            // printer.
            if (cmbPrint_Setting.SelectedItem != null)
                GVar.Printer_PosReceipt = cmbPrint_Setting.SelectedItem.ToString();
            GVar.POS_UpMargin = txtUpMargin.Text.ToString();
            GVar.POS_LeftMargin = txtLeftMargin.Text.ToString();

            // SelectedValue.ToString() requires a receipt form to be selected.
            m_cfgForm.SetValue("POS_영수증양식", cmbReceiptType.SelectedValue.ToString());
            m_cfgForm.SetValue("POS_영수증제목", txtPosBillTitle.Text.ToString());
            m_cfgForm.SetValue("POS_영수증매수_고객용", txtCardNum1.Text.ToString());
            m_cfgForm.SetValue("POS_영수증매수_가맹점용", txtCardNum2.Text.ToString());
            m_cfgForm.SetValue("POS_영수증매수_카드사용", txtCardNum3.Text.ToString());
            m_cfgForm.SetValue("POS_간이영수증매수", txtCardSimpleNum.Text.ToString());
            m_cfgForm.SetValue("POS_현금영수증매수", txtCashNum.Text.ToString());
            m_cfgForm.SetValue("POS_카드영수증구분", chkCardBillType.IsChecked.ToString());
            m_cfgForm.SetValue("POS_기기명칭", txtPosName.Text.ToString());
            m_cfgForm.SetValue("POS_영수증재발행1장출력", chkRePrint.IsChecked.ToString());
            m_cfgForm.SetValue("POS_영수증부가세정보", chkPrnVat.IsChecked.ToString());
            m_cfgForm.SetValue("POS_영수증포인트정보", chkPointListPrint.IsChecked.ToString());
            m_cfgForm.SetValue("POS_할인표시", chkPrintDc.IsChecked.ToString());
            m_cfgForm.SetValue("POS_2줄인쇄", chk2Line.IsChecked.ToString());
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // As in Kicc_Open, the receipt port and rate globals change here, before any Save.
            GVar.POS_ReceiptPort = cmbPort_R.Text.ToString();
            GVar.POS_ReceiptRate = GMod.ConvertToInt(cmbRate_R.Text.ToString());
            if (ModSerialPrint.OpenPortSerial())
            {
                ModSerialPrint.PrintInit();
                ModSerialPrint.PrintDrawText(" ".PadLeft(41, ' '), true, true, true);
                ModSerialPrint.PrintDrawText("-".PadLeft(41, '-'), false, false, true);
                ModSerialPrint.PrintDrawText("출력 테스트!! : 정상출력", false, false, true);
                ModSerialPrint.PrintDrawText("출력 일시 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false, false, true);
                ModSerialPrint.PrintDrawText("출력 방식 : 제어코드방식", false, false, true);
                ModSerialPrint.PrintDrawText("통신 포트 : " + cmbPort_R.Text.ToString(), false, false, true);
                ModSerialPrint.PrintDrawText("통신 속도 : " + cmbRate_R.Text.ToString(), false, false, true);
                ModSerialPrint.PrintDrawText("-".PadLeft(41, '-'), false, false, true);
                for (int i = 0; i < 6; i++)
                {
                    ModSerialPrint.PrintDrawText(" ", false, false, true);
                }
                ModSerialPrint.PrintEnd();
            }
            ModSerialPrint.ClosePortSerial();
        }

        private void btnReceipt_Click(object sender, RoutedEventArgs e)
        {
            new PosReceiptSetUpWindow { Owner = this }.ShowDialog();
            // The list is refilled after the dialog closes so that edits made there appear. The
            // current SelectedValue is passed where InitControls passes null.
            FillComboBoxUtil.Fill(cmbReceiptType, ReceiptTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE, cmbReceiptType.SelectedValue);
        }

        private void PrintSucc()
        {
            // Opens with OpenKsNetPortSerial rather than OpenPortSerial and is called only after
            // KsNet_Open has closed its own connection. It prints three trailing blank lines
            // instead of six.
            if (ModSerialPrint.OpenKsNetPortSerial())
            {
                ModSerialPrint.PrintInit();
                ModSerialPrint.PrintDrawText(" ".PadLeft(41, ' '), true, true, true);
                ModSerialPrint.PrintDrawText("-".PadLeft(41, '-'), false, false, true);
                ModSerialPrint.PrintDrawText("연결테스트!!: 연결을 성공하였습니다.", false, false, true);
                ModSerialPrint.PrintDrawText("통신 포트 : " + cmbPort_Kcp.Text.ToString(), false, false, true);
                ModSerialPrint.PrintDrawText("통신 속도 : " + cmbRate_Kcp.Text.ToString(), false, false, true);
                ModSerialPrint.PrintDrawText("-".PadLeft(41, '-'), false, false, true);
                for (int i = 0; i < 3; i++)
                {
                    ModSerialPrint.PrintDrawText(" ", false, false, true);
                }
                ModSerialPrint.PrintEnd();
            }
            ModSerialPrint.ClosePortSerial();
        }

        private void rdoPrintType1_Click(object sender, RoutedEventArgs e)
        {
            SetPrintType();
        }

        private void rdoPrintType2_Click(object sender, RoutedEventArgs e)
        {
            SetPrintType();
        }
        #endregion

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is restored only when all three Set methods return. Setting
            // DialogResult to true then closes the dialog, which runs Window_Closing.
            this.Cursor = Cursors.Wait;
            SetVan();
            SetMain();
            SetReceipt();
            this.Cursor = Cursors.Arrow;
            DialogResult = true;
        }

        private void btnH_AutoDC_Click(object sender, RoutedEventArgs e)
        {
            // The help buttons only show fixed text and change no setting.
            MsgBox.ShowInformation("『할인금액 자동계산』설정 사용시\n\n총금액의 10프로를 기준으로 자동계산됩니다.(현금결제시)\n\n남은 차액의 전부를 할인금액에 등록을 하기위해선 잔액버튼을\n\n활용바랍니다.", ApplicationDetails.ProductName);
        }

        private void btnH_ChangeCustomer_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation("해당기능은 고객변경시\n\n변경된 고객의 단가기준으로 재 계산하는 기능입니다.\n\n이미 입금이 된 자료는 고객이 변경 되지 않습니다.", ApplicationDetails.ProductName);
        }

        private void btnH_SaveTax_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowInformation("『세금계산서 발행』설정 사용시(관리자권한)\n\n현금영수증 발행과 카드결제시\n\n내부발행기능(계산서 발행)을 포함하는 기능입니다.\n\n복합결제일 경우에는 적용이 되지 않습니다.", ApplicationDetails.ProductName);
        }
    }
}
