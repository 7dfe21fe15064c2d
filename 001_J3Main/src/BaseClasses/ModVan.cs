/*
 * Builds the request text sent to a payment terminal for card and cash-receipt approvals and
 * cancellations, and parses the terminal's reply into two shared data rows. SetVanSetup runs
 * first: it reads the terminal kind from GVar.POS_Van, stores the request type, clears m_dNoTax
 * and loads the vanindata and vanoutdata tables. The caller then assigns m_dbRowVanIn and
 * m_dbRowVanOut. MakeTextLayOut builds the request from m_dbRowVanIn, and SetTextRecvData or
 * SetTextRecvData_Json parses the reply into both rows. For VK_FDK_READER, FDK_Auth calls
 * ModFDK_Dongle directly instead. All state lives in static fields, so only one transaction can be
 * in progress at a time.
 */
using MjLib;
using J3Main;
using System;
using System.Text;
using System.Data;
using System.Windows;
using System.Globalization;
using MjLib.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// Every member is static and shares these fields. A second transaction started before the
    /// first one finishes would overwrite the rows, the request type and the byte cursor of the
    /// first.
    /// </summary>
    public static class ModVan
    {
        #region "=-Publics-="

        /// <summary>
        /// GVar.POS_Van is cast straight to this enum, so the declaration order fixes the mapping
        /// from the stored setting (VK_KS_KCP is 0 through VK_NICE_KCP is 5). Reordering or
        /// inserting members changes which terminal an existing setting selects.
        /// </summary>
        public enum VanKind
        {
            VK_KS_KCP,
            VK_KS_IC_READER,
            VK_KICC_KCP,
            VK_KICC_IC_READER,
            VK_FDK_READER,
            VK_NICE_KCP
        }

        /// <summary>
        /// Filled by SetVanInTable. FDK_Auth reads the installment, original approval number, date
        /// and sno from Rows[0] of this table rather than from m_dbRowVanIn, so it needs at least
        /// one row for those request types.
        /// </summary>
        public static DataTable m_VanInTable;
        public static DataTable m_VanOutTable;

        /// <summary>
        /// The request row. Builders read its price, vat, allot, cashtype, agreedate and agreeno
        /// columns. Parsers write sno, cardno, agreeno and agreedate back into it. Nothing in this
        /// class assigns it, so it must be set before MakeTextLayOut or any parser runs.
        /// </summary>
        public static DataRow m_dbRowVanIn;
        /// <summary>
        /// The result row. Each parser fills response ("O" or "X" for the text parsers, the raw
        /// response code for the FDK path) plus the acquirer, issuer, merchant and approval
        /// columns, then calls AcceptChanges on it.
        /// </summary>
        public static DataRow m_dbRowVanOut;

        /// <summary>
        /// Chooses the message format in MakeTextLayOut and the parser in SetTextRecvData and
        /// SetTextRecvData_Json. It is set only by SetVanSetup.
        /// </summary>
        public static VanKind m_VanKind;
        /// <summary>
        /// Chooses among approval, cancellation and cash-receipt layouts inside each builder. ETC
        /// produces an empty request in every builder.
        /// </summary>
        public static PosVanCommonWindow.VanRequestType m_VanRequestType;

        /// <summary>
        /// Byte offset into the reply that is currently being cut. Each CutString call reads from
        /// here and then advances it by the field width, so a parser must reset it to 0 before its
        /// first cut and must cut fields in wire order.
        /// </summary>
        public static int m_iLen;
        /// <summary>
        /// Non-taxable part of the sale, used by the KS, NICE and FDK amount splits. The KICC
        /// builders ignore it. SetVanSetup resets it to 0, so a caller that needs it must set it
        /// after SetVanSetup.
        /// </summary>
        public static double m_dNoTax;
        #endregion

        #region "=-SetVanSetup-="
        /// <summary>
        /// Prepares a transaction and returns false as soon as either table fails to load. It does
        /// not touch the two row fields or the byte cursor.
        /// </summary>
        public static bool SetVanSetup(PosVanCommonWindow.VanRequestType _VanRequestType)
        {
            m_VanKind = (VanKind)GVar.POS_Van;

            m_VanRequestType = _VanRequestType;
            // Both tables are cleared first, so after a failed load the field is null rather than
            // holding the previous transaction's table.
            m_VanInTable = null;
            m_VanOutTable = null;

            // Any value left from the previous sale is dropped here. Setting m_dNoTax before
            // calling this method therefore has no effect.
            m_dNoTax = 0;

            // The In table loads first. If it fails the method returns before the Out table is
            // queried, so m_VanOutTable stays null.
            if (!SetVanInTable())
            {
                return false;
            }

            if (!SetVanOutTable())
            {
                return false;
            }

            return true;
        }        

        /// <summary>
        /// Loads every row of vanindata into m_VanInTable and reports whether the load produced a
        /// table.
        /// </summary>
        private static bool SetVanInTable()
        {
            string sQry = "SELECT * FROM vanindata";

            // Only a null result counts as failure. A query that returns an empty table still
            // yields true.
            m_VanInTable = GVar.Db.GetDataTable(sQry, true, false);
            if (m_VanInTable == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Loads every row of vanoutdata into m_VanOutTable. It fails under the same rule as
        /// SetVanInTable: only a null result returns false.
        /// </summary>
        private static bool SetVanOutTable()
        {
            string sQry = "SELECT * FROM vanoutdata";

            m_VanOutTable = GVar.Db.GetDataTable(sQry, true, false);
            if (m_VanOutTable == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region "=-MakeTextLayOut-="

        /// <summary>
        /// Dispatches on m_VanKind. VK_FDK_READER and any integer outside the enum fall through
        /// every case and return an empty string, because the FDK path sends its data through
        /// FDK_Auth instead of a text message.
        /// </summary>
        public static string MakeTextLayOut()
        {
            string sText = string.Empty;
            switch(m_VanKind)
            {
                case VanKind.VK_KS_KCP:
                    sText = KS_KCP_TEXT();
                    break;

                case VanKind.VK_KS_IC_READER:
                    sText = KS_IC_TEXT();
                    break;

                case VanKind.VK_KICC_KCP:
                    sText = KICC_KCP_TEXT();
                    break;

                case VanKind.VK_KICC_IC_READER:
                    sText = KICC_IC_TEXT();
                    break;

                case VanKind.VK_NICE_KCP:
                    sText = NICE_KCP_TEXT();
                    break;
            }

            return sText;
        }

        #region "=-KS_KCP_TEXT-="

        /// <summary>
        /// Builds a fixed-width, zero- or space-padded text request. When every amount fits its
        /// nine digits, the approval and cancellation layouts come to 61 characters.
        /// </summary>
        private static string KS_KCP_TEXT()
        {
            string sText = string.Empty;

            double dVat = 0.0d; //부가세
            double dDutyExempt = 0.0d;
            double dTaxable = 0.0d; //과세공급가액
            double dTax = 0.0d;
            double dTransAmt = 0.0d;

            #region "=-결제정보-="
            //결제정보
            if (m_dbRowVanIn["vat"].ToString() == "" || m_dbRowVanIn["vat"].ToString() == "-1")
            {
                // Both an empty vat column and the value -1 mean no VAT was given, and both are
                // treated as zero.
                dVat = 0;
            }
            else
            {
                dVat = double.Parse(m_dbRowVanIn["vat"].ToString());
            }
            
            // Price is parsed with the current culture. An empty or non-numeric price throws a
            // FormatException instead of producing an empty request.
            dTransAmt = double.Parse(m_dbRowVanIn["price"].ToString());

            // Worked splits. With price 11000, vat 1000 and no m_dNoTax, dTax is 0 and dTaxable is
            // 11000. With price 15000, vat 1000 and m_dNoTax 4000, dTax is 4000 and dTaxable is
            // 11000. With vat 0 and m_dNoTax set, the whole price goes to dTax.
            if (m_dNoTax == 0)
            {
                dTax = 0;
                dTaxable = dTransAmt;
            }
            else
            {
                if (dVat == 0)
                {
                    dTaxable = 0;
                    dTax = dTransAmt;
                }
                else
                {
                    dTax = m_dNoTax;
                    dTaxable = dTransAmt - dTax;
                    // With price 1500, vat 1000 and m_dNoTax 1000, dTaxable is 500. Since 500 -
                    // 1000 <= 0, dTax is dropped to 0 and no non-taxable amount is sent.
                    if (dTaxable <= 0)
                    {
                        dTax = 0;
                    }
                    else if ((dTaxable - dVat) <= 0)
                    {
                        dTax = 0;
                    }
                }
            }

            // Any negative amount is made positive here, so no minus sign ends up inside the
            // zero-padded fields below.
            dVat = Math.Abs(dVat);
            dTaxable = Math.Abs(dTaxable);
            dTax = Math.Abs(dTax);
            dTransAmt = Math.Abs(dTransAmt);
            switch (m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.ETC:
                    sText = "";
                    break;

                // Card approval layout: flag (2), installment (2), two blank flags, then total,
                // VAT, dTax and a zero exempt amount at nine digits each, a blank original date
                // (6), a blank original approval number (9) and the trailing "0001". PadLeft never
                // truncates, so a longer value shifts every later field.
                case PosVanCommonWindow.VanRequestType.CARD_APP:
                    // L	     기능FLAG	2    20    a1-a5	 //default값은 a1  
                    //   	VAN사전행 코드	2    22    default 공백 

                    //   	일반거래      	1     
                    //   	에스크로거래여부 	1	default 공백
                    sText = "";                    
                    #region "=-거래구분-="
                    // When POS_KcpSelfPrint is set the function flag is sent in upper case ("A1");
                    // otherwise it is sent in lower case ("a1"). The other request types follow
                    // the same case rule.
                    if(!GVar.POS_KcpSelfPrint)
                    {
                        sText += "a1";
                    }
                    else
                    {
                        sText += "A1";
                    }
                    #endregion

                    // C	     할부	    2	    00	default 값은 일시불

                    sText += m_dbRowVanIn["allot"].ToString().PadLeft(2, '0');

                    // C	     가맹점구분	1	    default 공백
                    //  	거래상세구분	1      default 공백

                    sText += " ";
                    sText += " ";

                    // R    거래금액	9	    (항상 VAT 포함금액)

                    sText += dTransAmt.ToString().PadLeft(9, '0');                    

                    //   	부가세     	9     999999999 default 값은 자동계산(과세금액 * 10%) 

                    sText += dVat.ToString().PadLeft(9, '0');

                    // C	     과세금액	9     default 공백
                    sText += dTax.ToString().PadLeft(9, '0');

                    //   	면세금액	9     default 공백
                    sText += dDutyExempt.ToString().PadLeft(9, '0');

                    //   	봉사료    	9	0 ~ 999999999  default 0

                    //   	원거래일자 	6     (승인번호입력 후 승인일자 유효성 체크)  
                    sText += " ".PadLeft(6, ' ');


                    // V	     원승인번호      9      (원거래 승인번호)
                    sText += " ".PadLeft(9, ' ');

                    //   	할부개월수      2      default 공백
                    sText += "0001";
                    #endregion

                    break;

                // Card cancellation uses the same positions as approval, with two differences:
                // both tax slots are zero, and the original date and approval number fill the last
                // two variable fields.
                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:

                    // L	     기능FLAG	2    20    b1	 //confirm executed b1
                    //   	VAN사전행 코드	2    22    default 공백 

                    //   	일반거래      	1     
                    //   	에스크로거래여부 	1	default 공백

                    sText = "";

                    #region "=-거래구분-="
                    // "b1" or "B1" follows the same self-print case rule as the approval flag.
                    if (!GVar.POS_KcpSelfPrint)
                    {
                        sText += "b1";
                    }
                    else
                    {
                        sText += "B1";
                    }
                    #endregion

                    // C	     할부	    2	    00	default 값은 일시불
                    sText += m_dbRowVanIn["allot"].ToString().PadLeft(2, '0');

                    // C	     가맹점구분    1      default 공백
                    //  	거래상세구분  1      default 공백

                    sText += " ";
                    sText += " ";

                    // R    거래금액	9	    (항상 VAT 포함금액)           

                    sText += dTransAmt.ToString().PadLeft(9, '0');
                    // VAT follows the total at nine digits, just as in the approval layout.
                    sText += dVat.ToString().PadLeft(9, '0');

                    // C	     과세금액	9     default 공백
                    sText += "0".PadLeft(9, '0');
                    //   	면세금액	9     default 공백                
                    sText += "0".PadLeft(9, '0');
                    //   	봉사료    	9	0 ~ 999999999  default 0

                    //   	원거래일자 	6     (승인번호입력 후 승인일자 유효성 체크)            

                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');

                    // V	     원승인번호      9      (원거래 승인번호)

                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(9, ' ');

                    //   	할부개월수      2      default 공백
                    sText += "0001";
                    
                    break;

                // Cash receipt approval. The installment slot is " ".PadLeft(2, '0'), which yields
                // "0" followed by a space. The raw cashtype text follows with no width check, so
                // anything longer than one character shifts the rest of the message.
                case PosVanCommonWindow.VanRequestType.CASH_APP:

                    // L	     기능FLAG	2    20    c1	 //confirm executed b1
                    //   	VAN사전행 코드	2    22    default 공백 

                    //   	일반거래      	1     
                    //   	에스크로거래여부 	1	default 공백

                    sText = "";

                    #region "=-거래구분-="
                    // "c1" or "C1", chosen by the same self-print rule.
                    if (!GVar.POS_KcpSelfPrint)
                    {
                        sText += "c1";
                    }
                    else
                    {
                        sText += "C1";
                    }
                    #endregion

                    // C	     할부	    2	    00	default 값은 일시불
                    sText += " ".PadLeft(2, '0');

                    // C	     가맹점구분    1      default 공백
                    sText += m_dbRowVanIn["cashtype"].ToString();
                    // C	     거래상세구분  1 

                    sText += " ";

                    // R     거래금액	9	    (항상 VAT 포함금액)       

                    sText += dTransAmt.ToString().PadLeft(9, '0');
                    // VAT is written at nine digits, right after the total.
                    sText += dVat.ToString().PadLeft(9, '0');

                    // Unlike the cash cancellation, which sends zeros here, cash approval sends
                    // the computed dTax in the taxable slot.
                    sText += dTax.ToString().PadLeft(9, '0');

                    sText += "0".PadLeft(9, '0');

                    //   	원거래일자 	6     (승인번호입력 후 승인일자 유효성 체크)   
                    sText += " ".PadLeft(6, ' ');


                    // V	     원승인번호      9      (원거래 승인번호)
                    sText += " ".PadLeft(9, ' ');

                    //   	할부개월수      2      default 공백
                    sText += "0001";

                    break;

                // Cash receipt cancellation has the approval's leading fields with flag d1/D1. It
                // zeroes both tax slots and sends the original date and approval number.
                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:
                    // L	     기능FLAG	2    20    c1	 //confirm executed b1
                    //   	VAN사전행 코드	2    22    default 공백 

                    //   	일반거래      	1     
                    //   	에스크로거래여부 	1	default 공백

                    sText = "";

                    #region "=-거래구분-="
                    if (!GVar.POS_KcpSelfPrint)
                    {
                        sText += "d1";
                    }
                    else
                    {
                        sText += "D1";
                    }
                    #endregion

                    // C	     할부	    2	    00	default 값은 일시불
                    sText += " ".PadLeft(2, '0');

                    // C	     가맹점구분    1      default 공백
                    sText += m_dbRowVanIn["cashtype"].ToString();
                    //  	거래상세구분  1      default 공백                                

                    sText += " ";                  

                    // R    거래금액	9	    (항상 VAT 포함금액)                     
                    sText += dTransAmt.ToString().PadLeft(9, '0');
                    // VAT is written at nine digits, right after the total.
                    sText += dVat.ToString().PadLeft(9, '0');

                    // C	     과세금액	9     default 공백
                    sText += "0".PadLeft(9, '0');
                    //   	면세금액	9     default 공백
                    sText += "0".PadLeft(9, '0');

                    //   	원거래일자 	6     (승인번호입력 후 승인일자 유효성 체크)

                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');


                    // V	     원승인번호      9      (원거래 승인번호)
                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(9, ' ');

                    //   	할부개월수      2      default 공백
                    sText += "0001";

                    break;
            }

            return sText;
        }

        #endregion

        #region "=-KS_IC_TEXT-="

        /// <summary>
        /// Builds a framed request: control-character prefix, a fixed header, a block of blank
        /// fields, a field separator, the amount block, 163 blanks, a sign flag and the suffix.
        /// When every value fits its width, each layout comes to 452 characters.
        /// </summary>
        private static string KS_IC_TEXT()
        {
            string sText = string.Empty;
            string prefix = string.Empty;
            string PREFIX;
            string SUFFIX;
            string FILLER;
            string RESERVED;
            // A 37-character blank block. For cash type "3" it is replaced by a fixed 11-character
            // value followed by 26 spaces, which keeps the block at 37 characters.
            string FILLER_CASH = " ".PadLeft(37, ' ');
            bool bSign = true;

            double dVat = 0.0d; //부가세
            double dTaxable = 0.0d; //과세공급가액
            double dTax = 0.0d;
            double dTransAmt = 0.0d;

            // ASCII 2 (STX) opens the message.
            PREFIX = Convert.ToChar(2).ToString();

            // ASCII 3 (ETX) followed by a carriage return closes the message.
            SUFFIX = Convert.ToChar(3).ToString() + Convert.ToChar(13).ToString();

            // ASCII 28 (FS) separates the header block from the amount block.
            FILLER = Convert.ToChar(28).ToString();

            // The flag defaults to true, which writes a blank in the sign position. Only the card
            // branches below can turn it off.
            bSign = true;

            #region "=-결제정보-="
            //결제정보
            if (m_dbRowVanIn["vat"].ToString() == "" || m_dbRowVanIn["vat"].ToString() == "-1")
            {
                dVat = 0;
            }
            else
            {
                dVat = double.Parse(m_dbRowVanIn["vat"].ToString());
            }

            dTransAmt = double.Parse(m_dbRowVanIn["price"].ToString());

            // Same split as KS_KCP_TEXT: with no m_dNoTax the whole price counts as taxable, with
            // vat 0 the whole price is non-taxable, and otherwise m_dNoTax is taken out and then
            // dropped to 0 if too little remains.
            if (m_dNoTax == 0)
            {
                dTax = 0;
                dTaxable = dTransAmt;
            }
            else
            {
                if (dVat == 0)
                {
                    dTaxable = 0;
                    dTax = dTransAmt;
                }
                else
                {
                    dTax = m_dNoTax;
                    dTaxable = dTransAmt - dTax;
                    if (dTaxable <= 0)
                    {
                        dTax = 0;
                    }
                    else if ((dTaxable - dVat) <= 0)
                    {
                        dTax = 0;
                    }
                }
            }

            dVat = Math.Abs(dVat);
            // Unlike the KS_KCP layout, this one subtracts VAT from the taxable amount. Price
            // 11000 with vat 1000 and no m_dNoTax gives dTaxable 11000 - 1000 = 10000.
            dTaxable = Math.Abs(dTaxable) - Math.Abs(dVat);
            dTax = Math.Abs(dTax);
            dTransAmt = Math.Abs(dTransAmt);
            #endregion
            switch (m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.ETC:                
                    sText = "";
                    break;

                case PosVanCommonWindow.VanRequestType.CARD_APP:
                    // Signature waiver applies only when POS_NoSign is on and the amount, already
                    // made positive, is at most 50000. So 50000 sends "X" and 50001 sends a blank.
                    if (GVar.POS_NoSign)
                    {
                        if (dTransAmt <= 50000)
                        {
                            bSign = false;
                        }
                        else
                        {
                            bSign = true;
                        }
                    }
                    else
                    {
                        bSign = true;
                    }
                    break;

                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:
                    if (GVar.POS_NoSign)
                    {
                        if (dTransAmt <= 50000)
                        {
                            bSign = false;
                        }
                        else
                        {
                            bSign = true;
                        }
                    }
                    else
                    {
                        bSign = true;
                    }
                    break;

                case PosVanCommonWindow.VanRequestType.CASH_APP:
                    bSign = true;

                    // Cash type "3" swaps in the fixed 37-character block. Its cash-purpose code
                    // in the amount block still falls through to the default "00" or "10".
                    if (m_dbRowVanIn["cashtype"].ToString() == "3")
                    {
                        FILLER_CASH = "01000001234" + " ".PadLeft(37 - 11, ' ');
                    }
                    break;

                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:
                    bSign = true;

                    if (m_dbRowVanIn["cashtype"].ToString() == "3")
                    {
                        FILLER_CASH = "01000001234" + " ".PadLeft(37 - 11, ' ');
                    }
                    break;
            }

            // The terminal number fills a 10-character header slot (37 - 27).
            RESERVED = GVar.POS_TerminalNo;

            // It is padded with leading spaces to 10 characters. A longer terminal number is not
            // cut and pushes every later field right.
            RESERVED = RESERVED.PadLeft(37 - 27, ' ');

            // Second pass: the branches above only set the sign flag and cash block, and this
            // switch writes the message.
            switch(m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.ETC:
                    sText = "";
                    break;

                // Card approval: company code "IC", version "01", message type "0200", print flag
                // "N".
                case PosVanCommonWindow.VanRequestType.CARD_APP:
                    // L     STX
                    // L     'IC' - COMPANY
                    // L     '01' - MESSAGE_VERSION
                    // L     '0200'- MESSAGE_TYPE ;           
                    // L     'N' - PRINT_FLAG

                    // N     'COMPANY-TERMINAL번호' - AREA CODE
                    // L     ' 4' - NETWORK_CODE
                    // N     '000000000000' - 거래번호


                    // L     ' ' - CARD_READER_TYPE
                    // L     ' ' - CARD_READER_INFO
                    // L     ' ' - CARD_OPR_CODE
                    // L     ' ' - MAG_DATA
                    // L     ' ' - MAG_SETTLE_INFO
                    // L     ' ' - CARD_SEQ_NUM
                    // L     ' ' - ICC_DATA
                    // L     ' ' - ENCRYPT_TYPE
                    // L     ' ' - TRACK_ENC_INFO

                    // L     FS
                    // L     ' '.ljust(27,' ').' 37 

                    // N     거래구분 30 : 승인
                    // N     할부개월수 
                    // N     거래금액
                    // N     봉사료
                    // N     부가세
                    // N     과세물품가액
                    // N     비과세
                    // L     원거래일자    
                    // L     원승인번호
                    // L     VAN사 거래번호

                    // R     'C' - FILLER
                    // R     KSNET사용

                    // L     ' ' - MATCH_NO
                    // L     "Y" - TAX_FLAG
                    // N     RESERVED

                    // N     Y : 서명수집, 개인 log파일 생성 
                    // N     N : 로그수집

                    // L     ETX
                    // L     CR

                    sText = "";
                    sText += PREFIX; 
                    sText += "IC";
                    sText += "01";
                    sText += "0200";                    
                    sText += "N";

                    // After the 10-character terminal slot come a 4-character blank, a 12-zero
                    // transaction number and 114 characters of blank card-reader fields
                    // (1+20+20+1+16+16+40).
                    sText += RESERVED;
                    sText += " ".PadLeft(4, ' ');
                    sText += "0".PadLeft(12, '0');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(40, ' ');

                    // Either the 37 blanks or, for cash type "3", the fixed cash block.
                    sText += FILLER_CASH;

                    // The separator marks the start of the amount block.
                    sText += FILLER;
                    // Installment, zero-padded to 2 characters; a value of "3" becomes "03".
                    sText += m_dbRowVanIn["allot"].ToString().PadLeft(2, '0');
                    // The total amount is sent as 12 digits.
                    sText += dTransAmt.ToString().PadLeft(12, '0');
                    // The service-charge slot is always sent as 12 zeros.
                    sText += "0".PadLeft(12, '0');
                    // VAT is sent as 12 digits.
                    sText += dVat.ToString().PadLeft(12, '0');

                    // Taxable amount (already net of VAT) and then the non-taxable amount, each as
                    // 12 digits.
                    sText += dTaxable.ToString().PadLeft(12, '0');
                    sText += dTax.ToString().PadLeft(12, '0');
                    // Blank 2- and 16-character slots, then the 12-character approval-number and
                    // 6-character date slots, both left blank for an approval.
                    sText += " ".PadLeft(2, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(12, ' ');
                    sText += " ".PadLeft(6, ' ');


                    // prefix is an empty string, so this writes exactly 163 spaces.
                    sText += prefix.PadLeft(163, ' ');

                    // A blank requests a signature; "X" marks the waiver decided above.
                    if (bSign == true)
                    {
                        sText += " ";
                    }
                    else
                    {
                        sText += "X";
                    }

                    // ETX and CR close the message.
                    sText += SUFFIX;
                    break;

                // Card cancellation uses message type "0420" and copies the approval layout up to
                // the last two variable slots, which carry the original approval number and date.
                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:
                    // L     STX
                    // L     'IC' - COMPANY
                    // L     '01' - MESSAGE_VERSION
                    // L     '0420'- MESSAGE_TYPE ;
                    // L     'N' - PRINT_FLAG
                  
                    // N     'COMPANY-TERMINAL번호' - AREA CODE
                    // L     ' 4' - NETWORK_CODE
                    // N     '000000000000' - 거래번호


                    // L     ' ' - CARD_READER_TYPE
                    // L     ' ' - CARD_READER_INFO
                    // L     ' ' - CARD_OPR_CODE
                    // L     ' ' - MAG_DATA
                    // L     ' ' - MAG_SETTLE_INFO
                    // L     ' ' - CARD_SEQ_NUM
                    // L     ' ' - ICC_DATA
                    // L     ' ' - ENCRYPT_TYPE
                    // L     ' ' - TRACK_ENC_INFO

                    // L     FS
                    // L     ' '.ljust(27,' ').' 37 

                    // N     거래구분 31 : 취소
                    // N     할부개월수 
                    // N     거래금액
                    // N     봉사료
                    // N     부가세
                    // N     과세물품가액
                    // N     비과세
                    // L     원거래일자    
                    // L     원승인번호
                    // L     VAN사 거래번호

                    // R     'C' - FILLER
                    // R     KSNET사용

                    // L     ' ' - MATCH_NO
                    // L     "Y" - TAX_FLAG
                    // N     RESERVED

                    // N     Y : 서명수집, 개인 log파일 생성 
                    // N     N : 로그수집

                    // L     ETX
                    // L     CR

                    sText = "";
                    sText += PREFIX;
                    sText += "IC";
                    sText += "01";
                    sText += "0420";
                    sText += "N";       //N:Print F:print       S:shop copy

                    sText += RESERVED;
                    sText += " ".PadLeft(4, ' ');
                    sText += "0".PadLeft(12, '0');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(40, ' ');

                    sText += FILLER_CASH;

                    sText += FILLER;
                    sText += m_dbRowVanIn["allot"].ToString().PadLeft(2, '0');
                    sText += dTransAmt.ToString().PadLeft(12, '0');
                    sText += "0".PadLeft(12, '0');
                    sText += dVat.ToString().PadLeft(12, '0');

                    sText += dTaxable.ToString().PadLeft(12, '0');
                    sText += dTax.ToString().PadLeft(12, '0');
                    sText += " ".PadLeft(2, ' ');
                    sText += " ".PadLeft(16, ' ');
                    // The original approval number is left-aligned in 12 characters. The original
                    // date comes after it, reduced from its dashed form to yyMMdd by dropping the
                    // dashes and the first two characters. A date shorter than 8 characters
                    // without dashes makes Substring throw.
                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(12, ' ');
                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');
                    sText += prefix.PadLeft(163, ' ');

                    if (bSign == true)
                    {
                        sText += " ";
                    }
                    else
                    {
                        sText += "X";
                    }
                    sText += SUFFIX;
                    break;

                // Cash receipt approval uses company code "HK" and message type "0200". Where the
                // card layout puts the installment, this one puts a 2-character purpose code.
                case PosVanCommonWindow.VanRequestType.CASH_APP:
                    // L     STX
                    // L     'HK' - COMPANY
                    // L     '01' - MESSAGE_VERSION
                    // L     '0200'- MESSAGE_TYPE ;
                    // L     'N' - PRINT_FLAG                                
                    // N     'COMPANY-TERMINAL번호' - AREA CODE
                    // L     ' 4' - NETWORK_CODE
                    // N     '000000000000' - 거래번호


                    // L     ' ' - CARD_READER_TYPE
                    // L     ' ' - CARD_READER_INFO
                    // L     ' ' - CARD_OPR_CODE
                    // L     ' ' - MAG_DATA
                    // L     ' ' - MAG_SETTLE_INFO
                    // L     ' ' - CARD_SEQ_NUM
                    // L     ' ' - ICC_DATA
                    // L     ' ' - ENCRYPT_TYPE
                    // L     ' ' - TRACK_ENC_INFO

                    // L     FS
                    // L     ' '.ljust(27,' ').' 37 

                    // N     거래구분 00: 소득공제, 01 : 지출증빙

                    // N     거래구분 30 : 승인
                    // N     할부개월수 
                    // N     거래금액
                    // N     봉사료
                    // N     부가세
                    // N     과세물품가액
                    // N     비과세
                    // L     원거래일자    
                    // L     원승인번호
                    // L     VAN사 거래번호
                    // L     FILLER

                    // N     사용자정보
                    // R     'C' - FILLER
                    // R     KSNET사용

                    // L     ' ' - MATCH_NO
                    // L     "Y" - TAX_FLAG
                    // N     RESERVED

                    // N     Y : 서명수집, 개인 log파일 생성 
                    // N     N : 로그수집

                    // L     ETX
                    // L     CR

                    sText = "";
                    sText += PREFIX;
                    sText += "HK";
                    sText += "01";
                    sText += "0200";                    
                    sText += "N";
                    
                    sText += RESERVED;
                    sText += " ".PadLeft(4, ' ');
                    sText += "0".PadLeft(12, '0');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(40, ' ');

                    sText += FILLER_CASH;

                    sText += FILLER;
                    // Cash type "1" sends "00", "2" sends "01", and any other value, including
                    // "3", falls back to "00".
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sText += "00";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "01";
                    }
                    else
                    {
                        sText += "00";
                    }
                    sText += dTransAmt.ToString().PadLeft(12, '0');
                    sText += "0".PadLeft(12, '0');
                    sText += dVat.ToString().PadLeft(12, '0');

                    sText += dTaxable.ToString().PadLeft(12, '0');
                    sText += dTax.ToString().PadLeft(12, '0');
                    sText += " ".PadLeft(2, ' ');
                    sText += " ".PadLeft(16, ' ');
                    // Approval leaves the 12-character original approval number and 6-character
                    // original date slots blank.
                    sText += " ".PadLeft(12, ' ');
                    sText += " ".PadLeft(6, ' ');
                    sText += prefix.PadLeft(163, ' ');

                    if (bSign == true)
                    {
                        sText += " ";
                    }
                    else
                    {
                        sText += "X";
                    }
                    sText += SUFFIX;
                    break;

                // Cash receipt cancellation uses "HK" with "0420". It carries the purpose codes
                // "10"/"11" in place of "00"/"01" and fills in the original approval number and
                // date.
                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:
                    // L     STX
                    // L     'HK' - COMPANY
                    // L     '01' - MESSAGE_VERSION
                    // L     '0420'- MESSAGE_TYPE ;
                    // L     'N' - PRINT_FLAG  
                    // N     'COMPANY-TERMINAL번호' - AREA CODE
                    // L     ' 4' - NETWORK_CODE
                    // N     '000000000000' - 거래번호


                    // L     ' ' - CARD_READER_TYPE
                    // L     ' ' - CARD_READER_INFO
                    // L     ' ' - CARD_OPR_CODE
                    // L     ' ' - MAG_DATA
                    // L     ' ' - MAG_SETTLE_INFO
                    // L     ' ' - CARD_SEQ_NUM
                    // L     ' ' - ICC_DATA
                    // L     ' ' - ENCRYPT_TYPE
                    // L     ' ' - TRACK_ENC_INFO

                    // L     FS
                    // L     ' '.ljust(27,' ').' 37 

                    // N     거래구분 10: 소득공제 ,// 원거래 소득공제인 현금영수증 비현금거래는 원거래7->31 
                    // 11 : 지출증빙  // 원거래 지출증빙인 현금영수증 비현금거래는 원거래8->30 

                    // N     거래구분 31 : 취소
                    // N     할부개월수 
                    // N     거래금액
                    // N     봉사료
                    // N     부가세
                    // N     과세물품가액
                    // N     비과세
                    // L     원거래일자    
                    // L     원승인번호
                    // L     VAN사 거래번호
                    // L     FILLER

                    // N     사용자정보
                    // R     'C' - FILLER
                    // R     KSNET사용

                    // L     ' ' - MATCH_NO
                    // L     "Y" - TAX_FLAG
                    // N     RESERVED

                    // N     Y : 서명수집, 개인 log파일 생성 
                    // N     N : 로그수집

                    // L     ETX
                    // L     CR

                    sText = "";
                    sText += PREFIX;
                    sText += "HK";
                    sText += "01";
                    sText += "0420";                    
                    sText += "N";

                    sText += RESERVED;
                    sText += " ".PadLeft(4, ' ');
                    sText += "0".PadLeft(12, '0');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(20, ' ');
                    sText += " ".PadLeft(1, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(16, ' ');
                    sText += " ".PadLeft(40, ' ');
                    sText += FILLER_CASH;

                    sText += FILLER;
                    // Cash type "1" sends "10", "2" sends "11", and anything else falls back to
                    // "10".
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sText += "10";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "11";
                    }
                    else
                    {
                        sText += "10";
                    }
                    sText += dTransAmt.ToString().PadLeft(12, '0');
                    sText += "0".PadLeft(12, '0');
                    sText += dVat.ToString().PadLeft(12, '0');

                    sText += dTaxable.ToString().PadLeft(12, '0');
                    sText += dTax.ToString().PadLeft(12, '0');
                    sText += " ".PadLeft(2, ' ');
                    sText += " ".PadLeft(16, ' ');
                    // The approval number is left-aligned in 12 characters, and the date is
                    // written in yyMMdd form right after it.
                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(12, ' ');

                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');

                    sText += prefix.PadLeft(163, ' ');

                    if (bSign == true)
                    {
                        sText += " ";
                    }
                    else
                    {
                        sText += "X";
                    }
                    sText += SUFFIX;
                    break;
            }
            return sText;
        }
        #endregion

        #region "=-KICC_KCP_TEXT-="
        /// <summary>
        /// Builds a space-padded request of 107 characters when every value fits: code, "A", 40
        /// blanks, a 2-character purpose or installment, 18 characters of date and approval number,
        /// then price, a zero service charge and VAT in 8 characters each, and 20 trailing blanks.
        /// </summary>
        private static string KICC_KCP_TEXT()
        {
            //KICC는 부가세 포함금액이 전문에 들어간다
            string sText = string.Empty;

            string strVAT = string.Empty;
            string sTaxable = string.Empty; //과세공급가액
            // Empty or -1 VAT becomes the string "0". Otherwise the raw vat text is kept and later
            // padded as written.
            if (m_dbRowVanIn["vat"].ToString() == "" || m_dbRowVanIn["vat"].ToString() == "-1")
            {
                strVAT = "0";
                sTaxable = m_dbRowVanIn["price"].ToString();
            }
            else
            {
                strVAT = m_dbRowVanIn["vat"].ToString();
                // Both columns are parsed with the current culture, so a non-numeric vat or price
                // throws here before any text is built.
                double iPrice = Double.Parse(m_dbRowVanIn["price"].ToString()) - Double.Parse(strVAT);
                sTaxable = iPrice.ToString();
            }

            switch (m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.ETC:
                    sText = "";
                    break;

                case PosVanCommonWindow.VanRequestType.CARD_APP:
                    // L     'D1'        //default - D1
                    // L     'A'         //default - default값은 A

                    // L     '%총 6자리 구성.'

                    //   	IC카드 전단 사인.

                    //   	결제  사인

                    // L     ' '

                    // L     ' '
                    // L     ' '

                    //   	할부개월수 

                    //   	거래일시. 미필수

                    //   	승인번호 미필수?

                    // R     '결제금액' - 거래금액

                    // N     '봉사료' - (반드시 0으로 넘긴다)
                    // R     '부가세'

                    // L     ' '
                    sText = "";
                    #region "=-거래구분-="
                    // "D1" marks a card approval in this layout. The cancellation uses "D4".
                    sText += "D1";
                    #endregion

                    #region "=-기타-="
                    sText += "A";
                    #endregion

                    // L     '%총 40자리 구성.'
                    sText += " ".PadLeft(40, ' ');

                    // C	     할부	    2	    00	default 값은 일시불
                    sText += m_dbRowVanIn["allot"].ToString().PadLeft(2, '0');

                    // C	     거래일시	12     현재날짜시간  
                    sText += " ".PadLeft(6, ' ');

                    // These twelve blanks and the six before them leave the date and
                    // approval-number slots empty for an approval. The cancellation puts the
                    // original yyMMdd date and approval number in the same 18 characters.
                    sText += " ".PadLeft(12, ' ');

                    // R    거래금액	9	    (항상 VAT 포함금액)

                    sText += m_dbRowVanIn["price"].ToString().PadLeft(8, ' ');
                    // "0" padded with spaces to 8 characters gives seven spaces and then "0", not
                    // eight zeros.
                    sText += "0".PadLeft(8, ' ');

                    // R     '부가세'
                    sText += strVAT.PadLeft(8, ' ');

                    // Twenty trailing blanks bring the message to its full length.
                    sText += " ".PadLeft(20, ' ');

                    break;

                // Card cancellation. Unlike the approval, it sends the absolute price and VAT, so
                // a negative price or VAT still goes out without a sign.
                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:
                    // L     'D4'        //default - D4
                    // L     'A'         //default - default값은 A

                    // L     '%총 40자리 구성.'

                    // L     '할부개월수'


                    // L     '원거래일자'

                    //   	원승인번호

                    // R     '결제금액' - 거래금액

                    // N     '봉사료' - (반드시 0으로 넘긴다)

                    // R     '부가세'

                    // L     ' '
                    sText = "";
                    #region "=-거래구분-="
                    sText += "D4";
                    #endregion

                    #region "=-기타-="
                    sText += "A";
                    #endregion

                    // L     '%총 40자리 구성.'
                    sText += " ".PadLeft(40, ' ');

                    // C	     할부	    2	    00	default 값은 일시불

                    sText += m_dbRowVanIn["allot"].ToString().PadLeft(2, '0');

                    // C	   원거래일자	  6     (승인번호입력 후 승인일자 유효성 체크)
                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');

                   

                    // V	     원승인번호      12      (원거래 승인번호)
                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(12, ' ');

                    // R    거래금액	9	    (항상 VAT 포함금액)
                    sText += Math.Abs((double)m_dbRowVanIn["price"]).ToString().PadLeft(8, ' ');
                    // The service-charge slot holds seven spaces and "0".
                    sText += "0".PadLeft(8, ' ');

                    // R     '부가세'
                    sText += Math.Abs(double.Parse(strVAT)).ToString().PadLeft(8, ' ');

                    // Twenty trailing blanks, as in the approval layout.
                    sText += " ".PadLeft(20, ' ');

                    break;

                case PosVanCommonWindow.VanRequestType.CASH_APP:
                    // L     'CB11'      //default - CB11
                    // L     'A'         //default - default값은 A

                    // L     '%총 40자리 구성.' 

                    // N     '발급용도'  -  00 소득공제용 / 01 지출증빙용

                    // L     ' '


                    // L     ' '

                    // L     ' '
                    // L     
                    // L     ' '

                    // R     '결제금액' - 거래금액

                    // L     '0' - (반드시 0으로 넘긴다)

                    // R     '부가세'

                    // L     ' '
                    sText = "";
                    #region "=-거래구분-="
                    // Cash types "1" and "2" send code "B1". Any other value, including an empty
                    // one, sends "B3".
                    if (m_dbRowVanIn["cashtype"].ToString() == "1" || m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "B1";
                    }
                    else
                    {
                        sText += "B3";
                    }
                    #endregion

                    #region "=-기타-="
                    sText += "A";
                    #endregion

                    // L     '%총 40자리 구성.'
                    sText += " ".PadLeft(40, ' ');

                    // Purpose "00" for cash type "1" and "01" for "2". Any other type leaves two
                    // spaces, so the field stays 2 characters wide.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sText += "00";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "01";
                    }
                    else
                    {
                        sText += " ".PadLeft(2, ' ');
                    }

                    // C	     거래일시	12     현재날짜시간  
                    sText += " ".PadLeft(6, ' ');

                    sText += " ".PadLeft(12, ' ');

                    // R    거래금액	9	    (항상 VAT 포함금액)

                    sText += m_dbRowVanIn["price"].ToString().PadLeft(8, ' ');
                      
					// The service-charge slot is written the same way as for cards.
					sText += "0".PadLeft(8, ' ');

                    // R     '부가세'
                    sText += strVAT.PadLeft(8, ' ');

                    sText += " ".PadLeft(20, ' ');

                    break;

                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:
                    // L     'CB21'      //default - CB21
                    // L     'A'         //default - default값은 A

                    // L     '%총 40자리 구성.' 

                    // N     '발급용도'  -  00 소득공제용 / 01 지출증빙용

                    // L     ' '


                    // L     ' '                    

                    //   	원거래일자 	6     (승인번호입력 후 승인일자 유효성 체크)

                    //   	원승인번호
                    // L     ' '

                    // R     '결제금액' - 거래금액

                    // L     '0' - (반드시 0으로 넘긴다)

                    // R     '부가세'

                    // L     ' '
                    sText = "";
                    #region "=-거래구분-="
                    // Cancellation codes mirror the approval: "B2" for cash types "1" and "2", and
                    // "B4" otherwise.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1" || m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "B2";
                    }
                    else
                    {
                        sText += "B4";
                    }
                    #endregion

                    #region "=-기타-="
                    sText += "A";
                    #endregion

                    // L     '%총 40자리 구성.'
                    sText += " ".PadLeft(40, ' ');

                    // The purpose code follows the same mapping as the cash approval.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sText += "00";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "01";
                    }
                    else
                    {
                        sText += " ".PadLeft(2, ' ');
                    }

                    // The original date in yyMMdd form takes the 6-character slot that approval
                    // leaves blank.
                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');
                    
                    // The original approval number is left-aligned in 12 characters.
                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(12, ' ');

                    // R    거래금액	9	    (항상 VAT 포함금액)
                    sText += Math.Abs((double)m_dbRowVanIn["price"]).ToString().PadLeft(8, ' ');
                    // The service-charge slot is written the same way as for the other layouts.
                    sText += "0".PadLeft(8, ' ');

                    // R     '부가세'
                    sText += Math.Abs(double.Parse(strVAT)).ToString().PadLeft(8, ' ');

                    sText += " ".PadLeft(20, ' ');

                    break;
            }

            return sText;
        }
        #endregion

        #region "=-KICC_IC_TEXT-="

        /// <summary>
        /// Builds a caret-delimited request in which every field, including the last, ends with
        /// "^". Each of the four layouts produces 13 fields, with "30" in the twelfth and a VAT
        /// marker in the thirteenth, so positions line up across request types.
        /// </summary>
        private static string KICC_IC_TEXT()
        {
            string sText = string.Empty;

            string strVAT = string.Empty;
            string sTaxable = string.Empty; //과세공급가액

            
            // Same VAT rule as KICC_KCP_TEXT: an empty or -1 vat column becomes "0". Otherwise the
            // raw vat text is used.
            if (m_dbRowVanIn["vat"].ToString() == "" || m_dbRowVanIn["vat"].ToString() == "-1")
            {
                strVAT = "0";
                sTaxable = m_dbRowVanIn["price"].ToString();
            }
            else
            {
                strVAT = m_dbRowVanIn["vat"].ToString();
                double iPrice1 = Double.Parse(m_dbRowVanIn["price"].ToString()) - Double.Parse(strVAT);
                sTaxable = iPrice1.ToString();
            }

            switch (m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.ETC:
                    sText = "";
                    break;

                case PosVanCommonWindow.VanRequestType.CARD_APP:
                    // L     'D1'        //default - D1

                    // R     '결제금액' - 거래금액

                    //   	할부개월수 

                    sText = "";

                    // Field 1 is the request code, and field 2 below is left empty.
                    sText += "D1^";
                    sText += String.Format("{0}^", "");

                    // Field 3 is the raw price text. No padding or sign removal is applied on
                    // approval.
                    sText += String.Format("{0}^", m_dbRowVanIn["price"].ToString());

                    // C	     할부	    2	    00	default 값은 일시불
                    sText += String.Format("{0}^", m_dbRowVanIn["allot"].ToString().PadLeft(2, '0'));

                    // Fields 5 to 11 are empty, because an approval has no original date or
                    // approval number.
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += "30^";

                    // This is a string comparison, so only the exact text "0" sends "F". A vat
                    // stored as "0.0" would send "M0.0".
                    if (strVAT == "0")
                    {
                        sText += "F^";
                    }
                    else
                    {                        
                        sText += "M" + strVAT  + "^";
                    }


                    break;

                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:
                    // L     'D4'        //default - D4

                    // R     '결제금액' - 거래금액

                    // L     '할부개월수'

                    // L     '원거래일자'

                    //   	원승인번호

                    sText = "";

                    // Card cancellation has the same 13 fields as approval. Fields 5 and 6 carry
                    // the original yyMMdd date and the approval number, which here is padded with
                    // leading spaces to 12 characters, unlike the right-padded form in
                    // KICC_KCP_TEXT.
                    sText += "D4^";
                    sText += String.Format("{0}^", "");

                    // The cast unboxes the column value, so price must be stored as a double or an
                    // InvalidCastException is thrown.
                    sText += String.Format("{0}^", Math.Abs((double)m_dbRowVanIn["price"]).ToString());

                    // C	     할부	    2	    00	default 값은 일시불
                    sText += String.Format("{0}^",m_dbRowVanIn["allot"].ToString().PadLeft(2, '0'));

                    // C	   원거래일자	  6     (승인번호입력 후 승인일자 유효성 체크)

                    sText += String.Format("{0}^", m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' '));

                    // V	     원승인번호      12      (원거래 승인번호)

                    sText += String.Format("{0}^", m_dbRowVanIn["agreeno"].ToString().PadLeft(12, ' '));

                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");

                    sText += "30^";
                    if (strVAT == "0")
                    {
                        sText += "F^";
                    }
                    else
                    {
                        // VAT goes out without a sign after the M marker.
                        sText += "M" + Math.Abs(double.Parse(strVAT)).ToString() + "^";
                    }

                    break;

                case PosVanCommonWindow.VanRequestType.CASH_APP:
                    // L     'B1'        //default - B1

                    // N     '발급용도'  -  00 소득공제용 / 01 지출증빙용

                    // R     '결제금액' - 거래금액

                    sText = "";

                     #region "=-거래구분-="
                    // Same code mapping as the text layout: "B1" for cash types "1" and "2", and
                    // "B3" otherwise.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1" || m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "B1^";
                    }
                    else
                    {
                        sText += "B3^";
                    }
                    #endregion
                    // Field 2 is the purpose code.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sText += "00^";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "01^";
                    }
                    else
                    {
                        // An unknown cash type leaves field 2 empty rather than writing two
                        // spaces.
                        sText += "^";
                    }
                    // R    거래금액	9	    (항상 VAT 포함금액)
                    sText += m_dbRowVanIn["price"].ToString() + "^";

                    // Fields 4 to 11 are empty on a cash approval.
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    // Field 12 is "30", as in every other layout.
                    sText += "30^";
                    if (strVAT == "0")
                    {
                        sText += "F^";
                    }
                    else
                    {
                        sText += "M" + strVAT + "^";
                    }

                    break;

                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:
                    // L     'B2'        //default - B2

                    // N     '발급용도'  -  00 소득공제용 / 01 지출증빙용

                    // R     '결제금액' - 거래금액

                    //   	원거래일자 	6     (승인번호입력 후 승인일자 유효성 체크)

                    //   	원승인번호

                    sText = "";

                    #region "=-거래구분-="
                    // "B2" for cash types "1" and "2", and "B4" otherwise.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1" || m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "B2^";
                    }
                    else
                    {
                        sText += "B4^";
                    }
                    #endregion
                    // The purpose code follows the same mapping as the cash approval.
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sText += "00^";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sText += "01^";
                    }
                    else
                    {
                        sText += "^";
                    }

                    // R    거래금액	9	    (항상 VAT 포함금액)
                    sText += Math.Abs((double)m_dbRowVanIn["price"]).ToString() + "^";
                    // Field 4 stays empty, so the original date and approval number land in fields
                    // 5 and 6, as in the card cancellation.
                    sText += String.Format("{0}^", "");
                    // The original date in yyMMdd form; like the other builders, this throws when
                    // the date has fewer than 8 characters after the dashes are removed.
                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ') + "^";

                    // The original approval number is padded with leading spaces to 12 characters.
                    sText += m_dbRowVanIn["agreeno"].ToString().PadLeft(12, ' ') + "^";

                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    sText += String.Format("{0}^", "");
                    // Fields 7 to 11 are empty, then field 12 is "30".
                    sText += "30^";

                    if (strVAT == "0")
                    {
                        sText += "F^";
                    }
                    else
                    {
                        // VAT goes out without a sign after the M marker.
                        sText += "M" + Math.Abs(double.Parse(strVAT)).ToString() + "^";
                    }

                    break;
            }

            return sText;
        }
        #endregion

        #region "=-NICE_KCP_TEXT-="

        /// <summary>
        /// Builds a request whose fields are joined by ASCII 28 (FS) and mostly left unpadded. It
        /// uses its own split of the price into a VAT-inclusive taxable amount, a net-plus-exempt
        /// amount, the total and VAT.
        /// </summary>
        private static string NICE_KCP_TEXT()
        {
            string sText = string.Empty;

            double dVat = 0.0d; //부가세
            double dTaxable = 0.0d;
            double dTaxTmp = 0.0d;
            double dTransAmt = 0.0d;

            // ASCII 28 separates every field, and most layouts also end with one.
            char FS = Convert.ToChar(28);
            // Unlike the KS builders, price is parsed before VAT. An unparsable price throws
            // before the vat column is read.
            dTransAmt = double.Parse(m_dbRowVanIn["price"].ToString());

            #region "=-결제정보-="
            //결제정보
            if (m_dbRowVanIn["vat"].ToString() == "" || m_dbRowVanIn["vat"].ToString() == "-1")
            {
                dVat = 0.0d;
            }
            else
            {
                dVat = double.Parse(m_dbRowVanIn["vat"].ToString());
            }


            // Traces. Price 11000 with vat 0 gives dTaxTmp 11000 and dTaxable 0. Price 11000 with
            // vat 1000 and no m_dNoTax gives both 0, with vat 1000 sent alone. Price 15000, vat
            // 1000 and m_dNoTax 4000 give dTaxTmp 4000 and dTaxable 11000.
            if (m_dNoTax == 0)
            {
                if (dVat == 0)
                {
                    dTaxable = 0.0d;
                    dTaxTmp = 0.0d;
                    dTaxTmp = dTransAmt;

                }
                else
                {
                    
                    dTaxable = 0.0d;
                    dTaxTmp = 0.0d;
                }
            }
            else
            {
                if (dVat == 0)
                {
                    dTaxable = 0;
                    dTaxTmp = dTransAmt;
                }
                else
                {
                    // When a non-taxable amount and VAT are both present, the VAT field is sent as
                    // 0.
                    dTaxTmp = m_dNoTax;
                    dTaxable = dTransAmt - dTaxTmp;
                    dVat = 0;
                }
            }

            switch (m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.ETC:
                    sText = "";
                    break;

                case PosVanCommonWindow.VanRequestType.CARD_APP:

                    // Card approval: "D1", three separators, then installment padded on the right.
                    // "3" becomes "30", and an empty value becomes "00".
                    sText = "";
                    //결제
                    sText += "D1";

                    //FIELD SEPARATOR
                    sText += FS;

                    //암호화비율 - NICE의 파트너들은 신경쓰지 마세요.
                    sText += FS;

                    //예비필드
                    sText += FS;

                    //할부개월수 - 앞이 0으로 나와서 '00000080fff' 이렇게 처리됨.
                    sText += m_dbRowVanIn["allot"].ToString().PadRight(2, '0');
                    sText += FS;

                    //과세 (부가세포함) 금액
                    sText += dTaxTmp.ToString();
                    // Amounts are written with plain ToString and keep any minus sign on approval.
                    sText += FS;

                    //과세(부가세미포함)금액 + 면세금액
                    sText += dTaxable.ToString();
                    // The net-plus-exempt amount follows its separator.
                    sText += FS;

                    // 총거래금액
                    sText += dTransAmt.ToString();
                    // The total amount follows.
                    sText += FS;

                    //부가세
                    sText += dVat.ToString();
                    // VAT and then three empty spare fields close the message.
                    sText += FS;

                    //예비
                    sText += FS;

                    //예비
                    sText += FS;

                    //예비
                    sText += FS;

                    break;

                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:
                    // Card cancellation ("D2"). It writes absolute amounts and then the original
                    // approval number and date, instead of VAT and the spare fields.
                    sText = "";
                    //결제취소
                    sText += "D2";

                    //FIELD SEPARATOR
                    sText += FS;

                    //암호화비율 - NICE의 파트너들은 신경쓰지 마세요.
                    sText += FS;

                    //예비필드
                    sText += FS;

                    //할부개월수 - 앞이 0으로 나와서 '00000080fff' 이렇게 처리됨.
                    sText += m_dbRowVanIn["allot"].ToString().PadRight(2, '0');
                    sText += FS;

                    //과세 (부가세포함) 금액
                    sText += Math.Abs(dTaxTmp).ToString();
                    // Amounts are made positive on cancellation, so a negative row value goes out
                    // without a sign.
                    sText += FS;

                    //과세(부가세미포함)금액 + 면세금액
                    sText += Math.Abs(dTaxable).ToString();
                    sText += FS;

                    // 총거래금액
                    sText += Math.Abs(dTransAmt).ToString();
                    sText += FS;

                    // 원 승인번호
                    sText += m_dbRowVanIn["agreeno"].ToString().PadRight(12, ' ');
                    // The original approval number is left-aligned in 12 characters.
                    sText += FS;

                    //원거래일자
                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(8, ' ');
                    // The 6-character yyMMdd date is padded to 8 characters, so it is sent with
                    // two leading spaces.
                    sText += FS;

                    break;

                case PosVanCommonWindow.VanRequestType.CASH_APP:
                    // Cash receipt approval ("D3").
                    sText = "";
                    //현금영수증승인
                    sText += "D3";
                    sText += FS;

                    //소득공제 (’01’ : 개인, ’02’ : 사업자), 지출증빙(’00’)시에는 소득공제구분을 ’00’으로 전송하십시오.
                    sText += m_dbRowVanIn["cashtype"].ToString().PadLeft(2, '0');
                    // cashtype is zero-padded to 2 characters, so "1" becomes "01".
                    sText += FS;

                    //현금영수증 번호 입력 - Network구분 + (’@’) + Auth_No -  자진발급은 '10@자진발급'으로 표기, 휴대폰번호는 '10@01199999999'
                    sText += "@";
                    // Only the "@" marker is sent, with nothing on either side of it.
                    sText += FS;

                    //예비필드 (식별자로 사용할 현금영수증 번호)
                    sText += (string.Format("", "") ?? "");
                    // string.Format with an empty format returns an empty string, so this field is
                    // empty.
                    sText += FS;


                    //과세 (부가세포함) 금액
                    sText += dTaxTmp.ToString();
                    sText += FS;

                    //과세(부가세미포함)금액 + 면세금액
                    sText += dTaxable.ToString();
                    sText += FS;

                    // 총거래금액
                    sText += dTransAmt.ToString();
                    sText += FS;

                    //인증구분 - M : 수기, N : 인터넷, P : 전화번호,
                    sText += (string.Format("", "")).PadLeft(1, ' ');
                    // The authentication-type field is a single space.
                    sText += FS;

                    //전화번호
                    sText += (string.Format("", "")).PadLeft(6, ' ');
                    // The phone field is six spaces.
                    sText += FS;

                    //부가세
                    sText += dVat.ToString();
                    sText += FS;

                    //예비
                    sText += FS;

                    break;

                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:
                    // Cash receipt cancellation ("D4"). Unlike the KICC layouts, where "D4" is a
                    // card cancellation, the codes here belong to this format only.
                    sText = "";
                    //현금영수증취소
                    sText += "D4";
                    sText += FS;

                    //소득공제 (’01’ : 개인, ’02’ : 사업자), 지출증빙(’00’)시에는 소득공제구분을 ’00’으로 전송하십시오.
                    sText += m_dbRowVanIn["cashtype"].ToString().PadLeft(2, '0');
                    sText += FS;

                    //현금영수증 번호 입력 - Network구분 + (’@’) + Auth_No -  자진발급은 '10@자진발급'으로 표기, 휴대폰번호는 '10@01199999999'
                    sText += "@";
                    sText += FS;

                    //예비필드 (식별자로 사용할 현금영수증 번호)
                    sText += (string.Format("", "") ?? "");
                    sText += FS;

                    //과세 (부가세포함) 금액
                    sText += Math.Abs(dTaxTmp).ToString();
                    sText += FS;

                    //과세(부가세미포함)금액 + 면세금액
                    sText += Math.Abs(dTaxable).ToString();
                    sText += FS;

                    // 총거래금액
                    sText += Math.Abs(dTransAmt).ToString();
                    sText += FS;

                    //오리지날승인구분
                    sText += "1";
                    // A fixed "1" is sent in the original-approval-type field.
                    sText += FS;

                    // 원거래일자
                    sText += m_dbRowVanIn["agreedate"].ToString().Replace("-", "").Substring(2, 6).PadLeft(6, ' ');
                    sText += FS;

                    // 원 승인번호
                    sText += m_dbRowVanIn["agreeno"].ToString();
                    // The original approval number is sent unpadded, unlike in the card
                    // cancellation.
                    sText += FS;

                    //예비
                    sText += FS;

                    break;
            }
            #endregion
            return sText;
        }

        #endregion

        #endregion

        #region "=-SetTextRecvData-="
        /// <summary>
        /// Routes a byte reply to the parser for the current kind. VK_KICC_IC_READER and
        /// VK_FDK_READER have no case here and return true without touching either row.
        /// </summary>
        public static bool SetTextRecvData(Byte[] _sRecvText)
        {
            bool bRes = true;
            switch (m_VanKind)
            {
                case VanKind.VK_KS_KCP:
                    if (KS_KCP_RECVTEXT(_sRecvText) == false)
                    {
                        bRes = false;
                    }
                    break;

                case VanKind.VK_KS_IC_READER:
                    if (KS_IC_RECVTEXT(_sRecvText) == false)
                    {
                        bRes = false;
                    }
                    break;

                case VanKind.VK_KICC_KCP:
                    if (KICC_KCP_RECVTEXT(_sRecvText) == false)
                    {
                        bRes = false;
                    }
                    break;

                case VanKind.VK_NICE_KCP:
                    if (NICE_KCP_RECVTEXT(_sRecvText) == false)
                    {
                        bRes = false;
                    }
                    break;
            }
            return bRes;
        }



        /// <summary>
        /// Only VK_KICC_IC_READER parses JSON. Every other kind returns true and leaves both rows
        /// as they were.
        /// </summary>
        public static bool SetTextRecvData_Json(JObject _jVObj)
        {
            bool bRes = true;
            switch (m_VanKind)
            {
                case VanKind.VK_KICC_IC_READER:
                    if (KICC_IC_RECVTEXT(_jVObj) == false)
                    {
                        bRes = false;
                    }
                    break;
            }
            return bRes;
        }

        #region "=-KS_KCP_RECVTEXT-="

        /// <summary>
        /// Cuts a fixed-layout reply field by field through the shared byte cursor. All fields
        /// except one have fixed widths; the card-data field takes whatever lies between the fixed
        /// header and the last two bytes. It always returns true, and success or failure is
        /// reported only through the response column.
        /// </summary>
        public static bool KS_KCP_RECVTEXT(Byte[] _sText)
        {
            string[] sSplit = new string[26];
            int iTotLen = _sText.Length;

            // The cursor must start at 0, because CutString continues from wherever the previous
            // parse stopped.
            m_iLen = 0;
            sSplit[0] = CutString(_sText, 1); //STX
            sSplit[1] = CutString(_sText, 4); //DATALEN
            sSplit[2] = CutString(_sText, 2); //결과구분
            sSplit[3] = CutString(_sText, 2); //응답코드
            sSplit[4] = CutString(_sText, 1); //할부개월수
            sSplit[5] = CutString(_sText, 1); //에스크로구분

            sSplit[6] = CutString(_sText, 9); //거래금액
            sSplit[7] = CutString(_sText, 9); //부가가치세
            sSplit[8] = CutString(_sText, 9); //과세공급가액
            sSplit[9] = CutString(_sText, 9); //면세액

            sSplit[10] = CutString(_sText, 13); //원거래일자

            sSplit[11] = CutString(_sText, 12); //승인번호
            sSplit[12] = CutString(_sText, 20); //발급사 정보
            sSplit[13] = CutString(_sText, 2); //발급사명

            sSplit[14] = CutString(_sText, 16); //매입사정보
            sSplit[15] = CutString(_sText, 2); //매입사

            sSplit[16] = CutString(_sText, 16); //거래카드번호

            sSplit[17] = CutString(_sText, 16); //카드유효기간
           
            sSplit[18] = CutString(_sText, 16); //가맹점번호            
            sSplit[19] = CutString(_sText, 40); //메시지1            
            sSplit[20] = CutString(_sText, 40); //메시지2            
            sSplit[21] = CutString(_sText, 20); //카드BIN

            sSplit[22] = CutString(_sText, 4); //예비

            // After the fixed fields the cursor is at 264. A 300-byte reply therefore gives 300 -
            // 2 - 264 = 34 bytes to the card-data field and leaves the last two bytes for the two
            // flags. A reply shorter than 266 bytes throws instead of returning false.
            iTotLen = iTotLen - 2 - m_iLen;
            sSplit[23] = CutString(_sText, iTotLen);
            sSplit[24] = CutString(_sText, 1); //부가가치세여부
            sSplit[25] = CutString(_sText, 1); //CARTIS 사용여부

            #region "=-응답여부-="
            string sResponse;

            // The reply counts as approved when the result code is not "NE" and both the
            // approval-number and issuer fields are non-empty.
            if (sSplit[2] != "NE" && sSplit[11] != "" && sSplit[12] != "")
            {
                sResponse = "O";
            }
            else
            {
                sResponse = "X";
            }

            // "O" or "X" is the only success signal callers get from this parser.
            m_dbRowVanOut["response"] = sResponse;

            #endregion

            #region "=-VanOutData-="

            m_dbRowVanOut["buycom"] = sSplit[15].Trim();
            m_dbRowVanOut["buyiino"] = "";
            // The date is copied only when its trimmed text has at least 10 characters, and then
            // only the first 10. A shorter value leaves the previous agreedate in both rows.
            if(sSplit[10].Trim().Length > 9)
            {
                m_dbRowVanOut["agreedate"] = sSplit[10].Trim().Substring(0, 10);
            }
            
            m_dbRowVanOut["agreeweek"] = "";
            m_dbRowVanOut["unino"] = "";
            m_dbRowVanOut["agreeno"] = sSplit[11].Trim();
            m_dbRowVanOut["outcom"] = sSplit[14].Trim();
            
            m_dbRowVanOut["memno"] = sSplit[12].Trim();
            // For result codes C1 and D1, memcom holds the two message fields joined by a space.
            // For every other code it holds the card-number field.
            if (sSplit[2].Trim() == "C1" || sSplit[2].Trim() == "D1")
            {
                m_dbRowVanOut["memcom"] = sSplit[19].Trim() + " " + sSplit[20].Trim();
            }
            else
            {
                m_dbRowVanOut["memcom"] = sSplit[16].Trim();
            }
            m_dbRowVanOut["account"] = "";
            m_dbRowVanOut["tradeno"] = "";

            // AcceptChanges commits the new values, so the row reads as Unchanged afterwards and
            // no pending edit is left to detect.
            m_dbRowVanOut.AcceptChanges();

            #endregion

            #region "=-VanInData-="
            // Single quotes are removed from the card data before it is stored in both sno and
            // cardno; nothing else is changed.
            m_dbRowVanIn["sno"] = sSplit[23].Replace("'", "");
            m_dbRowVanIn["cardno"] = sSplit[23].Replace("'", "");
            m_dbRowVanIn["agreeno"] = sSplit[11].Trim();
            if(sSplit[10].Trim().Length > 9)
            {
                m_dbRowVanIn["agreedate"] = sSplit[10].Trim().Substring(0, 10);
            }
            
            m_dbRowVanIn.AcceptChanges();
            #endregion

            // Returns true for approvals and refusals alike.
            return true;
        }
        #endregion

        #region "=-KS_IC_RECVTEXT-="

        /// <summary>
        /// Cuts a fixed-layout reply whose fields total 458 bytes; a shorter reply makes CutString
        /// throw. A refusal shows a message box from inside the parser. It always returns true, so
        /// callers must check the response column.
        /// </summary>
        public static bool KS_IC_RECVTEXT(Byte[] _sText)
        {
            string[] sSplit = new string[37];

            // The cursor is reset before the first cut, because CutString continues from its
            // previous position.
            m_iLen = 0;
            sSplit[0] = CutString(_sText, 4); //전문길이
            sSplit[1] = CutString(_sText, 1); //전문상태
            sSplit[2] = CutString(_sText, 2); //전문구분
            sSplit[3] = CutString(_sText, 2); //처리구분
            sSplit[4] = CutString(_sText, 4); //응답코드
            sSplit[5] = CutString(_sText, 1); //결과구분
            sSplit[6] = CutString(_sText, 10); //거래번호
            sSplit[7] = CutString(_sText, 4); //거래일자(MMDD)
            sSplit[8] = CutString(_sText, 12); //거래일시
            sSplit[9] = CutString(_sText, 1); //KSNET 수신코드
            sSplit[10] = CutString(_sText, 4); //단말기번호
            sSplit[11] = CutString(_sText, 4); //CAT 거래 일련번호
            sSplit[12] = CutString(_sText, 12); //원거래번호
            sSplit[13] = CutString(_sText, 1); //정상 승인 여부
            sSplit[14] = CutString(_sText, 16); //응답 메시지1
            sSplit[15] = CutString(_sText, 16); //응답 메시지2
            sSplit[16] = CutString(_sText, 12); //승인번호
            sSplit[17] = CutString(_sText, 20); //Action
            sSplit[18] = CutString(_sText, 15); //거래카드번호
            sSplit[19] = CutString(_sText, 2); //매입사업자번호 길이
            sSplit[20] = CutString(_sText, 16); //매입사업자번호 & 명
            sSplit[21] = CutString(_sText, 2); //발급사업자번호 길이
            sSplit[22] = CutString(_sText, 16); //발급사업자번호 & 명
            sSplit[23] = CutString(_sText, 2); //가맹점번호 길이
            sSplit[24] = CutString(_sText, 16); //가맹점번호
            sSplit[25] = CutString(_sText, 9); //거래금액
            sSplit[26] = CutString(_sText, 9); //PROMOTION
            sSplit[27] = CutString(_sText, 9); //전자지불
            sSplit[28] = CutString(_sText, 9); //봉사료
            sSplit[29] = CutString(_sText, 20); //Action 메시지
            sSplit[30] = CutString(_sText, 40); //응답 메시지3
            sSplit[31] = CutString(_sText, 5); //WCC(가맹점 전용데이타)
            sSplit[32] = CutString(_sText, 40); //가맹점 정보
            sSplit[33] = CutString(_sText, 30); //App Ver & SN(+사업자번호-daou서 사용안함)
            sSplit[34] = CutString(_sText, 90); //3개사 전용
            sSplit[35] = CutString(_sText, 1); //예비
            sSplit[36] = CutString(_sText, 1); //예비


            #region "=-응답여부-="
            string sResponse;

            // Approved only when the receive-code field is "O" and the approval number is
            // non-blank after trimming.
            if (sSplit[9] == "O" && sSplit[16].Trim() != "")
            {
                sResponse = "O";
            }
            else
            {
                sResponse = "X";

                // For "IC" and "MS" replies the third line of the refusal text comes from field
                // 29. Every other reply uses field 30.
                if (sSplit[2] == "IC" || sSplit[2] == "MS")
                {
                    MessageBox.Show("다음과 같은 이유로 승인 거절되었습니다.\n\n" + sSplit[14].Trim() + "\n\n" + sSplit[15].Trim() + "\n\n" + sSplit[29].Trim(), "확인");
                }
                else
                {
                    MessageBox.Show("다음과 같은 이유로 승인 거절되었습니다.\n\n" + sSplit[14].Trim() + "\n\n" + sSplit[15].Trim() + "\n\n" + sSplit[30].Trim(), "확인");
                }
            }

            // The response column is written before the other columns, whether the reply was
            // approved or refused.
            m_dbRowVanOut["response"] = sResponse;
            #endregion

            #region "=-VanOutData-="

            // Columns are filled from fixed positions. buycom takes field 21, outcom field 20,
            // memno field 18 and memcom field 22, and agreedate takes field 12 unchanged.
            m_dbRowVanOut["buycom"] = sSplit[21].Trim();
            m_dbRowVanOut["buyiino"] = "";
            m_dbRowVanOut["agreedate"] = sSplit[12].Trim();
            m_dbRowVanOut["agreeweek"] = "";
            m_dbRowVanOut["unino"] = "";
            m_dbRowVanOut["agreeno"] = sSplit[16].Trim();
            m_dbRowVanOut["outcom"] = sSplit[20].Trim();
            m_dbRowVanOut["memno"] = sSplit[18].Trim();
            m_dbRowVanOut["memcom"] = sSplit[22].Trim();
            m_dbRowVanOut["account"] = "";
            m_dbRowVanOut["tradeno"] = "";

            m_dbRowVanOut.AcceptChanges();
            #endregion

            #region "=-VanInData-="
            // Card data for sno and cardno comes from field 33, with single quotes removed.
            m_dbRowVanIn["sno"] = sSplit[33].Replace("'", "");
            m_dbRowVanIn["cardno"] = sSplit[33].Replace("'", "");

            m_dbRowVanIn["agreeno"] = sSplit[16].Trim();
            m_dbRowVanIn["agreedate"] = sSplit[12].Trim();
            m_dbRowVanIn.AcceptChanges();
            #endregion

            return true;
        }
        #endregion

        #region "=-KICC_KCP_RECVTEXT-="

        /// <summary>
        /// Reads a 2-byte type and a 4-byte response code, then branches. "0000" parses 179 more
        /// bytes (185 in all) into both rows and returns true. Any other code reads a 64-byte
        /// message (70 bytes in all), shows it and returns false without touching either row.
        /// </summary>
        public static bool KICC_KCP_RECVTEXT(Byte[] _sText)
        {
            bool bResult;
            string[] sSplit = new string[19];

            bResult = false;

            // The cursor is reset before the first cut, because CutString continues from its
            // previous position.
            m_iLen = 0;
            sSplit[0] = CutString(_sText, 2); //전문구분
            sSplit[1] = CutString(_sText, 4); //응답코드

            if (sSplit[1] == "0000") //Success
            {

                sSplit[2] = CutString(_sText, 8); //거래일자
                sSplit[3] = CutString(_sText, 1); //데이터구분
                sSplit[4] = CutString(_sText, 40); //데이터
                sSplit[5] = CutString(_sText, 2); //할부개월
                sSplit[6] = CutString(_sText, 8); //거래금액
                sSplit[7] = CutString(_sText, 8); //봉사료
                sSplit[8] = CutString(_sText, 8); //부가세
                sSplit[9] = CutString(_sText, 12); //승인번호
                sSplit[10] = CutString(_sText, 12); //승인일시
                sSplit[11] = CutString(_sText, 3); //매입사코드
                sSplit[12] = CutString(_sText, 20); //매입사명
                sSplit[13] = CutString(_sText, 12); //가맹점번호
                sSplit[14] = CutString(_sText, 3); //발급사코드
                sSplit[15] = CutString(_sText, 20); //발급사명
                sSplit[16] = CutString(_sText, 20); //카드번호
                sSplit[17] = CutString(_sText, 1); //체크카드 구분
                sSplit[18] = CutString(_sText, 1); //현금영수증 거래번호

                #region "=-VanOutData-="

                m_dbRowVanOut["response"] = "";

                // Approval also needs the approval number, approval time and merchant fields to be
                // non-empty. These are fixed-width cuts, so the check looks at the raw fields
                // before any trimming.
                if (sSplit[9] != "" && sSplit[10] != "" && sSplit[13] != "")
                {
                    m_dbRowVanOut["response"] = "O";
                }
                else
                {
                    m_dbRowVanOut["response"] = "X";
                }

                // buycom takes the issuer-code position and outcom the acquirer-name position, as
                // laid out by the cuts above.
                m_dbRowVanOut["buycom"] = sSplit[14].Trim();
                m_dbRowVanOut["buyiino"] = "";
                m_dbRowVanOut["agreedate"] = sSplit[10].Trim();
                m_dbRowVanOut["agreeweek"] = "";
                m_dbRowVanOut["unino"] = "";
                m_dbRowVanOut["agreeno"] = sSplit[9].Trim();
                m_dbRowVanOut["outcom"] = sSplit[12].Trim();
                m_dbRowVanOut["memno"] = sSplit[13].Trim();
                m_dbRowVanOut["memcom"] = sSplit[15].Trim();
                m_dbRowVanOut["account"] = "";
                m_dbRowVanOut["tradeno"] = "";

                m_dbRowVanOut.AcceptChanges();

                #endregion

                #region "=-VanInData-="
                // The 40-byte data field, with single quotes removed, becomes both sno and cardno.
                m_dbRowVanIn["sno"] = sSplit[4].Replace("'", "");
                m_dbRowVanIn["cardno"] = sSplit[4].Replace("'", "");

                m_dbRowVanIn["agreeno"] = sSplit[9].Trim();
                m_dbRowVanIn["agreedate"] = sSplit[10].Trim();
                m_dbRowVanIn.AcceptChanges();
                #endregion

                bResult = true;
            }
            else //Fail
            {
                // On failure the 64 bytes after the response code are read as the reason text and
                // trimmed.
                sSplit[2] = CutString(_sText, 64).Trim();

                MessageBox.Show("단말기에서 취소를 하였거나\n\n기타 사유로 승인이 취소되었습니다.\n\n" + sSplit[2], "확인");

                bResult = false;
            }

            return bResult;
        }
        #endregion

        #region "=-KICC_IC_RECVTEXT-="

        /// <summary>
        /// Reads named properties of a JSON reply instead of cutting bytes. The indexer returns
        /// null for a missing key, so ToString on a missing property throws a
        /// NullReferenceException.
        /// </summary>
        public static bool KICC_IC_RECVTEXT(JObject _jVObj_R)
        {
            bool bResult;
            string[] sSplit = new string[16];

            bResult = false;

            sSplit[0] = _jVObj_R["RQ01"].ToString(); //전문구분
            sSplit[1] = _jVObj_R["RS04"].ToString(); //응답코드

            // Only response code "0000" is parsed. Any other code shows the generic message and
            // returns false, leaving both rows unchanged.
            if (sSplit[1] == "0000") //Success
            {
                sSplit[2] = _jVObj_R["RQ02"].ToString(); //거래구분
                sSplit[3] = _jVObj_R["RQ03"].ToString(); //처리구분
                sSplit[4] = _jVObj_R["RQ04"].ToString(); //카드번호
                sSplit[5] = _jVObj_R["RQ06"].ToString(); //총결제금액
                sSplit[6] = _jVObj_R["RQ07"].ToString(); //할부개월
                sSplit[7] = _jVObj_R["RQ12"].ToString(); //결제요청일자
                sSplit[8] = _jVObj_R["RQ13"].ToString(); //결제요청시간
                sSplit[9] = _jVObj_R["RS09"].ToString(); //승인번호
                sSplit[10] = _jVObj_R["RS07"].ToString(); //승인일자
                sSplit[11] = _jVObj_R["RS11"].ToString(); //과세금액
                sSplit[12] = _jVObj_R["RS12"].ToString(); //비과세금액
                sSplit[13] = _jVObj_R["RS13"].ToString(); //매입사코드
                sSplit[14] = _jVObj_R["RS05"].ToString(); //응답메시지
                sSplit[15] = _jVObj_R["RS14"].ToString(); //매입사명

                #region "=-VanOutData-="

                m_dbRowVanOut["response"] = "";

                // Approval needs non-empty approval number (RS09) and approval date (RS07).
                if (sSplit[9] != "" && sSplit[10] != "")
                {
                    m_dbRowVanOut["response"] = "O";
                }
                else
                {
                    m_dbRowVanOut["response"] = "X";
                }

                // buycom takes the RS05 text, outcom RS12, memno RS13 and memcom RS14.
                m_dbRowVanOut["buycom"] = sSplit[14].Trim();
                m_dbRowVanOut["buyiino"] = "";

                m_dbRowVanOut["agreedate"] = sSplit[10].Trim();
                m_dbRowVanOut["agreeweek"] = "";
                m_dbRowVanOut["unino"] = "";
                m_dbRowVanOut["agreeno"] = sSplit[9].Trim();
                m_dbRowVanOut["outcom"] = sSplit[12].Trim();
                m_dbRowVanOut["memno"] = sSplit[13].Trim();
                m_dbRowVanOut["memcom"] = sSplit[15].Trim();
                m_dbRowVanOut["account"] = "";
                m_dbRowVanOut["tradeno"] = "";

                m_dbRowVanOut.AcceptChanges();

                #endregion

                #region "=-VanInData-="
                // The RQ04 card field, with single quotes removed, becomes both sno and cardno.
                m_dbRowVanIn["sno"] = sSplit[4].Replace("'", "");
                m_dbRowVanIn["cardno"] = sSplit[4].Replace("'", "");

                m_dbRowVanIn["agreeno"] = sSplit[9].Trim();
                m_dbRowVanIn["agreedate"] = sSplit[10].Trim();
                m_dbRowVanIn.AcceptChanges();
                #endregion

                bResult = true;
            }
            else //Fail
            {
                MessageBox.Show("단말기에서 취소를 하였거나\n\n기타 사유로 승인이 취소되었습니다.", "확인");
                bResult = false;
            }

            return bResult;
        }
        #endregion

        #region "=-NICE_KCP_RECVTEXT-="

        /// <summary>
        /// Decodes the whole reply as text, removes every STX and ETX character, and splits the
        /// rest on FS. Fields 0 to 13 are then read by position, so a reply that splits into fewer
        /// than 14 fields throws. Both rows are committed on success and failure, and the result is
        /// also returned as a bool.
        /// </summary>
        public static bool NICE_KCP_RECVTEXT(Byte[] _sText)
        {
            bool bResult;

            string sSTX = Convert.ToChar(2).ToString();
            string sETX = Convert.ToChar(3).ToString();
            char FS = Convert.ToChar(28);

            string[] sSplit = new string[2048];
            string sReadData;
            bResult = false;

            // Encoding.Default decodes the reply, so the text depends on the machine's default
            // code page.
            sReadData = Encoding.Default.GetString(_sText);

            sReadData = sReadData.Replace(sSTX, "");
            sReadData = sReadData.Replace(sETX, "");

            // Split returns a new array that replaces the 2048-slot one allocated above.
            sSplit = sReadData.Split(FS);

            // "D1" and "D2" replies go through the card branch. Every other first field is handled
            // as a cash receipt.
            if (sSplit[0] == "D1" || sSplit[0] == "D2")
            {
                m_dbRowVanOut["agreeno"] = sSplit[7].Trim();
                m_dbRowVanOut["memno"] = sSplit[12].Trim();
                m_dbRowVanOut["account"] = "";
                m_dbRowVanOut["tradeno"] = "";

                // Success needs result "A" plus non-empty date (field 4) and approval number
                // (field 7).
                if (sSplit[1] == "A" && sSplit[4] != "" && sSplit[7] != "")
                {
                    m_dbRowVanOut["response"] = "O";
                    bResult = true;
                }
                else
                {
                    m_dbRowVanOut["response"] = "X";
                    bResult = false;
                }

                #region "=-VanOutData-="

                m_dbRowVanOut["buycom"] = sSplit[9].Trim();
                m_dbRowVanOut["buyiino"] = "";

                m_dbRowVanOut["agreedate"] = sSplit[4].Trim();
                m_dbRowVanOut["agreeweek"] = "";
                m_dbRowVanOut["unino"] = "";
                m_dbRowVanOut["outcom"] = sSplit[10].Trim();
                m_dbRowVanOut["memcom"] = sSplit[11].Trim();
                #endregion

                #region "=-VanInData-="
                m_dbRowVanIn["agreeno"] = sSplit[7].Trim();
                // The request row stores the date as yyyy-MM-dd, while the result row keeps the
                // raw field. ParseExact needs exactly 12 digits in yyMMddHHmmss form and throws a
                // FormatException otherwise, an empty field included.
                m_dbRowVanIn["agreedate"] = DateTime.ParseExact(sSplit[4].Trim(), "yyMMddHHmmss", CultureInfo.CurrentCulture).ToString("yyyy-MM-dd");

                m_dbRowVanIn["cardno"] = sSplit[13].Replace("'", "");
                m_dbRowVanIn["sno"] = sSplit[13].Replace("'", "");
                #endregion
            }
            else
            {
                // The cash branch clears memno and does not set tradeno. It also leaves the
                // request row's agreeno and agreedate as they were.
                m_dbRowVanOut["agreeno"] = sSplit[7].Trim();
                m_dbRowVanOut["memno"] = "";
                m_dbRowVanOut["account"] = "";

                if (sSplit[1] == "A" && sSplit[4] != "" && sSplit[7] != "")
                {
                    m_dbRowVanOut["response"] = "O";
                    bResult = true;
                }
                else
                {
                    m_dbRowVanOut["response"] = "X";
                    bResult = false;
                }

                #region "=-VanOutData-="

                m_dbRowVanOut["buycom"] = sSplit[9].Trim();
                m_dbRowVanOut["buyiino"] = "";

                m_dbRowVanOut["agreedate"] = sSplit[4].Trim();
                m_dbRowVanOut["agreeweek"] = "";
                m_dbRowVanOut["unino"] = "";
                m_dbRowVanOut["outcom"] = sSplit[10].Trim();
                m_dbRowVanOut["memcom"] = sSplit[11].Trim();
                #endregion

                #region "=-VanInData-="
                m_dbRowVanIn["cardno"] = sSplit[13].Replace("'", "");
                m_dbRowVanIn["sno"] = sSplit[13].Replace("'", "");
                #endregion
            }

            // Both rows are committed before the refusal message is shown.
            m_dbRowVanOut.AcceptChanges();
            m_dbRowVanIn.AcceptChanges();

            if (bResult == false)
            {
                // Fields 2 and 3 carry the refusal text shown to the user.
                MessageBox.Show("단말기에서 취소를 하였거나\n\n기타 사유로 승인이 취소되었습니다.\n\n" + sSplit[2].Trim() + "\n\n" + sSplit[3].Trim(), "확인");
            }
            return bResult;
        }
        #endregion

        #region "=-CutString-="
        /// <summary>
        /// Character-based counterpart of the byte cutter. It takes _iLen characters starting at
        /// m_iLen and advances the same shared cursor.
        /// </summary>
        private static string CutString(string _sTextReal, int _iLen)
        {
            string sField = _sTextReal.Substring(m_iLen, _iLen);
            m_iLen = m_iLen + _iLen;

            return sField;
        }

        /// <summary>
        /// Copies _iLen bytes starting at the shared cursor, advances the cursor and decodes the
        /// slice. Widths are byte counts, so a multibyte character inside a field uses more than
        /// one unit of its width.
        /// </summary>
        private static string CutString(Byte[] _sTextReal, int _iLen)
        {
            int iCnt = 0;
            Byte[] sByteText = new Byte[_iLen];

            // Reading past the end of the reply throws an IndexOutOfRangeException. A negative
            // width makes the array allocation above throw first.
            for (int i = m_iLen; i < m_iLen + _iLen; i++)
            {
                sByteText[iCnt] = _sTextReal[i];
                iCnt++;
            }

            m_iLen = m_iLen + _iLen;

            // Each slice is decoded on its own, so a field boundary never falls inside text
            // decoded from a neighbouring field.
            return Encoding.Default.GetString(sByteText);
        }

        #endregion

        #region "=-FDK-="

        /// <summary>
        /// Drives ModFDK_Dongle directly instead of sending text. It creates a process handle,
        /// feeds it named inputs, executes one request path per request type and, on success,
        /// copies the outputs into both rows. The handle is destroyed before returning, and a
        /// non-zero result comes back as error text in sError.
        /// </summary>
        public static bool FDK_Auth(out string sError)
        {
            bool bResult = false;
            sError = string.Empty;
            int iResult = 0;
            // The handle returned here is used by every input, execute and output call below until
            // FDK_Destroy releases it.
            int iProcID = ModFDK_Dongle.FDK_Creat();

            double iVat = 0; //부가세
            double iTaxable = 0; //과세공급가액
            double iTax = 0;
            double iTransAmt = 0;

            #region "=-결제정보-="
            //결제정보
            if (m_dbRowVanIn["vat"].ToString() == "" || m_dbRowVanIn["vat"].ToString() == "-1")
            {
                iVat = 0;
            }
            else
            {
                iVat = double.Parse(m_dbRowVanIn["vat"].ToString());
            }

            iTransAmt = double.Parse(m_dbRowVanIn["price"].ToString());

            // Traces. Price 11000 with vat 1000 and no m_dNoTax gives taxable 10000 and
            // non-taxable 0. Price 15000 with vat 1000 and m_dNoTax 4000 gives taxable 10000 and
            // non-taxable 4000, because 10000 - 1000 > 0.
            if (m_dNoTax == 0)
            {
                iTax = 0;
                iTaxable = iTransAmt - iVat;
            }
            else
            {
                if (iVat == 0)
                {
                    iTaxable = 0;
                    iTax = iTransAmt;
                }
                else
                {
                    iTax = m_dNoTax;
                    // Unlike the KS text builders, VAT is taken out here as well, so the taxable
                    // amount is net of both VAT and the non-taxable part.
                    iTaxable = iTransAmt - iTax - iVat;
                    if (iTaxable <= 0)
                    {
                        iTax = 0;
                    }
                    else if ((iTaxable - iVat) <= 0)
                    {
                        iTax = 0;
                    }
                }
            }

            // All amounts are made positive before they are handed to the dongle.
            iVat = Math.Abs(iVat);
            iTaxable = Math.Abs(iTaxable);
            iTax = Math.Abs(iTax);
            iTransAmt = Math.Abs(iTransAmt);

            // The business number of the logged-in user's office is looked up and sent with its
            // dashes removed.
            string sCompSn = GVar.Db.ExecuteScalar("SELECT comp_sn FROM offices WHERE code = " + GVar.LoginUser.OfficeCode, false);
            ModFDK_Dongle.FDK_Input(iProcID, "Business Number", sCompSn.Replace("-", ""));

            // ETC and any other request type match no case. iResult then stays 0, so the success
            // path below still reads outputs into the rows.
            switch (m_VanRequestType)
            {
                case PosVanCommonWindow.VanRequestType.CARD_APP:
                    // The installment is read from the first row of m_VanInTable, not from
                    // m_dbRowVanIn.
                    ModFDK_Dongle.FDK_Input(iProcID, "Installment Period", m_VanInTable.Rows[0]["allot"].ToString());

                    ModFDK_Dongle.FDK_Input(iProcID, "Transaction Amount", iTransAmt.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Tax Amount", iVat.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Taxable Amount", iTaxable.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Non-Taxable Amount", iTax.ToString());

                    iResult = ModFDK_Dongle.FDK_Execute(iProcID, "PaymentTerminal/SecuritySafe_Tell/CreditAuth_D6");
                    break;

                case PosVanCommonWindow.VanRequestType.CARD_CANCEL:

                    ModFDK_Dongle.FDK_Input(iProcID, "Transaction Amount", iTransAmt.ToString());
                    // Original approval number and date come from the first table row, with the
                    // dashes removed from the date.
                    ModFDK_Dongle.FDK_Input(iProcID, "Original Authorization Number", m_VanInTable.Rows[0]["agreeno"].ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Original Authorization Date", m_VanInTable.Rows[0]["agreedate"].ToString().Replace("-", ""));

                    iResult = ModFDK_Dongle.FDK_Execute(iProcID, "PaymentTerminal/SecuritySafe_Tell/CreditCancel_D7");
                    break;

                case PosVanCommonWindow.VanRequestType.CASH_APP:
                    string sCashType = string.Empty;
                    // Cash type "1" sends "00", "2" sends "01", and any other value sends "99".
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sCashType = "00";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sCashType = "01";
                    }
                    else
                    {
                        sCashType = "99";
                    }

                    ModFDK_Dongle.FDK_Input(iProcID, "Transaction Type", sCashType);
                    ModFDK_Dongle.FDK_Input(iProcID, "Transaction Amount", iTransAmt.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Tax Amount", iVat.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Taxable Amount", iTaxable.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Non-Taxable Amount", iTax.ToString());

                    iResult = ModFDK_Dongle.FDK_Execute(iProcID, "PaymentTerminal/SecuritySafe_Tell/CashReceiptAuth_K6");
                    break;

                case PosVanCommonWindow.VanRequestType.CASH_CANCEL:

                    string sCashCancelType = string.Empty;
                    if (m_dbRowVanIn["cashtype"].ToString() == "1")
                    {
                        sCashCancelType = "00";
                    }
                    else if (m_dbRowVanIn["cashtype"].ToString() == "2")
                    {
                        sCashCancelType = "01";
                    }
                    else
                    {
                        sCashCancelType = "99";
                    }

                    ModFDK_Dongle.FDK_Input(iProcID, "Transaction Type", sCashCancelType);
                    ModFDK_Dongle.FDK_Input(iProcID, "Transaction Amount", iTransAmt.ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Original Authorization Number", m_VanInTable.Rows[0]["agreeno"].ToString());
                    ModFDK_Dongle.FDK_Input(iProcID, "Original Authorization Date", m_VanInTable.Rows[0]["agreedate"].ToString().Replace("-", ""));

                    //1.국세청현금영수증발급자료전송건에대한수기취소
                    ModFDK_Dongle.FDK_Input(iProcID, "Cancel Reason", "1");
                    // A phone number is sent only when the first row's sno is non-empty.
                    if (m_VanInTable.Rows[0]["sno"].ToString() != string.Empty)
                    {
                        ModFDK_Dongle.FDK_Input(iProcID, "Phone Number", m_VanInTable.Rows[0]["sno"].ToString());
                    }
                    iResult = ModFDK_Dongle.FDK_Execute(iProcID, "PaymentTerminal/SecuritySafe_Tell/CashReceiptCancel_K7");
                    break;
            }
            #endregion

            // Zero means the request succeeded; any other value is an error code passed to
            // FDK_OutContent.
            if (iResult == 0)
            {
                FDK_KCP_RECVTEXT(iProcID);

                bResult = true;
            }
            else
            {
                bResult = false;
                sError = ModFDK_Dongle.FDK_OutContent(iProcID, iResult);
            }

            // Runs on both the success and failure paths, after the outputs or error text have
            // been read.
            ModFDK_Dongle.FDK_Destroy(iProcID);


            return bResult;
        }

        #region "=-FDK_KCP_RECVTEXT-="

        /// <summary>
        /// Copies named dongle outputs into both rows and commits them. Unlike the text parsers, it
        /// stores the raw Response Code value in response rather than "O" or "X". It always returns
        /// true.
        /// </summary>
        public static bool FDK_KCP_RECVTEXT(int iProcID)
        {
            m_dbRowVanOut["response"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Response Code");
            m_dbRowVanOut["buycom"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Acquirer Code");
            m_dbRowVanOut["buyiino"] = "";
            m_dbRowVanOut["agreedate"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Authorization Date");
            m_dbRowVanOut["agreeweek"] = "";
            m_dbRowVanOut["unino"] = "";
            m_dbRowVanOut["agreeno"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Authorization Number");
            m_dbRowVanOut["outcom"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Issuer Name");
            m_dbRowVanOut["memno"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Merchant Number");
            m_dbRowVanOut["memcom"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Acquirer Name");
            m_dbRowVanOut["account"] = "";
            m_dbRowVanOut["tradeno"] = "";

            m_dbRowVanOut.AcceptChanges();

            // The Card Data output fills both sno and cardno unchanged; no quote removal is
            // applied here.
            m_dbRowVanIn["sno"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Card Data");
            m_dbRowVanIn["cardno"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Card Data");

            m_dbRowVanIn["agreeno"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Authorization Number");
            m_dbRowVanIn["agreedate"] = ModFDK_Dongle.FDK_OutputSimple(iProcID, "Authorization Date");
            m_dbRowVanIn.AcceptChanges();
            return true;
        }
        #endregion

        #endregion

        #endregion
    }
}
