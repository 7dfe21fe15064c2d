// Stand-in for DevExpress WPF v15.2 (scheduler printing: DevExpress.Xpf.Scheduler.Reporting and
// DevExpress.XtraScheduler.Reporting), written from the client's callers. The adapter keeps the scheduler and interval
// to print, the configurator hands them to the report, and the report's document is one landscape page with what
// the scheduler's active view shows for that interval, between the labels of the report's bands.
using System;
using System.Windows;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Scheduler.Reporting;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Reporting;

namespace DevExpress.Xpf.Scheduler.Reporting
{
    public class DXSchedulerControlPrintAdapter : FrameworkElement
    {
        public SchedulerControl SchedulerControl { get; set; }
        public TimeInterval TimeInterval { get; set; }
    }

    public class SchedulerPrintingSettings
    {
        public XtraSchedulerReport ReportInstance { get; set; }
        public DXSchedulerControlPrintAdapter SchedulerPrintAdapter { get; set; }
    }

    public class SchedulerReportConfigurator
    {
        public void Configure(SchedulerPrintingSettings settings)
        {
            if (settings.ReportInstance == null) throw new ArgumentException("The printing settings hold no report.");
            settings.ReportInstance.SchedulerAdapter = settings.SchedulerPrintAdapter;
        }
    }
}

namespace DevExpress.XtraScheduler.Reporting
{
    public class XtraSchedulerReport : XtraReports.UI.XtraReport
    {
        public DXSchedulerControlPrintAdapter SchedulerAdapter { get; set; }

        // Before an adapter with its scheduler is given, the report has no document.
        public override void CreateDocument(bool buildPagesInBackground)
        {
            var adapter = SchedulerAdapter;
            Document = adapter?.SchedulerControl == null ? null
                : PrintPages.OnePage(true, area => adapter.SchedulerControl.PrintView(adapter.TimeInterval, area), this);
        }
    }
}
