/*
 * One class serves three category tables that share a layout. TableName picks which table is
 * written, while the base is built with customer_category. Insert obtains a code through
 * GetNewCode limited to 9999 and writes that code. Update changes only name and remarks, never the
 * code. Validation checks range and uniqueness only for a code that was typed in. Deletion
 * protects code 0 and any code still used by customers, and the customers column is derived from
 * the table name.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;
using J3Main.Modules;

namespace J3Main.DbObject
{
    /// <summary>
    /// 거래처 분류1~3 (customer_category, customer_category2, customer_category3 : TableName으로 선택)
    /// </summary>
    class CustomerCategoryTable : TableBase
    {
        private const string TABLE_NAME = "customer_category";
        private const string CODE_FIELD = "code";
        private const int CODE_MIN = 1;
        /// <summary>
        /// Allowed range for a typed code; GetNewCode is also capped at CODE_MAX.
        /// </summary>
        private const int CODE_MAX = 9999;

        public CustomerCategoryTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // 코드가 비어 있으면 새 코드를 구해 행에 기록한다.
            int newCode = GetNewCode(_dtRow, CODE_MAX);
            // A non-positive result means no code could be obtained, and nothing is inserted.
            if (newCode <= 0)
                return false;

            StringBuilder sb = new StringBuilder();
            // TableName rather than TABLE_NAME, so the same code inserts into whichever category
            // table is selected.
            string sql = string.Format("INSERT INTO {0} (code, name, remarks, data_created, data_creator, data_updater) VALUES (", TableName);
            // newCode is written even when the row already held a code, since GetNewCode supplied
            // it.
            m_db.InsertAppendN(sb, newCode);
            m_db.InsertAppendA(sb, _dtRow["name"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");

            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            _dtRow.AcceptChanges();
            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            StringBuilder sb = new StringBuilder();
            string sql = string.Format("UPDATE {0} SET ", TableName);
            // The code is not in the SET list, so it cannot change after insert.
            m_db.UpdateAppendA(sb, _dtRow, "name");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            sb.AppendFormat(" WHERE {0}={1}", KeyField, Convert.ToInt32(_dtRow[KeyField]));

            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            _dtRow.AcceptChanges();
            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidCaseRequired("분류명", "name", _dtRow)) return false;
            if (!IsValidCaseMaxLength("분류명", "name", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;

            // 직접 입력한 코드만 범위와 중복을 검사한다. (빈 코드는 InsertRow에서 생성)
            if (_saveMode == SaveMode.ADDNEW && _dtRow[KeyField] != DBNull.Value)
            {
                if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX)) return false;
                if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode)) return false;
            }

            // Name uniqueness is checked in both add and edit mode.
            if (!IsValidCaseUniq("분류명", "name", _dtRow, false, true, _saveMode)) return false;

            return true;
        }

        /// <summary>
        /// 거래처가 쓰는 분류는 지울 수 없다 (분류1~3 : customers.cust_cate_code, cust_cate2_code, cust_cate3_code)
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) return false;

            // 코드 0(미지정)은 기본 자료라 지우지 않는다 (사업장분류, 부서처럼)
            if (_code == "0")
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            // Example: customer_category2 becomes cust_cate2_code, and customer_category becomes
            // cust_cate_code.
            string column = TableName.Replace(TABLE_NAME, "cust_cate") + "_code";
            return IsOkForeignKeyChecks(_code, new[,] { { "customers", column, "거래처" } }, true);
        }

        /// <summary>
        /// 콤보박스 데이터 : "[code] name", code 순
        /// </summary>
        /// <param name="_tableName">customer_category, customer_category2, customer_category3</param>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(string _tableName)
        {
            // Example: code 3 with name X appears as "[3] X", with items ordered by code.
            return new FillComboBoxUtil.FillComboBoxData
            {
                TableName = _tableName,
                ValueField = CODE_FIELD,
                DisplayField = "name",
                SqlSelect = "CONCAT('[', code, '] ', name) AS name",
                SqlOrderBy = CODE_FIELD
            };
        }
    }
}
