/*
 * A balance-sheet screen that builds one DataTable for the selected tab and binds it to that tab's
 * grid. A query reads the office's open date to number the fiscal term, then runs the SQL from
 * GetSQL, which sums this year's journal lines and last year's yearly balances by summary account.
 * The table then goes through AddUREarnings, AddCategorySum, FitAcntName and CalcBalance, in that
 * order, because each step works on the rows the earlier ones added. Both tabs use this same
 * pipeline, and only the second tab merges selected accounts into group lines. The two config
 * managers made in the constructor are used again when the form loads and when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using MjLib;
using MjWpfForms;
using MjWpfControls;
using DevExpress.Xpf.Grid;

using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class AcntBalanceSheetUC : MdiChildCommon
    {
        /// <summary>
        /// m_cfgForm holds the form settings and is passed to LoadedCommon and ClosingCommon.
        /// m_cfgGrid holds the grid layout settings shared by both grids.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public AcntBalanceSheetUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is looked up by the form config's ID, so the form config must be
            // created first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If setup fails, the window closes before it can be used.
            if (InitControls() == false)
            {
                this.Close();
                return;
            }
        }

        private bool InitControls()
        {
            // If the common load step fails, the grids are never styled.
            if (this.LoadedCommon(m_cfgForm) == false) return false;

            this.InitSpread(dataGrid1);
            this.InitSpread(dataGrid2);

            // Sets the report date to today, so the first query covers the year to date.
            this.dtpDate.ToDay();

            return true;
        }

        private void InitSpread(MjDataGrid _grid)
        {
            // Both grids get the same view-only style and share m_cfgGrid.
            _grid.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ViewOnly, MjDataGrid.CustomSummaryType.None, true, null);
            // amt1 holds the balance of an account or group line and amt2 holds the subtotal of a
            // category line. Every amount column uses the decimal count from the database config.
            _grid.SetColumnTypeNumber("cur_amt1", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            _grid.SetColumnTypeNumber("cur_amt2", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            _grid.SetColumnTypeNumber("pre_amt1", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            _grid.SetColumnTypeNumber("pre_amt2", GVar.ConfigDB.OptAmtDecNum, false, false, true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // This access check runs after the content is drawn, and the window closes if the user
            // lacks view rights.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE) == false) this.Close();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            this.ClosingCommon(m_cfgForm);

            // Each grid saves its own layout after the form settings are saved.
            dataGrid1.MjSaveLayout();
            dataGrid2.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // A shortcut fires only when no modifier key is held. With a modifier, the
                    // code breaks out and leaves the key unhandled, so it keeps its normal
                    // meaning.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    return;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    return;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    return;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    return;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshSheets();
        }

        private void RefreshSheets()
        {
            // The wait cursor is set back to the arrow only after the table is bound.
            this.Cursor = Cursors.Wait;

            string sqlFstDate = string.Format("SELECT opendate FROM offices WHERE code = {0}", GVar.LoginUser.OfficeCode);
            DateTime dtFirstDate = Convert.ToDateTime(GVar.Db.ExecuteScalar(sqlFstDate));
            // The term counts years from the office's open year, starting at 1. For example, an
            // office that opened three years before the selected year gives term 4, and the
            // previous band shows term 3. A negative result is raised to 0.
            int term = dtpDate.DateTime.Year - dtFirstDate.Year + 1;
            if (term < 0) term = 0;

            GridControlBand band_CurrTerm, band_PrevTerm;
            MjDataGrid grid;
            // Only the selected tab's bands and grid are updated, and the other tab keeps its last
            // result.
            if (tabMain.SelectedIndex == 0)
            {
                band_CurrTerm = bandCurrTerm1;
                band_PrevTerm = bandPrevTerm1;
                grid = this.dataGrid1;
            }
            else
            {
                band_CurrTerm = bandCurrTerm2;
                band_PrevTerm = bandPrevTerm2;
                grid = this.dataGrid2;
            }
            // The current band runs from 1 January of the selected year to the selected date. The
            // previous band covers the whole prior year.
            band_CurrTerm.Header = string.Format("제 {0}(당)기 [{1}-01-01 ~ {2}]", term, dtpDate.DateTime.Year, dtpDate.DateText);
            band_PrevTerm.Header = string.Format("제 {0}(전)기 [{1}-01-01 ~ {1}-12-31]", term - 1, dtpDate.DateTime.Year - 1);

            DataTable dtTable;
            if (tabMain.SelectedIndex == 0)
            {
                dtTable = this.RefreshSheet1();
            }
            else
            {
                dtTable = this.RefreshSheet2();
            }

            grid.ItemsSource = dtTable;

            this.Cursor = Cursors.Arrow;

            // An empty result shows a floating message. Otherwise the grid view takes the focus so
            // the keyboard can be used at once.
            if (dtTable.Rows.Count == 0) FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            if (dtTable.Rows.Count > 0) grid.View.Focus();
        }

        private DataTable RefreshSheet1()
        {
            DataTable dtTable;
            string sql = this.GetSQL();
            dtTable = GVar.Db.GetDataTable(sql);

            // AddUREarnings must run before AddCategorySum so that net income reaches the category
            // sums. GroupAcnt runs inside AddCategorySum, so group names are set before
            // FitAcntName pads and numbers them.
            this.AddUREarnings(dtTable);
            this.AddCategorySum(dtTable);
            this.FitAcntName(dtTable);

            // The balance columns are added only now because CalcBalance is the first step that
            // writes them.
            dtTable.Columns.Add("cur_amt1", typeof(double));
            dtTable.Columns.Add("cur_amt2", typeof(double));
            dtTable.Columns.Add("pre_amt1", typeof(double));
            dtTable.Columns.Add("pre_amt2", typeof(double));
            this.CalcBalance(dtTable);

            // AcceptChanges marks every added row as unchanged, so the bound table holds no
            // pending edits.
            dtTable.AcceptChanges();

            // The display sort differs from the row order. A category row has a null account_code,
            // and DataView sorts null before any value, so each category row shows above its
            // accounts. Each X99 total sorts after the codes that share its first digit.
            dtTable.DefaultView.Sort = "cate_code, account_code";
            
            return dtTable;
        }

        private DataTable RefreshSheet2()
        {
            DataTable dtTable;
            string sql = this.GetSQL();
            dtTable = GVar.Db.GetDataTable(sql);

            this.AddUREarnings(dtTable);
            this.AddCategorySum(dtTable);
            this.FitAcntName(dtTable);

            dtTable.Columns.Add("cur_amt1", typeof(double));
            dtTable.Columns.Add("cur_amt2", typeof(double));
            dtTable.Columns.Add("pre_amt1", typeof(double));
            dtTable.Columns.Add("pre_amt2", typeof(double));
            this.CalcBalance(dtTable);

            dtTable.AcceptChanges();

            dtTable.DefaultView.Sort = "cate_code, account_code";
            
            return dtTable;
        }

        private string GetSQL()
        {
            StringBuilder sb = new StringBuilder();
            // The outer query regroups the inner sums by summary account and marks every resulting
            // row with lv 9.
            sb.Append("SELECT a.cate_code, a.code AS account_code, a.name AS account_name, a.balance_side, 9 AS lv");
            sb.Append(", SUM(s.cur_debit) AS cur_debit, SUM(s.cur_credit) AS cur_credit, SUM(s.pre_debit) AS pre_debit, SUM(s.pre_credit) AS pre_credit");
            sb.Append(" FROM (");
            // 당기분 가져오기
            sb.Append("SELECT a1.sum_code");
            // This branch adds the current-year debits and credits, from 1 January up to the
            // selected date, for the login office. Only accounts whose category code sorts below
            // '400' are included.
            sb.Append(", SUM(d.dr_amt) AS cur_debit, SUM(d.cr_amt) AS cur_credit, 0 AS pre_debit, 0 AS pre_credit");
            sb.Append(" FROM accountbook_m m");
            sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
            sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#", dtpDate.DateTime.ToString("yyyy-01-01"), dtpDate.DateText);
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.Append(" AND a1.cate_code < '400'");
            sb.Append(" GROUP BY a1.sum_code");
            sb.Append(" UNION ALL ");
            // 전기분 가져오기
            sb.Append("SELECT a1.sum_code");
            // The prior-year yearly balances go into both the cur_* and pre_* columns. The current
            // term therefore carries last year's amounts plus this year's entries, while the
            // previous term holds only last year's.
            sb.Append(", SUM(d.dr_amt) AS cur_debit, SUM(d.cr_amt) AS cur_credit, SUM(d.dr_amt) AS pre_debit, SUM(d.cr_amt) AS pre_credit");
            sb.Append(" FROM account_yearly_bs d");
            sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
            sb.AppendFormat(" WHERE d.yyyy = {0}", dtpDate.DateTime.Year - 1);
            sb.AppendFormat(" AND d.ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.Append(" GROUP BY a1.sum_code");
            sb.Append(") AS s");
            // The inner join with account_category drops any summary account whose category is
            // missing from that table.
            sb.Append(" INNER JOIN accounts a ON s.sum_code = a.code");
            sb.Append(" INNER JOIN account_category c ON a.cate_code = c.code");
            sb.Append(" GROUP BY a.cate_code, a.code, a.name, a.balance_side");

            sb.Append(" ORDER BY a.cate_code, a.code");

            return sb.ToString();
        }

        /// <summary>
        /// 당기순이익(손익계산서와 같은 기간과 사업장)을 미처분이익잉여금 행의 당기 대변에 더한다. 그 계정의 전표가 없으면
        /// 행을 만든다. 분류 합계보다 먼저 더해야 자본과 부채및자본총계에 들어간다.
        /// </summary>
        private void AddUREarnings(DataTable _dtTable)
        {
            double netIncome = AccountBookMstTable.GetNetIncome(GVar.Db, new DateTime(dtpDate.DateTime.Year, 1, 1), dtpDate.DateTime.Date, GVar.LoginUser.OfficeCode);
            // With zero net income nothing is added, and no row is created.
            if (netIncome == 0) return;

            DataRow acnt = GVar.Db.GetDataRow("accounts", "name", "미처분이익잉여금", false);
            if (acnt == null) return;
            // The sheet's lines are the summary accounts (sum_code) that GetSQL groups by.
            if (acnt["sum_code"].ToString() != "" && acnt["sum_code"].ToString() != acnt["code"].ToString())
                acnt = GVar.Db.GetDataRow("accounts", "code", acnt["sum_code"].ToString(), false) ?? acnt;

            // The match is by account_code, so net income lands on the sheet line that GetSQL
            // produced for that summary account, if one exists.
            DataRow row = _dtTable.Rows.Cast<DataRow>().FirstOrDefault(r => r["account_code"].ToString() == acnt["code"].ToString());
            if (row == null)
            {
                row = _dtTable.NewRow();
                row["cate_code"] = acnt["cate_code"];
                row["account_code"] = acnt["code"];
                row["account_name"] = acnt["name"];
                row["balance_side"] = acnt["balance_side"];
                row["lv"] = 9;
                _dtTable.Rows.Add(row);
            }
            // A null credit counts as 0. The pre_* columns of a newly created row stay null, and
            // CalcBalance treats them as 0.
            row["cur_credit"] = ((row["cur_credit"] == DBNull.Value) ? 0 : (double)row["cur_credit"]) + netIncome;
        }

        private void AddCategorySum(DataTable _dtTable)
        {
            string sql = "SELECT code, name, lv, parent_code, balance_side, kind_code FROM account_category WHERE kind_code <= 3 ORDER BY code";
            // Loads the category tree (code, level, parent) and adds four sum columns that default
            // to 0, so the additions below never meet a null.
            DataTable dtCate = GVar.Db.GetDataTable(sql);

            string[] fields = new string[] { "cur_debit", "cur_credit", "pre_debit", "pre_credit" };
            for (int i = 0; i < fields.Length; i ++)
            {
                DataColumn dc = new DataColumn(fields[i], typeof(double));
                dc.DefaultValue = 0;
                dtCate.Columns.Add(dc);
            }

            // The primary key on code is what lets Rows.Find look up categories in both loops.
            GVar.Db.CreateTablePrimaryKey(dtCate, new string[] { "code" });

            string cateCode;
            foreach (DataRow dr in _dtTable.Rows)
            {
                cateCode = dr["cate_code"].ToString();
                DataRow cateRow = dtCate.Rows.Find(cateCode);
                // If an account's category is missing, a message is shown and the method returns.
                // No category or total rows are added in that case.
                if (cateRow == null)
                {
                    MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-1)");
                    return;
                }

                for (int i = 0 ; i < fields.Length ; i ++)
     			{
                    // A null amount leaves the category sum unchanged.
                    if (dr[fields[i]] == DBNull.Value) cateRow[fields[i]] = (double)cateRow[fields[i]];
                    else cateRow[fields[i]] = (double)cateRow[fields[i]] + (double)dr[fields[i]];
     			}                
            }

            string parentCode;
            DataRow parentRow;
            // Level 2 is rolled into its parent before level 1 is rolled up. A level-1 category
            // therefore passes on its own accounts plus all of its level-2 children to level 0.
            for (int level = 2; level > 0; level --)
            {
                DataRow[] drs = dtCate.Select("lv = " + level);
                foreach (DataRow dr in drs)
                {
                    parentCode = dr["parent_code"].ToString();
                    parentRow = dtCate.Rows.Find(parentCode);
                    if (parentRow == null)
                    {
                        MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-2)");
                        return;
                    }

                    for (int i = 0; i < fields.Length; i++)
                    {
                        parentRow[fields[i]] = (double)parentRow[fields[i]] + (double)dr[fields[i]];
                    }
                }
            }
            DataRow nodeRow;
            foreach (DataRow dr in dtCate.Rows)
            {
                nodeRow = _dtTable.NewRow();
                nodeRow["cate_code"] = dr["code"];
                nodeRow["account_name"] = dr["name"];
                nodeRow["balance_side"] = dr["balance_side"];
                nodeRow["lv"] = dr["lv"];
                // Level-0 category rows are added without amounts, so they act as headings. Their
                // figures appear in the X99 total rows instead.
                if (Convert.ToSByte(dr["lv"]) > 0)
                {
                    for (int i = 0; i < fields.Length; i ++) nodeRow[fields[i]] = dr[fields[i]];
                }                

                _dtTable.Rows.Add(nodeRow);
            }

            // Grouping runs after the category sums are taken, so merging rows changes the visible
            // lines but not any total.
            if (tabMain.SelectedIndex == 1)
            {
                this.GroupAcnt(_dtTable, fields, "'10100', '10200', '10300', '10400'", "현금및현금성자산");
                this.GroupAcnt(_dtTable, fields, "'10500', '10600', '10700'", "단기투자자산");
                this.GroupAcnt(_dtTable, fields, "'10800', '11000', '11200'", "매출채권");
                this.GroupAcnt(_dtTable, fields, "'17600', '17700'", "장기투자자산");
                this.GroupAcnt(_dtTable, fields, "'25100', '25200'", "매입채무");
            }
            
            // totalSum collects the level-0 figures only for categories whose kind_code is 2 or 3.
            // The query limits kind_code to at most 3, and the test here requires it to be above
            // 1.
            double[] totalSum = new double[fields.Length];
            DataRow[] totalRows = dtCate.Select("lv = 0");
            foreach (DataRow dr in totalRows)
            {
                nodeRow = _dtTable.NewRow();
                // The total row's code is the first digit of the category code followed by 99, so
                // the total sorts after every code starting with that digit.
                nodeRow["cate_code"] = dr["code"].ToString().Substring(0, 1) + "99";
                nodeRow["account_name"] = dr["name"] + "총계";
                nodeRow["balance_side"] = dr["balance_side"];
                nodeRow["lv"] = dr["lv"];
                for (int i = 0; i < fields.Length; i++)
                {
                    nodeRow[fields[i]] = dr[fields[i]];

                    if (Convert.ToSByte(dr["kind_code"]) > 1 && dr[fields[i]] != DBNull.Value) totalSum[i] += (double)dr[fields[i]];
                }
                _dtTable.Rows.Add(nodeRow);
            }

            // Adds the final 999 row, which holds the kind 2 and 3 totals and has balance_side 1.
            nodeRow = _dtTable.NewRow();
            nodeRow["cate_code"] = "999";
            nodeRow["account_name"] = "부채및자본총계";
            nodeRow["balance_side"] = 1;
            nodeRow["lv"] = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                nodeRow[fields[i]] = totalSum[i];
            }
            _dtTable.Rows.Add(nodeRow);
        }

        private void GroupAcnt(DataTable _dtTable, string[] _sumfields, string _acntCodes, string _groupAcntName)
        {
            DataRow[] foundRows;
            // _acntCodes is put straight into the IN clause, so it must be a list of quoted,
            // comma-separated codes.
            foundRows = _dtTable.Select(string.Format("account_code IN ({0})", _acntCodes));
            if (foundRows.Length == 0) return;

            double?[] sumVals = new double?[_sumfields.Length];
            // Sums are computed only when two or more rows match. Compute ignores nulls and
            // returns DBNull only when every matched value is null, and then the first row keeps
            // its own value. For example, matched cur_debit values of 300 and 200 give the kept
            // row 500.
            if (foundRows.Length > 1)
            {
                for (int i = 0; i < sumVals.Length; i++)
                {
                    object oNum = _dtTable.Compute(string.Format("Sum({0})", _sumfields[i]), string.Format("account_code IN ({0})", _acntCodes));
                    if (oNum != DBNull.Value) sumVals[i] = (double)oNum;
                }
            }
            // The first matched row becomes the group line. Setting lv to 8 keeps it in the amt1
            // column and gives it account-style indentation.
            DataRow firstRow = foundRows[0];
            firstRow["account_name"] = _groupAcntName;
            firstRow["lv"] = 8;
            if (foundRows.Length > 1)
            {
                for (int i = 0; i < _sumfields.Length; i++)
                {
                    if (sumVals[i].HasValue) firstRow[_sumfields[i]] = sumVals[i];
                }
            }
            // The other matched rows are removed, so only the group line remains.
            for (int i = 1; i < foundRows.Length ; i++)
            {
                _dtTable.Rows.Remove(foundRows[i]);
            }
        }

        private void FitAcntName(DataTable _dtTable)
        {
            // The indentation and width passed to GetFitAccountName are chosen per level. Level 0,
            // level 1 and level 2 each use their own entry, and every other level (the account
            // rows at 9 and the group rows at 8) uses the last one.
            string[] beforeStr = new string[] { new string(' ', 2), new string(' ', 3), new string(' ', 6), new string(' ', 7) };
            int[] fitByte = new int[] { 28, 23, 20, 23 };
            int lv1Count = 0, lv2Count = 0;
            string itemStr;
            int itemByte;
            string itemOrder;
            string fittedName;
            sbyte level;
            foreach (DataRow dr in _dtTable.Rows)
            {
                level = Convert.ToSByte(dr["lv"]);
                // A level-0 row resets both counters, and so does each X99 total row. Numbering
                // therefore follows row order: after a level-0 row, level-1 rows get Roman
                // numerals 1, 2, 3 and so on. Each level-1 row restarts the "(n)" numbers of the
                // level-2 rows under it.
                if (level == 0)
                {
                    lv1Count = 0; lv2Count = 0;
                    itemStr = beforeStr[0];
                    itemByte = fitByte[0];
                    itemOrder = "";
                }
                else if (level == 1)
                {
                    lv1Count++;
                    lv2Count = 0;
                    itemStr = beforeStr[1];
                    itemByte = fitByte[1];
                    itemOrder = StringUtil.GetRomaNum(lv1Count) + ". ";
                }
                else if (level == 2)
                {
                    lv2Count++;
                    itemStr = beforeStr[2];
                    itemByte = fitByte[2];
                    itemOrder = string.Format("({0}) ", lv2Count);
                }
                else
                {
                    itemStr = beforeStr[3];
                    itemByte = fitByte[3];
                    itemOrder = "";
                }
                fittedName = string.Format("{0}{1}{2}", itemStr, itemOrder, AccountsTable.GetFitAccountName(dr["account_name"].ToString(), itemByte));
                dr["account_name"] = fittedName;
            }
        }

        private void CalcBalance(DataTable _dtTable)
        {
            double amt;
            string[] fields;
            sbyte balanceSide;
            foreach (DataRow dr in _dtTable.Rows)
            {
                // Level-0 heading rows whose code ends in 00 are skipped, so they show no balance.
                // Total rows ending in 99, and the 999 row, are still calculated.
                if (Convert.ToSByte(dr["lv"]) == 0 && dr["cate_code"].ToString().Substring(1, 2) == "00") continue;

                fields = new string[] { "cur", "pre" };
                for (int i = 0; i < 2; i++)
                {
                    double dbAmt = (dr[fields[i] + "_debit"] == DBNull.Value) ? 0 : (double)dr[fields[i] + "_debit"];
                    double crAmt = (dr[fields[i] + "_credit"] == DBNull.Value) ? 0 : (double)dr[fields[i] + "_credit"];

                    amt = 0;
                    balanceSide = Convert.ToSByte(dr["balance_side"]);
                    // A balance_side of 0 gives debit minus credit, and any other value gives
                    // credit minus debit. For example, debit 500 and credit 200 give 300 on side 0
                    // and -300 otherwise.
                    if (balanceSide == 0) amt = dbAmt - crAmt;
                    else amt = crAmt - dbAmt;

                    sbyte lv = Convert.ToSByte(dr["lv"]);
                    // The result goes into amt1 for rows at level 8 or higher, meaning account and
                    // group lines. Category and total rows get amt2, which gives the sheet two
                    // amount columns.
                    if (lv >= 8) dr[fields[i] + "_amt1"] = amt;
                    else dr[fields[i] + "_amt2"] = amt;
                }
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGrid grid;
            // Print and Excel export act only on the grid of the selected tab.
            if (tabMain.SelectedIndex == 0) grid = this.dataGrid1;
            else grid = this.dataGrid2;

            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = this.Title;
            // The printed header shows the window title and the login office name.
            content.Header.LeftText = GVar.LoginUser.OfficeName;

            grid.PrintDialog(content, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            MjDataGrid grid;
            if (tabMain.SelectedIndex == 0) grid = this.dataGrid1;
            else grid = this.dataGrid2;
            
            GMod.ExportToExcel(grid);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tabMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change that removes no item (the initial selection) is ignored.
            if (e.RemovedItems.Count == 0) return;

            // Switching to the second tab runs a query automatically, but only while its grid has
            // never been filled.
            if (tabMain.SelectedIndex == 1 && dataGrid2.ItemsSource == null)
            {
                ControlsUtil.PerformClick(btnQuery);
            }
        }
    }
}
