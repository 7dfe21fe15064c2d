/*
 * Builds a SQL fragment that attaches each product's stock quantity per storehouse (scode) to a
 * caller's product query. The fragment is a LEFT JOIN to a derived table b, matched on p.code, so
 * the caller must already have a table aliased p with a code column. The derived table stacks six
 * signed quantity sources with UNION ALL: opening balance, re-entry, purchases and transfers in
 * count as positive, and sales and transfers out as negative. Its filters come from the form's
 * office, storehouse, product and category controls, and from a caller-supplied WHERE tail.
 */
using System;
using System.Printing;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Data.Sql;
using System.Data.SqlClient;

using MjLib;
using MjLib.DB;

using J3Main;
using J3Main.UserControls;

namespace J3Main
{
	/// <summary>
	/// ProductIOReportUC.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class ProductIOReportUC : MdiChildCommon
	{

        #region "GetPreQtySQL" 이전까지 재고 SQL
        /// <summary>
        /// Returns text that begins with " LEFT JOIN (" and ends with ") AS b on (p.code =
        /// b.pcode)". b holds one row per pcode and scode for each source, so one pair can appear
        /// up to six times. The caller must add them up, for example with SUM(b.pre_qty), to get
        /// the net quantity. Products with no matching row still appear, with NULL columns from b.
        /// </summary>
        private string GetPreQtySQL(string sWHERE, string sDateFrom, string sDateTo)
        {
            string sSQL = string.Empty;
          
            //입금전체
            sSQL += " LEFT JOIN (  ";
            // Opening balance. This section reads the stock_begin rows for the month of sDateFrom
            // only, not for a day range.
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_begin AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            // The pc alias is joined only when no product code has been picked and a category
            // other than index 0 is chosen. Any sWHERE that refers to pc relies on exactly this
            // condition.
            if (GMod.ConvertToInt(fbProduct.Code) <= 0) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            // Group joins are added only for a selection above index 0. The matching "pc2.code ="
            // and "pc3.code =" filters below use the same test, so a filter never names an alias
            // that was not joined.
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            // Drops the dashes and keeps the first six digits, so a yyyy-MM-dd value becomes the
            // integer yyyyMM. Fewer than six digits makes Substring throw, and non-digits make
            // int.Parse throw, before any SQL is built.
            sSQL += " WHERE s.yyyymm = " + int.Parse(sDateFrom.Replace("-", "").Substring(0, 6));
            // Index 0 of each combo adds no filter. The SelectedValue is appended unquoted, so it
            // must be a number.
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            // sWHERE is placed right after other conditions, so it must be empty or start with "
            // AND". It is added to the opening, re-entry, purchase and sale sections but not to
            // the transfer sections. It may refer only to s, p and the conditional pc, pc2 and pc3
            // aliases, because stock_begin and stock_edit have no m alias.
            sSQL += sWHERE;            
            // Each section is grouped by itself, so after UNION ALL a pcode and scode pair may
            // still repeat across sections.
            sSQL += " GROUP BY s.pcode, s.scode";
            
            //재입력
            sSQL += " UNION ALL";
            // Re-entered quantities. Their sign is kept as stored, so a negative qty lowers the
            // balance.
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (GMod.ConvertToInt(fbProduct.Code) <= 0) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            // BETWEEN includes both ends. The dates are quoted as given, so their format must be
            // one the database compares correctly against dealdate.
            sSQL += " WHERE s.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            sSQL += sWHERE;
            sSQL += " GROUP BY s.pcode, s.scode";
       
            //구매
            sSQL += " UNION ALL";
            // Purchases. The date and office come from the header (m), while pcode, scode and qty
            // come from the detail lines (s) joined on midx.
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM buy_m AS m ";
            sSQL += " INNER JOIN buy_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (GMod.ConvertToInt(fbProduct.Code) <= 0) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";  }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE m.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            sSQL += sWHERE;
            sSQL += " GROUP BY s.pcode, s.scode";
          
            //이동[입고]
            sSQL += " UNION ALL";
            // Transfer in. Each stock_move row adds its qty to the receiving storehouse scode_i.
            // Aliasing it as scode lines its column up with the other sections for UNION ALL.
            sSQL += " SELECT s.pcode, s.scode_i AS scode, SUM(s.qty) AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (GMod.ConvertToInt(fbProduct.Code) <= 0) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";   }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE s.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            // For incoming transfers the office and storehouse filters test the receiving side
            // (ocode_i, scode_i).
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString(); }
            // The storehouse combo filters only the two transfer sections. The other sections are
            // limited by storehouse only if sWHERE does so.
            if (cmbStoreHouses.SelectedIndex > 0) { sSQL += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString(); }
            // Only the transfer sections limit themselves to products with stock_mng_yn true. The
            // other sections depend on sWHERE for such a limit.
            sSQL += " AND p.stock_mng_yn = true";
            // A product code that converts to a positive int is matched exactly, and the name and
            // category filters are then skipped. Zero or less falls through to the name and
            // category filters.
            if (GMod.ConvertToInt(fbProduct.Code) > 0) { sSQL += " AND s.pcode = " + fbProduct.Code; }
            else
            {
                // Single quotes are doubled to keep the literal closed. No % is added, so the name
                // must match as a whole unless the user types wildcards.
                if (fbProduct.Text != string.Empty) { sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'"; }
                // The category is matched as a prefix of pc.code2. The selected value A1 becomes
                // LIKE 'A1%', which also takes in sub-categories whose code2 starts with A1.
                if (cmbProductCategory.SelectedIndex > 0) { sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'"; }
            }
            // Grouping uses scode_i to match the column selected as scode.
            sSQL += " GROUP BY s.pcode, s.scode_i ";

            //판매[출고]
            sSQL += " UNION ALL";
            // Sales. SUM(qty)*-1 turns the sold quantity into a decrease. Sold 5 gives pre_qty -5,
            // which offsets a purchase of 5 when the caller sums.
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty)*-1 AS pre_qty FROM sale_m AS m ";
            sSQL += " INNER JOIN sale_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (GMod.ConvertToInt(fbProduct.Code) <= 0) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE m.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            // Sales use the header's office, like purchases, and they have no storehouse filter of
            // their own.
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString(); }
            sSQL += sWHERE;
            sSQL += " GROUP BY s.pcode, s.scode";
        
            //이동[출고]
            sSQL += " UNION ALL";
            // Transfer out. The same stock_move row that counted +qty at scode_i counts -qty here
            // at the sending storehouse scode_o, so a move between two storehouses nets to zero
            // across both.
            sSQL += " SELECT s.pcode, s.scode_o AS scode, SUM(s.qty)*-1 AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (GMod.ConvertToInt(fbProduct.Code) <= 0) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE s.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            // For outgoing transfers the office and storehouse filters test the sending side
            // (ocode_o, scode_o).
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbStoreHouses.SelectedIndex > 0) { sSQL += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString(); }       
            sSQL += " AND p.stock_mng_yn = true";
            if (GMod.ConvertToInt(fbProduct.Code) > 0) { sSQL += " AND s.pcode = " + fbProduct.Code; }
            else
            {
                if (fbProduct.Text != string.Empty) { sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'"; }
                if (cmbProductCategory.SelectedIndex > 0) { sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'"; }
            }
            // Grouping uses scode_o to match the column selected as scode.
            sSQL += " GROUP BY s.pcode, s.scode_o ";

            // Closes the derived table and joins it only on pcode. Rows for every scode of a
            // product attach to that product's row unless the caller also matches on scode.
            sSQL += " ) AS b on (p.code = b.pcode) ";
            return sSQL;
        }
        #endregion


        #region "GetPreQtySQL_BACKUP" 이전까지 백업본 재고 SQL
        /// <summary>
        /// Builds the same six signed sources as GetPreQtySQL, but wraps them in an outer SELECT.
        /// That outer SELECT sums pre_qty per pcode and scode, so b already has at most one row per
        /// pair.
        /// </summary>
        private string GetPreQtySQL_BACKUP(string sWHERE, string sDateFrom, string sDateTo)
        {
            string sSQL = string.Empty;

            //입금전체
            sSQL += " LEFT JOIN ( SELECT a.pcode, a.scode, SUM(a.pre_qty) AS pre_qty FROM ( ";
            // The outer "SELECT a.pcode, a.scode, SUM(a.pre_qty)" opened on the previous line
            // turns the UNION ALL below into subquery a.
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_begin AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            // Here the pc join depends on the product text box being empty. In GetPreQtySQL it
            // depends on the product code not converting to a positive int.
            if (fbProduct.Text == string.Empty) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            // The month is taken from sDateFrom the same way, as yyyyMM, with the same exceptions
            // on short or non-numeric input.
            sSQL += " WHERE s.yyyymm = " + int.Parse(sDateFrom.Replace("-", "").Substring(0, 6));
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            // The same rule holds here: sWHERE must be empty or start with " AND", and it goes
            // only into the opening, re-entry, purchase and sale sections.
            sSQL += sWHERE;

            sSQL += " GROUP BY s.pcode, s.scode";

            //재입력
            sSQL += " UNION ALL";
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE s.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            sSQL += sWHERE;

            sSQL += " GROUP BY s.pcode, s.scode";

            //구매
            sSQL += " UNION ALL";
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty) AS pre_qty FROM buy_m AS m ";
            sSQL += " INNER JOIN buy_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE m.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            sSQL += sWHERE;

            sSQL += " GROUP BY s.pcode, s.scode";

            //이동[입고]
            sSQL += " UNION ALL";
            // Incoming transfers credit scode_i, as in GetPreQtySQL.
            sSQL += " SELECT s.pcode, s.scode_i AS scode, SUM(s.qty) AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE s.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbStoreHouses.SelectedIndex > 0) { sSQL += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString(); }
            sSQL += " AND p.stock_mng_yn = true";
            // An exact product code takes precedence over the name and category filters, as in
            // GetPreQtySQL.
            if (GMod.ConvertToInt(fbProduct.Code) > 0) { sSQL += " AND s.pcode = " + fbProduct.Code; }
            else
            {
                if (fbProduct.Text != string.Empty) { sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'"; }
                if (cmbProductCategory.SelectedIndex > 0) { sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'"; }
            }
            sSQL += " GROUP BY s.pcode, s.scode_i ";

            //판매[출고]
            sSQL += " UNION ALL";
            // Sales are negated with *-1 so that the outer SUM subtracts them.
            sSQL += " SELECT s.pcode, s.scode, SUM(s.qty)*-1 AS pre_qty FROM sale_m AS m ";
            sSQL += " INNER JOIN sale_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE m.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString(); }
            sSQL += sWHERE;

            sSQL += " GROUP BY s.pcode, s.scode";
           
            //이동[출고]
            sSQL += " UNION ALL";
            // Outgoing transfers debit scode_o, balancing the incoming rows for the same
            // stock_move record.
            sSQL += " SELECT s.pcode, s.scode_o AS scode, SUM(s.qty)*-1 AS pre_qty FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty) { if (cmbProductCategory.SelectedIndex > 0) { sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)"; } }
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)"; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)"; }
            sSQL += " WHERE s.dealdate BETWEEN '" + sDateFrom + "' AND '" + sDateTo + "'";
            if (cmbProductGroup1.SelectedIndex > 0) { sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue; }
            if (cmbProductGroup2.SelectedIndex > 0) { sSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue; }
            if (cmbOffice.SelectedIndex > 0) { sSQL += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString(); }
            if (cmbStoreHouses.SelectedIndex > 0) { sSQL += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString(); }
            sSQL += " AND p.stock_mng_yn = true";
            if (GMod.ConvertToInt(fbProduct.Code) > 0) { sSQL += " AND s.pcode = " + fbProduct.Code; }
            else
            {
                if (fbProduct.Text != string.Empty) { sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'"; }
                if (cmbProductCategory.SelectedIndex > 0) { sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'"; }
            }           
            sSQL += " GROUP BY s.pcode, s.scode_o ";
     
            // Closes subquery a and sums its rows per pcode and scode. An opening of 10, a
            // purchase of 4 and a sale of 6 for one pair give pre_qty 8. The result is then joined
            // to p on pcode alone.
            sSQL += " ) As a GROUP BY a.pcode, a.scode ) AS b on (p.code = b.pcode) ";

            // Returns only the fragment. The caller must supply the FROM clause with alias p.
            return sSQL;
        }
        #endregion




    } // Class_End
}
