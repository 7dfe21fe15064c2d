/*
 * A department lookup window that builds a department query, runs it through a shared
 * FindWindowHelper, and hands the chosen row or rows back to the caller. The constructor prepares
 * the table object, the form and grid configs and the search-setup window, and only then builds
 * the helper, which needs all of them. Window_Loaded registers the search fields and sets up the
 * controls. Window_ContentRendered runs the first query and then acts on the helper's first-show
 * result. Add and edit open a DepartSaveWindow and then refresh only the affected row instead of
 * re-running the whole query.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
	/// <summary>
	/// 부서 검색
	/// </summary>
	public partial class DepartFindWindow : Window, IFindWindow
	{
		/// <summary>
		/// Caller-supplied search options. By default hidden rows are excluded and Ocode is 0,
		/// which makes the queries and dialogs fall back to the logged-in user's office.
		/// </summary>
		public class Params : FindWindowParamsBase
		{
			public bool IsShowHiddenData { get; set; }
			public int Ocode { get; set; }
			
			public Params(string _findText = "") : base(_findText)
			{
				IsShowHiddenData = false;
				Ocode = 0;
			}			
		}

		#region private 멤버변수
		private Params m_parms = null;
		private FindWindowHelper m_helper = null;
		private MjWpfForms.FindSetupWindow m_FindSetupWindow;
		private DepartTable m_dbObject = null;
		private MjLib.IConfigManager m_cfgForm = null;
		private MjLib.IConfigManager m_cfgGrid = null;
		#endregion
		#region 생성자 및 Window_Loaded
		public DepartFindWindow(object _parms)
		{			
			InitializeComponent();

			// A null argument or any object that is not Params falls back to default Params, so
			// m_parms is never null after construction.
			if (_parms == null ||  !(_parms is Params))
			{
				m_parms = new Params();
			}
			else
			{
				m_parms = (Params)_parms;
			}

			string strFormName = this.GetType().Name;

			m_dbObject = new DepartTable(GVar.Db);
			m_cfgForm = GMod.GetUserConfig(strFormName);
			// The grid config is looked up by the form config's ID, so both configs are keyed by
			// the window's type name.
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

			m_FindSetupWindow = new MjWpfForms.FindSetupWindow(GVar.Db.DataBaseKind
				, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup"));

			// The helper is created last because it takes the grid, table object, setup window and
			// form config; "a" matches the table alias used in GetSqlSelect and in the field names
			// registered in InitControls.
			m_helper = new FindWindowHelper(this, dataGrid1, "부서", m_dbObject, m_FindSetupWindow, m_cfgForm, "a");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// If the common load step fails, the window closes before any search fields or grid
			// styling are set up.
			if (!InitControls())
			{
				this.Close();
				return;
			}
		}

		private void InitSpread()
		{
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.예당라인
				, MjWpfControls.MjDataGrid.CustomSummaryType.없음, true);
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// The initial query (flagged as first) runs before FormShownCommon, and the helper's
			// result then decides whether to close, select, add or stay open.
			RefreshSheet(true);

			switch (m_helper.FormShownCommon(m_parms))
			{
				case FindWindowHelper.FindResult.CLOSE:
					this.Close();
					break;

				case FindWindowHelper.FindResult.SELECTED:
					DataSelect();
					break;

				case FindWindowHelper.FindResult.SHOW_ADDNEW:
					// Only admins get the add dialog, but the window closes whatever happens;
					// after a successful add, the new row is selected first.
					if (GVar.LoginUser.IsAdminOrOfficeAdmin)
					{
						if (DataAdd())
						{
							DataSelect();
						}
					}
					this.Close();
					break;

				case FindWindowHelper.FindResult.SHOW_DIALOG:
					break;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// The setup window is closed explicitly, then the common closing routine and the grid
			// layout save run.
			m_FindSetupWindow.Close();

			GMod.WindowClosingCommon(this, m_cfgForm);
			dataGrid1.MjSaveLayout();
		}
		#endregion
		#region 버튼관련
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F2:
					// Shortcuts fire only without modifier keys; a modified F2, F3 or F5 is left
					// unhandled.
					if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
					ControlsUtil.PerformClick(btnAdd);
					e.Handled = true;
					break;

				case Key.F3:
					if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
					ControlsUtil.PerformClick(btnEdit);
					e.Handled = true;
					break;

				case Key.F4:
					break;

				case Key.F5:
					if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;
					ControlsUtil.PerformClick(btnQuery);
					e.Handled = true;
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

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			DataAdd();
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			DataEdit(dataGrid1.View.FocusedRowHandle);
		}

		private void btnFindSetup_Click(object sender, RoutedEventArgs e)
		{
			m_FindSetupWindow.ShowDialog(btnFindSetup, HorizontalAlignment.Center);
		}
		#endregion

		#region DoubleClick, Enter KeyDown 이벤트 핸들러
		private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
		{
			// Only left-button double clicks select a row.
			if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
			{
				return;
			}
			ControlsUtil.PerformClick(btnSelect);
		}

		private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ControlsUtil.PerformClick(btnSelect);
				e.Handled = true;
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
		#region private 함수
		/// <summary>
		/// InitControls
		/// </summary>
		/// <returns>성공여부</returns>
		private bool InitControls()
		{
			if (!GMod.WindowLoadedCommon(this, m_cfgForm))
			{
				return false;
			}

			// Field names carry the "a." alias so they fit the depart a query.
			m_FindSetupWindow.AddN("a.code", "코드", MjWpfForms.FindSetupWindow.OperatorType.LIKE_RIGHT, true);
			m_FindSetupWindow.AddA("a.name", "부서명");
			m_FindSetupWindow.AddA("a.remarks", "비고", MjWpfForms.FindSetupWindow.OperatorType.LIKE, false);

			m_FindSetupWindow.LoadRecentSetting();
			m_FindSetupWindow.Owner = this;

			txtFind.Text = m_parms.FindText;
			searchLimitBox.Setting(m_cfgForm);

			InitSpread();

			// Non-admin users do not see the add and edit buttons.
			if (!GVar.LoginUser.IsAdminOrOfficeAdmin)
			{
				this.btnAdd.Visibility = System.Windows.Visibility.Collapsed;
				this.btnEdit.Visibility = System.Windows.Visibility.Collapsed;
			}

			return true;
		}

		private string GetSqlSelect()
		{
			string strSelect = string.Empty;

			strSelect += "SELECT a.* ";
			strSelect += " FROM ";
			strSelect += " depart a";

			return strSelect;
		}

		/// <summary>
		/// RefreshSheet
		/// </summary>
		/// <param name="_isFirstQuery">초기쿼리여부</param>
		private void RefreshSheet(bool _isFirstQuery = false)
		{
			// Each condition is an AND-prefixed fragment. For example, default Params with user
			// office 3 give " AND a.hidden = 0 AND a.ocode = 3".
			string strWhere = string.Empty;

			if (!m_parms.IsShowHiddenData)
			{
				strWhere += " AND a.hidden = 0";
			}

			// An Ocode of zero or less falls back to the user's office, the same rule DataAdd and
			// DataEdit use.
			if (m_parms.Ocode > 0)
			{
				strWhere += " AND a.ocode = " + m_parms.Ocode;
			}
			else
			{
				strWhere += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
			}

			m_helper.RefreshSheetCommon(GetSqlSelect(), strWhere, txtFind.Text, searchLimitBox, _isFirstQuery);
		}

		/// <summary>
		/// RefreshSheetRow
		/// </summary>
		/// <param name="_code">코드</param>
		/// <param name="_savemode">저장모드</param>
		private void RefreshSheetRow(string _code, SaveMode _savemode)
		{
			m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
		}

		/// <summary>
		/// DataSelect
		/// </summary>
		/// <returns>성공여부</returns>
		private bool DataSelect()
		{
			return m_helper.DataSelectCommon();
		}

		/// <summary>
		/// DataAdd
		/// </summary>
		/// <returns>성공여부</returns>
		private bool DataAdd()
		{
			int nOcode = 0;

			if (m_parms.Ocode > 0)
			{
				nOcode = m_parms.Ocode;
			}
			else
			{
				nOcode = GVar.LoginUser.OfficeCode;
			}

			DepartSaveWindow w = new DepartSaveWindow(SaveMode.ADDNEW, m_dbObject.TableName
				, nOcode);
			// Unlike DataEdit, the dialog is owned by this window's owner. Every code reported
			// through CallerHandler refreshes its row as ADDNEW.
			w.Owner = this.Owner;
			w.CallerHandler = new SaveWindowDelegate(SaveWindowHandler);
			if (w.ShowDialog() != true)
			{
				return false;
			}

			string strCode = w.Code;
			// After OK, only the saved code's row is refreshed.
			RefreshSheetRow(strCode, SaveMode.ADDNEW);

			return true;
		}

		/// <summary>
		/// DataEdit
		/// </summary>
		/// <param name="_rowHandle">행번호</param>
		/// <returns>성공여부</returns>
		private bool DataEdit(int _rowHandle)
		{
			string strCode = m_helper.GetRowKey(_rowHandle);
			// A null key means no usable row is focused, so the user is asked to select one.
			if (strCode == null)
			{
				MessageBox.Show(J3Main.Properties.Resources.MSG_EDIT_SELECT);
				return false;
			}

			// Code "0" is the unassigned entry and cannot be edited.
			if (strCode.Equals("0"))
			{
				MjLib.MsgBox.ShowInformation("[미지정]은 수정할 수 없습니다.", "");
				return false;
			}

			int nOcode = 0;

			if (m_parms.Ocode > 0)
			{
				nOcode = m_parms.Ocode;
			}
			else
			{
				nOcode = GVar.LoginUser.OfficeCode;
			}

			DepartSaveWindow w = new DepartSaveWindow(SaveMode.EDIT, m_dbObject.TableName
				, nOcode);
			w.Owner = this;
			w.Code = strCode;

			if (w.ShowDialog() != true)
			{
				return false;
			}

			RefreshSheetRow(strCode, SaveMode.EDIT);

			return true;
		}
		#endregion

		#region public 멤버함수
		/// <summary>
		/// GetResultRow
		/// </summary>
		/// <returns>결과DataRow</returns>
		public DataRow GetResultRow()
		{
			// The selected result comes from the helper, so it is valid only after
			// DataSelectCommon has run.
			return m_helper.GetResultRowCommon();
		}

		/// <summary>
		/// GetResultTable
		/// </summary>
		/// <returns>결과DataTable</returns>
		public DataTable GetResultTable()
		{
			return m_helper.SelectedDataTable;
		}
		#endregion

		#region 기타 핸들러
		private void SaveWindowHandler(string _code, SaveMode _saveMode)
		{
			// The row always refreshes as ADDNEW, whatever _saveMode the save window passes.
			RefreshSheetRow(_code, SaveMode.ADDNEW);
		}
		#endregion
	}
}
