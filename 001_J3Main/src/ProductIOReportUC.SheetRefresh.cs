/*
 * Builds the product in/out ledger shown in dataGrid1 on the spreadsheet tab. Refresh_Sheet1 loads
 * products, in/out movements and carry-forward quantities as three DataTables, joins them in
 * memory with LINQ, and copies the result into a table whose schema comes from an empty product_m
 * query. AddPreQtyRow then puts a carry-forward row at the head of each product group. The grid
 * adds subtotal and grand-total rows, and CalcCurQty walks the finished table to fill running
 * stock and the box/piece split, so these steps must run in that order. Refresh_Sheet_1_OLD
 * reaches the same grid through one combined SQL statement kept in m_dtTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjWpfControls;
using MjLib;
using J3Main.DbObject;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// ProductIOReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProductIOReportUC : MdiChildCommon
    {
        #region 스프레드 탭

        /// <summary>
        /// 시트1 데이타 조회
        /// </summary>
        /// <param name="reloadData"></param>
        private void Refresh_Sheet1(bool reloadData = true)
        {
            // The wait cursor is set first; each early return below restores Cursors.Arrow and
            // closes the wait dialog before leaving.
            Cursor = Cursors.Wait;

            string sql = string.Empty;
            string productSql = string.Empty;
            string sqlCond = string.Empty;
            // The carry-forward window starts at the month from Options.GetLastBeginMonth with -01
            // appended.
            string baseDay = Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";
            // A zero month result gives the string 0000-00-01, which is not a usable date, so it
            // is replaced by 1900-01-01.
            if (baseDay == "0000-00-01") baseDay = "1900-01-01";
            // preDay, the day before the selected start date, closes the carry-forward window.
            string preDay = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");

            // 검색 조건식 준비.
            // 사용중인상품옵션
            sqlCond += " AND p.hidden = 0";

            // 창고
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                // sqlCond uses aliases s, p and pc and is passed only to GetPreQtySQL_Datatable;
                // the product query builds its own matching filter below.
                sqlCond += " AND s.scode = " + cmbStoreHouses.SelectedValue;
            }
            // 품목
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                // A positive product code overrides the name and category filters, which apply
                // only when no code is chosen.
                sqlCond += " AND s.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    sqlCond += " AND p.name LIKE '" + EscapeSqlText(fbProduct.Text) + "'";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    // Category codes match by prefix: the selected value followed by %.
                    sqlCond += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            // 제품테이블 쿼리.
            productSql = "SELECT p.code AS keycode, p.code1, p.code2,  p.name, p.norm, p.unit, p.packqty, p.set_yn ";
            productSql += " FROM product_m AS p";
            // product_category is joined when a category is chosen and either no name was typed or
            // no positive code is set. The pc.code2 filter itself is added only when no positive
            // code is set.
            if ((fbProduct.Text == string.Empty || !(GMod.ConvertToInt(fbProduct.Code) > 0)) && cmbProductCategory.SelectedIndex > 0)
            {
                productSql += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                // The pc2 and pc3 joins add no WHERE filter, so their only effect is to keep
                // products that have a matching row in product_category2 or product_category3.
                productSql += " INNER JOIN product_category2 as pc2 on (p.prod_cate_code2 = pc2.code)";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                productSql += " INNER JOIN product_category3 as pc3 on (p.prod_cate_code3 = pc3.code)";
            }
            productSql += " WHERE 1=1 ";
            productSql += " AND p.hidden = 0 ";
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                productSql += " AND p.code = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    productSql += " AND p.name LIKE '" + EscapeSqlText(fbProduct.Text) + "'";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    productSql += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            // 진행바
            var win = new WaitDialog(Owner, "자료조회 중입니다. 잠시만 기다려주세요...");

            // A null table from any of the three loads ends the refresh the same way: arrow
            // cursor, dialog closed, nothing bound to the grid.
            DataTable dtProduct = GVar.Db.GetDataTable(productSql, true, false);
            if (dtProduct == null)
            {
                Cursor = Cursors.Arrow;
                win.Close();
                return;
            }

            // [입출고 Datatable]
            DataTable dtInOut = GetInOutQtySQL_Datatable();
            if (dtInOut == null)
            {
                Cursor = Cursors.Arrow;
                win.Close();
                return;
            }

            // 출력순서.
            string sortOrder = string.Empty;
            // buttonIndex picks the DataView sort. For any other value, such as 2, the string
            // stays empty, which leaves dtInOut in its loaded order.
            if (buttonIndex == 0) { sortOrder = "keycode, scode, dealdate, sect "; }
            else if (buttonIndex == 1) { sortOrder = "inoutDiv, keycode, scode, dealdate, sect "; }
            else if (buttonIndex == 3) { sortOrder = "data_created, dealdate, keycode, scode"; }
            else if (buttonIndex == 4) { sortOrder = "dealdate, data_updated, keycode, scode"; }

            dtInOut.DefaultView.Sort = sortOrder;
            // ToTable copies the sorted view into a new table so the join below enumerates
            // movements in that order.
            dtInOut = dtInOut.DefaultView.ToTable();

            // [전기이월 Datatable] 기초재고 포함
            DataTable dtPre = GetPreQtySQL_Datatable(sqlCond, baseDay, preDay);
            if (dtPre == null)
            {
                Cursor = Cursors.Arrow;
                win.Close();
                return;
            }


            // 데이터 합치기
            var queryResult = from d in (from table_p in dtProduct.AsEnumerable()
                                         join table_a in dtInOut.AsEnumerable()
                                             on (int)table_p["keycode"] equals (int)table_a["keycode"]
                                         select new { table_p = table_p, table_a = table_a })
                              join table_b in dtPre.AsEnumerable()
                                  on (int)d.table_p["keycode"] equals (int)table_b["pcode"] into dAB
                              from table_c in dAB.DefaultIfEmpty()
                              select new
                              {
                                  // The inner join keeps only products that have rows in dtInOut.
                                  // The group join with dtPre acts as a left join, so pre_qty
                                  // falls back to 0 when a product has no carry-forward row.
                                  // Output follows dtProduct order, and within each product the
                                  // sorted dtInOut order, so rows of one product stay together as
                                  // AddPreQtyRow needs.
                                  pcode = d.table_p.Field<int>("keycode"),
                                  code1 = d.table_p.Field<string>("code1"),
                                  code2 = d.table_p.Field<string>("code2"),
                                  scode = d.table_a == null ? 0 : d.table_a.Field<int>("scode"),
                                  name = d.table_p.Field<string>("name"),
                                  norm = d.table_p.Field<string>("norm"),
                                  unit = d.table_p.Field<string>("unit"),
                                  packqty = d.table_p.Field<int>("packqty"),
                                  set_yn = int.Parse(d.table_p["set_yn"].ToString()),
                                  sect = d.table_a == null ? 0 : int.Parse(d.table_a["sect"].ToString()),
                                  dealdate = d.table_a == null ? string.Empty : d.table_a.Field<DateTime>("dealdate").ToString("yyyy-MM-dd"),
                                  price = d.table_a == null ? 0 : d.table_a.Field<double>("price"),
                                  cost_amt = d.table_a == null ? 0 : d.table_a.Field<double>("cost_amt"),
                                  in_qty = d.table_a == null ? 0 : GMod.ConvertToDouble(d.table_a["in_qty"].ToString()),
                                  out_qty = d.table_a == null ? 0 : GMod.ConvertToDouble(d.table_a["out_qty"].ToString()),
                                  pre_qty = table_c == null ? 0 : GMod.ConvertToDouble(table_c["pre_qty"].ToString()),
                                  remarks = d.table_a == null ? string.Empty : d.table_a.Field<string>("remarks"),
                                  slip_type = d.table_a == null ? 0 : int.Parse(d.table_a["slip_type"].ToString()),
                                  cust_remarks = d.table_a == null ? string.Empty : d.table_a.Field<string>("cust_remarks"),
                                  cur_qty = 0,
                                  box_qty = 0,
                                  piece_qty = 0,
                                  inoutDiv = d.table_a == null ? 0 : int.Parse(d.table_a["inoutDiv"].ToString()),
                                  data_created = DateTime.Parse(d.table_a["data_created"].ToString()).ToString("yyyy-MM-dd HH:mm:ss")
                              };



            // WHERE 1 <> 1 returns no rows, only a column layout: the product_m columns plus
            // literal placeholder columns. The remaining columns are added by hand below.
            sql = " SELECT p.code1, p.code2, p.name, p.norm, p.unit, p.packqty, p.set_yn, ";
            sql += " '' as cust_remarks,  0 as box_qty, 0 as piece_qty, 0 as inoutDiv, '' as data_created, 0 as sect, 0 as slip_type FROM product_m as p  ";
            sql += " WHERE 1 <> 1; ";

            DataTable dtMain = GVar.Db.GetDataTable(sql, true, false);

            // pcode is added as int because AddPreQtyRow and CalcCurQty cast the cell straight to
            // int.
            dtMain.Columns.Add("pcode", typeof(int));
            dtMain.Columns.Add("scode", typeof(int));
            dtMain.Columns.Add("dealdate", typeof(string));
            dtMain.Columns.Add("price", typeof(double));
            dtMain.Columns.Add("cost_amt", typeof(double));
            dtMain.Columns.Add("remarks", typeof(string));
            dtMain.Columns.Add("in_qty", typeof(double));
            dtMain.Columns.Add("out_qty", typeof(double));
            dtMain.Columns.Add("pre_qty", typeof(double));
            dtMain.Columns.Add("cur_qty", typeof(double));

            foreach (var e in queryResult)
            {
                DataRow dr = dtMain.NewRow();
                dr["pcode"] = e.pcode;
                dr["code1"] = e.code1;
                dr["code2"] = e.code2;
                dr["scode"] = e.scode;
                dr["name"] = e.name;
                dr["norm"] = e.norm;

                dr["unit"] = e.unit;
                dr["packqty"] = e.packqty;
                dr["set_yn"] = e.set_yn;
                // An empty dealdate leaves the cell DBNull instead of an empty string.
                if (e.dealdate != string.Empty) dr["dealdate"] = e.dealdate;
                dr["price"] = e.price;
                dr["cost_amt"] = e.cost_amt;
                dr["in_qty"] = e.in_qty;
                dr["out_qty"] = e.out_qty;
                dr["pre_qty"] = e.pre_qty;
                dr["sect"] = e.sect;
                dr["remarks"] = e.remarks;
                dr["slip_type"] = e.slip_type;
                dr["cust_remarks"] = e.cust_remarks;
                dr["cur_qty"] = e.cur_qty;
                dr["box_qty"] = e.box_qty;
                dr["piece_qty"] = e.piece_qty;
                dr["inoutDiv"] = e.inoutDiv;
                dr["data_created"] = e.data_created;

                // A discard slip becomes two rows: the return itself and a copy with out_qty
                // negated. With out_qty 4 the pair holds 4 and -4, so subtotals net to zero, and
                // CalcCurQty moves the running stock down 4 and then back up 4.
                if (e.slip_type == (int)SaleType.Discard)
                {
                    dr["remarks"] = "반품(폐기)";
                    dtMain.Rows.Add(dr);

                    DataRow wasteRow = dtMain.NewRow();
                    // The copy starts from every value of the first row, then only out_qty and
                    // remarks differ.
                    wasteRow.ItemArray = (object[])dr.ItemArray.Clone();
                    wasteRow["out_qty"] = e.out_qty * -1;
                    wasteRow["remarks"] = "폐기";
                    dtMain.Rows.Add(wasteRow);
                }
                else
                {
                    dtMain.Rows.Add(dr);
                }
            }


            if (dtMain.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }

            // Carry-forward rows go in before the totals so each group's subtotal follows them.
            // CalcCurQty runs last because it reads the carry-forward cur_qty values and the
            // isSubTotal marker on total rows.
            if (dtMain.Rows.Count > 0)
            {
                double preQtySum = AddPreQtyRow(dtMain);
                dataGrid1.ItemsSource = dtMain;

                string groupColumn = "pcode";
                string[] totalColumns = new string[] { "in_qty", "out_qty" };
                dataGrid1.AddSubTotalRowSingleIndicate(dtMain, groupColumn, totalColumns, "[소계]", "name");
                dataGrid1.AddGrandTotalSummaryRow(dtMain, groupColumn, totalColumns, "[합계]", "name");
                // The last row of the table receives the carry-forward total in norm; a sum of
                // 1250 shows as 이월계: 1,250 with the #,##0 format.
                dtMain.Rows[dtMain.Rows.Count - 1]["norm"] = "이월계: " + preQtySum.ToString("#,##0");
                CalcCurQty(dtMain);
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }

            win.Close();
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Converts a cell value to double. Empty text, "0", unparsable text and null all give 0;
        /// for null, ToString throws and the catch returns 0.
        /// </summary>
        double outValue(Object value)
        {
            try
            {
                if (value.ToString() == "" || value.ToString() == "0") return 0;

                return double.Parse(value.ToString());
            }
            catch
            {
                return 0;
            }
        }

        private void Refresh_Sheet_1_OLD(bool reloadData = true)
        {
            // Uses the same filters as Refresh_Sheet1 plus stock_mng_yn. The in/out and
            // carry-forward parts are SQL fragments appended after FROM product_m as aliases a and
            // b, and sorting is done in SQL rather than in a DataView.
            Cursor = Cursors.Wait;

            string sql = string.Empty;
            string sqlCond = string.Empty;
            string baseDay = Options.GetLastBeginMonth(GVar.Db, dtpDate.SelectedDate1) + "-01";
            string preDay = dtpDate.SelectedDate1.AddDays(-1).ToString("yyyy-MM-dd");

            // 검색 조건식 준비.
            // 사용중인상품옵션
            sqlCond += " AND p.hidden = 0";

            // 창고
            if (cmbStoreHouses.SelectedIndex > 0)
            {
                sqlCond += " AND s.scode = " + cmbStoreHouses.SelectedValue;
            }
            // 품목
            if (GMod.ConvertToInt(fbProduct.Code) > 0)
            {
                sqlCond += " AND s.pcode = " + fbProduct.Code;
            }
            else
            {
                if (fbProduct.Text != string.Empty)
                {
                    sqlCond += " AND p.name LIKE '" + EscapeSqlText(fbProduct.Text) + "'";
                }
                if (cmbProductCategory.SelectedIndex > 0)
                {
                    sqlCond += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
                }
            }

            // The stock_mng_yn condition is only in this method's sqlCond.
            sqlCond += " AND p.stock_mng_yn = true";

            // 제품테이블
            sql += "SELECT a.pcode, p.code1, p.code2, a.scode, p.name, p.norm, p.unit, p.packqty, p.set_yn, a.dealdate, a.price, a.cost_amt, a.in_qty, a.out_qty, b.pre_qty, a.remarks, a.comp_alias as cust_remarks, 0 as cur_qty, 0 as box_qty, 0 as piece_qty";
            sql += " FROM product_m as p";

            // [입출고" 쿼리문 세팅]
            sql += GetInOutQtySQL();

            // [전기이월" 쿼리문 세팅] 기초재고 포함
            sql += GetPreQtySQL(sqlCond, baseDay, preDay);

            // 출력순서.
            if (buttonIndex == 0)
            {
                sql += " ORDER BY a.pcode, a.scode, p.name, a.dealdate, a.sect ";
            }
            else if(buttonIndex == 1)
            {
                sql += " ORDER BY a.inoutDiv, a.pcode, a.scode, p.name, a.dealdate, a.sect ";
            }
            else
            {
                // Any buttonIndex other than 0 or 1 sorts by deal date first.
                sql += " ORDER BY  a.dealdate, a.data_created, a.pcode, a.scode, p.name";
            }

            try
            {
                // The result is stored in the m_dtTable field. On an exception,
                // GMod.ExceptionCommon handles it and the method returns before touching the grid.
                m_dtTable = GVar.Db.GetDataTable(sql, true, false);
            }
            catch(Exception ex)
            {
                GMod.ExceptionCommon(ex);
                return;
            } 

            if (m_dtTable.Rows.Count == 0)
            {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
            }

            if(m_dtTable.Rows.Count > 0)
            {
                // Same order as in Refresh_Sheet1: carry-forward rows, then subtotals and grand
                // total, then running stock.
                double preQtySum = AddPreQtyRow(m_dtTable);
                dataGrid1.ItemsSource = m_dtTable;

                string groupColumn = "pcode";
                string [] totalColumns = new string[] { "in_qty", "out_qty" };
                dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable, groupColumn, totalColumns, "[소계]", "name");
                dataGrid1.AddGrandTotalSummaryRow(m_dtTable, groupColumn, totalColumns, "[합계]", "name");
                m_dtTable.Rows[m_dtTable.Rows.Count - 1]["norm"] = "이월계: " + preQtySum.ToString("#,##0");
                CalcCurQty(m_dtTable);
            }

            Cursor = Cursors.Arrow;
        }

        private void CalcCurQty(DataTable _table)
        {
            // curQty carries the running stock for the current product, and totalCurSum collects
            // each group's closing stock for the grand-total row.
            int pcode = 0;
            double totalCurSum = 0;
            double curQty = 0;
            for (int i = 0; i < _table.Rows.Count; i++)
            {
                // Rows with an empty pcode are total rows. isSubTotal 1 copies the closing stock
                // from the row above and adds it to totalCurSum; 2 receives that sum.
                if (_table.Rows[i]["pcode"].ToString() == string.Empty)
                {
                    switch (int.Parse(_table.Rows[i]["isSubTotal"].ToString()))
                    {
                        case 1: // 그룹 합계 일때
                            // This needs a detail row above it; a subtotal in row 0 would index
                            // row -1.
                            _table.Rows[i]["cur_qty"] = _table.Rows[i - 1]["cur_qty"];
                            if (_table.Rows[i]["cur_qty"].ToString() != string.Empty) totalCurSum += double.Parse(_table.Rows[i]["cur_qty"].ToString());
                            break;
                        case 2: // 총 합계 일때
                            _table.Rows[i]["cur_qty"] = totalCurSum;
                            break;
                        default:
                            break;
                    }

                    continue;
                }

                // The first row of a product group is the carry-forward row from AddPreQtyRow, and
                // its cur_qty seeds the running stock.
                if (pcode != (int)_table.Rows[i]["pcode"])
                {
                    pcode = (int)_table.Rows[i]["pcode"];
                    if (_table.Rows[i]["cur_qty"].ToString() != string.Empty)
                    {
                        curQty = double.Parse(_table.Rows[i]["cur_qty"].ToString());
                    }
                    else
                        curQty = 0;
                }
                else
                {
                    // Worked example: carry-forward 10, then in_qty 5 gives 15, then out_qty 3
                    // gives 12. The checks compare text, so in_qty counts only when it does not
                    // read exactly "0", then out_qty likewise; a row with both at 0 keeps the
                    // cur_qty it already had.
                    if (_table.Rows[i]["in_qty"].ToString() != "0")
                    {
                        if (_table.Rows[i]["in_qty"].ToString() != string.Empty) curQty += double.Parse(_table.Rows[i]["in_qty"].ToString());
                        _table.Rows[i]["cur_qty"] = curQty;
                    }
                    else if (_table.Rows[i]["out_qty"].ToString() != "0")
                    {
                        if (_table.Rows[i]["out_qty"].ToString() != string.Empty) curQty -= double.Parse(_table.Rows[i]["out_qty"].ToString());
                        _table.Rows[i]["cur_qty"] = curQty;
                    }
                    // For products that are not sets and have packqty above 1, the running stock
                    // splits into whole boxes and loose pieces: 12 with packqty 5 gives box_qty 2
                    // and piece_qty 2.
                    if (_table.Rows[i]["set_yn"].ToString() != "1" && int.Parse(_table.Rows[i]["packqty"].ToString()) > 1)
                    {
                        _table.Rows[i]["box_qty"] = (int)(curQty / int.Parse(_table.Rows[i]["packqty"].ToString()));
                        _table.Rows[i]["piece_qty"] = (curQty % int.Parse(_table.Rows[i]["packqty"].ToString()));
                    }
                }
            }
        }
        // 전기이월 행 만들기
        private double AddPreQtyRow(DataTable _table)
        {
            // Inserts a carry-forward row before the first row of each product, with unit [전기이월]
            // and cur_qty set to that product's pre_qty. It returns the sum of those values. Rows
            // must already be grouped by pcode, since a new row is inserted every time pcode
            // changes.
            int pcode = 0;
            int count = _table.Rows.Count;
            double sumQty = 0;
            // count grows with each insert so the loop still reaches the last original row. After
            // an insert at i, the original row moves to i+1 and matches pcode, so it gets no
            // second insert. Example: pcodes 5,5,7 become pre5,5,5,pre7,7.
            for (int i = 0; i < count; i++)
            {
                // pcode starts at 0, so a first group whose pcode is 0 gets no carry-forward row.
                if (pcode != (int)_table.Rows[i]["pcode"])
                {
                    pcode = (int)_table.Rows[i]["pcode"];
                    DataRow newRow = _table.NewRow();
                    newRow["pcode"] = pcode;
                    newRow["name"] = _table.Rows[i]["name"];
                    newRow["unit"] = "[전기이월]";
                    // An empty pre_qty counts as 0 for both the row and the returned sum.
                    if (_table.Rows[i]["pre_qty"].ToString() != string.Empty)
                    {
                        newRow["cur_qty"] = double.Parse(_table.Rows[i]["pre_qty"].ToString());
                        sumQty += double.Parse(_table.Rows[i]["pre_qty"].ToString());
                    }
                    else
                    {
                        newRow["cur_qty"] = 0;
                        sumQty += 0;
                    }

                    _table.Rows.InsertAt(newRow, i);
                    count++;
                }
            }
            return sumQty;
        }

        #endregion
    }
}
