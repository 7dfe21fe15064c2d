/*
 * Edits one accounting slip at a time: a master row in m_dtRowMst and its detail rows in
 * m_dtTableDet, which the grid binds to directly. New, Find, Save and the delete buttons all end
 * in DoNewSlip or LoadSlip. Both reset m_masterIndex and the two data holders, then ShowSlip
 * pushes them to the controls. Saving copies the date and remarks back into the master row and
 * checks the closing date. It then hands both tables to SaveWindowHelper.SaveSlip and reloads the
 * slip by m_masterIndex. While editing, each amount stays on the debit or credit side chosen by
 * the row's slip type, and Enter skips columns missing from the tab-stop setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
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
    /// 회계등록 : 한 전표(accountbook_m)와 그 내역(accountbook_d)을 입력, 수정, 삭제한다.
    /// 입금/출금 내역의 현금(10100) 상대행은 AccountBookDetTable 이 만들고 지우며, 화면에는 보이지 않는다.
    /// 마감일자 이전(같은 날 포함)의 전표는 저장, 삭제하지 않는다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class AcntBookSaveUC : MdiChildCommon
    {
        private AccountBookMstTable m_dbMst;
        private AccountBookDetTable m_dbDet;
        /// <summary>
        /// Master row on screen; for a new slip it has been accepted, so its Original version holds
        /// the defaults set in DoNewSlip.
        /// </summary>
        private DataRow m_dtRowMst;
        /// <summary>
        /// Detail rows bound to the grid as its ItemsSource, so grid edits change these DataRows
        /// directly.
        /// </summary>
        private DataTable m_dtTableDet;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        // 화면의 전표번호 (저장 전 신규전표는 -1)
        private int m_masterIndex;
        // 설정창(AcntBookSaveOptionWindow)의 "MainGrid_TabStop" : 엔터로 멈출 컬럼 (설정창 그리드의 이름)
        private string[] m_tabStops;

        public AcntBookSaveUC()
        {
            InitializeComponent();

            m_dbMst = new AccountBookMstTable(GVar.Db);
            m_dbDet = new AccountBookDetTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            // The grid layout config is keyed by the form config's ID, so it follows the same user
            // and screen.
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // Grid columns and combo sources are set up before DoNewSlip binds the first empty
            // slip; LoadSettings must run before any Enter navigation because IsTabStopColumn
            // reads m_tabStops.
            InitSpread();
            LoadSettings();
            DoNewSlip(DateTime.Today);
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.DETAIL_EDIT, MjDataGrid.CustomSummaryType.None, true);

            // 전표구분 (AccountBookType)
            cmbColSlipType.ItemsSource = new List<KeyValuePair<sbyte, string>>
            {
                new KeyValuePair<sbyte, string>((sbyte)AccountBookType.PaymentVoucher, "출금"),
                new KeyValuePair<sbyte, string>((sbyte)AccountBookType.DepositSlip, "입금"),
                new KeyValuePair<sbyte, string>((sbyte)AccountBookType.Debit, "차변"),
                new KeyValuePair<sbyte, string>((sbyte)AccountBookType.Credit, "대변"),
            };
            // Combo sources are read once here, so accounts, customers or departments added after
            // the screen opens are not offered until it is reopened.
            cmbColAccount.ItemsSource = GVar.Db.GetDataTable("SELECT code, name FROM accounts ORDER BY code");
            cmbColAcntCust.ItemsSource = GVar.Db.GetDataTable("SELECT code, co_name FROM account_cust ORDER BY co_name");
            cmbColCharge.ItemsSource = EmployeesTable.GetGridComboBoxItems(GVar.Db);
            cmbColDept.ItemsSource = GVar.Db.GetDataTable("SELECT code, name FROM depart ORDER BY code");

            // Both amount columns and their footer totals use the configured amount decimal count.
            dataGrid1.SetColumnTypeNumber("dr_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("cr_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("dr_amt", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("cr_amt", GVar.ConfigDB.OptAmtDecNum);
        }

        /// <summary>
        /// 설정창(AcntBookSaveOptionWindow)이 저장한 탭 순서
        /// </summary>
        private void LoadSettings()
        {
            // The stored value is a semicolon list of settings-grid field names; for example
            // "slip_type;dr_amt" splits to two stops.
            m_tabStops = m_cfgForm.GetValue("MainGrid_TabStop", "slip_type;account_name;co_name;brief_cont;dr_amt;cr_amt").Split(';');
            // A header field takes Tab focus only when its stored flag equals bool.TrueString; a
            // missing setting counts as False.
            ControlsUtil.SetTabStop(dtpDealDate, m_cfgForm.GetValue("TabStop_전표일자", bool.FalseString) == bool.TrueString);
            ControlsUtil.SetTabStop(txtRemarks, m_cfgForm.GetValue("TabStop_전표비고", bool.FalseString) == bool.TrueString);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false)) { Close(); return; }

            // 입력 권한이 없으면 조회만 한다.
            if (!GVar.Auth.GetValue(GetType().Name, AuthorityType.INPUT, false))
            {
                // New and Find stay enabled, so slips can still be opened and viewed without input
                // rights.
                dataview.AllowEditing = false;
                btnAddRow.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnDelSlip.IsEnabled = false;
            }
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only bare keys are handled; with Ctrl, Alt or Shift held, the key goes to the
            // focused control.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            switch (e.Key)
            {
                case Key.F2: ControlsUtil.PerformClick(btnNew); break;
                case Key.F3: ControlsUtil.PerformClick(btnFind); break;
                case Key.F4: ControlsUtil.PerformClick(btnDelete); break;
                case Key.F6: ControlsUtil.PerformClick(btnAddRow); break;
                case Key.F9: ControlsUtil.PerformClick(btnSave); break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); break;
                // Unmapped keys return before Handled is set, so the grid still receives them.
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// 신규전표 : 일자만 정해진 빈 전표 (로그인 사업장, 직접 입력)
        /// </summary>
        private void DoNewSlip(DateTime _dealDate)
        {
            // -1 marks an unsaved slip; ShowSlip shows "(신규)" for any index not above zero.
            m_masterIndex = -1;
            m_dtRowMst = m_dbMst.GetNewRow(m_dbMst.GetEmptyDataTable());
            m_dtRowMst["dealdate"] = _dealDate;
            m_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
            m_dtRowMst["input_type"] = (int)DataInputPath.BASIC;
            // Accepting the defaults leaves the row Unchanged, so GetSavedDealDate can read its
            // Original version.
            m_dtRowMst.AcceptChanges();

            m_dtTableDet = m_dbDet.GetEmptyDataTable();
            ShowSlip();
        }

        /// <summary>
        /// 전표를 불러온다 (현금 상대행은 빼고).
        /// </summary>
        private void LoadSlip(int _masterIndex)
        {
            DataTable mst = m_dbMst.GetDataTable(_masterIndex.ToString());
            // If the index finds no master, the screen falls back to a new slip dated today rather
            // than keeping the previous one.
            if (mst == null || mst.Rows.Count == 0)
            {
                MsgBox.ShowInformation(string.Format("전표를 찾을 수 없습니다.\n전표번호:{0}", _masterIndex));
                DoNewSlip(DateTime.Today);
                return;
            }

            m_masterIndex = _masterIndex;
            m_dtRowMst = mst.Rows[0];
            // Ordering by seq keeps grid order equal to the stored sequence.
            m_dtTableDet = GVar.Db.GetDataTable("SELECT * FROM accountbook_d WHERE midx = @midx AND is_cash_side = 0 ORDER BY seq",
                new[] { GVar.Db.CreateDbParameter("@midx", _masterIndex) });
            ShowSlip();
        }

        private void ShowSlip()
        {
            txtMidx.Text = (m_masterIndex > 0) ? m_masterIndex.ToString() : "(신규)";
            // The cast needs a non-null dealdate; DoNewSlip always sets one.
            dtpDealDate.SelectedDate = (DateTime)m_dtRowMst["dealdate"];
            txtRemarks.Text = m_dtRowMst["remarks"].ToString();
            dataGrid1.ItemsSource = m_dtTableDet;
        }

        /// <summary>
        /// 새 내역행 : 앞 행의 전표구분을 이어받고, 담당자는 로그인 사용자
        /// </summary>
        private void AddRow()
        {
            // The code treats the new row as the last row of the table: with 3 rows after adding,
            // Rows[1] is the one before it; for the first row (Count 1) slip_type is left unset
            // here.
            DataRow row = m_dbDet.GetNewRow(m_dtTableDet);
            // midx is -1 while the slip is unsaved.
            row["midx"] = m_masterIndex;
            if (m_dtTableDet.Rows.Count > 1)
                row["slip_type"] = m_dtTableDet.Rows[m_dtTableDet.Rows.Count - 2]["slip_type"];
            row["charge_code"] = GVar.LoginUser.UserCode;

            // Focuses the new row at its first tab-stop column and opens the editor, so typing
            // starts at once.
            dataGrid1.View.FocusedRowHandle = dataGrid1.GetRowHandleByListIndex(m_dtTableDet.Rows.Count - 1);
            dataGrid1.CurrentColumn = dataGrid1.GetFirstTabColumn(IsTabStopColumn);
            dataGrid1.View.Focus();
            dataview.ShowEditor();
        }

        private DataRow GetDetRow(int _rowHandle)
        {
            // Null when no DataRowView lies behind the handle; callers treat null as no row
            // selected.
            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return (drv == null) ? null : drv.Row;
        }

        /// <summary>
        /// 행의 금액이 있는 쪽 (차변 dr_amt / 대변 cr_amt). 저장된 행은 저장할 때
        /// AccountBookDetTable.UpdateRow 가 바뀐 전표구분 쪽으로 옮기므로, 그때까지는 원래 구분의 쪽이다.
        /// </summary>
        private static string GetAmountField(DataRow _row)
        {
            // An Added row has no Original version, and reading one would throw, so the current
            // type is used; a saved row whose type changes from a debit-side to a credit-side type
            // still reports dr_amt until it is saved.
            object slipType = (_row.RowState == DataRowState.Added) ? _row["slip_type"] : _row["slip_type", DataRowVersion.Original];
            return (GMod.GetAcntDrCr((AccountBookType)Convert.ToSByte(slipType)) == AccountDrCrType.Debit) ? "dr_amt" : "cr_amt";
        }

        private bool IsTabStopColumn(string _fieldName)
        {
            // 코드 컬럼은 설정창 그리드의 이름 컬럼으로 저장된다.
            switch (_fieldName)
            {
                case "account_code": _fieldName = "account_name"; break;
                case "ac_ccode": _fieldName = "co_name"; break;
                case "charge_code": _fieldName = "charge_name"; break;
                case "dept_code": _fieldName = "dept_name"; break;
                case "dr_amt":
                case "cr_amt":
                    DataRow row = GetDetRow(dataGrid1.View.FocusedRowHandle);
                    // Only the amount column on the row's active side can be a stop, so Enter
                    // lands on dr_amt or cr_amt but not both; with no focused row, both are
                    // checked against the list alone.
                    if (row != null && GetAmountField(row) != _fieldName) return false;
                    break;
            }
            return m_tabStops.Contains(_fieldName);
        }

        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Ignored before the control is loaded and when the current column is cleared.
            if (!IsLoaded || e.NewColumn == null) return;

            // 엔터로 옮겨 왔으면 탭 순서에 없는 컬럼은 건너뛴다.
            if (!Keyboard.IsKeyDown(Key.Return) && !dataGrid1.IsEnterKeyPressed) return;

            // MoveNextCell raises this event again while Enter is still down, so a run of non-stop
            // columns is skipped one by one.
            if (!IsTabStopColumn(e.NewColumn.FieldName))
                dataview.MoveNextCell();
        }

        private void dataview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            // 금액은 전표구분의 차대 쪽에만 입력한다.
            if (e.Column.FieldName == "dr_amt" || e.Column.FieldName == "cr_amt")
            {
                DataRow row = GetDetRow(e.RowHandle);
                // With no row behind the handle, editing is allowed.
                e.Cancel = (row != null && GetAmountField(row) != e.Column.FieldName);
            }
        }

        private void dataview_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName != "slip_type") return;

            // 새 행은 전표구분의 차대가 바뀌면 금액을 그 쪽으로 옮긴다.
            DataRow row = GetDetRow(e.RowHandle);
            // Saved rows are skipped because GetAmountField keeps reading their original type.
            if (row == null || row.RowState != DataRowState.Added) return;

            string amountField = GetAmountField(row);
            string otherField = (amountField == "dr_amt") ? "cr_amt" : "dr_amt";
            // Example: a new row holding cr_amt 5000 switched to a debit-side type ends with
            // dr_amt 5000 and cr_amt null; if the amount is already on the right side, the other
            // field is null and nothing moves.
            if (row[otherField] != DBNull.Value)
            {
                row[amountField] = row[otherField];
                row[otherField] = DBNull.Value;
            }
        }

        /// <summary>
        /// 저장 : 마스터를 입력(신규) 또는 수정한 뒤, 추가된 내역은 입력하고 바뀐 내역은 수정한다.
        /// 새 전표는 마스터와 내역을 한 트랜잭션으로 입력한다 (내역 하나라도 실패하면 마스터도 남기지 않는다).
        /// </summary>
        private bool DataSave()
        {
            // Commits the cell being typed into the DataTable before rows are counted and saved.
            dataview.PostEditor();

            // A new slip with no detail rows never creates a master row.
            if (m_dtTableDet.Rows.Count == 0)
            {
                MsgBox.ShowInformation("저장할 내역이 없습니다.");
                return false;
            }

            // An empty date picker falls back to today.
            TableBase.ChangedAssign(m_dtRowMst, "dealdate", dtpDealDate.SelectedDate ?? DateTime.Today);
            TableBase.ChangedAssign(m_dtRowMst, "remarks", txtRemarks.Text);

            // 마감된 일자로 저장하지 않고, 마감된 전표는 고치지 않는다.
            if (IsClosedDate((DateTime)m_dtRowMst["dealdate"]) || (m_masterIndex > 0 && IsClosedDate(GetSavedDealDate())))
                return false;

            // Reached only when neither the new date nor, for a saved slip, the stored date is
            // closed, so a saved slip cannot be moved out of a closed period either. m_masterIndex
            // is passed by ref so SaveSlip can set the index of a new master, which btnSave_Click
            // then reloads.
            return SaveWindowHelper.SaveSlip(SaveWindowHelper.Validator(Window.GetWindow(this)), m_dbMst, m_dtRowMst, ref m_masterIndex,
                () => m_dbMst.UpdateRow(m_dtRowMst, true), m_dbDet, m_dtTableDet);
        }

        /// <summary>
        /// 마감일자 이전(같은 날 포함)의 일자이면 알리고 true (CashBookBankMoveDialog 와 같이)
        /// </summary>
        private static bool IsClosedDate(DateTime _date)
        {
            // A null message means the date is open; otherwise the message is shown with an empty
            // caption.
            string message = TableBase.GetClosedDateMessage(_date);
            if (message != null)
                MsgBox.ShowInformation(message, "");
            return message != null;
        }

        /// <summary>
        /// 저장된 전표의 일자 (화면에서 바꾸기 전)
        /// </summary>
        private DateTime GetSavedDealDate()
        {
            // The value before any screen edit: the loaded date, or the default accepted in
            // DoNewSlip.
            return (DateTime)m_dtRowMst["dealdate", DataRowVersion.Original];
        }

        /// <summary>
        /// 선택한 내역행 삭제 (저장된 행은 DB에서 지우고, 내역이 모두 지워지면 마스터도 지운다)
        /// </summary>
        private void DeleteDetail()
        {
            DataRow row = GetDetRow(dataGrid1.View.FocusedRowHandle);
            if (row == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }

            // An Added row exists only in memory, so it is removed without rights check, closing
            // check, confirmation or database call.
            if (row.RowState != DataRowState.Added)
            {
                if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)) return;
                if (IsClosedDate(GetSavedDealDate())) return;
                if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "삭제") != MessageBoxResult.Yes) return;
                // The Original seq matches the stored key; if the database delete fails, the row
                // stays in the grid.
                if (!m_dbDet.DeleteRow(m_masterIndex.ToString(), row["seq", DataRowVersion.Original].ToString())) return;
            }
            m_dtTableDet.Rows.Remove(row);

            // When the last row of a saved slip goes, the empty master is removed and a new slip
            // keeps its date; an unsaved slip (-1) has no stored master, so nothing is deleted.
            if (m_dtTableDet.Rows.Count == 0 && m_masterIndex > 0)
            {
                m_dbMst.DeleteEmptyMaster(m_masterIndex);
                DoNewSlip((DateTime)m_dtRowMst["dealdate"]);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            DoNewSlip(DateTime.Today);
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            AcntBookFindWindow wnd = new AcntBookFindWindow() { Owner = Owner };
            // Index values not above zero are ignored, leaving the current slip on screen.
            if (wnd.ShowDialog() == true && wnd.ResultMasterIdx > 0)
                LoadSlip(wnd.ResultMasterIdx);
        }

        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            AddRow();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteDetail();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!DataSave())
                return;

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Window.GetWindow(this));
            // Rereads the saved slip so the grid shows the stored rows and their states match the
            // database.
            LoadSlip(m_masterIndex);
        }

        private void btnDelSlip_Click(object sender, RoutedEventArgs e)
        {
            // An unsaved slip is simply cleared, with no rights check or confirmation.
            if (m_masterIndex < 0)
            {
                DoNewSlip((DateTime)m_dtRowMst["dealdate"]);
                return;
            }

            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)) return;
            if (IsClosedDate(GetSavedDealDate())) return;
            if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "전표삭제") != MessageBoxResult.Yes) return;

            // If the delete fails, the slip stays on screen.
            if (m_dbMst.DeleteRow(m_masterIndex.ToString()))
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, Window.GetWindow(this));
                DoNewSlip((DateTime)m_dtRowMst["dealdate"]);
            }
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // Settings are reread only when the option window returns true.
            if (new AcntBookSaveOptionWindow(m_cfgForm) { Owner = Owner }.ShowDialog() == true)
                LoadSettings();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
