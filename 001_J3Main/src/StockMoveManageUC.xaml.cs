/*
 * Lists the stock moves within the chosen date range whose sending or receiving office is the
 * login office, and opens the shipping statement for the focused move. RefreshSheet runs the query
 * and resets NeedRefreshState to 0. When the tab is activated again with the flag above 0, the
 * list is queried again. The grid is read-only, and unmodified F5, F8 and Escape click the query,
 * Excel and close buttons.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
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
    /// 재고이동 관리 (탭 화면) : 기간 안에 로그인 사업장에서 나가거나 들어온 재고이동을 나열하고,
    /// 고른 이동의 출고명세표(StockMoveReceiptUC)를 연다. 명세표를 발행/취소하면 NeedRefreshState 로 알려 와서
    /// 탭이 다시 활성화될 때 다시 조회한다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class StockMoveManageUC : MdiChildCommon
    {
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>0 : 갱신됨, 그 외 : 다시 조회해야 함 (RefreshState)</summary>
        public int NeedRefreshState { get; set; }

        public StockMoveManageUC()
        {
            InitializeComponent();

            Title = "재고이동";
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);
            // Quantities are shown with two decimals and prices as whole numbers.
            dataGrid1.SetColumnTypeNumber("qty", 2);
            dataGrid1.SetColumnTypeNumber("price", 0);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Users without view rights have the tab closed before any query runs.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            RefreshSheet();
        }

        private void Window_MdiTabActivated(object sender, DevExpress.Xpf.Docking.Base.DockItemActivatedEventArgs e)
        {
            // Only a positive flag causes a new query; otherwise activating the tab keeps the
            // current list.
            if (NeedRefreshState > 0)
                RefreshSheet();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            switch (e.Key)
            {
                case Key.F5: ControlsUtil.PerformClick(btnQuery); e.Handled = true; break;
                case Key.F8: ControlsUtil.PerformClick(btnExcel); e.Handled = true; break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); e.Handled = true; break;
            }
        }

        private void RefreshSheet()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT s.nidx, s.dealdate, s.dealnum, s.qty, s.price, s.remarks, s.ocode_o, s.ocode_i, s.scode_o, s.scode_i");
            sql.Append(", p.code1 AS pcode1, p.name AS pname, p.norm, ho.name AS sname_o, hi.name AS sname_i, fo.comp_name AS oname_o, fi.comp_name AS oname_i");
            // All joins are inner joins, so a move whose product, storehouses or offices have no
            // matching row is not listed. Storehouses and offices are each joined twice, under
            // separate aliases for the outgoing and incoming sides.
            sql.Append(" FROM ((((stock_move AS s INNER JOIN product_m AS p ON s.pcode = p.code)");
            sql.Append(" INNER JOIN storehouses AS ho ON s.scode_o = ho.code) INNER JOIN storehouses AS hi ON s.scode_i = hi.code)");
            sql.Append(" INNER JOIN offices AS fo ON s.ocode_o = fo.code) INNER JOIN offices AS fi ON s.ocode_i = fi.code");
            // BETWEEN includes both the From and the To value.
            sql.Append(" WHERE (s.ocode_o = @ocode_o OR s.ocode_i = @ocode_i) AND s.dealdate BETWEEN @from AND @to");
            sql.Append(" ORDER BY s.dealdate, s.nidx");
            // The login office is bound twice, once for each placeholder. Both dates are cut to
            // their date part before binding.
            DbParameter[] ps = {
                GVar.Db.CreateDbParameter("@ocode_o", GVar.LoginUser.OfficeCode), GVar.Db.CreateDbParameter("@ocode_i", GVar.LoginUser.OfficeCode),
                GVar.Db.CreateDbParameter("@from", dtpFrom.DateTime.Date), GVar.Db.CreateDbParameter("@to", dtpTo.DateTime.Date) };

            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(sql.ToString(), ps, false);
            // Reset before the null check, so even a failed query clears the flag, and activating
            // the tab no longer requeries.
            NeedRefreshState = 0;
            if (m_dtTable == null) return;

            dataGrid1.ItemsSource = m_dtTable.DefaultView;
            // A message is shown only for an empty result, not for a failed query.
            if (m_dtTable.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // 고른 이동과 같은 날, 같은 출고/입고 사업장과 창고의 출고명세표
        private void btnReceipt_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // The date is passed as yyyy-MM-dd text, and codes are passed as strings. A null
            // dealnum becomes an empty string, so that move is opened as not yet issued.
            DataRow row = drv.Row;
            ((MainWindow)Application.Current.MainWindow).MdiChildShow(new StockMoveReceiptUC(
                Convert.ToDateTime(row["dealdate"]).ToString("yyyy-MM-dd"), row["ocode_o"].ToString(), row["ocode_i"].ToString(),
                row["scode_o"].ToString(), row["scode_i"].ToString(), row["dealnum"].ToString(),
                row["dealnum"].ToString() != ""));   // 명세표 번호가 있으면 발행된 것 : 발행 내역으로 연다
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }
    }
}
