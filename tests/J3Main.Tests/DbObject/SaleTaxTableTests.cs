using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using J3Main.DbObject;
using MjLib.DB;
using Xunit;

namespace J3Main.Tests.DbObjectTests
{
    /// <summary>
    /// The sales tax invoices through SaleTaxTable: a line saved under its invoice, a POS sale's invoice
    /// taken back, and the book (권) and number (호) that a new invoice gets.
    /// </summary>
    [Collection("GVar")]
    public class SaleTaxTableTests : IClassFixture<DbObjectFixture>
    {
        /// <summary>
        /// The invoice number queries are written in Access's SQL (string, len, clng, IIF, Format and
        /// &amp;); this reads them as Access does, string() refusing a negative length as Access's does.
        /// </summary>
        sealed class AccessNumbers : DbMySQL
        {
            protected override string EngineSql(string sql) =>
                Regex.Replace(sql, @"\b(string|Format|len|clng|IIF)\(", m => Functions[m.Groups[1].Value] + "(").Replace(" & ", " || ");

            static readonly Dictionary<string, string> Functions = new Dictionary<string, string>
            {
                { "string", "acc_string" }, { "Format", "acc_format" }, { "len", "CHAR_LENGTH" }, { "clng", "ROUND" }, { "IIF", "IF" },
            };
        }

        [Fact]
        public void InvoiceLineIsSavedUnderTheInvoiceItBelongsTo()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_tax_m (midx, ocode, taxsn, bookno1, bookno2, ccode, writedate) VALUES (5, 1, 1, 1, 1, 11, '2024-03-31')");
            var table = new SaleTaxTable(GVar.Db);
            // A line added to an invoice already saved.
            DataRow line = GVar.Db.GetEmptyDataTable("sale_tax_d").NewRow();
            line["midx"] = 5;
            line["seq"] = 1;
            line["dealdate"] = new DateTime(2024, 3, 31);
            line["pname"] = "사과";
            line["pnorm"] = line["unit"] = line["remarks"] = "";
            line["qty"] = 2;
            line["price"] = 500;
            line["sup_amt"] = 1000;
            line["vat"] = 100;
            line["data_creator"] = line["data_updater"] = 7;

            Assert.True(table.InsertRow_Det(line));
            Assert.Equal(1, GVar.Db.GetRowCount("sale_tax_d", "midx = 5 AND seq = 1 AND pname = '사과'"));
        }

        [Fact]
        public void CancelledPosSaleTakesItsInvoiceLinesWithTheInvoice()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d (midx, seq, pcode, taxno) VALUES (301, 1, 5, 20009), (301, 2, 6, 20009)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_tax_m (midx, ocode, writedate) VALUES (20009, 1, '2024-04-02'); INSERT INTO sale_tax_d (midx, seq, pname) VALUES (20009, 1, '사과 외 1건')");

            Assert.True(new SaleTaxTable(GVar.Db).PosDelTax(GVar.Db, 301));
            Assert.Equal(0, GVar.Db.GetRowCount("sale_tax_m", "midx = 20009") + GVar.Db.GetRowCount("sale_tax_d", "midx = 20009"));
            Assert.Equal(2, GVar.Db.GetRowCount("sale_d", "midx = 301 AND taxno IS NULL"));
        }

        [Fact]
        public void NewInvoiceTakesTheNextNumberOfItsBookAndANewBookAfter999()
        {
            var db = new AccessNumbers();
            Assert.True(db.OpenDB(TestDb.Host, DbObjectFixture.Name, TestDb.User, TestDb.Passwd));
            try
            {
                Assert.True(db.ExecuteNonQuery("SET SESSION sql_mode = CONCAT(@@sql_mode, ',PIPES_AS_CONCAT')") >= 0);
                Assert.True(db.ExecuteNonQuery("CREATE FUNCTION acc_string(n INT, c VARCHAR(1)) RETURNS TEXT DETERMINISTIC BEGIN"
                    + " IF n < 0 THEN SIGNAL SQLSTATE '22003' SET MESSAGE_TEXT = 'Invalid procedure call or argument'; END IF; RETURN REPEAT(c, n); END") >= 0);
                Assert.True(db.ExecuteNonQuery("CREATE FUNCTION acc_format(v BIGINT, p VARCHAR(20)) RETURNS VARCHAR(40) DETERMINISTIC"
                    + " RETURN LPAD(v, GREATEST(CHAR_LENGTH(p), CHAR_LENGTH(v)), '0')") >= 0);
                // The numbers of POS invoices (PosSaveTax), whose other SQL and messages can't run here.
                var table = new SaleTaxTable(db);
                MethodInfo setStartSerial = typeof(SaleTaxTable).GetMethod("SetStartSerial", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<string> next = () =>
                {
                    object[] args = { 2, "2024", null, null, null };
                    setStartSerial.Invoke(table, args);
                    return args[2] + " " + args[3] + "-" + args[4];
                };

                // Office 2's book 001 holds numbers 1 to 999 in 2024: the next invoice opens book 002.
                Assert.Equal(999, db.ExecuteNonQuery("INSERT INTO sale_tax_m (midx, ocode, taxsn, bookno1, bookno2, writedate) SELECT 40000 + seq, 2, seq, 1, seq, '2024-05-01' FROM seq_1_to_999"));
                Assert.Equal("001000 002-001", next());

                // Once book 002 holds 1 to 5, the next is its number 6.
                Assert.Equal(5, db.ExecuteNonQuery("INSERT INTO sale_tax_m (midx, ocode, taxsn, bookno1, bookno2, writedate) SELECT 41000 + seq, 2, 999 + seq, 2, seq, '2024-06-01' FROM seq_1_to_5"));
                Assert.Equal("001005 002-006", next());
            }
            finally
            {
                db.CloseDB(false);
            }
        }
    }
}
