/*
 * Edits amount rounding: a four-way rounding type chosen with radio buttons and a digit position
 * chosen in a combo box, both stored in the DB as indexes. LoadSettings parses both values, falls
 * back to 0 on unparsable text, and keeps them in m_iRoundType and m_iRoundPlace as the baseline
 * for IsChanged. Save writes each index that differs and moves its baseline only when the DB write
 * succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 원단위 처리 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_10_DB : UserControl, IPreferences
	{
		private Options m_configDB;
		private RadioButton[] m_radioButtons1;
		private int m_iRoundType;
		private int m_iRoundPlace;

		public PrefPanel_10_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			// A combo box with no selection (-1) is rejected here, so -1 is never written as the
			// digit setting.
			if (cmbRoundPlace.SelectedIndex == -1) {
				System.Windows.MessageBox.Show("다중단가의 [금액 처리 자리] 설정이 잘못되었습니다.");
				return false;
			}
			return true;
		}

		public bool IsChanged()
		{
			// 원단위처리
			if (ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1) != m_iRoundType) {
				return true;
			}
			// 원단위자리수 처리
			if (cmbRoundPlace.SelectedIndex != m_iRoundPlace) {
				return true;
			}
			return false;
		}

		public void Save()
		{
			// 원단위처리
			int i = ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1);
			if (i != m_iRoundType) {
				if (m_configDB.SetValue("원단위처리", i.ToString())) {
					// DB에 저장함
					m_iRoundType = i;
				}
			}
			// 원단위자리수 처리
			if (cmbRoundPlace.SelectedIndex != m_iRoundPlace) {
				if (m_configDB.SetValue("원단위자리수", cmbRoundPlace.SelectedIndex.ToString())) {
					// DB에 저장함
					m_iRoundPlace = cmbRoundPlace.SelectedIndex;
				}
			}
		}

		public void LoadSettings()
		{
			// 원단위처리
			m_radioButtons1 = new RadioButton[] { radioButton11, radioButton12, radioButton13, radioButton14 };
			int iTmp;
			if (!int.TryParse(m_configDB.GetValue("원단위처리", "0", false), out iTmp)) {
				iTmp = 0;
			}
			m_iRoundType = iTmp;
			ControlsUtil.SetRadioButtonCheckedIndex(m_radioButtons1, m_iRoundType);
			// 원단위자리수 처리
			if (!int.TryParse(m_configDB.GetValue("원단위자리수", "0", false), out iTmp)) {
				iTmp = 0;
			}
			m_iRoundPlace = iTmp;
			cmbRoundPlace.SelectedIndex = m_iRoundPlace;
		}

		#endregion
	}
}
