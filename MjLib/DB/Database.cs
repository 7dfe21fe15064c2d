using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MjLib.Log;

namespace MjLib.DB
{
    /// <summary>
    /// One open connection to a database, with the helpers the programs run their SQL through.
    /// A failed statement is logged (see InitLogWriter) and, unless the caller asks for silence,
    /// shown with MsgBox; it then returns -1, null, false or "" as the member says.
    /// Each kind (DbMySQL, DbMDB) supplies the connection and the literal syntax of its engine
    /// through the abstract members.
    /// </summary>
    public abstract class Database
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        DbConnection m_conn;
        DbTransaction m_tx;
        LogWriter m_log;
        SqlLogWriteType m_logType = SqlLogWriteType.None;
        bool m_logSelect;
        int m_failures;

        public string DbHost { get; private set; }
        public string DbName { get; private set; }
        public string DbUser { get; private set; }
        public abstract DataBaseKind DataBaseKind { get; }

        /// <summary>Message of the last failure (for the log and tests).</summary>
        internal string LastError { get; private set; }
        internal LogWriter Log => m_log;

        #region what a kind supplies
        /// <summary>Makes (and may already open) the connection for OpenDB.</summary>
        protected abstract DbConnection CreateConnection(string host, string dbName, string user, string pwd, string extra);
        /// <summary>The literal of a date (time part only when it has one), delimiters included.</summary>
        protected abstract string DateLiteral(DateTime value);
        /// <summary>The query that returns the key the last INSERT generated.</summary>
        protected abstract string LastInsertIdSql { get; }
        /// <summary>Whether ALTER TABLE takes a COMMENT clause.</summary>
        protected virtual bool HasColumnComment => true;
        /// <summary>Escapes text for use inside a quoted literal.</summary>
        public abstract string AddSlashes(string value);
        /// <summary>Limits a SELECT to its first <paramref name="limit"/> rows (none when limit &lt;= 0).</summary>
        public abstract string MakeSqlLimit(string sql, int limit);
        public abstract DbParameter CreateDbParameter(string name, object value);
        /// <summary>Sessions connected to this database (this one included), -1 when unknown.</summary>
        public abstract int GetConnectUsersCount(int idleSeconds);
        /// <summary>The statement as the engine runs it (the callers write MySQL's form).</summary>
        protected virtual string EngineSql(string sql) => sql;
        #endregion

        #region connection
        /// <summary>Opens the database; <paramref name="extra"/> is appended to the connection string.</summary>
        public bool OpenDB(string host, string dbName, string user, string pwd = "", string extra = "")
        {
            CloseDB(false);
            DbHost = host; DbName = dbName; DbUser = user;
            try
            {
                m_conn = CreateConnection(host, dbName, user, pwd ?? "", extra ?? "");
                if (m_conn.State != ConnectionState.Open) m_conn.Open();
                return true;
            }
            catch (Exception ex)
            {
                m_conn = null;
                Fail(ex, "OPEN " + host + " " + dbName, true);
                return false;
            }
        }

        /// <summary>Closes the connection; <paramref name="isCompact"/> asks a file database to compact itself.</summary>
        public virtual void CloseDB(bool isCompact)
        {
            if (m_conn == null) return;
            try { m_conn.Close(); m_conn.Dispose(); } catch { }
            m_conn = null;
        }

        /// <summary>The open connection (reopened if a caller closed it).</summary>
        public DbConnection GetDbConnection()
        {
            Ready();
            return m_conn;
        }

        void Ready()
        {
            if (m_conn == null) throw new InvalidOperationException("The database is not open.");
            if (m_conn.State != ConnectionState.Open)
            {
                if (m_conn.State != ConnectionState.Closed) m_conn.Close();
                m_conn.Open();
            }
        }

        DbCommand NewCommand(string sql, DbParameter[] ps = null)
        {
            Ready();
            DbCommand cmd = m_conn.CreateCommand();
            cmd.Transaction = m_tx;
            cmd.CommandText = EngineSql(sql);
            if (ps != null) cmd.Parameters.AddRange(ps);
            Record(sql);
            return cmd;
        }

        DataTable Fill(DbCommand cmd)
        {
            DataTable dt = new DataTable();
            using (DbDataAdapter da = DbProviderFactories.GetFactory(m_conn).CreateDataAdapter())
            {
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Runs <paramref name="work"/> in one transaction: its statements are committed when it returns
        /// true and rolled back when it returns false or throws (the exception goes on). A failed
        /// commit is shown as a failed statement is, rolled back, and returns false. Run inside
        /// another call, it is part of that one's transaction.
        /// </summary>
        public bool RunInTransaction(Func<bool> work)
        {
            if (m_tx != null) return work();
            Ready();
            DbTransaction tx = m_tx = m_conn.BeginTransaction();
            bool done = false;
            try
            {
                done = work() && Commit(tx);
            }
            finally
            {
                m_tx = null;
                if (!done) Rollback(tx);
                tx.Dispose();
            }
            return done;
        }

        bool Commit(DbTransaction tx)
        {
            try
            {
                tx.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Fail(ex, "COMMIT", true);
                return false;
            }
        }

        // Best effort: a failed rollback is only logged, so the error that led to it (thrown by the
        // work, or a failed commit) is the one that goes on.
        void Rollback(DbTransaction tx)
        {
            try { tx.Rollback(); }
            catch (Exception ex) { m_log?.Write("[ERROR] " + ex.Message + Environment.NewLine + "    ROLLBACK"); }
        }
        #endregion

        #region log
        /// <summary>
        /// Starts the SQL log: files "yyyy_MM_dd_sql.log" in LOG under the program's folder named
        /// after the program, kept <paramref name="keepDays"/> days. <paramref name="includeSelect"/>:
        /// OnlyRecord records SELECT statements too.
        /// </summary>
        public void InitLogWriter(SqlLogWriteType logType, int keepDays, bool includeSelect)
        {
            m_logType = logType;
            m_logSelect = includeSelect;
            m_log = logType == SqlLogWriteType.None ? null
                : new LogWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ApplicationDetails.AssemblyName, "LOG"), "_sql.log", keepDays);
        }

        /// <summary>Records a message line when every statement is recorded.</summary>
        public void MsgLogWrite(string message)
        {
            if (m_logType == SqlLogWriteType.OnlyRecord) m_log?.Write(message);
        }

        void Record(string sql)
        {
            if (m_logType != SqlLogWriteType.OnlyRecord) return;
            if (m_logSelect || !sql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) m_log?.Write(sql);
        }

        void Fail(Exception ex, string sql, bool showErrMsg)
        {
            LastError = ex.Message;
            m_failures++;
            m_log?.Write("[ERROR] " + ex.Message + Environment.NewLine + "    " + sql);
            if (showErrMsg) ShowError(ex.Message + "\n\n" + sql);
        }

        // Kept apart so that silent paths never load WPF.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowError(string message) => MsgBox.ShowError(message, ApplicationDetails.ProductName);
        #endregion

        #region running SQL
        /// <summary>Runs a statement; returns the rows affected, -1 on failure (shown).</summary>
        public int ExecuteNonQuery(string sql) => Execute(sql, null, true);
        public int ExecuteNonQuery(string sql, DbParameter[] parameters) => Execute(sql, parameters, true);
        /// <summary>Runs string.Format(format, args).</summary>
        public int ExecuteNonQuery(string format, params object[] args) => Execute(string.Format(format, args), null, true);
        /// <summary>As ExecuteNonQuery, with failures only logged.</summary>
        public int ExecuteNonQuerySilent(string sql) => Execute(sql, null, false);

        int Execute(string sql, DbParameter[] ps, bool showErrMsg)
        {
            try
            {
                using (DbCommand cmd = NewCommand(sql, ps)) return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Fail(ex, sql, showErrMsg);
                return -1;
            }
        }

        object Scalar(string sql, bool showErrMsg, DbParameter[] ps = null)
        {
            try
            {
                using (DbCommand cmd = NewCommand(sql, ps))
                {
                    object o = cmd.ExecuteScalar();
                    return o == DBNull.Value ? null : o;
                }
            }
            catch (Exception ex)
            {
                Fail(ex, sql, showErrMsg);
                return null;
            }
        }

        /// <summary>First column of the first row as text (current culture, as ToString gives it); "" for no row, NULL or failure.</summary>
        public string ExecuteScalar(string sql, bool showErrMsg = true) => Convert.ToString(Scalar(sql, showErrMsg)) ?? "";
        /// <summary>The first value as text, its values passed as parameters; "" when there is none or on failure.</summary>
        public string ExecuteScalar(string sql, DbParameter[] ps, bool showErrMsg = true) => Convert.ToString(Scalar(sql, showErrMsg, ps)) ?? "";

        /// <summary>First column of the first row; null for no row, NULL or failure (shown).</summary>
        public object ExecuteScalarObject(string sql) => Scalar(sql, true);

        /// <summary>Opens a reader on the query; false (reader null) on failure.</summary>
        public bool ExecuteReader(string sql, out DbDataReader reader, bool showErrMsg = true)
        {
            reader = null;
            try
            {
                reader = NewCommand(sql).ExecuteReader();   // the command lives on with its reader
                return true;
            }
            catch (Exception ex)
            {
                Fail(ex, sql, showErrMsg);
                return false;
            }
        }

        /// <summary>
        /// The query's rows; null on failure (shown when <paramref name="MessageOn"/>). Tables are
        /// never written back through an adapter here, so <paramref name="useCommandBuilder"/> changes nothing.
        /// <paramref name="isLog"/> records the query even when SELECTs are not recorded;
        /// <paramref name="isRetry"/> reconnects and runs it once more after a failure.
        /// </summary>
        public DataTable GetDataTable(string sql, bool useCommandBuilder = false, bool MessageOn = true, bool isLog = false, bool isRetry = false)
        {
            if (isLog && m_logType == SqlLogWriteType.OnlyRecord && !m_logSelect) m_log?.Write(sql);
            if (isRetry)
            {
                try
                {
                    using (DbCommand cmd = NewCommand(sql)) return Fill(cmd);
                }
                catch (Exception)
                {
                    m_conn?.Close();
                }
            }
            return Table(sql, MessageOn);
        }

        /// <summary>The query's rows, its values passed as parameters; null on failure (shown when <paramref name="MessageOn"/>).</summary>
        public DataTable GetDataTable(string sql, DbParameter[] ps, bool MessageOn = true) => Table(sql, MessageOn, ps);

        DataTable Table(string sql, bool showErrMsg, DbParameter[] ps = null)
        {
            try
            {
                using (DbCommand cmd = NewCommand(sql, ps)) return Fill(cmd);
            }
            catch (Exception ex)
            {
                Fail(ex, sql, showErrMsg);
                return null;
            }
        }

        /// <summary>The query's first row, null when there is none or on failure.</summary>
        public DataRow GetDataRow(string sql)
        {
            DataTable dt = Table(sql, true);
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>The row of <paramref name="table"/> whose key fields hold the given keys (numeric or text).</summary>
        public DataRow GetDataRow(string table, string field, string key, bool isNumeric,
            string field2 = null, string key2 = null, bool isNumeric2 = false,
            string field3 = null, string key3 = null, bool isNumeric3 = false)
        {
            DbParameter[] ps;
            string where = KeyWhere(out ps, field, Key(key, isNumeric), field2, Key(key2, isNumeric2), field3, Key(key3, isNumeric3));
            DataTable dt = Table("SELECT * FROM " + table + " WHERE " + where, true, ps);
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>The table's columns with no rows.</summary>
        public DataTable GetEmptyDataTable(string table) => Table("SELECT * FROM " + table + " WHERE 1=0", true);

        /// <summary>
        /// Deletes the rows whose key fields hold the values, each written into the statement as the
        /// caller gives it (a number, or text the caller has quoted); rows deleted or -1.
        /// </summary>
        public int ExecuteDeleteN(string table, string field, object value, string field2 = null, object value2 = null, string field3 = null, object value3 = null)
        {
            object[] values = { value, value2, value3 };
            var fields = new[] { field, field2, field3 }.TakeWhile(f => f != null);
            return Execute("DELETE FROM " + table + " WHERE " + string.Join(" AND ", fields.Select((f, i) => f + " = " + Convert.ToString(values[i], Inv))), null, true);
        }

        /// <summary>Deletes the rows whose text key field holds the value; rows deleted or -1.</summary>
        public int ExecuteDeleteA(string table, string field, object value)
            => Execute("DELETE FROM " + table + " WHERE " + field + " = @k0", new[] { CreateDbParameter("@k0", value) }, true);

        static object Key(string key, bool isNumeric) => isNumeric ? Num(key) : key;

        /// <summary>
        /// A numeric key given as text becomes a number, so that every engine compares it as one:
        /// an Int32 where it fits (the Access provider takes no Int64 for its Long columns).
        /// </summary>
        static object Num(object value)
        {
            string s = value as string;
            if (s == null) return value;
            int n; long l; double d;
            if (int.TryParse(s, NumberStyles.Integer, Inv, out n)) return n;
            if (long.TryParse(s, NumberStyles.Integer, Inv, out l)) return l;
            if (double.TryParse(s, NumberStyles.Float, Inv, out d)) return d;
            return s;
        }

        /// <summary>"f1 = @k0 AND ..." for the fields given (a null field ends the list).</summary>
        string KeyWhere(out DbParameter[] ps, string f1, object v1, string f2, object v2, string f3, object v3)
        {
            var fields = new[] { f1, f2, f3 }.TakeWhile(f => f != null).ToArray();
            object[] values = { v1, v2, v3 };
            ps = fields.Select((f, i) => CreateDbParameter("@k" + i, values[i] ?? DBNull.Value)).ToArray();
            return string.Join(" AND ", fields.Select((f, i) => f + " = @k" + i));
        }
        #endregion

        #region counts and lookups
        static string Where(string where) => string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where;

        /// <summary>Rows of the table matching the condition; -1 on failure.</summary>
        public int GetRowCount(string table, string where = "", bool showErrMsg = true)
        {
            object o = Scalar("SELECT COUNT(*) FROM " + table + Where(where), showErrMsg);
            return o == null ? -1 : Convert.ToInt32(o);
        }

        /// <summary>Whether any row of the table matches the condition.</summary>
        public bool IsExistRow(string table, string where = "") => GetRowCount(table, where) > 0;

        /// <summary>Whether no row (within the condition) holds <paramref name="value"/> in the field; false on failure.</summary>
        public bool IsUniq(string table, string field, string value, string where, bool showErrMsg)
        {
            string sql = "SELECT COUNT(*) FROM " + table + " WHERE " + field + " = @v"
                + (string.IsNullOrWhiteSpace(where) ? "" : " AND (" + where + ")");
            object o = Scalar(sql, showErrMsg, new[] { CreateDbParameter("@v", value ?? "") });
            return o != null && Convert.ToInt32(o) == 0;
        }

        /// <summary>The largest value of the field as text; "" when none.</summary>
        public string GetMaxData(string table, string field, string where = "", bool showErrMsg = true)
            => ExecuteScalar("SELECT MAX(" + field + ") FROM " + table + Where(where), showErrMsg);

        /// <summary>
        /// The largest number in the field plus one (1 for none). Above <paramref name="max"/>
        /// (when max &gt; 0) the lowest unused number from 1 is given, 0 when all are used; -1 on failure.
        /// </summary>
        public int GetNextSeq(string table, string field, string where, int max)
        {
            int failures = m_failures;
            object o = Scalar("SELECT MAX(" + field + ") FROM " + table + Where(where), true);
            if (m_failures != failures) return -1;
            int next = o == null ? 1 : Convert.ToInt32(o) + 1;
            if (max <= 0 || next <= max) return next;
            DataTable dt = Table("SELECT " + field + " FROM " + table + Where(where), true);
            if (dt == null) return -1;
            var used = dt.Rows.Cast<DataRow>().Where(r => r[0] != DBNull.Value).Select(r => Convert.ToInt32(r[0])).ToList();
            for (int i = 1; i <= max; i++) if (!used.Contains(i)) return i;
            return 0;
        }

        /// <summary>The next free code of <paramref name="digits"/> digits in a text field ("000001" for none).</summary>
        public string GetNextCodeNum(string table, string field, int digits, string where)
        {
            DataTable dt = Table("SELECT " + field + " FROM " + table + Where(where), true);
            long max = 0, n;
            if (dt != null)
                foreach (DataRow r in dt.Rows)
                {
                    string s = r[0].ToString();
                    if (s.Length == digits && long.TryParse(s, NumberStyles.None, Inv, out n) && n > max) max = n;
                }
            return (max + 1).ToString(new string('0', digits), Inv);
        }

        /// <summary>The key the last INSERT generated on this connection; -1 on failure.</summary>
        public int GetLastInsertID()
        {
            object o = Scalar(LastInsertIdSql, true);
            return o == null ? -1 : Convert.ToInt32(o);
        }
        #endregion

        #region schema
        /// <summary>ALTER TABLE ... ADD COLUMN with the given type, nullability, default and comment.</summary>
        public bool AddColumn(bool showErrMsg, string table, string column, string type, bool isNull, string defaultValue, string comment)
        {
            string sql = "ALTER TABLE `" + table + "` ADD COLUMN `" + column + "` " + type + (isNull ? " NULL" : " NOT NULL");
            if (!string.IsNullOrEmpty(defaultValue)) sql += " DEFAULT " + defaultValue;
            if (HasColumnComment && !string.IsNullOrEmpty(comment)) sql += " COMMENT '" + AddSlashes(comment) + "'";
            return Execute(sql, null, showErrMsg) >= 0;
        }
        #endregion

        #region SQL builders (literal values appended to a list, comma-separated)
        static void Sep(StringBuilder sb)
        {
            if (sb.Length > 0) sb.Append(", ");
        }

        /// <summary>Number (or raw SQL such as NOW()) as written; NULL for null, DBNull or blank.</summary>
        public void InsertAppendN(StringBuilder sb, object value) { Sep(sb); sb.Append(NumText(value)); }
        /// <summary>Text quoted and escaped; NULL for null or DBNull.</summary>
        public void InsertAppendA(StringBuilder sb, object value) { Sep(sb); sb.Append(QuotedText(value)); }
        /// <summary>Date in the engine's literal; NULL for null, DBNull or blank.</summary>
        public void InsertAppendD(StringBuilder sb, object value) { Sep(sb); sb.Append(DateText(value)); }

        public void UpdateAppendN(StringBuilder sb, string field, object value) { Sep(sb); sb.Append(field).Append(" = ").Append(NumText(value)); }
        public void UpdateAppendN(StringBuilder sb, DataRow row, string field) => UpdateAppendN(sb, field, row[field]);
        public void UpdateAppendA(StringBuilder sb, string field, object value) { Sep(sb); sb.Append(field).Append(" = ").Append(QuotedText(value)); }
        public void UpdateAppendA(StringBuilder sb, DataRow row, string field) => UpdateAppendA(sb, field, row[field]);
        public void UpdateAppendD(StringBuilder sb, DataRow row, string field) { Sep(sb); sb.Append(field).Append(" = ").Append(DateText(row[field])); }

        static bool IsNull(object v) => v == null || v == DBNull.Value;

        string NumText(object v)
        {
            if (IsNull(v)) return "NULL";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return DateLiteral((DateTime)v);
            string s = v is double || v is float ? ((IFormattable)v).ToString("R", Inv) : Convert.ToString(v, Inv);
            return s.Trim().Length == 0 ? "NULL" : s;
        }

        string QuotedText(object v)
        {
            if (IsNull(v)) return "NULL";
            string s = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", Inv) : Convert.ToString(v, Inv);
            return "'" + AddSlashes(s) + "'";
        }

        string DateText(object v)
        {
            if (IsNull(v)) return "NULL";
            if (v is DateTime) return DateLiteral((DateTime)v);
            string s = Convert.ToString(v, Inv).Trim();
            DateTime d;
            if (s.Length == 0) return "NULL";
            return DateTime.TryParse(s, out d) ? DateLiteral(d) : QuotedText(s);
        }

        /// <summary>"yyyy-MM-dd", with " HH:mm:ss" when the time is not midnight.</summary>
        protected static string DateText(DateTime d)
            => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv);
        #endregion

        #region DataTable helpers
        public void CreateTablePrimaryKey(DataTable table, string column) => CreateTablePrimaryKey(table, new[] { column });

        /// <summary>
        /// Keys the table on the columns. A single key column whose values repeat (the screens select
        /// 0 AS mkey for every row) is first numbered 1..n, so that each row has its own key.
        /// </summary>
        public void CreateTablePrimaryKey(DataTable table, string[] columns)
        {
            DataColumn[] key = columns.Select(c => table.Columns[c]).ToArray();
            if (key.Length == 1 && table.Rows.Cast<DataRow>().Select(r => r[key[0]]).Distinct().Count() < table.Rows.Count)
            {
                int n = 0;
                foreach (DataRow r in table.Rows) r[key[0]] = ++n;
            }
            table.PrimaryKey = key;
        }

        /// <summary>Removes the row with the primary key; false when the table has no key or no such row.</summary>
        public bool DataRowDelete(DataTable table, object key)
        {
            DataRow row = table.PrimaryKey.Length == 0 ? null : table.Rows.Find(key);
            if (row == null) return false;
            table.Rows.Remove(row);
            return true;
        }

        /// <summary>Copies the source row's values into the row of the table with the same primary key.</summary>
        public bool DataRowOverwrite(DataRow source, DataTable table)
        {
            if (table.PrimaryKey.Length == 0) return false;
            DataRow row = table.Rows.Find(table.PrimaryKey.Select(c => source[c.ColumnName]).ToArray());
            if (row == null) return false;
            foreach (DataColumn c in table.Columns)
            {
                if (!c.ReadOnly && source.Table.Columns.Contains(c.ColumnName)) row[c] = source[c.ColumnName];
            }
            return true;
        }

        /// <summary>The value standing for "empty" in a column of the type: "", 0, false, DateTime.MinValue ...</summary>
        public object GetDbNotNullValue(Type type)
        {
            if (type == typeof(string)) return "";
            return type.IsValueType ? Activator.CreateInstance(type) : DBNull.Value;
        }
        #endregion
    }
}
