/*
 * Maps account_yearly_cust rows, which hold an amt per yyyy, ocode, account_code and ac_ccode, to
 * SQL statements and addresses each stored row by its single nidx key. InsertRow leaves nidx out
 * of the INSERT and copies the value from GetLastInsertID back into the row, so later UpdateRow
 * and DeleteRow calls can find the row. Both write methods validate unless told the row was
 * already checked, then stamp timestamps on the DataRow and call AcceptChanges. DeleteYear clears
 * a whole year and office in the same way as the yearly tables keyed by year.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using MjLib;
using MjLib.DB;
using System.Data;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    class AccountYearlyCustTable : TableBase
    {
        const string TABLE_NAME = "account_yearly_cust";
        const string PKEY = "nidx";

        public AccountYearlyCustTable(Database _db)
            :
            base(_db, TABLE_NAME, PKEY, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                    return false;
            }

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            strQuery = "INSERT INTO account_yearly_cust (yyyy, ocode, account_code, ac_ccode, amt, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, _dtRow["yyyy"]);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendA(sb, _dtRow["account_code"]);
            m_db.InsertAppendA(sb, _dtRow["ac_ccode"]);
            m_db.InsertAppendN(sb, _dtRow["amt"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            // The id is read straight after the INSERT, before any other statement runs on m_db,
            // and stored in KeyField so the DataRow now carries its nidx.
            int nid = m_db.GetLastInsertID();
            _dtRow[KeyField] = nid;
            //최초 생성일 업데이트
            //(!!) 여기서 가져오지 않는 이유는 ms sql서버의 타입때문에 datetime이 정확하지 않다
            //이러면 나중에 수정할 때 문제가 생긴다.
            DateTime dateValue = DateTime.Now;
            _dtRow["data_created"] = dateValue;
            _dtRow["data_updated"] = dateValue;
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

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            strQuery = "UPDATE account_yearly_cust SET ";
            // Only ac_ccode, amt and data_updater change; yyyy, ocode and account_code keep the
            // values given at insert.
            m_db.UpdateAppendA(sb, _dtRow, "ac_ccode");
            m_db.UpdateAppendN(sb, _dtRow, "amt");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            // nidx is written unquoted straight from the row, so the row must already hold the id
            // set by InsertRow or by a load.
            sb.AppendFormat(" WHERE nidx={0}", _dtRow[KeyField]);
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

        public override bool DeleteRow(string _pkey, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidDelete(_pkey) == false)
                    return false;
            }

            // The key must parse as long before it reaches the SQL; a key that is not a number
            // shows the failure message and returns false without a query.
            long nidx;
            if (long.TryParse(_pkey, out nidx) == false)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            if (m_db.ExecuteNonQuery("DELETE FROM {0} WHERE nidx={1}"
                                            , TableName, nidx) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the number of rows removed for the year and office; when none exist the caller
        /// gets 0, not an error.
        /// </summary>
        public int DeleteYear(int _year, int _ocode)
        {
            int alter_cnt = m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2}"
                                                                , TableName, _year, _ocode);
            return alter_cnt;
        }


        /// <summary>
        /// yyyy, ocode, account_code and ac_ccode are all required, and amt is not checked;
        /// checking stops at the first failure.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("년도", "yyyy", _dtRow) == false)
                return false;

            if (IsValidCaseRequired("사업장", "ocode", _dtRow) == false)
                return false;

            if (IsValidCaseRequired("계정과목코드", "account_code", _dtRow) == false)
                return false;

            if (IsValidCaseRequired("거래처코드", "ac_ccode", _dtRow) == false)
                return false;

            return true;
        }

        /// <summary>
        /// The three-key overload allows every delete; DeleteRow in this class calls the one-key
        /// IsValidDelete instead.
        /// </summary>
        public override bool IsValidDelete(string _pkey1, string _pkey2, string _pkey3)
        {
            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }
    }
}
