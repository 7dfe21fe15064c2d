/*
 * Issues sale tax invoices from the open sale lines, prints or sends issued ones again, and
 * cancels them. btnPrint reads the print window's choice and either works on the selected issued
 * invoices or first makes invoices for the selected open lines, listed in m_sPrnno as a comma-led
 * list, then keeps, prints or sends them. PaperPrint draws one page per invoice from Print_SQL's
 * rows, and ETaxIssue runs validation, the kind choice and ETax_Main in that order. When a print
 * or send of fresh invoices is cancelled or fails, UnTempPrnTaxNO or DeleteTaxNO removes them
 * again through DeleteTax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Properties;
using MjWpfForms;
using MjWpfForms.PhpBridge;

namespace J3Main
{
    /// <summary>
    /// 세금계산서 발행(매출): issuing (발행) the invoices of the open sale lines on paper or to the tax
    /// office, printing or sending issued ones again, and cancelling (발행취소) them.
    /// </summary>
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Exports whichever grid is in use: the issued list in 발행내역 mode, otherwise the open
            // lines.
            GMod.ExportToExcel(rdoRePrn_Take.IsChecked == true ? dataGrid1 : dataGrid1_Select);
        }

        private void btnSetupPrint_Click(object sender, RoutedEventArgs e)
        {
            // In setup mode the window only stores the print options; nothing is issued.
            SaleTaxPrintWindow win = new SaleTaxPrintWindow(PublishMode.SETUP);
            win.Owner = Owner;
            win.ShowDialog();
        }

        /// <summary>
        /// 발행: the print window picks how. From the open lines (미발행) the invoices are made first and
        /// then printed, sent to the tax office or kept as they are; from the issued list (발행내역) the
        /// selected invoices are printed again or sent.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Every kind of issue here needs INPUT rights.
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.INPUT)) return;

            // bTake is true in 발행내역 mode, where dataGrid1 holds issued invoices. Otherwise the
            // open lines in dataGrid1_Select are used.
            bool bTake = rdoRePrn_Take.IsChecked == true;
            if ((bTake ? dataGrid1 : dataGrid1_Select).SelectedItems.Count == 0)
            {
                MessageBox.Show("발행할 자료를 선택하여 주십시오!", "확인");
                return;
            }

            SaleTaxPrintWindow win = new SaleTaxPrintWindow(PublishMode.PUBLISH);
            win.Owner = Owner;
            if (win.ShowDialog() != true) return;
            // Office, kinds and dates are read only after the window is confirmed.
            SetIssueOption(win);

            // Result 4 only shows a notice and does nothing else.
            if (win.M_iResult == 4)
            {
                MessageBox.Show("준비중입니다", "확인");
                return;
            }
            // On issued invoices, 2 prints again and 3 sends only those not yet approved. 1 does
            // nothing here, because the invoices already exist.
            if (bTake)
            {
                if (win.M_iResult == 2) PaperPrint();
                if (win.M_iResult == 3) ETaxIssue(true);
                return;
            }

            Cursor = Cursors.Wait;
            // Invoices are made for the selected open lines. If that fails part-way, those already
            // listed in m_sPrnno are taken back.
            bool bMade = PrnTaxNO(false);
            Cursor = Cursors.Arrow;
            if (!bMade)
            {
                if (m_sPrnno != "") UnTempPrnTaxNO();
                FloatMsg.Show("발행도중 오류가 발생하였습니다!", this);
                return;
            }
            // This runs only once the invoices were made, before any print or send.
            InsertAccountbook_Mast();

            switch (win.M_iResult)
            {
                // 1 keeps the invoices without printing. 2 prints them and takes them back unless
                // the print goes through. 3 sends them and deletes them if sending fails.
                case 1:
                    Delete_Selected();
                    FloatMsg.Show("발행을 완료하였습니다!", this);
                    break;
                case 2:
                    PaperPrint(true);
                    break;
                case 3:
                    ETaxIssue(false);
                    break;
            }
        }

        /// <summary>The issuing office, the 영수/청구 and card/cash kinds and the dates chosen in the print window.</summary>
        private void SetIssueOption(SaleTaxPrintWindow _win)
        {
            // The issuing office comes from this PC's setting, defaulting to the login office. A
            // missing office row leaves m_dtTable_From null.
            m_sOcode = GVar.ConfigPC.GetValue("세금계산서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString());
            DataRow drOffice = GVar.Db.GetDataRow("offices", "code", m_sOcode, true);
            m_dtTable_From = drOffice == null ? null : drOffice.Table;

            // The 영수 flag is 1 when the PC option is True, otherwise 0.
            m_iRecveid_yn = GVar.ConfigPC.GetValue("세금계산서인쇄_영수", false.ToString()) == true.ToString() ? 1 : 0;
            // Card takes precedence over cash when both are ticked: 1 for card, 2 for cash, 0 for
            // neither.
            m_iCard_yn = _win.chkCard.IsChecked == true ? 1 : _win.chkCash.IsChecked == true ? 2 : 0;
            m_bWritedate_yn = _win.chkPrnDateCust.IsChecked == true;
            m_dWritedate = _win.dtpPrndate.DateTime;
            m_bDealdate_yn = _win.chkDealDateCust.IsChecked == true;
            m_dDealdate = _win.dtpDealdate.DateTime;
        }

        /// <summary>The print options of this PC (the print window stores them).</summary>
        private void SetPrnSetting()
        {
            // Each option is stored as text and parsed with bool.Parse, so it must read True or
            // False in any letter case. A missing key gives false.
            Func<string, bool> option = key => bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_" + key, false.ToString()));
            m_bchkSMS = option("SMS발송");
            m_bchkSeal = option("도장인쇄여부");
            m_iSealKInd = int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_도장종류", "0"));
            m_bchkFreeTaxForm = option("면세양식");
            m_bchkSkipPreview = option("미리보기생략");
            m_bchkPrnSerial = option("일련번호인쇄");
            m_bchkPrnBookNo = option("책번호인쇄");
            m_bchkZeroTaxForm = option("영세발행");
            m_bchkCPPrn = option("공급자정보인쇄");
            m_bchkDamDang = option("담당자인쇄");
            m_bchk_Phone = option("공급자");
            m_bchkTaxZero = option("부가세0표시");
            m_bchkPrintBigo = option("비고표기");
            m_bchkEtaxType = option("외 몇건으로 표기");
            m_iPaperStyle = int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_용지선택", "0"));
            m_dFontSize = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_상품명폰트", "7"));
            m_dUpMargin = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_위쪽여백", "0"));
            m_dLeftMargin = double.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_왼쪽여백", "0"));

            // Blank (0), as written (1) or year-month / month only (2): the first one set wins, 1 when none is.
            m_iPrintDateType = option("작성일자공란") ? 0 : option("작성일자그대로인쇄") ? 1 : option("작성일자년월만인쇄") ? 2 : 1;
            // The deal date follows the same rule. For example, with only the month option set,
            // the type is 2.
            m_iDealDateType = option("거래일자공란") ? 0 : option("거래일자그대로인쇄") ? 1 : option("거래일자월만인쇄") ? 2 : 1;
        }

        #region 종이 출력
        /// <summary>
        /// Prints on the tax-invoice printer: the invoices just made (미발행) or the selected lines of issued
        /// ones. bTempYn: the invoices stay only when printed; otherwise they are taken back.
        /// </summary>
        private void PaperPrint(bool bTempYn = false)
        {
            PrintPreviewWindow win = new PrintPreviewWindow(true);
            win.Owner = Owner;
            // An empty printer setting falls back to this machine's default print queue.
            win.m_PrintName = Settings.Default.Printer_ETax == "" ? new LocalPrintServer().DefaultPrintQueue.FullName : Settings.Default.Printer_ETax;

            SetPrnSetting();
            win.m_bPreviewSkip = m_bchkSkipPreview;

            Cursor = Cursors.Wait;
            // Reprints in 발행내역 mode; otherwise prints the invoices just made.
            if (rdoRePrn_Take.IsChecked == true) RePrint(win); else Print(win);
            Cursor = Cursors.Arrow;
            // The result is kept, because it decides below whether temporary invoices stay.
            bool? bResult = win.ShowDialog();

            // Without bTempYn the result is ignored, as for reprints and the supplier copy after
            // an e-tax send.
            if (!bTempYn) return;
            if (bResult == true)
            {
                Delete_Selected();
                FloatMsg.Show("발행을 완료하였습니다!", this);
            }
            else
            {
                UnTempPrnTaxNO();
            }
        }

        /// <summary>The invoices just made, whole, a page each.</summary>
        private void Print(PrintPreviewWindow _wnd)
        {
            // m_sPrnno begins with a comma, so the first character is cut before splitting, and
            // duplicates are removed. Example: ",12,15,12" gives pages for 12 and 15, each with
            // all of its lines ("").
            PrintPages(_wnd, m_sPrnno.Substring(1).Split(',').Distinct()
                .Select(s => new KeyValuePair<int, string>(int.Parse(s), "")).ToArray());
        }

        /// <summary>The selected lines of the issued invoices, a page per invoice.</summary>
        private void RePrint(PrintPreviewWindow _wnd)
        {
            PrintPages(_wnd, dataGrid1.SelectedItems.Cast<DataRowView>()
                .GroupBy(r => r.Row["prnsn"].ToString())
                .Select(g => new KeyValuePair<int, string>(int.Parse(g.Key), string.Join(",", g.Select(r => r.Row["seq"].ToString()))))
                .ToArray());
        }

        // Each page: an invoice (midx) and its lines (seq list, "" for all of them).
        private void PrintPages(PrintPreviewWindow _wnd, KeyValuePair<int, string>[] _pages)
        {
            // The page count is set before InitializeDocument builds the document.
            _wnd.m_PageCount = _pages.Length;
            _wnd.InitializeDocument();
            // Paper style 1 turns on back printing.
            _wnd.m_bPrintBack = m_iPaperStyle == 1;

            for (int iPage = 0; iPage < _pages.Length; iPage++)
            {
                // Each page starts from an empty canvas at its own page index.
                _wnd.pageCanvas.Children.Clear();
                _wnd.Document.CurrentPageIndex = iPage;

                // m_dtTable_Print is refilled for this page before the three drawing steps run.
                Print_SQL(_pages[iPage].Key, _pages[iPage].Value);

                Print_Background(_wnd);
                Print_Header_Data(_wnd);
                Print_Product_Data(_wnd);

                _wnd.DrawPage();
            }
        }

        /// <summary>An invoice's print rows into m_dtTable_Print: its lines (all, or those of the seq list), buyer, supplier and totals.</summary>
        private void Print_SQL(int _midx, string _seq)
        {
            // Each seq is parsed as an int and written back, so only numbers reach the SQL text.
            // An empty list gives no seq filter, so the invoice's lines are not filtered by seq.
            string sSeq = string.Join(",", _seq.Split(',').Where(s => s != "").Select(s => int.Parse(s).ToString()));
            string sSeqWhere = sSeq == "" ? "" : " and seq in (" + sSeq + ")";

            string sQry = " select a.midx, a.ocode, a.ccode, a.blank,";
            // Pads the invoice serial with zeros to 6 digits and the book numbers to 3; taxsn 42
            // becomes 000042.
            sQry += " string(6-len(a.taxsn),'0') & clng(a.taxsn) AS taxsn, string(3-len(a.bookno1),'0') & clng(a.bookno1) AS bookno1,";
            // 청구 when recved_yn is 0, 영수 otherwise.
            sQry += " string(3-len(a.bookno2),'0') & clng(a.bookno2) AS bookno2, IIF(a.recved_yn = 0, '청구', '영수') as recved_name, a.remarks,";
            sQry += " FORMAT(a.writedate,'yyyy') AS writeyear, FORMAT(a.writedate,'mm') AS writemonth, FORMAT(a.writedate,'dd') AS writeyday,";
            sQry += " FORMAT(b.dealdate,'mm/dd') as dealdate, FORMAT(b.dealdate,'mm') as dealmonth,";
            sQry += " b.pname, b.pnorm, b.unit, b.qty, b.price, b.sup_amt, b.vat,";
            // Totals are rounded and left-padded with spaces to 11 and 10 characters. total adds
            // the two rounded sums.
            sQry += " string(11-len(round(e.total_sup)),' ') & clng(round(e.total_sup)) AS total_sup,";
            sQry += " string(10-len(round(e.total_vat)),' ') & clng(round(e.total_vat)) AS total_vat, round(e.total_sup) + round(e.total_vat) as total,";
            sQry += " c.comp_sn, c.comp_name, c.ceo_name, c.zipcode & c.addr_m & c.addr_d as addr, c.biz_status, c.biz_item,";
            sQry += " c.telno, c.hpno, c.faxno, c.email, c.charge_code, c.charge_code2, g.name as charge_name, h.name as charge_name2,";
            sQry += " f.comp_sn as ocomp_sn, f.comp_name as ocomp_name, f.ceo_name as oceo_name, f.zipcode & f.addr_m & f.addr_d as oaddr,";
            sQry += " f.biz_status as obiz_status, f.biz_item as obiz_item, f.telno1 as otelno1, f.telno2 as otelno2, f.faxno as ofaxno,";
            sQry += " f.hpno as ohpno, f.tax_charge_name, f.tax_charge_hpno, f.tax_charge_email";
            sQry += " from ((((((sale_tax_m as a inner join sale_tax_d as b on a.midx = b.midx)";
            sQry += " inner join customers as c on a.ccode = c.code)";
            sQry += " LEFT JOIN employees as g on c.charge_code = g.code)";
            sQry += " LEFT JOIN employees as h on c.charge_code2 = h.code)";
            // The totals cover the printed lines only.
            sQry += " inner join (select midx, sum(sup_amt) as total_sup, sum(vat) as total_vat from sale_tax_d";
            // The subquery reads only sale_tax_d, so its seq filter stays unqualified. The outer
            // filter is rewritten to b.seq.
            sQry += " where midx = " + _midx + sSeqWhere + " group by midx) as e on a.midx = e.midx)";
            sQry += " inner join offices as f on a.ocode = f.code)";
            sQry += " where a.midx = " + _midx + sSeqWhere.Replace(" seq", " b.seq");

            // The previous page's table is disposed before it is replaced.
            if (m_dtTable_Print != null) m_dtTable_Print.Dispose();
            m_dtTable_Print = GVar.Db.GetDataTable(sQry);
        }
        #endregion

        #region 전자(국세청) 발행
        /// <summary>
        /// Sends the invoices to the tax office: the ones just made (which are taken back when that fails), or
        /// the selected issued ones that have no approval number yet (bReIssue).
        /// </summary>
        private void ETaxIssue(bool bReIssue)
        {
            SetPrnSetting();
            if (bReIssue)
            {
                // Only selected issued lines without an approval number are sent. Each line adds
                // its invoice, so duplicates can occur; ETax_Main removes them.
                m_sPrnno = string.Concat(dataGrid1.SelectedItems.Cast<DataRowView>()
                    .Where(r => r.Row["etax_appv_no"].ToString() == "").Select(r => "," + r.Row["prnsn"]));
                if (m_sPrnno == "")
                {
                    MessageBox.Show("선택된 자료는 이미 전자발행 되었습니다.", "확인");
                    return;
                }
            }

            // Validation, the kind choice and sending run in order and stop at the first failure
            // or cancel.
            if (!(ETax_Validate() && AskETaxKind() && ETax_Main()))
            {
                // Fresh invoices are deleted on any failure or cancel; reissued ones are left as
                // they were.
                if (!bReIssue && !DeleteTaxNO())
                {
                    MessageBox.Show("내부발행건 삭제시 오류가 발생하였습니다\n\n직접 삭제해 주시길 바랍니다.", "확인");
                }
                FloatMsg.Show("발행도중 오류가 발생하였거나 취소를 하셨습니다!", this);
                return;
            }

            if (!bReIssue) Delete_Selected();
            FloatMsg.Show("발행을 완료하였습니다!", this);

            // The supplier's paper copy calls PaperPrint without bTempYn, so cancelling that print
            // keeps the sent invoices.
            if (MessageBox.Show("※ 공급자 보관용 종이 세금계산서를 출력하시겠습니까?", "종이 세금계산서 출력", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                PaperPrint();
            }
            // On reissue the issued list is queried again.
            if (bReIssue) btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

            if (MessageBox.Show("거래처 e메일로 전자세금계산서가 전송되었습니다. \n\n전자계산서 진행상태는 [매출관리]-[18.전자세금계산서관리]에서 조회 가능합니다. \n\n지금 바로 조회 하시겠습니까?", "전자세금계산서관리 이동", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ((MainWindow)Application.Current.MainWindow).MdiChildShow(new ETaxV3ManageUC());
            }
        }

        /// <summary>
        /// The rows whose customers ETax_Validate checks: the selected open lines (미발행), or on reissue from 발행내역 the
        /// rows of the selected invoices being sent (m_sPrnno).
        /// </summary>
        private IEnumerable<DataRowView> GetETaxRows()
        {
            // From the open lines, every selected row is checked.
            if (rdoRePrn_Take.IsChecked != true) return dataGrid1_Select.SelectedItems.Cast<DataRowView>();

            // On reissue, only rows of invoices listed in m_sPrnno are checked.
            string[] arrPrnno = m_sPrnno.Split(',');
            return dataGrid1.SelectedItems.Cast<DataRowView>().Where(r => arrPrnno.Contains(r.Row["prnsn"].ToString()));
        }

        /// <summary>Normal or amended (수정) issue, with the amendment's reason and original invoice.</summary>
        private bool AskETaxKind()
        {
            // Cleared first so a normal issue carries no leftover amendment data.
            m_sTaxCngReason = m_sTaxCngAPPV = m_sTaxCngDate = m_sOriginTaxtype = "";

            ETaxV3IssueDiag1Window subWin = new ETaxV3IssueDiag1Window();
            subWin.Owner = Owner;
            // The window is told how many invoices are being issued.
            subWin.m_iEtaxCnt = m_PrnCnt;
            if (subWin.ShowDialog() != true) return false;

            // Any type other than 0 is an amended issue.
            m_bTaxKindChange = subWin.m_iEtaxType != 0;
            if (m_bTaxKindChange)
            {
                m_sTaxCngReason = subWin.m_sTaxCngReason;
                m_sTaxCngAPPV = subWin.m_sTaxCngAPPV;
                m_sTaxCngDate = subWin.m_sTaxCngDate;
            }
            return true;
        }

        /// <summary>
        /// Issues every invoice of m_sPrnno through the e-tax service after the login and the points check.
        /// An amendment for reason 01/05 first issues the cancelling (-) copy of the original.
        /// </summary>
        private bool ETax_Main()
        {
            // Login comes first; if it fails, nothing is queried or sent.
            if (!ModETax_OpenNet.OPNET_LogIn(Owner)) return false;

            // Expiry date and points are cleared and then fetched again. If either lookup fails,
            // the run stops before anything is sent.
            ModETax_OpenNet.m_sExprieDate = "";
            ModETax_OpenNet.m_lCurTotalPoint = 0;
            if (!PhpBridgeDialog.GetExpireDate(Owner, ModETax_OpenNet.OPNET_GetUserID(), out ModETax_OpenNet.m_sExprieDate))
            {
                MessageBox.Show("통합포인트 만기일자 조회중에 오류가 발생하여, 전자계산서를 발행 할 수 없습니다.\n\n확인후 다시 시도하여 주십시오", "확인");
                return false;
            }
            if (!PhpBridgeDialog.GetCurTotalPoint(Owner, ModETax_OpenNet.OPNET_GetUserID(), out ModETax_OpenNet.m_lCurTotalPoint))
            {
                MessageBox.Show("잔여 포인트 조회중에 오류가 발생하여, 전자계산서를 발행 할 수 없습니다.\n\n확인후 다시 시도하여 주십시오", "확인");
                return false;
            }

            string[] arrPrnno = m_sPrnno.Substring(1).Split(',').Distinct().ToArray();
            // The finally block closes the progress dialog on every exit, including the early
            // returns inside the loop.
            ProgressDialog pd = new ProgressDialog();
            pd.Show(Owner, "전자세금계산서 발행", arrPrnno.Length);
            try
            {
                foreach (string sMidx in arrPrnno)
                {
                    // Reads the invoice's lines in seq order, with the index passed as a
                    // parameter.
                    DataTable dt = GVar.Db.GetDataTable(GetEtaxSql() + " WHERE m.midx = @midx ORDER BY m.midx, d.seq", new[] { GVar.Db.CreateDbParameter("@midx", int.Parse(sMidx)) });
                    if (dt == null || dt.Rows.Count == 0) return false;
                    // An invoice with 99 or more lines is refused, which ends the whole run.
                    if (dt.Rows.Count >= 99)
                    {
                        MessageBox.Show("내역의 상품건수가 너무 많습니다. 최대 99건까지 가능합니다.", "확인");
                        return false;
                    }

                    DataTable dtOriginal = null;
                    DataTable dtChange = null;
                    if (m_bTaxKindChange)
                    {
                        // The original invoice is fetched by the approval number chosen in
                        // AskETaxKind.
                        dtOriginal = ModETax_OpenNet.OPNET_GetBillData(m_sTaxCngAPPV);
                        if (dtOriginal == null) return false;

                        // Reasons 01 and 05 also issue an automatic cancelling copy of the
                        // original, shown for confirmation first.
                        if (m_sTaxCngReason == "01" || m_sTaxCngReason == "05")
                        {
                            if (!CheckAutoMinusTax(dtOriginal.Rows[0]["pubcode"].ToString())) return false;
                            dtChange = GetEtaxChangeTable(dtOriginal);
                            if (dtChange == null) return false;

                            ETaxV3IssueDiag4Window changeWin = new ETaxV3IssueDiag4Window(GetEtaxChangeDisPlayTable(dtChange));
                            changeWin.Owner = Owner;
                            if (changeWin.ShowDialog() != true) return false;
                        }
                    }

                    DataTable dtMaster = GetEtaxTable(dt);
                    if (m_bTaxKindChange)
                    {
                        // An amendment is validated against the original. Then the cancelling copy
                        // is sent before the amended invoice.
                        if (!ModETax_OpenNet.ETAX_V3_Data2_Validation(dtMaster, dtOriginal)) return false;
                        if (dtChange != null && !ETaxChange_Send(dtChange))
                        {
                            MessageBox.Show("당초 취소분 1장(자동발급) 발급중 오류가 발생하였습니다!");
                            return false;
                        }
                    }

                    // The progress bar advances before each send.
                    pd.Increase();
                    if (!ETax_Send(dtMaster)) return false;
                }
                return true;
            }
            finally
            {
                pd.Close();
            }
        }

        /// <summary>Finds the local copy (m_midx_change) of the original invoice by its issue number.</summary>
        private bool CheckAutoMinusTax(string _sPubcode)
        {
            // Cleared first so a failed lookup leaves no stale index behind.
            m_midx_change = "";
            // An empty pubcode skips the lookup. The local invoice must also have at least one
            // line.
            DataRow dr = string.IsNullOrEmpty(_sPubcode) ? null : GVar.Db.GetDataRow("sale_tax_m", "etax_appv_no", _sPubcode, false);
            if (dr == null || GVar.Db.GetRowCount("sale_tax_d", "midx = " + dr["midx"]) <= 0)
            {
                MessageBox.Show("당초 계산서의 관리번호를 구할수 없습니다.");
                return false;
            }
            m_midx_change = dr["midx"].ToString();
            return true;
        }

        /// <summary>
        /// Turns the original's rows, in place, into its cancelling copy: the local original's midx, the change
        /// data, the amended kind (01/02 to 02, 03/04 to 04) and negated amounts. Null on an unknown kind.
        /// </summary>
        private DataTable GetEtaxChangeTable(DataTable _mDtTable)
        {
            foreach (DataRow dr in _mDtTable.Rows)
            {
                string sType = dr["tax_type"].ToString();
                // After the loop, m_sOriginTaxtype holds the original kind of the last row.
                m_sOriginTaxtype = sType;

                // midx now points to the local original found by CheckAutoMinusTax.
                dr["midx"] = m_midx_change;
                dr["changereason"] = m_sTaxCngReason;
                dr["changebillappv"] = m_sTaxCngAPPV;
                dr["changebilldate"] = m_sTaxCngDate;

                // The first two characters give the kind and the next two are kept; for example,
                // 0101 becomes 0201 and 0301 becomes 0401.
                string sKind = sType.Substring(0, 2);
                if (sKind == "01" || sKind == "02") dr["tax_type"] = "02" + sType.Substring(2, 2);
                else if (sKind == "03" || sKind == "04") dr["tax_type"] = "04" + sType.Substring(2, 2);
                else
                {
                    MessageBox.Show("예기치 않은 코드가 발견되었습니다.\n\ntax_type = " + sKind, "확인");
                    return null;
                }

                foreach (string sCol in new[] { "sup_amt_sum", "vat_sum", "qty", "price", "sup_amt", "vat" })
                {
                    // Amounts are held as text, so each is parsed, negated and written back; 1500
                    // becomes -1500.
                    dr[sCol] = (-double.Parse(dr[sCol].ToString())).ToString();
                }
            }
            return _mDtTable;
        }

        /// <summary>The same rows in the display layout: yyyyMMdd dates and amounts typed.</summary>
        private DataTable GetEtaxChangeDisPlayTable(DataTable _mDtTable)
        {
            // The display query supplies the column layout. Its first row is dropped before the
            // cancelling rows are added, so the query must return at least one row.
            DataTable dt = GVar.Db.GetDataTable(ModETax_OpenNet.Get_EtaxDisPlaySql());
            dt.Rows.RemoveAt(0);

            foreach (DataRow src in _mDtTable.Rows)
            {
                DataRow dr = dt.NewRow();
                foreach (DataColumn col in dt.Columns)
                {
                    // Columns that the source lacks stay unset.
                    if (!_mDtTable.Columns.Contains(col.ColumnName)) continue;
                    string s = src[col.ColumnName].ToString();
                    // Dates arrive as 8-digit yyyyMMdd text; other non-text columns are parsed as
                    // double.
                    if (col.DataType == typeof(DateTime)) dr[col] = DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture);
                    else if (col.DataType == typeof(string)) dr[col] = s;
                    else dr[col] = double.Parse(s);
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
        #endregion

        #region 발행 취소
        /// <summary>발행취소: deletes the selected issued invoices, unless one was already reported to the tax office.</summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.DEL)) return;
            // A null m_dtTable ends this silently.
            if (m_dtTable == null) return;
            if (dataGrid1.SelectedItems.Count == 0)
            {
                MessageBox.Show("삭제할 발행자료를 선택하여 주십시오!");
                return;
            }

            List<DataRowView> rows = dataGrid1.SelectedItems.Cast<DataRowView>().ToList();
            // One approved invoice in the selection blocks the whole cancel.
            if (rows.Any(r => r.Row["etax_appv_no"].ToString() != ""))
            {
                MessageBox.Show("이미 국세청에 신고된 자료가 있습니다!\n\n[국세청내역]에서 [전송취소]처리후 삭제가 가능합니다", "확인");
                return;
            }
            if (MessageBox.Show("선택된 계산서 발행 자료를 삭제 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Cursor = Cursors.Wait;
            bool bOk = true;
            // Each invoice is deleted once, even when several of its lines are selected. The first
            // failure stops the rest, and invoices already deleted stay deleted.
            foreach (string sPrnsn in rows.Select(r => r.Row["prnsn"].ToString()).Distinct().ToList())
            {
                if (!DeleteTax(int.Parse(sPrnsn)))
                {
                    bOk = false;
                    break;
                }
                // Its lines leave the grid table, by key, only after the database delete
                // succeeded.
                foreach (DataRow dr in m_dtTable.Select("prnsn = " + int.Parse(sPrnsn)))
                {
                    GVar.Db.DataRowDelete(m_dtTable, dr["mkey"]);
                }
            }
            Cursor = Cursors.Arrow;
            FloatMsg.Show(bOk ? "발행취소 되었습니다!" : "발행취소중 오류가 발생하였습니다!", this);
        }

        /// <summary>Takes back the invoices just made (m_sPrnno) and puts the open lines back as they were.</summary>
        private void UnTempPrnTaxNO()
        {
            // If the delete fails, the open lines are not restored.
            if (!DeleteTaxNO())
            {
                FloatMsg.Show("발행취소중 오류가 발생하였습니다!", this);
                return;
            }
            // Without a backup, the open lines are queried again.
            if (m_dtTable_Select_Back == null)
            {
                btnQuery.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                return;
            }
            // The backup is copied, keyed on mkey again and rebound. It is then cleared so it is
            // used only once.
            m_dtTable_Select = m_dtTable_Select_Back.Copy();
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Select, "mkey");
            dataGrid1_Select.ItemsSource = m_dtTable_Select;
            m_dtTable_Select_Back = null;
        }

        /// <summary>Deletes every invoice of m_sPrnno; stops at the first that fails.</summary>
        private bool DeleteTaxNO()
        {
            // Empty items from the leading comma are skipped and duplicates removed. All stops at
            // the first false, and an empty list gives true.
            return m_sPrnno.Split(',').Where(s => s != "").Distinct().ToList().All(s => DeleteTax(int.Parse(s)));
        }

        /// <summary>Deletes an invoice and its voucher, and frees its sale lines (its receipts, for one issued from them).</summary>
        private bool DeleteTax(int _iMidx)
        {
            bool bVoucherLeft;
            // A failed delete returns false at once, before other tabs are flagged.
            if (!new SaleTaxMstTable(GVar.Db, BizMode.SALE).DeleteTax(_iMidx, out bVoucherLeft)) return false;

            SendDataChangedMsg();

            // A voucher left behind only shows a message. The invoice still counts as deleted, and
            // true is returned.
            if (bVoucherLeft)
            {
                MessageBox.Show("회계전표 삭제시 오류가 발생하였습니다.");
            }
            return true;
        }
        #endregion
    }
}
