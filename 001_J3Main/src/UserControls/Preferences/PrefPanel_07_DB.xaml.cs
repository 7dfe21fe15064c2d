using System.Windows;
using System.Windows.Controls;
using J3Main.BaseClasses;
using DevExpress.Xpf.Core;
using MjLib;
using MjLib.DB;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 기타 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_07_DB : UserControl, IPreferences
	{
		private Options m_configDB;
		private RadioButton[] m_radioButtons1;

		public PrefPanel_07_DB(Options _configDB)
		{
			InitializeComponent();
			m_configDB = _configDB;
		}

		#region IPreferences 멤버

		public bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// The saved value lives in OptTaxRoundType itself, so no Tag snapshot is needed;
		/// m_radioButtons1 is built in LoadSettings, which must run first.
		/// </summary>
		public bool IsChanged()
		{
			// 부가세 반올림
			if (ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1) != m_configDB.OptTaxRoundType) {
				return true;
			}
			return false;
		}

		public void Save()
		{
			// 부가세 반올림
			int i = ControlsUtil.GetRadioButtonCheckedIndex(m_radioButtons1);
			if (i != m_configDB.OptTaxRoundType) {
				// OptTaxRoundType changes only when SetValue reports success, so a failed write
				// still counts as changed next time.
				if (m_configDB.SetValue("부가세반올림처리", i.ToString())) {
					// DB에 저장함
					m_configDB.OptTaxRoundType = i;
				}
			}
		}

		public void LoadSettings()
		{
			// 부가세 반올림
			// The array order fixes the stored index as the readers (FnPrice, PosCashPayWindow, ConfigDB) take it:
			// 0 버림, 1 반올림, 2 올림. Reordering it changes what saved values mean.
			m_radioButtons1 = new RadioButton[] { radioButton13, radioButton11, radioButton12 };
			ControlsUtil.SetRadioButtonCheckedIndex(m_radioButtons1, m_configDB.OptTaxRoundType);
		}

		#endregion
	}
}
