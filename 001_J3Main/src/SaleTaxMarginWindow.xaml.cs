/*
 * Lets the user set top and left print margins and choose the tax invoice printer. Margins are
 * stored in a per-window user config and the printer name in application settings. The constructor
 * opens the config for the given window name, Loaded fills the fields and printer list, and Save
 * (or F2) writes both stores and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;

namespace J3Main
{
    /// <summary>
    /// SaleTaxMarginWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleTaxMarginWindow : Window
    {
        private MjLib.IConfigManager m_cfgForm;
        private string m_WindowName = string.Empty;

        public SaleTaxMarginWindow(string _m_WindowName)
        {
            InitializeComponent();
            m_WindowName = _m_WindowName;
            // The config is keyed by the caller's window name, so each calling window keeps its
            // own margin values.
            m_cfgForm = GMod.GetUserConfig(_m_WindowName, BizConfigLocation.UserConfig);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load step fails, the window closes before any value is read.
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                this.Close();
                return;
            }

            txtUpMargin.Text = m_cfgForm.GetValue("txtUpMargin", "0");
            txtLeftMargin.Text = m_cfgForm.GetValue("txtLeftMargin", "0");
            txtUpMargin.Focus();
            SetPrint();

            // Only the printer group is hidden for this caller; the combo is still filled and Save
            // still writes its selection.
            if (m_WindowName == "SaleTaxPrintWindow")
            {
                grb_Print.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                grb_Print.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }
        
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only a bare F2 triggers Save; with Ctrl or Shift held the key passes through
                    // unhandled.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        Modules.ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                        return;
                    }
                    break;
            }
        }

        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_cfgForm.SetValue("txtUpMargin", txtUpMargin.Text);
            m_cfgForm.SetValue("txtLeftMargin", txtLeftMargin.Text);

            // With nothing selected, the stored printer name stays as it was.
            Properties.Settings.Default.Printer_Tax = cmbPrint_Setting.SelectedItem?.ToString() ?? Properties.Settings.Default.Printer_Tax;
            Properties.Settings.Default.Save();

            base.DialogResult = true;
        }

        private void cmbPrint_Setting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection, made by SetPrint from an empty combo, has no removed items, so
            // loading saves nothing; later picks are saved at once, even if the dialog is then
            // cancelled.
            if (e.RemovedItems.Count == 0) return;

            Properties.Settings.Default.Printer_Tax = cmbPrint_Setting.SelectedItem.ToString();
            Properties.Settings.Default.Save();
        }

        private void SetPrint()
        {
            System.Drawing.Printing.PrinterSettings.StringCollection InstalledPrinters = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            foreach (string item in InstalledPrinters)
            {
                cmbPrint_Setting.Items.Add(item);
            }


            System.Printing.LocalPrintServer ps = new System.Printing.LocalPrintServer();
            System.Printing.PrintQueue queue = ps.DefaultPrintQueue;

            string queue_name = queue.FullName;

            // An empty stored name falls back to the default print queue's full name.
            if (Properties.Settings.Default.Printer_Tax == "")
                cmbPrint_Setting.SelectedItem = queue_name;
            else
                cmbPrint_Setting.SelectedItem = Properties.Settings.Default.Printer_Tax;
        }
    }
}
