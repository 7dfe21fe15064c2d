/*
 * A WPF dialog that shows a stock alert message with the system exclamation icon and lets the user
 * switch two alert options, writing each change straight to the configuration store. The caller
 * sets alert and alertMsg before the window loads, because they are read only then. On load, the
 * shared window setup runs first, then the icon, the text and the checkboxes are filled from the
 * two-bit OptStockAlert value. Each checkbox's Tag holds its last saved state, so a click writes
 * only a real change. The system menu is removed from the native window style, so only OK or
 * Escape close the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;

using MjLib;

namespace J3Main
{
    public partial class StockAlertWindow : System.Windows.Window
    {
        /// <summary>
        /// Chooses which of the two checkboxes stays visible; NONE leaves both shown.
        /// </summary>
        public enum AlertType
        {
            NONE = 0,
            OPTIMUM_ALERT , /// 적정재고 경고
            STOCK_ALERT        /// 재고부족 경고
        }

        /// <summary>
        /// Per-window user config, passed to the shared load and closing helpers.
        /// </summary>
        private IConfigManager              m_cfgForm               = null;
        public  StockAlertWindow.AlertType  alert                   = StockAlertWindow.AlertType.NONE;
        public  string                      alertMsg                = string.Empty;
        
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        const int GWL_STYLE = -16;
        const uint WS_SYSMENU = 0x00080000;

        public StockAlertWindow()
        {
            InitializeComponent();

            // The runtime type name is the key for this window's user config.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }

        private bool InitControls()
        {
            Title = ApplicationDetails.ProductName;

            Icon systemIcon = SystemIcons.Exclamation;

            // 아이콘 표시
            System.Windows.Media.Imaging.BitmapSource bSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            this.imgSystem.Source = bSource;

            LoadSettings();
            return true;
        }

        private void LoadSettings()
        {
            // An empty message keeps the label content from the markup.
            if (this.alertMsg != string.Empty) 
            {
                this.lblContent.Content = this.alertMsg;
            }

            // Bit 0 maps to chkStockAlert1 and bit 1 to chkStockAlert2; values outside 0 to 3
            // leave both boxes as the markup set them.
            switch (GVar.ConfigDB.OptStockAlert)
            {
                case 0:
                    this.chkStockAlert1.IsChecked = false;
                    this.chkStockAlert2.IsChecked = false;
                    break;
                case 1:
                    this.chkStockAlert1.IsChecked = true;
                    this.chkStockAlert2.IsChecked = false;
                    break;
                case 2:
                    this.chkStockAlert1.IsChecked = false;
                    this.chkStockAlert2.IsChecked = true;
                    break;
                case 3:
                    this.chkStockAlert1.IsChecked = true;
                    this.chkStockAlert2.IsChecked = true;
                    break;
            }


            // Baseline of the saved state that chkStockAlert_Click compares against.
            this.chkStockAlert1.Tag = this.chkStockAlert1.IsChecked;
            this.chkStockAlert2.Tag = this.chkStockAlert2.IsChecked;
            
            // Hidden, not Collapsed, so the layout keeps the box's space.
            if (alert == StockAlertWindow.AlertType.OPTIMUM_ALERT)
            {
                this.chkStockAlert2.Visibility = Visibility.Hidden;
            }
            else if (alert == StockAlertWindow.AlertType.STOCK_ALERT)
            {
                this.chkStockAlert1.Visibility = Visibility.Hidden;
            }
        }

        #region Event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared setup fails, the window closes before any control is filled.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            if (InitControls() == false)
            {
                this.Close();
                return;
            }

            this.btnOk.Focus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void chkStockAlert_Click(object sender, RoutedEventArgs e)
        {
            if((bool)this.chkStockAlert1.Tag != this.chkStockAlert1.IsChecked
            || (bool)this.chkStockAlert2.Tag != this.chkStockAlert2.IsChecked)
            {
                int value = 0;

                // Rebuilds the bit value, for example both checked gives 1 + 2 = 3, matching case
                // 3 above.
                if (this.chkStockAlert1.IsChecked == true) value++;
                if (this.chkStockAlert2.IsChecked == true) value += 2;

                // The in-memory option and the Tag baselines change only if the save succeeds, so
                // after a failure the next click still sees a difference and tries again.
                if (GVar.ConfigDB.SetValue("적정재고부족알림", value.ToString()))
                {
                    GVar.ConfigDB.OptStockAlert = value;
                    this.chkStockAlert1.Tag = this.chkStockAlert1.IsChecked == true;
                    this.chkStockAlert2.Tag = this.chkStockAlert2.IsChecked == true;
                }
            }
        }


        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Clearing WS_SYSMENU removes the title-bar close button and window menu; this runs
            // here because the native handle exists only from this point.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            base.OnSourceInitialized(e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Closing this way still raises Window_Closing, so the shared closing step runs.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        #endregion
    }
}
