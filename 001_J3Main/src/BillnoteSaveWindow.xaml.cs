/*
 * Shows a dialog that creates or edits a single row of the billnote table: the caller constructs
 * it with a save mode, sets Code, the biz and input modes and the optional default company, then
 * shows it. On load it fills the combo boxes, loads or creates the row in m_dtTable and copies the
 * row into the controls. On save it copies the controls back into the row, validates it, inserts
 * or updates it, and reports the saved code to CallerHandler. Rows[0] of m_dtTable is the single
 * working row that every method shares. On a new entry the window can either close or reset for
 * another entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;

using MjLib.DB;
using DevExpress.Xpf.Core;

using MjLib;

using J3Main.Modules;
using J3Main.DbObject;


namespace J3Main
{
    /// <summary>
    /// 어음 저장창 
    /// </summary>
    public partial class BillnoteSaveWindow : Window
    {
        #region Constructor

        public BillnoteSaveWindow(SaveMode _saveMode)
        {
            // The controls must exist before the lines below and the Loaded handler use them.
            this.InitializeComponent();

            m_saveMode = _saveMode;

            m_dbObject = new BillnoteTable(GVar.Db);
            
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

            // "-1" is the code LoadDataTable receives in ADDNEW mode, before GetNewRow adds the
            // working row. For EDIT the caller must set Code after construction and before the
            // window loads, because Window_Loaded reads this.Code.
            this.Code = "-1";
            
            this.m_ccode = 0;
            this.m_ccode_name = "";
        }

        #endregion

        #region Control events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before any data is touched.
            if (false == GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // Any BizMode other than BUY or SALE keeps the XAML label texts.
            switch (m_BizMode)
            {
                case BizMode.BUY:
                    labCCode.Content = "지급업체"; 
                    labDealdate.Content = "지급일자";
                    break;

                case BizMode.SALE:
                    labCCode.Content = "수령업체"; 
                    labDealdate.Content = "수령일자";
                    break;
            }

            ControlsUtil.SetDocumentPanelBackground(basePnl, m_BizMode, true);

            // The combo boxes are filled before the row is created, because the ADDNEW defaults
            // below take their first selected values.
            FillComboBoxUtil.Fill(cmbBillpart, BillnoteTable.GetFillComboBoxData12 (), FillComboBoxUtil.TopItemType.NONE, null);  //구분
            FillComboBoxUtil.Fill(cmbBilltype, BillnoteTable.GetFillComboBoxData13(), FillComboBoxUtil.TopItemType.NONE, null);  //종류
            FillComboBoxUtil.Fill(cmbBillstat, BillnoteTable.GetFillComboBoxData14(), FillComboBoxUtil.TopItemType.NONE, null);  //상태
            FillComboBoxUtil.Fill(cmbBankcode, BankTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE, null);        //은행코드
            
            #region 피검색자 파라미터

            // Both company finders share one params object, so they search the same office and biz
            // mode.
            CustomersFindWindow.Params parms = new CustomersFindWindow.Params("");

            parms.Ocode = GVar.LoginUser.OfficeCode;
            parms.BizMode = m_BizMode;

            this.fbCCode.Parms = parms;
            this.fbCCode2.Parms = parms;

            #endregion

            Set_MaxLength();

            // 테이블 로드
            if (false == LoadDataTable(this.Code))
            {
                Close();
                return;
            }

            // 저장모드
            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    this.Title += " - 『신규등록』";

                    // GetNewRow adds the blank row that becomes Rows[0].
                    m_dbObject.GetNewRow(m_dtTable);

                    // 기본 입력값 넣어줌.
                    m_dtTable.Rows[0]["code"] = "";
                    m_dtTable.Rows[0]["billpart"] = (int)m_BizMode;
                    m_dtTable.Rows[0]["billtype"] = cmbBilltype.SelectedValue;
                    m_dtTable.Rows[0]["billstat"] = cmbBillstat.SelectedValue;
                    m_dtTable.Rows[0]["bankcode"] = cmbBankcode.SelectedValue;

                    // AcceptChanges makes the defaults the row's baseline, so Window_Closing asks
                    // for confirmation only if the user's input leaves the row Modified.
                    m_dtTable.Rows[0].AcceptChanges();
                    break;

                case SaveMode.EDIT:
                    this.Title += " - 『수정』";

                    this.txtCode.IsEnabled = false;
                    this.txtCode.IsReadOnly = true;

                    break;
            }

            // 화면에 로드
            if (false == RefreshData())
            {
                Close();
                return;
            }

            // ContinueSave부분
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue == true)
            {
                chkContinueSave.Visibility = Visibility.Visible;

                // The stored setting is a "True"/"False" string, written by chkContinueSave_Click.
                // A missing key defaults to "False", which leaves the box unchecked.
                if (m_cfgForm.GetValue("chkContinueSave", false.ToString()) == false.ToString())
                {
                    chkContinueSave.IsChecked = false;
                }
                else
                {
                    chkContinueSave.IsChecked = true;
                }
            }
            else
            {
                chkContinueSave.Visibility = Visibility.Collapsed;
            }

            this.txtCode.Focus();
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 저장버튼으로 닫는 경우를 제외
            if (DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0 && AssignData() == true)
            {
                if (m_dtTable.Rows[0].RowState == DataRowState.Modified) 
                {
                    if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No)
                    {
                        // Answering No cancels the close. The common closing step is then skipped
                        // as well.
                        e.Cancel = true;
                        return;
                    }
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Only a bare F2 triggers save; Shift+F2, Ctrl+F2 and the like pass through.
                case Key.F2: if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The input permission is checked after the window is rendered, and the window closes
            // without saving if the check fails.
            if (GVar.Auth.CheckAuth("BillnoteManageUC", AuthorityType.INPUT, false, true, true) == false)
            {
                Close();
                return;
            }
        }


        private void Set_MaxLength()
        {
            // These caps limit only typing in the text boxes; the row values are checked later by
            // IsValidInput.
            txtCode.MaxLength = 20;
            txtPublisher.MaxLength = 30;
            txtBacksign.MaxLength = 50;
            txtRemarks.MaxLength = 100;
            txtOutbigo.MaxLength = 100;
        }


        #endregion

        #region Constant

        private const int CODE_MAX_LENGTH = 4;

        #endregion

        //=========== MEMBERs ==============================================================

        #region Properties

        public string Code { get; set; }
        
        /// <summary>
        /// The getters are private, so callers can only set these.
        /// </summary>
        public bool IsShowContinue { private get; set; }
        public SaveWindowDelegate CallerHandler { private get; set; }

        /// <summary>
        /// A non-zero m_ccode makes RefreshData prefill the first company finder in ADDNEW mode,
        /// with m_ccode_name as its display text.
        /// </summary>
        public int m_ccode { get; set; }
        public string m_ccode_name { get; set; }

        #endregion

        #region Member variables

        /// <summary>
        /// m_dtTable holds at most one row in practice: the loaded row in EDIT, or the GetNewRow
        /// row in ADDNEW.
        /// </summary>
        private BillnoteTable   m_dbObject  = null;
        private DataTable       m_dtTable   = null;

        /// <summary>
        /// The per-user config is keyed by this window's type name; it stores the continue-save
        /// choice.
        /// </summary>
        private IConfigManager  m_cfgForm   = null;

        // 저장모드
        private SaveMode        m_saveMode;

        // 입력모드 ( 전표 / 일반 )
        public BillMode m_InputMode;
        
        // 비지니스 모드 ( 구매 / 판매 )
        public BizMode m_BizMode;

        #endregion


        //=========== metheds ===============================================================

        #region Database

        private Boolean LoadDataTable(string _code)
        {
            string query;
            // The inner joins mean a billnote row is returned only if its creator, updater and
            // ccode all match existing rows. ccode2 is a left join, so ccode2_name can be null.
            query = " SELECT a.*, d.comp_name as ccode_name, e.comp_name as ccode2_name, b.name AS data_creator_name, c.name AS data_updater_name ";
            query += " FROM billnote AS a";
            query += " INNER JOIN employees b ON a.data_creator=b.code ";
            query += " INNER JOIN employees c ON a.data_updater=c.code ";
            query += " INNER JOIN customers d ON a.ccode = d.code "; 
            query += " LEFT JOIN customers e ON a.ccode2 = e.code ";
            // A null code is treated as "", and each apostrophe is doubled, so O'Neil becomes
            // 'O''Neil' inside the literal.
            query += " WHERE a.code= '" + (_code ?? "").Replace("'", "''") + "'";

            // Only a null result counts as failure; an empty table is caught later by RefreshData.
            m_dtTable = GVar.Db.GetDataTable(query, true, false);
            if (m_dtTable == null)
                return false;

            return true;
        }

        private bool RefreshData()
        {
            // Rows[0] is the loaded row in EDIT, or the row from GetNewRow in ADDNEW. An EDIT
            // code that finds no row leaves the table empty, and the window closes.
            if (m_dtTable.Rows.Count == 0)
                return false;
            DataRow row = m_dtTable.Rows[0];

            // In ADDNEW the code and amount boxes are left as they are; ContinueAddNew clears them
            // itself before calling this method.
            if (m_saveMode != SaveMode.ADDNEW)
            {
                txtCode.Text = row["code"].ToString();
            }

            cmbBillpart.SelectedValue = row["billpart"];
            cmbBilltype.SelectedValue = row["billtype"];
            cmbBillstat.SelectedValue = row["billstat"];
            cmbBankcode.SelectedValue = row["bankcode"];

            if (m_saveMode != SaveMode.ADDNEW)
            {
                txtAmount.Text = row["amount"].ToString();
            }

            txtPublisher.Text = row["publisher"].ToString();

            dtpIssuedate .EditValue = GMod.ConvertToDateTime(row["issuedate"]);
            dtpExpiredate.EditValue = GMod.ConvertToDateTime(row["expiredate"]);

            if (m_saveMode != SaveMode.ADDNEW)
            {
                fbCCode.SetTextCode(row["ccode"].ToString(), row["ccode_name"].ToString());
            }
            else
            {
                if (m_ccode != 0)
                {
                    fbCCode.SetTextCode(m_ccode.ToString(), m_ccode_name);
                }
                else
                {
                    // With no default company, the finder is cleared with DBNull for both code and
                    // name.
                    fbCCode.SetTextCode(DBNull.Value, DBNull.Value);
                }
            }

            dtpDealdate.EditValue = GMod.ConvertToDateTime(row["dealdate"]);
            txtBacksign.Text = row["backsign"].ToString();

            if (m_saveMode != SaveMode.ADDNEW)
            {
                fbCCode2.SetTextCode(row["ccode2"].ToString(), row["ccode2_name"].ToString());
            }
            else
            {
                fbCCode2.SetTextCode(DBNull.Value, DBNull.Value);
            }

            dtpOutdate.EditValue = GMod.ConvertToDateTime(row["outdate"]);
            txtOutamount.Text = row["outamount"].ToString();
            txtOutbigo.Text = row["outbigo"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            chkHideData.IsChecked = (bool)row["hidden"];

            // Audit fields exist only for saved rows, so they are filled only when editing.
            if (m_saveMode != SaveMode.ADDNEW)
            {
                txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_created"]);
                txtDataCreatorName.Text = row["data_creator_name"].ToString();
                txtDataCreator.Text = string.Format(" ({0})", row["data_creator"]);

                txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_updated"]);
                txtDataUpdaterName.Text = row["data_updater_name"].ToString();
                txtDataUpdater.Text = string.Format(" ({0})", row["data_updater"]);
            }

            return true;
        }

        private bool AssignData()
        {
            // Callers reach this only after a row has been loaded or created; with an empty table
            // Rows[0] would throw.
            DataRow row = m_dtTable.Rows[0];

            TableBase.ChangedAssign(row, "code", txtCode.Text);
            TableBase.ChangedAssign(row, "ocode", GVar.LoginUser.OfficeCode);

            TableBase.ChangedAssign(row, "billpart", cmbBillpart.SelectedValue);
            TableBase.ChangedAssign(row, "billtype", cmbBilltype.SelectedValue);
            TableBase.ChangedAssign(row, "billstat", cmbBillstat.SelectedValue);
            TableBase.ChangedAssign(row, "bankcode", cmbBankcode.SelectedValue);
            TableBase.ChangedAssign(row, "amount", txtAmount.Value);
            TableBase.ChangedAssign(row, "publisher", txtPublisher.Text);
            TableBase.ChangedAssign(row, "issuedate", dtpIssuedate.EditValue);
            TableBase.ChangedAssign(row, "expiredate", dtpExpiredate.EditValue);
            // An empty finder code is stored as DBNull rather than "".
            if (fbCCode.Code != "") TableBase.ChangedAssign(row, "ccode", fbCCode.Code);
            else TableBase.ChangedAssign(row, "ccode", DBNull.Value);

            TableBase.ChangedAssign(row, "dealdate", dtpDealdate.EditValue);
            TableBase.ChangedAssign(row, "backsign", txtBacksign.Text);
            if (fbCCode2.Code != "") TableBase.ChangedAssign(row, "ccode2", fbCCode2.Code);
            else TableBase.ChangedAssign(row, "ccode2", DBNull.Value);
            TableBase.ChangedAssign(row, "outdate", dtpOutdate.EditValue);
            TableBase.ChangedAssign(row, "outamount", txtOutamount.Value);
            TableBase.ChangedAssign(row, "outbigo", txtOutbigo.Text);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHideData.IsChecked);

            // Every path returns true, so callers' false checks never stop them here.
            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first makes the editor that had focus lose it before its
            // value is read.
            if (btnSave.IsFocused == false) btnSave.Focus();

            // 폼 값들 Assign
            if (AssignData() == false) return;

            // 유효성 체크
            if (IsValid() == false) return;

            bool bResult = false;
            // Any other save mode leaves bResult false, which shows the failure message.
            switch (m_saveMode)
            {
                case SaveMode.ADDNEW: bResult = DbInsert(); break;
                case SaveMode.EDIT: bResult = DbUpdate(); break;
            }

            if (bResult == false)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            // 호출측에 값을 넘김
            if (this.CallerHandler != null)
                this.CallerHandler(this.Code, m_saveMode);

            // 계속등록 체크
            if (chkContinueSave.IsChecked == true && m_saveMode == SaveMode.ADDNEW)
            {
                ContinueAddNew();
            }
            else
            {
                // Setting DialogResult closes the dialog, and Window_Closing skips its
                // unsaved-changes prompt because the value is true.
                DialogResult = true;
            }
        }

        private void ContinueAddNew()
        {
            // Code goes back to "-1" so the next save reports the new row's code, not the previous
            // one.
            Code = "-1";
            
            // The saved row is removed so GetNewRow's fresh row becomes Rows[0] again.
            m_dtTable.Rows.Clear();
            
            // RefreshData skips these two boxes in ADDNEW mode, so they are reset here.
            txtCode.Text = "";
            txtAmount.Text = "0";

            m_dbObject.GetNewRow(m_dtTable);

            // 기본 입력값 넣어줌.
            m_dtTable.Rows[0]["code"] = "";
            m_dtTable.Rows[0]["amount"] = "0";
            m_dtTable.Rows[0]["billpart"] = (int)m_BizMode;
            // The next entry starts with whatever type, status and bank the user last selected,
            // not the first combo items.
            m_dtTable.Rows[0]["billtype"] = cmbBilltype.SelectedValue;
            m_dtTable.Rows[0]["billstat"] = cmbBillstat.SelectedValue;
            m_dtTable.Rows[0]["bankcode"] = cmbBankcode.SelectedValue;

            m_dtTable.Rows[0].AcceptChanges();

            // 화면에 로드
            if (false == RefreshData())
            {
                Close();
                return;
            }
            
            this.txtCode.Focus();
        }


        private Boolean IsValid()
        {
            // On failure the table object supplies a message and a field name. The message is
            // shown only if it is non-empty, and the control bound to that field gets focus if it
            // can take it.
            if (m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]) == false)
            {
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }

                Control invCtrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (invCtrl != null)
                    if (invCtrl.Focusable) invCtrl.Focus();

                return false;
            }

            return true;
        }

        private bool DbInsert()
        {
            // The name columns come from the employee joins, not from billnote, so they are set
            // here only to keep the row complete for display.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            // JeonpyoBill uses InsertRow_Begin and GeneralBill uses InsertRow. Any other input
            // mode skips the insert and still returns true.
            if (m_InputMode == BillMode.JeonpyoBill)
            {
                if (m_dbObject.InsertRow_Begin(m_dtTable.Rows[0], true) == false)
                {
                    return false;
                }
            }
            else if (m_InputMode == BillMode.GeneralBill)
            {
                if (m_dbObject.InsertRow(m_dtTable.Rows[0], true) == false)
                {
                    return false;
                }
            }


            // The code is read back from the row after the insert, so CallerHandler gets the value
            // stored there.
            this.Code = m_dtTable.Rows[0]["code"].ToString();
            return true;
        }

        private bool DbUpdate()
        {
            // Only the updater is stamped; the creator columns keep their loaded values.
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            return m_dbObject.UpdateRow(m_dtTable.Rows[0], true);
        }

        private void chkContinueSave_Click(object sender, RoutedEventArgs e)
        {
            // The choice is saved as the bool? text ("True" or "False"), which Window_Loaded
            // compares on the next open.
            m_cfgForm.SetValue("chkContinueSave", chkContinueSave.IsChecked.ToString());
        }


        #endregion
    }
}
