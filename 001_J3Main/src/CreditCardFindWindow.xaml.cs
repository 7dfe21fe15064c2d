/*
 * Finds credit cards for a picker window. The constructor wires a FindWindowHelper to the grid, a
 * CreditCardTable and a FindSetupWindow that holds the searchable columns, and every query, add
 * and select goes through that helper. Loaded registers card name and card number as contain-match
 * search fields and restores the last search setup. ContentRendered then runs the first query and
 * lets FormShownCommon decide whether to select at once, open the add dialog or close. Callers
 * read the choice back through GetResultRow or GetResultTable.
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
    /// 신용카드 검색창 : 사업장과 업무구분(매입 지불카드 / 매출 입금카드)의 숨기지 않은 카드를 카드명, 카드번호로 찾는다.
    /// </summary>
    public partial class CreditCardFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// Caller options. FindText and IsAllowAddNew are not declared here; Window_Loaded applies
        /// them to the find box and the add button.
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            /// <summary>사업장 (0 이하 : 전체)</summary>
            public int Ocode { get; set; }
            /// <summary>BUY : 지불카드(biztype 0), SALE : 입금카드(biztype 1), 그외 : 전체</summary>
            public BizMode BizMode { get; set; }

            public Params(string _findText = "")
                : base(_findText)
            {
                // BOTH by default, so RefreshSheet adds no biztype filter unless the caller sets
                // BUY or SALE.
                BizMode = BizMode.BOTH;
            }
        }

        /// <summary>
        /// Base query used by both RefreshSheet and DataAdd. It uses alias a, which the search
        /// columns, the where clause and the a.nidx key also use, so the alias must stay the same
        /// everywhere.
        /// </summary>
        private const string SQL_SELECT = "SELECT a.* FROM credit_card AS a";

        private Params m_parms;
        private FindWindowHelper m_helper;
        private FindSetupWindow m_FindSetupWindow;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public CreditCardFindWindow(object _parms)
        {
            InitializeComponent();

            // Any argument that is not a Params, including null, falls back to defaults: all
            // offices and both business types.
            m_parms = (_parms as Params) ?? new Params();
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            // The setup window gets its own config, keyed by this form's ID plus _FindSetup, so
            // chosen search columns are kept apart from the form layout.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
            m_helper = new FindWindowHelper(this, dataGrid1, "신용카드", new CreditCardTable(GVar.Db), m_FindSetupWindow, m_cfgForm, "a");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Close before touching any controls when the common load check fails.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SingleSelectWithNumber);

            m_FindSetupWindow.AddA("a.name", "카드명", FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA("a.cardnumber", "카드번호", FindSetupWindow.OperatorType.Contain, true);
            // Saved column choices are loaded only after both columns are registered, so they have
            // entries to apply to.
            m_FindSetupWindow.LoadRecentSetting();

            txtFind.Text = m_parms.FindText;
            btnAdd.IsEnabled = m_parms.IsAllowAddNew;
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // The first query runs here rather than in Loaded, with the find text the caller
            // passed in.
            RefreshSheet(true);

            // The helper's verdict picks the outcome. SELECTED returns the match at once.
            // SHOW_ADDNEW opens the add dialog, selects the new card only if it was saved, and
            // then closes either way. CLOSE and SHOW_PRODADDNEW just close.
            switch (m_helper.FormShownCommon(m_parms, string.Empty))
            {
                case FindWindowHelper.FindResult.SELECTED:
                    DataSelect();
                    break;
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    if (DataAdd())
                        DataSelect();
                    Close();
                    break;
                case FindWindowHelper.FindResult.CLOSE:
                case FindWindowHelper.FindResult.SHOW_PRODADDNEW:
                    Close();
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void RefreshSheet(bool _isFirstQuery = false)
        {
            // Hidden cards are always excluded. Example: Ocode 3 with BizMode SALE gives " AND
            // a.hidden = 0 AND a.ocode = 3 AND a.biztype = " followed by the enum's integer value.
            string where = " AND a.hidden = 0";
            if (m_parms.Ocode > 0)
                where += " AND a.ocode = " + m_parms.Ocode;
            if (m_parms.BizMode == BizMode.BUY || m_parms.BizMode == BizMode.SALE)
                where += " AND a.biztype = " + (int)m_parms.BizMode;

            m_helper.RefreshSheetCommon(SQL_SELECT, where, txtFind.Text, searchLimitBox, _isFirstQuery, "a.nidx");
        }

        /// <summary>
        /// 신규 카드 등록 후 목록에 추가
        /// </summary>
        private bool DataAdd()
        {
            // The new card's business type follows the caller's mode.
            CreditCardSaveWindow wnd = new CreditCardSaveWindow(SaveMode.ADDNEW) { Owner = this, BizType = m_parms.BizMode };
            if (wnd.ShowDialog() != true)
                return false;

            // Only the saved row is fetched and added to the grid, not a full requery.
            m_helper.RefreshSheetRowCommon(SQL_SELECT, wnd.Code, SaveMode.ADDNEW, "a.nidx");
            return true;
        }

        private bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }

        public DataRow GetResultRow()
        {
            return m_helper.GetResultRowCommon();
        }

        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects.
            if (e.ChangedButton == MouseButton.Left)
                ControlsUtil.PerformClick(btnSelect);
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ControlsUtil.PerformClick(btnQuery);
        }
    }
}
