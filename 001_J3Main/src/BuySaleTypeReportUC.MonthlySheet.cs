/*
 * Builds and shows a monthly cross-tab report in dataGrid5. Refresh_Sheet5 assembles a nested-join
 * SQL query from the combo box choices and the caller's WHERE text. It runs the query into
 * m_dtTable, then hands the rows to one of four MakeNewTableWithBinding methods, picked by
 * cmbSumType5. Each builder turns the per-month rows into one table row per key, with one Date_
 * column for every month between the two picked dates, and adds matching grid columns as it goes.
 * DeleteMonthColumn runs first so month columns from an earlier query are dropped, and
 * GetDiffMonthCnt supplies the month count the builders share.
 */
using MjWpfForms;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace J3Main
{
  public partial class BuySaleTypeReportUC : MdiChildCommon
	{
    /// <summary>
    ///   주어 진 조건에 맞는 경우 DataGrid에 조회하는 기능을 수행한다.
    /// </summary>
    /// <param name="sWHERE">조회 위한 조건 구문을 가진 문자열</param>
    private void Refresh_Sheet5(string sWHERE)
    {
      string sSQL     = String.Empty;
      string sFROM    = String.Empty;
      string sSumVal  = String.Empty;
      string sJoin    = String.Empty;
      string sChargeCode = String.Empty;
      
      #region INNER JOIN 옵션 설정 (품목/거래처/담당자/제조사/카테고리)
      // Each optional join appended later ends with one extra closing parenthesis, so one opening
      // parenthesis is prepended here per chosen filter to keep them balanced. Only a selection
      // above index 0 adds a join.
      if(cmbProductGroup1.SelectedIndex       > 0) sJoin += "(";
      if(cmbProductGroup2.SelectedIndex       > 0) sJoin += "(";
      if(cmbProductMaker.SelectedIndex        > 0) sJoin += "(";
      if(cmbCustomerCategory.SelectedIndex    > 0) sJoin += "(";
      if(cmbCustomerCategory2.SelectedIndex   > 0) sJoin += "(";
      if(cmbCustomerCategory3.SelectedIndex   > 0) sJoin += "(";
      #endregion

      // The dialog is closed on the error path, on the empty-result path and after the grid is
      // filled.
      WaitDialog waitDialog = new WaitDialog(this.Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

      // All label columns start hidden; each builder makes visible only the ones it fills, such as
      // charge_name for the per-person sum.
      dataGrid5.Columns["cate_remarks"].Visible = false;
      dataGrid5.Columns["charge_name"].Visible = false;
      dataGrid5.Columns["comp_name"].Visible = false;
      dataGrid5.Columns["prod_name"].Visible = false;
      dataGrid5.Columns["norm"].Visible = false;
      
      #region 담당자기준 선택에 따라 (인터넷/담당자)에 따른 상이한 INNERJOIN 설정
      // Index 0 credits sales to the customer's assigned person (c.charge_code); any other index
      // uses the person on each detail line (sd.charge_code). The same expression is reused in the
      // employees join and in the per-person SELECT, GROUP BY and ORDER BY.
      if (CmbUserType.SelectedIndex == 0)
      {
        sChargeCode = "c.charge_code";
      }
      else
      {
        sChargeCode = "sd.charge_code";
      }
      #endregion


      #region SELECT 문 생성하기
      // The seven opening parentheses match the seven fixed joins that follow: six inner joins and
      // the load place left join, each closing one level. pd is limited to the login user's
      // office, so each product line joins at most its own office's row.
      sFROM = " FROM " + sJoin + "(((((((" + m_TableName_M + " AS s";
      sFROM += " INNER JOIN " + m_TableName_D + " AS sd on (s.midx = sd.midx))";
      sFROM += " INNER JOIN customers AS c on (s.ccode = c.code))";
      sFROM += " INNER JOIN product_m AS p on (sd.pcode = p.code))";
      sFROM += " INNER JOIN product_d AS pd on (p.code = pd.pcode AND pd.ocode = " + GVar.LoginUser.OfficeCode + "))";
      sFROM += " INNER JOIN product_category AS pc on (p.prod_cate_code = pc.code))";
      sFROM += " INNER JOIN employees AS u on (" + sChargeCode + " = u.code))";

      // The raw load place table is joined only when a load place is entered and no product code
      // above zero is chosen. Otherwise the grouped subquery keeps one row per office and product,
      // so detail lines are not repeated once per load place. A product code that is not a number
      // counts as none.
      if (!cmbLoadPlace.Text.ToString().Trim().Equals(String.Empty) && !(GMod.ConvertToInt(fbProduct.Code) > 0))
      {
        sFROM += " LEFT JOIN product_loadplace AS pl ON (pd.pcode = pl.pcode AND pd.ocode = pl.ocode))";

      }
      else
      {
        // Grouped by office and product, the subquery gives at most one row per pair, taking the
        // smallest scode and loadplace.
        sFROM += " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace FROM product_loadplace GROUP BY ocode, pcode) AS pl ON pd.pcode = pl.pcode AND pd.ocode = pl.ocode)";
      }


      // These filter joins are inner, so once a filter is chosen, rows whose product or customer
      // has no matching category or maker row drop out.
      if (cmbProductGroup1.SelectedIndex > 0)
      {
        sFROM += " INNER JOIN product_category2 AS pc2 on (p.prod_cate_code2 = pc2.code))";
      }

      if (cmbProductGroup2.SelectedIndex > 0)
      {
        sFROM += " INNER JOIN product_category3 AS pc3 on (p.prod_cate_code3 = pc3.code))";
      }

      if (cmbProductMaker.SelectedIndex > 0)
      {
        sFROM += " INNER JOIN product_maker AS pm on (p.maker_code = pm.code))";
      }

      if (cmbCustomerCategory.SelectedIndex > 0)
      {
        sFROM += " INNER JOIN customer_category AS cc1 on (c.cust_cate_code = cc1.code))";
      }

      if (cmbCustomerCategory2.SelectedIndex > 0)
      {
        sFROM += " INNER JOIN customer_category2 AS cc2 on (c.cust_cate2_code = cc2.code))";
      }

      if (cmbCustomerCategory3.SelectedIndex > 0)
      {
        sFROM += " INNER JOIN customer_category3 AS cc3 on (c.cust_cate3_code = cc3.code))";
      }
      #endregion
    
      // sWHERE is appended as given after the last join, so any alias above can appear in it, but
      // the optional ones only when their filter is chosen.
      sFROM += sWHERE;

      // Forces the price option when neither radio is set, so sSumVal is never left empty.
      if (radioPrice.IsChecked == false && radioQty.IsChecked == false)
        radioPrice.IsChecked = true;

      if (radioPrice.IsChecked == true)
      {
        // Price sums exclude VAT unless chkIncVat is checked: a line with tot_amt 11000 and vat
        // 1000 then adds 10000.
        if (chkIncVat.IsChecked == false)
        {
          sSumVal = "sd.tot_amt - sd.vat";
        }
        else
        {
          sSumVal = "sd.tot_amt";
        }
      }
      else if (radioQty.IsChecked == true)
        sSumVal = "sd.qty";


      #region SELECT 문 생성하기
      // Every case groups by month, returned as year-month dealdate text, which the builders
      // compare with their month column headers. tot_amt is selected as 0 and filled in later from
      // sumval.
      switch (cmbSumType5.SelectedIndex)
      {
        #region 기준별합계 (Case 0)
        case 0:
          // The total-only query gives one row per month, carrying the literal label 합계 in
          // cate_remarks.
          sSQL = " SELECT '' AS a, '' AS b, '' AS c, '합계' AS cate_remarks";
                    sSQL += ", FORMAT(s.dealdate, 'yyyy-mm') AS dealdate, 0 as tot_amt";
                    sSQL += ", SUM(" + sSumVal + ") AS sumval";
              sSQL += sFROM;
              sSQL += " GROUP BY FORMAT(s.dealdate, 'yyyy-mm')";
              sSQL += " ORDER BY FORMAT(s.dealdate, 'yyyy-mm')";
          break;
        #endregion

        #region 담당자별합계 (Case 1)
        case 1:
          sSQL = " SELECT "+ sChargeCode +", u.name as charge_name, 0 as tot_amt, FORMAT(s.dealdate, 'yyyy-mm') AS dealdate";
                    sSQL += ", SUM(" + sSumVal + ") AS sumval";
              sSQL += sFROM;
              sSQL += " GROUP BY u.name, " + sChargeCode + ", FORMAT(s.dealdate, 'yyyy-mm')";
              // Order index 0 sorts by name first, otherwise by code. In both orders all months of
              // one person stay adjacent, which the builder's change-of-code check relies on.
              if (cmbOrderBy5.SelectedIndex == 0)
                sSQL += " ORDER BY u.name, " + sChargeCode + ", FORMAT(s.dealdate, 'yyyy-mm')";
              else
                sSQL += " ORDER BY " + sChargeCode + ", FORMAT(s.dealdate, 'yyyy-mm')";
          break;
        #endregion

        #region 거래처별합계 (Case 2)
        case 2:
          sSQL = " SELECT s.ccode, c.code1, c.comp_alias, 0 as tot_amt, FORMAT(s.dealdate, 'yyyy-mm') AS dealdate";
          sSQL += ", SUM(" + sSumVal + ") AS sumval";
          sSQL += sFROM;
          sSQL += " GROUP BY c.comp_alias, s.ccode, FORMAT(s.dealdate, 'yyyy-mm'), c.code1";
          if (cmbOrderBy5.SelectedIndex == 0)
            sSQL += " ORDER BY c.comp_alias, s.ccode, FORMAT(s.dealdate, 'yyyy-mm')";
          else
            sSQL += " ORDER BY s.ccode, FORMAT(s.dealdate, 'yyyy-mm')";

          break;
        #endregion

        #region 품목별합계 (Case 3)
        case 3:
          sSQL = " SELECT sd.pcode as code, p.code1, sd.pname as prod_name, sd.pnorm as norm, 0 as tot_amt";
                    sSQL += ", FORMAT(s.dealdate, 'yyyy-mm') AS dealdate";
                    sSQL += ", SUM(" + sSumVal + ") AS sumval";
              sSQL += sFROM;
              sSQL += " GROUP BY sd.pcode, sd.pname, sd.pnorm, FORMAT(s.dealdate, 'yyyy-mm'), p.code1";
              sSQL += ", pl.loadplace";
              if (cmbOrderBy5.SelectedIndex == 0)
                sSQL += " ORDER BY sd.pname, sd.pnorm, p.code1, sd.pcode, FORMAT(s.dealdate, 'yyyy-mm')";
              else
                sSQL += " ORDER BY p.code1, sd.pcode, sd.pname, sd.pnorm, FORMAT(s.dealdate, 'yyyy-mm')";

          break;
        #endregion
        default:
          break;
      }
      #endregion


      #region 예외처리 클래스래 처리하기
      try
      {
        // m_dtTable keeps the raw monthly rows. On a query failure the dialog is closed, the error
        // goes to GMod.ExceptionCommon, and the grid keeps what it showed.
        m_dtTable = GVar.Db.GetDataTable(sSQL);
      }
      catch (Exception ex)
      {
        waitDialog.Close();
        GMod.ExceptionCommon(ex);
        return;
      }

      // With no rows only a message is shown; the block below is skipped, so the grid keeps its
      // previous contents.
      if (m_dtTable.Rows.Count == 0)
      {
        waitDialog.Close();

        FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
      }
      #endregion


      #region 자료행시 조회처리
      if (m_dtTable.Rows.Count > 0)
      {
        // Old month columns and summaries must go before a builder adds this run's columns, or a
        // repeated query would add a second set.
        DeleteMonthColumn();

        DataTable dtChange = null;
        // The builder is chosen by the same cmbSumType5 index that shaped the SQL, so each one
        // reads the column names its case selected.
        switch (cmbSumType5.SelectedIndex)
        {
          case 0:
            dtChange = MakeNewTableWithBinding1(m_dtTable);
            break;
          case 1:
            dtChange = MakeNewTableWithBinding2(m_dtTable);
            break;
          case 2:
            dtChange = MakeNewTableWithBinding3(m_dtTable);
            break;
          case 3:
            dtChange = MakeNewTableWithBinding4(m_dtTable);
            break;
          default:
            break;
        }
        dataGrid5.ItemsSource = dtChange;

        // Gathers the field names of the month columns, which are the only ones containing Date_.
        string[] fieldNames = null;
        if (cmbSumType5.SelectedIndex == 3)
          fieldNames = new string[dtChange.Columns.Count - 4];
        else
          fieldNames = new string[dtChange.Columns.Count - 3];

        int j = 0;
        for (int i = 0; i < dtChange.Columns.Count; i++)
        {
          if (dtChange.Columns[i].ColumnName.Contains("Date_"))
            fieldNames[j++] = dtChange.Columns[i].ColumnName;
        }

        waitDialog.Close();
        FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
      }
      #endregion
    }

    /// <summary>
    /// Keeps the first seven grid columns and removes every later one, then removes all group
    /// summaries. Nothing happens when the grid has seven columns or fewer.
    /// </summary>
    private void DeleteMonthColumn()
    {
      if (dataGrid5.Columns.Count > 7)
      {
        for (int i = dataGrid5.Columns.Count - 1; i >= 7; i--)
        {
          dataGrid5.Columns.RemoveAt(i);
        }

        for (int i = dataGrid5.GroupSummary.Count - 1; i >= 0; i--)
          dataGrid5.GroupSummary.RemoveAt(i);
      }
    }

    /// <summary>
    /// Builds the single-row total table. A cursor walks the monthly rows in order, and a row is
    /// consumed only when its dealdate equals the current month. The rows must therefore be sorted
    /// by month, as case 0 orders them, and months without sales stay empty. Example: with months
    /// 03 to 05 and rows for 03 and 05, values land in the 03 and 05 columns, 04 stays empty, and
    /// tot_amt is their sum.
    /// </summary>
    private DataTable MakeNewTableWithBinding1(DataTable _table)
    {
      DataTable dtChange = new DataTable();

      double dSumAmt = 0;
      int iRowNumber = 0;
      int diffMonthCount;
      DateTime DateFcrTerm = dtpDate.SelectedDate1.Date;
      diffMonthCount = GetDiffMonthCnt();

      // Adding the row before the columns is allowed; each column added afterwards starts as
      // DBNull in it.
      dtChange.Rows.Add(dtChange.NewRow());
      dtChange.Columns.Add("code", typeof(int));
      dtChange.Columns.Add("cate_remarks", typeof(String));
      dtChange.Columns.Add("tot_amt", typeof(double));

      for (int i = 0; i < diffMonthCount; i++)
      {
        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn();
        string dd = DateFcrTerm.AddMonths(i).ToString("yyyy-MM");
        column.Header = dd;
        // Name uses the month offset, while FieldName, which ties the grid cell to the table
        // column, uses Date_ followed by the year-month text.
        column.Name = "Date_" + i.ToString();
        column.FieldName = "Date_" + column.Header.ToString();
        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

        dtChange.Columns.Add(column.FieldName, typeof(double));

        dataGrid5.Columns.Add(column);

        // Price results use the price decimal setting, quantity results the amount setting.
        int decNum = (radioPrice.IsChecked == true)? GVar.ConfigDB.OptPriceDecNum : GVar.ConfigDB.OptAmtDecNum;
        dataGrid5.SetColumnTypeNumber(column.FieldName, decNum);

        if (iRowNumber < _table.Rows.Count)
        {
          if (DateFcrTerm.AddMonths(i).ToString("yyyy-MM") == _table.Rows[iRowNumber]["dealdate"].ToString())
          {
            dSumAmt += double.Parse(_table.Rows[iRowNumber]["sumval"].ToString());
            dtChange.Rows[0][column.FieldName] = _table.Rows[iRowNumber++]["sumval"];
          }
        }
      }
      // The label is copied from the first result row, which is 합계 in the case 0 query; the caller
      // only gets here with at least one row.
      dtChange.Rows[0]["cate_remarks"] = _table.Rows[0]["cate_remarks"];
      dtChange.Rows[0]["tot_amt"] = dSumAmt;
      dataGrid5.Columns["cate_remarks"].Visible = true;
      
      return dtChange;
    }

    /// <summary>
    /// Builds one row per person. A first pass adds a row each time charge_code changes, so only
    /// consecutive rows merge and the input must stay grouped by code, as the case 1 ORDER BY keeps
    /// it. code and code1 both hold the charge code.
    /// </summary>
    private DataTable MakeNewTableWithBinding2(DataTable _table)
    {
      DataTable dtChange = new DataTable();

      double dSumAmt = 0;
      int diffMonthCount;
      DateTime DateFcrTerm = dtpDate.SelectedDate1.Date;
      diffMonthCount = GetDiffMonthCnt();

      dtChange.Columns.Add("code", typeof(int));
      dtChange.Columns.Add("charge_name", typeof(String));
      dtChange.Columns.Add("tot_amt", typeof(double));
      dtChange.Columns.Add("code1", typeof(int));

      int bakCode = -1;
      for (int i = 0; i < _table.Rows.Count; i++)
      {
        if (bakCode != (int)_table.Rows[i]["charge_code"])
        {
          bakCode = (int)_table.Rows[i]["charge_code"];
          DataRow dr = dtChange.NewRow();
          dr["code"] = _table.Rows[i]["charge_code"];
          dr["charge_name"] = _table.Rows[i]["charge_name"];
          dr["tot_amt"] = _table.Rows[i]["tot_amt"];
          dr["code1"] = _table.Rows[i]["charge_code"];
          dtChange.Rows.Add(dr);
        }
      }

      // For every month a grid column and a group summary are added, then each person's cell is
      // copied from the row with the same code and month.
      for (int i = 0; i < diffMonthCount; i++)
      {
        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn();
        string dd = DateFcrTerm.AddMonths(i).ToString("yyyy-MM");
        column.Header = dd;
        column.Name = "Date_" + i.ToString();
        column.FieldName = "Date_" + column.Header.ToString();
        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

        dtChange.Columns.Add(column.FieldName, typeof(double));

        dataGrid5.Columns.Add(column);

        int decNum = (radioPrice.IsChecked == true)? GVar.ConfigDB.OptPriceDecNum : GVar.ConfigDB.OptAmtDecNum;
        dataGrid5.SetColumnTypeNumber(column.FieldName, decNum);
        dataGrid5.AddGroupSummary(column.FieldName, decNum);

        for (int j = 0; j < dtChange.Rows.Count; j++)
        {
          // dSumAmt is rebuilt on every month pass from all rows of the person, so tot_amt ends as
          // the same total each time; rows of 100 and 250 give 350 whichever month is being
          // filled.
          dSumAmt = 0;
          for (int k = 0; k < _table.Rows.Count; k++)
          {
            if (dtChange.Rows[j]["code"].ToString() == _table.Rows[k]["charge_code"].ToString())
            {
              if (column.Header as String == _table.Rows[k]["dealdate"].ToString())
              {
                dtChange.Rows[j][column.FieldName] = _table.Rows[k]["sumval"];
              }
              dSumAmt += double.Parse(_table.Rows[k]["sumval"].ToString());
            }
          }
          dtChange.Rows[j]["tot_amt"] = dSumAmt;
        }
      }
      dataGrid5.Columns["charge_name"].Visible = true;

      return dtChange;
    }

    /// <summary>
    /// Uses the same two-pass layout as the per-person builder, keyed by the customer code ccode
    /// from the case 2 query. comp_alias is shown as comp_name, and the customer's code1 is kept as
    /// text.
    /// </summary>
    private DataTable MakeNewTableWithBinding3(DataTable _table)
    {
      DataTable dtChange = new DataTable();

      double dSumAmt = 0;
      int diffMonthCount;
      DateTime DateFcrTerm = dtpDate.SelectedDate1.Date;
      diffMonthCount = GetDiffMonthCnt();

      dtChange.Columns.Add("code", typeof(int));
      dtChange.Columns.Add("comp_name", typeof(String));
      dtChange.Columns.Add("tot_amt", typeof(double));
      dtChange.Columns.Add("code1", typeof(String));

      int bakCode = -1;
      for (int i = 0; i < _table.Rows.Count; i++)
      {
        if (bakCode != (int)_table.Rows[i]["ccode"])
        {
          bakCode = (int)_table.Rows[i]["ccode"];
          DataRow dr = dtChange.NewRow();
          dr["code"] = _table.Rows[i]["ccode"];
          dr["comp_name"] = _table.Rows[i]["comp_alias"];
          dr["tot_amt"] = _table.Rows[i]["tot_amt"];
          dr["code1"] = _table.Rows[i]["code1"];
          dtChange.Rows.Add(dr);
        }
      }

      for (int i = 0; i < diffMonthCount; i++)
      {
        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn();
        string dd = DateFcrTerm.AddMonths(i).ToString("yyyy-MM");
        column.Header = dd;
        column.Name = "Date_" + i.ToString();
        column.FieldName = "Date_" + column.Header.ToString();
        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

        dtChange.Columns.Add(column.FieldName, typeof(double));

        dataGrid5.Columns.Add(column);

        int decNum = (radioPrice.IsChecked == true)? GVar.ConfigDB.OptPriceDecNum : GVar.ConfigDB.OptAmtDecNum;
        dataGrid5.SetColumnTypeNumber(column.FieldName, decNum);
        dataGrid5.AddGroupSummary(column.FieldName, decNum);

        for (int j = 0; j < dtChange.Rows.Count; j++)
        {
          dSumAmt = 0;
          for (int k = 0; k < _table.Rows.Count; k++)
          {
            if (dtChange.Rows[j]["code"].ToString() == _table.Rows[k]["ccode"].ToString())
            {
              if (column.Header.ToString() == _table.Rows[k]["dealdate"].ToString())
              {
                dtChange.Rows[j][column.FieldName] = _table.Rows[k]["sumval"];
              }
              dSumAmt += double.Parse(_table.Rows[k]["sumval"].ToString());
            }
          }
          dtChange.Rows[j]["tot_amt"] = dSumAmt;
        }
      }
      dataGrid5.Columns["comp_name"].Visible = true;

      return dtChange;
    }

    /// <summary>
    /// Uses the same two-pass layout, keyed by product code from the case 3 query, and carries
    /// prod_name and norm. One table row is made per run of equal codes, so all rows of one product
    /// have to arrive together.
    /// </summary>
    private DataTable MakeNewTableWithBinding4(DataTable _table)
    {
      DataTable dtChange = new DataTable();

      double dSumAmt = 0;
      int diffMonthCount;
      DateTime DateFcrTerm = dtpDate.SelectedDate1.Date;
      diffMonthCount = GetDiffMonthCnt();

      dtChange.Columns.Add("code", typeof(int));
      dtChange.Columns.Add("code1", typeof(String));
      dtChange.Columns.Add("prod_name", typeof(String));
      dtChange.Columns.Add("norm", typeof(String));
      dtChange.Columns.Add("tot_amt", typeof(double));

      int bakCode = -1;
      for (int i = 0; i < _table.Rows.Count; i++)
      {
        if (bakCode != (int)_table.Rows[i]["code"])
        {
          bakCode = (int)_table.Rows[i]["code"];
          DataRow dr = dtChange.NewRow();
          dr["code"] = _table.Rows[i]["code"];
          dr["prod_name"] = _table.Rows[i]["prod_name"];
          dr["norm"] = _table.Rows[i]["norm"];
          dr["tot_amt"] = _table.Rows[i]["tot_amt"];
          dr["code1"] = _table.Rows[i]["code1"];
          dtChange.Rows.Add(dr);
        }
      }

      for (int i = 0; i < diffMonthCount; i++)
      {
        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn();
        string dd = DateFcrTerm.AddMonths(i).ToString("yyyy-MM");
        column.Header = dd;
        column.Name = "Date_" + i.ToString();
        column.FieldName = "Date_" + column.Header.ToString();
        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

        dtChange.Columns.Add(column.FieldName, typeof(double));

        dataGrid5.Columns.Add(column);

        int decNum = (radioPrice.IsChecked == true)? GVar.ConfigDB.OptPriceDecNum : GVar.ConfigDB.OptAmtDecNum;
        dataGrid5.SetColumnTypeNumber(column.FieldName, decNum);
        dataGrid5.AddGroupSummary(column.FieldName, decNum);

        for (int j = 0; j < dtChange.Rows.Count; j++)
        {
          dSumAmt = 0;
          for (int k = 0; k < _table.Rows.Count; k++)
          {
            if (dtChange.Rows[j]["code"].ToString() == _table.Rows[k]["code"].ToString())
            {
              if (column.Header.ToString() == _table.Rows[k]["dealdate"].ToString())
              {
                dtChange.Rows[j][column.FieldName] = _table.Rows[k]["sumval"];
              }
              dSumAmt += double.Parse(_table.Rows[k]["sumval"].ToString());
            }
          }
          dtChange.Rows[j]["tot_amt"] = dSumAmt;
        }
      }
      dataGrid5.Columns["prod_name"].Visible = true;
      dataGrid5.Columns["norm"].Visible = true;

      return dtChange;
    }

    /// <summary>
    /// Counts the months from SelectedDate1 to SelectedDate2, both included, ignoring days. Across
    /// years it adds the whole years in between, the rest of the first year counting its start
    /// month, and the months of the last year. November of one year to February of the next gives 0
    /// * 12 + 2 + 2 = 4 month columns.
    /// </summary>
    private int GetDiffMonthCnt()
    {
      int diffMonthCount;
      int diffYearCount;

      if (dtpDate.SelectedDate2.Date.Year != dtpDate.SelectedDate1.Date.Year)
      {
        diffYearCount = dtpDate.SelectedDate2.Date.Year - dtpDate.SelectedDate1.Date.Year - 1;
        diffMonthCount = diffYearCount * 12 + (12 - dtpDate.SelectedDate1.Date.Month + 1) + dtpDate.SelectedDate2.Date.Month;
      }
      else
      {
        // Within one year, March to June gives 6 - 3 + 1 = 4. An end month before the start month
        // gives zero or less, and the builders then add no month columns.
        diffMonthCount = dtpDate.SelectedDate2.Date.Month - dtpDate.SelectedDate1.Date.Month + 1;
      }

      return diffMonthCount;
    }
  }
}
