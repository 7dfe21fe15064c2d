/*
 * Deletes the logged-in user's saved form settings, grid settings, or both from the database.
 * After confirmation it closes the owning main window so the program exits. Each checkbox is
 * checked against a delete right on the options window when clicked and is unchecked when the
 * right is missing. F2 runs the same action as the clear button.
 */
using System.Windows;
using System.Windows.Input;

using MjLib;
using MjLib.DB;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// Interaction logic for OptionsClearWindow.xaml
    /// </summary>
    public partial class OptionsClearWindow : Window
    {
        #region Class variables
        private IConfigManager m_cfgForm;
        #endregion


        public OptionsClearWindow()
        {
            InitializeComponent();
            m_cfgForm = GMod.GetUserConfig(this.GetType().Name); //폼의 이름으로 설정화일을 오픈함.
        }


        #region Events
        /// <summary>
        /// The common load step runs before InitControls; if it fails, the window closes without
        /// running InitControls.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            if (!InitControls())
                Close();
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }


        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnClear);
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion


        #region Init Functions
        private bool InitControls()
        {
            return true;
        }
        #endregion


        #region Other functions
        /// <summary>
        /// Requires at least one of the two checkboxes and a Yes answer before deleting. The
        /// deletes then run in a fixed order, user config first and grid config second.
        /// </summary>
        private void ClearOptions()
        {
            string s = "";
            int total;

            if ((!chkUserConfig.IsChecked ?? false) &&
                (!chkGridConfig.IsChecked ?? false))
            {
                MsgBox.ShowError("초기화를 적용할 항목이 없습니다.", "");
                return;
            }

            s = "정말 초기화를 진행하시겠습니까?" +
                "\n\n" +

                "진행 후 설정들은 다시 되돌릴 수 없습니다." +
                "\n" + "올바른 설정을 위해 프로그램이 강제 종료됩니다.";
            if (MsgBox.ShowYesNo(this, s, "환경설정 초기화") == MessageBoxResult.No) return;
            this.Cursor = Cursors.Wait;

            //clear process colculation
            total = 2;
            // The maximum is always 2. With both boxes checked the bar goes 0, 1, 2; with one
            // checked it stops at 1 before being reset to 0.
            UpdateProgressUtil.SetMaximum(m_totalProgressBar, total);
            UpdateProgressUtil.SetValue(m_totalProgressBar, 0);

            if (chkUserConfig.IsChecked ?? false)
            {
                // Only rows for the logged-in user's code are removed.
                GVar.Db.ExecuteNonQuery("DELETE FROM user_config WHERE user_code = " + GVar.LoginUser.UserCode);
                UpdateProgressUtil.SetValue(m_totalProgressBar, (int)this.m_totalProgressBar.Value + 1);
            }

            if (chkGridConfig.IsChecked ?? false)
            {
                GVar.Db.ExecuteNonQuery("DELETE FROM user_grid_config WHERE user_code = " + GVar.LoginUser.UserCode);
                UpdateProgressUtil.SetValue(m_totalProgressBar, (int)this.m_totalProgressBar.Value + 1);
            }

            this.Cursor = Cursors.Arrow;
            MsgBox.ShowInformation("삭제가 완료되었습니다.", "");
            UpdateProgressUtil.SetValue(m_totalProgressBar, 0);

            ((MainWindow)Owner).m_isForceExit = true;
            ((MainWindow)Owner).DoWindowClosing();
            ((MainWindow)Owner).Close();

            this.Close();
        }
        #endregion


        #region Control events
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearOptions();
        }


        /// <summary>
        /// Without the delete right under "PC", the click is undone by unchecking the box.
        /// </summary>
        private void chkUserConfig_Click(object sender, RoutedEventArgs e)
        {
            if(!GVar.Auth.CheckAuth("OptionsWindow", "PC", AuthorityType.DEL))
            {
                this.chkUserConfig.IsChecked = false;
                return;
            }
        }

        /// <summary>
        /// Same check as chkUserConfig_Click, using the "DB" right for the grid settings.
        /// </summary>
        private void chkGridConfig_Click(object sender, RoutedEventArgs e)
        {
            if(!GVar.Auth.CheckAuth("OptionsWindow", "DB", AuthorityType.DEL))
            {
                this.chkGridConfig.IsChecked = false;
                return;
            }
        }
        #endregion
    }
}
