/*
 * Creates the tables of the local database that OpenDB opens from pcSdfFile, covering staff and
 * permissions, offices and storehouses, customers, products and their categories, stock counts and
 * transfers, buy and sale slips and orders, receipts and payments, price and discount rules, card
 * and bank data, and per-user settings. CreateSdfTables opens the file through DbSqlCe. For each
 * table it writes the CREATE TABLE text into one reused StringBuilder and runs it with
 * ExecuteNonQuery. For the columns listed after a table, it then passes the table, the column and
 * an index name to CreateSdfIndex. The statements run in a fixed order with no transaction of
 * their own, so the first exception stops the sequence and the method reports false. The file is
 * closed on both outcomes before the result goes back.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using MjWpfForms;
using MjLib;
using MjLib.DB;
using System.Windows.Threading;
using System.IO.Ports;
using System.Net.Sockets;
using System.Net.Security;
using OpenNETCF.Desktop.Communication;
using ICSharpCode.SharpZipLib.Zip;

namespace J3Main
{
    public partial class PdaDataSendReceiveWindow : Window
    {
        /// <summary>
        /// Returns true only when every CREATE TABLE and every CreateSdfIndex call in the body has
        /// returned without throwing, and false as soon as any of them throws. It takes no
        /// arguments and reads pcSdfFile and CUSTOMERS_TABLE_NAME from the class. The file should
        /// not already contain any of these tables, because CREATE TABLE on an existing name is an
        /// error in SQL and would end the run at that table.
        /// </summary>
        private bool CreateSdfTables()
        {
            // Starts as false and is set to true only by the assignment after the last statement,
            // so any path that leaves the try block early keeps false.
            bool bResult = false;
            // The object is built outside the try block, so an exception from the DbSqlCe
            // constructor goes straight to the caller instead of becoming a false result. Every
            // later failure is caught below, and CloseDB is still called on this object.
            DbSqlCe dbPda =  new DbSqlCe();
            
            // One try block wraps the open call and all the statements, so a failure at any table
            // skips every table after it. No rollback is issued here, so whatever ran before the
            // failure is left as ExecuteNonQuery produced it.
            try
            {
                // Passes pcSdfFile as the first argument and empty strings for the other four. If
                // this throws, control goes to the catch with no table created, and CloseDB is
                // still called on the same object afterwards.
                dbPda.OpenDB(pcSdfFile, "", "", "", "");
                
                // A single builder holds exactly one statement at a time. Each block empties it,
                // appends the column lines, and hands ToString to ExecuteNonQuery, so each call
                // sends one CREATE TABLE.
                StringBuilder sb = new StringBuilder();
                
                #region 전송정보
                // Clearing keeps the statements separate. Without it, the next CREATE TABLE would
                // be appended to the text already sent and the whole string run again as one
                // command. The builder is still empty here, so this first call does nothing but
                // matches every later block. Each fragment begins with a space and AppendLine adds
                // a line break, so tokens never run together.
                sb.Remove(0, sb.Length);
                // sendinfo keeps one row per integer code, with a text value of up to 100
                // characters and a last_send_date. Because code is the whole key, a given code can
                // be stored only once, so a writer has to update the existing row instead of
                // inserting another.
                sb.AppendLine(" CREATE TABLE sendinfo ( ");
                sb.AppendLine(" code INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" value NVARCHAR(100) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" last_send_date  DATETIME default '' NOT NULL, ");
                sb.AppendLine(" Primary Key(code) ) ");
                // Each statement runs before the next block builds its text, so tables are created
                // in the written order. Every CreateSdfIndex call sits after the CREATE of the
                // table it names, so the table already exists when the call is made.
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 사원
                sb.Remove(0, sb.Length);
                // employees is keyed by code alone. When an insert leaves them out, ocode and
                // scode become 1 and deptcode becomes 0. name, empl_no, the contact columns,
                // login_id and login_passwd are NVARCHAR columns with the widths written beside
                // them.
                sb.AppendLine(" CREATE TABLE employees(");
                sb.AppendLine(" code INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" name NVARCHAR(30) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" empl_no NVARCHAR(20)  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" ocode  INT DEFAULT 1  NOT NULL, ");
                sb.AppendLine(" scode  INT DEFAULT 1  NOT NULL, ");
                sb.AppendLine(" deptcode  INT DEFAULT 0  NOT NULL, ");
                sb.AppendLine(" addr_m   NVARCHAR(150) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" addr_d   NVARCHAR(100) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" telno NVARCHAR(20) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" hpno   NVARCHAR(20) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" hidden   INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" login_id NVARCHAR(20) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" login_passwd NVARCHAR(100) DEFAULT '' NOT NULL, ");
                // auth_group_code defaults to 0 and has the same name as the first key column of
                // authority_set, which is the column a query would match to read an employee's
                // group permissions.
                sb.AppendLine(" auth_group_code  INT          DEFAULT 0 NOT NULL, ");
                sb.AppendLine(" email   NVARCHAR(30) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // CreateSdfIndex is called once per listed column. It receives the open
                // connection, the table name, the column and an index name. For employees the
                // calls cover name, login_id, ocode, scode and deptcode, in addition to the code
                // key.
                CreateSdfIndex(dbPda, "employees", "name", "idx_employees__name");
                CreateSdfIndex(dbPda, "employees", "login_id", "idx_employees__login_id");
                CreateSdfIndex(dbPda, "employees", "ocode", "fk_employees__ocode");
                CreateSdfIndex(dbPda, "employees", "scode", "fk_employees__scode");
                CreateSdfIndex(dbPda, "employees", "deptcode", "fk_employees__deptcode");
                #endregion
                #region 옵션
                sb.Remove(0, sb.Length);
                // options is a name/value store keyed by optname of up to 40 characters, holding a
                // value of up to 100 characters. A second insert under the same optname breaks the
                // primary key and fails, so a changed option must be written with an update.
                sb.AppendLine(" CREATE TABLE options (");
                sb.AppendLine(" optname NVARCHAR(40) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" optvalue NVARCHAR(100) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" Primary Key(optname) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 권한항목
                sb.Remove(0, sb.Length);
                // authority_item uses a text code of up to 50 characters as its key, not an
                // integer. use_pda and use_android are integer flags that default to 0 when an
                // insert omits them.
                sb.AppendLine(" CREATE TABLE authority_item (");
                sb.AppendLine(" code NVARCHAR(50) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" use_pda  INT DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" use_android INT DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 권한그룹권한설정
                sb.Remove(0, sb.Length);
                // authority_set stores the permission of one group on one item. The four *_allow
                // integers (view, input, edit, delete) each default to 0 when an insert leaves
                // them out.
                sb.AppendLine(" CREATE TABLE authority_set (");
                sb.AppendLine(" auth_group_code INT DEFAULT '' NOT NULL,  ");
                sb.AppendLine(" auth_item_code NVARCHAR(50) DEFAULT '' NOT NULL,  ");
                sb.AppendLine(" view_auth_allow INT DEFAULT 0 NOT NULL, ");
                sb.AppendLine(" input_auth_allow INT DEFAULT 0 NOT NULL, ");
                sb.AppendLine(" edit_auth_allow INT  DEFAULT 0 NOT NULL, ");
                sb.AppendLine(" del_auth_allow INT DEFAULT 0 NOT NULL, ");
                // The key pairs a group with an item, so a group holds at most one row per item.
                // For example, (2, 'A') and (2, 'B') can coexist, but a second (2, 'A') is
                // rejected.
                sb.AppendLine(" Primary Key(auth_group_code, auth_item_code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // Only auth_item_code is passed to CreateSdfIndex. auth_group_code leads the
                // primary key, so lookups by group can use the key itself.
                CreateSdfIndex(dbPda, "authority_set", "auth_item_code", "fk_authority_set__auth_item_code");
                #endregion
                #region 거래처(매장)
                sb.Remove(0, sb.Length);
                // offices holds one row per integer code, with company, address, contact,
                // tax-contact and audit columns. opendate is stored as NVARCHAR(20) text, not
                // DATETIME, so any ordering or comparison on it follows string order and depends
                // on a consistent text format.
                sb.AppendLine(" CREATE TABLE offices ( ");
                sb.AppendLine(" code  INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" office_cate_code INT   NOT NULL DEFAULT '0' , ");
                sb.AppendLine(" comp_name NVARCHAR(70) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" ceo_name NVARCHAR(30) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" comp_sn NVARCHAR(14) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" sub_comp_sn NVARCHAR(4) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" zipcode NVARCHAR(7) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" addr_m  NVARCHAR(150) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" addr_d NVARCHAR(100) DEFAULT '' NOT NULL  , ");
                sb.AppendLine(" biz_status NVARCHAR(40) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" biz_item  NVARCHAR(40) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" telno1  NVARCHAR(20) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" telno2  NVARCHAR(20) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" faxno NVARCHAR(20) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" hpno NVARCHAR(20) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" opendate NVARCHAR(20) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" hidden INT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" remarks  NVARCHAR(100) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" email  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" tax_charge_name  NVARCHAR(30) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" tax_charge_hpno  NVARCHAR(20) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" tax_charge_email  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL ,");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL ,");
                // data_updated falls back to GETDATE(), so an insert that omits it gets the time
                // of that insert. A DEFAULT applies only on insert, so later updates must set
                // data_updated themselves if it is to change. Many tables below repeat this
                // column.
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL ,");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // office_cate_code is the only offices column passed to CreateSdfIndex. Every
                // other column, such as comp_name or comp_sn, is left without an index call.
                CreateSdfIndex(dbPda, "offices", "office_cate_code", "fk_offices__office_cate_code");
                #endregion
                #region 매장별창고연결
                sb.Remove(0, sb.Length);
                // office_x_storehouse links offices to storehouses by the pair (ocode, scode).
                // Office 1 can list storehouse 1 and storehouse 2, but not storehouse 1 twice.
                // When omitted, ocode defaults to 1 and scode to 0.
                sb.AppendLine(" CREATE TABLE office_x_storehouse (");
                sb.AppendLine(" ocode INT DEFAULT '1' NOT NULL, ");
                sb.AppendLine(" scode INT  NOT NULL DEFAULT '0', ");
                sb.AppendLine(" Primary Key(ocode, scode) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // scode, the second key column, gets its own index call, while lookups by ocode
                // can rely on the leading column of the primary key.
                CreateSdfIndex(dbPda, "office_x_storehouse", "scode", "fk_office_x_storehouse__scode");
                #endregion
                #region 매장별 입력가능한 품목군 등록
                sb.Remove(0, sb.Length);
                sb.AppendLine(" CREATE TABLE office_x_product_category (");
                // ocode and prod_cate_code have no DEFAULT clause and are NOT NULL, so every
                // insert into office_x_product_category must supply both. Together they form the
                // key, allowing one row per office and category.
                sb.AppendLine(" ocode INT  NOT NULL, ");
                sb.AppendLine(" prod_cate_code INT  NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key(ocode, prod_cate_code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "office_x_product_category", "prod_cate_code", "fk_office_x_product_category__scode");
                #endregion
                #region 창고
                sb.Remove(0, sb.Length);
                // storehouses has the same address, contact and audit shape as offices but no
                // category column. No CreateSdfIndex call follows it, so the code key is the only
                // index this method gives it.
                sb.AppendLine(" CREATE TABLE storehouses (");
                sb.AppendLine(" code  INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" name  NVARCHAR(70) DEFAULT '' NOT NULL,  ");
                sb.AppendLine(" zipcode  NVARCHAR(7) DEFAULT '' NOT NULL,  ");
                sb.AppendLine(" addr_m  NVARCHAR(150) DEFAULT '' NOT NULL,  ");
                sb.AppendLine(" addr_d  NVARCHAR(100) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" telno NVARCHAR(20) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" faxno  NVARCHAR(20) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" hpno  NVARCHAR(20) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" hidden INT  DEFAULT '0' NOT NULL,  ");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL,  ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 거래처
                sb.Remove(0, sb.Length);
                // customers is the widest table here. It has an integer code key, the text codes
                // code1 and code2, three category codes whose names match customer_category,
                // customer_category2 and customer_category3, two staff codes charge_code and
                // charge_code2, and price settings held in buy_price_no and sale_price_no with the
                // FLOAT rates buy_dcrate and sale_dcrate.
                sb.AppendLine(" CREATE TABLE customers ( ");
                sb.AppendLine(" code INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" code1  NVARCHAR(6) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" cust_cate_code INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" cust_cate2_code INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" cust_cate3_code INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" biztype INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" code2 NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" ocode INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" charge_code INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" charge_code2 INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" comp_name  NVARCHAR(70) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" comp_alias NVARCHAR(70) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" ceo_name NVARCHAR(30) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" comp_sn NVARCHAR(14) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" sub_comp_sn NVARCHAR(4) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" zipcode NVARCHAR(7) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" addr_m NVARCHAR(150) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" addr_d NVARCHAR(100) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" telno NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" telno2 NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" telno3 NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" telno4 NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" hpno NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" faxno NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" email NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" vattype INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" buy_price_no INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" buy_dcrate FLOAT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" sale_price_no INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" sale_dcrate FLOAT  DEFAULT '0' NOT NULL ,");
                // limit_amt, cur_recvbl and cur_arrear are FLOAT, that is, binary floating point.
                // Sums of many amounts can pick up tiny rounding differences, so comparing totals
                // from these columns for exact equality can fail even when the figures look equal.
                sb.AppendLine(" limit_amt FLOAT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" limit_amt_off_yn INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" hidden INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" tradestop_yn INT  DEFAULT '0' NOT NULL ,");
                // custshare defaults to 1, while hidden, tradestop_yn, limit_amt_off_yn and
                // new_added_data default to 0. An insert that omits custshare therefore stores 1.
                sb.AppendLine(" custshare INT  DEFAULT '1' NOT NULL ,");
                sb.AppendLine(" new_added_data INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" cur_recvbl FLOAT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" cur_arrear FLOAT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // These calls take the table name from CUSTOMERS_TABLE_NAME, while the CREATE
                // above spells customers literally. If either is changed without the other, the
                // index calls point at a different table than the one just created. The calls
                // cover the three name and number columns and every code column.
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "comp_name", "idx_customers__comp_name");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "comp_alias", "idx_customers__comp_alias");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "comp_sn", "idx_customers__comp_sn");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "cust_cate_code", "fk_customers__cust_cate_code");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "cust_cate2_code", "fk_customers__cust_cate2_code");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "cust_cate3_code", "fk_customers__cust_cate3_code");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "ocode", "fk_customers__ocode");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "charge_code", "fk_customers__charge_code");
                CreateSdfIndex(dbPda, CUSTOMERS_TABLE_NAME, "charge_code2", "fk_customers__charge_code2");
                #endregion
                #region 부서
                sb.Remove(0, sb.Length);
                // depart has its own ocode, defaulting to 0, and no CreateSdfIndex call, so only
                // its code key is indexed by this method.
                sb.AppendLine(" CREATE TABLE depart ( ");
                sb.AppendLine(" code INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" name  NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" ocode INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" hidden INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 거래처카테고리1
                sb.Remove(0, sb.Length);
                // customer_category, customer_category2 and customer_category3 share one shape: an
                // integer code key, a name of up to 50 characters and the four audit columns. None
                // of them gets an index call.
                sb.AppendLine(" CREATE TABLE customer_category ( ");
                sb.AppendLine(" code INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 거래처카테고리2
                sb.Remove(0, sb.Length);
                // This is the second customer category table, with the same columns as the first.
                // customers.cust_cate2_code carries the matching name.
                sb.AppendLine(" CREATE TABLE customer_category2 ( ");
                sb.AppendLine(" code INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 거래처카테고리3
                sb.Remove(0, sb.Length);
                // This is the third customer category table, again the same columns. Its
                // counterpart column is customers.cust_cate3_code.
                sb.AppendLine(" CREATE TABLE customer_category3 ( ");
                sb.AppendLine(" code INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key(code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 거래처별품목
                sb.Remove(0, sb.Length);
                // customer_x_product's key includes biztype, so the same customer and product may
                // appear once per biztype. For example, (5, 100, 1) and (5, 100, 2) coexist, while
                // a repeat of (5, 100, 1) is rejected.
                sb.AppendLine(" CREATE TABLE customer_x_product ( ");
                sb.AppendLine(" ccode INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" pcode INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" biztype INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key( ccode, pcode, biztype ) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "customer_x_product", "pcode", "fk_customer_x_product__pcode");
                #endregion
                #region 거래처별품목군
                sb.Remove(0, sb.Length);
                sb.AppendLine(" CREATE TABLE customer_x_product_category ( ");
                // Here the key is nidx, a plain INT without IDENTITY, so each insert has to supply
                // a distinct nidx itself. Since only nidx is unique, the same ccode,
                // prod_cate_code and biztype may appear in more than one row.
                sb.AppendLine(" nidx INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" ccode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" prod_cate_code INT  DEFAULT '' NOT NULL ,  ");
                sb.AppendLine(" biztype INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx)  ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "customer_x_product_category", "prod_cate_code", "fk_customer_x_product_category__prod_cate_code");
                #endregion
                #region 실사
                sb.Remove(0, sb.Length);
                sb.AppendLine(" CREATE TABLE stock_check ( ");
                // nidx is IDENTITY(1,1), so the database numbers the rows: the first insert gets
                // 1, the next 2, and so on. Inserts should leave nidx out of their column list.
                // The three codes have no usable value unless the insert supplies them.
                sb.AppendLine(" nidx int identity(1,1) NOT NULL, ");
                sb.AppendLine(" dealdate DATETIME default '' NOT NULL , ");
                sb.AppendLine(" pcode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" ocode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" scode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" qty FLOAT DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // stock_check has index calls for dealdate and for each of pcode, ocode and scode,
                // so each of those columns has its own index in addition to the nidx key.
                CreateSdfIndex(dbPda, "stock_check", "dealdate", "idx_stock_check__dealdate");
                CreateSdfIndex(dbPda, "stock_check", "pcode", "fk_stock_check__pcode");
                CreateSdfIndex(dbPda, "stock_check", "ocode", "fk_stock_check__ocode");
                CreateSdfIndex(dbPda, "stock_check", "scode", "fk_stock_check__scode");
                #endregion
                #region 현 재고
                sb.Remove(0, sb.Length);
                // stock_current keeps one quantity per product, office and storehouse, with no
                // identity column. For example, (10, 1, 2) and (10, 1, 3) are separate rows, but a
                // second (10, 1, 2) is rejected, so changing a quantity means updating the
                // existing row.
                sb.AppendLine(" CREATE TABLE stock_current ( ");
                sb.AppendLine(" pcode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" ocode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" scode INT DEFAULT '' NOT NULL , ");
                sb.AppendLine(" qty FLOAT DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (pcode, ocode, scode) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                // The index names passed here begin with fk_stock_edit rather than the table name.
                // They are only the names handed to CreateSdfIndex, and the table argument is
                // still stock_current.
                CreateSdfIndex(dbPda, "stock_current", "pcode", "fk_stock_edit_pcode");
                CreateSdfIndex(dbPda, "stock_current", "ocode", "fk_stock_edit_ocode");
                CreateSdfIndex(dbPda, "stock_current", "scode", "fk_stock_edit_scode");
                #endregion
                #region 창고간이동
                sb.Remove(0, sb.Length);
                // stock_move stores one row per product per transfer. ocode_o/scode_o and
                // ocode_i/scode_i hold two office-storehouse pairs, qty_box, qty_ea and qty hold
                // separate quantity figures, and dealnum is text of up to 30 characters. nidx is
                // an identity key numbered from 1.
                sb.AppendLine(" CREATE TABLE stock_move (  ");
                sb.AppendLine(" nidx int identity(1,1) NOT NULL, ");
                sb.AppendLine(" dealdate DATETIME default '' NOT NULL, ");
                sb.AppendLine(" dealnum  NVARCHAR(30) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" ocode_o INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" ocode_i INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" scode_o INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" scode_i INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" pcode INT  DEFAULT '' NOT NULL, ");
                sb.AppendLine(" qty_box FLOAT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" qty_ea FLOAT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" price  FLOAT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (nidx)) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // dealdate and each of the five code columns get their own index call, so any of
                // the two office-storehouse pairs or the product can be searched on directly.
                CreateSdfIndex(dbPda, "stock_move", "dealdate", "idx_stock_move__dealdate");
                CreateSdfIndex(dbPda, "stock_move", "ocode_o", "fk_stock_move__ocode_o");
                CreateSdfIndex(dbPda, "stock_move", "ocode_i", "fk_stock_move__ocode_i");
                CreateSdfIndex(dbPda, "stock_move", "scode_o", "fk_stock_move__scode_o");
                CreateSdfIndex(dbPda, "stock_move", "scode_i", "fk_stock_move__scode_i");
                CreateSdfIndex(dbPda, "stock_move", "pcode", "fk_stock_move__pcode");
                #endregion
                #region 창고간이동계획
                sb.Remove(0, sb.Length);
                // stock_move_plan has the columns of stock_move except dealnum, plus an ismoved
                // integer. Rows are numbered by an identity nidx starting at 1, as in stock_move.
                sb.AppendLine(" CREATE TABLE stock_move_plan (  ");
                sb.AppendLine(" nidx int identity(1,1) NOT NULL, ");
                sb.AppendLine(" dealdate DATETIME default '' NOT NULL , ");
                sb.AppendLine(" ocode_o INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" ocode_i INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" scode_o INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" scode_i INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" pcode INT  DEFAULT '' NOT NULL ,\t ");
                sb.AppendLine(" qty_box FLOAT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" qty_ea FLOAT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" price  FLOAT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" remarks  NVARCHAR(100) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" ismoved INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (nidx)) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "stock_move_plan", "dealdate", "fk_product_d_ocode");
                // As in stock_move, both office-storehouse pairs and pcode get their own index
                // call.
                CreateSdfIndex(dbPda, "stock_move_plan", "ocode_o", "fk_stock_move_plan__ocode_o");
                CreateSdfIndex(dbPda, "stock_move_plan", "ocode_i", "fk_stock_move_plan__ocode_i");
                CreateSdfIndex(dbPda, "stock_move_plan", "scode_o", "fk_stock_move_plan__scode_o");
                CreateSdfIndex(dbPda, "stock_move_plan", "scode_i", "fk_stock_move_plan__scode_i");
                CreateSdfIndex(dbPda, "stock_move_plan", "pcode", "fk_stock_move_plan__pcode");
                #endregion
                #region 품목 마스터
                sb.Remove(0, sb.Length);
                // product_m is the product master, keyed by an integer code. It also has the text
                // codes code1 (6 characters) and code2 (30 characters), three category codes, name
                // and norm of up to 100 characters each, and unit, packing, barcode and flag
                // columns.
                sb.AppendLine(" CREATE TABLE product_m ( ");
                sb.AppendLine(" code INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" code1 NVARCHAR(6) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" code2 NVARCHAR(30) DEFAULT '' NOT NULL , ");
                // prod_cate_code defaults to 3, while prod_cate_code2 and prod_cate_code3 default
                // to 0. A product inserted without a category therefore points at category code 3
                // in the first hierarchy.
                sb.AppendLine(" prod_cate_code INT DEFAULT '3' NOT NULL , ");
                sb.AppendLine(" prod_cate_code2 INT DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" prod_cate_code3 INT DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" name NVARCHAR(100) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" norm NVARCHAR(100) DEFAULT '' NOT NULL , ");
                // tax_yn defaults to 1 and set_yn to 0. packqty is an INT defaulting to 0, so a
                // pack count with a fraction cannot be stored here.
                sb.AppendLine(" tax_yn INT  DEFAULT '1' NOT NULL , ");
                sb.AppendLine(" packqty INT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" unit NVARCHAR(10) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" cust_buy_code INT  DEFAULT '' NOT NULL , ");
                sb.AppendLine(" set_yn INT  DEFAULT '0' NOT NULL, ");
                // There are three piece barcodes and three box barcodes, each up to 50 characters.
                // Each of the six receives its own index call below, so each can be searched on
                // its own.
                sb.AppendLine(" pce_bcode1 NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" pce_bcode2  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" pce_bcode3  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" box_bcode1  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" box_bcode2  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" box_bcode3  NVARCHAR(50) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" hidden INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL , ");
                sb.AppendLine(" new_added_data INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (code)) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // The index calls cover code2, the six barcode columns, cust_buy_code and the
                // three category codes. name is not among them.
                CreateSdfIndex(dbPda, "product_m", "code2", "idx_product_m__code2");
                CreateSdfIndex(dbPda, "product_m", "pce_bcode1", "idx_product_m__pce_bcode1");
                CreateSdfIndex(dbPda, "product_m", "pce_bcode2", "idx_product_m__pce_bcode2");
                CreateSdfIndex(dbPda, "product_m", "pce_bcode3", "idx_product_m__pce_bcode3");
                CreateSdfIndex(dbPda, "product_m", "box_bcode1", "idx_product_m__box_bcode1");
                CreateSdfIndex(dbPda, "product_m", "box_bcode2", "idx_product_m__box_bcode2");
                CreateSdfIndex(dbPda, "product_m", "box_bcode3", "idx_product_m__box_bcode3");
                CreateSdfIndex(dbPda, "product_m", "cust_buy_code", "fk_product_m__cust_buy_code");
                CreateSdfIndex(dbPda, "product_m", "prod_cate_code", "fk_product_m__prod_cate_code");
                CreateSdfIndex(dbPda, "product_m", "prod_cate_code2", "fk_product_m__prod_cate_code2");
                CreateSdfIndex(dbPda, "product_m", "prod_cate_code3", "fk_product_m__prod_cate_code3");
                #endregion
                #region 품목상세
                sb.Remove(0, sb.Length);
                // product_d keeps one price row per product and office: (pcode, ocode) is the key,
                // so product 10 can have rows for office 1 and office 2 but only one for each.
                // ocode defaults to 1.
                sb.AppendLine(" CREATE TABLE product_d (");
                sb.AppendLine(" pcode INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" ocode INT DEFAULT 1  NOT NULL,");
                sb.AppendLine(" buyprice FLOAT DEFAULT '0' NOT NULL,");
                // buypriceHiddenYn and hidden both default to 1 here. By contrast, hidden defaults
                // to 0 in most other tables, so a product_d row inserted without them comes out
                // hidden.
                sb.AppendLine(" buypriceHiddenYn INT DEFAULT '1' NOT NULL,");
                sb.AppendLine(" saleprice FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" baseprice FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" hidden INT DEFAULT 1  NOT NULL,");
                sb.AppendLine(" new_added_data INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (pcode, ocode) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "product_d", "ocode", "fk_product_d_ocode");
                #endregion
                #region 품목군
                sb.Remove(0, sb.Length);
                // product_category has an integer code key, a text code2 of up to 9 characters, a
                // name, and an integer lv that defaults to 0. None of the three product category
                // tables gets an index call.
                sb.AppendLine(" CREATE TABLE product_category (");
                sb.AppendLine(" code INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" code2 NVARCHAR(9) DEFAULT '' NOT NULL,");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" lv INT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (code) )  ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 품목군카테고리2
                sb.Remove(0, sb.Length);
                sb.AppendLine(" CREATE TABLE product_category2 (");
                sb.AppendLine(" code INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL ,");
                // product_category2 allows remarks of up to 1000 characters, while
                // product_category3 below allows 100. Any code copying remarks between them has to
                // respect the smaller width.
                sb.AppendLine(" remarks NVARCHAR(1000) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (code) )  ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 품목군카테고리3
                sb.Remove(0, sb.Length);
                sb.AppendLine(" CREATE TABLE product_category3 (");
                sb.AppendLine(" code INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" name NVARCHAR(50) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (code) )  ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 품목군별 할인율
                sb.Remove(0, sb.Length);
                // product_category_dc stores one FLOAT discount per customer and product category.
                // (ccode, prod_cate_code) is the key, so customer 5 can have one dc for category 3
                // and another for category 4, but not two for category 3.
                sb.AppendLine(" CREATE TABLE product_category_dc (");
                sb.AppendLine(" ccode INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" prod_cate_code INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" dc FLOAT  DEFAULT '0' NOT NULL , ");
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (ccode, prod_cate_code) )  ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "product_category_dc", "prod_cate_code", "fk_category_dc__prod_cate_code");
                #endregion
                #region 구매
                sb.Remove(0, sb.Length);
                // buy_m is the header of a purchase slip. midx is IDENTITY(1,1) and is assigned by
                // the database, while ccode and ocode have to be supplied because their defaults
                // are not usable integers.
                sb.AppendLine(" CREATE TABLE buy_m ( ");
                sb.AppendLine(" midx INT NOT NULL IDENTITY(1,1) , ");
                sb.AppendLine(" dealdate DATETIME default '' NOT NULL ,");
                // Both dealseq, an integer, and dealnum, text of up to 30 characters, are stored.
                // Nothing in this table derives one from the other, so a writer sets both.
                sb.AppendLine(" dealseq  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" dealnum NVARCHAR(30)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ccode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ocode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" input_type INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" receipt_yn INT  DEFAULT '0' NOT NULL,");
                // receipt_date is the only column of buy_m declared without NOT NULL, so it can
                // hold NULL, while every other column must always hold a value.
                sb.AppendLine(" receipt_date DATETIME DEFAULT '', ");
                sb.AppendLine(" remarks  NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (midx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // dealdate, dealnum, ccode and ocode each get an index call, in addition to the
                // midx key.
                CreateSdfIndex(dbPda, "buy_m", "dealdate", "idx_buy_m__dealdate ");
                CreateSdfIndex(dbPda, "buy_m", "dealnum", "idx_buy_m__dealnum");
                CreateSdfIndex(dbPda, "buy_m", "ccode", "fk_buy_m__ccode");
                CreateSdfIndex(dbPda, "buy_m", "ocode", "fk_buy_m__ocode");

                sb.Remove(0, sb.Length);
                // buy_d holds the lines of a purchase slip. Its midx has the same name as buy_m's
                // identity key and is not an identity here, so each line carries the header's
                // number. Lines of one slip are told apart by seq.
                sb.AppendLine(" CREATE TABLE buy_d ( ");
                sb.AppendLine(" midx  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" seq  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pcode  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pname NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pnorm NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" price FLOAT  DEFAULT '0' NOT NULL,");
                // sup_amt, vat, dc and tot_amt are stored as separate FLOAT columns. Nothing in
                // the schema computes tot_amt from the others, so whatever writes a line has to
                // keep them consistent.
                sb.AppendLine(" sup_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" vat FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" dc FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tot_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tax_type  INT  DEFAULT '1' NOT NULL,");
                sb.AppendLine(" scode  INT  DEFAULT '1' NOT NULL,");
                sb.AppendLine(" charge_code  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" gcode  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" box_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pce_qty FLOAT  DEFAULT '0' NOT NULL,");
                // cost_amt defaults to -1 here and in sale_d, while buy_d_set and sale_d_set
                // default it to 0. An omitted cost therefore reads -1 on slip lines and 0 on set
                // components.
                sb.AppendLine(" cost_amt FLOAT  DEFAULT '-1' NOT NULL,");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" taxno  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                // The key (midx, seq) lets one slip number hold many lines. For example, (7, 1)
                // and (7, 2) coexist, but inserting seq 1 again for midx 7 fails.
                sb.AppendLine(" Primary Key (midx, seq) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "buy_d", "pcode", "fk_buy_d__pcode");
                CreateSdfIndex(dbPda, "buy_d", "taxno", "fk_buy_d_taxno");

                sb.Remove(0, sb.Length);
                // buy_d_set is keyed by (midx, seq, pcode), so one purchase line can list several
                // component products, each at most once. Only data_created is kept as an audit
                // column, and no index call follows this table.
                sb.AppendLine(" CREATE TABLE buy_d_set ( ");
                sb.AppendLine(" midx INT DEFAULT '' NOT NULL ,");
                sb.AppendLine(" seq INT DEFAULT '' NOT NULL ,");
                sb.AppendLine(" pcode INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" unitqty  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" cost_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" Primary Key (midx, seq, pcode) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 구매주문
                sb.Remove(0, sb.Length);
                // buy_ord_m is the purchase order header, with an identity midx, order and
                // delivery dates, integer route and ordstate defaulting to 0, and customer, office
                // and staff codes. Its index calls cover orddate and the three codes.
                sb.AppendLine(" CREATE TABLE buy_ord_m ( ");
                sb.AppendLine(" midx INT NOT NULL IDENTITY(1,1) , ");
                sb.AppendLine(" orddate  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" deliverydate  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" route INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" ordstate INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" ccode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ocode INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" charge_code INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" input_type INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" gcode  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (midx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "buy_ord_m", "orddate", "idx_buy_ord_m__orddate ");
                CreateSdfIndex(dbPda, "buy_ord_m", "ccode", "fk_buy_ord_m__ccode");
                CreateSdfIndex(dbPda, "buy_ord_m", "ocode", "fk_buy_ord_m__ocode");
                CreateSdfIndex(dbPda, "buy_ord_m", "charge_code", "fk_buy_ord_m__charge_code");
                sb.Remove(0, sb.Length);
                // Beyond the amount columns shared with buy_d, each purchase order line has five
                // FLOAT quantity columns: out_tot_qty, delivery_qty, cancel_qty, keep_qty and
                // delay_qty. All default to 0, and the schema sets no rule linking them to qty.
                sb.AppendLine(" CREATE TABLE buy_ord_d ( ");
                sb.AppendLine(" midx  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" seq  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pcode  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pname NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pnorm NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" price FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" sup_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" vat FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" dc FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tot_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tax_type  INT  DEFAULT '1' NOT NULL,");
                sb.AppendLine(" box_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pce_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" out_tot_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" delivery_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" cancel_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" keep_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" delay_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (midx, seq) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                // pcode is the only buy_ord_d column passed to CreateSdfIndex. Lookups by order
                // number use the leading midx column of the key.
                CreateSdfIndex(dbPda, "buy_ord_d", "pcode", "fk_buy_ord_d__pcode ");
                #endregion
                #region 수금
                sb.Remove(0, sb.Length);
                // receive stores one money entry per row, keyed by an identity nidx. It holds
                // amount, dc, total, fee and point columns as FLOAT, with ocode and ccode
                // defaulting to 1.
                sb.AppendLine(" CREATE TABLE receive ( ");
                sb.AppendLine(" nidx INT NOT NULL IDENTITY(1,1), ");
                sb.AppendLine(" ocode INT DEFAULT '1' NOT NULL ,");
                // In receive, dealdate is NVARCHAR(20) text, while payment below uses DATETIME for
                // the same column name. Sorting and range filters on receive.dealdate follow
                // string order, so the stored text format decides whether dates compare correctly.
                sb.AppendLine(" dealdate NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" ccode INT DEFAULT '1' NOT NULL ,");
                sb.AppendLine(" dealtype INT DEFAULT '' NOT NULL ,");
                sb.AppendLine(" amount FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" dc FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" total FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" fee FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" savepoint FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" usepoint FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" subcode  NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" submemo  NVARCHAR(30) DEFAULT '' NOT NULL ,");
                // billnote_code, card_code, bankbook_code and expiredate have DEFAULT NULL and no
                // NOT NULL, so they may be NULL. Queries joining card_code or bankbook_code to
                // credit_card or bankbook need to allow for rows where these are empty.
                sb.AppendLine(" billnote_code NVARCHAR(20) DEFAULT NULL ,");
                sb.AppendLine(" card_code INT DEFAULT NULL ,");
                sb.AppendLine(" bankbook_code INT DEFAULT NULL ,");
                sb.AppendLine(" expiredate DATETIME DEFAULT NULL ,");
                sb.AppendLine(" charge_code INT DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" remarks  NVARCHAR(100) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" input_type INT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                // dealdate, ccode, ocode and both nullable reference codes each get an index call.
                CreateSdfIndex(dbPda, "receive", "dealdate", "idx_receive__dealdate");
                CreateSdfIndex(dbPda, "receive", "ccode", "fk_receive__ccode");
                CreateSdfIndex(dbPda, "receive", "ocode", "fk_receive__ocode");
                CreateSdfIndex(dbPda, "receive", "card_code", "fk_receive__card_code");
                CreateSdfIndex(dbPda, "receive", "bankbook_code", "fk_receive__bankbook_code");
                #endregion
                #region 지급
                sb.Remove(0, sb.Length);
                // payment has the same columns as receive, in the same order, again with an
                // identity nidx key and nullable billnote_code, card_code, bankbook_code and
                // expiredate. Its index calls mirror those on receive.
                sb.AppendLine(" CREATE TABLE payment ( ");
                sb.AppendLine(" nidx INT NOT NULL IDENTITY(1,1), ");
                sb.AppendLine(" ocode  INT DEFAULT '1' NOT NULL ,");
                // Unlike receive.dealdate, this dealdate is DATETIME, so code that handles both
                // tables has to convert one of the two representations.
                sb.AppendLine(" dealdate  DATETIME default '' NOT NULL ,");
                sb.AppendLine(" ccode INT DEFAULT '1' NOT NULL ,");
                sb.AppendLine(" dealtype  INT DEFAULT '' NOT NULL ,");
                sb.AppendLine(" amount FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" dc FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" total FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" fee FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" savepoint FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" usepoint FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" subcode  NVARCHAR(20) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" submemo  NVARCHAR(30) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" billnote_code NVARCHAR(20) DEFAULT NULL ,");
                sb.AppendLine(" card_code INT DEFAULT NULL ,");
                sb.AppendLine(" bankbook_code INT DEFAULT NULL ,");
                sb.AppendLine(" expiredate DATETIME DEFAULT NULL ,");
                sb.AppendLine(" charge_code INT DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" remarks  NVARCHAR(100) DEFAULT '' NOT NULL ,");
                sb.AppendLine(" input_type INT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "payment", "dealdate", "idx_payment__dealdate");
                CreateSdfIndex(dbPda, "payment", "ccode", "fk_payment__ccode");
                CreateSdfIndex(dbPda, "payment", "ocode", "fk_payment__ocode");
                CreateSdfIndex(dbPda, "payment", "card_code", "fk_payment__card_code");
                CreateSdfIndex(dbPda, "payment", "bankbook_code", "fk_payment__bankbook_code");
                #endregion
                #region 판매
                sb.Remove(0, sb.Length);
                // sale_m mirrors buy_m column for column: identity midx, dealdate, dealseq,
                // dealnum, customer and office codes, input and receipt flags, a nullable
                // receipt_date and the audit columns. It gets the same four index calls.
                sb.AppendLine(" CREATE TABLE sale_m ( ");
                sb.AppendLine(" midx INT NOT NULL IDENTITY(1,1) , ");
                sb.AppendLine(" dealdate DATETIME default '' NOT NULL ,");
                sb.AppendLine(" dealseq  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" dealnum NVARCHAR(30)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ccode INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" ocode INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" input_type INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" receipt_yn INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" receipt_date DATETIME DEFAULT '', ");
                sb.AppendLine(" remarks  NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (midx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "sale_m", "dealdate", "idx_sale_m__dealdate ");
                CreateSdfIndex(dbPda, "sale_m", "dealnum", "idx_sale_m__dealnum");
                CreateSdfIndex(dbPda, "sale_m", "ccode", "fk_sale_m__ccode");
                CreateSdfIndex(dbPda, "sale_m", "ocode", "fk_sale_m__ocode");

                sb.Remove(0, sb.Length);
                // sale_d holds the lines of a sale slip, keyed by (midx, seq) like buy_d. It adds
                // slip_type, an integer defaulting to 0, plus origin_midx and origin_seq, which
                // have the same shape as the key.
                sb.AppendLine(" CREATE TABLE sale_d (");
                sb.AppendLine(" midx  INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" seq  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" slip_type  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pcode  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pname   NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pnorm   NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" price  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" sup_amt  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" vat  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" dc  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tot_amt  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tax_type  INT  DEFAULT '1' NOT NULL,");
                sb.AppendLine(" scode  INT  DEFAULT '1' NOT NULL,");
                sb.AppendLine(" charge_code  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" gcode  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" box_qty   FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pce_qty   FLOAT DEFAULT '0' NOT NULL,");
                sb.AppendLine(" cost_amt   FLOAT DEFAULT '-1' NOT NULL,");
                sb.AppendLine(" remarks  NVARCHAR(100)  DEFAULT '' NOT NULL,");
                // taxno defaults to 1 in sale_d, whereas buy_d declares it with DEFAULT ''. An
                // insert that omits taxno behaves differently on the two line tables.
                sb.AppendLine(" taxno  INT  DEFAULT '1' NOT NULL,");
                // origin_midx and origin_seq repeat the shape of the (midx, seq) key, so a line
                // can store the key of another line. origin_seq defaults to 0.
                sb.AppendLine(" origin_midx  INT  DEFAULT '' NOT NULL ,");
                sb.AppendLine(" origin_seq  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (midx, seq) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "sale_d", "pcode", "fk_sale_d__pcode");
                CreateSdfIndex(dbPda, "sale_d", "scode", "fk_sale_d__scode");
                CreateSdfIndex(dbPda, "sale_d", "charge_code", "fk_sale_d__charge_code");
                CreateSdfIndex(dbPda, "sale_d", "taxno", "fk_sale_d_taxno");

                sb.Remove(0, sb.Length);
                // sale_d_set has the same columns and (midx, seq, pcode) key as buy_d_set. Unlike
                // buy_d_set, it is followed by an index call on pcode.
                sb.AppendLine(" CREATE TABLE sale_d_set ( ");
                sb.AppendLine(" midx INT DEFAULT '' NOT NULL ,");
                sb.AppendLine(" seq INT DEFAULT '' NOT NULL ,");
                sb.AppendLine(" pcode INT DEFAULT '' NOT NULL,");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" unitqty  FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" cost_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" Primary Key (midx, seq, pcode) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "sale_d_set", "pcode", "fk_sale_d_set__pcode");
                #endregion
                #region 판매주문
                sb.Remove(0, sb.Length);
                // sale_ord_m has exactly the columns of buy_ord_m, with an identity midx key and
                // index calls on orddate, ccode, ocode and charge_code.
                sb.AppendLine(" CREATE TABLE sale_ord_m ( ");
                sb.AppendLine(" midx INT NOT NULL IDENTITY(1,1) , ");
                sb.AppendLine(" orddate  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" deliverydate  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" route INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" ordstate INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" ccode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ocode INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" charge_code INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" input_type INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" gcode  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created DATETIME default '' NOT NULL,  ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL ,");
                sb.AppendLine(" Primary Key (midx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "sale_ord_m", "orddate", "idx_sale_ord_m__orddate ");
                CreateSdfIndex(dbPda, "sale_ord_m", "ccode", "fk_sale_ord_m__ccode");
                CreateSdfIndex(dbPda, "sale_ord_m", "ocode", "fk_sale_ord_m__ocode");
                CreateSdfIndex(dbPda, "sale_ord_m", "charge_code", "fk_sale_ord_m__charge_code");
                sb.Remove(0, sb.Length);
                // sale_ord_d matches buy_ord_d column for column, including the five
                // order-progress quantities. It is keyed by (midx, seq), and only pcode gets an
                // index call.
                sb.AppendLine(" CREATE TABLE sale_ord_d ( ");
                sb.AppendLine(" midx  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" seq  INT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pcode  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pname NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" pnorm NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" price FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" sup_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" vat FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" dc FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tot_amt FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" tax_type  INT  DEFAULT '1' NOT NULL,");
                sb.AppendLine(" box_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" pce_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" out_tot_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" delivery_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" cancel_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" keep_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" delay_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (midx, seq) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "sale_ord_d", "pcode", "fk_sale_ord_d__pcode ");
                #endregion
                #region 품목세트
                sb.Remove(0, sb.Length);
                // product_set lists the components of a product. Because (parent_pcode,
                // child_pcode) is the key, a child can appear once per parent whatever its
                // child_seq: (50, 10) and (50, 11) coexist, but a second (50, 10) with a different
                // child_seq is rejected.
                sb.AppendLine(" CREATE TABLE product_set ( ");
                sb.AppendLine(" parent_pcode  INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" child_pcode  INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" child_seq  INT DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" child_qty  FLOAT DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (parent_pcode, child_pcode) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "product_set", "child_pcode", "fk_product_set__child_pcode");
                #endregion
                #region 품목별 내수처
                sb.Remove(0, sb.Length);
                // product_buy links a product to customers per office, keyed by (ocode, pcode,
                // ccode). Product 10 in office 1 can list customers 5 and 6, each once. ocode
                // defaults to 1.
                sb.AppendLine(" CREATE TABLE product_buy ( ");
                sb.AppendLine(" ocode  INT DEFAULT 1 NOT NULL, ");
                sb.AppendLine(" pcode  INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" ccode  INT DEFAULT '' NOT NULL, ");
                // main_yn is an integer defaulting to 0. The schema does not limit how many rows
                // for one office and product may hold a non-zero value.
                sb.AppendLine(" main_yn  INT DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (ocode, pcode, ccode) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "product_buy", "pcode", "idx_product_buy__pcode");
                CreateSdfIndex(dbPda, "product_buy", "ccode", "idx_product_buy__ccode");
                #endregion
                #region 품목별 로케이션
                sb.Remove(0, sb.Length);
                // product_loadplace stores a location text of up to 50 characters per office,
                // product and storehouse, keyed by (ocode, pcode, scode). pcode and scode each get
                // an index call.
                sb.AppendLine(" CREATE TABLE product_loadplace ( ");
                sb.AppendLine(" ocode  INT DEFAULT 1 NOT NULL, ");
                sb.AppendLine(" pcode  INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" scode  INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" loadplace NVARCHAR(50) DEFAULT '' NOT NULL, ");
                // min_optimum_qty and max_optimum_qty are FLOAT and default to 0. No constraint
                // here keeps min at or below max.
                sb.AppendLine(" min_optimum_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" max_optimum_qty FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (ocode, pcode, scode) )");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "product_loadplace", "pcode", "idx_product_loadplace__pcode");
                CreateSdfIndex(dbPda, "product_loadplace", "scode", "idx_product_loadplace__scode");
                #endregion
                #region 특별할인품목
                sb.Remove(0, sb.Length);
                // special_dc stores a FLOAT discount per product, biztype and customer between
                // start_date and end_date. Only nidx is unique, and it is not IDENTITY, so
                // overlapping date ranges for the same product and customer are not prevented by
                // the schema.
                sb.AppendLine(" CREATE TABLE special_dc ( ");
                sb.AppendLine(" nidx  INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" pcode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" biztype INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ccode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" dc FLOAT  DEFAULT '0' NOT NULL,");
                sb.AppendLine(" start_date  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" end_date  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "special_dc", "pcode", "fk_special_dc__pcode ");
                #endregion
                #region 특별가격품목
                sb.Remove(0, sb.Length);
                // special_price follows special_dc but stores a FLOAT price instead of a discount,
                // and it has no audit columns. Both pcode and ccode get index calls.
                sb.AppendLine(" CREATE TABLE special_price ( ");
                sb.AppendLine(" nidx   INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" pcode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" ccode INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" biztype INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" price FLOAT DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" start_date DATETIME default '' NOT NULL , ");
                sb.AppendLine(" end_date DATETIME default '' NOT NULL , ");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" Primary Key (nidx)) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                CreateSdfIndex(dbPda, "special_price", "pcode", "fk_special_price__pcode ");
                CreateSdfIndex(dbPda, "special_price", "ccode", "fk_special_price__ccode ");
                #endregion
                #region 코드사전
                sb.Remove(0, sb.Length);
                // code_dictionary is keyed by (cate_code, code), so code values restart in each
                // category. For example, (1, 1) and (2, 1) are different entries.
                sb.AppendLine(" CREATE TABLE code_dictionary ( ");
                sb.AppendLine(" cate_code  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" code  INT  DEFAULT '' NOT NULL,");
                sb.AppendLine(" name NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" remarks NVARCHAR(100)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" Primary Key (cate_code, code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 품목합산단가
                sb.Remove(0, sb.Length);
                // Only nidx is unique, and it is not IDENTITY, so several rows may share ocode,
                // biztype and pcode and be told apart by seq. The caller supplies each nidx.
                sb.AppendLine(" CREATE TABLE multi_price ( ");//품목합산단가(세트성단가)
                sb.AppendLine(" nidx INT DEFAULT '' NOT NULL, ");//일련PK
                sb.AppendLine(" ocode INT DEFAULT '1' NOT NULL, ");//매장코드FK *-1(1:1)
                sb.AppendLine(" biztype INT DEFAULT '' NOT NULL, ");//업태코드
                sb.AppendLine(" pcode INT DEFAULT '' NOT NULL, ");//상품코드FK
                sb.AppendLine(" seq INT DEFAULT '0' NOT NULL, ");//합산시퀀스
                sb.AppendLine(" price FLOAT  DEFAULT '0' NOT NULL, ");//단가
                sb.AppendLine(" price_type INT DEFAULT '0' NOT NULL, ");//구분 0:VAT포함  1:VAT별도
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL, ");//비고
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL, ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx)) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                // multi_price gets index calls on pcode and ocode, so price rows can be searched
                // by product or by office.
                CreateSdfIndex(dbPda, "multi_price", "pcode", "fk_multi_price__pcode");
                CreateSdfIndex(dbPda, "multi_price", "ocode", "fk_multi_price__ocode");
                #endregion
                #region 이벤트가격정책
                sb.Remove(0, sb.Length);
                // event_price is the only table in this method whose dates are declared NULL, so
                // start_date and end_date may be absent. e_base_price is an INT and e_price a
                // FLOAT, and nidx is supplied by the caller.
                sb.AppendLine(" CREATE TABLE event_price ( ");//이벤트 가격정책
                sb.AppendLine(" nidx INT DEFAULT '' NOT NULL, ");//일련PK
                sb.AppendLine(" ocode INT DEFAULT '1' NOT NULL, ");//매장코드FK *-1(1:1)
                sb.AppendLine(" name NVARCHAR(100) DEFAULT '' NOT NULL, ");//가격정책명
                sb.AppendLine(" start_date  DATETIME default '' NULL, ");//이벤트시작일자
                sb.AppendLine(" end_date  DATETIME default '' NULL, ");//이벤트종료일자
                sb.AppendLine(" e_base_price INT DEFAULT '0' NOT NULL, ");//기초단가
                sb.AppendLine(" e_type INT DEFAULT '0' NOT NULL, ");//구분 0:할인율%  1:단가
                sb.AppendLine(" e_price FLOAT  DEFAULT '0' NOT NULL, ");//이벤트가격
                sb.AppendLine(" remarks NVARCHAR(100) DEFAULT '' NOT NULL, ");//비고
                sb.AppendLine(" hidden INT DEFAULT '0' NOT NULL, ");//숨김여부
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL, ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx)) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 이벤트가격정책거래처
                sb.Remove(0, sb.Length);
                // event_x_customer lists the customers of a price event by (nidx, ccode), using
                // the same column name as event_price's key. Each customer appears at most once
                // per event.
                sb.AppendLine(" CREATE TABLE event_x_customer ( ");//이벤트 가격정책 거래처
                sb.AppendLine(" nidx INT DEFAULT '' NOT NULL, ");//일련PK
                sb.AppendLine(" ccode INT DEFAULT '' NOT NULL, ");//거래처코드FK
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL, ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx, ccode)) ");//*1(1:N)
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 이벤트가격정책이품목
                sb.Remove(0, sb.Length);
                // event_x_product gives each product an event price under (nidx, pcode). One event
                // can list many products, each once. pcode defaults to 1.
                sb.AppendLine(" CREATE TABLE event_x_product ( ");//이벤트 가격정책 이 품목
                sb.AppendLine(" nidx INT DEFAULT '' NOT NULL, ");//일련PK
                sb.AppendLine(" pcode INT DEFAULT '1' NOT NULL, ");//상품코드FK
                sb.AppendLine(" price FLOAT  DEFAULT '0' NOT NULL, ");//이벤트단가
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL, ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx, pcode)) ");//*1(1:N)
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 단말기에 저장된 카드전표
                sb.Remove(0, sb.Length);
                // pdacard keys rows by an identity code numbered from 1. The approval date,
                // approval number, instalment, card number and the device and user fields are all
                // stored as fixed-width NVARCHAR text, and the amount is stored as FLOAT.
                sb.AppendLine(" CREATE TABLE pdacard( ");//단말기에 저장된 카드전표
                sb.AppendLine(" code        INT         NOT NULL identity(1,1) , ");
                sb.AppendLine(" accepttype  INT DEFAULT 0 NOT NULL, ");
                sb.AppendLine(" appdate     NVARCHAR(16)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" appno       NVARCHAR(10)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" appamount   FLOAT          DEFAULT 0   NOT NULL, ");
                sb.AppendLine(" install     NVARCHAR(2)    DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" cardno      NVARCHAR(30)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" affno       NVARCHAR(4)    DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" cardkind    NVARCHAR(30)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" cardoffname NVARCHAR(30)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" deviceno    NVARCHAR(10)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" usercode    NVARCHAR(2)    DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" username    NVARCHAR(30)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" data_created  DATETIME default '' NOT NULL , ");
                sb.AppendLine(" data_creator  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated  DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater  INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (code) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 유저 설정목록
                sb.Remove(0, sb.Length);
                // user_config stores settings per employee, menu and key. (user_code, menu_name,
                // config_key) is the key, so a given key can hold one value per user and menu, and
                // changing it means updating that row.
                sb.AppendLine(" CREATE TABLE user_config( ");
                //사원코드
                //메뉴명
                //설정키
                //설정값

                sb.AppendLine(" user_code   INT DEFAULT '' NOT NULL, ");
                sb.AppendLine(" menu_name   NVARCHAR(100)   DEFAULT ''  NOT NULL, ");
                sb.AppendLine(" config_key  NVARCHAR(100)   DEFAULT ''  NOT NULL, ");
                // config_val is NTEXT, so its length is not bounded by a declared width, unlike
                // the NVARCHAR columns elsewhere. It is not part of the key.
                sb.AppendLine(" config_val  NTEXT   DEFAULT ''   NOT NULL, ");
                sb.AppendLine(" Primary Key (user_code, menu_name, config_key) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 신용카드정보
                sb.Remove(0, sb.Length);
                // credit_card stores card settings per office, with a caller-supplied nidx key.
                // fee is a FLOAT rate and setday an integer day count, both defaulting to 0.
                // receive.card_code and payment.card_code carry the matching name.
                sb.AppendLine(" CREATE TABLE credit_card( ");
                sb.AppendLine(" nidx          INT           DEFAULT '' NOT NULL, ");//일련PK
                sb.AppendLine(" ocode         INT           DEFAULT '1' NOT NULL, ");//매장코드
                sb.AppendLine(" biztype       INT           DEFAULT '' NOT NULL ,");//업태코드[유류, 일반]
                sb.AppendLine(" name          NVARCHAR(50)  DEFAULT '' NOT NULL,");//카드명
                sb.AppendLine(" cardnumber    NVARCHAR(30)  DEFAULT '' NOT NULL,");//카드번호
                sb.AppendLine(" fee           FLOAT         DEFAULT '0' NOT NULL, ");//수수료율
                sb.AppendLine(" setday        INT           DEFAULT '0' NOT NULL, ");//최대처리기한(단위:")
                sb.AppendLine(" hidden        INT           DEFAULT '0' NOT NULL, ");//숨김여부
                sb.AppendLine(" remarks       NVARCHAR(100) DEFAULT '' NOT NULL,");//비고
                sb.AppendLine(" data_created DATETIME DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion
                #region 통장정보
                sb.Remove(0, sb.Length);
                // bankbook stores bank account rows per office with a caller-supplied nidx key.
                // The bank code is 3 characters and the account number up to 20, and
                // receive.bankbook_code and payment.bankbook_code carry the matching name.
                sb.AppendLine(" CREATE TABLE bankbook( ");
                sb.AppendLine(" nidx          INT           DEFAULT '' NOT NULL, ");//일련PK
                sb.AppendLine(" ocode         INT           DEFAULT '1' NOT NULL, ");//매장코드
                sb.AppendLine(" bankcode      NVARCHAR(3)   DEFAULT '' NOT NULL ,");
                sb.AppendLine(" name          NVARCHAR(50)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" acntnumber    NVARCHAR(20)  DEFAULT '' NOT NULL,");
                sb.AppendLine(" accountholder NVARCHAR(100) DEFAULT '' NOT NULL, ");
                sb.AppendLine(" hidden        INT           DEFAULT '0' NOT NULL, ");//숨김여부
                sb.AppendLine(" remarks       NVARCHAR(100) DEFAULT '' NOT NULL,");//비고
                sb.AppendLine(" data_created DATETIME DEFAULT '' NOT NULL , ");
                sb.AppendLine(" data_creator INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" data_updated DATETIME DEFAULT GETDATE() NOT NULL, ");
                sb.AppendLine(" data_updater INT  DEFAULT '0' NOT NULL, ");
                sb.AppendLine(" Primary Key (nidx) ) ");
                dbPda.ExecuteNonQuery(sb.ToString());
                #endregion

                // This line is reached only after the bankbook statement has returned, which means
                // every earlier statement and index call also returned without throwing.
                bResult = true;

            }
            catch
            {
                // The catch takes every exception type and keeps no details, so the caller learns
                // only that some step failed, not which table or index it was.
                bResult = false;
            }

            // Runs on both paths, after success and after a caught failure, so the file is closed
            // before the result is returned. An exception thrown here is outside the try block and
            // reaches the caller.
            dbPda.CloseDB(true);
            // true means every table in this method was created. false means the sequence stopped
            // at some step, possibly leaving some of the earlier tables in the file.
            return bResult;
        }
    }
}
