/*
 * Builds and runs a CREATE INDEX statement that indexes one column of a table in the given SQL CE
 * database.
 */
using System.Windows;
using MjLib;
using MjLib.DB;

namespace J3Main
{
    /// <summary>
    /// PdaDataSendReceiveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PdaDataSendReceiveWindow : Window
    {
        #region private

        private void CreateSdfIndex(DbSqlCe dbCE, string sTblName, string sFidName, string sIndexName)
        {
            // The index, table and column names are joined in as given, so each must already be a
            // valid SQL identifier.
            string sql = " CREATE INDEX " + sIndexName + " ON " + sTblName + "(" + sFidName + ")";
            dbCE.ExecuteNonQuery(sql);
        }

        #endregion
    }
}
