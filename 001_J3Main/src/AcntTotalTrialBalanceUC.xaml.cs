/*
 * A WPF MDI child form that builds a trial balance up to a selected date for the logged-in office.
 * Each account's prior-year figures and its journal sums from the start of the selected year are
 * combined. RefreshSheet runs the query, and AddCategorySum rolls the account amounts up into
 * category subtotal rows. The names are then decorated by level, CalcBalance fills each row's side
 * balance, and AddGrandTotal appends a total of the account rows only. The result is sorted and
 * bound to the grid. Settings, permission check, shortcut keys, print and Excel export follow the
 * same pattern as the other sheet forms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Text;
using System.Data;
using DevExpress.Data;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Properties;
using J3Main.DbObject;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking.Base;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class AcntTotalTrialBalanceUC : MdiChildCommon
    {
        #region Form 변수

        /// <summary>폼별 사용자 설정 정보</summary>
        private IConfigManager m_cfgForm;
        /// <summary>표시 그리드 설정 정보</summary>
        private IConfigManager m_cfgGrid;

        #endregion

        #region Init, Loaded

        public AcntTotalTrialBalanceUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls())
            {
                Close();
                return;
            }
        }

        /// <summary>
        /// The date picker starts at today, which sets both the year and the end date of the query.
        /// </summary>
        private Boolean InitControls()
        {
            if (!LoadedCommon(m_cfgForm)) return false;
            InitSpread();
            dtpDate.ToDay();
            return true;
        }

        /// <summary>
        /// No grid total summary is added here; the totals come from the row that AddGrandTotal
        /// appends to the table.
        /// </summary>
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.FixedTotalSummary);
            dataGrid1.SetColumnTypeNumber("debit_balance", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.SetColumnTypeNumber("debit", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.SetColumnTypeNumber("credit", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.SetColumnTypeNumber("credit_balance", GVar.ConfigDB.OptAmtDecNum, false, false);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                Close();
                return;
            }
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        #endregion

        #region Shortcut Key

        /// <summary>
        /// Each F-key or Escape acts only with no modifiers, clicks the matching button and marks
        /// the event handled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

        #region 메뉴 및 버튼

        /// <summary>조회 버튼 클릭</summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void RefreshSheet()
        {
            this.Cursor = Cursors.Wait; 

            StringBuilder sb = new StringBuilder();
            // Account rows get lv 9, which sets them apart from category rows (lv 1 or 2) and the
            // grand total row (lv -1). AddGrandTotal relies on this to sum accounts only.
            sb.Append("SELECT a.cate_code, s.account_code, a.name AS account_name, a.balance_side, 9 AS lv");
            sb.Append(", SUM(s.debit) AS debit, SUM(s.credit) AS credit");
            // The derived table s unions two sources: the yearly figures for year Y-1, and the
            // journal sums from January 1 of year Y to the selected date. The outer query then
            // adds them per account. For an account with 1,000 debit in Y-1's yearly row and 300
            // debit in this year's journal, s holds both rows and debit becomes 1,300.
            sb.Append(" FROM ((");
            sb.Append("SELECT d.account_code");
            sb.Append(", d.dr_amt AS debit, d.cr_amt AS credit");
            sb.Append(" FROM account_yearly_bs d");
            sb.AppendFormat(" WHERE d.yyyy = {0}", dtpDate.DateTime.Year - 1);
            sb.AppendFormat(" AND d.ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.Append(" UNION ALL ");
            sb.Append("SELECT d.account_code");
            sb.Append(", SUM(d.dr_amt) AS debit, SUM(d.cr_amt) AS credit");
            sb.Append(" FROM accountbook_m m");
            sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#"
                , dtpDate.DateTime.ToString("yyyy-01-01"), dtpDate.DateText);
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.Append(" GROUP BY d.account_code");
            sb.Append(") AS s");
            sb.Append(" INNER JOIN accounts a ON s.account_code = a.code)");
            sb.Append(" INNER JOIN account_category c ON a.cate_code = c.code");
            sb.Append(" GROUP BY a.cate_code, s.account_code, a.name, a.balance_side");
            sb.Append(" ORDER BY a.cate_code, s.account_code");
            String SQL = sb.ToString();

            DataTable dtTable = GVar.Db.GetDataTable(SQL);
            // The category rows are added before the naming loop and CalcBalance, so they get
            // decorated names and balances too.
            AddCategorySum(dtTable);
            foreach (DataRow row in dtTable.Rows)
            {
                String account_name = AccountsTable.GetFitAccountName(row["account_name"].ToString());
                // Level 1 category names are wrapped in ◀▶ and level 2 names in ◁▷. Account rows
                // (lv 9) keep the fitted name.
                SByte lv = Convert.ToSByte(row["lv"]);
                if (lv == 1)
                {
                    account_name = String.Format("◀{0}▶", account_name);
                }
                else if (lv == 2)
                {
                    account_name = String.Format("◁{0}▷", account_name);
                }
                row["account_name"] = account_name;
            }
            // These are plain columns rather than expression columns, so CalcBalance and
            // AddGrandTotal can assign them directly.
            dtTable.Columns.Add("debit_balance", typeof(double));
            dtTable.Columns.Add("credit_balance", typeof(double));
            CalcBalance(dtTable);
            // The grand total must come after CalcBalance, because it also sums the two balance
            // columns.
            AddGrandTotal(dtTable);//총합계 더하기

            dtTable.AcceptChanges();
            dtTable.DefaultView.Sort = "cate_code, account_code";
            dataGrid1.ItemsSource = dtTable;

            if (dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            if (dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }

            this.Cursor = Cursors.Arrow;
            return;
        }

        /// <summary>
        /// Category codes are loaded with a debit and a credit column starting at 0. Each account
        /// row's amounts are added to its own category, and each level 2 total is then added to its
        /// parent. Finally, one row is appended to the sheet for each category with a nonzero
        /// total. A missing category or parent shows a message and returns before any category row
        /// is appended.
        /// </summary>
        private void AddCategorySum(DataTable _dtTable)
        {
            //계정과목통제 그룹 합계 가져오기
            String SQL = "SELECT code, name, lv, parent_code, balance_side FROM account_category WHERE lv > 0";
            DataTable cateTable = GVar.Db.GetDataTable(SQL);
            String[] amt_column_list = new String[] { "debit", "credit" };//차변 대변 합계
            for (int i = 0; i < amt_column_list.Length; i++)
            {
                DataColumn col = new DataColumn(amt_column_list[i], typeof(double));
                // Adding a column with a default value fills the rows already loaded with 0, so
                // the double casts below never meet DBNull.
                col.DefaultValue = 0;
                cateTable.Columns.Add(col);
            }
            GVar.Db.CreateTablePrimaryKey(cateTable, "code");

            //계정과목 합계 > 통제계정 합계 위로 올리기
            foreach (DataRow row in _dtTable.Rows)
            {
                String cate_code = row["cate_code"].ToString();
                DataRow cateRow = cateTable.Rows.Find(cate_code);
                if (cateRow == null)
                {
                    MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-1)");
                    return;
                }

                for (int i = 0; i < amt_column_list.Length; i++)
                {
                    // A null amount on an account row leaves the category total unchanged.
                    if (row[amt_column_list[i]] == DBNull.Value)
                        cateRow[amt_column_list[i]] = (double)cateRow[amt_column_list[i]];
                    else
                        cateRow[amt_column_list[i]] = (double)cateRow[amt_column_list[i]] + (double)row[amt_column_list[i]];
                }
            }

            //대 > (중 합계)
            for (int lv = 2; lv > 1; lv--)
            {
                DataRow[] listRow = cateTable.Select("lv = " + lv);
                foreach (DataRow row in listRow)
                {
                    String parent_code = row["parent_code"].ToString();
                    DataRow parentRow = cateTable.Rows.Find(parent_code);
                    if (parentRow == null)
                    {
                        MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-2)");
                        return;
                    }

                    for (int i = 0; i < amt_column_list.Length; i++)
                    {
                        parentRow[amt_column_list[i]] = (double)parentRow[amt_column_list[i]] + (double)row[amt_column_list[i]];
                    }
                }
            }

            // Categories whose debit and credit are both 0 get no row. Appended rows carry the
            // category's code, name, side and level, with no account_code.
            foreach (DataRow row in cateTable.Rows)
            {
                bool need_append = false;
                for (int i = 0; i < amt_column_list.Length; i++)
                {
                    if ((double)row[amt_column_list[i]] != 0)
                    {
                        need_append = true;
                        break;
                    }
                }

                if (need_append)
                {
                    DataRow new_row = _dtTable.NewRow();
                    new_row["cate_code"] = row["code"];
                    new_row["account_name"] = row["name"];
                    new_row["balance_side"] = row["balance_side"];
                    new_row["lv"] = row["lv"];
                    new_row["debit"] = row["debit"];
                    new_row["credit"] = row["credit"];
                    _dtTable.Rows.Add(new_row);
                }
            }
        }

        /// <summary>
        /// Runs on every row, category rows included. Side 0 gets debit_balance = debit - credit,
        /// and any other side value gets credit_balance = credit - debit; the other balance column
        /// stays null. Example: side 1 with debit 50 and credit 80 gives credit_balance 30.
        /// </summary>
        private void CalcBalance(DataTable _dtTable)
        {
            foreach (DataRow row in _dtTable.Rows)
            {
                double debit = row["debit"] == DBNull.Value ? 0 : (double)row["debit"];
                double credit = row["credit"] == DBNull.Value ? 0 : (double)row["credit"];
                if (Convert.ToSByte(row["balance_side"]) == 0)
                {
                    row["debit_balance"] = debit - credit;
                }
                else
                {
                    row["credit_balance"] = credit - debit;
                }
            }
        }

        /// <summary>
        /// Only lv 9 rows are summed, so the category subtotals are not counted twice. Compute
        /// returns DBNull when no account rows exist, and that is stored as 0.
        /// </summary>
        private void AddGrandTotal(DataTable _dtTable)
        {
            String[] sum_column_list = new String[] { "debit", "credit", "debit_balance", "credit_balance" };
            double[] sum_data_list = new double[sum_column_list.Length];
            for (int i=0; i < sum_data_list.Length; i++)
            {
                Object result = _dtTable.Compute(String.Format("Sum({0})", sum_column_list[i]), "lv = 9");
                if (result != DBNull.Value)
                {
                    sum_data_list[i] = (double)result;
                }
                else
                {
                    sum_data_list[i] = 0;
                }
            }
            
            DataRow new_row = _dtTable.NewRow();
            // The total row uses category code "999", lv -1 and side 0, and has no account_code.
            new_row["cate_code"] = "999";
            new_row["account_name"] = AccountsTable.GetFitAccountName("합계");
            new_row["balance_side"] = 0;
            new_row["lv"] = -1;
            for (int i = 0; i < sum_data_list.Length; i++)
            {
                new_row[sum_column_list[i]] = sum_data_list[i];
            }
            _dtTable.Rows.Add(new_row);
        }

        /// <summary>인쇄 버튼 클릭</summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The printout is landscape, with the form title and the office name in the header.
            MjDataGridPrintContent print_content = new MjDataGridPrintContent();
            print_content.Header.Title = this.Title;
            print_content.Header.LeftText = GVar.LoginUser.OfficeName;
            print_content.IsLandscape = true;

            dataGrid1.PrintDialog(print_content, false);
        }

        /// <summary>Excel 버튼 클릭</summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>닫기 버튼 클릭</summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion


    }
}
