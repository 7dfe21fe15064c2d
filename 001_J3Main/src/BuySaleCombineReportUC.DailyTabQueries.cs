/*
 * Builds and runs the SQL for a combined purchase/sale ledger report, then post-processes its rows
 * into running balances. Refresh_Sheet1_2 runs a per-customer carry-forward query and stores the
 * result in m_dtTable1_2. Refresh_Sheet1_3 and Refresh_Sheet1_4 only return SQL text, for
 * line-level purchases and sales and for receipt and payment rows. AddPreBalanceRow1 walks a table
 * grouped by customer code, inserts a "[전기이월]" row per customer with its amount looked up in
 * m_dtTable1_2, writes running balances, and adds to m_TotalPreBalance1. CalculateBalance1 then
 * fills the subtotal and grand-total rows from those amounts. The queries share the same product,
 * category, employee and ordering controls, and the remaining handlers save combo choices to
 * m_cfgForm.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using MjLib.Log;
using MjLib;

using MjWpfForms;

namespace J3Main
{
	/// <summary>
	/// BuySaleCombineReportUC.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class BuySaleCombineReportUC : MdiChildCommon
    {
        /// <summary>
        /// Runs, not only builds, a query giving one row per customer whose sumtot is the opening
        /// balance of month _sLastMonth with the in-range activity applied. Five parts joined by
        /// UNION ALL are summed per customer: opening balance (begin_recvbl - begin_arrear),
        /// purchases negated, sales positive, payment rows positive, receive rows negated. Example:
        /// opening 1,000, purchase 300, sale 500 and receipt 200 give 1,000 - 300 + 500 - 200 =
        /// 1,000.
        /// </summary>
        private void Refresh_Sheet1_2(string _sWHERE, string _sDateTo, string _sDateFrom, string _sLastMonth)
        {
            string sSQL = string.Empty;
            string sBrackets = string.Empty;

            // The dates stay strings, and a string ignores the {0:yyyy-MM-dd} format item in the
            // BETWEEN clauses below, so they are normalized here; unparsable input throws
            // FormatException before any SQL is built.
            _sDateTo = DateTime.Parse(_sDateTo).ToString("yyyy-MM-dd");
            _sDateFrom = DateTime.Parse(_sDateFrom).ToString("yyyy-MM-dd");

            // Each selected category combo adds one opening parenthesis before FROM, matched by
            // the ")" that closes its INNER JOIN below, so the nested join syntax stays balanced.
            // Example: two combos selected give "((" plus "(((buy_m", five opens closed by three
            // base joins and two category joins.
            if(cmbProductCategory.SelectedIndex > 0)
            {
                sBrackets += "(";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sBrackets += "(";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sBrackets += "(";
            }

            // The outer SELECT wraps all parts as a derived table and sums sumtot per customer.
            sSQL = " SELECT a.code, SUM(a.sumtot) as sumtot, a.comp_name, a.comp_alias ";
            sSQL += " FROM (";
            
            sSQL += " SELECT c.code, b.begin_recvbl - b.begin_arrear as sumtot, c.comp_name, c.comp_alias";
            sSQL += " FROM customers as c";
            sSQL += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode)";
            // Dashes are stripped so a "yyyy-MM" month becomes the integer yyyymm key of
            // customer_begin_balance. Only customers of the logged-in user's office are included.
            sSQL += " WHERE b.yyyymm = " + int.Parse(_sLastMonth.Replace("-", "")) + " AND c.ocode = " + GVar.LoginUser.OfficeCode + "";
            // ResultMutiCode is appended verbatim after the column, so when set it must carry its
            // own operator and operand list. A single picked code is used only when there is no
            // multi-selection.
            if (this.fbCustomersBuy.ResultMutiCode == "" || this.fbCustomersBuy.ResultMutiCode == null)
            {
                if (this.fbCustomersBuy.Code != string.Empty)
                {
                    sSQL += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
                }
            }
            else
            {
                sSQL += string.Format(" AND c.code {0}", this.fbCustomersBuy.ResultMutiCode);
            }
            // Opening balances have no per-transaction handler, so only the customer's charge_code
            // filter (CmbUserType index 0) applies here; the other mode leaves this part
            // unfiltered.
            if (this.fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                {
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                }
            }

            sSQL += " UNION ALL";

            // The sum is negated so purchases lower the customer's total.
            sSQL += " SELECT a.ccode as code, SUM(b.tot_amt) * -1 as sumtot, c.comp_name, c.comp_alias";
            // The wider FROM adds product_m as p, which the product code, name and category
            // filters below refer to; the shorter form has no p.
            if(this.fbProduct.Code != "" || this.fbProduct.ResultMutiCode != "" || this.fbProduct.ResultMutiCode != null ||
                cmbProductCategory.SelectedIndex != 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " FROM " + sBrackets + "(((buy_m as a";
                sSQL += " INNER JOIN buy_d as b on (a.midx = b.midx))";
                sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
                sSQL += " INNER JOIN product_m as p on (b.pcode = p.code))";
            }
            else
            {
                sSQL += " FROM " + sBrackets + "((buy_m as a";
                sSQL += " INNER JOIN buy_d as b on (a.midx = b.midx))";
                sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
            }
            if(cmbProductCategory.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            // _sWHERE is inserted verbatim and must open the WHERE clause, since every condition
            // after it starts with AND.
            sSQL += _sWHERE;
            sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);
            // CmbUserType index 0 filters by the customer's assigned handler; any other index
            // filters by the charge_code stored on the detail line.
            if (this.fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                {
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                }
                else
                {
                    sSQL += " AND b.charge_code = " + int.Parse(fbEmployees.Code);
                }
            }
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND p.code = " + fbProduct.Code;
                }
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", this.fbProduct.ResultMutiCode);
            }
            // Name and top-category filters apply only when neither a single code nor a
            // multi-selection is set. The name is matched with LIKE, but no wildcard is added, and
            // doubled single quotes keep it inside the SQL literal. The category value is matched
            // as a prefix of pc1.code2.
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (this.fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + this.fbProduct.Text.Replace("'", "''") + "'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
                }
            }
            // Group filters apply whatever the product selection, using the pc2 and pc3 joins
            // added above.
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            // Name and alias are grouped with the code so they can be selected; the outer query
            // groups the same way again.
            sSQL += " GROUP BY a.ccode, c.comp_name, c.comp_alias";

            sSQL += " UNION ALL";

            // The sales part mirrors the purchase part but keeps the amount positive.
            sSQL += " SELECT a.ccode as code, SUM(b.tot_amt) as sumtot, c.comp_name, c.comp_alias";
            if (this.fbProduct.Code != "" || this.fbProduct.Text != "" || this.fbProduct.ResultMutiCode != "" ||
                cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " FROM " + sBrackets + "(((sale_m as a";
                sSQL += " INNER JOIN sale_d as b on (a.midx = b.midx))";
                sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
                sSQL += " INNER JOIN product_m as p on (b.pcode = p.code))";
            }
            else
            {
                sSQL += " FROM " + sBrackets + "((sale_m as a";
                sSQL += " INNER JOIN sale_d as b on (a.midx = b.midx))";
                sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
            }
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            sSQL += _sWHERE;
            sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);
            if (this.fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                {
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                }
                else
                {
                    sSQL += " AND b.charge_code = " + int.Parse(fbEmployees.Code);
                }
            }
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                }
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", this.fbProduct.ResultMutiCode);
            }
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (this.fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + this.fbProduct.Text.Replace("'", "''") + "'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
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

            sSQL += " GROUP BY a.ccode, c.comp_name, c.comp_alias";

            sSQL += " UNION ALL";

            // Payment rows add amount, discount and used points to the total, and receive rows
            // below subtract the same sum. Here the non-zero CmbUserType mode filters on the
            // payment row's own charge_code.
            sSQL += " SELECT a.ccode as code, SUM(a.amount + a.dc + a.usepoint) as sumtot, c.comp_name, c.comp_alias";
            sSQL += " FROM payment as a";
            sSQL += " INNER JOIN customers as c on (a.ccode = c.code)";
            sSQL += _sWHERE;
            sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);
            if (this.fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                {
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                }
                else
                {
                    sSQL += " AND a.charge_code = " + int.Parse(fbEmployees.Code);
                }
            }

            sSQL += " GROUP BY a.ccode, c.comp_name, c.comp_alias";

            sSQL += " UNION ALL";

            sSQL += " SELECT a.ccode as code, SUM(a.amount + a.dc + a.usepoint) * -1 as sumtot, c.comp_name, c.comp_alias";
            sSQL += " FROM receive as a";
            sSQL += " INNER JOIN customers as c on (a.ccode = c.code)";
            sSQL += _sWHERE;
            sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _sDateFrom, _sDateTo);
            if (this.fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                {
                    sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                }
                else
                {
                    sSQL += " AND a.charge_code = " + int.Parse(fbEmployees.Code);
                }
            }

            sSQL += " GROUP BY a.ccode, c.comp_name, c.comp_alias";

            sSQL += " ORDER BY code";
            sSQL += ") as a GROUP BY a.code, a.comp_name, a.comp_alias";

            // CmbOrderBY index 0 orders the result by customer code; any other index orders it by
            // name, then alias.
            if (cmbOrderBY.SelectedIndex == 0)
            {
                sSQL += " ORDER BY code";
            }
            else
            {
                sSQL += " ORDER BY comp_name, comp_alias";
            }
            // On failure, the error goes to GMod.ExceptionCommon and m_dtTable1_2 keeps whatever
            // it held before.
            try
            {
                m_dtTable1_2 = GVar.Db.GetDataTable(sSQL, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
            }
        }

		/// <summary>
		/// Returns, without running it, the SQL for purchase and sale detail lines in dtpDate's
		/// range, with buy_tot or sale_tot filled and the other zero. type is '매입' on purchase
		/// lines and '매출' on sale lines; AddPreBalanceRow1 uses '매입' to choose the column to
		/// subtract. Both parts must list the same columns in the same order for UNION ALL to work.
		/// </summary>
		private string Refresh_Sheet1_3(string _sWHERE)
		{
			string sSQL = string.Empty;
            string sBrackets = string.Empty;
            // Unlike in Refresh_Sheet1_2, these are DateTime values, so the yyyy-MM-dd format
            // items take effect.
            DateTime dtFrom = DateTime.Parse(dtpDate.Text1);
            DateTime dtTo = DateTime.Parse(dtpDate.Text2);

            if (cmbProductCategory.SelectedIndex > 0)
            {
                sBrackets += "(";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sBrackets += "(";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sBrackets += "(";
            }

            sSQL = " SELECT a.ccode, a.dealdate";
			sSQL += ", a.dealnum, b.remarks, b.pcode, b.pname, b.pnorm, b.price, p.packqty, b.qty, p.unit, b.sup_amt, b.vat, b.dc";
			// When checkbox2 is checked, the line total includes VAT; otherwise VAT is taken out.
			// Example: a total of 11,000 with VAT 1,000 gives 10,000.
			if (checkbox2.IsChecked == true)
			{
				sSQL += ", b.tot_amt as buy_tot";
			}
			else
			{
				sSQL += ", b.tot_amt - b.vat as buy_tot";
			}
			sSQL += ", 0 as sale_tot, b.midx, b.seq, b.taxno, '매입' as type";
            // product_m is joined unconditionally here because p.packqty and p.unit are selected;
            // sBrackets balances the optional category joins as in Refresh_Sheet1_2.
            sSQL += " FROM " + sBrackets + "(((buy_m as a";
			sSQL += " INNER JOIN buy_d as b on (a.midx = b.midx))";
			sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
			sSQL += " INNER JOIN product_m as p on (b.pcode = p.code))";
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            sSQL += _sWHERE;
			sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtFrom, dtTo);
				
			if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                }
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", this.fbProduct.ResultMutiCode);
            }
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (this.fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + this.fbProduct.Text.Replace("'", "''") + "'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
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
            if (this.fbEmployees.Code != string.Empty)
			{
				if (CmbUserType.SelectedIndex == 0)
				{
					sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
				}
				else
				{
					sSQL += " AND b.charge_code = " + int.Parse(fbEmployees.Code);
				}
			}

			sSQL += " UNION ALL";

			sSQL += " SELECT a.ccode, a.dealdate";
			sSQL += ", a.dealnum, b.remarks, b.pcode, b.pname, b.pnorm, b.price, p.packqty, b.qty, p.unit, b.sup_amt, b.vat, b.dc, 0 as buy_tot";
			if (checkbox2.IsChecked == true)
			{
				sSQL += ", b.tot_amt as sale_tot";
			}
			else
			{
				sSQL += ", b.tot_amt - b.vat as sale_tot";
			}
			sSQL += ", b.midx, b.seq, b.taxno, '매출' as type";
            sSQL += " FROM " + sBrackets + "(((sale_m as a";
			sSQL += " INNER JOIN sale_d as b on (a.midx = b.midx))";
			sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
			sSQL += " INNER JOIN product_m as p on (b.pcode = p.code))";
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            sSQL += _sWHERE;
			sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtFrom, dtTo);
				
			if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                }
            }
            else
            {
                sSQL += string.Format(" AND p.code {0}", this.fbProduct.ResultMutiCode);
            }
            if (this.fbProduct.ResultMutiCode == "" || this.fbProduct.ResultMutiCode == null)
            {
                if (this.fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sSQL += " AND p.name LIKE '" + this.fbProduct.Text.Replace("'", "''") + "'";
                    }
                    if (cmbProductCategory.SelectedIndex > 0)
                    {
                        sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                    }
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
            if (this.fbEmployees.Code != string.Empty)
			{
				if (CmbUserType.SelectedIndex == 0)
				{
					sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
				}
				else
				{
					sSQL += " AND b.charge_code = " + int.Parse(fbEmployees.Code);
				}
			}

			// Ordering by customer, then date, keeps each customer's lines contiguous, which the
			// change-of-code grouping in AddPreBalanceRow1 depends on.
			sSQL += " ORDER BY ccode, dealdate";
			
			return sSQL;
		}
		/// <summary>
		/// Returns SQL for receive rows ('입금') and payment rows ('출금') in the date range. Columns
		/// used only by item lines are filled with '' or 0 placeholders. balance_buy and
		/// balance_sale are '', so AddPreBalanceRow1 sends these rows to its receive/payment
		/// branch.
		/// </summary>
		private string Refresh_Sheet1_4(string _sWHERE)
		{
			string sSQL = string.Empty;
			
			DateTime dtFrom = DateTime.Parse(dtpDate.Text1);
			DateTime dtTo = DateTime.Parse(dtpDate.Text2);

			sSQL = " SELECT a.ccode AS code, c.code1, '' as balance_buy, '' as balance_sale, c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, CONCAT(c.zipcode, ' ', c.addr_m, ' ', c.addr_d) as address, 0 as remainAmount";
			sSQL += ", a.dealdate, '' as dealnum, a.remarks, b.name as pname, '' as pnorm, 0 as price, 0 as qty, 0 as packqty, '' as unit, 0 as sup_amt, 0 as vat, a.dc, 0 as buy_tot, 0 as sale_tot, '' as midx, '' as seq, '' as taxno";
			// For receipts, receive holds discount plus amount and payment is 0; the payment part
			// swaps them, so the running balance can subtract receive or add payment.
			sSQL += ", a.amount, a.dc + a.amount as receive, 0 as payment, a.usepoint, a.submemo, a.dealidx, a.nidx, '입금' as type, c.charge_code";
			sSQL += " FROM ((receive as a";
			// code_dictionary entries with cate_code 6 supply the deal-type label shown as pname.
			sSQL += " INNER JOIN code_dictionary as b on (a.dealtype = b.code AND b.cate_code = 6))";
			sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
			sSQL += _sWHERE;
			sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtFrom, dtTo);
			// Unless checkbox1_2 is checked, dealtype 4 rows are left out of both parts.
			if (checkbox1_2.IsChecked == false)
			{
				sSQL += " AND a.dealtype <> 4";
			}
			if (this.fbEmployees.Code != string.Empty)
			{
				if (CmbUserType.SelectedIndex == 0)
				{
					sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
				}
				else
				{
					sSQL += " AND a.charge_code = " + int.Parse(fbEmployees.Code);
				}
			}

			sSQL += " UNION ALL";

			sSQL += " SELECT a.ccode AS code, c.code1, '' as balance_buy, '' as balance_sale, c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, CONCAT(c.zipcode, ' ', c.addr_m, ' ', c.addr_d) as address, 0 as remainAmount";
			sSQL += ", a.dealdate, '' as dealnum, a.remarks, b.name as pname, '' as pnorm, 0 as price, 0 as qty, 0 as packqty, '' as unit, 0 as sup_amt, 0 as vat, a.dc, 0 as buy_tot, 0 as sale_tot, '' as midx, '' as seq, '' as taxno";
			sSQL += ", a.amount, 0 as receive, a.dc + a.amount as payment, a.usepoint, a.submemo, a.dealidx, a.nidx, '출금' as type, c.charge_code";
			sSQL += " FROM ((payment as a";
			sSQL += " INNER JOIN code_dictionary as b on (a.dealtype = b.code AND b.cate_code = 6))";
			sSQL += " INNER JOIN customers as c on (a.ccode = c.code))";
			sSQL += _sWHERE;
			sSQL += string.Format(" AND a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtFrom, dtTo);
			if (checkbox1_2.IsChecked == false)
			{
				sSQL += " AND a.dealtype <> 4";
			}
			if (this.fbEmployees.Code != string.Empty)
			{
				if (CmbUserType.SelectedIndex == 0)
				{
					sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
				}
				else
				{
					sSQL += " AND a.charge_code = " + int.Parse(fbEmployees.Code);
				}
			}

			// Each customer's rows stay in date order under either sort key.
			if (cmbOrderBY.SelectedIndex == 0)
			{
				sSQL += " ORDER BY code, dealdate";
			}
			else
			{
				sSQL += " ORDER BY comp_name, comp_alias, dealdate";
			}
			return sSQL;
		}

		/// <summary>
		/// 데이터테이블을 읽어와서 잠정잔액 계산을 구한 이후 _table에 잠정잔액란을 채움.
		/// </summary>
		private void CalculateBalance1(DataTable _table)
        {
            // Expects a non-empty table whose first row is not a subtotal (subtotals copy from the
            // row above) and whose code column holds ints. curBalance starts at the first row's
            // remainAmount, which after AddPreBalanceRow1 is the first customer's carry-forward.
            int iPrevCHCODE = (int)_table.Rows[0]["code"];
            int totalCount = _table.Rows.Count;
            double curBalance = double.Parse(_table.Rows[0]["remainAmount"].ToString());
            double curTotBalance = 0;

            dataGrid1.BeginDataUpdate();

            for (int i = 0; i < totalCount; i++)
            {
                // A non-empty code that differs from the previous one starts a new customer, and
                // curBalance resets to that row's remainAmount. A DBNull code reads as "" and
                // keeps the current customer.
                if( _table.Rows[i]["code"].ToString() != string.Empty && iPrevCHCODE != (int)_table.Rows[i]["code"] )
                {
                    iPrevCHCODE = (int)_table.Rows[i]["code"];
                    curBalance = double.Parse(_table.Rows[i]["remainAmount"].ToString());
                }
                
                // Every row needs a numeric isSubTotal or int.Parse throws. Value 1 marks a
                // per-customer subtotal that copies name, alias, date and balance from the row
                // above.
                if ( int.Parse(_table.Rows[i]["isSubTotal"].ToString()) == 1 )
                {
					_table.Rows[i]["comp_name"] = _table.Rows[i - 1]["comp_name"];
					_table.Rows[i]["comp_alias"] = _table.Rows[i - 1]["comp_alias"];
					_table.Rows[i]["dealdate"] = _table.Rows[i - 1]["dealdate"];
					_table.Rows[i]["remainAmount"] = _table.Rows[i - 1]["remainAmount"];

					// "[업체계]" subtotals show the customer's carry-forward with thousands
					// separators (1234567 becomes "1,234,567") and add it to curTotBalance.
					if (_table.Rows[i]["type"].ToString() == "[업체계]")
                    {
                        _table.Rows[i]["pname"] = "[이월: " + curBalance.ToString("#,##0") + "]";
                        curTotBalance = curTotBalance + curBalance;
                    }

					continue;
                }

                // Value 2 marks the grand-total row. Its type shows m_TotalPreBalance1 as summed
                // by AddPreBalanceRow1, and its remainAmount is the carry-forward total from the
                // "[업체계]" rows above it. Example: subtotals carrying 100 and 250 give 350.
                if(int.Parse(_table.Rows[i]["isSubTotal"].ToString()) == 2)
                {
                    _table.Rows[i]["type"] = "[이월: " + m_TotalPreBalance1.ToString("#,##0") + "]";
                    _table.Rows[i]["remainAmount"] = curTotBalance;

					continue;
				}
            }

            dataGrid1.EndDataUpdate();
        }

        /// <summary>
        /// Walks rows grouped by customer code and gives each customer a "[전기이월]" row whose
        /// remainAmount is its carry-forward from m_dtTable1_2, then writes a running balance into
        /// remainAmount of the customer's later rows. Each carry-forward is also added to
        /// m_TotalPreBalance1, which this method does not reset, and CalculateBalance1 reads that
        /// total afterwards.
        /// </summary>
        private void AddPreBalanceRow1(DataTable _table)
        {
            // iPrevCHCODE starts at 0, so the first row opens a group unless its code is 0; codes
            // are cast to int, so a DBNull code throws here.
            int iPrevCHCODE = 0;
            int totalCount = _table.Rows.Count;
            int customkey = 0;
            double remain = 0;

            dataGrid1.BeginDataUpdate();

            for (int i = 0; i < totalCount; i++)
            {
                if (iPrevCHCODE != (int)_table.Rows[i]["code"])
                {
                    iPrevCHCODE = (int)_table.Rows[i]["code"];
                    DataRow row;
                    // A row with a deal date gets a new header row inserted before it; a row
                    // without one is turned into the header itself.
                    if (_table.Rows[i]["dealdate"] != DBNull.Value && _table.Rows[i]["dealdate"].ToString() != string.Empty)
                    {
                        row = _table.NewRow();
                    }
                    else
                    {
                        row = _table.Rows[i];
                    }
                    row["code"] = iPrevCHCODE;
                    row["code1"] = _table.Rows[i]["code1"];
                    row["comp_name"] = _table.Rows[i]["comp_name"];
					row["comp_alias"] = _table.Rows[i]["comp_alias"];
					row["dealdate"] = _table.Rows[i]["dealdate"];
					row["telno"] = _table.Rows[i]["telno"];
					row["hpno"] = _table.Rows[i]["hpno"];
					row["faxno"] = _table.Rows[i]["faxno"];
					row["address"] = _table.Rows[i]["address"];
					row["ceo_name"] = _table.Rows[i]["ceo_name"];
					row["type"] = "[전기이월]";

					// customkey carries over between customers and moves past each match, so
					// lookups go forward through m_dtTable1_2. A customer with no matching sumtot
					// row starts from 0.
					customkey = PreBalanceRowIndex(m_dtTable1_2, row["code"], customkey);
					if (m_dtTable1_2 != null && m_dtTable1_2.Rows.Count > 0 && customkey < m_dtTable1_2.Rows.Count && m_dtTable1_2.Rows[customkey]["code"].ToString() == row["code"].ToString())
					{
						row["remainAmount"] = double.Parse(m_dtTable1_2.Rows[customkey]["sumtot"].ToString());
						remain = double.Parse(m_dtTable1_2.Rows[customkey++]["sumtot"].ToString());
					}
                    else
                    {
                        row["remainAmount"] = 0d;
                        remain = 0;
                    }
                    
                    m_TotalPreBalance1 += remain;

                    if (_table.Rows[i]["dealdate"] != DBNull.Value && _table.Rows[i]["dealdate"].ToString() != string.Empty)
                    {
                        // Inserting at i shifts the current row to i + 1 and totalCount grows, so
                        // the next pass sees that row with the same code and gives it a running
                        // balance. Example: carry-forward 1,000, a sale line of 300 makes 1,300,
                        // then a receipt of 500 makes 800.
                        _table.Rows.InsertAt(row, i);
                        totalCount++;
                    }
                }
                else if(_table.Rows[i]["balance_buy"].ToString() != string.Empty && _table.Rows[i]["balance_sale"].ToString() != string.Empty)
                {
                    if (_table.Rows[i]["buy_tot"].ToString() != string.Empty || _table.Rows[i]["sale_tot"].ToString() != string.Empty)
                    {
                        if (_table.Rows[i]["type"].ToString() == "매입")
                        {
                            remain -= double.Parse(_table.Rows[i]["buy_tot"].ToString());
                        }
                        else
                        {
                            remain += double.Parse(_table.Rows[i]["sale_tot"].ToString());
                        }

                        _table.Rows[i]["remainAmount"] = remain;
                    }
                }
                else
                {
                    // Rows typed '입금' subtract receive; all others add payment.
                    if (_table.Rows[i]["type"].ToString() == "입금")
                    {
                        remain -= double.Parse(_table.Rows[i]["receive"].ToString());
                    }
                    else
                    {
                        remain += double.Parse(_table.Rows[i]["payment"].ToString());
                    }

                    _table.Rows[i]["remainAmount"] = remain;
                }
            }

            dataGrid1.EndDataUpdate();
        }

		#region event

		private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
		
        }

		/// <summary>
		/// Saves the chosen group in m_cfgForm under its key. With no selection, the stored value
		/// is written back unchanged, or "-1" if none exists.
		/// </summary>
		private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cmbProductGroup1.SelectedValue != null)
			{
				this.m_cfgForm.SetValue("매입매출집계현황_상품그룹1", cmbProductGroup1.SelectedValue.ToString());
			}
			else
			{
				this.m_cfgForm.SetValue("매입매출집계현황_상품그룹1", this.m_cfgForm.GetValue("매입매출집계현황_상품그룹1", "-1"));
			}
		}

		/// <summary>
		/// Saves the second group choice the same way as the first.
		/// </summary>
		private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cmbProductGroup2.SelectedValue != null)
			{
				this.m_cfgForm.SetValue("매입매출집계현황_상품그룹2", cmbProductGroup2.SelectedValue.ToString());
			}
			else
			{
				this.m_cfgForm.SetValue("매입매출집계현황_상품그룹2", this.m_cfgForm.GetValue("매입매출집계현황_상품그룹2", "-1"));
			}
		}

		/// <summary>
		/// Opens the category popup modally in SEARCH mode. A true result clears the grid, so
		/// results queried with the old categories are not shown until the report is refreshed.
		/// </summary>
		private void btnProduct_Click(object sender, RoutedEventArgs e)
		{
			ProductCategoryPopUpWindow form = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
			form.Owner = this.Owner;
			bool? result = form.ShowDialog();
            if (result == true)
            {
                dataGrid1.ItemsSource = null;
            }
        }

        /// <summary>
        /// Saves the customer-category choice in m_cfgForm the same way as the group combos.
        /// </summary>
        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cmbCustomerCategory.SelectedValue != null)
			{
				this.m_cfgForm.SetValue("매입매출집계현황_분류변경", cmbCustomerCategory.SelectedValue.ToString());
			}
			else
			{
				this.m_cfgForm.SetValue("매입매출집계현황_분류변경", this.m_cfgForm.GetValue("매입매출집계현황_분류변경", "-1"));
			}
		}
        #endregion
	}
}
