using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.Properties;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 인쇄설정 설정 UserControl : 인쇄 해상도 보정값(Settings.PrintControl, 이 PC 의 사용자 설정)은
	/// 인쇄 미리보기의 mm→픽셀 환산과 POS 영수증 폭이 읽는다.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_15_PC : UserControl, IPreferences
	{
		public PrefPanel_15_PC(MjLib.IConfigManager _configFile)
		{
			InitializeComponent();
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			return true;
		}

		public bool IsChanged()
		{
			return (int)cmbPrintControl.Tag != cmbPrintControl.SelectedIndex;
		}

		public void Save()
		{
			if ((int)cmbPrintControl.Tag != cmbPrintControl.SelectedIndex) {
				Settings.Default.PrintControl = int.Parse((string)((ComboBoxItem)cmbPrintControl.SelectedItem).Content);
				Settings.Default.Save();
			}
		}

		public void LoadSettings()
		{
			// 96 이나 100 이 아닌 값은 기본값 96 으로 보여준다.
			cmbPrintControl.SelectedIndex = (Settings.Default.PrintControl == 100) ? 1 : 0;
			cmbPrintControl.Tag = cmbPrintControl.SelectedIndex;
		}

		#endregion
	}
}
