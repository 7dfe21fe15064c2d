/*
 * Shows the point-adjustment entries (point_edit rows) of one customer, given by Code, for a date
 * range, and lets the user add entries, edit them in the grid and delete them. RefreshSheet loads
 * a DataTable keyed by nidx and makes it the grid's source. Adding, editing and deleting then
 * change that same table row by row instead of reloading it. New entries are created in
 * CustomersBeginPointSaveWindow, and RefreshSheetRow fetches the returned Nidx and appends it.
 * After each add, edit or delete attempt, CallerHandler is called with Code and SaveMode.ADDNEW.
 */
using System;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using MjLib;
using MjWpfForms;
using MjWpfControls;
using J3Main.DbObject;
using J3Main.Modules;

using DevExpress.Xpf.Grid;
using J3Main.Properties;

namespace J3Main {
    /// <summary>
    /// CustomersBeginPointMutilSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomersBeginPointMutilSaveWindow : Window {
        #region [Provate 변수 공간]
        private PointEditTable m_dbObject;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Rows shown in the grid. RefreshSheet replaces this table and disposes the old one;
        /// RefreshSheetRow, cell edits and DataDelete change it in place.
        /// </summary>
        private DataTable m_dtTable;
        #endregion

        #region [Public 속성 공간]
        /// <summary>
        /// Customer code used as the a.code filter and passed on to the entry window and to
        /// DeleteRowNew. A value that is not a whole number becomes NULL in the SQL, so the list
        /// stays empty.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Only the opener can set this, and only this window reads it; when it is null, nobody is
        /// notified.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }
        #endregion
        #region [Form 관련 함수 모음 : 생성자, 폼로딩, 폼종료, Loaded]
        public CustomersBeginPointMutilSaveWindow() {
            InitializeComponent();

            m_dbObject = new PointEditTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid layout settings are tied to the form config's ID, so the form config has to
            // be loaded first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // If the shared loading step fails, the window closes before the dates or the grid are
            // set up.
            if(GMod.WindowLoadedCommon(this, m_cfgForm)!=true) { Close(); return; };
            // Moves the start date to the first day of its month: on the 17th, AddDays(1 - 17)
            // steps back 16 days to the 1st.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // Moves the end date to the last day of its month by going one month ahead and
            // stepping back by that date's day number. Jan 15 becomes Feb 15, and minus 15 days
            // gives Jan 31. Jan 31 becomes Feb 28 in a non-leap year, and minus 28 days also gives
            // Jan 31.
            dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-dtpDate.SelectedDate2.AddMonths(1).Day);
            InitSpread();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }
        /// <summary>
        /// F2, F4, F5 and Escape run add, delete, query and close, but only when pressed with no
        /// modifier. Marking the event handled keeps the key from also reaching the focused
        /// control.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            switch(e.Key) {
                case Key.F2:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { btnAdd.PerformClick(); e.Handled = true; } break;
                case Key.F4:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { btnDelete.PerformClick(); e.Handled = true; } break;
                case Key.F5:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { btnQuery.PerformClick(); e.Handled = true; } break;
                case Key.Escape:
                    if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { btnClose.PerformClick(); e.Handled = true; } break;
            }
        }
        #endregion
        #region [SpreadGrid 관련]
        private void InitSpread() {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);
            // Formats the point column as a number, using the configured count of quantity
            // decimals.
            dataGrid1.SetColumnTypeNumber("point", GVar.ConfigDB.OptQtyDecNum, true, false, true);
        }
        #endregion
        #region [그리드 데이터 표시 부분 소스코드]
        private void Window_ContentRendered(object sender, EventArgs e) {
            // The list loads only after the input-permission check passes, so a user without that
            // permission never sees data. ContentRendered runs after Window_Loaded, so the dates
            // are already set here.
            if(GVar.Auth.CheckAuth("CustomersBeginPointManageUC", AuthorityType.INPUT, false, true, true) == false) { Close(); return; }
            dtpDate.Focus();
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// The selection is cleared first so that no row selected in the old table stays selected
        /// against the new one.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e) { dataGrid1.SelectedItems.Clear(); RefreshSheet(); }
        /// <summary>
        /// Shared SELECT for the full list and for a single row. point is read twice so that
        /// oldpoint keeps the last saved value. The inner join leaves out customers that have no
        /// adjustments.
        /// </summary>
        private string GetSqlSelect() {
            string sSQL = string.Empty;
            sSQL = " select ";
            sSQL += " a.code, a.code1, a.code2, a.comp_name, a.cur_pt, b.nidx, b.dealdate, a.ocode, b.ccode,";
            sSQL += " b.point, b.point as oldpoint, b.remarks, b.data_creator, e2.name as data_creator_name, b.data_updater, e1.name as data_updater_name, b.data_updated, b.data_created";
            sSQL += " from customers as a ";
            sSQL += " inner join point_edit as b on (a.code = b.ccode and a.ocode = b.ocode)";
            sSQL += " left join employees e1 on b.data_updater = e1.code";
            sSQL += " left join employees e2 on b.data_creator = e2.code";
            return sSQL;
        }
        /// <summary>
        /// Turns text into a SQL integer literal or the word NULL. For example, "42" gives 42 and "
        /// -7 " gives -7, while "abc" or null give NULL, and NULL in an equality filter matches no
        /// row.
        /// </summary>
        private static string ToSqlNumber(string _value) {
            long number;
            return long.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
        private void RefreshSheet() {
            string sSQL = GetSqlSelect();
            string sWhere = string.Empty;

            #region 검색 Where 구문 생성부분
            // Dates go in as #-delimited literals built from the picker's text. Each condition
            // starts with " and" so that the first four characters can be cut off below.
            sWhere += string.Format(" and b.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);
            sWhere += string.Format(" and a.code = {0}", ToSqlNumber(Code));

            // Substring(4) drops the leading " and", turning " and b.dealdate ..." into "
            // b.dealdate ...". Both conditions are always added, so the WHERE clause is always
            // present.
            if(sWhere != string.Empty) { sSQL += " WHERE" + sWhere.Substring(4); }
            #endregion

            #region 정렬조건
            sSQL += " ORDER BY b.dealdate, b.nidx";
            #endregion

            if(m_dtTable != null) { m_dtTable.Dispose(); }
            m_dtTable = GVar.Db.GetDataTable(sSQL);
            // Keys the table by nidx, the same value DataDelete later passes to
            // GVar.Db.DataRowDelete.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "nidx");
            dataGrid1.ItemsSource = m_dtTable;

            #region DB에서 가져온 데이터가 없는 경우
            // An empty result still becomes the grid source, so the grid is cleared and only a
            // floating notice is shown.
            if(m_dtTable.Rows.Count == 0) {
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
            #endregion

        }
        #endregion
        #region [신규등록 및 수정, 삭제, 확인, Spread처리]
        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            var saveWindow = new CustomersBeginPointSaveWindow(SaveMode.ADDNEW);
            // The entry window is owned by this window's owner, not by this window itself.
            saveWindow.Owner = Owner;
            saveWindow.Code = Code;

            var dialogResult = saveWindow.ShowDialog();
            // If the entry window is cancelled or closed without saving, nothing is reloaded and
            // the caller is not notified.
            if (dialogResult == null || dialogResult == false) { return; }

            // Only the new entry is fetched and appended; the whole list is not reloaded.
            RefreshSheetRow(saveWindow.Nidx);
            CallerHandler?.Invoke(Code, SaveMode.ADDNEW);
        }
        /// <summary>
        /// 그리드 한 줄을 Refresh 한다
        /// </summary>
        private void RefreshSheetRow(string _code) {
            // Reuses the list SELECT with only an nidx filter, so the row is appended even when
            // its date lies outside the current range.
            string sSQL = string.Format("{0} WHERE b.nidx = {1}", GetSqlSelect(), ToSqlNumber(_code));

            DataRow dtRow = GVar.Db.GetDataRow(sSQL);

            if(dtRow == null) { return; }
            // ImportRow copies the fetched row into the grid's table. The last row, the one just
            // added, is then selected.
            m_dtTable.ImportRow(dtRow);
            dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
        }

        /// <summary>
        /// Handles an edit made in the grid. An emptied cell, except remarks, gets the value
        /// GVar.Db.GetDbNotNullValue gives for its column type, and an unchanged value ends the
        /// handler. A date change is only accepted locally, while any other change is written to
        /// the database right away.
        /// </summary>
        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e) {
            object newValue = e.Value;
            DataRow destRow = ((DataRowView)e.Row).Row;
            if(newValue == DBNull.Value) {
                string[] columns = new string[] { "remarks" };
                if(columns.Contains(e.Column.FieldName) != true) {
                    newValue = GVar.Db.GetDbNotNullValue(m_dtTable.Columns[e.Column.FieldName].DataType);
                    destRow[e.Column.FieldName] = newValue;
                }
            }
            // Both reference equality and Equals are checked, so boxed values with the same
            // content also count as unchanged.
            if(e.OldValue == newValue || e.OldValue.Equals(newValue) == true) { return; }
            // 날짜 그리드 일때
            if(e.Column.Name.ToString() == "col_dealdate") {
                // An empty date cell gets its old value back before the row is accepted.
                if(newValue == DBNull.Value) { TableBase.ChangedAssign(destRow, "dealdate", e.OldValue); }
                destRow.AcceptChanges();
                return;
            }

            // The change is accepted locally before DbUpdate runs; if saving fails, the grid keeps
            // the new value and only a message box appears.
            destRow.AcceptChanges();
            if(DbUpdate(destRow) != true) {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
            }
            // The caller is notified even when saving failed.
            CallerHandler?.Invoke(Code, SaveMode.ADDNEW);
        }

        /// <summary>
        /// Stamps the current user as updater and sends the row to m_dbObject.UpdateRow. Only on
        /// success is oldpoint set to the saved point and the row accepted, so after a failure
        /// oldpoint still holds the last saved value.
        /// </summary>
        private bool DbUpdate(DataRow _dtRow) {

            _dtRow["data_updater"] = GVar.LoginUser.UserCode;
            _dtRow["data_updater_name"] = GVar.LoginUser.UserName;
            if(m_dbObject.UpdateRow(_dtRow) != true) { return false; }
            _dtRow["oldpoint"] = _dtRow["point"];
            _dtRow.AcceptChanges();
            return true;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            // Deleting needs the DEL permission under the same key used for the input check.
            if(GVar.Auth.CheckAuth("CustomersBeginPointManageUC", AuthorityType.DEL, false, true, true) != true) { return; }
            if(dataGrid1.SelectedItems.Count==0) { MessageBox.Show("삭제할 조정내역을 선택하여 주십시오!"); return; }
            DataDelete();
            // The caller is notified whatever DataDelete returns, even when the Yes/No prompt was
            // answered No.
            CallerHandler?.Invoke(Code, SaveMode.ADDNEW);
        }

        /// <summary>
        /// Deletes the selected entries in the database one by one and stops at the first failure;
        /// entries deleted before that point are still removed from the grid. Returns false when
        /// the user answers No or when a delete fails.
        /// </summary>
        private bool DataDelete() {
            bool bSucced = true;
            string nidx = string.Empty;
            string sSucced = string.Empty;

            if(MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "조정내역삭제") == MessageBoxResult.No) { return false; }

            Cursor = System.Windows.Input.Cursors.Wait;
            foreach(DataRowView dr in dataGrid1.SelectedItems) {
                nidx = dr.Row["nidx"].ToString();
                if(m_dbObject.DeleteRowNew(nidx, Code) != true) {
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    bSucced = false;
                    break;
                }
                // Collects deleted ids as ",3,8"; below, Substring(1) gives "3,8", which splits
                // into 3 and 8.
                sSucced += string.Format(",{0}", nidx);
            }
            // Grid rows are removed only after the loop, so the rows enumerated through
            // SelectedItems do not change while the loop runs.
            if(sSucced != string.Empty) {
                string[] strArray =  sSucced.Substring(1).Split(',');
                for(int i=0;i<strArray.Length;i++) {
                    GVar.Db.DataRowDelete(m_dtTable, strArray[i]);
                }
            }

            Cursor = System.Windows.Input.Cursors.Arrow;
            if(bSucced == true) {
                // 포커스는 미리 설정해야 한다
                dataGrid1.View.Focus();
            }
            else {
                return false;
            }
            return true;
        }
        #endregion
    }
}
