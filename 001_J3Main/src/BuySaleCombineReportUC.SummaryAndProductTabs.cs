/*
 * Builds and runs the SQL for two customer-level summary sheets and one per-product sheet, using
 * Jet/Access syntax: nested parentheses around chained INNER JOINs, and dates written as #...#
 * literals. Every query is assembled by string concatenation from the current filter controls:
 * office, customer, product, the three product category levels, employee, the date range and the
 * VAT toggle. A caller builds a WHERE fragment starting with "WHERE", and each UNION ALL branch
 * appends it before adding its own AND clauses. Refresh_Sheet3_2 and Refresh_Sheet4_1 execute
 * their SQL into the shared tables m_dtTable3_2 and m_dtTable4. RefreshSheet4 drives the second of
 * these and binds the result to dataGrid4.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using MjLib;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    public partial class BuySaleCombineReportUC : MdiChildCommon
    {
        /// <summary>
        /// Builds a per-customer balance: last month's opening balance, plus purchases and sales in
        /// the date range, minus payments and receipts, then stores it in m_dtTable3_2. _sDateFrom
        /// and _sDateTo are strings, so the {0:yyyy-MM-dd} specifiers below have no effect and the
        /// values are inserted exactly as passed.
        /// </summary>
        private void Refresh_Sheet3_2(string _sWHERE, string _sDateTo, string _sDateFrom, string _sLastMonth)
        {
            string sSQL = string.Empty;
            string sJOIN_TABLE = string.Empty;

            // Access needs one extra opening parenthesis per additional join. Each optional
            // category join adds "(" here and closes it with ")" at the end of its own JOIN line.
            // Example: category and group 1 selected gives "((" + "(((buy_m" = 5 opens, closed by
            // buy_d, customers, product_m, pc1 and pc2 = 5 closes.
            if (cmbProductCategory.SelectedIndex > 0) sJOIN_TABLE += "(";
            if (cmbProductGroup1.SelectedIndex > 0) sJOIN_TABLE += "(";
            if (cmbProductGroup2.SelectedIndex > 0) sJOIN_TABLE += "(";

            // The inner UNION ALL yields rows with both buy_balance and sale_balance columns, each
            // source filling one of them. The outer SELECT sums all rows per customer code and
            // name into one final balance pair.
            sSQL = " SELECT a.code, SUM(a.buy_balance) as buy_balance, SUM(a.sale_balance) as sale_balance, a.comp_name, a.comp_alias FROM (";
            sSQL += " SELECT c.code, b.begin_arrear as buy_balance, b.begin_recvbl as sale_balance, c.comp_name, c.comp_alias";
            sSQL += " FROM customers as c";
            sSQL += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode)";
            // The opening-balance month is matched as a number after its dashes are removed, so a
            // "yyyy-MM" value becomes yyyyMM. This branch is scoped by office directly, because it
            // does not use _sWHERE.
            sSQL += " WHERE b.yyyymm = " + _sLastMonth.Replace("-", "") + " AND c.ocode = " + GVar.LoginUser.OfficeCode;
            // An empty or null multi-selection falls back to the single customer code. A
            // non-numeric Code makes int.Parse throw before the try block below is reached.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != string.Empty) sSQL += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                // ResultMutiCode is appended directly after "c.code ", so it must carry its own
                // operator and operand for the clause to be valid.
                sSQL += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            // Purchase branch: the detail line totals go into buy_balance, and sale_balance is 0.
            sSQL += " UNION ALL";
            sSQL += " SELECT s.ccode as code, SUM(d.tot_amt) as buy_balance, 0 as sale_balance, c.comp_name, c.comp_alias";
            if (fbProduct.Code != "" || fbProduct.ResultMutiCode != "" || fbProduct.ResultMutiCode != null || cmbProductCategory.SelectedIndex != 0
                || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
            {
                // This join chain also brings in product_m as p, which the category joins and the
                // product code/name filters below depend on.
                sSQL = sSQL + " FROM " + sJOIN_TABLE + "(((buy_m as s";
                sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
                sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            }
            else
            {
                sSQL = sSQL + " FROM " + sJOIN_TABLE + "((buy_m as s";
                sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
                sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            }
            // Each category join refers to p and closes one of the parentheses added to
            // sJOIN_TABLE above.
            if (cmbProductCategory.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";

            // _sWHERE is shared with the payment and receive branches, which have only the s and c
            // aliases. It may therefore reference only s and c columns, and it must open with
            // WHERE because everything after it starts with AND.
            sSQL += _sWHERE;
            // The # delimiters make these Access date literals.
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , _sDateFrom
                                      , _sDateTo);
            // CmbUserType index 0 filters on the customer's assigned charge_code. Any other index
            // filters on the charge_code stored on the purchase detail line.
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }
            // Filters on a single product only when the code converts to a positive number.
            // Otherwise a multi-selection fragment is appended in the same way as the customer
            // filter.
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            // The name and category-prefix filters apply only when no product code or
            // multi-selection is set. Single quotes in the typed name are doubled. No wildcards
            // are added, so the LIKE matches the text exactly unless the user typed wildcards. The
            // category matches any code2 that starts with the selected value.
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            // Group levels 1 and 2 match pc2/pc3 codes exactly, and the selected value is inserted
            // unquoted.
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            // Collapses purchase lines to one row per customer before the UNION, so the outer SUM
            // adds one purchase total per customer.
            sSQL += " GROUP BY s.ccode, c.comp_name, c.comp_alias";
            sSQL += " UNION ALL";
            // Sale branch: mirrors the purchase branch, but the detail totals go into sale_balance
            // and buy_balance is 0.
            sSQL += " SELECT s.ccode as code, 0 as buy_balance, SUM(d.tot_amt) as sale_balance, c.comp_name, c.comp_alias";
            // This condition also checks the typed product name when deciding whether to join
            // product_m, which the name filter further down references through p.
            if (fbProduct.Code != "" || fbProduct.Text != "" || fbProduct.ResultMutiCode != "" || cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0
                || cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL = sSQL + " FROM " + sJOIN_TABLE + "(((sale_m as s";
                sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            }
            else
            {
                sSQL = sSQL + " FROM " + sJOIN_TABLE + "((sale_m as s";
                sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            }
            if (cmbProductCategory.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";

            sSQL += _sWHERE;
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , _sDateFrom
                                      , _sDateTo);
            if (fbEmployees.Code != string.Empty)
            {
                // As in the purchase branch, index 0 filters by the customer's charge_code and any
                // other index by the sale detail line's charge_code.
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            sSQL += " GROUP BY s.ccode, c.comp_name, c.comp_alias";

            sSQL += " UNION ALL";
            // Payments reduce the purchase balance. Example: purchases of 1000 and a payment with
            // amount 700, dc 50 and usepoint 0 give 1000 + (750 × -1) = 250, plus any opening
            // arrear.
            sSQL += " SELECT s.ccode as code, SUM(s.amount + s.dc + s.usepoint) * -1 as buy_balance, 0 as sale_balance, c.comp_name, c.comp_alias";
            sSQL += " FROM payment as s";
            sSQL += " INNER JOIN customers as c on (s.ccode = c.code)";
            // The payment table has no detail alias d, so the employee filter below uses
            // s.charge_code when CmbUserType is not 0.
            sSQL += _sWHERE;
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , _sDateFrom
                                      , _sDateTo);
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }
            sSQL += " GROUP BY s.ccode, c.comp_name, c.comp_alias";
            sSQL += " UNION ALL";
            // Receipts reduce the sale balance in the same way, using amount + dc + usepoint
            // negated.
            sSQL += " SELECT s.ccode as code, 0 as buy_balance, SUM(s.amount + s.dc + s.usepoint) * -1 as sale_balance, c.comp_name, c.comp_alias";
            sSQL += " FROM receive as s";
            sSQL += " INNER JOIN customers as c on (s.ccode = c.code)";
            sSQL += _sWHERE;
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , _sDateFrom
                                      , _sDateTo);
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }
            sSQL += " GROUP BY s.ccode, c.comp_name, c.comp_alias";

            sSQL += " ORDER BY code";
            // Closes the derived table a and regroups, so a customer appearing in several branches
            // ends up with a single row.
            sSQL += ") as a GROUP BY a.code, a.comp_name, a.comp_alias";
            // Index 0 of cmbOrderBY sorts by customer code. Any other index sorts by name, then
            // alias, then code.
            if (cmbOrderBY.SelectedIndex == 0)
                sSQL += " ORDER BY code";
            else
                sSQL += " ORDER BY comp_name, comp_alias, code";

            // If the query fails, the error is passed to GMod.ExceptionCommon and m_dtTable3_2 is
            // not reassigned, so it keeps whatever it held before this call.
            try
            {
                m_dtTable3_2 = GVar.Db.GetDataTable(sSQL, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
            }


        }

        /// <summary>
        /// Returns, without executing it, SQL for one row per customer with purchase, payment, sale
        /// and receipt totals and the latest transaction date in dtpDate's range. The caller
        /// supplies _sWHERE with the same WHERE-first, s/c-only rule as in Refresh_Sheet3_2.
        /// </summary>
        private string Refresh_Sheet3_3(string _sWHERE)
        {
            string sSQL = string.Empty;
            string sJOIN_TABLE = string.Empty;

            if (cmbProductCategory.SelectedIndex > 0) sJOIN_TABLE += "(";
            if (cmbProductGroup1.SelectedIndex > 0) sJOIN_TABLE += "(";
            if (cmbProductGroup2.SelectedIndex > 0) sJOIN_TABLE += "(";

            // IIF(ISNULL(SUM(...)), 0, ...) turns a NULL sum into 0, so every total column in the
            // output is numeric.
            sSQL = " SELECT a.ccode, IIF(ISNULL(SUM(a.buy_price)), 0, SUM(a.buy_price)) as buy_price, IIF(ISNULL(SUM(a.pay_price)), 0, SUM(a.pay_price))" +
                   " as pay_price";
            // The outer type column is a constant empty string, because rows from different
            // sources are merged. MAX(a.dealdate) picks each customer's most recent dealdate
            // across all four sources.
            sSQL += ", IIF(ISNULL(SUM(a.sale_price)), 0, SUM(a.sale_price)) as sale_price, IIF(ISNULL(SUM(a.recv_price)), 0, SUM(a.recv_price)) as recv_price, '' as type, MAX(a.dealdate) as dealdate FROM (";

            sSQL += " SELECT s.ccode";
            // When checkbox2 is checked, amounts include VAT (tot_amt). Otherwise VAT is
            // subtracted from each detail line.
            if (checkbox2.IsChecked == true)
                sSQL += ", SUM(d.tot_amt) as buy_price";
            else
                sSQL += ", SUM(d.tot_amt - d.vat) as buy_price";
            // Each inner branch tags its rows with its own fixed type label. The labels do not
            // survive the outer GROUP BY.
            sSQL += ", 0 as pay_price, 0 as sale_price, 0 as recv_price, '매입' as type, s.dealdate";
            sSQL = sSQL + " FROM " + sJOIN_TABLE + "(((buy_m as s";
            sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
            sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            if (cmbProductCategory.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";

            sSQL += _sWHERE;
            // Unlike Refresh_Sheet3_2, the date range comes straight from dtpDate rather than from
            // parameters.
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , dtpDate.Text1
                                      , dtpDate.Text2);

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }
            // Grouping by ccode and dealdate keeps one row per customer per day, so the outer
            // MAX(dealdate) has dates to choose from before the outer SUM collapses them.
            sSQL += " GROUP BY s.ccode, s.dealdate";
            sSQL += " UNION ALL";
            // Payments appear here as positive amount + dc in their own pay_price column, without
            // usepoint and without the sign flip used by Refresh_Sheet3_2.
            sSQL += " SELECT s.ccode, 0 AS buy_price, SUM(s.amount + s.dc) as pay_price, 0 as sale_price, 0 as recv_price, '지급' as type, s.dealdate";
            sSQL += " FROM payment as s";
            sSQL += " INNER JOIN customers as c ON (c.code = s.ccode)";
            sSQL += _sWHERE;
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , dtpDate.Text1
                                      , dtpDate.Text2);
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }
            sSQL += " GROUP BY s.ccode, s.dealdate";
            sSQL += " UNION ALL";

            // Sale branch: the same VAT toggle applies, and the total goes into sale_price.
            sSQL += " SELECT s.ccode, 0 as buy_price, 0 as pay_price";
            if (checkbox2.IsChecked == true)
                sSQL += ", SUM(d.tot_amt) as sale_price";
            else
                sSQL += ", SUM(d.tot_amt - d.vat) as sale_price";
            sSQL += ", 0 as recv_price, '매출' as type, s.dealdate";
            sSQL = sSQL + " FROM " + sJOIN_TABLE + "(((sale_m as s";
            sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
            sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            if (cmbProductCategory.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            sSQL += _sWHERE;
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , dtpDate.Text1
                                      , dtpDate.Text2);
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            sSQL += " GROUP BY s.ccode, s.dealdate";
            sSQL += " UNION ALL";
            // Receipts fill recv_price with amount + dc. Like payments, they have no detail alias,
            // so the employee filter uses s.charge_code.
            sSQL += " SELECT s.ccode, 0 as buy_price, 0 as pay_price, 0 as sale_price, SUM(s.amount + s.dc) as recv_price, '수금' as type, s.dealdate";
            sSQL += " FROM receive as s";
            sSQL += " INNER JOIN customers as c ON (c.code = s.ccode)";
            sSQL += _sWHERE;
            sSQL += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , dtpDate.Text1
                                      , dtpDate.Text2);
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sSQL += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }
            sSQL += " GROUP BY s.ccode, s.dealdate";
            // Closes the derived table and collapses the per-day rows to one row per customer,
            // ordered by customer code.
            sSQL += " ) AS a";
            sSQL += " GROUP BY a.ccode";
            sSQL += " ORDER BY ccode";
            return sSQL;
        }

        /// <summary>
        /// Refreshes the per-product sheet. It builds a WHERE fragment that includes the date range
        /// and employee filter, runs Refresh_Sheet4_1, and then binds m_dtTable4 to dataGrid4 with
        /// a status message.
        /// </summary>
        private void RefreshSheet4(bool isSkipMsgBox = false)
        {
            // The grid and table are cleared first, so a failed or empty query leaves the grid
            // blank rather than showing the previous result.
            dataGrid4.ItemsSource = null;
            m_dtTable4 = null;
            this.Cursor = Cursors.Wait;

            string sWHERE = string.Empty;

            // Every row is scoped to the logged-in user's office, and the customer alias c must be
            // present in every query that uses this fragment.
            sWHERE = " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != string.Empty) sWHERE += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sWHERE += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }
            // Customer attribute filters (both-type customers, the three customer category levels,
            // and hidden = 0) apply only when neither a single customer nor a multi-selection is
            // set.
            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    if (checkbox1.IsChecked == true)
                    {
                        // Casts BizMode.BOTH to int so its numeric value is compared with
                        // c.biztype.
                        sWHERE += " AND c.biztype = " + (int)BizMode.BOTH;
                    }
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sWHERE += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sWHERE += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sWHERE += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sWHERE += " AND c.hidden = 0";
                }
            }

            // Unlike the Sheet3 callers, this fragment already carries the date range, so
            // Refresh_Sheet4_1 does not add it again.
            sWHERE += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                      , dtpDate.Text1
                                      , dtpDate.Text2);
            // The d.charge_code form works here because both halves of Refresh_Sheet4_1 alias
            // their detail table as d.
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sWHERE += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sWHERE += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }

            // Sheet4 조회
            Refresh_Sheet4_1(sWHERE);

            // The cursor is restored before the result checks, so each early return below still
            // leaves the normal cursor.
            this.Cursor = Cursors.Arrow;

            // A null table means Refresh_Sheet4_1's query failed and its error was already
            // reported, so no further message is shown.
            if (m_dtTable4 == null) return;

            // With zero rows, only a message is shown and dataGrid4 stays unbound.
            if (m_dtTable4.Rows.Count == 0)
            {

                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }


            // The DataTable is bound directly as the grid's ItemsSource.
            dataGrid4.ItemsSource = m_dtTable4;





            if (m_dtTable4.Rows.Count > 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);

            }


        }

        /// <summary>
        /// Produces per-product purchase and sale totals, with diff_price = sale_price - buy_price,
        /// and stores them in m_dtTable4. _sWHERE must already contain the office, customer, date
        /// and employee filters.
        /// </summary>
        private void Refresh_Sheet4_1(string _sWHERE)
        {
            string sSQL = string.Empty;
            string sJOIN_TABLE = string.Empty;

            if (cmbProductCategory.SelectedIndex > 0) sJOIN_TABLE += "(";
            if (cmbProductGroup1.SelectedIndex > 0) sJOIN_TABLE += "(";
            if (cmbProductGroup2.SelectedIndex > 0) sJOIN_TABLE += "(";

            // The outer SELECT derives the difference per row. Example: sale_price 1500 and
            // buy_price 1000 give diff_price 500.
            sSQL = " SELECT a.pcode as code, a.pname as prod_name, a.pnorm as norm, a.code1, a.buy_price, a.sale_price, a.sale_price - a.buy_price as diff_price" +
                   " FROM (";
            // Name and specification come from the detail line (d.pname, d.pnorm), and code1 comes
            // from the product master row. All four are grouping keys, so differing detail names
            // for the same pcode produce separate groups.
            sSQL += " SELECT d.pcode, d.pname, d.pnorm, p.code1";
            // The VAT toggle works as in Refresh_Sheet3_3: tot_amt when checked, tot_amt - vat
            // otherwise. The purchase half fills sale_price with 0.
            if (checkbox2.IsChecked == true)
                sSQL += ", SUM(d.tot_amt) as buy_price, 0 as sale_price";
            else
                sSQL += ", SUM(d.tot_amt - d.vat) as buy_price, 0 as sale_price";
            sSQL = sSQL + " FROM " + sJOIN_TABLE + "(((buy_m as s";
            sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
            sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            sSQL += " INNER JOIN product_m as p on (p.code = d.pcode))";
            if (cmbProductCategory.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";

            // Only product-side filters are added after _sWHERE, because the date and employee
            // clauses are already inside it.
            sSQL += _sWHERE;
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            // Groups the purchase lines per product identity before the UNION ALL.
            sSQL += " GROUP BY d.pcode, d.pname, d.pnorm, p.code1";
            sSQL += " UNION ALL";

            // Sale half: mirrors the purchase half, with buy_price 0 and the same VAT toggle.
            sSQL += " SELECT d.pcode, d.pname, d.pnorm, p.code1, 0 as buy_price";
            if (checkbox2.IsChecked == true)
                sSQL += ", SUM(d.tot_amt) as sale_price";
            else
                sSQL += ", SUM(d.tot_amt - d.vat) as sale_price";
            sSQL = sSQL + " FROM " + sJOIN_TABLE + "(((sale_m as s";
            sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
            sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            sSQL += " INNER JOIN product_m as p on (p.code = d.pcode))";
            if (cmbProductCategory.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            sSQL += _sWHERE;
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            sSQL += " GROUP BY d.pcode, d.pname, d.pnorm, p.code1";
            // This ORDER BY belongs to the last UNION branch inside the derived table. The final
            // row order is set by the outer ORDER BY that follows.
            sSQL += " ORDER BY pname, pnorm, pcode, code1";
            sSQL += ") as a";
            // Index 0 of cmbOrderBY sorts by product code, and any other index sorts by product
            // name, then code.
            if (cmbOrderBY.SelectedIndex == 0)
                sSQL += " ORDER BY a.pcode";
            else
                sSQL += " ORDER BY a.pname, a.pcode";

            // As in Refresh_Sheet3_2, a failed query reports through GMod.ExceptionCommon and
            // leaves m_dtTable4 as RefreshSheet4 set it, which is null. That null makes
            // RefreshSheet4 return early.
            try
            {
                m_dtTable4 = GVar.Db.GetDataTable(sSQL, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
            }

        }

        /// <summary>
        /// Resets every accumulated total in m_TotalSummaryValue5 to 0 in place. It keeps the array
        /// and its length unchanged.
        /// </summary>
        private void TotalSummaryValueClear5()
        {
            for (int i = 0; i < m_TotalSummaryValue5.Length; i++)
            {
                m_TotalSummaryValue5[i] = 0;
            }
        }


    }
}
