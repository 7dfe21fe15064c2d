/*
 * Lists stock adjustment records from the stock_edit table for a date range, filtered by office,
 * storehouse, product or category, and in/out direction. Results appear in a grid that can be
 * printed, exported to Excel, or have rows deleted. On load, InitControls fills the combo boxes
 * and sets up the grid, and RefreshSheet builds and runs the query into m_dtTable. Changing most
 * filters clears the grid so stale results are not left on screen. Deleting rows checks
 * permission, the closing date and a confirmation, reverses each row's quantity in current stock,
 * then queries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Xpf.Docking.Base;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.Properties;

namespace J3Main
{
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class StockDailyEditListReportUC : MdiChildCommon
	{
		/// <summary>
		/// Stays null until the first successful query; btnDel_Click checks it before touching any
		/// rows.
		/// </summary>
		DataTable m_dtTable;					// 검색된 결과 테이블
		IConfigManager m_cfgForm;
		IConfigManager m_cfgGrid;

		public StockDailyEditListReportUC()
		{
			InitializeComponent();
			m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
			// The grid config is keyed by the form config's ID, so the form config must be fetched
			// first.
			m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
		}

		// 첫번째로 호출. 폼이 로딩되었다.
		private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
		{
			// A false result from InitControls, for example when LoadedCommon fails, closes the
			// screen before it is used.
			if (!InitControls())
				Close();
		}

		// 폼이 닫힐 때
		private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
		{
			ClosingCommon(m_cfgForm);
			dataGrid1.MjSaveLayout();
		}

		private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Each shortcut acts only when no modifier key is held, and it goes through the
			// button's click so it runs the same checks as a mouse click.
			switch (e.Key)
			{
				case Key.F4:	// 삭제
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
						ControlsUtil.PerformClick(btnDel);
					break;

				case Key.F5:	// 검색
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
						ControlsUtil.PerformClick(btnQuery);
					break;

				case Key.F8:	// 엑셀
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
						ControlsUtil.PerformClick(btnExcel);
					break;
				case Key.F7:	// 인쇄
					if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
						ControlsUtil.PerformClick(btnPrint);
					break;
			}
		}

		// 인쇄
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			MjDataGridPrintContent printContent = new MjDataGridPrintContent();
			printContent.Header.Title = Title;
			printContent.Header.LeftText = GVar.LoginUser.OfficeName;
			// The header shows the same date range the query filters on.
			printContent.Header.CenterText = "( 검색기간: " + dtpDate.SelectedDate1.ToShortDateString() + " ~ " + dtpDate.SelectedDate2.ToShortDateString() + ")";
			printContent.IsLandscape = true;

			dataGrid1.PrintDialog(printContent, false);
		}

		private void btnExcel_Click(object sender, RoutedEventArgs e)
		{
			GMod.ExportToExcel(dataGrid1);
		}

		// 검색쿼리를 날린다.
		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			RefreshSheet();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void searchManageBox_Query(object sender, EventArgs e)
		{
			ControlsUtil.PerformClick(btnQuery);
		}

		// 화면 컨트롤들 초기화
		private bool InitControls()
		{
			if (!LoadedCommon(m_cfgForm))
				return false;

			//분류
			FillComboBoxUtil.Fill(cmbProductCategory, ProductCategoryTable.GetFillComboBoxData(),
								  FillComboBoxUtil.TopItemType.ALL);

			// 지사
			FillComboBoxUtil.Fill(cmbOffice, OfficesTable.GetFillComboBoxData(), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.OfficeCode);
			// Non-admin users stay on their own office, which the Fill above preselects.
			if (!GVar.LoginUser.IsAdmin)
				cmbOffice.IsEnabled = false;

			// 창고
			FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(GVar.LoginUser.OfficeCode), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);

			//--------------------------------
			// 화면 초기화
			List<KeyValuePair<int, string>> sources = new List<KeyValuePair<int, string>>();
			// RefreshSheet reads this index order: 1 keeps rows with qty > 0, 2 keeps rows with
			// qty < 0, and 0 adds no filter.
			sources.Add(new KeyValuePair<int, string>(0, "전체"));
			sources.Add(new KeyValuePair<int, string>(1, "입고"));
			sources.Add(new KeyValuePair<int, string>(2, "출고"));

			cmbSelectInOut.ItemsSource = sources;
			cmbSelectInOut.SelectedIndex = 0;

			InitSpread();	// 스프레드 초기화

			return true;
		}

		// 스프레드 초기화
		private void InitSpread()
		{
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SHOW_ROWNUM);

			// Decimal places for price and quantity come from the database configuration, and the
			// qty column total uses the same precision.
			dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum);
            dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum);
            dataGrid1.AddTotalSummary("qty", GVar.ConfigDB.OptQtyDecNum, SummaryItemType.Sum);
        }

		// 검색 수행
		private void RefreshSheet(bool isSkipMsgBox = false)
		{
			Cursor = Cursors.Wait;

			string strQuery = string.Empty;

			strQuery += " SELECT se.nidx, se.dealdate, se.pcode, se.ocode, p.name AS pname, p.code As pcode1, p.code2 AS pcode2";
			strQuery += " , p.pce_bcode1, p.norm, se.scode, sh.name AS sname, se.price, se.qty, se.remarks";
			strQuery += " FROM stock_edit AS se";
			strQuery += " INNER JOIN product_m AS p ON (se.pcode = p.code)";
			strQuery += " INNER JOIN storehouses AS sh ON (se.scode = sh.code)";
			strQuery += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
			// The # marks wrap date literals in this database's SQL dialect. BETWEEN includes both
			// end days.
			strQuery += " WHERE se.dealdate BETWEEN #" + string.Format("{0:yyyy-MM-dd}", dtpDate.Text1) + "# AND #" + string.Format("{0:yyyy-MM-dd}", dtpDate.Text2) + "#";

			// Index 0 is the "all" top item added by Fill, so these filters apply only when a real
			// office or storehouse is picked.
			if (cmbOffice.SelectedIndex > 0)
				strQuery += " AND se.ocode = " + cmbOffice.SelectedValue;
			if (cmbStoreHouses.SelectedIndex > 0)
				strQuery += " AND se.scode = " + cmbStoreHouses.SelectedValue;

			// A positive product code overrides the name and category filters. A code that is not
			// a number counts as none.
			if (GMod.ConvertToInt(fbProduct.Code) > 0)
				strQuery += " AND se.pcode = " + fbProduct.Code;
			else
			{
				if(fbProduct.Text != string.Empty)
					strQuery += " AND p.name LIKE '" + (fbProduct.Text ?? string.Empty).Replace("'", "''") + "'";

				if(cmbProductCategory.SelectedIndex > 0)
					strQuery += " AND pc.code2 LIKE '" + cmbProductCategory.SelectedValue + "%'";
			}

			if (cmbSelectInOut.SelectedIndex > 0)
				strQuery += (cmbSelectInOut.SelectedIndex == 1 ? " AND se.qty > 0" : " AND se.qty < 0");

			strQuery += " ORDER BY se.dealdate, p.name, p.norm, se.pcode, se.scode, se.nidx";

			try
			{
				m_dtTable = GVar.Db.GetDataTable(strQuery);
			}
			catch (Exception ex)
			{
				// If the query fails, m_dtTable and the grid keep the previous result, and only
				// the cursor is restored.
				GMod.ExceptionCommon(ex, true);
				Cursor = Cursors.Arrow;
				return;
			}

			// 쿼리 결과가 없는 경우
			if (m_dtTable.Rows.Count == 0)
			{
				FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO);
			}

			// Primarykey 추가
			GVar.Db.CreateTablePrimaryKey(m_dtTable, "nidx");

			dataGrid1.ItemsSource = m_dtTable;
			dataGrid1.Focus();

			Cursor = Cursors.Arrow;
		}

        // 제품 분류 선택
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
            ProductCategoryPopUpWindow window = new ProductCategoryPopUpWindow(ProductCategoryPopUpWindow.ProductType.SEARCH) { Owner = Owner };
            bool? res = window.ShowDialog();

            // A dialog that is cancelled or closed returns false or null, which leaves the
            // category unchanged.
            if (res == true && res != null)
            {
                cmbProductCategory.SelectedValue = window.Code2_Sub_Result;
                dataGrid1.ItemsSource = null;
            }
        }

        // 제품코드, 제품명 텍스트차알 경우
        private void fbProduct_AfterFind(object sender, bool succ)
        {
            // A new product lookup clears the grid so the old results are not taken as matching
            // it.
            dataGrid1.ItemsSource = null;
        }

        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void dataview_CellMerge(object sender, DevExpress.Xpf.Grid.CellMergeEventArgs e)
        {
        }

		// 선택된 지사에 따라 창고 텍스트를 변경한다.
		private void cmbOffice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A change with no removed item is the first selection, made while the combo is being
			// filled. Skipping it avoids clearing the grid and reloading storehouses during setup.
			if (e.RemovedItems.Count == 0) return;
			dataGrid1.ItemsSource = null;
			int ocode = (int) cmbOffice.SelectedValue;

			// 창고
			FillComboBoxUtil.Fill(cmbStoreHouses, StoreHousesTable.GetFillComboBoxData(ocode), FillComboBoxUtil.TopItemType.ALL, GVar.LoginUser.StoreHouseCode);
		}

		// 입출고창고 선택시
		private void cmbStoreHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count == 0) return;
			dataGrid1.ItemsSource = null;
		}

		// 입출고장소 콤보박스 선택변경시
		private void cmbLoadPlace_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (e.RemovedItems.Count == 0) return;

        }

        // 입출고 구분 선택변경시
        private void cmbSelectInOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (e.RemovedItems.Count == 0) return;
		}

		#region 그리드 우측클릭시

		#region 수정에따른 로직

		#region 삭제
		private void btnDel_Click(object sender, RoutedEventArgs e)
		{
			//---------------------------------------------------
			// 권한체크
			if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL, false))
			{
				// Without delete permission the whole screen closes, not just the action.
				Close();
				return;
			}

			//------------------------
			// 선택이 없다.
			if (m_dtTable == null || dataGrid1.ItemsSource == null || dataGrid1.SelectedItems.Count == 0)
			{
				MessageBox.Show(Properties.Resources.MSG_DEL_SELECT, ApplicationDetails.ProductName);
				dataGrid1.Focus();
				return;
			}

			//마감일 체크
			bool bClosed = false;
			// A single selected row dated on or before the last closing date blocks the whole
			// deletion. A row dated on the closing day itself counts as closed because Compare
			// returns 0.
			foreach (DataRowView rowView in dataGrid1.SelectedItems)
			{
				if (DateTime.Compare(DateTime.Parse(rowView[col_dealdate.FieldName].ToString()), GVar.ConfigDB.LastClosingDate) <= 0)
					bClosed = true;
			}
			if (bClosed)
			{
				MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다.\r\n처리를 위해선 [마감해제]를 해야 합니다.", ApplicationDetails.ProductName);
				dataGrid1.Focus();
				return;
			}

			//------------------------
			// 삭제할 것인지 물어본다.
			bool bYes = MsgBox.ShowYesNo(Properties.Resources.MSG_DEL_YN, ApplicationDetails.ProductName) == MessageBoxResult.Yes;
			if (!bYes)
			{
				dataGrid1.Focus();
				return;
			}

			//------------------------
			// 삭제가능여부 체크
			if (dataGrid1.SelectedItems.Count > 0)
			{
				//---------------------------v
				// 삭제한다.
				foreach (DataRowView rowView in dataGrid1.SelectedItems)
				{
					// RecDelete's result is ignored, so a failed row shows its own message and the
					// loop goes on with the rest.
					RecDelete(rowView);
				}

				//------------------------
				// 삭제되었다고 공지한다.
				FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC);
			}

			//------------------------
			// 다시 읽는다.
			RefreshSheet(true);
		}

		/// <summary>
		/// Deletes one stock_edit record by nidx and then reverses its effect on current stock for
		/// the row's product, storehouse and office. If no record was deleted, stock is left
		/// unchanged and false is returned. For example, deleting a row with qty 5 passes -5 to
		/// UpdateQty, and a row with qty -3 passes +3.
		/// </summary>
		private bool RecDelete(DataRowView _rowView)
		{
			string stridx = _rowView["nidx"].ToString();

			//---------------------------
			// record 삭제
			if (GVar.Db.ExecuteDeleteN("stock_edit", "nidx", stridx) == 0)
			{
				MessageBox.Show(Properties.Resources.MSG_DEL_FAIL, ApplicationDetails.ProductName);
				return false;
			}

			int pcode = int.Parse(_rowView["pcode"].ToString());
			int scode = int.Parse(_rowView["scode"].ToString());
			// The office comes from the row.
			int ocode = int.Parse(_rowView["ocode"].ToString());

			double prev_qty = double.Parse(_rowView["qty"].ToString());
			// A zero quantity never changed stock, so there is nothing to reverse.
			if (prev_qty != 0)
			{
				// 재고 증감
				StockCurrentTable.UpdateQty(GVar.Db, pcode, prev_qty * -1, scode, ocode);
			}

			return true;
		}

		#endregion

		#endregion
		#endregion

		// 한번 이상 폼이 보여진적이 있으면 호출 됨 이후 Visible/InVisible는 계속 호출 됨 Closing의 경우 이 함수 이전에 호출 됨
		private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
		{
			// This check repeats each time the content is rendered, closing the screen for users
			// without view or use permission.
			if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true))
				Close();
		}
	}
}
