/*
 * Implements a child window that reports each product's stock movement (in, out and current
 * quantity) for a date range, office and storehouse, and can print the grid or export it to Excel.
 * The constructor loads the user's form and grid settings. The Loaded handler fills the filter
 * combos, sets up the grid columns and restores the saved sort order, and the Closing handler
 * writes those settings back. The sort radio buttons keep buttonIndex in step with the chosen
 * order, and querying goes through RefreshSheet.
 */
using DevExpress.Xpf.Docking.Base;
using J3Main.DbObject;
using J3Main.Modules;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
namespace J3Main
{
	// 품목 입출고 집계 현황
	[DesignTimeVisible(false)]
	public partial class ProductIOReportUC : MdiChildCommon
	{
		private DataTable m_dtTable;
		private MjLib.IConfigManager m_cfgForm;
		private MjLib.IConfigManager m_cfgGrid;
		private string display_format = string.Empty;
		private string checkTime1 = string.Empty;
		private string checkTime2 = string.Empty;

		/// <summary>
		/// Values 3 and 4 are also used, for time order by registered time and by edited time; this
		/// value is stored under productIOorderby on close.
		/// </summary>
		private int buttonIndex = 0; //0:일별, 1:입출순, 2:시간

		private DataTable GetPreQtySQL_Dt;
		private DataTable GetInOutQtySQL_Dt;

		public ProductIOReportUC()
		{
			InitializeComponent();

			m_cfgForm = GMod.GetUserConfig(GetType().Name);
			// The grid settings are keyed by the form config's ID, so the form config has to be
			// loaded first.
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
		}

		private void btnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			MjWpfControls.MjDataGridPrintContent print = new MjWpfControls.MjDataGridPrintContent();

			print.Header.Title = Title;
			print.Header.LeftText = GVar.LoginUser.OfficeName;
			// The header records the filters behind the printed rows: the date range, office and
			// storehouse as shown in their combos.
			print.Header.CenterText = "( 출고일: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ "
				+ dtpDate.SelectedDate2.ToShortDateString() + ", "
				+ cmbOffice.Text + ", " + cmbStoreHouses.Text + ")";
			print.IsLandscape = true;
			dataGrid1.PrintDialog(print, false);
		}

		private void btnExcel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			GMod.ExportToExcel(dataGrid1);
		}

		private void btnQuery_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			RefreshSheet();
		}

		private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		// 정렬 : 일자순 0, 입출순 1, 시간순 2 (시간순의 등록시간 3, 수정시간 4). 조회한 뒤에 바꾸면 그 순서로 다시 조회한다.
		private void radioOrd_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			// 등록/수정시간은 시간순에 딸린다 : 시간순을 고르면 그 Checked 가 순서를 정한다.
			if ((sender == rbtnCreateTime || sender == rbtnEditTime) && radioOrdTime.IsChecked != true)
			{
				radioOrdTime.IsChecked = true;
				return;
			}

			// When no other button is checked, plain time order is left, which gives 2.
			if (radioOrdDate.IsChecked == true) buttonIndex = 0;
			else if (radioOrdIO.IsChecked == true) buttonIndex = 1;
			else if (rbtnCreateTime.IsChecked == true) buttonIndex = 3;
			else if (rbtnEditTime.IsChecked == true) buttonIndex = 4;
			else buttonIndex = 2;

			// Changing the order re-queries only when a result is already shown; before the first
			// query it just records the index.
			if (dataGrid1.ItemsSource != null) RefreshSheet();
		}

		private void MdiChildCommon_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!InitControls())
			{
				Close();
			}
			fbCustomersBuy.Parms = new CustomersFindWindow.Params("")
			{
				IsAllowMultiSelect = true,
				Ocode = GVar.LoginUser.OfficeCode
			};

			fbProduct.Parms = new ProductFindWindow.Params("")
			{
				IsShowBoxData = false,
				IsShowSetData = false
			};
			// The expander state is stored as the text "True" or "False".
			this.expander1.IsExpanded = this.m_cfgForm.GetValue("expander1.IsExpanded", "False") == "True";

			// Each IsChecked set here raises radioOrd_Checked, which sets buttonIndex again. For
			// example, 4 checks radioOrdTime and then rbtnEditTime, ending at 4. A number outside
			// 0–4 leaves the date order that InitControls set.
			int orderby = int.Parse(m_cfgForm.GetValue("productIOorderby", "0"));
			switch (orderby)
			{
				case 0: radioOrdDate.IsChecked = true; break;
				case 1: radioOrdIO.IsChecked = true; break;
				case 2:
					radioOrdTime.IsChecked = true;
					break;
				case 3: radioOrdTime.IsChecked = true; rbtnCreateTime.IsChecked = true; break;
				case 4: radioOrdTime.IsChecked = true; rbtnEditTime.IsChecked = true; break;
			}
		}

		private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
		{
			// The expander state is written only when it differs from the stored value.
			if (this.expander1.IsExpanded.ToString() != this.m_cfgForm.GetValue("expander1.IsExpanded", "False"))
			{
				this.m_cfgForm.SetValue("expander1.IsExpanded", this.expander1.IsExpanded.ToString());
			}

			// The order is saved every time. Because RefreshSheet can force buttonIndex to 0, that
			// reset value is what gets stored.
			this.m_cfgForm.SetValue("productIOorderby", buttonIndex.ToString());
			ClosingCommon(m_cfgForm);
			dataGrid1.MjSaveLayout();
		}

		private void MdiChildCommon_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F5:
					// Only an unmodified key counts, so Ctrl+F5 does nothing here.
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnQuery);
					break;

				case Key.F7:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None) ControlsUtil.PerformClick(btnPrint);
					break;
				case Key.F8:
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
						ControlsUtil.PerformClick(btnExcel);
					break;
			}
		}

		private void searchManageBox_Query(object sender, EventArgs e)
		{
			ControlsUtil.PerformClick(btnQuery);
		}

		private bool InitControls()
		{
			// If the common load fails, the method returns before any combo is filled, and the
			// caller closes the window.
			if (!LoadedCommon(m_cfgForm))
			{
				return false;
			}

			cmbProductCategory.Fill(ProductCategoryTable.GetFillComboBoxData(true, -1), FillComboBoxUtil.TopItemType.ALL);
			cmbProductGroup1.Fill(ProductCategoryGroupTable.GetFillComboBoxData("product_category2"), FillComboBoxUtil.TopItemType.ALL);
			cmbProductGroup2.Fill(ProductCategoryGroupTable.GetFillComboBoxData("product_category3"), FillComboBoxUtil.TopItemType.ALL);

			cmbCustomerCategory.Fill(CustomerCategoryTable.GetFillComboBoxData("customer_category"), FillComboBoxUtil.TopItemType.ALL);
			cmbCustomerCategory2.Fill(CustomerCategoryTable.GetFillComboBoxData("customer_category2"), FillComboBoxUtil.TopItemType.ALL);
			cmbCustomerCategory3.Fill(CustomerCategoryTable.GetFillComboBoxData("customer_category3"), FillComboBoxUtil.TopItemType.ALL);

			// The login office is preselected. Non-admin users cannot pick another office.
			cmbOffice.Fill(OfficesTable.GetFillComboBoxData(false), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
			if (!GVar.LoginUser.IsAdmin)
			{
				cmbOffice.IsEnabled = false;
			}

			// Only storehouses of the login office are listed, with the user's own storehouse
			// preselected.
			cmbStoreHouses.Fill(StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode, ""), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);
			// The stored settings are the strings "True" and "False"; the default is "False" when
			// nothing has been saved yet.
			chkShowStocked.IsChecked = bool.Parse(m_cfgForm.GetValue("수불현황_입고만_보기", false.ToString()));
			chkNoBuyVat.IsChecked = bool.Parse(m_cfgForm.GetValue("수불현황_매입단가_부가세제외", false.ToString()));

			// This is the default order; the Loaded handler then applies the saved order over it.
			radioOrdDate.IsChecked = true;

			InitSpread();

			return true;
		}

		//컬럼 설정
		private void InitSpread()
		{
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.ALL_IM);

			// Decimal places for price, amount and quantity columns come from the shared config.
			dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, false, false, true);
			dataGrid1.SetColumnTypeNumber("cost_amt", GVar.ConfigDB.OptAmtDecNum, false, false, true);
			dataGrid1.SetColumnTypeNumber("in_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
			dataGrid1.SetColumnTypeNumber("out_qty", GVar.ConfigDB.OptQtyDecNum, false, true, true);
			dataGrid1.SetColumnTypeNumber("cur_qty", GVar.ConfigDB.OptQtyDecNum, false, false, true);

			// When boxes are not in use, the box and piece columns are hidden, left out of
			// printing and left out of the column chooser.
			dataGrid1.Columns["box_qty"].Visible = GVar.IsBoxUse;
			dataGrid1.Columns["box_qty"].AllowPrinting = GVar.IsBoxUse;
			dataGrid1.Columns["box_qty"].ShowInColumnChooser = GVar.IsBoxUse;

			dataGrid1.Columns["piece_qty"].Visible = GVar.IsBoxUse;
			dataGrid1.Columns["piece_qty"].AllowPrinting = GVar.IsBoxUse;
			dataGrid1.Columns["piece_qty"].ShowInColumnChooser = GVar.IsBoxUse;

			// Box and piece counts are shown with zero decimals.
			dataGrid1.SetColumnTypeNumber("box_qty", 0, false, true, true);
			dataGrid1.SetColumnTypeNumber("piece_qty", 0, false, true, true);
		}

		//버튼 집계별로 데이터 셋 가져오기
		private void RefreshSheet(bool isSkipMsgBox = false)
		{
			// The old rows are cleared before the new query fills the grid.
			if (dataGrid1.ItemsSource != null)
			{
				dataGrid1.ItemsSource = null;
			}

			// The notice appears only when the first storehouse item is selected and IO order is
			// checked.
			if (cmbStoreHouses.SelectedIndex == 0 )
			if (radioOrdIO.IsChecked == true)
			{
				System.Windows.MessageBox.Show("전체창고로 조회 시 입출순이 지원되지 않기 때문에\n일자순으로 정렬됩니다.", MjLib.ApplicationDetails.ProductName);
			}


			// Date order or stocked-only forces index 0. For example, time order (2) with
			// stocked-only checked becomes 0 before the query runs.
			if (radioOrdDate.IsChecked == true || chkShowStocked.IsChecked == true)
			{
				buttonIndex = 0;
			}

			Refresh_Sheet1(true);
		}

		private bool setYn(int pcode, ref int set_yn)
		{
			bool ret = false;

			string sql = string.Empty;

			sql = " SELECT set_yn FROM product_m";
			sql += " WHERE code = " + pcode;

			DataRow row = GVar.Db.GetDataRow(sql);
			if (row != null)
			{
				if (row.Table.Rows.Count > 0)
				{
					set_yn = int.Parse(row["set_yn"].ToString());
					ret = true;
				}
			}

			return ret;
		}
	}
}
