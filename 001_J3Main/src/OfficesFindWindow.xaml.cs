/*
 * A lookup dialog lists rows from the offices table joined with office_category and hands the
 * chosen row back to the caller. The constructor resolves the parameters, opens the per-user
 * configs and builds a FindWindowHelper, which does most of the querying, selecting and result
 * handling. Once the window is rendered it runs a first query, then acts on the helper's decision
 * to close, select at once, open the add dialog or stay open. Add and edit open OfficesSaveWindow
 * modally and, when it is saved, reload just that row. Callers read the outcome through
 * GetResultRow or GetResultTable.
 */
using System.Data;
using System.Windows;
using System.Windows.Input;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    public partial class OfficesFindWindow : Window, IFindWindow
    {
        // 실제 조회에 필요한 내부 매개 변수
        public class Params : FindWindowParamsBase
        {
            /// <summary>
            /// When false, which is the default, RefreshSheet adds an "a.hidden = 0" condition, so
            /// hidden rows show only if the caller sets this to true.
            /// </summary>
            public bool IsShowHiddenData { get; set; }

            /// <summary>
            /// The find text goes to the base class and defaults to empty.
            /// </summary>
            public Params(string _findText = "") : base(_findText)
            { }
        }

        Params m_parms;
        FindWindowHelper m_helper;
        FindSetupWindow m_FindSetupWindow;
        OfficesTable m_dbObject;
        /// <summary>
        /// The form config's GetID is the root of two more keys: the grid config and the find setup
        /// config, which uses GetID() + "_FindSetup".
        /// </summary>
        MjLib.IConfigManager m_cfgForm;
        MjLib.IConfigManager m_cfgGrid;

        #region Constructor--------------------------------------------------------------------------
        public OfficesFindWindow(object _parms)
        {
            InitializeComponent();

            // Any argument that is not a Params, including null, falls back to default parameters
            // with empty find text, so the window can be opened with no arguments.
            if (_parms == null || !(_parms is Params))
            {
                m_parms = new Params("");
            }
            else
            {
                m_parms = (Params)_parms;
            }

            // The class name is the key for this window's saved user config.
            string name = GetType().Name;
            m_dbObject = new OfficesTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
            // The helper is created last because it takes the grid, table object, find setup
            // window and form config, which must already exist.
            m_helper = new FindWindowHelper(this, dataGrid1, "사업장", m_dbObject, m_FindSetupWindow, m_cfgForm);
        }
        #endregion


        #region 폼 이벤트 처리-----------------------------------------------------------------------
        // 폼 로딩
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes before the grid or the search
            // fields are set up.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            searchLimitBox.Setting(m_cfgForm);
            InitSpread();

            // The column names use the alias "a" from GetSqlSelect, so they must match that query.
            // LoadRecentSetting runs after these columns are registered.
            m_FindSetupWindow.AddN("a.code", "코드", FindSetupWindow.OperatorType.Number);
            m_FindSetupWindow.AddA("a.comp_name", "상호명", FindSetupWindow.OperatorType.Prefix);
            m_FindSetupWindow.AddA("a.ceo_name", "대표자명", FindSetupWindow.OperatorType.Prefix);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this;

            // Loaded runs before ContentRendered, so the first query already uses this passed-in
            // find text.
            txtFind.Text = m_parms.FindText;
        }

        
        // 그리드 초기화
        void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.Common2, MjDataGrid.CustomSummaryType.Average);


            // Each of the two combo columns gets its items from its own call to EmployeesTable.
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);            

            // The multi-select grid setup runs only when the caller allows it.
            if (m_parms.IsAllowMultiSelect)
            {
                m_helper.InitMultiSelectGrid();
            }
        }
        

        // 폼이 실행되면
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // The query runs before FormShownCommon, so the grid already holds rows when the
            // helper decides what to do.
            RefreshSheet(true);

            FindWindowHelper.FindResult ret = m_helper.FormShownCommon(m_parms);
            switch (ret)
            {
                case FindWindowHelper.FindResult.CLOSE:
                    this.Close();
                    return;

                case FindWindowHelper.FindResult.SELECTED:
                    DataSelect();
                    return;

                // Close is called whether or not the add was saved, and DataSelect runs only after
                // a successful add.
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    if (DataAdd())
                    {
                        DataSelect();
                    }

                    this.Close();
                    return;

                // In this case the window stays open for the user to search and pick.
                case FindWindowHelper.FindResult.SHOW_DIALOG:
                    break;
            }
        }


        // 폼이 종료됨
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The owned find setup window is closed first, then the common form state and the grid
            // layout are saved.
            m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, m_cfgForm);

            dataGrid1.MjSaveLayout();
        }


        // 단축키 처리
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2, F3, F5 and Escape act only with no modifier keys. They go through PerformClick
            // so the matching button's handler runs. With a modifier held, break leaves the key
            // unhandled. F4 returns without marking it handled.
            switch (e.Key)
            {
                case Key.F2:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                        ControlsUtil.PerformClick(btnAdd);
                        e.Handled = true;
                        return;
                    }

                case Key.F3:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                        ControlsUtil.PerformClick(btnEdit);
                        e.Handled = true;
                        return;
                    }

                case Key.F5:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                        return;
                    }

                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    return;

                case Key.F4:
                    return;
            }
        }
        #endregion


        #region 컨트롤 이벤트------------------------------------------------------------------------
        // 조회 버튼 클릭
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }


        // 선택 버튼 클릭
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }


        // 신규 버튼 클릭
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }


        // 편집 버튼 클릭
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataEdit(dataGrid1.View.FocusedRowHandle);
        }


        // 닫기 버튼 클릭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        // 찾기설정 버튼 클릭
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }


        // 데이터 그리드에서 더블클릭
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only a left-button double click selects.
            if (e.ChangedButton != MouseButton.Left) return;
            ControlsUtil.PerformClick(btnSelect);
        }


        // 데이터 그리드에서 엔터키 입력시
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The key is marked handled before the click so the grid does not also act on
                // Enter.
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
                return;
            }
        }

        // Enter key down at find box
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
                return;
            }
        }
        #endregion


        // 데이터 조회를 위한 select
        private string GetSqlSelect()
        {
            // Because of the inner join, an office whose office_cate_code has no office_category
            // row does not appear. The category name comes back as cate_name.
            string sql = $"SELECT a.*, b.name AS cate_name " +
                        $"FROM offices AS a " +
                        $"INNER JOIN office_category b ON b.code = a.office_cate_code";
            return sql;
        }


        // 조회
        private void RefreshSheet(bool _isFirstQuery = false)
        {
            string _whereStr = string.Empty;
            // The fragment starts with " AND" so the helper can append it after its own
            // conditions; with hidden data shown it stays empty.
            if (m_parms.IsShowHiddenData == false) _whereStr += $" AND a.hidden = 0";

            m_helper.RefreshSheetCommon(GetSqlSelect(), _whereStr, txtFind.Text, searchLimitBox, _isFirstQuery);
        }


        // 특정 코드에 대해 행 새로고침
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Only the row with this code is reloaded after a save, not the whole grid.
            m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
        }


        // 데이터 선택
        bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }


        // 데이터 추가
        bool DataAdd()
        {
            OfficesSaveWindow f = new OfficesSaveWindow(SaveMode.ADDNEW);
            f.Owner = this;
            f.AddNewDefaultText = txtFind.Text;
            // ShowDialog returns a nullable bool, so false and null both count as cancelled. After
            // a save, f.Code holds the key of the new row.
            if (f.ShowDialog() != true)
            {
                return false;
            }

            RefreshSheetRow(f.Code, SaveMode.ADDNEW);

            return true;
        }


        // 데이터 편집
        bool DataEdit(int _rowHandle)
        {
            string code;
            // A null key means the row handle maps to no row, so the user is told to select one
            // first.
            if ((code =  m_helper.GetRowKey(_rowHandle)) == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return false;
            }

            OfficesSaveWindow f = new OfficesSaveWindow(SaveMode.EDIT);
            f.Owner = this;
            f.Code = code;
            if (f.ShowDialog() != true)
            {
                return false;
            }

            RefreshSheetRow(code, SaveMode.EDIT);

            return true;
        }


        // 선택한 행 리턴
        public DataRow GetResultRow()
        {
            // The selected row is returned as the helper tracked it.
            return m_helper.GetResultRowCommon();
        }


        // 표에 보이는 모든 데이터 테이블 리턴
        public DataTable GetResultTable()
        {
            // Returns the helper's SelectedDataTable as it stands.
            return m_helper.SelectedDataTable;
        }

    }

}
