/*
 * Prints POS documents for one transaction or shift: sales receipts, receivable-payment receipts,
 * cash-receipt slips and shift settlement reports. Each is either drawn as bordered text boxes on
 * pages of a PrintPreviewWindow for a Windows printer, or written line by line to a serial receipt
 * printer through ModSerialPrint. PrintRcpt is the public entry point: it resets the layout
 * origin, stores its arguments in static fields, lets InitReceipt choose the output path and copy
 * count, and then dispatches to one print method. Each print method reads its data with SQL, opens
 * the chosen output once, loops once per copy, and finishes by drawing and showing the window or
 * closing the port. The window, the line cursor, the path flag and the card-slip counters are all
 * static fields that every print call overwrites. OpenCashDrawer is separate and only uses the
 * cash-drawer port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using MjLib;
using System.Data;
using System.Windows;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// Being static, the class keeps one set of layout, path and copy fields for the whole process,
    /// and every print call reinitialises them before use.
    /// </summary>
    public static class PosReceiptPrint
    {
        /// <summary>
        /// Window that every Windows-printer page is drawn into. InitDrivePrint replaces it with a
        /// new instance at the start of each driver-path print, so any drawing on that path,
        /// including PrintSplitLisnes, must run after InitDrivePrint. It is null until the first
        /// driver-path print.
        /// </summary>
        private static PrintPreviewWindow m_wnd = null;                //미리보기 미인쇄용 Prview Class
        /// <summary>
        /// Left edge of every text box. PrintRcpt resets it to 8 before each print and
        /// InitDrivePrint then adds the configured left margin, so the margin is applied once per
        /// print and never accumulates. Example: a margin of "3" puts every box at x = 11.
        /// </summary>
        private static double m_x = 8;                      //X PrintLocation
        /// <summary>
        /// Top origin of each page, reset and offset by the upper margin in the same way as m_x.
        /// The box for cursor position k is drawn at m_y + m_ih_base * k.
        /// </summary>
        private static double m_y = 8;                      //Y PrintLocation
        /// <summary>
        /// Width of every box. PrintRcpt sets it to 60 when the PrintControl setting is 100 and to
        /// 62.5 otherwise.
        /// </summary>
        private static double m_w = 62.5;
        /// <summary>
        /// Height of a single-line box. Text that measures wider than 42 columns is drawn in a box
        /// of m_h * 2, and the cursor then moves two slots instead of one.
        /// </summary>
        private static double m_h = 4;                      //Height of Line
        /// <summary>
        /// Vertical distance between line slots. Each page loop sets it back to 4, so a box at
        /// cursor 5 sits 20 units below m_y.
        /// </summary>
        private static int m_ih_base = 4;                   //Line 높이 기본값
        /// <summary>
        /// Line cursor on the current page. Every AddBorder call is followed by one increment, or
        /// two for a double-height box. Each copy loop resets it to 0 after switching pages. A new
        /// box without the matching increment would make the next box overlap it.
        /// </summary>
        private static int m_ih = 0;                        //Line 높이
        /// <summary>
        /// Text colour for every box. InitDrivePrint sets it to black, so it only holds a
        /// meaningful colour after that call.
        /// </summary>
        private static System.Windows.Media.Color m_CMainColor;
        /// <summary>
        /// Output path chosen by InitReceipt: true draws into m_wnd for a Windows printer, false
        /// writes to the serial printer. Every drawing branch and PrintSplitLisnes tests it, so it
        /// must be set before any print method runs.
        /// </summary>
        private static bool m_bPrintDriveTypeYn = false;

        //매출영수증관련
        private static bool m_b2LineYn = false;     //2줄인쇄여부

        //외상매출금입금영수증관련
        private static bool m_bRePrintYN = false;       //재출력여부

        /// <summary>
        /// Receipt kind passed by the caller. It picks which copy-count setting InitReceipt uses.
        /// Any value above 0 also enables the approval section (rcode 28) of sales and payment
        /// receipts.
        /// </summary>
        private static int m_iReceipType = 0;        // 0 : 간이영수증 1: 세금영수증 2: 현금영수증
        /// <summary>
        /// Number of copies, decided by InitReceipt. It bounds the copy loop of every print method
        /// and, on the driver path, becomes the preview window's page count. The sales and payment
        /// receipt methods return at once when it is 0.
        /// </summary>
        private static int m_iCopy = 0;              //영수증 인쇄매수
        /// <summary>
        /// Copy count passed by the caller. 0 means "take it from the settings"; any other value is
        /// used unchanged and also bypasses the one-copy reprint rule.
        /// </summary>
        private static int m_iCnt = 0;               //영수증 인쇄매수설정
        /// <summary>
        /// Customer card-slip copies still to print. InitReceipt loads it from the settings. It
        /// labels copies and is decremented after each printed copy.
        /// </summary>
        private static int m_iCopies_CardType01 = 0; //카드영수증 고객용 인쇄매수
        /// <summary>
        /// Merchant card-slip copies still to print. They are only consumed once the customer
        /// counter has reached 0.
        /// </summary>
        private static int m_iCopies_CardType02 = 0; //카드영수증 가맹점용 인쇄매수
        /// <summary>
        /// Card-company slip copies still to print. The default is 0, and they are consumed last,
        /// after the customer and merchant counters.
        /// </summary>
        private static int m_iCopies_CardType03 = 0; //카드영수증 카드사용 인쇄매수

        /// <summary>
        /// Layout id that GetReceiptType matches against receipt_m.nidx. PrintRcpt sets it from the
        /// argument, or from the POS_영수증양식 setting when the caller passes -1.
        /// </summary>
        private static int m_iReceipt;      //영수증포맷 기본값

        //매출영수증 인쇄
        public static void PrintRcpt(int _mKey, int _itype = 0, Window _wnd = null, int _iReceipType = 0, bool _bRePrintYN = false, int _iReceipt = -1, int _iCnt = 0)
        {
            #region 공통파라메터 셋팅
            // Entry point. _mKey names the record to print: a sale_m.midx for type 0, a
            // receive.nidx for types 1 and 2, or a workshift code for the settlement report. _wnd
            // becomes the owner of the preview window. Origin and sizes are reset on every call
            // because InitDrivePrint adds margins to m_x and m_y; without the reset, each print
            // would land further right and down than the one before.
            m_x = 8;
            m_y = 8;

            // PrintControl 100 narrows the boxes to 60 units; every other value uses 62.5. Only
            // the box width changes, the 42-column text layout stays the same.
            if (Properties.Settings.Default.PrintControl == 100)
            {
                m_w = 60;
            }
            else
            {
                m_w = 62.5;
            }
            // Height of a single line; double-height boxes use twice this value.
            m_h = 4;
            #endregion

            //재출력여부
            m_bRePrintYN = _bRePrintYN;

            //영수증종류 간이 / 세금 / 현금
            m_iReceipType = _iReceipType;

            //출력물수량설정값
            m_iCnt = _iCnt;

            //영수증포맷
            if (_iReceipt != -1)
            {
                // An explicit layout id wins; -1 is the sentinel that means "read the user's POS
                // setting instead".
                m_iReceipt = _iReceipt;
            }
            else
            {
                // Falls back to layout 1 when the setting is absent. int.Parse throws
                // FormatException if the stored text is not a whole number, which ends the print
                // before any output is opened.
                m_iReceipt = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증양식", "1"));
            }


            //영수증인쇄 초기화
            InitReceipt();

            //영수증종류에따른 인쇄 시작
            switch (_itype)
            {
                // Type 0 prints a sales receipt for a sale_m row.
                case 0:
                    //매출영수증 인쇄
                    PrintRcptSale(_mKey, _wnd);
                    break;
                // Type 1 prints a receivable-payment receipt for a receive row.
                case 1:
                    //매출금입금영수증 인쇄
                    PrintRcptMisu(_mKey, _wnd);
                    break;
                // Type 2 prints a cash-receipt slip for a receive row.
                case 2:
                    //현금영수증 인쇄
                    PrintRcptCash(_mKey, _wnd);
                    break;
                // ReceiptType.WorkShift has to be a constant different from 0, 1 and 2 for this
                // switch to compile. It prints the shift settlement report for a workshift code.
                case ReceiptType.WorkShift:
                    //정산서 인쇄
                    PrintRcptAccounts(_mKey, _wnd);
                    break;
                // Any other type prints nothing, even though InitReceipt has already read the
                // settings.
                default:
                    return;
            }
        }  //매출영수증 인쇄

        //영수증 인쇄 초기화
        private static void InitReceipt()
        {
            // Chooses the output path. With POS_Van 1 or 3, POS_PrintType alone decides: "0" means
            // serial, anything else means the Windows printer. For other POS_Van values,
            // POS_PrintYn true forces the serial printer; otherwise POS_PrintType decides the same
            // way. Example: POS_Van 2, POS_PrintYn false, POS_PrintType "1" gives the driver path.
            if (GVar.POS_Van == 1 || GVar.POS_Van == 3)
            {
                // Exact string comparison: "0" selects serial, and any other text, including an
                // empty string, selects the driver.
                if (GVar.POS_PrintType == "0")
                {
                    m_bPrintDriveTypeYn = false;
                }
                else
                {
                    m_bPrintDriveTypeYn = true;
                }
            }
            else
            {
                //카드단말기에서 출력을 하지 않을 경우
                if (GVar.POS_PrintYn == true)
                {
                    // POS_PrintYn true selects the serial printer regardless of POS_PrintType.
                    m_bPrintDriveTypeYn = false;
                }
                else
                {
                    // Same POS_PrintType rule as the POS_Van 1/3 branch.
                    if (GVar.POS_PrintType == "0")
                    {
                        m_bPrintDriveTypeYn = false;
                    }
                    else
                    {
                        m_bPrintDriveTypeYn = true;
                    }
                }
            }

            //OPTIONS에서 2줄인쇄여부
            if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_2줄인쇄", false.ToString()) == false.ToString())
            {
                //매출영수증 2줄 인쇄여부
                m_b2LineYn = false;
            }
            else
            {
                // Two-line item mode turns on for any stored value other than the exact text
                // "False" (what false.ToString() yields). That includes "True" and any other text.
                // The default "False" keeps items on one line.
                m_b2LineYn = true;
            }

            //카드영수증 인쇄수량
            m_iCopies_CardType01 = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증매수_고객용", "1"));   //고객용
            // Customer and merchant slip counts default to 1, card-company copies to 0. All three
            // are reread on every print, so the decrements made while printing the previous
            // receipt never carry over.
            m_iCopies_CardType02 = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증매수_가맹점용", "1")); //가맹점용
            // The card-company count defaults to 0, so by default a tax receipt prints only the
            // customer and merchant copies.
            m_iCopies_CardType03 = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증매수_카드사용", "0")); //카드사용

            //출력물수량설정 (POS메인에서 넘어온 수량으로)
            if (m_iCnt == 0)
            {
                // Only reached when the caller gave no count. Example: receipt type 1 with the
                // default counters 1 + 1 + 0 prints 2 copies, labelled for the customer and then
                // the merchant.
                switch (m_iReceipType)
                {
                    case 0:
                        // Simple-receipt copy count, default 1; non-numeric text throws
                        // FormatException.
                        m_iCopy = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_간이영수증매수", "1"));
                        break;
                    case 1:
                        // A type 1 receipt prints exactly one copy per card-slip counter, so the
                        // labels drawn from those counters line up with the copies printed.
                        m_iCopy = m_iCopies_CardType01 + m_iCopies_CardType02 + m_iCopies_CardType03;
                        break;
                    case 2:
                        // Cash-receipt copy count, default 2.
                        m_iCopy = int.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_현금영수증매수", "2"));
                        break;
                    // ReportType.Preview is compared here with the receipt type; as a case label
                    // it must differ from 0, 1 and 2. It forces a single copy.
                    case ReportType.Preview:
                        // Any receipt type not listed leaves m_iCopy at whatever value it already
                        // held.
                        m_iCopy = 1;
                        break;
                }

                // A reprint drops to one copy only when the POS_영수증재발행1장출력 setting is exactly
                // "True". Because this runs after the switch, it overrides whatever count the
                // receipt type chose.
                if (m_bRePrintYN == true)
                {
                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증재발행1장출력", false.ToString()) == true.ToString())
                    {
                        m_iCopy = 1;
                    }
                }
            }
            else
            {
                // The caller's count is used unchanged, and the reprint rule above is not applied.
                m_iCopy = m_iCnt;
            }
        }

        //매출영수증 인쇄
        private static void PrintRcptSale(int iKey, Window win)
        {
            // Prints a sales receipt for sale_m.midx iKey. It loads the item lines, one summary
            // row, the layout rows and the VAN approvals, then opens the output once. For each
            // copy it walks the layout rows in order and renders each as a rule, a label/value
            // line or a multi-line section. With no copies it returns before touching the database
            // or the printer.
            if (m_iCopy == 0)
            {
                return;
            }

            System.Data.DataTable dt2 = null;   //매출 상세데이터 테이블
            System.Data.DataTable dt3 = null;   //매출 합계데이터 테이블
            System.Data.DataTable dtJ = null;   //영수증 인쇄 출력포맷 정의 테이블
            System.Data.DataTable dt4 = null;   //신용카드전표용 Van Data

            // Text of the line being built; reused across every layout row and section.
            string sValue = string.Empty;       //Out String
            // Formatted number placed to the right of a label.
            string sValue2 = string.Empty;
            // Receipt title: the POS_영수증제목 setting, or the office name when that setting is empty.
            string sTitle = string.Empty;
            // Item description: optional tax-free star, name, optional spec in parentheses, and in
            // two-line mode an optional code prefix.
            string sPname = string.Empty;
            // Formatted balance placed to the right of its label.
            string sNumber = string.Empty;      //Number String

            // Code-display mode of the item table, taken from the layout row's bigfontyn column. 0
            // shows names only, 1 prefixes code1 and 2 prefixes code2; the codes only appear in
            // two-line mode.
            int iRepLen = 0;
            // Columns left for a right-aligned balance after its label.
            int iLeftLen = 0;
            // Copy being printed; on the driver path it is also the page index.
            int iCopyCnt = 0;

            double dBaln = 0; //현재잔액
            double dPreBaln = 0; //거래전잔액

            // Item lines in sale_d.seq order; each becomes one line of the item table, or two in
            // two-line mode.
            dt2 = GetSaleExData(iKey).Copy();
            if (dt2 == null)
            {
                System.Windows.MessageBox.Show("매출자료를 가져오는데 실패하였습니다.", "확인"); return;
            }

            // One-row summary holding totals, payments split into cash and card, and office and
            // customer details. Numeric and text label rows look up its columns by the layout's
            // rep_col names.
            dt3 = GetSaleSumData(iKey).Copy();
            if (dt3 == null)
            {
                System.Windows.MessageBox.Show("매출자료를 가져오는데 실패하였습니다.", "확인"); return;
            }

            // Layout rows for m_iReceipt in seq order. Each row says what to print and how wide
            // each column is.
            dtJ = GetReceiptType().Copy();
            if (dtJ == null)
            {
                System.Windows.MessageBox.Show("영수증 종류를 가져오지 못하였습니다.", "확인"); return;
            }
            // A layout with no rows is reported, and nothing is opened or printed.
            if (dtJ.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("선택한 영수증 종류에는 인쇄할 항목이 없습니다.", "확인"); return;
            }

            //van정보
            dt4 = GetVanData(iKey).Copy();

            //Title 정보
            sTitle = GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증제목", "");

            // The summary query must return a row; an empty result makes Rows[0] throw
            // IndexOutOfRangeException before any output is opened.
            DataRow dr3 = dt3.Rows[0];
            // An empty title setting falls back to the office company name from the summary row.
            if (sTitle == "")
            {
                sTitle = dr3["o_comp_name"].ToString();
            }
            // The output is opened once for all copies. The driver path creates the preview window
            // with m_iCopy pages. The serial path opens the COM port and returns without a message
            // if that fails.
            if (m_bPrintDriveTypeYn == true)
            {
                InitDrivePrint(win);
            }
            else
            {
                //Com Port 체크
                if (ModSerialPrint.OpenPortSerial() == false)
                {
                    // Nothing has been printed yet, so returning here leaves no partial output.
                    return;
                }
            }

            //현재잔액 / 거래전잔액 계산
            GetBaln(dr3, false, out dBaln, out dPreBaln);

            // One pass per copy. Both balances were computed once before the loop in sale mode:
            // the previous balance takes this sale's total back out and adds back what was paid.
            // Every copy carries the same content except the card-slip label.
            for (iCopyCnt = 0; iCopyCnt < m_iCopy; iCopyCnt++)
            {
                #region 타이틀 및 기본 세팅

                // Driver path: each copy gets its own page, beginning with a blank spacer, a
                // double-height title in font size 21 and a second spacer.
                if (m_bPrintDriveTypeYn == true)
                {
                    //정의
                    m_ih_base = 4;
                    // Cursor back to the top of the new page; without this, the second copy would
                    // start where the first one ended.
                    m_ih = 0;

                    // Clears the shared canvas before the page switch so boxes from the previous
                    // copy are not carried over.
                    m_wnd.pageCanvas.Children.Clear();
                    // Selects page iCopyCnt; the document was initialised with m_iCopy pages, so
                    // the index stays within range.
                    m_wnd.Document.CurrentPageIndex = iCopyCnt;
                    Page fPage = m_wnd.Document.CurrentPage;

                    // Spacer at cursor 0, that is, at y = m_y.
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    // Title at cursor 1 in a box twice m_h tall, so the cursor advances by two and
                    // the next spacer lands at cursor 3 (m_y + 12).
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sTitle, m_CMainColor, 21, TextAlignment.Center, false, false, false, true));
                    m_ih = m_ih + 1;
                    m_ih = m_ih + 1;

                    // Second spacer; items start at cursor 4.
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                }
                else
                {
                    // Serial path: PrintInit starts a new printout, followed by a blank line, the
                    // title with the first two PrintDrawText flags set, and a blank line drawn
                    // with the same flags.
                    ModSerialPrint.PrintInit();
                    ModSerialPrint.PrintDrawText(" ", false, false, true);
                    ModSerialPrint.PrintDrawText(sTitle, true, true, true);
                    ModSerialPrint.PrintDrawText(" ", true, true, true);
                }
                #endregion

                // Renders the layout rows in order. rcode 0 is always a rule. rep_type 0 and 5 are
                // single label/value lines. rep_type 1 to 4 are the item table, info lines,
                // payment details and footer memo. Any other rep_type prints nothing.
                for (int j = 0; j < dtJ.Rows.Count; j++)
                {
                    // Current layout row. Its columns rcode, rep_type, data_type, rep_alias,
                    // rep_col, the four widths, bigfontyn and memo drive everything below.
                    DataRow dr1 = dtJ.Rows[j];

                    //가로줄
                    if (Int32.Parse(dr1["rcode"].ToString()) == 0)
                    {
                        // Layout rows with rcode 0 draw a 42-dash rule on either path; their other
                        // columns are ignored.
                        PrintSplitLisnes();
                    }
                    else if (Int32.Parse(dr1["rep_type"].ToString()) == 0 || Int32.Parse(dr1["rep_type"].ToString()) == 5)
                    {
                        #region 일반 컬럼배치
                        // data_type 0 treats the summary column as text and prints "alias value",
                        // joined by one space, using the value's ToString text.
                        if (Int32.Parse(dr1["data_type"].ToString()) == 0)
                        {
                            sValue = dr1["rep_alias"].ToString() + " " + dr3[dr1["rep_col"].ToString()].ToString();
                            // Layout rows with rcode 11 get the suffix " (OFF)" after their value.
                            if (Int32.Parse(dr1["rcode"].ToString()) == 11) //주문
                            {
                                sValue += " (OFF)";
                            }
                        }
                        else
                        {
                            // Any non-zero data_type treats the column as a number and
                            // right-aligns it so that label and number together span 42 measured
                            // columns. Example: a label measuring 10 leaves 32 columns, so
                            // "15,000" gets 26 leading spaces. A label measuring more than 42
                            // gives PadLeft a negative width, which throws
                            // ArgumentOutOfRangeException.
                            sValue = dr1["rep_alias"].ToString();
                            // "#,##0" adds thousands separators and rounds away decimals, so
                            // 15000.4 becomes "15,000". double.Parse throws on an empty or DBNull
                            // value, because DBNull.ToString() is empty.
                            sValue2 = string.Format("{0:#,##0}", double.Parse(dr3[dr1["rep_col"].ToString()].ToString()));

                            // Width is measured with StringUtil.GetKoreanLength rather than
                            // string.Length; the same measure is used for the 42-column wrap
                            // checks below.
                            int length = StringUtil.GetKoreanLength(sValue);
                            length = 42 - length;

                            sValue += String.Format("{0}", sValue2.PadLeft(length));
                        }

                        #region 타입별 출력처리
                        // Driver path: text measuring 42 columns or less gets a single-height box.
                        // Longer text gets a double-height box and moves the cursor two slots, so
                        // the next row does not overlap it.
                        if (m_bPrintDriveTypeYn == true)
                        {
                            // bigfontyn 0 draws with the first boolean flag of Border off; any
                            // other value turns it on. Box height and cursor movement are
                            // identical either way.
                            if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                            {
                                if (StringUtil.GetKoreanLength(sValue) <= 42)
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                                    m_ih = m_ih + 1;
                                }
                                else
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                                    m_ih = m_ih + 1;
                                    m_ih = m_ih + 1;
                                }
                            }
                            else
                            {
                                if (StringUtil.GetKoreanLength(sValue) <= 42)
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, true, false, false, true));
                                    m_ih = m_ih + 1;
                                }
                                else
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sValue, m_CMainColor, 11, TextAlignment.Left, true, false, false, true));
                                    m_ih = m_ih + 1;
                                    m_ih = m_ih + 1;
                                }
                            }
                        }
                        else
                        {
                            // Serial path: bigfontyn other than 0 sets the second PrintDrawText
                            // flag. There is no length check here; long text is sent as it is.
                            if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                            {
                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                            }
                            else
                            {
                                ModSerialPrint.PrintDrawText(sValue, false, true, true);
                            }
                        }
                        #endregion
                        #endregion
                    }
                    else
                    {
                        #region 테이블 형태 컬럼배치
                        // Section rows. Unlike the label rows, each of these can emit many lines.
                        switch (Int32.Parse(dr1["rep_type"].ToString()))
                        {
                            // Item table: column header, rule, then one entry per sale line, each
                            // optionally followed by a discount line.
                            case 1:
                                #region 상품정보 출력포맷정보
                                // The bigfontyn column is reused here as the code-display mode,
                                // not as a font flag.
                                iRepLen = Int32.Parse(dr1["bigfontyn"].ToString());

                                //타이틀
                                sValue = KorPad("상품명/규격", Int32.Parse(dr1["prod_length"].ToString()));
                                // Header cells are right-aligned (KorPad with isLeftPad) in the
                                // layout widths qty_length, price_lenght and total_lenght. These
                                // must match, character for character, the column names
                                // GetReceiptType returns.
                                sValue += KorPad("수량", Int32.Parse(dr1["qty_length"].ToString()), true);
                                sValue += KorPad("단가", Int32.Parse(dr1["price_lenght"].ToString()), true);
                                sValue += KorPad("금액", Int32.Parse(dr1["total_lenght"].ToString()), true);
                                // The header always uses a single-height box, with no wrap check.
                                if (m_bPrintDriveTypeYn == true)
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                  , m_y + m_ih_base * m_ih
                                                                  , m_w, m_h
                                                                  , sValue
                                                                  , m_CMainColor
                                                                  , 11
                                                                  , TextAlignment.Left
                                                                  , false, false, false, true));
                                    m_ih = m_ih + 1;

                                    // Rule under the header. PrintSplitLisnes chooses the path
                                    // itself, so both branches call it.
                                    PrintSplitLisnes();
                                }
                                else
                                {
                                    ModSerialPrint.PrintDrawText(sValue, false, false, true);

                                    PrintSplitLisnes();
                                }

                                //품목 정보
                                for (int k = 0; k < dt2.Rows.Count; k++)
                                {
                                    // One sale_d line; its qty, price, tot_amt and dc come from
                                    // GetSaleExData.
                                    DataRow dr2 = dt2.Rows[k];

                                    sPname = "";
                                    // Tax-free lines (TaxType.NO_TAX) are marked with a leading
                                    // "*". int.Parse of tax_type throws if the column is empty.
                                    if (int.Parse(dr2["tax_type"].ToString()) == (int)TaxType.NO_TAX)
                                    {
                                        sPname = "*";
                                    }
                                    sPname += dr2["pname"].ToString();
                                    // A non-empty spec is appended in parentheses. Example: name
                                    // "Water", spec "500ml", tax-free gives "*Water(500ml)".
                                    if (dr2["pnorm"].ToString() != "")
                                    {
                                        sPname = sPname + "(" + dr2["pnorm"].ToString() + ")";
                                    }

                                    // Direct casts require the query to return these three columns
                                    // as double; any other type throws InvalidCastException. The
                                    // payment receipt parses text instead.
                                    double qty = (double)dr2["qty"];
                                    double price = (double)dr2["price"];
                                    double tot_amt = (double)dr2["tot_amt"];
                                    // Two-line mode: the first line holds the full description
                                    // padded or cut to 42 bytes, and the second starts with
                                    // pce_bcode1 in the name column followed by the numbers. Modes
                                    // 1 and 2 also prefix the description with code1 or code2 in
                                    // parentheses when that code is non-empty, for example
                                    // "(A100)*Water(500ml)".
                                    if (m_b2LineYn == true)
                                    {
                                        //2줄 인쇄
                                        if (iRepLen == 0)
                                        {
                                            //상품명 / 규격만
                                            sValue = KorPad(dr2["pce_bcode1"].ToString(), Int32.Parse(dr1["prod_length"].ToString()));
                                        }
                                        else
                                        {
                                            //상품명 / 규격과 코드
                                            if (iRepLen == 1)
                                            {
                                                //품목코드1
                                                if (dr2["code1"].ToString() != "")
                                                {
                                                    // The code goes in front of any tax-free star, so
                                                    // the star is no longer the first character.
                                                    sPname = "(" + dr2["code1"].ToString() + ")" + sPname;
                                                }
                                                sValue = KorPad(dr2["pce_bcode1"].ToString(), Int32.Parse(dr1["prod_length"].ToString()));
                                            }
                                            else if (iRepLen == 2)
                                            {
                                                //품목코드2
                                                if (dr2["code2"].ToString() != "")
                                                {
                                                    sPname = "(" + dr2["code2"].ToString() + ")" + sPname;
                                                }
                                                sValue = KorPad(dr2["pce_bcode1"].ToString(), Int32.Parse(dr1["prod_length"].ToString()));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Single-line mode: the description is padded or truncated
                                        // to prod_length bytes by KorPad, and no product code is
                                        // shown.
                                        sValue = KorPad(sPname, Int32.Parse(dr1["prod_length"].ToString()));
                                    }

                                    //수량
                                    sValue += string.Format("{0:#,##0}", qty).PadLeft(Int32.Parse(dr1["qty_length"].ToString()), ' ');

                                    //단가
                                    sValue += string.Format("{0:#,##0}", price).PadLeft(Int32.Parse(dr1["price_lenght"].ToString()), ' ');

                                    //금액
                                    sValue += string.Format("{0:#,##0}", tot_amt).PadLeft(Int32.Parse(dr1["total_lenght"].ToString()), ' ');

                                    // At this point sValue holds description or code plus
                                    // quantity, unit price and amount, each right-aligned in its
                                    // layout width. PadLeft never truncates, so a number wider
                                    // than its column pushes the following columns right. Example:
                                    // qty_length 4 with quantity 12000 gives "12,000", six
                                    // characters in a four-column slot.
                                    if (m_bPrintDriveTypeYn == true)
                                    {
                                        // Single-line mode: one box per item, always single
                                        // height.
                                        if (m_b2LineYn == false)
                                        {
                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                               , m_y + m_ih_base * m_ih
                                               , m_w, m_h
                                               , sValue
                                               , m_CMainColor
                                               , 11
                                               , TextAlignment.Left
                                               , false, false, false, true));
                                            m_ih = m_ih + 1;
                                        }
                                        else
                                        {
                                            // Two-line mode: the description line first, then the
                                            // numbers line, each advancing the cursor by one.
                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                               , m_y + m_ih_base * m_ih
                                               , m_w, m_h
                                               , KorPad(sPname, 42)
                                               , m_CMainColor
                                               , 11
                                               , TextAlignment.Left
                                               , false, false, false, true));
                                            m_ih = m_ih + 1;
                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                               , m_y + m_ih_base * m_ih
                                               , m_w, m_h
                                               , sValue
                                               , m_CMainColor
                                               , 11
                                               , TextAlignment.Left
                                               , false, false, false, true));
                                            m_ih = m_ih + 1;
                                        }
                                    }
                                    else
                                    {
                                        // Serial output follows the driver path: one line, or a
                                        // description line followed by a numbers line.
                                        if (m_b2LineYn == false)
                                        {
                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                        }
                                        else
                                        {
                                            ModSerialPrint.PrintDrawText(KorPad(sPname, 42), false, false, true);
                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                        }

                                    }

                                    //할인 출력
                                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_할인표시", false.ToString()) == true.ToString())
                                    {
                                        // The discount line needs the POS_할인표시 setting to be
                                        // exactly "True", which is reread for every item, and a
                                        // non-zero dc. The query returns dc negated, so a stored
                                        // -500 prints as "500".
                                        if ((double)dr2["dc"] != 0)
                                        {
                                            sValue = "";
                                            // Discount line layout: label in the name column,
                                            // blank quantity and price columns, amount
                                            // right-aligned in the total column.
                                            sValue = KorPad("할인금액", Int32.Parse(dr1["prod_length"].ToString()));
                                            sValue += "".PadLeft(Int32.Parse(dr1["qty_length"].ToString()), ' ');
                                            sValue += "".PadLeft(Int32.Parse(dr1["price_lenght"].ToString()), ' ');
                                            // The direct cast again requires dc to be a double.
                                            sValue += string.Format("{0:#,##0}", (double)dr2["dc"]).PadLeft(Int32.Parse(dr1["total_lenght"].ToString()), ' ');

                                            if (m_bPrintDriveTypeYn == true)
                                            {
                                                m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                               , m_y + m_ih_base * m_ih
                                               , m_w, m_h
                                               , sValue
                                               , m_CMainColor
                                               , 11
                                               , TextAlignment.Left
                                               , false, false, false, true));
                                                m_ih = m_ih + 1;
                                            }
                                            else
                                            {
                                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                            }
                                        }
                                    }
                                }
                                #endregion
                                break;
                            // Info lines: rcode 6 is the seller, 10 the POS name and print time,
                            // 14 the balance before the sale and 24 the balance after it. They
                            // follow the same font rule as label rows but always use a
                            // single-height box.
                            case 2:
                                #region 회사정보등 출력포맷정의
                                switch (Int32.Parse(dr1["rcode"].ToString()))
                                {
                                    case 6:
                                        //판매원이름
                                        sValue = dr1["rep_alias"].ToString() + " " + GVar.LoginUser.UserName;
                                        break;
                                    case 10:
                                        //POS번호
                                        sValue = GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_기기명칭", "");
                                        // With a device name set, the line is "alias time (name)",
                                        // cut or padded to 42 bytes by KorPad. Without one it is
                                        // just "alias time". The time is DateTime.Now when
                                        // printing, formatted yyyy-MM-dd HH:mm:ss, not the time of
                                        // the sale.
                                        if (sValue != "")
                                        {
                                            sValue = KorPad(dr1["rep_alias"].ToString() + " "
                                                                                        + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + "(" + sValue + ")", 42);
                                        }
                                        else
                                        {
                                            sValue = dr1["rep_alias"].ToString() + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        break;
                                    case 14:
                                        //거래전잔액
                                        sValue = dr1["rep_alias"].ToString();
                                        // Balance before the sale, right-aligned to 42 measured
                                        // columns exactly as numeric label rows are.
                                        sNumber = string.Format("{0:#,##0}", dPreBaln);

                                        // Example: a label measuring 10 and a balance of 1,250,000
                                        // give "1,250,000" nine characters padded to 32, so 23
                                        // spaces sit between label and number.
                                        iLeftLen = StringUtil.GetKoreanLength(sValue);
                                        iLeftLen = 42 - iLeftLen;
                                        sValue += sNumber.PadLeft(iLeftLen, ' ');
                                        break;
                                    case 24:
                                        //현재잔액
                                        sValue = dr1["rep_alias"].ToString();
                                        // Balance after the sale, as returned by GetBaln.
                                        sNumber = string.Format("{0:#,##0}", dBaln);

                                        iLeftLen = StringUtil.GetKoreanLength(sValue);
                                        iLeftLen = 42 - iLeftLen;
                                        sValue += sNumber.PadLeft(iLeftLen, ' ');
                                        break;
                                }

                                #region 타입 출력처리
                                // Output: bigfontyn chooses the first Border flag or the second
                                // PrintDrawText flag. This section has no double-height handling.
                                if (m_bPrintDriveTypeYn == true)
                                {
                                    if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                                    {
                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                      , m_y + m_ih_base * m_ih
                                                                      , m_w, m_h
                                                                      , sValue
                                                                      , m_CMainColor
                                                                      , 11
                                                                      , TextAlignment.Left
                                                                      , false, false, false, true));
                                        m_ih = m_ih + 1;
                                    }
                                    else
                                    {
                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                      , m_y + m_ih_base * m_ih
                                                                      , m_w, m_h
                                                                      , sValue
                                                                      , m_CMainColor
                                                                      , 11
                                                                      , TextAlignment.Left
                                                                      , true, false, false, true));
                                        m_ih = m_ih + 1;
                                    }
                                }
                                else
                                {
                                    if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                                    {
                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                    }
                                    else
                                    {
                                        ModSerialPrint.PrintDrawText(sValue, false, true, true);
                                    }
                                }
                                #endregion
                                #endregion
                                break;
                            // Payment section: rcode 28 prints approval details, 29 the signature
                            // line, 30 a barcode.
                            case 3:
                                #region 카드/현금영수증 출력포맷정의
                                switch (Int32.Parse(dr1["rcode"].ToString()))
                                {
                                    case 28:
                                        //카드/현금영수증 정보
                                        if (m_iReceipType > 0 && dt4 != null && dt4.Rows.Count > 0) //일반영수증이 아닐경우
                                        {
                                            // One block per approval, in vanindata.code order, so
                                            // a payment split across several approvals prints
                                            // several blocks.
                                            for (int k = 0; k < dt4.Rows.Count; k++)
                                            {
                                                DataRow dr4 = dt4.Rows[k];

                                                // approvaltype 4 prints a card block; any other
                                                // value prints a cash-receipt block.
                                                if (int.Parse(dr4["approvaltype"].ToString()) == 4)
                                                {
                                                    #region 카드정보출력
                                                    // Card block: rule, heading, rule, then card number,
                                                    // card company, merchant number, amount, instalment
                                                    // and approval number, one line each.
                                                    PrintSplitLisnes();

                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , "<카드 정보>"
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText("<카드 정보>", false, false, true);
                                                    }

                                                    PrintSplitLisnes();

                                                    //카드번호
                                                    sValue = "";
                                                    // sno is printed exactly as stored in vanindata.
                                                    sValue = "카드번호 : " + dr4["sno"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //카드명
                                                    sValue = "";
                                                    sValue = "카 드 명 : " + dr4["memcom"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //가맹점 NO
                                                    sValue = "";
                                                    sValue = "가맹점NO : " + dr4["memno"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //결재금액
                                                    sValue = "";
                                                    // Amount with thousands separators; double.Parse
                                                    // throws on an empty price.
                                                    sValue = "결제금액 : " + string.Format("{0:#,##0}", double.Parse(dr4["price"].ToString()));
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //할부정보
                                                    sValue = "";
                                                    // "00" and empty mean a lump-sum payment. Otherwise
                                                    // int.Parse drops leading zeros, so "03" prints as
                                                    // "3개월". Non-numeric text throws FormatException.
                                                    if (dr4["allot"].ToString() == "00" || dr4["allot"].ToString() == "")
                                                    {
                                                        sValue = "일시불";
                                                    }
                                                    else
                                                    {
                                                        sValue = int.Parse(dr4["allot"].ToString()).ToString() + "개월";
                                                    }
                                                    sValue = "할부개월 : " + sValue;
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                      , m_y + m_ih_base * m_ih
                                                                      , m_w, m_h
                                                                      , sValue
                                                                      , m_CMainColor
                                                                      , 11
                                                                      , TextAlignment.Left
                                                                      , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //승인번호
                                                    sValue = "";
                                                    sValue = "승인번호 : " + dr4["agreeno"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    // A slip label is printed only when POS_카드영수증구분 is
                                                    // exactly "True". The label comes from the first
                                                    // counter still above 0, and the counters are
                                                    // decremented after each copy in the same order, so
                                                    // copies come out customer, merchant, card company.
                                                    // Example: counters 1,1,0 and 2 copies give <고객용>
                                                    // then <가맹점용>. Any copy beyond the counters' sum
                                                    // gets no label.
                                                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_카드영수증구분", false.ToString()) == true.ToString())
                                                    {
                                                        #region 카드전표용(고객용, 가맹점용, 카드사용)
                                                        //카드전표용(고객용, 가맹점용, 카드사용)
                                                        sValue = "";
                                                        if (m_iCopies_CardType01 > 0)
                                                        {
                                                            sValue = "<고객용>";  //고객용
                                                        }
                                                        else if (m_iCopies_CardType02 > 0)
                                                        {
                                                            sValue = "<가맹점용>"; //가맹점용
                                                        }
                                                        else if (m_iCopies_CardType03 > 0)
                                                        {
                                                            sValue = "<카드사용>";   //카드사용
                                                        }

                                                        if (sValue != "")
                                                        {
                                                            if (m_bPrintDriveTypeYn == true)
                                                            {
                                                                m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Center
                                                                     , false, false, false, true));
                                                                m_ih = m_ih + 1;
                                                            }
                                                            else
                                                            {
                                                                // The serial path pads the label to 15 characters;
                                                                // the driver path centres it in the box instead.
                                                                sValue = sValue.PadRight(15, ' ');
                                                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                            }
                                                        }
                                                        #endregion
                                                    }
                                                    #endregion
                                                }
                                                else
                                                {
                                                    #region 현금영수증정보출력
                                                    // Cash-receipt block: rule, a heading chosen by
                                                    // approvaltype (1 income deduction, 2 expense proof,
                                                    // 3 self-issued), rule, then number, approval
                                                    // number, amount and notice.
                                                    PrintSplitLisnes();

                                                    if (int.Parse(dr4["approvaltype"].ToString()) == 1)
                                                    {
                                                        sValue = "<현금 영수증(소득공제)>";
                                                    }
                                                    else if (int.Parse(dr4["approvaltype"].ToString()) == 2)
                                                    {
                                                        sValue = "<현금 영수증(지출증빙)>";
                                                    }
                                                    else if (int.Parse(dr4["approvaltype"].ToString()) == 3)
                                                    {
                                                        sValue = "<현금 영수증(자진발급)>";
                                                    }

                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    PrintSplitLisnes();

                                                    //현금영수증번호
                                                    sValue = "";
                                                    // For a cash receipt, sno is the identification
                                                    // number the receipt was issued against.
                                                    sValue = "번    호 : " + dr4["sno"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //승인번호
                                                    sValue = "";
                                                    sValue = "승인번호 : " + dr4["agreeno"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //결제금액
                                                    sValue = "";
                                                    // Amount formatted the same way as the card block.
                                                    sValue = "승인금액 : " + string.Format("{0:#,##0}", double.Parse(dr4["price"].ToString()));
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                        m_ih = m_ih + 1;
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }

                                                    //알림
                                                    sValue = "";
                                                    sValue = "알    림 : " + dr4["memcom"].ToString();
                                                    if (m_bPrintDriveTypeYn == true)
                                                    {
                                                        // The notice can be long, so on the driver path it
                                                        // gets a double-height box when it measures over 42
                                                        // columns.
                                                        if (StringUtil.GetKoreanLength(sValue) <= 42)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h * 2
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                            m_ih = m_ih + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                        break;
                                    case 29:
                                        //서명정보
                                        sValue = "";
                                        // The signature line depends on the summary's card_amount:
                                        // above 50,000 prints the electronic-signature text,
                                        // 50,000 or less the no-signature text. It is printed
                                        // whenever the layout includes the row, whether or not a
                                        // card was used.
                                        if (double.Parse(dr3["card_amount"].ToString()) > 50000)
                                        {
                                            sValue = "서    명: 전자서명함";
                                        }
                                        else
                                        {
                                            sValue = "서    명: 무서명";
                                        }
                                        if (m_bPrintDriveTypeYn == true)
                                        {
                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                            m_ih = m_ih + 1;
                                        }
                                        else
                                        {
                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                        }
                                        break;
                                    case 30:
                                        //바코드 출력
                                        if (m_bPrintDriveTypeYn == false)
                                        {
                                            sValue = dr3["dealnum"].ToString();
                                            ModSerialPrint.PrintBarCode(sValue, -1, 2, 60, 2);
                                        }

                                        break;
                                }
                                #endregion
                                break;
                            case 4:
                                #region 영수증 하단 (Taking memo)
                                // Footer memo from the layout row, trimmed. CRLF pairs become '|'
                                // and the text is split on '|', so a literal '|' in the memo also
                                // starts a new line. Example: "Thanks\r\nSee you|soon" prints
                                // three lines. A bare LF does not split. An empty memo prints
                                // nothing and adds no rule.
                                sValue = dr1["memo"].ToString().Trim();
                                if (sValue != "")
                                {
                                    sValue = sValue.Replace("\r\n", "|");
                                    string[] arData = sValue.Split(new char[] { '|' });
                                    if (arData.Length > 0)
                                    {
                                        for (int k = 0; k < arData.Length; k++)
                                        {
                                            sValue = arData[k];
                                            // Each memo line gets its own box, double height when
                                            // it measures over 42 columns.
                                            if (m_bPrintDriveTypeYn == true)
                                            {
                                                if (StringUtil.GetKoreanLength(sValue) <= 42)
                                                {
                                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                              , m_y + m_ih_base * m_ih
                                                                              , m_w, m_h
                                                                              , sValue
                                                                              , m_CMainColor
                                                                              , 11
                                                                              , TextAlignment.Left
                                                                              , false, false, false, true));
                                                    m_ih = m_ih + 1;
                                                }
                                                else
                                                {
                                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                              , m_y + m_ih_base * m_ih
                                                                              , m_w, m_h * 2
                                                                              , sValue
                                                                              , m_CMainColor
                                                                              , 11
                                                                              , TextAlignment.Left
                                                                              , false, false, false, true));
                                                    m_ih = m_ih + 1;
                                                    m_ih = m_ih + 1;
                                                }
                                            }
                                            else
                                            {
                                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                            }

                                        }
                                    }
                                }
                                #endregion
                                break;
                        }
                        #endregion
                    }
                }

                // The serial path ends each copy with three blank lines and PrintEnd, so every
                // copy is a separate printout.
                if (m_bPrintDriveTypeYn == false)
                {
                    for (int i = 0; i < 3; i++)
                        ModSerialPrint.PrintDrawText(" ", false, false, true);
                    ModSerialPrint.PrintEnd();
                }

                //카드전표 사용매수 체크
                if (m_iCopies_CardType01 > 0)
                {
                    // Counters are consumed one per copy in customer, merchant, card-company
                    // order, matching how the slip label is chosen. This runs for every receipt
                    // type, so the counters drop even on copies where no label was printed.
                    m_iCopies_CardType01--;
                }
                else if (m_iCopies_CardType02 > 0)
                {
                    m_iCopies_CardType02--;
                }
                else if (m_iCopies_CardType03 > 0)
                {
                    m_iCopies_CardType03--;
                }
            }

            // After all copies, the driver path renders the pages and shows the window, which was
            // created with m_bPreviewSkip set. The serial path closes the port opened before the
            // loop.
            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.DrawPage();
                m_wnd.ShowDialog();
            }
            else
            {
                ModSerialPrint.ClosePortSerial();
            }
        }

        //매출영수증 매출상세 자료 가져옴
        private static System.Data.DataTable GetSaleExData(int _mkey)
        {
            // Item lines of one sale joined to product codes, in sale_d.seq order. dc is negated
            // for display, while real_amt adds the stored dc. Example: tot_amt 10,000 and stored
            // dc -1,000 give dc 1,000 and real_amt 9,000. The inner join on product_m drops lines
            // whose pcode has no product row.
            string strSql = " select p.code1, p.code2, p.pce_bcode1, d.pname, d.pnorm, d.qty, d.price, d.dc * -1 as dc, d.tot_amt, (d.tot_amt + d.dc) as real_amt, d.tax_type from sale_m as m ";
            strSql += " inner join sale_d as d on m.midx = d.midx ";
            strSql += " inner join product_m as p on d.pcode = p.code ";
            strSql += " where ";
            // The int key is concatenated straight into the SQL text.
            strSql += " m.midx = " + _mkey;
            strSql += " order by d.seq asc";

            // Every query in this class calls GetDataTable with the same two boolean arguments.
            return GVar.Db.GetDataTable(strSql, true, false);
        }

        //매출영수증 매출합계 자료 가져옴
        private static System.Data.DataTable GetSaleSumData(int _mkey)
        {
            // Builds the one-row sale summary in layers. The innermost select takes each sale_d
            // line and splits its supply amount into tax-free (vat 0) and taxed; the next level
            // sums these per sale. That row is left-joined to every receive row of the sale. Each
            // payment amount goes to amount1 (dealtype 0, cash) or amount2 (dealtype 1, card), and
            // missing payment fields become 0, so a sale with no payments still yields a row. The
            // outer level sums the payment columns.
            string strSql = " SELECT ";
            strSql += " o.comp_name AS o_comp_name, o.ceo_name, o.comp_sn, ";
            strSql += " o.zipcode AS o_zipcode, o.addr_m AS o_addr_m, o.addr_d AS o_addr_d, ";
            strSql += " o.telno1 AS o_telno, c.comp_name AS c_comp_name, c.zipcode AS c_zipcode, ";
            strSql += " c.addr_m AS c_addr_m, c.addr_d AS c_addr_d, c.telno AS c_telno, ";
            // Office address as "(zip) main detail", or " main detail" with a leading space when
            // zipcode is empty. The & concatenation and IIF tie the query to a dialect that
            // supports them.
            strSql += " IIF(o.zipcode = '', '', '(' & o.zipcode & ')') & ' ' & o.addr_m & ' ' & o.addr_d AS o_addr, ";
            strSql += " IIF(c.zipcode = '', '', '(' & c.zipcode & ')') & ' ' & c.addr_m & ' ' & c.addr_d AS c_addr, ";
            strSql += " a.*,";
            // bf_point is the customer's current points minus points earned plus points used on
            // this sale, i.e. the point balance before it. Example: cur_pt 1,200, earned 200, used
            // 500 gives 1,500.
            strSql += " c.cur_pt, (c.cur_pt - a.s_point + a.u_point) as bf_point, c.code, c.biztype";
            strSql += " FROM ((";
            // Sale-level totals (tot_amt, supply, vat, sale_dc, real_amt) are in the GROUP BY of
            // this level rather than summed, so they are not multiplied by the number of payment
            // rows joined to the sale.
            strSql += " SELECT a.dealdate, a.dealnum, a.tot_amt, a.real_amt, a.midx, a.ccode, a.ocode, a.sup_notax, a.sup_tax, a.vat, ";
            strSql += " SUM(a.amount1) AS cash_amount, SUM(a.amount2) AS card_amount, SUM(a.dc) as dc, ";
            // The sale's line discounts are negated here for display, like dc in GetSaleExData.
            strSql += " (a.sale_dc * -1) AS sale_dc, SUM(a.s_point) as s_point,";
            strSql += " SUM(a.u_point) AS u_point, SUM(a.changemoney) AS changemoney,";
            // receive_money adds change to cash and card; receive_total adds discounts and used
            // points instead. Example: cash 10,000, card 5,000, no change, discount or points
            // makes both 15,000.
            strSql += " SUM(a.amount1) + SUM(a.amount2) + SUM(a.changemoney) as receive_money, ";
            strSql += " SUM(a.amount1) + SUM(a.amount2) + SUM(a.dc) + SUM(a.u_point) as receive_total ";
            strSql += " FROM (";
            strSql += " SELECT a.*, ";
            // A sale with no payment rows gets dealtype 10 through ISNULL. That matches neither 0
            // nor 1, so both payment amounts become 0.
            strSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 0 , b.amount, 0) AS amount1, ";
            strSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 1 , b.amount, 0) AS amount2, ";
            strSql += " IIF(ISNULL(b.dc), 0, b.dc) AS dc,";
            strSql += " IIF(ISNULL(b.`savepoint`), 0, b.`savepoint`) as s_point,";
            strSql += " IIF(ISNULL(b.usepoint), 0, b.usepoint) as u_point,";
            strSql += " IIF(ISNULL(b.changemoney), 0, b.changemoney) as changemoney";
            strSql += " FROM (";
            strSql += " SELECT a.dealdate, a.dealnum, a.midx, a.ccode, a.ocode, SUM(tot_amt) AS tot_amt, sum(real_amt) as real_amt, ";
            strSql += " SUM(sup_amt1) AS sup_notax, SUM(sup_amt2) AS sup_tax, SUM(vat) AS vat, sum(dc) as sale_dc ";
            strSql += " FROM (";
            strSql += " SELECT m.dealdate, m.dealnum, m.midx, m.ccode, m.ocode, d.tot_amt, (d.tot_amt + d.dc) as real_amt, ";
            strSql += " IIF(d.vat = 0, d.sup_amt, 0) AS sup_amt1, ";
            strSql += " IIF(d.vat = 0, 0, d.sup_amt) AS sup_amt2, ";
            strSql += " d.vat, d.dc ";
            strSql += " FROM sale_m AS m ";
            strSql += " INNER JOIN sale_d d ON m.midx = d.midx ";
            strSql += " WHERE m.midx = " + _mkey;
            strSql += " ) AS a ";
            strSql += " GROUP BY a.dealdate, a.dealnum, a.midx, a.ccode, a.ocode) as a ";
            strSql += " LEFT JOIN receive AS b ON a.midx = b.dealidx) AS a ";
            strSql += " GROUP BY a.dealdate, a.dealnum, a.tot_amt, a.midx, a.ccode, a.ocode, a.sup_notax, a.sup_tax, a.vat, a.sale_dc, a.real_amt) AS a";
            // Inner joins to customers and offices: if the sale's customer or office code has no
            // matching row, the summary has no row at all.
            strSql += " INNER JOIN customers AS c ON a.ccode = c.code)";
            strSql += " INNER JOIN offices AS o ON a.ocode = o.code";

            return GVar.Db.GetDataTable(strSql, true, false);
        }

        //매출의 van 결제 정보를 가져온다.
        private static System.Data.DataTable GetVanData(int _mkey)
        {
            string strSql = "";
            // VAN approvals of one sale: request data from vanindata, merchant data from
            // vanoutdata, and approvaltype from the receive row whose remarks hold the approval
            // number. Rows with an empty approval number are excluded. GROUP BY on every selected
            // column collapses duplicate join results into one row per distinct approval.
            strSql += "select a.code, a.sno, a.price, a.vat, a.allot, a.agreeno, b.memno, b.memcom, r.approvaltype  from vanindata as a ";
            strSql += " inner join vanoutdata as b ";
            strSql += " on (a.agreeno = b.agreeno and b.dealidx = " + _mkey + ")";
            strSql += " inner join receive as r ";
            strSql += " on (a.agreeno = r.remarks and r.dealidx = " + _mkey + ")";
            strSql += " where ";
            strSql += " a.dealidx = " + _mkey;
            strSql += " and a.agreeno <> '' ";
            strSql += " group by a.code, a.sno, a.price, a.vat, a.allot, a.agreeno, b.memno, b.memcom, r.approvaltype ";
            // Ordered by vanindata.code so approval blocks print in a stable order.
            strSql += " order by a.code asc ";

            return GVar.Db.GetDataTable(strSql, true, false);
        }

        //잔액가져오기
        private static void GetBaln(DataRow _nRow, bool _bMisuYn, out double _dCurBaln, out double _dPreBaln)
        {
            // Computes the customer's balance after and before this deal. It reads code, dealdate,
            // biztype, tot_amt and receive_total from the summary row and asks
            // CustomersTable.GetCurnBalance for the balance on the deal date. The previous balance
            // is then derived from that, in one of two ways depending on _bMisuYn.
            int iTcode = 0;
            DateTime dtRegdate;
            BizMode biz = BizMode.SALE;
            double dBaln = 0;           //현재잔액
            double dPreBaln = 0;        //거래전잔액
            double dToatlAmt = 0;       //총결제액 (총금액에서 할인등으로 제외된 결제액)
            double dReceiveTotal = 0;   //입금액합계 (차감분)

            // int.Parse throws if the summary row has no customer code.
            iTcode = int.Parse(_nRow["code"].ToString());
            // Direct cast: dealdate must come back as a DateTime, otherwise InvalidCastException.
            dtRegdate = (DateTime)_nRow["dealdate"];
            // A biztype equal to BizMode.BOTH selects BOTH. Every other value, including unknown
            // ones, keeps the SALE default.
            if (int.Parse(_nRow["biztype"].ToString()) == (int)BizMode.SALE)
            {
                biz = BizMode.SALE;
            }
            else if (int.Parse(_nRow["biztype"].ToString()) == (int)BizMode.BOTH)
            {
                biz = BizMode.BOTH;
            }

            // tot_amt is the sale total. receive_total is cash + card + discount + used points
            // from the summary query.
            dToatlAmt = double.Parse(_nRow["tot_amt"].ToString());
            dReceiveTotal = double.Parse(_nRow["receive_total"].ToString());

            //기초거래액 + 도소매구분+ 거래일자
            dBaln = J3Main.DbObject.CustomersTable.GetCurnBalance(GVar.Db
                                                             , iTcode
                                                             , biz
                                                             , dtRegdate
                                                             , false
                                                             , 0);

            if (_bMisuYn == true)
            {
                // Payment receipt: the previous balance is the current one plus the amount
                // received. Example: current 50,000 and received 20,000 give 70,000.
                dPreBaln = dBaln + dReceiveTotal;
            }
            else
            {
                // Sales receipt: the sale raised the balance and its payments lowered it, so both
                // are undone. Example: current 100,000, total 30,000 and received 20,000 give
                // 90,000.
                dPreBaln = dBaln - dToatlAmt + dReceiveTotal;

            }

            _dCurBaln = dBaln;
            _dPreBaln = dPreBaln;
        }

        //외상 매출금 입금영수증 인쇄(DrivePrint)
        private static void PrintRcptMisu(int iKey, Window win)
        {
            // Prints a receipt for a receivable payment (receive.nidx iKey) with the same layout
            // engine as the sales receipt. The differences: the item table holds one synthetic
            // line, the price column is blank, there is no two-line mode or tax-free star,
            // approval details come from ModVan's in-memory rows instead of the database, and a
            // rule precedes a non-empty memo.
            if (m_iCopy == 0)
            {
                return;
            }

            System.Data.DataTable dt2 = null;   //입금 상세데이터 테이블
            System.Data.DataTable dt3 = null;   //입금 합계데이터 테이블
            System.Data.DataTable dtJ = null;   //영수증 인쇄 출력포맷 정의 테이블

            string sValue = string.Empty;       //Out String
            string sValue2 = string.Empty;       //Out String
            string sTitle = string.Empty;
            string sNumber = string.Empty;      //Number String

            int iLeftLen = 0;
            int iCopyCnt = 0;

            double dBaln = 0;           //현재잔액
            double dPreBaln = 0;        //거래전잔액
            string sPname = string.Empty;

            // One synthetic item line built from the receive row.
            dt2 = GetMisuExData(iKey).Copy();
            if (dt2 == null)
            {
                System.Windows.MessageBox.Show("매수금입금자료를 가져오는데 실패하였습니다.", "확인"); return;
            }


            // Summary row shaped like the sales summary, so the same layout columns resolve.
            dt3 = GetMisuSumData(iKey).Copy();
            if (dt3 == null)
            {
                System.Windows.MessageBox.Show("미수입금자료를 가져오는데 실패하였습니다.", "확인"); return;
            }

            dtJ = GetReceiptType().Copy();
            if (dtJ == null)
            {
                System.Windows.MessageBox.Show("영수증 종류를 가져오지 못하였습니다.", "확인"); return;
            }
            if (dtJ.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("선택한 영수증 종류에는 인쇄할 항목이 없습니다.", "확인"); return;
            }

            //Title 정보
            sTitle = GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_영수증제목", "");

            // Rows[0] assumes the receive row produced a summary; an empty result throws
            // IndexOutOfRangeException.
            DataRow dr3 = dt3.Rows[0];
            if (sTitle == "")
            {
                sTitle = dr3["o_comp_name"].ToString();
            }
            if (m_bPrintDriveTypeYn == true)
            {
                InitDrivePrint(win);
            }
            else
            {
                //Com Port 체크
                if (ModSerialPrint.OpenPortSerial() == false)
                {
                    return;
                }
            }

            //현재잔액 / 거래전잔액 계산
            GetBaln(dr3, true, out dBaln, out dPreBaln);

            // Balances were computed in payment mode, so the previous balance is the current one
            // plus the amount received.
            for (iCopyCnt = 0; iCopyCnt < m_iCopy; iCopyCnt++)
            {
                #region 타이틀 및 기본 세팅

                if (m_bPrintDriveTypeYn == true)
                {
                    //정의
                    m_ih_base = 4;
                    m_ih = 0;

                    m_wnd.pageCanvas.Children.Clear();
                    m_wnd.Document.CurrentPageIndex = iCopyCnt;
                    Page fPage = m_wnd.Document.CurrentPage;

                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sTitle, m_CMainColor, 21, TextAlignment.Center, false, false, false, true));
                    m_ih = m_ih + 1;
                    m_ih = m_ih + 1;

                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                }
                else
                {
                    ModSerialPrint.PrintInit();
                    ModSerialPrint.PrintDrawText(" ", false, false, true);
                    ModSerialPrint.PrintDrawText(sTitle, true, true, true);
                    ModSerialPrint.PrintDrawText(" ", true, true, true);
                }
                #endregion

                // Same dispatch as the sales receipt: rcode 0 rules, rep_type 0/5 label lines,
                // rep_type 1 to 4 sections.
                for (int j = 0; j < dtJ.Rows.Count; j++)
                {
                    DataRow dr1 = dtJ.Rows[j];

                    //가로줄
                    if (Int32.Parse(dr1["rcode"].ToString()) == 0)
                    {
                        PrintSplitLisnes();
                    }
                    else if (Int32.Parse(dr1["rep_type"].ToString()) == 0 || Int32.Parse(dr1["rep_type"].ToString()) == 5)
                    {
                        // data_type 0 prints text, anything else a right-aligned number; this
                        // receipt adds no " (OFF)" suffix.
                        if (Int32.Parse(dr1["data_type"].ToString()) == 0)
                        {
                            sValue = dr1["rep_alias"].ToString() + " " + dr3[dr1["rep_col"].ToString()].ToString();
                        }
                        else
                        {
                            sValue = dr1["rep_alias"].ToString();
                            sValue2 = string.Format("{0:#,##0}", double.Parse(dr3[dr1["rep_col"].ToString()].ToString()));

                            int length = StringUtil.GetKoreanLength(sValue);
                            length = 42 - length;

                            sValue += String.Format("{0}", sValue2.PadLeft(length));
                        }

                        #region 타입별 출력처리
                        if (m_bPrintDriveTypeYn == true)
                        {
                            if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                            {
                                if (StringUtil.GetKoreanLength(sValue) <= 42)
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                                    m_ih = m_ih + 1;
                                }
                                else
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                                    m_ih = m_ih + 1;
                                    m_ih = m_ih + 1;
                                }
                            }
                            else
                            {
                                if (StringUtil.GetKoreanLength(sValue) <= 42)
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, true, false, false, true));
                                    m_ih = m_ih + 1;
                                }
                                else
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sValue, m_CMainColor, 11, TextAlignment.Left, true, false, false, true));
                                    m_ih = m_ih + 1;
                                    m_ih = m_ih + 1;
                                }
                            }
                        }
                        else
                        {
                            if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                            {
                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                            }
                            else
                            {
                                ModSerialPrint.PrintDrawText(sValue, false, true, true);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region 출력 포맷 정의
                        switch (Int32.Parse(dr1["rep_type"].ToString()))
                        {
                            case 1:
                                #region 상품정보 출력포맷정보
                                //타이틀
                                sValue = KorPad("상품명/규격", Int32.Parse(dr1["prod_length"].ToString()));
                                sValue += KorPad("수량", Int32.Parse(dr1["qty_length"].ToString()), true);
                                // The price header is four spaces right-aligned, because payment
                                // lines leave that column empty.
                                sValue += KorPad("    ", Int32.Parse(dr1["price_lenght"].ToString()), true);
                                sValue += KorPad("금액", Int32.Parse(dr1["total_lenght"].ToString()), true);
                                if (m_bPrintDriveTypeYn == true)
                                {
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                  , m_y + m_ih_base * m_ih
                                                                  , m_w, m_h
                                                                  , sValue
                                                                  , m_CMainColor
                                                                  , 11
                                                                  , TextAlignment.Left
                                                                  , false, false, false, true));
                                    m_ih = m_ih + 1;

                                    // The same 42-dash rule that PrintSplitLisnes draws, written
                                    // out here.
                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                  , m_y + m_ih_base * m_ih
                                                                  , m_w, m_h
                                                                  , "-".PadLeft(42, '-')
                                                                  , m_CMainColor
                                                                  , 11
                                                                  , TextAlignment.Left
                                                                  , false, false, false, true));
                                    m_ih = m_ih + 1;
                                }
                                else
                                {
                                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                    ModSerialPrint.PrintDrawText("-".PadLeft(42, '-'), false, false, true);
                                }

                                //품목 출력
                                for (int k = 0; k < dt2.Rows.Count; k++)
                                {

                                    DataRow dr2 = dt2.Rows[k];

                                    sPname = "";
                                    // No tax-free star here; GetMisuExData fixes tax_type at 1.
                                    sPname += dr2["pname"].ToString();
                                    if (dr2["pnorm"].ToString() != "")
                                    {
                                        sPname = sPname + "(" + dr2["pnorm"].ToString() + ")";
                                    }

                                    // Values are parsed from text, so any numeric column type
                                    // works; an empty value throws FormatException.
                                    double qty = double.Parse(dr2["qty"].ToString());
                                    // real_amt is amount + dc + savepoint of the receive row.
                                    // Example: amount 20,000, dc 0 and savepoint 0 give 20,000.
                                    double dRealAmt = double.Parse(dr2["real_amt"].ToString());

                                    //수량 출력
                                    sValue = KorPad(sPname, Int32.Parse(dr1["prod_length"].ToString()));
                                    sValue += string.Format("{0:#,##0}", qty).PadLeft(Int32.Parse(dr1["qty_length"].ToString()), ' ');
                                    // Spaces fill the price column, keeping the amount in the
                                    // total column.
                                    sValue += "".PadLeft(Int32.Parse(dr1["price_lenght"].ToString()), ' ');

                                    //금액 출력
                                    sValue += string.Format("{0:#,##0}", dRealAmt).PadLeft(Int32.Parse(dr1["total_lenght"].ToString()), ' ');

                                    #region 타입별 출력 처리
                                    if (m_bPrintDriveTypeYn == true)
                                    {
                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                      , m_y + m_ih_base * m_ih
                                                                      , m_w, m_h
                                                                      , sValue
                                                                      , m_CMainColor
                                                                      , 11
                                                                      , TextAlignment.Left
                                                                      , false, false, false, true));
                                        m_ih = m_ih + 1;
                                    }
                                    else
                                    {
                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                    }
                                    #endregion

                                    //할인 출력
                                    if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_할인표시", false.ToString()) == true.ToString())
                                    {
                                        // Discount line as on the sales receipt, with POS_할인표시
                                        // reread for every line.
                                        if (Double.Parse(dr2["dc"].ToString()) != 0)
                                        {
                                            sValue = "";
                                            sValue = KorPad("할인금액", Int32.Parse(dr1["prod_length"].ToString()));
                                            sValue += "".PadLeft(Int32.Parse(dr1["qty_length"].ToString()), ' ');
                                            sValue += "".PadLeft(Int32.Parse(dr1["price_lenght"].ToString()), ' ');
                                            sValue += string.Format("{0:#,##0}", Double.Parse(dr2["dc"].ToString())).PadLeft(Int32.Parse(dr1["total_lenght"].ToString()), ' ');
                                            if (m_bPrintDriveTypeYn == true)
                                            {
                                                m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                              , m_y + m_ih_base * m_ih
                                                                              , m_w, m_h
                                                                              , sValue
                                                                              , m_CMainColor
                                                                              , 11
                                                                              , TextAlignment.Left
                                                                              , false, false, false, true));
                                                m_ih = m_ih + 1;
                                            }
                                            else
                                            {
                                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                            }
                                        }
                                    }
                                }
                                #endregion
                                break;
                            case 2:
                                #region 회사정보등 출력포맷정의
                                switch (Int32.Parse(dr1["rcode"].ToString()))
                                {
                                    case 6:
                                        //판매원이름
                                        sValue = dr1["rep_alias"].ToString() + " " + GVar.LoginUser.UserName;
                                        break;
                                    case 10:
                                        //POS번호
                                        sValue = GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_기기명칭", "");
                                        if (sValue != "")
                                        {
                                            sValue = KorPad(dr1["rep_alias"].ToString() + " "
                                                                                    + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + "(" + sValue + ")", 42);
                                        }
                                        else
                                        {
                                            sValue = dr1["rep_alias"].ToString() + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        break;
                                    case 14:
                                        //거래전잔액
                                        sValue = dr1["rep_alias"].ToString();
                                        sNumber = string.Format("{0:#,##0}", dPreBaln);

                                        iLeftLen = StringUtil.GetKoreanLength(sValue);
                                        iLeftLen = 42 - iLeftLen;
                                        sValue += sNumber.PadLeft(iLeftLen, ' ');
                                        break;
                                    case 24:
                                        //현재잔액
                                        sValue = dr1["rep_alias"].ToString();
                                        sNumber = string.Format("{0:#,##0}", dBaln);

                                        iLeftLen = StringUtil.GetKoreanLength(sValue);
                                        iLeftLen = 42 - iLeftLen;
                                        sValue += sNumber.PadLeft(iLeftLen, ' ');
                                        break;
                                }
                                #region 타입별 출력처리
                                if (m_bPrintDriveTypeYn == true)
                                {
                                    if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                                    {
                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                      , m_y + m_ih_base * m_ih
                                                                      , m_w, m_h
                                                                      , sValue
                                                                      , m_CMainColor
                                                                      , 11
                                                                      , TextAlignment.Left
                                                                      , false, false, false, true));
                                        m_ih = m_ih + 1;
                                    }
                                    else
                                    {
                                        m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                      , m_y + m_ih_base * m_ih
                                                                      , m_w, m_h
                                                                      , sValue
                                                                      , m_CMainColor
                                                                      , 11
                                                                      , TextAlignment.Left
                                                                      , true, false, false, true));
                                        m_ih = m_ih + 1;
                                    }
                                }
                                else
                                {
                                    if (Int32.Parse(dr1["bigfontyn"].ToString()) == 0)
                                    {
                                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                    }
                                    else
                                    {
                                        ModSerialPrint.PrintDrawText(sValue, false, true, true);
                                    }
                                }
                                #endregion
                                #endregion
                                break;
                            case 3:
                                #region 카드/현금영수증 출력포맷정의
                                switch (Int32.Parse(dr1["rcode"].ToString()))
                                {
                                    case 28:
                                        //카드정보
                                        if (m_iReceipType > 0 && m_bRePrintYN == false) //일반영수증이 아닐경우
                                        {
                                            // Nothing is printed when no VAN request row is held
                                            // or its sno is empty.
                                            if (ModVan.m_dbRowVanIn != null)
                                            {

                                                if (ModVan.m_dbRowVanIn["sno"].ToString() != "")
                                                {
                                                    // cashtype 0 selects the card block; any other value
                                                    // selects the cash-receipt block.
                                                    if (int.Parse(ModVan.m_dbRowVanIn["cashtype"].ToString()) == 0)
                                                    {
                                                        #region 카드정보출력
                                                        PrintSplitLisnes();

                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , "<카드 정보>"
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText("<카드 정보>", false, false, true);
                                                        }
                                                        PrintSplitLisnes();

                                                        //카드번호
                                                        sValue = "";
                                                        sValue = "카드번호 : " + ModVan.m_dbRowVanIn["sno"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //카드명
                                                        sValue = "";
                                                        // Card company and merchant number come from the
                                                        // response row m_dbRowVanOut; number, amount,
                                                        // instalment and approval number come from the
                                                        // request row.
                                                        sValue = "카 드 명 : " + ModVan.m_dbRowVanOut["memcom"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //가맹점 NO
                                                        sValue = "";
                                                        sValue = "가맹점NO : " + ModVan.m_dbRowVanOut["memno"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //결재금액
                                                        sValue = "";
                                                        sValue = "결제금액 : " + string.Format("{0:#,##0}", double.Parse(ModVan.m_dbRowVanIn["price"].ToString()));
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //할부정보
                                                        sValue = "";
                                                        // Instalment as on the sales receipt: "00" or empty
                                                        // means lump sum, otherwise leading zeros are
                                                        // dropped.
                                                        if (ModVan.m_dbRowVanIn["allot"].ToString() == "00" || ModVan.m_dbRowVanIn["allot"].ToString() == "")
                                                        {
                                                            sValue = "일시불";
                                                        }
                                                        else
                                                        {
                                                            sValue = int.Parse(ModVan.m_dbRowVanIn["allot"].ToString()).ToString() + "개월";
                                                        }

                                                        sValue = "할부개월 : " + sValue;
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //승인번호
                                                        sValue = "";
                                                        sValue = "승인번호 : " + ModVan.m_dbRowVanIn["agreeno"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        // Same slip-label rule as the sales receipt, using
                                                        // the same shared counters.
                                                        if (GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_카드영수증구분", false.ToString()) == true.ToString())
                                                        {
                                                            #region 카드전표용(고객용, 가맹점용, 카드사용)
                                                            //카드전표용(고객용, 가맹점용, 카드사용)
                                                            sValue = "";
                                                            if (m_iCopies_CardType01 > 0)
                                                            {
                                                                sValue = "<고객용>";  //고객용
                                                            }
                                                            else if (m_iCopies_CardType02 > 0)
                                                            {
                                                                sValue = "<가맹점용>"; //가맹점용
                                                            }
                                                            else if (m_iCopies_CardType03 > 0)
                                                            {
                                                                sValue = "<카드사용>";   //카드사용
                                                            }

                                                            if (sValue != "")
                                                            {
                                                                if (m_bPrintDriveTypeYn == true)
                                                                {
                                                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                         , m_y + m_ih_base * m_ih
                                                                         , m_w, m_h
                                                                         , sValue
                                                                         , m_CMainColor
                                                                         , 11
                                                                         , TextAlignment.Center
                                                                         , false, false, false, true));
                                                                    m_ih = m_ih + 1;
                                                                }
                                                                else
                                                                {
                                                                    sValue = sValue.PadRight(15, ' ');
                                                                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                                }
                                                            }
                                                            #endregion
                                                        }
                                                        #endregion
                                                    }
                                                    else
                                                    {
                                                        #region 현금영수증정보출력
                                                        PrintSplitLisnes();

                                                        // Heading chosen by cashtype 1, 2 or 3.
                                                        if (int.Parse(ModVan.m_dbRowVanIn["cashtype"].ToString()) == 1)
                                                        {
                                                            sValue = "<현금 영수증(소득공제)>";
                                                        }
                                                        else if (int.Parse(ModVan.m_dbRowVanIn["cashtype"].ToString()) == 2)
                                                        {
                                                            sValue = "<현금 영수증(지출증빙)>";
                                                        }
                                                        else if (int.Parse(ModVan.m_dbRowVanIn["cashtype"].ToString()) == 3)
                                                        {
                                                            sValue = "<현금 영수증(자진발급)>";
                                                        }

                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        PrintSplitLisnes();

                                                        //현금영수증번호
                                                        sValue = "";
                                                        sValue = "번    호 : " + ModVan.m_dbRowVanIn["sno"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //승인번호
                                                        sValue = "";
                                                        sValue = "승인번호 : " + ModVan.m_dbRowVanIn["agreeno"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //결제금액
                                                        sValue = "";
                                                        sValue = "승인금액 : " + string.Format("{0:#,##0}", double.Parse(ModVan.m_dbRowVanIn["price"].ToString()));
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                            m_ih = m_ih + 1;
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }

                                                        //알림
                                                        sValue = "";
                                                        sValue = "알    림 : " + ModVan.m_dbRowVanOut["memcom"].ToString();
                                                        if (m_bPrintDriveTypeYn == true)
                                                        {
                                                            if (StringUtil.GetKoreanLength(sValue) <= 42)
                                                            {
                                                                m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                                m_ih = m_ih + 1;
                                                            }
                                                            else
                                                            {
                                                                m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                     , m_y + m_ih_base * m_ih
                                                                     , m_w, m_h * 2
                                                                     , sValue
                                                                     , m_CMainColor
                                                                     , 11
                                                                     , TextAlignment.Left
                                                                     , false, false, false, true));
                                                                m_ih = m_ih + 1;
                                                                m_ih = m_ih + 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                                        }
                                                        #endregion
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case 29:
                                        //서명정보
                                        sValue = "";
                                        // Same signature threshold as the sales receipt, applied
                                        // to the payment summary's card_amount.
                                        if (double.Parse(dt3.Rows[0]["card_amount"].ToString()) > 50000)
                                        {
                                            sValue = "서    명: 전자서명함";
                                        }
                                        else
                                        {
                                            sValue = "서    명: 무서명";
                                        }
                                        if (m_bPrintDriveTypeYn == true)
                                        {
                                            m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                 , m_y + m_ih_base * m_ih
                                                                 , m_w, m_h
                                                                 , sValue
                                                                 , m_CMainColor
                                                                 , 11
                                                                 , TextAlignment.Left
                                                                 , false, false, false, true));
                                            m_ih = m_ih + 1;
                                        }
                                        else
                                        {
                                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                        }
                                        break;
                                    case 30:
                                        //바코드 출력
                                        if (m_bPrintDriveTypeYn == false)
                                        {
                                            // Barcode data from the summary's dealnum; serial path
                                            // only.
                                            sValue = dt3.Rows[0]["dealnum"].ToString();
                                            ModSerialPrint.PrintBarCode(sValue, -1, 2, 60, 2);
                                        }

                                        break;
                                }
                                #endregion
                                break;
                            case 4:
                                #region 영수증 하단 (Taking memo)
                                sValue = dr1["memo"].ToString().Trim();
                                if (sValue != "")
                                {
                                    // Unlike the sales receipt, a rule separates the memo from
                                    // what comes before it.
                                    PrintSplitLisnes();

                                    sValue = sValue.Replace("\r\n", "|");
                                    string[] arData = sValue.Split(new char[] { '|' });
                                    if (arData.Length > 0)
                                    {
                                        for (int k = 0; k < arData.Length; k++)
                                        {
                                            sValue = arData[k];
                                            if (m_bPrintDriveTypeYn == true)
                                            {
                                                if (StringUtil.GetKoreanLength(sValue) <= 42)
                                                {
                                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                              , m_y + m_ih_base * m_ih
                                                                              , m_w, m_h
                                                                              , sValue
                                                                              , m_CMainColor
                                                                              , 11
                                                                              , TextAlignment.Left
                                                                              , false, false, false, true));
                                                    m_ih = m_ih + 1;
                                                }
                                                else
                                                {
                                                    m_wnd.Document.AddBorder(m_wnd.Border(m_x
                                                                              , m_y + m_ih_base * m_ih
                                                                              , m_w, m_h * 2
                                                                              , sValue
                                                                              , m_CMainColor
                                                                              , 11
                                                                              , TextAlignment.Left
                                                                              , false, false, false, true));
                                                    m_ih = m_ih + 1;
                                                    m_ih = m_ih + 1;
                                                }
                                            }
                                            else
                                            {
                                                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                                            }

                                        }
                                    }

                                }
                                #endregion
                                break;
                        }
                        #endregion
                    }
                }

                if (m_bPrintDriveTypeYn == false)
                {
                    for (int i = 0; i < 3; i++)
                        ModSerialPrint.PrintDrawText(" ", false, false, true);
                    ModSerialPrint.PrintEnd();
                }

                //카드전표 사용매수 체크
                if (m_iCopies_CardType01 > 0)
                {
                    // Counter decrement in the same order as the sales receipt.
                    m_iCopies_CardType01--;
                }
                else if (m_iCopies_CardType02 > 0)
                {
                    m_iCopies_CardType02--;
                }
                else if (m_iCopies_CardType03 > 0)
                {
                    m_iCopies_CardType03--;
                }
            }

            // Same closing as the sales receipt: render and show the window, or close the port.
            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.DrawPage();
                m_wnd.ShowDialog();
            }
            else
            {
                ModSerialPrint.ClosePortSerial();
            }
        }

        //미수금입금영수증 - 상세 자료 가져옴
        private static System.Data.DataTable GetMisuExData(int _mkey)
        {
            // Builds the single item line of a receivable payment: fixed name, empty spec,
            // quantity 1, tax_type 1. dc is negated for display, tot_amt is the amount, and
            // real_amt = amount + stored dc + savepoint. Keyed by receive.nidx.
            string strSql = " select "; 
            strSql += " '미수금입금' as pname, '' as pnorm, 1 as qty, m.dc * -1 as dc, ";
            strSql += " m.amount as tot_amt, (m.amount + m.dc + m.`savepoint`) as real_amt, 1 as tax_type from receive as m ";
            strSql += " where ";
            strSql += " m.nidx = " + _mkey;

            return GVar.Db.GetDataTable(strSql, true, false);
        }

        //미수금입금영수증 - 합계 자료 가져옴
        private static System.Data.DataTable GetMisuSumData(int _mkey)
        {
            // Same column set and nesting as GetSaleSumData, so a layout's rep_col names resolve
            // on both receipts.
            string strSql = " SELECT ";
            strSql += " o.comp_name AS o_comp_name, o.ceo_name, o.comp_sn, ";
            strSql += " o.zipcode AS o_zipcode, o.addr_m AS o_addr_m, o.addr_d AS o_addr_d, ";
            strSql += " o.telno1 AS o_telno, c.comp_name AS c_comp_name, c.zipcode AS c_zipcode, ";
            strSql += " c.addr_m AS c_addr_m, c.addr_d AS c_addr_d, c.telno AS c_telno, ";
            strSql += " IIF(o.zipcode = '', '', '(' & o.zipcode & ')') & ' ' & o.addr_m & ' ' & o.addr_d AS o_addr, ";
            strSql += " IIF(c.zipcode = '', '', '(' & c.zipcode & ')') & ' ' & c.addr_m & ' ' & c.addr_d AS c_addr, ";
            strSql += " a.*,";
            strSql += " c.cur_pt, (c.cur_pt - a.s_point + a.u_point) as bf_point, c.code, c.biztype";
            strSql += " FROM ((";
            strSql += " SELECT a.dealdate, a.dealnum, a.tot_amt, a.real_amt, a.midx, a.ccode, a.ocode, a.sup_notax, a.sup_tax, a.vat, ";
            strSql += " SUM(a.amount1) AS cash_amount, SUM(a.amount2) AS card_amount, SUM(a.dc) as dc, (a.sale_dc * -1) AS sale_dc, SUM(a.s_point) as s_point,";
            strSql += " SUM(a.u_point) AS u_point, SUM(a.changemoney) AS changemoney,";
            strSql += " SUM(a.amount1) + SUM(a.amount2) + SUM(a.changemoney) as receive_money, ";
            strSql += " SUM(a.amount1) + SUM(a.amount2) + SUM(a.dc) + SUM(a.u_point) as receive_total ";
            strSql += " FROM (";
            strSql += " SELECT a.*, ";
            strSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 0 , b.amount, 0) AS amount1, ";
            strSql += " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 1 , b.amount, 0) AS amount2, ";
            strSql += " IIF(ISNULL(b.dc), 0, b.dc) AS dc,";
            strSql += " IIF(ISNULL(b.`savepoint`), 0, b.`savepoint`) as s_point,";
            strSql += " IIF(ISNULL(b.usepoint), 0, b.usepoint) as u_point,";
            strSql += " IIF(ISNULL(b.changemoney), 0, b.changemoney) as changemoney";
            strSql += " FROM (";
            strSql += " SELECT a.dealdate, a.dealnum, a.midx, a.ccode, a.ocode, SUM(tot_amt) AS tot_amt, sum(real_amt) as real_amt, ";
            strSql += " SUM(sup_amt1) AS sup_notax, SUM(sup_amt2) AS sup_tax, SUM(vat) AS vat, sum(dc) as sale_dc ";
            strSql += " FROM (";
            strSql += " select ";
            // The receive row stands in for a sale: nidx as midx, an empty dealnum, and zero
            // supply and vat amounts.
            strSql += " m.dealdate, '' as dealnum, m.nidx as midx, m.ccode, m.ocode, m.amount as tot_amt, ";
            strSql += " (m.amount + m.dc + m.`savepoint`) as real_amt, 0 as sup_amt1, ";
            strSql += " 0 as sup_amt2, ";
            strSql += " 0 as vat, ";
            strSql += " m.dc as dc from receive as m "; 
            strSql += " WHERE m.nidx = " + _mkey;
            strSql += " ) AS a ";
            strSql += " GROUP BY a.dealdate, a.dealnum, a.midx, a.ccode, a.ocode) as a ";
            // Joins the receive row back to itself through nidx, so cash_amount or card_amount
            // comes from its own dealtype.
            strSql += " LEFT JOIN receive AS b ON a.midx = b.nidx) AS a ";
            strSql += " GROUP BY a.dealdate, a.dealnum, a.tot_amt, a.midx, a.ccode, a.ocode, a.sup_notax, a.sup_tax, a.vat, a.sale_dc, a.real_amt) AS a";
            strSql += " INNER JOIN customers AS c ON a.ccode = c.code)";
            strSql += " INNER JOIN offices AS o ON a.ocode = o.code";

            return GVar.Db.GetDataTable(strSql, true, false);
        }

        #region 프린트 타입
        //프린트 타입
        private static System.Data.DataTable GetReceiptType()
        {
            // Layout rows for the id in m_iReceipt, so PrintRcpt must have set it first. The left
            // join on receipt_base keeps layout rows whose rcode has no base entry; their base
            // columns come back null. Ordered by receipt_d.seq, which is the printed order.
            string strSql = " select d.rcode, b.rep_name, b.rep_alias, b.rep_col, b.rep_type, b.data_type, ";
            strSql += " d.prod_length, d.qty_length, d.price_lenght, d.total_lenght, d.bigfontyn, d.`memo` from receipt_m as m  ";
            strSql += " inner join receipt_d as d on m.nidx = d.nidx ";
            strSql += " left join receipt_base as b on d.rcode = b.code ";
            strSql += " where ";
            strSql += " m.nidx = " + m_iReceipt;
            strSql += " order by d.seq ";

            return GVar.Db.GetDataTable(strSql, true, false);
        }
        #endregion

        //현금영수증 인쇄(DrivePrint)
        private static void PrintRcptCash(int iKey, Window win)
        {
            // Prints a cash-receipt slip for receive.nidx iKey. Office details come from that
            // receive row's office and the approval number from its remarks. The customer number
            // and the notice come from ModVan's in-memory VAN rows, so a VAN transaction must
            // already be loaded. Its content is fixed rather than driven by a layout.
            System.Data.DataTable dt3 = null;   //매출 합계데이터 테이블

            string sCashTitle = "현금영수증";
            string sNumber = string.Empty;    //Number String
            string sValue = string.Empty;

            int iCopyCnt = 0;

            //Van data 가져옴
            dt3 = GetCashData(iKey).Copy();
            if (dt3 == null)
            {
                System.Windows.MessageBox.Show("현금영수증 정보를 가져오는데 실패하였습니다.", "확인"); return;
            }

            //Title 정보
            sCashTitle = "현금영수증";
            // Rows[0] assumes the receive row and its office exist.
            DataRow dr3 = dt3.Rows[0];
            //지불수단설정에서 입력한 명칭을 타이틀명칭으로 한다.
            if (dr3["submemo"].ToString() != "")
            {
                // A non-empty submemo is appended to the title in parentheses.
                sCashTitle += "(" + dr3["submemo"].ToString() + ")";
            }

            if (m_bPrintDriveTypeYn == true)
            {
                InitDrivePrint(win);
            }
            else
            {
                //Com Port 체크
                if (ModSerialPrint.OpenPortSerial() == false)
                {
                    return;
                }
            }

            // One page or printout per copy, all with the same text.
            for (iCopyCnt = 0; iCopyCnt < m_iCopy; iCopyCnt++)
            {
                #region 타이틀 세팅

                if (m_bPrintDriveTypeYn == true)
                {
                    //정의
                    m_ih_base = 4;
                    m_ih = 0;

                    m_wnd.pageCanvas.Children.Clear();
                    m_wnd.Document.CurrentPageIndex = iCopyCnt;
                    Page fPage = m_wnd.Document.CurrentPage;

                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sCashTitle, m_CMainColor, 21, TextAlignment.Center, false, false, false, true));
                    m_ih = m_ih + 1;
                    m_ih = m_ih + 1;

                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //상호
                    sValue = "*상    호 : " + dt3.Rows[0]["comp_name"].ToString();
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //주소
                    sValue = "*주    소 : " + dt3.Rows[0]["addr"].ToString();
                    // The address is the only office line that switches to a double-height box
                    // when it measures over 42 columns.
                    if (StringUtil.GetKoreanLength(sValue) <= 42)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                        m_ih = m_ih + 1;
                    }

                    //사업자번호
                    sValue = "*등록번호 : " + dt3.Rows[0]["comp_sn"].ToString();
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //대표자명
                    sValue = "*대 표 자 : " + dt3.Rows[0]["ceo_name"].ToString();
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //전화번호
                    sValue = "*전화번호 : " + dt3.Rows[0]["telno"].ToString();
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    // Rule between the office block and the approval block.
                    PrintSplitLisnes();

                    //결제금액
                    sNumber = string.Format("{0:#,##0}", double.Parse(dt3.Rows[0]["amount"].ToString()));

                    //번호
                    sValue = "";
                    // Number from the in-memory VAN request row, not from the database.
                    sValue = "번    호 : " + ModVan.m_dbRowVanIn["sno"].ToString();
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //승인번호
                    sValue = "";
                    // Approval number from the receive row's remarks.
                    sValue = "승인번호 : " + dt3.Rows[0]["remarks"].ToString();
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //승인금액
                    sValue = "";
                    sValue = "승인금액 : " + sNumber;
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //승인일시
                    sValue = "";
                    // The approval time printed is the current time, not a stored value.
                    sValue = "승인일시 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;

                    //알림
                    sValue = "";
                    // Notice from the VAN response row, in a double-height box when long.
                    sValue = "알    림 : " + ModVan.m_dbRowVanOut["memcom"].ToString();
                    if (StringUtil.GetKoreanLength(sValue) <= 42)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                        m_ih = m_ih + 1;
                    }

                    // Closing rule of the page.
                    PrintSplitLisnes();
                }
                else
                {
                    // The serial path prints the same fields without any length checks.
                    ModSerialPrint.PrintInit();
                    ModSerialPrint.PrintDrawText(" ", false, false, true);
                    ModSerialPrint.PrintDrawText(sCashTitle, true, true, true);
                    ModSerialPrint.PrintDrawText(" ", true, true, true);
                    ModSerialPrint.PrintDrawText("*상    호 : " + dt3.Rows[0]["comp_name"].ToString(), false, false, true);
                    ModSerialPrint.PrintDrawText("*주    소 : " + dt3.Rows[0]["addr"].ToString(), false, false, true);
                    ModSerialPrint.PrintDrawText("*등록번호 : " + dt3.Rows[0]["comp_sn"].ToString(), false, false, true);
                    ModSerialPrint.PrintDrawText("*대 표 자 : " + dt3.Rows[0]["ceo_name"].ToString(), false, false, true);
                    ModSerialPrint.PrintDrawText("*전화번호 : " + dt3.Rows[0]["telno"].ToString(), false, false, true);
                    PrintSplitLisnes();

                    //결제금액
                    sNumber = string.Format("{0:#,##0}", double.Parse(dt3.Rows[0]["amount"].ToString()));

                    ModSerialPrint.PrintDrawText("번    호 : " + ModVan.m_dbRowVanIn["sno"].ToString(), false, false, true);
                    ModSerialPrint.PrintDrawText("승인번호 : " + dt3.Rows[0]["remarks"].ToString(), false, false, true);
                    ModSerialPrint.PrintDrawText("승인금액 : " + sNumber, false, false, true);
                    ModSerialPrint.PrintDrawText("승인일시 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false, false, true);
                    ModSerialPrint.PrintDrawText("알    림 : " + ModVan.m_dbRowVanOut["memcom"].ToString(), false, false, true);
                    PrintSplitLisnes();


                    // Three feed lines and PrintEnd close each serial copy.
                    if (m_bPrintDriveTypeYn == false)
                    {
                        for (int i = 0; i < 3; i++)
                            ModSerialPrint.PrintDrawText(" ", false, false, true);
                        ModSerialPrint.PrintEnd();
                    }
                }
                #endregion
            }

            // Same closing as the receipts.
            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.DrawPage();
                m_wnd.ShowDialog();
            }
            else
            {
                ModSerialPrint.ClosePortSerial();
            }
        }

        //현금영수증
        private static DataTable GetCashData(int _mkey)
        {
            // Office details and payment data for one receive row, with the address built like
            // GetSaleSumData's. The inner join returns no row when the office is missing.
            string strSql = " select b.comp_name AS comp_name, b.ceo_name, b.comp_sn, ";
            strSql += " IIF(b.zipcode = '', '', '(' & b.zipcode & ')') & ' ' & b.addr_m & ' ' & b.addr_d AS addr, ";
            strSql += " b.telno1 AS telno, a.amount, a.submemo, a.remarks, a.approvaltype";
            strSql += " from receive as a ";
            strSql += " inner join offices as b on a.ocode = b.code ";
            strSql += " where ";
            strSql += " a.nidx =  " + _mkey;

            return GVar.Db.GetDataTable(strSql, true, false);
        }

        //정산서 인쇄
        private static void PrintRcptAccounts(int iKey, Window win)
        {

            // Prints the shift settlement report for workshift code iKey. It first finds the
            // previous shift of the same regucode and office. The item, payment and cash sections
            // then query with that previous code as pos_close_key, while the denomination count is
            // read from iKey's own row.
            string strSql = "";
            int iBackCode = -1; //이전교대 Key
            // Looks up the closing user and office of this shift.
            strSql = " select a.regucode, a.ocode from workshift as a ";
            strSql += " where ";
            strSql += " a.code = " + iKey;

            DataTable dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            if (dtTemp.Rows.Count > 0)
            {
                System.Data.DataRow dr3 = dtTemp.Rows[0];

                // Highest earlier shift code for the same regucode and ocode; ISNULL turns "no
                // earlier shift" into -1. Example: shifts 10, 14 and 21 for the same user and
                // office, with iKey 21, give 14.
                strSql = " select IIF(ISNULL(max(code)), -1, max(code)) as backcode from workshift as a ";
                strSql += " where   ";
                // (int) casts require these workshift columns to be int; other types throw
                // InvalidCastException.
                strSql += " a.regucode = " + (int)dr3["regucode"];
                strSql += " and a.ocode = " + (int)dr3["ocode"];
                strSql += " and a.code < " + iKey;

                // If iKey has no workshift row the lookup is skipped and iBackCode stays -1.
                iBackCode = int.Parse(GVar.Db.ExecuteScalar(strSql, false).ToString());
            }

            //드라이버 출력
            if (m_bPrintDriveTypeYn == true)
            {
                InitDrivePrint(win);
            }
            else
            {
                //Com Port 체크
                if (ModSerialPrint.OpenPortSerial() == false)
                {
                    return;
                }
            }

            // Each copy re-renders every section: the driver path starts a fresh page, the serial
            // path a new printout.
            for (int iCopyCnt = 0; iCopyCnt < m_iCopy; iCopyCnt++)
            {
                if (m_bPrintDriveTypeYn == true)
                {
                    //정의
                    m_ih_base = 4;
                    m_ih = 0;

                    m_wnd.pageCanvas.Children.Clear();
                    m_wnd.Document.CurrentPageIndex = iCopyCnt;
                    Page fPage = m_wnd.Document.CurrentPage;
                }
                else
                {
                    ModSerialPrint.PrintInit();
                }

                // The header always prints. Each of the four sections below prints unless its
                // setting is exactly "True"; the default "False" keeps them all.
                PrnRcpt_1_Head(iKey, iBackCode);
                if (GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서품목내역", false.ToString()) == false.ToString())
                {
                    PrnRcpt_2_Prod(iBackCode);
                }

                if (GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서결제내역", false.ToString()) == false.ToString())
                {
                    PrnRcpt_3_Recv(iBackCode);
                }

                if (GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서시재정보", false.ToString()) == false.ToString())
                {
                    PrnRcpt_4_SiJe(iBackCode);
                }

                // Denominations use iKey for the counted cash and iBackCode for the expected cash.
                if (GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서화폐정보", false.ToString()) == false.ToString())
                {
                    PrnRcpt_5_Money(iKey, iBackCode);
                }

                // Serial copies end with three feed lines and PrintEnd.
                if (m_bPrintDriveTypeYn == false)
                {
                    for (int i = 0; i < 3; i++)
                        ModSerialPrint.PrintDrawText(" ", false, false, true);
                    ModSerialPrint.PrintEnd();
                }
            }

            // Same closing as the receipts.
            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.DrawPage();
                m_wnd.ShowDialog();
            }
            else
            {
                ModSerialPrint.ClosePortSerial();
            }
        }
        #region 정산서 인쇄용
        //타이틀
        private static void PrnRcpt_1_Head(int _iCode, int _iBackCode)
        {
            // Prints the report title, the period covered, the seller and the print time. The
            // period runs from the previous shift's shifttime to this shift's. With no previous
            // shift, both ends are this shift's time.
            string strSql;

            string sName = string.Empty;
            string sTitle = string.Empty;
            string sValue = string.Empty;

            DateTime dtParam = DateTime.Now;
            DateTime dtParamNow = DateTime.Now;

            sTitle = GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서제목", "");
            if (sTitle == "")
            {
                // Default title when the POS_정산서제목 setting is empty.
                sTitle = "매출정산 내역서";
            }

            if (_iBackCode != -1)
            {
                strSql = " select a.shifttime, b.name as reguname from workshift as a ";
                strSql += " left join employees as b on a.regucode = b.code ";
                strSql += " where ";
                strSql += " a.code = " + _iBackCode;

                DataTable dtBackShift = GVar.Db.GetDataTable(strSql, true, false);
                if (dtBackShift.Rows.Count > 0)
                {
                    System.Data.DataRow dr3 = dtBackShift.Rows[0];
                    // Start of the period from the previous shift. Convert.ToDateTime throws
                    // FormatException when shifttime is empty.
                    dtParam = System.Convert.ToDateTime(dr3["shifttime"].ToString());
                }
            }

            strSql = " select a.shifttime, b.name as reguname from workshift as a ";
            strSql += " left join employees as b on a.regucode = b.code ";
            strSql += " where ";
            strSql += " a.code = " + _iCode;

            DataTable dtShift = GVar.Db.GetDataTable(strSql, true, false);
            if (dtShift.Rows.Count > 0)
            {
                System.Data.DataRow dr3 = dtShift.Rows[0];
                // Seller is the employee linked through regucode, or empty when no employee
                // matches (left join).
                sName = dr3["reguname"].ToString();

                if (_iBackCode == -1)
                {
                    dtParam = System.Convert.ToDateTime(dr3["shifttime"].ToString());
                }
                // End of the period. If this shift's row is missing, both ends stay at
                // DateTime.Now and the seller stays empty.
                dtParamNow = System.Convert.ToDateTime(dr3["shifttime"].ToString());
            }

            // Period text "yyyy-MM-dd HH:mm ~ MM-dd HH:mm"; the end omits the year.
            sValue = dtParam.ToString("yyyy") + "-" + dtParam.ToString("MM") + "-" + dtParam.ToString("dd")
                                  + " " + dtParam.ToString("HH:mm")
                                  + " ~ " + dtParamNow.ToString("MM") + "-" + dtParamNow.ToString("dd") + " " + dtParamNow.ToString("HH:mm");

            if (m_bPrintDriveTypeYn == true)
            {
                // Driver path: double-height title, spacer, then period, seller and print-time
                // lines. The caller has already reset the cursor to 0.
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h * 2, sTitle, m_CMainColor, 21, TextAlignment.Center, false, false, false, true));
                m_ih = m_ih + 1;
                m_ih = m_ih + 1;

                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "", m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;

                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;

                sValue = "판 매 원 : " + sName;
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;

                sValue = "출력일자 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                // The serial path prints the same lines, with the title using the first two flags.
                ModSerialPrint.PrintDrawText(sTitle, true, true, true);
                ModSerialPrint.PrintDrawText(" ", false, false, true);
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
                ModSerialPrint.PrintDrawText("판 매 원 : " + sName, false, false, true);
                ModSerialPrint.PrintDrawText("출력일자 : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false, false, true);
            }
        }

        //품목
        private static void PrnRcpt_2_Prod(int _iCode)
        {
            // Item summary for sales with pos_close_key _iCode, grouped by product category at the
            // level chosen by POS_정산서품목집계: 0 top, 1 middle, 2 the product's own category. Columns
            // are name 22, quantity 7 and amount 13, 42 in all. It then prints taxed and tax-free
            // totals.
            string strSql = "";

            string sValue = string.Empty;
            string sPname = string.Empty;

            int iCodeList = 0;

            double dQty = 0;
            double dPrice = 0;

            double dVatAmt = 0;
            double dNoVatAmt = 0;

            //품목 집계표 System
            iCodeList = System.Convert.ToInt32(GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서품목집계", "0"));

            //라인그리기
            if (m_bPrintDriveTypeYn == true)
            {
                PrintSplitLisnes();

                // Fixed header text spaced by hand to line up with the 22/7/13 columns.
                sValue = "품 목                   수 량        금 액";
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;

                PrintSplitLisnes();
            }
            else
            {
                PrintSplitLisnes();

                ModSerialPrint.PrintDrawText("품 목                   수 량        금 액", false, false, true);
                PrintSplitLisnes();
            }

            strSql = "";
            // A level other than 0, 1 or 2 leaves strSql empty.
            if (iCodeList == 0)  //대분류
            {
                // The top level walks two parent links; inner joins drop products whose category
                // lacks either a parent or a grandparent.
                strSql = " select c3.code, c3.name as pcname, sum(d.qty) as sumqnt, sum(d.tot_amt) as sumtot from sale_m as s  ";
                strSql += " inner join sale_d as d on s.midx = d.midx ";
                strSql += " inner join product_m as p on p.code = d.pcode ";
                strSql += " inner join product_category as c on p.prod_cate_code = c.code ";
                strSql += " inner join product_category as c2 on c.parent_code = c2.code ";
                strSql += " inner join product_category as c3 on c2.parent_code = c3.code ";
                strSql += " where ";
                strSql += " s.pos_close_key = " + _iCode;
                // Only POS_SALE and POS_ORDER inputs count; the other settlement queries apply the
                // same input filter.
                strSql += " and s.input_type in ( " + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ") ";
                strSql += " group by c3.code, c3.name ";
                strSql += " order by c3.code ";
            }
            else if (iCodeList == 1)  //중분류
            {
                // Middle level: one parent link.
                strSql = " select c2.code, c2.name as pcname, sum(d.qty) as sumqnt, sum(d.tot_amt) as sumtot from sale_m as s ";
                strSql += " inner join sale_d as d on s.midx = d.midx ";
                strSql += " inner join product_m as p on p.code = d.pcode ";
                strSql += " inner join product_category as c on p.prod_cate_code = c.code ";
                strSql += " inner join product_category as c2 on c.parent_code = c2.code ";
                strSql += " where ";
                strSql += " s.pos_close_key = " + _iCode;
                strSql += " and s.input_type in ( " + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ") ";
                strSql += " group by c2.code, c2.name ";
                strSql += " order by c2.code ";
            }
            else if (iCodeList == 2)  //소분류
            {
                // Leaf level: the product's own category.
                strSql = " select c.code, c.name as pcname, sum(d.qty) as sumqnt, sum(d.tot_amt) as sumtot from sale_m as s ";
                strSql += " inner join sale_d as d on s.midx = d.midx ";
                strSql += " inner join product_m as p on p.code = d.pcode ";
                strSql += " inner join product_category as c on p.prod_cate_code = c.code ";
                strSql += " where ";
                strSql += " s.pos_close_key = " + _iCode;
                strSql += " and s.input_type in ( " + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ") ";
                strSql += " group by c.code, c.name ";
                strSql += " order by c.code ";
            }

            DataTable dtTemp = GVar.Db.GetDataTable(strSql, true, false);

            if (dtTemp.Rows.Count > 0)
            {
                int i = 0;
                for (i = 0; i < dtTemp.Rows.Count; i++)
                {
                    System.Data.DataRow dr3 = dtTemp.Rows[i];

                    sPname = dr3["pcname"].ToString();
                    // Running totals for the summary line; the direct casts need the sums to come
                    // back as double.
                    dQty = dQty + (double)dr3["sumqnt"];
                    dPrice = dPrice + (double)dr3["sumtot"];

                    // Example: category "Drinks" with 12 units and 36,000 gives "Drinks" padded to
                    // 22 bytes, "12" padded to 7 and "36,000" padded to 13.
                    sValue = KorPad(sPname, 22);
                    sValue += string.Format("{0:#,##0}", (double)dr3["sumqnt"]).PadLeft(7, ' ');
                    sValue += string.Format("{0:#,##0}", (double)dr3["sumtot"]).PadLeft(13, ' ');

                    if (m_bPrintDriveTypeYn == true)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                    }
                }

            }

            //합계
            sValue = KorPad("[ 합 계 ]", 22);
            // The total line uses the same column widths.
            sValue += string.Format("{0:#,##0}", dQty).PadLeft(7, ' ');
            sValue += string.Format("{0:#,##0}", dPrice).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }
            PrintSplitLisnes();

            //과세품 이랑 면세품 합계
            strSql = "";
            dtTemp = null;

            // Splits the same sales into tax-free (vat 0) and taxed amounts; ISNULL turns an empty
            // sum into 0. The join to product_category leaves out products without a category, as
            // the level-2 list does.
            strSql = " select  ";
            strSql += " IIF(ISNULL(sum(a.novatamt)), 0, sum(a.novatamt)) as novatamt,  ";
            strSql += " IIF(ISNULL(sum(a.vatamt)), 0, sum(a.vatamt)) as vatamt ";
            strSql += " from ";
            strSql += " (select ";
            strSql += " IIF(d.vat = 0, d.tot_amt, 0) as novatamt, ";
            strSql += " IIF(d.vat <> 0, d.tot_amt, 0)as vatamt ";
            strSql += " from (((sale_m as s ";
            strSql += " inner join sale_d as d on s.midx = d.midx) ";
            strSql += " inner join product_m as p on p.code = d.pcode) ";
            strSql += " inner join product_category as c on p.prod_cate_code = c.code) ";
            strSql += " where ";
            strSql += " s.pos_close_key =" + _iCode;
            strSql += " and s.input_type in ( " + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ") ";
            strSql += " ) as a ";

            dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            if (dtTemp.Rows.Count > 0)
            {
                // The direct casts require double columns.
                dVatAmt = (double)dtTemp.Rows[0]["vatamt"];
                dNoVatAmt = (double)dtTemp.Rows[0]["novatamt"];
            }
            //과세품
            sValue = KorPad("과세품 합계", 29);
            // Label padded to 29 and amount to 13, keeping the 42-column width.
            sValue += string.Format("{0:#,##0}", dVatAmt).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }

            //면세품 
            sValue = KorPad("면세품 합계", 29);
            sValue += string.Format("{0:#,##0}", dNoVatAmt).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }
        }

        //결제내역
        private static void PrnRcpt_3_Recv(int _iCode)
        {
            // Payment summary from GetDataWorkshift's six rows (cash, card, cash+card, credit,
            // discount, points). Unsplit mode prints each row's combined totals. Split mode, when
            // POS_정산서미수금분리 is anything but "False", prints a heading plus sale, receivable and
            // total lines per row, then grand totals.
            bool bMisuGabun = false;

            string sValue = string.Empty;

            // dA1, dA2 and dA3 accumulate the counts of sale payments, receivable payments and
            // both together.
            double dA1 = 0;
            double dA2 = 0;
            double dA3 = 0;

            // dA11, dA22 and dA33 accumulate the matching amounts.
            double dA11 = 0;
            double dA22 = 0;
            double dA33 = 0;


            System.Data.DataTable dt5 = null;

            if (GMod.GetUserConfig("PosChgCashierSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_정산서미수금분리", false.ToString()) == false.ToString())
            {
                bMisuGabun = false;
            }
            else
            {
                bMisuGabun = true;
            }

            // Rule above the payment table.
            PrintSplitLisnes();

            //매출 _iCode = -1 이면 0으로 설정
            if (_iCode == -1)
            {
                // With no previous shift (-1) nothing is queried, and a fixed table of zeros is
                // printed, always in unsplit form.
                sValue = KorPad("현금", 22);
                // "{0:#,##0}" of 0 prints "0".
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

                sValue = KorPad("카드", 22);
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

                sValue = KorPad("현금+카드", 22);
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

                sValue = KorPad("외상", 22);
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

                sValue = KorPad("입금할인", 22);
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

                sValue = KorPad("포인트", 22);
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

                //합계
                sValue = KorPad("[ 합 계 ]", 22);
                sValue += string.Format("{0:#,##0}", 0).PadLeft(7, ' ');
                sValue += string.Format("{0:#,##0}", 0).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }

            }
            else
            {
                //가져온다
                dt5 = GetDataWorkshift(_iCode);

                // One pass over the six rows in their fixed order.
                for (int k = 0; k < dt5.Rows.Count; k++)
                {
                    DataRow dr5 = dt5.Rows[k];

                    if (bMisuGabun == false)
                    {
                        // Unsplit mode uses only the cnt3/amount3 totals.
                        dA3 = dA3 + Double.Parse(dr5["cnt3"].ToString());
                        dA33 = dA33 + Double.Parse(dr5["amount3"].ToString());
                        sValue = KorPad(dr5["rtype"].ToString(), 22);
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["cnt3"].ToString())).PadLeft(7, ' ');
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["amount3"].ToString())).PadLeft(13, ' ');
                        if (m_bPrintDriveTypeYn == true)
                        {
                            m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                            m_ih = m_ih + 1;
                        }
                        else
                        {
                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                        }
                    }
                    else
                    {
                        //합계
                        dA1 = dA1 + Double.Parse(dr5["cnt1"].ToString());
                        // Split mode adds every row's three pairs to the grand totals.
                        dA11 = dA11 + Double.Parse(dr5["amount1"].ToString());
                        dA2 = dA2 + Double.Parse(dr5["cnt2"].ToString());
                        dA22 = dA22 + Double.Parse(dr5["amount2"].ToString());
                        dA3 = dA3 + Double.Parse(dr5["cnt3"].ToString());
                        dA33 = dA33 + Double.Parse(dr5["amount3"].ToString());

                        // Heading: the type name followed by a space and 39 dashes, cut to 40
                        // bytes, so shorter names get a longer run of dashes.
                        sValue = KorPad(dr5["rtype"].ToString() + " ".PadRight(40, '-'), 40);
                        if (m_bPrintDriveTypeYn == true)
                        {
                            m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                            m_ih = m_ih + 1;
                        }
                        else
                        {
                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                        }

                        // Sub-lines use a 21-byte label, so they are 41 columns wide.
                        sValue = KorPad("  매출금", 21);
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["cnt1"].ToString())).PadLeft(7, ' ');
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["amount1"].ToString())).PadLeft(13, ' ');
                        if (m_bPrintDriveTypeYn == true)
                        {
                            m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                            m_ih = m_ih + 1;
                        }
                        else
                        {
                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                        }

                        sValue = KorPad("  미수금입금", 21);
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["cnt2"].ToString())).PadLeft(7, ' ');
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["amount2"].ToString())).PadLeft(13, ' ');
                        if (m_bPrintDriveTypeYn == true)
                        {
                            m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                            m_ih = m_ih + 1;
                        }
                        else
                        {
                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                        }

                        sValue = KorPad("  [계]", 21);
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["cnt3"].ToString())).PadLeft(7, ' ');
                        sValue += string.Format("{0:#,##0}", Double.Parse(dr5["amount3"].ToString())).PadLeft(13, ' ');
                        if (m_bPrintDriveTypeYn == true)
                        {
                            m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                            m_ih = m_ih + 1;
                        }
                        else
                        {
                            ModSerialPrint.PrintDrawText(sValue, false, false, true);
                        }
                    }
                }
                //합계 미수분리 안됨
                if (bMisuGabun == false)
                {
                    // Unsplit grand total.
                    sValue = KorPad("[합 계]", 22);
                    sValue += string.Format("{0:#,##0}", dA3).PadLeft(7, ' ');
                    sValue += string.Format("{0:#,##0}", dA33).PadLeft(13, ' ');
                    if (m_bPrintDriveTypeYn == true)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                    }
                }
                else
                {
                    //합계
                    sValue = KorPad("[ 합 계 ] ".PadRight(40, '-'), 40);
                    if (m_bPrintDriveTypeYn == true)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                    }

                    // Split grand totals, in the same three-line form.
                    sValue = KorPad("  매출금", 21);
                    sValue += string.Format("{0:#,##0}", dA1).PadLeft(7, ' ');
                    sValue += string.Format("{0:#,##0}", dA11).PadLeft(13, ' ');

                    if (m_bPrintDriveTypeYn == true)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                    }

                    sValue = KorPad("  미수금입금", 21);
                    sValue += string.Format("{0:#,##0}", dA2).PadLeft(7, ' ');
                    sValue += string.Format("{0:#,##0}", dA22).PadLeft(13, ' ');

                    if (m_bPrintDriveTypeYn == true)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                    }

                    sValue = KorPad("  [계]", 21);
                    sValue += string.Format("{0:#,##0}", dA3).PadLeft(7, ' ');
                    sValue += string.Format("{0:#,##0}", dA33).PadLeft(13, ' ');

                    if (m_bPrintDriveTypeYn == true)
                    {
                        m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                        m_ih = m_ih + 1;
                    }
                    else
                    {
                        ModSerialPrint.PrintDrawText(sValue, false, false, true);
                    }
                }
            }
        }

        //시재정보
        private static void PrnRcpt_4_SiJe(int _iCode)
        {
            // Cash-on-hand summary for key _iCode: starting float from posmoney plus cash received
            // by POS sales. Example: 100,000 + 250,000 = 350,000.
            string strSql = "";
            string sValue = string.Empty;

            double dA1 = 0;
            double dA2 = 0;
            double dSum = 0;

            strSql = " select amount from posmoney ";
            strSql += " where ";
            // Only the POSMONEY_START entry is the starting float. With several matching rows the
            // first is used; with none it stays 0.
            strSql += " itype = " + (int)PosMoneyType.POSMONEY_START;
            strSql += " and pos_close_key = " + _iCode;

            DataTable dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            if (dtTemp.Rows.Count > 0)
            {
                dA1 = double.Parse(dtTemp.Rows[0]["amount"].ToString());
            }

            dtTemp = null;

            // ISNULL turns "no cash payments" into 0.
            strSql = " select IIF(ISNULL(sum(amount)), 0, sum(amount)) as cashamount from receive ";
            strSql += " where ";
            strSql += " dealtype = " + (int)DealType.CASH;
            strSql += " and input_type in (" + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ")";
            strSql += " and pos_close_key = " + _iCode;

            dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            if (dtTemp.Rows.Count > 0)
            {
                dA2 = double.Parse(dtTemp.Rows[0]["cashamount"].ToString());
            }

            dSum = dA1 + dA2;

            PrintSplitLisnes();

            // Label 29 + amount 13 = 42.
            sValue = KorPad("시작금액", 29);
            sValue += string.Format("{0:#,##0}", dA1).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }


            sValue = KorPad("현금입금", 29);
            sValue += string.Format("{0:#,##0}", dA2).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }

            sValue = KorPad("현금시재", 29);
            sValue += string.Format("{0:#,##0}", dSum).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }
        }

        //화폐정보
        private static void PrnRcpt_5_Money(int _iCode, int _iBackCode)
        {
            // Denomination count and cash difference. Counts come from this shift's workshift row.
            // The expected cash is the previous key's starting float plus cash received under it.
            // Difference = expected − counted. Example: 100,000 + 250,000 − 340,000 = 10,000.
            string strSql = "";
            string sValue = string.Empty;

            double dA1 = 0;
            double dA2 = 0;
            double dSum = 0;

            int i = 0;

            // Index i of dQnt, dAmt and m_arCoinName refers to the same denomination, in the order
            // of the names below and of the query columns.
            double[] dQnt = new double[8];
            double[] dAmt = new double[8];

            string[] m_arCoinName = new string[8];

            //배열에 갯수랑 금액 넣어준다.
            i = 0;
            for (i = 0; i < 8; i++)
            {
                dQnt[i] = 0;
                dAmt[i] = 0;
            }

            m_arCoinName[0] = "50,000원권";
            m_arCoinName[1] = "10,000원권";
            m_arCoinName[2] = "5,000원권";
            m_arCoinName[3] = "1,000원권";
            m_arCoinName[4] = "500원권";
            m_arCoinName[5] = "100원권";
            m_arCoinName[6] = "50원권";
            m_arCoinName[7] = "10원권";

            //Data 가져온다 
            strSql = " select  ";
            // Per-denomination amounts are computed in SQL as count × face value, together with
            // the grand total.
            strSql += " a.qty50000 * 50000 as tot50000, a.qty10000 * 10000 as tot10000, a.qty5000 * 5000 as tot5000, a.qty1000 * 1000 as tot1000, ";
            strSql += " a.qty500 * 500 as tot500, a.qty100 * 100 as tot100, a.qty50 * 50 as tot50, a.qty10 * 10 as tot10, ";
            strSql += " a.qty50000, a.qty10000, a.qty5000, a.qty1000, a.qty500, a.qty100, a.qty50, a.qty10, ";
            strSql += " (a.qty50000 * 50000) + (a.qty10000 * 10000) + (a.qty5000 * 5000) + (a.qty1000 * 1000) +  ";
            strSql += " (a.qty500 * 500) + (a.qty100 * 100) +  (a.qty50 * 50) + (a.qty10 * 10 ) as totsum ";
            strSql += " from workshift as a ";
            strSql += " where ";
            strSql += " a.code = " + _iCode;

            DataTable dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            DataRow dr3;

            if (dtTemp.Rows.Count > 0)
            {
                dr3 = dtTemp.Rows[0];

                // The direct casts require double columns; with no workshift row every value stays
                // 0.
                dQnt[0] = (double)dr3["qty50000"];
                dQnt[1] = (double)dr3["qty10000"];
                dQnt[2] = (double)dr3["qty5000"];
                dQnt[3] = (double)dr3["qty1000"];
                dQnt[4] = (double)dr3["qty500"];
                dQnt[5] = (double)dr3["qty100"];
                dQnt[6] = (double)dr3["qty50"];
                dQnt[7] = (double)dr3["qty10"];

                dAmt[0] = (double)dr3["tot50000"];
                dAmt[1] = (double)dr3["tot10000"];
                dAmt[2] = (double)dr3["tot5000"];
                dAmt[3] = (double)dr3["tot1000"];
                dAmt[4] = (double)dr3["tot500"];
                dAmt[5] = (double)dr3["tot100"];
                dAmt[6] = (double)dr3["tot50"];
                dAmt[7] = (double)dr3["tot10"];

                dSum = (double)dr3["totsum"];
            }

            dtTemp = null;

            //전시재
            strSql = " select amount from posmoney ";
            strSql += " where ";
            strSql += " itype = " + (int)PosMoneyType.POSMONEY_START;
            // Uses _iBackCode like the other sections, so the expected cash covers the same sales
            // period.
            strSql += " and pos_close_key = " + _iBackCode;

            dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            if (dtTemp.Rows.Count > 0)
            {
                dA1 = double.Parse(dtTemp.Rows[0]["amount"].ToString());
            }

            dtTemp = null;

            //입금
            strSql = " select IIF(ISNULL(sum(amount)), 0, sum(amount)) as cashamount from receive ";
            strSql += " where ";
            strSql += " dealtype = " + (int)DealType.CASH;
            strSql += " and input_type in (" + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ")";
            strSql += " and pos_close_key = " + _iBackCode;

            dtTemp = GVar.Db.GetDataTable(strSql, true, false);
            if (dtTemp.Rows.Count > 0)
            {
                dA2 = double.Parse(dtTemp.Rows[0]["cashamount"].ToString());
            }

            PrintSplitLisnes();

            //돈 금액 출력
            for (i = 0; i < 8; i++)
            {
                // Name right-aligned in 10 bytes, count in 19, amount in 13, again 42 columns.
                sValue = KorPad(m_arCoinName[i], 10, true);
                sValue += string.Format("{0:#,##0}", dQnt[i]).PadLeft(19, ' ');
                sValue += string.Format("{0:#,##0}", dAmt[i]).PadLeft(13, ' ');

                if (m_bPrintDriveTypeYn == true)
                {
                    m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                    m_ih = m_ih + 1;
                }
                else
                {
                    ModSerialPrint.PrintDrawText(sValue, false, false, true);
                }
            }


            sValue = KorPad("[ 합 계 ]", 29);
            sValue += string.Format("{0:#,##0}", dSum).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }

            sValue = KorPad("[ 차 액 ]", 29);
            // Positive means less cash was counted than expected; negative means more.
            sValue += string.Format("{0:#,##0}", (dA1 + dA2) - dSum).PadLeft(13, ' ');

            if (m_bPrintDriveTypeYn == true)
            {
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, sValue, m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText(sValue, false, false, true);
            }
        }
        #endregion

        #region 정산서 data 재조회
        /// <summary>
        /// Builds the six-row payment table for PrnRcpt_3_Recv. Rows are in fixed order: 0 cash, 1
        /// card, 2 cash+card, 3 credit, 4 discount, 5 points. Columns suffixed 1 hold sale
        /// payments, 2 receivable payments, 3 both. Receive rows are grouped by dealidx, and the
        /// group with no deal (-1) counts as receivable payments. Sales with no payment at all are
        /// added as credit sales.
        /// </summary>
        private static System.Data.DataTable GetDataWorkshift(int _iKey)
        {
            string strSql;
            bool bMisuGabun;

            double dA1 = 0;
            double dA2 = 0;
            double dA3 = 0;
            double dA4 = 0;

            System.Data.DataTable dt5 = null;   //매출 합계데이터 테이블 
            System.Data.DataTable dt6 = null;   //미수입금 데이터 테이블 
            System.Data.DataTable dt7 = null;   //매출입금 데이터 테이블 

            // WHERE 1 = 2 returns no rows but yields an empty table with the needed columns.
            // Column types come from literals, which is why every read goes through
            // Double.Parse(ToString()).
            strSql = " select '' as rtype, 0 as cnt1, 0 as amount1,  0 as cnt2,0 as amount2, 0 as cnt3, 0 as amount3 from dual where 1 = 2 ";

            dt5 = GVar.Db.GetDataTable(strSql, true, false);

            // Seeds the six rows; the row indexes used below depend on this order.
            for (int m = 0; m < 6; m++)
            {
                DataRow dr5 = dt5.NewRow();
                switch (m)
                {
                    case 0:
                        dr5["rtype"] = "현금";
                        break;
                    case 1:
                        dr5["rtype"] = "카드";
                        break;
                    case 2:
                        dr5["rtype"] = "현금+카드";
                        break;
                    case 3:
                        dr5["rtype"] = "외상";
                        break;
                    case 4:
                        dr5["rtype"] = "입금할인";
                        break;
                    case 5:
                        dr5["rtype"] = "포인트";
                        break;
                }
                dr5["cnt1"] = 0;
                dr5["amount1"] = 0;
                dr5["cnt2"] = 0;
                dr5["amount2"] = 0;
                dr5["cnt3"] = 0;
                dr5["amount3"] = 0;
                dt5.Rows.Add(dr5);

            }

            //매출 입금액 합계
            strSql = "";
            // Per-deal payment sums for this key: cash (dealtype 0), card (1), points and
            // discounts. Only normal, non-cancelled POS receipts count, and rows whose amount +
            // points + discount is 0 are ignored. All receipts without a deal fall into the single
            // group -1.
            strSql += " select ";
            strSql += "  IIF(ISNULL(r.dealidx), -1, r.dealidx) as dealidx, ";
            strSql += "  SUM(IIF(r.dealtype = 0, r.amount, 0)) AS sum_cash, ";  //현금
            strSql += "  SUM(IIF(r.dealtype = 1, r.amount, 0)) AS sum_card, ";  //카드
            strSql += "  SUM(usepoint) AS sum_pt, ";                            //포인트
            strSql += "  SUM(dc) AS sum_dc ";                                   //할인
            strSql += "  from receive as r ";
            strSql += "  where ";
            strSql += "  r.input_type in (" + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ")";  //POS
            strSql += "  and r.cancel_flag = " + (int)CancelFlag.NORMAL;                                        //정상
            strSql += "  and r.pos_close_key = " + _iKey;                                                       //당시 POS시재키
            strSql += "  and (r.amount + r.usepoint + r.dc) <> 0 ";
            strSql += "  group by IIF(ISNULL(r.dealidx), -1, r.dealidx) ";

            dt6 = GVar.Db.GetDataTable(strSql, true, false);
            if (dt6.Rows.Count > 0)
            {
                for (int j = 0; j < dt6.Rows.Count; j++)
                {
                    System.Data.DataRow dr6 = dt6.Rows[j];

                    // No deal link means the money settled an earlier balance rather than a sale.
                    if (int.Parse(dr6["dealidx"].ToString()) == -1)
                    {
                        bMisuGabun = true;
                    }
                    else
                    {
                        bMisuGabun = false;
                    }

                    dA1 = (double)dr6["sum_cash"];
                    dA2 = (double)dr6["sum_card"]; 
                    dA3 = (double)dr6["sum_dc"];
                    dA4 = (double)dr6["sum_pt"]; 

                    // A sale paid with both cash and card is counted once under cash+card. A
                    // receivable group with both is instead split between the cash and card rows.
                    if (dA1 != 0 && dA2 != 0)
                    {
                        #region 현금과 카드를 모두 입력했을 경우

                        if (bMisuGabun == false)
                        {
                            dt5.Rows[2]["cnt3"] = Double.Parse(dt5.Rows[2]["cnt3"].ToString()) + 1;
                            dt5.Rows[2]["amount3"] = Double.Parse(dt5.Rows[2]["amount3"].ToString()) + dA1 + dA2;
                            dt5.Rows[2]["cnt1"] = Double.Parse(dt5.Rows[2]["cnt1"].ToString()) + 1;
                            dt5.Rows[2]["amount1"] = Double.Parse(dt5.Rows[2]["amount1"].ToString()) + dA1 + dA2;
                            dt5.Rows[2].AcceptChanges();
                        }
                        else
                        {

                            dt5.Rows[0]["cnt3"] = Double.Parse(dt5.Rows[0]["cnt3"].ToString()) + 1;
                            dt5.Rows[0]["amount3"] = Double.Parse(dt5.Rows[0]["amount3"].ToString()) + dA1;
                            dt5.Rows[0]["cnt2"] = Double.Parse(dt5.Rows[0]["cnt2"].ToString()) + 1;
                            dt5.Rows[0]["amount2"] = Double.Parse(dt5.Rows[0]["amount2"].ToString()) + dA1;
                            dt5.Rows[0].AcceptChanges();

                            dt5.Rows[1]["cnt3"] = Double.Parse(dt5.Rows[1]["cnt3"].ToString()) + 1;
                            dt5.Rows[1]["amount3"] = Double.Parse(dt5.Rows[1]["amount3"].ToString()) + dA2;
                            dt5.Rows[1]["cnt2"] = Double.Parse(dt5.Rows[1]["cnt2"].ToString()) + 1;
                            dt5.Rows[1]["amount2"] = Double.Parse(dt5.Rows[1]["amount2"].ToString()) + dA2;
                            dt5.Rows[1].AcceptChanges();
                        }
                        #endregion
                    }
                    else
                    {
                        #region 현금과 카드를 따로입력했을 경우
                        // Only one of cash or card is present: it is counted in that row's total
                        // and in either its sale or its receivable columns.
                        if (dA1 != 0)
                        {
                            dt5.Rows[0]["cnt3"] = Double.Parse(dt5.Rows[0]["cnt3"].ToString()) + 1;
                            dt5.Rows[0]["amount3"] = Double.Parse(dt5.Rows[0]["amount3"].ToString()) + dA1;
                            dt5.Rows[0].AcceptChanges();

                            if (bMisuGabun == false)
                            {
                                dt5.Rows[0]["cnt1"] = Double.Parse(dt5.Rows[0]["cnt1"].ToString()) + 1;
                                dt5.Rows[0]["amount1"] = Double.Parse(dt5.Rows[0]["amount1"].ToString()) + dA1;
                                dt5.Rows[0].AcceptChanges();
                            }
                            else
                            {
                                dt5.Rows[0]["cnt2"] = Double.Parse(dt5.Rows[0]["cnt2"].ToString()) + 1;
                                dt5.Rows[0]["amount2"] = Double.Parse(dt5.Rows[0]["amount2"].ToString()) + dA1;
                                dt5.Rows[0].AcceptChanges();
                            }
                        }
                        else if (dA2 != 0)
                        {
                            dt5.Rows[1]["cnt3"] = Double.Parse(dt5.Rows[1]["cnt3"].ToString()) + 1;
                            dt5.Rows[1]["amount3"] = Double.Parse(dt5.Rows[1]["amount3"].ToString()) + dA2;
                            dt5.Rows[1].AcceptChanges();

                            if (bMisuGabun == false)
                            {
                                dt5.Rows[1]["cnt1"] = Double.Parse(dt5.Rows[1]["cnt1"].ToString()) + 1;
                                dt5.Rows[1]["amount1"] = Double.Parse(dt5.Rows[1]["amount1"].ToString()) + dA2;
                                dt5.Rows[1].AcceptChanges();
                            }
                            else
                            {
                                dt5.Rows[1]["cnt2"] = Double.Parse(dt5.Rows[1]["cnt2"].ToString()) + 1;
                                dt5.Rows[1]["amount2"] = Double.Parse(dt5.Rows[1]["amount2"].ToString()) + dA2;
                                dt5.Rows[1].AcceptChanges();
                            }
                        }
                        #endregion
                    }

                    #region 할인금액
                    // Discount and point amounts are always added. A count is added only when that
                    // component is the only non-zero one in the group. Example: cash 10,000 with
                    // discount 500 adds 500 to the discount amount but no count; discount 500
                    // alone adds one count.
                    dt5.Rows[4]["amount3"] = Double.Parse(dt5.Rows[4]["amount3"].ToString()) + dA3;
                    if (dA3 != 0 && dA1 == 0 && dA2 == 0 && dA4 == 0)
                    {
                        dt5.Rows[4]["cnt3"] = Double.Parse(dt5.Rows[4]["cnt3"].ToString()) + 1;
                    }

                    dt5.Rows[5]["amount3"] = Double.Parse(dt5.Rows[5]["amount3"].ToString()) + dA4;
                    if (dA4 != 0 && dA1 == 0 && dA2 == 0 && dA3 == 0)
                    {
                        dt5.Rows[5]["cnt3"] = Double.Parse(dt5.Rows[5]["cnt3"].ToString()) + 1;
                    }

                    if (bMisuGabun == false)
                    {
                        dt5.Rows[4]["amount1"] = Double.Parse(dt5.Rows[4]["amount1"].ToString()) + dA3;
                        if (dA3 != 0 && dA1 == 0 && dA2 == 0 && dA4 == 0)
                        {
                            dt5.Rows[4]["cnt1"] = Double.Parse(dt5.Rows[4]["cnt1"].ToString()) + 1;
                        }
                        dt5.Rows[5]["amount1"] = Double.Parse(dt5.Rows[5]["amount1"].ToString()) + dA4;
                        if (dA4 != 0 && dA1 == 0 && dA2 == 0 && dA3 == 0)
                        {
                            dt5.Rows[5]["cnt1"] = Double.Parse(dt5.Rows[5]["cnt1"].ToString()) + 1;
                        }
                    }
                    else
                    {
                        dt5.Rows[4]["amount2"] = Double.Parse(dt5.Rows[4]["amount2"].ToString()) + dA3;
                        if (dA3 != 0 && dA1 == 0 && dA2 == 0 && dA4 == 0)
                        {
                            dt5.Rows[4]["cnt2"] = Double.Parse(dt5.Rows[4]["cnt2"].ToString()) + 1;
                        }
                        dt5.Rows[5]["amount2"] = Double.Parse(dt5.Rows[5]["amount2"].ToString()) + dA4;
                        if (dA4 != 0 && dA1 == 0 && dA2 == 0 && dA3 == 0)
                        {
                            dt5.Rows[5]["cnt2"] = Double.Parse(dt5.Rows[5]["cnt2"].ToString()) + 1;
                        }
                    }
                    // AcceptChanges marks the edited rows Unchanged; the table is only read
                    // afterwards.
                    dt5.Rows[4].AcceptChanges();
                    dt5.Rows[5].AcceptChanges();
                    #endregion
                }
            }

            //매출만 있을 경우 외상매출
            strSql = " select a.midx, sum(b.tot_amt) as tot_amt from sale_m as a ";
            // Credit sales: POS sales of the logged-in user's office under this key that have no
            // normal, non-zero payment under the same key and a non-zero line total.
            strSql += " inner join sale_d as b ";
            strSql += " on a.midx = b.midx ";
            strSql += " where ";
            strSql += " a.ocode = " + GVar.LoginUser.OfficeCode;
            strSql += " and a.input_type in ( " + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ")";
            strSql += " and a.pos_close_key = " + _iKey;
            strSql += " and NOT EXISTS ";
            strSql += " ( ";
            strSql += " select ";
            strSql += " 1 ";
            strSql += " from receive as r ";
            strSql += " where ";
            strSql += " a.midx = r.dealidx ";
            strSql += " and r.input_type in ( " + (int)InputType.POS_SALE + "," + (int)InputType.POS_ORDER + ")";
            strSql += " and r.cancel_flag = " + (int)CancelFlag.NORMAL;
            strSql += " and r.pos_close_key = " + _iKey;
            strSql += " and (r.amount + r.usepoint + r.dc) <> 0 ";
            strSql += " ) ";
            strSql += " group by a.midx ";
            strSql += " having ";
            strSql += " sum(b.tot_amt) <> 0 ";

            dt7 = GVar.Db.GetDataTable(strSql, true, false);

            if (dt7.Rows.Count > 0)
            {
                for (int j = 0; j < dt7.Rows.Count; j++)
                {
                    System.Data.DataRow dr7 = dt7.Rows[j];

                    // Each credit sale adds one to the credit row's sale and total counts,
                    // together with its amount.
                    dt5.Rows[3]["cnt3"] = Double.Parse(dt5.Rows[3]["cnt3"].ToString()) + 1;
                    dt5.Rows[3]["amount3"] = Double.Parse(dt5.Rows[3]["amount3"].ToString()) + (double)dr7["tot_amt"];
                    dt5.Rows[3]["cnt1"] = Double.Parse(dt5.Rows[3]["cnt1"].ToString()) + 1;
                    dt5.Rows[3]["amount1"] = Double.Parse(dt5.Rows[3]["amount1"].ToString()) + (double)dr7["tot_amt"];
                    dt5.Rows[3].AcceptChanges();

                }
            }

            // Returns all six rows even when every value is 0.
            return dt5;
        }
        #endregion

        //인쇄View 초기화
        private static void InitDrivePrint(Window win)
        {
            // Prepares the preview window for a driver-path print: a new window owned by win, the
            // printer name, a page count of m_iCopy, document initialisation, black text and
            // margins added to the origin. It must run after InitReceipt has set m_iCopy and after
            // PrintRcpt has reset m_x and m_y.
            m_wnd = new PrintPreviewWindow(true);

            m_wnd.Owner = win;

            //Print Queue
            PrintQueue q = new LocalPrintServer().DefaultPrintQueue;

            //Default Print Name
            String PrintName = q.FullName;

            //POS용 프린터 명이 있으면 해당 프린터를 그렇지 않으면 윈도우 기본프린터
            string glPosPrinterName = GVar.Db.ExecuteScalar("SELECT optvalue FROM options WHERE optname = 'OFF,Printer_PosReceipt'", false);

            // The options-table entry takes precedence; an empty value falls back to the default
            // queue name from LocalPrintServer.
            if (glPosPrinterName == "")
            {
                m_wnd.m_PrintName = PrintName;
            }
            else
            {
                m_wnd.m_PrintName = glPosPrinterName;
            }


            m_wnd.m_bPreviewSkip = true;
            // One page per copy; the print loops index pages by copy number.
            m_wnd.m_PageCount = m_iCopy;
            m_wnd.InitializeDocument();
            // All text on the page is drawn in this colour.
            m_CMainColor = System.Windows.Media.Colors.Black;

            //Printer LocationSetting
            m_x = m_x + double.Parse(GVar.POS_LeftMargin);
            // POS_LeftMargin and POS_UpMargin are parsed with double.Parse, so non-numeric text
            // throws FormatException. Both offsets are added once per print because PrintRcpt
            // resets the origin beforehand.
            m_y = m_y + double.Parse(GVar.POS_UpMargin);
        }

        #region Function For Print
        //korean문자열을 Byte Code로 변환
        private static string KorPad(string text, int length, bool isLeftPad = false)
        {
            // Pads or truncates text to a fixed number of bytes in Encoding.Default, the system
            // ANSI code page, where multi-byte characters take more than one column. Output is
            // left-aligned unless isLeftPad, which right-aligns it. Length 0 returns "", null
            // returns all spaces, and an encoding failure returns "".
            if (length == 0)
            {
                return "";
            }

            int plen;
            byte[] oText;
            // Output buffer pre-filled with the space byte.
            byte[] pText = new byte[length];
            int i;
            for (i = 0; i < pText.Length; i++)
            {
                pText[i] = System.Text.Encoding.Default.GetBytes(" ")[0];
            }
            if (text == null)
            {
                return System.Text.Encoding.Default.GetString(pText, 0, pText.Length);
            }

            try
            {
                oText = System.Text.Encoding.Default.GetBytes(text);
            }
            catch (Exception)
            {
                return "";
            }

            plen = oText.Length;
            // Fits: copied to the start of the buffer, or to its end with isLeftPad. Example: "12"
            // in 5 bytes with isLeftPad gives "   12".
            if (plen <= length)
            {
                if (isLeftPad)
                {
                    Array.Copy(oText, 0, pText, length - oText.Length, oText.Length);
                }
                else
                {
                    Array.Copy(oText, 0, pText, 0, oText.Length);
                }
            }
            else
            {
                // Too long: counts the consecutive high-bit bytes ending at the cut point. An odd
                // count means the last kept byte is the first half of a two-byte character, so it
                // is replaced with a space. Example: "AB" followed by two two-byte characters, cut
                // at 5, counts three such bytes, so the fifth byte becomes a space: "AB", one
                // character, a space.
                int checkHangulLength = 0;
                for (i = length - 1; i >= 0; i--)
                {
                    if ((oText[i] & 0x80) == 0)
                    {
                        break;
                    }
                    checkHangulLength++;
                }

                if ((checkHangulLength % 2) == 1)
                {
                    oText[length - 1] = System.Text.Encoding.Default.GetBytes(" ")[0];
                }
                Array.Copy(oText, 0, pText, 0, length);
            }

            try
            {
                // Decodes the bytes back with the same encoding.
                return System.Text.Encoding.Default.GetString(pText, 0, pText.Length);
            }
            catch (Exception)
            {
                return "";
            }
        }

        //영수증 줄바꿈
        private static void PrintSplitLisnes()
        {
            // Draws a 42-dash rule on the active path. On the driver path it needs m_wnd from
            // InitDrivePrint and advances the cursor one slot.
            if (m_bPrintDriveTypeYn == true)
            {
                // "-".PadLeft(42, '-') yields 42 dashes.
                m_wnd.Document.AddBorder(m_wnd.Border(m_x, m_y + m_ih_base * m_ih, m_w, m_h, "-".PadLeft(42, '-'), m_CMainColor, 11, TextAlignment.Left, false, false, false, true));
                m_ih = m_ih + 1;
            }
            else
            {
                ModSerialPrint.PrintDrawText("-".PadLeft(42, '-'), false, false, true);
            }
        }
        #endregion

        //금전함 열기
        public static void OpenCashDrawer(bool _bMsgYn = true)
        {
            // Opens the cash drawer through its own serial port. If POS_금전함사용 is off, it returns,
            // showing a message only when _bMsgYn is true. A failed port open always shows a
            // message. bool.Parse throws FormatException for any setting other than "True" or
            // "False" in any letter case.
            bool bUseDrawer = false;

            bUseDrawer = bool.Parse(GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue("POS_금전함사용", false.ToString()));
            if (bUseDrawer == false)
            {
                if (_bMsgYn == true)
                {
                    MessageBox.Show("『POS설정』에서 금전함(A) 사용에 체크를 하셔야 이용 가능합니다.", "확인");
                }
                return;
            }

            //Com Port 체크
            if (ModSerialPrint.OpenPortCashSerial() == false)
            {
                MessageBox.Show("금전함 열기 실패!", "확인");
                return;
            }

            // PrintEnd follows the drawer command on the cash-drawer port.
            ModSerialPrint.OpenCashDrawer();

            ModSerialPrint.PrintEnd();
        }
    }
}
