/*
 * Preference panel for two per-PC flags, box use and bowl use, kept in the config file as the
 * strings "True" or "False". LoadSettings records each loaded state in its check box's Tag.
 * IsChanged and Save compare the current state with that Tag, so only flags the user changed are
 * written, and LoadSettings must run before either of them.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 박스설정 설정 UserControl (GVar.IsBoxUse / GVar.IsBowlUse 가 읽는 값)
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_12_PC : UserControl, IPreferences
	{
		private MjLib.IConfigManager m_configFile;

		public PrefPanel_12_PC(MjLib.IConfigManager _configFile)
		{
			InitializeComponent();
			m_configFile = _configFile;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			return true;
		}

		public bool IsChanged()
		{
			// 박스관리여부/볼관리여부
			if ((bool)chkBoxUse.Tag != chkBoxUse.IsChecked) {
				return true;
			}
			if ((bool)chkBowlUse.Tag != chkBowlUse.IsChecked) {
				return true;
			}
			return false;
		}

		public void Save()
		{
			// 박스관리여부/볼관리여부
			if ((bool)chkBoxUse.Tag != chkBoxUse.IsChecked) {
				m_configFile.SetValue("박스관리여부", chkBoxUse.IsChecked.ToString());
			}
			if ((bool)chkBowlUse.Tag != chkBowlUse.IsChecked) {
				m_configFile.SetValue("볼관리여부", chkBowlUse.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 박스관리여부/볼관리여부
			chkBoxUse.IsChecked = (m_configFile.GetValue("박스관리여부", "False") == "True");
			chkBoxUse.Tag = chkBoxUse.IsChecked;
			chkBowlUse.IsChecked = (m_configFile.GetValue("볼관리여부", "False") == "True");
			chkBowlUse.Tag = chkBowlUse.IsChecked;
		}

		#endregion
	}
}
