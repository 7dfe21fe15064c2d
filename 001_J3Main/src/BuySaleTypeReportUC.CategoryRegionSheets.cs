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
        private void Refresh_Sheet6(string sWHERE)
        {
            string str;
            string str2 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            string str5 = string.Empty;
            string str6 = string.Empty;
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                str6 = str6 + "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                str6 = str6 + "(";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                str6 = str6 + "(";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                str6 = str6 + "(";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                str6 = str6 + "(";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                str6 = str6 + "(";
            }
            WaitDialog dialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            str3 = " FROM " + str6 + "((((((" + this.m_TableName_M + " AS s";
            str3 = str3 + " INNER JOIN " + this.m_TableName_D + " AS sd on (s.midx = sd.midx))";
            str3 = str3 + " INNER JOIN customers AS c on (s.ccode = c.code))";
            str3 = str3 + " INNER JOIN product_m AS p on (sd.pcode = p.code))";
            str3 = str3 + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
            str3 = str3 + " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
            if (!this.cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0)
                {
                    str3 = str3 + " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
                }
                else
                {
                    str3 = str3 + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
            }
            else
            {
                str3 = str3 + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
            }
            str3 = str3 + sWHERE;
            if (!this.chkGroup.IsChecked.GetValueOrDefault() && this.chkGroup.IsChecked.HasValue)
            {
                str5 = ", p.code, p.code1, p.code2, p.pce_bcode1, p.name, p.norm, p.unit";
            }
            if (this.cmbOrderBy6.SelectedIndex == 0)
            {
                str4 = " ORDER BY pc.name, pc.code";
            }
            else if (this.cmbOrderBy6.SelectedIndex == 1)
            {
                str4 = " ORDER BY pc.code, pc.code2";
            }
            str4 = str4 + str5;
            str2 = " SELECT pc.code AS prod_cate_code, pc.name as prod_cate_name" + str5 + ", pc.code2 as fullpath";
            if (this.chkGroup.IsChecked.GetValueOrDefault() && this.chkGroup.IsChecked.HasValue)
            {
                str2 = str2 + ", '전체' AS name";
            }
            str2 = str2 + ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
            if (!this.chkGroup.IsChecked.GetValueOrDefault() && this.chkGroup.IsChecked.HasValue)
            {
                str2 = str2 + ", pl.loadplace";
            }
            str2 = str2 + str3;
            if (!this.chkGroup.IsChecked.GetValueOrDefault() && this.chkGroup.IsChecked.HasValue)
            {
                str2 = (str2 + " GROUP BY pc.code, pc.name" + str5) + ", pc.code2";
                if (!this.chkGroup.IsChecked.GetValueOrDefault() && this.chkGroup.IsChecked.HasValue)
                {
                    str2 = str2 + ", pl.loadplace";
                }
            }
            else
            {
                str2 = str2 + " GROUP BY pc.code, pc.name, pc.code2";
            }
            str2 = str2 + str4;
            try
            {
                this.m_dtTable = GVar.Db.GetDataTable(str2, true, false);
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
            this.dataGrid6.ItemsSource = this.m_dtTable;
            if (this.m_dtTable.Rows.Count > 0)
            {
                str = "prod_cate_code";
                string[] strArray = new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" };
                if (!this.chkGroup.IsChecked.GetValueOrDefault() && this.chkGroup.IsChecked.HasValue)
                {
                    this.dataGrid6.AddSubTotalRowSingleIndicate(this.m_dtTable, str, strArray, "[소계]", "prod_cate_name");
                }
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        private void Refresh_Sheet7(string sWHERE)
        {
            string str;
            string[] strArray;
            string str2 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                str4 = str4 + "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                str4 = str4 + "(";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                str4 = str4 + "(";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                str4 = str4 + "(";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                str4 = str4 + "(";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                str4 = str4 + "(";
            }
            WaitDialog dialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            str3 = " FROM " + str4 + "((((((" + this.m_TableName_M + " AS s";
            str3 = str3 + " INNER JOIN " + this.m_TableName_D + " AS sd on (s.midx = sd.midx))";
            str3 = str3 + " INNER JOIN customers AS c on (s.ccode = c.code))";
            str3 = str3 + " INNER JOIN product_m AS p on (sd.pcode = p.code))";
            str3 = str3 + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
            str3 = str3 + " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
            if (!this.cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0)
                {
                    str3 = str3 + " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
                }
                else
                {
                    str3 = str3 + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
            }
            else
            {
                str3 = str3 + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
            }
            if (this.cmbCustomerCategory.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
            }
            if (this.cmbCustomerCategory2.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
            }
            if (this.cmbCustomerCategory3.SelectedIndex > 0)
            {
                str3 = str3 + " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
            }
            str3 = str3 + sWHERE;
            str2 = " SELECT pc.code as prod_cate_code, pc.name as prod_cate_name, p.code, p.code1, p.code2, p.pce_bcode1, p.name as prod_name, p.norm, p.unit, s.ccode, c.comp_alias, c.comp_name";
            str2 = str2 + ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
            str2 = str2 + str3;
            str2 = str2 + " GROUP BY pc.code, pc.name, p.code, p.code1, p.code2, p.pce_bcode1, p.name, p.norm, p.unit, s.ccode, c.comp_alias, c.comp_name";
            str2 = str2 + " , pl.loadplace";
            if (this.cmbOrderBy7.SelectedIndex == 0)
            {
                str2 = str2 + " ORDER BY pc.name, pc.code";
            }
            else if (this.cmbOrderBy7.SelectedIndex == 1)
            {
                str2 = str2 + " ORDER BY pc.code";
            }
            str2 = str2 + ", p.code, c.comp_alias";
            try
            {
                this.m_dtTable = GVar.Db.GetDataTable(str2, true, false);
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
            this.dataGrid7.ItemsSource = this.m_dtTable;
            if (this.m_dtTable.Rows.Count > 0)
            {
                str = "prod_name";
                strArray = new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" };
                this.dataGrid7.AddSubTotalRowSingleIndicate(this.m_dtTable, str, strArray, "[상품계]", "prod_cate_name");
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        private void Refresh_Sheet8(string sWHERE)
        {
            string str3 = string.Empty;
            string str4 = string.Empty;
            string str5 = string.Empty;
            string str7 = string.Empty;
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                str7 = str7 + "(";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                str7 = str7 + "(";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                str7 = str7 + "(";
            }
            WaitDialog dialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");
            str4 = " FROM " + str7 + "(((((((((" + this.m_TableName_M + " AS s";
            str4 = str4 + " INNER JOIN " + this.m_TableName_D + " AS sd on (s.midx = sd.midx))";
            str4 = str4 + " INNER JOIN customers AS c on (s.ccode = c.code))";
            str4 = str4 + " INNER JOIN product_m AS p on (sd.pcode = p.code))";
            str4 = str4 + " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
            str4 = str4 + " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
            str4 = str4 + " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
            str4 = str4 + " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
            str4 = str4 + " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
            if (!this.cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty))
            {
                if (GMod.ConvertToInt(this.fbProduct.Code) <= 0)
                {
                    str4 = str4 + " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
                }
                else
                {
                    str4 = str4 + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
                }
            }
            else
            {
                str4 = str4 + " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
            }
            if (this.cmbProductGroup1.SelectedIndex > 0)
            {
                str4 = str4 + " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
            }
            if (this.cmbProductGroup2.SelectedIndex > 0)
            {
                str4 = str4 + " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
            }
            if (this.cmbProductMaker.SelectedIndex > 0)
            {
                str4 = str4 + " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
            }
            str4 = str4 + sWHERE;
            if (this.cmbOrderBy8.SelectedIndex == 0)
            {
                str5 = " ORDER BY cc1.name, cc2.name, cc3.name";
            }
            else
            {
                str5 = " ORDER BY cc1.code, cc2.code, cc3.code";
            }
            str3 = " SELECT cc1.code as code1, cc2.code as code2, cc3.code as code3, cc1.name as group_name1, cc2.name as group_name2, cc3.name as group_name3";
            str3 = str3 + ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
            str3 = str3 + str4;
            str3 = str3 + " GROUP BY cc1.code, cc2.code, cc3.code, cc1.name, cc2.name, cc3.name";
            str3 = str3 + str5;
            try
            {
                this.m_dtTable = GVar.Db.GetDataTable(str3, false, false);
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
            this.dataGrid8.ItemsSource = this.m_dtTable;
            if (this.m_dtTable.Rows.Count > 0)
            {
                dialog.Close();
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(this.btnQuery);
        }
    }
}
