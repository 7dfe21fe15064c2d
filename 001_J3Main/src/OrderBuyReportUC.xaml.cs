/*
 * Lists order line items grouped by purchase supplier for the logged-in office, with filters for a
 * date range, product category, supplier, online/offline route and processing state. The
 * constructor loads the form and grid settings, Loaded fills the filter controls from them, and
 * ContentRendered checks view permission before running the first query. RefreshSheet builds the
 * SQL from the current filter values, fills a DataTable, computes each line's amount, binds it and
 * adds a subtotal row per supplier. Filter combo changes are written back to the form settings so
 * the next opening restores them, and closing saves both the settings and the grid layout.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using DevExpress.Data;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System.ComponentModel;

#endregion

namespace J3Main
{
    /// <summary>
    ///     구매처별 주문 현황
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class OrderBuyReportUC : MdiChildCommon
    {
        #region Private Fields

        /// <summary>
        /// Result of the latest query; set to null at the start of every refresh and bound to the
        /// grid only when rows come back.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        private string m_TableName_Sub = string.Empty;

        #endregion

        #region Public Constructors

        /// <summary>
        /// 생성자
        /// </summary>
        public OrderBuyReportUC()
        {
            InitializeComponent();

            // The grid settings are keyed by the form settings' ID, so the form settings must be
            // loaded first.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #endregion

        #region Methods

        #region Event Registry

        /// <summary>
        ///     폼 로드
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // When the common load step fails, the form closes before any filter control is
            // filled.
            if (!InitControls())
            {
                Close();
                return;
            }
        }

        /// <summary>
        ///     폼종료
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves the form settings, including the combo indexes stored by the SelectionChanged
            // handlers, and then the grid's column layout.
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        ///     단축키 지정
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F5:
                    // Each shortcut fires only with no modifier held, so Shift+F5 or Ctrl+F5 do
                    // nothing here.
                    if (e.KeyboardDevice.Modifiers != System.Windows.Input.ModifierKeys.None)
                        break;

                    // Going through PerformClick runs the same handler as the button, so keyboard
                    // and mouse paths stay identical.
                    ControlsUtil.PerformClick(btnQuery);
                    break;

                case System.Windows.Input.Key.F7:
                    if (e.KeyboardDevice.Modifiers != System.Windows.Input.ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnPrint);
                    break;

                case System.Windows.Input.Key.F8:
                    if (e.KeyboardDevice.Modifiers != System.Windows.Input.ModifierKeys.None)
                        break;

                    ControlsUtil.PerformClick(btnExcel);
                    break;
            }
        }


        /// <summary>
        ///     인쇄
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MjDataGridPrintContent print = new MjDataGridPrintContent();
            string tmpStatus = string.Empty;
            // Index 0 of cmbType is the order-date period and any other index the delivery-date
            // period, the same test RefreshSheet uses to choose the date column.
            if (cmbType.SelectedIndex == 0)
                tmpStatus = "주문기간";
            else
                tmpStatus = "납품기간";

            print.Header.Title = Title;
            print.Header.LeftText = GVar.LoginUser.OfficeName;
            // Produces a header like "( 주문기간 : start ~ end, 거래처: name )"; the supplier part and
            // the closing bracket are added below.
            print.Header.CenterText = "( " + tmpStatus + " : " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " +
                                      dtpDate.SelectedDate2.ToShortDateString();
            // The supplier name is added only when a supplier code has been picked in the finder.
            if (fbCustomersBuy.Code != string.Empty)
                print.Header.CenterText += ", 거래처: " + fbCustomersBuy.Text;
            print.Header.CenterText += " )";
            print.IsLandscape = true;
            dataGrid1.PrintDialog(print, false);
        }

        /// <summary>
        ///     엑셀내보내기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExcel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>
        ///     조회
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// 닫기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     조회조건 만들기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchManageBox_Query(object sender, EventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     초기값 설정
        /// </summary>
        /// <returns> 성공여부</returns>
        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
            {
                return false;
            }

            // The grid columns and summaries are set up before any combo is filled.
            InitSpread();

            #region 상품분류콤보 set

            FillComboBoxUtil.Fill(cmbProductCategory,
                                  ProductCategoryTable.GetFillComboBoxData(true),
                                  FillComboBoxUtil.TopItemType.ALL);

            #endregion

            #region 기간구분콤보 set

            var tmpDic = new List<KeyValuePair<int, string>>();
            tmpDic.Add(new KeyValuePair<int, string>(0, "주문기간"));
            tmpDic.Add(new KeyValuePair<int, string>(1, "납품기간"));
            cmbType.ItemsSource = tmpDic;
            // The saved index defaults to "0"; a stored value that is not an integer makes
            // int.Parse throw. RefreshSheet reads SelectedIndex, so the index order of these items
            // carries their meaning.
            cmbType.SelectedIndex = int.Parse(m_cfgForm.GetValue("구매처별주문현황_기간구분", "0").ToString());

            #endregion

            #region 정렬구분콤보 set

            var tmpDic2 = new List<KeyValuePair<int, string>>();
            tmpDic2.Add(new KeyValuePair<int, string>(0, "주문자순"));
            tmpDic2.Add(new KeyValuePair<int, string>(1, "상품명순"));
            cmbOrderBy.ItemsSource = tmpDic2;
            cmbOrderBy.SelectedIndex = int.Parse(m_cfgForm.GetValue("구매처별주문현황_정렬구분", "0").ToString());

            #endregion

            #region OnOffLine 콤보 set

            var tmpDic3 = new List<KeyValuePair<int, string>>();
            tmpDic3.Add(new KeyValuePair<int, string>(0, "전체"));
            tmpDic3.Add(new KeyValuePair<int, string>(1, "오프라인"));
            tmpDic3.Add(new KeyValuePair<int, string>(2, "온라인"));
            cmbOnOffType.ItemsSource = tmpDic3;
            // Index 0 is all, 1 offline, 2 online; RefreshSheet filters on index minus one, so
            // offline maps to route 0 and online to route 1.
            cmbOnOffType.SelectedIndex = int.Parse(m_cfgForm.GetValue("구매처별주문현황_OnOffLine구분", "0").ToString());

            #endregion

            #region 처리상태콤보 set

            // Processing states come from code group 9. A "전체" row with code -1 is put at index 0
            // so that index 0 means no state filter.
            var tmpState = GMod.GetCodeDictionary(9);
            DataRow row = tmpState.NewRow();
            row["code"] = -1;
            row["name"] = "전체";
            tmpState.Rows.InsertAt(row, 0);

            cmbState.ItemsSource = tmpState.DefaultView;
            // The state is restored by position, not by code, so the saved index points to
            // whatever state sits at that position in the current list.
            cmbState.SelectedIndex = int.Parse(m_cfgForm.GetValue("구매처별주문현황_처리상태", "0").ToString());

            #endregion

            #region 달력 set

            // The date range is not stored in the settings and starts at the current month on each
            // opening.
            dtpDate.ThisMonth();

            #endregion

            #region 찾기 setparam

            // 거래처
            var paramCustomers = new CustomersFindWindow.Params("");
            // The supplier finder is limited to the login office, in buy mode, with multiple
            // selection allowed.
            paramCustomers.Ocode = GVar.LoginUser.OfficeCode;
            paramCustomers.IsAllowMultiSelect = true;
            paramCustomers.BizMode = BizMode.BUY;
            fbCustomersBuy.Parms = paramCustomers;

            #endregion

            return true;
        }

        /// <summary>
        ///     스프레드 초기화
        /// </summary>
        private void InitSpread()
        {
            // Sets the grid's main/sub style and a custom summary of the clicked rows' amount and
            // count.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MAIN_SUB,
                                 MjDataGrid.CustomSummaryType.CLICKED_AMOUNT_COUNT);

            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            // buyprice and amount are given the price and amount decimal settings here, after the
            // earlier calls with the quantity setting.
            dataGrid1.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptAmtDecNum);

            // Custom footer totals for the three numeric columns, each using its own decimal
            // setting.
            dataGrid1.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum, SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("buyprice", GVar.ConfigDB.OptPriceDecNum, SummaryItemType.Custom);
            dataGrid1.AddTotalSummary("amount", GVar.ConfigDB.OptAmtDecNum, SummaryItemType.Custom);
        }

        /// <summary>
        /// 새로고침
        /// </summary>
        /// <param name="isSkipMsgBox"></param>
        private void RefreshSheet(bool isSkipMsgBox = false)
        {
            string sql = string.Empty;
            string fieldDate = string.Empty;


            // Clearing the grid first means a failed or empty query leaves nothing from the
            // previous search on screen.
            dataGrid1.ItemsSource = null;
            m_dtTable = null;

            #region sql 생성

            // The wait cursor is reset on both the error path and the success path below.
            this.Cursor = System.Windows.Input.Cursors.Wait;

            if (cmbType.SelectedIndex == 0)
            {
                fieldDate = "a.orddate ";
            }
            else
            {
                fieldDate = "a.deliverydate";
            }

            sql = "";
            sql += " SELECT a.midx, g.ccode AS buy_code, a.ccode, c.comp_name AS ord_name, b.pname, b.pnorm, b.qty, e.buyprice, b.pcode";
            sql += ", h.name AS ord_charge_name, i.comp_name AS buy_name, i.comp_alias AS buy_alias";
            // A constant 0.0 column gives the DataTable an amount field that is filled per row
            // after loading.
            sql += ", 0.0 AS amount";
            sql += " FROM sale_ord_m AS a";
            sql += " INNER JOIN sale_ord_d AS b ON a.midx = b.midx";
            sql += " INNER JOIN customers AS c ON a.ccode = c.code";
            sql += " INNER JOIN product_m AS d ON b.pcode = d.code";
            sql += " INNER JOIN product_d AS e ON d.code = e.pcode";
            // The category table is joined only when a category is chosen, because alias f is used
            // only by that filter.
            if (cmbProductCategory.SelectedIndex > 0)
            {
                sql += " INNER JOIN product_category AS f ON d.prod_cate_code = f.code";
            }
            // LEFT JOINs keep order lines whose product has no registered supplier; their buy_code
            // comes back empty and is relabelled after loading.
            sql += " LEFT JOIN product_buy AS g ON g.pcode = e.pcode AND g.ocode = e.ocode";
            sql += " LEFT JOIN employees AS h ON h.code = c.charge_code";
            sql += " LEFT JOIN customers AS i ON i.code = g.ccode";
            // Access-style #yyyy-MM-dd# date literals; BETWEEN includes both the start and the end
            // date.
            sql += string.Format(" WHERE {2} BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1,
                                 dtpDate.Text2, fieldDate);

            // 상품 분류 검색조건
            if (cmbProductCategory.SelectedIndex > 0)
            {
                // Prefix match, so every category whose code2 starts with the selected value is
                // included; single quotes in the value are doubled.
                sql += " AND f.code2 LIKE '" + Convert.ToString(cmbProductCategory.SelectedValue).Replace("'", "''") + "%'";
            }

            sql += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            // Product details are also limited to the login office, so detail rows of other
            // offices do not add extra lines.
            sql += " AND e.ocode = " + GVar.LoginUser.OfficeCode;
            sql += " AND b.qty <> 0";

            if (!string.IsNullOrEmpty(fbCustomersBuy.Code))
            {
                // Filtering on g.ccode drops order lines with no supplier whenever a supplier is
                // chosen.
                sql += string.Format(" AND g.ccode = {0}", fbCustomersBuy.Code);
            }

            if (cmbOnOffType.SelectedIndex > 0)
            {
                // Example: "오프라인" (index 1) adds "a.route = 0", and "온라인" (index 2) adds "a.route
                // = 1".
                sql += " AND a.route = " + (cmbOnOffType.SelectedIndex - 1);
            }

            if (cmbState.SelectedIndex > 0)
            {
                // Uses the state's code from the code dictionary; the -1 "전체" row at index 0 never
                // reaches this line.
                sql += " AND a.ordstate = " + cmbState.SelectedValue;
            }

            // Both orderings begin with g.ccode, so each supplier's rows come out together for the
            // per-supplier subtotals.
            if (cmbOrderBy.SelectedIndex == 0)
            {
                // 주문자순
                sql += " ORDER BY g.ccode, i.comp_name, a.midx, b.seq";
            }
            else
            {
                // 상품명순
                sql += " ORDER BY g.ccode, b.pname, b.pnorm, b.pcode, b.qty";
            }

            #endregion

            try
            {
                // 쿼리 결과표시
                m_dtTable = GVar.Db.GetDataTable(sql);

                // Each row with an empty buy_code is labelled "(미지정)". The amount is qty times
                // buyprice, e.g. 3 × 1500 = 4500. A null qty or buyprice makes double.Parse throw,
                // which lands in the catch, so nothing is bound.
                foreach (DataRow dr in m_dtTable.Rows)
                {
                    if (dr["buy_code"].ToString().Equals(""))
                    {
                        dr["buy_name"] = "(미지정)";
                    }
                    dr["amount"] = double.Parse(dr["qty"].ToString()) * double.Parse(dr["buyprice"].ToString());
                }
            }
            catch (Exception ex)
            {
                // The cursor is restored before the error is shown, and the method returns with
                // the grid still empty.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                GMod.ExceptionCommon(ex);
                return;
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // With no rows, a message is shown and the grid stays unbound.
            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
                return;
            }

            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count > 0)
            {
                var summaryField = new string[] { "qty", "buyprice", "amount" };
                var groupField = new string[] { "buy_code", "buy_name"};

                // Adds a "[소계]" row, labelled in the buy_name column, for each buy_code/buy_name
                // group, totalling qty, buyprice and amount.
                dataGrid1.AddSubTotalRowMutliIndicate(m_dtTable, groupField, summaryField, "[소계]", "buy_name");
                FloatMsg.Show(Properties.Resources.MSG_VIEW_SUCC);
            }

        }

        /// <summary>
        /// 조회 권한이 있는지 확인하고 권한에 따라 뷰를 처리한다.
        /// 컨트롤들에 대한 초기화가 완료되기 이전에 조회를 하였을경우
        /// 폼로드시점과 컨트롤들의 값이 셋팅되는 시점을 처리
        ///  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Runs once rendering is done, after Loaded has filled the controls. Without view
            // permission the form closes; otherwise the first query runs so data shows without
            // pressing the query button.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true))
            {
                Close();
                return;
            }
            RefreshSheet(false);
            dtpDate.Focus();
        }

        #endregion

        #endregion

        private void cmbProductCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void cmbType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first selection, made by InitControls when it restores the saved index, has no
            // removed items, so only user changes are written back.
            if (e.RemovedItems.Count == 0)
                return;

            // The period type is stored by index, matching how InitControls restores it.
            m_cfgForm.SetValue("구매처별주문현황_기간구분", cmbType.SelectedIndex.ToString());
        }

        private void cmbState_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("구매처별주문현황_처리상태", cmbState.SelectedIndex.ToString());
        }

        private void cmbOnOffType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("구매처별주문현황_OnOffLine구분", cmbOnOffType.SelectedIndex.ToString());
        }

        private void cmbOrderBy_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("구매처별주문현황_정렬구분", cmbOrderBy.SelectedIndex.ToString());
        }

        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {
        }

        private void btnProduct_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var popup = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            // The popup gets this form's owner as its owner.
            popup.Owner = Owner;
            var ret = popup.ShowDialog();

            if (ret == true)
            {
                // After a category is chosen in the popup, the grid is emptied until the next
                // query is run.
                dataGrid1.ItemsSource = null; // 기존데이타 지우기
            }
        }

    }
}
