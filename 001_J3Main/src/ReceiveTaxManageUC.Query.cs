/*
 * Builds Access-style SQL for a tax screen and loads the results into two DevExpress grids, along
 * with the UI handlers that re-run the query. One path reads sale_tax_m headers joined to their
 * sale_tax_d lines and customers into dataGrid1. The other reads receive rows that have no taxno
 * yet into dataGrid1_Select, either summed per customer and tax class or listed one per row. Every
 * builder reads the same filter controls and the shared field m_key_code: -1 means filter by the
 * controls, any other value selects one record, and each builder resets that state after use.
 * Selection and lookup handlers save some choices to m_cfgForm and raise btnQuery's Click so the
 * search runs again.
 */
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace J3Main
{
    public partial class ReceiveTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Turns a filter value into SQL text by keeping it only if it parses as a 64-bit integer.
        /// For example, "0042" becomes "42", while "12a", null or any non-numeric value becomes the
        /// word NULL. A clause such as "a.ocode = NULL" matches no rows in SQL, so an unparsable
        /// filter empties the result instead of being ignored.
        /// </summary>
        private static string SqlNumber(object value)
        {
            long number;
            if (value != null && long.TryParse(value.ToString(), out number))
            {
                return number.ToString();
            }
            return "NULL";
        }

        /// <summary>
        /// Builds the issued-record query: one row per sale_tax_d line, joined to its header and
        /// customer. It is wrapped in a derived table so the outer select can add a constant mkey
        /// and sort on the inner aliases. Filter clauses gather in sWhere, and each one starts with
        /// the four characters " and" or " AND".
        /// </summary>
        private string GetSqlSelect_Take()
        {
            string sWhere = string.Empty;

            string sql = "";
            sql = " select 0 as mkey , a.* from ";
            sql += " (select ";

            sql += " c.code, c.code1, c.comp_sn, c.comp_name,";
            sql += " a.writedate as prndate, a.midx AS prnsn, b.seq,";
            sql += " b.dealdate, b.pname, b.pnorm, b.unit, a.immd_yn,";
            sql += " b.qty, b.price, b.sup_amt, b.vat, b.sup_amt + b.vat as tot_amt,";
            sql += " a.card_yn as cashtype, a.remarks, b.remarks as remarks_det, a.etax_srvc_no, a.etax_appv_no,";
            sql += " a.ocode, c.charge_code, c.charge_code2, a.ccode, c.cust_cate_code,";
            sql += " c.cust_cate2_code, c.cust_cate3_code, a.tax_type,";
            sql += " a.data_created, a.data_creator, a.data_updated, a.data_updater";
            sql += " from ((sale_tax_m a";
            sql += " inner join sale_tax_d b on a.midx = b.midx)";
            sql += " inner join customers c on a.ccode = c.code)";

            // -1 is filter mode; any other value loads just that one midx and ignores every
            // control.
            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sWhere += String.Format(" AND a.ocode = {0}", SqlNumber(cmbOffice.SelectedValue));
                }

                // Dates go in as Access #...# literals taken straight from the picker's text, so
                // both ends of the range are inclusive.
                sWhere += String.Format(" and a.writedate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                // The user-type combo picks which customer column the employee filter uses: index
                // 0 uses charge_code, index 1 uses charge_code2, and any other index drops the
                // employee filter.
                if (CmbUserType.SelectedIndex == 0)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sWhere += String.Format(" and c.charge_code = {0}", SqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sWhere += String.Format(" and c.charge_code2 = {0}", SqlNumber(fbEmployees.Code));
                    }
                }


                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sWhere += String.Format(" and a.ccode = {0}", SqlNumber(fbCustomers.Code));
                }

                // Index 0 of each category combo means no filter, so only a later entry narrows
                // the result.
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sWhere += String.Format(" AND c.cust_cate_code = {0}", SqlNumber(cmbGroup1.SelectedValue));
                }
                if (cmbGroup2.SelectedIndex > 0)
                {
                    sWhere += String.Format(" AND c.cust_cate2_code = {0}", SqlNumber(cmbGroup2.SelectedValue));
                }
                if (cmbGroup3.SelectedIndex > 0)
                {
                    sWhere += String.Format(" AND c.cust_cate3_code = {0}", SqlNumber(cmbGroup3.SelectedValue));
                }

                // The three radio buttons map to tax_type 1, 0 and 2; when none is checked, no
                // tax-type clause is added.
                if (rdoVat_Tax.IsChecked == true)
                {
                    sWhere += String.Format(" and a.tax_type = 1");
                }

                if (rdoVat_Free.IsChecked == true)
                {
                    sWhere += String.Format(" and a.tax_type = 0");
                }

                if (rdoVat_Zero.IsChecked == true)   // 20250429 영세율 조건추가
                {
                    sWhere += String.Format(" and a.tax_type = 2");
                }

                // Filter mode reads only rows with immd_yn = 2; a single-record lookup skips this
                // condition.
                sWhere += String.Format(" and a.immd_yn = 2");
            }
            else
            {
                sWhere += String.Format(" AND a.midx = {0}", m_key_code);
            }

            if (sWhere != string.Empty)
            {
                // Substring(4) cuts the leading " and" of the first clause, so " and a.ocode = 3
                // and ..." becomes " WHERE a.ocode = 3 and ...". A new clause must keep that
                // four-character prefix, or the first condition gets cut.
                sql = sql + " WHERE" + sWhere.Substring(4);
            }

            sql += " ) as a";

            sql += " ORDER BY a.ccode, a.prndate, a.prnsn";

            // Single-record mode lasts for one call: m_key_code goes back to -1 so the next
            // refresh filters again, and in filter mode m_ReceiveUpdateNo is cleared instead.
            // Because of this side effect, two calls in a row can produce different SQL.
            if (m_key_code != -1)
            {
                m_key_code = -1;
            }
            else
            {
                m_ReceiveUpdateNo = -1;
            }

            return sql;
        }

        /// <summary>
        /// Reloads dataGrid1 from the issued-record query, disposing the previous table, then
        /// groups the rows by prnsn.
        /// </summary>
        private void RefreshSheet_Take()
        {
            string sql = GetSqlSelect_Take();
            if (m_dtTable != null) { m_dtTable.Dispose(); }
            m_dtTable = GVar.Db.GetDataTable(sql);


            // The query gives every row mkey = 0; that column is passed to CreateTablePrimaryKey
            // after loading.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "mkey");

            dataGrid1.ItemsSource = m_dtTable;
            // Grouping is cleared first so an earlier grouping does not carry over; it is set
            // again only when rows come back.
            dataGrid1.ClearGrouping();

            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.Columns["prnsn"].GroupIndex = 0; // 0이 1번째 그룹됨// 번호우선
                dataGrid1.ExpandAllGroups();
            }

            if (m_dtTable.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Loads the summary view into dataGrid1_Select and sets m_bPrnSum to mark the summary
        /// layout. The ORDER BY is appended here because the builder ends with a GROUP BY and adds
        /// no ordering.
        /// </summary>
        private void RefreshSheet_Sum_New()
        {
            this.m_bPrnSum = true;
            string sql = GetSqlSelect_Sum_New();

            sql += " ORDER BY a.comp_name, a.ccode, a.tax_yn";

            if (m_dtTable_Select != null)
            {
                m_dtTable_Select.Dispose();
            }

            m_dtTable_Select = GVar.Db.GetDataTable(sql);
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, "mkey");

            dataGrid1_Select.ItemsSource = m_dtTable_Select;

            if (m_dtTable_Select.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            //합계
            FirstCalcVat();
        }

        /// <summary>
        /// Builds the summary query from two derived tables over the same receive rows. Table a
        /// turns each eligible row into one line, with its total as the supply amount and zero VAT.
        /// Table b counts those rows per customer and tax class. The two are joined on ccode and
        /// tax_yn, and the outer GROUP BY sums the amounts into one row per customer and tax class.
        /// </summary>
        private string GetSqlSelect_Sum_New()
        {
            string sql = string.Empty;
            sql = "";
            sql = " SELECT ";
            sql += " 0 AS mkey, ";
            sql += " a.ocode,  ";
            sql += " a.ccode AS code, a.code1, a.comp_sn, a.comp_name, a.tax_yn,  ";
            // tax_name gives tax_yn 0, 1 and 2 the exempt, taxable and zero-rated labels.
            sql += " SWITCH(a.tax_yn = 0,'면세',a.tax_yn = 1,'과세',a.tax_yn = 2, '영세') AS tax_name, '' AS pnorm, ";
            sql += " FORMAT(MAX(a.dealdate), 'yyyy-mm') AS dealdate,  ";
            // With one row in the group, pname is the item text alone; otherwise the count of the
            // other rows is appended. For example, three rows give b.cnt 2 and the label
            // "name(입금분) 외 2건".
            sql += " IIF(b.cnt = 0, a.pname, a.pname & ' 외 ' & b.cnt & '건') AS pname, '' AS unit, 0 AS qty, 0 AS price, ";
            sql += " SUM(a.sup_amt) AS sup_amt,  ";
            sql += " SUM(a.vat) AS vat,  ";
            sql += " SUM(a.tot_amt) AS tot_amt, ";
            // The *_back columns repeat the three sums, so the grid holds a second copy of each
            // amount.
            sql += " SUM(a.sup_amt) AS sup_amt_back,  ";
            sql += " SUM(a.vat) AS vat_back,  ";
            sql += " SUM(a.tot_amt) AS tot_amt_back ";
            sql += " , '' as gcode, '' as const_name ";
            sql += " , '' as remarks";
            sql += " , '' as remarks_det";
            sql += " , '[' & a.code1 & ']' & ' ' & a.comp_name AS comp_name_real";
            sql += " FROM (";
            sql += " SELECT ";
            sql += " a.nidx, a.dealdate, a.ccode, c.code1, c.comp_sn, c.comp_name, a.ocode, ";
            sql += " c.comp_name & '(입금분)' AS pname, '' AS pnorm, 1 AS qty, ";
            sql += " a.total AS price, a.total AS sup_amt, 0 AS vat, 0 AS dc, a.total AS tot_amt, ";
            // vattype 1 and 2 both map to tax_yn 1, 3 maps to 2 and 0 maps to 0. Any other value,
            // Null included, yields Null, and such rows then fail the a.tax_yn = b.tax_yn match.
            sql += " SWITCH(c.vattype = 1,1,c.vattype = 2,1,c.vattype = 3, 2, c.vattype = 0, 0)  AS tax_yn ";
            sql += " FROM (receive AS a ";
            sql += " INNER JOIN customers AS c ON a.ccode = c.code) ";
            // Only rows with no taxno, ret_pair_nidx = 0 and a dealtype other than 1 are eligible.
            sql += " WHERE a.taxno IS NULL ";
            sql += " AND a.ret_pair_nidx = 0 ";
            sql += " AND a.dealtype <> 1 ";
            // m_sWhere is spliced in raw after a condition, so it must be empty or begin with a
            // conjunction such as " AND".
            sql += m_sWhere;


            // These filters must stay identical to the ones in subquery b below; otherwise cnt
            // counts a different set of rows than the sums add up.
            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sql += String.Format(" AND a.ocode = {0}", SqlNumber(cmbOffice.SelectedValue));
                }

                // This filters on dealdate, not on writedate as the issued-record query does.
                sql += String.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                if (CmbUserType.SelectedIndex == 0)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sql += String.Format(" and c.charge_code = {0}", SqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sql += String.Format(" and c.charge_code2 = {0}", SqlNumber(fbEmployees.Code));
                    }
                }

                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    // Through the join, c.code equals a.ccode, so this matches the customer filter
                    // of the issued-record query.
                    sql += String.Format(" and c.code = {0}", SqlNumber(fbCustomers.Code));
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate_code = {0}", SqlNumber(cmbGroup1.SelectedValue));
                }

                if (cmbGroup2.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate2_code = {0}", SqlNumber(cmbGroup2.SelectedValue));
                }

                if (cmbGroup3.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate3_code = {0}", SqlNumber(cmbGroup3.SelectedValue));
                }

                if (rdoVat_Tax.IsChecked == true)   // 20250429 rdoVat_Tax = 과세
                {
                    // The taxable radio selects vattype 1 and 2 together, which is the same set
                    // that maps to tax_yn 1.
                    sql += String.Format(" and c.vattype in (1, 2)");
                }

                if (rdoVat_Free.IsChecked == true)
                {
                    sql += String.Format(" and c.vattype = 0");
                }

                if (rdoVat_Zero.IsChecked == true)   // 20250429 영세율 조건추가
                {
                    sql += String.Format(" and c.vattype = 3");
                }
            }
            else
            {
                sql += String.Format(" AND a.nidx = {0}", m_key_code);
            }

            sql += " ) as a, ";
            // b returns one row per customer and tax class, with cnt = COUNT(*) - 1, the number of
            // rows beyond the first; a single row gives 0.
            sql += " (SELECT a.ccode, ";
            sql += " SWITCH(c.vattype = 1,1,c.vattype = 2,1,c.vattype = 3, 2, c.vattype = 0, 0) AS tax_yn, ";
            sql += " FORMAT(MAX(a.dealdate), 'yyyy-mm') AS dealdate, ";
            sql += " COUNT(*) - 1 AS cnt ";
            sql += " FROM (receive AS a ";
            sql += " INNER JOIN customers AS c ON a.ccode = c.code) ";
            sql += " WHERE a.taxno IS NULL AND a.ret_pair_nidx = 0 ";
            sql += " AND a.dealtype <> 1 ";
            sql += m_sWhere;

            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sql += String.Format(" AND a.ocode = {0}", SqlNumber(cmbOffice.SelectedValue));
                }

                sql += String.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                if (CmbUserType.SelectedIndex == 0)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sql += String.Format(" and c.charge_code = {0}", SqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sql += String.Format(" and c.charge_code2 = {0}", SqlNumber(fbEmployees.Code));
                    }
                }

                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sql += String.Format(" and c.code = {0}", SqlNumber(fbCustomers.Code));
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate_code = {0}", SqlNumber(cmbGroup1.SelectedValue));
                }

                if (cmbGroup2.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate2_code = {0}", SqlNumber(cmbGroup2.SelectedValue));
                }

                if (cmbGroup3.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate3_code = {0}", SqlNumber(cmbGroup3.SelectedValue));
                }

                if (rdoVat_Tax.IsChecked == true)   // 20250429 rdoVat_Tax = 과세
                {
                    sql += String.Format(" and c.vattype in (1, 2)");
                }

                if (rdoVat_Free.IsChecked == true)
                {
                    sql += String.Format(" and c.vattype = 0");
                }

                if (rdoVat_Zero.IsChecked == true)   // 20250429 영세율 조건추가
                {
                    sql += String.Format(" and c.vattype = 3");
                }
            }
            else
            {
                sql += String.Format(" AND a.nidx = {0}", m_key_code);
            }

            // The whole SWITCH expression is repeated because Access SQL cannot group by a select
            // alias.
            sql += " GROUP BY a.ccode, SWITCH(c.vattype = 1,1,c.vattype = 2,1,c.vattype = 3, 2, c.vattype = 0, 0) ";
            sql += " ) as b ";
            // This is a comma join with WHERE, so a row of a without a matching b row is dropped.
            sql += " WHERE a.ccode = b.ccode  ";
            sql += " AND a.tax_yn = b.tax_yn  ";
            // pname is the same comp_name-based text for every row of a customer, so grouping by
            // it does not split a group. Example: rows of 100, 200 and 300 for one taxable
            // customer give a single row with sup_amt 600, vat 0, tot_amt 600 and cnt 2.
            sql += " GROUP BY a.ccode, a.code1, a.comp_sn, a.comp_name, a.tax_yn, b.cnt, a.ocode, a.pname ";


            if (m_key_code != -1)
            {
                m_key_code = -1;
            }
            else
            {
                m_ReceiveUpdateNo = -1;
            }

            return sql;
        }

        /// <summary>
        /// Loads the per-row view into dataGrid1_Select, grouped by comp_name_real, and clears
        /// m_bPrnSum to mark the detail layout.
        /// </summary>
        private void RefreshSheet_Detail_New()
        {
            this.m_bPrnSum = false;
            string sql = GetSqlSelect_Detail_New();

            // The outer select exposes ccode as code, so the sort uses a.code. dealdate is yyyy-mm
            // text, so nidx breaks ties within a month.
            sql += " ORDER BY a.comp_name, a.code, a.tax_yn, a.dealdate, a.nidx";

            if (m_dtTable_Select != null)
            {
                m_dtTable_Select.Dispose();
            }

            m_dtTable_Select = GVar.Db.GetDataTable(sql, false, false);

            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, "mkey");

            dataGrid1_Select.ItemsSource = m_dtTable_Select;

            if (m_dtTable_Select.Rows.Count > 0)
            {
                dataGrid1_Select.Columns["comp_name_real"].GroupIndex = 0; // 0이 1번째 그룹됨
                dataGrid1_Select.ExpandAllGroups();
            }


            if (m_dtTable_Select.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }

            //합계
            FirstCalcVat();
        }

        /// <summary>
        /// Builds the per-row query: each eligible receive row becomes one line, with its total as
        /// price, supply and total amount and zero VAT. It is wrapped so the outer select can add
        /// mkey and comp_name_real.
        /// </summary>
        private string GetSqlSelect_Detail_New()
        {
            string sql = string.Empty;
            sql = "";
            // comp_name_real joins the bracketed code1 and the name; code1 A01 with name Foo gives
            // "[A01] Foo". It is the grid's group column.
            sql = " select 0 as mkey, a.*, '[' & a.code1 & ']' & ' ' & a.comp_name AS comp_name_real from ( ";

            sql += " select ";
            sql += "     a.ocode,  ";
            sql += "     a.ccode as code,  ";
            sql += "     c.code1,  ";
            sql += "     c.comp_sn, ";
            sql += "     c.comp_name,  ";
            sql += "     SWITCH(c.vattype = 1,1,c.vattype = 2,1,c.vattype = 3, 2, c.vattype = 0, 0) AS tax_yn, ";
            // tax_name treats a Null vattype as 0 and labels it exempt, while tax_yn above has no
            // branch for Null and yields Null.
            sql += "     SWITCH(IIF(ISNULL(c.vattype), 0, c.vattype) = 0, '면세',IIF(ISNULL(c.vattype), 0, c.vattype) = 1, '과세', ";
            sql += "     IIF(ISNULL(c.vattype), 0, c.vattype) = 2, '과세',IIF(ISNULL(c.vattype), 0, c.vattype) = 3, '영세') AS tax_name, ";
            sql += "     FORMAT(a.dealdate, 'yyyy-mm') AS dealdate,  ";
            sql += "     c.comp_name & '(입금분)' AS pname, ";
            sql += "     '' as pnorm,  ";
            sql += "     '' as unit,  ";
            sql += "     1 as qty,  ";
            sql += "     a.total as price,  ";
            sql += "     a.total as sup_amt,  ";
            sql += "     0 as vat,  ";
            sql += "     a.total as tot_amt,  ";
            sql += "     a.nidx, ";
            sql += "     a.total AS sup_amt_back, ";
            sql += "     0 AS vat_back, ";
            sql += "     a.total AS tot_amt_back, ";
            sql += "    '' as gcode, '' as const_name, ";
            sql += "    '' as remarks, ";
            sql += "    '' as remarks_det ";
            sql += " FROM (receive AS a ";
            sql += " INNER JOIN customers AS c ON a.ccode = c.code) ";
            sql += " WHERE ";
            sql += " a.taxno IS NULL ";
            sql += " AND a.ret_pair_nidx = 0 ";
            sql += " AND a.dealtype <> 1 ";
            sql += m_sWhere;


            // This is the same filter set as in the other builders; keep all three in step when a
            // filter changes.
            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sql += String.Format(" AND a.ocode = {0}", SqlNumber(cmbOffice.SelectedValue));
                }

                sql += String.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                if (CmbUserType.SelectedIndex == 0)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sql += String.Format(" and c.charge_code = {0}", SqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sql += String.Format(" and c.charge_code2 = {0}", SqlNumber(fbEmployees.Code));
                    }
                }

                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sql += String.Format(" and c.code = {0}", SqlNumber(fbCustomers.Code));
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate_code = {0}", SqlNumber(cmbGroup1.SelectedValue));
                }

                if (cmbGroup2.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate2_code = {0}", SqlNumber(cmbGroup2.SelectedValue));
                }

                if (cmbGroup3.SelectedIndex > 0)
                {
                    sql += String.Format(" AND c.cust_cate3_code = {0}", SqlNumber(cmbGroup3.SelectedValue));
                }

                if (rdoVat_Tax.IsChecked == true)   // 20250429 rdoVat_Tax = 과세
                {
                    sql += String.Format(" and c.vattype in (1,2)");
                }

                if (rdoVat_Free.IsChecked == true)
                {
                    sql += String.Format(" and c.vattype = 0");
                }

                if (rdoVat_Zero.IsChecked == true)   // 20250429 영세율 조건추가
                {
                    sql += String.Format(" and c.vattype = 3");
                }
            }
            else
            {
                sql += String.Format(" AND a.nidx = {0}", m_key_code);
            }


            sql += " ) as a";

            // m_key_code gets the same one-call reset as in the other builders.
            if (m_key_code != -1)
            {
                m_key_code = -1;
            }
            else
            {
                m_ReceiveUpdateNo = -1;
            }

            return sql;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {

        }

        private void RefreshSheetRow(string _nidx, SaveMode _savemode)
        {
        }

        /// <summary>
        /// Raising Click on btnQuery runs its handler as if the user had clicked, so every search
        /// goes through one path.
        /// </summary>
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            this.btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No removed item means the first selection while the list fills, so only a real
            // change runs the search.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Returns the key-field text of a dataGrid1 row; a negative handle is treated as having no
        /// data row and gives null.
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }

            // The key column name comes from m_dbObject.KeyField, so the grid's rows must contain
            // that column.
            var rowView = dataGrid1.GetRow(_rowHandle) as System.Data.DataRowView;
            return rowView.Row[this.m_dbObject.KeyField].ToString();
        }

        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void cmbGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped on the first selection and while the combo has no items.
            if (e.RemovedItems.Count == 0 || cmbGroup1.Items.Count == 0)
            {
                return;
            }

            // The selection is saved to m_cfgForm; with nothing selected, the stored value
            // (default "-1") is written back unchanged.
            if (cmbGroup1.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbGroup1", cmbGroup1.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbGroup1", m_cfgForm.GetValue("cmbGroup1", "-1"));
            }

            this.btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void cmbGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbGroup2.Items.Count == 0)
            {
                return;
            }

            if (cmbGroup2.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbGroup2", cmbGroup2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbGroup2", m_cfgForm.GetValue("cmbGroup2", "-1"));
            }

            this.btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void cmbGroup3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbGroup3.Items.Count == 0)
            {
                return;
            }

            if (cmbGroup3.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbGroup3", cmbGroup3.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbGroup3", m_cfgForm.GetValue("cmbGroup3", "-1"));
            }

            this.btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || cmbOffice.Items.Count == 0)
            {
                return;
            }

            // An office change runs the search only when m_ChangeOcodeSearchYn is set.
            if (m_ChangeOcodeSearchYn == true)
            {
                this.btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }


        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            m_cfgForm.SetValue("CmbUserType", CmbUserType.SelectedIndex.ToString());

            // The user type only switches the employee filter, so the search runs only when an
            // employee code is present; a null Code also passes this test.
            if (fbEmployees.Code != string.Empty) //20250626 사원선택후 담당자검색 변경시 담당자 변경이슈 처리
            {
                btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void cmb0Skip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // The choice is only saved here and takes effect at the next search.
            m_cfgForm.SetValue("cmb0Skip", cmb0Skip.SelectedIndex.ToString());
        }

        private void fbEmployees_AfterFind(object sender, bool succ)
        {
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void chkAutoSn_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the saved text is "True", "False" or empty.
            this.m_cfgForm.SetValue("chkAutoSn", chkAutoSn.IsChecked.ToString());

            // When checked, the three number fields are locked and set to "0"; when unchecked,
            // they are unlocked and filled with proposed numbers from the database.
            txtTaxSn.IsEnabled = !(chkAutoSn.IsChecked == true);
            txtBookNo.IsEnabled = !(chkAutoSn.IsChecked == true);
            txtIsueNo.IsEnabled = !(chkAutoSn.IsChecked == true);
            if (chkAutoSn.IsChecked == true)
            {
                txtTaxSn.Text = "0";
                txtBookNo.Text = "0";
                txtIsueNo.Text = "0";
            }
            else
            {
                SetStartSerial();
            }

        }

        /// <summary>
        /// Proposes the next serial, book and issue numbers for the selected office, or for the
        /// login user's office when none is selected, within the year of the range's end date.
        /// </summary>
        private void SetStartSerial()
        {
            string sWhere;

            if (this.cmbOffice.SelectedValue == null)
            {
                sWhere = " ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sWhere = " ocode = " + SqlNumber(this.cmbOffice.SelectedValue);
            }

            // writedate is matched with LIKE on the year prefix, so only records of that year
            // count.
            sWhere += " and writedate like '" + dtpDate.SelectedDate2.Year + "%'";
            txtTaxSn.Text = this.m_dbObject.GetNextCode(sWhere, "taxsn", 6).ToString();

            // The current book is the largest bookno1; a result that parses to 0 means no book
            // yet, so numbering starts at "001".
            string txt = this.m_dbObject.GetMaxCode(sWhere, "bookno1", 3).ToString();

            if (int.Parse(txt) == 0)
            {
                txtBookNo.Text = "001";
            }
            else
            {
                txtBookNo.Text = txt;
            }

            // int.Parse drops the zero padding, so "005" filters on bookno1 = 5.
            sWhere += " and bookno1 = " + int.Parse(txtBookNo.Text);

            txt = this.m_dbObject.GetNextCode(sWhere, "bookno2", 3).ToString();
            // A next issue number longer than three characters moves on to a new book. For
            // example, "1000" in book "005" gives book "006" and issue "001".
            if (txt.Length > 3)
            {
                txtBookNo.Text = (int.Parse(txtBookNo.Text) + 1).ToString().PadLeft(3, '0');
                txt = "001";
            }

            txtIsueNo.Text = txt;

        }
    }
}
