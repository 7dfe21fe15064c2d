/*
 * Brings the offline database schema up to LAST_DB_VER_NO. CheckDBpatch reads the current 'main'
 * version and accepts it if equal, refuses a newer one, and refuses while a 'main_' history row
 * shows a patch in progress. Otherwise DbPatchStart inserts that 'main_' row as a marker and
 * applies each Patch_vN above the current version in ascending order. Afterwards the version is
 * written and the marker is renamed to 'main', which turns it into the history record. m_db is set
 * by CheckDBpatch and used by every other method, so those run only after it.
 */
using System;
using System.Data;
using MjLib.DB;
using MjLib;

namespace J3Main
{
	class AppOffDbPatch
	{
		/// <summary>
		/// Column type strings handed to AddColumn in Patch_v3.
		/// </summary>
		private const string DB_TYPE_TINYINT = "SMALLINT";
		private const string DB_TYPE_TINYINT1 = "BIT";

		/// <summary>
		/// Target schema version. It is the only version CheckDBpatch accepts as current and the
		/// one written after patching, so raising it needs a matching Patch_vN call in
		/// DbPatchStart.
		/// </summary>
		public const int LAST_DB_VER_NO = 3;
		/// <summary>
		/// Version name stored in the history row that DbPatchStart inserts.
		/// </summary>
		private const string LAST_DB_VER_NAME = "18.03.21";

		/// <summary>
		/// Read by App.Application_Startup to decide whether to show the update window after a
		/// failed start.
		/// </summary>
		public static bool IsAppUpgrading = false;

		private Database m_db = null;

		/// <summary>
		/// DB 패치 확인
		/// </summary>
		/// <returns></returns>
		public bool CheckDBpatch(Database _db)
		{
			string sqlStr = string.Empty;
			int curVer = 0;
			string curVerName = string.Empty;

			m_db = _db;

			// The LEFT JOIN keeps the row when no history entry matches the current version and
			// leaves ver_name as DBNull; no 'main' row at all gives a null row and a false result.
			sqlStr = string.Format("SELECT a.ver, b.ver_name FROM db_version a LEFT JOIN db_version_history b ON a.code = b.code AND a.ver = b.ver WHERE a.code='main'");
			DataRow dr = _db.GetDataRow(sqlStr);

			if (dr == null) return false;
			// The unboxing cast requires ver to arrive as a 32-bit integer.
			curVer = (int)dr["ver"];
			if (dr["ver_name"] != DBNull.Value) curVerName = dr["ver_name"].ToString();

			if (curVer == LAST_DB_VER_NO) return true;
			// A database newer than this build is refused rather than patched.
			if (curVer > LAST_DB_VER_NO) return false;

			// In this file a 'main_' row is inserted by DbPatchStart and renamed only after all
			// patches succeed, so a non-empty worker name means a patch is running or was left
			// unfinished, and startup is refused.
			string nowUpdateWorker = _db.ExecuteScalar("SELECT worker_pc_name FROM db_version_history WHERE code='main_'", false);
			if (nowUpdateWorker != string.Empty)
			{
				return false;
			}

			//다른 컴퓨터에서 패치가 완료되는시점까지 대기한 경우
			sqlStr = string.Format("SELECT ver FROM db_version WHERE code='main'");
			// Re-reads the 'main' version and accepts it if it already equals the target.
			if (LAST_DB_VER_NO.ToString() == _db.ExecuteScalar(sqlStr, false))
			{
				return true;
			}

			// If a patch fails after the marker was inserted, the version stays unchanged and the
			// 'main_' row remains, so later checks stop at the worker test above.
			if (DbPatchStart(curVer) == false) return false;

			// The version is written first, then the marker is renamed; only after the rename does
			// the in-progress test stop finding a 'main_' row.
			sqlStr = string.Format("UPDATE db_version SET ver = {0} WHERE code = 'main'", LAST_DB_VER_NO);
			_db.ExecuteNonQuery(sqlStr);

			sqlStr = string.Format("UPDATE db_version_history SET code = 'main' WHERE code = 'main_'");
			_db.ExecuteNonQuery(sqlStr);

			return true;
		}

		private bool DbPatchStart(int _curVer)
		{
			string sqlStr;
			string pcName = MyPC.GetMyComputerName();
			// The computer name is cut to 50 characters before insertion.
			if (pcName.Length > 50) pcName = pcName.Substring(0, 50);
			sqlStr = string.Format("INSERT INTO db_version_history (code, ver, ver_name, worker_pc_name, data_created) " +
        "VALUES ('{0}', {1}, '{2}', '{3}', {4})", "main_", LAST_DB_VER_NO, LAST_DB_VER_NAME, m_db.AddSlashes(pcName), "NOW()");
			// Zero affected rows means the marker could not be written, and no patch runs.
			if (m_db.ExecuteNonQuery(sqlStr) <= 0) return false;


			// Patches are cumulative and ordered: from version 1 both run, from version 2 only
			// Patch_v3; the first false return stops the rest. As written, both methods return
			// true.
			if (_curVer < 2) if (Patch_v2() == false) return false;
			if (_curVer < 3) if (Patch_v3() == false) return false;

			return true;
		}

		private bool Patch_v2()
    {
      string sqlStr = string.Empty;

			// Both tables are emptied before bankbook gains its new columns, two of which (buse,
			// part) are NOT NULL with no default.
			m_db.ExecuteNonQuery("DELETE FROM account_cust");
			m_db.ExecuteNonQuery("DELETE FROM bankbook");

      #region AS 목록
      // Results of the statements in this method are not inspected, so one that fails does not
      // stop the ones after it.
      sqlStr = "";
      // Access SQL syntax: AUTOINCREMENT serves as the column type and names are quoted with
      // backticks.
      sqlStr = "CREATE TABLE `aslist_m` (";
      sqlStr += "`midx`          AUTOINCREMENT ,";
      sqlStr += "`dealdate`      DATE         NOT NULL             ,";
      sqlStr += "`plandate`      DATE         NOT NULL             ,";
      sqlStr += "`ccode`         INT          NOT NULL             ,";
      sqlStr += "`ocode`         INT          NOT NULL DEFAULT 1 ,";
      sqlStr += "`charge_code`   INT          NOT NULL DEFAULT 0 ,";
      sqlStr += "`input_type`    TINYINT      NOT NULL DEFAULT 0 ,";
      sqlStr += "`remarks`       VARCHAR(100) NOT NULL DEFAULT ''  ,";
      sqlStr += "`data_created`  DATETIME     NOT NULL             ,";
      sqlStr += "`data_creator`  INT          NOT NULL DEFAULT 0 ,";
      sqlStr += "`data_updated`  DATETIME     NOT NULL DEFAULT NOW(),";
      sqlStr += "`data_updater`  INT          NOT NULL DEFAULT 0 ,";
      sqlStr += "PRIMARY KEY (`midx`)";
      sqlStr += ") ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = "";
      // The composite key (midx, seq) allows many aslist_d rows per midx value.
      sqlStr = "CREATE TABLE `aslist_d` (";
      sqlStr += "`midx`          INT          NOT NULL             ,";
      sqlStr += "`seq`           INT          NOT NULL DEFAULT '0' ,";
      sqlStr += "`pcode`         INT          NOT NULL             ,";
      sqlStr += "`pname`         VARCHAR(100) NOT NULL DEFAULT ''  ,";
      sqlStr += "`pnorm`         VARCHAR(100) NOT NULL DEFAULT ''  ,";
      sqlStr += "`asmemo`        TEXT                              ,";
      sqlStr += "`cost`          DOUBLE       NOT NULL DEFAULT '0' ,";
      sqlStr += "`cname`         VARCHAR(30)  NOT NULL DEFAULT ''  ,";
      sqlStr += "`ctel`          VARCHAR(20)  NOT NULL DEFAULT ''  ,";
      sqlStr += "`remarks`       VARCHAR(100) NOT NULL DEFAULT ''  ,";
      sqlStr += "`asstat`        TINYINT      NOT NULL DEFAULT '0' ,";
      sqlStr += "`input_type`    TINYINT      NOT NULL DEFAULT '0' ,";
      sqlStr += "`data_created`  DATETIME     NOT NULL             ,";
      sqlStr += "`data_creator`  INT          NOT NULL DEFAULT '0' ,";
      sqlStr += "`data_updated`  DATETIME     NOT NULL DEFAULT NOW(),";
      sqlStr += "`data_updater`  INT          NOT NULL DEFAULT '0' ,";
      sqlStr += "PRIMARY KEY (`midx`,`seq`)";
      sqlStr += ");";
      m_db.ExecuteNonQuery(sqlStr);
      #endregion

      #region 은행계좌 관리
      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `pwd` VARCHAR(100) NOT NULL DEFAULT ''";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `bid` VARCHAR(50) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `bpwd` VARCHAR(100) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `idnum` VARCHAR(100) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `buse` TINYINT NOT NULL ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `dealdatetime` DATETIME NULL ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `ipwd` VARCHAR(100) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `part` TINYINT NOT NULL ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `wid` VARCHAR(50) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `wpwd` VARCHAR(100) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = " ALTER TABLE `bankbook` ADD COLUMN `edate` VARCHAR(10) NOT NULL DEFAULT '' ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = "";
      // code is the autoincrement key; linktype is the only column here declared NULL with a NULL
      // default.
      sqlStr = "CREATE TABLE `bank_log` (";
      sqlStr += "`code`            AUTOINCREMENT ,";
      sqlStr += "`bkname`          VARCHAR(30)  NOT NULL DEFAULT ''     ,";
      sqlStr += "`number`          VARCHAR(20)  NOT NULL DEFAULT ''     ,";
      sqlStr += "`dealdate`        VARCHAR(10)  NOT NULL DEFAULT ''     ,";
      sqlStr += "`gubun`           VARCHAR(50)  NOT NULL DEFAULT ''     ,";
      sqlStr += "`save`            DOUBLE       NOT NULL DEFAULT 0    ,";
      sqlStr += "`pay`             DOUBLE       NOT NULL DEFAULT 0    ,";
      sqlStr += "`bkorder`         INT          NOT NULL DEFAULT 0    ,";
      sqlStr += "`bankbook_code`   INT          NOT NULL DEFAULT 0    ,";
      sqlStr += "`linkcode`        INT          NOT NULL DEFAULT 0    ,";
      sqlStr += "`linktype`        TINYINT      NULL     DEFAULT NULL ,";
      sqlStr += "`data_created`    DATETIME     NOT NULL             ,";
      sqlStr += "`data_creator`    INT          NOT NULL DEFAULT 0 ,";
      sqlStr += "`data_updated`    DATETIME     NOT NULL DEFAULT NOW(),";
      sqlStr += "`data_updater`    INT          NOT NULL DEFAULT 0 ,";
      sqlStr += "PRIMARY KEY(code)";
      sqlStr += ") ";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = "";
      // Adds code 80 under category 7 in the code dictionary.
      sqlStr += "INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`, `remarks`) VALUES (7, 80, '은행계좌 연계관리 넘김', '은행계좌 연계관리에서 넘김')";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = "";
      // receive and payment both gain b_logcode, defaulting to 0.
      sqlStr = " ALTER TABLE `receive`";
      sqlStr += " ADD COLUMN `b_logcode` INT NOT NULL DEFAULT 0";
      m_db.ExecuteNonQuery(sqlStr);

      sqlStr = "";
      sqlStr = " ALTER TABLE `payment`";
      sqlStr += " ADD COLUMN `b_logcode` INT NOT NULL DEFAULT 0";
      m_db.ExecuteNonQuery(sqlStr);
      #endregion

      return true;
    }

    private bool Patch_v3()
    {
      string sqlStr = string.Empty;

      // Category 24 and its codes 0 to 2 are inserted first; the acnt_stat columns added next
      // carry comments naming CAT:24 with the same three codes.
      m_db.ExecuteNonQuery("INSERT INTO `code_dict_category` (`code`, `name`) VALUES (24, '회계반영 상태')");
      m_db.ExecuteNonQuery("INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`) VALUES (24, 0, '미반영')");
      m_db.ExecuteNonQuery("INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`) VALUES (24, 1, '계산서기준')");
      m_db.ExecuteNonQuery("INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`) VALUES (24, 2, '전표기준')");
      // In each AddColumn call the fifth argument is true exactly where the default is NULL, and
      // the last argument is a column comment.
      m_db.AddColumn(false, "buy_m", "acnt_stat", DB_TYPE_TINYINT, false, "0", "회계반영 상태[CAT:24]{0:미반영, 1:계산서기준, 2:전표기준}");
      m_db.AddColumn(false, "buy_m", "accountbook_code", "INT", true, "NULL", "회계전표코드");
      m_db.AddColumn(false, "sale_m", "acnt_stat", DB_TYPE_TINYINT, false, "0", "회계반영 상태[CAT:24]{0:미반영, 1:계산서기준, 2:전표기준}");
      m_db.AddColumn(false, "sale_m", "accountbook_code", "INT", true, "NULL", "회계전표코드");

      m_db.AddColumn(false, "customers", "smsnonuse", DB_TYPE_TINYINT1, false, "0", "문자발송안함 {0:발송함,1:안함}");
      m_db.AddColumn(false, "customers", "acnt_code_sale", "VARCHAR(5)", false, "10800", "매출 계정과목코드");
      m_db.AddColumn(false, "customers", "acnt_code_buy", "VARCHAR(5)", false, "25100", "매입 계정과목코드");

      m_db.AddColumn(false, "product_m", "bowlpackqty", "INT", false, "0", "볼내품수량");
      m_db.AddColumn(false, "product_m", "bowl_bcode1", "VARCHAR(50)", true, "NULL", "볼 바코드1");
      m_db.AddColumn(false, "product_m", "bowl_bcode2", "VARCHAR(50)", true, "NULL", "볼 바코드2");
      m_db.AddColumn(false, "product_m", "bowl_bcode3", "VARCHAR(50)", true, "NULL", "볼 바코드3");

      m_db.AddColumn(false, "product_d", "acnt_code_sale", "VARCHAR(5)", false, "40100", "매출 계정과목코드");
      m_db.AddColumn(false, "product_d", "acnt_code_buy", "VARCHAR(5)", false, "14600", "매입 계정과목코드");
      m_db.AddColumn(false, "product_d", "acnt_tax_non", DB_TYPE_TINYINT, false, "0", "부가세 불공제(경비처리) 여부");

      m_db.AddColumn(false, "sale_d", "bowl_qty", "DOUBLE", false, "0", "볼 수량");
      m_db.AddColumn(false, "buy_d", "bowl_qty", "DOUBLE", false, "0", "볼 수량");
      m_db.AddColumn(false, "estimate_d", "bowl_qty", "DOUBLE", false, "0", "볼 수량");
      m_db.AddColumn(false, "sale_ord_d", "bowl_qty", "DOUBLE", false, "0", "볼 수량");
      m_db.AddColumn(false, "buy_ord_d", "bowl_qty", "DOUBLE", false, "0", "볼 수량");

      m_db.AddColumn(false, "stock_move", "qty_bowl", "DOUBLE", false, "0", "볼 수량");
      m_db.AddColumn(false, "stock_move_plan", "qty_bowl", "DOUBLE", false, "0", "볼 수량");

      m_db.AddColumn(false, "receive", "userstype", "VARCHAR(50)", false, "''", "관리구분");
      m_db.AddColumn(false, "payment", "userstype", "VARCHAR(50)", false, "''", "관리구분");

      m_db.AddColumn(false, "sale_tax_m", "etax_temp_no", "VARCHAR(24)", false, "''", "임시");
      // These four updates swap etax_appv_no and etax_srvc_no through the temporary etax_temp_no,
      // after first filling empty approval numbers from the service number. Example: appv 'A',
      // srvc 'S' ends as appv 'S', srvc 'A'; appv '', srvc 'S' ends with both 'S'.
      sqlStr = " update sale_tax_m set etax_appv_no = etax_srvc_no where etax_appv_no = ''";
      m_db.ExecuteNonQuery(sqlStr);
      sqlStr = " update sale_tax_m set etax_temp_no = etax_appv_no";
      m_db.ExecuteNonQuery(sqlStr);
      sqlStr = " update sale_tax_m set etax_appv_no = etax_srvc_no";
      m_db.ExecuteNonQuery(sqlStr);
      sqlStr = " update sale_tax_m set etax_srvc_no = etax_temp_no";
      m_db.ExecuteNonQuery(sqlStr);
      // The temporary column exists only for the swap and is dropped afterwards.
      sqlStr = " ALTER TABLE `sale_tax_m` DROP COLUMN `etax_temp_no`";
      m_db.ExecuteNonQuery(sqlStr);

      return true;
    }
  }
}
