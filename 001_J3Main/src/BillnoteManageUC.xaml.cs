/*
 * Shows bill records from the billnote table, with their type, status, bank, customer and employee
 * names, in a DevExpress grid, filtered by buy or sale mode, office, type, status, hidden flag and
 * a free-text search. On load the filter combos, the search setup and the grid are prepared. After
 * rendering, the view authority is checked, the total row count is read, and a simulated click on
 * the sale radio sets m_bizMode and runs the first query. Add and edit open BillnoteSaveWindow,
 * and their results come back through RefreshSheetRow, which patches one row of m_dtTable instead
 * of running the query again. Delete removes the database row first, then the local row, and keeps
 * m_countAll in step.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using J3Main.Modules;
using J3Main.DbObject;
using MjWpfControls;
using MjWpfForms;
using MjLib;
using System.Windows.Input;
using System.Data;
using J3Main.UserControls;
using DevExpress.Xpf.Grid;

namespace J3Main
{
    /// <summary>
    /// BillnoteManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class BillnoteManageUC : MdiChildCommon
    {
        /// <summary>
        /// Table helper that supplies the table name, the key field and row deletion.
        /// </summary>
        DbObject.BillnoteTable m_dbObject;
        /// <summary>
        /// Grid data source; replaced by each query and patched in place by RefreshSheetRow and
        /// DataDelete.
        /// </summary>
        DataTable m_dtTable;
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;
        /// <summary>
        /// Buy or sale mode; it picks the billpart filter, the column headers, the print caption
        /// and the mode passed to the save window.
        /// </summary>
        BizMode m_bizMode;
        FindSetupWindow m_FindSetupWindow;
        /// <summary>
        /// Total rows in the table, ignoring filters; it is -1 until ContentRendered reads it, then
        /// it is adjusted by one on each add or delete.
        /// </summary>
        int m_countAll = -1;
        public BillnoteManageUC()
        {
            InitializeComponent();
            m_dbObject = new DbObject.BillnoteTable(GVar.Db);
            // Form settings are stored under the class name. The grid and search-setup settings
            // are keyed from that settings ID, the search setup with a "_FindSetup" suffix.
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind,
                                GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the form closes before any query runs.
            if (!InitControls())
            {
                Close();
            }
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // Authority is checked after rendering; without view or use rights the form closes and
            // no data is loaded.
            if (!GVar.Auth.CheckAuth(this.GetType().Name,
                AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
            }
            else
            {
                m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName);

                // Raising Click runs rdoSale_Click, which sets sale mode and queries. Raising the
                // event does not change the check state, so IsChecked is set on the next line.
                this.rdoSale.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                this.rdoSale.IsChecked = true;

                Set_Form();

                // When the first query shows no rows, the add dialog opens straight away.
                if (this.dataGrid1.VisibleRowCount == 0) btnAdd.PerformClick();
            }
        }

        private void MdiChildCommon_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            // The search popup is closed and the form settings are saved before the grid layout is
            // saved.
            m_FindSetupWindow.Close();
            ClosingCommon(m_cfgForm);
            this.dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Function keys and Escape trigger the toolbar buttons only when no modifier is held.
            // F6 has a case but is not marked handled, so it keeps routing.
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnAdd.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnEdit.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnDel.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnQuery.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnPrint.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnExcel.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F6:
                    break;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The add dialog gets a callback instead of having its result checked, so each code it
            // reports goes to RefreshSheetRow as a new row.
            BillnoteSaveWindow wnd = new BillnoteSaveWindow(SaveMode.ADDNEW);
            wnd.Owner = this.Owner;
            wnd.IsShowContinue = true;
            wnd.CallerHandler = new SaveWindowDelegate(SaveWindowHandler);
            wnd.m_BizMode = m_bizMode;
            wnd.m_InputMode = BillMode.BeginBill;
            wnd.ShowDialog();
        }

        void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, _saveMode);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A null key means no data row has focus.
            string key = GetRowKey(this.dataGrid1.View.FocusedRowHandle);
            if (key == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
            }
            else
            {
                BillnoteSaveWindow wnd = new BillnoteSaveWindow(SaveMode.EDIT);
                wnd.Code = key;
                wnd.Owner = this.Owner;
                wnd.m_BizMode = m_bizMode;
                wnd.m_InputMode = BillMode.BeginBill;
                // The row is re-read only when the dialog returns true; a cancelled edit leaves
                // the grid as it is.
                if (wnd.ShowDialog() == true)
                {
                    RefreshSheetRow(key, SaveMode.EDIT);
                }
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Deleting needs the DEL authority on top of the view check done at startup.
            if (!GVar.Auth.CheckAuth(this.GetType().Name,
                 AuthorityType.DEL, false, true, true)) return;

            DataDelete(this.dataGrid1.View.FocusedRowHandle);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = Title;
            // The caption follows the mode (payable for buy, receivable for sale); any other mode
            // gets no centre text.
            if (m_bizMode == BizMode.BUY)
                content.Header.CenterText = "(지급어음)";
            else if (m_bizMode == BizMode.SALE)
                content.Header.CenterText = "(받을어음)";
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            content.IsLandscape = true;
            this.dataGrid1.PrintDialog(content, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Each filter adds " AND ..." to sWhere. At the end Substring(4) cuts the first "
            // AND". For example, " AND a.ocode = 3 AND a.billpart = 1" becomes " WHERE a.ocode = 3
            // AND a.billpart = 1".
            string sql = GetSqlSelect();

            string sWhere = string.Empty;

            // Index 0 is the "all" item that Fill adds at the top, so a filter is added only when
            // a specific entry is chosen. The selected value is written into the SQL text.
            if (cmbOffice.SelectedIndex > 0)
            {
                sWhere += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
            }
            
            if (cmbBilltype.SelectedIndex > 0)
            {
                sWhere += string.Format(" AND a.billtype = {0}", cmbBilltype.SelectedValue);
            }

            if (cmbBillstat.SelectedIndex > 0)
            {
                sWhere += string.Format(" AND a.billstat = {0}", cmbBillstat.SelectedValue);
            }

            // Text search applies only when search fields are selected. Parentheses keep any OR
            // inside the generated predicate from escaping the surrounding AND chain.
            if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                sWhere += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";
            }

            if (cmbHideData.SelectedIndex > 0)
            {
                // Index 1 adds "a.hidden = 0". Index 2 formats the boolean true, giving "a.hidden
                // = True".
                if (cmbHideData.SelectedIndex - 1 == 1)
                    sWhere += string.Format(" AND a.hidden = {0}", true);
                else
                    sWhere += string.Format(" AND a.hidden = {0}", cmbHideData.SelectedIndex -1);
            }

            // Buy mode filters billpart 0 and sale mode billpart 1; any other mode adds no part
            // filter.
            switch (m_bizMode)
            {
                case BizMode.BUY:
                    sWhere += string.Format(" AND a.billpart = {0}", 0);
                    break;
                case BizMode.SALE:
                    sWhere += string.Format(" AND a.billpart = {0}", 1);
                    break;
            }

            if (sWhere != string.Empty)
            {
                sql += " WHERE" + sWhere.Substring(4);
            }

            sql += " ORDER BY a.code ";

            if (searchLimitBox.IsChecked)
            {
                // The database-specific limit wraps the already-ordered SQL, so the row cap keeps
                // the lowest codes.
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }

            // The previous table is disposed before the new one is bound.
            if (this.m_dtTable != null) m_dtTable.Dispose();

            this.m_dtTable = GVar.Db.GetDataTable(sql, true);

            // Gives the table a primary key on code so single rows can be found by that value when
            // patching or deleting.
            GVar.Db.CreateTablePrimaryKey(this.m_dtTable, "code");
            this.dataGrid1.ItemsSource = m_dtTable;

            // The "no rows" message appears only for a text search; an empty result from combo
            // filters alone stays silent.
            if (this.m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            if (this.m_dtTable.Rows.Count > 0)
            {
                this.dataGrid1.View.Focus();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No removed items means this is the first selection made while the combo is filled,
            // so no query runs during setup.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.PerformClick();
        }

        private void cmbBilltype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // The chosen type is saved to form settings so InitControls restores it next time.
            // With no selection the stored value, defaulting to "-1", is written back unchanged.
            if (cmbBilltype.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbBilltype", cmbBilltype.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbBilltype", m_cfgForm.GetValue("cmbBilltype", "-1"));
            }
            btnQuery.PerformClick();
        }

        private void cmbBillstat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;

            // The same save-and-query pattern as the type combo, applied to the status filter
            // under key "cmbBillstat".
            if (cmbBillstat.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbBillstat", cmbBillstat.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbBillstat", m_cfgForm.GetValue("cmbBillstat", "-1"));
            }
            btnQuery.PerformClick();
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0) return;
            btnQuery.PerformClick();
        }

        #region ** 구매<->판매

        /// <summary>
        /// Switching mode recolours the panel, renames the customer and date columns, and queries
        /// again so the billpart filter follows.
        /// </summary>
        private void rdoBuy_Click(object sender, RoutedEventArgs e)
        {
            m_bizMode = BizMode.BUY;
            Set_Form();

            this.deal_name.Header = "지급업체";
            this.dealdate.Header = "지급일자";
            btnQuery.PerformClick();
        }
        private void rdoSale_Click(object sender, RoutedEventArgs e)
        {
            m_bizMode = BizMode.SALE;
            Set_Form();

            this.deal_name.Header = "수령업체";
            this.dealdate.Header = "수령일자";
            btnQuery.PerformClick();
        }
        #endregion

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left double-click opens the editor.
            if (e.ChangedButton != MouseButton.Left) return;
            btnEdit.PerformClick();
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter is consumed before the grid handles it, so it opens the editor for the
                // focused row.
                e.Handled = true;
                btnEdit.PerformClick();
            }
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnQuery.PerformClick();
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
        }

        private void Set_Form()
        {
            // The panel background follows m_bizMode, so this must run after the mode changes.
            ControlsUtil.SetDocumentPanelBackground(backPanel, m_bizMode, true);
        }

        #region ** 기본 Method...

        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm))
            {
                return false;
            }

            // Office defaults to the logged-in user's office. Type and status restore their last
            // saved values, with "-1" when nothing is stored.
            J3Main.Modules.FillComboBoxUtil.Fill(this.cmbOffice, OfficesTable.GetFillComboBoxData(false),
                FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
            J3Main.Modules.FillComboBoxUtil.Fill(this.cmbBilltype, BillnoteTable.GetFillComboBoxData13(),
                FillComboBoxUtil.TopItemType.ALL,
                m_cfgForm.GetValue("cmbBilltype", "-1"));

            J3Main.Modules.FillComboBoxUtil.Fill(this.cmbBillstat, BillnoteTable.GetFillComboBoxData14(),
                FillComboBoxUtil.TopItemType.ALL,
                m_cfgForm.GetValue("cmbBillstat", "-1"));

            // Registers the code and amount columns as search targets with their captions and
            // operator sets; LoadRecentSetting then restores the last search choices.
            m_FindSetupWindow.AddA("a.code", "어음번호", FindSetupWindow.OperatorType.ALL, true);
            m_FindSetupWindow.AddN("a.amount", "액면가", FindSetupWindow.OperatorType.ALL, false);
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;

            searchLimitBox.Setting(m_cfgForm);
            InitSpread();

            return true;
        }

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.MODE4);
            // The amount column uses the configured price decimal count.
            this.dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum);
        }

        /// <summary>
        /// The inner joins drop any bill whose type, status, bank, customer, creator or updater has
        /// no matching row. The second customer (ccode2) and billnote_begin are left joins and may
        /// be absent. Code categories 13 and 14 hold the type and status names.
        /// </summary>
        private string GetSqlSelect()
        {
            string sql = " SELECT ";
            sql += " a.code, a.ocode, a.billpart, ";

            sql += " a.billtype, b.name AS billtype_name, ";

            sql += " a.bankcode, c.bankalias AS bankname,";
            sql += " a.amount, a.publisher, a.issuedate, a.expiredate, ";
            sql += " a.backsign, a.ccode, ";

            sql += " d.comp_name AS deal_name,";

            sql += " a.dealdate, a.hidden, a.remarks, ";

            sql += " a.billstat, e.name AS billstat_name, ";

            sql += " a.ccode2, f.comp_name AS back_name, ";
            sql += " a.outdate, a.outamount, a.outbigo, ";

            sql += " a.data_created, ";
            sql += " a.data_creator, g.name AS data_creator_name, ";
            sql += " a.data_updated, ";
            sql += " a.data_updater, h.name AS data_updater_name";

            sql += " FROM billnote AS a";
            sql += " INNER JOIN code_dictionary AS b ON (a.billtype = b.code AND b.cate_code = 13)";


            sql += " INNER JOIN bank AS c ON a.bankcode = c.code";

            sql += " INNER JOIN customers AS d ON a.ccode = d.code";

            sql += " INNER JOIN code_dictionary AS e ON (a.billstat = e.code AND e.cate_code = 14)";
            sql += " LEFT JOIN customers AS f ON a.ccode2 = f.code";

            sql += " INNER JOIN employees AS g ON a.data_creator=g.code";
            sql += " INNER JOIN employees AS h ON a.data_updater=h.code";
            sql += " LEFT JOIN billnote_begin AS i ON a.code=i.code";
            return sql;
        }

        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Reuses the list SELECT with a filter on one code. Single quotes are doubled and a
            // null code becomes empty text.
            string sql = string.Format("{0} WHERE a.code = '{1}'", GetSqlSelect(), (_code ?? string.Empty).Replace("'", "''"));

            DataRow row = GVar.Db.GetDataRow(sql);
            // If the row is not found, for example because the join conditions exclude it, the
            // grid stays unchanged.
            if (row == null) return;

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    this.m_dtTable.ImportRow(row);
                    // The imported row is appended last, so the last list index selects it.
                    this.dataGrid1.SelectedItem = this.dataGrid1.GetRowByListIndex(this.m_dtTable.Rows.Count - 1);
                    m_countAll++;
                    RefreshDataCount();
                    break;
                case SaveMode.EDIT:
                    // Overwrites the existing row that has the same key with the fresh values.
                    GVar.Db.DataRowOverwrite(row, this.m_dtTable);
                    break;
            }
        }

        private void RefreshDataCount()
        {
            // Counts use thousands separators, so 12345 shows as "12,345".
            this.txtDataCntAll.Text = m_countAll.ToString("#,##0");
            this.txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        /// <summary>
        /// 행을 선택하여 삭제
        /// </summary>
        private bool DataDelete(int _rowHandle)
        {
            // The steps run in order: resolve the key, confirm, delete in the database, then
            // remove locally. A "No" or a failed delete returns false and leaves the grid
            // untouched.
            string key = GetRowKey(_rowHandle);
            if (key == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            if (MsgBox.ShowYesNo(J3Main.Properties.Resources.MSG_DEL_YN, "어음 삭제", false) == MessageBoxResult.No)
                return false;

            if (!m_dbObject.DeleteRow(key))
            {
                return false;
            }

            FloatMsg.Show(J3Main.Properties.Resources.MSG_DEL_SUCC, Owner);

            // The local row is removed only after the database delete succeeds, so the grid never
            // drops a row that still exists.
            GVar.Db.DataRowDelete(m_dtTable, key);
            this.dataGrid1.View.Focus();
            m_countAll--;
            RefreshDataCount();

            return true;
        }

        /// <summary>
        /// 선택된 행의 key 값을 구한다.
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            // Negative handles, such as no focus or group rows, give null, which callers treat as
            // nothing selected.
            if (_rowHandle < 0) return null;

            DataRowView view = this.dataGrid1.GetRow(_rowHandle) as System.Data.DataRowView;
            // Reads the key column named by the table helper and returns it as text.
            return view.Row[m_dbObject.KeyField].ToString();
        }
        #endregion ** 기본 Method...
    }
}
