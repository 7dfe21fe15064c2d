/*
 * Shows work-shift records in a grid, reading the workshift table joined three times to employees
 * for names, filtered by a shift-time date range and optionally capped at 10 rows. The constructor
 * builds the table helper and layout configs, Window_Loaded applies common setup and styling, and
 * ContentRendered reads the unfiltered total and runs the first query. Adding or editing goes
 * through PosBWorkShiftSaveWindow and refreshes only the affected row, while deleting removes the
 * record from the database first and then from the grid's table. m_dtTable backs the grid and
 * m_countAll holds the total, and both are patched locally after each add or delete rather than
 * re-queried.
 */
using MjLib;

using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.XtraPrinting;

using J3Main.Modules;

using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// PosBWorkShiftManageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PosBWorkShiftManageWindow : Window
    {
        /// <summary>
        /// Table helper whose TableName feeds the total count, whose KeyField picks the key column
        /// in GetRowKey and whose DeleteRow performs deletes.
        /// </summary>
        private DbObject.WorkShitfTable m_dbObject;
        // 인터페이스 모듈 Common 
        DataTable m_dtTable;
        IConfigManager m_cfgForm;
        IConfigManager m_cfgGrid;

        /// <summary>
        /// Stays -1 until ContentRendered stores the total; later queries never re-read it, and
        /// only add and delete move it by one.
        /// </summary>
        int m_countAll = -1;

        public PosBWorkShiftManageWindow()
        {
            InitializeComponent();
            m_dbObject = new DbObject.WorkShitfTable(GVar.Db);
            // 레이아웃 로드 
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            // The grid config is keyed by the form config's ID, so m_cfgForm must be loaded first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        #region 폼 로드 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails the window closes, and the return keeps InitControls
            // from running on a window being closed.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }
            if (!InitControls())
            {
                Close();
            }
        }

        /// <summary>
        /// Every path shown returns true, so the Close branch in Window_Loaded is reached only
        /// through a failed common load.
        /// </summary>
        private bool InitControls()
        {
            // 검색 조건
            termDealdate.ToDay();
            ThemeManager.SetThemeName(termDealdate, "Default");
            // 그리드 설정 
            InitSpread();
            return true;
        }

        private void InitSpread()
        {
            ThemeManager.SetThemeName(dataGrid1, "VS2010");
            ThemeManager.SetThemeName(rdoLimit0, "VS2010");
            ThemeManager.SetThemeName(rdoLimit1, "VS2010");
            // Applies the stored grid layout; Window_Closing saves it back with MjSaveLayout.
            dataGrid1.SetMjStyle(m_cfgGrid, this);
        }

        /// <summary>
        /// Runs after the first render, so the count and query happen once the window is visible;
        /// the empty condition counts every row in the table, not just the date range.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 전체 데이터수 조회
            m_countAll = GVar.Db.GetRowCount(m_dbObject.TableName, "");
            // 조회 
            termDealdate.Focus();
            RefreshSheet();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each shortcut acts only with no modifier held and goes through PerformClick, so keys
            // run the same handlers as mouse clicks; Handled stops the key from reaching the
            // focused control.
            switch (e.Key)
            {
                case Key.F2: //등록
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnAdd);
                        e.Handled = true;
                    }
                    break;
                case Key.F3: // 수정
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnEdit);
                        e.Handled = true;
                    }
                    break;
                case Key.F4: // 삭제
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
                case Key.F5: // 조회 
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case Key.F7: // 출력
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8: // 엑셀
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape: // 닫기
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 행 더블클릭시 호출되는 이벤트
        /// </summary>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return; // 열머리글 더블클릭 무시 
            // 수정 
            ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handled is set so the grid does not also act on Enter before the edit window
                // opens.
                e.Handled = true;
                // 수정 
                ControlsUtil.PerformClick(btnEdit);
            }
        }

        #endregion
        #region 조작 버튼 
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// The radio buttons choose between the 10-row limit and no limit, so changing them re-runs
        /// the query.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            ControlsUtil.PerformClick(btnQuery);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            PosBWorkShiftSaveWindow frm = new PosBWorkShiftSaveWindow(SaveMode.ADDNEW);
            frm.Owner = this.Owner;
            frm.IsShowContinue = true;
            // The save window reports each saved code through SaveWindowHandler, which is how new
            // rows reach the grid; ShowDialog's result is not checked here, unlike in edit.
            frm.CallerHandler = SaveWindowHandler;
            frm.ShowDialog();
        }


        /// <summary>
        /// 편집창에서 호출하는 핸들러
        /// </summary>
        private void SaveWindowHandler(string _code, SaveMode _saveMode)
        {
            RefreshSheetRow(_code, _saveMode);
        }

        /// <summary>
        /// 선택한 행 데이터 새로고침
        /// </summary>
        private void RefreshSheetRow(string _code, SaveMode _savemode)
        {
            long codeValue;
            // A code that is not numeric is ignored, and only the parsed long is formatted into
            // the SQL.
            if (!long.TryParse(_code, out codeValue)) return;
            string sql = string.Format("{0} WHERE a.code = {1}", GetSqlSelect(), codeValue);
            DataRow dr = GVar.Db.GetDataRow(sql);
            // A row not returned, for example one dropped by the inner joins, leaves the grid
            // unchanged.
            if (dr == null) return;
            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    // The new row is appended whatever the current date range or row limit, so it
                    // can show until the next query.
                    m_dtTable.ImportRow(dr);
                    // 마지막 행 선택 
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    m_countAll++;
                    RefreshDataCount();
                    break;
                case SaveMode.EDIT:
                    // Passes the fresh row and the grid table to DataRowOverwrite to update the
                    // row already shown.
                    GVar.Db.DataRowOverwrite(dr, m_dtTable);
                    break;
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // A negative handle means no focused row, and GetRowKey then returns null.
            string code = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (code == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }
            PosBWorkShiftSaveWindow frm = new PosBWorkShiftSaveWindow(SaveMode.EDIT);
            frm.Owner = this.Owner;
            frm.Code = code;
            bool? result = frm.ShowDialog();
            // The row is refreshed only when the dialog returns true; cancel or close leaves the
            // grid as it was.
            if (result != true) return;
            RefreshSheetRow(code, SaveMode.EDIT);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DataDelete(dataGrid1.View.FocusedRowHandle);
        }

        private bool DataDelete(int _rowHandle)
        {
            string code = GetRowKey(_rowHandle);
            if (code == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }
            // 삭제 확인
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "근무교대내역") == MessageBoxResult.No) return false;

            // 삭제 실행
            if (m_dbObject.DeleteRow(code) == false) return false;
            // Reached only after the user confirms and DeleteRow succeeds; if either step fails,
            // the grid and count stay unchanged. btnDel_Click ignores the bool result.
            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            // 시트삭제
            GVar.Db.DataRowDelete(m_dtTable, code);
            // 포커스 
            dataGrid1.View.Focus();

            // Keeps the total in step with the delete without counting again.
            m_countAll--;
            RefreshDataCount();
            return true;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = "근무교대관리";
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            // Prints the grid in landscape with the title and the login user's office name in the
            // header.
            content.IsLandscape = true;

            dataGrid1.PrintDialog(content);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region 데이터 작업
        /// <summary>
        /// 조회조건에 따른 데이터 조회
        /// </summary>
        private void RefreshSheet()
        {
            //SELECT SQL
            string sql = GetSqlSelect();

            // WHERE SQL
            string whereSql = string.Empty;
            // 교대일자
            whereSql += string.Format(" AND a.shifttime BETWEEN #{0}# AND #{1}#"
                , termDealdate.Text1 + " 00:00:00", termDealdate.Text2 + " 23:59:59");

            // Each condition starts with " AND", and Substring(4) drops the first one: " AND
            // a.shifttime BETWEEN #d1 00:00:00# AND #d2 23:59:59#" becomes " WHERE a.shifttime
            // BETWEEN ...". The date condition is always added, so this branch always runs, and
            // the times cover both end days in full.
            if (whereSql != string.Empty)
            {
                sql += " WHERE" + whereSql.Substring(4);
            }
            if (rdoLimit0.IsChecked == true)
            {
                // With rdoLimit0 checked, at most 10 rows are fetched, while m_countAll still
                // shows the full total.
                sql = GVar.Db.MakeSqlLimit(sql, 10);
            }

            // 데이터 조회 
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(sql);
            // Sets code as the table's key; the row-level refresh and delete helpers are later
            // given a code to work on.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");
            dataGrid1.ItemsSource = m_dtTable;
            RefreshDataCount();

            // 조회결과 알림 
            if (m_dtTable.Rows.Count == 0)
            {
                // When nothing is found, a message is shown and grid focus is skipped.
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_FIND_FAIL);
                return;
            }
            // 포커스 지정 
            dataGrid1.View.Focus();
        }

        /// <summary>
        /// Employees is joined as b, c and d for the registrant, creator and updater names. Because
        /// all three are inner joins, a record missing any of those employees is left out of the
        /// query and of RefreshSheetRow.
        /// </summary>
        private string GetSqlSelect()
        {
            // 필드명 같은 경우는 중복되는 필드명이 있으면 반드시 명시적으로 구분 해줘야 한다. 안그럼 오류남
            string sql = " select a.code, a.shifttime, a.remarks, "
                + " a.regucode, b.name as reguname, a.ocode, "
                + " a.data_created, a.data_creator, c.name as data_creator_name, "
                + " a.data_updated, a.data_updater, d.name as data_updater_name "
                + " from workshift as a "
                + " inner join employees as b on a.regucode = b.code "
                + " inner join employees as c on a.data_creator = c.code "
                + " inner join employees as d on a.data_updater = d.code "
                + "";
            return sql;
        }

        /// <summary>
        /// 그리드 선택행의 키값 조회
        /// </summary>
        private string GetRowKey(int _rowHandle)
        {
            if (_rowHandle < 0) return null; // 아무행도 선택되지 않았음
            // The row at the handle is read as a DataRowView, and its key column value is returned
            // as text.
            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return drv.Row[m_dbObject.KeyField].ToString();
        }

        #endregion

        #region 기타
        private void RefreshDataCount()
        {
            // "#,##0" adds group separators, so 1234 shows as "1,234", and -1 shows as "-1" before
            // the count is read. The second box shows only the rows loaded into the grid.
            txtDataCntAll.Text = m_countAll.ToString("#,##0");
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }
        #endregion

    }
}
