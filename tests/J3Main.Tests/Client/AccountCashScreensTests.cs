/*
 * Runs the accounting-slip, account, cash book, purchase tax invoice and daily-sum tables against
 * the shared GVar.Db fixture database. Rows are seeded either through the table classes or by raw
 * SQL, and results are checked by reading rows back or counting them with SQL where clauses. Each
 * test gets a fresh Options in GVar.ConfigDB, and Dispose puts back the instance that was there
 * before, so a closing date set by one test stays inside it. Membership in the "GVar" xUnit
 * collection keeps these tests from running in parallel with others in that collection that use
 * the same globals.
 */
using System;
using System.Data;
using System.Linq;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Tests.DbObjectTests;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The tables under the accounts, balance sheet, account book, cash book, purchase tax invoice and
    /// daily sum screens (AcntManageUC, AcntBalanceSheetUC, AcntBookSaveUC, CashBookSaveUC,
    /// BuyTaxManageUC, DailySumReportUC), taken the way the screens take them.
    /// </summary>
    [Collection("GVar")]
    public class AccountCashScreensTests : IClassFixture<DbObjectFixture>, IDisposable
    {
        /// <summary>
        /// The where text goes into SQL as written, so string and date values need their own
        /// quotes, e.g. "code = '81150'".
        /// </summary>
        static int Count(string table, string where) => GVar.Db.GetRowCount(table, where);

        /// <summary>
        /// A null cell counts as 0 and any other cell is cast straight to double, so the column
        /// must hold doubles or the cast throws; for cr_amt cells of 50000, null and 20000 the
        /// result is 70000.
        /// </summary>
        static double Sum(DataRow[] rows, string field) => rows.Sum(r => r[field] == DBNull.Value ? 0 : (double)r[field]);

        /// <summary>
        /// Field initializers run before the constructor body, so this captures the options that
        /// were in place before the test replaced them.
        /// </summary>
        readonly Options m_savedOptions = GVar.ConfigDB;

        // No closing date unless a test sets one; the options of the tests after are given back.
        public AccountCashScreensTests() => GVar.ConfigDB = new Options(GVar.Db);

        /// <summary>
        /// xUnit makes a new instance for every test and disposes it afterwards, so the options are
        /// restored after each test.
        /// </summary>
        public void Dispose() => GVar.ConfigDB = m_savedOptions;

        [Fact]
        public void AccountingSlipSavesItsDebitAndCreditLinesAndReadsThemBack()
        {
            var mst = new AccountBookMstTable(GVar.Db);
            var det = new AccountBookDetTable(GVar.Db);

            DataRow slip = mst.GetNewRow(GVar.Db.GetEmptyDataTable("accountbook_m"));
            slip["ocode"] = 1;
            slip["input_type"] = (int)DataInputPath.BASIC;
            slip["data_creator"] = slip["data_updater"] = 7;
            // The first insert has no dealdate, so validation refuses it and names that column as
            // the failing field.
            Assert.False(mst.InsertRow(slip));
            Assert.Equal("dealdate", mst.LastInvalidErrField);

            slip["dealdate"] = new DateTime(2024, 7, 3);
            slip["remarks"] = "7월 경비";
            Assert.True(mst.InsertRow(slip));
            // InsertRow writes the generated key back into the same DataRow, and every detail line
            // below refers to this midx.
            int midx = (int)slip["midx"];

            DataTable lines = GVar.Db.GetEmptyDataTable("accountbook_d");
            // The amount column follows the slip type's side from GMod.GetAcntDrCr: debit types
            // fill dr_amt and all others fill cr_amt. The 50000 receipt below therefore lands in
            // cr_amt, which the later edit changes.
            DataRow Line(AccountBookType type, string account, double amount)
            {
                DataRow line = det.GetNewRow(lines);
                line["midx"] = midx;
                line["slip_type"] = type;
                line["account_code"] = account;
                line[GMod.GetAcntDrCr(type) == AccountDrCrType.Debit ? "dr_amt" : "cr_amt"] = amount;
                line["data_creator"] = line["data_updater"] = 7;
                return line;
            }

            // A receipt may not name the cash account itself: its cash line is made for it.
            DataRow wrong = Line(AccountBookType.DepositSlip, "10100", 50000);
            // The refusal is reported on account_code, and no seq is used up by it, as the
            // deposit's seq of 1 below shows.
            Assert.False(det.InsertRow(wrong, slip));
            Assert.Equal("account_code", det.LastInvalidErrField);
            // The refused row is dropped from lines so the table the next lines are added to holds
            // only accepted rows.
            lines.Rows.Remove(wrong);

            DataRow deposit = Line(AccountBookType.DepositSlip, "40100", 50000);
            Assert.True(det.InsertRow(deposit, slip));
            Assert.True(det.InsertRow(Line(AccountBookType.Debit, "81100", 20000), slip));
            Assert.True(det.InsertRow(Line(AccountBookType.Credit, "10300", 20000), slip));
            Assert.Equal(1, deposit["seq"]);

            DataRow[] saved = det.GetDataTable(midx.ToString()).Select("", "seq");
            // Seq 2 is the cash line generated for the receipt (account 10100, checked at the
            // end), and the saved numbering skips 4.
            Assert.Equal(new[] { 1, 2, 3, 5 }, saved.Select(r => (int)r["seq"]));
            // Lines marked is_cash_side are the generated ones, so the remaining three are the
            // lines entered: receipt 50000 cr, expense 20000 dr and 10300 20000 cr.
            DataRow[] shown = saved.Where(r => !(bool)r["is_cash_side"]).ToArray();
            Assert.Equal(3, shown.Length);
            // Traced: debits shown are 20000 from the 81100 line only; credits are 50000 + 20000 =
            // 70000.
            Assert.Equal(20000, Sum(shown, "dr_amt"));
            Assert.Equal(70000, Sum(shown, "cr_amt"));
            // Counting the generated cash debit of 50000 balances the slip: 20000 + 50000 = 70000
            // on each side.
            Assert.Equal(Sum(saved, "dr_amt"), Sum(saved, "cr_amt"));

            // Editing the receipt moves its cash line with it (deleting shows its failure in a WPF message box, out of reach here).
            deposit["cr_amt"] = 60000d;
            Assert.True(det.UpdateRow(deposit, slip));
            // After the receipt is raised to 60000, its generated cash line at seq 2 must now
            // debit 10100 with 60000.
            Assert.Equal(1, Count("accountbook_d", "midx = " + midx + " AND seq = 2 AND account_code = '10100' AND dr_amt = 60000"));
        }

        [Fact]
        public void AccountingSlipWhoseLineIsRefusedLeavesNoMaster()
        {
            // As AcntBookSaveUC saves a new slip (DoNewSlip, AddRow): a line with no account is refused, and no master is left.
            var mst = new AccountBookMstTable(GVar.Db);
            var det = new AccountBookDetTable(GVar.Db);
            DataRow slip = mst.GetNewRow(GVar.Db.GetEmptyDataTable("accountbook_m"));
            slip["dealdate"] = new DateTime(2024, 7, 9);
            slip["ocode"] = 1;
            slip["input_type"] = (int)DataInputPath.BASIC;
            DataTable lines = GVar.Db.GetEmptyDataTable("accountbook_d");
            DataRow line = det.GetNewRow(lines);
            line["slip_type"] = AccountBookType.Debit;
            line["dr_amt"] = 20000d;
            int midx = -1;
            // The validation lambda, master table, slip, ref midx starting at -1, detail table and
            // lines are passed as the screen passes them; the debit line has no account_code, so
            // SaveSlip returns false.
            Assert.False(SaveWindowHelper.SaveSlip((table, saveMode, row) => table.IsValidInput(saveMode, row), mst, slip, ref midx, null, det, lines));
            // Counting by the slip's date shows that the master insert made before the line failed
            // did not remain either.
            Assert.Equal(0, Count("accountbook_m", "dealdate = '2024-07-09'"));
        }

        [Fact]
        public void AnAddedAccountIsSavedAndEditedAndKeptWhileASlipLineUsesIt()
        {
            var table = new AccountsTable(GVar.Db);
            DataRow row = table.GetNewRow(table.GetEmptyDataTable());
            row["code"] = "81150";
            row["name"] = "차량유지비";
            row["cate_code"] = "430";
            row["is_extra"] = true;
            // With sum_code left null, the insert stores the account's own code there, as the
            // count below requires.
            row["sum_code"] = DBNull.Value;
            row["data_creator"] = row["data_updater"] = 7;
            Assert.True(table.InsertRow(row));
            Assert.Equal(1, Count("accounts", "code = '81150' AND sum_code = '81150' AND is_extra = 1 AND cate_code = '430'"));

            // The save window edits the row as it reads it back.
            DataRow saved = GVar.Db.GetDataRow("accounts", "code", "81150", false);
            saved["name"] = "차량유지비(업무용)";
            Assert.True(table.UpdateRow(saved));
            // GetName reads the stored row, so the edit made through UpdateRow is visible.
            Assert.Equal("차량유지비(업무용)", AccountsTable.GetName("81150", GVar.Db));

            // A default account stays, and so does one that a slip line uses.
            GVar.Db.ExecuteNonQuery("INSERT INTO accounts (code, name, cate_code) VALUES ('81100', '복리후생비', '430')");
            // The account inserted directly by SQL is refused for deletion with the SYSTEM_DATA
            // error code rather than a field error.
            Assert.False(table.DeleteRow("81100"));
            Assert.Equal(TableBase.InvalidErrorType.SYSTEM_DATA, table.LastInvalidErrCode);
            // A detail line under midx 901, which has no master row, is enough to block deleting
            // the account it uses.
            GVar.Db.ExecuteNonQuery("INSERT INTO accountbook_d (midx, seq, account_code, dr_amt) VALUES (901, 1, '81150', 5000)");
            Assert.False(table.DeleteRow("81150"));
            // The refusal message names the accounting slip (회계전표) as the user of the account.
            Assert.Contains("회계전표", table.LastInvalidErrMessage);

            GVar.Db.ExecuteNonQuery("DELETE FROM accountbook_d WHERE midx = 901");
            // With the only using line removed, the same delete now succeeds and the row is gone.
            Assert.True(table.DeleteRow("81150"));
            Assert.Equal(0, Count("accounts", "code = '81150'"));
        }

        [Fact]
        public void TheBalanceSheetsRetainedEarningsTakeTheOfficesNetIncomeUpToTheDate()
        {
            // 40110 is a sales account with balance_side 1, 83010 is an expense account, and 10310
            // is a bank account under category 111.
            GVar.Db.ExecuteNonQuery("INSERT INTO accounts (code, name, cate_code, balance_side) VALUES ('40110', '상품매출', '410', 1), ('83010', '소모품비', '430', 0), ('10310', '보통예금', '111', 0)");
            // 801 and 802 belong to office 1 in 2023, 803 to office 2, and 804 to office 1 in
            // 2024, so only 801 and 802 can count.
            GVar.Db.ExecuteNonQuery("INSERT INTO accountbook_m (midx, dealdate, ocode) VALUES (801, '2023-03-02', 1), (802, '2023-12-31', 1), (803, '2023-05-01', 2), (804, '2024-01-02', 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO accountbook_d (midx, seq, account_code, dr_amt, cr_amt) VALUES"
                + " (801, 1, '40110', NULL, 80000), (801, 2, '10310', 80000, NULL), (801, 3, '83010', 15000, NULL), (801, 4, '10310', NULL, 15000),"
                + " (802, 1, '40110', 5000, NULL), (802, 2, '10310', NULL, 5000), (803, 1, '40110', NULL, 99999), (804, 1, '40110', NULL, 77777)");

            // Sales less costs and a return, of office 1 from 1 January to the date; the bank lines are the balance sheet's own.
            Assert.Equal(60000d, AccountBookMstTable.GetNetIncome(GVar.Db, new DateTime(2023, 1, 1), new DateTime(2023, 12, 31), 1));
            // Traced: for the whole year, 80000 sales − 15000 expense − 5000 return = 60000. Up to
            // 30 June, the return dated 31 December drops out, giving 80000 − 15000 = 65000. The
            // 99999 of office 2 and the 77777 of 2024 never count.
            Assert.Equal(65000d, AccountBookMstTable.GetNetIncome(GVar.Db, new DateTime(2023, 1, 1), new DateTime(2023, 6, 30), 1));
        }

        [Fact]
        public void CashBookEntryNeedsADateGetsItsKeyBackAndIsEditedAndDeleted()
        {
            var table = new CashBookTable(GVar.Db);
            DataRow row = table.GetNewRow(table.GetEmptyDataTable());
            row["ocode"] = 1;
            row["acntcode"] = 4;
            row["income"] = 10000;
            row["transfer"] = true;
            // Without sdate the entry is refused and the date is named as the failing field.
            Assert.False(table.InsertRow(row));
            Assert.Equal("sdate", table.LastInvalidErrField);

            row["sdate"] = new DateTime(2024, 7, 1);
            Assert.True(table.InsertRow(row));
            // Convert is used because the key written back into the row need not be an int
            // already.
            int nidx = Convert.ToInt32(row["nidx"]);
            Assert.Equal(1, Count("cashbook", string.Format("nidx = {0} AND income = 10000 AND transfer = 1 AND sdate = '2024-07-01'", nidx)));

            row["income"] = DBNull.Value;
            row["ctype"] = 2;
            row["subcode"] = 4;
            row["outlay"] = 6000;
            // Clearing income and setting outlay turns the same row into an expense, and the count
            // checks that income is stored as NULL.
            Assert.True(table.UpdateRow(row));
            Assert.Equal(1, Count("cashbook", "nidx = " + nidx + " AND ctype = 2 AND subcode = 4 AND outlay = 6000 AND income IS NULL"));

            // DeleteRow takes the key as text.
            Assert.True(table.DeleteRow(nidx.ToString()));
            Assert.Equal(0, Count("cashbook", "nidx = " + nidx));
        }

        [Fact]
        public void CashBookEntriesOnOrBeforeTheClosingDateAreNeitherSavedNorChangedNorDeleted()
        {
            var table = new CashBookTable(GVar.Db);
            DataRow row = table.GetNewRow(table.GetEmptyDataTable());
            row["ocode"] = 1;
            row["acntcode"] = 4;
            row["outlay"] = 3000;
            row["sdate"] = new DateTime(2024, 6, 30);
            // This entry is saved while no closing date is set, because the constructor installed
            // fresh options.
            Assert.True(table.InsertRow(row));
            string nidx = row["nidx"].ToString();

            // The limit includes the closing date itself: an entry dated exactly 30 June is
            // refused.
            GVar.ConfigDB.LastClosingDate = new DateTime(2024, 6, 30);
            DataRow closed = table.GetNewRow(row.Table);
            closed["ocode"] = 1;
            closed["acntcode"] = 4;
            closed["sdate"] = new DateTime(2024, 6, 30);
            Assert.False(table.InsertRow(closed));
            Assert.Equal("sdate", table.LastInvalidErrField);

            // Nor is a closed entry moved out of the closed days, or deleted.
            row["sdate"] = new DateTime(2024, 7, 1);
            // Moving a closed entry to an open date is refused, as is deleting it, and the stored
            // row keeps its closed date.
            Assert.False(table.UpdateRow(row));
            Assert.False(table.DeleteRow(nidx));
            Assert.Equal(1, Count("cashbook", "nidx = " + nidx + " AND sdate = '2024-06-30'"));

            closed["sdate"] = new DateTime(2024, 7, 1);
            // The same new row is accepted once its date falls after the closing date.
            Assert.True(table.InsertRow(closed));
        }

        [Fact]
        public void DeletingAPurchaseInvoiceFreesItsLinesAndRemovesItsVoucher()
        {
            // Voucher 811 is reachable only through buy_tax_m.accountbook_code of invoice 31;
            // invoice 32 has no voucher.
            GVar.Db.ExecuteNonQuery("INSERT INTO accountbook_m (midx, dealdate, ocode, input_type) VALUES (811, '2024-07-05', 1, 5)");
            GVar.Db.ExecuteNonQuery("INSERT INTO accountbook_d (midx, seq, account_code, dr_amt, cr_amt) VALUES (811, 1, '14600', 10000, NULL), (811, 2, '25100', NULL, 10000)");
            GVar.Db.ExecuteNonQuery("INSERT INTO buy_tax_m (midx, ccode, writedate, accountbook_code) VALUES (31, 11, '2024-07-05', 811), (32, 11, '2024-07-05', NULL)");
            GVar.Db.ExecuteNonQuery("INSERT INTO buy_tax_d (midx, seq, pname, sup_amt, vat) VALUES (31, 1, '볼펜 외 1건', 10000, 1000), (32, 1, '종이', 500, 50)");
            GVar.Db.ExecuteNonQuery("INSERT INTO buy_d (midx, seq, pcode, sup_amt, vat, taxno) VALUES (301, 1, 5, 6000, 600, 31), (301, 2, 6, 4000, 400, 31), (302, 1, 7, 500, 50, 32)");
            // A sale line also points at taxno 31, which checks that only the purchase side is
            // touched.
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d (midx, seq, pcode, taxno) VALUES (311, 1, 5, 31)");

            bool isVoucherLeft;
            // Traced: invoice 31's two buy_d lines (6000 + 4000) lose their taxno, while the buy_d
            // line of invoice 32 and the sale_d line keep theirs. Invoice 31's rows are deleted,
            // and voucher 811 with both its lines is removed, so isVoucherLeft comes back false.
            Assert.True(new SaleTaxMstTable(GVar.Db, BizMode.BUY).DeleteTax(31, out isVoucherLeft));
            Assert.False(isVoucherLeft);
            Assert.Equal(2, Count("buy_d", "midx = 301 AND taxno IS NULL"));
            Assert.Equal(1, Count("buy_d", "midx = 302 AND taxno = 32"));
            Assert.Equal(1, Count("sale_d", "midx = 311 AND taxno = 31"));
            Assert.Equal(0, Count("buy_tax_m", "midx = 31") + Count("buy_tax_d", "midx = 31"));
            Assert.Equal(0, Count("accountbook_m", "midx = 811") + Count("accountbook_d", "midx = 811"));
        }

        [Fact]
        public void DailySumAddsADaysSalesAndReceiptsPerCustomerAndTheCashBookPerAccount()
        {
            // Customer 12 has an empty alias, which the all-offices sum below shows as its company
            // name instead.
            GVar.Db.ExecuteNonQuery("INSERT INTO customers (code, comp_name, comp_alias) VALUES (11, 'A상사', 'A'), (12, 'B상사', '')");
            // 201 and 202 are office 1's sales to customer 11 on the day, 203 is office 2's sale
            // to customer 12, and 204 falls on the next day.
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_m (midx, dealdate, ccode, ocode) VALUES (201, '2024-07-03', 11, 1), (202, '2024-07-03', 11, 1), (203, '2024-07-03', 12, 2), (204, '2024-07-04', 11, 1)");
            GVar.Db.ExecuteNonQuery("INSERT INTO sale_d (midx, seq, pcode, tot_amt) VALUES (201, 1, 5, 1000), (201, 2, 6, 500), (202, 1, 5, 300), (203, 1, 5, 700), (204, 1, 5, 999)");
            GVar.Db.ExecuteNonQuery("INSERT INTO receive (ocode, dealdate, ccode, dealtype, amount, dc) VALUES (1, '2024-07-03', 11, 0, 800, 20), (1, '2024-07-03', 11, 4, 100, 0), (2, '2024-07-03', 12, 1, 50, 0)");
            DateTime day = new DateTime(2024, 7, 3);

            // Office 1 alone yields exactly one row, for customer 11.
            DataRow a = Assert.Single(RecvPayTable.GetDailySum(GVar.Db, day, day, 1).Rows.Cast<DataRow>());
            Assert.Equal("A", a["comp_alias"]);
            // Traced: 1000 + 500 from 201 plus 300 from 202 = 1800; the 999 of 204 is a day later.
            Assert.Equal(1800d, a["sumtot"]);
            // The dealtype 0 receipt of 800 with dc 20 fills cash, totrecv and sumdc, while the
            // dealtype 4 amount of 100 goes to sangge and is not part of totrecv.
            Assert.Equal(800d, a["cash"]);
            Assert.Equal(20d, a["sumdc"]);
            Assert.Equal(800d, a["totrecv"]);
            Assert.Equal(100d, a["sangge"]);

            // Every office's entries: the other office's customer is named by its company name.
            DataRow b = RecvPayTable.GetDailySum(GVar.Db, day, day, 0).Rows.Find(12);
            // Rows.Find(12) works only because the returned table has a primary key on the
            // customer code. Customer 12's sale 203 gives sumtot 700, and its dealtype 1 receipt
            // gives credit 50.
            Assert.Equal("B상사", b["comp_alias"]);
            Assert.Equal(700d, b["sumtot"]);
            Assert.Equal(50d, b["credit"]);

            GVar.Db.ExecuteNonQuery("INSERT INTO cashbook_accounts (code, name) VALUES (1, '주차비'), (2, '계좌이체')");
            GVar.Db.ExecuteNonQuery("INSERT INTO cashbook (ocode, sdate, acntcode, outlay, income, transfer) VALUES (1, '2024-07-03', 1, 5000, NULL, 0), (1, '2024-07-03', 2, NULL, 10000, 1), (2, '2024-07-03', 1, 700, NULL, 0)");
            // With true, only account 1's 5000 remains for office 1; the 10000 entry, the only one
            // flagged transfer, is left out.
            DataRow parking = Assert.Single(CashBookTable.GetAccountSums(GVar.Db, day, day, 1, true).Rows.Cast<DataRow>());
            Assert.Equal(5000d, parking["outlay"]);
            // With false, the transfer entry is counted too, so both accounts appear.
            Assert.Equal(2, CashBookTable.GetAccountSums(GVar.Db, day, day, 1, false).Rows.Count);
            // Office 0 takes both offices: 5000 + 700 = 5700 for account 1, which is the only row
            // here since the transfer entry is left out.
            Assert.Equal(5700d, CashBookTable.GetAccountSums(GVar.Db, day, day, 0, true).Rows[0]["outlay"]);
        }

        [Fact]
        public void AGeneralSlipsLinesGetTheirCashAmountWhenInserted()
        {
            // A cash sale entered as a debit to cash and a credit to sales: the sales line is paid in cash.
            var mst = new AccountBookMstTable(GVar.Db);
            var det = new AccountBookDetTable(GVar.Db);
            DataRow slip = mst.GetNewRow(GVar.Db.GetEmptyDataTable("accountbook_m"));
            slip["dealdate"] = new DateTime(2024, 7, 10);
            slip["ocode"] = 1;
            slip["input_type"] = (int)DataInputPath.BASIC;
            Assert.True(mst.InsertRow(slip));
            DataTable lines = GVar.Db.GetEmptyDataTable("accountbook_d");
            // Each array holds a slip type, an account and the amount column the line fills.
            foreach (object[] l in new[] { new object[] { AccountBookType.Debit, "10100", "dr_amt" }, new object[] { AccountBookType.Credit, "40100", "cr_amt" } })
            {
                DataRow line = det.GetNewRow(lines);
                line["midx"] = slip["midx"];
                line["slip_type"] = l[0];
                line["account_code"] = l[1];
                line[(string)l[2]] = 30000d;
                Assert.True(det.InsertRow(line, slip));
            }
            // Only the sales line's cash_amt is checked: its counterpart on the slip is the debit
            // to 10100, so it gets the full 30000.
            Assert.Equal(1, Count("accountbook_d", "midx = " + slip["midx"] + " AND account_code = '40100' AND cash_amt = 30000"));
        }
    }
}
