/*
 * Lists receivable bill notes (billpart 1, hidden 0) whose expiry date falls in the chosen range,
 * and lets the user post or reverse their maturity deposit. The constructor binds the per-screen
 * config and find setup. Window_Loaded fills the combos and restores the saved check and radio
 * states, and Window_ContentRendered checks view rights before running the first query.
 * RefreshSheet builds the SQL from the filters and replaces m_dtTable, which the grid shows and
 * which the action handlers read and prune. The save and cancel buttons switch billstat between 0
 * and 1 for the selected rows, inserting or deleting matching cashbook rows when expense posting
 * is checked, and then drop those rows from m_dtTable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.ComponentModel;

using J3Main.Modules;

using MjLib;
using MjWpfForms;
using MjWpfControls;

using DevExpress.Xpf.Grid;

namespace J3Main
{
	#region Class BillnoteDueManageUC : 관리 : 매입/매출 관리
	/// <summary>
	/// BillnoteDueManageUC.xaml에 대한 상호 작용 논리
	/// </summary>
	[DesignTimeVisible(false)]
	public partial class BillnoteDueManageUC : MdiChildCommon
	{
		#region Field
		/// <summary>
		/// Only its KeyField is read here, by GetRowKey.
		/// </summary>
		J3Main.DbObject.BillnoteTable	m_dbObject;		// DB 꺼네주는 놈

		private string m_Title_Name = string.Empty;		//엑셀출력 및 인쇄 제목 문자열

		/// <summary>
		/// Disposed and replaced on every RefreshSheet; its primary key is set to code so
		/// Delete_Selected can remove rows by key.
		/// </summary>
		System.Data.DataTable	m_dtTable = null;		// 그리드 DataSource용 테이블


		/// <summary>
		/// Holds the screen's saved choices under the keys cmbBilltype, cmbSubcode, rdoTake,
		/// rdoStand and chkKyungBi. Window_Loaded reads them and the change handlers write them.
		/// </summary>
		IConfigManager			m_cfgForm=null;			// 화면 환경설정
		/// <summary>
		/// Keyed by the form config's ID and handed to the grid in InitSpread.
		/// </summary>
		IConfigManager			m_cfgGrid=null;			// 그리드 환경설정
		/// <summary>
		/// Stores its settings under the form config ID plus _FindSetup; RefreshSheet turns its
		/// selected fields and txtFind into one bracketed WHERE condition.
		/// </summary>
		MjWpfForms.FindSetupWindow	m_FindSetupWindow = null;
		#endregion
		
		#region 생성자
		/// <summary>
		/// 생성자
		/// </summary>
		public BillnoteDueManageUC()
		{
			InitializeComponent();

			m_dbObject = new J3Main.DbObject.BillnoteTable(GVar.Db);
			
			// 사용자 설정관리 (Config)
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);

			// 사용자 그리드 설정관리 (Config)
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

			m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
		}
		#endregion

		#region Event
		/// <summary>
		/// 윈도우 로드시, 초기화
		/// </summary>
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			#region 화면 초기화
			// When the shared load step fails, the screen closes before any control is filled.
			if (!LoadedCommon(m_cfgForm))
			{
				Close();
				return;
			}

			//! 조회 기간은 한달
			dtpDate.SelectedDate1 = dtpDate.SelectedDate1.AddDays( 1 - dtpDate.SelectedDate1.Day);
			// Widens the range to whole months: a SelectedDate1 on the 17th moves back 16 days to
			// the 1st. A SelectedDate2 on the 17th becomes the 17th of the next month minus 17
			// days, which is the last day of its own month. For day 31 followed by a 28-day month,
			// AddMonths clamps to day 28, and subtracting 28 still lands on day 31.
			dtpDate.SelectedDate2 = dtpDate.SelectedDate2.AddMonths(1).AddDays(-(dtpDate.SelectedDate2.AddMonths(1).Day));

			// 사무소
			FillComboBoxUtil.Fill(cmbOffice, DbObject.OfficesTable.GetFillComboBoxData(false)
				, FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);

			// 어음종류
			FillComboBoxUtil.Fill(cmbBilltype, DbObject.BillnoteTable.GetFillComboBoxData13()
				, FillComboBoxUtil.TopItemType.ALL, m_cfgForm.GetValue("cmbBilltype", "-1"));

			// 계정과목
			FillComboBoxUtil.Fill(cmbAcnt, DbObject.CashBookAccountsTable.GetFillComboBoxDataWithParam(J3Main.BizMode.BUY)
				, "[선택]", FillComboBoxUtil.TopItemType.MANUAL);

			// 계좌
			FillComboBoxUtil.Fill(cmbSubcode, DbObject.BankbookTable.GetFillComboBoxData_Detail(true)
				, FillComboBoxUtil.TopItemType.NONE, m_cfgForm.GetValue("cmbSubcode", "0"));

			//당좌자산
			if(m_cfgForm.GetValue("rdoTake", false.ToString())== true.ToString())
            {
				// Saved flags are the strings True or False; a radio whose saved flag is not True
				// is left as it is.
				rdoTake.IsChecked = true;
            }
			if (m_cfgForm.GetValue("rdoStand", false.ToString()) == true.ToString())
			{
				rdoStand.IsChecked = true;
			}
			// Runs after the radios are restored, since it reads them to set the panel colour, the
			// buttons and the outbigo column.
			Set_Form();
			//찾기설정
			m_FindSetupWindow.AddA("a.code", "어음번호", FindSetupWindow.OperatorType.LIKE_BOTH, true);
			// Find fields are the bill number (a.code) and the face value (a.amount), both matched
			// by LIKE on both sides; the recent selection is restored after they are added.
			m_FindSetupWindow.AddN("a.amount", "액면가", FindSetupWindow.OperatorType.LIKE_BOTH);
			m_FindSetupWindow.LoadRecentSetting();
			m_FindSetupWindow.Owner = this.Owner;

			//경비처리, 계정과목
			if (m_cfgForm.GetValue("chkKyungBi", false.ToString()) == true.ToString())
			{
				// The account and bank-account combos are usable only when expense posting is on,
				// which also decides whether cashbook rows are written or deleted.
				chkKyungBi.IsChecked = true;
				cmbAcnt.IsEnabled = true;
				cmbSubcode.IsEnabled = true;
			}
			else
			{
				chkKyungBi.IsChecked = false;
				cmbAcnt.IsEnabled = false;
				cmbSubcode.IsEnabled = false;
			}

			#endregion

			InitSpread();
		}
		private void InitSpread()
		{
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.ReadOnly);
			// Formats the amount column with the decimal count from the database config.
			dataGrid1.SetColumnTypeNumber("amount", GVar.ConfigDB.OptPriceDecNum);
		}

		/// <summary>
		/// 메뉴화면 최초 실행시
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_ContentRendered(object sender, System.EventArgs e)
		{
			// Without view-or-use rights the screen closes; otherwise the first query runs here,
			// once the window has rendered.
			if (!GVar.Auth.CheckAuth(this.GetType().Name, J3Main.DbObject.AuthorityType.VIEW_OR_USE))
			{
				Close();
				return;
			}

			// 새로고침
			btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
		}
		#endregion

		#region Event
		void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
		{
			// Saves the form config, then the grid layout.
			ClosingCommon(m_cfgForm);

			//그리드 설정 저장
			dataGrid1.MjSaveLayout();
		}

		//단축키
		void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Shortcuts act only when no modifier key is held: F2 posts, F4 cancels, F5 queries,
			// F7 prints, F8 exports and Escape closes. Each one marks the key handled.
			switch (e.Key)
			{
				case Key.F2:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnSave);
						e.Handled = true;
					}
					break;
				case Key.F4:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnDel);
						e.Handled = true;
					}
					break;
				case Key.F5:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnQuery);
						e.Handled = true;
					}
					break;
				case Key.F7:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnPrint);
						e.Handled = true;
					}
					break;
				case Key.F8:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnExcel);
						e.Handled = true;
					}
					break;
				case Key.Escape:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnClose);
						e.Handled = true;
					}
					break;
			}
		}

		#region 인쇄
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			MjDataGridPrintContent content = new MjDataGridPrintContent();
			content.Header.Title = this.Title;
			content.Header.LeftText = GVar.LoginUser.OfficeName;
			// The header shows the range currently in dtpDate, which can differ from the range of
			// the last query.
			content.Header.CenterText = "( 만기일자 : " + dtpDate.Text1 + " ~ " + dtpDate.Text2 + ", 받을어음 )";
			content.IsLandscape = true;	// 가로 인쇄 모드

			dataGrid1.PrintDialog(content);
		}
		#endregion

		private void btnExcel_Click(object sender, RoutedEventArgs e)
		{
			GMod.ExportToExcel(dataGrid1);
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			RefreshSheet();
		}

		#region 새로고침
		/// <summary>
		/// Builds the SELECT and the joins only; RefreshSheet appends WHERE and ORDER BY.
		/// </summary>
		private string GetSqlSelect()
		{
			string sSql;

			sSql = " SELECT ";
			sSql += " a.code, a.ocode, a.billpart, ";

			sSql += " a.billtype, b.name AS billtype_name, ";

			sSql += " a.bankcode, c.bankalias AS bankname,";

			sSql += " a.amount, a.publisher, a.issuedate, a.expiredate, ";
			sSql += " a.backsign, a.ccode, ";
			sSql += " d.comp_name AS deal_name,";
			sSql += " a.dealdate, a.hidden, a.remarks, ";

			sSql += " a.billstat, e.name AS billstat_name, ";

			sSql += " a.ccode2, f.comp_name AS back_name, ";

			sSql += " a.outdate, a.outamount, a.outbigo, ";

			sSql += " a.data_created, ";
			sSql += " a.data_creator, g.name AS data_creator_name, ";
			sSql += " a.data_updated, ";
			sSql += " a.data_updater, h.name AS data_updater_name";

			sSql += " FROM billnote AS a";

			// code_dictionary is joined twice, with category 13 for bill type and 14 for bill
			// state. Because this join and the bank, customer and employee joins are INNER, a bill
			// lacking any of those matches is not listed.
			sSql += " INNER JOIN code_dictionary AS b ON (a.billtype = b.code AND b.cate_code = 13)";
			sSql += " INNER JOIN bank AS c ON a.bankcode = c.code";
			sSql += " INNER JOIN customers AS d ON a.ccode = d.code";
			sSql += " INNER JOIN code_dictionary AS e ON (a.billstat = e.code AND e.cate_code = 14)";
			// The endorsement customer (ccode2) is optional, so only this join is LEFT, and
			// back_name can be null.
			sSql += " LEFT JOIN customers AS f ON a.ccode2 = f.code";
			sSql += " INNER JOIN employees AS g ON a.data_creator=g.code";
			sSql += " INNER JOIN employees AS h ON a.data_updater=h.code";

			return sSql;
		}

		/// <summary>
		/// 새로고침
		/// </summary>
		void RefreshSheet()
		{
			// Clears the selection first so that save and cancel never act on rows of the table
			// about to be replaced.
			dataGrid1.SelectedItems.Clear();

			// 쿼리 생성
			string sSql = GetSqlSelect();

			//필터(조건)처리
			string sWhereSnippet = string.Empty;

			//사무소
			if (cmbOffice.SelectedIndex > 0)
			{
				// Index 0 is the ALL item, so only a real office or bill type adds a condition.
				sWhereSnippet += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
			}
			
			//어음종류
			if (cmbBilltype.SelectedIndex > 0)
			{
				sWhereSnippet += string.Format(" AND a.billtype = {0}", cmbBilltype.SelectedValue);
			}

			// 찾기
			if (txtFind.Text != string.Empty && m_FindSetupWindow.SelCount() > 0)
				sWhereSnippet += " AND (" + m_FindSetupWindow.GetSQL(txtFind.Text) + ")";

			// 기간
			sWhereSnippet += string.Format(" and a.expiredate between #{0}# and #{1}#"						//받을어음의 경우 만기일자기준으로
				, dtpDate.Text1, dtpDate.Text2);
			// 구분
			sWhereSnippet += string.Format(" AND a.billpart = {0}", "1");	//받을어음

			// With rdoTake checked, bills already posted (billstat 1) are listed; otherwise
			// billstat 0 bills awaiting posting are listed. With the date, billpart and hidden
			// conditions always added, the snippet is never empty.
			if (rdoTake.IsChecked == true)
			{
				sWhereSnippet += string.Format(" AND a.billstat = {0}", "1");	//만기되지않은어음
			}
			else
			{
				sWhereSnippet += string.Format(" AND a.billstat = {0}", "0");
			}


			//미처리건만
			sWhereSnippet += string.Format(" AND a.hidden = {0}", "0");

			if (sWhereSnippet != string.Empty)
			{
				// Every condition begins with the 4-character " AND" or " and", so Substring(4)
				// strips only the first one: " AND a.ocode = 3 AND ..." becomes " a.ocode = 3 AND
				// ..." after WHERE.
				sSql += " WHERE" + sWhereSnippet.Substring(4);	//'WHERE'를 뒷쪽에 연결해 줌
			}

			// 정렬
			sSql += " ORDER BY a.code ";

			// 쿼리 실행
			if (m_dtTable != null)
				m_dtTable.Dispose();
			// The primary key on code, set right after, is what DataRowDelete later looks rows up
			// by.
			m_dtTable = GVar.Db.GetDataTable(sSql);

			// 기본키 설정
			GVar.Db.CreateTablePrimaryKey(m_dtTable, "code");

			// 조회한 데이터셋을 그리드에 출력
			dataGrid1.ItemsSource = m_dtTable;

			// 데이터가 없을 시
			if (m_dtTable.Rows.Count == 0 && txtFind.Text != string.Empty)
			{
				// The empty-result message appears only when a find text was entered.
				FloatMsg.Show(J3Main.Properties.Resources.MSG_ROWS_ZERO, this);
			}

			// 첫번째 값에 포커스
			if (m_dtTable.Rows.Count > 0)
			{
				dataGrid1.View.Focus();
			}
		}
		#endregion

		#region 만기입금 처리
		/// <summary>
		/// Before ProcessDue runs, checks input rights, a loaded table and a non-empty selection.
		/// With expense posting on, it also checks that an account and a bank account are chosen.
		/// </summary>
		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			if (!GVar.Auth.CheckAuth(this.GetType().Name, J3Main.DbObject.AuthorityType.INPUT))
				return;

			if (m_dtTable == null)
			{
				MessageBox.Show("만기입금처리할 데이터가 조회되지 않았습니다!", "확인");
				return;
			}

			if (dataGrid1.SelectedItems.Count == 0)
			{
				MessageBox.Show("만기입금처리할 데이터가 선택되지 않았습니다!", "확인");
				return;
			}

			if (chkKyungBi.IsChecked == true)
			{
				// -1 in either combo means nothing was picked.
				if (cmbAcnt.SelectedValue.ToString() == "-1" || cmbSubcode.SelectedValue.ToString() == "-1")
				{
					MessageBox.Show("만기입금 처리할 계정과목 또는 계좌가 입력되지 않았습니다.", "확인");
					return;
				}
			}

			if (MessageBox.Show("정말 만기입금처리를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;

			this.Cursor = Cursors.Wait;

			if (ProcessDue() == false)
			{
				FloatMsg.Show("만기입금처리시 오류가 발생하였습니다!", this);
			}
			else
			{
				FloatMsg.Show("만기입금처리를 완료하였습니다!", this);

				// Posted rows now have billstat 1 and no longer match the waiting view, so they
				// are removed from the table instead of requerying.
				Delete_Selected();
			}

			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Counterpart of btnSave_Click that needs delete rights and skips the combo check;
		/// ProcessDue_Cancel deletes cashbook rows only when an account is chosen.
		/// </summary>
		private void btnDel_Click(object sender, RoutedEventArgs e)
		{
			if (!GVar.Auth.CheckAuth(this.GetType().Name, J3Main.DbObject.AuthorityType.DEL))
				return;

			if (m_dtTable == null)
			{
				MessageBox.Show("만기입금취소할 데이터가 조회되지 않았습니다!", "확인");
				return;
			}

			if (dataGrid1.SelectedItems.Count == 0)
			{
				MessageBox.Show("만기입금취소할 데이터가 선택되지 않았습니다!", "확인");
				return;
			}

			if (MessageBox.Show("정말 만기입금취소를 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;

			this.Cursor = Cursors.Wait;

			if (ProcessDue_Cancel() == false)
			{
				FloatMsg.Show("만기입금취소시 오류가 발생하였습니다!", this);
			}
			else
			{
				FloatMsg.Show("만기입금취소를 완료하였습니다!", this);

				Delete_Selected();
			}

			this.Cursor = Cursors.Arrow;
		}

		//위 만기입금() 처리
		private bool ProcessDue()
		{
			// Returns true only when every selected row updates at least one billnote row. The
			// first row that updates nothing stops the loop with false, and the rows and cashbook
			// entries written before it stay written. With no selection it returns false.
			bool bReturn = false;

			string query = string.Empty;
			string query2 = string.Empty;
			string code = string.Empty;
			string outbigo = string.Empty;
			double amount = 0;

			// 계좌구분 설정
			int subcd1;
			int subcd2;
			// Bank account value 0 means cash, so both sub codes are 0. Any other value gives
			// ctype 2 with the account number as subcode.
			if (cmbSubcode.SelectedValue.ToString() == "0")
			{
				subcd1 = 0;
				subcd2 = 0;
			}
			else
			{
				subcd1 = 2;		//2은행계좌
				subcd2 = int.Parse(cmbSubcode.SelectedValue.ToString());
			}

			// 계정과목 : 손익계산서 계산여부
			query = "select profits_yn from cashbook_accounts where code = " + cmbAcnt.SelectedValue.ToString();
			int ctyn;
			// profits_yn is read once for the chosen account. A result that prints as False gives
			// profit_yn 0; anything else, including no row, gives 1.
			if (Convert.ToString(GVar.Db.ExecuteScalar(query)) == "False")
			{
				ctyn = 0;
			}
			else
			{
				ctyn = 1;
			}

			foreach (System.Data.DataRowView selectedRow in dataGrid1.SelectedItems)
			{
				// Single quotes are doubled because code and outbigo are placed inside quoted SQL
				// literals.
				code = selectedRow["code"].ToString().Replace("'", "''");
				outbigo = selectedRow["outbigo"].ToString().Replace("'", "''");
				// amount must parse as a number; it becomes the cashbook income.
				amount = double.Parse(selectedRow["amount"].ToString());

				// State : 대기
				query = string.Empty;
				query = " update billnote set ";
				query = query + " billstat = '1'  ";	//대기
				// outdate is today, and outamount is copied from the bill's own amount column.
				// outbigo comes from the grid, where that column is editable in the waiting view.
				query = query + " ,outdate = '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
				query = query + " ,outamount = amount  ";
				query = query + " ,outbigo = '" + outbigo + "'";

				query = query + " where  ";
				query = query + " code = '" + code + "'";

				// 현금출납부 입력
				if (chkKyungBi.IsChecked == true)
				{
					// The cashbook detail holds the bill code; ProcessDue_Cancel finds the row to
					// delete by this code, the office and the account.
					query2 = string.Empty;
					query2 = " INSERT INTO cashbook ";
					query2 += " (ocode, sdate, ctype, subcode, ";
					query2 += " acntcode, detail, income, outlay,  ";
					query2 += " uname, cname, transfer, profit_yn,  ";
					query2 += " input1_type, b_logcode,  ";
					query2 += " data_created, data_creator, data_updater)  ";
					query2 += " VALUES ( ";
					query2 += GVar.LoginUser.OfficeCode;
					// The posting date is the bill's expiry date as the row formats it, not today.
					query2 += " ,'" + selectedRow["expiredate"].ToString() + "'";
					query2 += " ," + subcd1;
					query2 += " ," + subcd2;
					query2 += " ," + cmbAcnt.SelectedValue.ToString();
					query2 += " ,'" + code + "'";
					query2 += " ," + amount;
					query2 += " , 0";
					query2 += " , ''";
					query2 += " , ''";
					query2 += " , 0";
					query2 += " , " + ctyn;
					// Income is the face value and outlay is 0.
					query2 += " , 3";		//입력구분 : 3(받을어음)
					query2 += " , 0";
					query2 += " , NOW()";
					query2 += " , " + GVar.LoginUser.UserCode;
					query2 += " , " + GVar.LoginUser.UserCode;
					query2 += ")";

				}

				if (GVar.Db.ExecuteNonQuery(query) > 0)
				{
					bReturn = true;

					// The cashbook insert runs only after the billnote update touched a row, and
					// its own result is not checked.
					if (chkKyungBi.IsChecked == true && query2 != "")
						GVar.Db.ExecuteNonQuery(query2);
				}
				else
				{
					return false;
				}
			}

			return bReturn;
		}

		//위 만기입금취소() 처리
		private bool ProcessDue_Cancel()
		{
			// Same control flow as ProcessDue: true only when every selected row's update touches
			// a row, and false at the first row that does not.
			bool bReturn = false;

			string query = string.Empty;
			string query2 = string.Empty;
			string code = string.Empty;

			foreach (System.Data.DataRowView selectedRow in dataGrid1.SelectedItems)
			{
				code = selectedRow["code"].ToString().Replace("'", "''");

				// State : 대기
				query = string.Empty;
				query = " update billnote set ";
				// Resets billstat to 0 and clears outdate, outamount and outbigo.
				query = query + " billstat = '0'  ";  //등록
				query = query + " ,outdate = null  ";
				query = query + " ,outamount = 0  ";
				query = query + " ,outbigo =''";

				query = query + " where  ";
				query = query + " code = '" + code + "'";

				// 현금출납부 삭제
				if (chkKyungBi.IsChecked == true && cmbAcnt.SelectedValue.ToString() != "-1")
				{
					// Matches on the bill's office, the account chosen in cmbAcnt now, and the
					// bill code in detail. If the account differs from the one used at posting, no
					// cashbook row matches.
					query2 = string.Empty;
					query2 = "";
					query2 += " delete from cashbook ";
					query2 += " where ";
					query2 += " ocode = " + selectedRow["ocode"].ToString();
					query2 += " and acntcode = " + cmbAcnt.SelectedValue.ToString();
					query2 += " and detail = '" + code + "'";
				}

				if (GVar.Db.ExecuteNonQuery(query) > 0)
				{
					bReturn = true;

					if (chkKyungBi.IsChecked == true && query2 != "")
						GVar.Db.ExecuteNonQuery(query2);
				}
				else
				{
					return false;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Removes each selected row from m_dtTable by its code, using the primary key set in
		/// RefreshSheet.
		/// </summary>
		private void Delete_Selected()
		{
			string selects = string.Empty;
			int count = 0;

			// 아무것도 선택 안했을 때
			if (dataGrid1.SelectedItems.Count == 0)
				return;

			// 키 만들기
			foreach (System.Data.DataRowView selectedRow in dataGrid1.SelectedItems)
			{
				count++;
				// The last key gets no trailing comma, so three rows build "A,B,C" and Split
				// returns exactly three keys.
				if (count == dataGrid1.SelectedItems.Count)
				{
					selects += string.Format("{0}", selectedRow.Row["code"].ToString());
				}
				else
				{
					selects += string.Format("{0},", selectedRow.Row["code"].ToString());
				}
			}

			// 키 분리
			string[] keys = selects.Split(',');
			for (int i = 0; i < keys.Length; i++)
			{
				GVar.Db.DataRowDelete(m_dtTable, keys[i]);
			}
		}
		#endregion

		#region Grid Event
		void searchManageBox_Query(object sender, EventArgs e)
		{
			btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
		}

		/// <summary>
		/// Returns null for negative row handles; otherwise it returns the value of the key column
		/// named by m_dbObject.
		/// </summary>
		string GetRowKey(int _rowHandle)
		{
			if (_rowHandle < 0)
				return null;

			DataRowView row = dataGrid1.GetRow(_rowHandle) as DataRowView;

			return row.Row[m_dbObject.KeyField].ToString();
		}
		#endregion
		#endregion

		/*찾기START*/
		private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Skips the selection made while the combo is first filled, when nothing was removed,
			// and skips an empty combo.
			if (e.RemovedItems.Count == 0 || cmbOffice.Items.Count == 0)
				return;
			btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
		}

		private void txtFind_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ControlsUtil.PerformClick(btnQuery);
				e.Handled = true;
			}
		}

		private void btnFindSetup_Click(object sender, RoutedEventArgs e)
		{
			m_FindSetupWindow.ShowDialog(btnFindSetup);
		}

		/*찾기END*/

		#region Combo & Radio Event
		private void chkKyungBi_Click(object sender, RoutedEventArgs e)
		{
			bool isExpense;
			if (chkKyungBi.IsChecked == true)
				isExpense = true;
			else
				isExpense = false;

			// Both combos follow the check box, and its state is saved as True or False.
			cmbAcnt.IsEnabled = isExpense;
			cmbSubcode.IsEnabled = isExpense;

			// 환경값 저장
			m_cfgForm.SetValue("chkKyungBi", chkKyungBi.IsChecked.ToString());
		}
		
		private void cmbBilltype_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignores the initial selection. When the value is null, the saved value is written
			// back unchanged.
			if (e.RemovedItems.Count == 0)
				return;

			// 환경설정을 저장하고 Refresh를 수행
			if (cmbBilltype.SelectedValue != null)
				m_cfgForm.SetValue("cmbBilltype", cmbBilltype.SelectedValue.ToString());
			else
				m_cfgForm.SetValue("cmbBilltype", m_cfgForm.GetValue("cmbBilltype", "-1"));

			// 새로고침
			ControlsUtil.PerformClick(btnQuery);
		}

		//계좌
		private void cmbSubcode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count == 0)
				return;

			// Only saved here; ProcessDue reads the combo's value when it runs.
			m_cfgForm.SetValue("cmbSubcode", cmbSubcode.SelectedValue.ToString());
		}

		//당좌자산
		private void rdoTake_Click(object sender, RoutedEventArgs e)
		{
			// The two radio flags are saved as opposites, so Window_Loaded restores one of them.
			m_cfgForm.SetValue("rdoTake", rdoTake.IsChecked.ToString());
			if (rdoTake.IsChecked == true)
				m_cfgForm.SetValue("rdoStand", "False");
			else
				m_cfgForm.SetValue("rdoStand", "True");

			// Set_Form runs before the query so that the buttons match the state being listed.
			Set_Form();
			btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
		}
		//미결자산
		private void rdoStand_Click(object sender, RoutedEventArgs e)
		{
			m_cfgForm.SetValue("rdoStand", rdoStand.IsChecked.ToString());

			if (rdoStand.IsChecked == true)
				m_cfgForm.SetValue("rdoTake", "False");
			else
				m_cfgForm.SetValue("rdoTake", "True");

			Set_Form();
			btnQuery.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

		}
		
		/// <summary>
		/// Settled view (rdoTake) allows cancel only: wrp1 is hidden and outbigo is read-only with
		/// the code column's style. Waiting view (rdoStand) allows post only: wrp1 is shown and
		/// outbigo is editable with the billpart column's style. When neither radio is checked,
		/// nothing changes.
		/// </summary>
		private void Set_Form()
		{
			GridColumn col2 = dataGrid1.Columns["outbigo"];

			GridColumn column = dataGrid1.Columns["code"];
			GridColumn column2 = dataGrid1.Columns["billpart"];			
			Style styleold = column2.CellStyle;
			Style styleold2 = column.CellStyle;

			if (rdoTake.IsChecked == true)
			{
				ControlsUtil.SetDocumentPanelBackground(backPanel, J3Main.BizMode.BUY);
				btnSave.IsEnabled = false;
				btnDel.IsEnabled = true;
				wrp1.Visibility = Visibility.Collapsed;
				col2.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
				col2.CellStyle = styleold2;
			}
			if (rdoStand.IsChecked == true)
			{
				ControlsUtil.SetDocumentPanelBackground(backPanel, J3Main.BizMode.SALE);
				btnSave.IsEnabled = true;
				btnDel.IsEnabled = false;
				wrp1.Visibility = Visibility.Visible;
				col2.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
				col2.CellStyle = styleold;
			}
		}
		#endregion
	}
	#endregion
}
