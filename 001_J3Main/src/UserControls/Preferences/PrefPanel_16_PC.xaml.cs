/*
 * Preference panel for the per-PC flag that skips the event-price message, saved in the config
 * file under 행사단가MSGSKIP as the text of the check state. LoadSettings keeps the loaded state in
 * the check box's Tag, which IsChanged and Save compare against, so it must be called before them.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 행사단가 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_16_PC : UserControl, IPreferences
	{
		private MjLib.IConfigManager m_configFile;

		public PrefPanel_16_PC(MjLib.IConfigManager _configFile)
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
			// 행사단가 메시지 SKIP
			if ((bool)chkEventPriceMsgSkip.Tag != chkEventPriceMsgSkip.IsChecked) {
				return true;
			}

			return false;
		}

		public void Save()
		{
			// 행사단가 메시지 SKIP
			if ((bool)chkEventPriceMsgSkip.Tag != chkEventPriceMsgSkip.IsChecked) {
				m_configFile.SetValue("행사단가MSGSKIP", chkEventPriceMsgSkip.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 행사단가 메시지 SKIP
			chkEventPriceMsgSkip.IsChecked = (m_configFile.GetValue("행사단가MSGSKIP", "False") == "True");
			chkEventPriceMsgSkip.Tag = chkEventPriceMsgSkip.IsChecked;
		}

		#endregion
	}
}
