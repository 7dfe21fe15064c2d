/*
 * Lets the user pick a customer, shows that customer's memo from the customers table and writes
 * the edited memo back to it. The constructor preselects a customer when given a positive code.
 * Afterwards the finder's AfterFind event and ChangeCustomer keep the finder and the memo box in
 * step. Saving reads the code back from the finder rather than from a field, so it targets
 * whichever customer the finder currently shows. Window settings are restored and stored through
 * the shared GMod load and close helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using DevExpress.Xpf.Grid;
using System.Data;
using System.ComponentModel;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using J3Main.Modules;

namespace J3Main
{
	/// <summary>
	/// CustomerMemoWindow.xaml에 대한 상호 작용 논리
	/// </summary>
    public partial class CustomerMemoWindow : Window
    {
	    /// <summary>
	    /// Per-user config keyed by this class's name; GMod reads it in Window_Loaded and writes it
	    /// in Window_Closing.
	    /// </summary>
	    private IConfigManager m_cfgForm;
        public CustomerMemoWindow(int ccode, string cname)
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // A code of zero or less means no customer is preselected, so focus goes to the finder
            // instead of the memo box.
            if (ccode > 0)
            {
                this.fbCustomers.SetTextCode(ccode, cname);
                this.ChangeCustomer(ccode, cname);
                this.txtMemo.Focus();
            }
            else
            {
                fbCustomers.Focus();
            }
        }

        public void ChangeCustomer(int ccode, string cname)
        {
            string strSQL = string.Empty;
            DataRow row = null;
            // Cleared first, so a customer with no matching row shows an empty memo rather than
            // the previous customer's text.
            txtMemo.Text = "";
            // Only exactly zero resets the finder; any other code goes on to the query.
            if (ccode == 0)
            {
                this.fbCustomers.ClearTextAndCode();
                this.fbCustomers.Focus();
                return;
            }
            this.fbCustomers.SetTextCode(ccode, cname);
            strSQL = "SELECT memo";
            strSQL = strSQL + " FROM customers";
            strSQL = strSQL + " WHERE code = " + ccode;

            // A null row leaves the memo box empty.
            row = GVar.Db.GetDataRow(strSQL);
            if (row != null)
            {
                txtMemo.Text = row["memo"].ToString();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strSQL = string.Empty;
            // The code is read from the finder, so a cleared finder blocks the save with a
            // message.
            if (fbCustomers.GetCodeToInt() <= 0)
            {
                MsgBox.ShowExclamation("거래처가 선택되지 않았습니다.", ApplicationDetails.ProductName);
                return;
            }
            
            strSQL = "UPDATE customers";
            // The text is trimmed, then backslashes and single quotes are doubled to fit a
            // single-quoted SQL literal, e.g. O'Neil becomes 'O''Neil'.
            strSQL = strSQL + " SET `memo` = '" + txtMemo.Text.Trim().Replace("\\", "\\\\").Replace("'", "''") + "'";
            strSQL = strSQL + " WHERE code = " + fbCustomers.GetCodeToInt();
            // At least one updated row counts as success; zero rows, such as a code not in the
            // table, shows the failure message.
            if (GVar.Db.ExecuteNonQuery(strSQL) > 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
            }
            else
            {
                FloatMsg.Show(Properties.Resources.MSG_SAVE_FAIL, this);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    {
                        // F2 without modifiers clicks Save, so the key takes the same path as the
                        // button.
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(btnSave);
                            e.Handled = true;
                        }
                        break;
                    }
            }
        }

        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // Only a successful find reloads the memo; a failed find leaves the current text as it
            // is.
            if (succ)
                this.ChangeCustomer(fbCustomers.GetCodeToInt(), fbCustomers.Text);
        }
    }
}
