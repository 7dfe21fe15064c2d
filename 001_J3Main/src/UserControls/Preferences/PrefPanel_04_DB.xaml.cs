/*
 * Preference panel for the profit-rate formula, whose combo index is kept as-is in
 * Options.OptProfitFormulaType and saved under 이익률계산방식. IsValid rejects an empty selection, so -1
 * is never written as the formula type.
 */
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 원가이익률 설정 UserControl (항목 순서는 이익현황(ProfitReportUC)의 계산식 순서와 같다)
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_04_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_04_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			if (cmbProfitFormula.SelectedIndex == -1) {
				System.Windows.MessageBox.Show("[이익률 계산 방식] 설정이 잘못되었습니다.");
				return false;
			}
			return true;
		}

		public bool IsChanged()
		{
			return cmbProfitFormula.SelectedIndex != m_configDB.OptProfitFormulaType;
		}

		public void Save()
		{
			// 이익률 계산방식
			if (cmbProfitFormula.SelectedIndex != m_configDB.OptProfitFormulaType) {
				// Options changes only when SetValue succeeds, so after a failed write IsChanged
				// still returns true.
				if (m_configDB.SetValue("이익률계산방식", cmbProfitFormula.SelectedIndex.ToString())) {
					m_configDB.OptProfitFormulaType = cmbProfitFormula.SelectedIndex;
				}
			}
		}

		public void LoadSettings()
		{
			cmbProfitFormula.SelectedIndex = m_configDB.OptProfitFormulaType;
		}

		#endregion
	}
}
