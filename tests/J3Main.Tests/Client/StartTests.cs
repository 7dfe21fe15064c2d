using System;
using J3Main.DbObject;
using Xunit;

namespace J3Main.Tests.Client
{
    /// <summary>
    /// The options the client reads at start (App.AppInitDb → Options.LoadAllOptions), which the
    /// screens and price rules read afterwards.
    /// </summary>
    [Collection("GVar")]
    public class StartTests : IClassFixture<DbObjectTests.DbObjectFixture>
    {
        [Fact]
        public void StartReadsTheStoredOptionsWithTheirFallbacks()
        {
            GVar.Db.ExecuteNonQuery("DELETE FROM options");
            GVar.Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES ('최종기초년월', '202403'), ('최종마감일자', 'not a date'), ('이익률계산방식', '1'), ('OFF,POS_Van', '2')");
            var options = new Options(GVar.Db);

            Assert.True(options.LoadAllOptions());
            Assert.Equal("2024-03", Options.GetLastBeginMonth(GVar.Db, new DateTime(2024, 5, 1)));
            Assert.Equal(new DateTime(1900, 1, 1), options.LastClosingDate);
            Assert.Equal(1, options.OptProfitFormulaType);
            Assert.Equal(3, options.OptStockAlert);                        // not stored: its default
            Assert.Equal(2, GVar.POS_Van);                                  // the VAN the sync program stores
        }
    }
}
