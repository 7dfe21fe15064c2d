/*
 * A modal WPF dialog lets the user pick a publish, publish-and-print, cancel-publish or e-mail
 * action for a statement, and edit the many print options behind it. The constructor reads each
 * option from a per-window config store into the public properties. Window_Loaded then hides
 * action buttons by mode, and InitControls copies the properties into the controls and sets which
 * dependent controls are enabled. Click handlers keep those enable rules while the user edits, and
 * the action buttons record a Result and set DialogResult. Any close runs SaveOptions, which
 * writes the control states back to the config store; the public properties are not refreshed from
 * the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MjLib;
using MjWpfForms;
using System.Diagnostics;
using J3Main.Modules;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.Printing;
using J3Main.DbObject;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using MjWpfControls;
using DevExpress.Xpf.Editors;
using J3Main.UserControls;
using System.Windows.Media;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for ReceiptOptionWindow.xaml
    /// </summary>
    public partial class ReceiptOptionWindow : Window
    {
        /// <summary>
        /// Config store keyed by this window's type name. LoadReceiptOptions reads from it, and
        /// SaveOptions and SetSealImg write to it, so it must be assigned before LoadReceiptOptions
        /// runs.
        /// </summary>
        IConfigManager m_cfgForm;

        /// <summary>
        /// Mode passed by the caller; Window_Loaded switches on it to pick the title suffix and
        /// which action buttons stay visible.
        /// </summary>
        ReceiptManageUC.Mode m_PublishMode;
        /// <summary>
        /// In PUBLISH and SEND_EMAIL modes, true hides the publish button and keeps cancel-publish;
        /// false does the reverse.
        /// </summary>
        bool m_IsPublished;

        /// <summary>
        /// Action chosen in the dialog, stored in m_Result just before DialogResult is set to true;
        /// it has no meaning when the dialog closes any other way.
        /// </summary>
        public enum Result
        {
            PUBLISH,
            PUBLISH_PRINT,
            PUBLISH_CANCEL,
            EMAIL_SEND,
        }

        /// <summary>
        /// Tab positions in myTabCtrl. The price check-all and clear-all buttons switch to CENTER
        /// unless one of these two tabs is already showing.
        /// </summary>
        private enum TABINDEX
        {
            CENTER = 2,
            BOTTOM = 3,
        }

        /// <summary>
        /// Written only by the four action button handlers; until one of them runs it keeps the
        /// enum default, PUBLISH.
        /// </summary>
        public Result m_Result;
        /// <summary>
        /// Base window title, set only by the mode constructor: one text normally and another when
        /// the stock-move flag is true. The parameterless constructor leaves it null.
        /// </summary>
        string m_title;
        //A4 양식타입 ///////////////////////////////////////
        public int PrintPapaerType { get; set; }
        ///////////////////////////////////////////////////

        //공통 여백값 설정 변수 /////////////////////////////////
        public double marginX { get; set; } // 왼쪽 여백
        /// <summary>
        /// Both margins are read from the config store as doubles with a default of 0; nothing in
        /// this window writes them, since the margin button opens a separate dialog.
        /// </summary>
        public double marginY { get; set; } // 윗쪽 여백
        ///////////////////////////////////////////////////
        public string PrinterName { get; set; }

        ///////////////////////////////////////////////////

        //도장찍기 관련 변수 /////////////////////////////////
        public bool IsPrintSeal { get; set; }   // 도장 찍기 여부
        /// <summary>
        /// URI string of the chosen seal image, saved under the seal key by SetSealImg. LoadSealImg
        /// expects a file URI and strips its first eight characters to get a disk path.
        /// </summary>
        public string Seal { get; set; }        // 프로그램에서 지정한 도장 이미지
        /// <summary>
        /// Seal file path for an office, looked up in LoadReceiptOptions either for the login
        /// user's office or for the saved office, depending on IsLoginOffice.
        /// </summary>
        public string OfficeSeal { get; set; }  // 해당 사업장의 도장 경로
        public double SealSize { get; set; }    // 도장 크기
        /// <summary>
        /// Matches the keys of the seal-kind combo built in InitControls, "0" and "1"; the default
        /// when nothing is saved is 0.
        /// </summary>
        public int SealKind { get; set; }  // 도장종류
        ///////////////////////////////////////////////////
        //명세서 옵션/////////////////////////////////////
        public bool IsVatInclude { get; set; }  // 부가세 포함
        public bool IsPrintTwoSheet { get; set; } // 2장씩 인쇄
        /// <summary>
        /// Like the other bool options, this is parsed with bool.Parse from the text SaveOptions
        /// wrote from the checkbox's IsChecked.
        /// </summary>
        public bool IsSkipPreview { get; set; } // 명세서 미리보기 생략.
        public bool IsUseNotice { get; set; }   // 알림판 사용
        /// <summary>
        /// Read from the config store but never written by SaveOptions; the notice text is edited
        /// and saved through the separate notice dialog.
        /// </summary>
        public string Notice { get; set; }      // 알림판 
        public bool IsPrintBankbook { get; set; } // 하단 계좌번호 인쇄
        /// <summary>
        /// Holds the selected value of the bank account combo. SaveOptions stores an empty string
        /// whenever the checkbox is off or nothing is selected, so turning the option off clears
        /// the saved account.
        /// </summary>
        public string Bankbook { get; set; }    // 계좌번호 
        public string Unit { get; set; }        // 화폐기호
        /// <summary>
        /// Index into cmbPrintA4HalfPaperUpDown; stored and restored as SelectedIndex.
        /// </summary>
        public int PrintA4HalfPaperUpDown { get; set; }    // 공급자/공급받는자 인쇄구분
        public bool IsPrintA4HalfIssueDateTime { get; set; }   // 반장발행시간인쇄
        public bool IsLastPageUseNoticeView { get; set; }   // 알림판 마지막장에만 표시
        public bool IsPrintIssueDate { get; set; }   // 발행일자 인쇄
        public bool IsFreeIssueDate { get; set; }    // 임의의 일자 선택
        /// <summary>
        /// Loaded from the config store, but InitControls does not restore it; the date picker
        /// always starts at today.
        /// </summary>
        public string FreeIssueDate { get; set; }   // 임의의 일자
        public bool IsPrintDealNum { get; set; }   // 일련번호 인쇄
        /// <summary>
        /// Office code for the combo's SelectedValue, default 1; used for the seal lookup only when
        /// IsLoginOffice is false.
        /// </summary>
        public int Office { get; set; }             // 사업장
        /// <summary>
        /// When true, the office combo is disabled and the seal lookup uses the logged-in user's
        /// office code instead of Office.
        /// </summary>
        public bool IsLoginOffice { get; set; }   //  항상 로그인 사업장

        public bool IsPrintCustCode2 { get; set; }  //  거래처 관리코드
        public bool IsPrintCustMemo { get; set; }         //  거래처 메모
        public bool IsPrintCustMemoTo { get; set; }         //  거래처 메모
        //공급하는자 정보 관련 변수 ///////////////////////
        public bool IsPrintFromInfo { get; set; }    // 공급자정보인쇄
        public bool IsPrintFromCharge { get; set; }  // 공급자담당자인쇄
        public bool IsPrintFromTel{ get; set; }     // 공급자연락처인쇄
        /// <summary>
        /// Index into cmbPrintFromTel, default 1; it applies only while IsPrintFromTel is true,
        /// which enables that combo.
        /// </summary>
        public int PrintFromTel { get; set; }     // 공급자연락처 value
        /// <summary>
        /// Stored as a SelectedIndex of cmbToFontSize, default index 3, not as a point size.
        /// </summary>
        public int ToFontSize { get; set; }     // 공급받는자 글자크기
        ///////////////////////////////////////////////////
        //공급받는자 정보 관련 변수 ///////////////////////
        public bool IsPrintToCharge { get; set; }    // 공급받는자
        public bool IsPrintToTel { get; set; }   // 공급받는자연락처인쇄
        /// <summary>
        /// Index into cmbPrintToTel, default 0; the combo is enabled only while IsPrintToTel is
        /// true.
        /// </summary>
        public int PrintToTel { get; set; }    // 공급받는자연락처인쇄
        ///////////////////////////////////////////////////

        public bool IsPrintSlipBigo { get; set; }      // 전표비고인쇄
        public bool IsPrintZeroAmount { get; set; }      // 금액0인쇄
        public bool IsPrintDealSeq { get; set; }     // 거래순번을 A4321-1에서 출력
        public bool IsPrintDealdate { get; set; }     // 거래내역일자 전표번호사이에 표시

        //바코드인쇄
        public bool IsPrintBarcode { get; set; }        // 바코드 인쇄
        public int PrintBarcodeType { get; set; }    // 바코드 type

        //상품명과 규격 분리
        public bool IsProdSplitNorm { get; set; }        // 상품명과규격 분리 인쇄
        /// <summary>
        /// Accepted range is 2 to 40, checked on lost focus and, when product/spec splitting is on,
        /// again before publish-and-print. The default is 20.
        /// </summary>
        public double NormLen { get; set; }        // 규격 넓이
        public int ProdNameFontSize{ get; set; }        // 상품명 폰트 크기
        /// <summary>
        /// Accepted range is 0 to 99 on lost focus; the load default is 99, while an empty box is
        /// reset to 0.
        /// </summary>
        public int NormLen2 { get; set; }        // 규격 글자수
        public bool IsNormContainStock { get; set; }        // 규격에 현재고 포함
        public bool IsPrintFromNorm { get; set; }        // 공급자 규격 인쇄
        public bool IsPrintToNorm { get; set; }        // 공급받는자 규격 인쇄
        public bool IsPrintNormSideRemarks { get; set; }        // 규격옆 상품비고 사용

        public bool IsPrintSameNorm { get; set; }       // 동일 상품 인쇄
        public bool IsReturnColor { get; set; }       // 반품내역 부문 적색 표시


        public bool IsPrintPrice { get; set; }       // 단가 인쇄
        public bool IsPrintAmount { get; set; }       // 금액 인쇄
        public bool IsShowZeroAmount { get; set; }       // 금액 0표시
        public bool IsAddVat { get; set; }       // 금액에 부가세 추가
        public bool IsPrintVatRemarks { get; set; }       // 세액란 비고 인쇄
        /// <summary>
        /// Index into cmbPrintRemarksType; the combo is enabled only while IsPrintVatRemarks is
        /// true.
        /// </summary>
        public int PrintVatRemarksType { get; set; }   // 세액란 비고 인쇄 유형

        public bool IsDcChangeTotal { get; set; }   // Dc합계 표시
        public bool IsPrintQntSum { get; set; }       // 수량합계 인쇄

        public bool IsPrintReceive { get; set; }       // 입금액 계산
        /// <summary>
        /// Decimal text of an Int32 whose bytes, low to high, are the A, R, G and B of the colour.
        /// The default "255" is opaque black on a little-endian machine: bytes 255,0,0,0.
        /// </summary>
        public string PrintReceiveColor { get; set; }       // 입금색상

        public bool IsBoxQtyView { get; set; }       // 박스/낱개 표시
        public Boolean IsPrintTotalAmount { get; set; }  // 합계금액 인쇄
        /// <summary>
        /// Index into cmbPrintTotalAmountType; enabled only while the total-amount option is on.
        /// </summary>
        public int PrintTotalAmountType { get; set; }   // 합계금액 인쇄 유형
        public bool IsPrintSupplyPriceVat { get; set; }       // 합계금액 공급가 부가세로 출력

        public bool IsPrintReceivable { get; set; }       // 합계금액 미수금 인쇄
        public bool IsShowLastReceivable { get; set; }     // 미수 최종금액 표시
        public bool IsAutoCostOffset { get; set; }     // 매입금 차감 여부
        public bool IsReceivableContainReceive { get; set; }     // 미수계산 방법

        // 포인트 금액 인쇄.
        public Boolean IsPrintPoint { get; set; }   // 포인트 관련 출력

        /// <summary>
        /// Despite the Is prefix this is an int, the SelectedIndex of cmbReceivableType, default 0.
        /// </summary>
        public int IsReceivableType { get; set; }   // 전미수 계산 방법

        #region 창 loaded
        /// <summary>
        /// Reads the saved options into the public properties only. It builds no controls and sets
        /// no mode or title.
        /// </summary>
        public ReceiptOptionWindow()
        {
            
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            LoadReceiptOptions();
        }

        /// <summary>
        /// InitializeComponent must run first so the controls exist, and m_cfgForm must be set
        /// before LoadReceiptOptions reads from it.
        /// </summary>
        public ReceiptOptionWindow(ReceiptManageUC.Mode _mode, bool _isPublished, bool _stockMove = false)
        {
            InitializeComponent();
            this.m_PublishMode = _mode;
            this.m_IsPublished = _isPublished;
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            this.m_title = "거래명세표";

            if (_stockMove)
                this.m_title = "출고명세표";
            LoadReceiptOptions();
        }

        #endregion

        #region 창 loaded 이벤트
        /// <summary>
        /// Runs the shared window-loaded step first. If that step fails, the window closes before
        /// any controls are set up.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Close here still raises Closing, so SaveOptions runs even though InitControls never
            // did.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }


            //UI에 따른 처리
            switch(m_PublishMode)
            {
                // Publish mode shows exactly one of publish or cancel-publish, chosen by whether
                // the document is already published; publish-print and e-mail stay visible.
                case ReceiptManageUC.Mode.PUBLISH:
                    this.Title = m_title +" - 『발행』";
                    if(m_IsPublished == true)
                        this.btnPublish.Visibility = Visibility.Collapsed;
                    else
                        this.btnPublishCancel.Visibility = Visibility.Collapsed;
                    break;
                // E-mail mode uses the same publish/cancel rule and also hides publish-print,
                // leaving the e-mail button as the main action.
                case ReceiptManageUC.Mode.SEND_EMAIL:
                    this.Title = m_title +" - 『메일전송』";
                    if(m_IsPublished == true)
                        this.btnPublish.Visibility = Visibility.Collapsed;
                    else
                        this.btnPublishCancel.Visibility = Visibility.Collapsed;
                    this.btnPublishPrint.Visibility = Visibility.Collapsed;
                    break;
                // Settings-only mode hides all four action buttons. The dialog then ends only by
                // closing, and the edits are kept because closing saves them.
                case ReceiptManageUC.Mode.PRINT_SETTINGS:
                    this.Title = m_title +" - 『인쇄설정』";
                    this.btnPublishCancel.Visibility = Visibility.Collapsed;
                    this.btnPublishPrint.Visibility = Visibility.Collapsed;
                    this.btnPublish.Visibility = Visibility.Collapsed;
                    this.btnSendEmail.Visibility = Visibility.Collapsed;
                    break;
            }

            // Copies the loaded properties into the controls only after the mode-based visibility
            // is set.
            InitControls();
        }

        /// <summary>
        /// Runs after first render; a user without INPUT authority on the receipt screen gets the
        /// window closed, which still triggers SaveOptions.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (GVar.Auth.CheckAuth("ReceiptManageUC", J3Main.DbObject.AuthorityType.INPUT, false) == false)
                this.Close();
        }
        #endregion

        #region 창 Close
        /// <summary>
        /// Every close path comes through here, whether from an action button setting DialogResult,
        /// the auth check or the user closing the window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saving must happen while the controls still hold the user's edits, before the shared
            // closing step runs.
            SaveOptions();

            GMod.WindowClosingCommon(this, m_cfgForm);
        }
        #endregion

        #region 키보드 단축키
        /// <summary>
        /// F12 publish, F4 cancel-publish and F7 publish-print, each only with no modifier keys.
        /// E-mail has no shortcut. Marking the event handled keeps the key from reaching the
        /// focused control.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnPublish);
                e.Handled = true;
            }
            else if (e.Key == Key.F4 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnPublishCancel);
                e.Handled = true;
            }
            else if (e.Key == Key.F7 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnPublishPrint);
                e.Handled = true;
            }
        }
        #endregion

        #region 발행 관련 버튼

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it and makes ShowDialog
        /// return true; the caller reads m_Result to learn which action was chosen.
        /// </summary>
        private void btnPublishCancel_Click(object sender, RoutedEventArgs e)
        {
            //해당 문서를 발행 취소 상태로 만들기 UPDATE
            m_Result = Result.PUBLISH_CANCEL;

            this.DialogResult = true;
        }

        /// <summary>
        /// Records the publish action and closes the dialog with a true result, through the same
        /// DialogResult path as the other action buttons.
        /// </summary>
        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            //해당 문서를 발행 상태로 만들기 INSERT

            m_Result = Result.PUBLISH;

            this.DialogResult = true;
        }

        /// <summary>
        /// Validates input and checks for a printer before it reports the print action; any failure
        /// returns and leaves the dialog open.
        /// </summary>
        private void btnPublishPrint_Click(object sender, RoutedEventArgs e)
        {
            double normLan;
            // The width text must parse as a number even when splitting is off. For example, "abc"
            // always fails here, while "50" passes unless splitting is checked.
            if (double.TryParse(txtNormLen.Text, out normLan) == false)
            {
                MsgBox.ShowError("규격 넓이 입력오류입니다.\n[ 2 ~ 40 ] 범위 내에서 입력해주십시오.");
                return;
            }

            // The 2 to 40 range is enforced only when the product name and spec are printed split;
            // otherwise any parsable number is accepted.
            if(chkProdSplitNorm.IsChecked == true)
            {
                if(normLan < 2 || normLan > 40)
                {
                    MsgBox.ShowError("규격 넓이 입력오류입니다.\n[ 2 ~ 40 ] 범위 내에서 입력해주십시오.");
                    return;
                }
            }
            

            //해당 문서를 1. 발행 상태로 만들기 INSERT 2. 출력하기
            PrintServer printServer = new PrintServer();

            // Counts the print queues the local print server reports; zero means nothing could be
            // printed, so the action is refused.
            int count = printServer.GetPrintQueues().Count();

            if (count == 0)
            {
                MessageBox.Show("내컴퓨터에 설치된 프린터를 찾을 수 없습니다.", "확인");
                return;
            }

            // Only reached with a valid width and at least one print queue; the dialog then closes
            // with PUBLISH_PRINT.
            m_Result = Result.PUBLISH_PRINT;

            this.DialogResult = true;
        }

        /// <summary>
        /// Hidden only in settings mode, so it is available both when publishing and when sending
        /// e-mail.
        /// </summary>
        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            //이메일로 보내기

            m_Result = Result.EMAIL_SEND;
            this.DialogResult = true;
        }

        /// <summary>
        /// Names for cmbForm indexes, 0 through 9 in order. The layout code compares raw indexes: 0
        /// to 3 are the half-page forms and 4 to 7 the full-page forms. Indexes 8 and 9 match
        /// neither branch, so they leave visibility as it was.
        /// </summary>
        public enum cmbFormType
        {
            A4HALF = 0          // 그냥 a4 반장
           ,A4HALF_LINE         // 선 있는 a4반장
           ,A4HALF_BIGO         // A4 반장 비고칸
           ,A4HALF_BIGO_LINE    // A4 반장 비고칸 + 선
           ,A442                    //기본 A4 2매
           ,A442_LINE           // 선 있는 A4 2매
           ,A421                    //기본 A4 1매
           ,A421_LINE           // 선 있는 A4 1매

           ,RCPT_A
           ,RCPT_B
        }
        /// <summary>
        /// Applies the per-form layout when the user changes the form. The same visibility rules
        /// are repeated in InitControls for the initial selection.
        /// </summary>
        private void cmbForm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change with no removed item is a first selection made from nothing, such as
            // InitControls setting SelectedIndex. It is skipped because InitControls applies the
            // layout itself.
            if (e.RemovedItems.Count == 0)
                return;
            // The two memo-column half-page forms, indexes 2 and 3, relabel the VAT-remarks
            // checkbox; every other form uses the tax-column label.
            if (cmbForm.SelectedIndex == (int)cmbFormType.A4HALF_BIGO || cmbForm.SelectedIndex == (int)cmbFormType.A4HALF_BIGO_LINE)
            {
                chkPrintVatRemarks.Content = "비고란에";
            }
            else
            {
                chkPrintVatRemarks.Content = "세액란에";
            }
            // Half-page forms show the A4 panel and the supplier/recipient detail checkboxes and
            // hide the points option. Full-page forms do the opposite.
            if (this.cmbForm.SelectedIndex == 0
                || this.cmbForm.SelectedIndex == 1
                || this.cmbForm.SelectedIndex == 2
                || this.cmbForm.SelectedIndex == 3)
            {
                pnlA4print.Visibility = Visibility.Visible;
                chkPrintA4HalfIssueDate.Visibility = Visibility.Visible;
                chkPrintFromNorm.Visibility = Visibility.Visible;
                chkPrintToNorm.Visibility = Visibility.Visible;
                chkPrintCustMemo.Visibility = Visibility.Visible;

                chkPrintFromCharge.Visibility = Visibility.Visible;
                chkPrintToCharge.Visibility = Visibility.Visible;
                chkPrintFromNorm.Visibility = Visibility.Visible;
                chkPrintToNorm.Visibility = Visibility.Visible;
                
                chkPrintPoint.Visibility = Visibility.Hidden;
            }
            else if (this.cmbForm.SelectedIndex == 4
                   || this.cmbForm.SelectedIndex == 5
                   || this.cmbForm.SelectedIndex == 6
                   || this.cmbForm.SelectedIndex == 7)
            {
                pnlA4print.Visibility = Visibility.Hidden;
                chkPrintA4HalfIssueDate.Visibility = Visibility.Hidden;
                chkPrintFromNorm.Visibility = Visibility.Hidden;
                chkPrintToNorm.Visibility = Visibility.Hidden;
                chkPrintCustMemo.Visibility = Visibility.Hidden;

                chkPrintFromCharge.Visibility = Visibility.Hidden;
                chkPrintToCharge.Visibility = Visibility.Hidden;
                chkPrintFromNorm.Visibility = Visibility.Hidden;
                chkPrintToNorm.Visibility = Visibility.Hidden;

                chkPrintPoint.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 여백 설정
        /// </summary>
        private void btnMargin_Click(object sender, RoutedEventArgs e)
        {
            // Handlers of this kind return when the event args carry no routed event, so a call
            // made with blank RoutedEventArgs does nothing.
            if (e.RoutedEvent == null)
                return;
           
                // The margin dialog is given this window's type name, the same name m_cfgForm was
                // obtained with, and it is owned by this window's owner.
                if (new ReceiptMarginWindow(this.GetType().Name) { Owner = this.Owner }.ShowDialog() == true)
                {
                    FloatMsg.Show("여백이 설정 되었습니다!", this);
                }
            
        }

        /// <summary>
        /// 도장이미지 설정
        /// </summary>
        private void btnSeal_Click(object sender, RoutedEventArgs e)
        {
            // Picks a seal image file, shows it, and stores its URI in the config store
            // immediately rather than at close.
            if (e.RoutedEvent == null)
                return;

            SetSealImg();
        }

        /// <summary>
        /// 이미지 확대
        /// </summary>
        private void btnSealView_Click(object sender, RoutedEventArgs e)
        {
            // Opens the current seal image outside the application; it does nothing when no image
            // is shown.
            if (e.RoutedEvent == null)
                return;

            ShowEnlargedSealImg();
        }

        /// <summary>
        /// 명세서 용지 구매
        /// </summary>
        private void btnSampleView_Click(object sender, RoutedEventArgs e)
        {
            // Same blank-event guard as the other handlers before handing a web address to the
            // shell.
            if (e.RoutedEvent == null)
                return;
            // Process.Start with a URL lets the shell open it in the default handler, normally the
            // browser.
            Process.Start("http://receipt-paper.example/html/millennium/buypaper.php?category_code=07");

        }

        /// <summary>
        /// Keeps the notice-edit button enabled only while the notice option is checked;
        /// InitControls applies the same rule on load.
        /// </summary>
        private void chkUseNotice_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkUseNotice.IsChecked == true)
            {
                btnNotice.IsEnabled = true;
            }
            else
            {
                btnNotice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Notice text is edited in its own dialog, keyed by this window's type name. A true result
        /// only shows a confirmation, since this window does not store the notice itself.
        /// </summary>
        private void btnNotice_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            // The notice dialog is owned by this window's owner rather than by this window.
            if (new ReceiptNoticeWindow(this.GetType().Name) { Owner = this.Owner }.ShowDialog() == true)
            {
                FloatMsg.Show("알림판 내용이 저장 되었습니다!", this);
            }
        }

        /// <summary>
        /// The account combo is usable only while account printing is on. SaveOptions also treats
        /// an unchecked box as no account.
        /// </summary>
        private void chkBankbook_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkBankbook.IsChecked == true)
            {
                cmbBankbook.IsEnabled = true;
            }
            else
            {
                cmbBankbook.IsEnabled = false;
            }
        }

        /// <summary>
        /// The four unit buttons only overwrite the unit text box. The symbol is saved from that
        /// text box at close.
        /// </summary>
        private void btnUnitWon_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            txtUnit.Text = "￦";
        }

        private void btnUnitDollar_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            txtUnit.Text = "＄";
        }

        private void btnUnitEn_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            txtUnit.Text = "￥";
        }

        private void btnUnitEmpty_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            txtUnit.Text = String.Empty;
        }

        /// <summary>
        /// Dealing number and free issue date depend on printing the issue date, so both are
        /// disabled when it is off.
        /// </summary>
        private void chkPrintIssueDate_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintIssueDate.IsChecked == true)
            {
                chkPrintDealNum.IsEnabled = true;
                chkFreeIssueDate.IsEnabled = true;
            }
            else
            {
                chkPrintDealNum.IsEnabled = false;
                chkFreeIssueDate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables the date picker only while a free issue date is chosen.
        /// </summary>
        private void chkFreeIssueDate_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkFreeIssueDate.IsChecked == true)
            {
                dtpFreeIssueDate.IsEnabled = true;
            }
            else
            {
                dtpFreeIssueDate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Inverted rule: checking "always login office" disables the office combo, because the
        /// login user's office is then used.
        /// </summary>
        private void chkLoginOffice_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkLoginOffice.IsChecked == true)
            {
                cmbOffice.IsEnabled = false;
            }
            else
            {
                cmbOffice.IsEnabled = true;
            }
        }

        /// <summary>
        /// The supplier contact combo follows its checkbox; the receiver contact handler below
        /// applies the same rule to its own pair.
        /// </summary>
        private void chkPrintFromTel_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintFromTel.IsChecked == true)
            {
                cmbPrintFromTel.IsEnabled = true;
            }
            else
            {
                cmbPrintFromTel.IsEnabled = false;
            }
        }

        private void chkPrintToTel_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintToTel.IsChecked == true)
            {
                cmbPrintToTel.IsEnabled = true;
            }
            else
            {
                cmbPrintToTel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows a fixed explanation of the deal-date option; it changes no setting.
        /// </summary>
        private void btnPrintDeal_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            MsgBox.ShowInformation("거래처별 내역 또는 기간내 출력시 거래명세표의 순번과 상품명 사이에 거래일자를 표시합니다.");
        }

        /// <summary>
        /// The barcode type combo is usable only while barcode printing is on.
        /// </summary>
        private void chkPrintBarcode_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintBarcode.IsChecked == true)
            {
                cmbPrintBarcodeType.IsEnabled = true;
            }
            else
            {
                cmbPrintBarcodeType.IsEnabled = false;
            }
        }

        /// <summary>
        /// The spec width box is editable only while product name and spec are printed split, which
        /// is also when the 2 to 40 range is enforced.
        /// </summary>
        private void chkProdSplitNorm_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkProdSplitNorm.IsChecked == true)
            {
                txtNormLen.IsEnabled = true;
            }
            else
            {
                txtNormLen.IsEnabled = false;
            }
        }

        /// <summary>
        /// Resets empty input to the default width and rejects anything outside 2 to 40.
        /// </summary>
        private void txtNormLen_LostFocus(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            // An empty box becomes 20 before parsing, so leaving it blank is never an error.
            if( txtNormLen.Text.Length == 0 || txtNormLen.Text.Equals(string.Empty))
            {
                txtNormLen.Text = "20";
            }


            double normLan;
            bool isNumber = double.TryParse(txtNormLen.Text, out normLan);
          
                // For example, typing 50 shows the error, clears the box and refocuses it. Leaving
                // the box again while it is empty puts 20 back.
                if (isNumber == false || normLan < 2 || normLan > 40)
                {
                    MsgBox.ShowError("규격 넓이 입력오류입니다.\n[ 2 ~ 40 ] 범위 내에서 입력해주십시오.");
                    txtNormLen.Text = String.Empty;
                    txtNormLen.Focus();
                    return;
                }
        }

        /// <summary>
        /// Same pattern as the width box, but for an integer character count from 0 to 99, with 0
        /// used when the box is left empty.
        /// </summary>
        private void txtNormLen2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (txtNormLen2.Text.Length == 0 || txtNormLen2.Text.Equals(string.Empty))
            {
                txtNormLen2.Text = "0";
            }


            int normLan;

            // For example, "12.5" fails int.TryParse and is rejected the same way as 100.
            if (int.TryParse(txtNormLen2.Text, out normLan) == false || normLan < 0 || normLan > 99)
            {
                MsgBox.ShowError("규격 글자수 입력오류입니다.\n[ 0~99 ] 범위 내에서 입력해주십시오.");
                txtNormLen2.Text = String.Empty;
                txtNormLen2.Focus();
                return;
            }
        }

        /// <summary>
        /// The zero-amount and add-VAT options only apply when amounts are printed, so they follow
        /// this checkbox.
        /// </summary>
        private void chkPrintAmount_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintAmount.IsChecked == true)
            {
                chkShowZeroAmount.IsEnabled = true;
                chkAmountAddVat.IsEnabled = true;
            }
            else
            {
                chkShowZeroAmount.IsEnabled = false;
                chkAmountAddVat.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only informs when the option is turned on; nothing is shown or changed when it is turned
        /// off.
        /// </summary>
        private void chkShowZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkShowZeroAmount.IsChecked == true)
            {
                MsgBox.ShowInformation("[금액 0 표시] : 단가, 금액이 0일 경우, 공란이 아니라 0을 표시합니다.\n\n이 설정은 일부 양식만 지원됩니다.\n\n지원중인 양식:A4반장 일부, A4전체 일부");
            }
        }

        /// <summary>
        /// The remarks-type combo is usable only while VAT remarks printing is on.
        /// </summary>
        private void chkPrintVatRemarks_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintVatRemarks.IsChecked == true)
            {
                cmbPrintRemarksType.IsEnabled = true;
            }
            else
            {
                cmbPrintRemarksType.IsEnabled = false;
            }
        }

        /// <summary>
        /// The colour picker for received amounts is enabled only while received amounts are
        /// printed.
        /// </summary>
        private void chkPrintReceive_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintReceive.IsChecked == true)
            {
                pceColor.IsEnabled = true;
            }
            else
            {
                pceColor.IsEnabled = false;
            }
        }

        /// <summary>
        /// Two-level dependency: the receivable sub-options are enabled only when both the total
        /// amount and the receivable option are checked.
        /// </summary>
        private void chkPrintTotalAmount_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintTotalAmount.IsChecked == true)
            {
                cmbPrintTotalAmountType.IsEnabled = true;
                chkPrintSupplyPriceVat.IsEnabled = true;
                chkPrintReceivable.IsEnabled = true;
                // Reads the receivable box's current check state, so re-enabling the total
                // restores the sub-options the user had before.
                if (chkPrintReceivable.IsChecked == true)
                {
                    chkShowLastReceivable.IsEnabled = true;
                    chkAutoCostOffset.IsEnabled = true;
                    chkReceivableContainReceive.IsEnabled = true;
                }
                else
                {
                    chkShowLastReceivable.IsEnabled = false;
                    chkAutoCostOffset.IsEnabled = false;
                    chkReceivableContainReceive.IsEnabled = false;
                }
            }
            else
            {
                cmbPrintTotalAmountType.IsEnabled = false;
                chkPrintSupplyPriceVat.IsEnabled = false;
                chkPrintReceivable.IsEnabled = false;
                
                chkShowLastReceivable.IsEnabled = false;
                chkAutoCostOffset.IsEnabled = false;
                chkReceivableContainReceive.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reachable only while the receivable box is enabled, which requires the total-amount
        /// option, so this can enable the sub-options directly.
        /// </summary>
        private void chkPrintReceivable_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (chkPrintReceivable.IsChecked == true)
            {
                chkShowLastReceivable.IsEnabled = true;
                chkAutoCostOffset.IsEnabled = true;
                chkReceivableContainReceive.IsEnabled = true;
            }
            else
            {
                chkShowLastReceivable.IsEnabled = false;
                chkAutoCostOffset.IsEnabled = false;
                chkReceivableContainReceive.IsEnabled = false;
            }
        }

        /// <summary>
        /// Turns off the price and amount related options in one step and brings the tab that holds
        /// them into view.
        /// </summary>
        private void btnPriceClearAll_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            // For example, from tab 0 it jumps to tab 2; on tab 2 or 3 it stays put.
            if (myTabCtrl.SelectedIndex != (int)TABINDEX.CENTER && myTabCtrl.SelectedIndex != (int)TABINDEX.BOTTOM)
            {
                myTabCtrl.SelectedIndex = (int)TABINDEX.CENTER;
            }

            // Setting IsChecked in code does not raise the checkboxes' Click events, so the
            // dependent IsEnabled states are set by hand below.
            chkPrintPrice.IsChecked = false; ;
            chkPrintAmount.IsChecked = false;
            chkPrintReceivable.IsChecked = false;
            chkPrintTotalAmount.IsChecked = false;
            chkPrintSupplyPriceVat.IsChecked = false;
            chkShowZeroAmount.IsEnabled = false;
            chkAmountAddVat.IsEnabled = false;
            pceColor.IsEnabled = false;
            cmbPrintTotalAmountType.IsEnabled = false;
            chkPrintSupplyPriceVat.IsEnabled = false;
            chkPrintReceivable.IsEnabled = false;

            chkShowLastReceivable.IsEnabled = false;
            chkAutoCostOffset.IsEnabled = false;
            chkReceivableContainReceive.IsEnabled = false;
        }

        /// <summary>
        /// Mirror of clear-all: it checks the same boxes and enables their dependents, with the
        /// same tab switch.
        /// </summary>
        private void btnPriceCheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;
            if (myTabCtrl.SelectedIndex != (int)TABINDEX.CENTER && myTabCtrl.SelectedIndex != (int)TABINDEX.BOTTOM)
            {
                myTabCtrl.SelectedIndex = (int)TABINDEX.CENTER;
            }

            chkPrintPrice.IsChecked = true; ;
            chkPrintAmount.IsChecked = true;
            chkPrintReceivable.IsChecked = true;
            chkPrintTotalAmount.IsChecked = true;
            chkPrintSupplyPriceVat.IsChecked = true;
            chkShowZeroAmount.IsEnabled = true;
            chkAmountAddVat.IsEnabled = true;
            pceColor.IsEnabled = true;
            cmbPrintTotalAmountType.IsEnabled = true;
            chkPrintSupplyPriceVat.IsEnabled = true;
            chkPrintReceivable.IsEnabled = true;

            // chkPrintReceivable was just checked above, so the sub-options end up enabled.
            if (chkPrintReceivable.IsChecked == true)
            {
                chkShowLastReceivable.IsEnabled = true;
                chkAutoCostOffset.IsEnabled = true;
                chkReceivableContainReceive.IsEnabled = true;
            }
            else
            {
                chkShowLastReceivable.IsEnabled = false;
                chkAutoCostOffset.IsEnabled = false;
                chkReceivableContainReceive.IsEnabled = false;
            }
            
        }
        #endregion

        #region 함수
        /// <summary>
        /// 초기 도장 이미지 셋팅
        /// </summary>
        private void LoadSealImg()
        {
            // Seal holds the URI saved by SetSealImg; an empty value means no seal image has been
            // chosen yet.
            string tempImg = this.Seal;
            if (tempImg == string.Empty)
                return;
            if (!System.IO.File.Exists(tempImg.Substring(8)))
            {
                if (chkPrintSeal.IsChecked == true)
                    MessageBox.Show("경로 : " + tempImg.Substring(8) + "\n\n경로를 다시 지정해주세요.", "도장경로 오류");
                return;
            }
            // Loads the image from the full URI; any loading failure goes to the shared exception
            // handler instead of stopping initialization.
            try
            {
                Uri uri = new Uri(tempImg);
                BitmapImage img2 = new BitmapImage(uri);
                imgSeal.Source = img2;
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);
            }
        }

        /// <summary>
        /// 전달받은 경로로 도장이미지 셋팅
        /// </summary>
        private void SetSealImg()
        {
            // Default name and extension pre-fill the open-file dialog; the filter limits the
            // choice to common image types.
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();

            ofd.FileName = "Images";
            ofd.DefaultExt = ".gif";
            ofd.Filter = "Pictures (*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*png";
            bool? result = ofd.ShowDialog();

            // A cancelled dialog keeps the current image.
            if (result == true)
            {
                string filename = ofd.FileName;

                BitmapImage img2 = new BitmapImage();

                // BeginInit and EndInit bracket the UriSource assignment so the image loads with
                // that source once.
                img2.BeginInit();
                img2.UriSource = new Uri(filename);
                img2.EndInit();
                imgSeal.Source = img2;

            }
            // Runs even when the dialog was cancelled, so it re-saves whichever image URI is
            // currently shown, or an empty string when none is.
            m_cfgForm.SetValue("도장", GetSealImgUri());
        }

        /// <summary>
        /// 도장 이미지 URI 알아오기
        /// </summary>
        /// <returns></returns>
        private string GetSealImgUri()
        {
            // The image source's string form is the URI that LoadSealImg later parses, so the two
            // methods depend on that format.
            if (imgSeal.Source == null) return string.Empty;
            return imgSeal.Source.ToString();
        }

        /// <summary>
        /// 도장이미지 확대
        /// </summary>
        private void ShowEnlargedSealImg()
        {
            // Passes the URI string to the shell, which opens the image file in its associated
            // viewer.
            if (imgSeal.Source == null) return;
            string protocol = "";
            Process.Start(protocol + imgSeal.Source.ToString());
        }
        /// <summary>
        /// 명세서 옵션 로드
        /// </summary>
        public void LoadReceiptOptions()
        {
            // Each option is read with a default used when the key is missing. Numeric and bool
            // values go through Parse, so text the parsers do not accept throws.
            PrintPapaerType = int.Parse(m_cfgForm.GetValue("용지", "0"));
            marginX = double.Parse(m_cfgForm.GetValue("왼쪽여백", "0"));
            marginY = double.Parse(m_cfgForm.GetValue("위쪽여백", "0"));

            // Bool options round-trip through the text "True" and "False", which bool.Parse
            // accepts and bool?.ToString produces for a set checkbox.
            IsPrintSeal = bool.Parse(m_cfgForm.GetValue("도장인쇄", true.ToString()));
            Seal = m_cfgForm.GetValue("도장", string.Empty);
            SealSize = double.Parse(m_cfgForm.GetValue("도장사이즈", "1.8"));

            SealKind = int.Parse(m_cfgForm.GetValue("도장종류", "0"));

            // Printer comes from application settings rather than the config store. An empty
            // setting falls back to the local default print queue's full name.
            PrinterName = Properties.Settings.Default.Printer_Receipt;
            if (PrinterName == "")
            {
                PrinterName = new LocalPrintServer().DefaultPrintQueue.FullName;
            }


            IsVatInclude = bool.Parse(m_cfgForm.GetValue("부가세포함", false.ToString()));
            IsPrintTwoSheet = bool.Parse(m_cfgForm.GetValue("두장씩인쇄", false.ToString()));
            IsSkipPreview = bool.Parse(m_cfgForm.GetValue("미리보기생략", false.ToString()));
            IsUseNotice = bool.Parse(m_cfgForm.GetValue("알림판사용", false.ToString()));
            Notice = m_cfgForm.GetValue("알림판", string.Empty);
            IsPrintBankbook = bool.Parse(m_cfgForm.GetValue("계좌번호인쇄", false.ToString()));
            Bankbook = m_cfgForm.GetValue("계좌번호", string.Empty);
            Unit = m_cfgForm.GetValue("화폐기호", "￦");
            PrintA4HalfPaperUpDown = int.Parse(m_cfgForm.GetValue("공급자공급받는자인쇄", "0"));
            IsPrintA4HalfIssueDateTime = bool.Parse(m_cfgForm.GetValue("반장발행시간인쇄", false.ToString()));

            IsPrintIssueDate = bool.Parse(m_cfgForm.GetValue("발행일자인쇄", true.ToString()));
            IsFreeIssueDate = bool.Parse(m_cfgForm.GetValue("임의발행일자인쇄", false.ToString()));
            FreeIssueDate = m_cfgForm.GetValue("임의발행일자", string.Empty);

            IsPrintDealNum = bool.Parse(m_cfgForm.GetValue("일련번호인쇄", true.ToString()));
            Office = int.Parse(m_cfgForm.GetValue("사업장", "1"));
            IsLoginOffice = bool.Parse(m_cfgForm.GetValue("항상로그인사업장", true.ToString()));

            // For example, with IsLoginOffice false and a saved office of 1, the seal path is
            // looked up for office 1. With it true, the login user's office code is used.
            int ofCode = (IsLoginOffice == true) ? GVar.LoginUser.OfficeCode : Office;

            OfficeSeal = OfficesTable.GetSealFilePath(GVar.Db, ofCode);

            IsPrintCustCode2 = bool.Parse(m_cfgForm.GetValue("거래처관리코드인쇄", false.ToString()));
            IsPrintCustMemo = bool.Parse(m_cfgForm.GetValue("거래처메모인쇄", false.ToString()));

            IsPrintFromInfo = bool.Parse(m_cfgForm.GetValue("공급자정보인쇄", true.ToString()));
            IsPrintFromCharge = bool.Parse(m_cfgForm.GetValue("공급자담당자인쇄", true.ToString()));
            IsPrintFromTel = bool.Parse(m_cfgForm.GetValue("공급자연락처인쇄", false.ToString()));
            PrintFromTel = int.Parse(m_cfgForm.GetValue("공급자연락처", "1"));
            ToFontSize = int.Parse(m_cfgForm.GetValue("공급받는자폰트", "3"));
            IsPrintToCharge = bool.Parse(m_cfgForm.GetValue("공급받는자담당자인쇄", false.ToString()));
            IsPrintToTel = bool.Parse(m_cfgForm.GetValue("공급받는자연락처인쇄", false.ToString()));
            PrintToTel = int.Parse(m_cfgForm.GetValue("공급받는자연락처", "0"));

            IsPrintSlipBigo = bool.Parse(m_cfgForm.GetValue("전표비고인쇄", false.ToString()));
            IsPrintZeroAmount = bool.Parse(m_cfgForm.GetValue("금액0인쇄", true.ToString()));
            IsPrintDealSeq = bool.Parse(m_cfgForm.GetValue("거래순번인쇄", false.ToString()));
            IsPrintDealdate = bool.Parse(m_cfgForm.GetValue("일자인쇄", false.ToString()));
           
            IsPrintBarcode = bool.Parse(m_cfgForm.GetValue("바코드인쇄", false.ToString()));
            PrintBarcodeType = int.Parse(m_cfgForm.GetValue("바코드종류", "0"));
            IsProdSplitNorm = bool.Parse(m_cfgForm.GetValue("상품명과규격분리", false.ToString()));
            // Width is parsed as a double while the character count is an int, matching the two
            // text boxes and their separate validators.
            NormLen = double.Parse(m_cfgForm.GetValue("규격넓이", "20"));
            ProdNameFontSize = int.Parse(m_cfgForm.GetValue("상품폰트", "12"));
            NormLen2 = int.Parse(m_cfgForm.GetValue("규격글자수", "99"));
            IsNormContainStock = bool.Parse(m_cfgForm.GetValue("규격에현재고포함", false.ToString()));

            IsPrintFromNorm = bool.Parse(m_cfgForm.GetValue("공급자규격인쇄", true.ToString()));
            IsPrintToNorm = bool.Parse(m_cfgForm.GetValue("공급받는자규격인쇄", true.ToString()));
            IsPrintNormSideRemarks = bool.Parse(m_cfgForm.GetValue("규격옆상품비고인쇄", false.ToString()));
            
            IsPrintSameNorm = bool.Parse(m_cfgForm.GetValue("동일상품한줄인쇄", false.ToString()));
            IsReturnColor = bool.Parse(m_cfgForm.GetValue("반품내역수량색상구분", false.ToString()));

            IsPrintPrice = bool.Parse(m_cfgForm.GetValue("단가인쇄", true.ToString()));
            IsPrintAmount = bool.Parse(m_cfgForm.GetValue("금액인쇄", true.ToString()));
            IsShowZeroAmount = bool.Parse(m_cfgForm.GetValue("금액0표시", true.ToString()));
            IsAddVat = bool.Parse(m_cfgForm.GetValue("금액에세액을더하여표시", false.ToString()));
            IsPrintVatRemarks = bool.Parse(m_cfgForm.GetValue("세액란비고인쇄", false.ToString()));
            PrintVatRemarksType = int.Parse(m_cfgForm.GetValue("비고유형", "0"));
            IsDcChangeTotal = bool.Parse(m_cfgForm.GetValue("DC금액합계표시", false.ToString()));
            IsPrintQntSum = bool.Parse(m_cfgForm.GetValue("수량합계인쇄", false.ToString()));

            IsPrintReceive = bool.Parse(m_cfgForm.GetValue("입금액인쇄", false.ToString()));
            // Kept as text and decoded into a colour only in InitControls.
            PrintReceiveColor = m_cfgForm.GetValue("입금액색상", "255");

            IsBoxQtyView = bool.Parse(m_cfgForm.GetValue("박스/낱개표시", false.ToString()));
            IsPrintTotalAmount = bool.Parse(m_cfgForm.GetValue("합계금액인쇄", true.ToString()));
            PrintTotalAmountType = int.Parse(m_cfgForm.GetValue("합계금액유형", "0"));
            IsPrintSupplyPriceVat = bool.Parse(m_cfgForm.GetValue("공급가부가세인쇄", true.ToString()));
            IsPrintReceivable = bool.Parse(m_cfgForm.GetValue("미수금전미수인쇄", false.ToString()));
            IsShowLastReceivable = bool.Parse(m_cfgForm.GetValue("최종미수금표시", false.ToString()));
            IsAutoCostOffset = bool.Parse(m_cfgForm.GetValue("매입금차감", true.ToString()));
            IsReceivableContainReceive = bool.Parse(m_cfgForm.GetValue("기간내외상입금합산", true.ToString()));

            IsPrintPoint = bool.Parse(m_cfgForm.GetValue("포인트관련출력", true.ToString()));
            IsReceivableType = int.Parse(m_cfgForm.GetValue("전미수계산방법", "0"));

        }
        /// <summary>
        /// 컨트롤들 초기화, 상태 셋팅
        /// </summary>
        private void InitControls()
        {
            // Restores the saved form index. The SelectionChanged handler skips a first selection
            // made from nothing, so the same visibility rules are applied here directly.
            this.cmbForm.SelectedIndex = this.PrintPapaerType;
            if (this.cmbForm.SelectedIndex == 0
                || this.cmbForm.SelectedIndex == 1
                || this.cmbForm.SelectedIndex == 2
                || this.cmbForm.SelectedIndex == 3)
            {
                pnlA4print.Visibility = Visibility.Visible;
                chkPrintA4HalfIssueDate.Visibility = Visibility.Visible;
                chkPrintFromNorm.Visibility = Visibility.Visible;
                chkPrintToNorm.Visibility = Visibility.Visible;
                chkPrintCustMemo.Visibility = Visibility.Visible;

                chkPrintFromCharge.Visibility = Visibility.Visible;
                chkPrintToCharge.Visibility = Visibility.Visible;
                chkPrintFromNorm.Visibility = Visibility.Visible;
                chkPrintToNorm.Visibility = Visibility.Visible;
                chkPrintPoint.Visibility = Visibility.Hidden;
            }
            else if (this.cmbForm.SelectedIndex == 4
                   || this.cmbForm.SelectedIndex == 5
                   || this.cmbForm.SelectedIndex == 6
                   || this.cmbForm.SelectedIndex == 7)
            {
                pnlA4print.Visibility = Visibility.Hidden;
                chkPrintA4HalfIssueDate.Visibility = Visibility.Hidden;
                chkPrintFromNorm.Visibility = Visibility.Hidden;
                chkPrintToNorm.Visibility = Visibility.Hidden;
                chkPrintCustMemo.Visibility = Visibility.Hidden;

                chkPrintFromCharge.Visibility = Visibility.Hidden;
                chkPrintToCharge.Visibility = Visibility.Hidden;
                chkPrintFromNorm.Visibility = Visibility.Hidden;
                chkPrintToNorm.Visibility = Visibility.Hidden;
                chkPrintPoint.Visibility = Visibility.Visible;
            }

            // Seal kind choices are keyed by the strings "0" and "1", and SaveOptions stores the
            // selected key's text.
            List<KeyValuePair<string, string>> myItemCmbKind = new List<KeyValuePair<string, string>>();
            myItemCmbKind.Add(new KeyValuePair<string, string>("0", "사업장 도장"));
            myItemCmbKind.Add(new KeyValuePair<string, string>("1", "명세서 옵션 도장"));
            this.cmbSealKind.DisplayMemberPath = "Value";
            this.cmbSealKind.SelectedValuePath = "Key";
            cmbSealKind.ItemsSource = myItemCmbKind;

            // Product name font sizes 9 to 14, keyed and shown by the same number; a saved size
            // outside this list falls back to 12 further down.
            List<KeyValuePair<int, string>> myItemCmbProdFont = new List<KeyValuePair<int, string>>();
            myItemCmbProdFont.Add(new KeyValuePair<int, string>(9, "9"));
            myItemCmbProdFont.Add(new KeyValuePair<int, string>(10, "10"));
            myItemCmbProdFont.Add(new KeyValuePair<int, string>(11, "11"));
            myItemCmbProdFont.Add(new KeyValuePair<int, string>(12, "12"));
            myItemCmbProdFont.Add(new KeyValuePair<int, string>(13, "13"));
            myItemCmbProdFont.Add(new KeyValuePair<int, string>(14, "14"));
            this.cmbProdNameFont.DisplayMemberPath = "Value";
            this.cmbProdNameFont.SelectedValuePath = "Key";
            cmbProdNameFont.ItemsSource = myItemCmbProdFont;

            // Seal kind applies only while seal printing is on, the same rule
            // chkPrintSeal_SelectionChanged keeps afterwards.
            this.chkPrintSeal.IsChecked = IsPrintSeal;
            if (this.chkPrintSeal.IsChecked == true)
            {
                this.cmbSealKind.IsEnabled = true;
            }
            else
            {
                this.cmbSealKind.IsEnabled = false;
            }
            // Must run after chkPrintSeal is set, because LoadSealImg warns about a missing file
            // only when that box is checked.
            LoadSealImg();
            this.txtSealSize.Text = this.SealSize.ToString();
            this.cmbSealKind.SelectedValue = SealKind;

            // Lists every printer name installed on this machine so the saved printer can be
            // matched by name.
            foreach (string sPrinter in PrinterSettings.InstalledPrinters)
            {
                this.cmbPrinter.Items.Add(sPrinter);
            }

            // A saved printer that is no longer installed leaves nothing selected. The default
            // queue is then chosen and PrinterName updated. With no selection SaveOptions keeps
            // the saved printer.
            cmbPrinter.SelectedItem = PrinterName;
            if (cmbPrinter.SelectedItem == null)
            {
                PrinterName = new LocalPrintServer().DefaultPrintQueue.FullName;
                cmbPrinter.SelectedItem = PrinterName;
            }


            // From here each checkbox gets its saved value, and where a control depends on it,
            // that control's IsEnabled is set from the same value the Click handler would use.
            this.chkVatInclude.IsChecked = this.IsVatInclude;
            this.chkPrintTwoSheet.IsChecked = this.IsPrintTwoSheet;
            this.chkSkipPreview.IsChecked = this.IsSkipPreview;

            this.chkUseNotice.IsChecked = this.IsUseNotice;
            if (this.chkUseNotice.IsChecked == true)
            {
                this.btnNotice.IsEnabled = true;
            }
            else
            {
                this.btnNotice.IsEnabled = false;
            }

            // The bank account combo is enabled from the check state before it is filled, and its
            // selection is restored only after it has been filled.
            this.chkBankbook.IsChecked = this.IsPrintBankbook;
            if (this.chkBankbook.IsChecked == true)
            {
                this.cmbBankbook.IsEnabled = true;
            }
            else
            {
                this.cmbBankbook.IsEnabled = false;
            }
            // Fills the combo with bank account rows from the database, with no extra top item.
            J3Main.Modules.FillComboBoxUtil.Fill(cmbBankbook, BankbookTable.GetFillComboBoxData_Detail(false), J3Main.Modules.FillComboBoxUtil.TopItemType.NONE);

            // Restores the saved account only when account printing is on, the list has items and
            // a value was saved; otherwise nothing is selected.
            if (this.chkBankbook.IsChecked == true && this.cmbBankbook.Items.Count > 0 && !Bankbook.Equals(string.Empty))
            {
                this.cmbBankbook.SelectedValue = this.Bankbook;
            }
            else
            {
                this.cmbBankbook.SelectedIndex = -1;
            }
            // Unit text is shown as saved, which may be empty if the user chose the empty-unit
            // button.
            this.txtUnit.Text = Unit;
            this.cmbPrintA4HalfPaperUpDown.SelectedIndex = PrintA4HalfPaperUpDown;
            this.chkPrintA4HalfIssueDate.IsChecked = this.IsPrintA4HalfIssueDateTime;
            this.chkPrintIssueDate.IsChecked = this.IsPrintIssueDate;
            if (this.chkPrintIssueDate.IsChecked == true)
            {
                this.chkPrintDealNum.IsEnabled = true;
                this.chkFreeIssueDate.IsEnabled = true;
            }
            else
            {
                this.chkPrintDealNum.IsEnabled = false;
                this.chkFreeIssueDate.IsEnabled = false;
            }
            // The saved free-date settings are not restored here: the box starts cleared and the
            // picker shows today.
            this.chkFreeIssueDate.IsChecked = false;
            dtpFreeIssueDate.DateTime = DateTime.Today;
            this.chkPrintDealNum.IsChecked = this.IsPrintDealNum;
            // The office combo must be filled before its SelectedValue is set to the saved office
            // code.
            J3Main.Modules.FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), J3Main.Modules.FillComboBoxUtil.TopItemType.NONE);
            this.cmbOffice.SelectedValue = Office;
            // Only the disabling case is handled here; the combo keeps its current enabled state
            // when the option is off.
            this.chkLoginOffice.IsChecked = this.IsLoginOffice;
            if (this.chkLoginOffice.IsChecked == true)
            {
                this.cmbOffice.IsEnabled = false;
            }

            this.chkPrintCustCode2.IsChecked = this.IsPrintCustCode2;
            this.chkPrintCustMemo.IsChecked = this.IsPrintCustMemo;
            this.chkPrintFromInfo.IsChecked = this.IsPrintFromInfo;
            this.chkPrintFromCharge.IsChecked = this.IsPrintFromCharge;
            this.chkPrintFromTel.IsChecked = this.IsPrintFromTel;
            if (this.chkPrintFromTel.IsChecked == true)
            {
                this.cmbPrintFromTel.IsEnabled = true;
            }
            else
            {
                this.cmbPrintFromTel.IsEnabled = false;
            }
            // Combos restored by index take the stored SelectedIndex as it is.
            this.cmbPrintFromTel.SelectedIndex = PrintFromTel;

            // Font size for the receiving party is restored by index, matching how SaveOptions
            // stores it.
            this.cmbToFontSize.SelectedIndex = ToFontSize;
            this.chkPrintToCharge.IsChecked = this.IsPrintToCharge;
            this.chkPrintToTel.IsChecked = this.IsPrintToTel;
            if (this.chkPrintToTel.IsChecked == true)
            {
                this.cmbPrintToTel.IsEnabled = true;
            }
            else
            {
                this.cmbPrintToTel.IsEnabled = false;
            }
            this.cmbPrintToTel.SelectedIndex = PrintToTel;

            
            this.chkPrintSlipBigo.IsChecked = this.IsPrintSlipBigo;
            this.chkPrintZeroAmount.IsChecked = this.IsPrintZeroAmount;
            this.chkPrintDealSeq.IsChecked = this.IsPrintDealSeq;
            this.chkPrintDealdate.IsChecked = this.IsPrintDealdate;
            this.chkPrintBarcode.IsChecked = this.IsPrintBarcode;

            if (this.chkPrintBarcode.IsChecked == true)
            {
                this.cmbPrintBarcodeType.IsEnabled = true;
            }
            else
            {
                this.cmbPrintBarcodeType.IsEnabled = false;
            }

            // Barcode type, remarks type and total type are all restored as indexes after their
            // enabling checkbox is set.
            this.cmbPrintBarcodeType.SelectedIndex = PrintBarcodeType;
            this.chkProdSplitNorm.IsChecked = this.IsProdSplitNorm;
            if (this.chkProdSplitNorm.IsChecked == true)
            {
                this.txtNormLen.IsEnabled = true;
            }
            else
            {
                this.txtNormLen.IsEnabled = false;
            }
            // Shown with the current culture's number format, the same one double.Parse used when
            // loading and the validators use when reading.
            this.txtNormLen.Text = Convert.ToString(NormLen);



            // Selection by value matches the int keys of the font list; a saved size not in the
            // list leaves no selection, so 12 is used.
            this.cmbProdNameFont.SelectedValue = this.ProdNameFontSize;
            if(this.cmbProdNameFont.SelectedIndex < 0)
            {
                this.cmbProdNameFont.SelectedValue = 12;
            }
            this.chkNormContainStock.IsChecked = this.IsNormContainStock;

            // The load default of 99 is shown here when nothing was saved, while an empty box is
            // reset to 0 on lost focus.
            this.txtNormLen2.Text = Convert.ToString(NormLen2);

            this.chkPrintFromNorm.IsChecked = this.IsPrintFromNorm;
            this.chkPrintToNorm.IsChecked = this.IsPrintToNorm;
            this.chkPrintNormSideRemarks.IsChecked = this.IsPrintNormSideRemarks;

            if (this.chkProdSplitNorm.IsChecked == true)
            {
                this.txtNormLen.IsEnabled = true;
            }
            else
            {
                this.txtNormLen.IsEnabled = false;
            }

            this.chkPrintSameNorm.IsChecked = this.IsPrintSameNorm;
            this.chkReturnColor.IsChecked = this.IsReturnColor;

            // The amount checkbox gets its value before the zero-amount and add-VAT boxes are
            // enabled from it and given their own values.
            this.chkPrintPrice.IsChecked = this.IsPrintPrice;
            this.chkPrintAmount.IsChecked = this.IsPrintAmount;
            if(this.chkPrintAmount.IsChecked == true)
            {
                this.chkShowZeroAmount.IsEnabled = true;
                this.chkAmountAddVat.IsEnabled = true;
            }
            else
            {
                this.chkShowZeroAmount.IsEnabled = false;
                this.chkAmountAddVat.IsEnabled = false;
            }
            this.chkShowZeroAmount.IsChecked = this.IsShowZeroAmount;
            this.chkAmountAddVat.IsChecked = this.IsAddVat;
            this.chkPrintVatRemarks.IsChecked = this.IsPrintVatRemarks;
            if (this.chkPrintVatRemarks.IsChecked == true)
            {
                this.cmbPrintRemarksType.IsEnabled = true;
            }
            else
            {
                this.cmbPrintRemarksType.IsEnabled = false;
            }
            this.cmbPrintRemarksType.SelectedIndex = PrintVatRemarksType;
            this.chkDcChangeTotal.IsChecked = this.IsDcChangeTotal;
            this.chkPrintQntSum.IsChecked = this.IsPrintQntSum;
            this.chkPrintReceive.IsChecked = this.IsPrintReceive;

            if(this.chkPrintReceive.IsChecked == true)
            {
                pceColor.IsEnabled = true;
            }
            else
            {
                pceColor.IsEnabled = false;
            }
            // An empty colour falls back to black; otherwise the stored Int32 is split into bytes,
            // low to high, as A, R, G and B.
            if (PrintReceiveColor.Equals(string.Empty) == false)
            {
                // On a little-endian machine "255" gives bytes 255,0,0,0, so A is 255 and R, G and
                // B are 0: opaque black.
                byte[] temp =  BitConverter.GetBytes(Convert.ToInt32(PrintReceiveColor));

                Color myColor = new Color();
                myColor.A = temp[0];
                myColor.R = temp[1];
                myColor.G = temp[2];
                myColor.B = temp[3];

                pceColor.Color = myColor;

            }
            else
            {
                pceColor.Color = Colors.Black;
            }
            // The box/piece option is shown only when the global box-use flag is set, but its
            // saved value is restored either way.
            if (GVar.IsBoxUse)
                this.chkBoxQtyView.Visibility = Visibility.Visible;
            else
                this.chkBoxQtyView.Visibility = Visibility.Collapsed;
            this.chkBoxQtyView.IsChecked = this.IsBoxQtyView;

            this.chkPrintTotalAmount.IsChecked = this.IsPrintTotalAmount;

            // This block reads the receivable box before its saved value is applied. The block
            // after it repeats the receivable rule once the saved value is in place.
            if (this.chkPrintTotalAmount.IsChecked == true)
            {
                this.cmbPrintTotalAmountType.IsEnabled = true;
                this.chkPrintSupplyPriceVat.IsEnabled = true;
                this.chkPrintReceivable.IsEnabled = true;

                if (this.chkPrintReceivable.IsChecked == true)
                {
                    this.chkShowLastReceivable.IsEnabled = true;
                    this.chkAutoCostOffset.IsEnabled = true;
                    this.chkReceivableContainReceive.IsEnabled = true;
                }
                else
                {
                    this.chkShowLastReceivable.IsEnabled = false;
                    this.chkAutoCostOffset.IsEnabled = false;
                    this.chkReceivableContainReceive.IsEnabled = false;
                }
            }
            else
            {
                this.cmbPrintTotalAmountType.IsEnabled = false;
                this.chkPrintSupplyPriceVat.IsEnabled = false;
                this.chkPrintReceivable.IsEnabled = false;
                this.chkShowLastReceivable.IsEnabled = false;
                this.chkAutoCostOffset.IsEnabled = false;
                this.chkReceivableContainReceive.IsEnabled = false;
            }

            // Total type, supply/VAT and receivable values are applied after the enable rules
            // above.
            this.cmbPrintTotalAmountType.SelectedIndex = PrintTotalAmountType;
            this.chkPrintSupplyPriceVat.IsChecked = this.IsPrintSupplyPriceVat;
            this.chkPrintReceivable.IsChecked = this.IsPrintReceivable;
            // Sets the receivable sub-options from the restored receivable value; this is the
            // enabled state the window opens with.
            if (this.chkPrintReceivable.IsChecked == true)
            {
                this.chkShowLastReceivable.IsEnabled = true;
                this.chkAutoCostOffset.IsEnabled = true;
                this.chkReceivableContainReceive.IsEnabled = true;
            }
            else
            {
                this.chkShowLastReceivable.IsEnabled = false;
                this.chkAutoCostOffset.IsEnabled = false;
                this.chkReceivableContainReceive.IsEnabled = false;
            }
            this.chkShowLastReceivable.IsChecked = this.IsShowLastReceivable;
            this.chkAutoCostOffset.IsChecked = this.IsAutoCostOffset;
            this.chkReceivableContainReceive.IsChecked = this.IsReceivableContainReceive;
            this.chkPrintPoint.IsChecked = this.IsPrintPoint;
            // The receivable calculation method is restored by index, matching how SaveOptions
            // stores it.
            cmbReceivableType.SelectedIndex = IsReceivableType;
        }

        /// <summary>
        /// 창종료 시, 현재 컨트롤 상태를 config 파일에 저장
        /// </summary>
        private void SaveOptions()
        {
            
            // Writes each control's current state under the key LoadReceiptOptions reads, so the
            // next load shows what the user left. It does not update the public properties.
            this.m_cfgForm.SetValue("용지", this.cmbForm.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("도장인쇄", this.chkPrintSeal.IsChecked.ToString());
            this.m_cfgForm.SetValue("도장사이즈", this.txtSealSize.Text.ToString());
            // The selected key of the seal-kind combo is stored as "0" or "1"; nothing selected
            // would leave SelectedValue null.
            this.m_cfgForm.SetValue("도장종류", this.cmbSealKind.SelectedValue.ToString());
            Properties.Settings.Default.Printer_Receipt = this.cmbPrinter.SelectedItem?.ToString() ?? Properties.Settings.Default.Printer_Receipt;
            this.m_cfgForm.SetValue("부가세포함", this.chkVatInclude.IsChecked.ToString());
            this.m_cfgForm.SetValue("두장씩인쇄", this.chkPrintTwoSheet.IsChecked.ToString());
            this.m_cfgForm.SetValue("미리보기생략", this.chkSkipPreview.IsChecked.ToString());
            this.m_cfgForm.SetValue("알림판사용", this.chkUseNotice.IsChecked.ToString());
            this.m_cfgForm.SetValue("계좌번호인쇄", this.chkBankbook.IsChecked.ToString());

            // An account is stored only when the option is on and a row is selected; every other
            // case stores an empty string, which InitControls treats as no selection.
            if (this.chkBankbook.IsChecked == true && this.cmbBankbook.Items.Count > 0 && this.cmbBankbook.SelectedIndex != -1)
            {
                this.m_cfgForm.SetValue("계좌번호", this.cmbBankbook.SelectedValue.ToString());

            }
            else
            {
                this.m_cfgForm.SetValue("계좌번호", string.Empty);
            }

            this.m_cfgForm.SetValue("화폐기호", this.txtUnit.Text.ToString());
            this.m_cfgForm.SetValue("공급자공급받는자인쇄", this.cmbPrintA4HalfPaperUpDown.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("반장발행시간인쇄", this.chkPrintA4HalfIssueDate.IsChecked.ToString());
            this.m_cfgForm.SetValue("발행일자인쇄", this.chkPrintIssueDate.IsChecked.ToString());
            this.m_cfgForm.SetValue("임의발행일자인쇄", this.chkFreeIssueDate.IsChecked.ToString());
            // Writes the picker's current date text under the free-date key.
            this.m_cfgForm.SetValue("임의발행일자", this.dtpFreeIssueDate.DateText.ToString());
            this.m_cfgForm.SetValue("일련번호인쇄", this.chkPrintDealNum.IsChecked.ToString());
            // The office combo's value is saved even when the login-office option is on, so the
            // chosen office is remembered for when it is turned off.
            this.m_cfgForm.SetValue("사업장", this.cmbOffice.SelectedValue.ToString());
            this.m_cfgForm.SetValue("항상로그인사업장", this.chkLoginOffice.IsChecked.ToString());
            this.m_cfgForm.SetValue("거래처관리코드인쇄", this.chkPrintCustCode2.IsChecked.ToString());
            this.m_cfgForm.SetValue("거래처메모인쇄", this.chkPrintCustMemo.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급자정보인쇄", this.chkPrintFromInfo.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급자담당자인쇄", this.chkPrintFromCharge.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급자연락처인쇄", this.chkPrintFromTel.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급자연락처", this.cmbPrintFromTel.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("공급받는자폰트", this.cmbToFontSize.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("공급받는자담당자인쇄", this.chkPrintToCharge.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급받는자연락처인쇄", this.chkPrintToTel.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급받는자연락처", this.cmbPrintToTel.SelectedIndex.ToString());

            this.m_cfgForm.SetValue("전표비고인쇄", this.chkPrintSlipBigo.IsChecked.ToString());
            this.m_cfgForm.SetValue("금액0인쇄", this.chkPrintZeroAmount.IsChecked.ToString());
            this.m_cfgForm.SetValue("거래순번인쇄", this.chkPrintDealSeq.IsChecked.ToString());
            this.m_cfgForm.SetValue("일자인쇄", this.chkPrintDealdate.IsChecked.ToString());
            this.m_cfgForm.SetValue("바코드인쇄", this.chkPrintBarcode.IsChecked.ToString());
            this.m_cfgForm.SetValue("바코드종류", this.cmbPrintBarcodeType.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("상품명과규격분리", this.chkProdSplitNorm.IsChecked.ToString());
            // The width is saved as raw text, so whatever the box holds at close is what the next
            // load parses.
            this.m_cfgForm.SetValue("규격넓이", this.txtNormLen.Text.ToString());

            // Saves the selected font key, for example "12", which InitControls matches by value.
            this.m_cfgForm.SetValue("상품폰트", this.cmbProdNameFont.SelectedValue.ToString());
            this.m_cfgForm.SetValue("규격글자수", this.txtNormLen2.Text.ToString());
            this.m_cfgForm.SetValue("규격에현재고포함", this.chkNormContainStock.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급자규격인쇄", this.chkPrintFromNorm.IsChecked.ToString());
            this.m_cfgForm.SetValue("공급받는자규격인쇄", this.chkPrintToNorm.IsChecked.ToString());
            this.m_cfgForm.SetValue("규격옆상품비고인쇄", this.chkPrintNormSideRemarks.IsChecked.ToString());
            this.m_cfgForm.SetValue("동일상품한줄인쇄", this.chkPrintSameNorm.IsChecked.ToString());
            this.m_cfgForm.SetValue("반품내역수량색상구분", this.chkReturnColor.IsChecked.ToString());
            this.m_cfgForm.SetValue("단가인쇄", this.chkPrintPrice.IsChecked.ToString());
            this.m_cfgForm.SetValue("금액인쇄", this.chkPrintAmount.IsChecked.ToString());
            this.m_cfgForm.SetValue("금액0표시", this.chkShowZeroAmount.IsChecked.ToString());
            this.m_cfgForm.SetValue("금액에세액을더하여표시", this.chkAmountAddVat.IsChecked.ToString());
            this.m_cfgForm.SetValue("세액란비고인쇄", this.chkPrintVatRemarks.IsChecked.ToString());
            this.m_cfgForm.SetValue("비고유형", this.cmbPrintRemarksType.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("DC금액합계표시", this.chkDcChangeTotal.IsChecked.ToString());
            this.m_cfgForm.SetValue("수량합계인쇄", this.chkPrintQntSum.IsChecked.ToString());
            this.m_cfgForm.SetValue("입금액인쇄", this.chkPrintReceive.IsChecked.ToString());
            // Inverse of the decoding in InitControls. For example, opaque red gives bytes
            // 255,255,0,0, which read as a little-endian Int32 is 65535.
            string Color = Convert.ToString(BitConverter.ToInt32(new byte[] { pceColor.Color.A, pceColor.Color.R, pceColor.Color.G, pceColor.Color.B }, 0));
            this.m_cfgForm.SetValue("입금액색상", Color);
            this.m_cfgForm.SetValue("박스/낱개표시", this.chkBoxQtyView.IsChecked.ToString());
            this.m_cfgForm.SetValue("합계금액인쇄", this.chkPrintTotalAmount.IsChecked.ToString());
            this.m_cfgForm.SetValue("합계금액유형", this.cmbPrintTotalAmountType.SelectedIndex.ToString());
            this.m_cfgForm.SetValue("공급가부가세인쇄", this.chkPrintSupplyPriceVat.IsChecked.ToString());
            this.m_cfgForm.SetValue("미수금전미수인쇄", this.chkPrintReceivable.IsChecked.ToString());
            this.m_cfgForm.SetValue("최종미수금표시", this.chkShowLastReceivable.IsChecked.ToString());
            this.m_cfgForm.SetValue("매입금차감", this.chkAutoCostOffset.IsChecked.ToString());
            this.m_cfgForm.SetValue("기간내외상입금합산", this.chkReceivableContainReceive.IsChecked.ToString());
            this.m_cfgForm.SetValue("포인트관련출력", this.chkPrintPoint.IsChecked.ToString());
            this.m_cfgForm.SetValue("전미수계산방법", cmbReceivableType.SelectedIndex.ToString());


            // Persists the application settings changed above, which hold the receipt printer
            // name; the config store keeps the other options.
            J3Main.Properties.Settings.Default.Save();
        }
        #endregion

        private void myTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int TabIndex = myTabCtrl.SelectedIndex;


        }

        /// <summary>
        /// Keeps the seal-kind combo enabled only while seal printing is checked, the same rule
        /// InitControls applies on load.
        /// </summary>
        private void chkPrintSeal_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (chkPrintSeal.IsChecked == true)
            {
                cmbSealKind.IsEnabled = true;
            }
            else
            {
                cmbSealKind.IsEnabled = false;
            }
        }

        private void cmbSealKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;
        }

       
    }
}
