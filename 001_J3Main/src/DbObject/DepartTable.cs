/*
 * Keeps rows of the "depart" table through the TableBase helpers. InsertRow and UpdateRow build
 * SQL text from a DataRow, and DeleteRow removes a row by code. Each of them first runs its
 * validation override unless the caller passes true to say validity was already checked.
 * Validation adds name and remarks rules to the base checks and protects code 0 as a default row
 * that cannot be edited or deleted. Static helpers look up a name by code and build combo-box SQL,
 * and the nested DataFind class connects the table to a find window.
 */
using System;

using System.Data;
using System.Text;

using System.Windows;
using System.Windows.Controls;

using MjLib;
using MjLib.DB;

using J3Main.Modules;

namespace J3Main.DbObject
{
    class DepartTable : TableBase 
    {
        const string TABLE_NAME  = "depart";
        const string CODE_FIELD  = "code"; 
        /// <summary>
        /// Allowed range for a code the user types on insert; CODE_MAX is also passed to
        /// GetNewCode.
        /// </summary>
        const int    CODE_MIN    = 1;
        const int    CODE_MAX    = 9999;

        public DepartTable(Database _db) 
            :base(_db, TABLE_NAME, CODE_FIELD, true) 
        {}
 
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
			if(_isCheckedValidity == false && IsValidInput (SaveMode.ADDNEW, _dtRow) == false)
				return false;

            // The stored code comes from GetNewCode rather than straight from the row; a result of
            // zero or less stops the insert before any SQL runs.
            int newCode = GetNewCode(_dtRow, CODE_MAX, "");
            if (newCode <= 0) return false;

            StringBuilder sbValues = new StringBuilder();
            // The column list must stay in the same order as the eight append calls below.
            // data_created gets NOW() instead of a value from the row.
            string strSql = string.Format("INSERT INTO {0} ({1}, name, ocode, hidden, remarks, data_created, data_creator, data_updater) VALUES (",
							               TableName, KeyField);

			m_db.InsertAppendN(sbValues, newCode);
            m_db.InsertAppendA(sbValues, _dtRow["name"]);
            m_db.InsertAppendN(sbValues, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValues, _dtRow["hidden"]);
            m_db.InsertAppendA(sbValues, _dtRow["remarks"   ]);
            m_db.InsertAppendN(sbValues, "NOW()");
            m_db.InsertAppendN(sbValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValues, _dtRow["data_updater"]);
			
			sbValues.Append(")");
            strSql += sbValues.ToString();

			// An affected-row count of zero or less is reported as failure, with no message shown.
			if (m_db.ExecuteNonQuery(strSql) <= 0) return false;

            return true;
        }


        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false) 
        {
			if(_isCheckedValidity == false && IsValidInput (SaveMode.EDIT, _dtRow) == false)
				return false;

		    StringBuilder sbSetValues = new StringBuilder();

            // Only name, hidden, remarks and data_updater are written; ocode and the creation
            // fields keep their inserted values.
            string strSql = string.Format("UPDATE {0} SET ", TableName);

            m_db.UpdateAppendA(sbSetValues, _dtRow, "name");
            m_db.UpdateAppendN(sbSetValues, _dtRow, "hidden");
            m_db.UpdateAppendA(sbSetValues, _dtRow, "remarks" );
            m_db.UpdateAppendN(sbSetValues, _dtRow, "data_updater");
			
			// The WHERE clause goes after the SET list, so the row's key field must hold the code
			// of an existing row.
			sbSetValues.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
			strSql += sbSetValues.ToString();

			if (m_db.ExecuteNonQuery(strSql) <= 0) return false;

            return true;
		}


        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
			if(_isCheckedValidity == false && IsValidDelete (_code) == false)
				return false;

			// Unlike insert and update, a failed delete shows a message box itself before
			// returning false.
			if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <=0 )
			{
				MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
				return false;
			}

            return true;
        }

        /// <summary>
        /// Stops at the first failed check. For the code-0 edit case it fills the LastInvalidErr
        /// properties so the caller can report the type, message and field.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
			if(base.IsValidInput(_saveMode, _dtRow) == false) return false;
            
            if (IsValidCaseRequired("분류명", "name", _dtRow) == false) return false;

            if (IsValidCaseMaxLength("분류명", "name", _dtRow, 50) == false) return false;
            if (IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) == false) return false;
            if (IsValidCaseUniq("분류명", "name", _dtRow, false, true, _saveMode) == false) return false;

            if (_saveMode == SaveMode.ADDNEW)
            {
                // A blank code is allowed on insert, because InsertRow then takes one from
                // GetNewCode. Only a code the user typed is checked for range and uniqueness, so
                // 10000 fails against CODE_MAX 9999.
                if (_dtRow[KeyField] != System.DBNull.Value)
                {
                    if (IsValidCaseRange("코드" , KeyField, _dtRow, CODE_MIN, CODE_MAX) == false) return false;
                    if (IsValidCaseUniq("코드" , KeyField, _dtRow, false, false, _saveMode) == false) return false;
                }
            }
            else if (_saveMode == SaveMode.EDIT)
            {
                // Code 0 is the default row, so an edit to it is refused after the base and field
                // checks have passed.
                if (_dtRow[KeyField].ToString() == "0")
                {
                    LastInvalidErrCode    = InvalidErrorType.SYSTEM_DATA;
                    LastInvalidErrMessage = Properties.Resources.MSG_DONT_EDIT_DEF_DATA;
                    LastInvalidErrField   = KeyField;
                    return false;
                }
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
			if(base.IsValidDelete(_code) == false) return false;

            // The base delete checks run first, then code "0" is refused with a message.
            if (_code == "0")
            {
				MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }  

            return true;
		}

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #region static func
        
        static public string GetName(string _code, Database _db)
        {
            int code;
            // A non-numeric code returns an empty string without querying, and only the parsed int
            // is written into the SQL.
            if (!int.TryParse(_code, out code)) return string.Empty;

            string strSql = string.Format("select name from {0} where {1} = {2}", TABLE_NAME, CODE_FIELD, code) ;
            return _db.ExecuteScalar(strSql, false);
        }
        
        static public FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(int _officeCode)
        {
            FillComboBoxUtil.FillComboBoxData data = new FillComboBoxUtil.FillComboBoxData();

            data.DisplayField = "name"; 
            data.ValueField   = CODE_FIELD;

            // Display text is "[code] name", so code 12 named Sales shows "[12] Sales". Hidden
            // rows are left out, and rows sort by code.
            string strSql  = " SELECT s.code, CONCAT('[', s.code, '] ', s.name) as name FROM depart s";
                   strSql += " WHERE s.hidden = 0 ";

            // An office code above zero narrows the list to that office's rows plus row 0; zero or
            // a negative value keeps every visible row.
            if (_officeCode > 0)
            {    
                strSql += " AND ( s.ocode = " + _officeCode;
                strSql += " OR s.code = 0 ) "; // 공통팀 추가
            }
            strSql += " ORDER BY s.code";

            data.FullSql = strSql;

            return data;
        }
        #endregion static func

        #region IFind interface
        /// <summary>
        /// Connects the table to the IFindBox interface: it opens a DepartFindWindow, reads code
        /// and name from the chosen row, and resolves names through GetName.
        /// </summary>
        internal class DataFind : J3Main.BaseClasses.IFindBox
        {
            public Window GetFindWindow(Object _parms)
            {
                return new DepartFindWindow(_parms);
            }

            public J3Main.BaseClasses.FindWindowParamsBase GetFindParams()
            {
                return new DepartFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["name"].ToString();
            }
            public string GetNameByCode(string _code, Database _db)
            {
                return DepartTable.GetName(_code, _db);
            }
        }
        #endregion IFind interface
    }
}
