/*
 * Shows and edits one checkbox option through OptionWindowHelper, reading it when the window loads
 * and writing it back on save. Loading first runs the common window check and closes the window if
 * that fails. Save goes ahead only when the checkbox differs from the loaded value, then sets
 * DialogResult to true. That lets the closing handler skip its unsaved-changes prompt; any other
 * close asks before discarding a change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using MjLib;
using MjWpfControls;

using MjWpfForms;

using J3Main.BaseClasses;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleManageOptionWindow..xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleManageOptionWindow : Window
    {
        #region 멤버 변수

        OptionWindowHelper m_helper;
        IConfigManager m_cfgForm;

        private BizMode m_bizMode; //BizMode.BUY, BizMode.SALE
        #endregion

        #region 객체 초기화 및 소멸
        public SaleManageOptionWindow(IConfigManager _cfgForm, BizMode _bizMode)
        {
            this.InitializeComponent();

            m_helper = new OptionWindowHelper(_cfgForm);
            m_cfgForm = _cfgForm;

            ///////////////////////////////////////////////////////////////
            m_bizMode = _bizMode;
            // Only BUY changes the title; SALE keeps the existing title, and any other value shows
            // a message but the window is still built.
            switch (m_bizMode)
            {
                case BizMode.BUY:
                    this.Title = "매입전표관리 환경설정";
                    break;
                case BizMode.SALE:
                    break;
                default:
                    MessageBox.Show("[개발자] 거래구분 인수가 잘못되었습니다.");
                    break;
            }
        }
        #endregion

        #region 이벤트 핸들러
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }
            InitControls();
        }

        //데이터 변경 여부 체크
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.DialogResult == true)
            {
                //저장되면 DialogResult는 true로 설정된다.
            }
            else //저장각 되있지 않고 변경여부가 있는 경우에 경고창
            {
                // Answering No cancels the close and also skips WindowClosingCommon, so it runs
                // only when the window really closes.
                if (this.IsChanged() == true)
                {
                    MessageBoxResult result = MsgBox.ShowYesNo(this, J3Main.Properties.Resources.MSG_NOT_SAVED_CLOSE, "");
                    if (result == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        // 단축키 함수
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only a bare F2 saves; F2 with Ctrl, Shift or Alt is left unhandled and
                    // passes on.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) // F2: 저장
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true; //event처리가 끝났다는 의미. 즉, 이제 이벤트를 처리하지 않음.
                    }
                    break;

            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Example: loaded unchecked and still unchecked gives the message, nothing is saved
            // and the dialog stays open.
            if (this.IsChanged() == false)
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.");
                return;
            }

            if (SaveSettings() == false)
            {
                return;
            }

            FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            // Setting DialogResult on a modal dialog closes it, and Window_Closing then sees true
            // and does not prompt.
            this.DialogResult = true;
        }
        #endregion

        #region 일반 함수

        private bool InitControls()
        {
            LoadSettings();

            return true;
        }

        private void LoadSettings()
        {
            m_helper.LoadSettingCheckBox(this.chkSkipAllCustSum, "전체거래처집계생략", false);
        }

        private bool IsChanged()
        {
            // 수정된 폼에 입력된 값을 DB와 비교.
            bool savedChecked = (bool)chkSkipAllCustSum.Tag;
            // IsChecked is a nullable bool, so a null state counts as changed against either saved
            // value.
            if (savedChecked != chkSkipAllCustSum.IsChecked)
            {
                return true;
            }
            return false;
        }

        private bool IsValid()
        {
            return true;
        }

        private bool SaveSettings()
        {
            if (IsValid() == false)
            {
                return false;
            }
            
            // IsValid returns true, so saving writes the checkbox under the same key LoadSettings
            // read it from.
            m_helper.SaveSettingCheckBox(this.chkSkipAllCustSum, "전체거래처집계생략");

            return true;
        }


        #endregion

    }
}
