/*
 * Shows a modal editor for one user-group record, either a new one or an existing one found by
 * Code. Loading reads the record into a one-row DataTable, or builds an empty row for a new entry,
 * then copies the row into the text boxes. Saving copies the text boxes back into that row,
 * validates it through the table object, and then inserts or updates it. A successful save closes
 * the window with DialogResult true, or clears the form for another entry when continuous entry is
 * checked. Closing without saving copies the controls into the row first, so the window can ask
 * before unsaved edits are lost.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
	/// <summary>
	/// AuthorityUserGroupSaveWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class AuthorityUserGroupSaveWindow : Window
	{
		/// <summary>
		/// Applied to txtCode.MaxLength, so a typed code has at most four characters.
		/// </summary>
		private const int CODE_MAX_LENGTH = 4;

		private AuthorityUserGroupTable m_dbObject;
		private DataTable m_dtTable;
		private IConfigManager m_cfgForm;
		private SaveMode m_saveMode;

		public string Code { get; set; }
		/// <summary>
		/// Called after each save in continuous entry mode with the saved Code, because the window
		/// stays open and never returns a DialogResult to its caller.
		/// </summary>
		public SaveWindowDelegate CallerHandler { private get; set; }


		public AuthorityUserGroupSaveWindow(SaveMode _saveMode)
		{
			InitializeComponent();

			this.m_saveMode = _saveMode;
			this.m_dbObject = new AuthorityUserGroupTable(GVar.Db);
			this.m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
			// Default key. Callers editing a record must set Code before the window loads, because
			// InitControls queries the record by this value.
			this.Code = "-1";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!InitControls())
			{
				Close();
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// 닫기 메시지
			if (!(DialogResult.HasValue && DialogResult.Value))
			{
				// The row is written from the controls here, so a Modified state also counts edits
				// that are still only in the text boxes.
				if (m_dtTable != null && AssignData())
				{
					if (m_dtTable.Rows[0].RowState == DataRowState.Modified
						&& MsgBox.ShowYesNo(Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
					{
						e.Cancel = true;
						return;
					}
				}
			}

			GMod.WindowClosingCommon(this, m_cfgForm);
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F2:
					if (e.KeyboardDevice.Modifiers == 0)	// 저장
					{
						ControlsUtil.PerformClick(btnSave);
						e.Handled = true;
					}
					break;
			}
		}

		private void chkCodeAuto_Click(object sender, RoutedEventArgs e)
		{
			// When automatic code is checked, the box is cleared and locked. AssignData then
			// stores DBNull as the code, and IsValid skips the required-code check.
			txtCode.IsReadOnly = chkCodeAuto.IsChecked.GetValueOrDefault();
			if (txtCode.IsReadOnly)
			{
				txtCode.Text = string.Empty;
			}
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			DataSave();
		}


		#region ========== 화면 업데이트 관련 ==========

		private bool InitControls()
		{
			// 창 표시
			if (!GMod.WindowLoadedCommon(this, m_cfgForm))
			{
				return false;
			}

			// 텍스트박스 최대 길이제한 설정
			txtCode.MaxLength = CODE_MAX_LENGTH;

			// 채우기
			if (!LoadDataTable(this.Code))
			{
				return false;
			}

			switch (m_saveMode)
			{
				case SaveMode.ADDNEW:
					this.Title += " - 『신규등록』";

					// 빈데이터 채우기
					m_dbObject.GetNewRow(m_dtTable);
					// Marking the new row Unchanged means that a later Modified state in
					// Window_Closing comes only from edits made after loading.
					m_dtTable.Rows[0].AcceptChanges();
					break;

				case SaveMode.EDIT:

					this.Title += " - 『수정』";

					// 코드 부분 수정불가
					chkCodeAuto.Visibility = System.Windows.Visibility.Collapsed;
					txtCode.IsTabStop = false;

					// 코드필드 구분
					string codeStr = m_dtTable.Rows[0]["code"].ToString();
					// Groups with code 1 or 2 keep a fixed name. Focus then goes to the remarks
					// box, as chosen further below.
					if (codeStr.Equals("1") || codeStr.Equals("2"))
					{
						// 그룹명 수정불가
						txtName.IsReadOnly = true;
						txtName.IsTabStop = false;
					}

					break;
			}

			// 계속등록 표시 여부
			if (m_saveMode == SaveMode.ADDNEW)
			{
				chkContinueSave.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				chkContinueSave.Visibility = System.Windows.Visibility.Collapsed;
			}

			// 화면 갱신
			if (!RefreshData())
			{
				return false;
			}

			// 포커스 설정
			if (txtName.IsReadOnly)
			{
				txtRemarks.Focus();
			}
			else
			{
				txtName.Focus();
			}

			return true;
		}

		// 기본 정보 검색	
		private bool LoadDataTable(string _code)
		{
			int code;
			// A value that is not a number fails the load, and Window_Loaded closes the window.
			// Parsing first also means only an integer is concatenated into the SQL.
			if (!int.TryParse(_code, out code))
			{
				return false;
			}

			string sql = string.Empty;

			sql += "SELECT a.*, ";
			sql += " b.name AS data_updater_name, ";
			sql += " c.name AS data_creator_name ";
			sql += " FROM authority_user_group a ";
			// These are inner joins, so a group whose creator or updater has no employees row is
			// not returned.
			sql += " INNER JOIN employees b ON a.data_updater = b.code ";
			sql += " INNER JOIN employees c ON a.data_creator = c.code ";
			sql += " WHERE a.code = " + code;

			m_dtTable = GVar.Db.GetDataTable(sql, true, false);

			if (m_dtTable == null)
			{
				// 쿼리 수행 실패 케이스
				return false;
			}

			return true;
		}

		// 화면 갱신 > 코드 값에 따라 데이터 가져오기
		private bool RefreshData()
		{
			DataRow row = m_dtTable.Rows[0];

			txtCode.Text = row["code"].ToString();
			txtName.Text = row["name"].ToString();
			txtRemarks.Text = row["remarks"].ToString();

			// 등록, 수정자 처리
			if (m_saveMode != SaveMode.ADDNEW)
			{
				// Audit fields exist only for saved records, so they stay blank for a new row.
				txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_created"]);
				txtDataCreatorName.Text = row["data_creator_name"].ToString();
				txtDataCreator.Text = string.Format(" ({0})", row["data_creator"]);

				txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_updated"]);
				txtDataUpdaterName.Text = row["data_updater_name"].ToString();
				txtDataUpdater.Text = string.Format(" ({0})", row["data_updater"]);
			}

			return true;
		}

		#endregion


		#region ========== 데이터 저장 ==========

		private void DataSave()
		{
			// 텍스트 입력상자 포커스 > 데이터셋에 바로 반영
			if (!btnSave.IsFocused)
			{
				// Moving focus to the button makes the text box being edited lose focus before
				// AssignData reads its value.
				btnSave.Focus();
			}

			// 화면 데이터를 모듈 변수로
			if (!AssignData())
			{
				return;
			}

			// 입력값 검사
			if (!IsValid())
			{
				return;
			}

			// DB 수행
			bool ret = false;

			switch (m_saveMode)
			{
				case SaveMode.ADDNEW:
					// 코드 중복검색 없음(시퀀스 사용)
					ret = DbInsert();
					break;

				case SaveMode.EDIT:
					ret = DbUpdate();
					break;
			}

			// DB 수행 결과
			if (ret == false)
			{
				MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
				return;
			}
			else
			{
				// Failure shows a message and leaves the window open with the input intact, while
				// success shows a floating message on the owner window.
				FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
			}

			// 계속 등록
			if (chkContinueSave.IsChecked == true)
			{
				if (CallerHandler != null)
				{
					// Runs before ContinueAddNew, which resets Code to -1, so the handler receives
					// the key of the record that was just inserted.
					CallerHandler(this.Code, m_saveMode);
				}

				ContinueAddNew();
			}
			else
			{
				// 창을 닫는다.(호출창에서 재검색)
				DialogResult = true;
			}
		}

		// 컨트롤 값들을 모듈 변수로 옮긴다.
		private bool AssignData()
		{
			DataRow row = m_dtTable.Rows[0];

			// 사용자그룹코드
			if (m_saveMode == SaveMode.ADDNEW)
			{
				// The code is written only for new records. An empty box stores DBNull, for
				// example when automatic code is checked.
				if (txtCode.Text == string.Empty)
				{
					TableBase.ChangedAssign(row, "code", DBNull.Value);
				}
				else
				{
					TableBase.ChangedAssign(row, "code", int.Parse(txtCode.Text));
				}
			}

			// 그룹명
			TableBase.ChangedAssign(row, "name", txtName.Text);

			// 비고
			TableBase.ChangedAssign(row, "remarks", txtRemarks.Text);

			return true;
		}

		// 입력값 검사
		private bool IsValid()
		{
			// 코드
			if (m_saveMode == SaveMode.ADDNEW && (txtCode.IsReadOnly == false))
			{
				if (ControlsUtil.IsEmptyControl(txtCode, "코드", true))
				{
					return false;
				}
			}

			if (!m_dbObject.IsValidInput(m_saveMode, m_dtTable.Rows[0]))
			{
				if (m_dbObject.LastInvalidErrMessage != string.Empty)
				{
					MessageBox.Show(m_dbObject.LastInvalidErrMessage);
				}

				// The table object reports the failing field name, and the matching control is
				// focused when one is found and can take focus.
				Control ctrlToFocus = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);
				if (ctrlToFocus != null)
				{
					if (ctrlToFocus.Focusable)
					{
						ctrlToFocus.Focus();
					}
				}

				return false;
			}

			return true;
		}

		// 계속 등록 초기화
		private void ContinueAddNew()
		{
			this.Code = "-1";

			// 현재 테이블 비움
			m_dtTable.Rows.Clear();

			// 빈데이터 채우기
			m_dbObject.GetNewRow(m_dtTable);
			m_dtTable.Rows[0].AcceptChanges();

			// 화면 갱신
			if (!RefreshData())
			{
				Close();
				return;
			}

			// 입력 포커스
			txtName.Focus();
		}

		// DB 추가 
		private bool DbInsert()
		{
			// 등록, 수정자 처리
			TableBase.ChangedAssign(m_dtTable.Rows[0], "data_creator", GVar.LoginUser.UserCode);
			// On insert, both the creator and the updater are the logged-in user. DbUpdate changes
			// only the updater.
			TableBase.ChangedAssign(m_dtTable.Rows[0], "data_updater", GVar.LoginUser.UserCode);

			// DB에 INSERT
			if (!m_dbObject.InsertRow(m_dtTable.Rows[0]))
			{
				return false;
			}

			// The code is read back from the row after InsertRow, so Code holds the key of the
			// saved record for the caller and for CallerHandler.
			this.Code = m_dtTable.Rows[0]["code"].ToString();

			return true;
		}

		// DB 수정 
		private bool DbUpdate()
		{
			// 등록, 수정자 처리
			TableBase.ChangedAssign(m_dtTable.Rows[0], "data_updater", GVar.LoginUser.UserCode);

			// DB에 UPDATE
			return m_dbObject.UpdateRow(m_dtTable.Rows[0]);
		}

		#endregion


	}
}
