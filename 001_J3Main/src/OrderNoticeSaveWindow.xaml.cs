/*
 * Adds or edits order notices stored in the ordnotice table. When the bulk flag is set, it instead
 * writes the typed title and content into every notice selected in a grid given to the
 * constructor. Window_Loaded loads the row for Nidx into m_dtTable, or creates a new row for
 * ADDNEW, and RefreshData copies that row into the controls. btnSave_Click checks the customer and
 * all-office choices, then DbInsert or DbUpdate copies the control values back into the row and
 * saves it through m_dbObject. Every step works on the single row m_dtTable.Rows[0]. Callers set
 * Nidx for EDIT, plus CallerHandler and IsShowContinue, before the window loads.
 */
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// OrderNoticeSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OrderNoticeSaveWindow : System.Windows.Window
    {
        private const int CODE_MAX_LENGTH = 4;

        /// <summary>
        /// Table helper that supplies new rows and validation and performs the insert, update and
        /// all-office copy.
        /// </summary>
        private OrdNoticeTable m_dbObject;

        /// <summary>
        /// Holds the notice being edited, and every method reads and writes only Rows[0]. In bulk
        /// mode UpdateUnit replaces it with each selected notice in turn.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;

        private SaveMode m_saveMode;
        private BizMode m_bizMode;

        /// <summary>
        /// Set from the constructor's bulk flag; switches Save to updating every selected row of
        /// m_Grid.
        /// </summary>
        private bool m_TotalUpdateMode;

        /// <summary>
        /// 추가 입력 창 디폴트 값 지정
        /// </summary>
        public string AddNewDefaultText { private get; set; }

        /// <summary>
        /// 계속 입력 체크박스 표시 여부
        /// </summary>
        public bool IsShowContinue { private get; set; }

        /// <summary>
        /// Called with the saved nidx and save mode after a successful save. When several customers
        /// are picked, it is called once per inserted notice.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }

        /// <summary>
        /// Key of the notice to load. The constructor and ContinueAddNew reset it to "-1", and each
        /// insert overwrites it with the key read from the inserted row.
        /// </summary>
        public string Nidx { get; set; }

        /// <summary>
        /// Grid whose SelectedItems drive the bulk update; btnSave_Click reads it only in bulk
        /// mode.
        /// </summary>
        private DevExpress.Xpf.Grid.GridControl m_Grid;
        public OrderNoticeSaveWindow(SaveMode _saveMode, BizMode _bizMode, bool _updateMode = false, DevExpress.Xpf.Grid.GridControl _grid = null)
        {
            InitializeComponent();


            this.m_saveMode = _saveMode;
            this.m_bizMode = _bizMode;

            m_dbObject = new OrdNoticeTable(GVar.Db);

            m_dbObject.SkipValidations = new string[] { "comp_sn" };  //회사명은 자동이므로 FK 확인 안함

            // Per-user settings keyed by this class's name. They are passed to WindowLoadedCommon
            // on load and to WindowClosingCommon on close.
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);

            Nidx = "-1";

            m_TotalUpdateMode = _updateMode;

            m_Grid = _grid;
        }

        #region 이벤트 처리

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
            {
                Close();
                return;
            }

            //Master FindBox 설정
            CustomersFindWindow.Params p1 = new CustomersFindWindow.Params("");
            // Multi-select lets DbInsert create one notice per chosen customer. The list is
            // limited to the login user's office.
            p1.IsAllowMultiSelect = true;
            p1.IsCheckOrdLoginID = true; //ID가 있는 거래처만 표시
            p1.Ocode = GVar.LoginUser.OfficeCode;
            this.fbCustomersBuy.Parms = p1;

            if(m_TotalUpdateMode)
            {
                // Bulk saves never consult the customer choice per notice, so the customer group
                // is hidden.
                this.gb_CustomerSelect.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Fails when Nidx is not a number or the query returns no table; the window then
            // closes.
            if (LoadDataTable(Nidx) == false)
            {
                Close();
                return;
            }

            //Window Loaded - 표준소스

            switch (m_saveMode)
            {

                case SaveMode.ADDNEW:
                    {
                        Title += " - 『신규등록』";
                        m_dbObject.GetNewRow(m_dtTable); //new row 로딩(+ 최대값)
                                                         //Change상태를 무조건 clear
                        m_dtTable.Rows[0].AcceptChanges();
                        break;
                    }

                case SaveMode.EDIT:
                    {
                        Title += " - 『수정』";
                        break;
                    }
            }

            // The continue-entry checkbox appears only when adding and the caller asked for it,
            // and it starts checked.
            if (m_saveMode == SaveMode.ADDNEW && IsShowContinue == true)
            {
                chkContinueSave.Visibility = System.Windows.Visibility.Visible;
                chkContinueSave.IsChecked = true;
            }
            else
                chkContinueSave.Visibility = System.Windows.Visibility.Collapsed;

            if (RefreshData() == false)
            {
                Close();
                return;
            }

            txtTitle.Focus();
        }

        /// <summary>
        /// Copies Rows[0] into the controls and needs that row to exist. The customer finder is
        /// filled only when ccode is non-empty and not 0. For example, "" or "0" leaves the finder
        /// untouched, while "15" shows code 15 with comp_name from the customers join.
        /// </summary>
        private bool RefreshData()
        {
            DataRow dr = m_dtTable.Rows[0];

            this.txtTitle.Text = m_dtTable.Rows[0]["title"].ToString();
            this.txtContent.Text = m_dtTable.Rows[0]["cont"].ToString();

            if (!m_dtTable.Rows[0]["ccode"].ToString().Equals("") && int.Parse(m_dtTable.Rows[0]["ccode"].ToString()) != 0)
            {
                this.fbCustomersBuy.SetTextCode(m_dtTable.Rows[0]["ccode"], m_dtTable.Rows[0]["comp_name"]);
            }

            return true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Closes the window unless the user has input authority for the notice management
            // screen.
            if (GVar.Auth.CheckAuth(typeof(OrderNoticeManageUC).Name, AuthorityType.INPUT, false, true, true) == false)
            {
                Close();
                return;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Asks before closing only when the dialog was not saved and the row is in Modified
            // state. Answering No cancels the close and skips saving the window settings.
            if (this.DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0 && m_dtTable.Rows[0].RowState == DataRowState.Modified)
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    {
                        // Only a bare F2 triggers Save; Ctrl+F2 or Shift+F2 pass through
                        // unhandled.
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            ControlsUtil.PerformClick(this.btnSave);
                            e.Handled = true;
                        }
                        break;
                    }
            }
        }

        #endregion


        #region DB 작업

        /// <summary>
        /// The key is parsed as a long first, so only a number is placed in the SQL text; "abc"
        /// returns false before any query. Customers are left-joined for comp_name. Only a null
        /// result counts as failure, so a table with no rows still returns true.
        /// </summary>
        private bool LoadDataTable(string _nidx)
        {
            long nidxValue;
            if (!long.TryParse(_nidx, out nidxValue))
            {
                return false;
            }

            //데이타 로딩
            string sql = string.Empty;

            sql += "SELECT a.nidx, a.ocode, a.biztype, a.title, a.cont";
            sql += " ,a.ccode, a.noticegroup, a.data_created, a.data_creator, a.data_updated";
            sql += ", a.data_updater, c.comp_name";
            sql += " FROM ordnotice AS a ";
            sql += " LEFT JOIN customers AS c ON (a.ccode = c.code)";

            sql += " where a.nidx=" + nidxValue;

            m_dtTable = GVar.Db.GetDataTable(sql, true, false);

            if (m_dtTable == null)
            {
                return false;
            }

            return true;
        }
        #endregion

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (btnSave.IsFocused == false)
                btnSave.Focus();

            // Bulk branch: after confirmation, each selected grid row's nidx is reloaded and
            // updated with the current title and content, while a progress dialog counts the rows.
            if (m_TotalUpdateMode)
            {
                string nidx = string.Empty;
                bool ArgSucc = false;
                if (MsgBox.ShowYesNo("정말 선택한 공지사항을 일괄 수정 하시겠습니까?", "공지사항 일괄수정") == MessageBoxResult.No)
                {
                    return;
                }

                double maxSize;
                int mSize = this.m_Grid.SelectedItems.Count;

                // The progress maximum is the number of selected rows, so 3 selected rows give a
                // maximum of 3.0 and three Increase calls.
                maxSize = double.Parse(mSize.ToString());
                var pForm = new ProgressDialog();
                pForm.Show(Owner, "공지사항일괄수정중...", maxSize);

                foreach (DataRowView dr in this.m_Grid.SelectedItems)
                {
                    nidx = dr.Row["nidx"].ToString();
                    pForm.Increase();
                    this.Cursor = System.Windows.Input.Cursors.Wait;

                    // ArgSucc becomes true once any row updates. With 5 selected rows and 2
                    // failures, the save still reports success; the error appears only when every
                    // update fails.
                    if (UpdateUnit(nidx))
                        ArgSucc = true;

                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                pForm.Close();
                if (!ArgSucc)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return;
                }
                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
                this.DialogResult = true;
            }
            else
            {
                #region 거래처 선택시 아이디 확인

                // With no multi-selection but a single customer code, the customer's login_id is
                // looked up and a missing ID asks for confirmation. In both branches, a customer
                // choice combined with the all-office checkbox is rejected before any save.
                if(fbCustomersBuy.ResultMutiCode == "" || fbCustomersBuy.ResultMutiCode == null)
                {
                    if (fbCustomersBuy.Code != string.Empty)
                    {
                        long custCode;
                        // A code that fails to parse leaves custCode at 0, and that 0 is what the
                        // query searches for.
                        long.TryParse(this.fbCustomersBuy.Code, out custCode);
                        string sql = string.Format("SELECT login_id FROM customers WHERE code = {0}", custCode);
                        DataRow custInfo = GVar.Db.GetDataRow(sql);

                        if (custInfo["login_id"].ToString() == string.Empty)
                        {
                            string warR = string.Format("『{0}』은(는) 주문용 ID가 부여되어 있지 않았습니다. \n주문용ID는 거래처관리에서 지정합니다.(유료) \n\n그래도 공지사항을 등록하시겠습니까?", this.fbCustomersBuy.Text);

                            MessageBoxResult mdr1 = MsgBox.ShowYesNo(warR, GetType().Name);
                            if (mdr1 == MessageBoxResult.No) return;
                        }

                        if (this.chkOfficeAll.IsChecked == true)
                        {
                            System.Windows.MessageBox.Show("대상 거래처 선택과 전체 사업장 선택은 동시에 되지 않습니다.");
                            return;
                        }
                    }
                }
                else
                {
                    if (fbCustomersBuy.Code != string.Empty)
                    {
                        if (this.chkOfficeAll.IsChecked == true)
                        {
                            System.Windows.MessageBox.Show("대상 거래처 선택과 전체 사업장 선택은 동시에 되지 않습니다.");
                            return;
                        }
                    }
                }
                #endregion

                bool succ = false;

                switch (m_saveMode)
                {
                    case SaveMode.ADDNEW:
                        {
                            // Any save mode other than ADDNEW or EDIT leaves succ false and shows
                            // the failure message.
                            succ = DbInsert();
                            break;
                        }

                    case SaveMode.EDIT:
                        {
                            succ = DbUpdate();
                            break;
                        }
                }

                if (succ == false)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return;
                }

                FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

                // Covers the only notice, or the last of several, because DbInsert already invoked
                // the handler for the earlier ones.
                if (CallerHandler != null)
                    CallerHandler(Nidx, m_saveMode);

                //바로이어서 계속 등록
                if (chkContinueSave.IsChecked == true)
                    ContinueAddNew();
                else
                    this.DialogResult = true;
            }
            
        }

        //계속 입력시 초기화 함수
        private void ContinueAddNew()
        {
            // Returns to the state Window_Loaded's ADDNEW path produces: the old row is dropped, a
            // fresh row is marked unchanged, and the controls are refilled. m_saveMode stays
            // ADDNEW, since the checkbox only shows in that mode.
            Nidx = "-1";

            m_dtTable.Rows.Clear();
            m_dbObject.GetNewRow(m_dtTable); //new row 로딩(+ 최대값)
            
            m_dtTable.Rows[0].AcceptChanges();

            if (RefreshData() == false)
            {
                Close();
                return;
            }
            txtTitle.Focus();
        }

        /// <summary>
        /// Validates Rows[0] through m_dbObject for the current save mode. On failure it shows the
        /// reported message, if any, and focuses the control found for the failing field name.
        /// </summary>
        private bool IsValid()
        {
            if (m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]) == false)
            {
                if (m_dbObject.LastInvalidErrMessage != string.Empty)
                {
                    System.Windows.MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                }

                Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (ctrl != null)
                {
                    if (ctrl.Focusable == true)
                        ctrl.Focus();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the audit columns first, then inserts either one notice per selected customer or
        /// one notice, which the all-office option can copy to other offices.
        /// </summary>
        private bool DbInsert()
        {
            int ofcCount = 0;  //사업장갯수
            try
            {
                m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
                m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
                


                // The same row is refilled and inserted once per selected customer. For 3
                // customers that gives 3 inserts, with Nidx ending at the third notice's key.
                if (this.fbCustomersBuy.ResultMutiCode != null && this.fbCustomersBuy.ResultMutiCode != "")
                {
                    System.Data.DataTable dt = this.fbCustomersBuy.ResultDataTable;

                    //거래처 선택 불러오기
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        m_dtTable.Rows[0]["title"] = this.txtTitle.Text;
                        m_dtTable.Rows[0]["cont"] = this.txtContent.Text;
                        m_dtTable.Rows[0]["ocode"] = GVar.LoginUser.OfficeCodeStr;
                        m_dtTable.Rows[0]["ccode"] = dt.Rows[i]["code"];
                        m_dtTable.Rows[0]["biztype"] = (int)m_bizMode;

                        // A failed insert returns false at once, and notices already inserted for
                        // earlier customers remain.
                        if (!m_dbObject.InsertRow(m_dtTable.Rows[0])) return false;

                        Nidx = m_dtTable.Rows[0]["nidx"].ToString();

                        // The handler is skipped for the last customer because btnSave_Click calls
                        // it after DbInsert returns.
                        if (i != dt.Rows.Count - 1)
                        {
                            if (CallerHandler != null)
                                CallerHandler(Nidx, m_saveMode);
                        }

                    }

                }
                else
                {
                    m_dtTable.Rows[0]["title"] = this.txtTitle.Text;
                    m_dtTable.Rows[0]["cont"] = this.txtContent.Text;
                    m_dtTable.Rows[0]["ocode"] = GVar.LoginUser.OfficeCodeStr;
                    m_dtTable.Rows[0]["biztype"] = (int)m_bizMode;

                    if (this.fbCustomersBuy.Code != "")
                    {
                        m_dtTable.Rows[0]["ccode"] = this.fbCustomersBuy.Code;
                    }
                    else
                    {
                        m_dtTable.Rows[0]["ccode"] = DBNull.Value;
                    }

                    if (!m_dbObject.InsertRow(m_dtTable.Rows[0])) return false;

                    Nidx = m_dtTable.Rows[0]["nidx"].ToString();


                    // All-office mode first makes the new notice its own group by storing its nidx
                    // in noticegroup. It then asks InsertRowAllOffice to create copies when the
                    // offices table holds more than one row.
                    if (this.chkOfficeAll.IsChecked == true)
                    {
                        //사업자수
                        ofcCount = GVar.Db.GetRowCount("offices", "");

                        m_dtTable.Rows[0]["noticegroup"] = Nidx;

                        if (!m_dbObject.UpdateRow(m_dtTable.Rows[0], false))
                        {
                            System.Windows.MessageBox.Show("전체 사업장 공지로 전환하지 못하였습니다.");
                            return false;
                        }

                        // With a single office no copies are made, and the grouped notice alone is
                        // kept.
                        if (ofcCount > 1)
                        {
                            if (!m_dbObject.InsertRowAllOffice(m_dtTable.Rows[0], false))
                            {
                                System.Windows.MessageBox.Show("전체 사업장에 공지를 생성하지 못하였습니다.");
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception is reported through ExceptionCommon and turned into a false
                // result, so btnSave_Click shows the save-failed message.
                GMod.ExceptionCommon(e, true, "");
                return false;
            }
        }

        /// <summary>
        /// Copies title and content into Rows[0] and resolves customer versus all-office before
        /// saving.
        /// </summary>
        private bool DbUpdate()
        {
            m_dtTable.Rows[0]["title"] = this.txtTitle.Text.ToString();
            m_dtTable.Rows[0]["cont"] = this.txtContent.Text.ToString();

            // All-office clears the customer on the row and in the finder. Otherwise noticegroup
            // is cleared, and ccode follows the finder: its code, or null when empty.
            if (this.chkOfficeAll.IsChecked == true)
            {
                m_dtTable.Rows[0]["ccode"] = DBNull.Value;
                this.fbCustomersBuy.SetTextCode("", "");
            }
            else
            {
                m_dtTable.Rows[0]["noticegroup"] = DBNull.Value;
                if (this.fbCustomersBuy.Code != "")
                {
                    m_dtTable.Rows[0]["ccode"] = this.fbCustomersBuy.Code;
                }
                else
                {
                    m_dtTable.Rows[0]["ccode"] = DBNull.Value;
                }
            }
            
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            return m_dbObject.UpdateRow(m_dtTable.Rows[0], true);
        }
        /// <summary>
        /// Replaces m_dtTable with the notice for _nidx, then lets DbUpdate apply the current
        /// control values to it. A non-numeric key, a null result or an empty result counts as
        /// failure.
        /// </summary>
        private bool UpdateUnit(string _nidx)
        {
            m_dtTable = null;
            if (LoadDataTable(_nidx) == false || m_dtTable.Rows.Count == 0)
            {
                return false;
            }

            return DbUpdate();
        }
        #region .........

        private void fbCustomersBuy_AfterFind(object sender, bool succ)
        {

        }

        #endregion
    }
}
