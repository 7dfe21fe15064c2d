/*
 * Shows and edits, in a grid, the yearly per-account amounts stored in account_yearly_is for one
 * past year and the logged-in user's office, with account names and category codes joined in from
 * accounts. Loading applies the saved configuration and builds the controls; once rendered, the
 * window checks view and input authority and then runs the first query. Each query reloads
 * m_dtTable, asks m_dbObject for a new entry row prefilled with the key fields, and recomputes the
 * category totals shown in the text boxes. Cell edits go to the database at once through
 * m_dbObject: a new row is inserted when its account is chosen, and an existing row is updated on
 * each changed cell. m_year and m_ocode keep the last queried key for adding, deleting, printing
 * and the sale-cost dialog.
 */
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class AcntYearlyIsUC : MdiChildCommon
    {
        const string TABLE_NAME = "account_yearly_is";
        /// <summary>
        /// Validates and runs inserts, updates and deletes for this table; deletes are keyed by
        /// year, office and account code.
        /// </summary>
        private DbObject.AccountYearlyIsTable m_dbObject;
        /// <summary>
        /// Rows bound to the grid; replaced on each refresh, with account_code as its primary key
        /// so Rows.Find can detect a duplicate account.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm, m_cfgGrid;
        /// <summary>
        /// Set when the user lacks INPUT authority; the edit handlers check it and refuse changes.
        /// </summary>
        private bool m_isReadOnlyAuth;
        /// <summary>
        /// Key of the last query, written by RefreshSheet before the data is read.
        /// </summary>
        private int m_year, m_ocode;

        public AcntYearlyIsUC()
        {
            InitializeComponent();

            m_isReadOnlyAuth = false;
            m_dbObject = new DbObject.AccountYearlyIsTable(GVar.Db);

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            // The grid configuration is keyed by the form configuration's ID, so the form
            // configuration must be loaded first.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window closes at once when the common load step fails.
            if (!LoadedCommon(m_cfgForm))
            {
                Close(); return;
            }

            if (!InitControls())
            {
                Close();
                return;
            }
        }

        private bool InitControls()
        {
            InitSpread();

            // Ten years, newest first, starting with last year: for current year Y the list runs
            // Y-1, Y-2, down to Y-10.
            int[] arrYear = new int[10];
            for (int i = 0; i < arrYear.Length; i++)
            {
                arrYear[i] = DateTime.Today.Year - i - 1;
            }
            cmbYear.ItemsSource = arrYear;
            // This first selection removes no item, so cmbYear_SelectionChanged returns without
            // querying; the first query comes from Window_ContentRendered.
            cmbYear.SelectedIndex = 0;

            return true;
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this);

            this.cmbColDataCreator.ItemsSource = DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);
            this.cmbColDataUpdater.ItemsSource = DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);
            // Formats the amt column with the configured number of decimal places.
            dataGrid1.SetColumnTypeNumber("amt", GVar.ConfigDB.OptAmtDecNum);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Without view-or-use authority the window closes before any data is loaded.
            if (!GVar.Auth.CheckAuth(GetType().Name, DbObject.AuthorityType.VIEW_OR_USE, false, true))
            {
                Close(); return;
            }

            // Without INPUT authority grid editing and the delete button are turned off, and
            // m_isReadOnlyAuth makes the edit handlers reject any change that still gets through.
            if (!GVar.Auth.GetValue(GetType().Name, DbObject.AuthorityType.INPUT))
            {
                m_isReadOnlyAuth = true;
                tableView1.AllowEditing = false;
                btnDel.IsEnabled = false;
            }

            // Runs the query for the year preselected in InitControls.
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // 윈도우 닫기
        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            // Stores the user's grid layout along with the form settings when the window closes.
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // While a cell editor is open, Escape is left to the grid to cancel the edit
                    // instead of closing the window.
                    if (this.dataGrid1.View.ActiveEditor != null) break;
                    // Each shortcut fires only with no modifier key held.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnClose);
                        e.Handled = true;
                    }
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnDel);
                        e.Handled = true;
                    }
                    break;
                case Key.F5:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnQuery);
                        e.Handled = true;
                    }
                    break;
                // F6 has no action and is not marked handled.
                case Key.F6:
                    break;
                case Key.F7:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnPrint);
                        e.Handled = true;
                    }
                    break;
                case Key.F8:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnExcel);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            int delCount = DeleteDetail();
            // The success message appears only when at least one row was deleted.
            if (delCount > 0) MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent printContent = new MjDataGridPrintContent();
            printContent.Header.Title = Title;
            printContent.Header.LeftText = GVar.LoginUser.OfficeName;
            // Shows m_year, the last queried year, which can differ from the current combo
            // selection.
            printContent.Header.CenterText = string.Format("( 전기 년도: {0} )", m_year);
            dataGrid1.PrintDialog(printContent);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The combo items are the ints built in InitControls.
            int year = (int)this.cmbYear.SelectedItem;
            // When the query fails, the totals and focus are left as they were.
            if (!this.RefreshSheet(year, GVar.LoginUser.OfficeCode)) return;
            RefreshSum();
            this.dataGrid1.View.Focus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty for the initial selection, so only a later change of year
            // requeries.
            if (e.RemovedItems.Count == 0) return;
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //dataGrid1 내용 새로고침
        private bool RefreshSheet(int _year, int _ocode)
        {
            // The key is stored before the query runs, so it changes even when the query returns
            // null.
            m_year = _year;
            m_ocode = _ocode;
            // Clears the old selection so it cannot feed a later delete.
            dataGrid1.SelectedItems.Clear();

            // Fill new data
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Clear();
            sb.Append("SELECT a.*");
            sb.Append(", b.name AS account_name, b.cate_code");
            sb.AppendFormat(" FROM {0} a", TABLE_NAME);
            sb.Append(" INNER JOIN accounts b ON a.account_code=b.code");
            // Year and office are ints written straight into the SQL text.
            sb.AppendFormat(" WHERE a.yyyy={0}", _year);
            sb.AppendFormat(" AND a.ocode={0}", _ocode);
            sb.Append(" ORDER BY a.account_code");
            string selectQuery = sb.ToString();

            // The previous table is disposed before its replacement is read.
            if (m_dtTable != null) m_dtTable.Dispose();
            m_dtTable = GVar.Db.GetDataTable(selectQuery);
            if (m_dtTable == null) return false;

            //데이터 테이블에 primary key설정
            GVar.Db.CreateTablePrimaryKey(m_dtTable, "account_code");

            dataGrid1.ItemsSource = m_dtTable;
            // Adds the entry row for a new account and moves to the last row so input can start
            // there.
            AddNewRow();
            this.tableView1.MoveLastRow();

            // account_name is the only column that tableView1_ShowingEditor lets a row without an
            // account code edit.
            if (this.dataGrid1.CurrentColumn != this.dataGrid1.Columns["account_name"])
            {
                this.dataGrid1.CurrentColumn = this.dataGrid1.Columns["account_name"];
            }

            this.dataGrid1.SelectItem(this.dataGrid1.View.FocusedRowHandle);
            return true;
        }

        private int DeleteDetail()
        {
            // Deleting needs DEL authority in addition to the INPUT check made on load.
            if (!GVar.Auth.CheckAuth(GetType().Name, DbObject.AuthorityType.DEL, false, true)) return 0;
            // Returns 0 when the table has at most one row.
            if (m_dtTable.Rows.Count <= 1) return 0;

            bool bDeleteByRows;
            // SelectRowsToDelete decides the rows to delete and reports through bDeleteByRows
            // whether it selected them; on No that selection is cleared below.
            if (!DbObject.TableBase.SelectRowsToDelete(dataGrid1, m_dtTable, out bDeleteByRows))
                return 0;

            string msgDelType = "삭제";
            string msg = string.Format("{0}\n\n({1}건 선택됨)", Properties.Resources.MSG_DEL_YN, this.dataGrid1.SelectedItems.Count);
            if (MsgBox.ShowYesNo(msg, msgDelType) == MessageBoxResult.No)
            {
                if (bDeleteByRows) this.dataGrid1.UnselectAll();
                return 0;
            }

            // Account codes are collected first, so the loop below works on a fixed list while
            // rows are removed from m_dtTable.
            string[] delCodes = new string[this.dataGrid1.SelectedItems.Count];
            int pos = 0;
            foreach (DataRowView drv in this.dataGrid1.SelectedItems)
            {
                delCodes[pos++] = drv[m_dbObject.KeyField3].ToString();
            }

            MjWpfForms.ProgressDialog dlg = null;
            // The progress dialog is used only when more than one row is deleted.
            if (delCodes.Length > 1)
            {
                dlg = new MjWpfForms.ProgressDialog();
                dlg.Show(this.Owner, "삭제중...", delCodes.Length);
            }

            int delCount = 0;
            for (int i = 0; i < delCodes.Length; i++)
            {
                // Each code is validated and then deleted; the first failure stops the loop and
                // returns the count so far, keeping earlier deletions. With three codes and a
                // failure on the second, 1 is returned.
                if (!m_dbObject.IsValidDelete(m_year.ToString(), m_ocode.ToString(), delCodes[i]))
                {
                    if (m_dbObject.LastInvalidErrMessage != string.Empty)
                        MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                    else
                        MessageBox.Show("알수 없는 오류 발생!");
                    if (dlg != null) dlg.Close();
                    return delCount;
                }

                if (!m_dbObject.DeleteRow(m_year.ToString(), m_ocode.ToString(), delCodes[i], true))
                {
                    if (dlg != null) dlg.Close();
                    return delCount;
                }
                delCount++;

                // The local row is removed only after the database delete succeeds.
                GVar.Db.DataRowDelete(m_dtTable, delCodes[i]);

                if (dlg != null) dlg.Increase();
            }

            if (dlg != null) dlg.Close();

            return delCount;
        }

        private DataRow AddNewRow()
        {
            DataRow tempRow = m_dbObject.GetNewRow(m_dtTable);
            // Key fields come from the last query, and both creator and updater are the logged-in
            // user.
            tempRow["yyyy"] = m_year;
            tempRow["ocode"] = m_ocode;
            tempRow["data_creator"] = GVar.LoginUser.UserCode;
            tempRow["data_updater"] = GVar.LoginUser.UserCode;

            return tempRow;
        }

        private void tableView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Acts only on Enter while a cell editor is open.
            if (e.Key != Key.Return) return;
            if (this.dataGrid1.View.ActiveEditor == null) return;

            string[] checkColumns = { "account_name", "charge_name" };
            if (!checkColumns.Contains(this.dataGrid1.CurrentColumn.FieldName))
                return;

            string valBefore = string.Empty;
            string valAfer = string.Empty;
            if (this.dataGrid1.GetFocusedValue() != null)
                valBefore = this.dataGrid1.GetFocusedValue().ToString();

            if ((this.dataGrid1.View.ActiveEditor != null) && (this.dataGrid1.View.ActiveEditor.EditValue != null))
                valAfer = this.dataGrid1.View.ActiveEditor.EditValue.ToString();

            // When both the stored and the edited value are empty, EditValue is set to a non-empty
            // value and then cleared, so it ends up empty but was assigned by this handler before
            // Enter commits it.
            if (valBefore == string.Empty && valAfer == string.Empty)
            {
                this.dataGrid1.View.ActiveEditor.EditValue = 1;
                this.dataGrid1.View.ActiveEditor.EditValue = string.Empty;
            }
        }

        // 계정과목 검사
        private void GridColumn_AccountName_Validate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            // The cell text is the search term, empty when the value is null, and the search is
            // limited to PL_COSTS accounts.
            AcntFindWindow.Params para = new AcntFindWindow.Params(e.Value == null ? string.Empty : e.Value.ToString());
            para.AccountKinds = new sbyte[] { (sbyte)AccountKinds.PL_COSTS };

            var finder = new DbObject.AccountsTable.DataFind();
            // Opens the search window modally and returns the chosen account row, or null when
            // nothing is chosen.
            DataRow dr = DbObject.TableBase.ShowFindWindow(finder, para, Window.GetWindow(this));
            if (dr != null)
            {
                DataRow dtRow = ((DataRowView)e.Row).Row;

                // Rows.Find searches the account_code primary key, so an account already in the
                // table is rejected and the cell stays invalid.
                DataRow row = m_dtTable.Rows.Find(dr["code"]);
                if (row != null)
                {
                    e.IsValid = false;
                    e.ErrorContent = "이미 입력된 계정과목 입니다.";
                    MjLib.MsgBox.ShowInformation(e.ErrorContent.ToString());
                    return;
                }

                // The account code goes on the row directly, and the editor shows the chosen
                // account's name, not the typed text.
                dtRow["account_code"] = dr["code"];
                this.dataGrid1.View.ActiveEditor.EditValue = dr["name"];
            }
            else
            {
                // With nothing chosen the editor closes, and when Enter caused the validation the
                // focus stays on this cell.
                this.dataGrid1.View.HideEditor();
                if (this.dataGrid1.IsEnterKeyPressed)
                    this.dataGrid1.StayCurrentCell(e);
            }
        }

        private void tableView1_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            object val = e.Value;
            DataRow dtRow = ((DataRowView)e.Row).Row;

            // A DBNull is swapped for the column type's not-null value and written back, so the
            // row never holds DBNull here.
            if (val == DBNull.Value)
            {
                val = GVar.Db.GetDbNotNullValue(m_dtTable.Columns[e.Column.FieldName].DataType);
                dtRow[e.Column.FieldName] = val;
            }

            // An unchanged value saves nothing and does not recompute the totals.
            if (e.OldValue == val || e.OldValue.Equals(val)) return;

            // Read-only users have the edit undone through RowRejectChanges.
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                RowRejectChanges(dtRow, e.RowHandle);
                return;
            }

            DataRow updateRow;

            // RowState 갱신
            int updListIndex = dataGrid1.GetListIndexByRowHandle(e.RowHandle);

            // A row not yet in the database is inserted only when its account_name changes, which
            // is also the only column tableView1_ShowingEditor lets it edit.
            if (dtRow.RowState == DataRowState.Added)
            {
                if (e.Column.FieldName != "account_name") return;

                updateRow = dtRow;
                // When validation fails, only the changed field goes back to its old value and the
                // row stays unsaved.
                if (!m_dbObject.IsValidInput(SaveMode.ADDNEW, updateRow))
                {
                    if (m_dbObject.LastInvalidErrMessage != string.Empty)
                        MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                    else
                        MessageBox.Show("알 수 없는 오류 발생!");
                    updateRow[e.Column.FieldName] = e.OldValue;
                    return;
                }

                // After a successful insert a new entry row is prepared for the next account.
                if (m_dbObject.InsertRow(updateRow, true))
                {
                    AddNewRow();
                }
            }
            else  // Modified Unchanged 
            {
                // An Unchanged row that still holds a Proposed version is in an open edit; EndEdit
                // commits it so the update sees the new values.
                if (dtRow.RowState == DataRowState.Unchanged && dtRow.HasVersion(DataRowVersion.Proposed)) dtRow.EndEdit();

                // A failed update rejects the row's changes, putting back its last accepted
                // values.
                if (UpdateDetail(dtRow, e.Column.FieldName, updListIndex) == false)
                {
                    dtRow.RejectChanges();
                }
            }

            // Totals are recomputed only after an insert attempt or an update, not on the early
            // returns above.
            RefreshSum();
        }

        private void RowRejectChanges(DataRow dtRow, int _rowHandle)
        {
            // RejectChanges on an Added row removes it from the table, so a new entry row is
            // created to replace it.
            if (dtRow.RowState == DataRowState.Added)
            {
                dtRow.RejectChanges();
                AddNewRow();
                tableView1.MoveNextRow();
            }
            else
            {
                dtRow.RejectChanges();
            }
        }

        private bool UpdateDetail(DataRow _dtRow, string _fieldName, int _listindex)
        {
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                return false;
            }

            // The updater is set before validation; on failure the caller's RejectChanges undoes
            // it as well.
            _dtRow["data_updater"] = GVar.LoginUser.UserCode;

            //Validation Check
            if (!m_dbObject.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                else
                    MessageBox.Show("알 수 없는 오류 발생!");
                return false;
            }

            if (!m_dbObject.UpdateRow(_dtRow, true)) return false;

            return true;
        }

        // 다음 입력칸으로 자동 이동
        private void dataGrid1_CurrentColumnChanged(object sender, DevExpress.Xpf.Grid.CurrentColumnChangedEventArgs e)
        {
            // Moves on only when Enter caused the column change, either held now or flagged by the
            // grid.
            if (!this.IsLoaded) return;
            if (!Keyboard.IsKeyDown(Key.Return) && !this.dataGrid1.IsEnterKeyPressed)
                return;

            // A column that cannot be edited is skipped by moving to the next cell.
            if (!IsTabStopColumn(e.NewColumn.FieldName))
                this.tableView1.MoveNextCell();
        }

        // 행 선택기를 이용한 행 선택 처리
        private void dataGrid1_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            this.dataGrid1.RowChangedSelection(e);
        }

        // 컬럼 ReadOnly가 아닌 지 검사
        private bool IsTabStopColumn(string _fieldName)
        {
            bool isTabStopColumn = true;

            // A field with no column is not a tab stop; a column stops being one only when its
            // AllowEditing is explicitly False, so Default and True both count.
            if (dataGrid1.Columns[_fieldName] == null) return false;

            if ((DevExpress.Utils.DefaultBoolean)dataGrid1.Columns[_fieldName].GetValue(DevExpress.Xpf.Grid.ColumnBase.AllowEditingProperty) == DevExpress.Utils.DefaultBoolean.False)
                isTabStopColumn = false;

            return isTabStopColumn;
        }

        private void tableView1_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            DataRowView drv = (DataRowView)e.Row;
            string accountCode = drv["account_code"].ToString();
            // Until a row has an account code, every column except account_name is blocked.
            if (accountCode == string.Empty
                && e.Column.FieldName != "account_name")
            {
                e.Cancel = true;
                return;
            }

            if (e.Column == this.col_amt)
            {
                // Amounts of sale-cost accounts are not typed into the cell; the in-cell editor is
                // always cancelled for them.
                if (DbObject.AccountsTable.IsSaleCostAccount(accountCode))
                {
                    e.Cancel = true;

                    if (m_isReadOnlyAuth)
                    {
                        MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                    }
                    else
                    {
                        string valAccCode = drv["account_code"].ToString();

                        // The dialog gets the last queried year and office plus the row's account
                        // code, and its SaleCost goes into the cell only when it closes with true.
                        var fSaleCost = new AcntYearlySaleCostWindow(m_year, m_ocode, valAccCode);
                        fSaleCost.Owner = this.Owner;

                        if (fSaleCost.ShowDialog() == true)
                        {
                            this.dataGrid1.SetCellValue(e.RowHandle, e.Column, fSaleCost.SaleCost);
                        }
                    }

                    // Focus moves past the amount cell whether or not the dialog set a value.
                    this.tableView1.MoveNextCell();
                }
            }
        }

        /// <summary>
        /// Keeps a running total: the 410 sum, minus 420, shown in txt3; minus 430, shown in txt5;
        /// plus 440 and minus 450, shown in txt8; minus 460, shown in txt10. With sums 1000, 600,
        /// 100, 50, 30 and 20 the boxes show 400, 300, 320 and 300.
        /// </summary>
        private void RefreshSum()
        {
            // 매출액 Compute
            double profitTotal = SumCategory("410", txt1);   // 매출액

            // 매출원가
            profitTotal -= SumCategory("420", txt2);

            txt3.Text = profitTotal.ToString();

            //판매관리비
            profitTotal -= SumCategory("430", txt4);
            txt5.Text = profitTotal.ToString();

            // 영업외수익
            profitTotal += SumCategory("440", txt6);

            // 영업외비용
            profitTotal -= SumCategory("450", txt7);

            txt8.Text = profitTotal.ToString();

            profitTotal -= SumCategory("460", txt9);

            // 당기 순손익
            txt10.Text = profitTotal.ToString();
        }

        // 종류별 합계 및 해당 텍스트박스에 합계 설정
        private double SumCategory(string _categoryCode, MjNumericBox _txtBox)
        {
            double sum;
            // Sums amt over the rows of one category; with no matching rows the result is DBNull,
            // which counts as 0.
            object ret = m_dtTable.Compute("SUM(amt)", string.Format("cate_code = '{0}'", _categoryCode));
            if (ret == DBNull.Value)
                sum = 0;
            else
                sum = (double)ret;

            // A zero sum shows as an empty box but is still returned as 0 for the running total.
            if (sum != 0)
                _txtBox.Text = sum.ToString();
            else
                _txtBox.Text = string.Empty;

            return sum;
        }
    }
}
