/*
 * Builds an outstanding-order balance report. For each product it lists open purchase-order and
 * sales-order quantities, meaning ordered quantity minus quantity already shipped. After each
 * product's rows it adds a subtotal row carrying current stock, three balance figures and a
 * minimum stock quantity. InitControls fills the filter combos and restores check box,
 * date-category and product group settings from m_cfgForm, and the change handlers write those
 * settings back. RefreshSheet assembles SQL text from the current filters, builds every WHERE
 * clause with GetWhereSQL, binds the main result in m_dtTable to dataGrid1, and then fills the
 * subtotal rows with per-product lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using J3Main.Modules;
using J3Main.DbObject;
using MjLib;
using MjWpfForms;
using J3Main.UserControls;
using MjWpfControls;

namespace J3Main
{
	/// <summary>
	/// OrderBalanceReportUC.xaml에 대한 상호 작용 논리
	/// </summary>
	/// 
       [System.ComponentModel.DesignTimeVisible(false)]
    public partial class OrderBalanceReportUC : MdiChildCommon
    {
        //고객구분으로 쿼리했다면 거래처가 없을수도 있으니... 데이타 테이블을 따로 남겨둔다... 나중에 출력및 엑셀 뿌릴때 씀..
        //전역변수, 출력과 엑셀을 사용하는 루틴때 사용, 항상 refresh되면 new로 overwrite됨...
        System.Data.DataTable m_dtTable;    

        /// <summary>
        /// Per-form settings store, looked up by this class's type name; it holds the persisted
        /// check box states, date category and product group values.
        /// </summary>
        IConfigManager m_cfgForm;
        /// <summary>
        /// Grid settings looked up by the form config's ID; InitSpread hands it to
        /// dataGrid1.SetMjStyle.
        /// </summary>
        IConfigManager m_cfgGrid;

         /// <summary>
         /// The numeric values match the literal type column that RefreshSheet's queries emit: 0
         /// for purchase-order rows and 1 for sales-order rows.
         /// </summary>
         private enum BuySaleOrdType
        {
            ORD_BUY = 0, ORD_SALE = 1, BuySaleOrdType_COUNT = 2
        }

        public OrderBalanceReportUC()
        {
            InitializeComponent();
            //2. 컨픽정의(원래 jegos에서 하던... 생성자 부분)
            m_cfgForm = GMod.GetUserConfig(GetType().Name);//서버에 저장할 폼별 정보.
            // Must run after m_cfgForm is assigned, because the grid config is keyed by
            // m_cfgForm.GetID().
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());//폼별 해당정보...
        }

        //=======================================================================================================    
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // A false result means LoadedCommon or setup refused the form, so the window is closed
            // before any query runs.
            if (!InitControls()) { Close(); return; }
        }
        //=======================================================================================================    
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5, F7 and F8 act only with no modifier held, so Ctrl+F5 and similar combinations
            // fall through to other handlers.
            switch (e.Key)
            {
                case Key.F5:
                    if (Keyboard.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnQuery);
                    break;
                case Key.F7:
                    if (Keyboard.Modifiers == ModifierKeys.None)  ControlsUtil.PerformClick(btnPrint);
                    break;
                case Key.F8:
                    if (Keyboard.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnExcel);
                    break;
            }

        }
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent printContents = new MjDataGridPrintContent();
            printContents.Header.Title = this.Title;

            printContents.Header.LeftText = GVar.LoginUser.OfficeName;

            string sRight = string.Empty;
            // Indexes above 0 count as a chosen category everywhere in this class, so index 0 and
            // -1 both take the else branch and print no category name.
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sRight += ", 상품분류: " + cmbProductCategory.Text + " )";
            }
            else // == -1
            {
                sRight += " )";
            }

            printContents.Header.CenterText = sRight;
            printContents.IsLandscape = true;

            dataGrid1.PrintDialog(printContents);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the binding first leaves the grid empty if RefreshSheet returns early on a
            // query error.
            if (this.dataGrid1.ItemsSource != null)
            {
                this.dataGrid1.ItemsSource = null;
            }
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }
        //=======================================================================================================    
        //=======================================================================================================
        private bool InitControls()
        {
            // If the shared load step fails, returning false makes the Loaded handler close the
            // window.
            if (!LoadedCommon(m_cfgForm)) return false;

            //사업장
            cmbOffice.Fill(J3Main.DbObject.OfficesTable.GetFillComboBoxData(false), J3Main.Modules.FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            // Non-admin users stay fixed to their own office, which is the default selection
            // passed to Fill.
            if (GVar.LoginUser.IsAdmin == false) cmbOffice.IsEnabled = false;

            //2012.10.22, 상품 분류를 로딩시에만 한번씩 채워주도록 변경.
            cmbProductCategory.Fill(J3Main.DbObject.ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL);
            // The initial product group values are read from keys under 무거래(매출)거래처현황, with a
            // default of -1.
            cmbProductGroup1.Fill(J3Main.DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1", m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹1", "-1"));
            cmbProductGroup2.Fill(J3Main.DbObject.ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2", m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹2", "-1"));
            //스프레드 설정...
            InitSpread();

            List<KeyValuePair<int, string>> kvpList = new List<KeyValuePair<int, string>>();
            kvpList.Add(new KeyValuePair<int, string>(0, "기간무시"));
            kvpList.Add(new KeyValuePair<int, string>(1, "주문기간"));
            kvpList.Add(new KeyValuePair<int, string>(2, "납품기간"));
            cmbDateCate.ItemsSource = kvpList;
            // Index 0 ignores dates, 1 filters on m.orddate and 2 on m.deliverydate; RefreshSheet
            // passes SelectedIndex - 1 to GetWhereSQL as its date type. int.Parse throws if the
            // stored value is not an integer.
            cmbDateCate.SelectedIndex = int.Parse(m_cfgForm.GetValue("주문BALANCE현황_일자구분", "0"));

            dtpDate_bl1_1.ThisMonthToday();
            dtpDate_bl1_2.ThisMonthToday();

            dtpDate_bl2_1.ThisMonthToday();
            dtpDate_bl2_2.ThisMonthToday();

            dtpDate_bl3_1.ThisMonthToday();
            dtpDate_bl3_2.ThisMonthToday();

            //2012.01.6 //체크박스 숨길것들..
            chkShowOnlySubTotal.IsChecked = bool.Parse(m_cfgForm.GetValue("주문밸런스현황_소계만", false.ToString()));
            chkHideRemarks.IsChecked = bool.Parse(m_cfgForm.GetValue("주문밸런스현황_비고숨김", false.ToString()));
            chkHideBL1.IsChecked = bool.Parse(m_cfgForm.GetValue("주문밸런스현황_BL1숨김", false.ToString()));
            chkHideBL2.IsChecked = bool.Parse(m_cfgForm.GetValue("주문밸런스현황_BL2숨김", false.ToString()));

            //2012.10.25, 수량 소수점자리수 지원
            dataGrid1.SetColumnTypeNumber("buy_ord_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("sale_ord_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("cur_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("BL_1", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("BL_2", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("BL_3", GVar.ConfigDB.OptQtyDecNum, false, true, true);
            dataGrid1.SetColumnTypeNumber("safe_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);

            //필터값하고 숨김값하고 다르니..
            if(chkShowOnlySubTotal.IsChecked == true) {//이게 발려버리면 위에 숨김으로 관리할 필요없겠지만, 별 불편함이 없을듯...
                // Subtotal rows carry the label "[소계]" in the deliverydate column, so a LIKE
                // ending in 계] keeps only those rows.
                dataGrid1.FilterString = "[deliverydate] Like '%계]'";//작업의 단순화를 위해..이런식으로 처리..
            }
            if (chkHideRemarks.IsChecked == true) dataGrid1.Columns["remarks"].Visible = false;
            else dataGrid1.Columns["remarks"].Visible = true;
            // chkHideBL1 controls the BL_2 column and chkHideBL2 controls the BL_3 column; BL_1
            // has no hide option.
            if (chkHideBL1.IsChecked == true) dataGrid1.Columns["BL_2"].Visible = false;
            else dataGrid1.Columns["BL_2"].Visible = true;
            if (chkHideBL2.IsChecked == true) dataGrid1.Columns["BL_3"].Visible = false;
            else dataGrid1.Columns["BL_3"].Visible = true;
            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.QUERY);
            //거래처별로 재고조회할때만사용하는것들은 빼준다...
            dataGrid1.SetColumnTypeNumber("buy_ord_qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);
            // sale_ord_qty gets the price decimal setting here, but InitControls later overrides
            // it with the quantity setting.
            dataGrid1.SetColumnTypeNumber("sale_ord_qty", GVar.ConfigDB.OptPriceDecNum, false, false, true);
        }

        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            string str = string.Empty;
            //=========================================================================================
            // SELECT 와 FROM 결합...
            //=========================================================================================
            string selFromSql = string.Empty;
            // Each "(" added to selFromSql is closed by the ")" at the end of one of the optional
            // joins below, plus one for the product_m join. With a category and group 1 chosen,
            // three opens match three closes. Adding a join means adding both its "(" here and its
            // ")" there.
            if (cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
            {
                selFromSql += "(";
            }

            if (cmbProductCategory.SelectedIndex > 0)
            {
                selFromSql += "(";
            }
            
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                selFromSql += "(";
            }
            
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                selFromSql += "(";
            }
            
            // The first half returns purchase-order lines as type 0 with buy_ord_qty filled in and
            // sale_ord_qty set to 0. The UNION half returns sales-order lines as type 1 with the
            // columns swapped. cur_qty, BL_1..BL_3 and safe_qty are zero placeholders, filled in
            // later only on subtotal rows.
            str = " SELECT 0 AS type, FORMAT(m.deliverydate, 'yyyy-MM-dd') AS deliverydate, m.orddate";
            str += ", m.ccode, c.comp_alias, d.pcode, d.pname, d.pnorm, d.remarks, SUM(d.qty - d.out_tot_qty) AS buy_ord_qty, 0 AS sale_ord_qty";
            str += ", 0 AS cur_qty, 0 AS BL_1, 0 AS BL_2, 0 AS BL_3, 0 AS safe_qty";

            str += " FROM " + selFromSql + "((buy_ord_m AS m";
            str += " INNER JOIN buy_ord_d AS d ON (m.midx = d.midx))";

            str += " INNER JOIN customers AS c ON (m.ccode = c.code))";
            if (cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
            {
                str += " INNER JOIN product_m AS p ON (p.code = d.pcode))";
            }

            if (cmbProductCategory.SelectedIndex > 0)
            {
                str += " INNER JOIN product_category AS pc1 ON (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                str += " INNER JOIN product_category2 AS pc2 ON (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                str += " INNER JOIN product_category3 AS pc3 ON (p.prod_cate_code3 = pc3.code))";
            }

            str += " WHERE ";
            // With a date category chosen, the purchase half is limited by the dtpDate_bl1_1 range
            // and the sales half by dtpDate_bl1_2. Category 1 becomes date type 0 (orddate) and
            // category 2 becomes type 1 (deliverydate).
            if (cmbDateCate.SelectedIndex == 0) str += GetWhereSQL(0, "", "", "", "", 1);
            else str += GetWhereSQL(0, dtpDate_bl1_1.Text1, dtpDate_bl1_1.Text2, dtpDate_bl1_2.Text1, dtpDate_bl1_2.Text2, cmbDateCate.SelectedIndex - 1);
            str += " GROUP BY m.deliverydate, m.orddate, m.ccode, c.comp_alias, d.pcode, d.pname, d.pnorm, d.remarks";

            str += " UNION ALL";

            str += " SELECT 1 AS type, FORMAT(m.deliverydate, 'yyyy-MM-dd') AS deliverydate, m.orddate";
            str += ", m.ccode, c.comp_alias, d.pcode, d.pname, d.pnorm, d.remarks, 0 as buy_ord_qty, SUM(d.qty - d.out_tot_qty) AS sale_ord_qty";
            str += ", 0 AS cur_qty, 0 as BL_1, 0 AS BL_2, 0 AS BL_3, 0 AS safe_qty";

            str += " FROM " + selFromSql + "((sale_ord_m AS m";
            str += " INNER JOIN sale_ord_d AS d ON (m.midx = d.midx))";

            str += " INNER JOIN customers AS c ON (m.ccode = c.code))";
            if (cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
            {
                str += " INNER JOIN product_m AS p ON (p.code = d.pcode))";
            }

            if (cmbProductCategory.SelectedIndex > 0)
            {
                str += " INNER JOIN product_category AS pc1 ON (p.prod_cate_code = pc1.code))";
            }
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                str += " INNER JOIN product_category2 AS pc2 ON (p.prod_cate_code2 = pc2.code))";
            }
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                str += " INNER JOIN product_category3 AS pc3 ON (p.prod_cate_code3 = pc3.code))";
            }

            str += " WHERE ";
            if (cmbDateCate.SelectedIndex == 0) str += GetWhereSQL(1, "", "", "", "", 1);
            else str += GetWhereSQL(1, dtpDate_bl1_1.Text1, dtpDate_bl1_1.Text2, dtpDate_bl1_2.Text1, dtpDate_bl1_2.Text2, cmbDateCate.SelectedIndex - 1);
            str += " GROUP BY m.deliverydate, m.orddate, m.ccode, c.comp_alias, d.pcode, d.pname, d.pnorm, d.remarks";
            
            // Sorting by pcode first keeps each product's rows together, which the pcode-keyed
            // subtotal pass and the jdx - 1 lookups below work over.
            str += " ORDER BY pcode, deliverydate, orddate, comp_alias";

            try
            {
                // On a query failure the error is reported and the method returns, leaving
                // m_dtTable as returned by the failed call and the grid unbound.
                m_dtTable = GVar.Db.GetDataTable(str);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);
                return;
            }
            //=========================================================================================
            // BALANCE2(해당상품의 전체 발주량), ⇒ BL2 = 현재고 + [▶전체]발주량 – 수주량
            //=========================================================================================
            System.Data.DataTable dtBody2 = null;
            //=========================================================================================
            // BALANCE3(해당상품의 전체 수주량), ⇒ BL3 = 현재고 + 발주량 – [▶전체]수주량
            //=========================================================================================
            System.Data.DataTable dtBody3 = null;

            // Pass 0 fills dtBody2 using the dtpDate_bl2 pickers and pass 1 fills dtBody3 using
            // the dtpDate_bl3 pickers. Each result holds at most one type 0 row and one type 1 row
            // per pcode.
            for(int count = 0;count<2;count++)
            {
                str = string.Empty;

                str = " SELECT 0 AS type, d.pcode, SUM(d.qty - d.out_tot_qty) AS sumqty";

                str += " FROM " + selFromSql + "(buy_ord_m AS m";
                str += " INNER JOIN buy_ord_d AS d ON (m.midx = d.midx))";
                if (cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_m AS p ON (p.code = d.pcode))";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_category AS pc1 ON (p.prod_cate_code = pc1.code))";
                }
                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_category2 AS pc2 ON (p.prod_cate_code2 = pc2.code))";
                }
                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_category3 AS pc3 ON (p.prod_cate_code3 = pc3.code))";
                }

                str += " WHERE ";
                // When the date category is 0, the type passed here is -1, which GetWhereSQL
                // treats as deliverydate. These queries are still date-limited whenever the picker
                // text is non-empty.
                if (count == 0) str += GetWhereSQL(0, dtpDate_bl2_1.Text1, dtpDate_bl2_1.Text2, dtpDate_bl2_2.Text1, dtpDate_bl2_2.Text2, cmbDateCate.SelectedIndex - 1);
                else str += GetWhereSQL(0, dtpDate_bl3_1.Text1, dtpDate_bl3_1.Text2, dtpDate_bl3_2.Text1, dtpDate_bl3_2.Text2, cmbDateCate.SelectedIndex - 1);
                str += " GROUP BY d.pcode";

                str += " UNION ALL";

                str += " SELECT 1 as type, d.pcode, SUM(d.qty - d.out_tot_qty) AS sumqty";

                str += " FROM " + selFromSql + "(sale_ord_m AS m";
                str += " INNER JOIN sale_ord_d AS d ON (m.midx = d.midx))";

                if (cmbProductCategory.SelectedIndex > 0 || cmbProductGroup1.SelectedIndex > 0 || cmbProductGroup2.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_m AS p ON (p.code = d.pcode))";
                }

                if (cmbProductCategory.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_category AS pc1 ON (p.prod_cate_code = pc1.code))";
                }
                if (cmbProductGroup1.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_category2 AS pc2 ON (p.prod_cate_code2 = pc2.code))";
                }
                if (cmbProductGroup2.SelectedIndex > 0)
                {
                    str += " INNER JOIN product_category3 AS pc3 ON (p.prod_cate_code3 = pc3.code))";
                }

                str += " WHERE ";
                if (count == 0) str += GetWhereSQL(1, dtpDate_bl2_1.Text1, dtpDate_bl2_1.Text2, dtpDate_bl2_2.Text1, dtpDate_bl2_2.Text2, cmbDateCate.SelectedIndex - 1);
                else str += GetWhereSQL(1, dtpDate_bl3_1.Text1, dtpDate_bl3_1.Text2, dtpDate_bl3_2.Text1, dtpDate_bl3_2.Text2, cmbDateCate.SelectedIndex - 1);
                str += " GROUP BY d.pcode";

                str += " ORDER BY pcode";

                try
                {
                    // A failure in either pass aborts the whole refresh before anything is bound.
                    if (count==0) dtBody2 = GVar.Db.GetDataTable(str);
                    else dtBody3 = GVar.Db.GetDataTable(str);
                }
                catch (Exception ex)
                {
                    GMod.ExceptionCommon(ex, true);
                    return;
                }

            }
            //=========================================================================================
            //데이타에 바인딩 해준다... 일단 기본으로 붙여준다...
            //=========================================================================================
            this.dataGrid1.ItemsSource = m_dtTable;
            this.Cursor = Cursors.Arrow;

            // With no rows, no subtotals are built and the remaining lookups are skipped.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                dataGrid1.Focus();
                return;
            }

            string keyName = "pcode";
            string[] sum = new string[] { "buy_ord_qty", "sale_ord_qty" };
            // Adds a subtotal row per pcode whose buy_ord_qty and sale_ord_qty are the group sums,
            // labelled in deliverydate. The rows are marked through an isSubTotal column that the
            // next loop reads.
            dataGrid1.AddSubTotalRowSingleIndicate(m_dtTable, keyName, sum, "[소계]", "deliverydate");

            for (int jdx = 0; jdx < m_dtTable.Rows.Count; jdx++)
            {
                // The product code is read from the row just above each subtotal row, so this loop
                // depends on a subtotal row directly following its product's last detail row.
                if (m_dtTable.Rows[jdx]["isSubTotal"].ToString() == "1")
                {
                    //===========================================
                    //현재고 구하기
                    DataTable dt = null;
                    string sql = string.Empty;
                    // IIF(ISNULL(...)) turns a product with no stock rows into 0. The office limit
                    // applies only when a specific office is selected. The cast to double assumes
                    // the qty column comes back as a double.
                    sql = " SELECT IIF(ISNULL(SUM(qty)), 0, SUM(qty)) as qty FROM stock_current WHERE pcode = " + m_dtTable.Rows[jdx - 1]["pcode"].ToString();
                    if (cmbOffice.SelectedIndex > 0)
                    {
                        sql += " AND ocode = " + cmbOffice.SelectedValue;
                    }
                    dt = GVar.Db.GetDataTable(sql);

                    double curQty = (double)dt.Rows[0]["qty"];

                    m_dtTable.Rows[jdx]["cur_qty"] = curQty;
                    // BL_1 uses the subtotal's summed quantities, for example stock 10 + purchase
                    // 5 - sales 8 = 7.
                    m_dtTable.Rows[jdx]["BL_1"] = curQty + double.Parse(m_dtTable.Rows[jdx]["buy_ord_qty"].ToString()) - double.Parse(m_dtTable.Rows[jdx]["sale_ord_qty"].ToString());
                    //===========================================
                    // 2012.09.13, 아래부분 최적화 처리, 별거 아닌데도 상당한 시간을 절약할수 있는 방법이다...
                    //============================================
                    double buyqty = 0;
                    double saleqty = 0;

                    int fIdx;
                    // Nets the BL2-range quantities for this product: type 0 (purchase) rows add
                    // and type 1 (sales) rows subtract. For example, 20 purchased and 12 sold
                    // gives buyqty = 8.
                    for (fIdx = 0; fIdx < dtBody2.Rows.Count; fIdx++)
                    {
                        if (m_dtTable.Rows[jdx - 1]["pcode"].ToString() == dtBody2.Rows[fIdx]["pcode"].ToString())
                        {
                            if (dtBody2.Rows[fIdx]["type"].ToString() == "0")
                            {
                                buyqty = buyqty + double.Parse(dtBody2.Rows[fIdx]["sumqty"].ToString());
                            }
                            else
                            {
                                buyqty = buyqty - double.Parse(dtBody2.Rows[fIdx]["sumqty"].ToString());
                            }
                        }
                    }

                    for (fIdx = 0; fIdx < dtBody3.Rows.Count; fIdx++)
                    {
                        if (m_dtTable.Rows[jdx - 1]["pcode"].ToString() == dtBody3.Rows[fIdx]["pcode"].ToString())
                        {
                            if (dtBody3.Rows[fIdx]["type"].ToString() == "0")
                            {
                                saleqty = saleqty + double.Parse(dtBody3.Rows[fIdx]["sumqty"].ToString());
                            }
                            else
                            {
                                saleqty = saleqty - double.Parse(dtBody3.Rows[fIdx]["sumqty"].ToString());
                            }
                        }
                    }

                    // BL_2 and BL_3 use the same formula and differ only by date range. With stock
                    // 10 and buyqty 8, BL_2 = 18.
                    m_dtTable.Rows[jdx]["BL_2"] = curQty + buyqty;
                    m_dtTable.Rows[jdx]["BL_3"] = curQty + saleqty;

                    // Looks up the minimum stock quantity for the logged-in user's office and
                    // storehouse rather than the office chosen in the combo. If there is no row, 0
                    // is used.
                    sql = " SELECT IIF(ISNULL(min_optimum_qty), 0, min_optimum_qty) AS min_optimum_qty FROM product_loadplace where pcode = " + m_dtTable.Rows[jdx - 1]["pcode"].ToString();
                    sql += " AND ocode = " + GVar.LoginUser.OfficeCode;
                    sql += " AND scode = " + GVar.LoginUser.StoreHouseCode;
                    
                    dt = GVar.Db.GetDataTable(sql);

                    double minOptimumQty = 0;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        minOptimumQty = double.Parse(dt.Rows[0]["min_optimum_qty"].ToString());
                    }

                    m_dtTable.Rows[jdx]["safe_qty"] = minOptimumQty;
                    //===========================================
                }
            }

            FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);

            dataGrid1.Focus();
        }

        //조회할때 바인딩하는 쿼리
        private string GetWhereSQL(int _cate, string _dateFrom1 = "", string _dateTo1 = "", string _dateFrom2 = "", string _dateTo2 = "", int _dateType = 1)
        {
            string whereSql = string.Empty;

            string dateType = string.Empty;
            // Any value other than 0 selects m.deliverydate, including the -1 that RefreshSheet
            // passes when dates are ignored.
            if (_dateType == 0) dateType = "m.orddate";
            else dateType = "m.deliverydate";

            // Every clause starts with this condition, so fully shipped lines never appear, and
            // later conditions can always begin with AND.
            whereSql += " d.qty - d.out_tot_qty > 0";

            // An empty first-from date skips the date range for both categories. _cate 0
            // (purchase) uses the first range and any other value uses the second.
            if (_dateFrom1 != string.Empty)
            {
                if (_cate == 0) whereSql += string.Format(" AND {2} BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _dateFrom1, _dateTo1, dateType);
                else whereSql += string.Format(" AND {2} BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", _dateFrom2, _dateTo2, dateType);
            }

            if (cmbProductCategory.SelectedIndex > 0)
            {
                // Prefix match on code2, so choosing a category also includes rows whose code2
                // starts with the chosen code. It relies on the pc1 join that RefreshSheet adds
                // under the same SelectedIndex > 0 test, as pc2 and pc3 do below.
                whereSql += " AND pc1.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
            }
            
            if (cmbProductGroup1.SelectedIndex > 0)
            {
                whereSql += " AND pc2.code = " + cmbProductGroup1.SelectedValue;
            }
            
            if (cmbProductGroup2.SelectedIndex > 0)
            {
                whereSql += " AND pc3.code = " + cmbProductGroup2.SelectedValue;
            }

            if (txtNorm.Text != string.Empty)
            {
                // Single quotes are doubled so the typed text stays inside the string literal.
                whereSql += " AND d.pnorm LIKE '%" + txtNorm.Text.Replace("'", "''") + "%'";
            }

            // A chosen customer takes precedence; the office filter is applied only when no
            // customer is set.
            if (fbCustomersBuy.Code != string.Empty)
            {
                whereSql += " AND m.ccode = " + fbCustomersBuy.Code;
            }
            else if (cmbOffice.SelectedIndex > 0)
            {
                whereSql += " AND m.ocode = " + cmbOffice.SelectedValue;
            }

            return whereSql;
        }

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means there was no previous selection, such as the first fill
            // during InitControls, so no query runs then.
            if (e.RemovedItems.Count == 0) return;

            RefreshSheet();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            RefreshSheet();
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // The window closes right after first rendering if the user lacks view/use permission
            // for this form.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false, true) == false)
            {
                Close();
                return;
            }
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow frmPCPW = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);

            frmPCPW.Owner = this.Owner;
            bool? bResult = frmPCPW.ShowDialog();

            // Only an explicit true result from the dialog applies the chosen category and reruns
            // the query.
            if (bResult == true && bResult != null)
            {
                cmbProductCategory.SelectedValue = frmPCPW.Code2_Sub_Result;

                RefreshSheet();
            }
        }

        private void fbEmployees_cust_AfterFind(object sender, bool succ)
        {
        }

        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            if (cmbProductGroup1.SelectedValue != null)
            {
                // Only stores the choice; changing a product group does not refresh the report.
                m_cfgForm.SetValue("주문BALANCE현황_상품그룹1", cmbProductGroup1.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("주문BALANCE현황_상품그룹1", m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹1", "-1"));
            }
        }

        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            if (cmbProductGroup2.SelectedValue != null)
            {
                m_cfgForm.SetValue("주문BALANCE현황_상품그룹2", cmbProductGroup2.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("주문BALANCE현황_상품그룹2", m_cfgForm.GetValue("무거래(매출)거래처현황_상품그룹2", "-1"));
            }
        }

        private void fbProduct_AfterFind(object sender, bool succ)
        {
        }

        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {

        }

        private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            RefreshSheet();
        }

        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbDateCate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // Saves the date category so InitControls can restore it as SelectedIndex on the next
            // load.
            m_cfgForm.SetValue("주문BALANCE현황_일자구분", cmbDateCate.SelectedValue.ToString());
        }

        private void btnBL_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("BL = 현재고 + 발주수량 - 수주수량", MjLib.ApplicationDetails.ProductName);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // Each check box's Tag must hold integer text; it selects which setting and which grid
            // change apply below.
            int checkIndex = int.Parse(cb.Tag.ToString());

            switch (checkIndex)
            {
                case 0:
                    m_cfgForm.SetValue("주문밸런스현황_소계만", cb.IsChecked.ToString());
                    if (cb.IsChecked == true)
                    {
                        dataGrid1.FilterString = "[deliverydate] Like '%계]'";//작업의 단순화를 위해..이런식으로 처리..
                    }
                    else
                    {
                        dataGrid1.FilterString = "";
                    }
                    break;
                case 1:
                    m_cfgForm.SetValue("주문밸런스현황_비고숨김", cb.IsChecked.ToString());
                    // The cast assumes the box is never left in the indeterminate (null) state.
                    dataGrid1.Columns["remarks"].Visible = !(bool)cb.IsChecked;
                    break;
                case 2:
                    m_cfgForm.SetValue("주문밸런스현황_BL1숨김", cb.IsChecked.ToString());
                    dataGrid1.Columns["BL_2"].Visible = !(bool)cb.IsChecked;
                    break;
                case 3:
                    m_cfgForm.SetValue("주문밸런스현황_BL2숨김", cb.IsChecked.ToString());
                    dataGrid1.Columns["BL_3"].Visible = !(bool)cb.IsChecked;
                    break;
                default:
                    break;
            }
        }
    }//end of class
}
