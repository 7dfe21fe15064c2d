/*
 * Preference panel for one function-limit option, whether trade stop is allowed, held in
 * Options.OptAllowTStop and saved as "1" or "0" under 기능제한_거래중지. IsChanged compares the check box
 * with Options. Save updates Options only when SetValue reports success, so a failed write still
 * shows as changed.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 기능제한 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_13_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_13_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			return true;
		}

		public bool IsChanged()
		{
			return chkAllowTStop.IsChecked != m_configDB.OptAllowTStop;
		}

		public void Save()
		{
			// 기능제한_거래중지 (1 : 허용)
			if (chkAllowTStop.IsChecked != m_configDB.OptAllowTStop) {
				if (m_configDB.SetValue("기능제한_거래중지", chkAllowTStop.IsChecked == true ? "1" : "0")) {
					m_configDB.OptAllowTStop = chkAllowTStop.IsChecked == true;
				}
			}
		}

		public void LoadSettings()
		{
			chkAllowTStop.IsChecked = m_configDB.OptAllowTStop;
		}

		#endregion
	}
}
