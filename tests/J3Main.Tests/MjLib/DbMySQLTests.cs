/*
 * Runs DbMySQL against a real MariaDB database that MjLibDbFixture creates once for the class and
 * drops afterwards; each test opens its own connection in the constructor and closes it in
 * Dispose. The tests cover building and running statements, the values each method returns on
 * failure, reconnecting after the server kills the session, the SQL log file, and the sequence,
 * code and lookup helpers.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using MjLib.DB;
using MySqlConnector;
using Xunit;

namespace J3Main.Tests.MjLibTests
{
    /// <summary>Creates the database j3test_mjlib for the class and drops it afterwards.</summary>
    public sealed class MjLibDbFixture : IDisposable
    {
        public static readonly string Name = "j3test_mjlib" + TestDb.Suffix;

        /// <summary>
        /// Dropping first clears any database left by an earlier run that stopped before Dispose.
        /// </summary>
        public MjLibDbFixture() => Admin("DROP DATABASE IF EXISTS " + Name + "; CREATE DATABASE " + Name + " CHARACTER SET utf8mb4");
        public void Dispose() => Admin("DROP DATABASE IF EXISTS " + Name);

        public static void Admin(string sql) => TestDb.Admin(sql);
    }

    [Collection("MjLib database")]
    public class DbMySQLTests : IClassFixture<MjLibDbFixture>, IDisposable
    {
        readonly DbMySQL m_db = new DbMySQL();

        public DbMySQLTests()
        {
            // The trailing text adds connection options to the ones OpenDB builds.
            Assert.True(m_db.OpenDB(TestDb.Host, MjLibDbFixture.Name, TestDb.User, TestDb.Passwd, ";allow user variables=true;CharSet=utf8;default command timeout=0;"));
        }

        public void Dispose() => m_db.CloseDB(true);

        /// <summary>
        /// Recreates the table from scratch each time, so rows from another test can't remain;
        /// CREATE TABLE reports 0 affected rows.
        /// </summary>
        void Table(string name, string columns)
        {
            m_db.ExecuteNonQuerySilent("DROP TABLE IF EXISTS " + name);
            Assert.Equal(0, m_db.ExecuteNonQuerySilent("CREATE TABLE " + name + " (" + columns + ")"));
        }

        [Fact]
        public void RowGoesInThroughBuildersReadsBackUpdatesAndDeletes()
        {
            Table("item", "code INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50) NOT NULL, amt DOUBLE NULL, dealdate DATE NULL, stamp DATETIME NULL, hidden TINYINT NOT NULL DEFAULT 0");
            var sb = new StringBuilder();
            m_db.InsertAppendA(sb, "it's a \\ \"test\"");
            m_db.InsertAppendN(sb, 12.5);
            m_db.InsertAppendD(sb, "2024-03-05");
            m_db.InsertAppendD(sb, new DateTime(2024, 3, 5, 14, 30, 15));
            // true is stored as 1: the later "hidden + 1" update reads back 2.
            m_db.InsertAppendN(sb, true);
            Assert.Equal(1, m_db.ExecuteNonQuery("INSERT INTO item (name, amt, dealdate, stamp, hidden) VALUES (" + sb + ")"));
            // Reads the AUTO_INCREMENT code that the insert just gave the row.
            int code = m_db.GetLastInsertID();
            Assert.True(code > 0);

            DataRow row = m_db.GetDataRow("item", "code", code.ToString(), true);
            Assert.Equal("it's a \\ \"test\"", row["name"]);
            Assert.Equal(12.5, row["amt"]);
            Assert.Equal(new DateTime(2024, 3, 5), row["dealdate"]);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 15), row["stamp"]);

            sb.Clear();
            m_db.UpdateAppendA(sb, "name", "o'k");
            m_db.UpdateAppendN(sb, "amt", null);
            // Writes the stamp value held in the row that was read back, so that column keeps the
            // same value.
            m_db.UpdateAppendD(sb, row, "stamp");
            // Text that is an SQL expression goes in unquoted and is evaluated by the server: 1 +
            // 1 = 2.
            m_db.UpdateAppendN(sb, "hidden", "hidden + 1");
            Assert.Equal(1, m_db.ExecuteNonQuery("UPDATE item SET " + sb + " WHERE code = " + code));
            row = m_db.GetDataRow("SELECT * FROM item WHERE code = " + code);
            Assert.Equal("o'k", row["name"]);
            Assert.Equal(DBNull.Value, row["amt"]);
            Assert.Equal(2, Convert.ToInt32(row["hidden"]));

            // The where text is raw MySQL, so the quote inside the literal carries its own
            // backslash.
            Assert.True(m_db.IsExistRow("item", "name = 'o\\'k'"));
            Assert.Equal(1, m_db.ExecuteDeleteN("item", "code", code.ToString()));
            Assert.Equal(0, m_db.GetRowCount("item"));
            // GetDataRow returns null when no row has the key.
            Assert.Null(m_db.GetDataRow("item", "code", code.ToString(), true));
        }

        [Fact]
        public void BadStatementFailsQuietlyAndIsLoggedWithItsQuery()
        {
            m_db.InitLogWriter(SqlLogWriteType.ERROR_WITH_QUERY, 3, false);
            const string bad = "INSERT INTO no_such_table (x) VALUES (1)";
            // A failing statement returns -1 instead of throwing, and its server message is left
            // in LastError.
            Assert.Equal(-1, m_db.ExecuteNonQuerySilent(bad));
            Assert.Contains("no_such_table", m_db.LastError);
            Assert.Contains(bad, File.ReadAllText(m_db.Log.CurrentFile));

            // The other read methods fail the same way: null table, empty scalar, false with a
            // null reader, and -1 as the count.
            Assert.Null(m_db.GetDataTable("SELECT * FROM no_such_table", true, false));
            Assert.Equal("", m_db.ExecuteScalar("SELECT x FROM no_such_table", false));
            Assert.False(m_db.ExecuteReader("SELECT x FROM no_such_table", out var reader, false));
            Assert.Null(reader);
            Assert.Equal(-1, m_db.GetRowCount("no_such_table", "", false));
            // The connection stays usable after failures.
            Assert.Equal("1", m_db.ExecuteScalar("SELECT 1", false));
        }

        [Fact]
        public void RetryReconnectsAfterTheServerDroppedTheConnection()
        {
            // The KILL runs on the fixture's admin connection, so this test's session ends from
            // outside it.
            string id = m_db.ExecuteScalar("SELECT CONNECTION_ID()", false);
            MjLibDbFixture.Admin("KILL " + id);
            // With isRetry the read reopens the connection and succeeds; the new connection's id
            // differs from the killed one.
            DataTable dt = m_db.GetDataTable("SELECT 5 AS n", MessageOn: false, isRetry: true);
            Assert.Equal(5, Convert.ToInt32(dt.Rows[0]["n"]));
            Assert.NotEqual(id, m_db.ExecuteScalar("SELECT CONNECTION_ID()", false));
        }

        [Fact]
        public void RecordLogKeepsSelectsOnlyWhenAsked()
        {
            Table("rec", "n INT");
            m_db.InitLogWriter(SqlLogWriteType.OnlyRecord, 3, false);
            string file = m_db.Log.CurrentFile;
            // The log file may already hold text from earlier tests, so only what is appended
            // after this offset is checked.
            long start = File.Exists(file) ? new FileInfo(file).Length : 0;
            m_db.ExecuteNonQuery("INSERT INTO rec (n) VALUES (7)");
            // Under OnlyRecord the insert is logged, this SELECT is not, and the next one is
            // logged because isLog asks for it.
            m_db.GetDataTable("SELECT n FROM rec WHERE n = 7", true, false);
            m_db.GetDataTable("SELECT n FROM rec WHERE n = 8", isLog: true);
            m_db.MsgLogWrite("#[LOAD] Test");
            string added = File.ReadAllText(file).Substring((int)start);
            Assert.Contains("INSERT INTO rec (n) VALUES (7)", added);
            Assert.DoesNotContain("n = 7", added);
            Assert.Contains("SELECT n FROM rec WHERE n = 8", added);
            Assert.Contains("#[LOAD] Test", added);
        }

        [Fact]
        public void SequencesCodesAndLookups()
        {
            Table("seq", "m INT NOT NULL, s INT NOT NULL, code1 VARCHAR(10) NOT NULL DEFAULT '', PRIMARY KEY (m, s)");
            m_db.ExecuteNonQuery("INSERT INTO seq (m, s, code1) VALUES (1, 1, '000007'), (1, 3, 'AB0009'), (1, 2, '12345'), (2, 1, '000002')");
            // For m = 1 the highest s is 3, so 4 comes next; with no matching row the sequence
            // starts at 1.
            Assert.Equal(4, m_db.GetNextSeq("seq", "s", "m = 1", -1));
            Assert.Equal(1, m_db.GetNextSeq("seq", "s", "m = 9", -1));
            Assert.Equal(2, m_db.GetNextSeq("seq", "s", "m = 2", 2));    // within max
            // With a maximum of 3 and s values 1 to 3 all taken, there is no free number and 0
            // comes back.
            Assert.Equal(0, m_db.GetNextSeq("seq", "s", "m = 1", 3));    // 1..3 all used
            m_db.ExecuteDeleteN("seq", "m", 1, "s", "2");
            // After s = 2 is deleted, the lowest free number at or under the maximum is 2 again.
            Assert.Equal(2, m_db.GetNextSeq("seq", "s", "m = 1", 3));    // the gap is reused
            // '000007' counts as the highest code, giving '000008' padded to six digits; 'AB0009'
            // and the five-character '12345' don't raise it.
            Assert.Equal("000008", m_db.GetNextCodeNum("seq", "code1", 6, ""));
            Assert.Equal("3", m_db.GetMaxData("seq", "s", "m = 1"));
            // '000002' exists under m = 2, so it isn't unique across the table; limited to m = 1
            // it is.
            Assert.False(m_db.IsUniq("seq", "code1", "000002", "", false));
            Assert.True(m_db.IsUniq("seq", "code1", "000002", "m = 1", false));

            // The reader is read to its end and closed before the connection is used again.
            Assert.True(m_db.ExecuteReader(m_db.MakeSqlLimit("SELECT s FROM seq ORDER BY m, s", 2), out var dr, false));
            int n = 0;
            while (dr.Read()) n++;
            dr.Close();
            Assert.Equal(2, n);
        }
    }
}
