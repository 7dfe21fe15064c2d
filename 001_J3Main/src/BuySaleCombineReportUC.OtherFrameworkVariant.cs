/*
 * Drives a purchase-and-sales summary screen with five tabs, each showing one grid filled by its
 * own stored procedure. InitPage fills the filter combos and sets a default date range, then loads
 * the first tab through myTabCtrl_SelectionChanged. The query button and every tab switch also go
 * through that handler: it runs the selected tab's Get_Data_Tab method and then Checkbox_Click,
 * which shows or hides the product detail columns. The filter combos and find boxes are read
 * directly from the controls at query time, and the category and product combos also push their
 * codes into the find boxes. Print, preview, new page and Excel export pick a grid and view by tab
 * index, and TabSizeConverter splits the tab strip width evenly among the tabs.
 */
#region 사용할 using을 정의합니다.
using System;
using System.Data;
using System.Windows;
using System.Linq;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using MjLib;
using MjLib.DB; 
using MjLib.Utils;
using J3Main;
using J3Main.UserControls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using MjWpfControls;
using System.Windows.Threading;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;
using System.IO.Packaging;
using ReachFramework = System.Windows.Xps.Packaging.XpsDocument;
#endregion

namespace J3Main
{
    /// <summary>
    /// J3HR-001-04통계
    /// </summary>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class BuySaleCombineReportUC : MdiChildCommon
    {
    
        #region 화면 성격별 상수 선언

        #endregion

        #region 화면에서 사용할 변수, Collection 선언 -

        #endregion

        #region 사용자 정의 초기화

        #endregion

        #region 사용될 버튼을 정리 한다 - InitCommandButtions()
        /// <summary>
        /// 사용될 버튼을 정리 합니다.
        /// </summary>
        protected override void InitCommandButtions()
        {
            
       }
        #endregion

        #region Sorting 정보를 초기화 한다.- InitSortDescription ()
        /// <summary>
        /// Sorting 정보를 초기화 한다.
        /// </summary>
        protected override void InitSortDescription()
        {

        }
        #endregion

        #region MDI Child 의 필수 함수

        #region 초기화 작업 - InitPage()
        /// <summary>
        /// Fills the customer-group, employee-group and product combos first, because every
        /// Get_Data_Tab query reads their selected codes through CategByTotalCode.
        /// </summary>
        protected override void InitPage()
        {
            //사용하는 코드테이블 생성 
            MjLib.GlobalFunc.CreateDBGuide(this);

            //거래처 그룹
            ZenlaDorLib.CommonFunc.FillItemsSource(ref cmbCustomerCategory, _dC.Connection, ZenlaDorLib.CommonFunc.Group_CodePath(ref _dC.Connection, 3), totalRows: true);
			// The second and third customer-group combos are filled from the same code path (level
			// 3) as the first, so all three offer the same choices.
			ZenlaDorLib.CommonFunc.FillItemsSource(ref cmbCustomerCategory2, _dC.Connection, ZenlaDorLib.CommonFunc.Group_CodePath(ref _dC.Connection, 3), totalRows: true);
			ZenlaDorLib.CommonFunc.FillItemsSource(ref cmbCustomerCategory3, _dC.Connection, ZenlaDorLib.CommonFunc.Group_CodePath(ref _dC.Connection, 3), totalRows: true);

			//사내직원그룹
			ZenlaDorLib.CommonFunc.FillItemsSource(ref CmbUserType, _dC.Connection, ZenlaDorLib.CommonFunc.Group_CodePath(ref _dC.Connection, 5), totalRows: true);

			//제품기본분류
			ZenlaDorLib.CommonFunc.FillItemsSource(ref cmbProductCategory, _dC.Connection, "PDD_10000_COMBO", totalRows: true);

			//제품 분류(대) 
			ZenlaDorLib.CommonFunc.FillItemsSource(ref cmbProductGroup1, _dC.Connection, ZenlaDorLib.CommonFunc.Group_CodePath(ref _dC.Connection, 1), totalRows: true);

			//제품 분류(중) 
			ZenlaDorLib.CommonFunc.FillItemsSource(ref cmbProductGroup2, _dC.Connection, ZenlaDorLib.CommonFunc.Group_CodePath(ref _dC.Connection, 2), totalRows: true);

			// The default range runs from the first day of the current month to now; for example,
			// on the 17th it covers the 1st through the 17th.
			dtpDate.RightDate = System.DateTime.Now;
            dtpDate.LeftDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);

			// Index 0 of both combos is selected before the first load, because Get_Data_Tab1 and
			// Get_Data_Tab4 send the selected values as @TYPE.
			cmbOrderBY.SelectedIndex = 0;
			cmbGroupBy.SelectedIndex = 0;

			// Runs the tab-change handler with null arguments so the first tab is queried as soon
			// as the page opens.
			myTabCtrl_SelectionChanged(null, null);

        }

        #endregion

        #region 초기 Data   - InitData()
        /// <summary>
        /// Nothing runs here; initial data comes from the first tab load in InitPage.
        /// </summary>
        protected override void InitData()
        {
            // no implimentation 

        }

        #endregion

        #region LostFocus에 넣고 싶은 객체 컬렉션을 반환 - ReturnToTopFocus()
        /// <summary>
        /// Returns an empty list, so no controls on this screen are registered for the top-focus
        /// behaviour.
        /// </summary>
        protected override List<System.Windows.FrameworkElement> ReturnToTopFocus()
        {
            // The list is built fresh on each call and returned empty.
            List<System.Windows.FrameworkElement> setFocusControls = new List<System.Windows.FrameworkElement>();
            return (setFocusControls);
        }
        #endregion

        #region 화면을 CLOSE 하기 이전에 수행할 로직을 구현한다. - IsPageClosing
        /// <summary>
        /// 화면을 CLOSE 하기 이전에 수행할 로직을 구현한다.
        /// </summary>
        protected override void IsPageClosing()
        {
            // no implimentation 
        }
        #endregion

        #region ProcessCommand : 모든 버튼의 기능을 담당

        /// <summary>
        /// 버튼의 기능을 담당
        /// 상속받은 화면에서 각자의 목적에 맞게 구현해야 한다.
        /// </summary>
        /// <param name="vCommand">버튼의 기능구분 문자 ex)추가, 닫기 ...</param> 
        /// <returns></returns>
        public override bool ProcessCommand(string vCommand)
        {
            // Stays true for commands handled below; only the default branch clears it.
            bool _isProcess = true;

            // Confirm saves the settings of all five grids through RegistryInput and then returns
            // false at once, so it never reaches the switch.
            if (vCommand == CommandString.HC_CONFIRM)
            {
				//설정값
				ZenlaDorLib.CommonFunc.RegistryInput(ref dataGrid1);

				//설정값
				ZenlaDorLib.CommonFunc.RegistryInput(ref dataGrid2);

				//설정값
				ZenlaDorLib.CommonFunc.RegistryInput(ref dataGrid3);

				//설정값
				ZenlaDorLib.CommonFunc.RegistryInput(ref dataGrid4);

				//설정값
				ZenlaDorLib.CommonFunc.RegistryInput(ref dataGridTab5);

				// A false return tells the caller that confirm was not fully handled here, even
				// though the grid settings were already saved.
				return false;
            }


            // Add is accepted with no action, close runs the base closing logic, and any other
            // command reports false.
            switch (vCommand)
            {

                // Leaves _isProcess true, so the caller sees add as handled although nothing runs.
                case CommandString.HC_ADD:
                    break;
                // Calls the base class version, because this class's own IsPageClosing override is
                // empty.
                case CommandString.HC_CLOSE:
                    base.IsPageClosing();
                    break;
                // Unknown commands return false, so the caller can handle them itself.
                default:
                    _isProcess = false;
                    break;
            }

            return _isProcess;

        }
        #endregion

        #region OnProcessExcel : 엑셀 처리를 담당한다.
        /// <summary>
        /// 엑셀 처리를 담당한다.
        /// 화면에서 각자의 목적에 맞게 구현해야 한다.
        /// </summary>
        /// <returns>true일 경우 엑셀 처리가 종료됨, false일경우 엑셀 처리를 계속 진행함</returns>
        protected override bool OnProcessExcel()
        {
            // Returns true, which by the contract above ends the base Excel handling; export is
            // done in btnExcel_Click instead.
            return true;
        }

        #endregion

        #region OnProcessPreview : 엑셀 이전 결과를 미리보기 형태로 보여줄 경우 담당한다.
        /// <summary>
        /// 엑셀 이전 결과를 미리보기 형태로 보여줄 경우 담당한다.
        /// 화면에서 각자의 목적에 맞게 구현해야 한다.
        /// </summary>
        protected override void OnProcessPreview()
        {
            // no implimentation 
        }
        #endregion
        #endregion

        #region 메세지 통신
        /// <summary>
        /// 각 컨테이너에서 발생하는 메세지 처리 로직 
        /// (MainWindow, MdiChild에서 사용됨, UserControl에서는 이 로직을 타지 않음)
        /// 
        /// 컨테이너의 모듈로부터 message 를 수신하는 경우 TransactionMessage 를 
        /// Override 하여 Message 를 확인하여, 해당 비지니스 로직의 관련된 함수로 연결 한다.
        /// 프로그램에서 발생하는 Message 는 J3Message 참조
        /// </summary>
        /// <param name="wParam">서브시스템별로 정의된 구분자</param>
        /// <param name="lParam">그외 다른 파라메터</param>
        /// <param name="senderName">보내는 화면의 이름</param>
        /// <param name="vTransactionMessage">Message</param>

        public override void TransactionMessage(System.Object wParam, System.Object lParam, string senderName, long vTransactionMessage)
        {

        }

        #region OnTransactionCloseMessage : 닫힘 메시지를 처리
        /// <summary>
        /// 닫힘 메시지를 처리
        /// 화면에서 각자의 목적에 맞게 구현해야 한다.
        /// base.OnTransactionOpenMessage 을 호출하면 etcParam의 1번째 배열이 sernder의 ScreenID가 된다.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="etcParam"></param>
        /// <returns></returns>
        protected override bool OnTransactionCloseMessage(DataRowView item, object[] etcParam)
        {
            // Accepts every close message without doing anything.
            return true;
        }
        #endregion

        #region OnTransactionOpenMessage : 열림 메시지를 처리
        /// <summary>
        /// 열림 메시지를 처리
        /// 화면에서 각자의 목적에 맞게 구현해야 한다.
        /// base.OnTransactionOpenMessage 을 호출하면 etcParam의 1번째 배열이 sernder의 ScreenID가 된다.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="etcParam"></param>
        /// <returns></returns>
        protected override bool OnTransactionOpenMessage(DataRowView item, object[] etcParam)
        {
            // Accepts every open message without doing anything.
            return true;
        }

        #endregion

        #region OnTransactionDataReceiveMessage : 데이터 전송메시지를 처리
        /// <summary>
        /// 데이터 전송메시지를 처리
        /// 화면에서 각자의 목적에 맞게 구현해야 한다.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="etcParam"></param>
        /// <returns></returns>
        protected override object[] OnTransactionDataReceiveMessage(DataRowView item, object[] etcParam)
        {
            // Always replies with a one-element array holding an empty string.
            return new object[] { "" };
        }

        #endregion

        #endregion

        #region User define 함수 구현 ------------------

        #region Member 

        /// <summary>
        /// View : 
        /// </summary>
        /// <returns></returns>
        private bool Get_Data()
		{
			// Reloads only the tab that is selected now, by using the same path as a tab switch.
			myTabCtrl_SelectionChanged(null, null);

			// Always returns true; query failures are not reported through this value.
			return true;
		}

		#endregion

		#region Event Member --------------------------------------------------------------

		#region 상품선택폼에 조건 값 적용
		/// <summary>
		/// 상품선택폼에 조건 값 적용
		/// </summary>
		private void FindBoxProd_SetCondition()
		{
			// When the large-group combo has no selection, the find box keeps its previous
			// large-group code instead of being cleared.
			if (cmbProductGroup1.SelectedValue != null)
				fbProduct._FB_GrpCode1_Value = cmbProductGroup1.SelectedValue.ToString();

			// The basic category is the only condition reset to an empty string when nothing is
			// selected.
			if (cmbProductCategory.SelectedValue != null)
				fbProduct._FB_ProdBasicCateg_Value = cmbProductCategory.SelectedValue.ToString();

			else
				fbProduct._FB_ProdBasicCateg_Value = "";

			// Like the large group, a null middle-group selection leaves the earlier code in
			// place.
			if (cmbProductGroup2.SelectedValue != null)
				fbProduct._FB_GrpCode2_Value = cmbProductGroup2.SelectedValue.ToString();

		}
		#endregion

		#region cmbOrderBY_SelectionChanged
		/// <summary>
		/// Sorting and column filtering on the tab-3 view are allowed only when the order-by value
		/// is "2".
		/// </summary>
		private void cmbOrderBY_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// ToDataString turns the selected value into a string so it can be compared with "2".
			if (cmbOrderBY.SelectedValue.ToDataString() == "2")
			{
				// The null check covers the case where this handler fires before the view exists.
				if (!(dataview3 is null))
				{
					dataview3.AllowSorting = true;
					dataview3.AllowColumnFiltering = true;
				}
			}
			else
			{
				// Every value other than "2" turns sorting and filtering on the tab-3 view off.
				dataview3.AllowSorting = false;
				dataview3.AllowColumnFiltering = false;
			}
		}
		#endregion

		#region cmbGroupBy_SelectionChanged
		/// <summary>
		/// Same rule as the order-by handler, applied to the tab-2 view: only group-by value "2"
		/// allows sorting and filtering.
		/// </summary>
		private void cmbGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Compares the group-by value as a string against "2".
			if (cmbGroupBy.SelectedValue.ToDataString() == "2")
			{
				// Skips the change while the tab-2 view is still null.
				if (!(dataview2 is null))
				{
					dataview2.AllowSorting = true;
					dataview2.AllowColumnFiltering = true;
				}
			}
			else
			{
				// Every value other than "2" turns sorting and filtering on the tab-2 view off.
				dataview2.AllowSorting = false;
				dataview2.AllowColumnFiltering = false;
			}
		}
		#endregion

		#region Checkbox_Click
		/// <summary>
		/// Also called with null arguments after each tab load; the selected tab decides which
		/// checkbox controls the six product detail columns of that tab's grid.
		/// </summary>
		private void Checkbox_Click(object sender, RoutedEventArgs e)
		{
			// Any exception thrown while syncing checkboxes or toggling columns is swallowed, so a
			// load never fails here.
			try
			{
				// Each case reads one checkbox and shows or hides the same column list on that
				// tab's grid.
				switch (myTabCtrl.SelectedIndex)
				{
					// Tab 0 copies checkbox1 into checkbox2 and checkbox1_1 to 1_3, so these boxes
					// all share one state.
					case 0:
						// These copies keep the shared checkbox state the same when the user later
						// moves to tab 1.
						checkbox2.IsChecked = checkbox1.IsChecked; checkbox1_1.IsChecked = checkbox1.IsChecked;
						// Finishes mirroring checkbox1 into the remaining linked boxes.
						checkbox1_2.IsChecked = checkbox1.IsChecked; checkbox1_3.IsChecked = checkbox1.IsChecked;
						// Unchecked or null (ToBool) hides the detail columns; checked shows them.
						if (!checkbox1.IsChecked.ToBool()) dataGrid1.Hide("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price"); else dataGrid1.Show("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price");
						// Ends the tab 0 case.
						break;
					// Tab 1 mirrors in the opposite direction: checkbox2 becomes the source for
					// the other boxes.
					case 1:
						// Copies checkbox2 into checkbox1 and checkbox1_1.
						checkbox1.IsChecked = checkbox2.IsChecked; checkbox1_1.IsChecked = checkbox2.IsChecked;
						// Copies checkbox2 into checkbox1_2 and checkbox1_3.
						checkbox1_2.IsChecked = checkbox2.IsChecked; checkbox1_3.IsChecked = checkbox2.IsChecked;
						// Applies checkbox2's state to the detail columns of dataGrid2.
						if (!checkbox2.IsChecked.ToBool()) dataGrid2.Hide("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price"); else dataGrid2.Show("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price");
						// Ends the tab 1 case.
						break;
					// Tab 2 allows the detail columns only when the order-by value is 1.
					case 2:

						// For example, with order-by value 2 the box is disabled and the else
						// branch below hides the columns.
						checkbox3_1.IsEnabled = (cmbOrderBY.SelectedValue.ToInt() == 1);
						// Only an enabled box decides whether the columns are shown.
						if (checkbox3_1.IsEnabled)
						{
							// Applies checkbox3_1's state to the detail columns of dataGrid3.
							if (!checkbox3_1.IsChecked.ToBool()) dataGrid3.Hide("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price"); else dataGrid3.Show("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price");
						}
						else
						{
							// With the box disabled, the detail columns are forced hidden whatever
							// the box shows.
							dataGrid3.Hide("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price");
						}
						// Ends the tab 2 case.
						break;
					// Tab 3 reads checkbox1, the box shared with tabs 0 and 1.
					case 3:
						// Applies checkbox1's state to the detail columns of dataGrid4.
						if (!checkbox1.IsChecked.ToBool()) dataGrid4.Hide("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price"); else dataGrid4.Show("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price");
						// Ends the tab 3 case.
						break;
					// Tab 4 has its own box, checkbox5_1.
					case 4:
						// Applies checkbox5_1's state to the detail columns of dataGridTab5.
						if (!checkbox5_1.IsChecked.ToBool()) dataGridTab5.Hide("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price"); else dataGridTab5.Show("col_pname,col_pnorm,col_col_box_qty,col_col_piece_qty,col_qty,col_price");
						// Ends the tab 4 case; other indexes change nothing.
						break;
				}
			}
			catch { }

		}
		#endregion

		#region Get_Data_Tab1
		/// <summary>
		/// Get_Data_Tab1
		/// </summary>
		/// <returns></returns>
		private bool Get_Data_Tab1()
		{
			// Queries tab 1 with the date range, customer, the three customer groups, employee
			// type and code, product, and the order-by value as @TYPE.
			CmdExecute cmd = new CmdExecute("USP_J3HR_001_04_1", _dC.Connection);

			// Unlike the other tabs, this grid's sorting, filters and summaries are not cleared
			// before the new rows are bound.
			dataGrid1.ItemsSource=
			cmd.ExecuteSelect(new object[,] {
				{ "@FR_DATE", dtpDate.FromDateSQLString,false },
                { "@TO_DATE", dtpDate.ToDateSQLString,false },
                { "@COMP_CODE", fbCustomersBuy._FB_Code_Value,false },
				{ "@COMP_CATEG", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory), false },
				{ "@COMP_CATEG2", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory2), false },
				{ "@COMP_CATEG3", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory3), false },
				{ "@USER_TYPE", ZenlaDorLib.CommonFunc.CategByTotalCode(CmbUserType), false },
				{ "@USER_CODE", fbEmployees._FB_Code_Value,false },
				{ "@PROD_CODE", fbProduct._FB_Code_Value, false },
				{ "@TYPE", cmbOrderBY.SelectedValue.ToString () ,false},
				{ "@USER_KEY", pv_vUserID, false},
                });
			// Always returns true.
			return true;
		}
		#endregion

		#region Get_Data_Tab2
		/// <summary>
		/// Get_Data_Tab2
		/// </summary>
		/// <returns></returns>
		private bool Get_Data_Tab2()
		{
			// Tab 2 is filtered only by date range, customer, product and user key.
			CmdExecute cmd = new CmdExecute("USP_J3HR_001_04_2", _dC.Connection);

			// Sorting, the find text, column filters and the search string are cleared so the new
			// rows don't appear through the previous view state.
			dataview2.ClearSorting();
			// Empties the find panel text.
			dataview2.FindFilterText = "";
			// Removes all column filters from the view.
			dataview2.ClearColumnsFilter();
			// Clears the search string.
			dataview2.SearchString = "";

			// Summaries are cleared before binding so the totals are rebuilt for the new rows.
			dataGrid2.ClearCommonSummary();
			// Binds the stored procedure's result to dataGrid2.
			dataGrid2.ItemsSource=
			cmd.ExecuteSelect(new object[,] {
				{ "@FR_DATE", dtpDate.FromDateSQLString,false },
				{ "@TO_DATE", dtpDate.ToDateSQLString,false },
				{ "@COMP_CODE", fbCustomersBuy._FB_Code_Value,false },
				{ "@PROD_CODE", fbProduct._FB_Code_Value,false },
				{ "@USER_KEY",pv_vUserID,false } });


			// Always returns true.
			return true;
		}
		#endregion

		#region Get_Data_Tab3
		/// <summary>
		/// Holds the tab-3 rows captured before a reload in order-by mode 2, so the matching
		/// product can be selected again afterwards; it is set back to null after use.
		/// </summary>
		List<Dictionary<string, object>> getSelectedData;
		/// <summary>
		/// Get_Data_Tab3
		/// </summary>
		/// <returns></returns>
		private bool Get_Data_Tab3()
		{
			// Tab 3 runs one procedure, but the selected order-by index decides the sort setup and
			// the parameter set.
			CmdExecute cmd = new CmdExecute("USP_J3HR_001_04_3", _dC.Connection);

			// Index 0 sorts by customer code and locks sorting and filtering; index 1 sorts by
			// another code column and disables the hold checkbox; index 2 captures the current
			// rows.
			switch (cmbOrderBY.SelectedIndex)        //1일때가 거래처 단위인것, 2일때가 제품단위인것
			{
				// Index 0 keeps the fixed code, type and date sort and allows the hold checkbox.
				case 0:
					// Sorts by customer code ascending.
					col_code3.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
					// Type becomes the first sort key.
					col_type2.SortIndex = 0;
					// Deal date becomes the second sort key.
					col_dealdate2.SortIndex = 1;
					// Sorting and column filtering on the tab-3 view are turned off so this order
					// stays fixed.
					dataview3.AllowSorting = false;
					dataview3.AllowColumnFiltering = false;
					// Enables the hold checkbox for index 0.
					checkbox3_1.IsEnabled = true;
					// Ends the index 0 case.
					break;

				// Index 1 sets a different code column and the same type and date sort keys.
				case 1:
					// Sorts col_code2 ascending.
					col_code2.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
					// Type becomes the first sort key.
					col_type2.SortIndex = 0;
					// Deal date becomes the second sort key.
					col_dealdate2.SortIndex = 1;
					// These two lines change the tab-2 view, not the tab-3 view.
					dataview2.AllowSorting = false;
					dataview2.AllowColumnFiltering = false;
					// The hold checkbox is disabled for index 1, so Checkbox_Click hides the tab-3
					// detail columns.
					checkbox3_1.IsEnabled = false;
					// Ends the index 1 case.
					break;
				// Index 2 copies each current DataRow into a dictionary from column name to value,
				// so the rows can still be compared after the grid is rebound.
				case 2:
					// The capture is skipped when the grid has no rows bound yet.
					if (dataGrid3.ItemsSource != null)
						getSelectedData = dataGrid3.ItemsSource.Map<DataRow, Dictionary<string, object>>(x => x.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => x[c]));
					// Ends the index 2 case.
					break;
			}

			// Index 0 keeps the sort it just set; the other indexes drop any sort before
			// reloading.
			if (cmbOrderBY.SelectedIndex > 0)
				dataview3.ClearSorting();
			// The find text, column filters and search string are cleared for every index.
			dataview3.FindFilterText = "";
			// Removes all column filters from the tab-3 view.
			dataview3.ClearColumnsFilter();
			// Clears the search string.
			dataview3.SearchString = "";

			// Summaries are cleared so the totals are rebuilt for the new rows.
			dataGrid3.ClearCommonSummary();

			// Indexes 0 and 1 send no product code; index 2 below adds @PROD_CODE. Both sets
			// always pass @EXCEPT_CANCEL as true and take @EXCEPT_HOLD from checkbox3_1.
			if (cmbOrderBY.SelectedIndex < 2)
				dataGrid3.ItemsSource=
				cmd.ExecuteSelect(new object[,] {
				{ "@FR_DATE", dtpDate.FromDateSQLString,false },
				{ "@TO_DATE", dtpDate.ToDateSQLString,false },
				{ "@COMP_CODE", fbCustomersBuy._FB_Code_Value,false },
				{ "@COMP_CATEG", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory), false },
				{ "@COMP_CATEG2", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory2), false },
				{ "@COMP_CATEG3", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory3), false },
				{ "@USER_TYPE", ZenlaDorLib.CommonFunc.CategByTotalCode(CmbUserType), false },
				{ "@USER_CODE", fbEmployees._FB_Code_Value,false },
				{ "@EXCEPT_CANCEL",  true,false },
				{ "@EXCEPT_HOLD",  checkbox3_1.IsChecked.ToBool(),false },
                { "@USER_ID", pv_vUserID, false },
                 });


			else if (cmbOrderBY.SelectedIndex == 2)
				dataGrid3.ItemsSource=
				cmd.ExecuteSelect(new object[,] {
				{ "@FR_DATE", dtpDate.FromDateSQLString,false },
				{ "@TO_DATE", dtpDate.ToDateSQLString,false },
				{ "@COMP_CODE", fbCustomersBuy._FB_Code_Value,false },
				{ "@PROD_CODE", fbProduct._FB_Code_Value,false },
				{ "@COMP_CATEG", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory), false },
				{ "@COMP_CATEG2", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory2), false },
				{ "@COMP_CATEG3", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory3), false },
				{ "@USER_TYPE", ZenlaDorLib.CommonFunc.CategByTotalCode(CmbUserType), false },
				{ "@USER_CODE", fbEmployees._FB_Code_Value,false },
				{ "@EXCEPT_CANCEL",  true,false },
				{ "@EXCEPT_HOLD",  checkbox3_1.IsChecked.ToBool(),false },
				{ "@USER_ID", pv_vUserID, false },
                });

			// After an index-2 reload, reselects the first grid row whose PNAME and PCODE both
			// match a captured row.
			if (cmbOrderBY.SelectedIndex == 2 && getSelectedData != null)
			{

				// Walks the rows in the grid's current display order, so the first match in that
				// order is the one selected.
				foreach (object item in dataview3.Grid.Items)
				{
					// Only DataRowView items are checked against the captured rows.
					if (item is DataRowView drv)
					{
						// A captured row counts as a match only if it has both keys; for example,
						// a captured row with PNAME A and PCODE 10 matches only a grid row with
						// those same two values.
						var selectedItem = getSelectedData.Where(x => x.ContainsKey("PNAME") && x["PNAME"].ToString() == drv.Row["PNAME"].ToString())
							.Where(x => x.ContainsKey("PCODE") && x["PCODE"].ToString() == drv.Row["PCODE"].ToString())
							.FirstOrDefault();
						// Stops at the first matching row.
						if (selectedItem != null)
						{
							// Selects the matching row in the grid.
							dataview3.Grid.SelectedItem = item;
							// Leaves the loop once a row is selected.
							break;
						}
					}
				}

				// The snapshot is cleared after one use, so a later reload doesn't reselect from
				// old data.
				getSelectedData = null;
			}

			// Always returns true.
			return true;
		}
		#endregion

		#region Get_Data_Tab4
		/// <summary>
		/// Get_Data_Tab4
		/// </summary>
		/// <returns></returns>
		private bool Get_Data_Tab4()
		{
			// Tab 4 sends only the first customer group and uses the group-by value as @TYPE.
			CmdExecute cmd = new CmdExecute("USP_J3HR_001_04_4", _dC.Connection);

			// View state and summaries are reset before binding, as in tab 2.
			dataview4.ClearSorting();
			// Empties the find panel text.
			dataview4.FindFilterText = "";
			// Removes all column filters.
			dataview4.ClearColumnsFilter();
			// Clears the search string.
			dataview4.SearchString = "";

			// Clears the old summaries.
			dataGrid4.ClearCommonSummary();
			// Binds the stored procedure's result to dataGrid4.
			dataGrid4.ItemsSource=
			cmd.ExecuteSelect(new object[,] {
				{ "@FR_DATE", dtpDate.FromDateSQLString,false },
                { "@TO_DATE", dtpDate.ToDateSQLString,false },
                { "@COMP_CODE", fbCustomersBuy._FB_Code_Value,false },
				{ "@COMP_CATEG", ZenlaDorLib.CommonFunc.CategByTotalCode(cmbCustomerCategory), false },
				{ "@TYPE", cmbGroupBy.SelectedValue.ToString () ,false},
				{ "@USER_ID", pv_vUserID, false },
                });
			// Always returns true.
			return true;
		}
		#endregion

		#endregion

		#region dataGrid_CurrentItemChanged
		/// <summary>
		/// Passes the previous item, the new item and the column name to SumGridFooter3 whenever
		/// the current grid item changes.
		/// </summary>
		void dataGrid_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
		{
			// The call gets only these three values and no grid reference.
			ZenlaDorLib.CommonFunc.SumGridFooter3(e.OldItem, e.NewItem, e.ColumnName);
		}
		#endregion

		#region Print

		#region dataGridPrint_Reporting

		/// <summary>
		/// Chooses the columns to print and the print options for the selected tab's grid; tab
		/// index 2 passes false as the first flag where the other tabs pass true.
		/// </summary>
		public void PrintPreview()
		{
			// Each case passes its own column list for the selected tab.
			switch (myTabCtrl.SelectedIndex)
			{
				// Tab 0 prints customer, deal date, product detail and amount columns.
				case 0:
					// Column list for dataGrid1.
					SubPrint.dataGridPrint_GenerateColumn(ref dataGrid1, false, new List<string> { "col_code", "col_comp_name", "col_dealdate", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_tot", "col_sale_tot", "col_receive", "col_payment", "col_remainAmount" });
					// Builds the print options for dataview1.
					SubPrint.PrintOptionGenerator(ref dataview1, ref _GroupSummery, ref _PrintSet, dataGrid1, true, false);
					// Ends the tab 0 case.
					break;
				// Tab 1 prints customer, deal date and balance columns.
				case 1:
					// Column list for dataGrid2.
					SubPrint.dataGridPrint_GenerateColumn(ref dataGrid2, false, new List<string> { "col_code2", "col_comp_name2", "col_dealdate2", "col_buy_price", "col_pay_price", "col_buy_balance", "col_sale_price", "col_recv_price", "col_sale_balance", "col_setoff_balance" });
					// Builds the print options for dataview2.
					SubPrint.PrintOptionGenerator(ref dataview2, ref _GroupSummery, ref _PrintSet, dataGrid2, true, false);
					// Ends the tab 1 case.
					break;
				// Tab 2 prints previous and current balances for purchases and sales.
				case 2:
					// Column list for dataGrid3.
					SubPrint.dataGridPrint_GenerateColumn(ref dataGrid3, false, new List<string> { "col_code3", "col_comp_name3", "col_buy_pre_balance", "col_buy_price3", "col_pay_price3", "col_buy_balance3", "col_sale_pre_balance", "col_sale_price3", "col_recv_price3", "col_sale_balance3", "col_setoff_balance3" });
					// Passes false as the first flag for this tab.
					SubPrint.PrintOptionGenerator(ref dataview3, ref _GroupSummery, ref _PrintSet, dataGrid3, false, false);
					// Ends the tab 2 case.
					break;
				// Tab 3 prints deal date, purchase, sale and difference columns.
				case 3:
					// Column list for dataGrid4.
					SubPrint.dataGridPrint_GenerateColumn(ref dataGrid4, false, new List<string> { "col_dealdate", "col_buy_price4", "col_sale_price4", "col_diff_price" });
					// Builds the print options for dataview4.
					SubPrint.PrintOptionGenerator(ref dataview4, ref _GroupSummery, ref _PrintSet, dataGrid4, true, false);
					// Ends the tab 3 case.
					break;
				// Tab 4 passes true as the second argument and uses the overload that takes two
				// VISIBLE values.
				case 4:
					// Column list for dataGridTab5.
					SubPrint.dataGridPrint_GenerateColumn(ref dataGridTab5, true, new List<string> { "col_dealdate5", "col_buy_price5", "col_sale_price5", "col_diff_price5" });
					// Builds the print options for dataviewTab5 with both VISIBLE values set to
					// HIDDEN.
					SubPrint.PrintOptionGenerator(ref dataviewTab5, ref _GroupSummery, ref _PrintSet, dataGridTab5, VISIBLE.HIDDEN, VISIBLE.HIDDEN, true, false);
					// Ends the tab 4 case.
					break;
			}

		}

		#endregion

		#endregion

		#endregion


		#region dataGrid3_CustomColumnSort
		/// <summary>
		/// Custom sort used only for the PNORM column; other columns keep the grid's default sort
		/// because Handled stays false.
		/// </summary>
		private void dataGrid3_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
		{
			// Any other field falls through with Handled false.
			if (e.Column.FieldName == "PNORM")
			{
				// Both values are compared as strings.
				string x = e.Value1.ToString();
				// The second value is read the same way.
				string y = e.Value2.ToString();
				// Values with "EA" are compared by number; values without it sort before them.
				bool x1 = x.Contains("EA");
				// Checks the second value the same way.
				bool y1 = y.Contains("EA");
				// For "10 EA" and "3EA", removing "EA" and spaces gives 10 and 3, so Result is 7
				// and "10 EA" sorts after "3EA".
				if (x1 && y1)
					e.Result = (x.Replace("EA", "").Replace(" ", "")).ToInt() - (y.Replace("EA", "").Replace(" ", "")).ToInt();
				else if (!x1 && y1)
					e.Result = -1;
				else if (x1 && !y1)
					e.Result = 1;
				else
					e.Result = 0;

				// Tells the grid to use this Result instead of its own comparison.
				e.Handled = true;
			}
		}
		#endregion

		#region dataviewTab3_RowDoubleClick
		/// <summary>
		/// Double-clicking a tab-3 row has no effect.
		/// </summary>
		void dataviewTab3_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
		{
        }
		#endregion


        /// <summary>
        /// Reloads only the currently selected tab, through Get_Data.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
			Get_Data();
        }

        /// <summary>
        /// All three product combo handlers call one method that pushes every product condition
        /// into the product find box.
        /// </summary>
        private void cmbProductCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Pushes the current product conditions into fbProduct.
			FindBoxProd_SetCondition();
		}

        /// <summary>
        /// Same update when the large group changes.
        /// </summary>
        private void cmbProductGroup1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Pushes the current product conditions into fbProduct.
			FindBoxProd_SetCondition();
		}

        /// <summary>
        /// Same update when the middle group changes.
        /// </summary>
        private void cmbProductGroup2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Pushes the current product conditions into fbProduct.
			FindBoxProd_SetCondition();

		}

        /// <summary>
        /// Runs on a tab switch, from InitPage and from Get_Data, so every load goes through here.
        /// </summary>
        private void myTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// checkbox1 takes its enabled state from p_userDefaultUse; the next line then
			// overwrites checkbox2 and checkbox5_1.
			checkbox1.IsEnabled = checkbox2.IsEnabled = checkbox5_1.IsEnabled = p_userDefaultUse;
			// For example, on tab index 2 checkbox2 and checkbox5_1 are disabled, while checkbox1
			// keeps the value from the line above.
			checkbox2.IsEnabled = checkbox5_1.IsEnabled = (myTabCtrl.SelectedIndex == 0) || (myTabCtrl.SelectedIndex == 1);

			// Loads the selected tab and then applies its column visibility.
			switch (myTabCtrl.SelectedIndex)
			{
				// Tab 0 loads its data and then applies the detail-column checkbox.
				case 0:
					// Queries tab 1's procedure.
					Get_Data_Tab1();
					// Applies the detail-column state after the new rows are bound.
					Checkbox_Click(null, null);

					// Ends the tab 0 case.
					break;

				// Tab 1 does the same for its grid.
				case 1:
					// Queries tab 2's procedure.
					Get_Data_Tab2();
					// Applies the detail-column state for dataGrid2.
					Checkbox_Click(null, null);
					// Ends the tab 1 case.
					break;

				// Checkbox_Click runs after Get_Data_Tab3, because the load changes checkbox3_1's
				// enabled state.
				case 2:
					// Queries tab 3's procedure.
					Get_Data_Tab3();


					// Applies the detail-column state using the updated checkbox3_1.
					Checkbox_Click(null, null);
					// Ends the tab 2 case.
					break;

				// Tab 3 also marks its three amount fields to be summed.
				case 3:
					// Queries tab 4's procedure.
					Get_Data_Tab4();
					// Applies the detail-column state for dataGrid4.
					Checkbox_Click(null, null);
					// Sets the three price fields of dataGrid4 to be summed.
					ZenlaDorLib.CommonFunc.SetAsSumAllColumn(dataGrid4, new string[] { "BUY_PRICE", "SALE_PRICE", "DIFF_PRICE" });

					// Ends the tab 3 case.
					break;

				// Tab 4 is loaded through Get_Data_Tab5.
				case 4:
					// Queries the fifth tab's data.
					Get_Data_Tab5();
					// Applies the detail-column state for dataGridTab5.
					Checkbox_Click(null, null);
					// Ends the tab 4 case.
					break;
			}

			// The footer sums are set on dataGrid1 after every tab load, whichever tab is
			// selected.
			ZenlaDorLib.CommonFunc.SumGridFooter(ref dataGrid1, new string[] { "BUY_TOT", "SALE_TOT", "RECEIVE", "PAYMENT", "REMAINAMOUNT" });
		}

        /// <summary>
        /// The three customer-category handlers each pass their combo's code to the matching field
        /// of the customer find box and set that field's visibility to hidden.
        /// </summary>
        private void cmbCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Stores the first category code in fbCustomersBuy.
			fbCustomersBuy._FB_CategCode_Value = cmbCustomerCategory.SelectedValue.ToDataString();
			// Sets the first category field to hidden.
			fbCustomersBuy._FB_CategCode_Visible = VISIBLE.HIDDEN.ToEnumString();
		}

        /// <summary>
        /// Same for the second customer category.
        /// </summary>
        private void cmbCustomerCategory2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Stores the second category code in fbCustomersBuy.
			fbCustomersBuy._FB_CategCode2_Value = cmbCustomerCategory2.SelectedValue.ToDataString();
			// Sets the second category field to hidden.
			fbCustomersBuy._FB_CategCode2_Visible = VISIBLE.HIDDEN.ToEnumString();
		}

        /// <summary>
        /// Same for the third customer category.
        /// </summary>
        private void cmbCustomerCategory3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Stores the third category code in fbCustomersBuy.
			fbCustomersBuy._FB_CategCode3_Value = cmbCustomerCategory3.SelectedValue.ToDataString();
			// Sets the third category field to hidden.
			fbCustomersBuy._FB_CategCode3_Visible = VISIBLE.HIDDEN.ToEnumString();
		}

        /// <summary>
        /// The employee-group code is passed to the employee find box as its first group code, with
        /// that field hidden.
        /// </summary>
        private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Stores the employee-group code in fbEmployees.
			fbEmployees._FB_GrpCode1_Value = CmbUserType.SelectedValue.ToDataString();
			// Sets that field to hidden.
			fbEmployees._FB_GrpCode1_Visible = VISIBLE.HIDDEN.ToEnumString();
		}

        /// <summary>
        /// Resets the three product combos to their first entry, which, if the selection changes,
        /// also reaches FindBoxProd_SetCondition through their handlers.
        /// </summary>
        private void btnProduct_Click(object sender, RoutedEventArgs e)
        {
			// Moves the large-group combo back to its first entry.
			cmbProductGroup1.SelectedIndex = 0;
			// Moves the basic-category combo back to its first entry.
			cmbProductCategory.SelectedIndex = 0;
			// Moves the middle-group combo back to its first entry.
			cmbProductGroup2.SelectedIndex = 0;

			// Sets the product find box use state to "1".
			fbProduct._FB_UseState_Value = "1";
		}

        /// <summary>
        /// The close button has no handler logic.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// An end date of today selects preview mode; a future end date is pulled back to now and
        /// stays in popup mode; a past date stays in popup.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
			// Popup is the default mode.
			RCM.RCM_TYPE rcmType = RCM.RCM_TYPE.POPUP;

			// Checks whether the end date is today.
			if (RM.IsToday(dtpDate.RightDate))
				rcmType = RCM.RCM_TYPE.PREVIEW;
			else if ((dtpDate.RightDate > DateTime.Now))
				dtpDate.RightDate = DateTime.Now;

			// Indexes 0, 1 and 2 map to themselves and any other index maps to 4, so tab indexes 3
			// and 4 both print dataGridTab5.
			int nTable = myTabCtrl.SelectedIndex == 0 ? 0 : (myTabCtrl.SelectedIndex == 1 ? 1 : (myTabCtrl.SelectedIndex == 2 ? 2 : 4));

			// The four views and the four checkbox strings are passed in the same order: tabs 1,
			// 2, 3 and 5.
			ReportPrint rp = new ReportPrint(rcmType, new string[] {
	   },
			   new DevExpress.Xpf.Grid.TableView[] {
				   dataview1,
					dataview2,
					dataview3,
					dataviewTab5
								},
			   new string[] {
				   DataConvert.GetString(check(checkbox1.IsChecked)),
				   DataConvert.GetString(check(checkbox2.IsChecked)),
				   DataConvert.GetString(check(checkbox3_1.IsChecked)),
				   DataConvert.GetString(check(checkbox5_1.IsChecked)) });

			// Tab 0 prints dataGrid1 with its product detail and amount columns.
			if (nTable == 0)              //거래처별매출금액
			{
				// Column list for dataGrid1.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGrid1, false, new List<string> { "col_code1", "col_comp_name", "col_dealdate", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_tot", "col_sale_tot", "col_receive", "col_payment", "col_remainAmount" });

				// Builds the print options for dataview1.
				SubPrint.PrintOptionGenerator(ref dataview1, ref _GroupSummery, ref _PrintSet, dataGrid1);
			}
			else if (nTable == 1)              //거래처-상품별 매출금액
			{
				// Tab 1's print list adds the product detail columns to the balance columns.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGrid2, false, new List<string> { "col_code2", "col_comp_name2", "col_dealdate2", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_price", "col_pay_price", "col_buy_balance", "col_sale_price", "col_recv_price", "col_sale_balance", "col_setoff_balance" });

				// Builds the print options for dataview2.
				SubPrint.PrintOptionGenerator(ref dataview2, ref _GroupSummery, ref _PrintSet, dataGrid2);
			}
			else if (nTable == 2)              //거래처-상품별 매입/편차
			{
				// Tab 2 prints the balance columns of dataGrid3.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGrid3, false, new List<string> { "col_code3", "col_comp_name3", "col_buy_pre_balance", "col_buy_price3", "col_pay_price3", "col_buy_balance3", "col_sale_pre_balance", "col_sale_price3", "col_recv_price3", "col_sale_balance3", "col_setoff_balance3" });

				// Builds the print options for dataview3.
				SubPrint.PrintOptionGenerator(ref dataview3, ref _GroupSummery, ref _PrintSet, dataGrid3);
			}
			else if (nTable == 4)
            {
				// The tab 4 list adds the product detail columns to the date and price columns.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGridTab5, true, new List<string> { "col_dealdate5", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_price5", "col_sale_price5", "col_diff_price5" });

				// Unlike PrintPreview, the second VISIBLE argument is VISIBLE here.
				SubPrint.PrintOptionGenerator(ref dataviewTab5, ref _GroupSummery, ref _PrintSet, dataGridTab5, VISIBLE.HIDDEN, VISIBLE.VISIBLE, true, false);
			}
		}

        /// <summary>
        /// Exports the selected tab's grid to Excel with a title and a subtitle built from the
        /// current filters.
        /// </summary>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
			// The style defines a text number format and a percent format with two decimals.
			string nStyle = " .text { mso-number-format:\"\\@\"; }.num { mso-number-format:\"0.00%\"; }";
			// Title and subtitle start empty.
			string nTitle = "", nSub = "";
			// The grid and view chosen below are passed by ref to the exporter.
			MjDataGrid dg; TableView dw;
			// Holds the tab number chosen below.
			int nTable;
			// Unlike the print path, index 3 maps to 3 here, so each of the five tabs exports its
			// own grid.
			nTable = myTabCtrl.SelectedIndex == 0 ? 0 : (myTabCtrl.SelectedIndex == 1 ? 1 : (myTabCtrl.SelectedIndex == 2 ? 2 : (myTabCtrl.SelectedIndex == 3 ? 3 : 4)));
			// Each branch picks the menu title, grid and view for one tab.
			if (nTable == 0)
            {
				// Title for tab 0.
				nTitle = J3Strings.STR_J3_MENU_BuySaleCombineReport1;
				// Grid for tab 0.
				dg = dataGrid1;
				// View for tab 0.
				dw = dataview1;
			}
			else if (nTable == 1)
            {
				// Title for tab 1.
				nTitle = J3Strings.STR_J3_MENU_BuySaleCombineReport2;
				// Grid for tab 1.
				dg = dataGrid2;
				// View for tab 1.
				dw = dataview2;
			}
			else if (nTable == 2)
            {
				// Title for tab 2.
				nTitle = J3Strings.STR_J3_MENU_BuySaleCombineReport3;
				// Grid for tab 2.
				dg = dataGrid3;
				// View for tab 2.
				dw = dataview3;
			}
			else if (nTable == 3)
            {
				// Title for tab 3.
				nTitle = J3Strings.STR_J3_MENU_BuySaleCombineReport4;
				// Grid for tab 3.
				dg = dataGrid4;
				// View for tab 3.
				dw = dataview4;
			}
			else
            {
				// Title for tab 4 and any other index.
				nTitle = J3Strings.STR_J3_MENU_BuySaleCombineReport5;
				// Grid for tab 4.
				dg = dataGridTab5;
				// View for tab 4.
				dw = dataviewTab5;
			}

			// Tab 4's subtitle shows the employee name instead of the customer group and customer,
			// for example "date~date ※상품 : name ※담당자 : name".
			nSub = dtpDate.LeftText + "~" + dtpDate.RightText + " ※상품 : " + fbProduct._FB_Name_Value +
			(myTabCtrl.SelectedIndex != 4 ? " ※거래처그룹 : " + fbCustomersBuy._FB_CategName_Value : " ※담당자 : " + fbEmployees._FB_Name_Value) +
			(myTabCtrl.SelectedIndex != 4 ? " ※거래처 : " + fbCustomersBuy._FB_Name_Value : "");

			// Exactly one style sheet is passed to the exporter.
			ZenlaDorLib.StyleSheet[] nStyles = new ZenlaDorLib.StyleSheet[1];
			// Wraps the style string defined above.
			nStyles[0] = new ZenlaDorLib.StyleSheet(nStyle);
			(new ZenlaDorLib.InterOP.ExportXLS()).ExportDataGrid(ref dg, nTitle, nSub, ref dw,
			new int[] { 0 }, false, false, nStyles);


		}

        /// <summary>
        /// Same as btnPrint_Click, but each call passes isOpenDialog false.
        /// </summary>
        private void btnNewPage_Click(object sender, RoutedEventArgs e)
        {
			// Popup is the default mode.
			RCM.RCM_TYPE rcmType = RCM.RCM_TYPE.POPUP;

			// Today's end date selects preview mode; a future end date is clamped to now.
			if (RM.IsToday(dtpDate.RightDate))
				rcmType = RCM.RCM_TYPE.PREVIEW;
			else if ((dtpDate.RightDate > DateTime.Now))
				dtpDate.RightDate = DateTime.Now;

			// As in printing, tab indexes 3 and 4 both map to 4.
			int nTable = myTabCtrl.SelectedIndex == 0 ? 0 : (myTabCtrl.SelectedIndex == 1 ? 1 : (myTabCtrl.SelectedIndex == 2 ? 2 : 4));

			// Views and checkbox strings are passed in the same order as in btnPrint_Click.
			ReportPrint rp = new ReportPrint(rcmType, new string[] {
	   },
			   new DevExpress.Xpf.Grid.TableView[] {
				   dataview1,
					dataview2,
					dataview3,
					dataviewTab5
								},
			   new string[] {
				   DataConvert.GetString(check(checkbox1.IsChecked)),
				   DataConvert.GetString(check(checkbox2.IsChecked)),
				   DataConvert.GetString(check(checkbox3_1.IsChecked)),
				   DataConvert.GetString(check(checkbox5_1.IsChecked)) });

			// Tab 0 uses the dataGrid1 column list.
			if (nTable == 0)              //거래처별매출금액
			{
				// Column list for dataGrid1.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGrid1, false, new List<string> { "col_code1", "col_comp_name", "col_dealdate", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_tot", "col_sale_tot", "col_receive", "col_payment", "col_remainAmount" });

				// Passes isOpenDialog false for tab 0.
				SubPrint.PrintOptionGenerator(ref dataview1, ref _GroupSummery, ref _PrintSet, dataGrid1, true, false, isOpenDialog : false);
			}
			else if (nTable == 1)              //거래처-상품별 매출금액
			{
				// Tab 1 uses the dataGrid2 list with product detail columns.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGrid2, false, new List<string> { "col_code2", "col_comp_name2", "col_dealdate2", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_price", "col_pay_price", "col_buy_balance", "col_sale_price", "col_recv_price", "col_sale_balance", "col_setoff_balance" });

				// Passes isOpenDialog false for tab 1.
				SubPrint.PrintOptionGenerator(ref dataview2, ref _GroupSummery, ref _PrintSet, dataGrid2, true, false, isOpenDialog : false);
			}
			else if (nTable == 2)              //거래처-상품별 매입/편차
			{
				// Tab 2 uses the dataGrid3 balance columns.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGrid3, false, new List<string> { "col_code3", "col_comp_name3", "col_buy_pre_balance", "col_buy_price3", "col_pay_price3", "col_buy_balance3", "col_sale_pre_balance", "col_sale_price3", "col_recv_price3", "col_sale_balance3", "col_setoff_balance3" });

				// Tab 2 passes false for the first flag, as in PrintPreview.
				SubPrint.PrintOptionGenerator(ref dataview3, ref _GroupSummery, ref _PrintSet, dataGrid3, false, false, isOpenDialog : false);
			}
			else if (nTable == 4)
			{
				// Tab 4 uses the dataGridTab5 list with product detail columns.
				SubPrint.dataGridPrint_GenerateColumn(ref dataGridTab5, true, new List<string> { "col_dealdate5", "col_pname", "col_pnorm", "col_col_box_qty", "col_col_piece_qty", "col_qty", "col_price", "col_buy_price5", "col_sale_price5", "col_diff_price5" });

				// Uses the same VISIBLE arguments as btnPrint_Click, with isOpenDialog false.
				SubPrint.PrintOptionGenerator(ref dataviewTab5, ref _GroupSummery, ref _PrintSet, dataGridTab5, VISIBLE.HIDDEN, VISIBLE.VISIBLE, true, false, isOpenDialog : false);
			}
        }
	}

	/// <summary>
	/// Multi-value converter that gives each tab header an equal share of the tab control's width.
	/// </summary>
	public class TabSizeConverter : IMultiValueConverter
	{
		/// <summary>
		/// Reads only values[0], which must be the TabControl; the other bound values are ignored.
		/// </summary>
		public object Convert(object[] values, Type targetType,
						object parameter, System.Globalization.CultureInfo culture)
		{
			// The as-cast yields null if the first value is not a TabControl.
			TabControl tabControl = values[0] as TabControl;
			// For example, a control 500 wide with 5 tabs gives 100, and the method returns 98.
			double availableWidth = tabControl.ActualWidth / tabControl.Items.Count;
			//return a smaller number than the actual size of the tab by 2 
			return availableWidth <= 1 ? 0 : availableWidth - 2;
		}

		/// <summary>
		/// Only one-way binding is supported.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes,
								object parameter, System.Globalization.CultureInfo culture)
		{
			// Any reverse conversion throws.
			throw new NotSupportedException();
		}
	}
}
