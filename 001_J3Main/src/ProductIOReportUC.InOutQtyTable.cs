/*
 * Gathers the rows of an in/out stock-quantity report by running up to eight SQL queries and
 * merging their results into one DataTable. The sources are purchase lines, purchased set
 * components, incoming and outgoing warehouse moves, positive and negative stock adjustments, sale
 * lines and sold set components; each tags its rows with a sect number and an inoutDiv flag and
 * puts its quantity in in_qty or out_qty. The filters are read from the form's controls: date
 * range, customer, customer categories, office, storehouse, product code or name, product category
 * and product groups. The GetInOutQtySQL_Dt field is cleared, seeded by the first query and then
 * replaced by Union of itself with each later result. Each query string runs only when the next
 * step starts or at the very end, so whether a customer code is entered and whether chkShowStocked
 * is checked decide which queries reach the table.
 */
namespace J3Main
{
    using System;
    using System.Windows;
    using DevExpress.Xpf.Grid;

    using MjLib;
    using System.Data;
    using System.Printing;
    using System.Windows.Xps;
    using System.Windows.Xps.Packaging;

    using MjWpfForms;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;

    public partial class ProductIOReportUC : MdiChildCommon
    {
        /// <summary>
        /// Builds each query in sSQL and runs the previous one just before the string is reused,
        /// appending every result to GetInOutQtySQL_Dt through Union. The last query built is run
        /// after all the branches. The accumulated table is returned and also stays in the field.
        /// </summary>
        private DataTable GetInOutQtySQL_Datatable()
        {
            string sSQL = string.Empty;

            // Clears any table left from an earlier call so the purchase query below seeds a fresh
            // one instead of being unioned onto old rows.
            GetInOutQtySQL_Dt = null;

            // First source: purchase lines (buy_m header, buy_d lines) of plain products, every
            // row an incoming quantity with sect 0 and inoutDiv 0. This query selects no out_qty;
            // that column is added to the table after it runs.
            sSQL += " SELECT s.pcode AS keycode, s.scode, s.qty as in_qty, m.dealdate";

            // With chkNoBuyVat checked, the unit price leaves out VAT; for example, tot_amt 11000,
            // vat 1000 and qty 10 give price 1000. A line whose division yields null gets price 0
            // through the ISNULL test.
            if ((bool)chkNoBuyVat.IsChecked) {
                sSQL += ", IIF(ISNULL( (s.tot_amt - s.vat) / s.qty) , 0, (s.tot_amt - s.vat) / s.qty ) as price, IIF(s.cost_amt = -1, (s.tot_amt - s.vat) / s.qty, s.cost_amt ) AS cost_amt";
            } else {
                // Without the VAT option, the unit price includes VAT: tot_amt 11000 and qty 10
                // give 1100. In both branches, a stored cost_amt of -1 means no cost was saved, so
                // the computed unit price is used as the cost.
                sSQL += ", IIF(ISNULL( s.tot_amt / s.qty) , 0, s.tot_amt / s.qty ) as price, IIF(s.cost_amt = -1, s.tot_amt / s.qty, s.cost_amt ) AS cost_amt";
            }
            // The customer's comp_alias goes into cust_remarks so the report can show who the
            // goods came from.
            sSQL += ", s.remarks, c.comp_alias AS cust_remarks, 0 AS inoutDiv, s.data_created, s.data_updated,  0 AS sect , s.slip_type";
            sSQL += " FROM buy_m AS m";
            sSQL += " INNER JOIN buy_d AS s on (m.midx = s.midx)";
            // set_yn = 0 keeps set products out of this query; their components are reported by
            // the buy_d_set query that follows.
            sSQL += " INNER JOIN product_m AS p on (s.pcode = p.code AND p.set_yn = 0)";
            sSQL += " INNER JOIN customers AS c on (m.ccode = c.code)";

            //거래처분류1
            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                // This join is added under exactly the same condition as the cust_cate_code filter
                // further down. Keep the two in step when changing either one, because the join
                // only narrows the rows to customers whose category row exists.
                sSQL += " INNER JOIN customer_category as cc on (c.cust_cate_code = cc.code)";
            }

            //거래처분류2
            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN customer_category2 as cc2 on (c.cust_cate2_code = cc2.code)";
            }

            //거래처분류3
            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN customer_category3 as cc3 on (c.cust_cate3_code = cc3.code)";
            }

            //상품분류
            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                // The product_category join is added only when no specific product code is chosen,
                // which is the same condition under which the pc.code2 filter is appended. Without
                // this join, the pc alias in that filter would not exist.
                sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            //상품그룹1
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            //상품그룹2
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            //조건일자 기간일 경우
            if ((bool)chkTerm.IsChecked)
            {
                // BETWEEN includes both ends, so rows dated on either boundary day are kept. The
                // dates go into #-delimited literals in yyyy-MM-dd form.
                sSQL += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            }
            else
            {
                // With no date range, WHERE 1 = 1 still opens the clause, so every later filter
                // can begin with AND whichever branch ran.
                sSQL += " WHERE 1 = 1 ";
            }

            // A multi-customer selection takes precedence over the single Code. ResultMutiCode is
            // appended straight after m.ccode with no operator, so it must carry its own
            // comparison, such as an IN list.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            { //고객코드 조건 추가
                // The single customer code is inserted without quotes, so it is compared as a
                // number.
                if (fbCustomersBuy.Code != "" && fbCustomersBuy.Code != null)  //고객코드 1명 조건
                    sSQL += string.Format(" and m.ccode = {0}", fbCustomersBuy.Code);
            }
            else
            { //고객코드 조건 추가  콤마로 여러명
                sSQL += string.Format(" and m.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }

            // Index 0 of each category combo means no filter. Any higher index compares the
            // customer's own category code with the combo's SelectedValue.
            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                sSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            }

            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            }

            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            }

            // The office filter applies to the slip header (m.ocode), but the storehouse filter
            // below applies to each line (s.scode).
            if (cmbOffice.SelectedIndex > 0)
            {
                sSQL += " AND m.ocode = " + cmbOffice.SelectedValue;
            }

            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sSQL += " AND s.scode = " + cmbStoreHouses.SelectedValue;
            }

            // When ConvertToInt yields a positive product code, that exact product is used, and
            // the name and product-category filters in the else branch are skipped.
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sSQL += " AND s.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    // No wildcards are added around the typed text, so the match is exact unless
                    // the user types LIKE wildcards. Single quotes are doubled, so O'Neil is sent
                    // as 'O''Neil'.
                    sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    // This is a prefix match on code2: a selected value of 01 matches 01, 0101,
                    // 0102 and any other code2 starting with 01.
                    sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }
            // Lines with zero quantity are left out; the price and cost expressions above divide
            // by s.qty.
            sSQL += " AND  s.qty <> 0";

            // The field is still null from the reset at the top, so this first result becomes the
            // base table.
            if (GetInOutQtySQL_Dt == null)
            {
                GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                // Inserts out_qty at position 3, right after in_qty, so the base table has the
                // same column order as the later queries, which all select out_qty fourth. On the
                // purchase rows this column holds no value.
                GetInOutQtySQL_Dt.Columns.Add("out_qty", typeof(Double)).SetOrdinal(3);
            }

            // The next query, for purchased set components, is only built here; it runs either
            // inside the customer block below, at the chkShowStocked step, or at the very end.
            sSQL = string.Empty;

            // Second source: the components of purchased set lines. buy_d_set is matched to its
            // slip line by midx and seq, giving one row per component with ds.qty as the incoming
            // quantity, sect 8 and inoutDiv 1.
            sSQL += " SELECT ds.pcode AS keycode, s.scode, ds.qty AS in_qty, 0.0 AS out_qty, m.dealdate";

            if ((bool)chkNoBuyVat.IsChecked)
            {
                // The slip line's amount is divided by the component quantity; for example,
                // tot_amt 12000, vat 0 and ds.qty 4 give price 3000. A cost_amt of -1 falls back
                // to that same figure.
                sSQL += ", IIF(ISNULL( (s.tot_amt - s.vat) / ds.qty) , 0, (s.tot_amt - s.vat) / ds.qty ) as price, IIF(s.cost_amt = -1, (s.tot_amt - s.vat) / ds.qty, s.cost_amt ) AS cost_amt";
            }
            else
            {
                sSQL += ", IIF(ISNULL( s.tot_amt / ds.qty) , 0, s.tot_amt / ds.qty ) as price, IIF(s.cost_amt = -1, s.tot_amt / ds.qty, s.cost_amt ) AS cost_amt";
            }

            sSQL += ", s.remarks,  ";
            // Labels the remark by the kind of product on the slip line: set_yn 1 gets one fixed
            // label, and set_yn 2 gets one of two labels depending on boru_x_box_yn. Each label is
            // followed by the line's product name and its quantity. Any other set_yn value leaves
            // cust_remarks null.
            sSQL += " SWITCH ( p.set_yn = 1, c.comp_alias  & ' / 세트: '  &  s.pname  & ' ('  & s.qty  & ')',";
            sSQL += " p.set_yn = 2 AND p.boru_x_box_yn = 0, c.comp_alias  & ' / 볼: ' & s.pname & ' (' & s.qty & ')',";
            sSQL += " p.set_yn = 2 AND p.boru_x_box_yn <> 0, c.comp_alias  & ' / 박스: ' & s.pname & ' (' & s.qty & ')') as cust_remarks,";
            sSQL += " 1 As inoutDiv, s.data_created, s.data_updated, 8 AS sect,  s.slip_type";
            // The nested parentheses group each join with everything before it; keep them balanced
            // when adding or removing a join in this FROM clause.
            sSQL += " FROM ((((buy_m AS m";
            sSQL += " INNER JOIN buy_d AS s on (m.midx = s.midx))";
            sSQL += " INNER JOIN buy_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq))";
            // There is no set_yn filter here, and p is the product on the slip line, so the
            // category and group filters below test the set product rather than the component.
            sSQL += " INNER JOIN product_m as p on (s.pcode = p.code))";
            sSQL += " INNER JOIN customers as c on (m.ccode = c.code))";

            //거래처분류1
            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN customer_category as cc on (c.cust_cate_code = cc.code)";
            }

            //거래처분류2
            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN customer_category2 as cc2 on (c.cust_cate2_code = cc2.code)";
            }

            //거래처분류3
            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN customer_category3 as cc3 on (c.cust_cate3_code = cc3.code)";
            }

            //상품분류
            if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }

            //상품그룹1
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }

            //상품그룹2
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }

            //조건일자 기간일 경우
            if ((bool)chkTerm.IsChecked)
            {
                sSQL += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            }
            else
            {
                sSQL += " WHERE 1 = 1 ";
            }

            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            { //고객코드 조건 추가
                if (fbCustomersBuy.Code != "" && fbCustomersBuy.Code != null)  //고객코드 1명 조건
                    sSQL += string.Format(" and m.ccode = {0}", fbCustomersBuy.Code);
            }
            else
            { //고객코드 조건 추가  콤마로 여러명
                sSQL += string.Format(" and m.ccode {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                sSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            }

            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            }

            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            }

            if (cmbOffice.SelectedIndex > 0)
            {
                sSQL += " AND m.ocode = " + cmbOffice.SelectedValue;
            }

            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sSQL += " AND s.scode = " + cmbStoreHouses.SelectedValue;
            }

            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                // A chosen product code is matched against the component (ds.pcode), so the report
                // shows that product even when it was bought only as part of a set.
                sSQL += " AND ds.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    // A typed name is matched against component products listed in product_set, so
                    // a component named like the text is found through any set that contains it.
                    sSQL += " AND ds.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''");
                    sSQL += "')";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }
            // This quantity test is on the slip line (s.qty), not on the component quantity
            // ds.qty.
            sSQL += " AND  s.qty <> 0";

            // The block depends only on Code. A selection held only in ResultMutiCode does not
            // skip it, and a null Code does not equal string.Empty, so it skips the block as a
            // chosen customer would. With a customer chosen, the moves and adjustments, which
            // carry no customer, are not queried.
            if (fbCustomersBuy.Code == string.Empty)
            {
                if (GetInOutQtySQL_Dt == null)
                {
                    // This runs the set-component purchase query built above.
                    GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                }
                else
                {
                    DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                    GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
                }

                sSQL = string.Empty;

                // Third source: warehouse moves, seen from the receiving storehouse (scode_i),
                // reported as incoming quantity with sect 1. Both price and cost_amt are the
                // move's own price.
                sSQL += " SELECT s.pcode AS keycode, s.scode_i AS scode, s.qty AS in_qty, 0 AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, ";
                // The remark puts the source storehouse name between two fixed labels.
                sSQL += " concat(concat('창고이동入 (',sh.name),'出)') as cust_remarks, 0 As inoutDiv, s.data_created, s.data_updated, 1 AS sect, 0 AS slip_type";
                sSQL += " FROM stock_move as s";
                sSQL += " INNER JOIN product_m as p on (s.pcode = p.code AND p.set_yn = 0)";
                // This joins on the source storehouse (scode_o), so sh.name is where the goods
                // came from, while the row's scode is where they went.
                sSQL += " INNER JOIN storehouses as sh on (s.scode_o = sh.code)";

                //상품분류
                if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                }

                //상품그룹1
                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                }

                //상품그룹2
                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                }


                //조건일자 기간일 경우
                if ((bool)chkTerm.IsChecked)
                {
                    sSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                }
                else
                {
                    sSQL += " WHERE 1 = 1 ";
                }

                // Office and storehouse filters use the receiving side (ocode_i, scode_i), so a
                // selected storehouse shows only the moves into it.
                if (cmbOffice.SelectedIndex > 0)
                {
                    sSQL += " AND s.ocode_i = " + cmbOffice.SelectedValue.ToString();
                }

                if (cmbStoreHouses.SelectedIndex > 0)
                {
                    sSQL += " AND s.scode_i = " + cmbStoreHouses.SelectedValue.ToString();
                }

                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND s.pcode = " + fbProduct.Code;
                }
                else
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";

                    }

                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
                }

                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                }

                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                }

                // This runs the incoming-move query; the adjustment query built next runs at the
                // chkShowStocked step or at the very end.
                if (GetInOutQtySQL_Dt == null)
                {
                    GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                }
                else
                {
                    DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                    GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
                }

                sSQL = string.Empty;

                // Fourth source: stock adjustments that add stock, with sect 2 and the fixed
                // remark label. No customer filters apply because stock_edit is not joined to
                // customers.
                sSQL += " SELECT s.pcode AS keycode, s.scode, s.qty AS in_qty, 0 AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, '재고조정入' as cust_remarks, 0 As inoutDiv, s.data_created,  s.data_updated, 2 AS sect, 0 AS slip_type";
                sSQL += " FROM stock_edit as s";
                sSQL += " INNER JOIN product_m as p on (s.pcode = p.code AND p.set_yn = 0)";

                //상품분류
                if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                }

                //상품그룹1
                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                }

                //상품그룹2
                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                }

                //조건일자 기간일 경우
                if ((bool)chkTerm.IsChecked)
                {
                    sSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                }
                else
                {
                    sSQL += " WHERE 1 = 1 ";
                }

                if (cmbOffice.SelectedIndex > 0)
                {
                    sSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
                }

                if (cmbStoreHouses.SelectedIndex > 0)
                {
                    sSQL += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
                }

                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND s.pcode = " + fbProduct.Code;
                }
                else
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";

                    }

                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
                }

                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                }

                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                }
                // Only positive adjustments count as incoming. Negative ones are reported as
                // outgoing by the sect 5 query, and zero ones appear in neither.
                sSQL += " AND s.qty > 0";
            }

            // When chkShowStocked is checked, every outgoing query is skipped and the query still
            // pending runs at the very end. IsChecked is a nullable bool, so an indeterminate
            // state does not equal false and is handled as checked.
            if (chkShowStocked.IsChecked == false)
            {
                if (GetInOutQtySQL_Dt == null)
                {
                    // The pending query here is the positive-adjustment query when Code is empty,
                    // or the set-component purchase query when a customer is chosen.
                    GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                }
                else
                {
                    DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                    GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
                }

                sSQL = string.Empty;

                // Fifth source: sale lines of plain products, reported as outgoing quantity with
                // sect 3. A cost_amt of -1 falls back to the sale price.
                sSQL += " SELECT s.pcode AS keycode, s.scode, 0 AS in_qty, s.qty AS out_qty, m.dealdate, s.price, IF(s.cost_amt = -1, s.price, s.cost_amt) AS cost_amt, s.remarks, c.comp_alias AS cust_remarks , 1 AS inoutDiv, s.data_created, s.data_updated, 3 AS sect, s.slip_type";
                sSQL += " FROM sale_m as m";
                sSQL += " INNER JOIN sale_d as s on (m.midx = s.midx)";
                sSQL += " INNER JOIN product_m as p on (s.pcode = p.code AND p.set_yn = 0)";
                sSQL += " INNER JOIN customers as c on (m.ccode = c.code)";

                //거래처분류1
                if (cmbCustomerCategory.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN customer_category as cc on (c.cust_cate_code = cc.code)";
                }

                //거래처분류2
                if (cmbCustomerCategory2.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN customer_category2 as cc2 on (c.cust_cate2_code = cc2.code)";
                }

                //거래처분류3
                if (cmbCustomerCategory3.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN customer_category3 as cc3 on (c.cust_cate3_code = cc3.code)";
                }

                //상품분류
                if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                }

                //상품그룹1
                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                }

                //상품그룹2
                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                }

                //조건일자 기간일 경우
                if ((bool)chkTerm.IsChecked)
                {
                    sSQL += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                }
                else
                {
                    sSQL += " WHERE 1 = 1 ";
                }

                // The multi-customer list is checked first and the single code second; this
                // matches the purchase query's rule in the opposite order.
                if (fbCustomersBuy.ResultMutiCode != "" && fbCustomersBuy.ResultMutiCode != null)
                { //고객코드 조건 추가  콤마로 여러명
                    sSQL += string.Format(" and m.ccode {0}", fbCustomersBuy.ResultMutiCode);
                }
                else if (fbCustomersBuy.Code != string.Empty)
                {
                    sSQL += " AND m.ccode = " + fbCustomersBuy.Code;
                }

                if (cmbCustomerCategory.SelectedIndex > 0)
                {
                    sSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                }

                if (cmbCustomerCategory2.SelectedIndex > 0)
                {
                    sSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                }

                if (cmbCustomerCategory3.SelectedIndex > 0)
                {
                    sSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                }

                if (cmbOffice.SelectedIndex > 0)
                {
                    sSQL += " AND m.ocode = " + cmbOffice.SelectedValue;
                }

                if (cmbStoreHouses.SelectedIndex > 0)
                {
                    sSQL += " AND s.scode = " + cmbStoreHouses.SelectedValue;
                }

                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND s.pcode = " + fbProduct.Code;
                }
                else
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";
                    }

                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
                }

                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                }

                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                }

                // The outgoing moves, negative adjustments and sold set components are queried
                // only when no customer code is entered, which is the same gate used for the
                // incoming side.
                if (fbCustomersBuy.Code == string.Empty)
                {
                    if (GetInOutQtySQL_Dt == null)
                    {
                        // This runs the sale-line query.
                        GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                    }
                    else
                    {
                        DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                        GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
                    }

                    sSQL = string.Empty;

                    // Sixth source: warehouse moves, seen from the sending storehouse (scode_o),
                    // reported as outgoing quantity with sect 4.
                    sSQL += " SELECT s.pcode AS keycode, s.scode_o AS scode, 0 AS in_qty, s.qty AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, concat(concat('창고이동出 (',sh.name),'入)') AS cust_remarks, 1 AS inoutDiv, s.data_created, s.data_updated, 4 AS sect, 0 AS slip_type";
                    sSQL += " FROM stock_move as s";
                    sSQL += " INNER JOIN product_m as p on (s.pcode = p.code AND p.set_yn = 0)";
                    // This joins on the receiving storehouse, so the remark names where the goods
                    // went.
                    sSQL += " INNER JOIN storehouses as sh on (s.scode_i = sh.code)";

                    //상품분류
                    if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    }

                    //상품그룹1
                    if (cmbProductGroup1.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                    }

                    //상품그룹2
                    if (cmbProductGroup2.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                    }

                    //조건일자 기간일 경우
                    if ((bool)chkTerm.IsChecked)
                    {
                        sSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                    }
                    else
                    {
                        sSQL += " WHERE 1 = 1 ";
                    }

                    // Office and storehouse filters use the sending side (ocode_o, scode_o), so
                    // they mirror the incoming-move query.
                    if (cmbOffice.SelectedIndex > 0)
                    {
                        sSQL += " AND s.ocode_o = " + cmbOffice.SelectedValue.ToString();
                    }

                    if (cmbStoreHouses.SelectedIndex > 0)
                    {
                        sSQL += " AND s.scode_o = " + cmbStoreHouses.SelectedValue.ToString();
                    }

                    if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    {
                        sSQL += " AND s.pcode = " + fbProduct.Code;
                    }
                    else
                    {
                        if (fbProduct.Text != string.Empty)
                        {
                            sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";
                        }

                        if (cmbProductCategory.SelectedIndex > 0)
                        {
                            sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                        }
                    }

                    if (cmbProductGroup1.SelectedIndex > 0)
                    {
                        sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                    }

                    if (cmbProductGroup2.SelectedIndex > 0)
                    {
                        sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                    }

                    if (GetInOutQtySQL_Dt == null)
                    {
                        // This runs the outgoing-move query.
                        GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                    }
                    else
                    {
                        DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                        GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
                    }

                    sSQL = string.Empty;

                    // Seventh source: negative stock adjustments. Multiplying by -1 turns the
                    // quantity positive, so an adjustment of -5 gives out_qty 5 with sect 5.
                    sSQL += " SELECT s.pcode AS keycode, s.scode, 0 AS in_qty, s.qty*-1 AS out_qty, s.dealdate, s.price, s.price AS cost_amt, s.remarks, '재고조정出' as cust_remarks, 1 As inoutDiv, s.data_created, s.data_updated, 5 AS sect, 0 AS slip_type";
                    sSQL += " FROM stock_edit as s";
                    sSQL += " INNER JOIN product_m as p on (s.pcode = p.code AND p.set_yn = 0)";

                    //상품분류
                    if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    }

                    //상품그룹1
                    if (cmbProductGroup1.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                    }

                    //상품그룹2
                    if (cmbProductGroup2.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                    }

                    //조건일자 기간일 경우
                    if ((bool)chkTerm.IsChecked)
                    {
                        sSQL += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                    }
                    else
                    {
                        sSQL += " WHERE 1 = 1 ";
                    }

                    if (cmbOffice.SelectedIndex > 0)
                    {
                        sSQL += " AND s.ocode = " + cmbOffice.SelectedValue.ToString();
                    }

                    if (cmbStoreHouses.SelectedIndex > 0)
                    {
                        sSQL += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
                    }

                    if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    {
                        sSQL += " AND s.pcode = " + fbProduct.Code;
                    }
                    else
                    {
                        if (fbProduct.Text != string.Empty)
                        {
                            sSQL += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";

                        }

                        if (cmbProductCategory.SelectedIndex > 0)
                        {
                            sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                        }
                    }

                    if (cmbProductGroup1.SelectedIndex > 0)
                    {
                        sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                    }

                    if (cmbProductGroup2.SelectedIndex > 0)
                    {
                        sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                    }
                    // This keeps only stock-reducing adjustments, the counterpart of the s.qty > 0
                    // test in the sect 2 query.
                    sSQL += " AND s.qty < 0";

                    if (GetInOutQtySQL_Dt == null)
                    {
                        // This runs the negative-adjustment query; the sold-set-component query
                        // built next runs at the very end.
                        GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
                    }
                    else
                    {
                        DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                        GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
                    }

                    sSQL = string.Empty;

                    // Eighth source: the components of sold set lines, one row per component with
                    // ds.qty as the outgoing quantity and sect 7. The price is the component's
                    // saleprice from product_d, which is also used as the cost when ds.cost_amt is
                    // -1.
                    sSQL += " SELECT ds.pcode AS keycode, s.scode, 0 AS in_qty, ds.qty AS out_qty, m.dealdate, d.saleprice, IF(ds.cost_amt = -1, d.saleprice, ds.cost_amt) AS cost_amt, s.remarks, ";
                    sSQL += " SWITCH ( p.set_yn = 1, c.comp_alias  & ' / 세트: '  &  s.pname  & ' ('  & s.qty  & ')',";
                    sSQL += " p.set_yn = 2 AND p.boru_x_box_yn = 0, c.comp_alias  & ' / 볼: ' & s.pname & ' (' & s.qty & ')',";
                    sSQL += " p.set_yn = 2 AND p.boru_x_box_yn <> 0, c.comp_alias  & ' / 박스: ' & s.pname & ' (' & s.qty & ')') as cust_remarks,";
                    sSQL += " 1 As inoutDiv, s.data_created, s.data_updated, 7 AS sect,  s.slip_type";
                    sSQL += " FROM ((((sale_m as m";
                    sSQL += " INNER JOIN sale_d as s on (m.midx = s.midx))";
                    sSQL += " INNER JOIN sale_d_set as ds on (s.midx = ds.midx AND s.seq = ds.seq))";
                    sSQL += " INNER JOIN product_m as p on (s.pcode = p.code))";
                    // The product_d join requires a row for this component at the slip's office
                    // (m.ocode), so a component without one is dropped from the result.
                    sSQL += " INNER JOIN product_d as d on (ds.pcode = d.pcode AND d.ocode = m.ocode)) ";
                    sSQL += " INNER JOIN customers as c on (m.ccode = c.code)";

                    //상품분류
                    if (GMod.ConvertToInt(fbProduct.Code) <= 0 && cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
                    }

                    //상품그룹1
                    if (cmbProductGroup1.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
                    }

                    //상품그룹2
                    if (cmbProductGroup2.SelectedIndex > 0)
                    {
                        sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
                    }

                    //조건일자 기간일 경우
                    if ((bool)chkTerm.IsChecked)
                    {
                        sSQL += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                    }
                    else
                    {
                        sSQL += " WHERE 1 = 1 ";
                    }

                    // The customer-category filters compare columns of c directly; this query adds
                    // no category-table joins.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    }

                    if (cmbCustomerCategory2.SelectedIndex > 0)
                    {
                        sSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    }

                    if (cmbCustomerCategory3.SelectedIndex > 0)
                    {
                        sSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    }

                    if (cmbOffice.SelectedIndex > 0)
                    {
                        sSQL += " AND m.ocode = " + cmbOffice.SelectedValue.ToString();
                    }

                    if (cmbStoreHouses.SelectedIndex > 0)
                    {
                        sSQL += " AND s.scode = " + cmbStoreHouses.SelectedValue.ToString();
                    }

                    if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    {
                        // As in the purchase-set query, the chosen product code is matched against
                        // the component (ds.pcode), not the set on the slip line.
                        sSQL += " AND ds.pcode = " + fbProduct.Code;
                    }
                    else
                    {
                        if (fbProduct.Text != string.Empty)
                        {
                            sSQL += " AND ds.pcode IN ( SELECT child_pcode FROM product_set AS pset INNER JOIN product_m AS pm ON (pset.child_pcode = pm.code) WHERE pm.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''");
                            sSQL += "')";
                        }

                        if (cmbProductCategory.SelectedIndex > 0)
                        {
                            sSQL += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                        }
                    }

                    if (cmbProductGroup1.SelectedIndex > 0)
                    {
                        sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                    }

                    if (cmbProductGroup2.SelectedIndex > 0)
                    {
                        sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                    }
                }
            }
            

            // Runs the last query built: the sold-set-component query when Code is empty and
            // chkShowStocked is unchecked; the positive-adjustment query when Code is empty and it
            // is checked; the sale-line query with a customer and the box unchecked; or the
            // set-component purchase query with a customer and the box checked.
            if (GetInOutQtySQL_Dt == null)
            {
                GetInOutQtySQL_Dt = GVar.Db.GetDataTable(sSQL, true);
            }
            else
            {
                DataTable tmpDt = GVar.Db.GetDataTable(sSQL, true);
                GetInOutQtySQL_Dt = Union(GetInOutQtySQL_Dt, tmpDt);
            }

            // The same table is left in GetInOutQtySQL_Dt, so it stays available after the call.
            return GetInOutQtySQL_Dt;
        }
    }
}
