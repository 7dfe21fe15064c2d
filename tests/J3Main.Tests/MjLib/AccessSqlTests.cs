using System;
using System.Data;
using System.Linq;
using MjLib.DB;
using Xunit;

namespace J3Main.Tests.MjLibTests
{
    /// <summary>The client's statements, written in MySQL's form, as DbMDB hands them to the Access engine.</summary>
    public class AccessSqlTests
    {
        [Theory]
        // GMod.LoadLoginUserInfo (user 1)
        [InlineData("SELECT e.name, e.login_id, e.ocode, e.scode, e.auth_group_code, o.comp_name, s.name AS sname"
            + " FROM employees e" + " INNER JOIN offices o ON e.ocode = o.code" + " LEFT JOIN storehouses s ON e.scode = s.code" + " WHERE e.code = 1",
            "SELECT e.name, e.login_id, e.ocode, e.scode, e.auth_group_code, o.comp_name, s.name AS sname"
            + " FROM (employees e INNER JOIN offices o ON e.ocode = o.code) LEFT JOIN storehouses s ON e.scode = s.code WHERE e.code = 1")]
        // PosWindow.LoadMaster (slip 7)
        [InlineData("select s.*" + ", e1.name AS data_updater_name, e2.name AS data_creator_name" + " from sale_m as s"
            + " inner join employees as e1 on s.data_updater=e1.code" + " inner join employees as e2 on s.data_creator=e2.code" + " where s.midx = 7",
            "select s.*, e1.name AS data_updater_name, e2.name AS data_creator_name"
            + " from (sale_m as s inner join employees as e1 on s.data_updater=e1.code) inner join employees as e2 on s.data_creator=e2.code where s.midx = 7")]
        // PosReceiptPrint.GetSaleExData (sale 7)
        [InlineData(" select p.code1, p.code2, p.pce_bcode1, d.pname, d.pnorm, d.qty, d.price, d.dc * -1 as dc, d.tot_amt, (d.tot_amt + d.dc) as real_amt, d.tax_type from sale_m as m "
            + " inner join sale_d as d on m.midx = d.midx " + " inner join product_m as p on d.pcode = p.code " + " where " + " m.midx = 7" + " order by d.seq asc",
            " select p.code1, p.code2, p.pce_bcode1, d.pname, d.pnorm, d.qty, d.price, d.dc * -1 as dc, d.tot_amt, (d.tot_amt + d.dc) as real_amt, d.tax_type"
            + " from (sale_m as m  inner join sale_d as d on m.midx = d.midx)  inner join product_m as p on d.pcode = p.code  where  m.midx = 7 order by d.seq asc")]
        // SaleDetTable.DeleteRow's read of the line (sale 7, line 2)
        [InlineData("SELECT m.ccode, m.ocode" + ", d.slip_type, d.pcode, d.qty, d.tot_amt, d.scode" + ", p.set_yn" + ", d.`savepoint`" + " FROM sale_m m"
            + " INNER JOIN sale_d d ON m.midx = d.midx" + " INNER JOIN product_m p ON d.pcode = p.code" + " WHERE d.midx = 7 AND d.seq = 2",
            "SELECT m.ccode, m.ocode, d.slip_type, d.pcode, d.qty, d.tot_amt, d.scode, p.set_yn, d.`savepoint`"
            + " FROM (sale_m m INNER JOIN sale_d d ON m.midx = d.midx) INNER JOIN product_m p ON d.pcode = p.code WHERE d.midx = 7 AND d.seq = 2")]
        // StockCurrentTable's stock alert (product 5, office 1, storehouse 3)
        [InlineData("SELECT" + " m.name, m.stock_mng_yn,"
            + " IIF(ISNULL(pl.min_optimum_qty), 0, pl.min_optimum_qty) AS min_optimum_qty , IIF(ISNULL(pl.max_optimum_qty), 0, pl.max_optimum_qty) AS max_optimum_qty"
            + ", s.qty" + " FROM" + " product_m AS m" + " INNER JOIN product_d AS d ON m.code = d.pcode"
            + " LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode)"
            + " LEFT JOIN product_loadplace AS pl ON ( d.pcode = pl.pcode AND d.ocode = pl.ocode " + " AND pl.scode = 3" + ")"
            + " WHERE" + " m.code = 5" + " AND d.ocode = 1" + " AND s.scode = 3",
            "SELECT m.name, m.stock_mng_yn,"
            + " IIF(ISNULL(pl.min_optimum_qty), 0, pl.min_optimum_qty) AS min_optimum_qty , IIF(ISNULL(pl.max_optimum_qty), 0, pl.max_optimum_qty) AS max_optimum_qty"
            + ", s.qty FROM ((product_m AS m INNER JOIN product_d AS d ON m.code = d.pcode)"
            + " LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode))"
            + " LEFT JOIN product_loadplace AS pl ON ( d.pcode = pl.pcode AND d.ocode = pl.ocode  AND pl.scode = 3) WHERE m.code = 5 AND d.ocode = 1 AND s.scode = 3")]
        // PosSaleHoldFindWindow's hold list
        [InlineData(@" select a.holddatetime, a.holdno, b.comp_alias as cname,  c.name as pname, a.qty, a.tot_amt from salehold as a  inner join customers as b on a.ccode = b.code  inner join product_m as c on a.pcode = c.code ",
            " select a.holddatetime, a.holdno, b.comp_alias as cname,  c.name as pname, a.qty, a.tot_amt from (salehold as a  inner join customers as b on a.ccode = b.code)  inner join product_m as c on a.pcode = c.code ")]
        // PosCashPayWindow's card fee (card 3), Access's cdate(NOW() + ...) beside MySQL's CONCAT
        [InlineData(" SELECT a.fee, a.setday, CONCAT('(',a.fee,'%)') as fee_name, concat('(',a.setday,'일후)') as setday_name, "
            + " cdate(NOW() + a.setday) as paydate FROM credit_card as a" + " WHERE a.nidx = 3",
            " SELECT a.fee, a.setday, ('(' & a.fee & '%)') as fee_name, ('(' & a.setday & '일후)') as setday_name,  cdate(NOW() + a.setday) as paydate FROM credit_card as a WHERE a.nidx = 3")]
        // OfficesTable's combo list as FillComboBoxUtil puts it together: the alias repeats comp_name, which gets its table
        [InlineData("SELECT code, CONCAT('[', code, '] ', comp_name) AS comp_name FROM offices WHERE hidden = 0 ORDER BY code",
            "SELECT code, ('[' & code & '] ' & offices.comp_name) AS comp_name FROM offices WHERE hidden = 0 ORDER BY code")]
        // EmployeesTable's combo items
        [InlineData("SELECT code, CONCAT(name, ' (', code, ')') AS name FROM employees" + " ORDER BY code",
            "SELECT code, (employees.name & ' (' & code & ')') AS name FROM employees ORDER BY code")]
        // StoreHousesTable's combo list (office 1): its field is already qualified and stays
        [InlineData("SELECT s.code, CONCAT('[', s.code, '] ', s.name) as name FROM storehouses s" + " INNER JOIN office_x_storehouse os ON (os.scode = s.code AND os.ocode = 1)" + " WHERE s.hidden = 0" + " ORDER BY s.name",
            "SELECT s.code, ('[' & s.code & '] ' & s.name) as name FROM storehouses s INNER JOIN office_x_storehouse os ON (os.scode = s.code AND os.ocode = 1) WHERE s.hidden = 0 ORDER BY s.name")]
        public void FirstCommitStatementsComeOutInAccessForm(string mysql, string access)
            => Assert.Equal(access, AccessSql.FromMySql(mysql));

        [Theory]
        // a join chain in a subquery, and one in a subquery of that
        [InlineData("SELECT t.code FROM (SELECT c.code FROM customers c INNER JOIN offices o ON c.ocode = o.code LEFT JOIN employees e ON c.charge_code = e.code"
            + " WHERE c.code IN (SELECT s.ccode FROM sale_m s INNER JOIN sale_d d ON s.midx = d.midx INNER JOIN product_m p ON d.pcode = p.code)) AS t",
            "SELECT t.code FROM (SELECT c.code FROM (customers c INNER JOIN offices o ON c.ocode = o.code) LEFT JOIN employees e ON c.charge_code = e.code"
            + " WHERE c.code IN (SELECT s.ccode FROM (sale_m s INNER JOIN sale_d d ON s.midx = d.midx) INNER JOIN product_m p ON d.pcode = p.code)) AS t")]
        // CONCAT whose arguments hold commas and parentheses, in quotes and in calls (ProductIOReportUC, BillPrintReportUC)
        [InlineData("SELECT CONCAT('세트: ', s.pname, ' (', s.qty, ')') as comp_alias, CONCAT(sd.pname, IF( COUNT(*) > 1, CONCAT(' 외 ', COUNT(*) - 1, '건'), '')) as pname FROM sale_d s",
            "SELECT ('세트: ' & s.pname & ' (' & s.qty & ')') as comp_alias, (sd.pname & IIF( COUNT(*) > 1, (' 외 ' & COUNT(*) - 1 & '건'), '')) as pname FROM sale_d s")]
        // IFNULL (CustomerLedgerReportUC)
        [InlineData(", IFNULL(b.gcode, '') AS const_code", ", IIF(ISNULL(b.gcode), '', b.gcode) AS const_code")]
        // SUBSTRING (scheduleManageUC)
        [InlineData(" OR (cycle = 2 AND SUBSTRING(start_date, 9,2) = '15' ) ", " OR (cycle = 2 AND MID(start_date, 9,2) = '15' ) ")]
        // TRUNCATE (DataClearWindow)
        [InlineData("TRUNCATE sale_d_set", "DELETE FROM sale_d_set")]
        // DELETE alias FROM (SaleTaxMstTable.DeleteEmptyMaster)
        [InlineData("DELETE a FROM sale_tax_m AS a WHERE a.midx = 5 AND NOT EXISTS (SELECT 1 FROM sale_tax_d AS b WHERE a.midx = b.midx)",
            "DELETE a.* FROM sale_tax_m AS a WHERE a.midx = 5 AND NOT EXISTS (SELECT 1 FROM sale_tax_d AS b WHERE a.midx = b.midx)")]
        // SHA2 of a literal (LoginPasswdChangeWindow): the hash the logins compare with
        [InlineData("code = 1 AND login_passwd = SHA2('it''s',256)", "code = 1 AND login_passwd = '24ceef1cb6b0cbc0b3321021318245760500d1b1e9411a091929268ad1491c9e'")]
        // an alias that repeats a field, in Access's form, the table joined to a derived table that lacks the field (ProductCategoryTable's list)
        [InlineData("SELECT SWITCH(a.lv = 0, LEFT(a.code2,3) & ' ' & name, a.lv = 2, RIGHT(a.code2,3) & ' ' & name) as name FROM product_category as a"
            + " INNER JOIN (select prod_cate_code as code from office_x_product_category where ocode = 1) AS b on a.code = b.code ORDER BY 1",
            "SELECT SWITCH(a.lv = 0, LEFT(a.code2,3) & ' ' & a.name, a.lv = 2, RIGHT(a.code2,3) & ' ' & a.name) as name FROM product_category as a"
            + " INNER JOIN (select prod_cate_code as code from office_x_product_category where ocode = 1) AS b on a.code = b.code ORDER BY 1")]
        public void MySqlFormsBecomeAccessForms(string mysql, string access) => Assert.Equal(access, AccessSql.FromMySql(mysql));

        [Theory]
        // StockCurrentTable's purchases: joins already nested, comma-joined tables after them
        [InlineData(" SELECT d.pcode, SUM(d.qty) AS cur_qty FROM ((buy_m AS m INNER JOIN buy_d AS d ON (m.midx = d.midx))  INNER JOIN  product_m AS p on (d.pcode = p.code)), product_d as pd"
            + " WHERE m.dealdate BETWEEN #2024-01-01# AND #2024-01-31# GROUP BY d.pcode")]
        // IIF, &, TOP, backquoted names, FROM dual
        [InlineData("SELECT TOP 1 IIF(ISNULL(`c`.`zipcode`), '', '(' & c.zipcode & ')') AS zip, (SELECT 0 AS nidx FROM dual) AS n FROM customers c")]
        // the sync program's own SQL, its text holding what looks like MySQL
        [InlineData("INSERT INTO customers (code, comp_name, remarks) VALUES (3, 'a INNER JOIN b INNER JOIN c', 'IF(x, CONCAT(y, z), IFNULL(w, 0))')")]
        // an alias that repeats a field that a derived table joined to the one table may hold: which one holds it is not known
        [InlineData("SELECT IIF(ISNULL(qty), 0, qty) AS qty FROM product_m AS p INNER JOIN (SELECT pcode, qty FROM stock_current) AS s ON p.code = s.pcode")]
        public void AccessFormPassesUnchanged(string sql) => Assert.Equal(sql, AccessSql.FromMySql(sql));
    }

    /// <summary>What the screens and tables expect of the database layer that every kind shares, on MariaDB.</summary>
    [Collection("MjLib database")]
    public class DatabaseKeyTests : IClassFixture<MjLibDbFixture>, IDisposable
    {
        readonly DbMySQL m_db = new DbMySQL();

        public DatabaseKeyTests()
        {
            Assert.True(m_db.OpenDB(TestDb.Host, MjLibDbFixture.Name, TestDb.User, TestDb.Passwd));
            m_db.ExecuteNonQuerySilent("DROP TABLE IF EXISTS billnote");
            Assert.Equal(0, m_db.ExecuteNonQuerySilent("CREATE TABLE billnote (code VARCHAR(20) NOT NULL PRIMARY KEY, amount DOUBLE NOT NULL)"));
            Assert.Equal(3, m_db.ExecuteNonQuery("INSERT INTO billnote (code, amount) VALUES ('가-001', 100), ('O''K', 200), ('가-003', 300)"));
        }

        public void Dispose() => m_db.CloseDB(false);

        [Fact]
        public void TableKeyedOnRepeatedMkeyGetsOneKeyARowAndLosesTheSelectedLine()
        {
            // SaleTaxManageUC: SELECT 0 AS mkey ..., keyed on mkey, selected lines removed by their mkey as text
            DataTable dt = m_db.GetDataTable("SELECT 0 AS mkey, a.* FROM billnote AS a ORDER BY a.amount", true, false);
            m_db.CreateTablePrimaryKey(dt, new[] { "mkey" });
            Assert.Equal(new[] { 1, 2, 3 }, dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["mkey"])));
            Assert.True(m_db.DataRowDelete(dt, "2"));
            Assert.Equal(new[] { "가-001", "가-003" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["code"]));
        }

        [Fact]
        public void DeleteTakesTheKeyAsTheCallerQuotedIt()
        {
            // BillnoteTable.DeleteRow quotes the bill number before ExecuteDeleteN
            string code = "'" + "O'K".Replace("\\", "\\\\").Replace("'", "''") + "'";
            Assert.Equal(1, m_db.ExecuteDeleteN("billnote", "code", code));
            Assert.Equal(new[] { "가-001", "가-003" }, m_db.GetDataTable("SELECT code FROM billnote ORDER BY code").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }
    }
}
