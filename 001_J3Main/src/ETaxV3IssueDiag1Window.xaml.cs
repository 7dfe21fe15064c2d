/*
 * Lets the user choose how an electronic tax document is issued and hands the choice back through
 * public properties. With the first radio button checked, it sets type 0 and closes with a true
 * result. Otherwise it opens a second dialog, but only when the caller has set the count to
 * exactly 1, and copies that dialog's approval, date and reason values back with type 1. The
 * caller should read these properties only after ShowDialog returns true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// ETaxV3IssueDiag1Window.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ETaxV3IssueDiag1Window : Window
    {
        public int m_iEtaxType { get; set; }
        /// <summary>
        /// The caller sets this before showing the dialog; any value other than 1, including the
        /// default 0, blocks the second mode and keeps this dialog open.
        /// </summary>
        public int m_iEtaxCnt { get; set; }
        public string m_sTaxCngAPPV { get; set; }
        public string m_sTaxCngDate { get; set; }
        public string m_sTaxCngReason { get; set; }

        IConfigManager m_cfgForm;

        public ETaxV3IssueDiag1Window()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                // A failed common load closes the window before the user can pick anything.
                Close(); return;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (rdo1.IsChecked == true)
            {
                m_iEtaxType = 0;
                DialogResult = true;
            }
            else
            {
                if (m_iEtaxCnt == 1)
                {
                    var form = new ETaxV3IssueDiag2Window();
                    // The second dialog is owned by this dialog's owner rather than by this
                    // dialog.
                    form.Owner = this.Owner;
                    bool? bView = form.ShowDialog();

                    // If the second dialog is cancelled, no property changes and this dialog stays
                    // open for another choice.
                    if (bView == true)
                    {
                        m_iEtaxType = 1;
                        
                        m_sTaxCngAPPV = form.m_sTaxCngAPPV;
                        m_sTaxCngDate = form.m_sTaxCngDate;
                        m_sTaxCngReason = form.m_sTaxCngReason;
                        DialogResult = true;
                    }
                }
                else
                {
                    MessageBox.Show("수정세금계산서는 한번에 1건씩만 처리가능합니다.", "확인");
                }
            }
        }
    }
}
