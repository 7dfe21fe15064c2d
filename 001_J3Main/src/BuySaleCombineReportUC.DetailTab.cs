/*
 * Builds the purchase and sales summary sheet (dataGrid2). For each customer it shows the deals in
 * the chosen period plus a balance carried into that period. RefreshSheet2 turns the form's
 * filters into SQL text, then calls two loaders. Refresh_Sheet2_1 loads each customer's period
 * rows into m_dtTable2_1. Refresh_Sheet2_2 loads each customer's balance, from the opening-balance
 * month up to the day before the period, into m_dtTable2_2. Both shared tables must have rows
 * before the grid is bound and the subtotal, balance and grand-total rows are added, and the
 * selection handlers save choices to m_cfgForm.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using MjLib;
using MjWpfControls;
using MjLib.DB;

using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Printing;
using DevExpress.Utils;
#endregion


namespace J3Main
{
    /// <summary>
    /// BuySaleCombineReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BuySaleCombineReportUC : MdiChildCommon
    {
        #region 집계현황

        /// <summary>
        /// Stores the second customer category choice under its config key. With no selection, the
        /// stored value is written back unchanged, or "-1" if nothing was stored, so clearing the
        /// box never erases the saved choice.
        /// </summary>
        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCustomerCategory2.SelectedValue != null)
            {
                m_cfgForm.SetValue("매입매출집계현황_분류변경2", cmbCustomerCategory2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("매입매출집계현황_분류변경2", m_cfgForm.GetValue("매입매출집계현황_분류변경2", "-1"));
            }
        }

        /// <summary>
        /// Same as the second category handler, but for the third category key.
        /// </summary>
        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCustomerCategory3.SelectedValue != null)
            {
                m_cfgForm.SetValue("매입매출집계현황_분류변경3", cmbCustomerCategory3.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("매입매출집계현황_분류변경3", m_cfgForm.GetValue("매입매출집계현황_분류변경3", "-1"));
            }
        }

        private void cmbGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An event with nothing deselected, such as the first selection made while the form
            // loads, neither saves nor reloads.
            if (e.RemovedItems.Count == 0)
                return;
            // The index, not the item value, is saved, so reordering the items changes what a
            // saved index points to.
            m_cfgForm.SetValue("매입매출집계현황_일월집계", cmbGroupBy.SelectedIndex.ToString());

            RefreshSheet2();
        }

        /// <summary>
        /// Order matters: values handed in from elsewhere are pushed into the controls first, the
        /// filter text is built from the controls, both tables are loaded, and only when both have
        /// rows is the grid bound and decorated.
        /// </summary>
        private void RefreshSheet2(bool isSkipMsgBox = false)
        {
            // m_custCode2, m_compName2 and the two date strings carry a customer and a period set
            // elsewhere in the class. Only the date strings are cleared after use below, so the
            // dates apply once, while the customer fields stay as they are.
            if (m_custCode2 != string.Empty && m_compName2 != string.Empty)
            {
                fbCustomersBuy.SetTextCode(m_custCode2, m_compName2);
            }

            if (m_dealDate2_1 != string.Empty)
            {
                // DateTime.Parse throws on text the current culture cannot read as a date.
                dtpDate.SelectedDate1 = DateTime.Parse(m_dealDate2_1);

            }
            if (m_dealDate2_2 != string.Empty)
            {
                dtpDate.SelectedDate2 = DateTime.Parse(m_dealDate2_2);
            }

            // The grid and both tables are cleared first, so a failed or empty load leaves nothing
            // stale on screen and the null check below catches it.
            dataGrid2.ItemsSource = null;
            m_dtTable2_1 = null;
            m_dtTable2_2 = null;
            m_dealDate2_1 = string.Empty;
            m_dealDate2_2 = string.Empty;

            this.Cursor = Cursors.Wait;

            string sWHERE = string.Empty;
            string sWHERE2 = string.Empty;
            // The returned month, used as yyyy-MM text, starts the carried-forward window and also
            // picks the customer_begin_balance rows through yyyymm. "0000-00" means no such month,
            // and the window then starts at 0000-01-01 so all earlier history counts.
            string LastMonth = J3Main.DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1);
            string sDateFrom;
            if (LastMonth != "0000-00")
                sDateFrom = LastMonth + "-01";
            else
                sDateFrom = "0000-01-01";

            // The carried-forward window ends the day before the period start, so no deal is
            // counted both as carried forward and as a period row. Example: with LastMonth as
            // month M and the period starting on day 15 of the next month, the window runs from
            // day 1 of M to day 14 of that next month.
            string sDateTo = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");

            // The customer filter rule, repeated in every query here: a multi-selection string
            // wins and is appended right after c.code, so it must carry its own operator.
            // Otherwise a single code gives an equality test, and int.Parse throws if Code is not
            // numeric.
            if (fbCustomersBuy.ResultMutiCode == null || fbCustomersBuy.ResultMutiCode == "")
            {
                if (fbCustomersBuy.Code != string.Empty)
                    sWHERE = " WHERE c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sWHERE += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            // With no customer picked at all, the filter falls back to the login office, the
            // category boxes (index 0 means no filter) and non-hidden customers. checkbox1 limits
            // the list to customers registered for both buying and selling.
            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sWHERE += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        sWHERE += " AND c.biztype = " + (int)BizMode.BOTH;          // 매입 매출 사업자만.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sWHERE += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sWHERE += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sWHERE += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sWHERE += " AND c.hidden = 0";
                }
            }
            

            // This WHERE text is only for the period rows. Refresh_Sheet2_1 passes it to
            // Refresh_Sheet2_3 for the joined deal subquery.
            sWHERE += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);

            // Runs before the branch below, and its result is checked together with m_dtTable2_2
            // afterwards.
            Refresh_Sheet2_1(sWHERE, sDateFrom, LastMonth);

            // 단순 정리 할때 제외하는 작업

            if (CmbUserType.SelectedIndex == 1 && fbEmployees.Code != "")
            {
                // When the employee is matched on the deal side (index 1), carried-forward amounts
                // are not computed. Each customer of the office with an opening-balance row for
                // LastMonth gets one row with zero buy and sale balances.
                sWHERE2 = " SELECT a.code, SUM(a.buy_balance) as buy_balance, SUM(a.sale_balance) as sale_balance FROM (";
                sWHERE2 += " SELECT c.code, 0 as buy_balance, 0 as sale_balance";
                sWHERE2 += " FROM customers as c";
                sWHERE2 += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode)";
                sWHERE2 += " WHERE b.yyyymm = " + LastMonth.Replace("-", "") + " AND c.ocode = " + GVar.LoginUser.OfficeCode + ") as a";
                sWHERE2 += " GROUP BY a.code";

                try
                {
                    m_dtTable2_2 = GVar.Db.GetDataTable(sWHERE2, true, false);
                }
                catch (Exception e)
                {
                    // On a query error the exception is reported and the method returns, leaving
                    // the grid empty.
                    GMod.ExceptionCommon(e);
                    return;
                }
            }
            else
                Refresh_Sheet2_2(sWHERE, sDateTo, sDateFrom, LastMonth);


            this.Cursor = Cursors.Arrow;

            // Both tables must exist and have rows. A null table after Refresh_Sheet2_1 or
            // Refresh_Sheet2_2 means its query threw and was reported there.
            if (m_dtTable2_1 == null || m_dtTable2_2 == null || m_dtTable2_1.Rows.Count == 0 || m_dtTable2_2.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }

            // The grid is bound to the DataTable itself, so the rows added below show up in the
            // grid.
            dataGrid2.ItemsSource = m_dtTable2_1;

            if (m_dtTable2_1.Rows.Count > 0)
            {
                // Decoration order: first the carried-forward rows, then per-customer subtotal
                // rows keyed by code that sum the four amount columns and carry the [업체계] label in
                // code1, then the running balances, then one grand-total row that also sums the
                // balance columns.
                AddPreBalanceRow2(m_dtTable2_1);
                string code = "code";
                string[] sumrow = new string[] { "buy_price", "pay_price", "sale_price", "recv_price" };
                dataGrid2.AddSubTotalRowSingleIndicate(m_dtTable2_1, code, sumrow, "[업체계]", "code1");
                CalculateBalance2(m_dtTable2_1);

                // 토탈.
                string[] grandsumrow = new string[] { "buy_price", "pay_price", "buy_balance", "sale_price", "recv_price", "sale_balance", "setoff_balance" };
                dataGrid2.AddGrandTotalSummaryRow(m_dtTable2_1, "", grandsumrow, "[총 합계]", "code1");
                // The grand-total row is taken to be the last row. Its type cell shows
                // m_TotalPreBalance2 with thousands separators, so 1234567 becomes 1,234,567.
                m_dtTable2_1.Rows[m_dtTable2_1.Rows.Count - 1]["type"] = "[이월상계액: " + m_TotalPreBalance2.ToString("#,##0") + "]";

                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        /// <summary>
        /// Fills m_dtTable2_1 with one row per customer and period deal. Each row has the LastMonth
        /// opening balances as balance_buy and balance_sale, the contact columns and the joined
        /// deal columns. The zero buy_balance, sale_balance and setoff_balance columns make the
        /// table carry those columns for the later steps. On a query error the exception is
        /// reported and the field keeps the null set by RefreshSheet2.
        /// </summary>
        private void Refresh_Sheet2_1(string _sWHERE, string _sDateFrom, string LastMonth)
        {
            var sQuery = string.Empty;

            sQuery = " SELECT a.*, 0 as buy_balance, 0 as sale_balance, 0 as setoff_balance FROM (";
            sQuery += " SELECT c.code, c.code1, b.begin_arrear as balance_buy, b.begin_recvbl as balance_sale";
            sQuery += ", c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, CONCAT(c.zipcode , ' ', c.addr_m , ' ', c.addr_d) as address";
            sQuery += ", j1.ccode, j1.dealdate, j1.buy_price, j1.pay_price, j1.sale_price, j1.recv_price, j1.type";
            sQuery += " FROM ((customers as c";
            // The INNER JOIN keeps only customers that have an opening-balance row. The LEFT JOIN
            // keeps those customers even with no deal in the period, and their deal columns then
            // come back null.
            sQuery += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode))";
            sQuery += " LEFT JOIN (";

            // The subquery built from the period WHERE text must return ccode, dealdate, the four
            // price columns and type, because the outer SELECT reads them from j1.
            sQuery += Refresh_Sheet2_3(_sWHERE); // 외부에서 처리.

            sQuery += ") as j1 on (c.code = j1.ccode))";

            if (fbCustomersBuy.ResultMutiCode == null || fbCustomersBuy.ResultMutiCode == "")
            {
                if (fbCustomersBuy.Code != string.Empty)
                    sQuery += " WHERE c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sQuery += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sQuery += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        sQuery += " AND c.biztype = " + (int)BizMode.BOTH;          // 매입 매출 사업자만.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sQuery += " AND c.hidden = 0";
                }
            }

            if (fbEmployees.Code != string.Empty && CmbUserType.SelectedIndex == 0)
                sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);

            // Removing the dash makes the yyyy-MM text match the yyyymm column, so only one month
            // of opening balances is joined.
            sQuery += " AND b.yyyymm = " + LastMonth.Replace("-", "");

            sQuery += " ORDER BY code, dealdate";

            sQuery += " ) as a";

            // Index 0 sorts by customer code, and any other index sorts by name then alias. In
            // both cases dealdate keeps each customer's rows in date order.
            if (cmbOrderBY.SelectedIndex == 0)
                sQuery += " ORDER BY code, dealdate";
            else
                sQuery += " ORDER BY comp_name, comp_alias, dealdate";

            try
            {
                m_dtTable2_1 = GVar.Db.GetDataTable(sQuery, true, false);
            }
            catch (Exception e)
            {
                GMod.ExceptionCommon(e);
            }
        }

        /// <summary>
        /// Fills m_dtTable2_2 with one row per customer holding the amounts carried into the
        /// period. Four parts joined by UNION ALL give signed amounts: opening balances, purchases,
        /// sales, and negated payments and receipts, each dated from _sDateFrom to _sDateTo. The
        /// outer query then sums them per code. Example: opening arrears 100, purchases 50 and a
        /// payment of 30 with a discount of 5 give 100 + 50 - 35 = 115 as buy_balance.
        /// </summary>
        private void Refresh_Sheet2_2(string _sWHERE, string _sDateTo, string _sDateFrom, string _sLastMonth)
        {
            var sQuery = string.Empty;
            var sBrackets = string.Empty;
            // sBrackets holds one opening parenthesis per optional category join, and each of
            // those joins later closes one after its ON clause, as the nested-join form needs.
            // Example: category and group 1 selected give "((", so FROM starts with five
            // parentheses.
            if (cmbProductCategory.SelectedIndex > 0)
                sBrackets += "(";
            if (cmbProductGroup1.SelectedIndex > 0)
                sBrackets += "(";
            if (cmbProductGroup2.SelectedIndex > 0)
                sBrackets += "(";

            sQuery = " SELECT a.code, SUM(a.buy_balance) as buy_balance, SUM(a.sale_balance) as sale_balance, a.comp_name, a.comp_alias FROM (";
            sQuery += " SELECT c.code, b.begin_arrear as buy_balance, b.begin_recvbl as sale_balance, c.comp_name, c.comp_alias";
            sQuery += " FROM customers as c";
            sQuery += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode)";
            // The opening-balance part is filtered by month, office, customer code and, for index
            // 0, the customer's employee. It does not use the category, hidden or checkbox filters
            // that the other parts use.
            sQuery += " WHERE b.yyyymm = " + _sLastMonth.Replace("-", "") + " AND c.ocode = " + GVar.LoginUser.OfficeCode;

            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != string.Empty)                        // 코드 검색
                    sQuery += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sQuery += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbEmployees.Code != string.Empty && CmbUserType.SelectedIndex == 0)         // 사원이 담당자일때
                sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
            
            sQuery += " UNION ALL";        // 이월잔액 쿼리
            // Purchases: the sum of detail-line totals per customer, placed in buy_balance.
            sQuery += " SELECT s.ccode as code, SUM(d.tot_amt) as buy_balance, 0 as sale_balance, c.comp_name, c.comp_alias";

            // The product table is joined whenever a product or category filter may be used,
            // because the p, pc1, pc2 and pc3 conditions below need it and the category joins
            // themselves join on p.
            if (fbProduct.Code != ""
                || fbProduct.ResultMutiCode != ""
                || fbProduct.ResultMutiCode != null
                || cmbProductCategory.SelectedIndex != 0
                || cmbProductGroup1.SelectedIndex > 0
                || cmbProductGroup2.SelectedIndex > 0)
            {
                sQuery += " FROM " + sBrackets + "(((buy_m as s";
                sQuery += " INNER JOIN buy_d as d on (s.midx = d.midx))";
                sQuery += " INNER JOIN customers as c on (s.ccode = c.code))";
                sQuery += " INNER JOIN product_m as p on (d.pcode = p.code))";
            }
            else
            {
                sQuery += " FROM " + sBrackets + "((buy_m as s";
                sQuery += " INNER JOIN buy_d as d on (s.midx = d.midx))";
                sQuery += " INNER JOIN customers as c on (s.ccode = c.code))";
            }


            // Each optional join closes one of the parentheses opened through sBrackets.
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sQuery += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }

            if (fbCustomersBuy.ResultMutiCode == null || fbCustomersBuy.ResultMutiCode == "")
            {
                if (fbCustomersBuy.Code != string.Empty)                        // 코드 검색
                    sQuery += " WHERE c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sQuery += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sQuery += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        sQuery += " AND c.biztype = " + (int)BizMode.BOTH;          // 매입 매출 사업자만.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sQuery += " AND c.hidden = 0";
                }
            }

            if (fbEmployees.Code != string.Empty)
            {
                // Index 0 matches the employee in charge of the customer. Any other index matches
                // the employee on the detail line.
                if (CmbUserType.SelectedIndex == 0)
                    sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sQuery += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }

            // A multi-product string is appended after p.code, like the customer one. Otherwise a
            // single code counts only when it converts to a number above zero.
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)         // 상품코드 필터링.
                    sQuery += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sQuery += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    // The name is matched with LIKE after doubling single quotes. No wildcard is
                    // added, so text without % matches only the exact name. The category test is a
                    // prefix match on code2, so a value of 12 matches 12, 120 and 1234.
                    if (fbProduct.Text != string.Empty)
                        sQuery += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";

                    if (cmbProductCategory.SelectedIndex > 0)
                        sQuery += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sQuery += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sQuery += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            // The arguments are strings, so the yyyy-MM-dd spec has no effect and the dates must
            // already be in that form, as RefreshSheet2 builds them. The # signs delimit date
            // literals in this SQL.
            sQuery += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);

            sQuery += " GROUP BY s.ccode, c.comp_name, c.comp_alias";

            // Sales: the same shape as the purchase part, with the totals placed in sale_balance.
            sQuery += " UNION ALL"; // 매출 쪽.
            if (fbProduct.Code != ""
                || fbProduct.Text != ""
                || fbProduct.ResultMutiCode != ""
                || cmbProductCategory.SelectedIndex > 0
                || cmbProductGroup1.SelectedIndex > 0
                || cmbProductGroup2.SelectedIndex > 0)
            {
                sQuery += " SELECT s.ccode as code, 0 as buy_balance, SUM(d.tot_amt) as sale_balance, c.comp_name, c.comp_alias";
                sQuery += " FROM " + sBrackets + "(((sale_m as s";
                sQuery += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                sQuery += " INNER JOIN customers as c on (s.ccode = c.code))";
                sQuery += " INNER JOIN product_m as p on (d.pcode = p.code))";
            }
            else
            {
                sQuery += " SELECT s.ccode as code, 0 as buy_balance, SUM(d.tot_amt) as sale_balance, c.comp_name, c.comp_alias";
                sQuery += " FROM " + sBrackets + "((sale_m as s";
                sQuery += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                sQuery += " INNER JOIN customers as c on (s.ccode = c.code))";
            }

            if (cmbProductCategory.SelectedIndex > 0)
            {
                sQuery += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }

            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sQuery += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }

            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sQuery += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }

            if (fbCustomersBuy.ResultMutiCode == null || fbCustomersBuy.ResultMutiCode == "")
            {
                if (fbCustomersBuy.Code != string.Empty)                        // 코드 검색
                    sQuery += " WHERE c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sQuery += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sQuery += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        sQuery += " AND c.biztype = " + (int)BizMode.BOTH;          // 매입 매출 사업자만.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sQuery += " AND c.hidden = 0";
                }
            }

            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sQuery += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)         // 상품코드 필터링.
                    sQuery += " AND p.code = " + int.Parse(fbProduct.Code);
            }
            else
            {
                sQuery += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }

            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        sQuery += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";

                    if (cmbProductCategory.SelectedIndex > 0)
                        sQuery += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sQuery += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sQuery += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            sQuery += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);

            sQuery += " GROUP BY s.ccode, c.comp_name, c.comp_alias";

            sQuery += " UNION ALL";            // 출금
            // Payments lower the purchase balance. Amount, discount and used points are added and
            // negated, so 30 + 5 + 0 gives -35.
            sQuery += " SELECT s.ccode as code, SUM(s.amount + s.dc + s.usepoint) * -1 as buy_balance, 0 as sale_balance, c.comp_name, c.comp_alias";
            sQuery += " FROM payment as s";
            sQuery += " INNER JOIN customers as c on (s.ccode = c.code)";

            if (fbCustomersBuy.ResultMutiCode == null || fbCustomersBuy.ResultMutiCode == "")
            {
                if (fbCustomersBuy.Code != string.Empty)                        // 코드 검색
                    sQuery += " WHERE c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sQuery += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sQuery += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        sQuery += " AND c.biztype = " + (int)BizMode.BOTH;          // 매입 매출 사업자만.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sQuery += " AND c.hidden = 0";
                }
            }

            if (fbEmployees.Code != string.Empty)
            {
                // For payments, any index other than 0 matches the employee on the payment row
                // itself.
                if (CmbUserType.SelectedIndex == 0)
                    sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sQuery += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }

            sQuery += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);

            sQuery += " GROUP BY s.ccode, c.comp_name, c.comp_alias";

            sQuery += " UNION ALL";    // 입금
            // Receipts lower the sales balance in the same way payments lower the purchase
            // balance.
            sQuery += " SELECT s.ccode as code, 0 as buy_balance, SUM(s.amount + s.dc + s.usepoint) * -1 as sale_balance, c.comp_name, c.comp_alias";
            sQuery += " FROM receive as s";
            sQuery += " INNER JOIN customers as c on (s.ccode = c.code)";

            if (fbCustomersBuy.ResultMutiCode == null || fbCustomersBuy.ResultMutiCode == "")
            {
                if (fbCustomersBuy.Code != string.Empty)                        // 코드 검색
                    sQuery += " WHERE c.code = " + int.Parse(fbCustomersBuy.Code);
            }
            else
            {
                sQuery += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    sQuery += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        sQuery += " AND c.biztype = " + (int)BizMode.BOTH;          // 매입 매출 사업자만.
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        sQuery += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    sQuery += " AND c.hidden = 0";
                }
            }

            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    sQuery += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    sQuery += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }

            sQuery += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);

            sQuery += " GROUP BY s.ccode, c.comp_name, c.comp_alias";

            sQuery += " ORDER BY code";

            // The outer GROUP BY adds each customer's signed parts into one row. The ORDER BY
            // below sets the order that is shown.
            sQuery += ") as a GROUP BY a.code, a.comp_name, a.comp_alias";

            if (cmbOrderBY.SelectedIndex == 0)
                sQuery += " ORDER BY code";
            else
                sQuery += " ORDER BY comp_name, comp_alias";

            try
            {
                // On a query error the exception is reported and m_dtTable2_2 stays null, so
                // RefreshSheet2 shows its no-rows message.
                m_dtTable2_2 = GVar.Db.GetDataTable(sQuery, true, false);
            }
            catch (Exception e)
            {
                GMod.ExceptionCommon(e);
            }
        }

        #endregion
    }
}
