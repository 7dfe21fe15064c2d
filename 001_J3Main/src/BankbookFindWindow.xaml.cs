/*
 * Runs a search dialog over bank accounts and returns the chosen row, or the checked rows, through
 * IFindWindow. The Params object passed to the constructor sets the initial search text, whether
 * hidden accounts are shown and which office to search. It can also trigger automatic actions once
 * the first query has drawn. A shared FindWindowHelper runs the queries, row selection and result
 * handling, while this class supplies the SQL and the filter conditions. Adding or editing an
 * account opens BankbookSaveWindow, and only the saved row is then re-queried into the grid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
	/// <summary>
	/// BankbookFindWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class BankbookFindWindow : Window, IFindWindow
	{
		public class Params : FindWindowParamsBase
		{
			public bool IsShowHiddenData { get; set; }
			/// <summary>
			/// A value of 0 or less means the logged-in user's office is searched instead.
			/// </summary>
			public int Ocode { get; set; }

			public Params(string _findText = "")
				: base(_findText)
			{
				Ocode = 0;

				IsAllowAddNew = true;
			}
		}

		private Params m_parms;
		private FindWindowHelper m_helper;
		private FindSetupWindow m_FindSetupWindow;
		private BankbookTable m_dbObject;

		private IConfigManager m_cfgForm;
		private IConfigManager m_cfgGrid;



		public BankbookFindWindow(object _parms)
		{
			InitializeComponent();

			// An argument that is null or of another type falls back to default Params, so m_parms
			// is never null.
			if ((_parms == null) || !(_parms is Params))
			{
				m_parms = new Params();
			}
			else
			{
				m_parms = (Params)_parms;
			}

			string className = this.GetType().Name;

			m_dbObject = new BankbookTable(GVar.Db);

			m_cfgForm = GMod.GetUserConfig(className);
			// The grid and search-setup settings are keyed from the form's configuration ID.
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
			m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));

			// Column names starting with "a." refer to the bankbook alias in GetSqlSelect. The
			// helper needs the find setup window and the grid before Window_Loaded registers any
			// columns.
			m_helper = new FindWindowHelper(this, dataGrid1, "상품", m_dbObject, m_FindSetupWindow, m_cfgForm, "a", null);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!GMod.WindowLoadedCommon(this, m_cfgForm))
			{
				Close();
				return;
			}

			// 페이지 검색조건 설정
			searchLimitBox.Setting(m_cfgForm);

			// 스프레드 선언
			InitSpread();

			// 검색설정 창
			m_FindSetupWindow.AddN("a.nidx", "코드", FindSetupWindow.OperatorType.EQ);
			// The code column alone is matched as a number with equality. The other columns are
			// added with AddA, and only after all of them are added is the recent setting
			// restored.
			m_FindSetupWindow.AddA("b.bankalias", "은행명");
			m_FindSetupWindow.AddA("a.acntnumber", "계좌번호");
			m_FindSetupWindow.AddA("a.name", "계좌명");
			m_FindSetupWindow.AddA("a.remarks", "비고");
			m_FindSetupWindow.LoadRecentSetting();
			m_FindSetupWindow.Owner = this;

			// 인자로 전달받은 검색어
			txtFind.Text = m_parms.FindText;
		}

		// 스프레드 선언
		private void InitSpread()
		{
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READONLY);
		}

		// 윈도우가 모두 출력된 후 이벤트
		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// 스프레드에 Data 를 출력한다.
			RefreshSheet(true);

			// 인자값에 따른 자동 수행 동작을 처리한다.
			switch(m_helper.FormShownCommon(m_parms))
			{
				case FindWindowHelper.FindResult.CLOSE:
					Close();
					break;

				case FindWindowHelper.FindResult.SHOW_ADDNEW:

					// Auto-add still requires INPUT authority on the bankbook management screen.
					// The window closes whether or not the new record is saved, and a saved record
					// is selected first.
					if (!GVar.Auth.CheckAuth(nameof(BankbookManageUC), AuthorityType.INPUT, false, true))
					{
						Close();
						return;
					}

					if (DataAdd())
					{
						DataSelect();
					}

					Close();
					break;

				case FindWindowHelper.FindResult.SELECTED:
					DataSelect();
					break;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// 검색설정창 닫기
			m_FindSetupWindow.Close();

			// 창 닫음
			GMod.WindowClosingCommon(this, m_cfgForm);

			// 레이아웃 저장
			dataGrid1.MjSaveLayout();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F5:
					if (e.KeyboardDevice.Modifiers == 0)	// 검색
					{
						ControlsUtil.PerformClick(btnQuery);
						e.Handled = true;
					}
					break;

				case Key.F2:
					if (e.KeyboardDevice.Modifiers == 0)	// 신규등록
					{
						ControlsUtil.PerformClick(btnAdd);
						e.Handled = true;
					}
					break;
				case Key.F3:
					if (e.KeyboardDevice.Modifiers == 0)	// 수정
					{
						ControlsUtil.PerformClick(btnEdit);
						e.Handled = true;
					}
					break;
				case Key.Escape:
					if (e.KeyboardDevice.Modifiers == 0)	// 닫기
					{
						ControlsUtil.PerformClick(btnClose);
						e.Handled = true;
					}
					break;
			}
		}

		#region ========== 컨트롤 이벤트 핸들러 ==========

		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			RefreshSheet(false);
		}

		private void btnSelect_Click(object sender, RoutedEventArgs e)
		{
			DataSelect();
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			DataAdd();
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			DataEdit(dataGrid1.View.FocusedRowHandle);
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnFindSetup_Click(object sender, RoutedEventArgs e)
		{
			m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
		}

		private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
		{
			if ( e.ChangedButton == System.Windows.Input.MouseButton.Left )
			{
				ControlsUtil.PerformClick(btnSelect);
			}
		}

		private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ( e.Key == Key.Return )
			{
				// Marked handled before clicking, so the grid does not also process Enter.
				e.Handled = true;
				ControlsUtil.PerformClick(btnSelect);
			}
		}

		private void txtFind_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ControlsUtil.PerformClick(btnQuery);
				e.Handled = true;
			}
		}

		#endregion

		#region ========== IFindWindow 멤버 구현 ==========

		// 검색 선택 결과 취득
		public DataRow GetResultRow()
		{
			return m_helper.GetResultRowCommon();
		}

		// 검색 선택 결과 취득(체크박스)
		public DataTable GetResultTable()
		{
			return m_helper.SelectedDataTable;
		}

		#endregion

		#region ========== 스프레드 조회 관련 기능 ==========

		// 통장검색시 검색 공통 SQL	
		private string GetSqlSelect()
		{
			string query = "SELECT a.*, b.code, b.bankalias, c.name AS data_updater_name, d.name AS data_creator_name";
			query += " FROM bankbook as a";
			query += " INNER JOIN bank as b ON a.bankcode=b.code";
			query += " INNER JOIN employees as c ON a.data_updater=c.code";
			// Inner joins leave out accounts with no matching bank or employee rows. The
			// conditions from RefreshSheet each start with AND.
			query += " INNER JOIN employees as d ON a.data_creator=d.code";

			return query;
		}

		// 스프레드에 조회된 모든 데이타를 표시함
		private void RefreshSheet(bool _isFirstQuery = false) {

			// 검색조건
			string queryCondition = string.Empty;
			if (!m_parms.IsShowHiddenData)	// 숨기기
			{
				queryCondition += " AND a.hidden = 0";
			}
			// For example, with IsShowHiddenData false, Ocode 0 and login office 7, the condition
			// becomes " AND a.hidden = 0 AND a.ocode = 7".
			if (m_parms.Ocode > 0)	// 회원사코드
			{
				queryCondition += " AND a.ocode = " + m_parms.Ocode;
			}
			else
			{
				queryCondition += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
			}

			// 리프레시
			m_helper.RefreshSheetCommon(GetSqlSelect(), queryCondition, txtFind.Text, searchLimitBox, _isFirstQuery, "a.nidx");
		}

		// 입력 > 저장후 RefreshSheet를 대체중
		private void RefreshSheetRow(string _code, SaveMode _savemode)
		{
			// Re-queries only the row whose a.nidx matches the saved code, instead of reloading
			// the whole sheet.
			m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode, "a.nidx");
		}

		#endregion

		#region ========== 메인기능 처리 ==========

		private bool DataSelect()
		{
			return m_helper.DataSelectCommon();
		}

		private bool DataAdd()
		{
			BankbookSaveWindow win = new BankbookSaveWindow(SaveMode.ADDNEW);
			win.Owner = this;
			// The new account's name is prefilled with the search text from Params, not with the
			// current contents of txtFind.
			win.txtName.Text = m_parms.FindText;

			if (win.ShowDialog() != true)
			{
				return false;
			}

			// A canceled dialog leaves the grid unchanged and returns false. That result is what
			// tells Window_ContentRendered to skip DataSelect.
			RefreshSheetRow(win.Code, SaveMode.ADDNEW);
			return true;

		}

		private bool DataEdit(int _rowHandle)
		{
			string code = m_helper.GetRowKey(_rowHandle);
			// A null key means no usable row is focused, so a message is shown instead of opening
			// the editor.
			if (code == null)
			{
				MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
				return false;
			}

			BankbookSaveWindow win = new BankbookSaveWindow(SaveMode.EDIT);
			win.Owner = this;
			win.Code = code;

			if (win.ShowDialog() != true)
			{
				return false;
			}

			RefreshSheetRow(code, SaveMode.EDIT);
			return true;
		}

		#endregion
	}
}
