using MjLib;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using MjWpfControls;
using MjWpfForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// 계정과목 찾기창
    /// </summary>
    public partial class AcntFindWindow : Window, IFindWindow
    {
        //--------------------------------------------------------------------------------------------------------------
        #region 멤버변수 === Member Fields ===

        /// <summary>
        /// 본 화면 생성시 넘겨받은 인수 저장
        /// </summary>
        private Params m_parms;

        /// <summary>
        /// 찾기창 기본 Helper
        /// </summary>
        private FindWindowHelper m_helper;

        /// <summary>
        /// 찾기화면 셋업
        /// </summary>
        private FindSetupWindow m_FindSetupWindow;

        /// <summary>
        /// DB Object
        /// </summary>
        private AccountsTable m_dbObject;

        /// <summary>
        /// 본 화면의 UI를 위한 Profile
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// 스프레드 UI를 위한 Profile
        /// </summary>
        private IConfigManager m_cfgGrid;

        #endregion


        //--------------------------------------------------------------------------------------------------------------
        #region Init 초기화 === Init Methods ===

        /// <summary>
        /// 생성자 Constructor
        /// </summary>
        /// <param name="_parms">창이 열릴 때 부모창이 넘겨준 인수</param>
        public AcntFindWindow(object _parms)
        {
            InitializeComponent();

            // Any argument that is null or not a Params falls back to default parameters: empty
            // find text, no kind list (so the default kind filter applies) and hidden accounts
            // excluded.
            if (_parms == null || !(_parms is Params))
                this.m_parms = new Params("");
            else
                this.m_parms = (Params)_parms;

            // The class name is the config ID. The grid profile and the find-setup profile are
            // keyed from the form profile's ID, with "_FindSetup" appended for the latter.
            string userCID = this.GetType().Name;
            m_dbObject = new AccountsTable(GVar.Db); //DB Object 초기화
            m_cfgForm = GMod.GetUserConfig(userCID); //윈도우 UI 환경설정 profile가져옴
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID()); //그리드 UI 환경설정 profile가져옴

            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup")); //필터설정화면 생성
            // The alias "a" has to match the accounts alias in GetSqlSelect and the
            // "a.code"/"a.name" field names registered in Window_Loaded.
            m_helper = new FindWindowHelper(this, dataGrid1, "계정과목", m_dbObject, m_FindSetupWindow, m_cfgForm, "a"); //헬퍼 객체생성
        }

        /// <summary>
        /// 윈도우 Loaded 이벤트핸들러
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //윈도우 초기 설정
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                // Common loading failed, so the window closes. The return skips the rest of the
                // setup.
                Close();
                return;
            }

            //리밋박스 Profile 적용
            searchLimitBox.Setting(m_cfgForm);

            //produce spread visual design...
            InitSpread();

            //찾기 설정 초기화
            m_FindSetupWindow.AddA("a.code", "계정과목코드", FindSetupWindow.OperatorType.VALUE_MATCH, true);
            // Both search fields are registered first, and only then is the saved setting loaded.
            m_FindSetupWindow.AddA("a.name", "계정과목명", FindSetupWindow.OperatorType.STR_INCLUDE, true);
            m_FindSetupWindow.LoadRecentSetting();
            // Owner is set so the setup dialog belongs to this window.
            m_FindSetupWindow.Owner = this;

            //호출시 찾기 텍스트를 받아 초기화
            txtFind.Text = m_parms.FindText;
        }

        /// <summary>
        /// 스프레드의 디자인을 초기화
        /// </summary>
        private void InitSpread()
        {
            // apply grid layout...
            dataGrid1.SetMjStyle(
                m_cfgGrid, this,
                MjWpfControls.MjDataGrid.MjDataGridStyle.SINGLE_SELECT,
                MjWpfControls.MjDataGrid.CustomSummaryType.RECORD_COUNT);

            // Both user columns share the same employee item list, but each gets its own list.
            cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            // if allow multi-select
            if (m_parms.IsAllowMultiSelect == true)
                m_helper.InitMultiSelectGrid();
        }
        #endregion


        //--------------------------------------------------------------------------------------------------------------
        #region UI 컨트롤 이벤트 핸들러 === UI Event Handler ===

        /// <summary>
        /// 윈도우 첫 Show가 완료된 후 호출됨(Initialized, Loaded, ContentRendered 이벤트 이후)
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first query runs only after the window has rendered, and the first-query flag is
            // set. The helper's decision below depends on that result.
            RefreshSheet(true);

            switch (m_helper.FormShownCommon(m_parms))
            {
                case FindWindowHelper.FindResult.CLOSE: Close(); break;
                case FindWindowHelper.FindResult.SELECTED: DataSelect(); break;
                // DataAdd always returns true here, so this path selects and then closes.
                case FindWindowHelper.FindResult.SHOW_ADDNEW: if (DataAdd() == true) { DataSelect(); }; Close(); break;
            }
        }

        /// <summary>
        /// 윈도우 Closing 이벤트핸들러
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The setup window is closed here along with this one.
            m_FindSetupWindow.Close();
            GMod.WindowClosingCommon(this, m_cfgForm);
            // The grid layout is saved on every close.
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 키보드 이벤트
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // Only a bare F5 triggers the query. F5 with a modifier passes through
                    // unhandled.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;

                case Key.Escape:
                    // Only a bare Escape closes the window.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 조회버튼 클릭
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet(false);
        }

        /// <summary>
        /// 선택버튼 클릭
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        /// <summary>
        /// 신규추가버튼 클릭
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }
        
        /// <summary>
        /// 수정버튼 클릭
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataEdit(dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// 닫기버튼 클릭
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 찾기 설정버튼 클릭
        /// </summary>
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(
                btnFindSetup, HorizontalAlignment.Center);
        }

        /// <summary>
        /// 행 더블클릭시 선택이벤트발생
        /// </summary>
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects. Other buttons are ignored.
            if (e.ChangedButton != MouseButton.Left)
                return;

            btnSelect.PerformClick();
        }

        /// <summary>
        /// 그리드 엔터키로 선택
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The key is marked handled first, so the grid does not apply its own Enter
                // behaviour as well as the selection.
                e.Handled = true;
                btnSelect.PerformClick();
            }
        }
        
        /// <summary>
        /// 찾기 텍스트박스 엔터키 눌림감지
        /// </summary>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box runs the query instead of selecting.
            if (e.Key == Key.Return)
            { btnQuery.PerformClick(); e.Handled = true; }
        }

        #endregion


        //--------------------------------------------------------------------------------------------------------------
        #region Sheet 관련 === Spread Related ===

        /// <summary>
        /// SELECT문 생성
        /// </summary>
        /// <returns>SELECT문 생성</returns>
        private string GetSqlSelect()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT a.*, c.name AS kind_name, b.name AS cate_name");
            sb.Append(" FROM accounts AS a");
            sb.Append(" INNER JOIN account_category b ON b.code = a.cate_code");
            // These are inner joins, so an account whose category or kind has no matching row is
            // never listed.
            sb.Append(" INNER JOIN code_dictionary AS c ON (b.kind_code = c.code AND c.cate_code = 18)");

            return sb.ToString();
        }

        /// <summary>
        /// 스프레드를 갱신처리
        /// </summary>
        /// <param name="_isFirstQuery">본화면오픈 후 처음 쿼리여부</param>
        private void RefreshSheet(bool _isFirstQuery = false)
        {
            string addQuery = string.Empty;
            // A null AccountKinds means the default kind filter is used.
            if (m_parms.AccountKinds != null)
            {
                // A single kind gives "= n". Several give a comma list, e.g. {1, 3} becomes " AND
                // b.kind_code IN (1,3)". The values are sbyte, so they format as plain numbers.
                if (m_parms.AccountKinds.Length == 1)
                    addQuery += string.Format(" AND b.kind_code = {0}", m_parms.AccountKinds[0]);
                else
                    addQuery += string.Format(" AND b.kind_code IN ({0})", string.Join<sbyte>(",", m_parms.AccountKinds));
            }
            else
            {
                // With no kind list from the caller, the query is limited to kind codes below 5.
                addQuery += " AND b.kind_code < 5"; // 기본값.
            }


            //숨김 포함
            if (m_parms.IsShowHiddenData == false)
                addQuery += " AND a.hidden = 0";

            // Every fragment in addQuery begins with " AND", so the fragments can be joined one
            // after another.
            m_helper.RefreshSheetCommon(GetSqlSelect(), addQuery, txtFind.Text, searchLimitBox, _isFirstQuery);
        }

        /// <summary>
        /// 데이터 선택 처리
        /// </summary>
        private bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }

        /// <summary>
        /// 신규 입력 처리
        /// </summary>
        /// <returns>신규입력성공여부</returns>
        private bool DataAdd()
        {
            return true;
        }

        /// <summary>
        /// 기존 데이터 수정 처리
        /// </summary>
        private bool DataEdit(int _rowHandle)
        {
            return true;
        }
        #endregion


        //--------------------------------------------------------------------------------------------------------------
        #region IFindWindow Member

        /// <summary>
        /// 찾은 결과줄을 가져옮. (단일 선택모드일 경우)
        /// </summary>
        /// <returns>찾은 결과줄</returns>
        public DataRow GetResultRow()
        {
            // This is used in single-select mode.
            return m_helper.GetResultRowCommon();
        }

        /// <summary>
        /// 찾은 결과리스트 전체를 가져옴.(복수 선택모드일 경우)
        /// </summary>
        /// <returns>찾은 결과테이블</returns>
        public DataTable GetResultTable()
        {
            // This is used in multi-select mode and returns the helper's table of selected rows.
            return m_helper.SelectedDataTable;
        }
        #endregion


        //--------------------------------------------------------------------------------------------------------------
        #region 파라미터 클래스 === Parameter Class ===

        /// <summary>
        /// 찾기창 호출시 사용되는 파라미터 클래스
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            /// <summary>
            /// 숨김여부 포함여부
            /// </summary>
            public bool IsShowHiddenData { get; set; }

            public sbyte[] AccountKinds { get; set; }

            /// <summary>
            /// 생성자 Constructor
            /// </summary>
            public Params(string _findText = "")
                : base (_findText)
            {
            }
        }
        #endregion
    }
}
