/*
 * Stores estimate detail lines in estimate_d, each addressed by a midx value plus a seq number, by
 * building INSERT, UPDATE and DELETE statements from DataRow columns with the m_db append helpers.
 * InsertRow validates the row unless the caller already did, gets a new seq from GetNewDtlSeq, and
 * calls InsertMidRow first when IsMidInsertedRow is true. After the detail insert it writes the
 * seq and timestamps back into the DataRow. UpdateRow rewrites the editable columns, and GetNewRow
 * supplies blank rows with tax_type cleared.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Data;

namespace J3Main.DbObject
{
    // 견적 상세정보
    class EstimateDetTable : TableBase
    {
        private const string TABLE_NAME = "estimate_d";
        private const string MST_TABLE_NAME = "estimate_m";
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";

        public EstimateDetTable(MjLib.DB.Database _db)
            : base(_db, TABLE_NAME, MAST_CODE, true, DET_SEQ, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            // Passing true skips validation, so the caller must already have run IsValidInput in
            // ADDNEW mode.
            if (!_isCheckedValidity)
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;

            // This is read before any database write, so the check sees the row as it was passed
            // in.
            bool isMidInserted = IsMidInsertedRow(_dtRow);

            // A seq of zero or less stops the insert before anything has been written.
            int newSeq = GetNewDtlSeq(_dtRow, "", "");
            if (newSeq <= 0)
                return false;

            //입력 마스터 테이블에 입력
            if (isMidInserted)
                InsertMidRow(newSeq, _dtRow);

            //추가한다
            string sql;
            StringBuilder sbSql = new StringBuilder();

            // The 19 listed columns match the 19 append calls below in order, so adding a column
            // means adding it in both places.
            sql = string.Format(
                "INSERT INTO {0} ({1}, {2}, pcode, pname, pnorm, unit, qty, price, sup_amt, vat, tot_amt, tax_type, box_qty, pce_qty, remarks, input_type, data_created, data_creator, data_updater) VALUES (", TABLE_NAME, MAST_CODE, DET_SEQ);

            // InsertAppendA is used for the free-text columns and InsertAppendN for numbers and
            // the NOW() expression.
            m_db.InsertAppendN(sbSql, _dtRow[MAST_CODE]);
            m_db.InsertAppendN(sbSql, newSeq);
            m_db.InsertAppendN(sbSql, _dtRow["pcode"]);
            m_db.InsertAppendA(sbSql, _dtRow["pname"]);
            m_db.InsertAppendA(sbSql, _dtRow["pnorm"]);
            m_db.InsertAppendA(sbSql, _dtRow["unit"]);
            m_db.InsertAppendN(sbSql, _dtRow["qty"]);
            m_db.InsertAppendN(sbSql, _dtRow["price"]);
            m_db.InsertAppendN(sbSql, _dtRow["sup_amt"]);
            m_db.InsertAppendN(sbSql, _dtRow["vat"]);
            m_db.InsertAppendN(sbSql, _dtRow["tot_amt"]);
            m_db.InsertAppendN(sbSql, _dtRow["tax_type"]);
            m_db.InsertAppendN(sbSql, _dtRow["box_qty"]);
            m_db.InsertAppendN(sbSql, _dtRow["pce_qty"]);
            m_db.InsertAppendA(sbSql, _dtRow["remarks"]);
            m_db.InsertAppendN(sbSql, _dtRow["input_type"]);
            // data_created comes from the database clock here, but the copy written into the row
            // further down uses local client time.
            m_db.InsertAppendN(sbSql, "NOW()");
            m_db.InsertAppendN(sbSql, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbSql, _dtRow["data_updater"]);

            sbSql.Append(")");
            sql += sbSql.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            // The new seq is written back so a later UpdateRow or DeleteRow on this row targets
            // the stored line.
            _dtRow[KeyField2] = newSeq;

            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // AcceptChanges marks the row Unchanged, so it is no longer pending.
            _dtRow.AcceptChanges();

            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;

            //수정한다
            string sql;
            StringBuilder sbSql = new StringBuilder();
            sql = string.Format("UPDATE {0} SET ", TABLE_NAME);

            // tax_type, input_type, the key columns and data_created are not in this SET list, so
            // edits to them are not saved.
            m_db.UpdateAppendN(sbSql, _dtRow, "pcode");
            m_db.UpdateAppendA(sbSql, _dtRow, "pname");
            m_db.UpdateAppendA(sbSql, _dtRow, "pnorm");
            m_db.UpdateAppendA(sbSql, _dtRow, "unit");
            m_db.UpdateAppendN(sbSql, _dtRow, "qty");
            m_db.UpdateAppendN(sbSql, _dtRow, "price");
            m_db.UpdateAppendN(sbSql, _dtRow, "sup_amt");
            m_db.UpdateAppendN(sbSql, _dtRow, "vat");
            m_db.UpdateAppendN(sbSql, _dtRow, "tot_amt");
            m_db.UpdateAppendN(sbSql, _dtRow, "box_qty");
            m_db.UpdateAppendN(sbSql, _dtRow, "pce_qty");
            m_db.UpdateAppendA(sbSql, _dtRow, "remarks");
            m_db.UpdateAppendN(sbSql, _dtRow, "data_updater");

            // Both key values are formatted straight into the WHERE clause, and together they
            // select a single detail line.
            sbSql.AppendFormat(" WHERE {0}={1} AND {2}={3}",
                KeyField, _dtRow[KeyField], KeyField2, _dtRow[KeyField2]);

            sql += sbSql.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            // This is local time, set only after at least one row was updated.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
                if (!IsValidDelete(_mastCode, _detSeq))
                    return false;

            // If no row is deleted, the user sees a message box and the method returns false.
            int nRet = m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq);
            if (nRet <= 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // Base checks run first, and the first failing check ends validation.
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            if (!IsValidCaseRequired("상품코드", "pcode", _dtRow))
                return false;

            if (!IsValidCaseMaxLength("상품명", "pname", _dtRow, 100))
                return false;

            if (!IsValidCaseMaxLength("상품규격", "pnorm", _dtRow, 100))
                return false;

            if (!IsValidCaseMaxLength("단위", "unit", _dtRow, 10))
                return false;

            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
                return false;

            // Negative values pass. qty is limited to ±999,999,999, while price and tot_amt are
            // limited to ±999,999,999,999. sup_amt and vat are not checked.
            if (!IsValidCaseRange("수량", "qty", _dtRow, -999999999d, 999999999d))
                return false;

            if (!IsValidCaseRange("단가", "price", _dtRow, -999999999999d, 999999999999d))
                return false;

            if (!IsValidCaseRange("합계금액", "tot_amt", _dtRow, -999999999999d, 999999999999d))
                return false;

            return true;
        }

        public override bool IsValidDelete(string _mastCode, string _detCode)
        {
            // This always returns true, so the check in DeleteRow never blocks a delete.
            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // -1 is passed as the insert position to the two-argument overload.
            return GetNewRow(_dtTable, -1);
        }
        public override DataRow GetNewRow(DataTable _dtTable, int _insertPos)
        {
            DataRow dtRow = base.GetNewRow(_dtTable, _insertPos);
            // tax_type starts as DBNull whatever default the base row may carry.
            dtRow["tax_type"] = DBNull.Value;
            return dtRow;
        }
    }
}
