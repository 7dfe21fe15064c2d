/*
 * Issues electronic tax invoices for the sale records selected on this screen and prints their
 * paper copies. ETaxPrint and ETaxRePrint load the PC print settings, gather and validate the
 * serials into m_sPrnno, and ask the user for a normal or amended issue. They then run ETax_Main,
 * which logs in, checks the point expiry date and balance, and sends one invoice per distinct
 * serial. For amendments with reason 01 or 05, it first sends a negated copy of the original
 * invoice. The fields m_sPrnno, m_bTaxKindChange, m_sTaxCngReason, m_sTaxCngAPPV, m_sTaxCngDate
 * and m_midx_change must be set before ETax_Main reads them. After a successful run the open sales
 * ledger panels are refreshed, a paper print is offered, and the user can jump to the e-tax
 * management screen.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using MjWpfForms.PhpBridge;
using DevExpress.Xpf.Grid;
using J3Main.DbObject;
using Microsoft.Win32;
using MjWpfForms.ZipCode;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Linq.Expressions;
using J3Main.BaseClasses;
using System.Threading;
using J3Main.Properties;
using System.Net.NetworkInformation;
using System.Printing;

using OpenNETCF.Desktop.Communication;		// http://opennetcf.org

namespace J3Main
{
	/// <summary>
	/// ReceiveTaxManageUC.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class ReceiveTaxManageUC : MdiChildCommon
	{
		#region [SaleDataRefresh]
		/// <summary>
		/// SaleDataRefresh
		/// </summary>
		void SaleDataRefresh(bool _bDeleteYn = false)
		{
			// ParentUC is reused for two different panels; each lookup by tag returns null when
			// that panel is not open, and each cast assumes the panel registered under that tag is
			// of the named type.
			MdiChildCommon ParentUC = null;

			string strSql;

			#region [매출장 업데이트]

			// The receive/pay ledger panel is refreshed first, for the row tied to m_ReceiveNO,
			// whether or not a tax number is later found.
			ParentUC = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("RecvPayManageUC_SALE");

			if (ParentUC != null)
			{
				((RecvPayManageUC)ParentUC).RefreshBridgeSheetRow(m_ReceiveNO, false);
			}

			#endregion

			#region [매출장 세금계산서 발행건 승인번호 업데이트]

			// A value of -1 means no receive record is linked, so the else branch just reloads
			// whatever master the open sale screen shows.
			if (m_ReceiveNO != -1)
			{
				#region [발행 마스타인덱스]

				#region [저장]
				
				// 매출장의 스크린에서 해당 거래처를 찾아서 DataTable을 Refresh 한다.
				if (_bDeleteYn == true)
				{
					#region [전체 화면 조회 조건에서 삭제후에는 갱신 되도록(20130410)]

					// 해당거래처 화면이 안 열려 있을때 NULL을 Return 받는다.
					ParentUC = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("SaleSaveUC_SALE");
					// After a delete, the tax number may no longer lead to a sale master, so no
					// query is made and the screen reloads its own current master.
					if (ParentUC != null)
					{
						int midx = ((SaleSaveUC)ParentUC).MasterIndex;
						((SaleSaveUC)ParentUC).RefreshDataTable(midx);
					}

					#endregion
				}
				else
				{
					// Finds the sale master whose detail lines carry the tax number of receive
					// record m_ReceiveNO; the inner group by collapses repeated taxno values so
					// the subquery yields one value, and the outer group by collapses the detail
					// lines of one master.
					strSql = "";
					strSql += " select midx from sale_d ";
					strSql += " where ";
					strSql += " taxno = (select taxno from receive where nidx = " + m_ReceiveNO;
					strSql += " group by taxno) ";
					strSql += " group by midx ";

					// 마스타 인덱스를 구한다.
					string sMidx = GVar.Db.ExecuteScalar(strSql);

					// An empty result means no sale detail carries that tax number; nothing more
					// is refreshed.
					if (sMidx == "")
					{
						return;
					}

					// 해당거래처 화면이 안 열려 있을때 NULL을 Return 받는다.
					int nMidx = int.Parse(sMidx);
					ParentUC = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("SaleSaveUC_SALE");
					// Both branches reload the open screen: if it shows the found master it
					// reloads that one, otherwise it reloads the master it already shows, e.g.
					// found 12 while the screen shows 15 reloads 15.
					if ((ParentUC != null) && (nMidx != -1))
					{
						if (nMidx == ((SaleSaveUC)ParentUC).MasterIndex)
						{
							((SaleSaveUC)ParentUC).RefreshDataTable(nMidx);
						}
						else
						{
							nMidx = ((SaleSaveUC)ParentUC).MasterIndex;
							((SaleSaveUC)ParentUC).RefreshDataTable(nMidx);
						}
					}
				}

				
				#endregion
				#endregion
			}
			else
			{
				ParentUC = ((MainWindow)Application.Current.MainWindow).GetPanelByTagName("SaleSaveUC_SALE");

				if (ParentUC != null)
				{
					int midx = ((SaleSaveUC)ParentUC).MasterIndex;
					((SaleSaveUC)ParentUC).RefreshDataTable(midx);
				}
			}
			
			#endregion
		}

		#endregion

		#region [PaperPrint]
		/// <summary>
		/// PaperPrint
		/// </summary>
		void PaperPrint(bool bTempYn = false)
		{
			// The local default print queue is only used when no e-tax printer name is stored in
			// the application settings.
			PrintQueue printQueue = (new System.Printing.LocalPrintServer()).DefaultPrintQueue; //프린팅 큐 
			string printQueueString = printQueue.FullName;   //프린터 이름

			PrintPreviewWindow win = new PrintPreviewWindow(true);
			win.Owner = this.Owner;
			if (Settings.Default.Printer_ETax == "")
			{
				win.m_PrintName = printQueueString;
			}
			else
			{
				win.m_PrintName = Settings.Default.Printer_ETax;
			}

			// Settings are reloaded here so that m_bchkSkipPreview reflects the current PC config
			// before it is handed to the preview window.
			SetPrnSetting();

			win.m_bPreviewSkip = m_bchkSkipPreview;

			////재발행인 경우
			if (rdoRePrn_Take.IsChecked == true)
			{
				Cursor = Cursors.Wait;
				RePrint(win);
				Cursor = Cursors.Arrow;
				win.ShowDialog();
			}

			if (rdoRePrn_Stand.IsChecked == true)
			{
				Cursor = Cursors.Wait;
				Print(win);
				Cursor = Cursors.Arrow;
				bool? bResult = win.ShowDialog();

				#region [내부승인일경우 Paper 인쇄후에 매출장에 INSERT 해준다.]
				// With bTempYn, the outcome depends on the print dialog: a true result moves the
				// selected rows to the ledger and refreshes it, while false or null releases the
				// reserved number through UnTempPrnTaxNO.
				if (bTempYn)
				{
					if (bResult == true)
					{
						// 발행한 건을 매출장에 반영한다.
						Delete_Selected();

						// 매출장에 표시한다.
						SaleDataRefresh();
						MjWpfForms.FloatMsg.Show("발행을 완료하였습니다!", this);
					}
					// 내부승인 바코드를 매출장으로 올린후에 수화동에 수화한 후 보조단말기로 스캔하여
					// [전자세금계산서 관리 - 세금계산서 발행]을 누른 후 [ 초기화 ]를 누르게 되면
					// 예비 저장되어 있던 NO가 반품NO가 되어 버린다..
					else
					{
						UnTempPrnTaxNO();
					}

				}
				#endregion
			}
		}
		#endregion

		#region [ SetPrnSetting ]
		/// <summary>
		/// SetPrnSetting
		/// </summary>
		void SetPrnSetting()
		{
			// Each value is read as text with a default of false, 0 or 7 when the key is absent;
			// bool.Parse, int.Parse and double.Parse throw if a stored value is not valid text for
			// its type.
			m_bchkSMS = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_SMS발송", false.ToString()));
			m_bchkSeal = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_도장인쇄여부", false.ToString()));
			m_iSealKInd = int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_도장종류", "0"));
			m_bchkFreeTaxForm = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_면세양식", false.ToString()));
			m_bchkSkipPreview = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_미리보기생략", false.ToString()));
			m_bchkPrnSerial = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_일련번호인쇄", false.ToString()));
			m_bchkPrnBookNo = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_책번호인쇄", false.ToString()));
			m_bchkZeroTaxForm = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_영세발행", false.ToString()));
			m_bchkCPPrn = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_공급자정보인쇄", false.ToString()));
			m_bchkDamDang = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_담당자인쇄", false.ToString()));
			m_bchk_Phone = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_공급자", false.ToString()));
			m_bchkTaxZero = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_부가세0표시", false.ToString()));
			m_bchkPrintBigo = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_비고표기", false.ToString()));
			m_bchkEtaxType = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_외 몇건으로 표기", false.ToString()));
			m_iPaperStyle = int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_용지선택", "0"));
			m_dFontSize = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_상품명폰트", "7"));
			m_dUpMargin = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_위쪽여백", "0"));
			m_dLeftMargin = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_왼쪽여백", "0"));

			// Write-date mode: 0 prints blank, 1 prints the date as is, 2 prints year and month
			// only. The keys are tested in that order and the first stored as exactly "True" wins;
			// if none is set, the mode stays 1.
			m_iPrintDateType = 1;

			if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자공란", false.ToString()) == true.ToString())
			{
				m_iPrintDateType = 0;
			}
			else if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자그대로인쇄", false.ToString()) == true.ToString())
			{
				m_iPrintDateType = 1;
			}
			else if (GVar.ConfigPC.GetValue("세금계산서인쇄_작성일자년월만인쇄", false.ToString()) == true.ToString())
			{
				m_iPrintDateType = 2;
			}

			// Deal-date mode uses the same rule: 0 blank, 1 as is, 2 month only. It defaults to 1.
			m_iDealDateType = 1;

			if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자공란", false.ToString()) == true.ToString())
			{
				m_iDealDateType = 0;
			}
			else if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자그대로인쇄", false.ToString()) == true.ToString())
			{
				m_iDealDateType = 1;
			}
			else if (GVar.ConfigPC.GetValue("세금계산서인쇄_거래일자월만인쇄", false.ToString()) == true.ToString())
			{
				m_iDealDateType = 2;
			}
		}
		#endregion

		#region [ ETaxRePrint ]
		/// <summary>
		/// ETaxRePrint
		/// </summary>
		void ETaxRePrint()
		{
			SetPrnSetting();

			// m_sPrnno is rebuilt as a comma-prefixed list of serials from selected rows with no
			// approval number; e.g. serials 5 and 7 give ",5,7". ETax_Main later strips the first
			// comma and removes duplicates.
			m_sPrnno = string.Empty;

			////승인번호가 없는 건의 일련번호를 구한다.
			foreach (DataRowView item in dataGrid1.SelectedItems)
			{
				if ((item.Row["etax_appv_no"].ToString() == string.Empty) || (item.Row["etax_appv_no"].ToString() == ""))
				{
					m_sPrnno += string.Format(",{0}", item.Row["prnsn"].ToString());
				}
			}

			// A failed validation returns here without the temp-number cleanup that ETaxPrint
			// performs.
			if (ETax_Validate() == false) return;
			
			// Amendment fields are cleared so values left over from an earlier amended issue
			// cannot reach ETax_Main when this run is a normal issue.
			m_sTaxCngReason = "";
			m_sTaxCngAPPV = "";
            m_sTaxCngDate = "";
            m_sOriginTaxtype = "";

			// Only an explicit false result from the dialog stops the issue.
			ETaxV3IssueDiag1Window subWin = new ETaxV3IssueDiag1Window();
			subWin.Owner = this.Owner;
			subWin.m_iEtaxCnt = m_PrnCnt;
			bool? bResult = subWin.ShowDialog();

			if (bResult == false) return;

			// Type 0 is a normal issue; any other type is an amended issue. In that case the
			// dialog's reason, original approval number and original write date are copied for
			// ETax_Main and GetEtaxChangeTable.
			if (subWin.m_iEtaxType == 0) // 일반 발행
			{
				m_bTaxKindChange = false;
			}
			else
			{
				m_sTaxCngReason = subWin.m_sTaxCngReason;	// 수정사유
				m_sTaxCngAPPV = subWin.m_sTaxCngAPPV;		// 당초 계산서 승인번호
				m_sTaxCngDate = subWin.m_sTaxCngDate;		// 당초 계산서 작성일
				m_bTaxKindChange = true;
			}

			// On failure no internal tax numbers are deleted here, unlike in ETaxPrint. Serials
			// already sent earlier in the batch stay sent.
			if (this.ETax_Main() == false)
			{
				MjWpfForms.FloatMsg.Show("발행도중 오류가 발생하였거나 취소를 하셨습니다!", this);
				return;
			}

			// 매출장 표시
			SaleDataRefresh();

			// 발행을 완료하였습니다.
			MjWpfForms.FloatMsg.Show("발행을 완료하였습니다!", this);

			// After the optional paper print, the reprint path reloads the grid by raising the
			// query button's Click. The print path instead removes the selected rows with
			// Delete_Selected.
			if (System.Windows.MessageBox.Show("※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "종이 세금계산서 출력", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				PaperPrint();
			}

			// 조회버튼 클릭
			btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

			if (System.Windows.MessageBox.Show("거래처 e메일로 전자세금계산서가 전송되었습니다. \n\n전자계산서 진행상태는 [매출관리]-[18.전자세금계산서관리]에서 조회 가능합니다. \n\n지금 바로 조회 하시겠습니까?", "전자세금계산서관리 이동", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				ETaxV3ManageUC item = new ETaxV3ManageUC();
				((MainWindow)Application.Current.MainWindow).MdiChildShow(item);
			}
		}
		#endregion

		#region [ ETaxPrint ]
		/// <summary>
		/// ETaxPrint
		/// </summary>
		void ETaxPrint()
		{
			// Every failure path below (validation, dialog cancel, ETax_Main failure) calls
			// DeleteTaxNO to remove the internal tax numbers for m_sPrnno. If that deletion fails,
			// the user is asked to remove them by hand.
			SetPrnSetting();

			////ETax_Validate() 에서 m_sPrnno 를 Set 한다.
			if (ETax_Validate() == false)
			{
				// 내부승인번호 삭제 하기
				if (!DeleteTaxNO())
				{
					MessageBox.Show("내부발행건 삭제시 오류가 발생하였습니다\n\n직접 삭제해 주시길 바랍니다.", "확인");
				}
				return;
			}
			
			m_sTaxCngReason = "";
			m_sTaxCngAPPV = "";
			m_sTaxCngDate = "";


			ETaxV3IssueDiag1Window subWin = new ETaxV3IssueDiag1Window();
			subWin.Owner = this.Owner;
			subWin.m_iEtaxCnt = m_PrnCnt;
			bool? bResult = subWin.ShowDialog();

			if(bResult == false)
			{
				// 내부승인번호 삭제 하기
				if (!DeleteTaxNO())
				{
					MessageBox.Show("내부발행건 삭제시 오류가 발생하였습니다\n\n직접 삭제해 주시길 바랍니다.", "확인");
				}
				return;
			}

			if(subWin.m_iEtaxType == 0) // 일반 발행
			{
				m_bTaxKindChange = false;
			}
			else
			{
				m_sTaxCngReason = subWin.m_sTaxCngReason;	// 수정사유
				m_sTaxCngAPPV = subWin.m_sTaxCngAPPV;		// 당초 계산서 승인번호
				m_sTaxCngDate = subWin.m_sTaxCngDate;		// 당초 계산서 작성일
				m_bTaxKindChange = true;
			}

			
			if(this.ETax_Main() == false)
			{
				// 내부승인번호 삭제 하기
				if (!DeleteTaxNO())
				{
					MessageBox.Show("내부발행건 삭제시 오류가 발생하였습니다\n\n직접 삭제해 주시길 바랍니다.", "확인");
				}
				MjWpfForms.FloatMsg.Show("발행도중 오류가 발생하였거나 취소를 하셨습니다!", this);
				return;
			}

			
			// 매출장에 표시
			Delete_Selected();

			// This runs only after ETax_Main succeeded and the issued rows were moved to the
			// ledger, so the open sale panels show the new tax numbers.
			SaleDataRefresh();

			////발행을 완료하였습니다.
			MjWpfForms.FloatMsg.Show("발행을 완료하였습니다!", this);

			if (System.Windows.MessageBox.Show("※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "종이 세금계산서 출력", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				PaperPrint();
			}

			if (System.Windows.MessageBox.Show("거래처 e메일로 전자세금계산서가 전송되었습니다. \n\n전자계산서 진행상태는 [매출관리]-[18.전자세금계산서관리]에서 조회 가능합니다. \n\n지금 바로 조회 하시겠습니까?", "전자세금계산서관리 이동", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				ETaxV3ManageUC item = new ETaxV3ManageUC();
				((MainWindow)Application.Current.MainWindow).MdiChildShow(item);
			}
		}

		#endregion

		#region [ DeleteHighGrid ]
		/// <summary>
		/// DeleteHighGrid
		/// </summary>
		void DeleteHighGrid()
		{

			// The midx and seq lists are joined in the same selection order, so index i of each
			// array forms one pair; e.g. rows (3,1) and (3,2) give "3,3" and "1,2".
			int nCount = 0;
			string midx = string.Empty;
			string seq = string.Empty;

			string query = string.Empty; // 쿼리
			DataTable dt = null;

			foreach (DataRowView iItem in dataGrid1_Select.SelectedItems)
			{
				++nCount;
				if (nCount == dataGrid1_Select.SelectedItems.Count)
				{
					midx += string.Format("{0}", iItem.Row["midx"].ToString());
					seq += string.Format("{0}", iItem.Row["seq"].ToString());
				}
				else
				{
					midx += string.Format("{0},", iItem.Row["midx"].ToString());
					seq += string.Format("{0},", iItem.Row["seq"].ToString());
				}

			}

			string[] arr_midx = midx.Split(',');        //midx 를 배열에 넣어주기 위해
			string[] arr_seq = seq.Split(',');          //seq 를 배열에 넣어주기 위해

			for (int i = 0; i < arr_midx.Length; i++)
			{
				dt = null;

				// IIF(ISNULL(...)) turns a NULL taxno into an empty string. Only detail lines that
				// already carry a tax number are removed from m_dtTable.
				query = "select IIF(ISNULL(taxno), '', taxno) as taxno from sale_d where midx = " + arr_midx[i] + " and seq = " + arr_seq[i];
				dt = GVar.Db.GetDataTable(query);

				if (dt.Rows.Count > 0)
				{
					DataRow dr = dt.Rows[0];

					if (dr["taxno"].ToString() != "")
					{
						DeleteHighGrid_Detail(int.Parse(arr_midx[i]), int.Parse(arr_seq[i]));
					}
				}
			}
		}
		#endregion

		#region [ DeleteHighGrid_Detail ]
		/// <summary>
		/// DeleteHighGrid_Detail
		/// </summary>
		void DeleteHighGrid_Detail(int _iMidx, int _iSeq)
		{
			// Rows of m_dtTable are matched on the text of midx and seq, and each match is deleted
			// by its mkey through GVar.Db.DataRowDelete.
			for (int i = 0; i < m_dtTable.Rows.Count; i++)
			{
				DataRow msgDr = m_dtTable.Rows[i];

				if (msgDr["midx"].ToString() == _iMidx.ToString() && msgDr["seq"].ToString() == _iSeq.ToString())
				{
					GVar.Db.DataRowDelete(m_dtTable, msgDr["mkey"]);
				}
			}
		}
		#endregion

		#region [ DeleteTaxNO ]
		/// <summary>
		/// DeleteTaxNO
		/// </summary>
		bool DeleteTaxNO()
		{
			// Expects m_sPrnno to start with a comma followed by at least one numeric serial. It
			// returns true only if every distinct serial is deleted and stops at the first failed
			// DeleteTax.
			bool ok = false;
			string[] prnsn = m_sPrnno.Substring(1).Split(',');

			string[] distinctPrnsn = prnsn.Distinct().ToArray();
			for (int i = 0; i < distinctPrnsn.Length; i++)
			{
				if (!DeleteTax(int.Parse(distinctPrnsn[i])))
				{
					ok = false;
					break;
				}
				else
				{
					ok = true;
				}
			}
			
			return ok;
		}
		#endregion

		#region [ ETax_Main 전자세금 시작 ]
		/// <summary>
		/// ETax_Main
		/// </summary>
		bool ETax_Main()
		{
			// dt is reused across loop iterations and disposed before each reload.
			DataTable dt = null;

			DataTable dtMaster = null;
			DataTable dtDetail = null;
			DataTable dtTableChange = null;
			DataTable dtDisPlayDataTable = null;

			#region [ 등록 사실확인 조회 ]

			// The expiry date and point balance are written into static fields of ModETax_OpenNet.
			// They are reset first so a failed lookup does not leave values from an earlier run.
			if (ETax_LogIn(1) == false) return false;

			BaseClasses.ModETax_OpenNet.m_sExprieDate = "";
			BaseClasses.ModETax_OpenNet.m_lCurTotalPoint = 0;

			if (PhpBridgeDialog.GetExpireDate(this.Owner, BaseClasses.ModETax_OpenNet.OPNET_GetUserID(), out BaseClasses.ModETax_OpenNet.m_sExprieDate) == false)
			{
				MessageBox.Show("통합포인트 만기일자 조회중에 오류가 발생하여, 전자계산서를 발행 할 수 없습니다.\n\n확인후 다시 시도하여 주십시오", "확인");
				return false;
			}


			if (PhpBridgeDialog.GetCurTotalPoint(this.Owner, BaseClasses.ModETax_OpenNet.OPNET_GetUserID(), out BaseClasses.ModETax_OpenNet.m_lCurTotalPoint) == false)
			{
				MessageBox.Show("잔여 포인트 조회중에 오류가 발생하여, 전자계산서를 발행 할 수 없습니다.\n\n확인후 다시 시도하여 주십시오", "확인");
				return false;
			}

			#endregion

			string query = string.Empty;            //쿼리

			#region [ 전송 ]

			// Each distinct serial is used as a sale master index (m.midx). The progress dialog
			// gets one step per distinct serial.
			string[] arrPrnno = m_sPrnno.Substring(1).Split(',');

			string[] distinctPrnno = arrPrnno.Distinct().ToArray();

			MjWpfForms.ProgressDialog myProgress = new MjWpfForms.ProgressDialog();

			myProgress.Show(this.Owner, "전자세금계산서 발행", distinctPrnno.Length);
			for (int x = 0; x < distinctPrnno.Length; x++)
			{
				query = string.Empty;
				query = GetEtaxSql();
				query = query + " WHERE m.midx  =  " + distinctPrnno[x];
				query += " ORDER BY m.midx, d.seq";

				if (dt != null) dt.Dispose();

				dt = GVar.Db.GetDataTable(query);
				// Any abort inside the loop closes the progress dialog and returns false. Invoices
				// already sent in earlier iterations remain sent.
				if (dt.Rows.Count == 0) { myProgress.Close(); return false; }

				// A master with 99 or more detail rows stops the whole batch; e.g. 98 rows pass
				// and 99 rows stop.
				if (dt.Rows.Count >= 99)
				{
					System.Windows.MessageBox.Show("내역의 상품건수가 너무 많습니다. 최대 99건까지 가능합니다.", "확인");
					myProgress.Close();
					return false;
				}

				#region [ 전자계산서 수정 발행 데이터 셋팅 ]
				
				// For an amended issue, the original invoice is fetched by its approval number.
				// Reasons 01 and 05 also need a negating invoice: CheckAutoMinusTax sets
				// m_midx_change, GetEtaxChangeTable negates the data, and the user confirms it in
				// a display dialog.
				if (m_bTaxKindChange == true)
				{
					dtDetail = BaseClasses.ModETax_OpenNet.OPNET_GetBillData(this.m_sTaxCngAPPV);
					if (dtDetail == null) { myProgress.Close(); return false; }

					if (m_sTaxCngReason == "01" || m_sTaxCngReason == "05")
					{
						DataRow drMaster = dtDetail.Rows[0];

						if (CheckAutoMinusTax(drMaster["pubcode"].ToString()) == false) { myProgress.Close(); return false; }

						dtTableChange = GetEtaxChangeTable(dtDetail);
						if (dtTableChange == null) { myProgress.Close(); return false; }
						dtDisPlayDataTable = GetEtaxChangeDisPlayTable(dtTableChange);

						ETaxV3IssueDiag4Window changeWin = new ETaxV3IssueDiag4Window(dtDisPlayDataTable);
						changeWin.Owner = this.Owner;
						bool? bResult = changeWin.ShowDialog();

						if (bResult == false) { myProgress.Close(); return false; }
					}
				}

				#endregion

				// The send table is built from the rows just queried for this serial.
				dtMaster = GetEtaxTable(dt);

				#region [전자세금계산서 수정 발행 데이터 검증]
				
				// The new data is validated against the original invoice. For reasons 01 and 05,
				// the negating invoice is sent before the new one, so a failed cancellation stops
				// the new one from being sent.
				if (m_bTaxKindChange == true)
				{
					if (BaseClasses.ModETax_OpenNet.ETAX_V3_Data2_Validation(dtMaster, dtDetail) == false)
					{
						myProgress.Close();
						return false;
					}

					if (m_sTaxCngReason == "01" || m_sTaxCngReason == "05")
					{
						// 자동으로 (-) 전자세금계산서건을 발급해 준다.
						if (ETaxChange_Send(dtTableChange) == false)
						{
							MessageBox.Show("당초 취소분 1장(자동발급) 발급중 오류가 발생하였습니다!");
							myProgress.Close();
							return false;
						}
					}
				}
				#endregion

				#region [ 프로그래스 바 ]
				
				// Progress advances before the send. The 1 ms sleep yields the thread briefly
				// between invoices.
				myProgress.Increase();
				Thread.Sleep(1);
				#endregion

				// 전자세금계산서 발행
				if (!ETax_Send(dtMaster))
				{
					myProgress.Close();
					return false;
				}
			}

			#endregion
			
			myProgress.Close();
			return true;
		}

		#endregion

		#region [ CheckAutoMinusTax]
		/// <summary>
		/// CheckAutoMinusTax
		/// </summary>
		bool CheckAutoMinusTax(string _sPubcode)
		{
			string sql = string.Empty;

			// m_midx_change is cleared first and set only when both lookups succeed, so a failure
			// leaves it empty for GetEtaxChangeTable.
			m_midx_change = "";

			if (_sPubcode == "" || _sPubcode == null)
			{
				System.Windows.MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
				return false;
			}

			sql = "";
			sql += "select midx from sale_tax_m";
			// Single quotes are doubled so the approval number stays inside the SQL string
			// literal.
			sql += " where etax_appv_no = '" + _sPubcode.Replace("'", "''") + "'";
			DataTable wDt1 = GVar.Db.GetDataTable(sql);

			if (wDt1.Rows.Count == 0)
			{
				System.Windows.MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
				return false;
			}

			DataRow wDr1 = wDt1.Rows[0];

			sql = "";
			sql += "select seq from sale_tax_d";
			sql += " where midx = " + wDr1["midx"].ToString();
			DataTable wDt2 = GVar.Db.GetDataTable(sql);

			// The original master must have at least one detail line in sale_tax_d; otherwise it
			// is treated as not found.
			if (wDt2.Rows.Count == 0)
			{
				System.Windows.MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
				return false;
			}

			m_midx_change = wDr1["midx"].ToString();

			return true;
		}

		#endregion

		#region [ SaveAutoMinusTax]
		/// <summary>
		/// SaveAutoMinusTax
		/// </summary>
		bool SaveAutoMinusTax(DataTable _dTable)
		{
			// Copies the master named by the row's midx into a new sale_tax_m row, using fresh
			// serial and book numbers from GetETaxStartSerial and immd_yn set to 1. Its detail
			// lines are then copied with qty, sup_amt and vat negated and price kept; e.g. qty 3,
			// sup_amt 30000, vat 3000 become -3, -30000, -3000.
			DataRow dr = _dTable.Rows[0];

			string strSql = string.Empty;

			string midx = dr["midx"].ToString();
			string pubcode = dr["pubcode"].ToString();
			string sappvno = dr["sappvno"].ToString();
			string changereason = dr["changereason"].ToString();


			// 일/월/년 순번을 구한다.
			GetETaxStartSerial(midx);


			strSql = " INSERT INTO sale_tax_m ( ";
			strSql += " ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate,";
			strSql += " issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason,";
			strSql += " data_created, data_creator, data_updater)";
			strSql += " SELECT ";
			strSql += " a.ocode ";
			// int.Parse throws if GetETaxStartSerial left a non-numeric value in m_sTaxSn,
			// m_sBookNo or m_sIsueNo.
			strSql += " , " + int.Parse(m_sTaxSn);
			strSql += " , " + int.Parse(m_sBookNo);
			strSql += " , " + int.Parse(m_sIsueNo);
			strSql += " , 1, a.tax_type, a.ccode, a.writedate,";
			strSql += " a.issue_dttime, a.blank, a.remarks, a.recved_yn, a.card_yn ";
			strSql += ", '" + pubcode.Replace("'", "''") + "'";
			strSql += ", '" + sappvno.Replace("'", "''") + "'";
			strSql += ", '" + changereason.Replace("'", "''") + "'";
			strSql += ", NOW()";
			strSql += ", " + GVar.LoginUser.UserCode;
			strSql += ", " + GVar.LoginUser.UserCode;
			strSql += " from sale_tax_m as a where a.midx =" + midx;

			// Zero affected rows counts as failure, which includes a source midx that does not
			// exist.
			if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
			{
				MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
				return false;
			}

			// The new master's id is read before the detail insert, which needs it as the detail
			// midx.
			int nNewMidx_Max = m_dbObject.GetLastID();



			strSql = string.Empty;

			strSql = " INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, ";
			strSql += " qty, price, sup_amt, vat, remarks, ";
			strSql += " data_created, data_creator, data_updater) ";
			strSql += " SELECT ";
			strSql += "  " + nNewMidx_Max;
			strSql += " , seq, dealdate, pname, pnorm, unit ";
			strSql += " , -qty, price, -sup_amt, -vat, remarks ";
			strSql += " , NOW()";
			strSql += " , " + GVar.LoginUser.UserCode;
			strSql += " , " + GVar.LoginUser.UserCode;
			strSql += " from sale_tax_d as a where a.midx = " + midx;

			// If the detail copy fails, the master row inserted above is not removed.
			if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
			{
				MessageBox.Show("계산서 공통정보 저장중 오류가 발생했습니다.", "확인");
				return false;
			}

			InsertAccountbook_Det(nNewMidx_Max);

			return true;
		}

		#endregion

		#region [ ETax_LogIn ]
		/// <summary>
		/// ETax_LogIn
		/// 인증서 등록및 자동로그인
		/// </summary>
		bool ETax_LogIn(int inCertFlag, bool bReLogin = false)
		{
			// Both parameters are ignored; the result is just that of OPNET_LogIn.
			if (BaseClasses.ModETax_OpenNet.OPNET_LogIn(this.Owner) == false) return false;

			return true;
		}


		#endregion

		#region [ GetEtaxChangeDisPlayTable ]
		/// <summary>
		/// GetEtaxChangeDisPlayTable
		/// </summary>
		DataTable GetEtaxChangeDisPlayTable(DataTable _mDtTable)
		{
			// 원본 DISPLAY Table 구조체 --------------------------------------------------------
			DataTable _dtDisplay = null;
			string query = string.Empty;            //쿼리

			// The query supplies only the column layout. Its first row is removed, so the query
			// must return at least one row or RemoveAt throws.
			query = BaseClasses.ModETax_OpenNet.Get_EtaxDisPlaySql();

			_dtDisplay = GVar.Db.GetDataTable(query);
			_dtDisplay.Rows.RemoveAt(0);

			for (int i = 0; i < _mDtTable.Rows.Count; i++)
			{
				// Row 단위별로 리턴건이 1 건씩이다 ------------------------------------------------------------------------

				DataRow drMaster = _mDtTable.Rows[i];
				DataRow drDisplay = _dtDisplay.NewRow();

				drDisplay["midx"] = drMaster["midx"].ToString();

				drDisplay["pubcode"] = drMaster["pubcode"].ToString();

				// ParseExact throws a FormatException unless the text is exactly eight digits in
				// yyyyMMdd form; dealdate below follows the same rule.
				drDisplay["writedate"] = DateTime.ParseExact(drMaster["writedate"].ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);

				drDisplay["tax_type"] = drMaster["tax_type"].ToString();

				drDisplay["recved_yn"] = drMaster["recved_yn"].ToString();

				drDisplay["remarks_m"] = drMaster["remarks_m"].ToString();

				drDisplay["sup_amt_sum"] = double.Parse(drMaster["sup_amt_sum"].ToString());

				drDisplay["vat_sum"] = double.Parse(drMaster["vat_sum"].ToString());

				// apptaxcode is copied as the raw object, while the other text fields are
				// converted with ToString.
				drDisplay["apptaxcode"] = drMaster["apptaxcode"];

				drDisplay["changereason"] = drMaster["changereason"].ToString();

				drDisplay["o_comp_sn"] = drMaster["o_comp_sn"].ToString();

				drDisplay["o_sub_comp_sn"] = drMaster["o_sub_comp_sn"].ToString();

				drDisplay["o_ceo_name"] = drMaster["o_ceo_name"].ToString();

				drDisplay["o_comp_name"] = drMaster["o_comp_name"].ToString();

				drDisplay["o_biz_status"] = drMaster["o_biz_status"].ToString();

				drDisplay["o_biz_item"] = drMaster["o_biz_item"].ToString();

				drDisplay["o_addr"] = drMaster["o_addr"].ToString();

				drDisplay["o_tax_charge_name"] = drMaster["o_tax_charge_name"].ToString();

				drDisplay["o_tax_charge_hpno"] = drMaster["o_tax_charge_hpno"].ToString();

				drDisplay["o_tax_charge_email"] = drMaster["o_tax_charge_email"].ToString();

				drDisplay["c_comp_sn"] = drMaster["c_comp_sn"].ToString();

				drDisplay["c_sub_comp"] = drMaster["c_sub_comp"].ToString();

				drDisplay["c_ceo_name"] = drMaster["c_ceo_name"].ToString();

				drDisplay["c_comp_name"] = drMaster["c_comp_name"].ToString();

				drDisplay["c_biz_status"] = drMaster["c_biz_status"].ToString();

				drDisplay["c_biz_item"] = drMaster["c_biz_item"].ToString();

				drDisplay["c_addr"] = drMaster["c_addr"].ToString();

				drDisplay["c_tax_charge_name"] = drMaster["c_tax_charge_name"].ToString();

				drDisplay["c_tax_charge_hpno"] = drMaster["c_tax_charge_hpno"].ToString();

				drDisplay["c_tax_charge_email"] = drMaster["c_tax_charge_email"].ToString();

				drDisplay["c_tax_charge_name2"] = drMaster["c_tax_charge_name2"].ToString();

				drDisplay["c_tax_charge_hpno2"] = drMaster["c_tax_charge_hpno2"].ToString();
				drDisplay["c_tax_charge_email2"] = drMaster["c_tax_charge_email2"].ToString();

				drDisplay["seq"] = drMaster["seq"].ToString();
				drDisplay["dealdate"] = DateTime.ParseExact(drMaster["dealdate"].ToString(), "yyyyMMdd", CultureInfo.InvariantCulture); ;
				drDisplay["pname"] = drMaster["pname"].ToString();
				drDisplay["pnorm"] = drMaster["pnorm"].ToString();
				drDisplay["unit"] = drMaster["unit"].ToString();
				drDisplay["qty"] = double.Parse(drMaster["qty"].ToString());
				drDisplay["price"] = double.Parse(drMaster["price"].ToString());
				drDisplay["sup_amt"] = double.Parse(drMaster["sup_amt"].ToString());
				drDisplay["vat"] = double.Parse(drMaster["vat"].ToString());
				drDisplay["remarks_d"] = drMaster["remarks_d"].ToString();

				_dtDisplay.Rows.Add(drDisplay);
			}

			return _dtDisplay;
		}
		#endregion

		#region [ GetEtaxChangeTable ]
		/// <summary>
		/// GetEtaxChangeTable
		/// </summary>
		DataTable GetEtaxChangeTable(DataTable _mDtTable)
		{
			// Changes the given table in place and returns the same instance; drMaster and dr
			// refer to the same row. Each row gets m_midx_change and the three amendment values
			// set from the issue dialog.
			for (int i = 0; i < _mDtTable.Rows.Count; i++)
			{
				// Row 단위별로 리턴건이 1 건씩이다 ------------------------------------------------------------------------
				DataRow drMaster = _mDtTable.Rows[i];
				DataRow dr = _mDtTable.Rows[i];

				dr["midx"] = m_midx_change;
				dr["changereason"] = m_sTaxCngReason;			//수정사유
				dr["changebillappv"] = m_sTaxCngAPPV;			//당초 계산서 승인번호
				dr["changebilldate"] = m_sTaxCngDate;			//당초 계산서 작성일

				// This field is overwritten on every row, so the tax_type of the last row is the
				// one kept, whole: GetTaxTypeCode keeps its sub-kind (0102 amended is 0202).
				m_sOriginTaxtype = drMaster["tax_type"].ToString();

				// m_sOriginTaxtype must be read before this same row's tax_type is rewritten. The
				// prefix 01 or 02 becomes 02 and 03 or 04 becomes 04, keeping characters 2-3; e.g.
				// "0101" becomes "0201" and "0302" becomes "0402". tax_type needs at least four
				// characters.
				if (drMaster["tax_type"].ToString().Substring(0, 2) == "01" || drMaster["tax_type"].ToString().Substring(0, 2) == "02")
				{
					dr["tax_type"] = "02" + drMaster["tax_type"].ToString().Substring(2, 2);
				}
				else if (drMaster["tax_type"].ToString().Substring(0, 2) == "03" || drMaster["tax_type"].ToString().Substring(0, 2) == "04")
				{
					dr["tax_type"] = "04" + drMaster["tax_type"].ToString().Substring(2, 2);
				}
				else
				{
					// Any other prefix stops the conversion with a message and returns null, which
					// ETax_Main treats as failure.
					System.Windows.MessageBox.Show("예기치 않은 코드가 발견되었습니다.\n\ntax_type = " + drMaster["tax_type"].ToString().Substring(0, 2), "확인");
					return null;
				}

				// Sums, qty, price, sup_amt and vat are all negated and stored back as text; e.g.
				// "100000" becomes "-100000". A DBNull value turns into "" and makes double.Parse
				// throw.
				dr["sup_amt_sum"] = (-double.Parse(dr["sup_amt_sum"].ToString())).ToString();
				dr["vat_sum"] = (-double.Parse(dr["vat_sum"].ToString())).ToString();

				dr["qty"] = (-double.Parse(dr["qty"].ToString())).ToString();
				dr["price"] = (-double.Parse(dr["price"].ToString())).ToString();
				dr["sup_amt"] = (-double.Parse(dr["sup_amt"].ToString())).ToString();
				dr["vat"] = (-double.Parse(dr["vat"].ToString())).ToString();

			}

			return _mDtTable;
		}
		#endregion
	}
}
