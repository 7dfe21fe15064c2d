/*
 * Keeps the detail lines of purchase or sale slips, picking one set of tables (detail, master, log
 * and set breakdown) from the BizMode given to the constructor. InsertRow, UpdateRow and DeleteRow
 * each write SQL for the line and then apply side effects in a fixed order. First the customer
 * balance is changed through CustomersTable. Then points are updated in sale mode. Last, stock
 * quantities change through StockCurrentTable, either for the product itself or for each child
 * product when it is a set. Buy mode adds stock and sale mode subtracts it, and Discard lines
 * change no stock. Validation blocks edits that conflict with linked return lines, and
 * WriteUpdatedLog records a before/after pair of log rows.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;

namespace J3Main.DbObject
{
    //// <summary>구매(판매) 전표상세 DB 접근 클래스</summary>
    internal class SaleDetTable : TableBase
    {
        /// <summary>
        /// Key column names. midx is the slip number, shared with the master table and the set
        /// table. seq is the line number within that slip. Both are passed to the base class as its
        /// two key fields.
        /// </summary>
        private const string MAST_CODE = "midx";
        private const string DET_SEQ = "seq";

        /// <summary>판매/반품 상세 TABLE이름 배열</summary>
        private static string[] TABLE_NAMES = { "buy_d", "sale_d" };

        /// <summary>해당 TABLE 명</summary>
        private readonly string TABLE_NAME;

        /// <summary>마스터 TABLE 명</summary>
        private readonly string MST_TABLE_NAME;

        /// <summary>로그 TABLE 명</summary>
        private readonly string LOG_TABLE_NAME;

        /// <summary>상품세트 TABLE 명</summary>
        private readonly string PSET_TABLE_NAME;

        /// <summary>전표사용모드</summary>
        private BizMode m_bizMode;

        /// <summary>판매출 클래스</summary>
        public SaleDetTable(Database _db, BizMode _bizMode)
            : base(_db, TABLE_NAMES[(int)_bizMode], MAST_CODE, true, DET_SEQ, true)
        {
            // The base table name comes from (int)_bizMode used as an index into TABLE_NAMES, so
            // the mode must cast to 0 or 1. The other table names are chosen by comparing with
            // BizMode.BUY. Index 0 (buy_d) pairs with buy_m only when BizMode.BUY casts to 0.
            this.m_bizMode = _bizMode;

            // Same name the base class received, kept here for use in hand-built SQL.
            this.TABLE_NAME = TABLE_NAMES[(int)m_bizMode];
            this.MST_TABLE_NAME = (this.m_bizMode == BizMode.BUY) ? "buy_m" : "sale_m";
            this.LOG_TABLE_NAME = (this.m_bizMode == BizMode.BUY) ? "buy_log" : "sale_log";
            this.PSET_TABLE_NAME = (this.m_bizMode == BizMode.BUY) ? "buy_d_set" : "sale_d_set";
        }

        /// <summary>숫자 키 문자열을 SQL에 넣을 수 있는 형태로 변환한다.</summary>
        private static string SqlNumber(string _value)
        {
            // Turns a key string into a plain integer literal for SQL text. long.TryParse accepts
            // an optional sign and surrounding spaces, so "007" gives "7".
            long number;
            // A parsed value is written back from the number, never from the raw input string.
            if (long.TryParse(_value, out number)) { return number.ToString(); }
            // Null, empty or non-numeric input gives the literal NULL, and an equality test
            // against NULL matches no row.
            return "NULL";
        }

        #region 새 레이 추가 함수

        /// <summary>주어진 DataRow를 DB에 추가한다.</summary>
        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            // Validation is skipped only when the caller says the row was already checked with
            // IsValidInput.
            if (!_isCheckedValidity && !this.IsValidInput(SaveMode.ADDNEW, _dtRow)) { return false; }

            // _parm must be the master row of the slip; its ccode and ocode are read after the
            // INSERT. If _parm is not a DataRow, `as` yields null and those reads throw after the
            // line is already stored.
            DataRow drMst = _parm as DataRow;

            // 등록구분이 중간등록인지 확인한다. (0:일반, 1:중간)
            bool isMid = this.IsMidInsertedRow(_dtRow);

            // 실순번을 구한다.
            int detSeq = this.GetNewDtlSeq(_dtRow, "", "");
            // A non-positive sequence from GetNewDtlSeq stops the method before anything is
            // written.
            if (detSeq <= 0) { return false; }

            // 중간 등록일 경우, 기존 자료들의 순번을 하나씩 증가한다.
            if (isMid)
            {
                // The renumbering runs before the INSERT, so it happens before the new line takes
                // detSeq. Its result is not checked.
                this.InsertMidRow(detSeq, _dtRow);
            }

            // INSERT할 DataRow취합
            string strQry;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The column list order must match the order of the append calls below, one value per
            // column. data_updated is not in the list.
            strQry = string.Format("INSERT INTO {0} " +
                "(midx, seq, slip_type, pcode, pname, pnorm, qty, price, sup_amt, vat, dc, tot_amt, tax_type, scode, charge_code," +
                " box_qty, pce_qty, cost_amt, gcode, remarks, input_type, origin_midx, origin_seq" +
                ", data_created, data_creator, data_updater) VALUES (",
                this.TABLE_NAME);

            // Values come from the row, except seq, which uses detSeq. Text columns (pname, pnorm,
            // remarks) go through InsertAppendA, and the rest through InsertAppendN.
            this.m_db.InsertAppendN(sb, _dtRow[MAST_CODE]);
            this.m_db.InsertAppendN(sb, detSeq);   // seq필드는 별도로 순번을 구해 설정
            this.m_db.InsertAppendN(sb, _dtRow["slip_type"]);
            this.m_db.InsertAppendN(sb, _dtRow["pcode"]);
            this.m_db.InsertAppendA(sb, _dtRow["pname"]);
            this.m_db.InsertAppendA(sb, _dtRow["pnorm"]);

            this.m_db.InsertAppendN(sb, _dtRow["qty"]);
            this.m_db.InsertAppendN(sb, _dtRow["price"]);
            this.m_db.InsertAppendN(sb, _dtRow["sup_amt"]);
            this.m_db.InsertAppendN(sb, _dtRow["vat"]);
            this.m_db.InsertAppendN(sb, _dtRow["dc"]);
            this.m_db.InsertAppendN(sb, _dtRow["tot_amt"]);

            this.m_db.InsertAppendN(sb, _dtRow["tax_type"]);
            this.m_db.InsertAppendN(sb, _dtRow["scode"]);
            this.m_db.InsertAppendN(sb, _dtRow["charge_code"]);
            this.m_db.InsertAppendN(sb, _dtRow["box_qty"]);
            this.m_db.InsertAppendN(sb, _dtRow["pce_qty"]);
            this.m_db.InsertAppendN(sb, _dtRow["cost_amt"]);
            this.m_db.InsertAppendN(sb, _dtRow["gcode"]);
            this.m_db.InsertAppendA(sb, _dtRow["remarks"]);
            this.m_db.InsertAppendN(sb, _dtRow["input_type"]);
            this.m_db.InsertAppendN(sb, _dtRow["origin_midx"]);
            this.m_db.InsertAppendN(sb, _dtRow["origin_seq"]);

            // data_created is stamped by the database clock. The in-memory row gets the client
            // clock further down, so the two may differ slightly.
            this.m_db.InsertAppendN(sb, "NOW()");
            this.m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            this.m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            // Closes the VALUES list that the format string opened.
            sb.Append(")");
            strQry += sb.ToString();

            // 자료저장
            if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }

            // 신규 발생된 순번을 할당한다.
            _dtRow[KeyField2] = detSeq;
            // One DateTime is used for both columns so created and updated start equal.
            // WriteUpdatedLog later measures the gap between them.
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // AcceptChanges makes these values the Original version, which UpdateRow and
            // WriteUpdatedLog later compare against.
            _dtRow.AcceptChanges();

            // 최종거래금액 계산
            int ccode = (int)drMst["ccode"];        // 거래처 코드
            int pcode = (int)_dtRow["pcode"];       // 상품코드
            int scode = (int)_dtRow["scode"];       // 창고코드
            int ocode = (int)drMst["ocode"];        // 사업장코드

            double qty = (double)_dtRow["qty"];     // 상품수량
            // Convert.ToSByte accepts any boxed numeric type, so slip_type needs no exact column
            // type.
            SaleType slipType = (SaleType)Convert.ToSByte(_dtRow["slip_type"]);

            // The full line total is passed with the mode. Update and delete pass a difference or
            // a negated amount, so the three calls add up over a line's life.
            CustomersTable.UpdateCurrentBalance(this.m_db, ccode, (double)_dtRow["tot_amt"], this.m_bizMode);

            // 포인트 거래처인 경우 포인트 저장 및 실제 거래처 포인트 저장
            int customerPointType = 0;
            double pointSave = 0d;
            // Without the point add-on the type stays 0 and the whole point step is skipped. The
            // lookup uses GVar.Db rather than this table's m_db.
            if (GVar.ConfigDB.AddonPointManage) { customerPointType = PointEditTable.GetPointType(GVar.Db, ccode); }
            if (customerPointType == 2 && this.m_bizMode == BizMode.SALE) //단위가 원이면 만댜
            {
                // Example: tot_amt 15,000 at a rate of 0.01 gives 150. Math.Round uses banker's
                // rounding by default, so 12.5 becomes 12 and 13.5 becomes 14.
                pointSave = Math.Round((double)_dtRow["tot_amt"] * PointEditTable.GetProdtPointRate(GVar.Db, pcode, ocode));

                // 포인트 정보 갱신
                _dtRow["savepoint"] = pointSave;
                // The row is accepted again so the savepoint value becomes its Original.
                // UpdateRowPoint then writes savepoint and data_updater from the row.
                _dtRow.AcceptChanges();
                UpdateRowPoint(drMst, _dtRow);

                // The whole pointSave is added to the customer, because the line is new.
                CustomersTable.UpdateCurnPoint(this.m_db, ccode, pointSave);
            }

            // 해당 상품이 세트상품인지 구함
            bool isSet = false;
            // The set lookup runs only when the box add-on is on, or in sale mode with the set
            // add-on. Otherwise the product is always treated as a plain item.
            if (GVar.ConfigDB.AddonBoxManage2 || (this.m_bizMode == BizMode.SALE && GVar.ConfigDB.AddonProductSet))
            {
                string strChk = string.Format("SELECT set_yn FROM product_m WHERE code = {0}", pcode);
                // Convert.ToSByte(object) turns a null scalar (no such product) into 0, so a
                // missing product is treated as not a set.
                if (Convert.ToSByte(this.m_db.ExecuteScalarObject(strChk)) != 0)
                {
                    isSet = true;
                }
            }

            // A set line spreads stock over its children in InsertProductSet, and the set's own
            // code gets no stock change. That path handles Discard itself, and its result is not
            // checked.
            if (isSet)
            {
                // 세트비율로 나누어 입출고/재고수량 반영
                this.InsertProductSet((int)_dtRow[MAST_CODE], detSeq, pcode, qty, scode, ocode, (double)_dtRow["tot_amt"], slipType);
            }
            else if (slipType != SaleType.Discard)
            {
                // 입출고/재고수량 반영 - 재고현황 갱신 (수량증가)
                if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcode, qty, scode, ocode, false); }
                else { StockCurrentTable.UpdateQty(this.m_db, pcode, qty * -1d, scode, ocode, false); }
            }

            // True once the line is stored, whatever the later balance, point and stock calls did.
            return true;
        }

        /// <summary>
        /// Breaks a set line into child rows and stock moves. Each child quantity is the recipe's
        /// child_qty times the parent quantity, so 2 per set × 3 sets = 6. A product with no recipe
        /// rows returns true with no stock change. The first failed INSERT returns false, and
        /// children already handled keep their rows and stock changes.
        /// </summary>
        private bool InsertProductSet(int _midx, int _seq, int _parentPcode, double _parentQty, int _scode, int _ocode, double _totAmount, SaleType _slipType)
        {
            string strQry; // 쿼리
            strQry = string.Format("SELECT child_pcode, child_qty FROM product_set WHERE parent_pcode = {0}", _parentPcode);
            DataTable dt = this.m_db.GetDataTable(strQry, true, false);
            if (dt == null || dt.Rows.Count == 0) { return true; }

            double cQty;        // 자품 수량
            int cPcode;
            // One builder is shared by all children and cleared after each statement is built.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // 자품별 처리
            foreach (DataRow drChild in dt.Rows)
            {
                cPcode = (int)drChild["child_pcode"];
                cQty = (double)drChild["child_qty"] * _parentQty;

                if (this.m_bizMode == BizMode.BUY)
                {
                    // Buy mode adds cost_amt to the column list. The value is appended only under
                    // the same mode test, keeping columns and values aligned.
                    strQry = string.Format("INSERT INTO {0} (midx, seq, pcode, qty, unitqty, cost_amt, data_created) VALUES (",
                        this.PSET_TABLE_NAME);
                }
                else
                {
                    strQry = string.Format("INSERT INTO {0} (midx, seq, pcode, qty, unitqty, data_created) VALUES (",
                        this.PSET_TABLE_NAME);
                }

                // The child row is keyed by the parent's midx and seq plus its own pcode.
                // UpdateProductSet and DeleteProductSet find it by these keys.
                this.m_db.InsertAppendN(sb, _midx);
                this.m_db.InsertAppendN(sb, _seq);
                this.m_db.InsertAppendN(sb, cPcode);
                // qty holds the computed total. unitqty keeps the per-set ratio so a later parent
                // quantity change can be recomputed.
                this.m_db.InsertAppendN(sb, cQty);
                this.m_db.InsertAppendN(sb, drChild["child_qty"]);
                // In buy mode every child row gets the whole line total as cost_amt, not a share
                // of it.
                if (this.m_bizMode == BizMode.BUY) { this.m_db.InsertAppendN(sb, _totAmount); }
                // The timestamp is the last value, matching data_created at the end of both column
                // lists.
                this.m_db.InsertAppendN(sb, "NOW()");
                sb.Append(")");

                strQry += sb.ToString();
                sb.Clear();

                // 자료저장
                if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }

                // 입출고/재고수량 반영 - 재고현황 갱신 (수량증가)
                if (_slipType != SaleType.Discard)
                {
                    // The same sign rule as a plain line: buy adds the child quantity, sale
                    // subtracts it.
                    if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQty, _scode, _ocode, false); }
                    else { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQty * -1d, _scode, _ocode, false); }
                }  
            }

            return true;
        }

        /// <summary>주어진 DataRow의 값을 DB에 수정한다.</summary>
        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            // EDIT validation reads the Original version of the row, so the row must have been
            // accepted or loaded before the edit.
            if (!_isCheckedValidity && !this.IsValidInput(SaveMode.EDIT, _dtRow)) { return false; }

            DataRow drMst = _parm as DataRow;

            // Old values are captured now because the AcceptChanges after the UPDATE replaces
            // them. A row with no Original version (never accepted) throws
            // VersionNotFoundException here.
            int pcodeOld = (int)_dtRow["pcode", DataRowVersion.Original];
            int scodeOld = (int)_dtRow["scode", DataRowVersion.Original];
            double qtyOld = (double)_dtRow["qty", DataRowVersion.Original];
            double totAmountOld = (double)_dtRow["tot_amt", DataRowVersion.Original];
            SaleType slipTypeOld = (SaleType)Convert.ToSByte(_dtRow["slip_type", DataRowVersion.Original]);

            // UPDATE할 DataRow취합
            string strQry;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Only these columns are rewritten. midx, seq, cost_amt, input_type and data_created
            // stay as stored.
            strQry = string.Format("UPDATE {0} SET ", this.TABLE_NAME);
            this.m_db.UpdateAppendN(sb, _dtRow, "slip_type");
            this.m_db.UpdateAppendN(sb, _dtRow, "pcode");
            this.m_db.UpdateAppendA(sb, _dtRow, "pname");
            this.m_db.UpdateAppendA(sb, _dtRow, "pnorm");

            this.m_db.UpdateAppendN(sb, _dtRow, "qty");
            this.m_db.UpdateAppendN(sb, _dtRow, "price");
            this.m_db.UpdateAppendN(sb, _dtRow, "sup_amt");
            this.m_db.UpdateAppendN(sb, _dtRow, "vat");
            this.m_db.UpdateAppendN(sb, _dtRow, "dc");
            this.m_db.UpdateAppendN(sb, _dtRow, "tot_amt");

            this.m_db.UpdateAppendN(sb, _dtRow, "tax_type");
            this.m_db.UpdateAppendN(sb, _dtRow, "scode");
            this.m_db.UpdateAppendN(sb, _dtRow, "charge_code");
            this.m_db.UpdateAppendN(sb, _dtRow, "box_qty");
            this.m_db.UpdateAppendN(sb, _dtRow, "pce_qty");
            this.m_db.UpdateAppendN(sb, _dtRow, "gcode");
            this.m_db.UpdateAppendA(sb, _dtRow, "remarks");
            this.m_db.UpdateAppendN(sb, _dtRow, "origin_midx");
            this.m_db.UpdateAppendN(sb, _dtRow, "origin_seq");

            this.m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            // The WHERE clause uses the row's current key values. The keys are not in the SET
            // list, so they match the stored row.
            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}", KeyField, _dtRow[KeyField], KeyField2, _dtRow[KeyField2]);
            strQry += sb.ToString();

            // 자료저장
            if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }

            // 오류시 취소(Undo)를 위해 DataRow의 Edit작업을 끝냄
            _dtRow["data_updated"] = DateTime.Now;
            // data_updated is set first because the log's 10-second rule measures it against
            // data_created. The log must also run before AcceptChanges, since it compares Current
            // with Original. Its result is ignored.
            this.WriteUpdatedLog(drMst, _dtRow);
            _dtRow.AcceptChanges();

            int ccode = (int)drMst["ccode"];        // 거래처 코드
            int pcode = (int)_dtRow["pcode"];       // 상품코드
            int scode = (int)_dtRow["scode"];       // 창고코드
            int ocode = (int)drMst["ocode"];        // 사업장코드

            double qty = (double)_dtRow["qty"];     // 상품수량
            // Quantity difference, for example 3 changed to 5 gives 2. It is used only when
            // product and warehouse are unchanged.
            double qtyR = qty - qtyOld;             // 수정된 수량
            bool chkSetOld = false, chkSetNew = false;
            SaleType slipTypeNew = (SaleType)Convert.ToSByte(_dtRow["slip_type"]);

            // 최종거래금액 계산
            double totAmount = (double)_dtRow["tot_amt"];
            // Only the difference goes to the balance, for example 10,000 to 15,000 adds 5,000.
            double amountR = totAmount - totAmountOld;

            CustomersTable.UpdateCurrentBalance(this.m_db, ccode, amountR, this.m_bizMode);

            // 포인트 거래처인 경우 포인트 저장 및 실제 거래처 포인트 변환 처리
            int customerPointType = 0;
            double pointSave = 0d;
            double pointSaveR = 0d;
            if (GVar.ConfigDB.AddonPointManage) { customerPointType = PointEditTable.GetPointType(GVar.Db, ccode); }
            if (customerPointType == 2 && this.m_bizMode == BizMode.SALE) //단위가 원이면 만댜
            {
                // The row stores the full-amount point, while the customer gets the point on the
                // difference. Example at rate 0.01 from 10,000 to 15,000: savepoint 150, customer
                // +50.
                pointSave = Math.Round((double)_dtRow["tot_amt"] * PointEditTable.GetProdtPointRate(GVar.Db, pcode, ocode));
                pointSaveR = Math.Round(amountR * PointEditTable.GetProdtPointRate(GVar.Db, pcode, ocode));

                // 포인트 정보 갱신
                _dtRow["savepoint"] = pointSave;
                _dtRow.AcceptChanges();
                UpdateRowPoint(drMst, _dtRow);

                CustomersTable.UpdateCurnPoint(this.m_db, ccode, pointSaveR);
            }

            // 품목코드 및 창고코드의 변경유무
            if (pcode == pcodeOld && scode == scodeOld)
            {
                // 해당 상품이 세트상품인지 구함
                if (GVar.ConfigDB.AddonBoxManage2 || (this.m_bizMode == BizMode.SALE && GVar.ConfigDB.AddonProductSet))
                {
                    // Product is unchanged in this branch, so pcodeOld is the same as pcode.
                    string strChk = string.Format("SELECT set_yn FROM product_m WHERE code = {0}", pcodeOld);
                    if (Convert.ToSByte(this.m_db.ExecuteScalarObject(strChk)) != 0)
                    {
                        chkSetOld = true;
                    }
                }

                if (chkSetOld)
                {
                    // Same warehouse passed as both old and new, so UpdateProductSet applies only
                    // the per-child difference.
                    this.UpdateProductSet((int)_dtRow[MAST_CODE], (int)_dtRow[DET_SEQ], qty, scode, scode, ocode, (double)_dtRow["tot_amt"],
                        slipTypeOld, slipTypeNew);
                }
                else
                {
                    // 동일 상품/창고 인경우 변경된 재고수량만큼 반영
                    if (slipTypeOld != SaleType.Discard && slipTypeNew != SaleType.Discard)
                    {
                        // Four slip-type combinations are handled. When both old and new are
                        // Discard, stock is left untouched.
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcode, qtyR, scode, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcode, qtyR * -1d, scode, ocode, false); }
                    }
                    else if (slipTypeOld == SaleType.Discard && slipTypeNew != SaleType.Discard)
                    {
                        // Leaving Discard applies the full new quantity, since the old line had
                        // never moved stock.
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcode, qty, scode, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcode, qty * -1d, scode, ocode, false); }                       
                    }
                    else if (slipTypeOld != SaleType.Discard && slipTypeNew == SaleType.Discard)
                    {
                        // Entering Discard reverses the whole old quantity. The new quantity is
                        // not applied.
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld * -1d, scodeOld, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld, scodeOld, ocode, false); }
                    }
                }
            }
            else
            {
                // 해당 상품이 세트상품인지 구함
                if (GVar.ConfigDB.AddonBoxManage2 || (this.m_bizMode == BizMode.SALE && GVar.ConfigDB.AddonProductSet))
                {
                    // Both old and new products are checked because either side may be a set.
                    string strChk = string.Format("SELECT set_yn FROM product_m WHERE code = {0}", pcodeOld);
                    if (Convert.ToSByte(this.m_db.ExecuteScalarObject(strChk)) != 0) { chkSetOld = true; }

                    strChk = string.Format("SELECT set_yn FROM product_m WHERE code = {0}", pcode);
                    if (Convert.ToSByte(this.m_db.ExecuteScalarObject(strChk)) != 0) { chkSetNew = true; }
                }

                // 상품/창고 변경인 경우 원래 재고수량 담각처리 및 변경된 재고수량현황 재처리
                if (chkSetOld == false && chkSetNew == false)
                {
                    if (slipTypeOld != SaleType.Discard && slipTypeNew != SaleType.Discard)
                    {
                        if (this.m_bizMode == BizMode.BUY)
                        {
                            // The old movement is fully reversed, then the new one applied in
                            // full. Example in buy mode: 3 of X in warehouse A changed to 5 of X
                            // in warehouse B gives A −3 and B +5.
                            StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld * -1d, scodeOld, ocode, false);
                            StockCurrentTable.UpdateQty(this.m_db, pcode, qty, scode, ocode, false);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld, scodeOld, ocode, false);
                            StockCurrentTable.UpdateQty(this.m_db, pcode, qty * -1d, scode, ocode, false);
                        }
                    }
                    else if (slipTypeOld == SaleType.Discard && slipTypeNew != SaleType.Discard)
                    {
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcode, qty, scode, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcode, qty * -1d, scode, ocode, false); }
                    }
                    else if (slipTypeOld != SaleType.Discard && slipTypeNew == SaleType.Discard)
                    {
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld * -1d, scodeOld, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld, scodeOld, ocode, false); }
                    }
                }
                else if (pcodeOld == pcode)
                {
                    // With the same product, both set flags come from the same lookup, so reaching
                    // here means a set whose warehouse changed. UpdateProductSet moves each child
                    // from scodeOld to scode.
                    this.UpdateProductSet((int)_dtRow[MAST_CODE], (int)_dtRow[DET_SEQ], qty, scodeOld, scode, ocode, (double)_dtRow["tot_amt"],
                        slipTypeOld, slipTypeNew);
                }
                else
                {
                    // Product changed: the old side is torn down first. A set's child rows are
                    // deleted with their stock reversed, and a plain item's old quantity is
                    // reversed.
                    if (chkSetOld) { this.DeleteProductSet((int)_dtRow[MAST_CODE], (int)_dtRow[DET_SEQ], scodeOld, ocode, slipTypeOld); }
                    else if (slipTypeOld != SaleType.Discard)
                    {
                        // 입출고/재고수량 반영 - 재고현황 갱신 (수량증가)
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld * -1d, scodeOld, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcodeOld, qtyOld, scodeOld, ocode, false); }
                    }

                    // Then the new side is built. A new set gets fresh child rows under the same
                    // midx and seq.
                    if (chkSetNew)
                    {
                        // 세트비율로 나누어 입출고/재고수량 반영
                        this.InsertProductSet((int)_dtRow[MAST_CODE], (int)_dtRow[DET_SEQ], pcode, qty, scode, ocode, (double)_dtRow["tot_amt"], slipTypeNew);
                    }
                    else if (slipTypeNew != SaleType.Discard)
                    {
                        // 입출고/재고수량 반영 - 재고현황 갱신 (수량증가)
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcode, qty, scode, ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, pcode, qty * -1d, scode, ocode, false); }
                    }
                }
            }

            // True once the UPDATE succeeded. Results of the set helpers are not checked.
            return true;
        }

        /// <summary>상품 세트인 경우, 재고 갱신을 함</summary>
        private bool UpdateProductSet(int _midx, int _seq, double _parentQty, int _scode_old, int _scode_new, int _ocode, double _totAmount, SaleType _slipTypeOld, SaleType _slipTypeNew)
        {
            // Works from the child rows stored in the set table, not from the current recipe. Each
            // child's new quantity is its stored unitqty times the new parent quantity. Example:
            // unitqty 2, stored qty 6, parent now 5 gives new 10 and difference 4.
            string strQry; // 쿼리
            strQry = string.Format("SELECT pcode, qty, unitqty, cost_amt FROM {0} WHERE midx = {1} AND seq = {2}", this.PSET_TABLE_NAME, _midx, _seq);
            DataTable dt = this.m_db.GetDataTable(strQry, true, false);
            // No stored children means nothing to adjust, and the method returns true.
            if (dt == null || dt.Rows.Count == 0) { return true; }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            int cPcode;         // 자품 코드
            double cQtyOld;     // 자품 원래 수량
            double cQtyNew;     // 자품 업데이트 수량
            double cQtyR;

            // 자품별 처리
            foreach (DataRow drChild in dt.Rows)
            {
                cPcode = (int)drChild["pcode"];
                cQtyOld = (double)drChild["qty"];
                cQtyNew = (double)drChild["unitqty"] * _parentQty;
                cQtyR = cQtyNew - cQtyOld;

                // A child row is rewritten only when its quantity changed. In buy mode cost_amt is
                // refreshed in the same statement.
                if (cQtyR != 0) 
                {
                    strQry = string.Format("UPDATE {0} SET ", this.PSET_TABLE_NAME);
                    // The value overload is used here because the new quantity is computed, not
                    // read from a DataRow.
                    this.m_db.UpdateAppendN(sb, "qty", cQtyNew);
                    if (this.m_bizMode == BizMode.BUY) { this.m_db.UpdateAppendN(sb, "cost_amt", _totAmount); }
                    sb.AppendFormat(" WHERE {0}={1} AND {2}={3} AND pcode={4}", "midx", _midx, "seq", _seq, cPcode);
                    strQry += sb.ToString();
                    sb.Clear();

                    // 자료저장
                    if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }
                }
                else if (this.m_bizMode == BizMode.BUY && (double)drChild["cost_amt"] != _totAmount) 
                {
                    // Quantity unchanged but the buy-mode line total changed, so only cost_amt is
                    // rewritten. A stored NULL cost_amt would fail the double cast.
                    strQry = string.Format("UPDATE {0} SET ", this.PSET_TABLE_NAME);
                    this.m_db.UpdateAppendN(sb, "cost_amt", _totAmount);
                    sb.AppendFormat(" WHERE {0}={1} AND {2}={3} AND pcode={4}", "midx", _midx, "seq", _seq, cPcode);
                    strQry += sb.ToString();
                    sb.Clear();

                    // 자료저장
                    if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }
                }

                // 입출고/재고수량 반영 - 재고현황 갱신 (수량증가)
                if (_slipTypeOld != SaleType.Discard && _slipTypeNew != SaleType.Discard)
                {
                    // Same warehouse: only the difference moves. Different warehouses: the old
                    // quantity is fully reversed at the old one and the new quantity applied at
                    // the new one.
                    if (_scode_old == _scode_new)
                    {
                        if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyR, _scode_old, _ocode, false); }
                        else { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyR * -1d, _scode_old, _ocode, false); }
                    }
                    else
                    {
                        if (this.m_bizMode == BizMode.BUY)
                        {
                            StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyOld * -1d, _scode_old, _ocode, false);
                            StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyNew, _scode_new, _ocode, false);
                        }
                        else
                        {
                            StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyOld, _scode_old, _ocode, false);
                            StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyNew * -1d, _scode_new, _ocode, false);
                        }
                    }
                }
                else if (_slipTypeOld == SaleType.Discard && _slipTypeNew != SaleType.Discard)
                {
                    // From Discard, only the new child quantity is applied, at the new warehouse.
                    if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyNew, _scode_new, _ocode, false); }
                    else { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyNew * -1d, _scode_new, _ocode, false); }
                }
                else if (_slipTypeOld != SaleType.Discard && _slipTypeNew == SaleType.Discard)
                {
                    // To Discard, the stored old child quantity is reversed at the old warehouse.
                    if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyOld * -1d, _scode_old, _ocode, false); }
                    else { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQtyOld, _scode_old, _ocode, false); }
                }
            }
            
            return true;
        }

        /// <summary>주어진 DataRow의 값을 DB에서 삭제한다.</summary>
        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            // Works from the stored line rather than a DataRow, so the values that get reversed
            // are the ones the database holds.
            if (!_isCheckedValidity && !this.IsValidDelete(_mastCode, _detSeq)) { return false; }

            // Defaults stay in place when the lookup below finds no row.
            int ccode = 0, ocode = 0, pcode = 0, scode = 0;
            bool chkSet = false;
            double qty = 0d, amount = 0d;
            SaleType slipType = SaleType.Normal;
            double point = 0d;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("SELECT m.ccode, m.ocode");
            sb.Append(", d.slip_type, d.pcode, d.qty, d.tot_amt, d.scode");
            sb.Append(", p.set_yn");
            // savepoint exists only on the sale detail table, so it is selected only in that mode.
            // It is quoted with backticks as an identifier.
            if (this.m_bizMode == BizMode.SALE) { sb.Append(", d.`savepoint`"); }

            sb.AppendFormat(" FROM {0} m", this.MST_TABLE_NAME);
            sb.AppendFormat(" INNER JOIN {0} d ON m.{1} = d.{1}", this.TABLE_NAME, KeyField);
            sb.AppendFormat(" INNER JOIN product_m p ON d.pcode = p.code", this.TABLE_NAME, KeyField);
            // Both keys pass through SqlNumber, so non-numeric keys become NULL and match nothing.
            sb.AppendFormat(" WHERE d.{0} = {1} AND d.{2} = {3}", KeyField, SqlNumber(_mastCode), KeyField2, SqlNumber(_detSeq));

            DataRow drChk = this.m_db.GetDataRow(sb.ToString());
            if (drChk != null)
            {
                ccode = (int)drChk["ccode"];
                ocode = (int)drChk["ocode"];

                pcode = (int)drChk["pcode"];
                qty = (double)drChk["qty"];
                amount = (double)drChk["tot_amt"];
                scode = (int)drChk["scode"];
                // The unboxing requires savepoint to be non-null in the stored line.
                if (this.m_bizMode == BizMode.SALE) { point = (double)drChk["savepoint"]; }

                // The same add-on condition as InsertRow, but set_yn comes from the joined product
                // row.
                if ((GVar.ConfigDB.AddonBoxManage2 || (this.m_bizMode == BizMode.SALE && GVar.ConfigDB.AddonProductSet))
                    && Convert.ToSByte(drChk["set_yn"]) != 0) { chkSet = true; }
                slipType = (SaleType)Convert.ToSByte(drChk["slip_type"]);
            }

            // 처리전에 포인트 재정산 관리
            if (drChk != null && this.m_bizMode == BizMode.SALE)
            {
                // Points are reversed before the delete in sale mode, whatever the customer's
                // point type. A line with savepoint 150 takes 150 from the customer.
                CustomersTable.UpdateCurnPoint(this.m_db, ccode, point * -1d);
            }

            // Child rows and their stock are removed before the parent line. Parent stock is then
            // skipped because chkSet is true.
            if (chkSet) { this.DeleteProductSet(int.Parse(_mastCode), int.Parse(_detSeq), scode, ocode, slipType); }

            // 해당 DataRow삭제
            if (this.m_db.ExecuteDeleteN(this.TableName, KeyField, _mastCode, KeyField2, _detSeq) <= 0)
            {
                // A failed delete shows the resource message and returns false. The point and set
                // steps above have already run by then.
                System.Windows.MessageBox.Show(global::J3Main.Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // 최종거래금액 재계산
            CustomersTable.UpdateCurrentBalance(this.m_db, ccode, amount * -1d, this.m_bizMode);

            // 입출고/재고수량 반영 - 재고현황 갱신 (수량감소)
            if (!chkSet && slipType != SaleType.Discard)
            {
                // Reverses the original movement: buy removes the quantity and sale puts it back.
                if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, pcode, qty * -1d, scode, ocode, false); }
                else { StockCurrentTable.UpdateQty(this.m_db, pcode, qty, scode, ocode, false); }
            }

            return true;
        }

        /// <summary>
        /// Undoes a set line. Each stored child row is deleted by midx, seq and pcode, and its
        /// stored qty is reversed at the given warehouse unless the line was Discard. The first
        /// failed delete returns false, and earlier children remain removed.
        /// </summary>
        private bool DeleteProductSet(int _midx, int _seq, int _scode, int _ocode, SaleType _slipType)
        {
            string strQry; // 쿼리
            strQry = string.Format("SELECT pcode, qty, unitqty FROM {0} WHERE midx = {1} AND seq = {2}",
                this.PSET_TABLE_NAME, _midx, _seq);
            DataTable dt = this.m_db.GetDataTable(strQry, true, false);
            if (dt == null || dt.Rows.Count == 0) { return true; }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            int cPcode;         // 자품 코드
            double cQty;     // 자품 원래 수량

            // 자품별 처리
            foreach (DataRow drChild in dt.Rows)
            {
                cPcode = (int)drChild["pcode"];
                cQty = (double)drChild["qty"];

                // 해당 DataRow삭제
                if (this.m_db.ExecuteDeleteN(this.PSET_TABLE_NAME, MAST_CODE, _midx, DET_SEQ, _seq, "pcode", cPcode) <= 0) { return false; }

                // 입출고/재고수량 반영 - 재고현황 갱신 (수량증가)
                if (_slipType != SaleType.Discard) 
                {
                    if (this.m_bizMode == BizMode.BUY) { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQty * -1d, _scode, _ocode, false); }
                    else { StockCurrentTable.UpdateQty(this.m_db, cPcode, cQty, _scode, _ocode, false); }
                }  
            }

            return true;
        }

        /// <summary>주어진 DataRow의 값이 입력 가능한 상태인지 검사한다.</summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // Checks run in order and the first helper that returns false ends validation, so only
            // the first problem is reported.
            if (!base.IsValidInput(_saveMode, _dtRow)) { return false; }

            if (!this.IsValidCaseRequired("상품코드", "pcode", _dtRow)) { return false; }
            if (!this.IsValidCaseMaxLength("상품명", "pname", _dtRow, 100)) { return false; }
            if (!this.IsValidCaseMaxLength("상품규격", "pnorm", _dtRow, 100)) { return false; }
            if (!this.IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) { return false; }

            // -9.99999999E+008 ~ +9.99999999E+008
            if (!this.IsValidCaseRange("수량", "qty", _dtRow, -9.99999999E+008d, 9.99999999E+008d)) { return false; }

            // -9.99999999999E+011 ~ +9.99999999999E+011
            if (!this.IsValidCaseRange("단가", "price", _dtRow, -9.99999999999E+011d, 9.99999999999E+011d)) { return false; }
            // -9.99999999999E+011 ~ +9.99999999999E+011
            if (!this.IsValidCaseRange("합계금액", "tot_amt", _dtRow, -9.99999999999E+011d, 9.99999999999E+011d)) { return false; }

            // 반품/폐기 전표인데 수량이 양수(+)
            SaleType slipType = (SaleType)Convert.ToSByte(_dtRow["slip_type"]);
            // Category decides the sign rule and which linked-quantity check applies.
            SaleTypesCategory stCategory = GMod.GetSaleTypesCategory(slipType);
            double qty = (double)_dtRow["qty"];
            // Return-category lines must be strictly negative: −2 passes, while 0 and +2 are
            // rejected.
            if (stCategory == SaleTypesCategory.ReturnCategory && qty >= 0d)
            {
                base.LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                base.LastInvalidErrMessage = string.Format("반품/폐기 자료의 수량은 음수(-)만 가능합니다.");
                return false;
            }

            // 수량이나 상품을 변경할려고 하는데 반품/폐기에 연결된 자료임
            if (_saveMode == SaveMode.ADDNEW) { }
            else if (_saveMode == SaveMode.EDIT)
            {
                // Original values exist only for an edited row. ADDNEW skips this block entirely.
                int pcodeOld = (int)_dtRow["pcode", DataRowVersion.Original];
                double qtyOld = (double)_dtRow["qty", DataRowVersion.Original];
                if ((int)_dtRow["pcode"] != pcodeOld)
                {
                    // 상품코드변경
                    if (stCategory == SaleTypesCategory.ReturnCategory)
                    {
                        base.LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                        base.LastInvalidErrMessage =
                            string.Format("반품/폐기 자료는 원전표와 연결되어 있기 때문에 상품을 변경할 수 없습니다.");
                        return false;
                    }

                    // 매출에 대해 반품자료가 등록된 경우..
                    if (this.m_bizMode == BizMode.SALE)
                    {
                        // A sale line that any other line names through origin_midx and origin_seq
                        // cannot change product.
                        string strQry = string.Format("SELECT midx, seq FROM {0} WHERE origin_midx = {1} AND origin_seq = {2}",
                            this.TABLE_NAME, _dtRow[MAST_CODE], _dtRow[DET_SEQ]);
                        DataRow drChk = this.m_db.GetDataRow(strQry);
                        if (drChk != null)
                        {
                            base.LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                            base.LastInvalidErrMessage =
                                string.Format("반품/폐기와 연결된 자료이므로 삭제 또는 수정을 할 수 없습니다.\n(반품 전표번호:{0} 순번:{1})",
                                    drChk[MAST_CODE], drChk[DET_SEQ]);
                            return false;
                        }
                    }
                }

                if (qtyOld != qty)
                {
                    // 수량변경
                    if (this.m_bizMode == BizMode.SALE && stCategory == SaleTypesCategory.ReturnCategory && qtyOld > qty)
                    {
                        System.Text.StringBuilder sbQry = new System.Text.StringBuilder();
                        sbQry.Append("SELECT d.qty, SUM(d2.qty) * -1 AS ret_qty");
                        sbQry.AppendFormat(" FROM {0} d", this.TABLE_NAME);
                        sbQry.AppendFormat(" INNER JOIN {0} d2 ON d.midx = d2.origin_midx AND d.seq = d2.origin_seq"
                            , this.TABLE_NAME);
                        // Keys come from origin_midx and origin_seq, so the query looks at the
                        // sale line this return points to.
                        sbQry.AppendFormat(" WHERE d.midx = {0} AND d.seq = {1}", _dtRow["origin_midx"], _dtRow["origin_seq"]);
                        sbQry.AppendFormat(" GROUP BY d.qty");
                        DataRow drChk = GVar.Db.GetDataRow(sbQry.ToString());
                        if (drChk != null)
                        {
                            // Example: original 10, returns −2 and −5 (ret_qty 7). Editing −5 to
                            // −6 gives 10 − 7 − 6 + 5 = 2, which passes. Editing it to −9 gives
                            // −1, which is rejected.
                            double availCount = (double)drChk["qty"] - (double)drChk["ret_qty"] + qty - qtyOld;
                            if (availCount < 0d)
                            {
                                base.LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                                base.LastInvalidErrMessage =
                                    string.Format("반품수량이 원매출건의 매출수량을 초과하였습니다.\n(한 매출건에 대해 여러건의 반품이 있을 수 있습니다.)\n\n원매출 수량: {0}\n반품 총수량: {1}",
                                        (double)drChk["qty"], ((double)drChk["ret_qty"] + (qty - qtyOld) * -1d));
                                // The returned row's table is disposed on both the reject path and
                                // the pass path.
                                drChk.Table.Dispose();
                                return false;
                            }
                            drChk.Table.Dispose();
                        }
                    }
                    else if (this.m_bizMode == BizMode.SALE && stCategory == SaleTypesCategory.SaleCategory && qtyOld > qty && qtyOld >= 0)
                    {
                        // A sale line whose quantity shrinks may not fall below what its linked
                        // returns already took back.
                        System.Text.StringBuilder sbQry = new System.Text.StringBuilder();
                        sbQry.Append("SELECT SUM(d.qty) * -1 AS ret_qty");
                        sbQry.AppendFormat(" FROM {0} d", this.TABLE_NAME);
                        sbQry.AppendFormat(" WHERE d.origin_midx = {0} AND d.origin_seq = {1}", _dtRow[MAST_CODE], _dtRow[DET_SEQ]);
                        object chkTot = GVar.Db.ExecuteScalarObject(sbQry.ToString());
                        // With no linked returns, SUM yields NULL (DBNull) and the check passes.
                        if (chkTot != null && chkTot != DBNull.Value)
                        {
                            // Example: sale cut from 10 to 4 with 5 already returned gives 4 − 5 =
                            // −1, which is rejected.
                            double availCount = qty - (double)chkTot;
                            if (availCount < 0d)
                            {
                                base.LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                                base.LastInvalidErrMessage =
                                    string.Format("매출수량이 반품수량보다 적습니다.\n먼저 연결된 반품건을 수정해야 됩니다.\n\n매출 수량: {0}\n반품 수량: {1}",
                                        qty, (double)chkTot);
                                return false;
                            }
                        }     
                    }
                }   
            }

            return true;
        }

        /// <summary>주어진 DataRow의 자료가 삭재 가능한 상태인지 검사한다.</summary>
        public override bool IsValidDelete(string _mastCode, string _detCode)
        {
            // The base check receives only the master code. Buy mode adds no link check.
            if (!base.IsValidDelete(_mastCode)) { return false; }

            // 매출에 대해 반품자료가 등록된 경우..
            if (this.m_bizMode == BizMode.SALE)
            {
                // Any sale line named by a return line's origin keys cannot be deleted. SqlNumber
                // keeps the key text numeric.
                string strQry = string.Format("SELECT midx, seq FROM {0} WHERE origin_midx = {1} AND origin_seq = {2}",
                    this.TABLE_NAME, SqlNumber(_mastCode), SqlNumber(_detCode));
                DataRow drChk = this.m_db.GetDataRow(strQry);
                if (drChk != null)
                {
                    base.LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                    base.LastInvalidErrMessage =
                        string.Format("반품과 연결된 자료이므로 삭제 또는 수정을 할 수 없습니다.\n(반품 전표번호:{0} 순번:{1})",
                            drChk[MAST_CODE], drChk[DET_SEQ]);
                    return false;
                }
            }

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // Delegates with −1 as the insert position. What that position means is decided by the
            // base class.
            return this.GetNewRow(_dtTable, -1);
        }

        public override DataRow GetNewRow(DataTable _dtTable, int _insertPos)
        {
            // Base defaults are overridden: taxno and tax_type start as DBNull, and cost_amt
            // starts at −1.
            DataRow dtRow = base.GetNewRow(_dtTable, _insertPos);
            dtRow["taxno"] = DBNull.Value;
            dtRow["tax_type"] = DBNull.Value;
            dtRow["cost_amt"] = -1;

            return dtRow;
        }

        #endregion

        #region 입출고 변경 로그 수행

        /// <summary>주어진 DataRow의 값이 DELETE된 로그파일에 기록한다.</summary>
        public bool WriteDeletedLog(DataRow _dtRowMst, DataRow _dtRowDet)
        {
            // Writes one log row with part 2 from the master and detail rows as given, including
            // the master's dealdate, ocode and ccode.
            string strQry = string.Format("INSERT INTO {0} " +
                "(part, midx, seq, dealdate, ocode, scode, ccode, pcode, qty, price, sup_amt, vat, dc, tot_amt," +
                " pc_mac, pc_ip, pc_name, app_ver, app_code" +
                ", data_created, data_creator) VALUES (",
                this.LOG_TABLE_NAME);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            this.m_db.InsertAppendN(sb, 2);       // 2:삭제시
            this.m_db.InsertAppendN(sb, _dtRowMst[MAST_CODE]);
            this.m_db.InsertAppendN(sb, _dtRowDet[DET_SEQ]);

            this.m_db.InsertAppendD(sb, _dtRowMst["dealdate"]);
            this.m_db.InsertAppendN(sb, _dtRowMst["ocode"]);

            this.m_db.InsertAppendN(sb, _dtRowDet["scode"]);
            this.m_db.InsertAppendN(sb, _dtRowMst["ccode"]);

            this.m_db.InsertAppendN(sb, _dtRowDet["pcode"]);
            this.m_db.InsertAppendN(sb, _dtRowDet["qty"]);
            this.m_db.InsertAppendN(sb, _dtRowDet["price"]);
            this.m_db.InsertAppendN(sb, _dtRowDet["sup_amt"]);
            this.m_db.InsertAppendN(sb, _dtRowDet["vat"]);
            this.m_db.InsertAppendN(sb, _dtRowDet["dc"]);
            this.m_db.InsertAppendN(sb, _dtRowDet["tot_amt"]);

            // Client machine details and app version are recorded with the row.
            this.m_db.InsertAppendA(sb, GVar.MyPC.MacAddress);
            this.m_db.InsertAppendA(sb, GVar.MyPC.ExternalIPAddress);
            this.m_db.InsertAppendA(sb, GVar.MyPC.MyComputerName);
            this.m_db.InsertAppendA(sb, GVar.AppVer);
            // The same fixed app_code value that WriteUpdatedLog writes.
            this.m_db.InsertAppendN(sb, 53);

            this.m_db.InsertAppendN(sb, "NOW()");

            // The creator is the logged-in user, not the row's data_creator.
            this.m_db.InsertAppendN(sb, GVar.LoginUser.UserCode);
            sb.Append(")");
            strQry += sb.ToString();

            // 자료저장
            if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }

            return true;
        }

        /// <summary>주어진 DataRow의 값(UPDATE시작전 자료)이 UPDATE 로그파일에 기록한다.</summary>
        public bool WriteUpdatedLog(DataRow _dtRowMst, DataRow _dtRowDet, int _newSeq = -1)
        {
            // 편집 시작후 10초 이내라면 무조건 스킵함 (전표생성 동시 변경하므로...)
            double timeN = ((DateTime)_dtRowDet["data_updated"] - (DateTime)_dtRowDet["data_created"]).TotalSeconds;
            // Skipped when the line was updated less than 10 seconds after creation and the master
            // is not modified. Example: 7 seconds apart with an unmodified master writes no log.
            // Both columns must hold DateTime or the casts throw.
            if (timeN < 10d && _dtRowMst.RowState != DataRowState.Modified) { return true; }

            // 만약 변경저장한 자료가 아니라면 로그 자료 안남김 (DataRow에 원래자료,수정자료 를 추출해서 처리)
            bool isValueChanged = false;
            // Master fields are compared Current against Original with Equals on the boxed values.
            // The first difference ends the scan.
            if (_dtRowMst.RowState == DataRowState.Modified)
            {
                string[] chkField1 = { MAST_CODE, "dealdate", "ocode", "ccode" };
                int iLoop;
                for (iLoop = 0; iLoop < chkField1.Length; iLoop++)
                {
                    if (!_dtRowMst[chkField1[iLoop], DataRowVersion.Current].Equals(
                        _dtRowMst[chkField1[iLoop], DataRowVersion.Original]))
                    {
                        isValueChanged = true;
                        break;
                    }
                }
            }

            // Detail fields are scanned only if no master field differed. Only fields that affect
            // stock or amounts are compared.
            if (isValueChanged == false && _dtRowDet.RowState == DataRowState.Modified)
            {
                string[] chkField2 = { "scode", "pcode", "qty", "price", "sup_amt", "vat", "dc", "tot_amt" };
                int iLoop;
                for (iLoop = 0; iLoop < chkField2.Length; iLoop++)
                {
                    if (!_dtRowDet[chkField2[iLoop], DataRowVersion.Current].Equals(
                        _dtRowDet[chkField2[iLoop], DataRowVersion.Original]))
                    {
                        isValueChanged = true;
                        break;
                    }
                }

            }

            // Changes to other fields, such as remarks or names, leave no log.
            if (isValueChanged == false) { return true; }   // 재고에 영향을 미치자 않는 수정이라면 이력 남기지 않음

            // 수정시작전 자료, 수정된 자료를 저장
            string strQry;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int logNo = 0;
            int seq;                    // 상품행의 순번
            string logNoCol;
            DataRowVersion drVer;
            // Two passes: pass 0 writes the Original values and pass 1 the Current values.
            for (int iLoop = 0; iLoop < 2; iLoop++)
            {
                if (iLoop == 0)
                {
                    drVer = DataRowVersion.Original;
                    logNoCol = string.Empty;
                    seq = (int)_dtRowDet[DET_SEQ];
                }
                else
                {
                    drVer = DataRowVersion.Current;
                    logNoCol = "logno, ";
                    // _newSeq lets a caller log the after-row under a different sequence than the
                    // row's own seq.
                    if (_newSeq == -1) { seq = (int)_dtRowDet[DET_SEQ]; } // 수정
                    else { seq = _newSeq; } // 신규
                }

                strQry = string.Format("INSERT INTO {0} " +
                    "({1}part, midx, seq, dealdate, ocode, scode, ccode, pcode, qty, price, sup_amt, vat, dc, tot_amt," +
                    " pc_mac, pc_ip, pc_name, app_ver, app_code" +
                    ", data_created, data_creator) VALUES (",
                    this.LOG_TABLE_NAME, logNoCol);

                // 첫번째 INSERT는 logno 필드가 AI(AutoIncrement) 필드이므로 값을 기술 안함.
                if (iLoop == 1)
                {
                    // The id taken from the first insert is written into the second row's logno,
                    // so both rows of the pair share it.
                    this.m_db.InsertAppendN(sb, logNo);
                }

                // part takes the loop index, matching the before/after comment.
                this.m_db.InsertAppendN(sb, iLoop);      // 0:수정전, 1:수정후
                this.m_db.InsertAppendN(sb, _dtRowMst[MAST_CODE, drVer]);
                this.m_db.InsertAppendN(sb, seq);

                this.m_db.InsertAppendD(sb, _dtRowMst["dealdate", drVer]);
                // ocode is read without a version, so both rows carry its current value.
                this.m_db.InsertAppendN(sb, _dtRowMst["ocode"]);    // 입출고/재고수량 조정이 가능 하게 입출고 사업장코드는 변경불가임..

                this.m_db.InsertAppendN(sb, _dtRowDet["scode", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowMst["ccode", drVer]);

                this.m_db.InsertAppendN(sb, _dtRowDet["pcode", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowDet["qty", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowDet["price", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowDet["sup_amt", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowDet["vat", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowDet["dc", drVer]);
                this.m_db.InsertAppendN(sb, _dtRowDet["tot_amt", drVer]);

                if (iLoop == 0)
                {
                    // The before-row leaves the PC and version columns as empty text. Only the
                    // after-row records the machine.
                    this.m_db.InsertAppendA(sb, "");
                    this.m_db.InsertAppendA(sb, "");
                    this.m_db.InsertAppendA(sb, "");
                    this.m_db.InsertAppendA(sb, "");
                }
                else
                {
                    this.m_db.InsertAppendA(sb, GVar.MyPC.MacAddress);
                    this.m_db.InsertAppendA(sb, GVar.MyPC.ExternalIPAddress);
                    this.m_db.InsertAppendA(sb, GVar.MyPC.MyComputerName);
                    this.m_db.InsertAppendA(sb, GVar.AppVer);
                }
                this.m_db.InsertAppendN(sb, 53);

                this.m_db.InsertAppendN(sb, "NOW()");

                this.m_db.InsertAppendN(sb, GVar.LoginUser.UserCode);
                sb.Append(")");

                strQry += sb.ToString();

                // 자료저장
                if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }

                // GetLastInsertID must be read right after the first insert, before any other
                // insert on this connection.
                if (iLoop == 0) { logNo = this.m_db.GetLastInsertID(); }
                // The builder is cleared for the second pass. strQry is rebuilt at the top of each
                // pass.
                sb.Clear();
            }

            return true;
        }

        /// <summary>포인트 갱신 (기존 자료에 대한 마지막 포인트 갱신만 함)</summary>
        private bool UpdateRowPoint(DataRow _dtRowMst, DataRow _dtRowDet)
        {
            // Writes savepoint and data_updater from the detail row. The key is the master's midx
            // with the detail's seq, so the two rows must belong together.
            string strQry;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Only these two columns change; the rest of the stored line is untouched.
            strQry = string.Format("UPDATE {0} SET ", this.TABLE_NAME);
            this.m_db.UpdateAppendN(sb, _dtRowDet, "savepoint");
            this.m_db.UpdateAppendN(sb, _dtRowDet, "data_updater");

            sb.AppendFormat(" WHERE {0}={1} AND {2}={3}", KeyField, _dtRowMst[KeyField], KeyField2, _dtRowDet[KeyField2]);
            strQry += sb.ToString();

            // 자료저장
            if (this.m_db.ExecuteNonQuery(strQry) <= 0) { return false; }

            // 오류시 취소(Undo)를 위해 DataRow의 Edit작업을 끝냄
            _dtRowDet["data_updated"] = DateTime.Now;
            // Accepting makes savepoint part of the row's Original values. The caller has usually
            // just accepted the row, so this closes the small point edit.
            _dtRowDet.AcceptChanges();

            return true;
        }
        #endregion
    }
}
