using J3Main.Modules;
using MjLib;
using MjWpfForms;
using DevExpress.Xpf.Grid;
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace J3Main
{
	using J3Main.DbObject;

	using MjWpfControls;

	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class AcntCashTellerUC : MdiChildCommon
	{
		IConfigManager m_cfgForm;
		IConfigManager m_cfgGrid;
		/// <summary>
		/// Ledger for account 10100 within the login office, over the selected date range.
		/// </summary>
		public AcntCashTellerUC()
		{
			InitializeComponent();

			// 설정정보 DB에서 폼과 폼내의 spread에 대해 사용자에 따른
			// 폼의 크기정보, 색상정보를 불러옴
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name , BizConfigLocation.UserConfig);
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!InitControls())
			{
				Close();
				return;
			}
		}
		private bool InitControls()
		{
			//폼의 로드시 공통실행을 실행한다
			if (!this.LoadedCommon(m_cfgForm))
				return false;
			InitSpread();

			this.termDate.ThisMonth();

			return true;
		}

		/// <summary>
		/// 그리드 초기화
		/// </summary>
		void InitSpread()
		{
			dataGrid.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ_MODE);
		
			dataGrid.SetColumnTypeNumber("dr_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
			dataGrid.SetColumnTypeNumber("cr_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
			dataGrid.SetColumnTypeNumber("balance", GVar.ConfigDB.OptAmtDecNum, false, false, true);
		}
		private void Window_ContentRendered(object sender, EventArgs e)
		{
			//보기권한 체크
			if (GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE, false) == false)
			{
				Close();
				return;
			}
		}
		private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
		{
			//최종사용일시를 업데이트하고 폼의 종료시 공통실행을 실행한다
			this.ClosingCommon(m_cfgForm);

			//그리드 레이아웃 저장
			dataGrid.MjSaveLayout();
		}
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F5:			//일자 갱신
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{ ControlsUtil.PerformClick(this.btnQuery); e.Handled = true; }
					break;

				case Key.F7:			//인쇄
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{ ControlsUtil.PerformClick(this.btnPrint); e.Handled = true; }
					break;

				case Key.F8:			//엑셀
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{ ControlsUtil.PerformClick(this.btnExcel); e.Handled = true; }
					break;

				case Key.Escape:		//Close
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{ ControlsUtil.PerformClick(this.btnClose); e.Handled = true; }
					break;
			}
		}
		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			RefreshSheet();
		}
		private void RefreshSheet()
		{
			// Ranges longer than one year are refused before any query runs.
			if (this.termDate.IsMoreThenOneYear())
			{
				MsgBox.ShowInformation(Properties.Resources.MSG_VIEW_OVER_YEAR);
				return;
			}

			this.Cursor = Cursors.Wait;

			StringBuilder sb = new StringBuilder();

			sb.Append("SELECT m.midx, m.dealdate");
			sb.Append(", d.seq, d.brief_cont, d.dr_amt, d.cr_amt");
			sb.Append(", d.ac_ccode, c.co_name");
			sb.Append(" FROM accountbook_m m");
			sb.Append(" INNER JOIN accountbook_d d ON m.midx = d.midx");
            sb.Append(" LEFT JOIN account_cust c ON d.ac_ccode = c.code");		//거래처명
            // The # delimiters make date literals, so Text1 and Text2 must be in a form the
            // database parses as dates.
            sb.AppendFormat(" WHERE m.dealdate BETWEEN #{0}# AND #{1}#", this.termDate.Text1, this.termDate.Text2);
            sb.AppendFormat(" AND m.ocode = {0}", GVar.LoginUser.OfficeCode);

            // Must match the account code passed to GetAccountBeginningBalance, or the
            // carried-over amount belongs to another account.
            sb.Append(" AND d.account_code = '10100'"); // 계정코드(10100)이 보통예금인 경우
            
			// CalcBalance walks rows in table order, so this ordering fixes the posting order of
			// the running balance.
			sb.Append(" ORDER BY m.dealdate, m.midx, d.seq");

            string szQuery = sb.ToString();

            // The steps below depend on their order: the carried-over row goes in first, then
            // balances are calculated, then total rows are added.
            DataTable dtTable = GVar.Db.GetDataTable(szQuery);

			// 잔액컬럼과 합계row 정보 추가
			dtTable.Columns.Add("balance", typeof(double));
			dtTable.Columns.Add("rowtype", typeof(sbyte));	//0:일반, 1:합계, 2:잔액  (정렬시 합계나 잔액을 위에 출력)

			// 조회기간 이전 잔액
			AddBeginningBalance(dtTable);

			// 잔액 계산 (합계열의 잔액은 0처리함, 잔액계산후)
			CalcBalance(dtTable);

			// 일계, 월계, 누계 열 구하기 (! 잔액 계산후에 실행할 것(잔액값이 0처리되므로))
			// !! key 값으로 적요문구를 변경함 합계 적요문구 번경을 원하면 아래상수값 변경 할 것
			AccountBookMstTable.AddDailyAccount(dtTable, "dealdate", new string[] { "dr_amt", "cr_amt" }, "brief_cont", "  [ 일          계 ]", "  [ 월          계 ]", "  [ 누          계 ]");

			// 변경사항(날짜변경전 갱신)이 꼬이는 것을 방지하기 위하여!
			dtTable.AcceptChanges();

            // ItemsSource 를 지정해줍니다.
            dataGrid.ItemsSource = dtTable;
            
            if (dtTable.Rows.Count == 0)
				MjWpfForms.FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);

			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// 테이블에 이월금액 추가
		/// </summary>
		/// <param name="_dtTable"></param>
		void AddBeginningBalance(DataTable _dtTable)
		{
			double dBaseDr, dBaseCr;
			// Amounts before SelectedDate1 are summed, with Debit given as the account's side.
			AccountBookMstTable.GetAccountBeginningBalance(GVar.Db, this.termDate.SelectedDate1, "10100",
				GVar.LoginUser.OfficeCode, AccountDrCrType.Debit, out dBaseDr, out dBaseCr);

			DataRow drNew = _dtTable.NewRow();

			drNew["brief_cont"] = "  [ 전 기  이 월 ]";
			// Typed as a normal row so that CalcBalance counts it toward the balance.
			drNew["rowtype"] = 0; //일반행
			drNew["dr_amt"] = dBaseDr;
			drNew["cr_amt"] = dBaseCr;

			// Index 0 makes it the first row CalcBalance visits, so every later balance starts
			// from it.
			_dtTable.Rows.InsertAt(drNew, 0);
		}

		/// <summary>
		/// 잔액값 계산함. 전기의 잔액과 금일 거래금액을 더해서 갱신합니다.
		/// </summary>
		void CalcBalance(DataTable _dtTable)
		{
			// Running balance: previous + dr - cr. Example: carried over 1000/0 gives 1000, then
			// 0/300 gives 700, then 500/0 gives 1200.
			double d1, d2;
			double dPrevVal = 0.0;
			foreach (DataRow dr in _dtTable.Rows)
			{
				// A null amount counts as 0. The unboxing cast throws if the column is not of type
				// double.
				d1 = (dr["dr_amt"] == DBNull.Value) ? 0.0 : (double)dr["dr_amt"];
				d2 = (dr["cr_amt"] == DBNull.Value) ? 0.0 : (double)dr["cr_amt"];
				dPrevVal += d1 - d2;
				dr["balance"] = dPrevVal;
			}
		}

		/// <summary>
		/// 인쇄
		/// </summary>
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			MjDataGridPrintContent info = new MjDataGridPrintContent();
			info.Header.Title = this.Title;
			info.Header.LeftText = GVar.LoginUser.OfficeName;
			info.Header.CenterText = string.Format("( 기간: {0} ~ {1} )", this.termDate.Text1, this.termDate.Text2);
			dataGrid.PrintDialog(info);
		}

		/// <summary>
		/// 엑셀로 내보내기
		/// </summary>
		private void btnExcel_Click(object sender, RoutedEventArgs e)
		{
			GMod.ExportToExcel(this.dataGrid);
		}

		/// <summary>
		/// 종료
		/// </summary>
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

	}
}
