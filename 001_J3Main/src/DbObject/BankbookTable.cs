/*
 * Keeps each bank account in three tables: the bankbook row, its opening-balance row in
 * bankbook_begin, and a matching account_cust row linked through bankbook_code. Inserts write the
 * bankbook row first, because its generated nidx is stored back into the DataRow and becomes the
 * key for the other two rows. Updates follow the same order, and deletes remove the two dependent
 * rows before the bankbook row. Each step is a separate statement, so a failure part-way leaves
 * the earlier writes in place. Deletion is refused while customers, payment or receive rows still
 * refer to the account, or when AccountCustTable objects.
 */
using static J3Main.Modules.FillComboBoxUtil;
using J3Main.Properties;
using MjLib;
using MjLib.DB;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace J3Main.DbObject
{
    class BankbookTable : TableBase
    {
        public const int CODE_MIN = 1;
        public const int CODE_MAX = 9999;

        public const string BASE_TABLE = "bankbook";
        public const string BASE_TABLE_PK = "nidx";


        /// <summary>
        /// Opening balances are keyed by month and bankbook code together.
        /// </summary>
        const string BEGIN_TABLE_NAME = "bankbook_begin";
        const string BEGIN_TABLE_PK1 = "yyyymm";
        const string BEGIN_TABLE_PK2 = "bankbook_code";


        public BankbookTable(Database _db)
            : base(_db, BASE_TABLE, BASE_TABLE_PK, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                return false;

            // Order matters here: InsertBankBookTable writes the new nidx into the row, and both
            // following inserts read it.
            if (InsertBankBookTable(_dtRow) == false)
                return false;

            if (InsertBankBookBeginTable(_dtRow) == false)
                return false;

            if (InsertAccountCustomerTable(_dtRow) == false)
                return false;

            return true;
        }

        bool InsertBankBookTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sql = "INSERT INTO "
                + string.Format("{0} (", BASE_TABLE)
                + "ocode, bankcode, name, acntnumber, accountholder, hidden, remarks"
                + ", data_created, data_creator, data_updater)"
                + " VALUES (";

            m_db.InsertAppendN(sbValue, _dtRow["ocode"]);
            m_db.InsertAppendA(sbValue, _dtRow["bankcode"]);
            m_db.InsertAppendA(sbValue, _dtRow["name"]);
            m_db.InsertAppendA(sbValue, _dtRow["acntnumber"]);
            m_db.InsertAppendA(sbValue, _dtRow["accountholder"]);
            m_db.InsertAppendN(sbValue, _dtRow["hidden"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            // The value list matches the column list above position by position, so add or move
            // columns in both places.
            m_db.InsertAppendN(sbValue, "NOW()");
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]);

            sbValue.Append(")");
            sql += sbValue.ToString();


            // Zero affected rows counts as failure, and the generated id below is then not read.
            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;


            // The generated id is read right after the insert on the same Database object and
            // written into the row under KeyField, which is nidx.
            int newCode = m_db.GetLastInsertID();
            _dtRow[KeyField] = newCode;

            return true;
        }

        bool InsertBankBookBeginTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sql = "INSERT INTO "
                + string.Format("{0} (", BEGIN_TABLE_NAME)
                + "yyyymm, bankbook_code, begin_amount"
                + ", data_created, data_creator, data_updater)"
                + " VALUES (";

            // yyyymm comes from the row, and the bankbook code is the nidx just set by
            // InsertBankBookTable.
            m_db.InsertAppendN(sbValue, _dtRow[BEGIN_TABLE_PK1]);
            m_db.InsertAppendN(sbValue, _dtRow[BASE_TABLE_PK]);
            m_db.InsertAppendN(sbValue, _dtRow["begin_amount"]);
            m_db.InsertAppendN(sbValue, "NOW()");
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]);

            sbValue.Append(")");
            sql += sbValue.ToString();


            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        bool InsertAccountCustomerTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sbValue = new StringBuilder();
            int acnt_type = 2;

            sql = "INSERT INTO "
                + "account_cust ("
                + "code, ocode, co_name, comp_sn, hidden, ccode_type, bankbook_code)"
                + " VALUES (";

            // The account_cust code is XB followed by nidx padded to at least four digits: nidx 7
            // gives XB0007 and nidx 12345 gives XB12345.
            m_db.InsertAppendA(sbValue, string.Format("XB{0:D4}", _dtRow[BASE_TABLE_PK]));
            m_db.InsertAppendN(sbValue, _dtRow["ocode"]);
            // co_name is the bank alias plus the account name, comp_sn holds the account number,
            // and ccode_type is always written as 2.
            m_db.InsertAppendA(sbValue, GetAccountCustName(_dtRow));
            m_db.InsertAppendA(sbValue, _dtRow["acntnumber"]);
            m_db.InsertAppendN(sbValue, _dtRow["hidden"]);
            m_db.InsertAppendN(sbValue, acnt_type);
            m_db.InsertAppendN(sbValue, _dtRow[BASE_TABLE_PK]);

            sbValue.Append(")");
            sql += sbValue.ToString();


            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        string GetAccountCustName(DataRow _dtRow)
        {
            // Combines bank alias and account name, so alias A and name Main give "A Main". If the
            // alias lookup comes back empty, Trim removes the leading space.
            return string.Format("{0} {1}", BankTable.GetName(_dtRow["bankcode"].ToString(), m_db), _dtRow["name"]).Trim();
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.EDIT, _dtRow) == false)
                return false;

            // Runs in the same order as insert: bankbook, then opening balance, then account_cust.
            if (UpdateBankBookTable(_dtRow) == false)
                return false;

            if (UpdateBankBookBeginTable(_dtRow) == false)
                return false;

            // Refreshes account_cust so its name and number follow the edited bankbook.
            UpdateAccountCustomerTable(_dtRow);

            return true;
        }

        bool UpdateBankBookTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sql
            = string.Format("UPDATE {0} SET ", BASE_TABLE);

            m_db.UpdateAppendN(sbValue, _dtRow, "ocode");
            m_db.UpdateAppendA(sbValue, _dtRow, "bankcode");
            m_db.UpdateAppendA(sbValue, _dtRow, "name");
            m_db.UpdateAppendA(sbValue, _dtRow, "acntnumber");
            m_db.UpdateAppendA(sbValue, _dtRow, "accountholder");
            m_db.UpdateAppendN(sbValue, _dtRow, "hidden");
            m_db.UpdateAppendA(sbValue, _dtRow, "remarks");
            m_db.UpdateAppendN(sbValue, _dtRow, "data_updater");

            // The key must round-trip as a plain integer: "15" passes, but "015" fails and nothing
            // is updated.
            if (TryGetKey(_dtRow[BASE_TABLE_PK], out long key) == false)
                return false;

            sbValue.AppendFormat(CultureInfo.InvariantCulture, " WHERE {0}={1}", BASE_TABLE_PK, key);
            sql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        bool UpdateBankBookBeginTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sql
            = string.Format("UPDATE {0} SET ", BEGIN_TABLE_NAME);

            // The opening-balance row is matched on its stored month (before this edit changes it)
            // and the bankbook code. The method returns false if no row is affected.
            m_db.UpdateAppendN(sbValue, _dtRow, BEGIN_TABLE_PK1);
            m_db.UpdateAppendN(sbValue, _dtRow, "begin_amount");
            m_db.UpdateAppendN(sbValue, _dtRow, "data_updater");

            // Rows added to the DataTable and not yet accepted have no Original version, so their
            // current month is used instead.
            object storedMonth = _dtRow.HasVersion(DataRowVersion.Original) ? _dtRow[BEGIN_TABLE_PK1, DataRowVersion.Original] : _dtRow[BEGIN_TABLE_PK1];
            if (TryGetKey(storedMonth, out long yyyymm) == false || TryGetKey(_dtRow[BASE_TABLE_PK], out long key) == false)
                return false;

            sbValue.AppendFormat(CultureInfo.InvariantCulture, " WHERE {0}={1} and {2} = {3}", BEGIN_TABLE_PK1, yyyymm, BEGIN_TABLE_PK2, key);
            sql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        bool UpdateAccountCustomerTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sql = "UPDATE account_cust SET ";

            m_db.UpdateAppendN(sbValue, _dtRow, "ocode");
            // co_name is rebuilt from the current bank and account name, so renaming either one
            // carries over.
            m_db.UpdateAppendA(sbValue, "co_name", GetAccountCustName(_dtRow));
            m_db.UpdateAppendA(sbValue, "comp_sn", _dtRow["acntnumber"]);
            m_db.UpdateAppendN(sbValue, _dtRow, "hidden");

            if (TryGetKey(_dtRow[BASE_TABLE_PK], out long key) == false)
                return false;

            // The account_cust row is found by bankbook_code, not by its XB code.
            sbValue.AppendFormat(CultureInfo.InvariantCulture, " WHERE bankbook_code = {0}", key);
            sql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
                return false;

            return true;
        }

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidDelete(_code) == false)
                return false;

            // Codes that are not plain integers get the delete-failed message before anything is
            // removed.
            if (TryGetKey(_code, out long key) == false)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            // The opening-balance and account_cust rows go first, matched on bankbook_code. Their
            // counts are not checked, so missing dependent rows do not stop the delete.
            m_db.ExecuteDeleteN(BEGIN_TABLE_NAME, BEGIN_TABLE_PK2, _code);
            m_db.ExecuteDeleteN("account_cust", BEGIN_TABLE_PK2, _code);

            // Only the bankbook delete itself must affect a row.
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

            // Checks stop at the first failure: lengths first; then bank, account number, name,
            // opening month and opening balance as required fields; then a unique account number.
            if (IsValidCaseMaxLength("계좌번호", "acntnumber", _dtRow, 20) == false)
                return false;
            if (IsValidCaseMaxLength("계좌명", "name", _dtRow, 50) == false)
                return false;
            if (IsValidCaseMaxLength("예금주", "accountholder", _dtRow, 100) == false)
                return false;
            if (IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) == false)
                return false;

            if (IsValidCaseRequired("은행명", "bankcode", _dtRow) == false)
                return false;
            if (IsValidCaseRequired("계좌번호", "acntnumber", _dtRow) == false)
                return false;
            if (IsValidCaseRequired("계좌명", "name", _dtRow) == false)
                return false;
            if (IsValidCaseRequired("기초년월", BEGIN_TABLE_PK1, _dtRow) == false)
                return false;
            if (IsValidCaseRequired("기초잔액", "begin_amount", _dtRow) == false)
                return false;

            if (IsValidCaseUniq("계좌번호", "acntnumber", _dtRow, true, true, _saveMode) == false)
                return false;

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (base.IsValidDelete(_code) == false)
                return false;

            if (_code == null)
            {
                System.Windows.MessageBox.Show(Resources.MSG_DEL_SELECT);
                return false;
            }

            // Each entry names a table, the column holding a bankbook code, and a Korean label.
            // customers is checked for both its sale and buy bankbook columns.
            string[,] NeedCheckTables = { { "customers", "bankbook_code_sale", "거래처관리" }
                                        , { "customers", "bankbook_code_buy", "거래처관리" }
                                        , { "payment", BEGIN_TABLE_PK2, "출금관리" }
                                        , { "receive", BEGIN_TABLE_PK2, "입금관리" }
        };


            if (IsOkForeignKeyChecks(_code, NeedCheckTables) == false)
                return false;


            AccountCustTable tbAccountCust = new AccountCustTable(m_db);
            // The account_cust link is checked separately through AccountCustTable with the
            // Bankbook origin type.
            if (tbAccountCust.IsValidDeleteByOriginCode(_code, AccountCustType.Bankbook) == false)
                return false;

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            DataRow newRow = base.GetNewRow(_dtTable);
            // New rows start in the logged-in user's office with opening month 0.
            newRow["ocode"] = GVar.LoginUser.OfficeCode;
            newRow[BEGIN_TABLE_PK1] = 0;

            return newRow;
        }

        /// <summary>
        /// 코드번호로 계좌명을 찾습니다.
        /// </summary>
        /// <param name="_code">코드번호</param>
        /// <param name="_db">db object</param>
        /// <returns></returns>
        public static string GetName(string _code, Database _db, string sName = "name")
        {
            // sName selects the column to return. The code is escaped and compared to nidx as a
            // quoted literal.
            string sql = string.Format("SELECT " + sName + " FROM {0} WHERE nidx = '{1}'", BASE_TABLE, EscapeSqlValue(_code));
            return _db.ExecuteScalar(sql, false);
        }

        // 은행명 + 계좌번호 + 예금주
        public static string GetFullData(string _code, Database _db)
        {
            string str = string.Empty;

            str += string.Format("SELECT '은행:' & b.name & ', 계좌:' & a.acntnumber & ', 예금주:' & a.accountholder as book_data FROM {0} as a ", BASE_TABLE);
            str += " INNER JOIN bank as b ON b.code = a.bankcode ";
            str += string.Format("WHERE nidx = '{0}'", EscapeSqlValue(_code));
            return _db.ExecuteScalar(str, false);
        }

        public static FillComboBoxData GetFillComboBoxData()
        {
            var data = new FillComboBoxData();
            data.TableName = BankbookTable.BASE_TABLE;
            data.ValueField = BankbookTable.BASE_TABLE_PK;
            data.DisplayField = "name";
            // Lists every bankbook by name in nidx order, with no office filter.
            data.SqlOrderBy = BankbookTable.BASE_TABLE_PK;

            return data;
        }

        /// <summary>
        /// 자금등록지출(결제방법)에 들어갈 데이터
        /// </summary>
        /// <param name="_isUseMoney">현금포함(true/false)</param>
        /// <returns></returns>
        public static FillComboBoxData GetFillComboBoxData_Detail(bool _isUseMoney = true)
        {
            var data = new FillComboBoxData();

            string str = string.Empty;

            // With _isUseMoney, a cash entry with value 0, labelled 현금 (cash), is placed ahead of
            // the real accounts.
            if (_isUseMoney)
                str = " select 0 as nidx, '현금' as name from dual union all ";

            // Includes only accounts of the logged-in user's office, each shown as bank name,
            // account name and account number separated by spaces. The final ORDER BY sorts the
            // combined list by nidx.
            str += @" select nidx, concat(b.name,' ',a.name, ' ', a.acntnumber) as name from bankbook as a 
                     inner join bank as b on a.bankcode = b.code 
                     where  
                     a.ocode = " + GVar.LoginUser.OfficeCode + " order by nidx ";

            // FullSql carries the whole query, so no table name or order field is set.
            data.FullSql = str;
            data.ValueField = BankbookTable.BASE_TABLE_PK;
            data.DisplayField = "name";

            return data;
        }

        static string EscapeSqlValue(string _value)
        {
            // Doubles backslashes and single quotes; null becomes an empty string.
            return (_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        static bool TryGetKey(object _value, out long _key)
        {
            string text = Convert.ToString(_value, CultureInfo.InvariantCulture);
            // Accepts only text that round-trips as a plain integer, so DBNull, "015" and "+15"
            // all fail.
            return long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _key)
                && _key.ToString(CultureInfo.InvariantCulture) == text;
        }

        /// <summary>
        /// Adapter for the generic find box. It opens the bankbook find window with empty starting
        /// parameters, reads the chosen row's nidx and name, and turns a typed code back into its
        /// name.
        /// </summary>
        public class DataFind : BaseClasses.IFindBox
        {
            public System.Windows.Window GetFindWindow(object _parms)
            {
                return new BankbookFindWindow(_parms);
            }

            public BaseClasses.FindWindowParamsBase GetFindParams()
            {
                return new BankbookFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[BASE_TABLE_PK].ToString();
                _name = _dtRow["name"].ToString();
            }

            public string GetNameByCode(string _code, Database _db)
            {
                return BankbookTable.GetName(_code, _db, "name");
            }
        }
    }
}
