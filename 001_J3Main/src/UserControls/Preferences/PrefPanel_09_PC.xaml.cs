/*
 * Holds two PC-level order-sending options, for a customer's previous-transaction and
 * older-transaction products, stored in the config file. The older-transaction box can be used
 * only while the previous-transaction box is checked, and both LoadSettings and the click handler
 * apply that rule. Each box's Tag keeps the loaded value as the baseline for IsChanged and Save.
 */
using System.Windows;
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 주문전송설정 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_09_PC : UserControl, IPreferences
	{
		private MjLib.IConfigManager m_configFile;

		public PrefPanel_09_PC(MjLib.IConfigManager _configFile)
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
			// 거래처직전거래여부/거래처예전거래여부
			if ((bool)chkPreProduct.Tag != chkPreProduct.IsChecked) {
				return true;
			}
			if ((bool)chkAgoProduct.Tag != chkAgoProduct.IsChecked) {
				return true;
			}
			return false;
		}

		public void Save()
		{
			// 거래처직전거래여부/거래처예전거래여부
			if ((bool)chkPreProduct.Tag != chkPreProduct.IsChecked) {
				m_configFile.SetValue("거래처직전거래상품", chkPreProduct.IsChecked.ToString());
			}
			if ((bool)chkAgoProduct.Tag != chkAgoProduct.IsChecked) {
				m_configFile.SetValue("거래처예전거래상품", chkAgoProduct.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 거래처직전거래여부
			chkPreProduct.IsChecked = (m_configFile.GetValue("거래처직전거래상품", "False") == "True");
			chkPreProduct.Tag = chkPreProduct.IsChecked;
			chkAgoProduct.IsChecked = (m_configFile.GetValue("거래처예전거래상품", "False") == "True");
			chkAgoProduct.Tag = chkAgoProduct.IsChecked;
			// Disabling does not clear chkAgoProduct, so its value is still compared and saved
			// while it is greyed out.
			chkAgoProduct.IsEnabled = (bool)chkPreProduct.IsChecked;
		}

		#endregion

		private void chkPreProduct_Click(object sender, RoutedEventArgs e)
		{
			chkAgoProduct.IsEnabled = (bool)chkPreProduct.IsChecked;
		}
	}
}
