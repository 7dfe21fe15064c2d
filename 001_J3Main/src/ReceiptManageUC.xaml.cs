///////////////////////////////////////////////////////////////////////////////
// 거래명세표 UC
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using MjWpfForms.Email;

namespace J3Main
{
    /// <summary>
    /// ReceiptManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ReceiptManageUC : MdiChildCommon
    {

		#region 변수

		/// <summary>
		/// Result of the most recent DataQuery and the ItemsSource of dataGrid1. Each query
		/// disposes and replaces it, and GetPrintData clones its schema to build print rows. It
		/// stays null until the first query, and the publish, cancel and email paths check for that
		/// null before they act.
		/// </summary>
		private DataTable m_dtTable                               = null;                  // SQL, 조회 결과 데이터 테이블
		/// <summary>
		/// Per-user settings for this screen, looked up by the type's name. They keep the three
		/// category combos, the staff-type combo, and the return and project checkboxes between
		/// sessions.
		/// </summary>
		private IConfigManager m_cfgForm                          = null;                  // 폼 설정
		private IConfigManager m_cfgGrid                          = null;                  // 그리드 설정
		/// <summary>
		/// Chooses which master, detail and payment tables every query in this class reads or
		/// updates. The constructor sets it and SetResult resets it.
		/// </summary>
		private BizMode m_bizMode                                 = BizMode.NONE;          // 업무 구분(매출매입)
		/// <summary>
		/// Start and end date for the query range, as a string DateTime.Parse accepts. When it is
		/// empty, the date picker keeps its own default.
		/// </summary>
		private string m_tradeDate                                = "";                    // 거래 일자
		private string m_ccode                                    = "";                    // 거래업체 코드
		private string m_compName                                 = "";                    // 거래업체명
		/// <summary>
		/// While it is not -1, GetSelectSql limits the query to this one master row. DataQuery sets
		/// it back to -1 after the one automatic publish, and every customer find also resets it.
		/// </summary>
		private int m_midx                                        = -1;                    // 거래일련번호
		/// <summary>
		/// When true, InitControlsDetail opens the screen in published mode instead of pending
		/// mode.
		/// </summary>
		private bool m_isPrint                                    = false;                 // 해당 전표 출력
		/// <summary>
		/// Limits the automatic select-and-publish in DataQuery to one run per constructor or
		/// SetResult call.
		/// </summary>
		private bool m_isCreated                                  = false;                 // 거래명세표 자동 출력 처리 여부
		/// <summary>
		/// When true, the main window is minimized once, after the automatic publish.
		/// </summary>
		private bool m_isPos                                      = false;                 // POS 출력시
		/// <summary>
		/// Rebuilt with the parameterless constructor before each print, email or single-row
		/// zero-amount check. Its properties supply the print options read by GetPrintData,
		/// SetToInfo, SetFromInfo, GetProductInfo, GetReceivableData and CalPrintProductCount, so
		/// it must be set before any of them runs.
		/// </summary>
		private ReceiptOptionWindow m_receiptOptions              = null;                  // 거래명세표 출력 설정 값
		/// <summary>
		/// The detail table is joined on midx, and the payment table is queried for totals and
		/// points and updated through dealidx2.
		/// </summary>
		private string m_table1M                                  = "";                    // 매출매입 정보 테이블명
		private string m_table1D                                  = "";                    // 매출매입 정보 상세 테이블명
		private string m_table2                                   = "";                    // 입금지급 출고입고 정보 테이블명
		/// <summary>
		/// Parameters for the project find box. It is created only when the project add-on is
		/// enabled; its CCode limits the project search to the chosen customer (-1 at start, 0
		/// after a failed find).
		/// </summary>
		private ProjectFindWindow.Params m_parm                   = null;
		/// <summary>
		/// Set while GroupAllSelection is changing the selection, so the SelectionChanged events it
		/// causes are ignored instead of starting another group pass.
		/// </summary>
		private bool m_bSelectionChanged                          = false;
		/// <summary>
		/// Pairs of master index and a comma-joined list of payment nidx values. GetReceiveNidxList
		/// fills it while print data is built, ReceiptPublish writes dealidx2 from it, and
		/// GetReceivableData excludes those payments. ReceiptOptionResult clears it after every
		/// dialog result.
		/// </summary>
		private List<KeyValuePair<int, string>> m_NidxList        = new List<KeyValuePair<int, string>>();

		#endregion

		#region 생성자

		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="_bizMode">업무 구분(매출/매입)</param>
		/// <param name="_tradeDate">일자</param>
		/// <param name="_ccode">거래처 코드</param>
		/// <param name="_compName">거래처명</param>
		/// <param name="_midx">출고일련번호</param>
		/// <param name="_isPrint">프린트 바로 실행 여부</param>
		public ReceiptManageUC(BizMode _bizMode, string _tradeDate = "", string _ccode = "", string _compName = "", int _midx = -1, bool _isPrint = false, bool _isPos = false)
		{
			// Controls must exist before the config lookups and field setup below touch them.
			InitializeComponent();

			// The grid config is keyed by the form config's ID, so the form config has to be
			// loaded first.
			m_cfgForm   = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
			m_cfgGrid   = GMod.GetUserGridConfig(m_cfgForm.GetID());

			m_bizMode = _bizMode;
			// Any mode other than SALE, including BOTH and NONE, takes the buy branch and works on
			// buy_m, buy_d and payment.
			if (m_bizMode.Equals(BizMode.SALE))
			{
				m_table1M = "sale_m";
				m_table1D = "sale_d";
				m_table2  = "receive";
				this.Title = "거래명세표 - 매출";
				// The mode suffix gives the sale and buy instances of this screen different names.
				this.Name += BizMode.SALE.ToString();
			}
			else
			{
				this.Title     = "거래명세표 - 매입";
				m_table1M      = "buy_m";
				m_table1D      = "buy_d";
				m_table2       = "payment";
                this.Name     += BizMode.BUY.ToString();
            }
			m_tradeDate = _tradeDate;
			m_ccode = _ccode;
			m_compName = _compName;
			m_midx = _midx;
			m_isPrint = _isPrint;
			m_isPos = _isPos;
		}

		#endregion

		#region 이벤트

		/// <summary>
		/// dock loaded
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void MdiChildCommon_Loaded(object sender, RoutedEventArgs e)
		{
			// InitControls returns false only when LoadedCommon fails; the screen then closes
			// before the combos or the grid are set up.
			if (!InitControls())
				Close();
		}

		/// <summary>
		/// 화면을 열었따
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MdiChildCommon_ContentRendered(object sender, EventArgs e)
		{
			// The view/use permission is checked after rendering. Without it the screen closes
			// before any query runs.
			if (!GVar.Auth.CheckAuth(this.GetType().Name, DbObject.AuthorityType.VIEW_OR_USE, false, true, true))
			{
				Close();
				return;
			}

			// A customer code passed in starts a query at once. That query also runs the one-time
			// automatic publish in DataQuery when a midx was given.
			if (m_ccode != null && !m_ccode.Equals(string.Empty))
				ControlsUtil.PerformClick(btnQuery);

			// Focus goes to the customer search box whether or not a query ran.
			this.fbCustomers.Focus();
		}

		/// <summary>
		/// dock에서 close 시를 처리
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">ClosedEventArgs</param>
		private void MdiChildCommon_Closing(object sender, ItemCancelEventArgs e)
		{
			// The return-inclusion checkbox is saved only here, at closing. The combos and the
			// project checkbox save themselves each time they change.
			m_cfgForm.SetValue("기간전반품내역포함", chkContainReturns.IsChecked.ToString());

			ClosingCommon(m_cfgForm);
			this.dataGrid1.MjSaveLayout();
		}

		/// <summary>
		/// 단축키 처리.
		/// </summary>
		/// <param name="sender">View or Window 객체</param>
		/// <param name="e">KeyEventArgs</param>
		private void MdiChildCommon_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Each key acts only when no modifier is held: F7 publish, F4 cancel publish, F8
			// Excel, F9 print settings, F5 query, Escape close. Marking the event handled stops it
			// from reaching other controls.
			switch (e.Key)
			{
				case Key.F7:
					if (Keyboard.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnPublish);
						e.Handled = true;
					}
					break;

				case Key.F4:
					if (Keyboard.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnCancelPublish);
						e.Handled = true;
					}
					break;

				case Key.F8:
					if (Keyboard.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnExcel);
						e.Handled = true;
					}
					break;

				case Key.F9:
					if (Keyboard.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnPrintSettings);
						e.Handled = true;
					}
					break;

				case Key.F5:
					if (Keyboard.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnQuery);
						e.Handled = true;
					}
					break;

				case Key.Escape:
					if (Keyboard.Modifiers == ModifierKeys.None)
					{
						ControlsUtil.PerformClick(btnClose);
						e.Handled = true;
					}
					break;
			}
		}

		/// <summary>
		/// '발행' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnPublish_Click(object sender, RoutedEventArgs e)
		{
			Publish();
		}

		/// <summary>
		/// '발행취소' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnCancelPublish_Click(object sender, RoutedEventArgs e)
		{
			// Cancelling a publish needs delete permission, not just view permission.
			if (!GVar.Auth.CheckAuth(GetType().Name, DbObject.AuthorityType.DEL, false, true, true))
				return;

			if (this.m_dtTable == null)
			{
				MsgBox.ShowInformation("발행취소 내역이 선택되지 않았습니다.");
				return;
			}

			if (dataGrid1.SelectedItems.Count == 0)
			{
				MsgBox.ShowInformation("발행취소할 자료를 선택하여 주십시오!");
				return;
			}

			// ReceiptPublishCancel asks for its own Yes/No confirmation before it changes any
			// rows.
			ReceiptPublishCancel();
		}

		/// <summary>
		/// '메일 전송' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnSendEmail_Click(object sender, RoutedEventArgs e)
		{
			// The same checks run again in sendEmail after the dialog, because the email can also
			// be reached through the option result.
			if (!IsValidSendEmail())
				return;

			Mode mode                      = Mode.SEND_EMAIL;
			// Tells the option window whether the grid is showing already-published rows.
			bool prnTake                   = rdoPrnTake.IsChecked == true;

			ReceiptOptionWindow op = new ReceiptOptionWindow(mode, prnTake);
			op.Owner = Owner;

			// Only an OK result is acted on; ReceiptOptionResult then sends it to print, publish,
			// email or cancel.
			bool? result = op.ShowDialog();
			if (result == true)
				ReceiptOptionResult(op.m_Result);
		}

		/// <summary>
		/// '엑셀' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnExcel_Click(object sender, RoutedEventArgs e)
		{
			GMod.ExportToExcel(dataGrid1);
		}

		/// <summary>
		/// '출력설정' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnPrintSettings_Click(object sender, RoutedEventArgs e)
		{
			Mode mode = Mode.PRINT_SETTINGS;
			bool prnTake = rdoPrnTake.IsChecked == true;

			ReceiptOptionWindow op = new ReceiptOptionWindow(mode, prnTake);
			op.Owner = Owner;

			bool? result = op.ShowDialog();
			// Print settings go through the same result dispatch, so this dialog can also print or
			// publish.
			if (result == true)
				ReceiptOptionResult(op.m_Result);
		}

		/// <summary>
		/// '조회' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			DataQuery();
		}

		/// <summary>
		/// '닫기' 버튼 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">Button</param>
		/// <param name="e">RoutedEventArgs</param>
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// 거래처 Find창 종료시 실행할 로직.
		/// </summary>
		/// <param name="sender">FindBox</param>
		/// <param name="succ">성공 여부</param>
		private void fbCustomers_AfterFind(object sender, bool succ)
		{
			// A failed or cleared find drops the single-slip filter and resets the project
			// search's customer to 0. It returns without running a query.
			if (!succ)
			{
				m_midx = -1;
				if (GVar.ConfigDB.AddonProjectManage)
				{
					m_parm.CCode = 0;
					fbProject.Parms = m_parm;
				}

				return;
			}

			// On success the project box is cleared and its search is limited to the chosen
			// customer. fbCustomers.Code has to hold an integer here for int.Parse.
			if (succ && !(fbCustomers.Text.Equals(string.Empty)) && GVar.ConfigDB.AddonProjectManage)
			{
				fbProject.ClearTextAndCode();
				m_parm.CCode = int.Parse(fbCustomers.Code);
				fbProject.Parms = m_parm;
			}

			// The !succ case has already returned, so this branch always runs and clears the
			// single-slip filter before the query.
			if (succ || fbCustomers.Text.Equals(string.Empty))//거래처를 찾거나 검색조건이 초기화되었을때
			{
				m_midx = -1; 
			}

			ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// 분류1 콤보박스 선택시 실행될 로직.
		/// </summary>
		/// <param name="sender">ComboBox</param>
		/// <param name="e">SelectionChangedEventArgs</param>
		private void cmbCustCate_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An empty RemovedItems is the first selection made while filling the combo. That
			// selection neither saves nor queries; only later changes do.
			if (e.RemovedItems.Count == 0)
				return;

			// With no selection, the stored value is written back unchanged, "-1" when nothing was
			// stored.
			if (this.cmbCustCate.SelectedValue != null)
				m_cfgForm.SetValue("거래명세표_분류변경", this.cmbCustCate.SelectedValue.ToString());
			else
				m_cfgForm.SetValue("거래명세표_분류변경", m_cfgForm.GetValue("거래명세표_분류변경", "-1"));

			ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// 분류2 콤보박스 선택시 실행될 로직.
		/// </summary>
		/// <param name="sender">ComboBox</param>
		/// <param name="e">SelectionChangedEventArgs</param>
		private void cmbCustCate2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Same pattern as category 1, stored under the key for category 2.
			if (e.RemovedItems.Count == 0)
				return;

			if (this.cmbCustCate2.SelectedValue != null)
				m_cfgForm.SetValue("거래명세표_분류변경2", this.cmbCustCate2.SelectedValue.ToString());
			else
				m_cfgForm.SetValue("거래명세표_분류변경2", m_cfgForm.GetValue("거래명세표_분류변경2", "-1"));

			ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// 분류3 콤보박스 선택시 실행될 로직.
		/// </summary>
		/// <param name="sender">ComboBox</param>
		/// <param name="e">SelectionChangedEventArgs</param>
		private void cmbCustCate3_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Same pattern as category 1, stored under the key for category 3.
			if (e.RemovedItems.Count == 0)
				return;

			if (this.cmbCustCate3.SelectedValue != null)
				m_cfgForm.SetValue("거래명세표_분류변경3", this.cmbCustCate3.SelectedValue.ToString());
			else
				m_cfgForm.SetValue("거래명세표_분류변경3", m_cfgForm.GetValue("거래명세표_분류변경3", "-1"));

			ControlsUtil.PerformClick(btnQuery);
		}
			
		/// <summary>
		/// 담당자 Find창 종료시 실행할 로직.
		/// </summary>
		/// <param name="sender">FindBox</param>
		/// <param name="succ">성공한 여부</param>
		private void fbEmployees_AfterFind(object sender, bool succ)
		{
		}

		/// <summary>
		/// '발행' 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">RadioButton</param>
		/// <param name="e">RoutedEventArgs</param>
		private void rdoPrnStand_Click(object sender, RoutedEventArgs e)
		{
			// Pending mode: the cancel button is hidden, the panel takes the SALE background, and
			// the requery lists rows with receipt_yn = 0.
			btnCancelPublish.IsEnabled = false;
			btnCancelPublish.Visibility = Visibility.Collapsed;
			ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
			ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// '발행취소' 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">RadioButton</param>
		/// <param name="e">RoutedEventArgs</param>
		private void rdoPrnTake_Click(object sender, RoutedEventArgs e)
		{
			// Published mode: the cancel button is shown, the panel takes the BUY background, and
			// the requery lists rows with receipt_yn = true.
			btnCancelPublish.IsEnabled = true;
			btnCancelPublish.Visibility = Visibility.Visible;
            ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
            ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// '기간전반품내역표시' 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">CheckBox</param>
		/// <param name="e">RoutedEventArgs</param>
		private void chkContainReturns_Click(object sender, RoutedEventArgs e)
		{
			// Click args that carry no routed event are ignored, so they do not trigger a query.
			if (e.RoutedEvent == null) return;

			ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// '업체별조회' 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">CheckBox</param>
		/// <param name="e">RoutedEventArgs</param>
		private void chkCustomerSearch_Click(object sender, RoutedEventArgs e)
		{
			if (e.RoutedEvent == null) return;

			// Per-customer mode shows the deal-number column and hides company name. DataQuery
			// then groups by cust_alias instead of dealnum, and GetPrintData builds one receipt
			// per ccode instead of per midx.
			if (chkCustomerSearch.IsChecked == true)
			{
				col_dealnum.Visible = true;
				col_dealnum.ShowInColumnChooser = true;
				col_comp_name.Visible = false;
				col_comp_name.ShowInColumnChooser = false;
			}
            else
			{
				col_dealnum.Visible = false;
				col_dealnum.ShowInColumnChooser = false;
				col_comp_name.Visible = true;
				col_comp_name.ShowInColumnChooser = true;
			}

            ControlsUtil.PerformClick(btnQuery);
		}

		/// <summary>
		/// '프로젝트별 조회' 클릭시 실행할 로직.
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">RoutedEventArgs</param>
		private void chkShowProject_Click(object sender, RoutedEventArgs e)
		{
			if (e.RoutedEvent == null) return;

			// Saved at once so the next InitControls restores it.
			m_cfgForm.SetValue("거래명세표_프로젝트별조회", chkShowProject.IsChecked.ToString());

			// The project name column is hidden while checked, because DataQuery groups on it at
			// level 1 instead.
			if (chkShowProject.IsChecked == true)
			{
				col_const_name.Visible = false;
				col_const_name.ShowInColumnChooser = false;
			}
            else
			{
				col_const_name.Visible = true;
				col_const_name.ShowInColumnChooser = true;
			}

            ControlsUtil.PerformClick(btnQuery);
		}


		#endregion

		#region 메서드

		/// <summary>
		/// 발행 가능 여부를 확인한 뒤 발행 옵션 창을 띄운다.
		/// </summary>
		private void Publish()
		{
			// Only the wording of the messages below depends on mode: pending rows or published
			// rows.
			string target = rdoPrnStand.IsChecked == true ? "발행대기건" : "발행내역건";

			if (m_dtTable == null)
			{
				MsgBox.ShowInformation(string.Format("{0}이 조회되지 않았습니다!", target));
				return;
			}

			if (dataGrid1.SelectedItems.Count == 0)
			{
				MsgBox.ShowInformation(string.Format("{0}이 선택되지 않았습니다.", target));
				return;
			}

			// With exactly one row selected, a zero tot_amt is refused here when zero-amount
			// printing is off. With several rows, zero-amount lines are filtered later in
			// GetPrintData instead.
			if (dataGrid1.SelectedItems.Count == 1)
			{
				m_receiptOptions = new ReceiptOptionWindow();
				foreach (DataRowView dv in dataGrid1.SelectedItems)
				{
					// The unboxing cast needs tot_amt to come back from the database as a double.
					if (!m_receiptOptions.IsPrintZeroAmount && (double)dv.Row["tot_amt"] == 0)
					{
						MsgBox.ShowInformation(string.Format("{0}이 1건이며 금액 0이면 출력이 안되는 설정이 되어 있습니다.", target));
						return;
					}
				}
			}

			// Counts the print queues on the local print server. With none, the option window
			// never opens.
			int printerCount = new PrintServer().GetPrintQueues().Count();
			if (printerCount == 0)
			{
				MsgBox.ShowInformation("내 컴퓨터에 설치된 프린터를 찾을 수 없습니다.");
				return;
			}

			bool prnTake = rdoPrnTake.IsChecked == true;

			// The dialog is told whether the grid shows published rows, so it can offer the
			// matching actions.
			ReceiptOptionWindow op = new ReceiptOptionWindow(Mode.PUBLISH, prnTake);
			op.Owner = Owner;

			bool? result = op.ShowDialog();
			if (result == true)
				ReceiptOptionResult(op.m_Result);
		}

		/// <summary>
		/// Controls 초기화
		/// </summary>
		private bool InitControls()
		{
			// LoadedCommon is the only step that can fail this method; everything after it always
			// returns true.
			if (!LoadedCommon(m_cfgForm))
				return false;

			// Each combo is filled from its category table, and the saved value is preselected
			// ("-1" when none is stored).
			FillComboBoxUtil.Fill(this.cmbCustCate,  DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category"), "분류1", m_cfgForm.GetValue("거래명세표_분류변경", "-1"));
			FillComboBoxUtil.Fill(this.cmbCustCate2, DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category2"), "분류2", m_cfgForm.GetValue("거래명세표_분류변경2", "-1"));
			FillComboBoxUtil.Fill(this.cmbCustCate3, DbObject.CustomerCategoryTable.GetFillComboBoxData("customer_category3"), "분류3", m_cfgForm.GetValue("거래명세표_분류변경3", "-1"));

			// Index 0 filters by the customer's assigned staff (d.charge_code) and index 1 by the
			// line's charge staff (b.charge_code), as GetSelectSql reads it.
			List<KeyValuePair<int, string>> dt = new List<KeyValuePair<int, string>>();
			dt.Add(new KeyValuePair<int, string>(0, "담당:"));
			dt.Add(new KeyValuePair<int, string>(1, "실적:"));
			CmbUserType.ItemsSource = dt;
			// The saved index must parse as an integer; "0" is the default.
			CmbUserType.SelectedIndex = int.Parse(m_cfgForm.GetValue("거래명세표_담당자구분", "0"));

			//기간전반품내역포함
			chkContainReturns.IsChecked = bool.Parse(m_cfgForm.GetValue("기간전반품내역포함", false.ToString()));

			// With the project add-on, the project checkbox and find panel are shown, and m_parm
			// starts with CCode -1 for the login office.
			if (GVar.ConfigDB.AddonProjectManage)
			{
				chkShowProject.Visibility = Visibility.Visible;
				chkShowProject.IsChecked = bool.Parse(m_cfgForm.GetValue("거래명세표_프로젝트별조회", "False"));

				m_parm = new ProjectFindWindow.Params("");
				m_parm.Ocode = GVar.LoginUser.OfficeCode;
				m_parm.CCode = -1;
				fbProject.Parms = m_parm;
				pnlFbProject.Visibility = Visibility.Visible;
				// Column visibility mirrors the saved project checkbox, as in
				// chkShowProject_Click.
				if (chkShowProject.IsChecked == true)
				{
					col_const_name.Visible = false;
					col_const_name.ShowInColumnChooser = false;
				}
                else
				{
					col_const_name.Visible = true;
					col_const_name.ShowInColumnChooser = true;
				}
            }
            else
			{
				// Without the add-on, the project column is always hidden and m_parm stays null.
				// fbCustomers_AfterFind touches m_parm only under the same add-on check.
				chkShowProject.Visibility = Visibility.Collapsed;
				pnlFbProject.Visibility = Visibility.Collapsed;
				col_const_name.Visible = false;
				col_const_name.ShowInColumnChooser = false;
            }

			// The grid columns and summaries are set before InitControlsDetail applies the
			// passed-in customer, date and mode.
			InitSpread();
			InitControlsDetail();

			return true;
		}

		/// <summary>
		/// Spread 초기화
		/// </summary>
		private void InitSpread()
		{
			// The SUM style comes first; the numeric formats and summaries below are added on top
			// of it.
			dataGrid1.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.SUM);

			// Quantity columns use the configured quantity decimals, and money columns use the
			// price decimals.
			dataGrid1.SetColumnTypeNumber("qty",     GVar.ConfigDB.OptQtyDecNum,   false);
			dataGrid1.SetColumnTypeNumber("price",   GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.SetColumnTypeNumber("vat",     GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.SetColumnTypeNumber("dc",      GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.SetColumnTypeNumber("tot_amt", GVar.ConfigDB.OptPriceDecNum, false);

			// Group summaries give subtotals per dealnum or customer group, and per project group
			// when grouped by project.
			dataGrid1.AddGroupSummary("qty",     GVar.ConfigDB.OptQtyDecNum,   false);
			dataGrid1.AddGroupSummary("price",   GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.AddGroupSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.AddGroupSummary("vat",     GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.AddGroupSummary("dc",      GVar.ConfigDB.OptPriceDecNum, false);
			dataGrid1.AddGroupSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum, false);

			dataGrid1.AddTotalSummary("qty",     GVar.ConfigDB.OptQtyDecNum,   DevExpress.Data.SummaryItemType.Sum);
			dataGrid1.AddTotalSummary("price",   GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum);
			dataGrid1.AddTotalSummary("sup_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum);
			dataGrid1.AddTotalSummary("vat",     GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum);
			dataGrid1.AddTotalSummary("dc",      GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum);
			dataGrid1.AddTotalSummary("tot_amt", GVar.ConfigDB.OptPriceDecNum, DevExpress.Data.SummaryItemType.Sum);

			// Box and piece columns are hidden unless box use is on, and only then get group and
			// total sums.
			dataGrid1.SetColumnHidden("box_qty", !GVar.IsBoxUse);
			dataGrid1.SetColumnHidden("pce_qty", !GVar.IsBoxUse);
			dataGrid1.SetColumnTypeNumber("box_qty", 0, false);
			dataGrid1.SetColumnTypeNumber("pce_qty", 0, false);
			if (GVar.IsBoxUse)
			{
				dataGrid1.AddGroupSummary("box_qty", GVar.ConfigDB.OptQtyDecNum, false);
				dataGrid1.AddTotalSummary("box_qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Sum);
				dataGrid1.AddGroupSummary("pce_qty", GVar.ConfigDB.OptQtyDecNum, false);
				dataGrid1.AddTotalSummary("pce_qty", GVar.ConfigDB.OptQtyDecNum, DevExpress.Data.SummaryItemType.Sum);
			}
		}

		/// <summary>
		/// Controls 상세 설정.
		/// </summary>
		private void InitControlsDetail()
		{
			// Multi-select lets the customer box return ResultMutiCode. GetSelectSql appends that
			// value directly after "a.ccode", so it must finish a predicate on that column.
			CustomersFindWindow.Params parm = new CustomersFindWindow.Params("");
			parm.Ocode = GVar.LoginUser.OfficeCode;
			parm.BizMode = m_bizMode;
			parm.IsAllowMultiSelect = true;
			fbCustomers.Parms = parm;

			// Presets the customer search box with the code and name passed to the constructor.
			fbCustomers.SetTextCode(m_ccode, m_compName);

			// Both ends of the range take the trade date, so a passed-in date queries that single
			// day.
			if (!m_tradeDate.Equals(string.Empty))
			{
				this.dtpDate.SelectedDate1 = DateTime.Parse(m_tradeDate);
				this.dtpDate.SelectedDate2 = DateTime.Parse(m_tradeDate);
			}

			// Whether the screen opens in published or pending mode comes from m_isPrint, with the
			// same button and background changes as the radio handlers.
			if (m_isPrint)
			{
				this.rdoPrnStand.IsChecked = false;
				this.rdoPrnTake.IsChecked = true;
				btnCancelPublish.IsEnabled = true;
				btnCancelPublish.Visibility = Visibility.Visible;
				ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY);
			}
			else
			{
				this.rdoPrnStand.IsChecked = true;
				this.rdoPrnTake.IsChecked = false;
				btnCancelPublish.IsEnabled = false;
				btnCancelPublish.Visibility = Visibility.Collapsed;
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE);
            }

			// Applies the current per-customer checkbox state to the columns, as
			// chkCustomerSearch_Click does.
			if (chkCustomerSearch.IsChecked == true)
			{
				col_dealnum.Visible = true;
				col_dealnum.ShowInColumnChooser = true;
				col_comp_name.Visible = false;
				col_comp_name.ShowInColumnChooser = false;
			}
            else
			{
				col_dealnum.Visible = false;
				col_dealnum.ShowInColumnChooser = false;
				col_comp_name.Visible = true;
				col_comp_name.ShowInColumnChooser = true;
			}
        }

		/// <summary>
		/// SELECT SQL문을 작성하여 DataGrid에 표시.
		/// </summary>
		private void DataQuery()
		{
			// The selection is cleared before reloading, so no selection is left over from the old
			// rows.
			dataGrid1.SelectedItems.Clear();

			string sql = string.Empty;
			sql = GetSelectSql();

			// Ordering by midx then seq keeps each slip's lines together and in line order for
			// grouping and for GetPrintData's scan.
			sql += " ORDER BY a.midx, a.seq ";

			// The previous table is disposed before it is replaced, after the grid selection was
			// already cleared.
			if (m_dtTable != null)
				m_dtTable.Dispose();

			m_dtTable = GVar.Db.GetDataTable(sql);
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "mkey" });

			// Turns the customer's print_recvbl code into display text in the empty
			// print_recvbl_state column. Values other than 0, 1 and 2 leave it empty.
			for (int i = 0; i < m_dtTable.Rows.Count; i++)
			{
				switch (m_dtTable.Rows[i]["print_recvbl"].ToString())
				{
					case "0":
						m_dtTable.Rows[i]["print_recvbl_state"] = "기본";
						break;
					case "1":
						m_dtTable.Rows[i]["print_recvbl_state"] = "항상";
						break;
					case "2":
						m_dtTable.Rows[i]["print_recvbl_state"] = "공란";
						break;
				}
			}

			// Grouping is cleared and set again below, so each query starts from the current
			// checkbox state.
			dataGrid1.ItemsSource = m_dtTable;
			dataGrid1.ClearGrouping();

			// With no rows, only a floating message is shown; grouping and the automatic publish
			// are skipped.
			if (m_dtTable.Rows.Count == 0) // 조회 결과 없음.
			{
				FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
				return;
			}

			// Level-0 grouping is by customer in per-customer mode and by deal number otherwise,
			// matching the keys GetPrintData uses.
			if (chkCustomerSearch.IsChecked == true)
				col_cust_alias.GroupIndex = 0;
			else
				col_dealnum.GroupIndex = 0;

			// The project becomes the second grouping level only when the project checkbox is on.
			if (chkShowProject.IsChecked == true)
				col_const_name.GroupIndex = 1;

			dataGrid1.ExpandAllGroups();
			dataGrid1.View.Focus();

			//m_midx != -1이고, 한번만 하게끔 처리 한 후 POS 출력옵션에 따라 동작 설정
			if (m_midx != -1 && m_isCreated == false)
			{
				dataGrid1.BeginSelection();
				dataGrid1.SelectAll();
				dataGrid1.EndSelection();

				// Both flags are set before Publish, so a requery started from the publish path
				// cannot run this block again.
				m_isCreated = true;
				m_midx = -1;

				Publish();

				// Only the first automatic publish minimizes the main window, because m_isPos is
				// cleared right away.
				if (m_isPos)
				{
					m_isPos = false;
					((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Minimized;
				}
			}
		}

		/// <summary>
		/// 조회 조건에 따라 SQL문 생성
		/// </summary>
		/// <returns>생성된 SQL문</returns>
		private string GetSelectSql()
		{
			// Builds a nested Access-style SQL text; every value is formatted straight into the
			// string.
			string sql        = string.Empty;
			string join       = string.Empty;

			// Access needs nested joins wrapped in parentheses. There is one "(" per join, ten
			// always, plus one for the constrt join that only the project add-on adds.
			if (GVar.ConfigDB.AddonProjectManage)
				join += "(";

			// The outer SELECT wraps the inner query and adds a constant mkey column; the alias is
			// closed by " ) AS a" at the end.
			sql += "SELECT 0 AS mkey, a.* FROM (";
			sql += "SELECT ";
			sql += " a.midx, a.dealseq, a.dealnum, a.ccode, a.ocode, a.dealdate, a.receipt_yn";
			sql += ", a.remarks as slip_bigo";
			sql += ", a.data_created";
			sql += ", a.email_send_date";
			sql += ", b.seq, b.charge_code, b.pname, b.pnorm, b.qty, b.price, b.sup_amt, b.vat, b.dc, b.tot_amt, b.remarks, b.tax_type";
			sql += ", b.box_qty, b.pce_qty";
			sql += ", d.code1 AS cust_code1, d.code2 AS cust_code2, d.biztype AS cust_biztype, d.comp_name, d.comp_alias, d.ceo_name AS cust_ceo_name";
			sql += ", d.comp_sn AS cust_comp_sn, d.addr_m AS cust_addr_m, d.addr_d AS cust_addr_d, d.telno AS cust_telno, d.biz_status AS cust_biz_status";
			sql += ", d.biz_item AS cust_biz_item, d.hpno AS cust_hpno, d.faxno AS cust_faxno, d.email AS cust_email";
			// print_recvbl_state is an empty placeholder column that DataQuery fills in after
			// loading.
			sql += ", d.cust_cate_code, d.cust_cate2_code, d.cust_cate3_code, d.remarks AS cust_remarks, d.cur_recvbl, d.print_recvbl, '' AS print_recvbl_state";
			sql += ", e.code AS prod_code, e.code1 AS prod_code1, e.code2 AS prod_code2, e.pce_bcode1 AS prod_bcode, e.unit AS prod_unit, e.remarks AS prod_remarks";
			sql += ", m.loadplace_min AS prod_loadplace";
			sql += ", g.name AS cust_cate_name";
			sql += ", h.name AS cust_cate2_name";
			sql += ", i.name AS cust_cate3_name";
			sql += ", j.name AS charge_name";
			sql += ", k.qty AS current_qty";
			// gcode, const_name and const_alias exist only with the add-on. GetPrintData reads
			// gcode only when the add-on and the project checkbox are both on.
			if (GVar.ConfigDB.AddonProjectManage)
			{
				sql += ", b.gcode, l.const_name, CONCAT('[', b.gcode, '] ', l.const_name) AS const_alias";
			}
			// cust_alias looks like "[code1] company name" and is the per-customer grouping
			// column.
			sql += ", CONCAT('[', d.code1, '] ', d.comp_name) AS cust_alias";
			sql += " FROM ";
			join += "((((((((((" + m_table1M + " AS a";
			join += string.Format(" INNER JOIN {0} AS b ON a.midx = b.midx)", m_table1D);
			// These INNER JOINs drop any detail line whose customer, product, product office row,
			// the customer's three categories or charge employee has no match.
			join += " INNER JOIN customers AS d ON a.ccode = d.code)";
			join += " INNER JOIN product_m AS e ON b.pcode = e.code)";
			join += " INNER JOIN product_d AS f ON b.pcode = f.pcode AND a.ocode = f.ocode)";
			join += " INNER JOIN customer_category AS g ON d.cust_cate_code = g.code)";
			join += " INNER JOIN customer_category2 AS h ON d.cust_cate2_code = h.code)";
			join += " INNER JOIN customer_category3 AS i ON d.cust_cate3_code = i.code)";
			join += " INNER JOIN employees AS j ON b.charge_code = j.code)";
			// The stock LEFT JOIN keeps lines that have no stock row for the login office;
			// current_qty is then null.
			join += string.Format(" LEFT JOIN stock_current AS k ON (b.pcode = k.pcode AND b.scode = k.scode AND k.ocode = {0}))", GVar.LoginUser.OfficeCode);
			if (GVar.ConfigDB.AddonProjectManage)
			{
				join += " LEFT JOIN constrt AS l ON (b.gcode = l.code))";
			}
			join += " LEFT JOIN (SELECT ocode, pcode, MIN(scode) AS scode_min, MIN(loadplace) AS loadplace_min FROM product_loadplace GROUP BY ocode, pcode) AS m ON f.pcode = m.pcode AND f.ocode = m.ocode)";
			sql += join;

			// Every condition starts with " AND". Substring(4) later removes the first " AND"
			// before WHERE is added.
			string condition = string.Empty;

			// 조회 조건(ccode, strDate, endDate, chargeCode 등등)
			if (m_midx != -1)//출력 실행시
			{
				condition += string.Format(" AND a.midx = {0}", m_midx);
			}
			// A multi-select result wins; otherwise a single selected code gives an equality
			// filter, and an empty code adds no filter.
			if (fbCustomers.ResultMutiCode == "" || fbCustomers.ResultMutiCode == null)
			{
				if (!fbCustomers.Code.Equals(string.Empty) && fbCustomers.Code != null)
				{
					condition += string.Format(" AND a.ccode = {0}", fbCustomers.Code);
				}
			}
			else
			{
				condition += string.Format(" AND a.ccode {0}", fbCustomers.ResultMutiCode);
			}

			// SelectedIndex 0 adds no filter; any later item filters by its SelectedValue.
			if (cmbCustCate.SelectedIndex > 0)
			{
				condition += string.Format(" AND d.cust_cate_code = {0}", cmbCustCate.SelectedValue);
			}

			if (cmbCustCate2.SelectedIndex > 0)
			{
				condition += string.Format(" AND d.cust_cate2_code = {0}", cmbCustCate2.SelectedValue);
			}

			if (cmbCustCate3.SelectedIndex > 0)
			{
				condition += string.Format(" AND d.cust_cate3_code = {0}", cmbCustCate3.SelectedValue);
			}

			// The staff filter uses the customer's assigned staff or the line's charge staff,
			// depending on CmbUserType.
			if (!fbEmployees.Code.Equals(string.Empty) && fbEmployees.Code != null)
			{
				if (CmbUserType.SelectedIndex == 0)
				{
					condition += string.Format(" AND d.charge_code = {0}", this.fbEmployees.Code);
				}
				else
				{
					condition += string.Format(" AND b.charge_code = {0}", this.fbEmployees.Code);
				}
			}

			// Pending mode lists unpublished slips, published mode published ones.
			if (rdoPrnStand.IsChecked == true)
			{
				condition += " AND a.receipt_yn = 0";
			}
			else
			{
				condition += " AND a.receipt_yn = true";
			}

			if (chkContainReturns.IsChecked == true)
			{
				// # marks Access date literals. Text1 and Text2 are strings, so the yyyy-MM-dd
				// format spec has no effect and the text goes in as it is. Lines with negative
				// quantity dated before the range are also included.
				condition += string.Format(" AND (a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
				condition += string.Format(" OR (a.dealdate < #{0:yyyy-MM-dd}# AND b.qty < 0 ", dtpDate.Text1);
				condition += "))";
			}
			else
			{
				condition += string.Format(" AND a.dealdate between #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}#", dtpDate.Text1, dtpDate.Text2);
			}

			if (!GVar.LoginUser.IsAdmin)
			{
				condition += string.Format(" AND a.ocode = {0}", GVar.LoginUser.OfficeCode);
			}

			// A selected project limits the query to detail lines with that gcode.
			if (fbProject.Code != string.Empty)
			{
				condition += " AND b.gcode = " + fbProject.Code;
			}

			condition += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
			// condition is never empty here, because the office filter was just appended.
			if (condition != string.Empty)
				sql += " WHERE " + condition.Substring(4);

			// Closes the derived table opened by the outer SELECT.
			sql += " ) AS a";

			return sql;
		}

		/// <summary>
		/// 화면 재활용시
		/// </summary>
		/// <param name="_bizMode">매출매입</param>
		/// <param name="_tradeDate">일자</param>
		/// <param name="_ccode">거래처코드</param>
		/// <param name="_compName">거래처명</param>
		/// <param name="_midx">거래일련번호</param>
		/// <param name="_isPrint">프린트 바로 실행 여부</param>
		public void SetResult(BizMode _bizMode, string _tradeDate = "", string _ccode = "", string _compName = "", int _midx = -1, bool _isPrint = false)
		{
			// Reuses an open screen with new arguments. It repeats the constructor's table and
			// title setup, but m_isPos is not touched.
			m_bizMode = _bizMode;
			if (m_bizMode.Equals(BizMode.SALE))
			{
				m_table1M = "sale_m";
				m_table1D = "sale_d";
				m_table2  = "receive";
				this.Title = "거래명세표 - 매출";
				// Each call appends the mode suffix to Name again.
				this.Name += BizMode.SALE.ToString();
			}
			else
			{
				this.Title     = "거래명세표 - 매입";
				this.m_table1M = "buy_m";
				this.m_table1D = "buy_d";
				this.m_table2  = "payment";
				this.Name     += BizMode.BUY.ToString();
			}
			m_tradeDate = _tradeDate;
			m_ccode = _ccode;
			m_compName = _compName;
			m_midx = _midx;
			m_isPrint = _isPrint;
			// Clearing m_isCreated lets the automatic publish in DataQuery run again for the new
			// midx.
			m_isCreated = false;

			DataQuery();
		}

		/// <summary>
		/// 거래명세표 옵션 결과 처리.
		/// </summary>
		/// <param name="_result">발행 옵션 결과</param>
		private void ReceiptOptionResult(ReceiptOptionWindow.Result _result)
		{
			// Results without a case here are ignored. PUBLISH_PRINT prints first, and
			// ReceiptPrint publishes only after an OK preview in pending mode.
			switch (_result)
			{
				case ReceiptOptionWindow.Result.PUBLISH_PRINT:
					ReceiptPrint();
					break;

				case ReceiptOptionWindow.Result.PUBLISH:
					ReceiptPublish();
					break;

				case ReceiptOptionWindow.Result.EMAIL_SEND:
					sendEmail();
					break;

				case ReceiptOptionWindow.Result.PUBLISH_CANCEL:
					ReceiptPublishCancel();
					break;

				default:
					break;
			}

			// The payment pairs gathered during this action are cleared, so the next print or
			// publish starts with none.
			m_NidxList.Clear();
		}

		/// <summary>
		/// Pos를 통한 거래명세표를 출력 한다.
		/// </summary>
		/// <param name="_key">주문번호</param>
		/// <returns>출력성공 여부</returns>
		public bool PosPrint(string _key)
		{
			return true;
		}

		/// <summary>
		/// 조회 결과값의 midx를 리스트로 리턴
		/// </summary>
		/// <param name="_ccode">거래처 코드값</param>
		/// <param name="_dealdate">거래일</param>
		/// <param name="_midx">거래일련번호</param>
		/// <param name="_prevNidxKeyList">거래입금일련번호 리스트</param>
		/// <returns>거래입금일런번호 리스트</returns>
		private double GetReceiveNidxList(int _ccode, string _dealdate, int _midx, ref List<int> _prevNidxKeyList, DateTime _data_created, bool _bProject = false, int _gcode = 0 )
		{
			// Returns the sum of payment totals tied to one slip, and adds their nidx values to
			// the caller's running list and to m_NidxList.
			string sql        = string.Empty;
			string strNidxKey = string.Empty;
			double total      = 0;

			// Payments already claimed by earlier receipts in the same run are joined as "5, 9, ",
			// then trimmed to "5, 9", so they can be excluded below.
			if (_prevNidxKeyList.Count > 0)
			{
				for (int i = 0; i < _prevNidxKeyList.Count; i++)
				{
					strNidxKey += _prevNidxKeyList[i] + ", ";
				}
			}

			if (strNidxKey != "")
				strNidxKey = strNidxKey.Substring(0, strNidxKey.Length - 2);

			DataRow preMIdxInfo = null;
			// Looks up a later slip (greater midx) of the same customer, or of the same customer
			// and project. Its creation time can cap the window for this slip's payments.
			if (_bProject)
			{
				sql += string.Format("SELECT  TOP 1 a.dealdate, a.data_created, a.ccode FROM {0} AS a, {1} AS b WHERE a.midx = b.midx AND a.midx > {2} AND a.ccode = {3}",
					m_table1M, m_table1D, _midx, _ccode);
				sql += string.Format(" AND b.gcode = {0}",
					_gcode);
			}
			else
			{
				sql += string.Format("SELECT  TOP 1 dealdate, data_created, ccode FROM {0} WHERE midx > {1} AND ccode = {2}",
					m_table1M, _midx, _ccode);
			}
			preMIdxInfo = GVar.Db.GetDataRow(sql);

			sql = string.Empty;
			// Null payment totals are read as 0.
			sql += "SELECT nidx, IIF(ISNULL(total), 0, total) as total, data_updated";
			sql += " FROM " + m_table2;

			// Base group: payments on the slip's deal date (its first ten characters) that are not
			// yet linked (dealidx2 = 0), for this customer.
			sql += string.Format(" WHERE (dealdate = #{0:yyyy-MM-dd HH:mm:ss}# AND dealidx2 = 0 AND ccode = {1}",
				_dealdate.Substring(0, 10), _ccode);


			// When a later slip is found for this customer, payments created between this slip and
			// that one count; otherwise everything created from this slip onward counts.
			if (preMIdxInfo != null) 
			{
				if (Convert.ToInt32(preMIdxInfo["ccode"]) == _ccode)
				{
					sql += string.Format(" AND data_created BETWEEN #{0:yyyy-MM-dd HH:mm:ss}# AND #{1:yyyy-MM-dd HH:mm:ss}#", _data_created, Convert.ToDateTime(preMIdxInfo["data_created"]));
				}
				else
				{
					sql += string.Format(" AND data_created >= #{0:yyyy-MM-dd HH:mm:ss}#", _data_created);
				}
			}
			else
			{
				sql += string.Format(" AND data_created >= #{0:yyyy-MM-dd HH:mm:ss}#", _data_created);
			}

			// Skips payments already claimed for another receipt in the same print run.
			if (strNidxKey != "")
			{
				sql += string.Format(" AND nidx NOT IN ({0})",
					strNidxKey);
			}

			// Closes the base group. The OR adds payments already linked to this slip through
			// dealidx or dealidx2, whatever their date; with projects, both parts also require the
			// gcode.
			if (_bProject)
			{
				sql += string.Format("AND gcode = {1}) OR ((dealidx = {0} OR dealidx2 = {0}) AND gcode = {1})",
				 _midx, _gcode);
			}
			else
			{
				sql += string.Format(") OR dealidx = {0} OR dealidx2 = {0}",
					_midx);
			}

			DataTable dt = GVar.Db.GetDataTable(sql);

			string nidxsql = string.Empty;

			// Each payment row adds its id once to the shared list, adds its total to the return
			// value, and is collected into nidxsql.
			if (dt != null)
			{
				foreach(DataRow row in dt.Rows)
				{
					if(!(_prevNidxKeyList.Contains(Convert.ToInt32(row["nidx"]))))
					{
						_prevNidxKeyList.Add(Convert.ToInt32(row["nidx"]));
					}

					total += Convert.ToDouble(row["total"]);

					nidxsql += row["nidx"].ToString() + ", ";

				}

				// A pair is recorded only when at least one payment was found. ReceiptPublish
				// later stamps dealidx2 = midx on those nidx values.
				if (nidxsql != "")
				{
					nidxsql = nidxsql.Substring(0, nidxsql.Length - 2);

					m_NidxList.Add(new KeyValuePair<int, string>(_midx, nidxsql));
				}
			}

			return total;
		}

		/// <summary>
		/// 발행 처리.
		/// </summary>
		private void ReceiptPublish(bool _bPrnStand = true, bool _bSendEmail = false)
		{
			// With neither publish nor email requested, nothing is done.
			if (!_bPrnStand && !_bSendEmail)
				return;

			this.Cursor = Cursors.Wait;

			List<int> midx_List      = new List<int>();
			List<string> dealdate_List = new List<string>();
			List<int> ccode_List     = new List<int>();
			List<DateTime> data_created_list = new List<DateTime>();
			List<int> prevNidxKeyList  = new List<int>();
			bool isSameCustomer        = false;

			// A non-empty m_NidxList means GetPrintData already gathered payments during the print
			// or email just done, so the per-slip gathering below is skipped and payments are not
			// collected twice.
			if (m_NidxList.Count > 0)
				isSameCustomer = true;

			// Selected items are detail lines. They are reduced to distinct midx values, and the
			// first line's date, customer and creation time go into parallel lists at the same
			// index.
			foreach (object selectedItem in dataGrid1.SelectedItems)
			{
				int midx = System.Convert.ToInt32(((DataRowView)selectedItem).Row["midx"]);
				if (!midx_List.Contains(midx))
				{
					midx_List.Add(midx);
					dealdate_List.Add(((DataRowView)selectedItem).Row["dealdate"].ToString());
					ccode_List.Add(System.Convert.ToInt32(((DataRowView)selectedItem).Row["ccode"]));
					data_created_list.Add(Convert.ToDateTime(((DataRowView)selectedItem).Row["data_created"]));
				}
			}

            // Email path: each slip's email_send_date is stamped. An update that affects no row
            // stops the method with an error.
            if (_bSendEmail)//메일전송일 수정
			{
				for (int i = 0; i < midx_List.Count; i++)
				{
					string sql = string.Empty;
					sql = string.Format("UPDATE {0} SET email_send_date = NOW() WHERE midx = {1}", m_table1M, midx_List[i]);

					if (GVar.Db.ExecuteNonQuery(sql) <= 0)
					{
						MsgBox.ShowError("메일전송일 수정중 오류가 발생하였습니다.");
						this.Cursor = Cursors.Arrow;
						return;
					}
				}
			}

			// Email sent from published mode only stamps the send date and requeries; publish
			// state is not touched.
			if (!_bPrnStand)
			{
				this.Cursor = Cursors.Arrow;
				DataQuery();
				return;
			}

			// Each slip is marked published with the current date. A failing update shows an error
			// and stops; slips updated before it stay updated.
			for (int i = 0; i < midx_List.Count; i++)
			{
				//해당거래일의 건수만큼 돌면서 입금NIDX값을 구해 배열에 My해준다
				string midxListsql = string.Empty;

				if(!isSameCustomer)
					GetReceiveNidxList(ccode_List[i], dealdate_List[i], midx_List[i], ref prevNidxKeyList, data_created_list[i]);

				midxListsql = string.Format("UPDATE {0} SET receipt_yn = 1, receipt_date = NOW() WHERE midx = {1}",
									   m_table1M, midx_List[i]);


				if (GVar.Db.ExecuteNonQuery(midxListsql) <= 0)
				{
					MsgBox.ShowError("발행 중 오류가 발생하였습니다.");
					Cursor = Cursors.Arrow;
					return;
				}
			}

			// Links the gathered payments to their slip by setting dealidx2 to the slip's midx.
			for(int i = 0; i < m_NidxList.Count; i++)
			{
				string nidxListsql = string.Empty;

				nidxListsql += string.Format("UPDATE {0} SET dealidx2 = {1} WHERE nidx IN ({2})",
										m_table2, m_NidxList[i].Key, m_NidxList[i].Value);
				if (GVar.Db.ExecuteNonQuery(nidxListsql) <= 0)
				{
					MsgBox.ShowError("발행 내역의 입금정보 등록 중 오류가 발생하였습니다.");
					Cursor = Cursors.Arrow;
					return;
				}
			}

			Cursor = Cursors.Arrow;

			// Lets an open sale management screen know it needs refreshing.
			SendDataChangedMsg();

			// Switches to published mode through the radio's click handler, which also runs the
			// requery.
			this.rdoPrnTake.IsChecked = true;
			this.rdoPrnTake.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

			int firstMidx = -1;
			if (midx_List.Count > 0)
				firstMidx = midx_List[0];

			// Only the first published slip is refreshed in the edit screen, and only when that
			// screen shows that slip.
			tradeDataRefresh(firstMidx);
		}

		/// <summary>
		/// 마스터 화면 데이터 갱신
		/// </summary>
		/// <param name="_midx">마스터 of 디테일 세이브</param>
		private void tradeDataRefresh(int _midx)
		{
			// The edit screen is found by its tag name, built from the current mode.
			string grdcol = "SaleSaveUC_" + m_bizMode.ToString();

			MdiChildCommon md = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(grdcol);

			// Refreshes only when the edit screen is open and its MasterIndex equals the given
			// slip.
			if (md != null && _midx != -1 && _midx == ((SaleSaveUC)md).MasterIndex)
			{
				((SaleSaveUC)md).RefreshDataTable(_midx);
			}
		}

		/// <summary>
		/// 발행취소 처리.
		/// </summary>
		private void ReceiptPublishCancel()
		{
			// Nothing is changed unless the user answers Yes.
			if (MessageBox.Show("선택된 발행내역을 발행취소 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question)
				!= MessageBoxResult.Yes)
			{
					return;
			}

			this.Cursor = Cursors.Wait;

			List<int> midx_List = new List<int>();

			// Selected detail lines are reduced to distinct midx values.
			foreach (object selectedItem in dataGrid1.SelectedItems)
			{
				int midx = System.Convert.ToInt32(((DataRowView)selectedItem).Row["midx"]);
				if (!midx_List.Contains(midx))
				{
					midx_List.Add(midx);
				}
			}

			for (int i = 0; i < midx_List.Count; i++)
			{
				// Marks the slip unpublished and clears its publish date. A failure stops the
				// loop; slips cancelled before it stay cancelled.
				string sql = string.Format("UPDATE {0} SET receipt_yn = 0, receipt_date = null WHERE midx = {1}",
									   m_table1M, midx_List[i]);
				if (GVar.Db.ExecuteNonQuery(sql) <= 0)
				{
					MsgBox.ShowError("발행취소 중 오류가 발생하였습니다.");
					this.Cursor = Cursors.Arrow;
					return;
				}

				sql = string.Empty;
				// Unlinks this slip's payments. The row count is not checked, so a slip with no
				// linked payments does not stop the loop.
				sql += string.Format("UPDATE {0} SET dealidx2 = 0 WHERE dealidx2 = {1}",
									   m_table2, midx_List[i]);
				GVar.Db.ExecuteNonQuery(sql);
			}

			this.Cursor = Cursors.Arrow;

			SendDataChangedMsg();

			// Back to pending mode through the click handler, which requeries.
			this.rdoPrnStand.IsChecked = true;
			this.rdoPrnStand.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

			int firstMidx = -1;
			if (midx_List.Count > 0)
                firstMidx = midx_List[0];

            tradeDataRefresh(firstMidx); //편집화면 리프레시
        }

		/// <summary>
		/// 판매관리UC 갱신 메시지 전송
		/// </summary>
		private void SendDataChangedMsg()
		{
			// The sale management screen's tag name is built from the current mode, like the edit
			// screen's.
			string key = string.Format("{0}_{1}", "SaleManageUC", m_bizMode.ToString());

			SaleManageUC md = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName(key) as SaleManageUC;
			if (md == null) return;
			// Only a state of 0 is raised to 2; any other value is left as it is.
			if (md.NeedRefreshState == 0)
				md.NeedRefreshState = 2;
		}

		/// <summary>
		/// sendEmail 저장 전에 체크할 사항
		/// </summary>
		/// <returns>체크 결과</returns>
		private bool IsValidSendEmail()
		{
			// Shared by the email button and sendEmail.
			if (this.m_dtTable == null)
			{
				MsgBox.ShowInformation("발행내역이 조회되지 않았습니다!");
				return false;
			}

			// One customer must be chosen, because the recipient address is read from
			// fbCustomers.Code.
			if (fbCustomers.Code.Equals(string.Empty))
			{
				MsgBox.ShowInformation("거래처 검색창에 메일을 전송할 거래처를 선택해 주세요. \n\n메일 전송은 한번에 한 거래처씩 전송 가능합니다.");
				return false;
			}

			if (dataGrid1.SelectedItems.Count == 0)
			{
				MsgBox.ShowInformation("메일 전송할 내역이 선택되지 않았습니다.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// 이메일 발송.
		/// </summary>
		private void sendEmail()
		{
			if (!IsValidSendEmail())
				return;

			// Fresh options, plus a preview window flagged for mail sending.
			m_receiptOptions              = new ReceiptOptionWindow();
			PrintPreviewWindow ppWindows  = new PrintPreviewWindow(true);
			ppWindows.Owner               = Owner;
			ppWindows.m_PrintName         = m_receiptOptions.PrinterName;
			ppWindows.m_sendMail          = true;

			List<ReceiptPrint.PrintData> m_printDataList = new List<ReceiptPrint.PrintData>();
			int    printCount                  = 0;

			// Email always lays out 42 lines per page, whatever paper type is chosen.
			printCount = GetPrintData(m_printDataList, 42);
			if (printCount == 0)
			{
				MsgBox.ShowInformation(string.Format("현재 메일 전송될 내용이 없습니다. \n 해당건의 금액 0표시 설정 및 기타 설정을 확인 하세요."));
				return;
			}

			var printClass = new ReceiptPrint(m_receiptOptions, printCount, m_printDataList);

			printClass.PrintRcpt(ppWindows, 5, 0);

			// Sets the canvas render size before the preview is shown.
			ppWindows.pageCanvas.RenderSize = new Size(1024, 768);

		    bool? result = ppWindows.ShowDialog();

			if (result == true)
			{
				// Captures the rendered pages for the chosen customer. An empty first path means
				// the capture failed.
				string[] path = ppWindows.CaptureCanvas(PrintPreviewWindow.PrintType.FAXMAIL, new int[] { ppWindows.m_PageCount }, new string[] { fbCustomers.Text.ToString() });

				if (path[0] != string.Empty)
				{
					//캡쳐해온 거래명세표를 메일로 보낸다
					string strSendTo = string.Empty;
					string sql = string.Empty;
					// Reads the customer's email address; with no row found the recipient stays
					// empty.
					sql = string.Format("SELECT email FROM customers WHERE code = {0} ", fbCustomers.Code);
					DataRow dr = GVar.Db.GetDataRow(sql);
					if (dr != null)
					{
						strSendTo = Convert.ToString(dr["email"]);
					}

					Window swindw = new SendEmailWindow(GVar.ConfigEmail, GVar.LoginUser.OfficeName, fbCustomers.Text.ToString(), strSendTo, path[0], GVar.CRYPT_KEY, 0);
					swindw.Owner = Window.GetWindow(this);
					this.Cursor = Cursors.Arrow;
					bool? sresult = swindw.ShowDialog();
					if (sresult == true)
					{
						// After a successful send, pending mode publishes the slips and stamps the
						// email date, while published mode only stamps the date.
						bool bprntand = (bool)rdoPrnStand.IsChecked;
						ReceiptPublish(bprntand, true);
						return;
					}
				}
				else
				{
					MsgBox.ShowError("거래명세표 PDF파일 변환에 실패하였습니다.");
				}
			}

		}

		/// <summary>
		/// 출력 처리.
		/// </summary>
		private void ReceiptPrint()
		{
			// Fresh options; skip-preview and two-copy settings go to the preview window before
			// data is built.
			m_receiptOptions             = new ReceiptOptionWindow();
			PrintPreviewWindow ppWindows = new PrintPreviewWindow(true);
			ppWindows.Owner              = Owner;
			ppWindows.m_PrintName        = m_receiptOptions.PrinterName;
			if (m_receiptOptions.IsSkipPreview)
			{
				ppWindows.m_bPreviewSkip = true;
			}

			if (m_receiptOptions.IsPrintTwoSheet)
			{
				ppWindows.m_bTwoCopy = true;
			}

			List<ReceiptPrint.PrintData> m_printDataList = new List<ReceiptPrint.PrintData>();
			int printCount                               = 0;

			// Lines per page by paper type: 15 for types 0 to 3, 42 for 4 and 5, 21 for 6 to 8.
			// Any other type leaves printCount at 0, so nothing prints.
			switch (m_receiptOptions.PrintPapaerType)
			{
				case 0://a4 T양식 15줄
					printCount = GetPrintData(m_printDataList, 15);
					break;

				case 1://A4 L양식 15줄
					printCount = GetPrintData(m_printDataList, 15);
					break;

				case 2://A4 T양식 15줄 거래처 보관용
					printCount = GetPrintData(m_printDataList, 15);
					break;

				case 3://A4 L양식 15줄 거래처 보관용
					printCount = GetPrintData(m_printDataList, 15);
					break;

				case 4://A4 2부 양식 42줄
					printCount = GetPrintData(m_printDataList, 42);
					break;

				case 5://A4 프린트 양식 42줄
					printCount = GetPrintData(m_printDataList, 42);
					break;

				case 6://A5 프린트
					printCount = GetPrintData(m_printDataList, 21);
					break;

				case 7://A5 프린트 2부
					printCount = GetPrintData(m_printDataList, 21);
					break;

				case 8://Stick 용지
					printCount = GetPrintData(m_printDataList, 21);
					break;
			}

			// Zero pages means every selected line was filtered out, for example zero amounts with
			// zero printing off.
			if (printCount == 0)
			{
				MsgBox.ShowInformation(string.Format("현재 발행될 내용이 없습니다. \n 해당건의 금액 0표시 설정 및 기타 설정을 확인 하세요."));
				return;
			}

			var printClass = new ReceiptPrint(m_receiptOptions, printCount, m_printDataList);

			printClass.PrintRcpt(ppWindows, -1, 0);

		    // An OK preview publishes only in pending mode; reprinting in published mode changes
		    // nothing.
		    bool? result = ppWindows.ShowDialog();
			if (result == true)
			{
				if ((bool)rdoPrnStand.IsChecked)
				{
					ReceiptPublish();
				}
			}
		}

		/// <summary>
		/// 받는 사람 정보를 등록.
		/// </summary>
		/// <param name="_row">조회 결과 데이터 로우</param>
		/// <param name="_Toinfo">받는 사람 정보 구조체</param>
		/// <returns>받는 사람 정보 구조체</returns>
		private ReceiptPrint.ToInfo SetToInfo(DataRow _row, ReceiptPrint.ToInfo _Toinfo)
		{
			_Toinfo.Code    = _row["ccode"].ToString();
			_Toinfo.Code1   = _row["cust_code1"].ToString();
			_Toinfo.Code2   = _row["cust_code2"].ToString();
			// cust_biztype must hold an integer that casts to BizMode.
			_Toinfo.Biztype = (BizMode)Convert.ToInt32(_row["cust_biztype"]);
			_Toinfo.CompName = _row["comp_name"].ToString();
			_Toinfo.CompAlias = _row["comp_alias"].ToString();
			_Toinfo.CeoName = _row["cust_ceo_name"].ToString();
			_Toinfo.CompSn = _row["cust_comp_sn"].ToString();
			_Toinfo.AddrM = _row["cust_addr_m"].ToString();
			_Toinfo.AddrD = _row["cust_addr_d"].ToString();
			_Toinfo.Telno = _row["cust_telno"].ToString();
			_Toinfo.BizStats = _row["cust_biz_status"].ToString();
			_Toinfo.BizItem = _row["cust_biz_item"].ToString();
			_Toinfo.Hpno = _row["cust_hpno"].ToString();
			_Toinfo.Faxno = _row["cust_faxno"].ToString();
			_Toinfo.Email = _row["cust_email"].ToString();
			_Toinfo.CustRemarks = _row["cust_remarks"].ToString();

			// Chooses which two numbers make up the recipient phone line. Values other than 0, 1
			// and 2 leave PrintTel unset.
			switch (m_receiptOptions.PrintToTel)
			{
				case 0:
					_Toinfo.PrintTel = string.Format("수신T: {0} F: {1}", _Toinfo.Telno, _Toinfo.Faxno);
					break;

				case 1:
					_Toinfo.PrintTel = string.Format("수신T: {0} H: {1}", _Toinfo.Telno, _Toinfo.Hpno);
					break;

				case 2:
					_Toinfo.PrintTel = string.Format("수신H: {0} F: {1}", _Toinfo.Hpno, _Toinfo.Faxno);
					break;
			}

			return _Toinfo;
		}

		/// <summary>
		/// 보내는 사람 정보를 등록.
		/// </summary>
		/// <param name="_FromInfo">보내는 사람 정보 구조체</param>
		/// <returns>보내는 사람 정보 구조체</returns>
		private ReceiptPrint.FromInfo SetFromInfo(ReceiptPrint.FromInfo _FromInfo)
		{
			// The sender is either the login office or the office chosen in the options.
			int officeCode = m_receiptOptions.IsLoginOffice ? GVar.LoginUser.OfficeCode : m_receiptOptions.Office;

			string sql = "SELECT comp_sn, comp_name, ceo_name, addr_m, addr_d, biz_status, biz_item, telno1, hpno, faxno, email ";
			sql += " FROM offices ";
			sql += string.Format(" WHERE code = {0}", officeCode);

			DataRow dr = GVar.Db.GetDataRow(sql);

			// Copies the office's details, with telno1 as its phone, into the sender block.
			_FromInfo.CompSn = dr["comp_sn"].ToString();
			_FromInfo.CompName = dr["comp_name"].ToString();
			_FromInfo.CeoName = dr["ceo_name"].ToString();
			_FromInfo.AddrM = dr["addr_m"].ToString();
			_FromInfo.AddrD = dr["addr_d"].ToString();
			_FromInfo.BizStats = dr["biz_status"].ToString();
			_FromInfo.BizItem = dr["biz_item"].ToString();
			_FromInfo.Telno = dr["telno1"].ToString();
			_FromInfo.Hpno = dr["hpno"].ToString();
			_FromInfo.Faxno = dr["faxno"].ToString();
			_FromInfo.Email = dr["email"].ToString();

			// Same choice of phone line as the recipient block, with the sender label.
			switch (m_receiptOptions.PrintFromTel)
			{
				case 0:
					_FromInfo.PrintTel = string.Format("송신T: {0} F: {1}", _FromInfo.Telno, _FromInfo.Faxno);
					break;

				case 1:
					_FromInfo.PrintTel = string.Format("송신T: {0} H: {1}", _FromInfo.Telno, _FromInfo.Hpno);
					break;

				case 2:
					_FromInfo.PrintTel = string.Format("송신H: {0} F: {1}", _FromInfo.Hpno, _FromInfo.Faxno);
					break;
			}

			return _FromInfo;
		}

		/// <summary>
		/// 미리보기 & 프린터용 데이터 셋.
		/// </summary>
		/// <returns>출력할 페이지 개수</returns>
		private int GetPrintData(List<ReceiptPrint.PrintData> _printDataList, int _productLineNumber)
		{
			// Returns the total page count over all receipts built, not a row count.
			int rowCount = 0;
			// One receipt per customer in per-customer mode, otherwise one per slip.
			string key            = chkCustomerSearch.IsChecked == true ? "ccode" : "midx";
			bool bShowProject     = false;

			if (GVar.ConfigDB.AddonProjectManage)
			{
				if (chkShowProject.IsChecked == true)
					bShowProject = true;
			}
			// Only the selected lines are copied into a table with the same schema, so unselected
			// rows never print.
			DataTable tmpTable = m_dtTable.Clone();

			foreach (DataRowView dv in dataGrid1.SelectedItems)
				tmpTable.ImportRow(dv.Row);

			tmpTable.DefaultView.Sort = "mKey ASC";
			tmpTable = tmpTable.DefaultView.ToTable();

			List<string> listKey = new List<string>();

			// Builds the ordered list of distinct receipt keys. With projects, the key is the
			// ccode or midx text followed by gcode, for example "12" and "3" give "123".
			foreach (DataRow row in tmpTable.Rows)
			{
				string _key = row[key].ToString();

				if (bShowProject)
				{
					string _cate2 = row[key].ToString() + row["gcode"].ToString();

					if(!listKey.Contains(_cate2))
						listKey.Add(_cate2);
				}
				else if (!listKey.Contains(_key))
				{
					listKey.Add(_key);
				}
			}

			// Shared across all receipts in this run, so one payment is counted on only one
			// receipt.
			List<int> prevNidxKeyList = new List<int>();

			for (int i = 0; i < listKey.Count; i++)
			{
				string cate = listKey[i];

				// The sender block is read from the offices table again for each receipt.
				ReceiptPrint.FromInfo fromInfo = new ReceiptPrint.FromInfo();
				fromInfo = SetFromInfo(fromInfo);

				ReceiptPrint.ToInfo toInfo = null;
				List<ReceiptPrint.ProductInfo> productInfo = new List<ReceiptPrint.ProductInfo>();
				ReceiptPrint.TotalInfo totalInfo = new ReceiptPrint.TotalInfo();

				string startDate     = string.Empty;
				string endDate       = string.Empty;
				string tradeNums     = string.Empty;
				string lastTradeNum  = string.Empty;
				DateTime prevData_created = new DateTime();

				double receiveTotal  = 0;
				int gcode            = 0;
				string strRemarks    = string.Empty;
				int midx             = 0;
				string charge_name   = string.Empty;

				// Each receipt scans every copied row and keeps those matching its key.
				// Zero-amount lines are skipped unless zero printing is on.
				foreach (DataRow row in tmpTable.Rows)
				{
					if (m_receiptOptions.IsPrintZeroAmount || (double)row["tot_amt"] != 0) // 0표시 설정에 의한 출력
					{
						string _key2 = row[key].ToString();
						if (bShowProject)
						{
							_key2 += row["gcode"].ToString();
						}

						if (cate == _key2)
						{
							// The first matching row supplies the recipient, midx, start date,
							// first deal number and slip remarks. Later rows overwrite the charge
							// name, end date, last deal number and creation time, so the last
							// row's values win.
							if (toInfo == null)
							{
								toInfo = new ReceiptPrint.ToInfo();
								toInfo = SetToInfo(row, toInfo);
								midx = Convert.ToInt32(row["midx"]);
								startDate = Convert.ToString(row["dealdate"]);
								tradeNums = Convert.ToString(row["dealnum"]);
								strRemarks = row["slip_bigo"].ToString();
							}

							charge_name = Convert.ToString(row["charge_name"]);
							endDate = Convert.ToString(row["dealdate"]);
							lastTradeNum = Convert.ToString(row["dealnum"]);
							prevData_created = Convert.ToDateTime(row["data_created"]);
							
							if (bShowProject)
							{
								gcode = Convert.ToInt32(row["gcode"]);
							}

							// Totals add up the values after GetProductInfo's VAT adjustments, not
							// the raw row values.
							ReceiptPrint.ProductInfo prodInfo = GetProductInfo(row);
							totalInfo.Dc = totalInfo.Dc + prodInfo.Dc;
							totalInfo.Amount = totalInfo.Amount + prodInfo.Amount;
							totalInfo.Vat = totalInfo.Vat + prodInfo.Vat;
							totalInfo.Qty = totalInfo.Qty + prodInfo.Qty;
							totalInfo.BoxQty = totalInfo.BoxQty + prodInfo.BoxQty;
							totalInfo.PceQty = totalInfo.PceQty + prodInfo.PceQty;

							productInfo.Add(prodInfo);
						}
					}
				}

				// A receipt is built when the group had printable lines, or always when zero
				// printing is on.
				if (m_receiptOptions.IsPrintZeroAmount || toInfo != null)
				{
					// Payments are looked up with the first slip's midx and start date but the
					// last row's creation time; they fill Receive only when non-zero.
					receiveTotal = GetReceiveNidxList(Convert.ToInt32(toInfo.Code), startDate, midx, ref prevNidxKeyList, prevData_created, bShowProject, gcode);

					if (receiveTotal != 0)
					{
						totalInfo.Receive = receiveTotal;
					}

					// GetPointData runs after GetReceiveNidxList has added this receipt's payments
					// to prevNidxKeyList, so its NOT IN excludes them unless dealidx or dealidx2
					// links them.
					if (m_receiptOptions.IsPrintPoint)
					{
						GetPointData(totalInfo, Convert.ToInt32(toInfo.Code), startDate, midx, ref prevNidxKeyList, prevData_created, bShowProject, gcode);
					}

					if (m_receiptOptions.IsPrintReceivable)
					{
						GetReceivableData(totalInfo, Convert.ToInt32(toInfo.Code), midx, endDate, prevData_created, bShowProject, gcode);
					}

					// Merging happens after totals are summed, so it changes only the line list,
					// not the totals.
					if (m_receiptOptions.IsPrintSameNorm)
					{
						productInfo = GetMergeProductList(productInfo);
					}

					// Pages are rounded up: for example, 17 lines at 15 per page gives 1 full page
					// plus 1 for the remainder, 2 pages.
					int printCount = CalPrintProductCount(productInfo.Count, _productLineNumber, totalInfo);

					int page = printCount / _productLineNumber;
					if ((printCount % _productLineNumber) != 0)
					{
						page += 1;
					}

					ReceiptPrint.PrintData pd = new ReceiptPrint.PrintData(m_receiptOptions, cate, page, fromInfo, toInfo, productInfo, totalInfo, startDate, endDate, tradeNums, lastTradeNum, charge_name, strRemarks);

					_printDataList.Add(pd);

					rowCount += page;
				}
			}

			return rowCount;
		}

		/// <summary>
		/// 제품정보를 구조체로 리턴.
		/// </summary>
		/// <param name="_row">조회 결과 데이터 로우</param>
		/// <returns>제품정보를 리턴하는 구조체</returns>
		private ReceiptPrint.ProductInfo GetProductInfo(DataRow _row)
		{
			// Every numeric column is read with Convert. box_qty and pce_qty are read even when
			// box use is off.
			int tmpProdCode    = Convert.ToInt32(_row["prod_code"]);
			string tmpSdate    = Convert.ToString(_row["dealdate"]);
			string tmpPname    = Convert.ToString(_row["pname"]);
			string tmpPnorm    = Convert.ToString(_row["pnorm"]);
			string tmpUnit     = Convert.ToString(_row["prod_unit"]);
			double tmpQty      = Convert.ToDouble(_row["qty"]);
			double tmpPrice    = Convert.ToDouble(_row["price"]);
			double tmpDc       = Convert.ToDouble(_row["dc"]);
			double tmpSup      = Convert.ToDouble(_row["sup_amt"]);
			double tmpTax      = Convert.ToDouble(_row["vat"]);
			double tmpTot      = Convert.ToDouble(_row["tot_amt"]);
			double box_qty     = Convert.ToDouble(_row["box_qty"]);
			double pce_qty     = Convert.ToDouble(_row["pce_qty"]);

			// A leading space separates the code from the name. Type 0 prints the barcode, 1 code2
			// and 2 code1; other types print nothing.
			string tmpBarCode  = string.Empty;
			if (m_receiptOptions.IsPrintBarcode)
			{
				switch (m_receiptOptions.PrintBarcodeType)
				{
					case 0://바코드 출력
						tmpBarCode += string.Format(" {0}", Convert.ToString(_row["prod_bcode"]));
						break;

					case 1:
						tmpBarCode += string.Format(" {0}", Convert.ToString(_row["prod_code2"]));
						break;

					case 2:
						tmpBarCode += string.Format(" {0}", Convert.ToString(_row["prod_code1"]));
						break;
				}
			}

			// Current stock is appended to the spec in parentheses, empty when the stock join
			// found no row.
			if (m_receiptOptions.IsNormContainStock) // 규격 재고포함 여부
			{
				tmpPnorm += string.Format(" ({0})", Convert.ToString(_row["current_qty"]));
			}

			// The spec is cut to NormLen2 characters after the stock text is added; for example
			// "ABCDEFGH (5)" with length 6 becomes "ABCDEF".
			int normLen = m_receiptOptions.NormLen2;
			if (normLen < tmpPnorm.Length)
			{
				tmpPnorm = tmpPnorm.Substring(0, normLen);
			}

			if (m_receiptOptions.IsVatInclude) // 부가세 포함
			{
				// The split is recomputed only for taxable lines that have a discount while the
				// discount-changes-total option is off. Other lines keep their stored supply
				// amount and VAT.
				if ((tmpDc != 0 && !m_receiptOptions.IsDcChangeTotal) && tmpTax != 0)  // 면세 아이템이거나 할인 자동변경이 아닐때는 공급가 그대로
				{
					if (m_receiptOptions.IsDcChangeTotal)
					{
						tmpTot += tmpDc; //받은 실거래합계에 할인을 더해서 공급가계산
					}
					
					// Splits the total into supply and VAT: 11000 gives 10000 and 1000, and 1000
					// gives 909.09091 and 90.90909 at five decimals.
					tmpSup = Math.Round(tmpTot / 1.1, 5);
					tmpTax = tmpTot - tmpSup;
				}
			}
			else // 부가세 미포함 
			{
				// VAT not included: discounted lines without the discount-changes-total option are
				// split again. A tax-free line takes the whole total as supply, and a taxable one
				// uses the same 1.1 split.
				if ((tmpDc != 0 && !m_receiptOptions.IsDcChangeTotal))
				{
					if (tmpTax == 0)  // 면세 아이템는 총계 할인 된 공급가 
					{
						tmpSup = tmpTot;
					}
					else
					{
						tmpSup = Math.Round(tmpTot / 1.1, 5);
						tmpTax = tmpTot - tmpSup;
					}
				}
			}

			string tmpPrevRemarks = string.Empty;

			// Chooses the first remarks column: line remarks, product remarks or the minimum load
			// place. It stays empty when the option is off.
			if (m_receiptOptions.IsPrintVatRemarks) // 비고란 내용 출력
			{
				switch (m_receiptOptions.PrintVatRemarksType)
				{
					case 0:
						tmpPrevRemarks = Convert.ToString(_row["remarks"]);
						break;

					case 1:
						tmpPrevRemarks = Convert.ToString(_row["prod_remarks"]);
						break;

					case 2:
						tmpPrevRemarks = Convert.ToString(_row["prod_loadplace"]);
						break;
				}
			}

			string tmpPrevRemarks2 = string.Empty;

			// The second remarks column always holds the product remarks.
			tmpPrevRemarks2 = Convert.ToString(_row["prod_remarks"]);

			ReceiptPrint.ProductInfo productInfo = new ReceiptPrint.ProductInfo(tmpProdCode, tmpSdate, tmpBarCode, tmpPname,
				tmpPnorm, tmpUnit, tmpQty, tmpPrice, tmpSup, tmpTax, tmpDc, tmpPrevRemarks, tmpPrevRemarks2, box_qty, pce_qty);
			
			return productInfo;
		}

		/// <summary>
		/// 품목 합침 리스트 리턴.
		/// </summary>
		/// <param name="_productList">품목 정보 구조체</param>
		/// <returns>품목 정보 구조체</returns>
		private List<ReceiptPrint.ProductInfo> GetMergeProductList(List<ReceiptPrint.ProductInfo> _productList)
		{
			// 같은 품명 및 규격(단가) 처리
			List<ReceiptPrint.ProductInfo> mergeProductInfo = new List<ReceiptPrint.ProductInfo>();
			// Lines merge when name, unit and price are all equal; for example, 3 and 2 of one
			// product at the same price become one line of 5.
			for (int i = 0; i < _productList.Count; i++)
			{
				ReceiptPrint.ProductInfo nowProduct = _productList[i];
				bool checkList                      = false;

				for (int j = 0; j < mergeProductInfo.Count; j++)
				{
					ReceiptPrint.ProductInfo mergeProduct = mergeProductInfo[j];
					if (mergeProduct.Name.Equals(nowProduct.Name) &&
						mergeProduct.Unit.Equals(nowProduct.Unit) &&
						mergeProduct.Price == nowProduct.Price)
					{
						// The spec is appended only when a different product code merges in.
						// Quantity, amount, VAT, box and piece counts are added; the discount is
						// not.
						if (mergeProduct.Code != nowProduct.Code)
						{
							mergeProduct.Norm = mergeProduct.Norm + string.Format(", {0}", nowProduct.Norm);
						}

						mergeProduct.Qty = mergeProduct.Qty + nowProduct.Qty;
						mergeProduct.Amount = mergeProduct.Amount + nowProduct.Amount;
						mergeProduct.Vat = mergeProduct.Vat + nowProduct.Vat;
						mergeProduct.BoxQty = mergeProduct.BoxQty + nowProduct.BoxQty;
						mergeProduct.PceQty = mergeProduct.PceQty + nowProduct.PceQty;
						checkList = true;
					}
				}

				// A line with no match is added as a new entry, so the merged list keeps
				// first-seen order.
				if (!checkList)
				{
					mergeProductInfo.Add(nowProduct);
				}
			}

			return mergeProductInfo;
		}

		/// <summary>
		/// 입금 내역.
		/// </summary>
		/// <param name="_totalInfo">출력할 비용에 대한 정보</param>
		/// <param name="_ccode">거래처 코드</param>
		/// <param name="_dealdateFrom">시작날짜</param>
		/// <param name="_dealdateTo">끝 날짜</param>
		/// <param name="_midx">거래처 일련번호</param>
		private void GetReceiveData(ReceiptPrint.TotalInfo _totalInfo, int _ccode, string _dealdateFrom, string _dealdateTo, int _midx)
		{
			// Sums payment totals for one customer between two dates, plus any payment linked to
			// the slip through dealidx.
			string sql = string.Empty;
			sql += "SELECT SUM(total) AS total ";
			sql += " FROM " + m_table2;

			if (!_dealdateFrom.Equals(_dealdateTo))
			{
				// The first ten characters with dashes removed give an integer such as yyyyMMdd,
				// so the two dates can be compared in order. When the from date is later, the two
				// bounds are swapped.
				int dateNumFrom = Convert.ToInt32(_dealdateFrom.Substring(0, 10).Replace("-", ""));
				int dateNumTo = Convert.ToInt32(_dealdateTo.Substring(0, 10).Replace("-", ""));
				if (dateNumFrom > dateNumTo)
				{
					sql += string.Format(" WHERE (dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}# AND dealidx2 = 0 AND ccode = {2}) OR dealidx = {3}",
										 _dealdateTo.Substring(0, 10), _dealdateFrom.Substring(0, 10), _ccode, _midx);
				}
				else
				{
					sql += string.Format(" WHERE (dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}# AND dealidx2 = 0 AND ccode = {2}) OR dealidx = {3}",
										 _dealdateFrom.Substring(0, 10), _dealdateTo.Substring(0, 10), _ccode, _midx);
				}
			}
			else
			{
				// With equal dates, every unlinked payment on or before that date counts.
				sql += string.Format(" WHERE (dealdate <= #{0:yyyy-MM-dd}# AND dealidx2 = 0 AND ccode = {1}) OR dealidx = {2}",
									 _dealdateFrom.Substring(0, 10), _ccode, _midx);
			}
			DataRow dr = GVar.Db.GetDataRow(sql);
			if (dr != null)
			{
				// A SUM over no rows is null, which leaves Receive unchanged.
				if (!dr.IsNull("total"))
				{
					_totalInfo.Receive = Convert.ToDouble(dr["total"]);
				}
			}
		}

		/// <summary>
		/// 적립/사용 포인트와 현재 포인트 계산.
		/// </summary>
		/// <param name="_totalInfo">출력할 비용에 대한 정보</param>
		/// <param name="_ccode">거래처 코드</param>
		/// <param name="_dealdate">거래일</param>
		/// <param name="_midx">거래일련번호</param>
		/// <param name="_prevNidxKeyList">거래입금일련번호 리스트</param>
		private void GetPointData(ReceiptPrint.TotalInfo _totalInfo, int _ccode, string _dealdate, int _midx, ref List<int> _prevNidxKeyList, DateTime _data_created, bool _bProject = false, int _gcode = 0)
		{
			string sql        = string.Empty;
			string strNidxKey = string.Empty;

			// Excluded ids are joined the same way as in GetReceiveNidxList.
			for (int i = 0; i < _prevNidxKeyList.Count; i++)
			{
				strNidxKey += _prevNidxKeyList[i] + ", ";
			}

			if (strNidxKey != "")
				strNidxKey = strNidxKey.Substring(0, strNidxKey.Length - 2);

			// Looks up a later slip, as in GetReceiveNidxList, to cap the creation-time window.
			if (_bProject)
			{
				sql += string.Format("SELECT  TOP 1 a.dealdate, a.data_created, a.ccode FROM {0} AS a, {1} AS b WHERE a.midx = b.midx AND a.midx > {2} AND a.ccode = {3}",
					m_table1M, m_table1D, _midx, _ccode);
				sql += string.Format(" AND b.gcode = {0}", _gcode);
			}
			else
			{
				sql += string.Format("SELECT  TOP 1 dealdate, data_created, ccode FROM {0} WHERE midx > {1} AND ccode = {2}",
					m_table1M, _midx, _ccode);
			}
			DataRow nextMidxInfo = GVar.Db.GetDataRow(sql);

			// Null save and use points are read as 0. savepoint is quoted with backticks in the
			// SQL.
			sql  = "SELECT nidx, IIF(ISNULL(`savepoint`), 0, `savepoint`) AS `savepoint`, IIF(ISNULL(usepoint), 0, usepoint) AS usepoint, data_updated ";
			sql += " FROM " + m_table2;
			sql += string.Format(" WHERE ((dealdate = #{0:yyyy-MM-dd}# AND dealidx2 = 0 AND ccode = {1}",
				_dealdate.Substring(0, 10), _ccode);

			if (nextMidxInfo != null && Convert.ToInt32(nextMidxInfo["ccode"]) == _ccode)
			{
				sql += string.Format(" AND data_created BETWEEN #{0:yyyy-MM-dd HH:mm:ss}# AND #{1:yyyy-MM-dd HH:mm:ss}#", _data_created, Convert.ToDateTime(nextMidxInfo["data_created"]));
			}
			else
			{
				sql += string.Format(" AND data_created >= #{0:yyyy-MM-dd HH:mm:ss}#", _data_created);
			}

			if (strNidxKey != "")
			{
				sql += string.Format(" AND nidx NOT IN ({0})", strNidxKey);
			}

			// Closes the outer group, so the dealidx and dealidx2 links apply along with the date
			// window. With projects, the gcode filter below applies to both parts.
			sql += string.Format(") OR dealidx = {0} OR dealidx2 = {0})", _midx);

			if (_bProject)
			{
				sql += string.Format(" AND gcode = {0}", _gcode);
			}

			DataTable dt = GVar.Db.GetDataTable(sql);

			double savePoint = 0;
			double usePoint  = 0;

			// Points saved and used are summed over the matched payments. The current balance
			// comes from the customer table either way.
			if (dt != null)
			{
				foreach (DataRow row in dt.Rows)
				{
					savePoint += Convert.ToDouble(row["savepoint"]);
					usePoint  += Convert.ToDouble(row["usepoint"]);
				}

				_totalInfo.SavePoint = savePoint;
				_totalInfo.UsePoint  = usePoint;
			}

			_totalInfo.CurPont = DbObject.CustomersTable.GetCurnPoint(_ccode);
		}

		/// <summary>
		/// 전잔과 현잔 계산.
		/// </summary>
		/// <param name="_totalInfo">출력할 비용에 대한 정보</param>
		/// <param name="_ccode">거래처 코드</param>
		/// <param name="_dealnum">거래 일련번호</param>
		/// <param name="_dealdate">거래일</param>
		private void GetReceivableData(ReceiptPrint.TotalInfo _totalInfo, int _ccode, int _dealnum, string _dealdate, DateTime _data_created, bool bProject = false, int gcode = 0)
		{
			// With the last-receivable option, the current stored balance becomes Recvbl.
			// BeforeRecvbl is that balance minus this receipt's amount: 50000 minus 22000 gives
			// 28000.
			double preBeforeRecvbl = 0.0;
			if (this.m_receiptOptions.IsShowLastReceivable)
			{
				// Only BOTH mode with automatic cost offset reads the combined balance; other
				// modes read SALE unless the mode is BUY.
				if (m_bizMode.Equals(BizMode.BOTH) && m_receiptOptions.IsAutoCostOffset)
				{
					preBeforeRecvbl = DbObject.CustomersTable.GetCurnBalance(_ccode, m_bizMode);
				}
				else
				{
					preBeforeRecvbl = DbObject.CustomersTable.GetCurnBalance(_ccode, m_bizMode.Equals(BizMode.BUY) ? BizMode.BUY : BizMode.SALE);
				}
				// This first value is always replaced below; the discount is subtracted only when
				// the discount-changes-total option is on.
				double tmp = _totalInfo.Amount + _totalInfo.Vat - _totalInfo.Dc;
				if (m_receiptOptions.IsDcChangeTotal)
				{
					tmp = _totalInfo.Amount + _totalInfo.Vat - _totalInfo.Dc;
				}
				else
				{
					tmp = _totalInfo.Amount + _totalInfo.Vat;
				}
				
				_totalInfo.BeforeRecvbl = preBeforeRecvbl - tmp;
				_totalInfo.Recvbl       = preBeforeRecvbl;
				return;
			}
			
			// Otherwise the balance is rebuilt: the balance through the day before the deal date,
			// plus earlier slips on the same day, minus payments on the same day.
			string strSql = string.Empty;
			DateTime date = DateTime.Parse(_dealdate);
			date = date.AddDays(-1);

			double tmpItemTotalBalance = DbObject.CustomersTable.GetCurnBalance(GVar.Db, _ccode, m_bizMode, date, bProject, gcode);

			string dealDate            = _dealdate.Substring(0, 10);
			double tmpDealTotalBalance = 0.0;
			string saleTot             = "sale_tot";

			strSql                     = string.Format("SELECT SUM(a.tot_amt) AS {0} ", saleTot);
			strSql                    += string.Format(" FROM {0} AS a ", m_table1D);
			strSql                    += string.Format(" INNER JOIN {0} AS b ON b.midx = a.midx ", m_table1M);
			// _dealnum receives the slip's midx from GetPrintData, so this sums the line totals of
			// this customer's earlier slips on the same deal date.
			strSql                    += string.Format(" WHERE b.midx < {0} AND b.dealdate = #{1:yyyy-MM-dd}#", _dealnum, dealDate);
			strSql                    += string.Format(" AND b.ccode = {0}", _ccode);
			if (bProject)
			{
				strSql += string.Format(" AND a.gcode = {0}", gcode);
			}
			DataRow dr                 = GVar.Db.GetDataRow(strSql);
			if (dr != null)
			{
				if (!dr.IsNull(saleTot))
				{
					tmpDealTotalBalance = Convert.ToDouble(dr[saleTot]);
				}
			}

			string strNidxKey = string.Empty;
			
			// Finds the payment ids claimed for this slip while building the print data.
			if (this.m_NidxList.Count > 0)
			{
				for (int i = 0; i < this.m_NidxList.Count; i++)
				{
					KeyValuePair<int, string> m_StrNidxKey2 = this.m_NidxList[i];
					if (m_StrNidxKey2.Key == _dealnum)
					{
						strNidxKey = this.m_NidxList[i].Value;
						break;
					}
				}
			}

			double tmpCostTotalBalance = 0.0;
			string totalCol            = "total";
			strSql                     = string.Format("SELECT SUM(a.total) AS {0} ", totalCol);
			strSql                    += string.Format(" FROM {0} AS a ", m_table2);
			// Same-day payments created before this slip reduce the opening balance.
			strSql                    += string.Format(" WHERE a.data_created < #{0:yyyy-MM-dd HH:mm:ss}# AND a.dealdate = #{1:yyyy-MM-dd}# AND a.ccode = {2} ", _data_created, dealDate, _ccode);

			// The payments claimed for this receipt are excluded unless the option includes
			// received amounts in the receivable.
			if (m_receiptOptions.IsReceivableContainReceive == false  && strNidxKey != "")
			{
				strSql += string.Format(" AND a.nidx NOT IN ({0})", strNidxKey);
			}

			if (bProject)
			{
				strSql += string.Format(" AND a.gcode = {0}", gcode);
			}

			dr = GVar.Db.GetDataRow(strSql);
			if (dr != null)
			{
				if (!dr.IsNull(totalCol))
				{
					tmpCostTotalBalance = Convert.ToDouble(dr[totalCol]);
				}
			}
        
			preBeforeRecvbl = tmpDealTotalBalance - tmpCostTotalBalance;

			// This receipt's amount; the discount is subtracted only when the
			// discount-changes-total option is on.
			double tmpTotalBalance3 = _totalInfo.Amount + _totalInfo.Vat - _totalInfo.Dc;

			if (m_receiptOptions.IsDcChangeTotal)
			{
				tmpTotalBalance3 = _totalInfo.Amount + _totalInfo.Vat - _totalInfo.Dc;
			}
			else
			{
				tmpTotalBalance3 = _totalInfo.Amount + _totalInfo.Vat;
			}

			// Type 0: prior 10000, receipt 22000 and received 5000 give a previous balance of
			// 10000 and a current balance of 27000.
			if (m_receiptOptions.IsReceivableType == 0)//선말일
			{
				_totalInfo.BeforeRecvbl = tmpItemTotalBalance + preBeforeRecvbl;
				_totalInfo.Recvbl = _totalInfo.BeforeRecvbl + tmpTotalBalance3 - _totalInfo.Receive;
			}
			else if(m_receiptOptions.IsReceivableType == 1)
			{
				// Type 1 takes the received amount off the previous balance instead: with the same
				// numbers, 5000 previous and 27000 current.
				_totalInfo.BeforeRecvbl = tmpItemTotalBalance + preBeforeRecvbl - _totalInfo.Receive;
				_totalInfo.Recvbl = _totalInfo.BeforeRecvbl + tmpTotalBalance3;
			}
			else//후말일
			{
				double _tmpCostTotalBalance = 0.0;

				// Other types also sum the payments in the screen's date range, leaving out those
				// claimed for this receipt.
				strSql = string.Format("SELECT SUM(a.total) AS {0} ", totalCol);
				strSql += string.Format(" FROM {0} AS a ", m_table2);
				strSql += string.Format(" WHERE a.dealdate BETWEEN #{0:yyyy-MM-dd}# AND #{1:yyyy-MM-dd}# AND a.ccode = {2}", this.dtpDate.Text1.ToString(), this.dtpDate.Text2.ToString(), _ccode);

				if (strNidxKey != "")
				{
					strSql += string.Format(" AND a.nidx NOT IN ({0})", strNidxKey);
				}

				if (bProject)
				{
					strSql += string.Format(" AND a.gcode = {0}", gcode);
				}

				dr = GVar.Db.GetDataRow(strSql);
				if (dr != null)
				{
					if (!dr.IsNull(totalCol))
					{
						_tmpCostTotalBalance = Convert.ToDouble(dr[totalCol]);
					}
				}

				// Current balance as in type 0. The previous balance adds back range payments:
				// 27000 - 22000 + 5000 gives 10000.
				_totalInfo.Recvbl = tmpItemTotalBalance + preBeforeRecvbl + tmpTotalBalance3 - _totalInfo.Receive;
				_totalInfo.BeforeRecvbl = _totalInfo.Recvbl - tmpTotalBalance3 + _tmpCostTotalBalance;
			}
		}
		
		/// <summary>
		/// 프린트 라인 계산.
		/// </summary>
		/// <param name="_productCount">품목 개수</param>
		/// <param name="_productLineNumber">숫시용지 종류</param>
		/// <param name="_totalInfo">비용 정보</param>
		/// <returns>라인계산</returns>
		private int CalPrintProductCount(int _productCount, int _productLineNumber, ReceiptPrint.TotalInfo _totalInfo)
		{
			// Adds non-item lines to the item count: a notice takes 3, 4 or 2 lines at 15, 42 or
			// 21 lines per page. For example, 10 items with a notice at 15 per page and a quantity
			// sum line give 14.
			int printCount = _productCount;

			if (m_receiptOptions.IsUseNotice && m_receiptOptions.Notice.Length > 0)
			{
				switch (_productLineNumber)
				{
					case 15:
						printCount += 3;
						break;

					case 42:
						printCount += 4;
						break;

					case 21:
						printCount += 2;
						break;
				}
			}

			// The discount line is counted only when discounts change the total and the total
			// discount is not zero.
			if (m_receiptOptions.IsDcChangeTotal && _totalInfo.Dc != 0)
			{
				printCount += 1;
			}

			if (m_receiptOptions.IsPrintQntSum)
			{
				printCount += 1;
			}

			// A receive line is counted only when payments were found for this receipt.
			if (m_receiptOptions.IsPrintReceive && _totalInfo.Receive != 0)
			{
				printCount += 1;
			}

			return printCount;
		}

		private void dataview_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
		{
			// Negative controller rows are skipped, and so are changes made by GroupAllSelection
			// itself. The group pass runs later through the dispatcher, after the grid finishes
			// its own selection update.
			if (e.ControllerRow < 0 || m_bSelectionChanged)
				return;

			Dispatcher.BeginInvoke(new Action(GroupAllSelection));
		}


		private void GroupAllSelection()
		{
			// Takes the focused row's parent group and copies the focused row's selected state
			// onto every child, so one click selects or clears the whole group.
			var view             = this.dataGrid1.View;
			var focusrow         = view.FocusedRowHandle;
			var controllerRow    = this.dataGrid1.GetParentRowHandle(focusrow);
			var ChildRowCount    = this.dataGrid1.GetChildRowCount(controllerRow);

			// Raised around the loop, so the SelectionChanged events from SelectItem and
			// UnselectItem return early.
			m_bSelectionChanged  = true;
			
			for(int i = 0; i< ChildRowCount; i++)
			{
				var controllerRowNum = this.dataGrid1.GetChildRowHandle(controllerRow, i);

				if (view.IsRowSelected(focusrow))
				{
					if (!view.IsRowSelected(controllerRowNum))
					{
						dataGrid1.SelectItem(controllerRowNum);
					}
				}
				else
				{
					if (view.IsRowSelected(controllerRowNum))
					{
						dataGrid1.UnselectItem(controllerRowNum);
					}

				}
			}

			m_bSelectionChanged = false;
		}

		private void CmbUserType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count == 0)
				return;

			// The choice is saved at once. A query runs only when a staff filter is set, because
			// without one this combo does not change the SQL.
			m_cfgForm.SetValue("거래명세표_담당자구분", CmbUserType.SelectedIndex.ToString());

			if (fbEmployees.Code != string.Empty)
			{
				ControlsUtil.PerformClick(btnQuery);
			}
		}

		#endregion

		#region 열거형

		/// <summary>
		/// 거래명세표 옵션 창 호출 구분
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Passed to ReceiptOptionWindow to choose which actions the dialog offers.
			/// </summary>
			PUBLISH        = 0,
			SEND_EMAIL     = 1,
			PRINT_SETTINGS = 2,
		}

		#endregion
	}
}
