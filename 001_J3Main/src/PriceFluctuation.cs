/// <summary>
/// PriceFluctuation.xaml에 대한 상호 작용 논리
/// </summary>

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduler;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Editors;
using MjLib;
using MjWpfControls;
using J3Main;
using J3Main.DbObject;

namespace J3Main
{
    // 단가변동표
    public partial class PriceFluctuation : UserControl
    {
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;

        DataTable m_dtTableProd;
        DataTable m_dtTableBuy1;
        DataTable m_dtTableSale1;

        BizMode m_BizMode;

        public int pcode, ccode;
        double m_fBasePrice;

        public PriceFluctuation()
        {
            // In the designer this returns before InitializeComponent, so no controls, config or
            // data are set up there.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            InitializeComponent();

            // Both configs must be loaded before InitControls, because InitSpread hands m_cfgGrid
            // to every grid and RefreshPosition reads panel switches from m_cfgForm.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            InitControls();
        }


        /// <summary>
        /// Runs from the constructor and again the first time the control becomes visible, so each
        /// step just assigns values and repeating it does no harm.
        /// </summary>
        bool InitControls()
        {
            InitSpread();

            dtpDate.SelectedDate2 = DateTime.Now;
            // The default query range is the last 365 days up to today, and select_SQL reads both
            // dates.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate2.AddDays(-365);

            // The saved setting defaults to "False", so the all-offices box starts unchecked for a
            // new user.
            chkAllOffice.IsChecked = Boolean.Parse(m_cfgForm.GetValue("단가변동표_전체거래처보기", false.ToString()));
            // Only office admins and admins may widen the query past their own office; for anyone
            // else the saved setting is overridden and the box is locked.
            if (!GVar.LoginUser.IsOfficeAdmin && !GVar.LoginUser.IsAdmin)
            {
                chkAllOffice.IsEnabled = false;
                chkAllOffice.IsChecked = false;
            }

            // The buy panel is swapped for its hidden counterpart and the grid's price column is
            // hidden only when both hold: the user may not see buy prices and the displayed
            // product price comes from the buy price.
            if (GVar.Auth.IsShowBuyPrice == false && GVar.ConfigDB.BuyMultiPriceBaseType.ToString() == "BuyPrice")
            {
                dock_buy.Visibility = Visibility.Collapsed;
                dock_buy_hide.Visibility = Visibility.Visible;

                dataGrid1.SetColumnHidden("price", true);
            }

            return true;
        }
        /// <summary>
        /// All three history grids get the same footer style and number formatting, with decimal
        /// places for qty and price taken from the database config, and then the panel layout is
        /// applied.
        /// </summary>
        void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.CUSTOM_FOOTER_FIXED_TOTAL, MjDataGrid.CustomSummaryType.None, true);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false);

            dataGrid2.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.CUSTOM_FOOTER_FIXED_TOTAL, MjDataGrid.CustomSummaryType.None, true);
            dataGrid2.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid2.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false);

            dataGrid3.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.CUSTOM_FOOTER_FIXED_TOTAL, MjDataGrid.CustomSummaryType.None, true);
            dataGrid3.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid3.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false);

            RefreshPosition();
        }
        /// <summary>
        /// Builds the full three-panel layout with five columns: star, 10 px, star, 10 px, star.
        /// Panels and labels go in columns 0, 2 and 4, and the two splitters in columns 1 and 3.
        /// RefreshPosition always starts from this state and only removes from it.
        /// </summary>
        void ResetPosion()
        {
            gridMain.ColumnDefinitions.Clear();

            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            ColumnDefinition c3 = new ColumnDefinition();
            ColumnDefinition c4 = new ColumnDefinition();
            ColumnDefinition c5 = new ColumnDefinition();

            c1.Width = new GridLength(1, GridUnitType.Star);
            c2.Width = new GridLength(10, GridUnitType.Pixel);
            c3.Width = new GridLength(1, GridUnitType.Star);
            c4.Width = new GridLength(10, GridUnitType.Pixel);
            c5.Width = new GridLength(1, GridUnitType.Star);

            gridMain.ColumnDefinitions.Add(c1);
            gridMain.ColumnDefinitions.Add(c2);
            gridMain.ColumnDefinitions.Add(c3);
            gridMain.ColumnDefinitions.Add(c4);
            gridMain.ColumnDefinitions.Add(c5);

            lbl1.Visibility = Visibility.Visible;
            pnl1.Visibility = Visibility.Visible;
            lbl2.Visibility = Visibility.Visible;
            pnl2.Visibility = Visibility.Visible;
            lbl3.Visibility = Visibility.Visible; 
            pnl3.Visibility = Visibility.Visible;
            splitter1.Visibility = Visibility.Visible;
            splitter2.Visibility = Visibility.Visible;

            Grid.SetColumn(lbl1, 0);
            Grid.SetColumn(lbl2, 2);
            Grid.SetColumn(lbl3, 4);
            Grid.SetColumn(pnl1, 0);
            Grid.SetColumn(splitter1, 1);
            Grid.SetColumn(pnl2, 2);
            Grid.SetColumn(splitter2, 3);
            Grid.SetColumn(pnl3, 4);
        }       
        /// <summary>
        /// Shows the buy, sale and customer panels according to three form settings, each
        /// defaulting to "True".
        /// </summary>
        void RefreshPosition()
        {
            int iCnt = 0;

            bool isBuy = false;
            bool isSale = false;
            bool isCust = false;

            if (m_cfgForm.GetValue("그리드_최근매입이력", "True") == "True") { iCnt += 1; isBuy = true; }
            if (m_cfgForm.GetValue("그리드_최근판매이력", "True") == "True") { iCnt += 1; isSale = true; }
            if (m_cfgForm.GetValue("그리드_거래처판매이력", "True") == "True") { iCnt += 1; isCust = true; }

            ResetPosion();

            // If all three are enabled, the layout from ResetPosion is final. If none is enabled,
            // no branch below matches, so the three-panel layout also remains.
            if (iCnt == 3) return;

            if (iCnt == 2)
            {
                gridMain.ColumnDefinitions.Clear();

                ColumnDefinition c1 = new ColumnDefinition();
                ColumnDefinition c2 = new ColumnDefinition();
                ColumnDefinition c3 = new ColumnDefinition();

                c1.Width = new GridLength(1, GridUnitType.Star);
                c2.Width = new GridLength(10, GridUnitType.Pixel);
                c3.Width = new GridLength(1, GridUnitType.Star);

                gridMain.ColumnDefinitions.Add(c1);
                gridMain.ColumnDefinitions.Add(c2);
                gridMain.ColumnDefinitions.Add(c3);

                // Buy plus sale keeps columns 0 and 2 as placed by ResetPosion, so only the third
                // panel and the second splitter are hidden.
                if (isBuy == true && isSale == true)
                {
                    splitter2.Visibility = Visibility.Collapsed;
                    lbl3.Visibility = Visibility.Collapsed;
                    pnl3.Visibility = Visibility.Collapsed;
                }
                else if (isBuy == true && isCust == true)
                {
                    splitter2.Visibility = Visibility.Collapsed;
                    lbl2.Visibility = Visibility.Collapsed;
                    pnl2.Visibility = Visibility.Collapsed;
                }
                else if (isSale == true && isCust == true)
                {
                    splitter1.Visibility = Visibility.Collapsed;
                    lbl1.Visibility = Visibility.Collapsed;
                    pnl1.Visibility = Visibility.Collapsed;

                    Grid.SetColumn(lbl2, 0);
                    Grid.SetColumn(lbl3, 2);
                    Grid.SetColumn(pnl2, 0);
                    Grid.SetColumn(pnl3, 2);
                    Grid.SetColumn(splitter2, 1);
                }
            }            
            else if (iCnt == 1)
            {
                gridMain.ColumnDefinitions.Clear();

                ColumnDefinition c1 = new ColumnDefinition();
                c1.Width = new GridLength(1, GridUnitType.Star);
                gridMain.ColumnDefinitions.Add(c1);

                splitter1.Visibility = Visibility.Collapsed;
                splitter2.Visibility = Visibility.Collapsed;

                if (isBuy == true)
                {
                    Grid.SetColumn(lbl1, 0);
                    Grid.SetColumn(pnl1, 0);

                    lbl2.Visibility = Visibility.Collapsed;
                    pnl2.Visibility = Visibility.Collapsed;

                    lbl3.Visibility = Visibility.Collapsed;
                    pnl3.Visibility = Visibility.Collapsed;
                }
                else if (isSale == true)
                {
                    Grid.SetColumn(lbl2, 0);
                    Grid.SetColumn(pnl2, 0);

                    lbl1.Visibility = Visibility.Collapsed;
                    pnl1.Visibility = Visibility.Collapsed;

                    lbl3.Visibility = Visibility.Collapsed;
                    pnl3.Visibility = Visibility.Collapsed;
                }
                else if (isCust == true)
                {
                    Grid.SetColumn(lbl3, 0);
                    Grid.SetColumn(pnl3, 0);

                    lbl1.Visibility = Visibility.Collapsed;
                    pnl1.Visibility = Visibility.Collapsed;

                    lbl2.Visibility = Visibility.Collapsed;
                    pnl2.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Clears the three grids and the product text boxes so stale data from the previous
        /// product is not shown if a query returns nothing.
        /// </summary>
        public void Refresh_Clear()
        {
            dataGrid1.ItemsSource = null;
            dataGrid2.ItemsSource = null;
            dataGrid3.ItemsSource = null;

            txtPrice.Text = String.Empty;
            txtProdName.Text = String.Empty;
            txtUnit.Text = String.Empty;
        }
        /// <summary>
        /// Reuses the mode and codes stored by the last Refresh(...) call. Before any such call,
        /// pcode and ccode are 0.
        /// </summary>
        public void Refresh()
        {
            Refresh(m_BizMode, pcode, ccode);
        }
        /// <summary>
        /// Stores the parameters first because Refresh_Prod, Refresh_Buy, Refresh_Sale and
        /// select_SQL all read the fields rather than taking arguments.
        /// </summary>
        public void Refresh(BizMode _bizmode, int _pcode, int _ccode)
        {
            m_BizMode = _bizmode;
            pcode = _pcode;
            ccode = _ccode;

            Refresh_Clear();

            Refresh_Prod();
            Refresh_Buy();
            Refresh_Sale();
        }

        /// <summary>
        /// Loads the product header for pcode in the login office. The price shown is the buyprice,
        /// saleprice or baseprice column chosen by the configured base type, and the label text
        /// names which one it is.
        /// </summary>
        void Refresh_Prod()
        {
            string strSql = string.Empty;

            string field = string.Empty;
            switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString())
            {
                case "BuyPrice" :
                    {
                        lblPriceName.Content = "매입단가:";
                        field = "buyprice";
                    } break;
                case "SalePrice" :
                    {
                        lblPriceName.Content = "매출단가:";
                        field = "saleprice";
                    } break;
                case "BasePrice" :
                    {
                        lblPriceName.Content = "기준단가:";
                        field = "baseprice";
                    } break;
            }

            // The second label mirrors the first so both price captions match the chosen column.
            lblPriceName2.Content = lblPriceName.Content;

            strSql = " SELECT m.code,  m.name, m.norm, m.unit, m.prod_cate_code, d.buyprice, d.saleprice, d.baseprice";
            strSql += " FROM product_m AS m";
            strSql += " INNER JOIN product_d AS d ON m.code = d.pcode";
            strSql += " WHERE m.code = " + pcode;
            strSql += " AND d.ocode = " + GVar.LoginUser.OfficeCode;

            m_dtTableProd = GVar.Db.GetDataTable(strSql);
            // When no product row exists for this office, the text boxes stay empty from
            // Refresh_Clear and m_fBasePrice keeps its previous value.
            if (m_dtTableProd.Rows.Count > 0)
            {
                txtProdName.Text = m_dtTableProd.Rows[0]["name"].ToString();
                m_fBasePrice = double.Parse(m_dtTableProd.Rows[0][field].ToString());
                txtPrice.Text = m_fBasePrice.ToString();
                // The password box holds the same price text for the hidden view used when buy
                // prices are not shown.
                txtBuyPrice_Hide.Password = txtPrice.Text;
                txtUnit.Text = m_dtTableProd.Rows[0]["unit"].ToString();
            }

            // Stock is looked up for the login user's own storehouse.
            SetStockQnt(pcode, GVar.LoginUser.StoreHouseCode);
        }

        void SetStockQnt(int _iPcode, int _iScode)
        {
            StockCurrentTable.GetQty(GVar.Db, _iPcode, GVar.LoginUser.OfficeCode, _iScode);
        }

        /// <summary>
        /// Fills the buy-history grid from buy_m and buy_d using the shared query. The previous
        /// table is disposed before it is replaced.
        /// </summary>
        void Refresh_Buy()
        {
            dataGrid1.ItemsSource = null;

            string strSql = select_SQL("buy_m", "buy_d");

            if (m_dtTableBuy1 != null) m_dtTableBuy1.Dispose();

            this.Cursor = Cursors.Wait;

            m_dtTableBuy1 = GVar.Db.GetDataTable(strSql);
            // On an empty or null result the grid stays unbound and the wait cursor is still
            // restored.
            if (m_dtTableBuy1 == null || m_dtTableBuy1.Rows.Count == 0)
            {                
                this.Cursor = Cursors.Arrow;
                return;
            }

            dataGrid1.ItemsSource = m_dtTableBuy1;

            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// One sales query feeds two grids. dataGrid3 shows every matching sale of the product, and
        /// dataGrid2 shows only the rows for the current customer.
        /// </summary>
        void Refresh_Sale()
        {
            dataGrid2.ItemsSource = null;
            dataGrid3.ItemsSource = null;

            string strSql = select_SQL("sale_m", "sale_d");

            if (m_dtTableSale1 != null) m_dtTableSale1.Dispose();

            this.Cursor = Cursors.Wait;

            m_dtTableSale1 = GVar.Db.GetDataTable(strSql);
            if (m_dtTableSale1 == null || m_dtTableSale1.Rows.Count == 0)
            {                
                this.Cursor = Cursors.Arrow;
                return;
            }

            dataGrid3.ItemsSource = m_dtTableSale1;

            // Filters in memory with a DataTable expression, for example ccode = 15, rather than
            // running a second query.
            DataRow[] dr = m_dtTableSale1.Select("ccode = " + ccode);
            // CopyToDataTable throws on an empty sequence, so dataGrid2 is left empty when the
            // customer has no sales in the range.
            if (dr.Length > 0)
            {
                DataTable dt = dr.CopyToDataTable();
                dataGrid2.ItemsSource = dt;
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Builds the history query for one master and detail pair. Master and detail are joined on
        /// midx, customers on ccode, and the rows are limited to the current pcode.
        /// </summary>
        private string select_SQL(string mstTb, string detTb)
        {
            string strSql = string.Empty;

            strSql = " SELECT m.dealdate, d.price , d.qty, c.comp_name, c.comp_alias, m.ccode";
            strSql += " FROM " + mstTb + " AS m";
            strSql += " INNER JOIN " + detTb + " AS d ON m.midx = d.midx";
            strSql += " INNER JOIN customers AS c ON m.ccode = c.code";
            strSql += " WHERE d.pcode = " + pcode;

            // IsChecked is a nullable bool, so only an explicit false adds the office filter.
            // Checked or null searches all offices.
            if (chkAllOffice.IsChecked == false)
            {
                strSql += " AND m.ocode = " + GVar.LoginUser.OfficeCode;
            }

            // The dates are already formatted strings, so the format specifiers pass them through
            // unchanged and the range becomes #yyyy-MM-dd# literals with both ends inclusive under
            // BETWEEN.
            strSql += string.Format(" AND m.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.SelectedDate1.ToString("yyyy-MM-dd"), dtpDate.SelectedDate2.ToString("yyyy-MM-dd"));

            // Newest deals come first.
            strSql += " ORDER BY m.dealdate desc";

            return strSql;
        }

        /// <summary>
        /// Set after the first visible load so that later visibility changes do not initialise and
        /// query again.
        /// </summary>
        bool isCreated = false;
        #region 이벤트 처리

        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true && isCreated == false)
            {
                InitControls();
                Refresh(m_BizMode, pcode, ccode);
                isCreated = true;
            }
        }
        /// <summary>
        /// Each grid's column layout is saved when the control unloads.
        /// </summary>
        private void Border_Unloaded(object sender, RoutedEventArgs e)
        {
            dataGrid1.MjSaveLayout();
            dataGrid2.MjSaveLayout();
            dataGrid3.MjSaveLayout();
        }
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            Refresh(m_BizMode, pcode, ccode);
        }
        /// <summary>
        /// Only when the dialog returns true is the panel layout rebuilt from the current m_cfgForm
        /// values. No data is queried again.
        /// </summary>
        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            Window win = new PriceFluctuationOptionWindow(m_cfgForm, m_BizMode);
            var res = win.ShowDialog();
            if (res != true) return;

            RefreshPosition();
        }

        /// <summary>
        /// Only saves the choice. The grids change on the next Refresh, when select_SQL reads the
        /// box again.
        /// </summary>
        private void chkAllOffice_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("단가변동표_전체거래처보기", chkAllOffice.IsChecked.ToString());
        }

        #endregion
    }
}
