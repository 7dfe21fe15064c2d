/*
 * Builds a monthly buy or sale report grid for one chosen customer. The constructor picks a
 * master/detail table pair from the mode. A query (button, F5, search box or either checkbox) runs
 * RefreshSheet, which loads one row per visible product into m_dtTable, binds it, then loads the
 * period's deal lines. It then drops grid bands 1 and 2, and MakeDealBandsColumns rebuilds a band
 * of per-date quantity columns and a band of totals, adding matching columns to m_dtTable.
 * SetBandsColumnValue fills those cells by product code, and also by price in the per-price view;
 * both checkbox states persist in the form config.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfControls;
using MjWpfForms;
using DevExpress.Xpf.Grid;

using J3Main.DbObject;
using J3Main.Modules;
using System.Data.Common;

namespace J3Main
{
    // <summary>
    // MonthTermReportUC.xaml에 대한 상호 작용 논리
    // </summary>
    // 
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class MonthTermReportUC : MdiChildCommon
    {
        #region Private Members...        
        StockMoveTable m_dbObject;
        BizMode m_bizMode = BizMode.SALE;
        /// <summary>
        /// Master table name, with a leading space so it can be concatenated straight after SQL
        /// keywords.
        /// </summary>
        string m_TableName = String.Empty;
        /// <summary>
        /// Detail table name; every query joins it to the master table on midx.
        /// </summary>
        string m_TableName2 = String.Empty;
        /// <summary>
        /// Product rows bound to dataGrid1; it is refetched on each query, so the date and total
        /// columns added to it later start empty every time.
        /// </summary>
        System.Data.DataTable m_dtTable;
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Customer finder parameters, built once in InitControls and handed to fbCustomersBuy.
        /// </summary>
        CustomersFindWindow.Params m_parm_cust;
        
        #endregion

        #region Constructor...
        /// <summary>
        /// Builds the view for BUY or SALE; any mode other than BUY falls into the sale branch.
        /// </summary>
        public MonthTermReportUC(BizMode _mode)
        {
            this.InitializeComponent();

            m_dbObject = new StockMoveTable(GVar.Db);

            m_bizMode = _mode;
            // The enum name ("BUY" or "SALE") becomes the control name, and the same string is the
            // sub-key of the permission check in ContentRendered.
            this.Name = m_bizMode.ToString();

            // The mode fixes the window title and which master/detail tables all three SQL
            // builders read.
            if (m_bizMode == BizMode.BUY)
            {
                this.Title = "월 매입 현황표";
                m_TableName = " buy_m";
                m_TableName2 = " buy_d";
            }
            else
            {
                this.Title = "월 매출 현황표";
                m_TableName = " sale_m";
                m_TableName2 = " sale_d";
            }

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // The grid config is keyed by the form config's ID, so it must be created after
            // m_cfgForm.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }
        #endregion

        #region Control Events...
              
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // A failed init closes the view before it is shown.
            if (InitControls() == false)
            {
                this.Close();
                return;
            }
        }

        /// <summary>
        /// The permission check runs after rendering; without VIEW_OR_USE rights the view closes,
        /// otherwise focus goes to the customer box, which RefreshSheet requires.
        /// </summary>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // 권한 체크
            if (GVar.Auth.CheckAuth(
                this.GetType().Name, m_bizMode.ToString(), AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                this.Close();
                return;
            }

            // 초기 포커스..
            fbCustomersBuy.Focus();
        }

        /// <summary>
        /// Persists form settings and the grid layout so they are restored next time the view
        /// opens.
        /// </summary>
        private void MdiChildCommon_Closing(object sender,
            DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Form Config Control Save...
            ClosingCommon(m_cfgForm);

            // 그리드 UI상태 저장하기..
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// F5, F7 and F8 act only with no modifier keys and go through the buttons, so they behave
        /// exactly like clicks.
        /// </summary>
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                    }
                    break;

                case Key.F6:
                    break;

                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                    }
                    break;

                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                    }
                    break;
            }
        }

        /// <summary>
        /// Prints the grid in landscape with the office name on the left and the selected date
        /// range in the header centre.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent info = new MjDataGridPrintContent();
            info.Header.Title = this.Title;
            info.Header.LeftText = GVar.LoginUser.OfficeName;

            info.Header.CenterText = "( 검색기간: " + this.dtpDate.SelectedDate1.ToShortDateString() +
                " ~ " + this.dtpDate.SelectedDate2.ToShortDateString() + ")";

            info.IsLandscape = true;
            this.dataGrid1.PrintDialog(info, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet(false);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The search box's query event is routed through the query button, sharing its path to
        /// RefreshSheet.
        /// </summary>
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        #endregion

        #region Private Methods...
        // <summary>
        // 폼 Load시점에 컨트롤들 초기화 처리:
        // </summary>
        private bool InitControls()
        {
            // 폼 기본 이벤트 처리.
            if (LoadedCommon(m_cfgForm) == false)
            {
                return false;
            }

            // Spread props...
            InitSpread();

            // 거래처 파라미터 준비..            
            m_parm_cust = new CustomersFindWindow.Params(string.Empty);
            // The login office code and this view's mode are passed to the customer finder.
            m_parm_cust.Ocode = GVar.LoginUser.OfficeCode;
            m_parm_cust.BizMode = m_bizMode;
            fbCustomersBuy.Parms = m_parm_cust;

            // Moves the start date to the first of its month: for the 17th, AddDays(1 - 17) =
            // AddDays(-16) gives the 1st.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);

            // Checkbox states are stored as "True"/"False" strings; a missing key falls back to
            // "False", so Boolean.Parse gets a valid value.
            chkShowDealProd.IsChecked = Boolean.Parse(
                m_cfgForm.GetValue("거래상품만_보기", false.ToString()));

            chkShowCatePrice.IsChecked = Boolean.Parse(
                m_cfgForm.GetValue("단가별_보기", false.ToString()));

            ControlsUtil.SetDocumentPanelBackground(this.backPanel, m_bizMode, true);

            return true;
        }

        // <summary>
        // 스프레드 그리드 초기화
        // </summary>
        private void InitSpread()
        {
            // The grid is set up read-only; report values are only written through m_dtTable.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ReadOnly);
        }

        // <summary>
        // 그리드 조회
        // </summary>
        // <param name="isSkipMsgBox">메세지박스 호출 유무</param>
        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            // A customer is required; without one nothing is queried and focus returns to the
            // customer box.
            if (fbCustomersBuy.Code == String.Empty)
            {
                MessageBox.Show("먼저 거래처를 입력하세요.", MjLib.ApplicationDetails.ProductName);
                fbCustomersBuy.Focus();
                return;
            }

            // 커서모양
            this.Cursor = Cursors.Wait;

            string sql = String.Empty;
            // The product list comes first because its rows are the ones every later value is
            // written into.
            sql = GetProductSQL();

            try
            {
                // A failure here restores the cursor before the common exception handler runs,
                // leaving the grid as it was.
                m_dtTable = GVar.Db.GetDataTable(sql, true);
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                GMod.ExceptionCommon(ex, true);
                return;
            }

            // With no product rows there is nothing to write into, so the deal queries are
            // skipped.
            if (m_dtTable.Rows.Count == 0)
            {
                this.Cursor = Cursors.Arrow;
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }

            // The table is bound before the date and total columns exist; MakeDealBandsColumns
            // adds them to this same bound table.
            this.dataGrid1.ItemsSource = m_dtTable;
                        
            DataTable dealTable = null;
            DataTable dailyQtyTable = null;            

            // 입출고일에 따른 금액별 및 수량을 가져옴
            if (chkShowCatePrice.IsChecked == true)
            {                
                // In per-price mode one query gives rows per product, date and price, which
                // carries both the dates for columns and the values.
                sql = GetDealSQL();
            }
            else
            {
                // 입출고일에 따른 수량만 가져옴 
                sql = GetDailyQtySQL();
                // Otherwise the dates and daily quantities come from a separate per-product,
                // per-date query, because the per-product deal query below has no date column.
                dailyQtyTable = GVar.Db.GetDataTable(sql, true);
                
                // 입출고일, 금액에 따른 수량, 합계를 가져옴
                sql = GetDealSQL();
            }

            // Both modes end with the deal query; an empty result stops before any bands are
            // rebuilt.
            dealTable = GVar.Db.GetDataTable(sql, true);
            if (dealTable.Rows.Count == 0)
            {
                this.Cursor = Cursors.Arrow;
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }

            // 컬럼 헤더그룹 초기화
            this.dataGrid1.Columns.BeginUpdate();
            // Band 2 is removed before band 1 so that index 1 still names the intended band when
            // it is removed; band 0 is kept.
            if (this.dataGrid1.Bands[2] != null)
            {
                this.dataGrid1.Bands.RemoveAt(2);
            }
            if (this.dataGrid1.Bands[1] != null)
            {
                this.dataGrid1.Bands.RemoveAt(1);
            }
            this.dataGrid1.Columns.EndUpdate();

            // Date columns are built from whichever table has a dealdate column in the current
            // mode.
            if (chkShowCatePrice.IsChecked == true)
            {
                MakeDealBandsColumns(dealTable);
            }
            else
            {
                MakeDealBandsColumns(dailyQtyTable);
            }

            // Only after the columns exist in m_dtTable can their values be written.
            SetBandsColumnValue(dealTable, dailyQtyTable);

            this.dataGrid1.Focus();
            this.Cursor = Cursors.Arrow; // 커서모양
        }

        // 입출고일에 따른 수량
        string GetDailyQtySQL()
        {
            string sql = string.Empty;

            // Sums quantity per product per deal date, one row for each product and day with
            // lines.
            sql = " SELECT d.pcode, m.dealdate, SUM(d.qty) AS sumqty";
            // The nested parentheses around the joins follow Access SQL's syntax for more than one
            // join.
            sql += " FROM ((" + m_TableName + " as m";
            sql += " INNER JOIN " + m_TableName2 + " as d on (m.midx = d.midx))";
            sql += " INNER JOIN product_m as p on (p.code = d.pcode))";
            // Dates in #...# are Access date literals; BETWEEN includes both end dates.
            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
                this.dtpDate.Text1, this.dtpDate.Text2);

            if (this.fbCustomersBuy.Code != string.Empty)
            {
                // The customer code is appended without quotes, so it is compared as a number.
                sql += " AND m.ccode = " + fbCustomersBuy.Code;
            }
                                    
            sql += " GROUP BY d.pcode, m.dealdate";
            // Ordering by date lets the column builder meet dates in chronological order.
            sql += " ORDER BY m.dealdate";

            return sql;
        }

        // 제품
        string GetProductSQL()
        {
            // Builds the product list with the price each row will be matched on.
            string sql = string.Empty;
            string strOption = string.Empty;

            // SQL
            // - item : 품목
            if (chkShowCatePrice.IsChecked == true)
            {
                // Per-price mode keeps each distinct price, so a product sold at 100 and at 120 in
                // the period gives two rows.
                strOption = "d.price";
            }
            else
            {
                // Otherwise each product gets one row carrying its highest price in the period.
                strOption = "MAX(d.price) AS price";
            }

            // The subquery price is exposed as qprice; the name price is left free for the total
            // column added later.
            sql = " SELECT p.code, p.name, p.norm, s.price as qprice";
            sql += " FROM product_m as p";
            
            // INNER JOIN keeps only products with lines in the period; LEFT JOIN keeps every
            // product, with a null qprice for those with none.
            if (chkShowDealProd.IsChecked == true)
            {
                sql += " INNER JOIN";
            }
            else
            {
                sql += " LEFT JOIN";
            }

            sql += " ( SELECT d.pcode, " + strOption;
            sql += " FROM (" + m_TableName + " as m INNER JOIN " + m_TableName2 + " as d on (m.midx = d.midx))";
            sql += " INNER JOIN product_m as p on (p.code = d.pcode)";

            sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
                this.dtpDate.Text1, this.dtpDate.Text2);
            if (this.fbCustomersBuy.Code != string.Empty)
            {
                sql += " AND m.ccode = " + fbCustomersBuy.Code;
            }

            sql += " GROUP BY ";
            if (chkShowCatePrice.IsChecked == true)
            {
                sql += " d.pcode, d.price";
            }
            else
            {
                sql += " d.pcode";
            }
            // The grouping matches strOption: grouping by price in per-price mode is what lets
            // d.price appear ungrouped.
            sql += " ) as s on (p.code = s.pcode)";

            // Hidden products are excluded; the ordering puts a product's price rows next to each
            // other.
            sql += " WHERE p.hidden = 0 ORDER BY p.code, p.name, p.norm, s.price";

            return sql;
        }

        
        /// <summary>
        /// Builds the query that supplies the quantities and amounts written into the grid.
        /// </summary>
        string GetDealSQL()
        {
            string sql = string.Empty;
            if (chkShowCatePrice.IsChecked == true)
            {
                // Per-price mode sums quantity and amount for each product, date and price
                // combination.
                sql = " SELECT d.pcode, m.dealdate, d.price, SUM(d.qty) as sumqty, SUM(d.tot_amt) as sumtot, MAX(d.midx) AS midx, MAX(d.seq) AS seq";
                sql += " FROM " + m_TableName + " as m";
                sql += " INNER JOIN " + m_TableName2 + " as d on (m.midx = d.midx)";
                sql += " INNER JOIN product_m as p on (p.code = d.pcode)";                
                sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
                    this.dtpDate.Text1, this.dtpDate.Text2);                
                if (this.fbCustomersBuy.Code != string.Empty)
                {
                    sql += " AND m.ccode = " + fbCustomersBuy.Code;
                }
                sql += " GROUP BY d.pcode, m.dealdate, d.price";
                sql += " ORDER BY dealdate";
            }
            else
            {
                // The price here is a weighted average: 10 units totalling 1000 plus 5 units
                // totalling 600 give 1600 / 15 ≈ 106.67.
                sql = " SELECT d.pcode, SUM(d.tot_amt) / SUM(d.qty) AS price, SUM(d.qty) AS sumqty, SUM(d.tot_amt) AS sumtot";
                sql += " FROM " + m_TableName + " as m";
                sql += " INNER JOIN " + m_TableName2 + " as d on (m.midx = d.midx)";
                sql += " INNER JOIN product_m as p on (p.code = d.pcode)";                
                sql += string.Format(" WHERE m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#",
                    this.dtpDate.Text1, this.dtpDate.Text2);

                if (this.fbCustomersBuy.Code != string.Empty)
                {
                    sql += " AND m.ccode = " + fbCustomersBuy.Code;
                }

                sql += " GROUP BY d.pcode";
            }
            return sql;
        }

        /// <summary>
        /// Rebuilds the two report bands and adds one double column to m_dtTable for every grid
        /// column created, so each column has a field to bind to.
        /// </summary>
        private void MakeDealBandsColumns(DataTable table)
        {
            // 이미 있는 서식 조건 지우기
            this.dataview.FormatConditions.Clear();

            // Column changes are batched between BeginUpdate and EndUpdate.
            this.dataGrid1.Columns.BeginUpdate();

            // 납품일자 및 수량
            GridControlBand gBandSale = new GridControlBand();
            gBandSale.Header = "납품일자 및 수량";
            gBandSale.VisibleIndex = 1;
            gBandSale.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
            gBandSale.Name = "Band_Sale";

            // Rows come ordered by date, so one column per distinct date is created in
            // chronological order.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (gBandSale.Columns.Count > 0)
                {
                    for (int j = 0; j < gBandSale.Columns.Count; j++)
                    {
                        // The header keeps only month and day, so rows sharing a date (several
                        // products, or several prices) map to one column: 03/02, 03/02, 03/05 give
                        // two columns.
                        if (gBandSale.Columns[j].Header.ToString() == 
                            DateTime.Parse(table.Rows[i]["dealdate"].ToString()).ToString("MM/dd"))
                        {
                            break;
                        }
                        else
                        {
                            // A new column is added only after the last existing header has failed
                            // to match; a match breaks out first.
                            if (j == gBandSale.Columns.Count - 1)
                            {
                                GridColumn gColumn = new GridColumn();
                                gColumn.Header = DateTime.Parse(table.Rows[i]["dealdate"].ToString()).ToString("MM/dd");
                                // The name uses the row index, so names may skip numbers; the
                                // field name uses the date text and matches what
                                // SetBandsColumnValue writes to.
                                gColumn.Name = "Date_" + i.ToString();
                                gColumn.FieldName = "Date_" + gColumn.Header.ToString();
                                gColumn.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                                gBandSale.Columns.Add(gColumn);

                                // The duplicate check above also keeps DataTable.Columns.Add from
                                // getting a name it already holds.
                                m_dtTable.Columns.Add(gColumn.FieldName, typeof(double));
                            }
                        }
                    }
                }
                else
                {
                    GridColumn gColumn = new GridColumn();
                    gColumn.Header = DateTime.Parse(table.Rows[i]["dealdate"].ToString()).ToString("MM/dd");
                    gColumn.Name = "Date_" + i.ToString();
                    gColumn.FieldName = "Date_" + gColumn.Header.ToString();
                    gColumn.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                    gBandSale.Columns.Add(gColumn);

                    m_dtTable.Columns.Add(gColumn.FieldName, typeof(double));
                }
            }

            // 납품일자 컬럼 헤더 그룹 넣기
            this.dataGrid1.Bands.Add(gBandSale);

            // 단가 및 수량
            GridControlBand gBandPriceAndQty = new GridControlBand();
            gBandPriceAndQty.Header = "단가 및 수량";
            gBandPriceAndQty.VisibleIndex = 2;
            gBandPriceAndQty.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
            gBandPriceAndQty.Name = "Band_PriceAndQty";

            GridColumn colTotAmt = new GridColumn();
            colTotAmt.Header = "총 수량";
            // total_amt holds the summed quantity (its header reads total quantity); total_price
            // holds the summed amount.
            colTotAmt.Name = "total_amt";
            colTotAmt.FieldName = "total_amt";
            colTotAmt.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

            GridColumn colPrice = new GridColumn();
            colPrice.Header = "단가";
            colPrice.Name = "price";
            colPrice.FieldName = "price";
            colPrice.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

            GridColumn colTotPrice = new GridColumn();
            colTotPrice.Header = "합계금액";
            colTotPrice.Name = "total_price";
            colTotPrice.FieldName = "total_price";
            colTotPrice.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

            gBandPriceAndQty.Columns.Add(colTotAmt); // Total Qty..
            gBandPriceAndQty.Columns.Add(colPrice); // Price
            gBandPriceAndQty.Columns.Add(colTotPrice); // Total Amt

            m_dtTable.Columns.Add(colTotAmt.FieldName, typeof(double)); // Total Qty..
            m_dtTable.Columns.Add(colPrice.FieldName, typeof(double)); // Price
            m_dtTable.Columns.Add(colTotPrice.FieldName, typeof(double)); // Total Amt

            // 단가 및 수량 컬럼 헤더 그룹 넣기
            this.dataGrid1.Bands.Add(gBandPriceAndQty);

            // After EndUpdate, Bands[1] is the date band, since band 0 was kept and the date band
            // was added first.
            this.dataGrid1.Columns.EndUpdate();

            // Columns Data Type Format...
            for (int i = 0; i < this.dataGrid1.Bands[1].Columns.Count; i++)
            {
                // Date cells hold quantities, so they use the quantity decimal setting and get a
                // total row summary if they have none.
                this.dataGrid1.SetColumnTypeNumber(this.dataGrid1.Bands[1].Columns[i].FieldName, GVar.ConfigDB.OptQtyDecNum, false, false, true);
                
                if (this.dataGrid1.Bands[1].Columns[i].TotalSummaries == null)
                {
                    this.dataGrid1.AddTotalSummary(this.dataGrid1.Bands[1].Columns[i].FieldName, GVar.ConfigDB.OptQtyDecNum);    
                }
            }

            this.dataGrid1.SetColumnTypeNumber("total_amt", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            this.dataGrid1.SetColumnTypeNumber("total_price", GVar.ConfigDB.OptPriceDecNum, false, false, true);

            if (this.dataGrid1.Columns["total_amt"].TotalSummaries == null)
            {
                this.dataGrid1.AddTotalSummary("total_amt", GVar.ConfigDB.OptQtyDecNum);
            }

            if (this.dataGrid1.Columns["price"].TotalSummaries == null)
            {
                this.dataGrid1.AddTotalSummary("price", GVar.ConfigDB.OptPriceDecNum);
            }

            if (this.dataGrid1.Columns["total_price"].TotalSummaries == null)
            {
                this.dataGrid1.AddTotalSummary("total_price", GVar.ConfigDB.OptPriceDecNum);
            }
        }

        /// <summary>
        /// Writes quantities and totals into m_dtTable's date and total columns; table holds the
        /// deal rows and table2 the daily quantities, which is null in per-price mode.
        /// </summary>
        private void SetBandsColumnValue(DataTable table, DataTable table2)
        {
            if (chkShowCatePrice.IsChecked == true)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    for (int j = 0; j < m_dtTable.Rows.Count; j++)
                    {
                        // A deal row matches a grid row when product code and price text are
                        // equal; a null qprice from the LEFT JOIN never matches.
                        if (table.Rows[i]["pcode"].ToString() == m_dtTable.Rows[j]["code"].ToString() &&
                            table.Rows[i]["price"].ToString() == m_dtTable.Rows[j]["qprice"].ToString())
                        {                            
                            m_dtTable.Rows[j]["Date_" + DateTime.Parse(table.Rows[i]["dealdate"].ToString()).ToString("MM/dd")] = table.Rows[i]["sumqty"];

                            double curAmt = Convert.ToDouble(table.Rows[i]["sumqty"]);
                            double sumAmt = 0;
                            // New columns start as DBNull, so the first date for a row counts as
                            // 0.
                            if (m_dtTable.Rows[j]["total_amt"] != DBNull.Value)
                            {
                                sumAmt = Convert.ToDouble(m_dtTable.Rows[j]["total_amt"]);
                            }
                            m_dtTable.Rows[j]["total_amt"] = curAmt + sumAmt;
                            m_dtTable.Rows[j]["price"] = table.Rows[i]["price"];
                            double sumTot = 0;
                            if (m_dtTable.Rows[j]["total_price"] != DBNull.Value)
                            {
                                sumTot = Convert.ToDouble(m_dtTable.Rows[j]["total_price"]);
                            }
                            // Totals accumulate over dates: price 100 rows of 5 units/500 on 03/02
                            // and 3 units/300 on 03/05 give total_amt 8 and total_price 800.
                            m_dtTable.Rows[j]["total_price"] = Convert.ToDouble(table.Rows[i]["sumtot"]) + sumTot;
                        }
                    }
                }
            }
            else
            {
                // Without per-price mode, date cells are filled by product code alone from the
                // daily quantities.
                for (int i = 0; i < table2.Rows.Count; i++)
                {
                    for (int j = 0; j < m_dtTable.Rows.Count; j++)
                    {
                        if (table2.Rows[i]["pcode"].ToString() == m_dtTable.Rows[j]["code"].ToString())
                        {
                            m_dtTable.Rows[j]["Date_" + DateTime.Parse(table2.Rows[i]["dealdate"].ToString()).ToString("MM/dd")] = table2.Rows[i]["sumqty"];
                        }
                    }
                }


                // Totals come from one deal row per product and are assigned rather than summed,
                // so price becomes the weighted average and not qprice.
                for (int l = 0; l < table.Rows.Count; l++)
                {
                    for (int x = 0; x < m_dtTable.Rows.Count; x++)
                    {
                        if (table.Rows[l]["pcode"].ToString() == m_dtTable.Rows[x]["code"].ToString())
                        {                            
                            m_dtTable.Rows[x]["total_amt"] = table.Rows[l]["sumqty"];
                            m_dtTable.Rows[x]["price"] = table.Rows[l]["price"];
                            m_dtTable.Rows[x]["total_price"] = table.Rows[l]["sumtot"];
                        }
                    }
                }
            }
        }

        #endregion

        #region ...
        /// <summary>
        /// Any customer search clears the grid so it never shows another customer's figures.
        /// </summary>
        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
            if (this.dataGrid1.ItemsSource != null)
            {
                this.dataGrid1.ItemsSource = null;
            }

            if (succ == true)
            {
                // When the customer has a charge code, that employee's name is looked up and
                // shown.
                if (fbCustomersBuy.ResultDataRow["charge_code"].ToString() != String.Empty)
                {
                    string sql = string.Empty;
                    // The charge code is appended unquoted, so it is compared as a number.
                    sql = "SELECT name FROM employees WHERE code = " + fbCustomersBuy.ResultDataRow["charge_code"];
                    DataRow dr = GVar.Db.GetDataRow(sql);

                    if (dr != null && dr["name"].ToString() != String.Empty)
                    {
                        empName.Text = "담당자: " + dr["name"].ToString();
                    }
                }
            }
            else
            {
                empName.Text = string.Empty;
            }
        }

        /// <summary>
        /// The option is saved before the refresh, so it persists even if the refresh stops for
        /// lack of a customer.
        /// </summary>
        private void chkShowDealProd_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("거래상품만_보기", chkShowDealProd.IsChecked.ToString());
            RefreshSheet(false);
        }

        /// <summary>
        /// Toggling the per-price view changes all three SQL builders and how values are written,
        /// so the sheet is rebuilt.
        /// </summary>
        private void chkShowCatePrice_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("단가별_보기", chkShowCatePrice.IsChecked.ToString());

            RefreshSheet(false);
        }

        #endregion
    }
}
