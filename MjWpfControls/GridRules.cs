using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace MjWpfControls
{
    /// <summary>The subtotal and grand-total rows MjDataGrid adds to a report's DataTable (no WPF here). The rows are
    /// told apart by the int column "isSubTotal": 0 a data row, 1 a subtotal, 2 the grand total. Totals sum data rows
    /// only, so subtotals added at several levels never count each other.</summary>
    public static class SubTotalRows
    {
        public const string MarkColumn = "isSubTotal";

        /// <summary>After each run of data rows with the same values in <paramref name="groupFields"/> (total rows in
        /// between belong to the run before them), inserts a row with the sums of <paramref name="sumFields"/> and
        /// <paramref name="title"/> in <paramref name="titleFields"/>.</summary>
        public static void AddSubTotals(DataTable table, string[] groupFields, string[] sumFields, string title, string[] titleFields)
        {
            Mark(table);
            var sums = new decimal[sumFields.Length];
            string key = null;
            int count = 0;
            for (int i = 0; ; i++)
            {
                DataRow row = i < table.Rows.Count ? table.Rows[i] : null;
                if (row != null && IsTotal(row)) continue;
                string k = row == null ? null : string.Join("\u0001", groupFields.Select(f => row[f].ToString()));
                if (count > 0 && (row == null || k != key))
                {
                    table.Rows.InsertAt(NewTotalRow(table, sumFields, sums, title, titleFields, 1), i++);
                    sums = new decimal[sumFields.Length];
                    count = 0;
                }
                if (row == null) return;
                key = k;
                count++;
                Add(sums, row, sumFields);
            }
        }

        /// <summary>Appends a row with the sums of <paramref name="sumFields"/> over every data row.</summary>
        public static void AddGrandTotal(DataTable table, string[] sumFields, string title, string[] titleFields)
        {
            Mark(table);
            var sums = new decimal[sumFields.Length];
            foreach (DataRow row in table.Rows) if (!IsTotal(row)) Add(sums, row, sumFields);
            table.Rows.Add(NewTotalRow(table, sumFields, sums, title, titleFields, 2));
        }

        public static bool IsTotal(DataRow row) => !(row[MarkColumn] is DBNull) && Convert.ToInt32(row[MarkColumn]) != 0;

        static void Mark(DataTable table)
        {
            if (!table.Columns.Contains(MarkColumn)) table.Columns.Add(MarkColumn, typeof(int));
            foreach (DataRow row in table.Rows) if (row[MarkColumn] is DBNull) row[MarkColumn] = 0;
        }

        /// <summary>One step of a Custom footer (MjDataGrid's CustomSummary): adds the row's value to the running total
        /// unless the row is one of the total rows added here, so the footer totals the data rows once.</summary>
        public static decimal AddToCustomFooter(decimal total, object row, object value)
        {
            DataRow r = row is DataRowView v ? v.Row : row as DataRow;
            return r != null && r.Table.Columns.Contains(MarkColumn) && IsTotal(r) ? total : total + Number(value);
        }

        static void Add(decimal[] sums, DataRow row, string[] fields)
        {
            for (int j = 0; j < fields.Length; j++) sums[j] += Number(row[fields[j]]);
        }

        static decimal Number(object v) => v is string s ? NumericText.Parse(s) : v == null || v is DBNull ? 0 : Convert.ToDecimal(v, CultureInfo.InvariantCulture);

        static DataRow NewTotalRow(DataTable table, string[] sumFields, decimal[] sums, string title, string[] titleFields, int mark)
        {
            DataRow total = table.NewRow();
            for (int j = 0; j < sumFields.Length; j++)
            {
                Type t = table.Columns[sumFields[j]].DataType;
                total[sumFields[j]] = t == typeof(string) || t == typeof(object) ? (object)sums[j].ToString(CultureInfo.InvariantCulture) : Convert.ChangeType(sums[j], t, CultureInfo.InvariantCulture);
            }
            foreach (string f in titleFields)
                if (table.Columns[f].DataType == typeof(string) || table.Columns[f].DataType == typeof(object)) total[f] = title;
            total[MarkColumn] = mark;
            return total;
        }
    }

    /// <summary>One column's place in a grid's saved layout.</summary>
    public sealed class ColumnLayout
    {
        public string FieldName;
        public double Width;
        public int VisibleIndex;
        public bool Visible;
    }

    /// <summary>The layout text MjDataGrid keeps through its IConfigManager, and the text of its printouts (no WPF here).</summary>
    public static class GridText
    {
        public static string LayoutToXml(IEnumerable<ColumnLayout> columns)
            => new XElement("Layout", columns.Select(c => new XElement("Column", new XAttribute("FieldName", c.FieldName ?? ""),
                new XAttribute("Width", c.Width.ToString("R", CultureInfo.InvariantCulture)), new XAttribute("VisibleIndex", c.VisibleIndex),
                new XAttribute("Visible", c.Visible)))).ToString(SaveOptions.DisableFormatting);

        /// <summary>The columns of a saved layout; none when the text is empty or not a layout.</summary>
        public static List<ColumnLayout> LayoutFromXml(string xml)
        {
            try
            {
                return XElement.Parse(xml).Elements("Column").Select(e => new ColumnLayout
                {
                    FieldName = (string)e.Attribute("FieldName"),
                    Width = double.Parse((string)e.Attribute("Width"), CultureInfo.InvariantCulture),
                    VisibleIndex = (int)e.Attribute("VisibleIndex"),
                    Visible = (bool)e.Attribute("Visible"),
                }).ToList();
            }
            catch (Exception) { return new List<ColumnLayout>(); }
        }

        /// <summary>A cell's text: a composite format ("{0:N2}") or a plain one ("#,##0.00") applied to a number or date.</summary>
        public static string FormatCell(object value, string format)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (string.IsNullOrEmpty(format)) return value is DateTime d ? DateTerm.Text(d) : value.ToString();
            if (format.Contains("{0")) return string.Format(CultureInfo.InvariantCulture, format, value);
            return value is IFormattable f ? f.ToString(format, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>The scale a printed table takes on a page <paramref name="pageWidth"/> wide: 1, or less when its
        /// columns overflow the page, so that they fill its width.</summary>
        public static double PrintScale(IList<double> widths, double pageWidth)
        {
            double total = widths.Sum();
            return total > pageWidth ? pageWidth / total : 1;
        }

        /// <summary>The data rows on each page of a printout whose first page holds <paramref name="firstPageRows"/> rows
        /// and each further page <paramref name="pageRows"/> (under the column header each page repeats); the footer, when
        /// there is one, takes the place of a row after the last, on a page of its own when the last is full.</summary>
        public static List<int> PageRowCounts(int rowCount, int firstPageRows, int pageRows, bool footer)
        {
            var pages = new List<int>();
            int left = rowCount + (footer ? 1 : 0), room = Math.Max(1, firstPageRows);
            do
            {
                int n = Math.Min(left, room);
                pages.Add(n);
                left -= n;
                room = Math.Max(1, pageRows);
            } while (left > 0);
            if (footer) pages[pages.Count - 1]--;
            return pages;
        }

        /// <summary>A printout as an HTML page: title, the left and centre header lines, and the table.</summary>
        public static string ToHtml(string title, string left, string center, IList<string> headers, IEnumerable<string[]> rows)
        {
            Func<string, string> h = WebUtility.HtmlEncode;
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>").Append(h(title)).Append("</title></head><body>");
            sb.Append("<h2 style=\"text-align:center\">").Append(h(title)).Append("</h2><table width=\"100%\"><tr><td>").Append(h(left))
              .Append("</td><td style=\"text-align:center\">").Append(h(center)).Append("</td></tr></table>");
            sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\" style=\"border-collapse:collapse\"><tr>");
            foreach (var c in headers) sb.Append("<th>").Append(h(c)).Append("</th>");
            sb.Append("</tr>");
            foreach (var r in rows) sb.Append("<tr>").Append(string.Concat(r.Select(c => "<td>" + h(c) + "</td>"))).Append("</tr>");
            return sb.Append("</table></body></html>").ToString();
        }
    }
}
