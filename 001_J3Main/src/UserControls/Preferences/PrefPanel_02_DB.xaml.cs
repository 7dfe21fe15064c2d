/*
 * Preference panel for the decimal places of quantity, unit price and amount, backed by the shared
 * Options object. LoadSettings fills each of the three combo boxes with one entry per digit count
 * from DECI_0 through DECI_4, then selects the index equal to the stored option. The selected
 * index therefore doubles as the digit count. IsChanged compares each index with Options, and Save
 * writes only the values that differ.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 소수점 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_02_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_02_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			// -1 : 저장된 값이 0~4 밖이라 고르지 못한 항목 (그대로 저장하면 "-1" 이 된다)
			if (cmbQtyDecNum.SelectedIndex == -1 || cmbPriceDecNum.SelectedIndex == -1 || cmbAmtDecNum.SelectedIndex == -1) {
				System.Windows.MessageBox.Show("[소수점 자리수] 설정이 잘못되었습니다.");
				return false;
			}
			return true;
		}

		public bool IsChanged()
		{
			// 수량/단가/금액 소수점수
			return cmbQtyDecNum.SelectedIndex != m_configDB.OptQtyDecNum
				|| cmbPriceDecNum.SelectedIndex != m_configDB.OptPriceDecNum
				|| cmbAmtDecNum.SelectedIndex != m_configDB.OptAmtDecNum;
		}

		public void Save()
		{
			// 항목 번호가 곧 자리수(0~4)이다. 저장에 성공한 값만 메모리에 반영한다.
			if (cmbQtyDecNum.SelectedIndex != m_configDB.OptQtyDecNum) {
				// If SetValue returns false, the option keeps its old value, so IsChanged still
				// reports a change afterwards.
				if (m_configDB.SetValue("수량소수점수", cmbQtyDecNum.SelectedIndex.ToString())) {
					m_configDB.OptQtyDecNum = cmbQtyDecNum.SelectedIndex;
				}
			}
			if (cmbPriceDecNum.SelectedIndex != m_configDB.OptPriceDecNum) {
				if (m_configDB.SetValue("단가소수점수", cmbPriceDecNum.SelectedIndex.ToString())) {
					m_configDB.OptPriceDecNum = cmbPriceDecNum.SelectedIndex;
				}
			}
			if (cmbAmtDecNum.SelectedIndex != m_configDB.OptAmtDecNum) {
				if (m_configDB.SetValue("금액소수점수", cmbAmtDecNum.SelectedIndex.ToString())) {
					m_configDB.OptAmtDecNum = cmbAmtDecNum.SelectedIndex;
				}
			}
		}

		public void LoadSettings()
		{
			// The same loop fills all three boxes, so entry i means i decimal places in each. For
			// example, a stored OptPriceDecNum of 2 selects the entry "2".
			foreach (ComboBox cmb in new ComboBox[] { cmbQtyDecNum, cmbPriceDecNum, cmbAmtDecNum }) {
				for (int i = (int)ConfigDB.OptionAmountDecNum.DECI_0; i <= (int)ConfigDB.OptionAmountDecNum.DECI_4; i++) {
					cmb.Items.Add(i.ToString());
				}
			}
			cmbQtyDecNum.SelectedIndex = m_configDB.OptQtyDecNum;
			cmbPriceDecNum.SelectedIndex = m_configDB.OptPriceDecNum;
			cmbAmtDecNum.SelectedIndex = m_configDB.OptAmtDecNum;
		}

		#endregion
	}
}
