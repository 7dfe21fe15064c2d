/*
 * Handles the toolbar and filter events of a five-tab purchase and sales summary screen, and
 * builds the first tab's query. Every handler branches on myTabCtrl.SelectedIndex, so the same
 * query, print and Excel buttons act on whichever grid is showing. RefreshSheet1 first clears the
 * first tab's shared fields. It then builds a customer WHERE clause from the filter controls, has
 * Refresh_Sheet1_1 fill m_dtTable1_1 with deal rows, and fills m_dtTable1_2 with balances.
 * Carried-forward, subtotal and total rows are then added before balances are computed. Filter
 * lookups and combo changes feed back into this path by re-running a query or clearing a grid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MjLib;
using DevExpress.Xpf.Grid;
using MjWpfForms;
using MjWpfControls;
using J3Main.UserControls;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.DbObject;


namespace J3Main
{
    public partial class BuySaleCombineReportUC : MdiChildCommon
    {
        #region 이벤트
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The tab index picks both the grid to clear and the matching RefreshSheetN, so tab
            // order and the case numbers must stay in step.
            switch (myTabCtrl.SelectedIndex)
            {
                // The old source is dropped before the refresh, so a query that finds no rows
                // leaves an empty grid rather than stale results.
                case 0: if (dataGrid1.ItemsSource != null) dataGrid1.ItemsSource = null; RefreshSheet1(); break;
                case 1: if (dataGrid2.ItemsSource != null) dataGrid2.ItemsSource = null; RefreshSheet2(); break;
                case 2: if (dataGrid3.ItemsSource != null) dataGrid3.ItemsSource = null; RefreshSheet3(); break;
                case 3: if (dataGrid4.ItemsSource != null) dataGrid4.ItemsSource = null; RefreshSheet4(); break;
                case 4: if (dataGridTab5.ItemsSource != null) dataGridTab5.ItemsSource = null; RefreshSheet5(); break;
                default: break;
            }
        }
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // One print content object is filled per tab. Each case sets the title, the office
            // name on the left, and a centre line holding the search period plus any active
            // filters, wrapped in parentheses.
            MjDataGridPrintContent tempPrintContent = new MjDataGridPrintContent();
            switch (myTabCtrl.SelectedIndex)
            {
                case 0:
                    {
                        tempPrintContent.Header.Title = this.Title; tempPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
                        tempPrintContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
                        if (fbEmployees.Code != String.Empty)
                        {
                            // On the first tab the staff filter is labelled by CmbUserType. Index
                            // 0 prints it as the person in charge, and any other index prints it
                            // as performance.
                            if (this.CmbUserType.SelectedIndex == 0)
                                tempPrintContent.Header.CenterText += ", 담당자 : " + fbEmployees.Text;
                            else
                                tempPrintContent.Header.CenterText += ", 실적 : " + fbEmployees.Text;
                        }
                        tempPrintContent.Header.CenterText += " )";
                        tempPrintContent.IsLandscape = true;
                        dataGrid1.PrintDialog(tempPrintContent);
                        break;
                    }

                case 1:
                    {
                        tempPrintContent.Header.Title = this.Title; tempPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
                        tempPrintContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
                        if (fbCustomersBuy.Code != String.Empty)
                            tempPrintContent.Header.CenterText += ", 거래처: " + fbCustomersBuy.Text;
                        // Tabs 1 to 3 take the VAT included or excluded wording from checkbox2.
                        // Tab 4 reads checkbox5_1 instead.
                        if (checkbox2.IsChecked == true)
                            tempPrintContent.Header.CenterText += ", 부가세 포함";
                        else
                            tempPrintContent.Header.CenterText += ", 부가세 제외";
                        tempPrintContent.Header.CenterText += " )";
                        tempPrintContent.IsLandscape = true;
                        dataGrid2.PrintDialog(tempPrintContent);
                        break;
                    }

                case 2:
                    {
                        tempPrintContent.Header.Title = this.Title; tempPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
                        tempPrintContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
                        if (fbCustomersBuy.Code != String.Empty)
                            tempPrintContent.Header.CenterText += ", 거래처: " + fbCustomersBuy.Text;
                        if (checkbox2.IsChecked == true)
                            tempPrintContent.Header.CenterText += ", 부가세 포함";
                        else
                            tempPrintContent.Header.CenterText += ", 부가세 제외";
                        tempPrintContent.Header.CenterText += " )";
                        tempPrintContent.IsLandscape = true;
                        dataGrid3.PrintDialog(tempPrintContent);
                        break;
                    }

                case 3:
                    {
                        tempPrintContent.Header.Title = this.Title; tempPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
                        tempPrintContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
                        if (fbCustomersBuy.Code != String.Empty)
                            tempPrintContent.Header.CenterText += ", 거래처: " + fbCustomersBuy.Text;
                        if (checkbox2.IsChecked == true)
                            tempPrintContent.Header.CenterText += ", 부가세 포함";
                        else
                            tempPrintContent.Header.CenterText += ", 부가세 제외";
                        // Only tab 3 adds the staff filter to the header, after the customer and
                        // VAT parts.
                        if (fbEmployees.Code != String.Empty)
                            tempPrintContent.Header.CenterText += ", 담당자: " + fbEmployees.Text;
                        tempPrintContent.Header.CenterText += " )";
                        tempPrintContent.IsLandscape = true;
                        dataGrid4.PrintDialog(tempPrintContent);
                        break;
                    }

                case 4:
                    {
                        tempPrintContent.Header.Title = this.Title; tempPrintContent.Header.LeftText = GVar.LoginUser.OfficeName;
                        tempPrintContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString();
                        if (fbCustomersBuy.Code != String.Empty)
                            tempPrintContent.Header.CenterText += ", 거래처: " + fbCustomersBuy.Text;
                        if (checkbox5_1.IsChecked == true)
                            tempPrintContent.Header.CenterText += ", 부가세 포함";
                        else
                            tempPrintContent.Header.CenterText += ", 부가세 제외";
                        tempPrintContent.Header.CenterText += " )";
                        tempPrintContent.IsLandscape = true;
                        dataGridTab5.PrintDialog(tempPrintContent);
                        break;
                    }
                default: break;
            }
        }
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Export follows the same tab-to-grid mapping as the query and print buttons.
            switch (myTabCtrl.SelectedIndex)
            {
                case 0: GMod.ExportToExcel(dataGrid1); break;
                case 1: GMod.ExportToExcel(dataGrid2); break;
                case 2: GMod.ExportToExcel(dataGrid3); break;
                case 3: GMod.ExportToExcel(dataGrid4); break;
                case 4: GMod.ExportToExcel(dataGridTab5); break;
                default: break;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (myTabCtrl.SelectedIndex)
            {
                case 0: break;
                case 1: break;
                case 2:
                    // A selection change with no removed item, such as the first selection when
                    // the control loads, returns before the choice is saved or a query runs.
                    if (e.RemovedItems.Count == 0) return;
                    // Tabs 2 and 3 share one settings key for the staff type. The sheet is
                    // re-queried only when a staff member is chosen, since the type changes
                    // nothing otherwise.
                    m_cfgForm.SetValue("업체집계_담당구분", CmbUserType.SelectedIndex.ToString());
                    if (fbEmployees.Code != String.Empty)
                        RefreshSheet3();
                    break;
                case 3:
                    if (e.RemovedItems.Count == 0) return;
                    m_cfgForm.SetValue("업체집계_담당구분", CmbUserType.SelectedIndex.ToString());
                    if (fbEmployees.Code != String.Empty)
                        RefreshSheet4();
                    break;
                case 4: break;
                default: break;
            }
        }
        private void fbEmployees_AfterFind(object sender, bool succ)
        {
        }
        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            // On tab 1 a failed customer lookup does not query. It instead blanks the four tab-1
            // fields that hold the selected customer and its deal dates.
            if (myTabCtrl.SelectedIndex == 1)
            {
                if (succ)
                    ControlsUtil.PerformClick(btnQuery);
                else
                {
                    m_custCode2 = String.Empty;
                    m_compName2 = String.Empty;
                    m_dealDate2_1 = String.Empty;
                    m_dealDate2_2 = String.Empty;
                }

            }
            else
            {
                // On the other tabs the query runs whether or not the lookup succeeded.
                ControlsUtil.PerformClick(btnQuery);
            }
        }        
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            switch (myTabCtrl.SelectedIndex)
            {
                // Changing the product clears the first grid, and checkbox1_3 is usable only while
                // a product is set. Refresh_Sheet1_1 honours that box only when it is enabled.
                case 0:
                    dataGrid1.ItemsSource = null;
                    if (fbProduct.Code == String.Empty)
                        checkbox1_3.IsEnabled = false;
                    else
                        checkbox1_3.IsEnabled = true;
                    break;
                case 1: break;
                case 2: break;
                case 3:
                    dataGrid4.ItemsSource = null;
                    break;
                case 4:
                    dataGridTab5.ItemsSource = null;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Fills the four status-bar text blocks from the focused grid row, reading the comp_name,
        /// telno, hpno, faxno, ceo_name and address columns. Telephone, mobile and fax are joined
        /// as "T: x, H: y, F: z".
        /// </summary>
        private void setStatusBar(DataTable dt, MjDataGrid mdg, CurrentItemChangedEventArgs e, TableView dv, TextBlock _compname, TextBlock _faxno, TextBlock _ceoName, TextBlock _add)
        {
            // Nothing is shown while the table is missing or empty, or while the event carries no
            // new item.
            if ((dt == null) || (dt.Rows.Count < 1)) return;
            if (e.NewItem == null) return;
            // When focus is on the row handle equal to the table's last row index, the status bar
            // keeps its previous text.
            if (mdg.View.FocusedRowHandle == dt.Rows.Count - 1)
                return;
            _compname.Text = mdg.GetCellValue(dv.FocusedRowHandle, "comp_name").ToString();
            string telText = "T: "; string hpText = "H: "; string faxText = "F: ";
            telText += mdg.GetCellValue(dv.FocusedRowHandle, "telno").ToString();
            hpText += mdg.GetCellValue(dv.FocusedRowHandle, "hpno").ToString();
            faxText += mdg.GetCellValue(dv.FocusedRowHandle, "faxno").ToString();
            _faxno.Text = telText + ", " + hpText + ", " + faxText;
            _ceoName.Text = mdg.GetCellValue(dv.FocusedRowHandle, "ceo_name").ToString();
            _add.Text = mdg.GetCellValue(dv.FocusedRowHandle, "address").ToString();
        }

        /// <summary>
        /// Tabs 0 to 2 pass their own table, grid, view and text blocks to setStatusBar.
        /// </summary>
        private void dataGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            switch (myTabCtrl.SelectedIndex)
            {
                case 0:
                    setStatusBar(m_dtTable1_1, dataGrid1, e, dataview1, txtCompName1, txtTelFax1, txtCeoName1, txtAddress1);
                    break;
                case 1:
                    setStatusBar(m_dtTable2_1, dataGrid2, e, dataview2, txtCompName2, txtTelFax2, txtCeoName2, txtAddress2);
                    break;
                case 2:
                    setStatusBar(m_dtTable3_1, dataGrid3, e, dataview3, txtCompName3, txtTelFax3, txtCeoName3, txtAddress3);
                    break;
                case 3: dataGrid4.ItemsSource = null; break;
                case 4: dataGridTab5.ItemsSource = null; break;
                default: break;
            }
        }
        private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The skip on no removed items keeps the load-time selection from triggering a query
            // or a settings write.
            if (e.RemovedItems.Count == 0) return;
            switch (myTabCtrl.SelectedIndex)
            {
                case 0: RefreshSheet1(); break;
                case 1: RefreshSheet2(); break;
                case 2: RefreshSheet3(); break;
                case 3: RefreshSheet4(); break;
                case 4: RefreshSheet5(); break;
                default: break;
            }
            // The sort choice is saved after the refresh under one key shared by all tabs.
            m_cfgForm.SetValue("매입매출집계현황_정렬구분", this.cmbOrderBY.SelectedIndex.ToString());
        }

        #endregion
        #region Functions
        /// <summary>
        /// Ordering matters here. The shared fields are reset first, so a failed query leaves nulls
        /// that the row check below catches. Only after that check is the grid bound and extended
        /// with extra rows.
        /// </summary>
        private void RefreshSheet1(bool isSkipMsgBox = false)
        {
            dataGrid1.ItemsSource = null;
            // This also zeroes the running pre-balance total used on this tab.
            m_dtTable1_1 = null; m_dtTable1_2 = null; m_TotalPreBalance1 = 0.0f;
            
            this.Cursor = System.Windows.Input.Cursors.Wait;
            string WHERE = String.Empty; string WHERE_DATE = String.Empty;
            string pDateFrom;
            // The last begin-balance month sets where the carried-forward period starts. A month
            // such as "YYYY-MM" becomes "YYYY-MM-01". The value "0000-00" is taken to mean there
            // is none, and the start falls back to "0000-01-01".
            string LastMonth = DbObject.Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1);
            if (LastMonth != "0000-00")
                pDateFrom = LastMonth + "-01";
            else
                pDateFrom = "0000-01-01";

            // The period before the search ends the day before the first selected date. A search
            // starting on the 15th therefore totals prior activity up to the 14th.
            string pDateTo = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");
            // A multi-selection in ResultMutiCode takes precedence and is appended as it stands
            // after "c.code". Otherwise a single selected code is parsed as an integer.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
                if (fbCustomersBuy.Code != String.Empty)
                    WHERE = " WHERE c.code = " + Int32.Parse(fbCustomersBuy.Code);
            }
            else
            {
                WHERE += string.Format(" WHERE c.code {0}", fbCustomersBuy.ResultMutiCode);
            }
            // With no customer chosen at all, the clause is rebuilt from scratch. It limits rows
            // to the login office and applies the optional both-biztype and three category
            // filters, excluding hidden customers. Each branch leaves WHERE starting with "
            // WHERE", which later AND clauses rely on.
            if (fbCustomersBuy.Code == String.Empty)
            {
                if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    WHERE = " WHERE c.ocode = " + GVar.LoginUser.OfficeCode;
                    if (checkbox1.IsChecked == true)
                        WHERE += " AND c.biztype = " + (int)BizMode.BOTH;
                    if (cmbCustomerCategory.SelectedIndex > 0)
                        WHERE += " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
                    if (cmbCustomerCategory2.SelectedIndex > 0)
                        WHERE += " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
                    if (cmbCustomerCategory3.SelectedIndex > 0)
                        WHERE += " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
                    WHERE += " AND c.hidden = 0";
                }
            }
            Refresh_Sheet1_1(WHERE, pDateFrom, LastMonth);
            String SQL = String.Empty;
            // In performance mode with a staff member chosen, the balance table is produced by a
            // query with the usual columns but a condition that matches nothing. Refresh_Sheet1_2
            // is not run in that case.
            if (this.CmbUserType.SelectedIndex == 1 && fbEmployees.Code != "")
            {
                SQL = " SELECT a.code, SUM(a.sumtot) as sumtot, a.comp_name, a.comp_alias  FROM (";
                SQL += " SELECT c.code, b.begin_recvbl - b.begin_arrear as sumtot, c.comp_name, c.comp_alias";
                SQL += " FROM customers as c";
                SQL += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode)";
                SQL += " WHERE 1=0) as a ";
                SQL += " GROUP BY a.code, a.comp_name, a.comp_alias";

                try { m_dtTable1_2 = GVar.Db.GetDataTable(SQL, true, false); }
                catch (Exception ex) { GMod.ExceptionCommon(ex); return; }
            }
            else
                Refresh_Sheet1_2(WHERE, pDateTo, pDateFrom, LastMonth);

            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // Both tables must hold rows, except the balance table in 실적 mode with a staff member
            // chosen, which is empty by design. A failed query in Refresh_Sheet1_1 leaves m_dtTable1_1
            // null, and that case ends here.
            if (m_dtTable1_1 == null || m_dtTable1_2 == null || m_dtTable1_1.Rows.Count == 0 || (m_dtTable1_2.Rows.Count == 0 && !(this.CmbUserType.SelectedIndex == 1 && fbEmployees.Code != "")))
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }
            // Binding comes before the added rows, so the grid shows the table after the totals
            // are inserted into it.
            dataGrid1.ItemsSource = m_dtTable1_1;
            if (m_dtTable1_1.Rows.Count > 0)
            {
                
                // The carried-forward row goes in before the subtotal helpers run, so the
                // subtotals are computed over it as well.
                AddPreBalanceRow1(m_dtTable1_1);                

                var indicateCol = new string[] { "code", "dealdate" };
                var sumCol = new string[] {
                "qty","sup_amt","vat","dc","buy_tot","sale_tot","amount","receive","payment"
                };

                // Daily subtotals are keyed on customer code plus deal date, and per-customer
                // subtotals on code alone. Both carry their label in the type column and total the
                // nine amount and quantity columns.
                dataGrid1.AddSubTotalRowMutliIndicate(m_dtTable1_1, indicateCol, sumCol, "[일계]", "type");
                dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable1_1, "code", sumCol, "[업체계]", "type");

                // The grand total covers only the four purchase, payment, sale and receipt
                // columns, and is labelled in comp_name.
                sumCol = new string[] { "buy_tot", "payment", "sale_tot", "receive" };
                dataGrid1.AddGrandTotalSummaryRow(m_dtTable1_1, "", sumCol, "[총 합계]", "comp_name");

                // Running balances are computed last, over the final set of rows including the
                // inserted total rows.
                CalculateBalance1(m_dtTable1_1);
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        /// <summary>
        /// Builds and runs the deal-detail query for the first tab. It wraps a join of customers,
        /// their begin balance and the Refresh_Sheet1_3 subquery. Begin-balance-only rows from
        /// Refresh_Sheet1_4 may be added, and the outer query applies the zero-row and staff
        /// filters.
        /// </summary>
        private void Refresh_Sheet1_1(string _sWHERE, string _sDateFrom, string LastMonth)
        {
            string sql = String.Empty;
            #region 쿼리 짜기
            sql = " SELECT a.* ";
            // With box counting on, quantity is split into whole boxes and leftover pieces. A qty
            // of 25 with packqty 12 gives box_qty 2 and piece_qty 1, and a packqty of 0 gives 0
            // for both.
            if (GVar.IsBoxUse == true)
                sql += ", IIF(a.packqty=0, 0, FIX(a.qty / a.packqty)) as box_qty, IIF(a.packqty = 0, 0, (a.qty MOD a.packqty)) as piece_qty";
            sql += " FROM (";
            sql += " SELECT c.code, c.code1, b.begin_arrear as balance_buy, b.begin_recvbl as balance_sale";
            sql += ", c.comp_name, c.comp_alias, c.telno, c.hpno, c.faxno, c.ceo_name, CONCAT(c.zipcode , ' ', c.addr_m , ' ', c.addr_d) as address, 0 as remainAmount ";
            sql += ", j1.dealdate, j1.dealnum, j1.remarks, j1.pname, j1.pnorm, j1.price, j1.qty, j1.packqty, j1.unit, j1.sup_amt, j1.vat, j1.dc, j1.buy_tot, j1.sale_tot, j1.midx, j1.seq, j1.taxno";
            // The amount, receive and payment columns start at 0, and the memo and index columns
            // start empty. This keeps the column list the same as the begin-balance rows merged in
            // by UNION ALL.
            sql += ", 0 as amount, 0 as receive, 0 as payment, '' as usepoint, '' as submemo, '' as dealidx, '' as nidx, j1.type, c.charge_code";
            sql += " FROM ((customers as c";
            sql += " INNER JOIN customer_begin_balance as b on (c.code = b.ccode))";
            // A product filter, or performance mode with a staff member, needs an inner join so
            // only customers with matching deals remain. Otherwise the left join keeps customers
            // that have a balance but no deals.
            if (fbProduct.Code != String.Empty || (CmbUserType.SelectedIndex == 1 && fbEmployees.Code != String.Empty))
                sql += " INNER JOIN (";
            else
                sql += " LEFT JOIN (";
            //거래상세내역 그리드
            sql += Refresh_Sheet1_3(_sWHERE);                
            
            sql += ") as j1 on (c.code = j1.ccode))";
            sql += _sWHERE;
            // The balance month is matched in yyyymm form by removing the dash from LastMonth.
            sql += " AND b.yyyymm = " + LastMonth.Replace("-", "");
            // Begin-balance rows are merged in when no product is chosen, or when checkbox1_3 is
            // both enabled and ticked. Only when they are not merged is an ORDER BY added, by code
            // or by name per cmbOrderBY.
            if (fbProduct.Code == String.Empty || (checkbox1_3.IsEnabled && checkbox1_3.IsChecked == true))
            {
                sql += " UNION ALL";
                //기초잔여금액 데이터만 추가 
                sql += Refresh_Sheet1_4(_sWHERE);
            }
            else
            {
                if (cmbOrderBY.SelectedIndex == 0)
                    sql += " ORDER BY code, dealdate";
                else
                    sql += " ORDER BY comp_name, comp_alias, dealdate";
            }

            sql += " ) as a";
            // With checkbox1_1 ticked, rows whose four money columns are all zero are dropped.
            if (checkbox1_1.IsChecked == true)
                sql += " WHERE (a.buy_tot <> 0 OR a.sale_tot <> 0 OR a.receive <> 0 OR a.payment <> 0) ";
            // The staff filter in person-in-charge mode is joined with AND when the zero-row WHERE
            // is already present, and opens its own WHERE otherwise.
            if (this.fbEmployees.Code != String.Empty && this.CmbUserType.SelectedIndex == 0)
            {
                if (checkbox1_1.IsChecked == true)
                    sql += " AND a.charge_code = " + Int32.Parse(fbEmployees.Code);
                else
                    sql += " WHERE a.charge_code = " + Int32.Parse(fbEmployees.Code);
            }
            #endregion
            // The exception is reported and swallowed, leaving m_dtTable1_1 as the null set by
            // RefreshSheet1.
            try { m_dtTable1_1 = GVar.Db.GetDataTable(sql, true, false); }
            catch (Exception ex) { GMod.ExceptionCommon(ex); }
        }
        #endregion

    }
}
