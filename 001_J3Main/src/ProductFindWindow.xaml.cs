/*
 * Searches products with the same SELECT as ModProdFind and returns one or more selected rows
 * through IFindWindow. Params decides which rows the WHERE clause keeps (hidden, set and box
 * products) and whether the search text is first tried as an exact barcode. FindWindowHelper holds
 * the grid data, runs the queries and handles selection, while FindSetupWindow holds the
 * searchable fields registered on load. After the first render, the helper decides from the first
 * query's result whether to select at once, offer a new product entry or close.
 */
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 상품 검색창 : 상품조회(ModProdFind)와 같은 SELECT로 조회하고, 선택한 상품(들)을 돌려준다.
    /// </summary>
    public partial class ProductFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// 상품 검색 조건
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            /// <summary>사업장 (0 이하 : 로그인 사업장)</summary>
            public int Ocode { get; set; }
            /// <summary>거래처 (거래처별 지정상품 검색용)</summary>
            public int Ccode { get; set; }
            /// <summary>재고를 보여줄 창고 (0 : 재고 표시 안함)</summary>
            public int Scode { get; set; }
            public BizMode BizMode { get; set; }
            public bool IsShowHiddenData { get; set; }
            public bool IsShowSetData { get; set; }
            public bool IsShowBoxData { get; set; }
            /// <summary>세트상품을 구성상품으로 풀어서 입력</summary>
            public bool IsProdSetMulti { get; set; }
            /// <summary>세트상품을 입력할 수 없는 자리</summary>
            public bool IsProdSetNoSelect { get; set; }
            /// <summary>행사(event_price.nidx) : 다른 행사의 상품을 제외 (-1 : 행사 없음)</summary>
            public int Event_Nidx { get; set; }
            /// <summary>검색어를 먼저 바코드로 찾는다 (없으면 일반 검색)</summary>
            public bool IsGetByBarCode { get; set; }

            /// <summary>
            /// BizMode and Event_Nidx get non-zero defaults here; every other member keeps its type
            /// default, 0 or false.
            /// </summary>
            public Params(string _findText = "")
                : base(_findText)
            {
                BizMode = BizMode.BOTH;
                Event_Nidx = -1;
            }
        }

        /// <summary>
        /// All six piece and box barcode columns sit in one IN list, so a search text equal to any
        /// one of them matches.
        /// </summary>
        private const string BARCODE_FIELDS = "a.pce_bcode1,a.pce_bcode2,a.pce_bcode3,a.box_bcode1,a.box_bcode2,a.box_bcode3";

        private Params m_parms;
        private FindWindowHelper m_helper;
        private FindSetupWindow m_FindSetupWindow;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public ProductFindWindow(object _parms)
        {
            InitializeComponent();

            // A null or wrongly typed argument falls back to default search conditions.
            m_parms = (_parms as Params) ?? new Params();

            // 상품조회(ModProdFind)와 같은 구성정보를 쓴다.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            // The find setup keeps its own settings under a key built from the form config's ID.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
            m_helper = new FindWindowHelper(this, dataGrid1, "상품", new ProductTable(GVar.Db), m_FindSetupWindow, m_cfgForm, "a");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SingleSelectWithNumber);
            if (m_parms.IsAllowMultiSelect)
                m_helper.InitMultiSelectGrid();

            m_FindSetupWindow.AddA("a.code1", "상품코드", FindSetupWindow.OperatorType.IntegerFull, true);
            m_FindSetupWindow.AddA("a.code2", "관리코드", FindSetupWindow.OperatorType.IntegerFull, true);
            m_FindSetupWindow.AddA("a.name", "상품명", FindSetupWindow.OperatorType.String, true);
            m_FindSetupWindow.AddA("a.norm", "규격", FindSetupWindow.OperatorType.String, true);
            m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.String, true);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this;

            // This only fills the search box; the first query runs after rendering.
            txtFind.Text = m_parms.FindText;
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // The first query runs, as a first query, before FormShownCommon inspects its result.
            RefreshSheet(true);

            switch (m_helper.FormShownCommon(m_parms, string.Empty))
            {
                case FindWindowHelper.FindResult.SELECTED:
                    DataSelect();
                    break;
                // After a successful new entry the whole handler runs again, re-querying and
                // deciding again, as often as the user keeps adding products.
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    // 신규 등록하면 다시 검색하고, 등록하지 않으면 닫는다.
                    if (new ProductSaveWindow(SaveMode.ADDNEW) { Owner = this }.ShowDialog() == true)
                        Window_ContentRendered(sender, e);
                    else
                        Close();
                    break;
                case FindWindowHelper.FindResult.CLOSE:
                // SHOW_PRODADDNEW only closes this window.
                case FindWindowHelper.FindResult.SHOW_PRODADDNEW:
                    Close();
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The find setup window, whose Owner was set to this window on load, is closed along
            // with it.
            m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 상품조회 SELECT ... FROM (WHERE 없음, 상품은 별칭 a)
        /// </summary>
        public string GetSqlSelect()
        {
            return ModProdFind.GetSqlSelect(m_parms);
        }

        private void RefreshSheet(bool _isFirstQuery = false)
        {
            // Product code 1 is always left out.
            string where = " AND a.code <> 1";
            if (!m_parms.IsShowHiddenData)
                where += " AND a.hidden = 0";
            // Set products (set_yn 1) show only when the set add-on is on and the caller asked for
            // them, and box products (set_yn 2) likewise need AddonBoxManage2 and IsShowBoxData.
            // Example: IsShowSetData true with AddonProductSet off still adds "set_yn <> 1".
            if (!GVar.ConfigDB.AddonProductSet || !m_parms.IsShowSetData)
                where += " AND a.set_yn <> 1";
            if (!GVar.ConfigDB.AddonBoxManage2 || !m_parms.IsShowBoxData)
                where += " AND a.set_yn <> 2";

            string find = txtFind.Text.Trim();
            // Barcode mode first queries with the barcode condition and no free-text search. If
            // that finds rows they stay in the grid; otherwise a normal search with the same text
            // replaces them.
            if (m_parms.IsGetByBarCode && find != string.Empty)
            {
                // The search text is written straight into a SQL literal, so it is escaped with
                // AddSlashes first.
                string barcodeWhere = string.Format(" AND '{0}' IN ({1})", GVar.Db.AddSlashes(find), BARCODE_FIELDS);
                // This barcode query always passes true as the first-query flag, whatever
                // _isFirstQuery is.
                m_helper.RefreshSheetCommon(GetSqlSelect(), where + barcodeWhere, string.Empty, searchLimitBox, true, "a.code");
                if (m_helper.m_dtTable.Rows.Count > 0)
                    return;
            }

            m_helper.RefreshSheetCommon(GetSqlSelect(), where, find, searchLimitBox, _isFirstQuery, "a.code");
        }

        private bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }

        /// <summary>
        /// GetResultRow and GetResultTable fulfil IFindWindow by delegating to the helper: one for
        /// a single selection, one for the selected rows.
        /// </summary>
        public DataRow GetResultRow()
        {
            return m_helper.GetResultRowCommon();
        }

        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 reruns the query from anywhere in the window.
            if (e.Key == Key.F5)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                ControlsUtil.PerformClick(btnSelect);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return in the grid selects the focused row, while Return in the search box reruns
            // the query instead.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ControlsUtil.PerformClick(btnQuery);
        }
    }
}
