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
        /// <summary>Prints the visible rows and printable columns under the content's header, after the print dialog;
        /// <paramref name="fitToPage"/> shrinks the table to the page width.</summary>
        public void PrintDialog(MjDataGridPrintContent content, bool fitToPage = true)
        {
            var dlg = new System.Windows.Controls.PrintDialog();
            if (content.IsLandscape || IsPrintLandscape) dlg.PrintTicket.PageOrientation = PageOrientation.Landscape;
            if (dlg.ShowDialog() != true) return;
            var doc = new FlowDocument { PageWidth = dlg.PrintableAreaWidth, PageHeight = dlg.PrintableAreaHeight, ColumnWidth = dlg.PrintableAreaWidth, PagePadding = new Thickness(40), FontSize = fitToPage ? 9 : 11 };
            doc.Blocks.Add(new Paragraph(new Run(content.Header.Title)) { FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            doc.Blocks.Add(new Paragraph(new Run(content.Header.LeftText + "    " + content.Header.CenterText)));
            var table = new Table { CellSpacing = 0, BorderBrush = Brushes.Black, BorderThickness = new Thickness(0.5) };
            var cols = PrintColumns();
            foreach (var c in cols) table.Columns.Add(new TableColumn { Width = fitToPage ? GridLength.Auto : new GridLength(double.IsNaN(c.Width) ? 80 : c.Width) });
            var group = new TableRowGroup();
            group.Rows.Add(PrintRow(cols.Select(HeaderOf), true));
            foreach (var r in PrintRows(cols)) group.Rows.Add(PrintRow(r, false));
            table.RowGroups.Add(group);
            doc.Blocks.Add(table);
            dlg.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, content.Header.Title);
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
            { MjLib.MsgBox.ShowError("엑셀 파일을 저장하지 못했습니다.\n" + ex.Message); }
            if (!File.Exists(dlg.FileName)) return false;
            if (openAfterExport) Process.Start(dlg.FileName);
            return true;
        }

        List<GridColumn> PrintColumns() => VisibleColumns().Where(c => c.AllowPrinting).ToList();

        static string HeaderOf(GridColumn c) => c.Header?.ToString() ?? c.FieldName;

        IEnumerable<string[]> PrintRows(List<GridColumn> cols)
        {
            for (int i = 0; i < VisibleRowCount; i++)
            {
                int h = GetRowHandleByVisibleIndex(i);
                if (!IsGroupRowHandle(h))
                    yield return cols.Select(c => GridText.FormatCell(GetCellValue(h, c), (c.EditSettings as TextEditSettings)?.DisplayFormat ?? c.Format)).ToArray();
            }
        }

        static TableRow PrintRow(IEnumerable<string> cells, bool header)
        {
            var row = new TableRow();
            foreach (var text in cells)
                row.Cells.Add(new TableCell(new Paragraph(new Run(text))) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0.5), Padding = new Thickness(2), FontWeight = header ? FontWeights.Bold : FontWeights.Normal });
            return row;
        }
    }
}
