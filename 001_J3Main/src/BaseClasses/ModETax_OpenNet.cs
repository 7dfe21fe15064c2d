// The client's e-tax (electronic tax invoice) module. What is local is real: the layouts of the
// send and display tables, the invoice kind codes, the checks of an invoice's data, the login
// state and the points/expiry check before an issue.
// STAND-IN: the outside e-tax issuing service (login, issue, bill lookup, commands, duplicate
// check, its database) cannot be had here. Every call to it answers "not available" as the
// service does when it cannot be reached: false, null, no id, or the failure text; nothing is
// issued and no success is made up. Its database is named by the PC settings below (empty here).
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using MjLib;

namespace J3Main.BaseClasses
{
    public static class ModETax_OpenNet
    {
        #region "=-Publics-="
        /// <summary>Filled by the callers (PhpBridgeDialog) right before an issue and checked by OPNET_PubLargeEbill_Case.</summary>
        public static string m_sExprieDate = "";
        public static long m_lCurTotalPoint = 0;

        /// <summary>The e-tax service's database (the issued invoices list), from the PC settings.</summary>
        public static string EBILL_DB_HOST { get { return GVar.ConfigPC.GetValue("전자세금계산서_DB서버", ""); } }
        public static string EBILL_DB_NAME { get { return GVar.ConfigPC.GetValue("전자세금계산서_DB명", ""); } }
        public static string EBILL_DB_USER { get { return GVar.ConfigPC.GetValue("전자세금계산서_DB사용자", ""); } }
        public static string EBILL_DB_PWD { get { return GVar.ConfigPC.GetValue("전자세금계산서_DB암호", ""); } }
        #endregion

        // Login state, set only by a successful ETAX_V3_Init.
        static string s_sUserID = "";
        static string s_sSaUpNum = "";
        static string s_sCertifiDate = "";

        const string NOT_AVAILABLE = "전자세금계산서 서비스에 연결할 수 없습니다.\n\n잠시후 다시 시도하여 주십시오.";
        /// <summary>The service's answer to a command that went through.</summary>
        const string RESULT_OK = "정상처리";

        #region 로그인
        /// <summary>Logs in to the e-tax service through the login window, unless already logged in (bReLogin asks again).</summary>
        public static bool OPNET_LogIn(Window _owner, bool bReLogin = false)
        {
            if (s_sUserID != "" && !bReLogin) return true;

            ETaxV3LoginWindow win = new ETaxV3LoginWindow();
            win.Owner = _owner;
            return win.ShowDialog() == true;
        }

        /// <summary>Service login with the user's ID and password (stand-in: not available).</summary>
        public static bool ETAX_V3_Init(string _sUserID, string _sPassword, Window _owner)
        {
            s_sUserID = s_sSaUpNum = s_sCertifiDate = "";
            MessageBox.Show(NOT_AVAILABLE, "확인");
            return false;
        }

        public static string OPNET_GetUserID() { return s_sUserID; }
        /// <summary>Business number of the logged-in supplier.</summary>
        public static string OPNET_GetSaUpNum() { return s_sSaUpNum; }
        /// <summary>Expiry date of the registered certificate.</summary>
        public static string OPNET_GetCertifiDate() { return s_sCertifiDate; }
        #endregion

        #region 서비스 호출 (stand-in)
        /// <summary>
        /// Issues the invoices of the rows (one per midx) and writes each one's pubcode and sappvno back.
        /// The remaining points and the expiry date must allow the issue first; the service itself is not available.
        /// </summary>
        public static bool OPNET_PubLargeEbill_Case(DataTable _dtTable, Window _owner)
        {
            if (_dtTable == null || _dtTable.Rows.Count == 0) return false;

            string sMsg = GetIssueLimitError(_dtTable, m_lCurTotalPoint, m_sExprieDate, DateTime.Today);
            if (sMsg != null)
            {
                MessageBox.Show(sMsg, "확인");
                return false;
            }

            MessageBox.Show(NOT_AVAILABLE, "확인");
            return false;
        }

        /// <summary>The rows of an issued invoice by its approval number; null when they cannot be fetched.</summary>
        public static DataTable OPNET_GetBillData(string _sAppvNo)
        {
            MessageBox.Show(NOT_AVAILABLE, "확인");
            return null;
        }

        /// <summary>Sends a command ("02" send, "03" re-mail, "04" cancel) for the service numbers; returns the service's answer.</summary>
        public static string OPNET_Command(string _sSrvcNo, string _sCommand)
        {
            return NOT_AVAILABLE;
        }

        /// <summary>How many invoices the service holds for the buyer, date and amounts; false when it cannot tell.</summary>
        public static bool OPNET_GetIsDupBill(string _sCompSn, string _sWriteDate, double _dSupAmt, double _dVat, out int _iCount)
        {
            _iCount = 0;
            return false;
        }

        /// <summary>The id the service's database keeps for a business number; -1 when it cannot be found.</summary>
        public static long Get_Bizno_Id(string _sBizNo)
        {
            return -1;
        }
        #endregion

        #region 전자계산서 테이블
        // The columns of one invoice line as the service takes it (header values repeat on every line).
        static readonly string[] s_Columns =
        {
            "midx", "pubcode", "sappvno", "writedate", "tax_type", "tax_type_real", "recved_yn", "remarks_m",
            "sup_amt_sum", "vat_sum", "apptaxcode", "changereason", "changebilldate", "changebillappv",
            "o_comp_sn", "o_sub_comp_sn", "o_ceo_name", "o_comp_name", "o_biz_status", "o_biz_item", "o_addr",
            "o_tax_charge_name", "o_tax_charge_hpno", "o_tax_charge_email",
            "c_comp_sn", "c_sub_comp", "c_ceo_name", "c_comp_name", "c_biz_status", "c_biz_item", "c_addr",
            "c_tax_charge_name", "c_tax_charge_hpno", "c_tax_charge_email",
            "c_tax_charge_name2", "c_tax_charge_hpno2", "c_tax_charge_email2",
            "seq", "dealdate", "pname", "pnorm", "unit", "qty", "price", "sup_amt", "vat", "remarks_d"
        };
        static readonly string[] s_DateColumns = { "writedate", "dealdate" };
        static readonly string[] s_NumberColumns = { "sup_amt_sum", "vat_sum", "qty", "price", "sup_amt", "vat" };

        /// <summary>One-row query whose columns are the send table's, all text (the callers drop the row).</summary>
        public static string Get_EtaxSql()
        {
            return "SELECT " + string.Join(", ", s_Columns.Select(c => "'' AS " + c));
        }

        /// <summary>The same columns typed for the dialogs and printing: dates and amounts.</summary>
        public static string Get_EtaxDisPlaySql()
        {
            return "SELECT " + string.Join(", ", s_Columns.Select(c =>
                (s_DateColumns.Contains(c) ? "NOW()" : s_NumberColumns.Contains(c) ? "0.0" : "''") + " AS " + c));
        }

        /// <summary>
        /// The invoice kind code the service takes for a tax type: "00"/"03" tax-free (계산서 0301, amended 0401),
        /// "02" zero-rated (0102, amended 0202), otherwise taxed (0101, amended 0201). An original's service kind
        /// (four digits, amendment reasons 01/05) keeps its own sub-kind: 0102 amended is 0202, 0301 is 0401.
        /// </summary>
        public static string GetTaxTypeCode(string _sTaxType, bool _bChange)
        {
            if (_sTaxType.Length == 4)
            {
                string sKind = _sTaxType.Substring(0, 2);
                return !_bChange ? _sTaxType : (sKind == "03" || sKind == "04" ? "04" : "02") + _sTaxType.Substring(2, 2);
            }
            switch (_sTaxType)
            {
                case "00":
                case "03":
                    return _bChange ? "0401" : "0301";
                case "02":
                    return _bChange ? "0202" : "0102";
                default:
                    return _bChange ? "0201" : "0101";
            }
        }

        /// <summary>Business number as shown: 10 digits 000-00-00000, 13 digits 000000-0000000.</summary>
        public static string OPNET_FormatNumb(string _sNumb)
        {
            string s = (_sNumb ?? "").Replace("-", "").Trim();
            if (s.Length == 10) return s.Substring(0, 3) + "-" + s.Substring(3, 2) + "-" + s.Substring(5);
            if (s.Length == 13) return s.Substring(0, 6) + "-" + s.Substring(6);
            return s;
        }
        #endregion

        #region 데이터 검증
        /// <summary>Checks an invoice's rows before it is issued; shows why not and returns false.</summary>
        public static bool ETAX_V3_Data_Validation(DataTable _dtTable)
        {
            return ShowError(GetBillDataError(_dtTable));
        }

        /// <summary>Checks an amended invoice against its original; shows why not and returns false.</summary>
        public static bool ETAX_V3_Data2_Validation(DataTable _dtTable, DataTable _dtOriginal)
        {
            return ShowError(GetChangeDataError(_dtTable, _dtOriginal));
        }

        static bool ShowError(string _sMsg)
        {
            if (_sMsg == null) return true;
            MessageBox.Show(_sMsg, "확인");
            return false;
        }

        /// <summary>
        /// Why the rows cannot make an invoice, or null: there must be lines, a write date and a valid buyer number
        /// (business 10 or resident 13 digits), the lines must add up to the header totals, and a tax-free or
        /// zero-rated invoice carries no VAT.
        /// </summary>
        public static string GetBillDataError(DataTable _dtTable)
        {
            if (_dtTable == null || _dtTable.Rows.Count == 0)
                return "발행할 세금계산서 내역이 없습니다.";

            DataRow dr = _dtTable.Rows[0];
            if (dr["writedate"].ToString() == "")
                return "작성일자가 없습니다.";

            if (!DataVerify.IsValidSaUpJuMinNumb(dr["c_comp_sn"].ToString()))
                return "공급받는자의 사업자등록번호(개인=주민등록번호)(" + dr["c_comp_sn"] + ")가 올바른 형식이 아닙니다.";

            double dSupAmt = 0, dVat = 0;
            foreach (DataRow r in _dtTable.Rows)
            {
                dSupAmt += ToNumber(r["sup_amt"]);
                dVat += ToNumber(r["vat"]);
            }
            if (Math.Abs(dSupAmt - ToNumber(dr["sup_amt_sum"])) > 0.005 || Math.Abs(dVat - ToNumber(dr["vat_sum"])) > 0.005)
                return "품목의 공급가액, 세액의 합이 합계금액과 다릅니다.";

            // Zero-rated is the service kind xx02 (0102, 0202).
            if (dVat != 0 && (IsTaxFree(dr) || dr["tax_type"].ToString().EndsWith("02")))
                return "면세, 영세 계산서에는 세액이 있을 수 없습니다.";
            return null;
        }

        /// <summary>
        /// Why the amended rows cannot go with their original, or null: the original must be there, the supplier
        /// stays the same, and a tax-free invoice and a taxed one cannot replace each other.
        /// </summary>
        public static string GetChangeDataError(DataTable _dtTable, DataTable _dtOriginal)
        {
            if (_dtTable == null || _dtTable.Rows.Count == 0 || _dtOriginal == null || _dtOriginal.Rows.Count == 0)
                return "당초 세금계산서 자료가 없습니다.";

            DataRow dr = _dtTable.Rows[0];
            DataRow drOrg = _dtOriginal.Rows[0];
            if (dr["o_comp_sn"].ToString().Replace("-", "") != drOrg["o_comp_sn"].ToString().Replace("-", ""))
                return "공급자의 사업자등록번호는 당초 세금계산서와 같아야 합니다.";

            if (IsTaxFree(dr) != IsTaxFree(drOrg))
                return "세금계산서 구분(면세, 과세)를 변경하여 수정계산서를 발행 할 수 없습니다.\n\n" +
                       "단, 세금계산서와 영세율 계산서 간에는 변경이 가능합니다.";
            return null;
        }

        /// <summary>
        /// Why the points or the expiry date do not allow the issue, or null: one point per invoice (midx),
        /// and an expiry date (yyyy-MM-dd or yyyyMMdd) not before today.
        /// </summary>
        public static string GetIssueLimitError(DataTable _dtTable, long _lPoint, string _sExpireDate, DateTime _dToday)
        {
            DateTime dExpire;
            if (DateTime.TryParseExact((_sExpireDate ?? "").Trim(), new[] { "yyyy-MM-dd", "yyyyMMdd" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dExpire) && dExpire < _dToday)
                return "전자세금계산서 사용기간이 만료되었습니다. (" + _sExpireDate + ")";

            int iCount = _dtTable.Rows.Cast<DataRow>().Select(r => r["midx"].ToString()).Distinct().Count();
            if (_lPoint < iCount)
                return "잔여 포인트(" + _lPoint + ")가 부족합니다.\n\n발행건수: " + iCount;
            return null;
        }

        // A tax-free invoice: local type "00", or a service kind code 03xx/04xx (tax_type_real holds the
        // original's whole kind for amendment reasons 01/05).
        static bool IsTaxFree(DataRow _dr)
        {
            string sReal = _dr.Table.Columns.Contains("tax_type_real") ? _dr["tax_type_real"].ToString() : "";
            string sType = sReal != "" ? sReal : _dr["tax_type"].ToString();
            return sType == "00" || sType.StartsWith("03") || sType.StartsWith("04");
        }

        static double ToNumber(object _value)
        {
            double d;
            return double.TryParse(Convert.ToString(_value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
        #endregion
    }
}
