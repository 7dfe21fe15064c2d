/*
 * Edits one contact person of the customer given in Ccode, identified by Seq. Loaded reads the row
 * into a single-row DataTable, or for a new entry adds a fresh row stamped with the customer code,
 * and then copies its fields into text boxes through the paired FIELDS and m_textBoxes arrays.
 * Saving and the unsaved-changes check on closing both write the boxes back through AssignData. A
 * successful save returns the stored seq in Seq.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 거래처 직원(연락처) 등록/수정 (customer_contact). 거래처 Ccode 의 직원을 순번 Seq 로 다룬다.
    /// 새로 저장하면 Seq 에 새 순번이 들어간다.
    /// </summary>
    public partial class CustomerContactSaveWindow : Window
    {
        private CustomerContactTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;
        private TextBox[] m_textBoxes;
        /// <summary>
        /// Column names in the same order as m_textBoxes. The two arrays are paired by index, so
        /// they must keep the same length and order.
        /// </summary>
        private static readonly string[] FIELDS = { "name", "dept_nm", "title", "duty", "telno", "hpno", "faxno", "email", "tax_hpno", "tax_email" };

        public string Ccode { get; set; }
        public string Seq { get; set; }

        public CustomerContactSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new CustomerContactTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_textBoxes = new TextBox[] { txtName, txtDeptNm, txtTitle, txtDuty, txtTelno, txtHpno, txtFaxno, txtEmail, txtTaxHpno, txtTaxEmail };
            // Default for a new entry. Callers set Ccode, and Seq for an edit, before showing the
            // window.
            Seq = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            m_dtTable = m_dbObject.GetDataTable(Seq, Ccode);
            // An edit needs an existing row, while a new entry only needs the query itself to
            // succeed.
            if (m_dtTable == null || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0))
            {
                Close();
                return;
            }

            if (m_saveMode == SaveMode.ADDNEW)
            {
                DataRow newRow = m_dbObject.GetNewRow(m_dtTable);
                newRow["ccode"] = int.Parse(Ccode);
                // Accepting changes makes the preset ccode part of the row's original state, so
                // that value alone does not count as an unsaved edit.
                newRow.AcceptChanges();
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            for (int i = 0; i < FIELDS.Length; i++)
                m_textBoxes[i].Text = m_dtTable.Rows[0][FIELDS[i]].ToString();
            txtName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Entry rights are checked against the customer management screen's name, not this
            // window's.
            if (!GVar.Auth.CheckAuth("CustomersManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The confirmation may cancel the close. The common closing work runs only when it
            // does not.
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        private void AssignData()
        {
            for (int i = 0; i < FIELDS.Length; i++)
                TableBase.ChangedAssign(m_dtTable.Rows[0], FIELDS[i], m_textBoxes[i].Text);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!btnSave.IsFocused) btnSave.Focus();

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            if (!SaveWindowHelper.Save(this, m_dbObject, m_saveMode, row)) return;

            // Read back from the saved row so the caller gets the seq assigned when the row was
            // inserted.
            Seq = row["seq"].ToString();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            DialogResult = true;
        }
    }
}
