using System;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MjLib.DB
{
    /// <summary>
    /// An Access .mdb file through OLE DB (ACE, else Jet 4.0): host is the file path, pwd the database
    /// password. Doubled quotes, #yyyy-MM-dd HH:mm:ss# dates, SELECT TOP n; the statements, which the
    /// callers write in MySQL's form, run in the Access engine's (AccessSql). Windows only.
    /// </summary>
    public class DbMDB : Database
    {
        static readonly string[] Providers = { "Microsoft.ACE.OLEDB.12.0", "Microsoft.Jet.OLEDB.4.0" };
        string m_connString;

        public override DataBaseKind DataBaseKind => DataBaseKind.MDB;

        protected override DbConnection CreateConnection(string host, string dbName, string user, string pwd, string extra)
        {
            Exception last = null;
            foreach (string provider in Providers)
            {
                var csb = new OleDbConnectionStringBuilder(extra.Trim(';', ' ')) { Provider = provider, DataSource = host };
                csb["Jet OLEDB:Database Password"] = pwd;
                string connString = csb.ConnectionString;
                // No OLE DB session pooling: closing the connection lets the file go, so that
                // compaction (CloseDB) can open it alone.
                csb.OleDbServices = -4;
                var conn = new OleDbConnection(csb.ConnectionString);
                try
                {
                    conn.Open();
                    m_connString = connString;
                    return conn;
                }
                catch (Exception ex) when (ex is InvalidOperationException)   // provider not registered
                {
                    conn.Dispose();
                    last = ex;
                }
            }
            throw last;
        }

        /// <summary>Closes the file; with <paramref name="isCompact"/> it is compacted (JRO) into a copy that replaces it.</summary>
        public override void CloseDB(bool isCompact)
        {
            base.CloseDB(isCompact);
            if (!isCompact || m_connString == null) return;
            string file = DbHost, tmp = DbHost + ".compact";
            try
            {
                if (File.Exists(tmp)) File.Delete(tmp);
                var dest = new OleDbConnectionStringBuilder(m_connString) { DataSource = tmp };
                object jro = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine", true));
                jro.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, jro, new object[] { m_connString, dest.ConnectionString });
                File.Copy(tmp, file, true);
                File.Delete(tmp);
            }
            catch (Exception ex)
            {
                MsgLogWrite("[COMPACT] " + ex.Message);
            }
            m_connString = null;
        }

        protected override string EngineSql(string sql) => AccessSql.FromMySql(sql);

        protected override string DateLiteral(DateTime value) => "#" + DateText(value) + "#";

        protected override string LastInsertIdSql => "SELECT @@IDENTITY";

        protected override bool HasColumnComment => false;

        public override string AddSlashes(string value) => string.IsNullOrEmpty(value) ? "" : value.Replace("'", "''");

        public override string MakeSqlLimit(string sql, int limit)
        {
            if (limit <= 0) return sql;
            return new Regex(@"^\s*SELECT(\s+DISTINCT(ROW)?)?", RegexOptions.IgnoreCase).Replace(sql, "$0 TOP " + limit, 1);
        }

        public override DbParameter CreateDbParameter(string name, object value) => new OleDbParameter(name, value ?? DBNull.Value);

        /// <summary>Users in the file's user roster (Jet keeps no idle time, so idleSeconds is not applied).</summary>
        public override int GetConnectUsersCount(int idleSeconds)
        {
            try
            {
                var roster = new Guid("947bb102-5d43-11d1-bdbf-00c04fb92675");
                return ((OleDbConnection)GetDbConnection()).GetOleDbSchemaTable(roster, null).Rows.Count;
            }
            catch (Exception ex)
            {
                MsgLogWrite("[USERS] " + ex.Message);
                return -1;
            }
        }
    }
}
