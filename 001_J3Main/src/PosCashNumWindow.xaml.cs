/*
 * A dialog that shows an amount, splits out the tax it contains, and asks for one of three types
 * before confirming. The caller sets m_dApproveTotal; on first render it is displayed and CalTax
 * computes the tax, and the two tax buttons recompute it or set it to zero. On approve, by button
 * or F2, SetValue writes the chosen type and tax into the public properties, which the caller
 * reads after DialogResult is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfForms;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// PosCashNumWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PosCashNumWindow : Window
    {
        #region * Members
        private IConfigManager m_cfgForm = null;
        #endregion

        #region # property member
        /// <summary>
        /// m_dApproveTotal is input from the caller; m_iApproveType and m_dVat are outputs filled
        /// by SetValue.
        /// </summary>
        public double m_dApproveTotal { get; set; }
        public int m_iApproveType { get; set; }
        public double m_dVat { get; set; }
        #endregion

        #region * Constructors
        public PosCashNumWindow()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
        }
        #endregion

        #region * Window Event Handler
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            txtApprove.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
            txtCashTax.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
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
                        btnApprove.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The total is formatted with the current culture, matching the double.Parse in
            // CalTax.
            txtApprove.Text = m_dApproveTotal.ToString();

            CalTax();
        }
        #endregion

        #region * Private Method
        /// <summary>
        /// If no radio button is checked, m_iApproveType keeps its previous value.
        /// </summary>
        private void SetValue()
        {
            
            if (rdoBranch1.IsChecked == true)
            {
                m_iApproveType = 1;
            }
            else if (rdoBranch2.IsChecked == true)
            {
                m_iApproveType = 2;
            }
            else if (rdoBranch3.IsChecked == true)
            {
                m_iApproveType = 3;
            }

            m_dVat = double.Parse(txtCashTax.Text.ToString());
        }

        /// <summary>
        /// Treats the amount as tax-inclusive at 10%: the base is amount / 1.1, rounded to 5 places
        /// so a quotient a hair below a whole number is not floored one unit low. OptTaxRoundType 0
        /// floors, 1 rounds half away from zero, and 2 takes the ceiling. For example, 10000 gives
        /// 9090.90909, so the base is 9090 and the tax 910 when floored, or 9091 and 909 with the
        /// ceiling. Any other type leaves the base at 0, so the tax equals the whole amount.
        /// </summary>
        private void CalTax()
        {
            double dAmount = 0.0;
            double dMach = 0.0;
            double dTax = 0.0;

            dAmount = double.Parse(txtApprove.Text);

            switch (GVar.ConfigDB.OptTaxRoundType)
            {
                case 0:
                    dMach = Math.Floor(Math.Round(dAmount / 1.1, 5));
                    break;
                case 1:
                    dMach = Math.Round(Math.Round(dAmount / 1.1, 5), MidpointRounding.AwayFromZero);
                    break;
                case 2:
                    dMach = Math.Ceiling(Math.Round(dAmount / 1.1, 5));
                    break;
                default:
                    break;
            }


            dTax = dAmount - dMach;

            txtCashTax.Text = dTax.ToString();
        }

        private void CalNoTax()
        {
            txtCashTax.Text = "0";
        }
        #endregion

        #region * Event Handler
        private void btnApprove_Click(object sender, RoutedEventArgs e)
        {
            SetValue();
            this.DialogResult = true;
        }

        private void btnCashTaxType1_Click(object sender, RoutedEventArgs e)
        {
            CalTax();
        }

        private void btnCashTaxType2_Click(object sender, RoutedEventArgs e)
        {
            CalNoTax();
        }
        #endregion


    }
}
