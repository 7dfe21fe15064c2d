/*
 * Maintains event_x_product rows, which link an nidx to a pcode with a price. InsertRow validates
 * the row, inserts it, and writes timestamps back before AcceptChanges. The UpdateRow override
 * returns true without touching the database, so real edits go through UpdateRow_New.
 * UpdateRow_New takes the pcode currently stored, which lets the key column itself change.
 * DeleteRow removes a row by its nidx and pcode pair.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Data;
using MjLib;

namespace J3Main.DbObject
{
    /// <summary>
    /// 행사별거래처물품 관계
    /// </summary>
    class Event_X_ProductTable : TableBase
    {
        private const string TABLE_NAME = "event_x_product";
        private const string CODE_FIELD1 = "nidx";
        private const string CODE_FIELD2 = "pcode";

        public Event_X_ProductTable(MjLib.DB.Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD1, true, CODE_FIELD2, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            string sql;
            StringBuilder sbSql = new StringBuilder();

            if (!_isCheckedValidity)
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;

            //추가한다
            sql = "INSERT INTO event_x_product (nidx, pcode, price, data_created, data_creator, data_updater) VALUES (";

            m_db.InsertAppendN(sbSql, _dtRow[CODE_FIELD1]);
            m_db.InsertAppendN(sbSql, _dtRow[CODE_FIELD2]);
            m_db.InsertAppendN(sbSql, _dtRow["price"]);
            // The database clock sets data_created, while the row gets local time after the insert
            // succeeds.
            m_db.InsertAppendN(sbSql, "NOW()");
            m_db.InsertAppendN(sbSql, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbSql, _dtRow["data_updater"]);

            sbSql.Append(")");
            sql += sbSql.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// This override is a no-op that reports success.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            
            return true;
        }

        /// <summary>
        /// _iPcode is the pcode the row has in the database now. For example, with row pcode 200
        /// and _iPcode 100, the statement is SET pcode=200 … WHERE nidx=… and pcode=100.
        /// </summary>
        public bool UpdateRow_New(DataRow _dtRow,int _iPcode, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;

            //수정한다
            string sql;
            StringBuilder sbSql = new StringBuilder();
            sql = "UPDATE event_x_product SET ";

            m_db.UpdateAppendN(sbSql, _dtRow, CODE_FIELD2);
            m_db.UpdateAppendN(sbSql, _dtRow, "price");
            m_db.UpdateAppendN(sbSql, _dtRow, "data_updater");

            // The row's pcode may already hold the new value, so the old one has to come from
            // _iPcode.
            sbSql.AppendFormat(" WHERE {0}={1} and {2}={3}", CODE_FIELD1, _dtRow[CODE_FIELD1],CODE_FIELD2,_iPcode);

            sql += sbSql.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            // data_updated is set only when at least one row matched.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();
            return true;
        }
        public override bool DeleteRow(string _nidx, string _pcode, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
                if (!IsValidDelete(_nidx, _pcode))
                    return false;

            // If no row is deleted, the user sees a message box and the method returns false.
            int nRet = m_db.ExecuteDeleteN(TableName, KeyField, _nidx, KeyField2, _pcode);
            if (nRet <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            // pcode is the only required field checked beyond the base checks.
            if (!IsValidCaseRequired("상품코드", CODE_FIELD2, _dtRow))
                return false;

            return true;
        }

        public override bool IsValidDelete(string _nidx, string _pcode)
        {
            // This adds no rule of its own and defers to the base check.
            if (!base.IsValidDelete(_nidx, _pcode))
                return false;

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }
    }
}
