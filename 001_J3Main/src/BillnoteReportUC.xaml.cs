/*
 * A WPF MDI child window that lists bill notes from the billnote table in a grid, filtered by
 * office, type, status, hidden flag, a date range, a free-text find and an optional row limit. The
 * constructor picks the payable (BUY) or receivable (SALE) variant, which sets the title, the
 * permission key and the billpart filter. Loading fills the combo boxes from saved user config,
 * and ContentRendered checks permissions and runs the first query by raising the query button's
 * Click. Every filter change re-runs btnQuery_Click, which builds the SQL from GetSqlSelect plus a
 * WHERE clause and rebinds a fresh DataTable to the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Docking.Base;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// BillnoteReportUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class BillnoteReportUC : MdiChildCommon
    {
        /// <summary>
        /// m_dtTable is the grid's ItemsSource; it is replaced and disposed on each query, and
        /// RefreshSheetRow adds or overwrites rows in it.
        /// </summary>
        private BillnoteTable m_dbObject = null;
        private DataTable m_dtTable = null;
        private IConfigManager m_cfgForm = null;
        private IConfigManager m_cfgGrid = null;
        /// <summary>
        /// Stays -1 until ContentRendered reads the table's full row count; RefreshSheetRow
        /// increments it when a row is added.
        /// </summary>
        private int m_countAll = -1;
        /// <summary>
        /// Permission key for the view check; it stays null in BOTH mode because only the BUY and
        /// SALE cases set it.
        /// </summary>
        private string m_Title_Name = null;
        private BizMode m_bizMode;
        private FindSetupWindow m_FindSetupWindow;

        /// <summary>
        /// Defaults to BizMode.BOTH, in which no billpart filter is added and the title and name
        /// are left as they are.
        /// </summary>
        public BillnoteReportUC(BizMode _bizMode = BizMode.BOTH)
        {
            InitializeComponent();

            m_bizMode = _bizMode;
            m_dbObject = new BillnoteTable(GVar.Db);

            //config
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name + _bizMode);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            //FindSetupWindow
            m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));

            // Only BUY and SALE have cases here; any other mode falls through with no title, name
            // or toolbar change.
            switch (m_bizMode)
            {
                case BizMode.BUY:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
                    this.Title = "지급어음현황";
                    this.Name = BizMode.BUY.ToString();
                    this.m_Title_Name = this.GetType().Name + "_BUY";
                    // Toolbar tlb1 is hidden for payable notes and shown for receivable notes.
                    this.tlb1.Visibility = Visibility.Collapsed;
                    break;
                case BizMode.SALE:
                    ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                    this.Title = "받을어음현황";
                    this.Name = BizMode.SALE.ToString();
                    this.m_Title_Name = this.GetType().Name + "_SALE";
                    this.tlb1.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
        {
            // If common loading fails the window is closed, but dtpDate still receives focus
            // afterwards.
            if (InitControls() == false)
            {
                this.Close();
            }

            dtpDate.Focus();
        }

        private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
        {
            // The view check runs before any database access, so a user without rights never
            // triggers the count or the query.
            if (!GVar.Auth.CheckAuth(m_Title_Name, AuthorityType.VIEW_OR_USE))
            {
                this.Close();
                return;
            }

            // Total row count of the whole table, shown next to the filtered count by
            // RefreshDataCount.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName);

            // Raising Click runs btnQuery_Click directly, which performs the first query once the
            // window is rendered.
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
        {
            // The find-setup window is closed first, then the form config and the grid layout are
            // saved.
            m_FindSetupWindow.Close();

            ClosingCommon(m_cfgForm);

            dataGrid1.MjSaveLayout();
        }

        private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each shortcut fires only with no modifier key held, and marks the key handled so it
            // does not reach other handlers.
            switch (e.Key)
            {
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnClose);
                        e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnExcel);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printData = new MjDataGridPrintContent();
            printData.Header.Title = this.Title;
            // In BOTH mode neither branch matches and the header gets no center text.
            if (m_bizMode == BizMode.BUY)
            {
                printData.Header.CenterText = "(지급어음)";
            }
            else if (m_bizMode == BizMode.SALE)
            {
                printData.Header.CenterText = "(받을어음)";
            }

            printData.Header.LeftText = GVar.LoginUser.OfficeName;
            printData.IsLandscape = true;
            dataGrid1.PrintDialog(printData, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>
        /// Builds every condition as a string starting with " AND" or " and" (four characters),
        /// then turns the joined string into one WHERE clause.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            string sql = GetSqlSelect();
            string sqlwhere = string.Empty;

            // Index 0 is the top item added as TopItemType.ALL, so only a concrete office adds a
            // condition.
            if (cmbOffice.SelectedIndex > 0)
            {
                sqlwhere += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
            }

            if (cmbBilltype.SelectedIndex > 0)
            {
                sqlwhere += string.Format(" AND a.billtype = {0}", cmbBilltype.SelectedValue);
            }

            if (cmbBillstat.SelectedIndex > 0)
            {
                sqlwhere += string.Format(" AND a.billstat = {0}", cmbBillstat.SelectedValue);
            }

            //찾기
            if (this.txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
            {
                sqlwhere += " AND (" + m_FindSetupWindow.GetSQL(this.txtFind.Text) + ")";
            }

            // 보이기~숨기기
            if (cmbHideData.SelectedIndex > 0)
            {
                // Index 2 adds "a.hidden = True" (formatted from the bool), and index 1 adds
                // "a.hidden = 0".
                if (cmbHideData.SelectedIndex - 1 == 1)
                {
                    sqlwhere += string.Format(" AND a.hidden = {0}", true);
                }
                else
                {
                    sqlwhere += string.Format(" AND a.hidden = {0}", cmbHideData.SelectedIndex - 1);
                }
            }

            // billpart is 0 for BUY and 1 for SALE; BOTH adds nothing, so both kinds are listed.
            switch (m_bizMode)
            {
                case BizMode.BUY:
                    sqlwhere += string.Format(" AND a.billpart = {0}", 0);
                    break;
                case BizMode.SALE:
                    sqlwhere += string.Format(" AND a.billpart = {0}", 1);
                    break;
            }

            //날짜조건
            if (cmbDatetype.SelectedIndex == 1)
            {
                sqlwhere += string.Format(" and a.expiredate between #{0}# and #{1}#", this.dtpDate.Text1, this.dtpDate.Text2);
            }
            else if (cmbDatetype.SelectedIndex == 2)
            {
                sqlwhere += string.Format(" and a.dealdate between #{0}# and #{1}#", this.dtpDate.Text1, this.dtpDate.Text2);
            }
            else if (cmbDatetype.SelectedIndex == 3)
            {
                sqlwhere += string.Format(" and a.issuedate between #{0}# and #{1}#", this.dtpDate.Text1, this.dtpDate.Text2);
            }
            else if (cmbDatetype.SelectedIndex == 4)
            {
                sqlwhere += string.Format(" and a.outdate between #{0}# and #{1}#", this.dtpDate.Text1, this.dtpDate.Text2);
            }

            // Substring(4) strips the leading " AND" from the first condition, e.g. " AND
            // a.billpart = 0" becomes " WHERE a.billpart = 0"; with no conditions there is no
            // WHERE clause at all.
            if (sqlwhere != string.Empty)
            {
                sql += " WHERE" + sqlwhere.Substring(4);
            }

            sql += " ORDER BY a.code ";

            // The limit is applied to the whole ordered statement through the database helper.
            if (this.searchLimitBox.IsChecked)
            {
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }

            // The previous table is disposed before the new one is bound.
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            //그리드 데이타 지정
            m_dtTable = GVar.Db.GetDataTable(sql);

            // Keys the table on code, the same column RefreshSheetRow looks rows up by.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable;

            //찾기 실패시 메시지
            if (m_dtTable.Rows.Count == 0 && this.txtFind.Text != string.Empty)
            {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
                return;
            }

            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change with no removed item is the first selection from an empty state,
            // so filling the combos during loading does not start queries.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }

        private void cmbBilltype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            //config
            if (cmbBilltype.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbBilltype", cmbBilltype.SelectedValue.ToString());
            }
            else
            {
                // When nothing is selected the stored value is written back unchanged, default
                // "-1".
                m_cfgForm.SetValue("cmbBilltype", m_cfgForm.GetValue("cmbBilltype", "-1"));
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }

        private void cmbBillstat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            //config
            if (cmbBillstat.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbBillstat", cmbBillstat.SelectedValue.ToString());
            }
            else
            {
                m_cfgForm.SetValue("cmbBillstat", m_cfgForm.GetValue("cmbBillstat", "-1"));
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }

        private void cmbHideData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
            }
        }

        private void btnFindSetup_Click(object sender, RoutedEventArgs e)
        {
            m_FindSetupWindow.ShowDialog(btnFindSetup);
        }

        #region 컨Tol Event
        private void cmbDatetype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // The index itself is saved, and InitControls restores it with int.Parse.
            m_cfgForm.SetValue("cmbDatetype", cmbDatetype.SelectedIndex.ToString());

            //기간무시일 경우 날짜 조건을 숨김
            if (cmbDatetype.SelectedIndex == 0)
            {
                this.dtpDate.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.dtpDate.Visibility = Visibility.Visible;
            }

            ControlsUtil.PerformClick(this.btnQuery);
        }
        #endregion

        /// <summary>
        /// Returns false only when LoadedCommon fails; each combo box is then filled with an ALL
        /// top item and its saved or default selection.
        /// </summary>
        private bool InitControls()
        {
            if (LoadedCommon(m_cfgForm) == false)
            {
                return false;
            }

            //사업장 데이타 로딩
            FillComboBoxUtil.Fill(cmbOffice,
                                     OfficesTable.GetFillComboBoxData(),
                                     FillComboBoxUtil.TopItemType.ALL,
                                     GVar.LoginUser.OfficeCode);

            //구분 데이타 로딩
            FillComboBoxUtil.Fill(cmbBilltype,
                                     BillnoteTable.GetFillComboBoxData13(),
                                     FillComboBoxUtil.TopItemType.ALL,
                                     m_cfgForm.GetValue("cmbBilltype", "-1"));

            //진행상태 데이타 로딩
            FillComboBoxUtil.Fill(cmbBillstat,
                                     BillnoteTable.GetFillComboBoxData14(),
                                     FillComboBoxUtil.TopItemType.ALL,
                                     m_cfgForm.GetValue("cmbBillstat", "-1"));

            //날짜선택
            List<KeyValuePair<int, string>> pairList = new List<KeyValuePair<int, string>>();
            // Keys equal list positions, so the SelectedIndex values tested in btnQuery_Click line
            // up with these labels.
            pairList.Add(new KeyValuePair<int, string>(0, "기간무시"));
            pairList.Add(new KeyValuePair<int, string>(1, "만기일자"));
            pairList.Add(new KeyValuePair<int, string>(2, "거래일자"));
            pairList.Add(new KeyValuePair<int, string>(3, "발행일자"));
            pairList.Add(new KeyValuePair<int, string>(4, "처리일자"));

            cmbDatetype.ItemsSource = pairList;
            // Set after ItemsSource with no previous selection, so cmbDatetype_SelectionChanged
            // returns early and no query runs here.
            cmbDatetype.SelectedIndex = int.Parse(m_cfgForm.GetValue("cmbDatetype", "0"));

            //기간무시일 경우 날짜 조건을 숨김
            if (cmbDatetype.SelectedIndex == 0)
            {
                this.dtpDate.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.dtpDate.Visibility = Visibility.Visible;
            }

            //찾기 항목 설정
            m_FindSetupWindow.AddA("a.code", "어음번호");
            m_FindSetupWindow.AddN("a.amount", "액면가");
            m_FindSetupWindow.LoadRecentSetting();
            m_FindSetupWindow.Owner = this.Owner;

            searchLimitBox.Setting(m_cfgForm);

            InitSpread();
            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SelectRow_FixOff);
            // Formats the amount column as a number, with its decimal places taken from the price
            // option in the database config.
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum, false);
        }

        private string GetSqlSelect()
        {
            // Shared by the full query and RefreshSheetRow, so both return the same columns; the
            // inner joins drop notes without a matching dictionary entry, bank, customer or
            // employee, while the left join keeps notes with no ccode2 and leaves back_name null.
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

            return sql;
        }

        /// <summary>
        /// Re-reads one note by code with the shared SELECT and merges it into the bound table,
        /// either appending it as a new row or overwriting the existing row.
        /// </summary>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            // Doubles single quotes so the code fits in the quoted literal, e.g. A'1 becomes A''1.
            string safeCode = _code == null ? null : _code.Replace("'", "''");
            string sql = string.Format("{0} WHERE a.code = '{1}'", GetSqlSelect(), safeCode);
            DataRow dr = GVar.Db.GetDataRow(sql);

            // A code that is no longer found leaves the grid untouched.
            if (dr == null) { return; }

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    this.m_dtTable.ImportRow(dr);
                    // The imported row is taken to be the last list row, which is then selected in
                    // the grid.
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    // Keeps the total count in step without re-running GetRowCount.
                    m_countAll++;
                    RefreshDataCount();
                    break;

                case SaveMode.EDIT:
                    GVar.Db.DataRowOverwrite(dr, m_dtTable);
                    break;
            }
        }

        private void RefreshDataCount()
        {
            // "#,##0" groups thousands, e.g. 12345 shows as "12,345".
            this.txtDataCntAll.Text = m_countAll.ToString("#,##0");
            this.txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private string GetRowKey(int _rowHandle)
        {
            // Negative handles, such as no focused row, yield null instead of a key.
            if (_rowHandle < 0) { return null; }

            var dr = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return dr.Row[m_dbObject.KeyField].ToString();
        }

        /// <summary>
        /// Each of these buttons opens a separate management window as another MDI child of the
        /// main window.
        /// </summary>
        private void btnExpireRecv_Click(object sender, RoutedEventArgs e)
        {
            BillnoteDueManageUC win = new BillnoteDueManageUC();

            MainWindow window = (MainWindow)System.Windows.Application.Current.MainWindow;
            window.MdiChildShow(win);
        }

        private void btnDcRecv_Click(object sender, RoutedEventArgs e)
        {
            BillnoteDcManageUC win = new BillnoteDcManageUC();

            MainWindow window = (MainWindow)System.Windows.Application.Current.MainWindow;
            window.MdiChildShow(win);
        }

        private void btnbudo_Click(object sender, RoutedEventArgs e)
        {
            BillnoteBudoManageUC win = new BillnoteBudoManageUC();

            MainWindow window = (MainWindow)System.Windows.Application.Current.MainWindow;
            window.MdiChildShow(win);
        }
    }
}
