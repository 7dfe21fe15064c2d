/*
 * Preference panel for special prices: whether they are used, how they are applied, and whether
 * the customer batch discount also applies to them, all held in the shared Options object.
 * LoadSettings must run before IsValid, IsChanged or Save, because it builds the radio-button
 * array those members read. Save writes each changed value as a string and copies it into Options
 * only when SetValue succeeds.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 특별단가 설정 UserControl (FnPrice 가 읽는 값)
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_03_DB : UserControl, IPreferences
	{
		private Options m_configDB;
		/// <summary>
		/// Radio buttons in index order 0, 1, 2, whose checked index is the stored application
		/// type. The field is null until LoadSettings assigns it.
		/// </summary>
		private RadioButton[] m_radioButtons1;

		public PrefPanel_03_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			// -1 : 저장된 값이 0~2 밖이라 고르지 못한 항목 (그대로 저장하면 "-1" 이 된다)
			if (ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1) == -1) {
				System.Windows.MessageBox.Show("[특별단가 적용방식] 설정이 잘못되었습니다.");
				return false;
			}
			return true;
		}

		public bool IsChanged()
		{
			// A check box whose IsChecked is null also counts as changed against a bool option,
			// and Save then writes "0" for it.
			return chkUseSpecialPrice.IsChecked != m_configDB.OptUseSpecialPrice
				|| ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1) != m_configDB.OptSpecialPriceType
				|| chkSpPriceAndBatchDC.IsChecked != m_configDB.OptUseSpPriceAndBatchDC;
		}

		public void Save()
		{
			// 특별단가 사용 (1 : 사용)
			if (chkUseSpecialPrice.IsChecked != m_configDB.OptUseSpecialPrice) {
				if (m_configDB.SetValue("특별단가사용", chkUseSpecialPrice.IsChecked == true ? "1" : "0")) {
					m_configDB.OptUseSpecialPrice = chkUseSpecialPrice.IsChecked == true;
				}
			}
			// 특별단가 적용방식 (0 상시, 1 팝업선택, 2 기간)
			int i = ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1);
			if (i != m_configDB.OptSpecialPriceType) {
				if (m_configDB.SetValue("특별단가적용방식", i.ToString())) {
					m_configDB.OptSpecialPriceType = i;
				}
			}
			// 특별단가 거래처할인 (1 : 특별단가에도 일괄할인)
			if (chkSpPriceAndBatchDC.IsChecked != m_configDB.OptUseSpPriceAndBatchDC) {
				if (m_configDB.SetValue("특별단가거래처할인", chkSpPriceAndBatchDC.IsChecked == true ? "1" : "0")) {
					m_configDB.OptUseSpPriceAndBatchDC = chkSpPriceAndBatchDC.IsChecked == true;
				}
			}
		}

		public void LoadSettings()
		{
			chkUseSpecialPrice.IsChecked = m_configDB.OptUseSpecialPrice;
			m_radioButtons1 = new RadioButton[] { radioButton11, radioButton12, radioButton13 };
			ControlsUtil.SetRadioButtonCheckedIndex(m_radioButtons1, m_configDB.OptSpecialPriceType);
			chkSpPriceAndBatchDC.IsChecked = m_configDB.OptUseSpPriceAndBatchDC;
		}

		#endregion
	}
}
