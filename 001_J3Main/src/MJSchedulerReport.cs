/*
 * Adds a page header band with a centred and a left-aligned label, and a page footer band with a
 * centred label, to a scheduler report. The caller fills the three labels through the setter
 * methods before the report is printed.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraScheduler.Reporting;

namespace J3Main
{
    /// <summary>
    /// 스케줄 관리(ScheduleManageUC)의 월간 일정 인쇄 보고서 : 머리글 가운데(조회 조건), 왼쪽(사업장),
    /// 바닥글 가운데(출력일) 문구를 달력 위아래에 찍는다.
    /// </summary>
    public class MJSchedulerReport : XtraSchedulerReport
    {
        /// <summary>
        /// The labels are created with the report and placed in bands by the constructor, so a
        /// setter can be called at any point before the report is rendered.
        /// </summary>
        readonly XRLabel lblTopCenter = new XRLabel { TextAlignment = TextAlignment.MiddleCenter };
        readonly XRLabel lblLeftCenter = new XRLabel { TextAlignment = TextAlignment.MiddleLeft };
        readonly XRLabel lblBottomCenter = new XRLabel { TextAlignment = TextAlignment.MiddleCenter };

        public MJSchedulerReport()
        {
            PageHeaderBand header = new PageHeaderBand();
            header.Controls.Add(lblTopCenter);
            header.Controls.Add(lblLeftCenter);
            PageFooterBand footer = new PageFooterBand();
            footer.Controls.Add(lblBottomCenter);
            Bands.Add(header);
            Bands.Add(footer);
        }

        public void SetTopCenterText(string _text)
        {
            lblTopCenter.Text = _text;
        }

        public void SetLeftCenterText(string _text)
        {
            lblLeftCenter.Text = _text;
        }

        public void SetBottomCenterText(string _text)
        {
            lblBottomCenter.Text = _text;
        }
    }
}
