/*
 * Persists notice rows in the ordnotice table on top of TableBase's validation and key handling.
 * InsertRow saves a notice for one office, and InsertRowAllOffice copies a notice to every other
 * visible office. Copies carry the noticegroup value of the row they were made from, and UpdateRow
 * and DeleteRow use that value to change or remove a group together. Inserts and deletes refresh a
 * static row count that GetCountAll hands to callers.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MjLib;
using MjLib.DB;
using System.Windows;
using J3Main;

namespace J3Main.DbObject
{
	internal class OrdNoticeTable : TableBase
	{
		#region 멤버 변수

        /// <summary>
        /// Used both in SQL text and for the shared row count.
        /// </summary>
        private const string TABLE_NAME = "ordnotice"; //테이블명
        /// <summary>
        /// Key column passed to TableBase; inserts write the generated value into this column of
        /// the row.
        /// </summary>
        private const string CODE_FIELD = "nidx"; // 코드 컬럼명
        private const int CODE_MIN = 1;
        private const int CODE_MAX = 9999;
		#endregion

		#region 생성자 & 소멸자

        public OrdNoticeTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
		{
		}

		#endregion

        /// <summary>
        /// Inserts a single notice for the row's ocode. After the insert succeeds, it writes the
        /// new auto-increment nidx back into the row.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
            {
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();

            sQuery = "INSERT INTO ordnotice";
            sQuery += " (ocode, biztype, title, cont, ccode, noticegroup, data_created, data_creator, data_updater) VALUES (";

            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendA(sb, _dtRow["biztype"]);
            m_db.InsertAppendA(sb, _dtRow["title"]);
            m_db.InsertAppendA(sb, _dtRow["cont"]);
            m_db.InsertAppendA(sb, _dtRow["ccode"]);
            m_db.InsertAppendA(sb, _dtRow["noticegroup"]);
            // data_created takes the database's NOW() instead of a value from the row.
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);

            sb.Append(")");

            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            // The generated key is stored only after a successful insert, so a failed insert
            // leaves the row's key untouched.
            _dtRow[CODE_FIELD] = GVar.Db.GetLastInsertID();

            // Forces a recount so that GetCountAll includes the new row.
            GetCountAll(m_db, true);

            return true;
        }
        
        /// <summary>
        /// Copies one notice to every office whose hidden flag is 0 except the row's own ocode, in
        /// a single INSERT ... SELECT over offices. Each copy takes that office's code as its
        /// ocode. The caller's own office is excluded, and no copy's key is written back. When
        /// there are no other visible offices, zero rows are inserted and the method returns false.
        /// </summary>
        public bool InsertRowAllOffice(DataRow _dtRow, bool _isCheckedValidity = false, bool _allOffice = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
            {
                return false;
            }

            long lOcode;
            // ocode is parsed so that only a number reaches the exclusion clause. Non-numeric text
            // fails the call before any SQL runs.
            if (long.TryParse(_dtRow["ocode"].ToString(), out lOcode) == false)
            {
                return false;
            }

            string sQuery = string.Empty;
            StringBuilder sb = new StringBuilder();


            sQuery = "INSERT INTO ordnotice";
            sQuery += " (ocode, biztype, title, cont, ccode, noticegroup, data_created, data_creator, data_updater) ";
            // The select list starts with the offices code column, which fills ocode. The values
            // appended next are constants repeated for every office row.
            sQuery += " SELECT code, ";

            m_db.InsertAppendA(sb, _dtRow["biztype"]);
            m_db.InsertAppendA(sb, _dtRow["title"]);
            m_db.InsertAppendA(sb, _dtRow["cont"]);
            m_db.InsertAppendA(sb, _dtRow["ccode"]);
            m_db.InsertAppendA(sb, _dtRow["noticegroup"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);

            sb.Append(" FROM offices WHERE hidden = 0 AND code <> "); 
            sb.Append(lOcode); // 사무실코드

            sQuery += sb.ToString();

            
            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            GetCountAll(m_db, true);

            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.EDIT, _dtRow) == false)
            {
                return false;
            }

            string sQuery;
            StringBuilder sb = new StringBuilder();

            // An empty noticegroup becomes 0 before the SET clause is built, so the column always
            // receives a number.
            if( _dtRow["noticegroup"].ToString().Equals(string.Empty) )
                _dtRow["noticegroup"] = 0;

            sQuery = "UPDATE ordnotice SET ";
            m_db.UpdateAppendA(sb, _dtRow, "biztype");
            m_db.UpdateAppendA(sb, _dtRow, "title");
            m_db.UpdateAppendA(sb, _dtRow, "cont");
            m_db.UpdateAppendA(sb, _dtRow, "ccode");
            m_db.UpdateAppendA(sb, _dtRow, "noticegroup");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // Editing a row also rewrites every row whose noticegroup equals its nidx, except their
            // ocode. Changing a group's lead notice therefore updates all of its office copies.
            string sGroupValues = sb.ToString();
            m_db.UpdateAppendN(sb, _dtRow, "ocode");

            long lKey;
            // A non-numeric key fails the update before any SQL runs.
            if (long.TryParse(_dtRow[KeyField].ToString(), out lKey) == false)
            {
                return false;
            }

            sb.AppendFormat(" WHERE {0}={1}", KeyField, lKey);

            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            // The result is ignored, so a notice with no copies still returns true. The <> test
            // keeps the edited row out of the group statement when it is its own group lead.
            m_db.ExecuteNonQuery(string.Format("UPDATE ordnotice SET {0} WHERE noticegroup = {1} AND {2}<>{1}", sGroupValues, lKey, KeyField));

            return true;
        }

        /// <summary>
        /// Deletes one notice, or a whole group when an admin or office admin deletes a group lead,
        /// meaning a row whose noticegroup text equals its own nidx. Any other user deletes only
        /// the named row, even when it is a lead.
        /// </summary>
        public override bool DeleteRow(string _nidx, bool _isCheckedValidity = false)
        {
            string sQuery = string.Empty;
            string strNoticegroup = "";

            long lNidx;
            // _nidx must parse as a number, but the queries use the original text.
            if (long.TryParse(_nidx, out lNidx) == false)
            {
                return false;
            }

            sQuery = string.Empty;
            sQuery = string.Format("SELECT noticegroup FROM {0} WHERE {1} = {2}", TABLE_NAME, CODE_FIELD, _nidx);

            DataRow drNoticegroup = GVar.Db.GetDataRow(sQuery);

            strNoticegroup = drNoticegroup["noticegroup"].ToString();

            // The test compares text, so a notice whose noticegroup is 0 never matches its nidx
            // and is always deleted alone.
            if ( GVar.LoginUser.IsAdminOrOfficeAdmin && strNoticegroup == _nidx)
            {
                sQuery = string.Empty;
                sQuery = string.Format("DELETE FROM {0} WHERE {1} = {2} OR noticegroup = {2}", TABLE_NAME, CODE_FIELD, _nidx);
            }
            else
            {
                sQuery = string.Empty;
                sQuery = string.Format("DELETE FROM {0} WHERE {1} = {2}", TABLE_NAME, CODE_FIELD, _nidx);
            }
           
            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // Forces a recount so that GetCountAll drops the deleted rows.
            GetCountAll(m_db, true);

            return true;
        }

		#region 입력값 확인

        /// <summary>
        /// After the base checks, the title must be present and at most 100 characters long.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
            {
                return false;
            }

            if (IsValidCaseRequired("제목", "title", _dtRow) == false)
            {
                return false;
            }

            if (IsValidCaseMaxLength("제목", "title", _dtRow, 100) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every notice may be deleted; DeleteRow does not call this check.
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            return true;
        }

		#endregion

        #region SQL Server call

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #endregion

        #region Local Merhod

        /// <summary>
        /// -1 marks the count as not yet loaded. The field is static, so every instance and caller
        /// shares one value.
        /// </summary>
        static int m_countAll = -1;

        /// <summary>
        /// Returns the total row count of ordnotice. It queries only on first use or when
        /// _isRefresh is true, and the insert and delete methods pass true after changing rows.
        /// </summary>
        public static int GetCountAll(Database _db, bool _isRefresh = false)
        {
            if (_isRefresh || m_countAll == -1)
            {
                m_countAll = _db.GetRowCount(TABLE_NAME, "", false);
            }

            return m_countAll;
        }

        #endregion
	}
}
