/*
 * Confirmation dialog for special prices, special discounts or event prices, with a checkbox that
 * lets the user skip this confirmation next time. The constructor fixes which of the three kinds
 * applies. On load the title, checkbox text and checkbox state come from that kind, and the state
 * is read from a per-PC setting whose key matches the kind. The loaded state is kept in the
 * checkbox Tag, and OK writes the setting back only when the user changed it. The title bar system
 * menu is removed, so the window ends through OK or F2.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using MjLib;
using MjWpfControls;

namespace J3Main
{
    public partial class MsgSkipWinodw : System.Windows.Window
    {
        /// <summary>
        /// Selects both the texts shown and the per-PC setting key that is read and written.
        /// </summary>
        public enum SkipType
        {
            SPECIAL_PRICE,
            SPECIAL_DC,
            EVENT_PRICE
        }

        /// <summary>
        /// Set by the caller before the window loads; if left empty, the label keeps its XAML
        /// content.
        /// </summary>
        public string m_SkipMsg { get; set; }

        #region 윈도우설정
        /// <summary>
        /// Win32 window style index and system menu style bit used to strip the title bar menu.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_SYSMENU = 0x00080000;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
        #region 닫기 X 누를 수 없게 해줌
        /// <summary>
        /// The window handle first exists at this point. Clearing WS_SYSMENU from the style removes
        /// the system menu and the title bar close button.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE,
            (uint)GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            base.OnSourceInitialized(e);
        }
        #endregion
        #endregion
        private IConfigManager m_cfgForm;
        private SkipType m_SkipType;

        #region 생성자
        public MsgSkipWinodw(SkipType _SkipType)
        {
            InitializeComponent();
            m_SkipType = _SkipType;
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_SkipMsg = "";
        }
        #endregion

        #region 폼로딩
        /// <summary>
        /// Always returns true, so the failure branch in Window_Loaded only runs on the common load
        /// check.
        /// </summary>
        private bool InitControls()
        {
            this.Title = ApplicationDetails.ProductName;
            LoadSettings();
            return true;
        }
        #endregion

        #region 설정 로딩
        private void LoadSettings()
        {
            if (m_SkipMsg != string.Empty)
            {
                lblContent.Content = m_SkipMsg;
            }

            switch (m_SkipType)
            {
                case SkipType.SPECIAL_PRICE:
                    lblTitle.Content = "특별단가";
                    chkSkip.Content = "특별단가 적용시 확인 메시지 생략";
                    // A missing setting defaults to "False"; only the exact string "True" checks
                    // the box.
                    chkSkip.IsChecked = GVar.ConfigPC.GetValue("특별단가MSGSKIP", "False") == "True";
                    // The loaded state is kept in Tag so btnOk_Click can tell whether the user
                    // changed it.
                    chkSkip.Tag = chkSkip.IsChecked;
                    break;
                case SkipType.SPECIAL_DC:
                    lblTitle.Content = "특별할인";
                    chkSkip.Content = "특별할인 적용시 확인 메시지 생략";
                    chkSkip.IsChecked = GVar.ConfigPC.GetValue("특별할인MSGSKIP", "False") == "True";
                    chkSkip.Tag = chkSkip.IsChecked;
                    break;
                case SkipType.EVENT_PRICE:
                    lblTitle.Content = "행사단가";
                    chkSkip.Content = "행사단가 적용시 확인 메시지 생략";
                    chkSkip.IsChecked = GVar.ConfigPC.GetValue("행사단가MSGSKIP", "False") == "True";
                    chkSkip.Tag = chkSkip.IsChecked;
                    break;
            }
        }
        #endregion

        #region "윈도우 이벤트"

        /// <summary>
        /// 폼이 로딩 되기 전에 걸리는 이벤트
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            if (!InitControls())
            {
                this.Close();
                return;
            }

            // Initial focus goes to OK.
            btnOk.Focus();
        }

        /// <summary>
        /// 화면이 닫히기 전에 걸리는 이벤트
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        #endregion

        #region 버튼이벤트

        /// <summary>
        /// 확인 버튼 클릭
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The setting is written only when the checkbox differs from its loaded state, stored
            // as the bool's string "True" or "False".
            if ((bool)chkSkip.Tag != (bool)chkSkip.IsChecked)
            {
                switch (m_SkipType)
                {
                    case SkipType.SPECIAL_PRICE:
                        GVar.ConfigPC.SetValue("특별단가MSGSKIP", chkSkip.IsChecked.ToString());
                        break;
                    case SkipType.SPECIAL_DC:
                        GVar.ConfigPC.SetValue("특별할인MSGSKIP", chkSkip.IsChecked.ToString());
                        break;
                    case SkipType.EVENT_PRICE:
                        GVar.ConfigPC.SetValue("행사단가MSGSKIP", chkSkip.IsChecked.ToString());
                        break;
                }
            }
            // Setting DialogResult on a modal window closes it with a true result whether or not
            // the checkbox changed.
            this.DialogResult = true;
        }

        #endregion

        #region 이벤트
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Unmodified F2 acts as a shortcut for OK.
                case System.Windows.Input.Key.F2:

                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        J3Main.Modules.ControlsUtil.PerformClick(btnOk);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion
    }
}
