/*
 * Hosts the settings pages of a two-scope preferences dialog: index 0 covers the "PC" scope
 * (per-employee settings) and index 1 the "DB" scope (common settings), as passed to GVar.Auth.
 * After rendering, the window reads view, input and delete rights per scope and selects the first
 * tree node. Each tree selection builds the matching panels, and TvAfterSelect either keeps a new
 * panel or swaps back to an earlier one of the same type, so edits survive switching pages. Saving
 * validates and saves every panel kept so far, and closing without saving asks before discarding
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using J3Main.BaseClasses;
using J3Main.Properties;
using J3Main.DbObject;
using J3Main.UserControls.Preferences;

using MjLib;
using MjWpfForms;

namespace J3Main
{
  public partial class OptionsWindow : Window
  {
    /// <summary>
    /// Every panel created and kept for each scope, in the order first visited; while TvAfterSelect
    /// runs, the last entry is the candidate just added.
    /// </summary>
    private List<Control>[] m_prefPanels = new List<Control>[2] { new List<Control>(), new List<Control>() };
    /// <summary>
    /// The panel currently shown in each scope, or null before any page was shown there; it is
    /// collapsed when another node is selected.
    /// </summary>
    private Control[] m_activePanel = new Control[2];
    /// <summary>
    /// Filled in Window_Loaded, so no handler that uses these may run before the window loads.
    /// </summary>
    private StackPanel[] m_panel = null;
    private Label[] m_lblEmpty = null;

    /// <summary>
    /// Per-scope rights; input and delete stay false for a scope whose view right is missing,
    /// because they are only queried when viewing is allowed.
    /// </summary>
    private bool[] m_authViews = new bool[2];
    private bool[] m_authInputs = new bool[2];
    private bool[] m_authDel = new bool[2];

    public OptionsWindow()
    {
      InitializeComponent();

      m_authViews[0] = false;
      m_authViews[1] = false;

      m_authInputs[0] = false;
      m_authInputs[1] = false;

      m_authDel[0] = false;
      m_authDel[1] = false;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The host panels and placeholder labels come from the XAML and are paired by scope index.
      m_panel = new StackPanel[2] { this.pnlPC, this.pnlDB };
      m_lblEmpty = new Label[2] { this.lblEmptyPC, this.lblEmptyDB };

      this.온라인수발주.Visibility = Visibility.Collapsed;
      this.행사단가.Visibility = Visibility.Visible;
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // 조회/사용 권한에 따른 화면 상태 설정
      m_authViews[0] = GVar.Auth.GetValue(this.GetType().Name, "PC", DbObject.AuthorityType.VIEW_OR_USE, false);
      // Each GetValue call passes false as its last argument, the same in all six calls.
      m_authViews[1] = GVar.Auth.GetValue(this.GetType().Name, "DB", DbObject.AuthorityType.VIEW_OR_USE, false);

      // With neither view right the window closes at once; with only one missing, that scope's
      // placeholder label turns red and states the missing right.
      if (!m_authViews[0] && !m_authViews[1])
      {
        MsgBox.ShowExclamation("[환경설정 직원ID별/공통] 조회/사용 권한이 없습니다.\n\n프로그램 관리자에게 사용권한에 대해 문의바랍니다.");
        this.Close();
        return;
      }
      else if (!m_authViews[0])
      {
        this.lblEmptyPC.Content = "[직원ID별 설정] 조회 권한이 없습니다.";
        this.lblEmptyPC.Background = System.Windows.Media.Brushes.Red;
      }
      else if (!m_authViews[1])
      {
        this.lblEmptyDB.Content = "[공통 설정] 조회 권한이 없습니다.";
        this.lblEmptyDB.Background = System.Windows.Media.Brushes.Red;
      }

      // 입력 권한에 따른 화면 상태 설정
      if (m_authViews[0])
      {
        m_authInputs[0] = GVar.Auth.GetValue(this.GetType().Name, "PC", DbObject.AuthorityType.INPUT, false);
      }
      if (m_authViews[1])
      {
        m_authInputs[1] = GVar.Auth.GetValue(this.GetType().Name, "DB", DbObject.AuthorityType.INPUT, false);
      }

      // Only one message is shown: for read-only in both scopes the save button is disabled,
      // otherwise a notice names the one scope that can still be edited.
      if (!m_authInputs[0] && !m_authInputs[1])
      {
        MsgBox.ShowInformation("읽기전용 권한이므로 [직원ID별/공통 설정]을 변경 할 수 없습니다.");
        this.btnSave.IsEnabled = false;
      }
      else if (!m_authInputs[0])
      {
        if (m_authViews[0])
          MsgBox.ShowInformation("[직원ID별 설정]은 읽기전용 권한이므로 변경 할 수 없으며,\n[공통 설정]만 변경가능합니다.");
      }
      else if (!m_authInputs[1] && m_authViews[1])
      {
        MsgBox.ShowInformation("[공통 설정]은 읽기전용 권한이므로 변경 할 수 없으며,\n[직원ID별 설정]만 변경가능합니다.");
      }

      // 삭제 권한에 따른 화면 상태 설정
      if (m_authViews[0])
      {
        m_authDel[0] = GVar.Auth.GetValue(this.GetType().Name, "PC", DbObject.AuthorityType.DEL, false);
      }
      if (m_authViews[1])
      {
        m_authDel[1] = GVar.Auth.GetValue(this.GetType().Name, "DB", DbObject.AuthorityType.DEL, false);
      }

      // Selecting a node raises treeView1_SelectedItemChanged, which loads the first page; when
      // the first node has children, its first child is selected instead.
      TreeViewItem tvi = treeView1.Items[0] as TreeViewItem;
      if (tvi != null)
      {
        if (tvi.HasItems) tvi = tvi.Items[0] as TreeViewItem;
        tvi.IsSelected = true;
      }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // A save sets DialogResult to true, so a close after saving skips the prompt; answering No
      // cancels the close.
      if (this.DialogResult != true && this.IsChangedInAllControls() == true)
      {
        if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인") == MessageBoxResult.No)
          e.Cancel = true;
      }
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      // Each scope is checked in full before any of its panels saves, so an invalid panel stops
      // that scope's save; PC panels are already saved if a DB panel then fails.
      for (int _tabIndex = 0; _tabIndex < m_prefPanels.GetLength(0); _tabIndex++)
      {
        foreach (Control _panelCtl in m_prefPanels[_tabIndex])
        {
          if (_panelCtl is IPreferences == false)
            continue;

          if (((IPreferences)_panelCtl).IsValid() == false)
            return;
        }

        foreach (Control _panelCtl in m_prefPanels[_tabIndex])
        {
          if (_panelCtl is IPreferences == false)
            continue;

          ((IPreferences)_panelCtl).Save();
        }
      }

      FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC);

      // Setting DialogResult closes a window shown with ShowDialog.
      this.DialogResult = true;
    }

    /// <summary>
    /// 등록된 모든 설정 패널의 설정변경내역 유무
    /// </summary>
    private bool IsChangedInAllControls()
    {
      // Covers every panel visited in either scope, not only the visible ones; the first changed
      // panel ends the search.
      foreach (Control _panelCtl in m_prefPanels[0])
      {
        if (_panelCtl is IPreferences == false)
          continue;

        if (((IPreferences)_panelCtl).IsChanged() == true)
          return true;
      }
      foreach (Control _panelCtl in m_prefPanels[1])
      {
        if (_panelCtl is IPreferences == false)
          continue;

        if (((IPreferences)_panelCtl).IsChanged() == true)
          return true;
      }

      return false;
    }

    private void LoadPrefPanel(int _tabIndex, Control ctl)
    {
      // Only controls implementing IPreferences load settings; _tabIndex is not used here.
      if ((ctl as IPreferences) == null)
        return;

      ((IPreferences)ctl).LoadSettings();
    }

    private void textBox_TextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void checkBox_Click(object sender, RoutedEventArgs e)
    {
    }

    private void TvAfterSelect(int _tabIndex, Control _newPanel)
    {
      // The candidate was already appended to m_prefPanels by the caller, so GetIndexOf looks only
      // at the earlier entries.
      int _index = GetIndexOf(_tabIndex, _newPanel);

      if (_index == -1)
      {
        LoadPrefPanel(_tabIndex, _newPanel);

        m_panel[_tabIndex].Children.Add(_newPanel);
      }
      else
      {
        // A page already visited drops the new instance and shows the stored one, which keeps its
        // unsaved edits. Example: list [A, B], select A again, list becomes [A, B, A2], index 0 is
        // found, A2 is removed and A is shown.
        m_prefPanels[_tabIndex].RemoveAt(m_prefPanels[_tabIndex].Count - 1);

        _newPanel = m_prefPanels[_tabIndex][_index];
        _newPanel.Visibility = Visibility.Visible;
      }

      m_activePanel[_tabIndex] = _newPanel;
    }

    // 조회중인 type 유무
    private int GetIndexOf(int _tabIndex, Control ctl)
    {
      // The bound Count - 1 skips the last entry, which is the candidate being compared.
      for (int i = 0; i < m_prefPanels[_tabIndex].Count - 1; i++)
      {
        if (m_prefPanels[_tabIndex][i].GetType().Name == ctl.GetType().Name)
          return i;
      }

      return -1;
    }

    private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      Control[] _newPanel = new Control[2]{ null, null };
      TreeViewItem tvi = e.NewValue as TreeViewItem;

      // Each node name yields a panel only for the scopes the user may view; node names without a
      // case leave both entries null.
      switch (tvi.Name)
      {
        case "시작종료":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_01_PC(GVar.ConfigPC);
          break;

        case "소수점":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_02_DB(GVar.ConfigDB);
          break;

        case "특별단가":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_03_PC(GVar.ConfigPC);
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_03_DB(GVar.ConfigDB);
          break;

        case "할인":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_06_PC(GVar.ConfigPC);
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_06_DB(GVar.ConfigDB);
          break;

        case "원가이익률":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_04_DB(GVar.ConfigDB);
          break;

        case "재고":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_05_DB(GVar.ConfigDB);
          break;

        case "부가세":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_07_DB(GVar.ConfigDB);
          break;

        case "추가옵션":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_08_DB(GVar.ConfigDB);
          break;

        case "상품설정":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_09_PC(GVar.ConfigPC);
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_09_DB(GVar.ConfigDB);
          break;

        case "다중단가":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_10_DB(GVar.ConfigDB);
          break;

        case "전표":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_11_DB(GVar.ConfigDB);
          break;

        case "박스설정":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_12_PC(GVar.ConfigPC);
          break;

        case "기능제한":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_13_DB(GVar.ConfigDB);
          break;

        case "인쇄설정":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_15_PC(GVar.ConfigPC);
          break;

        case "온라인수발주":
          if (m_authViews[1])
            _newPanel[1] = new PrefPanel_14_DB(GVar.ConfigDB);
          break;

        case "행사단가":
          if (m_authViews[0])
            _newPanel[0] = new PrefPanel_16_PC(GVar.ConfigPC);
          break;
      }

      // If no panel was built for either scope, every shown page is collapsed and both placeholder
      // labels appear.
      if (_newPanel[0] == null && _newPanel[1] == null)
      {
        for (int i = 0; i < 2; i++)
        {
          if (m_activePanel[i] != null)
          {
            m_activePanel[i].Visibility = Visibility.Collapsed;
          }

          m_lblEmpty[i].Visibility = Visibility.Visible;
        }

        return;
      }

      for (int i = 0; i < 2; i++)
      {
        if (m_activePanel[i] != null)
          m_activePanel[i].Visibility = Visibility.Collapsed;

        if (_newPanel[i] != null)
        {
          m_lblEmpty[i].Visibility = Visibility.Collapsed;

          // Without the input right the whole panel is disabled, so it can be viewed but not
          // edited.
          if (m_authInputs[i] == false)
            _newPanel[i].IsEnabled = false;

          m_prefPanels[i].Add(_newPanel[i]);
          TvAfterSelect(i, _newPanel[i]);
        }
        else
        {
          m_lblEmpty[i].Visibility = Visibility.Visible;
        }
      }
    }

    private void btnOptionsClear_Click(object sender, RoutedEventArgs e)
    {
      // The clear window opens if at least one scope has the delete right; it is modal and gets
      // this window's owner.
      if (!m_authDel[0] && !m_authDel[1])
      {
        MsgBox.ShowInformation("삭제권한 설정으로 인해 [직원ID별/공통 설정]을 초기화 할 수 없습니다.");
        return;
      }

      OptionsClearWindow win = new OptionsClearWindow();
      win.Owner = this.Owner;
      win.ShowDialog();
    }
  }
}
