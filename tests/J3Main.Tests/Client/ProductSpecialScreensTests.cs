/*
 * Tests that rows saved through the product, special price and special discount tables show up in
 * their listing queries and in the slip price lookups, and that invalid rows and unknown keys are
 * refused. Each test starts from emptied tables, with two offices and the special price option
 * switched on by the constructor. The price tests share one product and one customer, added by a
 * helper. A last test builds label printer commands from barcode settings held in a temporary XML
 * config file.
 */
using System;
using System.Data;
using System.IO;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Tests.DbObjectTests;
using MjLib;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The lists of the product, special price and special discount screens: what their rows save
    /// through the tables, what the slips' price lookups then read, and what the tables refuse.
    /// </summary>
    [Collection("GVar")]
    public class ProductSpecialScreensTests : IClassFixture<DbObjectFixture>
    {
        /// <summary>
        /// A fixed date keeps the special price lookups and the saved start and end dates
        /// independent of the day the tests run.
        /// </summary>
        static readonly DateTime Today = new DateTime(2024, 5, 10);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with these tables
        /// emptied and with offices 1 and 2 present.
        /// </summary>
        public ProductSpecialScreensTests()
        {
            GVar.Db.ExecuteNonQuery("DELETE FROM offices; DELETE FROM product_m; DELETE FROM product_d; DELETE FROM customers;"
                + " DELETE FROM special_price; DELETE FROM special_dc");
            GVar.Db.ExecuteNonQuery("INSERT INTO offices (code, name) VALUES (1, '본사'), (2, '지점')");
            // The special price option is switched on here; the price assertions below depend on
            // it.
            GVar.ConfigDB = new Options(GVar.Db) { OptUseSpecialPrice = true };
        }

        /// <summary>A product with prices 700/1000 in office 1 and a customer who buys and sells.</summary>
        static void AddProductAndCustomer()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO product_m (code, code1, name, norm) VALUES (5, '000005', '볼펜', '0.5mm')");
            GVar.Db.ExecuteNonQuery("INSERT INTO product_d (pcode, ocode, buyprice, saleprice, baseprice) VALUES (5, 1, 700, 1000, 900)");
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, code1, comp_name, biztype, ocode) VALUES (11, '000011', '한빛문구', 2, 1)");
        }

        /// <summary>
        /// Looks up product 5 for customer 11 on Today. The asserts show it returns the saved
        /// price, or -1 when no special price applies for that mode.
        /// </summary>
        static double SpecialPrice(BizMode _bizMode) => FnPrice.GetSpecialPrice(GVar.Db, 5, 11, _bizMode, Today, true);

        [Fact]
        public void ProductSavedWithItsPricesIsListedForEveryOfficeAndNeedsAName()
        {
            var products = new ProductTable(GVar.Db);
            // The WHERE 1 = 0 filter returns no rows but keeps the columns of the master and
            // detail join, so the new row can hold fields from both tables.
            DataTable dt = GVar.Db.GetDataTable("SELECT a.*, b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice, b.sale_charge_code, b.pointrate, b.cust_buy_code_d"
                + " FROM product_m AS a INNER JOIN product_d AS b ON a.code = b.pcode WHERE 1 = 0");
            DataRow row = products.GetNewRow(dt);
            row["code1"] = products.GetNewCode();
            row["code2"] = "P-1";
            row["prod_cate_code"] = row["prod_cate_code2"] = row["prod_cate_code3"] = 1;
            row["ocode"] = 1;
            row["buyprice"] = 700;
            row["saleprice"] = 1000;
            row["data_creator"] = row["data_updater"] = 7;
            // Every field but the name is set, so the check reports name as the field it refuses.
            Assert.False(products.IsValidInput(SaveMode.ADDNEW, row));
            Assert.Equal("name", products.LastInvalidErrField);

            row["name"] = "볼펜";
            Assert.True(products.InsertRow(row, true));     // as the save window does once the row is valid
            // InsertRow writes the generated key back into the row, so the listing below can be
            // checked against it.
            int code = (int)row["code"];

            // The last argument is an SQL condition on the product master (alias a), so only the
            // new product matches, and it is listed with its office 1 sale price.
            DataTable list = ProductTable.GetManageList(GVar.Db, 2, 1, "a.name LIKE '%볼%'");
            Assert.Single(list.Rows);
            Assert.Equal(code, list.Rows[0]["code"]);
            Assert.Equal(1000.0, list.Rows[0]["saleprice"]);
            Assert.Empty(ProductTable.GetManageList(GVar.Db, 1, 2, string.Empty).Rows);     // hidden ones only
            // Given the saved code as its last argument, the listing finds the product even with
            // an empty filter.
            Assert.Single(ProductTable.GetManageList(GVar.Db, 1, 0, string.Empty, code).Rows);
        }

        [Fact]
        public void SpecialPriceOfTheCustomerListIsWhatTheSlipsPriceLookupGivesUntilDeleted()
        {
            AddProductAndCustomer();
            var prices = new SpecialpriceTable(GVar.Db);
            // The customer's list is loaded here only so the new row gets its columns.
            DataTable list = SpecialpriceTable.GetListByCustomer(GVar.Db, 11, BizMode.SALE, 1);
            DataRow row = prices.GetNewRow(list);
            row["pcode"] = 5;
            row["ccode"] = 11;
            row["biztype"] = (int)BizMode.SALE;
            row["price"] = 850;
            row["data_creator"] = row["data_updater"] = 7;
            Assert.True(prices.InsertRow(row));

            Assert.Equal(850, SpecialPrice(BizMode.SALE));
            // Only a SALE row was saved, so the BUY lookup finds nothing and returns -1.
            Assert.Equal(-1, SpecialPrice(BizMode.BUY));

            // When reloaded, the list joins in the product's name and its office 1 buy price,
            // which the saved row never held.
            list = SpecialpriceTable.GetListByCustomer(GVar.Db, 11, BizMode.SALE, 1);
            Assert.Equal("볼펜", list.Rows[0]["name"]);
            Assert.Equal(700.0, list.Rows[0]["buyprice"]);
            row = list.Rows[0];
            row["price"] = 800;
            // The lookup still gives 800 although the end date is set to Today, so an end date on
            // the lookup day still applies.
            row["end_date"] = Today;
            Assert.True(prices.UpdateRow(row));
            Assert.Equal(800, SpecialPrice(BizMode.SALE));

            string nidx = row["nidx"].ToString();
            // A key that is not a number deletes nothing and returns false.
            Assert.False(prices.DeleteRow("first"));
            Assert.True(prices.DeleteRow(nidx));
            // Deleting the same key a second time returns false because the row is already gone,
            // and after that the SALE lookup falls back to -1.
            Assert.False(prices.DeleteRow(nidx));
            Assert.Equal(-1, SpecialPrice(BizMode.SALE));
        }

        [Fact]
        public void SpecialDiscountOfTheCustomerListIsSavedForItsModeAndDeletedByItsKey()
        {
            AddProductAndCustomer();
            var dcs = new SpecialDcTable(GVar.Db);
            DataRow row = dcs.GetNewRow(SpecialDcTable.GetListByCustomer(GVar.Db, 11, BizMode.SALE, 1));
            row["pcode"] = 5;
            row["ccode"] = 11;
            row["biztype"] = (int)BizMode.SALE;
            row["dc"] = 50;
            row["start_date"] = Today;
            row["data_creator"] = row["data_updater"] = 7;
            Assert.True(dcs.InsertRow(row));

            DataTable list = SpecialDcTable.GetListByCustomer(GVar.Db, 11, BizMode.SALE, 1);
            Assert.Equal(50.0, list.Rows[0]["dc"]);
            Assert.Equal(Today, list.Rows[0]["start_date"]);
            Assert.Equal(1000.0, list.Rows[0]["saleprice"]);
            // The discount was saved for SALE, so the BUY list for the same customer stays empty.
            Assert.Empty(SpecialDcTable.GetListByCustomer(GVar.Db, 11, BizMode.BUY, 1).Rows);

            Assert.False(dcs.DeleteRow("x"));
            Assert.True(dcs.DeleteRow(row["nidx"].ToString()));
            Assert.Empty(SpecialDcTable.GetListByCustomer(GVar.Db, 11, BizMode.SALE, 1).Rows);
        }

        [Fact]
        public void LabelCommandsFollowTheBarcodeSetupAcrossColumns()
        {
            // TestDb.Suffix is part of the file name, and the finally block deletes the file
            // whether or not the asserts pass.
            string cfgPath = Path.Combine(Path.GetTempPath(), "j3test_barcode" + TestDb.Suffix + ".xml");
            var pc = new XmlConfig(cfgPath);
            try
            {
                pc.SetValue("바코드인쇄_다단설정", "2");
                pc.SetValue("바코드인쇄_한단폭", "42");
                pc.SetValue("바코드인쇄_블랙라인높이", "3");
                pc.SetValue("바코드인쇄_상품명인쇄여부", true.ToString());
                pc.SetValue("바코드인쇄_상품명X좌표", "2");
                pc.SetValue("바코드인쇄_상품명Y좌표", "3");
                pc.SetValue("바코드인쇄_숫자표시여부", true.ToString());
                var dt = new DataTable();
                foreach (string col in new[] { "code1", "code2", "name", "norm", "pce_bcode1" }) dt.Columns.Add(col);
                dt.Columns.Add("saleprice", typeof(double));
                DataRow row = dt.Rows.Add("000005", "P-1", "볼펜", "0.5mm", "", 1000.0);

                // Three labels are requested on a two-column setup, and the text is expected to
                // end with PRINT 2.
                string text = ModSerialPrint.GetLabelText(pc, row, 3);

                Assert.StartsWith("SIZE 40 mm,22 mm\r\nBLINE 3 mm,0 mm\r\nDENSITY 15\r\nDIRECTION 0\r\nCLS\r\n", text);
                Assert.Contains("TEXT 16,24,\"K\",0,1,1,\"볼펜\"\r\nBARCODE 8,120,\"128\",48,1,0,1,2,\"000005\"\r\n", text);
                // Text at x 352 shows that the label in the second column is written as well.
                Assert.Contains("TEXT 352,24,", text);
                // The setup sets no key for printing the norm, so the norm is left off the label.
                Assert.DoesNotContain("0.5mm", text);
                Assert.EndsWith("PRINT 2\r\n", text);
            }
            finally
            {
                File.Delete(cfgPath);
            }
        }
    }
}
