/*
 * An options dialog edits tab-stop settings for the account book form: two check boxes and a
 * per-column grid. All of them are loaded and saved through an OptionWindowHelper built on the
 * config passed in. Loaded runs the shared setup, builds the tab-stop table and loads the current
 * values. IsChanged compares each check box with the value held in its Tag and checks whether the
 * table's first row was modified. Saving, by button or F2, needs a change and then closes with
 * DialogResult true. Closing without saving asks for confirmation when there are changes.
 */
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using J3Main.BaseClasses;
using MjLib;
using MjWpfControls;
using MjWpfForms;

using DevExpress;
using DevExpress.Xpf;
using DevExpress.Xpf.Grid;

namespace J3Main
{
    /// <summary>
    /// 장부 저장 옵션 창
    /// </summary>
    public partial class AcntBookSaveOptionWindow : Window
    {
        /// <summary>
        /// Reads and writes the same config the caller passed in as m_cfgForm.
        /// </summary>
        private OptionWindowHelper m_helper;
        private IConfigManager m_cfgForm;

        //--------------------------------------------------------------------------
        //  탭 순서
        //--------------------------------------------------------------------------
        private DataTable m_dtTableTabStop;

        public AcntBookSaveOptionWindow(IConfigManager _cfgForm)
        {
            InitializeComponent();

            m_helper = new OptionWindowHelper(_cfgForm);
            m_cfgForm = _cfgForm;
        }

        #region 양식 이벤트 핸들러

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
            // After a successful save DialogResult is true, so no prompt appears. Answering No
            // keeps the window open and skips the shared closing step.
            if (DialogResult != true && IsChanged())
            {
                if (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE) == MessageBoxResult.No)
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

                    // Only a bare F2 triggers a save.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        btnSave.PerformClick();

                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region 컨트롤 이벤트 핸들러

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // With nothing changed, only a notice is shown and the dialog stays open.
            if (!IsChanged())
            {
                MsgBox.ShowInformation("수정된 내용이 없습니다.");
                return;
            }

            if (!SaveSettings())
                return;
                


            // Shown over the owner because this window closes right after.
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);

            DialogResult = true;
        }

        #endregion


        #region Private 함수

        private bool InitControls()
        {
            // The table must exist before the helper adds columns. IsChanged later reads Rows[0],
            // so loading has to leave at least one row.
            m_dtTableTabStop = new DataTable();

            m_helper.InitColumnTabStop(dataGrid1, m_dtTableTabStop);

            LoadSettings();

            return true;
        }

        private void LoadSettings()
        {
            // 전표일자란에서 포커스가 이동
            m_helper.LoadSettingCheckBox(chkTabStop_Dealdate, "TabStop_전표일자", false);

            // 전표외 비고란에서 포커스 이동
            m_helper.LoadSettingCheckBox(chkTabStop_Bigo, "TabStop_전표비고", false);

            // 전표상세 그리드
            m_helper.LoadSettingColumnTabStop(dataGrid1, m_dtTableTabStop, "MainGrid_TabStop", "slip_type;account_name;co_name;brief_cont;dr_amt;cr_amt");
        }

        private bool IsChanged()
        {
            bool bCurChecked;

            // 전표일자란에서 포커스가 이동
            bCurChecked = (bool)chkTabStop_Dealdate.Tag;
            // IsChecked is a nullable bool, so an indeterminate box counts as changed.
            if (bCurChecked != chkTabStop_Dealdate.IsChecked)
                return true;

            // 전표외 비고란에서 포커스 이동
            bCurChecked = (bool)chkTabStop_Bigo.Tag;
            if (bCurChecked != chkTabStop_Bigo.IsChecked)
                return true;

            // 상세 그리드
            if (m_dtTableTabStop.Rows[0].RowState == DataRowState.Modified)
                return true;

            return false;
        }

        private bool IsValid()
        {
            

            // Has no checks and always returns true, so saving always proceeds.
            return true;
        }

        private bool SaveSettings()
        {
            if (!IsValid())
                return false;


            // 전표일자란에서 포커스가 이동
            m_helper.SaveSettingCheckBox(chkTabStop_Dealdate, "TabStop_전표일자");

            // 전표외 비고란에서 포커스 이동
            m_helper.SaveSettingCheckBox(chkTabStop_Bigo, "TabStop_전표비고");

            // 상세 그리드
            m_helper.SaveSettingColumnTabStop(m_dtTableTabStop, "MainGrid_TabStop");

            return true;
        }
        #endregion

        
    }

 }
