/*
 * Settings dialog for the slip entry screen in sale or buy mode, reading and writing options
 * through OptionWindowHelper on the form config passed in. LoadSettings fills the checkboxes and a
 * one-row tab-stop table for the grid columns, and IsChanged compares each checkbox with its Tag
 * and checks that row's state. Saving happens only when something changed, and closing unsaved
 * changes asks for confirmation.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfForms;
using MjWpfControls;
using J3Main.BaseClasses;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleSaveOptionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleSaveOptionWindow : Window
    {
        private OptionWindowHelper m_helper;
        private IConfigManager m_cfgForm;
        private BizMode m_bizMode;

        private DataTable m_dtTableTabStop;



        public SaleSaveOptionWindow(IConfigManager _cfgForm, BizMode _bizMode)
        {
            InitializeComponent();
            m_helper = new OptionWindowHelper(_cfgForm);
            m_cfgForm = _cfgForm;
            m_bizMode = _bizMode;

            switch (m_bizMode)
            {
                // Buy mode hides the profit option and changes the title; any mode other than buy
                // or sale shows a message but still builds the window.
                case BizMode.BUY: chkShowProfit.Visibility = Visibility.Hidden; this.Title = "매입전표등록 환경설정"; ; break;
                case BizMode.SALE: break;
                default: MessageBox.Show("[개발자] 거래구분 인수가 잘못되었습니다."); break;
            }
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (false == GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            InitControls();
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The prompt is skipped after a successful save because DialogResult is already true
            // then.
            if (DialogResult != true && IsChanged() == true)
            {
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "") == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            GMod.WindowClosingCommon(this, m_cfgForm);
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) break;

                    ControlsUtil.PerformClick(this.btnSave);

                    e.Handled = true;
                    break;
            }
        }


        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (false == IsChanged())
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.", "");
                return;
            }

            if (false == SaveSettings()) return;

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);
            // Setting DialogResult closes the modal window, and Closing then sees true and skips
            // the unsaved prompt.
            DialogResult = true;
        }



        private bool InitControls()
        {
            // Columns for the project and box features are hidden when those features are off.
            dataGrid1.SetColumnHidden("const_name", false == GVar.ConfigDB.AddonProjectManage);
            dataGrid1.SetColumnHidden("box_qty", GVar.IsBoxUse == false);
            dataGrid1.SetColumnHidden("pce_qty", GVar.IsBoxUse == false);

            m_dtTableTabStop = new DataTable();
            m_helper.InitColumnTabStop(dataGrid1, m_dtTableTabStop);

            this.LoadSettings();
            return true;
        }


        private void LoadSettings()
        {
            m_helper.LoadSettingCheckBox(this.chkTabStop_Dealdate, "TabStop_거래일자");
            m_helper.LoadSettingCheckBox(this.chkTabStop_Bigo, "TabStop_전표비고");
            m_helper.LoadSettingCheckBox(this.chkTabStop_VatType, "TabStop_세액구분");
            // The last argument lists grid columns separated by semicolons.
            m_helper.LoadSettingColumnTabStop(dataGrid1, m_dtTableTabStop, "MainGrid_TabStop", "pname;qty;price");
            m_helper.LoadSettingCheckBox(this.chkShowStock, "재고표시", true);
            m_helper.LoadSettingCheckBox(this.chkShowProfit, "전표이익률표시");
        }


        private bool IsChanged()
        {
            // Each checkbox Tag must hold a bool by now or the cast throws. The tab-stop table
            // needs at least one row, since its first row's state marks grid tab-stop edits.
            if ((bool)this.chkTabStop_Dealdate.Tag != this.chkTabStop_Dealdate.IsChecked) return true;
            if ((bool)this.chkTabStop_Bigo.Tag != this.chkTabStop_Bigo.IsChecked) return true;
            if ((bool)this.chkTabStop_VatType.Tag != this.chkTabStop_VatType.IsChecked) return true;
            if (this.m_dtTableTabStop.Rows[0].RowState == DataRowState.Modified) return true;
            if ((bool)this.chkShowStock.Tag != this.chkShowStock.IsChecked) return true;
            if ((bool)this.chkShowProfit.Tag != this.chkShowProfit.IsChecked) return true;

            return false;
        }


        /// <summary>
        /// Every input is currently accepted, so SaveSettings never stops here.
        /// </summary>
        private bool IsValid()
        {

            return true;
        }


        private bool SaveSettings()
        {
            if (false == IsValid()) return false;

            // Each key must match the one used in LoadSettings so that saved values are read back
            // into the same control.
            m_helper.SaveSettingCheckBox(this.chkTabStop_Dealdate, "TabStop_거래일자");
            m_helper.SaveSettingCheckBox(this.chkTabStop_Bigo, "TabStop_전표비고");
            m_helper.SaveSettingCheckBox(this.chkTabStop_VatType, "TabStop_세액구분");
            m_helper.SaveSettingColumnTabStop(m_dtTableTabStop, "MainGrid_TabStop");
            m_helper.SaveSettingCheckBox(this.chkShowStock, "재고표시");
            m_helper.SaveSettingCheckBox(this.chkShowProfit, "전표이익률표시");

            return true;
        }
    }
}
