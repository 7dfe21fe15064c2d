/*
 * Stores buy or sale tax invoice masters and, through the detail table, their lines. The BizMode
 * given to the constructor picks the table pair and also decides which columns InsertRow writes.
 * InsertRow and UpdateRow build SQL text from a DataRow, run it, then copy keys and audit times
 * back into the row and accept its changes. DeleteTax removes an invoice's lines and master and
 * releases the taxno on the source lines in one transaction, then tries to remove the linked
 * accounting voucher. DeleteEmptyMaster clears a master left with no lines.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using MjLib.DB;
using J3Main.Properties;
using J3Main.Modules;
using System.Windows.Controls;

namespace J3Main.DbObject
{
    class SaleTaxMstTable : TableBase
    {
        /// <summary>
        /// midx is the key of both the master and the detail table, so DeleteTax can delete detail
        /// rows by the same KeyField.
        /// </summary>
        private const string CODE_FIELD = "midx";

        private readonly string TABLE_NAME;
        /// <summary>
        /// The order of both arrays must follow BizMode's integer values, because the base call and
        /// the constructor index them with (int)_bizMode; an out-of-range mode throws before the
        /// body runs.
        /// </summary>
        private static readonly string[] TABLE_NAMES = { "buy_tax_m",  "sale_tax_m" };
        private readonly string TABLE_DET_NAME;
        private readonly string[] TABLE_DET_NAMES = { "buy_tax_d", "sale_tax_d" };

        private BizMode m_bizMode;

        public SaleTaxMstTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], CODE_FIELD, true)
        {
            // Every later method branches on this mode, so it is fixed for the object's lifetime.
            m_bizMode = _bizMode;
            TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
            TABLE_DET_NAME = TABLE_DET_NAMES[(int)m_bizMode];
        }

        /// <summary>
        /// Column list and value list must match one to one: SALE writes 19 columns, adding taxsn,
        /// bookno1, bookno2, issue_dttime and etax_srvc_no to BUY's 14, and each SALE-only value
        /// below sits at the same position as its column.
        /// </summary>
        public override bool InsertRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // validation
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // INSERT
            string sSql = string.Empty;
            StringBuilder sbValue = new StringBuilder();
            //INSERT INTO buy_tax_m ( ocode, immd_yn, tax_type, ccode, writedate, blank, remarks, recved_yn, 
            //card_yn, etax_appv_no, cng_reason, data_created, data_creator) 
            //VALUES (value1,value2,value3,...);
            sSql = string.Empty;
            if (m_bizMode == BizMode.SALE)
                sSql = string.Format("INSERT INTO {0} ( ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate, issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason, data_created, data_creator,data_updater) VALUES (", TABLE_NAME);
            else if (m_bizMode == BizMode.BUY)
                sSql = string.Format("INSERT INTO {0} ( ocode, immd_yn, tax_type, ccode, writedate, blank, remarks, recved_yn, card_yn, etax_appv_no, cng_reason, data_created, data_creator,data_updater) VALUES (", TABLE_NAME);

            // Values are appended to sbValue in exactly the column order of the chosen INSERT
            // text; moving one line shifts every later value into the wrong column.
            m_db.InsertAppendN(sbValue, _dtRow["ocode"]);
            if (m_bizMode == BizMode.SALE)
            {
                m_db.InsertAppendN(sbValue, _dtRow["taxsn"]);
                m_db.InsertAppendN(sbValue, _dtRow["bookno1"]);
                m_db.InsertAppendN(sbValue, _dtRow["bookno2"]);
            }
            m_db.InsertAppendN(sbValue, _dtRow["immd_yn"]);
            m_db.InsertAppendN(sbValue, _dtRow["tax_type"]);
            m_db.InsertAppendN(sbValue, _dtRow["ccode"]);
            m_db.InsertAppendD(sbValue, _dtRow["writedate"]);
            if (m_bizMode == BizMode.SALE)
            {
                m_db.InsertAppendD(sbValue, _dtRow["issue_dttime"]);
            }
            m_db.InsertAppendN(sbValue, _dtRow["blank"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValue, _dtRow["recved_yn"]);
            m_db.InsertAppendN(sbValue, _dtRow["card_yn"]);
            m_db.InsertAppendA(sbValue, _dtRow["etax_appv_no"]);
            if (m_bizMode == BizMode.SALE)
                m_db.InsertAppendA(sbValue, _dtRow["etax_srvc_no"]);
            m_db.InsertAppendA(sbValue, _dtRow["cng_reason"]);
            // audit fields
            m_db.InsertAppendN(sbValue, "NOW()"); // data_created
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]); // data_creator
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]); // data_updater
            // closing
            sbValue.Append(")");

            sSql += sbValue.ToString();

            // Zero affected rows counts as failure and leaves the DataRow untouched, without the
            // new key.
            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            // The generated midx is read on the same m_db right after the insert so it belongs to
            // this row.
            int nNewCode = m_db.GetLastInsertID();
            _dtRow[KeyField] = nNewCode; // 자동생성된 코드를 반영하기 위해 (한마디로 레코드의 KeyField 필드 값,(코드 값)을 바꾸겠다는 것)
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // Marks the row unchanged so a later DataTable save does not treat it as a new insert
            // again.
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Writes only the named column plus data_updater, matched on the row's midx; for example
        /// "bookno1" goes through UpdateAppendN, "writedate" through UpdateAppendD, and an unlisted
        /// name such as "remarks" through UpdateAppendA.
        /// </summary>
        public bool UpdateRow(System.Data.DataRow _dtRow, string _fieldName)
        {
            if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;

            //UPDATE aaa_tbl SET   c1 = 'value1', c2 = 'value2' WHERE condition
            string sSql;
            StringBuilder sbValue = new StringBuilder();
            sSql = string.Format("UPDATE {0} SET ", TABLE_NAME);
            switch (_fieldName)
            {
                case "writedate":
                case "issue_dttime":
                    m_db.UpdateAppendD(sbValue, _dtRow, _fieldName);
                    break;
                case "taxsn":
                case "bookno1":
                case "bookno2":
                case "tax_type":
                case "recved_yn":
                case "card_yn":
                    m_db.UpdateAppendN(sbValue, _dtRow, _fieldName);
                    break;
                case "data_updated":
                    // For "data_updated" the column is set to NOW() rather than the row's value,
                    // and the DataRow's own data_updated is then left as it was.
                    m_db.UpdateAppendN(sbValue, "data_updated", "NOW()");
                    break;
                default:
                    m_db.UpdateAppendA(sbValue, _dtRow, _fieldName);
                    break;
            }
            m_db.UpdateAppendN(sbValue, _dtRow, "data_updater");
            // The key value is written into the WHERE text directly from the row.
            sbValue.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            sSql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            if (_fieldName != "data_updated")
            {
                _dtRow["data_updated"] = DateTime.Now;
            }
            _dtRow.AcceptChanges();

            return true;

        }

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code)) return false;

            // Uses the base TableName, which the constructor set to the same master table as
            // TABLE_NAME.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }
            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            // Checks run in order and stop at the first failure; remarks may hold at most 100
            // characters.
            if (!IsValidCaseRequired("작성일자", "writedate", _dtRow)) return false;
            if (!IsValidCaseRequired("거래처", "ccode", _dtRow)) return false;
            if (!IsValidCaseRequired("사업장", "ocode", _dtRow)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;
            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) return false;

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 계산서 삭제(발행취소) : 내역과 계산서를 지우고, 계산서 번호(taxno)가 적힌 줄을 푼다 (매입 buy_d, 매출 sale_d, 수금에서
        /// 발행한 계산서(immd_yn 2)는 receive). 계산서의 회계전표도 지우며, 그것을 지우지 못하면 _isVoucherLeft.
        /// </summary>
        public bool DeleteTax(int _midx, out bool _isVoucherLeft)
        {
            _isVoucherLeft = false;
            // The master row is read before anything is deleted, because its immd_yn and
            // accountbook_code are still needed afterwards.
            DataRow tax = GetDataRow(_midx.ToString());
            if (tax == null) return false;

            // Inside the transaction the detail and master deletes must each hit at least one row,
            // while the taxno release may hit none, so an invoice without detail rows makes the
            // whole call return false with nothing changed.
            string lines = (m_bizMode == BizMode.BUY) ? "buy_d" : (tax["immd_yn"].ToString() == "2") ? "receive" : "sale_d";
            // The lines, the invoice and the freed taxno stand or fall together.
            if (!m_db.RunInTransaction(() => m_db.ExecuteDeleteN(TABLE_DET_NAME, KeyField, _midx) > 0
                && m_db.ExecuteDeleteN(TABLE_NAME, KeyField, _midx) > 0
                && m_db.ExecuteNonQuery("UPDATE " + lines + " SET taxno = NULL WHERE taxno = @taxno", new[] { m_db.CreateDbParameter("@taxno", _midx) }) >= 0)) return false;

            string voucher = tax["accountbook_code"].ToString();
            // An empty accountbook_code means no voucher; otherwise, for example "57" leads to
            // DeleteMaster(57), and a false result from it sets _isVoucherLeft while the invoice
            // stays deleted.
            _isVoucherLeft = (voucher != "") && !new AccountBookCreate(m_db).DeleteMaster(int.Parse(voucher));
            return true;
        }

        // 재발행 하면서 세금계산서 상세가 없어지면 빈 마스터 삭제
        public void DeleteEmptyMaster(int _midx)
        {
            // One statement removes the master only when no detail row shares its midx; the
            // affected-row count is not checked, so a master that still has lines is silently
            // kept.
            string sSql = string.Format("DELETE a FROM {0} AS a WHERE a.midx = {1} AND NOT EXISTS (SELECT 1 FROM {2} AS b WHERE a.midx = b.midx)",
                TABLE_NAME, _midx, TABLE_DET_NAME);
            m_db.ExecuteNonQuery(sSql);
        }
    }
}
