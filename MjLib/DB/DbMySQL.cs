/*
 * Supplies the MySQL side of Database: a MySqlConnector connection built from the extra
 * connection-string text plus host, database, user and password, text escaped with backslashes,
 * dates as quoted literals, and row limits as a trailing LIMIT. GetConnectUsersCount counts this
 * database's sessions through the base ExecuteScalar and turns an empty result into -1.
 */
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace MjLib.DB
{
    /// <summary>MySQL / MariaDB through MySqlConnector: backslash escaping, 'yyyy-MM-dd HH:mm:ss', LIMIT.</summary>
    public class DbMySQL : Database
    {
        public override DataBaseKind DataBaseKind => DataBaseKind.MySQL;

        protected override DbConnection CreateConnection(string host, string dbName, string user, string pwd, string extra)
        {
            // Zero dates ('0000-00-00') read as DateTime.MinValue, which the callers test for.
            var csb = new MySqlConnectionStringBuilder(extra.Trim(';', ' '))
            {
                Server = host,
                Database = dbName,
                UserID = user,
                Password = pwd,
                ConvertZeroDateTime = true,
            };
            // The connection is handed back unopened, so no connection attempt happens here.
            return new MySqlConnection(csb.ConnectionString);
        }

        protected override string DateLiteral(DateTime value) => "'" + DateText(value) + "'";

        protected override string LastInsertIdSql => "SELECT LAST_INSERT_ID()";

        public override string AddSlashes(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again; O'Brien becomes O\'Brien.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\0", "\\0");
        }

        public override string MakeSqlLimit(string sql, int limit)
        {
            if (limit <= 0) return sql;
            // Trailing spaces and semicolons go first so the clause lands inside the statement:
            // "SELECT * FROM t;" with 5 gives "SELECT * FROM t LIMIT 5".
            return Regex.Replace(sql, @"[\s;]*$", "") + " LIMIT " + limit;
        }

        public override DbParameter CreateDbParameter(string name, object value) => new MySqlParameter(name, value ?? DBNull.Value);

        public override int GetConnectUsersCount(int idleSeconds)
        {
            string sql = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE DB = DATABASE()";
            // Sessions asleep longer than idleSeconds are left out; with 60, a Sleep session at
            // TIME 90 is not counted, while 0 or less counts every session.
            if (idleSeconds > 0) sql += " AND NOT (COMMAND = 'Sleep' AND TIME > " + idleSeconds + ")";
            string n = ExecuteScalar(sql, false);
            // An empty scalar result is reported as -1 rather than parsed.
            return n == "" ? -1 : int.Parse(n);
        }
    }
}
