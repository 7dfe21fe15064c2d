/*
 * Saves, edits and deletes cash in/out records in the posmoney table through TableBase. GetNewRow
 * prefills the office and user columns from the logged-in user. InsertRow and UpdateRow validate
 * the row unless the caller says it has already done so, and DeleteRow shows a failure message
 * when nothing was removed.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using MjLib;
using MjLib.DB;
using System.Windows;
using J3Main;

namespace J3Main.DbObject
{
    // 입출금 등록
	internal class PosMoneyTable : TableBase
	{
		#region 멤버 변수

        private const string TABLE_NAME = "posmoney"; //테이블명
        private const string CODE_FIELD = "code"; // 코드 컬럼명

		#endregion

		#region 생성자 & 소멸자

        public PosMoneyTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
		{
		}

		#endregion

        /// <summary>
        /// Inserts one record with data_created taken from the database's NOW(). Unlike the point
        /// and notice tables, it does not read the generated code back into the row.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
            {
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();

            // The eleven columns listed here must stay in the same order as the eleven append
            // calls below.
            sQuery = string.Format("INSERT INTO {0} ( ocode, dealdate, dealtime, itype, amount, regucode, remarks, pos_close_key, data_created, data_creator,data_updater) VALUES (", TABLE_NAME);

            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendA(sb, _dtRow["dealdate"]);
            m_db.InsertAppendA(sb, _dtRow["dealtime"]);
            m_db.InsertAppendN(sb, _dtRow["itype"]);
            m_db.InsertAppendN(sb, _dtRow["amount"]);
            m_db.InsertAppendN(sb, _dtRow["regucode"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, _dtRow["pos_close_key"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);

            sb.Append(")");

            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites every editable column of the record named by its code. data_created and
        /// data_creator are left as stored.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.EDIT, _dtRow) == false)
            {
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();

            sQuery = string.Format("UPDATE {0} SET ", TABLE_NAME);

            m_db.UpdateAppendN(sb, _dtRow, "ocode");
            m_db.UpdateAppendA(sb, _dtRow, "dealdate");
            m_db.UpdateAppendA(sb, _dtRow, "dealtime");
            m_db.UpdateAppendN(sb, _dtRow, "itype");
            m_db.UpdateAppendN(sb, _dtRow, "amount");
            m_db.UpdateAppendN(sb, _dtRow, "regucode");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "pos_close_key");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            long lKey;
            // A non-numeric key fails the update before any SQL runs.
            if (long.TryParse(_dtRow[KeyField].ToString(), out lKey) == false)
            {
                return false;
            }

            sb.AppendFormat(" WHERE {0} = {1}", KeyField, lKey);

            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes by code after the optional delete check. Zero affected rows shows the failure
        /// message and returns false.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidDelete(_code) == false)
            {
                return false;
            }

            if (m_db.ExecuteDeleteN(this.TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

		#region 입력값 확인

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
            {
                return false;
            }

            if (IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) == false)
            {
                return false;
            }

            // Key uniqueness is checked only for new rows that already carry a key.
            if (_saveMode == SaveMode.ADDNEW)
            {
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    if (IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (base.IsValidDelete(_code) == false)
            {
                return false;
            }

            return true;
        }

		#endregion

        #region SQL Server call

        /// <summary>
        /// Prefills ocode, data_creator and data_updater from the logged-in user, so a new record
        /// starts tied to the current office and user.
        /// </summary>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            DataRow dr = base.GetNewRow(_dtTable);

            dr["ocode"] = GVar.LoginUser.OfficeCode;
            dr["data_creator"] = GVar.LoginUser.UserCode;
            dr["data_updater"] = GVar.LoginUser.UserCode;

            return dr;
        }

        #endregion
	}
}
