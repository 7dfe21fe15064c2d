/*
 * Drives the tax-invoice issuing screen. Two reprint modes switch the layout and which controls
 * can be used, and each option radio saves its state to m_cfgForm and reruns the query. PrnTaxNO
 * groups consecutive selected rows into sale_tax_m masters with sale_tax_d lines inside one
 * database transaction. For each row, Receive_Check stamps the new invoice number on the matching
 * receive rows and passes their sale masters to Sale_Check. SetResult chains these steps: it sets
 * the mode, raises the query click, selects every row and raises the print click. ReCalcVat
 * rewrites the supply amount and VAT of the selection table from each row's backed-up total.
 */
using MjWpfForms;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using J3Main.Modules;
using MjLib.DB;
using MjWpfForms.ZipCode;

namespace J3Main
{
    /// <summary>
    /// 세금계산서발행 UserControl입니다.
    /// </summary>
    public partial class ReceiveTaxManageUC : MdiChildCommon
    {
        // 날짜로 자료를 넘겨주어서 일별 매출재발행일 경우에만 발행할 수 있도록 이쪽에서 추가함
        public void SetResult(int iReceiveNO = -1
                             , int iMidx = -1
                             , bool bPrnResult =false)
        {
            // Both ids default to -1. m_ReceiveUpdateNo copies the receive number so that
            // Receive_Check, when it is not -1, limits the receive update to that single nidx
            // instead of the date range and office filter.
            m_key_code = iMidx;
            m_ReceiveNO = iReceiveNO;

            // 전표 계산서 재발행
            m_ReceiveUpdateNo = m_ReceiveNO;

            //출력물건이 거래처별이 아니면?
            if (bPrnResult == false)
            {
                // Stand mode: both radio keys are written so the saved pair stays opposite, and
                // Set_Form lays out the screen for this mode before the query runs.
                rdoRePrn_Stand.IsChecked = true;
                m_cfgForm.SetValue("rdoRePrn_Stand", "True");
                m_cfgForm.SetValue("rdoRePrn_Take", "False");
                Set_Form();
                // With automatic numbering the serial boxes are set to "0"; otherwise
                // SetStartSerial fills them before anything is issued.
                if (chkAutoSn.IsChecked == true && chkAutoSn.IsChecked != null)
                {
                    txtTaxSn.Text = "0";
                    txtBookNo.Text = "0";
                    txtIsueNo.Text = "0";
                }
                else
                    SetStartSerial();

                // Raising the click event runs the query handler first; then every row of both
                // grids is selected, so the print handler works on the whole result.
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                dataGrid1.BeginSelection();
                dataGrid1.SelectAll();
                dataGrid1.EndSelection();
                dataGrid1_Select.BeginSelection(); 
                dataGrid1_Select.SelectAll();
                dataGrid1_Select.EndSelection();
                // Printing is skipped when there is no selection table or nothing in the second
                // grid could be selected.
                if (m_dtTable_Select == null) return;
                if (dataGrid1_Select.SelectedItems.Count == 0) return;
                btnPrint.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else
            {
                //출력물건이 거래처별이라면?
                this.rdoRePrn_Take.IsChecked = true;
                // Take mode: only the main grid is selected before print is raised, and no serial
                // numbers are prepared here.
                m_cfgForm.SetValue("rdoRePrn_Stand", "False");
                m_cfgForm.SetValue("rdoRePrn_Take", "True");
                Set_Form();
               
                btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                dataGrid1.BeginSelection();
                dataGrid1.SelectAll();
                dataGrid1.EndSelection();
                btnPrint.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
           
        }

        private void rdoRePrn_Take_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is stored as "True" or "False". The Stand key is written as its opposite
            // so the two saved values never agree, and then the layout and query are refreshed.
            m_cfgForm.SetValue("rdoRePrn_Take", rdoRePrn_Take.IsChecked.ToString());
            if (rdoRePrn_Take.IsChecked == true && rdoRePrn_Take.IsChecked != null)
                m_cfgForm.SetValue("rdoRePrn_Stand", "False");
            else
                m_cfgForm.SetValue("rdoRePrn_Stand", "True");
            Set_Form();

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoRePrn_Stand_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the Take handler: stores this radio's state and the opposite value for the
            // Take key.
            m_cfgForm.SetValue("rdoRePrn_Stand", rdoRePrn_Stand.IsChecked.ToString());
            if (rdoRePrn_Stand.IsChecked == true && rdoRePrn_Stand.IsChecked != null)
                m_cfgForm.SetValue("rdoRePrn_Take", "False");
            else
                m_cfgForm.SetValue("rdoRePrn_Take", "True");
            Set_Form();

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Applies the layout for whichever reprint mode is checked. The two checks are separate
        /// ifs, so if neither radio is checked nothing changes.
        /// </summary>
        private void Set_Form()
        {
            var cvt = new GridLengthConverter();
            if (rdoRePrn_Take.IsChecked == true && rdoRePrn_Take.IsChecked != null)
            {
                // A star height gives the row all remaining space and "0" collapses it, so only
                // one of the two grid rows is visible.
                rdf_1.Height = (GridLength) cvt.ConvertFromString("1*");
                rdf_2.Height = (GridLength) cvt.ConvertFromString("0");
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);

                // The option radios take the foreground of the mode radio, so their colour follows
                // the active mode.
                rdoVat_Total.Foreground = rdoRePrn_Take.Foreground;
                rdoVat_Tax.Foreground = rdoRePrn_Take.Foreground;
                rdoVat_Free.Foreground = rdoRePrn_Take.Foreground;
                rdoVat_Zero.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Sum.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Detail.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Product.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Dealnum.Foreground = rdoRePrn_Take.Foreground;
                
                // In Take mode the tax type combo, office combo and delete button are usable. The
                // print-type options, zero-skip combo and serial boxes are locked, and the
                // auto-number check is hidden.
                cmbTaxType.IsEnabled = true;
                this.cmb0Skip.IsEnabled = false;
                this.rdoPrnType_Sum.IsEnabled = false;
                this.rdoPrnType_Detail.IsEnabled = false;
                this.rdoPrnType_Product.IsEnabled = false;
                this.rdoPrnType_Dealnum.IsEnabled = false;
                this.chkAutoSn.Visibility = Visibility.Collapsed;
                this.txtTaxSn.IsEnabled = false;
                this.txtBookNo.IsEnabled = false;
                this.txtIsueNo.IsEnabled = false;

                this.btnDel.IsEnabled = true;
                this.cmbOffice.IsEnabled = true;
            }

            if (rdoRePrn_Stand.IsChecked == true && rdoRePrn_Stand.IsChecked != null)
            {
                // The flag is false only while the office is reset to the login user's office, and
                // it is set back right after.
                m_ChangeOcodeSearchYn = false;
                this.cmbOffice.SelectedValue = GVar.LoginUser.OfficeCode;
                m_ChangeOcodeSearchYn = true;

                // The auto-number check is restored from the saved form settings, defaulting to
                // "False"; when it is off, SetStartSerial fills the serial boxes.
                if (m_cfgForm.GetValue("chkAutoSn", false.ToString()) == false.ToString())
                {
                    this.chkAutoSn.IsChecked = false;
                    SetStartSerial();
                }
                else
                    this.chkAutoSn.IsChecked = true;
                // The serial boxes are editable only when automatic numbering is off.
                this.txtTaxSn.IsEnabled = chkAutoSn.IsChecked != true;
                this.txtBookNo.IsEnabled = chkAutoSn.IsChecked != true;
                this.txtIsueNo.IsEnabled = chkAutoSn.IsChecked != true;

                // Stand mode is the reverse of Take: the second grid row is shown, the sale
                // background is used, the print-type options open up, and the office combo and
                // delete button are locked.
                rdf_1.Height = (GridLength)cvt.ConvertFromString("0");
                rdf_2.Height = (GridLength)cvt.ConvertFromString("1*");
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);
                rdoVat_Total.Foreground = rdoRePrn_Stand.Foreground;
                rdoVat_Tax.Foreground = rdoRePrn_Stand.Foreground;
                rdoVat_Free.Foreground = rdoRePrn_Stand.Foreground;
                rdoVat_Zero.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Sum.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Detail.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Product.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Dealnum.Foreground = rdoRePrn_Stand.Foreground;
                cmbTaxType.IsEnabled = false;
                this.cmb0Skip.IsEnabled = true;
                this.rdoPrnType_Sum.IsEnabled = true;
                this.rdoPrnType_Detail.IsEnabled = true;
                this.rdoPrnType_Product.IsEnabled = true;
                this.rdoPrnType_Dealnum.IsEnabled = true;
                this.chkAutoSn.Visibility = Visibility.Visible;
                this.txtTaxSn.IsEnabled = chkAutoSn.IsChecked != true;
                this.txtBookNo.IsEnabled = chkAutoSn.IsChecked != true;
                this.txtIsueNo.IsEnabled = chkAutoSn.IsChecked != true;

                this.btnDel.IsEnabled = false;
                this.cmbOffice.IsEnabled = false;
            }
        }

        private void rdoVat_Total_Click(object sender, RoutedEventArgs e)
        {
            // Each option radio below stores its own "True"/"False" state under its control name
            // and then reruns the query through the query button's click handler.
            m_cfgForm.SetValue("rdoVat_Total", rdoVat_Total.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoVat_Tax_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoVat_Tax", rdoVat_Tax.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoVat_Free_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoVat_Free", rdoVat_Free.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoVat_Zero_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoVat_Zero", rdoVat_Zero.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoPrnType_Sum_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoPrnType_Sum", rdoPrnType_Sum.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoPrnType_Detail_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoPrnType_Detail", rdoPrnType_Detail.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoPrnType_Product_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoPrnType_Product", rdoPrnType_Product.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoPrnType_Dealnum_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoPrnType_Dealnum", rdoPrnType_Dealnum.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoGrid_Sum_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoGrid_Sum", rdoGrid_Sum.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoGrid_Detail_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoGrid_Detail", rdoGrid_Detail.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        #region 그리드에서 선택한 자료 레코드 메모리테이블에서 삭제하기
        /// <summary>
        /// Removes the selected rows of the second grid from m_dtTable_Select by their mkey values;
        /// nothing happens when no row is selected.
        /// </summary>
        private void Delete_Selected()
        {
            string sDelidx = string.Empty;
            int iCnt = 0;

            if (dataGrid1_Select.SelectedItems.Count == 0)
                return;

            // Builds a comma-separated list with no trailing comma. For example, selected mkeys 5,
            // 8 and 9 give "5,8,9", which splits back into three deletes.
            foreach (DataRowView rowView in dataGrid1_Select.SelectedItems)
            {
                iCnt++;
                if (iCnt == dataGrid1_Select.SelectedItems.Count)
                    sDelidx += string.Format("{0}", rowView.Row["mkey"].ToString());
                else
                    sDelidx += string.Format("{0},", rowView.Row["mkey"].ToString());
            }

            string[] sArr = sDelidx.Split(',');
            for (int i = 0; i < sArr.Length; i++)
            {
                GVar.Db.DataRowDelete(m_dtTable_Select, sArr[i]);
            }
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so a value can sit inside a single-quoted SQL literal: O'Neil
        /// becomes O''Neil.
        /// </summary>
        private static string SqlText(string sValue)
        {
            return sValue.Replace("'", "''");
        }

        #region 세금계산서수동발행
        /// <summary>
        /// Issues invoices for the selected rows of the second grid and returns the transaction's
        /// result, which is true only when every row was written and linked. With bDelLine, the
        /// issued rows are then removed from m_dtTable_Select.
        /// </summary>
        private bool PrnTaxNO(bool bDelLine=true)
        {
            bool bFunc = false;
            string sCode = "";
            string sPrevCode = "";

            int iCode = -1;
            int iPrevCode = -1;

            string sDealMonth = "";
            string sPrevDealMonth = "";
            
            string sTaxname = ""; //과세구분(전합명랑)
            string sPrevTaxname = ""; //과세구분(전합명랑)

            string sTax_yn = ""; //과세여부
            double dQty = 0; //수량
            double dPrice = 0; //단가
            double dSupamt = 0; //공급가액
            double dVat = 0; //세액

            string sQuery = string.Empty;

            string sSelIdx = string.Empty;

            //백업table준비
            m_dtTable_Select_Back = null;
            // A copy of the selection table, as it was before this run, is kept in
            // m_dtTable_Select_Back.
            m_dtTable_Select_Back = m_dtTable_Select.Copy();

            // 제일 처음 한번은 무조건 rowno를 가져와야 해서, iPrevCode는 -1로 가자
            iPrevCode = -1;
            sPrevCode = "";
            sPrevTaxname = "";
            sPrevDealMonth = "";
            int midx = 0;
            int receiveSeq = 0;
            // m_sPrnno collects the new master ids, each preceded by a comma, e.g. ",101,102".
            m_sPrnno = string.Empty;

            var dlg = new ProgressDialog();
            // The progress dialog counts one step per selected row.
            dlg.Show(this.Owner, "계산서파일생성중", dataGrid1_Select.SelectedItems.Count);
            // The invoices and the receipts' and sales' invoice numbers are written in one transaction:
            // a step that fails rolls back every invoice of this run, and none is left to take back.
            bFunc = GVar.Db.RunInTransaction(() =>
            {
                foreach (DataRowView rowView in dataGrid1_Select.SelectedItems)
                {
                    dlg.Increase();
                    Thread.Sleep(1);
                    // Every row must carry parseable code, dealdate, qty, price, sup_amt, vat and
                    // tot_amt values; a parse failure throws inside the transaction callback.
                    sCode = rowView.Row["code"].ToString();
                    iCode = int.Parse(rowView.Row["code"].ToString());
                    DateTime dtmDealDate = DateTime.Parse(rowView.Row["dealdate"].ToString());
                    sDealMonth = dtmDealDate.ToString("yyyyMM");
                    sTaxname = rowView.Row["tax_name"].ToString(); //전합명랑
                    sTax_yn = rowView.Row["tax_yn"].ToString(); //과세여부

                    dQty = double.Parse(rowView.Row["qty"].ToString()); //수량
                    dPrice = double.Parse(rowView.Row["price"].ToString()); //단가
                    dSupamt = double.Parse(rowView.Row["sup_amt"].ToString()); //공급가액
                    dVat = double.Parse(rowView.Row["vat"].ToString()); //세액
                    double dTotal = double.Parse(rowView.Row["tot_amt"].ToString()); //합계

                    if (sCode != sPrevCode || iCode != iPrevCode || sDealMonth != sPrevDealMonth || sTaxname != sPrevTaxname)
                    {
                        sPrevCode = sCode;
                        iPrevCode = iCode;
                        sPrevDealMonth = sDealMonth;
                        sPrevTaxname = sTaxname;
                        // Line numbering restarts at 1 for each master.
                        receiveSeq = 0;
                        // SetStartSerial refreshes the serial boxes for every new master, except
                        // when auto numbering is off and the code is -1.
                        if (this.chkAutoSn.IsChecked == false)
                        {
                            if (iCode != -1)
                                SetStartSerial();
                        }
                        else
                            SetStartSerial();
                    

                        #region 세금계산서MASTER 저장
                        long lTaxSn, lBookNo, lIsueNo;
                        // All three serial boxes must hold whole numbers; otherwise the run fails.
                        if (!long.TryParse(txtTaxSn.Text, out lTaxSn)
                            || !long.TryParse(txtBookNo.Text, out lBookNo)
                            || !long.TryParse(txtIsueNo.Text, out lIsueNo))
                        {
                            return false;
                        }

                        sQuery = "INSERT INTO sale_tax_m ( ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate, ";
                        sQuery += "issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason, ";
                        sQuery += "data_created, data_creator,data_updater) VALUES (";
                        sQuery += m_sOcode;
                        sQuery += ", " + lTaxSn;
                        sQuery += ", " + lBookNo;
                        sQuery += ", " + lIsueNo;
                        // immd_yn is always 2, and the tax type is the row's tax_yn value.
                        sQuery += ", " + "2";
                        sQuery += ", " + sTax_yn;
                        sQuery += ", " + iCode;
                        // Write date: the fixed date when m_bWritedate_yn is set. Otherwise it is
                        // today for a deal in the current month, or the last day of the deal's
                        // month for any other month.
                        if (m_bWritedate_yn)
                        {
                            sQuery += ", '" + m_dWritedate.ToString("yyyy-MM-dd") + "'";
                        }
                        else
                        {
                            if (DateTime.Today.ToString("yyyyMM") == DateTime.Parse(rowView.Row["dealdate"].ToString()).ToString("yyyyMM"))
                                sQuery += ", '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
                            else
                                sQuery += ", '" + DateTimeUtil.LastDayOfMonthToString(DateTime.Parse(rowView.Row["dealdate"].ToString())) + "'";
                        }
                        sQuery += ", NOW()";
                    
                        sQuery += ", " + 0;
                        // The first row's remarks go on the master; later rows of the same group
                        // may replace them below.
                        sQuery += ", '" + SqlText(rowView.Row["remarks"].ToString()) + "'";
                        sQuery += ", " + m_iRecveid_yn;
                        sQuery += ", " + m_iCard_yn; //카드사용분
                        sQuery += ", ''"; //전자세금계산서 승인번호
                        sQuery += ", ''"; //전자세금계산서 서비스관리번호
                        sQuery += ", ''"; //수정사유코드
                        sQuery += ", NOW()";
                        sQuery += ", " + GVar.LoginUser.UserCode;
                        sQuery += ", " + GVar.LoginUser.UserCode;
                        sQuery += " )";

                        if (GVar.Db.ExecuteNonQuery(sQuery) <= 0)
                        {
                            return false;
                        }
                        

                        // The new master's id becomes the midx of this group's detail lines and
                        // the invoice number passed to Receive_Check.
                        midx = m_dbObject.GetLastID();
                        m_sPrnno += string.Format(",{0}", midx);
                        #endregion
                        bFunc = true;
                    }else if (midx != 0 && rowView.Row["remarks"].ToString() !="")
                    {
                        sQuery = string.Empty;
                        sQuery = "update sale_tax_m set";
                        sQuery += " remarks = '" + SqlText(rowView.Row["remarks"].ToString()) + "'";
                        sQuery += " where ";
                        sQuery += " midx = " + midx;
                        GVar.Db.ExecuteNonQuery(sQuery);
                    }

                    #region 세금계산서DETAIL 저장
                    receiveSeq++;

                    sQuery = string.Empty;
                    sQuery = "INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, ";
                    sQuery += "qty, price, sup_amt, vat, remarks, ";
                    sQuery += "data_created, data_creator,data_updater) VALUES (";
                    sQuery += " " + midx;
                    sQuery += ", " + receiveSeq;
                    // Line date: the fixed deal date when m_bDealdate_yn is set. Otherwise, with
                    // m_bPrnSum, the same current-month or month-end rule as the write date
                    // applies; otherwise the line uses the row's own deal date.
                    if (m_bDealdate_yn)
                    {
                        sQuery += ", '" + m_dDealdate.ToString("yyyy-MM-dd") + "'";
                    }
                    else
                    {
                        if (m_bPrnSum)
                        {
                            if (DateTime.Today.ToString("yyyyMM") == DateTime.Parse(rowView.Row["dealdate"].ToString()).ToString("yyyyMM"))
                                sQuery += ", '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
                            else
                                sQuery += ", '" + DateTimeUtil.LastDayOfMonthToString(DateTime.Parse(rowView.Row["dealdate"].ToString())) + "'";
                        }
                        else
                            sQuery += ", '" + DateTime.Parse(rowView.Row["dealdate"].ToString()).ToString("yyyy-MM-dd") + "'";
                    }
                    sQuery += ", '" + SqlText(rowView.Row["pname"].ToString()) + "'";
                    sQuery += ", '" + SqlText(rowView.Row["pnorm"].ToString()) + "'";
                    sQuery += ", '" + SqlText(rowView.Row["unit"].ToString()) + "'";
                    sQuery += ", " + dQty;
                    sQuery += ", " + dPrice;
                    sQuery += ", " + dSupamt;
                    sQuery += ", " + dVat;
                    sQuery += ", '" + SqlText(rowView.Row["remarks_det"].ToString()) + "'";
                    sQuery += ", NOW()";
                    sQuery += ", " + GVar.LoginUser.UserCode;
                    sQuery += ", " + GVar.LoginUser.UserCode;
                    sQuery += " )";
                    // Any master or line insert that affects no row ends the callback with false.
                    if (GVar.Db.ExecuteNonQuery(sQuery) <= 0)
                    {
                        return false;
                    }
                    
                    #endregion

                    bFunc = true;
                    // 매출번호 넣어자싱
                    if (!Receive_Check(rowView, midx))
                    {
                        bFunc = false;
                        break;
                    }

                    // Only rows that were fully written and linked are recorded for removal from
                    // the grid.
                    sSelIdx += string.Format(",{0}", rowView.Row["mkey"].ToString());

                    bFunc = true;
                }
                return bFunc;
            });
            dlg.Close();
            // On failure m_sPrnno is cleared and no grid rows are removed.
            if (!bFunc)
            {
                m_sPrnno = string.Empty;
                return false;
            }
            if (bDelLine)
            {
                if (sSelIdx != string.Empty)
                {
                    // Substring(1) drops the leading comma before splitting, so ",5,8" gives the
                    // mkeys 5 and 8.
                    string[] sArr = sSelIdx.Substring(1).Split(',');

                    dlg = new ProgressDialog();
                    dlg.Show(this.Owner, "발행된내역 그리드 제거 중..", double.Parse(sArr.Length.ToString()));

                    for (int i = 0; i < sArr.Length; i++)
                    {
                        dlg.Increase();
                        GVar.Db.DataRowDelete(m_dtTable_Select, sArr[i]);
                    }
                    dlg.Close();
                }    
            }
            
            return bFunc;
        }
        #endregion

        #region 세금계산서를 매출에 넣기
        /// <summary>
        /// Stamps invoice number _iNewCode on the receive rows behind one grid row. It returns true
        /// only when that update changed at least one row, and it hands those receives' sale
        /// masters to Sale_Check.
        /// </summary>
        private bool Receive_Check(DataRowView _rowv
                                , int _iNewCode)
        {
            bool bResult = false;
            string sQuery = string.Empty;
            string sQuery2 = string.Empty;

            DataTable dtTempTable = null;

            string sWhere = string.Empty;

            sWhere = "";
            sWhere = " where";
            // Only receive rows with no invoice number yet, a ret_pair_nidx of 0 and a dealtype
            // other than 1 qualify.
            sWhere += " a.taxno is null AND a.ret_pair_nidx = 0 AND a.dealtype <> 1";

            // In single-receive mode the filter is just that nidx. Otherwise it is the screen's
            // date range, written as # date literals, plus the office when one is selected.
            if (m_ReceiveUpdateNo != -1)
            {
                sWhere += " and a.nidx = " + m_ReceiveUpdateNo;
            }
            else
            {
                sWhere += string.Format(" and a.dealdate between #{0}# and #{1}#",
                    dtpDate.Text1,
                    dtpDate.Text2);

                if(cmbOffice.SelectedValue != null)
                {
                    sWhere += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
                }
            }

            

            // Sum grid: every qualifying receive row of the row's customer code is stamped, except
            // nidx values listed in m_sCheckCondition.
            if (rdoGrid_Sum.IsChecked == true && rdoGrid_Sum.IsChecked != null)
            {
                sQuery = "";
                sQuery = " update receive as a ";
                sQuery += " set ";
                sQuery += " a.taxno = " + _iNewCode;
                sQuery += sWhere;
                sQuery += " and a.ccode = " + int.Parse(_rowv.Row["code"].ToString());
                if(m_sCheckCondition != "")
                    sQuery += " and a.nidx not in (" + m_sCheckCondition + ")";

                sQuery2 = "";
                sQuery2 = " select a.dealidx from  receive as a";
                sQuery2 += sWhere;
                sQuery2 += " and a.ccode = " + int.Parse(_rowv.Row["code"].ToString());
                sQuery2 += " and a.dealidx is not null ";
                if (m_sCheckCondition != "")
                    sQuery2 += " and a.nidx not in (" + m_sCheckCondition + ")";
                sQuery2 += " group by a.dealidx ";
            }

            // Detail grid: the update targets the row's own nidx directly, while the dealidx
            // lookup still applies the filter.
            if (rdoGrid_Detail.IsChecked == true && rdoGrid_Detail.IsChecked != null)
            {
                sQuery = "";
                sQuery = " update receive as a set";
                sQuery += " a.taxno = " + _iNewCode;
                sQuery += " where";
                sQuery += " a.nidx = " + int.Parse(_rowv.Row["nidx"].ToString());

                sQuery2 = "";
                sQuery2 = " select a.dealidx from receive as a";
                sQuery2 += sWhere;
                sQuery2 += " and a.nidx = " + int.Parse(_rowv.Row["nidx"].ToString());
                sQuery2 += " and a.dealidx is not null ";
                sQuery2 += " group by a.dealidx ";
            }

            dtTempTable = null;
            // The dealidx lookup must run before the update, because once taxno is set the "taxno
            // is null" filter would no longer find these receive rows.
            dtTempTable = GVar.Db.GetDataTable(sQuery2, true, false);
            // If the update changes no row, Receive_Check returns false, which in PrnTaxNO ends
            // the whole run.
            if (GVar.Db.ExecuteNonQuery(sQuery) <= 0)
                return false;
            bResult = true;

            #region 매출에 계산서번호 넣기
            // Each distinct sale master (dealidx) of the linked receives is passed to Sale_Check
            // with the new invoice number.
            if (dtTempTable != null && dtTempTable.Rows.Count > 0)
            {
                for (int i = 0; i < dtTempTable.Rows.Count; i++)
                {
                    DataRow dtRow = dtTempTable.Rows[i];
                    Sale_Check(int.Parse(dtRow["dealidx"].ToString())
                            , _iNewCode);
                }
            }
            #endregion 매출에넣기

            // SendDataChangedMsg is called after every successful link, so once per issued row.
            SendDataChangedMsg();
            return bResult;
        }
        #endregion

        #region 매출에 계산서번호를 넣기
        /// <summary>
        /// Puts the invoice number on all sale_d lines of sale master _idealidx, but only when none
        /// of its lines carries an invoice number yet. A sale that is already partly invoiced is
        /// left as it is.
        /// </summary>
        private void Sale_Check(int _idealidx
                            , int _iTaxno)
        {
            string sQuery = string.Empty;

            sQuery = "";
            sQuery += " select count(*) from sale_m as m ";
            sQuery += " inner join sale_d as d on (m.midx = d.midx and d.taxno is not null) ";
            sQuery += " where ";
            sQuery += " m.midx = " + _idealidx;
            // The count covers lines of this master whose taxno is not null.
            int iCnt = int.Parse(GVar.Db.ExecuteScalar(sQuery, false));

            if (iCnt == 0)
            {
                sQuery = "";
                sQuery = " update sale_d set";
                sQuery += " taxno = " + _iTaxno;
                sQuery += " where";
                sQuery += " midx = " + _idealidx;
                GVar.Db.ExecuteNonQuery(sQuery);
            }
        }
        #endregion

        #region 과세유형
        /// <summary>
        /// Maps the checked VAT type radio to m_vattype (1 as per slip, 2 included, 3 separate) and
        /// saves all three keys so exactly one is "True". With none checked, m_vattype and the
        /// settings stay as they were.
        /// </summary>
        private void SetCfgForm_VatType()
        {
            // 전표대로
            if (rdoVatType_Empty.IsChecked == true && rdoVatType_Empty.IsChecked != null)
            {
                m_vattype = 1;
                m_cfgForm.SetValue("rdoVatType_Empty", "True");
                m_cfgForm.SetValue("rdoVatType_In", "False");
                m_cfgForm.SetValue("rdoVatType_Out", "False");
                return;
            }
            // 포함
            if (rdoVatType_In.IsChecked == true && rdoVatType_In.IsChecked != null)
            {
                m_vattype = 2;
                m_cfgForm.SetValue("rdoVatType_Empty", "False");
                m_cfgForm.SetValue("rdoVatType_In", "True");
                m_cfgForm.SetValue("rdoVatType_Out", "False");
                return;
            }
            // 별도
            if (rdoVatType_Out.IsChecked == true && rdoVatType_Out.IsChecked != null)
            {
                m_vattype = 3;
                m_cfgForm.SetValue("rdoVatType_Empty", "False");
                m_cfgForm.SetValue("rdoVatType_In", "False");
                m_cfgForm.SetValue("rdoVatType_Out", "True");
            }
        }

        #region 전표대로계산
        /// <summary>
        /// The saved setting changes at once, but the rows are recalculated only when a selection
        /// table with rows exists and the user confirms.
        /// </summary>
        private void rdoVatType_Empty_Click(object sender, RoutedEventArgs e)
        {
            SetCfgForm_VatType();
            if (m_dtTable_Select == null) return;
            if (m_dtTable_Select.Rows.Count == 0) return;

            if (MessageBox.Show("출력된 자료들의 부가세를 [전표대로 재계산]으로 다시 계산하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Wait;
                // 자료수정
                ReCalcVat();
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 포함계산
        /// <summary>
        /// Same flow as the per-slip handler, with the included rule.
        /// </summary>
        private void rdoVatType_In_Click(object sender, RoutedEventArgs e)
        {
            SetCfgForm_VatType();
            if (m_dtTable_Select == null) return;
            if (m_dtTable_Select.Rows.Count == 0) return;

            if (MessageBox.Show("출력된 자료들의 부가세를 [포함으로 재계산]으로 다시 계산하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Wait;
                // 자료수정
                ReCalcVat();
                this.Cursor = Cursors.Arrow;
            }

        }
        #endregion

        #region 별도계산
        /// <summary>
        /// Same flow as the per-slip handler, with the separate rule.
        /// </summary>
        private void rdoVatType_Out_Click(object sender, RoutedEventArgs e)
        {
            SetCfgForm_VatType();
            if (m_dtTable_Select == null) return;
            if (m_dtTable_Select.Rows.Count == 0) return;

            if (MessageBox.Show("출력된 자료들의 부가세를 [별도로 재계산]으로 다시 계산하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                this.Cursor = Cursors.Wait;
                // 자료수정
                ReCalcVat();
                this.Cursor = Cursors.Arrow;
            }

        }
        #endregion

        /// <summary>
        /// Recomputes sup_amt and vat of every row in m_dtTable_Select from its backed-up total
        /// tot_amt_back under m_vattype, then refreshes each row through CalcCell.
        /// </summary>
        private void ReCalcVat()
        {
            double dSupAmt;
            double dVat;
            double dTotAmt;

            int iTax_yn;

            // 부가세 절사 구분(0=절사 1=반올림 2=올림)
            int iVatRoundType = 0;

            // The round type comes from the database config: 0 truncates, 1 rounds half away from
            // zero, 2 rounds up.
            iVatRoundType = GVar.ConfigDB.OptTaxRoundType; 

            if (m_dtTable_Select == null) return;
            int iCount = m_dtTable_Select.Rows.Count;

            if (iCount == 0) return;

            for (int i = 0; i < iCount; i++)
            {
                DataRow row = m_dtTable_Select.Rows[i];

                dTotAmt = double.Parse(row["tot_amt_back"].ToString());
                iTax_yn = int.Parse(row["tax_yn"].ToString());
                dSupAmt = 0;
                dVat = 0;

                #region 공급가액, 부가세 계산
                if (iVatRoundType == 0)
                {
                    // The quotient is first rounded to five places, so a double result lying a
                    // hair off a whole number is not truncated or raised a unit off. For example,
                    // truncating a total of 10,000 gives a supply of 9,090 (from 9,090.909…) and a
                    // VAT of 1,000.
                    dSupAmt = Math.Truncate(Math.Round((dTotAmt / 1.1), 5));
                    dVat = Math.Truncate(dTotAmt * 0.1);
                }
                else if (iVatRoundType == 1)
                {
                    dSupAmt = Math.Round(Math.Round((dTotAmt / 1.1), 5), MidpointRounding.AwayFromZero);
                    dVat = Math.Round(dTotAmt * 0.1, MidpointRounding.AwayFromZero);
                }
                else if (iVatRoundType == 2)
                {
                    dSupAmt = Math.Ceiling(Math.Round((dTotAmt / 1.1), 5));
                    dVat = Math.Ceiling(dTotAmt * 0.1);
                }
                #endregion

                // Per slip restores the backed-up amounts for every row. Included and separate
                // change only rows with tax_yn 1; other rows keep their current amounts.
                if (m_vattype == 1)
                {
                    row["sup_amt"] = double.Parse(row["sup_amt_back"].ToString());
                    row["vat"] = double.Parse(row["vat_back"].ToString());
                }
                else if (m_vattype == 2)
                {
                    // Included: the total already holds the tax, so VAT is the remainder. For
                    // example, 10,000 splits into 9,090 and 910 when truncating, and the two
                    // always add back to the total.
                    if (iTax_yn == 1)
                    {
                        row["sup_amt"] = dSupAmt;
                        row["vat"] = dTotAmt - dSupAmt;
                    }
                }
                else if (m_vattype == 3)
                {
                    // Separate: the total is taken as the supply and VAT is added on top, so
                    // 10,000 gives a VAT of 1,000.
                    if (iTax_yn == 1)
                    {
                        row["sup_amt"] = dTotAmt;
                        row["vat"] = dVat;
                    }
                }
                // CalcCell runs for every row with its index, whatever the mode.
                CalcCell(i);
            }
        }
        #endregion
    }
}
