using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;

namespace MjWpfControls
{
    /// <summary>What a grid printout carries besides the rows: its header lines and the page orientation.</summary>
    public class MjDataGridPrintContent
    {
        public class HeaderText
        {
            public string Title { get; set; } = string.Empty;
            /// <summary>The line at the top left (the office name).</summary>
            public string LeftText { get; set; } = string.Empty;
            /// <summary>The line at the top centre (the searched term).</summary>
            public string CenterText { get; set; } = string.Empty;
        }

        public HeaderText Header { get; } = new HeaderText();
        public bool IsLandscape { get; set; }
    }

    public partial class MjDataGrid
    {
        /// <summary>Prints the visible rows and printable columns under the content's header, after the print dialog: the
        /// column header on every page and the footer totals after the last row. A table wider than the page is scaled
        /// down to its width; <paramref name="fitToPage"/> prints in a smaller font.</summary>
        public void PrintDialog(MjDataGridPrintContent content, bool fitToPage = true)
        {
            var dlg = new System.Windows.Controls.PrintDialog();
            if (content.IsLandscape || IsPrintLandscape) dlg.PrintTicket.PageOrientation = PageOrientation.Landscape;
            if (dlg.ShowDialog() != true) return;
            var cols = PrintColumns();
            // Each column prints at the width the grid draws it at (ActualWidth); 80 for one never drawn.
            var paginator = new GridPaginator(content.Header, new Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight),
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fitToPage ? 9 : 11,
                cols.Select(HeaderOf).ToArray(), cols.Select(c => c.ActualWidth > 0 ? c.ActualWidth : 80).ToArray(),
                cols.Select(c => c.EditSettings?.HorizontalContentAlignment == EditSettingsHorizontalAlignment.Right).ToArray(),
                PrintRows(cols).ToList(), FooterRow(cols));
            dlg.PrintDocument(paginator, content.Header.Title);
        }

        /// <summary>Writes the printout as an HTML page to <paramref name="htmlFile"/>, to be sent by e-mail.</summary>
        public void SendEmail(MjDataGridPrintContent content, string htmlFile)
        {
            var cols = PrintColumns();
            File.WriteAllText(htmlFile, GridText.ToHtml(content.Header.Title, content.Header.LeftText, content.Header.CenterText,
                cols.Select(HeaderOf).ToList(), PrintRows(cols)), Encoding.UTF8);
        }

        /// <summary>Exports the grid to an Excel file the user names (.xlsx, or .xls when <paramref name="asXls"/>) and
        /// opens it when <paramref name="openAfterExport"/>; false when the user cancels or the file was not written.</summary>
        public bool ExportToExcel(bool asXls = false, bool openAfterExport = true)
        {
            string ext = asXls ? "xls" : "xlsx";
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = $"Excel (*.{ext})|*.{ext}", DefaultExt = ext, FileName = Name };
            if (dlg.ShowDialog(Window.GetWindow(m_owner ?? this)) != true) return false;
            var view = View as TableView ?? new TableView();
            try
            {
                // A file left from before must not pass for this export.
                File.Delete(dlg.FileName);
                if (asXls) view.ExportToXls(dlg.FileName); else view.ExportToXlsx(dlg.FileName);
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException)
            { MjLib.MsgBox.ShowError("엑셀 파일을 저장하지 못했습니다.\n" + ex.Message); return false; }
            if (!File.Exists(dlg.FileName)) return false;
            if (openAfterExport) Process.Start(dlg.FileName);
            return true;
        }

        List<GridColumn> PrintColumns() => VisibleColumns().Where(c => c.AllowPrinting).ToList();

        static string HeaderOf(GridColumn c) => c.Header?.ToString() ?? c.FieldName;

        // Data rows as shown; a group row as its grouped column's caption and value, with its group summaries under their columns.
        IEnumerable<string[]> PrintRows(List<GridColumn> cols)
        {
            var grouped = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            for (int i = 0; i < VisibleRowCount; i++)
            {
                int h = GetRowHandleByVisibleIndex(i);
                if (!IsGroupRowHandle(h))
                {
                    yield return cols.Select(c => GridText.FormatCell(ShownValue(h, c), (c.EditSettings as TextEditSettings)?.DisplayFormat ?? c.Format)).ToArray();
                    continue;
                }
                int level = 0;
                for (int p = GetParentRowHandle(h); p != InvalidRowHandle; p = GetParentRowHandle(p)) level++;
                var cells = SummaryRow(cols, GroupSummary, item => GetGroupSummaryValue(h, item));
                if (level < grouped.Count && cells.Length > 0)
                    cells[0] = (HeaderOf(grouped[level]) + ": " + GridText.FormatCell(ShownValue(h, grouped[level]), null) + " " + cells[0]).TrimEnd();
                yield return cells;
            }
        }

        // A cell's value as the grid shows it: a combo column's the text of its list's item (현금, not 0).
        object ShownValue(int rowHandle, GridColumn c)
            => c.EditSettings is ComboBoxEditSettings combo ? combo.GetDisplayText(GetCellValue(rowHandle, c)) : GetCellValue(rowHandle, c);

        // The footer totals under their columns; none when the grid has no total summary.
        string[] FooterRow(List<GridColumn> cols) => TotalSummary.Count == 0 ? null : SummaryRow(cols, TotalSummary, GetTotalSummaryValue);

        static string[] SummaryRow(List<GridColumn> cols, IEnumerable<GridSummaryItem> items, System.Func<GridSummaryItem, object> value)
            => cols.Select(c => string.Join(" ", items.Where(s => (s.ShowInColumn ?? s.FieldName) == c.FieldName).Select(s => GridText.FormatCell(value(s), s.DisplayFormat)))).ToArray();
    }

    /// <summary>The pages of a grid printout: the header lines on the first page, the column header on every page, the
    /// rows, and the footer after the last row; the table is scaled as GridText.PrintScale says.</summary>
    sealed class GridPaginator : DocumentPaginator
    {
        const double Margin = 40, Pad = 2, TitleSize = 18;
        readonly MjDataGridPrintContent.HeaderText header;
        readonly Typeface face;
        readonly double fontSize, scale, rowHeight, titleHeight;
        readonly string[] headers, footer;
        readonly double[] widths;
        readonly bool[] rightAligned;
        readonly List<string[]> rows;
        readonly List<int> pageRows;
        readonly Pen pen = new Pen(Brushes.Black, 0.5);

        public GridPaginator(MjDataGridPrintContent.HeaderText header, Size pageSize, Typeface face, double fontSize,
            string[] headers, double[] widths, bool[] rightAligned, List<string[]> rows, string[] footer)
        {
            this.header = header; this.face = face; this.fontSize = fontSize;
            this.headers = headers; this.widths = widths; this.rightAligned = rightAligned; this.rows = rows; this.footer = footer;
            PageSize = pageSize;
            double width = pageSize.Width - 2 * Margin, height = pageSize.Height - 2 * Margin;
            scale = GridText.PrintScale(widths, width);
            rowHeight = System.Math.Ceiling(fontSize * 1.4) + 2 * Pad;
            titleHeight = TitleSize * 1.6 + fontSize * 2;
            // Each page's rows fit under its column header; the first page's also under the header lines.
            int first = (int)((height - titleHeight) / scale / rowHeight) - 1, other = (int)(height / scale / rowHeight) - 1;
            pageRows = GridText.PageRowCounts(rows.Count, first, other, footer != null);
        }

        public override bool IsPageCountValid => true;
        public override int PageCount => pageRows.Count;
        public override Size PageSize { get; set; }
        public override IDocumentPaginatorSource Source => null;

        public override DocumentPage GetPage(int pageNumber)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                double y = Margin;
                if (pageNumber == 0)
                {
                    var title = Text(header.Title, true, TitleSize);
                    dc.DrawText(title, new Point((PageSize.Width - title.Width) / 2, y));
                    y += TitleSize * 1.6;
                    dc.DrawText(Text(header.LeftText, false, fontSize), new Point(Margin, y));
                    var center = Text(header.CenterText, false, fontSize);
                    dc.DrawText(center, new Point((PageSize.Width - center.Width) / 2, y));
                    y = Margin + titleHeight;
                }
                dc.PushTransform(new TranslateTransform(Margin, y));
                dc.PushTransform(new ScaleTransform(scale, scale));
                DrawRow(dc, headers, 0, true, true);
                int start = pageRows.Take(pageNumber).Sum();
                for (int i = 0; i < pageRows[pageNumber]; i++) DrawRow(dc, rows[start + i], (i + 1) * rowHeight, false, false);
                if (footer != null && pageNumber == pageRows.Count - 1) DrawRow(dc, footer, (pageRows[pageNumber] + 1) * rowHeight, true, false);
                dc.Pop();
                dc.Pop();
            }
            return new DocumentPage(visual, PageSize, new Rect(PageSize), new Rect(PageSize));
        }

        void DrawRow(DrawingContext dc, string[] cells, double y, bool bold, bool centered)
        {
            double x = 0;
            for (int c = 0; c < widths.Length; c++)
            {
                var cell = new Rect(x, y, widths[c], rowHeight);
                dc.DrawRectangle(null, pen, cell);
                var text = Text(cells[c], bold, fontSize);
                double left = centered ? x + (widths[c] - text.Width) / 2 : rightAligned[c] ? cell.Right - Pad - text.Width : x + Pad;
                dc.PushClip(new RectangleGeometry(cell));
                dc.DrawText(text, new Point(System.Math.Max(left, x + Pad), y + (rowHeight - text.Height) / 2));
                dc.Pop();
                x += widths[c];
            }
        }

        FormattedText Text(string text, bool bold, double size)
            => new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                bold ? new Typeface(face.FontFamily, face.Style, FontWeights.Bold, face.Stretch) : face, size, Brushes.Black, 1.0);
    }
}
