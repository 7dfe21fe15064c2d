/*
 * Runs the sync program's login lookup and database-version check against a real MariaDB database
 * reached through TestDb. xUnit builds a new instance for each test, so the constructor drops and
 * recreates the database with the tables those calls read, and Dispose drops it again. As a result
 * no test sees another's rows. The extern alias reaches the sync program's types, and GMod reads
 * its connection from the static GVar.Db, which a test sets before calling it.
 */
extern alias sync;
using System;
using MjLib.DB;
using Xunit;

namespace J3Main.Tests.Sync
{
    using GMod = sync::J3Main.GMod;
    using GVar = sync::J3Main.GVar;
    using AppOffDbPatch = sync::J3Main.AppOffDbPatch;

    /// <summary>
    /// The sync program's own code against DbMySQL on MariaDB, which stands in for the company's
    /// MySQL server (the login lookup) and for the database AppOffDbPatch checks.
    /// </summary>
    public sealed class SyncDbTests : IDisposable
    {
        static readonly string Name = "j3test_sync" + TestDb.Suffix;
        readonly DbMySQL m_db = new DbMySQL();

        public SyncDbTests()
        {
            TestDb.Admin("DROP DATABASE IF EXISTS " + Name + "; CREATE DATABASE " + Name + " CHARACTER SET utf8mb4");
            Assert.True(m_db.OpenDB(TestDb.Host, Name, TestDb.User, TestDb.Passwd, ";allow user variables=true;CharSet=utf8;default command timeout=0;"));
            m_db.ExecuteNonQuery("CREATE TABLE offices (code INT PRIMARY KEY, comp_name VARCHAR(50) NOT NULL)");
            m_db.ExecuteNonQuery("CREATE TABLE storehouses (code INT PRIMARY KEY, name VARCHAR(50) NOT NULL)");
            m_db.ExecuteNonQuery("CREATE TABLE employees (code INT PRIMARY KEY, name VARCHAR(50), login_id VARCHAR(20), ocode INT, scode INT, auth_group_code INT, hidden TINYINT NOT NULL DEFAULT 0)");
            m_db.ExecuteNonQuery("CREATE TABLE db_version (code VARCHAR(10) PRIMARY KEY, ver INT NOT NULL)");
            m_db.ExecuteNonQuery("CREATE TABLE db_version_history (code VARCHAR(10), ver INT, ver_name VARCHAR(20), worker_pc_name VARCHAR(50), data_created DATETIME)");
        }

        public void Dispose()
        {
            m_db.CloseDB(true);
            // Dropping the database here removes every row a test wrote, whether or not the test
            // passed.
            TestDb.Admin("DROP DATABASE IF EXISTS " + Name);
        }

        [Fact]
        public void LoadLoginUserInfo_FillsTheUserOfTheCodeWithItsOffice()
        {
            m_db.ExecuteNonQuery("INSERT INTO offices VALUES (3, '본점')");
            m_db.ExecuteNonQuery("INSERT INTO employees VALUES (7, '홍길동', 'hong', 3, 0, 1, 0)");
            GVar.Db = m_db;

            // Employee 7 belongs to office 3, so a successful load fills the login id, the office
            // code and that office's name from the offices table.
            Assert.True(GMod.LoadLoginUserInfo(7));
            Assert.Equal("hong", GVar.LoginUser.UserID);
            Assert.Equal(3, GVar.LoginUser.OfficeCode);
            Assert.Equal("본점", GVar.LoginUser.OfficeName);

            // An unknown code fails and keeps the user already loaded.
            Assert.False(GMod.LoadLoginUserInfo(8));
            Assert.Equal(7, GVar.LoginUser.UserCode);
        }

        [Fact]
        public void CheckDBpatch_PassesTheCurrentVersionAndRefusesNewerMissingOrLocked()
        {
            var patch = new AppOffDbPatch();
            Assert.False(patch.CheckDBpatch(m_db));                       // no 'main' row

            // A stored version equal to the program's LAST_DB_VER_NO is accepted; one higher, on
            // the next step, is refused.
            m_db.ExecuteNonQuery("INSERT INTO db_version VALUES ('main', " + AppOffDbPatch.LAST_DB_VER_NO + ")");
            Assert.True(patch.CheckDBpatch(m_db));

            m_db.ExecuteNonQuery("UPDATE db_version SET ver = ver + 1");
            Assert.False(patch.CheckDBpatch(m_db));                       // made by a newer program

            m_db.ExecuteNonQuery("UPDATE db_version SET ver = 1");
            // A history row coded 'main_' from another PC name makes the check fail even though
            // the stored version is older.
            m_db.ExecuteNonQuery("INSERT INTO db_version_history VALUES ('main_', 3, '18.03.21', 'OTHER-PC', NOW())");
            Assert.False(patch.CheckDBpatch(m_db));                       // another PC is patching
            // The version is still 1, so the refused check changed nothing; ExecuteScalar gives
            // the value back as text.
            Assert.Equal("1", m_db.ExecuteScalar("SELECT ver FROM db_version WHERE code = 'main'"));
        }
    }
}
