using System;
using System.Windows;
using MjLib;
using System.Data;
using System.ComponentModel; // CancelEventArgs
using System.Windows.Input;  // Key
using PdfSharp.Pdf;
using System.Windows.Controls;

using J3Main.Modules;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.UserControls;
using J3Main.Properties;
using MjWpfControls; // 사용자 컨트롤의 화면 배열을 위해 선언함.

namespace J3Main
{
    public partial class CustomerCategorySaveWindow : Window
    {
        #region 필드
        /// <summary>
        /// 거래처분류 입력시 코드는 4자리이내기 때문에 코드의 최대 자릿수를 4자리로 지정한다.
        /// </summary>
        private const int CODE_MAX_LENGTH = 4; // 코드 최대길이

        private CustomerCategoryTable m_dbObject; // 접근객체의 변수로 public으로 하면 iwindow와 내용이 충돌난다 여러군데서 동시에 쓰는건지 모르겠지만... 
        private DataTable m_dtTable;              // 쿼리로 불러온 데이터테이블.
        private IConfigManager m_cfgForm;        // 레지스트리 저장 값 읽기.
        private SaveMode m_saveMode = SaveMode.ADDNEW; 
        #endregion 필드

        public string Code { get; set; } // 검색창 윈도우 호출시 입력된 코드를 받을 속성이다.

        public SaveWindowDelegate CallerHandler { private get; set; } // 연속입력 저장 후 호출하는 처리기

        /// <summary>
        /// 거래처분류 등록 윈도우로 부터 입력된 코드를 받는다.
        /// </summary>
        /// <param name="_saveMode"></param>
        /// <param name="_tableName"></param>
        public CustomerCategorySaveWindow(SaveMode _saveMode, string _tableName)
        {
            InitializeComponent();

            m_saveMode = _saveMode;
            m_dbObject = new CustomerCategoryTable(GVar.Db);
            // The table name given by the caller goes into the FROM clause of LoadDataTable.
            m_dbObject.TableName = _tableName;

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

            // "-1" is a numeric placeholder. LoadDataTable then queries code = -1 and gets the
            // table's columns with no matching row, so ADDNEW can append a blank row. An EDIT
            // caller has to set Code to the record's code before the window loads.
            Code = "-1";

        }

        /// <summary>
        /// 윈도우 로드시 컨트롤을 초기화한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 윈도우별 초기화 함수를 호출한다. --> 이폼에서는 처음 판단값을 참조안함.
            if (!InitControls())
            {
                Close();  // 강제 종료해 버린다.
                return;
            }

        }

        /// <summary>
        /// 권한에 따른 입력제한기능
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // 입력권한 체크! -- 권한이 없으면 창을 닫아버린다.
            if (!GVar.Auth.CheckAuth("CustomerCategoryManageWindow", AuthorityType.INPUT, false, true, true))
            {
                // This check runs after the content is drawn, so a user without input rights sees
                // the window open and then close.
                Close();  // 강제 종료해 버린다.
                return;
            }
        }

        /// <summary>
        /// 윈도우가 닫히기 전. - 저장하고 닫는부분은 여기서 처리하지 않고 데이터 저장하는 버튼에서 처리한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A successful save sets DialogResult to true, which skips this prompt. AssignData
            // copies the current text into the row so its state can be checked.
            if (DialogResult != true && m_dtTable != null && m_dtTable.Rows.Count > 0 && AssignData())
            {
                // In ADDNEW the blank row was accepted right after it was created, so it stays
                // Unchanged until a field differs. Only Modified prompts, so a new-entry window
                // left untouched closes without asking.
                if (m_dtTable.Rows[0].RowState == DataRowState.Modified)
                {
                    if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm); // 윈도우 닫힘 공통 이벤트
        }

        /// <summary>
        /// 윈도우 내에서(포커스가 컨트롤에 있떠라도 발생되는 이벤트 핸들러.)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:   
                    // The preview handler fires even while a text box has focus. F2 with Ctrl,
                    // Shift or Alt is left to the focused control.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true; // 이벤트 종료
                    }
                    break;
            }
        }

        /// <summary>
        /// 등록 번호 자동체크박스 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void chkCodeAuto_Click(object sender, RoutedEventArgs e)
        {
            // 코드번호를 입력을 받을지 말지 상태를 체크하여 코드 텍스트박스를 읽기모드를 설정한다..
            txtCode.IsReadOnly = chkCodeAuto.IsChecked == true;
            if (txtCode.IsReadOnly)
            {
                txtCode.Text = string.Empty; // 코드를 입력받지 않을때는 텍스트박스를 비운다.
            }
        }

        /// <summary>
        /// 저장버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 데이터</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DataSave();
        }

        #region 보조함수
        /// <summary>
        /// 컨트롤 환경 설정.
        /// </summary>
        /// <returns></returns>
        private bool InitControls()
        {
            // 공통 초기화 구문
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                return false;
            }

            // A typed code is at most four characters.
            txtCode.MaxLength = CODE_MAX_LENGTH; // 코드 최대길이 제한

            if (!LoadDataTable(Code))
            {
                return false;
            }

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    this.Title = this.Title + " - 『신규등록』";
                    m_dbObject.GetNewRow(m_dtTable);
                    // Marks the blank row Unchanged, so later edits turn it Modified for the
                    // closing check instead of leaving it Added.
                    m_dtTable.Rows[0].AcceptChanges();
                    break;
                case SaveMode.EDIT:
                    this.Title = this.Title + " - 『수정』";
                    this.chkCodeAuto.Visibility = Visibility.Collapsed; // 체크박스가 보이지 안도록 설정한다.
                    break;
            }

            if (m_saveMode == SaveMode.ADDNEW)
            {
                chkContinueSave.Visibility = Visibility.Visible;
            }
            else
            {
                chkContinueSave.Visibility = Visibility.Collapsed;
            }

            if (!RefreshData())
                return false;

            this.txtName.Focus();

            return true;
        }

        /// <summary>
        /// db에 데이터 요청하여 내부 datatable에 저장한다.
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        private bool LoadDataTable(string _code)
        {
            long codeValue;
            // A non-numeric Code, such as an empty string or letters, returns false, and
            // Window_Loaded then closes the window.
            if (!long.TryParse(_code, out codeValue))
                return false;

            string sql = string.Empty;

            sql += "SELECT a.*, b.name AS data_updater_name, c.name AS data_creator_name ";
            sql += string.Format(" FROM {0} a ", m_dbObject.TableName);
            sql += " INNER JOIN employees b ON a.data_updater = b.code ";
            sql += " INNER JOIN employees c ON a.data_creator = c.code ";
            // The INNER JOINs drop a record whose creator or updater has no employees entry, so
            // such a record loads no rows.
            sql += " WHERE a.code = " + codeValue;

            m_dtTable = GVar.Db.GetDataTable(sql, true, false);

            if (m_dtTable == null)
                return false;

            return true;
        }

        /// <summary>
        /// 화면 컨트롤에 데이터 할당.
        /// </summary>
        /// <returns></returns>
        private bool RefreshData()
        {
            // At least one row must exist. In ADDNEW a blank row is always appended before this
            // runs.
            if (m_dtTable.Rows.Count == 0)
                return false;
            DataRow row = m_dtTable.Rows[0];

            this.txtCode.Text = row["code"].ToString();
            this.txtName.Text = row["name"].ToString();
            this.txtRemarks.Text = row["remarks"].ToString();


            // A new row has no audit values yet, so these lines stay blank in ADDNEW. Each line
            // shows the name followed by the code in brackets, e.g. " (12)".
            if (m_saveMode != SaveMode.ADDNEW)
            {
                this.txtDataCreated.Text = string.Format(@"{0:yyyy-MM-dd HH:mm:ss}", row["data_created"]);
                this.txtDataCreatorName.Text = row["data_creator_name"].ToString();
                this.txtDataCreator.Text = string.Format(@" ({0})", row["data_creator"]);

                this.txtDataUpdated.Text = string.Format(@"{0:yyyy-MM-dd HH:mm:ss}", row["data_updated"]);
                this.txtDataUpdaterName.Text = row["data_updater_name"].ToString();
                this.txtDataUpdater.Text = string.Format(@" ({0})", row["data_updater"]);
            }

            return true;
        }
        #endregion 보조함수



        #region 데이터 처리부분
            /// <summary>
            /// 변경정보를 datatable 로 전송한 후 저장을 담당한다.
            /// [주의사항] 이 버튼 이벤트가 비정상 종료하면 윈도우가 닫히지 않고 그대로 있어줘야한다. : ex return ;
            /// </summary>
            private void DataSave()
            {
                // 텍스트박스 입력포커스 바로 반영하기
                if (!this.btnSave.IsFocused)
                {
                    btnSave.Focus(); // 입력 포커스가 텍스트박스에 있다면 버튼으로 이동시킨다.
                }

                // 화면의 내용을 Datatable 로 이동을 시도한다. -- 텍스트박스에 입력된 값을 데이터 테이블에 옮김.
                if (!AssignData())
                {
                    return;
                }

                // 입력된 값이 유효성이 없다면 저장할 수 없도록 처리한다. 내부에서 오류메세지를 보여준다.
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


                // 자료 저장에 실패했을 경우.
                if (!success)
                {
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                    return;
                }
                else
                {
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
                }

                // 신규등록 모드일때 연속입력 옵션이 체크되어 있으면
                if (chkContinueSave.IsChecked == true && chkContinueSave.IsChecked != null)
                {
                    if (CallerHandler != null)
                        CallerHandler(Code, m_saveMode);

                    ContinueAddNew(); // 이후 입력받아야 하니 윈도우를 리셋해버린다.
                }
                else // 연속입력 체크 상태가 아니라면 윈도우를 닫아버린다.
                    DialogResult = true;
            }

            /// <summary>
            /// 입력된 데이터를 셕션 DB 에 전송해서 입력할 준비를 한다.
            /// </summary>
            /// <returns></returns>
            private bool AssignData()
            {
                DataRow row = m_dtTable.Rows[0];

                if (m_saveMode == SaveMode.ADDNEW)
                {
                    if (txtCode.Text == string.Empty)
                    {
                        // An empty box, whether from 자동 or left blank, stores DBNull. The code is
                        // only assigned in ADDNEW, so editing never changes the key.
                        TableBase.ChangedAssign(row, "code", DBNull.Value);
                    }
                    else
                    {
                        int codeValue;
                        if (!int.TryParse(txtCode.Text, out codeValue))
                        {
                            MessageBox.Show("코드는 숫자로 입력해야 합니다.");
                            txtCode.Focus();
                            return false;
                        }
                        TableBase.ChangedAssign(row, "code", codeValue);
                    }
                }

                TableBase.ChangedAssign(row, "name", txtName.Text);
                TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);

                return true;
            }

            /// <summary>
            /// 거래처분류 설정창에 대한 모든 저장되는 데이터 값에 대한 유효성을 검사한다.
            /// </summary>
            /// <returns></returns>
            private bool IsValid()
            {
                if (m_saveMode == SaveMode.ADDNEW)
                {
                    // The code is required only in ADDNEW with 자동 unchecked. A read-only box
                    // leaves the code to the insert.
                    if (!txtCode.IsReadOnly && this.txtCode.IsEmptyControl("코드", true))
                    {
                        return false;
                    }
                }

                bool valid = m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]);
                if (!valid)
                {
                    if (m_dbObject.LastInvalidErrMessage != string.Empty)
                    {
                        MessageBox.Show(m_dbObject.LastInvalidErrMessage);
                    }

                    // LastInvalidErrField names a column. Focus moves to the control bound to that
                    // column, but only if one is found and it can take focus.
                    Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                    if (ctrl is Control && ctrl.Focusable)
                    {
                        ctrl.Focus();
                    }

                    return false;
                }

                return true;
            }

            /// <summary>
            /// 연속입력할 수 있도록 윈도를 초기화 시킨다.
            /// </summary>
            private void ContinueAddNew()
            {
                // 이후 입력받아야 하니 윈도우를 리셋해버린다.
                Code = "-1";
                // The schema from the first load is kept. Clearing and then appending leaves
                // exactly one blank row at index 0, which every other method reads.
                m_dtTable.Rows.Clear();
                m_dbObject.GetNewRow(m_dtTable);
                m_dtTable.Rows[0].AcceptChanges();


                if (!RefreshData())
                {
                    Close(); // 강제 종료해 버린다.
                    return;
                }
                this.txtName.Focus(); // 분류명 텍스트 박스로 포커스를 이동시킨다.
            }

            /// <summary>
            /// db로 입력정보를 전송해서 저장한다.
            /// </summary>
            /// <returns></returns>
            private bool DbInsert()
            {
                TableBase.ChangedAssign(m_dtTable.Rows[0], "data_creator", GVar.LoginUser.UserCode);
                TableBase.ChangedAssign(m_dtTable.Rows[0], "data_updater", GVar.LoginUser.UserCode);

                if (!m_dbObject.InsertRow(m_dtTable.Rows[0], true))
                {
                    return false;
                }
                // The code is read back from the row, not from txtCode. txtCode is empty when 자동
                // is checked and the code column was left DBNull.
                Code = m_dtTable.Rows[0]["code"].ToString();

                return true;
            }

            /// <summary>
            /// db로 변경정보를 전송해서 입력정보를 업데이트한다.
            /// </summary>
            /// <returns></returns>
            private bool DbUpdate()
            {
                TableBase.ChangedAssign(m_dtTable.Rows[0], "data_updater", GVar.LoginUser.UserCode);

                return m_dbObject.UpdateRow(m_dtTable.Rows[0], true);
            }

            #endregion 데이터 처리 부분


    }//end FormWindow
}//end Namespace
