using System;
using System.Data;
using J3Main.DbObject;
using Xunit;

namespace J3Main.Tests.DbObjectTests
{
    /// <summary>
    /// The sales tax invoices through SaleTaxTable.
    /// </summary>
    [Collection("GVar")]
    public class SaleTaxTableTests : IClassFixture<DbObjectFixture>
    {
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
    }
}
