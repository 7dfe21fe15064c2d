/*
 * Copies one product's special-price rows onto other products picked in a grid. The constructor
 * receives the business mode, the source special-price rows, the source product's name and code,
 * and an office code. Window_Loaded fills the category filter and reads the settings.
 * Window_ContentRendered checks authority and then runs the first query. btnQuery_Click lists the
 * office's products, always leaving out the source product. On save, Copy_Special runs once for
 * each selected product: Check_Save_Mode loads any existing row into m_dtTable_Save, AssignData
 * fills it, and the row is then updated or inserted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using MjWpfControls;
using MjLib;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SpecialpriceProductCopyWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    public partial class SpecialpriceProductCopyWindow : Window
    {       
        /// <summary>
        /// Table object through which Copy_Special creates, inserts and updates special_price rows.
        /// </summary>
        SpecialpriceTable m_dbObject;
        /// <summary>
        /// Result of the last query and the grid's ItemsSource; disposed and replaced on every
        /// query, and btnSelectBan_Click sizes its code array from its row count.
        /// </summary>
        DataTable m_dtTable;
        /// <summary>
        /// Rows found by the most recent Check_Save_Mode call; Copy_Special reads it right after
        /// that call, so the call must come first.
        /// </summary>
        DataTable m_dtTable_Save;

        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;

        BizMode m_BizMode;
        /// <summary>
        /// Set in Window_Loaded: BUY 0, SALE 1, BOTH 2; written to biztype and used in the
        /// existing-row lookup.
        /// </summary>
        private int m_BizMode_int;

        /// <summary>
        /// Source special-price rows from the caller; rows with a non-null nidx supply ccode,
        /// price, start_date and end_date to every target product.
        /// </summary>
        DataTable m_dtSP;
        /// <summary>
        /// Source product code, excluded from the query so a product is never copied onto itself.
        /// </summary>
        int m_iPreCode;
        string m_strPreName;

        /// <summary>
        /// Office code that limits product_d rows and, optionally, the office category join.
        /// </summary>
        private int m_iPreOCode;

        private bool m_bOfficeProdView;     //사업장별 지정상품만 검색
        private bool m_bOfficePCategoryView;        //사업장별 지정상품 소분류만 검색

        /// <summary>
        /// Authority key checked in Window_ContentRendered; only BUY and SALE set it, other modes
        /// leave it empty.
        /// </summary>
        string m_Title_Name = string.Empty;
        #region 프로그램 생성자, 호출, 해체

        public SpecialpriceProductCopyWindow(BizMode _bizMode, DataTable _dtTable, string _preName,int _PreCode, int _PreOcode)
        {
            InitializeComponent();

            m_BizMode       = _bizMode;
            m_dtSP          = _dtTable;
            m_strPreName    = _preName;
            m_iPreCode    = _PreCode;
            m_iPreOCode   = _PreOcode;

            m_dbObject      = new SpecialpriceTable(GVar.Db);
            // Form settings are keyed by the type name; grid settings are keyed by the form's ID.
            m_cfgForm       = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid       = GMod.GetUserGridConfig(m_cfgForm.GetID());

            switch ( m_BizMode )
            {
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    m_Title_Name = "SpecialpriceProductManageUC_BUY";
                    break;

                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    m_Title_Name = "SpecialpriceProductManageUC_SALE";
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes before the grid or filters are set
            // up.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            // Index 0 is the ALL item, which btnQuery_Click treats as no category filter.
            FillComboBoxUtil.Fill(cmbProduct, ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL); 

            InitSpread();
            txtPreName.Content = m_strPreName;            
            switch (m_BizMode)
            {
                case BizMode.BUY:
                    m_BizMode_int = 0;
                    break;

                case BizMode.SALE:
                    m_BizMode_int = 1;
                    break;

                case BizMode.BOTH:
                    m_BizMode_int = 2;
                    break;
            }

            // The stored value is compared as a string, so anything other than "False" checks the
            // box.
            if(m_cfgForm.GetValue("chkHide", false.ToString()) == false.ToString())
            {
                chkHide.IsChecked = false;
            }
            else
            {
                chkHide.IsChecked = true;
            }

            //사업장별 지정상품만 검색 여부
            m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", "False"));
            //사업장별 지정상품 소분류만 검색 여부
            m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False"));
        }       

        private void InitSpread()
        {
            // Read-only grid; price columns use the configured number of price decimals.
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ_ONLY);

            this.dataGrid1.SetColumnTypeNumber("buyprice", GVar.ConfigDB.OptPriceDecNum);       //가격관리 소수점 갯수 적용
            this.dataGrid1.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum);

            // Without buy-price permission the column is hidden and also kept out of the column
            // chooser, so the user cannot bring it back.
            if (!GVar.Auth.IsShowBuyPrice)
            {
                this.dataGrid1.Columns.GetColumnByFieldName("buyprice").Visible = false;
                this.dataGrid1.Columns.GetColumnByFieldName("buyprice").ShowInColumnChooser = false;
            }
        }      

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the form settings and the grid layout for the next opening.
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Authority is checked only after rendering; on failure the window closes, otherwise
            // the raised click fills the grid.
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.INPUT, false, true, true))
            {
                this.Close();
                return;
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F2 saves, F5 queries and Esc closes, only when no modifier is held; Handled stops
            // the key going further.
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;

                case System.Windows.Input.Key.F5: 
                    if ( e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None )
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true; 
                    }
                    break;

                case System.Windows.Input.Key.Escape:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

        #region 자료 조회
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Each condition is appended with a leading " AND", which the WHERE step below strips
            // from the first one.
            string sSql = GetSqlSelect();
            string sWhere = string.Empty;

            //특정 사업자에게 설정된 제품만 보여준다.
            sWhere += string.Format(" AND b.ocode = {0}", m_iPreOCode);
            // When the option is on, only products not hidden for this office in product_d are
            // listed.
            if (m_bOfficeProdView)
            {
                sWhere += "  AND b.hidden = 0";
            }

            // Unless "show hidden" is checked, hidden products are excluded.
            if (chkHide.IsChecked == false)
            {
                sWhere += string.Format(" AND a.hidden = {0}", 0);
            }

            if (cmbProduct.SelectedIndex > 0)
            {
                // Prefix match on the category code with quotes doubled; for example, a selected
                // value of "01" gives c.code2 LIKE '01%'.
                sWhere += " AND c.code2 LIKE '" + Convert.ToString(cmbProduct.SelectedValue).Replace("'", "''") + "%'";
            }

            if (this.txtName.Text != string.Empty)
            {
                // Substring match on the product name.
                sWhere += string.Format(" AND a.name like '%{0}%' ", this.txtName.Text.Replace("'", "''"));
            }

            
            sWhere += string.Format(" AND a.code <> {0}", m_iPreCode);

            // sWhere is never empty because the ocode condition is always added; Substring(4)
            // removes " AND", so " AND b.ocode = 5" becomes " WHERE b.ocode = 5".
            if (sWhere != String.Empty)
            {
                sSql += " WHERE" + sWhere.Substring(4); // AND 라고 되어있는 제일 첫번째 조건을 제거 
            }
            sSql += " ORDER BY a.code";
            
            // The previous table is disposed before the grid is rebound to the new one.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(sSql);
            this.dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count == 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }      
        }

        private string GetSqlSelect()
        {
            // Inner joins to product_d and product_category drop products that have no detail row
            // or no category.
            string sSql = " select a.prod_cate_code, c.name as prod_name, a.code, a.name, a.norm , a.hidden ,b.saleprice, b.buyprice, a.code1, a.code2, a.pce_bcode1 from product_m as a ";                        
            sSql += " inner join product_d as b on a.code = b.pcode ";
            sSql += " inner join product_category as c on a.prod_cate_code  = c.code ";

            // The office category join is added only when the option is on and
            // GetOfficeXProudctCateogry returns true for this office; listed products are then
            // limited to categories mapped to it.
            if (m_bOfficePCategoryView && ProductCategoryTable.GetOfficeXProudctCateogry(m_iPreOCode))
            {
                sSql += " INNER JOIN office_x_product_category i on (i.prod_cate_code = a.prod_cate_code and i.ocode = " + m_iPreOCode + ")";
            }

            return sSql;
        }

        #endregion

        #region 자료 조작

        // 저장버튼 누를 시
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Wait cursor for the whole copy; the Arrow reset afterwards also covers the early
            // returns in Copy_Special_Mast.
            this.Cursor = System.Windows.Input.Cursors.Wait;

            Copy_Special_Mast();

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// 특별단가 복사 
        /// </summary>
        private void Copy_Special_Mast()
        {            
            // Confirms with the user, then calls Copy_Special for each selected product while a
            // progress dialog advances.
            int iTmpCnt;
            string ProdName;           
            bool BReturn = false;

            ProdName = "";

            iTmpCnt = this.dataGrid1.SelectedItems.Count;

            if (iTmpCnt == 0)
            {
                MsgBox.ShowInformation("선택된 타 상품이 없습니다.", "");
                return;
            }

            // Builds the label for the prompt: with 3 selected it becomes "[A 외 2건 선택]" after the
            // first row; a single selection gives "[A]".
            foreach (DataRowView tmpData in this.dataGrid1.SelectedItems)
            {
                ProdName = tmpData.Row["name"].ToString();

                if (this.dataGrid1.SelectedItems.Count > 1)
                {
                    ProdName = "[" + ProdName + " 외 " + (this.dataGrid1.SelectedItems.Count - 1).ToString() + "건 선택]";
                    break;
                }

                ProdName = "[" + ProdName + "]";
            }

            if (MsgBox.ShowYesNo("정말 특별단가을 " + ProdName + " 상품에 복사하시겠습니까?" + "\n※ 시작일, 종료일도 복사됩니다.", "특별 단가 복사") == MessageBoxResult.No)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;                
            }


            // The progress maximum is the number of selected products.
            ProgressDialog progDlg = new ProgressDialog();
            progDlg.Show(this.Owner, "특별단가 복사중...", double.Parse(iTmpCnt.ToString()));


            // Stops at the first product that fails; rows already written for earlier products are
            // not undone here.
            foreach (DataRowView tmpData in this.dataGrid1.SelectedItems)
            {
                BReturn = Copy_Special(int.Parse(tmpData.Row["code"].ToString()));
                progDlg.Increase();

                if (BReturn == false)
                {
                    break;
                }
            }

            progDlg.Close();
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // Failure shows a modal box; success shows a floating message over the owner window.
            if (BReturn == false)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            else
            {
                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
                return;
            }            
        }

        private bool Copy_Special(int _Code)
        {
            int i;
            bool bReturn;

            // Indexes 0 to Count-2 are visited; with 4 source rows, rows 0–2 are copied.
            for (i = 0; i < m_dtSP.Rows.Count-1; i++)
            {
                DataRow row_A = m_dtSP.Rows[i];

                // Source rows without nidx are skipped.
                if (row_A["nidx"] != System.DBNull.Value)
                {
                    //기존자료에 같은 상품 존재 체크
                    bReturn = Check_Save_Mode(_Code, int.Parse(row_A["ccode"].ToString()));

                    // An existing row for this product, customer and biztype is updated in place;
                    // only the first match is used.
                    if (bReturn == true)
                    {
                        DataRow row = m_dtTable_Save.Rows[0];

                        if (AssignData(row, row_A, _Code, int.Parse(row_A["ccode"].ToString())) == false)
                        {
                            return false;
                        }

                        if (m_dbObject.UpdateRow(row, true) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The lookup returned no rows, but its table still has the special_price
                        // columns, so GetNewRow builds the new row from it.
                        DataRow row = m_dbObject.GetNewRow(m_dtTable_Save);
                        if (AssignData(row, row_A, _Code, int.Parse(row_A["ccode"].ToString())) == false)
                        {
                            return false;
                        }

                        if (m_dbObject.InsertRow(row, true) == false)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool Check_Save_Mode(int _Code, int _Ccode)
        {
            // Fetches special_price rows for the given product, customer and mode, building the
            // SQL by concatenating integers.
            string sSql = " SELECT a.nidx, a.pcode, a.ccode, a.biztype, a.price, a.start_date, a.end_date, a.remarks,  a.data_created, a.data_creator, a.data_updated, a.data_updater  FROM special_price as a";
            sSql += " WHERE a.ccode = " + _Ccode;
            sSql += " and a.biztype = " + m_BizMode_int;
            sSql += " and a.pcode = " + _Code;
                       
            // Replaces and disposes the shared m_dtTable_Save, which Copy_Special reads after this
            // returns.
            if (m_dtTable_Save != null) m_dtTable_Save.Dispose();
            m_dtTable_Save = GVar.Db.GetDataTable(sSql);

            if (m_dtTable_Save.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }

        private bool AssignData(DataRow dtRow, DataRow dtRow_A, int _Code, int _Ccode)
        {
            // nidx is assigned its own value, so an updated row keeps its key.
            TableBase.ChangedAssign(dtRow, "nidx", dtRow["nidx"]);
            // The target product replaces the source product; the customer comes from the source
            // row.
            TableBase.ChangedAssign(dtRow, "pcode", _Code);

            TableBase.ChangedAssign(dtRow, "ccode", _Ccode);
            TableBase.ChangedAssign(dtRow, "biztype", m_BizMode_int);

            // A DBNull price converts to an empty string and is stored as 0.
            if (dtRow_A["price"].ToString() == "" || dtRow_A["price"].ToString() == System.String.Empty)
            {
                TableBase.ChangedAssign(dtRow, "price", 0);
            }
            else
            {
                TableBase.ChangedAssign(dtRow, "price", dtRow_A["price"]);
            }

            // Dates are copied unchanged, DBNull included.
            TableBase.ChangedAssign(dtRow, "start_date", dtRow_A["start_date"]);
            TableBase.ChangedAssign(dtRow, "end_date", dtRow_A["end_date"]);

            // Creator and updater are both set to the current user, on update as well as insert.
            TableBase.ChangedAssign(dtRow, "data_creator", GVar.LoginUser.UserCode);
            TableBase.ChangedAssign(dtRow, "data_updater", GVar.LoginUser.UserCode);

            // Always returns true, so its failure branches in Copy_Special are never taken.
            return true;          
        }
        #endregion

        
        #region 폼작업
        #region 이벤트 핸들러
      
        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // Any customer lookup result re-runs the query.
            ControlsUtil.PerformClick(btnQuery);
        }       

        private void chkHide_Click(object sender, RoutedEventArgs e)
        {
            // Saves the checkbox state before re-querying so the next opening restores it.
            m_cfgForm.SetValue("chkHide", this.chkHide.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btnSelectClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selection in one batch between BeginSelection and EndSelection.
            this.dataGrid1.BeginSelection();
            this.dataGrid1.UnselectAll();
            this.dataGrid1.EndSelection();
        }

        /// <summary>
        /// Inverts the selection: records the selected codes, selects every row, then unselects the
        /// recorded ones.
        /// </summary>
        private void btnSelectBan_Click(object sender, RoutedEventArgs e)
        {
            string[] Samecode;
            // Sized to the result row count, which bounds the number of selected items.
            Samecode = new string[m_dtTable.Rows.Count];

            int Index = 0;
            this.dataGrid1.BeginSelection();
            foreach (DataRowView tmpData in this.dataGrid1.SelectedItems)
            {
                Samecode[Index] = tmpData["code"].ToString();
                Index++;
            }
            this.dataGrid1.SelectAll();

            int iRow;
            int iRowHandle;
            int iTmpCode;

            for (iRow = 0; iRow < this.dataGrid1.VisibleRowCount; iRow++)
            {
                iRowHandle = this.dataGrid1.GetRowHandleByVisibleIndex(iRow);

                // Group header rows carry no code and are skipped.
                if (this.dataGrid1.IsGroupRowHandle(iRowHandle))
                {
                    continue;
                }
                else
                {               
                    iTmpCode = int.Parse(this.dataGrid1.GetCellValue(iRowHandle, this.dataGrid1.Columns["code"]).ToString());

                    // Linear string comparison of this row's code against each recorded code.
                    for (int i = 0; i < Index; i++)
                    {
                        if (iTmpCode.ToString() == Samecode[i])
                        {
                            //선택풀기
                            this.dataGrid1.UnselectItem(iRowHandle);
                        }
                    }
                }
            }

            this.dataGrid1.EndSelection();
        }

        private void txtName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the name box runs the query.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes with nothing removed are ignored, so the first fill does not save a setting
            // or query.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            if (this.cmbProduct.SelectedValue != null )
            {
                // Stored under a key per mode, such as "cmbProduct" plus the mode name.
                m_cfgForm.SetValue("cmbProduct" + m_BizMode, this.cmbProduct.SelectedValue.ToString());
            }
            else
            {
                // With nothing selected, the per-mode key takes the value of the plain
                // "cmbProduct" key, defaulting to "-1".
                m_cfgForm.SetValue("cmbProduct" + m_BizMode, m_cfgForm.GetValue("cmbProduct", "-1"));
            }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            // The category popup is owned by this window's owner; on OK its Code2_Sub_Result
            // becomes the combo selection and the query runs.
            ProductCategoryPopUpWindow prodPopUp = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);

            prodPopUp.Owner = this.Owner;

            bool? dialogReturn = prodPopUp.ShowDialog();

            if (dialogReturn == true)
            {
                this.cmbProduct.SelectedValue = prodPopUp.Code2_Sub_Result;

                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        #endregion
        #endregion
    }
}
