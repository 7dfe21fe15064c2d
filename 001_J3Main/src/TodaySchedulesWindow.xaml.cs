using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using MjLib;

namespace J3Main
{
    /// <summary>
    /// 프로그램 시작 시 오늘의 일정 알림. MainWindow 가 오늘 날짜이거나 반복(cycle > 0)인 일정을 넘기면,
    /// 그 가운데 오늘 해당하는 것만 남겨 보여 준다.
    /// </summary>
    public partial class TodaySchedulesWindow : Window
    {
        /// <summary>
        /// schedules 의 행 (start_date, start_time, subject, note, type, cycle)
        /// </summary>
        public DataTable m_SchedulesTable;

        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public TodaySchedulesWindow()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        /// <summary>
        /// 오늘 해당하지 않는 반복 일정을 빼고, 남은 일정이 있으면 true
        /// </summary>
        public bool GetIsNeedShow()
        {
            if (m_SchedulesTable == null)
            {
                return false;
            }

            DateTime today = DateTime.Today;
            for (int i = m_SchedulesTable.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = m_SchedulesTable.Rows[i];
                if (!IsDueOn(Convert.ToDateTime(row["start_date"]), Convert.ToInt32(row["cycle"]), today))
                {
                    m_SchedulesTable.Rows.RemoveAt(i);
                }
            }

            return m_SchedulesTable.Rows.Count > 0;
        }

        /// <summary>
        /// 일정이 _day 에 해당하는가. cycle 0 없음, 1 매주(같은 요일), 2 매월(같은 날, 그 달에 없는 날은
        /// 말일), 3 매년(같은 월일). 반복 일정은 시작일부터 해당한다.
        /// </summary>
        private static bool IsDueOn(DateTime _startDate, int _cycle, DateTime _day)
        {
            DateTime start = _startDate.Date;
            if (_cycle == 0 || start == _day)
            {
                return start == _day;
            }
            if (start > _day)
            {
                return false;
            }

            switch (_cycle)
            {
                case 1:
                    return start.DayOfWeek == _day.DayOfWeek;
                case 2:
                    return Math.Min(start.Day, DateTime.DaysInMonth(_day.Year, _day.Month)) == _day.Day;
                case 3:
                    return start.Month == _day.Month && start.Day == _day.Day;
                default:
                    return false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.READ_ONLY_NO_CHECKBOX);
            dataGrid1.ItemsSource = m_SchedulesTable;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
