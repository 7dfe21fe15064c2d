using System;
using System.Data;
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
    /// </summary>
    public partial class SaleFindWindow : Window
    {
        readonly string MST_TABLE_NAME, DET_TABLE_NAME;

        private BizMode m_bizMode;
        private DataTable m_dtTableMain;
        private IConfigManager m_cfgForm, m_cfgGrid;

        /// <summary>고른 전표의 midx (고르지 않으면 -1)</summary>
        public int ResultMasterIdx { get; private set; }

        public SaleFindWindow(BizMode _bizMode)
        {
            InitializeComponent();

            ResultMasterIdx = -1;
            m_bizMode = _bizMode;
            // BUY 가 아니면 매출 전표
            MST_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_m" : "sale_m";
            DET_TABLE_NAME = (m_bizMode == BizMode.BUY) ? "buy_d" : "sale_d";

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode, 1);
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
            termDate.SelectedDate1 = DateTime.Today.AddDays(-30.0);

            CustomersFindWindow.Params parm1 = new CustomersFindWindow.Params("");
            parm1.BizMode = m_bizMode;
            fbCustomer.Parms = parm1;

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
            DataRowView drv = dataGrid1.GetRow(dataView1.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            ResultMasterIdx = (int)drv["midx"];
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void fbCustomer_AfterFind(object sender, bool succ)
        {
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
        /// 거래처가 있으면 그 거래처의 것만 찾는다.
        /// </summary>
        private void RefreshSheet()
        {
            string dealNum = txtDealListNum.Text.Replace("-", "").Trim();
            if (dealNum != string.Empty && (dealNum.Length < 12 || !dealNum.All(char.IsDigit)))
            {
                MsgBox.ShowInformation("거래번호 전체를 다 입력해야 조회가능합니다.");
                txtDealListNum.Focus();
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT m.midx, m.dealdate, m.dealnum, c.comp_name, m.remarks");
            sb.Append(", SUM(d.sup_amt) AS sup_amt, SUM(d.vat) AS vat, SUM(d.tot_amt) AS tot_amt");
            sb.AppendFormat(" FROM ({0} m INNER JOIN {1} d ON m.midx = d.midx)", MST_TABLE_NAME, DET_TABLE_NAME);
            sb.Append(" INNER JOIN customers c ON m.ccode = c.code");
            sb.AppendFormat(" WHERE m.ocode = {0}", GVar.LoginUser.OfficeCode);
            if (dealNum != string.Empty)
            {
                sb.AppendFormat(" AND m.dealnum = '{0}'", dealNum);
            }
            else
            {
                sb.AppendFormat(" AND m.dealdate BETWEEN #{0}# AND #{1}#", termDate.Text1, termDate.Text2);
            }
            if (fbCustomer.Code != string.Empty)
            {
                sb.AppendFormat(" AND m.ccode = {0}", fbCustomer.GetCodeToInt());
            }
            sb.Append(" GROUP BY m.midx, m.dealdate, m.dealnum, c.comp_name, m.remarks");
            sb.Append(" ORDER BY m.dealdate, m.midx");

            m_dtTableMain = GVar.Db.GetDataTable(sb.ToString(), true, false);
            dataGrid1.ItemsSource = m_dtTableMain;

            if (m_dtTableMain == null || m_dtTableMain.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }
            dataGrid1.View.Focus();
        }
    }
}
