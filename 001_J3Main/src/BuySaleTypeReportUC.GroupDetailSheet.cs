/*
 * Builds, runs and shows a per-customer sales and receipts summary on sheet 9, and handles
 * double-clicks on grid 1. Refresh_Sheet9 reads the on-screen controls into a customer-level WHERE
 * fragment and the date bounds. It then passes them to GetSQL1, which computes opening, carried,
 * period, same-day and closing balances, or to GetSQL2, which only sums sale lines when a product
 * category is chosen. The SQL it runs is bound to dataGrid9 through m_dtTable. Both builders read
 * the same controls and the shared table-name fields m_TableName_M, m_TableName_D and
 * m_sTableName2. The double-click handler opens either a single slip or a monthly sales panel,
 * depending on cmbSumType1.
 */
using MjLib;
using MjLib.DB;
using MjWpfForms;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace J3Main
{
    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        // 세부항목으로 리스트(sheet9)
        private void Refresh_Sheet9(bool isSkipMsgBox = false)
        {
            string sSQL = string.Empty;

            string sCharge = string.Empty;
            string sBaseField = string.Empty;
            string sLastMonth = string.Empty;
            string sDateTo = string.Empty;
            string sDateFrom = string.Empty;
            string sWHERE = string.Empty;

            // The wait cursor and dialog go up before any query is built, and both are taken down
            // at the end of the method.
            this.Cursor = Cursors.Wait;
            WaitDialog WaitMsg = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");


            // sBaseField is placed verbatim into subquery a as basebaln, so it must be a column
            // expression valid over customers and customer_begin_balance.
            sBaseField = m_sFieldName;
            // Index 0 filters by the customer's own charge_code; the other modes filter by the
            // charge_code on each slip detail line.
            if (CmbUserType.SelectedIndex == 0)
            {
                sCharge = "c.charge_code";
            }
            else
            {
                sCharge = "sd.charge_code";
                if (fbEmployees.Code != string.Empty)
                {
                    // With a seller or entrant filter, the opening balance becomes the literal 0,
                    // because it is stored per customer and not per slip line. GetSQL1 empties
                    // subquery b to match.
                    sBaseField = "0";
                }
            }

            // For example, if SelectedDate1 is the 15th of a month, sDateTo is the 14th, so the
            // carried range ends just before the report range starts.
            sDateTo = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");
            // The returned month has the form yyyy-MM. It is used here with "-01" appended and, in
            // GetSQL1, with the dash removed to match customer_begin_balance.yyyymm.
            sLastMonth = DbObject.Options.GetLastBeginMonth(GVar.Db, this.dtpDate.SelectedDate1);
            // The carried amount (b) runs from the first day of the opening-balance month through
            // the day before SelectedDate1. It bridges the stored balance to the report range.
            sDateFrom = sLastMonth + "-01";

            // A month part of 00 would form an invalid date. Moving it to January of year 0000
            // lets the carried range start before any slip.
            if (sDateFrom == "0000-00-01")
            {
                sDateFrom = "0000-01-01";
            }

            // Index 0 of each of these combo boxes means no filter.
            if (cmbOffice.SelectedIndex > 0)
            {
                sWHERE = " AND (c.ocode = " + cmbOffice.SelectedValue + ")";
            }

            // This filter is always added: customers marked for both business modes, or for the
            // current m_bizMode, are kept.
            sWHERE += " AND (c.biztype = " + (int)BizMode.BOTH + " OR c.biztype = " + (int)m_bizMode + ")";

            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                sWHERE += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;

            }
            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sWHERE += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            }

            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sWHERE += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            }

            // When checked, only customers whose hidden flag is 0 are listed.
            if (chkCustHidden.IsChecked == true)
            {
                sWHERE += " AND c.hidden = 0";

            }

            // Without a product category, the full balance query is used. With one, GetSQL2
            // reports only the matching sales, since balances cannot be split by product category.
            if (cmbProductCategory.SelectedIndex == 0)
            {
                sSQL = GetSQL1(sBaseField, sCharge, sLastMonth, sDateTo, sDateFrom, sWHERE);
            }
            else
            {
                // GetSQL2 receives only the customer-level filters. It appends the product,
                // employee, slip and search filters itself.
                sSQL = GetSQL2(sWHERE, sCharge);
            }

            try
            {
                // The new table replaces m_dtTable and becomes the grid's source below.
                m_dtTable = GVar.Db.GetDataTable(sSQL, true, false);
            }
            catch (Exception ex)
            {
                // On a query failure, the error is reported and the grid keeps its previous rows.
                GMod.ExceptionCommon(ex, true, "");
                return;
            }

            // An empty result still reaches the binding below, so the grid is cleared rather than
            // left with old rows.
            if (m_dtTable.Rows.Count == 0)
            {
                WaitMsg.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }

            dataGrid9.ItemsSource = m_dtTable;
            dataGrid9.Focus();

            WaitMsg.Close();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Returns one SELECT that left-joins four sources per customer: a gives the opening
        /// balance row for sLastMonth, b the amount carried from the start of that month to
        /// sDateTo, c the sales in the report range, and d the receipts in it. For example,
        /// basebaln 100, b 20, sale 50 with discount 5, and receipt 30 with discount 2 give
        /// prev_price 120 and bal_price 120 + 50 - 30 - 5 - 2 = 133.
        /// </summary>
        private string GetSQL1(string sBaseField, string sCharge, string sLastMonth, string sDateTo, string sDateFrom, string _sWHERE)
        {
            string result = string.Empty;
            // sWHERE collects employee, product, slip and search filters that reference sd, p, pc
            // and m. rWHERE keeps only the customer-level filters: the caller's and the chosen
            // customer. It is used wherever those tables are not joined: subquery a, the payments
            // table and the light sale joins.
            string sWHERE = _sWHERE;
            string rWHERE = _sWHERE;

            // Employee filters go only into sWHERE, because modes 1 and 2 reference sd. Mode 0 is
            // added to subquery a separately below.
            if (fbEmployees.Code != string.Empty)
            {
                switch (CmbUserType.SelectedIndex)  // 0=담당자, 1=판매자, 2=기입력자
                {
                    case 0:
                        sWHERE += " AND c.charge_code = " + fbEmployees.Code;
                        break;
                    case 1:
                        sWHERE += " AND sd.charge_code = " + fbEmployees.Code;
                        break;
                    case 2:
                        sWHERE += " AND sd.charge_code = " + fbEmployees.Code;
                        break;
                }
            }

            // A multi-selection takes precedence over the single customer code, as on the other
            // sheets; ResultMutiCode carries its own " in (...)".
            if (fbCustomersBuy.ResultMutiCode != "" && fbCustomersBuy.ResultMutiCode != null)
            {
                sWHERE += " AND c.code" + fbCustomersBuy.ResultMutiCode;
                rWHERE += " AND c.code" + fbCustomersBuy.ResultMutiCode;
            }
            else if (fbCustomersBuy.Code != string.Empty)
            {
                sWHERE += " AND c.code = " + fbCustomersBuy.Code;
                rWHERE += " AND c.code = " + fbCustomersBuy.Code;
                // A project filter applies only when a single customer is chosen, not with a
                // multi-selection.
                if (fbProject.Code != string.Empty)
                {
                    sWHERE += " AND sd.gcode = " + fbProject.Code;
                }
            }

            // Index 1 keeps lines without sd.taxno, index 2 lines with one, and index 0 adds
            // nothing.
            if (cmbRecvPrn2.SelectedIndex == 1)
            {
                sWHERE += " AND sd.taxno IS NULL";
            }
            else if (cmbRecvPrn2.SelectedIndex == 2)
            {
                sWHERE += " AND sd.taxno IS NOT NULL";
            }

            // The receipt filter only counts while cmbRecvPrn1 is visible, whatever index it
            // holds.
            if (cmbRecvPrn1.IsVisible && cmbRecvPrn1.SelectedIndex == 1)
            {
                sWHERE += " AND m.receipt_yn = 0";
            }
            else if (cmbRecvPrn1.IsVisible && cmbRecvPrn1.SelectedIndex == 2)
            {
                sWHERE += " AND m.receipt_yn = true";
            }

            // Limits the rows to slips created by the logged-in user, unless the admin view is
            // also checked.
            if (chkViewMe.IsChecked == true && chkViewAdmin.IsChecked == false)
            {
                sWHERE += " AND m.data_creator = " + GVar.LoginUser.UserCode;
            }



            // A multi-selection takes precedence over the single product code. A non-numeric
            // code, or one of 0 or below, counts as no product, so the name match and the VAT
            // filter apply instead.
            if (fbProduct.ResultMutiCode != "" && fbProduct.ResultMutiCode != null)
            {
                sWHERE += " AND sd.pcode" + fbProduct.ResultMutiCode;
            }
            else if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sWHERE += " AND sd.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    // Single quotes are doubled to keep the text inside the SQL literal. No
                    // wildcard is added, so the pattern is exactly what the user typed.
                    sWHERE += " AND sd.pname LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                }

                if (cmbProdVat.SelectedIndex > 0)
                {
                    // The index is shifted by one: index 1 gives tax_yn = 0, index 2 gives tax_yn
                    // = 1.
                    sWHERE += " AND p.tax_yn = " + (cmbProdVat.SelectedIndex - 1);
                }
            }


            // Prefix match: every category whose code2 starts with the selected value is included.
            if (cmbProductCategory.SelectedIndex > 0)
                sWHERE += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";

            if (cmbProductGroup1.SelectedIndex > 0)
                sWHERE += " AND p.prod_cate_code2 = " + cmbProductGroup1.SelectedValue;

            if (cmbProductGroup2.SelectedIndex > 0)
                sWHERE += " AND p.prod_cate_code3 = " + cmbProductGroup2.SelectedValue;

            if (cmbProductMaker.SelectedIndex > 0)
                sWHERE += " AND p.maker_code = " + cmbProductMaker.SelectedValue;

            // Index 1 keeps lines with quantity 0 or more, and index 2 keeps only negative
            // (return) lines.
            if (cmbReturn.SelectedIndex == 1)
            {
                sWHERE += " AND sd.qty >= 0"; // => 수량이 있는 것
            }
            else if (cmbReturn.SelectedIndex == 2)
            {
                sWHERE += " AND sd.qty < 0"; // => 반품인 것
            }


            // The search fragment is wrapped in parentheses so any OR inside it cannot escape the
            // preceding AND chain.
            if (!searchManageBox.IsEmpty())
            {
                sWHERE += " AND (" + searchManageBox.GetSQL() + ")";
            }

            // group_code and group_name come from the customer category, so rows group by category
            // and then by customer.
            result = " SELECT a.cust_cate_code as group_code, a.cust_name as group_name, a.code, a.comp_alias as cust_name";
            // Each value from a left-joined subquery is NULL when that customer has no rows there.
            // IIF(ISNULL(...), 0, ...) turns it into 0 so the sums stay numeric.
            result += ", IIF(ISNULL(a.basebaln), 0, a.basebaln) + IIF(ISNULL(b.sumval), 0, b.sumval) as prev_price";
            result += ", IIF(ISNULL(c.sumval), 0, c.sumval) as sale_price, IIF(ISNULL(d.sumval), 0, d.sumval) as recv_price, IIF(ISNULL(c.sumdc), 0, c.sumdc) as dc_price";
            // The day discount adds the sale-side and receipt-side discounts dated SelectedDate2.
            result += ", IIF(ISNULL(c.daysumdc), 0, c.daysumdc) + IIF(ISNULL(d.daysumdc), 0, d.daysumdc) as daydc_price, IIF(ISNULL(c.daysumval), 0, c.daysumval) as daysale_price, IIF(ISNULL(d.daysumval), 0, d.daysumval) as dayrecv_price";
            // bal_price is the opening plus carried amount, plus sales, minus receipts, minus both
            // discounts. It is the same expression that the zero filter at the end repeats.
            result += ", IIF(ISNULL(a.basebaln), 0, a.basebaln) + IIF(ISNULL(b.sumval), 0, b.sumval)";
            result += " + IIF(ISNULL(c.sumval), 0, c.sumval) - IIF(ISNULL(d.sumval), 0, d.sumval)";
            result += " - IIF(ISNULL(c.sumdc), 0, c.sumdc) - IIF(ISNULL(d.sumdc), 0, d.sumdc)  as bal_price";

            // One of these four parentheses wraps subquery a. The other three close one by one
            // after the joins of b, c and d, the nesting that the chained joins require.
            result += " FROM (((( ";

            // The inner joins keep only customers that have a category and a
            // customer_begin_balance row for sLastMonth. Other customers never appear in the
            // report.
            result += " SELECT c.cust_cate_code, cc.name as cust_name, c.code, c.comp_alias, " + sBaseField + " as basebaln";
            result += " FROM ((customers as c";
            result += " INNER JOIN customer_begin_balance as bc ON (c.code = bc.ccode))";
            result += " INNER JOIN customer_category as cc ON (c.cust_cate_code = cc.code))";
            // The yyyy-MM month becomes yyyymm by dropping the dash, for example "2023-07" to
            // "202307".
            result += " WHERE bc.yyyymm = " + sLastMonth.Replace("-", "");
            result += rWHERE;

            // Mode 0 filters on c.charge_code, which subquery a can see. rWHERE never carries the
            // employee filter, so it is added here.
            if (CmbUserType.SelectedIndex == 0 && fbEmployees.Code != string.Empty)
            {
                result += " AND " + sCharge + " = " + fbEmployees.Code;
            }

            result += " ORDER BY cc.name, c.cust_cate_code, c.comp_alias, c.code) as a";

            // 기초미수금 완료
            // 기간내거래처별합계
            result += " LEFT JOIN(";
            // Seller or entrant mode with an employee: b is built over "WHERE 1=0", so it has no
            // rows. The LEFT JOIN yields NULL, which reads as 0, and nothing is carried from
            // before the range. This matches basebaln being 0.
            if (CmbUserType.SelectedIndex != 0 && fbEmployees.Code != string.Empty)
            {
                result += " SELECT m.ccode, SUM(sd.tot_amt) as sumval";
                result += " FROM " + m_TableName_M + " as m";
                result += " INNER JOIN " + m_TableName_D + " as sd ON (m.midx = sd.midx)";
                result += " WHERE 1=0 GROUP BY m.ccode";
                result += " ) as b ON (a.code = b.ccode))";
            }
            else
            {
                // b adds two row sets per customer via UNION ALL: sale totals, and receipts
                // negated, so that receipts reduce the carried amount.
                result += " SELECT a.ccode, SUM(a.sumval) as sumval FROM(";
                result += " SELECT m.ccode, SUM(sd.tot_amt) as sumval";

                // The product tables are joined only when a product-related filter is set, because
                // only sWHERE refers to p and pc. Otherwise the lighter join uses rWHERE.
                if (fbProduct.Code != "" || fbProduct.ResultMutiCode != "" || cmbProductCategory.SelectedIndex > 0 ||
                            cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0 || cmbProductMaker.SelectedIndex > 0)
                {
                    result += " FROM (((((" + m_TableName_M + " as m";
                    result += " INNER JOIN " + m_TableName_D + " as sd ON (m.midx = sd.midx))";
                    result += " INNER JOIN customers as c ON (m.ccode = c.code))";
                    result += " INNER JOIN product_m as p on (sd.pcode = p.code))";
                    result += " INNER JOIN product_category as pc ON (p.prod_cate_code = pc.code))";
                    result += " INNER JOIN product_maker as pm ON (p.maker_code = pm.code))";

                    // sDateFrom and sDateTo are already yyyy-MM-dd strings; a string ignores the
                    // format specifier, so they are inserted unchanged.
                    result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
                    result += sWHERE;
                }
                else
                {
                    result += " FROM ((" + m_TableName_M + " as m";
                    result += " INNER JOIN " + m_TableName_D + " as sd ON (m.midx = sd.midx))";
                    result += " INNER JOIN customers as c ON (m.ccode = c.code))";
                    result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
                    result += rWHERE;
                };

                result += " GROUP BY m.ccode";
                result += " UNION ALL ";

                // Amount, discount and used points are all subtracted. For example, sales of 100
                // and a receipt of 60 with discount 5 and points 5 leave b at 30.
                result += " SELECT m.ccode, SUM(m.amount + m.dc + m.usepoint)*-1 as sumval";
                result += " FROM " + m_sTableName2 + " as m";
                result += " INNER JOIN customers as c ON (m.ccode = c.code)";
                result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", sDateFrom, sDateTo);
                result += rWHERE;
                result += " GROUP BY m.ccode ) as a ";

                // The outer sum merges each customer's sales row and receipt row into a single
                // carried amount.
                result += " GROUP BY a.ccode ORDER BY ccode";
                result += " ) as b ON (a.code = b.ccode))";
            }

            // 기간내오늘거래처별
            result += " LEFT JOIN (";

            // sd.dc is added back so sumval is the sale before discount. The discount is then
            // subtracted once, as sumdc, in bal_price.
            result += " SELECT m.ccode, SUM(sd.tot_amt + sd.dc) as sumval, SUM(sd.dc) as sumdc, ";
            // The day columns count only slips dated SelectedDate2, within the range that the
            // WHERE below already applies.
            result += " SUM( IF(m.dealdate = #" + dtpDate.SelectedDate2.ToString("yyyy-MM-dd") + "#, sd.tot_amt + sd.dc, 0)) as daysumval, ";
            result += " SUM( IF(m.dealdate = #" + dtpDate.SelectedDate2.ToString("yyyy-MM-dd") + "#, sd.dc, 0)) as daysumdc";


            if (fbProduct.Code != "" || fbProduct.ResultMutiCode != "" || fbProduct.ResultMutiCode != null
                    || cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0
                    || cmbProductGroup2.SelectedIndex > 0 || cmbProductMaker.SelectedIndex > 0)
            {
                result += " FROM (((((" + m_TableName_M + " as m";
                result += " INNER JOIN " + m_TableName_D + " as sd ON (m.midx = sd.midx))";
                result += " INNER JOIN customers as c ON (m.ccode = c.code))";
                result += " INNER JOIN product_m as p on (sd.pcode = p.code))";
                result += " INNER JOIN product_category as pc ON (p.prod_cate_code = pc.code))";
                result += " INNER JOIN product_maker as pm ON (p.maker_code = pm.code))";

                // The report range uses the control's Text1 and Text2 strings, unlike b, which
                // uses the carried range computed by the caller.
                result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                result += sWHERE;
            }
            else
            {
                result += " FROM ((" + m_TableName_M + " as m";
                result += " INNER JOIN " + m_TableName_D + " as sd ON (m.midx = sd.midx))";
                result += " INNER JOIN customers as c ON (m.ccode = c.code))";
                result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
                result += rWHERE;
            };

            result += " GROUP BY m.ccode ORDER BY m.ccode";
            result += " ) as c ON (a.code = c.ccode))";



            result += " LEFT JOIN (";
            // Unlike b, receipts here keep the discount apart: sumval is amount plus used points,
            // and sumdc is subtracted separately in bal_price.
            result += " SELECT m.ccode, SUM(m.amount + m.usepoint) AS sumval, SUM(m.dc) AS sumdc, ";
            result += " SUM( IF(m.dealdate = #" + dtpDate.SelectedDate2.ToString("yyyy-MM-dd") + "#, m.amount + m.usepoint, 0)) AS daysumval, ";
            result += " SUM( IF(m.dealdate = #" + dtpDate.SelectedDate2.ToString("yyyy-MM-dd") + "#, m.dc, 0)) AS daysumdc";

            result += " FROM " + m_sTableName2 + " as m";
            result += " INNER JOIN customers as c ON (m.ccode = c.code)";
            result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            result += rWHERE;
            result += " GROUP BY m.ccode ORDER BY m.ccode";
            result += " ) as d ON (a.code = d.ccode))";

            // Unless zero balances are included, customers whose closing balance is 0 are dropped.
            // The bal_price alias is not usable in WHERE, so the full expression is repeated.
            if (chkIncludeZero.IsChecked == false)
            {
                result += " WHERE IIF(ISNULL(a.basebaln), 0, a.basebaln) + IIF(ISNULL(b.sumval), 0, b.sumval) + IIF(ISNULL(c.sumval), 0, c.sumval)";
                result += " - IIF(ISNULL(d.sumval), 0, d.sumval) - IIF(ISNULL(c.sumdc), 0, c.sumdc) - IIF(ISNULL(d.sumdc), 0, d.sumdc) <> 0";
            }

            return result;
        }


        /// <summary>
        /// Returns one grouped query of sale lines in the report range, one row per customer. It
        /// has only sale and discount totals with their SelectedDate2 parts, and none of the
        /// balance or receipt columns of GetSQL1.
        /// </summary>
        private string GetSQL2(string _sWHERE, string sCharge)
        {
            string result = string.Empty;

            result = " SELECT c.cust_cate_code as group_code, cc.name as group_name, m.ccode, c.comp_alias as cust_name, ";
            result += " SUM(sd.tot_amt +sd.dc) as sale_price, SUM(sd.dc) as dc_price, ";
            result += " SUM( IF(m.dealdate = #" + dtpDate.SelectedDate2.ToString("yyyy-MM-dd") + "#, sd.tot_amt + sd.dc, 0)) as daysale_price, ";
            result += " SUM( IF(m.dealdate = #" + dtpDate.SelectedDate2.ToString("yyyy-MM-dd") + "#, sd.dc, 0)) as daydc_price ";

            // The product tables are always joined here, since the caller uses this query only
            // when a product category is chosen.
            result += " FROM ((((((" + m_TableName_M + " as m";
            result += " INNER JOIN " + m_TableName_D + " as sd ON (m.midx = sd.midx))";
            result += " INNER JOIN customers as c ON (c.code = m.ccode))";
            result += " INNER JOIN customer_category as cc ON (c.cust_cate_code = cc.code))";
            result += " INNER JOIN product_m as p ON (sd.pcode = p.code))";
            result += " INNER JOIN product_category as pc ON (p.prod_cate_code = pc.code))";
            result += " INNER JOIN product_maker as pm ON (p.maker_code = pm.code))";
            result += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            result += _sWHERE;

            if (fbProduct.ResultMutiCode != "" && fbProduct.ResultMutiCode != null)
            {
                result += " AND sd.pcode" + fbProduct.ResultMutiCode;
            }
            else if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                result += " AND sd.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    result += " AND sd.pname LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                }

                if (cmbProdVat.SelectedIndex > 0)
                {
                    result += " AND p.tax_yn = " + (cmbProdVat.SelectedIndex - 1);
                }
            }

            if (cmbProductCategory.SelectedIndex > 0)
                result += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";

            if (cmbProductGroup1.SelectedIndex > 0)
                result += " AND p.prod_cate_code2 = " + cmbProductGroup1.SelectedValue;

            if (cmbProductGroup2.SelectedIndex > 0)
                result += " AND p.prod_cate_code3 = " + cmbProductGroup2.SelectedValue;

            if (cmbProductMaker.SelectedIndex > 0)
                result += " AND p.maker_code = " + cmbProductMaker.SelectedValue;

            if (fbEmployees.Code != string.Empty)
            {
                switch (CmbUserType.SelectedIndex)  // 0=담당자, 1=판매자, 2=기입력자
                {
                    case 0:
                        result += " AND c.charge_code = " + fbEmployees.Code;
                        break;
                    case 1:
                        result += " AND sd.charge_code = " + fbEmployees.Code;
                        break;
                    case 2:
                        result += " AND sd.charge_code = " + fbEmployees.Code;
                        break;
                }
            }

            if (cmbReturn.SelectedIndex == 1)
            {
                result += " AND sd.qty >= 0"; // => 수량이 있는 것
            }
            else if (cmbReturn.SelectedIndex == 2)
            {
                result += " AND sd.qty < 0"; // => 반품인 것
            }

            if (!searchManageBox.IsEmpty())
            {
                result += " AND (" + searchManageBox.GetSQL() + ")";
            }

            if (fbCustomersBuy.ResultMutiCode != "" && fbCustomersBuy.ResultMutiCode != null)
            {
                result += " AND c.code" + fbCustomersBuy.ResultMutiCode;
            }
            else if (fbCustomersBuy.Code != string.Empty)
            {
                result += " AND c.code = " + fbCustomersBuy.Code;
                if (fbProject.Code != string.Empty)
                {
                    result += " AND sd.gcode = " + fbProject.Code;
                }
            }

            if (cmbRecvPrn2.SelectedIndex == 1)
            {
                result += " AND sd.taxno IS NULL";
            }
            else if (cmbRecvPrn2.SelectedIndex == 2)
            {
                result += " AND sd.taxno IS NOT NULL";
            }

            if (cmbRecvPrn1.IsVisible && cmbRecvPrn1.SelectedIndex == 1)
            {
                result += " AND m.receipt_yn = 0";
            }
            else if (cmbRecvPrn1.IsVisible && cmbRecvPrn1.SelectedIndex == 2)
            {
                result += " AND m.receipt_yn = 1";
            }

            // The storehouse filter exists only in this query.
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                result += " AND sd.scode = " + cmbStoreHouses.SelectedValue;
            }

            if (chkViewMe.IsChecked == true && chkViewAdmin.IsChecked == false)
            {
                result += " AND m.data_creator = " + GVar.LoginUser.UserCode;
            }

            // Every non-aggregated column in the SELECT list is grouped, so each customer gives
            // exactly one row.
            result += " GROUP BY c.cust_cate_code, cc.name, m.ccode, c.comp_alias";

            // Index 0 sorts by category name and customer alias; any other index sorts by category
            // code and customer code.
            if (cmbOrderBy8.SelectedIndex == 0)
            {
                result += " ORDER BY cc.name, c.comp_alias, c.cust_cate_code, m.ccode";
            }
            else
            {
                result += " ORDER BY c.cust_cate_code, m.ccode, cc.name, c.comp_alias";
            }

            return result;
        }

        /// <summary>
        /// Left double-click on a grid 1 row opens what that row stands for. Rows with an empty
        /// midx are ignored.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            DataRowView drv = dataGrid1.GetRow(dataGrid1.View.FocusedRowHandle) as DataRowView;

            if (drv == null || drv["midx"].ToString() == string.Empty)
            {
                return;
            }

            if (cmbSumType1.SelectedIndex == 2 || cmbSumType1.SelectedIndex == 4)
            {
                return;   // 월별일 경우에는 전표보기를 막음
            }

            // Index 0 opens a single slip. An open SaleSaveUC panel for the same business mode is
            // reused and reloaded with this midx; otherwise a new one is created and shown.
            if (cmbSumType1.SelectedIndex == 0)
            {
                string sModeKey = string.Empty;
                sModeKey = "SaleSaveUC_" + m_bizMode.ToString();
                if (drv != null)
                {
                    SaleSaveUC saleSavePanel = null;
                    saleSavePanel = ((MainWindow)App.Current.MainWindow).GetPanelByTagName(sModeKey, true) as SaleSaveUC;

                    if (saleSavePanel == null)
                    {
                        saleSavePanel = new SaleSaveUC(m_bizMode, int.Parse(drv["midx"].ToString()));
                        ((MainWindow)App.Current.MainWindow).MdiChildShow(saleSavePanel, false, true);
                    }
                    else
                    {
                        saleSavePanel.RefreshDataTable(int.Parse(drv["midx"].ToString()), -1);
                    }
                }
            }
            else
            {
                // Remaining sum types open SaleManageUC for the row's deal month and customer.
                IConfigManager userConfig;

                // Only the type's Name is used, as the key of the customer-search user settings,
                // which decide whether the full company name or the alias is passed.
                Type tClass = Type.GetType("J3Main.CustomersFindWindow");
                userConfig = GMod.GetUserConfig(tClass.Name, (int)MjLib.ConfigType.User);
                SaleManageUC.Params sParams = new SaleManageUC.Params(); // 월 파라미터 정의 (거래월, 거래처코드)
                sParams.DealYearMonth = drv["dealdate"].ToString();
                // ccode must parse as an integer, or int.Parse throws.
                sParams.CustomerCode = int.Parse(drv["ccode"].ToString());
                // A missing setting falls back to FalseString, so the alias is used by default.
                if (bool.Parse(userConfig.GetValue("거래처검색_상호명보기", bool.FalseString)) == true)
                {
                    sParams.CustomerName = drv["comp_name"].ToString();
                }
                else
                {
                    sParams.CustomerName = drv["comp_alias"].ToString();
                }

                // 내부의 폼에서 파라미터를 변수에서 받고 그것을 그리드에 뿌림.
                MdiChildCommon saleManagePanel = new SaleManageUC(m_bizMode, sParams);

                if (saleManagePanel != null)
                {
                    MainWindow mainWindow = (MainWindow)App.Current.MainWindow;
                    mainWindow.MdiChildClose(saleManagePanel);
                    mainWindow.MdiChildShow(saleManagePanel, false, true);
                }
            }
        }
    }
}
