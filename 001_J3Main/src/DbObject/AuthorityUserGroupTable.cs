/*
 * Maintains authority groups on top of TableBase by validating, inserting, updating and deleting
 * rows of authority_user_group. Deleting a group removes its authority_set rows before the group
 * row. Validation runs inside each write unless the caller passes that it already ran. Groups 0 to
 * 3 cannot be deleted, and group 0 cannot be edited. Static helpers look up a group name, describe
 * a combo-box source, and copy one group's permission rows onto another with parameterised SQL.
 */
using J3Main.Properties;
using MjLib;
using MjLib.DB;
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace J3Main.DbObject
{
    /// <summary>
    /// 권한그룹 (사용자)
    /// </summary>
    class AuthorityUserGroupTable : TableBase
    {
        const string TABLE_NAME = "authority_user_group";
        const string CODE_FIELD = "code";
        /// <summary>
        /// Allowed range for a code the user types in, checked on insert. GetNewCode also receives
        /// CODE_MAX.
        /// </summary>
        const int CODE_MIN = 1;
        const int CODE_MAX = 9999;

        public AuthorityUserGroupTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                return false;

            // GetNewCode decides the code for the new row, bounded by CODE_MAX. A result of zero
            // or less aborts before any SQL is built.
            int newCode = GetNewCode(_dtRow, CODE_MAX);
            if (newCode <= 0)
                return false;

            StringBuilder sbValue = new StringBuilder();
            string sql

            = "INSERT INTO authority_user_group (code, " + "name, remarks, " + "data_created, data_creator, data_updater)"
              + " VALUES (";

            // Values are appended in the same order as the column list above, so adding or moving
            // a column means changing both places together.
            m_db.InsertAppendN(sbValue, newCode);
            m_db.InsertAppendA(sbValue, _dtRow["name"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValue, "NOW()");
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]);

            sbValue.Append(")");
            sql += sbValue.ToString();


            // Zero affected rows counts as failure, not only an error.
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.EDIT, _dtRow) == false)
                return false;

            StringBuilder sbValue = new StringBuilder();
            string sql;

            sql
            = "UPDATE authority_user_group SET ";

            // Only name, remarks and data_updater are written, so the code and creation fields
            // never change on update.
            m_db.UpdateAppendA(sbValue, _dtRow, "name");
            m_db.UpdateAppendA(sbValue, _dtRow, "remarks");
            m_db.UpdateAppendN(sbValue, _dtRow, "data_updater");

            // The key must be a plain integer whose text round-trips exactly. "12" passes, while
            // "012" or "+12" fail and no update is attempted.
            if (TryGetKey(_dtRow[KeyField], out long key) == false)
                return false;

            sbValue.AppendFormat(CultureInfo.InvariantCulture, " WHERE {0} = {1} ", KeyField, key);
            sql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidDelete(_code) == false)
                return false;

            // Applies the same round-trip check as UpdateRow. A code such as "007" gets the
            // delete-failed message before anything is removed.
            if (TryGetKey(_code, out long key) == false)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            // The group's permission rows are deleted first and their count is not checked, so a
            // group with no settings can still be deleted.
            m_db.ExecuteDeleteN("authority_set", "auth_group_code", _code);

            // The group row itself must be removed; otherwise the delete-failed message is shown.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
                return false;

            // Checks stop at the first failure: name required, name up to 50 characters, remarks
            // up to 100, then name unique.
            if (IsValidCaseRequired("권한그룹명", "name", _dtRow) == false)
                return false;

            if (IsValidCaseMaxLength("권한그룹명", "name", _dtRow, 50) == false)
                return false;

            if (IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) == false)
                return false;

            if (IsValidCaseUniq("권한그룹명", "name", _dtRow, false, true, _saveMode) == false)
                return false;


            if (_saveMode == SaveMode.ADDNEW)
            {
                // A blank code on a new row skips the range and uniqueness checks, leaving the
                // code to GetNewCode in InsertRow.
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    if (IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX) == false)
                        return false;
                    if (IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode) == false)
                        return false;
                }
            }
            else if (_saveMode == SaveMode.EDIT)
            {
                // Group 0 is system data. The error code, message and field are recorded for the
                // caller rather than shown in a message box.
                if (Convert.ToString(_dtRow[KeyField], CultureInfo.InvariantCulture) == "0")
                {
                    LastInvalidErrCode = InvalidErrorType.SYSTEM_DATA;
                    LastInvalidErrMessage = Resources.MSG_DONT_EDIT_DEF_DATA;
                    LastInvalidErrField = KeyField;
                    return false;
                }
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (base.IsValidDelete(_code) == false)
                return false;


            // Codes 0 to 3 are refused with an information box: 0 as default data, 1 and 2 as
            // administrator groups, and 3 as system default data.
            if (_code.Equals("0"))
            {
                MsgBox.ShowInformation(Resources.MSG_DONT_DEL_DEF_DATA, "알림");
                return false;
            }

            if (_code.Equals("1") || _code.Equals("2"))
            {
                MsgBox.ShowInformation("관리자 그룹은 삭제하실 수 없습니다.", "알림");
                return false;
            }

            if (_code.Equals("3"))
            {
                MsgBox.ShowInformation("시스템 기본자료이므로 삭제하실 수 없습니다.", "알림");
                return false;
            }

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 코드번호로 권한그룹명을 찾습니다.
        /// </summary>
        /// <param name="_code">코드번호</param>
        /// <param name="_db">db object</param>
        /// <returns></returns>
        public static string GetName(string _code, Database _db)
        {
            // The code is escaped and quoted as a string literal before it goes into the query.
            string sql = string.Format("SELECT name FROM {0} WHERE code = '{1}'", TABLE_NAME, EscapeSqlValue(_code));

            return _db.ExecuteScalar(sql, false);
        }

        /// <summary>
        /// ComboBoxEx 데이터를 바인딩
        /// </summary>
        public static Modules.FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(string _where = "")
        {
            var filler = new Modules.FillComboBoxUtil.FillComboBoxData();
            filler.TableName = TABLE_NAME;
            filler.ValueField = CODE_FIELD;
            filler.DisplayField = "name";
            // Shows each group as "[code] name", so code 3 named X appears as "[3] X". _where is
            // passed through unchanged as the filter.
            filler.SqlSelect = "CONCAT('[', code, '] ', name) AS name";
            filler.SqlOrderBy = CODE_FIELD;
            filler.SqlWhere = _where;

            return filler;
        }

        /// <summary>
        /// 권한그룹의 권한설정(authority_set)을 다른 그룹으로 복사한다. 대상 그룹의 설정은 원본 그룹의 것으로 바뀐다.
        /// </summary>
        public static bool CopyAuthoritySet(Database _db, int _fromGroup, int _toGroup)
        {
            // Copying a group onto itself is refused, because the delete below would otherwise
            // wipe the source rows first.
            if (_fromGroup == _toGroup)
                return false;

            // Existing target rows are removed first, so the target ends up with exactly the
            // source's rows. If the insert then fails, the target is left with none.
            if (_db.ExecuteNonQuery("DELETE FROM authority_set WHERE auth_group_code = @to", new[] { _db.CreateDbParameter("@to", _toGroup) }) < 0)
                return false;

            // Copies every source row in one INSERT ... SELECT, stamping each with the target
            // group code, the current time, and the logged-in user as creator and updater.
            string sql = "INSERT INTO authority_set (auth_group_code, auth_item_code, view_auth_allow, input_auth_allow, edit_auth_allow, del_auth_allow, data_created, data_creator, data_updater)"
                + " SELECT @to, auth_item_code, view_auth_allow, input_auth_allow, edit_auth_allow, del_auth_allow, NOW(), @creator, @updater"
                + " FROM authority_set WHERE auth_group_code = @from";
            // @to is created a second time because each command gets its own parameter array.
            DbParameter[] sp = { _db.CreateDbParameter("@to", _toGroup), _db.CreateDbParameter("@creator", GVar.LoginUser.UserCode),
                _db.CreateDbParameter("@updater", GVar.LoginUser.UserCode), _db.CreateDbParameter("@from", _fromGroup) };

            // Zero copied rows still counts as success. Copying from a group with no settings
            // therefore leaves the target empty and returns true.
            return _db.ExecuteNonQuery(sql, sp) >= 0;
        }

        static string EscapeSqlValue(string _value)
        {
            // Null becomes empty, and backslashes and single quotes are doubled: O'Neil\ becomes
            // O''Neil\\.
            return (_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        static bool TryGetKey(object _value, out long _key)
        {
            // DBNull converts to an empty string, which fails to parse, so a missing key returns
            // false.
            string text = Convert.ToString(_value, CultureInfo.InvariantCulture);
            return long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _key)
                && _key.ToString(CultureInfo.InvariantCulture) == text;
        }
    }
}
