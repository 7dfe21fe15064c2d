/*
 * Shows a lookup window for account brief records, filtered to one account code and slip type, and
 * lets the user pick a row. The constructor builds the table object, the per-user window and grid
 * settings, a find-setup dialog and a FindWindowHelper. The window's handlers then mostly hand the
 * querying, selection and result state to that helper. Loaded prepares the controls and registers
 * the searchable columns, and ContentRendered runs the first query and acts on the helper's
 * verdict. Callers read the chosen row through GetResultRow or GetResultTable.
 */
using MjLib;
using MjWpfForms;
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace J3Main
{
	using J3Main.BaseClasses;
	using J3Main.DbObject;
	using J3Main.Modules;
	using J3Main.UserControls;
	using MjWpfControls;

	public partial class AcntBriefsFindWindow : Window, IFindWindow
	{
		Params m_parms;

		FindWindowHelper m_helper;

		FindSetupWindow m_FindSetupWindow;
		AccountBriefsTable m_dbObject;

		IConfigManager m_cfgForm;
		IConfigManager m_cfgGrid;

		/// <summary>
		/// Any argument that is not a Params, null included, is replaced by a default Params, so
		/// later reads of m_parms never meet null.
		/// </summary>
		public AcntBriefsFindWindow(object _parms)
		{
			InitializeComponent();

			// 매개변수를 변환한다.
			if (_parms == null || !(_parms is Params))
				m_parms = new Params();
			else
				m_parms = (AcntBriefsFindWindow.Params)_parms;

			//이 클래스의 인스턴스와 매개변수를 전역변수에 설정한다.
			string _winname = this.GetType().Name;

			//DB용 객체를 생성한다.
			m_dbObject = new AccountBriefsTable(GVar.Db);

			//절대넓이, 절대높이, 상대넓이, 상대높이 를 
			//사용자별로 저장하여 해당 값으로 최초 위치를 지정
			m_cfgForm = GMod.GetUserConfig(_winname);
			// The grid settings are keyed by the form settings' ID, so m_cfgForm must exist before
			// this line runs.
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

			// 찾기설정창을 생성한다. ( 폼의 위치 크기는 환경설정DB에서 자동으로 읽어옴 )
			m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));
			// The "a" passed here is the same alias used in GetSqlSelect, in the conditions built
			// by RefreshSheet and in the column names registered in InitControls.
			m_helper = new FindWindowHelper(this, dataGrid1, "적요", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//컨트롤들을 초기화한다.
			if (!this.InitControls())
			{
				// If the common load step fails, the window closes before any query runs.
				Close();
				return;
			}
		}

		void InitSpread()
		{
			//시트를 초기화한다.
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.READ_MODE_FROZEN_WITH_COMMA);
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// The first query is flagged with true, and FormShownCommon then says whether to
			// close, select at once, stay open or close for a new entry.
			RefreshSheet(true);
			switch (m_helper.FormShownCommon(m_parms))
			{
				case FindWindowHelper.FindResult.CLOSE:
					Close();
					break;

				case FindWindowHelper.FindResult.SELECTED:
					this.DataSelect();
					break;

				case FindWindowHelper.FindResult.SHOW_DIALOG:
					break;

				// A new-entry result only closes this window; nothing in this class opens an entry
				// form.
				case FindWindowHelper.FindResult.SHOW_ADDNEW:
					//신규입력창을 호출해야하는 경우
					Close();
					break;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			////최종사용일시를 업데이트하고 폼의 종료시 공통실행을 실행한다
			m_FindSetupWindow.Close();
			GMod.WindowClosingCommon(this, m_cfgForm);
			dataGrid1.MjSaveLayout();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F5:
					// Shortcuts act only with no modifier keys and press the buttons, so the same
					// click handlers run.
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{ControlsUtil.PerformClick(this.btnQuery); e.Handled = true; }

					break;

				case Key.Escape:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
					{ControlsUtil.PerformClick(this.btnClose); e.Handled = true; }
					break;
			}
		}

		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			RefreshSheet();
		}

		private void btnSelect_Click(object sender, RoutedEventArgs e)
		{
			DataSelect();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnFindSetup_Click(object sender, RoutedEventArgs e)
		{
			//찾기설정창을 연다
			m_FindSetupWindow.ShowDialog(btnFindSetup);
		}

		private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
		{
			// Only a left-button double-click selects.
			if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
				return;

			ControlsUtil.PerformClick(this.btnSelect);
		}

		private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				//엔터키로 행이 선택되어있으면 자동으로 닫혀버리기 때문에
				//시트에서는 프리뷰에서 처리함
				e.Handled = true;
				ControlsUtil.PerformClick(this.btnSelect);
			}
		}

		private void txtFind_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				ControlsUtil.PerformClick(this.btnQuery);
				e.Handled = true;
			}
		}

		bool InitControls()
		{
			//폼의 로드시 공통실행을 실행한다
			if (!GMod.WindowLoadedCommon(this, m_cfgForm))
				return false;

			InitSpread();

			//찾기설정창에 추가
			m_FindSetupWindow.AddN("a.seq", "적요번호", FindSetupWindow.OperatorType.Equal );
			m_FindSetupWindow.AddA("a.brief", "적요내용");
			m_FindSetupWindow.LoadRecentSetting();
			m_FindSetupWindow.Owner = this;

			//찾을문자열
			this.txtFind.Text = m_parms.FindText;

			return true;
		}

		string GetSqlSelect()
		{
			string query = "SELECT a.* FROM account_briefs AS a";
			return query;
		}

		private void RefreshSheet(bool _isFirstQuery = false)
		{
			// Turns the parameters' book type into the numeric value that is compared with
			// a.slip_type.
			sbyte Briefs_type = AccountBriefsTable.GetBriefTypeByAcntType(m_parms.AccountSlipType); 

			StringBuilder sb = new StringBuilder();
			// A null code becomes an empty string, and apostrophes are doubled so the code stays
			// one SQL literal: O'K becomes 'O''K'.
			sb.AppendFormat(" AND a.account_code = '{0}'", (m_parms.AccountCode ?? "").Replace("'", "''")); 
			// The sbyte is written as a bare number without quotes.
			sb.AppendFormat(" AND a.slip_type = {0}", Briefs_type);
			m_helper.RefreshSheetCommon(GetSqlSelect(), sb.ToString(),this.txtFind.Text, null, _isFirstQuery, "a.seq");
		}

		private void RefreshSheetRow(string _code, SaveMode _savemode)
		{
			// Uses the same base SELECT as RefreshSheet, so a reloaded row has the same columns as
			// the grid.
			m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
		}

		/// <returns>행선택 성공시 true</returns>
		bool DataSelect()
		{
			// Returns true when the helper accepted a row; GetResultRow and GetResultTable read
			// what it stored.
			return m_helper.DataSelectCommon();
		}

		/// <summary>
		/// 선택된 결과셋
		/// </summary>
		public DataRow GetResultRow()
		{
			return m_helper.GetResultRowCommon();
		}

		public DataTable GetResultTable()
		{
			return m_helper.SelectedDataTable;
		}
		
		/// <summary>
		/// Passes the find text to the base and adds the account code and book type that
		/// RefreshSheet uses as filters.
		/// </summary>
		public class Params : FindWindowParamsBase
		{
			public Params(string _findText = "")
				: base(_findText)
			{
			}
			public string AccountCode { get; set; }
			public AccountBookType AccountSlipType { get; set; }
		}
	}
}
