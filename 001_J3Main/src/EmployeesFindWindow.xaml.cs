/*
 * A WPF lookup dialog that lists employee records and returns the row or rows the user picks,
 * handing query execution, selection and result retrieval to a FindWindowHelper built in the
 * constructor. The constructor resolves the parameters and per-user configuration. Window_Loaded
 * registers the searchable columns and applies permissions. Window_ContentRendered runs the first
 * query and lets the helper's result decide whether to close, select, open an add dialog or stay
 * open. After an add or edit, only the affected row is re-read through RefreshSheetRow, and
 * callers read GetResultRow or GetResultTable once the dialog has closed.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;
using MjWpfForms;
using MjWpfControls;

namespace J3Main
{
    public partial class EmployeesFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// Always non-null after construction, because the constructor substitutes defaults for a
        /// missing or wrongly typed argument.
        /// </summary>
        private Params m_parms;
        private FindWindowHelper m_helper;
        private FindSetupWindow m_FindSetupWindow;
        private EmployeesTable m_dbObject;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// RefreshSheet reads both filters: IsShowHiddenData false excludes hidden rows, and an
        /// Ocode above zero limits rows to that office instead of the login user's office.
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            public bool IsShowHiddenData { get; set; }
            public int Ocode { get; set; }

            public Params(string _findText = "")
                : base(_findText)
            {
                IsShowHiddenData = false;
                Ocode = 0;
            }
        }

        public EmployeesFindWindow(object _parms)
        {
            InitializeComponent();

            // Any argument that is not a Params, including null, gives empty find text, hidden
            // rows excluded and the login user's office.
            if (_parms == null || (_parms is Params) == false)
            {
                m_parms = new Params();
            }
            else
            {
                m_parms = (Params)_parms;
            }

            // The class name keys the form configuration. The grid configuration is keyed by the
            // form config's ID, and the find-setup configuration by that ID plus "_FindSetup".
            string programID = this.GetType().Name;
            m_dbObject = new EmployeesTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(programID);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
            // The "a" argument matches the alias given to the employees table in GetSqlSelect and
            // the "a." prefix on every registered search column.
            m_helper = new FindWindowHelper(this, dataGrid1, "사용자(직원)", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If common initialisation fails, the window closes before any search column is
            // registered or any query is run.
            if (InitControls() == false) Close();
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SINGLE_MULTI_SELECT);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Runs before FormShownCommon so the grid is already set up when the helper decides
            // how the window proceeds.
            RefreshSheet(true);     // 처음 미조회

            FindWindowHelper.FindResult result = m_helper.FormShownCommon(m_parms, "");
            switch (result)
            {
                case FindWindowHelper.FindResult.CLOSE:
                    Close();
                    break;

                case FindWindowHelper.FindResult.SELECTED:
                    DataSelect();
                    break;

                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    // Only admins or office admins may add. The window closes in this case whether
                    // the add succeeded, was cancelled or was not permitted.
                    if (GVar.LoginUser.IsAdminOrOfficeAdmin == true && DataAdd() == true)
                    {
                        DataSelect();
                    }
                    Close();
                    break;

                case FindWindowHelper.FindResult.SHOW_DIALOG:
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The setup window is owned by this one (see InitControls), so it is closed here along
            // with it.
            m_FindSetupWindow.Close();

            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // A function key pressed with any modifier falls through unhandled and keeps
                    // its default behaviour.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnAdd);
                    e.Handled = true;
                    break;

                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnEdit);
                    e.Handled = true;
                    break;

                case Key.F4:
                    // F4 is deliberately left unhandled.
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
                    ControlsUtil.PerformClick(btnQuery);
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
            DataSelect();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the focused row. DataEdit reports a message when that row yields no key.
            DataEdit(dataGrid1.View.FocusedRowHandle);
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects; right and middle double-clicks are ignored.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            // 선택
            ControlsUtil.PerformClick(btnSelect);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter selects the focused row instead of being passed on to the grid.
            if (e.Key == Key.Enter)
            {
                ControlsUtil.PerformClick(btnSelect);
                e.Handled = true;
                return;
            }
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in the search box runs the query directly, without clicking the query button.
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
                return;
            }
        }

        private bool InitControls()
        {
            // 공통 초기화
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false) return false;

            // 검색구성
            m_FindSetupWindow.AddN("a.code", "코드", MjWpfForms.FindSetupWindow.OperatorType.EQUAL, true);
            // The code column uses an EQUAL match; every other column, this one onward, uses LIKE.
            m_FindSetupWindow.AddA("a.name", "성명", MjWpfForms.FindSetupWindow.OperatorType.LIKE, true);
            m_FindSetupWindow.AddA("a.empl_no", "사원번호", MjWpfForms.FindSetupWindow.OperatorType.LIKE, false);
            m_FindSetupWindow.AddA("a.telno", "전화번호", MjWpfForms.FindSetupWindow.OperatorType.LIKE, true);
            m_FindSetupWindow.AddA("a.hpno", "휴대전화", MjWpfForms.FindSetupWindow.OperatorType.LIKE, true);
            m_FindSetupWindow.AddA("a.addr_m", "주소", MjWpfForms.FindSetupWindow.OperatorType.LIKE, false);
            m_FindSetupWindow.AddA("a.addr_d", "번지", MjWpfForms.FindSetupWindow.OperatorType.LIKE, false);
            m_FindSetupWindow.AddA("a.remarks", "비고", MjWpfForms.FindSetupWindow.OperatorType.LIKE, false);
            // Called only after all columns are registered, so the saved setting is applied to
            // columns that already exist.
            m_FindSetupWindow.LoadRecentSetting();

            // 검색 창 설정
            m_FindSetupWindow.Owner = this;

            // 검색조건
            txtFind.Text = m_parms.FindText;

            // 조회건수 제한
            searchLimitBox.Setting(m_cfgForm);

            // 스프레드 초기화
            InitSpread();

            // Non-admin users lose the add and edit buttons, which also covers the F2 and F3
            // shortcuts that click them.
            if (GVar.LoginUser.IsAdminOrOfficeAdmin == false)
            {
                btnAdd.Visibility = System.Windows.Visibility.Collapsed;
                btnEdit.Visibility = System.Windows.Visibility.Collapsed;
            }

            return true;
        }

        /// <summary>
        /// Because all three joins are INNER, an employee whose ocode, scode or auth_group_code has
        /// no matching row is left out. The joins add the columns oname, sname and
        /// auth_user_group_name.
        /// </summary>
        private string GetSqlSelect()
        {
            string str = string.Empty;
            str += "SELECT a.*, ";
            str += " b.comp_name AS oname, ";
            str += " c.name AS sname, ";
            str += " d.name AS auth_user_group_name ";
            str += " FROM ";
            str += " employees a";
            str += " INNER JOIN offices b ON b.code = a.ocode ";
            str += " INNER JOIN storehouses c ON c.code = a.scode";
            str += " INNER JOIN authority_user_group d ON d.code = a.auth_group_code ";
            return str;
        }

        private void RefreshSheet(bool _isFirstQuery = false)
        {
            string condition = string.Empty;

            // 숨김 표시 여부에 따른 조건
            if (m_parms.IsShowHiddenData == false)
            {
                // Each fragment begins with " AND". With default Params and login office 2, the
                // condition becomes " AND a.hidden = 0 AND a.ocode = 2".
                condition += " AND a.hidden = 0";
            }

            // 지점 표시 여부에 따른 조건
            if (m_parms.Ocode > 0)
            {
                // Ocode is an int, so the appended text is always numeric. For example, Ocode 5
                // gives " AND a.ocode = 5".
                condition += " AND a.ocode = " + m_parms.Ocode;
            }
            else
            {
                // An Ocode of zero or below falls back to the login user's office, so rows are
                // always limited to a single office.
                condition += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            }

            m_helper.RefreshSheetCommon(this.GetSqlSelect(), condition, txtFind.Text, searchLimitBox, _isFirstQuery);
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Re-reads only the row with this code, passing the save mode on to the helper so that
            // row can be highlighted.
            m_helper.RefreshSheetRowCommon(this.GetSqlSelect(), _code, _savemode);
        }

        private bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }

        private bool DataAdd()
        {
            EmployeesSaveWindow window = new EmployeesSaveWindow(SaveMode.ADDNEW, true);
            window.Owner = this.Owner;
            // While the dialog is open, the save window reports each save through this handler,
            // which refreshes the saved row.
            window.CallerHandler = SaveWindowHandler;

            // 저장 창에서 저장 성공시 조회 및 해당row 강조처리
            if (window.ShowDialog() != true) return false;
            // The new code is read only after the dialog returns true.
            string code = window.Code;

            RefreshSheetRow(code, SaveMode.ADDNEW);

            return true;
        }

        private bool DataEdit(int _rowHandle)
        {
            // GetRowKey returns null when the row handle yields no key, for example when no row is
            // focused.
            string code = m_helper.GetRowKey(_rowHandle);
            if (code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return false;
            }

            // [셀렉트 옵션]
            if (code.Equals("0"))
            {
                MsgBox.ShowInformation("[미지정]은 수정할 수 없습니다.");
                return false;
            }

            EmployeesSaveWindow saveWindow = new EmployeesSaveWindow(SaveMode.EDIT, true);
            saveWindow.Owner = this;
            saveWindow.Code = code;

            // 저장 창에서 수정 완료시 조회 및 수정row 강조처리
            if (saveWindow.ShowDialog() != true) return false;

            RefreshSheetRow(code, SaveMode.EDIT);

            return true;
        }

        // 선택된 데이터 row 리턴
        public DataRow GetResultRow()
        {
            // Returns a single row from the helper; GetResultTable returns the helper's
            // selected-rows table for multi-select use.
            return m_helper.GetResultRowCommon();
        }

        // 선택된 데이터 table 리턴
        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }

        // 저장창 저장후 핸들러
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            // Every callback refreshes the row in ADDNEW mode, whatever mode the save window
            // passes.
            RefreshSheetRow(_code, SaveMode.ADDNEW);
        }
    }
}
