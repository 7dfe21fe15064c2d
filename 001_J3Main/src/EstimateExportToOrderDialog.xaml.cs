/*
 * Asks for the order date to use when an estimate is turned into an order. The window loads
 * today's date, and on OK SaveSettings checks it against the last closing date. The check must
 * pass before the date is copied into OrderDate and DialogResult is set true, so the caller should
 * read OrderDate only after a true result.
 */
using DevExpress.Xpf.Editors;
using J3Main.Modules;
using MjLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace J3Main
{
	//------------------------------------------------------------------------------------
	/// <summary>
	/// EstimateExportToOrderDialog.xaml에 대한 상호 작용 논리
	/// </summary>
	//------------------------------------------------------------------------------------
	public partial class EstimateExportToOrderDialog : Window
	{
		#region 멤버===========================================================
		private IConfigManager m_cfgForm = null;
		private System.Data.DataRow m_masterRow = null;
		#endregion
		public DateTime OrderDate { get; private set; }

		//--------------------------------------------------------------------------------
		public EstimateExportToOrderDialog(System.Data.DataRow _mastRow)
		{
			InitializeComponent();

			m_masterRow = _mastRow;

			m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
		}

		#region 이벤트--------------------------------------------------------------------
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if(GMod.WindowLoadedCommon(this, m_cfgForm) == false)
			{
				Close();
				return;
			}
			InitControls();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			GMod.WindowClosingCommon(this, m_cfgForm);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// If the check fails, the dialog stays open and OrderDate keeps its previous value.
			if(!SaveSettings())
			{
				return;
			}
			DialogResult = true;
		}
		

		#endregion

		#region 프라이빗 메서드-----------------------------------------------------------
		private bool InitControls()
		{
			dtpDate.ToDay();
			return true;
		}

		private bool IsValid()
		{
			// A date on or before the last closing date is refused, so the date must fall strictly
			// after it.
			if(dtpDate.DateTime.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
			{
				MsgBox.ShowInformation(String.Format("주문일자가 마감된 일자입니다.\n마감일자:{0}", DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate)));
				return false;
			}
			return true;
		}

		private bool SaveSettings()
		{
			if(!IsValid())
			{
				return false;
			}
			OrderDate = dtpDate.DateTime;

			return true;
		}
		#endregion
	}
}
