/*
 * Preference panel for the per-PC flag that skips the special-price message, stored in the config
 * file under 특별단가MSGSKIP. LoadSettings keeps the loaded state in the check box's Tag, and
 * IsChanged and Save compare against that Tag, so LoadSettings must run first.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 특별단가 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_03_PC : UserControl, IPreferences
	{
		private MjLib.IConfigManager m_configFile;

		public PrefPanel_03_PC(MjLib.IConfigManager _configFile)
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
			// 특별단가 메시지 SKIP
			if ((bool)chkSpPriceMsgSkip.Tag != chkSpPriceMsgSkip.IsChecked) {
				return true;
			}

			return false;
		}

		public void Save()
		{
			// 특별단가 메시지 SKIP
			if ((bool)chkSpPriceMsgSkip.Tag != chkSpPriceMsgSkip.IsChecked) {
				m_configFile.SetValue("특별단가MSGSKIP", chkSpPriceMsgSkip.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 특별단가 메시지 SKIP
			chkSpPriceMsgSkip.IsChecked = (m_configFile.GetValue("특별단가MSGSKIP", "False") == "True");
			chkSpPriceMsgSkip.Tag = chkSpPriceMsgSkip.IsChecked;
		}

		#endregion
	}
}
