/*
 * Lists the level-2 product categories for one office (사업장) and lets the user link or unlink each
 * category to that office by inserting or deleting rows in office_x_product_category. DataQuery
 * builds the SQL from the office, state, category and find controls and stores the result in
 * m_dtTable, which backs the grid. Each row carries a 0/1 regist flag and the queried office code.
 * A row is toggled by a cell edit, a double-click, a rectangle multi-selection or the select-all
 * checkbox. Each path rechecks or writes the link table and then updates the grid, the row, or
 * requeries. InitControls must run on Loaded before any query, and a query must run before any
 * toggle.
 */
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using System;
using System.Data;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using MjWpfForms;

namespace J3Main
{
    public partial class OfficeXProductCategoryUC : MdiChildCommon
    {
        const String TABLE_NAME = "product_category";
        /// <summary>
        /// Key column of the query result: the primary key of m_dtTable, the filter column in
        /// GetDataRow, and the prod_cate_code value written to the link table.
        /// </summary>
        const String CODE_NAME = "code";

        /// <summary>
        /// Link table and its two key columns; X_CODE_NAME/X_CODE_NAME2 go to ExecuteDeleteN as
        /// column/value pairs, so a delete matches both the category and the office.
        /// </summary>
        const String X_TABLE_NAME = "office_x_product_category";
        const String X_CODE_NAME = "prod_cate_code";
        const String X_CODE_NAME2 = "ocode";

        /// <summary>
        /// Computed column from GetSqlSelect: 1 when a link row exists for the office, 0 when not;
        /// every toggle path reads it to decide insert or delete.
        /// </summary>
        const String REGIST_FIELD_NAME = "regist";

        /// <summary>
        /// Result of the last DataQuery and ItemsSource of the grid; null until the first query,
        /// then disposed and replaced on each requery.
        /// </summary>
        DataTable m_dtTable;

        /// <summary>
        /// Form settings store the state combo index and the selection-rectangle checkbox; the grid
        /// settings hold the grid style and layout.
        /// </summary>
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Find-field chooser; its columns are registered in InitControls and it builds the extra
        /// WHERE clause from txtFind.
        /// </summary>
        MjWpfForms.FindSetupWindow m_FindSetupWindow;

        //====================================================================
        // Init
        public OfficeXProductCategoryUC()
        {
            InitializeComponent();

            // The grid config and the find-setup config both take their keys from the form
            // config's ID, so all three settings sets follow the same user/form key.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new MjWpfForms.FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        //====================================================================
        // Event : 화면 로드
        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // A failed setup closes the window.
            if (!InitControls())
            {
                this.Close();
            }

            // The setting is stored as a bool string; only the exact text of false turns the
            // rectangle off, so a missing value (default false) gives off, and "True" or an empty
            // string from a null IsChecked gives on.
            if (m_cfgForm.GetValue("chkShowRectangle", false.ToString()) == false.ToString())
            {
                chkShowRectangle.IsChecked = false;
                this.dataGridView.ShowSelectionRectangle = false;
            }
            else
            {
                chkShowRectangle.IsChecked = true;
                this.dataGridView.ShowSelectionRectangle = true;
            }
        }
        /// <summary>
        /// Runs after the content is shown and closes the window when the user lacks view/use
        /// rights for this form.
        /// </summary>
        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // 화면 내용 표시 완료후 이벤트
            if (!GVar.Auth.CheckAuth(GetType().Name, DbObject.AuthorityType.VIEW_OR_USE, false, true, true)) { this.Close(); return; }
        }

        //====================================================================
        // Event : 화면 닫기
        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // Saves form settings, grid layout, and closes the owned find-setup window so it does
            // not outlive this form.
            this.ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
            m_FindSetupWindow.Close();
        }

        //====================================================================
        // Event : 화면 단축키 이벤트
        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts fire only without modifier keys; with a modifier the case jumps to
            // default, leaving the key unhandled for other handlers.
            switch (e.Key)
            {
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) goto default;
                    // PerformClick routes through the button's own Click handler, so the shortcut
                    // and the mouse run the same code.
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) goto default;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) goto default;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) goto default;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        //====================================================================
        // Event : 인쇄 버튼 클릭
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing is refused both before the first query (null table) and when the query
            // returned no rows.
            if (m_dtTable == null || m_dtTable.Rows.Count == 0)
            {
                MsgBox.ShowExclamation("인쇄할 내역이 없습니다.");
                return;
            }

            MjDataGridPrintContent pc = new MjDataGridPrintContent();
            pc.Header.Title = this.Title;
            // The header shows the office name so a printout tells which office the links belong
            // to.
            pc.Header.LeftText = "사업장 : " + this.cmbOffice.Text;
            pc.IsLandscape = true;
            dataGrid1.PrintDialog(pc);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports the grid as currently displayed, with its columns and filters.
            GMod.ExportToExcel(dataGrid1);
        }
        //====================================================================
        // Event : 조회 버튼 클릭
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // 내역 조회
            DataQuery();
        }

        //====================================================================
        // Event : 닫기 버튼 클릭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty RemovedItems means the combo went from no selection to one, as when it is
            // first filled, so setup does not trigger a query; only real changes requery.
            if (e.RemovedItems.Count == 0) return;

            ControlsUtil.PerformClick(btnQuery);
        }
        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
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
            if (e.RemovedItems.Count == 0) return;

            ControlsUtil.PerformClick(btnQuery);
        }
        private void btnProdCate_Click(object sender, RoutedEventArgs e)
        {
            // Opens the category search popup; on OK the chosen code is set on cmbProdCate, whose
            // SelectionChanged then requeries if an item was already selected.
            ProductCategoryPopUpWindow g = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH);
            g.Owner = this.Owner;

            if (g.ShowDialog() == true)
            {
                cmbProdCate.SelectedValue = g.Code2_Sub_Result;
            }
        }

        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Toggling everything needs a loaded, non-empty table because DataRegistAll iterates
            // m_dtTable rows.
            if (m_dtTable == null)
            {
                MsgBox.ShowInformation("조회 후 선택해주십시오,");
                return;
            }

            if (m_dtTable.Rows.Count <= 0)
            {
                MsgBox.ShowInformation("조회 후 선택해주십시오,");
                return;
            }

            this.Cursor = Cursors.Wait;

            // The checkbox has already flipped when Click fires, so IsChecked tells which way the
            // user asked to go.
            if (chkSelectAll.IsChecked == true)
            {
                if (MsgBox.ShowYesNo("정말 전체선택 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체선택") == MessageBoxResult.No)
                {
                    // Declined: the flip is undone and the cursor restored before returning,
                    // leaving the grid untouched.
                    chkSelectAll.IsChecked = false;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                else
                {
                    // The checkbox label switches to the opposite action so the next click offers
                    // to undo.
                    chkSelectAll.Content = "전체해제";
                    DataRegistAll(true);
                }
            }
            else
            {
                if (MsgBox.ShowYesNo("정말 전체해제 하시겠습니까?\n\n데이터 양에 따라 다소 시간이 소요 될 수 있습니다.", "전체해제") == MessageBoxResult.No)
                {
                    chkSelectAll.IsChecked = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                else
                {
                    chkSelectAll.Content = "전체선택";
                    DataRegistAll(false);
                }
            }
            this.Cursor = Cursors.Arrow;
        }
        private void dataviewSet_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // Ignores the change when it carries no routed event; otherwise the row is toggled
            // from its current regist value.
            if (e.RoutedEvent == null) return;
            DataRegist(e.RowHandle);
        }
        private void dataviewSet_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click toggles the focused row.
            if (e.ChangedButton != MouseButton.Left) return;

            DataRegist(dataGrid1.View.FocusedRowHandle);
        }

        private void cmbState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // 보관값 저장
            if (cmbState.SelectedValue != null)
            {
                // Saves the index, not the value, because InitControls restores the combo by
                // SelectedIndex.
                m_cfgForm.SetValue("cmbState", cmbState.SelectedIndex.ToString());
            }
            else
            {
                // With no selected value the previously saved index is written back, keeping the
                // stored setting unchanged.
                m_cfgForm.SetValue("cmbState", m_cfgForm.GetValue("cmbState", "0"));
            }

            // 조회
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        //====================================================================
        // Body : 기본 컨트롤 초기화
        //====================================================================
        bool InitControls()
        {
            // Common form setup must succeed first; a false return makes Loaded close the window.
            if (!this.LoadedCommon(m_cfgForm)) return false;

            // 사업장 콤보박스 자료 채우기
            FillComboBoxUtil.Fill(cmbOffice, DbObject.OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            // Non-admin users stay locked to their own office, which FillComboBoxUtil preselected
            // from the login user.
            if (!GVar.LoginUser.IsAdmin) cmbOffice.IsEnabled = false;

            // 상품소분류 콤보 자료 채우기
            FillComboBoxUtil.Fill(cmbProdCate, ProductCategoryTable.GetFillComboBoxData(false, -1), FillComboBoxUtil.TopItemType.ALL, null);

            // 상태 콤보박스 초기 선택
            cmbState.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbState", "0"));

            // 찾기셋업 정보
            // 대분류	cate1_name
            // 중분류	cate2_name
            // 소분류명	name
            // 소분류코드	code

            m_FindSetupWindow.AddN("a.code", "소분류코드", MjWpfForms.FindSetupWindow.OperatorType.INDENTITY);
            // The category name columns use a contains match; the code column above uses the
            // INDENTITY operator.
            m_FindSetupWindow.AddA("a.cate1_name", "대분류명", MjWpfForms.FindSetupWindow.OperatorType.CONTAINS);
            m_FindSetupWindow.AddA("a.cate2_name", "중분류명", MjWpfForms.FindSetupWindow.OperatorType.CONTAINS);
            m_FindSetupWindow.AddA("a.name", "소분류명", MjWpfForms.FindSetupWindow.OperatorType.CONTAINS);
            // Restores the user's last choice of find columns before the window can be opened.
            m_FindSetupWindow.LoadRecentSetting();

            // 팝업창 오너 지정
            m_FindSetupWindow.Owner = this.Owner;

            // Grid styling needs m_cfgGrid, set in the constructor.
            InitSpread();

            return true;
        }
        void InitSpread()
        {
            // Editable style allows the regist cell to be edited, which drives
            // dataviewSet_CellValueChanging.
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.Editable, MjDataGrid.CustomSummaryType.None, true);
        }

        void DataQuery()
        {
            // 검색질의     
            string szSql = GetSqlSelect();
            // Level 2 restricts the list to sub-categories (소분류).
            szSql += " WHERE a.lv = 2 "; //상품소분류표시
            // 1.찾기 검색
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                // The find clause is added only when there is text and at least one find column is
                // selected.
                szSql += string.Format(" AND ({0})", m_FindSetupWindow.GetSQL(txtFind.Text));
            }
            // 2.미지정만 조회
            if (cmbState.SelectedIndex == 2)
            {
                // No link row on the LEFT join means the category is not linked to this office.
                szSql += " AND ISNULL(b.prod_cate_code) ";
            }

            // 상품소분류 콤보 선택후
            if (cmbProdCate.SelectedIndex > 0)
            {
                // Prefix match with quotes doubled: a selected value of 0102 appends " AND a.code2
                // LIKE '0102%'".
                szSql += " AND a.code2 LIKE '" + Convert.ToString(cmbProdCate.SelectedValue).Replace("'", "''") + "%'";
            }
            szSql += " ORDER BY a.code ";

            // The old table is disposed before replacement; the grid is rebound just below.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(szSql);
            // Declares code as the primary key so rows are unique by category code.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { CODE_NAME });
            dataGrid1.ItemsSource = m_dtTable;
            
            if (m_dtTable.Rows.Count > 0)
            {
                // Focuses the grid only when there are rows to work with.
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// Builds SELECT…FROM…JOIN; DataQuery appends WHERE and ORDER BY, so the string must end
        /// after the join condition.
        /// </summary>
        string GetSqlSelect()
        {
            String szSql = string.Empty;

            szSql = " SELECT ";
            szSql += " a.code, a.name, a.cate1_name, a.cate2_name, ";
            // The inner IIF gives -1 when there is no link and 0 when there is; the outer IIF maps
            // -1 (true) to 0 and 0 (false) to 1, so regist is 1 only for linked categories.
            szSql += " IIF(IIF(ISNULL(b.prod_cate_code), -1, 0) , 0, 1) as regist, ";
            // Adds the selected office code as a constant column, so each row carries the office
            // it was queried for; the insert and delete paths read ocode_real instead of the
            // combo.
            szSql += int.Parse(cmbOffice.SelectedValue.ToString()) + " as ocode_real";
            szSql += " FROM product_category as a ";
            
            // Index 1 (linked only) uses INNER JOIN to drop unlinked categories; other states keep
            // them with a LEFT JOIN.
            szSql += (cmbState.SelectedIndex == 1) ? " INNER " : " LEFT ";

            szSql += " JOIN office_x_product_category as b ON (b.prod_cate_code = a.code ";
            // The office condition sits in the ON clause, so a LEFT JOIN still returns categories
            // linked only to other offices, with a null link column.
            szSql += " and b.ocode = " + int.Parse(cmbOffice.SelectedValue.ToString()) + ")";

            return szSql;
        }

        private void DataRegist(int _rowIndex)
        {
            // A value of 1 means linked, so this click unlinks; 0 links.
            bool regist = Convert.ToBoolean(dataGrid1.GetCellValue(_rowIndex, REGIST_FIELD_NAME));
            if (regist)
            {
                DataDelete(_rowIndex);
            }
            else
            {
                DataAdd(_rowIndex);
            }
        }

        /// <summary>
        /// Bulk toggle over every loaded row; rows already in the target state are skipped. Each
        /// insert or delete reports its own failure and the loop continues. The final requery
        /// rebuilds regist from the database.
        /// </summary>
        private void DataRegistAll(Boolean _isAdd)
        {
            String message = string.Empty;
            if (_isAdd)
            {
                message = "전체선택중...";
            }
            else
            {
                message = "전체해제중...";
            }
            ProgressDialog progressDialog = new ProgressDialog();            
            // The progress maximum is the row count, and it advances once per row whether or not a
            // statement ran.
            progressDialog.Show(this.Owner, message, m_dtTable.Rows.Count);
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                bool regist = Convert.ToBoolean(m_dtTable.Rows[i][REGIST_FIELD_NAME]);
                if (_isAdd && !regist)
                {
                    DataAdd_Row(m_dtTable.Rows[i]);
                }
                else if (!_isAdd)
                {
                    if (regist)
                    {
                        DataDelete_Row(m_dtTable.Rows[i]);
                    }
                }
                progressDialog.Increase();
            }

            progressDialog.Close();

            DataQuery();
        }

        /// <summary>
        /// Inserts a link for one DataRow using its ocode_real and code; no existence check is
        /// made, so it relies on the caller having read regist = 0.
        /// </summary>
        bool DataAdd_Row(DataRow _nRow)
        {
            String szSql = "INSERT INTO office_x_product_category (ocode, prod_cate_code, data_created, data_creator) " +
                            " VALUES ( " + _nRow["ocode_real"].ToString() + ", " + _nRow[CODE_NAME].ToString() + ", NOW(), " + GVar.LoginUser.UserCode + " )";

            // Zero affected rows counts as failure and shows a message.
            if (GVar.Db.ExecuteNonQuery(szSql) <= 0)
            {
                MsgBox.ShowInformation("사업장별 상품소분류 지정에 실패하였습니다.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single-row link: DataExist returns null when a link already exists (after a message), or
        /// an empty string to proceed. After the insert, the grid cell and the DataTable row are
        /// both set.
        /// </summary>
        bool DataAdd(int _rowIndex)
        {
            String exist = DataExist(true, _rowIndex);
            if (exist == null)
                return false;

            String szSql = "INSERT INTO office_x_product_category (ocode, prod_cate_code, data_created, data_creator) " +
                            " VALUES ( " + GetRowKeySetTable_Ocode(_rowIndex) + ", " + GetRowKeySetTable(_rowIndex) + ", NOW(), " + GVar.LoginUser.UserCode + " )";

            if (GVar.Db.ExecuteNonQuery(szSql) <= 0)
            {
                MsgBox.ShowInformation("사업장별 상품소분류 지정에 실패하였습니다.");
                return false;
            }

            // change gridView Item Regist Value
            dataGrid1.SetCellValue(_rowIndex, REGIST_FIELD_NAME, true);

            DataRow r = GetDataRow(_rowIndex);
            r[REGIST_FIELD_NAME] = true;
            // AcceptChanges keeps the regist update from showing as a pending modification on the
            // row.
            r.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Deletes the link row matching both this row's category code and office code.
        /// </summary>
        bool DataDelete_Row(DataRow _nRow)
        {
            if (GVar.Db.ExecuteDeleteN(X_TABLE_NAME, X_CODE_NAME, _nRow[CODE_NAME].ToString(),
                X_CODE_NAME2, _nRow["ocode_real"].ToString()) <= 0)
            {
                MsgBox.ShowInformation("해당 상품소분류 지정삭제에 실패하였습니다.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Single-row unlink: DataExist returns the prod_cate_code found in the database, or null
        /// when no link exists, and that value is used as the delete key.
        /// </summary>
        bool DataDelete(int _rowIndex)
        {
            String exist = DataExist(false, _rowIndex);
            if (exist == null)
                return false;

            // The office comes from the row's ocode_real, not the combo, so a row deletes for the
            // office it was queried with.
            String ocode_real = GetRowKeySetTable_Ocode(_rowIndex);
            if (GVar.Db.ExecuteDeleteN(X_TABLE_NAME, X_CODE_NAME, exist, 
                X_CODE_NAME2, ocode_real) <= 0)
            {
                MsgBox.ShowInformation("해당 상품소분류 지정삭제에 실패하였습니다.");
                return false;
            }

            // change gridView Item Regist Value
            dataGrid1.SetCellValue(_rowIndex, REGIST_FIELD_NAME, false);

            DataRow r = GetDataRow(_rowIndex);
            r[REGIST_FIELD_NAME] = false;
            r.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Returns null, after a message, when the database state already matches the request. For
        /// an add, any existing row blocks it and "" means proceed. For a delete, the first found
        /// prod_cate_code is returned.
        /// </summary>
        String DataExist(bool _isAdd, int _rowIndex)
        {
            String szSelect = "SELECT prod_cate_code FROM office_x_product_category WHERE ocode = " + GetRowKeySetTable_Ocode(_rowIndex) + " AND prod_cate_code = " + GetRowKeySetTable(_rowIndex);
            DataTable dt = GVar.Db.GetDataTable(szSelect);
            if (_isAdd)
            {

                if(dt.Rows.Count >= 1)
                {
                    MsgBox.ShowInformation("해당 상품소분류는 이미 지정되어있습니다.");
                    return null;
                }

                return "";
            }

            if (dt.Rows.Count <= 0)
            {
                MsgBox.ShowInformation("해당 상품소분류는 이미 미지정 되었습니다.");
                return null;
            }

            // Reads the prod_cate_code column named by X_CODE_NAME from the first match.
            return dt.Rows[0][X_CODE_NAME].ToString();
        }

        /// <summary>
        /// Finds the DataTable row by the grid row's code with an unquoted filter, e.g. " code =
        /// 105", so the code is compared as a number. Returns null unless exactly one row matches.
        /// </summary>
        DataRow GetDataRow(int _rowIndex)
        {
            DataRow row = null;

            String isSeleteN;
            String wherestr_seletN = string.Empty;

            isSeleteN = dataGrid1.GetCellValue(_rowIndex, CODE_NAME).ToString();
            wherestr_seletN = " code = " + isSeleteN;

            DataRow[] rows = m_dtTable.Select(wherestr_seletN);
            if (rows.Length == 1)
            {
                row = rows[0];
            }
            return row;
        }

        // 클릭된 줄의 "코드"를 책임지는 함수
        string GetRowKeySetTable(int _rowHandle)
        {
            // A negative handle returns null. A handle that does not yield a DataRowView falls
            // back to the grid's first row.
            if (_rowHandle < 0)
                return null;

            System.Data.DataRowView view = dataGrid1.GetRow(_rowHandle) as System.Data.DataRowView;
            if (view == null)
            {
                view = dataGrid1.GetRow(0) as System.Data.DataRowView;
            }
            return view.Row[CODE_NAME].ToString();
        }

        // 클릭된 줄의 "사업장코드"를 책임지는 함수
        string GetRowKeySetTable_Ocode(int _rowHandle)
        {
            // Same lookup as GetRowKeySetTable but returns the row's office code column.
            if (_rowHandle < 0)
                return null;

            System.Data.DataRowView view = dataGrid1.GetRow(_rowHandle) as System.Data.DataRowView;
            if (view == null)
            {
                view = dataGrid1.GetRow(0) as System.Data.DataRowView;
            }
            return view.Row["ocode_real"].ToString();
        }

        /// <summary>
        /// Toggles every selected row when two or more are selected; a single selection is left to
        /// the click/edit paths. regist is flipped in memory per row and the selection is cleared
        /// afterwards.
        /// </summary>
        private void ChangeMutilRowState()
        {
            if (dataGrid1 == null)
                return;

            if (dataGrid1.SelectedItems == null)
                return;

            if (dataGrid1.SelectedItems.Count <= 1)
                return;

            ProgressDialog progressDialog = new ProgressDialog();
            progressDialog.Show(this.Owner, "상태변경중...", dataGrid1.SelectedItems.Count);

            foreach (DataRowView s_Row in dataGrid1.SelectedItems)
            {
                // Progress advances before each row is processed.
                progressDialog.Increase();
                bool regist = Convert.ToBoolean(s_Row.Row[REGIST_FIELD_NAME]);
                if (regist)
                {
                    DataDeleteMutil(s_Row.Row);
                    // The in-memory flag flips so the grid shows the new state without a requery.
                    s_Row.Row[REGIST_FIELD_NAME] = 0;
                }
                else
                {
                    DataAddMutil(s_Row.Row);
                    s_Row.Row[REGIST_FIELD_NAME] = 1;
                }
            }
            progressDialog.Close();

            dataGrid1.SelectedItems.Clear();
        }

        /// <summary>
        /// Like DataDelete but keyed by a DataRow. AcceptChanges on the whole table commits every
        /// pending row edit, including flags set for earlier selected rows.
        /// </summary>
        bool DataDeleteMutil(System.Data.DataRow _nRow)
        {
            String exist = DataExistMutil(false, _nRow);
            if (exist == null)
                return false;

            String ocode_real = _nRow["ocode_real"].ToString();
            if (GVar.Db.ExecuteDeleteN(X_TABLE_NAME, X_CODE_NAME, exist, 
                X_CODE_NAME2, ocode_real) <= 0)
            {
                MsgBox.ShowInformation("해당 상품소분류 지정삭제에 실패하였습니다.");
                return false;
            }
            m_dtTable.AcceptChanges();

            return true;
        }


        /// <summary>
        /// Like DataAdd but keyed by a DataRow; after the insert, pending edits across the whole
        /// table are accepted.
        /// </summary>
        bool DataAddMutil(System.Data.DataRow _nRow)
        {
            String exist = DataExistMutil(true, _nRow);
            if (exist == null)
                return false;

            String szSql = "INSERT INTO office_x_product_category (ocode, prod_cate_code, data_created, data_creator) " +
                            " VALUES ( " + _nRow["ocode_real"].ToString() + ", " + _nRow[CODE_NAME].ToString() + ", NOW(), " + GVar.LoginUser.UserCode + " )";

            if (GVar.Db.ExecuteNonQuery(szSql) <= 0)
            {
                MsgBox.ShowInformation("사업장별 상품소분류 지정에 실패하였습니다.");
                return false;
            }
            m_dtTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// Same result convention as DataExist (null = already in requested state, "" = may add,
        /// code = may delete), but keys come from the DataRow.
        /// </summary>
        String DataExistMutil(bool _isAdd, DataRow _ExistRow)
        {
            String szSelect = "SELECT prod_cate_code FROM office_x_product_category WHERE ocode = " + _ExistRow["ocode_real"].ToString() + " AND prod_cate_code = " + _ExistRow[CODE_NAME].ToString();
            DataTable dt = GVar.Db.GetDataTable(szSelect);
            if (_isAdd)
            {

                if(dt.Rows.Count >= 1)
                {
                    MsgBox.ShowInformation("해당 상품소분류는 이미 지정되어있습니다.");
                    return null;
                }

                return "";
            }

            if (dt.Rows.Count <= 0)
            {
                MsgBox.ShowInformation("해당 상품소분류는 이미 미지정 되었습니다.");
                return null;
            }

            return dt.Rows[0][X_CODE_NAME].ToString();
        }

        private void dataGrid1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The multi-row toggle runs on mouse-up only while rectangle selection is on, after
            // the drag has set SelectedItems.
            if (this.dataGridView.ShowSelectionRectangle == true)
            {
                this.Cursor = Cursors.Wait;
                ChangeMutilRowState();
                this.Cursor = Cursors.Arrow;
            }
        }
        private void dataGridView_ShownEditor(object sender, EditorEventArgs e)
        {
            // Deferred through the dispatcher so SelectAll runs after the editor has finished
            // appearing and holds its text.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                e.Editor.SelectAll();
            }));
        }

        private void chkShowRectangle_Click(object sender, RoutedEventArgs e)
        {         
            // Clears any selection first so a mode switch does not leave rows selected for the
            // next mouse-up toggle.
            dataGrid1.SelectedItems.Clear();
            if (chkShowRectangle.IsChecked == false)
            {
                this.dataGridView.ShowSelectionRectangle = false;
            }
            else
            {               
                this.dataGridView.ShowSelectionRectangle = true;

            }
            // Stores IsChecked as text, the form Loaded reads back on the next open.
            m_cfgForm.SetValue("chkShowRectangle", chkShowRectangle.IsChecked.ToString());
        }

        private void dataGrid1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty name when there is no current column, so the comparison below simply fails.
            string cr = this.dataGrid1.CurrentColumn != null ? this.dataGrid1.CurrentColumn.FieldName : string.Empty;

            // In the regist column the rectangle is turned off so a click edits one cell instead
            // of starting a multi-row toggle. Elsewhere the mode follows the checkbox.
            if (cr == REGIST_FIELD_NAME)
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
    }
}
