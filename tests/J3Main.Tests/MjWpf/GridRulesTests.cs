/*
 * Tests the static helpers behind MjDataGrid on plain DataTables. SubTotalRows appends labelled
 * total rows and marks them in an isSubTotal column, and GridText writes column layouts to XML and
 * reads them back. The subtotal calls run from the innermost level outward, and each later call
 * sums only the data rows, not the total rows added before it.
 */
using System.Data;
using System.Linq;
using MjWpfControls;
using Xunit;

namespace J3Main.Tests.MjWpf
{
    // The rules MjDataGrid rests on: subtotal rows of a report (SubTotalRows) and the layout kept per grid (GridText).
    public class GridRulesTests
    {
        /// <summary>
        /// Rows are already ordered by code and then dealdate, as a report would list them.
        /// </summary>
        static DataTable Ledger()
        {
            var t = new DataTable();
            t.Columns.Add("code", typeof(int));
            t.Columns.Add("dealdate", typeof(string));
            t.Columns.Add("pname", typeof(string));
            t.Columns.Add("qty", typeof(double));
            foreach (var r in new object[][] { new object[] { 1, "01", "a", 2.0 }, new object[] { 1, "01", "b", 3.0 }, new object[] { 1, "02", "c", 5.0 }, new object[] { 2, "01", "d", 7.0 } })
                t.Rows.Add(r);
            return t;
        }

        [Fact]
        public void Subtotals_at_two_levels_and_the_grand_total_count_each_data_row_once()
        {
            var t = Ledger();
            SubTotalRows.AddSubTotals(t, new[] { "code", "dealdate" }, new[] { "qty" }, "[일계]", new[] { "pname" });
            // The day totals carry no code: the customer totals still group them with the rows before them.
            SubTotalRows.AddSubTotals(t, new[] { "code" }, new[] { "qty" }, "[업체계]", new[] { "pname" });
            SubTotalRows.AddGrandTotal(t, new[] { "qty" }, "[총 합계]", new[] { "pname" });

            var rows = t.Rows.Cast<DataRow>().Select(r => r["pname"] + "=" + r["qty"] + "/" + r["isSubTotal"]).ToArray();
            // Day totals are 2+3, 5 and 7, customer totals 10 and 7, and the grand total is 17 =
            // 2+3+5+7, so no total row is counted again; subtotal rows are flagged 1, the grand
            // total 2, and each label sits in the pname column.
            Assert.Equal(new[] { "a=2/0", "b=3/0", "[일계]=5/1", "c=5/0", "[일계]=5/1", "[업체계]=10/1", "d=7/0", "[일계]=7/1", "[업체계]=7/1", "[총 합계]=17/2" }, rows);
        }

        [Fact]
        public void A_saved_layout_comes_back_and_a_bad_one_is_ignored()
        {
            var cols = new[] { new ColumnLayout { FieldName = "qty", Width = 80.5, VisibleIndex = 2, Visible = false }, new ColumnLayout { FieldName = "pname", Width = double.NaN, VisibleIndex = -1, Visible = true } };
            var back = GridText.LayoutFromXml(GridText.LayoutToXml(cols));
            // Comparing the fields as concatenated text lets the NaN width match, since NaN never
            // equals itself as a double; the hidden column and index -1 survive too.
            Assert.Equal(cols.Select(c => c.FieldName + c.Width + c.VisibleIndex + c.Visible), back.Select(c => c.FieldName + c.Width + c.VisibleIndex + c.Visible));
            // Empty or malformed text gives an empty layout instead of throwing.
            Assert.Empty(GridText.LayoutFromXml(""));
            Assert.Empty(GridText.LayoutFromXml("<not xml"));
        }
    }
}
