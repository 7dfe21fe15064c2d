/*
 * Shows a lookup list of storehouses for a single office, lets the user search, add or edit
 * entries, and hands the chosen row back through GetResultRow or GetResultTable. The constructor
 * prepares the parameters, the table object, the saved user settings, the search-setup window and
 * a FindWindowHelper. Window_Loaded registers the search fields. Window_ContentRendered runs the
 * first query and lets the helper decide whether to close, select, open the add dialog or stay
 * open. This window builds the SQL select text and the where fragments, and the helper runs the
 * queries, selection and row refreshes.
 */
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Properties;

namespace J3Main
{
    /// <summary>
    /// StoreHousesFindWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StoreHousesFindWindow : Window, IFindWindow
    {
        /// <summary>
        /// Options from the caller that opened the window; if the constructor gets any other
        /// object, or null, it uses a default instance with empty find text.
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            /// <summary>
            /// When false, RefreshSheet adds the condition a.hidden = 0, so hidden storehouses are
            /// left out of the list.
            /// </summary>
            public bool IsShowHiddenData { get; set; }
            /// <summary>
            /// 사무소 코드
            /// </summary>
            public int Ocode { get; set; }

            /// <summary>
            /// An Ocode of 0 means RefreshSheet filters by the logged-in user's office; add-new is
            /// allowed by default.
            /// </summary>
            public Params(string _findText = "") : base(_findText)
            {
                this.Ocode = 0;
                this.IsAllowAddNew = true;
            }
        }
        #region 전역변수 선언부
        /// <summary>
        /// Always set by the constructor, either to the caller's Params or to a default instance.
        /// </summary>
        private Params m_parms;

        /// <summary>
        /// Receives the grid, the table object, the search setup and the form config, and carries
        /// out querying, selection and single-row refresh for this window.
        /// </summary>
        private FindWindowHelper m_helper;
        private FindSetupWindow m_FindSetupWindow;

        private StoreHousesTable m_dbObject;

        private IConfigManager m_cfgForm;
        /// <summary>
        /// Looked up by the form config's ID, so the form config has to be loaded first.
        /// </summary>
        private IConfigManager m_cfgGrid;

        #endregion

        public StoreHousesFindWindow(object _parms)
        {
            InitializeComponent();

            if (_parms == null || !(_parms is StoreHousesFindWindow.Params))
            {
                this.m_parms = new StoreHousesFindWindow.Params("");
            }
            else
            {
                m_parms = (StoreHousesFindWindow.Params)_parms;
            }

            // The class name is the key for the saved user settings, so renaming the class changes
            // which settings load.
            string mCode = this.GetType().Name;
            
            m_dbObject = new StoreHousesTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(mCode);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());            

            // The search setup keeps its own settings under the form ID plus the "_FindSetup"
            // suffix.
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
            // The last argument "a" matches the alias given to the storehouses table in
            // GetSqlSelect.
            m_helper = new FindWindowHelper(this, this.dataGrid1, "사업장", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");
        }

        /// <summary>
        /// 로드 함수
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before the grid or search fields
            // are set up.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }
            searchLimitBox.Setting(m_cfgForm);

            this.InitSpread();

            // Code is matched by equality and name by LIKE; both use alias a columns from
            // GetSqlSelect.
            m_FindSetupWindow.AddN("a.code", "코드", FindSetupWindow.OperatorType.EQUAL, true);
            m_FindSetupWindow.AddA("a.name", "창고명", FindSetupWindow.OperatorType.LIKE, true);

            // Called after both fields are registered, so the saved choices can be applied to
            // them.
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this;

            // ContentRendered fires after Loaded, so the first query already sees this find text.
            this.txtFind.Text = m_parms.FindText;
        }

        #region 스프레드 초기화
        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.NORMAL);            
        }
        #endregion 스프레드 초기화

        /// <summary>
        /// 데이터 렌더가 완료되었을시 호출
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first query runs before the helper picks its result, so that choice can depend
            // on the rows just loaded.
            this.RefreshSheet(true);

            var result = m_helper.FormShownCommon(m_parms);
            switch (result)
            {
                case FindWindowHelper.FindResult.CLOSE:
                    this.Close();
                    return;
                case FindWindowHelper.FindResult.SELECTED:
                    this.DataSelect();
                    return;
                // Opens the add dialog straight away; if it is saved, the new row is selected; the
                // window closes in either case.
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    if (this.DataAdd() == true)
                    {
                        this.DataSelect();
                    }
                    this.Close();
                    break;
                // The window stays open for the user to browse and pick a row.
                case FindWindowHelper.FindResult.SHOW_DIALOG:
                    break;
            }
        }

        #region 종료시 실행
        /// <summary>
        /// 윈도우가 종료시 호출
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The search-setup window is owned by this one, so it is closed here as well.
            this.m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, this.m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        #endregion

        /// <summary>
        /// 윈도우에서 F2,F3,F5 키가 눌렸을때 버튼 클릭 이벤트 실행
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Each shortcut acts only with no modifier keys held; combinations such as Ctrl+F2
                // pass through unhandled.
                case Key.F2 when e.KeyboardDevice.Modifiers == ModifierKeys.None:
                    ControlsUtil.PerformClick(this.btnAdd);
                    e.Handled = true;
                    break;

                case Key.F3 when e.KeyboardDevice.Modifiers == ModifierKeys.None:
                    ControlsUtil.PerformClick(this.btnEdit);
                    e.Handled = true;
                    break;

                case Key.F5 when e.KeyboardDevice.Modifiers == ModifierKeys.None:
                    ControlsUtil.PerformClick(this.btnQuery);
                    e.Handled = true;
                    break;
            }
        }

        #region 상단 버튼 클릭

        /// <summary>
        /// 컨텐츠 로우 새로고침
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshSheet();
        }

        /// <summary>
        /// 선택 버튼 클릭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            this.DataSelect();
        }

        /// <summary>
        /// 신규 등록
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.DataAdd();
        }

        /// <summary>
        /// 수정 버튼 클릭 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the focused row; DataEdit shows a message if that row has no key.
            this.DataEdit(this.dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// 창닫기 버튼 클릭 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 검색 설정 버튼 클릭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            this.m_FindSetupWindow.ShowDialog(this.btnFindSetup);
        }

        /// <summary>
        /// 더블 클릭이 되었으면 선택 실행
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects a row; other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                ControlsUtil.PerformClick(this.btnSelect);
            }
        }

        #endregion

        #region 컨트롤 키다운  

        /// <summary>
        /// 그리드에서 엔터키 입력시 선택 실행
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled stops the grid from also acting on Enter after the select click.
            if (e.Key == Key.Enter)
            {
                ControlsUtil.PerformClick(this.btnSelect);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 검색어 결정이 되면 바로 조회 실행
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the search box runs the same query as the query button and F5.
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// 로우를 선택하고 창 닫기
        /// </summary>
        /// <returns></returns>
        private bool DataSelect()
        {
            // The helper takes the focused row as the result; its return value reports whether a
            // row was selected.
            return (m_helper.DataSelectCommon());
        }
        /// <summary>
        /// 사용자가 선택한 정보
        /// </summary>
        /// <returns></returns>
        public DataRow GetResultRow()
        {
            return m_helper.GetResultRowCommon();
        }

        /// <summary>
        /// 사용자가 선택한 정보
        /// </summary>
        /// <returns></returns>
        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }

        #region 스프레드 데이터 출력하기
        /// <summary>
        /// The inner join to office_x_storehouse supplies alias d for the office filter, so a
        /// storehouse with no matching office link never shows. Creator and updater names come from
        /// left joins and are null when no employee code matches. The addr column joins the main
        /// and detail address with a space.
        /// </summary>
        private string GetSqlSelect()
        {
            string mSqlSelect = @" select a.code, a.name, a.zipcode, CONCAT(a.addr_m,' ', a.addr_d) as addr, a.addr_m, a.addr_d,  a.telno, a.faxno, a.hpno, a.hidden, a.remarks, a.data_created, a.data_creator, a.data_updated, a.data_updater, 
 b.name as data_creator_name, c.name as data_updater_name from storehouses a 
 left join employees b on a.data_creator = b.code 
 left join employees c on a.data_updater = c.code 
 INNER JOIN office_x_storehouse AS d ON d.scode = a.code ";
            return mSqlSelect;
        }

        /// <summary>
        /// 조회 조건에 의해서 컨텐츠 DB에서 검색하여 스프레드에 출력
        /// </summary>
        /// <param name="_isFirstQuery"></param>
        private void RefreshSheet(bool _isFirstQuery = false)
        {
            // Each fragment starts with " AND ", so the string is a chain of conditions passed to
            // RefreshSheetCommon.
            string mSqlWhere = string.Empty;
            if (m_parms.IsShowHiddenData == false)
            {
                mSqlWhere += " AND a.hidden = 0";
            }
            // For example, Ocode 3 with hidden data off gives " AND a.hidden = 0 AND d.ocode = 3";
            // an Ocode of 0 or less uses the login user's office code.
            if (m_parms.Ocode > 0)
            {
                mSqlWhere += " AND d.ocode = " + m_parms.Ocode;
            }
            else
            {
                mSqlWhere += " AND d.ocode = " + GVar.LoginUser.OfficeCode;
            }

            // The find text, the row limit box and the first-query flag go to the helper along
            // with the SQL.
            m_helper.RefreshSheetCommon(GetSqlSelect(), mSqlWhere, txtFind.Text, searchLimitBox, _isFirstQuery);
        }

        /// <summary>
        /// 특정 로우만 다시 조회하여 UI에 적용
        /// </summary>
        /// <param name="_code">찾고자하는 컨텐츠의 primary key 값</param>
        /// <param name="_savemode">저장 모드</param>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Uses the same select text so the refreshed row has the same columns as the grid.
            m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
        }
        #endregion 스프레드 데이터 출력하기

        #region 컨텐츠 입력/수정 화면 열기(모달 다이얼로그)
        private bool DataAdd()
        {
            // The new record's code is read from mForm.Code only after the dialog returns true.
            StoreHouseSaveWindow mForm = new StoreHouseSaveWindow(SaveMode.ADDNEW);
            mForm.Owner = this;
            // ShowDialog returns a nullable bool, so both false and null count as cancelled and
            // leave the grid unchanged.
            if (mForm.ShowDialog() != true)
            {
                return false;
            }
            string mCode = mForm.Code;
            this.RefreshSheetRow(mCode, SaveMode.ADDNEW);
            return (true);
        }

        /// <summary>
        /// 컨텐츠 수정 화면
        /// </summary>
        /// <param name="_rowHandle"></param>
        /// <returns></returns>
        private bool DataEdit(int _rowHandle)
        {
            // A null key means no usable row is focused, so the edit dialog is not opened.
            string mCode = m_helper.GetRowKey(_rowHandle);
            if (mCode == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return (false);
            }
            StoreHouseSaveWindow mForm = new StoreHouseSaveWindow(SaveMode.EDIT);
            mForm.Owner = this;
            // The code must be set before ShowDialog so the edit window knows which record to
            // load.
            mForm.Code = mCode;
            if (mForm.ShowDialog() != true)
            {
                return false;
            }
            // Only the edited row is queried again, so the grid is not reloaded in full.
            this.RefreshSheetRow(mCode, SaveMode.EDIT);
            return (true);
        }
        #endregion 컨텐츠 입력/수정 화면 열기(모달 다이얼로그)

    }
}
