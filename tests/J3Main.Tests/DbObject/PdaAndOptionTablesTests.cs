/*
 * Inserts and updates rows through the sale, sale-order and bankbook table classes against the
 * fixture's MariaDB database, then checks the stored rows with COUNT queries. It also reads the
 * trade-stop check with a replaced options object. All tests share the global GVar.Db that
 * DbObjectFixture opened, so rows from one test stay visible to the others in the class.
 */
using System;
using System.Data;
using J3Main.DbObject;
using Xunit;

namespace J3Main.Tests.DbObjectTests
{
    /// <summary>
    /// The tables under the PDA receive, the trade-stop option and the bank book's opening balance, on MariaDB.
    /// </summary>
    [Collection("GVar")]
    public class PdaAndOptionTablesTests : IClassFixture<DbObjectFixture>
    {
        /// <summary>
        /// Counts the rows of table that match the where text, which is passed through as raw SQL.
        /// </summary>
        static int Count(string table, string where) => GVar.Db.GetRowCount(table, where);

        [Fact]
        public void PdaSlipsKeepTheirReceiptAndOrderLinesStartWithNoDeliveries()
        {
            // The PDA's sale master carries its receipt columns; its order line has no delivery quantities.
            var mst = new SaleMstTable(GVar.Db, BizMode.SALE);
            // The empty sale_m table supplies only the column layout for the new row.
            DataRow slip = mst.GetNewRow(GVar.Db.GetEmptyDataTable("sale_m"));
            slip["dealdate"] = new DateTime(2024, 7, 1);
            slip["ccode"] = 13;
            slip["ocode"] = 1;
            slip["receipt_yn"] = 1;
            slip["receipt_date"] = new DateTime(2024, 7, 2);
            slip["data_creator"] = slip["data_updater"] = 7;
            Assert.True(mst.InsertRow(slip, true));
            Assert.Equal(1, Count("sale_m", "receipt_yn = 1 AND receipt_date = '2024-07-02'"));

            var orders = new SaleOrderDetTable(GVar.Db, BizMode.SALE);
            DataTable line = GVar.Db.GetEmptyDataTable("sale_ord_d");
            // With the delivery quantity columns gone from the row's table, the insert carries no
            // values for them, and the check below expects each stored one at 0.
            foreach (string c in new[] { "out_tot_qty", "delivery_qty", "cancel_qty", "keep_qty", "delay_qty" })
                line.Columns.Remove(c);
            DataRow row = orders.GetNewRow(line);
            row["midx"] = 40;
            row["seq"] = 0;
            row["pcode"] = 5;
            row["qty"] = 3;
            row["input_type"] = 20;
            row["data_creator"] = row["data_updater"] = 7;
            Assert.True(orders.InsertRow(row, null, true));
            Assert.Equal(1, Count("sale_ord_d", "midx = 40 AND qty = 3 AND delivery_qty = 0 AND out_tot_qty = 0 AND input_type = 20"));
        }

        [Fact]
        public void TradeStopHoldsUnlessTheOptionAllowsIt()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, tradestop_yn) VALUES (51, 'F', 1)");
            // GVar.ConfigDB is global, so it is put back in finally even when the assertion fails,
            // leaving the other tests with the options they expect.
            Options saved = GVar.ConfigDB;
            try
            {
                GVar.ConfigDB = new Options(GVar.Db) { OptAllowTStop = true };
                // Customer 51 was stored with tradestop_yn = 1, yet with OptAllowTStop set the
                // check reports no sale stop.
                Assert.False(CustomersTable.IsSaleStopYn(GVar.Db, 51));
            }
            finally
            {
                GVar.ConfigDB = saved;
            }
        }

        [Fact]
        public void BankbookOpeningBalanceMovesToAChangedMonth()
        {
            var table = new BankbookTable(GVar.Db);
            // WHERE 1 = 0 returns no rows but gives a table with bankbook's columns joined to
            // bankbook_begin's yyyymm and begin_amount, so a single row can carry the account and
            // its opening balance.
            DataTable dt = GVar.Db.GetDataTable("SELECT b.*, g.yyyymm, g.begin_amount FROM bankbook b LEFT JOIN bankbook_begin g ON b.nidx = g.bankbook_code WHERE 1 = 0", true, false);
            DataRow row = table.GetNewRow(dt);
            row["name"] = "운영자금";
            row["acntnumber"] = "123-45";
            row["yyyymm"] = 0;
            row["begin_amount"] = 1000;
            row["data_creator"] = row["data_updater"] = 7;
            Assert.True(table.InsertRow(row, true));
            // Turns the inserted values into the row's original values, as a row read back from
            // the database would have them, before the month and amount change.
            row.AcceptChanges();

            row["yyyymm"] = 202401;
            row["begin_amount"] = 2500;
            Assert.True(table.UpdateRow(row, true));
            // Relies on InsertRow having written the new bankbook's key into row["nidx"]. The
            // opening balance must now sit at 202401 with 2500, and the check below requires that
            // no row is left at month 0.
            Assert.Equal(1, Count("bankbook_begin", "yyyymm = 202401 AND begin_amount = 2500 AND bankbook_code = " + row["nidx"]));
            Assert.Equal(0, Count("bankbook_begin", "yyyymm = 0"));
        }
    }
}
