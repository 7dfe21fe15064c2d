/*
 * Exercises the DbObject table classes against a live database reached through the static GVar.Db.
 * Each test seeds rows with raw SQL, drives one table class's insert, update, delete or static
 * query, then reads the stored result back through GetRowCount, ExecuteScalarObject or GetDataRow.
 * Both classes join the "GVar" collection, so xUnit never runs them alongside other tests that
 * read or replace GVar.Db. The set-off test and the stock helper open a second connection of type
 * AccessDates for queries that write Access-style dates; the set-off test also installs it into
 * GVar.Db and restores the saved one in a finally block.
 */
using System;
using System.Data;
using System.Linq;
using J3Main.DbObject;
using Xunit;

namespace J3Main.Tests.DbObjectTests
{
    /// <summary>
    /// The DbObject tables on MariaDB through DbMySQL. Only paths that show no WPF message are
    /// taken (Mono has no WPF), so reference checks that report through a message box are left out.
    /// </summary>
    [Collection("GVar")]
    public class DbObjectTablesTests : IClassFixture<DbObjectFixture>
    {
        /// <summary>
        /// Row count in a table through the shared connection; an empty where string is passed
        /// as-is and is expected to count every row.
        /// </summary>
        static int Count(string table, string where) => GVar.Db.GetRowCount(table, where);

        /// <summary>
        /// Converts the first column of the first row to double, so numeric columns of any stored
        /// type compare against double literals.
        /// </summary>
        static double Scalar(string sql) => Convert.ToDouble(GVar.Db.ExecuteScalarObject(sql));

        /// <summary>
        /// Builds a row shaped like the table's stored columns, with whatever defaults GetNewRow
        /// fills in for that table class.
        /// </summary>
        static DataRow NewRow(TableBase table)
        {
            return table.GetNewRow(GVar.Db.GetEmptyDataTable(table.TableName));
        }

        [Fact]
        public void CustomerCategoryNeedsANameAndNumbersTheCodeInItsOwnTable()
        {
            // Points the class at a second category table, and the later check on
            // customer_category shows that insert and update follow TableName rather than a fixed
            // name.
            var table = new CustomerCategoryTable(GVar.Db) { TableName = "customer_category2" };
            DataRow row = NewRow(table);
            row["data_creator"] = row["data_updater"] = 7;

            // With no name, validation fails before any write: the failing field is reported and
            // the table stays empty.
            Assert.False(table.InsertRow(row));
            Assert.Equal("name", table.LastInvalidErrField);
            Assert.Equal(0, Count("customer_category2", ""));

            // A code of 4 is stored directly, so the expected 5 below is one past the largest code
            // already in customer_category2.
            GVar.Db.ExecuteNonQuery("INSERT INTO customer_category2 (code, name) VALUES (4, 'old')");
            row["name"] = "도매";
            Assert.True(table.InsertRow(row, true));
            // InsertRow writes the new code back into the DataRow, so the caller can read the key
            // without querying.
            Assert.Equal(5, row["code"]);
            Assert.Equal(0, Count("customer_category", ""));

            row["name"] = "소매";
            Assert.True(table.UpdateRow(row, true));
            Assert.Equal(1, Count("customer_category2", "code = 5 AND name = '소매'"));
        }

        [Fact]
        public void CustomerBalancesMoveWithSlipsAndGiveThePreviousBalanceAtADate()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, comp_alias, cust_cate_code) VALUES (11, 'A상사', 'A', 3), (12, 'B상사', 'B', 0)");
            Assert.True(CustomersTable.UpdateCurrentBalance(GVar.Db, 11, 1000, BizMode.SALE));
            Assert.True(CustomersTable.UpdateCurrentBalance(GVar.Db, 11, 300, BizMode.BUY));
            Assert.True(CustomersTable.UpdateCurnPoint(GVar.Db, 11, 25));
            // Sale and buy balances are kept apart on the customer, and BOTH gives their
            // difference: 1000 - 300 = 700.
            Assert.Equal(1000, CustomersTable.GetCurnBalance(11, BizMode.SALE));
            Assert.Equal(300, CustomersTable.GetCurnBalance(11, BizMode.BUY));
            Assert.Equal(700, CustomersTable.GetCurnBalance(11, BizMode.BOTH));
            Assert.Equal(25, CustomersTable.GetCurnPoint(11));

            // Opening balance, then a sale and a receipt before the base date and a sale after it.
            Assert.True(CustomersTable.InsertBaseBaln(GVar.Db, "11", 50, 500, 10, "0"));
            // The second call for the same customer replaces the first rather than adding to it,
            // so 400, not 500 or 900, is the opening balance used below.
            Assert.True(CustomersTable.InsertBaseBaln(GVar.Db, "11", 0, 400, 0, "0"));   // replaces
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_m (midx, dealdate, ccode, ocode) VALUES (101, '2024-03-02', 11, 1), (102, '2024-03-10', 11, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d (midx, seq, pcode, tot_amt, savepoint) VALUES (101, 1, 5, 200, 4), (101, 2, 6, 100, 0), (102, 1, 5, 999, 0)");
            GVar.Db.ExecuteNonQuery("INSERT INTO receive (dealdate, ccode, amount, dc, usepoint) VALUES ('2024-03-05', 11, 120, 10, 2)");

            // The previous balance is taken before the given day, so slip 102 on that day is left
            // out.
            DataTable prev = CustomersTable.GetCustPrev(GVar.Db, new DateTime(2024, 3, 10), "", BizMode.BOTH, false, false, false, -1, 0, 0, "", 3);
            DataRow a = Assert.Single(prev.Rows.Cast<DataRow>());
            Assert.Equal(11, Convert.ToInt32(a["code"]));
            // 400 opening + 300 from slip 101 (200 + 100) - 132 from the receipt (120 amount + 10
            // discount + 2 points used) = 568.
            Assert.Equal(400 + 300 - 132, Convert.ToDouble(a["begin_recvbl"]));
            // Points earned on slip 101 (4) less points used on the receipt (2).
            Assert.Equal(4 - 2, Convert.ToDouble(a["begin_pt"]));
            // Through the 10th (inclusive) the later sale counts as well.
            Assert.Equal(400 + 300 - 132 + 999, CustomersTable.GetCurnBalance(GVar.Db, 11, BizMode.SALE, new DateTime(2024, 3, 10), false, 0));
            // Customer 12 has no opening balance or slips yet still gets a row, so the result has
            // one row per requested code.
            Assert.Equal(2, CustomersTable.GetCustAllPrev(GVar.Db, "2024-03-10", "11, 12").Rows.Count);

            Assert.True(new CustomersTable(GVar.Db).LoadDataTable(out DataTable cust, "12"));
            // A 101-character remarks value is rejected by UpdateRow's validation, which names the
            // field.
            cust.Rows[0]["remarks"] = new string('x', 101);
            var customers = new CustomersTable(GVar.Db);
            Assert.False(customers.UpdateRow(cust.Rows[0]));
            Assert.Equal("remarks", customers.LastInvalidErrField);
            // Loading a code that doesn't exist returns false rather than an empty table.
            Assert.False(new CustomersTable(GVar.Db).LoadDataTable(out cust, "99"));
        }

        [Fact]
        public void CreditLimitStopsOnlyAnEnforcedLimitThatTheAmountPasses()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, limit_amt, cur_recvbl, limit_amt_off_yn) VALUES (21, 'C', 1000, 800, 0), (22, 'D', 1000, 800, 1), (23, 'E', 0, 800, 0)");
            // 800 owed + 200 equals the 1000 limit exactly, which is not over; one more (201) is.
            Assert.False(CustomersTable.IsOverCreditLimit(GVar.Db, 21, 200, true));
            Assert.True(CustomersTable.IsOverCreditLimit(GVar.Db, 21, 201, true));
            // Customer 22 has limit_amt_off_yn = 1, so its limit is not enforced at any amount.
            Assert.False(CustomersTable.IsOverCreditLimit(GVar.Db, 22, 5000, true));
            // A limit of 0 is treated as no limit.
            Assert.False(CustomersTable.IsOverCreditLimit(GVar.Db, 23, 5000, true));
            Assert.False(CustomersTable.IsSaleStopYn(GVar.Db, 21));
        }

        [Fact]
        public void CreditCardNeedsANameTakesTheLoginOfficeAndGetsItsKeyBack()
        {
            var table = new CreditCardTable(GVar.Db);
            DataRow row = NewRow(table);
            // GetNewRow fills ocode with 1 before anything is set by the test.
            Assert.Equal(1, row["ocode"]);
            // Without a name the insert is refused and nothing reaches the database.
            Assert.False(table.InsertRow(row));
            Assert.Equal(0, Count("credit_card", ""));

            row["name"] = "비씨카드";
            row["fee"] = 2;
            Assert.True(table.InsertRow(row));
            int nidx = (int)row["nidx"];
            Assert.Equal("비씨카드", CreditCardTable.GetName(nidx.ToString(), GVar.Db));
            // Inserting a card also creates its ledger account, coded XC plus the card key padded
            // to four digits (key 7 gives XC0007), with ccode_type 3.
            Assert.Equal(1, Count("account_cust", string.Format("code = 'XC{0:D4}' AND ccode_type = 3 AND card_code = {0}", nidx)));

            row["fee"] = 2.5;
            row["name"] = "BC카드";
            row["cardnumber"] = "9410-1234";
            row["hidden"] = true;
            Assert.True(table.UpdateRow(row));
            // fee holds a fraction, so 2.5 must come back unrounded.
            Assert.Equal(2.5, Scalar("SELECT fee FROM credit_card WHERE nidx = " + nidx));
            // Its ledger account follows the new name, number and hidden flag.
            Assert.Equal(1, Count("account_cust", string.Format("card_code = {0} AND co_name = 'BC카드' AND comp_sn = '9410-1234' AND hidden = 1", nidx)));
            // Deleting the card removes its ledger account as well, leaving both tables empty.
            Assert.True(table.DeleteRow(nidx.ToString(), true));
            Assert.Equal(0, Count("credit_card", "") + Count("account_cust", ""));
        }

        [Fact]
        public void SaleMasterNumbersSlipsPerDayAndOfficeAndDropsOnlyEmptyMasters()
        {
            var table = new SaleMstTable(GVar.Db, BizMode.SALE);
            DataRow row = NewRow(table);
            row["ccode"] = 13;
            row["ocode"] = 1;
            row["data_creator"] = row["data_updater"] = 7;
            // The insert is refused while dealdate is unset.
            Assert.False(table.InsertRow(row));   // no date

            row["dealdate"] = new DateTime(2024, 5, 6);
            Assert.True(table.InsertRow(row));
            DataRow second = NewRow(table);
            // Copies every value, then clears midx so the insert assigns a new key instead of
            // reusing the first slip's.
            second.ItemArray = row.ItemArray;
            second["midx"] = DBNull.Value;
            Assert.True(table.InsertRow(second, true));
            // The second slip for the same day and office takes sequence 2, and the expected
            // dealnum begins with the deal date written as yyMMdd.
            Assert.Equal(2, second["dealseq"]);
            Assert.Equal("240506000207", second["dealnum"]);
            // A SALE-mode table writes only to sale_m, never to the purchase master.
            Assert.Equal(0, Count("buy_m", ""));

            int midx = (int)row["midx"];
            GVar.Db.ExecuteNonQuery("INSERT INTO workshift (code, ocode, regucode) VALUES (3, 1, 7), (8, 1, 7), (9, 2, 7)");
            table.PosCloseKeyUpdate(midx);
            // The expected key is 8, the larger of office 1's shift codes 3 and 8; office 2's
            // shift 9 is not taken.
            Assert.Equal(8, Scalar("SELECT pos_close_key FROM sale_m WHERE midx = " + midx));

            row["remarks"] = "메모";
            Assert.True(table.UpdateField(row, "remarks", true));
            // Sets the updater to 9 on the given slip alongside the update time; the remarks
            // written just before are kept.
            Assert.True(table.UpdateDataTimeOnly(midx, 9));
            Assert.Equal(1, Count("sale_m", "remarks = '메모' AND data_updater = 9"));
            // second is moved first and takes sequence 1 on the new day, so row, moved after it,
            // takes sequence 2 and the matching dealnum.
            second["dealdate"] = row["dealdate"] = new DateTime(2024, 5, 7);   // moved slips take the new day's next numbers
            Assert.True(table.UpdateField(second, "dealdate", true) && table.UpdateField(row, "dealdate", true));
            Assert.Equal(1, Count("sale_m", "dealdate = '2024-05-07' AND dealseq = 2 AND dealnum = '240507000207' AND midx = " + midx));

            // Gives the first slip a detail line, so only the second, detail-less master is
            // removed below.
            GVar.Db.ExecuteNonQuery(string.Format("INSERT INTO sale_d (midx, seq, pcode) VALUES ({0}, 1, 5)", midx));
            table.DeleteEmptyMaster(midx);
            table.DeleteEmptyMaster((int)second["midx"]);
            // One slip for customer 13 survives, and the next check shows it is the one holding a
            // detail line.
            Assert.Equal(1, Count("sale_m", "ccode = 13"));
            Assert.Equal(1, Count("sale_m", "midx = " + midx));
        }

        [Fact]
        public void OrderDeliveryRecordsTheSubDetailAndBlocksDeletingTheLine()
        {
            // Typed as TableBase so that the base overloads InsertRow(row, null, true) and
            // IsValidDelete are the ones exercised.
            TableBase table = new SaleOrderDetTable(GVar.Db, BizMode.SALE);
            DataRow row = NewRow(table);
            row["midx"] = 30;
            row["seq"] = 0;
            row["pcode"] = 5;
            row["qty"] = 10;
            row["data_creator"] = row["data_updater"] = 7;
            Assert.True(table.InsertRow(row, null, true));
            // A seq of 0 is replaced on insert by the next line number, here 1.
            Assert.Equal(1, row["seq"]);

            var det = (SaleOrderDetTable)table;
            // OrderDelivery returns the sub-detail sequence it created: 1 for the delivery of 4,
            // then 2 for the cancellation of 6.
            Assert.Equal(1, det.OrderDelivery(row, 4, OrderProceedType.DELIVERY, new DateTime(2024, 6, 1), "", 0, 0));
            Assert.Equal(2, det.OrderDelivery(row, 6, OrderProceedType.CANCEL, new DateTime(2024, 6, 2), "", 0, 0));
            DataRow stored = GVar.Db.GetDataRow("SELECT * FROM sale_ord_d WHERE midx = 30 AND seq = 1");
            // Both movements add to out_tot_qty (4 + 6 = 10), while delivery_qty and cancel_qty
            // keep them apart.
            Assert.Equal(10d, stored["out_tot_qty"]);
            Assert.Equal(4d, stored["delivery_qty"]);
            Assert.Equal(6d, stored["cancel_qty"]);
            // The cancellation is recorded as sub-detail 2 with dealtype 1.
            Assert.Equal(1, Count("sale_ord_sd", "midx = 30 AND seq = 1 AND subseq = 2 AND dealtype = 1"));
            DataRow missing = row.Table.NewRow();
            missing["midx"] = 31;
            missing["seq"] = 1;
            // For an order line that isn't stored, OrderDelivery returns -1.
            Assert.Equal(-1, det.OrderDelivery(missing, 1, OrderProceedType.DELIVERY, DateTime.Today, "", 0, 0));

            // A line that already has sub-details cannot be deleted, and a message explains why.
            Assert.False(table.IsValidDelete("30", "1"));
            Assert.NotEqual(string.Empty, table.LastInvalidErrMessage);
            GVar.Db.ExecuteNonQuery("DELETE FROM sale_ord_sd");
            // Once its sub-details are gone, the same line passes the check and is deleted.
            Assert.True(table.IsValidDelete("30", "1"));
            Assert.True(table.DeleteRow("30", "1", true));
            Assert.Equal(0, Count("sale_ord_d", ""));
        }

        [Fact]
        public void SaleHoldKeepsTheLinesOfAHoldUntilItIsTakenBack()
        {
            var table = new SaleHoldTable(GVar.Db);
            DataTable dt = GVar.Db.GetEmptyDataTable("salehold");
            for (int seq = 1; seq <= 2; seq++)
            {
                DataRow row = table.GetNewRow(dt);
                row["holdno"] = "1405000107";
                row["seq"] = seq;
                row["holddatetime"] = DateTime.Now;
                row["ccode"] = 11;
                // The second line carries pcode 0, and the hold still accepts it.
                row["pcode"] = seq == 1 ? 5 : 0;
                Assert.True(table.InsertRow(row));
            }
            DataRow other = table.GetNewRow(dt);
            other["holddatetime"] = DateTime.Now;
            other["ccode"] = 11;
            other["pcode"] = 5;
            // A line without a hold number is refused, with holdno named as the failing field.
            Assert.False(table.InsertRow(other));
            Assert.Equal("holdno", table.LastInvalidErrField);

            Assert.Equal(2, Count("salehold", "holdno = '1405000107'"));
            // DeleteHold returns how many lines it removed: both lines of the hold.
            Assert.Equal(2, SaleHoldTable.DeleteHold(GVar.Db, "1405000107"));
            Assert.Equal(0, Count("salehold", ""));
        }

        [Fact]
        public void CustomerContactNameIsFoundBySequence()
        {
            GVar.Db.ExecuteNonQuery("INSERT INTO customer_contact (ccode, seq, name) VALUES (11, 2, '김대리')");
            Assert.Equal("김대리", CustomerContactTable.GetName("2", GVar.Db));
            // A sequence that isn't a number yields an empty string, not an exception.
            Assert.Equal("", CustomerContactTable.GetName("x", GVar.Db));
        }

        [Fact]
        public void SetOffCodeIsZeroWhenTheCustomerHasNoSetOffThatDay()
        {
            // One payment for customer 21 on that day; customer 22 has none.
            GVar.Db.ExecuteNonQuery("INSERT INTO payment (nidx, ocode, dealdate, ccode, dealtype) VALUES (501, 1, '2024-05-02', 21, 4)");
            // GetSetOffCode writes an Access date (#yyyy-MM-dd#), which this database reads as a quoted date.
            var saved = GVar.Db;
            var db = new Client.ProdCalcTests.AccessDates();
            Assert.True(db.OpenDB(TestDb.Host, DbObjectFixture.Name, TestDb.User, TestDb.Passwd));
            // GetSetOffCode takes no connection and reads GVar.Db, so the Access-date connection
            // is put there for the duration of the calls.
            GVar.Db = db;
            try
            {
                // The customer with a set-off that day gets its nidx, 501; the one without gets 0.
                Assert.Equal(501, RecvPayTable.GetSetOffCode(new DateTime(2024, 5, 2), 21, BizMode.BUY));
                Assert.Equal(0, RecvPayTable.GetSetOffCode(new DateTime(2024, 5, 2), 22, BizMode.BUY));
            }
            finally
            {
                db.CloseDB(false);
                // Restores the fixture's connection even when an assertion fails, so later tests
                // in the collection don't inherit the closed one.
                GVar.Db = saved;
            }
        }

        [Fact]
        public void ReceiptLayoutLineIsSavedUnderTheLayoutItBelongsTo()
        {
            var table = new ReceiptTable(GVar.Db);
            // Inserts a layout master and returns the key InsertRow_Mast wrote back into the row.
            int Layout(string name)
            {
                DataRow m = table.GetNewRow(GVar.Db.GetEmptyDataTable("receipt_m"));
                m["name"] = name;
                m["data_creator"] = m["data_updater"] = 7;
                Assert.True(table.InsertRow_Mast(m));
                return (int)m["nidx"];
            }
            int first = Layout("기본"), second = Layout("간이");

            // A line added later to the first layout, as PosReceiptSetUpWindow adds it.
            DataRow line = table.GetNewRow(GVar.Db.GetEmptyDataTable("receipt_d"));
            line["nidx"] = first;
            line["seq"] = 1;
            line["rcode"] = 3;
            line["data_creator"] = line["data_updater"] = 7;
            Assert.True(table.InsertRow_Det(line));
            // The line keeps the layout key it was given, not the key of the layout inserted last.
            Assert.Equal(first, line["nidx"]);
            Assert.Equal(1, Count("receipt_d", "nidx = " + first + " AND seq = 1 AND rcode = 3"));
            // Nothing is stored under the second layout, which was created after the first and is
            // the newer key.
            Assert.Equal(0, Count("receipt_d", "nidx = " + second));
        }

        [Fact]
        public void EditingANoticeSentToAllOfficesKeepsEachOfficesCopy()
        {
            // OrderNoticeSaveWindow's edit of the lead row (noticegroup = its nidx) of a notice copied to offices 2 and 3.
            GVar.Db.ExecuteNonQuery("INSERT INTO ordnotice (nidx, ocode, biztype, title, noticegroup) VALUES (1, 1, 1, '휴무', 1), (2, 2, 1, '휴무', 1), (3, 3, 1, '휴무', 1)");
            DataRow lead = GVar.Db.GetDataTable("SELECT * FROM ordnotice WHERE nidx = 1").Rows[0];
            lead["title"] = "휴무 안내";
            // Updating the lead row also rewrites every row sharing its noticegroup, so each
            // office's copy takes the new title.
            Assert.True(new OrdNoticeTable(GVar.Db).UpdateRow(lead, true));
            Assert.Equal(1, Count("ordnotice", "ocode = 2 AND title = '휴무 안내' AND noticegroup = 1"));
            Assert.Equal(1, Count("ordnotice", "ocode = 3 AND title = '휴무 안내' AND noticegroup = 1"));
        }
    }

    /// <summary>
    /// The stock on a date that StockCurrentTable rebuilds from the opening stock and the slips, in
    /// a database of its own (the table cases above expect no purchases).
    /// </summary>
    [Collection("GVar")]
    public class StockCurrentTableTests : IClassFixture<DbObjectFixture>
    {
        /// <summary>
        /// Opens a separate Access-date connection per call and returns cur_qty for the product;
        /// Select(...)[0] throws if GetStock returns no row for it.
        /// </summary>
        static double StockOn(DateTime date, int pcode, string searchQuery, string searchTable)
        {
            // The stock queries write Access dates (#yyyy-MM-dd#), which this database reads as quoted dates.
            var db = new Client.ProdCalcTests.AccessDates();
            Assert.True(db.OpenDB(TestDb.Host, DbObjectFixture.Name, TestDb.User, TestDb.Passwd));
            try
            {
                DataTable stock = StockCurrentTable.GetStock(db, date, 1, 1, pcode, "", searchQuery, searchTable);
                return Convert.ToDouble(stock.Select("pcode = " + pcode)[0]["cur_qty"]);
            }
            finally
            {
                db.CloseDB(false);
            }
        }

        [Fact]
        public void StockOnADateCountsEachSaleOnceWithAnExtraSearchTable()
        {
            // INSERT IGNORE, since storehouse codes may already exist in the shared fixture
            // database.
            GVar.Db.ExecuteNonQuery("INSERT IGNORE INTO storehouses (code) VALUES (1), (2)");
            GVar.Db.ExecuteNonQuery("INSERT INTO product_m (code) VALUES (801); INSERT INTO product_d (pcode, ocode) VALUES (801, 1); INSERT INTO product_loadplace (pcode, ocode, scode) VALUES (801, 1, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO stock_begin (yyyymm, pcode, ocode, scode, qty) VALUES (0, 801, 1, 1, 10)");
            GVar.Db.ExecuteNonQuery("INSERT INTO buy_m (midx, dealdate, ocode) VALUES (8001, '2024-01-05', 1); INSERT INTO buy_d (midx, seq, pcode, qty, scode) VALUES (8001, 1, 801, 5, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_m (midx, dealdate, ocode) VALUES (8101, '2024-01-10', 1); INSERT INTO sale_d (midx, seq, pcode, qty, scode) VALUES (8101, 1, 801, 3, 1)");

            // Opening 10, bought 5, sold 3: searched through the product's storage place, and
            // with an extra table that no search fragment uses.
            Assert.Equal(12, StockOn(new DateTime(2024, 2, 1), 801, " AND pd.hidden = 0 AND pl.pcode = pd.pcode AND pl.ocode = pd.ocode AND pl.scode = 1", ", product_loadplace AS pl"));
            // storehouses holds at least two rows here, so a second stock of 12 shows the extra
            // table does not multiply the sale or purchase.
            Assert.Equal(12, StockOn(new DateTime(2024, 2, 1), 801, "", ", storehouses AS sh"));
        }

        [Fact]
        public void StockOnADateCountsEachSetComponentOnce()
        {
            // Set 813 is two of 811 and one of 812. Bought: one set line (4 of 811) and 1 of 811
            // alone; sold: two set lines on one slip, each with 2 of 811.
            GVar.Db.ExecuteNonQuery("INSERT INTO product_m (code, set_yn) VALUES (811, 0), (812, 0), (813, 1); INSERT INTO product_set (parent_pcode, child_pcode, child_qty) VALUES (813, 811, 2), (813, 812, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO buy_m (midx, dealdate, ocode) VALUES (8011, '2024-01-05', 1); INSERT INTO buy_d (midx, seq, pcode, qty, scode) VALUES (8011, 1, 813, 2, 1), (8011, 2, 811, 1, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO buy_d_set (midx, seq, pcode, qty) VALUES (8011, 1, 811, 4), (8011, 1, 812, 2)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_m (midx, dealdate, ocode) VALUES (8111, '2024-01-10', 1); INSERT INTO sale_d (midx, seq, pcode, qty, scode) VALUES (8111, 1, 813, 1, 1), (8111, 2, 813, 1, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d_set (midx, seq, pcode, qty) VALUES (8111, 1, 811, 2), (8111, 1, 812, 1), (8111, 2, 811, 2), (8111, 2, 812, 1)");

            // 811 has no opening stock: 4 bought through the set + 1 bought alone = 5, less 2 + 2
            // sold through the two set lines = 1.
            Assert.Equal(1 + 4 - 4, StockOn(new DateTime(2024, 2, 1), 811, "", ""));
        }
    }
}
