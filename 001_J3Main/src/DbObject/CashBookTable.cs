/*
 * Reads and writes cashbook rows. Inserts are built as SQL text from row values with NOW() for the
 * creation time, and the new auto key is written back to the row. Updates go through ExecuteUpdate
 * with a fixed column list. Validation and deletion both refuse rows whose date is closed. A
 * static query sums income and outlay per account name over a date range, optionally for one
 * office and without transfers.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace J3Main.DbObject
{
    /// <summary>
    /// 경비관리(현금출납부, cashbook) : nidx 자동증가, 한 행은 입금(income) 또는 출금(outlay). 마감된 일자의 경비는 등록, 수정, 삭제하지 않는다.
    /// </summary>
    class CashBookTable : TableBase
    {
        private const string TABLE_NAME = "cashbook";
        private const string CODE_FIELD = "nidx";

        public CashBookTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Passing true skips validation when the caller has already run IsValidInput.
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            StringBuilder sb = new StringBuilder();
            // Values are appended in the same order as this column list, so both must change
            // together.
            string sql = string.Format("INSERT INTO {0} (ocode, sdate, ctype, subcode, acntcode, detail, income, outlay, transfer, data_created, data_creator, data_updater) VALUES (", TABLE_NAME);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendD(sb, _dtRow["sdate"]);
            m_db.InsertAppendN(sb, _dtRow["ctype"]);
            m_db.InsertAppendN(sb, _dtRow["subcode"]);
            m_db.InsertAppendN(sb, _dtRow["acntcode"]);
            m_db.InsertAppendA(sb, _dtRow["detail"]);
            m_db.InsertAppendN(sb, _dtRow["income"]);
            m_db.InsertAppendN(sb, _dtRow["outlay"]);
            m_db.InsertAppendN(sb, _dtRow["transfer"]);
            // data_created comes from the database clock, not from the row.
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");

            // When no row is affected the method fails and the DataRow keeps its pending changes.
            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            // The new nidx is stored before AcceptChanges, so the caller sees the key of the
            // inserted row.
            _dtRow[KeyField] = m_db.GetLastInsertID();
            _dtRow.AcceptChanges();

            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            // data_creator and data_created are not in the list, so an update keeps the values set
            // at insert.
            if (!ExecuteUpdate(_dtRow, new[] { "ocode", "sdate", "ctype", "subcode", "acntcode", "detail", "income", "outlay", "transfer", "data_updater" }, KeyField))
                return false;

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 기간의 경비 계정별 수입, 지출 합계 (acntname, income, outlay). _ocode 가 0 이하이면 모든 사업장.
        /// </summary>
        /// <param name="_isExceptTransfer">대체(transfer) 자료 제외</param>
        public static DataTable GetAccountSums(Database _db, DateTime _from, DateTime _to, int _ocode, bool _isExceptTransfer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT b.name AS acntname, SUM(a.income) AS income, SUM(a.outlay) AS outlay");
            sb.Append(" FROM cashbook a INNER JOIN cashbook_accounts b ON a.acntcode = b.code");
            // Example: _ocode 0 adds no office filter, and _isExceptTransfer true keeps only rows
            // with transfer = 0. The inner join drops entries whose acntcode has no account.
            sb.Append(" WHERE a.sdate BETWEEN @from AND @to");
            if (_ocode > 0) sb.Append(" AND a.ocode = @ocode");
            if (_isExceptTransfer) sb.Append(" AND a.transfer = 0");
            sb.Append(" GROUP BY b.name ORDER BY b.name");

            // TermParams builds the parameters for @from, @to and @ocode from the same arguments.
            return _db.GetDataTable(sb.ToString(), TermParams(_db, _from, _to, _ocode));
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidCaseRequired("사업장", "ocode", _dtRow)) return false;
            if (!IsValidCaseRequired("일자", "sdate", _dtRow)) return false;
            // The closed-date check runs after sdate is known to be present.
            if (!IsValidCaseNotClosed("sdate", _dtRow)) return false;
            if (!IsValidCaseRequired("계정", "acntcode", _dtRow)) return false;
            if (!IsValidCaseMaxLength("적요", "detail", _dtRow, 100)) return false;

            return true;
        }

        /// <summary>
        /// 마감된 일자의 경비는 지우지 않는다.
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) return false;

            DataRow row = m_db.GetDataRow(TABLE_NAME, CODE_FIELD, _code, true);
            // A row that no longer exists can be deleted; otherwise its stored date must not be
            // closed.
            return row == null || IsValidCaseNotClosed("sdate", row);
        }
    }
}
