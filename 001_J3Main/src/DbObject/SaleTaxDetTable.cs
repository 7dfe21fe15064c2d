/*
 * Saves tax invoice detail lines for buy or sale mode and keeps an accounting voucher in step with
 * them. After each successful insert, update or delete of a line, InsertAccountbook reloads every
 * line of the same invoice master. It then creates a voucher, rebuilds the entries of the voucher
 * already linked through the master's accountbook_code, or deletes that voucher when no lines are
 * left. The voucher entries differ by mode but are built so that debits and credits each total the
 * invoice's supply amount plus VAT. Before inserting, InsertRow also calls InsertMidRow when the
 * base reports the row as inserted between existing lines.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;

using MjLib;
using MjLib.DB;
using J3Main.Properties;

namespace J3Main.DbObject
{
    /// <summary>
    /// 판매 계산서 : 상세
    /// </summary>
    class SaleTaxDetTable : TableBase
    {
        /// <summary>
        /// Two-part key handed to the base: master midx, then line seq, read back as KeyField and
        /// KeyField2.
        /// </summary>
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";

        private readonly string TABLE_NAME;
        private readonly string MST_TABLE_NAME;
        private BizMode m_bizMode;

        /// <summary>
        /// Index 0 is the buy table and index 1 the sale table, chosen by the integer value of
        /// BizMode.
        /// </summary>
        private static string[] TABLE_NAMES = new string[] { "buy_tax_d", "sale_tax_d" };

        #region 생성자

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db"></param>
        public SaleTaxDetTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], MAST_CODE, true, DET_SEQ, true)
        {
            m_bizMode = _bizMode;

            TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
            // InsertAccountbook needs the master table name to read and store accountbook_code and
            // to total the invoice.
            MST_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_tax_m" : "sale_tax_m";
        }

        #endregion

        #region public method

        /// <summary>
        /// 입력
        /// </summary>
        /// <param name="_isCheckedValidity">유효성 체크 여부</param>
        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                {
                    return false;
                }
            }

            // Asked before the new seq is computed; when true, InsertMidRow runs with the new seq
            // before this line's INSERT.
            bool b_midIns = IsMidInsertedRow(_dtRow);

            // 새상세번호
            int newDtlSeq = GetNewDtlSeq(_dtRow, "", "");
            // GetNewDtlSeq supplies the seq for the new line; a value of 0 or less abandons the
            // insert.
            if (newDtlSeq <= 0)
            {
                return false;
            }

            if (b_midIns == true)
            {
                InsertMidRow(newDtlSeq, _dtRow); //중간 Row 삽입
            }

            string sQry;
            StringBuilder sb = new StringBuilder();

            // The column order must match the appends below; the seq inserted is newDtlSeq, not
            // the row's own value.
            sQry = string.Format(@"INSERT INTO {0} ( midx, seq, dealdate, pname, pnorm, unit,"
                + @" qty, price, sup_amt, vat, remarks, data_created, data_creator,data_updater)"
                + @" VALUES (", TABLE_NAME);

            m_db.InsertAppendN(sb, _dtRow[MAST_CODE]);
            m_db.InsertAppendN(sb, newDtlSeq);
            m_db.InsertAppendD(sb, _dtRow["dealdate"]);
            m_db.InsertAppendA(sb, _dtRow["pname"]);
            m_db.InsertAppendA(sb, _dtRow["pnorm"]);
            m_db.InsertAppendA(sb, _dtRow["unit"]);
            m_db.InsertAppendN(sb, _dtRow["qty"]);
            m_db.InsertAppendN(sb, _dtRow["price"]);
            m_db.InsertAppendN(sb, _dtRow["sup_amt"]);
            m_db.InsertAppendN(sb, _dtRow["vat"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);

            sb.Append(")");

            sQry += sb.ToString();
            if (m_db.ExecuteNonQuery(sQry) <= 0)
            {
                return false;
            }

            // The new seq is written into the row only after the INSERT succeeds.
            _dtRow[KeyField2] = newDtlSeq;

            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;

            // The voucher is rebuilt only after the line is saved and accepted, so the rebuild
            // sees the new line; midx must hold an integer or int.Parse throws.
            _dtRow.AcceptChanges();

            //회계전표 생성
            InsertAccountbook(int.Parse(_dtRow[MAST_CODE].ToString()));

            return true;
        }

        /// <summary>
        /// 수정
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_parm"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                {
                    return false;
                }
            }

            string sQry;
            StringBuilder sb = new StringBuilder();

            // Every editable column is rewritten from the row, keyed by midx and seq; because the
            // amounts can change, the voucher is rebuilt afterwards from all lines.
            sQry = string.Format(@"UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendD(sb, _dtRow, "dealdate");
            m_db.UpdateAppendA(sb, _dtRow, "pname");
            m_db.UpdateAppendA(sb, _dtRow, "pnorm");
            m_db.UpdateAppendA(sb, _dtRow, "unit");
            m_db.UpdateAppendN(sb, _dtRow, "qty");
            m_db.UpdateAppendN(sb, _dtRow, "price");
            m_db.UpdateAppendN(sb, _dtRow, "sup_amt");
            m_db.UpdateAppendN(sb, _dtRow, "vat");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            sb.AppendFormat(@" WHERE {0}={1} AND {2}={3}", KeyField, _dtRow[KeyField], KeyField2, _dtRow[KeyField2]);

            sQry += sb.ToString();

            if (m_db.ExecuteNonQuery(sQry) <= 0)
            {
                return false;
            }

            _dtRow["data_updated"] = DateTime.Now;

            // After a successful update, the voucher for this master is rebuilt from all current
            // lines.
            _dtRow.AcceptChanges();

            //회계전표 생성
            InsertAccountbook(int.Parse(_dtRow[KeyField].ToString()));
            return true;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <param name="_mastCode"></param>
        /// <param name="_detSeq"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete(_mastCode, _detSeq))
                {
                    return false;
                }
            }

            // The line is deleted first; only a successful delete leads to the voucher rebuild,
            // which deletes the voucher when this was the last line.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq) <= 0)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            //회계전표 생성
            InsertAccountbook(int.Parse(_mastCode));

            return true;
        }

        #region 입력,수정,삭제 : 유효성 체크

        /// <summary>
        /// 입력/수정 : 유효성 체크
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // After the base checks, the product name is required and capped at 100 characters, as
            // are the spec and remarks; the unit is capped at 10.
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            //000706 : 상품규격 오류 처리(국세청 60자) --> 100자로 반영
            if (!IsValidCaseRequired("품명", "pname", _dtRow))
            {
                return false;
            }
            if (!IsValidCaseMaxLength("품명", "pname", _dtRow, 100))
            {
                return false;
            }
            if (!IsValidCaseMaxLength("상품규격(국세청 60자 제한)", "pnorm", _dtRow, 100))
            {

                return false;
            }
            if (!IsValidCaseMaxLength("단위", "unit", _dtRow, 10))
            {
                return false;
            }
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제 : 유효성 체크
        /// </summary>
        /// <param name="_mastCode"></param>
        /// <param name="_detCode"></param>
        /// <returns></returns>
        public override bool IsValidDelete(string _mastCode, string _detCode)
        {
            // No delete rule, so every line delete passes.
            return true;
        }

        #endregion

        #region 기초값

        /// <summary>
        /// 새로운 행 채우기
        /// </summary>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #endregion

        /// <summary>
        /// Brings the voucher of invoice master _iNidx in line with that master's current lines; it
        /// runs on GVar.Db rather than m_db and returns void, so the result of the calling insert,
        /// update or delete does not depend on it.
        /// </summary>
        private void InsertAccountbook(int _iNidx)
        {
            string sQry = string.Empty;
            string sAidx;
            int iAidx;

            AccountBookCreate AccountBook = new AccountBookCreate(GVar.Db);

            // An empty code means no voucher is linked to this master yet; otherwise it holds the
            // voucher number.
            sQry = string.Format(@" select accountbook_code from "+ MST_TABLE_NAME +" where midx =  " + _iNidx);
            sAidx =GVar.Db.ExecuteScalar(sQry, false);

            // Returns one row per line of the master, ordered by seq. Each row carries its line's
            // supply amount and name, the invoice totals sumamt and sumvat (repeated on every
            // row), and the customer's code from account_cust.
            sQry = " select m.midx, d.seq, m.ccode, c.code, d.pname, d.sup_amt, t.sumamt, t.sumvat from (";
            sQry = sQry + "(" + MST_TABLE_NAME + " as m";
            sQry = sQry + " inner join " + TABLE_NAME + " as d on m.midx = d.midx)";
            sQry = sQry + " inner join ";
            sQry = sQry + " (select m.midx, sum(sup_amt) as sumamt, sum(vat) as sumvat from " + MST_TABLE_NAME + " as m";
            sQry = sQry + " inner join " + TABLE_NAME + " as d on m.midx = d.midx";
            sQry = sQry + " where m.midx = " + _iNidx;
            sQry = sQry + " group by m.midx) as t on m.midx = t.midx)";
            // Because account_cust is an inner join, a master whose ccode has no account_cust row
            // yields no rows and is handled like a master with no lines.
            sQry = sQry + " inner join account_cust as c on c.ccode = m.ccode ";
            sQry = sQry + " where";
            sQry = sQry + " m.midx = " + _iNidx;
            sQry = sQry + " order by d.seq";

            DataTable dt = GVar.Db.GetDataTable(sQry, true, false);
            // With no lines, there is nothing to do if no voucher is linked; otherwise the voucher
            // is deleted and, only if that succeeds, the master's accountbook_code is cleared.
            if (dt.Rows.Count == 0)
            {
                if (sAidx == string.Empty || sAidx == "")
                    return;
                else
                    if (AccountBook.DeleteMaster(int.Parse(sAidx)))
                    {
                        sQry = "update " + MST_TABLE_NAME + " set";
                        sQry = sQry + " accountbook_code = null";
                        sQry = sQry + " where";
                        sQry = sQry + " midx = " + _iNidx;
                        GVar.Db.ExecuteNonQuery(sQry);
                    }
                return;
            }

            if (sAidx == string.Empty || sAidx == "")
            {
                // A new voucher is dated today for the login user's office; its number is stored
                // on the master only after all entries are added.
                iAidx = AccountBook.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);
                
                // Example with two lines of supply 100 and 200 and VAT 10 and 20 (sumamt 300,
                // sumvat 30): SALE adds Debit 10800 330, Credit 40100 100, Credit 40100 200,
                // Credit 25500 30. BUY adds Debit 14600 100, Debit 14600 200, Debit 13500 30,
                // Credit 25100 330.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (m_bizMode == BizMode.SALE)
                    {
                        // The first-row and last-row checks both fire on the same pass when there
                        // is only one line, so a single-line invoice still gets all three entries.
                        if (i == 0)
                            AccountBook.AddDetail(AccountBookType.Debit, "10800", (double)dr["sumamt"] + (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                        AccountBook.AddDetail(AccountBookType.Credit, "40100", (double)dr["sup_amt"], 0, dr["pname"].ToString(), dr["code"].ToString());
                        if (i == dt.Rows.Count - 1)
                            AccountBook.AddDetail(AccountBookType.Credit, "25500", (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                    }
                    else if (m_bizMode == BizMode.BUY)
                    {
                        // In BUY mode each line becomes one debit, and the VAT debit and the total
                        // credit are added once, on the last line.
                        AccountBook.AddDetail(AccountBookType.Debit, "14600", (double)dr["sup_amt"], 0, dr["pname"].ToString(), dr["code"].ToString());
                        if (i == dt.Rows.Count - 1)
                        {
                            AccountBook.AddDetail(AccountBookType.Debit, "13500", (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                            AccountBook.AddDetail(AccountBookType.Credit, "25100", (double)dr["sumamt"] + (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                        }
                    }
                }

                sQry = "update "+ MST_TABLE_NAME + " set";
                sQry = sQry + " accountbook_code = " + iAidx;
                sQry = sQry + " where";
                sQry = sQry + " midx = " + _iNidx;
                GVar.Db.ExecuteNonQuery(sQry);
            }
            else
            {                
                iAidx = int.Parse(sAidx);
                // If the linked voucher cannot be loaded, a message shows its number and the
                // method stops without changing the voucher or the master's code.
                if (!AccountBook.LoadMaster(iAidx))
                {
                    MsgBox.ShowInformation("회계전표를 찾을 수 없습니다.\n" + "전표번호:" + iAidx, "");
                    return;
                }
                // The existing entries are cleared, and the loop re-adds the full set from the
                // current lines, so the voucher always reflects every line, not just the one that
                // changed.
                AccountBook.DeleteAllDetails();
                // Same entry rules as the creation branch; a change to one loop must be made to
                // the other as well.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (m_bizMode == BizMode.SALE)
                    {
                        if (i == 0)
                            AccountBook.AddDetail(AccountBookType.Debit, "10800", (double)dr["sumamt"] + (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                        AccountBook.AddDetail(AccountBookType.Credit, "40100", (double)dr["sup_amt"], 0, dr["pname"].ToString(), dr["code"].ToString());
                        if (i == dt.Rows.Count - 1)
                            AccountBook.AddDetail(AccountBookType.Credit, "25500", (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                    }
                    else if (m_bizMode == BizMode.BUY)
                    {
                        AccountBook.AddDetail(AccountBookType.Debit, "14600", (double)dr["sup_amt"], 0, dr["pname"].ToString(), dr["code"].ToString());
                        if (i == dt.Rows.Count - 1)
                        {
                            AccountBook.AddDetail(AccountBookType.Debit, "13500", (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                            AccountBook.AddDetail(AccountBookType.Credit, "25100", (double)dr["sumamt"] + (double)dr["sumvat"], 0, string.Empty, dr["code"].ToString());
                        }
                    }
                }
            }
        }
        #endregion
    }
}
