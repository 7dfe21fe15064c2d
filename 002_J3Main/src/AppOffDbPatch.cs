/*
 * Upgrades the database schema from the version stored in db_version (row code 'main') to
 * LAST_DB_VER_NO. CheckDBpatch is the entry point: it stores the connection in m_db for the other
 * methods and returns early when the version is current or newer than this code knows. It treats a
 * db_version_history row with code 'main_' as a lock held by another PC. DbPatchStart inserts that
 * lock row and runs, in ascending order, every Patch_vN numbered above the starting version.
 * CheckDBpatch then writes the new version and renames the lock row to 'main', which releases the
 * lock and keeps the row as the history entry.
 */
using System;
using System.Data;
using MjLib;
using MjLib.DB;

namespace J3Main {
    class AppOffDbPatch {
        /// <summary>
        /// Type strings passed to AddColumn in Patch_v3: the TINYINT-named constant supplies
        /// SMALLINT and the TINYINT1 one supplies BIT.
        /// </summary>
        private const string DB_TYPE_TINYINT = "SMALLINT";
        private const string DB_TYPE_TINYINT1 = "BIT";

        /// <summary>
        /// Target schema version. Adding a patch means raising this, writing a Patch_vN method and
        /// adding a matching _curVer &lt; N check at the end of DbPatchStart.
        /// </summary>
        public const int LAST_DB_VER_NO = 3;
        /// <summary>
        /// Written as ver_name into the lock row, which later becomes the history entry for
        /// LAST_DB_VER_NO.
        /// </summary>
        private const string LAST_DB_VER_NAME = "18.03.21";
        public static bool IsAppUpgrading = false;

        /// <summary>
        /// Assigned by CheckDBpatch and used by DbPatchStart and the patch methods, so those work
        /// only after CheckDBpatch has set it.
        /// </summary>
        private Database m_db;

        public bool CheckDBpatch(Database _db) {
            string strSql = string.Empty;
            int iDBver = 0;
            string dbVerName = string.Empty;

            m_db = _db;

            // 현재의 DB 버젼을 알아옴
            strSql = "SELECT a.ver, b.ver_name FROM db_version a LEFT JOIN db_version_history b ON a.code = b.code AND a.ver = b.ver WHERE a.code='main'";
            // The LEFT JOIN keeps the version row even without a matching history entry, in which
            // case ver_name is DBNull and dbVerName stays empty; with no 'main' row at all the
            // result is null and the check fails.
            DataRow dr = _db.GetDataRow(strSql);
            if (dr == null) {
                return false;
            } else {
                iDBver = (int)dr["ver"];
                if (dr["ver_name"] != DBNull.Value) {
                    dbVerName = dr["ver_name"].ToString();
                }
            }


            // 최신 버젼과 같다면 그냥 return
            if (iDBver == LAST_DB_VER_NO) {
                return true;
            }

            // DB 버젼이 더 높다면 실패 처리
            if (iDBver > LAST_DB_VER_NO) {
                // A stored version above LAST_DB_VER_NO has no steps here, so the check reports
                // failure instead of patching.
                return false;
            }

            // 다른 사용자가 패치 작업중인지 확인
            string strPatchingPCName = _db.ExecuteScalar("SELECT worker_pc_name FROM db_version_history WHERE code='main_'", false);
            // A non-empty worker_pc_name means a 'main_' lock row exists, so another PC is
            // patching or left its lock; this call returns false without touching the schema.
            if (strPatchingPCName != string.Empty) {
                return false;
            }


            // 그 사이에 다른 사용자가 패치작업을 했는지 한번 더 체크
            strSql = "SELECT ver FROM db_version WHERE code='main'";
            // The version is re-read as text: if another PC finished patching between the first
            // read and the lock check, it now equals LAST_DB_VER_NO and nothing more is done.
            if (LAST_DB_VER_NO.ToString() == _db.ExecuteScalar(strSql, false)) {
                return true;
            }


            // DB 패치 작업 시작
            if (!DbPatchStart(iDBver)) {
                // DbPatchStart returns false only when the lock row could not be inserted, before
                // any patch ran, so the stored version is left as it was.
                return false;
            }


            // 현재 DB 버젼을 업데이트
            strSql = "UPDATE db_version SET ver = " + LAST_DB_VER_NO + " WHERE code = 'main'";
            _db.ExecuteNonQuery(strSql);


            // Renaming 'main_' to 'main' releases the lock and turns the row into the history
            // entry that the first query joins on code and ver, so later checks read
            // LAST_DB_VER_NAME as ver_name.
            strSql = "UPDATE db_version_history SET code = 'main' WHERE code = 'main_'";
            _db.ExecuteNonQuery(strSql);


            return true;
        }

        /// <summary>
        /// Takes the lock, then runs the patches cumulatively from the version read before
        /// patching: with _curVer 1 both Patch_v2 and Patch_v3 run, and with _curVer 2 only
        /// Patch_v3 runs.
        /// </summary>
        private bool DbPatchStart(int _curVer) {
            string strSql = string.Empty;
            string strPcName = MyPC.GetMyComputerName();
            // The computer name from MjLib.MyPC is cut to its first 50 characters, then escaped
            // before it goes into the worker_pc_name literal.
            if (strPcName.Length > 50) { strPcName = strPcName.Substring(0, 50); }

            // 패치 작업 글로벌 락 설정
            strSql = string.Format("INSERT INTO db_version_history (code, ver, ver_name, worker_pc_name, data_created) VALUES ('{0}', {1}, '{2}', '{3}', {4})"
                , "main_"
                , LAST_DB_VER_NO
                , LAST_DB_VER_NAME
                , m_db.AddSlashes(strPcName)
                , "NOW()");
            // NOW() is inserted unquoted so the server fills data_created; zero or fewer affected
            // rows means no lock was taken, and the method gives up before changing the schema.
            int iRetVal = m_db.ExecuteNonQuery(strSql);
            if (iRetVal <= 0) {
                return false;
            }

            // ver 2
            if (_curVer < 2 && !Patch_v2()) {
                return false;
            }

            if (_curVer < 3 && !Patch_v3()) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Schema step to version 2. Every statement is sent through ExecuteNonQuery and the method
        /// returns true whatever each one returns.
        /// </summary>
        private bool Patch_v2() {
            string strSql = string.Empty;

            // Removes every row from account_cust and bankbook before bankbook's columns are
            // changed; nothing here puts those rows back.
            m_db.ExecuteNonQuery("DELETE FROM account_cust");
            m_db.ExecuteNonQuery("DELETE FROM bankbook");

            #region [ AS등록대장] 
            strSql = "";
            // aslist_m is a header table keyed by the auto-increment midx; aslist_d below holds
            // its lines under the composite key of midx and seq.
            strSql = "CREATE TABLE `aslist_m` (";
            strSql += "`midx`          AUTOINCREMENT ,";
            strSql += "`dealdate`      DATE         NOT NULL             ,";
            strSql += "`plandate`      DATE         NOT NULL             ,";
            strSql += "`ccode`         INT          NOT NULL             ,";
            strSql += "`ocode`         INT          NOT NULL DEFAULT 1 ,";
            strSql += "`charge_code`   INT          NOT NULL DEFAULT 0 ,";
            strSql += "`input_type`    TINYINT      NOT NULL DEFAULT 0 ,";
            strSql += "`remarks`       VARCHAR(100) NOT NULL DEFAULT ''  ,";
            strSql += "`data_created`  DATETIME     NOT NULL             ,";
            strSql += "`data_creator`  INT          NOT NULL DEFAULT 0 ,";
            strSql += "`data_updated`  DATETIME     NOT NULL DEFAULT NOW(),";
            strSql += "`data_updater`  INT          NOT NULL DEFAULT 0 ,";
            strSql += "PRIMARY KEY (`midx`)";
            strSql += ") ";
            m_db.ExecuteNonQuery(strSql);

            strSql = "";
            strSql = "CREATE TABLE `aslist_d` (";
            strSql += "`midx`          INT          NOT NULL             ,";
            strSql += "`seq`           INT          NOT NULL DEFAULT '0' ,";
            strSql += "`pcode`         INT          NOT NULL             ,";
            strSql += "`pname`         VARCHAR(100) NOT NULL DEFAULT ''  ,";
            strSql += "`pnorm`         VARCHAR(100) NOT NULL DEFAULT ''  ,";
            strSql += "`asmemo`        TEXT                              ,";
            strSql += "`cost`          DOUBLE       NOT NULL DEFAULT '0' ,";
            strSql += "`cname`         VARCHAR(30)  NOT NULL DEFAULT ''  ,";
            strSql += "`ctel`          VARCHAR(20)  NOT NULL DEFAULT ''  ,";
            strSql += "`remarks`       VARCHAR(100) NOT NULL DEFAULT ''  ,";
            strSql += "`asstat`        TINYINT      NOT NULL DEFAULT '0' ,";
            strSql += "`input_type`    TINYINT      NOT NULL DEFAULT '0' ,";
            strSql += "`data_created`  DATETIME     NOT NULL             ,";
            strSql += "`data_creator`  INT          NOT NULL DEFAULT '0' ,";
            strSql += "`data_updated`  DATETIME     NOT NULL DEFAULT NOW(),";
            strSql += "`data_updater`  INT          NOT NULL DEFAULT '0' ,";
            strSql += "PRIMARY KEY (`midx`,`seq`)";
            strSql += ");";
            m_db.ExecuteNonQuery(strSql);

            #endregion

            #region [입출금계좌 관리(bankbook) 변경(MS-SQL 업데이트 후 ACCESS 적용 필요)
            #region bankbook
            // bankbook(입출금계좌 관리) 컬럼 추가
            strSql = " ALTER TABLE `bankbook` ADD COLUMN `pwd` VARCHAR(100) NOT NULL DEFAULT ''";
            // Eleven columns are added to bankbook one statement at a time; buse and part are NOT
            // NULL with no DEFAULT, while the others either have a default or allow NULL.
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `bid` VARCHAR(50) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `bpwd` VARCHAR(100) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `idnum` VARCHAR(100) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `buse` TINYINT NOT NULL ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `dealdatetime` DATETIME NULL ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `ipwd` VARCHAR(100) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `part` TINYINT NOT NULL ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `wid` VARCHAR(50) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `wpwd` VARCHAR(100) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);

            strSql = " ALTER TABLE `bankbook` ADD COLUMN `edate` VARCHAR(10) NOT NULL DEFAULT '' ";
            m_db.ExecuteNonQuery(strSql);
            #endregion

            #region bank_log

            // 은행계좌 연계관리 테이블 생성
            strSql = "";
            strSql = "CREATE TABLE `bank_log` (";
            strSql += "`code`            AUTOINCREMENT ,";
            strSql += "`bkname`          VARCHAR(30)  NOT NULL DEFAULT ''     ,";
            strSql += "`number`          VARCHAR(20)  NOT NULL DEFAULT ''     ,";
            strSql += "`dealdate`        VARCHAR(10)  NOT NULL DEFAULT ''     ,";
            strSql += "`gubun`           VARCHAR(50)  NOT NULL DEFAULT ''     ,";
            strSql += "`save`            DOUBLE       NOT NULL DEFAULT 0    ,";
            strSql += "`pay`             DOUBLE       NOT NULL DEFAULT 0    ,";
            strSql += "`bkorder`         INT          NOT NULL DEFAULT 0    ,";
            strSql += "`bankbook_code`   INT          NOT NULL DEFAULT 0    ,";
            strSql += "`linkcode`        INT          NOT NULL DEFAULT 0    ,";
            strSql += "`linktype`        TINYINT      NULL     DEFAULT NULL ,";
            strSql += "`data_created`    DATETIME     NOT NULL             ,";
            strSql += "`data_creator`    INT          NOT NULL DEFAULT 0 ,";
            strSql += "`data_updated`    DATETIME     NOT NULL DEFAULT NOW(),";
            strSql += "`data_updater`    INT          NOT NULL DEFAULT 0 ,";
            strSql += "PRIMARY KEY(code)";
            strSql += ") ";
            m_db.ExecuteNonQuery(strSql);

            strSql = "";
            strSql += "INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`, `remarks`) VALUES (7, 80, '은행계좌 연계관리 넘김', '은행계좌 연계관리에서 넘김')";
            // Adds entry 80 under code_dictionary category 7.
            m_db.ExecuteNonQuery(strSql);

            
            // receive 컬럼 추가
            strSql = "";
            strSql = " ALTER TABLE `receive`";
            strSql += " ADD COLUMN `b_logcode` INT NOT NULL DEFAULT 0";
            // receive and payment each gain b_logcode, which is 0 for existing rows.
            m_db.ExecuteNonQuery(strSql);

            
            // payment 컬럼 추가
            strSql = "";
            strSql = " ALTER TABLE `payment`";
            strSql += " ADD COLUMN `b_logcode` INT NOT NULL DEFAULT 0";
            m_db.ExecuteNonQuery(strSql);
            #endregion
            #endregion 



            return true;
        }


        /// <summary>
        /// Schema step to version 3: registers code category 24 with codes 0, 1 and 2, adds columns
        /// through AddColumn, then swaps two sale_tax_m number columns; returns true in every case.
        /// </summary>
        private bool Patch_v3() {
            string strSql = string.Empty;
            // 회계전표연동관련 table variant 생성
            // 회계전표에 넘길때의 상태 {0:미반영, 1:계산서기준, 2:전표기준}
            m_db.ExecuteNonQuery("INSERT INTO `code_dict_category` (`code`, `name`) VALUES (24, '회계반영 상태')");
            // These three codes match the {0, 1, 2} values listed in the acnt_stat column comments
            // below.
            m_db.ExecuteNonQuery("INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`) VALUES (24, 0, '미반영')");
            m_db.ExecuteNonQuery("INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`) VALUES (24, 1, '계산서기준')");
            m_db.ExecuteNonQuery("INSERT INTO `code_dictionary` (`cate_code`, `code`, `name`) VALUES (24, 2, '전표기준')");

            // AddColumn gets a leading false, the table, the column, a type string, a flag, the
            // default text and a comment. Here the flag is true exactly for the NULL-default
            // columns. Text defaults are passed already quoted, as in '', while numbers and NULL
            // are passed bare.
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


            // etax_temp_no 새로 생성하여 이전발행 table 전자세금계산서 승인번호를 임시저장해 놓는다
            m_db.AddColumn(false, "sale_tax_m", "etax_temp_no", "VARCHAR(24)", false, "''", "임시");

            // Rows with an empty approval number first take the service number, so after the swap
            // below both columns hold that same value.
            strSql = " update sale_tax_m set etax_appv_no = etax_srvc_no where etax_appv_no = ''";
            m_db.ExecuteNonQuery(strSql);

            // Swap through the temporary column: a row with etax_appv_no A and etax_srvc_no S ends
            // with etax_appv_no S and etax_srvc_no A. Each update covers every row, so running
            // this block a second time would swap them back.
            strSql = " update sale_tax_m set etax_temp_no = etax_appv_no";
            m_db.ExecuteNonQuery(strSql);
            strSql = " update sale_tax_m set etax_appv_no = etax_srvc_no";
            m_db.ExecuteNonQuery(strSql);
            strSql = " update sale_tax_m set etax_srvc_no = etax_temp_no";
            m_db.ExecuteNonQuery(strSql);

            // The temporary column is dropped once the swap is done, leaving sale_tax_m with its
            // earlier columns.
            strSql = " ALTER TABLE `sale_tax_m` DROP COLUMN `etax_temp_no`";
            m_db.ExecuteNonQuery(strSql);

            return true;
        }
    }
}
