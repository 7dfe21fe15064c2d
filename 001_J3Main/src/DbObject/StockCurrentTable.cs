/*
 * Keeps the stock_current table, keyed here by pcode, ocode and scode, in step with stock changes,
 * and reads stock back in two ways. UpdateQty adds a signed amount to the matching row, or creates
 * the row when there is none. It then rereads that row joined with product_m and product_loadplace
 * to decide whether ShowStockAlert opens a modal stock alert. GetQty sums stock_current directly.
 * GetStock ignores stock_current and rebuilds per-pcode stock for one ocode and scode from an
 * opening balance plus the purchases, sales, adjustments and moves dated up to a base date. All
 * SQL is built as text in Access/Jet syntax (IIF, ISNULL, #date# literals) and run through the
 * MjLib Database passed in.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using MjLib;
using System.Data.Common;

// 창고별 현재 재고 현황 리스트
namespace J3Main.DbObject
{
    /// <summary>
    /// Stateless holder of static helpers; every method takes the Database to use as an argument
    /// instead of keeping one.
    /// </summary>
    class StockCurrentTable
    {
         // 재고 업데이트
        public static void UpdateQty(MjLib.DB.Database _db, int _pcode, double _addQty, int _scode, int _ocode, bool _isStockAlertOff = false)
        {
            // A zero change would leave qty as it is, so both the write and the alert check are
            // skipped.
            if (_addQty == 0) return; 
            // pcode 1 never gets a stock_current row or an alert from this method.
            if (_pcode == 1) return; // 라벨러는 사용하지 않음        

            bool bResult = false; string query = string.Empty;
            bool isExist = true;
            query = "";
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // 해당 창고에 상품코드에 대한 정보가 있는지를 알아봄
            string where = string.Format("pcode = {0} AND ocode = {1} AND scode = {2}", _pcode, _ocode, _scode);
            // The count decides between UPDATE and INSERT; a count above one still takes the
            // UPDATE path, and that UPDATE then changes every matching row.
            if (_db.GetRowCount(J3.TABLE_STOCK_CURRENT, where, false) > 0) isExist = true; //있으면 
            else isExist = false;

            //(update) 수정쿼리 만들어 실행
            if (isExist)
            {
                query = string.Format("UPDATE {0} SET ", J3.TABLE_STOCK_CURRENT);
                // qty is rewritten as the expression 'qty +<amount>', so the database adds to its
                // own current value; a _addQty of -5 becomes 'qty +-5' and lowers it.
                _db.UpdateAppendN(builder, "qty", "qty +" + _addQty);

                builder.AppendFormat(" WHERE pcode = {0} AND ocode = {1} AND scode = {2}", _pcode, _ocode, _scode);
                query += builder.ToString();

                if (_db.ExecuteNonQuery(query) <= 0) bResult = false;
                else bResult = true;
            }
            else // (insert) 만들어 저장
            {
                builder = new System.Text.StringBuilder();
                //insert 쿼리문 만들기  
                query = string.Format("INSERT INTO {0}(pcode, ocode, scode, qty) VALUES (", J3.TABLE_STOCK_CURRENT);
                // Values follow the column list order pcode, ocode, scode, qty, not the method's
                // parameter order, which puts _scode before _ocode.
                _db.InsertAppendN(builder, _pcode);
                _db.InsertAppendN(builder, _ocode);
                _db.InsertAppendN(builder, _scode);
                // With no row yet, the change itself becomes the starting qty, so a first change
                // of -3 stores -3.
                _db.InsertAppendN(builder, _addQty);

                builder.Append(")");
                query += builder.ToString();

                if (_db.ExecuteNonQuery(query) <= 0) bResult = false;
                else bResult = true;
            }

            // The write has already happened here, so turning alerts off only skips the lookup and
            // the dialog, never the update.
            if (_isStockAlertOff) return; // 재고량 알림 체크시 알림창은 뛰우지 않기

            DbDataReader dr = null;
            query = "SELECT";
            query += " m.name, m.stock_mng_yn,";
            // IIF(ISNULL(...)) turns a missing product_loadplace match into 0 for both limits, so
            // a product with no limits for this scode reads min 0 and max 0.
            query += " IIF(ISNULL(pl.min_optimum_qty), 0, pl.min_optimum_qty) AS min_optimum_qty , IIF(ISNULL(pl.max_optimum_qty), 0, pl.max_optimum_qty) AS max_optimum_qty";
            query += ", s.qty";
            query += " FROM";
            query += " product_m AS m";
            query += " INNER JOIN product_d AS d ON m.code = d.pcode";
            query += " LEFT JOIN stock_current AS s ON (d.pcode = s.pcode AND d.ocode = s.ocode)";
            query += " LEFT JOIN product_loadplace AS pl ON ( d.pcode = pl.pcode AND d.ocode = pl.ocode ";
            // scode is part of the product_loadplace join condition, so limits stored for other
            // scode values are not matched.
            query += " AND pl.scode = " + _scode ;
            query += ")";
            query += " WHERE";
            query += " m.code = " + _pcode;
            query += " AND d.ocode = " + _ocode;
            // Filtering on s.scode in WHERE drops rows where the stock_current join found nothing,
            // so a row comes back only when a stock_current row exists for this pcode, ocode and
            // scode.
            query += " AND s.scode = " + _scode;
            
            string pname = string.Empty;
            bool stockMngYn = false;
            double minOpQty = 0;
            double maxOpQty = 0;
            double stockCurQty = 0;
            try
            {
                // If the reader cannot be opened or returns no row, stockMngYn stays false and no
                // alert is shown.
                if (_db.ExecuteReader(query, out dr, true))
                {
                    if (dr.Read())
                    {
                        pname = dr["name"].ToString();
                        // These direct casts need the columns to arrive as a bool and doubles; any
                        // other type throws and lands in the catch below.
                        stockMngYn = (bool)dr["stock_mng_yn"];
                        minOpQty = (double)dr["min_optimum_qty"];
                        maxOpQty = (double)dr["max_optimum_qty"];
                        stockCurQty = (double)dr["qty"];
                    }
                }
            }
            catch (Exception _e)
            {
                // A read error is reported through GMod.ExceptionCommon and ends the method, while
                // the stock change written above stays in place.
                GMod.ExceptionCommon(_e);
                return;
            }
            finally
            {
                // Runs on every path out of the try, including the return from the catch, so the
                // reader is closed before any dialog opens.
                if (dr != null) dr.Close();
            }
            
            if (stockMngYn)
            {
                string alertMsg = string.Empty; int alert = 0;
                // The checks form one else-if chain on the value just reread. A negative qty
                // always takes this first branch, even when only range alerts are on, so with
                // OptStockAlert 1 and qty -3 nothing is shown.
                if (stockCurQty < 0)
                {
                    // OptStockAlert 2 or 3 enables the no-stock message; 1 or 3 enables the range
                    // messages, so 3 turns on both.
                    if (GVar.ConfigDB.OptStockAlert == 2 || GVar.ConfigDB.OptStockAlert == 3)
                    {
                        alertMsg = string.Format("[{0}] 상품의 재고가 없습니다." + "\r\n\r\n" +
                                                    "현재 재고량: {1}" + "\r\n" +
                                                    "해당    창고: {2}" + "\r\n\r\n" +
                                                    "※ 이 메세지를 숨기고 싶을 경우 아래의 " + "\r\n" +
                                                    "'<재고>가 없을 경우 알림'을 해제 하세요." + "\r\n\r\n" +
                                                    "설정 확인은 [환경설정]-[일반]-[재고]에 있습니다."
                                                    , pname, stockCurQty, StoreHousesTable.GetName(_scode.ToString(), _db));
                        // The no-stock case passes alert 2 and both range cases pass 1;
                        // ShowStockAlert casts this int to StockAlertWindow.AlertType.
                        alert = 2;
                    }
                }
                else if (stockCurQty < minOpQty)
                {
                    // This branch is only reached with qty of 0 or more, so with the default min
                    // of 0 it never fires; with min 10 and qty 4 it shows the minimum message.
                    if (GVar.ConfigDB.OptStockAlert == 1 || GVar.ConfigDB.OptStockAlert == 3)
                    {
                        alertMsg = string.Format("[{0}] 상품의 재고가 적정수량 범위를 벗어 납니다." + "\r\n" +
                                                    "최소 적정 수량 : {1}" + "\r\n" + 
                                                    "현재 보유 수량 : {2}" + "\r\n\r\n" +
                                                    "※ 이 메세지를 숨기고 싶을 경우 아래의" + "\r\n" +
                                                    "'<적정보유량>벗어날 경우 알림'을 해제 하세요." + "\r\n\r\n" +
                                                    "설정 확인은 [환경설정]-[일반]-[재고]에 있습니다."
                                                    , pname, minOpQty, stockCurQty);
                        alert = 1;
                    }
                }
                else if (stockCurQty > maxOpQty && maxOpQty != 0)
                {
                    // A max of 0 counts as no upper limit, so the missing-limit default of 0 does
                    // not flag every positive qty.
                    if (GVar.ConfigDB.OptStockAlert == 1 || GVar.ConfigDB.OptStockAlert == 3)
                    {
                        alertMsg = string.Format("[{0}] 상품의 재고가 적정수량 범위를 벗어 납니다." + "\r\n" +
                                                    "최대 적정 수량 : {1}" + "\r\n" +
                                                    "현재 보유 수량 : {2}" + "\r\n\r\n" +
                                                    "※ 이 메세지를 숨기고 싶을 경우 아래의" + "\r\n" +
                                                    "'<적정보유량>벗어날 경우 알림'을 해제 하세요." + "\r\n\r\n" +
                                                    "설정 확인은 [환경설정]-[일반]-[재고]에 있습니다."
                                                    , pname, maxOpQty, stockCurQty);
                        alert = 1;
                    }
                }

                // alertMsg stays empty when the option for the matching branch is off, so no
                // window is created then.
                if (alertMsg != string.Empty)
                {
                    ShowStockAlert(alertMsg, alert);
                }
            }
        }

        // Kept apart so that a stock change with no alert never loads WPF.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowStockAlert(string alertMsg, int alert)
        {
            StockAlertWindow _wndSAW = new StockAlertWindow();
            _wndSAW.alertMsg = alertMsg;
            // The int from UpdateQty, 1 or 2, is cast straight to the enum without a range check.
            _wndSAW.alert = (StockAlertWindow.AlertType) alert;
            // ShowDialog is modal, so UpdateQty and its caller wait here until the user closes the
            // window.
            _wndSAW.ShowDialog();
        }

        // 재고 현황을 받아온다
        public static double GetQty(MjLib.DB.Database _db, int _pcode, int _ocode, int _scode)
        {
            string query = string.Empty;
            query = " SELECT SUM(qty) FROM stock_current ";
            query += " WHERE pcode = " + _pcode;
            // The query sums instead of reading one row, so an ocode or scode of 0 or below drops
            // that filter; with _ocode 0 and _scode 3 it totals scode 3 across every ocode.
            if(_ocode > 0)
                query += " AND ocode = " + _ocode;
            if(_scode > 0)
                query += " AND scode = " + _scode;
            string qty = _db.ExecuteScalar(query, false);
            // A null or empty scalar gives 0; any other text must parse as a double or
            // double.Parse throws.
            if (qty != null && qty.Length > 0)
                return double.Parse(qty);
            return 0;
        }

        #region 재고관련 일일 조회하기

        // 현재 재고현황(수불부 포함)을 불러온다
        public static DataTable GetStock(MjLib.DB.Database _db, DateTime _BaseDate, int _OCode, int _SCode, int _PCode = -1, string _ProdCateCode2 = "", string _ProdSearchQuery = "", string _ProdSearchTable = "", string _AddWhere = "")
        {
            DataTable dt = new DataTable();
            string query = string.Empty;

            string where = string.Empty;
            string where2 = string.Empty;
            string sDate = string.Empty; string eDate = string.Empty;
            string _AddTable = string.Empty;

            bool isSearch = false;

            // Single quotes are doubled because the value is placed inside a quoted LIKE pattern
            // below.
            if (_ProdCateCode2 != null)
                _ProdCateCode2 = _ProdCateCode2.Replace("'", "''");

            // Any non-empty search text sets isSearch, but each branch below applies it only when
            // it contains "pd.", so text without that prefix has no effect.
            if (_ProdSearchQuery != string.Empty)
                isSearch = true;

            // Counting starts on the first day of the month from Options.GetLastBeginMonth; the
            // stock_begin row for that month plus movements from that day through _BaseDate make
            // up the balance.
            sDate = Options.GetLastBeginMonth(_db, _BaseDate) + "-01"; // 수불마감 적용. ( -1로 뺀 날짜 구하기 : DB.Option.GetLastBeginMonth() 사용 )
            // A result of "0000-00" is mapped to a 1900-01-01 start, and the stock_begin lookup
            // below then uses yyyymm 000000.
            if (sDate == "0000-00-01")
                sDate = "1900-01-01";
            // sDate and eDate are strings, so the {0:yyyy-MM-dd} specifiers in the date filters
            // have no effect and the text goes between the # delimiters as built; eDate is
            // inclusive because the filters use BETWEEN.
            eDate = _BaseDate.ToString("yyyy-MM-dd");

            where = " WHERE d.pcode = p.code";
            where += string.Format(" AND m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDate, eDate);
            where += " AND p.hidden = 0";
            where += " AND m.ocode = " + _OCode;
            where += " AND d.scode = " + _SCode;
            // A _PCode of 0 or below selects every pcode above 0; a positive one limits the
            // non-set branches to that pcode.
            if (_PCode <= 0)
                where += " AND d.pcode > 0";
            else
                where += " AND d.pcode = " + _PCode;

            // The category filter is a prefix match on pc.code2, with product_category joined by a
            // comma and tied to p.prod_cate_code here.
            if (_ProdCateCode2 != string.Empty)
            {
                where += " AND pc.code = p.prod_cate_code";
                where += " AND pc.code2 LIKE '" + _ProdCateCode2 + "%'";
            }

            if (isSearch)
            {
                // _ProdSearchQuery is appended straight after other conditions, so it must begin
                // with its own AND; product_d is joined as pd for it only in this case.
                if(_ProdSearchQuery.Contains("pd."))
                {
                    where += _ProdSearchQuery;
                    where += " AND p.code = pd.pcode AND pd.ocode = " + _OCode;
                }
            }
            // where, with its GROUP BY added later, serves the purchase branch; where2 copies it
            // at this point and adds the slip_type and _AddWhere filters used only by the sales
            // branch.
            where2 = where;
            where2 += " AND d.slip_type <> " + 11;//폐기 전표 제외 

            #region 입출고에 불필요한 판매시 매출전표와 제품에서 감소되는 부차제품,부자재 등 - 서울창고가져가기 위한 부분.

            // _AddWhere is appended verbatim to the sales filter, so like the search text it must
            // start with AND.
            where2 += _AddWhere;
            where += " GROUP BY d.pcode";
            where2 += " GROUP BY d.pcode";
            #endregion

            // Each inner SELECT yields pcode and a signed cur_qty, with additions positive and
            // removals multiplied by -1, and the outer query sums them per pcode. For example, an
            // opening 10, purchases of 5, sales of 3 and an outgoing move of 2 give 10.
            query += " SELECT pcode, SUM(table1.cur_qty) as cur_qty FROM (";


            query += " SELECT pcode, SUM(qty) AS cur_qty";
            query += " FROM stock_begin";
            // The opening balance uses the start month as a number: "YYYY-MM-01" loses its dashes
            // and keeps the first six digits YYYYMM. It is filtered by ocode and scode only, not
            // by category, search, hidden or _PCode.
            if (sDate == "1900-01-01")
                query += " WHERE yyyymm = 000000 AND ocode = " + _OCode + " AND scode = " + _SCode;
            else
                query += " WHERE yyyymm = " + int.Parse(sDate.Replace("-", "").Substring(0, 6)) + " AND ocode = " + _OCode + " AND scode = " + _SCode;
            query += " GROUP BY pcode";

            //구매
            query += " UNION ALL";
            query += " SELECT d.pcode, SUM(d.qty) AS cur_qty";
            query += " FROM ((buy_m AS m";
            query += " INNER JOIN buy_d AS d ON (m.midx = d.midx)) ";
            query += " INNER JOIN  product_m AS p on (d.pcode = p.code))";
            
            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    // Search and category tables are added to FROM with commas after the
                    // parenthesised joins, and the WHERE text supplies their join conditions.
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc";

            // 수불구하기 일자 추가
            query += where;

            //세트상품
            query += " UNION ALL";
            // Set purchases count the component rows in buy_d_set, matched to product_set by
            // parent d.pcode and child t.pcode, so the quantities are credited to t.pcode.
            query += " SELECT t.pcode, SUM(t.qty) AS cur_qty";
            query += " FROM ((((buy_m AS m";
            query += " INNER JOIN buy_d AS d ON ( m.midx = d.midx))";
            query += " INNER JOIN buy_d_set AS t ON ( d.midx = t.midx AND d.seq = t.seq))";
            query += " INNER JOIN product_m AS p ON (p.code = t.pcode))";
            query += " INNER JOIN product_set AS ps ON (d.pcode = ps.parent_pcode AND t.pcode = ps.child_pcode))";
            
            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            // This branch writes its own WHERE because its product join is on t.pcode, not
            // d.pcode, so the shared where text does not fit.
            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc WHERE pc.code = p.prod_cate_code AND t.pcode = p.code";
            else
                query += " WHERE t.pcode = p.code";

            // 수불구하기 일자 추가
            query += string.Format(" AND m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDate, eDate);

            query += " AND p.hidden = 0 AND m.ocode = " + _OCode + " AND d.scode = " + _SCode;
            // With a positive _PCode the set branches keep rows whose parent has _PCode as a
            // child, so the outer query can also receive sums for other children of those parents.
            if (_PCode <= 0)
                query += " AND t.pcode > 0";
            else
                query += " AND d.pcode IN ( SELECT parent_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pset.child_pcode = " + _PCode + " ) ";

            if (_ProdCateCode2 != string.Empty)
                query += " AND pc.code2 LIKE '" + _ProdCateCode2 + "%'";

            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += _ProdSearchQuery;
                    query += " AND p.code = pd.pcode AND pd.ocode = " + _OCode;
                }
            }
            query += " GROUP BY t.pcode";

            //판매
            query += " UNION ALL";
            // Sales subtract their qty and use where2, so slip_type 11 rows and anything _AddWhere
            // excludes do not reduce stock.
            query += " SELECT d.pcode, SUM(d.qty)*-1 AS cur_qty";
            query += " FROM ((sale_m AS m";
            query += " INNER JOIN sale_d AS d ON(m.midx = d.midx)) INNER JOIN  product_m AS p on (d.pcode = p.code))";
            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc";

            query += where2;         

            //재고 조정
            query += " UNION ALL";
            // stock_edit rows add their qty as stored, so a stored negative adjustment lowers
            // stock.
            query += " SELECT e.pcode, SUM(e.qty) AS cur_qty";
            query += " FROM (stock_edit AS e INNER JOIN  product_m AS p on (e.pcode = p.code))";
            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc WHERE pc.code = p.prod_cate_code AND e.pcode = p.code";
            else
                query += " WHERE e.pcode = p.code";

            // 수불구하기 일자 추가
            query += string.Format(" AND e.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDate, eDate);
            query += " AND p.hidden = 0 AND e.ocode = " + _OCode + " AND e.scode = " + _SCode;
            if (_PCode <= 0)
                query += " AND e.pcode > 0";
            else
                query += " AND e.pcode = " + _PCode;

            if (_ProdCateCode2 != string.Empty)
                query += " AND pc.code2 LIKE '" + _ProdCateCode2 + "%'";

            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += _ProdSearchQuery;
                    query += " AND p.code = pd.pcode AND pd.ocode = " + _OCode;
                }
            }
            query += " GROUP BY e.pcode";

            //재고이동 입고
            query += " UNION ALL";
            // Each stock_move row can count in two branches: positive where ocode_i and scode_i
            // match the requested pair, negative where ocode_o and scode_o match, so a move within
            // the same pair nets to 0.
            query += " SELECT e.pcode, SUM(e.qty) AS cur_qty";
            query += " FROM (stock_move AS e INNER JOIN  product_m AS p on (e.pcode = p.code))";
            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc WHERE pc.code = p.prod_cate_code AND e.pcode = p.code";
            else
                query += " WHERE e.pcode = p.code";

            // 수불구하기 일자 추가
            query += string.Format(" AND e.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDate, eDate);
            query += " AND p.hidden = 0 AND e.ocode_i = " + _OCode + " AND e.scode_i = " + _SCode;
            if (_PCode <= 0)
                query += " AND e.pcode > 0";
            else
                query += " AND e.pcode = " + _PCode;

            if (_ProdCateCode2 != string.Empty)
                query += " AND pc.code2 LIKE '" + _ProdCateCode2 + "%'";

            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += _ProdSearchQuery;
                    query += " AND p.code = pd.pcode AND pd.ocode = " + _OCode;
                }
            }
            query += " GROUP BY e.pcode";

            //재고이동 출고
            query += " UNION ALL";
            query += " SELECT e.pcode, SUM(e.qty)*-1 AS cur_qty";
            query += " FROM (stock_move AS e INNER JOIN  product_m AS p on (e.pcode = p.code))";
            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc WHERE pc.code = p.prod_cate_code AND e.pcode = p.code";
            else
                query += " WHERE e.pcode = p.code";

            // 수불구하기 일자 추가
            query += string.Format(" AND e.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDate, eDate);
            query += " AND p.hidden = 0 AND e.ocode_o = " + _OCode + " AND e.scode_o = " + _SCode;
            if (_PCode <= 0)
                query += " AND e.pcode > 0";
            else
                query += " AND e.pcode = " + _PCode;

            if (_ProdCateCode2 != string.Empty)
                query += " AND pc.code2 LIKE '" + _ProdCateCode2 + "%'";

            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += _ProdSearchQuery;
                    query += " AND p.code = pd.pcode AND pd.ocode = " + _OCode;
                }
            }
            query += " GROUP BY e.pcode";

            //세트상품
            query += " UNION ALL";
            // Set sales subtract component quantities in the same way that set purchases add them.
            query += " SELECT t.pcode, SUM(t.qty)*-1 AS cur_qty";
            query += " FROM ((((sale_m AS m";
            query += " INNER JOIN sale_d AS d ON ( m.midx = d.midx))";
            query += " INNER JOIN sale_d_set AS t ON ( d.midx = t.midx AND d.seq = t.seq))";
            query += " INNER JOIN product_m AS p ON (p.code = t.pcode))";
            query += " INNER JOIN product_set AS ps ON (d.pcode = ps.parent_pcode AND t.pcode = ps.child_pcode))";

            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += ", product_d as pd";
                    if (_ProdSearchTable != string.Empty)
                        query += _ProdSearchTable;
                }
            }

            if (_ProdCateCode2 != string.Empty)
                query += ", product_category as pc WHERE pc.code = p.prod_cate_code AND t.pcode = p.code";
            else
                query += " WHERE t.pcode = p.code";

            // 수불구하기 일자 추가
            query += string.Format(" AND m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDate, eDate);
            query += " AND p.hidden = 0 AND m.ocode = " + _OCode + " AND d.scode = " + _SCode;
            if (_PCode <= 0)
                query += " AND t.pcode > 0";
            else
                query += " AND d.pcode IN ( SELECT parent_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pset.child_pcode = " + _PCode + " )";

            if (_ProdCateCode2 != string.Empty)
                query += " AND pc.code2 LIKE '" + _ProdCateCode2 + "%'";

            if (isSearch)
            {
                if(_ProdSearchQuery.Contains("pd."))
                {
                    query += _ProdSearchQuery;
                    query += " AND p.code = pd.pcode AND pd.ocode = " + _OCode;
                }
            }
            query += " GROUP BY t.pcode";

            // The outer GROUP BY merges the branch rows, so each pcode appears once with its net
            // quantity.
            query += " ) AS table1 GROUP BY pcode";

            try
            {
                dt = _db.GetDataTable(query, false, false);
            }
            catch (Exception ex)
            {
                // The error is reported and the method still returns the empty DataTable created
                // at the start, not null.
                GMod.ExceptionCommon(ex);
            }

            return dt;
        }

        #endregion
    }
}
