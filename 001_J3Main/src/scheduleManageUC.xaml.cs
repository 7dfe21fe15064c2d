/*
 * Shows rows of the schedules table in a DevExpress scheduler as a one-month grid or a single day,
 * filtered by scope (shared, office or personal), by type and by whether closed items are hidden.
 * On load the screen checks view rights, then RefreshSheet builds m_dtTable for the month in
 * LimitInterval: it adds a copy of each weekly repeat for every week and moves monthly and yearly
 * repeats into that month. RefreshSheet_Day builds the table for one day instead. The navigation
 * buttons, the date picker and the view toggle move LimitInterval, and view changes pass through a
 * short BackgroundWorker delay that remaps the appointment fields before reloading. Adding and
 * editing go through ScheduleSaveWindow, and DataDelete builds a WHERE clause for
 * SchedulesTable.DeleteDate; both reload afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Scheduler;
using MjLib;
using MjWpfForms;
using DevExpress.XtraPrinting;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Windows.Media;
using DevExpress.XtraScheduler;
using J3Main.Modules;
using J3Main.DbObject;
using DevExpress.Xpf.Scheduler.Reporting;
using DevExpress.Xpf.Printing;
using System.Data;
using DevExpress.Xpf.Bars;

namespace J3Main
{    
    /// <summary>
    /// ScheduleManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class ScheduleManageUC : MdiChildCommon
    {
        // Scheduler 프린트 명칭 개체생성
        private SchedulerPrintingSettings printingSettings = new SchedulerPrintingSettings();

        /// <summary>
        /// Table bound as the appointment data source. Each refresh replaces it, then edits its
        /// rows in place by prefixing subjects and rewriting start_date or start_time.
        /// </summary>
        System.Data.DataTable m_dtTable;
        
        /// <summary>
        /// Per-user settings for this screen, fetched in the constructor. LoadedCommon and
        /// ClosingCommon receive it, and it stores the hide-closed checkbox state.
        /// </summary>
        private IConfigManager m_cfgForm;

        /// <summary>
        /// Created anew on each delete and used only to run DeleteDate.
        /// </summary>
        SchedulesTable m_dbObject;

        /// <summary>
        /// Day shown in day view. It is set when switching to day view, when stepping a day, and
        /// when the picker changes in day view. Returning to month view opens this day's month, and
        /// an edit made in day view reloads this day.
        /// </summary>
        DateTime lastDate;

        /// <summary>
        /// Set only by dataScheduler1_SelectionChanged, from a month-view selection inside the
        /// shown month; until then it holds default(DateTime). DataDelete uses it for its query and
        /// its dialog caption when no appointment is selected.
        /// </summary>
        DateTime seletedDate;

        // 뷰 변경시 딜레이
        System.ComponentModel.BackgroundWorker thread;

        /// <summary>
        /// The config is fetched here because InitControls passes it to LoadedCommon when Loaded
        /// fires.
        /// </summary>
        public ScheduleManageUC() : base()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {            
            // InitControls returns false only when LoadedCommon fails; the screen then closes
            // without loading data.
            if (!InitControls())
            {
                Close();
            }
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // 권한 체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                // Without view rights the screen closes before any query runs.
                Close();
                return;
            }

            // First load of the current month, using the LimitInterval that InitControls set.
            RefreshSheet();
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
        }

        private bool InitControls()
        {
            // 초기화
            if (!LoadedCommon(m_cfgForm))
            {
                return false;
            }            

            dtpDate.ToDay();

            // The first day of the current month is rebuilt from text, and toDate is the first of
            // the next month, so LimitInterval spans exactly one month.
            DateTime fromDate = DateTime.Parse(DateTime.Today.ToString("yyyy-MM-01"));
            DateTime toDate = fromDate.AddMonths(1);

            dataScheduler1.LimitInterval = new TimeInterval(fromDate, toDate);

            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                DateTime firstDate = new DateTime(fromDate.Year, fromDate.Month, 1);
                int nDayCnt = System.DateTime.DaysInMonth(fromDate.Year, fromDate.Month);
                int nFirstDay = (int)firstDate.DayOfWeek;
                // Weeks needed = ceil((weekday index of the 1st, Sunday = 0) + days in month) /
                // 7). A 30-day month starting on Wednesday gives (3 + 30) / 7 = 4.71, so 5 weeks.
                // A 28-day month starting on Sunday gives 28 / 7 = 4 weeks.
                double nWeekCnt = (nFirstDay + nDayCnt) / 7.0;
                int nWeekCntResult = (int)Math.Ceiling(nWeekCnt);
                dataScheduler1.MonthView.WeekCount = nWeekCntResult;
            }

            // Charge 초기화
            List<KeyValuePair<int, string>> lstCharge = new List<KeyValuePair<int, string>>();
            // The list index is what RefreshSheet, RefreshSheet_Day and DataDelete switch on: 0 =
            // shared (ocode 0, charge_code 0), 1 = the user's office, 2 = personal by charge_code.
            lstCharge.Add(new KeyValuePair<int, string>(0, "전체공용"));
            lstCharge.Add(new KeyValuePair<int, string>(1, "사업장용"));
            lstCharge.Add(new KeyValuePair<int, string>(2, "개인용"));

            cmbCharge.ItemsSource = lstCharge;
            // This first selection has no removed items, so cmbCharge_SelectionChanged returns
            // early and no query runs yet.
            cmbCharge.SelectedIndex = 0;

            // 구분 초기화
            FillComboBoxUtil.Fill(cmbType, SchedulesTable.GetFillComboBoxDataType());

            // Saved settings are stored as text. The hide-closed flag defaults to false and the
            // start-up notice to true.
            chkHidden.IsChecked = bool.Parse(m_cfgForm.GetValue("스케줄관리_종결숨김", false.ToString()));
            chkShowStart.IsChecked = bool.Parse(GVar.ConfigPC.GetValue("스케줄관리_시작시알림", true.ToString()));

            dtpDate.ToDay();
            SchedulerStorage storage = this.dataScheduler1.Storage;
            Resource resource = storage.CreateResource(101);
            // Selects the current moment as a zero-length interval on resource 101, so today is
            // highlighted in the opening month.
            this.dataScheduler1.ActiveView.SetSelection(new TimeInterval(DateTime.Now, new TimeSpan(0, 0, 0)), resource);            
            this.dataScheduler1.GroupType = SchedulerGroupType.Resource;

            // The employee box starts on the logged-in user. RefreshSheet only uses it in personal
            // scope while it is enabled.
            fbEmployee.SetTextCode(GVar.LoginUser.UserCode, GVar.LoginUser.UserName);

            return true;
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F5 runs a query and F7 opens print preview, but only without modifier keys.
            switch (e.Key)
            {
                case System.Windows.Input.Key.F5:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        btnQuery.PerformClick();
                    }
                    break;

                case System.Windows.Input.Key.F7:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        btnPrint.PerformClick();
                    }
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MJSchedulerReport report = new MJSchedulerReport();

                // The print adapter covers the whole LimitInterval, so the printout holds the
                // month or day on screen.
                printAdapter.SchedulerControl = dataScheduler1;
                printAdapter.TimeInterval = dataScheduler1.LimitInterval;
                report.CreateDocument(true);

                // Builds a header such as "( yyyy-MM, scope )", adding the employee name only when
                // the employee box is enabled and has a code.
                string strLabel = "( ";
                strLabel += dataScheduler1.LimitInterval.Start.ToString("yyyy-MM");
                strLabel += ", " + cmbCharge.Text;
                if ( fbEmployee.IsEnabled && fbEmployee.Code != string.Empty )
                {
                    strLabel += ", " + fbEmployee.Text;
                }
                strLabel += " )";
                report.SetTopCenterText(strLabel);

                report.SetLeftCenterText(GVar.LoginUser.OfficeName);
                report.SetBottomCenterText("출력일: " + DateTime.Now.ToString("yyyy-MM-dd"));

                printingSettings.ReportInstance = report;
                printingSettings.SchedulerPrintAdapter = printAdapter;                
                SchedulerReportConfigurator configurator = new SchedulerReportConfigurator();
                // The configurator applies the report and adapter settings to the preview. Any
                // failure in building the report is shown as an error message.
                configurator.Configure(printingSettings);

                PrintHelper.ShowPrintPreview(this, printingSettings.ReportInstance, "인쇄 미리보기");
            }
            catch ( Exception ex )
            {
                MsgBox.ShowError(ex.Message.ToString());
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Day view reloads the picker's day. Any other view reloads the month in
            // LimitInterval.
            if (dataScheduler1.ActiveViewType == SchedulerViewType.Day)
            {
                RefreshSheet_Day(dtpDate.DateTime);
            }
            else
            {
                RefreshSheet();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            btnQuery.PerformClick();
        }

        // 화면 새로고침
        private void RefreshSheet(Boolean isSkipMsgBox = false)
        {
            // The scheduler is unbound while the table is rebuilt. If a query fails, the method
            // returns before rebinding, so the scheduler stays empty.
            dataScheduler1.Storage.AppointmentStorage.DataSource = null;

            string strQuery = string.Empty;
            TimeInterval ti = dataScheduler1.LimitInterval;
            // realDiv is an extra empty column. Weekly copies get their original start date in it,
            // and dataScheduler1_EditAppointmentFormShowing refuses to edit any row where it is
            // non-empty.
            strQuery = " SELECT *, '' AS realDiv" + " FROM schedules";

            // Dates are passed in already formatted as text. The grouped OR picks one-off rows
            // dated inside the interval (both ends inclusive) plus every repeating row whatever
            // its date. Weekly rows (cycle 1) are then excluded, because the second query below
            // handles them.
            strQuery += string.Format(" WHERE (start_date BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
                ti.Start.ToString("yyyy-MM-dd"),
                ti.End.ToString("yyyy-MM-dd"));
            strQuery += " OR cycle > 0  ) ";
            strQuery += " AND cycle <> 1 ";

            // Holds the filter clauses so that the same filters apply to both the main query and
            // the weekly query.
            string strSubQuery = string.Empty;
                        
            if ( chkHidden.IsChecked == true )
            {
                // Checked means closed rows (hidden non-zero) are left out entirely. Unchecked
                // means they are shown and prefixed later.
                strSubQuery += " AND hidden = 0";
            }

            switch ( cmbCharge.SelectedIndex )
            {
                case 0:
                    strSubQuery += " AND ocode = 0 AND charge_code = 0";
                    break;

                case 1:
                    strSubQuery += " AND ocode = " + GVar.LoginUser.OfficeCode + " AND charge_code = 0";
                    break;

                case 2:
                    // Personal scope uses the chosen employee only if a code is set and the box is
                    // enabled; otherwise it uses the logged-in user's code.
                    if ( fbEmployee.Code != string.Empty && fbEmployee.IsEnabled == true )
                    {
                        strSubQuery += " AND charge_code = " + fbEmployee.GetCodeToInt(0);
                    }
                    else
                    {
                        strSubQuery += " AND charge_code = " + GVar.LoginUser.UserCode;
                    }
                    break;

                default:
                    break;
            }
                        
            // Index 0 means all types. The value is quoted with any single quotes doubled.
            if ( cmbType.SelectedIndex > 0 )
            {
                strSubQuery += " AND type = '" + Convert.ToString(cmbType.SelectedValue).Replace("'", "''") + "'";
            }

            try
            {
                strQuery += strSubQuery;
                m_dtTable = GVar.Db.GetDataTable(strQuery, true, false);

                // Weekly rows whose first date is before the end of the interval. Each one is
                // expanded into weekly copies below.
                strQuery = " SELECT *, '' AS realDiv" + " FROM schedules WHERE cycle = 1 ";
                strQuery += string.Format(" AND start_date < #{0:yyyy-MM-dd}#",
                    ti.End.ToString("yyyy-MM-dd"));
                strQuery += strSubQuery;
                DataTable dtCycle = GVar.Db.GetDataTable(strQuery, true, false);

                if ( dtCycle.Rows.Count > 0 )
                {
                    // For each weekly row, pass j = 0 keeps the row itself if its first date is on
                    // or after the interval start. Each later pass steps 7 days and adds a copy
                    // when the new date is inside [Start, End], and the loop stops once the date
                    // passes End. Example: a row starting 10 days before Start is skipped at j =
                    // 0, skipped at -3 days, and added at +4, +11 and so on.
                    for ( int i = 0; i < dtCycle.Rows.Count; i++ )
                    {
                        DateTime dtStart = DateTime.Parse(dtCycle.Rows[i]["start_date"].ToString());
                        DateTime dtOrgStart = dtStart;

                        bool isBreak = false;
                        int j = 0;

                        while ( !isBreak )
                        {
                            if ( j == 0 )
                            {
                                if(dtStart.CompareTo(ti.Start) >= 0)
                                {
                                    m_dtTable.Rows.Add(dtCycle.Rows[i].ItemArray);
                                }
                            }
                            else
                            {
                                dtStart = dtStart.AddDays(7);

                                if ( dtStart.CompareTo(ti.Start) >= 0 && dtStart.CompareTo(ti.End) <= 0 )
                                {
                                    // The dtCycle row itself is overwritten, and ItemArray copies
                                    // its current values. Each added row therefore carries its own
                                    // shifted date, with realDiv marking it as a copy.
                                    dtCycle.Rows[i]["start_date"] = dtStart;
                                    dtCycle.Rows[i]["realDiv"] = dtOrgStart.ToString("yyyy-MM-dd");
                                    m_dtTable.Rows.Add(dtCycle.Rows[i].ItemArray);
                                }
                                else if ( dtStart.CompareTo(ti.End) > 0 )
                                {
                                    isBreak = true;
                                }
                            }

                            j++;
                        }
                    }
                }
                
                // 종결건 표시설정
                if ( chkHidden.IsChecked == false )
                {
                    // When closed rows are shown, their subject gets a "[종결] " prefix so they
                    // stand out in the grid.
                    for ( int i = 0; i < m_dtTable.Rows.Count; i++ )
                    {
                        if ( (bool)m_dtTable.Rows[i]["hidden"] == true )
                        {
                            m_dtTable.Rows[i]["subject"] = "[종결] " + m_dtTable.Rows[i]["subject"];
                        }
                    }
                }

                string strYMD = string.Empty;
                for ( int i = 0; i < m_dtTable.Rows.Count; i++ )
                {
                    // Only monthly (2) and yearly (3) rows are rewritten. One-off rows keep their
                    // date, and weekly rows were already expanded above.
                    switch ( int.Parse(m_dtTable.Rows[i]["cycle"].ToString()) )
                    {
                        case 0: //없음
                            break;

                        case 1: // 매주                            
                            break;
                            
                        case 2: // 매월

                            // A monthly row keeps its day of month and takes the shown year and
                            // month. If that date does not exist and the day is 29 or more, it is
                            // clamped to the month's last day. For example, day 31 in a 30-day
                            // month becomes day 30.
                            string strDay = DateTime.Parse(m_dtTable.Rows[i]["start_date"].ToString()).ToString("dd");
                            strYMD = ti.Start.ToString("yyyy-MM-") + strDay;
                            if ( false == IsDate(strYMD) )
                            {
                                // 2013-02-29 라는 오류날짜 방지
                                if ( int.Parse(strDay) >= 29 )
                                {
                                    strYMD = ti.Start.ToString("yyyy-MM-") +
                                        System.DateTime.DaysInMonth(ti.Start.Year, ti.Start.Month).ToString();
                                }
                            }

                            m_dtTable.Rows[i]["start_date"] = strYMD;

                            break;

                        case 3: // 매년

                            // A yearly row is moved only when its month matches the shown month,
                            // and it is clamped the same way: the 29th in a 28-day February
                            // becomes the 28th. Yearly rows of other months keep their stored
                            // date.
                            if ( ti.Start.Month == DateTime.Parse(m_dtTable.Rows[i]["start_date"].ToString()).Month )
                            {
                                strYMD = ti.Start.ToString("yyyy-MM-") +
                                    DateTime.Parse(m_dtTable.Rows[i]["start_date"].ToString()).ToString("dd");
                                if ( false == IsDate(strYMD) )
                                {
                                    strYMD = ti.Start.ToString("yyyy-MM-") +
                                        System.DateTime.DaysInMonth(ti.Start.Year, ti.Start.Month).ToString();
                                }
                                m_dtTable.Rows[i]["start_date"] = strYMD;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch ( Exception ex )
            {
                // The error is reported and the data source stays null.
                GMod.ExceptionCommon(ex);
                return;
            }

            dataScheduler1.Storage.AppointmentStorage.DataSource = m_dtTable;
        }

        private void RefreshSheet_Day(DateTime dt)
        {
            dataScheduler1.Storage.AppointmentStorage.DataSource = null;

            string strQuery = string.Empty;
            strQuery += " SELECT * ";
            strQuery += " FROM schedules";

            // One query for a single day. It matches one-off rows on that date; monthly rows whose
            // day-of-month text (characters 9-10 of start_date) matches; weekly rows whose WEEKDAY
            // equals DayOfWeek + 1, which turns Sunday = 0 into Sunday = 1; and yearly rows whose
            // MM-dd (characters 6-10) matches. Repeats count only if they started before this day.
            strQuery += string.Format(" WHERE (start_date = #{0:yyyy-MM-dd}#", dt.ToString("yyyy-MM-dd"));
            strQuery += string.Format("  OR (SUBSTRING(start_date, 9,2) = '{0}' AND cycle = 2 AND start_date < #{1}# )", dt.ToString("dd"), dt.ToString("yyyy-MM-dd"));
            strQuery += string.Format("  OR (WEEKDAY(start_date) = {0} AND cycle = 1 AND start_date < #{1}# ) ", ((int)dt.DayOfWeek) + 1, dt.ToString("yyyy-MM-dd"));
            strQuery += string.Format("  OR (SUBSTRING(start_date, 6,5) = '{0}' AND cycle = 3 AND start_date < #{1}# ))", dt.ToString("MM-dd"), dt.ToString("yyyy-MM-dd"));
            
            // Same filters as RefreshSheet. This query has no realDiv column.
            string strSubQuery = string.Empty;

            if ( chkHidden.IsChecked == true )
            {
                strSubQuery += " AND hidden = 0";
            }

            switch ( cmbCharge.SelectedIndex )
            {
                case 0:
                    strSubQuery += " AND ocode = 0 AND charge_code = 0";
                    break;

                case 1:
                    strSubQuery += " AND ocode = " + GVar.LoginUser.OfficeCode + " AND charge_code = 0";
                    break;

                case 2:
                    if ( fbEmployee.Code != string.Empty && fbEmployee.IsEnabled == true )
                    {
                        strSubQuery += " AND charge_code = " + fbEmployee.GetCodeToInt(0);
                    }
                    else
                    {
                        strSubQuery += " AND charge_code = " + GVar.LoginUser.UserCode;
                    }
                    break;

                default:
                    break;
            }
            

            if ( cmbType.SelectedIndex > 0 )
            {
                strSubQuery += " AND type = '" + Convert.ToString(cmbType.SelectedValue).Replace("'", "''") + "'";
            }

            try
            {
                strQuery += strSubQuery;
                m_dtTable = GVar.Db.GetDataTable(strQuery, true, false);

                // 종결건 표시설정
                if ( chkHidden.IsChecked == false )
                {
                    for ( int i = 0; i < m_dtTable.Rows.Count; i++ )
                    {
                        if ( ((bool)m_dtTable.Rows[i]["hidden"]) == true )
                        {
                            m_dtTable.Rows[i]["subject"] = "[종결] " + m_dtTable.Rows[i]["subject"];
                        }
                    }
                }

                string strYMD = string.Empty;
                string strDateType = string.Empty;
                for ( int i = 0; i < m_dtTable.Rows.Count; i++ )
                {
                    // Repeating rows take the viewed day as their date, and one-off rows keep
                    // their own. start_time is then replaced with a full date-time string: a
                    // stored "09:30" becomes "<that date> 09:30", and an empty time becomes "<that
                    // date> 00:00".
                    if ( GMod.ConvertToInt(m_dtTable.Rows[i]["cycle"].ToString()) > 0 )
                    {
                        strYMD = dt.ToString("yyyy-MM-dd");
                        strDateType = m_dtTable.Rows[i]["start_time"].ToString();
                    }
                    else
                    {
                        strYMD = DateTime.Parse(m_dtTable.Rows[i]["start_date"].ToString()).ToString("yyyy-MM-dd");
                        strDateType = m_dtTable.Rows[i]["start_time"].ToString();
                    }


                    if ( strDateType == string.Empty )
                    {
                        strDateType = strYMD + " 00:00";
                    }
                    else
                    {
                        strDateType = strYMD + " " + strDateType;
                    }

                    m_dtTable.Rows[i]["start_time"] = strDateType;
                }
            }
            catch ( Exception ex )
            {
                GMod.ExceptionCommon(ex);
                return;
            }
            
            dataScheduler1.Storage.AppointmentStorage.DataSource = m_dtTable;
        }

        /// <summary>
        /// Current-culture TryParse. RefreshSheet uses it to detect a day that does not exist in
        /// the shown month.
        /// </summary>
        protected bool IsDate(string date)
            {
            DateTime temp;
            if (DateTime.TryParse(date, out temp))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 이전 월 버튼 클릭 처리
        /// </summary>
        private void btnPrevMonth_Click(object sender, RoutedEventArgs e)        
        {
            // 현재 달력 월간이면
            // 조회 날짜를 한달을 뺀다.
            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                var il = this.dataScheduler1.LimitInterval;
                // End is recomputed from the new Start, so the interval still spans exactly one
                // month. The week count is not set here; dtpDate_EditValueChanged calls
                // ChangeWeekCount in month view.
                il.Start = il.Start.AddMonths(-1);
                il.End = il.Start.AddMonths(1);
                dtpDate.DateTime = dtpDate.DateTime.AddMonths(-1);
                dataScheduler1.LimitInterval = il;

                SchedulerStorage storage = this.dataScheduler1.Storage;
                Resource resource = storage.CreateResource(101);
                // Reselects the shifted picker date on resource 101, as InitControls does for
                // today.
                this.dataScheduler1.ActiveView.SetSelection(new TimeInterval(dtpDate.DateTime, new TimeSpan(0, 0, 0)), resource);

                btnMonthView.Content = "일별로 보기";
                RefreshSheet();
            }
            else
            {
                // Day view: steps lastDate back one day and sets a one-day LimitInterval. lastDate
                // is updated before the reload so that later steps and edits use the new day.
                var il = this.dataScheduler1.LimitInterval;
                il.Start = lastDate.AddDays(-1);
                il.End = lastDate.AddDays(-1);
                dtpDate.DateTime = il.Start;
                dataScheduler1.LimitInterval = il;
                lastDate = dtpDate.DateTime;

                RefreshSheet_Day(dtpDate.DateTime);
            }            
        }

        /// <summary>
        /// 다음 월 버튼 클릭 처리
        /// </summary>
        private void btnNextMonth_Click(object sender, RoutedEventArgs e)        
        {
            // 현재 달력 월간이면
            // 조회 날짜를 한달을 더한다.
            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                var il = this.dataScheduler1.LimitInterval;
                il.Start = il.Start.AddMonths(1);
                // Same one-month shift as btnPrevMonth_Click, forward.
                il.End = il.Start.AddMonths(1);
                dtpDate.DateTime = dtpDate.DateTime.AddMonths(1);
                dataScheduler1.LimitInterval = il;

                SchedulerStorage storage = this.dataScheduler1.Storage;
                Resource resource = storage.CreateResource(101);
                this.dataScheduler1.ActiveView.SetSelection(new TimeInterval(dtpDate.DateTime, new TimeSpan(0, 0, 0)), resource);

                btnMonthView.Content = "일별로 보기";
                RefreshSheet();
            }
            else
            {
                var il = this.dataScheduler1.LimitInterval;
                // Day view: steps lastDate forward one day and sets a one-day LimitInterval,
                // mirroring the previous-day branch.
                il.Start = lastDate.AddDays(1);
                il.End = lastDate.AddDays(1);
                dtpDate.DateTime = il.Start;
                dataScheduler1.LimitInterval = il;
                lastDate = dtpDate.DateTime;
            }
        }

        /// <summary>
        /// 월보기 버튼 클릭 처리
        /// </summary>
        private void btnMonthView_Click(object sender, RoutedEventArgs e)        
        {
            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Day )                
            {
                // Day to month: the month shown is the one containing lastDate, and lastDate stays
                // selected in it.
                DateTime fromDate = DateTime.Parse(lastDate.ToString("yyyy-MM-01"));
                DateTime toDate = fromDate.AddMonths(1);

                dataScheduler1.LimitInterval = new TimeInterval(fromDate, toDate);

                // Changing the view raises dataScheduler1_ActiveViewChanged, which remaps the
                // fields and reloads again after a short delay.
                dataScheduler1.ActiveViewType = SchedulerViewType.Month;

                if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
                {
                    DateTime firstDate = new DateTime(fromDate.Year, fromDate.Month, 1);
                    int nDayCnt = System.DateTime.DaysInMonth(fromDate.Year, fromDate.Month);
                    int nFirstDay = (int)firstDate.DayOfWeek;
                    double nWeekCnt = (nFirstDay + nDayCnt) / 7.0;
                    int nWeekCntResult = (int)Math.Ceiling(nWeekCnt);
                    dataScheduler1.MonthView.WeekCount = nWeekCntResult;
                }

                SchedulerStorage storage = this.dataScheduler1.Storage;
                Resource resource = storage.CreateResource(101);
                this.dataScheduler1.ActiveView.SetSelection(new TimeInterval(lastDate, new TimeSpan(0, 0, 0)), resource);

                btnMonthView.Content = "일별로 보기";
                RefreshSheet();
            }
            else
            {
                // Month to day: the day shown is the start of the current scheduler selection. It
                // is stored in lastDate and copied to the picker.
                dataScheduler1.ActiveViewType = SchedulerViewType.Day;
                lastDate = dataScheduler1.ActiveView.SelectedInterval.Start;
                dtpDate.DateTime = lastDate;
                btnMonthView.Content = "월별로 보기";
            }
            
        }

        private void fbEmployee_AfterFind(object sender, bool succ)
        {
            // Reloads after every employee lookup, whether or not it succeeded.
            btnQuery.PerformClick();
        }

        private void cmbCharge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No removed item means this is the first selection, such as the one set in
            // InitControls, so nothing reloads.
            if ( e.RemovedItems.Count == 0 )
            {
                return;
            }

            // The employee box is usable only in personal scope (index 2). Its state also decides
            // whether the queries and the print header use it.
            if ( cmbCharge.SelectedIndex == 2 )
            {
                fbEmployee.IsEnabled = true;
            }
            else
            {
                fbEmployee.IsEnabled = false;
            }

            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Day )
            {
                RefreshSheet_Day(dtpDate.DateTime);
            }
            else
            {
                RefreshSheet();
            }
        }

        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ( e.RemovedItems.Count == 0 )
            {
                return;
            }

            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Day )
            {
                RefreshSheet_Day(dtpDate.DateTime);
            }
            else
            {
                RefreshSheet();
            }
        }

        private void chkShowStart_Click(object sender, RoutedEventArgs e)
        {
            // 시작시 알림창 설정.
            GVar.ConfigPC.SetValue("스케줄관리_시작시알림", chkShowStart.IsChecked.ToString());
        }

        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            bool isChanged = false;
            // Only a change of month or year needs a reload. Within the same month the selection
            // is simply moved to today. In the day view dtpDate_EditValueChanged reloads the day.
            if ( dtpDate.DateTime.Month != DateTime.Now.Month ||
                dtpDate.DateTime.Year != DateTime.Now.Year )
            {
                isChanged = true;
            }
            else
            {
                isChanged = false;
            }

            dtpDate.ToDay();
            SchedulerStorage storage = this.dataScheduler1.Storage;
            Resource resource = storage.CreateResource(101);
            this.dataScheduler1.ActiveView.SetSelection(new TimeInterval(DateTime.Now, new TimeSpan(0, 0, 0)), resource);

            if ( isChanged == true && dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                RefreshSheet();
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DataDelete();
        }

        private void DataDelete()
        {
            string strWhere = string.Empty;
            string strQuestion = string.Empty;
            Appointment apt = null;

            // In personal scope, deleting is refused when the chosen employee is not the logged-in
            // user.
            if ( cmbCharge.SelectedIndex == 2 && fbEmployee.GetCodeToInt(0) != GVar.LoginUser.UserCode )
            {
                MsgBox.ShowInformation("다른사람의 스케줄은 삭제할 수 없습니다.");
                return;
            }

            List<int> NIDX = new List<int>();
                        
            // With an appointment selected, only the first selected one is deleted, identified by
            // its nidx. An empty nidx stops the delete.
            if ( dataScheduler1.SelectedAppointments.Count > 0 )
            {
                apt = dataScheduler1.SelectedAppointments[0];

                string strIdx = apt.CustomFields["nidx"].ToString();

                if ( strIdx == string.Empty )
                {
                    MsgBox.ShowInformation("스케줄을 삭제할 수 없습니다.");
                    return;
                }

                strWhere = " AND nidx = " + strIdx;

                strQuestion = "[" + apt.CustomFields["subject"].ToString() + "]를 삭제하시겠습니까?";
            }
            else
            {
                // With nothing selected, every schedule falling on seletedDate in the current
                // scope is collected: one-off rows on that date, monthly rows with the same day,
                // and yearly rows with the same MM-dd. The type and hidden filters are not applied
                // here.
                string strQuery = string.Empty;
                strQuery = " SELECT nidx FROM schedules";
                strQuery += string.Format(" WHERE ((start_date = #{0:yyyy-MM-dd}#", 
                    seletedDate.ToString("yyyy-MM-dd") );
                strQuery += " AND cycle = 0  ) ";

                strQuery += " OR (cycle = 2 AND SUBSTRING(start_date, 9,2) = '" + seletedDate.ToString("dd") + "' ) ";
                strQuery += " OR (cycle = 3 AND SUBSTRING(start_date, 6,5) = '" + seletedDate.ToString("MM-dd") + "' ) ) ";

                switch ( cmbCharge.SelectedIndex )
                {
                    case 0:
                        strWhere += " AND ocode = 0 AND charge_code = 0";
                        break;

                    case 1:
                        strWhere += " AND ocode = " + GVar.LoginUser.OfficeCode + " AND charge_code = 0";
                        break;

                    case 2:
                        if ( fbEmployee.Code != string.Empty && fbEmployee.IsEnabled == true )
                        {
                            strWhere += " AND charge_code = " + fbEmployee.GetCodeToInt(0);
                        }
                        else
                        {
                            strWhere += " AND charge_code = " + GVar.LoginUser.UserCode;
                        }
                        break;

                    default:
                        break;
                }

                strQuery += strWhere;
                DataTable dt = GVar.Db.GetDataTable(strQuery, true, false);

                if ( dt.Rows.Count > 0 )
                {
                    NIDX = dt.AsEnumerable().Select(r => GMod.ConvertToInt(r[0].ToString())).ToList();
                }

                TimeInterval ti = dataScheduler1.LimitInterval;                

                strQuery = " SELECT nidx, ";
                // WEEKDAY - 1 lines up with .NET DayOfWeek (Sunday = 0), the reverse of the +1 in
                // RefreshSheet_Day, so dtCycle.Select can match weekly rows to seletedDate's
                // weekday in memory.
                strQuery += " WEEKDAY(start_date) - 1 AS dayofweek FROM schedules WHERE cycle = 1 ";
                strQuery += string.Format(" AND start_date < #{0:yyyy-MM-dd}#", 
                    ti.End.ToString("yyyy-MM-dd") );
                strQuery += strWhere;
                DataTable dtCycle = GVar.Db.GetDataTable(strQuery, true, false);

                if ( dtCycle.Rows.Count > 0 )
                {
                    DataRow[] arrRow = dtCycle.Select(" dayofweek = " + (int)seletedDate.DayOfWeek);

                    if ( arrRow.Length > 0 )
                    {
                        List<int> NIDX2 = arrRow.AsEnumerable().Select(r => GMod.ConvertToInt(r[0].ToString())).ToList();
                        NIDX = NIDX.Concat(NIDX2).ToList();
                    }
                }

                // When IDs were found, the scope clause is replaced by an nidx list, because the
                // IDs were already selected within that scope. When none were found, the check
                // below stops the delete.
                if ( NIDX.Count > 0 )
                {
                    strWhere = " AND nidx in ( " + string.Join(", ", NIDX.ToArray()) + " ) ";
                }

                strQuestion = "모든스케줄을 삭제하시겠습니까";
            }

            // Nothing selected and no matching rows, so there is nothing to delete.
            if ( dataScheduler1.SelectedAppointments.Count == 0 && NIDX.Count == 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }

            System.Windows.MessageBoxResult ret = MsgBox.ShowYesNo(strQuestion, seletedDate.ToString("yyyy년 MM월 dd일"), false);

            if ( ret == System.Windows.MessageBoxResult.No )
            {
                return;
            }

            m_dbObject = new SchedulesTable(GVar.Db);

            // The WHERE fragment starts with " AND", in the same form as the filters built for the
            // queries. On success the screen requeries.
            if ( m_dbObject.DeleteDate(strWhere, false) == false )
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this.Owner);
            btnQuery.PerformClick();
        }

        private void dataScheduler1_PopupMenuShowing(object sender, SchedulerMenuEventArgs e)
        {
            // The scheduler's right-click menu is emptied, so no built-in commands are offered.
            e.Menu.Items.Clear();
        }

        private void dataScheduler1_EditAppointmentFormShowing(object sender, EditAppointmentFormEventArgs e)
        {
            // The built-in appointment form is cancelled and ScheduleSaveWindow is shown instead,
            // in edit mode for a selected appointment and add mode otherwise.
            e.Form = null;
            e.Cancel = true;

            ScheduleSaveWindow saveWindow = null;
            Appointment apt = null;

            if ( dataScheduler1.SelectedAppointments.Count > 0 )
            {
                saveWindow = new ScheduleSaveWindow(SaveMode.EDIT);
                saveWindow.m_SelectedDate = dataScheduler1.SelectedInterval.Start;
                apt = dataScheduler1.SelectedAppointments[0];

                // Weekly copies made by RefreshSheet carry their original date in realDiv. Editing
                // such a copy is refused, and the message shows that date.
                if ( apt.CustomFields["realDiv"].ToString() != "" )
                {
                    MsgBox.ShowExclamation("이날의 스케줄이 아닙니다. \n스케줄 날짜:" + apt.CustomFields["realDiv"].ToString());
                    return;
                }
            }
            else
            {
                saveWindow = new ScheduleSaveWindow(SaveMode.ADDNEW);
                saveWindow.m_SelectedDate = dataScheduler1.SelectedInterval.Start;
                apt = e.Appointment;
            }

            saveWindow.m_SchedulerViewType = dataScheduler1.ActiveViewType;

            saveWindow.m_apt = apt;
            saveWindow.Owner = Window.GetWindow(this);
            saveWindow.ShowDialog();

            // Reloads only if the dialog was confirmed.
            if ( saveWindow.DialogResult == true )
            {
                btnQuery.PerformClick();
            }
        }        

        private void chkHidden_Click(object sender, RoutedEventArgs e)
        {
            // Saves the flag for this user and reloads, since it changes both the SQL filter and
            // the subject prefix.
            m_cfgForm.SetValue("스케줄관리_종결숨김", chkHidden.IsChecked.ToString());
            btnQuery.PerformClick();
        }

        private void dtpDate_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Month view only recomputes LimitInterval and the week count from the picker's month.
            // It does not reload here.
            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                ChangeWeekCount();
                return;
            }
            // Day view: the picker's day becomes a one-day LimitInterval and lastDate, then is
            // reloaded.
            var il = this.dataScheduler1.LimitInterval;
            il.Start = dtpDate.DateTime;
            il.End = dtpDate.DateTime;
            dataScheduler1.LimitInterval = il;
            lastDate = dtpDate.DateTime;

            RefreshSheet_Day(dtpDate.DateTime);
        }

        private void dataScheduler1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-click on an empty slot creates a new appointment from storage; on a selected
            // one it edits that appointment. Unlike dataScheduler1_EditAppointmentFormShowing,
            // this path does not check realDiv.
            e.Handled = true;

            ScheduleSaveWindow saveWindow = null;
            Appointment apt = null;
            
            if ( dataScheduler1.SelectedAppointments.Count == 0 )
            {
                saveWindow = new ScheduleSaveWindow(SaveMode.ADDNEW);
                saveWindow.m_SelectedDate = dataScheduler1.SelectedInterval.Start;
                apt = dataScheduler1.Storage.CreateAppointment(AppointmentType.Normal);
            }
            else
            {
                saveWindow = new ScheduleSaveWindow(SaveMode.EDIT);
                saveWindow.m_SelectedDate = dataScheduler1.SelectedInterval.Start;
                apt = dataScheduler1.SelectedAppointments[0];
            }

            saveWindow.m_SchedulerViewType = dataScheduler1.ActiveViewType;

            saveWindow.m_apt = apt;
            saveWindow.Owner = Window.GetWindow(this);
            saveWindow.ShowDialog();

            // After confirmation, the month view reloads the month and the day view reloads
            // lastDate.
            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                if ( saveWindow.DialogResult == true )
                {
                    RefreshSheet();
                }
            }
            else
            {
                if ( saveWindow.DialogResult == true )
                {
                    RefreshSheet_Day(lastDate);
                }                
            }
        }

        private void dataScheduler1_SelectionChanged(object sender, EventArgs e)
        {
            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                // 해당월만 선택가능하도록.
                DateTime dt = dataScheduler1.LimitInterval.Start;
                // Only selections inside [LimitInterval.Start, LimitInterval.End) update
                // seletedDate and the picker. Clicks on leading or trailing days of neighbouring
                // months are ignored, so seletedDate keeps the last in-month day.
                if ( dt.CompareTo(dataScheduler1.ActiveView.SelectedInterval.Start) <= 0 )
                {
                    if ( dataScheduler1.LimitInterval.End.CompareTo(dataScheduler1.ActiveView.SelectedInterval.Start) > 0 )
                    {
                        seletedDate = dataScheduler1.ActiveView.SelectedInterval.Start;
                        dtpDate.DateTime = seletedDate;
                    }
                }
            }
        }

        private void dataScheduler1_AppointmentResizing(object sender, AppointmentResizeEventArgs e)
        {
            // Appointments cannot be resized by dragging.
            e.Handled = true;
            e.Allow = false;
        }

        private void dataScheduler1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Swallows every key inside the scheduler. The screen's PreviewKeyDown tunnels before
            // this one, so F5 and F7 still work.
            e.Handled = true;
        }        

        /// <summary>
        /// Same one-month interval and week-count calculation as InitControls, based on the
        /// picker's month.
        /// </summary>
        private void ChangeWeekCount()
        {
            // 날짜 변경 처리
            DateTime fromDate = DateTime.Parse(dtpDate.DateTime.ToString("yyyy-MM-01"));
            DateTime toDate = fromDate.AddMonths(1);

            dataScheduler1.LimitInterval = new TimeInterval(fromDate, toDate);

            if ( dataScheduler1.ActiveViewType == SchedulerViewType.Month )
            {
                DateTime firstDate = new DateTime(fromDate.Year, fromDate.Month, 1);
                int nDayCnt = System.DateTime.DaysInMonth(fromDate.Year, fromDate.Month);
                int nFirstDay = (int)firstDate.DayOfWeek;
                double nWeekCnt = (nFirstDay + nDayCnt) / 7.0;
                int nWeekCntResult = (int)Math.Ceiling(nWeekCnt);
                dataScheduler1.MonthView.WeekCount = nWeekCntResult;
            }
        }

        private void thread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The 50 ms sleep runs on a worker thread. RunWorkerCompleted then runs the remap and
            // reload back on the UI thread.
            System.Threading.Thread.Sleep(50);
        }

        private void thread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if(null == thisMapping)
            {
                return;
            }

            // Day view maps appointment times to start_time and end_time, which RefreshSheet_Day
            // turns into full date-times. Month view maps only start_date and no end field. The
            // matching refresh runs after the mapping is set.
            if(dataScheduler1.ActiveViewType != SchedulerViewType.Month)
            {
                dataScheduler1.ActiveViewType = SchedulerViewType.Day;

                thisMapping.Start = "start_time";
                thisMapping.End = "end_time";
                thisMapping.Subject = "subject";
                thisMapping.Description = "note";

                RefreshSheet_Day(dataScheduler1.SelectedInterval.Start);
            }
            else
            {
                dataScheduler1.ActiveViewType = SchedulerViewType.Month;

                thisMapping.Start = "start_date";
                thisMapping.End = "";
                thisMapping.Subject = "subject";
                thisMapping.Description = "note";

                RefreshSheet();
            }

            thread.Dispose();
        }

        private void ActiveViewChange()
        {
            // Each view change disposes any earlier worker and starts a fresh 50 ms delay.
            if ( thread != null )
            {
                thread.Dispose();
                thread = null;
            }

            thread = new System.ComponentModel.BackgroundWorker();

            thread.DoWork += new System.ComponentModel.DoWorkEventHandler(thread_DoWork);
            thread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(thread_RunWorkerCompleted);
            thread.RunWorkerAsync();
        }


        private void dataScheduler1_ActiveViewChanged(object sender, EventArgs e)
        {
            // View changes are ignored while thisMapping is null.
            if ( null == thisMapping )
            {
                return;
            }

            ActiveViewChange();
        }
    }

}
