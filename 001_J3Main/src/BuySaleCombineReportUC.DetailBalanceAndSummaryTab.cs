/*
 * Builds and post-processes two per-customer balance reports. For sheet 2, Refresh_Sheet2_3
 * returns one SQL query that unions buy, pay, sale and receive amounts per customer and date.
 * AddPreBalanceRow2 puts a carry-forward row from m_dtTable2_2 at the head of each customer's rows
 * and keeps running balances, and CalculateBalance2 copies balances into subtotal rows. For sheet
 * 3, RefreshSheet3 builds a customer filter, loads period rows into m_dtTable3_1 through
 * Refresh_Sheet3_1 and carry-forward balances into m_dtTable3_2, then AddPreBalanceRow3 merges
 * them and a grand total row is appended, which dataGrid3_CustomColumnSort keeps last.
 * PreBalanceRowIndex is the lookup both sheets use to find a customer's carried balance.
 */
namespace J3Main
{
    /// <summary>
    /// BuySaleCombineReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BuySaleCombineReportUC : MdiChildCommon
    {
        /// <summary>
        /// SQL문 생성 : 쉬트 - 2
        /// </summary>
        /// <param name="_sWHERE"></param>
        /// <returns></returns>
        private string Refresh_Sheet2_3(string _sWHERE)
        {
            string _sSQL = string.Empty;

            // Index 0 of cmbGroupBy selects the raw deal date; any other index selects the date
            // through FORMAT with the 'yyyy-mm' pattern. Only the SELECT lists of the four parts
            // use this expression.
            string groupby = cmbGroupBy.SelectedIndex == 0 ? ", s.dealdate" : ", FORMAT(s.dealdate, 'yyyy-mm') as dealdate";
            // One "(" is added for each optional category join below, because each of those joins
            // ends with ")". Example: with the category and group 1 selected, "((" comes before
            // the fixed "(((buy_m". The three fixed joins and the two optional ones then close all
            // five.
            string leftBracket = string.Empty;
            if (cmbProductCategory.SelectedIndex > 0)
            {
                leftBracket += "(";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                leftBracket += "(";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                leftBracket += "(";
            }
            // 1. 매입
            _sSQL = " SELECT a.ccode, a.dealdate, SUM(a.buy_price) as buy_price, SUM(a.pay_price) as pay_price, SUM(a.sale_price) as sale_price, SUM(a.recv_price) as recv_price, '' as type";
            // The four parts below form the derived table "a". Each part fills only its own amount
            // column and puts 0 in the other three, so the outer SUMs merge the kinds into one row
            // per customer and date. The outer type is empty because such a row mixes several
            // kinds.
            _sSQL += " FROM (";
            _sSQL += " SELECT s.ccode" + groupby;
            // When checked, amounts include VAT; otherwise VAT is subtracted. The amounts are
            // summed per customer and date.
            if (checkbox2.IsChecked == true)
            {
                _sSQL += ", SUM(d.tot_amt) as buy_price";
            }
            else
            {
                _sSQL += ", SUM(d.tot_amt - d.vat) as buy_price";
            }
            _sSQL += ", 0 as pay_price, 0 as sale_price, 0 as recv_price, '매입' as type";
            // Every join below ends with ")" to close one of the parentheses opened before the
            // first table. This gives the nested form for the chain of joins.
            _sSQL += " FROM " + leftBracket + "(((buy_m as s";
            _sSQL += " INNER JOIN buy_d as d on (s.midx = d.midx))";
            _sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            _sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            if(cmbProductCategory.SelectedIndex > 0)
            {
                _sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                _sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                _sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }            
            // _sWHERE must start with a WHERE clause that may use alias c. Each part appends its
            // own conditions with " AND" right after it, and every part joins customers as c.
            _sSQL += _sWHERE;
            // Without a multi-selection, a single product code filters only when it converts to a
            // positive int. A multi-selection string is appended right after "p.code", so it must
            // carry its own operator and operand.
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    _sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                }
            }
            else
                _sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            // Name and category filters apply only when neither a multi-selection nor a product
            // code is set. The name goes to LIKE with quotes doubled but no wildcards added, so it
            // matches whole names unless the text holds wildcards. The category matches code2
            // values that start with the selected value.
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        _sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        _sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            // Group filters apply whenever a group is selected, whatever the product choice. They
            // rely on the pc2 and pc3 joins, which are added under the same conditions.
            if (cmbProductGroup1.SelectedIndex > 0)
                _sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                _sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;

            // Staff type index 0 filters on the customer's staff code. Any other index filters on
            // the staff code of the buy_d line.
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    _sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    _sSQL += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }

            if (checkbox2.IsChecked == true)
            {
                _sSQL += " GROUP BY s.ccode, s.dealdate";
            }
            else
            {
                _sSQL += " GROUP BY s.ccode, s.dealdate";
            }
            _sSQL += " UNION ALL";

            // 2. 지급
            _sSQL += " SELECT s.ccode" + groupby + ", 0 AS buy_price, SUM(s.amount + s.dc) as pay_price, 0 as sale_price, 0 as recv_price, '지급' as type";
            // Payments get no product or staff condition; only _sWHERE narrows them. The paid
            // amount is amount plus dc.
            _sSQL += " FROM payment as s";
            _sSQL += " INNER JOIN customers as c ON (c.code = s.ccode)";
            _sSQL += _sWHERE;
            _sSQL += " GROUP BY s.ccode, s.dealdate";
            _sSQL += " UNION ALL";

            // 3. 매출
            _sSQL += " SELECT s.ccode" + groupby + ", 0 as buy_price, 0 as pay_price";
            // Sales mirror the purchase part on sale_m and sale_d: the same VAT choice, the same
            // nested joins and the same product, group and staff filters.
            if (checkbox2.IsChecked == true)
            {
                _sSQL += ", SUM(d.tot_amt) as sale_price";
            }
            else
            {
                _sSQL += ", SUM(d.tot_amt - d.vat) as sale_price";
            }
            _sSQL += ", 0 as recv_price, '매출' as type";
            _sSQL += " FROM " + leftBracket + "(((sale_m as s";
            _sSQL += " INNER JOIN sale_d as d on (s.midx = d.midx))";
            _sSQL += " INNER JOIN customers as c on (s.ccode = c.code))";
            _sSQL += " INNER JOIN product_m as p on (d.pcode = p.code))";
            if (cmbProductCategory.SelectedIndex > 0)
            {
                _sSQL += " INNER JOIN product_category as pc1 on (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                _sSQL += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                _sSQL += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            _sSQL += _sWHERE;
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    _sSQL += " AND p.code = " + int.Parse(fbProduct.Code);
                }
            }
            else
                _sSQL += string.Format(" AND p.code {0}", fbProduct.ResultMutiCode);
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                if (fbProduct.Code == string.Empty)
                {
                    if (fbProduct.Text != string.Empty)
                        _sSQL += " AND p.name LIKE '" + fbProduct.Text.Replace("'", "''") + "'";
                    if (cmbProductCategory.SelectedIndex > 0)
                        _sSQL += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }
            if (cmbProductGroup1.SelectedIndex > 0)
                _sSQL += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            if (cmbProductGroup2.SelectedIndex > 0)
                _sSQL += " AND pc3.code = " + cmbProductGroup2.SelectedValue;

            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    _sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    _sSQL += " AND d.charge_code = " + int.Parse(fbEmployees.Code);
            }

            if (checkbox2.IsChecked == true)
            {
                _sSQL += " GROUP BY s.ccode, s.dealdate";
            }
            else
            {
                _sSQL += " GROUP BY s.ccode, s.dealdate";
            }
            _sSQL += " UNION ALL";
           
            // 4. 수금
            _sSQL += " SELECT s.ccode" + groupby + ", 0 as buy_price, 0 as pay_price, 0 as sale_price, SUM(s.amount + s.dc) as recv_price, '수금' as type";
            // Receipts take _sWHERE and the staff filter. For a staff type other than 0, the staff
            // code is read from the receive row itself, since receipts have no detail lines.
            _sSQL += " FROM receive as s";
            _sSQL += " INNER JOIN customers as c ON (c.code = s.ccode)";
            _sSQL += _sWHERE;
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    _sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
                else
                    _sSQL += " AND s.charge_code = " + int.Parse(fbEmployees.Code);
            }
            _sSQL += " GROUP BY s.ccode, s.dealdate";
            _sSQL += " ) AS a";

            // Outer grouping merges the four kinds per customer and date. Example: a day with a
            // buy row of 100 and a receive row of 30 yields one row with buy_price 100, recv_price
            // 30 and zero in the other two.
            _sSQL += " GROUP BY a.ccode, a.dealdate";
            _sSQL += " ORDER BY ccode, dealdate";
            return _sSQL;
        }
        /// <summary>
        /// 미수잔액 계산(전체미수잔액) : 쉬트 - 2
        /// </summary>
        /// <param name="_table"></param>
        private void CalculateBalance2(System.Data.DataTable _table)
        {
            // A row with an empty code, or with isSubTotal "1", takes the three balance columns
            // from the row directly above it. A subtotal row therefore shows the balance after the
            // last deal above it, so the table must never have such a row first.
            int _iRowCount = _table.Rows.Count;
            // BeginDataUpdate and EndDataUpdate bracket the cell edits so the grid refreshes once
            // at the end rather than after each change.
            dataGrid2.BeginDataUpdate();
            for (int i = 0; i < _iRowCount; i++)
            {
                // 거래처별 소계의 경우만 별도로 미수잔액 계산 : 소계이면서 비고1에 1이 들어 있는 경우
                if (_table.Rows[i]["code"].ToString() == string.Empty || _table.Rows[i]["isSubTotal"].ToString() == "1")
                {
                    _table.Rows[i]["buy_balance"] = _table.Rows[i - 1]["buy_balance"];
                    _table.Rows[i]["sale_balance"] = _table.Rows[i - 1]["sale_balance"];
                    _table.Rows[i]["setoff_balance"] = _table.Rows[i - 1]["setoff_balance"];
                }
            }
            dataGrid2.EndDataUpdate();
        }

        /// <summary>
        /// 이월잔액 Row 추가 및 미수잔액 계산 : 쉬트 - 2
        /// </summary>
        /// <param name="_table"></param>
        private void AddPreBalanceRow2(System.Data.DataTable _table)
        {
            // Starting at 0 makes the first row open a customer group unless its code is 0. Rows
            // must be grouped by code; if a code shows up again after another customer, it gets a
            // second carry-forward row.
            int _iCurrent_Code = 0;
            int _iRowCount = _table.Rows.Count;

            // Index into m_dtTable2_2. It is used only as the fallback that PreBalanceRowIndex
            // returns when a customer has no carried row.
            int m = 0;                     // 이월누계

            // Running balances of the current customer. Each new customer resets them from its
            // carried balances, or to 0 when it has none.
            double dBuySum = 0;
            double dSaleSum = 0;
            double dSetoffSum = 0;
            double dSumRemain = 0;

            dataGrid2.BeginDataUpdate();
            for (int j = 0; j < _iRowCount; j++)
            {
                // The cast unboxes the cell, so the code column must hold Int32 values.
                if (_iCurrent_Code != (int)_table.Rows[j]["code"])
                {
                    _iCurrent_Code = (int)_table.Rows[j]["code"];
                    System.Data.DataRow _dr;
                    // A row with a deal date is a deal, so a new carry-forward row is built and
                    // later inserted above it. A row without one (a customer with no deals in the
                    // period) is relabeled in place as the carry-forward row.
                    if (_table.Rows[j]["dealdate"] != System.DBNull.Value && _table.Rows[j]["dealdate"].ToString() != string.Empty)
                        _dr = _table.NewRow();
                    else
                        _dr = _table.Rows[j];

                    _dr["code"] = _iCurrent_Code;
                    _dr["code1"] = _table.Rows[j]["code1"];
                    _dr["comp_name"] = _table.Rows[j]["comp_name"];
                    _dr["comp_alias"] = _table.Rows[j]["comp_alias"];
                    _dr["dealdate"] = _table.Rows[j]["dealdate"];
                    _dr["telno"] = _table.Rows[j]["telno"];
                    _dr["hpno"] = _table.Rows[j]["hpno"];
                    _dr["faxno"] = _table.Rows[j]["faxno"];
                    _dr["address"] = _table.Rows[j]["address"];
                    _dr["ceo_name"] = _table.Rows[j]["ceo_name"];
                    _dr["type"] = "[전기이월]";

                    // Finds the customer's carried row by code, since m_dtTable2_2 can list
                    // customers this table lacks.
                    m = PreBalanceRowIndex(m_dtTable2_2, _dr["code"], m);
                    if (m_dtTable2_2 != null && m_dtTable2_2.Rows.Count > 0 && m < m_dtTable2_2.Rows.Count)
                    {
                        if (m_dtTable2_2.Rows[m]["code"].ToString() == _dr["code"].ToString())
                        {
                            // The carried buy and sale balances become the starting running sums,
                            // and the carried setoff is sale minus buy. Example: buy 100 and sale
                            // 300 give a setoff of 200. The m++ in the next line moves the index
                            // past the matched row.
                            _dr["buy_balance"] = dBuySum = double.Parse(m_dtTable2_2.Rows[m]["buy_balance"].ToString());
                            _dr["sale_balance"] = dSaleSum = double.Parse(m_dtTable2_2.Rows[m]["sale_balance"].ToString());
                            dSumRemain = double.Parse(m_dtTable2_2.Rows[m]["sale_balance"].ToString()) - double.Parse(m_dtTable2_2.Rows[m++]["buy_balance"].ToString());
                        }
                        else
                        {
                            _dr["buy_balance"] = dBuySum = 0;
                            _dr["sale_balance"] = dSaleSum = 0;
                            dSumRemain = 0;
                        }
                    }
                    else
                    {
                        _dr["buy_balance"] = dBuySum = 0;
                        _dr["sale_balance"] = dSaleSum = 0;
                        dSumRemain = 0;
                    }

                    // Adds each customer's carried setoff to a total that is not reset here.
                    m_TotalPreBalance2 += dSumRemain;
                    _dr["setoff_balance"] = dSumRemain;

                    if (_table.Rows[j]["dealdate"] != System.DBNull.Value && _table.Rows[j]["dealdate"].ToString() != string.Empty)
                    {
                        // Inserting at j pushes the deal row down to j+1, and _iRowCount grows so
                        // the loop still reaches it. Its code equals _iCurrent_Code, so it takes
                        // the running-balance branch.
                        _table.Rows.InsertAt(_dr, j);
                        _iRowCount++;
                    }

                    // Counts one per customer group, whether its carry-forward row was inserted or
                    // relabeled in place.
                    m_custCount2++;
                }
                else
                {
                    // Only rows that carry a ccode from the deal query change the balances; other
                    // rows are left as they are.
                    if (_table.Rows[j]["ccode"] != System.DBNull.Value && _table.Rows[j]["ccode"].ToString() != string.Empty)
                    {
                        _table.Rows[j]["setoff_balance"] = double.Parse(_table.Rows[j]["sale_balance"].ToString()) - double.Parse(_table.Rows[j]["buy_balance"].ToString());
                        // Running sums: buy grows by buy minus pay, and sale grows by sale minus
                        // receipts. Example: from a carried buy of 100 and sale of 300, a row with
                        // buy 50, pay 20, sale 0 and receipts 100 gives buy_balance 130,
                        // sale_balance 200 and setoff 70.
                        _table.Rows[j]["buy_balance"] = dBuySum += double.Parse(_table.Rows[j]["buy_price"].ToString()) - double.Parse(_table.Rows[j]["pay_price"].ToString());
                        _table.Rows[j]["sale_balance"] = dSaleSum += double.Parse(_table.Rows[j]["sale_price"].ToString()) - double.Parse(_table.Rows[j]["recv_price"].ToString());
                        dSumRemain = double.Parse(_table.Rows[j]["sale_balance"].ToString()) - double.Parse(_table.Rows[j]["buy_balance"].ToString());
                        _table.Rows[j]["setoff_balance"] = dSumRemain;
                    }
                }
            }

            dataGrid2.EndDataUpdate();
        }

        #region Sheet3
        private void RefreshSheet3(bool isSkipMsgBox = false)
        {
            // The grid and both tables are cleared first, so a failed load leaves no stale data
            // and the null check below shows the zero-rows message.
            dataGrid3.ItemsSource = null;
            m_dtTable3_1 = null;
            m_dtTable3_2 = null;
            Cursor = System.Windows.Input.Cursors.Wait;
            string _sWHERE = string.Empty;
            string _sWHERE2 = string.Empty;

            string sDateFrom;
            string lastBeginMonth = J3Main.DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1);
            // "0000-00" means there is no begin month, so the period starts at "0000-01-01".
            // Otherwise it starts on the first day of that month. sDateFrom and preDate, the day
            // before the selected start, go to Refresh_Sheet3_2.
            if (lastBeginMonth != "0000-00")
            {
                sDateFrom = lastBeginMonth + "-01";
            }
            else
            {
                sDateFrom = "0000-01-01";
            }
            var startDate = dtpDate.SelectedDate1;
            string preDate = startDate.AddDays(-1).ToString("yyyy-MM-dd");
            // Every query of this sheet is limited to customers of the logged-in user's office.
            _sWHERE = " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;

            // Filters on the customer: either a single code, or a multi-selection string that must
            // hold its own operator after "c.code".
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != string.Empty)
                {
                    _sWHERE += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
                }
            }
            else
                _sWHERE += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            // Customer type, category and hidden filters apply only when no customer is selected
            // at all.
            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    if (checkbox1.IsChecked == true)
                    {
                        _sWHERE += " AND c.biztype = " + (int)BizMode.BOTH;
                    }
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        _sWHERE += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        _sWHERE += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        _sWHERE += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    _sWHERE += " AND c.hidden = 0";
                }
            } 
            // Fills m_dtTable3_1. If the query fails, the table stays null and the check below
            // stops the refresh.
            Refresh_Sheet3_1(_sWHERE, sDateFrom, lastBeginMonth);

            // When filtering by line-level staff, the carry-forward balances are zero: one row per
            // customer of the sheet, in its order, so AddPreBalanceRow3 still adds the period.
            if (CmbUserType.SelectedIndex == 1 && fbEmployees.Code != "")
            {
                // The hyphen is stripped from lastBeginMonth to match the yyyymm column. The order
                // follows cmbOrderBY in the same way as the period query, so both tables list
                // customers in the same order.
                _sWHERE2 = " SELECT a.code, SUM(a.buy_balance) as buy_balance, SUM(a.sale_balance) as sale_balance, a.comp_name, a.comp_alias  FROM (";
                _sWHERE2 += " SELECT c.code, 0 as buy_balance, 0 as sale_balance, c.comp_name, c.comp_alias";
                _sWHERE2 += " FROM customers as c";
                _sWHERE2 += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode)";
                _sWHERE2 += _sWHERE + " AND b.yyyymm = " + lastBeginMonth.Replace("-", "") + ") as a ";
                _sWHERE2 += " GROUP BY a.code, a.comp_name, a.comp_alias";
                _sWHERE2 += cmbOrderBY.SelectedIndex == 0 ? " ORDER BY code" : " ORDER BY comp_name, comp_alias, code";

                try
                {
                    // A failed query is reported through ExceptionCommon, and the method returns
                    // before anything is bound to the grid.
                    m_dtTable3_2 = GVar.Db.GetDataTable(_sWHERE2, true, false);
                }
                catch (System.Exception f)
                {
                    GMod.ExceptionCommon(f, true, string.Empty);
                    return;
                }
            }
            else
            {
                Refresh_Sheet3_2(_sWHERE, preDate, sDateFrom, lastBeginMonth); // 이월잔액 읽기
            }
            Cursor = System.Windows.Input.Cursors.Arrow;

            // The refresh stops with a message if either table failed to load or came back empty.
            if (m_dtTable3_1 == null || m_dtTable3_2 == null || m_dtTable3_1.Rows.Count == 0 || m_dtTable3_2.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO);
                return;
            }

            // The table is bound before AddPreBalanceRow3 edits it; BeginDataUpdate there holds
            // back refreshes until all edits are done.
            dataGrid3.ItemsSource = m_dtTable3_1;

            if (m_dtTable3_1.Rows.Count > 0)
            {
                AddPreBalanceRow3(m_dtTable3_1);

                if (m_dtTable3_1.Rows.Count > 0)
                {
                    // These columns are summed into the row that AddGrandTotalSummaryRow appends,
                    // labeled in code1. Then the last row, that total, shows the carried setoff
                    // total in its name columns, formatted "#,##0". Example: 1234567.5 shows as
                    // "1,234,568".
                    string[] _setSumColumn = new string[] { "buy_pre_balance", "buy_price", "pay_price", "buy_balance", "sale_pre_balance", "sale_price", "recv_price", "sale_balance", "setoff_balance" };
                    dataGrid3.AddGrandTotalSummaryRow(m_dtTable3_1, string.Empty, _setSumColumn, "[총 합계]", "code1");
                    m_dtTable3_1.Rows[m_dtTable3_1.Rows.Count - 1]["comp_name"] = "[이월상계액: " + m_TotalPreBalance3.ToString("#,##0") + "]";
                    m_dtTable3_1.Rows[m_dtTable3_1.Rows.Count - 1]["comp_alias"] = "[이월상계액: " + m_TotalPreBalance3.ToString("#,##0") + "]";

                }

                MjWpfForms.FloatMsg.Show(J3Main.Properties.Resources.MSG_VIEW_SUCC);
            }
        }
        /// <summary>
        /// 이월잔액 Row 추가 및 미수잔액 계산 : 쉬트 - 3
        /// </summary>
        /// <param name="_table"></param>
        private void AddPreBalanceRow3(System.Data.DataTable _table)
        {
            // _iRowCount shrinks as rows are removed, so the loop stops at the current end of the
            // table.
            int _iRowCount = _table.Rows.Count;
            int m = 0;                     // 이월누계
            dataGrid3.BeginDataUpdate();
            for (int j = 0; j < _iRowCount; j++)
            {
                // Looks up the customer's carried row by code. m is returned only when no row
                // matches.
                m = PreBalanceRowIndex(m_dtTable3_2, _table.Rows[j]["code"], m);
                if (m_dtTable3_2 != null && m_dtTable3_2.Rows.Count > 0 && m < m_dtTable3_2.Rows.Count)
                {
                    if (m_dtTable3_2.Rows[m]["code"].ToString() == _table.Rows[j]["code"].ToString())
                    {
                        _table.Rows[j]["buy_pre_balance"] = double.Parse(m_dtTable3_2.Rows[m]["buy_balance"].ToString());
                        _table.Rows[j]["sale_pre_balance"] = double.Parse(m_dtTable3_2.Rows[m]["sale_balance"].ToString());

                        // Each balance is the carried balance plus the period amount minus the
                        // settled amount. Empty cells are skipped, and DBNull turns into an empty
                        // string here, so customers with no deals from the LEFT JOIN keep their
                        // carried balance. Example: carried buy 100 and sale 500 with buy 200, pay
                        // 50, sale 0 and receipts 300 give buy 250, sale 200 and setoff -50.
                        _table.Rows[j]["buy_balance"] = double.Parse(_table.Rows[j]["buy_pre_balance"].ToString());
                        if (_table.Rows[j]["buy_price"].ToString() != string.Empty)
                        {
                            _table.Rows[j]["buy_balance"] = double.Parse(_table.Rows[j]["buy_balance"].ToString()) + double.Parse(_table.Rows[j]["buy_price"].ToString());
                        }
                        if (_table.Rows[j]["pay_price"].ToString() != string.Empty)
                        {
                            _table.Rows[j]["buy_balance"] = double.Parse(_table.Rows[j]["buy_balance"].ToString()) - double.Parse(_table.Rows[j]["pay_price"].ToString());
                        }

                        _table.Rows[j]["sale_balance"] = double.Parse(_table.Rows[j]["sale_pre_balance"].ToString());
                        if (_table.Rows[j]["sale_price"].ToString() != string.Empty)
                        {
                            _table.Rows[j]["sale_balance"] = double.Parse(_table.Rows[j]["sale_balance"].ToString()) + double.Parse(_table.Rows[j]["sale_price"].ToString());
                        }
                        if (_table.Rows[j]["recv_price"].ToString() != string.Empty)
                        {
                            _table.Rows[j]["sale_balance"] = double.Parse(_table.Rows[j]["sale_balance"].ToString()) - double.Parse(_table.Rows[j]["recv_price"].ToString());
                        }

                        _table.Rows[j]["setoff_balance"] = double.Parse(_table.Rows[j]["sale_balance"].ToString()) - double.Parse(_table.Rows[j]["buy_balance"].ToString());
                        // Adds the carried setoff, sale minus buy; for the example above that is
                        // 400.
                        m_TotalPreBalance3 += double.Parse(_table.Rows[j]["sale_pre_balance"].ToString()) - double.Parse(_table.Rows[j]["buy_pre_balance"].ToString());
                    }
                    else
                    {
                        // A customer with no carried row gets zero balances. Its pre-balance
                        // columns and setoff keep the 0 set in the query.
                        _table.Rows[j]["buy_balance"] = 0.0;
                        _table.Rows[j]["sale_balance"] = 0.0;
                    }
                }
                else
                {
                    _table.Rows[j]["buy_balance"] = 0.0;
                    _table.Rows[j]["sale_balance"] = 0.0;
                }

                // When the box is unchecked, rows whose setoff is exactly 0 are removed. Then j--
                // makes the loop look again at the row that moved up into j.
                if (checkbox3_1.IsChecked == false)
                {
                    if (double.Parse(_table.Rows[j]["setoff_balance"].ToString()) == 0.0)
                    {
                        _table.Rows.RemoveAt(j);
                        j--;
                        _iRowCount--;
                    }
                }
                // Advances the fallback index; it does not affect a lookup that finds its code.
                m++;
            }
            dataGrid3.EndDataUpdate();
        }
        #endregion

        /// <summary>
        /// The row of customer _code in a carried-balance table, or _index where it has none. The table
        /// can hold customers a sheet leaves out (hidden ones, other categories or managers, none with
        /// deals when those are hidden), so the row is looked up by code, not walked in step.
        /// </summary>
        private static int PreBalanceRowIndex(System.Data.DataTable _table, object _code, int _index)
        {
            // Linear search by string form of the code, so each call costs one pass over the
            // table. Example: codes 5, 9, 12 and _code 9 return 1; _code 7 with _index 2 returns
            // 2. A null table returns _index.
            for (int k = 0; _table != null && k < _table.Rows.Count; k++)
                if (_table.Rows[k]["code"].ToString() == _code.ToString()) return k;
            return _index;
        }

        private void dataGrid3_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
        {
            // The last row is the grand total row, and this keeps it at the bottom in either sort
            // direction. When the first row compared is the total, the result is 1 for ascending
            // and -1 for descending, which the grid reverses. Any other pair falls back to the
            // default comparison.
            int lastRowHandle = m_dtTable3_1.Rows.Count - 1;
            e.Handled = true;
            if (e.ListSourceRowIndex1 == lastRowHandle)
                e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? 1 : -1;
            else if (e.ListSourceRowIndex2 == lastRowHandle)
                e.Result = e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? -1 : 1;
            else
                e.Handled = false;
        }

        private void dataviewTab3_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
        }

        /// <summary>
        /// SQL문 생성 : 쉬트 - 3
        /// </summary>
        /// <param name="_sWHERE"></param>
        private void Refresh_Sheet3_1(string _sWHERE, string _sDateFrom, string LastMonth)
        {
            string _sSQL = string.Empty;

            // The zero columns give AddPreBalanceRow3 places to write balances and carried amounts
            // for every row.
            _sSQL = " SELECT a.*, 0 as buy_balance, 0 as sale_balance, 0 as setoff_balance, 0 as buy_pre_balance, 0 as sale_pre_balance FROM (";
            _sSQL += " SELECT c.code, c.code1, b.begin_arrear as balance_buy, b.begin_recvbl as balance_sale";
            _sSQL += ", c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, CONCAT(c.zipcode , ' ', c.addr_m , ' ', c.addr_d) as address";
            _sSQL += ", j1.ccode, j1.buy_price, j1.pay_price, j1.sale_price, j1.recv_price, j1.type, j1.dealdate ";
            _sSQL += " FROM ((customers as c";
            // The inner join with the begin balance drops customers that have no begin-balance
            // row. The LEFT JOIN keeps customers without deals, with their deal columns set to
            // null.
            _sSQL += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode))";
            _sSQL += " LEFT JOIN (";
            _sSQL += Refresh_Sheet3_3(_sWHERE);
            _sSQL += ") as j1 on (c.code = j1.ccode))";
            // The customer filter is repeated here because this WHERE applies to the outer
            // customers table, outside j1.
            _sSQL += " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != string.Empty)
                {
                    _sSQL += " AND c.code = " + int.Parse(fbCustomersBuy.Code);
                }
            }
            else
                _sSQL += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            if (fbCustomersBuy.Code == string.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    if (checkbox1.IsChecked == true)
                    {
                        _sSQL += " AND c.biztype = " + (int)BizMode.BOTH;
                    }
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        _sSQL += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        _sSQL += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        _sSQL += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    _sSQL += " AND c.hidden = 0";
                }
            }
            // Only the customer-level staff type narrows customers here.
            if (fbEmployees.Code != string.Empty)
            {
                if (CmbUserType.SelectedIndex == 0)
                    _sSQL += " AND c.charge_code = " + int.Parse(fbEmployees.Code);
            }
            // The outer ORDER BY decides the final order: by code, or by name and alias, and then
            // by deal date within each customer.
            _sSQL += " ORDER BY code";
            _sSQL += " ) as a";
            if(cmbOrderBY.SelectedIndex == 0)
            {
                _sSQL += " ORDER BY code, dealdate";
            }
            else
            {
                _sSQL += " ORDER BY comp_name, comp_alias, dealdate";
            }
            

            try
            {
                // If this fails, m_dtTable3_1 stays as the caller set it, null, and RefreshSheet3
                // shows the zero-rows message.
                m_dtTable3_1 = GVar.Db.GetDataTable(_sSQL, true, false);
            }
            catch (System.Exception f)
            {
                GMod.ExceptionCommon(f, true, string.Empty);
                return;
            }
        }
    }
}
