/*
 * Stores contacts per customer under the composite key of ccode and seq. Insert asks the database
 * for the next seq within the row's ccode, writes it into the row, then inserts FIELDS plus the
 * keys and audit columns through ExecuteInsert. Update rewrites FIELDS and data_updater, matched
 * on both key columns. The name is required and limited to 30 characters. DataFind plugs the table
 * into the find box, using seq as the code.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using MjLib.DB;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    /// <summary>
    /// 거래처별 직원(연락처) : 거래처(ccode)마다 순번(seq)으로 구분
    /// </summary>
    class CustomerContactTable : TableBase
    {
        private const string TABLE_NAME = "customer_contact";
        private const string CODE_FIELD = "seq";

        /// <summary>
        /// Registered with ccode as an additional key beside seq, matching the two-column WHERE
        /// used in UpdateRow.
        /// </summary>
        public CustomerContactTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true, "ccode", true)
        {
        }

        // 저장하는 항목 (거래처 ccode 와 순번 seq 는 키)
        private static readonly string[] FIELDS = { "name", "dept_nm", "title", "duty", "telno", "hpno", "faxno", "email", "tax_hpno", "tax_email" };

        /// <summary>
        /// 입력 : 순번은 그 거래처의 마지막 순번 + 1 로 행에 기록한다.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // ccode is converted to int and put into the filter, so numbering is counted per
            // customer. A result of 0 or less aborts the insert.
            int seq = m_db.GetNextSeq(TABLE_NAME, CODE_FIELD, "ccode = " + Convert.ToInt32(_dtRow["ccode"]), 0);
            if (seq <= 0)
                return false;

            // seq is stored in the row before ExecuteInsert, so it is included in the insert and
            // visible to the caller afterwards.
            _dtRow[CODE_FIELD] = seq;
            return ExecuteInsert(_dtRow, FIELDS.Concat(new[] { "ccode", CODE_FIELD, "data_creator", "data_updater" }).ToArray());
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            // Both key columns identify the row, and neither is in the updated list, so ccode and
            // seq never change here.
            return ExecuteUpdate(_dtRow, FIELDS.Concat(new[] { "data_updater" }).ToArray(), "ccode", CODE_FIELD);
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidCaseRequired("성명", "name", _dtRow)) return false;
            if (!IsValidCaseMaxLength("성명", "name", _dtRow, 30)) return false;

            return true;
        }

        public static string GetName(string _code, Database _db)
        {
            int seq;
            // A code that is not an integer returns an empty string without querying, and the
            // lookup filters on seq alone.
            if (!int.TryParse(_code, out seq)) return string.Empty;

            return _db.ExecuteScalar("SELECT name FROM " + TABLE_NAME + " WHERE " + CODE_FIELD + " = @code", new[] { _db.CreateDbParameter("@code", seq) }, false);
        }

        #region FindBox
        /// <summary>
        /// Connects the find box to CustomerContactFindWindow, returning seq as the code and name
        /// as the text.
        /// </summary>
        internal class DataFind : IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new CustomerContactFindWindow(_parms);
            }

            public FindWindowParamsBase GetFindParams()
            {
                return new CustomerContactFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["name"].ToString();
            }

            public string GetNameByCode(string _code, Database _db)
            {
                return GetName(_code, _db);
            }
        }
        #endregion FindBox
    }
}
