/*
 * Maintains per-customer opening balances for each account, for one of the previous ten years and
 * the login user's office. The left grid lists each account's year-end balance from
 * account_yearly_bs, the summed customer amounts already entered, and their difference. Choosing a
 * left row loads that account's customer rows from account_yearly_cust into the right grid, which
 * always ends with a blank entry row. Every cell commit on the right grid is validated and written
 * to the database at once through m_dbObject, then the left row's entered total is recomputed.
 * RefreshSheetRight stores the year, office and account in fields that adding rows, deleting,
 * re-summing and printing all depend on, so it must run before any of them.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.DbObject;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 거래처별 기초잔액 관리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class AcntYearlyCustUC : MdiChildCommon
    {
        /// <summary>
        /// 테이블명
        /// </summary>
        private const string TABLE_NAME = "account_yearly_cust";

        /// <summary>
        /// 데이터베이스 객체(account_yearly_cust)
        /// </summary>
        private AccountYearlyCustTable m_dbObject;
        /// <summary>
        /// 데이타테이블(우측) 
        /// </summary>
        private DataTable m_dtTableR;
        /// <summary>
        /// 데이타테이블(좌측)
        /// </summary>
        private DataTable m_dtTableL;

        /// <summary>
        /// 폼환경설정
        /// </summary>
        private IConfigManager m_cfgForm;
        /// <summary>
        /// 그리드환경설정
        /// </summary>
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// 읽기전용권한(Auto Fill, 서브폼 연동후 읽기전용권한으로 변경할 경우)
        /// </summary>
        private bool m_isReadOnlyAuth;

        /// <summary>
        /// 조회년도
        /// </summary>
        private int m_year;
        /// <summary>
        /// 조회운전소코드
        /// </summary>
        private int m_ocode;
        /// <summary>
        /// 조회계정코드
        /// </summary>
        private string m_acntCode;

        /// <summary>
        /// 생성자
        /// </summary>
        public AcntYearlyCustUC()
        {
            InitializeComponent();

            // Becomes true in Window_ContentRendered when the user lacks INPUT authority; every
            // cell commit and update checks it and refuses to save.
            m_isReadOnlyAuth = false;

            // Wraps account_yearly_cust and handles validation, insert, update, delete and the
            // template for new entry rows.
            m_dbObject = new AccountYearlyCustTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);                      //폼환경설정
            // The grid config is looked up by the form config's ID, so m_cfgForm has to be created
            // first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());                  //그리드환경설정
        }

        /// <summary>
        /// [이벤트]Window_Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load step fails, the form closes before any grid or combo is set up.
            if (!InitControls()) { Close(); return; }
        }

        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        private bool InitControls()
        {
            if (!LoadedCommon(m_cfgForm)) { return false; }

            InitSpreadLeft();
            InitSpreadRight();

            int[] years = new int[10];
            // Lists the previous ten years, newest first: if today's year is Y, the items run from
            // Y-1 down to Y-10, so the current year is never offered.
            for (int i = 0; i < years.Length; i++) { years[i] = DateTime.Today.Year - i - 1; }
            cmbYear.ItemsSource = years;
            // This first selection has no removed item, so cmbYear_SelectionChanged ignores it;
            // the first query comes from Window_ContentRendered.
            cmbYear.SelectedIndex = 0;

            return true;
        }

        /// <summary>
        /// 그리드_좌측 초기화(Style)
        /// </summary>
        private void InitSpreadLeft()
        {
            dataGridLeft1.SetMjStyle(m_cfgGrid, this);

            // The amount columns use the configured number of decimals for amounts.
            dataGridLeft1.SetColumnTypeNumber("bs_amt", GVar.ConfigDB.OptAmtDecNum, false);
            dataGridLeft1.SetColumnTypeNumber("diff_amt", GVar.ConfigDB.OptAmtDecNum, false);
            dataGridLeft1.SetColumnTypeNumber("input_amt", GVar.ConfigDB.OptAmtDecNum, false);
        }

        /// <summary>
        /// 그리드_우측 초기화(Style)
        /// </summary>
        private void InitSpreadRight()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.STYLE_DETAIL);

            dataGrid1.SetColumnTypeNumber("amt", GVar.ConfigDB.OptAmtDecNum, false);

            // The footer under the right grid shows the total of all customer amounts.
            dataGrid1.AddTotalSummary("amt", GVar.ConfigDB.OptAmtDecNum, SummaryItemType.Sum);
        }

        /// <summary>
        /// [이벤트]Window_ContentRendered
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view authority the form closes at once; authority is checked here, after
            // rendering, rather than at load.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE)) { Close(); return; }
            // Without input authority, grid editing and the delete button are turned off, and the
            // flag stops any edit that still reaches a commit.
            if (!GVar.Auth.GetValue(GetType().Name, AuthorityType.INPUT)) { m_isReadOnlyAuth = true; tableView1.AllowEditing = false; btnDel.IsEnabled = false; }

            // The initial query for the default year runs here.
            ControlsUtil.PerformClick(btnQuery);                                    //조회버튼 클릭
        }

        /// <summary>
        /// [이벤트]Window_Closing
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);                                               //폼환경설정 저장 및 종료시 처리

            dataGrid1.MjSaveLayout();                                               //그리드 환경 저장
            // Both grid layouts are saved, along with the form settings saved by ClosingCommon.
            dataGridLeft1.MjSaveLayout();                                           //그리드 환경 저장
        }

        /// <summary>
        /// [이벤트]Window_PreviewKeyDown
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each shortcut acts only with no modifier key held: F4 deletes, F5 queries, F7
            // prints, F8 exports to Excel, Escape closes.
            switch (e.Key)
            {
                case Key.F4:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                        break;
                    }
                case Key.F5:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                        break;
                    }
                case Key.F7:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                        break;
                    }
                case Key.F8:
                    {
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                        break;
                    }
                case Key.Escape:
                    {
                        // While a right-grid cell editor is open, Escape is left to the grid so it
                        // cancels the edit instead of closing the form.
                        if (dataGrid1.View.ActiveEditor != null) { break; }
                        if (e.KeyboardDevice.Modifiers != ModifierKeys.None) { break; }
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                        break;
                    }
            }
        }

#region 이벤트 처리
        #region ToolBar
        /// <summary>
        /// [이벤트]btnDel_Click
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            int cnt = DeleteDetail();
            if (cnt > 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);             //삭제성공메시지 표시

                // Deleted customer amounts must be subtracted from the left row's entered total.
                RefreshCustSum();
            }
        }

        /// <summary>
        /// [이벤트]btnPrint_Click
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent content = new MjDataGridPrintContent();
            content.Header.Title = this.Title;
            content.Header.LeftText = GVar.LoginUser.OfficeName;
            // m_year is the year of the last right-grid load, not necessarily the year now chosen
            // in the combo.
            content.Header.CenterText = string.Format("( 년도: {0} 기말 )", m_year);

            dataGrid1.PrintDialog(content);
        }

        /// <summary>
        /// [이벤트]btnExcel_Click
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>
        /// [이벤트]btnQuery_Click
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Combo items come from the int array built in InitControls, so the cast holds.
            int year = (int)cmbYear.SelectedItem;
            RefreshSheetLeft(year, GVar.LoginUser.OfficeCode);
        }

        /// <summary>
        /// [이벤트]btnClose_Click
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region ComboBox
        /// <summary>
        /// [이벤트]cmbYear_SelectionChanged
        /// </summary>
        private void cmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the first selection, which has no removed item, so the query does not run
            // twice at startup.
            if (e.RemovedItems.Count == 0) { return; }

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        #endregion

#region Spread
        private void dataGridLeft_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            DataRowView dataRowView = e.NewItem as DataRowView;
            if (dataRowView == null)
            {
                // With no left row selected, the right grid is emptied rather than left showing
                // another account.
                if (m_dtTableR != null) { m_dtTableR.Clear(); }
                return;
            }

            this.Cursor = Cursors.Wait;

            int year = (int)cmbYear.SelectedItem;
            // Loads the customer rows of the newly selected account, which also resets m_year,
            // m_ocode and m_acntCode.
            RefreshSheetRight(year, GVar.LoginUser.OfficeCode, dataRowView["account_code"].ToString());

            this.Cursor = Cursors.Arrow;
        }
#endregion
#endregion

#region 조회/삭제
        /// <summary>
        /// 좌측 그리드 조회(계정별 기말잔액 및 입력금액)
        /// </summary>
        private void RefreshSheetLeft(int _year, int _ocode)
        {
            this.Cursor = Cursors.Wait;

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT m.account_code, a.name AS account_name");
            // The balance is the debit amount, or the credit amount when the debit is null.
            sb.Append(", IF(m.dr_amt IS NULL, m.cr_amt, m.dr_amt) AS bs_amt");
            sb.Append(", SUM(b.amt) AS input_amt");
            sb.Append(" FROM account_yearly_bs AS m");
            sb.Append(" INNER JOIN accounts a ON m.account_code = a.code");
            // The left join keeps accounts that have no customer rows yet; their SUM(b.amt) is
            // null.
            sb.Append(" LEFT JOIN account_yearly_cust b ON m.yyyy = b.yyyy AND m.ocode = b.ocode AND m.account_code = b.account_code");
            sb.AppendFormat(" WHERE m.yyyy={0}", _year);
            sb.AppendFormat(" AND m.ocode={0}", _ocode);
            // The grouping collapses the joined customer rows into one row per account.
            sb.Append(" GROUP BY m.account_code, a.name, IF(m.dr_amt IS NULL, m.cr_amt, m.dr_amt)");
            sb.Append(" ORDER BY m.account_code");
            string sql = sb.ToString();

            if (m_dtTableL != null) { m_dtTableL.Dispose(); }
            m_dtTableL = GVar.Db.GetDataTable(sql, true, false);
            if (m_dtTableL == null) { return; }

            // Expression column recomputed by the DataTable itself; for example, bs_amt 1,000 and
            // input_amt 600 give diff_amt 400, and it follows any later change RefreshCustSum
            // makes to input_amt.
            m_dtTableL.Columns.Add("diff_amt", typeof(double), "bs_amt - input_amt");   //차액 계산컬럼
            m_dtTableL.AcceptChanges();
            // The key on account_code lets RefreshCustSum find the current account's row with
            // Rows.Find.
            GVar.Db.CreateTablePrimaryKey(m_dtTableL, new string[] { "account_code" });

            dataGridLeft1.ItemsSource = m_dtTableL;

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 우측 그리드 조회(선택계정의 거래처별 금액)
        /// </summary>
        private void RefreshSheetRight(int _year, int _ocode, string _acntCode)
        {
            // Stored so that AddNewRow, DeleteDetail, RefreshCustSum and printing use the account
            // now shown on the right.
            m_year = _year;
            m_ocode = _ocode;
            m_acntCode = _acntCode;

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT m.*");
            sb.Append(", c.co_name");
            sb.Append(" FROM account_yearly_cust m");
            sb.Append(" INNER JOIN account_cust c ON m.ac_ccode = c.code");
            sb.AppendFormat(" WHERE m.yyyy={0}", _year);
            sb.AppendFormat(" AND m.ocode={0}", _ocode);
            // The account code is the only string value in the query, so it goes through
            // EscapeSqlString.
            sb.AppendFormat(" AND m.account_code='{0}'", EscapeSqlString(_acntCode));
            sb.Append(" ORDER BY c.co_name");
            string sql = sb.ToString();

            if (m_dtTableR != null) { m_dtTableR.Dispose(); }
            m_dtTableR = GVar.Db.GetDataTable(sql, true, false);
            if (m_dtTableR == null) { return; }

            // The key on ac_ccode lets the customer validator find duplicates with Rows.Find and
            // is used to remove deleted rows by customer code.
            GVar.Db.CreateTablePrimaryKey(m_dtTableR, new string[] { "ac_ccode" });

            dataGrid1.ItemsSource = m_dtTableR;

            // A blank row is appended, and focus moves to its customer-name cell so typing can
            // start at once.
            AddNewRow();                                                            //입력용 신규행 추가
            tableView1.MoveLastRow();
            if (dataGrid1.CurrentColumn != dataGrid1.Columns["co_name"])
            {
                dataGrid1.CurrentColumn = dataGrid1.Columns["co_name"];
            }
            dataGrid1.SelectItem(dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// SQL 문자열 리터럴용 이스케이프
        /// </summary>
        private static string EscapeSqlString(string _value)
        {
            if (_value == null) { return string.Empty; }
            // Backslashes are doubled and single quotes doubled: a'b becomes a''b and a\b becomes
            // a\\b.
            return _value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 선택된 거래처 삭제
        /// </summary>
        /// <returns>삭제된 건수</returns>
        private int DeleteDetail()
        {
            // Deleting needs DEL authority, separate from the INPUT authority that edits need.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)) { return 0; }

            // One row or fewer means only the blank entry row is present, so nothing saved can be
            // deleted.
            if (m_dtTableR == null || m_dtTableR.Rows.Count <= 1) { return 0; }

            bool isAutoSelected;
            // isAutoSelected reports that the helper made the selection itself, so a cancel can
            // clear it again.
            if (!TableBase.SelectRowsToDelete(dataGrid1, m_dtTableR, out isAutoSelected)) { return 0; }

            string caption = "삭제";
            string msg = string.Format("{0}\n\n({1}건 선택됨)", Properties.Resources.MSG_DEL_YN, dataGrid1.SelectedItems.Count);
            if (MsgBox.ShowYesNo(msg, caption, false) == MessageBoxResult.No)
            {
                if (isAutoSelected) { dataGrid1.UnselectAll(); }
                return 0;
            }

            // Keys and customer codes are copied into arrays first, so the loop does not walk
            // SelectedItems while rows leave the bound table.
            string[] keys = new string[dataGrid1.SelectedItems.Count];
            string[] custCodes = new string[dataGrid1.SelectedItems.Count];
            int idx = 0;
            foreach (DataRowView rowView in dataGrid1.SelectedItems)
            {
                keys[idx] = rowView[m_dbObject.KeyField].ToString();
                custCodes[idx] = rowView["ac_ccode"].ToString();
                idx++;
            }

            int deletedCount = 0;
            // Rows are deleted one at a time; the first failure stops the loop and the count so
            // far is returned, and rows already deleted stay deleted.
            for (int i = 0; i < keys.Length; i++)
            {
                // The check gets the stored year and office as strings together with the row key.
                if (!m_dbObject.IsValidDelete(m_year.ToString(), m_ocode.ToString(), keys[i]))
                {
                    if (m_dbObject.LastInvalidErrMessage != string.Empty) { MessageBox.Show(m_dbObject.LastInvalidErrMessage); }
                    else { MessageBox.Show("알수 없는 오류 발생!"); }
                    return deletedCount;
                }

                if (!m_dbObject.DeleteRow(keys[i], true)) { return deletedCount; }

                deletedCount++;
                // Removes the row from the right table by its ac_ccode key, so the grid stays in
                // step with the database.
                GVar.Db.DataRowDelete(m_dtTableR, custCodes[i]);                    //DataRow Delete
            }

            return deletedCount;
        }

        /// <summary>
        /// 입력용 신규행 추가
        /// </summary>
        private DataRow AddNewRow()
        {
            // Year, office and account come from the last RefreshSheetRight call; creator and
            // updater are both the login user.
            DataRow newRow = m_dbObject.GetNewRow(m_dtTableR);
            newRow["yyyy"] = m_year;
            newRow["ocode"] = m_ocode;
            newRow["account_code"] = m_acntCode;
            newRow["data_creator"] = GVar.LoginUser.UserCode;
            newRow["data_updater"] = GVar.LoginUser.UserCode;
            return newRow;
        }
#endregion

#region Events
#region dataGrid1
        #region view 이벤트
        /// <summary>
        /// [이벤트]tableView_PreviewKeyDown - Enter Key(셀에디터로 들어가기 전 처리)
        /// </summary>
        private void tableView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter pressed while an editor is open in the co_name column is handled here.
            if (e.Key != Key.Return) { return; }

            //에디터가 열려있지 않을 경우는 처리안함
            if (dataGrid1.View.ActiveEditor == null) { return; }

            string[] endEditColumns = { "co_name" };                                //처리대상 컬럼 셋
            if (!endEditColumns.Contains(dataGrid1.CurrentColumn.FieldName)) { return; }   //처리대상 컬럼인지?

            string currValue = string.Empty;                                        //현재 선택된 셀값
            string editorValue = string.Empty;                                      //에디터 영역 입력된 값

            if (dataGrid1.GetFocusedValue() != null) { currValue = dataGrid1.GetFocusedValue().ToString(); }
            if (dataGrid1.View.ActiveEditor != null && dataGrid1.View.ActiveEditor.EditValue != null) { editorValue = dataGrid1.View.ActiveEditor.EditValue.ToString(); }

            // With both the cell and the editor empty, the value is set to 1 and back to empty, so
            // the untouched cell still counts as edited and its validation (the customer search)
            // can run.
            if (currValue == string.Empty && editorValue == string.Empty)
            {
                dataGrid1.View.ActiveEditor.EditValue = 1;
                dataGrid1.View.ActiveEditor.EditValue = string.Empty;
            }
        }
        #endregion

        #region Column 이벤트
        private void GridColumn_CoName_Validate(object sender, GridCellValidationEventArgs e)
        {
            // The typed text is the search term; null becomes an empty string.
            var findParams = new AcntCustomersFindWindow.Params(e.Value == null ? string.Empty : e.Value.ToString());
            var dbFind = new AccountCustTable.DataFind();
            var findDr = TableBase.ShowFindWindow(dbFind, findParams, Window.GetWindow(this));
            if (findDr != null)
            {
                DataRow dtRow = ((DataRowView)e.Row).Row;

                // A customer already in the right table is rejected, because ac_ccode is the
                // table's primary key.
                DataRow exist = m_dtTableR.Rows.Find(findDr["code"]);
                if(exist != null)
                {
                    e.IsValid = false;
                    e.ErrorContent = "이미 입력된 거래처입니다.";

                    MsgBox.ShowInformation(e.ErrorContent.ToString(), "");
                    return;
                }

                // The customer code goes onto the row, and the editor shows the chosen name, which
                // then commits as co_name and reaches tableView1_CellValueChanged.
                dtRow["ac_ccode"] = findDr["code"];
                dataGrid1.View.ActiveEditor.EditValue = findDr["co_name"];
            }
            else
            {
                // When the search is cancelled the editor closes; if Enter opened the search,
                // focus stays on this cell.
                dataGrid1.View.HideEditor();

                if (dataGrid1.IsEnterKeyPressed) { dataGrid1.StayCurrentCell(e); }  //Enter Key 입력으로 찾기창이 열릴 경우 현재 포커스 유지
            }
        }

        /// <summary>
        /// [이벤트]dataGrid1_CellValueChanged - 셀값 변경시 Event Raise
        /// </summary>
        private void tableView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            object value = e.Value;
            DataRow dtRow = ((DataRowView)e.Row).Row;
            // A cleared cell gets the non-null default for its column type, both in the row and in
            // the value compared below.
            if (value == DBNull.Value)
            {
                value = GVar.Db.GetDbNotNullValue(m_dtTableR.Columns[e.Column.FieldName].DataType);
                dtRow[e.Column.FieldName] = value;
            }

            //변경전 데이타와 변경후 데이타가 같을 경우 처리안함
            if (e.OldValue == value || e.OldValue.Equals(value)) { return; }

            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.", "");
                // In read-only mode the edit is undone; for the blank entry row this also puts
                // back a fresh blank row.
                RowRejectChanges(dtRow, e.RowHandle);
                return;
            }

            int listIndex = dataGrid1.GetListIndexByRowHandle(e.RowHandle);

            // An added row is inserted only when co_name commits; tableView1_ShowingEditor keeps
            // other columns closed until a customer is chosen.
            if (dtRow.RowState == DataRowState.Added)                               //추가
            {
                if (e.Column.FieldName != "co_name")                                //추가의 경우 거래처명 컬럼에서 처리
                    return;

                var addDr = dtRow;
                if (!m_dbObject.IsValidInput(SaveMode.ADDNEW, addDr))               //입력자료 검증
                {
                    if (m_dbObject.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(m_dbObject.LastInvalidErrMessage);              //[출력물]입력오류메시지
                    }
                    else
                    { MessageBox.Show("알 수 없는 오류 발생!"); }                   //[출력물]공통메시지 - 알 수 없는 오류 발생! 개발자에게 문의바람.

                    // A failed check restores the old cell value and leaves the row unsaved, so
                    // the user can retry.
                    addDr[e.Column.FieldName] = e.OldValue;

                    return;
                }

                if (m_dbObject.InsertRow(addDr, true))
                {
                    // After a successful insert a new blank row is appended, keeping exactly one
                    // entry row at the end.
                    AddNewRow();
                }
            }
            else
            {
                // A saved row still in edit holds its new value only in the proposed version;
                // EndEdit commits it so the update sees it.
                if (dtRow.RowState == DataRowState.Unchanged && dtRow.HasVersion(DataRowVersion.Proposed))
                {
                    dtRow.EndEdit();
                }

                if (!UpdateDetail(dtRow, e.Column.FieldName, listIndex))            //거래처 금액 수정 처리
                {
                    // A failed update puts back the row's last accepted values.
                    dtRow.RejectChanges();
                }
            }

            //금액 변경시 Summary 재계산
            if (e.Column.FieldName == "amt")
            {
                // Only amount changes affect the left row's entered total.
                RefreshCustSum();
            }
        }

        /// <summary>
        /// Rollback
        /// </summary>
        private void RowRejectChanges(DataRow dtRow, int _rowHandle)
        {
            if (dtRow.RowState == DataRowState.Added)
            {
                // RejectChanges on an added row removes it from the table, so a new blank row
                // replaces it and focus moves down to it.
                dtRow.RejectChanges();
                AddNewRow();

                tableView1.MoveNextRow();
            }
            else
            {
                dtRow.RejectChanges();
            }
        }

        private void RefreshCustSum()
        {
            double? sum;
            // More than one row means at least one customer row besides the blank entry row; for
            // example, amounts 300 and 200 give 500.
            if (m_dtTableR.Rows.Count > 1)
            {
                object compute = m_dtTableR.Compute("Sum(amt)", string.Empty);
                sum = (double)compute;
            }
            else
            {
                sum = null;
            }

            // The left row is found by the account_code key set in RefreshSheetLeft.
            var dr = m_dtTableL.Rows.Find(m_acntCode);
            if (dr == null) return;

            if(!sum.HasValue)
            {
                // With no customer rows left, input_amt goes back to null, matching what the left
                // query returns for such accounts.
                dr["input_amt"] = DBNull.Value;
                return;
            }

            dr["input_amt"] = sum;
        }

        /// <summary>
        /// 데이타테이블상의 row를 DB에 Update
        /// </summary>
        private bool UpdateDetail(DataRow _dtRow, string _fieldName, int _listindex)
        {
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.", "");
                return false;
            }

            // The updater is stamped before validation and saving, so the saved row records the
            // current user.
            _dtRow["data_updater"] = GVar.LoginUser.UserCode;

            var updDr = _dtRow;
            if (!m_dbObject.IsValidInput(SaveMode.EDIT, updDr))                     //입력자료 검증
            {
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);                  //[출력물]입력오류메시지
                }
                else
                { MessageBox.Show("알 수 없는 오류 발생!"); }                       //[출력물]공통메시지 - 알 수 없는 오류 발생! 개발자에게 문의바람.
                return false;
            }

            // Returns false on any failure so the caller can roll back the row.
            if (!m_dbObject.UpdateRow(updDr, true)) { return false; }

            return true;
        }

        #endregion

        #endregion

        #region DataGrid1
        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Keeps the grid's row selection in step with the focused row.
            dataGrid1.RowChangedSelection(e);                                       //선택로우 변경됨
        }

        /// <summary>
        /// [이벤트]Grid - CurrentColumnChange
        /// </summary>
        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            if (!this.IsLoaded) { return; }
            // Skipping runs only for Enter-driven moves, so mouse or Tab moves can still land on
            // read-only columns.
            if (!Keyboard.IsKeyDown(Key.Return) && !dataGrid1.IsEnterKeyPressed) { return; }    //사용자가 Enter Key로 입력시만 Tab이 이동되도록

            if (!IsTabStopColumn(e.NewColumn.FieldName))
            {
                // Moving on again raises this event for the next column, which is then checked the
                // same way.
                tableView1.MoveNextCell();
            }
        }

        private bool IsTabStopColumn(string _fieldName)
        {
            bool isTabStop = true;
            // A field with no column counts as not a tab stop.
            if (dataGrid1.Columns[_fieldName] == null)
                return false;

            // Only an explicit False for AllowEditing blocks a stop; True or Default leave it a
            // stop.
            if ((DevExpress.Utils.DefaultBoolean)dataGrid1.Columns[_fieldName].GetValue(ColumnBase.AllowEditingProperty)
            == DevExpress.Utils.DefaultBoolean.False)
                isTabStop = false;

            return isTabStop;
        }

        /// <summary>
        /// [이벤트]dataGrid1_ShowingEditor
        /// </summary>
        private void tableView1_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            DataRowView row = (DataRowView)e.Row;
            // Until a customer code is set, only the co_name editor can open, so a customer must
            // be chosen before an amount.
            if(row["ac_ccode"].ToString() == string.Empty && e.Column.FieldName != "co_name")
            {
                e.Cancel = true;
                return;
            }
        }
        #endregion
#endregion
    }
}
