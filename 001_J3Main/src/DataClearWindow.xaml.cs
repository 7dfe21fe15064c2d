/*
 * Lets an admin wipe working transaction data from the database in one pass, and optionally master
 * data picked through checkboxes. On load, the window checks authority, runs the shared load
 * routine with its per-window config and fills a guide label. On close, it hands the same config
 * back to the shared closing routine. The delete handler requires an admin login and a matching
 * password hash, checks that dependent options are ticked together and asks for confirmation. It
 * then disables the controls and runs a fixed list of TRUNCATE/DELETE statements followed by one
 * block per checked option, advancing a progress bar after each step; DeleteProductCategory,
 * GetCheckedCount and SetEnableControls are helpers called only from that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.DbObject;
using System.ComponentModel;
using MjLib;
using J3Main.Modules;
using System.Data;

namespace J3Main
{
	/// <summary>
	/// DataClearWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	[DesignTimeVisible(false)]
	public partial class DataClearWindow : Window
	{
		/// <summary>
		/// Counts wrong ADMIN passwords entered in btnDelete_Click for the lifetime of this window
		/// instance. It is never reset, so the third failure overall triggers the close, even if a
		/// correct attempt came in between.
		/// </summary>
		private int m_pwdCheckCnt = 0;
		/// <summary>
		/// Per-window configuration read in the constructor and passed to both the shared load and
		/// the shared closing routines, so it is set before Window_Loaded can run.
		/// </summary>
		private IConfigManager m_cfgForm;

		public DataClearWindow()
		{
			InitializeComponent();
			// GetType().Name gives the same key that Window_Loaded uses for the authority check.
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
		}

		/// <summary>
		/// 창이 로드되었을 때
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// 권한 확인
			if (!GVar.Auth.CheckAuth(this.GetType().Name, AuthorityType.VIEW_OR_USE)) { this.Close(); return; }

			// 창이 로드되었을 때 처리할 내용
			if (!GMod.WindowLoadedCommon(this, m_cfgForm)) { this.Close(); return; }

			// 컨트롤 초기화
			if (!InitControls()) { this.Close(); return; }
		}

		/// <summary>
		/// 창이 닫힐 때
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// 창이 닫힐 때 처리할 내용
			GMod.WindowClosingCommon(this, m_cfgForm);
		}

		/// <summary>
		/// [닫기] 버튼을 클릭했을 때
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 컨트롤 초기화
		/// </summary>
		/// <returns></returns>
		private bool InitControls()
		{
			// Builds the guide text shown before deletion. AppendLine adds its own line break, so
			// each string that ends in \n leaves an extra blank line below it.
			StringBuilder str = new StringBuilder();
			str.AppendLine("*작업전표 초기화란?\n");
			str.AppendLine("입력된 매입, 매출전표등을 한꺼번에 모두 삭제하는 기능으로서");
			str.AppendLine("테스트로 입력한 모든 자료를 삭제하는 등의 용도로 사용됩니다.\n");
			str.AppendLine("※상품, 거래처등의 기초자료는 선택한 경우만 삭제됩니다.\n");
			str.AppendLine("삭제목록은 아래와 같습니다.\n");
			str.AppendLine(" - 매입, 매출전표");
			str.AppendLine(" - 입금, 출금전표");
			str.AppendLine(" - 어음");
			str.AppendLine(" - 기초미수금, 기초재고");
			str.AppendLine(" - 견적서");
			str.AppendLine(" - 주문서");
			str.AppendLine(" - 재고조정(수정)");
			str.AppendLine(" - 거래명세표, 세금계산서 발행내역");
			str.AppendLine(" - 창고/사업장간 재고이동\n");
			str.AppendLine(" 이 기능은 총 관리자(ADMIN)만 처리가능합니다.");

			// The StringBuilder object itself becomes the label content, which WPF renders through
			// its ToString text.
			logLabel.Content = str;

			// Returns true unconditionally, so this step never causes Window_Loaded to close the
			// window.
			return true;
		}

		/// <summary>
		/// [전체선택] 버튼 클릭 시
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkAll_Click(object sender, RoutedEventArgs e)
		{
			// Every checkbox in every DockPanel of CheckboxGrid, hidden panels included, takes the
			// master box's state; the name check leaves chkAll itself untouched.
			bool allCheck = chkAll.IsChecked.Value;

			foreach (var item in CheckboxGrid.Children.OfType<DockPanel>())
			{
				UIElementCollection dockPanel = item.Children;
				foreach (CheckBox checkbox in dockPanel)
				{
					if (checkbox != null && checkbox.Name != "chkAll")
					{
						checkbox.IsChecked = allCheck;
					}
				}
			}
		}

		/// <summary>
		/// [삭제] 버튼 클릭 시
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			// Only a session logged in as the admin account may go on; this is checked before the
			// password is read, so other users never reach the employees query.
			if (!GVar.LoginUser.IsAdmin)
			{
				MsgBox.ShowExclamation("이 기능은 총 관리자(ADMIN)로 로그인한 경우에만 처리가 가능합니다.\n\n관리자로 로그인 후 다시 시도하세요.");
				return;
			}

			//=============================================================
			// 암호 확인
			string filter = "login_id = 'ADMIN' AND login_passwd = '" + Crypto.GetSHA256Hash(txtPassword.Password) + "'";
			// The typed password is hashed with SHA-256 and compared with the stored value of the
			// row whose login_id is ADMIN; a count of zero means no match.
			if (GVar.Db.GetRowCount("employees", filter, false) <= 0)
			{
				MsgBox.ShowError("총 관리자 암호가 일치하지 않습니다.");
				txtPassword.Focus();
				m_pwdCheckCnt++;
				// The test is == 3, so the window closes on exactly the third failure; setting
				// DialogResult closes a window opened with ShowDialog.
				if (m_pwdCheckCnt == 3)
				{
					MsgBox.ShowInformation("암호를 3번 잘못입력하여 창을 종료합니다.");
					this.DialogResult = true;
				}
				return;
			}
			//=============================================================
			#region 선택조건 처리
			if (chkDelCustomer.IsChecked == true)
			{
				// 거래처를 삭제하는 경우, 특별단가, 특별할인도 같이 삭제해야 함.
				if (chkDelSpecialPrice.IsChecked != true || chkDelSpecialDC.IsChecked != true)
				{
					MsgBox.ShowExclamation("거래처 삭제 시 [특별단가], [특별할인]도 같이 삭제 선택해야 합니다.");
					return;
				}
			}


			// Together these rules form chains: product categories require products, which require
			// multi price, special price and special discount; employees require customers, which
			// require special price and special discount.
			if (chkDelProduct.IsChecked == true)
			{
				// 상품를 삭제하는 경우, 다중단가, 특별단가, 특별할인도 같이 삭제해야 함.
				if (chkDelMultiPrice.IsChecked != true || chkDelSpecialPrice.IsChecked != true || chkDelSpecialDC.IsChecked != true)
				{
					MsgBox.ShowExclamation("상품 삭제 시 [다중단가], [특별단가], [특별할인]도 같이 삭제 선택해야 합니다.");
					return;
				}
			}

			if (chkDelProdCate.IsChecked == true)
			{
				// 상품분류를 삭제하는 경우, 상품도 같이 삭제해야 함.
				if (chkDelProduct.IsChecked != true)
				{
					MsgBox.ShowExclamation("상품분류 삭제 시 [상품]도 같이 삭제 선택해야 합니다.");
					return;
				}
			}

			// The rules run in order and stop at the first failure. For example, Employees plus
			// Customers without Special price stops at the customer rule, while Employees alone
			// stops here.
			if (chkDelEmployees.IsChecked == true)
			{
				// 직원를 삭제하는 경우, 거래처도 같이 삭제해야 함.
				if (chkDelCustomer.IsChecked != true)
				{
					MsgBox.ShowExclamation("직원 삭제 시 [거래처]도 같이 삭제 선택해야 합니다.");
					return;
				}
			}
			#endregion
			//=============================================================
			if (MsgBox.ShowYesNo(this, "정말로 삭제할까요?") == MessageBoxResult.No)
				return;
			// The wait cursor and disabled controls stay in place until the finally block restores
			// them.
			this.Cursor = Cursors.Wait;

			//=============================================================
			SetEnableControls(false);
			// The bar's maximum is 47 plus the boxes checked in visible panels, so three such
			// boxes give 50. Each step below adds one to the bar's current value, read back as an
			// int.
			int maxpCnt = 47 + GetCheckedCount();
			UpdateProgressUtil.SetMaximum(m_totalProgressBar, maxpCnt);
			UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
			//=============================================================

			try
			{
				//매출기본 전표(세트 조건 쿼리만)
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_d_set");
				// No transaction is opened around this sequence: if a statement throws, the ones
				// already run keep their effect and the rest are skipped.
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//매출기본 전표
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//매출기본 전표 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//매입기본 전표(세트 조건 쿼리만)
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_d_set");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//매입기본 전표
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//매입기본 전표 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//매입전표 Log
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_log");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//출금전표
				GVar.Db.ExecuteNonQuery("TRUNCATE payment");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//출금전표 Log
				GVar.Db.ExecuteNonQuery("TRUNCATE payment_log");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//입금전표
				GVar.Db.ExecuteNonQuery("TRUNCATE receive");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//입금전표 Log
				GVar.Db.ExecuteNonQuery("TRUNCATE receive_log");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//원장장부Log
				GVar.Db.ExecuteNonQuery("TRUNCATE accountbook_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//원장장부 디테일Log
				GVar.Db.ExecuteNonQuery("TRUNCATE accountbook_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//어음
				GVar.Db.ExecuteNonQuery("TRUNCATE billnote");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//어음 기초자료
				GVar.Db.ExecuteNonQuery("TRUNCATE billnote_begin");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//현금 Log
				GVar.Db.ExecuteNonQuery("TRUNCATE cashbook");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//포인트 수정 내역
				GVar.Db.ExecuteNonQuery("TRUNCATE point_edit");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				if (chkDelCustomer.IsChecked == true)	//거래처 삭제
				{
					//기초잔액
					GVar.Db.ExecuteNonQuery("TRUNCATE customer_begin_balance");
				}
				else
				{
					// When customers are kept, only balance rows with yyyymm 0 survive, and their
					// opening arrear and receivable are zeroed.
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_begin_balance WHERE yyyymm <> 0");
					GVar.Db.ExecuteNonQuery("UPDATE customer_begin_balance SET begin_arrear = 0, begin_recvbl = 0");
				}
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//거래처 수정 업데이트
				GVar.Db.ExecuteNonQuery("UPDATE customers SET cur_arrear = 0, cur_recvbl = 0, cur_pt = 0");
				// Runs in both branches. It zeroes current arrear, receivable and points on every
				// customer and also clears begin_pt, which the else branch leaves alone; after a
				// truncate it touches no rows.
				GVar.Db.ExecuteNonQuery("UPDATE customer_begin_balance SET begin_arrear = 0, begin_recvbl = 0, begin_pt = 0");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				//기초재고
				GVar.Db.ExecuteNonQuery("TRUNCATE stock_begin");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//현재품재고
				GVar.Db.ExecuteNonQuery("TRUNCATE stock_current");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				//견적
				GVar.Db.ExecuteNonQuery("TRUNCATE estimate_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//견적 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE estimate_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//판매주문
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_ord_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//판매주문 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_ord_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//판매주문 디테일 세트
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_ord_sd");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//구매주문
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_ord_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//구매주문 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_ord_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//구매주문 디테일 세트
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_ord_sd");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//재고조절(수정)
				GVar.Db.ExecuteNonQuery("TRUNCATE stock_edit");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//주문입고지시
				GVar.Db.ExecuteNonQuery("TRUNCATE ordnotice");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				//세금계산서 매출 발행기록
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_log");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//거래명세서 매출
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_tax_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//거래명세서 매출 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_tax_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//거래명세서 매출 디테일(더미)
				GVar.Db.ExecuteNonQuery("TRUNCATE sale_tax_dumy");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//세금계산서 매입 발행기록
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_tax_m");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//세금계산서 매입 디테일
				GVar.Db.ExecuteNonQuery("TRUNCATE buy_tax_d");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//사업장간, 창고간 재고이동
				GVar.Db.ExecuteNonQuery("TRUNCATE stock_move");
				GVar.Db.ExecuteNonQuery("TRUNCATE stock_move_plan");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				//반입
				GVar.Db.ExecuteNonQuery("TRUNCATE vanindata");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//반출
				GVar.Db.ExecuteNonQuery("TRUNCATE vanoutdata");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//판매보류
				GVar.Db.ExecuteNonQuery("TRUNCATE salehold");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//시재금
				GVar.Db.ExecuteNonQuery("TRUNCATE posmoney");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//근무조 정리
				GVar.Db.ExecuteNonQuery("TRUNCATE workshift");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//재고조사
				GVar.Db.ExecuteNonQuery("TRUNCATE stock_check");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				//상품분류 할인
				GVar.Db.ExecuteNonQuery("TRUNCATE product_category_dc");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//묶음상품(세트)
				GVar.Db.ExecuteNonQuery("TRUNCATE product_set");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//영수증 디테일
				GVar.Db.ExecuteNonQuery("DELETE FROM receipt_d WHERE nidx > 1");
				// Receipt detail rows with nidx 1 are kept and every later row is removed;
				// receipt_m below follows the same rule.
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//영수증 마스터
				GVar.Db.ExecuteNonQuery("DELETE FROM receipt_m WHERE nidx > 1");
				UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				//================================================================================
				//거래처
				if (chkDelCustomer.IsChecked == true)
				{
					// 계정과목 - 거래처 (현금, 어음 계정을 제외한다.)
					GVar.Db.ExecuteNonQuery("DELETE FROM account_cust WHERE NOT (code LIKE 'XB%' OR code LIKE 'XC%')");
					//거래처와 구조체 연결
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_x_constrt");
					//구조체 기초금액
					GVar.Db.ExecuteNonQuery("DELETE FROM constrt_begin_balance");
					//거래처담당자
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_contact");
					//거래처에게 권한이 있는 상품 카테고리
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_x_product_category");

					//상품의 매입처 초기화
					GVar.Db.ExecuteNonQuery("UPDATE product_m set cust_buy_code = NULL ");
					// Buyer codes on products are nulled just before customers is truncated, so
					// product rows keep no codes of deleted customers.
					GVar.Db.ExecuteNonQuery("UPDATE product_d set cust_buy_code_d = NULL ");
					//거래처 전체 삭제
					GVar.Db.ExecuteNonQuery("TRUNCATE customers");

					// Code 0 survives in each of the three customer category tables.
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_category WHERE code <> 0");
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_category2 WHERE code <> 0");
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_category3 WHERE code <> 0");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//상품
				if (chkDelProduct.IsChecked == true)
				{
					//==========================================================
					// 창고, 상품, 상품 디테일 초기화 (삭제)
					if (chkDelOffices.IsChecked == true)
					{
						// With offices also being removed, only the product_d row for product 1 at
						// office 1 survives; otherwise product 1 keeps its rows in every office.
						// Rows (1,1), (1,2) and (2,1) as (pcode, ocode) leave (1,1) in the first
						// case and (1,1), (1,2) in the second.
						GVar.Db.ExecuteNonQuery("DELETE FROM product_d WHERE ( pcode <> 1 OR ocode <> 1 ) ");
					}
					else 
					{
						GVar.Db.ExecuteNonQuery("DELETE FROM product_d WHERE pcode <> 1 ");
					}
					//상품종류
					GVar.Db.ExecuteNonQuery("DELETE FROM product_m WHERE code <> 1");
					//입고지
					GVar.Db.ExecuteNonQuery("DELETE FROM product_loadplace");
					//상품입고
					GVar.Db.ExecuteNonQuery("DELETE FROM product_buy");
					//상품(세트)
					GVar.Db.ExecuteNonQuery("DELETE FROM product_set");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//================================================================================
				//거래처나 사업장 삭제 시 연결되어 있는 사업장삭제, 거래처 삭제
				if (chkDelCustomer.IsChecked == true || chkDelOffices.IsChecked == true)
				{
					//거래처-사업장 연결
					GVar.Db.ExecuteNonQuery("DELETE FROM ocustlink");
				}
				//================================================================================
				//상품, 거래처 같이 삭제.
				if (chkDelCustomer.IsChecked == true || chkDelProduct.IsChecked == true)
				{
					// Customer-product link rows are cleared when either side is being deleted,
					// just as ocustlink is cleared above when customers or offices go.
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_x_product");
				}
				//상품분류
				if (chkDelProdCate.IsChecked == true)
				{
					//최초 상품분류 빼고 모두 삭제(상품분류기본 설정하는 코드도 존재)
					DeleteProductCategory();
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//================================================================================
				//카드사 (삭제 전 from 무조건)
				if (chkDelCard.IsChecked == true)
				{
					//먼저 카드사코드 초기화 조건 걸어놓지 않으면 오류 남.
					GVar.Db.ExecuteNonQuery("UPDATE payment set card_code = NULL ");	//출금전표에 카드코드도 초기화.
					GVar.Db.ExecuteNonQuery("UPDATE receive set card_code = NULL ");	//입금전표에 카드코드도 초기화.
					GVar.Db.ExecuteNonQuery("UPDATE account_cust set card_code = NULL ");	//계정과목-거래처에 카드코드도 초기화.

					//카드사
					GVar.Db.ExecuteNonQuery("DELETE FROM credit_card");
					//카드사 계정과목(계정과목-거래처에 카드사 코드가 있으므로 그냥 같이 지우게끔 쿼리 명시.
					GVar.Db.ExecuteNonQuery("DELETE FROM account_cust WHERE code LIKE 'XC%'");

					
					//카드사 기초 자료 저장
					StringBuilder insertStr = new StringBuilder();
					// lastInsertStr holds only the INSERT header and is reused unchanged.
					// insertStr is cleared and refilled with one VALUES tuple per card, so each
					// card runs as its own statement.
					StringBuilder lastInsertStr = new StringBuilder();
					// List order fixes each card's nidx: the first entry gets 1 and the
					// twenty-second gets 22, each with ocode and biztype 1 and an empty cardnumber
					// and remarks.
					string[] carArr= new string[] {"신한카드", "비씨카드", "삼성카드", "KB국민카드", "현대카드", "롯데카드", "하나[구 하나SK]카드", "하나[구 외환]카드", "NH농협카드", "씨티카드",
													"SC은행리워드카드", "우리카드", "제주카드", "신협체크카드", "광주카드", "수협카드", "전북카드", "우체국카드", "KDB카드", "IBK기업은행카드", "IBK기업은행카드", "현대증권체크카드"};
					int firstStartNumber = 1;

					//cardnumber에 카드사 자료 저장
					lastInsertStr.AppendLine(" INSERT INTO `credit_card` (`nidx`, `ocode`, `biztype`, `name`, `cardnumber`, `fee`, `setday`, `hidden`, `remarks`, `data_created`, `data_creator`, `data_updater`) VALUES ");

					//for문으로 insert문 필요한 만큼 자료 가져옴.
					foreach (string insertData in carArr)
					{
						//insert문 초기화
						insertStr.Remove(0, insertStr.Length);
						//각각의 insert문 추가 통합 인서트문으로 저장됨.                                   
						insertStr.AppendLine(" (" + firstStartNumber + ", 1, 1, '" + insertData + "', '', 0, 0, 0, '', NOW(), 1,1) ");
                    //쿼리문 실행 및 값 저장
					GVar.Db.ExecuteNonQuery(lastInsertStr.ToString() + insertStr.ToString());

					firstStartNumber++;
					}

					//삭제된 카드사 등록코드 재등록 여기서부터 (계정과목-거래처)
					//insert문 초기화 (계정과목-거래처)
					insertStr.Remove(0, insertStr.Length);
					// insertStr is cleared once more and reused for one INSERT ... SELECT that
					// adds an account_cust row per credit_card row. It copies ocode, name,
					// cardnumber, biztype and hidden, and sets ccode_type to 3 and card_code to
					// the card's nidx.
					insertStr.AppendLine("INSERT INTO account_cust");
					insertStr.AppendLine("(code, ocode, co_name, comp_sn, biztype, hidden, ccode_type, card_code)");
					insertStr.AppendLine("SELECT 'XC' &  right('0000' & nidx ,  4) , ocode, name, cardnumber, biztype, hidden, 3, nidx FROM credit_card;");
					GVar.Db.ExecuteNonQuery(insertStr.ToString());

					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//==============================================
				//계좌
				if (chkDelBankbook.IsChecked == true)
				{
					// Account references to bankbooks are cleared before the bankbook tables are
					// truncated.
					GVar.Db.ExecuteNonQuery("UPDATE account_cust SET bankbook_code = NULL");	//계정과목-거래처에 계좌번호도 초기화.
					//기초자료 삭제.
					GVar.Db.ExecuteNonQuery("TRUNCATE bankbook_begin");
					//계좌
					GVar.Db.ExecuteNonQuery("TRUNCATE bankbook");
					// When customers are being deleted, the customers table is already empty, so
					// their bankbook codes only need clearing when customers are kept.
					if (chkDelCustomer.IsChecked == false)
					{
						GVar.Db.ExecuteNonQuery("UPDATE customers SET bankbook_code_buy = NULL,  bankbook_code_sale = NULL");
					}
					//계정과목-거래처
					GVar.Db.ExecuteNonQuery("UPDATE account_cust SET bankbook_code = NULL");
					// Accounts whose code starts with XB are removed only here; the customer
					// branch's delete spares them.
					GVar.Db.ExecuteNonQuery("DELETE FROM account_cust WHERE code LIKE 'XB%'");

					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//================================================================================
				//사업장
				if (chkDelStoreHouses.IsChecked == true && chkDelOffices.IsChecked == true)
				{
					//사업장-창고
					GVar.Db.ExecuteNonQuery("DELETE FROM storehouses WHERE code <> 1");
					//사업장-창고 연결
					GVar.Db.ExecuteNonQuery("DELETE FROM office_x_storehouse WHERE scode <> 1");
					//직원의 창고코드 모두 1로 초기화
					GVar.Db.ExecuteNonQuery("UPDATE employees SET scode = 1");
					//창고 초기화
					GVar.Db.ExecuteNonQuery("UPDATE storehouses SET name = '기본창고', zipcode = '', addr_m = '', addr_d = '', telno = '', faxno = '', hpno = '', hidden = 0, remarks = '', data_updater = " + GVar.LoginUser.UserCode + " WHERE code = 1");
					// Resetting storehouses together with offices leaves only storehouse 1, its
					// links with scode 1, and every employee assigned to it. The branch below
					// keeps, per office, only the linked storehouse with the smallest code: office
					// 1 with 1 and 4 and office 2 with 2 and 5 keep 1 and 2, and the inner SELECT
					// is wrapped in a derived table so the delete can read the table it removes
					// from.
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				else if (chkDelStoreHouses.IsChecked == true && chkDelOffices.IsChecked == false)
				{
					//사업장별 창고중, 제일 작은값 보다 겹치는 값만 삭제
					GVar.Db.ExecuteNonQuery("DELETE FROM storehouses WHERE code NOT IN ( SELECT MIN(scode) FROM office_x_storehouse GROUP BY ocode)");
					//창고 - 사업장과 연결이 되어있으므로, 겹치는 값 있으면 연결도 같이 삭제.
					GVar.Db.ExecuteNonQuery("DELETE FROM office_x_storehouse where scode NOT IN (SELECT * from (SELECT MIN(scode) FROM office_x_storehouse GROUP BY ocode) as temp) ");
				}
				//사원(1: 관리자, Admin)
				if (chkDelEmployees.IsChecked == true)
				{
					// Employees 0 and 1 are kept, as are authority groups 0 to 3; the authority
					// and user configuration tables are emptied for everyone.
					GVar.Db.ExecuteNonQuery("DELETE FROM employees WHERE code NOT IN (0, 1)");
					//기능권한 설정
					GVar.Db.ExecuteNonQuery("TRUNCATE authority_set");
					//사원권한 그룹
					GVar.Db.ExecuteNonQuery("DELETE FROM authority_user_group WHERE code NOT IN (0,1,2,3)");
					//사용자 설정
					GVar.Db.ExecuteNonQuery("TRUNCATE user_config");
					//사용자 그리드설정
					GVar.Db.ExecuteNonQuery("TRUNCATE user_grid_config");
					// Charge codes are reset to 0 only when customers survive; otherwise the table
					// is already empty.
					if (chkDelCustomer.IsChecked == false)
					{
						GVar.Db.ExecuteNonQuery("UPDATE customers SET charge_code = 0, charge_code2 = 0");
					}
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//================================================================================
				//다중단가
				if (chkDelMultiPrice.IsChecked == true)
				{
					GVar.Db.ExecuteNonQuery("TRUNCATE multi_price");
					GVar.Db.ExecuteNonQuery("TRUNCATE multi_price_name");
					// Customers' buy and sale price numbers go back to 0 because the price tables
					// they pointed into are emptied.
					GVar.Db.ExecuteNonQuery("UPDATE customers SET buy_price_no = 0, sale_price_no = 0");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//특별단가
				if (chkDelSpecialPrice.IsChecked == true)
				{
					// The validation above ensures this runs whenever customers or products are
					// deleted.
					GVar.Db.ExecuteNonQuery("TRUNCATE special_price");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//특별할인
				if (chkDelSpecialDC.IsChecked == true)
				{
					GVar.Db.ExecuteNonQuery("TRUNCATE special_dc");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//일정관리
				if (chkDelSchedules.IsChecked == true)
				{
					GVar.Db.ExecuteNonQuery("TRUNCATE schedules");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//상품제조사
				if (chkProdMaker.IsChecked == true)
				{
					// Maker 0 survives, and every product is pointed at it.
					GVar.Db.ExecuteNonQuery("DELETE FROM product_maker WHERE code <> 0");
					GVar.Db.ExecuteNonQuery("UPDATE product_m SET maker_code = 0");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//결산장부
				if (chkAccount.IsChecked == true)
				{
					// All four yearly closing tables are emptied as a single progress step.
					GVar.Db.ExecuteNonQuery("TRUNCATE account_yearly_bs");
					GVar.Db.ExecuteNonQuery("TRUNCATE account_yearly_cust");
					GVar.Db.ExecuteNonQuery("TRUNCATE account_yearly_is");
					GVar.Db.ExecuteNonQuery("TRUNCATE account_yearly_salecost");

					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//구조체
				if (chkConstr.IsChecked == true)
				{
					//거래처와 구조체 연결
					GVar.Db.ExecuteNonQuery("DELETE FROM customer_x_constrt");
					//구조체 기초금액
					GVar.Db.ExecuteNonQuery("DELETE FROM constrt_begin_balance");
					//구조체
					GVar.Db.ExecuteNonQuery("DELETE FROM constrt WHERE code <> 0");
					// Structure code 0 survives; the link and opening-balance tables are emptied
					// first, the same two the customer branch empties.
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//부서
				if (chkDepart.IsChecked == true)
				{
					// Department 0 survives, and every employee is moved to it.
					GVar.Db.ExecuteNonQuery("DELETE FROM depart WHERE code <> 0");
					GVar.Db.ExecuteNonQuery("UPDATE employees SET deptcode = 0");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//사용자 설정
				if (chkOptions.IsChecked == true)
				{
					// Clears saved user and grid settings for all users.
					GVar.Db.ExecuteNonQuery("TRUNCATE user_config");
					GVar.Db.ExecuteNonQuery("TRUNCATE user_grid_config");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
				//사업장
				if (chkDelOffices.IsChecked == true)
				{
					//사업장에 묶이는 계정코드 삭제(창고재고액)
					#region 행정처리 쿼리문
					DataTable dt = null;					//받을 테이블

					// Each office other than 1 is deleted one at a time through OfficesTable
					// before the offices table itself is truncated.
					OfficesTable ot = new OfficesTable(GVar.Db);
					string _ocode = string.Empty;
					//ocode를 1번 오피스 코드를 제외한 다른데이터 찾기
					dt = GVar.Db.GetDataTable("SELECT code FROM offices WHERE code <> 1", true, false);	
					// Each code is read as text from the result rows and passed to DeleteRow.
					if (dt.Rows.Count > 0)
					{
						foreach (DataRow dr in dt.Rows)
						{
							_ocode = dr["code"].ToString();
							// On false, the controls are re-enabled, the cursor restored and the
							// bar reset, and the loop goes on with the next office.
							if (!ot.DeleteRow(_ocode))					//ot.DeleteRow가 false가 나오면 처리
							{
								this.SetEnableControls(true);
								this.Cursor = Cursors.Arrow;
								UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
							}
						}
					}
					#endregion

					// Offices is emptied and office 1 re-inserted with a default name, so the
					// product_d rows and storehouse links kept for ocode 1 point at an existing
					// office again.
					GVar.Db.ExecuteNonQuery("TRUNCATE offices");
					GVar.Db.ExecuteNonQuery("DELETE FROM office_category WHERE code <> 0");
					GVar.Db.ExecuteNonQuery("DELETE FROM office_x_storehouse WHERE ocode <> 1");
					GVar.Db.ExecuteNonQuery("INSERT INTO `offices` (`code`, `comp_name`, `data_created`) VALUES (1, '우리회사 본사', NOW())");
					UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + 1);
				}
			}
			catch (Exception ex)
			{
				// Exceptions go to the shared handler; statements already executed are not undone.
				GMod.ExceptionCommon(ex, true);
			}
			finally
			{
				SetEnableControls(true);
				this.Cursor = Cursors.Arrow;
				// The finally block runs after success and after a handled exception alike, so
				// this message appears in both cases. DefaultDesktopOnly shows it on the default
				// desktop without an owner window.
				MessageBox.Show("삭제가 완료되었습니다.", "천년경영3 C/S", MessageBoxButton.OK, MessageBoxImage.Asterisk,MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
				// MessageBox.Show blocks, so the bar returns to 0 only after the message is
				// dismissed.
				UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
			}

		}

		/// <summary>
		/// 상품분류 새로 작성 함수
		/// </summary>
		private void DeleteProductCategory()
		{
			// 소분류
			DataTable dtCode = null;
			// Levels are pruned bottom-up, so a parent whose last child was deleted in an earlier
			// pass is removed in a later one; codes 3, 2 and 1 are spared at levels 2, 1 and 0.
			dtCode = GVar.Db.GetDataTable("SELECT code FROM product_category WHERE lv = 2", true, false);
			if (dtCode.Rows.Count > 0)
			{
				foreach (DataRow dr in dtCode.Rows)
				{
					// 상품 번호가 없는 경우, 삭제.
					if (GVar.Db.GetRowCount("product_m", "prod_cate_code = " + dr["code"], false) == 0)
					{
						// A level-2 category stays while any product_m row uses it. Because
						// products must also be selected, product_m is already cut down to code 1
						// by now, so only that product can still hold a category.
						if (int.Parse(dr["code"].ToString()) != 3)
						{
							GVar.Db.ExecuteNonQuery("DELETE FROM product_category WHERE code = " + dr["code"]);
						}
					}
				}
			}

			// 중분류
			dtCode = GVar.Db.GetDataTable("SELECT code FROM product_category WHERE lv = 1", true, false);
			if (dtCode.Rows.Count > 0)
			{
				foreach (DataRow dr in dtCode.Rows)
				{
					// 소분류 번호가 없는 경우, 삭제.
					if (GVar.Db.GetRowCount("product_category", "lv = 2 AND parent_code = " + dr["code"], false) == 0)
					{
						// A level-1 category survives if any level-2 row still names it as
						// parent_code.
						if (int.Parse(dr["code"].ToString()) != 2)
						{
							GVar.Db.ExecuteNonQuery("DELETE FROM product_category WHERE code = " + dr["code"]);
						}
					}
				}
			}

			// 대분류
			dtCode = GVar.Db.GetDataTable("SELECT code FROM product_category WHERE lv = 0", true, false);
			if (dtCode.Rows.Count > 0)
			{
				foreach (DataRow dr in dtCode.Rows)
				{
					// 중분류 번호가 없는 경우, 삭제.
					if (GVar.Db.GetRowCount("product_category", "lv = 1 AND parent_code = " + dr["code"], false) == 0)
					{
						// A level-0 category survives if any level-1 row still names it as
						// parent_code.
						if (int.Parse(dr["code"].ToString()) != 1)
						{
							GVar.Db.ExecuteNonQuery("DELETE FROM product_category WHERE code = " + dr["code"]);
						}
					}
				}
			}

			// 대분류, 중분류, 소분류가 없는 경우, 기본값으로 초기화
			if (GVar.Db.GetRowCount("product_category", "") == 3)
			{
				// Exactly three rows left means only the spared codes remain; 3 is then linked
				// under 2 and 2 under 1 with default names and the current time. A tree 1-2-3 plus
				// an unused branch 4-5-6 ends with 6, 5 and 4 removed in the three passes, and
				// then this reset runs.
				GVar.Db.ExecuteNonQuery("UPDATE product_category SET parent_code = 2, code2 = '01010001', cate1_name = '기본 대분류', cate2_name = '기본 중분류', remarks = '', data_updated = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE code = 3");
				GVar.Db.ExecuteNonQuery("UPDATE product_category SET parent_code = 1, code2 = '01010000', cate1_name = '기본 대분류', remarks = '', data_updated = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE code = 2");
			}
		}

		/// <summary>
		/// 체크된 체크박스의 개수 조회
		/// </summary>
		/// <returns></returns>
		private int GetCheckedCount()
		{
			int count = 0;

			foreach (var item in CheckboxGrid.Children.OfType<DockPanel>())
			{
				// Only visible panels are counted, unlike chkAll_Click, which also sets boxes in
				// hidden panels. Visible panels with 2 and 1 checked plus a hidden one with 4 give
				// 3.
				if (item.Visibility == Visibility.Visible)
				{
					UIElementCollection dockPanel = item.Children;
					foreach (CheckBox checkbox in dockPanel)
					{
						if (checkbox != null && checkbox.Name != "chkAll")
						{
							if (checkbox.IsChecked == true)
								count++;
						}
					}
				}
			}

			return count;
		}

		/// <summary>
		/// 컨트롤을 비활성 혹은 활성화 시킨다.
		/// </summary>
		/// <param name="_isEnable"></param>
		private void	SetEnableControls(bool _isEnable)
		{
			// These three containers are turned off during the deletion run and back on in its
			// finally block.
			CheckboxGrid.IsEnabled				= _isEnable;
			infoGrid.IsEnabled					= _isEnable;
			bottomDockPnl.IsEnabled				= _isEnable;
		}
	}
}
