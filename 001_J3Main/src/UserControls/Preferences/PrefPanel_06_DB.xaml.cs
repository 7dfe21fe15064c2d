/*
 * Preference panel for discount options held in the shared Options object: use of special DC, the
 * slip DC input type chosen by two radio buttons, and whether the batch customer discount is taken
 * from the unit price. LoadSettings builds the radio-button array and checks the button at the
 * stored input type, so it must run before the other members that read that array. IsChanged
 * compares all three values with Options. Save writes each changed value, copying it into Options
 * only when SetValue returns true.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 할인 설정 UserControl (FnPrice 가 읽는 값)
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_06_DB : UserControl, IPreferences
	{
		private Options m_configDB;
		/// <summary>
		/// radioButton11 is index 0 and radioButton12 is index 1. The checked index is the stored
		/// input type.
		/// </summary>
		private RadioButton[] m_radioButtons1;

		public PrefPanel_06_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			// -1 is rejected here so that Save never writes "-1" as the input type.
			if (ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1) == -1) {
				System.Windows.MessageBox.Show("[전표DC 입력방식] 설정이 잘못되었습니다.");
				return false;
			}
			return true;
		}

		public bool IsChanged()
		{
			return chkUseSpecialDc.IsChecked != m_configDB.OptUseSpecialDc
				|| ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1) != m_configDB.OptSpecialDcInputType
				|| chkCustDcToPrice.IsChecked != m_configDB.OptUseCustDcToPrice;
		}

		public void Save()
		{
			// 특별DC 사용 (1 : 사용)
			if (chkUseSpecialDc.IsChecked != m_configDB.OptUseSpecialDc) {
				if (m_configDB.SetValue("특별DC사용", chkUseSpecialDc.IsChecked == true ? "1" : "0")) {
					m_configDB.OptUseSpecialDc = chkUseSpecialDc.IsChecked == true;
				}
			}
			// 전표DC 입력방식 (0 금액, 1 비율)
			int i = ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1);
			if (i != m_configDB.OptSpecialDcInputType) {
				if (m_configDB.SetValue("전표DC입력방식", i.ToString())) {
					m_configDB.OptSpecialDcInputType = i;
				}
			}
			// 일괄DC 적용방식 (1 : 단가에서 할인)
			if (chkCustDcToPrice.IsChecked != m_configDB.OptUseCustDcToPrice) {
				if (m_configDB.SetValue("일괄DC적용방식", chkCustDcToPrice.IsChecked == true ? "1" : "0")) {
					m_configDB.OptUseCustDcToPrice = chkCustDcToPrice.IsChecked == true;
				}
			}
		}

		public void LoadSettings()
		{
			chkUseSpecialDc.IsChecked = m_configDB.OptUseSpecialDc;
			m_radioButtons1 = new RadioButton[] { radioButton11, radioButton12 };
			ControlsUtil.SetRadioButtonCheckedIndex(m_radioButtons1, m_configDB.OptSpecialDcInputType);
			chkCustDcToPrice.IsChecked = m_configDB.OptUseCustDcToPrice;
		}

		#endregion
	}
}
