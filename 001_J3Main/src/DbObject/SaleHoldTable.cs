/*
 * Stores and removes POS sale-hold lines in the salehold table, where a hold number groups lines
 * ordered by seq. InsertRow validates the DataRow unless the caller says it already did, builds a
 * literal INSERT from the row's columns, and accepts the row's changes only after the database
 * reports an inserted row. DeleteHold clears a whole hold by its number in one call.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace J3Main.DbObject
{
    /// <summary>
    /// POS 판매보류 (salehold) : 보류번호(holdno)마다 판매 상세행을 순번(seq)으로 보관
    /// </summary>
    class SaleHoldTable : TableBase
    {
        private const string TABLE_NAME = "salehold";

        /// <summary>
        /// holdno is passed as the key field and seq as the second named field; the two booleans
        /// are read by TableBase.
        /// </summary>
        public SaleHoldTable(Database _db)
            : base(_db, TABLE_NAME, "holdno", false, "seq", true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            StringBuilder sb = new StringBuilder();
            // The column list here and the append calls below must keep the same order and count,
            // because values are matched to columns by position.
            string sql = string.Format("INSERT INTO {0} (holdno, seq, holddatetime, ccode, ocode, pcode, scode, qty, price, sup_amt, vat, dc, tot_amt, tax_type, data_created, data_creator, data_updater) VALUES (", TABLE_NAME);
            m_db.InsertAppendA(sb, _dtRow["holdno"]);
            m_db.InsertAppendN(sb, _dtRow["seq"]);
            m_db.InsertAppendD(sb, _dtRow["holddatetime"]);
            m_db.InsertAppendN(sb, _dtRow["ccode"]);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["pcode"]);
            m_db.InsertAppendN(sb, _dtRow["scode"]);
            m_db.InsertAppendN(sb, _dtRow["qty"]);
            m_db.InsertAppendN(sb, _dtRow["price"]);
            m_db.InsertAppendN(sb, _dtRow["sup_amt"]);
            m_db.InsertAppendN(sb, _dtRow["vat"]);
            m_db.InsertAppendN(sb, _dtRow["dc"]);
            m_db.InsertAppendN(sb, _dtRow["tot_amt"]);
            m_db.InsertAppendN(sb, _dtRow["tax_type"]);
            // data_created gets the text NOW() instead of a value from the row.
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");

            // On zero or fewer affected rows the method returns before AcceptChanges, so the row
            // keeps its pending changes.
            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            _dtRow.AcceptChanges();
            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            // A hold line with no hold number, customer or product is rejected before any SQL is
            // built.
            if (!IsValidCaseRequired("보류번호", "holdno", _dtRow)) return false;
            if (!IsValidCaseRequired("거래처", "ccode", _dtRow)) return false;
            if (!IsValidCaseRequired("상품", "pcode", _dtRow)) return false;

            return true;
        }

        /// <summary>
        /// 보류번호의 모든 행을 삭제 (보류자료를 판매화면으로 불러온 뒤)
        /// </summary>
        public static int DeleteHold(Database _db, string _holdNo)
        {
            // Deletes by holdno alone, so every seq under that hold goes at once; the int from
            // ExecuteDeleteA is passed back unchanged.
            return _db.ExecuteDeleteA(TABLE_NAME, "holdno", _holdNo);
        }
    }
}
