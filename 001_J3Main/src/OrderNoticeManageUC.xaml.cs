/*
 * Lists order notices for the login user's office in a grid, filtered by a date range and by a
 * sale or buy mode, and lets the user add, edit, delete, print and export them. Every query
 * rebuilds m_dtTable from the database and binds it to dataGrid1. After an add or edit, only the
 * touched rows are re-read and merged into that table, so the grid does not reload. Deletes go to
 * the database through m_dbObject first, then the same keys are removed from the table. m_bizMode
 * is set by the radio buttons before each query. m_countAll is adjusted by adds and deletes
 * between full recounts.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfForms;
using MjWpfForms.ZipCode;
using MjWpfControls;



namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class OrderNoticeManageUC : MdiChildCommon
    {
        /// <summary>
        /// Provides the table name and key field, and performs database deletes by key.
        /// </summary>
        private OrdNoticeTable m_dbObject;
        /// <summary>
        /// Grid data source, replaced on each query; single-row refreshes and deletes are applied
        /// to it in place.
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Per-user form settings, keyed by this type's name; they are loaded in Window_Loaded and
        /// saved in Window_Closing.
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// Selects sale or buy notices through the biztype condition; the radio button handlers set
        /// it before they trigger a query.
        /// </summary>
        private BizMode m_bizMode;
        /// <summary>
        /// Shown as the total count, and -1 until Window_ContentRendered counts the table; adds
        /// raise it by one and deletes lower it by one.
        /// </summary>
        private Int32 m_countAll = -1;

        //==========================================================================================
        public OrderNoticeManageUC()
        {
            InitializeComponent();

            m_dbObject = new OrdNoticeTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            // The grid configuration is keyed by the form configuration's ID, so m_cfgForm must
            // exist first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        //==========================================================================================
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 컨트롤 초기화
            if (LoadedCommon(m_cfgForm) == false)
            {
                // If the common setup fails, the view closes before the grid is styled.
                Close();
                return;
            }
            
            InitSpread();
        }
        
        //==========================================================================================
        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.BASIC4, MjDataGrid.CustomSummaryType.NONE);
        }

        //==========================================================================================
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view permission the view closes before any data is loaded.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE) == false)
            {
                Close();
                return;
            }

            // Raising the click runs rdoSale_Click, which sets m_bizMode to SALE and runs a query;
            // IsChecked is set separately because raising the event does not check the button.
            rdoSale.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            rdoSale.IsChecked = true;

            // The empty condition counts every row of the table, not only this office or mode;
            // this total is kept apart from the loaded row count.
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "");
            // Queries again now that the total is known, so the count display is refreshed with
            // it.
            btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        //==========================================================================================
        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves the form and grid layout settings so they are restored the next time the view
            // opens.
            ClosingCommon(m_cfgForm);
			dataGrid1.MjSaveLayout();
        }

        //==========================================================================================
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // A modified key returns without setting Handled, so Shift+F2 and similar
                    // combinations pass on to other handlers; only the bare key triggers the
                    // button.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnAdd);
                    e.Handled = true;
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnEdit);
                    e.Handled = true;
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnDel);
                    e.Handled = true;
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnQuery);
                    e.Handled = true;
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnPrint);
                    e.Handled = true;
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnExcel);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnClose);
                    e.Handled = true;
                    break;
            }
        }

        //==========================================================================================
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            string _Sql;
            _Sql = GetSqlSelect();
            string _SqlWhere = string.Empty;
            // Each condition starts with " AND" so they can be joined the same way; the leading
            // one is stripped below.
            _SqlWhere += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            // Compares the first 10 characters of data_created as text against the picker texts,
            // inclusive at both ends, so the stored value must begin with a date in the same
            // format as the picker.
            _SqlWhere += " AND LEFT(a.data_created,10) >= '" + dtpDate.Text1 + "'";
            _SqlWhere += " AND LEFT(a.data_created,10) <= '" + dtpDate.Text2 + "'";
            _SqlWhere += " AND a.biztype = " + ((int)m_bizMode);
            // The office condition is always appended, so this branch always runs; Substring(4)
            // removes the first " AND" (space plus three letters), giving " WHERE a.ocode = ...".
            if (_SqlWhere != string.Empty)
            {
                _Sql += " WHERE" + _SqlWhere.Substring(4);
            }

            _Sql += " ORDER BY a.nidx";

            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(_Sql);
            // Gives the table a key on nidx, the column used when single rows are later
            // overwritten or removed by key.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "nidx" });

            foreach (DataRow _Row in m_dtTable.Rows)
            {
                // Notices with an empty ccode belong to no single customer, and the left join
                // leaves comp_name empty for them, so the label 전체 ("all") is filled in.
                if (_Row["ccode"].ToString() == "")
                    _Row["comp_name"] = "전체";
            }

            dataGrid1.ItemsSource = m_dtTable;
            RefreshDataCount();

            if (m_dtTable.Rows.Count > 0)
            {
                // Focus moves to the grid only when rows exist, so keyboard shortcuts such as
                // Enter apply to the results.
                dataGrid1.View.Focus();
            }

            this.Cursor = Cursors.Arrow;
        }

        //==========================================================================================
        private string GetSqlSelect()
        {
            // update_date takes characters 1–10 of data_updated, and update_time takes the 6
            // characters starting at position 11 (SQL positions are 1-based). The select list ends
            // with a space so FROM can be appended.
            var _Sql = "SELECT a.nidx, a.ocode, a.biztype, a.title, a.cont ,a.ccode, a.noticegroup, a.data_created, a.data_creator, a.data_updated, a.data_updater, c.comp_name, LEFT(a.data_updated,10) as update_date, SUBSTRING(a.data_updated, 11, 6) as update_time ";
                    _Sql += "FROM ordnotice AS a ";
                    // A left join keeps notices whose ccode matches no customer; comp_name is null
                    // for them.
                    _Sql += " LEFT JOIN customers AS c ON (a.ccode = c.code)";
            return _Sql;
        }

//==========================================================================================
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A null key means no row is focused (a negative handle), and the method stops before
            // opening the edit window.
            string _Nidx = GetRowKey(dataGrid1.View.FocusedRowHandle);

            bool _Mult = false;
            if (_Nidx == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            Int64 _MultCnt = 0;
            // Counts the selected rows; with more than one, the grid is passed to the save window,
            // which handles the whole selection.
            foreach (DataRowView _View in dataGrid1.SelectedItems)
            {
                _MultCnt += 1;
            }

            OrderNoticeSaveWindow _FormSave;
            if (_MultCnt > 1)
            {
                _FormSave = new OrderNoticeSaveWindow(SaveMode.EDIT, m_bizMode, true, dataGrid1);
                _Mult = true;
            }
            else
            {
                _FormSave = new OrderNoticeSaveWindow(SaveMode.EDIT, m_bizMode, false, null);
                _Mult = false;
            }
            


            _FormSave.Owner = Owner;
            _FormSave.Nidx = _Nidx;
		

            var _Return = _FormSave.ShowDialog();

            // Only an explicit false (cancel) skips the refresh; a true or null result re-reads
            // the edited rows.
            if (_Return.HasValue == true && _Return == false)
            {
                return;
            }

            // In bulk mode, _Nidx (the focused row) is ignored and every selected row is re-read.
            RefreshSheetRow(_Nidx, SaveMode.EDIT, _Mult);
        }

        //==========================================================================================
        private void RefreshSheetRow(string _nidx, SaveMode _savemode, bool bMult = false)
        {

            if (!bMult)
            {
                // Re-reads the saved row with the same SELECT as the grid, so its columns match
                // m_dtTable and it can be imported or merged.
                var _sql = string.Format("{0} WHERE a.nidx = {1}", GetSqlSelect(), _nidx);
                var _row = GVar.Db.GetDataRow(_sql);
                if (_row == null) return;

                if(_row["ccode"] == null || _row["ccode"].ToString() == "")
                     _row["comp_name"] = "전체";

                switch (_savemode)
                {
                    case SaveMode.ADDNEW:
                        // The new row is imported at the end of the table, so the last list index
                        // is selected to show it, and the total grows by one.
                        m_dtTable.ImportRow(_row);

                        dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                        m_countAll += 1;
                        RefreshDataCount();
                        break;
                    case SaveMode.EDIT:
                        // Replaces the matching row in the table with the freshly read values; the
                        // grid count does not change.
                        GVar.Db.DataRowOverwrite(_row, m_dtTable);
                        break;
                }
            }
            else
            {///////다량변경
                var _Nidx = "";
                double totlecount = Double.Parse(dataGrid1.SelectedItems.Count.ToString());
                ProgressDialog jindu2 = new ProgressDialog();
                jindu2.Show(Owner, "공지사항그리드적용중...", totlecount);

                // Re-reads each selected row one at a time and advances the progress dialog; if
                // any row is no longer found, the loop stops and rows after it keep their old
                // values.
                foreach (DataRowView _View in dataGrid1.SelectedItems)
                {
                    _Nidx = _View.Row["nidx"].ToString();

                    var _sql = string.Format("{0} WHERE a.nidx = {1}", GetSqlSelect(), _Nidx);
                    var _row = GVar.Db.GetDataRow(_sql);
                    if (_row == null)
                    {
                        jindu2.Close();
                        return;
                    }
                
                    if(_row["ccode"] == null || _row["ccode"].ToString() == "")
                        _row["comp_name"] = "전체";

                    GVar.Db.DataRowOverwrite(_row, m_dtTable);
                    jindu2.Increase();
                }
                jindu2.Close();
            }
        }

        //==========================================================================================
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            OrderNoticeSaveWindow _FormSave = new OrderNoticeSaveWindow(SaveMode.ADDNEW, m_bizMode, false, null);
            _FormSave.Owner = Owner;
            // The continue option lets several notices be saved in one dialog session; each save
            // calls SaveWindowHandler, so new rows appear without a full query.
            _FormSave.IsShowContinue = true;
            _FormSave.CallerHandler = SaveWindowHandler;
            var _Return = _FormSave.ShowDialog();

            if (_Return.HasValue == true && _Return == false)
            {
                return;
            }
        }

        //==========================================================================================
        private void SaveWindowHandler(string _nidx, SaveMode _saveMode)
        {
            // Called by the save window with the saved key and mode; single-row refresh is used
            // because each call covers one notice.
            RefreshSheetRow(_nidx, _saveMode);
        }

        //==========================================================================================
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Without delete permission, nothing happens and no message is shown.
            if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL) == false)
            {
                return;
            }

            this.Cursor = Cursors.Wait;
            // Deletion covers all selected rows, not just the focused one.
            DataDelete(dataGrid1.View.FocusedRowHandle);
            this.Cursor = Cursors.Arrow;
        }

        //==========================================================================================
        private Boolean DataDelete(int _rowHandle)
        {
            Boolean _Success = true;
            String _Nidx = string.Empty;
            string _deletelist = string.Empty;
            // Answering No leaves both the database and the grid unchanged.
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "공자시항 삭제", false) == MessageBoxResult.No)
            {
                return false;
            }

            int totlecount = dataGrid1.SelectedItems.Count;
            double totlecount2 = Double.Parse(totlecount.ToString());
            ProgressDialog jindu = new ProgressDialog();
            jindu.Show(Owner, "공지사항 삭제중...", totlecount2);

            foreach (DataRowView _View in dataGrid1.SelectedItems)
            {
                _Nidx = _View.Row["nidx"].ToString();
                jindu.Increase();
                // Stops at the first failed database delete; rows deleted before it stay deleted
                // and are still removed from the grid below.
                if (!m_dbObject.DeleteRow(_Nidx))
                {
                    this.Cursor = Cursors.Arrow;
                    jindu.Close();
                    _Success = false;
                    break;
                }
                // Keys are collected with a leading comma, for example ",12,15", which
                // Substring(1) and Split later turn into "12" and "15".
                _deletelist += String.Format(",{0}", _Nidx);
                m_countAll -= 1;
            }
            jindu.Close();

            // Grid rows are removed in a second pass, after the loop over SelectedItems, so the
            // selection is not changed while it is enumerated.
            if (_deletelist != string.Empty)
            {
                var _DeleteKeys = _deletelist.Substring(1).Split(',');
                double ctn = Double.Parse(_DeleteKeys.Length.ToString());
                jindu = new ProgressDialog();
                jindu.Show(Owner, "공지사항 그리드에 적용중..", ctn);

                for (int i = 0; i < _DeleteKeys.Length; i++)
                {
                    jindu.Increase();
                    GVar.Db.DataRowDelete(m_dtTable, _DeleteKeys[i]);
                }
                jindu.Close();
            }

            // The success message appears only when every selected row was deleted; on a partial
            // failure the counts are still refreshed to match what was removed.
            if (_Success)
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
                dataGrid1.View.Focus();
                RefreshDataCount();
            }
            else
            {
                RefreshDataCount();
                return false;
            }

            return _Success;
        }

        //==========================================================================================
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent _printContent = new MjDataGridPrintContent();
            _printContent.Header.Title = this.Title;
            _printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            // Prints in landscape with the view title and the login office name in the header.
            _printContent.IsLandscape = true;

            dataGrid1.PrintDialog(_printContent);
        }

        //==========================================================================================
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        //==========================================================================================
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //==========================================================================================
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0)
            {
                return null;
            }

            var _row = dataGrid1.GetRow(_rowHandle) as DataRowView;
            // Reads the key through m_dbObject.KeyField and returns it as text; it is later placed
            // into SQL and compared with nidx.
            return _row.Row[m_dbObject.KeyField].ToString();
        }

        //==========================================================================================
        private void RefreshDataCount()
        {
            // The total and the loaded count use thousands separators, for example 1234 is shown
            // as "1,234"; the total shows -1 until the first count.
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        //==========================================================================================
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double click opens the edit window.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            ControlsUtil.PerformClick(btnEdit);
        }

        //==========================================================================================
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handled stops the grid from also acting on Enter (such as moving to the next
                // row) before the edit window opens.
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }

        //==========================================================================================
        private void rdoBuy_Click(object sender, RoutedEventArgs e)
        {
            m_bizMode = BizMode.BUY;
            // Changes the panel background to show the current mode, then queries again so the
            // grid shows only that mode's notices.
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);
            ControlsUtil.PerformClick(btnQuery);
        }

        //==========================================================================================
        private void rdoSale_Click(object sender, RoutedEventArgs e)
        {
            m_bizMode = BizMode.SALE;
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
            ControlsUtil.PerformClick(btnQuery);
        }

	}
}
