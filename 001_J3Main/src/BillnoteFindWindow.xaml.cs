/*
 * A bill note (어음) search window that gathers its parameters, form and grid configs, and a
 * find-setup dialog in the constructor, then hands them to a shared FindWindowHelper that runs
 * queries and selection. Window_Loaded runs the common login check, styles the grid and registers
 * the searchable code condition. Window_ContentRendered runs the first query, then acts on the
 * helper's FindResult by staying open, closing, selecting, or opening an add dialog. RefreshSheet
 * combines the fixed SELECT from GetSqlSelect with extra conditions built from Params and the
 * login office. Add and edit open BillnoteSaveWindow and, on a true dialog result, re-query only
 * the saved row.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using J3Main.Modules;
using MjWpfControls;
using J3Main.BaseClasses;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using MjLib;
using MjWpfForms;

namespace J3Main {
    /// <summary>
    /// 어음검색창.
    /// </summary>
    public partial class BillnoteFindWindow : Window, IFindWindow {

        #region private field

        /// <summary>
        /// Search options; never null after the constructor, because a missing or wrong-typed
        /// argument is replaced by default Params.
        /// </summary>
        private BillnoteFindWindow.Params m_parms;

        /// <summary>
        /// Shared engine for querying, row refresh and selection; created last in the constructor
        /// because it needs the grid, table object, find-setup window and form config.
        /// </summary>
        private FindWindowHelper m_helper;

        /// <summary> 조건설정창 </summary>
        private FindSetupWindow m_FindSetupWindow;

        /// <summary>
        /// Table access object over GVar.Db, handed to the helper rather than queried here.
        /// </summary>
        private BillnoteTable m_dbObject;

        /// <summary> 폼별 컨피그 매니저 </summary>
        private IConfigManager m_cfgForm;
        /// <summary> 그리드 컨피그 매니저 </summary>
        private IConfigManager m_cfgGrid;

        #endregion

        /// <summary>
        /// Any argument that is null or not a Params gives defaults: empty find text, both buy and
        /// sale, hidden rows excluded. Order matters: the form config must exist before the grid
        /// and find-setup configs, whose keys are built from its GetID(), and the helper comes last
        /// because it takes all of them.
        /// </summary>
        public BillnoteFindWindow(object _parms) {
            // "InitializeComponent" 호출은 디자인 관련 초기화가 끝납니다.
            InitializeComponent();

            // 파라미터 확인 및 생성
            if (_parms == null || (_parms is BillnoteFindWindow.Params) == false) {
                this.m_parms = new BillnoteFindWindow.Params();
            }
            else {
                this.m_parms = (BillnoteFindWindow.Params) _parms;
            }

            // 멤버변수 Init
            this.m_dbObject = new BillnoteTable ( GVar.Db );

            // ** config 관련 ***********************
            string programID = this.GetType().Name;
            this.m_cfgForm = GMod.GetUserConfig(programID, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig( this.m_cfgForm.GetID() );

            // ** 공용 컨트롤 ***********************
            this.m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));

            // ** Helper ***********************
            this.m_helper = new FindWindowHelper(this, dataGrid1, "어음", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");
        }

        /// <summary>
        /// If the common login and version check fails, the window closes and none of the setup
        /// below runs.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // 로그인 및 버전 체크
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false) {
                // 실패시 탈출
                this.Close();
                return;
            }
            
            // 기간 setup
            this.searchLimitBox.Setting(m_cfgForm);

            // 스프레드 셋업
            InitSpread();

            // 찾기셋업 설정
            // 자료중고유코드아
            m_FindSetupWindow.AddA("a.code", "어음번호", FindSetupWindow.OperatorType.STRING_EXACT, true);
            // Recent settings are loaded only after the "a.code" condition is registered; its "a"
            // alias matches billnote AS a in GetSqlSelect.
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this;

            // 넘어온 인자로 옵션값 설정
            this.txtFind.Text = m_parms.FindText;
        }

        /// <summary>
        /// Applies the stored grid config first, then formats the amount column with the decimal
        /// places from OptPriceDecNum.
        /// </summary>
        private void InitSpread()
        {
            // 컨피그에서 읽어온 설정을 적용한다
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this);

            // 수치형 숫자표시
            this.dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum);
        }

        /// <summary>
        /// 창이 열리고 실행이 완료될때 발생.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 조회실행
            this.RefreshSheet(true);

            // iswindow에 따라서 즉시 조회, 조회후 인서트/선택/조회후 선택
            FindWindowHelper.FindResult retval = m_helper.FormShownCommon(m_parms);
            // NONE and SHOW_DIALOG leave the window open for the user, CLOSE closes it, and
            // SELECTED runs DataSelect straight away after the first query.
            switch (retval)
            {
                case FindWindowHelper.FindResult.NONE:
                    break;
                case FindWindowHelper.FindResult.CLOSE:
                    this.Close();
                    break;
                case FindWindowHelper.FindResult.SELECTED:
                    this.DataSelect();
                    break;
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    // Adding requires INPUT authority on the bill note management screen; without
                    // it the window closes and nothing is added.
                    if (GVar.Auth.CheckAuth(typeof(BillnoteManageUC).Name, AuthorityType.INPUT, false, true, true) == false) {
                        this.Close();
                        return;
                    }

                    if (this.DataAdd())
                    {
                        this.DataSelect();
                    }

                    // The window closes whether or not the add succeeded; on success the new row
                    // was re-queried and selected first.
                    this.Close();
                    break;
                case FindWindowHelper.FindResult.SHOW_DIALOG:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 창이 닫힐때.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 창 닫기
            this.m_FindSetupWindow.Close();

            // 로그인시 처리
            GMod.WindowClosingCommon(this, m_cfgForm);

            // 그리드 레이아웃 저장
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 창대 키다운
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts go through PerformClick so the buttons' own click handlers run: F2 add, F3
            // edit, F5 query. Escape closes only when no modifier key is held, and other keys pass
            // through unhandled.
            switch ( e.Key ) {
                case Key.F2 :   // 글로벌키 : 입력
                    ControlsUtil.PerformClick(this.btnAdd);
                    e.Handled = true;
                    break;
                case Key.F3 :   // 수정
                    ControlsUtil.PerformClick(this.btnEdit);
                    e.Handled = true;
                    break;
                case Key.F5 :   // 조회
                    ControlsUtil.PerformClick(this.btnQuery);
                    e.Handled = true;
                    break;
                case Key.Escape :   // 닫기
                    if ( e.KeyboardDevice.Modifiers == ModifierKeys.None ) {
                        ControlsUtil.PerformClick(this.btnClose);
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

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.DataAdd();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Edits the focused row; if it has no key, DataEdit shows a message and opens no form.
            DataEdit(this.dataGrid1.View.FocusedRowHandle);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 찾기조건설정
        /// </summary>
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        private void cmbCustCateCode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A change that removes no previous item, such as a first selection from empty, does
            // not re-query; only a switch away from an earlier item does.
            if (e.RemovedItems.Count == 0) return;

            ControlsUtil.PerformClick(this.btnQuery);
        }

        /// <summary>
        /// 선택하기.
        /// </summary>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects; other buttons are ignored.
            if (e.ChangedButton != MouseButton.Left) return;
            ControlsUtil.PerformClick(this.btnSelect);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e) {
            if ( e.Key == Key.Return ) {
                e.Handled = true;   // 엔터 치니까 자꾸 행확장 해서 핸들 코드 추가함
                ControlsUtil.PerformClick(this.btnSelect);
            }
        }

        private void txtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Enter in the search box runs the query and is marked handled so it goes no further.
            if ( e.Key == Key.Return ) {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }

        #region sql 쿼리

        /// <summary>
        /// Returns only the SELECT and FROM/JOIN part with no WHERE, and the aliases a to i are
        /// reused by RefreshSheet and its ordering. The INNER JOINs drop any bill whose type, bank,
        /// customer, status, creator or updater has no matching row. The LEFT JOINs keep bills that
        /// have no endorsee (f) or no begin record (i).
        /// </summary>
        private string GetSqlSelect() {
            string cmd = " SELECT ";
            			cmd += " a.code, a.ocode, a.billpart, ";
            			cmd += " a.billtype, b.name AS billtype_name, ";
            			cmd += " a.bankcode, c.bankalias AS bankname,";
            			cmd += " a.amount, a.publisher, a.issuedate, a.expiredate, ";
            			cmd += " a.backsign, a.ccode, ";
            cmd += " d.comp_name AS deal_name,";
            			cmd += " a.dealdate, a.hidden, a.remarks, ";
            			cmd += " a.billstat, e.name AS billstat_name, ";
            			cmd += " a.ccode2, f.comp_name AS back_name, ";
            			cmd += " a.outdate, a.outamount, a.outbigo, ";
            			cmd += " a.data_created, ";
            			cmd += " a.data_creator, g.name AS data_creator_name, ";
            			cmd += " a.data_updated, ";
            			cmd += " a.data_updater, h.name AS data_updater_name,";
            // A bill with no billnote_begin row has NULL i.code, which the inner IIF turns into
            // '', so the outer IIF labels it 일반어음; a matching row with a non-empty code gives
            // 기초어음.
            cmd += " IIF(IIF(ISNULL(i.code), '', i.code) = '', '일반어음', '기초어음') as billmode ";
            cmd += " FROM billnote AS a";
            cmd += " INNER JOIN code_dictionary AS b ON (a.billtype = b.code AND b.cate_code = 13)";			// 어음종류
            cmd += " INNER JOIN bank AS c ON a.bankcode = c.code";
            cmd += " INNER JOIN customers AS d ON a.ccode = d.code";
            cmd += " INNER JOIN code_dictionary AS e ON (a.billstat = e.code AND e.cate_code = 14)";			// 어음상태
            cmd += " LEFT JOIN customers AS f ON a.ccode2 = f.code";											// 배서처
            cmd += " INNER JOIN employees AS g ON a.data_creator=g.code";
            cmd += " INNER JOIN employees AS h ON a.data_updater=h.code";
            cmd += " LEFT JOIN billnote_begin AS i ON a.code=i.code";
            return cmd;
        }

        #endregion
        #region 자료 조회

        /// <summary>
        /// Every fragment starts with " AND " and whereCmd never contains WHERE, so it is a run of
        /// extra conditions. Example: hidden off, BizMode SALE, Ocode 0 gives " AND a.hidden = 0
        /// AND a.billpart = 1 AND a.ocode = " plus the login user's office code.
        /// </summary>
        private void RefreshSheet(bool _isFirstQuery = false) {
            string whereCmd = string.Empty;

            // 숨김자료 표시
            if (m_parms.IsShowHiddenData == false) {
                whereCmd += " AND a.hidden = 0";
            }

            // 어음구분
            if (this.m_parms.BizMode == BizMode.BUY) {
                // BUY maps to billpart 0 and SALE to 1; BOTH adds no billpart filter.
                whereCmd += " AND a.billpart = 0";
            } else if (m_parms.BizMode == BizMode.SALE) {
                whereCmd += " AND a.billpart = 1";
            }

            // An Ocode of zero or less falls back to the login office, so every query is limited
            // to a single office. The ordering argument passed below sorts by the same bill-mode
            // expression, then by a.code.
            if (m_parms.Ocode > 0)
            {
                whereCmd += " AND a.ocode = " + m_parms.Ocode;
            }
            else
            {
                whereCmd += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            }

            // 해당 조건으로 원 sql만들고, 조회 실행
            m_helper.RefreshSheetCommon(this.GetSqlSelect(), whereCmd, this.txtFind.Text, this.searchLimitBox, _isFirstQuery, " IIF(IIF(ISNULL(i.code), '', i.code) = '', '일반어음', '기초어음') , a.code");
        }

        /// <summary>
        /// 시트 특정행 조회
        /// </summary>
        private void RefreshSheetRow(string _code, SaveMode _savemode) {
            // Wraps the code as an SQL string literal and doubles any quote inside it. Null
            // becomes '', and AB'1 becomes 'AB''1'.
            _code = "'" + (_code ?? string.Empty).Replace("'", "''") + "'";

            // 해당 조건으로 원 sql만들고, 조회 실행
            m_helper.RefreshSheetRowCommon(this.GetSqlSelect(), _code, _savemode);
        }

        #endregion  // 자료 조회

        // 선택
        private bool DataSelect() {
            return this.m_helper.DataSelectCommon();
        }

        /// <summary>
        /// 자료 추가
        /// </summary>
        private bool DataAdd() {
            // The new-bill form is prefilled from Params: the find text as the code, the amount,
            // and the customer code and name.
            BillnoteSaveWindow form = new BillnoteSaveWindow(SaveMode.ADDNEW);
            form.Owner = this;
            form.txtCode.Text = this.m_parms.FindText;
            // BOTH is mapped to BUY because the save form takes a single side.
            if ( this.m_parms.BizMode == BizMode.BOTH ) {
                form.m_BizMode = BizMode.BUY;
            } else {
                form.m_BizMode = this.m_parms.BizMode;
            }
            form.txtAmount.Text = m_parms.M_Amount;
            form.m_InputMode = BillMode.GeneralBill;
            form.m_ccode  = this.m_parms.M_Ccode;
            form.m_ccode_name = this.m_parms.M_Ccode_name;
            if ( form.ShowDialog() != true ) return false;

            // 자료 다시조회
            string code = form.Code;
            // Only the saved row is re-queried, by the code the form reports back.
            this.RefreshSheetRow(code, SaveMode.ADDNEW);
            return true;
        }

        /// <summary>
        /// 자료 수정
        /// </summary>
        private bool DataEdit(int _rowHandle) {
            // 선택된 행에서 코드를 따온다
            string code = this.m_helper.GetRowKey(_rowHandle);
            // A null key means no usable row is focused, so the user gets the select-to-edit
            // message instead of a form.
            if (code == null) {
                MessageBox.Show ( Properties.Resources.MSG_EDIT_SELECT );
                return false;
            }

            // 수정화면 연다
            BillnoteSaveWindow form = new BillnoteSaveWindow(SaveMode.EDIT);
            form.Owner = this;
            form.Code = code;
            // BizMode is passed unchanged here, even BOTH, unlike DataAdd, which maps BOTH to BUY.
            form.m_BizMode = this.m_parms.BizMode;
            form.m_InputMode = BillMode.GeneralBill;
            if ( form.ShowDialog() != true ) return false;

            // 자료 다시조회
            this.RefreshSheetRow(code, SaveMode.EDIT);
            return true;
        }

        /// <summary>
        /// 선택된 행의 정보를 DataRow로 리턴한다
        /// </summary>
        /// <returns>DataRow</returns>
        public DataRow GetResultRow() {
            // Reads back the row the helper holds after a selection.
            return m_helper.GetResultRowCommon();
        }

        /// <summary>
        /// 선택된 테이블을 리턴해준다
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable GetResultTable() {
            return m_helper.SelectedDataTable;
        }


        #region 파라미터 클래스

        /// <summary>
        /// Carries the caller's search options and add-form prefill values; M_Nidx is set only to
        /// its default in the code shown.
        /// </summary>
        public class Params : FindWindowParamsBase {
            /// <summary>
            /// 숨김자료 표시 여부
            /// </summary>
            public bool IsShowHiddenData { get; set; }
            public BizMode BizMode { get; set; }
            public int  Ocode { get; set; }
            public string M_Amount { get; set; }
            public int M_Ccode { get; set; }
            public string M_Ccode_name { get; set; }
            public string M_Nidx { get; set; }
            /// <summary>
            /// Defaults allow adding, hide hidden rows, cover both buy and sale, use office 0 (the
            /// login office), and prefill an amount of "0" and customer 0.
            /// </summary>
            public Params (string _findText = "") : base (_findText) {
                this.IsAllowAddNew = true;
                IsShowHiddenData = false;
                BizMode = J3Main.BizMode.BOTH;
                this.Ocode = 0;
                this.M_Amount = "0";
                this.M_Ccode = 0;
                this.M_Ccode_name = "";
                this.M_Nidx = "";
             }
        }

        #endregion

    }
}
