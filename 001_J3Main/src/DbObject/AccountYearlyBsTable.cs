/*
 * Maps rows of the account_yearly_bs table, keyed by yyyy, ocode and account_code and holding
 * dr_amt and cr_amt, to SQL text built through m_db. InsertRow and UpdateRow run IsValidInput
 * first unless the caller says the row was already checked. Each then sends one statement and, on
 * success, stamps data_created or data_updated on the DataRow and calls AcceptChanges so the row
 * reads as saved. DeleteRow removes one keyed row after IsValidDelete, which passes a foreign-key
 * check against account_yearly_cust to IsOkForeignKeyChecks. DeleteYear clears every row for a
 * year and office.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using MjLib;
using MjLib.DB;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    class AccountYearlyBsTable : TableBase
    {
        const string TABLE_NAME = "account_yearly_bs";

        const string PKEY1 = "yyyy";
        const string PKEY2 = "ocode";
        const string PKEY3 = "account_code";

        public AccountYearlyBsTable(Database _db)
            :
            base(_db, TABLE_NAME, PKEY1, true, PKEY2, true, PKEY3, false)
        {
        }

        /// <summary>
        /// A false return means either that IsValidInput in ADDNEW mode failed or that the INSERT
        /// affected no rows; in both cases the DataRow is left untouched.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                    return false;
            }

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            strQuery = "INSERT INTO account_yearly_bs (yyyy, ocode, account_code, dr_amt, cr_amt, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, _dtRow[PKEY1]);
            m_db.InsertAppendN(sb, _dtRow[PKEY2]);
            m_db.InsertAppendA(sb, _dtRow[PKEY3]);
            m_db.InsertAppendN(sb, _dtRow["dr_amt"]);
            m_db.InsertAppendN(sb, _dtRow["cr_amt"]);
            // The server fills data_created through NOW() inside the statement; the DataRow gets
            // its own value separately once the write has succeeded.
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            //최초 생성일 업데이트
            //(!!) 여기서 가져오지 않는 이유는 ms sql서버의 타입때문에 datetime이 정확하지 않다
            //이러면 나중에 수정할 때 문제가 생긴다.
            DateTime dateValue = DateTime.Now;
            _dtRow["data_created"] = dateValue;
            _dtRow["data_updated"] = dateValue;
            // AcceptChanges makes the current values the Original version, so a later UpdateRow
            // reads this account_code as the stored key.
            _dtRow.AcceptChanges();

            //!!아주 중요!! 여기서 db.commit하면 안됨
            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidInput(SaveMode.EDIT, _dtRow) == false)
                    return false;
            }

            // When the row is Modified, the stored account_code comes from the Original version,
            // so the WHERE finds the row under its saved code while SET carries the row's current
            // code; e.g. a row saved as 'A1' and edited to 'B2' gives SET account_code='B2' …
            // WHERE account_code='A1'. In any other state the current value is used.
            string oldInventoryCode;
            if (_dtRow.RowState == DataRowState.Modified)
                oldInventoryCode = _dtRow[KeyField3, DataRowVersion.Original].ToString();
            else
                oldInventoryCode = _dtRow[KeyField3].ToString();

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            strQuery = "UPDATE account_yearly_bs SET ";
            m_db.UpdateAppendA(sb, _dtRow, PKEY3);
            m_db.UpdateAppendN(sb, _dtRow, "dr_amt");
            m_db.UpdateAppendN(sb, _dtRow, "cr_amt");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // Single quotes in the old code are doubled so it stays inside the quoted literal;
            // yyyy and ocode are written unquoted.
            sb.AppendFormat(" WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                , _dtRow[KeyField], _dtRow[KeyField2], oldInventoryCode.Replace("'", "''"));
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            //(!!) 여기서 가져오지 않는 이유는 ms sql서버의 타입때문에 datetime이 정확하지 않다
            //이러면 나중에 수정할 때 문제가 생긴다.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            //!!아주 중요!! 여기서 db.commit하면 안됨
            return true;
        }

        public override bool DeleteRow(string _pkey1, string _pkey2, string _pkey3, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidDelete(_pkey1, _pkey2, _pkey3) == false)
                    return false;
            }

            // Both numeric keys must parse as long before anything is sent; otherwise the
            // delete-failure message is shown and false is returned. A null account code is
            // matched as an empty string.
            long year, ocode;
            if (long.TryParse(_pkey1, out year) == false || long.TryParse(_pkey2, out ocode) == false)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // Zero affected rows counts as failure, so deleting a row that is already gone shows
            // MSG_DEL_FAIL and returns false.
            if (m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2} AND account_code='{3}'"
                                            , TableName, year, ocode, (_pkey3 ?? string.Empty).Replace("'", "''")) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes every row for the year and office without validation or messages and returns the
        /// affected count, which is 0 when nothing matched.
        /// </summary>
        public int DeleteYear(int _year, int _ocode)
        {
            int alter_cnt = m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2}"
                                                                , TableName, _year, _ocode);
            return alter_cnt;
        }

        /// <summary>
        /// Base checks run first; then yyyy, ocode and account_code must each be present, and the
        /// Korean labels name the field in the error.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("년도", PKEY1, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("사업장", PKEY2, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("계정과목코드", PKEY3, _dtRow) == false)
                return false;

            return true;
        }

        public override bool IsValidDelete(string _pkey1, string _pkey2, string _pkey3)
        {
            if (base.IsValidDelete(_pkey1, _pkey2, _pkey3) == false)
                return false;

            const string F_ACNT_YR_CUST = "account_yearly_cust";
            // One foreign-key entry: the referencing table, its three matching key columns in
            // order, and the label shown when rows there block the delete.
            string[,] fkeys = { { F_ACNT_YR_CUST, PKEY1, PKEY2, PKEY3
                                  , "전기분 거래처별 잔액" } };

            if (IsOkForeignKeyChecks(_pkey1, _pkey2, _pkey3, fkeys) == false)
                return false;

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            DataRow dtRow = base.GetNewRow(_dtTable);

            // A new row starts with both amounts as DBNull, whatever the base row held.
            dtRow["dr_amt"] = DBNull.Value;
            dtRow["cr_amt"] = DBNull.Value;

            return dtRow;
        }
    }
}
