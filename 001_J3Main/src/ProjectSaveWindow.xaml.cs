/*
 * Edits one project together with its customer link and its first begin balance, loaded as one
 * joined row so all fields sit in a single DataRow. RefreshData and AssignData move that row to
 * and from the controls. The customer is kept outside the row, through fbCustomer, CCode and the
 * ccode arguments of the insert and update calls. In ADDNEW mode with the continue box ticked,
 * each save resets the form to a fresh row and the window stays open. CallerHandler can therefore
 * be called several times before the window closes.
 */
using System.Data.Common;
using System.Collections.Generic;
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
    /// 프로젝트 등록/수정 (constrt, 거래처 연결 customer_x_constrt, 기초잔액 constrt_begin_balance).
    /// CCode 는 프로젝트의 거래처 : 부른 화면이 넘기고, 저장하면 고른 거래처로 바뀐다. 저장할 때마다 CallerHandler 로 알린다.
    /// </summary>
    public partial class ProjectSaveWindow : Window
    {
        private ProjectTable m_dbObject;
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        public string Code { get; set; }
        public string CCode { get; set; }
        /// <summary>
        /// Set by the caller; it shows the continue-save box only in ADDNEW mode.
        /// </summary>
        public bool IsShowContinue { private get; set; }
        /// <summary>
        /// Called after every successful save with the saved code and mode.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }

        public ProjectSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new ProjectTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The default used for ADDNEW; an EDIT caller sets the real code before showing the
            // window.
            Code = "-1";
            CCode = string.Empty;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failed LoadDataTable (non-numeric Code, failed query, or no row in EDIT) closes
            // the window.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm) || !LoadDataTable())
            {
                Close();
                return;
            }

            Title += (m_saveMode == SaveMode.ADDNEW) ? " - 『신규등록』" : " - 『수정』";
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
                chkContinueSave.Visibility = Visibility.Visible;

            RefreshData();
            int ccode;
            // The customer box is filled only when CCode is a positive number; the empty default
            // leaves it blank.
            if (int.TryParse(CCode, out ccode) && ccode > 0)
                fbCustomer.FindNameByCode(CCode, GVar.Db);
            txtConstName.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth("ProjectManageUC", AuthorityType.INPUT, false, true, true))
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowHelper.ConfirmClosing(this, m_dtTable, AssignData, e);
            if (e.Cancel) return;

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SaveWindowHelper.SaveKey(e, btnSave);
        }

        // 프로젝트와 그 거래처의 최초 기초잔액(yyyymm 0)
        private bool LoadDataTable()
        {
            int code, ccode;
            if (!int.TryParse(Code, out code))
                return false;

            // Only the balance row with yyyymm 0 is joined. A project without its customer link or
            // without that balance row is not found.
            string sql = "SELECT g.*, f.begin_arrear, f.begin_recvbl"
                + " FROM (constrt AS g INNER JOIN customer_x_constrt AS cg ON g.code = cg.gcode)"
                + " INNER JOIN constrt_begin_balance AS f ON (cg.ccode = f.ccode AND g.code = f.gcode)"
                + " WHERE f.yyyymm = 0 AND g.code = @code";
            var ps = new List<DbParameter> { GVar.Db.CreateDbParameter("@code", code) };
            // When CCode is numeric the row is limited to that customer; the empty default leaves
            // the query unfiltered by customer.
            if (int.TryParse(CCode, out ccode))
            {
                sql += " AND cg.ccode = @ccode";
                ps.Add(GVar.Db.CreateDbParameter("@ccode", ccode));
            }

            // Even with no matching row, the result carries the joined columns, which NewRow needs
            // for a new project.
            m_dtTable = GVar.Db.GetDataTable(sql, ps.ToArray(), false);
            if (m_dtTable == null)
                return false;

            // An edit needs a row; a new project replaces whatever was read with a fresh row.
            if (m_saveMode == SaveMode.EDIT)
                return m_dtTable.Rows.Count > 0;

            NewRow();
            return true;
        }

        private void NewRow()
        {
            // Clearing first keeps the new row at index 0, where RefreshData and AssignData look.
            // The continue-save loop relies on this as well.
            m_dtTable.Rows.Clear();
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["start_date"] = DateTime.Today;
            row["charge_code"] = GVar.LoginUser.UserCode;
            // AcceptChanges makes the defaults (today's start date and the login user in charge)
            // the unchanged state, so only later edits make the row modified.
            row.AcceptChanges();
        }

        private void RefreshData()
        {
            DataRow row = m_dtTable.Rows[0];
            txtConstName.Text = row["const_name"].ToString();
            // DBNull dates are shown as an empty date box instead of being passed to the editor.
            dtpStartDate.EditValue = (row["start_date"] == DBNull.Value) ? null : row["start_date"];
            dtpCompleteDate.EditValue = (row["complete_date"] == DBNull.Value) ? null : row["complete_date"];
            fbCharge.FindNameByCode(row["charge_code"].ToString(), GVar.Db);
            txtCustChargeName.Text = row["cust_charge_name"].ToString();
            txtHpno.Text = row["hpno"].ToString();
            txtFaxno.Text = row["faxno"].ToString();
            txtBeginArrear.Text = row["begin_arrear"].ToString();
            txtBeginRecvbl.Text = row["begin_recvbl"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            chkHidden.IsChecked = Convert.ToBoolean(row["hidden"]);
        }

        private void AssignData()
        {
            DataRow row = m_dtTable.Rows[0];
            TableBase.ChangedAssign(row, "const_name", txtConstName.Text);
            TableBase.ChangedAssign(row, "start_date", dtpStartDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "complete_date", dtpCompleteDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "charge_code", fbCharge.GetCodeToInt());
            TableBase.ChangedAssign(row, "cust_charge_name", txtCustChargeName.Text);
            TableBase.ChangedAssign(row, "hpno", txtHpno.Text);
            TableBase.ChangedAssign(row, "faxno", txtFaxno.Text);
            TableBase.ChangedAssign(row, "begin_arrear", txtBeginArrear.Value);
            TableBase.ChangedAssign(row, "begin_recvbl", txtBeginRecvbl.Value);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHidden.IsChecked == true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!btnSave.IsFocused) btnSave.Focus();

            // The customer is checked separately because it is not part of the row, and it must be
            // a positive code.
            int ccode = fbCustomer.GetCodeToInt();
            if (ccode <= 0)
            {
                MsgBox.ShowExclamation("거래처를 선택하세요.", "");
                fbCustomer.Focus();
                return;
            }
            // The start date is required and is checked on the control, before AssignData.
            if (dtpStartDate.GetSelectedDateDbNull() == DBNull.Value)
            {
                MsgBox.ShowExclamation("시작일을 입력하세요.", "");
                return;
            }

            AssignData();
            DataRow row = m_dtTable.Rows[0];
            int oldCcode;
            // 거래처만 바꾼 수정도 저장할 수정으로 친다
            if (int.TryParse(CCode, out oldCcode) && oldCcode != ccode && row.RowState == DataRowState.Unchanged)
                row.SetModified();
            if (!SaveWindowHelper.IsValid(this, m_dbObject, m_saveMode, row)) return;

            // Insert takes the login office and the customer. Update takes the new and the
            // previous customer; the previous one is 0 when CCode was not numeric.
            bool saved = (m_saveMode == SaveMode.ADDNEW)
                ? m_dbObject.DBInsert(row, GVar.LoginUser.OfficeCode, ccode, true)
                : m_dbObject.DBUpdate(row, ccode, oldCcode, true);
            if (!saved)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            Code = row["code"].ToString();
            // CCode becomes the saved customer, so a later save compares against it.
            CCode = ccode.ToString();
            // Marks the saved values as unchanged, so closing right after a save does not treat
            // them as pending edits.
            row.AcceptChanges();
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            // The caller is told about every save, including those made while continuing.
            if (CallerHandler != null) CallerHandler(Code, m_saveMode);

            // Continue-save resets the row and the fields but leaves the customer box, Code and
            // the mode as they are, so the next project starts with the same customer.
            if (chkContinueSave.Visibility == Visibility.Visible && chkContinueSave.IsChecked == true)
            {
                NewRow();
                RefreshData();
                txtConstName.Focus();
            }
            else
            {
                // Otherwise, setting DialogResult closes the window with true.
                DialogResult = true;
            }
        }
    }
}
