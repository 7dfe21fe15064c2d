/*
 * Sets up the report screen's nine result grids and the search inputs that feed the first one.
 * InitSpread gives every grid the shared style, then number formats and footer totals per column,
 * with decimal places read from GVar.ConfigDB. It also shows or hides the box and piece quantity
 * columns on the first three grids according to GVar.IsBoxUse. InitLoadPlace fills cmbLoadPlace
 * with the distinct non-empty load places, optionally narrowed by two codes. The product search
 * handlers only set dataGrid1's ItemsSource to null, so results from earlier criteria are not left
 * on screen once the criteria change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MjWpfControls;
using System.Data.Common;
using DevExpress.Xpf.Grid;
using System.ComponentModel.Design;
using MjLib;
using DevExpress.Data;
using ICSharpCode.SharpZipLib.Zip;
using J3Main.Modules;
using MjLib.DB;

namespace J3Main
{
    public partial class BuySaleTypeReportUC : MdiChildCommon   
    {
        #region 그리드 스타일

        /// <summary>
        /// Reads radioPrice and GVar.IsBoxUse at the moment it runs, so the formats and column
        /// visibility it sets match those values as they stand at that call. Every grid gets the
        /// common style before any of its per-column settings.
        /// </summary>
        void InitSpread()
        {
            // The same m_cfgGrid and the same owner (this) are passed to all nine grids.
            dataGrid1.SetMjStyle(m_cfgGrid, this);
            dataGrid2.SetMjStyle(m_cfgGrid, this);
            dataGrid3.SetMjStyle(m_cfgGrid, this);
            dataGrid4.SetMjStyle(m_cfgGrid, this);
            dataGrid5.SetMjStyle(m_cfgGrid, this);
            dataGrid6.SetMjStyle(m_cfgGrid, this);
            dataGrid7.SetMjStyle(m_cfgGrid, this);
            dataGrid8.SetMjStyle(m_cfgGrid, this);
            dataGrid9.SetMjStyle(m_cfgGrid, this);

            // 수량
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            // Money columns take OptPriceDecNum decimals while qty above takes OptQtyDecNum; for
            // example, with OptQtyDecNum 2 and OptPriceDecNum 0, a row shows qty as 1.50 and
            // tot_amt as 3000.
            dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);

            // SummaryItemType.Custom footers are totalled by MjDataGrid's CustomSummary handler
            // over the data rows, leaving out subtotal rows (as on dataGrid6 and dataGrid7).
            dataGrid1.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("price", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);



            // 입고리스트
            dataGrid2.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid2.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);

            // dataGrid2 uses the two-argument AddTotalSummary with no SummaryItemType, unlike
            // dataGrid1, so its footers do not go through the Custom summary path.
            dataGrid2.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid2.AddTotalSummary("price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid2.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum);


            // 출고리스트
            dataGrid3.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            // Unlike dataGrid1 and dataGrid2, no price format or price total is set for dataGrid3,
            // and the same holds for dataGrid4 below.
            dataGrid3.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid3.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid3.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid3.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);


            dataGrid3.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid3.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid3.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid3.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid3.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum);


            // 반품리스트
            dataGrid4.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid4.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid4.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid4.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid4.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);

            dataGrid4.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid4.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid4.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid4.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid4.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum);


            // 재고
            dataGrid5.SetColumnTypeNumber("tot_amt", radioPrice.IsChecked == true ? GVar.ConfigDB.OptPriceDecNum : GVar.ConfigDB.OptAmtDecNum);

            // The tot_amt format set just above chooses its decimals when InitSpread runs: a
            // checked radioPrice gives OptPriceDecNum, and unchecked or null gives OptAmtDecNum.
            dataGrid5.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum);


            // 입출재고 detail
            dataGrid6.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid6.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid6.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid6.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid6.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);

            // dataGrid6 and dataGrid7 pass SummaryItemType.Custom like dataGrid1, while dataGrid8
            // below uses the plain overload for the same five columns.
            dataGrid6.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid6.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid6.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid6.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid6.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);


            // 입출재고 합산
            dataGrid7.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid7.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid7.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid7.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid7.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);

            dataGrid7.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid7.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid7.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid7.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            dataGrid7.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);


            // 입출재고 상세
            dataGrid8.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid8.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid8.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid8.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid8.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum);

            dataGrid8.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid8.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum);
            dataGrid8.AddTotalSummary("vat", GVar.ConfigDB.OptPriceDecNum);
            dataGrid8.AddTotalSummary("dc", GVar.ConfigDB.OptPriceDecNum);
            dataGrid8.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum);


            // 현금흐름
            dataGrid9.SetColumnTypeNumber("prev_price", GVar.ConfigDB.OptPriceDecNum);
            // Each of the eight cash-flow columns is a money amount, so all of them take
            // OptPriceDecNum and each also gets a plain footer total.
            dataGrid9.SetColumnTypeNumber("sale_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.SetColumnTypeNumber("recv_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.SetColumnTypeNumber("dc_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.SetColumnTypeNumber("bal_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.SetColumnTypeNumber("daysale_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.SetColumnTypeNumber("dayrecv_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.SetColumnTypeNumber("daydc_price", GVar.ConfigDB.OptPriceDecNum);


            dataGrid9.AddTotalSummary("prev_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("sale_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("recv_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("dc_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("bal_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("daysale_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("dayrecv_price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid9.AddTotalSummary("daydc_price", GVar.ConfigDB.OptPriceDecNum);

            #region ##### Box 사용  ##### 
            // box_qty and piece_qty on dataGrid1 to dataGrid3 are switched as a unit. Visible,
            // AllowPrinting and ShowInColumnChooser change together, so a hidden column is neither
            // printed nor offered in the column chooser.
            if (GVar.IsBoxUse)
            {
                dataGrid1.Columns["box_qty"].Visible = true;
                dataGrid1.Columns["box_qty"].AllowPrinting = true;
                dataGrid1.Columns["box_qty"].ShowInColumnChooser = true;

                dataGrid1.Columns["piece_qty"].Visible = true;
                dataGrid1.Columns["piece_qty"].AllowPrinting = true;
                dataGrid1.Columns["piece_qty"].ShowInColumnChooser = true;

                dataGrid2.Columns["box_qty"].Visible = true;
                dataGrid2.Columns["box_qty"].AllowPrinting = true;
                dataGrid2.Columns["box_qty"].ShowInColumnChooser = true;

                dataGrid2.Columns["piece_qty"].Visible = true;
                dataGrid2.Columns["piece_qty"].AllowPrinting = true;
                dataGrid2.Columns["piece_qty"].ShowInColumnChooser = true;

                dataGrid3.Columns["box_qty"].Visible = true;
                dataGrid3.Columns["box_qty"].AllowPrinting = true;
                dataGrid3.Columns["box_qty"].ShowInColumnChooser = true;

                dataGrid3.Columns["piece_qty"].Visible = true;
                dataGrid3.Columns["piece_qty"].AllowPrinting = true;
                dataGrid3.Columns["piece_qty"].ShowInColumnChooser = true;

                
                // Box and piece counts get 0 decimals whatever the config says; the three flags
                // are passed the same way for all six columns.
                dataGrid1.SetColumnTypeNumber("box_qty", 0, true, false, true); //박스
                dataGrid1.SetColumnTypeNumber("piece_qty", 0, true, false, true); //개

                dataGrid2.SetColumnTypeNumber("box_qty",0, true, false, true); //박스
                dataGrid2.SetColumnTypeNumber("piece_qty", 0, true, false, true); //개

                dataGrid3.SetColumnTypeNumber("box_qty", 0, true, false, true); //박스
                dataGrid3.SetColumnTypeNumber("piece_qty", 0, true, false, true); //개

                
              
                // Footer totals for the box and piece columns are added only in this branch, so
                // with box use off these grids have no totals for them.
                dataGrid1.AddTotalSummary("box_qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Custom);
                dataGrid1.AddTotalSummary("piece_qty", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);

                dataGrid2.AddTotalSummary("box_qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Custom);
                dataGrid2.AddTotalSummary("piece_qty", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);

                dataGrid3.AddTotalSummary("box_qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Custom);


                dataGrid3.AddTotalSummary("piece_qty", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Custom);
            }
            else
            {
                // This branch only hides the six columns; it sets no format or total for them.
                dataGrid1.Columns["box_qty"].Visible = false;
                dataGrid1.Columns["box_qty"].AllowPrinting = false;
                dataGrid1.Columns["box_qty"].ShowInColumnChooser = false;

                dataGrid1.Columns["piece_qty"].Visible = false;
                dataGrid1.Columns["piece_qty"].AllowPrinting = false;
                dataGrid1.Columns["piece_qty"].ShowInColumnChooser = false;

                dataGrid2.Columns["box_qty"].Visible = false;
                dataGrid2.Columns["box_qty"].AllowPrinting = false;
                dataGrid2.Columns["box_qty"].ShowInColumnChooser = false;

                dataGrid2.Columns["piece_qty"].Visible = false;
                dataGrid2.Columns["piece_qty"].AllowPrinting = false;
                dataGrid2.Columns["piece_qty"].ShowInColumnChooser = false;

                dataGrid3.Columns["box_qty"].Visible = false;
                dataGrid3.Columns["box_qty"].AllowPrinting = false;
                dataGrid3.Columns["box_qty"].ShowInColumnChooser = false;

                dataGrid3.Columns["piece_qty"].Visible = false;
                dataGrid3.Columns["piece_qty"].AllowPrinting = false;
                dataGrid3.Columns["piece_qty"].ShowInColumnChooser = false;
            }
            #endregion ##### Box 사용  ##### 
            // Runs after all grid setup; the background chosen for backPanel depends on m_bizMode.
            ControlsUtil.SetDocumentPanelBackground(backPanel, m_bizMode);
        }

        #endregion 그리드 스타일
        #region 적재위치

        //적재위치 목록 (cmbLoadPlace)
        void InitLoadPlace(object _ocode, object _scode)
        {
            // A null code stays 0, which leaves its filter out of the query. A non-null code is
            // parsed from its ToString text by int.Parse, which throws on non-numeric text before
            // the try block is reached, so that exception goes to the caller.
            int ocode = 0;
            int scode = 0;
            if (_ocode != null)
            {
                ocode = int.Parse(_ocode.ToString());
            }

            if (_scode != null)
            {
                scode = int.Parse(_scode.ToString());
            }

            string sql = string.Empty;
            sql = "SELECT DISTINCT loadplace FROM product_loadplace ";
            // WHERE 1=1 lets each optional filter below be appended with a leading AND, whether or
            // not an earlier filter was added.
            sql += " WHERE 1=1 ";

            // Only positive codes add a condition; 0 or a negative value means no filter on that
            // code. Example: ocode 3 and scode 0 give a query that filters on ocode = 3 and
            // loadplace <> '', ordered by loadplace, with no scode condition.
            if (ocode > 0)
            {
                sql += " AND ocode = " + ocode;
            }


            // Empty load places are excluded by the query; the single blank entry in the list is
            // added by hand further down.
            sql += " AND loadplace <> '' ";
            if (scode > 0)
            {
                sql += " AND scode = " + scode;
            }

            sql += " ORDER BY loadplace ";

            // The list is cleared before the query, so a failed read leaves the combo empty or
            // holding only the entries read so far.
            cmbLoadPlace.Items.Clear();
            DbDataReader dr = null;
            try
            {
                // When ExecuteReader reports failure, the method returns with the list already
                // cleared and without the blank entry.
                if (!GVar.Db.ExecuteReader(sql, out dr, true))
                    return;

                // The blank entry goes first, ahead of the load places, which the query returns
                // sorted and without duplicates.
                cmbLoadPlace.Items.Add("");
                while (dr.Read())
                {
                    cmbLoadPlace.Items.Add(dr["loadplace"].ToString());
                }
            }
            catch (Exception ee)
            {
                // Errors are handed to GMod.ExceptionCommon and not rethrown; entries added before
                // the error stay in the combo.
                GMod.ExceptionCommon(ee);
                return;
            }
            finally
            {
                // The reader is closed on every path out of the try once it has been assigned,
                // including the early return and the catch.
                if (dr != null)
                    dr.Close();
            }
        }

        #endregion 적재위치
        #region 분류별 상품

        // 상품검색
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // Opens the category popup in search mode as a modal dialog owned by this control's
            // Owner.
            bool? isOpen;
            ProductCategoryPopUpWindow fm = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            fm.Owner = this.Owner;

            isOpen = fm.ShowDialog();
            // Nothing from the dialog is read here. A true result only empties dataGrid1, and a
            // false or null result leaves the grid as it is.
            if ((isOpen != null) && ((bool)isOpen == true))
            {
                dataGrid1.ItemsSource = null;
            }
            return;
        }

        //상품명
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // The grid is cleared after every find, whether succ is true or false.
            dataGrid1.ItemsSource = null;

        }

        // 상품분류 
        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no removed items there was no earlier selection, such as on the first
            // selection, so the grid is left alone; any real change of category clears dataGrid1.
            if (e.RemovedItems.Count == 0) 
                return;

            dataGrid1.ItemsSource = null;
        }
        #endregion 분류별 상품

        

    }
}
