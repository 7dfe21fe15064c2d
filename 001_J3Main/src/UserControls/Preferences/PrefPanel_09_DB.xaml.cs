/*
 * Holds four DB-stored product search filters, by business site and by customer, each for either
 * products or their sub-categories. LoadSettings reads every key with a "False" default, checks
 * the box only on an exact "True", and copies the result into the box's Tag. IsChanged and Save
 * compare each box with its Tag, so they rely on LoadSettings having run first. Save writes only
 * the keys whose box differs from its Tag.
 */
using System.Windows;
using System.Windows.Controls;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;

namespace J3Main.UserControls.Preferences
{
	/// <summary>
	/// 공통 설정 UserControl
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class PrefPanel_09_DB : UserControl, IPreferences
	{
		private Options m_configDB;

		public PrefPanel_09_DB(Options _configDB)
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
			// 사업장 별지정 상품만 검색/사업장별지정상품 소분류만 검색
			if ((bool)chkProdFilterByOffice.Tag != chkProdFilterByOffice.IsChecked) {
				return true;
			}
			if ((bool)chkProdCategoryFilterByOffice.Tag != chkProdCategoryFilterByOffice.IsChecked) {
				return true;
			}
			// 거래처 별지정 상품만 검색/거래처별지정상품 소분류만 검색
			if ((bool)chkProdFilterByCust.Tag != chkProdFilterByCust.IsChecked) {
				return true;
			}
			if ((bool)chkProdCategoryFilterByCust.Tag != chkProdCategoryFilterByCust.IsChecked) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes bool?.ToString(), which gives "True" or "False", the same text LoadSettings reads
		/// back. The Tags are not refreshed here, so IsChanged keeps reporting the saved boxes as
		/// changed until LoadSettings runs again.
		/// </summary>
		public void Save()
		{
			// 사업장 별지정 상품만 검색/사업장별지정상품 소분류만 검색
			if ((bool)chkProdFilterByOffice.Tag != chkProdFilterByOffice.IsChecked) {
				m_configDB.SetValue("사업장별지정상품만검색", chkProdFilterByOffice.IsChecked.ToString());
			}
			if ((bool)chkProdCategoryFilterByOffice.Tag != chkProdCategoryFilterByOffice.IsChecked) {
				m_configDB.SetValue("사업장별지정상품소분류만검색", chkProdCategoryFilterByOffice.IsChecked.ToString());
			}
			// 거래처 별지정 상품만 검색/거래처별지정상품 소분류만 검색
			if ((bool)chkProdFilterByCust.Tag != chkProdFilterByCust.IsChecked) {
				m_configDB.SetValue("거래처별지정상품만검색", chkProdFilterByCust.IsChecked.ToString());
			}
			if ((bool)chkProdCategoryFilterByCust.Tag != chkProdCategoryFilterByCust.IsChecked) {
				m_configDB.SetValue("거래처별지정상품소분류만검색", chkProdCategoryFilterByCust.IsChecked.ToString());
			}
		}

		public void LoadSettings()
		{
			// 사업장 별지정 상품만 검색
			chkProdFilterByOffice.IsChecked = (m_configDB.GetValue("사업장별지정상품만검색", "False", false) == "True");
			chkProdFilterByOffice.Tag = chkProdFilterByOffice.IsChecked;
			chkProdCategoryFilterByOffice.IsChecked = (m_configDB.GetValue("사업장별지정상품소분류만검색", "False", false) == "True");
			chkProdCategoryFilterByOffice.Tag = chkProdCategoryFilterByOffice.IsChecked;
			// 거래처 별지정 상품만 검색
			chkProdFilterByCust.IsChecked = (m_configDB.GetValue("거래처별지정상품만검색", "False", false) == "True");
			chkProdFilterByCust.Tag = chkProdFilterByCust.IsChecked;
			chkProdCategoryFilterByCust.IsChecked = (m_configDB.GetValue("거래처별지정상품소분류만검색", "False", false) == "True");
			chkProdCategoryFilterByCust.Tag = chkProdCategoryFilterByCust.IsChecked;
		}

		#endregion
	}
}
