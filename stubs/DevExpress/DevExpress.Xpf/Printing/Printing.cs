// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Printing and DevExpress.XtraReports.UI), written from the
// client's callers. Documents are not rendered: creating one does nothing, and the preview is an empty window
// holding the model.
using System.Windows;
using DevExpress.XtraReports.UI;

namespace DevExpress.Xpf.Printing
{
    public interface IDocumentSource { }

    public class PrintableControlLink : IDocumentSource
    {
        public PrintableControlLink(UIElement printableControl) { PrintableControl = printableControl; }
        public UIElement PrintableControl { get; }
        public bool Landscape { get; set; }
        public void CreateDocument(bool buildPagesInBackground) { }
    }

    public class LinkPreviewModel
    {
        public LinkPreviewModel(PrintableControlLink link) { Link = link; }
        public PrintableControlLink Link { get; }
        public bool IsOpenButtonVisible { get; set; } = true;
        public bool IsSaveButtonVisible { get; set; } = true;
        public bool IsDocumentMapVisible { get; set; } = true;
        public bool IsSendVisible { get; set; } = true;
    }

    public class DocumentPreviewWindow : Window
    {
        public object Model { get; set; }
    }

    public static class PrintHelper
    {
        public static void ShowPrintPreview(FrameworkElement owner, XtraReport report, string title)
        {
            report.CreateDocument(false);
            new DocumentPreviewWindow { Owner = owner == null ? null : Window.GetWindow(owner), Title = title, Model = report }.ShowDialog();
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : System.ComponentModel.Component
    {
        public virtual void CreateDocument(bool buildPagesInBackground) { }
    }
}
