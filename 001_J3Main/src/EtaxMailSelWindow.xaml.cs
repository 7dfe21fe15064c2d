/*
 * Loads a customer's primary and secondary tax-invoice contacts (name, mobile number, email) by
 * customer code, lets the user edit them or pick them from a contact finder, and returns the ones
 * chosen. The caller sets Code before showing the window. On load, the window queries the customer
 * row and fills the fields, and it closes if the code does not parse, the query returns null or no
 * row comes back. Saving validates each checked contact and copies it into private fields with a
 * flag, which the caller reads through the R_ properties after a true result.
 */
using MjLib;
using System.Linq;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Data;
using MjWpfControls;
using J3Main.BaseClasses;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// EtaxMailSelWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EtaxMailSelWindow : Window
    {
        /// <summary>
        /// Defaults to "-1", which parses as a number, so the query still runs with code -1 if the
        /// caller never sets it.
        /// </summary>
        public string Code { get; set; }        // 업체 코드
        IConfigManager m_cfgForm;
        /// <summary>
        /// Holds the result of LoadDataTable; only RefreshData reads it, and only its first row.
        /// </summary>
        DataTable m_dtTable;

        string m_tax_charge_name;
        string m_tax_charge_hpno;
        string m_tax_charge_email;
        /// <summary>
        /// Becomes true only after a save with the primary box checked and the primary fields
        /// valid.
        /// </summary>
        bool m_bMastYn;

        string m_tax_charge_name2;
        string m_tax_charge_hpno2;
        string m_tax_charge_email2;
        bool m_bDetYn;

        public string R_tax_charge_name
        {
            get { return m_tax_charge_name; }
        }

        public string R_tax_charge_hpno
        {
            get { return m_tax_charge_hpno; }
        }

        public string R_tax_charge_email
        {
            get { return m_tax_charge_email; }
        }

        public bool R_bMastYn
        {
            get { return m_bMastYn; }
        }

        public string R_tax_charge_name2
        {
            get { return m_tax_charge_name2; }
        }

        public string R_tax_charge_hpno2
        {
            get { return m_tax_charge_hpno2; }
        }

        public string R_tax_charge_email2
        {
            get { return m_tax_charge_email2; }
        }

        public bool R_bDetYn
        {
            get { return m_bDetYn; }
        }

        public EtaxMailSelWindow()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);

            // Empty strings and false flags are what the caller gets back for any contact that was
            // not applied.
            Code = "-1";
            m_tax_charge_name = "";
            m_tax_charge_hpno = "";
            m_tax_charge_email = "";
            m_bMastYn = false;

            m_tax_charge_name2 = "";
            m_tax_charge_hpno2 = "";
            m_tax_charge_email2 = "";
            m_bDetYn = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close(); return;
            }

            // The order matters: common setup first, then the query, then filling the fields from
            // it, and a failure at any step closes the window.
            if (LoadDataTable(Code) == false)
            {
                Close(); return;
            }

            if (RefreshData() == false)
            {
                Close(); return;
            }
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
                    // Only a bare F2 triggers save; F2 with Ctrl, Shift or Alt falls through
                    // unhandled.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave); e.Handled = true;
                    }
                    break;
            }
        }

        bool LoadDataTable(string _code)
        {
            int code;
            // Parsing to int means only the numeric value reaches the query text; for example,
            // "12" produces "... where a.code = 12".
            if (int.TryParse(_code, out code) == false) return false;

            string strQuery = string.Empty;
            strQuery = "";
            strQuery += "select";
            strQuery += " a.tax_charge_name, a.tax_charge_hpno, a.tax_charge_email,";
            strQuery += " a.tax_charge_name2, a.tax_charge_hpno2, a.tax_charge_email2 ";
            strQuery += " from customers as a where a.code = " + code.ToString();

            m_dtTable = GVar.Db.GetDataTable(strQuery, isRetry: true);
            // A null table signals a failed query, so the window closes.
            if (m_dtTable == null) return false;

            return true;
        }

        bool RefreshData()
        {
            // An empty result fails here, so the window closes without reading Rows[0].
            if (m_dtTable.Rows.Count == 0) return false;
            DataRow drCurrent = m_dtTable.Rows[0];

            // A DBNull column turns into an empty string through ToString, so the field shows
            // blank and later fails the empty check if that contact is applied.
            txtTaxbillChargeName.Text = drCurrent["tax_charge_name"].ToString();
            txtTaxbillChargeHpno.Text = drCurrent["tax_charge_hpno"].ToString();
            taxBillChargeEmail.address = drCurrent["tax_charge_email"].ToString();

            txtTaxbillChargeName2.Text = drCurrent["tax_charge_name2"].ToString();
            txtTaxbillChargeHpno2.Text = drCurrent["tax_charge_hpno2"].ToString();
            taxBillChargeEmail2.address = drCurrent["tax_charge_email2"].ToString();

            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (chkEtaxMast.IsChecked == false && chkEtaxDet.IsChecked == false)
            {
                MessageBox.Show("주담당자 또는 부담당자 적용이 모두 선택되어 있지 않습니다.", "확인");
                return;
            }

            // The primary contact is validated and copied before the secondary one. If the
            // secondary check then fails, the primary values and flag are already stored, but the
            // dialog stays open and a later save overwrites them.
            if (chkEtaxMast.IsChecked == true)
            {
                if (Etax_Validation_M() == false) return;

                m_tax_charge_name = txtTaxbillChargeName.Text;
                m_tax_charge_hpno = txtTaxbillChargeHpno.Text;
                m_tax_charge_email = taxBillChargeEmail.address;
                m_bMastYn = true;
            }

            if (chkEtaxDet.IsChecked == true)
            {
                if (Etax_Validation_D() == false) return;

                m_tax_charge_name2 = txtTaxbillChargeName2.Text;
                m_tax_charge_hpno2 = txtTaxbillChargeHpno2.Text;
                m_tax_charge_email2 = taxBillChargeEmail2.address;
                m_bDetYn = true;
            }

            // A true DialogResult is what tells the caller to read the R_ properties.
            DialogResult = true;
            Close();
        }

        private void btnEtaxMast_Click(object sender, RoutedEventArgs e)
        {
            var form_prm = new CustomerContactFindWindow.Params("");
            // Code parses here because the window would have closed on load if TryParse had
            // failed.
            form_prm.Ccode = int.Parse(Code);

            IFindBox finder = new DbObject.CustomerContactTable.DataFind();
            // A null row means the finder returned nothing, and the typed fields stay as they
            // were. The finder's name, tax_hpno and tax_email columns fill the primary contact.
            DataRow findRow = DbObject.TableBase.ShowFindWindow(finder, form_prm, Window.GetWindow(this));
            if (findRow != null)
            {
                txtTaxbillChargeName.Text = findRow["name"].ToString();
                txtTaxbillChargeHpno.Text = findRow["tax_hpno"].ToString();
                taxBillChargeEmail.address = findRow["tax_email"].ToString();
            }
        }

        private void btnEtaxDet_Click(object sender, RoutedEventArgs e)
        {
            var form_prm = new CustomerContactFindWindow.Params("");
            form_prm.Ccode = int.Parse(Code);

            // Same lookup as for the primary contact, but it fills the secondary fields.
            IFindBox finder = new DbObject.CustomerContactTable.DataFind();
            DataRow findRow = DbObject.TableBase.ShowFindWindow(finder, form_prm, Window.GetWindow(this));
            if (findRow != null)
            {
                txtTaxbillChargeName2.Text = findRow["name"].ToString();
                txtTaxbillChargeHpno2.Text = findRow["tax_hpno"].ToString();
                taxBillChargeEmail2.address = findRow["tax_email"].ToString();
            }
        }

        /// <summary>
        /// The checks run in order: name, mobile number, email presence, then email format. The
        /// first failure shows a message, focuses that field and returns false. Name and number are
        /// only checked against an exact empty string, so whitespace passes.
        /// </summary>
        bool Etax_Validation_M()
        {
            if (txtTaxbillChargeName.Text == "")
            {
                MessageBox.Show("주 담당자명이 입력되어 있지 않습니다.", "확인");
                txtTaxbillChargeName.Focus();
                return false;
            }

            if (txtTaxbillChargeHpno.Text == "")
            {
                MessageBox.Show("주 담당자 핸드폰번호가 입력되어 있지 않습니다.", "확인");
                txtTaxbillChargeHpno.Focus();
                return false;
            }

            if (taxBillChargeEmail.address == "")
            {
                MessageBox.Show("주 담당자 이메일이 입력되어 있지 않습니다.", "확인");
                taxBillChargeEmail.Focus();
                return false;
            }

            if (DataVerify.IsValidEmail(taxBillChargeEmail.address) == false)
            {
                MessageBox.Show("주 담당자 이메일이 형식이 잘못되었습니다.", "확인");
                taxBillChargeEmail.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors Etax_Validation_M over the secondary contact's controls.
        /// </summary>
        bool Etax_Validation_D()
        {
            if (txtTaxbillChargeName2.Text == "")
            {
                MessageBox.Show("부 담당자명이 입력되어 있지 않습니다.", "확인");
                txtTaxbillChargeName2.Focus();
                return false;
            }

            if (txtTaxbillChargeHpno2.Text == "")
            {
                MessageBox.Show("부 담당자 핸드폰번호가 입력되어 있지 않습니다.", "확인");
                txtTaxbillChargeHpno2.Focus();
                return false;
            }

            if (taxBillChargeEmail2.address == "")
            {
                MessageBox.Show("부 담당자 이메일이 입력되어 있지 않습니다.", "확인");
                taxBillChargeEmail2.Focus();
                return false;
            }

            if (DataVerify.IsValidEmail(taxBillChargeEmail2.address) == false)
            {
                MessageBox.Show("부 담당자 이메일이 형식이 잘못되었습니다.", "확인");
                taxBillChargeEmail2.Focus();
                return false;
            }

            return true;
        }
    }
}
