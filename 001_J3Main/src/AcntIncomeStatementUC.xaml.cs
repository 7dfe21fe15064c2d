/*
 * Builds and shows an income statement for the logged-in office, covering the current year up to
 * the picked date beside the previous year's closed figures. RefreshSheets sets the term headers
 * and then calls RefreshSheet1. That method runs the query from GetSQL, then AddCategorySum,
 * FitAcntName and CalcBalance, all working on one shared DataTable keyed by account_code.
 * AddCategorySum adds category subtotal rows, derived profit rows and cost-of-sales detail rows.
 * The other handlers wire keys, printing, Excel export and saving the layout around that flow.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using MjWpfControls;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// AcntIncomeStatementUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class AcntIncomeStatementUC : MdiChildCommon
    {
        /// <summary>
        /// Per-form settings. LoadedCommon and ClosingCommon load and save them, and their ID
        /// selects the grid settings.
        /// </summary>
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Grid settings passed to SetMjStyle. They are obtained after m_cfgForm because they are
        /// looked up by that config's ID.
        /// </summary>
        private IConfigManager m_cfgGrid;

        public AcntIncomeStatementUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // This must follow the form config lookup, because GetID on m_cfgForm is the key for
            // the grid config.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load or the grid setup reports failure, the window closes instead of
            // showing a half-set-up form.
            if (!InitControls())
            {
                this.Close();
                return;
            }
        }

        private bool InitControls()
        {
            if (!this.LoadedCommon(m_cfgForm)) return false;
            InitSpread(dataGrid1);
            // Defaults the statement date to today, so the first query covers January 1 through
            // today.
            dtpDate.ToDay();

            return true;
        }

        private void InitSpread(MjDataGrid _grid)
        {
            // Columns named here must match the amount columns that RefreshSheet1 adds to the
            // table bound to this grid.
            _grid.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.RowIndexWithCheckBox, MjDataGrid.CustomSummaryType.None);

            // cur_amt1/pre_amt1 hold the account-level and cost-of-sales amounts, and
            // cur_amt2/pre_amt2 hold subtotals (see CalcBalance). All four use the configured
            // amount decimal count.
            _grid.SetColumnTypeNumber("cur_amt1", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            _grid.SetColumnTypeNumber("cur_amt2", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            _grid.SetColumnTypeNumber("pre_amt1", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            _grid.SetColumnTypeNumber("pre_amt2", GVar.ConfigDB.OptAmtDecNum, false, false, true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 조회 or 사용 권한이 없으면 바로 닫기
            if (!GVar.Auth.CheckAuth(this.GetType().Name, DbObject.AuthorityType.VIEW_OR_USE, false, true, true))
            {
                this.Close();
                return;
            }
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            this.ClosingCommon(m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // A shortcut fires only with no modifier keys. Modified presses return without
                    // setting Handled, so they reach other handlers unchanged.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    // Shortcut keys go through the buttons (F5 query, F7 print, F8 Excel, Esc
                    // close), so they follow the same path as a mouse click.
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheets();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            // The printed header uses the window title plus the logged-in office's name at the
            // left.
            content.Header.Title = this.Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;

            dataGrid1.PrintDialog(content, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region User Methods

        private void RefreshSheets()
        {
            // A wait cursor is shown while the database queries run. It is restored just before
            // the empty-result check.
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // 기수 윗줄 라벨을 채운다.
            string sql = string.Format("SELECT opendate FROM offices WHERE code = {0}", GVar.LoginUser.OfficeCode);
            // The office's opening date sets the term number. It is read as a scalar, and
            // Convert.ToDateTime requires a value that converts to a date.
            DateTime openDate = Convert.ToDateTime(GVar.Db.ExecuteScalar(sql));
            int curTerm;
            // Term number counts years since opening, inclusive. Example: an office opened in year
            // Y with a date picked in year Y+5 gives term 6, and the previous-term header shows 5
            // and year Y+4. Picking year Y-2 gives -1, which is clamped to 0.
            curTerm = dtpDate.DateTime.Year - openDate.Year + 1;
            if (curTerm < 0) curTerm = 0;
            bandCurrTerm1.Header = 
                string.Format("제 {0}(당)기 [{1}-01-01 ~ {2}]", curTerm, dtpDate.DateTime.Year, dtpDate.DateText);
            // The previous-term band always spans the full prior calendar year, matching the
            // prior-year closed figures that GetSQL reads.
            bandPrevTerm1.Header = 
                string.Format("제 {0}(전)기 [{1}-01-01 ~ {1}-12-31]", curTerm - 1, dtpDate.DateTime.Year - 1);

            DataTable dtPayOrder = null;
            dtPayOrder = RefreshSheet1();
            dataGrid1.ItemsSource = dtPayOrder;

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // An empty result shows a floating message. Otherwise focus moves into the grid so the
            // keyboard can be used at once.
            if (dtPayOrder.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            if (dtPayOrder.Rows.Count > 0)
                dataGrid1.View.Focus();
        }

        /// <summary>
        /// 손익계산서 그리드를 구성한다.
        /// </summary>
        /// <returns></returns>
        private DataTable RefreshSheet1()
        {
            // The order of steps matters. The primary key must exist before AddCategorySum,
            // because every Rows.Find in that step and its helpers depends on it. Names are padded
            // before display, and the amount columns are added just before CalcBalance fills them.
            DataTable dtTable = null;
            string sql = GetSQL();
            dtTable = GVar.Db.GetDataTable(sql);
            // With account_code as the key, adding two rows with the same code raises a constraint
            // error. Category rows avoid clashing with real accounts by the "00000" prefix.
            GVar.Db.CreateTablePrimaryKey(dtTable, "account_code");
            AddCategorySum(dtTable);
            FitAcntName(dtTable);
            dtTable.Columns.Add("cur_amt1", typeof(double));
            dtTable.Columns.Add("cur_amt2", typeof(double));
            dtTable.Columns.Add("pre_amt1", typeof(double));
            dtTable.Columns.Add("pre_amt2", typeof(double));
            CalcBalance(dtTable);

            // Marks every computed row as unchanged, so the grid receives a table with no pending
            // edits.
            dtTable.AcceptChanges();

            return dtTable;
        }

        /// <summary>
        /// 손익계산서를 구성하는 쿼리를 만든다.
        /// </summary>
        /// <returns></returns>
        private string GetSQL()
        {
            StringBuilder sb = new StringBuilder();
            // Each account row gets a fixed lv of 9. Later steps use this to tell real accounts
            // (lv 8 and up) from category and summary rows.
            sb.Append("SELECT a.cate_code, s.account_code, a.name AS account_name, a.balance_side, 9 AS lv");
            sb.Append(", SUM(s.cur_debit) AS cur_debit, SUM(s.cur_credit) AS cur_credit, SUM(s.pre_debit) AS pre_debit, SUM(s.pre_credit) AS pre_credit");
            sb.Append(" FROM (");
            // The first branch sums current-period journal lines from January 1 of the picked year
            // through the picked date, for accounts whose category code starts with 4. Dates are
            // written as #...# literals.
            sb.Append("SELECT d.account_code");
            sb.Append(", SUM(d.dr_amt) AS cur_debit, SUM(d.cr_amt) AS cur_credit, 0 AS pre_debit, 0 AS pre_credit");
            sb.Append(" FROM accountbook_m m");
            sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
            sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#"
                , dtpDate.DateTime.ToString("yyyy-01-01"), dtpDate.DateText);
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.Append(" AND a1.cate_code LIKE '4%'");
            sb.Append(" GROUP BY d.account_code");
            sb.Append(" UNION ALL ");
            // The second branch reads the previous year's closed per-account totals. Each amount
            // goes to pre_debit when the account's balance_side is 0, and to pre_credit otherwise.
            sb.Append("SELECT d.account_code");
            sb.Append(", 0 AS cur_debit, 0 AS cur_credit, IF(a1.balance_side = 0, d.amt, 0) AS pre_debit, IF(a1.balance_side = 0, 0, d.amt) AS pre_credit");
            sb.Append(" FROM account_yearly_is d");
            sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
            sb.AppendFormat(" WHERE d.yyyy = {0}", dtpDate.DateTime.Year - 1);
            sb.AppendFormat(" AND d.ocode = {0}", GVar.LoginUser.OfficeCode);
            // The outer query merges both branches per account. The branch with zeros means one
            // row carries both the current and previous amounts.
            sb.Append(") AS s");
            sb.Append(" INNER JOIN accounts a ON s.account_code = a.code");
            sb.Append(" INNER JOIN account_category c ON a.cate_code = c.code");
            sb.Append(" GROUP BY a.cate_code, s.account_code, a.name, a.balance_side");
            sb.Append(" ORDER BY a.cate_code, s.account_code");

            return sb.ToString();
        }

        /// <summary>
        /// 대분류 합계 계산을 추가한다.
        /// </summary>
        /// <param name="_dtTable"></param>
        private void AddCategorySum(DataTable _dtTable)
        {
            // 대분류 중분류 테이블을 만들고, 하위 계정과목 합계를 구한다.
            string sql = "SELECT code, name, lv, parent_code, balance_side, kind_code FROM account_category WHERE kind_code = 4 AND lv > 0 ORDER BY code";
            // Only category rows with lv above 0 are loaded for kind 4, and they are keyed by code
            // for Find below.
            DataTable dtTable1 = GVar.Db.GetDataTable(sql);
            string[] fieldNames = new string[] { "cur_debit", "cur_credit", "pre_debit", "pre_credit" };
            for (int row = 0; row < fieldNames.Length; row++)
            {
                DataColumn col = new DataColumn(fieldNames[row], typeof(double));
                // A default of 0 lets every sum start at zero, so the double casts below never
                // meet DBNull.
                col.DefaultValue = 0d;
                dtTable1.Columns.Add(col);
            }
            GVar.Db.CreateTablePrimaryKey(dtTable1, "code");
            string cateCode;
            DataRow row1;
            // Each account row's four amounts are added into its own category row. A null amount
            // leaves that total unchanged.
            foreach (DataRow row in _dtTable.Rows)
            {
                cateCode = row["cate_code"].ToString();
                row1 = dtTable1.Rows.Find(cateCode);
                if (row1 == null)
                {
                    // An account whose category is missing stops the whole step after a message.
                    // Category sums, summary rows and cost rows are then not added.
                    MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-1)");
                    return;
                }
                for (int col = 0; col < fieldNames.Length; col++)
                {
                    if (row[fieldNames[col]] == DBNull.Value)
                        row1[fieldNames[col]] = (double)row1[fieldNames[col]];
                    else
                        row1[fieldNames[col]] = (double)row1[fieldNames[col]] + (double)row[fieldNames[col]];
                }
            }
            // 하위 카테고리에서 상위카테고리 합계를 구한다.
            string cateCode2;
            DataRow row2;
            // The loop body runs once, for lv = 2. It adds each level-2 category's totals into its
            // parent, so the level-1 rows hold their whole subtree.
            for (int lv = 2; lv > 1; lv--)
            {
                DataRow[] drows = dtTable1.Select(string.Format("lv = {0}", lv));
                foreach (DataRow row in drows)
                {
                    cateCode2 = row["parent_code"].ToString();
                    row2 = dtTable1.Rows.Find(cateCode2);
                    // A level-2 category whose parent code is not found stops the step after a
                    // message, before any category rows reach _dtTable.
                    if (row2 == null)
                    {
                        MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-2)");
                        return;
                    }
                    for (int col = 0; col < fieldNames.Length; col++)
                    {
                        row2[fieldNames[col]] = 
                            (double)row2[fieldNames[col]] + (double)row[fieldNames[col]];
                    }
                }
            }

            // dtTable1 데이타를 _dtTable에 추가한다.
            DataRow newRow;
            foreach (DataRow row in dtTable1.Rows)
            {
                newRow = _dtTable.NewRow();
                newRow["cate_code"] = row["code"];
                // The "00000" prefix makes the key unique against real account codes. Because it
                // sorts before them, FitAcntName's sort puts each category row first within its
                // cate_code.
                newRow["account_code"] = "00000" + row["code"]; // 분류코드로 보내고 색칠한다
                newRow["account_name"] = row["name"];
                newRow["balance_side"] = row["balance_side"];
                newRow["lv"] = row["lv"];
                // The category query already filters lv > 0, so every copied category row carries
                // its amounts.
                if (Convert.ToSByte(row["lv"]) > 0)
                {
                    for (int col = 0; col < fieldNames.Length; col++)
                        newRow[fieldNames[col]] = row[fieldNames[col]];
                }
                _dtTable.Rows.Add(newRow);
            }
            // Summary rows are built in order because each one reads earlier results. 429 = 410 -
            // 420, 439 = 429 - 430, 459 = 439 + 440 - 450, and 469 = 459 - 460.
            newRow = CreateNewRow(_dtTable, "429", "00000429", "매출총이익", 1);
            PlusDataRows(_dtTable, new string[] { "410", "420" }
                , new char[] { '-' }, newRow, fieldNames);
            newRow = CreateNewRow(_dtTable, "439", "00000439", "영업이익", 1);
            PlusDataRows(_dtTable, new string[] { "429", "430" }
                , new char[] { '-' }, newRow, fieldNames);
            newRow = CreateNewRow(_dtTable, "459", "00000459", "법인세차감전이익", 1);
            PlusDataRows(_dtTable, new string[] { "439", "440", "450" }
                , new char[] { '+', '-' }, newRow, fieldNames);
            newRow = CreateNewRow(_dtTable, "469", "00000469", "당기순이익", 1);
            PlusDataRows(_dtTable, new string[] { "459", "460" }
                , new char[] { '-' }, newRow, fieldNames);
            // 제조상품의 매출원가 계산하는 부분 추가
            AddSaleCostRows(_dtTable, "45100", "상품");
            AddSaleCostRows(_dtTable, "45500", "제품");
        }

        /// <summary>
        /// 합계를 더하거나 뺀다.
        /// 합계에 해당하는 코드 이외의 계정과목을 +, - 해서 요약행의 합계를 계산한다.
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <param name="_cate"></param>
        /// <param name="_op"></param>
        /// <param name="_newRow"></param>
        /// <param name="_sumfields"></param>
        private void PlusDataRows(DataTable _dtTable, string[] _cate, char[] _op, DataRow _newRow, string[] _sumfields)
        {
            // The fields are "cur" and "pre", and each pairs with "_debit"/"_credit" to address
            // one period's columns.
            string[] fieldNames = new string[] { "cur", "pre" };
            double[] amtArr = new double[2];
            
            // 합계내비 대상계정과목을 더한다.
            for (int i = 0; i < _cate.Length; i++)
            {
                // Source rows are found by the prefixed category key. If any one is missing, the
                // method returns with the new row's amounts left empty.
                DataRow row = _dtTable.Rows.Find("00000" + _cate[i]);
                if (row == null)
                    return; // 소계가 없음 계산하지 않는다

                for (int k = 0; k < 2; k++) // fieldNames : 당기, 전기
                {
                    double debit = row[fieldNames[k] + "_debit"] == DBNull.Value ? 0 : (double)row[fieldNames[k] + "_debit"];
                    double credit = row[fieldNames[k] + "_credit"] == DBNull.Value ? 0 : (double)row[fieldNames[k] + "_credit"];
                    // 요약행 잔액 구한다 
                    double balanceAmt = 0;
                    // Each source contributes its balance on its own side. Example: 410 with
                    // balance_side 1, credit 1000 and debit 0 gives 1000. 420 with balance_side 0
                    // and debit 600 gives 600.
                    if (System.Convert.ToSByte(row["balance_side"]) == 0)
                        balanceAmt = debit - credit;
                    else
                        balanceAmt = credit - debit;

                    // The first category seeds the result, and each later one is combined with
                    // _op[i - 1]. So _op needs one entry fewer than _cate. For 429 the example
                    // gives 1000 - 600 = 400.
                    if (i == 0)
                        amtArr[k] = balanceAmt;
                    else
                    {
                        if (_op[i - 1] == '+')
                            amtArr[k] += balanceAmt;
                        else
                            amtArr[k] -= balanceAmt;
                    }
                }
            }
            for (int k = 0; k < 2; k++) // fieldNames : 당기, 전기
            {
                // The result is written to debit or credit depending on the new row's
                // balance_side. CreateNewRow sets that to 0, so the result lands in *_debit and
                // CalcBalance reads it back as debit minus credit.
                if (System.Convert.ToSByte(_newRow["balance_side"]) == 0)
                    _newRow[fieldNames[k] + "_debit"] = amtArr[k];
                else
                    _newRow[fieldNames[k] + "_credit"] = amtArr[k];
            }
        }

        /// <summary>
        /// 새로운 행을 추가한다.
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <param name="_cateCode"></param>
        /// <param name="_accountCode"></param>
        /// <param name="_accountName"></param>
        /// <param name="_lv"></param>
        private DataRow CreateNewRow(DataTable _dtTable, string _cateCode, string _accountCode, string _accountName, sbyte _lv)
        {
            // The row is added to the table right away, so a later Rows.Find can see it.
            DataRow newRow = _dtTable.NewRow();
            newRow["cate_code"] = _cateCode;
            newRow["account_code"] = _accountCode;
            newRow["account_name"] = _accountName;
            // Summary rows are debit-side, so their balance is debit minus credit.
            newRow["balance_side"] = 0;
            newRow["lv"] = _lv;
            _dtTable.Rows.Add(newRow);
            return newRow;
        }

        private void AddSaleCostRows(DataTable _dtTable, string _accountCode, string _title)
        {
            // The account code is looked up as a key. Without that account row, no cost detail
            // rows are added.
            DataRow row = _dtTable.Rows.Find(_accountCode);
            if (row == null) return;
            // Detail rows take keys from the first three digits plus Z1 to Z3, for example
            // "451Z1", and sit in category 420 at lv 10. They are created before the query, so
            // they appear even when no saved figures exist.
            DataRow newRow1 = CreateNewRow(_dtTable, "420", _accountCode.Substring(0, 3) + "Z1", "기초" + _title + "재고액", 10);
            DataRow newRow2 = CreateNewRow(_dtTable, "420", _accountCode.Substring(0, 3) + "Z2", "당기" + _title + "제조원가", 10);
            DataRow newRow3 = CreateNewRow(_dtTable, "420", _accountCode.Substring(0, 3) + "Z3", "기말" + _title + "재고액", 10);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT begin_invn, buy_in, buy_ret, dc, trans_in, trans_out, tariff_ret, losses, losses_ret, end_invn, salecost");
            sb.Append(" FROM account_yearly_salecost");
            sb.AppendFormat(" WHERE yyyy = {0}", dtpDate.DateTime.Year - 1);
            sb.AppendFormat(" AND ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.AppendFormat(" AND account_code = '{0}'", _accountCode);
            DataTable dtTable = GVar.Db.GetDataTable(sb.ToString());
            // Without a saved cost row for the previous year, the three detail rows stay blank.
            if (dtTable == null || dtTable.Rows.Count == 0) return;
            // Previous-year beginning inventory, buy_in and ending inventory fill the pre_debit
            // column of the three rows.
            newRow1["pre_debit"] = dtTable.Rows[0]["begin_invn"];
            newRow2["pre_debit"] = dtTable.Rows[0]["buy_in"];
            newRow3["pre_debit"] = dtTable.Rows[0]["end_invn"];
            // The current period's beginning inventory is the previous year's ending inventory.
            newRow1["cur_debit"] = dtTable.Rows[0]["end_invn"];
        }

        /// <summary>
        /// 계정과목명을 정해진 길이에 맞게 공백을 더해준다. 한글 두글자는 영문 한글자수이다.
        /// </summary>
        /// <param name="_dtTable"></param>
        private void FitAcntName(DataTable _dtTable)
        {
            // The leading spaces indent by level. Index 0 is for lv 0, 1 for lv 1, 2 for lv 2, 3
            // for other levels such as account rows, and 4 for lv 10. fitLength gives the name
            // width for each of these.
            string[] spaceChar = new string[] { new string(' ', 2), new string(' ', 3),
                new string(' ', 6), new string(' ', 7), new string(' ', 8) }; // 한글 2글자
            int[] fitLength = new int[] { 28, 23, 20, 23, 22 };
            int lv1Count = 0;
            int lv2Count = 0;

            // The sort brings each category row ahead of its accounts (see the "00000" prefix), so
            // the numbering counters run in statement order.
            _dtTable.DefaultView.Sort = "cate_code, account_code";
            foreach (DataRowView row in _dtTable.DefaultView)
            {
                string preChar;
                int length;
                string numAlpahbet;
                sbyte lv = Convert.ToSByte(row["lv"]);
                if (lv == 0)
                {
                    length = fitLength[0];
                    preChar = spaceChar[0];
                    // A level-0 row restarts both numbering counters.
                    lv1Count = 0; lv2Count = 0;
                    numAlpahbet = string.Empty;
                }
                else if (lv == 1)
                {
                    length = fitLength[1];
                    preChar = spaceChar[1];
                    // Each level-1 row is numbered from a running count passed to
                    // StringUtil.GetRomaNum, and it restarts the level-2 count. Example: the
                    // second lv 1 row gets three spaces, its numeral, ". " and the name fitted to
                    // 23.
                    lv1Count++; lv2Count = 0;
                    numAlpahbet = StringUtil.GetRomaNum(lv1Count) + ". ";
                }
                else if (lv == 2)
                {
                    length = fitLength[2];
                    preChar = spaceChar[2];
                    lv2Count++;
                    // Level-2 rows are numbered "(1) ", "(2) " and so on, restarting under each
                    // level-1 row.
                    numAlpahbet = string.Format("({0}) ", lv2Count);
                }
                else if (lv == 10)
                {
                    length = fitLength[4];
                    preChar = spaceChar[4];
                    numAlpahbet = string.Empty;
                }
                else
                {
                    length = fitLength[3];
                    preChar = spaceChar[3];
                    numAlpahbet = string.Empty;
                }

                string data = string.Format("{0}{1}{2}", preChar, numAlpahbet,
                    DbObject.AccountsTable.GetFitAccountName(row["account_name"].ToString(), length));
                // The name is rewritten in place through the view, so it changes the underlying
                // DataRow.
                row["account_name"] = data;
            }
        }

        /// <summary>
        /// 계산서를 만드는 도중 요약행을 계산해 표시한다.
        /// 당기, 전기 2컬럼에 대한 잔액을 계산한다.
        /// </summary>
        private void CalcBalance(DataTable _dtTable)
        {
            // Each row's balance is computed per period, using debit minus credit for balance_side
            // 0 and credit minus debit otherwise. Null amounts count as 0.
            foreach (DataRow row in _dtTable.Rows)
            {
                string[] fieldNames = new string[] { "cur", "pre" };
                for (int col = 0; col < 2; col++) // fieldNames : 당기, 전기
                {
                    double debit = row[fieldNames[col] + "_debit"] == DBNull.Value ? 0 : (double)row[fieldNames[col] + "_debit"];
                    double credit = row[fieldNames[col] + "_credit"] == DBNull.Value ? 0 : (double)row[fieldNames[col] + "_credit"];
                    double balanceAmt = 0;
                    if (System.Convert.ToSByte(row["balance_side"]) == 0)
                        balanceAmt = debit - credit;
                    else
                        balanceAmt = credit - debit;

                    sbyte lv = Convert.ToSByte(row["lv"]);
                    // Account rows (lv 9) and cost detail rows (lv 10) go to the *_amt1 column
                    // unless IsSaleCostAccount matches their code. Category and summary rows (lv 1
                    // or 2) go to *_amt2.
                    if (lv >= 8 && !DbObject.AccountsTable.IsSaleCostAccount(row["account_code"].ToString()))
                        row[fieldNames[col] + "_amt1"] = balanceAmt; // amt1 합계
                    else
                        row[fieldNames[col] + "_amt2"] = balanceAmt; // amt2 소계
                }
            }
        }
        #endregion
    }
}
