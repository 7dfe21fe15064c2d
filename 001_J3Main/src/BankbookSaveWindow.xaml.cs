/*
 * Edits one bankbook record through a modal window, using the first row of m_dtTable as the only
 * shared state. On load it runs the common window setup, fills the bank combo, loads the row
 * joined with its bank, its begin-balance row and the creator and updater names, and copies the
 * row into the controls. On save it copies the controls back into that row, validates it through
 * the table object, then inserts or updates. After a successful save the caller's delegate
 * receives Code and the mode, and the window either closes or resets for another new entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Data;
using MjWpfForms;
using MjLib;
using System.ComponentModel;

using MjLib.DB;

using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    /// <summary>BankbookSaveWindow.xaml에 대한 상호 작용 논리</summary>
    public partial class BankbookSaveWindow : Window
    {
        private const int CODE_MAX_LENGTH = 4; 

        /// <summary>
        /// Table object that supplies blank rows, validates a row and performs the insert and
        /// update.
        /// </summary>
        private BankbookTable m_dbObject;

        /// <summary>
        /// Every method reads and writes only Rows[0] of this table.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        /// <summary>
        /// Key of the record to load; it must parse as a long or the window closes. After an insert
        /// it holds the new nidx, and it is reset to "-1" for each continued new entry.
        /// </summary>
        public string Code { get; set; }
        
        /// <summary>
        /// Read only in ADDNEW mode, where it decides whether the continue-saving checkbox is
        /// shown.
        /// </summary>
        public bool IsShowContinue { private get; set; } 
  
        /// <summary>
        /// Called after every successful save; it may be left null.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }




        public BankbookSaveWindow(SaveMode _saveMode)
        {
            this.InitializeComponent();

            m_saveMode = _saveMode;
            
            m_dbObject = new BankbookTable(GVar.Db);
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name); // 폼 설정 파일읽기
            
            // The default "-1" still parses as a long, so a new-entry window that never sets Code
            // loads without error.
            this.Code = "-1"; 
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if ( ! GMod.WindowLoadedCommon( this, m_cfgForm ) )
            {
                this.Close();
                return;
            }
            
            // The combo is filled before the row is loaded, so a new row can take its initial
            // bankcode from the combo's current selection.
            FillComboBoxUtil.Fill( cmbBankalias, BankTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.NONE );  
            
            this.Set_MaxLength();

            // In EDIT mode an empty result closes the window; in ADDNEW mode an empty result is
            // accepted because a blank row is added below.
            if ( ! LoadDataTable(Code) )
            {
                this.Close();
                return;
            }

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    this.Title += " - 『신규등록』";
                    m_dbObject.GetNewRow(m_dtTable);
                    m_dtTable.Rows[0]["bankcode"] = cmbBankalias.SelectedValue;
                    // AcceptChanges sets the blank row to Unchanged. The closing check looks only
                    // for Modified, so it prompts only after later assignments alter the row.
                    m_dtTable.Rows[0].AcceptChanges();

                    break;
                case SaveMode.EDIT:
                    Title += " - 『수정』";
                    break;
            }

            if ( ! this.RefreshData() ) 
            {
                this.Close();
                return;
            }
            
            if (m_saveMode == SaveMode.ADDNEW && this.IsShowContinue)
            {
                this.chkContinueSave.Visibility = Visibility.Visible;
                
                // The stored value is a bool string; anything other than "False" checks the box.
                if (m_cfgForm.GetValue("chkContinueSave", "False") == "False")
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
                this.chkContinueSave.Visibility = Visibility.Hidden;
            }

            txtAcntnumber.Focus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This runs only when the window is not closing after a successful save. AssignData
            // copies the current control values into the row first, so edits that were never saved
            // leave it Modified and trigger the prompt.
            if ( ( this.DialogResult == null || this.DialogResult == false ) && m_dtTable != null && m_dtTable.Rows.Count > 0 && this.AssignData() == true )
            {
                if (m_dtTable.Rows[0].RowState == DataRowState.Modified)
                {
                    if ( MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No )
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            
            // Window settings are saved on every close that is not cancelled.
            GMod.WindowClosingCommon( this, m_cfgForm ); // 설정값 저장           
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch ( e.Key )
            {
                case Key.F2:
                    // F2 with no modifier key goes through the save button, so it follows the same
                    // path as a mouse click.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            } 
        }
        /// <summary>
        /// 창이 화면에 랜더링된 후에 실행되는 이벤트. 
        /// 권한없으면 창을 닫아버림.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Runs after Loaded; a user without INPUT rights on "BankbookManageUC" gets the window
            // closed.
            if (!GVar.Auth.CheckAuth("BankbookManageUC", AuthorityType.INPUT, false, true, true)) 
                this.Close();
        }
        private void Set_MaxLength()
        {
            this.txtName.MaxLength = 50;
            this.txtAcntnumber.MaxLength = 20;
            this.txtAccountholder.MaxLength = 100;
            this.txtRemarks.MaxLength = 100;
        }

        private bool LoadDataTable( string _code )
        {
            long nidx;
            // Only the parsed long is concatenated into the WHERE clause, not the raw text; for
            // example "-1" gives WHERE a.nidx=-1.
            if ( ! long.TryParse( _code, out nidx ) )
                return false;
            
            string sQuery = " SELECT a.*, b.code, b.bankalias, c.yyyymm, c.begin_amount, d.name AS data_updater_name, e.name AS data_creator_name";
            sQuery += " FROM bankbook as a ";
            sQuery += " INNER JOIN bank as b ON a.bankcode=b.code ";
            // Because this is an inner join, a bankbook with no bankbook_begin row returns
            // nothing, and EDIT mode then fails.
            sQuery += " INNER JOIN bankbook_begin as c ON a.nidx = c.bankbook_code ";
            sQuery += " LEFT JOIN employees as d ON a.data_updater=d.code ";
            sQuery += " LEFT JOIN employees as e ON a.data_creator=e.code ";
            sQuery += " WHERE a.nidx="+nidx;


            m_dtTable = GVar.Db.GetDataTable( sQuery, true, false );
            if ( m_dtTable == null || ( m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0 ) )
                return false;
            
            return true;
        }

        private bool RefreshData() 
        {
            // Requires at least one row; in ADDNEW mode that row is the blank row added by the
            // table object.
            DataRow row = m_dtTable.Rows[0];

            txtNidx.Text = row["nidx"].ToString();
            txtAcntnumber.Text = row["acntnumber"].ToString();
            txtName.Text = row["name"].ToString();
            txtYyyymm.Text = row["yyyymm"].ToString();
            txtBegin_amount.Text = row["begin_amount"].ToString();
            txtAccountholder.Text = row["accountholder"].ToString();
            txtRemarks.Text = row["remarks"].ToString();
            // The direct cast throws if hidden holds DBNull or a non-bool value.
            chkHideData.IsChecked = (bool)row["hidden"];
            cmbBankalias.SelectedValue = row["bankcode"];

            // Creation and update details exist only for stored records, so they are left blank
            // for new ones.
            if ( m_saveMode != SaveMode.ADDNEW )
            {
                txtDataCreated.Text = String.Format( "{0:yyyy-MM-dd HH:mm:ss}", row["data_created"] );
                txtDataCreatorName.Text = row["data_creator_name"].ToString();
                txtDataCreator.Text = String.Format( " ({0})", row["data_creator"] );
                txtDataUpdated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_updated"]);
                txtDataUpdaterName.Text = row["data_updater_name"].ToString();
                txtDataUpdater.Text = String.Format(" ({0})", row["data_updater"]);
            }
            return true;
        }
        
        private bool AssignData()
        {
            DataRow row = m_dtTable.Rows[0];

            // ocode always takes the logged-in user's office, not a value from the form.
            TableBase.ChangedAssign(row, "ocode", GVar.LoginUser.OfficeCode);
            TableBase.ChangedAssign(row, "bankcode", cmbBankalias.SelectedValue);
            TableBase.ChangedAssign(row, "acntnumber", txtAcntnumber.Text);
            TableBase.ChangedAssign(row, "name", txtName.Text);
            TableBase.ChangedAssign(row, "accountholder", txtAccountholder.Text);
            TableBase.ChangedAssign(row, "yyyymm", txtYyyymm.Text);
            TableBase.ChangedAssign(row, "begin_amount", txtBegin_amount.Value);
            TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);
            TableBase.ChangedAssign(row, "hidden", chkHideData.IsChecked);
            // Returns true in every case.
            return true;
        }

        //- 자료 저장.
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the button first, so the control being edited loses focus before
            // AssignData reads the values.
            if (!btnSave.IsFocused) btnSave.Focus();

            if (AssignData() == false) return;
            if ( this.IsValid() == false ) return;
            
            bool bNext = false;
            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    bNext = this.DbInsert();
                    break;
                case SaveMode.EDIT:
                    bNext = this.DbUpdate();  
                    break;
            }

            // On failure the window stays open and the user's entries remain in the controls.
            if (bNext == false)
            {
                //- 사용자에게 통지
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            //- 호출한 프로그램에게 자료 저장이 성공했다고 알려준다.
            if (this.CallerHandler != null)
            {
                // After an insert, Code here already holds the nidx read back by DbInsert.
                CallerHandler(this.Code, this.m_saveMode);
            }

            // Setting DialogResult closes the dialog, and Window_Closing then skips its
            // unsaved-changes prompt.
            if (chkContinueSave.IsChecked == true &&  m_saveMode == SaveMode.ADDNEW)
            {
                ContinueAddNew();
            }
            else
            {
                this.DialogResult = true;
            }
        }
        
        //- 계속 다음 데이터를 입력할 수 있도록 준비시킨다.
        private void ContinueAddNew()
        {
            this.Code = "-1";

            // The previous row is cleared before a new one is added, so Rows[0] is always the
            // entry being edited. The bank chosen last carries over as the default.
            m_dtTable.Rows.Clear();
            m_dbObject.GetNewRow(m_dtTable);
            m_dtTable.Rows[0]["bankcode"] = cmbBankalias.SelectedValue; // 은행별칭은 해당하는 은행별칭콤보박스의 값을 들고오질않음.
            m_dtTable.Rows[0].AcceptChanges();
            
            //- 값을 읽어온다.
            if ( this.RefreshData() == false )
            {
                this.Close();
                return;
            }

            txtAcntnumber.Focus();
        }

        private bool IsValid()
        {
            // Validation checks the row, not the controls. LastInvalidErrField names the field
            // used to find the control that receives focus.
            bool bValid = m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]);
            if (bValid == false)
            {
                //- 사용자에게 통지
                if (m_dbObject.LastInvalidErrMessage != String.Empty)
                    MessageBox.Show(m_dbObject.LastInvalidErrMessage);

                //- 오류발생 컨트롤로 포커스 이동.
                Control control = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (control != null && control.Focusable) control.Focus();

                return false;
            }

            return true;
        }
        
        private bool DbInsert()
        {
            // Both creator and updater are set to the logged-in user, and the joined name columns
            // are filled too, so the row shows the same values a reload would.
            m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            // The nidx read after this call is the identity value assigned by the insert.
            if ( m_dbObject.InsertRow(m_dtTable.Rows[0]) == false ) return false;

            //- InsertRow에 의해 추가된 기본 Field Identity 값을 읽어서,
            //- 호출한 컨트롤에서 조회하기 위해 넘겨준다.            
            this.Code = m_dtTable.Rows[0]["nidx"].ToString();
            return true;
        }

        private bool DbUpdate()
        {
            // Only the updater fields change on an edit, and the creator stays as loaded.
            m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;
            
            return m_dbObject.UpdateRow(m_dtTable.Rows[0], true);
        }

        private void chkContinueSave_Click(object sender, RoutedEventArgs e)
        {
            // Every click is stored in the form settings, so the next new-entry window restores
            // the last choice.
            m_cfgForm.SetValue("chkContinueSave", this.chkContinueSave.IsChecked.ToString());
        }

    }
}
