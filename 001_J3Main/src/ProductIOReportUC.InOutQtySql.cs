/*
 * Builds the SQL text for a product in/out quantity report from the filter controls on this
 * screen, and merges two result tables. GetInOutQtySQL returns an INNER JOIN onto a derived table
 * "a". That table stacks, with UNION ALL, purchase lines, warehouse moves in, positive stock
 * adjustments, sales lines, warehouse moves out, negative stock adjustments and set-sale
 * components. Every branch rereads the same controls (date range, customer, customer and product
 * categories, office, storehouse, product) and repeats the same filters, so each branch must keep
 * the same column list and must join each alias its WHERE terms use. Union appends the rows of one
 * DataTable to another.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Controls;

using MjLib.Log;
using System.Windows;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Charts;
using MjWpfControls;
using MjLib.DB;

namespace J3Main
{
    /// <summary>
    /// ProductIOReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProductIOReportUC : MdiChildCommon
    {
        /// <summary>
        /// Returns a fragment rather than a whole query: it starts with " INNER JOIN (" and ends by
        /// joining alias a on a.pcode = p.code. The caller must place it after a FROM clause that
        /// already defines alias p for the product table. Each row carries pcode, scode, in_qty,
        /// out_qty, dealdate, price, cost_amt, remarks, comp_alias, a direction flag (0 for
        /// incoming, 1 for outgoing) and a last column. That last column is data_created when
        /// buttonIndex is 2, and otherwise a numeric sect code naming the source branch.
        /// </summary>
        private string GetInOutQtySQL()
        {
            // Built by repeated concatenation. Each piece starts with a space so that adjacent
            // clauses never run together.
            string sql = string.Empty;

            sql += " INNER JOIN ( ";
            // First branch: purchase detail lines (buy_d under buy_m). They count only as incoming
            // quantity, so out_qty is fixed at 0.
            sql += " SELECT s.pcode, s.scode, s.qty as in_qty, 0 as out_qty, m.dealdate";

            // IsChecked is a nullable bool, so an indeterminate checkbox takes the else branch and
            // keeps VAT in the price.
            if (chkNoBuyVat.IsChecked == true)
            {
                // Unit price excludes VAT. For example, tot_amt 11000, vat 1000 and qty 10 give
                // price 1000. A cost_amt of -1 is replaced by that computed unit price. IFNULL
                // turns a NULL quotient, such as MySQL returns when qty is 0, into 0.
                sql += ", IFNULL((s.tot_amt - s.vat) / s.qty , 0) as price, IFNULL(IF(s.cost_amt = -1, (s.tot_amt - s.vat) / s.qty, s.cost_amt), 0) AS cost_amt";
            }
            else
            {
                // Same as above but VAT stays in. Using the same example, tot_amt 11000 and qty 10
                // give price 1100.
                sql += ", IFNULL(s.tot_amt / s.qty, 0) as price, IFNULL(IF(s.cost_amt = -1, s.tot_amt / s.qty, s.cost_amt), 0) AS cost_amt";
            }
                        
            // inoutDiv 0 marks an incoming row. Later branches use 1 for outgoing rows.
            sql += ", s.remarks, c.comp_alias, 0 As inoutDiv ";

            // The last column differs by mode, but every branch makes the same choice. UNION ALL
            // needs each SELECT to have the same column count, and it takes the column names from
            // this first SELECT.
            if (buttonIndex == 2)
            {
                sql += ", m.data_created";
            }
            else
            {
                // sect values by branch: 0 purchase, 1 move in, 2 adjustment in, 3 sale, 4 move
                // out, 5 adjustment out, 7 set component.
                sql += ", 0 AS sect";
            }

            sql += " FROM buy_m as m";
            sql += " INNER JOIN buy_d as s on (m.midx = s.midx)";
            sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
            sql += " INNER JOIN customers as c on (m.ccode = c.code)";
            // A SelectedIndex of 0 is treated as no filter. Each category join is added only when
            // its matching AND condition below is also added.
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category as cc on (c.cust_cate_code = cc.code)";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category2 as cc2 on (c.cust_cate2_code = cc2.code)";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sql += " INNER JOIN customer_category3 as cc3 on (c.cust_cate3_code = cc3.code)";
            }
            // The product category join depends on the same condition as the pc.code2 filter
            // further down. An explicit product code turns off both. If the two conditions drift
            // apart, the query references an alias that was never joined.
            if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }
            // Both dates are inserted as quoted text. BETWEEN includes both ends of the range.
            sql += " WHERE m.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";

            // A multi-selection takes priority over a single customer code. If both are empty or
            // null, no customer condition is added.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != "" && fbCustomersBuy.Code != null) {
                    sql += string.Format(" and m.ccode = {0}", fbCustomersBuy.Code);
                }
            }
            else
            {
                // ResultMutiCode is appended straight after "m.ccode " with no operator. It must
                // therefore carry its own comparison, such as an IN list.
                sql += string.Format(" and m.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                // Compares the customer's own category code. The cc join above only has to exist
                // when this filter is used.
                sql += " AND c.cust_cate_code = " + this.cmbCustomerCategory.SelectedValue;
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sql += " AND c.cust_cate2_code = " + this.cmbCustomerCategory2.SelectedValue;
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sql += " AND c.cust_cate3_code = " + this.cmbCustomerCategory3.SelectedValue;
            }
            if (this.cmbOffice.SelectedIndex > 0)
            {
                // The office filter applies to the purchase header (m.ocode). The storehouse
                // filter applies to the detail line (s.scode).
                sql += " AND m.ocode = " + this.cmbOffice.SelectedValue;
            }
            if (this.cmbStoreHouses.SelectedIndex > 0)
            {
                sql += " AND s.scode = " + this.cmbStoreHouses.SelectedValue;
            }
            // Only products flagged for stock management appear in any branch, because every
            // branch repeats this condition.
            sql += " AND p.stock_mng_yn = true";
            // GMod.ConvertToInt is used to decide whether a product code is set. A code that
            // converts to 0 or less falls through to the name and category filters.
            if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
            {
                sql += " AND s.pcode = " + this.fbProduct.Code;
            }
            else
            {
                if (this.fbProduct.Text != string.Empty)
                {
                    // The product text goes through EscapeSqlText and becomes the whole LIKE
                    // pattern. No % is added here, so any wildcard must already be in the text.
                    sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                }
                if (this.cmbProductCategory.SelectedIndex > 0)
                {
                    // Prefix match on the category's code2. For example, a selected value of "01"
                    // matches "01", "0101" and "0102".
                    sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
            }
            // Warehouse moves and stock adjustments have no customer. They are added only when no
            // single customer code is set. The check uses string.Empty, so a null Code skips these
            // branches too. A multi-selection in ResultMutiCode alone does not skip them.
            if (this.fbCustomersBuy.Code == string.Empty)
            {

                sql += " UNION ALL";
                // Move-in rows take the destination storehouse (scode_i) as scode. comp_alias is
                // built from a fixed label and the source storehouse name. price doubles as
                // cost_amt.
                sql += " SELECT s.pcode, s.scode_i AS scode, s.qty AS in_qty, 0 AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, concat(concat('창고이동入 (',sh.name),'出)') as comp_alias, 0 As inoutDivDiv";

                if (buttonIndex == 2)
                {
                    sql += ", s.data_created";
                }
                else
                {
                    sql += ", 1 AS sect";
                }
                sql += " FROM stock_move as s";
                sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
                // The storehouse join uses the source side (scode_o) only to supply the name in
                // comp_alias.
                sql += " INNER JOIN storehouses as sh on (s.scode_o = sh.code)";
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                }
                if (this.cmbProductGroup1.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                }
                if (this.cmbProductGroup2.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                }
                sql += " WHERE s.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";
                // Office and storehouse filters use the receiving side (ocode_i, scode_i), so a
                // move counts as incoming for the warehouse it arrives at.
                if (this.cmbOffice.SelectedIndex > 0)
                {
                    sql += " AND s.ocode_i = " + this.cmbOffice.SelectedValue.ToString();
                }
                if (this.cmbStoreHouses.SelectedIndex > 0)
                {
                    sql += " AND s.scode_i = " + this.cmbStoreHouses.SelectedValue.ToString();
                }
                sql += " AND p.stock_mng_yn = true";
                if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                {
                    sql += " AND s.pcode = " + this.fbProduct.Code;
                }
                else
                {
                    if (this.fbProduct.Text != string.Empty)
                    {
                        sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                    }
                    if (this.cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                    }
                }
                if (this.cmbProductGroup1.SelectedIndex > 0)
                {
                    sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
                }
                if (this.cmbProductGroup2.SelectedIndex > 0)
                {
                    sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                }

                sql += " UNION ALL";
                // A stock adjustment row counts as incoming only when its qty is positive (see the
                // qty > 0 filter at the end of this branch), and its qty is used as is.
                sql += " SELECT s.pcode, s.scode, s.qty AS in_qty, 0 AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, '재고조정入' as comp_alias, 0 As inoutDiv";
                if (buttonIndex == 2)
                {
                    sql += ", s.data_created";
                }
                else
                {
                    sql += ", 2 AS sect";
                }
                // stock_edit is not joined to customers, so customer category filters do not apply
                // to this branch.
                sql += " FROM stock_edit as s";
                sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                }
                if (this.cmbProductGroup1.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                }
                if (this.cmbProductGroup2.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                }
                sql += " WHERE s.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";
                if (this.cmbOffice.SelectedIndex > 0)
                {
                    sql += " AND s.ocode = " + this.cmbOffice.SelectedValue.ToString();
                }
                if (this.cmbStoreHouses.SelectedIndex > 0)
                {
                    sql += " AND s.scode = " + this.cmbStoreHouses.SelectedValue.ToString();
                }
                sql += " AND p.stock_mng_yn = true";
                if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                {
                    sql += " AND s.pcode = " + this.fbProduct.Code;
                }
                else
                {
                    if (this.fbProduct.Text != string.Empty)
                    {
                        sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                    }
                    if (this.cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                    }
                }
                if (this.cmbProductGroup1.SelectedIndex > 0)
                {
                    sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
                }
                if (this.cmbProductGroup2.SelectedIndex > 0)
                {
                    sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                }
                // Adjustments with qty 0 match neither this branch nor the outgoing adjustment
                // branch, so they never appear.
                sql += " AND s.qty > 0";
            }
            // All outgoing branches are added only when IsChecked is exactly false. With the box
            // checked or indeterminate, the result holds only incoming rows.
            if (chkShowStocked.IsChecked == false)
            {
                sql += " UNION ALL";
                // Sales lines count only as outgoing quantity. A cost_amt of -1 falls back to the
                // line's own price.
                sql += " SELECT s.pcode, s.scode, 0 AS in_qty, s.qty AS out_qty, m.dealdate, s.price, IF(s.cost_amt = -1, s.price, s.cost_amt) AS cost_amt, s.remarks, c.comp_alias , 1 As inoutDiv";

                if (buttonIndex == 2)
                {
                    sql += ", m.data_created";
                }
                else
                {
                    sql += ", 3 AS sect";
                }

                // Sales use the same customer, category, office and storehouse filters as
                // purchases, applied to sale_m and sale_d.
                sql += " FROM sale_m as m";
                sql += " INNER JOIN sale_d as s on (m.midx = s.midx)";
                sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
                sql += " INNER JOIN customers as c on (m.ccode = c.code)";
                if (this.cmbCustomerCategory.SelectedIndex > 0)
                {
                    sql += " INNER JOIN customer_category as cc on (c.cust_cate_code = cc.code)";
                }
                if (this.cmbCustomerCategory2.SelectedIndex > 0)
                {
                    sql += " INNER JOIN customer_category2 as cc2 on (c.cust_cate2_code = cc2.code)";
                }
                if (this.cmbCustomerCategory3.SelectedIndex > 0)
                {
                    sql += " INNER JOIN customer_category3 as cc3 on (c.cust_cate3_code = cc3.code)";
                }
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                }
                if (this.cmbProductGroup1.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                }
                if (this.cmbProductGroup2.SelectedIndex > 0)
                {
                    sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                }
                sql += " WHERE m.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";
                // Only the single customer code filters sales. A multi-selection in ResultMutiCode
                // is not applied in this branch. A null Code passes this check and is appended as
                // is.
                if (this.fbCustomersBuy.Code != string.Empty)
                {
                    sql += " AND m.ccode = " + this.fbCustomersBuy.Code;
                }
                if (this.cmbCustomerCategory.SelectedIndex > 0)
                {
                    sql += " AND c.cust_cate_code = " + this.cmbCustomerCategory.SelectedValue;
                }
                if (this.cmbCustomerCategory2.SelectedIndex > 0)
                {
                    sql += " AND c.cust_cate2_code = " + this.cmbCustomerCategory2.SelectedValue;
                }
                if (this.cmbCustomerCategory3.SelectedIndex > 0)
                {
                    sql += " AND c.cust_cate3_code = " + this.cmbCustomerCategory3.SelectedValue;
                }
                if (this.cmbOffice.SelectedIndex > 0)
                {
                    sql += " AND m.ocode = " + this.cmbOffice.SelectedValue;
                }
                if (this.cmbStoreHouses.SelectedIndex > 0)
                {
                    sql += " AND s.scode = " + this.cmbStoreHouses.SelectedValue;
                }
                sql += " AND p.stock_mng_yn = true";
                if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                {
                    sql += " AND s.pcode = " + this.fbProduct.Code;
                }
                else
                {
                    if (this.fbProduct.Text != string.Empty)
                    {
                        sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                    }
                    if (this.cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                    }
                }
                if (this.cmbProductGroup1.SelectedIndex > 0)
                {
                    sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
                }
                if (this.cmbProductGroup2.SelectedIndex > 0)
                {
                    sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                }

                // Same gate as the incoming move and adjustment branches, nested here so that the
                // outgoing ones also need chkShowStocked to be false.
                if (this.fbCustomersBuy.Code == string.Empty)
                {
                    sql += " UNION ALL";
                    // Move-out rows take the source storehouse (scode_o) as scode. The destination
                    // storehouse name goes into comp_alias.
                    sql += " SELECT s.pcode, s.scode_o AS scode, 0 AS in_qty, s.qty AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, concat(concat('창고이동出 (',sh.name),'入)') as comp_alias, 1 As inoutDiv";

                    if (buttonIndex == 2)
                    {
                        sql += ", s.data_created";
                    }
                    else
                    {
                        sql += ", 4 AS sect";
                    }

                    sql += " FROM stock_move as s";
                    sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
                    // This mirrors the incoming branch: here the destination side (scode_i) is
                    // joined only to supply the name.
                    sql += " INNER JOIN storehouses as sh on (s.scode_i = sh.code)";
                    if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    }
                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                    }
                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                    }
                    sql += " WHERE s.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";
                    // Filters use the sending side (ocode_o, scode_o), so a move counts as
                    // outgoing for the warehouse it leaves.
                    if (this.cmbOffice.SelectedIndex > 0)
                    {
                        sql += " AND s.ocode_o = " + this.cmbOffice.SelectedValue.ToString();
                    }
                    if (this.cmbStoreHouses.SelectedIndex > 0)
                    {
                        sql += " AND s.scode_o = " + this.cmbStoreHouses.SelectedValue.ToString();
                    }
                    sql += " AND p.stock_mng_yn = true";
                    if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                    {
                        sql += " AND s.pcode = " + this.fbProduct.Code;
                    }
                    else
                    {
                        if (this.fbProduct.Text != string.Empty)
                        {
                            sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                        }
                        if (this.cmbProductCategory.SelectedIndex > 0)
                        {
                            sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                        }
                    }
                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
                    }
                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                    }

                    sql += " UNION ALL";
                    // Negative adjustments are shown as positive outgoing quantity. For example,
                    // qty -3 becomes out_qty 3.
                    sql += " SELECT s.pcode, s.scode, 0 AS in_qty, s.qty*-1 AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, '재고조정出' as comp_alias, 1 As inoutDiv";
                    if (buttonIndex == 2)
                    {
                        sql += ", s.data_created";
                    }
                    else
                    {
                        sql += ", 5 AS sect";
                    }
                    sql += " FROM stock_edit as s";
                    sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
                    if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    }
                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                    }
                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                    }
                    sql += " WHERE s.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";
                    if (this.cmbOffice.SelectedIndex > 0)
                    {
                        sql += " AND s.ocode = " + this.cmbOffice.SelectedValue.ToString();
                    }
                    if (this.cmbStoreHouses.SelectedIndex > 0)
                    {
                        sql += " AND s.scode = " + this.cmbStoreHouses.SelectedValue.ToString();
                    }
                    sql += " AND p.stock_mng_yn = true";
                    if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                    {
                        sql += " AND s.pcode = " + this.fbProduct.Code;
                    }
                    else
                    {
                        if (this.fbProduct.Text != string.Empty)
                        {
                            sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                        }
                        if (this.cmbProductCategory.SelectedIndex > 0)
                        {
                            sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                        }
                    }
                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
                    }
                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                    }
                    // Restricts this branch to decreasing adjustments, the counterpart of the qty
                    // > 0 filter on the incoming one.
                    sql += " AND s.qty < 0";

                    //세트출력 추가해줌.
                    sql += " UNION ALL";
                    // Set sales are broken into their components. Each sale_d_set row gives the
                    // component code (ds.pcode) and its quantity (ds.qty). comp_alias records the
                    // set's name and the quantity sold. price and cost_amt come from the set's
                    // sale line.
                    sql += " SELECT ds.pcode, s.scode, 0 AS in_qty, ds.qty AS out_qty, m.dealdate, s.price, IF(s.cost_amt = -1, s.price, s.cost_amt) AS cost_amt, s.remarks, CONCAT('세트: ', s.pname, ' (', s.qty, ')') as comp_alias, 1 As inoutDiv";
                    if (buttonIndex == 2)
                    {
                        sql += ", m.data_created";
                    }
                    else
                    {
                        sql += ", 7 AS sect";
                    }

                    sql += " FROM sale_m as m";
                    sql += " INNER JOIN sale_d as s on (m.midx = s.midx)";
                    // The components are matched to their sale line on both midx and seq.
                    sql += " INNER JOIN sale_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq)";
                    // Alias p joins the set's own product (s.pcode), not the component. Product,
                    // category and stock-management filters in this branch therefore test the set
                    // product.
                    sql += " INNER JOIN product_m as p on (s.pcode = p.code)";
                    sql += " INNER JOIN customers as c on (m.ccode = c.code)";
                    if (GMod.ConvertToInt(this.fbProduct.Code) <= 0 && this.cmbProductCategory.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    }
                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                    }
                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                    }
                    sql += " WHERE m.dealdate BETWEEN '" + this.dtpDate.Text1 + "' AND '" + this.dtpDate.Text2 + "'";
                    // The customer table is joined and its category codes are compared directly.
                    // No customer category tables are joined in this branch.
                    if (this.cmbCustomerCategory.SelectedIndex > 0)
                    {
                        sql += " AND c.cust_cate_code = " + this.cmbCustomerCategory.SelectedValue;
                    }
                    if (this.cmbCustomerCategory2.SelectedIndex > 0)
                    {
                        sql += " AND c.cust_cate2_code = " + this.cmbCustomerCategory2.SelectedValue;
                    }
                    if (this.cmbCustomerCategory3.SelectedIndex > 0)
                    {
                        sql += " AND c.cust_cate3_code = " + this.cmbCustomerCategory3.SelectedValue;
                    }
                    if (this.cmbOffice.SelectedIndex > 0)
                    {
                        sql += " AND m.ocode = " + this.cmbOffice.SelectedValue.ToString();
                    }
                    if (this.cmbStoreHouses.SelectedIndex > 0)
                    {
                        sql += " AND s.scode = " + this.cmbStoreHouses.SelectedValue.ToString();
                    }
                    sql += " AND p.stock_mng_yn = true";
                    if (GMod.ConvertToInt(this.fbProduct.Code) > 0)
                    {
                        // Compares p.code, which is the set's product code here. A component code
                        // entered in the product filter does not select these rows.
                        sql += " AND p.code = " + this.fbProduct.Code;
                    }
                    else
                    {
                        if (this.fbProduct.Text != string.Empty)
                        {
                            sql += " AND p.name LIKE '" + EscapeSqlText(this.fbProduct.Text) + "'";
                        }
                        if (this.cmbProductCategory.SelectedIndex > 0)
                        {
                            sql += " AND pc.code2 LIKE '" + this.cmbProductCategory.SelectedValue + "%'";
                        }
                    }
                    if (this.cmbProductGroup1.SelectedIndex > 0)
                    {
                        sql += " AND pc2.code = " + this.cmbProductGroup1.SelectedValue;
                    }
                    if (this.cmbProductGroup2.SelectedIndex > 0)
                    {
                        sql += " AND pc3.code = " + this.cmbProductGroup2.SelectedValue;
                    }
                }
            }
            // Closes the derived table. The outer query links each stacked row to its product
            // through alias p.
            sql += " ) as a on (a.pcode = p.code)";
            return sql;
        }

        /// <summary>
        /// 전체적으로 합치기
        /// </summary>
        private DataTable Union(DataTable First, DataTable Second) //(Set A, Set B)
        {
            // CopyToDataTable throws on an empty sequence. Checking Second's rows first means two
            // empty tables never reach that call.
            if(Second.Rows.Count > 0) {
                // Builds a new table whose schema comes from the first row in the sequence. That
                // row is First's first row, or Second's when First is empty.
                return First.AsEnumerable().Union(Second.AsEnumerable()).CopyToDataTable();
            } else {
                // Returns First itself rather than a copy, so later changes to the result also
                // change the caller's First.
                return First;
            }
        }
    }
}
