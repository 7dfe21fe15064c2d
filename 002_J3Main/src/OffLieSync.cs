/*
 * Copies master data from the connection held in GVar.Db into a local .mdb file kept per account,
 * so the data can be read from that file. OffLineSyncStart prepares the local file, turns the
 * m_TargetTables array into a table list and then calls Data_Download. Preparing the file means
 * copying an empty template when needed, opening it and running the schema patch check.
 * Data_Download walks that list in order and hands each table to Data_Download_Sub. Each table is
 * either reloaded in full or updated from a per-table "last updated" watermark kept in the local
 * options table, and source deletions are mirrored by comparing keys. The flags bConnectedSuccess,
 * m_bDownLoading and m_bFinish decide whether a pass may start or go on, and progress is appended
 * to daily log files under the application folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using MjLib;
using MjLib.DB;

namespace J3Main
{
    /// <summary>
    /// Keeps two database handles side by side: m_dbOff for the local .mdb file and m_dbOffMysql
    /// for the source rows. All sync state lives in instance fields. Data_Download depends on
    /// OffLineSyncStart having filled m_DownLoadList, sLastConnectCS and m_dbOff first.
    /// </summary>
    public class OffLieSync
    {
        /// <summary>
        /// Local .mdb database, replaced by a new instance each time OpenOffDb runs; local reads
        /// and writes go through it or through the OleDb connection it hands out.
        /// </summary>
        public DbMDB m_dbOff;
        /// <summary>
        /// Account name of the current source connection with every "_off" removed, e.g. user
        /// "shop_off" gives "shop". Data_Download_Sub builds its watermark option names from it, so
        /// it must be set by OffLineSyncStart before any table is downloaded.
        /// </summary>
        string sLastConnectCS = string.Empty;
        /// <summary>
        /// True when the local file belongs to the account now connected. Data_Download derives it
        /// again from the 'OFF,CS_ID' option and stops when it is false; OffLineDB_Delete leaves
        /// the tables alone when it is true.
        /// </summary>
        bool bSameID = false;
        /// <summary>
        /// Full path of the local .mdb, built by AppInit from the account name so that each account
        /// gets a separate file.
        /// </summary>
        string sOffmdbPath = "";
        /// <summary>
        /// Set by OpenOffDb, and cleared by AppInit when no template file exists; Data_Download
        /// returns at once while it is false.
        /// </summary>
        public bool bConnectedSuccess;
        /// <summary>
        /// Built by GetTableInfo from m_TargetTables in array order; Data_Download processes the
        /// tables in exactly this order, so a table that others depend on must come earlier in the
        /// array.
        /// </summary>
        List<OffLineTableInfo> m_DownLoadList;
        /// <summary>
        /// Connection that source rows are read from; OffLineSyncStart points it at GVar.Db before
        /// any download.
        /// </summary>
        public Database m_dbOffMysql;

        #region "대상 테이블"
        /// <summary>
        /// 3번째 값은 프로그래스바 값에 설정되는 메세지
        /// 4번째 값은 자동동기화 마지막 업데이트 일자 저장 키
        /// 각 프로그램별로 다운로드 받을 테이블 목록 설정, 대상 테이블로 저장되어 있는 테이블만 오프라인에 저장됨.
        /// </summary>
        string[,] m_TargetTables = new string[,]{
            {"authority_user_group" , "code"            , "권한 유저 그룹"      , "data_updated"    ,""     ,"false"    ,"false"},//0
            {"office_category"      , "code"            , "사업장 분류"         , "data_updated"    ,""     ,"false"    ,"false"},//1
            {"offices"              , "code"            , "사업장"              , "data_updated"    ,""     ,"false"    ,"false"},//2
            {"storehouses"          , "code"            , "창고"                , "data_updated"    ,""     ,"false"    ,"false"},//3
            {"office_x_storehouse"  , "ocode,scode"     , "사업장별 창고 지정"   , ""                ,""     ,"false"    ,"false"},//4
            {"customer_category"    , "code"            , "거래처 분류1"        , "data_updated"    ,""     ,"false"    ,"false"},//5
            {"customer_category2"   , "code"            , "거래처 분류2"        , "data_updated"    ,""     ,"false"    ,"false"},//6
            {"customer_category3"   , "code"            , "거래처 분류3"        , "data_updated"    ,""     ,"false"    ,"false"},//7
            {"depart"               , "code"            , "부서"                , "data_updated"    ,""     ,"false"    ,"false"},//8
            {"employees"            , "code"            , "사용자"              ,"data_updated"     ,""     ,"false"    ,"false"},//9
            {"bankbook"             , "nidx"            , "계좌"                , "data_updated"    ,""     ,"false"    ,"true"},//10
            {"customers"            , "code"            , "거래처"                , "data_updated"    ,""     ,"false"    ,"false"},//11
            {"credit_card"          , "nidx"            , "신용카드"            , "data_updated"    ,""     ,"false"    ,"true"},//12
            {"account_cust"         , "code"            , "회계 거래처"         , "data_updated"    ,""     ,"true"     ,"false"},//13
            {"product_maker"        , "code"            , "상품 메이커"         , "data_updated"    ,""     ,"false"    ,"false"},//14
            {"product_category"     , "code"            , "상품 분류1"          , "data_updated"    ,""     ,"false"    ,"true"},//15
            {"product_category2"    , "code"            , "상품 분류2"          , "data_updated"    ,""     ,"false"    ,"false"},//16
            {"product_category3"    , "code"            , "상품 분류3"          , "data_updated"    ,""     ,"false"    ,"false"},//17
            {"product_m"            , "code"            , "상품"                , "data_updated"    ,""     ,"false"    ,"false"},//18
            {"authority_item"       , "code"            , "권한 항목"           , ""                ,""     ,"true"     ,"false"},//19
            {"authority_set"        , "auth_group_code,auth_item_code"  , "권한 설정"           ,""    ,""     ,"false"    ,"true"},//20
            {"stock_current"        , "pcode,ocode,scode","현재 재고"           ,"data_updated"     ,""     ,"false"     ,"false"},//21
            {"multi_price"          , "nidx"            , "다중 단가"           , "data_updated"    ,""     ,"false"    ,"false"},//22
            {"options"              , "optname"         , "환경설정"            , ""                ,""     ,"true"     ,"false"},//23
            {"user_config"          , "user_code,menu_name,config_key"     , "사용자별 환경설정"       ,""    ,""     ,"true"     ,"false"},//24
            {"user_grid_config"    , "user_code,menu_name,grid_name"     , "사용자별 그리드 설정"       ,""    ,""     ,"true"     ,"false"},//25
            {"special_price"        , "nidx"            , "특별 단가"           , "data_updated"    ,""     ,"false"    ,"false"},//26
            {"special_dc"           , "nidx"            , "특별 할인"           , "data_updated"    ,""     ,"false"    ,"false"},//27
            {"product_category_dc"  , "ccode,prod_cate_code"            , "상품 분류별 할인"           , ""   ,""     ,"false"    ,"false"}//28
        };
        #endregion

        #region "테이블별 저장 컬럼 Select 생성"
        /// <summary>
        /// Returns the fixed, comma-separated column list for one target table, or an empty string
        /// for a name it does not know. The same list feeds both the source query and the local
        /// adapter query in Data_Download_Sub, so both DataTables get the same columns in the same
        /// order. Rows are later copied by position with ItemArray, so a column added here must
        /// exist in both databases.
        /// </summary>
        private string ColumnSelect(string sTableName)
        {
            try
            {
                string sColumns = string.Empty;
                #region "오프라인 테이블에 추가된 컬럼 목록"
                // Names are matched exactly and case-sensitively. A table added to m_TargetTables
                // needs its own branch here; otherwise the generated query has no column list
                // between SELECT and FROM.
                if (sTableName == "authority_user_group")
                {
                    #region "authority_user_group"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "office_category")
                {
                    #region "office_category"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "offices")//사업장
                {
                    #region "offices"
                    sColumns = "code, office_cate_code, comp_name, ceo_name, comp_sn, sub_comp_sn, zipcode, addr_m, addr_d, ";
                    sColumns += "biz_status, biz_item, telno1, telno2, faxno, hpno, opendate, hidden, remarks, email, tax_charge_name, ";
                    sColumns += "tax_charge_hpno, tax_charge_email, seal_img1, seal_img1_type, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "storehouses")//창고
                {
                    #region "storehouses"
                    sColumns = "code, name, zipcode, addr_m, addr_d, telno, faxno, hpno, hidden, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "office_x_storehouse")
                {
                    #region "office_x_storehouse"
                    sColumns = "ocode, scode";
                    #endregion
                }
                else if (sTableName == "customer_category")
                {
                    #region "customer_category"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "customer_category2")
                {
                    #region "customer_category2"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "customer_category3")
                {
                    #region "customer_category3"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "depart")
                {
                    #region "depart"
                    sColumns = "code, name, ocode, hidden, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "employees")
                {
                    #region "employees"
                    sColumns = "code, name, empl_no, ocode, scode, deptcode, ssn, joindate, rejoindate, leavedate, zipcode, addr_m, addr_d, telno, hpno, hidden, ";
                    sColumns += "remarks, email, login_id, login_passwd, auth_group_code, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "bankbook")
                {
                    #region "bankbook"
                    sColumns = "nidx, ocode, bankcode, name, acntnumber, accountholder, hidden, remarks, data_created, data_creator, data_updated, data_updater, ";
                    sColumns += "pwd, bid, bpwd, idnum, buse, dealdatetime, ipwd, part, wid, wpwd, edate";
                    #endregion
                }
                else if (sTableName == "customers")
                {
                    #region "customers"
                    sColumns = "code, code1, cust_cate_code, cust_cate2_code, cust_cate3_code, biztype, code2, ocode, charge_code, charge_code2, comp_name, comp_alias,";
                    sColumns += "ceo_name, comp_sn, sub_comp_sn, zipcode, addr_m, addr_d, biz_status, biz_item, telno, telno2, telno3, telno4, hpno, faxno, ";
                    sColumns += "email, opendate, hidden, remarks, memo, tax_charge_name, tax_charge_hpno, tax_charge_email, tax_charge_name2, tax_charge_hpno2, ";
                    sColumns += "tax_charge_email2, tradestop_yn, custshare, usesmartphone, vattype, buy_price_no, buy_dcrate, sale_price_no, sale_dcrate, limit_amt, ";
                    sColumns += "limit_amt_off_yn, bankbook_code_sale, bankbook_code_buy, cust_bankbook, settlement_day, print_recvbl, cur_arrear, cur_recvbl, cur_pt, ";
                    sColumns += "pt_index, pt_cash, pt_card, login_id, login_passwd, user_define1, user_define2, user_define3, user_define4, user_define5, ";
                    sColumns += "user_define6, user_define7, user_define8, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "credit_card")
                {
                    #region "credit_card"
                    sColumns = "nidx, ocode, biztype, name, cardnumber, fee, setday, hidden, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "account_cust")
                {
                    #region "account_cust"
                    sColumns = "code, ocode, co_name, comp_sn, ps_name, biztype, hidden, ccode_type, ccode, bankbook_code, card_code, data_updated";
                    #endregion
                }
                else if (sTableName == "product_maker")
                {
                    #region "product_maker"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "product_category")
                {
                    #region "product_category"
                    sColumns = "code, parent_code, code2, name, lv, cate1_name, cate2_name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "product_category2")
                {
                    #region "product_category2"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "product_category3")
                {
                    #region "product_category3"
                    sColumns = "code, name, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "product_m")
                {
                    #region "product_m"
                    sColumns = "code, code1, code2, prod_cate_code, prod_cate_code2, prod_cate_code3, name, norm, pce_bcode1, pce_bcode2, pce_bcode3, ";
                    sColumns += "box_bcode1, box_bcode2, box_bcode3, tax_yn, packqty, unit, stock_mng_yn, set_yn, hidden, remarks, cust_buy_code, ";
                    sColumns += "pic1, pic2, pic3, pic4, pic5, pic6, color_code, color_name, maker_code, maker_name, prod_wt, eord_hidden, eord_stop_yn, ";
                    sColumns += "eord_stop_reason, user_define1, user_define2, user_define3, user_define4, user_define5, user_define6, user_define7, user_define8, ";
                    sColumns += "boru_code, boru_qty, box_code, box_qty, boru_x_box_yn, pos_main_yn, data_created, data_creator, data_updated, data_updater ";
                    #endregion
                }
                else if (sTableName == "authority_item")
                {
                    #region "authority_item"
                    sColumns = "code, name, auth_cate_code, view_auth_able, input_auth_able, edit_auth_able, del_auth_able, use_pda, use_android, remarks, data_created";
                    #endregion
                }
                else if (sTableName == "authority_set")
                {
                    #region "authority_set"
                    sColumns = "auth_group_code, auth_item_code, view_auth_allow, input_auth_allow, edit_auth_allow, del_auth_allow, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "stock_current")
                {
                    #region "stock_current"
                    sColumns = "pcode, ocode, scode, qty, data_updated";
                    #endregion
                }
                else if (sTableName == "multi_price")
                {
                    #region "multi_price"
                    sColumns = "nidx, ocode, biztype, pcode, seq, price, price_type, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "options")
                {
                    #region "options"
                    sColumns = "optname, optvalue";
                    #endregion
                }
                else if (sTableName == "user_config")
                {
                    #region "user_config"
                    sColumns = "user_code, menu_name, config_key, config_val, data_updated";
                    #endregion
                }
                else if (sTableName == "user_grid_config")
                {
                    #region "user_grid_config"
                    sColumns = "user_code, menu_name, grid_name, layout_xml, data_updated";
                    #endregion
                }
                else if (sTableName == "special_price")
                {
                    #region "special_price"
                    sColumns = "nidx, pcode, ccode, biztype, price, start_date, end_date, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "special_dc")
                {
                    #region "special_dc"
                    sColumns = "nidx, pcode, biztype, ccode, dc, start_date, end_date, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                else if (sTableName == "product_category_dc")
                {
                    #region "product_category_dc"
                    sColumns = "ccode, prod_cate_code, dc, remarks, data_created, data_creator, data_updated, data_updater";
                    #endregion
                }
                #endregion

                if (sColumns == string.Empty)
                {
                    return string.Empty;
                }
                return sColumns;
            }
            catch
            {
            }
            return string.Empty;
        }
        #endregion

        #region "자동 동기화 시작"
        /// <summary>
        /// Entry point for a sync run. It logs the start, bumps the daily run counter, opens and
        /// patches the local file, builds the table list, records the connected account in the user
        /// settings and then downloads. Any exception is swallowed here, so a failure leaves only
        /// what AutoSyncSendMsg already wrote to the log.
        /// </summary>
        public void OffLineSyncStart()
        {
            try
            {
                AutoSyncSendMsg("동기화 시작", true);
                // With bFirst true, CountCheck resets GVar.SyncThisCount to 0 and increments and
                // saves the daily count, even though no download has completed yet in this run.
                CountCheck(true);
                m_dbOffMysql = GVar.Db;
                // The schema patch check runs only when the local file opened. ChkDbPatchOff
                // returns false only when the patch check fails, and in that case the sync stops.
                if(AppInit() == true)
                {
                    if(ChkDbPatchOff() == false)
                    {
                        return;
                    }
                }
                // When AppInit fails the run still reaches this point. Data_Download then returns
                // at its bConnectedSuccess check, because each failing path of AppInit leaves that
                // flag false.
                GetTableInfo();
                sLastConnectCS = J3Main.Properties.Settings.Default.OffLineLastConnectID;
                // The stored account is compared with the current user after "_off" is removed,
                // and an empty setting counts as the same account. Example: stored "shop" and
                // current user "shop_off" give "shop" on both sides, so bSameID becomes true.
                if (sLastConnectCS == string.Empty || sLastConnectCS == GVar.Db.DbUser.Replace("_off", ""))
                {
                    bSameID = true;
                }
                else
                {
                    bSameID = false;
                }
                // The current account is saved before the download runs, so the next start
                // compares against this account even if this download fails.
                sLastConnectCS = GVar.Db.DbUser.Replace("_off", "");
                J3Main.Properties.Settings.Default.OffLineLastConnectID = sLastConnectCS;
                J3Main.Properties.Settings.Default.Save();
                
                Data_Download();
            }
            catch { return; }
        }
        #endregion

        #region "자동 동기화 Timer 간격 체큰 및 시작"
        /// <summary>
        /// Reads SyncCycle again on every tick, so a changed setting applies from the next
        /// interval; e.g. SyncCycle 5 gives 5 × 60000 = 300000 ms. A tick that arrives while a
        /// download is running is turned away by Data_Download's m_bDownLoading check.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                System.Timers.Timer t = (System.Timers.Timer)sender;
                t.Interval = J3Main.Properties.Settings.Default.SyncCycle * 60000;
                Data_Download();
            }
            catch { return; }
        }
        #endregion

        #region "동기화 카운트 체크"
        /// <summary>
        /// Keeps a per-day run counter in the SyncCount setting as "date;count" and copies it to
        /// GVar.SyncCount, which prefixes every sync log line. A new day, or a setting without
        /// exactly two parts, restarts the count at 1. The count is incremented and saved only when
        /// bFirst is set or a download has already completed once (bCountCheck); otherwise it is
        /// only read. Example: "&lt;today&gt;;5" with bFirst gives 6 and saves "&lt;today&gt;;6".
        /// </summary>
        private void CountCheck(bool bFirst = false)
        {
            try
            {
                string[] sDateCount = J3Main.Properties.Settings.Default.SyncCount.Split(';');
                string sDate = DateTime.Now.ToString("yyyy-MM-dd");
                int iCnt = 1;
                if (sDateCount.Length == 2 && sDateCount[0] == sDate)
                {
                    iCnt = GMod.ConvertToInt(sDateCount[1]);
                    if(bCountCheck == true || bFirst == true)
                    {
                        iCnt += 1;
                    }
                }
                GVar.SyncCount = iCnt;
                if(bCountCheck == true || bFirst == true)
                {
                    J3Main.Properties.Settings.Default.SyncCount = string.Format("{0};{1}", sDate, iCnt.ToString());
                    J3Main.Properties.Settings.Default.Save();
                }
                // GVar.SyncThisCount counts the downloads since the last start: OffLineSyncStart
                // resets it to 0, and each Data_Download call adds one.
                if(bFirst == true)
                {
                    GVar.SyncThisCount = 0;
                }
                else
                {
                    GVar.SyncThisCount += 1;
                }
            }
            catch { return; }
        }
        #endregion

        #region "자동 동기화"
        /// <summary>
        /// Appends the message to a daily "_sync.log" with the zero-padded run counter and the
        /// time, e.g. count 7 gives "0007. [HH:mm:ss] text". When bStatusText is true it also
        /// overwrites the daily "_Status.log" with just "[HH:mm] text", so that file holds only the
        /// latest such message. Write errors are swallowed, so logging does not interrupt a sync.
        /// </summary>
        public void AutoSyncSendMsg(string sMsg, bool bStatusText = true)
        {
            try
            {
                string sLogTime;
                sLogTime = DateTime.Now.ToString("[HH:mm] ") + sMsg;
                sMsg = GVar.SyncCount.ToString().PadLeft(4, '0') + ". " + DateTime.Now.ToString("[HH:mm:ss] ") + sMsg;
                string sLogDir = AppDomain.CurrentDomain.BaseDirectory + "\\OffLineSync\\LOG";
                // The log folder is created on demand, and the first message of a day starts new
                // dated files because the file names come from today's date.
                FileDir.CreateDirectoryIfNotExist(sLogDir);
                File.AppendAllText(sLogDir + "\\" + DateTime.Now.ToString("yyyy_MM_dd") + "_sync.log", sMsg + Environment.NewLine);
                if(bStatusText == true)
                {
                    File.WriteAllText(sLogDir + "\\" + DateTime.Now.ToString("yyyy_MM_dd") + "_Status.log", sLogTime);
                }
            }
            catch { return; }
        }
        #endregion

        #region "프로그래스바 Change"
        private void ProgressChange(string sType, int iCount)
        {
            return;
        }
        #endregion

        #region "SQL 문자열 이스케이프"
        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; a value that converts to null yields an empty string.
        /// </summary>
        private static string SqlEscape(object value)
        {
            string sValue = Convert.ToString(value);
            if (sValue == null)
            {
                return string.Empty;
            }
            return sValue.Replace("'", "''");
        }
        #endregion

        #region "대상 테이블 배열의 셋팅된 값을 OffLineTableInfo 형식으로 바꿔줌"
        /// <summary>
        /// Turns each row of m_TargetTables into an OffLineTableInfo. Columns 0 to 3 are the table,
        /// the key list, the display title and the update-date column, column 4 holds remarks, and
        /// columns 5 and 6 are "true"/"false" strings read with bool.Parse, which throws on any
        /// other text. stock_current is left out when the CurrntStockEx setting is on.
        /// </summary>
        private void GetTableInfo()
        {
            m_DownLoadList = new List<OffLineTableInfo>();
            for(int iRow = 0; iRow < m_TargetTables.GetLength(0); iRow++)
            {
                var Item = new OffLineTableInfo();
                Item.sTableName = m_TargetTables[iRow, 0];
                Item.sKeyName = m_TargetTables[iRow, 1];
                Item.sTitleName = m_TargetTables[iRow, 2];
                Item.sUpdateColumnName = m_TargetTables[iRow, 3];
                Item.sBigo = m_TargetTables[iRow, 4];
                // As Data_Download_Sub uses this flag, true compares the key as a quoted, escaped
                // literal and false compares it unquoted. Example: options has true and gives
                // optname = 'x'; customers has false and gives code = 15.
                Item.bPKeyTypeNum = bool.Parse(m_TargetTables[iRow, 5]);
                // Marks the tables whose new rows are written with INSERT statements built in
                // Data_Download_Sub instead of through the data adapter.
                Item.bAutoIncrementKey = bool.Parse(m_TargetTables[iRow, 6]);
                if (Item.sTableName == "stock_current" && GVar.OffLineSyncSetInfo.CurrntStockEx == true)
                {
                    continue;
                }
                m_DownLoadList.Add(Item);
            }
        }
        #endregion

        #region "Data_Download"
        /// <summary>
        /// Runs one download pass over m_DownLoadList. It does not start without an open local file
        /// or while another pass runs, and it stops when the local file is tagged with another
        /// account. It then chooses a full or an incremental reload, downloads the tables, rewrites
        /// the device option entries and records the elapsed time. m_bDownLoading is cleared only
        /// at the end of a completed pass and in the catch block.
        /// </summary>
        public void Data_Download()
        {
            try
            {
                if (bConnectedSuccess == false) return;
                if(m_bDownLoading == true)
                {
                    AutoSyncSendMsg("--------------------------------------이미 오프라인 다운로드 진행중", true);
                    return;
                }
                AutoSyncSendMsg("오프라인 다운로드 진행", true);
                m_bDownLoading = true;
                string sQuery = string.Empty;
                int iRtnCnt = 0;
                // Without bFirst, CountCheck adds one to GVar.SyncThisCount; the saved daily count
                // goes up only after an earlier pass has completed (bCountCheck).
                CountCheck();
                AutoSyncSendMsg("", true);
                AutoSyncSendMsg("다운로드 시작", true);
                bSameID = true;
                // 'OFF,CS_ID' in the local options table records the account that last filled this
                // file; it is rewritten near the end of each completed pass.
                sQuery = m_dbOff.ExecuteScalar("SELECT optvalue FROM options WHERE optname = 'OFF,CS_ID'", false);
                // A file filled by another account is left untouched, and the pass stops after
                // logging both names. Example: stored "shopA" and connected user "shopB_off" give
                // "shopA" against "shopB", so the pass stops.
                if (sQuery != string.Empty && sQuery != GVar.Db.DbUser.Replace("_off", ""))
                {
                    bSameID = false;
                    AutoSyncSendMsg("현재 접속된 CS DB : " + GVar.Db.DbUser.Replace("_off", ""), true);
                    AutoSyncSendMsg("저장된 오프라인 DB : " + sQuery, true);
                    return;
                }
                // A full reload comes from the AllDataYn setting, and it is forced when the file
                // has no recorded account yet.
                bool bAllDataDown = GVar.OffLineSyncSetInfo.AllDataYn;
                if (sQuery == string.Empty)
                {
                    bAllDataDown = true;
                }
                if(bSameID == false)
                {
                    AutoSyncSendMsg("새로운 아이디로 다운로드 중...", true);
                    AutoSyncSendMsg("동기화 중인 아이디 : " + sLastConnectCS, true);
                    bAllDataDown = true;
                }
                else
                {
                    AutoSyncSendMsg("동기화 중인 아이디 : " + sLastConnectCS, true);
                }
                #region "상품관련 삭제"
                // On a full reload product_d and product_m are emptied first. The product_m pass
                // then adds every product again, and its detail step refills product_d.
                if(bAllDataDown == true)
                {
                    m_dbOff.ExecuteNonQuerySilent(" DELETE FROM product_d");
                    m_dbOff.ExecuteNonQuerySilent(" DELETE FROM product_m");
                }
                #endregion
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                int iTableCnt = m_TargetTables.GetLength(0);
                if(GVar.OffLineSyncSetInfo.CurrntStockEx == true)
                {
                    iTableCnt -= 1;
                }
                // authority_set and authority_item are emptied on every pass that gets this far.
                // Neither has an update column, so Data_Download_Sub inserts all of their source
                // rows again each time.
                m_dbOff.ExecuteNonQuerySilent("DELETE FROM authority_set");
                m_dbOff.ExecuteNonQuerySilent("DELETE FROM authority_item");
                int iProCnt = 1;
                foreach (var Item in m_DownLoadList)
                {
                    AutoSyncSendMsg("[" + Item.sTitleName + "] 다운로드 진행중...", true);
                    // m_bFinish is a public flag checked between tables; setting it ends the pass
                    // before the next table starts, and the table in progress is finished first.
                    if (m_bFinish == true)
                    {
                        return;
                    }
                    // The result is the number of source rows fetched for the table, all of them
                    // or only the changed ones. It is 0 when nothing was fetched or when the table
                    // failed inside Data_Download_Sub.
                    iRtnCnt = Data_Download_Sub(Item.sTableName, Item.sKeyName, Item.sTitleName, Item.sUpdateColumnName, Item.sBigo, Item.bPKeyTypeNum, Item.bAutoIncrementKey, bAllDataDown, iProCnt);
                    if (bAllDataDown == true || Item.sUpdateColumnName == string.Empty)
                    {
                        AutoSyncSendMsg("[" + Item.sTitleName + "] 다운로드 완료 (" + iRtnCnt.ToString() + "건)", true);
                    }
                    else
                    {
                        AutoSyncSendMsg("[" + Item.sTitleName + "] 다운로드 완료 (최근 변경 " + iRtnCnt.ToString() + "건)", true);
                    }
                    iProCnt++;
                }
                string sOptionQuery = string.Empty;
                // The 18 device option entries are deleted and then inserted again from
                // GVar.OffLineSyncSetInfo, so a completed pass leaves the current terminal
                // settings and the account tag in the file. Deleting first keeps each optname to a
                // single row.
                sOptionQuery = " DELETE FROM options WHERE optname IN ('OFF,CS_ID','OFF,Printer_PosReceipt','OFF,POS_ReceiptPort', ";
                sOptionQuery += "'OFF,POS_ReceiptRate','OFF,POS_KcpPort','OFF,POS_KcpRate','OFF,POS_BoxPort','OFF,POS_BoxRate','OFF,POS_Van', ";
                sOptionQuery += "'OFF,POS_TerminalNo','OFF,POS_OutsideLock','OFF,POS_TerminalNoLock','OFF,POS_NoSign','OFF,POS_KcpSelfPrint','OFF,POS_PrintYn', ";
                sOptionQuery += "'OFF,POS_PrintType','OFF,POS_UpMargin','OFF,POS_LeftMargin') ";
                m_dbOff.ExecuteNonQuerySilent(sOptionQuery);
                // Each branch reads "SELECT TOP 1 ... FROM options" only to get one row holding
                // constant values, so a branch yields no row if options is empty. Each value goes
                // through SqlEscape because it sits inside quotes.
                sOptionQuery = " INSERT INTO options (optname, optvalue)   ";
                sOptionQuery += " SELECT * FROM ( ";
                sOptionQuery += " SELECT TOP 1 'OFF,CS_ID' AS optname , '" + SqlEscape(GVar.Db.DbUser.Replace("_off", "")) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,Printer_PosReceipt' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.Printer_PosReceipt) + "' AS optvalue FROM options ";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_ReceiptPort' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_ReceiptPort) + "' AS optvalue FROM options ";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_ReceiptRate' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_ReceiptRate) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_KcpPort' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_KcpPort) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_KcpRate' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_KcpRate) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_BoxPort' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_BoxPort) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_BoxRate' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_BoxRate) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_Van' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_Van) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_TerminalNo' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_TerminalNo) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_OutsideLock' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_OutsideLock) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_TerminalNoLock' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_TerminalNoLock) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_NoSign' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_NoSign) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_KcpSelfPrint' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_KcpSelfPrint) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_PrintYn' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_PrintYn) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_PrintType' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_PrintType) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_UpMargin' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_UpMargin) + "' AS optvalue FROM options";
                sOptionQuery += " UNION ALL ";
                sOptionQuery += " SELECT TOP 1 'OFF,POS_LeftMargin' AS optname , '" + SqlEscape(GVar.OffLineSyncSetInfo.POS_LeftMargin) + "' AS optvalue FROM options";
                sOptionQuery += " ) AS a ";
                m_dbOff.ExecuteNonQuerySilent(sOptionQuery);
                stopWatch.Stop();
                string stopSec = string.Empty;
                // The elapsed time is shown in the largest units that fit: 1 h 2 m 5 s gives "1시간
                // 2분 5초", 2 m 5 s gives "2분 5초" and 45 s gives "45초". Parts below a second are
                // dropped.
                if (stopWatch.Elapsed.Hours > 0)
                {
                    stopSec = stopWatch.Elapsed.Hours.ToString() + "시간 " + stopWatch.Elapsed.Minutes.ToString() + "분 " + stopWatch.Elapsed.Seconds.ToString() + "초";
                }
                else if (stopWatch.Elapsed.Minutes > 0)
                {
                    stopSec = stopWatch.Elapsed.Minutes.ToString() + "분 " + stopWatch.Elapsed.Seconds.ToString() + "초";
                }
                else
                {
                    stopSec = stopWatch.Elapsed.Seconds.ToString() + "초";
                }
                AutoSyncSendMsg("[동기화 완료] (소요시간 : " + stopSec + ")", true);
                // Records the finish and its duration in the history row
                // 'OFF,<account>,DOWNFINISH' of the local options table.
                LogTimeChange("DOWNFINISH", stopSec);
                AutoSyncSendMsg("------------------------------------------------------------------------------------------------", false);
                m_bDownLoading = false;
                bCountCheck = true;
            }
            catch(Exception ex)
            {
                // An exception ends the pass here. Tables already processed keep their changes,
                // and m_bDownLoading is cleared so that the next call can start.
                AutoSyncSendMsg("오류로 인한 중단 : " + ex.Message, true);
                m_bDownLoading = false;
            }
        }
        #endregion

        #region "동기화 시간 저장"
        /// <summary>
        /// Keeps a short history per account and event in the local options row
        /// "OFF,&lt;account&gt;,&lt;sType&gt;". Each call prepends "date time / user / computer /
        /// [elapsed /] app version" to a comma-separated list. Example: with ten entries stored,
        /// the last one is cut off before the new entry goes in front, so the list stays at ten
        /// entries, newest first.
        /// </summary>
        private void LogTimeChange(string sType, string sTime = "")
        {
            string sOption = "OFF," + GVar.Db.DbUser.Replace("_off", "") + "," + sType;
            
            DataTable dt = m_dbOff.GetDataTable(" SELECT optname, optvalue FROM options WHERE optname = '" + SqlEscape(sOption) + "'", true, false);
            string sDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " / " + GVar.LoginUser.UserID + " / " + GVar.MyPC.MyComputerName;
            if (sTime != string.Empty)
            {
                sDate += " / " + sTime;
            }
            sDate += " / " + GVar.AppVer;
            if(dt.Rows.Count > 0)
            {
                string sGetVal = dt.Rows[0]["optvalue"].ToString();
                string sInsertVal = string.Empty;
                if (sGetVal != string.Empty)
                {
                    string[] sEntries = sGetVal.Split(',');
                    if(sEntries.Length > 9)
                    {
                        // The cut removes the length of the tenth entry plus one comma from the
                        // end of the string, which is exactly the last entry while the list holds
                        // ten items.
                        sGetVal = sGetVal.Substring(0, sGetVal.Length - (sEntries[9].Length + 1));
                    }
                    sInsertVal = sDate + "," + sGetVal;
                }
                else
                {
                    sInsertVal = sDate;
                }
                // The whole history goes back into the single options row; when no row exists yet,
                // one is created holding just the new entry.
                m_dbOff.ExecuteNonQuerySilent("UPDATE options SET optvalue = '" + SqlEscape(sInsertVal) + "' WHERE optname = '" + SqlEscape(sOption) + "'");
            }
            else
            {
                m_dbOff.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('" + SqlEscape(sOption) + "', '" + SqlEscape(sDate) + "')");
            }
        }
        #endregion

        #region "기존 DB 날림"
        /// <summary>
        /// Empties the listed local tables when the file belongs to another account (bSameID
        /// false), and does nothing for the same account. It returns true on every path.
        /// </summary>
        private bool OffLineDB_Delete()
        {
            if (bSameID == true)
            {
                return true;
            }
            // The list includes tables that are not in m_TargetTables, such as product_buy and the
            // event tables, so this clears more than a download fills again.
            string[] sTables = new string[]{
                "product_d","product_m","product_buy","product_loadplace","employees","offices","office_category","storehouses",
                "office_x_storehouse","customer_category","customer_category2","customer_category3","customers","stock_current",
                "multi_price","multi_price_name","special_dc","special_price","event_price","event_x_customer","event_x_product",
                "account_cust","credit_card"
            };

            foreach (var item in sTables)
            {
                m_dbOff.ExecuteNonQuerySilent(" DELETE FROM " + item);
            }
            return true;
        }
        #endregion
        
        #region "다운로드 - 메인 프로세스"
        /// <param name="_iTableCnt">현재 테이블 카운트</param>
        private int Data_Download_Sub(string _sTable, string _sKey, string _sTitle, string sFiledLastDate = "", string sRemarks = "", bool _bPKeyTypeNum = false, bool _bAutoIncrementKey = false, bool _bAllDataDown = false, int _iTableCnt = 1)
        {
            // Downloads one table. It reads the source rows, either those changed since the stored
            // watermark or all of them, and loads the local rows through an OleDb adapter. It then
            // deletes local rows whose key no longer exists in the source and merges the fetched
            // rows by key. After writing inserts and updates it handles product_d following
            // product_m, then stores the new watermark. It returns the number of source rows
            // fetched, or 0 after an empty fetch or an error.
            string sQuery = string.Empty;
            string sQueryBe = string.Empty;
            string sDttime = string.Empty;
            string sDBMaxValue = string.Empty;

            // dt holds the fetched source rows, dt2 holds every source row for the deletion check,
            // and dt3 holds the local rows that are edited in memory and written back.
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();
            DataTable dt3 = new DataTable();
            OleDbConnection DB;
            OleDbDataAdapter DB_Adapter;
            OleDbCommandBuilder cb;

            #region "읽을 목록 가져오기"
            // Watermark option name, already quoted for use in SQL; e.g. account "shop" and table
            // "customers" give 'OFF,shop,customers'.
            string sLastDateName = "'OFF," + sLastConnectCS + "," + _sTable + "'";
            // The original update column is kept here because a full reload clears sFiledLastDate
            // below; the watermark is still worked out and saved at the end using this copy.
            string sLastDateVal = sFiledLastDate;
            AutoSyncSendMsg(@"[" + _sTitle + @"] 가져오는 중...", true);
            if (_bAllDataDown == true)
            {
                sFiledLastDate = string.Empty;
            }
            // Tables without an update column, and every table on a full reload, skip the
            // watermark lookup and fetch all source rows.
            if (sFiledLastDate != string.Empty)
            {
                sDttime = m_dbOff.ExecuteScalar("SELECT optvalue FROM options WHERE optname = " + sLastDateName, false);
            }
            else
            {
                sDttime = string.Empty;
            }
            sQuery = "SELECT " + ColumnSelect(_sTable) + " FROM " + _sTable;
            sQueryBe = sQuery;
            if (sFiledLastDate != string.Empty)
            {
                if (sDttime != string.Empty)
                {
                    sDttime = GMod.ConvertToDateTimeString(sDttime);
                    // Because of ">=", rows stamped exactly at the watermark are fetched again on
                    // each pass; they match existing keys and are updated, not added twice.
                    // Example: a watermark of 10:00:00 fetches rows updated at 10:00:00 and later.
                    sQuery = sQuery + " WHERE " + sFiledLastDate + " >= '" + sDttime + "'";
                    sQuery = sQuery + " ORDER BY " + sFiledLastDate;
                }
            }
            dt = m_dbOffMysql.GetDataTable(sQuery, true, false);
            // The unfiltered query also runs against the source, so deletions can be detected even
            // on an incremental pass.
            dt2 = m_dbOffMysql.GetDataTable(sQueryBe, true, false);
            #endregion
            ProgressChange("TotProcessSetValue", _iTableCnt);
            // An empty fetch returns 0 before the local file is opened, so neither the deletion
            // pass nor the watermark update runs for this table on this pass.
            if (dt.Rows.Count == 0)
            {
                return 0;
            }
            ProgressChange("CurProcessMax", dt.Rows.Count);
            ProgressChange("CurProcessSetValue", 0);
            try
            {
                // The local select uses the unfiltered column list, so dt3 holds every local row
                // with the same columns as dt. The command builder puts square brackets around
                // names in the statements it generates.
                DB = (OleDbConnection)m_dbOff.GetDbConnection();
                DB_Adapter = new OleDbDataAdapter();
                DB_Adapter.SelectCommand = new OleDbCommand(sQueryBe, DB);
                cb = new OleDbCommandBuilder(DB_Adapter);
                cb.QuotePrefix = "[";
                cb.QuoteSuffix = "]";
                DB_Adapter.Fill(dt3);
                // A difference in column count is only logged; processing goes on with both tables
                // as they are.
                if(dt.Columns.Count != dt3.Columns.Count)
                {
                    AutoSyncSendMsg(_sTitle + " 자료 다운로드 중 중지...(컬럼수가 다름)", true);
                }
                int iPro = 0;
                string sCheckKey = string.Empty;
                bool bMultiPk = false;
                string[] MultiPkArr = new string[3];
                DataRow[] drFound;
                // Composite keys arrive as a comma list: "ocode,scode" splits into two names and
                // "user_code,menu_name,config_key" into three. The code below handles two or three
                // parts.
                if (_sKey != string.Empty && _sKey.Contains(","))
                {
                    MultiPkArr = _sKey.Split(',');
                    bMultiPk = true;
                }
                // On a full reload these four tables are emptied in the file and in dt3. Every
                // fetched row is then added as new, with no key lookup.
                if (_bAllDataDown == true && (_sTable == "special_price" || _sTable == "customers" || _sTable == "account_cust" || _sTable == "credit_card"))
                {
                    m_dbOff.ExecuteNonQuerySilent(" DELETE FROM " + _sTable);
                    // Clear drops the rows from dt3 without marking them as Deleted, so the
                    // adapter later sends no DELETE statements for them; the SQL DELETE above has
                    // already emptied the table.
                    dt3.Clear();
                }
                else if (_sTable != "options")
                {
                    #region "원격 테이블에 없는 로컬 자료 지우기"
                    // Each local row is looked up by key in dt2 and deleted from the file when it
                    // is missing there. options is excluded from this pass, so its local-only
                    // rows, including the OFF,* entries and watermarks this class writes, are not
                    // removed here.
                    foreach (DataRow drLocal in dt3.Rows)
                    {
                        sCheckKey = string.Empty;
                        if (_sKey != string.Empty)
                        {
                            if (bMultiPk == false)
                            {
                                // With the key flag false the key goes into the filter unquoted,
                                // e.g. code 15 gives "code = 15"; with the flag true it is quoted
                                // and escaped, e.g. "optname = 'x'".
                                sCheckKey = drLocal[_sKey].ToString();
                                if (_bPKeyTypeNum == false)
                                {
                                    drFound = dt2.Select(_sKey + " = " + sCheckKey);
                                }
                                else
                                {
                                    drFound = dt2.Select(_sKey + " = '" + SqlEscape(sCheckKey) + "'");
                                }
                                if (drFound.Length == 0)
                                {
                                    // The row is deleted straight from the file while dt3 still
                                    // holds it unchanged. The adapter writes only added or
                                    // modified rows, so this row is not written back.
                                    sQuery = " DELETE FROM " + _sTable;
                                    if (_bPKeyTypeNum == false)
                                    {
                                        sQuery = sQuery + " WHERE " + _sKey + " = " + sCheckKey;
                                    }
                                    else
                                    {
                                        sQuery = sQuery + " WHERE " + _sKey + " = '" + SqlEscape(sCheckKey) + "'";
                                    }
                                    m_dbOff.ExecuteNonQuerySilent(sQuery);
                                }
                            }
                            else
                            {
                                // Two-part keys compare both parts unquoted. Three-part keys quote
                                // the second and third parts only for user_config and
                                // user_grid_config, which the code treats as text keys.
                                string sCheckKey2 = drLocal[MultiPkArr[0].Trim()].ToString();
                                string sCheckKey3 = drLocal[MultiPkArr[1].Trim()].ToString();
                                if (MultiPkArr.Length == 2)
                                {
                                    drFound = dt2.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = " + sCheckKey3);
                                    if (drFound.Length == 0)
                                    {
                                        sQuery = " DELETE FROM " + _sTable;
                                        sQuery = sQuery + " WHERE " + MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = " + sCheckKey3;
                                        m_dbOff.ExecuteNonQuerySilent(sQuery);
                                    }
                                }
                                else
                                {
                                    string sCheckKey4 = drLocal[MultiPkArr[2].Trim()].ToString();
                                    if (_sTable == "user_config" || _sTable == "user_grid_config")
                                    {
                                        drFound = dt2.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = '" + SqlEscape(sCheckKey3) + "' AND " + MultiPkArr[2] + " = '" + SqlEscape(sCheckKey4) + "'");
                                    }
                                    else
                                    {
                                        drFound = dt2.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = " + sCheckKey3 + " AND " + MultiPkArr[2] + " = " + sCheckKey4);
                                    }
                                    if (drFound.Length == 0)
                                    {
                                        sQuery = " DELETE FROM " + _sTable;
                                        if (_sTable == "user_config" || _sTable == "user_grid_config")
                                        {
                                            sQuery += " WHERE " + MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = '" + SqlEscape(sCheckKey3) + "' AND " + MultiPkArr[2] + " = '" + SqlEscape(sCheckKey4) + "'";
                                        }
                                        else
                                        {
                                            sQuery += " WHERE " + MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = " + sCheckKey3 + " AND " + MultiPkArr[2] + " = " + sCheckKey4;
                                        }
                                        m_dbOff.ExecuteNonQuerySilent(sQuery);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                // Merge step: each fetched row is looked up in dt3 by key. A match is overwritten
                // column by column, which marks it Modified, and no match adds a copy, which marks
                // it Added. iPro moves with the loop, so dt.Rows[iPro] is the current row dr.
                foreach (DataRow dr in dt.Rows)
                {
                    if (_sKey != string.Empty)
                    {
                        // These four tables were emptied above on a full reload, so each row is
                        // added without a lookup.
                        if (_bAllDataDown == true && (_sTable == "special_price" || _sTable == "customers" || _sTable == "account_cust" || _sTable == "credit_card"))
                        {
                            dt3.Rows.Add(dr.ItemArray);
                        }
                        else
                        {
                            if (bMultiPk == false)
                            {
                                sCheckKey = dr[_sKey].ToString();
                                if (_bPKeyTypeNum == false)
                                {
                                    drFound = dt3.Select(_sKey + " = " + sCheckKey);
                                }
                                else
                                {
                                    drFound = dt3.Select(_sKey + " = '" + SqlEscape(sCheckKey) + "'");
                                }
                            }
                            else
                            {
                                string sCheckKey2 = dr[MultiPkArr[0].Trim()].ToString();
                                string sCheckKey3 = dr[MultiPkArr[1].Trim()].ToString();
                                if (MultiPkArr.Length == 2)
                                {
                                    // authority_set quotes the second part of its key
                                    // (auth_item_code); other two-part keys are compared unquoted.
                                    if (_sTable == "authority_set")
                                    {
                                        drFound = dt3.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = '" + SqlEscape(sCheckKey3) + "'");
                                    }
                                    else
                                    {
                                        drFound = dt3.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = " + sCheckKey3 + "");
                                    }
                                }
                                else
                                {
                                    string sCheckKey4 = dr[MultiPkArr[2].Trim()].ToString();
                                    if (_sTable == "user_config" || _sTable == "user_grid_config")
                                    {
                                        drFound = dt3.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = '" + SqlEscape(sCheckKey3) + "' AND " + MultiPkArr[2] + " = '" + SqlEscape(sCheckKey4) + "'");
                                    }
                                    else
                                    {
                                        drFound = dt3.Select(MultiPkArr[0] + " = " + sCheckKey2 + " AND " + MultiPkArr[1] + " = " + sCheckKey3 + " AND " + MultiPkArr[2] + " = " + sCheckKey4 + "");
                                    }
                                }
                            }
                            if (drFound.Length > 0)
                            {
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    // The position of the matched row in dt3 is used so that each
                                    // column can be assigned through the row's index.
                                    int iLocalRow = dt3.Rows.IndexOf(drFound[0]);
                                    if (dt3.Rows[iLocalRow][dc.ColumnName] != dt.Rows[iPro][dc.ColumnName])
                                    {
                                        dt3.Rows[iLocalRow][dc.ColumnName] = dt.Rows[iPro][dc.ColumnName];
                                    }
                                }
                            }
                            else
                            {
                                // The added copy takes its values by position, which depends on dt
                                // and dt3 having ColumnSelect's column order.
                                dt3.Rows.Add(dr.ItemArray);
                            }
                        }
                    }
                    ProgressChange("CurProcessSetValue", iPro);
                    iPro++;
                }

                string sSaveQuery = string.Empty;

                // These type groups decide how a value is written into SQL: numbers unquoted,
                // strings and dates quoted, and booleans as 1 or 0.
                Type[] NumberType = { typeof(Int64), typeof(Int32), typeof(Int16), typeof(SByte), typeof(Double), typeof(byte) };
                Type StringType = (typeof(string));
                Type[] BooleanType = { typeof(bool), typeof(Boolean) };
                Type DateType = (typeof(DateTime));

                // For tables flagged in column 6 (bankbook, credit_card, product_category and
                // authority_set in the list), new rows go in through INSERT statements built here
                // that carry every column, the key included. Existing rows are updated afterwards
                // through the adapter.
                if (_bAutoIncrementKey == true)
                {
                    if (dt3.Rows.Count > 0)
                    {
                        bool bNoQueryUseInsert = false;

                        // With 50 or more rows in dt3, each missing row gets its own INSERT ...
                        // VALUES. Below 50, the missing rows are joined into one INSERT ... SELECT
                        // over a UNION of one-row SELECTs. dt3 counts the existing local rows too,
                        // so 49 rows in total gives one batched statement and 50 gives single-row
                        // inserts.
                        if (dt3.Rows.Count >= 50)
                        {
                            bNoQueryUseInsert = true;
                        }

                        int iProInsert = 0;
                        AutoSyncSendMsg(@"[" + _sTitle + @"] 다운로드 중...", true);
                        ProgressChange("CurProcessMax", dt3.Rows.Count);
                        ProgressChange("CurProcessSetValue", 0);

                        List<DataColumn> columnList = new List<DataColumn>();

                        // The column list is written once. sSaveQuery keeps "INSERT INTO t (cols)
                        // VALUES ( " for the single-row path, while sQuery goes on as "INSERT INTO
                        // t (cols) SELECT cols FROM (" for the batch path.
                        sQuery = " INSERT INTO " + _sTable;
                        sQuery += " (";
                        foreach (DataColumn dc in dt3.Columns)
                        {
                            sQuery = sQuery + "`" + dc.ColumnName + "`,";
                            columnList.Add(dc);
                        }
                        sQuery = sQuery.Substring(0, sQuery.Length - 1);
                        sQuery += " ) ";
                        sSaveQuery = sQuery + " VALUES ( ";
                        sQuery += " SELECT ";
                        foreach (var dc in columnList)
                        {
                            sQuery = sQuery + "`" + dc.ColumnName + "`,";
                        }
                        sQuery = sQuery.Substring(0, sQuery.Length - 1);
                        sQuery += " FROM (";
                        bool bInsertCheck = false;
                        StringBuilder sQueryForInsert = new StringBuilder();
                        foreach (DataRow drLocal in dt3.Rows)
                        {
                            // For each row, sQueryForInsert collects the SELECT form ("value AS
                            // `col`") and sInserValue collects the VALUES form; both receive the
                            // same value for each column.
                            sQueryForInsert.Remove(0, sQueryForInsert.Length);
                            StringBuilder sInserValue = new StringBuilder(250);
                            string sKeyVal = string.Empty;
                            string sValuesQuery = string.Empty;
                            foreach (var dc in columnList)
                            {
                                // sKeyVal is filled only when _sKey names a single column. For
                                // authority_set's two-part key it stays empty, and the check below
                                // uses MultiPkArr instead.
                                if (dc.ColumnName == _sKey)
                                {
                                    sKeyVal = drLocal[dc.ColumnName].ToString();
                                }
                                // A NULL date stays NULL and a NULL number becomes 0. A NULL of
                                // any other type puts the column's own name where the value would
                                // go.
                                if (System.DBNull.Value.Equals(drLocal[dc.ColumnName]))
                                {
                                    if (dc.DataType == DateType)
                                    {
                                        m_dbOff.InsertAppendN(sQueryForInsert, "NULL");
                                        m_dbOff.InsertAppendN(sInserValue, "NULL");
                                    }
                                    else
                                    {
                                        if (NumberType.Contains(dc.DataType) == true)
                                        {
                                            m_dbOff.InsertAppendN(sQueryForInsert, "0");
                                            m_dbOff.InsertAppendN(sInserValue, "0");
                                        }
                                        else
                                        {
                                            m_dbOff.InsertAppendN(sQueryForInsert, dc.ColumnName);
                                            m_dbOff.InsertAppendN(sInserValue, dc.ColumnName);
                                        }
                                    }
                                }
                                else if (NumberType.Contains(dc.DataType) == true)
                                {
                                    m_dbOff.InsertAppendN(sQueryForInsert, drLocal[dc.ColumnName]);
                                    m_dbOff.InsertAppendN(sInserValue, drLocal[dc.ColumnName]);
                                }
                                else if (dc.DataType == StringType)
                                {
                                    m_dbOff.InsertAppendA(sQueryForInsert, drLocal[dc.ColumnName]);
                                    m_dbOff.InsertAppendA(sInserValue, drLocal[dc.ColumnName]);
                                }
                                else if (BooleanType.Contains(dc.DataType) == true)
                                {
                                    // Boolean values are read back through their text form, so
                                    // True becomes 1 and False becomes 0.
                                    if (bool.Parse(drLocal[dc.ColumnName].ToString()))
                                    {
                                        m_dbOff.InsertAppendN(sQueryForInsert, "1");
                                        m_dbOff.InsertAppendN(sInserValue, "1");
                                    }
                                    else
                                    {
                                        m_dbOff.InsertAppendN(sQueryForInsert, "0");
                                        m_dbOff.InsertAppendN(sInserValue, "0");
                                    }
                                }
                                else if (dc.DataType == DateType)
                                {
                                    // Dates go through GMod.ConvertToDateTimeString before they
                                    // are quoted, the same conversion used for watermarks.
                                    m_dbOff.InsertAppendA(sQueryForInsert, GMod.ConvertToDateTimeString(drLocal[dc.ColumnName].ToString()));
                                    m_dbOff.InsertAppendA(sInserValue, GMod.ConvertToDateTimeString(drLocal[dc.ColumnName].ToString()));
                                }
                                // The AS alias is added to every non-null value and to NULL dates
                                // and numbers. A NULL of another type is already written as the
                                // column name, so it gets no alias.
                                if (System.DBNull.Value.Equals(drLocal[dc.ColumnName]))
                                {
                                    if (dc.DataType == DateType || NumberType.Contains(dc.DataType) == true)
                                    {
                                        sQueryForInsert.Append(" AS `" + dc.ColumnName + "`");
                                    }
                                }
                                else
                                {
                                    sQueryForInsert.Append(" AS `" + dc.ColumnName + "`");
                                }
                            }
                            // Each one-row SELECT is given "TOP 1" and a source table so it yields
                            // one row: dual when the target table already has rows, db_version
                            // when it is empty. Each piece ends with " UNION" and a line break,
                            // ready for the next branch.
                            if (m_dbOff.GetRowCount(_sTable) > 0)
                            {
                                sQueryForInsert.AppendLine(" FROM dual  UNION");
                                sQueryForInsert.Insert(0, "SELECT TOP 1 ");
                            }
                            else
                            {
                                sQueryForInsert.AppendLine(" FROM db_version UNION");
                                sQueryForInsert.Insert(0, "SELECT TOP 1 ");
                            }
                            sInserValue.AppendLine(")");
                            sValuesQuery = sSaveQuery + sInserValue.ToString();
                            int iCnt = 0;

                            // The existence check counts the local rows with the same key.
                            // authority_set uses both key parts with the second one quoted; every
                            // other table uses its single key unquoted.
                            if (_sTable == "authority_set")
                            {
                                string sKeyVal1 = drLocal[MultiPkArr[0].Trim()].ToString();
                                string sKeyVal2 = drLocal[MultiPkArr[1].Trim()].ToString();
                                if (MultiPkArr.Length == 2)
                                {
                                    iCnt = m_dbOff.GetRowCount(_sTable, MultiPkArr[0] + " = " + sKeyVal1 + " AND " + MultiPkArr[1] + " = '" + SqlEscape(sKeyVal2) + "'");
                                }
                            }
                            else
                            {
                                iCnt = m_dbOff.GetRowCount(_sTable, _sKey + " = " + sKeyVal);
                            }
                            // In the per-row path only missing keys are inserted here. Rows that
                            // are already there are updated after the inserts.
                            if (bNoQueryUseInsert == true)
                            {
                                if (iCnt == 0)
                                {
                                    m_dbOff.ExecuteNonQuerySilent(sValuesQuery);
                                }
                            }
                            else
                            {
                                // Rows whose key already exists locally are dropped from the batch
                                // and updated after the inserts instead.
                                if (iCnt > 0)
                                {
                                    sQueryForInsert = new StringBuilder();
                                }
                                else
                                {
                                    // The SELECT text of a new row joins the batch, and
                                    // bInsertCheck records that the batch has at least one branch.
                                    sQuery += sQueryForInsert.ToString();
                                    sQueryForInsert = new StringBuilder();
                                    bInsertCheck = true;
                                }
                            }
                            ProgressChange("CurProcessSetValue", iProInsert);
                            iProInsert++;
                        }
                        if (bNoQueryUseInsert == false)
                        {
                            if (bInsertCheck == true)
                            {
                                // The last branch ends in " UNION" followed by CR LF. Cutting 7
                                // characters removes the 2 line-break characters and the 5 letters
                                // of UNION, and " ) " closes the "FROM (" opened above.
                                sQuery = sQuery.Substring(0, sQuery.Length - 7);
                                sQuery += " ) ";
                                m_dbOff.ExecuteNonQuerySilent(sQuery);
                            }
                        }
                        // Only rows marked Modified by the merge go to the adapter, so rows
                        // inserted above are not written a second time; the command builder
                        // derives the UPDATE from the adapter's select.
                        DB_Adapter.UpdateCommand = cb.GetUpdateCommand();
                        DB_Adapter.Update(dt3.Select(null, null, DataViewRowState.ModifiedCurrent));
                    }
                }
                else
                {
                    AutoSyncSendMsg(@"[" + _sTitle + @"] 다운로드 중...", true);

                    // The adapter writes every pending change in dt3: Added rows become INSERTs
                    // and Modified rows UPDATEs, both generated by the command builder.
                    DB_Adapter.UpdateCommand = cb.GetUpdateCommand();
                    DB_Adapter.Update(dt3);
                }

                string sUpdateMaxName = string.Empty;
                // product_m is followed by its detail table product_d, which has a watermark of
                // its own.
                if (_sTable == "product_m")
                {
                    AutoSyncSendMsg(@"[" + _sTitle + @" 상세] 다운로드 중...", true);
                    // The detail watermark name swaps the final "m'" for "d'", so
                    // 'OFF,shop,product_m' becomes 'OFF,shop,product_d'.
                    sUpdateMaxName = sLastDateName.Substring(0, sLastDateName.Length - 2) + "d'";
                    if (sFiledLastDate != string.Empty)
                    {
                        sDttime = m_dbOff.ExecuteScalar("SELECT optvalue FROM options WHERE optname = " + sUpdateMaxName, false);
                    }
                    else
                    {
                        sDttime = string.Empty;
                    }
                    sQuery = "SELECT pcode, ocode, buyprice, saleprice, baseprice, sale_charge_code, pointrate, cust_buy_code_d, hidden, data_updated, data_updater FROM product_d";
                    sQueryBe = sQuery;
                    // Unless there is both an update column and a stored detail watermark, local
                    // product_d is emptied and filled again from the rows collected below.
                    if (sFiledLastDate != string.Empty && sDttime != string.Empty)
                    {
                        sDttime = GMod.ConvertToDateTimeString(sDttime);
                        sQuery = sQuery + " WHERE " + sFiledLastDate + " >= '" + sDttime + "'";
                        sQuery = sQuery + " ORDER BY " + sFiledLastDate;
                    }
                    else
                    {
                        m_dbOff.ExecuteNonQuerySilent(" DELETE FROM product_d");
                    }
                    dt2 = new DataTable();
                    DB = (OleDbConnection)m_dbOff.GetDbConnection();
                    DB_Adapter = new OleDbDataAdapter();
                    // "WHERE 1<> 1" returns no rows, so dt2 receives only the local product_d
                    // schema and serves as an empty buffer for the rows to write.
                    sQueryBe += " WHERE 1<> 1";
                    DB_Adapter.SelectCommand = new OleDbCommand(sQueryBe, DB);
                    cb = new OleDbCommandBuilder(DB_Adapter);
                    cb.QuotePrefix = "[";
                    cb.QuoteSuffix = "]";
                    DB_Adapter.Fill(dt2);
                    // Detail rows are read from GVar.Db, the same connection OffLineSyncStart
                    // assigned to m_dbOffMysql.
                    dt3 = GVar.Db.GetDataTable(sQuery, true, false);
                    iPro = 0;

                    // Only detail rows whose pcode matches a product_m row fetched in this pass
                    // are kept, and they are added to dt2 as new rows. Example: if products 10 and
                    // 12 were fetched, only details with pcode 10 or 12 are collected.
                    foreach(DataRow drRow in dt.Rows)
                    {
                        sCheckKey = drRow["code"].ToString();
                        // pcode is compared unquoted, like the numeric keys above.
                        DataRow[] driRow = dt3.Select("pcode = " + sCheckKey);
                        if (driRow.Length > 0)
                        {
                            foreach (var drd in driRow)
                            {
                                dt2.Rows.Add(drd.ItemArray);
                            }
                        }
                        iPro++;
                    }
                    iPro = 0;
                    ProgressChange("CurProcessMax", dt2.Rows.Count);
                    ProgressChange("CurProcessSetValue", 0);
                    // Incremental detail pass: each collected row is written by hand, as an INSERT
                    // when its (pcode, ocode) pair is missing locally and as an UPDATE otherwise.
                    // Rows are written only when their product exists in local product_m.
                    if (sFiledLastDate != string.Empty)
                    {
                        if (sDttime != string.Empty)
                        {
                            List<DataColumn> columnList = new List<DataColumn>();
                            string sDetailSaveQuery = string.Empty;
                            string sDetailUpdateQuery = string.Empty;
                            string sMainCode = string.Empty;
                            string sMainOcode = string.Empty;
                            sDetailSaveQuery = " INSERT INTO product_d";
                            sDetailSaveQuery += " (";
                            foreach (DataColumn dc in dt2.Columns)
                            {
                                sDetailSaveQuery = sDetailSaveQuery + "`" + dc.ColumnName + "`,";
                                columnList.Add(dc);
                            }
                            sDetailSaveQuery = sDetailSaveQuery.Substring(0, sDetailSaveQuery.Length - 1);
                            sDetailSaveQuery += " ) ";
                            sDetailSaveQuery += " VALUES ( ";
                            sDetailUpdateQuery = "UPDATE product_d SET ";
                            foreach (DataRow drDetail in dt2.Rows)
                            {
                                // For each detail row the INSERT lists every column in order. The
                                // SET list of the UPDATE skips pcode and ocode, which go into the
                                // WHERE clause. Example: pcode 10, ocode 1 and buyprice 500 give
                                // "UPDATE product_d SET buyprice = 500, ... WHERE pcode= 10 AND
                                // ocode = 1".
                                sQuery = sDetailSaveQuery;
                                sDetailUpdateQuery = "UPDATE product_d SET ";
                                sMainCode = string.Empty;
                                sMainOcode = string.Empty;
                                foreach (var dc in columnList)
                                {
                                    if (dc.ColumnName == "pcode")
                                    {
                                        sMainCode = drDetail[dc.ColumnName].ToString();
                                    }
                                    else if (dc.ColumnName == "ocode")
                                    {
                                        sMainOcode = drDetail[dc.ColumnName].ToString();
                                    }
                                    else
                                    {
                                        // Each non-key column adds "name = " to the SET list
                                        // before its value is appended below.
                                        sDetailUpdateQuery = sDetailUpdateQuery + dc.ColumnName + " = ";
                                    }

                                    // NULL values go into both statements as the literal NULL.
                                    if (System.DBNull.Value.Equals(drDetail[dc.ColumnName]))
                                    {
                                        sQuery += "NULL";
                                        sDetailUpdateQuery = sDetailUpdateQuery + " NULL";
                                    }
                                    else if (NumberType.Contains(dc.DataType) == true)
                                    {
                                        sQuery = sQuery + drDetail[dc.ColumnName].ToString();
                                        if (dc.ColumnName != "pcode" && dc.ColumnName != "ocode")
                                        {
                                            sDetailUpdateQuery = sDetailUpdateQuery + drDetail[dc.ColumnName].ToString();
                                        }
                                    }
                                    else if (dc.DataType == StringType)
                                    {
                                        sQuery = sQuery + "'" + SqlEscape(drDetail[dc.ColumnName].ToString()) + "'";
                                        sDetailUpdateQuery = sDetailUpdateQuery + "'" + SqlEscape(drDetail[dc.ColumnName].ToString()) + "'";
                                    }
                                    else if(BooleanType.Contains(dc.DataType) == true)
                                    {
                                        if (bool.Parse(drDetail[dc.ColumnName].ToString()))
                                        {
                                            sQuery += "1";
                                            sDetailUpdateQuery += " 1";
                                        }
                                        else
                                        {
                                            sQuery += "0";
                                            sDetailUpdateQuery += " 0 ";
                                        }
                                    }
                                    else if (dc.DataType == DateType)
                                    {
                                        sQuery = sQuery + "'" + GMod.ConvertToDateTimeString(drDetail[dc.ColumnName].ToString()) + "'";
                                        sDetailUpdateQuery = sDetailUpdateQuery + "'" + GMod.ConvertToDateTimeString(drDetail[dc.ColumnName].ToString()) + "'";
                                    }

                                    sQuery += ",";
                                    if (dc.ColumnName != "pcode" && dc.ColumnName != "ocode")
                                    {
                                        sDetailUpdateQuery += ",";
                                    }
                                }

                                // The comma after the last value is replaced by the closing
                                // parenthesis.
                                sQuery = sQuery.Substring(0, sQuery.Length - 1) + ")";

                                // _sKey is "code" here, so this checks that the parent product
                                // exists in local product_m; details of products not stored
                                // locally are skipped.
                                int iCnt = m_dbOff.GetRowCount(_sTable, _sKey + " = " + sMainCode);
                                if (iCnt > 0)
                                {
                                    iCnt = m_dbOff.GetRowCount("product_d", " pcode = " + sMainCode + " AND ocode = " + sMainOcode);
                                    if (iCnt == 0)
                                    {
                                        m_dbOff.ExecuteNonQuerySilent(sQuery);
                                    }
                                    else
                                    {
                                        // Drops the comma after the last SET item before the WHERE
                                        // clause is added.
                                        sDetailUpdateQuery = sDetailUpdateQuery.Substring(0, sDetailUpdateQuery.Length - 1);
                                        sQuery = sDetailUpdateQuery + " WHERE pcode= " + sMainCode + " AND ocode = " + sMainOcode;
                                        m_dbOff.ExecuteNonQuerySilent(sQuery);
                                    }
                                }
                                ProgressChange("CurProcessSetValue", iPro);
                                iPro++;
                            }
                        }
                        else
                        {
                            // Reached when there is an update column but no stored detail
                            // watermark; product_d was emptied above, so the adapter inserts every
                            // collected row.
                            DB_Adapter.UpdateCommand = cb.GetUpdateCommand();
                            DB_Adapter.Update(dt2);
                        }
                    }
                    else
                    {
                        // On a full reload the adapter inserts every collected detail row into the
                        // emptied product_d.
                        DB_Adapter.UpdateCommand = cb.GetUpdateCommand();
                        DB_Adapter.Update(dt2);
                    }
                }

                // For a table with an update column, full or incremental, the watermark becomes
                // the largest value of that column now in the local table. It is stored by delete
                // then insert, which leaves one option row of that name.
                if (sLastDateVal != string.Empty)
                {
                    sDBMaxValue = m_dbOff.GetMaxData(_sTable, sLastDateVal);
                    m_dbOff.ExecuteNonQuerySilent(" DELETE FROM options WHERE optname = " + sLastDateName);
                    m_dbOff.ExecuteNonQuerySilent(" INSERT INTO options ( optname, optvalue ) VALUES ( " + sLastDateName + ", '" + GMod.ConvertToDateTimeString(sDBMaxValue) + "')");
                    if (_sTable == "product_m")
                    {
                        // The detail watermark is taken from local product_d using the same column
                        // name as product_m.
                        sDBMaxValue = m_dbOff.GetMaxData("product_d", sLastDateVal);
                        m_dbOff.ExecuteNonQuerySilent(" DELETE FROM options WHERE optname = " + sUpdateMaxName);
                        m_dbOff.ExecuteNonQuerySilent(" INSERT INTO options ( optname, optvalue ) VALUES ( " + sUpdateMaxName + ", '" + GMod.ConvertToDateTimeString(sDBMaxValue) + "')");
                    }
                }
                DB.Close();
                DB_Adapter.Dispose();
                cb.Dispose();
            }
            catch (System.Exception ex)
            {
                // A failure in the write phase is reported only on the console and returns 0;
                // statements already run against the file keep their effect.
                System.Console.WriteLine("OLEDB Connection FAILED: " + ex.Message);
                return 0;
            }
            // The count is of fetched source rows, not of the rows actually inserted or updated
            // locally.
            return dt.Rows.Count;
        }
        #endregion

        public bool m_bAutoSync;
        public bool m_bFinish = false;
        /// <summary>
        /// Set while Data_Download runs; a call that finds it set logs and returns instead of
        /// starting a second pass.
        /// </summary>
        public bool m_bDownLoading = false;
        public bool m_bUpLoading = false;
        /// <summary>
        /// Becomes true after the first completed download; from then on CountCheck also adds
        /// downloads to the saved daily total.
        /// </summary>
        bool bCountCheck = false;
        public bool m_bFinishOffLineSync;
        System.Timers.Timer timer;

        #region "BulkExportToAccess"
        private void BulkExportToAccess(DataTable Datatable, string dbPath, string tableNm)
        {
        }
        #endregion

        #region "테이블 정보"
        /// <summary>
        /// Settings for one table, built by GetTableInfo from one m_TargetTables row and passed
        /// field by field to Data_Download_Sub.
        /// </summary>
        class OffLineTableInfo
        {
            public string sTableName = string.Empty;
            public string sKeyName = string.Empty;
            public string sTitleName = string.Empty;
            /// <summary>
            /// Date column used for incremental fetches and for the watermark; an empty value means
            /// the table is always fetched in full.
            /// </summary>
            public string sUpdateColumnName = string.Empty;
            public string sBigo = string.Empty;
            public bool bPKeyTypeNum = false;
            public bool bAutoIncrementKey = false;
        }
        #endregion

        #region "App Init"
        /// <summary>
        /// Finds or creates the per-account local file and opens it; e.g. account "shop" uses
        /// DBS\dbOffLine_shop.mdb under the application folder. A missing file is created by
        /// copying DBS\dbOffLine_empty.mdb. If the template is missing too, the path is logged and
        /// false is returned.
        /// </summary>
        bool AppInit()
        {
            FileDir.CreateDirectoryIfNotExist(System.AppDomain.CurrentDomain.BaseDirectory + "DBS");
            sOffmdbPath = System.AppDomain.CurrentDomain.BaseDirectory + "DBS\\dbOffLine_" + GVar.Db.DbUser.Replace("_off", "") + ".mdb";

            #region "존재 하지 않으면 복사"
            if (!File.Exists(sOffmdbPath))
            {
                string sCopyDbmPath = System.AppDomain.CurrentDomain.BaseDirectory + "DBS\\dbOffLine_empty.mdb";
                if(!File.Exists(sCopyDbmPath))
                {
                    AutoSyncSendMsg("오프라인용 DB파일을 찾을 수 없습니다. " + sCopyDbmPath, true);
                    bConnectedSuccess = false;
                    return false;
                }
                // The copy runs only when the target does not exist, so an existing account file
                // is never overwritten here.
                System.IO.File.Copy(sCopyDbmPath, sOffmdbPath);
            }
            #endregion

            if (OpenOffDb() == false)
            {
                return false;
            }
            if (AppInitDb() == false)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region "OpenOffDb"
        /// <summary>
        /// Creates a new DbMDB and opens the local file with a password that is stored encrypted
        /// and decrypted with GVar.CRYPT_KEY just before use. The result sets bConnectedSuccess,
        /// which Data_Download checks before doing any work.
        /// </summary>
        private bool OpenOffDb()
        {
            if (m_dbOff != null)
            {
                m_dbOff = null;
            }

            m_dbOff = new DbMDB();
            string sDbPass = "<ENCRYPTED_DB_PASSWORD>";

            sDbPass = Crypto.DecryptAES128(sDbPass, GVar.CRYPT_KEY);
            if (m_dbOff.OpenDB(sOffmdbPath, "", "", sDbPass) == false)
            {
                AutoSyncSendMsg("오프라인 DB 연결 실패", true);
                bConnectedSuccess = false;
                return false;
            }
            bConnectedSuccess = true;
            AutoSyncSendMsg("오프라인 DB 연결 성공: " + sOffmdbPath, true);
            return true;
        }
        #endregion

        #region "AppInitDb"
        /// <summary>
        /// Sets up query error logging on m_dbOff, so it must run after OpenOffDb has created that
        /// instance; it has no path that returns false.
        /// </summary>
        bool AppInitDb()
        {
            
            SqlLogWriteType logType = SqlLogWriteType.ERROR_WITH_QUERY; // 쿼리 정보 포함하여 오류 로그 기록
            int keepDays = 3; // 로그 삭제기준 : 3일 지난 로그파일 삭제
            bool consoleWriteFlag = true; // Console 출력 여부


            m_dbOff.InitLogWriter(logType, keepDays, consoleWriteFlag);
            return true;
        }
        #endregion

        #region "DbPatch 체크"
        /// <summary>
        /// Runs AppOffDbPatch's check against the open local file and passes its result on;
        /// OffLineSyncStart stops the whole run when the result is false.
        /// </summary>
        private bool ChkDbPatchOff()
        {
            AppOffDbPatch pth = new AppOffDbPatch();
            if (pth.CheckDBpatch(m_dbOff) == false)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
