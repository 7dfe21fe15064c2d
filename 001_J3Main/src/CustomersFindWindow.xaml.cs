/*
 * Searches customer records in a grid dialog and hands the chosen row or rows back to the caller.
 * The constructor takes the caller's Params, or defaults if none are given. It wires the customers
 * table object, the per-user form and grid configs and a search-setup window into a
 * FindWindowHelper, which does most of the querying and selecting. On load, InitControls fills the
 * category combos, registers the searchable columns and opens a wait dialog. On first render,
 * RefreshSheet runs the first query and FormShownCommon's result decides whether to close, select
 * or open the add form at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using System.Data;
using MjWpfControls;
using J3Main.Modules;
using DevExpress.Xpf.Grid;


namespace J3Main
{
    /// <summary>
    /// CustomersFindWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomersFindWindow : Window, IFindWindow
    {
        #region Params
        /// <summary>
        /// Options a caller passes to narrow the search; the constructor defaults to hiding hidden
        /// rows, both business modes, office 0, showing categories and no login-id check.
        /// </summary>
        public class Params : FindWindowParamsBase
        {
            public bool IsShowHiddenData { get; set; }
            public BizMode BizMode { get; set; }
            public bool IsUseCustomerCategory { get; set; }
            /// <summary>
            /// Values above zero filter by that office; zero or below makes RefreshSheet fall back
            /// to the logged-in user's office, and DataAdd passes it on only when above zero.
            /// </summary>
            public int Ocode { get; set; }
            /// <summary>
            /// When true, RefreshSheet keeps only customers whose login_id is not the empty string.
            /// </summary>
            public bool IsCheckOrdLoginID { get; set; }


            public Params(string _findText="") : base(_findText)
            {
                IsShowHiddenData = false;
                IsCheckOrdLoginID = false;
                BizMode = BizMode.BOTH;
                Ocode = 0;
                this.IsUseCustomerCategory = true;
            }
        };
        #endregion

        /// <summary>
        /// Never null once the constructor finishes, so the rest of the class reads it without
        /// checks.
        /// </summary>
        CustomersFindWindow.Params m_parms;

        FindWindowHelper m_helper;

        /// <summary>
        /// Holds the searchable column list registered in InitControls; this window owns it and
        /// closes it in Window_Closing.
        /// </summary>
        FindSetupWindow m_FindSetupWindow;

        CustomersTable m_dbObject;
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Created at the end of InitControls and closed and cleared in Window_ContentRendered
        /// after the first query, so it stays up while that query runs.
        /// </summary>
        WaitDialog m_Wait;

        public CustomersFindWindow(object _parms)
        {
            InitializeComponent();

            // Any argument that is not a Params, including null, gets default Params with empty
            // find text.
            if (_parms == null || _parms as CustomersFindWindow.Params == null)
            {
                m_parms = new CustomersFindWindow.Params("");
            }
            else
            {
                m_parms = (CustomersFindWindow.Params)_parms;
            }

            // The class name keys the user form config; the grid config and the find-setup config
            // are keyed from that config's ID, the latter with a "_FindSetup" suffix.
            string FormID = GetType().Name;

            m_dbObject = new CustomersTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(FormID);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));

            // The "a" passed here matches the alias GetSelectSql gives the customers table, which
            // every filter clause in RefreshSheet also uses.
            m_helper = new FindWindowHelper(this, dataGrid1,
                "거래처", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");

            GMod.WindowLoadedCommon(this, m_cfgForm);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A false result closes the window before it renders.
            if (InitControls() == false)
            {
                this.Close();
            }
        }
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MS_SEARCH);

            // Multi-select grids keep their default selection setup; only single-select grids get
            // InitOneSelectGrid.
            if (m_parms.IsAllowMultiSelect == true) {
                return;
            }

            m_helper.InitOneSelectGrid();
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first query runs here rather than in Loaded so the window is already on screen;
            // true tells the helper this is the first query.
            RefreshSheet(true);

            if (m_Wait != null) { m_Wait.Close(); m_Wait = null; }

            //닫기, 더블클릭, 엔터의 경우
            switch (m_helper.FormShownCommon(m_parms))
            {
                default: break;
                case FindWindowHelper.FindResult.CLOSE:
                    Close();
                    return;

                case FindWindowHelper.FindResult.SELECTED:
                    DataSelect();
                    return;

                // The add form opens straight away; if it saves, the new row is selected, and the
                // window closes afterwards whether or not anything was saved.
                case FindWindowHelper.FindResult.SHOW_ADDNEW:
                    if (DataAdd()) { DataSelect(); }
                    Close();
                    return;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The owned find-setup window is closed first, then the form config and the grid
            // layout are saved.
            m_FindSetupWindow.Close();

            GMod.WindowClosingCommon(this, m_cfgForm);

            dataGrid1.MjSaveLayout();
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2, F3 and F5 act only with no modifier keys and click the buttons, so the same
            // click handlers run; Handled keeps the key from reaching the focused control.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnAdd);
                        e.Handled = true;
                    }
                    break;

                case Key.F3:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnEdit);
                        e.Handled = true;
                    }
                    break;

                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataSelect();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DataAdd();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // DataEdit shows a message instead of opening the edit form when the focused row has
            // no key.
            DataEdit(this.dataGrid1.View.FocusedRowHandle);
        }


        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, System.Windows.HorizontalAlignment.Center);
        }

        private void cmbCustCateCode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // A change that removes nothing, such as the first value set while InitControls fills
            // the combo, neither saves config nor runs a query.
            if (e.RemovedItems.Count == 0) { return; }

            if (cmbCustCateCode.SelectedValue != null) {
                m_cfgForm.SetValue("거래처검색_분류변경", cmbCustCateCode.SelectedValue.ToString());
            } else {
                // When the selection is cleared, the stored value is written back unchanged, or
                // "-1" if none was stored, so the last choice survives.
                m_cfgForm.SetValue("거래처검색_분류변경", m_cfgForm.GetValue("거래처검색_분류변경", "-1"));
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }


        /// <summary>
        /// Same rules as cmbCustCateCode_SelectionChanged, for the second category under its own
        /// config key.
        /// </summary>
        private void cmbCustCateCode2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) { return; }

            if (cmbCustCate2Code.SelectedValue != null) {
                m_cfgForm.SetValue("거래처검색_분류2변경", cmbCustCate2Code.SelectedValue.ToString());
            } else {
                m_cfgForm.SetValue("거래처검색_분류2변경", m_cfgForm.GetValue("거래처검색_분류2변경", "-1"));
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }

        /// <summary>
        /// Same rules again, for the third category and its config key.
        /// </summary>
        private void cmbCustCateCode3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (e.RemovedItems.Count == 0) { return; }

            if (cmbCustCate3Code.SelectedValue != null) {
                m_cfgForm.SetValue("거래처검색_분류3변경", cmbCustCate3Code.SelectedValue.ToString());
            } else {
                m_cfgForm.SetValue("거래처검색_분류3변경", m_cfgForm.GetValue("거래처검색_분류3변경", "-1"));
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }


        #region EventHandler
        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Only left-button double clicks select, routed through btnSelect so its click handler
            // runs.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            ControlsUtil.PerformClick(this.btnSelect); 
        }
        private void dataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handling Enter in the preview stage makes it select the focused row instead of
            // reaching the grid's own Enter handling.
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(this.btnSelect);
                e.Handled = true;
            }
        }
        #endregion



        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }

        /// <summary>
        /// When categories are off, the panel is collapsed and RefreshSheet adds no category
        /// clauses; otherwise each combo starts from its saved value, "-1" if none is saved.
        /// </summary>
        private bool InitControls()
        {
            if (this.m_parms.IsUseCustomerCategory)
            {
                FillComboBoxUtil.Fill(cmbCustCateCode, CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", m_cfgForm.GetValue("거래처검색_분류변경", "-1"));
                FillComboBoxUtil.Fill(cmbCustCate2Code, CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", m_cfgForm.GetValue("거래처검색_분류2변경", "-1"));
                FillComboBoxUtil.Fill(cmbCustCate3Code, CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", m_cfgForm.GetValue("거래처검색_분류3변경", "-1"));
            }
            else
            {
                this.pnlCustCateCode.Visibility = Visibility.Collapsed;

            }

            this.searchLimitBox.Setting(m_cfgForm);
            // chkViewCName_Click stores this as "True" or "False"; with nothing stored it starts
            // unchecked.
            this.chkViewCName.IsChecked = bool.Parse(m_cfgForm.GetValue("거래처검색_상호명보기",false.ToString()));
           

            InitSpread();

            // a는 customers 테이블에 붙여준 별칭임.(MyDataAccess.Query 메서드 처리를 위해 a. 을 붙여줌(2013.07.26))
            this.m_FindSetupWindow.AddA("a.code1", "코드", FindSetupWindow.OperatorType.INT_ONLY);
            this.m_FindSetupWindow.AddA("a.code2", "관리코드", FindSetupWindow.OperatorType.INT_ONLY);
            this.m_FindSetupWindow.AddA("a.comp_name", "상호");
            this.m_FindSetupWindow.AddA("a.comp_alias", "약칭");
            this.m_FindSetupWindow.AddA("a.ceo_name", "대표자명", FindSetupWindow.OperatorType.STR, false);
            // The e and f columns refer to the two employee joins in GetSelectSql, so those
            // aliases must stay in step with that SQL.
            this.m_FindSetupWindow.AddA("e.name", "주담당자", FindSetupWindow.OperatorType.STR, false);
            this.m_FindSetupWindow.AddA("f.name", "부담당자", FindSetupWindow.OperatorType.STR, false);            
            this.m_FindSetupWindow.AddA("a.telno", "전화번호", FindSetupWindow.OperatorType.STR, false);
            this.m_FindSetupWindow.AddA("a.hpno", "핸드폰번호", FindSetupWindow.OperatorType.STR, false);
            this.m_FindSetupWindow.AddA("a.comp_sn", "사업자번호", FindSetupWindow.OperatorType.STR, false);            
            this.m_FindSetupWindow.AddA("a.addr_m", "주소", FindSetupWindow.OperatorType.STR, false);
            this.m_FindSetupWindow.AddA("a.addr_d", "번지", FindSetupWindow.OperatorType.STR, false);
            this.m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.STR, false);
            this.m_FindSetupWindow.AddA("a.memo", "메모", FindSetupWindow.OperatorType.STR, false);      
     
            // Loaded only after every column is registered, so the saved setting can refer to any
            // of them.
            this.m_FindSetupWindow.LoadRecentSetting();
            this.m_FindSetupWindow.Owner = this;

            // The caller's text prefills the box, and the first query in Window_ContentRendered
            // searches with it.
            this.txtFind.Text = m_parms.FindText;

            m_Wait = new WaitDialog(this, "거래처 검색중...");

            return true;
        }

        private void RefreshSheet(bool _isFirstQuery = false)
        {
            // Each clause is appended with a leading " AND "; with default Params, office code 3
            // and no category chosen the result is " AND a.hidden = 0 AND a.ocode = 3".
            string strAdditionalWhere = string.Empty;


            if (m_parms.IsShowHiddenData == false)
            {
                //숨김
                strAdditionalWhere += " AND a.hidden = 0";
            }

            // Only the opposite one-way type is left out, so under BUY a " AND a.biztype <>
            // (int)SALE" clause still returns both-way partners.
            if (m_parms.BizMode == BizMode.BUY)
            {
                strAdditionalWhere += string.Format(" AND a.biztype <> {0}", (int)BizMode.SALE);
            }
            else if (m_parms.BizMode == BizMode.SALE)
            {
                strAdditionalWhere += string.Format(" AND a.biztype <> {0}", (int)BizMode.BUY);
            }

            // An office clause is always added, so results never span offices.
            if (m_parms.Ocode > 0)
            {
                strAdditionalWhere += string.Format(" AND a.ocode = {0}", m_parms.Ocode);
            }
            else
            {
                strAdditionalWhere += string.Format(" AND a.ocode = {0}", GVar.LoginUser.OfficeCode);
            }

            if (m_parms.IsUseCustomerCategory)
            {
                // Index 0 adds no clause; any later entry filters by its SelectedValue, formatted
                // straight into the SQL text.
                if (cmbCustCateCode.SelectedIndex > 0)
                {
                    strAdditionalWhere += string.Format(" AND a.cust_cate_code = {0}", cmbCustCateCode.SelectedValue);
                }
            }
            if (m_parms.IsUseCustomerCategory)
            {
                if (cmbCustCate2Code.SelectedIndex > 0)
                {
                    strAdditionalWhere += string.Format(" AND a.cust_cate2_code = {0}", cmbCustCate2Code.SelectedValue);
                }
            }

            if (m_parms.IsUseCustomerCategory)
            {
                if (cmbCustCate3Code.SelectedIndex > 0)
                {
                    strAdditionalWhere += string.Format(" AND a.cust_cate3_code = {0}", cmbCustCate3Code.SelectedValue);
                }
            }

            if (m_parms.IsCheckOrdLoginID)
            {
                // string.Format has no arguments here, so the literal clause is appended as
                // written.
                strAdditionalWhere += string.Format(" AND a.login_id <> ''");
            }

            // The helper receives the base SELECT, the clauses, the search text and the limit box,
            // and runs the search.
            m_helper.RefreshSheetCommon(GetSelectSql(), strAdditionalWhere, txtFind.Text, searchLimitBox, _isFirstQuery);
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Re-queries one row by code after an add or edit, using the same SELECT as the full
            // search.
            m_helper.RefreshSheetRowCommon(GetSelectSql(), _code, _savemode);
        }

        /// <summary>
        /// The INNER JOINs drop any customer lacking a matching category in any of the three tables
        /// or either employee; aliases b to f supply the *_name columns.
        /// </summary>
        private string GetSelectSql()
        {
            string sql = string.Empty;

            sql += "SELECT ";
            sql += " a.*";
            sql += ", b.name AS cust_cate_name";
            sql += ", c.name AS cust_cate2_name";
            sql += ", d.name AS cust_cate3_name";
            sql += ", e.name AS charge_name";
            sql += ", f.name AS charge2_name ";
            sql += " FROM customers AS a ";

            sql += " INNER JOIN customer_category AS b ON a.cust_cate_code = b.code ";
            sql += " INNER JOIN customer_category2 AS c ON a.cust_cate2_code = c.code ";
            sql += " INNER JOIN customer_category3 AS d ON a.cust_cate3_code = d.code ";
            sql += " INNER JOIN employees AS e ON a.charge_code = e.code ";
            sql += " INNER JOIN employees AS f ON a.charge_code2 = f.code ";


            return sql;
        }

        public DataRow GetResultRow()
        {
            return m_helper.GetResultRowCommon();
        }
        /// <summary>
        /// Callers read results after the dialog closes; this table is filled by the multi-select
        /// branch of DataSelect.
        /// </summary>
        public DataTable GetResultTable()
        {
            return m_helper.SelectedDataTable;
        }

        private bool DataSelect()
        {
            // Single-select is delegated entirely to the helper.
            if (this.m_parms.IsAllowMultiSelect == false)
            {
                return m_helper.DataSelectCommon();
            }

            // With nothing selected, the focused row is selected so a focused row alone is enough;
            // a negative handle means no row, and a message is shown.
            if (this.dataGrid1.SelectedItems.Count == 0)
            {
                if (this.dataGrid1.View.FocusedRowHandle < 0)
                {
                    MessageBox.Show(Properties.Resources.MSG_NOT_SELECT);
                    return false;
                }
                else
                {
                    this.dataGrid1.SelectItem(this.dataGrid1.View.FocusedRowHandle);
                }
            }


            // Clone copies only the schema; each selected row is then found by its KeyField value
            // through Rows.Find, which needs m_dtTable to have a primary key.
            this.m_helper.SelectedDataTable = this.m_helper.m_dtTable.Clone();

            foreach (DataRowView rv in this.dataGrid1.SelectedItems)
            {
                String key = rv.Row[this.m_dbObject.KeyField].ToString();
                this.m_helper.SelectedDataTable.ImportRow(m_helper.m_dtTable.Rows.Find(key));
            }

            // Setting DialogResult true tells the caller to read GetResultTable.
            DialogResult = true;
            Close();
            return true;

        }

        private bool DataAdd()
        {
            // The add form gets the search text as its default text, the caller's business mode,
            // the office when above zero, and SaveWindowHandler as its callback.
            CustomersSaveWindow form = new CustomersSaveWindow(SaveMode.ADDNEW, true);
            form.Owner = this;
            form.BizType = m_parms.BizMode;
            form.Owner = this;
            form.AddNewDefaultText = txtFind.Text;
            form.CallerHandler = SaveWindowHandler;

            if (m_parms.Ocode > 0)
                form.Ocode = m_parms.Ocode;

            if (form.ShowDialog() != true) return false;

            // After a confirmed save, the new code is used to fetch just that row into the grid.
            string code = form.Code;


            //재조회
            this.RefreshSheetRow(code, SaveMode.ADDNEW);


            return true;
        }


        private bool DataEdit(int _rowHandle)
        {
            //선택 검사
            string key = this.m_helper.GetRowKey(_rowHandle);
            if (key == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return false;
            }

            CustomersSaveWindow form = new CustomersSaveWindow(SaveMode.EDIT, true);
            // The edit form is owned by this window's owner, not by this window.
            form.Owner = this.Owner;
            form.Code = key;

            form.BizType = m_parms.BizMode;

            // On cancel nothing is refreshed and false is returned.
            if (form.ShowDialog() != true) return false;

            this.RefreshSheetRow(key, SaveMode.EDIT);


            return true;
        }
        private void SaveWindowHandler(string _code, SaveMode _saveMode, BizMode _bizMode)
        {
            // Saves reported for a different business mode are ignored; matching ones are
            // refreshed as ADDNEW whatever _saveMode says.
            if (_bizMode != this.m_parms.BizMode) { return; }

            RefreshSheetRow(_code, SaveMode.ADDNEW);
        }



        private void chkViewCName_Click(object sender, RoutedEventArgs e) {
            // IsChecked.ToString() gives "True" or "False", which InitControls reads back with
            // bool.Parse.
            m_cfgForm.SetValue("거래처검색_상호명보기", this.chkViewCName.IsChecked.ToString());
        }
    }
}
