// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Printing and DevExpress.XtraReports.UI), written from the
// client's callers. Documents are now laid out: a link's CreateDocument lays out the control it was given (the client
// links a chart) on one A4 page, landscape when asked, in the print area inside a half-inch margin, sized as the
// control's print options say; a report is laid out by its kind (the scheduler report draws its scheduler's view).
// The preview window shows the document's page in WPF's document viewer, whose print button prints it through WPF's
// PrintDialog.
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using DevExpress.XtraReports.UI;

namespace DevExpress.Xpf.Printing
{
    public interface IDocumentSource { }

    // One A4 page (96 units an inch), turned for landscape, holding the content laid out in its print area.
    static class PrintPages
    {
        const double Margin = 48;

        internal static FixedDocument OnePage(bool landscape, Func<Size, UIElement> layout)
        {
            var paper = landscape ? new Size(1122.5, 793.7) : new Size(793.7, 1122.5);
            var content = layout(new Size(paper.Width - 2 * Margin, paper.Height - 2 * Margin));
            FixedPage.SetLeft(content, Margin);
            FixedPage.SetTop(content, Margin);
            var page = new FixedPage { Width = paper.Width, Height = paper.Height, Background = Brushes.White };
            page.Children.Add(content);
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = paper;
            document.Pages.Add(new PageContent { Child = page });
            return document;
        }
    }

    public class PrintableControlLink : IDocumentSource
    {
        public PrintableControlLink(UIElement printableControl) { PrintableControl = printableControl; }
        public UIElement PrintableControl { get; }
        public bool Landscape { get; set; }
        internal FixedDocument Document { get; private set; }

        public void CreateDocument(bool buildPagesInBackground)
        {
            Document = PrintPages.OnePage(Landscape, area => ((ChartControl)PrintableControl).PrintView(area));
        }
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

    // Shows the document of its model (a link's preview model, or a report) and prints it; it has no open, save,
    // document map or send buttons, so the model's switches for them have nothing to hide.
    public class DocumentPreviewWindow : Window
    {
        readonly DocumentViewer viewer = new DocumentViewer();
        object model;

        public DocumentPreviewWindow()
        {
            Title = "인쇄 미리보기";
            Content = viewer;
            // The viewer's print button (and Ctrl+P) come down through the window first.
            CommandManager.AddPreviewExecutedHandler(this, (s, e) =>
            {
                if (e.Command != ApplicationCommands.Print) return;
                e.Handled = true;
                Print();
            });
        }

        public object Model
        {
            get => model;
            set { model = value; viewer.Document = (value as LinkPreviewModel)?.Link.Document ?? (value as XtraReport)?.Document; }
        }

        // The print dialog; the document goes to the printer the user chose, the paper turned as the page is.
        void Print()
        {
            if (!(viewer.Document is FixedDocument document)) return;
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true) return;
            var paper = document.DocumentPaginator.PageSize;
            dialog.PrintTicket.PageOrientation = paper.Width > paper.Height ? PageOrientation.Landscape : PageOrientation.Portrait;
            dialog.PrintDocument(document.DocumentPaginator, Title);
        }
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
        internal System.Windows.Documents.FixedDocument Document { get; set; }
        public virtual void CreateDocument(bool buildPagesInBackground) { }
    }
}
