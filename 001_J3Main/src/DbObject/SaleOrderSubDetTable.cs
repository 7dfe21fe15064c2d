/*
 * Saves the third level of a buy or sales order: sub-detail rows keyed by master midx, detail seq
 * and subseq, each recording a dated deal of one type and quantity against an order line.
 * InsertRow asks the base for the next subseq, inserts the row and writes that number back.
 * UpdateRow changes only the date, quantity and remarks. DeleteRow reverses the row's quantity on
 * the parent order line before deleting the row, which keeps that line's running totals matched to
 * its remaining sub-detail rows.
 */
using System;
using System.Text;
using System.Data;
using System.Windows;

using MjLib;
using MjLib.DB;
using J3Main.Properties;

namespace J3Main.DbObject
{
    /// <summary>
    /// 판매/구매 주문 : 하위상세
    /// </summary>
    class SaleOrderSubDetTable : TableBase
    {
        /// <summary>
        /// Three-part key handed to the base in this order (master midx, detail seq, subseq), read
        /// back later as KeyField, KeyField2 and KeyField3.
        /// </summary>
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";
        private const string SUB_SEQ = "subseq";

        private readonly string TABLE_NAME;
        private readonly string MST_TABLE_NAME;
        private readonly string DET_TABLE_NAME;
        private BizMode m_bizMode;

        /// <summary>
        /// Index 0 is the buy table and index 1 the sale table, chosen by the integer value of
        /// BizMode.
        /// </summary>
        private static string[] TABLE_NAMES = new string[] { "buy_ord_sd", "sale_ord_sd" };

        #region 생성자

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db"></param>
        public SaleOrderSubDetTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], MAST_CODE, true, DET_SEQ, true, SUB_SEQ, true)
        {
            m_bizMode = _bizMode;

            TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
            MST_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_ord_m" : "sale_ord_m";
            DET_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_ord_d" : "sale_ord_d";
        }

        #endregion

        #region public method

        /// <summary>
        /// 입력
        /// </summary>
        /// <param name="_isCheckedValidity">유효성 체크 여부</param>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Skipped when the caller has already validated; a failed check returns before a new
            // subseq is computed.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                {
                    return false;
                }
            }

            // The next subseq under this midx and seq comes from the base class; a value of 0 or
            // less means none was obtained, and the insert is abandoned.
            int newSubSeq = GetNewSubDtlSeq(_dtRow);
            if (newSubSeq <= 0)
            {
                return false;
            }

            string sQry;
            StringBuilder sb = new StringBuilder();

            // The column list must match the append order below: midx and seq come from the row,
            // subseq from newSubSeq, and data_created from NOW().
            sQry = string.Format(@"INSERT INTO {0} (midx, seq, subseq, dealdate, dealtype, dealqty, dest_midx, dest_seq, remarks,"
                + @" data_created, data_creator, data_updater)"
                + @" VALUES (", TABLE_NAME);
            m_db.InsertAppendN(sb, _dtRow[MAST_CODE]);
            m_db.InsertAppendN(sb, _dtRow[DET_SEQ]);
            m_db.InsertAppendN(sb, newSubSeq);
            m_db.InsertAppendD(sb, _dtRow["dealdate"]);
            m_db.InsertAppendN(sb, _dtRow["dealtype"]);
            m_db.InsertAppendN(sb, _dtRow["dealqty"]);
            m_db.InsertAppendN(sb, _dtRow["dest_midx"]);
            m_db.InsertAppendN(sb, _dtRow["dest_seq"]);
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

            // The subseq is written into the row only after the INSERT succeeds, so a failed
            // insert leaves the row's key as it was.
            _dtRow[this.KeyField3] = newSubSeq;

            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;

            // Marks the row unchanged so it is not inserted a second time.
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 수정
        /// </summary>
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

            // Only dealdate, dealqty, remarks and data_updater are written; dealtype, dest_midx
            // and dest_seq keep their inserted values, and this method does not touch the parent
            // line.
            sQry = string.Format(@"UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendD(sb, _dtRow, "dealdate");
            m_db.UpdateAppendN(sb, _dtRow, "dealqty");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // All three key parts select the row, so sibling sub-details under the same midx and
            // seq are not affected.
            sb.AppendFormat(@" WHERE {0}={1} AND {2}={3} AND {4}={5}", this.KeyField, _dtRow[this.KeyField], this.KeyField2, _dtRow[this.KeyField2], this.KeyField3, _dtRow[this.KeyField3]);

            sQry += sb.ToString();

            if (m_db.ExecuteNonQuery(sQry) <= 0)
            {
                return false;
            }

            _dtRow["data_updated"] = DateTime.Now;

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <param name="_mastCode"></param>
        /// <param name="_detSeq"></param>
        /// <param name="_subDetSeq"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool DeleteRow(string _mastCode, string _detSeq, string _subDetSeq, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidDelete(_mastCode, _detSeq))
                {
                    return false;
                }
            }

            // All three key strings must parse as int; if any fails, the method returns false
            // before anything is changed.
            int mastCode, detSeq, subDetSeq;
            if (!int.TryParse(_mastCode, out mastCode) || !int.TryParse(_detSeq, out detSeq) || !int.TryParse(_subDetSeq, out subDetSeq))
            {
                return false;
            }

            // dealtype indexes this array to choose which quantity column on the parent line is
            // reduced: 0 delivery_qty, 1 cancel_qty, 2 keep_qty, 3 delay_qty.
            string[] dealValName = new string[4] { "delivery_qty", "cancel_qty", "keep_qty", "delay_qty" };
            // The stored dealtype and dealqty are read from the database, not from the caller's
            // row, so the reversal matches what was saved.
            string sQry = string.Format("select dealtype, dealqty from {0} where midx={1} and seq={2} and subseq={3}", TABLE_NAME, mastCode, detSeq, subDetSeq);
            DataRow newRow = m_db.GetDataRow(sQry);

            // Worked example of the reversal built below: dealtype 1 and dealqty 5 on midx 7, seq
            // 2 give SET out_tot_qty = out_tot_qty - 5, cancel_qty = cancel_qty - 5 WHERE midx=7
            // AND seq=2.
            int dealType = Convert.ToSByte(newRow["dealtype"]);
            double dealQty = (double)newRow["dealqty"];

            // A detail table object for the same BizMode supplies the parent table name.
            SaleOrderDetTable detTable = new SaleOrderDetTable(m_db, m_bizMode);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"UPDATE {0} SET ", detTable.TableName);
            sb.AppendFormat(@"out_tot_qty = out_tot_qty - {0}", dealQty);
            sb.AppendFormat(@", {0} = {0} - {1}", dealValName[dealType], dealQty);
            sb.AppendFormat(@" WHERE {0}={1} AND {2}={3}", this.KeyField, mastCode, this.KeyField2, detSeq);
          
            // The parent line is updated before the sub-detail row is deleted; if no parent row
            // matches, the method returns false and the sub-detail row stays.
            if (m_db.ExecuteNonQuery(sb.ToString()) <= 0)
            {
                return false;
            }
           
            // Deletes by all three key parts as the caller passed them; zero deleted rows shows
            // the delete-failed message.
            if (m_db.ExecuteDeleteN(this.TableName, this.KeyField, _mastCode, this.KeyField2, _detSeq, this.KeyField3, _subDetSeq) <= 0)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        #region 입력,수정,삭제 : 유효성 체크

        /// <summary>
        /// 입력/수정 : 유효성 체크
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }
            // Beyond the base checks, only the deal date is required and remarks are capped at 100
            // characters; quantity and deal type are not checked here.
            if (!IsValidCaseRequired("처리일자", "dealdate", _dtRow))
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
        /// <param name="_subDetCode"></param>
        /// <returns></returns>
        public override bool IsValidDelete(string _mastCode, string _detCode, string _subDetCode)
        {
            // Sets no rule, so every sub-detail delete passes this check.
            return true;
        }

        #endregion

        /// <summary>
        /// 기초 자료 생성
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #endregion
    }
}
