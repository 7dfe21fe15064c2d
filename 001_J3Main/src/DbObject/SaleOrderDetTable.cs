/*
 * Stores the detail lines of buy or sale orders, choosing the table by BizMode, and records how
 * each line is processed. InsertRow validates the row, takes a new seq (calling InsertMidRow when
 * the row asks for a mid insert), then builds a literal INSERT whose processed-quantity columns
 * default to 0 when the row lacks them. UpdateRow writes only the product, amount and remark
 * columns. OrderDelivery first adds a quantity to out_tot_qty and to the column chosen by
 * OrderProceedType, then writes a sub-detail row through SaleOrderSubDetTable. IsValidDelete
 * refuses any line that already has such sub-detail rows.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;

namespace J3Main.DbObject
{
    /// <summary>
    /// 주문 처리구분 (sale_ord_sd.dealtype) : 처리수량을 합산할 상세 컬럼의 순서와 같다.
    /// </summary>
    enum OrderProceedType { DELIVERY = 0, CANCEL = 1, KEEP = 2, DELAY = 3 }

    /// <summary>
    /// 판매/구매 주문 : 상세 (buy_ord_d, sale_ord_d). 납품/종결 처리는 하위상세(sale_ord_sd)에 남기고
    /// 상세의 처리수량(out_tot_qty 및 구분별 수량)에 합산한다.
    /// </summary>
    class SaleOrderDetTable : TableBase
    {
        /// <summary>
        /// The two-part key is the master index plus the line sequence; both go to the base class
        /// as key fields and appear in every WHERE built here.
        /// </summary>
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";

        /// <summary>
        /// (int)BizMode 순서 : BUY, SALE
        /// </summary>
        private static readonly string[] TABLE_NAMES = { "buy_ord_d", "sale_ord_d" };
        /// <summary>
        /// Indexed by (int)OrderProceedType, so the enum values 0 to 3 must stay in this order:
        /// CANCEL (1) selects cancel_qty, DELAY (3) selects delay_qty.
        /// </summary>
        private static readonly string[] DEAL_QTY_FIELDS = { "delivery_qty", "cancel_qty", "keep_qty", "delay_qty" };

        /// <summary>
        /// Kept so that SaleOrderSubDetTable objects created later work on the same buy or sale
        /// side as this table.
        /// </summary>
        private readonly BizMode m_bizMode;

        /// <summary>
        /// (int)_bizMode indexes TABLE_NAMES, so BUY maps to buy_ord_d and SALE to sale_ord_d.
        /// </summary>
        public SaleOrderDetTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], MAST_CODE, true, DET_SEQ, true)
        {
            m_bizMode = _bizMode;
        }

        /// <summary>
        /// 입력 (seq가 0이면 새 순번, 음수이면 중간삽입)
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            // Callers that have already validated pass true to skip a second IsValidInput round.
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // The mid-insert flag is read before a seq is taken; a seq of 0 or below from
            // GetNewDtlSeq ends the insert before any SQL runs.
            bool isMid = IsMidInsertedRow(_dtRow);
            int seq = GetNewDtlSeq(_dtRow);
            if (seq <= 0)
                return false;

            if (isMid)
                InsertMidRow(seq, _dtRow);

            StringBuilder sb = new StringBuilder();
            // The values are appended to sb in exactly this column order, so the list and the
            // Append calls below must change together.
            string sql = string.Format("INSERT INTO {0} (midx, seq, pcode, pname, pnorm, qty, price, sup_amt, vat, dc, tot_amt, tax_type, box_qty, pce_qty, remarks,"
                + " out_tot_qty, delivery_qty, cancel_qty, keep_qty, delay_qty, input_type, data_created, data_creator, data_updater) VALUES (", TableName);
            m_db.InsertAppendN(sb, _dtRow[MAST_CODE]);
            m_db.InsertAppendN(sb, seq);
            m_db.InsertAppendN(sb, _dtRow["pcode"]);
            m_db.InsertAppendA(sb, _dtRow["pname"]);
            m_db.InsertAppendA(sb, _dtRow["pnorm"]);
            foreach (string field in new[] { "qty", "price", "sup_amt", "vat", "dc", "tot_amt", "tax_type", "box_qty", "pce_qty" })
                m_db.InsertAppendN(sb, _dtRow[field]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            // A PDA order line carries no delivery quantities: they start at 0.
            foreach (string field in new[] { "out_tot_qty", "delivery_qty", "cancel_qty", "keep_qty", "delay_qty", "input_type" })
                m_db.InsertAppendN(sb, _dtRow.Table.Columns.Contains(field) ? _dtRow[field] : 0);
            // The expression text NOW() fills data_created; data_updated is not in the column list
            // and is only set on the local row afterwards.
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");

            // sql holds the column list and sb the VALUES tuple; zero affected rows counts as
            // failure and leaves the row untouched.
            if (m_db.ExecuteNonQuery(sql + sb.ToString()) <= 0)
                return false;

            // On success the caller's row receives the assigned seq and local timestamps, and
            // AcceptChanges sets its RowState to Unchanged.
            _dtRow[KeyField2] = seq;
            _dtRow["data_created"] = _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidCaseRequired("상품코드", "pcode", _dtRow)) return false;
            if (!IsValidCaseMaxLength("상품명", "pname", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("상품규격", "pnorm", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;

            return true;
        }

        /// <summary>
        /// 수정 : 상품, 수량/금액, 비고 (처리수량과 입력구분은 납품 처리와 입력 때만 바뀐다)
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            // Rows are matched by midx and seq; out_tot_qty, the per-type quantities and
            // input_type keep their stored values.
            if (!ExecuteUpdate(_dtRow, new[] { "pcode", "pname", "pnorm", "qty", "price", "sup_amt", "vat", "dc", "tot_amt", "box_qty", "pce_qty", "remarks", "data_updater" }, MAST_CODE, DET_SEQ))
                return false;

            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 납품/종결 처리된 내역(하위상세)이 있는 주문상세는 삭제할 수 없다.
        /// </summary>
        public override bool IsValidDelete(string _mastCode, string _detCode)
        {
            if (!base.IsValidDelete(_mastCode, _detCode)) return false;

            int midx, seq;
            // Both keys must parse as integers; a non-numeric key fails the check.
            if (!int.TryParse(_mastCode, out midx) || !int.TryParse(_detCode, out seq))
                return false;

            SaleOrderSubDetTable subDet = new SaleOrderSubDetTable(m_db, m_bizMode);
            // Any sub-detail row with the same midx and seq blocks deletion, whatever its
            // dealtype.
            if (m_db.IsExistRow(subDet.TableName, string.Format("midx = {0} AND seq = {1}", midx, seq)))
            {
                LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                LastInvalidErrMessage = "납품 또는 종결 처리된 주문내역은 삭제할 수 없습니다.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 주문 처리(납품/종결 등) : 하위상세를 입력하고 주문상세의 처리수량에 합산한다.
        /// </summary>
        /// <param name="_dtRowDet">처리할 주문상세 행 (midx, seq)</param>
        /// <param name="_qty">처리수량</param>
        /// <param name="_destMidx">납품으로 만든 매출/매입전표 번호 (없으면 0)</param>
        /// <param name="_destSeq">그 전표의 상세 순번 (없으면 0)</param>
        /// <returns>입력된 하위상세 순번, 실패시 -1</returns>
        public int OrderDelivery(DataRow _dtRowDet, double _qty, OrderProceedType _proceedType, DateTime _dealDate, string _remarks, int _destMidx, int _destSeq)
        {
            // 주문상세의 처리수량을 먼저 반영한다. (해당 주문상세가 없으면 하위상세도 만들지 않음)
            string sql = string.Format("UPDATE {0} SET out_tot_qty = out_tot_qty + @qty, {1} = {1} + @qty2, data_updater = @updater WHERE midx = @midx AND seq = @seq",
                TableName, DEAL_QTY_FIELDS[(int)_proceedType]);
            // The same quantity is bound twice, as @qty and @qty2. For example, _qty 5 with KEEP
            // on a line with out_tot_qty 10 and keep_qty 2 leaves 15 and 7. If no line matches
            // midx and seq, -1 is returned before any sub-detail is made.
            if (m_db.ExecuteNonQuery(sql, new[] { m_db.CreateDbParameter("@qty", _qty), m_db.CreateDbParameter("@qty2", _qty),
                m_db.CreateDbParameter("@updater", GVar.LoginUser.UserCode),
                m_db.CreateDbParameter("@midx", Convert.ToInt32(_dtRowDet[MAST_CODE])), m_db.CreateDbParameter("@seq", Convert.ToInt32(_dtRowDet[DET_SEQ])) }) <= 0)
                return -1;

            SaleOrderSubDetTable subDet = new SaleOrderSubDetTable(m_db, m_bizMode);
            // The sub-detail row is built on an empty table read with the sub-detail table's
            // schema.
            DataTable subTable = m_db.GetEmptyDataTable(subDet.TableName);
            DataRow subRow = subDet.GetNewRow(subTable);
            subRow["midx"] = _dtRowDet[MAST_CODE];
            subRow["seq"] = _dtRowDet[DET_SEQ];
            // subseq starts at 0; the value returned at the end is read back from this field after
            // InsertRow succeeds.
            subRow["subseq"] = 0;
            subRow["dealdate"] = _dealDate;
            subRow["dealtype"] = (int)_proceedType;
            subRow["dealqty"] = _qty;
            subRow["dest_midx"] = _destMidx;
            subRow["dest_seq"] = _destSeq;
            subRow["remarks"] = _remarks;
            subRow["data_creator"] = subRow["data_updater"] = GVar.LoginUser.UserCode;

            if (!subDet.InsertRow(subRow))
                return -1;

            return (int)subRow["subseq"];
        }
    }
}
