/*
 * Reads and writes the receive (sale) and payment (buy) ledger tables, and keeps the customers
 * table, a log table and accounting vouchers in step with them. A caller builds a row with
 * GetNewRow. InsertRow_Biz or UpdateRow_Biz then validates it, writes it to the table chosen by
 * BizMode, and adjusts the customer's balance and point columns; the OffSet variants write one row
 * to both tables. UpdateRow_Biz first saves the stored points in a field through GetOldPoint,
 * because the write overwrites them. Deal numbers, log rows and vouchers are separate later calls
 * keyed by the row's nidx.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using MjLib;
using MjLib.DB;
using static J3Main.Modules.FillComboBoxUtil;

namespace J3Main.DbObject
{
    /// <summary>
    /// 테이블 : received, payment
    /// </summary>
	class RecvPayTable : TableBase
	{
		#region Internal Constants

		/// <summary>
		/// Bounds passed to IsValidCaseRange, and used only when a new row arrives with its own key
		/// already filled in.
		/// </summary>
		private const int CODE_MIN = 1;				// 코드 체계의 최소값
		private const int CODE_MAX = 1000000;		// 코드 체계의 최대값

		/// <summary>
		/// receive is the table handed to the base constructor, so the base-class checks and
		/// KeyField refer to it even when a method writes to payment.
		/// </summary>
		private const string RECEIVE_TABLE_NAME = "receive";		// 테이블 이름
		private const string RECEIVE_TABLE_PK = "nidx";				// 테이블의 PK 필드명
        private const string PAYMENT_TABLE_NAME = "payment";		// 테이블 이름
        /// <summary>
        /// Both ledger tables use "nidx" as their key, which is why UpdateTable, UpdateTable_OffSet
        /// and WriteLog can put RECEIVE_TABLE_PK in payment statements and still hit the right
        /// column.
        /// </summary>
        private const string PAYMENT_TABLE_PK = "nidx";				// 테이블의 PK 필드명
        /// <summary>
        /// "code" is the value field of the combo box source, and it is also used as the customers
        /// key column in the WHERE clauses of both customer updates.
        /// </summary>
        private const string CODE_TABLE_NAME = "code_dictionary";	// 테이블 이름
        private const string CODE_TABLE_PK = "code";				// 테이블의 PK 필드명

		private const string CUSTOMERS_TABLE_NAME = "customers";		// 거래처 테이블 이름

		#endregion

        /// <summary>
        /// Point delta (usepoint minus savepoint) of the stored record before an edit. GetOldPoint
        /// writes it and only UpdateTable_Customers_Point reads it, in EDIT mode. It is instance
        /// state, so edits of different rows must not interleave between those two calls.
        /// </summary>
        private double m_dOldPoint_Save;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db"></param>
        public RecvPayTable(Database _db)
            : base(_db, RECEIVE_TABLE_NAME, RECEIVE_TABLE_PK, true)
        {
            // Starts at zero, so an EDIT point correction that runs before any GetOldPoint call
            // subtracts nothing.
            m_dOldPoint_Save = 0;
        }

        #region Method On Override

        /// <summary>
        /// 재정의된 입력 테이블제어
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Returns true without touching the database, so the generic base-class insert does
            // nothing for this table; actual inserts go through InsertRow_Biz and
            // InsertRow_OffSet.
            return (true);
        }

        /// <summary>
        /// 재정의된 수정 테이블제어
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Reports success and writes nothing, like the insert override; edits go through
            // UpdateRow_Biz and UpdateRow_OffSet.
            return (true);
        }

        /// <summary>
        /// 재정의된 삭제 테이블제어
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // Reports success without deleting; records are deleted only through DeleteRow_Biz.
            return (true);
        }        

        #endregion Method On Override

        #region Table Access Method

        /// <summary>
        /// receive-매출/payment-매입테이블 입력로우
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public bool InsertRow_OffSet(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Callers that have already run IsValidInput pass true to skip a second pass. ADDNEW
            // rules apply here, so a key filled in by the caller is checked for range and
            // uniqueness.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            // One DataRow feeds both inserts, and each InsertTable writes its new identity into
            // the row's key. After these two calls the row holds the payment id, not the receive
            // id.
            if (!InsertTable(_dtRow, BizMode.SALE))
                return false;
            if (!InsertTable(_dtRow, BizMode.BUY))
                return false;

            // The sale side sets cur_recvbl and the buy side sets cur_arrear, each from the row's
            // column of that name, so the row must carry both columns. This path never touches
            // cur_pt.
            if (!UpdateTable_Customers(_dtRow, BizMode.SALE))
                return false;
            if (!UpdateTable_Customers(_dtRow, BizMode.BUY))
                return false;

            return (true);
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 입력로우
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <param name="_bizMode"></param>
        /// <returns></returns>
        public bool InsertRow_Biz(DataRow _dtRow, bool _isCheckedValidity = false, BizMode _bizMode = BizMode.BOTH)
        {

            // Same validation rule as the offset insert: it is skipped when the caller passes
            // true.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            // The table follows _bizMode: SALE writes receive and BUY writes payment. The new key
            // is stored back into the row before the customer updates run.
            if (!InsertTable(_dtRow, _bizMode))
                return false;

            if (!UpdateTable_Customers(_dtRow, _bizMode))
                return false;

            // Runs last, after the ledger row and the balance are written. In ADDNEW mode the full
            // usepoint minus savepoint of this row is taken off cur_pt, and no earlier value is
            // reversed.
            if (!UpdateTable_Customers_Point(_dtRow, SaveMode.ADDNEW))
                return (false);

            return (true);
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 입력로우별 테이블 처리로드
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_bizMode"></param>
        /// <returns></returns>
        private bool InsertTable(DataRow _dtRow, BizMode _bizMode)
        {
            // sql receives "INSERT INTO table (columns) VALUES (" and q collects the value list,
            // then the two are joined. Every value appended below must stay in exactly the column
            // order of the chosen header.
            string sql = string.Empty;
            StringBuilder q = new StringBuilder();

            // receive has three more columns than payment (ret_pair_nidx, approvaltype,
            // changemoney), placed between input_type and data_created. Their values are added
            // only in the matching SALE branch further down.
            if (_bizMode == BizMode.SALE)
            {
                sql = string.Format("INSERT INTO {0} (ocode, dealdate, ccode, dealtype, amount,dc, total, fee, savepoint, usepoint, subcode, submemo, billnote_code, card_code, bankbook_code, expiredate, charge_code, remarks, dealidx, gcode, input_type, ret_pair_nidx, approvaltype, changemoney,data_created, data_creator, data_updater) VALUES (", RECEIVE_TABLE_NAME);
            }
            else if (_bizMode == BizMode.BUY)
            {
                sql = string.Format("INSERT INTO {0} (ocode, dealdate, ccode, dealtype, amount,dc, total, fee, savepoint, usepoint, subcode, submemo, billnote_code, card_code, bankbook_code, expiredate, charge_code, remarks, dealidx, gcode, input_type, data_created, data_creator, data_updater) VALUES (", PAYMENT_TABLE_NAME);
            }

            // Each m_db.InsertAppend* call adds one value to q. The N, A and D variants are chosen
            // per column as below, and null is passed for the empty cases.
            m_db.InsertAppendN(q, _dtRow["ocode"]);

            string ymd = string.Empty;

            // The DateTime is printed and parsed back, then reformatted as yyyy-MM-dd so that only
            // the date part goes into the statement. If parsing yields DateTime.MinValue, the
            // original text is kept. An empty value, which includes DBNull because it prints as
            // "", sends null.
            if (_dtRow["dealdate"].ToString() != string.Empty)
            {
                ymd = _dtRow["dealdate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(ymd);

                if (tmpDT != DateTime.MinValue)
                {
                    ymd = tmpDT.ToString("yyyy-MM-dd");
                }

                m_db.InsertAppendA(q, ymd);
            }
            else
            {
                m_db.InsertAppendA(q, null);
            }

            m_db.InsertAppendN(q, _dtRow["ccode"]);
            m_db.InsertAppendN(q, _dtRow["dealtype"]);
            m_db.InsertAppendN(q, _dtRow["amount"]);
            m_db.InsertAppendN(q, _dtRow["dc"]);
            m_db.InsertAppendN(q, _dtRow["total"]);
            m_db.InsertAppendN(q, _dtRow["fee"]);
            m_db.InsertAppendN(q, _dtRow["savepoint"]);
            m_db.InsertAppendN(q, _dtRow["usepoint"]);
            m_db.InsertAppendA(q, _dtRow["subcode"]);
            m_db.InsertAppendA(q, _dtRow["submemo"]);

            // Empty text, which includes DBNull, becomes null for billnote_code. card_code,
            // bankbook_code and dealidx below follow the same rule, so the DBNull defaults set by
            // GetNewRow reach the table as nulls.
            if (_dtRow["billnote_code"].ToString() != string.Empty)
            {
                m_db.InsertAppendA(q, _dtRow["billnote_code"]);
            }
            else
            {
                m_db.InsertAppendA(q, null);
            }

            if (_dtRow["card_code"].ToString() != string.Empty)
            {
                m_db.InsertAppendN(q, _dtRow["card_code"]);
            }
            else
            {
                m_db.InsertAppendN(q, null);
            }

            if (_dtRow["bankbook_code"].ToString() != string.Empty)
            {
                m_db.InsertAppendN(q, _dtRow["bankbook_code"]);
            }
            else
            {
                m_db.InsertAppendN(q, null);
            }

            string valid_through = string.Empty; // 유효기간

            // expiredate is reformatted the same way as dealdate, but goes through the date
            // appender InsertAppendD.
            if (_dtRow["expiredate"].ToString() != string.Empty)
            {
                valid_through = _dtRow["expiredate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(valid_through);

                if (tmpDT != DateTime.MinValue)
                {
                    valid_through = tmpDT.ToString("yyyy-MM-dd");
                }

                m_db.InsertAppendD(q, valid_through);
            }
            else
            {
                m_db.InsertAppendD(q, null);
            }
            // charge_code, remarks, gcode and input_type have no empty check and are passed as
            // they are.
            m_db.InsertAppendN(q, _dtRow["charge_code"]);
            m_db.InsertAppendA(q, _dtRow["remarks"]);

            if (_dtRow["dealidx"].ToString() != string.Empty)
            {
                m_db.InsertAppendN(q, _dtRow["dealidx"]);
            }
            else
            {
                m_db.InsertAppendN(q, null);
            }
            m_db.InsertAppendN(q, _dtRow["gcode"]);
            m_db.InsertAppendN(q, _dtRow["input_type"]);

            // Sits after input_type so the three receive-only values line up with the extra
            // columns in the SALE header.
            if (_bizMode == BizMode.SALE)
            {
                m_db.InsertAppendN(q, _dtRow["ret_pair_nidx"]);
                m_db.InsertAppendN(q, _dtRow["approvaltype"]);
                m_db.InsertAppendN(q, _dtRow["changemoney"]);
            }
            
			// data_created comes from the server's NOW(). data_creator and data_updater both come
			// from the row.
			m_db.InsertAppendN(q, "NOW()");
            m_db.InsertAppendN(q, _dtRow["data_creator"]);
            m_db.InsertAppendN(q, _dtRow["data_updater"]);

            // Closes the value list. q itself never opened one, because the header string already
            // ends with "VALUES (".
            q.Append(")");
            sql += q.ToString();

            // 입력로우수가 1개 이므로
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            // 생성된 KeyField값을 읽어, 내부적인 DataRow 객체에 적재
            int keyValue = m_db.GetLastInsertID();
            // Writing the identity into the key given to the base constructor lets callers use
            // _dtRow["nidx"] right away for GetDealNum, UpdateDealNum, SetAccount and WriteLog.
            _dtRow[KeyField] = keyValue;

            return true;
        }

        // 이전 포인트 가져오기
        private void GetOldPoint(DataRow _dtRow)
        {
            // Reads the stored usepoint minus savepoint of the record that matches both the row's
            // nidx and its ccode. It must run before UpdateTable overwrites those two columns.
            string sql = string.Empty;
            string value = string.Empty;

            // The query always targets receive, whatever mode the caller is editing in.
            sql = " select usepoint - `savepoint` as oldpoint from receive";
            sql += " WHERE nidx = " + _dtRow["nidx"];
            sql += " and ccode = " + _dtRow["ccode"];

            value = GVar.Db.ExecuteScalar(sql);

            // When nothing matches, for example because the row's ccode differs from the stored
            // one, the result is empty. The delta is then zero and no earlier points are reversed.
            if (value == "")
            {
                m_dOldPoint_Save = 0;
                return;
            }

            // Example: stored usepoint 100 and savepoint 30 give a delta of 70, which
            // UpdateTable_Customers_Point later subtracts.
            m_dOldPoint_Save = double.Parse(value);
        }

        /// <summary>
        /// customers 테이블 cur_recvbl / cur_arrear 값 처리
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_bizMode"></param>
        /// <returns></returns>
        private bool UpdateTable_Customers(DataRow _dtRow, BizMode _bizMode)
        {
            // Builds "UPDATE customers SET <balance column> WHERE code = <ccode>". UpdateAppendN
            // is given the row and the column name to assign.
            string sql = string.Empty;
            StringBuilder q = new StringBuilder();

            // SQL 조립
            sql = string.Format("UPDATE {0} SET ", CUSTOMERS_TABLE_NAME);

            // SALE selects cur_recvbl and BUY selects cur_arrear.
            if (_bizMode == BizMode.SALE)
            {
                m_db.UpdateAppendN(q, _dtRow, "cur_recvbl");
            }
            else if (_bizMode == BizMode.BUY)
            {
                m_db.UpdateAppendN(q, _dtRow, "cur_arrear");
            }

            // where 절 완성 및 조립
            q.AppendFormat(" WHERE {0} = {1}", CODE_TABLE_PK, _dtRow["ccode"]);
            // The customer is found by the row's ccode, matched against the customers column named
            // by CODE_TABLE_PK.
            sql += q.ToString();

            // 갱신로우수가 1개 이하
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            // A false return means no customer row changed, and it stops the calling method before
            // its later steps.
            return true;
        }

        /// <summary>
        /// Adds the negated point delta of this row to customers.cur_pt. On insert the delta is
        /// usepoint minus savepoint. On edit the stored delta saved by GetOldPoint is subtracted as
        /// well, so only the change is applied.
        /// </summary>
        private bool UpdateTable_Customers_Point(DataRow _dtRow, SaveMode _SaveMode)
        {
            string sql = string.Empty;
            double usepoint = 0;
            double savepoint = 0;
            double newpoint = 0;
            double diffpont = 0; // 수정시 기존 포인트

            // double.Parse works on the text form, so both columns must be filled. DBNull prints
            // as "" and makes it throw FormatException.
            usepoint = double.Parse(_dtRow["usepoint"].ToString());
            savepoint = double.Parse(_dtRow["savepoint"].ToString());
            
            if (_SaveMode == SaveMode.EDIT)
            {
                diffpont = m_dOldPoint_Save;
            }

            // Edit example: old delta 70, new usepoint 50 and savepoint 20 give 50 - 20 - 70 =
            // -40, so cur_pt rises by 40. Together with the -70 from the original insert, the net
            // effect is -30, the new row's own delta. An insert with the same values gives 30 and
            // lowers cur_pt by 30.
            newpoint = usepoint - savepoint - diffpont;

            StringBuilder q = new StringBuilder();

            // SQL 조립
            sql = string.Empty;
            sql = string.Format("UPDATE {0} SET ", CUSTOMERS_TABLE_NAME);
            // Because newpoint is negated, points used lower cur_pt and points saved raise it.
            sql += " cur_pt = cur_pt + " + (newpoint * -1);


            // where 절 완성 및 조립
            q.AppendFormat(" WHERE {0} = {1}", CODE_TABLE_PK, _dtRow["ccode"]);
            sql += q.ToString();

            // 갱신로우수가 1개 이하
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return (false);

            return (true);
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 수정로우
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <param name="_bizMode"></param>
        /// <param nidx="_sNidx"></param>
        /// <returns></returns>
        public bool UpdateRow_OffSet(DataRow _dtRow, string _sNidx, bool _isCheckedValidity = false, BizMode _bizMode = BizMode.BOTH)
        {
            // EDIT mode runs only the common checks for length and required fields; keys are not
            // range-checked.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;
            }

            // Writes to the record whose key is _sNidx instead of the row's own nidx. This lets
            // one DataRow update paired receive and payment records that have different keys.
            if (!UpdateTable_OffSet(_dtRow, _bizMode, _sNidx))
                return false;

            // The balance column is refreshed as in the insert path. Points are not touched on the
            // offset path.
            if (!UpdateTable_Customers(_dtRow, _bizMode))
                return false;

            return (true);
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 OffSet 연동되는 데이타 수정
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_bizMode"></param>
        /// <param nidx="_sNidx"></param>
        /// <returns></returns>
        private bool UpdateTable_OffSet(DataRow _dtRow, BizMode _bizMode, string _sNidx)
        {
            // Builds the same SET list as UpdateTable. The differences are that the target key
            // comes from _sNidx and approvaltype is not written.
            string sql = string.Empty;
            StringBuilder q = new StringBuilder();

            // SQL 조립
            if (_bizMode == BizMode.SALE)
            {
                // The mode picks only the table; the assignments below are identical for both.
                sql = "UPDATE receive SET ";
            }
            else if (_bizMode == BizMode.BUY)
            {
                sql = "UPDATE payment SET ";
            }

            // Each UpdateAppend* call adds one column assignment to q. The overload taking the row
            // is given a column name; the other overload takes a name and an explicit value.
            m_db.UpdateAppendN(q, _dtRow, "ocode");

            string ymd = string.Empty;

            if (_dtRow["dealdate"].ToString() != string.Empty)
            {
                ymd = _dtRow["dealdate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(ymd);

                if (tmpDT != DateTime.MinValue)
                {
                    ymd = tmpDT.ToString("yyyy-MM-dd");
                }

                m_db.UpdateAppendA(q, "dealdate", ymd);
            }
            else
            {
                m_db.UpdateAppendA(q, "dealdate", null);
            }

            m_db.UpdateAppendN(q, _dtRow, "ccode");
            m_db.UpdateAppendN(q, _dtRow, "dealtype");
            m_db.UpdateAppendN(q, _dtRow, "amount");
            m_db.UpdateAppendN(q, _dtRow, "dc");
            m_db.UpdateAppendN(q, _dtRow, "total");
            m_db.UpdateAppendN(q, _dtRow, "fee");
            m_db.UpdateAppendN(q, _dtRow, "savepoint");
            m_db.UpdateAppendN(q, _dtRow, "usepoint");
            m_db.UpdateAppendA(q, _dtRow, "subcode");
            m_db.UpdateAppendA(q, _dtRow, "submemo");

            // Unlike the insert path, these checks compare with DBNull.Value. An empty string here
            // is passed on through the row overload rather than turned into null. The null for
            // billnote_code goes through the N variant.
            if (_dtRow["billnote_code"] != DBNull.Value)
            {
                m_db.UpdateAppendA(q, _dtRow, "billnote_code");
            }
            else
            {
                m_db.UpdateAppendN(q, "billnote_code", null);
            }

            if (_dtRow["card_code"] != DBNull.Value)
            {
                m_db.UpdateAppendN(q, _dtRow, "card_code");
            }
            else
            {
                m_db.UpdateAppendN(q, "card_code", null);
            }

            if (_dtRow["bankbook_code"] != DBNull.Value)
            {
                m_db.UpdateAppendN(q, _dtRow, "bankbook_code");
            }
            else
            {
                m_db.UpdateAppendN(q, "bankbook_code", null);
            }

            string valid_through = string.Empty; // 유효기간

            if (_dtRow["expiredate"].ToString() != string.Empty)
            {
                valid_through = _dtRow["expiredate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(valid_through);

                if (tmpDT != DateTime.MinValue)
                {
                    valid_through = tmpDT.ToString("yyyy-MM-dd");
                }

                m_db.UpdateAppendA(q, "expiredate", valid_through);
            }
            else
            {
                m_db.UpdateAppendA(q, "expiredate", null);
            }
            m_db.UpdateAppendN(q, _dtRow, "charge_code");
            m_db.UpdateAppendA(q, _dtRow, "remarks");

            // dealidx follows the same DBNull rule and is written as null when missing.
            if (_dtRow["dealidx"] != DBNull.Value)
            {
                m_db.UpdateAppendN(q, _dtRow, "dealidx");
            }
            else
            {
                m_db.UpdateAppendN(q, "dealidx", null);
            }
            m_db.UpdateAppendN(q, _dtRow, "gcode");
            m_db.UpdateAppendN(q, _dtRow, "input_type");
            m_db.UpdateAppendN(q, _dtRow, "data_updater");

            // int.Parse throws FormatException if _sNidx is not a whole number, and it does so
            // before any SQL runs.
            q.AppendFormat(" WHERE {0} = {1}", RECEIVE_TABLE_PK, int.Parse(_sNidx));
            sql += q.ToString();

            // 갱신로우수가 1개 이하
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 수정로우
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <param name="_bizMode"></param>
        /// <returns></returns>
        public bool UpdateRow_Biz(DataRow _dtRow, bool _isCheckedValidity = false, BizMode _bizMode = BizMode.BOTH)
        {
            // Validation is skipped when the caller passes true; otherwise EDIT rules apply.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;
            }

            // Must come before UpdateTable, which replaces the stored usepoint and savepoint this
            // call reads. UpdateTable_Customers_Point below relies on the delta it saves.
            GetOldPoint(_dtRow); // 이전 포인트 가져오기

            // A failed write returns false before the customer balance or the points are touched.
            if (!UpdateTable(_dtRow, _bizMode))
                return false;

            if (!UpdateTable_Customers(_dtRow, _bizMode))
                return false;

            // EDIT mode makes the point update apply only the difference from the delta saved
            // above.
            if (!UpdateTable_Customers_Point(_dtRow, SaveMode.EDIT))
                return (false);

            return (true);
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 수정로우별 테이블 처리로드
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_bizMode"></param>
        /// <returns></returns>
        private bool UpdateTable(DataRow _dtRow, BizMode _bizMode)
        {
            // Same SET list as UpdateTable_OffSet, except that the key comes from the row's own
            // nidx and SALE also writes approvaltype.
            string sql = string.Empty;
            StringBuilder q = new StringBuilder();

            // SQL 조립
            if (_bizMode == BizMode.SALE)
            {
                sql = "UPDATE receive SET ";
            }
            else if (_bizMode == BizMode.BUY)
            {
                sql = "UPDATE payment SET ";
            }

            // The date and null handling below matches UpdateTable_OffSet line for line, so a
            // change to one usually needs the same change in the other.
            m_db.UpdateAppendN(q, _dtRow, "ocode");

            string ymd = string.Empty;

            if (_dtRow["dealdate"].ToString() != string.Empty)
            {
                ymd = _dtRow["dealdate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(ymd);

                if (tmpDT != DateTime.MinValue)
                {
                    ymd = tmpDT.ToString("yyyy-MM-dd");
                }

                m_db.UpdateAppendA(q, "dealdate", ymd);
            }
            else
            {
                m_db.UpdateAppendA(q, "dealdate", null);
            }

            m_db.UpdateAppendN(q, _dtRow, "ccode");
            m_db.UpdateAppendN(q, _dtRow, "dealtype");
            m_db.UpdateAppendN(q, _dtRow, "amount");
            m_db.UpdateAppendN(q, _dtRow, "dc");
            m_db.UpdateAppendN(q, _dtRow, "total");
            m_db.UpdateAppendN(q, _dtRow, "fee");
            m_db.UpdateAppendN(q, _dtRow, "savepoint");
            m_db.UpdateAppendN(q, _dtRow, "usepoint");
            m_db.UpdateAppendA(q, _dtRow, "subcode");
            m_db.UpdateAppendA(q, _dtRow, "submemo");

            if (_dtRow["billnote_code"] != DBNull.Value)
            {
                m_db.UpdateAppendA(q, _dtRow, "billnote_code");
            }
            else
            {
                m_db.UpdateAppendN(q, "billnote_code", null);
            }

            if (_dtRow["card_code"] != DBNull.Value)
            {
                m_db.UpdateAppendN(q, _dtRow, "card_code");
            }
            else
            {
                m_db.UpdateAppendN(q, "card_code", null);
            }

            if (_dtRow["bankbook_code"] != DBNull.Value)
            {
                m_db.UpdateAppendN(q, _dtRow, "bankbook_code");
            }
            else
            {
                m_db.UpdateAppendN(q, "bankbook_code", null);
            }

            string valid_through = string.Empty; // 유효기간

            if (_dtRow["expiredate"].ToString() != string.Empty)
            {
                valid_through = _dtRow["expiredate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(valid_through);

                if (tmpDT != DateTime.MinValue)
                {
                    valid_through = tmpDT.ToString("yyyy-MM-dd");
                }

                m_db.UpdateAppendA(q, "expiredate", valid_through);
            }
            else
            {
                m_db.UpdateAppendA(q, "expiredate", null);
            }
            m_db.UpdateAppendN(q, _dtRow, "charge_code");
            m_db.UpdateAppendA(q, _dtRow, "remarks");

            if (_dtRow["dealidx"] != DBNull.Value)
            {
                m_db.UpdateAppendN(q, _dtRow, "dealidx");
            }
            else
            {
                m_db.UpdateAppendN(q, "dealidx", null);
            }
            m_db.UpdateAppendN(q, _dtRow, "gcode");
            m_db.UpdateAppendN(q, _dtRow, "input_type");
            m_db.UpdateAppendN(q, _dtRow, "data_updater");



            // Only receive has approvaltype. ret_pair_nidx and changemoney, which are set on
            // insert, are not changed by an edit.
            if (_bizMode == BizMode.SALE)
            {
                m_db.UpdateAppendN(q, _dtRow, "approvaltype");
            }

            // The row's own nidx selects the record. When no row is affected, the method returns
            // false.
            q.AppendFormat(" WHERE {0} = {1}", RECEIVE_TABLE_PK, _dtRow["nidx"]);
            sql += q.ToString();

            // 갱신로우수가 1개 이하
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// receive테이블 또는 payment테이블 삭제로우
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_isCheckedValidity"></param>
		/// <param name="_bizMode"></param>
		/// <param name="_bAccountYn"></param>
        /// <returns></returns>
        public bool DeleteRow_Biz(string _code, bool _isCheckedValidity = false, BizMode _bizMode = BizMode.BOTH, bool _bAccountYn = true)
        {
            // IsValidDelete runs the base checks plus a foreign-key check with an empty reference
            // list.
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete(_code))
                    return false;
            }

			// The voucher is removed first because Delete_Account reads accountbook_code from the
			// ledger record, which must still exist at that point. Callers that want to keep the
			// voucher pass false.
			if (_bAccountYn)
			{
				Delete_Account(_code, _bizMode);
			}				

            // ExecuteDeleteN deletes by nidx. A count of zero shows MSG_DEL_FAIL and returns
            // false, and any voucher deleted above is already gone by then.
            if (_bizMode == BizMode.SALE)
            {
                if (m_db.ExecuteDeleteN(RECEIVE_TABLE_NAME, RECEIVE_TABLE_PK, _code) <= 0)
                {
                    MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_FAIL);
                    return false;
                }
            }
            else if (_bizMode == BizMode.BUY)
            {
                if (m_db.ExecuteDeleteN(PAYMENT_TABLE_NAME, PAYMENT_TABLE_PK, _code) <= 0)
                {
                    MessageBox.Show(J3Main.Properties.Resources.MSG_DEL_FAIL);
                    return false;
                }
            }
            return true;
        }

		/// <summary>
		/// Reads the voucher number stored in the ledger record's accountbook_code and deletes that
		/// voucher master through AccountBookCreate.DeleteMaster. When the code, the record or the
		/// voucher number is missing, it returns silently.
		/// </summary>
		private void Delete_Account(string _code, BizMode _bizMode = BizMode.BOTH)
		{
			string sql = string.Empty;

			AccountBookCreate cAccountBook = new AccountBookCreate(GVar.Db);
			string sAccount_book = string.Empty;
			int iEx_key = 0;
			int iCode = 0;

			// A non-numeric _code returns with nothing deleted, and DeleteRow_Biz still goes on to
			// delete the record.
			if (!int.TryParse(_code, out iCode))
				return;

			if (_bizMode == BizMode.SALE)
			{
				sql = "select accountbook_code from " + RECEIVE_TABLE_NAME + " where " + RECEIVE_TABLE_PK + " = " + iCode;
				sAccount_book = GVar.Db.ExecuteScalar(sql);

				// An empty scalar, meaning no record or no stored voucher, leaves nothing to
				// delete.
				if (sAccount_book == string.Empty)
					return;

				// int.Parse assumes that a stored accountbook_code is a whole number.
				iEx_key = int.Parse(sAccount_book);

				cAccountBook.DeleteMaster(iEx_key);
			}
			else if (_bizMode == BizMode.BUY)
			{
				// BUY runs the same lookup against payment.
				sql = "select accountbook_code from " + PAYMENT_TABLE_NAME + " where " + PAYMENT_TABLE_PK + " = " + iCode;
				sAccount_book = GVar.Db.ExecuteScalar(sql);

				if (sAccount_book == string.Empty)
					return;

				iEx_key = int.Parse(sAccount_book);

				cAccountBook.DeleteMaster(iEx_key);
			}			
		}
        #endregion Table Access Method

        #region Validity On Override

        /// <summary>
        /// 재정의된 입력유효성체크
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        public override bool IsValidDelete(string _code)
        {
            // The base-class delete checks run first; a false result stops before the foreign-key
            // step.
            if (!base.IsValidDelete(_code))
                return false;

            // An empty reference table is passed, so this check names no referencing tables.
            string[,] refInfo = new string[,]{
            };

            if (!IsOkForeignKeyChecks(_code, refInfo))
                return false;

            return true;
        }

        /// <summary>
        /// 재정의된 수정유효성체크
        /// </summary>
        /// <param name="_saveMode"></param>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // The checks run in order and the first failure returns false.
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            // Length limits are checked before required fields.
            if (!IsValidFieldMaxLength(_dtRow))
                return false;

            // The required fields are ocode, dealdate, ccode and data_creator. Each call gets a
            // display label and the column name.
            if (!IsValidCaseRequired("사업자코드", "ocode", _dtRow))
                return false;
            
            if (!IsValidCaseRequired("거래일자", "dealdate", _dtRow))
                return false;

            if (!IsValidCaseRequired("거래처", "ccode", _dtRow))
                return false;

            if (!IsValidCaseRequired("처리자", "data_creator", _dtRow))
                return false;

            // SaveMode 별 유효성 체크
            if (SaveMode.ADDNEW == _saveMode)
            {
                // A null key means the database assigns nidx on insert (InsertTable never lists
                // nidx), so range and uniqueness apply only to a key the caller filled in.
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    // The key must fall within CODE_MIN and CODE_MAX as judged by
                    // IsValidCaseRange.
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX))
                        return false;

                    // Uniqueness of a caller-supplied key is checked in ADDNEW mode only.
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode))
                        return false;
                }

            }
            else if (SaveMode.EDIT == _saveMode)
            {
            }

            return true;
        }

        /// <summary>
        /// 필드별 max 길이 체크
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool IsValidFieldMaxLength(DataRow _dtRow)
        {
            // submemo may hold up to 30 characters and remarks up to 100; the first argument is
            // the caption for each check.
            if (!IsValidCaseMaxLength("(내부용)신용카드명등의 결제정보를 저장", "submemo", _dtRow, 30))
                return false;

			if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
				return false;

            return true;
        }

        #endregion Validity On Override

        #region OnForm

        /// <summary>
        /// 새 Row 값 생성
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // The base row comes first, then the defaults. ocode comes from the logged-in user's
            // office.
            DataRow _row = base.GetNewRow(_dtTable);
            _row["ocode"] = GVar.LoginUser.OfficeCode;

            // DBNull in these three codes makes the update paths' DBNull checks write null.
            // Because DBNull prints as "", the insert path's empty checks write null as well.
            _row["card_code"] = DBNull.Value;
            _row["bankbook_code"] = DBNull.Value;
			_row["dealidx"] = DBNull.Value;
            return _row;
        }

        #endregion OnForm

        #region DataBinding Method
        /// <summary>
        /// DataBinding, 유효성체크 Method
        /// </summary>
        /// <returns></returns>
        public static FillComboBoxData GetFillComboBoxData()
        {
            // Combo box source over code_dictionary: value from code, text from name, ordered by
            // code, and limited by the fixed SqlWhere condition.
            FillComboBoxData data = new FillComboBoxData();

            data.TableName = CODE_TABLE_NAME;
            data.ValueField = CODE_TABLE_PK;
            data.DisplayField = "name";
            data.SqlWhere = "cate_code = 6 and code <> 4";
            data.SqlOrderBy = CODE_TABLE_PK;

            return data;
        }
        #endregion DataBinding Method

        /// <summary>
        /// Set-Off 코드 가져오기
        /// </summary>
        /// <param name="_date"></param>
        /// <param name="_ccode"></param>
        /// <param name="_bizmode"></param>
        /// <returns></returns>
        public static int GetSetOffCode(DateTime _date, int _ccode, BizMode _bizmode)
        {
            string sql = string.Empty;

            // Any mode other than SALE, BOTH included, reads payment.
            string tableName = (_bizmode == BizMode.SALE) ? RECEIVE_TABLE_NAME : PAYMENT_TABLE_NAME;

            sql = " SELECT nidx FROM " + tableName;
            // dealdate is written between # marks as yyyy-MM-dd and matched exactly. The customer,
            // the current user's office and the SETOFF deal type must match too.
            sql += " WHERE dealdate = #" + _date.ToString("yyyy-MM-dd") + "#";
            sql += " AND ccode = " + _ccode;
            sql += " AND ocode = " + GVar.LoginUser.OfficeCode;
            sql += " AND dealtype = " + (int)DealType.SETOFF;

            // The scalar's text goes through GMod.ConvertToInt, and the nidx of the first matching
            // record is returned.
            return GMod.ConvertToInt(GVar.Db.ExecuteScalar(sql, false));
        }

        /// <summary>
        /// 일계표(일반) : 기간의 거래처별 매출 합계와 수금을 결제수단별로 합한다.
        /// 컬럼 : ccode, comp_alias, sumtot(전표합계), sumdc(할인), cash, credit, bank, bill, totrecv(상계를 뺀 수금합계), sangge(상계).
        /// _ocode 가 0 이하이면 모든 사업장.
        /// </summary>
        public static DataTable GetDailySum(Database _db, DateTime _from, DateTime _to, int _ocode)
        {
            // Both queries share one date-range filter. An _ocode of 0 or below drops the office
            // filter.
            string where = " WHERE m.dealdate BETWEEN @from AND @to" + (_ocode > 0 ? " AND m.ocode = @ocode" : "");
            string group = " GROUP BY m.ccode, c.comp_alias, c.comp_name";

            // Gives each customer the total of sale_d.tot_amt over the sale_m slips in the range.
            // The LEFT JOIN keeps slips whose customer is missing from customers.
            DataTable slips = _db.GetDataTable("SELECT m.ccode, c.comp_alias, c.comp_name, SUM(d.tot_amt) AS amt"
                + " FROM (sale_m m INNER JOIN sale_d d ON m.midx = d.midx)"
                + " LEFT JOIN " + CUSTOMERS_TABLE_NAME + " c ON m.ccode = c.code" + where + group, TermParams(_db, _from, _to, _ocode));
            // Receipts grouped per customer and deal type, with sums of amount and dc. TermParams
            // is called with the same arguments as for the slip query.
            DataTable recvs = _db.GetDataTable("SELECT m.ccode, c.comp_alias, c.comp_name, m.dealtype, SUM(m.amount) AS amt, SUM(m.dc) AS dc"
                + " FROM " + RECEIVE_TABLE_NAME + " m"
                + " LEFT JOIN " + CUSTOMERS_TABLE_NAME + " c ON m.ccode = c.code" + where + group + ", m.dealtype", TermParams(_db, _from, _to, _ocode));
            // If either query returns null, the whole result is null.
            if (slips == null || recvs == null)
                return null;

            DataTable sum = new DataTable();
            sum.Columns.Add("ccode", typeof(int));
            sum.Columns.Add("comp_alias", typeof(string));
            string[] amtFields = { "sumtot", "sumdc", "cash", "credit", "bank", "bill", "totrecv", "sangge" };
            // DefaultValue 0 lets the (double) casts below read a column that was never assigned.
            foreach (string field in amtFields)
                sum.Columns.Add(field, typeof(double)).DefaultValue = 0d;
            // This key makes Rows.Find work by customer code.
            sum.PrimaryKey = new[] { sum.Columns["ccode"] };

            // dealtype 순서(DealType) : 현금, 카드, 통장, 어음, 상계
            string[] dealFields = { "cash", "credit", "bank", "bill", "sangge" };
            // Both result sets go through one loop, and each customer gets one output row however
            // many groups it appears in.
            foreach (DataRow src in slips.Rows.Cast<DataRow>().Concat(recvs.Rows.Cast<DataRow>()))
            {
                int ccode = Convert.ToInt32(src["ccode"]);
                DataRow row = sum.Rows.Find(ccode);
                if (row == null)
                {
                    // Rows.Add fills ccode and the name, and the amount columns take their zero
                    // default. The name falls back to comp_name when comp_alias is empty or
                    // DBNull.
                    row = sum.Rows.Add(ccode, src["comp_alias"].ToString() != string.Empty ? src["comp_alias"] : src["comp_name"]);
                }

                double amt = Convert.ToDouble(src["amt"]);
                // Rows are told apart by their source table; slip rows only add to sumtot.
                if (src.Table == slips)
                {
                    row["sumtot"] = (double)row["sumtot"] + amt;
                    continue;
                }

                // Example: a receive group with dealtype 2 and amt 50000 adds 50000 to
                // dealFields[2], "bank", adds its dc to sumdc, and adds 50000 to totrecv. A
                // dealtype outside 0 to 4 throws IndexOutOfRangeException.
                int dealType = Convert.ToInt32(src["dealtype"]);
                row[dealFields[dealType]] = (double)row[dealFields[dealType]] + amt;
                row["sumdc"] = (double)row["sumdc"] + Convert.ToDouble(src["dc"]);
                // SETOFF amounts go only to their own column, so totrecv is the collected total
                // without offsets.
                if (dealType != (int)DealType.SETOFF)
                    row["totrecv"] = (double)row["totrecv"] + amt;
            }
            // Marks the built rows Unchanged, so any later change tracking on the result starts
            // from here.
            sum.AcceptChanges();

            return sum;
        }

        /// <summary>
        /// SQL 문자열 값의 작은따옴표 처리
        /// </summary>
        /// <param name="_value"></param>
        /// <returns></returns>
        private static string SqlText(object _value)
        {
            // Doubles every single quote so the value can sit inside '...' in concatenated SQL, so
            // it's becomes it''s. null and DBNull both come out as "".
            return Convert.ToString(_value).Replace("'", "''");
        }

        /// <summary>
        /// 로그기록
        /// </summary>
        /// <param name="_dTable"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_iMode"></param>
        /// <param name="_iNidx"></param>
        /// <returns></returns>
        public bool WriteLog(DataTable _dTable, BizMode _bizMode, int _iMode = 0, int _iNidx = -1)
        {
            // Writes audit rows to receive_log or payment_log. The first row copies the record as
            // stored; then, except on delete, a second row holds the values from the DataTable's
            // first row and is linked to the first by logno.
            string tableName = (_bizMode == BizMode.SALE) ? RECEIVE_TABLE_NAME : PAYMENT_TABLE_NAME;
            string logTableName = (_bizMode == BizMode.SALE) ? "receive_log" : "payment_log";

            string sql;

            int nidx;
            int iLog_key;
            string computerIP = string.Empty;
            string macAddress = string.Empty;
            string sMyComputerName = string.Empty;
            DataRow dtRow = null;

            // Mode 0 takes nidx from the first DataTable row; other modes use _iNidx.
            if (_iMode == 0) // 처음입력
            {
                dtRow = _dTable.Rows[0];
                nidx = int.Parse(dtRow["nidx"].ToString());
            }
            else
            {
                nidx = _iNidx;
            }

            // Checks that the record exists. The table follows the mode, and the key column name
            // is the same for both tables.
            string key = GVar.Db.ExecuteScalar("SELECT nidx FROM " + tableName + " WHERE " + RECEIVE_TABLE_PK + " = " + nidx);

            // A missing record shows this message and returns false before any log row is written.
            if (key == string.Empty)
            {
                MessageBox.Show("이전자료를 찾을수 없어 로그가 기록되지 않습니다.", "확인");

                return (false);
            }

            // The machine name, MAC address and external IP are stored in pc_name, pc_mac and
            // pc_ip of both log rows.
            sMyComputerName = GVar.MyPC.MyComputerName;
            macAddress = GVar.MyPC.MacAddress;

            sql = string.Empty;

            sql = "SELECT `HOST` FROM `information_schema`.`PROCESSLIST` WHERE ID = CONNECTION_ID()";
            computerIP = MyPC.GetExternalIPAddress();
            sql = string.Empty;

            // INSERT ... SELECT copies the record straight from its table, so this first log row
            // holds the stored values at the moment of the call.
            sql = "INSERT INTO " + logTableName;
            sql += " (part, " + RECEIVE_TABLE_PK + ", ";
            sql += " ocode, dealdate, ccode, dealtype, amount, dc, total, fee,  ";
            sql += " savepoint, usepoint, subcode, submemo, billnote_code,  ";
            sql += " card_code, bankbook_code, expiredate, charge_code, remarks,  ";
            sql += " dealidx, gcode, input_type,  ";
            sql += " pc_mac, pc_ip, pc_name, app_ver, app_code,  ";
            sql += " data_created, data_creator) ";
            sql += " SELECT ";
            // The part column of the first log row is the mode value itself.
            sql += _iMode + ", ";
            sql += " " + RECEIVE_TABLE_PK + ", ocode, dealdate, ccode, dealtype, amount, dc, total, fee,  ";
            sql += " savepoint, usepoint, subcode, submemo, billnote_code,  ";
            sql += " card_code, bankbook_code, expiredate, charge_code, remarks,  ";
            sql += " dealidx, gcode ";
            // input_type and app_code get fixed values here and are not copied from the source
            // record.
            sql += ", 1"; // input_type
            sql += ", '" + SqlText(macAddress) + "'";
            sql += ", '" + SqlText(computerIP) + "'";
            sql += ", '" + SqlText(sMyComputerName) + "'";
            sql += ", '" + GVar.AppVer + "'";
            sql += ", 53"; // 수동으로 기록
            sql += ", now() ";
            sql += ", " + GVar.LoginUser.UserCode;
            // The WHERE clause picks the single record checked above.
            sql += " FROM " + tableName;
            sql += " where ";
            sql += " " + RECEIVE_TABLE_PK + " = " + nidx;

            // Zero rows inserted shows a message and returns false, and no second row is
            // attempted.
            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
                MessageBox.Show("로그기록시 오류가 발생하여 로그는 저장되지 않습니다.", "확인");

                return (false);
            }


            // Mode 2 writes only the copy of the stored record.
            if (_iMode == 2) // 삭제시에는 이 아래를 실행시키지 않음
            {
                return (true);
            }

            // The id of the first log row becomes logno of the second, which links the pair.
            iLog_key = GVar.Db.GetLastInsertID();



            sql = "INSERT INTO " + logTableName;
            sql += " (logno, part, " + RECEIVE_TABLE_PK + ", ";
            sql += " ocode, dealdate, ccode, dealtype, amount, dc, total, fee,  ";
            sql += " savepoint, usepoint, subcode, submemo, billnote_code,  ";
            sql += " card_code, bankbook_code, expiredate, charge_code, remarks,  ";
            sql += " dealidx, gcode, input_type,  ";
            sql += " pc_mac, pc_ip, pc_name, app_ver, app_code,  ";
            sql += " data_created, data_creator) VALUES (";
            // The values are appended as literal SQL text taken from dtRow, in the same column
            // order as the header.
            sql += iLog_key;
            // part is one above the mode. For example, mode 0 logs part 0 for the stored copy and
            // part 1 for the row values.
            sql += ", " + (_iMode + 1);
            sql += ", " + dtRow["nidx"];
            sql += ", " + dtRow["ocode"];

            string ymd = string.Empty;
            // Dates are reformatted as in InsertTable, and an empty value becomes null.
            if (dtRow["dealdate"].ToString() != string.Empty)
            {
                ymd = dtRow["dealdate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(ymd);

                if (tmpDT != DateTime.MinValue)
                {
                    ymd = tmpDT.ToString("yyyy-MM-dd");
                }

                sql += ", '" + ymd + "'";
            }
            else
            {
                sql += ", null";
            }
            sql += ", " + dtRow["ccode"];
            sql += ", " + dtRow["dealtype"];
            sql += ", " + dtRow["amount"];
            sql += ", " + dtRow["dc"];
            sql += ", " + dtRow["total"];
            sql += ", " + dtRow["fee"];
            sql += ", " + dtRow["savepoint"];
            sql += ", " + dtRow["usepoint"];
            // Text columns go through SqlText and are wrapped in quotes.
            sql += ", '" + SqlText(dtRow["subcode"]) + "'";                        
            sql += ", '" + SqlText(dtRow["submemo"]) + "'";

            // Empty text, which includes DBNull, becomes null as in InsertTable.
            if (dtRow["billnote_code"].ToString() != string.Empty)
            {
                sql += ", '" + SqlText(dtRow["billnote_code"]) + "'";
            }
            else
            {
                sql += ", null";
            }

            if (dtRow["card_code"].ToString() != string.Empty)
            {
                sql += ", " + dtRow["card_code"];
            }
            else
            {
                sql += ", null";
            }

            if (dtRow["bankbook_code"].ToString() != string.Empty)
            {
                sql += ", " + dtRow["bankbook_code"];
            }
            else
            {
                sql += ", null";
            }

            if (dtRow["expiredate"].ToString() != string.Empty)
            {
                ymd = dtRow["expiredate"].ToString();
                DateTime tmpDT = Convert.ToDateTime(ymd);

                if (tmpDT != DateTime.MinValue)
                {
                    ymd = tmpDT.ToString("yyyy-MM-dd");
                }

                sql += ", '" + ymd + "'";
            }
            else
            {
                sql += ", null";
            }
            sql += ", " + dtRow["charge_code"];
            sql += ", '" + SqlText(dtRow["remarks"]) + "'";


            if (dtRow["dealidx"].ToString() != string.Empty)
            {
                sql += ", " + dtRow["dealidx"];
            }
            else
            {
                sql += ", null";
            }
            // gcode is written as 0 here, while the first log row copies the stored gcode.
            sql += ", 0"; // gcode
            sql += ", 1"; // input_type
            sql += ", '" + SqlText(macAddress) + "'";
            sql += ", '" + SqlText(computerIP) + "'";
            sql += ", '" + SqlText(sMyComputerName) + "'";
            sql += ", '" + GVar.AppVer + "'";
            sql += ", 53"; // 수동으로 기록
            sql += ", now() ";
            sql += ", " + GVar.LoginUser.UserCode;
            sql += " )";

            // If this insert fails, the method shows a message and returns false, and the first
            // log row stays written.
            if (GVar.Db.ExecuteNonQuery(sql) <= 0)
            {
                MessageBox.Show("로그기록시 오류가 발생하여 로그는 저장되지 않습니다.", "확인");

                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Stamps the receive record _Key with the highest workshift code of the current user at
        /// this office.
        /// </summary>
        public void PosCloseKeyUpdate(int _Key)
        {
            string sql = string.Empty;

            sql = "";
            // Takes max(code) over workshift rows for the logged-in user and office, and turns it
            // into 0 when there are none.
            sql += " select IIF(ISNULL(max(code)), 0, max(code)) as closekey from workshift";
            sql += " where ";
            sql += " regucode = " + GVar.LoginUser.UserCode;
            sql += " and ocode = " + GVar.LoginUser.OfficeCode;

            // int.Parse expects the scalar to be numeric.
            int closekey = int.Parse(GVar.Db.ExecuteScalar(sql, false));

            // When no shift is found, the record is left unchanged.
            if (closekey == 0)
            {
                return;
            }

            sql = string.Empty;

            sql = " update receive set ";
            sql += " pos_close_key = " + closekey;

            sql += " where ";
            sql += " nidx = " + _Key;

            // The affected-row count is not checked, so a missing record goes unnoticed.
            GVar.Db.ExecuteNonQuery(sql);

        }

        /// <summary>
        /// POS 수금항목 반품시 처리되는 로직
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_Key">dealidx 반품인 경우만</param>
        /// <returns></returns>
        public static bool PosUpdateCancel(Database _db, int _Key)
        {
            // Sets cancel_flag to 3 on receive records of POS deal _Key that have no amount,
            // discount or used points and are not flagged already.
            string sql = string.Empty;

            sql = " update receive set "; 
            sql += " cancel_flag = 3  "; // POS반품
            sql += " where ";
            sql += " dealidx = " + _Key;
            sql += " and amount = 0 ";
            sql += " and dc = 0 ";
            sql += " and usepoint = 0  ";
            sql += " and cancel_flag = 0 ";

            // Returns true when at least one record changed, and false when none matched.
            if (GVar.Db.ExecuteNonQuery(sql) > 0)
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Builds the next deal number from six date digits (yyMMdd), a four-digit daily sequence
        /// per office and a two-digit creator code.
        /// </summary>
        public string GetDealNum(Database _db, DataRow _dtRow, BizMode _bizMode)
        {
            string sql = string.Empty;

            DataTable dtTable = null;

            int maxseq = 0;

            string dealnum = string.Empty;

            // These are direct casts, so dealdate must hold a DateTime and ocode a boxed int;
            // otherwise InvalidCastException is thrown.
            DateTime date = (DateTime)_dtRow["dealdate"];

            int ocode = (int)_dtRow["ocode"];

            // inputno = 1:10 + 2자리연도 + 2자리월 + 2자리일 + 순번 4 + 사원코드 2
            // inputno = 1:10 + 150101 + 0001 + 00 : 15년 1월 1일 입력한 1번째 자료 사원코드 0이 입력한 것
            // 일별 순번은 사원별이 아니라 매장 기준으로 한다.

            sql = "";
            // The outer query takes the highest sequence plus one, or 1 when none exists.
            sql += " select IIF(ISNULL(max(a.complexnum) + 1), 1, max(a.complexnum) + 1) as maxseq from ";
            // mid(complexnum,7,4) picks the four sequence digits that follow the six date digits,
            // matching the layout built below.
            sql += " (select mid(a.complexnum,7,4) as complexnum from ";

            if (_bizMode == BizMode.SALE)
            {
                sql += RECEIVE_TABLE_NAME + " as a ";
            }
            else
            {
                sql += PAYMENT_TABLE_NAME + " as a ";
            }

            sql += " where ";
            // Only numbers that start with this date's yyMMdd and belong to the same office count,
            // so all creators share one sequence per day and office.
            sql += " a.complexnum like '" + date.ToString("yyMMdd") + "%'";
            sql += " and a.ocode = " + ocode;
            sql += " ) as a";

            // Runs on the passed-in _db, while UpdateDealNum writes through GVar.Db.
            dtTable = _db.GetDataTable(sql, true, false);

            // A null table is treated as the first number of the day.
            if (dtTable == null)
            {
                // 마스터 데이터들이 없는 경우에는 정상처리 해줌(20141223추가)
                maxseq = 1;
            }
            else
            {
                // Only the first row is read; the aggregate query returns exactly one.
                maxseq = int.Parse(dtTable.Rows[0]["maxseq"].ToString());
            }

            // Example: if the highest sequence that day at that office is 0007 and data_creator is
            // 5, the result is yyMMdd + "0008" + "05". D4 and D2 only pad, so a sequence above
            // 9999 or a creator above 99 makes the number longer.
            dealnum = date.ToString("yyMMdd") + maxseq.ToString("D4") + string.Format("{0:D2}", _dtRow["data_creator"]);

            return (dealnum);
        }

        /// <summary>
        /// Writes _dealnum into complexnum of the record matching the row's nidx, in the table
        /// chosen by the mode. Returns true if a record changed.
        /// </summary>
        public bool UpdateDealNum(Database _db, DataRow _dtRow, BizMode _bizMode, string _dealnum)
        {
            string sql = string.Empty;

            sql = "";                  

            if (_bizMode == BizMode.SALE)
            {
                sql = " update " + RECEIVE_TABLE_NAME + " set ";
            }
            else
            {
                sql = " update " + PAYMENT_TABLE_NAME + " set ";
            }

            // SqlText escapes any quotes in the deal number before it is embedded.
            sql += " complexnum = '" + SqlText(_dealnum) + "'";
            sql += " where ";
            sql += " nidx = " + _dtRow["nidx"].ToString();

            if (GVar.Db.ExecuteNonQuery(sql) > 0)
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Creates or rewrites the accounting voucher for the first row of _dtTable. ADDNEW builds
        /// a new voucher for the deal type and stores its number in accountbook_code. EDIT loads
        /// the voucher named in accountbook_code and replaces its detail lines.
        /// </summary>
        public void SetAccount(Database _db
            , DataTable _dtTable, BizMode _bizMode, SaveMode _SaveMode, int _iBuyKey = -1)

        {
            int code = 0;
            AccountBookCreate clsBook = new AccountBookCreate(_db);
            string sql = string.Empty;
            string acctCode = string.Empty;

            // Only row 0 is read, and dealtype and ccode are parsed from their text form.
            int iDealType = int.Parse(_dtTable.Rows[0]["dealtype"].ToString());
            int iCcode = int.Parse(_dtTable.Rows[0]["ccode"].ToString());
            // This is an unboxing cast, so the total column must be typed double.
            double dTotal = (double)_dtTable.Rows[0]["total"];

            code = 0;

            // Each case finds the account customer code, opens a master dated today for the user's
            // office, and then adds a debit and a credit line of dTotal each, so the voucher
            // balances.
            if (_SaveMode == SaveMode.ADDNEW)
            {
                switch (iDealType)
                {
                    case (int)DealType.CASH: // 현금 : 10100
                        // Cash deals look up the account customer by ccode.
                        sql = "select code from account_cust where ccode = " + iCcode;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if(acctCode == "")
                        {
                            // An empty code shows this message and returns before any voucher or
                            // accountbook_code is written.
                            MessageBox.Show("회계상의 거래처 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        // CreateMaster's return value is kept in code and later written into the
                        // ledger records.
                        code = clsBook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);

                        // The mode decides which account codes go on the debit side and which on
                        // the credit side.
                        if (_bizMode == BizMode.SALE)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "10100", dTotal, 0, string.Empty, acctCode);   // 현금
                            clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                            clsBook.AddDetail(AccountBookType.Credit, "10100", dTotal, 0, string.Empty, acctCode);   // 현금
                        }

                        break;

                    case (int)DealType.CARD: // 카드 : 12000
                        // Card deals look up the account customer by card_code. int.Parse throws
                        // if card_code is empty, before any voucher work starts.
                        int iCardCode = int.Parse(_dtTable.Rows[0]["card_code"].ToString());
                        sql = "select code from account_cust where card_code = " + iCardCode;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 신용카드 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        code = clsBook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);

                        if (_bizMode == BizMode.SALE)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "12000", dTotal, 0, string.Empty, acctCode);   // 신용카드
                            clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                            clsBook.AddDetail(AccountBookType.Credit, "12000", dTotal, 0, string.Empty, acctCode);   // 신용카드
                        }

                        break;

                    case (int)DealType.BANK: // 통장 : 10300
                        // Bank deals look up the account customer by bankbook_code, with the same
                        // parse rule as for cards.
                        int iBankbook = int.Parse(_dtTable.Rows[0]["bankbook_code"].ToString());
                        sql = "select code from account_cust where bankbook_code = " + iBankbook;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 통장 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        code = clsBook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);

                        if (_bizMode == BizMode.SALE)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "10300", dTotal, 0, string.Empty, acctCode);   // 통장
                            clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                            clsBook.AddDetail(AccountBookType.Credit, "10300", dTotal, 0, string.Empty, acctCode);   // 통장
                        }

                        break;

                    case (int)DealType.NOTE: // 어음 : 매출/매입 [11000]받을어음
					// The bill note number is passed to AddDetailBillNote on both lines.
					string sBil = _dtTable.Rows[0]["billnote_code"].ToString();

                        sql = "select code from account_cust where ccode = " + iCcode;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 거래처 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        code = clsBook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);

                        if (_bizMode == BizMode.SALE)
                        {
                            clsBook.AddDetailBillNote(AccountBookType.Debit, "11000", dTotal, 0, string.Empty, acctCode, sBil);   // 받을어음
                            clsBook.AddDetailBillNote(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode, sBil);   // 외상매출금
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            clsBook.AddDetailBillNote(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode, sBil);   // 외상매입금
                            clsBook.AddDetailBillNote(AccountBookType.Credit, "25200", dTotal, 0, string.Empty, acctCode, sBil);   // 받을어음
                        }

                        break;

                    case (int)DealType.SETOFF: // SET-OFF
                        // Set-off writes the same two lines whichever mode is given.
                        sql = "select code from account_cust where ccode = " + iCcode;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 거래처 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        code = clsBook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);
                        clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                        clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금

                        break;
                }

                // code stays 0 for a deal type that matches no case, and then nothing is written
                // back.
                if (code != 0)
                {
                    // -1 means a single ledger record: the table follows the mode and the record
                    // is row 0's nidx.
                    if (_iBuyKey == -1)
                    {
                        if (_bizMode == BizMode.SALE)
                        {
                            sql = "update receive set";
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            sql = "update payment set";
                        }

                        sql += " accountbook_code = " + code;
                        sql += " where";
                        sql += " nidx = " + int.Parse(_dtTable.Rows[0]["nidx"].ToString());

                        _db.ExecuteNonQuery(sql);
                    }
                    else
                    {
                        // Otherwise the voucher covers a paired entry. The receive record from row
                        // 0 and the payment record _iBuyKey both get the same accountbook_code,
                        // and neither update's result is checked.
                        sql = "update receive set";
                        sql += " accountbook_code = " + code;
                        sql += " where";
                        sql += " nidx = " + int.Parse(_dtTable.Rows[0]["nidx"].ToString());

                        _db.ExecuteNonQuery(sql);

                        sql = "update payment set";
                        sql += " accountbook_code = " + code;
                        sql += " where";
                        sql += " nidx = " + _iBuyKey;

                        _db.ExecuteNonQuery(sql);
                    }
                }
            }
            else if (_SaveMode == SaveMode.EDIT)
            {
                // Records without a voucher are left without one, because EDIT never creates a
                // master.
                if (_dtTable.Rows[0]["accountbook_code"] == DBNull.Value)
                {
                    // 최초 자료에서는accountbook_code가 null이므로 null 체크해야 한다. - 20141229
                    return;
                }

                // The stored voucher number is parsed from text and then loaded below.
                code = int.Parse(_dtTable.Rows[0]["accountbook_code"].ToString());

                // If LoadMaster fails, a message shows the voucher number and the details are left
                // unchanged.
                if (!clsBook.LoadMaster(code))
                {
                    MsgBox.ShowInformation("회계전표를 찾을 수 없습니다.\n전표번호:" + code, "");
                    return;
                }

                switch (iDealType)
                {
                    case (int)DealType.CASH: // 현금 : 10100
						{
							sql = "select code from account_cust where ccode = " + iCcode;
							acctCode = _db.ExecuteScalar(sql);

							// 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
							if (acctCode == "")
							{
								MessageBox.Show("회계상의 거래처 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
								return;
							}

							// The old lines are removed only after the account code is found, so a
							// missing code leaves the voucher as it was.
							clsBook.DeleteAllDetails();

							if (_bizMode == BizMode.SALE)
							{
								clsBook.AddDetail(AccountBookType.Debit, "10100", dTotal, 0, string.Empty, acctCode);   // 현금
								clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금
							}
							else if (_bizMode == BizMode.BUY)
							{
								clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
								clsBook.AddDetail(AccountBookType.Credit, "10100", dTotal, 0, string.Empty, acctCode);   // 현금
							}

							break;
						}
                    case (int)DealType.CARD: // 카드 : 12000
                        {
                            int iCardCode = int.Parse(_dtTable.Rows[0]["card_code"].ToString());
                            sql = "select code from account_cust where card_code = " + iCardCode;
                            acctCode = _db.ExecuteScalar(sql);

                            // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                            if (acctCode == "")
                            {
                                MessageBox.Show("회계상의 신용카드 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                                return;
                            }

                            clsBook.DeleteAllDetails();

                            if (_bizMode == BizMode.SALE)
                            {
                                clsBook.AddDetail(AccountBookType.Debit, "12000", dTotal, 0, string.Empty, acctCode);   // 신용카드
                                clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금
                            }
                            else if (_bizMode == BizMode.BUY)
                            {
                                clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                                clsBook.AddDetail(AccountBookType.Credit, "12000", dTotal, 0, string.Empty, acctCode);   // 신용카드
                            }

                            break;
                        }
                    case (int)DealType.BANK: // 통장 : 10300
                        int iBankbook = int.Parse(_dtTable.Rows[0]["bankbook_code"].ToString());
                        sql = "select code from account_cust where bankbook_code = " + iBankbook;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 통장 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        // Only the bank case refreshes the master's date and office through
                        // UpdateMaster; the other cases keep the master's existing date.
                        clsBook.UpdateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);
                        clsBook.DeleteAllDetails();

                        if (_bizMode == BizMode.SALE)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "10300", dTotal, 0, string.Empty, acctCode);   // 통장
                            clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                            clsBook.AddDetail(AccountBookType.Credit, "10300", dTotal, 0, string.Empty, acctCode);   // 통장
                        }

                        break;

                    case (int)DealType.NOTE: // 어음 : 매출/매입 [11000]받을어음
					string sBil = _dtTable.Rows[0]["billnote_code"].ToString();

                        sql = "select code from account_cust where ccode = " + iCcode;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 거래처 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        // The bill note lines are replaced the same way, carrying sBil on both new
                        // lines.
                        clsBook.DeleteAllDetails();

                        if (_bizMode == BizMode.SALE)
                        {
                            clsBook.AddDetailBillNote(AccountBookType.Debit, "11000", dTotal, 0, string.Empty, acctCode, sBil);   // 받을어음
                            clsBook.AddDetailBillNote(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode, sBil);   // 외상매출금
                        }
                        else if (_bizMode == BizMode.BUY)
                        {
                            clsBook.AddDetailBillNote(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode, sBil);   // 외상매입금
                            clsBook.AddDetailBillNote(AccountBookType.Credit, "25200", dTotal, 0, string.Empty, acctCode, sBil);   // 받을어음
                        }

                        break;

                    case (int)DealType.SETOFF: // SET-OFF
                        sql = "select code from account_cust where ccode = " + iCcode;
                        acctCode = _db.ExecuteScalar(sql);

                        // 회계코드가 없으면 전표쓰지 않고 나가야 함(20141230추가)
                        if (acctCode == "")
                        {
                            MessageBox.Show("회계상의 거래처 코드를 가져오지 못하였습니다.\n\n확인 후 회계전표는 수기로 작성하여 주십시오.", "확인");
                            return;
                        }

                        // The set-off lines are replaced with the same pair whichever mode is
                        // given.
                        clsBook.DeleteAllDetails();

                        clsBook.AddDetail(AccountBookType.Debit, "25100", dTotal, 0, string.Empty, acctCode);   // 외상매입금
                        clsBook.AddDetail(AccountBookType.Credit, "10800", dTotal, 0, string.Empty, acctCode);   // 외상매출금

                        break;
                }
            }
        }
    }
}
