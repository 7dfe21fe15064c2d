/*
 * Edits an e-mail address as a user-name box plus a domain combo box filled with a fixed list,
 * whose first item means no domain and whose last item switches the combo into free typing. The
 * address property joins the two parts with '@' or splits a value back into them. The selection
 * handler toggles the combo between read-only list mode and editable mode, so setting an unknown
 * domain passes through that handler before the typed domain is written. Keyboard focus that
 * arrives on the control itself is passed on to the next element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main.UserControls
{
    /// <summary>
    /// EmailControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EmailControl : UserControl
    {       
        #region - EmailControl : 생성자.

        /// <summary>
        /// 생성자
        /// </summary>
        public EmailControl()
        {
            InitializeComponent();

            // Must run after InitializeComponent, since it fills cmbURL; the getter's index 0 test
            // and the Count - 1 tests elsewhere depend on the order in which it adds items.
            this.FillURLComboBox();
        }

        #endregion

        #region - Property : address 컨트롤 이메일 주소값 설정

        /// <summary>
        /// 텍스트값을 구하거나 설정합니다.
        /// </summary>
        [System.ComponentModel.Description("텍스트값을 구하거나 설정합니다.")]
        [System.ComponentModel.Category("Mj")]
        public string address
        {
            get
            {
                // An empty user name, or no domain chosen or typed, yields an empty address.
                // Otherwise the combo text is appended as it currently shows.
                if (this.txtID.Text != string.Empty && this.cmbURL.SelectedIndex != 0 && this.cmbURL.Text != string.Empty)
                {
                    return this.txtID.Text + "@" + this.cmbURL.Text;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                int nItemIndex = 0;

                try
                {
                    // A null value skips this branch and makes Split throw, which the catch below
                    // handles.
                    if (value == string.Empty)
                    {
                        this.txtID.Text = string.Empty;
                        this.cmbURL.SelectedIndex = 0;

                        return;
                    }
                    else
                    {
                        string[] strSplit = value.Split('@');

                        this.txtID.Text = strSplit[0];

                        // IndexOf matches whole item text exactly, so a domain that differs only
                        // in letter case falls to the else branch.
                        nItemIndex = this.cmbURL.Items.IndexOf(strSplit[1]);

                        if (nItemIndex > -1)
                        {
                            this.cmbURL.SelectedIndex = nItemIndex;
                        }
                        else
                        {
                            // When the combo is not yet editable, selecting the last
                            // (direct-entry) item raises cmbURL_SelectionChanged, which makes the
                            // combo editable and empties its Text. The domain is therefore written
                            // only afterwards, so that clearing does not erase it.
                            this.cmbURL.SelectedIndex = this.cmbURL.Items.Count - 1;
                            this.cmbURL.Text = strSplit[1];
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure above, including a value without '@', ends here. Fields assigned
                    // before the exception, such as txtID, keep their new values.
                    GMod.ExceptionCommon(ex);

                    System.Windows.MessageBox.Show("Email 형식이 잘못 되었습니다.");
                }
            }
        }
        #endregion

        #region - UserControl_Loaded : 이벤트 핸들러 

        /// <summary>
        /// EmailControl 로드 되었을때 이벤트 핸들러
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            J3Main.Modules.ControlsUtil.RemoveRoutedEventHandlers(this, LoadedEvent);
        }
        #endregion

        #region - cmbURL_SelectionChanged : 이벤트 핸들러
        
        /// <summary>
        /// URL combobox Function :선택시 이벤트 핸들러
        /// </summary>
        private void cmbURL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index, meaning no selection, is ignored.
            if (this.cmbURL.SelectedIndex < 0)
                return;

            // A change counts as user-driven only when an arrow key is held or the open drop-down
            // is under the mouse. Other changes, such as wheel turns over the closed box, leave
            // bIsKeyBoard false.
            bool bIsKeyBoard = false;
            KeyboardDevice kd = Keyboard.PrimaryDevice;

            if (kd.IsKeyDown(Key.Left) || kd.IsKeyDown(Key.Right) || kd.IsKeyDown(Key.Up) || kd.IsKeyDown(Key.Down))
            {
                bIsKeyBoard = true;
            }
            else
            {
                // Mouse wheel 으로 SelectedIndex가 변경되지 않도록 수정
                if (cmbURL.IsMouseOver && cmbURL.IsDropDownOpen)
                {
                    bIsKeyBoard = true;
                }
            }

            // While the combo is editable, changes that are not user-driven are dropped, so
            // direct-entry mode and its typed text stay in place.
            if (!bIsKeyBoard && this.cmbURL.IsEditable)
            {
                return;
            }


            if (this.cmbURL.SelectedIndex > 0)
            {
                //직접입력을 선택했을경우 
                if (this.cmbURL.SelectedIndex == (this.cmbURL.Items.Count - 1))
                {

                    // Direct entry makes the combo an editable, empty text box. With text search
                    // off, typed characters are not matched against the listed domains.
                    this.cmbURL.IsEditable = true;
                    this.cmbURL.IsReadOnly = false;

                    //검색 기능 중지
                    this.cmbURL.IsTextSearchEnabled = false;
                    this.cmbURL.Text = string.Empty;

                    if (bIsKeyBoard)
                    {
                        // UpdateLayout applies the editable template right away, so
                        // PART_EditableTextBox can be found just after IsEditable was set.
                        cmbURL.UpdateLayout();

                        //리스트 박스 화살표 누르고 그 자리에서 수정 가능하도록 포커스 잡아줌
                        TextBox targetTextBox = cmbURL.Template.FindName("PART_EditableTextBox", cmbURL) as TextBox;
                        if (targetTextBox != null)
                        {
                            targetTextBox.Focus();
                            targetTextBox.SelectionStart = targetTextBox.Text.Length;
                        }

                    }

                }
                else
                {
                    //검색 기능 활성화
                    this.cmbURL.IsTextSearchEnabled = true;
                    // A listed domain returns the combo to read-only list mode with text search
                    // on.
                    this.cmbURL.IsEditable = false;
                }
            }
            else
            {
                // Index 0, the placeholder, also leaves list mode; the address getter reads it as
                // no domain.
                this.cmbURL.IsEditable = false;
            }
        }

        #endregion

        #region - OnGotKeyboardFocus override 함수

        /// <summary>
        /// OnGotKeyboardFocus override 함수
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Focus is moved on with a Next traversal only when it lands on the control itself,
            // not on a child, so tabbing into the control reaches its inner fields.
            if (e.OriginalSource == this)
            {
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                this.MoveFocus(request);
            }
        }
        #endregion

        #region - FillURLComboBox : 이메일 선택하여 이메일 주소 설정 및 직접 입력으로 설정

        /// <summary>
        /// URL combobox 이메일 항목 선택 및 직접입력하여 선택
        /// </summary>
        private void FillURLComboBox()
        {
            // Item 0 is the placeholder and the last item is direct entry. New domains must go
            // between them, since the getter tests index 0 and the setter and selection handler
            // treat Count - 1 as direct entry.
            string[] source = {"- 이메일 선택 -", 
                                "naver.com", 
                                "daum.net", 
                                "nate.com", 
                                "hotmail.com", 
                                "yahoo.com", 
                                "empas.com", 
                                "korea.com", 
                                "dreamwiz.com",
                                "gmail.com",
                                "직접입력"};

            foreach (string v in source)
            {
                cmbURL.Items.Add(v);
            }

            // Starting at the placeholder makes address read empty until both a user name and a
            // domain are set.
            cmbURL.SelectedIndex = 0;
        }
        #endregion
    }
}
