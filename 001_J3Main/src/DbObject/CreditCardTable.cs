/*
 * Maintains credit_card rows and keeps a linked account_cust row, found by card_code, in step with
 * each card. Insert writes the card, reads back nidx, then creates the account customer coded "XC"
 * plus nidx padded to at least four digits, so nidx 7 gives XC0007 and 12345 gives XC12345. Update
 * rewrites the card and mirrors name, number, type, office and hidden onto that row. Delete
 * removes the account row first, then the card, and is refused while receipts, payments or the
 * account customer check still reference the card. DataFind plugs the table into the find box.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using MjLib.DB;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    /// <summary>
    /// 신용카드 (credit_card) : nidx 자동증가, biztype 0 지불(매입) / 1 입금(매출)
    /// </summary>
    class CreditCardTable : TableBase
    {
        private const string TABLE_NAME = "credit_card";
        private const string CODE_FIELD = "nidx";

        public CreditCardTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Passing true skips validation when the caller has already validated the row.
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            StringBuilder sb = new StringBuilder();
            // Values are appended below in exactly this column order.
            string sql = string.Format("INSERT INTO {0} (ocode, biztype, name, cardnumber, fee, setday, hidden, remarks, data_created, data_creator, data_updater) VALUES (", TABLE_NAME);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["biztype"]);
            m_db.InsertAppendA(sb, _dtRow["name"]);
            m_db.InsertAppendA(sb, _dtRow["cardnumber"]);
            m_db.InsertAppendN(sb, _dtRow["fee"]);
            m_db.InsertAppendN(sb, _dtRow["setday"]);
            m_db.InsertAppendN(sb, _dtRow["hidden"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            // data_created is set by the database clock via NOW().
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");

            // Zero affected rows fails before any account customer is created.
            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            // 자동생성된 nidx를 행에 반영한다. (호출측이 nidx로 카드를 다시 찾음)
            _dtRow[KeyField] = m_db.GetLastInsertID();

            // 카드의 회계 거래처 (XC + nidx 4자리, 입/출금의 회계전표가 card_code 로 찾는다)
            if (!AccountCustTable.InsertForOrigin(m_db, string.Format("XC{0:D4}", Convert.ToInt32(_dtRow[KeyField])), 3, "card_code", _dtRow[KeyField],
                    _dtRow["ocode"], _dtRow["name"], _dtRow["cardnumber"], _dtRow["biztype"], _dtRow["hidden"]))
                return false;
            // The database timestamps are not read back, so the in-memory row gets the local clock
            // for both.
            _dtRow["data_created"] = _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            // Every editable column is rewritten, and the WHERE uses the integer value of nidx.
            StringBuilder sb = new StringBuilder();
            string sql = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(sb, _dtRow, "ocode");
            m_db.UpdateAppendN(sb, _dtRow, "biztype");
            m_db.UpdateAppendA(sb, _dtRow, "name");
            m_db.UpdateAppendA(sb, _dtRow, "cardnumber");
            m_db.UpdateAppendN(sb, _dtRow, "fee");
            m_db.UpdateAppendN(sb, _dtRow, "setday");
            m_db.UpdateAppendN(sb, _dtRow, "hidden");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            sb.AppendFormat(" WHERE {0}={1}", KeyField, Convert.ToInt32(_dtRow[KeyField]));

            // If no card row is affected, the account customer is left untouched.
            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            // 카드의 회계 거래처도 고친 이름, 카드번호, 구분, 숨김을 따른다. 결과는 보지 않는다 (회계 거래처가 없는 카드도 저장된다).
            AccountCustTable.UpdateForOrigin(m_db, "card_code", _dtRow[KeyField], _dtRow["ocode"], _dtRow["name"], _dtRow["cardnumber"],
                _dtRow["biztype"], _dtRow["hidden"]);

            // Only data_updated is refreshed locally, and data_created stays as loaded.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // Name is required and at most 50 characters, card number at most 30, and remarks at
            // most 100.
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidCaseRequired("카드명", "name", _dtRow)) return false;
            if (!IsValidCaseMaxLength("카드명", "name", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("카드번호", "cardnumber", _dtRow, 30)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;

            return true;
        }

        /// <summary>
        /// 삭제 : 카드의 회계 거래처도 지운다.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // Validation runs once here, so base.DeleteRow is called with true to skip a second
            // check.
            if (!_isCheckedValidity && !IsValidDelete(_code))
                return false;

            // The result of removing the linked account customer is not checked before the card
            // itself is deleted.
            m_db.ExecuteDeleteN("account_cust", "card_code", _code);

            return base.DeleteRow(_code, true);
        }

        /// <summary>
        /// 입금/출금 전표와 회계전표에서 사용중인 카드는 삭제할 수 없다.
        /// </summary>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) return false;

            string[,] checks = { { "receive", "card_code", "입금전표" }, { "payment", "card_code", "출금전표" } };

            // The account customer check runs only when no receipt or payment uses the card.
            return IsOkForeignKeyChecks(_code, checks)
                && new AccountCustTable(m_db).IsValidDeleteByOriginCode(_code, AccountCustType.CreditCard);
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            DataRow newRow = base.GetNewRow(_dtTable);
            // 신규 카드는 로그인 사업장 소속 (POS 카드결제는 ocode로 카드를 찾음)
            newRow["ocode"] = GVar.LoginUser.OfficeCode;

            return newRow;
        }

        /// <summary>
        /// A code that is not an integer returns an empty string without querying, and the lookup
        /// uses a bound parameter.
        /// </summary>
        public static string GetName(string _code, Database _db)
        {
            int nidx;
            if (!int.TryParse(_code, out nidx)) return string.Empty;

            return _db.ExecuteScalar("SELECT name FROM " + TABLE_NAME + " WHERE " + CODE_FIELD + " = @code", new[] { _db.CreateDbParameter("@code", nidx) }, false);
        }

        #region FindBox
        /// <summary>
        /// Connects the find box to CreditCardFindWindow, returning nidx as the code and name as
        /// the text.
        /// </summary>
        internal class DataFind : IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new CreditCardFindWindow(_parms);
            }

            public FindWindowParamsBase GetFindParams()
            {
                // The window parameters start with an empty string.
                return new CreditCardFindWindow.Params("");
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
