/*
 * Builds, runs and displays three summary reports over the deal master and detail tables named by
 * m_TableName_M and m_TableName_D. The first groups by product, the second by customer and the
 * third by employee. Each Refresh_SheetN takes a WHERE clause from its caller and assembles a FROM
 * clause of nested joins from the filter combos. It then picks SELECT, GROUP BY and ORDER BY text
 * from its sum-type combo, loads the result into the shared m_dtTable field (replacing any earlier
 * result) and binds it to its own grid. The wait dialog opened at the start is closed on every
 * exit path: error, no rows or success.
 */
using System.Globalization;
using MjWpfForms;

namespace J3Main {
  public partial class BuySaleTypeReportUC : MdiChildCommon {

    /// <summary>
    /// Fills dataGrid2 with sums per product. Depending on cmbSumType2 it can also split them by
    /// customer, day, month, unit price or price and day. sWHERE is pasted straight after the
    /// joins, so it must be a complete WHERE clause that uses the aliases defined here.
    /// </summary>
    void Refresh_Sheet2(string sWHERE) {
      string sQry = string.Empty;
      string sFrom = string.Empty;
      string sHaving = string.Empty;
      string sOrder = string.Empty;

      // The join syntax used here needs one extra opening parenthesis for every join, since each
      // join closes one. Each optional join added further down appends one ')', so these tests
      // must stay identical to the ones that add those joins. For example, with two combos
      // selected the FROM clause starts with "((" plus the fixed "((((((".
      string sBrackets = string.Empty;
      if (cmbProductGroup1.SelectedIndex > 0) sBrackets += "(";
      if (cmbProductGroup2.SelectedIndex > 0) sBrackets += "(";
      if (cmbProductMaker.SelectedIndex > 0)  sBrackets += "(";
      if (cmbCustomerCategory.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory2.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory3.SelectedIndex > 0) sBrackets += "(";

      // Shown before the query runs. Each branch below closes it itself, so a new early return
      // must also close it.
      WaitDialog waitDialog = new WaitDialog(Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

      // The six fixed parentheses pair with the six joins that are always present: sd, c, p, pd,
      // pc and pl.
      sFrom = " FROM " + sBrackets + "((((((" + m_TableName_M + " AS s";
      sFrom += " INNER JOIN " + m_TableName_D + " AS sd on (s.midx = sd.midx))";
      sFrom += " INNER JOIN customers AS c on (s.ccode = c.code))";

      sFrom += " INNER JOIN product_m AS p on (sd.pcode = p.code))";
      // The office code is pasted into the join, so only the logged-in office's product_d rows
      // take part. Because the join is INNER, products with no product_d row for that office drop
      // out entirely.
      sFrom += " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
      sFrom += " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";

      // A load place is typed and no single product is chosen in fbProduct (its code converts to 0
      // or less). In that case the raw product_loadplace table is joined, giving one row per
      // matching load-place row. Otherwise a grouped subquery yields at most one row per office
      // and product, with the smallest load place. Either way the join is LEFT, so products
      // without a load place are kept with a null loadplace.
      if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty) && GMod.ConvertToInt(fbProduct.Code) <= 0)
        sFrom += " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
      else
        sFrom += " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";

      // These joins exist only when the combo index is above 0. Any condition in sWHERE on pc2,
      // pc3 or pm therefore needs the same test. Being INNER joins, they also drop products whose
      // category or maker code has no matching row.
      if (cmbProductGroup1.SelectedIndex > 0) sFrom += " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
      if (cmbProductGroup2.SelectedIndex > 0) sFrom += " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
      if (cmbProductMaker.SelectedIndex > 0) sFrom += " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";

      if (cmbCustomerCategory.SelectedIndex > 0)  sFrom += " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
      if (cmbCustomerCategory2.SelectedIndex > 0) sFrom += " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
      if (cmbCustomerCategory3.SelectedIndex > 0) sFrom += " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";

      // The HAVING and ORDER BY text built below must come after this WHERE clause and the GROUP
      // BY, which is why sFrom is finished first.
      sFrom += sWHERE;

      // Filters the groups on their summed quantity. cmbAmount indexes 0 to 3 map to <, <=, > and
      // >=.
      if ((bool)chkDealAmt.IsChecked) {
        sHaving = " HAVING SUM(sd.qty)";
        string sOperator = string.Empty;

        switch (cmbAmount.SelectedIndex) {
          case 0: sOperator = " < "; break;
          case 1: sOperator = " <= "; break;
          case 2: sOperator = " > "; break;
          case 3: sOperator = " >= "; break;
        }
        decimal dDealQty;
        // A failed parse leaves dDealQty at 0, so text that cannot be read filters against zero.
        // The value is parsed in the user's culture but written with the invariant culture, so the
        // SQL always gets '.' as its decimal point. For example, "1,500" in a culture using ','
        // for thousands becomes "HAVING SUM(sd.qty) >= 1500".
        decimal.TryParse(txtDealQty.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out dDealQty);
        sHaving += sOperator + dDealQty.ToString(CultureInfo.InvariantCulture);
      }

      // Index 0 sorts by product name, spec and code. Any other index sorts by p.code1 first. Each
      // sum type below may append extra sort keys after these.
      if (cmbOrderBy2.SelectedIndex == 0)
        sOrder = " ORDER BY sd.pname, sd.pnorm, sd.pcode";
      else
        sOrder = " ORDER BY  p.code1, sd.pname, sd.pnorm";

      // Every mode selects the same five sums (aliased sum_*). Each also puts every plain selected
      // column into GROUP BY, as an aggregate query requires. Adding a column to a SELECT
      // therefore means adding it to that GROUP BY as well.
      switch (cmbSumType2.SelectedIndex) {
        case 0:
          sQry = " SELECT sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname as prod_name, sd.pnorm as norm, p.unit, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          // Splits the summed quantity into whole packs and leftover pieces, returning 0 for both
          // when packqty is 0. For example, qty 25 with packqty 12 gives FIX(25/12) = 2 boxes and
          // 25 MOD 12 = 1 piece.
          if (GVar.IsBoxUse)
            sQry += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";

          sQry += sFrom;
          // pl.loadplace is selected, so it is grouped too. With the raw load-place join, a
          // product with several load places yields one row per load place.
          sQry += " GROUP BY sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += sHaving;
          sQry += sOrder;
          break;
        case 1:
          sQry = " SELECT sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname as prod_name, sd.pnorm as norm, p.unit, s.ccode, c.comp_name, c.comp_alias, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          if (GVar.IsBoxUse)
            sQry += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";

          sQry += sFrom;
          sQry += " GROUP BY sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, s.ccode, c.comp_name, c.comp_alias, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += sHaving;
          // Within the chosen product order, rows are broken down by customer name, alias and
          // code.
          sQry += sOrder + ", c.comp_name, c.comp_alias, s.ccode";
          break;
        case 2:
        case 3:
          // Index 2 groups by the exact deal date. Index 3 groups by FORMAT(s.dealdate,
          // 'yyyy-mm'), so deals on the 3rd and the 15th of one month merge into one row. The
          // expression is aliased dealdate in both cases.
          string sDate = string.Empty;
          if (cmbSumType2.SelectedIndex == 2)
            sDate = ", s.dealdate";
          else
            sDate = ", FORMAT(s.dealdate, 'yyyy-mm')";

          sQry = " SELECT sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname as prod_name, sd.pnorm as norm, p.unit" + sDate + " as dealdate, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          if (GVar.IsBoxUse)
            sQry += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";

          sQry += sFrom;
          sQry += " GROUP BY sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          // sDate starts with ", ", so the same expression can be appended to the GROUP BY list.
          // The grouped expression must match the selected one exactly.
          sQry += sDate;
          sQry += sHaving;
          // Appended again so rows of one product are ordered by date or month.
          sQry += sOrder + sDate;
          break;
        case 4:
          sQry = " SELECT sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname as prod_name, sd.pnorm as norm, p.unit, sd.price, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          if (GVar.IsBoxUse)
            sQry += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";

          sQry += sFrom;
          sQry += " GROUP BY sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, sd.price, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += sHaving;
          sQry += sOrder + ", sd.price";
          break;
        case 5:
          sQry = " SELECT sd.pcode as code, p.code1, p.code2, p.pce_bcode1, sd.pname as prod_name, sd.pnorm as norm, p.unit, sd.price, s.dealdate, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          if (GVar.IsBoxUse)
            sQry += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";

          sQry += sFrom;
          sQry += " GROUP BY sd.pcode, p.code1, p.code2, p.pce_bcode1, sd.pname, sd.pnorm, p.unit, sd.price, s.dealdate, p.packqty, pic1, pic2, pic3, pic4, pic5, pic6";
          sQry += ", pl.loadplace";
          sQry += sHaving;
          sQry += sOrder + ", s.dealdate";
          break;
      }

      try {
        m_dtTable = GVar.Db.GetDataTable(sQry, useCommandBuilder: false, MessageOn: false);

        // The sums are renamed to the plain column names the grids and the subtotal helper use.
        // The names listed in sSumColumns must match these.
        m_dtTable.Columns["sum_qty"].ColumnName = "qty";
        m_dtTable.Columns["sum_dc"].ColumnName = "dc";
        m_dtTable.Columns["sum_vat"].ColumnName = "vat";
        m_dtTable.Columns["sum_sup_amt"].ColumnName = "sup_amt";
        m_dtTable.Columns["sum_tot_amt"].ColumnName = "tot_amt";
      } catch (System.Exception ex) {
        // Here the grid keeps whatever it showed before, because ItemsSource is not reassigned on
        // this path.
        waitDialog.Close();
        GMod.ExceptionCommon(ex);
        return;
      }

      // With no rows the dialog closes and a notice is shown, but the empty table is still bound
      // below, so the grid is cleared.
      if (m_dtTable.Rows.Count == 0) {
        waitDialog.Close();

        FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO);
      }
      dataGrid2.ItemsSource = m_dtTable;

      if (m_dtTable.Rows.Count > 0) {
        // Subtotal rows are added only for the broken-down modes (index above 0). Rows are grouped
        // on code1, and the "[소계]" label is written into the code1 column. The box columns appear
        // in the list only when GVar.IsBoxUse is set, which is exactly when the queries select
        // them.
        if (cmbSumType2.SelectedIndex > 0) {
          string sGroupColumn = "code1";
          string[] sSumColumns;
          if (GVar.IsBoxUse)
            sSumColumns = new string[] { "box_qty", "piece_qty", "qty", "sup_amt", "vat", "dc", "tot_amt" };
          else
            sSumColumns = new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" };

          dataGrid2.AddSubTotalRowSingleIndicate(m_dtTable, sGroupColumn, sSumColumns, "[소계]", "code1");
        }

        waitDialog.Close();
        FloatMsg.Show(J3Main.Properties.Resources.MSG_VIEW_SUCC);
      }
    }

    /// <summary>
    /// Fills dataGrid3 with sums per customer. Depending on cmbSumType3 it can also split them by
    /// product, day or month. The join chain and filters are built the same way as for the product
    /// report.
    /// </summary>
    void Refresh_Sheet3(string sWHERE) {
      string sQry = string.Empty;
      string sFrom = string.Empty;
      string sOrder = string.Empty;

      string sBrackets = string.Empty;
      if (cmbProductGroup1.SelectedIndex > 0) sBrackets += "(";
      if (cmbProductGroup2.SelectedIndex > 0) sBrackets += "(";
      if (cmbProductMaker.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory2.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory3.SelectedIndex > 0) sBrackets += "(";

      WaitDialog waitDialog = new WaitDialog(Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

      sFrom = " FROM " + sBrackets + "((((((" + m_TableName_M + " AS s";
      sFrom += " INNER JOIN " + m_TableName_D + " AS sd on (s.midx = sd.midx))";
      sFrom += " INNER JOIN customers AS c on (s.ccode = c.code))";

      sFrom += " INNER JOIN product_m AS p on (sd.pcode = p.code))";
      sFrom += " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
      sFrom += " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";

      if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty) && GMod.ConvertToInt(fbProduct.Code) <= 0)
        sFrom += " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
      else
        sFrom += " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";

      if (cmbProductGroup1.SelectedIndex > 0) sFrom += " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
      if (cmbProductGroup2.SelectedIndex > 0) sFrom += " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
      if (cmbProductMaker.SelectedIndex > 0)  sFrom += " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";

      if (cmbCustomerCategory.SelectedIndex > 0) sFrom += " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
      if (cmbCustomerCategory2.SelectedIndex > 0) sFrom += " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
      if (cmbCustomerCategory3.SelectedIndex > 0) sFrom += " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";

      sFrom += sWHERE;

      // Index 0 sorts by customer alias, name and code. Otherwise rows sort by customer code only.
      if (cmbOrderBy3.SelectedIndex == 0) sOrder = " ORDER BY c.comp_alias, c.comp_name, s.ccode";
      else sOrder = " ORDER BY s.ccode";

      switch (cmbSumType3.SelectedIndex) {
        case 0: 
          // The plain customer totals select no box columns. That is fine because subtotals are
          // never added for index 0.
          sQry =  " SELECT c.comp_alias, c.comp_name, c.comp_sn, s.ccode, c.code1";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
          sQry += sFrom;
          sQry += " GROUP BY c.comp_alias, c.comp_name, c.comp_sn, s.ccode, c.code1";
          sQry += sOrder;
          break;
        case 1:
          sQry = " SELECT c.comp_alias, c.comp_name, c.comp_sn, s.ccode, c.code1, sd.pcode as code, sd.pname as prod_name, sd.pnorm as norm, p.unit, p.packqty";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          if (GVar.IsBoxUse)
            sQry += ",IIF(p.packqty=0, 0, FIX(SUM(sd.qty)/p.packqty)) as box_qty, IIF(p.packqty = 0, 0, (SUM(sd.qty) MOD p.packqty)) as piece_qty";

          sQry += sFrom;
          // pl.loadplace is grouped but not selected. With the raw load-place join, one
          // customer–product pair can therefore appear once per load place.
          sQry += " GROUP BY c.comp_alias, c.comp_name, c.comp_sn, s.ccode, sd.pcode, sd.pname, sd.pnorm, p.unit, p.packqty, c.code1";
          sQry += " , pl.loadplace";
          sQry += sOrder + ", sd.pname, sd.pnorm, sd.pcode";
          break;
        case 2:
        case 3:
          string sDate = string.Empty;

          if (cmbSumType3.SelectedIndex == 2)
            sDate = ", s.dealdate";
          else
            sDate = ", FORMAT(s.dealdate, 'yyyy-mm')";

          sQry = " SELECT c.comp_alias, c.comp_name, c.comp_sn, s.ccode, c.code1" + sDate + " as dealdate";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";

          // Pack counts cannot be derived for per-date rows that mix products, so the box columns
          // are filled with constant zeros. They still have to exist when GVar.IsBoxUse is set,
          // because the subtotal list below names them.
          if (GVar.IsBoxUse)
            sQry += ", 0 as box_qty, 0 as piece_qty";

          sQry += sFrom;
          sQry += " GROUP BY c.comp_alias, c.comp_name, c.comp_sn, s.ccode, c.code1" + sDate;
          sQry += sOrder + sDate;
          break;
      }

      try {
        m_dtTable = GVar.Db.GetDataTable(sQry, useCommandBuilder: false, MessageOn: false);

        m_dtTable.Columns["sum_qty"].ColumnName = "qty";
        m_dtTable.Columns["sum_dc"].ColumnName = "dc";
        m_dtTable.Columns["sum_vat"].ColumnName = "vat";
        m_dtTable.Columns["sum_sup_amt"].ColumnName = "sup_amt";
        m_dtTable.Columns["sum_tot_amt"].ColumnName = "tot_amt";
      } catch (System.Exception ex) {
        waitDialog.Close();
        GMod.ExceptionCommon(ex);
        return;
      }

      if (m_dtTable.Rows.Count == 0) {
        waitDialog.Close();
        FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO);
      }
      dataGrid3.ItemsSource = m_dtTable;

      if (m_dtTable.Rows.Count > 0) {
        // Groups on the customer's code1 column, and the "[소계]" label goes into comp_name. Only
        // modes 1 to 3 get subtotal rows.
        string sGroupColumn = "code1";
        string[] sSumColumns;
        if (GVar.IsBoxUse)
          sSumColumns = new string[] { "box_qty", "piece_qty", "qty", "sup_amt", "vat", "dc", "tot_amt" };
        else
          sSumColumns = new string[] { "qty", "sup_amt", "vat", "dc", "tot_amt" };

        if (cmbSumType3.SelectedIndex > 0)
          dataGrid3.AddSubTotalRowSingleIndicate(m_dtTable, sGroupColumn, sSumColumns, "[소계]", "comp_name");

        waitDialog.Close();
        FloatMsg.Show(J3Main.Properties.Resources.MSG_VIEW_SUCC);
      }
    }

    /// <summary>
    /// Fills dataGrid4 with sums per employee. Depending on cmbSumType4 it can also split them by
    /// customer, product, day, month, or customer and product. No subtotal rows are added.
    /// </summary>
    void Refresh_Sheet4(string sWHERE) {
      string sQry = string.Empty;
      string sFrom = string.Empty;
      string sOrder = string.Empty;

      string sBrackets = string.Empty;
      if (cmbProductGroup1.SelectedIndex > 0) sBrackets += "(";
      if (cmbProductGroup2.SelectedIndex > 0) sBrackets += "(";
      if (cmbProductMaker.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory2.SelectedIndex > 0) sBrackets += "(";
      if (cmbCustomerCategory3.SelectedIndex > 0) sBrackets += "(";

      WaitDialog waitDialog = new WaitDialog(Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

      string sCodeColumn = string.Empty;
      // Index 0 assigns each deal to the employee stored on the customer. Any other index uses the
      // employee stored on the detail line. The chosen column is used for the join, the output,
      // the grouping and the sort.
      if (CmbUserType.SelectedIndex == 0)
        sCodeColumn = "c.charge_code";
      else
        sCodeColumn = "sd.charge_code";

      // Seven fixed parentheses here, one more than the other reports, to pair with the extra
      // employees join.
      sFrom = " FROM " + sBrackets + "(((((((" + m_TableName_M + " AS s";
      sFrom += " INNER JOIN " + m_TableName_D + " AS sd on (s.midx = sd.midx))";
      sFrom += " INNER JOIN customers AS c on (s.ccode = c.code))";

      sFrom += " INNER JOIN product_m AS p on (sd.pcode = p.code))";
      sFrom += " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
      sFrom += " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";

      // An INNER join, so lines whose charge code matches no employee are left out of every total.
      sFrom += " INNER JOIN employees AS u on (" + sCodeColumn + " = u.code))";

      if (!cmbLoadPlace.Text.ToString().Trim().Equals(string.Empty) && GMod.ConvertToInt(fbProduct.Code) <= 0)
        sFrom += " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";
      else
        sFrom += " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";

      if (cmbProductGroup1.SelectedIndex > 0) sFrom += " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
      if (cmbProductGroup2.SelectedIndex > 0) sFrom += " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
      if (cmbProductMaker.SelectedIndex > 0)  sFrom += " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";

      if (cmbCustomerCategory.SelectedIndex > 0) sFrom += " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
      if (cmbCustomerCategory2.SelectedIndex > 0) sFrom += " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
      if (cmbCustomerCategory3.SelectedIndex > 0) sFrom += " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";

      sFrom += sWHERE;

      // This adds a condition with AND, so it relies on sWHERE already holding a WHERE clause.
      // Customers with tradestop_yn set are excluded only when no specific customer is chosen and
      // the checkbox is ticked.
      if (fbCustomersBuy.Code == string.Empty)  // 거래처
        if ((bool)chkTradeStop.IsChecked)
          sFrom += " AND c.tradestop_yn = 0";

      sOrder = " ORDER BY u.name, " + sCodeColumn;

      switch (cmbSumType4.SelectedIndex) {
        case 0:
          // Modes without a customer breakdown fill comp_alias and comp_name with a fixed label,
          // so the grid's customer columns always have a value.
          sQry = " SELECT u.name as charge_name, " + sCodeColumn + " as charge_code, '전체' as comp_alias, '전체' as comp_name";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
          sQry += sFrom;
          sQry += " GROUP BY u.name, " + sCodeColumn;
          sQry += sOrder;
          break;
        case 1:
          sQry = " SELECT u.name as charge_name, " + sCodeColumn + " as charge_code, c.comp_alias, c.comp_name, s.ccode";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
          sQry += sFrom;
          sQry += " GROUP BY u.name, " + sCodeColumn + ", c.comp_alias, c.comp_name, s.ccode";
          sQry += sOrder + ", c.comp_alias, c.comp_name, s.ccode";
          break;
        case 2:
          sQry = " SELECT u.name as charge_name, " + sCodeColumn + " as charge_code, sd.pcode as code, sd.pname as prod_name, sd.pnorm as norm, p.unit, '전체' as comp_alias, '전체' as comp_name";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
          sQry += sFrom;
          sQry += " GROUP BY u.name, " + sCodeColumn + ", sd.pcode, sd.pname, sd.pnorm, p.unit";
          // Grouped but not selected, so with the raw load-place join a product can repeat once
          // per load place.
          sQry += ", pl.loadplace";
          sQry += sOrder + ", sd.pname, sd.pnorm, sd.pcode";
          break;
        case 3:
        case 4:
          string sDate = string.Empty;

          if (cmbSumType4.SelectedIndex == 3)
            sDate = ", s.dealdate";
          else
            sDate = ", FORMAT(s.dealdate, 'yyyy-mm')";

          sQry = " SELECT u.name as charge_name, " + sCodeColumn + " as charge_code" + sDate + " as dealdate, '전체' as comp_alias, '전체' as comp_name";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
          sQry += sFrom;
          // As in the other reports, sDate begins with ", " and is appended unchanged to both the
          // grouping and the sort lists.
          sQry += " GROUP BY u.name, " + sCodeColumn + sDate;
          sQry += sOrder + sDate;
          break;
        case 5:
          sQry = " SELECT u.name as charge_name, " + sCodeColumn + " as charge_code, c.comp_alias, c.comp_name, s.ccode, sd.pcode as code, sd.pname as prod_name, sd.pnorm as norm, p.unit";
          sQry += ", SUM(sd.qty) AS sum_qty, SUM(sd.dc) AS sum_dc, SUM(sd.vat) AS sum_vat, SUM(sup_amt) AS sum_sup_amt, SUM(tot_amt) AS sum_tot_amt";
          sQry += sFrom;
          sQry += " GROUP BY u.name, " + sCodeColumn + ", c.comp_alias, c.comp_name, s.ccode, sd.pcode, sd.pname, sd.pnorm, p.unit";
          sQry += ", pl.loadplace";
          sQry += sOrder + ", c.comp_alias, c.comp_name, s.ccode";
          break;
      }

      try {
        m_dtTable = GVar.Db.GetDataTable(sQry, useCommandBuilder: true, MessageOn: false);

        m_dtTable.Columns["sum_qty"].ColumnName = "qty";
        m_dtTable.Columns["sum_dc"].ColumnName = "dc";
        m_dtTable.Columns["sum_vat"].ColumnName = "vat";
        m_dtTable.Columns["sum_sup_amt"].ColumnName = "sup_amt";
        m_dtTable.Columns["sum_tot_amt"].ColumnName = "tot_amt";
      } catch (System.Exception ex) {
        waitDialog.Close();
        GMod.ExceptionCommon(ex);
        return;
      }

      if (m_dtTable.Rows.Count == 0) {
        waitDialog.Close();
        FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO);
      }
      dataGrid4.ItemsSource = m_dtTable;

      // Unlike the other two reports, no subtotal rows are inserted here. The dialog is simply
      // closed and the success notice shown.
      if (m_dtTable.Rows.Count > 0) {
        waitDialog.Close();
        FloatMsg.Show(J3Main.Properties.Resources.MSG_VIEW_SUCC);
      }
    }
  }
}
