/*
 * Creates or edits one cashbook account record in a dialog. LoadDataTable queries the row for
 * Code, and in ADDNEW mode GetNewRow adds a fresh row to that table. RefreshData copies row 0 into
 * the controls, and AssignData copies the controls back into it. On save, AssignData runs first,
 * then IsValid checks the row through the table object, then DbInsert or DbUpdate writes it.
 * Closing without a successful save compares the row state to warn about unsaved edits. With the
 * continue box checked, a save notifies CallerHandler and resets the form for another new entry,
 * keeping the chosen section.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace J3Main {
	/// <summary>
	/// 계좌(CashBookAccountsSaveWindow.xaml)에 대한 상호 작용 논리
	/// </summary>
	public partial class CashBookAccountsSaveWindow : Window {
		public string Code { get; set; }
		public string AddNewDefaultText { private get; set; }
		public bool IsShowContinue { private get; set; }
		public SaveWindowDelegate CallerHandler { private get; set; }

		DbObject.CashBookAccountsTable m_dbObject;
		System.Data.DataTable m_dtTable;

		MjLib.IConfigManager m_cfgForm;

		SaveMode m_saveMode;


		public CashBookAccountsSaveWindow(SaveMode _saveMode) {
			InitializeComponent();

			m_saveMode = _saveMode;
			m_dbObject = new DbObject.CashBookAccountsTable(GVar.Db);
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
			// Code defaults to "-1" and callers set it before the window loads; LoadDataTable
			// rejects any value that does not parse as a long, which closes the window.
			Code = "-1";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			if (GMod.WindowLoadedCommon(this, m_cfgForm) == false) {
				Close();
				return;
			}
			txtName.MaxLength = 50;

			// The table must be loaded before the switch, because GetNewRow adds the new row into
			// the table this call returns.
			if (LoadDataTable(Code) == false) {
				Close();
				return;
			}

			// 일반 신규등록의 경우 임시코드.
			switch (m_saveMode) {
			case SaveMode.ADDNEW:
				Title += " - 『신규등록』";
				m_dbObject.GetNewRow(m_dtTable);
				// CtrlCashBook에서의 신규계좌 호출의 경우 디폴트값 설정
				if (string.IsNullOrEmpty(AddNewDefaultText) == false) {
					m_dtTable.Rows[0]["name"] = AddNewDefaultText;
				}
				// AcceptChanges marks the new row, including any default name, as Unchanged, so
				// Window_Closing only prompts if the user edits it afterwards.
				m_dtTable.Rows[0].AcceptChanges();
				break;
			case SaveMode.EDIT:
				Title += " - 『수정』";
				break;
			}
			// 신규등록, 닫기 전 해당내용 계속 등록의 경우
			if (m_saveMode == SaveMode.ADDNEW && IsShowContinue) {
				chkContinueSave.Visibility = System.Windows.Visibility.Visible;
				chkContinueSave.IsChecked = true;
			} else {
				chkContinueSave.Visibility = System.Windows.Visibility.Collapsed;
			}

			// RefreshData fails when the table has no rows, for example an EDIT whose Code matches
			// no record, and the window then closes.
			if (RefreshData() == false) {
				this.Close();
				return;
			}

			txtName.Focus();
		}

		private void Window_ContentRendered(object sender, EventArgs e) {
			// The INPUT authority is checked against the manage window's name after the content
			// has rendered; without it the dialog closes.
			if (GVar.Auth.CheckAuth("CashBookAccountsManageWindow", DbObject.AuthorityType.INPUT, false) == false) {
				this.Close();
				return;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// 저장 후 닫기인 경우 데이터 변경상태 체크 생략.
			if (this.DialogResult != true) {
				// 화면의 값을 dbLayout에 반영.
				if (AssignData() == true) {
					// 저장 후 닫기가 아닌 경우 && 데이터 변경된 경우
					if (m_dtTable.Rows[0].RowState == DataRowState.Modified && MjLib.MsgBox.ShowYesNo(this, J3Main.Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No) {
						e.Cancel = true;
						return;
					}
				}
			}
			// This runs on every close that was not cancelled above, including a close after a
			// save.
			GMod.WindowClosingCommon(this, m_cfgForm);
		}

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
            case Key.F2:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None) {
                    Modules.ControlsUtil.PerformClick(btnSave);
                    e.Handled = true;
                }
                break;
            }
        }

		/// <summary>
		/// 요청된 「계좌코드 : Code」의 모든 「계좌」레코드를 가져오기
		/// </summary>
		private bool LoadDataTable(string _code) {
			long nCode;
			// Only the parsed number, not the raw text, is concatenated into the query below.
			if (long.TryParse(_code, out nCode) == false) {
				return false;
			}

			string sQuery = "select a.*, b.name AS data_updater_name, c.name AS data_creator_name from cashbook_accounts a";
			// Both employee joins are inner joins, so a record whose creator or updater code has
			// no employees row returns no rows, and RefreshData then fails.
			sQuery += " inner join employees b on a.data_updater=b.code";
			sQuery += " inner join employees c on a.data_creator=c.code";
			// 조건
			sQuery += " where a.code=" + nCode;

			// 조회한 데이터를 m_dtTable에 저장.
			m_dtTable = GVar.Db.GetDataTable(sQuery);
			if (m_dtTable == null) {
				return false;
			}

			return true;
		}

		private bool RefreshData() {
			// - 데이터 Table -> Control
			if (m_dtTable.Rows.Count == 0) {
				return false;
			}
			DataRow dr = m_dtTable.Rows[0];

			txtCode.Text = dr["code"].ToString();
			// Section is stored as the combo index, so section 0 selects the first item;
			// AssignData writes SelectedIndex back to the row.
			cmbSection.SelectedIndex = Convert.ToSByte(dr["section"]);
			txtName.Text = dr["name"].ToString();
			chkProfitsYN.IsChecked = (bool)dr["profits_yn"];
			chkHideData.IsChecked = (bool)dr["hidden"];

			// 마지막 입력 정보
			if (m_saveMode != SaveMode.ADDNEW) {
				// The audit fields are filled only for existing records, since a new row has no
				// creation data yet.
				txtDataCreated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_created"]);
				txtDataCreatorName.Text = dr["data_creator_name"].ToString();
				txtDataCreator.Text = String.Format(" ({0})", dr["data_creator"]);
				txtDataUpdated.Text = String.Format("{0:yyyy-MM-dd HH:mm:ss}", dr["data_updated"]);
				txtDataUpdaterName.Text = dr["data_updater_name"].ToString();
				txtDataUpdater.Text = String.Format(" ({0})", dr["data_updater"]);
			}

			return true;
		}

		private bool AssignData() {
			if (m_dtTable == null || m_dtTable.Rows.Count == 0) {
				return false;
			}
			DataRow dr = m_dtTable.Rows[0];

			DbObject.TableBase.ChangedAssign(dr, "section", cmbSection.SelectedIndex);
			DbObject.TableBase.ChangedAssign(dr, "name", txtName.Text);
			DbObject.TableBase.ChangedAssign(dr, "profits_yn", chkProfitsYN.IsChecked);
			DbObject.TableBase.ChangedAssign(dr, "hidden", chkHideData.IsChecked);

			return true;
		}

		private void btnSave_Click(object sender, RoutedEventArgs e) {
			if (btnSave.IsFocused == false) {
				btnSave.Focus();	// LostFocus 이벤트를 타기 위해
			}

			// AssignData must run before IsValid, because validation reads row 0 and not the
			// controls.
			if (AssignData() == false) {
				return;
			}

			if (this.IsValid() == false) {
				return;
			}

			bool bSaveSucc = false;
			switch (m_saveMode) {
			case SaveMode.ADDNEW:
				bSaveSucc = DbInsert();
				break;
			case SaveMode.EDIT:
				bSaveSucc = DbUpdate();
				break;
			}
			if (bSaveSucc == false) {
				System.Windows.MessageBox.Show(J3Main.Properties.Resources.MSG_SAVE_FAIL);
				return;
			}

			MjWpfForms.FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, Owner);
			// 계속 입력할 때 부모창에 알림 (닫을 때는 DialogResult로 호출창이 반영한다)
			if (CallerHandler != null && chkContinueSave.IsChecked == true) {
				// For ADDNEW, Code here already holds the key that DbInsert read back from the
				// inserted row.
				CallerHandler(Code, this.m_saveMode);
			}
			// '해당 내용 계속입력' 체크된 경우 저장후 계속 신규등록
			if (chkContinueSave.IsChecked == true) {
				ContinueAddNew();
			} else {
				// Setting DialogResult closes the dialog, and because it is true, Window_Closing
				// skips the unsaved-changes prompt.
				this.DialogResult = true;
			}
		}

		private void ContinueAddNew() {
			Code = "-1";

			// 신규입력 화면 내용 Clear.
			int section = cmbSection.SelectedIndex;
			// The section is read before the rows are cleared and is written into the fresh row,
			// so consecutive entries keep the same section. AcceptChanges then makes that row
			// Unchanged for the close check.
			m_dtTable.Rows.Clear();
			
			m_dbObject.GetNewRow(m_dtTable);
			m_dtTable.Rows[0]["section"] = section;
			m_dtTable.Rows[0].AcceptChanges();

			if (RefreshData() == false) {
				this.Close();
				return;
			}

			txtName.Focus();
		}


		/// <summary>
		/// 화면 기입력사항에 대한 검사
		/// </summary>
		private bool IsValid() {
			Control control;

			// When validation fails, the table object reports the failing field name.
			// GetControlByFieldName maps that name to a control to focus. An empty message skips
			// the box but still returns false.
			if (m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]) == false) {
				if (m_dbObject.LastInvalidErrMessage != string.Empty) {
					MessageBox.Show(m_dbObject.LastInvalidErrMessage);
				}
				control = Modules.ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
				if (control != null && control.Focusable == true) {
					control.Focus();
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// 데이터베이스에 레코드 신규추가
		/// </summary>
		/// <returns>처리결과 성공여부</returns>
		private bool DbInsert() {
			// 데이터 입력정보 설정
			m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
			// The name columns are set along with the codes, so the row matches the joined display
			// columns that RefreshData shows.
			m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
			m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
			m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

			// SQL문 생성
			if (m_dbObject.InsertRow(m_dtTable.Rows[0]) == false) {
				return false;
			}

			// The new key is read back from the row after InsertRow and becomes Code, which is
			// used for the CallerHandler notification.
			Code = m_dtTable.Rows[0]["code"].ToString();

			return true;
		}

		private bool DbUpdate() {
			// 데이터 입력정보 설정
			m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
			m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

			// SQL문 생성
			if (m_dbObject.UpdateRow(m_dtTable.Rows[0]) == false) {
				return false;
			}

			return true;
		}
	}
}
