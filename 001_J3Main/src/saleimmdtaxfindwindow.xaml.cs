/*
 * Searches tax-invoice masters with immd_yn = 1 and shows them in a grid, then returns the midx of
 * the row the user picks. The constructor fixes the master and detail table names and the config
 * keys from the BizMode. Loaded runs the shared window setup and then InitControls, and
 * ContentRendered runs the first query. The query button, F5, the radio buttons and a successful
 * customer find all re-run RefreshSheet. A double-click, Enter or the select button goes through
 * DataSelect, which sets ResultMasterIdx and DialogResult; ResultMasterIdx stays -1 when nothing
 * was chosen.
 */
using DevExpress.Xpf.Grid;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace J3Main
{
    public partial class SaleImmdTaxFindWindow : Window
    {
        #region Constants

        // 판매 매입에 따라 실제 사용할 테이블이름 미리 결정
        private readonly string MST_TABLE_NAME;
        /// <summary>
        /// Both table names are assigned together and only in the constructor, so the detail table
        /// joined on midx always belongs to the same mode as the master table.
        /// </summary>
        private readonly string DET_TABLE_NAME;
        #endregion


        #region Local Variables

        /// <summary>
        /// Holds the result of the last query, which is also the grid's ItemsSource; it is disposed
        /// before each new query replaces it.
        /// </summary>
        private DataTable m_dtTable = null;
        /// <summary>
        /// Starts at -1 and changes only when DataSelect succeeds.
        /// </summary>
        public int ResultMasterIdx { get; private set; }                     // 조회결과값

        //판매, 매출
        private BizMode m_bizMode;
        /// <summary>
        /// Used as a filter in both subqueries; if the caller never sets it, the first query
        /// filters on ocode = 0.
        /// </summary>
        public int m_ocode;

        // 환경설정 객체
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Derived from the form config's ID, so the grid layout is stored separately for each
        /// mode.
        /// </summary>
        private IConfigManager m_cfgGrid;


        #endregion


        #region Constructor

        public SaleImmdTaxFindWindow(BizMode _bizMode)
        {
            InitializeComponent();

            ResultMasterIdx = -1;

            m_bizMode = _bizMode;
            // Any mode other than BUY is handled as SALE.
            if (m_bizMode == BizMode.BUY)
            {
                Title = "매입세금계산서 검색";
                this.Name = BizMode.BUY.ToString();
                MST_TABLE_NAME = "buy_tax_m";
                DET_TABLE_NAME = "buy_tax_d";
            }
            else
            {
                Title = "매출세금계산서 검색";
                this.Name = BizMode.SALE.ToString();
                MST_TABLE_NAME = "sale_tax_m";
                DET_TABLE_NAME = "sale_tax_d";
            }

            // The key joins the type name and the enum name, e.g. "SaleImmdTaxFindWindow_BUY", so
            // buy and sale windows keep separate settings.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + "_" + _bizMode, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #endregion


        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Returning after Close keeps InitControls from running on a window that failed the
            // shared setup.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            if (!InitControls())
            {
                Close();
            }
        }

        /// <summary>
        /// Runs after Loaded has set the date range and grid styles, so the first query uses those
        /// values.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// Saves the window settings and grid layout so the next window with the same config key
        /// restores them.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // Only a bare F5 or Escape is intercepted; combinations with Shift, Ctrl or
                    // Alt pass through.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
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

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Right and middle double-clicks are ignored.
            if (e.ChangedButton != MouseButton.Left)
                return;

            ControlsUtil.PerformClick(btnSelect);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marking Enter as handled stops the grid from acting on it before the selection
                // runs.
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }


        #endregion


        #region Button Events

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        /// <summary>
        /// Changing the row-limit option re-runs the query right away.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        #region Other Control Events

        private void fbCustomer_AfterFind(object sender, bool succ)
        {
            // A failed or cancelled customer find leaves the current results as they are.
            if (!succ) return;

            ControlsUtil.PerformClick(btnQuery);
        }

        #endregion


        #region Main Methods

        private bool InitControls()
        {
            // The date range defaults to today.
            termDealdate.ToDay();

            CustomersFindWindow.Params param = new CustomersFindWindow.Params("");
            // Limits the customer picker to the same sale or buy mode as this window.
            param.BizMode = m_bizMode;
            fbCustomer.Parms = param;
            InitSpread();

            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SEARCH_FORM_COMMON, MjDataGrid.CustomSummaryType.NONE, true);
            // Amount columns use the configured number of decimals for amounts.
            dataGrid1.SetColumnTypeNumber("sum_amt", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptAmtDecNum, true, false, true);
            dataGrid1.SetColumnTypeNumber("total", GVar.ConfigDB.OptAmtDecNum, true, false, true);
        }

        private void RefreshSheet()
        {
            // 거래처 코드는 숫자만 허용
            string customerCode = fbCustomer.Code;
            long customerCodeValue = 0;
            // An empty code means no customer filter. A non-numeric code such as "A12" shows the
            // not-found message and skips the query, so the grid keeps its previous rows. "0012"
            // parses to 12.
            if (customerCode != string.Empty && !long.TryParse(customerCode, out customerCodeValue))
            {
                FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(" select ");
            sb.Append(" a.midx, a.writedate, a.sum_amt, a.vat, a.total,");
            // cnt is the number of detail lines minus one. An invoice with three lines whose first
            // item is X shows X followed by the extra count of 2; a one-line invoice shows just X.
            sb.Append(" IIF(a.cnt = 0, b.pname, b.pname & ' 외 ' & a.cnt & '건') as pname, ");
            sb.Append(" a.comp_name, a.comp_alias, a.ccode  ");
            sb.Append(" from ");

            sb.Append(" (select ");
            sb.Append(" m.midx as midx, ");
            sb.Append(" m.writedate as writedate, ");
            sb.Append(" c.comp_name as comp_name, ");
            sb.Append(" c.comp_alias as comp_alias, ");
            sb.Append(" c.code as ccode, ");
            sb.Append(" sum(d.sup_amt) as sum_amt, ");
            sb.Append(" sum(d.vat) as vat, ");
            sb.Append(" sum(d.sup_amt) + sum(d.vat) as total, ");
            sb.Append(" count(*) - 1 as cnt ");            
            sb.AppendFormat(" from (({0} as m ", MST_TABLE_NAME);
            sb.AppendFormat(" inner join {0} as d on m.midx = d.midx) ", DET_TABLE_NAME);
            sb.Append(" inner join customers as c on c.code = m.ccode) ");
            sb.Append(" where ");
            sb.Append(" m.immd_yn = 1 ");
            // The # marks date literals in this SQL dialect; both bounds come from the date-range
            // control's text.
            sb.AppendFormat(" and m.writedate BETWEEN #{0}# AND #{1}#", termDealdate.Text1, termDealdate.Text2);
            if (customerCode != string.Empty)
            {
                sb.AppendFormat(" and m.ccode = {0}", customerCodeValue);
            }
            sb.AppendFormat(" AND m.ocode = {0}", m_ocode);

            // The aggregate set a is joined to set b on midx. Set b carries the item name of each
            // invoice's detail line with seq = 1.
            sb.Append(" group by m.midx, m.writedate,c.comp_name,c.comp_alias,c.code) a inner join  ");

            sb.Append(" (select  ");
            sb.Append(" m.midx as midx, ");
            sb.Append(" d.pname as pname ");
            sb.AppendFormat(" from {0} as m ", MST_TABLE_NAME);
            sb.AppendFormat(" inner join {0} as d on m.midx = d.midx ", DET_TABLE_NAME);
            sb.Append(" where ");
            sb.Append(" m.immd_yn = 1 ");
            // Because of the inner join, an invoice without a seq = 1 detail line does not appear
            // in the results.
            sb.Append(" and d.seq = 1 ");
            sb.AppendFormat(" and m.writedate BETWEEN #{0}# AND #{1}#", termDealdate.Text1, termDealdate.Text2);
            if (customerCode != string.Empty)
            {
                sb.AppendFormat(" and m.ccode = {0}", customerCodeValue);
            }
            sb.AppendFormat(" AND m.ocode = {0}", m_ocode);
            sb.Append(" group by m.midx,d.pname) b on  a.midx = b.midx ");
            // Sorting by midx descending means the optional 10-row limit keeps the highest midx
            // values.
            sb.Append(" ORDER BY a.midx DESC");
            string szSql = sb.ToString();

            // 상위 10건만
            if (rdoLimit0.IsChecked == true)
                szSql = GVar.Db.MakeSqlLimit(szSql, 10);


            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(szSql, true, false);
            // An empty result is still bound, which clears the grid before the message appears.
            dataGrid1.ItemsSource = m_dtTable;


            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }

            // Focusing the grid lets Enter select a row without a mouse click.
            dataGrid1.View.Focus();
        }

        private void DataSelect()
        {
            // A negative handle means no data row is focused.
            int selectRow = dataview.FocusedRowHandle;

            // 행이 선택되었는지?
            if (selectRow < 0)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // 선택된 행데이타 가져오기
            DataRowView drv = dataGrid1.GetRow(selectRow) as DataRowView;
            
            // 선택된 행데이타 가져오기
            if (drv == null)
            {
                MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                return;
            }

            // 선택행의 idx 리턴 처리
            ResultMasterIdx = (int)drv.Row["midx"];
            // Setting DialogResult closes the dialog; the caller then reads ResultMasterIdx.
            this.DialogResult = true;
        }

        #endregion


    }
}
