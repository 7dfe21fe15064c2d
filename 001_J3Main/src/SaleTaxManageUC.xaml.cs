/*
 * Builds, checks and sends electronic tax invoices for sales records, and runs the screen's query
 * button. ETax_Validate checks the supplier row, the print-number count and the dates, then calls
 * ETax_Validate_Cust once per run of equal customer codes. ETax_Validate_Cust may open a contact
 * dialog that fills m_sEtaxMast, m_sEtaxDet and their flags, and GetEtaxSql reads those flags to
 * put the chosen contacts into the query, so validation has to run before that query is built.
 * GetEtaxTable reshapes the joined master/detail rows into the issuing schema. ETax_Send and
 * ETaxChange_Send pass that table to ModETax_OpenNet.OPNET_PubLargeEbill_Case and then update or
 * negate the stored record.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using J3Main.BaseClasses;
using MjLib;
using MjWpfControls;
using Newtonsoft.Json;
using OpenNETCF.Desktop.Communication;
using System;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace J3Main
{
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        #region ::::: 메소드 ::::

        #region === 전자계산서 관련 ===
        #region + GetEtaxTable(전자계산서 테이블)
        /// <summary>
        /// Turns joined master/detail rows for one sale into the issuing table in two passes. The
        /// first pass adds one row per input row, capped at four when m_bchkEtaxType is set, and
        /// fills the master, party and change columns. The second pass writes the item columns into
        /// those rows. When capped, items from the fourth onward are merged into the fourth output
        /// row.
        /// </summary>
        private DataTable GetEtaxTable(DataTable _mDtTable)
        {
            string sQry = string.Empty;
            int iCnt = 0;
            string sTmpD_dealdate = string.Empty;
            string sTmpD_pname = string.Empty;
            string sTmpD_pnorm = string.Empty;
            string sTmpD_unit = string.Empty;
            string sTmpD_qty = string.Empty;
            string sTmpD_price = string.Empty;
            string sTmpD_sup_amt = string.Empty;
            string sTmpD_vat = string.Empty;
            string sTmpD_remarks = string.Empty;

            string total_sup_amt = string.Empty;
            string total_vat = string.Empty;


            DataTable dt = null;

            // 세금계산서 테이블의 스킴와 같은 빈테이블
            sQry = ModETax_OpenNet.Get_EtaxSql();
            if (dt != null) { dt.Dispose(); }
            dt = GVar.Db.GetDataTable(sQry, true, false);
            // The schema query has to return at least one row; removing it leaves an empty table
            // with the invoice columns for NewRow to use.
            dt.Rows.RemoveAt(0);

            iCnt = _mDtTable.Rows.Count;
            // With the capped form, for example, 7 input rows give 4 output rows and 2 input rows
            // give 2.
            if (m_bchkEtaxType)
            {
                if (iCnt < 4)
                {
                    iCnt = _mDtTable.Rows.Count;
                }
                else
                {
                    iCnt = 4;
                }
            }

            // Totals are taken over every input row, not only the capped ones, and the same totals
            // are written into each output row.
            total_sup_amt = _mDtTable.Compute("sum(sup_amt)", "").ToString();
            total_vat = _mDtTable.Compute("sum(vat)", "").ToString();

            for (int i = 0; i < iCnt; i++)
            {
                DataRow r = _mDtTable.Rows[i];

                DataRow NewRow = dt.NewRow();
                
                NewRow["midx"] = r["midx"].ToString();
                NewRow["pubcode"] = ""; // n_m 에 해당하지만 오픈넷에서는 불필요하므로 "" 처리
                NewRow["writedate"] = Convert.ToDateTime(r["writedate"].ToString()).ToString("yyyyMMdd");

                // On a change issue with reason "01" or "05", the tax type comes from
                // m_sOriginTaxtype instead of the row. tax_type keeps the code from
                // GetTaxTypeCode, and tax_type_real keeps the raw value it came from.
                if (m_bTaxKindChange == true)
                {
                    if (m_sTaxCngReason == "01" || m_sTaxCngReason == "05")
                    {
                        NewRow["tax_type"] = ModETax_OpenNet.GetTaxTypeCode(m_sOriginTaxtype, m_bTaxKindChange);
                        NewRow["tax_type_real"] = m_sOriginTaxtype;     // temporary value to trace tax type code ex) b,n
                    }
                    else
                    {
                        NewRow["tax_type"] = ModETax_OpenNet.GetTaxTypeCode(r["tax_type"].ToString(), m_bTaxKindChange);
                        NewRow["tax_type_real"] = r["tax_type"].ToString();     // temporary value to trace tax type code ex) b,n
                    }
                }
                else
                {
                    NewRow["tax_type"] = ModETax_OpenNet.GetTaxTypeCode(r["tax_type"].ToString(), m_bTaxKindChange);
                    NewRow["tax_type_real"] = r["tax_type"].ToString();     // temporary value to trace tax type code ex) b,n
                }
                    
                NewRow["recved_yn"] = r["recved_yn"].ToString();
                NewRow["remarks_m"] = r["remarks_m"].ToString();
                NewRow["sup_amt_sum"] = total_sup_amt;
                NewRow["vat_sum"] = total_vat;
                // The code is the sale's midx plus a flag letter, so midx 123 with SMS checked
                // gives "123T" and without it gives "123F".
                if (m_bchkSMS == true)
                {
                    NewRow["apptaxcode"] = r["midx"].ToString() + "T";
                }
                else
                {
                    NewRow["apptaxcode"] = r["midx"].ToString() + "F";
                }
                // 하이픈('-') 지운 상태로 전송
                NewRow["o_comp_sn"] = r["o_comp_sn"].ToString().Replace("-", "");
                NewRow["o_sub_comp_sn"] = r["o_sub_comp_sn"].ToString();
                NewRow["o_ceo_name"] = r["o_ceo_name"].ToString();
                NewRow["o_comp_name"] = r["o_comp_name"].ToString();
                NewRow["o_biz_status"] = r["o_biz_status"].ToString();
                NewRow["o_biz_item"] = r["o_biz_item"].ToString();
                NewRow["o_addr"] = r["o_addr"].ToString();
                NewRow["o_tax_charge_name"] = r["o_tax_charge_name"].ToString();
                // 하이픈('-') 지운 상태로 전송
                NewRow["o_tax_charge_hpno"] = r["o_tax_charge_hpno"].ToString().Replace("-", "");
                NewRow["o_tax_charge_email"] = r["o_tax_charge_email"].ToString();
                // 하이픈('-') 지운 상태로 전송
                NewRow["c_comp_sn"] = r["c_comp_sn"].ToString().Replace("-", "");
                NewRow["c_sub_comp"] = r["c_sub_comp"].ToString();
                NewRow["c_ceo_name"] = r["c_ceo_name"].ToString();
                NewRow["c_comp_name"] = r["c_comp_name"].ToString();
                NewRow["c_biz_status"] = r["c_biz_status"].ToString();
                NewRow["c_biz_item"] = r["c_biz_item"].ToString();
                NewRow["c_addr"] = r["c_addr"].ToString();
                NewRow["c_tax_charge_name"] = r["c_tax_charge_name"].ToString();
                // 하이픈('-') 지운 상태로 전송
                NewRow["c_tax_charge_hpno"] = r["c_tax_charge_hpno"].ToString().Replace("-", "");
                NewRow["c_tax_charge_email"] = r["c_tax_charge_email"].ToString();
                NewRow["c_tax_charge_name2"] = r["c_tax_charge_name2"].ToString();
                // 하이픈('-') 지운 상태로 전송
                NewRow["c_tax_charge_hpno2"] = r["c_tax_charge_hpno2"].ToString().Replace("-", "");
                NewRow["c_tax_charge_email2"] = r["c_tax_charge_email2"].ToString();
                // 수정사유
                if (m_bTaxKindChange == true)
                {
                    NewRow["changereason"] = m_sTaxCngReason;
                    NewRow["changebilldate"] = m_sTaxCngDate;
                    NewRow["changebillappv"] = m_sTaxCngAPPV;
                    NewRow["remarks_m"] = r["remarks_m"].ToString();
                }
                else
                {
                    NewRow["changereason"] = "";
                    NewRow["changebilldate"] = "";
                    NewRow["changebillappv"] = "";
                }

                dt.Rows.Add(NewRow);
            }

            // Walks all input rows but writes only into rows the first pass created. Without the
            // cap the indexes match one to one. With the cap, rows 0 to 2 are copied and rows 3
            // onward go into the merged fourth row.
            for (int i = 0; i < _mDtTable.Rows.Count; i++)
            {
                DataRow r = _mDtTable.Rows[i];
                if (m_bchkEtaxType == true)
                {
                    if (i < 3)
                    {
                        DataRow NewRow = dt.Rows[i];

                        NewRow["seq"] = r["seq"].ToString();
                        NewRow["dealdate"] = Convert.ToDateTime(r["dealdate"].ToString()).ToString("yyyyMMdd");
                        NewRow["pname"] = r["pname"].ToString();
                        NewRow["pnorm"] = r["pnorm"].ToString();
                        NewRow["unit"] = r["unit"].ToString();
                        NewRow["qty"] = r["qty"].ToString();
                        NewRow["price"] = r["price"].ToString();
                        NewRow["sup_amt"] = r["sup_amt"].ToString();
                        NewRow["vat"] = r["vat"].ToString();
                        NewRow["remarks_d"] = r["remarks_d"].ToString();
                    }
                    else
                    {
                        if (_mDtTable.Rows.Count < 4)
                        {
                            DataRow NewRow = dt.Rows[i];

                            NewRow["seq"] = r["seq"].ToString();
                            NewRow["dealdate"] = Convert.ToDateTime(r["dealdate"].ToString()).ToString("yyyyMMdd");
                            NewRow["pname"] = r["pname"].ToString();
                            NewRow["pnorm"] = r["pnorm"].ToString();
                            NewRow["unit"] = r["unit"].ToString();
                            NewRow["qty"] = r["qty"].ToString();
                            NewRow["price"] = r["price"].ToString();
                            NewRow["sup_amt"] = r["sup_amt"].ToString();
                            NewRow["vat"] = r["vat"].ToString();
                            NewRow["remarks_d"] = r["remarks_d"].ToString();
                        }
                        else
                        {
                            // Row 3 starts the merged line with its own date, name, quantity,
                            // supply amount and tax. Each later row adds its quantity, supply
                            // amount and tax through double.Parse.
                            if (i == 3)
                            {
                                DateTime dtTmp = Convert.ToDateTime(r["dealdate"].ToString());
                                sTmpD_dealdate = dtTmp.ToString("yyyyMMdd");
                                sTmpD_pname = r["pname"].ToString();
                                sTmpD_pnorm = "";
                                sTmpD_unit = "";
                                sTmpD_qty = r["qty"].ToString();
                                sTmpD_price = "0";
                                sTmpD_sup_amt = r["sup_amt"].ToString();
                                sTmpD_vat = r["vat"].ToString();
                                sTmpD_remarks = "";
                            }
                            else
                            {
                                sTmpD_qty = (double.Parse(sTmpD_qty) + double.Parse(r["qty"].ToString())).ToString();
                                sTmpD_sup_amt = (double.Parse(sTmpD_sup_amt) + double.Parse(r["sup_amt"].ToString())).ToString();
                                sTmpD_vat = (double.Parse(sTmpD_vat) + double.Parse(r["vat"].ToString())).ToString();
                            }

                            // The merged values are written into output row 3 only when the last
                            // input row is reached. For example, 6 input rows merge rows 3, 4 and
                            // 5 into seq "4", named after row 3's product with "외 2건" appended,
                            // with price "0" and blank spec, unit and remarks.
                            if (i == _mDtTable.Rows.Count - 1)
                            {
                                DataRow NewRow = dt.Rows[3];

                                NewRow["seq"] = "4";
                                NewRow["dealdate"] = sTmpD_dealdate;
                                // With exactly 4 input rows nothing is merged, so the name has no
                                // count suffix.
                                if (_mDtTable.Rows.Count - 4 == 0)
                                {
                                    NewRow["pname"] = sTmpD_pname;
                                }
                                else
                                {
                                    NewRow["pname"] = sTmpD_pname + "외 " + (_mDtTable.Rows.Count - 4).ToString() + "건";
                                }
                                NewRow["pnorm"] = sTmpD_pnorm;
                                NewRow["unit"] = sTmpD_unit;
                                NewRow["qty"] = sTmpD_qty;
                                NewRow["price"] = sTmpD_price;
                                NewRow["sup_amt"] = sTmpD_sup_amt;
                                NewRow["vat"] = sTmpD_vat;
                                NewRow["remarks_d"] = sTmpD_remarks;
                            }
                        }
                    }
                }
                else
                {
                    DataRow NewRow = dt.Rows[i];

                    NewRow["seq"] = r["seq"].ToString();
                    NewRow["dealdate"] = Convert.ToDateTime(r["dealdate"].ToString()).ToString("yyyyMMdd");
                    NewRow["pname"] = r["pname"].ToString();
                    NewRow["pnorm"] = r["pnorm"].ToString();
                    NewRow["unit"] = r["unit"].ToString();
                    NewRow["qty"] = r["qty"].ToString();
                    NewRow["price"] = r["price"].ToString();
                    NewRow["sup_amt"] = r["sup_amt"].ToString();
                    NewRow["vat"] = r["vat"].ToString();
                    NewRow["remarks_d"] = r["remarks_d"].ToString();
                }
            }
            return dt;
        }
        #endregion

        #region + ETaxChange_Send(전자계산서 수정 발행)
        // 매출정보를 기준(midx)으로 하나의 세금계산서 정보를 발행하는 함수
        private bool ETaxChange_Send(DataTable _mDtTable)
        {
            // 오픈넷 전자계산서 발행 프로시저 (국세청 신고형)
            if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(_mDtTable, Owner) == false)
            {
                // A false from the issuing call stops here, before anything else is done to the
                // original invoice.
                return false;
            }

            // 원본 세금계산서 음수 처리
            if (SaveAutoMinusTax(_mDtTable) == false)
            {
                // This runs only after the issue call has returned true, so a false here comes
                // after the change invoice has already been issued.
                return false;
            }

            return true;
        }
        #endregion
        #region - ETax_Send(전자계산서 발행)
        // 매출정보를 기준(midx)으로 하나의 세금계산서 정보를 발행하는 함수
        // 발행번호 및 국세청 승인번호 또는 전송번호 업데이트
        private bool ETax_Send(DataTable _mDtTable)
        {
            // 오픈넷 전자계산서 발행 프로시저 (국세청 신고형)
            if (ModETax_OpenNet.OPNET_PubLargeEbill_Case(_mDtTable, Owner) == false)
            {
                return false;
            }

            // 발행번호, 국세청승인번호, 전송번호, 수정발행사유 업데이트
            string sQry = string.Empty;
            // Only the first row is read, and the update targets that row's midx with the pubcode,
            // sappvno and changereason found in the same table after the issue call.
            DataRow r = _mDtTable.Rows[0];

            sQry = " update sale_tax_m set ";
            sQry += " etax_appv_no = '" + EscapeSql(r["pubcode"].ToString()) + "'";
            sQry += " , etax_srvc_no = '" + EscapeSql(r["sappvno"].ToString()) + "'";
            sQry += " , cng_reason = '" + EscapeSql(r["changereason"].ToString()) + "'";
            sQry += " where ";
            sQry += " midx = " + r["midx"];

            // A count of zero or less means no sale_tax_m row matched, and that is reported as a
            // failure even though issuing succeeded.
            if (GVar.Db.ExecuteNonQuery(sQry) <= 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region + EscapeSql(SQL 문자열 처리)
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b. Null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        #endregion

        #region + GetEtaxSql(전자계산서 SQL)
        // 전자계산서 쿼리
        private string GetEtaxSql()
        {
            string sQry = string.Empty;

            sQry = " select ";

            // ===== 데이터 마스터
            sQry += " m.midx, m.writedate, ";
            // Left-pads the tax type with zeros to two characters, so a stored 1 comes out as
            // "01".
            sQry += " string(2-len(m.tax_type),'0') & clng(m.tax_type) AS tax_type, ";
            // A stored -1 (true) maps to 1 and anything else to 0, then it is padded the same way,
            // giving "01" or "00".
            sQry += " string(2-len(IIF(m.recved_yn = -1, 1, 0)),'0') & clng(IIF(m.recved_yn = -1, 1, 0)) AS recved_yn, ";
            sQry += " m.remarks as remarks_m, ";

            // ===== 공급자(자신) 정보
            sQry += " o.comp_sn as o_comp_sn, ";
            sQry += " o.sub_comp_sn as o_sub_comp_sn, ";
            sQry += " o.ceo_name as o_ceo_name, o.comp_name as o_comp_name, ";
            sQry += " o.biz_status as o_biz_status, o.biz_item as o_biz_item, ";
            // Main and detail address parts are joined with one space.
            sQry += " concat(o.addr_m,' ',o.addr_d) as o_addr, ";
            sQry += " o.tax_charge_name as o_tax_charge_name, ";
            sQry += " o.tax_charge_hpno as o_tax_charge_hpno, ";
            sQry += " o.tax_charge_email as o_tax_charge_email, ";

            // ===== 공급받는자(거래처) 정보
            sQry += " c.comp_sn as c_comp_sn, ";
            sQry += " c.sub_comp_sn as c_sub_comp, ";
            sQry += " c.ceo_name as c_ceo_name, c.comp_name as c_comp_name, ";
            sQry += " c.biz_status as c_biz_status, c.biz_item as c_biz_item, ";
            sQry += " concat(c.addr_m,' ',c.addr_d) as c_addr, ";

            // Once the dialog in ETax_Validate_Cust has picked contacts for a single customer,
            // those values are put into the query as escaped literals. Otherwise both contact sets
            // come from the customers table.
            if (m_bSelectEtax == true)
            {
                if (m_bSelectEtaxMast == true)
                {
                    sQry += "'" + EscapeSql(m_sEtaxMast[0]) + "' as c_tax_charge_name, '" + EscapeSql(m_sEtaxMast[1]) + "' as c_tax_charge_hpno, '" + EscapeSql(m_sEtaxMast[2]) + "' as c_tax_charge_email, ";
                }
                else
                {
                    sQry += " c.tax_charge_name as c_tax_charge_name, ";
                    sQry += " c.tax_charge_hpno as c_tax_charge_hpno, ";
                    sQry += " c.tax_charge_email as c_tax_charge_email, ";
                }
                if (m_bSelectEtaxDet == true)
                {
                    sQry += "'" + EscapeSql(m_sEtaxDet[0]) + "' as c_tax_charge_name2, '" + EscapeSql(m_sEtaxDet[1]) + "' as c_tax_charge_hpno2, '" + EscapeSql(m_sEtaxDet[2]) + "' as c_tax_charge_email2, ";
                }
                else
                {
                    sQry += " c.tax_charge_name2 as c_tax_charge_name2, ";
                    sQry += " c.tax_charge_hpno2 as c_tax_charge_hpno2, ";
                    sQry += " c.tax_charge_email2 as c_tax_charge_email2, ";
                }
            }
            else
            {
                sQry += " c.tax_charge_name as c_tax_charge_name, ";
                sQry += " c.tax_charge_hpno as c_tax_charge_hpno, ";
                sQry += " c.tax_charge_email as c_tax_charge_email, ";

                sQry += " c.tax_charge_name2 as c_tax_charge_name2, ";
                sQry += " c.tax_charge_hpno2 as c_tax_charge_hpno2, ";
                sQry += " c.tax_charge_email2 as c_tax_charge_email2, ";
            }

            // ===== 데이터 디테일
            sQry += " d.seq, d.dealdate, d.pname, d.pnorm, d.unit, d.qty, d.price, d.sup_amt, d.vat, d.remarks as remarks_d ";

            // Inner joins drop any sale that has no detail rows, or whose customer or office code
            // does not match. The query ends without a filter, so any condition has to be appended
            // to it.
            sQry += " from sale_tax_m as m ";
            sQry += " inner join sale_tax_d as d on m.midx = d.midx ";
            sQry += " inner join customers as c on m.ccode = c.code ";
            sQry += " inner join offices as o on m.ocode = o.code ";
            return sQry;
        }
        #endregion
        #region - ETax_Validate(전자계산서 검사)
        /// <summary>
        /// Checks that are shared by the whole batch, then resets the contact-choice flags and
        /// checks each customer through ETax_Validate_Cust. The first failure stops the run with
        /// false.
        /// </summary>
        private bool ETax_Validate()
        {
            // 공급자는 처음부터 끝까지 하나의 회사(공급자 정보가 변경될 순 없음)
            DataRow r = m_dtTable_From.Rows[0];

            // m_sPrnno is expected to start with a separator that Substring(1) drops. For example,
            // ",12,15,12" splits into three values, Distinct leaves 2, and m_PrnCnt becomes 2.
            string[] sarry = m_sPrnno.Substring(1).Split(',');

            string[] str_distinc = sarry.Distinct().ToArray();

            m_PrnCnt = str_distinc.Length;
            if (str_distinc.Length > 50)
            {
                System.Windows.MessageBox.Show("다중발행은 최대 50건까지만 지원됩니다.", "확인");
                return false;
            }

            // The supplier's business number has to be present and valid before the email and date
            // checks run.
            if (r["comp_sn"].ToString() == "")
            {
                System.Windows.MessageBox.Show("공급자의 사업자 등록번호가 입력되지 않았기 때문에\n\n전자계산서를 발행 할 수 업습니다.\n\n먼저 [기초등록-사업장관리]에서 사업자등록번호를 입력 후 다시 시도바랍니다.", "확인");
                return false;
            }
            else
            {
                if (!MjLib.DataVerify.IsValidSaUpNumb(r["comp_sn"].ToString(), false))
                {
                    System.Windows.MessageBox.Show("공급자의 사업자등록번호(" + r["comp_sn"].ToString() + ")가 올바른 형식이 아니기 때문에\n\n전자계산서를 발행 할 수 없습니다.\n\n먼저 [기초등록-사업장관리]에서 사업자등록번호를 입력 후 다시 시도바랍니다.", "확인");
                    return false;
                }
            }
            if (r["tax_charge_email"].ToString() == "")
            {
                System.Windows.MessageBox.Show("공급자의 이메일정보가 없습니다.", "확인");
                return false;
            }

            // 작성일자에 미래 일자(미래 연월) 입력할 수 없습니다.
            if (m_bWritedate_yn && m_dWritedate > DateTime.Today)
            {
                System.Windows.MessageBox.Show("국세청 신고 전자발행은 부가세법 규정에\n\n의거 발행일자는 미래일자로 할 수 없습니다.", "확인");
                return false;
            }

            // 거래일자에 미래 일자(미래 연월) 입력할 수 없습니다.
            if (m_bDealdate_yn && m_dDealdate > DateTime.Today)
            {
                System.Windows.MessageBox.Show("국세청 신고 전자발행은 부가세법 규정에\n\n의거 거래일자는 미래일자로 할 수 없습니다.", "확인");
                return false;
            }

            var CurCcode = -1;
            var prvCcode = -1;
            // With the config flag on, it counts changes of customer code between consecutive rows
            // and stops at the second change. m_bSelectEtax is true only when every row has one
            // code; no rows gives a count of 0 and therefore false.
            if (bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_메일선택", false.ToString())))
            {
                // 공급받는자의 정보가 변경될 수 있음
                // 1. 고객정보를 선택했을 경우 1명의 고객인지 체크
                int iCcodeRowCnt = 0;
                foreach (DataRowView rowView in GetETaxRows())
                {
                    var Ccode = Int32.Parse(rowView.Row["code"].ToString());
                    if (Ccode != prvCcode)
                    {
                        prvCcode = Ccode;
                        iCcodeRowCnt++;
                        if (iCcodeRowCnt > 1)
                        {
                            break;
                        }
                    }
                }

                if (iCcodeRowCnt == 1)
                {
                    m_bSelectEtax = true;
                }
                else
                {
                    m_bSelectEtax = false;
                }

                // Both contact choices are cleared and the mail fields reset before the
                // per-customer checks, so nothing chosen in an earlier run carries over.
                m_bSelectEtaxMast = false;
                m_bSelectEtaxDet = false;
                InitEtaxMail();
            }
            else
            {
                m_bSelectEtax = false;
                m_bSelectEtaxMast = false;
                m_bSelectEtaxDet = false;
                InitEtaxMail();
            }

            // 매출건(midx) 단위로 세금계산서를 발행하지만
            // 공급받는자는 변경될 수 있으므로
            // 공급받는자별 검사 진행
            prvCcode = -1;
            // A customer is checked again each time its code reappears after a different one. Rows
            // grouped by code are therefore checked once per customer.
            foreach (DataRowView rowView in GetETaxRows())
            {
                CurCcode = Int32.Parse(rowView.Row["code"].ToString());
                if (CurCcode != prvCcode)
                {
                    if (ETax_Validate_Cust(CurCcode) == false)
                    {
                        return false;
                    }
                    prvCcode = CurCcode;
                }
            }
            return true;
        }
        #endregion
        #region = ETax_Validate_Cust(동일매출의 거래처기준 전자계산서 검사)
        /// <summary>
        /// Loads the customer row into m_dtTable_To, disposing the previous table, and validates
        /// the tax ID, CEO name, phone, contact name and email. Missing contact details only ask
        /// for confirmation. When m_bSelectEtax is set, it lets the user pick contacts that
        /// GetEtaxSql will use.
        /// </summary>
        private bool ETax_Validate_Cust(int _iCurCcode)
        {
            string qry = string.Empty;

            string comp_sn = string.Empty;
            string comp_name = string.Empty;
            string c_tax_charge_name = string.Empty;
            string c_tax_charge_hpno = string.Empty;
            string c_tax_charge_email = string.Empty;
            string c_tax_charge_name2 = string.Empty;
            string c_tax_charge_hpno2 = string.Empty;
            string c_tax_charge_email2 = string.Empty;
            string c_ceo_name = string.Empty;

            // 1. 거래처(공급받는자) 정보 읽어오기
            qry = " select * from customers where ";
            qry += " code = " + _iCurCcode;

            if (m_dtTable_To != null) { m_dtTable_To.Dispose(); }
            m_dtTable_To = GVar.Db.GetDataTable(qry, true, false);
            // When no customer matches the code, a message is shown and validation fails.
            if (m_dtTable_To.Rows.Count > 0)
            {
                DataRow r = m_dtTable_To.Rows[0];
                comp_sn = r["comp_sn"].ToString();      // 공급받는자 사업자 번호
                comp_name = r["comp_name"].ToString();  // 공급받는자 상호
                c_tax_charge_name = r["tax_charge_name"].ToString();
                c_tax_charge_hpno = r["tax_charge_hpno"].ToString();
                c_tax_charge_email = r["tax_charge_email"].ToString();
                c_tax_charge_name2 = r["tax_charge_name2"].ToString();
                c_tax_charge_hpno2 = r["tax_charge_hpno2"].ToString();
                c_tax_charge_email2 = r["tax_charge_email2"].ToString();
                c_ceo_name = r["ceo_name"].ToString();
            }
            else
            {
                System.Windows.MessageBox.Show("공급받는자 정보를 구할수 없습니다.", "확인");
                return false;
            }

            if (comp_sn == "")
            {
                System.Windows.MessageBox.Show("공급받는자의 사업자 등록번호가 입력되지 않아\n\n전자계산서를 발행 할 수 업습니다.\n\n거래처명: " + comp_name, "확인");
                return false;
            }
            // Spaces at the ends and hyphens are removed only to pick a check by length. A
            // 10-character value is checked as a business number and a 13-character value as a
            // resident number, and the check receives the value as entered.
            var val_c_comp_sn = comp_sn.Trim().Replace("-", "");
            var bVal_Cp = true;
            switch (val_c_comp_sn.Length)
            {
                case 10: // 사업자번호
                    if (!(MjLib.DataVerify.IsValidSaUpNumb(comp_sn)))
                    {
                        bVal_Cp = false;
                    }
                    break;
                case 13: // 주민등록번호
                    if (!(MjLib.DataVerify.IsValidJuMinNumb(comp_sn)))
                    {
                        bVal_Cp = false;
                    }
                    break;
                // Any other length, such as 9 or 12, fails with the format message.
                default:
                    System.Windows.MessageBox.Show("공급받는자의 사업자등록번호(개인=주민등록번호)(" + comp_sn + ")가 올바른 형식이 아닙니다.\n\n상호: " + comp_name, "확인");
                    bVal_Cp = false;
                    break;
            }
            if (bVal_Cp == false)
            {
                return false;
            }

            if (c_ceo_name == "")
            {
                System.Windows.MessageBox.Show("공급받는자의 대표자명이 입력되지 않아\n\n전자계산서를 발행할 수 없습니다.\n\n", "확인");
                return false;
            }

            // Only when SMS is requested does a missing mobile number need confirmation. The
            // dialog defaults to Yes, and only No stops issuing.
            if (m_bchkSMS == true && c_tax_charge_hpno == "")
            {
                var dlgRes = System.Windows.MessageBox.Show("공급받는자의 휴대폰번호가 입력되지 않았습니다.\n\n" +
                                  "상호: " + comp_name + "\n\n" + "그래도, 발행 하시겠습니까?", "휴대폰번호 확인",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (MessageBoxResult.No == dlgRes)
                {
                    return false;
                }
            }

            // The dialog's choices replace the local contact values for the checks below. They are
            // also stored in m_sEtaxMast and m_sEtaxDet, with their flags set, for GetEtaxSql.
            // Closing without a true result clears both flags, so the customers table values are
            // used.
            if (m_bSelectEtax)
            {
                EtaxMailSelWindow win_popEtaxMailSel = new EtaxMailSelWindow();
                win_popEtaxMailSel.Owner = this.Owner;
                win_popEtaxMailSel.Code = _iCurCcode.ToString();
                var dialogResult = win_popEtaxMailSel.ShowDialog();
                bool bActiveDialog = dialogResult == true;
                if (bActiveDialog)
                {
                    if (win_popEtaxMailSel.R_bMastYn == true)
                    {
                        c_tax_charge_name = win_popEtaxMailSel.R_tax_charge_name;
                        c_tax_charge_hpno = win_popEtaxMailSel.R_tax_charge_hpno;
                        c_tax_charge_email = win_popEtaxMailSel.R_tax_charge_email;

                        m_sEtaxMast[0] = win_popEtaxMailSel.R_tax_charge_name;
                        m_sEtaxMast[1] = win_popEtaxMailSel.R_tax_charge_hpno;
                        m_sEtaxMast[2] = win_popEtaxMailSel.R_tax_charge_email;
                        m_bSelectEtaxMast = true;
                    }
                    else
                    {
                        m_bSelectEtaxMast = false;
                    }
                    if (win_popEtaxMailSel.R_bDetYn == true)
                    {
                        c_tax_charge_name2 = win_popEtaxMailSel.R_tax_charge_name2;
                        c_tax_charge_hpno2 = win_popEtaxMailSel.R_tax_charge_hpno2;
                        c_tax_charge_email2 = win_popEtaxMailSel.R_tax_charge_email2;

                        m_sEtaxDet[0] = win_popEtaxMailSel.R_tax_charge_name2;
                        m_sEtaxDet[1] = win_popEtaxMailSel.R_tax_charge_hpno2;
                        m_sEtaxDet[2] = win_popEtaxMailSel.R_tax_charge_email2;
                        m_bSelectEtaxDet = true;
                    }
                    else
                    {
                        m_bSelectEtaxDet = false;
                    }
                }
                else
                {
                    m_bSelectEtaxMast = false;
                    m_bSelectEtaxDet = false;
                }
            }

            // The name and email checks below use the dialog's values when a contact was picked,
            // and the stored customer values otherwise. Either gap only asks for confirmation.
            if (c_tax_charge_name == "")
            {
                var dlgRes = System.Windows.MessageBox.Show("공급받는자의 담당자명이 입력되지 않았습니다.\n\n" +
                                  "상호: " + comp_name + "\n\n" + "그래도, 발행 하시겠습니까?", "담당자명 확인",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (MessageBoxResult.No == dlgRes)
                {
                    return false;
                }
            }
            
            if (c_tax_charge_email == "")
            {
                var dlgRes = System.Windows.MessageBox.Show("공급받는자의 이메일이 입력되지 않았습니다.\n\n" +
                                  "상호: " + comp_name + "\n\n" + "그래도, 발행 하시겠습니까?", "이메일 확인",
                           MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (MessageBoxResult.No == dlgRes)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
        #endregion

        #region 버튼 클릭 이벤트

        #region 1 > 버튼 - 쿼리
        /// <summary>
        /// Each radio group reloads its own grid. Both branches run if both radios are checked.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            if (rdoRePrn_Take.IsChecked == true)
            {
                // Clears the old source and selection before RefreshSheet_Take reloads the grid,
                // with a wait cursor shown while it runs.
                if (m_dtTable != null) { m_dtTable = null; }
                dataGrid1.ItemsSource = null;
                dataGrid1.SelectedItems.Clear();

                this.Cursor = System.Windows.Input.Cursors.Wait;
                RefreshSheet_Take();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            if (rdoRePrn_Stand.IsChecked == true)
            {
                dataGrid1_Select.ClearGrouping();

                // The sales-remark option is read again from PC config on each query, so a
                // settings change takes effect without reopening the screen.
                m_bchkUseSaleBigo = bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_매출비고표기", false.ToString()));

                if (m_dtTable_Select != null) { m_dtTable_Select = null; }
                dataGrid1_Select.ItemsSource = null;
                dataGrid1_Select.SelectedItems.Clear();

                // 환경설정 체크 선택 제외
                SetCardCommodWhere();

                // Exactly one of the four layout refreshes runs for the checked radio. ReCalcVat
                // then runs on the result, after the filter above has been rebuilt.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                if (rdoGrid_Sum.IsChecked == true)
                {
                    RefreshSheet_Sum_New();
                }
                if (rdoGrid_Detail.IsChecked == true)
                {
                    RefreshSheet_Detail_New();
                }
                if (rdoGrid_Product.IsChecked == true)
                {
                    RefreshSheet_Product_New();
                }
                if (rdoGrid_Dealnum.IsChecked == true)
                {
                    RefreshSheet_Dealnum_New();
                }
                ReCalcVat();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds m_sWhere on every query. It is empty unless chkCardExcept is on. When on, it
        /// excludes each sale (a.midx) that has exactly one receive row, where that row also has a
        /// card_code.
        /// </summary>
        private void SetCardCommodWhere()
        {
            m_sWhere = string.Empty;

            if (m_cfgForm.GetValue("chkCardExcept", bool.FalseString) == true.ToString())
            {
                m_sWhere = "";

                // The text starts with "and", so it is meant to be appended after an existing
                // condition on alias a.
                m_sWhere += " and a.midx not in ( ";
                m_sWhere += " SELECT r_sub3.dealidx FROM (receive AS r_sub3  "; // 매입단가 갯수 row 연결
                m_sWhere += " INNER JOIN ( ";
                m_sWhere += " SELECT r_sub1.dealidx FROM receive AS r_sub1  "; // 실사용 매입단가표
                m_sWhere += " WHERE  ";
                m_sWhere += " 1 = 1  ";

                // With m_key_code at -1, the receive rows are narrowed by the selected office and
                // by the customer code when it parses as an integer. Otherwise they are narrowed
                // to the one deal m_key_code.
                if (m_key_code == -1)
                {
                    if (cmbOffice.SelectedValue != null)
                    {
                        m_sWhere += string.Format(" AND r_sub1.ocode = {0}", cmbOffice.SelectedValue);
                    }
                    int iCcode;
                    if (int.TryParse(fbCustomers.Code, out iCcode))
                    {
                        m_sWhere += string.Format(" and  r_sub1.ccode = {0}", iCcode);
                    }
                }
                else
                {
                    m_sWhere += string.Format(" AND r_sub1.dealidx = {0}", m_key_code);
                }

                m_sWhere += " AND r_sub1.dealidx IS NOT NULL  ";
                m_sWhere += " GROUP BY r_sub1.dealidx  ";
                // For example, a sale with one receive row that carries a card_code is excluded. A
                // sale with two receive rows stays, even if one of them has a card_code.
                m_sWhere += " HAVING COUNT(*) = 1) AS r_sub2 ON r_sub2.dealidx = r_sub3.dealidx) ";
                m_sWhere += " WHERE r_sub3.card_code IS NOT NULL  "; // 매입단가 갯수 row 연결
                m_sWhere += " GROUP BY r_sub3.dealidx)";
            }
        }

        #endregion

        #endregion
    }
}
