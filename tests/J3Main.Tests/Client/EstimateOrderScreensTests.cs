/*
 * Drives the estimate, order and sale tables against the shared GVar.Db fixture in the order the
 * entry screens call them, then verifies the stored rows with SQL counts and reads. NewRow and
 * NewLine build master rows and priced lines, and the line amounts feed the receivable and stock
 * results checked later. The order and export tests install fresh Options in GVar.ConfigDB before
 * saving. The export test uses SaveWindowHelper.ExportSlip with the same validation lambda shape
 * the screens pass.
 */
using System;
using System.Data;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Tests.DbObjectTests;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The save paths of the estimate and order entry screens (EstimateSaveUC, SaleOrderSaveUC) through
    /// their tables, in the order the screens call them, an estimate's export written whole or not at
    /// all, and the required fields each table checks.
    /// </summary>
    [Collection("GVar")]
    public class EstimateOrderScreensTests : IClassFixture<DbObjectFixture>
    {
        static int Count(string table, string where) => GVar.Db.GetRowCount(table, where);

        static DataRow NewRow(TableBase table) => table.GetNewRow(GVar.Db.GetEmptyDataTable(table.TableName));

        /// <summary>
        /// Amounts follow qty × price: qty 2 at 1000 gives sup_amt 2000, vat 200 and tot_amt 2200
        /// (times 1.1, so a double close to that value). tax_type is always 1.
        /// </summary>
        static DataRow NewLine(TableBase table, DataTable lines, object midx, int pcode, double qty, double price)
        {
            DataRow line = table.GetNewRow(lines);
            line["midx"] = midx;
            line["pcode"] = pcode;
            line["pname"] = "상품" + pcode;
            line["tax_type"] = 1;
            line["qty"] = qty;
            line["price"] = price;
            line["sup_amt"] = qty * price;
            line["vat"] = qty * price / 10;
            line["tot_amt"] = qty * price * 1.1;
            line["data_creator"] = line["data_updater"] = 7;
            return line;
        }

        [Fact]
        public void EstimateForATypedCustomerIsSavedWithItsLinesAndReadBack()
        {
            var mstTable = new EstimateMstTable(GVar.Db);
            DataRow mst = NewRow(mstTable);
            mst["estidate"] = mst["deliverydate"] = new DateTime(2024, 5, 6);
            mst["ccode"] = DBNull.Value;
            mst["comp_name"] = "임의상사";
            mst["ocode"] = 1;
            mst["title"] = "사무용품";
            mst["amount"] = 3300;
            mst["data_creator"] = mst["data_updater"] = 7;
            Assert.True(mstTable.InsertRow(mst));
            // InsertRow wrote the generated key back into mst, and the lines below use it.
            int midx = (int)mst["midx"];

            var detTable = new EstimateDetTable(GVar.Db);
            DataTable lines = GVar.Db.GetEmptyDataTable(detTable.TableName);
            DataRow first = NewLine(detTable, lines, midx, 5, 2, 1000);
            first["unit"] = "EA";
            Assert.True(detTable.InsertRow(first, mst));
            Assert.True(detTable.InsertRow(NewLine(detTable, lines, midx, 6, 1, 1000), mst));
            // Each insert sets seq on the row inside lines, so the second line gets 2.
            Assert.Equal(2, lines.Rows[1]["seq"]);

            first["qty"] = 3d;
            first["tot_amt"] = 3300d;
            Assert.True(detTable.UpdateRow(first, mst));
            mst["title"] = "사무용품 견적";
            Assert.True(mstTable.UpdateRow(mst));

            DataRow stored = mstTable.GetDataRow(midx.ToString());
            // With ccode stored as null, the typed customer survives only as comp_name.
            Assert.Equal(DBNull.Value, stored["ccode"]);
            Assert.Equal("임의상사", stored["comp_name"]);
            Assert.Equal("사무용품 견적", stored["title"]);
            DataTable storedLines = GVar.Db.GetDataTable("SELECT * FROM estimate_d WHERE midx = " + midx + " ORDER BY seq");
            Assert.Equal(2, storedLines.Rows.Count);
            Assert.Equal("EA", storedLines.Rows[0]["unit"]);
            Assert.Equal(3d, storedLines.Rows[0]["qty"]);
            Assert.Equal(6, storedLines.Rows[1]["pcode"]);
        }

        [Fact]
        public void OrderIsSavedEditedAndItsRemainderDeliveredAsOneSaleSlip()
        {
            GVar.ConfigDB = new Options(GVar.Db);
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name) VALUES (41, '수주상사')");

            var mstTable = new SaleOrderMstTable(GVar.Db, BizMode.SALE);
            DataRow mst = NewRow(mstTable);
            mst["orddate"] = mst["deliverydate"] = new DateTime(2024, 6, 3);
            mst["ccode"] = 41;
            mst["ocode"] = 1;
            mst["data_creator"] = mst["data_updater"] = 7;
            Assert.True(mstTable.InsertRow(mst));
            int midx = (int)mst["midx"];

            var detTable = new SaleOrderDetTable(GVar.Db, BizMode.SALE);
            DataTable lines = GVar.Db.GetEmptyDataTable(detTable.TableName);
            DataRow first = NewLine(detTable, lines, midx, 5, 10, 1000);
            Assert.True(detTable.InsertRow(first, mst));
            Assert.True(detTable.InsertRow(NewLine(detTable, lines, midx, 6, 5, 100), mst));

            // Saved again: a changed remark and a line's quantity.
            mst["remarks"] = "오전 배송";
            // UpdateField writes only the remarks column, which is confirmed at the end.
            Assert.True(mstTable.UpdateField(mst, "remarks"));
            first["qty"] = 8d;
            first["tot_amt"] = 8800d;
            Assert.True(detTable.UpdateRow(first, mst));
            // Two of the second line were delivered before, without a slip.
            Assert.Equal(1, detTable.OrderDelivery(lines.Rows[1], 2, OrderProceedType.DELIVERY, new DateTime(2024, 6, 4), "", 0, 0));

            // Deliver all: one slip, each line's remainder on it, each delivery pointing at its slip line.
            lines = GVar.Db.GetDataTable("SELECT * FROM sale_ord_d WHERE midx = " + midx + " ORDER BY seq");
            // lines was just reread from sale_ord_d, so out_tot_qty includes the slip-less
            // delivery of 2 made above.
            var saleMstTable = new SaleMstTable(GVar.Db, BizMode.SALE);
            DataRow saleMst = NewRow(saleMstTable);
            saleMst["dealdate"] = new DateTime(2024, 6, 5);
            saleMst["ccode"] = mst["ccode"];
            saleMst["ocode"] = mst["ocode"];
            // The count after the loop expects this input type stored as 45.
            saleMst["input_type"] = DataInputPath.ORDER_DETAIL_TO_SALE;
            saleMst["data_creator"] = saleMst["data_updater"] = 7;
            Assert.True(saleMstTable.InsertRow(saleMst));
            var saleDetTable = new SaleDetTable(GVar.Db, BizMode.SALE);
            DataTable saleLines = GVar.Db.GetEmptyDataTable(saleDetTable.TableName);
            foreach (DataRow line in lines.Rows)
            {
                double remain = (double)line["qty"] - (double)line["out_tot_qty"];
                DataRow saleLine = NewLine(saleDetTable, saleLines, saleMst["midx"], (int)line["pcode"], remain, (double)line["price"]);
                saleLine["scode"] = 1;
                Assert.True(saleDetTable.InsertRow(saleLine, saleMst, true));
                // Each delivery records the slip's midx and the new sale line's seq; a positive
                // result is required.
                Assert.True(detTable.OrderDelivery(line, remain, OrderProceedType.DELIVERY, new DateTime(2024, 6, 5), "", (int)saleMst["midx"], (int)saleLine["seq"]) > 0);
            }

            Assert.Equal(1, Count("sale_m", string.Format("midx = {0} AND ccode = 41 AND input_type = 45", saleMst["midx"])));
            Assert.Equal(1, Count("sale_d", string.Format("midx = {0} AND seq = 1 AND pcode = 5 AND qty = 8", saleMst["midx"])));
            Assert.Equal(1, Count("sale_d", string.Format("midx = {0} AND seq = 2 AND pcode = 6 AND qty = 3", saleMst["midx"])));
            // Both lines are now fully out: 8 of 8, and 2 + 3 of 5.
            Assert.Equal(2, Count("sale_ord_d", "midx = " + midx + " AND out_tot_qty = qty AND delivery_qty = qty"));
            Assert.Equal(2, Count("sale_ord_sd", string.Format("midx = {0} AND dest_midx = {1} AND dealdate = '2024-06-05'", midx, saleMst["midx"])));
            // The earlier delivery stays unlinked, with dest_midx 0 and dealqty 2.
            Assert.Equal(1, Count("sale_ord_sd", string.Format("midx = {0} AND seq = 2 AND dest_midx = 0 AND dealqty = 2", midx)));
            Assert.Equal(1, Count("sale_ord_m", "midx = " + midx + " AND remarks = '오전 배송'"));
            // The receivable is the slip's tot_amt: 8 × 1100 + 3 × 110 = 9130, compared to 6
            // decimals because the amounts are doubles.
            Assert.Equal(8 * 1100 + 3 * 110, Convert.ToDouble(GVar.Db.ExecuteScalarObject("SELECT cur_recvbl FROM customers WHERE code = 41")), 6);
            // Only the 3 on the slip moved stock for product 6, starting from no row at warehouse
            // 1, so the slip-less 2 did not.
            Assert.Equal(-3d, GVar.Db.ExecuteScalarObject("SELECT qty FROM stock_current WHERE pcode = 6 AND ocode = 1 AND scode = 1"));
        }

        [Fact]
        public void EstimateExportedToASaleSlipIsWrittenWholeOrNotAtAll()
        {
            GVar.ConfigDB = new Options(GVar.Db);
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name) VALUES (42, '견적상사')");
            var estimateLines = new EstimateDetTable(GVar.Db);
            DataTable lines = GVar.Db.GetEmptyDataTable(estimateLines.TableName);
            NewLine(estimateLines, lines, 1, 75, 2, 1000);
            NewLine(estimateLines, lines, 1, 76, 2e9, 1);   // more than a sale line takes
            var saleMst = new SaleMstTable(GVar.Db, BizMode.SALE);
            DataRow mst = NewRow(saleMst);
            mst["dealdate"] = new DateTime(2024, 6, 10);
            mst["ccode"] = 42;
            mst["ocode"] = 1;
            // This is the same validation delegate shape that SaveSlip receives in the accounting
            // test.
            Func<TableBase, SaveMode, DataRow, bool> isValid = (table, saveMode, row) => table.IsValidInput(saveMode, row);
            string[] fields = { "pcode", "pname", "pnorm", "qty", "price", "sup_amt", "vat", "tot_amt", "tax_type", "box_qty", "pce_qty", "remarks" };

            // As EstimateSaveUC's 매출전환: the second line fails after the master and the first line are in.
            Assert.Equal(-1, SaveWindowHelper.ExportSlip(isValid, saleMst, mst, new SaleDetTable(GVar.Db, BizMode.SALE), lines, fields, row => row["scode"] = 1));
            // A result of -1 means nothing remains: no master, no first line, no stock row and no
            // receivable change for customer 42.
            Assert.Equal(0, Count("sale_m", "ccode = 42"));
            Assert.Equal(0, Count("sale_d", "pcode = 75"));
            Assert.Equal(0, Count("stock_current", "pcode = 75"));
            Assert.Equal(0d, Convert.ToDouble(GVar.Db.ExecuteScalarObject("SELECT cur_recvbl FROM customers WHERE code = 42")));

            // With the second line brought down to 3, the same mst row and lines export, and the
            // new master's midx comes back.
            lines.Rows[1]["qty"] = 3d;
            int midx = SaveWindowHelper.ExportSlip(isValid, saleMst, mst, new SaleDetTable(GVar.Db, BizMode.SALE), lines, fields, row => row["scode"] = 1);
            // Both the master and each exported line carry input_type 1.
            Assert.Equal(1, Count("sale_m", "ccode = 42 AND input_type = 1 AND midx = " + midx));
            Assert.Equal(2, Count("sale_d", "input_type = 1 AND midx = " + midx));
        }

        [Fact]
        public void EachTableRefusesItsRequiredFieldEmpty()
        {
            var estimate = new EstimateMstTable(GVar.Db);
            DataRow row = NewRow(estimate);
            row["deliverydate"] = DateTime.Today;
            // The estimate has a delivery date but no estidate, and the refusal names estidate.
            Assert.False(estimate.InsertRow(row));
            Assert.Equal("estidate", estimate.LastInvalidErrField);

            var estimateLine = new EstimateDetTable(GVar.Db);
            row = NewRow(estimateLine);
            row["pcode"] = DBNull.Value;
            // A line is checked even with a null master, and a missing pcode is named.
            Assert.False(estimateLine.InsertRow(row, null));
            Assert.Equal("pcode", estimateLine.LastInvalidErrField);

            var order = new SaleOrderMstTable(GVar.Db, BizMode.BUY);
            row = NewRow(order);
            row["orddate"] = row["deliverydate"] = DateTime.Today;
            row["ccode"] = DBNull.Value;
            // The BUY-mode order has both dates set, so the missing customer is what fails.
            Assert.False(order.InsertRow(row));
            Assert.Equal("ccode", order.LastInvalidErrField);

            var delivery = new SaleOrderSubDetTable(GVar.Db, BizMode.BUY);
            row = NewRow(delivery);
            // An untouched delivery row is refused first on dealdate.
            Assert.False(delivery.InsertRow(row));
            Assert.Equal("dealdate", delivery.LastInvalidErrField);

            // The BUY-mode tables write to buy_ord_m and buy_ord_sd, and none of the refused
            // inserts left a row there.
            Assert.Equal(0, Count("buy_ord_m", "") + Count("buy_ord_sd", ""));
        }
    }
}
