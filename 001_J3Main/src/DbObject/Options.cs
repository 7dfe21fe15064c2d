/*
 * Loads every row of the options table into an in-memory name/value dictionary, then copies
 * selected entries into typed public fields, a static month string and several GVar settings.
 * LoadAllOptions must run before the fields or GetLastBeginMonth are used, because until then they
 * hold only their initial values. GetValue reads only the cached dictionary. SetValue writes to
 * the database first and then updates the same cache, so later GetValue calls see the new value
 * without a reload. GetLastBeginMonth is static and starts from the LastBeginMonth text set by the
 * load, querying the database only when the target month is not later than that text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;

using MjLib.DB;
using J3Main.DbObject;
using J3Main;

namespace J3Main.DbObject
{
	public class Options
    {
        /// <summary>
        /// Database used both by the bulk load and by SetValue.
        /// </summary>
        Database m_db = null;
        /// <summary>
        /// Cache of optname to optvalue text. LoadAllOptions fills it and SetValue keeps it in
        /// step; GetValue never goes to the database.
        /// </summary>
        Dictionary<string, string> m_data = null;

        public int OptQtyDecNum;
        public int OptPriceDecNum;
        public int OptAmtDecNum;
        public bool OptUseSpecialPrice;
        public int OptSpecialPriceType;
        public bool OptUseSpecialDc;
        public int OptSpecialDcInputType;
        public bool OptUseCustDcToPrice;
        public bool OptUseSpPriceAndBatchDC;
        public int OptPriceInputType;
        public bool OptPricePercentAlert;
        public bool OptFixUserStore;
        public bool OptCngBasicUnit_Buy;
        public bool OptCngBasicUnit_BuyOrd;
        public bool OptCngBasicUnit_Sale;
        public bool OptCngBasicUnit_SaleOrd;
        public bool OptAllowTStop;
        public int g_iMPriceSelection;
        public int OptTaxRoundType;
        public int OptProfitFormulaType;
        public int OptStockAlert;

        /// <summary>
        /// Six-character yyyyMM text shared by every instance, where "000000" means no opening
        /// month is set. It stays null until LoadAllOptions runs, and GetLastBeginMonth depends on
        /// it.
        /// </summary>
        public static string LastBeginMonth;

        public MultiPriceBaseType BuyMultiPriceBaseType;
        public MultiPriceBaseType SaleMultiPriceBaseType;

        public DateTime LastClosingDate;
        public bool AddonProductSet;
        public int ProductSetType;
        public bool AddonBoxManage2;
        public bool AddonPointManage;
        public bool AddonProjectManage;
        public bool AddonCustShare;
        public bool AddonAutoBuyOrder;
        public int OptUseSmartPhoneCount;
        public bool OptDemoSmartPhone;

        /// <summary>
        /// Only stores the database and creates an empty cache; no option is read until
        /// LoadAllOptions is called.
        /// </summary>
        public Options(Database _db)
        {
            m_db = _db;
            m_data = new Dictionary<string, string>();
        }

		public bool LoadAllOptions()
		{
            // Cleared so that a reload reflects the table alone; a name deleted from the table
            // stops resolving and falls back to its default.
            m_data.Clear();

            string sQuery = "SELECT optname, optvalue FROM options";
            DbDataReader reader;
            try
            {
                // A false return from the reader call ends the load before any parsing, so every
                // field keeps its previous value.
                if (m_db.ExecuteReader(sQuery, out reader, true) == false)
                {
                    return false;
                }

                while (reader.Read())
                {
                    // Dictionary.Add throws on a repeated optname, and the catch below turns that
                    // into a false return. Values are kept as text here and parsed afterwards.
                    m_data.Add(reader[0].ToString(), reader[1].ToString());
                }

                reader.Dispose();
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);
                return false;
            }

            // Each block below parses one cached value. When the text is not an integer, the field
            // keeps whatever it held before, not the default passed to GetValue. A missing or
            // empty entry yields the default text, which does parse.
            int iValue;

            if (int.TryParse(GetValue("수량소수점수", "0", false), out iValue))
            {
                this.OptQtyDecNum = iValue;
            }

            if (int.TryParse(GetValue("단가소수점수", "0", false), out iValue))
            {
                this.OptPriceDecNum = iValue;
            }

            if (int.TryParse(GetValue("금액소수점수", "0", false), out iValue))
            {
                this.OptAmtDecNum = iValue;
            }

            if (int.TryParse(GetValue("특별단가사용", "1", false), out iValue))
            {
                // Boolean options are true only for the stored value 1, so a stored 2 gives false
                // just as 0 does.
                this.OptUseSpecialPrice = (iValue == 1);
            }

            if (int.TryParse(GetValue("특별단가적용방식", "0", false), out iValue))
            {
                this.OptSpecialPriceType = iValue;
            }

            if (int.TryParse(GetValue("특별DC사용", "1", false), out iValue))
            {
                this.OptUseSpecialDc = (iValue == 1);
            }

            if (int.TryParse(GetValue("전표DC입력방식", "0", false), out iValue))
            {
                this.OptSpecialDcInputType = iValue;
            }

            if (int.TryParse(GetValue("일괄DC적용방식", "0", false), out iValue))
            {
                this.OptUseCustDcToPrice = (iValue == 1);
            }

            if (int.TryParse(GetValue("특별단가거래처할인", "0", false), out iValue))
            {
                this.OptUseSpPriceAndBatchDC = (iValue == 1);
            }

            if (int.TryParse(GetValue("부가세반올림처리", "0", false), out iValue))
            {
                this.OptTaxRoundType = iValue;
            }

            if (int.TryParse(GetValue("전표단가입력방식", "0", false), out iValue))
            {
                this.OptPriceInputType = iValue;
            }

            if (int.TryParse(GetValue("전표단가입력방식알림", "0", false), out iValue))
            {
                this.OptPricePercentAlert = (iValue == 1);
            }

            if (int.TryParse(GetValue("사용자기본창고고정", "0", false), out iValue))
            {
                this.OptFixUserStore = (iValue == 1);
            }

            if (int.TryParse(GetValue("기초단가변경Buy", "0", false), out iValue))
            {
                this.OptCngBasicUnit_Buy = (iValue == 1);
            }

            if (int.TryParse(GetValue("기초단가변경BuyOrd", "0", false), out iValue))
            {
                this.OptCngBasicUnit_BuyOrd = (iValue == 1);
            }

            if (int.TryParse(GetValue("기초단가변경Sale", "0", false), out iValue))
            {
                this.OptCngBasicUnit_Sale = (iValue == 1);
            }

            if (int.TryParse(GetValue("기초단가변경SaleOrd", "0", false), out iValue))
            {
                this.OptCngBasicUnit_SaleOrd = (iValue == 1);
            }

            if (int.TryParse(GetValue("기능제한_거래중지", "0", false), out iValue))
            {
                this.OptAllowTStop = (iValue == 1);
            }

            if (int.TryParse(GetValue("다중단가선택창", "0", false), out iValue))
            {
                this.g_iMPriceSelection = iValue;
            }

            if (int.TryParse(GetValue("이익률계산방식", "0", false), out iValue))
            {
                this.OptProfitFormulaType = iValue;
            }

            // Unlike most options here, this one defaults to 3 when the entry is missing or empty.
            if (int.TryParse(GetValue("적정재고부족알림", "3", false), out iValue))
            {
                this.OptStockAlert = iValue;
            }

            if (int.TryParse(GetValue("다중단가계산기준Buy", "0", false), out iValue))
            {
                // The integer is cast straight to the enum, so any stored number becomes a
                // MultiPriceBaseType value whether or not it matches a named member.
                this.BuyMultiPriceBaseType = (MultiPriceBaseType)iValue;
            }

            if (int.TryParse(GetValue("다중단가계산기준Sale", "0", false), out iValue))
            {
                this.SaleMultiPriceBaseType = (MultiPriceBaseType)iValue;
            }

            // Kept as raw text. GetLastBeginMonth later parses it as an integer and slices
            // characters 0-3 and 4-5 from it, so it must be six digits.
            Options.LastBeginMonth = GetValue("최종기초년월", "000000", false);

            // On failure DateTime.TryParse writes DateTime.MinValue into the out field, so the
            // fallback puts back the same date used as the default text.
            if (DateTime.TryParse(GetValue("최종마감일자", "1900-01-01", false), out LastClosingDate) == false)
            {
                LastClosingDate = new DateTime(1900, 1, 1);
            }

            if (int.TryParse(GetValue("addon_세트관리", "0", false), out iValue))
            {
                // Each addon is enabled only when its stored integer equals the one constant
                // compared here. Any other number, including the default 0, leaves the addon off.
                this.AddonProductSet = (iValue == 652852);
            }

            // The set handling type is read only when the set addon is on; otherwise
            // ProductSetType keeps its previous value.
            if (this.AddonProductSet && int.TryParse(GetValue("세트상품처리방식", "0", false), out iValue))
            {
                this.ProductSetType = iValue;
            }

            if (int.TryParse(GetValue("addon_박스관리2", "0", false), out iValue))
            {
                this.AddonBoxManage2 = (iValue == 475813);
            }

            if (int.TryParse(GetValue("addon_포인트관리", "0", false), out iValue))
            {
                this.AddonPointManage = (iValue == 931745);
            }

            if (int.TryParse(GetValue("addon_프로젝트관리", "0", false), out iValue))
            {
                this.AddonProjectManage = (iValue == 518981);
            }

            if (int.TryParse(GetValue("addon_거래처통합관리", "0", false), out iValue))
            {
                this.AddonCustShare = (iValue == 330524);
            }

            if (int.TryParse(GetValue("addon_자동발주", "0", false), out iValue))
            {
                this.AddonAutoBuyOrder = (iValue == 814787);
            }

            // Entries named with an "OFF," prefix go into global GVar settings instead of fields
            // of this object, so every reader of GVar sees them after a load.
            GVar.Printer_PosReceipt = GetValue("OFF,Printer_PosReceipt", "", false);
            GVar.POS_ReceiptPort = GetValue("OFF,POS_ReceiptPort", "COM1", false);
            GVar.POS_ReceiptRate = GMod.ConvertToInt(GetValue("OFF,POS_ReceiptRate", "9600", false));
            GVar.POS_KcpPort = GetValue("OFF,POS_KcpPort", "COM1", false);
            GVar.POS_KcpRate = GMod.ConvertToInt(GetValue("OFF,POS_KcpRate", "38400", false));
            GVar.POS_BoxPort = GetValue("OFF,POS_BoxPort", "COM1", false);
            GVar.POS_BoxRate = GMod.ConvertToInt(GetValue("OFF,POS_BoxRate", "9600", false));
            GVar.POS_Van = GMod.ConvertToInt(GetValue("OFF,POS_Van", "0", false));
            GVar.POS_TerminalNo = GetValue("OFF,POS_TerminalNo", "", false);
            // bool.Parse accepts only true or false text, in any letter case. Other text throws
            // here, outside the try block, so LoadAllOptions does not report it through its return
            // value.
            GVar.POS_OutsideLock = bool.Parse(GetValue("OFF,POS_OutsideLock", "false", false));
            GVar.POS_TerminalNoLock = bool.Parse(GetValue("OFF,POS_TerminalNoLock", "false", false));
            GVar.POS_NoSign = bool.Parse(GetValue("OFF,POS_NoSign", "false", false));
            GVar.POS_KcpSelfPrint = bool.Parse(GetValue("OFF,POS_KcpSelfPrint", "false", false));
            GVar.POS_PrintYn = bool.Parse(GetValue("OFF,POS_PrintYn", "false", false));
            GVar.POS_PrintType = GetValue("OFF,POS_PrintType", "0", false);
            GVar.POS_UpMargin = GetValue("OFF,POS_UpMargin", "0", false);
            GVar.POS_LeftMargin = GetValue("OFF,POS_LeftMargin", "0", false);

            return true;
		}

        /// <summary>
        /// Returns the cached text for _key, or _defaultValue when the name is absent or its stored
        /// text is empty. When _isRealTime is true the cache is skipped and the default is returned
        /// unchanged; every call in this class passes false.
        /// </summary>
        public string GetValue(string _key, string _defaultValue = "", bool _isRealTime = false)
        {
            if (_isRealTime == true)
            {
                return _defaultValue;
            }

            string sValue;

            if (m_data.TryGetValue(_key, out sValue) == false)
            {
                return _defaultValue;
            }

            if (sValue == string.Empty)
            {
                sValue = _defaultValue;
            }

            return sValue;
        }

        /// <summary>
        /// Writes one option and mirrors it into the cache. It checks whether the name exists and
        /// then issues an UPDATE or an INSERT. If the statement affects no rows, it returns false
        /// without touching the cache, so the cache changes only after the database has.
        /// </summary>
        public bool SetValue(string _key, string _value)
        {
            string sQuery = string.Empty;
            // The key is pasted into the existence check and the UPDATE's WHERE clause, so
            // backslashes and single quotes are doubled first. A null key becomes an empty name.
            string sSafeKey = (_key ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");

            if (m_db.IsExistRow("options", string.Format("optname='{0}'", sSafeKey)))
            {
                StringBuilder sb = new StringBuilder();
                sQuery = "UPDATE options SET ";

                m_db.UpdateAppendA(sb, "optvalue", _value);

                sb.AppendFormat(" WHERE optname = '{0}'", sSafeKey);

                sQuery += sb.ToString();

                if (m_db.ExecuteNonQuery(sQuery) <= 0)
                {
                    return false;
                }
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sQuery = "INSERT INTO options (optname, optvalue) VALUES (";

                m_db.InsertAppendA(sb, _key);
                m_db.InsertAppendA(sb, _value);

                sb.Append(")");

                sQuery += sb.ToString();

                if (m_db.ExecuteNonQuery(sQuery) <= 0)
                {
                    return false;
                }
            }

            // Both the insert and the update path end here, so GetValue returns the new text at
            // once. The cache is keyed by the unescaped _key.
            if (m_data.ContainsKey(_key))
            {
                m_data[_key] = _value;
            }
            else
            {
                m_data.Add(_key, _value);
            }

            return true;
        }

        #region 기초재고 시작월 관련

		/// <summary>
		/// Returns the opening-stock month that applies to _destDate as yyyy-MM text, or "0000-00"
		/// when there is none. A default date, or a month later than the cached LastBeginMonth,
		/// returns the cached month directly. An equal or earlier month asks customer_begin_balance
		/// for the largest yyyymm not after it.
		/// </summary>
		public static string GetLastBeginMonth(Database _db, DateTime _destDate = default(DateTime))
		{
            if (Options.LastBeginMonth == "000000")
            {
                return "0000-00";
            }

            // A default DateTime formats as "000101", which is 101 as an integer. That is why the
            // condition below tests for DateTime.MinValue explicitly instead of relying on the
            // comparison.
            int iDestYyyyMM = int.Parse(_destDate.ToString("yyyyMM"));

            if (_destDate == DateTime.MinValue || iDestYyyyMM > int.Parse(Options.LastBeginMonth))
            {
                // 가장 최근의 기초재고월보다 높다
                // 바로 return
                return string.Format("{0}-{1}", Options.LastBeginMonth.Substring(0, 4), Options.LastBeginMonth.Substring(4, 2));
            }
            else
            {
                // 가장 최근의 기초재고월과 같거나 이전의 값이 넘어왔다
                // 기초재고테이블을 Max로 따야 한다
                string sQuery = string.Format("SELECT MAX(yyyymm) FROM customer_begin_balance WHERE yyyymm <= {0}", iDestYyyyMM);
                // An empty result and "0" both mean there is no opening row at or before the
                // target month.
                string sValue = _db.ExecuteScalar(sQuery);

                if (sValue == string.Empty || sValue == "0")
                {
                    sValue = "0000-00";
                }
                else
                {
                    // Inserting a dash after the fourth character turns six-digit yyyymm text into
                    // the same yyyy-MM shape that the cached branch returns.
                    sValue = sValue.Insert(4, "-");
                }
                
                return sValue;
            }
		}

        #endregion

        public void LoadSmartPhoneOption()
        {
        }
    }  // class Options
}  // namespace J3Main.DbObject
