using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjWpfForms;

using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
	/// <summary>
	/// AcntBoltUpWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class AcntBoltUpWindow : Window
	{
		IConfigManager m_cfgForm;
		string m_sFilePath;
		int m_pwdCheckCnt;
		
		System.Collections.Generic.Dictionary<int, int> m_firstYears; // 각 사업장별(1 ~ 32767) 회계가 있는 첫 년도


		public AcntBoltUpWindow()
		{
			InitializeComponent();
			m_cfgForm = GMod.GetUserConfig(GetType().Name);
			m_firstYears = new System.Collections.Generic.Dictionary<int, int>();
		}

#region #0. 화면 이벤트 함수 모음 -----------------------------------------------/*
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!InitControls()) {
				this.Close();
				return;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// 조회 권한 확인
			if (GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true) == false) {
				this.Close();
				return;
			}
		}
#endregion

		/// <summary>
		/// 컨트롤 초기화
		/// </summary>
		/// <returns>성공여부</returns>
		private bool InitControls()
		{
			// 로그파일 이름 초기화
			string pathLog = AppDomain.CurrentDomain.BaseDirectory + @"Log";
			FileDir.CreateDirectoryIfNotExist(pathLog);
			m_sFilePath = pathLog + @"\회계전표이월_Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".dat";

			// 년도 콤보 설정
			int[] yearArray = new int[10];
			for (int i = 0; i < yearArray.Length; ++i) {
				yearArray[i] = DateTime.Today.Year - i;
			}

			this.cmbYear.ItemsSource = yearArray;
			this.cmbYear.SelectedIndex = 1; // 전년도
			
			return true;
		}

		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			StartFunction();
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			DeleteFuncion();
		}

		private void cmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.lblNextYear.Content = (int)this.cmbYear.SelectedItem + 1;
		}

		#region #4. 메인 이월 함수 모음 -------------------------------------------/*

		private bool CheckAdminPassWord()
		{
			const string SQL_CHK_ADMIN = "login_id = 'ADMIN' AND login_passwd = '{0}'";
			
			if (GVar.Db.IsExistRow("employees", string.Format(SQL_CHK_ADMIN, Crypto.GetSHA256Hash(this.txtPassword.Password))) == false) {
				++m_pwdCheckCnt;

				if (m_pwdCheckCnt >= 3) {
					MsgBox.ShowInformation("암호를 3번 잘못입력하여 창을 종료합니다.");
					this.DialogResult = false;
				} else {
					MsgBox.ShowInformation("총 관리자 암호가 일치하지 않습니다.");
					this.txtPassword.Focus();
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// 이월 프로그램 시작!
		/// </summary>
		private void StartFunction()
		{
			string msg = string.Empty;
			int ocode = GVar.LoginUser.OfficeCode; // '사업장코드'
			int year = (int)cmbYear.SelectedItem; // 선택된 '회계연도'

			// 창 암호 검사
			if (CheckAdminPassWord() == false) {
				return;
			}

			// 전기분기초가 입력된 날짜 이전의 년도는 이월할 수 없다.
			if (GetFirstYear(ocode) >= year) {
				MsgBox.ShowInformation("사용자가 초기에 직접 입력한 기초자료를 보호하기 위해서 시작년도(" + GetFirstYear(ocode) + ") 이전 년도는 이월 할 수 없습니다.");
				return;
			}

			// 선택된 년도에 입력된 회계전표가 있는지 조사
			if (IsExistData(year, ocode) == false) {
				MsgBox.ShowInformation("해당 년도에 입력된 회계전표가 한건도 없습니다.");
				return;
			}

			// 정말로 자료를 이월 처리하시겠습니까 ?
			if (IsExistYearlyData(year, ocode)) {
				msg = "기존에 이월된 자료가 존재합니다.\n\n삭제후 새로 이월하시겠습니까?";
			} else {
				msg = "[회계전표 이월]을 정말로 시작하시겠습니까?";
			}

			if (MsgBox.ShowYesNo(msg, "회계전표 이월") == MessageBoxResult.No) {
				return;
			}

			// ~ Log ~
			WriteLog("-------------------------------");
			WriteLog("이월년도: " + year.ToString());
			WriteLog("사업장코드: " + ocode.ToString());
			WriteLog("-------------------------------");

			// 이월 시작
			this.Cursor = Cursors.Wait;
			StartForWard(year, ocode);
			this.Cursor = Cursors.Arrow;
		}

		// 삭제!
		private void DeleteFuncion()
		{
			string msg = string.Empty;
			int ocode = GVar.LoginUser.OfficeCode; // '사업장코드'
			int year = (int)cmbYear.SelectedItem; // 선택된 '회계연도'

			// 창 암호 검사
			if (CheckAdminPassWord() == false) {
				return;
			}

			// 전기분기초가 입력된 날짜를 삭제할수는 없다.
			if (GetFirstYear(ocode) == year) {
				MsgBox.ShowInformation("사용자가 초기에 직접 입력한 기초자료를 보호하기 위해서 시작년도(" + GetFirstYear(ocode) + ")는 이월해제 할 수 없습니다.");
				return;
			}

			// 선택된 년도에 기존 이월된 자료가 존재하는지 조사
			if (IsExistYearlyData(year, ocode) == false) {
				MsgBox.ShowInformation("해당 년도에 이월된 자료가 없습니다.");
				return;
			}

			// 정말로 삭제!
            msg = "기존에 이월된 자료를 정말로 해제(삭제)하시겠습니까?";

			if (MsgBox.ShowYesNo(msg, "회계전표 이월 해제") == MessageBoxResult.No) {
				return;
			}

			// ~ Log ~
			WriteLog("-------------------------------");
			WriteLog("이월해제년도: " + year.ToString());
			WriteLog("사업장코드: " + ocode.ToString());
			WriteLog("-------------------------------");

			// 이월 해제 시작
			this.Cursor = Cursors.Wait;

			UpdateProgressUtil.SetValue(this.m_TotalProgressBar, 0);
			UpdateProgressUtil.SetMaximum(this.m_TotalProgressBar, 4); // 총4단계 처리

			// -> 전기분 재무상태표(account_yearly_bs)
			AccountYearlyBsTable dbAccountYearlyBs = new AccountYearlyBsTable(GVar.Db);
			dbAccountYearlyBs.DeleteYear(year, ocode);
			UpdateProgressUtil.SetValue(this.m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
			WriteLog(string.Format("[OK] [{0}] 이월해제완료", "전기분 재무상태표"));

			// -> 전기분 손익계산서(account_yearly_is)
			AccountYearlyIsTable dbAccountYearlyIs = new AccountYearlyIsTable(GVar.Db);
			dbAccountYearlyIs.DeleteYear(year, ocode);
			UpdateProgressUtil.SetValue(this.m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
			WriteLog(string.Format("[OK] [{0}] 이월해제완료", "전기분 손익계산서"));

			// -> 전기분 매출원가(account_yearly_salecost)
			AccountYearlySaleCostTable dbAccountYearlySaleCost = new AccountYearlySaleCostTable(GVar.Db);
			dbAccountYearlySaleCost.DeleteYear(year, ocode);
			UpdateProgressUtil.SetValue(this.m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
			WriteLog(string.Format("[OK] [{0}] 이월해제완료", "전기분 매출원가"));

			// -> 전기분 거래처별 잔액(account_yearly_cust)
			AccountYearlyCustTable dbAccountYearlyCust = new AccountYearlyCustTable(GVar.Db);
			dbAccountYearlyCust.DeleteYear(year, ocode);
			UpdateProgressUtil.SetValue(this.m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
			WriteLog(string.Format("[OK] [{0}] 이월해제완료", "전기분 거래처별 잔액"));

			// 이월 해제 종료
			this.Cursor = Cursors.Arrow;

			// ~ Log ~
			WriteLog("-------------------------------");
			WriteLog("작업종료");

			MsgBox.ShowInformation("이월해제 처리가 완료되었습니다.");
		}

		private bool IsExistData(int _year, int _ocode)
		{
			string where = string.Format("dealdate BETWEEN '{0}-01-01' AND '{0}-12-31' AND ocode = {1}", _year, _ocode);
			return GVar.Db.IsExistRow("accountbook_m", where);
		}

		private bool IsExistYearlyData(int _year, int _ocode)
		{
			string where = string.Format("yyyy = {0} AND ocode = {1}", _year, _ocode);
			return GVar.Db.IsExistRow("account_yearly_bs", where);
		}

		// _ocode 사업장에 가장 처음 발생된 회계연도
		private int GetFirstYear(int _ocode)
		{
			if (m_firstYears.ContainsKey(_ocode) == false) {
				string sql = "SELECT MIN(yyyy) FROM account_yearly_bs WHERE ocode = " + _ocode.ToString();
				sql += " UNION SELECT MIN(yyyy) FROM account_yearly_is WHERE ocode = " + _ocode.ToString();
				sql += " ORDER BY 1";

				object minYear = GVar.Db.ExecuteScalarObject(sql);
				if (minYear == null) {
					m_firstYears.Add(_ocode, 0);
				} else {
					m_firstYears.Add(_ocode, (int)minYear);
				}
			}

			return m_firstYears[_ocode];
		}

		/// <summary>
		/// 이월 시작
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		private void StartForWard(int _year, int _ocode) {
			bool isSuccess = false; // 최종적인 성공여부
			bool isWorkSuccess = false; // 단계별 성공여부
			string strMsg;

			// ~ Progress Max ~
			string[] viewName = new string[] { "전기분 재무상태표", "전기분 손익계산서", "전기분 매출원가", "전기분 거래처별 잔액" };
			UpdateProgressUtil.SetMaximum(m_TotalProgressBar, viewName.Length);
			UpdateProgressUtil.SetValue(m_TotalProgressBar, 0);

			// 단계별 처리
			for (int i = 0; i < viewName.Length; ++i) {
				WriteLog(string.Format(" > [{0}] 이월중 ...", viewName[i]));
				UpdateProgressUtil.SetValue(m_PresentProgressBar, 0);

				switch (i) {
				case 0:
					isWorkSuccess = Work_0_Main(_year, _ocode);
					break;
				case 1:
					isWorkSuccess = Work_1_Main(_year, _ocode);
					break;
				case 2:
					isWorkSuccess = Work_2_Main(_year, _ocode);
					break;
				case 3:
					isWorkSuccess = Work_3_Main(_year, _ocode);
					break;
				default:
					isWorkSuccess = false;
					break;
				}

				// ~ Log ~
				if (isWorkSuccess) {
					WriteLog(string.Format("[OK] [{0}] 이월완료", viewName[i]));
				} else {
					strMsg = string.Format("[ERR] [{0}] 이월중 오류발생!", viewName[i]);
					WriteLog(strMsg);
					MsgBox.ShowInformation(strMsg);
					return;
				}

				UpdateProgressUtil.SetValue(m_TotalProgressBar, (int)m_TotalProgressBar.Value + 1);
			}

			// ~ Log ~
			WriteLog("-------------------------------");
			WriteLog("작업종료");

			isSuccess = true;

			if (isSuccess == true) {
				MsgBox.ShowInformation("이월처리가 완료되었습니다.");
			}
		}

		// 문자열 줄바꿈+파일기록
		private void WriteLog(string msg) {
			string nowValue = "[" + DateTime.Now.ToString("HH:mm:ss") + "] " + msg + "\r\n";

			try {
				File.AppendAllText(m_sFilePath, nowValue);
				this.txtState.AppendText(nowValue);
			} catch (Exception ex) {
				MsgBox.ShowInformation(ex.Message);
			}

			this.txtState.ScrollToEnd();
		}
		#endregion

		/// <summary>
		/// '전기분 재무상태표' 이월
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>성공여부</returns>
		private bool Work_0_Main(int _year, int _ocode)
		{
			DataTable workTable = Work_0_GetTable(_year, _ocode);

			if (workTable == null || workTable.Rows.Count == 0) {
				return true;
			}

			UpdateProgressUtil.SetMaximum(m_PresentProgressBar, workTable.Rows.Count);

			AccountYearlyBsTable dbAccountYearlyBs = new AccountYearlyBsTable(GVar.Db);

			// '전기분 재무상태표' -> 해당 년도의 데이타 삭제
			dbAccountYearlyBs.DeleteYear(_year, _ocode);

			DataTable emptyTable = dbAccountYearlyBs.GetEmptyDataTable();

			foreach (DataRow workRow in workTable.Rows) {
				DataRow newRow = dbAccountYearlyBs.GetNewRow(emptyTable);

				newRow["yyyy"] = _year;
				newRow["ocode"] = _ocode;

				newRow["account_code"] = workRow["account_code"];

				double cur_debit = (workRow["cur_debit"] == DBNull.Value ? 0 : (double)workRow["cur_debit"]);
				double cur_credit = (workRow["cur_credit"] == DBNull.Value ? 0 : (double)workRow["cur_credit"]);

				if (Convert.ToSByte(workRow["balance_side"]) == 0) {
					// '차변상태값'이 0(차변) 이면 '차변금액(dr_amt)' = 당기차변 - 당기대변 이고 '대변금액(cr_amt)' = 0
					newRow["dr_amt"] = cur_debit - cur_credit;
				} else {
					// '차변상태값'이 1(대변) 이면 '차변금액(dr_amt)' = 0 이고 '대변금액(cr_amt)' = 당기대변 - 당기차변
					newRow["cr_amt"] = cur_credit - cur_debit;
				}

				newRow["data_creator"] = GVar.LoginUser.UserCode;
				newRow["data_updater"] = GVar.LoginUser.UserCode;

				// 입력 가능 자료인지 체크
				if (dbAccountYearlyBs.IsValidInput(SaveMode.ADDNEW, newRow) == false) {
					if (dbAccountYearlyBs.LastInvalidErrMessage != string.Empty) {
						MessageBox.Show(dbAccountYearlyBs.LastInvalidErrMessage);
					} else {
						MessageBox.Show("알 수 없는 오류 발생!");
					}

					// 저장취소
					return false;
				}

				// 신규자료 추가
				if (dbAccountYearlyBs.InsertRow(newRow, true) == false) {
					return false;
				}

				UpdateProgressUtil.SetValue(this.m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
			}

			return true;
		}

		/// <summary>
		/// 데이타테이블을 구함
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>DataTable</returns>
		private DataTable Work_0_GetTable(int _year, int _ocode)
		{
			// 하위코드 잔액을 뽑고 상위코드 단위로 다시 SELECT를 해야함
			StringBuilder sb = new StringBuilder();

			sb.Append("SELECT a.code AS account_code, a.balance_side");
			sb.Append(", SUM(s.cur_debit) AS cur_debit, SUM(s.cur_credit) AS cur_credit");
			sb.Append(" FROM (");
			
			// [전년도] 전기분 재무상태표
			sb.Append("SELECT a1.sum_code");
			sb.Append(", SUM(d.dr_amt) AS cur_debit, SUM(d.cr_amt) AS cur_credit");
			sb.Append(" FROM account_yearly_bs d");
			sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
			sb.AppendFormat(" WHERE d.yyyy = {0}", _year - 1);
			sb.AppendFormat(" AND d.ocode = {0}", _ocode);
			sb.Append(" GROUP BY a1.sum_code");
			
			sb.Append(" UNION ALL ");
			
			// [당년도] 회계전표에 입력된 자료 중 재무상태표
			sb.Append("SELECT a1.sum_code");
			sb.Append(", SUM(d.dr_amt) AS cur_debit, SUM(d.cr_amt) AS cur_credit");
			sb.Append(" FROM (accountbook_m m");
			sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx)");
			sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
			sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}-01-01# AND #{0}-12-31#", _year);
			sb.AppendFormat(" AND m.ocode = {0}", _ocode);
			sb.Append(" AND a1.cate_code < '400'"); // 재무상태표만
			sb.Append(" GROUP BY a1.sum_code");
			
			sb.Append(") AS s");
			sb.Append(" INNER JOIN accounts a ON s.sum_code = a.code");
			sb.Append(" GROUP BY a.code, a.balance_side");
			sb.Append(" ORDER BY a.code");

			DataTable retTable = GVar.Db.GetDataTable(sb.ToString(), true);

			return retTable;
		}
		
		/// <summary>
		/// '전기분 손익계산서' 이월
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>성공여부</returns>
		private bool Work_1_Main(int _year, int _ocode)
		{
			DataTable workTable = Work_1_GetTable(_year, _ocode);

			if (workTable == null || workTable.Rows.Count == 0) {
				return true;
			}

			UpdateProgressUtil.SetMaximum(m_PresentProgressBar, workTable.Rows.Count);

			AccountYearlyIsTable dbAccountYearlyIs = new AccountYearlyIsTable(GVar.Db);

			// '전기분 손익계산서'->해당 년도의 데이타 삭제
			dbAccountYearlyIs.DeleteYear(_year, _ocode);

			DataTable emptyTable = dbAccountYearlyIs.GetEmptyDataTable();

			foreach (DataRow workRow in workTable.Rows) {
				DataRow newRow = dbAccountYearlyIs.GetNewRow(emptyTable);

				newRow["yyyy"] = _year;
				newRow["ocode"] = _ocode;

				newRow["account_code"] = workRow["account_code"];

				double amtD1 = workRow["cur_debit"] == DBNull.Value ? 0 : (double)workRow["cur_debit"];
				double amtC1 = workRow["cur_credit"] == DBNull.Value ? 0 : (double)workRow["cur_credit"];

				if (Convert.ToSByte(workRow["balance_side"]) == 0) {
					newRow["amt"] = amtD1 - amtC1;
				} else {
					newRow["amt"] = amtC1 - amtD1;
				}

				newRow["data_creator"] = GVar.LoginUser.UserCode;
				newRow["data_updater"] = GVar.LoginUser.UserCode;

				// 입력 가능 자료인지 체크
				if (dbAccountYearlyIs.IsValidInput(SaveMode.ADDNEW, newRow) == false) {
					if (dbAccountYearlyIs.LastInvalidErrMessage != string.Empty) {
						MessageBox.Show(dbAccountYearlyIs.LastInvalidErrMessage);
					} else {
						MessageBox.Show("알 수 없는 오류 발생!");
					}

					// 저장취소
					return false;
				}

				// 신규자료 추가
				if (dbAccountYearlyIs.InsertRow(newRow, true) == false) {
					return false;
				}

				UpdateProgressUtil.SetValue(this.m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
			}

			return true;
		}

		/// <summary>
		/// '전기분 손익계산서' 이월을 위한 DataTable 구함
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>DataTable</returns>
		private DataTable Work_1_GetTable(int _year, int _ocode)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("SELECT d.account_code, a.balance_side");
			sb.Append(", SUM(d.dr_amt) AS cur_debit, SUM(d.cr_amt) AS cur_credit");
			sb.Append(" FROM accountbook_m m");
			sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
			sb.Append(" INNER JOIN accounts a ON d.account_code = a.code");
			sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}-01-01# AND #{0}-12-31#", _year);
			sb.AppendFormat(" AND m.ocode = {0}", _ocode);
			sb.Append(" AND a.cate_code LIKE '4%'"); // 손익계산서만
			sb.Append(" GROUP BY d.account_code, a.balance_side");
			sb.Append(" ORDER BY d.account_code");

			DataTable retTable = GVar.Db.GetDataTable(sb.ToString(), true);

			return retTable;
		}


		/// <summary>
		/// '전기분 매출원가' 이월
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>성공여부</returns>
		private bool Work_2_Main(int _year, int _ocode)
		{
			UpdateProgressUtil.SetMaximum(m_PresentProgressBar, 2);

			AccountYearlySaleCostTable dbAccountYearlySaleCost = new AccountYearlySaleCostTable(GVar.Db);

			// '전기분 매출원가'->해당 년도의 데이타 삭제
			dbAccountYearlySaleCost.DeleteYear(_year, _ocode);

			DataTable emptyTable = dbAccountYearlySaleCost.GetEmptyDataTable();

			// 제품원가
			DataRow newRow = dbAccountYearlySaleCost.GetNewRow(emptyTable);

			if (Work_2_SaveCost(dbAccountYearlySaleCost, newRow, "45100", _year, _ocode) == false) {
				return false;
			}

			UpdateProgressUtil.SetValue(this.m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);

            // 상품원가
            newRow = dbAccountYearlySaleCost.GetNewRow(emptyTable);

            if (Work_2_SaveCost(dbAccountYearlySaleCost, newRow, "45500", _year, _ocode) == false) {
				return false;
			}

			UpdateProgressUtil.SetValue(this.m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);

			return true;
		}

		/// <summary>
		/// '전기분 매출원가'를 테이블에 저장
		/// </summary>
		/// <returns>성공여부</returns>
		private bool Work_2_SaveCost(AccountYearlySaleCostTable _dbObject, DataRow newRow, string _accountCode, int _year, int _ocode)
		{
			double[] sc = new double[10]; // [0]기초재고액, [9]기말재고액

			sc[0] = _dbObject.GetEndInventoryByYearlyBs(_accountCode, _year - 1, _ocode); // 전년도의 회계전표로 입력된 재고액
			sc[9] = _dbObject.GetEndInventoryByYearlyBs(_accountCode, _year, _ocode); // 당년도의 회계전표로 입력된 재고액

			// 당기매출원가
			double sumSaleCost = (sc[0] + sc[1] - sc[2] - sc[3] + sc[4] - sc[5] - sc[6] + sc[7] - sc[8] - sc[9]);

			newRow["yyyy"] = _year;
			newRow["ocode"] = _ocode;
			newRow["account_code"] = _accountCode;
			newRow["begin_invn"] = sc[0];
			newRow["buy_in"] = sc[1];
			newRow["buy_ret"] = sc[2];
			newRow["dc"] = sc[3];
			newRow["trans_in"] = sc[4];
			newRow["trans_out"] = sc[5];
			newRow["tariff_ret"] = sc[6];
			newRow["losses"] = sc[7];
			newRow["losses_ret"] = sc[8];
			newRow["end_invn"] = sc[9];
			newRow["salecost"] = sumSaleCost;
			newRow["data_creator"] = GVar.LoginUser.UserCode;
			newRow["data_updater"] = GVar.LoginUser.UserCode;

			// 입력 가능 자료인지 체크
			if (_dbObject.IsValidInput(SaveMode.ADDNEW, newRow) == false) {
				if (_dbObject.LastInvalidErrMessage != string.Empty) {
					MessageBox.Show(_dbObject.LastInvalidErrMessage);
				} else {
					MessageBox.Show("알 수 없는 오류 발생!");
				}

				// 저장취소
				return false;
			}

			// 신규자료 추가
			if (_dbObject.InsertRow(newRow, true) == false) {
				return false;
			}

			return true;
		}


		/// <summary>
		/// '전기분 거래처별 잔액' 이월
		/// </summary>
		/// <param name="_year">회계연도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>성공여부</returns>
		private bool Work_3_Main(int _year, int _ocode)
		{
			// '전기분 재무상태표'가 이월된 경우에만 처리가능하다
			if (IsExistYearlyBs(_year, _ocode) == false) {
				WriteLog("[전기분 재무상태표]가 이월되지 않아 [전기분 거래처별 잔액]이월을 할 수 없습니다.");
				return false;
			}

			DataTable workTable = Work_3_GetTable(_year, _ocode);

			if (workTable == null || workTable.Rows.Count == 0) {
				return true;
			}

			UpdateProgressUtil.SetMaximum(m_PresentProgressBar, workTable.Rows.Count);

			AccountYearlyCustTable dbAccountYearlyCust = new AccountYearlyCustTable(GVar.Db);

			// '전기분 거래처별 잔액'->해당 년도의 데이타 삭제
			dbAccountYearlyCust.DeleteYear(_year, _ocode);

			DataTable emptyTable = dbAccountYearlyCust.GetEmptyDataTable();

			foreach (DataRow workRow in workTable.Rows) {
				DataRow newRow = dbAccountYearlyCust.GetNewRow(emptyTable);

				newRow["yyyy"] = _year;
				newRow["ocode"] = _ocode;

				newRow["account_code"] = workRow["account_code"];
				newRow["ac_ccode"] = workRow["ac_ccode"];
				newRow["amt"] = workRow["sumamt"];

				newRow["data_creator"] = GVar.LoginUser.UserCode;
				newRow["data_updater"] = GVar.LoginUser.UserCode;

				// 입력 가능 자료인지 체크
				if (dbAccountYearlyCust.IsValidInput(SaveMode.ADDNEW, newRow) == false) {
					if (dbAccountYearlyCust.LastInvalidErrMessage != string.Empty) {
						MessageBox.Show(dbAccountYearlyCust.LastInvalidErrMessage);
					} else {
						MessageBox.Show("알 수 없는 오류 발생!");
					}

					// 저장취소
					return false;
				}

				// 신규자료 추가
				if (dbAccountYearlyCust.InsertRow(newRow, true) == false) {
					return false;
				}

				UpdateProgressUtil.SetValue(this.m_PresentProgressBar, (int)m_PresentProgressBar.Value + 1);
			}

			return true;
		}

		/// <summary>
		/// '전기분 거래처별 잔액' 이월전 '전기분 재무상태표'가 이월되었는지 검사
		/// </summary>
		/// <param name="_year">검사할 회계연도</param>
		/// <param name="_ocode">검사할 회계사업장코드</param>
		/// <returns>성공여부</returns>
		private bool IsExistYearlyBs(int _year, int _ocode)
		{
			string where = string.Format("yyyy = {0} AND ocode = {1}", _year, _ocode);
			return GVar.Db.IsExistRow("account_yearly_bs", where);
		}

		/// <summary>
		/// 데이타테이블을 구함
		/// </summary>
		/// <param name="_year">회계년도</param>
		/// <param name="_ocode">사업장코드</param>
		/// <returns>DataTable</returns>
		private DataTable Work_3_GetTable(int _year, int _ocode)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("SELECT s.account_code, s.ac_ccode, SUM(s.amt) AS sumamt");
			sb.Append(" FROM (");
			
			// [전년도]전기분 거래처별 잔액
			sb.Append("SELECT d.account_code, d.ac_ccode");
			sb.Append(", d.amt");
			sb.Append(" FROM account_yearly_cust d");
			sb.AppendFormat(" WHERE d.yyyy = {0}", _year - 1);
			sb.AppendFormat(" AND d.ocode = {0}", _ocode);

			sb.Append(" UNION ALL ");

			// [당년도]회계전표 거래처별 잔액
			sb.Append("SELECT d.account_code, d.ac_ccode");
			sb.Append(", IF(a1.balance_side = 0");
			sb.Append(", IIF(ISNULL(d.dr_amt), 0, d.dr_amt) - IIF(ISNULL(d.cr_amt), 0, d.cr_amt)");
			sb.Append(", IIF(ISNULL(d.cr_amt), 0, d.cr_amt) - IIF(ISNULL(d.dr_amt), 0, d.dr_amt)) AS amt");

			sb.Append(" FROM (accountbook_m m");
			sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx)");
			sb.Append(" INNER JOIN accounts a1 ON d.account_code = a1.code");
			sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}-01-01# AND #{0}-12-31#", _year);
			sb.AppendFormat(" AND m.ocode = {0}", _ocode);
			sb.Append(" AND a1.cate_code < '400'"); // '재무상태표(자산,부채,자본)'만
			sb.Append(" AND d.ac_ccode IS NOT NULL"); // 거래처코드가 입력된 것만
			
			sb.Append(") AS s");
			sb.Append(" GROUP BY s.account_code, s.ac_ccode");
			sb.Append(" HAVING SUM(s.amt) <> 0");
			sb.Append(" ORDER BY s.account_code");

			DataTable retTable = GVar.Db.GetDataTable(sb.ToString(), true);

			return retTable;
		}
	}
}
