/*
 * Edits a notice text stored under one key in the per-window user config. Load runs the shared
 * check and fills the box, with an empty default. Plain F2 acts like the save button. Save refuses
 * more than three lines, trims trailing whitespace and sets DialogResult to close the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Modules;

namespace J3Main
{
    public partial class ReceiptNoticeWindow : Window
    {
        private MjLib.IConfigManager m_cfgForm;

        public ReceiptNoticeWindow(string _windowName)
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(_windowName, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            this.txtNotice.Text = m_cfgForm.GetValue("알림판", string.Empty);

            txtNotice.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);

                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // LineCount counts the lines as laid out in the box, so with wrapping on, one long
            // line can also go past three.
            if (txtNotice.LineCount > 3)
            {
                MessageBox.Show("3줄까지만 입력 가능합니다.");
                return;
            }

            // TrimEnd drops trailing spaces and line breaks, so blank lines at the end are not
            // stored.
            m_cfgForm.SetValue("알림판", this.txtNotice.Text.ToString().TrimEnd());

            DialogResult = true;
        }
    }
}
