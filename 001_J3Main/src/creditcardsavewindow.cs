namespace J3Main
{
    public partial class CreditCardSaveWindow : System.Windows.Window
    {
        private const int CODE_MAX_LENGTH = 4;
        private J3Main.DbObject.CreditCardTable m_dbObject;
        private System.Data.DataTable m_dtTable;
        private MjLib.IConfigManager m_cfgForm;
        private SaveMode m_saveMode;

        public string Code { get; set; }
        public BizMode BizType { get; set; }
        public bool IsShowContinue { private get; set; }
        public SaveWindowDelegate CallerHandler { private get; set; }
  
        public CreditCardSaveWindow(SaveMode _saveMode)
        {
            InitializeComponent();
            this.m_saveMode = _saveMode;

            this.m_dbObject = new J3Main.DbObject.CreditCardTable(GVar.Db);
            this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

            Code = "-1";
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, this.m_cfgForm))
            {
                Close();
                return;
            }

            this.Set_MaxLength();
            if (!this.LoadDataTable(Code))
            {
                Close();
                return;
            }

            switch (m_saveMode)
            {
                case SaveMode.ADDNEW:
                    Title += " - 『신규등록』";
                    this.m_dbObject.GetNewRow(m_dtTable);

            if (BizType == BizMode.BOTH)
            {
                m_dtTable.Rows[0]["biztype"] = 0;
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.BUY);
            }
            else
            {
                this.cmbBizType.IsEnabled = false;
                m_dtTable.Rows[0]["biztype"] = (int)BizType;
                if (BizType == BizMode.BUY)
                {
                    J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.BUY);
                }
                else
                {
                    J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.SALE);
                }
            }
            m_dtTable.Rows[0].AcceptChanges();
            break;

        case SaveMode.EDIT:
                    this.cmbBizType.IsEnabled = false;
                    Title += " - 『수정』";
                    break;
            }

            if (!this.RefreshData())
            {
                Close();
                return;
            }

            // 신규등록일때 "계속입력" 옵션을 표시할지 여부 결정
            if (this.m_saveMode == SaveMode.ADDNEW && IsShowContinue)
            {
                this.chkContinueSave.Visibility = System.Windows.Visibility.Visible;

                if (m_cfgForm.GetValue("chkContinueSave", false.ToString()) == false.ToString()) chkContinueSave.IsChecked = false;
                else chkContinueSave.IsChecked = true;
            }
            else
            {
                this.chkContinueSave.Visibility = System.Windows.Visibility.Hidden;
            }

            this.txtName.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((this.DialogResult != true) && m_dtTable != null && m_dtTable.Rows.Count > 0 && this.AssignData() && (m_dtTable.Rows[0].RowState == System.Data.DataRowState.Modified))
            {
                if (MjLib.MsgBox.ShowYesNo(this, J3Main.Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == System.Windows.MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            GMod.WindowClosingCommon(this, this.m_cfgForm);
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2:
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        J3Main.Modules.ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            if (!GVar.Auth.CheckAuth("CreditCardManageUC", J3Main.DbObject.AuthorityType.INPUT, false, true))
            {
                this.Close();
                return;
            }
        }

        private void Set_MaxLength()
        {
            this.txtName.MaxLength = 50;
            this.txtCardnumber.MaxLength = 30;
            this.txtRemarks.MaxLength = 100;
        }

        private bool LoadDataTable(string _code)
        {
            long nidx;
            if (!long.TryParse(_code, out nidx)) return false;

            var query = " select ";
            query += " a.nidx,  ";
            query += " a.ocode,  ";
            query += " a.biztype,  ";
            query += " a.name, ";
            query += " a.cardnumber, ";
            query += " a.fee, ";
            query += " a.setday, ";
            query += " a.remarks, ";
            query += " a.hidden, ";
            query += " a.data_created, ";
            query += " a.data_creator, ";
            query += " a.data_updated, ";
            query += " a.data_updater, ";
            query += " c.name as data_creator_name, ";
            query += " d.name as data_updater_name ";
            query += " from  ";
            query += " credit_card a  ";
            query += " left join employees c on a.data_creator = c.code ";
            query += " left join employees d on a.data_updater = d.code ";
            query += " WHERE a.nidx=";
            query += nidx.ToString();

            m_dtTable = GVar.Db.GetDataTable(query);
            if (m_dtTable == null || (m_saveMode == SaveMode.EDIT && m_dtTable.Rows.Count == 0)) return false;

            return true;
        }

        private bool RefreshData()
        {
            System.Data.DataRow dr = m_dtTable.Rows[0];

            this.txtNidx.Text = dr["nidx"].ToString();
            this.cmbBizType.SelectedIndex = int.Parse(dr["biztype"].ToString());          
            if (int.Parse(dr["biztype"].ToString()) == 0)
            {
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.BUY);
            }
            else
            {
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.SALE);
            }

            this.txtFee.Text = dr["fee"].ToString();
            this.txtSetday.Text = dr["setday"].ToString();            
            if (m_saveMode != SaveMode.ADDNEW) this.txtName.Text = dr["name"].ToString();
            this.txtCardnumber.Text = dr["cardnumber"].ToString();
            this.txtRemarks.Text = dr["remarks"].ToString();
            this.chkHideData.IsChecked = (bool)dr["hidden"];

            if (m_saveMode != SaveMode.ADDNEW)
            {
                txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_created"]);
                txtDataCreatorName.Text = dr["data_creator_name"].ToString();
                txtDataCreator.Text = string.Format(" ({0})", dr["data_creator"]);
                txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_updated"]);
                txtDataUpdaterName.Text = dr["data_updater_name"].ToString();
                txtDataUpdater.Text = string.Format(" ({0})", dr["data_updater"]);
            }

            return true;
        }

        private bool AssignData()
        {
            System.Data.DataRow dr = m_dtTable.Rows[0];

            J3Main.DbObject.TableBase.ChangedAssign(dr, "ocode", GVar.LoginUser.OfficeCode);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "biztype", this.cmbBizType.SelectedIndex);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "name", this.txtName.Text);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "cardnumber", this.txtCardnumber.Text);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "fee", this.txtFee.Value);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "setday", this.txtSetday.Value);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "remarks", this.txtRemarks.Text);
            J3Main.DbObject.TableBase.ChangedAssign(dr, "hidden", this.chkHideData.IsChecked);

            return true;
        }

        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.btnSave.IsFocused) this.btnSave.Focus();

            if (!this.AssignData()) return;
            if (!this.IsValid()) return;

            bool resultSave = false;
            switch (this.m_saveMode)
            {
                case SaveMode.ADDNEW:
                    resultSave = this.DbInsert();
                    break;
                case SaveMode.EDIT:
                    resultSave = this.DbUpdate();
                    break;
            }
            if (!resultSave)
            {
                System.Windows.MessageBox.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            MjWpfForms.FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            if (CallerHandler != null) CallerHandler(Code, m_saveMode);

            // 계속입력하기
            if (this.chkContinueSave.IsChecked == true && this.m_saveMode == SaveMode.ADDNEW)
            {
                this.ContinueAddNew();
                return;
            }

            this.DialogResult = true;
        }

        private void ContinueAddNew()
        {
            this.Code = "-1";
            this.m_dtTable.Rows.Clear();
            this.m_dbObject.GetNewRow(m_dtTable);
            m_dtTable.Rows[0]["biztype"] = this.cmbBizType.SelectedIndex;
            m_dtTable.Rows[0].AcceptChanges();

            if (!this.RefreshData())
            {
                Close();
                return;
            }
            this.txtName.Focus();
        }

        private bool IsValid()
        {
            bool validInput = m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]);
            if (!validInput)
            {
                if (this.m_dbObject.LastInvalidErrMessage != string.Empty) System.Windows.MessageBox.Show(this.m_dbObject.LastInvalidErrMessage);
                System.Windows.Controls.Control invalidControl = J3Main.Modules.ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
                if (invalidControl != null)
                {
                    if (invalidControl.Focusable) invalidControl.Focus();
                }
                return false;
            }

            return true;
        }

        private bool DbInsert()
        {
            this.m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            this.m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            this.m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            this.m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

            if (!m_dbObject.InsertRow(this.m_dtTable.Rows[0])) return false;

            this.Code = this.m_dtTable.Rows[0]["nidx"].ToString();

            return true;
        }

        private bool DbUpdate()
        {
            this.m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            this.m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;
            
            return m_dbObject.UpdateRow(this.m_dtTable.Rows[0]);
        }

        private void cmbBizType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // UI 초기화 단계에서는 무시한다.
            if (e.RemovedItems.Count == 0 || this.cmbBizType.Items.Count == 0) return;

            if (this.cmbBizType.SelectedIndex == 0)
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.BUY);
            else
                J3Main.Modules.ControlsUtil.SetDocumentPanelBackground(this.backPanel, BizMode.SALE);
        }

        private void chkContinueSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.m_cfgForm.SetValue("chkContinueSave", this.chkContinueSave.IsChecked.ToString());
        }
    }
}
