/*
 * Lets the user pick other customers and copy the current customer's product assignments to each
 * of them by inserting rows into customer_x_product. The constructor receives the product table
 * (m_dtSP), the current customer's name, code and ocode, and the business mode, and sets the
 * background and the authority title. Window_Loaded converts the mode to m_BizMode_int.
 * ContentRendered checks authority and then runs the first query, so that value is already set
 * when the query filters on it. Saving walks the selected customers, and for each one inserts the
 * products whose regist column is 1, skipping pairs that already exist.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main {
    public partial class CustomerXProductCopyWindow : System.Windows.Window {        
        /// <summary>
        /// Table name passed to GetRowCount in DataExist when checking for an existing
        /// customer-product pair.
        /// </summary>
        private const string X_TABLE_NAME = "customer_x_product";
        private const string X_CODE_NAME = "nidx";

        /// <summary>
        /// Result of the latest customer query and the grid's ItemsSource; each query disposes and
        /// replaces it, and btnSelectBan_Click sizes its buffer from its row count.
        /// </summary>
        private DataTable m_dtTable = null;
        
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        private string m_Title_Name = string.Empty;

        private BizMode m_BizMode;
        /// <summary>
        /// Biz type code used in SQL (BUY 0, SALE 1, BOTH 2). It is set only in Window_Loaded and
        /// is used both to filter customers and as the biztype of inserted rows.
        /// </summary>
        private int m_BizMode_int;
        
        /// <summary>
        /// Product rows handed in by the caller; only rows with regist = 1 are copied.
        /// </summary>
        private DataTable m_dtSP;        
        private int m_iPreCode;
        private string m_strPreName;
        private int m_iPreOCode;
        
        /// <summary>
        /// The grid configuration is looked up by the form configuration's ID, so m_cfgForm must be
        /// loaded first.
        /// </summary>
        public CustomerXProductCopyWindow( BizMode _bizMode, DataTable _dtTable, string _preName, int _preCode , int _preOcode ) {
            InitializeComponent();

            m_BizMode = _bizMode;
            m_dtSP = _dtTable;
            m_strPreName = _preName;
            m_iPreCode = _preCode;
            m_iPreOCode = _preOcode;

            // 컨트롤 초기화
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // 배경 설정
            switch (m_BizMode) {
                // Only BUY and SALE get a title here; for any other mode m_Title_Name stays empty
                // and that empty title is what the authority check in ContentRendered receives.
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    m_Title_Name = "CustomerXProductCopyWindow_BUY";
                    break;
                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    m_Title_Name = "CustomerXProductCopyWindow_SALE";
                    break;
                default:
                    break;
            }            
        }

        #region << 폼 이벤트 >>     
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // If the shared load step fails, the window closes before the grid, the label and the
            // filters are initialised.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm)) {
                Close();
                return;
            }
            InitSpread();
            this.txtPreName.Content = m_strPreName;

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
            
            // 숨김
            if (m_cfgForm.GetValue("chkHide", false.ToString()) == false.ToString()) {
                chkHide.IsChecked = false;
            } else {
                chkHide.IsChecked = true;
            }

            // 거래처유형
            cmbCustomerType.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbCustomerType", "0"));
        }        

        private void InitSpread() {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.JG_Subject_List);
        }

        /// <summary>
        /// Saves the window state through the shared helper and then persists the grid column
        /// layout.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            GMod.WindowClosingCommon(this, m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        private void Window_ContentRendered(object sender, EventArgs e) {
            // Without INPUT authority on this title the window closes before any query is run.
            if (!GVar.Auth.CheckAuth(this.m_Title_Name, AuthorityType.INPUT)) {
                Close();
                return;
            }
            
            // 처음에 검색 한번
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }       

        /// <summary>
        /// Shortcuts fire only with no modifier keys: F2 copies, F5 re-queries, Esc closes; each
        /// marks the key handled so child controls do not see it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {            
            switch (e.Key) {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;                
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;                
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                        ControlsUtil.PerformClick(this.btnClose);
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }        
        #endregion

        #region << 조회버튼 >>
        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            string strSQL = this.GetSqlSelect();
            string strWHERE = string.Empty;

            // Every condition starts with " AND", and this one is always present, so strWHERE is
            // never empty when the WHERE clause is built.
            strWHERE += string.Format(" AND a.ocode = {0}", m_iPreOCode);
            if (chkHide.IsChecked == false) {
                strWHERE += string.Format(" AND a.hidden = {0}", 0);
            }

            // BUY mode hides biztype 1 customers, and every other mode hides biztype 0, so
            // both-sided customers (biztype 2) remain in either case. Example: BUY with combo
            // index 2 adds "biztype <> 2" as well, leaving only biztype 0.
            if (m_BizMode_int == 0)
            {
                strWHERE += string.Format(" AND a.biztype <> {0}", 1);                
            }
            else
            {
                strWHERE += string.Format(" AND a.biztype <> {0}", 0);                
            }

            // 거래처유형
            if (cmbCustomerType.SelectedIndex == 1)
            {
                strWHERE += string.Format(" AND a.biztype = {0}", 2);

            }
            else if (cmbCustomerType.SelectedIndex == 2)
            {
                strWHERE += string.Format(" AND a.biztype <> {0}", 2);
            }

            // 상호명
            if (txtName.Text != string.Empty) {
                // Doubles backslashes and single quotes so the typed name can sit inside the
                // quoted LIKE pattern; it matches anywhere in comp_name.
                string strName = txtName.Text.Replace("\\", "\\\\").Replace("'", "''");
                strWHERE += string.Format(" AND a.comp_name like '%{0}%' ", strName);
            }

            // 현재 선택한 거래처는 뺄 것
            strWHERE += string.Format(" AND a.code <> {0}", m_iPreCode);

            if (strWHERE != string.Empty) {
                // Substring(4) drops the leading " AND" (space plus three letters), so " AND
                // a.ocode = 5 AND …" becomes " WHERE a.ocode = 5 AND …".
                strSQL += " WHERE" + strWHERE.Substring(4);
            }

            strSQL += " ORDER BY a.code";

            // The previous table is disposed before being replaced, because the grid is rebound to
            // the new one just after.
            if (m_dtTable != null) {
                m_dtTable.Dispose();
            }
            m_dtTable = GVar.Db.GetDataTable(strSQL, true);                        
            this.dataGrid1.ItemsSource = m_dtTable;
            if (m_dtTable.Rows.Count == 0) {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// Customers joined to their category name; the left join keeps customers with no matching
        /// category, whose cust_cate_name is then null.
        /// </summary>
        private string GetSqlSelect() {
            string strSQL = " select a.code, a.code1, a.cust_cate_code, b.name as cust_cate_name "
                + " ,a.comp_name, a.comp_alias, a.remarks, a.hidden "
                + " from customers AS a "
                + " left join customer_category AS b on (a.cust_cate_code = b.code) ";
            return strSQL;
        }
        #endregion

        #region << 거래처 상품 지정 복사 버튼 (지정 합니다) >>
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            // The wait cursor covers the whole copy, including the confirmation dialogs.
            this.Cursor = Cursors.Wait;
            Copy_Special_Mast();
            this.Cursor = Cursors.Arrow;
        }

        private void Copy_Special_Mast()
        {
            int iSelect;
            string strTemp;
            bool isSucc = false;

            strTemp = "";

            iSelect = this.dataGrid1.SelectedItems.Count;

            if (iSelect == 0)
            {
                MsgBox.ShowInformation("선택된 타 거래처가 없습니다.", "");
                return;
            }

            // Builds the confirmation label from the first selected row. With more than one row it
            // breaks at once: three selected gives "[name 외 2건 선택]"; one selected gives "[name]".
            foreach (DataRowView selectItem in this.dataGrid1.SelectedItems)
            {
                strTemp = selectItem.Row["comp_name"].ToString();
                if (this.dataGrid1.SelectedItems.Count > 1)
                {
                    strTemp = "["+strTemp + " 외 " +(this.dataGrid1.SelectedItems.Count-1).ToString()+ "건 선택]";
                    break;
                }
                strTemp = "[" + strTemp + "]";
            }            

            if (MsgBox.ShowYesNo("정말 거래처 상품지정을 "+strTemp+" 거래처에 복사하시겠습니까?"+"\n※ 현재 화면에서 등록에 체크된 상품들만 복사됩니다.", "거래처 상품 지정 복사") == MessageBoxResult.No)
            {
                return;
            }            

            // Copies to each selected customer in turn and stops at the first customer for which
            // Copy_Special returns false.
            foreach( DataRowView selectItem in this.dataGrid1.SelectedItems )
            {
                isSucc = Copy_Special(int.Parse(selectItem.Row["code"].ToString()));
                if (!isSucc)
                    break;
            }

            if (!isSucc) {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            } else {
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            }
        }

        /// <summary>
        /// Inserts every regist = 1 product for one target customer, with a progress dialog sized
        /// to the number of those rows.
        /// </summary>
        private bool Copy_Special(int _Code)
        {            
            DataRow[] drSelected = m_dtSP.Select(" regist = 1 ");
            #region << 거래처별 상품 지정 추가 - 건수만큼 >>
            if (drSelected.Length > 0)
            {
                MjWpfForms.ProgressDialog pd = new MjWpfForms.ProgressDialog();
                pd.Show(this.Owner, "거래처 상품 지정 복사중...", double.Parse(drSelected.Length.ToString()));
                foreach (DataRow dr in drSelected)
                {
                    // The Select above already requires regist = 1, so each row reaching here has
                    // a value.
                    if (dr["regist"] != DBNull.Value)
                    {                      
                        // DataAdd's result does not stop the loop; products already assigned to
                        // the customer are skipped and the progress still advances.
                        DataAdd(_Code, int.Parse(dr["code"].ToString()));
                    }                    
                    pd.Increase();
                }
                pd.Close();
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Inserts one customer-product pair for the current biz type. It returns false without a
        /// message when the pair already exists, and shows a message when the insert affects no
        /// row.
        /// </summary>
        private bool DataAdd(int _ccode, int pcode)
        {
            bool result = DataExist(true, _ccode, pcode);
            if (result == false) return false;

            // The row is stamped with the database's NOW() and the logged-in user's code; all
            // values are integers concatenated into the statement.
            string _sql = "INSERT INTO customer_x_product (ccode, pcode, biztype, data_created, data_creator)  VALUES ( "
                          + _ccode + ", " + pcode + ", " + m_BizMode_int + ", NOW(), " + GVar.LoginUser.UserCode + " )";

            int affected = GVar.Db.ExecuteNonQuery(_sql);
                            
            if (affected <= 0)
            {

                MsgBox.ShowInformation("거래처별 상품 지정에 실패하였습니다.", "");                
                return false;
            }                
            return true;
        }

        /// <summary>
        /// Counts rows matching customer, product and biz type. With _isAdd true it returns true
        /// only when none exist (the pair may be added); with false it returns true only when at
        /// least one exists.
        /// </summary>
        private bool DataExist(bool _isAdd, int _ccode, int _pcode)
        {
            string strWhere = string.Format("ccode = {0} AND pcode = {1} AND bizType = {2}", _ccode, _pcode, m_BizMode_int);
            int rowCount = 0;
            
            rowCount = GVar.Db.GetRowCount(X_TABLE_NAME, strWhere);

            if (_isAdd)
            {
                if (rowCount >= 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (rowCount <= 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        #endregion        
        # region << 거래처 조회폼 관련 >>        
        /// <summary>
        /// After a lookup in the customer search form, the list is refreshed through the query
        /// button.
        /// </summary>
        private void fbCustomers_AfterFind(object sender, bool succ) {
            // 거래처 조회폼에서 조회
            ControlsUtil.PerformClick(this.btnQuery);
        }
        # endregion

        # region << 거래처유형 콤보 >>
        private void cmbCustomerType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // No removed items means nothing was deselected, as on a first selection, so the
            // setting is not saved and no query is run.
            if (e.RemovedItems.Count == 0) {
                return;
            }
            // Saves the combo index so Window_Loaded restores it next time, then re-runs the query
            // with the new filter.
            m_cfgForm.SetValue("cmbCustomerType", this.cmbCustomerType.SelectedIndex.ToString());
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        # endregion

        # region << 숨김 >>
        private void chkHide_Click(object sender, RoutedEventArgs e) {
            // Saves the check state as "True"/"False" text, the form Window_Loaded reads back, and
            // re-queries.
            m_cfgForm.SetValue("chkHide", this.chkHide.IsChecked.ToString());
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        # endregion

        /// <summary>
        /// BeginSelection and EndSelection group the unselect into a single selection change.
        /// </summary>
        private void btnSelectClear_Click(object sender, RoutedEventArgs e)
        {
            this.dataGrid1.BeginSelection();            
            this.dataGrid1.UnselectAll();
            this.dataGrid1.EndSelection();
        }

        /// <summary>
        /// Inverts the selection: it records the codes of the selected rows, selects everything,
        /// then unselects each visible data row whose code was recorded. The buffer is sized to
        /// m_dtTable's row count, and group rows are skipped because they hold no code cell.
        /// </summary>
        private void btnSelectBan_Click(object sender, RoutedEventArgs e)
        {
            string[] forSelect = new string[m_dtTable.Rows.Count];
            int forSelectCNT = 0;

            this.dataGrid1.BeginSelection();

            foreach (DataRowView selectItem in this.dataGrid1.SelectedItems)
            {
                forSelect[forSelectCNT] = selectItem["code"].ToString();
                forSelectCNT++;
            }

            this.dataGrid1.SelectAll();

            int iRowVisibleCNT = this.dataGrid1.VisibleRowCount;
            int iRowHandle;
            int iCode;

            for (int i = 0; i < iRowVisibleCNT; i++)
            {
                iRowHandle = this.dataGrid1.GetRowHandleByVisibleIndex(i);

                if (!this.dataGrid1.IsGroupRowHandle(iRowHandle))
                {
                    // The cast to int requires the code column to hold an int value.
                    iCode = (int)this.dataGrid1.GetCellValue(iRowHandle, this.dataGrid1.Columns["code"]);

                    for (int k = 0; k < forSelectCNT; k++)
                    {
                        if (iCode.ToString() == forSelect[k])
                        {
                            this.dataGrid1.UnselectItem(iRowHandle);                                                        
                        }
                    }
                }
            }
            
            this.dataGrid1.EndSelection();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the name box runs the query, the same as clicking the query button.
            if (e.Key == Key.Return)
            {
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }        
    }
}
