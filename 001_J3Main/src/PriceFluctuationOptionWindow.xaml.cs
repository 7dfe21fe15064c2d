/*
 * Runs a settings dialog with three checkboxes that are loaded from and saved to the supplied
 * config manager through an OptionWindowHelper, under fixed keys. On load the shared GMod routine
 * runs first and may close the window; otherwise the checkboxes are filled. Saving, by the button
 * or by F2, writes only when a checkbox differs from its Tag, then sets DialogResult to true and
 * closes. Any other close asks before discarding changes, then calls the shared closing routine.
 */
namespace J3Main
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using MjLib;
    using MjWpfForms;
    using J3Main.BaseClasses;
    using J3Main.Modules;

    /// <summary>
    /// 단가변동 환경설정 창 <br />
    /// </summary>
    public partial class PriceFluctuationOptionWindow : Window
    {
        #region [필드]
        /// <summary>
        /// Reads and writes single checkbox settings against the same config manager that m_cfgForm
        /// holds.
        /// </summary>
        private OptionWindowHelper m_helper;

        private IConfigManager m_cfgForm;
        private BizMode m_bizMode;
        #endregion [필드]

        #region [생성자]
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_cfgForm"></param>
        /// <param name="_bizMode"></param>
        public PriceFluctuationOptionWindow(IConfigManager _cfgForm, BizMode _bizMode)
        {
            InitializeComponent();

            m_helper = new OptionWindowHelper(_cfgForm);

            m_cfgForm = _cfgForm;
            m_bizMode = _bizMode;

            // Both trade modes get the same title. Any other mode only shows a developer message
            // box, keeps the title from the XAML and lets construction finish.
            switch (m_bizMode)
            {
                case BizMode.BUY    : Title = "단가변동 환경설정"; break;
                case BizMode.SALE   : Title = "단가변동 환경설정"; break;
                default             : MessageBox.Show("[개발자] 거래구분 인수가 잘못되었습니다."); break;
            }
        }
        #endregion [생성자]

        #region [OnEvent]
        /// <summary>
        /// 창열림
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load routine fails, the window closes before InitControls, so the
            // checkboxes are never filled.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            InitControls();
        }

        /// <summary>
        /// 창닫기중
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // DialogResult is true only after a successful save, so that path skips the
            // unsaved-changes prompt. Answering No cancels the close and also skips
            // WindowClosingCommon.
            if (this.DialogResult != true && IsChanged())
            {
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        /// <summary>
        /// 창내 모든 컨트롤에 대한 입력 감지
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    {
                        // Only a bare F2 saves; with Ctrl, Shift or Alt held, the key passes
                        // through. PerformClick sends it through btnSave_Click, so both paths
                        // share the same checks.
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnSave);
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// [F2] 또는 [저장] 버튼
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!IsChanged())
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.");
                return;
            }

            if (!SaveSettings())
                return;

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            // DialogResult is set before Close so that Window_Closing sees true and skips the
            // discard prompt.
            DialogResult = true;
            Close();
        }
        #endregion [OnEvent]

        #region [Control Util]
        /// <summary>
        /// 옵션 입력컨트롤 값을 세팅
        /// </summary>
        private bool InitControls()
        {
            LoadSettings();
            return true;
        }

        /// <summary>
        /// 옵션 로드
        /// </summary>
        /// <returns></returns>
        private void LoadSettings()
        {
            // Each key must match the one in SaveSettings, or a saved value would not be read
            // back.
            m_helper.LoadSettingCheckBox(chkGrid1, "그리드_최근매입이력", true);
            m_helper.LoadSettingCheckBox(chkGrid2, "그리드_최근판매이력", true);
            m_helper.LoadSettingCheckBox(chkGrid3, "그리드_거래처판매이력", true);
        }

        /// <summary>
        /// 변경 여부
        /// </summary>
        /// <returns></returns>
        private bool IsChanged()
        {
            // Each Tag is cast to bool, so it must already hold a bool, or the cast throws. The
            // comparison lifts to bool?, so a null IsChecked counts as a change: a Tag of true
            // against null gives true.
            if ((bool)chkGrid1.Tag != chkGrid1.IsChecked) return true;
            if ((bool)chkGrid2.Tag != chkGrid2.IsChecked) return true;
            if ((bool)chkGrid3.Tag != chkGrid3.IsChecked) return true;

            return false;
        }

        /// <summary>
        /// 데이타 유효성 체크
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            // Always passes, so SaveSettings always goes on to write.
            return true;
        }

        /// <summary>
        /// 세팅 저장하기
        /// </summary>
        /// <returns></returns>
        private bool SaveSettings()
        {
            if (!IsValid())
                return false;

            // Writes under the same keys that LoadSettings reads.
            m_helper.SaveSettingCheckBox(chkGrid1, "그리드_최근매입이력");
            m_helper.SaveSettingCheckBox(chkGrid2, "그리드_최근판매이력");
            m_helper.SaveSettingCheckBox(chkGrid3, "그리드_거래처판매이력");

            return true;
        }
        #endregion [Control Util]

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
