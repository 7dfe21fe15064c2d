using System;
using System.Data;
using System.IO;
using MjLib.DB;
using OpenNETCF.Desktop.Communication;
using Xunit;

namespace J3Main.Tests.Outside
{
    /// <summary>The PDA send/receive job: the .sdf database it builds and reads (DbSqlCe over SQLite) and the
    /// device folder the file moves through.</summary>
    public class PdaSdfTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "j3pda_" + Guid.NewGuid().ToString("N"));

        public PdaSdfTests() => Directory.CreateDirectory(m_dir);

        public void Dispose() => Directory.Delete(m_dir, true);

        [Fact]
        public void SlipsWrittenToTheSdfComeBackAsTheImportReadsThem()
        {
            string sdf = Path.Combine(m_dir, "dbMain.sdf");
            var db = new DbSqlCe();
            db.CreateDB(sdf, true);
            db.OpenDB(sdf, "", "", "", "");
            // As PdaDataSendReceiveWindow.CreateSdfTables writes them.
            db.ExecuteNonQuery(" CREATE TABLE buy_m ( \n midx INT NOT NULL IDENTITY(1,1) , \n dealdate DATETIME default '' NOT NULL ,\n"
                + " ccode INT  DEFAULT '' NOT NULL,\n input_type INT  DEFAULT '0' NOT NULL,\n receipt_date DATETIME DEFAULT '', \n"
                + " data_updated DATETIME DEFAULT GETDATE() NOT NULL, \n Primary Key (midx) ) ");
            db.ExecuteNonQuery(" CREATE TABLE buy_d ( \n midx  INT  DEFAULT '' NOT NULL,\n seq  INT  DEFAULT '0' NOT NULL,\n"
                + " pcode  INT  DEFAULT '' NOT NULL,\n price FLOAT  DEFAULT '0' NOT NULL,\n Primary Key (midx, seq) ) ");
            db.ExecuteNonQuery(" CREATE INDEX fk_ccode ON buy_m(ccode)");
            db.ExecuteNonQuery(" CREATE INDEX fk_ccode ON buy_d(pcode)");   // same name, other table
            db.ExecuteNonQuery("INSERT INTO buy_m (dealdate, ccode) VALUES ('2016-05-13', 5)");
            db.ExecuteNonQuery("INSERT INTO buy_m (dealdate, ccode) VALUES ('2016-05-14 09:30:00', 7)");
            db.ExecuteNonQuery("INSERT INTO buy_d (midx, seq, pcode, price) VALUES (2, 1, 11, 1500.5)");
            db.ExecuteNonQuery("INSERT INTO buy_d (midx, seq) VALUES (2, 2)");

            // Import_SaleBuy's queries.
            DataTable mst = db.GetDataTable(" SELECT midx, dealdate, ccode, input_type, receipt_date, data_updated, 20 AS input_type \n FROM buy_m", true, false);
            Assert.Equal(2, mst.Rows.Count);
            DataRow row = mst.Rows[1];
            Assert.Equal(2, (int)row["midx"]);
            Assert.Equal(new DateTime(2016, 5, 14, 9, 30, 0), (DateTime)row["dealdate"]);
            Assert.Equal(new DateTime(1900, 1, 1), row["receipt_date"]);
            Assert.Equal(20, row["input_type1"]);
            Assert.True(Math.Abs((DateTime.Now - (DateTime)row["data_updated"]).TotalMinutes) < 5);
            row["input_type"] = 20;
            row["midx"] = 31L;
            Assert.Equal(31, (int)row["midx"]);

            DataTable det = db.GetDataTable(" SELECT distinct pcode FROM buy_d\n WHERE pcode <> ''", true, false);
            Assert.Equal(11, ((DataRow)Assert.Single(det.Rows))["pcode"]);
            Assert.Equal(1500.5, db.GetDataTable("SELECT * , 0 AS origin_midx FROM buy_d WHERE midx=2 AND seq=1", true, false).Rows[0]["price"]);
            Assert.Equal(0, db.GetDataTable("SELECT * FROM buy_m WHERE midx = 99").Rows.Count);

            db.CloseDB(isCompact: true);
            File.Move(sdf, sdf + ".sent");   // closed for good: free to be copied or deleted
            Assert.Throws<Microsoft.Data.Sqlite.SqliteException>(() => db.OpenDB(sdf, "", ""));
            db.CloseDB(true);
        }

        [Fact]
        public void TheSdfGoesToTheDeviceFolderAndComesBack()
        {
            string device = Path.Combine(m_dir, "device"), local = Path.Combine(m_dir, "dbMain.sdf"), back = Path.Combine(m_dir, "back.sdf");
            const string remote = @"\Program Files\MJPDAL3\DBS\dbMain.sdf";
            File.WriteAllText(local, "sdf");
            Environment.SetEnvironmentVariable(RAPI.DeviceDirVariable, device);
            var rapi = new RAPI();
            rapi.Connect(true, 100);
            Assert.False(rapi.Connected);   // no device attached

            Directory.CreateDirectory(device);
            rapi.Connect(true, 100);
            Assert.True(rapi.Connected);
            Assert.False(rapi.DeviceFileExists(@"\Program Files\MJPDAL3\DBS"));
            rapi.CreateDeviceDirectory(@"\Program Files\MJPDAL3\DBS");
            rapi.CopyFileToDevice(local, remote, true);
            Assert.Equal("sdf", File.ReadAllText(Path.Combine(device, "Program Files", "MJPDAL3", "DBS", "dbMain.sdf")));
            Assert.Throws<RAPIException>(() => rapi.CopyFileToDevice(local, remote));   // no overwrite
            rapi.CopyFileFromDevice(back, remote, true);
            Assert.Equal("sdf", File.ReadAllText(back));
            rapi.DeleteDeviceFile(remote);
            Assert.False(rapi.DeviceFileExists(remote));

            rapi.Disconnect();
            Assert.Throws<RAPIException>(() => rapi.DeviceFileExists(remote));
        }
    }
}
