/*
 * Reads and writes voucher headers in accountbook_m. Their lines live in accountbook_d, joined on
 * midx, and the static methods derive ledger figures from both tables. Instance methods build SQL
 * text through m_db's appenders and run it. They then copy the new key and local timestamps back
 * into the DataRow and accept its changes, so each saved row ends up Unchanged. The static queries
 * sum accountbook_d amounts for one ocode and add the previous year's closing amounts from
 * account_yearly_bs. AddMonthlyAccount and AddDailyAccount group consecutive rows of an already
 * loaded DataTable by date text and insert subtotal and running-total rows into it.
 */
using MjLib.DB;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace J3Main.DbObject
{
    class AccountBookMstTable : TableBase
    {
        #region Constructors
        const string TABLE_NAME = "accountbook_m";

        /// <summary>
        /// Detail table whose rows carry the master's midx; DeleteRow, DeleteEmptyMaster and
        /// DeleteDetails all match on that column.
        /// </summary>
        const string TABLE_DET_NAME = "accountbook_d";

        /// <summary>
        /// Key of the master table and also the column that detail rows use to point at their
        /// master.
        /// </summary>
        const string CODE_FIELD = "midx";

        public AccountBookMstTable(MjLib.DB.Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Skips validation when the caller passes true after running IsValidInput itself.
        /// data_created gets the text NOW() in place of a row value, and data_updated is left out
        /// of the column list. Afterwards both are set on the row from the client clock, so the row
        /// can differ slightly from what was stored. Returns false without touching the row when
        /// nothing is inserted.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            { return false; }

            // These casts need dealdate to hold a DateTime and ocode a boxed int; a DBNull in
            // either throws InvalidCastException before any SQL runs.
            DateTime dealDate = (DateTime) _dtRow["dealdate"];
            int ocode = (int) _dtRow["ocode"];

            string cmdText;
            StringBuilder builder = new StringBuilder();

            cmdText = "INSERT INTO accountbook_m (dealdate, ocode, input_type, remarks, data_created, data_creator, data_updater) VALUES (";

            m_db.InsertAppendD(builder, _dtRow["dealdate"]);
            m_db.InsertAppendN(builder, _dtRow["ocode"]);
            m_db.InsertAppendN(builder, _dtRow["input_type"]);
            m_db.InsertAppendA(builder, _dtRow["remarks"]);
            m_db.InsertAppendN(builder, "NOW()");
            m_db.InsertAppendN(builder, _dtRow["data_creator"]);
            m_db.InsertAppendN(builder, _dtRow["data_updater"]);
            builder.Append(")");

            cmdText += builder.ToString();

            if (m_db.ExecuteNonQuery(cmdText) <= 0)
            { return false; }

            // Must follow the insert directly so the generated midx it returns belongs to this
            // row.
            int lastId = m_db.GetLastInsertID();

            // Writing the key back lets later UpdateRow or DeleteRow calls on this same row target
            // the new record.
            _dtRow[KeyField] = lastId;

            DateTime now = DateTime.Now;

            _dtRow["data_created"] = now;
            _dtRow["data_updated"] = now;

            // Marks the row Unchanged, so its RowState no longer reports the insert as pending.
            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Writes only dealdate, ocode, remarks and data_updater, matched on midx; input_type and
        /// the creation fields keep their stored values. Returns false when no row matches, for
        /// example when that midx no longer exists.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            { return false; }

            string cmdText;
            StringBuilder builder = new StringBuilder();

            cmdText = "UPDATE accountbook_m SET ";
            //다른 필드는 Update 불가
            m_db.UpdateAppendD(builder, _dtRow, "dealdate");
            m_db.UpdateAppendN(builder, _dtRow, "ocode");
            m_db.UpdateAppendA(builder, _dtRow, "remarks");
            m_db.UpdateAppendN(builder, _dtRow, "data_updater");

            // The key value is formatted straight into the WHERE clause, so midx must already be
            // filled in, as InsertRow does after its insert.
            builder.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);

            cmdText += builder.ToString();

            if (m_db.ExecuteNonQuery(cmdText) <= 0)
            { return false; }

            // The statement does not write data_updated, so only the in-memory row shows the new
            // time.
            _dtRow["data_updated"] = DateTime.Now;

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Updates one column plus data_updater after validating the whole row. dealdate goes
        /// through UpdateAppendD, the name data_updated passes the text NOW() for that column, and
        /// any other name goes through UpdateAppendA. Example: UpdateField(row, "remarks") with
        /// midx 7 builds UPDATE accountbook_m SET remarks ..., data_updater ... WHERE midx=7.
        /// </summary>
        public bool UpdateField(DataRow _dtRow, string _fieldName, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            { return false; }

            string cmdText;
            StringBuilder builder = new StringBuilder();

            cmdText = string.Format("UPDATE {0} SET ", TABLE_NAME);

            //다른 필드는 Update 불가
            switch (_fieldName)
            {
                case "dealdate":
                    m_db.UpdateAppendD(builder, _dtRow, _fieldName);
                    break;
                case "data_updated":
                    // To Set a Field to Now()
                    m_db.UpdateAppendN(builder, "data_updated", "NOW()");
                    break;
                // Any other name reaches UpdateAppendA as given, so callers must pass a real
                // column of accountbook_m.
                default:
                    m_db.UpdateAppendA(builder, _dtRow, _fieldName);
                    break;
            }

            m_db.UpdateAppendN(builder, _dtRow, "data_updater");

            builder.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);

            cmdText += builder.ToString();

            if (m_db.ExecuteNonQuery(cmdText) <= 0)
            { return false; }
            // When data_updated itself was the target, the row keeps its old value, because the
            // database used NOW() and nothing here reads that value back.
            if (_fieldName != "data_updated")
            {
                //갱신이 된 이후에는 반드시 변경이 되었음이 보이도록 한다.
                _dtRow["data_updated"] = DateTime.Now;
            }

            _dtRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// _code is the midx as text and goes into both deletes. Detail rows are removed first, and
        /// that statement's count is not checked, so a voucher with no lines still reaches the
        /// master delete. Only a zero count from the master delete calls ShowDeleteFail and returns
        /// false.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
            { return false; }

            //자식 레코드를 말소
            m_db.ExecuteDeleteN(TABLE_DET_NAME, CODE_FIELD, _code);

            //자신을 말소한다.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                ShowDeleteFail();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs TableBase's checks first, then requires dealdate and caps remarks at 100. The first
        /// argument of each check is the label it is given for that field.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            { return false; }

            if (!IsValidCaseRequired("전표일자", "dealdate", _dtRow))
            { return false; }

            if (!IsValidCaseMaxLength("전표비고", "remarks", _dtRow, 100))
            { return false; }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
            { return false; }

            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);

        }

        /// <summary>
        /// Deletes the master only when no accountbook_d row still carries its midx. Returns the
        /// affected count: 1 when the master is removed, 0 when lines remain or the midx does not
        /// exist.
        /// </summary>
        public int DeleteEmptyMaster(int _midx)
        {
            string cmdText = string.Format(@"DELETE a FROM {0} AS a WHERE a.midx = {1} AND NOT EXISTS (SELECT 1 FROM {2} AS b WHERE a.midx = b.midx)", TABLE_NAME, _midx, TABLE_DET_NAME);

            return m_db.ExecuteNonQuery(cmdText);
        }

        /// <summary>
        /// Removes every line of the voucher and returns how many were deleted; the master stays.
        /// Called before DeleteEmptyMaster with the same midx, the pair removes the whole voucher.
        /// In the other order the master still has lines and is not deleted.
        /// </summary>
        public int DeleteDetails(int _midx)
        {
            string cmdText = string.Format(@"DELETE FROM {0} WHERE midx = {1}", TABLE_DET_NAME, _midx);

            return m_db.ExecuteNonQuery(cmdText);
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// 기간(_from ~ _to)의 당기순이익 : 사업장 회계전표의 손익계정(분류 4xx, 손익계산서가 읽는 계정) 대변 합계 - 차변 합계.
        /// 수익 분류는 대변, 비용 분류는 차변 잔액이므로 손익계산서의 당기순이익과 같다.
        /// </summary>
        public static double GetNetIncome(MjLib.DB.Database _db, DateTime _from, DateTime _to, int _ocode)
        {
            // The @from, @to and @ocode values come from TermParams, and BETWEEN includes both
            // _from and _to. With no matching lines, SUM yields NULL, which is read as 0. Example:
            // credits 1,500,000 and debits 1,200,000 give 300,000; a negative result is a loss.
            DataTable dtTbl = _db.GetDataTable("SELECT SUM(d.dr_amt) AS debit, SUM(d.cr_amt) AS credit"
                + " FROM accountbook_m m INNER JOIN accountbook_d d ON m.midx = d.midx INNER JOIN accounts a ON d.account_code = a.code"
                + " WHERE m.dealdate BETWEEN @from AND @to AND m.ocode = @ocode AND a.cate_code LIKE '4%'", TermParams(_db, _from, _to, _ocode), false);
            // A null table and an empty table both give 0.
            if (dtTbl == null || dtTbl.Rows.Count == 0)
                return 0;

            DataRow row = dtTbl.Rows[0];
            return ((row["credit"] == DBNull.Value) ? 0 : Convert.ToDouble(row["credit"])) - ((row["debit"] == DBNull.Value) ? 0 : Convert.ToDouble(row["debit"]));
        }

        /// <summary>
        /// 특정 시점의 현금 잔액을 조회한다.
        /// </summary>
        /// <param name="_date"></param>
        /// <param name="_ocode"></param>
        /// <returns></returns>
        public static double GetCashBalance(MjLib.DB.Database _db, DateTime _date, int _ocode)
        {
            // A UNION ALL returns up to two rows, and the loop below adds them. The first is the
            // previous year's closing amount for account 10100 in account_yearly_bs. The second is
            // this year's debits minus credits on that account, from the first day of _date's year
            // through _date inclusive. Example: carried 500,000 plus debits 300,000 minus credits
            // 120,000 gives 680,000. With no yearly row, the first part returns nothing and only
            // the second counts.
            StringBuilder sbQuery = new StringBuilder();

            // Only dr_amt of the carried row is read, so the carried amount counts just its debit
            // side.
            sbQuery.Append("SELECT IIF(ISNULL(b.dr_amt), 0, b.dr_amt) AS balance");
            sbQuery.Append(" FROM account_yearly_bs b");
            sbQuery.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);                           // 전년도 : 기말금액
            sbQuery.AppendFormat(" AND b.ocode = {0}", _ocode);
            sbQuery.Append(" AND b.account_code = '10100'");                                                // 현금계정

            sbQuery.Append(" UNION ALL ");

            sbQuery.Append("SELECT IIF(ISNULL(SUM(d.dr_amt)), 0, SUM(d.dr_amt)) - IIF(ISNULL(SUM(d.cr_amt)), 0, SUM(d.cr_amt)) AS balance");
            sbQuery.Append(" FROM accountbook_m m");
            sbQuery.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            // The custom format keeps _date's year and copies 01-01 literally, giving the first
            // day of that year. The # delimiters mark date literals for the Access engine.
            sbQuery.AppendFormat(" WHERE m.dealdate >= #{0:yyyy-01-01}#", _date);
            // <= includes vouchers dated _date itself, unlike the < used by
            // GetAccountBeginningBalance.
            sbQuery.AppendFormat(" AND m.dealdate <= #{0:yyyy-MM-dd}#", _date);
            sbQuery.Append(" AND d.account_code = '10100'");                                                // 현금계정
            sbQuery.AppendFormat(" AND m.ocode = {0}", _ocode);

            var dtTbl = _db.GetDataTable(sbQuery.ToString(), true, false);

            if (dtTbl == null)
                return 0;

            if (dtTbl.Rows.Count == 0)
            {
                dtTbl.Dispose();
                return 0;
            }

            double balance = 0;

            foreach (DataRow row in dtTbl.Rows)
                balance += (double)row["balance"];

            dtTbl.Dispose();

            return balance;
        }

        /// <summary>
        /// 특정시점의 계정잔액을 조회한다.
        /// 1월1일 부터 조회일 앞일까지 합계[차변,대변]를 조회한 뒤 전기된 잔액[차변,대변]을 상계 조정한다.
        /// 리포트에서는 계정과목의 대차구분에 따라 차변잔액은 차변쪽에, 대변잔액은 대변쪽에 잔액을 표시한다.
        /// </summary>
        /// <param name="_date"></param>
        /// <param name="_ocode"></param>
        /// <returns></returns>
        public static double GetAccountBeginningBalance(MjLib.DB.Database _db, DateTime _date, string _accountCode, int _ocode,
            out double _debit, out double _credit)
        {
            // The outs start at 0, so the early returns below leave them zeroed.
            _debit = 0;
            _credit = 0;

            StringBuilder sbQuery = new StringBuilder();

            // 전기잔액
            sbQuery.Append("SELECT IIF(ISNULL(b.dr_amt), 0, b.dr_amt) AS debit, IIF(ISNULL(b.cr_amt), 0, b.cr_amt) AS credit");
            sbQuery.Append(" FROM account_yearly_bs b");
            sbQuery.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);                           // 전년도 : 기말금액
            sbQuery.AppendFormat(" AND b.ocode = {0}", _ocode);
            // EscapeText doubles single quotes so the account code stays inside its quoted
            // literal.
            sbQuery.AppendFormat(" AND b.account_code = '{0}'", EscapeText(_accountCode));

            sbQuery.Append(" UNION ALL ");

            // 전표잔액
            sbQuery.Append("SELECT IIF(ISNULL(SUM(d.dr_amt)), 0, SUM(d.dr_amt)) AS debit, IIF(ISNULL(SUM(d.cr_amt)), 0, SUM(d.cr_amt)) AS credit");
            sbQuery.Append(" FROM accountbook_m m");
            sbQuery.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sbQuery.AppendFormat(" WHERE m.dealdate >= #{0:yyyy-01-01}#", _date);
            // Strict < leaves out vouchers dated _date itself, giving the balance at the start of
            // that day. When _date is the first day of the year, this range is empty and only the
            // carried amounts count.
            sbQuery.AppendFormat(" AND m.dealdate < #{0:yyyy-MM-dd}#", _date);
            sbQuery.AppendFormat(" AND m.ocode = {0}", _ocode);
            sbQuery.AppendFormat(" AND d.account_code = '{0}'", EscapeText(_accountCode));

            var dtTbl = _db.GetDataTable(sbQuery.ToString(), true, false);

            if (dtTbl == null)
                return 0;

            if (dtTbl.Rows.Count == 0)
            {
                dtTbl.Dispose();
                return 0;
            }

            double balance = 0;

            // 잔액 계산(전기잔액 + 전표잔액)
            foreach (DataRow row in dtTbl.Rows)
            {
                // Both rows add in, so _debit and _credit return carried plus year-to-date totals.
                // Example: carried 200/50 and posted 300/100 give 500 and 150.
                _debit += (double)row["debit"];
                _credit += (double)row["credit"];
            }

            dtTbl.Dispose();

            // 차변(0) or 대변(1)
            string cmdText = string.Format("SELECT balance_side FROM accounts WHERE code = '{0}'", EscapeText(_accountCode));
            // balance_side chooses the sign. With the example above, a Debit account returns 500 −
            // 150 = 350, and any other side returns 150 − 500 = −350.
            AccountDrCrType balanceSide = (AccountDrCrType)Convert.ToSByte(_db.ExecuteScalar(cmdText, false));

            if (balanceSide == AccountDrCrType.Debit)
            {
                // 차변 - 대변
                balance = (_debit - _credit);
            }
            else
            {
                //대변 - 차변
                balance = (_credit - _debit);
            }

            return balance;
        }

        /// <summary>
        /// 특정시점의 계정잔액을 조회한다.
        /// 1월1일 부터 조회일 앞일까지 합계[차변,대변]를 조회한 뒤 전기된 잔액[차변,대변]을 상계 조정한다.
        /// 리포트에서는 계정과목의 대차구분에 따라 차변잔액은 차변쪽에, 대변잔액은 대변쪽에 잔액을 표시한다.
        /// </summary>
        /// <param name="_date"></param>
        /// <param name="_ocode"></param>
        /// <returns></returns>
        public static double GetAccountBeginningBalance(MjLib.DB.Database _db, DateTime _date, string _accountCode, int _ocode, AccountDrCrType _balanceSide,
            out double _debit, out double _credit)
        {
            // Runs the same queries and totals as the overload above, but the caller supplies the
            // balance side, so the accounts lookup is skipped; passing the wrong side only flips
            // the sign of the result.
            _debit = 0;
            _credit = 0;

            StringBuilder sbQuery = new StringBuilder();

            // 전기잔액
            sbQuery.Append("SELECT IIF(ISNULL(b.dr_amt), 0, b.dr_amt) AS debit, IIF(ISNULL(b.cr_amt), 0, b.cr_amt) AS credit");
            sbQuery.Append(" FROM account_yearly_bs b");
            sbQuery.AppendFormat(" WHERE b.yyyy = {0}", _date.Year - 1);                           // 전년도 : 기말금액
            sbQuery.AppendFormat(" AND b.ocode = {0}", _ocode);
            sbQuery.AppendFormat(" AND b.account_code = '{0}'", EscapeText(_accountCode));

            sbQuery.Append(" UNION ALL ");

            // 전표잔액
            sbQuery.Append("SELECT IIF(ISNULL(SUM(d.dr_amt)), 0, SUM(d.dr_amt)) AS debit, IIF(ISNULL(SUM(d.cr_amt)), 0, SUM(d.cr_amt)) AS credit");
            sbQuery.Append(" FROM accountbook_m m");
            sbQuery.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sbQuery.AppendFormat(" WHERE m.dealdate >= #{0:yyyy-01-01}#", _date);
            sbQuery.AppendFormat(" AND m.dealdate < #{0:yyyy-MM-dd}#", _date);
            sbQuery.AppendFormat(" AND m.ocode = {0}", _ocode);
            sbQuery.AppendFormat(" AND d.account_code = '{0}'", EscapeText(_accountCode));

            var dtTbl = _db.GetDataTable(sbQuery.ToString(), true, false);

            if (dtTbl == null)
                return 0;

            if (dtTbl.Rows.Count == 0)
            {
                dtTbl.Dispose();
                return 0;
            }

            double balance = 0;

            // 잔액 계산(전기잔액 + 전표잔액)
            foreach (DataRow row in dtTbl.Rows)
            {
                _debit += (double)row["debit"];
                _credit += (double)row["credit"];
            }

            dtTbl.Dispose();

            if (_balanceSide == AccountDrCrType.Debit)
            {
                // 차변 - 대변
                balance = (_debit - _credit);
            }
            else
            {
                //대변 - 차변
                balance = (_credit - _debit);
            }

            return balance;
        }

        /// <summary>
        /// 월단위 월합계 행 추가
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <param name="_dateField"></param>
        /// <param name="_sumFields"></param>
        /// <param name="_captionField"></param>
        /// <param name="_monthlyTotCaption"></param>
        /// <param name="_totCaption"></param>
        public static void AddMonthlyAccount(DataTable _dtTable, string _dateField, string[] _sumFields, string _captionField, string _monthlyTotCaption, string _totCaption)
        {
            // A table with one row or none is left as it is, since row 0 never joins a month.
            if (_dtTable.Rows.Count <= 1)
            { return; }

            // Row 0 goes only into the running total, never into a month. From row 1 on, amounts
            // add into monthAmt. When the year-month key changes, a monthly row and a total row
            // are inserted before the row that changed it; after the last row, both are appended.
            // Example: opening 100, month A 10, month B 20 and 5 becomes opening, A 10, month 10,
            // total 110, B 20, B 5, month 25, total 135.
            int i = 0; // row index
            string monthDate = string.Empty; // 비교 월
            double[] monthAmt = new double[_sumFields.Length];
            double[] totAmt = new double[_sumFields.Length];

            //최초 레코드 총 차대금액 변수에만 담는다.
            DataRow row = _dtTable.Rows[i];

            for (int m = 0; m < _sumFields.Length; m++)
                totAmt[m] = row[_sumFields[m]] == DBNull.Value ? 0 : (double)row[_sumFields[m]];

            i++;

            for (; i < _dtTable.Rows.Count; i++)
            {
                row = _dtTable.Rows[i];

                // Takes the first seven characters of the field's text, so its ToString must begin
                // in year-month form; a shorter string throws ArgumentOutOfRangeException.
                string dealDate = row[_dateField].ToString().Substring(0, 7);  //2015-07

                if (monthDate == string.Empty)
                    monthDate = dealDate;

                //월이 변경되었을 때, 최종 행일 경우, 월 합계를 담을 행을 추가한다.
                if (monthDate != dealDate || i == _dtTable.Rows.Count - 1)
                {
                    //최종 행일 경우 변수에 변수에 대변, 차변 금액을 누적한다.
                    if (i == _dtTable.Rows.Count - 1)
                    {
                        // 누적을 먼저하고 증가시켜야 하나 월말합계+총합행을 추가하기 때문에 누적 후 인덱스를 증가시킨다.
                        for (int n = 0; n < _sumFields.Length; n++)
                            monthAmt[n] += row[_sumFields[n]] == DBNull.Value ? 0 : (double)row[_sumFields[n]];

                        // Moving i past the last data row makes the inserts below append at the
                        // end of the table.
                        i++;
                    }

                    for (int n = 0; n < _sumFields.Length; n++)
                        totAmt[n] += monthAmt[n];

                    //합계 행을 하나 추가해준다.
                    DataRow mRow = _dtTable.NewRow();
                    mRow[_captionField] = _monthlyTotCaption;
                    // The table needs a rowtype column that accepts an int; DetTotalRow tells
                    // which kind of total each inserted row is.
                    mRow["rowtype"] = (int)DetTotalRow.MonthlyTot;

                    for (int m = 0; m < _sumFields.Length; m++)
                    {
                        // Zero sums are left DBNull, so a column with nothing posted stays empty
                        // in the total row.
                        if (monthAmt[m] != 0)
                            mRow[_sumFields[m]] = monthAmt[m];
                    }

                    // InsertAt puts the subtotal at i and pushes the row that opened the new month
                    // down. The two i++ steps leave i on that row, whose amounts then start the
                    // cleared monthAmt.
                    _dtTable.Rows.InsertAt(mRow, i);

                    i++;

                    DataRow tRow = _dtTable.NewRow();
                    tRow[_captionField] = _totCaption;
                    tRow["rowtype"] = (int)DetTotalRow.Tot;

                    for (int m = 0; m < _sumFields.Length; m++)
                    {
                        if (totAmt[m] != 0)
                            tRow[_sumFields[m]] = totAmt[m];
                    }

                    _dtTable.Rows.InsertAt(tRow, i);

                    i++;

                    //최종 월합계가 추가되었는데 다음레코드에 그룹쿼리의 최종 합계 레코드가 있을 경우 반복문을 종료한다.
                    if (i == _dtTable.Rows.Count - 1)
                        return;

                    //월 합계 누적 변수는 초기화해준다.
                    Array.Clear(monthAmt, 0, monthAmt.Length);

                    monthDate = dealDate;
                }

                for (int m = 0; m < _sumFields.Length; m++)
                    monthAmt[m] += row[_sumFields[m]] == DBNull.Value ? 0 : (double)row[_sumFields[m]];
            }
        }

        /// <summary>
        /// 일, 월단위 합계 행 추가
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <param name="_dateField"></param>
        /// <param name="_sumFields"></param>
        /// <param name="_captionField"></param>
        /// <param name="_dailyTotCaption"></param>
        /// <param name="_monthlyTotCaption"></param>
        /// <param name="_totCaption"></param>
        public static void AddDailyAccount(DataTable _dtTable, string _dateField, string[] _sumFields, string _captionField, string _dailyTotCaption, string _monthlyTotCaption, string _totCaption)
        {
            // A table with one row or none is left as it is.
            if (_dtTable.Rows.Count <= 1)
            { return; }

            // Works like AddMonthlyAccount with an extra level. Rows add into dAmt per
            // year-month-day key, and each finished day inserts a daily row and folds dAmt into
            // mAmt. Each finished month then inserts a monthly row and a running-total row. A
            // month change always changes the day key too, so the day block runs first and the
            // last day's sum reaches mAmt before the month row is built.
            int i = 0; // row index
            string dayDate = string.Empty; // 비교 일
            string monthDate = string.Empty; // 비교 월
            double[] dAmt = new double[_sumFields.Length];
            double[] mAmt = new double[_sumFields.Length];
            double[] totAmt = new double[_sumFields.Length];

            //최초 레코드 총 차대금액 변수에만 담는다.
            DataRow row = _dtTable.Rows[i];

            for (int m = 0; m < _sumFields.Length; m++)
                totAmt[m] = row[_sumFields[m]] == DBNull.Value ? 0 : (double)row[_sumFields[m]];

            i++;

            for (; i < _dtTable.Rows.Count; i++)
            {
                row = _dtTable.Rows[i];

                // Both keys come from the same text, 10 characters for the day and 7 for the
                // month, so that text must be at least 10 characters long.
                string d = row[_dateField].ToString().Substring(0, 10);  //2015-07-29
                string m = row[_dateField].ToString().Substring(0, 7);  //2015-07

                if (monthDate == string.Empty)
                {
                    dayDate = d;
                    monthDate = m;
                }

                //일이 변경되었을 때, 최종 행일 경우, 일 합계를 담을 행을 추가한다.
                if (dayDate != d || i == _dtTable.Rows.Count - 1)
                {
                    //최종 행일 경우 변수에 변수에 대변, 차변 금액을 누적한다.
                    if (i == _dtTable.Rows.Count - 1)
                    {
                        // 누적을 먼저하고 증가시켜야 하나 일말합계+월말합계+총합행을 추가하기 때문에 누적 후 인덱스를 증가시킨다.
                        for (int n = 0; n < _sumFields.Length; n++)
                            dAmt[n] += row[_sumFields[n]] == DBNull.Value ? 0 : (double)row[_sumFields[n]];

                        i++;
                    }

                    for (int n = 0; n < _sumFields.Length; n++)
                        mAmt[n] += dAmt[n];

                    //합계 행을 하나 추가해준다.
                    DataRow dRow = _dtTable.NewRow();
                    dRow[_captionField] = _dailyTotCaption;
                    dRow["rowtype"] = (int)DetTotalRow.DailyTot;

                    for (int n = 0; n < _sumFields.Length; n++)
                    {
                        if (dAmt[n] != 0)
                            dRow[_sumFields[n]] = dAmt[n];
                    }

                    // Inserted before the row that opened the new day, or appended after the last
                    // row.
                    _dtTable.Rows.InsertAt(dRow, i);

                    i++;

                    //일 합계 누적 변수는 초기화해준다.
                    Array.Clear(dAmt, 0, dAmt.Length);

                    dayDate = d;
                }

                //월이 변경되었을 때, 최종 행일 경우, 월 합계를 담을 행을 추가한다.
                if (monthDate != m || i >= _dtTable.Rows.Count - 1)
                {
                    //최종 행일 경우 변수에 변수에 대변, 차변 금액을 누적한다.
                    if (i == _dtTable.Rows.Count - 1)
                    {
                        i++;
                    }

                    // On the last row, the day block has already appended its daily row and left i
                    // past the end; the >= test above still catches that case, so the final month
                    // and total rows are added.
                    for (int n = 0; n < _sumFields.Length; n++)
                        totAmt[n] += mAmt[n];

                    //합계 행을 하나 추가해준다.
                    DataRow mRow = _dtTable.NewRow();
                    mRow[_captionField] = _monthlyTotCaption;
                    mRow["rowtype"] = (int)DetTotalRow.MonthlyTot;

                    for (int n = 0; n < _sumFields.Length; n++)
                    {
                        if (mAmt[n] != 0)
                            mRow[_sumFields[n]] = mAmt[n];
                    }

                    _dtTable.Rows.InsertAt(mRow, i);

                    i++;

                    DataRow tRow = _dtTable.NewRow();
                    tRow[_captionField] = _totCaption;
                    tRow["rowtype"] = (int)DetTotalRow.Tot;

                    for (int n = 0; n < _sumFields.Length; n++)
                    {
                        if (totAmt[n] != 0)
                            tRow[_sumFields[n]] = totAmt[n];
                    }

                    _dtTable.Rows.InsertAt(tRow, i);

                    i++;

                    //최종 월합계가 추가되었는데 다음레코드에 그룹쿼리의 최종 합계 레코드가 있을 경우 반복문을 종료한다.
                    if (i == _dtTable.Rows.Count - 1)
                        return;

                    //월 합계 누적 변수는 초기화해준다.
                    Array.Clear(mAmt, 0, mAmt.Length);

                    monthDate = m;
                }

                // The current row starts the new day's dAmt after any totals were inserted above
                // it.
                for (int n = 0; n < _sumFields.Length; n++)
                    dAmt[n] += row[_sumFields[n]] == DBNull.Value ? 0 : (double)row[_sumFields[n]];
            }
        }

        /// <summary>
        /// Doubles each single quote, so O'K becomes O''K inside a quoted SQL literal; null passes
        /// through as null.
        /// </summary>
        private static string EscapeText(string _text)
        {
            return _text == null ? null : _text.Replace("'", "''");
        }
        #endregion

    }
}
