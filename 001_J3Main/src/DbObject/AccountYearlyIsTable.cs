/*
 * Maps account_yearly_is rows, keyed by yyyy, ocode and account_code with a single amt, to SQL
 * statements issued through m_db. Insert and update follow the pattern of the other yearly tables:
 * optional IsValidInput, one statement, timestamps set on the DataRow, and AcceptChanges. Rows
 * whose account code is 45100 or 45500 are linked to account_yearly_salecost. UpdateRow deletes
 * that salecost data when such a row's code is changed to another code, and DeleteRow deletes it
 * once the main delete has succeeded. IsValidDelete accepts every key.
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
    class AccountYearlyIsTable : TableBase
    {
        const string TABLE_NAME = "account_yearly_is";

        const string PKEY1 = "yyyy";
        const string PKEY2 = "ocode";
        const string PKEY3 = "account_code";

        public AccountYearlyIsTable(Database _db)
            :
            base(_db, TABLE_NAME, PKEY1, true, PKEY2, true, PKEY3, false)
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

            strQuery = "INSERT INTO account_yearly_is (yyyy, ocode, account_code, amt, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, _dtRow[PKEY1]);
            m_db.InsertAppendN(sb, _dtRow[PKEY2]);
            m_db.InsertAppendA(sb, _dtRow[PKEY3]);
            m_db.InsertAppendN(sb, _dtRow["amt"]);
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

            // Captured before AcceptChanges below, which overwrites the Original version; the
            // value serves both the WHERE clause and the later salecost check.
            string oldInventoryCode;
            if (_dtRow.RowState == DataRowState.Modified)
                oldInventoryCode = _dtRow[KeyField3, DataRowVersion.Original].ToString();
            else
                oldInventoryCode = _dtRow[KeyField3].ToString();

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            strQuery = "UPDATE account_yearly_is SET ";
            m_db.UpdateAppendA(sb, _dtRow, PKEY3);
            m_db.UpdateAppendN(sb, _dtRow, "amt");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            // Quotes in the old code are doubled for the literal; the salecost deletes further
            // down use the unescaped value, which there can only be one of two fixed literals.
            sb.AppendFormat(" WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                , _dtRow[KeyField], _dtRow[KeyField2], oldInventoryCode.Replace("'", "''"));
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            //(!!) 여기서 가져오지 않는 이유는 ms sql서버의 타입때문에 datetime이 정확하지 않다
            //이러면 나중에 수정할 때 문제가 생긴다.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            //매출원가 계정에서 다른 계정으로 변경된 경우 원가계산서 자료를 지운다.
            if (oldInventoryCode != _dtRow[KeyField3].ToString())
            {
                if (oldInventoryCode == "45100")
                {
                    // The affected count is not examined, so UpdateRow returns true whether or not
                    // a salecost row existed.
                    m_db.ExecuteNonQuery("DELETE FROM account_yearly_salecost WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                                , _dtRow[KeyField], _dtRow[KeyField2], oldInventoryCode);
                }
                else if (oldInventoryCode == "45500")
                {
                    m_db.ExecuteNonQuery("DELETE FROM account_yearly_salecost WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                                , _dtRow[KeyField], _dtRow[KeyField2], oldInventoryCode);
                }
            }
            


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

            // Both numeric keys must parse as long; otherwise the failure message is shown and
            // neither this table nor account_yearly_salecost is touched.
            long year, ocode;
            if (long.TryParse(_pkey1, out year) == false || long.TryParse(_pkey2, out ocode) == false)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // If no row is deleted the method returns false here, so the salecost cleanup below
            // never runs for a missing row.
            if (m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2} AND account_code='{3}'"
                                            , TableName, year, ocode, (_pkey3 ?? string.Empty).Replace("'", "''")) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            //매출원가 계정이면 원가계산서 자료도 지운다.
            if (_pkey3 == "45100")
            {
                // The parsed year and ocode are reused for the salecost delete, and its count is
                // not checked.
                m_db.ExecuteNonQuery("DELETE FROM account_yearly_salecost WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                                            , year, ocode, _pkey3);
            }
            else if (_pkey3 == "45500")
            {
                m_db.ExecuteNonQuery("DELETE FROM account_yearly_salecost WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                                            , year, ocode, _pkey3);
            }

            return true;
        }

        /// <summary>
        /// Clears only account_yearly_is rows for the year and office; account_yearly_salecost has
        /// its own DeleteYear, and this method does not call it.
        /// </summary>
        public int DeleteYear(int _year, int _ocode)
        {
            int alter_cnt = m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2}"
                                                                , TableName, _year, _ocode);
            return alter_cnt;
        }

        /// <summary>
        /// Base checks first, then the three key fields must each be present; amt is not required.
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

        /// <summary>
        /// Allows every delete; the salecost cleanup inside DeleteRow is the only dependent
        /// handling.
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
