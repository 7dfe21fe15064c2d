/*
 * Builds and runs the monthly buy-versus-sale comparison shown in the fifth tab of the report
 * control. RefreshSheet5 turns the office, customer, date and staff filters into a shared WHERE
 * clause. Refresh_Sheet5_1 adds product filters to that clause and assembles an Access-style SQL
 * query, using # date literals and FORMAT. The query unions a buy half, which is either purchases
 * or the cost of sales, with a sale half, and sums both per year-month. The result is stored in
 * m_dtTable5, which RefreshSheet5 reads back to bind the grid and choose a message; a null table
 * after the call means the query failed.
 */
using System;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.XtraScheduler;
using DevExpress.Xpf.Scheduler;

using MjLib;
using MjWpfForms;

namespace J3Main {
    public partial class BuySaleCombineReportUC : MdiChildCommon {

        #region RefreshSheet5
        /// <summary>
        /// The grid and m_dtTable5 are cleared before the query, so a failed or empty run shows no
        /// stale rows and leaves the table null for the checks after Refresh_Sheet5_1.
        /// </summary>
        private void RefreshSheet5(bool isSkipMsgBox = false) {
            dataGridTab5.ItemsSource = null;
            this.m_dtTable5 = null;
            // The summary values are cleared only when a previous summary object exists.
            if (this.m_TotalSummaryValue5 != null) {
                TotalSummaryValueClear5();
            }
            this.Cursor = Cursors.Wait;
            // The clause always starts with the office restriction, so every later fragment can be
            // appended with a leading " AND".
            string _sWHERE = string.Empty;
            // 사무실 공통 조건
            _sWHERE = " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
            // 거래처(품목별 업체목록 포함)
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null) {
                // A multi-selection takes precedence: its text is appended straight after "c.code"
                // and the single code is ignored. A single code goes through int.Parse, so a
                // non-numeric code throws here.
                if (fbCustomersBuy.Code != string.Empty) {
                    _sWHERE += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
                }
            }
            else {
                _sWHERE += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }
            // The business-type, category and hidden filters apply only when no customer is chosen
            // at all. An explicitly chosen customer is therefore still found when hidden or
            // outside the selected categories.
            if (fbCustomersBuy.Code == string.Empty) {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null) {
                    if (checkbox1.IsChecked == true) {
                        _sWHERE += " AND c.biztype = " + (int)BizMode.BOTH;
                    }
                    // In each category combo, index 0 means no filter; any later entry adds an
                    // equality on its SelectedValue.
                    if (cmbCustomerCategory.SelectedIndex > 0) {
                        _sWHERE += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    }
                    if (cmbCustomerCategory2.SelectedIndex > 0) {
                        _sWHERE += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    }
                    if (cmbCustomerCategory3.SelectedIndex > 0) {
                        _sWHERE += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    }
                    // With no customer chosen, hidden customers are always excluded. The dealdate
                    // BETWEEN range that follows is inclusive at both ends.
                    _sWHERE += " AND c.hidden = 0";
                }
            }

            // 매출일 조건
            _sWHERE += string.Format(" AND s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                , dtpDate.Text1, dtpDate.Text2);
            // 부서/담당자 조건
            if (fbEmployees.Code != string.Empty) {
                // At index 0 of CmbUserType, the employee in charge of the customer record is
                // matched; any other index matches the charge code on the detail rows, which both
                // query halves alias as d.
                if (CmbUserType.SelectedIndex == 0) {
                    _sWHERE += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                }
                else {
                    _sWHERE += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
                }
            }

            // Refresh_Sheet5_1 appends product filters to this clause for each half, runs the
            // query, stores the table in m_dtTable5 and reports its own errors.
            Refresh_Sheet5_1(_sWHERE);

            this.Cursor = Cursors.Arrow;
            // Null here means the query threw and was already reported, so only the cursor is
            // restored.
            if (this.m_dtTable5 == null) {
                return;
            }
            // With zero rows, only the empty-result message is shown and the grid stays unbound.
            if (this.m_dtTable5.Rows.Count == 0) {
                FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO);
                return;
            }
            else { 
                dataGridTab5.ItemsSource = this.m_dtTable5;
                if (this.m_dtTable5.Rows.Count > 0) {
                    FloatMsg.Show(J3Main.Properties.Resources.MSG_VIEW_SUCC);
                }
            }
        }

        /// <summary>
        /// Builds one SQL string from _sWHERE and the product controls, runs it, and leaves the
        /// table in m_dtTable5 or, on error, leaves m_dtTable5 as RefreshSheet5 set it (null).
        /// </summary>
        private void Refresh_Sheet5_1(string _sWHERE) {
            string sSQL = string.Empty;
            string sBrackets = string.Empty;

            // Access needs nested joins wrapped in parentheses. One "(" per selected product combo
            // is placed before the FROM, so each conditional INNER JOIN below, which ends in ")",
            // closes one. Example: with category and group1 selected, "((" plus "(((buy_m" gives
            // five openings, closed by the three base joins and the pc1 and pc2 joins.
            if (cmbProductCategory.SelectedIndex > 0) {
                sBrackets += "(";
            }
            if (cmbProductGroup1.SelectedIndex > 0) {
                sBrackets += "(";
            }
            if (cmbProductGroup2.SelectedIndex > 0) {
                sBrackets += "(";
            }

            // The outer query sums each month's buy and sale figures and derives diff_price as
            // sale minus buy. Example: buy 100 and sale 150 give a diff of 50.
            sSQL = " SELECT a.dealdate, SUM(a.buy_price) as buy_price, SUM(a.sale_price) as sale_price, SUM(a.sale_price) - SUM(a.buy_price) as diff_price FROM (";
            
            #region 매입
            // When checkbox5_1 is unchecked, the buy side is purchase amounts net of VAT, taken
            // from buy_m/buy_d.
            if (checkbox5_1.IsChecked == false) { 
                sSQL += " SELECT FORMAT(s.dealdate, 'yyyy-mm') as dealdate";
                if (checkbox5_1.IsChecked == true) {
                    sSQL += ", SUM(d.tot_amt) as buy_price, 0 as sale_price";
                }
                else {
                    sSQL += ", SUM(d.tot_amt - d.vat) as buy_price, 0 as sale_price";
                }
                if (fbProduct.Code != "" || fbProduct.ResultMutiCode != "" || fbProduct.ResultMutiCode != null 
                    || cmbProductCategory.SelectedIndex != 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
                {
                    // product_m is joined as p because the category joins and product filters
                    // below refer to it.
                    sSQL += " FROM " + sBrackets + "(((buy_m as s";
                    sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
                    sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                    sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
                }
                else { 
                    sSQL += " FROM " + sBrackets + "((buy_m as s";
                    sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
                    sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                }
                
                if (cmbProductCategory.SelectedIndex > 0) {
                    sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
                }
                if (cmbProductGroup1.SelectedIndex > 0) {
                    sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
                }
                if (cmbProductGroup2.SelectedIndex > 0) {
                    sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
                }

                // The same customer, date and staff clause from RefreshSheet5 is reused in every
                // half; s and d point at buy or sale tables depending on the half.
                sSQL += _sWHERE;

                // 매입품목
                if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null) {
                    // A single product code filters only when it converts to a positive number;
                    // int.Parse then turns it into the literal.
                    if (GMod.ConvertToInt(fbProduct.Code) > 0) {
                        sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                    }
                }
                else {
                    sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
                }
                // 매입 상품 명,분류 조건
                if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null) {
                    // The name and category-prefix filters apply only when neither a single nor a
                    // multi product code is set. Quotes in the name are doubled, and no wildcard
                    // is added, so the name must match exactly unless the user typed wildcards.
                    if (fbProduct.Code == string.Empty) {
                        if (fbProduct.Text != string.Empty) {
                            sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                        }
                        if (cmbProductCategory.SelectedIndex > 0) {
                            // '%' is appended so that any code2 starting with the selected
                            // category value matches.
                            sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                        }
                    }
                }

                // The group filters apply whatever product is chosen, and they rely on the pc2/pc3
                // joins added under the same conditions above.
                if (cmbProductGroup1.SelectedIndex > 0) {
                    sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                }
                if (cmbProductGroup2.SelectedIndex > 0) {
                    sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                }
                if (checkbox5_1.IsChecked == true) {
                    // Grouping uses the same year-month text as the SELECT, so each month yields
                    // one row per half.
                    sSQL += " GROUP BY FORMAT(s.dealdate, 'yyyy-mm')";
                }
                else {
                    sSQL += " GROUP BY FORMAT(s.dealdate, 'yyyy-mm')";
                }
     
            }
            else {
                // When checkbox5_1 is checked, the buy side sums cost_amt from sale detail lines,
                // so sales are compared with their own cost instead of with purchases.
                sSQL += " SELECT FORMAT(s.dealdate, 'yyyy-mm') as dealdate";
                sSQL += ",SUM(d.cost_amt) as buy_price, 0 as sale_price";
                if (fbProduct.Code != "" || fbProduct.ResultMutiCode != "" || fbProduct.ResultMutiCode != null 
                    || cmbProductCategory.SelectedIndex != 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0) {
                    sSQL += " FROM " + sBrackets + "(((sale_m as s";
                    sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                    sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                    sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
                }
                else {
                    sSQL += " FROM ((sale_m as s";
                    sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                    sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                }

                if (cmbProductCategory.SelectedIndex > 0) {
                    sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
                }
                if (cmbProductGroup1.SelectedIndex > 0) {
                    sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
                }
                if (cmbProductGroup2.SelectedIndex > 0) {
                    sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
                }

                sSQL += _sWHERE;

                // 매입품목
                if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null) {
                    if (GMod.ConvertToInt(fbProduct.Code) > 0) {
                        sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                    }
                }
                else {
                    sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
                }
                // 매입 상품 명,분류 조건
                if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null) {
                    if (fbProduct.Code == string.Empty) {
                        if (fbProduct.Text != string.Empty) {
                            sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                        }
                        if (cmbProductCategory.SelectedIndex > 0) {
                            sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                        }
                    }
                }
                if (cmbProductGroup1.SelectedIndex > 0) {
                    sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
                }
                if (cmbProductGroup2.SelectedIndex > 0) {
                    sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
                }
                // The cost half is grouped by the same year-month key as the sale half, so the
                // outer query can merge them.
                sSQL += " GROUP BY FORMAT(s.dealdate, 'yyyy-mm')";
            }
            #endregion

            // UNION ALL keeps both halves' rows even when they are identical. Each half puts 0 in
            // the column it does not fill, so the outer SUMs simply add them.
            sSQL += " UNION ALL";

            #region 매출
            sSQL += " SELECT FORMAT(s.dealdate, 'yyyy-mm') as dealdate";
            // The sale side includes VAT when checkbox5_1 is checked and is net of VAT otherwise.
            if (checkbox5_1.IsChecked == true) {
                sSQL += ", 0 as buy_price, SUM(d.tot_amt) as sale_price";
            }
            else {
                sSQL += ", 0 as buy_price, SUM(d.tot_amt - d.vat) as sale_price";
            }
            if (fbProduct.Code != "" || fbProduct.ResultMutiCode != "" || fbProduct.ResultMutiCode != null 
                || cmbProductCategory.SelectedIndex != 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0) {
                sSQL += " FROM " + sBrackets + "(((sale_m as s";
                sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
                sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            }
            else {
                sSQL += " FROM " + sBrackets + "((sale_m as s";
                sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
                sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            }

            // The sale half repeats the same conditional category joins, so the bracket prefix
            // balances here too.
            if (cmbProductCategory.SelectedIndex > 0) {
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0) {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0) {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }

            // The sale half gets the same shared clause and the same product filters as the buy
            // half.
            sSQL += _sWHERE;

            // 매입품목
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null) {
                if (GMod.ConvertToInt(fbProduct.Code) > 0) {
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                }
            }
            else {
                sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            }
            // 매입 상품 명,분류 조건
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null) {
                if (fbProduct.Code == string.Empty) {
                    if (fbProduct.Text != string.Empty) {
                        sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0) {
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0) {
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0) {
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }
            if (checkbox5_1.IsChecked == true) {
                sSQL += " GROUP BY FORMAT(s.dealdate, 'yyyy-mm')";
            } else {
                sSQL += " GROUP BY FORMAT(s.dealdate, 'yyyy-mm')";
            }
            sSQL += " ORDER BY dealdate";

            sSQL += ") as a";
            // Grouping on a.dealdate merges a month's buy row and sale row into one line; a month
            // with only one side keeps 0 for the other.
            sSQL += " GROUP BY a.dealdate";
            #endregion

            try {
                // On an exception, m_dtTable5 is left unassigned, which RefreshSheet5 treats as a
                // failed query.
                m_dtTable5 = GVar.Db.GetDataTable(sSQL, true, false);
            }
            catch (Exception ex) {
                GMod.ExceptionCommon(ex, true, "");
            }
        }
        #endregion
    }
}
