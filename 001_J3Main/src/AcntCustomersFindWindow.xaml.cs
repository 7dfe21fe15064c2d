/*
 * Provides a lookup window for accounting customers: the constructor reads its Params and builds
 * per-window form, grid and search-setup configuration, which a FindWindowHelper then uses for
 * querying and selection. After the content renders, a first query runs, and the helper's verdict
 * decides whether the window closes, selects at once or stays open. Queries combine a fixed SELECT
 * joined to a code dictionary with the search text, the fields set up in FindSetupWindow and a
 * hidden-row filter. Callers read the chosen row or table through the IFindWindow members.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjWpfControls;    //sheet_grid
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfForms;
using J3Main;
using J3Main.BaseClasses;
using System.ComponentModel;
using J3Main.Modules;
using J3Main.UserControls;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>
    /// AcntCustomersFindWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AcntCustomersFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// Never null after the constructor; a missing or wrongly typed argument is replaced by an
        /// empty Params.
        /// </summary>
        private Params m_parms = null;

        private FindWindowHelper m_helper = null;
        private FindSetupWindow m_FindSetupWindow = null;

        private AccountCustTable m_dbObject = null;
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;

        public AcntCustomersFindWindow(object _parms)
        {
            InitializeComponent();

            // Accepting object lets callers pass anything, but only a Params instance is used;
            // otherwise the defaults apply: empty find text, hidden rows excluded and Ocode 0.
            if (_parms == null || !(_parms is Params))
                m_parms = new Params("");
            else
                m_parms = (Params)_parms;

            var winName = this.GetType().Name;
            m_dbObject = new AccountCustTable(GVar.Db);
            // Configs are keyed by the class name, so the grid config and the "_FindSetup" config
            // derived from its ID both depend on that name staying the same.
            m_cfgForm = GMod.GetUserConfig(winName, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));

            // The "a" passed here matches the alias of account_cust in GetSqlSelect and the "a."
            // prefix of every search field added in InitControls, so changing one means changing
            // all of them.
            m_helper = new FindWindowHelper(this, dataGrid1, "회계 거래처", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InitControls())
                this.Close();
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first query runs before FormShownCommon, and the helper's result then picks what
            // happens next; the true flag marks this as the initial query.
            RefreshSheet(true);

            switch (m_helper.FormShownCommon(m_parms))
            {
                case FindWindowHelper.FindResult.CLOSE:
                    this.Close();   //Query 후 할일 없음
                    break;

                case FindWindowHelper.FindResult.SELECTED:
                    this.DataSelect();  //Query 후 DataSelect
                    break;

                // Choosing add-new also closes this window.
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    this.Close();
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The setup window is owned by this one, so it is closed first; then the form settings
            // and the grid layout are saved.
            m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // Only an unmodified Escape or F5 is handled here, so key combinations pass on
                    // to other handlers.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            this.DataSelect();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(this.btnFindSetup);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only left-button double-clicks select a row; any other button is ignored.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            this.btnSelect.PerformClick();
        }

        //엔터로 선택
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marking the key handled before selecting keeps the grid from also acting on
                // Enter.
                e.Handled = true;
                this.btnSelect.PerformClick();
            }
        }

        //엔터로 조회
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.btnQuery.PerformClick();
                e.Handled = true;
            }
        }

        private bool InitControls()
        {
            // A false result makes Window_Loaded close the window before any search field is
            // registered.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
                return false;

            searchLimitBox.Setting(m_cfgForm);
            InitSpread();

            // Every search field must be added before LoadRecentSetting restores the last choices.
            // Code allows equality only, and the customer name is the only field given the extra
            // true argument.
            m_FindSetupWindow.AddA("a.code", "코드", FindSetupWindow.OperatorType.EqualOnly);
            m_FindSetupWindow.AddA("a.co_name", "거래처명", default(FindSetupWindow.OperatorType), true);
            m_FindSetupWindow.AddA("a.comp_sn", "사업자/계좌번호");
            m_FindSetupWindow.AddA("a.ps_name", "대표자명");
            m_FindSetupWindow.LoadRecentSetting();

            m_FindSetupWindow.Owner = this;    //for can't find bug

            // Fills the search box from the caller's text, which the initial query in
            // Window_ContentRendered then uses.
            txtFind.Text = m_parms.FindText;
            return true;
        }

        private string GetSqlSelect()
        {
            // The INNER JOIN drops customers whose ccode_type has no entry in code_dictionary
            // category 21.
            string sql = "SELECT a.*, " +
                "c21.name AS ccode_type_name " +
                " FROM account_cust AS a" +
                " INNER JOIN code_dictionary c21 ON (a.ccode_type = c21.code AND c21.cate_code=21)";

            return sql;
        }

        private void RefreshSheet(bool _isFirstQuery = false)
        {
            string addWhereSql = string.Empty;

            // The fragment starts with AND so it can be joined to the helper's other conditions;
            // when hidden data is requested it stays empty.
            if (!m_parms.IsShowHiddenData)
                addWhereSql += " AND a.hidden = 0";

            m_helper.RefreshSheetCommon(GetSqlSelect(), addWhereSql, txtFind.Text, searchLimitBox, _isFirstQuery);
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Reloads one row by code using the same SELECT, so its columns match those of the
            // full query.
            m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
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

        /// <summary>
        /// Carries the caller's options; FindText is passed to the base class.
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            public bool IsShowHiddenData { get; set; }

            /// <summary>
            /// 거래처 이동 창에서만 사용
            /// </summary>
            public int Ocode { get; set; }

            public Params(string _findText = "")
                : base(_findText)
            {
                Ocode = 0;
            }
        }

    }
}
