using System;
using System.Data;
using System.Linq;
using MjWpfControls;
using Xunit;

namespace J3Main.Tests.MjWpf
{
    // What MjDataGrid's footers and printouts rest on: a Custom footer's total over a report with subtotal rows,
    // and how a printed table fits the page width and spreads its rows over pages.
    public class SummaryAndPrintTests
    {
        [Fact]
        public void A_custom_footer_totals_the_data_rows_and_leaves_out_the_subtotal_rows()
        {
            var t = new DataTable();
            t.Columns.Add("pcode", typeof(int));
            t.Columns.Add("cur_qty", typeof(double));
            t.Columns.Add("memo", typeof(string));
            t.Rows.Add(1, 2.5, "1,000");
            t.Rows.Add(1, 4.0, "");
            t.Rows.Add(2, DBNull.Value, "30");
            SubTotalRows.AddSubTotals(t, new[] { "pcode" }, new[] { "cur_qty" }, "[상품계]", new[] { "memo" });
            SubTotalRows.AddGrandTotal(t, new[] { "cur_qty" }, "[합계]", new[] { "memo" });
            Assert.Equal(6, t.Rows.Count);

            // The grid hands each row shown to its CustomSummary as a DataRowView, with the field's value.
            decimal Footer(string field) => t.DefaultView.Cast<DataRowView>().Aggregate(0m, (total, r) => SubTotalRows.AddToCustomFooter(total, r, r[field]));
            Assert.Equal(6.5m, Footer("cur_qty"));
            Assert.Equal(1030m, Footer("memo"));

            // A list without subtotal rows sums every row.
            Assert.Equal(7m, new object[] { 3, 4.0, null }.Aggregate(0m, (total, v) => SubTotalRows.AddToCustomFooter(total, new object(), v)));
        }

        [Fact]
        public void A_wide_table_is_scaled_to_the_page_and_its_rows_go_over_pages_under_a_repeated_header()
        {
            // A ledger of 21 columns of 80 on a landscape page 1043 wide between the margins.
            var wide = Enumerable.Repeat(80.0, 21).ToArray();
            double scale = GridText.PrintScale(wide, 1043);
            Assert.Equal(1043, wide.Sum() * scale, 6);
            Assert.Equal(1, GridText.PrintScale(new[] { 100.0, 200.0 }, 1043));

            // 40 rows under the title on the first page, 45 on the next: the footer follows the last row.
            Assert.Equal(new[] { 40, 45, 15 }, GridText.PageRowCounts(100, 40, 45, true));
            Assert.Equal(new[] { 40, 45, 0 }, GridText.PageRowCounts(85, 40, 45, true));
            Assert.Equal(new[] { 40, 45 }, GridText.PageRowCounts(85, 40, 45, false));
            Assert.Equal(new[] { 0 }, GridText.PageRowCounts(0, 40, 45, true));
        }
    }
}
