using System.Windows;
using System.Windows.Controls;

namespace J3Main
{
    /// <summary>
    /// Asks for the reason code and the original invoice (approval number, write date yyyyMMdd) of an
    /// amended e-tax invoice.
    /// </summary>
    public partial class ETaxV3IssueDiag2Window : Window
    {
        public string m_sTaxCngReason { get; private set; }
        public string m_sTaxCngAPPV { get; private set; }
        public string m_sTaxCngDate { get; private set; }

        public ETaxV3IssueDiag2Window()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (txtAppvNo.Text.Trim() == "" || dtpWriteDate.SelectedDate == null)
            {
                MessageBox.Show("당초 계산서의 승인번호와 작성일자를 입력하여 주십시오.", "확인");
                return;
            }
            m_sTaxCngReason = ((ComboBoxItem)cmbReason.SelectedItem).Tag.ToString();
            m_sTaxCngAPPV = txtAppvNo.Text.Trim();
            m_sTaxCngDate = dtpWriteDate.SelectedDate.Value.ToString("yyyyMMdd");
            DialogResult = true;
        }
    }
}
