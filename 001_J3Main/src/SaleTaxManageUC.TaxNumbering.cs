/*
 * Switches the sales-invoice screen between its two modes, saves each radio option to the form
 * settings and re-runs the query, and turns selected sale lines into invoice records. PrnTaxNO
 * walks the selected rows of dataGrid1_Select in order. It inserts a sale_tax_m master whenever
 * the grouping values change and a sale_tax_d line for every row, then calls SalePrn_Check_New to
 * stamp the new master id into sale_d.taxno. State is shared through fields such as
 * m_dtTable_Select, m_sPrnno, m_uuid and m_vattype and through the settings in m_cfgForm.
 * PrnSelect stores the selected midx/seq pairs in sale_tax_dumy under a fresh uuid, so Delete_Uuid
 * only has rows to remove after PrnSelect has run.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Printing;
using DevExpress.XtraReports.UI;
using MjLib;
using MjWpfControls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// SaleTaxManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Lays out the screen for whichever of rdoRePrn_Take or rdoRePrn_Stand is checked. The two
        /// blocks are independent, so with neither checked nothing changes. Take shows grid row
        /// rdf_1 and collapses rdf_2, Stand does the reverse, and each block enables the controls
        /// the other disables.
        /// </summary>
        private void Set_Form()
        {
            GridLengthConverter m_GridConvert = new GridLengthConverter();

            if (rdoRePrn_Take.IsChecked == true)
            {
                // 이미 출력된 자료를 볼때

                rdf_1.Height = (GridLength)m_GridConvert.ConvertFromString("1*");
                // "0" collapses the second grid row entirely, while "1*" gives the first row all
                // of the remaining height.
                rdf_2.Height = (GridLength)m_GridConvert.ConvertFromString("0");

                // Take mode uses the BUY panel styling; Stand mode switches it to SALE.
                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.BUY, true);

                // The option radios take the colour of the mode button, so their colour follows
                // the current mode.
                rdoBill_General.Foreground = rdoRePrn_Take.Foreground;
                rdoBill_Random.Foreground = rdoRePrn_Take.Foreground;

                rdoVat_Total.Foreground = rdoRePrn_Take.Foreground;
                rdoVat_Tax.Foreground = rdoRePrn_Take.Foreground;
                rdoVat_Free.Foreground = rdoRePrn_Take.Foreground;
                rdoVat_Zero.Foreground = rdoRePrn_Take.Foreground;

                rdoPrnType_Sum.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Detail.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Product.Foreground = rdoRePrn_Take.Foreground;
                rdoPrnType_Dealnum.Foreground = rdoRePrn_Take.Foreground;

                // 신고,예정 수정 가능
                rdoBill_General.IsEnabled = true;
                rdoBill_Random.IsEnabled = true;
                cmbCardType.IsEnabled = true;
                cmbPublishType.IsEnabled = true;

                cmb0Skip.IsEnabled = false;

                // 구분 수정 불가능
                rdoPrnType_Sum.IsEnabled = false;
                rdoPrnType_Detail.IsEnabled = false;
                rdoPrnType_Product.IsEnabled = false;
                rdoPrnType_Dealnum.IsEnabled = false;

                // The numbering controls are hidden and locked in this mode, and btnDel and the
                // office combo are enabled only here; the Stand block disables them again.
                chkAutoSn.Visibility = Visibility.Collapsed;
                txtTaxSn.IsEnabled = false;
                txtBookNo.IsEnabled = false;
                txtIsueNo.IsEnabled = false;

                btnDel.IsEnabled = true;

                cmbOffice.IsEnabled = true;
            }

            if (rdoRePrn_Stand.IsChecked == true)
            {
                // m_ChangeOcodeSearchYn is false only while the office combo is reset to the login
                // user's office and is set back to true right after, so anything that reads the
                // flag during this assignment sees false.
                m_ChangeOcodeSearchYn = false;
                cmbOffice.SelectedValue = GVar.LoginUser.OfficeCode;
                m_ChangeOcodeSearchYn = true;

                // The setting is stored as a string. A missing key defaults to "False", so without
                // a saved value the screen starts in manual numbering and calls SetStartSerial.
                if (m_cfgForm.GetValue("chkAutoSn", false.ToString()) == false.ToString())
                {
                    chkAutoSn.IsChecked = false;
                    SetStartSerial();
                }
                else
                {
                    chkAutoSn.IsChecked = true;
                }

                // The three number boxes can be edited only while auto numbering is off; a null
                // IsChecked counts as off.
                txtTaxSn.IsEnabled = !chkAutoSn.IsChecked.GetValueOrDefault();
                txtBookNo.IsEnabled = !chkAutoSn.IsChecked.GetValueOrDefault();
                txtIsueNo.IsEnabled = !chkAutoSn.IsChecked.GetValueOrDefault();

                rdf_1.Height = (GridLength)m_GridConvert.ConvertFromString("0");
                rdf_2.Height = (GridLength)m_GridConvert.ConvertFromString("1*");

                ControlsUtil.SetDocumentPanelBackground(backPanel, BizMode.SALE, true);

                rdoBill_General.Foreground = rdoRePrn_Stand.Foreground;
                rdoBill_Random.Foreground = rdoRePrn_Stand.Foreground;

                rdoVat_Total.Foreground = rdoRePrn_Stand.Foreground;
                rdoVat_Tax.Foreground = rdoRePrn_Stand.Foreground;
                rdoVat_Free.Foreground = rdoRePrn_Stand.Foreground;
                rdoVat_Zero.Foreground = rdoRePrn_Stand.Foreground;

                rdoPrnType_Sum.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Detail.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Product.Foreground = rdoRePrn_Stand.Foreground;
                rdoPrnType_Dealnum.Foreground = rdoRePrn_Stand.Foreground;

                // 신고,예정 수정 불가
                rdoBill_General.IsEnabled = false;
                rdoBill_Random.IsEnabled = false;
                cmbCardType.IsEnabled = false;
                cmbPublishType.IsEnabled = false;

                cmb0Skip.IsEnabled = true;

                // 구분 수정 가능
                rdoPrnType_Sum.IsEnabled = true;
                rdoPrnType_Detail.IsEnabled = true;
                rdoPrnType_Product.IsEnabled = true;
                rdoPrnType_Dealnum.IsEnabled = true;


                // The auto-numbering checkbox is shown only in this mode.
                chkAutoSn.Visibility = Visibility.Visible;
                txtTaxSn.IsEnabled = !chkAutoSn.IsChecked.GetValueOrDefault();
                txtBookNo.IsEnabled = !chkAutoSn.IsChecked.GetValueOrDefault();
                txtIsueNo.IsEnabled = !chkAutoSn.IsChecked.GetValueOrDefault();

                btnDel.IsEnabled = false;
                cmbOffice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each option handler stores its IsChecked as "True" or "False" under the control's own
        /// name in m_cfgForm, then raises btnQuery's Click event, so every option change is both
        /// saved and re-queried.
        /// </summary>
        private void rdoBill_General_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoBill_General", rdoBill_General.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoBill_Random_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoBill_Random", rdoBill_Random.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoVat_Total_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// The rdoGrid_* options also decide how SalePrn_Check_New matches sale lines, and whether
        /// PrnTaxNO adds midx to its grouping key.
        /// </summary>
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

        private void rdoGrid_Product_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoGrid_Product", rdoGrid_Product.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void rdoGrid_Dealnum_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("rdoGrid_Dealnum", rdoGrid_Dealnum.IsChecked.ToString());
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btn_GridSum_Click(object sender, RoutedEventArgs e) { }
        private void btn_GridDetail_Click(object sender, RoutedEventArgs e) { }
        private void btn_GridProduct_Click(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// Removes the rows selected in dataGrid1_Select from m_dtTable_Select by their mkey; with
        /// no selection it returns at once.
        /// </summary>
        private void Delete_Selected()
        {
            string sTemp = string.Empty;
            int iIdx = 0;

            if (dataGrid1_Select.SelectedItems.Count == 0)
            {
                return;
            }

            // Keys are joined with commas, with no comma after the last one, and split back
            // afterwards. Rows are deleted only after the walk over SelectedItems ends, so that
            // collection does not change while it is enumerated. Example: keys 5, 8 and 9 give
            // "5,8,9" and three deletions.
            foreach (DataRowView rowv in dataGrid1_Select.SelectedItems)
            {
                iIdx++;

                if (iIdx == dataGrid1_Select.SelectedItems.Count)
                {
                    sTemp += string.Format("{0}", rowv.Row["mkey"].ToString());
                }
                else
                {
                    sTemp += string.Format("{0},", rowv.Row["mkey"].ToString());
                }
            }

            string[] sTemps = sTemp.Split(',');

            for (int i = 0; i < sTemps.Length; i++)
            {
                GVar.Db.DataRowDelete(m_dtTable_Select, sTemps[i]);
            }
        }

        /// <summary>
        /// Issues invoices from the selected rows of dataGrid1_Select and returns false if the
        /// transaction block reports failure. On success, and when bDelLine is true, the rows that
        /// were issued are removed from m_dtTable_Select. The ids of new masters collect in
        /// m_sPrnno as ",id" pieces, for example ",101,102" for two invoices, and m_sPrnno is
        /// emptied on failure.
        /// </summary>
        private bool PrnTaxNO(bool bDelLine = true)
        {
            bool bReturn = false;
            string sKey = "";
            string sTemp = "";
            int iCateKey = -1;
            string sMonth = "";
            string sCardType = "";

            string sSql = string.Empty;
            string sSqlCommon = string.Empty;
            double dQty = 0;
            double dPrice = 0;
            double dSum = 0;
            double dVat = 0;
            double dTot = 0;

            m_dtTable_Select_Back = null;
            // A copy of the selection table taken before anything changes, kept in
            // m_dtTable_Select_Back.
            m_dtTable_Select_Back = m_dtTable_Select.Copy();

            iCateKey = -1;
            sMonth = "";
            sCardType = "";
            // iLastKey stays 0 until the first master is inserted, and the remarks update below is
            // skipped while it is 0.
            int iLastKey = 0;
            int iSeq = 0;

            iLastKey = 0;

            m_sPrnno = string.Empty;

            // The dialog counts one step per selected row and is closed after the transaction,
            // whatever the result.
            MjWpfForms.ProgressDialog pd = new MjWpfForms.ProgressDialog();
            pd.Show(Owner, "계산서파일생성중", dataGrid1_Select.SelectedItems.Count);
            // The invoices and the lines' invoice numbers are written in one transaction: a step that
            // fails rolls back every invoice of this run, and none is left for the caller to take back.
            bReturn = GVar.Db.RunInTransaction(() =>
            {
                foreach (DataRowView rowv in dataGrid1_Select.SelectedItems)
                {
                    pd.Increase();
                    Thread.Sleep(1);

                    // Grouping key: the customer code, plus gcode when it is present, plus the
                    // sale's midx in 거래번호별 mode. Example: code 12 and gcode 3 give "12||3", and
                    // with midx 40 they give "12||3||40".
                    if (rowv.Row["gcode"].ToString() != "")
                    {
                        sTemp = rowv.Row["code"].ToString() + "||" + rowv.Row["gcode"].ToString();
                    }
                    else
                    {
                        sTemp = rowv.Row["code"].ToString();
                    }
                    // 거래번호별: one invoice per sale.
                    if (rdoGrid_Dealnum.IsChecked == true)
                    {
                        sTemp += "||" + rowv.Row["midx"].ToString();
                    }
                
                    // These parse calls throw on empty or non-numeric cells rather than skipping
                    // the row. The deal month string built here is one of the grouping values.
                    int iCate = int.Parse(rowv.Row["code"].ToString());
                    DateTime dDealdate = DateTime.Parse(rowv.Row["dealdate"].ToString());
                    string sZMonth = dDealdate.ToString("yyyyMM");
                    string sCardDesc = rowv.Row["tax_name"].ToString();
                    string sHap_ZTax = rowv.Row["tax_yn"].ToString();

                    dQty = double.Parse(rowv.Row["qty"].ToString());
                    dPrice = double.Parse(rowv.Row["price"].ToString());
                    dSum = double.Parse(rowv.Row["sup_amt"].ToString());
                    dVat = double.Parse(rowv.Row["vat"].ToString());
                    dTot = double.Parse(rowv.Row["tot_amt"].ToString());

                    // A new master starts when the key, customer code, deal month or tax name
                    // differs from the previous row. Only neighbouring rows are compared, so two
                    // rows with the same values that are separated by another group's row produce
                    // two invoices. Example: three rows for customer 12 in one month with the same
                    // tax name share one master with seq 1, 2 and 3, and a fourth row from the
                    // next month starts a new master at seq 1.
                    if (sTemp != sKey || iCate != iCateKey || sZMonth != sMonth || sCardDesc != sCardType)
                    {
                        sKey = sTemp;
                        iCateKey = iCate;
                        sMonth = sZMonth;
                        sCardType = sCardDesc;

                        iSeq = 0;

                        // SetStartSerial runs for every new master in auto mode; in manual mode it
                        // runs whenever the customer code is not -1.
                        if (!(bool)chkAutoSn.IsChecked)
                        {
                            if (iCateKey != -1)
                            {
                                SetStartSerial();
                            }
                        }
                        else
                        {
                            SetStartSerial();
                        }

                        long lTaxSn;
                        long lBookNo;
                        long lIsueNo;
                        // All three numbers must parse as integers, or the block returns false.
                        // Example: "15", "3" and "7" are written as taxsn 15, bookno1 3 and
                        // bookno2 7.
                        if (!long.TryParse(txtTaxSn.Text, out lTaxSn)
                            || !long.TryParse(txtBookNo.Text, out lBookNo)
                            || !long.TryParse(txtIsueNo.Text, out lIsueNo))
                        {
                            return false;
                        }

                        // The column order must match the values appended below: ocode, the three
                        // numbers, immd_yn 0, tax_type from tax_yn, ccode, the write date, NOW(),
                        // blank 0, the escaped remarks, the receive and card flags, three empty
                        // e-tax fields, then the creation time and the login user twice.
                        sSql = "INSERT INTO sale_tax_m ( ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate, ";
                        sSql += "issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason, ";
                        sSql += "data_created, data_creator,data_updater) VALUES (";
                        sSql += m_sOcode;
                        sSql += ", " + lTaxSn;
                        sSql += ", " + lBookNo;
                        sSql += ", " + lIsueNo;
                        sSql += ", " + 0;
                        sSql += ", " + sHap_ZTax;
                        sSql += ", " + iCateKey;
                        // Write date: the fixed m_dWritedate when m_bWritedate_yn is set.
                        // Otherwise it is today for a sale in the current month, or the last day
                        // of the sale's month for an earlier month.
                        if (m_bWritedate_yn)
                        {
                            sSql += ", '" + m_dWritedate.ToString("yyyy-MM-dd") + "'";
                        }
                        else
                        {
                            if (DateTime.Today.ToString("yyyyMM") == DateTime.Parse(rowv.Row["dealdate"].ToString()).ToString("yyyyMM"))
                            {
                                sSql += ", '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
                            }
                            else
                            {
                                sSql += ", '" + DateTimeUtil.LastDayOfMonthToString(DateTime.Parse(rowv.Row["dealdate"].ToString())) + "'";
                            }
                        
                        }
                        sSql += ", NOW()";
                        sSql += ", " + 0;
                        sSql += ", '" + EscapeSql(rowv.Row["remarks"].ToString()) + "'";
                        sSql += ", " + m_iRecveid_yn;
                        sSql += ", " + m_iCard_yn;
                        sSql += ", ''";
                        sSql += ", ''";
                        sSql += ", ''";
                        sSql += ", NOW()";
                        sSql += ", " + GVar.LoginUser.UserCode;
                        sSql += ", " + GVar.LoginUser.UserCode;
                        sSql += " )";

                        // An insert that affects no row makes the block return false.
                        if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
                        {
                            return false;
                        }

                        // The id of the master just inserted; it becomes midx for the detail rows
                        // and is passed to SalePrn_Check_New.
                        iLastKey = m_dbObject.GetLastID();

                        m_sPrnno += string.Format(",{0}", iLastKey);

                        bReturn = true;
                    }
                    else if (iLastKey != 0 && rowv.Row["remarks"].ToString() != "")
                    {
                        sSql = string.Empty;
                        sSql = "update sale_tax_m set";
                        sSql += " remarks = '" + EscapeSql(rowv.Row["remarks"].ToString()) + "'";
                        sSql += " where ";
                        sSql += " midx = " + iLastKey;
                        GVar.Db.ExecuteNonQuery(sSql);
                    }

                    // seq restarts at 0 with each master, so detail lines are numbered 1, 2, 3
                    // within each invoice.
                    iSeq++;

                    sSql = string.Empty;

                    sSql = "INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, ";
                    sSql += "qty, price, sup_amt, vat, remarks, ";
                    sSql += "data_created, data_creator,data_updater) VALUES (";
                    sSql += " " + iLastKey;
                    sSql += ", " + iSeq;

                    // Detail date: the fixed m_dDealdate when m_bDealdate_yn is set. In summed
                    // printing (m_bPrnSum) it follows the same today-or-month-end rule as the
                    // write date; otherwise it is the row's own deal date.
                    if (m_bDealdate_yn)
                    {
                        sSql += ", '" + m_dDealdate.ToString("yyyy-MM-dd") + "'";
                    }
                    else
                    {
                        if (m_bPrnSum)
                        {
                            if (DateTime.Today.ToString("yyyyMM") == DateTime.Parse(rowv.Row["dealdate"].ToString()).ToString("yyyyMM"))
                            {
                                sSql += ", '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
                            }
                            else
                            {
                                sSql += ", '" + DateTimeUtil.LastDayOfMonthToString(DateTime.Parse(rowv.Row["dealdate"].ToString())) + "'";
                            }
                        }
                        else
                        {
                            sSql += ", '" + DateTime.Parse(rowv.Row["dealdate"].ToString()).ToString("yyyy-MM-dd") + "'";
                        }
                    }

                    sSql += ", '" + EscapeSql(rowv.Row["pname"].ToString()) + "'";
                    sSql += ", '" + EscapeSql(rowv.Row["pnorm"].ToString()) + "'";
                    sSql += ", '" + EscapeSql(rowv.Row["unit"].ToString()) + "'";
                    sSql += ", " + dQty;
                    sSql += ", " + dPrice;
                    sSql += ", " + dSum;
                    sSql += ", " + dVat;
                    // In project view the const_name column goes into remarks in place of
                    // remarks_det.
                    if (m_bProjectView)
                    {
                        sSql += ", '" + EscapeSql(rowv.Row["const_name"].ToString()) + "'";
                    }
                    else
                    {
                        sSql += ", '" + EscapeSql(rowv.Row["remarks_det"].ToString()) + "'";
                    }
                    sSql += ", NOW()";
                    sSql += ", " + GVar.LoginUser.UserCode;
                    sSql += ", " + GVar.LoginUser.UserCode;
                    sSql += " )";

                    if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
                    {
                        return false;
                    }

                    bReturn = true;

                    // A failed stamp ends the loop with false. Only rows that were fully stamped
                    // add their mkey to sSqlCommon, which later drives their removal from the grid
                    // table.
                    if (!SalePrn_Check_New(rowv, iLastKey))
                    {
                        bReturn = false;
                        break;
                    }

                    sSqlCommon += string.Format(",{0}", rowv.Row["mkey"].ToString());

                    bReturn = true;
                }
                return bReturn;
            });

            pd.Close();

            if (!bReturn)
            {
                m_sPrnno = string.Empty;
                return false;
            }

            if (bDelLine && sSqlCommon != string.Empty)
            {
                // sSqlCommon begins with a comma, so its first character is dropped before
                // splitting; for example ",5,8" yields keys 5 and 8.
                string[] sTemps = sSqlCommon.Substring(1).Split(',');
                pd = new MjWpfForms.ProgressDialog();
                pd.Show(Owner, "발행된내역 그리드 제거 중..", double.Parse(sTemps.Length.ToString()));
                for (int i = 0; i < sTemps.Length; i++)
                {
                    pd.Increase();
                    GVar.Db.DataRowDelete(m_dtTable_Select, sTemps[i]);
                }

                pd.Close();
            }

            return bReturn;
        }

        /// <summary>
        /// Writes the new master id into sale_d.taxno for the sale lines that the given row stands
        /// for, choosing how to match them by grid mode, then sends a data-changed message. It
        /// returns false when the update changes no line.
        /// </summary>
        private bool SalePrn_Check_New(DataRowView _rowv, int _iNewCode)
        {
            bool bReturn = false;
            string sSql = string.Empty;
            string sWhere = string.Empty;

            // Shared filter for the summed and per-product modes: only lines without a taxno,
            // limited either to the single sale m_SaleMastUpdateNo or to dtpDate's range and the
            // chosen office.
            sWhere = "";
            sWhere = " where";
            sWhere += " b.taxno is null ";

            if (m_SaleMastUpdateNo != -1)
            {
                sWhere += " and a.midx = " + m_SaleMastUpdateNo;
            }
            else
            {
                // The dates are taken from dtpDate's Text1 and Text2 as they are and wrapped in #
                // delimiters.
                sWhere += string.Format(" and a.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);

                if (cmbOffice.SelectedValue != null)
                {
                    sWhere += string.Format(" AND a.ocode = {0}", cmbOffice.SelectedValue);
                }
            }

            // Summed mode stamps every matching untaxed line of the customer and tax type at once,
            // so one summed grid row covers many sale lines.
            if (rdoGrid_Sum.IsChecked == true)
            {
                sSql = "";
                sSql = " update sale_m as a ";
                sSql += " inner join sale_d as b on a.midx = b.midx set ";
                sSql += " b.taxno = " + _iNewCode;
                sSql += sWhere;
                sSql += " and a.ccode = " + int.Parse(_rowv.Row["code"].ToString());
                sSql += " and b.tax_type = " + int.Parse(_rowv.Row["tax_yn"].ToString());

                if (m_bProjectView)
                {
                    sSql += " and b.gcode = " + int.Parse(_rowv.Row["gcode"].ToString());
                }
            }

            // Detail mode targets exactly one line by midx and seq; the shared filter, including
            // the taxno is null check, is not added here.
            if (rdoGrid_Detail.IsChecked == true)
            {
                sSql = "";
                sSql = " update sale_m as a ";
                sSql += " inner join sale_d as b on a.midx = b.midx set ";
                sSql += " b.taxno = " + _iNewCode;
                sSql += " where";
                sSql += "     b.midx = " + int.Parse(_rowv.Row["midx"].ToString());
                sSql += " and b.seq = " + int.Parse(_rowv.Row["seq"].ToString());

                if (m_bProjectView)
                {
                    sSql += " and b.gcode = " + int.Parse(_rowv.Row["gcode"].ToString());
                }
            }

            // Per-product mode also requires the same product name (from pname_real), spec and
            // unit price.
            if (rdoGrid_Product.IsChecked == true)
            {
                sSql = "";
                sSql = " update sale_m as a ";
                sSql += " inner join sale_d as b on a.midx = b.midx set ";
                sSql += " b.taxno = " + _iNewCode;
                sSql += sWhere;
                sSql += " and a.ccode = " + int.Parse(_rowv.Row["code"].ToString());
                sSql += " and b.tax_type = " + int.Parse(_rowv.Row["tax_yn"].ToString());
                sSql += " and b.pname = '" + EscapeSql(_rowv.Row["pname_real"].ToString()) + "'";
                sSql += " and b.pnorm = '" + EscapeSql(_rowv.Row["pnorm"].ToString()) + "'";
                sSql += " and b.price = " + double.Parse(_rowv.Row["price"].ToString());

                if (m_bProjectView)
                {
                    sSql += " and b.gcode = " + int.Parse(_rowv.Row["gcode"].ToString());
                }
            }

            // The deal-number mode builds the same single-line statement as detail mode.
            if (rdoGrid_Dealnum.IsChecked == true)
            {
                sSql = "";
                sSql = " update sale_m as a ";
                sSql += " inner join sale_d as b on a.midx = b.midx set ";
                sSql += " b.taxno = " + _iNewCode;
                sSql += " where";
                sSql += "     b.midx = " + int.Parse(_rowv.Row["midx"].ToString());
                sSql += " and b.seq = " + int.Parse(_rowv.Row["seq"].ToString());

                if (m_bProjectView)
                {
                    sSql += " and b.gcode = " + int.Parse(_rowv.Row["gcode"].ToString());
                }
            }

            // Zero affected lines counts as failure, which makes PrnTaxNO stop and report false.
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            bReturn = true;

            SendDataChangedMsg();

            return bReturn;
        }

        /// <summary>
        /// Sets taxno on one sale_d line chosen by midx and seq, then sends a data-changed message.
        /// When _bDelLine is true it also removes from m_dtTable, by mkey, every row with that midx
        /// and seq. It returns false without touching the table when no line was updated.
        /// </summary>
        private bool SalePrn_Check(int _iMidx, int _iSeq, int _iNewCode, bool _bDelLine)
        {
            bool bReturn = false;
            string sSql = string.Empty;
            sSql = " update sale_d set";
            sSql += " taxno = " + _iNewCode;
            sSql += " where ";
            sSql += " midx = " + _iMidx;
            sSql += " and seq = " + _iSeq;

            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }
            bReturn = true;

            SendDataChangedMsg();

            // midx and seq are compared as strings, so the value 40 matches a cell reading "40".
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow m_rowView = m_dtTable.Rows[i];
                if (m_rowView["midx"].ToString() == _iMidx.ToString() && m_rowView["seq"].ToString() == _iSeq.ToString())
                {
                    if (_bDelLine)
                    {
                        GVar.Db.DataRowDelete(m_dtTable, m_rowView["mkey"]);
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Gets a uuid from the database, keeps it in m_uuid, and inserts one sale_tax_dumy row for
        /// each selected row of dataGrid1 in a single multi-row INSERT. It returns whether any row
        /// was written.
        /// </summary>
        private bool PrnSelect()
        {
            string sSql = string.Empty;
            string sUuid = string.Empty;
            bool bRet = false;

            double iIdx = 0;

            sSql = " select uuid() as uuid ";
            DataTable dTable2 = GVar.Db.GetDataTable(sSql, true, false);
            DataRow rowv = dTable2.Rows[0];
            sUuid = rowv["uuid"].ToString();
            m_uuid = sUuid;

            sSql = string.Empty;
            sSql = "INSERT INTO sale_tax_dumy ( uuid, midx, seq ) VALUES ";
            foreach (DataRowView rowv2 in dataGrid1.SelectedItems)
            {
                iIdx += 1;

                // Only the last tuple is written without a trailing comma. Example: the selected
                // lines (40,1) and (40,2) give VALUES (uuid, 40, 1), (uuid, 40, 2).
                if (iIdx == dataGrid1.SelectedItems.Count)
                {
                    sSql += " ('" + sUuid + "' ";
                    sSql += ", " + rowv2.Row["midx"].ToString();
                    sSql += ", " + rowv2.Row["seq"].ToString();
                    sSql += " )";
                }
                else
                {
                    sSql += " ('" + sUuid + "' ";
                    sSql += ", " + rowv2.Row["midx"].ToString();
                    sSql += ", " + rowv2.Row["seq"].ToString();
                    sSql += " ),";
                }
            }

            // 구분인경우에는 [선택은 구분된별로 나열되니깐 우선 턉에 넣어준다.]

            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                bRet = false;
            }
            else
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Deletes the sale_tax_dumy rows that PrnSelect wrote for m_uuid. m_uuid is cleared only
        /// when at least one row was deleted; otherwise a message is shown and the uuid is kept.
        /// </summary>
        private void Delete_Uuid()
        {
            string sSql = string.Empty;
            sSql = string.Empty;
            sSql = " delete from sale_tax_dumy where uuid = ";
            sSql += " '" + m_uuid + "' ";

            if (GVar.Db.ExecuteNonQuery(sSql) <= 0)
            {
                MessageBox.Show("UUID삭제시 오류가 발생하였습니다", "확인");
                return;
            }
            else
            {
                m_uuid = string.Empty;
            }
        }

        /// <summary>
        /// Maps the checked VAT option to m_vattype 1, 2 or 3 and stores all three flags, so
        /// exactly one of them is "True". With no option checked nothing changes.
        /// </summary>
        private void SetCfgForm_VatType()
        {
            if (rdoVatType_Empty.IsChecked == true)
            {
                m_vattype = 1;
                m_cfgForm.SetValue("rdoVatType_Empty", "True");
                m_cfgForm.SetValue("rdoVatType_In", "False");
                m_cfgForm.SetValue("rdoVatType_Out", "False");
                return;
            }

            if (rdoVatType_In.IsChecked == true)
            {
                m_vattype = 2;
                m_cfgForm.SetValue("rdoVatType_Empty", "False");
                m_cfgForm.SetValue("rdoVatType_In", "True");
                m_cfgForm.SetValue("rdoVatType_Out", "False");
                return;
            }

            if (rdoVatType_Out.IsChecked == true)
            {
                m_vattype = 3;
                m_cfgForm.SetValue("rdoVatType_Empty", "False");
                m_cfgForm.SetValue("rdoVatType_In", "False");
                m_cfgForm.SetValue("rdoVatType_Out", "True");
                return;
            }
        }

        /// <summary>
        /// The choice is saved before the user is asked, so it stays even if the answer is No. The
        /// recalculation prompt appears only when m_dtTable_Select has rows, and ReCalcVat runs
        /// under a wait cursor.
        /// </summary>
        private void rdoVatType_Empty_Click(object sender, RoutedEventArgs e)
        {
            SetCfgForm_VatType();

            if (m_dtTable_Select == null)
            {
                return;
            }

            if (m_dtTable_Select.Rows.Count == 0)
            {
                return;
            }

            if (MessageBox.Show("출력된 자료들의 부가세를 [전표대로 재계산]으로 다시 계산하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Cursor = Cursors.Wait;
                ReCalcVat();
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same flow as the option above, with the VAT-included wording in the prompt.
        /// </summary>
        private void rdoVatType_In_Click(object sender, RoutedEventArgs e)
        {
            SetCfgForm_VatType();

            if (m_dtTable_Select == null)
            {
                return;
            }

            if (m_dtTable_Select.Rows.Count == 0)
            {
                return;
            }

            if (MessageBox.Show("출력된 자료들의 부가세를 [포함으로 재계산]으로 다시 계산하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Cursor = Cursors.Wait;
                ReCalcVat();
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same flow again, with the separate-VAT wording in the prompt.
        /// </summary>
        private void rdoVatType_Out_Click(object sender, RoutedEventArgs e)
        {
            SetCfgForm_VatType();

            if (m_dtTable_Select == null)
            {
                return;
            }

            if (m_dtTable_Select.Rows.Count == 0)
            {
                return;
            }

            if (MessageBox.Show("출력된 자료들의 부가세를 [별도로 재계산]으로 다시 계산하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Cursor = Cursors.Wait;
                ReCalcVat();
                Cursor = Cursors.Arrow;
            }
        }
    }
}
