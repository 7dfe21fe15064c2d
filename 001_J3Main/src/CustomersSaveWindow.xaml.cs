/*
 * Adds or edits one customer row through a dialog, with a single DataTable row as the only state
 * shared between the controls and the database. The constructor fixes the save mode and sets
 * defaults. On load the table is filled for Code, and in add mode its rows are replaced by a
 * seeded new row. RefreshData copies row 0 into the controls and AssignData copies them back. The
 * save button assigns, saves and records the code, then either reseeds the form for continuous
 * entry or closes with a dialog result. Closing passes the table and AssignData to a confirmation
 * helper before the window config is saved.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 거래처 등록/수정 (customers). 새 거래처의 구분은 부른 화면의 BizType(매입/매출, 그 외는 매입매출)을 따르고,
    /// 부가세 구분은 거래처관리 설정(거래처관리설정_VAT구분)을 따른다.
    /// 연속입력으로 저장할 때만 CallerHandler 로 알리고, 닫으며 저장하면 DialogResult 로 알린다.
    /// </summary>
    public partial class CustomersSaveWindow : Window
    {
        /// <summary>
        /// Table object for customers, used to load, seed new rows, issue a new code1 and save.
        /// </summary>
        private CustomersTable m_dbObject;
        /// <summary>
        /// Only Rows[0] is ever read or written, and in add mode NewRow clears the table first so
        /// row 0 is the new customer.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Chooses the title suffix and whether a new row is built, and is passed to Save and to
        /// CallerHandler.
        /// </summary>
        private SaveMode m_saveMode;

        /// <summary>
        /// Key passed to LoadDataTable; after each successful save it is overwritten with the saved
        /// row's code column.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Only has an effect in add mode, where it decides whether the continuous-save checkbox is
        /// shown.
        /// </summary>
        public bool IsShowContinue { private get; set; }
        /// <summary>
        /// Only BUY and SALE are copied into a new row; any other value, including the BOTH
        /// default, gives BOTH.
        /// </summary>
        public BizMode BizType { get; set; }
        /// <summary>새 거래처의 사업장 (0 : 로그인 사업장)</summary>
        public int Ocode { get; set; }
        /// <summary>새 거래처의 상호로 미리 넣을 글 (검색어)</summary>
        public string AddNewDefaultText { private get; set; }
        /// <summary>새 거래처의 상호 (AddNewDefaultText 보다 먼저)</summary>
        public string comp_name { get; set; }
        /// <summary>저장한 거래처 코드, 저장 방식, 이 창의 BizType</summary>
        public Action<string, SaveMode, BizMode> CallerHandler { private get; set; }

        /// <summary>
        /// Code starts at "-1", so unless a caller sets it before the window loads, that value is
        /// what LoadDataTable receives.
        /// </summary>
        public CustomersSaveWindow(SaveMode _saveMode, bool _isShowContinue = false)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            IsShowContinue = _isShowContinue;
            BizType = BizMode.BOTH;
            m_dbObject = new CustomersTable(GVar.Db);
            // Config keyed by this class's name, read in Loaded and written in Closing.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            Code = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In add mode an empty result is acceptable because NewRow supplies the row, but in
            // edit mode zero rows closes the window.
            m_dbObject.LoadDataTable(out m_dtTable, Code);
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || m_dtTable == null || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0))
            {
                Close();
                return;
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            if (m_saveMode == SaveMode.ADDNEW)
            {
                // The checkbox is made visible only here, and btnSave_Click tests its Visibility
                // before taking the continuous path.
                chkContinueSave.Visibility = IsShowContinue ? Visibility.Visible : Visibility.Collapsed;
                // comp_name wins over AddNewDefaultText, and when both are null NewRow writes an
                // empty string.
                NewRow(comp_name ?? AddNewDefaultText);
            }
            RefreshData();
            txtCompName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The check uses the customer management screen's INPUT right rather than this
            // window's name, and a refusal closes the window after it has rendered.
            if (!GVar.Auth.CheckAuth("CustomersManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If the helper sets e.Cancel, the window stays open and the layout config below is
            // not saved.
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        private void NewRow(string _compName)
        {
            // Clearing first keeps exactly one row, so RefreshData and AssignData can rely on
            // Rows[0].
            m_dtTable.Rows.Clear();
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["code1"] = m_dbObject.GetNewCode1();
            row["comp_name"] = _compName ?? string.Empty;
            row["biztype"] = (BizType == BizMode.BUY || BizType == BizMode.SALE) ? (int)BizType : (int)BizMode.BOTH;
            // An Ocode of 0 or less falls back to the logged-in user's office.
            row["ocode"] = (Ocode > 0) ? Ocode : GVar.LoginUser.OfficeCode;
            // The VAT option is read from the customer management screen's config, defaulting to
            // "1", and converted by VatTypeOfOption.
            row["vattype"] = VatTypeOfOption(GMod.GetUserConfig("CustomersManageUC", BizConfigLocation.UserConfig).GetValue("거래처관리설정_VAT구분", "1"));
            // AcceptChanges marks the row Unchanged, so these seeded defaults become its original
            // values and only later edits differ from them.
            row.AcceptChanges();
        }

        /// <summary>
        /// Combobox indexes are taken directly from the stored integers, so biztype 1 selects the
        /// second item and vattype 0 the first.
        /// </summary>
        private void RefreshData()
        {
            DataRow row = m_dtTable.Rows[0];
            txtCode1.Text = row["code1"].ToString();
            txtCompName.Text = row["comp_name"].ToString();
            txtCompAlias.Text = row["comp_alias"].ToString();
            cmbBiztype.SelectedIndex = Convert.ToInt32(row["biztype"]);
            txtCeoName.Text = row["ceo_name"].ToString();
            txtCompSn.Text = row["comp_sn"].ToString();
            txtTelno.Text = row["telno"].ToString();
            txtHpno.Text = row["hpno"].ToString();
            txtFaxno.Text = row["faxno"].ToString();
            txtEmail.Text = row["email"].ToString();
            txtZipcode.Text = row["zipcode"].ToString();
            txtAddrM.Text = row["addr_m"].ToString();
            txtAddrD.Text = row["addr_d"].ToString();
            cmbVattype.SelectedIndex = Convert.ToInt32(row["vattype"]);
            txtRemarks.Text = row["remarks"].ToString();
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
            txtBizStatus.Text = row["biz_status"].ToString();
            txtBizItem.Text = row["biz_item"].ToString();
            txtSubCompSn.Text = row["sub_comp_sn"].ToString();
            txtTaxChargeName.Text = row["tax_charge_name"].ToString();
            txtTaxChargeHpno.Text = row["tax_charge_hpno"].ToString();
            txtTaxChargeEmail.Text = row["tax_charge_email"].ToString();
        }

        /// <summary>
        /// 거래처관리 설정의 VAT 구분(1 별도, 2 포함, 3 면세, 4 영세)을 vattype 으로 (FnPrice : 0 계산안함, 1 포함, 2 별도, 3 영세)
        /// </summary>
        private static int VatTypeOfOption(string _optionTag)
        {
            // A tag other than "1", "2" or "4", such as "3", gives NO_TAX.
            switch (_optionTag)
            {
                case "1": return (int)TaxCalculateType.TAX_ADD;
                case "2": return (int)TaxCalculateType.TAX_FREE;
                case "4": return (int)TaxCalculateType.TAX_FREE_ZERO;
                default: return (int)TaxCalculateType.NO_TAX;
            }
        }

        /// <summary>
        /// Every control is written back through ChangedAssign into row 0, which is the same row
        /// used by Save and by the closing confirmation.
        /// </summary>
        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            TableBase.ChangedAssign(row, "code1", txtCode1.Text);
            TableBase.ChangedAssign(row, "comp_name", txtCompName.Text);
            // 약칭을 비우면 상호를 쓴다 (목록과 전표는 약칭을 보인다)
            TableBase.ChangedAssign(row, "comp_alias", (txtCompAlias.Text == string.Empty) ? txtCompName.Text : txtCompAlias.Text);
            TableBase.ChangedAssign(row, "biztype", cmbBiztype.SelectedIndex);
            TableBase.ChangedAssign(row, "ceo_name", txtCeoName.Text);
            TableBase.ChangedAssign(row, "comp_sn", txtCompSn.Text);
            TableBase.ChangedAssign(row, "telno", txtTelno.Text);
            TableBase.ChangedAssign(row, "hpno", txtHpno.Text);
            TableBase.ChangedAssign(row, "faxno", txtFaxno.Text);
            TableBase.ChangedAssign(row, "email", txtEmail.Text);
            TableBase.ChangedAssign(row, "zipcode", txtZipcode.Text);
            TableBase.ChangedAssign(row, "addr_m", txtAddrM.Text);
            TableBase.ChangedAssign(row, "addr_d", txtAddrD.Text);
            // With no item selected SelectedIndex is -1, so vattype is left at its previous value
            // instead.
            if (cmbVattype.SelectedIndex >= 0) TableBase.ChangedAssign(row, "vattype", cmbVattype.SelectedIndex);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            // A null (indeterminate) checkbox is stored as false.
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
            TableBase.ChangedAssign(row, "biz_status", txtBizStatus.Text);
            TableBase.ChangedAssign(row, "biz_item", txtBizItem.Text);
            TableBase.ChangedAssign(row, "sub_comp_sn", txtSubCompSn.Text);
            TableBase.ChangedAssign(row, "tax_charge_name", txtTaxChargeName.Text);
            TableBase.ChangedAssign(row, "tax_charge_hpno", txtTaxChargeHpno.Text);
            TableBase.ChangedAssign(row, "tax_charge_email", txtTaxChargeEmail.Text);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            // When Save fails the window stays as it is, with Code and the controls unchanged.
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;

            Code = row["code"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

            if (chkContinueSave.Visibility == Visibility.Visible && chkContinueSave.IsChecked == true)
            {
                // Only the continuous path notifies the caller. NewRow(null) then starts the next
                // customer with an empty name rather than the original default text.
                if (CallerHandler != null) CallerHandler(Code, m_saveMode, BizType);
                NewRow(null);
                RefreshData();
                txtCompName.Focus();
            }
            else
            {
                // Setting DialogResult closes the modal window, which raises Closing and its
                // confirmation again.
                DialogResult = true;
            }
        }
    }
}
