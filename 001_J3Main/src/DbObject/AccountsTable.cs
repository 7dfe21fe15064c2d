/*
 * Maps rows of the accounts table, keyed by the string code, to SQL statements, and adds lookups
 * that other code can call. Validation refuses edits and deletes of rows whose is_extra is false.
 * Deletes are also refused while accountbook_d still uses the code. The static helpers fetch an
 * account name, spread a name with spaces to a target width, and test for the two codes 45100 and
 * 45500 that the yearly IS and salecost tables also single out. The nested DataFind connects the
 * account search window to IFindBox.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using J3Main.BaseClasses;
using MjLib;
using MjLib.DB;

namespace J3Main.DbObject
{
    class AccountsTable : TableBase
    {
        const string TABLE_NAME = "accounts";

        const string CODE_FIELD = "code";

        public AccountsTable(Database _db)
            :
            base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                    return false;
            }

            // A missing sum_code defaults to the row's own code; the value is written into the
            // caller's DataRow as well as into the INSERT.
            if (_dtRow["sum_code"] == DBNull.Value)
                _dtRow["sum_code"] = _dtRow[CODE_FIELD];

            string strQuery = null;

            StringBuilder sb = new StringBuilder();

            // Column order here must match the order of the InsertAppend calls below, since values
            // are matched by position.
            strQuery = "INSERT INTO accounts (code, name, cate_code, remarks, is_extra, sum_code, rel_code, hidden, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendA(sb, _dtRow[CODE_FIELD]);
            m_db.InsertAppendA(sb, _dtRow["name"]);
            m_db.InsertAppendN(sb, _dtRow["cate_code"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, _dtRow["is_extra"]);
            m_db.InsertAppendA(sb, _dtRow["sum_code"]);
            m_db.InsertAppendA(sb, _dtRow["rel_code"]);
            m_db.InsertAppendN(sb, _dtRow["hidden"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            // Returns true once a row is written; the DataRow's state and timestamps are left as
            // they were.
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

            strQuery = "UPDATE accounts SET ";
            // Only name, remarks, rel_code, hidden and data_updater change; code, cate_code,
            // is_extra and sum_code keep their inserted values.
            m_db.UpdateAppendA(sb, _dtRow, "name");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendA(sb, _dtRow, "rel_code");
            m_db.UpdateAppendN(sb, _dtRow, "hidden");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // Matches on the current code, which this method never changes; quotes in it are
            // doubled for the literal.
            sb.AppendFormat(" WHERE {0}='{1}'", KeyField, _dtRow[KeyField].ToString().Replace("'", "''"));
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            return true;
        }

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidDelete(_code) == false)
                    return false;
            }

            // ExecuteDeleteA removes by KeyField; zero affected rows shows the delete-failure
            // message and returns false.
            if (m_db.ExecuteDeleteA(TableName, KeyField, _code) <= 0)
            {
                ShowDeleteFail();
                return false;
            }

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
                return false;

            // Code and name are required, the name is limited to 50 and remarks to 100 in the
            // length IsValidCaseMaxLength measures, and the first failure stops checking.
            if (IsValidCaseRequired("코드", CODE_FIELD, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("계정과목명", "name", _dtRow) == false)
                return false;
            if (IsValidCaseMaxLength("계정과목명", "name", _dtRow, 50) == false)
                return false;

            if (IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) == false)
                return false;

            switch (_saveMode)
            {
                case SaveMode.EDIT:
                    // Default accounts (is_extra false) fail edit validation with SYSTEM_DATA;
                    // is_extra must hold a value that Convert.ToBoolean accepts.
                    if (Convert.ToBoolean(_dtRow["is_extra"]) == false)
                    {
                        LastInvalidErrCode = InvalidErrorType.SYSTEM_DATA;
                        LastInvalidErrMessage = Properties.Resources.MSG_DONT_EDIT_DEF_DATA;
                        LastInvalidErrField = KeyField;
                        return false;
                    }
                    break;
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (base.IsValidDelete(_code) == false)
                return false;

            // is_extra is read from the stored row, not from a caller's DataRow, so the check
            // reflects the database, whatever the screen holds.
            string strQuery = string.Format(
                "select is_extra from {0} where code = '{1}'"
                , TABLE_NAME, (_code ?? string.Empty).Replace("'", "''"));
            bool isExtra = Convert.ToBoolean(m_db.ExecuteScalar(strQuery, false));
            // A default account (is_extra false) stays, as IsValidInput keeps it from edits.
            if (!isExtra)
            {
                LastInvalidErrCode = InvalidErrorType.SYSTEM_DATA;
                LastInvalidErrMessage = Properties.Resources.MSG_DONT_DEL_DEF_DATA;
                LastInvalidErrField = KeyField;
                return false;
            }

            // An account that slip lines use stays.
            if (m_db.ExecuteScalar("SELECT COUNT(*) FROM accountbook_d WHERE account_code = @code", new[] { m_db.CreateDbParameter("@code", _code) }, false) != "0")
            {
                // Any count other than the text "0" means accountbook_d lines use the code; this
                // is reported as a business rule error, not as system data.
                LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                LastInvalidErrMessage = "해당 데이터가 「회계전표」에서 사용중이기 때문에 삭제할 수 없습니다.";
                LastInvalidErrField = KeyField;
                return false;
            }

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// Returns whatever ExecuteScalar gives for the code; a null code is looked up as an empty
        /// string.
        /// </summary>
        public static string GetName(string _code, Database _db)
        {
            string strQuery = string.Format(
                "select name from {0} where code = '{1}'"
                , TABLE_NAME, (_code ?? string.Empty).Replace("'", "''"));
            return _db.ExecuteScalar(strQuery, false);
        }

        /// <summary>
        /// 계정과목명이  _fitLength Length에 맞도록 해당 이름 사이이사이에 문자를 추가하여 반환한다.
        /// </summary>
        /// <param name="_anctName"></param>
        /// <param name="_fitLength"></param>
        /// <returns></returns>
        public static string GetFitAccountName(string _anctName, int _fitLength = 20)
        {
            //공백을 없애고
            string strTemp = _anctName.Replace(" ", string.Empty);

            // Widths come from StringUtil.GetKoreanLength after every space is removed, and a name
            // already at or beyond _fitLength is returned without padding.
            int originLen = StringUtil.GetKoreanLength(strTemp);
            if (originLen >= _fitLength)
                return strTemp;

            // A name of one character or none has no gap between characters to pad.
            if (strTemp.Length <= 1)
                return strTemp; //더이상 추가엄슴

            int remainLen = _fitLength - originLen;
            // There is one counter per gap between adjacent characters, and the spare width is
            // dealt out round-robin from the first gap. E.g. width 6 for 3 characters with
            // _fitLength 10 leaves 4, giving gaps [2,2]; 5 left would give [3,2].
            int[] arrBlankCnt = new int[strTemp.Length - 1];
            //반복하면서 앞에서 하나씩 추가
            for (int i = 0; i < remainLen; i++)
            {
                int pos = i % arrBlankCnt.Length;
                arrBlankCnt[pos]++;
            }

            //String Builder
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < strTemp.Length; i++)
            {
                sb.Append(strTemp.Substring(i, 1));
                // Spaces follow every character except the last, whose index lies past the end of
                // arrBlankCnt.
                if ((i < arrBlankCnt.Length) && (arrBlankCnt[i] > 0))
                    sb.Append(new string(' ', arrBlankCnt[i]));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Supplies the account search window to IFindBox users: GetFindWindow opens
        /// AcntFindWindow, SetFindedData reads the picked row, and GetNameByCode delegates to
        /// GetName.
        /// </summary>
        internal class DataFind : IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new AcntFindWindow(_parms);
            }

            public FindWindowParamsBase GetFindParams()
            {
                return new AcntFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                // Code and name come from the chosen row's code and name columns, so that row must
                // contain both.
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["name"].ToString();
            }

            public string GetNameByCode(string _code, Database _db)
            {
                return GetName(_code, _db);
            }
        }


        /// <summary>
        /// 매출원가 계산에 필요한 계정과목코드인지 검사한다.
        /// </summary>
        public static bool IsSaleCostAccount(string _acntCode)
        {
            // Exactly these two codes count; they are the same ones that trigger the salecost
            // cleanup in AccountYearlyIsTable and the mapping in GetEndInventoryByYearlyBs.
            string[] arrAcntCode = { "45100", 
                                       "45500" };

            if (arrAcntCode.Contains(_acntCode))
                return true;

            return false;
        }
    }
}
