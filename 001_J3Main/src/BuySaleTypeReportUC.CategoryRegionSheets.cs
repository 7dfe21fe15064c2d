/*
 * Runs grouped sales summaries by product category and by customer category, and binds each result
 * to its own grid. Each Refresh_SheetN builds a FROM clause of nested joins over the master and
 * detail tables named by m_TableName_M and m_TableName_D. The number of opening parentheses is
 * fixed in advance from the filter combos that are set. It then appends the caller's WHERE text
 * and groups, summing quantity, discount, VAT, supply and total amounts into the shared m_dtTable
 * field. The sum columns are renamed to plain names before binding, and a wait dialog stays open
 * while each query runs.
 */
namespace J3Main
{
    using DevExpress.XtraPrinting;
    using DevExpress.XtraReports.UI;
    using J3Main.Modules;
    using J3Main.Properties;
    using MjLib;
    using MjWpfControls;
    using MjWpfForms;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class BuySaleTypeReportUC : MdiChildCommon
    {
        /// <summary>
        /// Sums sales per product category into dataGrid6, or per product within each category when
        /// chkGroup is unchecked. sWHERE goes straight after the joins, so it must be a complete
        /// clause or empty, and it may only use aliases that this FROM defines.
        /// </summary>
        private void Refresh_Sheet6(string sWHERE)
        {
            string sGroupField;
            string sQry = string.Empty;
            string sFrom = string.Empty;
            string sOrder = string.Empty;
            string sProductFields = string.Empty;
            string sBrackets = string.Empty;
            // Adds one "(" for each optional join that is appended later. Each of those joins ends
            // with ")", so the parentheses balance. For example, with product group 1 and maker
            // selected this gives "((", and the pc2 and pm joins each close one of them.
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            // Every exit below closes this dialog: the catch block, the zero-row branch and the
            // branch with rows.
            WaitDialog dialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            // Six ")" close the six fixed "(": one each from the sd, c, p, pd and pc joins and one
            // from the load place join. Each join therefore wraps the joins before it.
            sFrom = " FROM " + sBrackets + "((((((" + this.m_TableName_M + " AS s";
            sFrom = sFrom + " INNER JOIN " + this.m_TableName_D + " AS sd on (s.midx = sd.midx))";
            sFrom = sFrom + " INNER JOIN customers AS c on (s.ccode = c.code))";
            sFrom = sFrom + " INNER JOIN product_m AS p on (sd.pcode = p.code))";
            // The office code is concatenated into the join, so only product_d rows for the
            // logged-in user's office match. Because the join is inner, sales of products with no
            // such row are dropped.
            sFrom = sFrom + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sFrom = sFrom + " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
            // If a load place is typed and no product is picked (its code converts to 0 or less),
            // the raw product_loadplace table is joined, so a product with several load places
            // gives one row per load place. Otherwise a subquery reduces load places to one row
            // per office and product, using MIN(loadplace).
            if (!this.cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0)
                {
                    sFrom = sFrom + " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
                }
                else
                {
                    sFrom = sFrom + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
            }
            else
            {
                sFrom = sFrom + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
            }
            // These joins are added only when the matching combo is past index 0. The aliases pc2,
            // pc3, pm, cc1, cc2 and cc3 therefore exist for sWHERE only in those cases. As inner
            // joins, they also drop sales that have no matching category or maker row.
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
            }
            sFrom = sFrom + sWHERE;
            // IsChecked is a nullable bool. Comparing it with false sends a null state down the
            // same path as checked, except that the '전체' column below is added only when it is
            // true.
            if (this.chkGroup.IsChecked == false)
            {
                sProductFields = ", p.code, p.code1, p.code2, p.pce_bcode1, p.name, p.norm, p.unit";
            }
            // sProductFields begins with a comma, so the product fields follow the category keys
            // in the ordering. For example, index 0 in detail mode gives " ORDER BY pc.name,
            // pc.code, p.code, p.code1, ...".
            if (this.cmbOrderBy6.SelectedIndex == 0)
            {
                sOrder = " ORDER BY pc.name, pc.code";
            }
            else if (this.cmbOrderBy6.SelectedIndex == 1)
            {
                sOrder = " ORDER BY pc.code, pc.code2";
            }
            sOrder = sOrder + sProductFields;
            // Every selected column that is not a SUM also appears in the GROUP BY built below.
            // For that reason the product fields, pc.code2 and pl.loadplace are added to both
            // clauses under the same chkGroup tests.
            sQry = " SELECT pc.code AS prod_cate_code, pc.name as prod_cate_name" + sProductFields + ", pc.code2 as fullpath";
            if (this.chkGroup.IsChecked == true)
            {
                // In grouped mode no product name is selected, so this literal fills the name
                // column.
                sQry = sQry + ", '전체' AS name";
            }
            sQry = sQry + ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
            if (this.chkGroup.IsChecked == false)
            {
                sQry = sQry + ", pl.loadplace";
            }
            sQry = sQry + sFrom;
            if (this.chkGroup.IsChecked == false)
            {
                sQry = sQry + " GROUP BY pc.code, pc.name" + sProductFields + ", pc.code2";
                if (this.chkGroup.IsChecked == false)
                {
                    sQry = sQry + ", pl.loadplace";
                }
            }
            else
            {
                // Grouped mode returns one row per category.
                sQry = sQry + " GROUP BY pc.code, pc.name, pc.code2";
            }
            sQry = sQry + sOrder;
            try
            {
                // Renaming the SUM aliases lets the grid columns and the subtotal field list below
                // use the same plain names as the detail columns.
                this.m_dtTable = GVar.Db.GetDataTable(sQry, true, false);
                this.m_dtTable.Columns["sum_qty"].ColumnName = "qty";
                this.m_dtTable.Columns["sum_dc"].ColumnName = "dc";
                this.m_dtTable.Columns["sum_vat"].ColumnName = "vat";
                this.m_dtTable.Columns["sum_sup_amt"].ColumnName = "sup_amt";
                this.m_dtTable.Columns["sum_tot_amt"].ColumnName = "tot_amt";
            }
            catch (Exception exception)
            {
                dialog.Close();
                GMod.ExceptionCommon(exception, true, "");
                return;
            }
            // An empty result is still bound below, so the grid no longer shows the previous
            // query's rows.
            if (this.m_dtTable.Rows.Count == 0)
            {
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }
            this.dataGrid6.ItemsSource = this.m_dtTable;
            if (this.m_dtTable.Rows.Count > 0)
            {
                sGroupField = "prod_cate_code";
                string[] sumFields = new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" };
                if (this.chkGroup.IsChecked == false)
                {
                    // Subtotal rows are added only in detail mode. They are keyed on
                    // prod_cate_code over the five renamed sum columns, with "[소계]" and
                    // prod_cate_name as the other arguments. Grouped mode already has one row per
                    // category.
                    this.dataGrid6.AddSubTotalRowSingleIndicate(this.m_dtTable, sGroupField, sumFields, "[소계]", "prod_cate_name");
                }
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        /// <summary>
        /// Sums sales per category, product and customer into dataGrid7. It counts brackets and
        /// joins load places the same way as sheet 6, but always returns detail rows and has no
        /// grouped mode.
        /// </summary>
        private void Refresh_Sheet7(string sWHERE)
        {
            string sGroupField;
            string[] sumFields;
            string sQry = string.Empty;
            string sFrom = string.Empty;
            string sBrackets = string.Empty;
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            // The dialog is closed on the exception path, on the zero-row path and after subtotals
            // are added.
            WaitDialog dialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            sFrom = " FROM " + sBrackets + "((((((" + this.m_TableName_M + " AS s";
            sFrom = sFrom + " INNER JOIN " + this.m_TableName_D + " AS sd on (s.midx = sd.midx))";
            sFrom = sFrom + " INNER JOIN customers AS c on (s.ccode = c.code))";
            sFrom = sFrom + " INNER JOIN product_m AS p on (sd.pcode = p.code))";
            sFrom = sFrom + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sFrom = sFrom + " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
            if (!this.cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0)
                {
                    sFrom = sFrom + " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
                }
                else
                {
                    sFrom = sFrom + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
            }
            else
            {
                sFrom = sFrom + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
            }
            sFrom = sFrom + sWHERE;
            // The customer columns come from s.ccode and the joined customers row, so each product
            // is split further by customer.
            sQry = " SELECT pc.code as prod_cate_code, pc.name as prod_cate_name, p.code, p.code1, p.code2, p.pce_bcode1, p.name as prod_name, p.norm, p.unit, s.ccode, c.comp_alias, c.comp_name";
            sQry = sQry + ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
            sQry = sQry + sFrom;
            // pl.loadplace is grouped but not selected. A product and customer pair can therefore
            // come back as several rows that differ only in load place.
            sQry = sQry + " GROUP BY pc.code, pc.name, p.code, p.code1, p.code2, p.pce_bcode1, p.name, p.norm, p.unit, s.ccode, c.comp_alias, c.comp_name";
            sQry = sQry + " , pl.loadplace";
            // Both orderings end with product code and customer alias, which are appended after
            // this branch.
            if (this.cmbOrderBy7.SelectedIndex == 0)
            {
                sQry = sQry + " ORDER BY pc.name, pc.code";
            }
            else if (this.cmbOrderBy7.SelectedIndex == 1)
            {
                sQry = sQry + " ORDER BY pc.code";
            }
            sQry = sQry + ", p.code, c.comp_alias";
            try
            {
                this.m_dtTable = GVar.Db.GetDataTable(sQry, true, false);
                this.m_dtTable.Columns["sum_qty"].ColumnName = "qty";
                this.m_dtTable.Columns["sum_dc"].ColumnName = "dc";
                this.m_dtTable.Columns["sum_vat"].ColumnName = "vat";
                this.m_dtTable.Columns["sum_sup_amt"].ColumnName = "sup_amt";
                this.m_dtTable.Columns["sum_tot_amt"].ColumnName = "tot_amt";
            }
            catch (Exception exception)
            {
                dialog.Close();
                GMod.ExceptionCommon(exception, true, "");
                return;
            }
            // An empty table is still bound, which clears dataGrid7.
            if (this.m_dtTable.Rows.Count == 0)
            {
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }
            this.dataGrid7.ItemsSource = this.m_dtTable;
            if (this.m_dtTable.Rows.Count > 0)
            {
                // Subtotals are keyed on prod_name and labelled "[상품계]", so each product gets a
                // total across its customers.
                sGroupField = "prod_name";
                sumFields = new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" };
                this.dataGrid7.AddSubTotalRowSingleIndicate(this.m_dtTable, sGroupField, sumFields, "[상품계]", "prod_cate_name");
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        /// <summary>
        /// Sums sales by the three customer category levels into dataGrid8. Only the product
        /// filters add counted brackets, because the three customer category tables are always
        /// joined here.
        /// </summary>
        private void Refresh_Sheet8(string sWHERE)
        {
            string sQry = string.Empty;
            string sFrom = string.Empty;
            string sOrder = string.Empty;
            string sBrackets = string.Empty;
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                sBrackets = sBrackets + "(";
            }
            WaitDialog dialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            // Nine ")" close the nine fixed "(": one each from the sd, c, p, pd, pc, cc1, cc2 and
            // cc3 joins and one from the load place join.
            sFrom = " FROM " + sBrackets + "(((((((((" + this.m_TableName_M + " AS s";
            sFrom = sFrom + " INNER JOIN " + this.m_TableName_D + " AS sd on (s.midx = sd.midx))";
            sFrom = sFrom + " INNER JOIN customers AS c on (s.ccode = c.code))";
            sFrom = sFrom + " INNER JOIN product_m AS p on (sd.pcode = p.code))";
            sFrom = sFrom + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sFrom = sFrom + " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
            // As inner joins, these keep only sales whose customer has matching rows at all three
            // category levels.
            sFrom = sFrom + " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
            sFrom = sFrom + " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
            sFrom = sFrom + " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
            if (!this.cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0)
                {
                    sFrom = sFrom + " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
                }
                else
                {
                    sFrom = sFrom + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
            }
            else
            {
                sFrom = sFrom + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                sFrom = sFrom + " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
            }
            sFrom = sFrom + sWHERE;
            // Any index other than 0, including -1 when nothing is selected, orders by the
            // category codes instead of the names.
            if (this.cmbOrderBy8.SelectedIndex == 0)
            {
                sOrder = " ORDER BY cc1.name, cc2.name, cc3.name";
            }
            else
            {
                sOrder = " ORDER BY cc1.code, cc2.code, cc3.code";
            }
            // The selected columns match the GROUP BY list exactly, so each row is the total for
            // one combination of the three category levels.
            sQry = " SELECT cc1.code as code1, cc2.code as code2, cc3.code as code3, cc1.name as group_name1, cc2.name as group_name2, cc3.name as group_name3";
            sQry = sQry + ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
            sQry = sQry + sFrom;
            sQry = sQry + " GROUP BY cc1.code, cc2.code, cc3.code, cc1.name, cc2.name, cc3.name";
            sQry = sQry + sOrder;
            try
            {
                this.m_dtTable = GVar.Db.GetDataTable(sQry, false, false);
                // Renaming to the same plain names as the other sheets keeps the sum columns under
                // consistent names.
                this.m_dtTable.Columns["sum_qty"].ColumnName = "qty";
                this.m_dtTable.Columns["sum_dc"].ColumnName = "dc";
                this.m_dtTable.Columns["sum_vat"].ColumnName = "vat";
                this.m_dtTable.Columns["sum_sup_amt"].ColumnName = "sup_amt";
                this.m_dtTable.Columns["sum_tot_amt"].ColumnName = "tot_amt";
            }
            catch (Exception exception)
            {
                dialog.Close();
                GMod.ExceptionCommon(exception, true, "");
                return;
            }
            if (this.m_dtTable.Rows.Count == 0)
            {
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }
            // No subtotal rows are added here, because each row is already a category total.
            this.dataGrid8.ItemsSource = this.m_dtTable;
            if (this.m_dtTable.Rows.Count > 0)
            {
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        /// <summary>
        /// Closes this child control through the base class.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Forwards the search box's query event as a click on btnQuery, so a search runs the same
        /// handler as the query button.
        /// </summary>
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(this.btnQuery);
        }
    }
}
