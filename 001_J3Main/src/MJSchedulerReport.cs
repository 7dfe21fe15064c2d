using DevExpress.XtraScheduler.Reporting;

namespace J3Main
{
    /// <summary>
    /// 스케줄 관리(ScheduleManageUC)의 월간 일정 인쇄 보고서 : 머리글 가운데(조회 조건), 왼쪽(사업장),
    /// 바닥글 가운데(출력일) 문구를 가진다.
    /// </summary>
    public class MJSchedulerReport : XtraSchedulerReport
    {
        public string TopCenterText { get; private set; }
        public string LeftCenterText { get; private set; }
        public string BottomCenterText { get; private set; }

        public void SetTopCenterText(string _text)
        {
            TopCenterText = _text;
        }

        public void SetLeftCenterText(string _text)
        {
            LeftCenterText = _text;
        }

        public void SetBottomCenterText(string _text)
        {
            BottomCenterText = _text;
        }
    }
}
