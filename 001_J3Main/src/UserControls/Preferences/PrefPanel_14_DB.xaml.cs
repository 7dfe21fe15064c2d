using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 온라인수발주 설정 UserControl : 오프라인 버전은 이 항목을 숨기고(OptionsWindow), 읽는 설정도 없다.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_14_DB : UserControl, IPreferences
	{
		public PrefPanel_14_DB(Options _configDB)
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
			return false;
		}

		public void Save()
		{
		}

		public void LoadSettings()
		{
		}

		#endregion
	}
}
