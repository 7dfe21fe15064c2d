/*
 * Copies one authority group's settings onto another after the user picks both groups and
 * confirms. Both combos list the same groups above code 2. The copy itself is done by
 * AuthorityUserGroupTable.CopyAuthoritySet, and only a successful copy closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MjLib;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 권한 복사 : 원본 권한그룹의 권한설정을 대상 권한그룹에 그대로 복사한다. 복사했으면 DialogResult 가 true 이다.
    /// </summary>
    public partial class AuthorityUserGroupCopyWindow : Window
    {
        private IConfigManager m_cfgForm;

        public AuthorityUserGroupCopyWindow()
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                Close();
                return;
            }

            // 권한이 저장되는 그룹만 (권한설정처럼 일반사용자 이상 : 0~2 는 관리자 그룹)
            FillComboBoxUtil.Fill(cmbFromGroup, AuthorityUserGroupTable.GetFillComboBoxData("code > 2"), FillComboBoxUtil.TopItemType.NONE);
            FillComboBoxUtil.Fill(cmbToGroup, AuthorityUserGroupTable.GetFillComboBoxData("code > 2"), FillComboBoxUtil.TopItemType.NONE);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // With either group unselected, the click does nothing and shows no message.
            if (cmbFromGroup.SelectedValue == null || cmbToGroup.SelectedValue == null)
                return;

            int fromGroup = Convert.ToInt32(cmbFromGroup.SelectedValue);
            int toGroup = Convert.ToInt32(cmbToGroup.SelectedValue);
            // Copying a group onto itself is refused before any prompt.
            if (fromGroup == toGroup)
            {
                MsgBox.ShowInformation("원본과 대상 권한그룹이 같습니다.", "");
                return;
            }

            if (MsgBox.ShowYesNo(string.Format("[{0}]의 권한을 [{1}]에 복사하시겠습니까?\n※ [{1}]의 기존 권한은 지워집니다.",
                cmbFromGroup.Text, cmbToGroup.Text), "권한 복사", false) == MessageBoxResult.No)
                return;

            // On failure the window stays open, so the user can pick again and retry.
            if (!AuthorityUserGroupTable.CopyAuthoritySet(GVar.Db, fromGroup, toGroup))
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);
            DialogResult = true;
        }
    }
}
