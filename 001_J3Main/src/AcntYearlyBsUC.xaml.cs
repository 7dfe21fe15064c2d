/*
 * Loads one office's yearly balance rows for a chosen year, joined with account names, into a
 * grid. Users add, edit and delete rows there, and each change is written straight to the
 * database, while section totals for assets, liabilities and equity are recomputed from the loaded
 * rows. A query, started by the button, F5, a year change or the first render, runs RefreshSheet
 * and then RefreshSum. Cell edits pass through CellValueChanged, which inserts the trailing blank
 * row or updates an existing row field by field. RefreshSheet sets m_year and m_ocode, and new
 * rows, deletes and the print header all read them, so a query must run before any of those.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 대차대조표 데이터 등록
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class AcntYearlyBsUC : MdiChildCommon
    {
        /// <summary>
        /// Source table for RefreshSheet; it is joined with accounts on account_code to bring in
        /// the name, balance side and category code.
        /// </summary>
        private const String TABLE_NAME = "account_yearly_bs";

        /// <summary>
        /// Wrapper used to create blank rows, validate input and insert, update or delete records;
        /// its KeyField3 names the per-row key used when deleting.
        /// </summary>
        private AccountYearlyBsTable m_dbObject;
        /// <summary>
        /// Rows bound to the grid, plus one trailing Added row used for entry; after loading it is
        /// keyed on account_code, so Rows.Find can spot duplicates.
        /// </summary>
        private DataTable m_dtTable;

        /// <summary>
        /// Form and grid layout settings; the grid settings are looked up by the form settings' ID,
        /// so the form settings must be read first.
        /// </summary>
        private IConfigManager m_cfgForm, m_cfgGrid;
        /// <summary>
        /// Set in ContentRendered when input authority is missing; CellValueChanged and
        /// UpdateDetail check it again, so an edit that still arrives is refused.
        /// </summary>
        private Boolean m_isReadOnlyAuth;

        // Current working program status..
        private int m_year;
        /// <summary>
        /// Year and office of the loaded data, written only by RefreshSheet and read by AddNewRow,
        /// DeleteDetail and the print header.
        /// </summary>
        private int m_ocode;

        public AcntYearlyBsUC()
        {
            InitializeComponent();

            this.m_isReadOnlyAuth = false;

            this.m_dbObject = new AccountYearlyBsTable(GVar.Db);

            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, (int)IConfigManager.UIType.WPF_FORM);
            this.m_cfgGrid = GMod.GetUserGridConfig(this.m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the common load step fails, the window closes and the controls are never
            // initialised.
            if(!this.LoadedCommon(this.m_cfgForm))
            {
                this.Close();
                return;
            }

            if(!this.InitControls())
            {
                this.Close();
            }
        }

        private Boolean InitControls()
        {
            this.InitSpread();

            // Ten years counted back from last year, newest first: with a current year Y, the list
            // runs from Y-1 down to Y-10.
            int[] years = new int[10];

            // set year back 1 year
            for(int i = 0; i < years.Length; ++i)
                years[i] = DateTime.Today.Year - i - 1; 

            this.cmbYear.ItemsSource = years;
            // This first selection raises SelectionChanged with no removed items, which
            // cmbYear_SelectionChanged ignores, so the first query waits for ContentRendered and
            // its authority check.
            this.cmbYear.SelectedIndex = 0; // 제일 최근 데이터부터 보여주기.

            return true;
        }

        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ROW_NUMBERS_ONLY, MjDataGrid.CustomSummaryType.MANUAL, true);

            // 입력자, 수정자는 ComboBoxCell 지정. 사원리스트는 콤보박스에서 매번 DB 긁어오기는 비용이 크니
            // 이 Grid가 단독 사용하는 Window이므로 이렇게 Static하게 한방에 가지고 온다.
            this.cmbColDataCreator.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            this.cmbColDataUpdater.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);

            // The amount columns use the configured number of decimals, both in the cells and in
            // the footer totals added below.
            this.dataGrid1.SetColumnTypeNumber("dr_amt", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.SetColumnTypeNumber("cr_amt", GVar.ConfigDB.OptAmtDecNum);

            this.dataGrid1.AddTotalSummary("dr_amt", GVar.ConfigDB.OptAmtDecNum);
            this.dataGrid1.AddTotalSummary("cr_amt", GVar.ConfigDB.OptAmtDecNum);
        }

        // Window가 Show하고 나면...
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view authority the window closes before any data is queried.
            if(!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE))
            {
                this.Close();
                return;
            }

            // Without input authority the grid stops editing and delete is disabled; the flag also
            // guards the write paths.
            if(!GVar.Auth.GetValue(this.GetType().Name, AuthorityType.INPUT)) // 등록 권한이 없다면...
            {
                this.m_isReadOnlyAuth = true;

                // 입력, 수정 못하도록 막아버린다.
                this.tableView1.AllowEditing = false;

                // 삭제도 불가.
                this.btnDel.IsEnabled = false;
            }

            // Runs the first query through the button handler, so the year at index 0 is loaded.
            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Window_Closing(object sender, ItemCancelEventArgs e)
        {
            // Saves the form settings first, then the grid layout.
            this.ClosingCommon(this.m_cfgForm);

            this.dataGrid1.MjSaveLayout();
        }

        // Form Keyboard는 여기서 처리하자.
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F4, F5, F7 and F8 act only with no modifier keys, and each marks the key handled so
            // the grid does not process it as well.
            if(e.Key == Key.F4 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnDel);
                e.Handled = true;
                return;
            }

            if(e.Key == Key.F5 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnQuery);
                e.Handled = true;
                return;
            }

            if(e.Key == Key.F7 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnPrint);
                e.Handled = true;
                return;
            }

            if(e.Key == Key.F8 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                ControlsUtil.PerformClick(this.btnExcel);
                e.Handled = true;
                return;
            }

            if(e.Key == Key.Escape)
            {
                // While a cell editor is open, Escape is left to the grid and the form stays open.
                if(dataGrid1.View.ActiveEditor != null) return; // 이렇게 함으로써 그리드 내부 편집모드 취소는 그리드에서 하고, 폼 종료는 별도로 처리

                if(e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    ControlsUtil.PerformClick(this.btnClose);
                    e.Handled = true;
                    return;
                }
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // The success message appears whenever at least one row was removed, even if deletion
            // stopped partway.
            int count = this.DeleteDetail();

            if(count > 0)
                MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjWpfControls.MjDataGridPrintContent printData = new MjWpfControls.MjDataGridPrintContent();

            printData.Header.Title = this.Title;
            printData.Header.LeftText = GVar.LoginUser.OfficeName;
            // The year shown comes from m_year, the last loaded year, and not directly from the
            // combo box.
            printData.Header.CenterText = $"( 전기 년도: {this.m_year} )";

            this.dataGrid1.PrintDialog(printData, false);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(this.dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is a boxed int taken from the years array built in InitControls.
            int year = (int)this.cmbYear.SelectedItem;

            // Totals are recomputed only when RefreshSheet reports that the table loaded.
            if(this.RefreshSheet(year, GVar.LoginUser.OfficeCode))
                this.RefreshSum();

            this.dataGrid1.View.Focus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the item list is first bound, RemovedItems is empty; skipping that case avoids
            // a query before ContentRendered has checked authority.
            if(e.RemovedItems.Count == 0) return; // 아이템 목록 바인드 될 때...

            this.btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // 기준년도와 센터코드로 해당 데이터 가져옴.
        private bool RefreshSheet(int _year, int _ocode)
        {
            // 보고서 인쇄용
            this.m_year = _year;
            // Stored before the query runs, because AddNewRow below stamps the new blank row with
            // these values.
            this.m_ocode = _ocode;

            // The old selection is cleared because the grid's source is about to be replaced.
            this.dataGrid1.SelectedItems.Clear();

            StringBuilder query = new StringBuilder();

            query.Clear();
            query.Append("SELECT a.*");
            query.Append(", b.name AS account_name, b.balance_side, b.cate_code");
            // Year and office are integers placed into the WHERE clause, and rows come back
            // ordered by account code.
            query.AppendFormat(" FROM {0} a", AcntYearlyBsUC.TABLE_NAME);
            query.Append(" INNER JOIN accounts b ON a.account_code=b.code");
            query.AppendFormat(" WHERE a.yyyy={0}", _year);
            query.AppendFormat(" AND a.ocode={0}", _ocode);
            query.Append(" ORDER BY a.account_code");

            String qry = query.ToString();

            // The previous table is disposed before its replacement is loaded.
            if(this.m_dtTable != null)
            this.m_dtTable.Dispose();

            this.m_dtTable = GVar.Db.GetDataTable(qry, true, false);

            // A null result means nothing was loaded; the method returns false, so the caller
            // skips the totals.
            if(this.m_dtTable == null) return false;

            // Keying on account_code lets Rows.Find in the account validator reject a second row
            // with the same account, and lets DataRowDelete remove a row by its key.
            GVar.Db.CreateTablePrimaryKey(this.m_dtTable, new String[] { "account_code" }); // PK 지정

            this.dataGrid1.ItemsSource = this.m_dtTable;

            // The blank Added row at the end is where new accounts are entered; DeleteDetail
            // relies on it being present, which makes Rows.Count equal 1 in an empty year.
            AddNewRow();

            // 마지막 빈 행으로 이동. (바로입력 불가능하니..)
            this.tableView1.MoveLastRow(); // MoveLast..

            // Focus goes to the account_name cell of the blank row, the only cell ShowingEditor
            // allows while account_code is empty.
            if(this.dataGrid1.CurrentColumn != this.dataGrid1.Columns["account_name"])
            {
                this.dataGrid1.CurrentColumn = this.dataGrid1.Columns["account_name"];
            }

            // 계정과목 입력가능하도록 셀 포커싱 
            this.dataGrid1.SelectItem(this.dataGrid1.View.FocusedRowHandle);

            return true;
        }

        /// <summary>
        /// Returns how many rows were removed from both the database and the table, and stops at
        /// the first failure; rows deleted before that stay deleted.
        /// </summary>
        private int DeleteDetail()
        {
            if(!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.DEL)) return 0;
            // Requires delete authority and at least one real row besides the blank entry row.
            if(this.m_dtTable.Rows.Count <= 1) return 0; // 삭제할 레코드가 없으면... 신규입력행만 존재할 시 Count는 '1'

            Boolean stayCurrRow;
            // SelectRowsToDelete settles which grid rows are selected; when stayCurrRow comes back
            // true, that selection is undone if the user answers No.
            if(TableBase.SelectRowsToDelete(this.dataGrid1, this.m_dtTable, out stayCurrRow) == false)
            {
                return 0;
            }

            String caption = "삭제";
            String message = $"{Properties.Resources.MSG_DEL_YN}\n\n({this.dataGrid1.SelectedItems.Count}건 선택됨)";

            if(MsgBox.ShowYesNo(message, caption) == MessageBoxResult.No)
            {
                if(stayCurrRow)
                    this.dataGrid1.UnselectAll();
                return 0;
            }

            // Keys are collected before any row is removed, so the loop below never walks
            // SelectedItems while rows are leaving the table.
            String[] arrKey = new String[this.dataGrid1.SelectedItems.Count];

            int n = 0;

            // 삭제실행
            foreach(DataRowView drview in this.dataGrid1.SelectedItems)
            {
                arrKey[n++] = drview[m_dbObject.KeyField3].ToString(); // PK의 3번쨰 필드
            }

            ProgressDialog prog = null;

            // A progress dialog is shown only when more than one row is being deleted.
            if(arrKey.Length > 1)
            {
                prog = new ProgressDialog();
                prog.Show(this.Owner, "삭제중...", arrKey.Length);
            }

            int cnt = 0;

            for(int i = 0; i < arrKey.Length; ++i)
            {
                // Each key is checked and then deleted with the loaded year and office; with three
                // keys where the second fails, the method returns 1 and keys two and three stay in
                // the grid.
                if(!m_dbObject.IsValidDelete(this.m_year.ToString(), this.m_ocode.ToString(), arrKey[i]))
                {
                    if(prog != null)
                        prog.Close();
                    return cnt;
                }

                if(!m_dbObject.DeleteRow(this.m_year.ToString(), this.m_ocode.ToString(), arrKey[i], true))
                {
                    if(prog != null)
                        prog.Close();
                    return cnt;
                }

                cnt++;

                // DataTable에서도 DataRow 삭제
                GVar.Db.DataRowDelete(this.m_dtTable, arrKey[i]);

                if(prog != null)
                    prog.Increase();
            }

            if(prog != null)
                prog.Close();

            return cnt;
        }

        /// <summary>
        /// Creates the blank entry row through m_dbObject.GetNewRow and stamps it with the loaded
        /// year, the office and the current user as creator and updater; m_year and m_ocode must
        /// already be set.
        /// </summary>
        private DataRow AddNewRow()
        {
            DataRow dtRow = this.m_dbObject.GetNewRow(this.m_dtTable);

            dtRow["yyyy"] = this.m_year;
            dtRow["ocode"] = this.m_ocode;
            dtRow["data_creator"] = GVar.LoginUser.UserCode; // 입력자
            dtRow["data_updater"] = GVar.LoginUser.UserCode; // 최종수정자

            return dtRow;
        }

        private void tableView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reacts only to Enter while an editor is open in account_name or charge_name.
            if(e.Key != Key.Return) return;

            if(this.dataGrid1.View.ActiveEditor == null) return;

            string[] finds = { "account_name", "charge_name" };
            if(!Enumerable.Contains(finds, this.dataGrid1.CurrentColumn.FieldName)) return;

            string selVal = string.Empty;
            string editVal = string.Empty;

            // selVal is the focused cell's stored value, and editVal is the text currently in the
            // editor.
            if(this.dataGrid1.GetFocusedValue() != null)
                selVal = this.dataGrid1.GetFocusedValue().ToString();

            if(this.dataGrid1.View.ActiveEditor != null && this.dataGrid1.View.ActiveEditor.EditValue != null)
                editVal = this.dataGrid1.View.ActiveEditor.EditValue.ToString();

            // 'Enter'키가 눌렸시점에 이미 데이터 테이블에서 180214("부대비용") (가 SelectedValue로 잡혀있다.
            // 이럴 경우 데이터에디터에서 '180214("부대비용")' 이렇게 그대로 입력되지 않도록 Enter키 강제로 씹어먹기...
            if(selVal == string.Empty && editVal == string.Empty)
            {
                // When both are empty, the editor is set to 1 and then back to empty, so the
                // second assignment is a real change and the editor ends up blank.
                this.dataGrid1.View.ActiveEditor.EditValue = 1;
                this.dataGrid1.View.ActiveEditor.EditValue = string.Empty; // 강제로 입력 없애기
            }
        }

        private void GridColumn_AccountName_Validate(object sender, GridCellValidationEventArgs e)
        {
            // The finder opens seeded with the typed text and only offers asset, liability and
            // shareholders' equity accounts.
            AcntFindWindow.Params param = new AcntFindWindow.Params((e.Value == null) ? string.Empty : e.Value.ToString());
            param.AccountKinds = new SByte[] {
                (SByte)AccountKinds.ASSETS,
                (SByte)AccountKinds.LIBILITIES,
                (SByte)AccountKinds.SHAREHOLDERS_EQUITY,
            };

            IFindBox findBox = new AccountsTable.DataFind();
            // ShowFindWindow returns the picked account row, or null when nothing was chosen.
            DataRow dr = TableBase.ShowFindWindow(findBox, param, Window.GetWindow(this));

            if(dr != null)
            {
                DataRow dtRow = ((DataRowView)e.Row).Row;

                // 이미 지정된 계정과목 있으면 kill.
                DataRow findRow = this.m_dtTable.Rows.Find(dr["code"]);

                if(findRow != null)
                {
                    // 이미 존재하는 계정과목이면 리턴.
                    e.IsValid = false;
                    e.ErrorContent = "이미 입력된 계정과목 입니다.";
                    MsgBox.ShowInformation(e.ErrorContent.ToString());
                    return;
                }

                // balance_side later decides which amount column can be edited, and cate_code
                // drives the LIKE filters in RefreshSum; the editor then shows the account name
                // instead of the typed text.
                dtRow["account_code"] = dr["code"];
                dtRow["balance_side"] = dr["balance_side"]; // 계정과목에서 가져옴.
                dtRow["cate_code"] = dr["cate_code"]; // 계정범주 코드
                this.dataGrid1.View.ActiveEditor.EditValue = dr["name"];
            }
            else
            {
                // When nothing was picked, the editor is closed without changing the row.
                this.dataGrid1.View.HideEditor();

                // 이게 Esc키의 취소이벤트냐, Enter키의 밸리데이션 체크 이벤트냐에 따라서...
                if(this.dataGrid1.IsEnterKeyPressed) // 밸리데이션 로직에서 ValidationError 이벤트가 날라올 시...
                {
                    // 이 로직이 없으면 밸리데이션 CallBack이 불려도 CurrentCell은 변경 되지 않고, 오류상태인 채로 무한정 유지된다.
                    this.dataGrid1.StayCurrentCell(e);
                }
            }
        }

        private void tableView1_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // Every cell edit lands here: clearing a value, checking authority, then inserting the
            // entry row or updating an existing row, and finally refreshing totals.
            Object value = e.Value;
            DataRow dtRow = ((DataRowView)e.Row).Row;

            // A cleared non-amount cell gets the type's not-null default written back, while
            // cleared amount cells stay DBNull, which the SUM in SumBalance leaves out.
            if(value == DBNull.Value)
            {
                string[] finds = { "dr_amt", "cr_amt" };
                if(!Enumerable.Contains(finds, e.Column.FieldName))
                {
                    value = GVar.Db.GetDbNotNullValue(m_dtTable.Columns[e.Column.FieldName].DataType);
                    dtRow[e.Column.FieldName] = value;
                }
            }

            // 원래의 값(e.OldValue)과 바뀐 값(value)이 Null 또는
            // CellValueChanged 가 불리며 double 형이 string 으로 천단위 끊기는 문제에 대해서 Equals 로 체크..
            if(e.OldValue == value || e.OldValue.Equals(value)) return;

            // 읽기전용 권한이면 입력 불가
            if(this.m_isReadOnlyAuth)
            {
                // Read-only users see a message and the edit is rolled back through
                // RowRejectChanges.
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                this.RowRejectChanges(dtRow, e.RowHandle);
                return;
            }

            // The list index is only passed on to UpdateDetail.
            int index = this.dataGrid1.GetListIndexByRowHandle(e.RowHandle);

            // The Added row is the entry row, and it is inserted only when account_name changes;
            // by then the validator has already filled account_code, balance_side and cate_code.
            if(dtRow.RowState == DataRowState.Added) // 입력행
            {
                if(e.Column.FieldName != "account_name")
                    return;

                DataRow dr = dtRow;

                // When validation fails, only the edited field goes back to its old value and the
                // row stays Added.
                if(!this.m_dbObject.IsValidInput(SaveMode.ADDNEW, dr))
                {
                    if(this.m_dbObject.LastInvalidErrMessage != String.Empty)
                    {
                        MessageBox.Show(this.m_dbObject.LastInvalidErrMessage);
                    }
                    else
                    {
                        MessageBox.Show("알 수 없는 오류 발생!");
                    }

                    // 원래 OldValue로 돌려버림.
                    dr[e.Column.FieldName] = e.OldValue;
                    return;
                }

                // After a successful insert, a fresh blank row is appended for the next account.
                if(this.m_dbObject.InsertRow(dr, true))
                {
                    AddNewRow(); // 다음건 입력을 위해 Row 추가.
                }
            }
            else // 그리드 기존 행, 즉 UPDATE 케이스
            {
                if(dtRow.RowState == DataRowState.Unchanged && dtRow.HasVersion(DataRowVersion.Proposed))
                {
                    // 바로 EndEdit을 치지 않고 그리드에서 일단 PostEditor()가 없이 셀이 바로 변경되면
                    // Key 또는 Unique 위반 에러가 발생한다. 그래서 이 경우(셀 값변경 후 포커싱이 벗어나지 않고
                    // 바로 조회 버튼을 누를 때) EndEdit을 치고 포커싱을 변경할 수 있게 한다.
                    // (변경된 후 조회 버튼을 누르면 그리드는 바로 SourceUpdate()가 불려서 PostEditor()가 없이 바로
                    // DataTable과 Row에 쓰려다 에러가 남.)
                    dtRow.EndEdit();
                }

                // If the update fails, RejectChanges undoes every pending change on the row,
                // including the data_updater stamp set in UpdateDetail.
                if(!this.UpdateDetail(dtRow, e.Column.FieldName, index))
                {
                    // 오류 발생시는 원복.
                    dtRow.RejectChanges();
                }
            }

            // 대차대조표 합계 갱신.
            this.RefreshSum();
        }

        /// <summary>
        /// RejectChanges on an Added row removes it from the table, so a new blank row is appended
        /// and focus moves to the next row to return to the entry line.
        /// </summary>
        private void RowRejectChanges(DataRow dtRow, int _rowHandle)
        {
            if(dtRow.RowState == DataRowState.Added)
            {
                dtRow.RejectChanges();

                // 추가 모드일 경우 한칸 뒤로 돌림과 동시에 신규입력 행을 추가
                AddNewRow();
                this.tableView1.MoveNextRow(); // 원래 행으로 이동
            }
            else
            {
                dtRow.RejectChanges();
            }
        }

        // 기존 행 Update
        private bool UpdateDetail(DataRow _dtRow, String _fieldName, int _listindex)
        {
            // 읽기전용 권한이면 입력 불가.
            if(this.m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return false;
            }

            _dtRow["data_updater"] = GVar.LoginUser.UserCode; // 최종수정자

            if(!this.m_dbObject.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                if(this.m_dbObject.LastInvalidErrMessage != String.Empty)
                {
                    MessageBox.Show(this.m_dbObject.LastInvalidErrMessage);
                }
                else
                {
                    MessageBox.Show("알 수 없는 오류 발생!");
                }

                return false;
            }

            if(!this.m_dbObject.UpdateRow(_dtRow, true))
            {
                return false;
            }

            return true;
        }

        private void dataGrid1_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Row selection follows the current row as it changes.
            this.dataGrid1.RowChangedSelection(e);
        }

        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Form Load Complete 되기 전에 이벤트가 불릴 경우 그리드 터짐..
            if(!this.IsLoaded) return;

            //// Enter 키 이벤트 체크
            if(!Keyboard.IsKeyDown(Key.Return) && !this.dataGrid1.IsEnterKeyPressed)
            {
                return;
            }

            // 엔터키 누르면 입력 못하는 칼럼에서는 TAB 키처럼 포커싱 넘어가도록...
            if(!IsTabStopColumn(e.NewColumn.FieldName))
            {
                this.tableView1.MoveNextCell();
            }
        }

        private bool IsTabStopColumn(String _fieldName)
        {
            // Returns false for an unknown column, a column with AllowEditing set to False, or an
            // amount column on the opposite side to the row's balance_side; on a Credit row,
            // dr_amt returns false.
            bool ret = true;

            if(this.dataGrid1.Columns[_fieldName] == null) return false;

            if((DevExpress.Utils.DefaultBoolean)this.dataGrid1.Columns[_fieldName].GetValue(DevExpress.Xpf.Grid.ColumnBase.AllowEditingProperty) == DevExpress.Utils.DefaultBoolean.False)
            {
                ret = false;
            }
            else if(_fieldName == "dr_amt" || _fieldName == "cr_amt")
            {
                DataRowView currentRow = (DataRowView)this.dataGrid1.GetFocusedRow();

                AccountDrCrType side = (AccountDrCrType)Convert.ToSByte(currentRow["balance_side"]);
                AccountDrCrType colSide = (_fieldName == "dr_amt") ? AccountDrCrType.Debit : AccountDrCrType.Credit;

                // 입력되면 안되는 칼럼이라고 판단..
                if(colSide != side)
                {
                    ret = false;
                }
            }

            return ret;
        }

        // 칼럼별 셀에디터 속성 완전제어..
        // 해당 칼럼의 값이 무결성 체크를 위한 아무런 값도 가지지 않을 때(Null) 하위 칼럼 입력 금지
        private void tableView1_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            DataRowView dtRow = (DataRowView)e.Row;

            // Until an account is chosen, account_name is the only editable cell; this rule and
            // the side rule below match IsTabStopColumn, so the two must change together.
            if((dtRow["account_code"].ToString() == String.Empty) && (e.Column.FieldName != "account_name")) // Name칼럼은 값이 없어도 입력가능해야 한다.
            {
                e.Cancel = true;
                return;
            }

            if(e.Column == this.col_dr_amt || e.Column == this.col_cr_amt) // 차변, 대변 칼럼 에디터 제어
            {
                // Only the amount column that matches the account's balance side opens an editor.
                AccountDrCrType side = (AccountDrCrType)Convert.ToSByte(dtRow["balance_side"]);
                AccountDrCrType colSide = (e.Column == this.col_dr_amt) ? AccountDrCrType.Debit : AccountDrCrType.Credit;

                // 입력되면 안되는 칼럼이라고 판단..
                if(colSide != side)
                {
                    e.Cancel = true;
                }
            }
        }

        private void RefreshSum() // 대차대조표 합계란 데이터 갱신...
        {
            // 유동자산: 차변(자산)-대변(부채)
            this.SumBalance("11*", AccountDrCrType.Debit, this.txt1_0);
            this.SumBalance("111", AccountDrCrType.Debit, this.txt1_1);
            this.SumBalance("112", AccountDrCrType.Debit, this.txt1_2);
            this.SumBalance("12*", AccountDrCrType.Debit, this.txt2_0);
            this.SumBalance("121", AccountDrCrType.Debit, this.txt2_1);
            this.SumBalance("122", AccountDrCrType.Debit, this.txt2_2);
            this.SumBalance("123", AccountDrCrType.Debit, this.txt2_3);
            this.SumBalance("124", AccountDrCrType.Debit, this.txt2_4);
            double sumAssets = this.SumBalance("1*", AccountDrCrType.Debit, this.txtTot1);

            this.SumBalance("21*", AccountDrCrType.Credit, this.txt3_0);

            this.SumBalance("22*", AccountDrCrType.Credit, this.txt4_0);
            double sumLiabilities = this.SumBalance("2*", AccountDrCrType.Credit, this.txtTot2);

            this.SumBalance("31*", AccountDrCrType.Credit, this.txt5_0);
            this.SumBalance("32*", AccountDrCrType.Credit, this.txt6_0);
            this.SumBalance("34*", AccountDrCrType.Credit, this.txt7_0);
            this.SumBalance("35*", AccountDrCrType.Credit, this.txt8_0);
            this.SumBalance("33*", AccountDrCrType.Credit, this.txt9_0);
            double sumEquity = this.SumBalance("3*", AccountDrCrType.Credit, this.txtTot3);

            // With assets of 500, liabilities of 300 and equity of 200, txtTot4 shows 500 and
            // txtDiff shows 0; any other value in txtDiff is the gap between the two sides.
            double total = sumLiabilities + sumEquity;

            if(total != 0)
                this.txtTot4.Text = (sumLiabilities + sumEquity).ToString();
            else
                this.txtTot4.Text = "";

            // txtDiff is filled even when the total is zero, so it then shows the asset total.
            this.txtDiff.Text = (sumAssets - total).ToString();
        }

        /// <summary>
        /// Sums dr_amt and cr_amt over rows whose cate_code matches the pattern; Compute gives
        /// DBNull when no row matches, and that is treated as 0. With debits of 1000 and credits of
        /// 200, the Debit side gives 800 and the Credit side gives -800.
        /// </summary>
        private double SumBalance(String acntCode, AccountDrCrType balanceSide, MjNumericBox txtBox)
        {
            double amount;
            double dr, cr;

            Object ret = this.m_dtTable.Compute("SUM(dr_amt)", $"cate_code LIKE '{acntCode}'");
            if(ret == DBNull.Value)
                dr = 0;
            else
                dr = (Double)ret;

            ret = this.m_dtTable.Compute("SUM(cr_amt)", $"cate_code LIKE '{acntCode}'");
            if(ret == DBNull.Value)
                cr = 0;
            else
                cr = (Double)ret;

            if(balanceSide == AccountDrCrType.Debit)
                amount = dr - cr;
            else
                amount = cr - dr;

            // A zero amount leaves the box empty, but 0 is still returned to RefreshSum.
            if(amount != 0)
                ((TextBox)txtBox).Text = amount.ToString();
            else
                ((TextBox)txtBox).Text = "";

            return amount;
        }
    }
}
