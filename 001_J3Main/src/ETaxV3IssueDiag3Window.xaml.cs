using System.Windows;
using System.Windows.Controls;

namespace J3Main
{
    /// <summary>
    /// Picks the reason of an amended e-tax invoice; m_sOptionCode is its code ("01" to "04", "06").
    /// </summary>
    public partial class ETaxV3IssueDiag3Window : Window
    {
        public string m_sOptionCode { get; private set; }

        public ETaxV3IssueDiag3Window()
        {
            InitializeComponent();
            m_sOptionCode = "";
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            m_sOptionCode = ((ComboBoxItem)cmbOption.SelectedItem).Tag.ToString();
            DialogResult = true;
        }
    }
}
