/*
 * Lets a user mark which products are assigned to a customer for either buying or selling,
 * recording each assignment as a row in customer_x_product. A query lists active products of the
 * selected office with a regist flag (1 when a row for the customer, product and mode exists), and
 * the user toggles that flag by editing the cell, double-clicking a row, the select-all checkbox,
 * or rectangle multi-selection. Each toggle runs an INSERT or DELETE at once. When the customer
 * finder returns several customers (ResultMutiCode set), every statement switches to a form
 * covering all of them. m_dtTable, m_BizMode and the finder's state are shared by all these paths,
 * so a query must run before any toggle.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using J3Main.Modules;
using J3Main.DbObject;
using System.Windows.Controls.Primitives;

namespace J3Main
{
    /// <summary>
    /// CustomerXProductUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomerXProductUC : MdiChildCommon
    {
        #region Constructor
        /// <summary>
        /// Reads the form and grid configuration and builds the search-setup window here, because
        /// InitControls needs them when the control loads.
        /// </summary>
        public CustomerXProductUC()
        {
            InitializeComponent();

            // Form settings are keyed by the class name. Grid settings and the search-setup
            // settings are keyed by the form config's ID, the latter with "_FindSetup" appended.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new MjWpfForms.FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
            // m_BizMode starts from the radio button's state in the XAML. rdoBuy_Click and
            // rdoSale_Click keep it in sync afterwards.
            m_BizMode = (rdoBuy.IsChecked == true) ? BizMode.BUY : BizMode.SALE;
        }
        #endregion

        #region Member Variable Area
        /// <summary>
        /// Table and column names that are spliced into the SQL strings below. The names must match
        /// the aliases and columns used in GetSqlSelect.
        /// </summary>
        const string MASTER_TABLE_NAME  = "product_m";
        const string MASTER_CODE_NAME   = "code";
        const string DETAIL_TABLE_NAME  = "product_d";
        const string X_TABLE_NAME       = "customer_x_product";
        const string X_CODE_NAME1       = "ccode";
        const string X_CODE_NAME2       = "pcode";
        const string X_CODE_NAME3       = "biztype";
        const string REGIST_FIELD_NAME  = "regist";

        /// <summary>
        /// m_parm drives the main customer finder (multi-select, office, mode). m_parm2 drives the
        /// purchase-customer filter and stays in BUY mode.
        /// </summary>
        CustomersFindWindow.Params m_parm = new CustomersFindWindow.Params("");
        CustomersFindWindow.Params m_parm2 = new CustomersFindWindow.Params("");

        /// <summary>
        /// Rows returned by the last DataQuery and bound to dataGrid1. It is null until the first
        /// query, and every handler that walks rows depends on it being loaded.
        /// </summary>
        private DataTable               m_dtTable = null;
        private IConfigManager          m_cfgForm;
        private IConfigManager          m_cfgGrid;
        private MjWpfForms.FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Mode used for biztype in the delete statements, in the existence checks and in the
        /// multi-customer inserts. The single-customer inserts and GetSqlSelect read rdoBuy
        /// directly instead.
        /// </summary>
        private BizMode                 m_BizMode;
        /// <summary>
        /// Customer code of the last successful find. fbCustomers_AfterFind compares against it to
        /// decide whether the select-all checkbox must be reset.
        /// </summary>
        private string                  m_CCode;
        #endregion

        #region Event Area - Page, Button
        /// <summary>
        /// Runs InitControls first, then restores the selection-rectangle option from the form
        /// config.
        /// </summary>
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.InitControls())
            {
                this.Close();
            }

            // The option is stored as bool.ToString() text and defaults to "False" when missing.
            // Any stored text other than "False" turns the rectangle on.
            if (m_cfgForm.GetValue("chkShowRectangle", false.ToString()) == false.ToString())
            {
                chkShowRectangle.IsChecked = false;
                dataGridView.ShowSelectionRectangle = false;
            }
            else
            {
                chkShowRectangle.IsChecked = true;
                dataGridView.ShowSelectionRectangle = true;
            }
        }

        /// <summary>
        /// 창이 그려진 후에 발생함, 창 닫히기 위해
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            //보기권한체크
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Saves the form config and grid layout, and closes the search-setup window, which is a
        /// separate window that would otherwise outlive this one.
        /// </summary>
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            this.ClosingCommon(m_cfgForm);
            this.dataGrid1.MjSaveLayout();
            m_FindSetupWindow.Close();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    // Each shortcut fires only with no modifier keys held. Marking the event
                    // handled stops the key from reaching the focused control.
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing needs a loaded, non-empty result. The header shows the office and customer
            // currently shown in the combo and finder, which may differ from the ones the rows
            // were queried with.
            if (m_dtTable == null || m_dtTable.Rows.Count == 0)
            {
                MsgBox.ShowExclamation("인쇄할 내역이 없습니다.");
                return;
            }

            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title        = this.Title;
            content.Header.LeftText     = "사업장 : " + cmbOffice.Text;
            content.Header.CenterText   = "거래처 : " + fbCustomers.Text;
            content.IsLandscape         = true;

            this.dataGrid1.PrintDialog(content, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        /// <summary>
        /// Every query path, including the keyboard shortcut, AfterFind and the combo handlers,
        /// goes through this click via PerformClick, so the customer check always applies.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            if (fbCustomers.Code == String.Empty)
            {
                MsgBox.ShowInformation("먼저 거래처를 입력하세요.");
                fbCustomers.Focus();
                return;
            }
            this.DataQuery();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Event Area - Others
        /// <summary>
        /// Switching to BUY recolours the panel, pushes the mode into the customer finder, and
        /// discards the current customer and rows, because existing assignments differ per mode.
        /// </summary>
        private void rdoBuy_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
            m_BizMode = BizMode.BUY;
            m_parm.BizMode = m_BizMode;
            fbCustomers.Parms = m_parm;

            // Clearing only happens when a customer was already chosen. Otherwise there are no
            // rows of the other mode to discard.
            if (fbCustomers.Code != String.Empty)
            {
                fbCustomers.Text = String.Empty;
                m_dtTable.Clear();
            }
        }

        /// <summary>
        /// Mirror of rdoBuy_Click for SALE mode.
        /// </summary>
        private void rdoSale_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
            m_BizMode = BizMode.SALE;
            m_parm.BizMode = m_BizMode;
            fbCustomers.Parms = m_parm;

            if (fbCustomers.Code != String.Empty)
            {
                fbCustomers.Text = String.Empty;
                m_dtTable.Clear();
            }
        }

        /// <summary>
        /// Changing office resets the customer and the rows, then restricts the customer finder to
        /// the new office code.
        /// </summary>
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems list means nothing was selected before, as when the combo is
            // first filled, so there is nothing to reset.
            if (e.RemovedItems.Count == 0)
                return;

            //초기화
            if (fbCustomers.Code != String.Empty)
            {
                fbCustomers.Text = String.Empty;
                m_dtTable.Clear();
            }
            // SelectedValue is parsed as an int, so the office items must carry numeric codes.
            m_parm.Ocode = int.Parse(cmbOffice.SelectedValue.ToString());
            fbCustomers.Parms = m_parm;
        }

        
        /// <summary>
        /// Runs after the customer finder completes. An empty code clears the grid, and a new code
        /// triggers a query.
        /// </summary>
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // When a different customer is picked, the select-all checkbox is reset to unchecked
            // with its "select all" label, so its state never carries over to another customer.
            if (fbCustomers.Code != m_CCode)
            {
                chkSelectAll.IsChecked = false;
                chkSelectAll.Content = "전체선택";
            }

            if (fbCustomers.Code == String.Empty)
            {
                if (m_dtTable != null)
                    m_dtTable.Clear();
                return;
            }

            // Remembers the customer before querying, so the next find can tell whether the
            // customer changed.
            m_CCode = fbCustomers.Code;
            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// Pressing Enter in the filter box runs the same query as the Query button.
        /// </summary>
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(btnQuery);
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }

        private void cmbProdCate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// Opens the category picker in search mode. Setting cmbProdCate.SelectedValue raises
        /// cmbProdCate_SelectionChanged, and that handler re-runs the query.
        /// </summary>
        private void btnProdCate_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow win = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            win.Owner = this.Owner;

            bool? dr = win.ShowDialog();
            if (dr.HasValue == true && dr.Value == true)
            {
                cmbProdCate.SelectedValue = win.Code2_Sub_Result;
            }
        }

        private void cmbProdCate2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            ControlsUtil.PerformClick(btnQuery);
        }

        private void cmbProdCate3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            ControlsUtil.PerformClick(btnQuery);
        }

        /// <summary>
        /// The click has already flipped IsChecked, so IsChecked holds the requested state: true
        /// means select all, false means deselect all.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            //没有进行过检索时无法求出
            if (m_dtTable == null || m_dtTable.Rows.Count <= 0)
            {
                MsgBox.ShowInformation("조회 후 선택해주십시오,");

                // With no rows loaded, the flip is undone. Checked becomes unchecked and unchecked
                // becomes checked, while a null indeterminate state stays null.
                chkSelectAll.IsChecked = (chkSelectAll.IsChecked == null) ? null : !chkSelectAll.IsChecked;
                return;
            }

            // The wait cursor is restored on every exit path below, including both "No" answers.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            if (chkSelectAll.IsChecked == true)
            {
                // When the user declines, the checkbox is set back and nothing is written.
                // Confirming changes the label to "deselect all" and assigns every unassigned row.
                if (MsgBox.ShowYesNo("정말 전체선택 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체선택") == MessageBoxResult.No)
                {
                    chkSelectAll.IsChecked = false;
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }
                chkSelectAll.Content = "전체해제";
                DataRegistAll(true);
            }
            else
            {
                if (MsgBox.ShowYesNo("정말 전체해제 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체해제") == MessageBoxResult.No)
                {
                    chkSelectAll.IsChecked = true;
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }
                chkSelectAll.Content = "전체선택";
                DataRegistAll(false);
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Toggles the assignment of the edited row. DataRegist decides between delete and add from
        /// the regist value it reads back from that row.
        /// </summary>
        private void dataviewSet_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // Only changes raised as a routed event are acted on, so other value changes do not
            // write to the database.
            if (e.RoutedEvent == null)
                return;

            DataRegist(e.RowHandle);
        }

        /// <summary>
        /// A left double-click toggles the focused row in the same way as editing the regist cell.
        /// </summary>
        private void dataviewSet_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DataRegist(this.dataGrid1.View.FocusedRowHandle);
            }
        }
        #endregion

        #region Function Area

        /// <summary>
        /// Returns false when the common load step fails, and the caller then closes the form. On
        /// success it fills the filters, configures both customer finders, and styles the grid.
        /// </summary>
        private bool InitControls()
        {
            if (!this.LoadedCommon(m_cfgForm))
                return false;

            // The office combo preselects the login user's office. Non-admins cannot change it, so
            // their queries and finders stay on their own office.
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);

            if (GVar.LoginUser.IsAdmin == false)
                cmbOffice.IsEnabled = false;

            // cmbProdCate gets an "all" top item, and the two group combos get header items. For
            // that reason the filters in DataQuery apply only when SelectedIndex is above 0.
            FillComboBoxUtil.Fill(cmbProdCate, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL);
            FillComboBoxUtil.Fill(cmbProdCate2, ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), "상품그룹1");
            FillComboBoxUtil.Fill(cmbProdCate3, ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), "상품그룹2");

            //조회설정창 초기화
            m_FindSetupWindow.AddA("a.code1",   "코드",         MjWpfForms.FindSetupWindow.OperatorType.Equals);
            m_FindSetupWindow.AddA("a.code2",   "관리코드",     MjWpfForms.FindSetupWindow.OperatorType.Equals);
            m_FindSetupWindow.AddA("a.pce_bcode1",  "바코드",   MjWpfForms.FindSetupWindow.OperatorType.Contains);
            // Search columns use the alias a, which is product_m in GetSqlSelect. The clause
            // returned by GetSQL therefore plugs straight into the WHERE built in DataQuery.
            m_FindSetupWindow.AddA("a.name",    "상품명",       MjWpfForms.FindSetupWindow.OperatorType.Contains, true);
            m_FindSetupWindow.AddA("a.norm",    "규격",         MjWpfForms.FindSetupWindow.OperatorType.Contains);
            m_FindSetupWindow.AddA("a.remarks", "상품비고",     MjWpfForms.FindSetupWindow.OperatorType.Contains);
            m_FindSetupWindow.AddA("a.unit",    "단위",         MjWpfForms.FindSetupWindow.OperatorType.Contains);

            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = Owner;

            // Multi-select lets the main finder return several customers. That sets ResultMutiCode
            // and switches every query and write below into multi-customer form.
            m_parm.IsAllowMultiSelect   = true;
            m_parm.Ocode                = int.Parse(cmbOffice.SelectedValue.ToString());
            m_parm.BizMode              = (rdoBuy.IsChecked == true)? BizMode.BUY : BizMode.SALE;
            fbCustomers.Parms           = m_parm;

            //조회기준부분의 거례처지정은 구입거래처로 고정
            m_parm2.BizMode             = BizMode.BUY;
            // The purchase-customer filter always searches buy-side customers, whatever the mode
            // radio shows.
            fbBuyCustomers.Parms        = m_parm2;
           
            this.InitSpread();
            
            return true;
        }

        /// <summary>
        /// Applies the saved grid style. The buy-price column is shown only to users allowed to see
        /// buy prices.
        /// </summary>
        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Original);

            if (GVar.Auth.IsShowBuyPrice)
            {
                dataGrid1.SetColumnHidden("buyprice", false);
            }
            else
            {
                dataGrid1.SetColumnHidden("buyprice", true);
            }
        }

        /// <summary>
        /// Builds the product query from the current filters, replaces m_dtTable with its result
        /// and binds the result to the grid.
        /// </summary>
        private void DataQuery()
        {
            string sSql;
            string strStatus = string.Empty;

            //다중거래처 조회일때 안내메시지
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                 // In multi-customer mode a notice first reports how many customers were picked
                 // and says that assigning now applies to all of them.
                 strStatus = string.Empty;
                strStatus = "다중 [ " + fbCustomers.ResultDataTable_Real.Rows.Count + " 건 ] 의 거래처가 선택되었습니다. \r\n";
                strStatus += "각 거래처에 이미 지정된 상품은 표시되지 않으며, \r\n";
                strStatus += "현재 조회 상태에서 상품 지정 시 선택된 거래처 모두에 적용됩니다.";
                MsgBox.ShowExclamation(strStatus, ApplicationDetails.ProductName);
            }

            sSql = GetSqlSelect();

            // Hidden products are always excluded.
            sSql += " WHERE a.hidden = 0";

            //등록버튼선택
            if (cmbState.SelectedIndex == 2)
            {
                // State index 2 keeps only rows with no matching customer_x_product row.
                // GetSqlSelect uses a LEFT join for this index, so those rows are the unassigned
                // products. Index 1 switches to an INNER join and shows only assigned products,
                // and index 0 shows both.
                sSql += " AND ISNULL(c.ccode) " ;
            }

            // Prices come from product_d per office, so only the selected office's rows are
            // listed.
            sSql += " AND b.ocode = " + cmbOffice.SelectedValue;

            //필터
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                // The free-text filter applies only when there is text and at least one search
                // column is selected in the setup window.
                sSql += string.Format(" AND ({0})", m_FindSetupWindow.GetSQL(txtFind.Text));
            }
            //상품분류
            if (cmbProdCate.SelectedIndex > 0)
            {
                // Category matching is a prefix match on d.code2. A selected value of 01 also
                // matches 0101 and 0199, so choosing a parent category includes its subcategories.
                sSql += " AND d.code2 LIKE '" + cmbProdCate.SelectedValue + "%'";
            }
            //상품그룹
            if (cmbProdCate2.SelectedIndex > 0)
            {
                sSql += " AND a.prod_cate_code2 = " + cmbProdCate2.SelectedValue;
            }
            if (cmbProdCate3.SelectedIndex > 0)
            {
                sSql += " AND a.prod_cate_code3 = " + cmbProdCate3.SelectedValue;
            }
            //구입거래처
            if (fbBuyCustomers.Code != string.Empty)
            {
                // Restricts to products bought from the chosen purchase customer through
                // product_buy. Because that LEFT JOIN can produce one row per purchase customer,
                // the GROUP BY that follows collapses each product back to one row.
                sSql += " AND e.ccode = " + fbBuyCustomers.Code;
            }

            //그룹바이
            sSql += " GROUP BY a.code, a.code1, a.pce_bcode1, a.name, a.norm, a.remarks, b.buyprice, b.saleprice, c.ccode";
            //정렬
            sSql += " ORDER BY a.code1 ";

            // The previous table is disposed before replacing it. Any code that still holds
            // m_dtTable must re-read it after a query.
            if (m_dtTable != null)
                m_dtTable.Dispose();

            m_dtTable = GVar.Db.GetDataTable(sSql);
            // A primary key on code keeps one row per product. GetDataRow relies on this to find
            // exactly one row.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { MASTER_CODE_NAME });
            dataGrid1.ItemsSource = m_dtTable;
            if (m_dtTable.Rows.Count > 0)
            {
                ((UIElement)dataGrid1.View).Focus(); //포커스를 맞추지 않으면 행, 열 이동이 되지 않음
            }
        }

        /// <summary>
        /// Returns the SELECT and FROM part of the product query. The join to customer_x_product is
        /// bound to the chosen customer and mode, so regist is 1 only when that pair is assigned.
        /// </summary>
        private string GetSqlSelect()
        {
            
            string strRCode;

            //다중거래처를 선택했을때
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                // In multi-customer mode no single customer code exists, so -1 is placed in the
                // join instead.
                strRCode = "-1";
            }
            else
            {
                strRCode = fbCustomers.Code;
            }
            // The join keyword depends on cmbState: index 1 uses INNER (assigned only), and any
            // other index uses LEFT (all products, with regist 0 when there is no match).
            string sSql =
            @"  SELECT a.code, 
                       a.code1, 
                       a.pce_bcode1 AS bcode, 
                       a.name       AS prod_name, 
                       a.norm       AS prod_norm, 
                       a.remarks    AS prod_remarks 
                       ,b.buyprice, 
                       b.saleprice 
                       ,IF(ISNULL(c.ccode), 0, 1) AS regist 
                FROM   product_m AS a 
                       INNER JOIN product_d AS b 
                               ON b.pcode = a.code " 
                    + ((cmbState.SelectedIndex == 1) ? "INNER" : " LEFT") 
            + @"       JOIN customer_x_product AS c 
                               ON ( c.pcode = a.code 
                                    AND c.ccode = " + strRCode + @" 
                                    AND c.biztype = " + ((rdoBuy.IsChecked == true) ? (int)BizMode.BUY : (int)BizMode.SALE) + @" )
                       INNER JOIN product_category AS d 
                               ON d.code = a.prod_cate_code 
                       LEFT JOIN product_buy AS e 
                              ON (e.pcode = b.pcode AND e.ocode = b.ocode)";
            
            return sSql;
        }

        /// <summary>
        /// 등록,삭제에 대해서 로직 처리
        /// </summary>
        /// <param name="_rowIndex"></param>
        private void DataRegist(int _rowIndex)
        {
            // A row that is currently assigned is removed, and an unassigned one is added, so each
            // call flips the row's state.
            bool bDel = Convert.ToBoolean(dataGrid1.GetCellValue(_rowIndex, REGIST_FIELD_NAME));

            //-- 삭제
            if (bDel)
            {
                //존재할 경우 X테이블에서 해당 기초데이터ROW 를 삭제를 한다.
                this.DataDelete(_rowIndex);
            }
            //-- 추가
            else
            {
                //단건추가
                this.DataAdd(_rowIndex);
            }
        }
        /// <summary>
        /// Adds every unassigned row (_isAdd true) or removes every assigned row (false), showing
        /// progress across all rows. The _Row helpers do not touch m_dtTable, so the closing
        /// DataQuery is what refreshes the flags shown in the grid.
        /// </summary>
        private void DataRegistAll(bool _isAdd)
        {

            string strInfo = string.Empty;
            
            if (_isAdd)
            {
                strInfo = "전체선택중...";
            }
            else
            {
                strInfo = "전체해제중...";
            }

            MjWpfForms.ProgressDialog progress = new MjWpfForms.ProgressDialog();
            progress.Show(Owner, strInfo, m_dtTable.Rows.Count);
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                // Rows already in the requested state are skipped, but the progress bar still
                // advances for them so it reaches the row count.
                bool bDel = Convert.ToBoolean(m_dtTable.Rows[i][REGIST_FIELD_NAME]);

                if (_isAdd && bDel == false)
                {
                    this.DataAdd_Row(m_dtTable.Rows[i]);
                }
                else if (!_isAdd)
                {
                    if (bDel)
                    {
                        this.DataDelete_Row(m_dtTable.Rows[i]);
                    }
                }
                progress.Increase();
            }

            progress.Close();
            this.DataQuery();
        }


        /// <summary>
        /// Inserts the assignment for one product row. It is used by DataRegistAll and reads the
        /// product code from the DataRow rather than the grid.
        /// </summary>
        private bool DataAdd_Row(DataRow nRow)
        {
            string sSql = string.Empty;

            //다중거래처일때
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                // The multi form inserts one row per customer matched by ResultMutiCode, which is
                // appended directly after "code", so it carries its own comparison. The LEFT JOIN
                // with cp.ccode IS NULL skips customers that already have this product in this
                // mode, so only missing pairs are inserted.
                sSql
                    = "INSERT INTO " + X_TABLE_NAME
                    + " (" + X_CODE_NAME1 + "," + X_CODE_NAME2 + "," + X_CODE_NAME3 + ", data_created, data_creator) "
                    + " SELECT c.code, " + nRow[MASTER_CODE_NAME] + ", " + (int)m_BizMode + ", NOW()," + GVar.LoginUser.UserCode + " "
                    + " FROM customers AS c LEFT JOIN customer_x_product AS cp ON (c.code = cp.ccode AND cp.pcode = " + nRow[MASTER_CODE_NAME] + " AND cp.biztype = " + (int)m_BizMode + " ) "
                    + " WHERE code " + fbCustomers.ResultMutiCode + " AND cp.ccode IS NULL";
                      
                
            }
            else
            {
                // The single form inserts one row for the chosen customer with no prior existence
                // check. biztype comes from the radio button.
                sSql
                    = "INSERT INTO " + X_TABLE_NAME
                    + " (" + X_CODE_NAME1 + "," + X_CODE_NAME2 + "," + X_CODE_NAME3 + ", data_created, data_creator) "
                    + " VALUES ( "
                    + fbCustomers.Code + ", "
                    + nRow[MASTER_CODE_NAME] + ", "
                    + ((rdoBuy.IsChecked == true) ? (int)BizMode.BUY : (int)BizMode.SALE) + ", "
                    + "NOW(),"
                    + GVar.LoginUser.UserCode
                    + " )";
            }

                //저장
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                //다중거래처선택시의 무시처리
                if (fbCustomers.ResultMutiCode == null || fbCustomers.ResultMutiCode == "")
                {
                    // Zero affected rows is reported only in single mode. In multi mode zero is
                    // normal when every selected customer already had the product.
                    MsgBox.ShowInformation("거래처별 상품 지정에 실패하였습니다.");
                    return false;
                }
                
            }

            return true;
        }

        /// <summary>
        /// Assigns the product at a grid row handle. After the write it updates both the grid cell
        /// and the matching DataTable row, so no requery is needed.
        /// </summary>
        private bool DataAdd(int _rowIndex)
        {
            string sSql = string.Empty;

            //다중거래처일때
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                // Same multi-customer insert as DataAdd_Row, with the product code read from the
                // grid row.
                sSql
                    = "INSERT INTO " + X_TABLE_NAME
                    + " (" + X_CODE_NAME1 + "," + X_CODE_NAME2 + "," + X_CODE_NAME3 + ", data_created, data_creator) "
                    + " SELECT c.code, " + GetRowKeySetTable(_rowIndex) + ", " + (int)m_BizMode + ", NOW()," + GVar.LoginUser.UserCode + " "
                    + " FROM customers AS c LEFT JOIN customer_x_product AS cp ON (c.code = cp.ccode AND cp.pcode = " + GetRowKeySetTable(_rowIndex) + " AND cp.biztype = " + (int)m_BizMode + " ) "
                    + " WHERE code " + fbCustomers.ResultMutiCode + " AND cp.ccode IS NULL";

            }
            else
            {
                //우선 두값들이 있는지 확인한다.
                bool bExit = DataExist(true, _rowIndex);
                // In single mode the insert is skipped, after a message from DataExist, when the
                // pair is already stored.
                if (bExit == false)
                    return false;

                sSql
                    = "INSERT INTO " + X_TABLE_NAME
                    + " (" + X_CODE_NAME1 + "," + X_CODE_NAME2 + "," + X_CODE_NAME3 + ", data_created, data_creator) "
                    + " VALUES ( "
                    + fbCustomers.Code + ", "
                    + GetRowKeySetTable(_rowIndex) + ", "
                    + ((rdoBuy.IsChecked == true) ? (int)BizMode.BUY : (int)BizMode.SALE) + ", "
                    + "NOW(),"
                    + GVar.LoginUser.UserCode
                    + " )";
            }
            
            //저장
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                //다중거래처선택시의 무시처리
                if (fbCustomers.ResultMutiCode == null || fbCustomers.ResultMutiCode == "")
                {
                    MsgBox.ShowInformation("거래처별 상품 지정에 실패하였습니다.");
                    return false;
                }
            }

            //그리드데이터 갱신
            dataGrid1.SetCellValue(_rowIndex, REGIST_FIELD_NAME, true);

            //실제 DataTable에 갱신
            DataRow drDataRow = GetDataRow(_rowIndex);
            // AcceptChanges clears the row's modified state, because the database already holds
            // the change.
            drDataRow[REGIST_FIELD_NAME] = true;
            drDataRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Removes the assignment for one DataRow, for all selected customers or for the single
        /// one. Zero deleted rows is reported as a failure in both modes.
        /// </summary>
        private bool DataDelete_Row(DataRow nRow)
        {
            string sSql = string.Empty;
            string strCCode = string.Empty;

            if(fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                // In multi mode the customer condition is ccode followed by ResultMutiCode. In
                // single mode it is an equality with the chosen customer code.
                strCCode = " "+ X_CODE_NAME1 + " " + fbCustomers.ResultMutiCode; 
            }
            else
            {
                strCCode = " " + X_CODE_NAME1 + "= "+ fbCustomers.Code; 
            }


            sSql
                = " DELETE FROM " + X_TABLE_NAME
                + " WHERE "+ strCCode + " AND " + X_CODE_NAME2 + " = " + nRow[MASTER_CODE_NAME] + " AND " + X_CODE_NAME3 + " = " + (int)m_BizMode
                ;

            //삭제
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MsgBox.ShowInformation("해당 상품 삭제에 실패하였습니다.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Grid-row counterpart of DataDelete_Row. In single mode it checks existence first, and
        /// after deleting it clears the flag in both the grid and m_dtTable.
        /// </summary>
        private bool DataDelete(int _rowIndex)
        {
            string sSql = string.Empty;
            string strCCode = string.Empty;
            //다중거래처일때
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                strCCode = " " + X_CODE_NAME1 + " " + fbCustomers.ResultMutiCode;

            }
            else 
            {

                //우선 두값들이 있는지 확인한다.
                bool bExit = DataExist(false, _rowIndex);
                // When DataExist finds no row, it has already shown the "already deleted" message,
                // so the method just stops.
                if (bExit == false)
                    return false;

                    strCCode = " " + X_CODE_NAME1 + "= " + fbCustomers.Code;

            }

            // The delete uses m_BizMode for biztype and the grid row's product code.
            sSql
                = " DELETE FROM " + X_TABLE_NAME
                + " WHERE " + strCCode + " AND " + X_CODE_NAME2 + " = " + GetRowKeySetTable(_rowIndex) + " AND " + X_CODE_NAME3 + " = " + (int)m_BizMode
                ;

            //삭제
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MsgBox.ShowInformation("해당 상품 삭제에 실패하였습니다.");
                return false;
            }

            //그리드데이터 갱신
            dataGrid1.SetCellValue(_rowIndex, REGIST_FIELD_NAME, false);

            //실제 DataTable에 갱신
            DataRow drDataRow = GetDataRow(_rowIndex);
            drDataRow[REGIST_FIELD_NAME] = false;
            drDataRow.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 디비에 존재 하는지를 확인한다.
        /// </summary>
        /// <param name="_isAdd"></param>
        /// <param name="_rowIndex"></param>
        /// <returns></returns>
        private bool DataExist(bool _isAdd, int _rowIndex)
        {
            int nRowCount = 0;

            // Counts customer_x_product rows for the chosen customer, the row's product and the
            // current mode. With _isAdd true, a count of 1 returns false with an "already stored"
            // message. With _isAdd false, a count of 0 returns false with an "already deleted"
            // message.
            string sWhere = string.Format(X_CODE_NAME1 + "= {0} AND " + X_CODE_NAME2 + "= {1} AND " + X_CODE_NAME3 + "= {2}"
                , fbCustomers.Code
                , GetRowKeySetTable(_rowIndex)
                , (int)m_BizMode
                );
            
            //X Table 해당 이력이 존재하는지
            nRowCount = GVar.Db.GetRowCount(X_TABLE_NAME, sWhere);

            if (_isAdd)
            {
                if (nRowCount >= 1)
                {
                    MsgBox.ShowInformation("해당 상품은 이미 저장되어있습니다.");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (nRowCount <= 0)
                {
                    MsgBox.ShowInformation("해당 상품은 이미 삭제되었습니다.");
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// code를 모르기 때문에 현재 선택된행에서 code를추출
        /// </summary>
        /// <param name="_rowHandle"></param>
        /// <returns></returns>
        private string GetRowKeySetTable(int _rowHandle)
        {
            // Negative handles, such as non-data rows, yield null.
            if (_rowHandle < 0) return null;
            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            // If the handle does not resolve to a DataRowView, the first row's code is used
            // instead.
            if (drv == null) drv = dataGrid1.GetRow(0) as DataRowView;
            return drv.Row[MASTER_CODE_NAME].ToString();
        }

        /// <summary>
        /// 그 현재선택된 Index를 이용해서 code를 찾고 open했던 datatable에서 같은 code를 가지고 있는 DataRow를 찾음.
        /// </summary>
        /// <param name="_rowIndex"></param>
        /// <returns></returns>
        private DataRow GetDataRow(int _rowIndex)
        {
            DataRow dr = null;
            string strRowKey = string.Empty;
            string strFilterSql = string.Empty;

            // The product code is read from the grid cell and matched with an unquoted filter, so
            // it is compared as a number, for example "code = 1203".
            strRowKey = dataGrid1.GetCellValue(_rowIndex, MASTER_CODE_NAME).ToString();
            strFilterSql = " " + MASTER_CODE_NAME + " = " + strRowKey;

            DataRow[] drs = m_dtTable.Select(strFilterSql);

            // Only an exact single match is returned, otherwise null. The primary key set in
            // DataQuery allows at most one match.
            if (drs.Length == 1)
            {
                dr = drs[0];
            }

            return dr;
        }

        /// <summary>
        /// Opens the copy window for the current customer's assignments. It requires a chosen
        /// customer and at least one assigned row in m_dtTable.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (fbCustomers.Code == null || fbCustomers.Code == "" )
            {
                MsgBox.ShowInformation("먼저 거래처별 상품 조회 후 [복사]가능합니다.");
                return;
            }

            bool bRegist = false;
            // Stops scanning at the first assigned row, since one is enough to allow copying.
            for (int nRow = 0; nRow < m_dtTable.Rows.Count; nRow++)
            {
                if (Convert.ToBoolean(m_dtTable.Rows[nRow][REGIST_FIELD_NAME]))
                {
                    bRegist = true;
                    break;
                }
            }

            if (!bRegist)
            {
                MsgBox.ShowInformation("복사할 지정 상품이 한건도 없습니다.");
                return;
            }

            string custName = fbCustomers.Text;
            // The customer code must parse as an int. The office passed is the login user's
            // office, not the combo's current value.
            int custCode = int.Parse(fbCustomers.Code.ToString());
            int ocode = GVar.LoginUser.OfficeCode;
            CustomerXProductCopyWindow win = new CustomerXProductCopyWindow(this.m_BizMode, this.m_dtTable, custName, custCode, ocode);
            win.Owner = this.Owner;

            win.ShowDialog();
        }

        /// <summary>
        /// 다중행의 상태변경
        /// </summary>
        private void ChangeMutilRowState()
        {
            // Toggles every row of a multi-row selection. Selections of zero or one row are left
            // to the cell-edit and double-click handlers.
            if (dataGrid1 == null)
                return;

            if (dataGrid1.SelectedItems == null)
                return;

            if (dataGrid1.SelectedItems.Count <= 1)
                return;

            MjWpfForms.ProgressDialog progress = new MjWpfForms.ProgressDialog();
            progress.Show(Owner, "상태변경중...", dataGrid1.SelectedItems.Count);

            // Each selected row is flipped from its current regist value. The flag in m_dtTable is
            // set to 0 or 1 after the database call, whatever that call returned.
            foreach (DataRowView drv in dataGrid1.SelectedItems)
            {
                progress.Increase();
                bool regist = Convert.ToBoolean(drv.Row[REGIST_FIELD_NAME]);
                if (regist)
                {
                    this.DataDeleteMutil(drv.Row);
                    drv.Row[REGIST_FIELD_NAME] = 0;
                }
                else
                {
                    this.DataAddMutil(drv.Row);
                    drv.Row[REGIST_FIELD_NAME] = 1;
                }
            }

            progress.Close();
            // Clearing the selection stops the next mouse-up from toggling the same rows again.
            dataGrid1.SelectedItems.Clear();
        }


        /// <summary>
        /// DataRow form of DataDelete, used for multi-row selection. It accepts all pending table
        /// changes after deleting instead of updating a single row.
        /// </summary>
        private bool DataDeleteMutil(DataRow _nRow)
        {
            string sSql = string.Empty;
            string strCCode = string.Empty;

            // 선택 
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                // Same multi or single customer condition as DataDelete_Row.
                strCCode = " " + X_CODE_NAME1 + " " + fbCustomers.ResultMutiCode;
            }
            else
             {

                //우선 두값들이 있는지 확인한다.
                if (this.DataExistMutil(false, _nRow) == false)
                    return false;

                 strCCode = " " + X_CODE_NAME1 + "= " + fbCustomers.Code;
            }
                sSql
                    = " DELETE FROM " + X_TABLE_NAME
                    + " WHERE "+ strCCode +" AND " + X_CODE_NAME2 + " = " + _nRow[MASTER_CODE_NAME] + " AND " + X_CODE_NAME3 + " = " + (int)m_BizMode
                    ;

                //삭제
                if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
                {
                    MsgBox.ShowInformation("해당 상품 삭제에 실패하였습니다.");
                    return false;
                }

            // Accepting changes on the whole table also commits edits made to any other rows.
            m_dtTable.AcceptChanges();

            return true;
        }


        /// <summary>
        /// DataRow form of DataAdd for multi-row selection. Multi mode inserts only the missing
        /// customer pairs, and single mode checks existence first.
        /// </summary>
        private bool DataAddMutil(DataRow _nRow)
        {
            string sSql = string.Empty;

            //다중거래처일때
            if (fbCustomers.ResultMutiCode != null && fbCustomers.ResultMutiCode != "")
            {
                sSql
                    = "INSERT INTO " + X_TABLE_NAME
                    + " (" + X_CODE_NAME1 + "," + X_CODE_NAME2 + "," + X_CODE_NAME3 + ", data_created, data_creator) "
                    + " SELECT c.code, " + _nRow[MASTER_CODE_NAME] + ", " + (int)m_BizMode + ", NOW()," + GVar.LoginUser.UserCode + " "
                    + " FROM customers AS c LEFT JOIN customer_x_product AS cp ON (c.code = cp.ccode AND cp.pcode = " + _nRow[MASTER_CODE_NAME] + " AND cp.biztype = " + (int)m_BizMode + " ) "
                    + " WHERE code " + fbCustomers.ResultMutiCode + " AND cp.ccode IS NULL";
                
            }
            else
            {
                //우선 두값들이 있는지 확인한다.
                if (this.DataExistMutil(true, _nRow) == false)
                    return false;

                // biztype comes from the radio button here, as in the other single-customer
                // inserts.
                sSql
                    = "INSERT INTO " + X_TABLE_NAME
                    + " (" + X_CODE_NAME1 + "," + X_CODE_NAME2 + "," + X_CODE_NAME3 + ", data_created, data_creator) "
                    + " VALUES ( "
                    + fbCustomers.Code + ", "
                    + _nRow[MASTER_CODE_NAME] + ", "
                    + ((rdoBuy.IsChecked == true) ? (int)BizMode.BUY : (int)BizMode.SALE) + ", "
                    + "NOW(),"
                    + GVar.LoginUser.UserCode
                    + " )";
            }

            //저장
                if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
                {
                    //다중거래처선택시의 무시처리
                    if (fbCustomers.ResultMutiCode == null || fbCustomers.ResultMutiCode == "")
                    {
                    MsgBox.ShowInformation("거래처별 상품 지정에 실패하였습니다.");
                    return false;
                
                    }
                }

            // The caller sets the row's flag only after this returns, so the flag change made by
            // ChangeMutilRowState stays pending in the table.
            m_dtTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// 다중행의 디비에 존재 하는지를 확인한다.
        /// </summary>
        /// <param name="_isAdd"></param>
        /// <param name="_ExistRow"></param>
        /// <returns></returns>
        private bool DataExistMutil(bool _isAdd, DataRow _ExistRow)
        {
            // Same check as DataExist, but the product code comes from a DataRow instead of a grid
            // handle.
            int nRowCount = 0;

            string sWhere = string.Format(X_CODE_NAME1 + "= {0} AND " + X_CODE_NAME2 + "= {1} AND " + X_CODE_NAME3 + "= {2}"
                , fbCustomers.Code
                , _ExistRow[MASTER_CODE_NAME]
                , (int)m_BizMode
                );

            //X Table 해당 이력이 존재하는지
            nRowCount = GVar.Db.GetRowCount(X_TABLE_NAME, sWhere);

            if (_isAdd)
            {
                if (nRowCount >= 1)
                {
                    MsgBox.ShowInformation("해당 상품은 이미 저장되어있습니다.");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (nRowCount <= 0)
                {
                    MsgBox.ShowInformation("해당 상품은 이미 삭제되었습니다.");
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private void dataGrid1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When rectangle selection is on, releasing the mouse applies the toggle to all
            // selected rows, with a wait cursor during the database writes.
            if (dataGridView.ShowSelectionRectangle == true)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                ChangeMutilRowState();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void dataGridView_ShownEditor(object sender, EditorEventArgs e)
        {
            // SelectAll is queued on the dispatcher so it runs after the editor finishes showing.
            // This way the whole cell text is selected.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                e.Editor.SelectAll();
            }));
        }

        private void chkShowRectangle_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the current selection first keeps rows selected under the previous mode
            // from being toggled by the next mouse-up.
            this.dataGrid1.SelectedItems.Clear();
            if (chkShowRectangle.IsChecked == false)
            {
                dataGridView.ShowSelectionRectangle = false;
            }
            else
            {
                dataGridView.ShowSelectionRectangle = true;
            }
            // Stored as IsChecked.ToString(), which MdiChildCommon_Loaded compares against "False"
            // on the next load.
            m_cfgForm.SetValue("chkShowRectangle", chkShowRectangle.IsChecked.ToString());
        }

        /// <summary>
        /// 그리드 마우스 클릭시 rectangle 표시 설정
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Decides from the grid's CurrentColumn at the moment of the press. With no current
            // column, the column name is empty.
            string column = dataGrid1.CurrentColumn != null ? dataGrid1.CurrentColumn.FieldName : string.Empty;

            // On the regist column the rectangle is turned off, so a click there toggles only
            // through the cell edit and not also through the multi-row mouse-up path.
            if (column == REGIST_FIELD_NAME)
            {
                dataGridView.ShowSelectionRectangle = false;
            }
            else 
            {
                if (chkShowRectangle.IsChecked == false)
                {
                    dataGridView.ShowSelectionRectangle = false;
                }
                else
                {
                    dataGridView.ShowSelectionRectangle = true;
                }
            }
        }
        #endregion

    }
}
