// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Printing, DevExpress.XtraReports.UI and the label alignment of
// DevExpress.XtraPrinting), written from the client's callers. Documents are laid out: a link's CreateDocument lays
// out the control it was given (the client links a chart) on one A4 page, landscape when asked, in the print area
// inside a half-inch margin, sized as the control's print options say; a report is laid out by its kind (the scheduler
// report draws its scheduler's view) between the labels of its page header bands above and page footer bands below.
// The preview window shows the document's page in WPF's document viewer, whose print button prints it through WPF's
// PrintDialog.
using System;
using System.Collections.ObjectModel;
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

    // One A4 page (96 units an inch), turned for landscape, holding the content laid out in its print area, or for a
    // report in what its bands leave of it.
    static class PrintPages
    {
        const double Margin = 48;

        internal static FixedDocument OnePage(bool landscape, Func<Size, UIElement> layout, XtraReport report = null)
        {
            var paper = landscape ? new Size(1122.5, 793.7) : new Size(793.7, 1122.5);
            var area = new Size(paper.Width - 2 * Margin, paper.Height - 2 * Margin);
            var content = report == null ? layout(area) : WithBands(report, area, layout);
            FixedPage.SetLeft(content, Margin);
            FixedPage.SetTop(content, Margin);
            var page = new FixedPage { Width = paper.Width, Height = paper.Height, Background = Brushes.White };
            page.Children.Add(content);
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = paper;
            document.Pages.Add(new PageContent { Child = page });
            return document;
        }

        // Each band one line of its labels, a label at the left or in the centre as its alignment says: page header
        // bands above what layout draws in the height left, page footer bands below it.
        static UIElement WithBands(XtraReport report, Size area, Func<Size, UIElement> layout)
        {
            var page = new DockPanel { Width = area.Width, Height = area.Height };
            foreach (var band in report.Bands)
            {
                var line = new System.Windows.Controls.Grid { Margin = new Thickness(0, 4, 0, 4) };
                foreach (var control in band.Controls)
                    line.Children.Add(new TextBlock { Text = control.Text, FontSize = 13,
                        HorizontalAlignment = control.TextAlignment == XtraPrinting.TextAlignment.MiddleCenter
                            ? HorizontalAlignment.Center : HorizontalAlignment.Left });
                line.Measure(new Size(area.Width, double.PositiveInfinity));
                area.Height -= line.DesiredSize.Height;
                DockPanel.SetDock(line, band is PageFooterBand ? Dock.Bottom : Dock.Top);
                page.Children.Add(line);
            }
            page.Children.Add(layout(area));
            return page;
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
        public Collection<Band> Bands { get; } = new Collection<Band>();
        public virtual void CreateDocument(bool buildPagesInBackground) { }
    }

    public abstract class Band
    {
        public Collection<XRControl> Controls { get; } = new Collection<XRControl>();
    }

    public class PageHeaderBand : Band { }

    public class PageFooterBand : Band { }

    public class XRControl
    {
        public string Text { get; set; }
        public XtraPrinting.TextAlignment TextAlignment { get; set; }
    }

    public class XRLabel : XRControl { }
}

namespace DevExpress.XtraPrinting
{
    public enum TextAlignment { MiddleLeft = 16, MiddleCenter = 32 }
}
