/*
 * Builds a balance report of accounting entries for the logged-in office over a chosen date range,
 * splitting amounts into transfer and cash parts on the debit and credit sides. RefreshSheet
 * queries per-account sums; AddCategorySum then appends subtotal rows for account categories, and
 * AddGrandTotal appends three closing rows: the period subtotal, today's and the previous balance,
 * and a grand total. Rows are told apart by lv: 9 for accounts, the category level for subtotals
 * and -1 for totals, and a DataView sort on cate_code and account_code sets their order. Toolbar
 * buttons and F5, F7, F8 and Escape query, print, export to Excel or close.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjWpfControls;    //sheet_grid
using J3Main.DbObject;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using MjWpfForms;
using MjLib.DB;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using System.ComponentModel;

namespace J3Main
{
    /// <summary>
    /// AcntDailyBalanceSheetUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class AcntDailyBalanceSheetUC : MdiChildCommon
    {
        /// <summary>
        /// Form settings are keyed by the class name, and the grid config in the constructor is
        /// derived from the form config's ID.
        /// </summary>
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;

        public AcntDailyBalanceSheetUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls())
                this.Close();
        }

        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
                return false;

            InitSpread();
            // The range defaults to today, so the first query covers a single day.
            termDate.ToDay();
            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.NO_CHECKBOX);

            // Each amount column shows zeros (isHideZero false) using the configured decimal
            // count; debit_tot and credit_tot are computed columns added later in RefreshSheet.
            dataGrid1.SetColumnTypeNumber("debit_tot", GVar.ConfigDB.OptAmtDecNum, isHideZero: false);
            dataGrid1.SetColumnTypeNumber("debit_trans", GVar.ConfigDB.OptAmtDecNum, isHideZero: false);
            dataGrid1.SetColumnTypeNumber("debit_cash", GVar.ConfigDB.OptAmtDecNum, isHideZero: false);
            dataGrid1.SetColumnTypeNumber("credit_cash", GVar.ConfigDB.OptAmtDecNum, isHideZero: false);
            dataGrid1.SetColumnTypeNumber("credit_trans", GVar.ConfigDB.OptAmtDecNum, isHideZero: false);
            dataGrid1.SetColumnTypeNumber("credit_tot", GVar.ConfigDB.OptAmtDecNum, isHideZero: false);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view-or-use authority the window closes after rendering, and no message is
            // shown.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, _isShowMsg: false))
            {
                this.Close();
                return;
            }
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        //전체 윈도우에서 키 액션 받기
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnPrint.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnExcel.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// 계정과목 그룹별 합계를 추가, 합계도 합한다.
        /// 계정과목명은 그룹별 구분에 따라 속성을 추가한다.
        /// </summary>
        private void RefreshSheet()
        {
            // A range longer than one year is refused before any query runs.
            if (termDate.IsMoreThenOneYear())
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_VIEW_OVER_YEAR);
                return;
            }

            this.Cursor = Cursors.Wait;

            // Dates are wrapped in # delimiters, and account '10100' is left out. A transfer
            // amount is the entry amount minus its cash part. Because dr_amt * 0 + cash_amt is
            // NULL whenever dr_amt is NULL, a line's cash_amt counts toward debit_cash only when
            // it has a debit amount, and the same holds for credit. Every row gets lv 9, marking
            // it as an account row.
            string sql = string.Format(@"SELECT a.cate_code, d.account_code, a.name AS account_name, 9 AS lv
, SUM(d.dr_amt - d.cash_amt) AS debit_trans, SUM(d.cr_amt - d.cash_amt) AS credit_trans
, SUM(d.dr_amt * 0 + d.cash_amt) AS debit_cash, SUM(d.cr_amt * 0 + d.cash_amt) AS credit_cash
FROM accountbook_m m
INNER JOIN accountbook_d d ON m.midx = d.midx
INNER JOIN accounts a ON d.account_code = a.code
INNER JOIN account_category c ON a.cate_code = c.code
WHERE m.dealdate BETWEEN #{0}# AND #{1}#
AND m.ocode = {2}
AND d.account_code <> '10100'
GROUP BY a.cate_code, d.account_code, a.name",
termDate.Text1, termDate.Text2, GVar.LoginUser.OfficeCode);

            DataTable dtTable = GVar.Db.GetDataTable(sql);
            // Category rows are appended before names are fitted, so their bracketed names also
            // pass through GetFitAccountName with width 20; AddGrandTotal runs afterwards and fits
            // its own labels at width 24.
            AddCategorySum(dtTable);

            foreach (DataRow dr in dtTable.Rows)
            {
                dr["account_name"] = AccountsTable.GetFitAccountName(dr["account_name"].ToString(), 20);
            }

            // The grand totals sum only lv 9 rows, so the category rows already in the table are
            // not counted twice.
            AddGrandTotal(dtTable);

            //계산된 컬럼 추가하고 표 바인딩
            dtTable.Columns.Add("debit_tot", typeof(double), "ISNULL(debit_trans, 0) + ISNULL(debit_cash, 0)");
            // ISNULL treats a missing transfer or cash part as 0, so total rows that set only the
            // cash columns still get a value. AcceptChanges then marks every row as unchanged.
            dtTable.Columns.Add("credit_tot", typeof(double), "ISNULL(credit_trans, 0) + ISNULL(credit_cash, 0)");
            dtTable.AcceptChanges();

            //Account Code로 정렬(합계는 맨 밑으로)********
            dtTable.DefaultView.Sort = "cate_code, account_code";

            // The grid shows the table through its DefaultView sort. A category row shares
            // cate_code with its accounts and has a null account_code, which sorts ahead of them.
            // The '999' rows keep the order 1, 2, 3 given by account_code.
            dataGrid1.ItemsSource = dtTable;

            #region 메시지 출력, 행 선택
            if (dtTable.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

            if (dtTable.Rows.Count > 0)
                dataGrid1.View.Focus();
            #endregion

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Access는 그룹별 합계가 모두 하나의 계산식으로 될 수 없어(하위계산 SUM뿐 아니라 DataRow.Select 필터도 그룹코드 변경되어 불가능)
        /// DataTable 객체만들어 Row 복사하면서 합계 구함 20.11.09
        /// </summary>
        /// <param name="_dtTable"></param>
        private void AddCategorySum(DataTable _dtTable)
        {
            // Only categories with lv above 0 get subtotals; an account whose cate_code is not
            // among them triggers the CASE-1 message.
            string sql = "SELECT code, name, lv, parent_code FROM account_category WHERE lv > 0";
            DataTable dtCategory = GVar.Db.GetDataTable(sql);

            string[] amts = new string[] { "debit_trans", "credit_trans", "debit_cash", "credit_cash" };
            for (int i = 0; i < amts.Length; i++)
            {
                // A default of 0 starts every category at zero, so the (double) casts below never
                // meet DBNull.
                DataColumn col = new DataColumn(amts[i], typeof(double));
                col.DefaultValue = 0;

                dtCategory.Columns.Add(col);
            }

            // The primary key on code lets Rows.Find look up categories by code.
            GVar.Db.CreateTablePrimaryKey(dtCategory, "code");

            string gCode;
            DataRow drGroup;
            foreach (DataRow dr in _dtTable.Rows)
            {
                gCode = dr["cate_code"].ToString();
                drGroup = dtCategory.Rows.Find(gCode);

                // On an unknown category the method shows a message and returns without appending
                // any subtotal row, but RefreshSheet still goes on to add the grand totals.
                if (drGroup == null)
                {
                    MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-1)");
                    return;
                }

                for (int i = 0; i < amts.Length; i++)
                {
                    // A NULL amount leaves the group total unchanged.
                    if (dr[amts[i]] == DBNull.Value)
                        drGroup[amts[i]] = ((double)drGroup[amts[i]]);
                    else
                        drGroup[amts[i]] = ((double)drGroup[amts[i]]) + ((double)dr[amts[i]]);
                }
            }

            string parentCode;
            DataRow parDr;
            // The body runs once, with lev = 2: each level-2 category adds its totals into the
            // parent found by parent_code. For example, level-2 totals of 100 and 50 under one
            // parent add 150 to what that parent already holds from its own accounts.
            for (int lev = 2; lev > 1; lev--)
            {
                DataRow[] drSel = dtCategory.Select("lv = " + lev);
                foreach (DataRow dr in drSel)
                {
                    parentCode = dr["parent_code"].ToString();
                    parDr = dtCategory.Rows.Find(parentCode);
                    if (parDr == null)
                    {
                        MessageBox.Show("계정과목 그룹별 합계 계산도중 오류발생!(CASE-2)");
                        return;
                    }

                    for (int i = 0; i < amts.Length; i++)
                        parDr[amts[i]] = ((double)parDr[amts[i]]) + ((double)dr[amts[i]]);
                }
            }

            //추가된 그룹의 각각 합계을 계정과목Table에 추가
            bool isZero;
            DataRow newDr;
            foreach (DataRow dr in dtCategory.Rows)
            {
                // isZero becomes true as soon as any of the four amounts is non-zero; only such
                // categories get a row, so empty ones are left out.
                isZero = false;
                for (int i = 0; i < amts.Length; i++)
                {
                    if ((double)dr[amts[i]] != 0)
                    {
                        isZero = true;
                        break;
                    }
                }

                if (isZero)
                {
                    newDr = _dtTable.NewRow();

                    newDr["cate_code"] = dr["code"];

                    // Level-1 names are wrapped in square brackets, level-2 names in angle
                    // brackets, and deeper levels are shown as they are; account_code stays null.
                    switch (Convert.ToSByte(dr["lv"]))
                    {
                        case 1:
                            newDr["account_name"] = string.Format("[{0}]", dr["name"]);
                            break;
                        case 2:
                            newDr["account_name"] = string.Format("<{0}>", dr["name"]);
                            break;
                        default:
                            newDr["account_name"] = dr["name"];
                            break;
                    }

                    // lv is copied over, so these rows are kept out of AddGrandTotal's lv = 9 sum.
                    newDr["lv"] = dr["lv"];
                    newDr["debit_trans"] = dr["debit_trans"];
                    newDr["credit_trans"] = dr["credit_trans"];
                    newDr["debit_cash"] = dr["debit_cash"];
                    newDr["credit_cash"] = dr["credit_cash"];

                    _dtTable.Rows.Add(newDr);
                }
            }
        }

        /// <summary>
        /// 테이블 마지막에 합계계산 로우 추가(합계, 합계계산 역전표...)
        /// </summary>
        /// <param name="_dtTable"></param>
        private void AddGrandTotal(DataTable _dtTable)
        {
            // The index order matters below: index 1 is debit_cash and index 2 is credit_cash.
            string[] amts = new string[] { "debit_trans", "debit_cash", "credit_cash", "credit_trans" };
            double[] totamt = new double[amts.Length];

            for (int i = 0; i < totamt.Length; i++)
            {
                // Compute returns DBNull when no lv 9 row has a value, and that is treated as 0.
                object amt = _dtTable.Compute(string.Format("Sum({0})", amts[i]), "lv = 9");
                if (amt != DBNull.Value)
                    totamt[i] = (double)amt;
                else
                    totamt[i] = 0;
            }

            //기본 합계
            DataRow newDr = _dtTable.NewRow();
            // All three total rows use cate_code '999' and lv -1, and account_code 1 to 3 fixes
            // their order.
            newDr["cate_code"] = "999";
            newDr["account_code"] = "1";
            newDr["account_name"] = AccountsTable.GetFitAccountName("금일소계", 24);
            newDr["lv"] = -1;
            for (int i = 0; i < totamt.Length; i++)
                newDr[amts[i]] = totamt[i];
            _dtTable.Rows.Add(newDr);

            //자금잔고
            double olddeBal = AccountBookMstTable.GetCashBalance(GVar.Db, termDate.SelectedDate1.AddDays(-1), GVar.LoginUser.OfficeCode);
            // The previous balance is read as of the day before the range starts; today's balance
            // adds credit_cash and subtracts debit_cash. Example: a previous balance of 1000,
            // credit_cash 300 and debit_cash 200 give 1100.
            double newdeBal = olddeBal + totamt[2] - totamt[1];

            newDr = _dtTable.NewRow();
            newDr["cate_code"] = "999";
            newDr["account_code"] = "2";
            newDr["account_name"] = "< 금일잔고 / 전일잔고 >";
            newDr["lv"] = -1;
            // Today's balance goes in the debit cash column and the previous balance in the credit
            // cash column.
            newDr["debit_cash"] = newdeBal;
            newDr["credit_cash"] = olddeBal;
            _dtTable.Rows.Add(newDr);

            //합계 계산 역전표
            double[] calctot = (double[])totamt.Clone();
            // The total row adds today's balance to debit cash and the previous balance to credit
            // cash. With the numbers above, both sides come to 1300 (200 + 1100 and 300 + 1000),
            // so the cash columns balance.
            calctot[1] += newdeBal;
            calctot[2] += olddeBal;

            newDr = _dtTable.NewRow();
            newDr["cate_code"] = "999";
            newDr["account_code"] = "3";
            newDr["account_name"] = AccountsTable.GetFitAccountName("합계", 24);
            newDr["lv"] = -1;
            for (int i = 0; i < calctot.Length; i++)
                newDr[amts[i]] = calctot[i];
            _dtTable.Rows.Add(newDr);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjWpfControls.MjDataGridPrintContent dgp = new MjWpfControls.MjDataGridPrintContent();
            // The printout uses the window title as its heading, the office name on the left of
            // the header and landscape layout.
            dgp.Header.Title = this.Title;
            dgp.Header.LeftText = GVar.LoginUser.OfficeName;

            dgp.IsLandscape = true;

            dataGrid1.PrintDialog(dgp);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
