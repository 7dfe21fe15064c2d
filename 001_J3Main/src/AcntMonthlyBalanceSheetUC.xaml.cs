/*
 * A WPF MDI child form that lists, for the logged-in office and a chosen date range, each
 * account's summed debit and credit amounts from the journal, plus a balance on the account's own
 * side. The constructor loads the form and grid settings, Loaded sets up the grid and the default
 * period, and ContentRendered closes the form if the user lacks view permission. The query button,
 * or F5, runs RefreshSheet, which builds and runs the SQL, adds computed balance columns and binds
 * the result to the grid. Closing saves the form settings and the grid layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Text;
using System.Data;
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
    public partial class AcntMonthlyBalanceSheetUC : MdiChildCommon
    {
        #region Form 변수

        /// <summary>폼별 사용자 설정 정보</summary>
        private IConfigManager m_cfgForm;
        /// <summary>표시 그리드 설정 정보</summary>
        private IConfigManager m_cfgGrid;

        #endregion

        #region Init, Loaded

        /// <summary>
        /// The grid settings are looked up by the form settings' ID, so the form settings must be
        /// loaded first.
        /// </summary>
        public AcntMonthlyBalanceSheetUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If initialization fails, the form closes right away.
            if (!InitControls())
            {
                Close();
                return;
            }
        }

        private Boolean InitControls()
        {
            // LoadedCommon runs first, and a false result stops the grid setup and the default
            // period from being applied.
            if (!LoadedCommon(m_cfgForm)) return false;
            InitSpread();
            termDate.ThisMonth();
            return true;
        }

        /// <summary>
        /// The column names must match the aliases and computed columns that RefreshSheet produces.
        /// Each of the four amount columns uses the configured number of decimal places and gets a
        /// Sum total in the fixed summary row.
        /// </summary>
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.FixedTotalSummary);
            dataGrid1.SetColumnTypeNumber("debit_balance", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.SetColumnTypeNumber("debit", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.SetColumnTypeNumber("credit", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.SetColumnTypeNumber("credit_balance", GVar.ConfigDB.OptAmtDecNum, false, false);
            dataGrid1.AddTotalSummary("debit_balance", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("debit", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("credit", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
            dataGrid1.AddTotalSummary("credit_balance", GVar.ConfigDB.OptAmtDecNum, DevExpress.Data.SummaryItemType.Sum);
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
        /// Each shortcut works only with no modifier keys held. It acts through the button, so the
        /// same click handler runs, and marking the event handled stops further key processing.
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
            // Ranges longer than a year are refused before any query runs.
            if (termDate.IsMoreThenOneYear())
            {
                MsgBox.ShowInformation(Properties.Resources.MSG_VIEW_OVER_YEAR);
                return;
            }

            this.Cursor = Cursors.Wait;

            StringBuilder sb = new StringBuilder();
            // Debit and credit are summed from the detail lines, filtered by the master row's deal
            // date and office. The inner join to account_category leaves out accounts whose
            // category code has no match. The range ends are inserted as #-delimited date
            // literals.
            sb.Append("SELECT a.cate_code, d.account_code, a.name AS account_name, a.balance_side");
            sb.Append(", SUM(d.dr_amt) AS debit, SUM(d.cr_amt) AS credit");
            sb.Append(" FROM accountbook_m m");
            sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sb.Append(" INNER JOIN accounts a ON d.account_code = a.code");
            sb.Append(" INNER JOIN account_category c ON a.cate_code = c.code");
            sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#", termDate.Text1, termDate.Text2);
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);
            sb.Append(" GROUP BY a.cate_code, d.account_code, a.name, a.balance_side");
            sb.Append(" ORDER BY a.cate_code, d.account_code");
            String SQL = sb.ToString();

            DataTable dtTable = GVar.Db.GetDataTable(SQL);
            foreach (DataRow row in dtTable.Rows)
            {   
                // Each account name is replaced with the value from
                // AccountsTable.GetFitAccountName.
                row["account_name"] = AccountsTable.GetFitAccountName(row["account_name"].ToString());
            }
            // Only one balance column is filled, on the account's normal side. For example,
            // balance_side 0 with debit 500 and credit 200 gives debit_balance 300 and a null
            // credit_balance. Side 1 with debit 100 and credit 400 gives credit_balance 300. A
            // missing sum counts as 0. Any other side value leaves both columns null.
            dtTable.Columns.Add("debit_balance", typeof(double), "IIF(balance_side = 0, ISNULL(debit, 0) - ISNULL(credit, 0), null)");
            dtTable.Columns.Add("credit_balance", typeof(double), "IIF(balance_side = 1, ISNULL(credit, 0) - ISNULL(debit, 0), null)");
            // Accepting the changes clears the Modified state left on rows by the name
            // replacement.
            dtTable.AcceptChanges();
            dataGrid1.ItemsSource = dtTable;

            // An empty result shows a floating notice, and a non-empty one moves focus to the
            // grid.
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
