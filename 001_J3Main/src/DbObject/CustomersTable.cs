using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Windows;
using MjLib;
using MjLib.DB;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    /// <summary>
    /// 거래처 (customers) : 현재 미지급(cur_arrear, 매입), 미수(cur_recvbl, 매출), 포인트(cur_pt)를
    /// 전표 저장시마다 증감하여 보관한다. 기준일 잔액은 기초잔액(customer_begin_balance)에서
    /// 이후 전표와 입/출금을 더하고 빼서 구한다.
    /// </summary>
    class CustomersTable : TableBase
    {
        private const string TABLE_NAME = "customers";
        private const string CODE_FIELD = "code";

        public CustomersTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        /// <summary>
        /// 거래처 한 건 조회 (없으면 false)
        /// </summary>
        public bool LoadDataTable(out DataTable _dtTable, string _code)
        {
            _dtTable = null;
            int code;
            if (!int.TryParse(_code, out code))
                return false;

            _dtTable = m_db.GetDataTable("SELECT * FROM " + TABLE_NAME + " WHERE " + CODE_FIELD + " = @code", new[] { m_db.CreateDbParameter("@code", code) }, false);

            return _dtTable != null && _dtTable.Rows.Count > 0;
        }

        // 거래처 등록창에서 입력하는 항목
        private static readonly string[] INPUT_FIELDS = { "code1", "biztype", "ocode", "comp_name", "comp_alias", "ceo_name", "comp_sn",
            "telno", "hpno", "faxno", "email", "zipcode", "addr_m", "addr_d", "vattype", "remarks", "hidden",
            "biz_status", "biz_item", "sub_comp_sn", "tax_charge_name", "tax_charge_hpno", "tax_charge_email" };

        // 거래처 일괄변경에서 바꾸는 항목
        private static readonly string[] MULTI_FIELDS = { "charge_code", "charge_code2", "cust_cate_code", "cust_cate2_code", "cust_cate3_code",
            "tradestop_yn", "sale_price_no", "sale_dcrate", "buy_price_no", "buy_dcrate", "limit_amt", "limit_amt_off_yn",
            "print_recvbl", "settlement_day", "bankbook_code_sale", "bankbook_code_buy", "custshare", "memo" };

        /// <summary>
        /// 입력 : 등록창의 항목만 넣고 나머지는 DB 기본값. 새 코드는 행에 기록한다.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            if (GetNewCode(_dtRow, 0) <= 0)
                return false;

            if (!ExecuteInsert(_dtRow, new[] { CODE_FIELD }.Concat(INPUT_FIELDS).Concat(new[] { "data_creator", "data_updater" }).ToArray()))
                return false;

            // 최초 기초잔액(yyyymm 0)과 회계 거래처를 함께 만든다 (잔액 조회와 입/출금의 회계전표가 쓴다).
            return InsertBaseBaln(m_db, _dtRow[CODE_FIELD].ToString(), 0, 0, 0, "0")
                && AccountCustTable.InsertForOrigin(m_db, _dtRow["code1"].ToString(), 1, "ccode", _dtRow[CODE_FIELD],
                    _dtRow["ocode"], _dtRow["comp_name"], _dtRow["comp_sn"], _dtRow["biztype"], _dtRow["hidden"]);
        }

        /// <summary>
        /// 삭제 : 기초잔액과 회계 거래처, 담당자(customer_contact)와 거래처별 상품 지정(customer_x_product)도 지운다.
        /// (새 거래처는 가장 큰 코드의 다음 코드를 받으므로, 남겨 두면 다음 새 거래처가 물려받는다.)
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
                return false;

            m_db.ExecuteDeleteN("customer_begin_balance", "ccode", _code);
            m_db.ExecuteDeleteN("account_cust", "ccode", _code);
            foreach (string table in new[] { "customer_contact", "customer_x_product" })
                m_db.ExecuteNonQuery("DELETE FROM " + table + " WHERE ccode = @ccode", new[] { m_db.CreateDbParameter("@ccode", Convert.ToInt32(_code)) });

            return base.DeleteRow(_code, true);
        }

        /// <summary>
        /// 수정 : 등록창과 거래처 일괄변경의 항목을 저장하고, 회계 거래처를 따라 고친다.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            if (!ExecuteUpdate(_dtRow, INPUT_FIELDS.Concat(MULTI_FIELDS).Concat(new[] { "data_updater" }).ToArray(), CODE_FIELD))
                return false;

            // 회계 거래처도 고친 이름, 사업자번호, 구분, 숨김을 따른다. 결과는 보지 않는다 (회계 거래처가 없는 거래처도 저장된다).
            AccountCustTable.UpdateForOrigin(m_db, "ccode", _dtRow[CODE_FIELD], _dtRow["ocode"], _dtRow["comp_name"], _dtRow["comp_sn"],
                _dtRow["biztype"], _dtRow["hidden"]);

            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 새 거래처코드(code1) : 6자리 숫자 코드 중 가장 큰 것 + 1
        /// </summary>
        public string GetNewCode1()
        {
            return m_db.GetNextCodeNum(TABLE_NAME, "code1", 6, "");
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidCaseRequired("거래처명", "comp_name", _dtRow)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;

            return true;
        }

        /// <summary>
        /// 전표, 입/출금, 주문, 견적, 프로젝트, 계산서, 어음, 특별단가/할인, 포인트, 회계전표에 쓰인 거래처는 지울 수 없다.
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) return false;

            string[,] checks =
            {
                { "sale_m", "ccode", "매출전표" }, { "buy_m", "ccode", "매입전표" },
                { "receive", "ccode", "입금전표" }, { "payment", "ccode", "출금전표" },
                { "sale_ord_m", "ccode", "수주" }, { "buy_ord_m", "ccode", "발주" },
                { "estimate_m", "ccode", "견적서" }, { "customer_x_constrt", "ccode", "프로젝트" },
                { "sale_tax_m", "ccode", "매출계산서" }, { "buy_tax_m", "ccode", "매입계산서" }, { "billnote", "ccode", "어음" },
                { "special_price", "ccode", "특별단가" }, { "special_dc", "ccode", "특별할인" }, { "point_edit", "ccode", "포인트" },
            };
            return IsOkForeignKeyChecks(_code, checks, true)
                && new AccountCustTable(m_db).IsValidDeleteByOriginCode(_code, AccountCustType.Normal);
        }

        #region 현재 잔액/포인트

        /// <summary>
        /// 현재 잔액을 증감 (매입:cur_arrear, 매출:cur_recvbl)
        /// </summary>
        public static bool UpdateCurrentBalance(Database _db, int _ccode, double _amount, BizMode _bizMode)
        {
            string column = (_bizMode == BizMode.BUY) ? "cur_arrear" : "cur_recvbl";

            return AddToColumn(_db, column, _ccode, _amount);
        }

        /// <summary>
        /// 현재 포인트를 증감
        /// </summary>
        public static bool UpdateCurnPoint(Database _db, int _ccode, double _point)
        {
            return AddToColumn(_db, "cur_pt", _ccode, _point);
        }

        private static bool AddToColumn(Database _db, string _column, int _ccode, double _value)
        {
            string sql = string.Format("UPDATE {0} SET {1} = {1} + @value WHERE {2} = @code", TABLE_NAME, _column, CODE_FIELD);
            DbParameter[] sp = { _db.CreateDbParameter("@value", _value), _db.CreateDbParameter("@code", _ccode) };

            return _db.ExecuteNonQuery(sql, sp) > 0;
        }

        /// <summary>
        /// 현재 잔액 (매입:미지급, 매출:미수, 그외:미수-미지급)
        /// </summary>
        public static double GetCurnBalance(int _ccode, BizMode _bizMode)
        {
            DataRow row = GVar.Db.GetDataRow(TABLE_NAME, CODE_FIELD, _ccode.ToString(), true);
            if (row == null)
                return 0;

            return SelectBalance(_bizMode, Convert.ToDouble(row["cur_arrear"]), Convert.ToDouble(row["cur_recvbl"]));
        }

        public static double GetCurnPoint(int _ccode)
        {
            object value = GVar.Db.ExecuteScalarObject(string.Format("SELECT cur_pt FROM {0} WHERE {1} = {2}", TABLE_NAME, CODE_FIELD, _ccode));

            return (value == null || value == DBNull.Value) ? 0 : Convert.ToDouble(value);
        }

        private static double SelectBalance(BizMode _bizMode, double _arrear, double _recvbl)
        {
            if (_bizMode == BizMode.BUY) return _arrear;
            if (_bizMode == BizMode.SALE) return _recvbl;

            return _recvbl - _arrear;
        }

        #endregion

        #region 기준일 잔액

        /// <summary>
        /// 기준일(포함)까지의 잔액. _isProject이면 해당 프로젝트(gcode)의 전표/입출금만 합산
        /// </summary>
        public static double GetCurnBalance(Database _db, int _ccode, BizMode _bizMode, DateTime _date, bool _isProject, int _gcode)
        {
            DataTable dt = GetBalances(_db, _date.AddDays(1), "c.code = " + _ccode, _isProject ? _gcode : 0);
            if (dt == null || dt.Rows.Count == 0)
                return 0;

            return SelectBalance(_bizMode, Convert.ToDouble(dt.Rows[0]["arrear"]), Convert.ToDouble(dt.Rows[0]["recvbl"]));
        }

        /// <summary>
        /// 기준일 이전 거래처별 잔액 (이월용 : code, begin_arrear, begin_recvbl, begin_pt)
        /// </summary>
        /// <param name="_ccode">거래처코드(쉼표로 여러개), 공란이면 전체</param>
        /// <param name="_bizMode">BUY/SALE 이면 해당 업태(또는 매입/매출처) 거래처만</param>
        /// <param name="_isExceptHidden">숨김 거래처 제외</param>
        /// <param name="_isExceptTradeStop">거래중지 거래처 제외</param>
        /// <param name="_isExceptZero">잔액과 포인트가 모두 0인 거래처 제외</param>
        /// <param name="_ocode">사업장, -1이면 전체</param>
        /// <param name="_chargeCode">담당자, 0이면 전체</param>
        /// <param name="_gcode">프로젝트, 0이면 전체</param>
        /// <param name="_compName">거래처명 포함 검색, 공란이면 전체</param>
        /// <param name="_custCateCode">거래처 분류1, 0이면 전체</param>
        public static DataTable GetCustPrev(Database _db, DateTime _baseDate, string _ccode, BizMode _bizMode, bool _isExceptHidden, bool _isExceptTradeStop,
            bool _isExceptZero, int _ocode, int _chargeCode, int _gcode, string _compName, int _custCateCode)
        {
            StringBuilder where = new StringBuilder("1 = 1");
            if (!string.IsNullOrEmpty(_ccode)) where.AppendFormat(" AND c.code IN ({0})", ToCodeList(_ccode));
            if (_bizMode == BizMode.BUY || _bizMode == BizMode.SALE) where.AppendFormat(" AND (c.biztype = {0} OR c.biztype = {1})", (int)_bizMode, (int)BizType.MO_MAECHUL);
            if (_isExceptHidden) where.Append(" AND c.hidden = 0");
            if (_isExceptTradeStop) where.Append(" AND c.tradestop_yn = 0");
            if (_ocode >= 0) where.AppendFormat(" AND c.ocode = {0}", _ocode);
            if (_chargeCode > 0) where.AppendFormat(" AND c.charge_code = {0}", _chargeCode);
            if (!string.IsNullOrEmpty(_compName)) where.AppendFormat(" AND c.comp_name LIKE '%{0}%'", _db.AddSlashes(_compName));
            if (_custCateCode > 0) where.AppendFormat(" AND c.cust_cate_code = {0}", _custCateCode);

            DataTable dt = GetBalances(_db, _baseDate, where.ToString(), _gcode);
            if (dt == null)
                return null;

            dt.Columns["ccode"].ColumnName = "code";
            dt.Columns["arrear"].ColumnName = "begin_arrear";
            dt.Columns["recvbl"].ColumnName = "begin_recvbl";
            dt.Columns["pt"].ColumnName = "begin_pt";

            if (_isExceptZero)
            {
                foreach (DataRow row in dt.Select("begin_arrear = 0 AND begin_recvbl = 0 AND begin_pt = 0"))
                    dt.Rows.Remove(row);
            }

            return dt;
        }

        /// <summary>
        /// 기준일(yyyy-MM-dd) 이전 거래처별 잔액 (ccode, arrear, recvbl, pt)
        /// </summary>
        /// <param name="_ccodes">거래처코드(쉼표로 여러개), 공란이면 전체</param>
        public static DataTable GetCustAllPrev(Database _db, string _date, string _ccodes)
        {
            string where = string.IsNullOrEmpty(_ccodes) ? "1 = 1" : string.Format("c.code IN ({0})", ToCodeList(_ccodes));

            return GetBalances(_db, DateTime.Parse(_date), where, 0);
        }

        /// <summary>
        /// 기초잔액 등록 (같은 년월의 기존 기초잔액은 대체)
        /// </summary>
        /// <param name="_yyyymm">기초년월(yyyyMM), "0"은 최초 기초잔액</param>
        public static bool InsertBaseBaln(Database _db, string _ccode, double _arrear, double _recvbl, double _pt, string _yyyymm)
        {
            int ccode = int.Parse(_ccode);
            int yyyymm = int.Parse(_yyyymm);

            _db.ExecuteNonQuery("DELETE FROM customer_begin_balance WHERE yyyymm = @yyyymm AND ccode = @ccode",
                new[] { _db.CreateDbParameter("@yyyymm", yyyymm), _db.CreateDbParameter("@ccode", ccode) });

            string sql = "INSERT INTO customer_begin_balance (yyyymm, ccode, begin_arrear, begin_recvbl, begin_pt, data_created, data_creator, data_updater)"
                + " VALUES (@yyyymm, @ccode, @arrear, @recvbl, @pt, NOW(), @creator, @updater)";
            DbParameter[] sp = { _db.CreateDbParameter("@yyyymm", yyyymm), _db.CreateDbParameter("@ccode", ccode),
                _db.CreateDbParameter("@arrear", _arrear), _db.CreateDbParameter("@recvbl", _recvbl), _db.CreateDbParameter("@pt", _pt),
                _db.CreateDbParameter("@creator", GVar.LoginUser.UserCode), _db.CreateDbParameter("@updater", GVar.LoginUser.UserCode) };

            return _db.ExecuteNonQuery(sql, sp) > 0;
        }

        /// <summary>
        /// _toDate 이전(미포함)의 거래처별 잔액 (조건에 맞는 모든 거래처) : 최종 기초년월의 기초잔액 + 기초년월 이후 매입/매출 전표 합계
        /// - 출금/입금(금액+할인+사용포인트). 포인트는 기초포인트 + 매출 적립 + 입금 적립 - 입금 사용.
        /// </summary>
        private static DataTable GetBalances(Database _db, DateTime _toDate, string _custWhere, int _gcode)
        {
            string beginMonth = Options.GetLastBeginMonth(_db, _toDate.AddDays(-1));
            string range = "{0} < " + SqlDate(_db, _toDate.Date);
            if (beginMonth != "0000-00")
                range += " AND {0} >= " + SqlDate(_db, DateTime.Parse(beginMonth + "-01"));
            string project = (_gcode > 0) ? " AND {0}.gcode = " + _gcode : string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT a.ccode, SUM(a.arrear) AS arrear, SUM(a.recvbl) AS recvbl, SUM(a.pt) AS pt FROM (");
            // 거래가 없는 거래처도 0으로 나오도록 모든 거래처를 한 줄씩 넣는다.
            sb.Append(" SELECT c.code AS ccode, 0 AS arrear, 0 AS recvbl, 0 AS pt FROM customers AS c");
            sb.AppendFormat(" UNION ALL SELECT b.ccode, b.begin_arrear, b.begin_recvbl, b.begin_pt FROM customer_begin_balance AS b WHERE b.yyyymm = {0}", beginMonth.Replace("-", string.Empty));
            sb.Append(" UNION ALL SELECT m.ccode, d.tot_amt, 0, 0 FROM buy_m AS m INNER JOIN buy_d AS d ON m.midx = d.midx WHERE ")
                .AppendFormat(range, "m.dealdate").AppendFormat(project, "d");
            sb.Append(" UNION ALL SELECT m.ccode, 0, d.tot_amt, d.savepoint FROM sale_m AS m INNER JOIN sale_d AS d ON m.midx = d.midx WHERE ")
                .AppendFormat(range, "m.dealdate").AppendFormat(project, "d");
            sb.Append(" UNION ALL SELECT r.ccode, -(r.amount + r.dc + r.usepoint), 0, 0 FROM payment AS r WHERE ")
                .AppendFormat(range, "r.dealdate").AppendFormat(project, "r");
            sb.Append(" UNION ALL SELECT r.ccode, 0, -(r.amount + r.dc + r.usepoint), r.savepoint - r.usepoint FROM receive AS r WHERE ")
                .AppendFormat(range, "r.dealdate").AppendFormat(project, "r");
            sb.AppendFormat(") AS a INNER JOIN customers AS c ON a.ccode = c.code WHERE {0} GROUP BY a.ccode ORDER BY a.ccode", _custWhere);

            return _db.GetDataTable(sb.ToString(), true, false);
        }

        /// <summary>
        /// 쉼표로 구분된 코드목록을 숫자만으로 다시 만든다. (" 012, 7" → "12,7")
        /// </summary>
        private static string ToCodeList(string _codes)
        {
            return string.Join(",", _codes.Split(',').Select(s => int.Parse(s.Trim()).ToString()));
        }

        #endregion

        #region 여신한도, 거래중지, POS 기본고객

        /// <summary>
        /// 외상(여신)한도 초과 여부. 초과이면 안내 후 true
        /// </summary>
        /// <param name="_amount">이번에 추가될 금액</param>
        /// <param name="_isNoMessage">true : 안내하지 않음</param>
        public static bool IsOverCreditLimit(Database _db, int _ccode, double _amount, bool _isNoMessage)
        {
            DataRow row = _db.GetDataRow(TABLE_NAME, CODE_FIELD, _ccode.ToString(), true);
            if (row == null)
                return false;

            return IsOverCreditLimit(row, Convert.ToDouble(row["cur_recvbl"]), _amount, _isNoMessage);
        }

        /// <summary>
        /// 외상(여신)한도 초과 여부 : 한도(limit_amt)가 있고 한도해제(limit_amt_off_yn)가 아닐때 현재잔액 + 금액 > 한도
        /// </summary>
        public static bool IsOverCreditLimit(DataRow _custRow, double _curBalance, double _amount, bool _isNoMessage)
        {
            double limit = Convert.ToDouble(_custRow["limit_amt"]);
            if (limit <= 0 || Convert.ToBoolean(_custRow["limit_amt_off_yn"]))
                return false;

            if (_curBalance + _amount <= limit)
                return false;

            if (!_isNoMessage)
            {
                MsgBox.ShowExclamation(string.Format("외상한도를 초과하였습니다.\n\n한도금액 : {0:n0}\n현재잔액 : {1:n0}\n거래금액 : {2:n0}",
                    limit, _curBalance, _amount), "외상한도 초과");
            }

            return true;
        }

        /// <summary>
        /// 거래중지 거래처이면 안내 후 true
        /// </summary>
        public static bool IsSaleStopYn(Database _db, int _ccode)
        {
            object value = _db.ExecuteScalarObject(string.Format("SELECT tradestop_yn FROM {0} WHERE {1} = {2}", TABLE_NAME, CODE_FIELD, _ccode));
            if (value == null || value == DBNull.Value || !Convert.ToBoolean(value))
                return false;
            // 기능제한_거래중지 : 거래중지 거래처와의 거래를 허용
            if (GVar.ConfigDB.OptAllowTStop)
                return false;

            MsgBox.ShowExclamation("거래중지된 거래처입니다.", "거래중지");
            return true;
        }

        /// <summary>
        /// POS 기본고객 코드 (사업장별 POS_CCODE_{ocode}). POS_CCODE_SET이면 사용자별 설정, 아니면 DB 설정. 없으면 ""
        /// </summary>
        public static string GetPosBaseCCode()
        {
            string key = "POS_CCODE_" + GVar.LoginUser.OfficeCode.ToString();

            if (GVar.ConfigDB.GetValue("POS_CCODE_SET", false.ToString(), false) == true.ToString())
                return GMod.GetUserConfig("PosSetUpWindow", BizConfigLocation.UserConfig).GetValue(key, string.Empty);

            return GVar.ConfigDB.GetValue(key, string.Empty, false);
        }

        #endregion

        public static string GetName(string _code, Database _db)
        {
            int code;
            if (!int.TryParse(_code, out code)) return string.Empty;

            return _db.ExecuteScalar("SELECT comp_alias FROM " + TABLE_NAME + " WHERE " + CODE_FIELD + " = @code", new[] { _db.CreateDbParameter("@code", code) }, false);
        }

        /// <summary>
        /// 사업장의 숨기지 않은 매입처(BUY) 또는 매출처(SALE) 목록 (매입매출처 포함). _findWhere : 검색어 조건(없으면 "")
        /// </summary>
        public static DataTable GetListByBizMode(Database _db, int _ocode, BizMode _bizMode, string _findWhere)
        {
            string sql = "SELECT code, code1, comp_name, comp_alias, ceo_name, telno FROM " + TABLE_NAME
                + " WHERE ocode = @ocode AND (biztype = @biztype OR biztype = 2) AND hidden = 0";
            if (_findWhere != string.Empty)
                sql += " AND (" + _findWhere + ")";

            return _db.GetDataTable(sql + " ORDER BY code", new[] { _db.CreateDbParameter("@ocode", _ocode), _db.CreateDbParameter("@biztype", (int)_bizMode) }, false);
        }

        #region FindBox
        internal class DataFind : IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new CustomersFindWindow(_parms);
            }

            public FindWindowParamsBase GetFindParams()
            {
                return new CustomersFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["comp_alias"].ToString();
            }

            public string GetNameByCode(string _code, Database _db)
            {
                return GetName(_code, _db);
            }
        }
        #endregion FindBox
    }
}
