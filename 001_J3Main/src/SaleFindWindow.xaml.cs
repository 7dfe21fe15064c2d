/*
 * A search dialog that lists sale or buy slips, or other master tables such as quotes and orders,
 * with their detail amounts summed. It returns the chosen row's midx in ResultMasterIdx together
 * with DialogResult true. Both public constructors pick the tables and the date and number
 * columns, then chain to the private constructor, which stores them in readonly fields and loads
 * the config. RefreshSheet builds its SQL from those fields on every query: after rendering, on F5
 * or the query button, after a customer is found, and on Enter in the deal number box.
 * ResultMasterIdx stays -1 unless btnSelect_Click sets it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 매출(매입) 전표 찾기 : 기간/거래처 또는 거래번호로 전표를 찾아, 고른 전표의 번호(ResultMasterIdx)를 돌려준다.
    /// 견적, 주문도 그 테이블로 찾는다.
    /// </summary>
    public partial class SaleFindWindow : Window
    {
        /// <summary>
        /// Set only in the private constructor and pasted into the SQL text as table names.
        /// </summary>
        readonly string MST_TABLE_NAME, DET_TABLE_NAME;

        /// <summary>마스터의 일자, 번호 칼럼 (전표 : dealdate, dealnum)</summary>
        readonly string DATE_FIELD, NUM_FIELD;

        /// <summary>거래처 코드 없이 상호(comp_name)만 적기도 하는 마스터 (견적)</summary>
        private bool m_isTypedCustomer;

        private BizMode m_bizMode;
        private DataTable m_dtTableMain;
        /// <summary>
        /// The form key is "SaleFindWindow_" plus the config name. Slip searches use the mode text
        /// (e.g. "SaleFindWindow_BUY"); quote and order searches use the master table name, so each
        /// table keeps its own layout.
        /// </summary>
        private IConfigManager m_cfgForm, m_cfgGrid;

        /// <summary>고른 전표의 midx (고르지 않으면 -1)</summary>
        public int ResultMasterIdx { get; private set; }

        // BUY 가 아니면 매출 전표
        public SaleFindWindow(BizMode _bizMode)
            : this(_bizMode, _bizMode.ToString(), (_bizMode == BizMode.BUY) ? "buy_m" : "sale_m", (_bizMode == BizMode.BUY) ? "buy_d" : "sale_d", "dealdate", "dealnum")
        {
        }

        /// <summary>
        /// 견적, 주문 찾기 : 그 마스터/상세 테이블에서 일자(_dateField) 기간, 거래처로 찾는다. 번호는 마스터 번호(midx)이다.
        /// </summary>
        /// <param name="_name">찾는 것 (견적, 주문) : 창 제목과 일자, 번호 칼럼의 제목</param>
        /// <param name="_isTypedCustomer">거래처 코드 없이 상호만 적기도 하는 마스터 (견적)</param>
        public SaleFindWindow(BizMode _bizMode, string _name, string _mstTableName, string _detTableName, string _dateField, bool _isTypedCustomer)
            : this(_bizMode, _mstTableName, _mstTableName, _detTableName, _dateField, "midx")
        {
            // This body runs after the chained constructor, so InitializeComponent has already
            // created the columns renamed below.
            m_isTypedCustomer = _isTypedCustomer;
            Title = _name + " 찾기";
            col_dealdate.Header = _name + "일자";
            col_dealnum.Header = _name + "번호";
            // The deal number box is hidden for these searches.
            lblDealListNum.Visibility = txtDealListNum.Visibility = Visibility.Collapsed;
        }

        /// <param name="_configName">설정 이름 (SaleFindWindow_ 뒤)</param>
        private SaleFindWindow(BizMode _bizMode, string _configName, string _mstTableName, string _detTableName, string _dateField, string _numField)
        {
            InitializeComponent();

            // -1 means nothing was chosen.
            ResultMasterIdx = -1;
            m_bizMode = _bizMode;
            MST_TABLE_NAME = _mstTableName;
            DET_TABLE_NAME = _detTableName;
            DATE_FIELD = _dateField;
            NUM_FIELD = _numField;

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _configName, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (false == GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            // 기본 기간 : 최근 30일
            termDate.SelectedDate2 = DateTime.Today;
            // Today and the 30 days before it, an inclusive span of 31 days.
            termDate.SelectedDate1 = DateTime.Today.AddDays(-30.0);

            CustomersFindWindow.Params custParams = new CustomersFindWindow.Params("");
            custParams.BizMode = m_bizMode;
            fbCustomer.Parms = custParams;

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ_ONLY_NO_CHECKBOX);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            RefreshSheet();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.Modifiers reads the current state; any modifier leaves the key to other
            // handlers.
            if (Keyboard.Modifiers != ModifierKeys.None) return;
            switch (e.Key)
            {
                case Key.F5:
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Null when no row has focus.
            DataRowView drv = dataGrid1.GetRow(dataView1.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // Unboxing with (int) requires the midx column to come back as Int32.
            ResultMasterIdx = (int)drv["midx"];
            // Setting DialogResult closes the window, and ShowDialog returns true to the caller.
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // A failed customer lookup does not query.
            if (succ) ControlsUtil.PerformClick(btnQuery);
        }

        private void txtDealListNum_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        private void dataView1_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) ControlsUtil.PerformClick(btnSelect);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }

        /// <summary>
        /// 로그인 사업장의 전표를 찾는다. 거래번호(숫자 12자리 이상, '-' 무시)가 있으면 그 전표만, 없으면 기간으로 찾고,
        /// 거래처가 있으면 그 거래처의 것만 찾는다. (견적은 상호만 적은 것도 찾는다)
        /// </summary>
        private void RefreshSheet()
        {
            // Dashes are removed before the check, so "1234-5678-9012" becomes "123456789012", 12
            // digits, and passes.
            string dealNum = txtDealListNum.Text.Replace("-", "").Trim();
            // An empty box means a date search. A non-empty value shorter than 12 characters or
            // containing any non-digit, e.g. "12345", is refused.
            if (dealNum != string.Empty && (dealNum.Length < 12 || !dealNum.All(char.IsDigit)))
            {
                MsgBox.ShowInformation("거래번호 전체를 다 입력해야 조회가능합니다.");
                txtDealListNum.Focus();
                return;
            }

            StringBuilder sb = new StringBuilder();
            // For typed customers the master's own comp_name is used and the customers join is
            // skipped, so rows without a valid ccode still appear.
            string custName = m_isTypedCustomer ? "m.comp_name" : "c.comp_name";
            sb.AppendFormat("SELECT m.midx, m.{0} AS dealdate, m.{1} AS dealnum, {2} AS comp_name, m.remarks", DATE_FIELD, NUM_FIELD, custName);
            // The inner join to the detail table leaves out masters that have no detail rows.
            sb.Append(", SUM(d.sup_amt) AS sup_amt, SUM(d.vat) AS vat, SUM(d.tot_amt) AS tot_amt");
            sb.AppendFormat(" FROM ({0} m INNER JOIN {1} d ON m.midx = d.midx)", MST_TABLE_NAME, DET_TABLE_NAME);
            if (!m_isTypedCustomer)
                sb.Append(" INNER JOIN customers c ON m.ccode = c.code");
            sb.Append(" WHERE m.ocode = @ocode");
            var ps = new List<DbParameter> { GVar.Db.CreateDbParameter("@ocode", GVar.LoginUser.OfficeCode) };
            // A deal number replaces the date range instead of adding to it.
            if (dealNum != string.Empty)
            {
                sb.Append(" AND m.dealnum = @dealnum");
                ps.Add(GVar.Db.CreateDbParameter("@dealnum", dealNum));
            }
            else
            {
                sb.AppendFormat(" AND m.{0} BETWEEN @from AND @to", DATE_FIELD);
                ps.Add(GVar.Db.CreateDbParameter("@from", termDate.SelectedDate1.Date));
                ps.Add(GVar.Db.CreateDbParameter("@to", termDate.SelectedDate2.Date));
            }
            // The customer filter applies to both the number search and the date search.
            if (fbCustomer.Code != string.Empty)
            {
                sb.Append(" AND m.ccode = @ccode");
                ps.Add(GVar.Db.CreateDbParameter("@ccode", fbCustomer.GetCodeToInt()));
            }
            // GROUP BY repeats every non-aggregated selected column, using the same custName
            // expression.
            sb.AppendFormat(" GROUP BY m.midx, m.{0}, m.{1}, {2}, m.remarks", DATE_FIELD, NUM_FIELD, custName);
            sb.AppendFormat(" ORDER BY m.{0}, m.midx", DATE_FIELD);

            m_dtTableMain = GVar.Db.GetDataTable(sb.ToString(), ps.ToArray(), false);
            dataGrid1.ItemsSource = m_dtTableMain;

            // On null or no rows the grid is not focused.
            if (m_dtTableMain == null || m_dtTableMain.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }
            // Focusing the grid lets Enter or a double-click select right away.
            dataGrid1.View.Focus();
        }
    }
}
