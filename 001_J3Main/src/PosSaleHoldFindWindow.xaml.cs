/*
 * Searches held sales by date and lets the user pick one. On load it applies the shared window
 * setup, sets the date range to today and styles the grid. On first render it queries the salehold
 * table, joined with customers and products, for that range and binds the rows to the grid. F5,
 * radio button clicks and the query button all rerun that query. A left double-click, Enter or the
 * select button copies the focused row's hold number into m_HoldNo and sets DialogResult to true.
 * Closing saves the window and grid layouts.
 */
using MjLib;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MjWpfForms;
using MjWpfControls;
using System.Windows.Threading;

using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;

using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
//{ 사용자변경 구간
using DevExpress.Xpf.Grid;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
//폼체크

//추가부분 
using DevExpress.Xpf.Core;
using System.Windows.Interop;
using System.Runtime;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Data.SqlTypes;
using System.Runtime.Remoting.Messaging;
using System.CodeDom.Compiler;

namespace J3Main
{
    /// <summary>
    /// 당일판매 보류 검색
    /// </summary>
    public partial class PosSaleHoldFindWindow : Window
    {
        #region 속성 선언

        private SaleHoldTable m_dbObject = null;

        /// <summary>
        /// Holds the latest query result bound to the grid. It is disposed before each requery, so
        /// only one table is alive at a time.
        /// </summary>
        private DataTable m_dtTable = null;

        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;

        /// <summary>
        /// Set only by DataSelect. It stays null when no row was focused, because GetRowKey returns
        /// null for a negative row handle.
        /// </summary>
        public string m_HoldNo { get; private set; }

        #endregion
        #region 기본 생성자

        /// <summary>
        /// 기본 생성자
        /// </summary>
        public PosSaleHoldFindWindow()
        {
            InitializeComponent();

            m_dbObject = new SaleHoldTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            // The grid config is keyed on the form config's ID, so m_cfgForm must be created
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }
        #endregion

        //사용자변경 구간}
        #region 폼이벤트 처리

        #region Window_Loaded : 폼로딩 이벤트
        /// <summary>
        /// Window_Loaded : 폼로딩 이벤트
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load setup fails, the window closes before any control is initialized.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            { Close(); return; }

            if (!InitControls()) { Close(); return; }
        }
        #endregion

        #region InitControls : 컨트롤초기화
        /// <summary>
        /// InitControls : 컨트롤초기화
        /// </summary>
        private bool InitControls()
        {
            ThemeManager.SetThemeName(termDealdate, "Default");
            // The default range is today only, so the first query shows just today's holds.
            termDealdate.ToDay();

            InitSpread();

            return true;
        }
        #endregion

        #region InitSpread : 스프레드 초기화
        /// <summary>
        /// InitSpread : 스프레드 초기화
        /// </summary>
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SQL_VIEW);
            // The qty and tot_amt columns use the decimal places set in the database config.
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, true);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptAmtDecNum, true);
        }
        #endregion

        #region Window_ContentRendered : 폼이 다 그려진 이벤트
        /// <summary>
        /// Window_ContentRendered : 폼이 다 그려진 이벤트
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            termDealdate.Focus();

            // The first query runs here rather than in Window_Loaded, so it happens once the
            // window content is drawn.
            RefreshSheet();
        }
        #endregion

        #region Window_Closing : 폼닫기 시작 이벤트
        /// <summary>
        /// Window_Closing : 폼닫기 시작 이벤트
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        #endregion

        #region Window_PreviewKeyDown : 키다운 이벤트
        /// <summary>
        /// Window_PreviewKeyDown : 키다운 이벤트
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // Only plain F5 requeries; F5 with Shift, Ctrl or Alt is left to other
                    // handlers.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

        #region dataview_RowDoubleClick : 그리드 더블클릭
        /// <summary>
        /// 그리드 더블클릭
        /// </summary>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects a row.
            if (e.ChangedButton != MouseButton.Left) return;

            btnSelect.PerformClick();
        }
        #endregion

        #region dataGrid1_PreviewKeyDown : 프리뷰키 다운 
        /// <summary>
        /// 프리뷰키 다운 
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Enter as handled stops the grid from also acting on the key before the
                // selection is taken.
                e.Handled = true;
                btnSelect.PerformClick();
            }
        }
        #endregion
        #endregion

        #region 버턴이벤트 처리


        #region btnQuery_Click : 조회버턴 클릭 이벤트
        /// <summary>
        /// btnQuery_Click : 조회버턴 클릭 이벤트
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }
        #endregion

        #region RadioButton_Click : 라디오 버턴 클릭
        /// <summary>
        /// RadioButton_Click : 라디오 버턴 클릭
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            btnQuery.PerformClick();
        }
        #endregion


        #region btnSelect_Click : 선택버턴 클릭 이벤트
        /// <summary>
        /// btnSelect_Click : 선택버턴 클릭 이벤트
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }
        #endregion

        #region btnClose_Click : 닫기버턴 클릭 이벤트
        /// <summary>
        /// btnClose_Click : 닫기버턴 클릭 이벤트
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        #endregion

        #region 화면 Method

        #region GetSqlSelect : Sql 문을 생성 
        /// <summary>
        /// GetSqlSelect : Sql 문을 생성 
        /// </summary>
        private string GetSqlSelect()
        {
            string sSql = @" select a.holddatetime, a.holdno, b.comp_alias as cname,  c.name as pname, a.qty, a.tot_amt from salehold as a  inner join customers as b on a.ccode = b.code  inner join product_m as c on a.pcode = c.code ";
            return sSql;
        }
        #endregion


        #region RefreshSheet : 조회하기
        /// <summary>
        /// RefreshSheet : 조회하기
        /// </summary>
        private void RefreshSheet()
        {
            string sSql = GetSqlSelect();

            string strWhere = string.Empty;
            // The range runs from the start of the first day to the last second of the second day.
            // For day D in both boxes this gives " AND a.holddatetime BETWEEN #D 00:00:00# AND #D
            // 23:59:59#".
            strWhere += string.Format(" AND a.holddatetime BETWEEN #{0}# AND #{1}#", termDealdate.Text1 + " 00:00:00", termDealdate.Text2 + " 23:59:59");
            // Substring(4) drops the leading " AND", so the clause becomes " WHERE a.holddatetime
            // BETWEEN ...".
            if (strWhere != string.Empty) sSql += " WHERE" + strWhere.Substring(4);

            // The rows are also ordered by a.seq, which is not one of the selected columns.
            sSql += " order by a.holddatetime, a.holdno, a.seq";

            // When rdoLimit0 is checked, the database helper wraps the query so it returns at most
            // 10 rows.
            if (rdoLimit0.IsChecked == true && rdoLimit0.IsChecked != null)
            {
                sSql = GVar.Db.MakeSqlLimit(sSql, 10);
            }

            if (m_dtTable != null) m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(sSql,true,false);
            dataGrid1.ItemsSource = m_dtTable;

            // On an empty result the grid is still bound to the empty table, and a message is
            // shown instead of moving focus into the grid.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }

            dataGrid1.View.Focus();
        }
        #endregion

        #region GetRowKey : 키 조합
        /// <summary>
        /// GetRowKey : 키 조합
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            // A negative handle means no row is focused, so there is no key to return.
            if (_rowHandle < 0) return null;

            DataRowView rowv = dataGrid1.GetRow(_rowHandle) as DataRowView;

            // Only holdno is used as the row key, so rows that share a hold number give the same
            // result.
            return rowv.Row["holdno"].ToString();
        }
        #endregion

        #region DataSelect :  선택 하기

        /// <summary>
        /// DataSelect - 선택 하기
        /// </summary>
        private void DataSelect()
        {
            var sHoldno = GetRowKey(dataGrid1.View.FocusedRowHandle);
            m_HoldNo = sHoldno;

            // With ShowDialog, setting DialogResult closes the window. The caller should read
            // m_HoldNo only after a true result, and it may still be null.
            DialogResult = true;
        }
        #endregion


        #endregion

    }
}
