/*
 * Builds Access-dialect SQL text from this control's filter widgets, runs it through GVar.Db and
 * binds the resulting DataTables to DevExpress grids. The Take path reads the
 * sale_tax_m/sale_tax_d records into dataGrid1, grouped by master number. The Sum, Detail and
 * Product paths read sale_m/sale_d lines whose taxno is null into dataGrid1_Select, grouped by
 * customer label. The builders share state: m_key_code selects between the UI filters (-1) and a
 * single master midx, and each builder resets it or m_SaleMastUpdateNo after use. m_bProjectView,
 * m_bchkUseSaleBigo and m_sWhere change the query's shape, and numeric filter values pass through
 * ToSqlNumber.
 */
using DevExpress.Xpf.Grid;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using J3Main.UserControls;
using J3Main.Properties;
using System.Globalization;
using Newtonsoft.Json;

namespace J3Main
{
    /// <summary>
    /// SaleTaxManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Turns a filter value into text that can be spliced into SQL as a number. It uses
        /// invariant culture both ways, so "12.5" gives "12.5" on any locale. Anything that does
        /// not parse gives the literal NULL, such as null, "abc" or "1,000" (NumberStyles.Float
        /// allows no thousands separator). A comparison with NULL matches no row, so a bad code
        /// filters everything out instead of inserting raw text.
        /// </summary>
        private static string ToSqlNumber(object value)
        {
            decimal number;
            // Convert.ToString with the invariant culture keeps a boxed decimal or double from
            // being written with a locale comma that the invariant parse would then reject.
            if (value != null && decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Returns the query for the sale_tax records and also changes state. When m_key_code is
        /// not -1 it is consumed and set back to -1. Otherwise m_SaleMastUpdateNo is set to -1.
        /// Call it once per refresh, because a second call sees the reset key and falls back to the
        /// UI filters.
        /// </summary>
        private string GetSqlSelect_Take()
        {
            string sWhere = string.Empty;
            string sSql = "";

            // The outer select wraps the joined rows and adds a constant mkey column, which
            // RefreshSheet_Take names as the primary key column.
            sSql = " select 0 as mkey , a.* from ";
            sSql += " (select  ";
            sSql +=      " c.code, c.code1, c.comp_sn, c.comp_name, ";
            sSql +=      " a.writedate as prndate, a.midx AS prnsn, b.seq, ";
            sSql +=      " b.dealdate, b.pname, b.pnorm, b.unit, a.immd_yn, ";
            sSql +=      " b.qty, b.price, b.sup_amt, b.vat, b.sup_amt + b.vat as tot_amt, ";
            sSql += " b.remarks, a.etax_srvc_no, a.etax_appv_no, ";
            sSql +=      " a.ocode, c.charge_code, c.charge_code2, a.ccode, c.cust_cate_code, ";
            sSql +=      " c.cust_cate2_code, c.cust_cate3_code, a.tax_type, ";
            // publishtype is derived from the approval number: an empty etax_appv_no gets the
            // first label and anything else gets the second. cmbPublishType filters on this same
            // condition.
            sSql +=      " IIF(a.etax_appv_no = '', '일반','전자') as publishtype, a.card_yn, ";
            // SWITCH maps card_yn 0, 1 and 2 to three labels. Any other value matches no branch
            // and yields NULL in Access.
            sSql += " SWITCH(a.card_yn = 0, '일반', a.card_yn = 1, '카드', a.card_yn = 2,'현영') as cashtype,";
            sSql += " a.data_created, a.data_creator, a.data_updated, a.data_updater ";
            
            // Access requires nested parentheses when more than two tables are joined. Each
            // additional INNER JOIN must close a parenthesis opened here.
            sSql +=      " from ((sale_tax_m a ";
            sSql +=      " inner join sale_tax_d b on a.midx = b.midx) ";
            sSql += " inner join customers c on a.ccode = c.code) ";

            // -1 means "use the filter controls". Any other value is a master midx, and then only
            // that record is fetched and every UI filter is ignored.
            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sWhere += string.Format(" AND a.ocode = {0}", ToSqlNumber(cmbOffice.SelectedValue));
                }

                // The date bounds are inserted as the picker's text between Access # delimiters.
                // This condition is always added in the filter branch, so sWhere is never empty
                // there.
                sWhere += string.Format(" and a.writedate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                //사원일 경우
                if (CmbUserType.SelectedIndex == 0)
                {
                    //사원
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sWhere += string.Format(" and c.charge_code = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    //영업사원
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sWhere += string.Format(" and c.charge_code2 = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sWhere += string.Format(" and a.ccode = {0}", ToSqlNumber(fbCustomers.Code));
                }
                // Index 0 of each group combo adds no condition. Only a real selection (index
                // above 0) filters on the matching customer category code.
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sWhere += string.Format(" AND c.cust_cate_code = {0}", ToSqlNumber(cmbGroup1.SelectedValue));
                }
                if (cmbGroup2.SelectedIndex > 0)
                {
                    sWhere += string.Format(" AND c.cust_cate2_code = {0}", ToSqlNumber(cmbGroup2.SelectedValue));
                }
                if (cmbGroup3.SelectedIndex > 0)
                {
                    sWhere += string.Format(" AND c.cust_cate3_code = {0}", ToSqlNumber(cmbGroup3.SelectedValue));
                }
                // Each checked radio adds its own tax_type condition: 1, 0 or 2. If none is
                // checked, no tax filter applies.
                if (rdoVat_Tax.IsChecked == true)
                {
                    sWhere += string.Format(" and a.tax_type = 1");
                }
                if (rdoVat_Free.IsChecked == true)
                {
                    sWhere += string.Format(" and a.tax_type = 0");
                }
                if (rdoVat_Zero.IsChecked == true)
                {
                    sWhere += string.Format(" and a.tax_type = 2");
                }
                // immd_yn is filtered to 0 or 1 according to which bill radio is checked.
                if (rdoBill_General.IsChecked == true)
                {
                    sWhere += string.Format(" and a.immd_yn = 0");
                }
                if (rdoBill_Random.IsChecked == true)
                {
                    sWhere += string.Format(" and a.immd_yn = 1");
                }
                // Card combo indexes 1, 2 and 3 map to card_yn 0, 1 and 2, matching the SWITCH
                // labels above. Index 0 means no filter.
                if (cmbCardType.SelectedIndex > 0)
                {
                    if (cmbCardType.SelectedIndex == 1)
                    {
                        sWhere += string.Format(" and a.card_yn = 0 ");
                    }
                    else if (cmbCardType.SelectedIndex == 2)
                    {
                        sWhere += string.Format(" and a.card_yn = 1 ");
                    }
                    else if (cmbCardType.SelectedIndex == 3)
                    {
                        sWhere += string.Format(" and a.card_yn = 2 ");
                    }
                }
                if (cmbPublishType.SelectedIndex > 0)
                {
                    if (cmbPublishType.SelectedIndex == 1)
                    {
                        sWhere += string.Format(" and a.etax_appv_no = ''");
                    }
                    else if (cmbPublishType.SelectedIndex == 2)
                    {
                        sWhere += string.Format(" and a.etax_appv_no <> ''");
                    }
                }
            }
            else
            {
                sWhere += string.Format(" AND a.midx = {0}", m_key_code);
            }
            if (sWhere != string.Empty)
            {
                // Substring(4) drops the leading " AND" so the clause reads "WHERE a.ocode = ...".
                // For example, " AND a.midx = 7" becomes "WHERE a.midx = 7".
                sSql += " WHERE" + sWhere.Substring(4);
            }
            sSql += " ) as a ";
            
            // Sorting by customer, then date, then master number keeps each master's lines
            // together for the grouping applied in RefreshSheet_Take.
            sSql +=      " ORDER BY a.ccode, a.prndate, a.prnsn";

            if (m_key_code != -1)
            {
                m_key_code = -1;
            }
            else
            {
                m_SaleMastUpdateNo = -1;
            }
            return sSql;
        }

        /// <summary>
        /// Reloads dataGrid1 from GetSqlSelect_Take. The previous table is disposed before the new
        /// one replaces it as the grid source.
        /// </summary>
        private void RefreshSheet_Take()
        {
            string sSelect = GetSqlSelect_Take();

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(sSelect, true, false);
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "mkey" });

            dataGrid1.ItemsSource = m_dtTable;

            // Grouping is cleared first so a previous grouping does not persist. Grouping by prnsn
            // (the master midx) is applied only when rows came back, and all groups start
            // expanded.
            dataGrid1.ClearGrouping();
            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.Columns["prnsn"].GroupIndex = 0;
                dataGrid1.ExpandAllGroups();
            }
            // An empty result shows a floating message instead of an empty grid without
            // explanation.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Loads one summary row per customer and tax type (and per project when m_bProjectView is
        /// set) into dataGrid1_Select. m_bPrnSum is set to true here, while the detail load sets it
        /// to false.
        /// </summary>
        private void RefreshSheet_Sum_New()
        {
            m_bPrnSum = true;

            string sSelect = GetSqlSelect_Sum_New();
            // The builder returns no ORDER BY, so each caller appends its own. This one sorts by
            // name, customer code and tax type.
            sSelect += " ORDER BY a.comp_name, a.ccode, a.tax_yn";

            if (m_dtTable_Select != null)
            {
                m_dtTable_Select.Dispose();
            }
            m_dtTable_Select = GVar.Db.GetDataTable(sSelect, true, false);
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, new string[] { "mkey" });

            dataGrid1_Select.ItemsSource = m_dtTable_Select;

            if (m_dtTable_Select.Rows.Count > 0)
            {
                // Rows are grouped by comp_name_real, the "[code1] name" label that the query
                // builds.
                dataGrid1_Select.Columns["comp_name_real"].GroupIndex = 0;
                dataGrid1_Select.ExpandAllGroups();
            }
            if (m_dtTable_Select.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Joins two derived tables. Subquery a holds the filtered sale lines that have no taxno.
        /// Subquery b counts those same lines per customer and tax type, minus one. The outer query
        /// sums amounts per customer and tax type, using MAX(pname) plus b.cnt as the item text.
        /// Like the other builders, it consumes m_key_code or resets m_SaleMastUpdateNo.
        /// </summary>
        private string GetSqlSelect_Sum_New()
        {
            string sSql = string.Empty;

            sSql = "";

            sSql = " SELECT ";
            sSql +=     " 0 AS mkey, ";
            sSql +=     " a.ocode,  ";
            sSql +=     " a.ccode AS code, a.code1, a.comp_sn, a.comp_name, a.tax_yn,  ";
            sSql +=     " SWITCH(a.tax_yn = 0,'면세',a.tax_yn = 1,'과세',a.tax_yn = 2, '영세') AS tax_name, '' AS pnorm, ";
            // In Access FORMAT, 'yyyy-mm' means year and month, so the shown date is the month of
            // the latest sale in the group.
            sSql +=     " FORMAT(MAX(a.dealdate), 'yyyy-mm') AS dealdate,  ";
            // b.cnt is the line count minus one. For example, a customer with 3 untaxed lines gets
            // cnt 2 and shows the largest pname followed by ' 외 ', 2 and '건'. A single line gives
            // cnt 0 and shows just the name.
            sSql +=     " IIF(b.cnt = 0, MAX(a.pname), MAX(a.pname) & ' 외 ' & b.cnt & '건') AS pname, '' AS unit, 0 AS qty, 0 AS price, ";
            sSql +=     " SUM(a.sup_amt) AS sup_amt,  ";
            sSql +=     " SUM(a.vat) AS vat,  ";
            sSql +=     " SUM(a.tot_amt) AS tot_amt, ";
            // The _back columns carry the same three sums as separate columns, so the figures can
            // be kept alongside sup_amt, vat and tot_amt.
            sSql +=     " SUM(a.sup_amt) AS sup_amt_back,  ";
            sSql +=     " SUM(a.vat) AS vat_back,  ";
            sSql +=     " SUM(a.tot_amt) AS tot_amt_back ";

            // In project view, gcode and const_name come from the inner rows. Otherwise, empty
            // placeholders keep the same column set so the grid columns still bind.
            if (m_bProjectView)
            {
                sSql += " , a.gcode, a.const_name ";
            }
            else
            {
                sSql += " , '' as gcode, '' as const_name ";
            }

            sSql += " , '' as remarks";
            sSql += " , '' as remarks_det";
            sSql += " , '[' & a.code1 & ']' & ' ' & a.comp_name AS comp_name_real";
            sSql += " FROM ( ";
            sSql += " SELECT  ";
            sSql +=     " a.midx, a.dealdate, a.ccode, c.code1, c.comp_sn, ";

            if (m_bProjectView)
            {
                // A line with gcode 0 keeps the plain customer name. Any other gcode appends '-'
                // and the construction name, so each project becomes its own comp_name group.
                sSql += " IIF(b.gcode = 0, c.comp_name, c.comp_name & '-' & g.const_name) as comp_name, ";
            }
            else
            {
                sSql += " c.comp_name, ";
            }
            sSql += " a.ocode, ";
            // An empty spec leaves pname unchanged. Otherwise the spec is appended in parentheses,
            // for example "bolt" and "M8" give "bolt(M8)".
            sSql +=     " IIF(b.pnorm = '', b.pname, b.pname & '(' & b.pnorm & ')') as pname, ";
            sSql += " b.pnorm AS pnorm, ";
            sSql += " b.qty, b.price, b.sup_amt, b.vat, b.dc, b.tot_amt, b.tax_type AS tax_yn ";
            if (m_bProjectView)
            {
                sSql += " , b.gcode, ";
                sSql += " IIF(b.gcode = 0, '', g.const_name) as const_name ";
            }
            sSql += " FROM ";
            if (m_bProjectView)
            {
                sSql += "(";
            }
            sSql += "((sale_m a ";
            sSql +=     " INNER JOIN sale_d b ON a.midx = b.midx) ";
            sSql +=     " INNER JOIN customers c ON a.ccode = c.code) ";

            if (m_bProjectView)
            {
                sSql += " INNER JOIN constrt g ON b.gcode = g.code) ";
            }

            sSql +=     " WHERE ";
            // Only lines with no taxno are listed. m_sWhere is spliced in verbatim right after
            // this, so it must be empty or begin with a conjunction.
            sSql +=         " b.taxno is null ";
            sSql +=         m_sWhere;

            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sSql += string.Format(" AND a.ocode = {0}", ToSqlNumber(cmbOffice.SelectedValue));
                }
                sSql += string.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                //사원일 경우
                if (CmbUserType.SelectedIndex == 0)
                {
                    // Unlike the Take query, employee type 0 filters on the line's own charge_code
                    // (b.charge_code), not the customer's.
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sSql += string.Format(" and b.charge_code = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    //영업사원
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sSql += string.Format(" and c.charge_code2 = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sSql += string.Format(" and c.code = {0}", ToSqlNumber(fbCustomers.Code));
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate_code = {0}", ToSqlNumber(cmbGroup1.SelectedValue));
                }
                if (cmbGroup2.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate2_code = {0}", ToSqlNumber(cmbGroup2.SelectedValue));
                }
                if (cmbGroup3.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate3_code = {0}", ToSqlNumber(cmbGroup3.SelectedValue));
                }
                if (rdoVat_Tax.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 1");
                }
                if (rdoVat_Free.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 0");
                }
                if (rdoVat_Zero.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 2");
                }
                if (m_bProjectView && fbProject.Code != "" && fbProject.Code != null)
                {
                    // The project filter applies only in project view, because b.gcode is only
                    // meaningful together with the constrt join.
                    sSql += string.Format(" and b.gcode = {0}", ToSqlNumber(fbProject.Code));
                }
            }
            else
            {
                sSql += string.Format(" AND a.midx = {0}", m_key_code);
            }
            sSql += " ) as a, ";
            
            // Subquery b must apply exactly the same filters as subquery a. If one side changes
            // without the other, cnt no longer matches the lines being summed and the " 외 N건" text
            // is wrong.
            sSql +=     " (SELECT a.ccode, b.tax_type AS tax_yn, ";
            sSql +=     " FORMAT(max(a.dealdate), 'yyyy-mm') AS dealdate, COUNT(*) - 1 AS cnt ";
            if (m_bProjectView)
            {
                sSql += " , b.gcode";
            }

            sSql += " FROM ((sale_m a ";
            sSql += " INNER JOIN sale_d b ON a.midx = b.midx) ";
            sSql += " INNER JOIN customers c ON a.ccode = c.code) ";

            sSql +=     " WHERE ";
            sSql +=         " b.taxno is null ";
            // m_sWhere is repeated here for the same reason: both subqueries must select the same
            // line set.
            sSql += m_sWhere;

            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sSql += string.Format(" AND a.ocode = {0}", ToSqlNumber(cmbOffice.SelectedValue));
                }
                sSql += string.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                //사원일 경우
                if (CmbUserType.SelectedIndex == 0)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sSql += string.Format(" and b.charge_code = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    //영업사원
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sSql += string.Format(" and c.charge_code2 = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sSql += string.Format(" and c.code = {0}", ToSqlNumber(fbCustomers.Code));
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate_code = {0}", ToSqlNumber(cmbGroup1.SelectedValue));
                }
                if (cmbGroup2.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate2_code = {0}", ToSqlNumber(cmbGroup2.SelectedValue));
                }
                if (cmbGroup3.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate3_code = {0}", ToSqlNumber(cmbGroup3.SelectedValue));
                }
                if (rdoVat_Tax.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 1");
                }
                if (rdoVat_Free.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 0");
                }
                if (rdoVat_Zero.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 2");
                }
                if (m_bProjectView && fbProject.Code != "" && fbProject.Code != null)
                {
                    sSql += string.Format(" and b.gcode = {0}", ToSqlNumber(fbProject.Code));
                }
            }
            else
            {
                sSql += string.Format(" AND a.midx = {0}", m_key_code);
            }

            sSql +=     " GROUP BY a.ccode, b.tax_type ";
            if (m_bProjectView)
            {
                sSql += " , b.gcode";
            }
            sSql +=     " ) as b ";
            sSql +=     " WHERE a.ccode = b.ccode  ";
            sSql +=         " AND a.tax_yn = b.tax_yn  ";
            if (m_bProjectView)
            {
                sSql += " AND a.gcode = b.gcode";
            }
            sSql +=     " GROUP BY a.ccode, a.code1, a.comp_sn, a.comp_name, a.tax_yn, b.cnt, a.ocode";
            if (m_bProjectView)
            {
                sSql += " , a.gcode, a.const_name";
            }

            // m_key_code is consumed here after both subqueries have used it. Resetting it earlier
            // would make the second subquery fall back to the UI filters.
            if (m_key_code != -1)
            {
                m_key_code = -1;
            }
            else
            {
                m_SaleMastUpdateNo = -1;
            }

            return sSql;
        }

        /// <summary>
        /// Loads one row per untaxed sale line into dataGrid1_Select and sets m_bPrnSum to false to
        /// mark detail mode.
        /// </summary>
        private void RefreshSheet_Detail_New()
        {
            m_bPrnSum = false;

            string sSelect = GetSqlSelect_Detail_New();
            // The sort keeps each customer's lines ordered by tax type, date, master and line
            // sequence within its comp_name_real group.
            sSelect += " ORDER BY a.comp_name, a.code, a.tax_yn, a.dealdate, a.midx, a.seq";

            if (m_dtTable_Select != null)
            {
                m_dtTable_Select.Dispose();
            }
            m_dtTable_Select = GVar.Db.GetDataTable(sSelect, true, false);
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, new string[] { "mkey" });

            dataGrid1_Select.ItemsSource = m_dtTable_Select;

            if (m_dtTable_Select.Rows.Count > 0)
            {
                dataGrid1_Select.Columns["comp_name_real"].GroupIndex = 0;
                dataGrid1_Select.ExpandAllGroups();
            }
            if (m_dtTable_Select.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Builds a per-line query over sale_m, sale_d, customers and product_m, wrapped in an
        /// outer select. The outer select adds mkey and the "[code1] name" label used for grouping.
        /// </summary>
        private string GetSqlSelect_Detail_New()
        {
            string sSql = string.Empty;

            sSql = "";
            sSql = " select 0 as mkey, a.* , '[' & a.code1 & ']' & ' ' & a.comp_name AS comp_name_real from ( ";
            sSql += " select ";
            sSql +=     "   a.ocode, ";
            sSql +=     "   a.ccode as code, ";
            sSql +=     "   c.code1,  ";
            sSql +=     "   c.comp_sn, ";
            if (m_bProjectView)
            {
                sSql += " IIF(b.gcode = 0 , c.comp_name , c.comp_name & '-' & g.const_name) as comp_name, ";
            }
            else
            {
                sSql += " c.comp_name, ";
            }
            sSql +=     "   b.tax_type as tax_yn,  ";
            // A NULL tax_type is treated as 0 in every SWITCH test, so such a line gets the first
            // label instead of a NULL tax_name.
            sSql +=     "   SWITCH(IIF(ISNULL(b.tax_type), 0, b.tax_type) = 0, '면세',IIF(ISNULL(b.tax_type), 0, b.tax_type) = 1, '과세', ";
            sSql +=     "   IIF(ISNULL(b.tax_type), 0, b.tax_type) = 2, '영세') AS tax_name, ";
            // Detail rows show the full date 'yyyy-mm-dd', while the summary shows only the month.
            sSql +=     "   FORMAT(a.dealdate, 'yyyy-mm-dd') AS dealdate, ";
            sSql += "   IIF(b.pnorm = '', b.pname, b.pname & '(' & b.pnorm & ')') AS pname, ";
            sSql += "   b.pnorm AS pnorm, d.unit, ";
            sSql += "   b.qty, b.price,";
            sSql +=     "   b.sup_amt AS sup_amt,  ";
            sSql +=     "   b.vat AS vat,  ";
            sSql +=     "   b.tot_amt AS tot_amt, ";
            sSql +=     "   b.midx,  ";
            sSql +=     "   b.seq, ";
            sSql +=     "   b.sup_amt AS sup_amt_back,  ";
            sSql +=     "   b.vat AS vat_back,  ";
            sSql +=     "   b.tot_amt AS tot_amt_back ";
            if (m_bProjectView)
            {
                sSql += " ,b.gcode, ";
                sSql += " IIF(b.gcode = 0, '', g.const_name) AS const_name ";
            }
            else
            {
                sSql += " , '' as gcode, '' as const_name ";
            }
            // Header and line remarks are selected only when m_bchkUseSaleBigo is set. Otherwise,
            // empty columns keep the result shape the same.
            if (m_bchkUseSaleBigo)
            {
                sSql += " , a.remarks ";
                sSql += " , b.remarks as remarks_det";
            }
            else
            {
                sSql += " , '' as remarks ";
                sSql += " , '' as remarks_det";
            }
            sSql += " FROM ";
            if (m_bProjectView)
            {
                sSql += "(";
            }
            // Three opening parentheses match the product_m join, and a fourth is added in project
            // view. The INNER JOIN to product_m drops any line whose pcode has no product row.
            sSql +=     "(((sale_m as a";
            sSql +=     " INNER JOIN sale_d as b ON a.midx = b.midx)";
            sSql +=     " INNER JOIN customers as c ON a.ccode = c.code)";
            sSql += " INNER JOIN product_m as d on b.pcode = d.code)";

            if (m_bProjectView)
            {
                sSql += " INNER JOIN constrt g ON b.gcode = g.code)";              
            }

            sSql +=     " WHERE ";
            sSql +=         " b.taxno is null ";
            // The filter set below mirrors GetSqlSelect_Sum_New, so the detail and summary views
            // cover the same lines.
            sSql +=         m_sWhere;
            

            if (m_key_code == -1)
            {
                if (cmbOffice.SelectedValue != null)
                {
                    sSql += string.Format(" AND a.ocode = {0}", ToSqlNumber(cmbOffice.SelectedValue));
                }
                sSql += string.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                //사원일 경우
                if (CmbUserType.SelectedIndex == 0)
                {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sSql += string.Format(" and b.charge_code = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                else if (CmbUserType.SelectedIndex == 1)
                {
                    //영업사원
                    if (fbEmployees.Code != "" && fbEmployees.Code != null)
                    {
                        sSql += string.Format(" and c.charge_code2 = {0}", ToSqlNumber(fbEmployees.Code));
                    }
                }
                if (fbCustomers.Code != "" && fbCustomers.Code != null)
                {
                    sSql += string.Format(" and c.code = {0}", ToSqlNumber(fbCustomers.Code));
                }
                if (cmbGroup1.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate_code = {0}", ToSqlNumber(cmbGroup1.SelectedValue));
                }
                if (cmbGroup2.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate2_code = {0}", ToSqlNumber(cmbGroup2.SelectedValue));
                }
                if (cmbGroup3.SelectedIndex > 0)
                {
                    sSql += string.Format(" AND c.cust_cate3_code = {0}", ToSqlNumber(cmbGroup3.SelectedValue));
                }
                if (rdoVat_Tax.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 1");
                }
                if (rdoVat_Free.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 0");
                }
                if (rdoVat_Zero.IsChecked == true)
                {
                    sSql += string.Format(" and b.tax_type = 2");
                }
                if (m_bProjectView && fbProject.Code != "" && fbProject.Code != null)
                {
                    sSql += string.Format(" and b.gcode = {0}", ToSqlNumber(fbProject.Code));
                }
            }
            else
            {
                sSql += string.Format(" AND a.midx = {0}", m_key_code);
            }
            // The outer select's alias a lets the caller's ORDER BY refer to the inner columns
            // such as a.code and a.seq.
            sSql += " ) as a";

            // m_key_code is consumed here, or m_SaleMastUpdateNo is reset, exactly as in the other
            // builders.
            if (m_key_code != -1)
            {
                m_key_code = -1;
            }
            else
            {
                m_SaleMastUpdateNo = -1;
            }

            return sSql;
        }

        /// <summary>
        /// Loads the product-level summary into dataGrid1_Select. m_bPrnSum is set to true, as in
        /// the customer summary.
        /// </summary>
        private void RefreshSheet_Product_New()
        {
            m_bPrnSum = true;

            string sSelect = GetSqlSelect_Product_New();
            // Sorts by customer name and code, then product name, spec and price, then the month
            // of the latest deal date, then tax type.
            sSelect += " ORDER BY a.comp_name, a.ccode, a.pname, a.pnorm, a.price, FORMAT(max(a.dealdate), 'yyyy-mm'), a.tax_yn";

            if (m_dtTable_Select != null)
            {
                m_dtTable_Select.Dispose();
            }
            m_dtTable_Select = GVar.Db.GetDataTable(sSelect, true, false);
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, new string[] { "mkey" });

            dataGrid1_Select.ItemsSource = m_dtTable_Select;

            if (m_dtTable_Select.Rows.Count > 0)
            {
                // Grouping by comp_name_real is applied only when rows exist, and all groups start
                // expanded.
                dataGrid1_Select.Columns["comp_name_real"].GroupIndex = 0;
                dataGrid1_Select.ExpandAllGroups();
            }
            if (m_dtTable_Select.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }
    }
}
