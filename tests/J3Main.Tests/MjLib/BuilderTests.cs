/*
 * Checks how DbMySQL and DbMDB build SQL text without a server: literal escaping, the
 * comma-separated value and SET lists that the Append methods write into a StringBuilder, row
 * limits added with LIMIT or TOP, and DataTable lookups by primary key. Each builder call adds ",
 * " before its item when the builder already holds text, as the expected strings show.
 */
using System;
using System.Data;
using System.Text;
using MjLib.DB;
using Xunit;

namespace J3Main.Tests.MjLibTests
{
    public class BuilderTests
    {
        /// <summary>
        /// Runs fill on a new StringBuilder and returns the text it wrote.
        /// </summary>
        static string Build(Database db, Action<StringBuilder> fill)
        {
            var sb = new StringBuilder();
            fill(sb);
            return sb.ToString();
        }

        [Fact]
        public void MySqlLiteralsEscapeWithBackslashesAndQuoteDates()
        {
            var db = new DbMySQL();
            // The MySQL form puts a backslash before each single quote, backslash and double
            // quote.
            Assert.Equal(@"a\'b\\c\""d", db.AddSlashes("a'b\\c\"d"));
            string s = Build(db, sb =>
            {
                // null, DBNull and "" all become NULL. A number is written as it is, and "NOW()"
                // goes in as raw SQL text.
                db.InsertAppendN(sb, null);
                db.InsertAppendN(sb, DBNull.Value);
                db.InsertAppendN(sb, "");
                db.InsertAppendN(sb, 1.5);
                db.InsertAppendN(sb, "NOW()");
                db.InsertAppendA(sb, "x'y");
                db.InsertAppendA(sb, null);
                // A date with no time part is written as a date only, one with a time as a full
                // timestamp, and "" as NULL.
                db.InsertAppendD(sb, new DateTime(2024, 1, 2));
                db.InsertAppendD(sb, new DateTime(2024, 1, 2, 3, 4, 5));
                db.InsertAppendD(sb, "");
            });
            Assert.Equal(@"NULL, NULL, NULL, 1.5, NOW(), 'x\'y', NULL, '2024-01-02', '2024-01-02 03:04:05', NULL", s);
            // A trailing ";" and its spaces are removed before LIMIT is added; a limit of 0 leaves
            // the statement unchanged.
            Assert.Equal("SELECT a FROM t LIMIT 10", db.MakeSqlLimit("SELECT a FROM t ; ", 10));
            Assert.Equal("SELECT a FROM t", db.MakeSqlLimit("SELECT a FROM t", 0));
        }

        [Fact]
        public void AccessLiteralsDoubleQuotesAndUseHashDatesAndTop()
        {
            var db = new DbMDB();
            // Access doubles the single quote and leaves the backslash as it is.
            Assert.Equal("a''b\\c", db.AddSlashes("a'b\\c"));
            var t = new DataTable();
            t.Columns.Add("d", typeof(DateTime));
            DataRow r = t.Rows.Add(new DateTime(2023, 12, 31, 23, 59, 0));
            string s = Build(db, sb =>
            {
                db.UpdateAppendA(sb, "name", "x'y");
                db.UpdateAppendD(sb, r, "d");
                db.UpdateAppendN(sb, "flag", false);
            });
            // Access dates go between # signs, and false is written as 0.
            Assert.Equal("name = 'x''y', d = #2023-12-31 23:59:00#, flag = 0", s);
            // TOP goes after DISTINCT, or directly after select, and the statement's leading space
            // and lower-case keyword are kept.
            Assert.Equal("SELECT DISTINCT TOP 5 a FROM t", db.MakeSqlLimit("SELECT DISTINCT a FROM t", 5));
            Assert.Equal(" select TOP 5 * FROM t", db.MakeSqlLimit(" select * FROM t", 5));
        }

        [Fact]
        public void DataRowsAreFoundByPrimaryKey()
        {
            var db = new DbMySQL();
            var t = new DataTable();
            t.Columns.Add("code", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Rows.Add(1, "a");
            t.Rows.Add(2, "b");
            Assert.False(db.DataRowDelete(t, "1"));            // no primary key yet
            db.CreateTablePrimaryKey(t, "code");

            // Clone copies the primary key on code. The extra column shows that overwriting
            // matches the row by key and tolerates a source column the target lacks.
            var src = t.Clone();
            src.Columns.Add("extra", typeof(string));
            DataRow changed = src.Rows.Add(2, "B", "x");
            Assert.True(db.DataRowOverwrite(changed, t));
            Assert.Equal("B", t.Rows.Find(2)["name"]);
            // No row in t has key 9, so nothing is overwritten.
            Assert.False(db.DataRowOverwrite(src.Rows.Add(9, "z", ""), t));

            Assert.True(db.DataRowDelete(t, "1"));
            Assert.False(db.DataRowDelete(t, "1"));
            Assert.Equal(1, t.Rows.Count);
        }

        [Fact]
        public void NotNullValuesPerColumnType()
        {
            var db = new DbMySQL();
            Assert.Equal("", db.GetDbNotNullValue(typeof(string)));
            Assert.Equal(0, db.GetDbNotNullValue(typeof(int)));
            Assert.Equal(0.0, db.GetDbNotNullValue(typeof(double)));
            Assert.Equal(false, db.GetDbNotNullValue(typeof(bool)));
            Assert.Equal(DateTime.MinValue, db.GetDbNotNullValue(typeof(DateTime)));
        }
    }
}
