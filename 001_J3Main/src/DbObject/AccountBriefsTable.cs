/*
 * Maintains account_briefs, the brief texts numbered per account code and slip type, through
 * TableBase's insert, update, delete and validation overrides. Inserts fill the nidx key from
 * GetLastInsertID, edits change only the text, and deletes are refused for rows marked is_fixed.
 * Static lookups read a text by nidx, or by account code, slip type and seq after mapping an
 * AccountBookType to slip type 0 or 1. DataFind connects the table to its find window and hands
 * back nidx as the code and the brief as the name.
 */
using MjLib.DB;
using System;
using System.Data;
using System.Text;
using System.Windows;

namespace J3Main.DbObject
{
    /// <summary>
    /// The class represents 계정과목적요 TABLE.
    /// </summary>
    class AccountBriefsTable : TableBase
    {
        #region Constructors

        const string TABLE_NAME = "account_briefs";

        const string PKEY = "nidx";

        public AccountBriefsTable(MjLib.DB.Database _db)
            : base(_db, TABLE_NAME, PKEY, true)
	    {
	    }
        #endregion

        #region Public Methods
        /// <summary>
        /// Skips validation when it was already checked. nidx and both timestamps are copied back
        /// to the row, which is then accepted as unchanged; returns false when nothing is inserted.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            string cmdText;

            StringBuilder builder = new StringBuilder();

            cmdText = "INSERT INTO account_briefs (account_code, slip_type, seq, brief, data_created, data_creator, data_updater) VALUES (";

            m_db.InsertAppendA(builder, _dtRow["account_code"]);
            m_db.InsertAppendN(builder, _dtRow["slip_type"]);
            m_db.InsertAppendN(builder, _dtRow["seq"]);
            m_db.InsertAppendA(builder, _dtRow["brief"]);
            m_db.InsertAppendN(builder, "NOW()");
            m_db.InsertAppendN(builder, _dtRow["data_creator"]);
            m_db.InsertAppendN(builder, _dtRow["data_updater"]);

            builder.Append(")");

            cmdText += builder.ToString();

            if (m_db.ExecuteNonQuery(cmdText) <= 0)
                return false;

            int lastId = m_db.GetLastInsertID();

            _dtRow[KeyField] = lastId;

            DateTime now = DateTime.Now;

            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Only brief and data_updater change; account_code, slip_type and seq stay as inserted, so
        /// moving a brief to another number means deleting it and adding it again.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            string cmdText;

            StringBuilder builder = new StringBuilder();

            cmdText = "UPDATE account_briefs SET ";

            m_db.UpdateAppendA(builder, _dtRow, "brief");
            m_db.UpdateAppendN(builder, _dtRow, "data_updater");

            builder.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);

            cmdText += builder.ToString();

            if (m_db.ExecuteNonQuery(cmdText) <= 0)
                return false;

            _dtRow["data_updated"] = DateTime.Now;

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// A non-numeric key skips the DELETE through short-circuit evaluation. That case and a
        /// zero-row delete both show the same failure message.
        /// </summary>
        public override bool DeleteRow(string _pkey, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_pkey))
            { return false; }

            int nidx;
            if (!int.TryParse(_pkey, out nidx)
                || m_db.ExecuteNonQuery("DELETE FROM {0} WHERE {1}={2}", TableName, KeyField, nidx) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            if (!IsValidCaseRequired("계정과목코드", "account_code", _dtRow)) 
                return false;

            // seq must lie within the bounds 1 and 99 given to IsValidCaseRange.
            if (!IsValidCaseRange("적요번호", "seq", _dtRow, 1, 99)) { 
                return false;
            }

            if (!IsValidCaseMaxLength("적요내용", "brief", _dtRow, 100)) { 
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a numeric key. A row with is_fixed set is refused, and SYSTEM_DATA, a message
        /// and the key field are recorded in the LastInvalid properties for the caller. A
        /// non-numeric key returns false without setting them.
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
                return false;

            int nidx;
            if (!int.TryParse(_code, out nidx))
                return false;

            string cmdText = string.Format(@"select is_fixed from {0} where nidx = {1}", TableName, nidx);
            bool isFixed = System.Convert.ToBoolean(m_db.ExecuteScalar(cmdText, false));
            if (isFixed)
            { //기본 적요는 삭제할 수 없다.
                LastInvalidErrCode      = InvalidErrorType.SYSTEM_DATA;
                LastInvalidErrMessage   = Properties.Resources.MSG_DONT_DEL_DEF_DATA;
                LastInvalidErrField     = KeyField;
                return false;
            }

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // seq is cleared to DBNull, so a new row starts with no number whatever default the
            // base row carries.
            DataRow row = base.GetNewRow(_dtTable);

            row["seq"] = DBNull.Value;
            return row;
        }

        /// <summary>
        /// Returns null for a non-numeric code without querying; otherwise returns the brief text
        /// for that nidx.
        /// </summary>
        public static string GetName(string _code, MjLib.DB.Database _db)
        {
            int nidx;
            if (!int.TryParse(_code, out nidx))
                return null;

            string cmdText = string.Format(@"select brief from {0} where nidx = {1}", TABLE_NAME, nidx);
            return _db.ExecuteScalar(cmdText, false);
        }

        /// <summary>
        /// slip_type and seq are numbers formatted unquoted; only the account code is quoted and
        /// escaped. Example: ("101", 0, 3) reads WHERE account_code = '101' AND slip_type = 0 AND
        /// seq = 3.
        /// </summary>
        public static string GetBriefCont(string _accountCode, sbyte _briefType, sbyte _briefNo, MjLib.DB.Database _db)
        {
            string cmdText = string.Format(@"SELECT brief FROM {0} WHERE account_code = '{1}' AND slip_type = {2} AND seq = {3}", TABLE_NAME, EscapeText(_accountCode), _briefType, _briefNo);
            return _db.ExecuteScalar(cmdText, false);
        }

        /// <summary>
        /// 적요가 입금용(0), 대체용(1) 중 하나로만 표시되므로 거래유형에 맞는 slip_type을 반환해 준다.
        /// </summary>
        /// <param name="_acntSlipType"></param>
        /// <returns></returns>
        public static sbyte GetBriefTypeByAcntType(AccountBookType _acntSlipType)
        {
            sbyte briefType = Convert.ToSByte((_acntSlipType == AccountBookType.PaymentVoucher
                || _acntSlipType == AccountBookType.DepositSlip) ? 0 : 1);

            return briefType;
        }

        /// <summary>
        /// Converts the voucher kind with GetBriefTypeByAcntType, so PaymentVoucher and DepositSlip
        /// read slip type 0 and every other kind reads 1.
        /// </summary>
        public static string GetBriefCont(string _accountCode, AccountBookType _acntSlipType, sbyte _briefNo, MjLib.DB.Database _db)
        {
            sbyte briefType = GetBriefTypeByAcntType(_acntSlipType);

            return GetBriefCont(_accountCode, briefType, _briefNo, _db);
        }

        /// <summary>
        /// Doubles single quotes for the quoted account code; null stays null.
        /// </summary>
        private static string EscapeText(string _text)
        {
            return _text == null ? null : _text.Replace("'", "''");
        }
        #endregion

        internal class DataFind : BaseClasses.IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new AcntBriefsFindWindow(_parms);
            }

            public BaseClasses.FindWindowParamsBase GetFindParams()
            {
                return new AcntBriefsFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                // The find result gives the nidx key as the code, matching GetNameByCode.
                _code = _dtRow[PKEY].ToString();
                _name = _dtRow["brief"].ToString();
            }

            /// <summary>
            /// Round-trips with SetFindedData: the nidx text stored as the code is parsed again by
            /// GetName.
            /// </summary>
            public string GetNameByCode(string _code, MjLib.DB.Database _db)
            {
                return GetName(_code, _db);
            }
        }
    }
}
