/*
 * Edits the prior-year cost of sales for one year, office code and account code, held as a single
 * row of account_yearly_salecost. On load, the window relabels itself for the account, then loads
 * the row. If no row exists, it asks the table object for a new one and sets the key columns, then
 * shows the row's amounts in numeric boxes. After rendering, it checks permissions and compares
 * the stored ending inventory with the one from the prior-year balance sheet, recalculating cost
 * of sales when they differ. Saving recalculates, copies the boxes back into the row, validates,
 * then inserts or updates and exposes the result through SaleCost.
 */
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjLib.DB;
using MjWpfControls;
using MjWpfForms;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
    /// <summary>
    /// J3 > 회계관리 > 전기분 매출원가(상품) 및 (제품)
    /// </summary>
    public partial class AcntYearlySaleCostWindow : Window
    {
        #region ==================================================================================== Member Variables
        /**
        * db
        **/
        private AccountYearlySaleCostTable m_dbObject;

        /**
         * data
         **/
        private DataTable m_dtTable; // from db

        /**
         * config file
         **/
        private IConfigManager m_cfgForm; // 설정 파일

        /**
         * authority
         **/
        private bool m_isReadOnlyAuth;

        /**
         * save mode
         **/
        private SaveMode m_saveMode;

        /**
         * key items
         **/
        private int m_keyYear;
        /// <summary>
        /// Together with m_keyYear these select the row in LoadDataTable and are written into the
        /// key columns of a new row in ADDNEW mode.
        /// </summary>
        private int m_keyOfficeCode;
        private string m_keyAcntCode;
        #endregion // Member Variables ===============================================================================

        #region 프로퍼티
        /// <summary>
        /// Set only after a successful save, from txt11, so callers should read it only when the
        /// dialog result is true.
        /// </summary>
        public double SaleCost { get; private set; }
        #endregion // 프로퍼티

        #region ==================================================================================== Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="_year"></param>
        /// <param name="_officeCode"></param>
        /// <param name="_accountCode">"45100":상품, "45500":제품</param>
        public AcntYearlySaleCostWindow(int _year, int _officeCode, string _accountCode)
        {
            InitializeComponent();

            // Starts writable and is switched on in Window_ContentRendered, before
            // GetExternalDatas reads it.
            m_isReadOnlyAuth = false;

            // 매개변수 키
            m_keyYear = _year;
            m_keyOfficeCode = _officeCode;
            m_keyAcntCode = _accountCode;

            m_dbObject = new AccountYearlySaleCostTable(GVar.Db);

            // The config is looked up by this window's type name and is handed to both
            // WindowLoadedCommon and WindowClosingCommon.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
        }
        #endregion //Constructor ==============================================================================

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // Runs before the data load because it only changes the title and labels for the
            // account code.
            ChangeTitles();

            if (!LoadDataTable())
            {
                Close();
                return;
            }

            // LoadDataTable has already chosen the mode from the row count, so ADDNEW here means
            // the query returned no rows.
            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    m_dbObject.GetNewRow(m_dtTable);
                    m_dtTable.Rows[0]["yyyy"] = m_keyYear;
                    m_dtTable.Rows[0]["ocode"] = m_keyOfficeCode;
                    m_dtTable.Rows[0]["account_code"] = m_keyAcntCode;
                    // Without AcceptChanges the row would stay in the Added state, and later edits
                    // would never make it Modified, so Window_Closing would never warn about
                    // unsaved input.
                    m_dtTable.Rows[0].AcceptChanges();
                    break;

                case SaveMode.EDIT:
                    break;
            }

            // Copies the row's columns into txt1 to txt11; it always returns true.
            if (!RefreshData())
            {
                Close();
                return;
            }

            txt1.Focus();
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true))
            {
                Close();
                return;
            }

            // Without input permission, saving is disabled and only txt1 to txt9 are made
            // read-only, because the loop covers 1 to 9 and skips any name FindName cannot
            // resolve.
            if (!GVar.Auth.GetValue(GetType().Name, AuthorityType.INPUT))
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.");
                m_isReadOnlyAuth = true;
                btnSave.IsEnabled = false;

                for (int i = 1; i <= 9; i++)
                {
                    var t = FindName($"txt{i}") as TextBox;
                    if (t != null) t.IsReadOnly = true;
                }
            }

            // Called after the permission check so that m_isReadOnlyAuth is already set when a
            // changed inventory is found.
            if (!GetExternalDatas())
            {
                Close();
                return;
            }
        }

        /// <summary>
        /// 전기분 재무상태표에서 기말재고액 가져오기
        /// </summary>
        /// <returns></returns>
        private bool GetExternalDatas()
        {
            double inventoryCur;
            double inventoryDB;

            bool recalc = false; // 매출원가 다시 계산?

            // txt10 holds the end_invn value loaded from the row. For example, a box showing 1,000
            // against a balance-sheet value of 1,200 reports "1,000 -> 1,200". A writable user
            // gets the box set to 1,200 and a recalculation, while a read-only user only gets the
            // message.
            inventoryCur = (double)txt10.Value;
            inventoryDB = m_dbObject.GetEndInventoryByYearlyBs(m_keyAcntCode, m_keyYear, m_keyOfficeCode);

            if (inventoryDB != inventoryCur)
            {
                if (m_isReadOnlyAuth)
                {
                    MsgBox.ShowInformation($"읽기전용 권한이므로 [전기분 재무상태표]에서 변경된 기말재고액을 적용할 수 없습니다.\n기말 재고액: {inventoryCur:#,##0} -> {inventoryDB:#,##0}", "기말 재고액");
                }
                else
                {
                    MsgBox.ShowInformation($"[전기분 재무상태표]에서 변경된 기말재고액을 적용하여 매출원가를 재계산합니다.\n기말 재고액: {inventoryCur:#,##0} -> {inventoryDB:#,##0}", "기말 재고액");
                    txt10.Text = inventoryDB.ToString();
                    recalc = true;
                }
            }

            if (recalc)
            {
                // This updates txt11 on screen only; the row changes when AssignData runs on save
                // or close, so closing without saving then prompts.
                CalcSaleCost();
            }

            return true;
        }

        private void ChangeTitles()
        {
            string conditionText;
            // For "45100" the design-time wording is kept as is. "45500" swaps that word for the
            // product wording and also relabels lbl2. Any other code substitutes the raw account
            // code text.
            switch (m_keyAcntCode) 
            { 
                case "45100": return;
                case "45500": conditionText = "제품"; lbl2.Content = "2. 당기 제품 제조원가"; break;
                default: conditionText = m_keyAcntCode; break;
            }

            Title = Title.Replace("상품", conditionText);

            ChangeLableText(lbl1, conditionText);
            ChangeLableText(lbl8, conditionText);
            ChangeLableText(lbl9, conditionText);
            ChangeLableText(lbl10, conditionText);
        }

        private void ChangeLableText(Label lbl1, string _title)
        {
            // Replaces every occurrence of the word in the label's current content, so calling it
            // twice has no further effect.
            lbl1.Content = lbl1.Content.ToString().Replace("상품", _title);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // After a successful save DialogResult is true and the prompt is skipped. Otherwise
            // the boxes are copied into the row first, so the Modified state reflects what is on
            // screen.
            if (DialogResult != true && m_dtTable != null)
            {
                if (AssignData())
                {
                    if (m_dtTable.Rows[0].RowState == DataRowState.Modified)
                    {
                        if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }

            // Runs on every close that is not cancelled, including after a save.
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only a bare F2 saves; F2 with Shift, Ctrl or Alt is passed on unhandled.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnSave.PerformClick();
                        e.Handled = true;
                    }
                    break;
            }
        }


        /// <summary>
        /// m_dtTable에 해당 테이블 로드
        /// </summary>
        /// <returns></returns>
        private bool LoadDataTable()
        {
            var strQuery = new StringBuilder();
            strQuery.Append("SELECT a.* FROM account_yearly_salecost a");
            strQuery.AppendFormat(" WHERE a.yyyy={0}", m_keyYear);
            strQuery.AppendFormat(" AND a.ocode={0}", m_keyOfficeCode);
            // Year and office code are integers formatted straight into the SQL. The account code
            // becomes an empty string when null, and its single quotes are doubled so it stays one
            // string literal.
            strQuery.AppendFormat(" AND a.account_code='{0}'", (m_keyAcntCode ?? string.Empty).Replace("'", "''"));

            m_dtTable = GVar.Db.GetDataTable(strQuery.ToString());
            if (m_dtTable == null) return false;

            // Zero rows select ADDNEW. With one or more rows only the first row is used from here
            // on.
            if (m_dtTable.Rows.Count < 1)
            {
                // 새로운 데이터 추가
                m_saveMode = SaveMode.ADDNEW;
            }
            else
            {
                // 기존 정보 변경모드
                m_saveMode = SaveMode.EDIT;
            }
            return true;
        }

        /// <summary>
        /// 데이터 갱신
        /// </summary>
        /// <returns></returns>
        private bool RefreshData()
        {
            // Column order maps to txt1 to txt11: the nine cost items, then ending inventory, then
            // cost of sales.
            var row = m_dtTable.Rows[0];

            //-- 데이타 채우기
            txt1.Text = row["begin_invn"].ToString();
            txt2.Text = row["buy_in"].ToString();
            txt3.Text = row["buy_ret"].ToString();
            txt4.Text = row["dc"].ToString();
            txt5.Text = row["trans_in"].ToString();
            txt6.Text = row["trans_out"].ToString();
            txt7.Text = row["tariff_ret"].ToString();
            txt8.Text = row["losses"].ToString();
            txt9.Text = row["losses_ret"].ToString();

            txt10.Text = row["end_invn"].ToString();
            txt11.Text = row["salecost"].ToString();

            return true;
        }

        /// <summary>
        /// 입력 데이터를 멤버 변수로 얻어오기
        /// </summary>
        /// <returns></returns>
        private bool AssignData()
        {
            var row = m_dtTable.Rows[0];

            //-- 수정된 데이터만 얻어오기
            row.ChangedAssign("begin_invn", txt1.Text);
            row.ChangedAssign("buy_in", txt2.Text);
            row.ChangedAssign("buy_ret", txt3.Text);
            row.ChangedAssign("dc", txt4.Text);
            row.ChangedAssign("trans_in", txt5.Text);
            row.ChangedAssign("trans_out", txt6.Text);
            row.ChangedAssign("tariff_ret", txt7.Text);
            row.ChangedAssign("losses", txt8.Text);
            row.ChangedAssign("losses_ret", txt9.Text);
            row.ChangedAssign("end_invn", txt10.Text);
            row.ChangedAssign("salecost", txt11.Text);

            return true;
        }

        /// <summary>
        /// Save
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button takes it off any box still being edited before values are
            // read. CalcSaleCost is also called directly, so the total never depends on that focus
            // handler.
            if (!btnSave.IsFocused) btnSave.Focus();

            CalcSaleCost();

            if (!AssignData())
            {
                return;
            }

            //-- 입력값 검사하기
            if (!IsValid())
            {
                return;
            }

            bool success = false;

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    success = DbInsert();
                    break;

                case SaveMode.EDIT:
                    success = DbUpdate();
                    break;
            }

            if (!success)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            // Taken from the recalculated box after the database write succeeds, so a failed save
            // leaves SaleCost unchanged.
            this.SaleCost = (double)txt11.Value;
            
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            // Because DialogResult is now true, Window_Closing skips the unsaved-changes prompt.
            DialogResult = true;
        }

        private bool IsValid()
        {
            //-- 일반 입력값 검사
            bool success = m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]);
            if (!success)
            {
                // The message is shown only when the table object supplied one. Focus then moves
                // to the control mapped from the failing field name, if that control exists and
                // can take focus.
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }

                var ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this); // 필드에 해당하는 컨트롤 찾기
                if (ctrl != null)
                {
                    if (ctrl.Focusable)
                    {
                        ctrl.Focus();
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// DBInsert
        /// </summary>
        private bool DbInsert()
        {
            // An insert stamps both creator and updater with the logged-in user, while DbUpdate
            // stamps only the updater.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            //-- DB에 입력
            if (!m_dbObject.InsertRow(m_dtTable.Rows[0]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DBUpdate
        /// </summary>
        /// <returns></returns>
        private bool DbUpdate()
        {
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            //-- DB에 수정
            return m_dbObject.UpdateRow(m_dtTable.Rows[0]);
        }

        #region 사용자 정의 함수

        private void txt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var ctrl = sender as MjNumericBox;
            // Recalculates only for numeric boxes that report a modification, so tabbing through
            // unchanged boxes leaves txt11 untouched.
            if (ctrl == null || !ctrl.IsModified) return;

           CalcSaleCost();
        }

        /// <summary>
        /// 매출원가 계산
        /// </summary>
        private void CalcSaleCost()
        {
            // Example: begin 100 + buy 500 - returns 20 - dc 10 + trans_in 30 - trans_out 40 -
            // tariff_ret 5 + losses 15 - losses_ret 5 - end inventory 200 = 365, which is written
            // to txt11 as text.
            var r = txt1.Value + txt2.Value - txt3.Value - txt4.Value + txt5.Value - txt6.Value - txt7.Value + txt8.Value - txt9.Value - txt10.Value;
            txt11.Text = r.ToString();
        }
        #endregion
    }
}
