/*
 * Lets a user pick a record by name through a modal search dialog and shows its name and codes.
 * FindTypes selects an IFindBox finder, created once, that supplies the search parameters, the
 * dialog, name lookups and the mapping from a result row to code and name. DoFind, run by Enter or
 * the search button, goes through Finding and ShowFindWindow, writes the result, builds a code
 * list for several rows and raises AfterFind. Editing the name clears the code and raises
 * AfterFind with false; the last confirmed pair is kept for IsRequired to restore. Writers clear
 * txtCode before setting txtName, so the text-change handler leaves their result alone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using J3Main.DbObject;
using J3Main.BaseClasses;

namespace J3Main.UserControls
{
    /// <summary>
    /// FindBox.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DefaultEvent("AfterFind")]
    public partial class FindBox : UserControl
    {
        #region - 생성자

        public FindBox()
        {
            InitializeComponent();
            // Enter, Down and Up move focus by default. ResultMutiCode starts as an empty string,
            // the same value it is reset to after single-row searches.
            this.EnterMoveNextControl = true;
            this.ResultMutiCode = string.Empty;


        }
        #endregion

        #region 변수, 상수

        #region - 사용하는 테이블 열거형

        /// <summary>
        /// 사용하는 테이블 열거형
        /// </summary>
        /// <remarks>FindBoxFindType</remarks>
        public enum FindBoxFindType
        {
            /// <summary>
            /// None is the default value of FindTypes. With it, LoadInterfaceFindBox creates no
            /// finder, so Finding returns false and no dialog opens.
            /// </summary>
            None,
            Offices,                //1:사무소
            StoreHouses,            //2:창고
            Employees,              //3:사원
            Customers,              //4:거래처
            Product,                //5:상품
            CreditCard,             //6:신용카드
            Bankbook,               //7:계좌
            BillNote,               //8:계산서/어음
            Project,                //9:프로젝트
            CashBookAcnt,           //10:현금출납장 계정과목
            CustomerContact,        //11:거래처 영업사원
            Depart                  //12:부문
        }

        #endregion

        #region - 정의

        /// <summary>
        /// 사용할 해당 테이블 부모 인터페이스
        /// </summary>
        private IFindBox m_intfFindBox = null;
        /// <summary>
        /// Owner for the find dialog, taken from the hosting window at Loaded; it is null until
        /// then.
        /// </summary>
        private System.Windows.Window m_parentWindow = null;

        /// <summary>
        /// The last confirmed name and code pair. Successful finds, FindNameByCode and SetTextCode
        /// write it, empty input clears it, and UserControl_LostFocus uses it to restore a required
        /// field.
        /// </summary>
        private string m_lastFindName = string.Empty;
        private string m_lastFindCode = string.Empty;

        /// <summary>
        /// True only while Finding runs, which includes the whole time the modal dialog is open. It
        /// blocks a second search and keeps UserControl_LostFocus from restoring values while the
        /// dialog holds focus.
        /// </summary>
        private bool m_isFinding = false;

        #endregion

        #endregion

        #region - Property

        /// <summary>
        /// 검색을 진행중인지 여부
        /// </summary>
        [System.ComponentModel.Description("검색을 진행중인지 여부")]
        [System.ComponentModel.Category("Mj")]
        public bool IsFinding
        {
            get
            {
                return this.m_isFinding;
            }
        }

        /// <summary>
        /// 검색할 컨트롤 종류
        /// </summary>
        [System.ComponentModel.Category("Mj")]
        [System.ComponentModel.Description("검색할 자료 종류")]
        public FindBoxFindType FindTypes
        {
            get;
            set;
        }


        /// <summary>
        /// If still null at the first search, the parameters are taken from the finder and kept;
        /// FindText is overwritten on every search. Only a value set before Loaded decides which
        /// search button is shown.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public FindWindowParamsBase Parms
        {
            get;
            set;
        }

        /// <summary>
        /// 리턴되는 결과 행
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Data.DataRow ResultDataRow
        {
            get;
            private set;
        }

        /// <summary>
        /// 리턴되는 결과 테이블
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Data.DataTable ResultDataTable
        {
            get;
            private set;
        }

        /// <summary>
        /// 2014.02.04 중복검색
        /// 리턴되는 다중검색 결과 테이블
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Data.DataTable ResultDataTable_Real
        {
            // Full copy of the dialog's result rows, set to null at the start of every Finding
            // call; more than one row marks a multi-selection.
            get;
            private set;
        }

        /// <summary>
        /// 2014.02.04 다중검색중 코드값 리턴
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string ResultMutiCode
        {
            // Empty after single-row finds. After a multi-row find it holds a text such as " in
            // (5,8,9)", built by SetMutiCode.
            get;
            private set;
        }

        /// <summary>
        /// EnterKey와 상하방향키를 눌렀을때 Tab처리 여부
        /// </summary>
        [System.ComponentModel.Category("Mj")]
        [System.ComponentModel.Description("엔터키와 상하방향키를 눌렀을때 Tab처리 여부")]
        public bool EnterMoveNextControl
        {
            get;
            set;
        }

        /// <summary>
        /// 필수 입력인지 여부. 즉 필수일 경우 빈값을 허용안함. 이 값을 true로 설정 후 공란 입력시 이전값으로 되돌아 갑니다.
        /// </summary>
        [System.ComponentModel.Category("Mj")]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Description("필수 입력인지 여부. 즉 필수일 경우 빈값을 허용안함. 이 값을 true로 설정 후 공란 입력시 이전값으로 되돌아 갑니다.")]
        public bool IsRequired
        {
            get;
            set;
        }

        /// <summary>
        /// 텍스트값을 구하거나 설정합니다.
        /// </summary>
        [System.ComponentModel.Description("텍스트값을 구하거나 설정합니다.")]
        [System.ComponentModel.Category("Mj")]
        public string Text
        {
            get
            {
                return txtName.Text;
            }
            set
            {
                // The code is cleared before the name changes, so txtName_TextChanged sees an
                // empty code and returns at once instead of raising AfterFind(false). Only an
                // empty value forgets the remembered pair.
                this.txtCode.Text = string.Empty;
                this.txtCode1.Text = string.Empty;
                this.txtName.Text = value;
                if (value == string.Empty)
                {
                    this.m_lastFindName = string.Empty;
                    this.m_lastFindCode = string.Empty;
                }
            }
        }

        /// <summary>
        /// 코드값을 반환합니다. 읽기전용
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string Code
        {
            get
            {
                return this.txtCode.Text;
            }
        }

        #endregion

        #region - LoadInterfaceFindBox : m_intfFindBox 초기화 함수

        /// <summary>
        /// m_intfFindBox 초기화
        /// </summary>
        private void LoadInterfaceFindBox()
        {
            // The finder is created once, so changing FindTypes after the first call has no
            // effect. None leaves it null.
            if (m_intfFindBox != null) return;

            switch (this.FindTypes)
            {
                case FindBoxFindType.Offices: m_intfFindBox = new OfficesTable.DataFind(); break;
                case FindBoxFindType.StoreHouses: m_intfFindBox = new StoreHousesTable.DataFind(); break;
                case FindBoxFindType.Employees: m_intfFindBox = new EmployeesTable.DataFind(); break;
                case FindBoxFindType.Customers: m_intfFindBox = new CustomersTable.DataFind(); break;
                case FindBoxFindType.Product: m_intfFindBox = new ProductTable.DataFind(); break;
                case FindBoxFindType.CreditCard: m_intfFindBox = new CreditCardTable.DataFind(); break;
                case FindBoxFindType.Bankbook: m_intfFindBox = new BankbookTable.DataFind(); break;
                case FindBoxFindType.BillNote: m_intfFindBox = new BillnoteTable.DataFind(); break;
                case FindBoxFindType.Project: m_intfFindBox = new ProjectTable.DataFind(); break;
                case FindBoxFindType.CashBookAcnt: m_intfFindBox = new CashBookAccountsTable.DataFind(); break;
                case FindBoxFindType.CustomerContact: m_intfFindBox = new CustomerContactTable.DataFind(); break;
                case FindBoxFindType.Depart: m_intfFindBox = new DepartTable.DataFind(); break;
            }
        }

        #endregion

        #region - FindNameByCode : 코드값으로 대응하는 이름을 검색 표시
        
        /// <summary>
        /// 코드값으로 대응하는 이름을 검색
        /// </summary>
        /// <param name="_code">코드</param>
        /// <param name="_db">DB</param>
        public void FindNameByCode(string _code, MjLib.DB.Database _db)
        {
            // A null or empty code clears all three boxes, the results and the remembered pair.
            if (string.IsNullOrEmpty(_code))
            {
                this.txtCode.Text = string.Empty;
                this.txtName.Text = string.Empty;
                this.txtCode1.Text = string.Empty;

                this.ResultDataRow = null;
                this.ResultDataTable = null;
                m_lastFindName = string.Empty;
                m_lastFindCode = string.Empty;

                return;
            }

            if (this.m_intfFindBox == null)
            {
                this.LoadInterfaceFindBox();
            }

            // The name comes from the finder using the caller's database. txtCode is emptied
            // before the name is written, for the same reason as in the Text setter; then the code
            // and the txtCode1 display value are filled.
            string name = m_intfFindBox.GetNameByCode(_code, _db);

            this.txtCode.Text = string.Empty;
            this.txtName.Text = name;
            this.txtCode.Text = _code;
            this.txtCode1.Text = FindCode1_Main(_code);

            // The shown code was not chosen in the dialog, so rows from an earlier search are
            // dropped.
            this.ResultDataRow = null;
            this.ResultDataTable = null;

            m_lastFindName = name;
            m_lastFindCode = _code;
        }

        #endregion

        #region - DoFind : 찾기 대화상자 표시

        /// <summary>
        /// 찾기 대화상자 표시
        /// </summary>
        public bool DoFind(bool bSeachBtn = false)
        {
            string strFindedName = string.Empty;
            string code;
            string _findText = string.Empty;

            // 2014.02.05 코드에 값이 있으면서 찾기 버튼으로 검색하는 것이 아니면 코드값을 유지하고 리턴
            if (txtCode.Text != string.Empty)
            {
                if (!bSeachBtn)
                {
                    if (Keyboard.IsKeyDown(Key.Return))  // 2014.11.28 엔터키를 눌렀을때만 ReTryEnterKeyDown
                    {
                        if (this.ReTryEnterKeyDown != null)
                        {
                            this.ReTryEnterKeyDown(this, 0);
                        }
                    }
                    // Returning true lets txtName_PreviewKeyDown go on to move focus, so Enter on
                    // a box that already has a code simply advances.
                    return true;
                }
            }
            else
            {
                // Only an empty code box uses the typed name as search text. When the search
                // button reopens a filled box, the dialog starts with an empty FindText.
                _findText = txtName.Text;
            }

            // Returns false without a dialog while another search runs or when no finder exists;
            // it also returns false when the dialog is cancelled or yields no rows.
            if (Finding(_findText, out code, out strFindedName))
            {
                ResultMutiCode = "";

                // 2014.02.05 2건 이상 검색된 경우를 다중검색이라 말함 (ResultDataTable(1건)이 아니라 ResultDataTable_Real(다중검색 전체)사용) '외'문자 추가
                if (ResultDataTable_Real.Rows.Count > 1)
                {
                    // Example: three rows whose first name is "A" give "A 외 2건", the first row's
                    // name followed by the count of the other rows.
                    int val = 0;
                    val = ResultDataTable_Real.Rows.Count;
                    val--;
                    strFindedName = strFindedName + " 외 " + val.ToString() + "건";
                }

                // Clearing the code first keeps txtName_TextChanged from wiping the results just
                // produced; the code is written only after the name.
                this.txtCode.Text = string.Empty;
                this.txtName.Text = strFindedName;

                //  다중검색 체크
                if (ResultDataTable_Real.Rows.Count > 1)
                {
                    SetMutiCode();      // 다중검색일 경우 코드값 ResultMutiCode에 in (코드1, 코드2, 코드3)로 저장
                }
                                
                // For a multi-selection this is still the first row's code; the full list is in
                // ResultMutiCode.
                this.txtCode.Text = code;
                this.txtCode1.Text = FindCode1_Main(code);          // 2014.02.04 코드1값이 있다면 표시

                this.m_lastFindName = strFindedName;
                this.m_lastFindCode = code;

                //[완료] 이벤트 : AfterFind 처리
                if (this.AfterFind != null)
                {
                    // Handlers run before SetMutiTextBox below, so the name box colors still
                    // reflect the previous state while they execute.
                    this.AfterFind(this, true);
                }
            }
            else
            {
                // On failure, the boxes and the remembered pair are left unchanged.
                txtName.Focus();    // 찾기 실패시 이름 텍스트박스로 포커스 이동
                return false;                
            }

            // While ResultDataTable holds the dialog's rows, more than one row turns the name box
            // green and hides txtCode1; a single row gives the normal look.
            SetMutiTextBox();       // 2014.02.05 중복검색 텍스트 박스


            return true;
        }

        #endregion

        #region - Finding : 찾기 대화상자를 사용해서 Code와 Name을 찾아 리턴
        
        /// <summary>
        /// 찾기 대화상자를 사용해서 Code와 Name을 찾아 리턴
        /// </summary>
        /// <param name="_findText">찾을 텍스트</param>
        /// <param name="_code">찾은 코드</param>
        /// <param name="_name">찾은 이름</param>
        /// <returns>찾기 성공 여부</returns>
        private bool Finding(string _findText, out string _code, out string _name)
        {
            //2014.02.04 중복검색 결과 테이블
            ResultDataTable_Real = null;

            _code = string.Empty;
            _name = string.Empty;

            // This check sits outside the try, so a rejected nested call does not reset the flag
            // of the search already running.
            if (this.m_isFinding) return false;

            try
            {
                m_isFinding = true;

                // A return inside the try still passes through finally, so the flag is cleared on
                // this path too.
                if (this.m_intfFindBox == null) return false;

                if (Parms == null)
                {
                    Parms = m_intfFindBox.GetFindParams();
                }

                Parms.FindText = _findText;
                //여러개가 결과값으로 나오면 마지막에 선택한 열에 대한 테이블만 리턴
                ResultDataTable = ShowFindWindow(Parms);

                if (ResultDataTable == null || ResultDataTable.Rows.Count == 0)
                {
                    this.ResultDataRow = null;
                    return false;
                }
                
                // The copy keeps every row, whereas ResultDataRow below describes only the first
                // row.
                ResultDataTable_Real = ResultDataTable.Copy();          // 2014.02.04 다중검색시 ResultDataTable에서 무조건 첫행을 리턴하기 때문에 저장해둠

                // The first row feeds SetFindedData, which fills the out code and name that DoFind
                // shows in the boxes.
                this.ResultDataRow = ResultDataTable.Rows[0];

                //여기서 가져온 코드값과 이름값이 FindBox의 코드 텍스트박스와 이름 텍스트박스에 표기됨

                m_intfFindBox.SetFindedData(out _code, out _name, this.ResultDataRow);

                return true;
            }
            finally
            {
                m_isFinding = false;
            }
        }
        #endregion

        #region - ShowFindWindow : 찾기 대화상자를 표시하고 결과 테이블을 리턴

        /// <summary>
        /// 찾기 대화상자를 표시하고 결과 테이블을 리턴
        /// </summary>
        /// <param name="_parms">찾기 파라미터</param>
        /// <returns>결과 테이블. 취소시 null</returns>
        private System.Data.DataTable ShowFindWindow(FindWindowParamsBase _parms)
        {
            System.Windows.Window findWindow = m_intfFindBox.GetFindWindow(_parms);
            // Owner ties the dialog to the hosting window; before Loaded it is null.
            findWindow.Owner = m_parentWindow;

            IFindWindow intfFindWindow = findWindow as IFindWindow;

            // A window that does not implement IFindWindow is never shown. The message is
            // displayed, and the null result makes Finding report no result.
            if (intfFindWindow == null)
            {
                System.Windows.MessageBox.Show("IFindWindow형식의 윈도우가 아닙니다.");
                return null;
            }

            // ShowDialog blocks until the dialog closes. A false or null result, from cancel or
            // close, returns null.
            bool? dialogResult = findWindow.ShowDialog();

            if (dialogResult != true)
            {
                return null;
            }

            return intfFindWindow.GetResultTable();
        }
        #endregion

        #region - txtName_TextChanged : 이벤트 핸들러
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignored before Loaded, which covers assignments made during setup, and in the
            // designer.
            if (!this.IsLoaded || System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            // Acts only on the first edit after a code was set. It drops code, code1 and results,
            // so later keystrokes return here early.
            if (this.txtCode.Text == string.Empty) return;
            this.txtCode.Text = string.Empty;
            this.txtCode1.Text = string.Empty;

            // Clearing results before SetMutiTextBox matters: with ResultDataTable null and
            // txtCode empty, it empties ResultMutiCode and restores the white look even after a
            // multi-row find.
            this.ResultDataRow = null;
            this.ResultDataTable = null;

            // 2014.02.05 중복검색 텍스트 박스  '외' 문자열 삭제
            SetMutiTextBox();

            if (this.AfterFind != null)
            {
                this.AfterFind(this, false);   // 코드가 지워졌으므로 찾기 실패 상태로 이벤트 호출
            }
        }
        #endregion

        #region - txtName_PreviewKeyDown : 이벤트 핸들러
        private void txtName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int val = 0;

            if (e.Key == Key.Return)
            {
                // Enter is always consumed here. If DoFind fails, focus stays in the name box for
                // another try; on success the code goes on to the focus move.
                e.Handled = true;

                if (!this.DoFind())
                {
                    return;
                }
            }

            //Tab처리
            if (this.EnterMoveNextControl)
            {
                // Without EnterMoveNextControl, val stays 0: Enter still searches but focus does
                // not move, and Up and Down reach the text box.
                switch (e.Key)
                {
                    case Key.Return:
                    case Key.Down:
                        val = 1;
                        break;
                    case Key.Up:
                        val = -1;
                        break;
                }
            }

            if (val != 0)
            {
                e.Handled = true;

                if (val == 1)
                {
                    this.txtName.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    this.txtName.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
        }
        #endregion

        #region - txtName_GotKeyboardFocus : 이벤트 핸들러
        private void txtName_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.txtName.SelectAll();
        }
        #endregion

        #region - Event 처리부

        #region - delegate 정의 : 완료 이벤트
        /// <summary>
        /// 완료 이벤트
        /// </summary>
        /// <param name="sender">이벤트 발생 소스</param>
        /// <param name="succ">찾기 성공 여부</param>
        public delegate void AfterFindEventHandler(object sender, bool succ);
        #endregion

        #region - delegate 정의 : Enter 버튼 처리전 이벤트
        /// <summary>
        /// Enter 버튼 처리전 이벤트 - 찾기가 되지 않으면 커서 유지상태로 다시 수정할 수 있게 반환해주는 용도
        /// </summary>
        /// <param name="sender">이벤트 발생 소스</param>
        /// <param name="extra1">추가 값</param>
        public delegate void ReTryEnterKeyDownEventHandler(object sender, int extra1);
        #endregion

        #region - AfterFind 이벤트 선언 (사용예시 mjFindBox1.AfterFind += new FindBox.AfterFindEventHandler(Find_AfterFind);)
        /// <summary>
        /// AfterFind 이벤트
        /// </summary>
        public event AfterFindEventHandler AfterFind;
        #endregion

        #region - ReTryEnterKeyDown 이벤트 선언 (사용예시 mjFindBox1.ReTryEnterKeyDown += new FindBox.ReTryEnterKeyDownEventHandler(Find_ReTryEnterKeyDown);)
        /// <summary>
        /// ReTryEnterKeyDown 이벤트
        /// </summary>
        public event ReTryEnterKeyDownEventHandler ReTryEnterKeyDown;
        #endregion

        #endregion

        #region - UserControl_LostFocus : 이벤트 핸들러
        /// <summary>
        /// 포커스를 잃었을 때 필수 입력이면서 코드가 없으면 이전값으로 되돌림
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus is routed, so it reaches this control when an inner element loses focus.
            // While the modal find dialog is open, the restore is skipped.
            if (m_isFinding)
            {
                return;
            }

            // A required box left without a code returns to the last confirmed pair through
            // SetTextCode. With no earlier pair, it stays as typed.
            if (this.txtCode.Text == string.Empty && IsRequired == true)
            {
                if (this.m_lastFindCode != string.Empty)
                {
                    this.SetTextCode(this.m_lastFindCode, this.m_lastFindName);
                }
            }
        }

        #endregion

        #region - btnSearch_Click : 이벤트 핸들러
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Passing true opens the dialog even when a code is already shown.
            this.DoFind(true);
        }
        #endregion

        #region - SetTextCode : txtCode,txtName외부변경
        
        /// <summary>
        /// 외부에서의 이벤트(코드와 이름값을 텍스트박스에 전달)
        /// </summary>
        /// <param name="_code">코드</param>
        /// <param name="_name">이름</param>
        public void SetTextCode(string _code, string _name)
        {
            // Same order as the Text setter: the code is emptied first, so the name change does
            // not trigger txtName_TextChanged's clearing.
            this.txtCode.Text = string.Empty;
            this.txtName.Text = _name;
            this.txtCode.Text = _code;
            this.txtCode1.Text = FindCode1_Main(_code);          // 2014.02.04 코드1값이 있다면 표시

            // Results are dropped because this pair did not come from a dialog; it becomes the
            // pair UserControl_LostFocus restores.
            this.ResultDataRow = null;
            this.ResultDataTable = null;

            this.m_lastFindName = _name;
            this.m_lastFindCode = _code;
        }

        /// <summary>
        /// 외부에서의 이벤트(코드와 이름값을 텍스트박스에 전달)
        /// </summary>
        /// <param name="_code">코드</param>
        /// <param name="_name">이름</param>
        public void SetTextCode(object _code, object _name)
        {
            // Each argument goes through ToString, so DBNull.Value gives an empty string and a
            // null argument throws NullReferenceException.
            SetTextCode(_code.ToString(), _name.ToString());
        }

        #endregion

        #region - GetCodeToInt : 코드값 구하기

        /// <summary>
        /// 코드값 구하기
        /// </summary>
        /// <param name="_defaultValue">코드값이 없을경우 디폴트</param>
        /// <returns>코드</returns>
        public int GetCodeToInt(int _defaultValue = 0)
        {
            // Example: "00123" gives 123. A non-numeric code throws FormatException, and one
            // outside the int range throws OverflowException.
            if (this.txtCode.Text == string.Empty) return _defaultValue;
            return int.Parse(this.txtCode.Text);
        }
        #endregion

        #region - Focus : 해당컨트롤의 첫번째 자식컨트롤에 포커스를 줌
        /// <summary>
        /// 해당컨트롤의 첫번째 자식컨트롤에 포커스를 줌
        /// </summary>
        /// <returns>성공여부</returns>
        public new bool Focus()
        {
            // Declared with new, not override, so a call through a UIElement reference runs the
            // base Focus on the control itself instead.
            return this.txtName.Focus();
        }
        #endregion

        #region - ClearTextAndCode : 텍스트,코드 초기화

        /// <summary>
        /// 텍스트박스의 코드와 이름을 초기화합니다.
        /// </summary>
        public void ClearTextAndCode()
        {
            // Returns early in the designer or when both boxes are already empty, leaving the
            // remembered pair and results as they are.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) ||
                this.txtCode.Text == string.Empty && this.txtName.Text == string.Empty) return;

            this.txtCode.Text = string.Empty;
            this.txtCode1.Text = string.Empty;

            this.txtName.Text = string.Empty;

            m_lastFindName = string.Empty;
            m_lastFindCode = string.Empty;

            this.ResultDataRow = null;
            this.ResultDataTable = null;

        }
        #endregion

        #region - SetMutiTextBox : 중복검색창 텍스트박스 처리

        /// <summary>
        /// 2014.02.04 중복검색 텍스트 박스
        /// </summary>
        private void SetMutiTextBox()
        {
            // Multi-row dialog results, or a multi-row copy with a code still set, give the green
            // name box with txtCode1 hidden. Everything else shows txtCode1 on white, and
            // ResultMutiCode is cleared when a multi-row copy remains but the code is gone.
            if (ResultDataTable == null || ResultDataTable.Rows.Count == 1)//    null or 1행  
            {
                if (ResultDataTable_Real == null || ResultDataTable_Real.Rows.Count == 1)
                {
                    // null or 1행 
                    txtCode1.Visibility = System.Windows.Visibility.Visible;
                    this.txtName.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    // 공란    
                    if (txtCode.Text == "")
                    {
                        ResultMutiCode = "";
                        txtCode1.Visibility = System.Windows.Visibility.Visible;
                        this.txtName.Background = new SolidColorBrush(Colors.White);
                    }
                    else
                    {// 값     
                        txtCode1.Visibility = System.Windows.Visibility.Hidden;
                        this.txtName.Background = new SolidColorBrush(Colors.LawnGreen);
                    }
                }
            }
            else // 다중검색 키보드에서도 남몰래 변경될경우 대비 Hidden
            {
                txtCode1.Visibility = System.Windows.Visibility.Hidden;
                this.txtName.Background = new SolidColorBrush(Colors.LawnGreen);
            }
        }

        /// <summary>
        /// 2014.02.04 중복 다중검색 in 코드 호출식 및 변수 저장
        /// </summary>
        private void SetMutiCode()
        {
            string tmpCode = string.Empty;

            // i holds the row count and coMax the index; every code but the last gets a trailing
            // comma. For example, codes 5, 8 and 9 give "5,8,9" and then " in (5,8,9)". Each row
            // needs a "code" column, or the indexer throws ArgumentException.
            for (int i = ResultDataTable_Real.Rows.Count, coMax = 0; coMax < i; coMax++)
            {
                if (coMax == (i - 1))
                {
                    tmpCode += string.Format("{0}", ResultDataTable_Real.Rows[coMax]["code"].ToString());
                }
                else
                {
                    tmpCode += string.Format("{0},", ResultDataTable_Real.Rows[coMax]["code"].ToString());
                }
            }

            tmpCode = " in (" + tmpCode + ")";

            ResultMutiCode = tmpCode;
        }
        
        #endregion

        #region - FindCode1_Main : 코드1 값이 있으면 텍스트박스 코드 출력

        /// <summary>
        /// 코드1 값이 있으면 텍스트박스 코드 출력
        /// </summary>
        /// <param name="_sCode"></param>
        /// <returns></returns>
        private string FindCode1_Main(string _sCode)
        {
            string l_sRtn = string.Empty;

            // Only Customers and Product look up a separate code1 in the database; for every other
            // type, txtCode1 shows the code itself.
            switch (FindTypes)
            {
                case FindBoxFindType.Customers: l_sRtn = FindCode1_Det(_sCode, "customers"); break;
                case FindBoxFindType.Product: l_sRtn = FindCode1_Det(_sCode, "product_m"); break;
                default:
                    l_sRtn = _sCode; break;
            }

            return l_sRtn;
        }

        private string FindCode1_Det(string _sCode, string _sTableName)
        {
            string l_sRtn;
            string l_sQ;
            System.Data.DataTable l_dt;
            long l_nCode;

            l_sRtn = _sCode;
            l_sQ = string.Empty;
            l_dt = null;

            // long.TryParse gates the query: non-numeric codes skip it and come back unchanged.
            // The query embeds the parsed number, so " 0012" becomes where code = 12.
            if (_sCode != "" && _sCode != null && long.TryParse(_sCode, out l_nCode))
            {
                l_sQ = "select code1 from " + _sTableName + " where code = " + l_nCode.ToString();
                // The lookup goes through GVar.Db; when no row comes back, the code itself is
                // returned.
                l_dt = GVar.Db.GetDataTable(l_sQ);

                if (l_dt != null && l_dt.Rows.Count > 0)
                {
                    // A DBNull code1 converts to an empty string.
                    l_sRtn = l_dt.Rows[0]["code1"].ToString();
                }
            }

            return l_sRtn;
        }
        #endregion

        #region - SelectAll : 이름텍스트박스 전체선택
        /// <summary>
        /// 이름 텍스트박스 전체선택
        /// </summary>
        public void SelectAll()
        {
            this.txtName.SelectAll();
        }
        #endregion

        #region - txtName_PreviewMouseLeftButtonDown : 마우스 좌측버튼을 눌렀을 때 포커스가 이동되도록 처리

        /// <summary>
        /// 마우스 좌측버튼을 눌렀을 때 포커스가 이동되도록 처리
        /// </summary>
        private void txtName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.txtName.IsKeyboardFocusWithin)
            {
                this.txtName.Focus();
                e.Handled = true;
            }
        }

        #endregion

        #region - UserControl_Loaded : 이벤트 핸들러
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            J3Main.Modules.ControlsUtil.RemoveRoutedEventHandlers(this, LoadedEvent);
            
            // By the time Loaded fires, FindTypes has been set from XAML, so the finder is created
            // here for the configured type.
            LoadInterfaceFindBox();

            switch (this.FindTypes)
            {
                case FindBoxFindType.BillNote:
                    // BillNote hides both code boxes, leaving only the name visible.
                    txtCode.Visibility = System.Windows.Visibility.Hidden;
                    txtCode1.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }

            m_parentWindow = Window.GetWindow(this);

            // Without Parms set before Loaded, the buttons keep their XAML visibility. Otherwise,
            // multi-select shows btnSearch_Mutil in place of btnSearch.
            if (Parms != null)
            {
                if (Parms.IsAllowMultiSelect)
                {
                    this.btnSearch_Mutil.Visibility = System.Windows.Visibility.Visible;
                    this.btnSearch.Visibility = System.Windows.Visibility.Hidden;
                }
                else 
                {
                    this.btnSearch_Mutil.Visibility = System.Windows.Visibility.Hidden;
                    this.btnSearch.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
        #endregion

    }
}
