using System;
using System.Collections.Generic;
using System.Data;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Tests.DbObjectTests;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The table paths and rules that the sale slip's dialogs rest on: a return line tied to its
    /// original line, a new product's multi-prices, the slip master's changed fields and customer,
    /// a slip saved only with lines and a customer, the customer discount that new slip lines
    /// take (as the POS does) and the customer's price, discount and VAT that lines typed before it
    /// take. The price lookups call WPF dialogs for event/special prices, so none is held here.
    /// </summary>
    [Collection("GVar")]
    public class SalePosDialogsTests : IClassFixture<DbObjectFixture>
    {
        static int Count(string table, string where) => GVar.Db.GetRowCount(table, where);

        static double Scalar(string sql) => Convert.ToDouble(GVar.Db.ExecuteScalarObject(sql));

        [Fact]
        public void ReturnLineIsSavedWithItsOriginalLineAndReturnsNoMoreThanWasSold()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d (midx, seq, pcode, qty, price, tot_amt) VALUES (201, 1, 51, 5, 500, 2500)");
            GVar.ConfigDB = new Options(GVar.Db);
            var det = new SaleDetTable(GVar.Db, BizMode.SALE);
            DataRow slip = GVar.Db.GetEmptyDataTable("sale_m").NewRow();
            slip["ccode"] = 0;
            slip["ocode"] = 1;

            // As SaleSaveUC adds it from SaleFind2Window's pick (its ResultMasterIdx/ResultDetailSeq).
            DataRow back = det.GetNewRow(GVar.Db.GetEmptyDataTable("sale_d"));
            back["midx"] = 202;
            back["pcode"] = 51;
            back["slip_type"] = SaleType.Return;
            back["qty"] = 3d;
            back["tax_type"] = 1;
            back["tot_amt"] = -1500d;
            back["scode"] = 1;
            back["origin_midx"] = 201;
            back["origin_seq"] = 1;
            Assert.False(det.IsValidInput(SaveMode.ADDNEW, back));   // a return takes a negative quantity
            back["qty"] = -3d;
            Assert.True(det.InsertRow(back, slip));
            Assert.Equal(1, Count("sale_d", "midx = 202 AND seq = 1 AND slip_type = 1 AND qty = -3 AND origin_midx = 201 AND origin_seq = 1"));

            back["qty"] = -6d;
            Assert.False(det.IsValidInput(SaveMode.EDIT, back));     // 3 more than the 5 sold, less the 3 back
            back["qty"] = -5d;
            Assert.True(det.IsValidInput(SaveMode.EDIT, back));
            Assert.False(det.IsValidDelete("201", "1"));             // the sale stays while a return points at it
            Assert.True(det.IsValidDelete("202", "1"));
        }

        [Fact]
        public void NewProductsMultiPriceIsSavedForIt()
        {
            // A row of MultiPriceSaveWindow's sale grid once a price is entered (nidx 0), given the
            // new product's code when ProductSaveWindow saves the product.
            var table = new MultpriceTable(GVar.Db);
            DataRow price = table.GetNewRow(GVar.Db.GetDataTable("select nidx, ocode, biztype, pcode, seq, price, price_type, remarks, data_created, data_creator, data_updated, data_updater from multi_price WHERE pcode = -1", true));
            price["nidx"] = 0;
            price["ocode"] = 1;
            price["biztype"] = (int)BizMode.SALE;
            price["pcode"] = 61;
            price["seq"] = 2;
            price["price_type"] = 2;
            price["price"] = 90d;
            price["data_creator"] = price["data_updater"] = 7;
            Assert.True(table.InsertRow(price));

            Assert.True((int)price["nidx"] > 0);
            Assert.Equal(1, Count("multi_price", "nidx = " + price["nidx"] + " AND pcode = 61 AND biztype = 1 AND seq = 2 AND ocode = 1 AND price_type = 2 AND price = 90"));
            price["remarks"] = new string('x', 101);
            Assert.False(table.InsertRow(price));
            Assert.Equal("remarks", table.LastInvalidErrField);
        }

        [Fact]
        public void SlipMasterSavesEveryChangedFieldAndMovesTheSlipToTheNewCustomer()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, cur_recvbl, cur_pt) VALUES (81, '구거래처', 5000, 30), (82, '새거래처', 100, 0)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_m (midx, dealdate, ccode, ocode) VALUES (301, '2024-07-01', 81, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d (midx, seq, pcode, tot_amt, savepoint) VALUES (301, 1, 5, 2000, 20), (301, 2, 6, 1000, 10)");
            var mst = new SaleMstTable(GVar.Db, BizMode.SALE);
            DataRow row = mst.GetDataTable("301").Rows[0];

            // As SaleSaveUC.DataSave: assign the screen's values, then save each changed field.
            TableBase.ChangedAssign(row, "dealdate", new DateTime(2024, 7, 2));
            TableBase.ChangedAssign(row, "ccode", 82);
            TableBase.ChangedAssign(row, "remarks", "이관");
            Assert.True(SaveWindowHelper.UpdateChangedFields(mst, row, field => mst.UpdateField(row, field, true)));

            Assert.Equal(DataRowState.Unchanged, row.RowState);
            Assert.Equal(1, Count("sale_m", "midx = 301 AND dealdate = '2024-07-02' AND ccode = 82 AND remarks = '이관'"));
            Assert.Equal(5000 - 3000, Scalar("SELECT cur_recvbl FROM customers WHERE code = 81"));
            Assert.Equal(100 + 3000, Scalar("SELECT cur_recvbl FROM customers WHERE code = 82"));
            // The lines keep their points, which go to the new customer (a later delete takes them off it).
            Assert.Equal(0, Scalar("SELECT cur_pt FROM customers WHERE code = 81"));
            Assert.Equal(30, Scalar("SELECT SUM(savepoint) FROM sale_d WHERE midx = 301"));
            Assert.Equal(30, Scalar("SELECT cur_pt FROM customers WHERE code = 82"));

            // Saved again (say after a failed line), the slip is already the new customer's.
            Assert.True(mst.UpdateField(row, "ccode", true));
            Assert.Equal(100 + 3000, Scalar("SELECT cur_recvbl FROM customers WHERE code = 82"));
        }

        [Fact]
        public void SlipIsSavedOnlyWithLinesAndACustomer()
        {
            GVar.ConfigDB = new Options(GVar.Db);
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name) VALUES (91, '전표상사')");
            var mst = new SaleMstTable(GVar.Db, BizMode.SALE);
            var det = new SaleDetTable(GVar.Db, BizMode.SALE);
            DataRow row = mst.GetNewRow(GVar.Db.GetEmptyDataTable("sale_m"));
            row["dealdate"] = new DateTime(2024, 8, 1);
            row["ccode"] = 91;
            row["ocode"] = 1;
            DataTable lines = GVar.Db.GetEmptyDataTable("sale_d");
            // The screens' SaveWindowHelper.Validator: each field it refuses is one message shown.
            var refused = new List<string>();
            Func<TableBase, SaveMode, DataRow, bool> isValid = (table, saveMode, r) =>
            {
                if (table.IsValidInput(saveMode, r))
                    return true;
                refused.Add(table.LastInvalidErrField);
                return false;
            };

            // As SaleSaveUC, EstimateSaveUC and SaleOrderSaveUC save: a slip with no line saves nothing.
            int midx = -1;
            Assert.False(SaveWindowHelper.SaveSlip(isValid, mst, row, ref midx, null, det, lines));
            Assert.Equal(0, Count("sale_m", "ccode = 91"));

            DataRow line = det.GetNewRow(lines);
            line["pcode"] = 5;
            line["qty"] = 2d;
            line["price"] = 500d;
            line["tot_amt"] = 1100d;
            line["tax_type"] = 1;
            line["scode"] = 1;
            // An empty customer box is assigned as no customer (SaleSaveUC, as SaleOrderSaveUC), which the master refuses.
            row["ccode"] = DBNull.Value;
            Assert.False(SaveWindowHelper.SaveSlip(isValid, mst, row, ref midx, null, det, lines));
            Assert.Equal(0, Count("sale_m", "dealdate = '2024-08-01'"));

            // A new slip whose second line the table refuses leaves neither the master nor the first line,
            // and the lines stay unsaved (added) to be saved again.
            row["ccode"] = 91;
            int savedLines = Count("sale_d", "");
            DataRow tooLong = det.GetNewRow(lines);
            tooLong.ItemArray = line.ItemArray;
            tooLong["pname"] = new string('x', 101);
            Assert.False(SaveWindowHelper.SaveSlip(isValid, mst, row, ref midx, null, det, lines));
            Assert.Equal(-1, midx);
            Assert.Equal(0, Count("sale_m", "dealdate = '2024-08-01'"));
            Assert.Equal(savedLines, Count("sale_d", ""));
            Assert.Equal(DataRowState.Added, line.RowState);
            Assert.Equal(new[] { "ccode", "pname" }, refused);

            lines.Rows.Remove(tooLong);
            Assert.True(SaveWindowHelper.SaveSlip(isValid, mst, row, ref midx, null, det, lines));
            Assert.Equal(1, Count("sale_m", "ccode = 91 AND midx = " + midx));
            // SaleSaveUC marks no input path on its lines (0); the estimate and order screens mark theirs as they build them.
            Assert.Equal(1, Count("sale_d", "seq = 1 AND input_type = 0 AND midx = " + midx));
        }

        [Fact]
        public void NewLinesTakeTheCustomersDiscountRateElseTheirCategorysForSales()
        {
            // The rate FnPrice.GetAllDiscount applies to the lines SaleSaveUC adds (through
            // SaleReCalcPrice, as the POS does).
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, sale_dcrate, buy_dcrate) VALUES (31, '할인상사', 10, 0), (32, '분류상사', 0, 0)");
            GVar.Db.ExecuteNonQuery("INSERT INTO product_m (code, name, prod_cate_code) VALUES (71, '공책', 4)");
            GVar.Db.ExecuteNonQuery("INSERT INTO product_category_dc (ccode, prod_cate_code, dc) VALUES (31, 4, 3), (32, 4, 5)");

            Assert.Equal(10, FnPrice.GetBatchDc(GVar.Db, BizMode.SALE, 31, 71));
            Assert.Equal(FnPrice.DiscountKind.CUSTOMER_DC, FnPrice.LastDcKind);
            Assert.Equal(5, FnPrice.GetBatchDc(GVar.Db, BizMode.SALE, 32, 71, 0));
            Assert.Equal(FnPrice.DiscountKind.PROD_CLASS_DC, FnPrice.LastDcKind);
            Assert.Equal(0, FnPrice.GetBatchDc(GVar.Db, BizMode.BUY, 32, 71));
        }

        [Fact]
        public void LinesTypedBeforeTheCustomerTakeItsPriceDiscountAndVat()
        {
            GVar.ConfigDB = new Options(GVar.Db);
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, vattype, sale_price_no, sale_dcrate) VALUES (33, '별도상사', 2, 1, 10)");
            GVar.Db.ExecuteNonQuery("INSERT INTO product_d (pcode, ocode, saleprice) VALUES (72, 1, 1000)");
            GVar.Db.ExecuteNonQuery("INSERT INTO multi_price (ocode, biztype, pcode, seq, price) VALUES (1, 1, 72, 1, 900)");
            // A line SaleSaveUC added with no customer: list price, no VAT, no discount.
            DataTable lines = GVar.Db.GetEmptyDataTable("sale_d");
            DataRow line = new SaleDetTable(GVar.Db, BizMode.SALE).GetNewRow(lines);
            line["pcode"] = 72;
            line["qty"] = 2d;
            line["price"] = 1000d;
            line["tax_type"] = (int)TaxType.NORMAL_TAX;
            line["tot_amt"] = 2000d;

            // The customer picked after it (SaleSaveUC.GetCustomerRow), then fbCustomer_AfterFind's recomputation.
            DataRow cust = GVar.Db.GetDataTable("SELECT code, vattype, sale_price_no AS price_no, sale_dcrate AS dcrate FROM customers WHERE code = 33").Rows[0];
            FnPrice.SaleReCalcPrice(GVar.Db, lines, cust, FnPrice.PriceReCalcKind.CUSTOMER, 100, BizMode.SALE, 1, new DateTime(2024, 9, 2));
            Assert.Equal(900d, line["price"]);
            Assert.Equal(198d, line["dc"]);         // 10% of 1,800 + 180 VAT
            Assert.Equal(162d, line["vat"]);
            Assert.Equal(1782d, line["tot_amt"]);
        }

        [Fact]
        public void LinesCopiedAtAPercentTakeTheirScaledDiscountOffTheAmounts()
        {
            // SaleCustChangeDialog's "copy at 90%" of a line of 2 x 1,000 with a discount of 100.
            GVar.ConfigDB = new Options(GVar.Db);
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, vattype) VALUES (34, '복사상사', 0)");
            DataTable lines = GVar.Db.GetEmptyDataTable("sale_d");
            DataRow line = new SaleDetTable(GVar.Db, BizMode.SALE).GetNewRow(lines);
            line["pcode"] = 73;
            line["qty"] = 2d;
            line["price"] = 1000d;
            line["dc"] = 100d;
            line["tax_type"] = (int)TaxType.NORMAL_TAX;
            DataRow cust = GVar.Db.GetDataTable("SELECT code, vattype FROM customers WHERE code = 34").Rows[0];

            FnPrice.SaleReCalcPrice(GVar.Db, lines, cust, FnPrice.PriceReCalcKind.COPY, 90, BizMode.SALE, 1, new DateTime(2024, 9, 2));
            Assert.Equal(900d, line["price"]);
            Assert.Equal(90d, line["dc"]);
            Assert.Equal(1710d, line["sup_amt"]);
            Assert.Equal(1710d, line["tot_amt"]);
        }
    }
}
