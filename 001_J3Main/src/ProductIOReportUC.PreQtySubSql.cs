/*
 * Builds, from the current filter controls, the SQL text that yields one extra row per product and
 * storehouse holding the stock balance carried into the period. Six inner SELECTs read opening
 * stock, stock adjustments, purchases, inbound moves, sales and outbound moves. Each one groups by
 * product and storehouse, and the outer SELECT adds their partial sums together. Incoming sources
 * count as positive and outgoing ones are multiplied by -1, so the total is a running balance. The
 * combo boxes, fbProduct and the caller's sWHERE text are read at call time and spliced into every
 * block, so they must already hold the user's choices.
 */
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Windows;

namespace J3Main
{
    public partial class ProductIOReportUC : MdiChildCommon
    {
        /// <summary>
        /// Returns text that starts with UNION ALL. It can only follow another SELECT whose ten
        /// columns match pcode, scode, in_qty, out_qty, pre_qty, dealdate, price, remarks,
        /// comp_alias and tag, in that order. sDateFrom and sDateTo are inserted as given, so they
        /// must already be in yyyy-MM-dd form.
        /// </summary>
        private string GetPreQtySQL_Sub(string sWHERE, string sDateFrom, string sDateTo)
        {
            string strSQL = string.Empty;

            #region 전기이월 - 재고 이월
            // The outer row keeps in_qty, out_qty and price at 0, puts the fixed label in dealdate
            // and 6 in tag, so only pre_qty carries a quantity for this row.
            strSQL += " UNION ALL SELECT a.pcode, a.scode, 0 as in_qty, 0 as out_qty, SUM(a.pre_qty) AS pre_qty, '전기이월' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 6 as tag FROM ( ";

            // Opening stock rows from stock_begin are summed as positive quantities for the month
            // key built below.
            strSQL += " SELECT s.pcode, s.scode, 0 as in_qty, 0 as out_qty, SUM(s.qty) AS pre_qty, '' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 0 as tag FROM stock_begin AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            // The category join is added only when no product name is typed and a category is
            // chosen. The group joins follow their own combo boxes, and SelectedIndex 0 adds no
            // join or condition.
            if (fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            // Opening stock is keyed by month: dashes are removed from sDateFrom and the first six
            // characters are parsed, so yyyy-MM-dd becomes the number yyyyMM. This throws if fewer
            // than six characters remain or if they are not digits.
            strSQL += " WHERE s.yyyymm = " + int.Parse(sDateFrom.Replace("-", "").Substring(0, 6));
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue;

            // sWHERE is appended raw after the block's own conditions, so non-empty text must
            // start with a connective such as AND.
            strSQL += sWHERE;

            strSQL += " GROUP BY s.pcode, s.scode";

            // Each UNION ALL adds a sub-query with the same ten columns in the same order. UNION
            // ALL keeps duplicate rows, so equal partial sums from different sources are not
            // merged away before the outer sum.
            strSQL += " UNION ALL";
            // Stock adjustments are summed with their sign as stored, within sDateFrom to sDateTo.
            strSQL += " SELECT s.pcode, s.scode, 0 as in_qty, 0 as out_qty, SUM(s.qty) AS pre_qty, '' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 0 as tag FROM stock_edit AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            // Because sDateFrom and sDateTo are strings, the yyyy-MM-dd format items have no
            // effect, and the text is placed between the # delimiters exactly as passed.
            strSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue;

            strSQL += sWHERE;

            strSQL += " GROUP BY s.pcode, s.scode";

            strSQL += " UNION ALL";
            // Purchases sum the detail rows in buy_d by the storehouse on each detail line, while
            // the date and office come from the header row in buy_m.
            strSQL += " SELECT s.pcode, s.scode, 0 as in_qty, 0 as out_qty, SUM(s.qty) AS pre_qty, '' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 0 as tag FROM buy_m AS m ";
            strSQL += " INNER JOIN buy_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            strSQL += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue;

            strSQL += sWHERE;

            strSQL += " GROUP BY s.pcode, s.scode";

            strSQL += " UNION ALL";
            // Inbound moves credit the receiving storehouse scode_i, aliased to scode so it lines
            // up with the other blocks.
            strSQL += " SELECT s.pcode, s.scode_i AS scode, 0 as in_qty, 0 as out_qty, SUM(s.qty) AS pre_qty, '' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 0 as tag FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            strSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString();
            // The storehouse filter applies only to the two move blocks, on the receiving side
            // here and on the sending side below.
            if (cmbStoreHouses.SelectedIndex > 0)
                strSQL += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString();
            // Only this block also requires products to have stock_mng_yn set.
            strSQL += " AND p.stock_mng_yn = true";

            // This block does not take sWHERE and applies the product filters itself. A product
            // code above 0 wins; otherwise the typed name, with single quotes doubled, and the
            // category code prefix are used.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
                strSQL += " AND s.pcode = " + fbProduct.Code;
            else
            {
                // LIKE without added wildcards matches the whole name, unless the user typed
                // wildcard characters.
                if (fbProduct.Text != string.Empty)
                    strSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                if (cmbProductCategory.SelectedIndex > 0)
                    strSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }

            // Grouping names scode_i rather than its scode alias.
            strSQL += " GROUP BY s.pcode, s.scode_i ";

            strSQL += " UNION ALL";
            // Sales are multiplied by -1 so they lower the balance; for example, opening 10,
            // purchases 5 and sales 3 give 10 + 5 - 3 = 12.
            strSQL += " SELECT s.pcode, s.scode, 0 as in_qty, 0 as out_qty, SUM(s.qty)*-1 AS pre_qty, '' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 0 as tag FROM sale_m AS m ";
            strSQL += " INNER JOIN sale_d AS s ON (m.midx = s.midx) INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            strSQL += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();

            strSQL += sWHERE;

            strSQL += " GROUP BY s.pcode, s.scode";

            strSQL += " UNION ALL";
            // Outbound moves debit the sending storehouse scode_o with a negated sum, mirroring
            // the inbound block, so a move between two storehouses adds to one and subtracts from
            // the other.
            strSQL += " SELECT s.pcode, s.scode_o AS scode, 0 as in_qty, 0 as out_qty, SUM(s.qty)*-1 AS pre_qty, '' as dealdate, 0 as price, '' as remarks, '' AS comp_alias, 0 as tag FROM stock_move AS s INNER JOIN product_m AS p ON (s.pcode = p.code) ";
            if (fbProduct.Text == string.Empty && cmbProductCategory.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            strSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
            if (cmbProductGroup1.SelectedIndex > 0)
                strSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                strSQL += "  AND pc3.code = " + cmbProductGroup2.SelectedValue;
            if (cmbOffice.SelectedIndex > 0)
                strSQL += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString();
            if (cmbStoreHouses.SelectedIndex > 0)
                strSQL += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString();

            if (GMod.ConvertToInt(fbProduct.Code) > 0)
                strSQL += " AND s.pcode = " + fbProduct.Code;
            else
            {
                if (fbProduct.Text != string.Empty)
                    strSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                if (cmbProductCategory.SelectedIndex > 0)
                    strSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }


            strSQL += " GROUP BY s.pcode, s.scode_o ";

            // The outer GROUP BY adds the six partial pre_qty sums per product and storehouse,
            // giving one carried-forward row for each pair that appears in any block.
            strSQL += " ) As a GROUP BY a.pcode, a.scode";
            #endregion



            // The string is returned without being executed; no query runs here.
            return strSQL;
        }
    }
}
