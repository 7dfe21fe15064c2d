/*
 * Writes buy and sale slip masters, choosing buy_m/buy_d or sale_m/sale_d once in the constructor
 * from the BizMode index. An insert first gives the row the next sequence for its date and office
 * and a slip number built from it, then writes the master and stores the new midx back into the
 * row. A single-field update renumbers the slip when the date changes and, when the customer
 * changes, moves the slip's detail total and sale points from the old customer's current balance
 * to the new one through CustomersTable. Insert and update can each be run through
 * m_db.RunInTransaction. The remaining methods touch only the time, the empty master and the POS
 * close key.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using MjLib.DB;

namespace J3Main.DbObject
{
    /// <summary>
    /// 매입/매출 전표 : 마스터 (buy_m, sale_m)
    /// </summary>
    class SaleMstTable : TableBase
    {
        private const string CODE_FIELD = "midx";

        /// <summary>
        /// (int)BizMode 순서 : BUY, SALE
        /// </summary>
        private static readonly string[] TABLE_NAMES = { "buy_m", "sale_m" };
        /// <summary>
        /// Both arrays are indexed by (int)BizMode, so their order must match each other and the
        /// enum.
        /// </summary>
        private static readonly string[] TABLE_DET_NAMES = { "buy_d", "sale_d" };

        /// <summary>
        /// Set per instance: one SaleMstTable object works with only the mode it was built with.
        /// </summary>
        private readonly string TABLE_NAME;
        private readonly string TABLE_DET_NAME;
        private readonly BizMode m_bizMode;

        public SaleMstTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], CODE_FIELD, true)
        {
            TABLE_NAME = TABLE_NAMES[(int)_bizMode];
            TABLE_DET_NAME = TABLE_DET_NAMES[(int)_bizMode];
            m_bizMode = _bizMode;
        }

        /// <summary>
        /// Calls with one or two arguments bind to this override and so never run in a transaction.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return InsertRow(_dtRow, _isCheckedValidity, false);
        }

        /// <summary>
        /// 입력 : 거래일자/사업장별 순번(dealseq)과 거래번호(dealnum = yyMMdd + 순번4 + 입력자2)를 매긴다.
        /// </summary>
        /// <param name="useTransaction">순번을 매기고 입력하는 것을 한 트랜잭션으로</param>
        public bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false, bool useTransaction = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // Validation runs outside the transaction; only numbering and the INSERT run inside
            // it.
            return useTransaction ? m_db.RunInTransaction(() => Insert(_dtRow)) : Insert(_dtRow);
        }

        /// <summary>
        /// 행의 거래일자/사업장에서 다음 순번(dealseq)과 그 거래번호(dealnum)를 행에 매긴다.
        /// </summary>
        private bool SetDealNum(DataRow _dtRow)
        {
            // The sequence is counted per calendar day and ocode; .Date drops the time part.
            DateTime dealdate = Convert.ToDateTime(_dtRow["dealdate"]);
            int dealseq = m_db.GetNextSeq(TABLE_NAME, "dealseq",
                string.Format("dealdate = {0} AND ocode = {1}", SqlDate(m_db, dealdate.Date), Convert.ToInt32(_dtRow["ocode"])), -1);
            // A non-positive sequence stops here, before dealseq and dealnum in the row are
            // changed.
            if (dealseq <= 0)
                return false;

            _dtRow["dealseq"] = dealseq;
            // yyMMdd gives six date digits, D4 pads the sequence to four and D2 pads the creator
            // to two; sequence 7 with creator 3 ends in 000703. A sequence above 9999 or a creator
            // above 99 just makes the number longer.
            _dtRow["dealnum"] = string.Format("{0:yyMMdd}{1:D4}{2:D2}", dealdate, dealseq, Convert.ToInt32(_dtRow["data_creator"]));
            return true;
        }

        private bool Insert(DataRow _dtRow)
        {
            // Numbering is redone on every call, and if the INSERT then fails the row still holds
            // the new dealseq and dealnum.
            if (!SetDealNum(_dtRow))
                return false;

            StringBuilder sb = new StringBuilder();
            // The column list and the append calls below must keep the same order and count.
            string sql = string.Format("INSERT INTO {0} (dealdate, dealseq, dealnum, ccode, ocode, input_type, receipt_yn, receipt_date, remarks, data_created, data_creator, data_updater) VALUES (", TABLE_NAME);
            m_db.InsertAppendD(sb, _dtRow["dealdate"]);
            m_db.InsertAppendN(sb, _dtRow["dealseq"]);
            m_db.InsertAppendA(sb, _dtRow["dealnum"]);
            m_db.InsertAppendN(sb, _dtRow["ccode"]);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["input_type"]);
            m_db.InsertAppendN(sb, _dtRow["receipt_yn"]);
            m_db.InsertAppendD(sb, _dtRow["receipt_date"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");

            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            // 상세행과 POS 마감키가 새 midx를 행에서 읽는다.
            _dtRow[KeyField] = m_db.GetLastInsertID();
            // The row's timestamps come from the local clock, not from the NOW() value the
            // database stored.
            _dtRow["data_created"] = _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 한 항목만 수정 ("data_updated"이면 수정시각만 갱신). 수정한 행은 변경을 확정한다.
        /// 거래일자가 바뀌면 새 날짜/사업장의 다음 순번과 거래번호를 매긴다.
        /// 거래처가 바뀌면 전표의 합계 잔액과 상세의 적립 포인트를 이전 거래처에서 새 거래처로 옮긴다. (상세를 이어서 수정하면 SaleDetTable.UpdateRow 가 차액만 더한다)
        /// </summary>
        /// <param name="useTransaction">수정과 잔액/포인트 이동을 한 트랜잭션으로</param>
        public bool UpdateField(DataRow _dtRow, string _fieldName, bool _isCheckedValidity = false, bool useTransaction = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            // Validation runs outside the transaction; the UPDATE and any balance or point moves
            // run inside it.
            return useTransaction ? m_db.RunInTransaction(() => Update(_dtRow, _fieldName)) : Update(_dtRow, _fieldName);
        }

        private bool Update(DataRow _dtRow, string _fieldName)
        {
            int midx = Convert.ToInt32(_dtRow[KeyField]);
            // The old customer and the detail sums are read before the UPDATE, because afterwards
            // the master already holds the new ccode. The LEFT JOIN keeps a master with no
            // details, whose sums come back NULL; only sale slips sum savepoint, buy slips report
            // 0.
            DataTable saved = _fieldName != "ccode" ? null : m_db.GetDataTable(string.Format(
                "SELECT m.ccode, SUM(d.tot_amt) AS sum_total, {3} AS sum_point FROM {0} m LEFT JOIN {1} d ON m.{2} = d.{2} WHERE m.{2} = @midx GROUP BY m.ccode",
                TABLE_NAME, TABLE_DET_NAME, CODE_FIELD, m_bizMode == BizMode.SALE ? "SUM(d.`savepoint`)" : "0"), new[] { m_db.CreateDbParameter("@midx", midx) });

            StringBuilder sb = new StringBuilder();
            string sql = string.Format("UPDATE {0} SET ", TABLE_NAME);
            DbParameter[] parameters = null;
            // Fields not listed fall through to UpdateAppendA; parameters stays null except for
            // dealdate.
            switch (_fieldName)
            {
                case "dealdate":
                    // Renumbering counts within the new date and the row's ocode; the slip keeps
                    // its midx.
                    if (!SetDealNum(_dtRow))
                        return false;
                    m_db.UpdateAppendD(sb, _dtRow, _fieldName);
                    sb.Append(", dealseq = @dealseq, dealnum = @dealnum");
                    parameters = new[] { m_db.CreateDbParameter("@dealseq", _dtRow["dealseq"]), m_db.CreateDbParameter("@dealnum", _dtRow["dealnum"]) };
                    break;
                case "ccode":
                case "ocode":
                case "input_type":
                case "receipt_yn":
                    m_db.UpdateAppendN(sb, _dtRow, _fieldName);
                    break;
                case "data_updated":
                    m_db.UpdateAppendN(sb, "data_updated", "NOW()");
                    break;
                default:
                    m_db.UpdateAppendA(sb, _dtRow, _fieldName);
                    break;
            }
            // data_updater is written on every update, whatever field changed.
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            sb.AppendFormat(" WHERE {0}={1}", KeyField, Convert.ToInt32(_dtRow[KeyField]));

            if (m_db.ExecuteNonQuery(sql + sb.ToString(), parameters) <= 0)
                return false;

            // saved exists only when ccode is the field, so for any other field oldCcode is 0 and
            // no balance moves.
            int oldCcode = saved == null || saved.Rows.Count == 0 ? 0 : Convert.ToInt32(saved.Rows[0]["ccode"]);
            // Example: a sale slip with details totalling 50000 and 500 savepoints moved from
            // customer 10 to 20 takes 50000 off 10's cur_recvbl and adds it to 20's, then moves
            // the 500 points the same way. A buy slip moves cur_arrear and no points. The results
            // of these calls are not checked.
            if (oldCcode != 0 && oldCcode != Convert.ToInt32(_dtRow["ccode"]))
            {
                double total = saved.Rows[0]["sum_total"] == DBNull.Value ? 0 : Convert.ToDouble(saved.Rows[0]["sum_total"]);
                double point = saved.Rows[0]["sum_point"] == DBNull.Value ? 0 : Convert.ToDouble(saved.Rows[0]["sum_point"]);
                CustomersTable.UpdateCurrentBalance(m_db, oldCcode, total * -1, m_bizMode);
                CustomersTable.UpdateCurrentBalance(m_db, Convert.ToInt32(_dtRow["ccode"]), total, m_bizMode);
                if (point != 0)
                {
                    CustomersTable.UpdateCurnPoint(m_db, oldCcode, point * -1);
                    CustomersTable.UpdateCurnPoint(m_db, Convert.ToInt32(_dtRow["ccode"]), point);
                }
            }

            // For the data_updated field the database set the time with NOW(), and the row's own
            // value is left as it was.
            if (_fieldName != "data_updated")
                _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 상세 수정/삭제 후 마스터의 수정시각, 수정자만 갱신
        /// </summary>
        public bool UpdateDataTimeOnly(int _midx, int _userCode)
        {
            string sql = string.Format("UPDATE {0} SET data_updated = NOW(), data_updater = @updater WHERE {1} = @midx", TABLE_NAME, CODE_FIELD);

            return m_db.ExecuteNonQuery(sql, new[] { m_db.CreateDbParameter("@updater", _userCode), m_db.CreateDbParameter("@midx", _midx) }) > 0;
        }

        /// <summary>
        /// 상세가 하나도 없는 마스터 삭제 (상세가 남아 있으면 그대로 둔다)
        /// </summary>
        public void DeleteEmptyMaster(int _midx)
        {
            // The NOT EXISTS guard leaves the master in place while any detail row with this midx
            // remains, so calling it before the details are removed changes nothing.
            string sql = string.Format("DELETE FROM {0} WHERE {2} = @midx AND NOT EXISTS (SELECT 1 FROM {1} WHERE {1}.{2} = {0}.{2})", TABLE_NAME, TABLE_DET_NAME, CODE_FIELD);

            m_db.ExecuteNonQuery(sql, new[] { m_db.CreateDbParameter("@midx", _midx) });
        }

        /// <summary>
        /// POS 전표에 현재 근무(workshift)의 마감키를 기록 (로그인 사용자/사업장의 최근 근무, 없으면 기록하지 않음)
        /// </summary>
        public void PosCloseKeyUpdate(int _midx)
        {
            // Takes the highest workshift code for the logged-in user and office; null, DBNull or
            // 0 means there is no shift, and the slip is left unchanged.
            object closekey = m_db.ExecuteScalarObject(string.Format("SELECT MAX(code) FROM workshift WHERE regucode = {0} AND ocode = {1}",
                GVar.LoginUser.UserCode, GVar.LoginUser.OfficeCode));
            if (closekey == null || closekey == DBNull.Value || Convert.ToInt32(closekey) == 0)
                return;

            string sql = string.Format("UPDATE {0} SET pos_close_key = @closekey WHERE {1} = @midx", TABLE_NAME, CODE_FIELD);
            m_db.ExecuteNonQuery(sql, new[] { m_db.CreateDbParameter("@closekey", Convert.ToInt32(closekey)), m_db.CreateDbParameter("@midx", _midx) });
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            // Date, customer and office are required because numbering reads dealdate and ocode,
            // and balance moves read ccode.
            if (!IsValidCaseRequired("거래일자", "dealdate", _dtRow)) return false;
            if (!IsValidCaseRequired("거래처", "ccode", _dtRow)) return false;
            if (!IsValidCaseRequired("사업장", "ocode", _dtRow)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;

            return true;
        }
    }
}
