/*
 * Saves purchase or sales order master rows. One class serves both kinds, and the BizMode passed
 * to the constructor fixes which master table and which matching detail table every query uses.
 * InsertRow, UpdateField and DeleteRow each validate first unless the caller says it already has.
 * They then build SQL text from the DataRow's values and run it through m_db. After a successful
 * write the row gets its generated key or fresh timestamps and is marked unchanged.
 * DeleteEmptyMaster removes a master that has no detail rows, and the static GetWaitOrderAmount
 * totals undelivered order amounts for one customer.
 */
using System;
using System.Text;
using System.Data;
using System.Windows;

using MjLib;
using MjLib.DB;
using J3Main.Modules;
using J3Main.Properties;

namespace J3Main.DbObject
{
    /// <summary>
    /// 판매/구매 주문 : 마스터
    /// </summary>
    class SaleOrderMstTable : TableBase
    {
        /// <summary>
        /// Key column of the master table; the detail table shares this column name, and
        /// DeleteEmptyMaster and GetWaitOrderAmount join on it.
        /// </summary>
        private const string CODE_FIELD = "midx";

        private readonly string TABLE_NAME;
        private readonly string TABLE_DET_NAME;
        private BizMode m_bizMode;

        /// <summary>
        /// Parallel arrays indexed by the integer value of BizMode: index 0 holds the buy tables
        /// and index 1 the sale tables, so a BizMode value outside 0..1 throws
        /// IndexOutOfRangeException in the constructor.
        /// </summary>
        private static string[] TABLE_NAMES = new string[] { "buy_ord_m", "sale_ord_m" };
        private static string[] TABLE_DET_NAMES = new string[] { "buy_ord_d", "sale_ord_d" };

        #region 생성자

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db"></param>
        public SaleOrderMstTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], CODE_FIELD, true)
        {
            m_bizMode = _bizMode;

            // Both names are resolved once per instance; TABLE_NAME matches the name handed to the
            // base constructor, and TABLE_DET_NAME is used only by the NOT EXISTS check in
            // DeleteEmptyMaster.
            TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
            TABLE_DET_NAME = TABLE_DET_NAMES[(int)m_bizMode];
        }

        #endregion

        #region public method

        /// <summary>
        /// 입력
        /// </summary>
        /// <param name="_isCheckedValidity">유효성 체크 여부</param>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Callers that already ran IsValidInput pass true to skip a second round of checks;
            // otherwise a failed check returns false before any SQL is built.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                {
                    return false;
                }
            }

            string sQry;
            StringBuilder sb = new StringBuilder();

            // The column list and the appends below must stay in the same order, one value per
            // column; data_updated is not in the list.
            sQry = string.Format(@"INSERT INTO {0} (orddate, deliverydate, route, ordstate, ccode, ocode, charge_code, input_type,"
                + @" remarks"
                + @", gcode"
                + @", consignee_name, consignee_zipcode, consignee_addr_m, consignee_addr_d, consignee_telno, consignee_hpno"
                + @", transport_msg, freight_term, tracking_number"
                + @", data_created, data_creator, data_updater)"
                + @" VALUES (", TABLE_NAME);
            m_db.InsertAppendD(sb, _dtRow["orddate"]);
            m_db.InsertAppendD(sb, _dtRow["deliverydate"]);
            m_db.InsertAppendN(sb, _dtRow["route"]);
            m_db.InsertAppendN(sb, _dtRow["ordstate"]);
            m_db.InsertAppendN(sb, _dtRow["ccode"]);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["charge_code"]);
            m_db.InsertAppendN(sb, _dtRow["input_type"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, _dtRow["gcode"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_name"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_zipcode"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_addr_m"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_addr_d"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_telno"]);
            m_db.InsertAppendA(sb, _dtRow["consignee_hpno"]);
            m_db.InsertAppendA(sb, _dtRow["transport_msg"]);
            m_db.InsertAppendN(sb, _dtRow["freight_term"]);
            m_db.InsertAppendA(sb, _dtRow["tracking_number"]);
            // data_created gets the NOW() expression instead of a row value, so the stored
            // creation time comes from the database clock.
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);

            sb.Append(")");

            sQry += sb.ToString();
            // Zero affected rows counts as failure; the row is then left as it was, without a key
            // and still in the Added state.
            if (m_db.ExecuteNonQuery(sQry) <= 0)
            {
                return false;
            }

            // The generated midx is read back right after the INSERT on the same Database object
            // and written into the row, so the caller can attach detail rows to it; for example,
            // if the database assigns 1057, _dtRow["midx"] becomes 1057.
            int lastId = m_db.GetLastInsertID();
            _dtRow[this.KeyField] = lastId;

            // The in-memory timestamps come from the local clock and can differ slightly from the
            // NOW() value the database stored.
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;

            // AcceptChanges clears the Added state so the row is not treated as a pending insert
            // again.
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 수정
        /// </summary>
        public bool UpdateField(DataRow _dtRow, string _fieldName, bool _isCheckedValidity = false)
        {
            // Writes a single column per call, plus data_updater and, for ccode, gcode; the whole
            // row is still validated in EDIT mode first.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                {
                    return false;
                }
            }

            string sQry;
            StringBuilder sb = new StringBuilder();

            sQry = string.Format(@"UPDATE {0} SET ", TABLE_NAME);

            // The field name picks the append helper: the two date columns go through
            // UpdateAppendD, six listed columns through UpdateAppendN, data_updated is a special
            // case, and every other column goes through UpdateAppendA.
            switch (_fieldName)
            {
                case "orddate":
                case "deliverydate":
                    m_db.UpdateAppendD(sb, _dtRow, _fieldName);
                    break;

                case "route":
                case "ordstate":
                case "ccode":
                case "charge_code":
                case "freight_term":
                case "gcode":
                    m_db.UpdateAppendN(sb, _dtRow, _fieldName);
                    break;

                case "data_updated":
                    // Asking for data_updated stamps the database time instead of copying the
                    // row's value.
                    m_db.UpdateAppendN(sb, "data_updated", "NOW()");
                    break;

                default:
                    m_db.UpdateAppendA(sb, _dtRow, _fieldName);
                    break;
            }

            // A customer change also writes gcode from the same row, so the caller must set gcode
            // in the row before calling with ccode.
            if (_fieldName == "ccode")
            {
                m_db.UpdateAppendN(sb, _dtRow, "gcode");
            }

            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // The key value is placed in the WHERE clause as it appears in the row; for example,
            // UpdateField(row, "ccode") on midx 12 sets ccode, gcode and data_updater WHERE
            // midx=12.
            sb.AppendFormat(@" WHERE {0}={1}", this.KeyField, _dtRow[this.KeyField]);

            sQry += sb.ToString();

            if (m_db.ExecuteNonQuery(sQry) <= 0)
            {
                return false;
            }

            // For data_updated the database already set the time, so the row value is left alone;
            // any other field gets the local time.
            if (_fieldName != "data_updated")
            {
                _dtRow["data_updated"] = DateTime.Now;
            }

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete(_code))
                {
                    return false;
                }
            }

            // Deletes the master by key only; this method issues no statement for detail rows.
            // Zero deleted rows shows the delete-failed message and returns false.
            if (m_db.ExecuteDeleteN(this.TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        #region 입력,수정,삭제 : 유효성 체크

        /// <summary>
        /// 입력/수정 : 유효성 체크
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // Base checks run first, then the three required fields, then the length limits, then
            // the zip code format; the first failing check returns false and no later check runs.
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            if (!IsValidCaseRequired("주문일자", "orddate", _dtRow))
            {
                return false;
            }

            if (!IsValidCaseRequired("납품예정일자", "deliverydate", _dtRow))
            {
                return false;
            }

            if (!IsValidCaseRequired("거래처", "ccode", _dtRow))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("주문비고", "remarks", _dtRow, 100))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("받는 사람", "consignee_name", _dtRow, 30))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("배송지 우편번호", "consignee_zipcode", _dtRow, 7))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("배송지 주소 동명", "consignee_addr_m", _dtRow, 150))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("배송지 주소 번지", "consignee_addr_d", _dtRow, 100))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("받는 사람 전화번호", "consignee_telno", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("받는 사람 휴대전화번호", "consignee_hpno", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("배송 메모", "transport_msg", _dtRow, 100))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("운송장번호", "tracking_number", _dtRow, 50))
            {
                return false;
            }
          
            // The zip code is checked for length before format, so an over-long value fails on
            // length first.
            if (!IsValidFormat(MjLib.DataVerify.IsValidZipCode , "배송지 우편번호", "consignee_zipcode", _dtRow, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제 : 유효성 체크
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            // Adds no rule of its own; the result is whatever the base check returns.
            if (!base.IsValidDelete(_code))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 기초값

        /// <summary>
        /// 새로운 행 채우기
        /// </summary>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #endregion

        /// <summary>
        /// 상세 데이터가 없는 비어있는 마스터 데이터 삭제
        /// </summary>
        /// <param name="_midx"></param>
        public void DeleteEmptyMaster(int _midx)
        {
            // Deletes the master only when no detail row carries its midx; for example, midx 42
            // with three detail rows deletes nothing, while midx 43 with none loses its master
            // row.
            string sQry = string.Format(@"DELETE a FROM {0} AS a WHERE a.{3} = {1} "
                + @" AND NOT EXISTS (SELECT 1 FROM {2} AS b WHERE a.{3} = b.{3})", TABLE_NAME, _midx, TABLE_DET_NAME, CODE_FIELD);

            // The affected-row count is ignored, so deleting nothing because details exist is a
            // normal outcome and the caller gets no signal either way.
            m_db.ExecuteNonQuery(sQry);
        }

        #endregion


        /// <summary>
        /// 거래처의 주문잔량 합 * 단가 (계산서 전단계)
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_custCode"></param>
        /// <returns></returns>
        public static double GetWaitOrderAmount(Database _db, BizMode _bizMode, int _custCode)
        {
            // Only orders from the last 365 days count: chkDate is today minus 365 days, and the
            // >= test includes orders dated exactly on that day.
            DateTime chkDate = System.DateTime.Today.AddDays(-365);

            StringBuilder sb = new StringBuilder();
            // SUM runs over the joined detail rows, so each matching detail line adds its tot_amt
            // once.
            sb.AppendFormat(@"SELECT SUM(d.tot_amt)");
            sb.AppendFormat(@" FROM {0} AS m", TABLE_NAMES[(int)_bizMode]);
            sb.AppendFormat(@" INNER JOIN {0} AS d ON m.midx = d.midx", TABLE_DET_NAMES[(int)_bizMode]);
            // The cutoff date is written into the SQL text between # signs.
            sb.AppendFormat(@" WHERE m.orddate >= #{0}#", DateTimeUtil.GetDate(chkDate));
            sb.AppendFormat(@" AND m.ccode = {0}", _custCode);
            sb.AppendFormat(@" AND d.out_tot_qty = 0");       // out_tot_qty : 납품수량이 0인 데이터만 가져온다.

            Object iObj = _db.ExecuteScalarObject(sb.ToString());

            // When no row matches, SUM yields NULL, which arrives as null or DBNull and leaves the
            // result at 0; otherwise the scalar must be a boxed double for the cast to succeed.
            double retQty = 0;
            if (iObj != null && iObj != DBNull.Value)
            {
                retQty = (double)iObj;
            }

            return retQty;
        }
    }
}
