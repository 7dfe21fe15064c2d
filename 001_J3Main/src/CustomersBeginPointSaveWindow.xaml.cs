/*
 * Edits a single point-adjustment entry of a customer in a modal dialog: it either creates one
 * (SaveMode.ADDNEW) or changes an existing one (SaveMode.EDIT), and the mode is fixed when the
 * window is built. Window_Loaded uses LoadDataTable to fill m_dtTable with one row, sets defaults
 * for a new entry, and copies the row into the controls with RefreshData. Saving runs AssignData,
 * then IsValid, then DbInsert or DbUpdate, and sets DialogResult so that the opener's ShowDialog
 * returns true and the opener can read Nidx. The opener sets Code before showing the window; in
 * EDIT mode that value is matched against the entry's nidx, not the customer code.
 */
using System;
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

using DevExpress.Xpf.Editors;
using J3Main.Properties;

namespace J3Main {
    /// <summary>
    /// CustomersBeginPointSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomersBeginPointSaveWindow : Window {
        #region [Provate 변수 공간]
        private PointEditTable m_dbObject;
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Holds the row being edited; every method works on Rows[0].
        /// </summary>
        private DataTable m_dtTable;
        /// <summary>
        /// Decides which query LoadDataTable runs, which title and defaults Window_Loaded sets, and
        /// whether saving inserts or updates.
        /// </summary>
        private SaveMode m_saveMode;
        #endregion

        #region [Public 속성 공간]
        public string Code { get; set; } // 원본전표 코드
        public string Nidx; // 조정전표 코드
        #endregion

        #region [Form 관련 함수 모음 : 생성자, 폼로딩, 폼종료]
        public CustomersBeginPointSaveWindow(SaveMode _saveMode) {
            InitializeComponent();
            m_saveMode = _saveMode;
            m_dbObject = new PointEditTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);

            // If the opener sets nothing, both values stay -1, and -1 is what the load query
            // filters on.
            Code = "-1";
            Nidx = "-1";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if(GMod.WindowLoadedCommon(this, m_cfgForm) != true) { Close(); return; }
            // When no row is found, for example for an unknown code, the window closes before any
            // control is filled.
            if (LoadDataTable(Code) != true) { Close(); return; }

            switch(m_saveMode) {
                case SaveMode.ADDNEW:
                    Title += " - 『조정등록』";
                    // Defaults for a new entry. AcceptChanges below makes them the row's baseline,
                    // so the prompt in Window_Closing only appears when the user changes something
                    // afterwards.
                    m_dtTable.Rows[0]["dealdate"] = System.DateTime.Today;
                    m_dtTable.Rows[0]["point"] = 0;
                    m_dtTable.Rows[0]["remarks"] = "";
                    m_dtTable.Rows[0].AcceptChanges();
                    break;

                case SaveMode.EDIT:
                    Title += " - 『조정수정』";
                    break;
            }

            if(RefreshData() != true) { Close(); return; }
            // The remarks box accepts at most 100 characters.
            txtRemarks.MaxLength = 100;
            txtEditPoint.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The unsaved-changes check runs only when no successful save closed the dialog and a
            // row was loaded. AssignData copies the controls into the row so that its RowState can
            // reflect an edit.
            if(this.DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0) {
                if(AssignData() == true) {
                    if(m_dtTable.Rows[0].RowState == System.Data.DataRowState.Modified) {
                        // Answering No cancels the close and also skips saving the window
                        // settings.
                        if(MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No) { e.Cancel = true; return; }
                    }
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            switch(e.Key) {
                // F2 with no modifier saves.
                case Key.F2: if(e.KeyboardDevice.Modifiers == ModifierKeys.None) { btnSave.PerformClick(); e.Handled = true; }; break;
            }
        }
        private void Window_ContentRendered(object sender, EventArgs e) {
            // Without input permission the window closes right after it is shown.
            if(GVar.Auth.CheckAuth("CustomersBeginPointManageUC", AuthorityType.INPUT, false, true, true) == false) { Close(); return; }
        }
        #endregion

        #region [화면 제어 함수 : LoadDataTable(), RefreshData(), AssignData()]
        /// <summary>
        /// Same rule as in the list window: "42" gives 42, and text that is not a whole number
        /// gives NULL, which matches no row.
        /// </summary>
        private static string ToSqlNumber(string _value) {
            long number;
            return long.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
        /// <summary>
        /// Builds a one-row table for the dialog. In ADDNEW mode _code is a customer code;
        /// otherwise it is an entry nidx.
        /// </summary>
        private bool LoadDataTable(string _code) {
            string sSQL = string.Empty;

            // 신규일 경우에는 현재 대상(Code)의 PointEdit 테이블 데이터를 가져오는게 아니라
            // 신규 PointEdit ROW를 생성해야 한다
            if(m_saveMode == SaveMode.ADDNEW) {
                sSQL = " select ";
                sSQL += " a.code, a.code1, a.code2, a.comp_name, a.cur_pt, b.nidx, b.dealdate, a.ocode, a.code as ccode,";
                sSQL += " b.point, b.remarks, b.data_creator, e2.name as data_creator_name, b.data_updater, e1.name as data_updater_name, b.data_updated, b.data_created";
                sSQL += " from customers as a ";
                // The extra b.nidx = -1 condition keeps the customer row but leaves the point_edit
                // columns NULL unless an entry with nidx -1 exists. ccode is taken from a.code so
                // that the new entry carries the customer's code.
                sSQL += " left join point_edit as b on (a.code = b.ccode and a.ocode = b.ocode AND b.nidx = -1)";
                sSQL += " left join employees e1 on b.data_updater = e1.code";
                sSQL += " left join employees e2 on b.data_creator = e2.code";
                sSQL += " where a.code =" + ToSqlNumber(_code);
            }
            else {
                sSQL = " select ";
                sSQL += " a.code, a.code1, a.code2, a.comp_name, a.cur_pt, b.nidx, b.dealdate, a.ocode, b.ccode,";
                sSQL += " b.point, b.remarks, b.data_creator, e2.name as data_creator_name, b.data_updater, e1.name as data_updater_name, b.data_updated, b.data_created";
                sSQL += " from customers as a ";
                sSQL += " inner join point_edit as b on (a.code = b.ccode and a.ocode = b.ocode)";
                sSQL += " left join employees e1 on b.data_updater = e1.code";
                sSQL += " left join employees e2 on b.data_creator = e2.code";
                // In EDIT mode the value passed in, which is Code, is matched against nidx.
                sSQL += " where b.nidx=" + ToSqlNumber(_code);
            }

            m_dtTable = GVar.Db.GetDataTable(sSQL);
            // A null table and an empty table both return false, and Window_Loaded then closes the
            // window.
            if(m_dtTable == null || m_dtTable.Rows.Count == 0) { return false; }
            return true;
        }
        /// <summary>
        /// Copies the row into the controls. Creator and updater details appear only outside ADDNEW
        /// mode, because a new row has none yet. Always returns true.
        /// </summary>
        private bool RefreshData() {
            DataRow dr = m_dtTable.Rows[0];

            txtCode.Text = dr["code1"].ToString();
            txtName.Text = dr["comp_name"].ToString();
            txtCurPoint.Text = dr["cur_pt"].ToString();
            dtpDealdate.EditValue = GMod.ConvertToDateTime(dr["dealdate"]);
            txtEditPoint.Text = dr["point"].ToString();
            txtRemarks.Text = dr["remarks"].ToString();

            if(m_saveMode != SaveMode.ADDNEW) {
                txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_created"]);
                txtDataCreatorName.Text = dr["data_creator_name"].ToString();
                txtDataCreator.Text = string.Format(" ({0})", dr["data_creator"]);
                txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_updated"]);
                txtDataUpdaterName.Text = dr["data_updater_name"].ToString();
                txtDataUpdater.Text = string.Format(" ({0})", dr["data_updater"]);
            }
            return true;
        }
        /// <summary>
        /// Writes the control values into the row through TableBase.ChangedAssign; both saving and
        /// the close check use it. Always returns true.
        /// </summary>
        private bool AssignData() {
            DataRow dr = m_dtTable.Rows[0];

            //오토넘버는 일단 지운다
            if(m_saveMode == SaveMode.ADDNEW) {
                TableBase.ChangedAssign(dr, "nidx", DBNull.Value);
            }
            TableBase.ChangedAssign(dr, "dealdate", dtpDealdate.EditValue);
            TableBase.ChangedAssign(dr, "point", txtEditPoint.Value);
            TableBase.ChangedAssign(dr, "remarks", txtRemarks.Text);

            return true;
        }
        #endregion

        #region [DB Insert, SQL Update, SQL Delete 및 데이터체크]
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            if(btnSave.IsFocused != true) { btnSave.Focus(); }
            // The controls are copied into the row before validation, so IsValid checks what is on
            // screen.
            if(AssignData() != true) { return; }
            if(IsValid() != true) { return; }

            bool bSucced = false;
            switch(m_saveMode) {
                case SaveMode.ADDNEW:
                    bSucced = DbInsert(); break;

                case SaveMode.EDIT:
                    bSucced = DbUpdate(); break;
            }
            // On failure the dialog stays open with the entered values.
            if(bSucced != true) {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            // The notice is shown over the owner because setting DialogResult closes this window.
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            // This makes ShowDialog return true in btnAdd_Click, which then reads Nidx.
            DialogResult = true;
        }

        /// <summary>
        /// Checks the row with m_dbObject.IsValidInput. On failure it shows the message, if there
        /// is one, and moves focus to the control that ControlsUtil finds for the failed field.
        /// </summary>
        private bool IsValid() {
            if(m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]) != true) {
                if(m_dbObject.LastInvalidErrMessage != string.Empty) {
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }
                Control lastErrControl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if(lastErrControl != null && lastErrControl.Focusable == true) { lastErrControl.Focus(); }
                return false;
            }
            return true;
        }

        //INSERT INTO 구문 생성 및 전송
        private bool DbInsert() {
            // A new entry records the current user as both creator and updater.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;
            if(m_dbObject.InsertRow(m_dtTable.Rows[0]) != true) { return false; }
            Code = m_dtTable.Rows[0]["code"].ToString();
            // Nidx is read back from the row after InsertRow; the list window passes it to
            // RefreshSheetRow to fetch the new entry.
            Nidx = m_dtTable.Rows[0]["nidx"].ToString();
            return true;
        }

        //UPDATE 구문 생성 및 전송
        private bool DbUpdate() {
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;
            if(m_dbObject.UpdateRow(m_dtTable.Rows[0]) != true) { return false; }
            // Code is set to the row's nidx, the same kind of value it carried when the row was
            // loaded in EDIT mode.
            Code = m_dtTable.Rows[0]["nidx"].ToString();
            return true;
        }
        #endregion
    }
}
