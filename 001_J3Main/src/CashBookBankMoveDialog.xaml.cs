/*
 * Records a transfer as two cashbook rows: index 0 is the outgoing (지출) side and index 1 is the
 * incoming (수입) side. InitControls pairs each side's controls into two-element arrays, so the
 * loops, handlers and validation address both sides by index. It also restores each side's last
 * office, account, cash type and subcode from user config keys scoped to the login office, and
 * SaveSettings writes those keys back on close. Each side's subcode list is filtered in memory
 * from one table of credit cards and bankbooks loaded once. Saving validates the form, builds and
 * checks both rows, then inserts them in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace J3Main {
	/// <summary>
	/// 입출금이동(CashBookBankMoveDialog.xaml)에 대한 상호 작용 논리
	/// </summary>
	public partial class CashBookBankMoveDialog : Window {
		MjLib.IConfigManager m_cfgForm;


		/// <summary>
		/// The titles are indexed like the control arrays and name the side in validation messages.
		/// </summary>
		string[] titles;
		MjWpfControls.MjComboBox[] cmbOffices;
		MjWpfControls.MjComboBox[] cmbCashTypes;
		MjWpfControls.MjComboBox[] cmbSubcodes;
		UserControls.FindBox[] fbCashbookAcnts;
		MjWpfControls.MjTextBox[] txtDetails;

		/// <summary>
		/// This table holds type_code 1 rows from credit_card and type_code 2 rows from bankbook; a
		/// side's cash type index selects between them.
		/// </summary>
		System.Data.DataTable m_dtSubCodes;


		/// <summary>
		/// 입출금이동(CashBookBankMoveDialog.xaml)에 대한 상호 작용 논리
		/// </summary>
		public CashBookBankMoveDialog() {
			InitializeComponent();
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			if (GMod.WindowLoadedCommon(this, m_cfgForm) == false) {
				Close();
				return;
			}

			InitControls();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			SaveSettings();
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

		private void btnSave_Click(object sender, RoutedEventArgs e) {
			if (DoSave() == false) {
				return;
			}

			this.DialogResult = true;
		}

		private bool InitControls() {
			titles = new string[] { "지출", "수입" };
			cmbOffices = new MjWpfControls.MjComboBox[] { cmbOfficeOut, cmbOfficeIn };
			cmbCashTypes = new MjWpfControls.MjComboBox[] { cmbCashTypeOut, cmbCashTypeIn };
			cmbSubcodes = new MjWpfControls.MjComboBox[] { cmbSubcodeOut, cmbSubcodeIn };
			fbCashbookAcnts = new UserControls.FindBox[] { fbCashbookAcntOut, fbCashbookAcntIn };
			txtDetails = new MjWpfControls.MjTextBox[] { txtDetailOut, txtDetailIn };

			// 전체 구분설정 Load
			LoadAllSubCodes();

			// Config keys are prefixed with the login user's office code, so settings are kept per
			// office. For example, office "3" stores side 0's office under "3_cmbOffice_0". With
			// no stored value, the user's own office code is parsed as the default.
			string config_sub_prefix = GVar.LoginUser.OfficeCodeStr;
			for (int i=0; i<2; i++) {
				// 사업장별 계정과목 구분 목록
				int ocode = Int32.Parse(m_cfgForm.GetValue(string.Format("{0}_cmbOffice_{1}", config_sub_prefix, i), config_sub_prefix));
				Modules.FillComboBoxUtil.Fill(cmbOffices[i], DbObject.OfficesTable.GetFillComboBoxData(false), Modules.FillComboBoxUtil.TopItemType.NONE, ocode);

				// FindBox 설정
				CashBookAccountsFindWindow.Params param = new CashBookAccountsFindWindow.Params("");
				// Side 0 searches accounts with Section 1, and side 1 searches with Section 0.
				param.Section = (i == 0) ? 1: 0;	// i가 0이면 지출 입출금 구분
				fbCashbookAcnts[i].Parms = param;
				string sFbCd = m_cfgForm.GetValue(string.Format("{0}_fbCashbookAcnt_cd_{1}", config_sub_prefix, i), string.Empty);
				if (sFbCd != string.Empty) {
					string sFbTx = m_cfgForm.GetValue(string.Format("{0}_fbCashbookAcnt_tx_{1}", config_sub_prefix, i), string.Empty);
					fbCashbookAcnts[i].SetTextCode(sFbCd, sFbTx);
				}

				// 입출금 구분
				int cashtype_idx = Int32.Parse(m_cfgForm.GetValue(string.Format("{0}_cmbCashType_{1}", config_sub_prefix, i), cmbCashTypes[i].SelectedIndex.ToString()));
				// A stored index is applied only when it differs from the current one and lies
				// within the item range, so a stale value is ignored. If an item was already
				// selected, the change raises cmbCashType_SelectionChanged, which refills that
				// side's subcodes before the subcode is restored below.
				if (cashtype_idx != cmbCashTypes[i].SelectedIndex && cashtype_idx >= 0 && cashtype_idx < cmbCashTypes[i].Items.Count) {
					cmbCashTypes[i].SelectedIndex = cashtype_idx;
				}

				// 구분
				string sSubcode = m_cfgForm.GetValue(string.Format("{0}_cmbSubcode_{1}", config_sub_prefix, i), string.Empty);
				// A subcode is restored only when the list already has a selection, meaning it is
				// populated, and the stored value differs from it.
				if (sSubcode != string.Empty && cmbSubcodes[i].SelectedValue != null && cmbSubcodes[i].SelectedValue.ToString() != sSubcode) {
					cmbSubcodes[i].SelectedValue = Int32.Parse(sSubcode);
				}
			}

			dtpDate.ToDay();
			
			// Once the outgoing account has been restored, focus goes straight to the amount.
			if (fbCashbookAcntOut.Code != string.Empty) {
				txtAmount.Focus();
			}

			return true;
		}

		private void SaveSettings() {
			string config_sub_prefix = GVar.LoginUser.OfficeCodeStr;
			for (int i=0; i<2; i++) {
				m_cfgForm.SetValue(string.Format("{0}_cmbOffice_{1}", config_sub_prefix, i), cmbOffices[i].SelectedValue.ToString());
				m_cfgForm.SetValue(string.Format("{0}_cmbCashType_{1}", config_sub_prefix, i), cmbCashTypes[i].SelectedIndex.ToString());
				m_cfgForm.SetValue(string.Format("{0}_cmbSubcode_{1}", config_sub_prefix, i), (cmbSubcodes[i].SelectedValue == null) ? string.Empty: cmbSubcodes[i].SelectedValue.ToString());
				m_cfgForm.SetValue(string.Format("{0}_fbCashbookAcnt_cd_{1}", config_sub_prefix, i), fbCashbookAcnts[i].Code);
				m_cfgForm.SetValue(string.Format("{0}_fbCashbookAcnt_tx_{1}", config_sub_prefix, i), fbCashbookAcnts[i].Text);
			}
		}

		private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// A selection change with nothing deselected, such as the first fill, is ignored.
			if (e.RemovedItems.Count == 0) {
				return;
			}
			
			int i = (sender == cmbOfficeOut) ? 0: 1;

			// The cash type index serves as the type_code filter: 0 means no subcode, 1 means
			// credit cards and 2 means bankbooks. An office value of 0 or less falls back to the
			// user's own office.
			sbyte sign = (sbyte)cmbCashTypes[i].SelectedIndex;
			if (sign > 0) {
				int ocode = (int)cmbOffices[i].SelectedValue;
				if (ocode <= 0) {
					ocode = GVar.LoginUser.OfficeCode;
				}
				FillComboSubcode(cmbSubcodes[i], sign, ocode);
			}
		}

		private void cmbCashType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.RemovedItems.Count == 0) {
				return;
			}
			
			int i = (sender == cmbCashTypeOut) ? 0: 1;

			int ocode = (int)cmbOffices[i].SelectedValue;
			if (ocode <= 0) {
				ocode = GVar.LoginUser.OfficeCode;
			}
			sbyte sign = (sbyte)cmbCashTypes[i].SelectedIndex;

			// Unlike the office handler, this one also runs for index 0, where FillComboSubcode
			// just empties the list.
			FillComboSubcode(cmbSubcodes[i], sign, ocode);
		}

		private bool LoadAllSubCodes() {
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT 1 AS type_code, nidx AS subcode, name AS subname, ocode FROM credit_card");
			sb.Append(" UNION ALL ");
			sb.Append("SELECT 2 AS type_code, a.nidx AS subcode, CONCAT(b.bankalias, ' ', a.name) AS subname, ocode FROM bankbook AS a");
			sb.Append(" INNER JOIN bank AS b ON a.bankcode = b.code");
			// The rows are ordered by type_code, then by subcode.
			sb.Append(" ORDER BY 1, 2");

			m_dtSubCodes = GVar.Db.GetDataTable(sb.ToString());
			if (m_dtSubCodes == null) {
				return false;
			}

			return true;
		}

		private void FillComboSubcode(MjWpfControls.MjComboBox _cmb, sbyte _cashType, int _ocode) {
			// ItemsSource is cleared before Items.Clear, because WPF does not allow Items to be
			// modified while ItemsSource is set.
			_cmb.ItemsSource = null;
			_cmb.Items.Clear();
			if (_cashType <= 0) {
				return;
			}

			// For example, cash type 2 with office 5 gives "type_code = 2 AND ocode = 5"; an
			// office of 0 or less drops the office condition.
			string sFilter = "type_code = " + _cashType;
			if (_ocode > 0) {
				sFilter += " AND ocode = " + _ocode;
			}

			DataRow[] foundRows = m_dtSubCodes.Select(sFilter);
			if (foundRows == null || foundRows.Length == 0) {
				return;
			}

			List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();

			foreach (DataRow dr in foundRows) {
				items.Add(new KeyValuePair<int, string>((int)dr["subcode"], dr["subname"].ToString()));
			}

			_cmb.ItemsSource = items;
			// The first matching subcode is preselected.
			_cmb.SelectedIndex = 0;
		}

		private bool IsValid() {
			// Any date on or before the last closing date is rejected.
			if (dtpDate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0) {
				MjLib.MsgBox.ShowInformation(string.Format("처리일자가 마감된 일자입니다.\n마감일자:{0}", Modules.DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate)), "");
				return false;
			}

			for (int i =0; i<2; i++) {
				// A subcode is required only when that side's cash type index is above 0.
				if ((sbyte)cmbCashTypes[i].SelectedIndex > 0 && cmbSubcodes[i].SelectedIndex < 0) {
					MjLib.MsgBox.ShowInformation(string.Format("{0} 구분이 입력되지 않았습니다.", titles[i]), "");
					cmbSubcodes[i].Focus();
					return false;
				}

				if (fbCashbookAcnts[i].Code == string.Empty) {
					MjLib.MsgBox.ShowInformation(string.Format("{0} 계정이 입력되지 않았습니다.", titles[i]), "");
					fbCashbookAcnts[i].Focus();
					return false;
				}
			}

			if (txtAmount.Value == 0) {
				MjLib.MsgBox.ShowInformation(string.Format("금액이 입력되지 않았습니다."), "");
				txtAmount.Focus();
				return false;
			}

			return true;
		}

		private bool DoSave() {
			// 잘못된 데이터가 있으면 저장하지 않는다
			if (IsValid() == false) {
				return false;
			}

			DbObject.CashBookTable dbCashBook = new DbObject.CashBookTable(GVar.Db);
			// 테이블 Clone
			using (DataTable dtTable = dbCashBook.GetEmptyDataTable()) {
				DataRow dr;

				// 신규 방식으로 업데이트
				for (int i=0; i<2; i++) {
					// Rows 0 and 1 match the side indexes. If AssignData fails for either side,
					// the method returns before anything is inserted.
					dr = dbCashBook.GetNewRow(dtTable);
					if (AssignData(i, dbCashBook, dr) == false) {
						return false;
					}
				}

				// 지출, 수입 두 건을 한 트랜잭션으로 저장 (하나라도 실패하면 둘 다 남기지 않는다)
				if (GVar.Db.RunInTransaction(() => {
					for (int i=0; i<2; i++) {
						if (dbCashBook.InsertRow(dtTable.Rows[i]) == false) {
							return false;
						}
					}
					return true;
				}) == false) {
					// A failed transaction returns false without a message here, so btnSave_Click
					// leaves the dialog open.
					return false;
				}
			}

			MjWpfForms.FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this);

			return true;
		}

		private bool AssignData(int idx, DbObject.CashBookTable dbCashBook, DataRow dtRow) {
			// Side 0 writes the amount to outlay and side 1 writes it to income. The transfer
			// flag, date and user codes are shared by both rows, and subcode is set only when one
			// is selected.
			dtRow["ocode"] = cmbOffices[idx].SelectedValue;
			dtRow["sdate"] = dtpDate.DateTime;
			dtRow["ctype"] = cmbCashTypes[idx].SelectedIndex;
			if (cmbSubcodes[idx].SelectedValue != null) {
				dtRow["subcode"] = cmbSubcodes[idx].SelectedValue;
			}
			dtRow["acntcode"] = fbCashbookAcnts[idx].Code;
			dtRow["detail"] = txtDetails[idx].Text;
			if (idx==0) {
				dtRow["outlay"] = txtAmount.Value;
			} else {
				dtRow["income"] = txtAmount.Value;
			}
			dtRow["transfer"] = chkTransfer.IsChecked == true;

			dtRow["data_creator"] = GVar.LoginUser.UserCode;
			dtRow["data_updater"] = GVar.LoginUser.UserCode;
			
			// Both rows are checked as ADDNEW; an empty error message falls back to a generic one.
			if (dbCashBook.IsValidInput(SaveMode.ADDNEW, dtRow) == false) {
				if (dbCashBook.LastInvalidErrMessage != string.Empty) {
					MessageBox.Show(dbCashBook.LastInvalidErrMessage);
				} else {
					MessageBox.Show("알 수 없는 오류 발생!");
				}
				return false;
			}

			return true;
		}
	}
}
