/*
 * Lists set-off slips from the receive table in a grid and lets the user add, edit, delete, print
 * and export them. The list is limited to the login user's office, a date range and optionally one
 * customer, and the query filters on dealtype 4, which the query labels 상계. Loading sets the date
 * range to the current month, and first render checks view authority, counts rows and runs the
 * first query. Add and edit open RecvPaySlipSaveWindow, then re-read only the saved row through
 * RefreshSheetRow, so m_dtTable and m_countAll stay in step without a full requery. Delete checks
 * the closing date, then reverses both customer balances and removes the receive row and its
 * matching payment set-off row in one transaction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DevExpress.Xpf.Grid;

using J3Main.DbObject;

using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.Modules;
using J3Main.Properties;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// 입출금 전표리스트
    /// 
    /// 수불의 Grid 리스트, Param 설정 및 Call에 쓰임
    /// 
    /// </summary>
    public partial class RecvPaySlipManageUC : MdiChildCommon
    {
        // 멤버
        private RecvPayTable m_dbObject = null;
        /// <summary>
        /// Replaced on every query; the previous table is disposed first, and RefreshSheetRow and
        /// DataDelete change this same instance in place.
        /// </summary>
        private DataTable    m_dtTable = null;              // 폼에 보여지는 데이터
        /// <summary>
        /// Stays -1 until Window_ContentRendered counts rows; after that only add and delete change
        /// it, and later queries do not read it again.
        /// </summary>
        private int m_countAll = -1;                        // 전체 데이터 수
        /// <summary>
        /// Used both in the row count and as the FROM table in GetSqlSelect, so both read the same
        /// table.
        /// </summary>
        private string MainTable = string.Empty;            // [필수체크]메인테이블명 초기화
        
        /// <summary>
        /// The form config must be created before the grid config, because the grid config is
        /// looked up by the form config's ID.
        /// </summary>
        private IConfigManager m_cfgForm = null;            // 폼 설정환경
        private IConfigManager m_cfgGrid = null;            // 그리드 설정환경

        public RecvPaySlipManageUC()
        {
            InitializeComponent();

            m_dbObject = new RecvPayTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            // Set after the configs but before any handler runs, so Window_ContentRendered and
            // every query already see the table name.
            MainTable = "receive"; // [필수체크] 메인테이블명 입력

        }

        /// <summary>
        /// 로딩시
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the form closes before it is ever shown and none of
            // the setup below runs.
            if (!LoadedCommon(m_cfgForm))
            {
                Close(); //최초 보이기 전에 닫습니다.
                return;
            }
            CustomersFindWindow.Params ccodeparam =
                                        new CustomersFindWindow.Params("");
            // Customer lookups are limited to the login user's office, the same office filter that
            // btnQuery_Click applies.
            ccodeparam.Ocode = GVar.LoginUser.OfficeCode;
            fbCustomers.Parms = ccodeparam;
            // Subtracts (day - 1) days to move to the first of the month; for example, day 17
            // minus 16 days gives day 1.
            dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays(1 - dtpDate.SelectedDate1.Day);
            // Adding one month and then subtracting that later date's day number lands on the last
            // day of the original month. For example, the 15th plus one month is the next month's
            // 15th, and going back 15 days gives the last day of the starting month.
            dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-dtpDate.SelectedDate2.AddMonths(1).Day);
            // Restores the saved row-limit setting before the first query, which btnQuery_Click
            // reads through searchLimitBox.
            searchLimitBox.Setting(m_cfgForm);
            InitSpread();
        }

        /// <summary>
        /// 그리드 Setting
        /// 숫자 속성을 지정함.
        /// 
        /// </summary>
        private void InitSpread()
        {
            // Applies the saved grid layout from m_cfgGrid; Window_Closing saves it back with
            // MjSaveLayout.
            dataGrid1.SetMjStyle(m_cfgGrid, this,
                                 MjDataGrid.MjDataGridStyle.CustomColumnChooser);

            // 숫자형식에 콤마 표시함.
            dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("dc", GVar.ConfigDB.OptPriceDecNum, false, false, true);
            dataGrid1.SetColumnTypeNumber("total", GVar.ConfigDB.OptPriceDecNum, false, false, true);
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // View authority is checked at render time, not at load; if it fails the form closes
            // before the count and the first query.
            if (!GVar.Auth.CheckAuth(this.GetType().Name,
                                 AuthorityType.VIEW_OR_USE, false))
            {
                this.Close();
                return;
            }

            dtpDate.Focus();

            // 전체 데이터 수 조사함.
            m_countAll = GVar.Db.GetRowCount(MainTable, " dealtype = 4", false);

            // Raising the Click event runs btnQuery_Click as if the button had been pressed, so
            // the first list uses the default month range.
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// 닫힘전에 발생
        /// </summary>
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 단축키 처리
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Each shortcut acts only when no modifier key is held, and marks the key handled so
            // the focused control does not also act on it.
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2: // 추가
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnAdd);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F3: // 수정
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnEdit);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F4: // 삭제
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F5: // 조회
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F7: // 출력
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.F8: // 엑셀
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.Escape: // 닫기
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 출력 버튼
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent printContent = new MjDataGridPrintContent();
            printContent.Header.Title = this.Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            printContent.IsLandscape = true;
            // Prints in landscape, with the form title as the header and the office name on the
            // left.
            dataGrid1.PrintDialog(printContent);
        }

        /// <summary>
        /// 엑셀 버튼
        /// 
        /// -그리드 데이터 엑셀 저장
        /// 
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        /// <summary>
        /// 닫기 버튼
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 조회 버튼
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Each WHERE clause below starts with a four-character connector such as " AND" or "
            // and", and the first one is removed later.
            string sql = GetSqlSelect();
            string where = string.Empty;

            where += string.Format(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);

            // 거래일자
            where += string.Format(" and m.dealdate between #{0}# and #{1}#",
                                    dtpDate.Text1, dtpDate.Text2);

            // 거래처코드
            if (fbCustomers.Code != "")
            {
                int ccode;
                // If parsing fails, ccode stays 0, so the filter becomes m.ccode = 0 instead of
                // being skipped.
                int.TryParse(fbCustomers.Code, out ccode);
                where += string.Format(" and m.ccode = {0}", ccode);
            }

            // 거래유형 (상계)
            where += string.Format(" AND m.dealtype = {0}", 4);

            // The office clause is always added, so this branch always runs.
            if (where != string.Empty)
            {
                // Substring(4) drops the leading " AND"; for example " AND m.ocode = 3 and ..."
                // becomes " m.ocode = 3 and ...", giving "WHERE m.ocode = 3 and ...".
                sql += " WHERE" + where.Substring(4);
            }

            sql += " ORDER BY m.nidx";

            // The row limit wraps the finished query, including ORDER BY, so the limit keeps the
            // lowest nidx values.
            if (searchLimitBox.IsChecked)
            {
                sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue());
            }

            // 폼에 보여지는 데이터
            if (m_dtTable != null)
            {
                // The grid still points at the old table here, and ItemsSource is rebound to the
                // new table below.
                m_dtTable.Dispose();
            }

            // 1. 데이터베이스에서 데이터를 가져옮, 불필요한 Key조사기능 뺌.
            m_dtTable = GVar.Db.GetDataTable(sql, true, false);

            // 2. 데이터베이스 결과에 PrimaryKey설정
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "nidx" });

            // 3. 화면에 데이터 바인드
            dataGrid1.ItemsSource = m_dtTable;

            // 4. 데이터 수 보이기
            RefreshDataCount();

            // 조회결과가 없으면, 메시지 출력
            if (m_dtTable.Rows.Count == 0)
            {
                // An empty result still binds the empty table and updates the counts before the
                // message appears.
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
            }
        }

        /// <summary>
        /// 쿼리문
        /// 
        /// 상계에서만 필요한 조회 칼럼이 존재하기 때문에 절대 수정하면 안됨!
        /// 
        /// </summary>
        /// <returns></returns>
        private string GetSqlSelect()
        {
            // RefreshSheetRow uses this same SELECT, so single re-read rows have the same columns
            // as m_dtTable and can be imported or overwritten. The INNER JOINs drop any row with
            // no matching customer or no code_dictionary entry in category 6; the other lookups
            // are LEFT JOINs and give null names.
            string result = @" SELECT  m.nidx, m.dealdate, m.ocode, m.ccode, c.comp_name, 
 c.comp_alias, m.amount, m.dc, m.dealtype, d.name as dealtypename, 
 m.fee, m.total, m.subcode, m.submemo, m.expiredate, 
 m.charge_code, e3.name AS charge_name, 
 m.remarks, m.dealidx, m.input_type,
 m.billnote_code, bi.code as billnote_name, 
 m.card_code, cc.name as card_name, 
 m.bankbook_code, bb.name as bank_name, 
 m.`savepoint`, 
 m.usepoint, 
 m.data_creator, e2.name AS data_creator_name, 
 m.data_updater, e1.name AS data_updater_name, 
 m.data_updated, m.data_created 
 from " + MainTable + @" m 
 INNER JOIN customers c ON m.ccode = c.code 
 INNER JOIN code_dictionary d on (m.dealtype = d.code and d.cate_code = 6) 
 LEFT JOIN employees e1 ON m.data_updater = e1.code 
 LEFT JOIN employees e2 ON m.data_creator = e2.code 
 LEFT JOIN employees e3 ON m.charge_code = e3.code 
 LEFT JOIN billnote bi ON m.billnote_code = bi.code 
 LEFT JOIN credit_card cc on m.card_code = cc.nidx 
 LEFT JOIN bankbook bb on m.bankbook_code = bb.nidx ";

            return result;
        }

        /// <summary>
        /// 수정 버튼
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the focused row's key; with no usable focused row the user is told to select
            // one.
            string nidx = GetRowKey(dataGrid1.View.FocusedRowHandle);
            if (nidx == null)
            {
                MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
                return;
            }

            bool? dresult = null;
            dresult = new RecvPaySlipSaveWindow(SaveMode.EDIT)
            {
                Owner = this.Owner,
                Nidx = nidx            
            }.ShowDialog();

            // Only a true dialog result refreshes the row; cancel or a null result leaves the grid
            // unchanged.
            if (dresult == null || dresult == false) return;

            RefreshSheetRow(nidx, SaveMode.EDIT);
        }

        /// <summary>
        /// 그리드 로우 갱신함. 변경된 데이터가 있으면 UPDATE해줌.
        /// </summary>
        /// <param name="_nidx"></param>
        /// <param name="_savemode"></param>
        private void RefreshSheetRow(string _nidx, SaveMode _savemode)
        {
            // _nidx is placed straight into the WHERE clause, so the caller must pass the numeric
            // key read from the grid or the save window.
            string sql = string.Format("{0} WHERE m.nidx = {1}",
                                        GetSqlSelect(),
                                        _nidx);

            DataRow drow = GVar.Db.GetDataRow(sql);
            // If the row is not found, for example because it no longer matches a join, the grid
            // is left unchanged.
            if (drow == null) return;

            switch (_savemode)
            {
                case SaveMode.ADDNEW:
                    // 새로 추가된 데이터는 폼에 데이터만 추가함. (중복 될 수 없음)
                    m_dtTable.ImportRow(drow);
                    // ImportRow appends at the end of the table, so the new row is the last list
                    // index and is selected.
                    dataGrid1.SelectedItem = dataGrid1.GetRowByListIndex(m_dtTable.Rows.Count - 1);
                    // Keeps the overall total in step without counting the table again.
                    m_countAll++;
                    RefreshDataCount();
                    break;

                case SaveMode.EDIT:
                    // 업데이트된 경우는 기존 데이터에 덮어씀.
                    GVar.Db.DataRowOverwrite(drow, m_dtTable);
                    break;
            }
        }

        /// <summary>
        /// 추가 버튼
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // 새로 입력하기
            bool? dresult = null;
            // With the continue option the dialog can save several slips. Each save calls
            // SaveWindowHandler, which adds the row to the grid while the dialog is still open.
            dresult = new RecvPaySlipSaveWindow(SaveMode.ADDNEW)
            {
                Owner = this.Owner,
                IsShowContinue = true,
                CallerHandler = SaveWindowHandler,
            }.ShowDialog();

            if (dresult != null && dresult == false) return;
            // 추가인 경우에는 곧바로 데이터 입력창이 사라짐.(외부에서 작업실행)
        }

        /// <summary>
        /// (신규또는 계속입력에서)저장버튼이 클릭되면 호출됨
        /// </summary>
        /// <param name="_nidx">중복번호</param>
        /// <param name="_saveMode">입력모드</param>
        private void SaveWindowHandler(string _nidx, SaveMode _saveMode)
        {
            // Passes the mode through, so new slips are appended and edited ones are overwritten.
            RefreshSheetRow(_nidx, _saveMode);
        }

        /// <summary>
        /// 삭제 버튼
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Delete authority is checked before the row is even looked up; without it nothing
            // happens.
            if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL, false))
            {
                return;
            }

            DataDelete(dataGrid1.View.FocusedRowHandle);
        }

        /// <summary>
        /// 데이터베이스와 그리드의 삭제
        /// </summary>
        /// <param name="_rowHandle">위치</param>
        private bool DataDelete(int _rowHandle)
        {
            // The key comes from the grid, and the same row handle is then used to read the date,
            // customer and total from m_dtTable.
            string nidx = GetRowKey(_rowHandle);
            if (nidx == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }

            DateTime dealdate;                                      // 거래일자
            int ccode;                                              // 거래처
            double total;                                           // 총금액

            // 삭제할 데이터 로우 검색
            DataRow drow = m_dtTable.Rows[dataGrid1.GetListIndexByRowHandle(_rowHandle)];

            // These values are parsed from text, so a null or malformed cell throws here before
            // anything is changed.
            ccode   = int.Parse(drow["ccode"].ToString());                  // 거래처 코드
            dealdate = DateTime.Parse(drow["dealdate"].ToString());         // 거래일자
            total   = double.Parse(drow["total"].ToString());               // 총금액


            // 마감체크
            if (DateTime.Compare(dealdate, GVar.ConfigDB.LastClosingDate) <= 0)
            {
                // Rows dated on or before the last closing date are refused, including one dated
                // exactly on that day, because Compare returns 0.
                string message = string.Format("마감일({0:yyyy-MM-dd}) 이전의 데이터기 때문에 변경, 등록 및 삭제할 수 없습니다.\n\n[마감해제] 후 처리가 가능합니다.",
                    GVar.ConfigDB.LastClosingDate
                    );
                MessageBox.Show(message, "확인");
                return false;
            }

            // Nothing has been changed yet, so answering No leaves both the database and the grid
            // as they were.
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "상계 삭제") == MessageBoxResult.No)
            {
                return false;
            }

            // The balances and both offset rows change in one transaction, so a step that fails
            // leaves all of them as they were.
            if (GVar.Db.RunInTransaction(() =>
            {
                // 수금 테이블의 거래처의 미수금/선수금 잔액 처리
                if (Before_Customers_Update(ccode, total, BizMode.SALE) == false)
                {
                    // Returning false from the delegate makes RunInTransaction report false, and
                    // the method returns false.
                    return false;
                }

                // 상계데이터 삭제
                if (m_dbObject.DeleteRow_Biz(nidx, false, BizMode.SALE, true) == false)
                {
                    // The receive-side set-off row is deleted after its customer's receivable
                    // balance has been adjusted.
                    return false;
                }

                // 지출 테이블의 거래처의 미수금/선수금 잔액 처리
                if (Before_Customers_Update(ccode, total, BizMode.BUY) == false)
                {
                    return false;
                }

                // 지출상계키 가져오기
                int key = SearchKey(ccode, dealdate.ToString("yyyy-MM-dd") , "payment");

                // SearchKey returns -1 when no payment set-off row, or more than one, matches the
                // customer and date, so an unclear match stops the delete.
                if (key == -1)
                {
                    MessageBox.Show("지출상계키를 가져오는 오류가 발생하였습니다.", "확인");
                    return false;
                };

                // 상계데이터 삭제
                return m_dbObject.DeleteRow_Biz(key.ToString(), false, BizMode.BUY, false);
            }) == false)
            {
                return false;
            }

            // The success message and the grid changes happen only after the whole transaction has
            // succeeded.
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);

            // 폼화면에 삭제하기
            GVar.Db.DataRowDelete(m_dtTable, nidx);
            // Focus goes back to the grid so the keyboard shortcuts and Enter-to-edit keep working
            // after the row is removed.
            dataGrid1.View.Focus();
            // Mirrors the increment in RefreshSheetRow so the overall total stays in step without
            // counting the table again.
            m_countAll--;
            RefreshDataCount();

            return true;
        }



        /// <summary>
        /// 상계키 가져오기
        /// </summary>
        /// <param name="_ccode"></param>
        /// <param name="_dealdate"></param>
        /// <param name="_sTName"></param>
        /// <returns></returns>
        private int SearchKey(int _ccode,string _dealdate, string _sTName)
        {

            // Finds the row in table _sTName with the same customer, the same date and
            // DealType.SETOFF. It returns its nidx only when exactly one row matches; otherwise it
            // returns -1.
            int key = -1;
            string sql = string.Empty;
            DataTable dtTable = null;

            sql =
                @" select nidx from " + _sTName +
                @" where";

            sql += @" ccode = " + _ccode;

            // The date is placed between # delimiters, the same way btnQuery_Click writes its date
            // range.
            sql += @" and dealdate = #" + _dealdate + "#";

            sql += @" and dealtype = " + (int)DealType.SETOFF;  //상계

            dtTable = GVar.Db.GetDataTable(sql);

            // Zero or several matches both give -1, so the caller never has to pick between
            // several candidate rows.
            if (dtTable.Rows.Count == 1)
            {
                DataRow dr1 = dtTable.Rows[0];
                key = int.Parse(dr1["nidx"].ToString());
            }

            return key;
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void cmbOfficeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection events where nothing was deselected, so setting the first value does
            // not start a query.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// 그리드의 현재행의 Key를 가져옮
        /// 
        /// </summary>
        /// <param name="_rowHandle">그리드의 행번호</param>
        /// <returns></returns>
        private string GetRowKey(int _rowHandle)
        {
            // A negative handle returns null before the grid is asked for a row.
            if (_rowHandle < 0)     // 행번호가 '음수'
            {
                return null;        // 데이터 없음
            }

            // 그리드에서 행번호에서 데이터를 얻음.
            DataRowView dr = dataGrid1.GetRow(_rowHandle) as DataRowView;
            if (dr == null)
            {
                return null;        // 데이터 없음
            }

            // Reads whichever column m_dbObject names as its key, which must match the nidx
            // primary key set on m_dtTable.
            return dr.Row[m_dbObject.KeyField].ToString();
        }

        /// <summary>
        /// 데이터셋 건수 표시하기
        /// </summary>
        private void RefreshDataCount()
        {
            // 전체건수
            txtDataCntAll.Text    = m_countAll.ToString("#,##0");

            // 조회건수
            txtDataCntActive.Text = m_dtTable.Rows.Count.ToString("#,##0");
        }

        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click opens the edit dialog.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            ControlsUtil.PerformClick(btnEdit);
        }

        private void dataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter is marked handled first, so the grid does not also move to the next row, and
            // then it opens the focused row for editing.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                ControlsUtil.PerformClick(btnEdit);
            }
        }

        private void fbCustomers_AfterFind(object sender, bool succ)
        {
            // The list is queried again after every customer lookup, whether or not the lookup
            // found a customer.
            btnQuery.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// 거래처 테이블 미수금/선수금 잔액 처리
        /// </summary>
        /// <param name="_ccode">거래처 코드</param>
        /// <param name="_total">거래 금액</param>
        /// <param name="_bizmode">BizMode(판매, 구매)</param>
        /// <returns></returns>
        private bool Before_Customers_Update(int _ccode, double _total, BizMode _bizmode)
        {
            // BUY adds _total to cur_arrear and SALE adds it to cur_recvbl for the customer; for
            // example, a total of 50000 adds 50000 to that balance. Any other mode runs no SQL and
            // returns true.
            string sql = string.Empty;

            if (_bizmode == BizMode.BUY)
            {
                sql = "UPDATE customers SET " +
                                " cur_arrear = cur_arrear + " + _total +
                                " where code = " + _ccode;
            }

            // 거래처 테이블의 해당 거래처 데이터 수정
            else if (_bizmode == BizMode.SALE)
            {
                sql = "UPDATE customers SET " +
                                " cur_recvbl = cur_recvbl + " + _total +
                                " where code = " + _ccode;
            }

            if (sql != string.Empty)
            {
                // If no customer row was updated, for example because the code does not exist,
                // false is returned, which ends the delete transaction.
                if (GVar.Db.ExecuteNonQuery(sql) <= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
