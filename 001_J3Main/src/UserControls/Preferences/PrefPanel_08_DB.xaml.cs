/*
 * Edits the set-product handling mode, which is only offered when the Options object has the
 * set-product add-on active. A checked box means ProductSetType 1 and a cleared box means 0. Save
 * writes the new value to the DB and updates the cached ProductSetType only when that write
 * reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 부가기능 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_08_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_08_DB(Options _configDB)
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
			// 세트상품처리 방식
			if (m_configDB.AddonProductSet) {
				// Compares against the cached ProductSetType; for example, a stored type 1 with
				// the box now cleared counts as a change.
				if (chkProdSetType.IsChecked != (m_configDB.ProductSetType == 1)) {
					return true;
				}
			}
			return false;
		}

		public void Save()
		{
			// 세트상품처리 방식
			if (m_configDB.AddonProductSet) {
				if (chkProdSetType.IsChecked != (m_configDB.ProductSetType == 1)) {
					if (m_configDB.SetValue("세트상품처리방식", chkProdSetType.IsChecked == true ? "1" : "0")) {
						// DB에 저장함
						m_configDB.ProductSetType = Convert.ToInt32(chkProdSetType.IsChecked.Value);
					}
				}
			}
		}

		public void LoadSettings()
		{
			// 세트상품 처리
			// !!! 이 항목은 부가기능일 경우에만 설정해야 함
			if (m_configDB.AddonProductSet) {
				chkProdSetType.IsChecked = m_configDB.ProductSetType == 1;
				chkProdSetType.IsEnabled = true;
			}
		}

		#endregion
	}
}
