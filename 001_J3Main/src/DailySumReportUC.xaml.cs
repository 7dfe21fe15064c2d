/*
 * Shows, for a date range, per-customer sales and receipt amounts in dataGrid1 and per-account
 * cash income and outlay in dataGrid2. printGrid is bound to the same table as dataGrid1 for
 * printing. The constructor loads the form config and a grid config derived from its ID. Load sets
 * the range to today and formats the grids, and after rendering a view-right check gates an
 * automatic first query. RefreshSheet reads two stored flags that pick the office filter and
 * whether transfers are excluded, and it keeps the chosen office in m_ocode for the print header.
 * The option window may change those flags and the print widths, and on confirmation a new query
 * follows.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 일계표(일반) : 기간의 거래처별 매출과 수금, 경비 계정별 수입/지출 합계.
    /// 설정창(DailySumOptionWindow)의 "일계표(일반)_대체자료제외"는 경비의 대체 자료를 빼고,
    /// "일계표(일반)_타사업장내역보기"는 다른 사업장의 내역도 더한다. 인쇄는 printGrid 로 한다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class DailySumReportUC : MdiChildCommon
    {
        /// <summary>
        /// Prefix of the keys shared with the option window, e.g. "일계표(일반)_대체자료제외".
        /// </summary>
        private const string CFG_PREFIX = "일계표(일반)_";

        private IConfigManager m_cfgForm;
        /// <summary>
        /// Derived from the form config's ID, shared by both grids, and handed to the option
        /// window.
        /// </summary>
        private IConfigManager m_cfgGrid;
        // 조회한 사업장 (0 : 전체)
        private int m_ocode;

        public DailySumReportUC()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // The range starts at today so the automatic first query covers the current day.
            termDate1.ToDay();
            InitSpread();
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY, MjDataGrid.CustomSummaryType.None, true);
            dataGrid2.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY, MjDataGrid.CustomSummaryType.None, true);

            // Each of the eight amount columns gets the configured decimal places and a total on
            // dataGrid1. printGrid only gets the number format, not a total.
            foreach (string field in new[] { "sumtot", "sumdc", "cash", "bank", "credit", "bill", "totrecv", "sangge" })
            {
                dataGrid1.SetColumnTypeNumber(field, GVar.ConfigDB.OptAmtDecNum);
                dataGrid1.AddTotalSummary(field, GVar.ConfigDB.OptAmtDecNum);
                printGrid.SetColumnTypeNumber(field, GVar.ConfigDB.OptAmtDecNum);
            }
            foreach (string field in new[] { "income", "outlay" })
            {
                dataGrid2.SetColumnTypeNumber(field, GVar.ConfigDB.OptAmtDecNum);
                dataGrid2.AddTotalSummary(field, GVar.ConfigDB.OptAmtDecNum);
            }

            SetPrintColumnWidths();
        }

        /// <summary>
        /// 설정창이 저장한 인쇄 칼럼 너비 (키는 1 부터, 없으면 100)
        /// </summary>
        private void SetPrintColumnWidths()
        {
            for (int i = 0; i < printGrid.Columns.Count; i++)
                printGrid.Columns[i].Width = double.Parse(m_cfgForm.GetValue(CFG_PREFIX + "칼럼길이" + (i + 1), "100"));
        }

        private bool IsOptionChecked(string _key)
        {
            // True only when the stored text equals bool.TrueString, and a missing key counts as
            // false.
            return m_cfgForm.GetValue(CFG_PREFIX + _key, bool.FalseString) == bool.TrueString;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view rights the page closes before any query runs.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false)) { Close(); return; }

            ControlsUtil.PerformClick(btnQuery);
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            // Form config is saved first, then each grid's layout.
            dataGrid1.MjSaveLayout();
            dataGrid2.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified keys act as shortcuts, and keys outside the switch are left
            // unhandled for other controls.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            switch (e.Key)
            {
                case Key.F5: ControlsUtil.PerformClick(btnQuery); break;
                case Key.F7: ControlsUtil.PerformClick(btnPrint); break;
                case Key.F8: ControlsUtil.PerformClick(btnExcel); break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); break;
                default: return;
            }
            e.Handled = true;
        }

        private void RefreshSheet()
        {
            // Example: with "타사업장내역보기" set, m_ocode is 0 and both queries span all offices;
            // otherwise they use the login office.
            m_ocode = IsOptionChecked("타사업장내역보기") ? 0 : GVar.LoginUser.OfficeCode;

            DataTable dt = RecvPayTable.GetDailySum(GVar.Db, termDate1.SelectedDate1, termDate1.SelectedDate2, m_ocode);
            // A null result leaves all grids showing their previous data.
            if (dt == null) return;

            dataGrid1.ItemsSource = dt;
            printGrid.ItemsSource = dt;
            // The account sums are bound separately, and the empty-result message below depends
            // only on dt.
            dataGrid2.ItemsSource = CashBookTable.GetAccountSums(GVar.Db, termDate1.SelectedDate1, termDate1.SelectedDate2, m_ocode, IsOptionChecked("대체자료제외"));

            if (dt.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, Window.GetWindow(this));
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            RefreshSheet();
            Cursor = Cursors.Arrow;
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // Only a true dialog result reloads the print widths and reruns the query.
            if (new DailySumOptionWindow(m_cfgForm, m_cfgGrid) { Owner = Owner }.ShowDialog() != true) return;

            SetPrintColumnWidths();
            ControlsUtil.PerformClick(btnQuery);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent prtCont = new MjDataGridPrintContent();
            prtCont.Header.Title = Title;
            // m_ocode from the last query decides the header: 0 prints "전체 사업장", otherwise the
            // login office name.
            prtCont.Header.LeftText = (m_ocode > 0) ? GVar.LoginUser.OfficeName : "전체 사업장";
            prtCont.Header.CenterText = string.Format("( 기간: {0} ~ {1} )", termDate1.Text1, termDate1.Text2);
            // 칼럼 너비는 설정창에서 정한 대로
            printGrid.PrintDialog(prtCont, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Only the customer grid is exported, not the account sums.
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
