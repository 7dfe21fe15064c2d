// Stand-in for MjLib.DB.DbSqlCe, the maker's access class for the PDA's SQL Server Compact (.sdf) database, which
// SQL Server Compact itself is needed for and no registry serves. The work goes to SQLite (Microsoft.Data.Sqlite):
// the .sdf file is a SQLite file, the SQL Server Compact statements the PDA screens send are put into SQLite's
// dialect, and query results come back typed as SQL Server Compact would give them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace MjLib.DB
{
    public class DbSqlCe
    {
        static readonly Regex s_identity = new Regex(@"\bINT\s+(NOT\s+NULL\s+)?IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex s_getDate = new Regex(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex s_createIndex = new Regex(@"^\s*CREATE\s+(UNIQUE\s+)?INDEX\s+(\w+)\s+ON\s+(\w+)", RegexOptions.IgnoreCase);
        static readonly DateTime s_emptyDate = new DateTime(1900, 1, 1);

        SqliteConnection m_conn;

        /// <summary>Makes a new, empty database file; with overwrite, an existing file is replaced.</summary>
        public void CreateDB(string sFileName, bool overwrite)
        {
            if (File.Exists(sFileName))
            {
                if (!overwrite) throw new IOException("The database file already exists: " + sFileName);
                File.Delete(sFileName);
            }
            using (var conn = new SqliteConnection(ConnectionString(sFileName, SqliteOpenMode.ReadWriteCreate)))
            {
                conn.Open();
                using (var cmd = new SqliteCommand("VACUUM", conn)) cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Opens an existing database file; it throws when the file is missing. SQLite has no file
        /// password, and the PDA screens give none.</summary>
        public void OpenDB(string sDataSource, string sDbName, string sUserID, string sPassword = "", string sOption = "")
        {
            CloseDB();
            var conn = new SqliteConnection(ConnectionString(sDataSource, SqliteOpenMode.ReadWrite));
            conn.Open();
            m_conn = conn;
        }

        /// <summary>Closes the file, if open; isCompact first gives back the free space in it.</summary>
        public void CloseDB(bool isCompact = false)
        {
            if (m_conn == null) return;
            try
            {
                if (isCompact) ExecuteNonQuery("VACUUM");
            }
            finally
            {
                m_conn.Dispose();
                m_conn = null;
            }
        }

        public int ExecuteNonQuery(string sql)
        {
            using (var cmd = Command(sql)) return cmd.ExecuteNonQuery();
        }

        /// <summary>Runs a query into a new table. Errors throw whatever MessageOn says (this class shows no
        /// messages), and no command builder is made: the PDA screens never write such a table back.</summary>
        public DataTable GetDataTable(string sql, bool useCommandBuilder = false, bool MessageOn = true)
        {
            using (var cmd = Command(sql))
            using (var reader = cmd.ExecuteReader())
            {
                int n = reader.FieldCount;
                var kinds = new string[n];
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    if (rows.Count == 0)
                        for (int i = 0; i < n; i++) kinds[i] = reader.GetDataTypeName(i);
                    var values = new object[n];
                    reader.GetValues(values);
                    rows.Add(values);
                }

                var table = new DataTable();
                for (int i = 0; i < n; i++)
                {
                    // A column name given twice gets a number, as a data adapter does (input_type, input_type1).
                    string name = reader.GetName(i), unique = name;
                    for (int k = 1; table.Columns.Contains(unique); k++) unique = name + k;
                    table.Columns.Add(unique, ColumnType(kinds[i], rows, i));
                }
                foreach (var values in rows)
                {
                    for (int i = 0; i < n; i++) values[i] = ToColumnType(values[i], table.Columns[i].DataType);
                    table.Rows.Add(values);
                }
                table.AcceptChanges();
                return table;
            }
        }

        SqliteCommand Command(string sql)
        {
            if (m_conn == null) throw new InvalidOperationException("The database is not open.");
            return new SqliteCommand(ToSqlite(sql), m_conn);
        }

        static string ConnectionString(string file, SqliteOpenMode mode)
            // Without pooling the file is free as soon as it is closed, to be copied to the device or deleted.
            => new SqliteConnectionStringBuilder { DataSource = file, Mode = mode, Pooling = false }.ToString();

        /// <summary>Puts SQL Server Compact's dialect, as the PDA screens write it, into SQLite's.</summary>
        internal static string ToSqlite(string sql)
        {
            // INT IDENTITY(1,1): every such column is its table's one-column primary key, and as INTEGER it becomes
            // SQLite's row id, numbered 1, 2, 3 when left out of an INSERT.
            sql = s_identity.Replace(sql, "INTEGER $1");
            sql = s_getDate.Replace(sql, "(datetime('now','localtime'))");
            // Index names belong to their table in SQL Server Compact but to the whole file in SQLite.
            return s_createIndex.Replace(sql, m => "CREATE " + m.Groups[1].Value + "INDEX \"" + m.Groups[3].Value + "." + m.Groups[2].Value + "\" ON " + m.Groups[3].Value);
        }

        /// <summary>The .NET type SQL Server Compact gives a column: from its declared type, else (an expression)
        /// from its values.</summary>
        static Type ColumnType(string kind, List<object[]> rows, int i)
        {
            switch ((kind ?? "").ToUpperInvariant())
            {
                case "INT":
                case "INTEGER": return typeof(int);
                case "FLOAT":
                case "REAL": return typeof(double);
                case "DATETIME": return typeof(DateTime);
                case "NVARCHAR":
                case "NCHAR":
                case "NTEXT":
                case "TEXT": return typeof(string);
            }
            foreach (var values in rows)
            {
                object v = values[i];
                if (v is long) return typeof(int);
                if (v is double) return typeof(double);
                if (v is byte[]) return typeof(byte[]);
                if (v != DBNull.Value) break;
            }
            return typeof(string);
        }

        /// <summary>SQLite keeps a value as it was written; SQL Server Compact stores it as the column's type, so an
        /// empty string becomes 0 in a number column and 1900-01-01 in a date column.</summary>
        static object ToColumnType(object v, Type type)
        {
            if (v == DBNull.Value || v.GetType() == type) return v;
            var inv = CultureInfo.InvariantCulture;
            string s = v as string;
            if (type == typeof(int))
                return s == null ? Convert.ToInt32(v, inv) : s.Trim().Length == 0 ? 0 : int.Parse(s, NumberStyles.Integer, inv);
            if (type == typeof(double))
                return s == null ? Convert.ToDouble(v, inv) : s.Trim().Length == 0 ? 0d : double.Parse(s, NumberStyles.Float, inv);
            if (type == typeof(DateTime))
                return s == null ? Convert.ToDateTime(v, inv) : s.Trim().Length == 0 ? s_emptyDate : DateTime.Parse(s, inv);
            return type == typeof(string) ? Convert.ToString(v, inv) : v;
        }
    }
}
