/*
 * Builds a filtered sales or purchase report query from the form's filter controls and loads the
 * result into the grid of the selected tab. btnQuery_Click puts the date range, employee,
 * customer, product, category, office, storehouse, return and custom-search filters into one WHERE
 * string, clears the active tab's grid, and passes the string to that tab's Refresh_Sheet method.
 * Refresh_Sheet1 writes the joins, appends that string, and picks one of six SELECT/GROUP BY
 * shapes from cmbSumType1. Some joins are added only when the matching filter is active. The rows
 * land in the shared m_dtTable field, which is bound to dataGrid1 and can receive subtotal rows.
 * The WHERE text uses the aliases s, sd, c, p, pc and pl that Refresh_Sheet1 joins, so a renamed
 * alias must be changed in both methods.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfForms;
using MjLib.DB;
using MjWpfControls;

namespace J3Main
{
    /// <summary>
    /// BuySaleTypeReportUC 매출현황 - 판매일자(상세) 컨트롤
    /// </summary>
    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        #region 조회 Button Event Handler; void btnQuery_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// 조회 Button Event Handler
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The clause always starts with " WHERE" on the deal-date range, with dates wrapped in
            // # delimiters. Every later filter can then simply append " AND ...". Callees append
            // this string right after their joins.
            string sWHERE = string.Empty;
            // 매입일자
            sWHERE += string.Format(" WHERE s.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
            // The employee filter applies only when an employee is chosen. Index 0 compares the
            // customer's charge_code, and indexes 1 and 2 both compare the detail row's
            // charge_code. Any other index adds nothing.
            if (fbEmployees.Code != string.Empty)
            {
                switch (CmbUserType.SelectedIndex)
                {
                    case 0: // 영업자
                        sWHERE = sWHERE + " AND c.charge_code = " + fbEmployees.Code;
                        break;
                    case 1: // 수취인
                        sWHERE = sWHERE + " AND sd.charge_code = " + fbEmployees.Code;
                        break;
                    case 2: // 출고지시자
                        sWHERE = sWHERE + " AND sd.charge_code = " + fbEmployees.Code;
                        break;
                }
            }

            // A multi-selection in the customer finder takes precedence over the single code. Its
            // text is appended directly after "c.code", so it must carry its own operator, such as
            // an IN list.
            if (fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
            {
            if (!fbCustomersBuy.Code.Equals(string.Empty) && fbCustomersBuy.Code != null)
            {
                sWHERE += string.Format(" AND c.code = {0}", fbCustomersBuy.Code);
                // The project filter on sd.gcode is added only together with a single customer
                // code. With no customer or with a multi-selection, fbProject is ignored.
                if (fbProject.Code != string.Empty)
                {
                    sWHERE = sWHERE + " AND sd.gcode = " + fbProject.Code;
                        }
                    }
            }
            else
            {
                sWHERE += string.Format(" AND c.code {0}", fbCustomersBuy.ResultMutiCode);
            }

            // Index 0 leaves the tax number unfiltered. Index 1 keeps detail rows without
            // sd.taxno, and index 2 keeps rows that have one.
            if (cmbRecvPrn2.SelectedIndex == 1)
            {
                sWHERE = sWHERE + " AND sd.taxno IS NULL";            
            }
            else if (cmbRecvPrn2.SelectedIndex == 2)
            {
                sWHERE = sWHERE + " AND sd.taxno IS NOT NULL";
            }
            // Both receipt conditions also require cmbRecvPrn1 to be visible. While it is hidden,
            // its stored selection has no effect on the query.
            if (cmbRecvPrn1.IsVisible && cmbRecvPrn1.SelectedIndex == 1)
            {
                sWHERE = sWHERE + " AND s.receipt_yn = 0";
            }
            else if (cmbRecvPrn1.IsVisible && cmbRecvPrn1.SelectedIndex == 2)
            {
                sWHERE = sWHERE + " AND s.receipt_yn = true";
            }
            // 거래처 - 숨김 포함
            if (chkCustHidden.IsChecked == true)
            {
                sWHERE = sWHERE + " AND c.hidden = 0";
            }

            // 지사/영업소 코드
            if (cmbOffice.SelectedIndex == 0)
            {
                // Index 0 restricts the master rows to the login user's office. Any other entry
                // matches either the master's or the customer's office: a selected value 3 gives
                // "(s.ocode = 3 OR c.ocode = 3)".
                sWHERE += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sWHERE = sWHERE + " AND (s.ocode = " + cmbOffice.SelectedValue + " OR c.ocode = " + cmbOffice.SelectedValue + ")";
            }
            // 창고코드
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                // Index 0 means all storehouses. A later entry filters detail lines by its
                // storehouse code.
                sWHERE = sWHERE + " AND sd.scode = " + cmbStoreHouses.SelectedValue;
            }
            // 본인만 조회
            if (chkViewMe.IsChecked == true && chkViewAdmin.IsChecked == false)
            {
                // The own-data restriction needs chkViewMe checked and chkViewAdmin explicitly
                // unchecked. An indeterminate (null) admin state also skips it.
                sWHERE += " AND s.data_creator = " + GVar.LoginUser.UserCode;
            }
            // 제품명/제품코드
            if (fbProduct.ResultMutiCode == "" || fbProduct.ResultMutiCode == null)
            {
                // A product code that converts to a positive integer filters by sd.pcode.
                // Otherwise the typed text is compared with LIKE, with single quotes doubled so it
                // stays inside the literal. No % is added, so the text matches whole names unless
                // it holds its own wildcards.
                if (GMod.ConvertToInt(fbProduct.Code) > 0)
                {
                    sWHERE = sWHERE + " AND sd.pcode = " + fbProduct.Code;
                }
                else
                {
                    if (fbProduct.Text != string.Empty)
                    {
                        sWHERE = sWHERE + " AND sd.pname LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";
                    }

                    // 추가 사항. 적재(출고)위치 검색조건
                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        // The load-place and VAT filters sit inside the no-positive-code branch.
                        // This mirrors the condition under which Refresh_Sheet1 left-joins
                        // product_loadplace as pl.
                        sWHERE = sWHERE + " AND pl.loadplace = '" + cmbLoadPlace.Text.ToString().Replace("'", "''") + "'";
                    }

                    // 과세구분
                    if (cmbProdVat.SelectedIndex > 0)
                    {
                        // The combo index is shifted down by one. Entry 1 gives tax_yn = 0, entry
                        // 2 gives tax_yn = 1, and entry 0 adds no filter.
                        sWHERE = sWHERE + " AND p.tax_yn = " + (cmbProdVat.SelectedIndex - 1);
                    }
                }
            }
            else
            {
                // As with customers, the product multi-selection text follows sd.pcode verbatim
                // and must supply its own operator.
                sWHERE = sWHERE + string.Format(" AND sd.pcode  {0}", fbProduct.ResultMutiCode);
            }

            // 분류
            if (cmbProductCategory.SelectedIndex > 0)
            {
                // Category is a prefix match on pc.code2. A selected value "01" becomes LIKE
                // '01%', which matches every code2 that starts with 01.
                sWHERE = sWHERE + " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                // These conditions test p columns. When the same indexes are above 0,
                // Refresh_Sheet1 also inner-joins the matching lookup tables, so products without
                // a lookup row drop out.
                sWHERE = sWHERE + " AND p.prod_cate_code2 = " + cmbProductGroup1.SelectedValue;
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sWHERE = sWHERE + " AND p.prod_cate_code3 = " + cmbProductGroup2.SelectedValue;
            }
            if (cmbProductMaker.SelectedIndex > 0)
            {
                sWHERE = sWHERE + " AND p.maker_code = " + cmbProductMaker.SelectedValue;
            }

            // 그룹
            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                // The customer group filters work like the product ones. Refresh_Sheet1 adds inner
                // joins to customer_category, customer_category2 or customer_category3 under the
                // same index checks.
                sWHERE = sWHERE + " AND c.cust_cate_code = " + cmbCustomerCategory.SelectedValue;
            }
            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sWHERE = sWHERE + " AND c.cust_cate2_code = " + cmbCustomerCategory2.SelectedValue;
            }
            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sWHERE = sWHERE + " AND c.cust_cate3_code = " + cmbCustomerCategory3.SelectedValue;
            }

            // 반품구분
            if (cmbReturn.SelectedIndex == 1)
            {
                // Index 1 keeps lines with quantity zero or above. Index 2 keeps only negative
                // quantities, and Refresh_Sheet1 negates those so they display as positive
                // numbers.
                sWHERE = sWHERE + " AND sd.qty >= 0";
            }
            else if (cmbReturn.SelectedIndex == 2)
            {
                sWHERE = sWHERE + " AND sd.qty < 0";
            }

            // 검색설정(+)
            if (!searchManageBox.IsEmpty())
            {
                // Custom search conditions are wrapped in parentheses, so an OR inside them cannot
                // break out of the AND chain built above.
                sWHERE += " AND (" + searchManageBox.GetSQL() + ")";
            }

            // Only the grid of the visible tab is requeried, and the other tabs keep their last
            // results. Each branch unbinds its grid first so the old rows disappear before the new
            // query runs.
            switch (myTabCtrl.SelectedIndex)
            {
                case 0: // 상세
                    if (dataGrid1.ItemsSource != null)
                    {
                        dataGrid1.ItemsSource = null;
                    }
                    Refresh_Sheet1(sWHERE);
                    break;

                case 1: // 거래처
                    if (dataGrid2.ItemsSource != null)
                    {
                        dataGrid2.ItemsSource = null;
                    }
                    Refresh_Sheet2(sWHERE);
                    break;

                case 2: // 제품
                    if (dataGrid3.ItemsSource != null)
                    {
                        dataGrid3.ItemsSource = null;
                    }
                    Refresh_Sheet3(sWHERE);
                    break;

                case 3: // 거래처-제품
                    if (dataGrid4.ItemsSource != null)
                    {
                        dataGrid4.ItemsSource = null;
                    }
                    Refresh_Sheet4(sWHERE);
                    break;

                case 4: // 제품-거래처
                    if (dataGrid5.ItemsSource != null)
                    {
                        dataGrid5.ItemsSource = null;
                    }
                    Refresh_Sheet5(sWHERE);
                    break;

                case 5: // 입금확인
                    if (dataGrid6.ItemsSource != null)
                    {
                        dataGrid6.ItemsSource = null;
                    }
                    Refresh_Sheet6(sWHERE );
                    break;

                case 6:
                    if (dataGrid7.ItemsSource != null)
                    {
                        dataGrid7.ItemsSource = null;
                    }
                    Refresh_Sheet7(sWHERE);
                    break;

                // Tab 7 has two views chosen by cmbGroupDetail. Only the first one receives the
                // WHERE clause built above.
                case 7:
                    // 주문 차수내역 조회
                    if (cmbGroupDetail.SelectedIndex == 0)
                    {
                        if (dataGrid8.ItemsSource != null)
                        {
                            dataGrid8.ItemsSource = null;
                        }
                        Refresh_Sheet8(sWHERE);
                    }
                    // 업체-제품별조회 
                    else
                    {
                        if (dataGrid9.ItemsSource != null)
                        {
                            dataGrid9.ItemsSource = null;
                        }
                        // Refresh_Sheet9 receives only a flag, not sWHERE, so none of the filters
                        // assembled in this handler reach it through this call.
                        Refresh_Sheet9(false);
                    }
                    break;
            }
        }
        #endregion

        #region 상세내역 조회; void Refresh_Sheet1(string sWHERE)
        /// <summary>
        /// 상세내역 조회
        /// </summary>
        void Refresh_Sheet1(string sWHERE)
        {
            string sQuery = string.Empty;
            string sFROM = string.Empty;
            // 집계별이 현장-제품별인 경우 프로젝트 사용여부 체크
            if (cmbSumType1.SelectedIndex == 5)
            {
                // Summary type 5 groups by project through the constrt join. It is refused in BUY
                // mode or when project management is off. The return happens before the wait
                // dialog exists, so nothing needs closing here.
                if (m_bizMode == BizMode.BUY ||
                    GVar.ConfigDB.AddonProjectManage == false)
                {
                    MsgBox.ShowExclamation("업체/프로젝트별 집계는 [프로젝트사용]옵션 사용자에 한해 매출현황 조회시 지원됩니다.");
                    return;
                }
            }
            // Every later exit must close this dialog. That covers the database failure path, the
            // zero-row path and the end of the non-empty path.
            WaitDialog wait = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

            // The master and detail table names come from fields, so one set of joins serves
            // whichever table pair those fields name. The s and sd aliases are what the WHERE
            // clause expects.
            sFROM = " FROM " + m_TableName_M + " AS s";
            sFROM = sFROM + " INNER JOIN " + m_TableName_D + " AS sd on (s.midx = sd.midx)";
            sFROM += " INNER JOIN customers AS c on (s.ccode = c.code)";
            sFROM += " INNER JOIN product_m AS p on (sd.pcode = p.code)";

            // product_d is joined only for the login office, so rows for other offices do not
            // enter the join.
            sFROM = sFROM + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode +")";
            sFROM += " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code)";
            sFROM += " INNER JOIN storehouses AS sh on (sd.scode = sh.code)";

            // product_loadplace is left-joined only when a load place is typed and the product
            // code is empty or not positive. Each pl.loadplace in the SELECT and GROUP BY lists
            // below uses this same test and must stay in step with it.
            if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (fbProduct.Code != string.Empty)
                {
                    if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                    {
                        sFROM = sFROM + " LEFT JOIN product_loadplace AS pl on (pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                    }
                }
                else
                {
                    sFROM = sFROM + " LEFT JOIN product_loadplace AS pl on (pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
                
            }

            if (cmbSumType1.SelectedIndex == 5)
            {
                // The inner join to constrt drops detail lines whose gcode has no project record
                // in the login office. The case 5 SELECT and GROUP BY read proj columns from this
                // join.
                sFROM += " INNER JOIN constrt AS proj ON (sd.gcode = proj.code AND proj.ocode = " + GVar.LoginUser.OfficeCode + ")";
            }

            // These lookup joins are added only when the matching combo filter is active, using
            // the same index tests as btnQuery_Click.
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                sFROM += " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code)";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                sFROM += " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code)";
            }
            if (cmbProductMaker.SelectedIndex > 0)
            {
                sFROM += " INNER JOIN product_maker AS pm on (p.maker_code = pm.code)";
            }
            if (cmbCustomerCategory.SelectedIndex > 0)
            {
                sFROM += " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code)";
            }
            if (cmbCustomerCategory2.SelectedIndex > 0)
            {
                sFROM += " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code)";
            }
            if (cmbCustomerCategory3.SelectedIndex > 0)
            {
                sFROM += " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code)";
            }

            // sWHERE starts with " WHERE", so it must follow every join. The extra " AND" terms
            // below can only come after it.
            sFROM += sWHERE;

            // 금액 0 표시
            if (chkShowZero.IsChecked == true)
            {
                // With chkShowZero checked, only lines whose total amount is exactly 0 remain.
                sFROM = sFROM + " AND sd.tot_amt = 0";
            }

            // 적요(품명) - 상세만 
            if (txtRemarks.Text != string.Empty)
            {
                // Remarks are matched as a substring, with % on both sides. Single quotes in the
                // text are doubled.
                sFROM = sFROM + " AND sd.remarks LIKE '%" + txtRemarks.Text.Replace("'", "''") + "%'";
            }

            // Each case builds its SELECT list, appends sFROM, then adds GROUP BY and ORDER BY.
            // The cases share column names such as dealdate, comp_name, qty and tot_amt, so one
            // grid and one subtotal step serve every shape.
            switch (cmbSumType1.SelectedIndex)
            {
                case 0:
                    // Case 0 returns one row per detail line with no grouping.
                    sQuery = " SELECT FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, s.ccode, c.comp_sn, c.comp_alias";
                    sQuery += ", c.comp_name, sd.pname as prod_name, sd.pnorm as norm, s.midx, p.code, p.code1, p.pce_bcode1, p.unit, p.packqty, sd.price";
                    sQuery += ", p.code2";

                    if (cmbReturn.SelectedIndex == 2)
                    {
                        // When only returns are requested, quantities and amounts are negated so
                        // returns read as positive: a line with qty -5 shows 5.
                        sQuery += ", sd.qty * -1 as qty, sd.dc * -1 as dc, sd.vat * -1 as vat, sd.sup_amt * -1 as sup_amt, sd.tot_amt * -1 as tot_amt";
                        if (GVar.IsBoxUse)
                        {
                            // FIX truncates toward zero and MOD keeps the sign of the quantity.
                            // With qty -25 and packqty 10, this gives -2 and -5, shown as 2 boxes
                            // and 5 pieces after negation. A packqty of 0 yields 0 for both.
                            sQuery += ",IIF(p.packqty=0, 0, FIX(sd.qty/p.packqty) * -1) as box_qty, IIF(p.packqty = 0, 0, (sd.qty MOD p.packqty) * -1) as piece_qty";
                        }
                    } 
                    else
                    {
                        sQuery += ", sd.qty, sd.dc, sd.vat, sd.sup_amt, sd.tot_amt";
                        if (GVar.IsBoxUse)
                        {
                            // With qty 25 and packqty 10, this gives box_qty 2 and piece_qty 5. A
                            // packqty of 0 short-circuits both columns to 0.
                            sQuery += ",IIF(p.packqty=0, 0, FIX(sd.qty/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (sd.qty MOD p.packqty)) as piece_qty";
                        } 
                    }
                    
                    sQuery += ", sd.remarks, sd.scode, sd.data_created as dealtime, sh.name as store_name";

                    if (chkShowTel.IsChecked == true)
                    {
                        sQuery += ", CONCAT(c.addr_m, ' ', c.addr_d) as addr, c.hpno, c.telno";
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery = sQuery + sFROM;

                    // Rows sort by date first. Customer names come next when the order panel is
                    // visible with option 0, otherwise creation time. s.midx comes last so lines
                    // of the same voucher stay together.
                    sQuery += " ORDER BY s.dealdate";

                    if (OrderByDockPanel.IsVisible && cmbOrderBy1.SelectedIndex == 0)
                    {
                        sQuery += ", c.comp_alias, c.comp_name, s.ccode";
                    }
                    else
                    {
                        sQuery += ", s.data_created";
                    }
                    
                    sQuery += ", s.midx";
                    break;
                case 1:
                    // Case 1 returns one row per date and customer. loadplace is an empty
                    // placeholder column here.
                    sQuery = " SELECT FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, s.ccode, c.comp_sn, c.comp_alias, c.comp_name, '' AS loadplace";
                    if (chkBoxQtyView.IsChecked == true)
                    {
                        sQuery += ", p.packqty";
                    }

                    // A single line shows its product name. With several lines, the alphabetically
                    // greatest name (MAX) is shown with the count of the others: three lines give
                    // that name plus "외 2건".
                    sQuery += ", '집계' as store_name, IIF(COUNT(*) = 1, MAX(p.name), CONCAT(MAX(p.name), ' 외 ',COUNT(*) - 1,'건')) AS prod_name";

                    // MIN(s.midx) gives each grouped row one voucher key to represent it.
                    sQuery += ", MIN(s.midx) AS midx";

                    if (cmbReturn.SelectedIndex == 2)
                    {
                        sQuery += ", SUM(sd.qty) * -1 AS qty, SUM(sd.dc) * -1 AS dc, SUM(sd.vat) * -1 AS vat, SUM(sd.sup_amt) * -1 AS sup_amt, SUM(sd.tot_amt) * -1 AS tot_amt";
                    }
                    else
                    {
                        sQuery += ", SUM(sd.qty) AS qty, SUM(sd.dc) AS dc, SUM(sd.vat) AS vat, SUM(sd.sup_amt) AS sup_amt, SUM(sd.tot_amt) AS tot_amt";
                    }
                    if (GVar.IsBoxUse)
                    {
                        // Box and piece counts are not computed in this shape. The zeros keep both
                        // columns present, because the subtotal step sums them whenever IsBoxUse
                        // is set.
                        sQuery += ", 0 as box_qty, 0 as piece_qty";
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }
                    
                    sQuery = sQuery + sFROM;

                    // GROUP BY must list every non-aggregated column. packqty and loadplace are
                    // added below under the same conditions that put them in the SELECT list.
                    sQuery += " GROUP BY s.dealdate, c.comp_sn, c.comp_alias, c.comp_name, s.ccode";

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    if (chkBoxQtyView.IsChecked == true)
                    {
                        sQuery += ", p.packqty";
                    }

                    sQuery += " ORDER BY s.dealdate, c.comp_alias, c.comp_name, s.ccode";
                    break;
                case 2:
                    // Case 2 returns one row per date and product, with every customer merged
                    // under the label comp_name.
                    sQuery = " SELECT FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, sd.pname as prod_name";
                    sQuery += ", sd.pnorm as norm, p.code, p.code1, p.code2, p.pce_bcode1, p.unit, p.packqty, '집계' as store_name, '집계' as comp_name";
                    sQuery += ", count(*) AS cnt";
                    sQuery += ", MIN(s.midx) as midx";

                    if (cmbReturn.SelectedIndex == 2)
                    {
                        // Price is a quantity-weighted average. For example, 2 units at 100 and 3
                        // at 200 give (200 + 600) / 5 = 160. When the ratio comes out null, the
                        // IIF returns 0.
                        sQuery += ", SUM(sd.qty) * -1 AS qty, SUM(sd.dc) * -1 AS dc, SUM(sd.vat) * -1 AS vat, SUM(sd.sup_amt) * -1 AS sup_amt, SUM(sd.tot_amt) * -1 AS tot_amt, IIF(ISNULL(SUM(sd.qty * sd.price) / SUM(sd.qty)), 0, (SUM(sd.qty * sd.price) / SUM(sd.qty))) AS price";
                        if (GVar.IsBoxUse)
                        {
                            // The box split here works on the summed quantity of the group, not on
                            // each line.
                            sQuery += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty) * -1) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty) * -1) as piece_qty";
                        }
                    }
                    else
                    {
                        sQuery += ", SUM(sd.qty) AS qty, SUM(sd.dc) AS dc, SUM(sd.vat) AS vat, SUM(sd.sup_amt) AS sup_amt";
                        sQuery += ", SUM(sd.tot_amt) AS tot_amt, IIF(ISNULL(SUM(sd.qty * sd.price) / SUM(sd.qty)), 0, SUM(sd.qty * sd.price) / SUM(sd.qty)) AS price";
                        if (GVar.IsBoxUse)
                        {
                            sQuery += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";
                        }
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery = sQuery + sFROM;

                    sQuery += " GROUP BY s.dealdate, sd.pname, sd.pnorm, p.code, p.code1, p.code2, p.pce_bcode1, p.unit, p.packqty";

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery += " ORDER BY s.dealdate, sd.pname, sd.pnorm";
                    break;
                case 3:
                    sQuery = " SELECT FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, s.ccode, c.comp_sn, c.comp_alias, c.comp_name";
                    sQuery += ", sd.pname as prod_name, sd.pnorm as norm, p.code, p.code1, p.code2, p.pce_bcode1, p.unit";
                    sQuery += ",p.packqty, '집계' as store_name";
                    // Case 3 returns one row per date, customer and product. cnt counts how many
                    // detail lines were merged into it.
                    sQuery += ", count(*) AS cnt";
                    sQuery += ", MIN(s.midx) as midx";

                    if (cmbReturn.SelectedIndex == 2)
                    {
                        sQuery += ", SUM(sd.qty) * -1 AS qty, SUM(sd.dc) * -1 AS dc, SUM(sd.vat) * -1 AS vat, SUM(sd.sup_amt) * -1 AS sup_amt";
                        sQuery += ", SUM(sd.tot_amt) * -1 AS tot_amt, IIF(ISNULL(SUM(sd.qty * sd.price) / SUM(sd.qty)), 0, SUM(sd.qty * sd.price) / SUM(sd.qty)) AS price";
                        if (GVar.IsBoxUse)
                        {
                            sQuery += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty) * -1) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty) * -1) as piece_qty";
                        }
                    }
                    else
                    {
                        sQuery += ", SUM(sd.qty) AS qty, SUM(sd.dc) AS dc, SUM(sd.vat) AS vat, SUM(sd.sup_amt) AS sup_amt";
                        sQuery += ", SUM(sd.tot_amt) AS tot_amt, IIF(ISNULL(SUM(sd.qty * sd.price) / SUM(sd.qty)), 0, SUM(sd.qty * sd.price) / SUM(sd.qty)) AS price";
                        if (GVar.IsBoxUse)
                        {
                            sQuery += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";
                        }
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery = sQuery + sFROM;

                    sQuery += " GROUP BY s.dealdate, s.ccode, c.comp_sn, c.comp_alias, c.comp_name, sd.pname, sd.pnorm, p.code, p.code1, p.code2, p.pce_bcode1, p.unit, p.packqty";

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery += " ORDER BY s.dealdate, c.comp_alias, c.comp_name, s.ccode, sd.pname, sd.pnorm";
                    break;
                case 4:
                    // Case 4 is like case 2 but also groups by sd.price. One product sold at 100
                    // and at 120 on the same date gives two rows, each with its own price.
                    sQuery = " SELECT FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate ";
                    sQuery += ", sd.pname as prod_name, sd.pnorm as norm, p.code, p.code1, p.code2, p.pce_bcode1, p.packqty, p.unit, '집계' as store_name, '집계' as comp_name";
                    sQuery += ", count(*) AS cnt";
                    sQuery += ", MIN(s.midx) as midx";

                    if (cmbReturn.SelectedIndex == 2)
                    {
                        sQuery += ", SUM(sd.qty) * -1 AS qty, SUM(sd.dc) * -1 AS dc, SUM(sd.vat) * -1 AS vat, SUM(sd.sup_amt) * -1 AS sup_amt";
                        sQuery += ", SUM(sd.tot_amt) * -1 AS tot_amt, IIF(ISNULL(SUM(sd.qty * sd.price) / SUM(sd.qty)), 0, SUM(sd.qty * sd.price) / SUM(sd.qty)) AS price";
                        if (GVar.IsBoxUse)
                        {
                            sQuery += ", IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty) * -1) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty) * -1) as piece_qty";
                        }
                    }
                    else
                    {
                        sQuery += ", SUM(sd.qty) AS qty, SUM(sd.dc) AS dc, SUM(sd.vat) AS vat, SUM(sd.sup_amt) AS sup_amt";
                        sQuery += ", SUM(sd.tot_amt) AS tot_amt, IIF(ISNULL(SUM(sd.qty * sd.price) / SUM(sd.qty)), 0, SUM(sd.qty * sd.price) / SUM(sd.qty)) AS price";
                        if (GVar.IsBoxUse)
                        {
                            sQuery += ", IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";
                        }
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery = sQuery + sFROM;

                    // Because sd.price is in this GROUP BY, the weighted price in each row equals
                    // that group's unit price.
                    sQuery += " GROUP BY s.dealdate, sd.pname, sd.pnorm, p.code, p.code1, p.code2, p.pce_bcode1, p.unit, p.packqty, sd.price";

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery += " ORDER BY s.dealdate, sd.pname, sd.pnorm";
                    break;
                // 현장-제품별 집계
                case 5:
                    // Case 5 groups per date, customer and project. The project name is appended
                    // to comp_alias and comp_name, so subtotals keyed on comp_name keep projects
                    // apart.
                    sQuery = " SELECT FORMAT(s.dealdate, 'yyyy-mm-dd') as dealdate, s.ccode, c.comp_sn";
                    sQuery += ", CONCAT(c.comp_alias, ' / ', proj.const_name) as comp_alias, CONCAT(c.comp_name, ' / ', proj.const_name) as comp_name";

                    if (chkBoxQtyView.IsChecked == true)
                    {
                        sQuery += ", p.packqty";
                    }

                    sQuery += ", '집계' as store_name, IIF(count(*) = 1, MAX(p.name), concat(MAX(p.name), ' 외 ',count(*) - 1,'건')) AS prod_name";

                    sQuery += ", MIN(s.midx) as midx, count(*) AS cnt";

                    if (cmbReturn.SelectedIndex == 2)
                    {
                        sQuery += ", SUM(sd.qty) * -1 AS qty, SUM(sd.dc) * -1 AS dc, SUM(sd.vat) * -1 AS vat";
                        sQuery += ", SUM(sd.sup_amt) * -1 AS sup_amt, SUM(sd.tot_amt) * -1 AS tot_amt";
                    }
                    else
                    {
                        sQuery += ", SUM(sd.qty) AS qty, SUM(sd.dc) AS dc, SUM(sd.vat) AS vat, SUM(sd.sup_amt) AS sup_amt";
                        // In this shape the price column is the constant 0 rather than an average.
                        sQuery += " , SUM(sd.tot_amt) AS tot_amt, 0 as price";
                    }


                    if (GVar.IsBoxUse)
                    {
                        sQuery += ", 0 as box_qty, 0 as piece_qty";
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery = sQuery + sFROM;


                    // proj.code is grouped together with const_name, so two projects that share a
                    // name stay in separate rows.
                    sQuery += " GROUP BY s.dealdate, s.ccode, c.comp_sn, c.comp_alias, c.comp_name, proj.code, proj.const_name";

                    if (chkBoxQtyView.IsChecked == true)
                    {
                        sQuery += ", p.packqty";
                    }

                    if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
                    {
                        if (fbProduct.Code != string.Empty)
                        {
                            if (GMod.ConvertToInt(fbProduct.Code) <= 0)
                            {
                                sQuery += ", pl.loadplace";
                            }
                        }
                        else
                        {
                            sQuery += ", pl.loadplace";
                        }
                    }

                    sQuery += " ORDER BY s.dealdate, c.comp_alias, c.comp_name, s.ccode, proj.code";
                    break;
            }

            try
            {
                // On any exception the dialog closes and GMod.ExceptionCommon handles the error.
                // m_dtTable is not reassigned, and dataGrid1 stays unbound because the caller
                // cleared it.
                m_dtTable = GVar.Db.GetDataTable(sQuery, isLog: true);
            }
            catch (Exception dbex)
            {
                wait.Close();
                GMod.ExceptionCommon(dbex);
                return;
            }
            // For zero rows the dialog closes and a message shows. The empty table is still bound
            // below, so the grid shows its columns with no rows.
            if (m_dtTable.Rows.Count == 0)
            {
                wait.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }

            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count > 0)
            {
                // Subtotals are requested only for non-empty results when chkSubTotalHide is
                // unchecked. Rows are grouped by dealdate and comp_name, and the "[소계]" label goes
                // in the dealdate column.
                if (chkSubTotalHide.IsChecked == false)
                {
                    string[] Groupby1 = { "dealdate" , "comp_name" };
                    string[] SumFields;

                    // Every name in SumFields must exist in every SELECT shape. box_qty and
                    // piece_qty are listed only under IsBoxUse, the same flag that adds them to
                    // each case above.
                    if (GVar.IsBoxUse)
                    {
                        SumFields = (new string[] { "box_qty", "piece_qty", "qty", "sup_amt", "vat", "dc", "tot_amt" });
                    }
                    else
                    {
                        SumFields = (new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" });
                    }

                    dataGrid1.AddSubTotalRowMutliIndicate(m_dtTable, Groupby1, SumFields, "[소계]", "dealdate");
                }

                // For non-empty results the dialog stays open through the subtotal step and closes
                // only before the success message.
                wait.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }
        #endregion
    }
}
