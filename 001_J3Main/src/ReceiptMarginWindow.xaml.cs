/*
 * Edits two margin values kept in a per-window user config and picks the receipt printer kept in
 * application settings. On load it runs the shared load check and closes if that fails. It then
 * fills the margin boxes (default "0") and lists the installed printers, preselecting the saved
 * printer or else the local default queue. Save writes the margins back to the config, saves the
 * printer setting and sets DialogResult. Closing hands the same config to the shared closing
 * routine.
 */
using System.Drawing.Printing;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Modules;

namespace J3Main
{
    public partial class ReceiptMarginWindow : Window
    {
        private MjLib.IConfigManager m_cfgForm;
        private string m_windowName = string.Empty;

        public ReceiptMarginWindow(string _windowName)
        {
            InitializeComponent();

            m_windowName = _windowName;

            // The config is looked up by window name, so the dialog opened under different names
            // keeps separate margin values.
            m_cfgForm = GMod.GetUserConfig(_windowName, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // Only the exact name "ReceiptOptionWindow" hides the printer group; any other name
            // shows it.
            if (m_windowName == "ReceiptOptionWindow")
                grbPrint.Visibility = Visibility.Collapsed;
            else
                grbPrint.Visibility = Visibility.Visible;

            this.txtUpMargin.Text = m_cfgForm.GetValue("위쪽여백", "0");
            this.txtLeftMargin.Text = m_cfgForm.GetValue("왼쪽여백", "0");
            
            foreach (var printer in PrinterSettings.InstalledPrinters)
            {
                this.cmbPrint_Setting.Items.Add(printer);
            }

            // If the saved name is not among the listed printers, SelectedItem stays null and the
            // default-queue fallback below applies.
            cmbPrint_Setting.SelectedItem = Properties.Settings.Default.Printer_Receipt;

            if (cmbPrint_Setting.SelectedItem == null)
            {
                this.cmbPrint_Setting.SelectedItem = new System.Printing.LocalPrintServer().DefaultPrintQueue.FullName;
            }

            txtUpMargin.Focus();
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
                    // Only plain F2 triggers save; F2 with Ctrl, Shift or Alt is left unhandled
                    // and passes on.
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
            // Margin text is stored as entered, with no numeric check here.
            m_cfgForm.SetValue("위쪽여백", this.txtUpMargin.Text.ToString());
            m_cfgForm.SetValue("왼쪽여백", this.txtLeftMargin.Text.ToString());

            // With nothing selected, the previous printer setting is kept rather than overwritten
            // with null.
            Properties.Settings.Default.Printer_Receipt = this.cmbPrint_Setting.SelectedItem?.ToString() ?? Properties.Settings.Default.Printer_Receipt;
            Properties.Settings.Default.Save();

            // Setting DialogResult closes a modally shown window, which raises Closing and so runs
            // the shared closing routine.
            DialogResult = true;
        }
    }
}
