/*
 * Copies master data from the main database, read through GVar.Db, into the local sdf file that
 * sdfDB opens, one table after another. InsertSdfData first writes two sendinfo rows stamped with
 * the current time. Then, for each source table in turn, it builds a SELECT in sb, reads the rows
 * into dt, builds one INSERT per row from a fixed column list plus the values collected in sbII,
 * and sends it through sdfDB. Check boxes and radio buttons on the window, plus a category list
 * read from GVar.ConfigPC, narrow several of the SELECTs. AddLog reports progress for each table,
 * and a null read closes the file and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MjLib;
using OpenNETCF.Desktop.Communication;
using MjLib.DB;
using System.Net.Sockets;

namespace J3Main
{
    /// <summary>
    /// PdaDataSendReceiveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PdaDataSendReceiveWindow : Window
    {
        /// <summary>
        /// Runs its steps in a fixed order: sendinfo, users, options, authority tables, offices,
        /// departments, office links, storehouses, customers and their categories, then product,
        /// stock, price, event, user config, card and account tables. The order matters through
        /// pclsString, which is computed just before step [13]; the later steps that filter by
        /// category read it, and the customer steps before it do not. Every step reuses the same
        /// builders sb and sbII and the variables dt and cntII, so each step resets them before
        /// use, and a new step must do the same.
        /// </summary>
        private void InsertSdfData()
        {
            string sql;
            // sdfDB is the writing side of the copy: every INSERT below goes through it, while
            // every read goes through GVar.Db.GetDataTable. Keeping the two connections apart is
            // what lets the method read one table and write another in the same loop.
            var sdfDB = new DbSqlCe();

            // Opens the file whose path is held in pcSdfFile, passing the remaining four arguments
            // as empty strings. No table is created in this method, so each target table named in
            // the INSERT statements must already exist in that file for the statements to succeed.
            sdfDB.OpenDB(pcSdfFile, "", "","","");

            // sb holds the SELECT text for the current step. Each step empties it with Remove(0,
            // sb.Length) before building its query; without that, the previous query would stay at
            // the front and the two would be joined into one unusable statement.
            var sb = new StringBuilder();

            // [1] sendInfo

            sb.Remove(0, sb.Length);
            // sendinfo receives two rows per run: code 1 carrying only last_send_date, and code 2
            // that also stores the value '002'. Each timestamp is taken from the local clock with
            // the format yyyy-MM-dd HH:mm:ss. The two DateTime.Now calls are separate, so the rows
            // can differ by a second if the clock ticks between them. Both rows are written before
            // any read, so they stay in the file even when the very first read fails.
            sb.AppendLine(" INSERT INTO sendinfo (code, last_send_date) ");
            sb.AppendLine(" VALUES (1,  '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' ) ");

            sdfDB.ExecuteNonQuery(sb.ToString());

            sb.Remove(0, sb.Length);
            sb.AppendLine(" INSERT INTO sendinfo (code, value, last_send_date ) ");
            sb.AppendLine(" VALUES ( 2, '002', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' ) ");

            sdfDB.ExecuteNonQuery(sb.ToString());


            // [2] employees = 사용자 ==================
            sb.Remove(0, sb.Length);
            // IIF maps hidden to exactly 0 or 1 on the server before the value reaches the device:
            // 0 stays 0, and any other stored value, for example -1 or 2, becomes 1.
            // GMod.ConvertToInt further down then receives only those two forms for this column.
            sb.AppendLine(" SELECT   code, name, ocode, scode, deptcode, addr_m, addr_d, telno, hpno, ");
            sb.AppendLine(" IIF(hidden = 0, 0, 1) AS hidden,");
            sb.AppendLine(" login_id, login_passwd, auth_group_code, email");
            sb.AppendLine(" FROM employees  ");

            // The second argument to GetDataTable is true in every read of this method. A null
            // return is treated as a failed read and stops the run; an empty table is not a
            // failure, it just makes the loop below run zero times and logs a count of 0.
            var dt = GVar.Db.GetDataTable(sb.ToString(), true);
            // If this first read fails, only the two sendinfo rows have been written and no
            // progress message has been logged yet; the file is closed before returning.
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            // AddLog is called once before each loop and twice after it, giving one start line,
            // one count line and one blank separator per table. Every step below follows the same
            // pattern, so the log reads as a list of tables with their row counts.
            AddLog("사용자 데이터 생성중...");

            // cntII counts the INSERT statements sent for the current table. It is declared once
            // here and reset to 0 at the start of every later step, so each logged figure covers a
            // single table only.
            var cntII = 0;

            // sbII collects the VALUES part of one INSERT. It is cleared at the top of each loop
            // pass; without that, the values of earlier rows would pile up inside the parentheses
            // of the next statement and its value count would no longer match the column list.
            var sbII = new StringBuilder();

            // One pass per source row, in the order the DataTable holds them. With three employee
            // rows the loop sends three INSERT statements and the count line later shows 3.
            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                // Each cell is read through ToString first. Numeric columns then go through
                // GMod.ConvertToInt or GMod.ConvertToDouble and date columns through
                // GMod.ConvertToDateTimeString, while text columns keep the ToString result. A
                // database null in a text column therefore arrives as an empty string, since
                // DBNull.ToString returns String.Empty.
                var ncode = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var scode = GMod.ConvertToInt(dt.Rows[ix]["scode"].ToString());
                var deptcode = GMod.ConvertToInt(dt.Rows[ix]["deptcode"].ToString());
                var addr_m = dt.Rows[ix]["addr_m"].ToString();
                var addr_d = dt.Rows[ix]["addr_d"].ToString();
                var telno = dt.Rows[ix]["telno"].ToString();
                var hpno = dt.Rows[ix]["hpno"].ToString();
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var login_id = dt.Rows[ix]["login_id"].ToString();
                var login_passwd = dt.Rows[ix]["login_passwd"].ToString();
                var auth_group_code = GMod.ConvertToInt(dt.Rows[ix]["auth_group_code"].ToString());
                var email = dt.Rows[ix]["email"].ToString();

                // The column list in this INSERT text and the sequence of InsertAppend calls below
                // must stay in step: the n-th call supplies the value for the n-th listed column,
                // here fourteen of each. Adding or moving a column means changing both places at
                // the same position, in this step and in every step below that is built the same
                // way.
                sql = "INSERT INTO employees (code, name, ocode, scode, deptcode, addr_m, addr_d, telno, hpno, hidden, login_id, login_passwd, auth_group_code, email ) VALUES (";

                // InsertAppendN is called with numeric values and InsertAppendA with text and
                // date-string values, throughout this method. When a column is added, pick the
                // helper by the kind of value it carries, following the existing columns of that
                // kind.
                GVar.Db.InsertAppendN(sbII, ncode);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, scode);
                GVar.Db.InsertAppendN(sbII, deptcode);
                GVar.Db.InsertAppendA(sbII, addr_m);
                GVar.Db.InsertAppendA(sbII, addr_d);
                GVar.Db.InsertAppendA(sbII, telno);
                GVar.Db.InsertAppendA(sbII, hpno);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, login_id);
                GVar.Db.InsertAppendA(sbII, login_passwd);
                GVar.Db.InsertAppendN(sbII, auth_group_code);
                GVar.Db.InsertAppendA(sbII, email);
                // The closing parenthesis ends the VALUES list. The opening one is already at the
                // end of sql, so the finished text is the column list, then VALUES (, then the
                // appended values, then ).
                sbII.Append(")");
                sql += sbII.ToString();

                // One ExecuteNonQuery call per source row. cntII is incremented after each call,
                // so it counts statements sent, one per row read from the server.
                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            // The count line embeds cntII for this table only, because the counter was reset
            // before the loop.
            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [2-1] environment = 환경설정 ==================
            sb.Remove(0, sb.Length);
            // All option rows are copied with no filter. Both columns pass through ToString and
            // InsertAppendA, so option values reach the device as text even where they look
            // numeric.
            sb.AppendLine(" SELECT   optname, optvalue");
            sb.AppendLine("  FROM options  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("환경설정 데이터 생성중...");

            cntII = 0;

            // The same loop shape as the employee step, with two text values per row instead of
            // fourteen mixed ones.
            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var optname = dt.Rows[ix]["optname"].ToString();
                var optvalue = dt.Rows[ix]["optvalue"].ToString();

                sql = "INSERT INTO options (  optname, optvalue ) VALUES (";

                GVar.Db.InsertAppendA(sbII, optname);
                GVar.Db.InsertAppendA(sbII, optvalue);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");
            

            // [3] auth_item = 권한항목 ==================
            sb.Remove(0, sb.Length);
            sb.AppendLine(" SELECT  code, name,  ");
            // Both flags are normalised to 0 or 1 with IIF, as for employees. Because of the WHERE
            // clause use_pda is 1 in every row returned, so the device copy holds 1 in that column
            // for each item, while use_android may be either 0 or 1.
            sb.AppendLine(" IIF(use_pda = 0, 0, 1) AS use_pda, IIF(use_android = 0, 0, 1) AS use_android ");
            sb.AppendLine(" FROM authority_item ");
            sb.AppendLine(" WHERE use_pda = 1 ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("권한 항목 데이터 생성중...");
            
            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                // code is kept as text and written with InsertAppendA, unlike the integer codes of
                // most other tables; auth_item_code in step [4] is handled as text in the same
                // way.
                var code = dt.Rows[ix]["code"].ToString();
                var name = dt.Rows[ix]["name"].ToString();
                var use_pda = GMod.ConvertToInt(dt.Rows[ix]["use_pda"].ToString());
                var use_android = GMod.ConvertToInt(dt.Rows[ix]["use_android"].ToString());

                sql = "INSERT INTO authority_item ( code, name, use_pda, use_android ) VALUES (";

                GVar.Db.InsertAppendA(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendN(sbII, use_pda);
                GVar.Db.InsertAppendN(sbII, use_android);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [4] authority = 권한설정 ==================
            sb.Remove(0, sb.Length);
            // authority_set is copied in full. It is not limited to the items sent in step [3], so
            // some rows may name items whose use_pda is not 1 and which therefore have no
            // authority_item row on the device.
            sb.AppendLine(" SELECT  auth_group_code, auth_item_code, view_auth_allow, input_auth_allow, edit_auth_allow, del_auth_allow ");
            sb.AppendLine("  FROM authority_set  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("권한 설정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                // The group code is converted to an integer while the item code stays text,
                // matching how step [2] writes auth_group_code and step [3] writes code. The four
                // allow flags are read as stored, without the IIF mapping used for hidden in step
                // [2].
                var auth_group_code = GMod.ConvertToInt(dt.Rows[ix]["auth_group_code"].ToString());
                var auth_item_code = dt.Rows[ix]["auth_item_code"].ToString();
                var view_auth_allow = GMod.ConvertToInt(dt.Rows[ix]["view_auth_allow"].ToString());
                var input_auth_allow = GMod.ConvertToInt(dt.Rows[ix]["input_auth_allow"].ToString());
                var edit_auth_allow = GMod.ConvertToInt(dt.Rows[ix]["edit_auth_allow"].ToString());
                var del_auth_allow = GMod.ConvertToInt(dt.Rows[ix]["del_auth_allow"].ToString());

                sql = "INSERT INTO authority_set (  auth_group_code, auth_item_code, view_auth_allow, input_auth_allow, edit_auth_allow, del_auth_allow  ) VALUES (";

                GVar.Db.InsertAppendN(sbII, auth_group_code);
                GVar.Db.InsertAppendA(sbII, auth_item_code);
                GVar.Db.InsertAppendN(sbII, view_auth_allow);
                GVar.Db.InsertAppendN(sbII, input_auth_allow);
                GVar.Db.InsertAppendN(sbII, edit_auth_allow);
                GVar.Db.InsertAppendN(sbII, del_auth_allow);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [5] offices = 사업장 ==================
            sb.Remove(0, sb.Length);
            // Every office is copied, not only the login user's office. hidden is read as stored,
            // without IIF, so whatever number the server holds is passed on unchanged.
            sb.AppendLine(" SELECT  code, office_cate_code, comp_name, ceo_name, comp_sn, sub_comp_sn, zipcode, addr_m, addr_d, biz_status, biz_item, ");
            sb.AppendLine(" telno1, telno2, faxno, hpno, opendate, hidden, remarks, email, tax_charge_name, tax_charge_hpno, tax_charge_email, ");
            sb.AppendLine(" data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM offices  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("사업장 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var office_cate_code = GMod.ConvertToInt(dt.Rows[ix]["office_cate_code"].ToString());
                var comp_name = dt.Rows[ix]["comp_name"].ToString();
                var ceo_name = dt.Rows[ix]["ceo_name"].ToString();
                var comp_sn = dt.Rows[ix]["comp_sn"].ToString();
                var sub_comp_sn = dt.Rows[ix]["sub_comp_sn"].ToString();
                var zipcode = dt.Rows[ix]["zipcode"].ToString();
                var addr_m = dt.Rows[ix]["addr_m"].ToString();
                var addr_d = dt.Rows[ix]["addr_d"].ToString();
                var biz_status = dt.Rows[ix]["biz_status"].ToString();
                var biz_item = dt.Rows[ix]["biz_item"].ToString();
                var telno1 = dt.Rows[ix]["telno1"].ToString();
                var telno2 = dt.Rows[ix]["telno2"].ToString();
                var faxno = dt.Rows[ix]["faxno"].ToString();
                var hpno = dt.Rows[ix]["hpno"].ToString();
                // opendate, data_created and data_updated are turned into strings by
                // GMod.ConvertToDateTimeString and then written with InsertAppendA, so dates
                // travel to the device as text values rather than as date objects.
                var opendate = GMod.ConvertToDateTimeString(dt.Rows[ix]["opendate"].ToString());
                // hidden is converted with Convert.ToInt16 on the raw cell, not with
                // GMod.ConvertToInt on its text. Convert.ToInt16 throws InvalidCastException when
                // the cell holds DBNull and nothing in this method catches it, so this column must
                // be non-null in every office row for the step to complete.
                var hidden = Convert.ToInt16(dt.Rows[ix]["hidden"]);
                var remarks = dt.Rows[ix]["remarks"].ToString();
                var email = dt.Rows[ix]["email"].ToString();
                var tax_charge_name = dt.Rows[ix]["tax_charge_name"].ToString();
                var tax_charge_hpno = dt.Rows[ix]["tax_charge_hpno"].ToString();
                var tax_charge_email = dt.Rows[ix]["tax_charge_email"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                // The column list is built from four string pieces; the spaces and commas at the
                // edges of each piece keep the names apart once they are joined. The twenty-six
                // columns listed here line up one for one with the twenty-six InsertAppend calls
                // below.
                sql = " INSERT INTO offices (   code, office_cate_code, comp_name, ceo_name, comp_sn, sub_comp_sn, zipcode, addr_m, addr_d, biz_status, biz_item,  ";
                sql += " telno1, telno2, faxno, hpno, opendate, hidden, remarks, email, tax_charge_name, tax_charge_hpno, tax_charge_email,";
                sql += " data_created, data_creator, data_updated, data_updater ";
                sql += ") VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendN(sbII, office_cate_code);
                GVar.Db.InsertAppendA(sbII, comp_name);
                GVar.Db.InsertAppendA(sbII, ceo_name);
                GVar.Db.InsertAppendA(sbII, comp_sn);
                GVar.Db.InsertAppendA(sbII, sub_comp_sn);
                GVar.Db.InsertAppendA(sbII, zipcode);
                GVar.Db.InsertAppendA(sbII, addr_m);
                GVar.Db.InsertAppendA(sbII, addr_d);
                GVar.Db.InsertAppendA(sbII, biz_status);
                GVar.Db.InsertAppendA(sbII, biz_item);
                GVar.Db.InsertAppendA(sbII, telno1);
                GVar.Db.InsertAppendA(sbII, telno2);
                GVar.Db.InsertAppendA(sbII, faxno);
                GVar.Db.InsertAppendA(sbII, hpno);
                GVar.Db.InsertAppendA(sbII, opendate);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, email);
                GVar.Db.InsertAppendA(sbII, tax_charge_name);
                GVar.Db.InsertAppendA(sbII, tax_charge_hpno);
                GVar.Db.InsertAppendA(sbII, tax_charge_email);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [6] depart = 부서 ==================
            sb.Remove(0, sb.Length);
            // Departments are copied in full. hidden is read as stored, as for offices, but here
            // it goes through GMod.ConvertToInt on its text, so a null cell does not raise an
            // exception as Convert.ToInt16 does in step [5].
            sb.AppendLine(" SELECT  code, name, ocode, hidden, remarks, ");
            sb.AppendLine(" data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM depart  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            // As in the steps above, a null result from the server read ends the whole copy. The
            // device file is closed and the method returns, so tables filled by earlier steps keep
            // their rows and all later tables receive nothing from this run.
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("부서 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = " INSERT INTO depart (code, name, ocode, hidden, remarks, ";
                sql += " data_created, data_creator, data_updated, data_updater ";
                sql += ") VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [7] office_x_storehouse = 사업장별 창고 지정 데이터 ==================
            sb.Remove(0, sb.Length);
            // The link between offices and storehouses is copied in full. Both columns are integer
            // codes, so each INSERT carries just two numeric values.
            sb.AppendLine(" SELECT ocode, scode ");
            sb.AppendLine(" FROM office_x_storehouse ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("사업장별 창고 지정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var scode = GMod.ConvertToInt(dt.Rows[ix]["scode"].ToString());
               
                sql = "INSERT INTO office_x_storehouse ( ocode, scode ) VALUES (";

                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, scode);
               
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [7-2] office_x_product_category = 사업장별 상품 소분류 지정 데이터 ==================
            sb.Remove(0, sb.Length);
            // Same shape as the previous step, linking office codes to product category codes. It
            // is not narrowed by pclsString, which is only computed later in the method.
            sb.AppendLine(" SELECT ocode, prod_cate_code ");
            sb.AppendLine(" FROM office_x_product_category ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("사업장별 상품 소분류 지정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var prod_cate_code = GMod.ConvertToInt(dt.Rows[ix]["prod_cate_code"].ToString());

                sql = "INSERT INTO office_x_product_category ( ocode, prod_cate_code ) VALUES (";

                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, prod_cate_code);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [8] storehouses = 창고 ==================
            sb.Remove(0, sb.Length);
            // Storehouses are copied in full. The single-line column list in the INSERT keeps the
            // SELECT order, and the fourteen appended values follow that same order.
            sb.AppendLine(" SELECT   code, name, zipcode, addr_m,  addr_d, telno, faxno, hpno, hidden, remarks,  ");
            sb.AppendLine(" data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine("  FROM storehouses  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("창고 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var zipcode = dt.Rows[ix]["zipcode"].ToString();
                var addr_m = dt.Rows[ix]["addr_m"].ToString();
                var addr_d = dt.Rows[ix]["addr_d"].ToString();
                var telno = dt.Rows[ix]["telno"].ToString();
                var faxno = dt.Rows[ix]["faxno"].ToString();
                var hpno = dt.Rows[ix]["hpno"].ToString();
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO storehouses (  code, name, zipcode, addr_m,  addr_d, telno, faxno, hpno, hidden, remarks,  data_created, data_creator, data_updated, data_updater ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, zipcode);
                GVar.Db.InsertAppendA(sbII, addr_m);
                GVar.Db.InsertAppendA(sbII, addr_d);
                GVar.Db.InsertAppendA(sbII, telno);
                GVar.Db.InsertAppendA(sbII, faxno);
                GVar.Db.InsertAppendA(sbII, hpno);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [9] customers = 거래처 ==================
            sb.Remove(0, sb.Length);
            // Customer rows are narrowed on the server to the login user's office and to hidden =
            // 0. WHERE 1=1 lets every following condition begin with AND, whether or not the
            // optional condition below is added.
            sb.AppendLine(" SELECT   code, code1, cust_cate_code, cust_cate2_code, cust_cate3_code, biztype, code2, ocode,  charge_code, charge_code2,  ");
            sb.AppendLine(" comp_name, comp_alias, ceo_name, comp_sn, sub_comp_sn, zipcode, addr_m, addr_d, telno, hpno, faxno, email, vattype, ");
            sb.AppendLine(" buy_price_no, buy_dcrate,  sale_price_no, sale_dcrate, limit_amt, limit_amt_off_yn, hidden, tradestop_yn, cur_recvbl, cur_arrear, data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM customers  ");
            sb.AppendLine(" WHERE 1=1 ");
            // OfficeCode is joined into the SQL text as it is, so its string form must be a plain
            // number for the statement to parse and match the ocode column.
            sb.AppendLine(" AND ocode = " + GVar.LoginUser.OfficeCode);
            sb.AppendLine(" AND hidden = 0 ");

            // optCusSendAll adds no condition and keeps every visible customer of the office;
            // optCusSendCharge adds charge_code = the login user's code. With neither checked
            // nothing is added, which gives the same rows as optCusSendAll. Example: with user
            // code 12 and optCusSendCharge checked, the query gains the line AND charge_code = 12.
            if (optCusSendAll.IsChecked == true)
            {
            }
            else if (optCusSendCharge.IsChecked == true)
            {
                sb.AppendLine(" AND charge_code = " + GVar.LoginUser.UserCode);
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("거래처 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var code1 = dt.Rows[ix]["code1"].ToString();
                var cust_cate_code = GMod.ConvertToInt(dt.Rows[ix]["cust_cate_code"].ToString());
                var cust_cate2_code = GMod.ConvertToInt(dt.Rows[ix]["cust_cate2_code"].ToString());
                var cust_cate3_code = GMod.ConvertToInt(dt.Rows[ix]["cust_cate3_code"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var code2 = dt.Rows[ix]["code2"].ToString();
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var charge_code = GMod.ConvertToInt(dt.Rows[ix]["charge_code"].ToString());
                var charge_code2 = GMod.ConvertToInt(dt.Rows[ix]["charge_code2"].ToString());
                var comp_name = dt.Rows[ix]["comp_name"].ToString();
                var comp_alias = dt.Rows[ix]["comp_alias"].ToString();
                var ceo_name = dt.Rows[ix]["ceo_name"].ToString();
                var comp_sn = dt.Rows[ix]["comp_sn"].ToString();
                var sub_comp_sn = dt.Rows[ix]["sub_comp_sn"].ToString();
                var zipcode = dt.Rows[ix]["zipcode"].ToString();
                var addr_m = dt.Rows[ix]["addr_m"].ToString();
                var addr_d = dt.Rows[ix]["addr_d"].ToString();
                var telno = dt.Rows[ix]["telno"].ToString();
                var hpno = dt.Rows[ix]["hpno"].ToString();
                var faxno = dt.Rows[ix]["faxno"].ToString();
                var email = dt.Rows[ix]["email"].ToString();
                var vattype = GMod.ConvertToInt(dt.Rows[ix]["vattype"].ToString());
                var buy_price_no = GMod.ConvertToInt(dt.Rows[ix]["buy_price_no"].ToString());
                var buy_dcrate = Convert.ToDouble(dt.Rows[ix]["buy_dcrate"]);
                var sale_price_no = Convert.ToDouble(dt.Rows[ix]["sale_price_no"]);
                var sale_dcrate = Convert.ToDouble(dt.Rows[ix]["sale_dcrate"]);
                var limit_amt = Convert.ToDouble(dt.Rows[ix]["limit_amt"]);
                var limit_amt_off_yn = GMod.ConvertToInt(dt.Rows[ix]["limit_amt_off_yn"].ToString());
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var tradestop_yn = GMod.ConvertToInt(dt.Rows[ix]["tradestop_yn"].ToString());
                var cur_recvbl = GMod.ConvertToDouble(dt.Rows[ix]["cur_recvbl"].ToString());
                var cur_arrear = GMod.ConvertToDouble(dt.Rows[ix]["cur_arrear"].ToString());
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                // The thirty-seven columns listed across these pieces correspond one for one to
                // the thirty-seven values appended below, with comp_name in eleventh place, filled
                // by the if/else that follows the charge codes.
                sql = "INSERT INTO customers (   code, code1, cust_cate_code, cust_cate2_code, cust_cate3_code, biztype, code2, ocode,  charge_code, charge_code2, ";
                sql += " comp_name, comp_alias, ceo_name, comp_sn, sub_comp_sn, zipcode, addr_m, addr_d, telno, hpno, faxno, email, vattype, ";
                sql += " buy_price_no, buy_dcrate,  sale_price_no, sale_dcrate, limit_amt, limit_amt_off_yn, hidden, tradestop_yn, cur_recvbl, cur_arrear, data_created, data_creator, data_updated, data_updater";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, code1);
                GVar.Db.InsertAppendN(sbII, cust_cate_code);
                GVar.Db.InsertAppendN(sbII, cust_cate2_code);
                GVar.Db.InsertAppendN(sbII, cust_cate3_code);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendA(sbII, code2);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, charge_code);
                GVar.Db.InsertAppendN(sbII, charge_code2);
                // This if/else supplies the value for the comp_name column. With chkCompalias
                // checked the alias is stored there, otherwise the real name, and the next call
                // still writes the alias into comp_alias. Example: name X Trading and alias XT
                // give comp_name XT and comp_alias XT when checked, and X Trading with XT when
                // unchecked.
                if (chkCompalias.IsChecked == true)
                    GVar.Db.InsertAppendA(sbII, comp_alias);
                else
                    GVar.Db.InsertAppendA(sbII, comp_name);
                GVar.Db.InsertAppendA(sbII, comp_alias);
                GVar.Db.InsertAppendA(sbII, ceo_name);
                GVar.Db.InsertAppendA(sbII, comp_sn);
                GVar.Db.InsertAppendA(sbII, sub_comp_sn);
                GVar.Db.InsertAppendA(sbII, zipcode);
                GVar.Db.InsertAppendA(sbII, addr_m);
                GVar.Db.InsertAppendA(sbII, addr_d);
                GVar.Db.InsertAppendA(sbII, telno);
                GVar.Db.InsertAppendA(sbII, hpno);
                GVar.Db.InsertAppendA(sbII, faxno);
                GVar.Db.InsertAppendA(sbII, email);
                GVar.Db.InsertAppendN(sbII, vattype);
                GVar.Db.InsertAppendN(sbII, buy_price_no);
                GVar.Db.InsertAppendN(sbII, buy_dcrate);
                GVar.Db.InsertAppendN(sbII, sale_price_no);
                GVar.Db.InsertAppendN(sbII, sale_dcrate);
                GVar.Db.InsertAppendN(sbII, limit_amt);
                GVar.Db.InsertAppendN(sbII, limit_amt_off_yn);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendN(sbII, tradestop_yn);
                GVar.Db.InsertAppendN(sbII, cur_recvbl);
                GVar.Db.InsertAppendN(sbII, cur_arrear);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [10] customer_category = 거래처 분류1 ==================
            sb.Remove(0, sb.Length);
            // Customer category tables 1 to 3 are copied in full with identical six-column
            // layouts. They are not narrowed to the categories used by the customers sent in step
            // [9], so the device receives every category.
            sb.AppendLine(" SELECT   code, name, data_created, data_creator, data_updated, data_updater  ");
            sb.AppendLine(" FROM customer_category  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("거래처 분류1 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO customer_category (   code, name, data_created, data_creator, data_updated, data_updater  ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [11] customer_category2 = 거래처 분류2 ==================
            sb.Remove(0, sb.Length);
            // Identical to step [10] except for the table name in both the SELECT and the INSERT.
            sb.AppendLine(" SELECT   code, name, data_created, data_creator, data_updated, data_updater  ");
            sb.AppendLine(" FROM customer_category2  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("거래처 분류2 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO customer_category2 (   code, name, data_created, data_creator, data_updated, data_updater  ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [12] customer_category3 = 거래처 분류3 ==================
            sb.Remove(0, sb.Length);
            // Identical to steps [10] and [11] except for the table name; a layout change to one
            // of these three steps has to be made in each of them separately.
            sb.AppendLine(" SELECT   code, name, data_created, data_creator, data_updated, data_updater  ");
            sb.AppendLine(" FROM customer_category3  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("거래처 분류3 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO customer_category3 (   code, name, data_created, data_creator, data_updated, data_updater  ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // 상품분류 전송
            var pclsString = string.Empty;
            // pclsString is the category filter read by the later steps that check
            // pclsString.Length. It is read from GVar.ConfigPC only when optSelf is checked;
            // otherwise it stays empty and no category condition is added anywhere.
            if (optSelf.IsChecked == true)
            {
                // An empty value returned here leads to the same no-filter path as an unchecked
                // optSelf.
                pclsString = GVar.ConfigPC.GetValue("PDA자료송수신_상품분류전송자료", "");
            }
            // The setting is placed inside IN (...) clauses as raw text, so it is kept only when
            // it consists of digits, commas and whitespace. Example: 3, 7,12 passes and produces
            // IN (3, 7,12), while 3;7 or A1 fails the pattern and is replaced by an empty string,
            // which turns the category filter off instead of stopping the run.
            if (!System.Text.RegularExpressions.Regex.IsMatch(pclsString, @"^[0-9,\s]*$"))
            {
                pclsString = string.Empty;
            }


            // [13] customer_x_product : 거래처별 상품 지정 ==================
            sb.Remove(0, sb.Length);
            // Without a category list this SELECT returns every customer_x_product row. It is not
            // limited to the customers sent in step [9], so assignments for customers outside the
            // office or the charge filter are also copied.
            sb.AppendLine(" SELECT a.ccode,  a.pcode,  a.biztype,  a.data_created,  a.data_creator ");
            sb.AppendLine("  FROM customer_x_product  AS a ");
            // With a list, product_m is added as a second source in the FROM clause and the WHERE
            // keeps pairs whose product has a listed prod_cate_code. Only the columns of a are
            // selected, so each assignment appears once per matching product row.
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" , product_m as p ");
                sb.AppendLine(" WHERE a.pcode =  p.code");
                sb.AppendLine(" AND p.prod_cate_code in (" + pclsString + ")");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("거래처별 상품 지정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());

                sql = "INSERT INTO customer_x_product (    ccode, pcode, biztype, data_created, data_creator   ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, ccode);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");


            // [14] customer_x_product_category = 거래처별 상품 소분류 지정  ==================
            sb.Remove(0, sb.Length);
            // customer_x_product_category is copied in full: it takes neither pclsString nor the
            // customer filters, so rows for customers and categories not sent earlier also reach
            // the device.
            sb.AppendLine(" SELECT   nidx, ccode, prod_cate_code, biztype, data_created, data_creator  ");
            sb.AppendLine("  FROM customer_x_product_category  ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("거래처별 상품 소분류 지정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());
                var prod_cate_code = GMod.ConvertToInt(dt.Rows[ix]["prod_cate_code"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());

                sql = "INSERT INTO customer_x_product_category (   nidx, ccode, prod_cate_code, biztype, data_created, data_creator   ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, ccode);
                GVar.Db.InsertAppendN(sbII, prod_cate_code);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [15] current_stock = 현재재고 ==================
            sb.Remove(0, sb.Length);

         

            // Stock rows are not limited to the login office; every office and storehouse with a
            // stock row is included.
            sb.AppendLine(" SELECT s.pcode, s.ocode, s.scode, s.qty, s.data_updated   ");
            sb.AppendLine("  FROM stock_current AS s");
            // With a category list the INNER JOIN keeps only stock for products whose
            // prod_cate_code is listed. Example: with the list 3,4, a stock row for a product in
            // category 5 is dropped, and one for a product in category 4 is kept.
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( s.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("현재 재고 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var scode = GMod.ConvertToInt(dt.Rows[ix]["scode"].ToString());
                // qty is read as a double, so fractional quantities survive the copy; it is
                // written with InsertAppendN like the integer codes around it.
                var qty = GMod.ConvertToDouble(dt.Rows[ix]["qty"].ToString());

                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());

                sql = "INSERT INTO stock_current (   pcode, ocode, scode, qty, data_updated   ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, scode);
                GVar.Db.InsertAppendN(sbII, qty);
                GVar.Db.InsertAppendA(sbII, data_updated);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [16] product_m = 상품 마스터 ==================
            sb.Remove(0, sb.Length);
            // The m. prefixes select product master columns only; product_d, aliased d, is joined
            // solely to filter which products are sent.
            sb.AppendLine(" SELECT   m.code, m.code1, m.code2, m.name, m.norm, m.tax_yn, m.packqty, m.cust_buy_code, m.set_yn, ");
            sb.AppendLine(" m.pce_bcode1, m.pce_bcode2, m.pce_bcode3, m.box_bcode1, m.box_bcode2, m.box_bcode3, m.hidden, m.unit, m.remarks, m.prod_cate_code, m.prod_cate_code2, m.prod_cate_code3, ");
            sb.AppendLine(" m.data_created, m.data_creator, m.data_updated, m.data_updater ");
            // A product is sent only when it is not hidden and has a product_d row whose ocode is
            // the login user's office. Each matching pair of product_m and product_d rows yields
            // one result row.
            sb.AppendLine(" FROM product_m AS m, product_d AS d ");
            sb.AppendLine(" WHERE m.hidden = 0 ");
            sb.AppendLine(" AND m.code =  d.pcode ");
            sb.AppendLine(" AND d.ocode = "+GVar.LoginUser.OfficeCode);

            // Here the category condition is a plain AND on m rather than a JOIN, because
            // product_m is already the main source of this query.
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ")");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 마스터 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var code1 = dt.Rows[ix]["code1"].ToString();
                var code2 = dt.Rows[ix]["code2"].ToString();
                var prod_cate_code = GMod.ConvertToInt(dt.Rows[ix]["prod_cate_code"].ToString());
                var prod_cate_code2 = GMod.ConvertToInt(dt.Rows[ix]["prod_cate_code2"].ToString());
                var prod_cate_code3 = GMod.ConvertToInt(dt.Rows[ix]["prod_cate_code3"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var unit = dt.Rows[ix]["unit"].ToString();
                var norm = dt.Rows[ix]["norm"].ToString();
                var tax_yn = GMod.ConvertToInt(dt.Rows[ix]["tax_yn"].ToString());
                var packqty = GMod.ConvertToInt(dt.Rows[ix]["packqty"].ToString());
                var cust_buy_code = GMod.ConvertToInt(dt.Rows[ix]["cust_buy_code"].ToString());
                var set_yn = GMod.ConvertToInt(dt.Rows[ix]["set_yn"].ToString());
                var pce_bcode1 = dt.Rows[ix]["pce_bcode1"].ToString();
                var pce_bcode2 = dt.Rows[ix]["pce_bcode2"].ToString();
                var pce_bcode3 = dt.Rows[ix]["pce_bcode3"].ToString();
                var box_bcode1 = dt.Rows[ix]["box_bcode1"].ToString();
                var box_bcode2 = dt.Rows[ix]["box_bcode2"].ToString();
                var box_bcode3 = dt.Rows[ix]["box_bcode3"].ToString();
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                // The INSERT column order differs from the SELECT order: prod_cate_code,
                // prod_cate_code2 and prod_cate_code3 come right after code2 here, and unit moves
                // ahead of norm. The appended values follow this INSERT order, not the SELECT
                // order.
                sql = "INSERT INTO product_m (    code, code1, code2, prod_cate_code, prod_cate_code2, prod_cate_code3, name, unit, norm, tax_yn, packqty, cust_buy_code, set_yn,   ";
                sql += " pce_bcode1, pce_bcode2, pce_bcode3, box_bcode1, box_bcode2, box_bcode3, hidden, remarks, ";
                sql += " data_created, data_creator, data_updated, data_updater  ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, code1);
                GVar.Db.InsertAppendA(sbII, code2);
                GVar.Db.InsertAppendN(sbII, prod_cate_code);
                GVar.Db.InsertAppendN(sbII, prod_cate_code2);
                GVar.Db.InsertAppendN(sbII, prod_cate_code3);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, unit);
                GVar.Db.InsertAppendA(sbII, norm);
                GVar.Db.InsertAppendN(sbII, tax_yn);
                GVar.Db.InsertAppendN(sbII, packqty);
                GVar.Db.InsertAppendN(sbII, cust_buy_code);
                GVar.Db.InsertAppendN(sbII, set_yn);
                GVar.Db.InsertAppendA(sbII, pce_bcode1);
                GVar.Db.InsertAppendA(sbII, pce_bcode2);
                GVar.Db.InsertAppendA(sbII, pce_bcode3);
                GVar.Db.InsertAppendA(sbII, box_bcode1);
                GVar.Db.InsertAppendA(sbII, box_bcode2);
                GVar.Db.InsertAppendA(sbII, box_bcode3);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [17] product_d = 상품 디테일 ==================
            sb.Remove(0, sb.Length);
            // Product details are read for every office, not just the login office used in step
            // [16], and hidden detail rows are included as well; the device may therefore hold
            // detail rows for products or offices that step [16] did not send.
            sb.AppendLine(" SELECT   d.pcode, d.ocode, d.baseprice, d.saleprice, ");
            sb.AppendLine(" d.buyprice, ");
            sb.AppendLine(" d.hidden, d.data_updater ");
            sb.AppendLine(" FROM product_d AS d ");
            // With a category list, the INNER JOIN keeps only details of products in a listed
            // category, the same condition step [15] applies to stock.
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( d.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 디테일 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var buyprice = GMod.ConvertToDouble(dt.Rows[ix]["buyprice"].ToString());
                var saleprice = GMod.ConvertToDouble(dt.Rows[ix]["saleprice"].ToString());
                var baseprice = GMod.ConvertToDouble(dt.Rows[ix]["baseprice"].ToString());
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                // buypriceHiddenYn has no source column. It is 1 when chkBuyPriceHide is checked
                // and 0 otherwise, the same for every row of the run. The buy price itself is
                // still read and written in either case; the flag travels beside it as a separate
                // column.
                var buypriceHiddenYn = 0;
                if (chkBuyPriceHide.IsChecked == true) { buypriceHiddenYn = 1; }

                // Eight columns, with the derived flag in fourth place. The SELECT order
                // baseprice, saleprice, buyprice is rearranged to buyprice, flag, saleprice,
                // baseprice to match this list.
                sql = "INSERT INTO product_d (pcode, ocode, buyprice, buypriceHiddenYn, saleprice, baseprice, hidden, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, buyprice);
                GVar.Db.InsertAppendN(sbII, buypriceHiddenYn);
                GVar.Db.InsertAppendN(sbII, saleprice);
                GVar.Db.InsertAppendN(sbII, baseprice);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [18] product_category = 상품 분류1 ==================
            sb.Remove(0, sb.Length);
            sb.AppendLine(" SELECT code, code2, name, lv, data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM product_category ");

            // Unlike the other steps, the category list is applied to product_category's own code.
            // With the list 3,4 only categories 3 and 4 are sent; product_category2 and
            // product_category3 below have no such condition and are sent in full.
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" WHERE code in (" + pclsString + ") " );
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 분류1 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var code2 = dt.Rows[ix]["code2"].ToString();
                var name = dt.Rows[ix]["name"].ToString();
                var lv = GMod.ConvertToInt(dt.Rows[ix]["lv"].ToString());

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO product_category ( code, code2, name, lv, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, code2);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendN(sbII, lv);

                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [19] product_category2 = 상품 분류2 ==================
            sb.Remove(0, sb.Length);
            // Sent in full with remarks, while product_category carries code2 and lv instead; the
            // INSERT column list mirrors this SELECT.
            sb.AppendLine(" SELECT   code,  name, remarks, data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM product_category2 ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 분류2 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO product_category2 ( code, name, remarks, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [20] product_category3 = 상품 분류3 ==================
            sb.Remove(0, sb.Length);
            sb.AppendLine(" SELECT   code,  name, remarks, data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM product_category3 ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 분류3 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO product_category3 ( code, name, remarks, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");


            // 분류별 할인 [21] product_category_dc  
            if(chkPclsDC.IsChecked == true)
            { 
                // This step runs only when chkPclsDC is checked; otherwise product_category_dc
                // receives no rows and no log lines are written for it. When it runs with a
                // category list, rows are limited to the listed prod_cate_code values.
                sb.Remove(0, sb.Length);
                sb.AppendLine(" SELECT ccode,  prod_cate_code, dc, remarks, data_created, data_creator, data_updated, data_updater ");
                sb.AppendLine(" FROM product_category_dc ");
                if(pclsString.Length > 0)
                    sb.AppendLine(" WHERE prod_cate_code in (" + pclsString + ")");

                dt = GVar.Db.GetDataTable(sb.ToString(), true);
                if (dt == null)
                {
                    sdfDB.CloseDB(true);
                    return;
                }

                AddLog("상품 분류별 할인 데이터 생성중...");

                cntII = 0;
                for (var ix = 0; ix < dt.Rows.Count; ix++)
                {
                    sql = string.Empty;
                    sbII.Remove(0, sbII.Length);
                    // The loop body matches the other steps; dc is read as a double so fractional
                    // discounts are kept.
                    var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());
                    var prodCateCode = GMod.ConvertToInt(dt.Rows[ix]["prod_cate_code"].ToString());
                    var dc = GMod.ConvertToDouble(dt.Rows[ix]["dc"].ToString());
                    var remarks = dt.Rows[ix]["remarks"].ToString();

                    var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                    var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                    var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                    var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                    sql = "INSERT INTO product_category_dc ( ccode,  prod_cate_code, dc, remarks, data_created, data_creator, data_updated, data_updater ";
                    sql += " ) VALUES (";

                    GVar.Db.InsertAppendN(sbII, ccode);
                    GVar.Db.InsertAppendN(sbII, prodCateCode);
                    GVar.Db.InsertAppendN(sbII, dc);
                    GVar.Db.InsertAppendA(sbII, remarks);
                    GVar.Db.InsertAppendA(sbII, data_created);
                    GVar.Db.InsertAppendN(sbII, data_creator);
                    GVar.Db.InsertAppendA(sbII, data_updated);
                    GVar.Db.InsertAppendN(sbII, data_updater);
                    sbII.Append(")");
                    sql += sbII.ToString();

                    sdfDB.ExecuteNonQuery(sql);
                    cntII++;
                }
                AddLog(" > " + cntII.ToString() + "건 생성");
                AddLog("");
            }


            // [21] product_set = 세트상품 ==================
            sb.Remove(0, sb.Length);
            // Set compositions are copied in full, unaffected by pclsString, so a set may refer to
            // parent or child products that step [16] did not send.
            sb.AppendLine(" SELECT parent_pcode, child_pcode, child_seq, child_qty, data_created, data_creator, data_updated, data_updater ");
            sb.AppendLine(" FROM product_set ");
            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("세트 상품 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var parent_pcode = GMod.ConvertToInt(dt.Rows[ix]["parent_pcode"].ToString());
                var child_pcode = GMod.ConvertToInt(dt.Rows[ix]["child_pcode"].ToString());
                var child_seq = GMod.ConvertToInt(dt.Rows[ix]["child_seq"].ToString());
                // child_qty is read as a double while child_seq stays an integer; both are written
                // with InsertAppendN.
                var child_qty = GMod.ConvertToDouble(dt.Rows[ix]["child_qty"].ToString());

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO product_set ( parent_pcode, child_pcode, child_seq, child_qty, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, parent_pcode);
                GVar.Db.InsertAppendN(sbII, child_pcode);
                GVar.Db.InsertAppendN(sbII, child_seq);
                GVar.Db.InsertAppendN(sbII, child_qty);

                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [22] product_buy = 상품별 매입처 ==================
            sb.Remove(0, sb.Length);
            // Supplier links are read for every office, not only the login office.
            sb.AppendLine(" SELECT s.ocode, s.pcode, s.ccode, s.main_yn, s.data_created, s.data_creator ");
            sb.AppendLine(" FROM product_buy AS s");

            // With a category list, the INNER JOIN keeps rows whose product is in a listed
            // category, as in step [15].
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( s.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품별 매입처 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());
                var main_yn = GMod.ConvertToInt(dt.Rows[ix]["main_yn"].ToString());
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());

                sql = "INSERT INTO product_buy ( ocode, pcode, ccode, main_yn, data_created, data_creator ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, ccode);
                GVar.Db.InsertAppendN(sbII, main_yn);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");
            // [23] product_loadplace = 상품별 적재위치 ==================
            sb.Remove(0, sb.Length);
            // Load place rows are read for every office and storehouse, and the category JOIN
            // below works as in step [22].
            sb.AppendLine(" SELECT s.ocode, s.pcode, s.scode, s.loadplace, s.min_optimum_qty, s.max_optimum_qty, s.data_created, s.data_creator ");
            sb.AppendLine(" FROM product_loadplace AS s");
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( s.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품별 적재위치 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var scode = GMod.ConvertToInt(dt.Rows[ix]["scode"].ToString());
                var loadplace = dt.Rows[ix]["loadplace"].ToString();

                // The minimum and maximum quantities are read as doubles, so fractional values are
                // kept.
                var min_optimum_qty = GMod.ConvertToDouble(dt.Rows[ix]["min_optimum_qty"].ToString());
                var max_optimum_qty = GMod.ConvertToDouble(dt.Rows[ix]["max_optimum_qty"].ToString());

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());

                sql = "INSERT INTO product_loadplace ( ocode, pcode, scode, loadplace, min_optimum_qty, max_optimum_qty, data_created, data_creator  ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, scode);
                GVar.Db.InsertAppendA(sbII, loadplace);
                GVar.Db.InsertAppendN(sbII, min_optimum_qty);
                GVar.Db.InsertAppendN(sbII, max_optimum_qty);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [24] special_dc = 상품별 특별할인 ==================
            sb.Remove(0, sb.Length);
            // Special discounts are copied whatever their start_date and end_date, so past and
            // future entries also reach the device, narrowed only by the optional category JOIN.
            sb.AppendLine(" SELECT s.nidx, s.pcode, s.biztype, s.ccode, s.dc, s.start_date, s.end_date, s.remarks, s.data_created, s.data_creator, s.data_updated, s.data_updater ");
            sb.AppendLine(" FROM special_dc AS s");
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( s.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 분류별 할인 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());
                var dc = GMod.ConvertToDouble(dt.Rows[ix]["dc"].ToString());
                // The two dates pass through GMod.ConvertToDateTimeString and are then written
                // with InsertAppendA, the same handling as data_created and data_updated.
                var start_date = GMod.ConvertToDateTimeString(dt.Rows[ix]["start_date"].ToString());
                var end_date = GMod.ConvertToDateTimeString(dt.Rows[ix]["end_date"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO special_dc ( nidx, pcode, biztype, ccode, dc, start_date, end_date, remarks, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendN(sbII, ccode);
                GVar.Db.InsertAppendN(sbII, dc);
                GVar.Db.InsertAppendA(sbII, start_date);
                GVar.Db.InsertAppendA(sbII, end_date);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [25] special_price = 특별단가 ==================
            sb.Remove(0, sb.Length);
            // Special prices follow the same filtering as step [24]: no date or office condition,
            // only the optional category JOIN.
            sb.AppendLine(" SELECT s.nidx, s.pcode,  s.ccode, s.biztype, s.price, s.start_date, s.end_date, s.remarks, s.data_created, s.data_creator, s.data_updated, s.data_updater ");
            sb.AppendLine(" FROM special_price AS s");
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( s.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("상품 분류별 할인 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var price = GMod.ConvertToDouble(dt.Rows[ix]["price"].ToString());
                var start_date = GMod.ConvertToDateTimeString(dt.Rows[ix]["start_date"].ToString());
                var end_date = GMod.ConvertToDateTimeString(dt.Rows[ix]["end_date"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();

                // The INSERT lists eight columns, nidx through remarks, matched by the eight
                // values appended below in the same order.
                sql = "INSERT INTO special_price ( nidx, pcode,  ccode, biztype, price, start_date, end_date, remarks ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, ccode);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendN(sbII, price);
                GVar.Db.InsertAppendA(sbII, start_date);
                GVar.Db.InsertAppendA(sbII, end_date);
                GVar.Db.InsertAppendA(sbII, remarks);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");


            // [26] code_dictionary = 코드사전 ==================
            sb.Remove(0, sb.Length);
            // The code dictionary is copied in full; cate_code and code are both converted with
            // GMod.ConvertToInt, while name and remarks stay text.
            sb.AppendLine(" SELECT cate_code, code, name, remarks ");
            sb.AppendLine(" FROM code_dictionary ");
            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("코드사전 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var cate_code = GMod.ConvertToInt(dt.Rows[ix]["cate_code"].ToString());
                var code = GMod.ConvertToInt(dt.Rows[ix]["code"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var remarks = dt.Rows[ix]["remarks"].ToString();

                sql = "INSERT INTO code_dictionary ( cate_code, code, name, remarks ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, cate_code);
                GVar.Db.InsertAppendN(sbII, code);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, remarks);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [27] multi_price = 다중 단가 ==================
            sb.Remove(0, sb.Length);
            // Multi-price rows are read for every office, filtered only by the optional category
            // JOIN. price is read as a double and price_type as an integer.
            sb.AppendLine(" SELECT s.nidx, s.ocode, s.biztype, s.pcode, s.seq, s.price, s.price_type, s.remarks, s.data_created, s.data_creator, s.data_updated, s.data_updater ");
            sb.AppendLine(" FROM multi_price AS s");
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m");
                sb.AppendLine(" ON ( s.pcode = m.code");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("다중 단가 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var seq = GMod.ConvertToInt(dt.Rows[ix]["seq"].ToString());
                var price = GMod.ConvertToDouble(dt.Rows[ix]["price"].ToString());
                var price_type = GMod.ConvertToInt(dt.Rows[ix]["price_type"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO multi_price ( nidx, ocode, biztype, pcode, seq, price, price_type, remarks, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, seq);
                GVar.Db.InsertAppendN(sbII, price);
                GVar.Db.InsertAppendN(sbII, price_type);

                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");


            // [28] event_price = 행사별 단가 ==================
            sb.Remove(0, sb.Length);
            // Events are not filtered by office or date, and hidden is copied as stored, so hidden
            // events also reach the device.
            sb.AppendLine(" SELECT s.nidx, s.ocode, s.name, s.start_date, s.end_date, s.e_base_price, s.e_type, s.e_price, s.remarks, s.hidden, s.data_created, s.data_creator, s.data_updated, s.data_updater ");
            sb.AppendLine(" FROM event_price AS s");
            // WHERE 1=1 lets either optional subquery below begin with AND, whether one, both or
            // neither of them is added.
            sb.AppendLine(" WHERE 1=1 ");
            // These subqueries work as a filter. An event is copied only when at least one of its
            // event_x_product rows has a product in a listed category.
            if (pclsString.Length > 0)
            {
                // Example: with the list 3,4, an event whose products lie only in categories 5 and
                // 6 is skipped, while one with at least one product in category 4 is kept.
                sb.AppendLine(" AND s.nidx IN ( SELECT ep.nidx FROM event_x_product AS ep");
                sb.AppendLine(" INNER JOIN product_m AS m ON ( ep.pcode = m.code  ");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") ) )");
            }

            // With optCusSendCharge, an event is kept only if at least one of its customers has
            // the login user as charge_code. Events with no event_x_customer row are then left
            // out. When the category filter above also applies, an event must pass both.
            if (optCusSendCharge.IsChecked == true)
            {
                sb.AppendLine(" AND s.nidx IN ( SELECT ec.nidx FROM event_x_customer AS ec");
                sb.AppendLine(" INNER JOIN customers AS c ON ( ec.ccode = c.code  ");
                sb.AppendLine(" AND c.charge_code = " + GVar.LoginUser.UserCode + " ) ) ");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("행사 단가 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var start_date = GMod.ConvertToDateTimeString(dt.Rows[ix]["start_date"].ToString());
                var end_date = GMod.ConvertToDateTimeString(dt.Rows[ix]["end_date"].ToString());
                // e_base_price is read as an integer while e_price is a double; both are appended
                // with InsertAppendN.
                var e_base_price = GMod.ConvertToInt(dt.Rows[ix]["e_base_price"].ToString());
                var e_type = GMod.ConvertToInt(dt.Rows[ix]["e_type"].ToString());
                var e_price = GMod.ConvertToDouble(dt.Rows[ix]["e_price"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO event_price ( nidx, ocode, name, start_date, end_date, e_base_price, e_type, e_price, remarks, hidden, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, start_date);
                GVar.Db.InsertAppendA(sbII, end_date);
                GVar.Db.InsertAppendN(sbII, e_base_price);
                GVar.Db.InsertAppendN(sbII, e_type);
                GVar.Db.InsertAppendN(sbII, e_price);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendN(sbII, hidden);

                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");


            // [29] event_x_customer = 행사별 거래처 지정 ==================
            sb.Remove(0, sb.Length);
            // Event-to-customer links are not narrowed by pclsString, and without optCusSendCharge
            // every link is copied.
            sb.AppendLine(" SELECT s.nidx, s.ccode, s.data_created, s.data_creator ");
            sb.AppendLine(" FROM event_x_customer AS s");

            // With optCusSendCharge the JOIN keeps only links to customers whose charge_code
            // equals the login user's code. The office and hidden conditions of step [9] are not
            // applied here, so links to hidden customers of that user still come through.
            if (optCusSendCharge.IsChecked == true)
            {
                sb.AppendLine(" INNER JOIN customers AS c ON ( s.ccode = c.code  ");
                sb.AppendLine(" AND c.charge_code = " + GVar.LoginUser.UserCode + " ) ");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("행사별 거래처지정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var ccode = GMod.ConvertToInt(dt.Rows[ix]["ccode"].ToString());

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());

                sql = "INSERT INTO event_x_customer ( nidx, ccode, data_created, data_creator ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, ccode);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");


            // [30] event_x_product = 행사별 상품지정 ==================
            sb.Remove(0, sb.Length);
            // Event-to-product links carry their own price, read as a double, beside the usual
            // creator and updater columns.
            sb.AppendLine(" SELECT s.nidx, s.pcode, s.price, s.data_created, s.data_creator, s.data_updated, s.data_updater ");
            sb.AppendLine(" FROM event_x_product AS s");

            // With a category list, only links to products in listed categories are kept, so an
            // event sent in step [28] arrives with just its matching products.
            if (pclsString.Length > 0)
            {
                sb.AppendLine(" INNER JOIN product_m AS m ON ( s.pcode = m.code  ");
                sb.AppendLine(" AND m.prod_cate_code in (" + pclsString + ") )");
            }

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("행사별 상품지정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);
                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var pcode = GMod.ConvertToInt(dt.Rows[ix]["pcode"].ToString());
                var price = GMod.ConvertToDouble(dt.Rows[ix]["price"].ToString());

                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO event_x_product ( nidx, pcode, price, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, pcode);
                GVar.Db.InsertAppendN(sbII, price);

                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [31] user_config = 사용자별 PC 설정 ==================
            sb.Remove(0, sb.Length);
            // User settings for every user are copied, not only those of the login user.
            sb.AppendLine(" SELECT user_code, menu_name, config_key, config_val");
            sb.AppendLine(" FROM user_config ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("사용자별 PC설정 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var user_code = GMod.ConvertToInt(dt.Rows[ix]["user_code"].ToString());
                var menu_name = dt.Rows[ix]["menu_name"].ToString();
                var config_key = dt.Rows[ix]["config_key"].ToString();
                var config_val = dt.Rows[ix]["config_val"].ToString();

                sql = "INSERT INTO user_config ( user_code, menu_name, config_key, config_val ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, user_code);
                GVar.Db.InsertAppendA(sbII, menu_name);
                GVar.Db.InsertAppendA(sbII, config_key);
                GVar.Db.InsertAppendA(sbII, config_val);
                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [32] credit_card (신용카드) ==================
            sb.Remove(0, sb.Length);
            // Credit card rows of every office are copied; fee is read as a double and setday as
            // an integer.
            sb.AppendLine(" SELECT nidx, ocode, biztype, name, cardnumber, fee, setday, hidden, remarks, data_created, data_creator, data_updated, data_updater");
            sb.AppendLine(" FROM credit_card ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("신용카드 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var biztype = GMod.ConvertToInt(dt.Rows[ix]["biztype"].ToString());
                var name = dt.Rows[ix]["name"].ToString();
                var cardnumber = dt.Rows[ix]["cardnumber"].ToString();
                var fee = GMod.ConvertToDouble(dt.Rows[ix]["fee"].ToString());
                var setday = GMod.ConvertToInt(dt.Rows[ix]["setday"].ToString());
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO credit_card ( nidx, ocode, biztype, name, cardnumber, fee, setday, hidden, remarks, data_created, data_creator, data_updated, data_updater ";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendN(sbII, biztype);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, cardnumber);
                GVar.Db.InsertAppendN(sbII, fee);
                GVar.Db.InsertAppendN(sbII, setday);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, remarks);

                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);


                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // [33] bankbook (계좌) ==================
            sb.Remove(0, sb.Length);
            // Bank account rows of every office are copied; bankcode is kept as text and written
            // with InsertAppendA.
            sb.AppendLine(" SELECT nidx, ocode, bankcode, name, acntnumber, accountholder, hidden, remarks, data_created, data_creator, data_updated, data_updater");
            sb.AppendLine(" FROM bankbook ");

            dt = GVar.Db.GetDataTable(sb.ToString(), true);
            if (dt == null)
            {
                sdfDB.CloseDB(true);
                return;
            }

            AddLog("계좌 데이터 생성중...");

            cntII = 0;

            for (var ix = 0; ix < dt.Rows.Count; ix++)
            {
                sql = string.Empty;
                sbII.Remove(0, sbII.Length);

                var nidx = GMod.ConvertToInt(dt.Rows[ix]["nidx"].ToString());
                var ocode = GMod.ConvertToInt(dt.Rows[ix]["ocode"].ToString());
                var bankcode = dt.Rows[ix]["bankcode"].ToString();
                var name = dt.Rows[ix]["name"].ToString();
                var acntnumber = dt.Rows[ix]["acntnumber"].ToString();
                var accountholder = dt.Rows[ix]["accountholder"].ToString();
                var hidden = GMod.ConvertToInt(dt.Rows[ix]["hidden"].ToString());
                var remarks = dt.Rows[ix]["remarks"].ToString();
                var data_created = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_created"].ToString());
                var data_creator = GMod.ConvertToInt(dt.Rows[ix]["data_creator"].ToString());
                var data_updated = GMod.ConvertToDateTimeString(dt.Rows[ix]["data_updated"].ToString());
                var data_updater = GMod.ConvertToInt(dt.Rows[ix]["data_updater"].ToString());

                sql = "INSERT INTO bankbook ( nidx, ocode, bankcode, name, acntnumber, accountholder, hidden, remarks, data_created, data_creator, data_updated, data_updater";
                sql += " ) VALUES (";

                GVar.Db.InsertAppendN(sbII, nidx);
                GVar.Db.InsertAppendN(sbII, ocode);
                GVar.Db.InsertAppendA(sbII, bankcode);
                GVar.Db.InsertAppendA(sbII, name);
                GVar.Db.InsertAppendA(sbII, acntnumber);
                GVar.Db.InsertAppendA(sbII, accountholder);
                GVar.Db.InsertAppendN(sbII, hidden);
                GVar.Db.InsertAppendA(sbII, remarks);
                GVar.Db.InsertAppendA(sbII, data_created);
                GVar.Db.InsertAppendN(sbII, data_creator);
                GVar.Db.InsertAppendA(sbII, data_updated);
                GVar.Db.InsertAppendN(sbII, data_updater);

                sbII.Append(")");
                sql += sbII.ToString();

                sdfDB.ExecuteNonQuery(sql);
                cntII++;
            }

            AddLog(" > " + cntII.ToString() + "건 생성");
            AddLog("");

            // The file is closed here once the last table is written; each early return above
            // closes it itself before leaving, so every exit from the method closes the file once.
            sdfDB.CloseDB(true);
        }
    }
}
