/*
 * Shows a buy or sale report across eight tabs of grids, with a ninth grid, dataGrid9, as the
 * alternate view of the last tab. The constructor fixes the mode. It picks the master and detail
 * table names, the companion table and opening-balance field, and the title, and in buy mode it
 * also sets dataGrid9's headers. On load the controls are set up, and the window closes if that
 * fails. On closing, the form config and every grid's layout are saved. F5, F7 and F8 route to the
 * query, print and Excel buttons, and print and export both choose their grid from the selected
 * tab.
 */
using DevExpress.Xpf.Grid;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// 유형별 매출현황
    /// </summary>
    /// 
    [DesignTimeVisible(false)]
    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private string m_TableName_M;
        private string m_TableName_D;
        /// <summary>
        /// The companion table and opening-balance field are chosen by mode: payment and
        /// begin_arrear for buy, receive and begin_recvbl for sale.
        /// </summary>
        private string m_sTableName2 = string.Empty;
        private string m_sFieldName = string.Empty;
        private BizMode m_bizMode;
        private ProjectFindWindow.Params m_parm;
        private CustomersFindWindow.Params m_parm_cust;
        private ProductFindWindow.Params m_parm_prod;
        private string m_ocode;
        /// <summary>
        /// One converter instance is created per control and kept for its lifetime.
        /// </summary>
        private System.Windows.GridLengthConverter m_glc = new System.Windows.GridLengthConverter();
        private bool m_bRefresh;
        public BuySaleTypeReportUC(BizMode _bizmode)
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_bizMode = _bizmode;
            // Any mode other than BUY takes the sale branch, so the sale tables and title are the
            // default setup.
            if (m_bizMode == BizMode.BUY)
            {
                m_TableName_M = "buy_m";
                m_TableName_D = "buy_d";
                // Only dataGrid9's headers are renamed, and only in buy mode; sale mode leaves
                // them as they are.
                this.dataGrid9.Columns["sale_price"].Header = "매입금액";
                this.dataGrid9.Columns["recv_price"].Header = "지불액";
                this.dataGrid9.Columns["daysale_price"].Header = "당일매입금액";
                this.dataGrid9.Columns["dayrecv_price"].Header = "당일지불액";
                Title = "유형별 매입현황";
                // Name takes the enum text, for example "BUY", so the two modes give differently
                // named instances.
                Name = BizMode.BUY.ToString();
                // cmbRecvPrn1 is visible only in sale mode.
                cmbRecvPrn1.Visibility = Visibility.Collapsed;

                m_sTableName2 = "payment";
                m_sFieldName = "begin_arrear";
            }
            else
            {
                m_TableName_M = "sale_m";
                m_TableName_D = "sale_d";
                Title = "유형별 매출현황";
                Name = BizMode.SALE.ToString();
                cmbRecvPrn1.Visibility = Visibility.Visible;

                m_sTableName2 = "receive";
                m_sFieldName = "begin_recvbl";
            }
            // Each new instance starts with m_bRefresh cleared.
            m_bRefresh = false;
        }
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // A false result from InitControls closes the window right after it loads.
            if (InitControls() == false)
            {
                Close();
            }
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // ClosingCommon stores the form config before the layouts of all nine grids are saved.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
            dataGrid2.MjSaveLayout();
            dataGrid3.MjSaveLayout();
            dataGrid4.MjSaveLayout();
            dataGrid5.MjSaveLayout();
            dataGrid6.MjSaveLayout();
            dataGrid7.MjSaveLayout();
            dataGrid8.MjSaveLayout();
            dataGrid9.MjSaveLayout();

        }

        #region 컨트롤 이벤트

        //********************************************************
        // Ctrl Event Proc
        //********************************************************
        private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only plain presses act, so Shift+F5 or Ctrl+F8 do nothing, and any other key is
            // ignored.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        btnQuery.PerformClick();
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        btnPrint.PerformClick();
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        btnExcel.PerformClick();
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjWpfControls.MjDataGridPrintContent mjpc = new MjWpfControls.MjDataGridPrintContent();
            mjpc.Header.Title = Title;
            mjpc.Header.LeftText = GVar.LoginUser.OfficeName;

            // On tab index 7 with cmbGroupDetail at index 1, dataGrid9 is printed instead of
            // dataGrid8. Its header adds the product category only when an entry past the first is
            // picked; with category index 0 the header ends with the date range and " )".
            if (myTabCtrl.SelectedIndex == 7 && cmbGroupDetail.SelectedIndex == 1)
            {
                string strPrintMessage = string.Empty;
                strPrintMessage = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    strPrintMessage = strPrintMessage + ", 상품분류: " + cmbProductCategory.Text + " )";
                }
                else
                {
                    strPrintMessage = strPrintMessage + " )";
                }
                mjpc.Header.CenterText = strPrintMessage;
                mjpc.IsLandscape = true;
                dataGrid9.PrintDialog(mjpc, true);
                return;
            }

            // Every other grid gets a header with only the search date range.
            mjpc.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString()
                                                      + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")";
            mjpc.IsLandscape = true;

            // The tab index maps 0 to dataGrid1 through 7 to dataGrid8, and an index outside 0–7
            // prints nothing. The second argument is false for tabs 0, 1 and 4 and true for the
            // others.
            switch (myTabCtrl.SelectedIndex)
            {
                case 0:
                    
                    dataGrid1.PrintDialog(mjpc, false); break;
                case 1:
                    dataGrid2.PrintDialog(mjpc, false); break;
                case 2:
                    dataGrid3.PrintDialog(mjpc, true); break;
                case 3:
                    dataGrid4.PrintDialog(mjpc, true); break;
                case 4:
                   
                    dataGrid5.PrintDialog(mjpc, false); break;
                case 5:
                    dataGrid6.PrintDialog(mjpc, true); break;
                case 6:
                    dataGrid7.PrintDialog(mjpc, true); break;
                case 7:
                   
                    dataGrid8.PrintDialog(mjpc, true); break;
            }
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same tab-to-grid mapping as printing. On tab 7, cmbGroupDetail index 0
            // exports dataGrid8 and any other index exports dataGrid9.
            switch (myTabCtrl.SelectedIndex)
            {
                case 0: GMod.ExportToExcel(dataGrid1); break;
                case 1: GMod.ExportToExcel(dataGrid2); break;
                case 2: GMod.ExportToExcel(dataGrid3); break;
                case 3: GMod.ExportToExcel(dataGrid4); break;
                case 4: GMod.ExportToExcel(dataGrid5); break;
                case 5: GMod.ExportToExcel(dataGrid6); break;
                case 6: GMod.ExportToExcel(dataGrid7); break;
                case 7:
                    if (cmbGroupDetail.SelectedIndex == 0)
                        GMod.ExportToExcel(dataGrid8);
                    else
                        GMod.ExportToExcel(dataGrid9);
                    break;
            }
        }
        #endregion
    }
}
