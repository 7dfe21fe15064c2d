/*
 * Dialog that adds, edits or deletes one scheduler appointment and stores it through
 * SchedulesTable. The caller sets m_apt, m_SelectedDate and m_SchedulerViewType before the window
 * loads. Window_Loaded fills the combos and applies the mode; for an appointment that carries a
 * cycle field, SetInformation copies its values into the controls and records each starting value
 * in the control's Tag. Saving runs SyncAppointment to write the controls back into m_apt, then
 * DbInsert or DbUpdate, and sets DialogResult so the window closes. In edit mode Window_Closing
 * compares controls with their Tag values to warn about unsaved changes, then stores the chosen
 * sharing scope in the user config.
 */
using DevExpress.XtraScheduler;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfForms;
using MjWpfControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// ScheduleSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ScheduleSaveWindow : Window
    {
        /// <summary>
        /// Appointment edited in place: SyncAppointment writes the form values into this object
        /// before it is passed to SchedulesTable.
        /// </summary>
        public Appointment m_apt { get; set; }
        private SchedulesTable m_dbObject;
        /// <summary>
        /// Date shown in the title and copied into Start by SyncAppointment; SetInformation
        /// replaces it with the appointment's own Start.
        /// </summary>
        public DateTime m_SelectedDate { get; set; }

        /// <summary>
        /// Per-window user settings, keyed by this class's name, that hold the last chosen sharing
        /// scope between openings.
        /// </summary>
        IConfigManager m_cfgForm;
        SaveMode m_saveMode;

        /// <summary>
        /// Radio order None, Week, Month, Year matches the cycle values 0 to 3 that SyncAppointment
        /// stores.
        /// </summary>
        RadioButton[] m_RadioCycleArr;
        public DevExpress.XtraScheduler.SchedulerViewType m_SchedulerViewType;

        /// <summary>
        /// Schedule row key read from the appointment's nidx field in SetInformation; stays 0 until
        /// then, so the start_date lookup in SyncAppointment finds no row for a new entry.
        /// </summary>
        int nidx;

        public ScheduleSaveWindow(SaveMode _savemode)
        {
            InitializeComponent();

            m_saveMode = _savemode;
            
            m_RadioCycleArr = new RadioButton[] { radioNone, radioEachWeek, radioEachMonth, radioEachYear };
            m_dbObject = new SchedulesTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load routine fails, the window closes before any control is filled.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            FillComboBoxUtil.Fill(cmbType, SchedulesTable.GetFillComboBoxDataType(), FillComboBoxUtil.TopItemType.MANUAL, null);

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    this.Title += " - 『신규등록』 " + m_SelectedDate.ToString("yyyy-MM-dd");
                    txtHour.Tag = txtHour.Text = DateTime.Now.Hour.ToString();
                    txtMinute.Tag = txtMinute.Text = DateTime.Now.Minute.ToString();
                    chkTime.Tag = chkTime.IsChecked = true;

                    //2017-09-07 기본 시간 설정
                    if (m_SchedulerViewType == SchedulerViewType.Day) 
                    {
                        // In Day view the clicked time slot supplies the default time, e.g. a
                        // selected 09:05 gives "09" and "05"; other views use the current clock
                        // time, and the Tag copies become the baselines.
                        txtHour.Tag = txtHour.Text = m_SelectedDate.ToString("HH");
                        txtMinute.Tag = txtMinute.Text = m_SelectedDate.ToString("mm");
                    }
                    else
                    {
                        txtHour.Tag = txtHour.Text = DateTime.Now.ToString("HH");
                        txtMinute.Tag = txtMinute.Text = DateTime.Now.ToString("mm");
                    }
                    break;

                case SaveMode.EDIT:
                    this.Title += " - 『수정』 " + m_SelectedDate.ToString("yyyy-MM-dd");
                    // Edit mode starts at 00:00 and enables delete; SetInformation later
                    // overwrites the time when the appointment has a start_time.
                    txtHour.Text = "00";
                    txtMinute.Text = "00";
                    btnDel.IsEnabled = true;
                    break;
            }

            // None is the default cycle; SetInformation can switch it to another radio afterwards.
            radioNone.IsChecked = true;

            #region 공용/개인 combo
            // Scope index 0, 1 and 2 picks whole-company, site or personal use, and DbInsert and
            // DbUpdate map it to office or user codes.
            List<KeyValuePair<int, string>> arr = new List<KeyValuePair<int, string>>();
            arr.Add(new KeyValuePair<int, string>(0, "전체공용"));
            arr.Add(new KeyValuePair<int, string>(1, "사업장용"));
            arr.Add(new KeyValuePair<int, string>(2, "개인용"));

            cmbCharge.ItemsSource = arr;
            // The last saved scope is restored from the config, default "0"; the assignment leaves
            // a boxed int in Tag, which IsChanged casts back.
            cmbCharge.Tag = cmbCharge.SelectedIndex = int.Parse(m_cfgForm.GetValue("스케줄_유저구분", "0"));
            #endregion

            // Only appointments that already carry a cycle field are treated as stored schedules
            // and copied into the form.
            if (m_apt != null && m_apt.CustomFields["cycle"] != null)
            {
                SetInformation(m_apt);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //수정없이 저장하고 닫을때도 저장여부 체크
            if (this.DialogResult != true && this.IsChanged())
            {
                // Answering No cancels the close and returns before the scope is written to the
                // config.
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == System.Windows.MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Runs on every completed close, saved or not, so the next opening starts with this
            // scope.
            m_cfgForm.SetValue("스케줄_유저구분", this.cmbCharge.SelectedIndex.ToString());
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        /// <summary>
        /// Compares each control with the baseline stored in its Tag; any difference counts as a
        /// change. In add mode it always answers false, so a new entry closes without a prompt.
        /// </summary>
        private bool IsChanged()
        {
            if (m_saveMode == SaveMode.EDIT)
            {
                if (txtSubject.IsModified) return true;
                // Text fields use IsModified, while the other controls need their Tag baselines
                // set by SetInformation or Window_Loaded.
                if (cmbType.Tag.ToString() != cmbType.Text) return true;
                if ((int)cmbCharge.Tag != cmbCharge.SelectedIndex) return true;
                if (bool.Parse(chkTime.Tag.ToString()) != chkTime.IsChecked) return true;
                if (txtHour.Tag.ToString() != txtHour.Text) return true;
                if (txtMinute.Tag.ToString() != txtMinute.Text) return true;
                if (bool.Parse(radioNone.Tag.ToString()) != radioNone.IsChecked) return true;
                if (bool.Parse(radioEachWeek.Tag.ToString()) != radioEachWeek.IsChecked) return true;
                if (bool.Parse(radioEachMonth.Tag.ToString()) != radioEachMonth.IsChecked) return true;
                if (bool.Parse(radioEachYear.Tag.ToString()) != radioEachYear.IsChecked) return true;
                if (txtBody.IsModified) return true;
                if (bool.Parse(chkHidden.Tag.ToString()) != chkHidden.IsChecked) return true;

                return false;
            }
            else 
                return false;
        }

        /// <summary>
        /// F2 saves and F4 deletes, only with no modifier key; marking the event handled stops the
        /// key from reaching the focused control.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;

                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {            
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the save button before the field texts are read.
            if (!this.btnSave.IsFocused)
                this.btnSave.Focus();

            // An empty subject or body stops the save and leaves the window open.
            if (txtSubject.Text == string.Empty)
            {
                MsgBox.ShowExclamation("제목이 입력되지 않았습니다.", "스케줄 저장");
                return;
            }

            if (txtBody.Text == string.Empty)
            {
                MsgBox.ShowExclamation("내용이 입력되지 않았습니다.", "스케줄 저장");
                return;
            }

            bool bRet = false;

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    bRet = DbInsert();
                    break;

                case SaveMode.EDIT:
                    bRet = DbUpdate();
                    break;
            }

            // On failure a message box appears and the window stays open so the input is not lost.
            if (bRet == true)
            {
                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC);
            }
            else
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            // Setting DialogResult closes the dialog and lets Window_Closing skip the
            // unsaved-changes prompt.
            this.DialogResult = true;
        }

        private bool DbInsert()
        {
            // Must run first, because it resets Start to m_SelectedDate that the time steps below
            // build on.
            SyncAppointment();

            int OfficeCode = 0;
            int UserCode = 0;

            // Index 1 sends the login user's office code and index 2 the user code; index 0 leaves
            // both at 0.
            if (this.cmbCharge.SelectedIndex == 1)
            {
                OfficeCode = GVar.LoginUser.OfficeCode;
            }
            else if (this.cmbCharge.SelectedIndex == 2)
            {
                UserCode = GVar.LoginUser.UserCode;
            }

            if (chkTime.IsChecked == true)
            {
                // End is built from the same date, hour and minute as Start, so both end up equal,
                // e.g. 14:30; int.Parse throws if either box holds no number.
                m_apt.End = m_apt.Start.Date.AddHours(int.Parse(this.txtHour.Text));
                m_apt.End = m_apt.End.AddMinutes(int.Parse(this.txtMinute.Text));
                // Start still holds m_SelectedDate from SyncAppointment, so the hour and minute
                // are added to its date. For example, 14 and 30 give 14:30 on that date.
                m_apt.Start = m_apt.Start.Date.AddHours(int.Parse(this.txtHour.Text));
                m_apt.Start = m_apt.Start.AddMinutes(int.Parse(this.txtMinute.Text));
            }

            // SchedulesTable.DBInsert returns false on failure, which btnSave_Click reports.
            if (!m_dbObject.DBInsert(m_apt, OfficeCode, UserCode)) return false;

            return true;
        }

        /// <summary>
        /// Copies every form value into m_apt and its custom fields; both DbInsert and DbUpdate
        /// call it before touching the database.
        /// </summary>
        private void SyncAppointment()
        {
            // Every saved schedule is marked all-day; a set time travels in the start_time field
            // as text.
            m_apt.AllDay = true;
            m_apt.Start = m_SelectedDate;
            m_apt.Subject = txtSubject.Text;
            m_apt.Description = txtBody.Text;

            if (this.chkTime.IsChecked == true)
            {
                // Stored as "hour:minute" text, e.g. "14:30", or empty when the time box is
                // unchecked.
                m_apt.CustomFields["start_time"] = this.txtHour.Text + ":" + this.txtMinute.Text;
            }
            else
            {
                m_apt.CustomFields["start_time"] = string.Empty;
            }

            m_apt.CustomFields["schedule_type"] = cmbType.Text;

            // Cycle is 0 for none, 1 weekly, 2 monthly and 3 yearly; if no radio is checked, the
            // previous value stays.
            if (this.radioNone.IsChecked == true)
            {
                m_apt.CustomFields["cycle"] = 0;
            }
            else if (this.radioEachWeek.IsChecked == true)
            {
                m_apt.CustomFields["cycle"] = 1;
            }
            else if (this.radioEachMonth.IsChecked == true)
            {
                m_apt.CustomFields["cycle"] = 2;
            }
            else if (this.radioEachYear.IsChecked == true)
            {
                m_apt.CustomFields["cycle"] = 3;
            }

            // charge_code is written only for personal scope; for the other scopes the appointment
            // keeps its existing value.
            if (this.cmbCharge.SelectedIndex == 2)
            {
                m_apt.CustomFields["charge_code"] = GVar.LoginUser.UserCode;
            }

            //상대방이 수정페이지에서 저장할시 날짜가 바뀔수 있으므로 처음 정보를 유지함
            DataRow dr;
            // For repeating schedules the stored start_date is read back by nidx; if no row is
            // found, start_date keeps whatever the appointment held.
            if (GMod.ConvertToInt(m_apt.CustomFields["cycle"].ToString()) > 0)
            {
                dr = GVar.Db.GetDataRow("SELECT start_date FROM schedules WHERE nidx = " + nidx);
                if (dr != null && dr.Table.Rows.Count > 0)
                {
                    m_apt.CustomFields["start_date"] = dr["start_date"].ToString();
                }
            }

            // IsChecked is a nullable bool here and .Value reads it directly.
            m_apt.CustomFields["hidden"] = chkHidden.IsChecked.Value;
        }

        /// <summary>
        /// Uses the same scope-to-code mapping as DbInsert but does not fold the hour and minute
        /// into Start; the time is kept only in start_time.
        /// </summary>
        private bool DbUpdate()
        {
            SyncAppointment();

            int OfficeCode = 0;
            int UserCode = 0;

            if (this.cmbCharge.SelectedIndex == 1)
            {
                OfficeCode = GVar.LoginUser.OfficeCode;
            }
            else if (this.cmbCharge.SelectedIndex == 2)
            {
                UserCode = GVar.LoginUser.UserCode;
            }

            if (!m_dbObject.DBUpdate(m_apt, OfficeCode, UserCode)) return false;

            return true;
        }

        /// <summary>
        /// Loads an appointment into the form and sets each control's Tag to its shown value, which
        /// IsChanged later compares against.
        /// </summary>
        public bool SetInformation(Appointment _apt)
        {
            if (_apt == null) return false;

            txtSubject.Text = _apt.Subject;
            txtBody.Text = _apt.Description;
            cmbType.Tag = cmbType.Text = _apt.CustomFields["schedule_type"].ToString();

            // A cycle outside 0 to 3 checks no radio here and leaves the default None from
            // Window_Loaded.
            int ncycle = int.Parse(_apt.CustomFields["cycle"].ToString());

            if (ncycle == 0)
            {
                radioNone.Tag = radioNone.IsChecked = true;
            }
            else if (ncycle == 1)
            {
                radioEachWeek.Tag = radioEachWeek.IsChecked = true;
            }
            else if (ncycle == 2)
            {
                radioEachMonth.Tag = radioEachMonth.IsChecked = true;
            }
            else if (ncycle == 3)
            {
                radioEachYear.Tag = radioEachYear.IsChecked = true;
            }

            //동기식에서 공용/사업장/개인일정이 갈림
            if (_apt.CustomFields["ocode"].ToString() == "0")
            {
                // ocode 0 with a nonzero charge_code means personal, nonzero ocode means site,
                // otherwise whole-company.
                if (_apt.CustomFields["charge_code"].ToString() != "0")
                {
                    cmbCharge.Tag = cmbCharge.SelectedIndex = 2;
                }
                else
                {
                    cmbCharge.Tag = cmbCharge.SelectedIndex = 0;
                }
            }
            else
            {
                cmbCharge.Tag = cmbCharge.SelectedIndex = 1;
            }
            

            // This second check sets the final index: charge_code "0" gives 0, or 1 when ocode is
            // nonzero, and any other charge_code gives 2.
            if (_apt.CustomFields["charge_code"].ToString() == "0")
            {
                cmbCharge.Tag = cmbCharge.SelectedIndex = 0; //전체공용
                if (_apt.CustomFields["ocode"].ToString() != "0")
                {
                    cmbCharge.Tag = cmbCharge.SelectedIndex = 1; //사업장용
                }
            }
            else
            {
                cmbCharge.Tag = cmbCharge.SelectedIndex = 2;
            }


            // Kept for the start_date and start_time lookups that run by this key.
            nidx = GMod.ConvertToInt(_apt.CustomFields["nidx"].ToString());
            DateTime time;
            DataRow dr;
            if (_apt.CustomFields["start_time"].ToString() != string.Empty)
            {
                time = DateTime.Parse(_apt.CustomFields["start_time"].ToString());
                // A start_time of "14:30" fills the boxes with "14" and "30".
                txtHour.Tag = txtHour.Text = time.ToString("HH");
                txtMinute.Tag = txtMinute.Text = time.ToString("mm");

                //실제 DB에서 작정된 시간인지 체크
                if (nidx > 0)
                {
                    // The time box is checked only when the database row for nidx also holds a
                    // non-empty start_time; otherwise it stays as Window_Loaded left it.
                    dr = GVar.Db.GetDataRow("SELECT start_time FROM schedules WHERE nidx = " + nidx);
                    if (dr != null && dr.Table.Rows.Count > 0)
                    {
                        if (dr["start_time"].ToString() != string.Empty)
                        {
                            chkTime.Tag = chkTime.IsChecked = true;
                        }
                    }
                }
            }

            // Keeps the appointment's own date, so a later save does not move it to the clicked
            // date.
            m_SelectedDate = _apt.Start;
            chkHidden.Tag = chkHidden.IsChecked = bool.Parse(_apt.CustomFields["hidden"].ToString());
            return false;
        }

        /// <summary>
        /// Requires delete rights on the schedule manager; without them the window closes. After
        /// the user confirms, the row is removed by its nidx, and a failure keeps the window open.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // The type is looked up by its full name, and only its short Name is used as the
            // permission key.
            System.Type _type = Type.GetType("J3Main.ScheduleManageUC");

            if (
                 !GVar.Auth.CheckAuth(_type.Name,
                 J3Main.DbObject.AuthorityType.DEL, false, true, true)
                 )
            {
                this.Close();
                return;
            }

            //2017-12-08 삭제확인
            if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_DEL_YN, "스케줄 삭제", true) == System.Windows.MessageBoxResult.No)
                return;

            if (!m_dbObject.DeleteRow(m_apt.CustomFields["nidx"].ToString(), false))
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC);

            this.DialogResult = true;
        }

        /// <summary>
        /// Runs after the window is drawn and closes it when the user lacks input rights on the
        /// schedule manager.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            System.Type _type = Type.GetType("J3Main.ScheduleManageUC");

            if (
                 !GVar.Auth.CheckAuth(_type.Name,
                 J3Main.DbObject.AuthorityType.INPUT, false, true, true)
                 )
            {
                this.Close();
            }
        }
    }
}
