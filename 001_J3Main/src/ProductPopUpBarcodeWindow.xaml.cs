/*
 * Shows a dialog for entering up to three box barcodes and three piece barcodes. The constructor
 * loads a per-window user config that the load and closing handlers pass to shared helpers. The
 * button copies all six text boxes into fields and closes the dialog with a true result, after
 * which the caller reads the values through the Result properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace J3Main
{
    public partial class ProductPopUpBarcodeWindow : Window
    {
        MjLib.IConfigManager m_cfgForm;

        /// <summary>
        /// These stay null until the button is clicked, so a dialog closed any other way leaves
        /// every Result property null.
        /// </summary>
        string m_Box_bcode1;
        string m_Box_bcode2;
        string m_Box_bcode3;
        string m_Pce_bcode1;
        string m_Pce_bcode2;
        string m_Pce_bcode3;

        public string ResultBox_bcode1 { get { return m_Box_bcode1; } }
        public string ResultBox_bcode2 { get { return m_Box_bcode2; } }
        public string ResultBox_bcode3 { get { return m_Box_bcode3; } }
        public string ResultPce_bcode1 { get { return m_Pce_bcode1; } }
        public string ResultPce_bcode2 { get { return m_Pce_bcode2; } }
        public string ResultPce_bcode3 { get { return m_Pce_bcode3; } }

        public ProductPopUpBarcodeWindow()
        {
            InitializeComponent();

            //初期化
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before any length limits are set.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm)) { this.Close(); return; }

            txtSPce_bcode1.MaxLength = 50;
            txtSPce_bcode2.MaxLength = 50;
            txtSPce_bcode3.MaxLength = 50;
            txtSBox_bcode1.MaxLength = 50;
            txtSBox_bcode2.MaxLength = 50;
            txtSBox_bcode3.MaxLength = 50;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void btnSBcode_Click(object sender, RoutedEventArgs e)
        {
            m_Box_bcode1 = txtSBox_bcode1.Text;
            m_Box_bcode2 = txtSBox_bcode2.Text;
            m_Box_bcode3 = txtSBox_bcode3.Text;
            m_Pce_bcode1 = txtSPce_bcode1.Text;
            m_Pce_bcode2 = txtSPce_bcode2.Text;
            m_Pce_bcode3 = txtSPce_bcode3.Text;

            // Setting this to true lets the caller tell a confirmed entry from a plain close.
            DialogResult = true;
            Close();
        }
    }
}
