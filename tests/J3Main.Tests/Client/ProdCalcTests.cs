/*
 * Each test gets its own connection to the fixture database, installed as the global database
 * along with options read through it, which is what ModProdCalc uses; the previous globals are put
 * back when the test ends. The shared "GVar" collection keeps these tests from running alongside
 * others that touch the same globals. Each test inserts offices, products, opening stock and
 * slips, then reads the quantity of one FIFO layer by office, storehouse 1 and price.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Tests.DbObjectTests;
using MjLib.DB;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The FIFO stock that the data clearing screen (DataClearPartWindow) carries forward for each
    /// office and product through ModProdCalc.GetProdCalc_FiFo. Its SQL writes dates in Access's
    /// form (#yyyy-MM-dd#), which the database here reads as quoted dates.
    /// </summary>
    [Collection("GVar")]
    public class ProdCalcTests : IClassFixture<DbObjectFixture>, IDisposable
    {
        internal sealed class AccessDates : DbMySQL
        {
            /// <summary>
            /// Only the four-two-two digit form is rewritten, so #2024-02-01# becomes '2024-02-01'.
            /// </summary>
            protected override string EngineSql(string sql) => Regex.Replace(sql, @"#(\d{4}-\d{2}-\d{2})#", "'$1'");
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these hold the globals from
        /// before the swap.
        /// </summary>
        readonly Database m_savedDb = GVar.Db;
        readonly Options m_savedOptions = GVar.ConfigDB;

        public ProdCalcTests()
        {
            var db = new AccessDates();
            // A failed open throws here, before the globals change, so there is nothing to
            // restore.
            Assert.True(db.OpenDB(TestDb.Host, DbObjectFixture.Name, TestDb.User, TestDb.Passwd));
            GVar.Db = db;
            GVar.ConfigDB = new Options(db);
        }

        public void Dispose()
        {
            // Closes the test's own connection before the saved one is put back.
            GVar.Db.CloseDB(false);
            GVar.Db = m_savedDb;
            GVar.ConfigDB = m_savedOptions;
        }

        static void Sql(string sql) => Assert.True(GVar.Db.ExecuteNonQuery(sql) >= 0);

        /// <summary>
        /// Takes the first matching row; if no row matches, the index throws and the test fails.
        /// </summary>
        static double Qty(DataTable stock, int ocode, double price) => Convert.ToDouble(stock.Select("ocode = " + ocode + " and scode = 1 and price = " + price)[0]["qty"]);

        [Fact]
        public void OfficesStockIsNotTakenByTheLoginOfficesNegativeOpeningStock()
        {
            // The upsert and IGNORE forms let rows already in the shared database stay without an
            // error.
            Sql("INSERT INTO offices (code) VALUES (1), (2) ON DUPLICATE KEY UPDATE code = code; INSERT IGNORE INTO storehouses (code) VALUES (1)");
            Sql("INSERT INTO product_m (code, set_yn) VALUES (901, 0); INSERT INTO product_d (pcode, ocode, buyprice) VALUES (901, 1, 50), (901, 2, 50)");
            Sql("INSERT INTO stock_begin (yyyymm, pcode, ocode, scode, qty) VALUES (0, 901, 1, 1, -5)");
            Sql("INSERT INTO buy_m (midx, dealdate, ocode) VALUES (9001, '2024-01-10', 2); INSERT INTO buy_d (midx, seq, pcode, qty, tot_amt, vat, scode) VALUES (9001, 1, 901, 10, 1100, 100, 1)");

            // Office 2's purchase of 10, priced (1,100 − 100 VAT) / 10 = 100, stays whole even
            // though office 1 opens at −5.
            Assert.Equal(10, Qty(ModProdCalc.GetProdCalc_FiFo(new DateTime(2024, 2, 1), 2, "901"), 2, 100));
        }

        [Fact]
        public void SetComponentsCountOnceOnASlipWithOtherLines()
        {
            Sql("INSERT INTO offices (code) VALUES (1) ON DUPLICATE KEY UPDATE code = code; INSERT IGNORE INTO storehouses (code) VALUES (1)");
            Sql("INSERT INTO product_m (code, set_yn) VALUES (902, 0); INSERT INTO product_d (pcode, ocode, buyprice) VALUES (902, 1, 50)");
            Sql("INSERT INTO buy_m (midx, dealdate, ocode) VALUES (9002, '2024-01-10', 1); INSERT INTO buy_d (midx, seq, pcode, qty, tot_amt, vat, scode) VALUES (9002, 1, 902, 10, 1100, 100, 1)");
            // A sale and a return, each of set 903 (two of 902) on line 1 and product 904 on line 2.
            Sql("INSERT INTO sale_m (midx, dealdate, ocode) VALUES (9101, '2024-01-15', 1), (9102, '2024-01-20', 1)");
            Sql("INSERT INTO sale_d (midx, seq, pcode, qty, scode) VALUES (9101, 1, 903, 1, 1), (9101, 2, 904, 1, 1), (9102, 1, 903, -1, 1), (9102, 2, 904, -1, 1)");
            Sql("INSERT INTO sale_d_set (midx, seq, pcode, qty) VALUES (9101, 1, 902, 2), (9102, 1, 902, -2)");

            DataTable stock = ModProdCalc.GetProdCalc_FiFo(new DateTime(2024, 2, 1), 1, "902");
            Assert.Equal(8, Qty(stock, 1, 100));     // the purchase, less the set sold
            Assert.Equal(2, Qty(stock, 1, 50));      // the set returned, at the buy price
        }
    }
}
