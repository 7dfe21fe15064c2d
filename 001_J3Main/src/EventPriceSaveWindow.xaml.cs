/*
 * A WPF dialog that adds or edits one event_price row, held as the first row of m_dtTable and
 * shared by every method here. The caller creates the window with a SaveMode and sets Nidx (and
 * optionally m_ocode) before it loads. Window_Loaded loads the row by key, creates a blank row in
 * ADDNEW, fills the office combo and then copies the row into the controls with RefreshData.
 * Saving runs AssignData (controls to row), validation, and an insert or update, then notifies
 * CallerHandler. With continue-save on, the form resets for another entry instead of closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using MjLib;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// EventPriceSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EventPriceSaveWindow : Window
    {
        /// <summary>
        /// Table helper that creates the blank row, validates it and performs the insert and
        /// update.
        /// </summary>
        EventPriceTable m_dbObject;
        /// <summary>
        /// Holds the edited record; every method reads and writes Rows[0] only.
        /// </summary>
        System.Data.DataTable m_dtTable;
        /// <summary>
        /// Per-user settings keyed by this window's class name; among other things it keeps the
        /// continue-save checkbox state.
        /// </summary>
        IConfigManager m_cfgForm;
        SaveMode m_saveMode = SaveMode.ADDNEW;
        /// <summary>
        /// Event key as text, parsed by LoadDataTable, so it must be set before the window loads; a
        /// non-integer value makes loading fail and the window close. "-1" means no key yet, and
        /// after an insert it holds the new key.
        /// </summary>
        public string Nidx { get; set; }
        public bool IsShowContinue { private get; set; }    // 계속 저장 보이기 여부(ADDNEW Mode)
        public SaveWindowDelegate CallerHandler { private get; set; }
        /// <summary>
        /// When not -1, Window_ContentRendered selects this office, replacing the value RefreshData
        /// took from the row.
        /// </summary>
        public int m_ocode;
        /// <summary>
        /// Hidden flag as loaded, compared in IsValidCloseYn to detect an attempt to un-hide the
        /// event.
        /// </summary>
        public bool m_bCloseYn;

        #region EventPriceSaveWindow - 윈도우 관련 메소드
        public EventPriceSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();
            m_saveMode = _saveMode;
            m_dbObject = new EventPriceTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
            Nidx = "-1";
            m_ocode = -1;
            m_bCloseYn = false;
        }

        // 윈도우의 Loaded 이벤트 핸들러
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            txtName.MaxLength = 100;
            txtRemarks.MaxLength = 100;

            // Any failure here closes the window before any control is filled.
            if (!LoadDataTable(Nidx))
            {
                this.Close();
                return;
            }

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    Title += " - 『신규등록』";

                    if (GVar.LoginUser.IsAdmin == false)
                    {
                        cmbOcode.IsEnabled = false;
                    }
                    else
                    {
                        cmbOcode.IsEnabled = true;
                    }

                    // 새로운 행을 만들고, row state를 UnChanged로 바꾼다.
                    m_dbObject.GetNewRow(m_dtTable);
                    // The fresh row starts as Unchanged, so the Closing check sees it as modified
                    // only after AssignData writes into it.
                    m_dtTable.Rows[0].AcceptChanges();
                    break;
                case SaveMode.EDIT:
                    Title += " - 『수정』";
                    cmbOcode.IsEnabled = false;
                    break;
            }

            // Runs before RefreshData so that the ocode value from the row has an item to match in
            // the combo.
            InitComboBox();

            if (!RefreshData())
            {
                this.Close();
                return;
            }

            // 새로추가 모드일때만 작동
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue)
            {
                chkContinueSave.Visibility = Visibility.Visible;
                // The setting is stored as bool text, and only the exact text "False" leaves the
                // box unchecked; "True" or any other value checks it.
                if (m_cfgForm.GetValue("chkContinueSave", false.ToString()) == false.ToString())
                {
                    chkContinueSave.IsChecked = false;
                }
                else
                {
                    chkContinueSave.IsChecked = true;
                }
            }
            else
            {
                chkContinueSave.Visibility = Visibility.Collapsed;
            }

            txtName.Focus();
        }

        // 콤보박스 채우기
        private void InitComboBox()
        {
            FillComboBoxUtil.Fill(cmbOcode, OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.NONE, GVar.LoginUser.OfficeCode);
        }

        // 윈도우 Closing 이벤트 핸들러
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 다이얼로그 결과값 리턴이 아닐때만 체크(다이얼로그 결과값이 있단건 저장이 되었단 의미)
            if (this.DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0)
            {
                // AssignData pulls the current control values into the row first, so RowState
                // reflects unsaved edits; a DialogResult of true means a save finished and skips
                // the prompt.
                if (AssignData() && m_dtTable.Rows[0].RowState == DataRowState.Modified)    // 데이터가 변경되었으면
                {
                    // No cancels the close, while Yes falls through and the window settings are
                    // still saved.
                    if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == System.Windows.MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // 설정 저장
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Input.Key keyVal = e.Key;
            switch (keyVal)
            {
                case Key.F2:
                    // Only a plain F2 triggers Save, as a button click; F2 with any modifier key
                    // is ignored.
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;
                    ControlsUtil.PerformClick(btnSave); e.Handled = true; break;
            }
        }

        /// <summary>
        /// Window_ContentRendered
        /// 
        /// 화면출력 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered fires after Loaded, so a preset office here wins over the row's
            // ocode.
            if (m_ocode != -1)
            {
                this.cmbOcode.SelectedValue = m_ocode;
                return;
            }
        }
        #endregion

        #region EventPriceSaveWindow - 데이터 관련 메소드
        /// <summary>
        /// LoadDataTable
        /// 
        /// 데이터 가져오기
        /// </summary>
        /// <returns>성공 : true , 실패 : false</returns>
        private bool LoadDataTable(string _nidx)
        {
            int nidx;
            // A non-numeric key returns false, and Window_Loaded then closes the window.
            if (!int.TryParse(_nidx, out nidx)) return false;

            // DB에서 해당 행사 데이터를 불러온다.
            string query;
            query = "select a.*, b.name AS data_updater_name, c.name AS data_creator_name from event_price as a";
            query += " left join employees as b on a.data_updater=b.code";
            query += " left join employees as c on a.data_creator=c.code";
            // nidx is an int after TryParse, so only a number reaches the SQL text; the two
            // employee joins add the creator and updater names shown in EDIT mode.
            query += " where a.nidx=" + nidx;

            // null signals a failed query; an empty result still returns true and is rejected
            // later by RefreshData.
            m_dtTable = GVar.Db.GetDataTable(query, true, false);
            if (m_dtTable == null) return false;
            else return true;
        }

        /// <summary>
        /// RefreshData
        /// 
        /// 테이블에 있는 데이터를 폼에 출력
        /// </summary>
        /// <returns>성공 : true , 실패 : false</returns>
        private bool RefreshData()
        {
            // With no row, callers (Window_Loaded, ContinueAddNew) close the window.
            if (m_dtTable.Rows.Count == 0) return false;
            DataRow row = m_dtTable.Rows[0];

            // 컨트롤에 행을 채운다.
            cmbOcode.SelectedValue = row["ocode"];
            txtName.Text = row["name"].ToString();           // 행사명  
            // Stored codes are combo positions, so e_type 2 selects the third item; both columns
            // must hold integer text for int.Parse.
            cmbBaseType.SelectedIndex = int.Parse(row["e_base_price"].ToString());
            cmbType.SelectedIndex = int.Parse(row["e_type"].ToString());
            dtpStartDate.EditValue = GMod.ConvertToDateTime(row["start_date"]);    // 시작일
            dtpEndDate.EditValue = GMod.ConvertToDateTime(row["end_date"]);        // 종료일
            txtPrice.Text = row["e_price"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            // The cast expects hidden to be a non-null bool.
            chkHideData.IsChecked = (bool)row["hidden"];       // 숨김 - 체크인 경우( 사용안함 )

            m_bCloseYn = (bool)row["hidden"];

            // Audit fields are shown only for an existing record.
            if (m_saveMode != SaveMode.ADDNEW)
            {
                txtDataCreated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_created"]);
                txtDataCreatorName.Text = row["data_creator_name"].ToString();
                txtDataCreator.Text = String.Format(" ({0})", row["data_creator"]);
                txtDataUpdated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_updated"]);
                txtDataUpdaterName.Text = row["data_updater_name"].ToString();
                txtDataUpdater.Text = String.Format(" ({0})", row["data_updater"]);
            }

            return true;
        }

        // 컨트롤에서 테이블의 행으로
        private bool AssignData()
        {
            DataRow row = m_dtTable.Rows[0];

            // Only ADDNEW writes the key: DBNull while Nidx is "-1", otherwise the parsed Nidx.
            if (m_saveMode == SaveMode.ADDNEW)
            {
                if (Nidx == "-1")
                {
                    TableBase.ChangedAssign(row, "nidx", DBNull.Value);
                }
                else
                {
                TableBase.ChangedAssign(row, "nidx", int.Parse(Nidx));
            }
            }

            TableBase.ChangedAssign(row, "ocode", cmbOcode.SelectedValue);
            TableBase.ChangedAssign(row, "name", txtName.Text);
            // Combo positions are stored as numbers, the reverse of RefreshData.
            TableBase.ChangedAssign(row, "e_base_price", cmbBaseType.SelectedIndex);
            TableBase.ChangedAssign(row, "e_type", cmbType.SelectedIndex);
            TableBase.ChangedAssign(row, "start_date", dtpStartDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "end_date", dtpEndDate.GetSelectedDateDbNull());
            TableBase.ChangedAssign(row, "e_price", txtPrice.Value);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            // IsChecked is a nullable bool.
            TableBase.ChangedAssign(row, "hidden", chkHideData.IsChecked);

            // The result is always true here, though callers still test it.
            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Focus leaves the current editor before AssignData reads the controls.
            if (!btnSave.IsFocused)
            {
                btnSave.Focus();
            }

            if (!AssignData()) return;
            if (!IsValid()) return;
            // In EDIT, if un-hiding is refused, the checkbox is set back to hidden and nothing is
            // saved.
            if (m_saveMode == SaveMode.EDIT && !IsValidCloseYn())
            {
                chkHideData.IsChecked = true;
                return;
            }

            bool bSaveResult = false;

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    bSaveResult = DbInsert();
                    break;
                case SaveMode.EDIT:
                    bSaveResult = DbUpdate();
                    break;
            }

            // On failure the window stays open with the user's input intact.
            if (bSaveResult == false)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            // 메시지 출력
            MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            // After an insert, Nidx already holds the new key that DbInsert read back.
            if (CallerHandler != null)
            {
                CallerHandler(Nidx, m_saveMode);
            }

            // Continue-save applies only to ADDNEW; otherwise DialogResult true closes the dialog
            // and tells Window_Closing not to prompt.
            if (chkContinueSave.IsChecked == true && m_saveMode == SaveMode.ADDNEW)
            {
                ContinueAddNew();
            }
            else
            {
                // 다이얼로그 결과값 리턴. 저장되었단 의미
                DialogResult = true;
            }
        }

        private void ContinueAddNew()
        {
            // Resetting Nidx makes the next AssignData write a DBNull key.
            Nidx = "-1";

            //-- 테이블의 내용을 지우고 새로운 행을 만든다.
            m_dtTable.Rows.Clear();
            m_dbObject.GetNewRow(m_dtTable);
            m_dtTable.Rows[0].AcceptChanges();

            if (GVar.LoginUser.IsAdmin == false)
            {
                cmbOcode.IsEnabled = false;
            }
            else
            {
                cmbOcode.IsEnabled = true;
            }

            if (!RefreshData())
            {
                this.Close();
                return;
            }

            txtName.Focus();
        }

        #region DB 관련 메소드
        /// <summary>
        /// IsValid
        /// 
        /// 저장전 확인
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            // Validation checks the row, not the controls, so AssignData must run first;
            // LastInvalidErrField names the column whose control gets focus.
            if (m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]) == false)
            {
                // With an empty message no box is shown, but focus still moves to the field.
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    System.Windows.MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }

                var control = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (control != null && control.Focusable)
                {
                    control.Focus();
                }

                return false;
            }

            return true;
        }
        #endregion

        #region 닫기 유효성 검사
        /// <summary>
        /// Returns false only when a hidden event is being un-hidden while one of its products
        /// belongs to another visible event of the same office.
        /// </summary>
        private bool IsValidCloseYn()
        {
            string where = string.Empty;
            string strUseCode = string.Empty;
            System.Data.DataTable _dt = null;

            // 저장 전에 유효성 체크
            if (m_bCloseYn == true && chkHideData.IsChecked == false)
            {
                int nidx;
                // A non-numeric key skips the check.
                if (!int.TryParse(Nidx, out nidx)) return true;

                // 1. 행사 상품
                where = "";
                where += "SELECT a.nidx, a.name";
                where += " FROM event_price AS a";
                where += " INNER JOIN event_x_product AS b ON a.nidx = b.nidx";
                where += " WHERE";
                where += " a.nidx <> " + nidx;
                where += " AND a.ocode = " + cmbOcode.SelectedValue;
                where += " AND a.hidden = 0 ";
                where += " AND b.pcode IN ( ";
                where += " SELECT pcode ";
                where += " FROM event_x_product AS a ";
                where += " WHERE ";
                where += " a.nidx = " + nidx;
                where += " ) ";
                where += " GROUP BY a.nidx, a.name ";

                // The query lists other visible events in the same office that share a pcode with
                // this event, one row per event.
                _dt = GVar.Db.GetDataTable(where, true, false);

                // A failed query or no match lets the save go ahead.
                if (_dt == null) return true;  // 검색결과가 없는경우 유효성 무시

                if (_dt.Rows.Count == 0) return true;   // 검색결과가 없는경우 유효성 무시

                // Names the first match and counts the rest; for example, 3 rows give "[name]외 2
                // 건".
                strUseCode = "[" + _dt.Rows[0]["name"].ToString() + "]";

                if (_dt.Rows.Count > 1)
                {
                    int nCnt = _dt.Rows.Count;
                    nCnt--;
                    strUseCode += "외 " + nCnt + " 건";
                }

                MessageBox.Show("해당행사에 사용된 상품이" + " " + strUseCode + " " + "에서 사용하고 있기때문에\n\n행사종료를 해제 할 수 없습니다.", "확인");

                return false;
            }

            return true;
        }

        private bool DbInsert()
        {
            // Creator and updater are both the login user; the name columns come from the load
            // query's joins.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            if (m_dbObject.InsertRow(m_dtTable.Rows[0], true) == false)
            {
                return false;
            }
            // The key is read back from the row after InsertRow.
            Nidx = m_dtTable.Rows[0]["nidx"].ToString();

            return true;
        }

        private bool DbUpdate()
        {
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            return m_dbObject.UpdateRow(m_dtTable.Rows[0], true);
        }
        #endregion

        #endregion EventPriceSaveWindow - 데이터 관련 메소드

        #region EventPriceSaveWindow - 마우스 키보드 관련 이벤트 핸들러
        private void chkContinueSave_Click(object sender, RoutedEventArgs e)
        {
            // Saved as "True" or "False" text and read back in Window_Loaded.
            m_cfgForm.SetValue("chkContinueSave", chkContinueSave.IsChecked.ToString());
        }
        #endregion EventPriceSaveWindow - 마우스 키보드 관련 이벤트 핸들러
    }
}
