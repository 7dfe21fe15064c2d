/*
 * Preference panel for stock alerts, where two check boxes form a bit mask stored in
 * Options.OptStockAlert. LoadSettings reads bit 1 into the first box and bit 2 into the second.
 * GetStockAlert rebuilds the value from the boxes, and IsChanged and Save compare that rebuilt
 * mask with Options.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 재고 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_05_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_05_DB(Options _configDB)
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
			return GetStockAlert() != m_configDB.OptStockAlert;
		}

		public void Save()
		{
			// 적정재고부족알림 : 1 적정재고, 2 재고부족, 3 둘 다 (StockAlertWindow 와 같은 값)
			int value = GetStockAlert();
			if (value != m_configDB.OptStockAlert) {
				if (m_configDB.SetValue("적정재고부족알림", value.ToString())) {
					m_configDB.OptStockAlert = value;
				}
			}
		}

		public void LoadSettings()
		{
			chkStockAlert1.IsChecked = (m_configDB.OptStockAlert & 1) != 0;
			chkStockAlert2.IsChecked = (m_configDB.OptStockAlert & 2) != 0;
		}

		#endregion

		private int GetStockAlert()
		{
			// Example: both boxes checked give 1 + 2 = 3, only the second gives 2, and none gives
			// 0.
			return (chkStockAlert1.IsChecked == true ? 1 : 0) + (chkStockAlert2.IsChecked == true ? 2 : 0);
		}
	}
}
