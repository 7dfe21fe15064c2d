/*
 * Supports the invoice screen's selection grid and its issued-invoice list. It splits totals into
 * supply amount and VAT by the configured rounding type, and makes Enter skip read-only columns.
 * It cancels issued invoices by deleting their rows in sale_tax_d and sale_tax_m, clearing the
 * taxno links in receive and sale_d, and removing the linked accounting voucher. It also prints
 * invoices. The fields m_dtTable_Select, m_dtTable, m_sPrnno and m_dtTable_Print carry state
 * between handlers. Print_SQL must fill m_dtTable_Print before each page is drawn.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfForms;

namespace J3Main
{
	public partial class ReceiveTaxManageUC : MdiChildCommon
	{
		/// <summary>
		/// 국세청연동 - 추가된항목의 세액계산
		/// </summary>
		private void FirstCalcVat()
		{
			// Only rows with tax_yn 1 get new sup_amt and vat values, and the same values go into
			// the _back copies. Every row, whatever its tax_yn, then has tot_amt rewritten by
			// CalcCell.
			double fSupAmt, fTotAmt;
			int iTaxYn;
			int iRoundType = 0;
			iRoundType = GVar.ConfigDB.OptTaxRoundType;

			if (m_dtTable_Select == null) return;
			int rowCount = m_dtTable_Select.Rows.Count; 
			if (rowCount == 0) return;

			for (int iRow = 0; iRow < rowCount; iRow++)
			{
				// Every row of the table is taken by its index, whether the grid's sort or filter
				// shows it or not. CalcCell takes the same index.
				var row = m_dtTable_Select.Rows[iRow];
				// Values are parsed from their text form, so a DBNull cell (whose text is empty)
				// throws FormatException.
				fTotAmt = Double.Parse(row["tot_amt_back"].ToString());
				iTaxYn = int.Parse(row["tax_yn"].ToString());
				fSupAmt = 0;

				if (iRoundType == 0)
				{
					// The supply amount is the total divided by 1.1, and VAT is the remainder.
					// Rounding to 5 places first keeps binary error near a
					// whole number (e.g. 10000.0000000002) from being pushed to the next integer.
					// Example: 10500 / 1.1 = 9545.45455, truncated to 9545, so VAT is 955.
					fSupAmt = Math.Truncate(Math.Round(fTotAmt/ 1.1, 5));
				}
				else if (iRoundType == 1)
				{
					// Rounding type 1 rounds half away from zero, so 9545.45455 becomes 9545, and
					// 11000 / 1.1 becomes 10000 once rounded to 5 places.
					fSupAmt = Math.Round(Math.Round(fTotAmt/ 1.1, 5), MidpointRounding.AwayFromZero);
				}
				else if (iRoundType == 2)
				{
					// Rounding type 2 takes the ceiling, so 10500 gives a supply amount of 9546
					// and a VAT of 954.
					fSupAmt = Math.Ceiling(Math.Round(fTotAmt/ 1.1, 5));
				}

				//실제 세액 계산
				if (iTaxYn == 1)
				{
					row["sup_amt"] = fSupAmt;
					row["vat"] = fTotAmt- fSupAmt;
					row["sup_amt_back"] = fSupAmt;
					row["vat_back"] = fTotAmt- fSupAmt;
				}

				// For a taxed row, sup_amt + vat adds back to tot_amt_back, so tot_amt ends up
				// equal to it.
				CalcCell(iRow);
			}
		}

		#region 계산서공급받은자 선택 !!
	    /// <summary>
	    /// Acts only while Enter is down or the grid reports Enter. If the new current column
	    /// cannot be edited, the view moves on to the next cell, so Enter passes over read-only
	    /// columns. Other column changes are left alone.
	    /// </summary>
	    private void dataGrid1_Select_CurrentColumnChanged(object sender, DevExpress.Xpf.Grid.CurrentColumnChangedEventArgs e)
		{
			if (!this.IsInitialized)
			{
				return;
			}

			if (!Keyboard.IsKeyDown(Key.Return) && dataGrid1_Select.IsEnterKeyPressed == false)
			{
				return;
			}

			if (!IsTabStopColumn(e.NewColumn.FieldName))
			{
				dataview_select.MoveNextCell();
			}
		}

		/// <summary>
		/// An unknown field counts as not a stop. A column whose AllowEditing is
		/// DefaultBoolean.False is not a stop either. Default and True both count as stops.
		/// </summary>
		private bool IsTabStopColumn(string _fieldName)
		{
			bool isTabstop = true;

			if (dataGrid1_Select.Columns[_fieldName] == null)
			{
				return false;
			}

			if ((DevExpress.Utils.DefaultBoolean)dataGrid1_Select.Columns[_fieldName].GetValue(DevExpress.Xpf.Grid.ColumnBase.AllowEditingProperty)
				== DevExpress.Utils.DefaultBoolean.False)
			{
				isTabstop = false;
			}

			return isTabstop;
		}
		
        /// <summary>
        /// A tot_amt edit is split again into supply amount and VAT. A remarks edit is only
        /// committed. Other fields are ignored. The method returns true for every field.
        /// </summary>
        private bool CellValueChange(DataRow _dtRow, string _fieldName, int _listindex)
		{
			switch (_fieldName)
			{
				case "tot_amt":
					CellValueChanged_Total(_dtRow);
					break;
				case "remarks":				// 적요는 그냥 그대로 둔다.
					_dtRow.AcceptChanges();
					break;
			}

			return true;
		}

		/// <summary>
		/// Here the rounding is applied to the VAT (total / 11), not to the supply amount. Type 0
		/// takes the ceiling of the VAT and type 2 truncates it, the reverse of FirstCalcVat, so
		/// both methods give the same split. tax_yn 0 and 2 mean no tax, 1 means taxed, and any
		/// other value keeps the default of taxed.
		/// </summary>
		private bool CellValueChanged_Total(DataRow _dtRow)
		{
			int iRoundType = GVar.ConfigDB.OptTaxRoundType;
			double fTax = 0;
			double fAmt = 0;
			int iTax_tax = 1;

			// The unboxing cast needs the tot_amt column to hold a double, or it throws
			// InvalidCastException.
			double fAmtNew = (double)_dtRow["tot_amt"];

			if (int.Parse(_dtRow["tax_yn"].ToString()) == 0)
			{
				iTax_tax = 0;
			}
			else if (int.Parse(_dtRow["tax_yn"].ToString()) == 1)
			{
				iTax_tax = 1;
			}
			else if (int.Parse(_dtRow["tax_yn"].ToString()) == 2)
			{
				iTax_tax = 0;
			}

			if (iTax_tax == 0)
			{
				fAmt = fAmtNew;
				fTax = 0;				
			}
			else
			{
				if (iRoundType == 0)
				{
					// Example: 10500 / 11 = 954.54545. Type 0 gives a VAT of 955 and a supply
					// amount of 9545. Type 2 gives 954 and 9546.
					fTax = Math.Ceiling(Math.Round(fAmtNew / 11, 5));
				}
				else if (iRoundType == 1)
				{
					fTax = Math.Round(Math.Round(fAmtNew / 11, 5), MidpointRounding.AwayFromZero);
				}
				else if (iRoundType == 2)
				{
					fTax = Math.Truncate(Math.Round(fAmtNew / 11, 5));
				}

				fAmt = fAmtNew - fTax;
			}

			_dtRow["sup_amt"] = fAmt;
			_dtRow["vat"] = fTax;
			// AcceptChanges leaves the row Unchanged, so a later RejectChanges cannot bring back
			// the earlier amounts.
			_dtRow.AcceptChanges();

			return true;
		}
		
		private void dataview_select_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
		{
			// 수정 셀에 변경이 없는 경우는 진행 시킬 필효가 없음!
			if (e.OldValue == e.Value) return;

			// The grid's row handle is turned into a list index, and that index is used directly
			// on m_dtTable_Select.Rows.
			int iRow = dataGrid1_Select.GetListIndexByRowHandle(e.RowHandle);
			DataRow dr = m_dtTable_Select.Rows[iRow];

			if (CellValueChange(dr, e.Column.FieldName, iRow) == false)
			{
				dr.RejectChanges();
			}
		}
		
		private void dataview_select_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
		{
			DataRowView drv = (DataRowView)e.Row;
		}

		/// <summary>
		/// Rebuilds tot_amt as sup_amt + vat. A DBNull in either field throws FormatException.
		/// </summary>
		private void CalcCell(int _Row)
		{
			var drvTemp = m_dtTable_Select.Rows[_Row];
			double dSupAmt = Double.Parse(drvTemp["sup_amt"].ToString());
			double dVat = Double.Parse(drvTemp["vat"].ToString());

			drvTemp["tot_amt"] = dSupAmt+ dVat; 
		}
		#endregion 계산서공급받은자 선택 !!
				
		#region 허가증 발행 취소 !!
		/// <summary>
		/// 허가증 발행 취소
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDel_Click(object sender, RoutedEventArgs e)
		{
			// The delete permission is checked before the table or the selection is looked at.
			if (GVar.Auth.CheckAuth(this.GetType().Name, DbObject.AuthorityType.DEL) == false) return;		// 권한 체크 !!

			if(m_dtTable == null) return;
			if (dataGrid1.SelectedItems.Count == 0) 
			{
				MessageBox.Show("삭제할 발행자료를 선택하여 주십시오!");
				return;
			}

			this.Cursor = Cursors.Wait;

			UnPrnTaxNO();

			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Returns true at the first selected row whose etax_appv_no is not empty. DBNull reads as
		/// empty, so such a row counts as not reported.
		/// </summary>
		private bool ChkTaxYn()
		{
		    bool bResult = false;

			foreach (DataRowView row in dataGrid1.SelectedItems)
			{
				if (row.Row["etax_appv_no"].ToString() != string.Empty)
				{
					bResult = true;
					break;
				}
			}

			return bResult;
		}
		
		/// <summary>
		/// 허가증 발행취소 !!
		/// </summary>
		private void UnPrnTaxNO()
		{
			bool bResult = false;
			string sPrnsn = string.Empty;
			string sMkey = string.Empty;
			int iIdx;

			// Returns early, with nothing deleted, when the table is empty, when any selected
			// invoice is already reported, or when the user does not answer Yes.
			int rowCount = m_dtTable.Rows.Count;
			if (rowCount == 0) return;

			if (ChkTaxYn())
			{
				MessageBox.Show("이미 국세청에 신고된 자료가 있습니다!"+"\n\n"+"[국세청내역]에서 [전송취소]처리후 삭제가 가능합니다" , "확인");
				return;
			}

			if (MessageBox.Show("선택된 계산서 발행 자료를 삭제 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}

			this.Cursor = Cursors.Wait;

			bResult = false;
			sPrnsn = string.Empty;
			sMkey = string.Empty;

			iIdx = 0;
			// Joins the selected rows' prnsn values with commas, without a trailing comma after
			// the last one.
			foreach (DataRowView row in dataGrid1.SelectedItems)
			{
				iIdx++;
				if (iIdx == dataGrid1.SelectedItems.Count)
				{
					sPrnsn += string.Format("{0}", row.Row["prnsn"].ToString());
				}
				else
				{
					sPrnsn += string.Format("{0},", row.Row["prnsn"].ToString());
				}
			}

			if (sPrnsn != string.Empty)
			{
				// Example: selected rows with prnsn 12, 12 and 15 give "12,12,15", so invoices 12
				// and 15 are each deleted once.
				string[] strArray = sPrnsn.Split(',');
				var sDistinctPrnsn = strArray.Distinct().ToArray();
				for (int i = 0; i < sDistinctPrnsn.Length; i++)
				{
					// The first failure stops the loop with bResult false. Invoices deleted before
					// it stay deleted, and their grid rows are still removed below, but the error
					// message is shown.
					if (DeleteTax(int.Parse(sDistinctPrnsn[i])) == false)
					{
						bResult = false;
						break;
					}
					bResult = true;

					// Collects the mkey of every row in m_dtTable with this prnsn, not only the
					// selected ones, so all lines of a cancelled invoice leave the grid. Each key
					// gets a leading comma, which Substring(1) strips below.
					for (int iRow = 0; iRow < rowCount; iRow++)
					{
						DataRow dr = m_dtTable.Rows[iRow];

						if (dr["prnsn"].ToString() == sDistinctPrnsn[i])
						{
							sMkey += string.Format(",{0}", dr["mkey"].ToString());
						}
					}
				}
			}

			if (sMkey != string.Empty)
			{
				string[] strArray = sMkey.Substring(1).Split(',');
				for (int i = 0; i < strArray.Length; i++)
				{
					// 발행 자료 삭제
					GVar.Db.DataRowDelete(m_dtTable, strArray[i]);
				}
			}

			if (bResult == true)
			{
				// The sale data is refreshed only when the last DeleteTax call succeeded.
				SaleDataRefresh(true);
				FloatMsg.Show("발행취소 되었습니다!", this);
			}
			else
			{
				FloatMsg.Show("발행취소중 오류가 발생하였습니다!", this);
			}

			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Deletes every distinct invoice number in m_sPrnno and skips empty entries, such as one
		/// left by a leading comma. If no entry is deleted, for example because m_sPrnno is empty,
		/// bResult stays false and the error message is shown.
		/// </summary>
		private void UnTempPrnTaxNO()
		{
			bool bResult = false;

			this.Cursor = Cursors.Wait;

			if (m_sPrnno != string.Empty)
			{
				string[] strArray = m_sPrnno.Split(',');
				var sDistinctPrnno = strArray.Distinct().ToArray();
				for (int i = 0; i < sDistinctPrnno.Length; i++)
				{
					if (sDistinctPrnno[i] != "")
					{
						if (DeleteTax(int.Parse(sDistinctPrnno[i])) == false)
						{
							bResult = false;
							break;
						}
						bResult = true;
					}
				}
			}

			if (bResult == true)
			{
				// After a successful delete, the selection grid is rebuilt from a copy of
				// m_dtTable_Select_Back, keyed on mkey. The backup is then cleared, so the next
				// successful call re-runs the query through a btnQuery click instead.
				if (m_dtTable_Select_Back != null)
				{
					if (m_dtTable_Select != null)
						m_dtTable_Select = null;

					// The grid is unbound from the old table before the new copy is bound.
					dataGrid1_Select.ItemsSource = null;
					dataGrid1_Select.SelectedItems.Clear();

					m_dtTable_Select = m_dtTable_Select_Back.Copy();
					GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, "mkey");
					dataGrid1_Select.ItemsSource = m_dtTable_Select;

					m_dtTable_Select_Back = null;
				}
				else
				{
					btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
			else
			{
				FloatMsg.Show("발행취소중 오류가 발생하였습니다!", this);
			}

			this.Cursor = Cursors.Arrow;
		}
		
		/// <summary>
		/// 발행 자료 삭제 !!
		/// </summary>
		/// <param name="_iMidx"></param>
		/// <returns></returns>
		private bool DeleteTax(int _iMidx)
		{
			string sQry = string.Empty;
			string sLinkCode = string.Empty;

			bool bResult = false;

			// 회계전표 머니코드 받아옴 
			sQry = "select accountbook_code from sale_tax_m where midx = " + _iMidx;

			sLinkCode = GVar.Db.ExecuteScalar(sQry);

			sQry = string.Empty;	// 쿼리 조합용 //

			// Detail, master and receive must each affect at least one row; sale_d may affect
			// none. The four statements run in one transaction, so a step that fails leaves the
			// invoice and its links as they were.
			if (GVar.Db.RunInTransaction(() =>
			{
				sQry = " delete from sale_tax_d ";
				sQry = sQry + " where midx = " + _iMidx;

				if (GVar.Db.ExecuteNonQuery(sQry) <= 0)
				{
					return false;
				}
				else
				{
					bResult = true;
				}

				sQry = string.Empty;	// 쿼리 조합용 //

				sQry = " delete from sale_tax_m ";
				sQry = sQry + " where midx = " + _iMidx;

				if (GVar.Db.ExecuteNonQuery(sQry) <= 0)
				{
					return false;
				}
				else
				{
					bResult = true;
				}

			
				sQry = string.Empty;	// 쿼리 조합용 //

				sQry = " update receive set taxno = null ";
				sQry = sQry + " where taxno = " + _iMidx;

				if (GVar.Db.ExecuteNonQuery(sQry) <= 0)
				{
					return false;
				}
				else
				{
					bResult = true;
				}

				sQry = string.Empty;	// 쿼리 조합용 //

				sQry = " update sale_d set taxno = null ";
				sQry = sQry + " where taxno = " + _iMidx;

				if (GVar.Db.ExecuteNonQuery(sQry) < 0)
				{
					return false;
				}
				else
				{
					bResult = true;
				}
				return true;
			}) == false)
			{
				return false;
			}

			// Runs only after the transaction has succeeded.
			SendDataChangedMsg();

			// The voucher is deleted outside the transaction. If that fails, a message is shown,
			// but the invoice delete stands and the method still returns true.
			if (sLinkCode != string.Empty)
			{
				if(DeleteAccountbook(int.Parse(sLinkCode)) == false)
					MessageBox.Show("회계전표 삭제시 오류가 발생하였습니다.");
			}

			return bResult;
		}
		
		/// <summary>
		/// Finds the open sale panel by the tag "SaleManageUC_" plus BizMode.SALE. It only changes
		/// ALREADY_REFRESHED to JUST_NEED_REFRESH, leaves any other state alone, and does nothing
		/// when the panel isn't found.
		/// </summary>
		private void SendDataChangedMsg()
		{
			string sViewName = string.Format("{0}_{1}",
				"SaleManageUC", BizMode.SALE);

			SaleManageUC ucPanel = ((MainWindow)(System.Windows.Application.Current.MainWindow)).GetPanelByTagName(sViewName, false) as SaleManageUC;
			if (ucPanel == null) return;

			if (ucPanel.NeedRefreshState == RefreshState.ALREADY_REFRESHED)
			{
				ucPanel.NeedRefreshState = RefreshState.JUST_NEED_REFRESH;
			}
		}
		#endregion 허가증 발행 취소 !!

		#region 세금계산서 출력 !!
		/// <summary>
		/// 출력 미리보기
		/// </summary>
		/// <param name="_wnd"></param>
		private void Print(PrintPreviewWindow _wnd)
		{
			// Prints one page for each distinct invoice number in m_sPrnno.
			string[] strArray;

			#region 세금계산서 번호만 추려내서 배열처리 !!
			// Substring(1) drops the leading comma of m_sPrnno. An empty m_sPrnno throws
			// ArgumentOutOfRangeException here.
			strArray = m_sPrnno.Substring(1).Split(',');
			var sDistinctPrnno = strArray.Distinct().ToArray();
			#endregion 세금계산서 번호만 추려내서 배열처리 !!
						
			_wnd.m_PageCount = sDistinctPrnno.Length;
			_wnd.InitializeDocument();

			// A paper style of 1 turns on printing of the background form. Any other value turns
			// it off.
			if (m_iPaperStyle == 1)
			{
				_wnd.m_bPrintBack = true;
			}
			else
			{
				_wnd.m_bPrintBack = false;
			}

			for (int iPage = 0; iPage < _wnd.m_PageCount; iPage++)
			{
				_wnd.pageCanvas.Children.Clear();
				_wnd.Document.CurrentPageIndex = iPage;
				var page = _wnd.Document.CurrentPage;

				// Print_SQL refills m_dtTable_Print with every line of this invoice, so it must
				// run before the three drawing calls.
				Print_SQL(int.Parse(sDistinctPrnno[iPage]), "", true);

				Print_Background(_wnd);
				Print_Header_Data(_wnd);
				Print_Product_Data(_wnd);

				_wnd.DrawPage();
			}
		}

		/// <summary>
		/// 출력 SQL
		/// </summary>
		/// <param name="_midx">발행하고자 하는 세금계산서의 고유번호(midx)</param>
		/// <param name="_seq">발행하고자 하는 품목의 고유번호(seq), 여러개가 될 수 있으므로 ,로 구분해 붙여넣어준다.</param>
		/// <param name="_print_type">true 이면 세금계산서 전체 품목을 출력한다.</param>
		private void Print_SQL(int _midx, string _seq = "", bool _print_type = false)
		{
			string sQry = string.Empty;

			// Keeps only trimmed entries that parse as numbers, so " 3, x,5" becomes "3,5" before
			// it is placed into the IN list.
			_seq = string.Join(",", (_seq ?? string.Empty).Split(',')
				.Select(s => s.Trim())
				.Where(s => { long n; return long.TryParse(s, out n); })
				.ToArray());

			sQry = " select ";
			sQry += " a.midx, a.ocode, a.ccode, a.blank, ";

			// Pads with zeros to a fixed width using Access SQL functions, so a taxsn of 42
			// becomes "000042". The book numbers are padded to 3 digits.
			sQry += " string(6-len(a.taxsn),'0') & clng(a.taxsn) AS taxsn, "; 
			sQry += " string(3-len(a.bookno1),'0') & clng(a.bookno1) AS bookno1, ";
			sQry += " string(3-len(a.bookno2),'0') & clng(a.bookno2) AS bookno2, ";			
			sQry += " IIF(a.recved_yn = 0, '청구', '영수') as recved_name, ";
			sQry += " a.remarks, ";
			sQry += " FORMAT(a.writedate,'yyyy') AS writeyear,  ";
			sQry += " FORMAT(a.writedate,'mm') AS writemonth, ";
			sQry += " FORMAT(a.writedate,'dd') AS writeyday, ";

			sQry += " FORMAT(b.dealdate,'mm/dd') as dealdate, ";
			sQry += " FORMAT(b.dealdate,'mm') as dealmonth, ";

			sQry += " b.pname, b.pnorm, b.unit, b.qty, b.price, b.sup_amt, b.vat, ";
			
			// Right-aligns the rounded totals with leading spaces, the supply total to width 11
			// and the VAT total to width 10.
			sQry += " string(11-len(round(e.total_sup)),' ') & clng(round(e.total_sup)) AS total_sup, ";
			sQry += " string(10-len(round(e.total_vat)),' ') & clng(round(e.total_vat)) AS total_vat, ";
			sQry += " round(e.total_sup) + round(e.total_vat) as total, ";

			sQry += " c.comp_sn, c.comp_name, c.ceo_name, ";
			sQry += " c.zipcode & c.addr_m & c.addr_d as addr, ";
			sQry += " c.biz_status, c.biz_item, ";
			sQry += " c.telno, c.hpno, c.faxno, c.email, c.charge_code, c.charge_code2, g.name as  charge_name, h.name as charge_name2, ";

			sQry += " f.comp_sn as ocomp_sn, f.comp_name as ocomp_name, f.ceo_name as oceo_name,  ";
			sQry += " f.zipcode & f.addr_m & f.addr_d as oaddr, ";
			sQry += " f.biz_status as obiz_status, f.biz_item as obiz_item, ";
			sQry += " f.telno1 as otelno1, f.telno2 as otelno2, f.faxno as ofaxno, f.hpno as ohpno, f.tax_charge_name, f.tax_charge_hpno, f.tax_charge_email ";
			// The opening parentheses pair with one closing parenthesis per join, the nesting
			// Access SQL needs when a query joins more than two tables.
			sQry += " from ((((((sale_tax_m as a ";
			sQry += " inner join sale_tax_d as b on a.midx = b.midx) ";
			sQry += " inner join customers as c on a.ccode = c.code) ";
			// Left joins keep customers that have no assigned employee, giving null charge names.
			sQry += " LEFT JOIN employees as g on c.charge_code = g.code) ";
			sQry += " LEFT JOIN employees as h on c.charge_code2 = h.code) ";

			// join해온 부분에 group by 필요한 상황에 의해 만듦 !!
			sQry += " inner join (select midx, sum(sup_amt) as total_sup, sum(vat) as total_vat from sale_tax_d ";
			sQry += " where ";
			if (!_print_type)
			{
				sQry = string.Concat(sQry, " midx = ", _midx, " and seq in (", _seq, ")");
				sQry += " group by midx) as e on a.midx = e.midx) ";
				sQry += " inner join offices as f on a.ocode = f.code) ";
				sQry += " where ";

				sQry = string.Concat(sQry, " a.midx = ", _midx, " and b.seq in (", _seq, ")");
			}
			else
			{
				sQry = string.Concat(sQry, " midx = ", _midx);				
				sQry += " group by midx) as e on a.midx = e.midx) ";
				sQry += " inner join offices as f on a.ocode = f.code) ";

				sQry += " where ";
				sQry = string.Concat(sQry, " a.midx  = ", _midx);
			}
			
			// The previous print table is disposed before it is replaced.
			if (m_dtTable_Print != null) m_dtTable_Print.Dispose();
			m_dtTable_Print = GVar.Db.GetDataTable(sQry);
		}
		#endregion 세금계산서 출력 !!
	}
}
