/*
 * Edits one office's cashbook rows over a date range in an editable grid, and saves the added and
 * modified rows one at a time through SaveWindowHelper.Save. The payment method is shown as a
 * combined "ctype-subcode" key: it is built when the rows load and split back into ctype and
 * subcode before saving. With the "수금포함" setting, receipts from the receive table are appended as
 * income rows flagged is_recv. Those rows cannot be edited or deleted, and they are never saved,
 * because AcceptChanges marks them unchanged along with the loaded rows. Settings from the option
 * window also choose which columns Enter stops on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
    /// 경비관리 : 사업장의 기간 경비(cashbook) 내역을 그리드에서 입력, 수정, 삭제한다.
    /// 설정의 "수금포함"이면 같은 기간의 현금/카드/통장 수금도 수입으로 보여 준다 (읽기 전용).
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class CashBookSaveUC : MdiChildCommon
    {
        /// <summary>
        /// Supplies new rows, input checks, saving and deleting for cashbook.
        /// </summary>
        private CashBookTable m_dbObject;
        /// <summary>
        /// Holds cashbook rows plus two grid-only columns, subkey and is_recv. It stays null until
        /// the first query succeeds, and adding and saving do nothing until then.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        // 설정창(CashBookSaveOptionWindow)의 "MainGrid_TabStop" : 엔터로 멈출 컬럼 (설정창 그리드의 이름)
        private string[] m_tabStops;
        // 설정창의 "수금포함"
        private bool m_isSaleInclude;

        public CashBookSaveUC()
        {
            InitializeComponent();

            m_dbObject = new CashBookTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            termDate1.ThisMonth();
            FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
            // 관리자만 다른 지점의 경비를 본다.
            if (!GVar.LoginUser.IsAdmin) cmbOffice.IsEnabled = false;

            // The grid and the settings are set up here, so the first query in ContentRendered
            // finds the combo lists and tab stops ready.
            InitSpread();
            LoadSettings();
        }

        private void InitSpread()
        {
            dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.EDIT, MjDataGrid.CustomSummaryType.None, true);

            LoadAccounts();
            cmbColSub.ItemsSource = GetSubCodes();

            dataGrid1.SetColumnTypeNumber("income", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.SetColumnTypeNumber("outlay", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("income", GVar.ConfigDB.OptAmtDecNum);
            dataGrid1.AddTotalSummary("outlay", GVar.ConfigDB.OptAmtDecNum);
        }

        private void LoadAccounts()
        {
            // Fills the account column's list. The accounts button reloads it after the accounts
            // are edited.
            cmbColAcnt.ItemsSource = GVar.Db.GetDataTable("SELECT code, name FROM cashbook_accounts ORDER BY code");
        }

        /// <summary>
        /// 결제수단 목록 : 키는 "ctype-subcode" (현금 "0-0", 법인카드 "1-nidx", 통장 "2-nidx")
        /// </summary>
        private List<KeyValuePair<string, string>> GetSubCodes()
        {
            // For example, card nidx 3 gives "1-3", and a bank entry is shown as its alias, a
            // space and its name. Keys use the same format RefreshSheet and AddReceipts build, so
            // a row's subkey can match an entry.
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("0-0", "현금"));

            foreach (DataRow dr in GVar.Db.GetDataTable("SELECT nidx, name FROM credit_card ORDER BY nidx").Rows)
                list.Add(new KeyValuePair<string, string>("1-" + dr["nidx"], dr["name"].ToString()));

            foreach (DataRow dr in GVar.Db.GetDataTable("SELECT a.nidx, b.bankalias, a.name FROM bankbook a INNER JOIN bank b ON a.bankcode = b.code ORDER BY a.nidx").Rows)
                list.Add(new KeyValuePair<string, string>("2-" + dr["nidx"], dr["bankalias"] + " " + dr["name"]));

            return list;
        }

        private void LoadSettings()
        {
            // If no value is saved, the six default columns apply. Names are separated by ';'.
            m_tabStops = m_cfgForm.GetValue("MainGrid_TabStop", "sdate;subname;acntname;detail;outlay;income").Split(';');
            // The value is stored as a bool string, and anything other than "True" turns receipts
            // off.
            m_isSaleInclude = (m_cfgForm.GetValue("수금포함", bool.FalseString) == bool.TrueString);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false)) { Close(); return; }

            // 입력 권한이 없으면 조회만 한다.
            if (!GVar.Auth.GetValue(GetType().Name, AuthorityType.INPUT, false))
            {
                // Without input permission the grid becomes read-only and the editing buttons are
                // disabled, but the query below still runs.
                dataview.AllowEditing = false;
                btnAdd.IsEnabled = false;
                btnDel.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnBankMove.IsEnabled = false;
            }

            ControlsUtil.PerformClick(btnQuery);
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// Only unmodified keys act. Keys not listed return before the event is marked handled, so
        /// the grid still receives them.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            switch (e.Key)
            {
                case Key.F2: ControlsUtil.PerformClick(btnAdd); break;
                case Key.F4: ControlsUtil.PerformClick(btnDel); break;
                case Key.F5: ControlsUtil.PerformClick(btnQuery); break;
                case Key.F7: ControlsUtil.PerformClick(btnPrint); break;
                case Key.F8: ControlsUtil.PerformClick(btnExcel); break;
                case Key.F9: ControlsUtil.PerformClick(btnSave); break;
                case Key.Escape: ControlsUtil.PerformClick(btnClose); break;
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Both the cashbook query and the receipt query use these parameters, so receipts match
        /// the same period and office.
        /// </summary>
        private System.Data.Common.DbParameter[] GetTermParams()
        {
            return new[] { GVar.Db.CreateDbParameter("@from", termDate1.SelectedDate1), GVar.Db.CreateDbParameter("@to", termDate1.SelectedDate2),
                GVar.Db.CreateDbParameter("@ocode", Convert.ToInt32(cmbOffice.SelectedValue)) };
        }

        private void RefreshSheet()
        {
            // If the query fails, the previous table and grid stay as they were.
            DataTable dt = GVar.Db.GetDataTable("SELECT * FROM cashbook WHERE sdate BETWEEN @from AND @to AND ocode = @ocode ORDER BY sdate, nidx", GetTermParams());
            if (dt == null) return;

            dt.Columns.Add("subkey", typeof(string));
            dt.Columns.Add("is_recv", typeof(bool));
            foreach (DataRow dr in dt.Rows)
            {
                // For example, ctype 1 with subcode 3 gives "1-3", which matches a card entry from
                // GetSubCodes.
                dr["subkey"] = string.Format("{0}-{1}", dr["ctype"], dr["subcode"]);
                dr["is_recv"] = false;
            }

            // Receipts are added before AcceptChanges, so they become unchanged rows and DataSave
            // skips them.
            if (m_isSaleInclude)
                AddReceipts(dt);

            // Marks the computed columns and appended receipts as unchanged. Only later edits and
            // new rows count as changes.
            dt.AcceptChanges();
            m_dtTable = dt;
            dataGrid1.ItemsSource = m_dtTable;

            if (m_dtTable.Rows.Count == 0)
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, Window.GetWindow(this));
        }

        /// <summary>
        /// 수금포함 : 기간의 현금(0), 카드(1), 통장(2) 수금을 같은 결제수단의 수입 행으로 더한다 (저장하지 않음).
        /// </summary>
        private void AddReceipts(DataTable _dtTable)
        {
            // Takes only deal types 0, 1 and 2. The LEFT JOIN keeps receipts without a matching
            // customer, and their detail is then just " 수금".
            DataTable recv = GVar.Db.GetDataTable("SELECT r.dealdate, r.dealtype, r.card_code, r.bankbook_code, r.amount, c.comp_name"
                + " FROM receive r LEFT JOIN customers c ON r.ccode = c.code"
                + " WHERE r.dealdate BETWEEN @from AND @to AND r.ocode = @ocode AND r.dealtype IN (0, 1, 2) ORDER BY r.dealdate, r.nidx", GetTermParams());
            if (recv == null) return;

            foreach (DataRow dr in recv.Rows)
            {
                int dealType = Convert.ToInt32(dr["dealtype"]);
                // Card receipts use card_code, bank receipts use bankbook_code, and cash uses 0.
                // For example, a bank receipt with bankbook_code 5 gets "2-5".
                object subcode = (dealType == (int)DealType.CARD) ? dr["card_code"] : (dealType == (int)DealType.BANK) ? dr["bankbook_code"] : 0;

                DataRow row = _dtTable.NewRow();
                row["sdate"] = dr["dealdate"];
                row["subkey"] = string.Format("{0}-{1}", dealType, subcode);
                row["detail"] = dr["comp_name"] + " 수금";
                // Only the shown columns are filled, because these rows are for display only.
                row["income"] = dr["amount"];
                row["is_recv"] = true;
                _dtTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Returns null when the handle has no data row behind it.
        /// </summary>
        private DataRow GetRow(int _rowHandle)
        {
            DataRowView drv = dataGrid1.GetRow(_rowHandle) as DataRowView;
            return (drv == null) ? null : drv.Row;
        }

        private bool IsTabStopColumn(string _fieldName)
        {
            // 코드 컬럼은 설정창 그리드의 이름 컬럼으로 저장된다.
            if (_fieldName == "subkey") _fieldName = "subname";
            if (_fieldName == "acntcode") _fieldName = "acntname";
            // Compares against the names stored by the option window.
            return m_tabStops.Contains(_fieldName);
        }

        private void dataGrid1_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            // Column changes during loading, or with no new column, are ignored.
            if (!IsLoaded || e.NewColumn == null) return;

            // 엔터로 옮겨 왔으면 탭 순서에 없는 컬럼은 건너뛴다.
            if (!Keyboard.IsKeyDown(Key.Return) && !dataGrid1.IsEnterKeyPressed) return;

            // Moves past a column that is not a tab stop, so Enter lands only on configured
            // columns.
            if (!IsTabStopColumn(e.NewColumn.FieldName))
                dataview.MoveNextCell();
        }

        private void dataview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            // 수금 행은 보여 주기만 한다.
            DataRow row = GetRow(e.RowHandle);
            // Rows that are not receipts, and missing rows, stay editable.
            e.Cancel = (row != null && (bool)row["is_recv"]);
        }

        private void AddRow()
        {
            if (m_dtTable == null) return;

            // Defaults: the combo's office, today, cash ("0-0") and empty amounts. is_recv is set
            // to false so the editor is not blocked and later casts of is_recv work.
            DataRow row = m_dbObject.GetNewRow(m_dtTable);
            row["ocode"] = cmbOffice.SelectedValue;
            row["sdate"] = DateTime.Today;
            row["subkey"] = "0-0";
            row["acntcode"] = DBNull.Value;
            row["income"] = DBNull.Value;
            row["outlay"] = DBNull.Value;
            row["is_recv"] = false;

            // Finds the new row by its index in the table, focuses it, and opens the editor on the
            // first tab-stop column.
            dataGrid1.View.FocusedRowHandle = dataGrid1.GetRowHandleByListIndex(m_dtTable.Rows.IndexOf(row));
            dataGrid1.CurrentColumn = dataGrid1.GetFirstTabColumn(IsTabStopColumn);
            dataGrid1.View.Focus();
            dataview.ShowEditor();
        }

        /// <summary>
        /// 저장 : 추가된 행은 입력하고 바뀐 행은 수정한다 (결제수단 키를 ctype, subcode 로 나누어).
        /// </summary>
        private bool DataSave()
        {
            // Commits a cell that is still being edited, so its value is included in this save.
            dataview.PostEditor();

            // Takes only added rows and modified current rows. Receipt rows stay unchanged and are
            // skipped, and deletions were already done in DeleteRow.
            foreach (DataRow row in m_dtTable.Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
            {
                // Splits the key back into its two parts. For example, "2-5" gives ctype "2" and
                // subcode "5".
                string[] sub = row["subkey"].ToString().Split('-');
                row["ctype"] = sub[0];
                row["subcode"] = sub[1];

                // Stops at the first row that fails. Rows saved before it stay saved, and the rest
                // stay pending.
                if (!SaveWindowHelper.Save(Window.GetWindow(this), m_dbObject, (row.RowState == DataRowState.Added) ? SaveMode.ADDNEW : SaveMode.EDIT, row))
                    return false;
            }

            return true;
        }

        private void DeleteRow()
        {
            DataRow row = GetRow(dataGrid1.View.FocusedRowHandle);
            if (row == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return;
            }

            // Receipt rows are refused before any permission check or database call.
            if ((bool)row["is_recv"])
            {
                MsgBox.ShowInformation("수금 내역은 여기서 삭제할 수 없습니다.");
                return;
            }

            // A row that was never saved is only dropped from the table. A saved row needs delete
            // permission, a valid-delete check, confirmation and a successful database delete, and
            // any refusal leaves the row in place.
            if (row.RowState != DataRowState.Added)
            {
                if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)) return;
                // 마감된 일자의 경비는 지우지 않는다.
                if (!m_dbObject.IsValidDelete(row["nidx"].ToString()))
                {
                    MsgBox.ShowInformation(m_dbObject.LastInvalidErrMessage, "");
                    return;
                }
                if (MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, "삭제") != MessageBoxResult.Yes) return;
                if (!m_dbObject.DeleteRow(row["nidx"].ToString(), true)) return;
                FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, Window.GetWindow(this));
            }
            // Remove, rather than Delete, leaves no deleted row pending for the next save.
            m_dtTable.Rows.Remove(row);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            RefreshSheet();
            Cursor = Cursors.Arrow;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddRow();
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DeleteRow();
        }

        /// <summary>
        /// After a successful save, the sheet is queried again, so receipts and saved values are
        /// reloaded from the database.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (m_dtTable == null) return;

            if (!DataSave())
                return;

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Window.GetWindow(this));
            RefreshSheet();
        }

        private void btnBankMove_Click(object sender, RoutedEventArgs e)
        {
            // The sheet reloads only when the dialog returns true.
            if (new CashBookBankMoveDialog() { Owner = Owner }.ShowDialog() == true)
                RefreshSheet();
        }

        private void btnAccounts_Click(object sender, RoutedEventArgs e)
        {
            // 계정이 바뀌었으면 계정 목록을 다시 읽는다.
            if (new CashBookAccountsManageWindow() { Owner = Owner }.ShowDialog() == true)
                LoadAccounts();
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            if (new CashBookSaveOptionWindow(m_cfgForm) { Owner = Owner }.ShowDialog() == true)
            {
                // Both values that LoadSettings reads can change here. Querying again applies the
                // receipt setting.
                LoadSettings();
                RefreshSheet();
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            MjDataGridPrintContent prtCont = new MjDataGridPrintContent();
            prtCont.Header.Title = Title;
            prtCont.Header.LeftText = cmbOffice.Text;
            // The printout header shows the office and the period as the date control displays
            // them.
            prtCont.Header.CenterText = string.Format("( 기간: {0} ~ {1} )", termDate1.Text1, termDate1.Text2);
            dataGrid1.PrintDialog(prtCont);
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            GMod.ExportToExcel(dataGrid1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 처음 채울 때(지운 항목 없음)는 조회하지 않는다.
            if (e.RemovedItems.Count == 0) return;

            // Any later office change re-runs the query for that office.
            ControlsUtil.PerformClick(btnQuery);
        }
    }
}
