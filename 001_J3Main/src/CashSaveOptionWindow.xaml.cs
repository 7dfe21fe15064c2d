/*
 * Lets the user edit cash-book entry options: grid column tab stops and two sales-inclusion
 * settings, all stored in the config passed in through OptionWindowHelper. On load it builds the
 * tab-stop table and reads the saved values. F2 or the save button writes them only when something
 * changed. Closing with unsaved changes asks for confirmation.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MjLib;
using DevExpress.Xpf.Grid;
using System.Data;
using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.DbObject;
using MjWpfForms;
using System.ComponentModel;

namespace J3Main
{
    /// <summary>
    /// 출납부입력 설정 대화창
    /// </summary>
    public partial class CashBookSaveOptionWindow : Window
    {
        private OptionWindowHelper m_helper;
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Holds the tab-stop flags edited in dataGrid1; IsChanged reads its first row.
        /// </summary>
        private DataTable m_dtTableTabStop;


        public CashBookSaveOptionWindow(IConfigManager _cfgForm)
        {
            InitializeComponent();
            m_helper = new OptionWindowHelper(_cfgForm);
            m_cfgForm = _cfgForm;           

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            InitControls();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // DialogResult is true only after a successful save, so only an unsaved close with
            // changes prompts. Answering No cancels the close.
            if (DialogResult != true && IsChanged())
            {
                if (MsgBox.ShowYesNo(this, J3Main.Properties.Resources.MSG_NOT_SAVED_CLOSE) == MessageBoxResult.No)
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
                    ControlsUtil.PerformClick(btnSave);
                    e.Handled = true;
                    break;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!IsChanged())
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.");
                return;
            }

            if (!SaveSettings()) return;

            FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            // Setting DialogResult closes the dialog and makes Closing skip the unsaved-changes
            // prompt.
            this.DialogResult = true;

        }

        // 초기화
        private bool InitControls()
        {
            // The table must exist before InitColumnTabStop and LoadSettings fill it, and before
            // IsChanged reads its first row.
            m_dtTableTabStop = new DataTable();

            m_helper.InitColumnTabStop(dataGrid1, m_dtTableTabStop);

            LoadSettings();

            return true;
        }

        // 저장된 설정을 컨트롤에 로딩
        private void LoadSettings()
        {
            // The column list is the default tab-stop order used when nothing has been saved yet.
            m_helper.LoadSettingColumnTabStop(dataGrid1, m_dtTableTabStop, "MainGrid_TabStop",
                "sdate;subname;acntname;detail;outlay;income");


            m_helper.LoadSettingCheckBox(chkSaleInclude, "수금포함", false);
            m_helper.LoadSettingComboBoxIndex(cmbSaleIncludeType, "수금포함방식", "0");
        }

        // 조회조건 변경되었는지 확인
        private bool IsChanged()
        {
            if (m_dtTableTabStop.Rows[0].RowState == DataRowState.Modified) return true;

            // The casts require the load helpers to leave the loaded bool and int in each
            // control's Tag, which serve as the baseline for comparison.
            if ((bool)chkSaleInclude.Tag != chkSaleInclude.IsChecked) return true;

            if ((int)cmbSaleIncludeType.Tag != cmbSaleIncludeType.SelectedIndex) return true;

            return false;
        }

        // 변경사항이 유효한지 확인
        private bool IsValid()
        {
            return true;
        }

        // 변경사항 저장
        private bool SaveSettings()
        {
            if (!IsValid()) return false;

            // Keys match those read in LoadSettings, so saved values come back on the next load.
            m_helper.SaveSettingColumnTabStop(m_dtTableTabStop, "MainGrid_TabStop");
            m_helper.SaveSettingCheckBox(chkSaleInclude, "수금포함");
            m_helper.SaveSettingComboBoxIndex(cmbSaleIncludeType, "수금포함방식");

            return true;
        }

    }
}
