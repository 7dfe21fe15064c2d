/*
 * Shows one PC-level checkbox for skipping the special-discount message, stored through the config
 * manager under a single key. LoadSettings reads the value and copies it into the checkbox Tag as
 * the baseline. IsChanged and Save compare the checkbox with that Tag, so LoadSettings has to run
 * before either of them.
 */
using System.Windows;
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 시스템설정 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_06_PC : UserControl, IPreferences
	{
		private MjLib.IConfigManager m_configFile;

		public PrefPanel_06_PC(MjLib.IConfigManager _configFile)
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
			// 특별할인 메시지 SKIP
			if ((bool)chkSpDcMsgSkip.Tag != chkSpDcMsgSkip.IsChecked) {
				return true;
			}

			return false;
		}

		public void Save()
		{
			// 특별할인 메시지 SKIP
			if ((bool)chkSpDcMsgSkip.Tag != chkSpDcMsgSkip.IsChecked) {
				m_configFile.SetValue("특별할인MSGSKIP", chkSpDcMsgSkip.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 특별할인 메시지 SKIP
			chkSpDcMsgSkip.IsChecked = (m_configFile.GetValue("특별할인MSGSKIP", "False") == "True");
			chkSpDcMsgSkip.Tag = chkSpDcMsgSkip.IsChecked;
		}

		#endregion

	}
}
