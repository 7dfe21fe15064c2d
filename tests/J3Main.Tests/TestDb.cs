using System;
using MySqlConnector;

namespace J3Main.Tests
{
    /// <summary>
    /// Where the tests find MariaDB: 127.0.0.1 with the test account that .ci/run creates,
    /// unless J3_TEST_DB_HOST / J3_TEST_DB_USER / J3_TEST_DB_PASSWD say otherwise
    /// (J3_TEST_DB_SUFFIX: appended to the databases' names).
    /// </summary>
    static class TestDb
    {
        public static string Host => Environment.GetEnvironmentVariable("J3_TEST_DB_HOST") ?? "127.0.0.1";
        public static string User => Environment.GetEnvironmentVariable("J3_TEST_DB_USER") ?? "j3test";
        public static string Passwd => Environment.GetEnvironmentVariable("J3_TEST_DB_PASSWD") ?? "j3test";
        /// <summary>Appended to the test databases' names, so that test runs side by side don't share them.</summary>
        public static string Suffix => Environment.GetEnvironmentVariable("J3_TEST_DB_SUFFIX") ?? "";

        /// <summary>Runs statements outside any test database (create/drop databases).</summary>
        public static void Admin(string sql)
        {
            using (var c = new MySqlConnection($"Server={Host};User ID={User};Password={Passwd}"))
            {
                c.Open();
                using (var cmd = new MySqlCommand(sql, c)) cmd.ExecuteNonQuery();
            }
        }
    }
}
