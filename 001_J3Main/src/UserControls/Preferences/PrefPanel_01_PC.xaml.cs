using System.Windows.Controls;
using J3Main.BaseClasses;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 시작/종료 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_01_PC : UserControl, IPreferences
	{
		private MjLib.IConfigManager m_configFile;

		public PrefPanel_01_PC(MjLib.IConfigManager _configFile)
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
			// 프로그램 시작 화면
			if ((int)cmbStartMenu.Tag != cmbStartMenu.SelectedIndex) {
				return true;
			}
			// 시작시 스케줄 알림
			if ((bool)chkScheduleAlert.Tag != chkScheduleAlert.IsChecked) {
				return true;
			}
			return false;
		}

		public void Save()
		{
			// 프로그램 시작 화면 : MainWindow 가 시작할 때 이 이름의 메뉴를 누른다 ("" 이면 메인화면)
			if ((int)cmbStartMenu.Tag != cmbStartMenu.SelectedIndex) {
				m_configFile.SetValue("프로그램시작화면", (string)((ComboBoxItem)cmbStartMenu.SelectedItem).Tag);
			}
			// 시작시 스케줄 알림
			if ((bool)chkScheduleAlert.Tag != chkScheduleAlert.IsChecked) {
				m_configFile.SetValue("스케줄관리_시작시알림", chkScheduleAlert.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 프로그램 시작 화면 : 목록에 없는 메뉴 이름이면 메인화면
			string startMenu = m_configFile.GetValue("프로그램시작화면", "");
			cmbStartMenu.SelectedIndex = 0;
			foreach (ComboBoxItem item in cmbStartMenu.Items) {
				if ((string)item.Tag == startMenu) {
					cmbStartMenu.SelectedItem = item;
				}
			}
			cmbStartMenu.Tag = cmbStartMenu.SelectedIndex;
			// 시작시 스케줄 알림 (기본 : 알림)
			chkScheduleAlert.IsChecked = (m_configFile.GetValue("스케줄관리_시작시알림", true.ToString()) == true.ToString());
			chkScheduleAlert.Tag = chkScheduleAlert.IsChecked;
		}

		#endregion
	}
}
