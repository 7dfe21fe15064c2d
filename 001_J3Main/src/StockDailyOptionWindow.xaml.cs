/*
 * A dialog edits six on/off display options of the daily stock view, kept in the caller's config
 * manager under fixed keys. On load, each option is read with a default of "False" into both its
 * checkbox and a mirror field. Each click updates the matching field, marks the dialog as modified
 * and clears the caller's grid source. Save writes the fields, not the checkboxes, back to config.
 * Closing unsaved after a change asks the user to confirm.
 */
using System.ComponentModel; // CancelEventArgs
using System.Data;
using System.Windows;
using System.Windows.Controls;

using MjLib;
using MjWpfControls;
using J3Main.Modules;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class StockDailyOptionWindow : System.Windows.Window
    {
        private IConfigManager m_cfgForm;
        /// <summary>
        /// The caller's grid. Each option change empties its ItemsSource so rows built with the old
        /// options stop showing.
        /// </summary>
        private MjDataGrid m_Grid;

        private bool isCheckedHidePD;
        private bool isCheckedViewZero;
        private bool isCheckedViewNoPD;
        private bool isCheckedViewCategory;
        private bool isCheckedViewPD;
        private bool isCheckedNoBuyVat;
        /// <summary>
        /// Set by any checkbox click and cleared by save. Closing asks for confirmation only while
        /// it is true.
        /// </summary>
        private bool isModified;

        public StockDailyOptionWindow(MjDataGrid grid, IConfigManager cfgForm)
        {
            InitializeComponent();
            m_Grid = grid;
            m_cfgForm   = cfgForm;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // bool.Parse accepts only true or false text in any case, so any other stored value
            // throws here.
            chkHidePD.IsChecked = bool.Parse(m_cfgForm.GetValue("일별재고현황_비관리상품포함", "False"));
            isCheckedHidePD = bool.Parse(m_cfgForm.GetValue("일별재고현황_비관리상품포함", "False"));
            chkViewZero.IsChecked = bool.Parse(m_cfgForm.GetValue("일별재고현황_재고0포함", "False"));
            isCheckedViewZero = bool.Parse(m_cfgForm.GetValue("일별재고현황_재고0포함", "False"));
            chkViewNoPD.IsChecked = bool.Parse(m_cfgForm.GetValue("일별재고현황_비재고상품보기", "False"));
            isCheckedViewNoPD = bool.Parse(m_cfgForm.GetValue("일별재고현황_비재고상품보기", "False"));
            chkViewCategory.IsChecked = bool.Parse(m_cfgForm.GetValue("일별재고현황_분류별소계보기", "False"));
            isCheckedViewCategory = bool.Parse(m_cfgForm.GetValue("일별재고현황_분류별소계보기", "False"));
            chkViewPD.IsChecked = bool.Parse(m_cfgForm.GetValue("일별재고현황_품목별소계보기", "False"));
            isCheckedViewPD = bool.Parse(m_cfgForm.GetValue("일별재고현황_품목별소계보기", "False"));
            chkNoBuyVat.IsChecked = bool.Parse(m_cfgForm.GetValue("일별재고현황_매입전표자료부가세제외", "False"));
            isCheckedNoBuyVat = bool.Parse(m_cfgForm.GetValue("일별재고현황_매입전표자료부가세제외", "False"));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs only when closing without a successful save after a change. Answering No
            // cancels the close, and the grid stays cleared.
            if (this.DialogResult != true && isModified)
            {
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, MjLib.ApplicationDetails.ProductName, false) == System.Windows.MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The values come from the mirror fields, which match the checkboxes because each
            // click handler copies IsChecked into its field.
            m_cfgForm.SetValue("일별재고현황_비관리상품포함", isCheckedHidePD.ToString());
            m_cfgForm.SetValue("일별재고현황_재고0포함", isCheckedViewZero.ToString());
            m_cfgForm.SetValue("일별재고현황_비재고상품보기", isCheckedViewNoPD.ToString());
            m_cfgForm.SetValue("일별재고현황_분류별소계보기", isCheckedViewCategory.ToString());
            m_cfgForm.SetValue("일별재고현황_품목별소계보기", isCheckedViewPD.ToString());
            m_cfgForm.SetValue("일별재고현황_매입전표자료부가세제외", isCheckedNoBuyVat.ToString());

            // Cleared before DialogResult closes the window, so the closing handler does not ask
            // again.
            isModified = false;

            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            this.DialogResult = true;
        }

        /// <summary>
        /// All six click handlers share this pattern. Changes stay in memory until saved, but the
        /// grid is cleared at once.
        /// </summary>
        private void chkHidePD_Click(object sender, RoutedEventArgs e)
        {
            isCheckedHidePD = ((CheckBox)sender).IsChecked.Value;
            isModified = true;
            m_Grid.ItemsSource = null;
        }

        private void chkViewZero_Click(object sender, RoutedEventArgs e)
        {
            isCheckedViewZero = ((CheckBox)sender).IsChecked.Value;
            isModified = true;
            m_Grid.ItemsSource = null;
        }

        private void chkViewNoPD_Click(object sender, RoutedEventArgs e)
        {
            isCheckedViewNoPD = ((CheckBox)sender).IsChecked.Value;
            isModified = true;
            m_Grid.ItemsSource = null;
        }

        private void chkViewCategory_Click(object sender, RoutedEventArgs e)
        {
            isCheckedViewCategory = ((CheckBox)sender).IsChecked.Value;
            isModified = true;
            m_Grid.ItemsSource = null;
        }

        private void chkViewPD_Click(object sender, RoutedEventArgs e)
        {
            isCheckedViewPD = ((CheckBox)sender).IsChecked.Value;
            isModified = true;
            m_Grid.ItemsSource = null;
        }

        private void chkNoBuyVat_Click(object sender, RoutedEventArgs e)
        {
            isCheckedNoBuyVat = ((CheckBox)sender).IsChecked.Value;
            isModified = true;
            m_Grid.ItemsSource = null;
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2:    // 저장
                    // F2 without modifiers runs the same save path as the button.
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }
    }
}
