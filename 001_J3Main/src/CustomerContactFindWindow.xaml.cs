using System;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;

using J3Main.Modules;
using MjWpfForms;
using MjWpfControls;
using J3Main.DbObject;
using J3Main.UserControls;
using J3Main.BaseClasses;
using J3Main.Properties;

namespace J3Main
{
    /// <summary>
    /// CustomerContactFindWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomerContactFindWindow : Window, IFindWindow
    {

        #region 키값 확인 클래스
        /// <summary>
        /// 키값 확인 클래스
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            /// <summary>
            /// -1 means no customer was given; RefreshSheet then filters on ccode = -1.
            /// </summary>
            public int  Ccode { get; set; } // 거래처 코드

            public Params(string _findText = "")
                : base(_findText)
            {
                IsAllowAddNew = true;
                Ccode = -1;
            }
        }
        #endregion 키값 확인 클래스
        

        #region 멤버 변수 선언
        private Params            m_parms;
        private FindWindowHelper  m_helper;   
        private FindSetupWindow   m_FindSetupWindow; // 찾기설정

        private CustomerContactTable m_dbObject;
        private IConfigManager    m_cfgForm;  // 윈도우와 구성정보를 위한 전역 레지스트리 변수 - 폼
        private IConfigManager    m_cfgGrid; // 윈도우와 구성정보를 위한 전역 레지스트리 변수 - 그리드
        #endregion
        
        
        #region 화면초기화

       /// <summary>
       /// Window 초기화
       /// </summary>
        public CustomerContactFindWindow(object _parms)
        {
            InitializeComponent();

            // Anything other than a Params, including null, falls back to the defaults: Ccode -1
            // and adding allowed.
            if (_parms == null || !(_parms is Params))
            {
                m_parms = new Params();
            }
            else
            {
                m_parms = (Params)_parms;
            }
            
            // <<-- 저장영역 초기화 -->>
            string formId = this.GetType().Name;

            m_dbObject = new CustomerContactTable(GVar.Db);
            
            m_cfgForm = GMod.GetUserConfig(formId, BizConfigLocation.UserConfig);
            // The grid configuration is keyed by the form configuration's ID, so m_cfgForm has to
            // exist first. The find setup uses the same ID plus "_FindSetup".
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID()); // 그리드 레이아웃 셋팅

            // 찾기설정폼 초기화
            m_FindSetupWindow = new MjWpfForms.FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
           // 초기값 설정
            m_helper = new FindWindowHelper(
                           this                // IFindWindow
                         , dataGrid1           // 그리드
                         , "거래처별 직원"      // 거래처별 직원
                         , m_dbObject          // 테이블 접근 객체
                         , m_FindSetupWindow   // 찾기 설정창
                         , m_cfgForm           // 폼 구성 정보
                         , "a"                 // SQL 테이블 약어
                         , null
                         );

        }

        
        /// <summary>
        /// 화면 초기화
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 공통 초기화 구문
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                // If the common load fails, the window closes before the grid or the find fields
                // are set up.
                Close();  // 강제 종료해 버린다.
                return;
            }
            
            // 공통 검색제한 설정값을 불러온다.
            searchLimitBox.Setting(m_cfgForm);

            InitSpread();

            // 찾기 설정창 항목 초기화
            m_FindSetupWindow.AddA(@"a.dept_nm", @"부서명", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.name", @"성명", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.title", @"직함", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.duty", @"담당업무", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.telno", @"Tel", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.hpno", @"Hp", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.faxno", @"팩스번호", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.email", @"이메일", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.tax_hpno", @"계산서Hp", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);
            m_FindSetupWindow.AddA(@"a.tax_email", @"계산서이메일", MjWpfForms.FindSetupWindow.OperatorType.Contain, true);

            // Recent settings are loaded only after every field has been added with AddA.
            m_FindSetupWindow.LoadRecentSetting();
            // The setup window is created once in the constructor and reused by every 찾기설정 click.
            // Window_Closing closes it explicitly.
            m_FindSetupWindow.Owner = this;

            // 초기 검색값을 설정한다.
            txtFind.Text = m_parms.FindText;
        }


        /// <summary>
        /// 출력그리드 초기화
        /// </summary>
        private void InitSpread()
        {
            // The grid allows a single selection and shows row numbers. Its layout comes from
            // m_cfgGrid, and Window_Closing saves it again.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SingleSelectWithNumber);
        }

        /// <summary>
        /// 초기표시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // The first query runs before FormShownCommon, so the grid already holds rows when a
            // SELECTED result calls DataSelect.
            RefreshSheet(true);


            // 초기화
            // 서식 지정 후 처리할 부분을 호출한다.
            FindWindowHelper.FindResult r = m_helper.FormShownCommon(m_parms, string.Empty);

            switch (r)
            {
                case FindWindowHelper.FindResult.CLOSE:   // 창 닫기
                    Close();   // 강제 종료해 버린다.
                    break;
                case FindWindowHelper.FindResult.SELECTED: // 단일 항목 강제 선택
                    DataSelect();
                    break;
                case FindWindowHelper.FindResult.SHOW_ADDNEW: // 신규추가창을 강제 호출
                    // Adding needs input rights on CustomersManageUC. Without them the window
                    // closes and the entry form never opens.
                    if (!GVar.Auth.CheckAuth("CustomersManageUC", AuthorityType.INPUT, false, true, true))
                    {
                        Close();  // 강제 종료해 버린다.
                        return;
                    }

                    // The window closes whether or not the new contact was saved. A saved contact
                    // is first put into the grid by DataAdd and then selected.
                    if(DataAdd())
                        DataSelect();                 // 신규추가창등에 선택출력창을 닫아버린다.

                    Close(); // 강제 종료해 버린다.
                    break;
            }
        }
        #endregion 화면초기화



        /// <summary>
        /// 윈도우가 닫히기 전 자료를 저장할 곳을 저장한다.
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 찾기설정창 강제 닫기
            m_FindSetupWindow.Close();
            // 공통 종료  -- 윈도우 설정값을 저장한다.
            GMod.WindowClosingCommon(this, m_cfgForm);
            // 출력창을 소멸시키기 전에 그리드 레이아웃 저장.
            dataGrid1.MjSaveLayout();
        }

      
        /// <summary>
        /// 단축키 기능을 정의한다. // 창 호출 온 리콜함수
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // F2, F3 and F5 act with any modifier held. Only Escape requires no modifier.
                case Key.F2:   // 신규추가키
                    ControlsUtil.PerformClick(btnAdd);
                    e.Handled = true;
                    break;
                case Key.F3:   // 편집키
                    ControlsUtil.PerformClick(btnEdit);
                    e.Handled = true;
                    break;
                case Key.F5:   // 조회 내용갱신
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.Escape:   // ESC키 눌르면 종료.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true; // 이벤트 종료해 버린다.
                    }
                    break;
                case Key.F4:   // 종료키
                    break;
            }
        }

        /// <summary>
        /// 조회버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// 선택버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        /// <summary>
        /// 신규버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }

        /// <summary>
        /// 편집버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataEdit(dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// 종료버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 찾기설정 버튼 클릭 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }

        /// <summary>
        /// 거래처분류코드에 따른 데이터 출력
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void cmbCustCateCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 초기화에서 발생하면 무시한다.
            if (e.RemovedItems.Count == 0)
                return;

            // 조회 버튼 클릭
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// ROWDOUBLECLICK 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // 왼쪽 더블클릭에만 반응하도록 조건을 걸어둔다.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // 혹시 몰라서 왼쪽이라는 조건을 검사해보는 것임.
            ControlsUtil.PerformClick(btnSelect);
        }

        /// <summary>
        /// dataGrid에 키다운 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handled is set before the click so the grid does not also process Enter.
                e.Handled = true;
                ControlsUtil.PerformClick(btnSelect);
            }
        }


        /// <summary>
        /// 조회텍스트박스에 키다운 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        #region 디비부분
        /// <summary>
        /// 쿼리문
        /// </summary>
        /// <returns></returns>
        private string GetSqlSelect()
        {
            string strSql = @" 
                        SELECT  
                              a.*
                            , g.name                 AS data_creator_name
                            , h.name                 AS data_updater_name
                           
                    FROM customer_contact   AS a
                        INNER JOIN employees  AS g ON a.data_creator=g.code
                        INNER JOIN employees  AS h ON a.data_updater=h.code ";

            return strSql;
        }

        /// <summary>
        /// 조회버튼을 눌렀을 경우
        /// </summary>
        private void RefreshSheet(bool _isFirstQuery = false)
        {
            string inWhere = string.Empty;

            // 거래처 코드로 조회 조건을 준다.
            if (m_parms.Ccode > -1)
                inWhere += " AND a.ccode = " + m_parms.Ccode;
            else
                inWhere += " AND a.ccode = " + -1;

            // Results are ordered by a.seq.
            m_helper.RefreshSheetCommon(GetSqlSelect(), inWhere, txtFind.Text, searchLimitBox, _isFirstQuery, "a.seq", false);
         }

        /// <summary>
        /// 편집 및 신규등록에서 처리하는 것에 맞춰서 쿼리를 다시 해서 그리드에 뿌려준다.
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_savemode"></param>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // _code holds a seq value. Appending the customer condition turns seq 3 with Ccode 15
            // into "3 and a.ccode = 15", which limits the reread to this customer's contact.
            _code = _code + " and a.ccode = " + m_parms.Ccode;
            // 포괄적인 SQL 을 대입한다.
            string strSql = GetSqlSelect();
            m_helper.RefreshSheetRowCommon(strSql, _code, _savemode, "a.seq", false);
        }
        #endregion 디비부분

        #region 보조코드, Control_Event 및 데이터 처리 부분


        #region 보조코드
        /// <summary>
        /// datagrid에서 더블클릭이나 버튼click에서 값을 선택해서 참조창으로 보낸다.
        /// </summary>
        /// <returns></returns>
        private bool DataSelect()
        {
            return m_helper.DataSelectCommon();
        }

        /// <summary>
        /// 거래처별 직원 설정 창 SHOW --> 데이터 입력창
        /// </summary>
        /// <returns></returns>
        private bool DataAdd()
        {
            CustomerContactSaveWindow winPop = new CustomerContactSaveWindow(SaveMode.ADDNEW);
            winPop.Owner = this;
            // The entry form gets the customer code as text. When no customer was given, this is
            // "-1".
            winPop.Ccode = m_parms.Ccode.ToString();
            
            // 데이터에 변경이 있으면 리스트 갱신, 그렇지 않으면 무시
            if (winPop.ShowDialog() != true)
                return false;

            // 신규 등록된 직원 순번
            string newID = winPop.Seq;
            // 저장 후 해당 신규추가된 그리드 다시 그려주기
            RefreshSheetRow(newID, SaveMode.ADDNEW);

            return true;
        }

        /// <summary>
        /// 거래처별 직원 설정 창 SHOW --> 데이터 수정창
        /// </summary>
        /// <param name="_rowHandle"></param>
        /// <returns></returns>
        private bool DataEdit(int _rowHandle)
        {
            string selID = m_helper.GetRowKey(_rowHandle);
            // A null key means no row could be identified. Editing stops with a message and no
            // form opens.
            if (selID == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return false;
            }

            CustomerContactSaveWindow winPop = new CustomerContactSaveWindow(SaveMode.EDIT);
            winPop.Owner = this;
            winPop.Ccode = m_parms.Ccode.ToString();
            winPop.Seq = selID;
            if (winPop.ShowDialog() != true)
                return false;

            // Only the edited row is queried again, under the same customer condition as the list.
            RefreshSheetRow(selID, SaveMode.EDIT);
            return true;            
        }

        /// <summary>
        /// 출력값 돌려 주기
        /// </summary>
        /// <returns></returns>
        public DataRow GetResultRow()
        {
            return m_helper.GetResultRowCommon();
        }

        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }
        #endregion 보조코드

        #endregion 보조코드, Control_Event 및 데이터 처리 부분


    }//end Wind
}//end NameSpace
