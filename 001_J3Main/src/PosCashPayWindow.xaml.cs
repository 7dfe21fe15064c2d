/*
 * Collects payment for one POS sale, or for a customer's outstanding balance, in one of three
 * modes: cash, card, or cash-receipt approval. Window_Loaded needs the caller's properties set
 * first; it loads a one-row sale summary into m_dtTableSale and a one-row receive table into
 * m_dtTable. The TextChanged handlers, TextCal and TextCalCard keep change, discount, approved
 * amount, tax, save points and quick-amount buttons consistent. Each pay button runs AssignData_*
 * to copy the screen into Rows[0], then IsValid_*, optional VAN approval, DbInsert and SetAccount.
 * After that it may add a tax slip, print, and set DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using J3Main.Modules;
using J3Main.BaseClasses;
using MjWpfForms;
using MjLib;
using System.Text.RegularExpressions;

namespace J3Main
{
	/// <summary>
	/// PosCashPayWindow
	/// </summary>
	public partial class PosCashPayWindow : Window
	{
		#region 필드 - 생성자 초기화

		/// <summary>
		/// Data-access object for the receive table; it validates, inserts and deletes rows and
		/// posts the account entry for the payment row.
		/// </summary>
		private DbObject.RecvPayTable m_dbObject;

		/// <summary>
		/// Receive table whose Rows[0] is the single payment row that every AssignData_* method
		/// fills and DbInsert saves.
		/// </summary>
		private DataTable m_dtTable = null;
		private IConfigManager m_cfgForm;

		/// <summary>
		/// One-row summary of what is to be paid (ccode, dealdate, receipt_amount, vat, and midx
		/// when paying a sale), filled by LoadDataSale.
		/// </summary>
		private DataTable m_dtTableSale = null;

		/// <summary>
		/// Mode passed to the constructor; it decides which groups are visible, which keys F5 to F7
		/// press, and which point field RefreshData fills.
		/// </summary>
		private CashPayType m_CashPayType = CashPayType.CASH;
		
		/// <summary>
		/// Re-entrancy guard: TextCal and TextCalCard set it while writing text boxes, so the
		/// TextChanged handlers those writes trigger do not start another calculation.
		/// </summary>
		private bool m_bCalc;
		/// <summary>
		/// True when the approved amount is treated as VAT-inclusive and tax is split out by
		/// CalTax; false makes CalNoTax show zero tax.
		/// </summary>
		private bool m_bTaxYn;
		/// <summary>
		/// Point type for the customer, read only when point management is on; SetSavePoint looks
		/// up rate-based points only when it equals 1.
		/// </summary>
		private int m_iPointIndex;
		private bool m_bPointUseYn;
		/// <summary>
		/// Format string for amounts, chosen in the constructor from the configured number of
		/// decimals; it stays null if the setting matches none of the five cases.
		/// </summary>
		private string m_decimal;

		/// <summary>
		/// Tax-free part of the amount to pay, worked out in LoadDataSale; VanCommunication uses it
		/// to tell the VAN window how much is untaxed.
		/// </summary>
		private double m_dNoTax;
		/// <summary>
		/// VAT total of the sale (0 for balance payments); VanCommunication compares the on-screen
		/// tax with it.
		/// </summary>
		private double m_dPVat;
		/// <summary>
		/// Set from the POS setup option read in Window_Loaded; when true, lowering the tendered
		/// amount to 90% or more of the amount due turns the gap into a discount.
		/// </summary>
		private bool m_bAutoDc;
		/// <summary>
		/// Keeps SetNoticeState inactive while the receipt-layout combo is being filled in
		/// Window_Loaded.
		/// </summary>
		private bool m_bPassSetting;

		#endregion //필드 - 생성자 초기화

		/// <summary>
		/// Pay mode: CASH shows the cash and cash-receipt groups, CARD only the card group, RECEIPT
		/// only the cash-receipt group.
		/// </summary>
		public enum CashPayType
		{
			CASH,
			RECEIPT,
			CARD
		}

		#region 속성

		#region public int ResultMasterIdx
		/// <summary>
		/// 전표를 결정하기 위해서 반드시 필요한 정보. (dealmaster.midx)
		/// </summary>
		public int ResultMasterIdx
		{
			// Must be set before the window loads; it is the sale midx that LoadDataSale queries
			// unless m_bMisuSave is set, and it is also used for tax slips, printing and
			// DeleteCredit.
			get;
			set;
		}
		#endregion //public int ResultMasterIdx

		#region public int m_iCcode
		/// <summary>
		/// 결과 레코드의 거래처가 되는 코드. (dealmaster.ccode)
		/// </summary>
		public int m_iCcode
		{
			get;
			set;
		}
		#endregion //public int m_iCcode

		/// <summary>
		/// When true, the window collects a customer's outstanding balance: m_iCcode is the
		/// customer code that gets queried, no dealidx is written, the credit button is hidden and
		/// no tax slip is made.
		/// </summary>
		public bool m_bMisuSave
		{
			get;
			set;
		}

		/// <summary>
		/// When true, the receipt buttons and receipt group are disabled or hidden, tax is
		/// recomputed on load, and the cash and card approval buttons neither print nor create a
		/// tax slip.
		/// </summary>
		public bool m_bComPlex
		{
			get;
			set;
		}

		/// <summary>
		/// When true, the credit button is hidden and DbInsert first deletes this sale's existing
		/// zero-total receive row before inserting the new payment.
		/// </summary>
		public bool m_bCredit
		{
			get;
			set;
		}
		#endregion //속성

		#region 생성자, 소멸자, Main(), IsValid

		/// <summary>
		/// PosCashPayWindow
		/// </summary>
		public PosCashPayWindow( CashPayType _CashPayType)
		{
			// 이것은 폼 디자이너의 인터페이스 호출입니다. 절대 삭제하지 마십시오.
			this.InitializeComponent();

			// Defaults below mark "not set" (-1 codes) and plain single-payment mode; the caller
			// overwrites the public properties after construction and before the window is shown.
			m_CashPayType = _CashPayType;
			m_dbObject = new DbObject.RecvPayTable(GVar.Db);
			m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
			this.ResultMasterIdx = -1;
			this.m_iCcode = -1;
			m_bTaxYn = true;
			m_bMisuSave = false;
			m_bCalc = false;
			m_bComPlex = false;
			m_dNoTax = 0;
			m_dPVat = 0;
			m_bCredit = false;

			// 계산금액의 소숫점 자리 셋팅
			switch (GVar.ConfigDB.OptAmtDecNum)
			{
				// Each case picks one display precision for amounts; for example DECI_2 formats
				// 12300.5 as 12,300.50.
				case (int)DbObject.ConfigDB.OptionAmountDecNum.DECI_0: // 원단위
					{
						m_decimal = "{0:#,##0}";
					}
					break;

				case (int)DbObject.ConfigDB.OptionAmountDecNum.DECI_1:
					{
						m_decimal = "{0:#,##0.0}";
					}
					break;

				case (int)DbObject.ConfigDB.OptionAmountDecNum.DECI_2:
					{
						m_decimal = "{0:#,##0.#0}";
					}
					break;

				case (int)DbObject.ConfigDB.OptionAmountDecNum.DECI_3:
					{
						m_decimal = "{0:#,##0.##0}";
					}
					break;

				case (int)DbObject.ConfigDB.OptionAmountDecNum.DECI_4:
					{
						m_decimal = "{0:#,##0.###0}";
					}
					break;
			}
		}

		#endregion //생성자, 소멸자, Main(), IsValid

		#region 메서드 - 이벤트 핸들러

		/// <summary>
		/// 윈도우 Load() 이벤트 핸들러입니다.
		/// </summary>
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Restores size and position from the per-form config; if that common step fails, the
			// window closes before any data is loaded.
			if (GMod.WindowLoadedCommon(this, m_cfgForm) == false)
			{
				this.Close();
				return;
			}

			int iQuatReport;

			// Cleared while the receipt-layout combo is filled so that SetNoticeState does nothing
			// until the selected value has been settled below.
			m_bPassSetting = false;

			DevExpress.Xpf.Core.ThemeManager.SetThemeName(fbCRCard, "Default");

			// 포인트 사용여부
			m_bPointUseYn = GVar.ConfigDB.AddonPointManage;
			if(m_bPointUseYn == true)
			{
				// Point type depends on the customer, so m_iCcode must already hold the right code
				// here.
				m_iPointIndex = DbObject.PointEditTable.GetPointType(GVar.Db, m_iCcode);
			}
			else
			{
				m_iPointIndex = 0;
			}

			cmbCardDiv.SelectedIndex = 0;

			// Balance payments query by customer code, sale payments by sale midx; LoadDataSale
			// interprets the argument the same way.
			if(this.m_bMisuSave == true)
			{
				iQuatReport = this.m_iCcode;
			}
			else
			{
				iQuatReport = this.ResultMasterIdx;
			}

			// Credit is offered only for a plain sale payment: any of the credit, complex or
			// balance flags hides the button.
			if(m_bCredit == true)
			{
				btnCredit.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				if (m_bComPlex == true)
				{
					btnCredit.Visibility = System.Windows.Visibility.Hidden;
				}
				if (m_bMisuSave == true)
				{
					btnCredit.Visibility = System.Windows.Visibility.Hidden;
				}
			}

			// If the stored layout value is not among the combo items, SelectedValue stays null;
			// the setting is then reset and read again before SetNoticeState parses it.
			FillComboBoxUtil.Fill(this.cmbReceiptType, DbObject.ReceiptTable.GetFillComboBoxData2(), FillComboBoxUtil.TopItemType.NONE);
			this.cmbReceiptType.SelectedValue = GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_영수증양식", "1");

			if(this.cmbReceiptType.SelectedValue == null)
			{
				GMod.GetUserConfig("PosSetUpWindow").SetValue("POS_영수증양식", "1");
				this.cmbReceiptType.SelectedValue = GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_영수증양식", "1");
			}

			// Combo is now settled, so SetNoticeState can run; later SelectionChanged events also
			// reach it through cmbReceiptType_SelectionChanged.
			m_bPassSetting = true;

			SetNoticeState();

			// Only the exact string "False" (or a missing value, which defaults to it) turns
			// automatic discount off; any other stored value turns it on.
			if (GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_할인금액계산", false.ToString()) == false.ToString())
			{
				m_bAutoDc = false;
			}
			else
			{
				m_bAutoDc = true;
			}

			this.txtTot.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtCashReceipt.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtDc.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtChange.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtApprove.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtCashTax.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtCardReceipt.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtCardApprove.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtCardTax.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;
			this.txtDcCard.DecimalPlaces = GVar.ConfigDB.OptAmtDecNum;

			// Both queries must succeed before the mode-specific layout is built; with no sale
			// rows LoadDataSale has already shown a message.
			if(LoadDataTable(iQuatReport) == false)
			{
				this.Close();
				return;
			}

			// Title suffix and visible groups depend on the pay mode; the card finder is set up
			// only in card mode because only that group is visible then.
			switch (m_CashPayType)
			{
				case CashPayType.CASH:
					this.Title += " - 『현금』";
					this.Grp_Cash.Visibility = System.Windows.Visibility.Visible;
					this.Grp_CashReceipt.Visibility = System.Windows.Visibility.Visible;
					this.Grp_Card.Visibility = System.Windows.Visibility.Hidden;
					break;

				case CashPayType.CARD:
					this.Title += " - 『카드』";
					this.Grp_Cash.Visibility = System.Windows.Visibility.Hidden;
					this.Grp_CashReceipt.Visibility = System.Windows.Visibility.Hidden;
					this.Grp_Card.Visibility = System.Windows.Visibility.Visible;

					CreditCardFindWindow.Params parms = new CreditCardFindWindow.Params("");
					parms.Ocode = GVar.LoginUser.OfficeCode;
					parms.BizMode = BizMode.SALE;
					parms.IsAllowAddNew = true;
					fbCRCard.Parms = parms;
					break;

				case CashPayType.RECEIPT:
					this.Title += " - 『현금 영수증 승인』";
					this.Grp_Cash.Visibility = System.Windows.Visibility.Hidden;
					this.Grp_CashReceipt.Visibility = System.Windows.Visibility.Visible;
					this.Grp_Card.Visibility = System.Windows.Visibility.Hidden;
					break;
			}

			// Working payment row is created here and accepted so that it starts unchanged; every
			// later step writes into Rows[0].
			m_dbObject.GetNewRow(m_dtTable);
			m_dtTable.Rows[0].AcceptChanges();
			
			// RefreshData needs m_dtTableSale loaded, and it fills the amount fields that the
			// point and money-button calculations below read.
			if (RefreshData() == false)
			{
				this.Close();
				return;
			}

			//승인사 선택
			if (GVar.POS_OutsideLock == false)
			{
				if (this.m_cfgForm.GetValue("rdoVan1", false.ToString()) == true.ToString())
				{
					this.rdoVan1.IsChecked = true;
				}
				if (this.m_cfgForm.GetValue("rdoVan2", false.ToString()) == true.ToString())
				{
					this.rdoVan2.IsChecked = true;
				}
			}
			else
			{
				// With the outside lock on, only the first approval route can be used, and that
				// choice is written back to the form config.
				rdoVan2.IsEnabled = false;
				rdoVan1.IsChecked = true;

				m_cfgForm.SetValue("rdoVan1", "True");
				m_cfgForm.SetValue("rdoVan2", "False");
			}

			// Hides or shows the card-type picker to match the approval route restored just above.
			if (m_CashPayType == CashPayType.CARD)
			{
				SetCardDisPlay();
			}

			if (m_bComPlex == true)
			{
				btnRcpt0.IsEnabled = false;
				btnRcpt1.IsEnabled = false;
				this.Grp_Receipt.Visibility = System.Windows.Visibility.Hidden;
			}

			// Quick-amount buttons are built last because they read txtApprove, which RefreshData
			// has just filled.
			SetPointView();

			//돈변경 버튼 구하기
			MakeMoneyBtn();
		}
		/// <summary>
		/// 윈도우 Closing 이벤트 핸들러입니다.
		/// </summary>
		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// 폼의 크기, 위치 레지스트리에 저장
			GMod.WindowClosingCommon(this, m_cfgForm);
		}

		/// <summary>
		/// Shortcut keys work only without modifiers: F5 pays and prints (cash or card), F6
		/// requests cash-receipt approval in cash or receipt mode, F7 pays cash or requests card
		/// approval; in any other case the key passes through.
		/// </summary>
		void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F5:
					if (e.KeyboardDevice.Modifiers == default(ModifierKeys))
					{
						if (m_CashPayType == CashPayType.CASH)
						{
							ControlsUtil.PerformClick(btnRcpt0);
							e.Handled = true;
							return;
						}
						else if (m_CashPayType == CashPayType.CARD)
						{
							ControlsUtil.PerformClick(btnRcpt1);
							e.Handled = true;
							return;
						}
					}
					break;

				case Key.F6:
					if (e.KeyboardDevice.Modifiers == default(ModifierKeys))
					{
						if (m_CashPayType == CashPayType.CASH || m_CashPayType == CashPayType.RECEIPT)
						{
							ControlsUtil.PerformClick(btnApprove_Cash);
							e.Handled = true;
							return;
						}
					}
					break;

				case Key.F7:
					if (e.KeyboardDevice.Modifiers == default(ModifierKeys))
					{
						if (m_CashPayType == CashPayType.CASH)
						{
							ControlsUtil.PerformClick(btnCash);
							e.Handled = true;
							return;
						}
						else if (m_CashPayType == CashPayType.CARD)
						{
							ControlsUtil.PerformClick(btnApprove_Card);
							e.Handled = true;
							return;
						}
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// 윈도우 Render 이벤트 핸들러입니다.
		/// </summary>
		private void Window_ContentRendered(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Shows the five point panels when point management is on; otherwise it collapses them, so
		/// they take no layout space.
		/// </summary>
		private void SetPointView()
		{
			if (m_bPointUseYn == true)
			{
				this.dcp_CashPoint1.Visibility = System.Windows.Visibility.Visible;
				this.dcp_CashPoint2.Visibility = System.Windows.Visibility.Visible;
				this.dcp_CardPoint1.Visibility = System.Windows.Visibility.Visible;
				this.dcp_CardPoint2.Visibility = System.Windows.Visibility.Visible;
				this.dcp_CardPoint3.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.dcp_CashPoint1.Visibility = System.Windows.Visibility.Collapsed;
				this.dcp_CashPoint2.Visibility = System.Windows.Visibility.Collapsed;
				this.dcp_CardPoint1.Visibility = System.Windows.Visibility.Collapsed;
				this.dcp_CardPoint2.Visibility = System.Windows.Visibility.Collapsed;
				this.dcp_CardPoint3.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Loads the sale summary before the receipt table; the first failure stops the chain and
		/// Window_Loaded then closes the window.
		/// </summary>
		private bool LoadDataTable(int _midx)
		{
			// 데이터 가져 오기
			if (LoadDataSale(_midx) == false)
			{
				// 해당 매출 레코드 로딩 실패
				return false;
			}

			if (LoadDataReceipt() == false)
			{
				// 로딩 실패
				return false;
			}

			return true;
		}
		/// <summary>
		/// 모든 테이블에서 데이터를 DataTable로 가져와서 폼에 뿌려줍니다.
		/// </summary>
		private bool LoadDataSale(int _midx)
		{
			// Two query shapes produce the same column names (ccode, receipt_amount, dealdate,
			// vat), so the code after this works for both balance and sale payments.
			string sSql = " SELECT";

			// Balance mode: the amount due is the customer's current receivable, dealdate is the
			// database's current time and vat is 0.
			if (m_bMisuSave == true)
			{
				sSql = sSql + " code as ccode, cur_recvbl as receipt_amount, now() as dealdate, 0 as vat from customers ";
				sSql = sSql + " where ";
				sSql = sSql + " code = " + _midx;
			}
			else
			{
				// Sale mode: the inner query totals the sale's lines per sale, left-joins existing
				// receive rows, and splits each payment into cash (dealtype 0) or card (dealtype
				// 1) by its dealtype.
				sSql = sSql + " a.midx, a.ccode, SUM(a.amount1) AS cash_amount, ";

				//카드 입금액
				sSql = sSql + " SUM(a.amount2) AS card_amount, ";

				//할인
				sSql = sSql + " SUM(a.dc) AS dc, ";

				//입금편집 - 합계
				sSql = sSql + " SUM(a.amount1) + SUM(a.amount2) AS amount,";
				// With this POS setup option on, the amount due is the customer's whole
				// receivable; otherwise it is the sale total minus cash, card and discount already
				// received, e.g. 50,000 - (20,000 + 10,000 + 1,000) = 19,000.
				if (GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_입금액미수금포함", false.ToString()) == true.ToString())
				{
					sSql = sSql + " a.cur_recvbl as receipt_amount,";
				}
				else
				{
					//입금편집 - 대상입금액
					sSql = sSql + " a.tot_amt - (SUM(a.amount1) + SUM(a.amount2) + sum(a.dc)) as receipt_amount,";
				}

				sSql = sSql + " a.dealdate, a.vat";

				sSql = sSql + " FROM (";
				sSql = sSql + " SELECT a.*, ";
				// A sale with no receive rows gets a null dealtype, which is replaced by 10, so it
				// matches neither 0 nor 1 and adds nothing to either sum.
				sSql = sSql + " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 0 , b.amount, 0) AS amount1, ";
				sSql = sSql + " IIF(IIF(ISNULL(b.dealtype), 10, b.dealtype) = 1 , b.amount, 0) AS amount2, ";
				sSql = sSql + " IIF(ISNULL(b.dc), 0, b.dc) AS dc";
				sSql = sSql + " FROM (";
				sSql = sSql + " SELECT  m.midx, m.ccode, m.dealdate, SUM(d.tot_amt) AS tot_amt, SUM(d.vat) AS vat, c.cur_recvbl";
				sSql = sSql + " FROM ((sale_m AS m";
				sSql = sSql + " INNER JOIN sale_d as d ON m.midx = d.midx)";
				sSql = sSql + " INNER JOIN customers AS c ON m.ccode = c.code)";
				sSql = sSql + " WHERE m.input_type = " + (int)DataInputPath.POS;
				sSql = sSql + " AND m.dealdate ";
				sSql = sSql + " AND m.midx = " + _midx;
				sSql = sSql + " GROUP BY m.midx, m.ccode, m.dealdate, c.cur_recvbl) AS a";
				sSql = sSql + " LEFT JOIN receive AS b ON a.midx = b.dealidx) AS a";

				if (GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_입금액미수금포함", false.ToString()) == true.ToString())
				{
					sSql = sSql + " GROUP BY a.tot_amt, a.midx, a.ccode, a.dealdate, a.vat, a.cur_recvbl";
				}
				else
				{
					sSql = sSql + " GROUP BY a.tot_amt, a.midx, a.ccode, a.dealdate, a.vat";
				}
			}

			// Null means the query failed; an empty result means there is nothing to pay, and the
			// user is told so.
			m_dtTableSale = GVar.Db.GetDataTable(sSql);

			if (m_dtTableSale == null)
			{
				return false;
			}

			if (m_dtTableSale.Rows.Count == 0)
			{
				//결제할 자료가 없습니다.
				MessageBox.Show("결제할 매출자료가 없습니다!", "확인");
				return false;
			}

			// In balance mode the whole receivable counts as tax-free and there is no sale VAT.
			if (this.m_bMisuSave == true)
			{
				m_dNoTax = (double)m_dtTableSale.Rows[0]["receipt_amount"];
				m_dPVat = 0;
			}
			else
			{
				// Second query splits the sale's lines into lines with zero VAT (notax) and taxed
				// lines (tax), and also returns the customer's receivable minus the taxed total.
				sSql = " SELECT ";

				sSql = sSql + " a.notax, (c.cur_recvbl - a.tax) AS notax2 ";

				sSql = sSql + " FROM ";
				sSql = sSql + " (SELECT ";
				sSql = sSql + " m.ccode, ";
				sSql = sSql + " SUM(IIF(d.vat = 0, d.tot_amt, 0)) AS notax, ";
				sSql = sSql + " SUM(IIF(d.vat = 0, 0, d.tot_amt)) AS tax ";
				sSql = sSql + " FROM (sale_m AS m ";
				sSql = sSql + " INNER JOIN sale_d AS d ON m.midx = d.midx) ";
				sSql = sSql + " WHERE ";
				sSql = sSql + " m.midx = " + _midx;
				sSql = sSql + " GROUP BY m.ccode) AS a ";
				sSql = sSql + " INNER JOIN customers AS c ON a.ccode = c.code ";

				DataTable dtTable2 = GVar.Db.GetDataTable(sSql);

				// Must use the same option as the first query: when the whole receivable is being
				// paid, the tax-free part is the receivable minus taxed lines, kept at 0 or above,
				// e.g. 30,000 - 40,000 gives 0.
				if (GMod.GetUserConfig("PosSetUpWindow").GetValue("POS_입금액미수금포함", false.ToString()) == true.ToString())
				{
					m_dNoTax = (double)dtTable2.Rows[0]["notax2"];
					if (m_dNoTax < 0)
					{
						m_dNoTax = 0;
					}
				}
				else
				{
					m_dNoTax = (double)dtTable2.Rows[0]["notax"];
				}

				// Kept for VanCommunication, which treats an on-screen tax equal to this value as
				// the sale's own VAT.
				m_dPVat = (double)m_dtTableSale.Rows[0]["vat"];
			}

			return true;
		}

		/// <summary>
		/// 모든 테이블에서 데이터를 DataTable로 가져와서 폼에 뿌려줍니다.
		/// </summary>
		private bool LoadDataReceipt()
		{
			// Fetches the receive table joined to customer, employee, card, bank and project
			// names, so the working row has the display columns that IsValidInput and DbInsert
			// use.
			string sSql;

			sSql = " select ";
			sSql = sSql + " m.nidx, m.dealdate, ";
			sSql = sSql + " m.ocode, m.ccode, c.comp_alias, c.comp_name, ";
			sSql = sSql + " m.amount, m.total, m.dc, m.dealtype, ";
			sSql = sSql + " m.fee, m.subcode, m.submemo, ";
			sSql = sSql + " m.expiredate, m.charge_code, ";
			sSql = sSql + " e3.name as charge_name, m.remarks, ";
			sSql = sSql + " m.dealidx, m.input_type, ";
			sSql = sSql + " m.billnote_code, bi.code as billnote_name, ";
			sSql = sSql + " m.card_code, cc.name as card_name, ";
			sSql = sSql + " m.bankbook_code, bb.name as bank_name, ";
			sSql = sSql + " m.`savepoint`, ";
			sSql = sSql + " m.usepoint, ";
			// oldtot and oldpoint are derived columns: amount + dc + usepoint and usepoint -
			// savepoint of the stored row.
			sSql = sSql + " m.amount + m.dc + m.usepoint as oldtot, ";
			sSql = sSql + " m.usepoint - m.`savepoint` as oldpoint,";
			sSql = sSql + " m.gcode, ct.const_name as const_name, ";
			sSql = sSql + " m.accountbook_code, ";
			sSql = sSql + " m.data_creator, e2.name as data_creator_name, ";
			sSql = sSql + " m.data_updater, e3.name as data_updater_name, ";
			sSql = sSql + " m.data_updated, ";
			sSql = sSql + " m.data_created, ";
			// Arrear and receivable are returned as net values, each being one balance minus the
			// other.
			sSql = sSql + " c.cur_arrear - c.cur_recvbl as cur_arrear, ";
			sSql = sSql + " c.cur_recvbl - c.cur_arrear  as cur_recvbl, ";
			sSql = sSql + " m.ret_pair_nidx, ";
			sSql = sSql + " m.approvaltype, ";
			sSql = sSql + " 0 as vat, ";
			sSql = sSql + " '00' as allot, m.changemoney ";
			sSql = sSql + " from receive as m ";
			sSql = sSql + " inner join customers as c on m.ccode = c.code ";

			sSql = sSql + " left join employees as e1 on m.data_updater = e1.code ";
			sSql = sSql + " left join employees as e2 on m.data_creator = e2.code ";
			sSql = sSql + " left join employees as e3 on m.charge_code = e3.code ";

			sSql = sSql + " LEFT JOIN billnote as bi ON m.billnote_code = bi.code ";
			sSql = sSql + " LEFT JOIN credit_card as cc on m.card_code = cc.nidx ";
			sSql = sSql + " LEFT JOIN bankbook as bb on m.bankbook_code = bb.nidx ";
			sSql = sSql + " LEFT JOIN constrt as ct ON m.gcode = ct.code ";

			//where
			sSql = sSql + " where m.nidx = -1 ";

			// Window_Loaded passes this table to GetNewRow, and from then on every handler reads
			// and writes Rows[0].
			m_dtTable = GVar.Db.GetDataTable(sSql);

			if(m_dtTable == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Has no effect and always returns true.
		/// </summary>
		private bool LoadDataCustomer(int _ccode)
		{
			return true;
		}

		/// <summary>
		/// 데이터를 새로고칩니다 - 고객 기본 정보.
		/// </summary>
		private bool RefreshData()
		{
			// All amount fields start at the amount due, so by default the whole amount is both
			// tendered and approved; tax fields start at the sale's VAT.
			DataRow dtRow = m_dtTableSale.Rows[0];

			this.txtTot.Text = dtRow["receipt_amount"].ToString();
			this.txtApprove.Text = dtRow["receipt_amount"].ToString();
			this.txtCashReceipt.Text = dtRow["receipt_amount"].ToString();
			this.txtCardReceipt.Text = dtRow["receipt_amount"].ToString();
			this.txtCardApprove.Text = dtRow["receipt_amount"].ToString();
			this.txtCashTax.Text = dtRow["vat"].ToString();
			this.txtCardTax.Text = dtRow["vat"].ToString();

			// 과세.
			if (double.Parse(dtRow["vat"].ToString()) != 0)
			{
				// Non-zero sale VAT selects taxed mode for later recalculations, and zero VAT
				// selects tax-free mode; the user can change this with the tax-type buttons.
				m_bTaxYn = true;
				// In complex mode the cash and card tax are recomputed from the approved amounts.
				// A sale with 0 VAT counts as tax-exempt and shows 0 tax.
				if(m_bComPlex == true)
				{
					CalTax(true);
					CalTax(false);
				}
			}
			else
			{
				m_bTaxYn = false;
			}

			// Only the point field for the active mode is pre-filled; the receipt mode uses the
			// cash fields.
			switch (m_CashPayType)
			{
				case CashPayType.CASH:
					SetSavePoint(true);
					break;

				case CashPayType.CARD:
					SetSavePoint(false);
					break;

				case CashPayType.RECEIPT:
					SetSavePoint(true);
					break;
			}

			return true;
		}

		/// <summary>
		/// Card payment: validate, optionally approve through the VAN window and record its result,
		/// then save, create the tax slip, print and close.
		/// </summary>
		private void btnApprove_Card_Click(object sender, RoutedEventArgs e)
		{
			if (IsValid_Main_Card() == false)
			{
				return;
			}

			// First approval route: the VAN window does the approval, and its card issuer name and
			// approval number are copied into submemo and remarks.
			if (rdoVan1.IsChecked == true)
			{
				m_dtTable.Rows[0]["approvaltype"] = 4;
				m_dtTable.Rows[0].AcceptChanges();

				if (VanCommunication(CashPayType.CARD, PosVanCommonWindow.VanRequestType.CARD_APP) == false)
				{
					return;
				}

				// ModVan.m_dbRowVanOut holds the response of the VAN window that VanCommunication
				// just closed successfully.
				m_dtTable.Rows[0]["submemo"] = ModVan.m_dbRowVanOut["memcom"];
				m_dtTable.Rows[0]["remarks"] = ModVan.m_dbRowVanOut["agreeno"];

				m_dtTable.Rows[0].AcceptChanges();

				// Looks up or creates the card company named in submemo; on success the card code,
				// fee and expected payment date are stored on the row.
				int iCard = GetCardCode();

				if (iCard != -1)
				{
					m_dtTable.Rows[0]["card_code"] = iCard;
					m_dtTable.Rows[0]["fee"] = this.txtChargeCard.Value;

					m_dtTable.Rows[0]["expiredate"] = this.dtpPaydate.EditValue;
						
					m_dtTable.Rows[0].AcceptChanges();
				}
			}

			// Reached on the second route without VAN approval; AssignData_Card has already stored
			// the picked card, fee and date.
			if (PayCard() == true)
			{
				// 결제 완료 됨 메시지 표시
				FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

				// Tax slip and receipt printing are skipped in complex mode; the slip is also
				// skipped for balance payments and when POS_SAVE_TAX is not "True".
				if (m_bComPlex == false)
				{
					if (m_bMisuSave == false)
					{
						if (GVar.ConfigDB.GetValue("POS_SAVE_TAX", false.ToString(), false) == true.ToString())
						{
							//세금전표 생성
							DbObject.SaleTaxTable dbObject = new DbObject.SaleTaxTable(GVar.Db);
							dbObject.PosSaveTax(GVar.Db, this.ResultMasterIdx);
						}
					}
					
					PrintRcpt(3, true);
				}
				
				this.DialogResult = true;
			}
		}

		/// <summary>
		/// Returns the nidx of the sale-side card company whose name equals the VAN issuer name in
		/// submemo, inserting a new company when none exists for this office; returns -1 if the
		/// insert fails.
		/// </summary>
		private int GetCardCode()
		{
			string sSql = string.Empty;
			int iCard;

			DataTable dtTable;

			DataTable dtTable2 = null;
			DbObject.CreditCardTable dbObject = null;

			
			// Defaults given to a newly created card company: fee percentage 2 and settlement
			// after 3 days.
			double dFee = 2;
			int iSetDay = 3;

			iCard = -1;
			// Single quotes in the issuer name are doubled so that the name stays one SQL string
			// literal.
			sSql = " select a.nidx from credit_card as a ";
			sSql = sSql + " where ";
			sSql = sSql + " a.name = '" + m_dtTable.Rows[0]["submemo"].ToString().Replace("'", "''") + "'";
			sSql = sSql + " and a.biztype = 1 ";
			sSql = sSql + " and a.ocode = " + GVar.LoginUser.OfficeCode;

			dtTable = GVar.Db.GetDataTable(sSql);

			if (dtTable != null)
			{
				if (dtTable.Rows.Count > 0)
				{
					iCard = (int)dtTable.Rows[0]["nidx"];
				}
			}

			// New company row gets the same name, so later payments with this issuer find it with
			// the query above.
			if(iCard == -1)
			{
				//해당 카테고리 없을 경우
				dbObject = new DbObject.CreditCardTable(GVar.Db);

				sSql = "select * from credit_card where nidx = -1";
				dtTable2 = GVar.Db.GetDataTable(sSql);
				dbObject.GetNewRow(dtTable2);

				dtTable2.Rows[0]["biztype"] = (int)BizMode.SALE;
				dtTable2.Rows[0]["name"] = m_dtTable.Rows[0]["submemo"].ToString();
				dtTable2.Rows[0]["fee"] = dFee;
				dtTable2.Rows[0]["setday"] = iSetDay;
				dtTable2.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
				dtTable2.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

				if (dbObject.InsertRow(dtTable2.Rows[0]) == true)
				{
					// Reads nidx back from the inserted row to use as the new card code.
					iCard = int.Parse(dtTable2.Rows[0]["nidx"].ToString()); //idx값이 auto increment로 설정됨 - 몇개 정보만 업데이트 하면 됨.
				}
				else
				{
					iCard = -1;
				}
			}

			// Refreshes txtChargeCard and dtpPaydate from the resolved company; with -1 no company
			// matches and both are cleared.
			CRCard_Validate(iCard.ToString());

			return iCard;
		}

		/// <summary>
		/// Opens the VAN dialog for the current mode and returns whether it ended with DialogResult
		/// true; on success the dialog's output is read from ModVan.m_dbRowVanOut.
		/// </summary>
		private bool VanCommunication(CashPayType _PayType, PosVanCommonWindow.VanRequestType _VanType)
		{
			double dAmount = 0;
			double dTax = 0;
			double dTotAmt = 0;

			if (_PayType == CashPayType.CASH)
			{
				dAmount = double.Parse(this.txtApprove.Text.ToString());
				dTax = double.Parse(this.txtCashTax.Text.ToString());
			}
			else if (_PayType == CashPayType.CARD)
			{						
				dAmount = double.Parse(this.txtCardApprove.Text.ToString());
				dTax = double.Parse(this.txtCardTax.Text.ToString());
			}

			// Computes the tax-free amount passed to the VAN window. With zero tax the whole
			// amount is tax-free. When the tax matches the sale VAT, it is m_dNoTax if that is
			// below the amount, otherwise 0. Any other tax gives 0. Example: amount 13,000, tax
			// equal to sale VAT, m_dNoTax 2,000 gives 2,000.
			if (dTax == 0)
			{
				dTotAmt = dAmount;
			}
			else if (dTax == m_dPVat)
			{
				if (m_dNoTax < dAmount)
				{
					dTotAmt = m_dNoTax;
				}
				else
				{
					dTotAmt = 0;
				}
			}
			else
			{
				dTotAmt = 0;
			}

			// Shares the working receive table with the dialog, plus the sale, customer and
			// balance-mode context.
			PosVanCommonWindow window = new PosVanCommonWindow(_PayType);
				
			window.Owner = this;
			window.m_dtTable = m_dtTable;
			window.m_bMisuSave = m_bMisuSave;
			window.ResultMasterIdx = this.ResultMasterIdx;
			window.m_iCcode = m_iCcode;
			window.m_VanType = _VanType;
			window.m_dNoTax = dTotAmt;
			
			// 전송을 하고 저장.
			if (window.ShowDialog() != true)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Card pre-checks run in order: move focus to the approve button, require a card type on
		/// the manual route, copy the screen into the row, then validate the row.
		/// </summary>
		private bool IsValid_Main_Card()
		{
			if (this.btnApprove_Card.IsFocused == false)
			{
				this.btnApprove_Card.Focus();
			}

			// On the manual route there is no VAN response, so the card must be picked by hand.
			if (rdoVan2.IsChecked == true)
			{
				if (this.fbCRCard.Code == "")
				{
					MessageBox.Show("카드종류를 입력하세요", "필수입력");
					this.fbCRCard.Focus();
					return false;
				}
			}

			if (AssignData_Card() == false)
			{
				return false;
			}

			if (IsValid_Card() == false)
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Saves the payment row, then posts the account entry; the entry is posted only if the
		/// insert succeeded.
		/// </summary>
		private bool PayCard()
		{
			bool bRet = false;

			bRet = DbInsert();

			if (!bRet)
			{
				// 데이터 저장 실패시 오류 메시지 표시							
				MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
				return false;
			}

			m_dbObject.SetAccount(GVar.Db, m_dtTable, BizMode.SALE, SaveMode.ADDNEW, -1);

			return true;
		}

		/// <summary>
		/// Copies card-mode inputs into the working row as a card receipt (dealtype "1"), with no
		/// change money.
		/// </summary>
		private bool AssignData_Card()
		{
			double dTotal;
			double dAmount;
			double dDc;
			double dSavePoint;
			double dUsePoint;

			double dPoint;

			#region 데이터 읽어 오기

			dTotal = double.Parse(this.txtCardReceipt.Text);
			dSavePoint = double.Parse(this.txtCardSavepoint.Text);
			dUsePoint = double.Parse(this.txtCardUsepoint.Text);

			dDc = double.Parse(this.txtDcCard.Text);
			// Amount actually charged excludes discount and used points, and total adds them back,
			// so total always equals the entered receipt amount: 10,000 with 500 discount and
			// 1,000 points gives amount 8,500 and total 10,000.
			dAmount = dTotal - dDc - dUsePoint;
			dPoint = dAmount + dDc + dUsePoint;
			#endregion //데이터 읽어 오기

			#region 데이터 지정 - m_dtTable

			DataRow dtRowM = m_dtTableSale.Rows[0];
			DataRow dtRow = m_dtTable.Rows[0];

			dtRow.ChangedAssign("ccode", dtRowM["ccode"]);
			// Stores the customer's receivable as it will be after this payment, e.g. 50,000 -
			// 10,000 = 40,000.
			dtRow.ChangedAssign("cur_recvbl", Get_cur(dtRowM["ccode"].ToString(), dPoint));

			dtRow.ChangedAssign("ocode", GVar.LoginUser.OfficeCode);

			dtRow.ChangedAssign("dealdate", dtRowM["dealdate"]);
			dtRow.ChangedAssign("gcode", 0);
			dtRow.ChangedAssign("dealtype", "1");

			dtRow.ChangedAssign("amount", dAmount);
			dtRow.ChangedAssign("dc", dDc);
			dtRow.ChangedAssign("savepoint", dSavePoint);
			dtRow.ChangedAssign("usepoint", dUsePoint);
			dtRow.ChangedAssign("changemoney", 0);
			dtRow.ChangedAssign("total", dPoint);

			dtRow.ChangedAssign("charge_code", 0);
			if (m_bMisuSave == false)
			{
				dtRow.ChangedAssign("dealidx", dtRowM["midx"]);
			}
			// On the manual route the picked card supplies card code, subcode, name, fee and
			// expected payment date; on the VAN route these are set after approval instead.
			if(rdoVan2.IsChecked == true)
			{
				dtRow.ChangedAssign("fee", this.txtChargeCard.Value);
				dtRow.ChangedAssign("card_code", fbCRCard.Code);

				dtRow.ChangedAssign("expiredate", this.dtpPaydate.EditValue);

				dtRow.ChangedAssign("subcode", fbCRCard.Code);
				dtRow.ChangedAssign("submemo", fbCRCard.Text);
			}

			// Instalment months come from the card division combo text.
			dtRow.ChangedAssign("vat", double.Parse(this.txtCardTax.Text));
			dtRow.ChangedAssign("allot", this.cmbCardDiv.Text.ToString());
			dtRow.ChangedAssign("input_type", DataInputPath.POS);
			#endregion //데이터 지정 - m_dtTable

			return true;
		}

		/// <summary>
		/// Rejects a zero card amount, a deal date inside a closed period, and any row the data
		/// object finds invalid, focusing the reported field when it can take focus.
		/// </summary>
		private bool IsValid_Card()
		{
			#region 입력 값 확인
			DataRow drCustomer = m_dtTableSale.Rows[0];

			// Zero check uses the card amount, but focus moves to the cash amount box.
			if(this.txtCardReceipt.Value == 0)
			{
				MessageBox.Show(@"결제금액이 0원입니다.확인후 다시 결제하여 주십시오.", "확인");
				this.txtCashReceipt.Focus();
				return false;
			}

			// 거래원장에 등록일때는 마감 flag 0, 수정이나 삭제일때는 해당 전표 flag 1
			if (DateTime.Compare(DateTime.Parse(drCustomer["dealdate"].ToString()), GVar.ConfigDB.LastClosingDate) <= 0)
			{
				// A deal date on or before the last closing date is refused, including a date
				// equal to it.
				MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다.\r\n처리를 위해선 [마감해제]를 해야 합니다.", ApplicationDetails.ProductName);
				return false;
			}

			// Field named by the data object's last error is mapped back to a control on this
			// window by its field name.
			if (m_dbObject.IsValidInput(SaveMode.ADDNEW, m_dtTable.Rows[0]) == false)
			{
				if (m_dbObject.LastInvalidErrMessage != string.Empty)
				{
					MessageBox.Show(m_dbObject.LastInvalidErrMessage);
				}

				Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);

				if (ctrl != null && ctrl.Focusable == true)
				{
					ctrl.Focus();
				}
				return false;
			}

			#endregion //입력 값 확인

			return true;
		}

		/// <summary>
		/// Plain cash payment without printing or approval: validate, save and close.
		/// </summary>
		private void btnCash_Click(object sender, RoutedEventArgs e)
		{
			if (IsValid_Main_Cash() == false)
			{
				return;
			}

			if (PayCash() == true)
			{
				// 결제 완료 됨 메시지 표시
				FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

				this.DialogResult = true;
			}
		}

		/// <summary>
		/// Same save sequence as PayCard; it is also used by the credit, cash-receipt and
		/// print-and-pay buttons.
		/// </summary>
		private bool PayCash()
		{
			bool bRet = false;

			bRet = DbInsert();

			if (!bRet)
			{
				// 데이터 저장 실패시 오류 메시지 표시							
				MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
				return false;
			}

			m_dbObject.SetAccount(GVar.Db, m_dtTable, BizMode.SALE, SaveMode.ADDNEW, -1);

			return true;
		}

		/// <summary>
		/// Copies cash-mode inputs into the working row as a cash receipt (dealtype "0"), including
		/// the change given.
		/// </summary>
		private bool AssignData_Cash()
		{
			double dTotal;
			double dAmount;
			double dDc;
			double dSavePoint;
			double dUsePoint;

			double dPoint;

			#region 데이터 읽어 오기

			dTotal = double.Parse(this.txtCashReceipt.Text);
			dSavePoint = double.Parse(this.txtCashSavepoint.Text);
			dUsePoint = double.Parse(this.txtCashUsepoint.Text);

			dDc = double.Parse(this.txtDc.Text);
			// Same split as the card version: amount is receipt minus discount and used points,
			// and total equals the receipt amount.
			dAmount = dTotal - dDc - dUsePoint;
			dPoint = dAmount + dDc + dUsePoint;

			#endregion //데이터 읽어 오기


			#region 데이터 지정 - m_dtTable

			DataRow dtRowM = m_dtTableSale.Rows[0];
			DataRow dtRow = m_dtTable.Rows[0];

			dtRow.ChangedAssign("ccode", dtRowM["ccode"]);
			dtRow.ChangedAssign("cur_recvbl", Get_cur(dtRowM["ccode"].ToString(), dPoint));

			dtRow.ChangedAssign("ocode", GVar.LoginUser.OfficeCode);

			dtRow.ChangedAssign("dealdate", dtRowM["dealdate"]);
			dtRow.ChangedAssign("gcode", 0);
			dtRow.ChangedAssign("dealtype", "0");

			dtRow.ChangedAssign("amount", dAmount);
			dtRow.ChangedAssign("dc", dDc);
			dtRow.ChangedAssign("savepoint", dSavePoint);
			dtRow.ChangedAssign("usepoint", dUsePoint);
			// Change is taken from txtChange as last computed by TextCal.
			dtRow.ChangedAssign("changemoney", double.Parse(this.txtChange.Text));
			dtRow.ChangedAssign("total", dPoint);

			dtRow.ChangedAssign("charge_code", 0);
			dtRow.ChangedAssign("vat", double.Parse(this.txtCashTax.Text));
			dtRow.ChangedAssign("allot", "00");

			if (m_bMisuSave == false)
			{
				dtRow.ChangedAssign("dealidx", dtRowM["midx"]);
			}
			dtRow.ChangedAssign("input_type", DataInputPath.POS);
			#endregion //데이터 지정 - m_dtTable

			return true;
		}

		/// <summary>
		/// Cash checks: non-zero amount, confirmation when neither tendered nor discount was
		/// entered, an open period, and row validity.
		/// </summary>
		private bool IsValid_Cash()
		{
			#region 입력 값 확인

			DataRow drCustomer = m_dtTableSale.Rows[0];

			if (this.txtCashReceipt.Value == 0)
			{
				MessageBox.Show(
					"결제금액이 0원입니다.확인후 다시 결제하여 주십시오.\n\n※ 혹 포인트로 모두 결제시 받은금액을 변경하여 주십시오.", "확인");
				this.txtCashReceipt.Focus();
				return false;
			}

			// Zero tendered with zero discount is allowed only if the user answers Yes.
			if (this.txtTot.Value == 0 && this.txtDc.Value == 0)
			{
				if (MessageBox.Show(
					@"받은금액이나 할인금액이 입력되지 않았습니다. 그래도 저장하시겠습니까?", "필수입력",
					MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				{
					this.txtTot.Focus();
					return false;
				}
			}

			// 거래원장에 등록일때는 마감 flag 0, 수정이나 삭제일때는 해당 전표 flag 1
			if (DateTime.Compare(DateTime.Parse(drCustomer["dealdate"].ToString()), GVar.ConfigDB.LastClosingDate) <= 0)
			{
				MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다.\r\n처리를 위해선 [마감해제]를 해야 합니다.", ApplicationDetails.ProductName);
				return false;
			}

			if (m_dbObject.IsValidInput(SaveMode.ADDNEW, m_dtTable.Rows[0]) == false)
			{
				if (m_dbObject.LastInvalidErrMessage != string.Empty)
				{
					MessageBox.Show(m_dbObject.LastInvalidErrMessage);
				}

				Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);

				if (ctrl != null && ctrl.Focusable == true)
				{
					ctrl.Focus();
				}
				return false;
			}

			#endregion //입력 값 확인

			return true;
		}

		/// <summary>
		/// Inserts the working row as a sale-side receipt, stamped with the logged-in user as
		/// creator and updater, then runs the POS close-key update for its new nidx.
		/// </summary>
		private bool DbInsert()
		{
			// Deletes the earlier credit row first, so that a sale settled after a credit entry
			// keeps only the new payment row.
			if (m_bCredit == true)
			{
				DeleteCredit();
			}

			m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
			m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;

			m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
			m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;

			if (m_dbObject.InsertRow_Biz(m_dtTable.Rows[0], true, BizMode.SALE) == false)
			{
				return false;
			}

			// Uses the nidx read from the row after insertion.
			m_dbObject.PosCloseKeyUpdate(int.Parse(m_dtTable.Rows[0]["nidx"].ToString()));

			return true;
		}

		#endregion //메서드 - 이벤트 핸들러

		/// <summary>
		/// Records the sale on credit: a zero-amount receive row marked in remarks, saved through
		/// the cash path, followed by a print without opening the drawer.
		/// </summary>
		private void btnCredit_Click(object sender, RoutedEventArgs e)
		{
			if (IsValid_Main_Credit() == false)
			{
				return;
			}

			if (PayCash() == true)
			{
				// 결제 완료 됨 메시지 표시
				FloatMsg.Show("외상처리가 되었습니다.", this.Owner);

				this.DialogResult = true;

				// Prints after DialogResult has been set, so the receipt uses the layout and page
				// options still selected on this window.
				PrintRcpt(0, false);
			}
		}
		private bool IsValid_Main_Credit()
		{
			if (AssignData_Credit() == false)
			{
				return false;
			}

			if (IsValid_Credit() == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a credit row in which every money field is zero, so its total is 0; DeleteCredit
		/// later finds exactly such rows by total = 0.
		/// </summary>
		private bool AssignData_Credit()
		{
			double dTotal;
			double dAmount;
			double dDc;
			double dSavePoint;
			double dUsePoint;

			double dPoint;

			#region 데이터 읽어 오기

			// All inputs are fixed at zero, so amount and total are 0 and the stored receivable
			// stays equal to the customer's current balance.
			dTotal = 0;
			dSavePoint = 0;
			dUsePoint = 0;

			dDc = 0;
			dAmount = dTotal - dDc - dUsePoint;
			dPoint = dAmount + dDc + dUsePoint;

			#endregion //데이터 읽어 오기


			#region 데이터 지정 - m_dtTable

			DataRow dtRowM = m_dtTableSale.Rows[0];
			DataRow dtRow = m_dtTable.Rows[0];

			dtRow.ChangedAssign("ccode", dtRowM["ccode"]);
			dtRow.ChangedAssign("cur_recvbl", Get_cur(dtRowM["ccode"].ToString(), dPoint));

			dtRow.ChangedAssign("ocode", GVar.LoginUser.OfficeCode);

			dtRow.ChangedAssign("dealdate", dtRowM["dealdate"]);
			dtRow.ChangedAssign("gcode", 0);
			dtRow.ChangedAssign("dealtype", "0");

			dtRow.ChangedAssign("amount", dAmount);
			dtRow.ChangedAssign("dc", dDc);
			dtRow.ChangedAssign("savepoint", dSavePoint);
			dtRow.ChangedAssign("usepoint", dUsePoint);
			dtRow.ChangedAssign("changemoney", double.Parse(this.txtChange.Text));
			dtRow.ChangedAssign("total", dPoint);

			dtRow.ChangedAssign("charge_code", 0);
			dtRow.ChangedAssign("vat", double.Parse(this.txtCashTax.Text));
			dtRow.ChangedAssign("allot", "00");
			// Remarks value sets credit rows apart from ordinary cash receipts, which also use
			// dealtype "0".
			dtRow.ChangedAssign("remarks", "외상처리");

			if (m_bMisuSave == false)
			{
				dtRow.ChangedAssign("dealidx", dtRowM["midx"]);
			}
			dtRow.ChangedAssign("input_type", DataInputPath.POS);
			#endregion //데이터 지정 - m_dtTable

			return true;
		}

		/// <summary>
		/// Same closing-date and row checks as the cash path, without the amount checks, because a
		/// credit row has no amount.
		/// </summary>
		private bool IsValid_Credit()
		{
			#region 입력 값 확인

			DataRow drCustomer = m_dtTableSale.Rows[0];

			// 거래원장에 등록일때는 마감 flag 0, 수정이나 삭제일때는 해당 전표 flag 1
			if (DateTime.Compare(DateTime.Parse(drCustomer["dealdate"].ToString()), GVar.ConfigDB.LastClosingDate) <= 0)
			{
				MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다.\r\n처리를 위해선 [마감해제]를 해야 합니다.", ApplicationDetails.ProductName);
				return false;
			}

			if (m_dbObject.IsValidInput(SaveMode.ADDNEW, m_dtTable.Rows[0]) == false)
			{
				if (m_dbObject.LastInvalidErrMessage != string.Empty)
				{
					MessageBox.Show(m_dbObject.LastInvalidErrMessage);
				}

				Control ctrl = ControlsUtil.GetControlByFieldName(m_dbObject.LastInvalidErrField, this);

				if (ctrl != null && ctrl.Focusable == true)
				{
					ctrl.Focus();
				}
				return false;
			}

			#endregion //입력 값 확인

			return true;
		}

		/// <summary>
		/// Removes the first active receive row with total 0 for this sale (a credit entry written
		/// by AssignData_Credit); does nothing if the query fails or finds none.
		/// </summary>
		private void DeleteCredit()
		{
			string sSql = string.Empty;
			string sNIdx = string.Empty;

			DataTable dtTable = null;

			// ResultMasterIdx is used as dealidx, so this works only for sale payments and not for
			// balance payments.
			sSql = "select nidx from receive ";
			sSql = sSql + " where ";
			sSql = sSql + " dealidx = " + this.ResultMasterIdx;
			sSql = sSql + " and cancel_flag = 0 ";
			sSql = sSql + " and total = 0 ";
			dtTable = GVar.Db.GetDataTable(sSql);

			if (dtTable != null)
			{
				if (dtTable.Rows.Count > 0)
				{
					sNIdx = dtTable.Rows[0]["nidx"].ToString();
					m_dbObject.DeleteRow_Biz(sNIdx, false, BizMode.SALE);
				}
			}
		}

		/// <summary>
		/// Opens the POS setup dialog; the settings are read by later code that reads them, not
		/// applied to this window now.
		/// </summary>
		private void btnSetUp_Click(object sender, RoutedEventArgs e)
		{
			PosSetUpWindow window = new PosSetUpWindow();
			window.Owner = this;
			window.ShowDialog();
		}

		/// <summary>
		/// Opens the receipt memo editor for the selected layout number.
		/// </summary>
		private void btnNotice_Click(object sender, RoutedEventArgs e)
		{
			int iPageType;
			iPageType = int.Parse(this.cmbReceiptType.SelectedValue.ToString());

			// Editor is owned by this window's owner, not by this window.
			PosReceiptMemoWindow window = new PosReceiptMemoWindow(iPageType);
			window.Owner = this.Owner;
			window.ShowDialog();
		}

		private void cmbReceiptType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//Fill 할 때 OK
			if (e.RemovedItems.Count == 0)
			{
				// Skips the event raised by the first fill, in which nothing was deselected;
				// Window_Loaded calls SetNoticeState itself after the fill.
				return;
			}

			SetNoticeState();
		}

		//적요버튼 상태 셋
		private void SetNoticeState()
		{
			// Layout 0 disables the memo button; for any other layout it is enabled only when that
			// layout has exactly one detail row with rcode 31.
			if (m_bPassSetting == false)
			{
				return;
			}

			string sSql = string.Empty;
			int iReceipt;

			iReceipt = int.Parse(this.cmbReceiptType.SelectedValue.ToString());

			if (iReceipt == 0)
			{
				this.btnNotice.IsEnabled = false;
				return;
			}

			sSql = "";
			sSql = " select count(*) as cnt from receipt_d";
			sSql = sSql + " where ";
			sSql = sSql + " nidx = " + iReceipt;
			sSql = sSql + " and rcode = 31";

			// A count of 0 or of more than 1 both disable the button.
			if(int.Parse(GVar.Db.ExecuteScalar(sSql).ToString()) == 1)
			{
				this.btnNotice.IsEnabled = true;
			}
			else
			{
				this.btnNotice.IsEnabled = false;
			}
		}

		/// <summary>
		/// Turns the shortfall between amount due and tendered into a discount, never negative: due
		/// 12,300 and tendered 12,000 give 300, and tendered 15,000 gives 0.
		/// </summary>
		private void btnDC_Click(object sender, RoutedEventArgs e)
		{
			double dReceiptAmt;

			dReceiptAmt = double.Parse(txtCashReceipt.Text) - double.Parse(txtTot.Text);

			if(dReceiptAmt >= 0)
			{
				this.txtDc.Text = string.Format(m_decimal, dReceiptAmt);
			}
			else
			{
				this.txtDc.Text = string.Format(m_decimal, 0);
			}

			//할인금액을 0원 넣었을 때 거스름돈을 다시 계산해줌
			if (m_bCalc == false)
			{
				// Writing txtDc triggers txtDc_TextChanged, which calls TextCal again; this call
				// covers the case where the text is unchanged and no event fires.
				TextCal(true);
			}
		}

		/// <summary>
		/// Tendered amount changed, from the keyboard, a money button or
		/// txtCashReceipt_TextChanged: recalculate, with auto-discount allowed.
		/// </summary>
		private void txtTot_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextIsValid() == false)
			{
				return;
			}

			// With nothing due, the approved amount is just copied and no change or discount is
			// computed.
			if(double.Parse(txtCashReceipt.Text) == 0)
			{
				txtApprove.Text = txtCashReceipt.Text;
				return;
			}

			if (m_bCalc == false)
			{
				this.TextCal(true, true);
			}
		}

		/// <summary>
		/// Discount changed by hand: recalculate change with the discount included, without
		/// auto-discount.
		/// </summary>
		private void txtDc_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextIsValid() == false)
			{
				return;
			}

			if (double.Parse(txtCashReceipt.Text) == 0)
			{
				return;
			}

			if(m_bCalc == false)
			{
				this.TextCal(true);
			}
		}

		/// <summary>
		/// Recomputes change, discount and approved amount from amount due (txtCashReceipt),
		/// tendered (txtTot), discount and used points, then refreshes tax, save points and the
		/// money buttons. bDC says whether the current discount counts; bTotChangeYn enables
		/// auto-discount.
		/// </summary>
		private void TextCal(bool bDC, bool bTotChangeYn = false)
		{
			// Set first, because the writes to txtTot and txtDc below raise TextChanged events
			// that must not start a nested calculation.
			m_bCalc = true;
			double sTot = 0;
			double sDc = 0;
			double sCash = 0;
			double sTem = 0;
			double sDcCha = 0;
			double sUsePoint = 0;
			double sCha = 0;

			// Box whose text has no digit counts as 0 and is not parsed.
			if (Regex.Replace(txtTot.Text, @"\D", "") != "")
			{
				sTot = double.Parse(txtTot.Text.ToString());
			}

			if (Regex.Replace(txtCashReceipt.Text, @"\D", "") != "")
			{
				sCash = double.Parse(txtCashReceipt.Text.ToString());
			}

			if (Regex.Replace(txtDc.Text, @"\D", "") != "")
			{
				sDc = double.Parse(txtDc.Text.ToString());
			}

			if (Regex.Replace(txtCashUsepoint.Text, @"\D", "") != "")
			{
				sUsePoint = double.Parse(txtCashUsepoint.Text.ToString());
			}

			// Positive difference means the customer paid too little, negative means too much: due
			// 12,300, tendered 15,000 and no discount give -2,700.
			if (bDC)
			{
				sDcCha = sCash - (sTot + sDc + sUsePoint);
			}
			else
			{
				sDcCha = sCash - (sTot + sUsePoint);
			}

			txtTot.Text = string.Format(m_decimal, sTot);

			// Exact payment leaves no change; without bDC the discount is also reset to 0.
			if (sDcCha == 0)
			{
				if (!bDC)
				{
					sDc = 0;
				}

				sCha = 0;
			}
			else if (sDcCha < 0)
			{
				if(!bDC)
				{
					sDc = 0;
				}

				// Overpayment becomes change, e.g. 2,700, and the approved amount below becomes
				// 15,000 - 2,700 = 12,300.
				sCha = Math.Abs(sDcCha);
			}
			else if (sDcCha > 0)
			{
				if(!bDC)
				{
					// Underpayment without bDC becomes the discount; with bDC the discount is kept
					// unless auto-discount fills the gap.
					sDc = sDcCha;
				}
				else
				{
					//총판매를 변경하면 DC값을 자동으로 계산.
					//판매총액의 90%이하로 입력시에만 작동.
					if (bTotChangeYn == true)
					{
						if (m_bAutoDc == true)
						{
							// Auto-discount applies only when tendered is at least 90% of the
							// amount due: 12,000 / 12,300 = 0.976 gives a discount of 300, while
							// 11,000 / 12,300 = 0.894 leaves it unchanged.
							if ((sTot / sCash) >= 0.9)
							{
								sDc = sCash - sTot;
							}
						}
					}
				}

				//입력한 금액보다 합계가 큰경우 dc발생
				sCha = 0;
			}

			//할인금액을 0원 넣었을 때 거스름돈을 다시 계산해줌
			this.txtDc.Text = string.Format(m_decimal, sDc);
			this.txtChange.Text = string.Format(m_decimal, sCha);

			// Approved amount is tendered minus change and is always shown with no decimals,
			// whatever m_decimal is.
			sTem = sTot - sCha;
			this.txtApprove.Text = string.Format("{0:#,##0}", sTem);

			// Guard is cleared before the tax and point updates, which only write to tax, point
			// and label controls.
			m_bCalc = false;

			if (m_bTaxYn == true)
			{
				CalTax(true);
			}
			else
			{
				CalNoTax(true);
			}

			SetSavePoint(true);

			//돈변경 버튼 구하기
			MakeMoneyBtn();
		}

		/// <summary>
		/// TextChanged can fire while InitializeComponent is still creating controls; until every
		/// amount box named here exists, the handlers do nothing.
		/// </summary>
		private bool TextIsValid()
		{
			if (this.txtTot == null ||
				this.txtCashReceipt == null ||
				this.txtDc == null ||
				this.txtChange == null ||
				this.txtApprove == null ||
				this.txtCardReceipt == null ||
				this.txtCashSavepoint == null ||
				this.txtCashUsepoint == null ||
				this.txtCardSavepoint == null ||
				this.txtCardUsepoint == null ||
				this.txtCardApprove == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fills up to four quick-amount labels with round amounts at or above the approved amount,
		/// larger ones first. Example: 12,300 is padded to "012300" and gives 100,000, 50,000,
		/// 20,000 and 15,000.
		/// </summary>
		private void MakeMoneyBtn()
		{						
			string[] arrBtn = new string[4];

			string strNum = "";
			string strKeep;
			string strHkeep;
			string strApproveAmt;
			string strChange;

			double dApproveAmt;
			double dRoof = 0;
			int iLen = 0;
			int s;
			int i;
			int j = 0;

			this.labMon0.Content = "";
			this.labMon1.Content = "";
			this.labMon2.Content = "";
			this.labMon3.Content = "";

			// Labels are cleared first, so a zero or negative amount leaves all four empty.
			dApproveAmt = double.Parse(this.txtApprove.Text);

			dRoof = dApproveAmt;

			if (dRoof <= 0)
			{
				return;
			}

			// Digit count of the amount sets the zero-padded width: under 5 digits pads to 5,
			// exactly 5 pads to 6, and 6 or more adds one place only when the leading digit is 9.
			iLen = dRoof.ToString().Length;	// 금액 길이

			if (iLen < 5)
			{
				iLen = 5;
				for (int ii = 0; ii < iLen; ii++)
				{
					strNum = strNum + "0";
				}
			}
			else if (iLen == 5)
			{
				// j keeps the leading digit, which later stops half-step suggestions for large
				// amounts starting with 9.
				j = int.Parse(dRoof.ToString().Substring(0, 1)); // 왼쪽 첫번째 숫자
				iLen = iLen + 1;

				for (int ii = 0; ii < iLen; ii++)
				{
					strNum = strNum + "0";
				}
			}
			else
			{
				j = int.Parse(dRoof.ToString().Substring(0, 1)); // 왼쪽 첫번째 숫자
				if (j == 9)
				{
					iLen = iLen + 1;
				}

				for (int ii = 0; ii < iLen; ii++)
				{
					strNum = strNum + "0";
				}
			}

			// Custom format with only zeros left-pads the whole amount, giving a leading 0 that
			// lets the first position round up to a higher power of ten.
			strApproveAmt = String.Format("{0:" + strNum + "}", dApproveAmt);

			s = 0;

			// Each position i splits the string into prefix, digit and tail; candidates raise the
			// digit (or set it to 5) and zero the tail.
			for (i = 0; i < strApproveAmt.Length; i++)
			{
				if (s >= 4)
				{
					break;
				}
				strKeep = strApproveAmt.Substring(0, i);	// 앞거
				strHkeep = strApproveAmt.Substring(i, 1);	// 현재
				strChange = strApproveAmt.Substring(i + 1, strApproveAmt.Length - (i + 1));	// 뒤에거 
				// Digit 9 cannot be raised in place, so that position adds nothing.
				if (strHkeep != "9")
				{
					// Positions with more than four following digits suggest only digit + 1, and
					// only for digits 1 to 3, or for 0 and 4 when the tail is non-zero.
					if (strChange.Length > 4)
					{
						if (int.Parse(strHkeep) <= 4)
						{
							if (strHkeep == "4" || int.Parse(strHkeep) == 0)
							{
								if (double.Parse(strChange) != 0)
								{
									arrBtn[s] = strKeep + (int.Parse(strHkeep) + 1).ToString() + "".PadRight(strChange.Length, '0');
									s = s + 1;

									if (s >= 4)		
									{
										break;
									}
								}
							}
							else
							{
								arrBtn[s] = strKeep + (int.Parse(strHkeep) + 1).ToString() + "".PadRight(strChange.Length, '0');
								s = s + 1;

								if (s >= 4)		
								{
									break;
								}
							}
						}
					}
					else if (strChange.Length == 4)
					{
						// With exactly four following digits, 5 to 8 suggest digit + 1 when the
						// tail is non-zero; 0 to 4 suggest 5 followed by zeros, and also digit + 1
						// when the digit is not 4 and the tail is non-zero.
						if (int.Parse(strHkeep) > 4)
						{
							if (double.Parse(strChange) != 0)
							{
								arrBtn[s] = strKeep + (int.Parse(strHkeep) + 1).ToString() + "".PadRight(strChange.Length, '0');
								s = s + 1;
								if (s >= 4)
								{
									break;
								}
							}
						}
						else
						{
							// In the 012300 example this position yields 50,000, and the next step
							// yields 20,000.
							arrBtn[s] = strKeep + "5" + "".PadRight(strChange.Length, '0');
							s = s + 1;

							if (s >= 4)		
							{
								break;
							}

							if (strHkeep != "4" && double.Parse(strChange) != 0)
							{
								arrBtn[s] = strKeep + (int.Parse(strHkeep) + 1).ToString() + "".PadRight(strChange.Length, '0');
								s = s + 1;
								
								if (s >= 4)		
								{
									break;
								}
							}
						}
					}
					else if (strChange.Length < 4)
					{
						// Last positions follow the same rule, except that the half-step 5 is
						// skipped when the amount starts with 9 and the padded width is 7 or more.
						if (int.Parse(strHkeep) > 4)
						{
							if (strChange != "" && double.Parse(strChange) != 0)
							{
								arrBtn[s] = strKeep + (int.Parse(strHkeep) + 1).ToString() + "".PadRight(strChange.Length, '0');
								s = s + 1;
								if (s >= 4)		
								{
									break;
								}
							}
						}
						else
						{
							if (!(j == 9 && iLen >= 7))
							{
								arrBtn[s] = strKeep + "5" + "".PadRight(strChange.Length, '0');
								s = s + 1;

								if (s >= 4)		
								{
									break;
								}
							}

							if (strHkeep != "4" && strChange != "" && double.Parse(strChange) != 0)
							{
								arrBtn[s] = strKeep + (int.Parse(strHkeep) + 1).ToString() + "".PadRight(strChange.Length, '0');
								s = s + 1;
								if (s >= 4)		
								{
									break;
								}
							}
						}
					}
				}

				// Once the remaining tail is all zeros, the amount is already round at this step
				// and no smaller suggestion is useful.
				if (strChange != "" && double.Parse(strChange) == 0)
				{
					break;
				}
			}

			// Empty or unset slots leave their label blank; btnMon*_Click ignores blank labels.
			for (j = 0; j < 4; j++)
			{
				if (arrBtn[j]!="" && arrBtn[j] != null)
				{

					if (j == 0)
					{
						this.labMon0.Content = string.Format("{0:##,##0}", double.Parse(arrBtn[j]));
					}
					else if (j == 1)
					{
						this.labMon1.Content = string.Format("{0:##,##0}", double.Parse(arrBtn[j]));
					}
					else if (j == 2)
					{
						this.labMon2.Content = string.Format("{0:##,##0}", double.Parse(arrBtn[j]));
					}
					else if (j == 3)
					{
						this.labMon3.Content = string.Format("{0:##,##0}", double.Parse(arrBtn[j]));
					}
				}
			}
		}
		/// <summary>
		/// Returns the customer's receivable minus the given total as text, e.g. 50,000 - 12,300 =
		/// "37700"; an unknown customer gives "0".
		/// </summary>
		private string Get_cur(string _ccode, double _dTotal)
		{
			string sSql;
			double dCur = 0;

			sSql = " SELECT cur_arrear, cur_recvbl FROM customers ";
			sSql = sSql + " WHERE code = " + int.Parse(_ccode);

			DataTable dtTable = GVar.Db.GetDataTable(sSql);

			if (dtTable.Rows.Count > 0)
			{
				DataRow dtRow = dtTable.Rows[0];

				dCur = double.Parse(dtRow["cur_recvbl"].ToString()) - _dTotal;
			}

			return dCur.ToString();
		}

		/// <summary>
		/// Cash payment with receipt: validate, save, close, then print (which by default opens the
		/// drawer).
		/// </summary>
		private void btnRcpt0_Click(object sender, RoutedEventArgs e)
		{
			if (IsValid_Main_Cash() == false)
			{
				return;
			}

			if (PayCash() == true)
			{
				// 결제 완료 됨 메시지 표시
				FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

				this.DialogResult = true;

				PrintRcpt(0);
			}
		}

		/// <summary>
		/// Cash-receipt approval: the branch radios pick approval type 1 to 3 (0 if none), the VAN
		/// window approves, and the row gets a branch label and approval number before it is saved.
		/// </summary>
		private void btnApprove_Cash_Click(object sender, RoutedEventArgs e)
		{
			int iApprovaltype = 0;

			if (IsValid_Main_Cash() == false)
			{
				return;
			}

			if (rdoBranch1.IsChecked == true)
			{
				iApprovaltype = 1;
			}
			else if (rdoBranch2.IsChecked == true)
			{
				iApprovaltype = 2;
			}
			else if (rdoBranch3.IsChecked == true)
			{
				iApprovaltype = 3;
			}

			// Accepted so that the approval type is part of the row's baseline before
			// VanCommunication hands the table to the VAN window.
			m_dtTable.Rows[0]["approvaltype"] = iApprovaltype;
			m_dtTable.Rows[0].AcceptChanges();

			if (VanCommunication(CashPayType.CASH, PosVanCommonWindow.VanRequestType.CASH_APP) == false)
			{
				return;
			}

			if (rdoBranch1.IsChecked == true)
			{
				m_dtTable.Rows[0]["submemo"] = "소득공제";
			}
			else if (rdoBranch2.IsChecked == true)
			{
				m_dtTable.Rows[0]["submemo"] = "지출증빙";
			}
			else if (rdoBranch3.IsChecked == true)
			{
				m_dtTable.Rows[0]["submemo"] = "자진발급";
			}

			// Approval number from the VAN response is stored in remarks.
			m_dtTable.Rows[0]["remarks"] = ModVan.m_dbRowVanOut["agreeno"];

			m_dtTable.Rows[0].AcceptChanges();
			
			if (PayCash() == true)
			{
				// 결제 완료 됨 메시지 표시
				FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

				// Same post-save rules as the card approval button: no slip and no print in
				// complex mode, and no slip for balance payments.
				if (m_bComPlex == false)
				{
					if (m_bMisuSave == false)
					{
						if (GVar.ConfigDB.GetValue("POS_SAVE_TAX", false.ToString(), false) == true.ToString())
						{
							//세금전표 생성
							DbObject.SaleTaxTable dbObject = new DbObject.SaleTaxTable(GVar.Db);
							dbObject.PosSaveTax(GVar.Db, this.ResultMasterIdx);
						}
					}
					
					PrintRcpt(2, true);
				}
				
				this.DialogResult = true;
			}
		}

		/// <summary>
		/// Focus moves to the cash button first, so the value being edited is committed before
		/// AssignData_Cash reads the text boxes.
		/// </summary>
		private bool IsValid_Main_Cash()
		{
			if (this.btnCash.IsFocused == false)
			{
				this.btnCash.Focus();
			}

			if (AssignData_Cash() == false)
			{
				return false;
			}

			if (IsValid_Cash() == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Optionally opens the cash drawer, then prints with the selected receipt layout and page
		/// option; _itype is passed through to the print routine unchanged.
		/// </summary>
		private void PrintRcpt(int _itype, bool _OpenCash = true)
		{
			int iPageType;
			int iPrintType = 0;

			//현금 서랍 이동
			if (_OpenCash == true)
			{
				J3Main.BaseClasses.PosReceiptPrint.OpenCashDrawer(true);
			}

			// Any page option left unchecked gives print type 0.
			iPageType = int.Parse(this.cmbReceiptType.SelectedValue.ToString());

			if(this.rdoPages1.IsChecked == true)
			{
				iPrintType = 1;
			}
			else if (this.rdoPages2.IsChecked == true)
			{
				iPrintType = 2;
			}
			else if (this.rdoPages3.IsChecked == true)
			{
				iPrintType = 3;
			}
			
			// Layout 0 goes to PrintDeal for sale payments, and prints nothing for balance
			// payments.
			if(iPageType == 0)
			{
				if (m_bMisuSave == false)
				{
					PrintDeal();
				}
			}
			else
			{
				// Balance payments print by the new receive nidx with source 1; sale payments
				// print by sale midx with source 0.
				if(m_bMisuSave == true)
				{
					J3Main.BaseClasses.PosReceiptPrint.PrintRcpt(int.Parse(m_dtTable.Rows[0]["nidx"].ToString()), 1, this.Owner, _itype, false, iPageType, iPrintType);
				}
				else
				{
					J3Main.BaseClasses.PosReceiptPrint.PrintRcpt(this.ResultMasterIdx, 0, this.Owner, _itype, false, iPageType, iPrintType);
				}
			}
		}

		/// <summary>
		/// Stores the approval-route choice in the form config so that Window_Loaded can restore
		/// it, then updates the card-type picker.
		/// </summary>
		private void rdoVan1_Click(object sender, RoutedEventArgs e)
		{

			this.m_cfgForm.SetValue("rdoVan1", this.rdoVan1.IsChecked.ToString());

			if(this.rdoVan1.IsChecked == true)
			{
				this.m_cfgForm.SetValue("rdoVan2", "False");
			}
			else
			{
				this.m_cfgForm.SetValue("rdoVan2", "True");
			}
			
			SetCardDisPlay();
		}

		/// <summary>
		/// Same for the second route radio; the rdoVan1 value written follows rdoVan1's current
		/// check state.
		/// </summary>
		private void rdoVan2_Click(object sender, RoutedEventArgs e)
		{

			this.m_cfgForm.SetValue("rdoVan2", this.rdoVan2.IsChecked.ToString());

			if (this.rdoVan1.IsChecked == true)
			{
				this.m_cfgForm.SetValue("rdoVan1", "False");
			}
			else
			{
				this.m_cfgForm.SetValue("rdoVan1", "True");
			}

			SetCardDisPlay();
		}

		/// <summary>
		/// Only in card mode: the card-type picker is hidden on the VAN route and shown on the
		/// manual route.
		/// </summary>
		private void SetCardDisPlay()
		{
			if (m_CashPayType != CashPayType.CARD)
			{
				return;
			}

			if (this.rdoVan1.IsChecked == true)
			{

				DcpCardType.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				DcpCardType.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Same as btnApprove_Card_Click, except that the receipt is also printed in complex mode;
		/// only the tax slip depends on complex and balance mode.
		/// </summary>
		private void btnRcpt1_Click(object sender, RoutedEventArgs e)
		{
			int iCard;

			if (IsValid_Main_Card() == false)
			{
				return;
			}

			if (rdoVan1.IsChecked == true)
			{
				m_dtTable.Rows[0]["approvaltype"] = 4;
				m_dtTable.Rows[0].AcceptChanges();

				if (VanCommunication(CashPayType.CARD, PosVanCommonWindow.VanRequestType.CARD_APP) == false)
				{
					return;
				}

				m_dtTable.Rows[0]["submemo"] = ModVan.m_dbRowVanOut["memcom"];
				m_dtTable.Rows[0]["remarks"] = ModVan.m_dbRowVanOut["agreeno"];

				m_dtTable.Rows[0].AcceptChanges();

				iCard = GetCardCode();

				if (iCard != -1)
				{
					m_dtTable.Rows[0]["card_code"] = iCard;
					m_dtTable.Rows[0]["fee"] = this.txtChargeCard.Value;

					m_dtTable.Rows[0]["expiredate"] = this.dtpPaydate.EditValue;
						
					m_dtTable.Rows[0].AcceptChanges();
				}
			}

			if (PayCard() == true)
			{
				// 결제 완료 됨 메시지 표시
				FloatMsg.Show(J3Main.Properties.Resources.MSG_SAVE_SUCC, this.Owner);

				// Tax slip needs a plain sale payment and POS_SAVE_TAX set to "True".
				if (m_bComPlex == false && m_bMisuSave == false)
				{
					if (GVar.ConfigDB.GetValue("POS_SAVE_TAX", false.ToString(), false) == true.ToString())
					{
						//세금전표 생성
						DbObject.SaleTaxTable dbObject = new DbObject.SaleTaxTable(GVar.Db);
						dbObject.PosSaveTax(GVar.Db, this.ResultMasterIdx);
					}
				}
				
				PrintRcpt(3, true);
				this.DialogResult = true;
			}
		}

		/// <summary>
		/// Switches cash tax to VAT-inclusive mode and recomputes from the cash approved amount;
		/// the flag is shared with card mode.
		/// </summary>
		private void btnCashTaxType1_Click(object sender, RoutedEventArgs e)
		{
			//금액계산.
			m_bTaxYn = true;

			CalTax(true);
		}

		/// <summary>
		/// Switches cash tax to tax-free mode (shows 0); this also changes m_bTaxYn for later card
		/// recalculations.
		/// </summary>
		private void btnCashTaxType2_Click(object sender, RoutedEventArgs e)
		{
			//금액계산.
			m_bTaxYn = false;

			CalNoTax(true);
		}

		private void btnCardTaxType1_Click(object sender, RoutedEventArgs e)
		{
			//금액계산.
			m_bTaxYn = true;

			CalTax(false);
		}

		private void btnCardTaxType2_Click(object sender, RoutedEventArgs e)
		{
			//금액계산.
			m_bTaxYn = false;

			CalNoTax(false);
		}

		/// <summary>
		/// Splits VAT out of the approved amount (cash or card) by dividing by 1.1, rounds the
		/// supply value as configured, and shows amount minus supply as the tax.
		/// </summary>
		private void CalTax(bool _dCashYn)
		{
			double dAmt;
			double dTaxResult = 0;
			double dTax;

			if (_dCashYn == true)
			{
				dAmt = double.Parse(this.txtApprove.Text);
			}
			else
			{
				dAmt = double.Parse(this.txtCardApprove.Text);
			}

			// 12000/10*9=10800(X)
			// 12000/1.1=10909.090909090908(O)

			switch (GVar.ConfigDB.OptTaxRoundType)
			{
				case (int)DbObject.ConfigDB.OptionTaxRoundType.DOWN:	// 내림
					// Inner rounding to 5 places removes float noise before floor or ceiling, so
					// an exact quotient just below a whole number is not pushed down by 1.
					dTaxResult = Math.Floor(Math.Round((dAmt / 1.1), 5));
					break;

				case (int)DbObject.ConfigDB.OptionTaxRoundType.ROUND:	// 반올림
					// 12,000 gives 10,909.09091, rounded to 10,909, so the tax is 1,091; with UP
					// the supply value becomes 10,910 and the tax 1,090.
					dTaxResult = Math.Round(Math.Round((dAmt / 1.1), 5), MidpointRounding.AwayFromZero);
					break;

				case (int)DbObject.ConfigDB.OptionTaxRoundType.UP:	//올림
					dTaxResult = Math.Ceiling(Math.Round((dAmt / 1.1), 5));
					break;
			}

			// Tax is derived by subtraction, so supply value plus tax always equals the approved
			// amount.
			dTax = dAmt - dTaxResult;

			if (_dCashYn == true)
			{
				this.txtCashTax.Text = dTax.ToString();
			}
			else
			{
				this.txtCardTax.Text = dTax.ToString();
			}
		}

		private void CalNoTax(bool _dCashYn)
		{
			if (_dCashYn == true)
			{
				this.txtCashTax.Text = "0";
			}
			else
			{
				this.txtCardTax.Text = "0";
			}
		}

		/// <summary>
		/// After a card is picked in the finder, its fee and expected payment date are
		/// recalculated.
		/// </summary>
		private void fbCRCard_AfterFind(object sender, bool succ)
		{
			CRCard_Validate(fbCRCard.Code);
		}
		/// <summary>
		/// Looks up the card company by nidx and shows its fee on the discounted card amount and
		/// its expected payment date; an empty or unknown code clears both.
		/// </summary>
		private void CRCard_Validate(string _code)
		{
			#region 예정일 계산

			string sSql;

			double dFee = 0;
			double dFeePrice = 0;
			double dTotal;

			// Fee base is card amount minus card discount, e.g. 10,000 - 500 = 9,500.
			dTotal = double.Parse(this.txtCardReceipt.Text) - double.Parse(this.txtDcCard.Text);
			
			int iSetDay = 0;

			// Empty code becomes -1 so that int.Parse succeeds.
			if (_code == "")
			{
				_code = "-1";
			}

			// Percentage and day labels are built in SQL, and the payment date is now plus the
			// settlement days, as computed by the database.
			sSql = " SELECT a.fee, a.setday, CONCAT('(',a.fee,'%)') as fee_name, concat('(',a.setday,'일후)') as setday_name, ";
			sSql = sSql + " cdate(NOW() + a.setday) as paydate FROM credit_card as a";
			sSql = sSql + " WHERE a.nidx = " + int.Parse(_code);

			DataTable dtTable = GVar.Db.GetDataTable(sSql);
			
			if (dtTable.Rows.Count > 0)
			{
				DataRow dtRow = dtTable.Rows[0];

				dFee = double.Parse(dtRow["fee"].ToString());
				iSetDay = int.Parse(dtRow["setday"].ToString());

				// Fee is a percentage of the base: 9,500 at 2% gives 190.
				dFeePrice = dTotal * (dFee / 100);

				this.txtChargeCard.Text = dFeePrice.ToString();
				this.dtpPaydate.EditValue = GMod.ConvertToDateTime(dtRow["paydate"]);
			}
			else
			{
				this.txtChargeCard.Text = "0";
				this.dtpPaydate.EditValue = null;
			}
			#endregion // 예정일 계산
		}

		/// <summary>
		/// Proposes points to earn for cash or card when that field is still 0, so a value already
		/// entered is kept.
		/// </summary>
		private void SetSavePoint(bool bCash)
		{
			double dCashPoint = 0;
			double dCardPoint = 0;
			double dTotal;

			// Rates are looked up only for point type 1; for any other type both rates stay 0 and
			// the proposal is 0.
			if (m_iPointIndex == 1)
			{
				DbObject.PointEditTable.GetCustomerPointRate(GVar.Db, this.m_iCcode, out dCashPoint, out dCardPoint);
			}

			//transaction insert 전에 확인
			if (bCash == true)
			{
				// Points are the approved amount times the rate percentage: 12,300 at 1% gives
				// 123.
				if (double.Parse(txtCashSavepoint.Text.ToString()) == 0)
				{
					dTotal = double.Parse(txtApprove.Text.ToString());
					txtCashSavepoint.Text = (dTotal * (dCashPoint / 100)).ToString();
				}
			}
			else
			{
				if (double.Parse(txtCardSavepoint.Text.ToString()) == 0)
				{
					dTotal = double.Parse(txtCardApprove.Text.ToString());
					txtCardSavepoint.Text = (dTotal * (dCardPoint / 100)).ToString();
				}
			}
		}

		/// <summary>
		/// Opens the point editor with the cash amount and current points; on OK it copies the
		/// saved and used points back, then always recalculates cash.
		/// </summary>
		private void btnCashPoint_Click(object sender, RoutedEventArgs e)
		{
			RecvPayPointWindow window = new RecvPayPointWindow();
			bool? bRet = null;

			window.Ccode = this.m_iCcode;
			window.m_dAmount = double.Parse(this.txtApprove.Text.ToString());
			window.m_iPointIndex = m_iPointIndex; //포인트 에디트에서 기본값 보이기
			window.txtSave_Point.Text = this.txtCashSavepoint.Text;
			window.txtUse_Point.Text = this.txtCashUsepoint.Text;
			window.m_bCashSaveYn = true;

			// Customer's current point balance is shown for reference.
			window.txtPrev_Point.Text = DbObject.CustomersTable.GetCurnPoint(this.m_iCcode).ToString();
			
			window.Owner = this.Owner;			
			bRet = window.ShowDialog();
						
			if (bRet == true)
			{
				this.txtCashSavepoint.Text = window.txtSave_Point.Text;
				this.txtCashUsepoint.Text = window.txtUse_Point.Text;
			}			

			// Runs without the discount, so any shortfall after points is turned into discount by
			// TextCal.
			TextCal(false);
		}

		/// <summary>
		/// Card version of the point editor; it recalculates with TextCalCard whether or not the
		/// dialog was confirmed.
		/// </summary>
		private void btnCardPoint_Click(object sender, RoutedEventArgs e)
		{
			RecvPayPointWindow window = new RecvPayPointWindow();
			bool? bRet = null;

			window.Ccode = this.m_iCcode;
			window.m_dAmount = double.Parse(this.txtCardApprove.Text.ToString());
			window.m_iPointIndex = m_iPointIndex; //포인트 에디트에서 기본값 보이기
			window.txtSave_Point.Text = this.txtCardSavepoint.Text;
			window.txtUse_Point.Text = this.txtCardUsepoint.Text;
			window.m_bCashSaveYn = false;			
			window.txtPrev_Point.Text = DbObject.CustomersTable.GetCurnPoint(this.m_iCcode).ToString();

			window.Owner = this.Owner;
			bRet = window.ShowDialog();

			if (bRet == true)
			{
				this.txtCardSavepoint.Text = window.txtSave_Point.Text;
				this.txtCardUsepoint.Text = window.txtUse_Point.Text;
			}

			TextCalCard();
		}
		
		/// <summary>
		/// Card discount changed: recalculate unless a calculation is already running or the card
		/// amount is 0.
		/// </summary>
		private void txtDcCard_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextIsValid() == false)
			{
				return;
			}

			if (double.Parse(txtCardReceipt.Text) == 0)
			{
				return;
			}

			if (m_bCalc == false)
			{
				this.TextCalCard();
			}
		}

		/// <summary>
		/// Recomputes the approved card amount from card amount, discount and used points, then
		/// refreshes card tax and save points.
		/// </summary>
		private void TextCalCard()
		{
			m_bCalc = true;
			double sDc = 0;
			double sTot = 0;
			double sTem = 0;
			double sDcCha = 0;
			double sUsePoint = 0;
			double sCha = 0;

			if (Regex.Replace(txtCardReceipt.Text, @"\D", "") != "")
			{
				sTot = double.Parse(txtCardReceipt.Text.ToString());
			}

			if (Regex.Replace(txtDcCard.Text, @"\D", "") != "")
			{
				sDc = double.Parse(txtDcCard.Text.ToString());
			}

			if (Regex.Replace(txtCardUsepoint.Text, @"\D", "") != "")
			{
				sUsePoint = double.Parse(txtCardUsepoint.Text.ToString());
			}

			// The difference is the negative of discount plus used points, e.g. 10,000 - (10,000 +
			// 500 + 0) = -500.
			sDcCha = sTot - (sTot + sDc + sUsePoint);

			if (sDcCha == 0)
			{
				sCha = 0;
			}
			else if (sDcCha < 0)
			{
				sCha = Math.Abs(sDcCha);
			}
			else if (sDcCha > 0)
			{
				//입력한 금액보다 합계가 큰경우 dc발생
				sCha = 0;
			}

			this.txtDcCard.Text = string.Format(m_decimal, sDc);

			// A -500 difference gives 500 to subtract, so 10,000 is approved as 9,500, formatted
			// with no decimals.
			sTem = sTot - sCha;
			this.txtCardApprove.Text = string.Format("{0:#,##0}", sTem);

			m_bCalc = false;

			if (m_bTaxYn == true)
			{
				CalTax(false);
			}
			else
			{
				CalNoTax(false);
			}

			SetSavePoint(false);
		}

		/// <summary>
		/// Puts the label's suggested amount into the tendered box, which starts TextCal through
		/// txtTot_TextChanged; an empty label does nothing.
		/// </summary>
		private void btnMon0_Click(object sender, RoutedEventArgs e)
		{
			string sTem = "";
			sTem = labMon0.Content.ToString();
			if (sTem=="")
			{
				return;
			}
			this.txtTot.Text = sTem;
		}

		private void btnMon1_Click(object sender, RoutedEventArgs e)
		{
			string sTem = "";
			sTem = labMon1.Content.ToString();
			if (sTem=="")
			{
				return;
			}
			this.txtTot.Text = sTem;
		}

		private void btnMon2_Click(object sender, RoutedEventArgs e)
		{
			string sTem = "";
			sTem = labMon2.Content.ToString();
			if (sTem=="")
			{
				return;
			}
			this.txtTot.Text = sTem;
		}

		private void btnMon3_Click(object sender, RoutedEventArgs e)
		{
			string sTem = "";
			sTem = labMon3.Content.ToString();
			if (sTem=="")
			{
				return;
			}
			this.txtTot.Text = sTem;
		}

		/// <summary>
		/// Keeps tendered equal to the amount due whenever the due amount changes and contains a
		/// digit; the write to txtTot triggers the cash recalculation.
		/// </summary>
		private void txtCashReceipt_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextIsValid() == false)
			{
				return;
			}

			if (Regex.Replace(txtCashReceipt.Text, @"\D", "") != "")
			{
				// RefreshData fills txtCashReceipt, so this handler also sets the first tendered
				// amount when the window loads.
				txtTot.Text = txtCashReceipt.Text.ToString();
			}
		}

		/// <summary>
		/// Card amount changed: copy it to the approved box when it contains a digit, then always
		/// recalculate.
		/// </summary>
		private void txtCardReceipt_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextIsValid() == false)
			{
				return;
			}

			if (Regex.Replace(txtCardReceipt.Text, @"\D", "") != "")
			{
				txtCardApprove.Text = txtCardReceipt.Text.ToString();
			}

			TextCalCard();
			
		}

		/// <summary>
		/// Layout 0 printing is reached here and only shows a message that the deal statement
		/// cannot be printed in offline mode.
		/// </summary>
		private void PrintDeal()
		{
			MessageBox.Show("오프라인 모드에서는 [거래명세표 인쇄]를 지원하지 않습니다.", "확인");
		}
	}
}
