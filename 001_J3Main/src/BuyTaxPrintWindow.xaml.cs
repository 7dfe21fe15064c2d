/*
 * A modal dialog that collects a write date and remarks and hands a confirm signal back to whoever
 * opened it. On load it restores per-user window settings, caps the remarks length and defaults
 * the date to today. After rendering it closes itself if the user lacks input authority on
 * "BuyTaxManageUC". Pressing Save, or a bare F2, sets M_iResult to 1 and a true DialogResult for
 * the caller to read.
 */
using MjLib;
using MjLib.DB;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace J3Main
{
  public partial class BuyTaxPrintWindow : Window
  {
    /// <summary>
    /// Reset to 0 on load and set to 1 only by btnSave_Click, so any other way of closing leaves 0.
    /// </summary>
    public int M_iResult { get; set; }

    private DbObject.SaleTaxTable m_dbObject;
    private IConfigManager m_cfgForm;

    public BuyTaxPrintWindow()
    {
      InitializeComponent();

      m_dbObject = new DbObject.SaleTaxTable(GVar.Db);
      // Keyed by the runtime class name, so the same settings are read on load and written back in
      // Window_Closing.
      m_cfgForm = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      M_iResult = 0;
      // If the shared load step reports failure, the window closes before any field is
      // initialized.
      if (!GMod.WindowLoadedCommon(this, m_cfgForm))
      {
        Close();
        return;
      }

      Set_MaxLength();

      dtpWriteDate.DateTime = DateTime.Today;

    }
    private void InitMember()
    {
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      GMod.WindowClosingCommon(this, m_cfgForm);
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.F2:
          // Only a bare F2 triggers save; Ctrl+F2 and other combinations pass through unhandled.
          if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
          {
            ControlsUtil.PerformClick(btnSave);
            e.Handled = true;
          }
          break;
      }
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
      //권한정보 확인해서 저장 할수 없으면 창을 닫음.
      if (!GVar.Auth.CheckAuth("BuyTaxManageUC", DbObject.AuthorityType.INPUT, false, true, true))
      {
        Close();
      }
    }

    #region Button Event handlers
    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      M_iResult = 1;
      // M_iResult is assigned first so it is already 1 when setting DialogResult closes the modal
      // window.
      DialogResult = true;
    }
    #endregion

    private void Set_MaxLength()
    {
      //로컬 DB 테이블 비고(260), 조회창 비고(100), 현재창 비고(100), 500건 삭제에서 사용하는 localDbRemarks(100) 동일하게 처리
      txtRemarks.MaxLength = 100;
    }

    private void rdoBillType_Charge_Click(object sender, RoutedEventArgs e)
    {

    }

    private void rdoBillType_Receipt_Click(object sender, RoutedEventArgs e)
    {

    }
  }
}
