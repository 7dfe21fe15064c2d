/*
 * Data access for office categories in office_category, built on TableBase validation and SQL
 * helpers. Inserts and updates validate first unless the caller marks the row as checked, and an
 * insert takes its code from GetNewCode, capped at 9999. Code 0 is a protected default row that
 * can be neither edited nor deleted. Deleting a category also deletes offices rows that point at
 * it, after IsValidDelete has refused categories that are still referenced. Static helpers look up
 * a name by code and describe the table for combo-box filling.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using J3Main.Modules;
using MjLib.DB;
using MjLib;

namespace J3Main.DbObject
{
    class OfficeCategoryTable : TableBase
    {
        private const string TABLE_NAME = "office_category";
        private const string CODE_FIELD = "code";
        private const int CODE_MIN = 1;
        private const int CODE_MAX = 9999;

        public OfficeCategoryTable(Database _db) : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        // 추가
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }
            // The inserted code is the one GetNewCode returns with CODE_MAX as the limit; a result
            // of 0 or less stops before any SQL runs.
            int newCode = GetNewCode(_dtRow, CODE_MAX, "");
            if (newCode <= 0)
            {
                return false;
            }

            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();
            sql = "INSERT INTO office_category (code, name, remarks, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, newCode);
            m_db.InsertAppendA(sb, _dtRow["name"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }

            return true;
        }

        // 수정
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();
            sql = "UPDATE office_category SET ";
            m_db.UpdateAppendA(sb, _dtRow, "name");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // The WHERE uses the key value already in the row; name, remarks and data_updater are
            // the only columns changed.
            sb.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }

            return true;
        }

        // 삭제
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
            {
                return false;
            }

            // offices rows with this category are removed first and their count is not checked, so
            // a category with no offices still deletes. If the category delete then fails, those
            // offices rows are already gone. Passing _isCheckedValidity as true skips the code 0
            // and reference checks.
            m_db.ExecuteDeleteN("offices", "office_cate_code", _code);

            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        // 입력 전체 검증 (입력값, 참조키, 사용중 유무 등) : 검증 이상없으면 true, 아니면 false
        // virtual : 자식에서 override 하여 재정의 가능, 부모 입력검증 호출해서 사용해야함
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            // 입력값 검증
            if (!IsValidCaseRequired("분류명", "name", _dtRow))
            {
                return false;
            }
            if (!IsValidCaseMaxLength("분류명", "name", _dtRow, 50))
            {
                return false;
            }
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
            {
                return false;
            }

            // 중복 검증
            if (!IsValidCaseUniq("분류명", "name", _dtRow, false, true, _saveMode))
            {
                return false;
            }
            if (_saveMode == SaveMode.ADDNEW)
            {
                // A new row may arrive without a code, leaving InsertRow to assign one; an
                // explicit code must lie in 1 to 9999 and must not exist yet.
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    // 범위 검증
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX))
                    {
                        return false;
                    }

                    // 중복 검증
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode))
                    {
                        return false;
                    }
                }
            }
            else if (_saveMode == SaveMode.EDIT)
            {
                // Editing code 0 fails with SYSTEM_DATA and the default-data message stored in the
                // LastInvalid fields; nothing is shown here.
                if (Convert.ToString(_dtRow[KeyField]) == "0")
                {
                    LastInvalidErrCode = InvalidErrorType.SYSTEM_DATA;
                    LastInvalidErrMessage = Properties.Resources.MSG_DONT_EDIT_DEF_DATA;
                    LastInvalidErrField = KeyField;
                    return false;
                }
            }

            // 참조키 검증 (해당없음))

            return true;
        }

        // 삭제전 입력 전체 검증 : 검증 이상없으면 true, 아니면 false
        // virtual : 자식에서 override 하여 재정의 가능, 부모 입력검증 호출해서 사용해야함
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
            {
                return false;
            }

            // 하드코딩 금지
            if (_code == "0")
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            // 활성된 외부참조키가 있으면 삭제 불가
            string[,] foreignKeys = 
            { 
                { "offices", "office_cate_code", "사업장" }
            };
            // Each row of foreignKeys gives table, column and a label for the message; the
            // category is refused while offices still references it.
            if (!IsOkForeignKeyChecks(_code, foreignKeys, true))
            {
                return false;
            }


            return true;
        }
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }
        public static string GetName(string _code, Database _db)
        {
            int code;
            // A non-numeric code returns an empty name without querying, and only the parsed
            // integer is placed in the SQL.
            if (!int.TryParse(_code, out code))
            {
                return string.Empty;
            }
            string sql = string.Format("SELECT name FROM {0} WHERE code = {1}", TABLE_NAME, code);
            return _db.ExecuteScalar(sql, false);
        }
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData()
        {
            // Combo values are the codes, the shown text is the name column, and items are ordered
            // by code.
            return new FillComboBoxUtil.FillComboBoxData() { TableName = TABLE_NAME, ValueField = CODE_FIELD, DisplayField = "name", SqlOrderBy = CODE_FIELD };
        }
    }
}
