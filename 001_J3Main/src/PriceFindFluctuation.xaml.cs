/*
 * Shows a product's buy and sale price history and its multi-price tiers in a price-lookup panel,
 * and lets the user pick a price from them. Refresh is the entry point. It stores the product
 * code, mode and optional customer code, then fills the buy grid, the sale grid, the product's
 * base price and the tier grid, in that order, each through a SQL query on GVar.Db. The tier
 * prices depend on m_fBasePrice, so Refresh_Prod must run before Referesh_MulPriceList. A left
 * double-click on an allowed row stores the chosen price in dPrice and
 * DbObject.ProductTable.DataFind.ApplyPrice and raises ucMouseDoubleClicked with the current mode.
 */
using System;
using System.Data;
using System.Windows;
using System.ComponentModel;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduler;
using DevExpress.XtraPrinting;
using MjWpfForms;
using J3Main.DbObject;

namespace J3Main
{
    public partial class PriceFindFluctuation : UserControl
    {
        /// <summary>
        /// Per-user form settings, keyed by this type's name. InitControls reads the all-office and
        /// customer-first switches from it.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Grid layout settings, found through the form config's ID and shared by all three grids
        /// in InitSpread.
        /// </summary>
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Buy-history table bound to dataGrid1. Refresh_Buy disposes and replaces it on each run.
        /// </summary>
        DataTable m_dtTableBuy;
        /// <summary>
        /// Sale-history table bound to dataGrid2. Refresh_Sale disposes and replaces it on each
        /// run.
        /// </summary>
        DataTable m_dtTableSale;
        /// <summary>
        /// Product code used by every query. Refresh sets it, and the parameterless Refresh and the
        /// query button reuse it.
        /// </summary>
        public int pcode;
        /// <summary>
        /// Tier table bound to dataGrid4. PriceCal fills its price_cal column.
        /// </summary>
        DataTable m_dtTableMultiPrice;
        /// <summary>
        /// Mode from the last Refresh. It decides which history grid accepts double-clicks, the
        /// tier biztype filter and which base-price setting applies.
        /// </summary>
        BizMode m_BizMode;
        DataTable m_dtTableProd;
        /// <summary>
        /// Base price read by Refresh_Prod. PriceCal uses it as the reference for additive and
        /// percentage tiers.
        /// </summary>
        double m_fBasePrice = 0.0;
        /// <summary>
        /// Raised after a price is picked. Handlers find the price in dPrice or DataFind.ApplyPrice
        /// and the mode in the args.
        /// </summary>
        public event EventHandler<PriceFindEventArgs> ucMouseDoubleClicked;

        /// <summary>
        /// Last picked price, which stays -1 until a row is double-clicked.
        /// </summary>
        public double dPrice = -1;

        public PriceFindFluctuation()
        {
            // In the designer this returns before the XAML loads or user config is read, so the
            // control stays empty there.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            InitializeComponent();

            // Both configs must exist before InitControls, because InitSpread styles the grids
            // with m_cfgGrid and InitControls reads its switches from m_cfgForm.
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
            this.InitControls();
        }

        bool InitControls()
        {
            this.InitSpread();

            // Default query window is the 365 days up to now; select_SQL applies it as an
            // inclusive BETWEEN on dealdate.
            dtpDate.SelectedDate2 = DateTime.Now;
            dtpDate.SelectedDate1 = dtpDate.SelectedDate2.AddDays(-365);

            // Settings are stored as text, and a missing key falls back to "False", which
            // bool.Parse accepts. Both switches change the SQL that select_SQL builds.
            bAllOfficeView = bool.Parse(m_cfgForm.GetValue("단가변동표_전체거래처보기", false.ToString()));
            bCurrentCus = bool.Parse(m_cfgForm.GetValue("단가변동표_최종이력우선조회", false.ToString()));

            // The buy price column is hidden when the user may not see buy prices.
            if(GVar.Auth.IsShowBuyPrice == false)
            {
                dataGrid1.SetColumnHidden("price", true);
            }

            // Resets the shared picked price to -1, the same value dPrice starts with.
            DbObject.ProductTable.DataFind.ApplyPrice = -1;

            return true;
        }

         void InitSpread()
        {
            // Grids 1 and 2 show qty and price, and grid 4 shows the raw tier price and the
            // computed price_cal, each with the configured number of decimal places.
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.PriceFind);
            this.dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);

            this.dataGrid2.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.PriceFind);
            this.dataGrid2.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            this.dataGrid2.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);

            this.dataGrid4.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.PriceFind);
            this.dataGrid4.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            this.dataGrid4.SetColumnTypeNumber("price_cal", GVar.ConfigDB.OptPriceDecNum);
        }
        private void Border_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves all three grid layouts when the border unloads.
            this.dataGrid1.MjSaveLayout();
            this.dataGrid2.MjSaveLayout();
            this.dataGrid4.MjSaveLayout();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Reruns with the stored product and mode, so a changed date range takes effect; the
            // last customer code is kept.
            this.Refresh(pcode, m_BizMode);
        }

        public void Refresh_Clear()
        {
            // Clears only the two history grids, because Referesh_MulPriceList clears dataGrid4
            // itself.
            this.dataGrid1.ItemsSource = null;
            this.dataGrid2.ItemsSource = null;
        }

        public void Refresh()
        {
            this.Refresh(pcode, m_BizMode);
        }

        /// <summary>
        /// Loads everything for one product. A _ccode of -1 keeps the customer code from an earlier
        /// call, so the customer-first sort can still use it.
        /// </summary>
        public void Refresh(int _pcode, BizMode _bizMode, int _ccode = -1)//단가찾기 (거래처다를 경우) 단골거래처의 최근 거래건 찾기
        {
            this.m_BizMode = _bizMode;

            // In BOTH mode the third panel is collapsed and the grid is rebuilt as two equal star
            // columns around a 10-pixel splitter column, so the two history grids share the width.
            if (m_BizMode == BizMode.BOTH)
            {
                this.lbl3.Visibility = System.Windows.Visibility.Collapsed;
                this.splitter2.Visibility = System.Windows.Visibility.Collapsed;
                this.pnl3.Visibility = System.Windows.Visibility.Collapsed;
                gridMain.ColumnDefinitions.Clear();

                ColumnDefinition leftcol = new ColumnDefinition();
                leftcol.Width = new GridLength(1, GridUnitType.Star);

                ColumnDefinition splitter = new ColumnDefinition();
                splitter.Width = new GridLength(10, GridUnitType.Pixel);

                ColumnDefinition rightcol = new ColumnDefinition();
                rightcol.Width = new GridLength(1, GridUnitType.Star);

                gridMain.ColumnDefinitions.Add(leftcol);
                gridMain.ColumnDefinitions.Add(splitter);
                gridMain.ColumnDefinitions.Add(rightcol);
            }

            if (_ccode != -1)
            {
                m_iCcode = _ccode;
            }

            this.pcode = _pcode;
            this.Refresh_Clear();
            this.Refresh_Buy();
            this.Refresh_Sale();
            // Refresh_Prod must run before Referesh_MulPriceList, because PriceCal reads the
            // m_fBasePrice that Refresh_Prod sets.
            this.Refresh_Prod();

            this.Referesh_MulPriceList();
        }
        void Refresh_Buy()
        {
            this.dataGrid1.ItemsSource = null;

            // Buy history comes from the buy_m master and buy_d detail tables.
            string sql = this.select_SQL("buy_m", "buy_d");

            if (m_dtTableBuy != null)
            {
                // The previous table is disposed before the new query result replaces it.
                m_dtTableBuy.Dispose();
            }
            // The wait cursor is shown during the query and reset on both exit paths.
            this.Cursor = Cursors.Wait;
            m_dtTableBuy = GVar.Db.GetDataTable(sql);

            //단골거래처의 구매이력 다시 sort.
            if (bCurrentCus == true)
            {
                // With customer-first on, only the first row whose ccode matches m_iCcode is
                // flagged. Rows arrive newest first, so this is the latest deal with that
                // customer. For example, rows for customers 7, 3, 3 with m_iCcode 3 flag the
                // second row.
                if (m_dtTableBuy.Rows.Count > 0)
                {
                    int iRowIndex = 0;
                    bool bFind = false;
                    foreach (DataRow dr in m_dtTableBuy.Rows)
                    {
                        iRowIndex++;
                        if (dr["ccode"].ToString() == m_iCcode.ToString())
                        {
                            dr["currentcustomer"] = "1";
                            bFind = true;
                            break;
                        }

                    }

                    if (bFind == true)
                    {
                        // iRowIndex ends one past the matched row's index, so this line targets
                        // the same row the loop flagged.
                        m_dtTableBuy.Rows[iRowIndex - 1]["currentcustomer"] = "1";
                        // Sorting currentcustomer desc lifts the flagged row to the top while the
                        // other rows keep their date, master and detail order. ToTable turns the
                        // sorted view into a new table, and that table is the one bound.
                        m_dtTableBuy.DefaultView.Sort = "currentcustomer desc, dealdate desc, midx desc, seq desc";
                        m_dtTableBuy = m_dtTableBuy.DefaultView.ToTable();
                    }

                }
            }

            // An empty result leaves the grid unbound.
            if (m_dtTableBuy == null || m_dtTableBuy.Rows.Count == 0)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }
            
            this.dataGrid1.ItemsSource = m_dtTableBuy;
            this.Cursor = Cursors.Arrow;
        }

        void Refresh_Sale()
        {
            this.dataGrid2.ItemsSource = null;

            // Sale history comes from sale_m and sale_d and goes through the same steps as
            // Refresh_Buy.
            string sql = this.select_SQL("sale_m", "sale_d");

            if (m_dtTableSale != null)
            {
                m_dtTableSale.Dispose();
            }
            this.Cursor = Cursors.Wait;
            m_dtTableSale = GVar.Db.GetDataTable(sql);

            //단골거래처의 판매이력 다시 sort.
            if (bCurrentCus == true)
            {
                if (m_dtTableSale.Rows.Count > 0)
                {
                    int iRowIndex = 0;
                    bool bFind = false;
                    foreach (DataRow dr in m_dtTableSale.Rows)
                    {
                        iRowIndex++;
                        if (dr["ccode"].ToString() == m_iCcode.ToString())
                        {
                            dr["currentcustomer"] = "1";
                            bFind = true;
                            break;
                        }

                    }

                    if (bFind == true)
                    {
                        m_dtTableSale.Rows[iRowIndex - 1]["currentcustomer"] = "1";
                        m_dtTableSale.DefaultView.Sort = "currentcustomer desc, dealdate desc, midx desc, seq desc";
                        m_dtTableSale = m_dtTableSale.DefaultView.ToTable();
                    }

                }
            }


            if (m_dtTableSale == null || m_dtTableSale.Rows.Count == 0)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            this.dataGrid2.ItemsSource = m_dtTableSale;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Builds the history query for one master/detail table pair, joining customers for the
        /// name and alias columns.
        /// </summary>
        string select_SQL(string mstTb, string detTb)
        {
            string sql = string.Empty;
            sql = " SELECT m.dealdate, d.price , d.qty, c.comp_name, c.comp_alias, m.ccode";

            //단가찾기 (거래처다를 경우) 단골거래처의 최근 거래건 찾기
            if (bCurrentCus == true)
            {
                // midx, seq and a zero currentcustomer column are added only here, and the
                // customer-first sort in Refresh_Buy and Refresh_Sale relies on them.
                sql += " , d.midx, d.seq, 0 AS currentcustomer ";
            }

            sql += " FROM " + mstTb + " AS m";
            sql += " INNER JOIN " + detTb + " AS d ON m.midx = d.midx";
            sql += " INNER JOIN customers AS c ON m.ccode = c.code";
            sql += " WHERE d.pcode = " + this.pcode;

            // Unless all-office view is on, only deals of the login user's office are listed.
            if (bAllOfficeView == false)
            {
                sql += " AND m.ocode = " + GVar.LoginUser.OfficeCode;
            }

            // Both dates are formatted as yyyy-MM-dd text inside # delimiters, the Access SQL date
            // literal form, and both ends of the range are included.
            sql += string.Format(" AND m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#"
                                    , this.dtpDate.SelectedDate1.ToString("yyyy-MM-dd")
                                    , this.dtpDate.SelectedDate2.ToString("yyyy-MM-dd"));

            // Newest deals come first; within a day, the higher master index and then the higher
            // detail seq come first.
            sql += " ORDER BY m.dealdate desc, m.midx desc, d.seq desc";

            return sql;
        }

        void Referesh_MulPriceList()
        {
            this.dataGrid4.ItemsSource = null;

            string sql = GetSqlMutilPriceName();

            string sqlWhere = string.Empty;

            // Filters tiers by product, by the mode's integer value as biztype, and by the login
            // office.
            sqlWhere += string.Format(" and a.pcode = {0}", this.pcode);
            sqlWhere += string.Format(" and a.biztype = {0}", (int)this.m_BizMode);
            sqlWhere += string.Format(" and a.ocode = {0}", GVar.LoginUser.OfficeCode);

            // Each clause starts with " and", and Substring(4) drops the first " and", so the text
            // reads "WHERE a.pcode = ... and ...".
            if (sqlWhere != string.Empty)
            {
                sql += " WHERE" + sqlWhere.Substring(4);
            }

            // Tiers are listed by their seq number.
            sql += " order by a.seq";

            if (m_dtTableMultiPrice != null)
            {
                m_dtTableMultiPrice.Dispose();
            }
            this.Cursor = Cursors.Wait;
            m_dtTableMultiPrice = GVar.Db.GetDataTable(sql);

            if (m_dtTableMultiPrice == null || m_dtTableMultiPrice.Rows.Count == 0)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            this.dataGrid4.ItemsSource = m_dtTableMultiPrice;
            // price_cal comes back from the query as 0 and is filled here for the bound rows.
            this.PriceCal();
            this.Cursor = Cursors.Arrow;
        }

        private string GetSqlMutilPriceName()
        {
            string sql = string.Empty;
            sql = " SELECT ";
            sql += " a.nidx, ";
            // Uses the tier name from multi_price_name when it is non-empty, and otherwise a label
            // built from the tier's seq. The LEFT JOIN keeps tiers that have no name row.
            sql += " IIF(IIF(ISNULL(b.pricename), '', b.pricename) = '', a.seq & '번 단가', b.pricename) as pricename, ";
            // Maps price_type 0, 1 and 2 to display labels for fixed, added and percent tiers.
            sql += " SWITCH(a.price_type = 0, '단가=' , a.price_type = 1 , '단가+', a.price_type = 2, '단가%')  as price_typename, ";
            // 0 as price_cal is a placeholder column that PriceCal overwrites.
            sql += " price_type, a.price, 0 as price_cal, a.seq  ";
            sql += " FROM multi_price as a  ";
            sql += " LEFT JOIN multi_price_name as b on (a.biztype = b.biztype and a.seq = b.seq) ";
            return sql;
        }
        /// <summary>
        /// Fills price_cal for each tier row from its type and value, using m_fBasePrice as the
        /// base.
        /// </summary>
        private void PriceCal()
        {
            int iPriceType;
            double dPrice;
            double dPriceCal;
            double dPrice_NonMulti = this.m_fBasePrice;
            dPriceCal = 0;

            for (int i = 0; i < m_dtTableMultiPrice.Rows.Count; i++)
            {
                DataRow row = m_dtTableMultiPrice.Rows[i];
                iPriceType = int.Parse(row["price_type"].ToString());
                dPrice = double.Parse(row["price"].ToString());

                // Type 0 is a fixed price, type 1 adds the value to the base, and type 2 takes
                // that percent of the base, rounded to the price decimals. With base 10000 and
                // value 15, type 1 gives 10015 and type 2 gives 1500.
                if (iPriceType == 0)
                {
                    dPriceCal = dPrice;
                }
                else if (iPriceType == 1)
                {
                    dPriceCal = dPrice_NonMulti + dPrice;
                }
                else if (iPriceType == 2)
                {
                    dPriceCal = Math.Round((dPrice_NonMulti * (dPrice / 100)), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
                }

                #region 원단위 처리
                int iRoundType; //0:사용 안함, 1:사사오입, 2:올림, 3:버림
                int iDigitNum = 0; //사사오입할 자리수

                // The setting is read for each row. A missing or unparsable value leaves 0, which
                // turns rounding off.
                int.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0", false), out iRoundType);

                int.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0", false), out iDigitNum);

                // Fixed tiers are never rounded.
                if (iPriceType != 0 && iRoundType != 0)
                {
                    // The step is 10 to the power of the digit count plus one, and a negative
                    // count acts like its absolute value. With 1 digit the step is 100, so 12345
                    // rounds to 12300, ceils to 12400 and floors to 12300.
                    double newDouble = Math.Pow(10, (Math.Abs(iDigitNum) + 1));

                    switch (iRoundType)
                    {
                        case 1: //사사오입
                            dPriceCal = Math.Round(dPriceCal / newDouble, MidpointRounding.AwayFromZero) * newDouble;
                            break;
                        case 2: //올림
                            dPriceCal = Math.Ceiling(dPriceCal / newDouble) * newDouble;
                            break;
                        case 3: //버림
                            dPriceCal = Math.Floor(dPriceCal / newDouble) * newDouble;
                            break;
                    }
                }
                #endregion

                row["price_cal"] = dPriceCal;
                // AcceptChanges keeps the computed value from leaving the row marked as modified.
                row.AcceptChanges();
            }

        }

        void Refresh_Prod()
        {
            string sql = string.Empty;
            string getCol = string.Empty;

            // SALE mode uses the sale setting to choose the base column; BUY and BOTH use the buy
            // setting. Each setting maps to a product_d column.
            if (m_BizMode == BizMode.SALE)
            {
                switch (GVar.ConfigDB.SaleMultiPriceBaseType.ToString())
                {
                    case "BuyPrice":
                        getCol = "buyprice";
                        break;
                    case "SalePrice":
                        getCol = "saleprice";
                        break;
                    case "BasePrice":
                        getCol = "baseprice";
                        break;
                }
            }
            else
            {
                switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString())
                {
                    case "BuyPrice":
                        getCol = "buyprice";
                        break;
                    case "SalePrice":
                        getCol = "saleprice";
                        break;
                    case "BasePrice":
                        getCol = "baseprice";
                        break;
                }
            }

            sql = " SELECT d.buyprice, d.saleprice, d.baseprice";
            sql += " FROM product_m AS m";
            sql += " INNER JOIN product_d AS d ON m.code = d.pcode";
            // Reads the product's detail row for the login office.
            sql += " WHERE m.code = " + this.pcode;
            sql += " AND d.ocode = " + GVar.LoginUser.OfficeCode;

            m_dtTableProd = GVar.Db.GetDataTable(sql);

            // With no row, m_fBasePrice is not updated; only the first row is read.
            if (m_dtTableProd.Rows.Count > 0)
            {
                m_fBasePrice = double.Parse(m_dtTableProd.Rows[0][getCol].ToString());
            }
        }

        private void dataview2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only left double-clicks pick a price.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // Sale history can be picked only in SALE mode.
            if (this.m_BizMode != BizMode.SALE) return;

            DataRowView drv = this.dataGrid2.GetRow(this.dataGrid2.View.FocusedRowHandle) as DataRowView;
            if (drv == null) return;
            // The price goes into both dPrice and the shared ApplyPrice before the event fires, so
            // handlers can read either one.
            this.dPrice = GMod.ConvertToDouble(drv["price"].ToString());

            DbObject.ProductTable.DataFind.ApplyPrice = dPrice;

            ucMouseDoubleClicked(this, new PriceFindEventArgs(this.m_BizMode));
        }

        /// <summary>
        /// A tier row can be picked in any mode, and it hands back the computed price_cal column.
        /// </summary>
        private void dataview4_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            DataRowView drv = this.dataGrid4.GetRow(this.dataGrid4.View.FocusedRowHandle) as DataRowView;
            // Reads the computed price_cal value, so the chosen price already includes the
            // base-price step and any rounding.
            this.dPrice = GMod.ConvertToDouble(drv["price_cal"].ToString());

            DbObject.ProductTable.DataFind.ApplyPrice = dPrice;

            ucMouseDoubleClicked(this, new PriceFindEventArgs(this.m_BizMode));
        }
        /// <summary>
        /// Carries the mode that was active when the price was picked.
        /// </summary>
        public class PriceFindEventArgs : EventArgs
        {
            private BizMode mBizmode;
            public PriceFindEventArgs(BizMode m_BizMode)
            {
                mBizmode = m_BizMode;
                BizMode = m_BizMode;
            }

            public BizMode BizMode { get; set; }

        }
        
        /// <summary>
        /// Whether history covers all offices instead of only the login office; InitControls sets
        /// it.
        /// </summary>
        bool bAllOfficeView;
        bool bCurrentCus;//단가찾기 (거래처다를 경우) 단골거래처의 최근 거래건 찾기
        int m_iCcode = -1;//단가찾기 (거래처다를 경우) 단골거래처의 최근 거래건 찾기


        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
        }

        private void dataview1_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // Buy history can be picked only in BUY mode. In BOTH mode, neither history grid
            // responds, so only tiers can be picked.
            if (this.m_BizMode != BizMode.BUY)
                return;

            DataRowView drv = this.dataGrid1.GetRow(this.dataGrid1.View.FocusedRowHandle) as DataRowView;
            this.dPrice = GMod.ConvertToDouble(drv["price"].ToString());

            DbObject.ProductTable.DataFind.ApplyPrice = dPrice;

            ucMouseDoubleClicked(this, new PriceFindEventArgs(this.m_BizMode));
        }

        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Each grid saves its layout when its current column or item changes, when the mouse
            // leaves it, and on unload.
            this.dataGrid1.MjSaveLayout();
        }

        private void dataGrid1_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.dataGrid1.MjSaveLayout();
        }

        private void dataGrid2_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            this.dataGrid2.MjSaveLayout();
        }

        private void dataGrid2_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.dataGrid2.MjSaveLayout();
        }

        private void dataGrid4_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            this.dataGrid4.MjSaveLayout();
        }

        private void dataGrid4_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.dataGrid4.MjSaveLayout();
        }
    }
}
