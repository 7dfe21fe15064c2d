/*
 * A WPF dialog that adds or edits one work-shift record held as a single DataRow. The constructor
 * fixes the save mode and sets Code to "-1"; Window_Loaded loads the row for Code, adds a blank
 * row in add mode, and RefreshData copies it into the controls. On save, AssignData writes control
 * values back into that same row, IsValid checks it, DbInsert or DbUpdate stores it, and
 * CallerHandler is told the code. In add mode with the continue option checked, the form resets to
 * a fresh row instead of closing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using MjLib;
using MjWpfForms;
using J3Main.Modules;
using J3Main.DbObject;
using J3Main.Properties;


namespace J3Main
{
    public partial class PosBWorkShiftSaveWindow : Window
    {
        /// <summary>
        /// Table helper used for new rows, validation, insert and update; m_dtTable holds the row
        /// being edited, and every method works on Rows[0] only.
        /// </summary>
        private WorkShitfTable m_dbObject = null;
        private DataTable m_dtTable = null;
        private IConfigManager m_cfgForm = null;
        private SaveMode m_saveMode;
        /// <summary>
        /// Record key, read by Window_Loaded; it must parse as a long or LoadDataTable fails and
        /// the window closes. After an insert it holds the stored row's code.
        /// </summary>
        public string Code { get; set; }
        public bool IsShowContinue { private get; set; }
        /// <summary>
        /// Invoked after each successful save, so in continue mode it fires once per record.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }

        #region 생성자
        public PosBWorkShiftSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();
            this.m_saveMode = _saveMode;
            m_dbObject = new WorkShitfTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            Code = "-1";
        }
        #endregion

        #region 윈도우 이벤트 핸들러
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the window closes before any data is read.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            ThemeManager.SetThemeName(dtpShiftTime, "Default");
            ThemeManager.SetThemeName(fbRegu, "Default");

            txtRemarks.MaxLength = 100;

            // check and get data
            if (!LoadDataTable(Code))
            {
                Close();
                return;
            }

            // set data row
            switch (m_saveMode)
            {
                // The new row gets a placeholder regulator name and the date part of the picker's
                // value. AcceptChanges marks these defaults as unchanged, so Window_Closing does
                // not treat an untouched new form as modified.
                case SaveMode.ADDNEW:
                    this.Title += " - 『신규등록』";
                    m_dbObject.GetNewRow(m_dtTable);

                    m_dtTable.Rows[0]["reguname"] = "(미지정)";
                    m_dtTable.Rows[0]["shifttime"] = dtpShiftTime.DateTime.Date.ToShortDateString();

                    m_dtTable.Rows[0].AcceptChanges();
                    break;
                case SaveMode.EDIT:
                    this.Title = this.Title + " - 『수정』";
                    break;
            }

            // refresh the data
            if (!RefreshData())
            {
                Close();
                return;
            }

            // The continue checkbox appears only for new records when the caller asked for it. Its
            // last state is restored from user config; any stored value other than "False" checks
            // it.
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
            {
                chkContinueSave.Visibility = Visibility.Visible;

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
                chkContinueSave.Visibility = Visibility.Hidden;
            }

            txtRemarks.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A successful save sets DialogResult to true, which skips the prompt. AssignData runs
            // first so edits still in the controls reach the row and show up in RowState.
            // Answering No cancels the close and also skips the shared closing step.
            if (this.DialogResult != true)
            {
                if (m_dtTable != null && m_dtTable.Rows.Count > 0 && AssignData() && m_dtTable.Rows[0].RowState == DataRowState.Modified)
                {
                    if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
                    {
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
                case Key.F2:
                    // F2 saves and Esc closes, only with no modifier keys, going through the same
                    // button handlers as a click.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnSave.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }
        #endregion

        #region Load Data
        /// <summary>
        /// The code is parsed to a long and formatted back, so only an integer reaches the SQL
        /// text. Three joins on employees supply updater, creator and regulator names. An empty
        /// result fails only in EDIT mode; in ADDNEW mode it is accepted.
        /// </summary>
        private bool LoadDataTable(string _code)
        {
            long codeValue;
            if (!long.TryParse(_code, NumberStyles.Integer, CultureInfo.InvariantCulture, out codeValue))
            {
                return false;
            }

            string strSql = "select a.*, b.name AS data_updater_name, c.name AS data_creator_name, d.name as reguname from workshift a";
            strSql += " left join employees b on a.data_updater = b.code";
            strSql += " left join employees c on a.data_creator = c.code";
            strSql += " left join employees d on a.regucode = d.code";
            strSql += " where a.code = " + codeValue.ToString(CultureInfo.InvariantCulture);

            m_dtTable = GVar.Db.GetDataTable(strSql, true);
            if (m_dtTable == null || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0))
            {
                return false;
            }
            return true;
        }

        private bool RefreshData()
        {
            // Requires at least one row. In EDIT mode a code with no matching record is rejected
            // by LoadDataTable before this runs.
            DataRow row = m_dtTable.Rows[0];

            txtCode.Text = row["code"].ToString();
            dtpShiftTime.EditValue = GMod.ConvertToDateTime(row["shifttime"]);
            // The time text is the picker's time of day, e.g. "09:30:00", and AssignData parses it
            // back when saving.
            txtShiftTime.Text = dtpShiftTime.DateTime.TimeOfDay.ToString();

            fbRegu.SetTextCode(row["regucode"].ToString(), row["reguname"].ToString());
            txtRemarks.Text = row["remarks"].ToString();

            // Audit fields are filled only outside add mode, as "yyyy-MM-dd HH:mm:ss" times with
            // the user code in parentheses after each name.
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
        #endregion

        #region Save Data
        /// <summary>
        /// Rebuilds the shift time from the picker's date and the time text, then copies it, the
        /// regulator and the remarks into the row. ParseExact requires "yyyy-MM-dd HH:mm:ss", so
        /// the current culture's short date must have the form yyyy-MM-dd, or the parse throws.
        /// </summary>
        private bool AssignData()
        {
            string strDate, strTime;
            DateTime dtTagInput;
            int _index;
            //0000-00-00 00:00:00
            DateTime _dt = dtpShiftTime.DateTime;
            
            strDate = _dt.Date.ToShortDateString(); //0000-00-00

            strTime = txtShiftTime.Text.ToString();
            // If the time text has a space after its first character, nine characters are taken
            // from it and trimmed. For example, "AM 09:30:00" has its last space at index 2,
            // giving "09:30:00". At least eight characters must follow that space, or Substring
            // throws.
            _index = strTime.LastIndexOf(" ");
            if (_index > 0)
            {
                strTime = strTime.Substring(_index, 9).Trim();
            }

            dtTagInput = DateTime.ParseExact(strDate + " " + strTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            DataRow row = m_dtTable.Rows[0];

            if (m_saveMode == SaveMode.ADDNEW)
            {
                // New rows carry no code; DbInsert reads it back from the row after the insert.
                TableBase.ChangedAssign(row, "code", DBNull.Value);
            }

            TableBase.ChangedAssign(row, "shifttime", dtTagInput);

            // An empty regulator code is stored as "0", the same value ContinueAddNew writes for
            // no regulator.
            string _regucode = fbRegu.Code.Equals(string.Empty) ? "0" : fbRegu.Code;
            TableBase.ChangedAssign(row, "regucode", _regucode);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);

            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first takes focus away from the editor being typed in,
            // before its value is read.
            if (!btnSave.IsFocused)
            {
                btnSave.Focus();
            }

            // -----------입력값 적용--------------
            if (!AssignData())
            {
                return;
            }
            if (!IsValid())
            {
                return;
            }

            // Any mode other than ADDNEW or EDIT leaves result false and shows the failure
            // message.
            bool result = false;
            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    result = DbInsert();
                    break;
                case SaveMode.EDIT:
                    result = DbUpdate();
                    break;
            }

            if (!result)
            {   // 저장 실패
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);


            if (CallerHandler != null)
            {
                CallerHandler(Code, m_saveMode);
            }

            // Continuing only applies to add mode with the box checked. Otherwise, setting
            // DialogResult to true closes the window without the unsaved-change prompt.
            if (chkContinueSave.IsChecked == true && m_saveMode == SaveMode.ADDNEW)
            {
                ContinueAddNew();
            }
            else
            {
                DialogResult = true;
            }
        }


        /// <summary>
        /// Clears Code and replaces the row with a fresh one, keeping the picker's date so
        /// successive entries share it. AcceptChanges keeps the blank form from counting as
        /// modified.
        /// </summary>
        private void ContinueAddNew()
        {
            Code = "-1";
            this.m_dtTable.Rows.Clear();
            m_dbObject.GetNewRow(m_dtTable);

            m_dtTable.Rows[0]["regucode"] = 0;
            m_dtTable.Rows[0]["reguname"] = "(미지정)";
            m_dtTable.Rows[0]["shifttime"] = dtpShiftTime.DateTime.Date.ToShortDateString();

            m_dtTable.Rows[0].AcceptChanges();

            if (!RefreshData())
            {
                Close();
                return;
            }
            txtRemarks.Focus();
        }

        /// <summary>
        /// On failure, shows the helper's message if there is one and focuses the control mapped to
        /// the failing field name.
        /// </summary>
        private bool IsValid()
        {
            bool isValid = m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]);
            if (!isValid)
            {
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }

                Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (ctrl != null && ctrl.Focusable)
                {
                    ctrl.Focus();
                }
                return false;
            }
            return true;
        }

        private bool DbInsert()
        {
            // The name columns come from the joins on load; they are set here as well so the row
            // carries them after the insert.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            if (!m_dbObject.InsertRowPlanB(m_dtTable.Rows[0], true))
            {
                return false;
            }

            // The code is read from the row after the insert and later passed to CallerHandler.
            Code = m_dtTable.Rows[0]["code"].ToString();
            return true;
        }

        private bool DbUpdate()
        {
            // Updates change only the updater fields; the creator fields keep their loaded values.
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            if (!m_dbObject.UpdateRow(m_dtTable.Rows[0], true))
            {
                return false;
            }
            return true;
        }


        #endregion

        private void chkContinueSave_Click(object sender, RoutedEventArgs e)
        {
            // Saved as a "True" or "False" string; a null IsChecked gives an empty string, which
            // Window_Loaded reads as checked.
            m_cfgForm.SetValue("chkContinueSave", chkContinueSave.IsChecked.ToString());
        }
    }
}
