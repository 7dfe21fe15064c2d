/*
 * Computes each product's carried-in stock quantity as a DataTable by running eight separate
 * grouped queries, one per stock source, and merging their rows. Opening stock, adjustments,
 * purchases, set-purchase components and inbound moves count as positive, while sales, outbound
 * moves and set-sale components are negated. Each query tags its rows with a literal iType, and
 * all results accumulate in the GetPreQtySQL_Dt field, which is cleared at the start of each call
 * and combined through Union. GetGroupBySum then folds the rows into one per pcode, summing
 * pre_qty across sources and storehouses. GetGroupedBy is a separate grouping helper built on
 * DataTable.Compute.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MjLib.DB;

using System.Data;

namespace J3Main
{
    /// <summary> 
    /// ProductIOReportUC.xaml 이 Interaction logic
    /// </summary> 
    public partial class ProductIOReportUC : MdiChildCommon
    {
        #region DataTable Get Methods for Process

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the filter controls and chkTerm at call time. sWHERE is appended only to the
        /// opening-stock, adjustment, purchase and sale queries; the set and move queries apply the
        /// product and storehouse filters themselves.
        /// </summary>
        private DataTable GetPreQtySQL_Datatable(string sWHERE,
            string sDateFrom, string sDateTo)
        {
            string strQuery = string.Empty;
            // Clearing the field keeps rows from an earlier call out of this one, so the first
            // query below always assigns the field directly.
            GetPreQtySQL_Dt = null;

            // 1. 재고이월
            strQuery += " SELECT 1 AS iType, s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_begin AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            // The set_yn = 0 join condition above limits this query, like the other non-set
            // sections, to non-set products. The category join is added only when no product code
            // is chosen and a category is selected.
            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            // With chkTerm checked, opening stock is read for the month of sDateFrom. Otherwise
            // only rows with yyyymm 0 are read, and every later query is switched off, so the
            // result holds only those rows.
            if (chkTerm.IsChecked == true)
            {
                // 조회기간의 단위가 '월'이다.
                // sDateFrom, sDateTo의 년월이 동일할때만 재고이월을 알수 있다.

                string sYYYYMM = "000000";
                // The fixed start value tested here maps to key 000000, the same key used when
                // chkTerm is off, instead of a month number.
                if (sDateFrom == "1900-01-01")
                {
                    sYYYYMM = "000000";
                }
                else
                {
                    // Otherwise dashes are stripped and the first six characters kept, turning
                    // yyyy-MM-dd into yyyyMM. Substring throws if fewer than six characters
                    // remain.
                    sYYYYMM = sDateFrom.Replace("-", "").Substring(0, 6);
                }

                // The key is concatenated without quotes, so it compares as a number, and 000000
                // compares as 0.
                strQuery += " WHERE s.yyyymm = " + sYYYYMM;
            }
            else
            {
                strQuery += " WHERE s.yyyymm = 000000 ";
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            // sWHERE goes in raw after the block's own conditions, so non-empty text must start
            // with a connective such as AND.
            strQuery += sWHERE;
            // Grouping keeps one row per product and storehouse from this source. Storehouses are
            // merged only by the final GetGroupBySum.
            strQuery += " GROUP BY s.pcode, s.scode";

            // Always true here, since the field was cleared above and nothing assigns it in
            // between.
            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }

            // Each section starts from an empty string, so no text from the previous query carries
            // over.
            strQuery = string.Empty;


            // 2. 재고조정
            strQuery += " SELECT 2 AS iType, s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                // Adjustments count only within sDateFrom to sDateTo. Because the dates are
                // strings, they are inserted as passed and the yyyy-MM-dd format items have no
                // effect.
                strQuery += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                // 1 <> 1 is never true, so with chkTerm off the query still runs but returns no
                // rows and adds nothing to the balance.
                strQuery += " WHERE 1 <> 1";
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }            
            strQuery += sWHERE;
            strQuery += " GROUP BY s.pcode, s.scode";

            // Once the field is set, each later result is fetched into tmpDt and combined with the
            // accumulated table through Union; the null branch covers a field that is still unset.
            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }

            strQuery = string.Empty;
            // 3. 매입

            strQuery += " SELECT 3 AS iType, s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM buy_m AS m ";
            // Purchases take the date and office from buy_m, and the product and storehouse from
            // the detail rows in buy_d.
            strQuery += " INNER JOIN buy_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";

            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                strQuery += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                strQuery += " WHERE 1 <> 1 ";
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }
            strQuery += sWHERE;

            strQuery += " GROUP BY s.pcode, s.scode";

            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }



            strQuery = string.Empty;
            // 3.1 매입(세트)
            strQuery += " SELECT 8 AS iType, t.pcode as pcode, s.scode, SUM(t.qty) AS pre_qty ";
            // Set purchases are counted by component: each buy_d line is expanded through
            // buy_d_set, and product_m is joined on the component code t.pcode, so the category
            // filters and the result refer to the components. iType 8 marks these rows.
            strQuery += " FROM ((((buy_m AS m ";
            strQuery += " INNER JOIN buy_d AS s ON (m.midx = s.midx)) ";
            // Component rows are matched to their purchase line by both midx and seq.
            strQuery += " INNER JOIN buy_d_set AS t ON (s.midx = t.midx AND s.seq = t.seq)) ";
            strQuery += " INNER JOIN product_m as p on (p.code = t.pcode)) ";
            // product_set must list s.pcode as parent and t.pcode as child, so component rows not
            // registered for that parent are left out.
            strQuery += " INNER JOIN product_set AS ps ON (s.pcode = ps.parent_pcode AND t.pcode = ps.child_pcode))";

            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                strQuery += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                strQuery += " WHERE 1 <> 1 ";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }
            

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbStoreHouses.SelectedIndex > 0)
            {
                // The storehouse filter uses the storehouse on the buy_d line, which these rows
                // report as scode.
                strQuery += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
            }

            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                strQuery += " AND t.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    // A typed name selects components whose own name matches, through a sub-query
                    // over the product_set children. The closing quote and parenthesis are added
                    // on the next line.
                    strQuery += " AND t.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '" + EscapeSqlText(fbProduct.Text);
                    strQuery += "')";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    strQuery += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            strQuery += " AND t.pcode <> 1 ";
            // Slips whose slip_type equals SaleType.Discard are left out of set purchases, as they
            // are from sales and set sales below.
            strQuery = strQuery + " AND s.slip_type <> " + (int)SaleType.Discard;
            // Grouping by the component code lets quantities of the same component from different
            // set products add up per storehouse.
            strQuery += " GROUP BY t.pcode, s.scode ";

            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }



            strQuery = string.Empty;
            // 4. 재고이동 - 입고처창고
            strQuery += " SELECT 4 AS iType, s.pcode, s.scode_i AS scode, SUM(s.qty) AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";

            // Inbound moves credit the receiving storehouse scode_i, exposed as scode. The office
            // and storehouse filters below use the receiving columns ocode_i and scode_i.
            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                strQuery += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                strQuery += " WHERE 1 <> 1 ";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbStoreHouses.SelectedIndex > 0)
            {
                strQuery += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString();
            }

            // A product code above 0 takes precedence. Only without one are the typed name, with
            // quotes doubled, and the category prefix applied.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                strQuery += " AND s.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    strQuery += " AND p.name LIKE '" + EscapeSqlText(fbProduct.Text) + "'";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    // The category filter matches every code2 that begins with the selected value.
                    strQuery += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            strQuery += " GROUP BY s.pcode, s.scode_i ";

            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }

            strQuery = string.Empty;
            // 5. 출고
            strQuery += " SELECT 5 AS iType, s.pcode, s.scode, SUM(s.qty)*-1 AS pre_qty FROM sale_m AS m ";
            // Sales are negated with *-1 so they lower the balance; for example, opening 10,
            // adjustment -2, purchase 5 and sale 3 give 10 - 2 + 5 - 3 = 10.
            strQuery += " INNER JOIN sale_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";

            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                strQuery += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                strQuery += " WHERE 1 <> 1 ";
            }

            // Discarded slips are excluded before the optional group and office filters are added.
            strQuery = strQuery + " AND s.slip_type <> " + (int)SaleType.Discard;
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }
            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }
            strQuery += sWHERE;
            strQuery += " GROUP BY s.pcode, s.scode";

            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }

            strQuery = string.Empty;


            // 6. 재고이동 - 출고처창고
            strQuery += " SELECT 6 AS iType, s.pcode, s.scode_o AS scode, SUM(s.qty)*-1 AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code AND p.set_yn = 0) ";
            // Outbound moves debit the sending storehouse scode_o. When both sides of a move pass
            // the filters, it adds to one storehouse and subtracts from the other, netting zero
            // per product once GetGroupBySum merges storehouses.
            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                strQuery += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                strQuery += " WHERE 1 <> 1 ";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbStoreHouses.SelectedIndex > 0)
            {
                strQuery += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString();
            }

            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                strQuery += " AND s.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    strQuery += " AND p.name LIKE '" + EscapeSqlText(fbProduct.Text) + "'";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    strQuery += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            strQuery += " GROUP BY s.pcode, s.scode_o ";

            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }

            strQuery = string.Empty;
            // 6.1 세트출고
            strQuery += " SELECT 7 AS iType,  t.pcode as pcode, s.scode, SUM(t.qty)*-1 AS pre_qty ";
            // Set sales are counted by component, like set purchases, but without the product_set
            // check. Any sale_d_set row joined to its sale_d line by midx and seq counts, subject
            // to the filters below. iType 7 marks these rows.
            strQuery += " FROM (((sale_m AS m ";
            strQuery += " INNER JOIN sale_d AS s ON (m.midx = s.midx)) ";
            strQuery += " INNER JOIN sale_d_set AS t ON (s.midx = t.midx AND s.seq = t.seq)) ";
            strQuery += " INNER JOIN product_m as p on (p.code = t.pcode)) ";

            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            if (chkTerm.IsChecked == true)
            {
                strQuery += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            }
            else
            {
                strQuery += " WHERE 1 <> 1 ";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                strQuery = strQuery + " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                strQuery = strQuery + "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                strQuery += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            }

            if (cmbStoreHouses.SelectedIndex > 0)
            {
                strQuery += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
            }

            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                strQuery += " AND t.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    strQuery += " AND t.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '" + EscapeSqlText(fbProduct.Text);
                    strQuery += "')";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    strQuery += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            strQuery += " AND t.pcode <> 1 ";
            strQuery = strQuery + " AND s.slip_type <> " + (int)SaleType.Discard;
            strQuery += " GROUP BY t.pcode, s.scode ";

            if (GetPreQtySQL_Dt == null)
            {
                GetPreQtySQL_Dt = GVar.Db.GetDataTable(strQuery, true, false);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(strQuery, true, false);
                GetPreQtySQL_Dt = Union(GetPreQtySQL_Dt, tmpDt);
            }

            // Collapses all sources and storehouses into one row per pcode with summed pre_qty.
            // The iType and scode columns remain in the result but are left empty.
            return GetGroupBySum(GetPreQtySQL_Dt, new string[] { "pre_qty" }, new string[] { "pcode" }, true);
        }

        /// <summary>
        /// Groups dt by the values in groupByColumnNames and sums each sumColumnNames column per
        /// group, returning a new table. With reAllColumn set, the result also carries dt's other
        /// columns, left empty; otherwise it holds only the key and sum columns.
        /// </summary>
        private DataTable GetGroupBySum(DataTable dt, string[] sumColumnNames, string[] groupByColumnNames, bool reAllColumn)
        {
            DataTable dtResult = null;

            try
            {
                // Null or empty input, or an empty name list, returns dt itself rather than a new
                // table, so callers may get the same object back.
                if (dt == null || dt.Rows.Count < 1)
                {
                    return dt;
                }
                else if (sumColumnNames == null || sumColumnNames.Length < 1)
                {
                    return dt;
                }
                else if (groupByColumnNames == null || groupByColumnNames.Length < 1)
                {
                    return dt;
                }

                // ToTable with distinct set to true yields one row per distinct key combination,
                // holding only the key columns.
                dtResult = dt.DefaultView.ToTable(true, groupByColumnNames);

                if (reAllColumn)
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        if (!dtResult.Columns.Contains(dt.Columns[i].ColumnName))
                        {
                            DataColumn dc = new DataColumn(dt.Columns[i].ColumnName, dt.Columns[i].DataType);
                            dtResult.Columns.Add(dc);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sumColumnNames.Length; i++)
                    {
                        if (dt.Columns.Contains(sumColumnNames[i]))
                        {
                            DataColumn dc = new DataColumn(sumColumnNames[i], dt.Columns[sumColumnNames[i]].DataType);
                            dtResult.Columns.Add(dc);
                        }
                    }
                }

                for (int i = 0; i < dtResult.Rows.Count; i++)
                {
                    // The filter starts with 1=1 so each key can be appended with AND. Keys are
                    // quoted as text; for example, pcode 5 gives " 1=1 AND pcode = '5'".
                    string sWhere = " 1=1 ";
                    foreach (string colName in groupByColumnNames)
                    {
                        sWhere += "AND " + colName + " = '" + dtResult.Rows[i][colName].ToString() + "'";
                    }

                    // Select scans dt once per group, so the work grows with the number of groups
                    // times the number of rows.
                    DataRow[] dr = dt.Select("(" + sWhere + ")");
                    foreach (DataRow datarow in dr)
                    {
                        foreach (string colName in sumColumnNames)
                        {
                            double groupSum = 0, rowValue = 0;
                            // A fresh sum cell is DBNull, whose text is empty, so TryParse fails
                            // and groupSum starts at 0; non-numeric cells also count as 0. For
                            // example, pre_qty values 10, -3 and 4 in one group give 11.
                            double.TryParse(dtResult.Rows[i][colName].ToString(), out groupSum);
                            double.TryParse(datarow[colName].ToString(), out rowValue);
                            dtResult.Rows[i][colName] = groupSum + rowValue;
                        }
                    }
                }
            }
            catch (Exception ex) { GMod.ExceptionCommon(ex, true, ""); }

            // On an exception the handler is called and dtResult is still returned. It is null if
            // the failure came before ToTable finished, and partly summed otherwise.
            return dtResult;
        }

        /// <summary>
        /// Groups dt by one column and fills each other listed column with DataTable.Compute, using
        /// an aggregate name such as SUM. For example, columnNamesInDt "pcode,pre_qty", group
        /// "pcode" and "SUM" compute SUM(pre_qty) for each pcode.
        /// </summary>
        private DataTable GetGroupedBy(DataTable dt, string columnNamesInDt, 
            string groupByColumnNames, string typeOfCalculation)
        {
            // Empty name strings return dt unchanged.
            if (columnNamesInDt == string.Empty || groupByColumnNames == string.Empty)
            {
                return dt;
            }
            
            DataTable myDataTable = dt.DefaultView.ToTable(true, new string[] { groupByColumnNames });
               
            // Names are split on commas without trimming, so the list must have no spaces around
            // the commas.
            string[] cNamesArr = columnNamesInDt.Split(',');

            for (int i = 0; i < cNamesArr.Length; i++)
            {
                if (cNamesArr[i] != groupByColumnNames)
                {
                    // Added columns are given no type, so they are string columns and hold the
                    // computed values as text.
                    myDataTable.Columns.Add(cNamesArr[i]);
                }
            }


            for (int s = 0; s < myDataTable.Rows.Count; s++)
            {
                for (int i = 0; i < cNamesArr.Length; i++)
                {
                    if (cNamesArr[i] != groupByColumnNames)
                    {
                        // The result goes to column position i, which lines up with cNamesArr only
                        // when the group column is listed first, since it occupies column 0.
                        // Compute applies the aggregate to the rows whose group value equals the
                        // quoted key.
                        myDataTable.Rows[s][i] = dt.Compute(typeOfCalculation + @"(" + cNamesArr[i] + @")", groupByColumnNames + @" = '" +
                           myDataTable.Rows[s][groupByColumnNames].ToString() + @"'");
                        
                    }
                }
            }

            return myDataTable;
        }

        #endregion DataTable Get Methods for Process
    }

}
