/*
 * Maintains account_cust, the ledger accounts keyed by a text code, some of which are tied to a
 * source record through ccode, bankbook_code or card_code. Deletion is checked against references
 * in accountbook_d and account_yearly_cust. The origin-code variant first maps a source record to
 * its ledger code. Static helpers insert and update the linked row with bound parameters and read
 * the co_name for a code, which DataFind uses to fill the find box.
 */
using MjLib.DB;
using System;
using System.Data;
using System.Linq;
using System.Windows;

namespace J3Main.DbObject
{
    #region Company: class -----------------------------------------------------
    class AccountCustTable : TableBase
    {
        #region Constructors
        const string TABLE_NAME = "account_cust";
        const string CODE_FIELD = "code";

        public AccountCustTable(MjLib.DB.Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, false)
        {

        }

        #endregion
        #region Delete Conditioning
        /// <summary>
        /// The checks run in order: base checks first, then a null code shows MSG_DEL_SELECT, then
        /// IsOkForeignKeyChecks. Each row of tables gives that check a referencing table, its
        /// column and a caption.
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) { 
                return false;
            }

            if (_code == null) { 
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            string[,] tables = { { "accountbook_d", "ac_ccode", "회계전표" },
                                   { "account_yearly_cust", "ac_ccode", "(회계)전기분 거래처별 잔액" },
                               };

            if (!IsOkForeignKeyChecks(_code, tables, true)) { 
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without any message when no account_cust row is linked to the origin code;
        /// otherwise returns the full IsValidDelete result.
        /// </summary>
        public bool IsValidDeleteByOriginCode(string _originCode, AccountCustType _custType)
        {
            string code = GetCodeByOriginCode(_originCode, _custType, m_db);
            if (code == null)
                return false;

            return IsValidDelete(code);
        }

        /// <summary>
        /// Only Normal, Bankbook and CreditCard pick a column. Any other type, or an origin code
        /// that does not parse as a long, returns null before querying. Parsing lets the number go
        /// unquoted into the SQL; for example, Bankbook with "12" reads WHERE bankbook_code = 12.
        /// No match also gives null.
        /// </summary>
        public static string GetCodeByOriginCode(string _originCode, AccountCustType _custType, MjLib.DB.Database _db)
        {
            string colName = string.Empty;

            switch (_custType)
            {
                case AccountCustType.Normal:
                    colName = "ccode";
                    break;
                case AccountCustType.Bankbook:
                    colName = "bankbook_code";
                    break;
                case AccountCustType.CreditCard:
                    colName = "card_code";
                    break;
                default:
                    break;
            }

            if (colName == string.Empty)
                return null;

            long originCode;
            if (!long.TryParse(_originCode, out originCode))
                return null;

            string cmdText = string.Format("SELECT code FROM {0} WHERE {1} = {2}", TABLE_NAME, colName, originCode);
            object code = _db.ExecuteScalarObject(cmdText);
            if (code == null)
                return null;

            return code.ToString();
        }

        public static string GetName(string _code, MjLib.DB.Database _db)
        {
            string cmdText = string.Format(@"select co_name from {0} where code = '{1}'", TABLE_NAME, EscapeText(_code));
            return _db.ExecuteScalar(cmdText, false);
        }

        /// <summary>
        /// The ledger account that a customer (ccode_type 1, its code1 as code, ccode) or a card (ccode_type 3,
        /// "XC" + nidx, card_code) gets with it, as BankbookTable makes a bank book's; _column names the origin's column.
        /// </summary>
        public static bool InsertForOrigin(MjLib.DB.Database _db, string _code, int _ccodeType, string _column, object _originCode,
            object _ocode, object _name, object _compSn, object _biztype, object _hidden)
        {
            // _column is joined into the statement text, so it must be a real account_cust column
            // name; every value goes through a parameter. True means at least one row was
            // inserted.
            string sql = "INSERT INTO " + TABLE_NAME + " (code, ocode, co_name, comp_sn, biztype, hidden, ccode_type, " + _column + ")"
                + " VALUES (@code, @ocode, @co_name, @comp_sn, @biztype, @hidden, @ccode_type, @origin)";
            return _db.ExecuteNonQuery(sql, new[] { _db.CreateDbParameter("@code", _code), _db.CreateDbParameter("@ocode", _ocode),
                _db.CreateDbParameter("@co_name", _name), _db.CreateDbParameter("@comp_sn", _compSn), _db.CreateDbParameter("@biztype", _biztype),
                _db.CreateDbParameter("@hidden", _hidden), _db.CreateDbParameter("@ccode_type", _ccodeType), _db.CreateDbParameter("@origin", _originCode) }) > 0;
        }

        /// <summary>
        /// The customer's or card's ledger account (_column holding _originCode) follows its edit, as BankbookTable
        /// updates a bank book's: office, name, business (card) number, kind and hidden flag. The parameters go in
        /// the order the SQL names them (the Access provider binds by position).
        /// </summary>
        public static bool UpdateForOrigin(MjLib.DB.Database _db, string _column, object _originCode,
            object _ocode, object _name, object _compSn, object _biztype, object _hidden)
        {
            // Every row whose _column equals _originCode is updated. False means no row matched,
            // such as an origin that never got a ledger row.
            string sql = "UPDATE " + TABLE_NAME + " SET ocode = @ocode, co_name = @co_name, comp_sn = @comp_sn, biztype = @biztype, hidden = @hidden"
                + " WHERE " + _column + " = @origin";
            return _db.ExecuteNonQuery(sql, new[] { _db.CreateDbParameter("@ocode", _ocode), _db.CreateDbParameter("@co_name", _name),
                _db.CreateDbParameter("@comp_sn", _compSn), _db.CreateDbParameter("@biztype", _biztype), _db.CreateDbParameter("@hidden", _hidden),
                _db.CreateDbParameter("@origin", _originCode) }) > 0;
        }

        /// <summary>
        /// Doubles single quotes for GetName's quoted code literal; null stays null.
        /// </summary>
        private static string EscapeText(string _text)
        {
            return _text == null ? null : _text.Replace("'", "''");
        }

        #endregion
        #region Internal Class : DataFind
        internal class DataFind : BaseClasses.IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new AcntCustomersFindWindow(_parms);
            }

            public BaseClasses.FindWindowParamsBase GetFindParams()
            {
                return new AcntCustomersFindWindow.Params("");
            }

            /// <summary>
            /// The code returned is the account_cust text code, which GetNameByCode hands back to
            /// GetName.
            /// </summary>
            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["co_name"].ToString();
            }

            public string GetNameByCode(string _code, MjLib.DB.Database _db)
            {
                return GetName(_code, _db);
            }
        }
        #endregion
    }	
    #endregion
}
