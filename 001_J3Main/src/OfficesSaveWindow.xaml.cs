/*
 * Lets the user create or edit one office record in the offices table through a single data row
 * that the form reads from and writes back to. Loading fills the category combo, sets input length
 * limits and queries the row by Code, joined with the employee names of its creator and updater.
 * It then prepares a fresh row in add mode and copies the row into the controls through
 * RefreshData. After rendering, the window checks the logged-in user's rights and closes if they
 * are denied. Saving runs AssignData, IsValid, then DbInsert or DbUpdate, notifies CallerHandler,
 * and either closes or resets for another entry.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjWpfForms;
using MjWpfForms.ZipCode;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 사업장 등록 윈도우
    /// </summary>
    public partial class OfficesSaveWindow : Window
    {
        /// <summary>
        /// Upper limit on characters in the code text box, applied in Window_Loaded together with
        /// the literal limits of the other boxes.
        /// </summary>
        private const int CODE_MAX_LENGTH   = 4;

        /// <summary>
        /// Office code as text; LoadDataTable parses it, DbInsert replaces it with the inserted
        /// row's code, and it is handed to CallerHandler after a save.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// When non-empty, becomes the initial comp_name of a new row before the row is accepted,
        /// so it does not count as an unsaved edit.
        /// </summary>
        public string AddNewDefaultText { private get; set; }
        /// <summary>
        /// Has effect only in add mode, where it shows the continue-saving checkbox already
        /// checked.
        /// </summary>
        public bool IsShowContinue { private get; set; }
        /// <summary>
        /// Called after each successful save with the saved Code and the current mode.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }

        /// <summary>
        /// Table helper used for the new row, validation, insert and update of the office row.
        /// </summary>
        private OfficesTable m_dbObject;
        /// <summary>
        /// Holds the single row the form works on; every method reads and writes Rows[0].
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Per-user window settings keyed by this class's name, passed to the common load and
        /// closing routines.
        /// </summary>
        private MjLib.IConfigManager m_cfgForm;
        /// <summary>
        /// Chosen once in the constructor; decides the load path, the permission check and whether
        /// Save inserts or updates.
        /// </summary>
        private SaveMode m_saveMode;

        public OfficesSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();

            //  Init member variable
            m_saveMode = _saveMode;
            m_dbObject = new OfficesTable(GVar.Db);
            // comp_sn is the only entry of SkipValidations on the table object whose IsValidInput
            // runs in IsValid.
            m_dbObject.SkipValidations = new string[] { "comp_sn" };
            m_cfgForm  = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // "-1" still parses as an integer, so in add mode LoadDataTable runs its query with
            // code -1 and accepts an empty result.
            Code = "-1";
        }

        //  ----------------------------------
        //      Event handlers
        //  ----------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  Store configuration of window-form
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                // The common load step can veto opening; nothing else has been loaded yet, so
                // Window_Closing's null guard skips its prompt.
                Close();
                return;
            }

            //  Control initialization
            //  - contents of comboboxes must be filled before displaying
            FillComboBoxUtil.Fill(cmbOfficeCategory, OfficeCategoryTable.GetFillComboBoxData(),
                FillComboBoxUtil.TopItemType.NONE, null);

            // A code longer than CODE_MAX_LENGTH (4) cannot be typed; the other boxes use fixed
            // limits, for example 70 for the company name.
            txtCode.MaxLength = CODE_MAX_LENGTH;
            txtCompName.MaxLength = 70;
            txtCeoName.MaxLength = 30;
            txtCompSn.MaxLength = 14;
            txtSubCompSn.MaxLength = 4;
            txtAddrM.MaxLength = 150;
            txtAddrD.MaxLength = 100;
            txtBizStatus.MaxLength = 40;
            txtBizItem.MaxLength = 40;
            txtTelNo1.MaxLength = 20;
            txtTelNo2.MaxLength = 20;
            txtFaxNo.MaxLength = 20;
            txtHpNo.MaxLength = 20;
            txtRemarks.MaxLength = 100;
            txtTaxbillChargeName.MaxLength = 30;
            txtTaxbillChargeHpNo.MaxLength = 20;

            //  Load db data
            if (!LoadDataTable(Code))
            {
                // Reached when Code is not numeric, the query fails, or edit mode finds no row.
                Close();
                return;
            }

            //  Assign db-data into data-table
            switch (m_saveMode)
            {
                // GetNewRow adds a fresh row to the table returned by the query, so it carries the
                // same columns, including the joined name columns.
                case SaveMode.ADDNEW:
                    this.Title += " - 『신규등록』";
                    m_dbObject.GetNewRow(m_dtTable);

                    if (!string.IsNullOrEmpty(AddNewDefaultText))
                    {
                        m_dtTable.Rows[0]["comp_name"] = AddNewDefaultText;
                    }

                    // Marks the prepared row Unchanged, so Window_Closing sees Modified only after
                    // the user's own edits.
                    m_dtTable.Rows[0].AcceptChanges();
                    break;

                case SaveMode.EDIT:
                    this.Title += " - 『수정』";
                    // Hidden in edit mode because AssignData writes the code column only when
                    // adding, so the code of an existing office stays fixed.
                    chkCodeAuto.Visibility = Visibility.Collapsed;

                    if (!GVar.LoginUser.IsAdmin)
                    {
                        //  관리자 권한자 아님 (지점 관리자)
                        cmbOfficeCategory.IsEnabled = false;
                        // Users who are not administrators keep the loaded category: both the
                        // combo and the category manager button are disabled.
                        btnCategory.IsEnabled = false;
                    }

                    break;
            }

            //  Set form & data update flag
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
            {
                // The checkbox starts checked, so by default a successful save clears the form for
                // the next entry instead of closing.
                chkContinueSave.Visibility = Visibility.Visible;
                chkContinueSave.IsChecked = true;
            }
            else
            {
                chkContinueSave.Visibility = Visibility.Collapsed;
            }


            //  Refresh form with current data
            if (!RefreshData())
            {
                Close();
                return;
            }
            
            // Local tab navigation makes Tab move through the parts inside each email control
            // before focus leaves it.
            officeEmail.SetValue(  KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Local);
            taxBillChargeEmail.SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Local);

            //  Set focus on first input control
            txtCompName.Focus();
        }

        /// <summary>
        /// Runs after Window_Loaded has filled txtCode, so the edit check can compare the displayed
        /// code with the user's office. Adding or copying needs an administrator. In edit mode an
        /// office administrator is limited to their own office, e.g. office code 3 opening office 5
        /// is refused. Anyone else must be an administrator or office administrator.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            bool bPermit = true;
            string strErrorMessage = string.Empty;

            switch (m_saveMode)
            {
                case SaveMode.COPY:
                case SaveMode.ADDNEW:
                    if (!GVar.LoginUser.IsAdmin)
                    {
                        bPermit = false;
                        strErrorMessage = "[총 관리자(ADMIN)]만 신규 사업장 등록이 가능합니다.";
                    }
                    break;

                case SaveMode.EDIT:
                    if (GVar.LoginUser.IsOfficeAdmin)
                    {
                        //  지점 관리자로 접속됬으면 자신의 사업장 정보일 경우만 허용
                        if (GVar.LoginUser.OfficeCode != int.Parse(txtCode.Text))
                        {
                            bPermit = false;
                            strErrorMessage = "[지점 관리자]는 자신의 사업장 정보만 수정이 가능합니다.";
                        }
                    }
                    else if (!GVar.LoginUser.IsAdminOrOfficeAdmin)
                    {
                        bPermit = false;
                        strErrorMessage = "[총 관리자(ADMIN), 지점 관리자]만 사업장 정보 수정이 가능합니다.";
                    }
                    break;
            }

            if (!bPermit)
            {
                // The refusal is reported before Close, which also runs Window_Closing and its
                // common settings step.
                MjLib.MsgBox.ShowExclamation(strErrorMessage, "");
                Close();
                return;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A DialogResult of true means Save already stored the row, so no prompt is needed.
            // The null and row-count guards cover closes during loading when no row exists.
            // AssignData runs first so that pending control values reach the row before its state
            // is read.
            if (this.DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0 && AssignData())
            {
                if (m_dtTable.Rows[0].RowState == DataRowState.Modified)
                {
                    if (MjLib.MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No)
                    {
                        // Answering No cancels the close and also skips the common closing step
                        // below.
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Runs only when the window really closes, after any prompt has been accepted or
            // skipped.
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // The preview event sees F2 from whichever control has focus; with no modifier
                // keys it acts like clicking Save, and marking it handled stops further processing
                // of the key.
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        //  Inputed: F2
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        //  ---------------------------------
        //      SaveWindow common sequence
        //              methods
        //  ---------------------------------

        private bool LoadDataTable(string _code)
        {
            // DB에서 해당 Grid의 현재 Row에 대응하는 데이터를 Load

            int nCode;
            // A non-numeric code ends loading, and only the parsed integer, never the raw text, is
            // put into the query.
            if (!int.TryParse(_code, out nCode))
            {
                return false;
            }

            //  Make sql-query
            string strQuery = string.Empty;
            strQuery += "select a.*, b.name AS data_updater_name, c.name AS data_creator_name from";
            strQuery += " offices a";
            // Both joins are inner joins, so an office whose data_creator or data_updater has no
            // matching employee yields no row, which fails loading in edit mode.
            strQuery += " inner join employees b on a.data_updater=b.code";
            strQuery += " inner join employees c on a.data_creator=c.code";

            strQuery += " where a.code=" + nCode;

            //  Load data
            m_dtTable = GVar.Db.GetDataTable(strQuery, true, false);

            // A failed query ends loading here, and so does an empty result when editing, since
            // there is then no row to edit.
            if (m_dtTable == null || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0))
            {
                // In add mode an empty result is accepted, because Window_Loaded adds a new row to
                // the returned table.
                return false;
            }

            return true;
        }

        private bool RefreshData()
        {
            // Form에 Loaded된 data-table의 정보를 표출

            // Set table data into controls
            var dr = m_dtTable.Rows[0];

            // Copies Rows[0] into the controls; it serves the first load and ContinueAddNew alike.
            txtCode.Text = dr["code"].ToString();
            cmbOfficeCategory.SelectedValue = dr["office_cate_code"];

            txtCompName.Text = dr["comp_name"].ToString();
            // A DBNull seal is passed as null, so the image control is cleared rather than fed an
            // empty array.
            TableBase.BlobToImage(
                dr["seal_img1"] == DBNull.Value ? null : (byte[])dr["seal_img1"],
                imgSeal);
            txtCeoName.Text = dr["ceo_name"].ToString();
            txtCompSn.Text = dr["comp_sn"].ToString();
            txtSubCompSn.Text = dr["sub_comp_sn"].ToString();
            txtBizStatus.Text = dr["biz_status"].ToString();
            txtBizItem.Text = dr["biz_item"].ToString();

            txtZipcode.Text = dr["zipcode"].ToString();

            txtAddrM.Text = dr["addr_m"].ToString();
            txtAddrD.Text = dr["addr_d"].ToString();

            // opendate, and hidden below, are cast directly, so the row must hold non-null values
            // in both, including a row made by GetNewRow.
            dtpOpenDate.DateTime = (DateTime)dr["opendate"];
            
            txtTelNo1.Text = dr["telno1"].ToString();
            txtTelNo2.Text = dr["telno2"].ToString();
            txtHpNo.Text = dr["hpno"].ToString();
            txtFaxNo.Text = dr["faxno"].ToString();
            officeEmail.address = dr["email"].ToString();
            txtTaxbillChargeName.Text = dr["tax_charge_name"].ToString();
            txtTaxbillChargeHpNo.Text = dr["tax_charge_hpno"].ToString();
            taxBillChargeEmail.address = dr["tax_charge_email"].ToString();
            txtRemarks.Text = dr["remarks"].ToString();
            chkHideData.IsChecked = (bool)dr["hidden"];

            // Audit fields are shown only for stored rows; a new row gets its creator and updater
            // only in DbInsert. Times appear as year-month-day and 24-hour time, and a creator
            // code such as 12 appears as " (12)".
            if (m_saveMode != SaveMode.ADDNEW)
            {
                txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_created"]);
                txtDataCreatorName.Text = dr["data_creator_name"].ToString();
                txtDataCreator.Text = string.Format(" ({0})", dr["data_creator"]);
                txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_updated"]);
                txtDataUpdaterName.Text = dr["data_updater_name"].ToString();
                txtDataUpdater.Text = string.Format(" ({0})", dr["data_updater"]);
            }

            return true;
        }

        /// <summary>
        /// Writes every control value into Rows[0] and returns true on every path; Window_Closing
        /// relies on it to bring the row up to date before checking for changes.
        /// </summary>
        private bool AssignData()
        {
            // Form에 입력된 정보들을 수집하여 DB에 저장할 data-table을 생성

            // Get the current row from data-table
            var dr = m_dtTable.Rows[0];

            // Put data-table data into data-row
            if (m_saveMode == SaveMode.ADDNEW)
            {
                // An empty code, as left by the auto-code checkbox, is stored as DBNull; otherwise
                // the text is parsed to an integer.
                if (txtCode.Text == string.Empty)
                {
                    TableBase.ChangedAssign(dr, "code", DBNull.Value);
                }
                else
                {
                    TableBase.ChangedAssign(dr, "code", int.Parse(txtCode.Text));
                }
            }

            // Code is written only in add mode, but the category and every field below are written
            // in both modes.
            TableBase.ChangedAssign(dr, "office_cate_code", cmbOfficeCategory.SelectedValue);

            TableBase.ChangedAssign(dr, "comp_name",   txtCompName.Text);
            TableBase.ChangedAssign(dr, "ceo_name",    txtCeoName.Text);
            TableBase.ChangedAssign(dr, "comp_sn",     txtCompSn.Text);
            TableBase.ChangedAssign(dr, "sub_comp_sn", txtSubCompSn.Text);
            TableBase.ChangedAssign(dr, "biz_status",  txtBizStatus.Text);
            TableBase.ChangedAssign(dr, "biz_item",    txtBizItem.Text);

            TableBase.ChangedAssign(dr, "zipcode", txtZipcode.Text);

            TableBase.ChangedAssign(dr, "addr_m", txtAddrM.Text);
            TableBase.ChangedAssign(dr, "addr_d", txtAddrD.Text);

            TableBase.ChangedAssign(dr, "opendate",     dtpOpenDate.DateTime);

            TableBase.ChangedAssign(dr, "telno1",      txtTelNo1.Text);
            TableBase.ChangedAssign(dr, "telno2",      txtTelNo2.Text);
            TableBase.ChangedAssign(dr, "hpno",        txtHpNo.Text);
            TableBase.ChangedAssign(dr, "faxno",       txtFaxNo.Text);
            TableBase.ChangedAssign(dr, "email",       officeEmail.address);
            TableBase.ChangedAssign(dr, "tax_charge_name",      txtTaxbillChargeName.Text);
            TableBase.ChangedAssign(dr, "tax_charge_hpno",      txtTaxbillChargeHpNo.Text);
            TableBase.ChangedAssign(dr, "tax_charge_email",     taxBillChargeEmail.address);
            TableBase.ChangedAssign(dr, "remarks",      txtRemarks.Text);

            // The seal columns are not touched here; the seal buttons write them into the row
            // directly.
            TableBase.ChangedAssign(dr, "hidden", chkHideData.IsChecked);

            return true;
        }

        /// <summary>
        /// 저장버튼 이벤트 핸들러
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // 입력된 정보를 DB에 저장함

            //  Assign data into data-table
            if (!btnSave.IsFocused)
            {
                //  입력 중(텍스트 박스 등) 엔터로 입력될 경우 마지막 속성 수정이 안되는 문제로 강제 포커스 이동
                btnSave.Focus();
            }

            // The controls are copied into the row before IsValid, because IsValidInput inspects
            // the row rather than the controls.
            if (!AssignData())
            {
                return;
            }

            //  Check validation
            if (!IsValid())
            {
                return;
            }

            //  Save DB
            bool bSaveResult = false;
            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    // DbInsert also updates Code, which the later steps and CallerHandler use.
                    bSaveResult = DbInsert();
                    break;

                case SaveMode.EDIT:
                    bSaveResult = DbUpdate();
                    break;
            }

            if (bSaveResult == false)
            {
                // On a failed save the window stays open with the user's input intact.
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            //  Update configurations
            switch (m_saveMode)
            {
                case SaveMode.EDIT:
                    // When the edited office is the user's own, the new company name is copied
                    // into the login state and the main window's header is redrawn.
                    if (Code == GVar.LoginUser.OfficeCodeStr)
                    {
                        //  머리말에 표시되는 사업장 명을 갱신
                        GVar.LoginUser.OfficeName = m_dtTable.Rows[0]["comp_name"].ToString();
                        ((MainWindow)System.Windows.Application.Current.MainWindow).RefreshRegistedDesign();
                    }
                    break;
            }

            //  Show saving message
            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

            if (CallerHandler != null)
            {
                // Called before the form is reset or closed, so the handler receives the saved
                // code.
                CallerHandler(Code, m_saveMode);
            }

            if (chkContinueSave.IsChecked == true)
            {
                ContinueAddNew();
            }
            else
            {
                // Setting DialogResult closes the dialog; Window_Closing sees true and skips the
                // unsaved-changes prompt.
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// 계속 입력 처리
        /// </summary>
        private void ContinueAddNew()
        {
            // Goes back to the same state a fresh add starts in: a "-1" code and a single accepted
            // new row, with the mode still the one the window was opened in.
            Code = "-1";

            // Clearing the rows first keeps the new row at index 0, where every method expects it.
            m_dtTable.Rows.Clear();
            m_dbObject.GetNewRow(m_dtTable);
            m_dtTable.Rows[0].AcceptChanges();

            //  Refresh form with current data
            if (!RefreshData())
            {
                Close();
                return;
            }

            txtCompName.Focus();
        }

        /// <summary>
        /// 입력된 정보의 타당성 체크
        /// </summary>
        private bool IsValid()
        {
            // Check validation of inputted data

            //  Check empty
            if (m_saveMode == SaveMode.ADDNEW)
            {
                // A code is required only when adding with the code box editable; with auto-code
                // checked the box is read-only and the code may be empty.
                if (txtCode.IsReadOnly == false)
                {
                    if (ControlsUtil.IsEmptyControl(txtCode, "코드", true))
                    {
                        return false;
                    }
                }
            }

            //  Validate being-saving data
            if (m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]) == false)
            {
                // The table object reports the failing column name and an optional message; the
                // message is shown only when it is not empty.
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }

                // Focus moves to the control matching the failing column, if one is found and can
                // take focus.
                Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (ctrl != null && ctrl.Focusable)
                {
                    ctrl.Focus();
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// 신규 저장 처리
        /// </summary>
        private bool DbInsert()
        {
            // DB에 data-table을 Insert

            //  Set data_creator, data_updater
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            // The name columns exist because LoadDataTable's query aliases them, and the new row
            // was added to that same table.
            m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            //  Insert DB
            if (!m_dbObject.InsertRow(m_dtTable.Rows[0], true))
            {
                return false;
            }

            // Code is read back from the row's code column after the insert, which is where the
            // caller gets the new office's code.
            Code = m_dtTable.Rows[0]["code"].ToString();
            return true;
        }

        /// <summary>
        /// 수정 저장 처리
        /// </summary>
        private bool DbUpdate()
        {
            // DB에 Grid정보를 Update

            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            // Editing changes only the updater fields; the creator fields keep their loaded
            // values.
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            if (!m_dbObject.UpdateRow(m_dtTable.Rows[0], true))
            {
                return false;
            }

            return true;
        }


        //  ---------------------------------
        //        Code update methods
        //  ---------------------------------

        private void chkCodeAuto_Click(object sender, RoutedEventArgs e)
        {
            // '코드 자동부여' 체크시 코드 입력을 색상을 회색으로 하여 무력화 시킨다.
            txtCode.IsReadOnly = chkCodeAuto.IsChecked.Value;

            // Checking the box makes the code read-only and clears it, so AssignData stores DBNull
            // and IsValid skips the empty-code check. Unchecking leaves an empty box for the user
            // to type into.
            if (txtCode.IsReadOnly)
            {
                txtCode.Text = string.Empty;
            }
        }


        //  ---------------------------------
        //          ZipCode methods
        //  ---------------------------------

        private void btnZipCode_Click(object sender, RoutedEventArgs e)
        {
            // The zip code finder fills the zip code and both address boxes.
            ZipCodeFinder.ShowDialog(txtZipcode, txtAddrM, txtAddrD);
        }

        private void txtZipCode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                //  우편번호 입력중에 Enter키 누를 경우 우편번호 조회창 오픈
                if (txtZipcode.Text != string.Empty && txtZipcode.IsModified)
                {
                    e.Handled = true;
                    ZipCodeFinder.ShowDialog(txtZipcode, txtAddrM, txtAddrD);
                    return;
                }
            }

            // The key counts as handled only when the shared helper actually moved focus.
            if (ControlsUtil.MyMoveFocus(sender, e, true))
            {
                e.Handled = true;
            }
        }

        //  ---------------------------------
        //          SubCompSn Help
        //  ---------------------------------

        private void btnHelpSubCompSn_Click(object sender, RoutedEventArgs e)
        {
            //  "종사업장번호"(sub_comp_sn) 도움말

            MjLib.MsgBox.ShowInformation("종사업장 번호란?" + "\n\n"
                + "사업자 단위 과세제도에 따라 국세청에서 부여한 4자리의 코드로서 사업장이 여러개인 사업체에 해당되며, 대부분의 사업자는 비워두면 됩니다."
                + "\n\n여기에 잘못된 정보를 입력하면 전자(세금)계산서 발행시 오류가 발생하므로, 다른 용도의 정보를 입력하면 안됩니다."
            , "");
        }

        //  ---------------------------------
        //      Office Category methods
        //  ---------------------------------

        private void btnCategory_Click(object sender, RoutedEventArgs e)
        {
            // When the category manager returns true, the combo is refilled with the current
            // selection passed in, so the chosen category is kept.
            OfficeCategoryManageWindow wndCategoryManager = new OfficeCategoryManageWindow();
            wndCategoryManager.Owner = this;
            if (wndCategoryManager.ShowDialog() == true)
            {
                //  Reload category combobox
                FillComboBoxUtil.Fill(this.cmbOfficeCategory, OfficeCategoryTable.GetFillComboBoxData(),
                    FillComboBoxUtil.TopItemType.NONE, cmbOfficeCategory.SelectedValue);
            }
        }

        //  ---------------------------------
        //          Seal methods
        //  ---------------------------------

        private void btnSealHelp_Click(object sender, RoutedEventArgs e)
        {
            MjLib.MsgBox.ShowInformation(
                  "도장 이미지는 거래명세표, 세금계산서 등의 인쇄시 사용되며\n"
                + "아래 조건에 맞는 이미지가 권장됩니다.\n\n"
                + " - 이미지 크기: 114*114픽셀\n"
                + " - 이미지 형식: gif, png\n"
                + " - 이미지 용량: 16KB이하", "도장이란?");
        }

        private void btnSealAdd_Click(object sender, RoutedEventArgs e)
        {
            //  Show file selection dialog
            string sExt;
            string strFilter = "Pictures (*.gif;*.png)|*.gif;*png";
            // 16 * 1024 = 16384 bytes is the size limit, the same 16KB stated in the seal help
            // text. A null result leaves the row and the image unchanged.
            byte[] abySealFile = TableBase.OpenImageFileDialog(out sExt, "도장 파일 선택", strFilter, 16 * 1024);
            if (abySealFile == null)
            {
                return;
            }

            //  Load data
            m_dtTable.Rows[0]["seal_img1"] = abySealFile;
            m_dtTable.Rows[0]["seal_img1_type"] = sExt;

            TableBase.BlobToImage(
                (byte[])m_dtTable.Rows[0]["seal_img1"],
                imgSeal);
        }
        
        private void btnSealDel_Click(object sender, RoutedEventArgs e)
        {
            if (MjLib.MsgBox.ShowYesNo("정말 도장을 삭제하시겠습니까?", "도장 삭제", false) == MessageBoxResult.No)
            {
                return;
            }

            // The seal is cleared by writing DBNull and an empty type, and the image control is
            // emptied to match.
            m_dtTable.Rows[0]["seal_img1"] = DBNull.Value;
            m_dtTable.Rows[0]["seal_img1_type"] = string.Empty;

            TableBase.BlobToImage(
                null,
                imgSeal);
        }

        private void btnSealView_Click(object sender, RoutedEventArgs e)
        {
            // With no image loaded, the button acts the same as Add.
            if (imgSeal.Source == null)
            {
                //  도장이 올라와 있지 않으면 도장추가 클릭과 동일 동작
                ControlsUtil.PerformClick(btnSealAdd);
                return;
            }
            
            //  Save file for seal-img
            string strFile = OfficesTable.GetSealFilePath(GVar.Db, m_dtTable.Rows[0]);
            if (strFile == null)
            {
                return;
            }

            //  Start app for viewing
            Process.Start(strFile);
        }
    }
}
