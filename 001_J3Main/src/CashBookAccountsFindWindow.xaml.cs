/*
 * A lookup dialog over the cashbook_accounts table where the user searches accounts, picks one (or
 * several, when allowed), and can add or edit accounts through CashBookAccountsSaveWindow. Most of
 * the querying, selection and result handling is delegated to a FindWindowHelper built in the
 * constructor. This class supplies the base SELECT, the section and hidden filters, and an extra
 * computed column to that helper. Once the content renders, the first query runs, and the helper's
 * verdict decides whether to close, select at once, open the add window directly, or stay open.
 * Callers read the chosen row or rows back through the IFindWindow methods.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MjLib;
using MjLib.DB;
using J3Main;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using MjWpfForms;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Effects;

namespace J3Main
{
  /// <summary>
  /// CashBookAccountsFindWindow.xaml에 대한 상호 작용 논리
  /// </summary>
  public partial class CashBookAccountsFindWindow : Window, IFindWindow
  {
    /// <summary>
    /// Caller-supplied options; IsAllowMultiSelect and FindText come from the base class and are
    /// read in InitSpread and Window_Loaded.
    /// </summary>
    public class Params : FindWindowParamsBase
    {
      public bool IsShowHiddenData { get; set; }
      /// <summary>
      /// 구분(차변, 대변)
      /// </summary>
      public int Section { get; set; }

      public Params(string _findText = "") : base(_findText)
      {
        // -1 means "no specific section", which makes RefreshSheet apply the section < 2 filter
        // instead of an equality test.
        Section = -1;
      }

    }

    private Params m_parms;
    private FindWindowHelper m_helper;         

    private FindSetupWindow m_FindSetupWindow;

    private DbObject.CashBookAccountsTable m_dbObject;
    private IConfigManager m_cfgForm;
    private IConfigManager m_cfgGrid;
    #region 생성자 및 Window_Loaded
    public CashBookAccountsFindWindow(object _parms)
    {
      InitializeComponent();

      // A null argument or one of any other type falls back to default Params, so the rest of the
      // class can read m_parms without null checks.
      if (_parms == null || !(_parms is Params))
      {
        m_parms = new Params();
      }
      else
      {
        m_parms = (Params)_parms;
      }

      string winNm = GetType().Name;
      m_dbObject = new DbObject.CashBookAccountsTable(GVar.Db);
      m_cfgForm = GMod.GetUserConfig(winNm, BizConfigLocation.UserConfig);
      // Grid layout and search-setup settings are both keyed off the form config's ID, the latter
      // with a "_FindSetup" suffix.
      m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
      m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind, GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
      // "a" matches the table alias used in GetSqlSelect and in every filter and sort fragment;
      // AddLocalColumns is handed over as a callback so the helper can add computed columns to its
      // tables.
      m_helper = new FindWindowHelper(this, dataGrid1, "경비 계정", m_dbObject, m_FindSetupWindow, m_cfgForm
        , "a", AddLocalColumns);
    }
    

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      if (!GMod.WindowLoadedCommon(this, m_cfgForm))
      {
        Close();
        return;
      }
      searchLimitBox.Setting(m_cfgForm);

      InitSpread();

      // Two search fields are registered, code and name, with name using LIKE; LoadRecentSetting
      // is called only after both are added.
      m_FindSetupWindow.AddN("a.code", "계정코드", FindSetupWindow.OperatorType.Undefined, false);
      m_FindSetupWindow.AddA("a.name", "계정명", FindSetupWindow.OperatorType.LIKE, true);
      m_FindSetupWindow.LoadRecentSetting();
      m_FindSetupWindow.Owner = this;

      // The initial search text is in place before Window_ContentRendered runs the first query,
      // which reads txtFind.Text.
      txtFind.Text = m_parms.FindText;
      
    }

    private void InitSpread()
    {
      dataGrid1.SetMjStyle(m_cfgGrid, this);

      cmbColDataCreator.ItemsSource = J3Main.DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);
      cmbColDataUpdater.ItemsSource = J3Main.DbObject.EmployeesTable.GetGridComboBoxItems(GVar.Db);

      // Checkbox-style multi-select setup is done only when the caller allowed it; otherwise the
      // grid stays single-select.
      if(m_parms.IsAllowMultiSelect){
        m_helper.InitMultiSelectGrid();
      }
    }
    #endregion

    #region Window 이벤트 핸들러
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // The first query runs before FormShownCommon, so the helper decides with the result rows
      // already loaded.
      RefreshSheet(true);

      FindWindowHelper.FindResult res = m_helper.FormShownCommon(m_parms);

      switch (res)
      {
        case FindWindowHelper.FindResult.CLOSE: Close(); return;
        case FindWindowHelper.FindResult.SELECTED: DataSelect(); return;
        // The add window is opened straight away; if it is saved, the new row is selected, and the
        // find window closes either way.
        case FindWindowHelper.FindResult.SHOW_ADDNEW:
          if (DataAdd()) //바로 추가
          {
            DataSelect();
          }
          Close();
          return;
        case FindWindowHelper.FindResult.SHOW_DIALOG: break;
      }
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The setup window is created once in the constructor and reused by btnFindSetup, so it is
      // closed explicitly together with this one.
      m_FindSetupWindow.Close();

      GMod.WindowClosingCommon(this, m_cfgForm);

      dataGrid1.MjSaveLayout();
    }
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        // Function keys map to buttons only with no modifier held: F2 add, F3 edit, F5 query, Esc
        // close.
        case Key.F2:
          if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
          {
            ControlsUtil.PerformClick(btnAdd);
            e.Handled = true;
          };
          break;
        case Key.F3:
          if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
          {
            ControlsUtil.PerformClick(btnEdit);
            e.Handled = true;
          };
          break;
        case Key.F5:
          if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
          {
            ControlsUtil.PerformClick(btnQuery);
            e.Handled = true;
          };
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
    #endregion

    #region Button Event handlers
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
      m_FindSetupWindow.ShowDialog(btnFindSetup);
    }
    #endregion

    private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
    {
      // Only a left-button double click selects; right or middle double clicks are ignored.
      if (e.ChangedButton != MouseButton.Left)
      {
        return;
      }
      ControlsUtil.PerformClick(btnSelect);
    }
    private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Return:
          // Marked handled before clicking so the grid does not also react to Enter.
          e.Handled = true;
          ControlsUtil.PerformClick(btnSelect);
          break;
      }
    }

    private void txtFind_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Return:
          ControlsUtil.PerformClick(btnQuery);
          e.Handled = true;
          break;
      }
    }

    #region SQL구문
    private string GetSqlSelect()
    {
      string sqlSelect = "SELECT a.* FROM cashbook_accounts AS a";
      return sqlSelect;
    }
    #endregion

    #region 그리드에서 사용하는 함수
    private void RefreshSheet(bool _isFirstQuery = false)
    {
      // Each fragment starts with " AND " and is passed to the helper as one string. For example,
      // Section 1 with hidden rows excluded gives " AND a.`section` = 1 AND a.hidden = 0"; Section
      // -1 gives " AND a.`section` < 2".
      string sqlWhere = string.Empty;
      // 구분(차변, 대변)
      if(m_parms.Section >= 0)
      {
        sqlWhere += " AND a.`section` = " + m_parms.Section;
      }
      else
      {
        // 100 제외(합계내는 항목)
        sqlWhere += " AND a.`section` < 2";
      }
        
      if(!m_parms.IsShowHiddenData){
        sqlWhere += " AND a.hidden = 0";
      }

      // Higher section values come first, then each section is ordered by account code.
      string sortBy = "a.`section` DESC, a.code";
      m_helper.RefreshSheetCommon(GetSqlSelect(), sqlWhere, txtFind.Text, searchLimitBox, _isFirstQuery, sortBy);
    }

    /// <summary>
    /// Re-reads only the row for one code after an add or edit, instead of re-running the whole
    /// query.
    /// </summary>
    private void RefreshSheetRow(string _code, SaveMode _savemode)
    {
      m_helper.RefreshSheetRowCommon(GetSqlSelect(), _code, _savemode);
    }
    private void AddLocalColumns(DataTable _dtTable)
    {
      // The expression column shows '수입' for section 0 and '지출' for every other value, including
      // 1.
      _dtTable.Columns.Add("section_name", typeof(string), "IIF(section=0, '수입', '지출')");
    }

    #endregion

    #region 작업관련 함수
    private bool DataSelect()
    {
      return m_helper.DataSelectCommon();
    }

    private bool DataAdd()
    {
      CashBookAccountsSaveWindow wndSave = new CashBookAccountsSaveWindow(SaveMode.ADDNEW);
      wndSave.Owner = this;
      // The current search text is passed to the save window as its default text for the new
      // account.
      wndSave.AddNewDefaultText = txtFind.Text;
      if (wndSave.ShowDialog() != true)
      {
        return false;
      }

      // The code of the newly saved account is read back from the save window to fetch just that
      // row.
      string code = wndSave.Code;
      RefreshSheetRow(code, SaveMode.ADDNEW);
      return true;
    }

    private bool DataEdit(int _rowHandle)
    {
      string code = m_helper.GetRowKey(_rowHandle);
      // A null key means no row sits at the focused handle, so the user is prompted to select one
      // and nothing opens.
      if (code == null)
      {
        MessageBox.Show(Properties.Resources.MSG_EDIT_SELECT);
        return false;
      }

      CashBookAccountsSaveWindow wndSave = new CashBookAccountsSaveWindow(SaveMode.EDIT);
      wndSave.Owner = this;
      wndSave.Code = code;
      if (wndSave.ShowDialog() != true)
      {
        return false;
      }

      RefreshSheetRow(code, SaveMode.EDIT);
      return true;
    }
    #endregion

    #region IFindWindow member
    public DataRow GetResultRow() {
      // Single-selection result as produced by the helper.
      return m_helper.GetResultRowCommon();
    }

    public DataTable GetResultTable() {
      // Returns the helper's selected-rows table, the result used when several rows can be picked.
      return m_helper.SelectedDataTable;
    }
    #endregion    
  }
}
