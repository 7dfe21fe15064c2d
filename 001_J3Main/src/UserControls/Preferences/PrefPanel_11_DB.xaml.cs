/*
 * Preference panel for five slip-related on/off options in the shared Options object. They are
 * fixing the user's default store and, separately for buy, buy order, sale and sale order slips,
 * the basic-unit change flag. LoadSettings copies each flag into its check box. IsChanged is true
 * if any box differs from its option, and Save hands each box, its setting name and its option
 * field to SaveFlag.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 전표 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_11_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_11_DB(Options _configDB)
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
			return chkFixUserStore.IsChecked != m_configDB.OptFixUserStore
				|| chkCngBasicUnit_Buy.IsChecked != m_configDB.OptCngBasicUnit_Buy
				|| chkCngBasicUnit_BuyOrd.IsChecked != m_configDB.OptCngBasicUnit_BuyOrd
				|| chkCngBasicUnit_Sale.IsChecked != m_configDB.OptCngBasicUnit_Sale
				|| chkCngBasicUnit_SaleOrd.IsChecked != m_configDB.OptCngBasicUnit_SaleOrd;
		}

		public void Save()
		{
			// 값은 "1"(사용)/"0" 으로 저장한다 (Options.LoadAllOptions 가 1 만 사용으로 읽는다).
			SaveFlag(chkFixUserStore, "사용자기본창고고정", ref m_configDB.OptFixUserStore);
			SaveFlag(chkCngBasicUnit_Buy, "기초단가변경Buy", ref m_configDB.OptCngBasicUnit_Buy);
			SaveFlag(chkCngBasicUnit_BuyOrd, "기초단가변경BuyOrd", ref m_configDB.OptCngBasicUnit_BuyOrd);
			SaveFlag(chkCngBasicUnit_Sale, "기초단가변경Sale", ref m_configDB.OptCngBasicUnit_Sale);
			SaveFlag(chkCngBasicUnit_SaleOrd, "기초단가변경SaleOrd", ref m_configDB.OptCngBasicUnit_SaleOrd);
		}

		public void LoadSettings()
		{
			chkFixUserStore.IsChecked = m_configDB.OptFixUserStore;
			chkCngBasicUnit_Buy.IsChecked = m_configDB.OptCngBasicUnit_Buy;
			chkCngBasicUnit_BuyOrd.IsChecked = m_configDB.OptCngBasicUnit_BuyOrd;
			chkCngBasicUnit_Sale.IsChecked = m_configDB.OptCngBasicUnit_Sale;
			chkCngBasicUnit_SaleOrd.IsChecked = m_configDB.OptCngBasicUnit_SaleOrd;
		}

		#endregion

		/// <summary>
		/// 바뀐 항목만 저장하고, 저장에 성공했을 때만 메모리 값(Options 필드)을 바꾼다.
		/// </summary>
		private void SaveFlag(CheckBox _chk, string _optName, ref bool _optValue)
		{
			// Equal values mean no write. A null IsChecked never equals a bool, so an
			// indeterminate box continues on and is saved as "0".
			if (_chk.IsChecked == _optValue) {
				return;
			}
			if (m_configDB.SetValue(_optName, _chk.IsChecked == true ? "1" : "0")) {
				// The ref parameter writes straight into the Options field, so a failed SetValue
				// leaves the old value and the box still counts as changed.
				_optValue = _chk.IsChecked == true;
			}
		}
	}
}
