/*
 * Rebuilds the test database j3test_dbobject from db/dbobject.sql, plus the shared suffix, once
 * for each test class that uses it, and drops it when that class is done. Between those two steps
 * it sets the global GVar state that the tested table classes read: GVar.Db, the login user and
 * Options.LastBeginMonth. Test classes that share this state sit in the "GVar" collection.
 */
using System;
using System.IO;
using J3Main.DbObject;
using MjLib.DB;
using MySqlConnector;
using Xunit;

namespace J3Main.Tests.DbObjectTests
{
    /// <summary>
    /// Builds j3test_dbobject from db/dbobject.sql and points GVar at it (user 7, office 1,
    /// storehouse 1, no begin month yet). The schema is loaded again for each test class.
    /// </summary>
    public sealed class DbObjectFixture : IDisposable
    {
        public static readonly string Name = "j3test_dbobject" + TestDb.Suffix;

        public DbObjectFixture()
        {
            string schema = File.ReadAllText(Path.Combine(RepoRoot(), "db", "dbobject.sql"));
            // The schema file's text follows "USE <name>;" in the same batch, so all its
            // statements run inside the freshly created database.
            Admin("DROP DATABASE IF EXISTS " + Name + "; CREATE DATABASE " + Name + " CHARACTER SET utf8mb4; USE " + Name + ";" + schema);

            var db = new DbMySQL();
            Assert.True(db.OpenDB(TestDb.Host, Name, TestDb.User, TestDb.Passwd));
            GVar.Db = db;
            GVar.LoginUser = new LoginUserInfo { UserCode = 7, OfficeCode = 1, StoreHouseCode = 1 };
            Options.LastBeginMonth = "000000";
        }

        public void Dispose()
        {
            GVar.Db.CloseDB(false);
            Admin("DROP DATABASE IF EXISTS " + Name);
        }

        static void Admin(string sql)
        {
            // Allow User Variables lets @ names in the schema script pass to the server, where
            // MySqlConnector would otherwise read them as missing command parameters.
            using (var c = new MySqlConnection($"Server={TestDb.Host};User ID={TestDb.User};Password={TestDb.Passwd};Allow User Variables=true"))
            {
                c.Open();
                using (var cmd = new MySqlCommand(sql, c)) cmd.ExecuteNonQuery();
            }
        }

        static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "db"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }
}
