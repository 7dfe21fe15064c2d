/*
 * Saves detail lines of an account book entry into accountbook_d and keeps rows that depend on
 * them in step. Insert, update and delete first validate the row unless the caller says this was
 * already done, then write the line with SQL built from the DataRow. A payment voucher or deposit
 * slip line has a companion row at seq plus one, with account 10100, is_cash_side set and the
 * line's amounts in swapped columns; that row is inserted, updated or deleted along with the line.
 * When a Debit or Credit line changes in a way that can affect amounts, CalcCashAmount recomputes
 * cash_amt across the whole master entry.
 */
using MjLib;
using MjLib.DB;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace J3Main.DbObject
{
    /// <summary>
    /// Handles detail lines, each located by the master key midx plus seq; InsertRow, UpdateRow and
    /// DeleteRow are the entry points, and the private helpers run only after the line's own SQL
    /// has succeeded.
    /// </summary>
    class AccountBookDetTable:TableBase
    {
        private const string TABLE_NAME = "accountbook_d";   //이 테이블 클래스에서 처리할 테이블명
        private const string MST_TABLE_NAME = "accountbook_m";   //마스터 테이블의 이름
        private const string MAST_CODE = "midx";             //마스터 키필드 이름
        /// <summary>
        /// Automatically assigned values are made odd so that seq+1 stays free for a companion row.
        /// </summary>
        private const string DET_SEQ = "seq";//코드값 자동 부여 필드 이름

        public AccountBookDetTable(Database _db)
            :base(_db, TABLE_NAME, MAST_CODE, true, DET_SEQ, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            // Passing true skips validation for callers that already ran IsValidInput; on failure,
            // this class's checks record the reason in the LastInvalidErr properties.
            if( !_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow) )
            {
                return false;
            }

            AccountBookType slipType = (AccountBookType)Convert.ToSByte(_dtRow["slip_type"]);

            // The debit amount on a payment voucher, the credit amount on a deposit slip,
            // otherwise 0; a null amount also gives 0. Debit and Credit lines get their real
            // cash_amt later from CalcCashAmount.
            double cashAmount = 0;

            switch (slipType)
            {
                case AccountBookType.PaymentVoucher:
                    if( _dtRow["dr_amt"] != DBNull.Value )
                        cashAmount = (double)_dtRow["dr_amt"];
                    break;

                case AccountBookType.DepositSlip:
                    if (_dtRow["cr_amt"] != DBNull.Value)
                        cashAmount = (double)_dtRow["cr_amt"];
                    break;

                case AccountBookType.Debit:
                case AccountBookType.Credit:
                    cashAmount = 0;
                    break;
            }

            int detSeq;

            // A seq of 0 means none is assigned yet; a non-zero seq supplied by the caller is used
            // unchanged, even if it is even.
            if ((int)_dtRow[DET_SEQ] == 0)
            {
                detSeq = GetNewDtlSeq(_dtRow, "", "");

                if (detSeq <= 0)
                    return false;

                // Forcing an odd number leaves the next value for the companion row: a returned 4
                // becomes 5, with the companion at 6, while a returned 7 stays 7, with the
                // companion at 8.
                if (detSeq % 2 == 0)
                    detSeq++;
            }
            else
            {
                detSeq = (int)_dtRow[DET_SEQ];
            }

            StringBuilder sbQuery = new StringBuilder();
            string fstQuery = "INSERT INTO accountbook_d (midx, seq, slip_type, account_code, ac_ccode, brief_no, brief_cont"
                            + ", dr_amt, cr_amt, input_type, cash_amt, charge_code, dept_code, billnote_code, data_created, data_creator, data_updater) VALUES (";

            // The values must stay in the same order as the column list above; adding a column
            // means adding its value at the same position.
            m_db.InsertAppendN(sbQuery, _dtRow[MAST_CODE]);
            m_db.InsertAppendN(sbQuery, detSeq);
            m_db.InsertAppendN(sbQuery, _dtRow["slip_type"]);
            m_db.InsertAppendA(sbQuery, _dtRow["account_code"]);
            m_db.InsertAppendA(sbQuery, _dtRow["ac_ccode"]);
            m_db.InsertAppendN(sbQuery, _dtRow["brief_no"]);
            m_db.InsertAppendA(sbQuery, _dtRow["brief_cont"]);
            m_db.InsertAppendN(sbQuery, _dtRow["dr_amt"]);
            m_db.InsertAppendN(sbQuery, _dtRow["cr_amt"]);
            m_db.InsertAppendN(sbQuery, _dtRow["input_type"]);
            m_db.InsertAppendN(sbQuery, cashAmount);
            m_db.InsertAppendN(sbQuery, _dtRow["charge_code"]);
            m_db.InsertAppendN(sbQuery, _dtRow["dept_code"]);
            m_db.InsertAppendA(sbQuery, _dtRow["billnote_code"]);
            m_db.InsertAppendN(sbQuery, "NOW()");
            m_db.InsertAppendN(sbQuery, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbQuery, _dtRow["data_updater"]);

            sbQuery.Append(")");

            string strQuery = fstQuery + sbQuery.ToString();

            // Zero affected rows counts as failure here, whereas the companion-row update and
            // delete fail only on a negative count.
            if ( m_db.ExecuteNonQuery(strQuery) <= 0 )
            {
                return false;
            }

            // The assigned seq is written back before InsertCashAccount runs, because that method
            // takes the companion seq from the row.
            _dtRow[KeyField2] = detSeq;

            // The timestamps come from the local clock and are not read back, so they can differ
            // slightly from the NOW() value stored in the database.
            DateTime now = DateTime.Now;
            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;
            // Accepting changes turns the saved values into the Original version that UpdateRow
            // later compares against.
            _dtRow.AcceptChanges();

            //전표구분이 입금이거나 출금일 경우 현금계정 insert 처리
            if( slipType == AccountBookType.PaymentVoucher || slipType == AccountBookType.DepositSlip )
            {
                // The helper's result is not checked, so InsertRow returns true even if the
                // companion insert fails.
                InsertCashAccount(_dtRow);
            }
            else if( slipType == AccountBookType.Debit || slipType == AccountBookType.Credit )
            {
                // A new Debit or Credit line can shift the grouping, so cash_amt is recomputed for
                // every line of the master entry.
                CalcCashAmount((int)_dtRow[KeyField]);
            }

            return true;
        }

        /// <summary>
        /// Inserts the companion row with dr and cr swapped; for example, a payment voucher with
        /// dr_amt 50000 and a null cr_amt gives a companion with cr_amt 50000 and a null dr_amt.
        /// cash_amt, charge_code, dept_code and billnote_code are not written for it.
        /// </summary>
        private bool InsertCashAccount(DataRow _dtRow)
        {
            int cashSeq = (int)_dtRow[DET_SEQ] + 1;

            string strQuery;
            StringBuilder sbQuery = new StringBuilder();
            strQuery = "INSERT INTO accountbook_d (midx, seq, slip_type, account_code, ac_ccode, brief_no, brief_cont"
                     + ", dr_amt, cr_amt, is_cash_side, data_created, data_creator, data_updater) VALUES (";

            m_db.InsertAppendN(sbQuery, _dtRow[MAST_CODE]);
            m_db.InsertAppendN(sbQuery, cashSeq);
            m_db.InsertAppendN(sbQuery, _dtRow["slip_type"]);
            m_db.InsertAppendA(sbQuery, "10100");
            m_db.InsertAppendA(sbQuery, _dtRow["ac_ccode"]);
            m_db.InsertAppendN(sbQuery, _dtRow["brief_no"]);
            m_db.InsertAppendA(sbQuery, _dtRow["brief_cont"]);
            m_db.InsertAppendN(sbQuery, _dtRow["cr_amt"]);
            m_db.InsertAppendN(sbQuery, _dtRow["dr_amt"]);
            m_db.InsertAppendN(sbQuery, 1);
            m_db.InsertAppendN(sbQuery, "NOW()");
            m_db.InsertAppendN(sbQuery, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbQuery, _dtRow["data_updater"]);

            sbQuery.Append(")");

            strQuery += sbQuery.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
            {
                return false;
            }

            return true;
        }
       
        /// <summary>
        /// Updates a line, then works out from the old and new slip types whether the companion row
        /// must be updated, inserted or deleted, and whether cash_amt needs recomputing.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, object _parm, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            //거래구분 가져오기
            AccountBookType slipTypeOrg = (AccountBookType)Convert.ToSByte(_dtRow["slip_type", DataRowVersion.Original]);
            AccountBookType slipTypeCur = (AccountBookType)Convert.ToSByte(_dtRow["slip_type"]);

            AccountDrCrType acntDrCrOrg = GMod.GetAcntDrCr(slipTypeOrg);
            AccountDrCrType acntDrCrCur = GMod.GetAcntDrCr(slipTypeCur);

            // The original values are read before the swap and before AcceptChanges overwrites the
            // Original version; they decide later whether CalcCashAmount must run.
            string accountCodeOrg = _dtRow["account_code", DataRowVersion.Original].ToString();
            double drAmtOrg = _dtRow["dr_amt", DataRowVersion.Original] == DBNull.Value ? 0 : (double)_dtRow["dr_amt", DataRowVersion.Original];
            double crAmtOrg = _dtRow["cr_amt", DataRowVersion.Original] == DBNull.Value ? 0 : (double)_dtRow["cr_amt", DataRowVersion.Original];

            //[변경] 수정전의 차대구분과 수정후의 차대구분이 다른 경우 차변과 대변을 서로 바꿔줌
            if (slipTypeOrg != slipTypeCur && acntDrCrOrg != acntDrCrCur)
            {
                // The amount moves to the other column when the new slip type falls on the other
                // side; for example, dr_amt 30000 with a null cr_amt becomes cr_amt 30000 with a
                // null dr_amt.
                object temp;

                temp = _dtRow["dr_amt"];
                _dtRow["dr_amt"] = _dtRow["cr_amt"];
                _dtRow["cr_amt"] = temp;
            }

            // Same rule as in InsertRow, applied after any swap, so it uses the amount in its new
            // column.
            double cashAmount = 0;

            switch (slipTypeCur)
            {
                case AccountBookType.PaymentVoucher:
                    if (_dtRow["dr_amt"] != DBNull.Value)
                        cashAmount = (double)_dtRow["dr_amt"];
                    break;

                case AccountBookType.DepositSlip:
                    if (_dtRow["cr_amt"] != DBNull.Value)
                        cashAmount = (double)_dtRow["cr_amt"];
                    break;

                case AccountBookType.Debit:
                case AccountBookType.Credit:
                    cashAmount = 0;
                    break;
            }

            StringBuilder sbQuery = new StringBuilder();
            string strQuery = "UPDATE accountbook_d SET ";

            m_db.UpdateAppendN(sbQuery, _dtRow, "slip_type");
            m_db.UpdateAppendA(sbQuery, _dtRow, "account_code");
            m_db.UpdateAppendA(sbQuery, _dtRow, "ac_ccode");
            m_db.UpdateAppendN(sbQuery, _dtRow, "brief_no");
            m_db.UpdateAppendA(sbQuery, _dtRow, "brief_cont");
            m_db.UpdateAppendN(sbQuery, _dtRow, "dr_amt");
            m_db.UpdateAppendN(sbQuery, _dtRow, "cr_amt");
            m_db.UpdateAppendN(sbQuery, "cash_amt", cashAmount);
            m_db.UpdateAppendN(sbQuery, _dtRow, "charge_code");
            m_db.UpdateAppendN(sbQuery, _dtRow, "dept_code");
            m_db.UpdateAppendA(sbQuery, _dtRow, "billnote_code");
            m_db.UpdateAppendN(sbQuery, _dtRow, "data_updater");

            
            // The key values are taken from the current row, so a key edited in the row would
            // target a different line.
            sbQuery.AppendFormat(" WHERE {0}={1} AND {2}={3}", KeyField, _dtRow[KeyField], KeyField2, _dtRow[KeyField2]);
            

            strQuery += sbQuery.ToString();

            if ( m_db.ExecuteNonQuery(strQuery) <= 0 )
            {
                return false;
            }

            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            // These values are read after the swap, so a swap alone counts as an amount change in
            // the check below.
            string accountCodeCur = _dtRow["account_code"].ToString();
            double drAmtCur = _dtRow["dr_amt"] == DBNull.Value ? 0 : (double)_dtRow["dr_amt"];
            double crAmtCur = _dtRow["cr_amt"] == DBNull.Value ? 0 : (double)_dtRow["cr_amt"];

            // The same cash type means the existing companion is refreshed. Cash to cash updates
            // it in place, Debit or Credit to cash creates it, and cash to Debit or Credit removes
            // it. Debit to Credit and the reverse leave companion rows alone.
            if( slipTypeOrg == slipTypeCur )
            {
                //전표구분 변경이 없는 경우
                if( slipTypeCur == AccountBookType.PaymentVoucher || slipTypeCur == AccountBookType.DepositSlip )
                    UpdateCashAccount(_dtRow);
            }
            else
            {
                if ((slipTypeOrg == AccountBookType.PaymentVoucher || slipTypeOrg == AccountBookType.DepositSlip) && 
                    (slipTypeCur == AccountBookType.PaymentVoucher || slipTypeCur == AccountBookType.DepositSlip))   //입금 ↔ 출금
                {
                    UpdateCashAccount(_dtRow);
                }
                else if ((slipTypeOrg == AccountBookType.Debit || slipTypeOrg == AccountBookType.Credit) && 
                        (slipTypeCur == AccountBookType.PaymentVoucher || slipTypeCur == AccountBookType.DepositSlip))        //일반 => 입금 or 출금
                {
                    // seq is never changed by UpdateRow, so the new companion lands at this line's
                    // seq+1.
                    InsertCashAccount(_dtRow);
                }
                else if ((slipTypeOrg == AccountBookType.PaymentVoucher || slipTypeOrg == AccountBookType.DepositSlip) && 
                        (slipTypeCur == AccountBookType.Debit || slipTypeCur == AccountBookType.Credit)) //입금 or 출금 => 일반
                {
                    DeleteCashAccount((int)_dtRow[KeyField], (int)_dtRow[KeyField2]);
                }
            }

            //거래구분이 일반일 경우 현금금액 계산처리
            if ( (slipTypeOrg == AccountBookType.Debit || slipTypeOrg == AccountBookType.Credit) ||
                 (slipTypeCur == AccountBookType.Debit || slipTypeCur == AccountBookType.Credit) )
            {
                // Only a change to slip type, account or amount triggers the recompute; for
                // example, editing just brief_cont on a Debit line does not.
                if (slipTypeOrg != slipTypeCur || accountCodeOrg != accountCodeCur || drAmtOrg != drAmtCur || crAmtOrg != crAmtCur)
                {
                    CalcCashAmount((int)_dtRow[KeyField]);
                }
            }

            return true;
        }

        /// <summary>
        /// Refreshes the companion row from the line with dr and cr swapped; account_code is not
        /// set, so it keeps 10100. Matching no row still returns true.
        /// </summary>
        private bool UpdateCashAccount(DataRow _dtRow)
        {
            int cashSeq = (int)_dtRow[KeyField2] + 1;

            string strQuery;
            StringBuilder sbQuery = new StringBuilder();
            strQuery = "UPDATE accountbook_d SET ";

            m_db.UpdateAppendN(sbQuery, _dtRow, "slip_type");
            m_db.UpdateAppendA(sbQuery, _dtRow, "ac_ccode");
            m_db.UpdateAppendN(sbQuery, _dtRow, "brief_no");
            m_db.UpdateAppendA(sbQuery, _dtRow, "brief_cont");
            m_db.UpdateAppendN(sbQuery, "dr_amt", _dtRow["cr_amt"]);
            m_db.UpdateAppendN(sbQuery, "cr_amt", _dtRow["dr_amt"]);
            m_db.UpdateAppendN(sbQuery, _dtRow, "data_updater");

            // The is_cash_side filter keeps a detail line that happens to sit at seq+1 from being
            // overwritten.
            sbQuery.AppendFormat(" WHERE midx={0} AND seq={1} AND is_cash_side=true", _dtRow[KeyField], cashSeq);

            strQuery += sbQuery.ToString();

            if( m_db.ExecuteNonQuery(strQuery) < 0 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes only the is_cash_side row at seq+1; finding no such row is not an error.
        /// </summary>
        private bool DeleteCashAccount(int _midx, int _seq)
        {
            int cashSeq = _seq + 1;

            string strQuery;
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("DELETE FROM accountbook_d");
            sbQuery.AppendFormat(" WHERE midx={0} AND seq={1} AND is_cash_side=true", _midx, cashSeq);

            strQuery = sbQuery.ToString();

            if (m_db.ExecuteNonQuery(strQuery) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes cash_amt for the slip_type 3 and 4 lines of one master entry, spreading each
        /// group's 10100 amounts over that group's other lines. Reads and writes go through GVar.Db
        /// rather than this table's m_db.
        /// </summary>
        private void CalcCashAmount(int _midx)
        {
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("SELECT seq, slip_type, account_code, dr_amt, cr_amt, cash_amt");    
            sbQuery.Append(" FROM accountbook_d");                              
            sbQuery.AppendFormat(" WHERE midx = {0}", _midx);
            sbQuery.Append(" AND slip_type IN (3, 4)");
            // Lines whose debit and credit are both null or zero are left out, so they neither
            // form groups nor get their cash_amt rewritten.
            sbQuery.Append(" AND IIF(ISNULL(dr_amt), 0, dr_amt) + IIF(ISNULL(cr_amt), 0, cr_amt) <> 0");
            sbQuery.Append(" ORDER BY seq");

            //차/대변에 둘 다 금액이 없는 경우 처리에서 제외합니다.

            DataTable dtAcntBookDet = GVar.Db.GetDataTable(sbQuery.ToString(), true, false);

            // If no line qualifies, nothing is reset, and old cash_amt values stay as they were.
            if (dtAcntBookDet == null || dtAcntBookDet.Rows.Count == 0)
            {
                return;
            }

            DataRow[] findCashRows = dtAcntBookDet.Select("account_code = '10100'");

            // Without any 10100 line there is nothing to spread, so every slip_type 3 and 4 line
            // of the entry is set to 0.
            if (findCashRows.Length == 0)
            {
                sbQuery.Clear();
                sbQuery.Append("UPDATE accountbook_d");
                sbQuery.Append(" SET cash_amt = 0");
                sbQuery.AppendFormat(" WHERE midx = {0}", _midx);
                sbQuery.Append(" AND slip_type IN (3, 4)");
                GVar.Db.ExecuteNonQuery(sbQuery.ToString());
                
                dtAcntBookDet.Dispose();

                return;
            }

            // In seq order, a new group starts whenever the running debit and credit totals are
            // equal. Example: A dr 100, B cr 60, C cr 40, D dr 50, E cr 50 gives A, B and C group
            // 1 (totals reach 100/100), then D and E group 2. If a group never balances, every
            // later line joins it.
            dtAcntBookDet.Columns.Add("grp_no", typeof(int));

            double drSum = 0;
            double crSum = 0;
            int grpCount = 0;

            foreach ( DataRow _dr in dtAcntBookDet.Rows )
            {
                // The totals are doubles compared with exact equality, so amounts that sum
                // inexactly do not close a group.
                if ( drSum == crSum )
                {
                    grpCount++;
                }

                _dr["grp_no"] = grpCount;

                drSum += _dr["dr_amt"] == DBNull.Value ? 0 : (double)_dr["dr_amt"];
                crSum += _dr["cr_amt"] == DBNull.Value ? 0 : (double)_dr["cr_amt"];
            }

            //차변과 대변을 비교해서 작은 값을 구함
            for (int i = 1; i <= grpCount; i++)
            {
                // In pass 0, the debit total of a group's 10100 Debit lines is spread over its
                // other Credit lines. In pass 1, the credit total of its 10100 Credit lines is
                // spread over its other Debit lines.
                for (int j = 0; j <= 1; j++)
                {
                    string drcrCol, crdrCol;
                    int slipType1, slipType2;

                    if ( j == 0)
                    {
                        drcrCol = "dr_amt";
                        crdrCol = "cr_amt";
                        slipType1 = (int)AccountBookType.Debit;
                        slipType2 = (int)AccountBookType.Credit;
                    }
                    else
                    {
                        drcrCol = "cr_amt";
                        crdrCol = "dr_amt";
                        slipType1 = (int)AccountBookType.Credit;
                        slipType2 = (int)AccountBookType.Debit;
                    }

                    //grp_no = i 인 상대계정 '10100' 입력금액의 SUM
                    Object oAmt = dtAcntBookDet.Compute(string.Format("SUM({0})", drcrCol)
                                                    , string.Format("grp_no = {0} AND slip_type = {1} AND account_code = '10100'", i, slipType1));
                    // jaAmt is the 10100 total for this group and pass; with no matching line,
                    // Compute yields DBNull, which becomes 0.
                    double jaAmt;

                    if (oAmt == DBNull.Value)
                        jaAmt = 0;
                    else
                        jaAmt = (double)oAmt;

                    // Only non-10100 lines on the opposite slip type receive cash_amt; the 10100
                    // lines' own cash_amt is never written here.
                    DataRow[] nonCashRows = dtAcntBookDet.Select(string.Format("grp_no = {0} AND slip_type = {1} AND account_code <> '10100'", i, slipType2));

                    // The rows are taken in the order Select returns them, each given the smaller
                    // of its amount and what remains. Example: a 10100 total of 100 with credit
                    // lines of 60 and 70 gives 60, then 40, and any further lines get 0.
                    double rem = jaAmt;

                    foreach (DataRow _dr in nonCashRows)
                    {
                        double cashAmt;

                        if (rem <= 0)
                        {
                            cashAmt = 0;
                        }
                        else
                        {
                            double cr = _dr[crdrCol] == DBNull.Value ? 0 : (double)_dr[crdrCol];

                            if (cr <= rem)
                            {
                                cashAmt = cr;
                            }
                            else
                            {
                                cashAmt = rem;
                            }

                            rem -= cashAmt;
                        }

                        // Only changed values are written back. The cast assumes cash_amt is not
                        // null for the lines selected.
                        if ((double)_dr["cash_amt"] != cashAmt )
                        {
                            _dr["cash_amt"] = cashAmt;
                            _dr.AcceptChanges();

                            sbQuery.Clear();
                            sbQuery.Append("UPDATE accountbook_d");
                            sbQuery.AppendFormat(" SET cash_amt = {0}", cashAmt);
                            sbQuery.AppendFormat(" WHERE midx = {0} AND seq = {1}", _midx, _dr[DET_SEQ]);
                            
                            GVar.Db.ExecuteNonQuery(sbQuery.ToString());
                        }
                    }
                }
            }

            // The early return for a missing 10100 line disposes the table too, so both exits
            // release it.
            dtAcntBookDet.Dispose();
        }

        /// <summary>
        /// The slip type is read before the delete, because afterwards there is no row left to tell
        /// whether a companion or a recompute is needed.
        /// </summary>
        public override bool DeleteRow(string _mastCode, string _detSeq, bool _isCheckedValidity = false)
        {
            //제약조건 체크
            if (!_isCheckedValidity && !IsValidDelete(_mastCode, _detSeq))
            {
                return false;
            }

            //전표구분
            AccountBookType slipType = AccountBookType.None;

            // If either key fails to parse, slipType stays None, and the delete then runs with no
            // follow-up work.
            int midx, seq;
            if (int.TryParse(_mastCode, out midx) && int.TryParse(_detSeq, out seq))
            {
                StringBuilder sbQuery = new StringBuilder();
                sbQuery.Append("SELECT slip_type");
                sbQuery.AppendFormat(" FROM {0}", TableName);
                sbQuery.AppendFormat(" WHERE midx = {0} AND seq = {1}", midx, seq);

                DataRow dtRow = m_db.GetDataRow(sbQuery.ToString());

                if (dtRow != null)
                {
                    slipType = (AccountBookType)Convert.ToSByte(dtRow["slip_type"]);
                }
            }
                
            // Failure is reported to the user with a message box here, not only by the return
            // value.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _mastCode, KeyField2, _detSeq) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            if( slipType == AccountBookType.PaymentVoucher || slipType == AccountBookType.DepositSlip )
            {
                // slipType can only be a cash type when both keys parsed above, so Int32.Parse
                // cannot throw here.
                DeleteCashAccount(Int32.Parse(_mastCode), Int32.Parse(_detSeq));
            }
            else if( slipType == AccountBookType.Debit || slipType == AccountBookType.Credit )
            {
                // Removing a Debit or Credit line changes the group totals, so the whole entry's
                // cash_amt is recomputed.
                CalcCashAmount(Int32.Parse(_mastCode));
            }

            return true;
        }

        /// <summary>
        /// 추가, 수정시 유효성 체크해주는 함수 (옵셥)
        /// 필수입력 체크는 자동으로 되며, 그 이외 제약사항에 대해서 체크해주면 된다.
        /// (예 : 외래키에 해당하는 자식 정보가 있는지 등)
        /// </summary>
        /// <param name="_saveMode"></param>
        /// <param name="_dtRow"></param>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // The base checks run first; only when they pass are the checks specific to this table
            // applied.
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            AccountBookType slipType = (AccountBookType)Convert.ToSByte(_dtRow["slip_type"]);

            // A payment voucher or deposit slip may not use account 10100 itself, since that
            // account is given to its companion row. This check runs before the required-field
            // check on account_code.
            if (slipType == AccountBookType.PaymentVoucher || slipType == AccountBookType.DepositSlip)
            {
                if (_dtRow["account_code"].ToString() == "10100")
                {
                    LastInvalidErrCode = InvalidErrorType.BUSINESS_RULE_ERR;
                    LastInvalidErrMessage = "입금, 출금전표는 [현금]계정과목을 사용할 수 없습니다.";
                    LastInvalidErrField = "account_code";
                    return false;
                }
            }

            if (!IsValidCaseRequired("계정과목코드", "account_code", _dtRow))
            {
                return false;
            }

            // brief_cont is limited to 100 characters.
            if (!IsValidCaseMaxLength("적요", "brief_cont", _dtRow, 100))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제시 유효성 체크 해주는 함수 (옵션)
        /// (예 : 자식 정보가 있을 시 부모 정보를 지우지 않게 하는 등)
        /// </summary>
        /// <param name="_mastCode"> 삭제할 행의 키값</param>
        public override bool IsValidDelete(string _mastCode, string _detCode)
        {
            // Always returns true, so the validity check in DeleteRow never blocks a delete.
            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // New lines start as payment vouchers, with no amounts or optional codes, so the
            // DBNull checks in InsertRow fall through to 0 until values are entered.
            DataRow row = base.GetNewRow(_dtTable);

            row["ac_ccode"] = DBNull.Value;
            row["brief_no"] = DBNull.Value;
            row["slip_type"] = AccountBookType.PaymentVoucher;
            row["dr_amt"] = DBNull.Value;
            row["cr_amt"] = DBNull.Value;
            row["billnote_code"] = DBNull.Value;

            return row;
        }
    }
}
