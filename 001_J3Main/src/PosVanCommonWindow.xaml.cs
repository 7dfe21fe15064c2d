/*
 * Runs one card or cash-receipt approval or cancellation against a payment terminal in a modal WPF
 * window and closes it with DialogResult true only when the VAN response row says "O". The caller
 * fills m_VanType, m_dtTable, m_bMisuSave and m_dNoTax before showing it; approvals start as soon
 * as the content renders, and cancellations start from the save button. m_iVanType selects one of
 * four transports: KsNet through window messages, KsNet IC through a blocking call, KICC through a
 * polling timer, or KICC IC through an HTTP request to a local EasyCard process. Every path shares
 * the request and response rows held on ModVan: the request row is inserted before sending, and
 * the response row is inserted afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Text;

using MjLib;
using J3Main.DbObject;
using J3Main.BaseClasses;

using DevExpress.Xpf.Core;
using Newtonsoft.Json.Linq;

namespace J3Main {
	/// <summary>
	/// PosVanCommonWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class PosVanCommonWindow : Window {
        /// <summary>
        /// Selects the operation. The integer value is also stored in the request row's cashcard
        /// column, so reordering the members changes the stored data. ETC is the unset default, and
        /// ContentRendered closes the window with false when it is still ETC.
        /// </summary>
        public enum VanRequestType {
            ETC = -1,
            CARD_APP = 0,
            CARD_CANCEL = 1,
            CASH_APP = 2,
            CASH_CANCEL = 3,
        }

        
        /// <summary>
        /// Per-user window configuration, passed to the shared load and close helpers.
        /// </summary>
        IConfigManager m_cfgForm;

        public int ResultMasterIdx { get; set; }
        public bool m_bMisuSave { get; set; }
        public int m_iCcode { get; set; }
        /// <summary>
        /// Source of the transaction. Only row 0 is read, for dealdate, remarks, amount, allot,
        /// submemo, dealidx, vat and approvaltype.
        /// </summary>
        public DataTable m_dtTable { get; set; }
        public PosVanCommonWindow.VanRequestType m_VanType { get; set; }
        public double m_dNoTax { get; set; }

        /// <summary>
        /// Hooked into the window's message loop so the KsNet module can post its results to this
        /// window's handle.
        /// </summary>
        private System.Windows.Interop.HwndSource m_source;

        private PosCashPayWindow.CashPayType m_CashPayType;

        DbObject.VanInDataTable m_dbVanIn;
        DbObject.VanOutDataTable m_dbVanOut;

        /// <summary>
        /// Counts how many times the type-16 status message has arrived. The first arrival is shown
        /// as initialisation, and any later one is treated as cancellation at the terminal.
        /// </summary>
        private int m_iInitCnt;

        /// <summary>
        /// Set true in VanRequest_KsNet only after OpenCAT succeeds. While it is still false, a
        /// type-21 status message ends the window with a communication error.
        /// </summary>
        private bool m_bComYn;

        /// <summary>
        /// Transport selector copied from GVar.POS_Van on load: 0 KsNet, 1 KsNet IC, 2 KICC, 3 KICC
        /// IC. Any other value sends nothing.
        /// </summary>
        private int m_iVanType;

        public PosVanCommonWindow(PosCashPayWindow.CashPayType _CashPayType) {
            InitializeComponent();

            // The VanIn table records the request sent to the VAN, and the VanOut table records
            // the response received.
            m_dbVanIn = new DbObject.VanInDataTable(GVar.Db);
            m_dbVanOut = new DbObject.VanOutDataTable(GVar.Db);

            m_iInitCnt = 0;

            m_CashPayType = _CashPayType;
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            this.ResultMasterIdx = -1;
            this.m_iCcode = -1;
            // The defaults mark "no result, no cancel source". A caller that leaves m_VanType
            // unchanged gets an immediate false result.
            this.m_VanType = VanRequestType.ETC;
            this.m_bMisuSave = false;
            m_bComYn = false;
            m_iVanType = 0;
        }

        #region Event...


		/// <summary>
		/// If the common loader fails, the window closes before any terminal work starts.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			if (!GMod.WindowLoadedCommon(this, m_cfgForm)) {
				this.Close(); return;
			}
            ThemeManager.SetThemeName(this.dtpAppdate, "Default");
            txtAppTotal.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;

            // The transport choice is read here, so a change to GVar.POS_Van takes effect the next
            // time a window is opened.
            m_iVanType = GVar.POS_Van;
            switch (m_CashPayType) {
                case PosCashPayWindow.CashPayType.CARD:
                    this.Title = this.Title + " - " + "『카드』";
                    break;
                case PosCashPayWindow.CashPayType.RECEIPT:
                    this.Title = this.Title + " - " + "『현금 영수증 승인』";
                    break;
            }
            
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			GMod.WindowClosingCommon(this, m_cfgForm);
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
		}
        #endregion

        #region Function...
        /// <summary>
        /// Runs after the first render so the progress text box is visible while the request is
        /// sent. Approvals hide the cancel panel and send at once. Cancellations fill that panel
        /// from row 0 and wait for btnSave.
        /// </summary>
        void Window_ContentRendered(object sender, EventArgs e) {
            if (m_VanType == VanRequestType.CARD_APP || m_VanType == VanRequestType.CASH_APP) {
                Grp_CanCel.Visibility = Visibility.Collapsed;

                switch (m_iVanType) {
                    case 0:
                        VanRequest_KsNet();
                        break;
                    case 1:
                        VanRequest_KsNet_Ic();
                        break;
                    case 2:
                        VanRequest_Kicc();
                        break;
                    case 3:
                        VanRequest_Kicc_Ic();
                        break;
                }
            } else if (m_VanType == VanRequestType.CARD_CANCEL || m_VanType == VanRequestType.CASH_CANCEL) {
                Grp_Main.Visibility = Visibility.Collapsed;

                // For a cancel, the original approval number is kept in remarks, and the date and
                // amount of the original deal are shown for checking.
                dtpAppdate.EditValue = GMod.ConvertToDateTime(m_dtTable.Rows[0]["dealdate"]);
                txtAppNumber.Text = m_dtTable.Rows[0]["remarks"].ToString();
                txtAppTotal.Text = m_dtTable.Rows[0]["amount"].ToString();

                // Card cancels show the instalment (allot), and cash cancels show the receipt type
                // from submemo.
                if (m_VanType == VanRequestType.CARD_CANCEL) {
                    dcp_sub1.Visibility = Visibility.Visible;
                    dcp_sub2.Visibility = Visibility.Collapsed;
                    cmbCardDiv.Text = m_dtTable.Rows[0]["allot"].ToString();
                } else if (m_VanType == VanRequestType.CASH_CANCEL) {
                    dcp_sub1.Visibility = Visibility.Collapsed;
                    dcp_sub2.Visibility = Visibility.Visible;
                    txtAppCashType.Text = m_dtTable.Rows[0]["submemo"].ToString();
                }
            } else
                DialogResult = false;
        }

        /// <summary>윈도우 핸들을 얻는다.
        /// 윈도우 핸들을 얻어 두는 이유는 처리 결과를 윈도우 메시지로 전송받기 위해서이다.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            // The message hook is attached only when m_iVanType is 0 at this moment, so only the
            // KsNet path receives its results through WndProc.
            if (m_iVanType == 0) {
                base.OnSourceInitialized(e);
                m_source = (System.Windows.PresentationSource.FromVisual(this) as HwndSource);
                m_source.AddHook(WndProc);
            }
        }

        /// <summary>윈도우 메시지 핸들러
        /// 결제 요청에 대한 결제 모듈의 처리 결과를 윈도우 메시지로 전송 받는다.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Message 1224 carries an error code in wParam. Message 1225 carries a buffer of
            // wParam bytes at lParam, which is copied out before it is read.
            if (msg == 1224) {
                int errorCode = wParam.ToInt32();

                MessageBox.Show("오류[" + errorCode + "]");
            } else if (msg == 1225) //수신메시지 INFO
            {
                int msgLength = wParam.ToInt32();
                byte[] recvMsg = new byte[msgLength];
                Marshal.Copy(lParam, recvMsg, 0, msgLength);
                // A 6-byte message whose second byte is 0xB1 is skipped. An 8-byte message is a
                // status report keyed by byte 5. A longer message is a full response. Any other
                // length reveals the dcp_1 and dcp_2 panels.
                if (msgLength != 6 || recvMsg[1] != 0xB1) {
                    if (msgLength == 8) {
                        switch (recvMsg[5]) {
                            case 0x58:  // X //0x5803 작업 상태정보 전달 
                                showMessage("통신장애", 1);
                                break;

                            case 0x59:  // Y //0x5903 승인, 취소 요청에 대한 성공응답
                                showMessage("통신장애로 인한 망취소 성공", 1);
                                break;

                            case 0x49:  // I
                                showMessage("IC 제거에 따른 망취소 성공", 1);
                                break;

                            case 0x5A:  // Z
                                showMessage("2차 거절에 따른 망취소 성공", 1);
                                break;

                            case 0x79:  // y
                                showMessage("통신장애로 인한 망취소 실패", 1);
                                break;

                            case 0x69:  // i
                                showMessage("IC 제거에 따른 망취소 실패", 1);
                                break;

                            case 0x7A:  // z
                                showMessage("2차 거절에 따른 망취소 실패", 1);
                                break;

                            // Type 21 aborts only if OpenCAT has not yet succeeded. Once m_bComYn
                            // is true, the message is ignored.
                            case 21:
                                if (m_bComYn == false) {
                                    MessageBox.Show("통신상태 오류가 발생하였습니다.\n다시 시도하여 주십시오.");
                                    this.Exit();
                                } else {
                                    m_bComYn = true;
                                }
                                break;

                            case 16:  // 초기화
                                if (m_iInitCnt == 0) {
                                    showMessage("초기화", 1);
                                    m_iInitCnt++;
                                } else {
                                    MessageBox.Show("단말기에서 취소");
                                    this.Exit();
                                }
                                break;

                            case 6:  // 통신상태 확인 시 정상응답
                                showMessage("통신상태 확인 시 정상응답", 1);
                                break;

                            case 49:  // 1  //0x313331 IC 옵션이  [3]일 때 통신시작 응답
                                showMessage("통신시작", 1);
                                break;

                            case 50:  // 2	//0x323332 IC 옵션이  [3]일 때 금액전송 응답
                                showMessage("금액전송응답", 1);
                                break;

                            case 52:  // 4  //0x343334 IC 카드제거 (통신 전)
                                showMessage("IC 카드제거(통신 전)", 1);
                                break;

                            case 53:  // 5  //0x353335 IC 카드 Block
                                showMessage("IC 카드 Block", 1);
                                break;

                            case 54:  // 6  //0x363336 Fallback
                                showMessage("Fallback", 1);
                                break;

                            case 55:  // 7  //0x373337 1차 거절
                                showMessage("1차 거절", 1);
                                break;

                            case 57:  // 9  //0x383338 전자서명 시작
                                showMessage("전자서명 시작", 1);
                                break;

                            case 58:  // :  //0x3A333A 전자서명 종료
                                showMessage("전자서명 종료", 1);
                                break;
                        }
                    } else if (msgLength > 8) {
                        // Long messages whose byte 5 is 'Z' or 'z' are not parsed as responses.
                        // Those bytes are used above for the second-refusal network cancel
                        // reports.
                        if (recvMsg[5] != 'Z' && recvMsg[5] != 'z') {
                            // SetTextRecvData fills ModVan.m_dbRowVanOut from the raw bytes. After
                            // a successful parse, the response row is inserted and the request row
                            // is stamped with the updater before the terminal is sent its closing
                            // code and released.
                            if (ModVan.SetTextRecvData(recvMsg)) {
                                DbInsertVanOut();
                                DbUpdateVanIn();
                                ModksNet_Dongle.WriteToCAT(48);
                                ModksNet_Dongle.CATAsyncClose();

                                if (ModVan.m_dbRowVanOut["response"].ToString() == "O") {
                                    DialogResult = true;
                                } else {
                                    MessageBox.Show("결제가 실패되었습니다.");
                                    this.Exit();
                                }
                            } else {
                                // If the reply cannot be parsed, the request row inserted by
                                // SetVanDB is removed so no unanswered request remains stored. The
                                // window stays open after the message.
                                DbDeleteVanIn();

                                MessageBox.Show("응답전문을 수신하지 못하였습니다!");
                            }
                        }
                    } else {
                        dcp_1.Visibility = Visibility.Visible;
                        dcp_2.Visibility = Visibility.Visible;
                    }
                }
            }
            // handled is never set, so WPF still passes every message on to its normal processing.
            return System.IntPtr.Zero;
        }

        /// <summary>
        /// Order matters: check the CAT link, load the VAN setup, insert the request row through
        /// SetVanDB, build the request text, open the module on this window's handle, probe the
        /// terminal, then send. Any failure before sending closes the window with false. The result
        /// later arrives in WndProc, not here.
        /// </summary>
        private void VanRequest_KsNet() {
            string sTxt = String.Empty;

            showMessage("CAT장비 연결상태를 확인합니다.", 1);
            if (!ModksNet_Dongle.CAT_ConectYn()) {
                DialogResult = false;
                return;
            }

            if (!ModVan.SetVanSetup(m_VanType)) {
                MessageBox.Show("Van사 관련정보를 가져오는 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            SetVanDB();

            sTxt = ModVan.MakeTextLayOut();
            if (sTxt == "") {
                MessageBox.Show("VAN사 요청전문 생성시 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            showMessage("KsNet모듈을 초기화 합니다.", 1);
            if (!ModksNet_Dongle.OpenCAT(m_source.Handle)) {
                DialogResult = false;
                return;
            }

            // This flag must be set before the probe below, because a type-21 reply to it would
            // otherwise end the window.
            m_bComYn = true;

            showMessage("통신상태 체크", 1);
            // A negative return from the probe means the terminal did not answer, so the async
            // channel opened just above is closed again.
            if (ModksNet_Dongle.WriteToCAT(80) < 0) {
                MessageBox.Show("단말기와의 통신상태가 정상적이지 않습니다.");
                ModksNet_Dongle.CATAsyncClose();
                DialogResult = false;
                return;
            }

            showMessage("KCP보안단말 연결 성공", 1);

            VanRequest_KsNet_Text(sTxt);
        }

        private void VanRequest_KsNet_Text(string _sText) {
            // This only queues the text. Success is reported later through window messages, so
            // only a send failure is handled here.
            if (!ModksNet_Dongle.TextSend(_sText))
                DialogResult = false;
        }

        /// <summary>
        /// Synchronous KsNet IC path. The request text gets a four-digit length prefix and is sent
        /// with KSCATApproval, which fills bRecvMsg with the reply. The window blocks until that
        /// call returns.
        /// </summary>
        private void VanRequest_KsNet_Ic() {
            string sTxt = String.Empty;
            int iRet = 0;

            byte[] bRecvMsg = new byte[4096];
            
            string sRecv = String.Empty;
            string sLen = String.Empty;
            string sRecvCode = string.Empty;

            Encoding encH_C = Encoding.GetEncoding("ks_c_5601-1987");
            ASCIIEncoding encASCII = new ASCIIEncoding();

            string strIp = "127.0.0.1";
            int port = 27015;

            if (!ModVan.SetVanSetup(m_VanType)) {
                MessageBox.Show("Van사 관련정보를 가져오는 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            SetVanDB();

            sTxt = ModVan.MakeTextLayOut();
            if (sTxt == "") {
                MessageBox.Show("VAN사 요청전문 생성시 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            // Example: a 150-character request becomes "0150" followed by the text, so the length
            // passed on is 154.
            sLen = String.Format("{0:0000}", sTxt.Length);
            sTxt = sLen + sTxt;

            iRet = ModksNet_Dongle.KSCATApproval(bRecvMsg, strIp, port, sTxt, sTxt.Length, 0);
            // A return of zero or less means no reply was received. The message asks the user to
            // check that KSCAT.exe is running.
            if (iRet <= 0) {
                MessageBox.Show("신용승인 요청이 실패 되었습니다.\n\nKSCAT.exe 프로그램이 실행 중 인지 확인 하여 주십시오", "확인");
                DialogResult = false;
                return;
            }
            
            // The whole 4096-byte buffer is decoded with the ks_c_5601-1987 code page so the
            // status character can be read by character position.
            sRecv = encH_C.GetString(bRecvMsg, 0, bRecvMsg.Length);
            // Character index 40 holds the reply status, and "F" means the user cancelled on the
            // terminal. The request row is left in place on this path.
            sRecvCode = sRecv.Substring(40, 1);

            if (sRecvCode == "F") {
                MessageBox.Show("사용자가 취소하였습니다.");
                DialogResult = false;
                return;
            }

            KsNet_Ic_Parsing(bRecvMsg);
        }

        /// <summary>
        /// Shared ending for replies received in one piece. A parsed reply stores the response row
        /// and closes with true only when the response is "O". An unparsable reply deletes the
        /// request row and closes with false.
        /// </summary>
        private void KsNet_Ic_Parsing(byte[] _sRecvMsg) {
            if (ModVan.SetTextRecvData(_sRecvMsg)) {
                DbInsertVanOut();
                DbUpdateVanIn();

                if (ModVan.m_dbRowVanOut["response"].ToString() == "O") {
                    DialogResult = true;
                } else {
                    DialogResult = false;
                }
            } else {
                DbDeleteVanIn();

                MessageBox.Show("응답전문을 수신하지 못하였습니다!");

                DialogResult = false;
            }
        }

        /// <summary>
        /// KICC path. The module is loaded on the configured serial port and rate, reset, and given
        /// two commands. The second command carries the request text, and its result is collected
        /// by the timer started between them.
        /// </summary>
        private void VanRequest_Kicc() {
            int iRet = 0;
            string sTxt = string.Empty;
            byte[] bReturn = new byte[4096];

            if (!ModVan.SetVanSetup(m_VanType)) {
                MessageBox.Show("Van사 관련정보를 가져오는 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            SetVanDB();

            sTxt = ModVan.MakeTextLayOut();
            if (sTxt == "") {
                MessageBox.Show("VAN사 요청전문 생성시 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            showMessage("KICC모듈을 초기화 합니다.", 1);
            // Unloading first releases any module left loaded by an earlier window before KLoad
            // opens the port again.
            ModKicc_Dongle.KUnLoad();

            int iPort = 1;
            // The port number is taken from a name such as "COM3", which gives 3. A name without
            // "COM" leaves the default of 1.
            if (GVar.POS_KcpPort.Contains("COM")) {
                iPort = Convert.ToInt32(GVar.POS_KcpPort.Replace("COM", ""));
            }
            int iRate = GVar.POS_KcpRate;
            
            showMessage("통신상태 체크", 1);

            iRet = ModKicc_Dongle.KLoad(iPort, iRate, bReturn);
            if (iRet < 0) {
                // On a load failure, the module returns its own message in bReturn, decoded with
                // the system default code page.
                MessageBox.Show(System.Text.Encoding.Default.GetString(bReturn));
                
                ModKicc_Dongle.KUnLoad();
                
                DialogResult = false;
                return;
            }

            showMessage("장비연결상태 체크", 1);
            if (ModKicc_Dongle.KReqReset() < 0) {
                MessageBox.Show("장비가 정상적으로 연결되지 않았습니다.\n\n장비가 정상적으로 연결되어 있는지, 통신속도가 올바르게\n\n적용되어 있는지 다시 확인 하여 주십시오", "확인");

                ModKicc_Dongle.KUnLoad();
                
                DialogResult = false;
                return;
            }

            iRet = ModKicc_Dongle.KReqCmd(253, 0, 0, "TM", bReturn);

            showMessage("KCP보안단말 연결 성공", 1);

            // The timer is started before the request command so that no event from the request
            // can be missed.
            SetTimer();

            iRet = ModKicc_Dongle.KReqCmd(253, 0, 0, sTxt, bReturn);
        }

        /// <summary>
        /// The timer is held only by its Tick handler, which reaches it through sender in order to
        /// stop it.
        /// </summary>
        private void SetTimer() {
            DispatcherTimer tmr = new DispatcherTimer();
            tmr.Interval = TimeSpan.FromMilliseconds(100);
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Start();
        }

        /// <summary>
        /// Polls the KICC module every 100 ms. Only events for command 253 are acted on, and every
        /// other event leaves the timer running. Each outcome for command 253 unloads the module,
        /// stops the timer and sets DialogResult, so at most one result is handled.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e) {
            int iCmd = 0;
            int iParam = 0;
            int iEvent = 0;
            int iEventInfo = 0;
            int iRet = 0;
            byte[] bStatus = new byte[2048];
            byte[] bData = new byte[4096];

            iRet = ModKicc_Dongle.KGetEvent(ref iCmd, ref iParam, ref iEvent, ref iEventInfo, bStatus, bData);
            if (iRet >= 0) {
                if (iCmd == 253) {
                    // Event info 0 means the reply is in bStatus and is parsed. Any other value is
                    // treated as a failed receipt.
                    if (iEventInfo == 0) {
                        
                        if (ModVan.SetTextRecvData(bStatus)) {
                            DbInsertVanOut();
                            DbUpdateVanIn();

                            if (ModVan.m_dbRowVanOut["response"].ToString() == "O") {
                                showMessage("전문 수신 성공", 1);
                                
                                ModKicc_Dongle.KUnLoad();
                                ((DispatcherTimer)sender).Stop();
                               
                                DialogResult = true;
                                return;
                            } else if (ModVan.m_dbRowVanOut["response"].ToString() == "X") {
                                showMessage("전문은 수신하였으나 결제 실패", 1);
                            
                                ModKicc_Dongle.KUnLoad();
                                ((DispatcherTimer)sender).Stop();
                                
                                DialogResult = false;
                                return;
                            }
                            else {
                                DbDeleteVanIn();
                               
                                showMessage("전문은 수신하였으나 결제 실패", 1);
                               
                                ModKicc_Dongle.KUnLoad();
                                ((DispatcherTimer)sender).Stop();
                               
                                DialogResult = false;
                                return;
                            }
                        } else {
                            DbDeleteVanIn();
                           
                            showMessage("전문 수신 실패", 1);
                         
                            ModKicc_Dongle.KUnLoad();
                            ((DispatcherTimer)sender).Stop();
                           
                            DialogResult = false;
                            return;
                        }
                    } else {
                        DbDeleteVanIn();
                       
                        showMessage("전문수신실패", 1);
                     
                        ModKicc_Dongle.KUnLoad();
                        ((DispatcherTimer)sender).Stop();
                      
                        DialogResult = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// KICC IC path. The request goes to the EasyCard process as an HTTP POST, and the reply
        /// comes back as JSONP. The process must already be running, because no other check is made
        /// before sending.
        /// </summary>
        private void VanRequest_Kicc_Ic() {
            // EasyCard 실행파일 확인후 없으면, Success false
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("EasyCard");
            string sTxt = string.Empty;
            string sRecv = string.Empty;


            if (processes.Length < 1) {
                MessageBox.Show("EasyCard.exe 프로그램이 샐행 중 인지 확인하여 주십시오", "확인");
                DialogResult = false;
                return;
            }

            if (!ModVan.SetVanSetup(m_VanType)) {
                MessageBox.Show("Van사 관련정보를 가져오는 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            SetVanDB();

            sTxt = ModVan.MakeTextLayOut();
            if (sTxt == "") {
                MessageBox.Show("VAN사 요청전문 생성시 오류가 발생하였습니다.");
                DialogResult = false;
                return;
            }

            showMessage("요청전문 생성완료", 1);

            showMessage("EASYCARD 프로그램 호출", 1);

            // The request text is passed as the REQ query parameter, and the callback name added
            // here is stripped from the reply below.
            sTxt = "http://127.0.0.1/?callback=jsonp12345678983543344&REQ=" + sTxt;

            // WinHttpRequest is created through COM by its ProgID and used late-bound through
            // dynamic.
            dynamic http = Activator.CreateInstance(Type.GetTypeFromProgID("WinHttp.WinHttpRequest.5.1"));
            // All four timeouts (resolve, connect, send, receive) are 60000 ms, which bounds how
            // long WaitForResponse can block the UI thread.
            http.SetTimeouts(60000, 60000, 60000, 60000);
            http.Open("POST", sTxt, true);

            http.Send();

            http.WaitForResponse();
            
            // Removing the callback name and the parentheses leaves the JSON object for
            // JObject.Parse.
            sRecv = System.Text.Encoding.Default.GetString(http.ResponseBody);
            sRecv = sRecv.Replace("jsonp12345678983543344", "");
            sRecv = sRecv.Replace("(", "");
            sRecv = sRecv.Replace(")", "");


            try {
                JObject recvJson = JObject.Parse(sRecv);

                showMessage("응답전문 수신 완료", 1);

                Kicc_Ic_Parsing(recvJson);
            } catch (Newtonsoft.Json.JsonReaderException jre) {
                DbDeleteVanIn();
                MessageBox.Show("EASYCARD 프로그램과 통신중 오류가 발생하였습니다.\n\n" + jre.Message, "확인");
                DialogResult = false;
            } catch (Exception ex) {
                DbDeleteVanIn();
                MessageBox.Show("EASYCARD 프로그램과 통신중 오류가 발생하였습니다.\n\n" + ex.Message, "확인");
                DialogResult = false;
            }
        }

        /// <summary>
        /// SUC "01" means the payment was cancelled, so the request row is deleted before any
        /// parsing. Otherwise the JSON fields fill the response row, and "O" gives true, "X" keeps
        /// the request row with false, and anything else deletes the request row with false.
        /// </summary>
        private void Kicc_Ic_Parsing(JObject _jObj) {
            if (_jObj["SUC"].ToString() == "01") {
                DbDeleteVanIn();
                MessageBox.Show("사용자가 취소하였거나\n\n기타 사유로 인해 결제가 취소되었습니다.", "확인");
                DialogResult = false;
                return;
            }

            if (ModVan.SetTextRecvData_Json(_jObj)) {
                DbInsertVanOut();
                DbUpdateVanIn();

                if (ModVan.m_dbRowVanOut["response"].ToString() == "O") {
                    showMessage("전문 수신 성공", 1);
                    
                    DialogResult = true;
                    return;
                } else if (ModVan.m_dbRowVanOut["response"].ToString() == "X") {
                    showMessage("전문은 수신하였으나 결제 실패", 1);
                    
                    DialogResult = false;
                    return;
                }
                else {
                    DbDeleteVanIn();
                    
                    showMessage("전문은 수신하였으나 결제 실패", 1);
                    
                    DialogResult = false;
                    return;
                }
            } else {
                DbDeleteVanIn();
                
                showMessage("전문 수신 실패", 1);

                DialogResult = false;
                return;
            }
        }

        /// <summary>
        /// Inserts row 0 of ModVan.m_VanInTable, the row built in SetVanDB. This must happen before
        /// any request is sent.
        /// </summary>
        private bool DbInsertVanIn() {
            if (!m_dbVanIn.InsertRow(ModVan.m_VanInTable.Rows[0], true))
                return false;

            return true;
        }

        /// <summary>
        /// Stamps the current user as updater, then writes row 0 back. It is called only after a
        /// response row has been stored.
        /// </summary>
        private bool DbUpdateVanIn() {
            ModVan.m_VanInTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            return m_dbVanIn.UpdateRow(ModVan.m_VanInTable.Rows[0], true);
        }

        /// <summary>
        /// Deletes the request row by its code column, so the row must already have been inserted
        /// and hold its key.
        /// </summary>
        private bool DbDeleteVanIn() {
            String sCode = ModVan.m_VanInTable.Rows[0]["code"].ToString();

            if (sCode == null)
                return false;

            if (!m_dbVanIn.DeleteRow(sCode, false)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts the response row that ModVan filled while parsing the reply.
        /// </summary>
        private bool DbInsertVanOut() {
            if (!m_dbVanOut.InsertRow(ModVan.m_VanOutTable.Rows[0], true))
                return false;

            return true;
        }


        /// <summary>
        /// Same pattern as DbUpdateVanIn, applied to the response row.
        /// </summary>
        private bool DbUpdateVanOut() {
            ModVan.m_VanOutTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            return m_dbVanOut.UpdateRow(ModVan.m_VanOutTable.Rows[0], true);
        }

        /// <summary>
        /// Resets both ModVan tables and builds fresh request and response rows from row 0 of
        /// m_dtTable. The request row is inserted at once. The response row is only prepared here
        /// and is inserted after a reply arrives.
        /// </summary>
        private void SetVanDB() {
            DataRow dRow = this.m_dtTable.Rows[0];

            ModVan.m_VanInTable.Clear();
            ModVan.m_dbRowVanIn = m_dbVanIn.GetNewRow(ModVan.m_VanInTable);

            ModVan.m_dbRowVanIn["ocode"] = GVar.LoginUser.OfficeCode;
            // For a misu save no deal index is written, so dealidx is left at the row's default.
            if (!m_bMisuSave)
                ModVan.m_dbRowVanIn["dealidx"] = (int)dRow["dealidx"];

            ModVan.m_dbRowVanIn["cashcard"] = (int)m_VanType;
            ModVan.m_dbRowVanIn["sno"] = "";
            ModVan.m_dbRowVanIn["danno"] = "";
            ModVan.m_dbRowVanIn["cardgu"] = "A";
            ModVan.m_dbRowVanIn["cardno"] = "";
            ModVan.m_dbRowVanIn["yearmon"] = "";
            // amount is cast directly and must already be a double. vat is parsed from its text
            // form.
            ModVan.m_dbRowVanIn["price"] = (double)dRow["amount"];
            ModVan.m_dbRowVanIn["vat"] = Double.Parse(dRow["vat"].ToString());
            ModVan.m_dbRowVanIn["allot"] = dRow["allot"].ToString();
            // Cancels must carry the original approval number and date, formatted as
            // year-month-day, so the VAN can match the earlier approval.
            if (m_VanType == VanRequestType.CARD_CANCEL || m_VanType == VanRequestType.CASH_CANCEL) {
                ModVan.m_dbRowVanIn["agreeno"] = dRow["remarks"].ToString();
                ModVan.m_dbRowVanIn["agreedate"] = DateTime.Parse(dRow["dealdate"].ToString()).ToString("yyyy-MM-dd");
            } else {
                ModVan.m_dbRowVanIn["agreeno"] = "";
                ModVan.m_dbRowVanIn["agreedate"] = "";
            }
            ModVan.m_dbRowVanIn["passwd"] = "";
            // Only cash transactions carry the receipt approval type. Card transactions store 0.
            if (m_VanType == VanRequestType.CASH_APP || m_VanType == VanRequestType.CASH_CANCEL)
                ModVan.m_dbRowVanIn["cashtype"] = dRow["approvaltype"];
            else
                ModVan.m_dbRowVanIn["cashtype"] = 0;

            ModVan.m_dbRowVanIn["data_creator"] = GVar.LoginUser.UserCode;
            ModVan.m_dbRowVanIn["data_updater"] = GVar.LoginUser.UserCode;

            // AcceptChanges marks the new row as unchanged before DbInsertVanIn passes it to
            // InsertRow.
            ModVan.m_dbRowVanIn.AcceptChanges();
            this.DbInsertVanIn();

            ModVan.m_VanOutTable.Clear();
            ModVan.m_dbRowVanOut = m_dbVanOut.GetNewRow(ModVan.m_VanOutTable);

            ModVan.m_dbRowVanOut["ocode"] = GVar.LoginUser.OfficeCode;
            if (!m_bMisuSave)
                ModVan.m_dbRowVanOut["dealidx"] = (int)dRow["dealidx"];
            ModVan.m_dbRowVanOut["data_creator"] = GVar.LoginUser.UserCode;
            ModVan.m_dbRowVanOut["data_updater"] = GVar.LoginUser.UserCode;

            ModVan.m_dbRowVanIn.AcceptChanges();

            // The tax-free amount is handed to ModVan for the request text, which MakeTextLayOut
            // builds after this method returns.
            ModVan.m_dNoTax = m_dNoTax;
        }

		#endregion

        /// <summary>
        /// Appends a progress line to the receipt box when newline is 1, then moves the caret to
        /// the end and scrolls so the latest line is visible.
        /// </summary>
        private void showMessage(string msg, int newline) {
            txtReceipt.Text += msg;

            if (newline == 1)
                txtReceipt.Text += "\r\n";

            txtReceipt.SelectionStart = txtReceipt.Text.Length;
            txtReceipt.ScrollToEnd();
        }

        /// <summary>
        /// Appends raw bytes in one of three forms: type 0 decodes them with code page 949, type 1
        /// writes each byte as one character, and type 2 writes hex pairs, so {0x1A, 0x05} becomes
        /// "1A 05". Any other type appends nothing.
        /// </summary>
        private void showMessage(byte[] msg, int type, int newline) {
            if (type == 0) {
                txtReceipt.Text += Encoding.GetEncoding(949).GetString(msg);
            } else if (type == 1) {
                foreach (byte b in msg) {
                    txtReceipt.Text += String.Format("{0}", Convert.ToChar(b));
                }
            } else if (type == 2) {
                for (int i = 0; i < msg.Length; i++) {
                    txtReceipt.Text += String.Format("{0:X2}", msg[i]);
                    if (i < msg.Length - 1)
                        txtReceipt.Text += " ";
                }
            }
            if (newline == 1) {
                txtReceipt.Text += "\r\n";
            }
            txtReceipt.SelectionStart = txtReceipt.Text.Length;
            txtReceipt.ScrollToEnd();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Exit();
        }

        /// <summary>
        /// Closes the KsNet async channel on every path before setting DialogResult false.
        /// </summary>
        private void Exit() {
            ModksNet_Dongle.CATAsyncClose();
            DialogResult = false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        /// <summary>
        /// Starts the request for a cancellation after the user has checked the shown values. Both
        /// buttons are disabled afterwards so the request cannot be sent twice.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            Grp_Main.Visibility = Visibility.Visible;
            switch (m_iVanType) {
                case 0:
                    VanRequest_KsNet();
                    break;
                case 1:
                    VanRequest_KsNet_Ic();
                    break;
                case 2:
                    VanRequest_Kicc();
                    break;
                case 3:
                    VanRequest_Kicc_Ic();
                    break;
            }

            this.btnSave.IsEnabled = false;
            this.btnClose.IsEnabled = false;
        }
    }
}
