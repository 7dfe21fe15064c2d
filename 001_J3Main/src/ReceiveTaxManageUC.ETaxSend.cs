/*
 * Part of a WPF screen class that validates, builds and sends electronic tax invoices from receipt
 * and sales data, and that filters the query grid beforehand. ETax_Validate checks the supplier
 * and the print list, then calls ETax_Validate_Cust once for each run of the same customer code
 * among the selected grid rows. Along the way it sets the contact-selection state (m_bSelectEtax,
 * m_bSelectEtaxMast, m_bSelectEtaxDet, m_sEtaxMast, m_sEtaxDet) that GetEtaxSql reads, so
 * validation has to run before GetEtaxSql for chosen contacts to appear in its columns.
 * GetEtaxTable reshapes detail rows into the send layout, and ETax_Send or ETaxChange_Send hand a
 * table to ModETax_OpenNet and then record the result. The query button rebuilds an exclusion
 * filter before refreshing the grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Common;
using System.Data;

using DevExpress.Data;
using DevExpress.Xpf.Grid;


using J3Main.BaseClasses;
using MjLib;

namespace J3Main {
    /// <summary>
    /// ReceiveTaxManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ReceiveTaxManageUC : MdiChildCommon {

        /// <summary>
        /// 기본적인 표준의 전자계산서의 형태를  Select문으로 select문장으로 작성 하여, 테이블로 rebinding 한다.
        /// </summary>
        /// <param name="_mDtTable"></param>
        /// <returns></returns>
        private DataTable GetEtaxTable(DataTable _mDtTable) {
            // Builds the send table in two passes. The first pass appends one row per source
            // detail row, capped at four when m_bchkEtaxType is set, carrying header, supplier,
            // recipient and grand-total fields. The second pass fills the detail columns of those
            // rows by index, and merges the fourth and later details into the fourth row when the
            // cap applies.
            string sX = string.Empty;
            int i;
            // 상세항품 4건이상 발생시
            int iDetailCnt = 0;
            // 상세품목 4건이 발생시 처리시 병합 가능한 데이터
            string sMerge1 = string.Empty; // 거래일자
            string sMerge2 = string.Empty; // 품목명
            string sMerge3 = string.Empty; // 규격
            string sMerge4 = string.Empty; // 단위
            string sMerge5 = string.Empty; // 수량
            string sMerge6 = string.Empty; // 단가
            string sMerge7 = string.Empty; // 공급가액
            string sMerge8 = string.Empty; // 부가세
            string sMerge9 = string.Empty; // 비고


            // Grand totals as text. They are computed over all source rows and written unchanged
            // into every packed row.
            string sx_sup_sum = string.Empty;
            string sx_vat_sum = string.Empty;

            DataTable dtPack = null;

            sX = ModETax_OpenNet.Get_EtaxSql();
            if (dtPack != null) {
                dtPack.Dispose();
            }
            // Only the column layout of this result matters. Later code addresses rows from index
            // 0, so after the first row is removed the table must be empty for indexes to match
            // the appended rows. An empty query result makes RemoveAt throw.
            dtPack = GVar.Db.GetDataTable(sX, true, false);

            dtPack.Rows.RemoveAt(0);

            // Number of rows to append. Without m_bchkEtaxType it equals the source count; with it
            // the count is capped, so 7 details give 4 rows and 2 details give 2.
            iDetailCnt = _mDtTable.Rows.Count;


            if (m_bchkEtaxType) {
                if (iDetailCnt < 4) {
                    iDetailCnt = _mDtTable.Rows.Count;
                } else {
                    iDetailCnt = 4;
                }
            }

            // The sums include rows that are later merged, so they match the whole source. On an
            // empty source Compute yields DBNull, which becomes an empty string.
            sx_sup_sum = _mDtTable.Compute("sum(sup_amt)", "").ToString();
            sx_vat_sum = _mDtTable.Compute("sum(vat)", "").ToString();

            for (i = 0; i < iDetailCnt; i++) {
                DataRow drSrc = _mDtTable.Rows[i];
                DataRow drNew = dtPack.NewRow();


                drNew["midx"] = drSrc["midx"].ToString();
                drNew["pubcode"] = "";
                // The write date is parsed from its string form and stored as yyyyMMdd text, so an
                // unparsable value throws here.
                drNew["writedate"] = Convert.ToDateTime(drSrc["writedate"].ToString()).ToString("yyyyMMdd");
                // For a tax-kind change with reason 01 or 05, the tax type comes from
                // m_sOriginTaxtype instead of the row. In every case tax_type_real keeps the
                // unconverted code and tax_type gets the value returned by GetTaxTypeCode.
                if (m_bTaxKindChange) {
                    if (m_sTaxCngReason == "01" || m_sTaxCngReason == "05") {
                        drNew["tax_type"] = ModETax_OpenNet.GetTaxTypeCode(m_sOriginTaxtype, m_bTaxKindChange);
                        drNew["tax_type_real"] = m_sOriginTaxtype;
                    } else {
                        drNew["tax_type"] = ModETax_OpenNet.GetTaxTypeCode(drSrc["tax_type"].ToString(), m_bTaxKindChange);
                        drNew["tax_type_real"] = drSrc["tax_type"].ToString();
                    }
                } else {
                    drNew["tax_type"] = ModETax_OpenNet.GetTaxTypeCode(drSrc["tax_type"].ToString(), m_bTaxKindChange);
                    drNew["tax_type_real"] = drSrc["tax_type"].ToString();
                }
                drNew["recved_yn"] = drSrc["recved_yn"].ToString();
                drNew["remarks_m"] = drSrc["remarks_m"].ToString();

                drNew["sup_amt_sum"] = sx_sup_sum;
                drNew["vat_sum"] = sx_vat_sum;

                // The app code is the master index plus a flag letter, so midx 1203 gives "1203T"
                // when SMS is checked and "1203F" otherwise.
                if (m_bchkSMS) {
                    drNew["apptaxcode"] = drSrc["midx"].ToString() + "T";
                } else {
                    drNew["apptaxcode"] = drSrc["midx"].ToString() + "F";
                }

                #region BMA_원천사업사업자 정보
                // Business numbers and phone numbers are stored with hyphens removed; the other
                // supplier fields are copied as text.
                drNew["o_comp_sn"] = drSrc["o_comp_sn"].ToString().Replace("-", "");
                drNew["o_sub_comp_sn"] = drSrc["o_sub_comp_sn"].ToString();
                drNew["o_ceo_name"] = drSrc["o_ceo_name"].ToString();
                drNew["o_comp_name"] = drSrc["o_comp_name"].ToString();
                drNew["o_biz_status"] = drSrc["o_biz_status"].ToString();
                drNew["o_biz_item"] = drSrc["o_biz_item"].ToString();
                drNew["o_addr"] = drSrc["o_addr"].ToString();
                drNew["o_tax_charge_name"] = drSrc["o_tax_charge_name"].ToString();
                drNew["o_tax_charge_hpno"] = drSrc["o_tax_charge_hpno"].ToString().Replace("-", "");
                drNew["o_tax_charge_email"] = drSrc["o_tax_charge_email"].ToString();

                #endregion

                #region BMA_사업자 정보
                drNew["c_comp_sn"] = drSrc["c_comp_sn"].ToString().Replace("-", "");
                drNew["c_sub_comp"] = drSrc["c_sub_comp"].ToString();
                drNew["c_ceo_name"] = drSrc["c_ceo_name"].ToString();
                drNew["c_comp_name"] = drSrc["c_comp_name"].ToString();
                drNew["c_biz_status"] = drSrc["c_biz_status"].ToString();
                drNew["c_biz_item"] = drSrc["c_biz_item"].ToString();
                drNew["c_addr"] = drSrc["c_addr"].ToString();
                drNew["c_tax_charge_name"] = drSrc["c_tax_charge_name"].ToString();
                drNew["c_tax_charge_hpno"] = drSrc["c_tax_charge_hpno"].ToString().Replace("-", "");
                drNew["c_tax_charge_email"] = drSrc["c_tax_charge_email"].ToString();
                drNew["c_tax_charge_name2"] = drSrc["c_tax_charge_name2"].ToString();
                drNew["c_tax_charge_hpno2"] = drSrc["c_tax_charge_hpno2"].ToString().Replace("-", "");
                drNew["c_tax_charge_email2"] = drSrc["c_tax_charge_email2"].ToString();
                // The change reason, date and approval are filled only in change mode and blanked
                // otherwise. remarks_m is written again with the same source value as above.
                if (m_bTaxKindChange) {
                    drNew["changereason"] = m_sTaxCngReason;
                    drNew["changebilldate"] = m_sTaxCngDate;
                    drNew["changebillappv"] = m_sTaxCngAPPV;
                    drNew["remarks_m"] = drSrc["remarks_m"].ToString();
                } else {
                    drNew["changereason"] = "";
                    drNew["changebilldate"] = "";
                    drNew["changebillappv"] = "";
                }

                #endregion

                dtPack.Rows.Add(drNew);
            }

            // Second pass over every source row. It writes detail fields into rows created by the
            // first pass, matched by position.
            for (i = 0; i < _mDtTable.Rows.Count; i++) {
                DataRow drSrc = _mDtTable.Rows[i];
                if (m_bchkEtaxType) {
                    // 상세항품 3건이하 일때 루트 돌면서 Insert 
                    // 매출상세 3건 Max
                    if (i < 3) {
                        // The first three details map one-to-one onto packed rows 0 to 2.
                        DataRow drNew = dtPack.Rows[i];
                        drNew["seq"] = drSrc["seq"].ToString();
                        drNew["dealdate"] = Convert.ToDateTime(drSrc["dealdate"].ToString()).ToString("yyyyMMdd");
                        drNew["pname"] = drSrc["pname"].ToString();
                        drNew["pnorm"] = drSrc["pnorm"].ToString();
                        drNew["unit"] = drSrc["unit"].ToString();
                        drNew["qty"] = drSrc["qty"].ToString();
                        drNew["price"] = drSrc["price"].ToString();
                        drNew["sup_amt"] = drSrc["sup_amt"].ToString();
                        drNew["vat"] = drSrc["vat"].ToString();
                        drNew["remarks_d"] = drSrc["remarks_d"].ToString();
                    } else // 상세항품 4건이상 발생시
                    {
                        if (_mDtTable.Rows.Count < 4) {
                            DataRow drNew = dtPack.Rows[i];
                            drNew["seq"] = drSrc["seq"].ToString();
                            drNew["dealdate"] = Convert.ToDateTime(drSrc["dealdate"].ToString()).ToString("yyyyMMdd");
                            drNew["pname"] = drSrc["pname"].ToString();
                            drNew["pnorm"] = drSrc["pnorm"].ToString();
                            drNew["unit"] = drSrc["unit"].ToString();
                            drNew["qty"] = drSrc["qty"].ToString();
                            drNew["price"] = drSrc["price"].ToString();
                            drNew["sup_amt"] = drSrc["sup_amt"].ToString();
                            drNew["vat"] = drSrc["vat"].ToString();
                            drNew["remarks_d"] = drSrc["remarks_d"].ToString();
                        } else {
                            // The fourth detail seeds the merged line: its date and product name
                            // are kept, spec, unit and remarks are blanked, and the price is fixed
                            // at "0".
                            if (i == 3) {
                                DateTime sx_writedate = Convert.ToDateTime(drSrc["dealdate"].ToString());
                                sMerge1 = sx_writedate.ToString("yyyyMMdd");
                                sMerge2 = drSrc["pname"].ToString();
                                sMerge3 = "";
                                sMerge4 = "";
                                sMerge5 = drSrc["qty"].ToString();
                                sMerge6 = "0";
                                sMerge7 = drSrc["sup_amt"].ToString();
                                sMerge8 = drSrc["vat"].ToString();
                                sMerge9 = ""; // 마지막 데이터 병합시에 무조건 공백으로 사라지도록 조처함
                            } else {
                                // Each later detail adds its quantity, supply amount and VAT to
                                // the running text totals. double.Parse throws FormatException on
                                // an empty or non-numeric value.
                                sMerge5 = (double.Parse(sMerge5) + double.Parse(drSrc["qty"].ToString())).ToString();
                                sMerge7 = (double.Parse(sMerge7) + double.Parse(drSrc["sup_amt"].ToString())).ToString();
                                sMerge8 = (double.Parse(sMerge8) + double.Parse(drSrc["vat"].ToString())).ToString();
                            }

                            // On the last source row the merged values go into packed row 3 with
                            // seq "4". With 6 details, indexes 3 to 5 merge, and the name becomes
                            // the fourth item's name plus "외 2건", where 2 is 6 minus 4.
                            if (i == _mDtTable.Rows.Count - 1) {
                                DataRow drNew = dtPack.Rows[3];
                                drNew["seq"] = "4";
                                drNew["dealdate"] = sMerge1;
                                if ((_mDtTable.Rows.Count - 4) == 0) {
                                    drNew["pname"] = sMerge2;
                                } else {
                                    drNew["pname"] = sMerge2 + "외 " + (_mDtTable.Rows.Count - 4).ToString() + "건";
                                }
                                drNew["pnorm"] = sMerge3;
                                drNew["unit"] = sMerge4;
                                drNew["qty"] = sMerge5;
                                drNew["price"] = sMerge6;
                                drNew["sup_amt"] = sMerge7;
                                drNew["vat"] = sMerge8;
                                drNew["remarks_d"] = sMerge9;
                            }
                        }
                    }
                } else {
                    // Without the cap, packed row i already exists for every source index, so
                    // details are copied straight across.
                    DataRow drNew = dtPack.Rows[i];
                    drNew["seq"] = drSrc["seq"].ToString();
                    drNew["dealdate"] = Convert.ToDateTime(drSrc["dealdate"].ToString()).ToString("yyyyMMdd");
                    drNew["pname"] = drSrc["pname"].ToString();
                    drNew["pnorm"] = drSrc["pnorm"].ToString();
                    drNew["unit"] = drSrc["unit"].ToString();
                    drNew["qty"] = drSrc["qty"].ToString();
                    drNew["price"] = drSrc["price"].ToString();
                    drNew["sup_amt"] = drSrc["sup_amt"].ToString();
                    drNew["vat"] = drSrc["vat"].ToString();
                    drNew["remarks_d"] = drSrc["remarks_d"].ToString();
                }
            }
            return dtPack;
        }


        /// <summary>
        /// Sends a change invoice, then records it through SaveAutoMinusTax. The save runs only if
        /// the send succeeded, and either step failing returns false.
        /// </summary>
        private bool ETaxChange_Send(DataTable _mDtTable) 
        {
            if (!ModETax_OpenNet.OPNET_PubLargeEbill_Case(_mDtTable, this.Owner)) 
            {
                return false;
            }

            if (!SaveAutoMinusTax(_mDtTable)) 
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Sends the invoice, then writes the first row's pubcode, sappvno and changereason back to
        /// sale_tax_m for that row's midx. A failed send skips the update.
        /// </summary>
        private bool ETax_Send(DataTable _mDtTable) 
        {
            if (!ModETax_OpenNet.OPNET_PubLargeEbill_Case(_mDtTable, this.Owner)) 
            {
                return false;
            }
            
            string sSql = string.Empty;
            // Only row 0 is read, so one master record is updated per call. The table must contain
            // pubcode, sappvno, changereason and midx columns.
            DataRow dr = _mDtTable.Rows[0];
            // Update
            sSql = " update sale_tax_m set ";
            sSql += " etax_appv_no = '" + EscapeSqlText(dr["pubcode"]) + "'";
            sSql += " , etax_srvc_no = '" + EscapeSqlText(dr["sappvno"]) + "'";
            sSql += " , cng_reason = '" + EscapeSqlText(dr["changereason"]) + "'";
            sSql += " where ";
            // midx is concatenated without quotes or escaping, so it must be numeric text.
            sSql += " midx = " + dr["midx"];
            // Zero affected rows means no master matched that midx. The method then reports
            // failure even though the send itself has already gone through.
            if (GVar.Db.ExecuteNonQuery(sSql) <= 0) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a value into SQL string-literal content by doubling each apostrophe, so O'Neil
        /// becomes O''Neil. Null and DBNull become an empty string through Convert.ToString.
        /// </summary>
        private static string EscapeSqlText(object value) {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Builds an Access-style select that gives one row per invoice detail line. Its aliases,
        /// such as o_*, c_* and c_sub_comp, are the column names GetEtaxTable reads. The string
        /// ends after the joins with no filter.
        /// </summary>
        private string GetEtaxSql() 
        {
            string sSql = string.Empty;
            sSql = " select ";
            sSql += " m.midx, m.writedate, ";
            // Left-pads the tax type to two digits: 1 gives "0" & 1 = "01", while 10 gives no
            // padding and "10".
            sSql += " string(2-len(m.tax_type),'0') & clng(m.tax_type) AS tax_type, ";
            // Maps the Access boolean, where -1 is true, to "01" and anything else to "00", using
            // the same padding trick.
            sSql += " string(2-len(IIF(m.recved_yn = -1, 1, 0)),'0') & clng(IIF(m.recved_yn = -1, 1, 0)) AS recved_yn, ";
            sSql += " m.remarks as remarks_m, ";

            sSql += " o.comp_sn as o_comp_sn, ";
            sSql += " o.sub_comp_sn as o_sub_comp_sn, ";
            sSql += " o.ceo_name as o_ceo_name, o.comp_name as o_comp_name, ";
            sSql += " o.biz_status as o_biz_status, o.biz_item as o_biz_item, ";
            sSql += " concat(o.addr_m,' ',o.addr_d) as o_addr, ";
            sSql += " o.tax_charge_name as o_tax_charge_name, ";
            sSql += " o.tax_charge_hpno as o_tax_charge_hpno, ";
            sSql += " o.tax_charge_email as o_tax_charge_email, ";

            sSql += " c.comp_sn as c_comp_sn, ";
            sSql += " c.sub_comp_sn as c_sub_comp, ";
            sSql += " c.ceo_name as c_ceo_name, c.comp_name as c_comp_name, ";
            sSql += " c.biz_status as c_biz_status, c.biz_item as c_biz_item, ";
            sSql += " concat(c.addr_m,' ',c.addr_d) as c_addr, ";
            // When a single customer allowed contact selection, the primary and secondary contacts
            // can be replaced by literals from m_sEtaxMast or m_sEtaxDet. Each literal is escaped,
            // and every branch still yields the same six aliases.
            if (m_bSelectEtax) {
                if (m_bSelectEtaxMast) {
                    sSql += "'" + EscapeSqlText(m_sEtaxMast[0]) + "' as c_tax_charge_name, '" + EscapeSqlText(m_sEtaxMast[1]) + "' as c_tax_charge_hpno, '" + EscapeSqlText(m_sEtaxMast[2]) + "' as c_tax_charge_email, ";
                } else {
                    sSql += " c.tax_charge_name as c_tax_charge_name, ";
                    sSql += " c.tax_charge_hpno as c_tax_charge_hpno, ";
                    sSql += " c.tax_charge_email as c_tax_charge_email, ";
                }
                if (m_bSelectEtaxDet) {
                    sSql += "'" + EscapeSqlText(m_sEtaxDet[0]) + "' as c_tax_charge_name2, '" + EscapeSqlText(m_sEtaxDet[1]) + "' as c_tax_charge_hpno2, '" + EscapeSqlText(m_sEtaxDet[2]) + "' as c_tax_charge_email2, ";
                } else {
                    sSql += " c.tax_charge_name2 as c_tax_charge_name2, ";
                    sSql += " c.tax_charge_hpno2 as c_tax_charge_hpno2, ";
                    sSql += " c.tax_charge_email2 as c_tax_charge_email2, ";
                }
            } else {
                sSql += " c.tax_charge_name as c_tax_charge_name, ";
                sSql += " c.tax_charge_hpno as c_tax_charge_hpno, ";
                sSql += " c.tax_charge_email as c_tax_charge_email, ";
                sSql += " c.tax_charge_name2 as c_tax_charge_name2, ";
                sSql += " c.tax_charge_hpno2 as c_tax_charge_hpno2, ";
                sSql += " c.tax_charge_email2 as c_tax_charge_email2, ";
            }


            // Inner joins mean a master without details, customer or office produces no rows.
            sSql += " d.seq, d.dealdate, d.pname, d.pnorm, d.unit, d.qty, d.price, d.sup_amt, d.vat, d.remarks as remarks_d ";
            sSql += " from sale_tax_m as m ";
            sSql += " inner join sale_tax_d as d on m.midx = d.midx ";
            sSql += " inner join customers as c on m.ccode = c.code ";
            sSql += " inner join offices as o on m.ocode = o.code ";

            return sSql;
        }

        /// <summary>
        /// 입력책임 검증
        /// </summary>
        /// <returns></returns>
        private bool ETax_Validate() {
            // Checks the supplier and the print list, decides whether contact selection is
            // allowed, and then validates each customer. The first failing check shows a message
            // and returns false.
            DataRow drFrom = m_dtTable_From.Rows[0];
            // m_sPrnno is expected to start with one separator character, which is skipped. For
            // ",12,15,12" this gives three entries, of which two are distinct, so m_PrnCnt becomes
            // 2.
            string[] sArr1 = m_sPrnno.Substring(1).Split(',');  //중복제거전
            string[] sArr2 = sArr1.Distinct().ToArray();    //중복제거후
            m_PrnCnt = sArr2.Length;

            // More than 50 distinct print numbers are rejected before any other check.
            if (sArr2.Length > 50) {
                MessageBox.Show("다중발행은 최대 50건까지만 지원됩니다.", "확인");
                return false;
            }

            // The supplier must have a business number that passes IsValidSaUpNumb, and it must
            // have a contact email.
            if (drFrom["comp_sn"].ToString() == "") {
                MessageBox.Show("공급자의 사업자 등록번호가 입력되지 않았기 때문에" + "\n\n" + "전자계산서를 발행 할 수 업습니다." + "\n\n" + "먼저 [기초등록-사업장관리]에서 사업자등록번호를 입력 후 다시 시도바랍니다.", "확인");
                return false;
            }
            if (!MjLib.DataVerify.IsValidSaUpNumb(drFrom["comp_sn"].ToString(), false)) {
                MessageBox.Show("공급자의 사업자등록번호(" + drFrom["comp_sn"].ToString() + ")가 올바른 형식이 아니기 때문에" + "\n\n" + "전자계산서를 발행 할 수 없습니다." + "\n\n" + "먼저 [기초등록-사업장관리]에서 사업자등록번호를 입력 후 다시 시도바랍니다.", "확인");
                return false;
            }
            if (drFrom["tax_charge_email"].ToString() == "") {
                MessageBox.Show("공급자의 이메일정보가 없습니다.", "확인");
                return false;
            }
            // A future write date or deal date is rejected only when its matching flag is set.
            if (m_bWritedate_yn && m_dWritedate > DateTime.Today) {
                MessageBox.Show("국세청 신고 전자발행은 부가세법 규정에" + "\n\n" + "의거 발행일자는 미래일자로 할 수 없습니다.", "확인");
                return false;
            }
            if (m_bDealdate_yn && m_dDealdate > DateTime.Today) {
                MessageBox.Show("국세청 신고 전자발행은 부가세법 규정에" + "\n\n" + "의거 거래일자는 미래일자로 할 수 없습니다.", "확인");
                return false;
            }

            int iOldCcode = -1;
            int iCurCcode;

            //---------------------------------------------------------------------
            //메일선택 시스템환경설정
            //---------------------------------------------------------------------
            if (bool.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_메일선택", false.ToString()))) {
                // Counts changes of customer code across the selected rows, stopping at 2. A count
                // of exactly 1 means every selected row has the same code, and only then is
                // contact selection allowed; no selection gives 0. The config value is parsed with
                // bool.Parse, so it must be the text True or False.
                int iCcodeCnt = 0;
                foreach (DataRowView dataRow in dataGrid1_Select.SelectedItems) {
                    iCurCcode = int.Parse(dataRow.Row["code"].ToString());
                    //거래처 체인지
                    if (iCurCcode != iOldCcode) {
                        //이전데이터거래처코드저장
                        iOldCcode = iCurCcode;
                        iCcodeCnt++;
                        if (iCcodeCnt > 1) break;
                    } 
                }
                //세금계산서인쇄건수 1건만
                if (iCcodeCnt == 1) m_bSelectEtax = true;
                else m_bSelectEtax = false;
                // Both branches clear the chosen-contact flags and call InitEtaxMail, so choices
                // from an earlier run are not carried over.
                m_bSelectEtaxMast = false;
                m_bSelectEtaxDet = false;
                InitEtaxMail();
            } else {
                m_bSelectEtax = false;
                m_bSelectEtaxMast = false;
                m_bSelectEtaxDet = false;
                InitEtaxMail();
            }

            // Validates again at each change of customer code. Adjacent rows of the same customer
            // are checked once, but a code that reappears after another code is checked, and
            // prompts, again.
            iOldCcode = -1;
            foreach (DataRowView dataRow in dataGrid1_Select.SelectedItems) {
                iCurCcode = int.Parse(dataRow.Row["code"].ToString());
                //거래처 체인지
                if (iCurCcode != iOldCcode) {
                    if (!ETax_Validate_Cust(iCurCcode)) { return false; }
                    //이전데이터거래처코드저장
                    iOldCcode = iCurCcode;
                }

            }
            return true;
        }

        /// <summary>
        /// 거래처 전자계산서 검증
        /// </summary>
        /// <param name="_iCurCcode"></param>
        /// <returns></returns>
        private bool ETax_Validate_Cust(int _iCurCcode) {
            // Loads one customer into m_dtTable_To and checks the fields an invoice needs. Missing
            // optional contacts prompt Yes/No with Yes as the default. When m_bSelectEtax is set,
            // it also lets the user pick contacts through EtaxMailSelWindow and stores the choice
            // for GetEtaxSql.
            string sSql = string.Empty;

            //------------------------------
            // 거래처 정보조회
            //------------------------------
            string sToComp_sn;
            string sToComp_name;
            string sToTax_charge_name;
            string sToTax_charge_hpno;
            string sToTax_charge_email;
            string sToCeo_name;
            sSql = " select * from customers where ";
            // The code is an int, so it is concatenated directly into the query.
            sSql += " code = " + _iCurCcode;
            // The previous customer table is disposed and replaced, so m_dtTable_To always holds
            // the customer validated last.
            if (m_dtTable_To != null) { m_dtTable_To.Dispose(); }
            m_dtTable_To = GVar.Db.GetDataTable(sSql, true, false);

            if (m_dtTable_To.Rows.Count > 0) {
                DataRow drTo = m_dtTable_To.Rows[0];
                sToComp_sn = drTo["comp_sn"].ToString();
                sToComp_name = drTo["comp_name"].ToString();
                sToTax_charge_name = drTo["tax_charge_name"].ToString();
                sToTax_charge_hpno = drTo["tax_charge_hpno"].ToString();
                sToTax_charge_email = drTo["tax_charge_email"].ToString();
                sToCeo_name = drTo["ceo_name"].ToString();
            } else {
                MessageBox.Show("공급받는자 정보를 구할수 없습니다.", "확인");
                return false;
            }

            // A missing business number is the only fatal gap in the customer's identity apart
            // from an invalid number or a blank CEO name.
            if (sToComp_sn == "") {
                MessageBox.Show("공급받는자의 사업자 등록번호가 입력되지 않아" + "\n\n" +
                    "전자계산서를 발행 할 수 업습니다." + "\n\n" +
                    "거래처명: " + sToComp_name, "확인");
                return false;
            }

            #region 사업자등록번호확인(값이있을시)
            // The length is judged after trimming and removing hyphens, so "123-45-67890" counts
            // as 10 characters. Ten characters are checked as a business number and thirteen as a
            // resident number. The validators receive the original, unnormalized text.
            string sComp = sToComp_sn.Trim().Replace ("-", "");
            bool bSaup = true;
            switch (sComp.Length) {
                case 10:
                    if (!MjLib.DataVerify.IsValidSaUpNumb (sToComp_sn)) {
                        bSaup = false;
                    }
                    break;
                case 13:
                    if (!MjLib.DataVerify.IsValidJuMinNumb (sToComp_sn)) {
                        bSaup = false;
                    }
                    break;
                default:
                    MessageBox.Show("공급받는자의 사업자등록번호(개인=주민등록번호)(" + sToComp_sn + ")가 올바른 형식이 아닙니다.\n\n" +
                    "상호: " + sToComp_name, "확인");
                    bSaup = false;
                    break;
            }
            if (bSaup == false) {
                return false;
            }
            #endregion

            if (sToCeo_name == "") {
                MessageBox.Show(
                "공급받는자의 대표자명이 입력되지 않아" + "\n\n" +
                "전자계산서를 발행할 수 없습니다." + "\n\n", "확인");
                return false;
            }

            // The mobile-number prompt appears only when SMS is checked. It runs before the
            // contact dialog, so a contact picked there does not affect this check.
            if (m_bchkSMS) {
                if (sToTax_charge_hpno == "") {
                    if (MessageBoxResult.No == MessageBox.Show(
                        "공급받는자의 휴대폰번호가 입력되지 않았습니다." + "\n\n" +
                        "상호: " + sToComp_name + "\n\n" +
                        "그래도, 발행 하시겠습니까?"
                        , "휴대폰번호 확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))  // 기본값 : YES
                    {
                        return false;
                    }
                }
            }

            // The dialog opens only in single-customer mode. If confirmed with the primary option,
            // the chosen contact replaces the local values, so the blank-name and blank-email
            // checks below test the chosen contact.
            if (m_bSelectEtax) {
                EtaxMailSelWindow wMail = new EtaxMailSelWindow();
                wMail.Owner = this.Owner;
                wMail.Code = _iCurCcode.ToString();
                bool? showDialog = wMail.ShowDialog();
                if (showDialog == true) {
                    if (wMail.R_bMastYn) {
                        sToTax_charge_name = wMail.R_tax_charge_name;
                        sToTax_charge_hpno = wMail.R_tax_charge_hpno;
                        sToTax_charge_email = wMail.R_tax_charge_email;
                        m_sEtaxMast[0] = wMail.R_tax_charge_name;
                        m_sEtaxMast[1] = wMail.R_tax_charge_hpno;
                        m_sEtaxMast[2] = wMail.R_tax_charge_email;
                        m_bSelectEtaxMast = true;
                    } else m_bSelectEtaxMast = false;
                    if (wMail.R_bDetYn) {
                        m_sEtaxDet[0] = wMail.R_tax_charge_name2;
                        m_sEtaxDet[1] = wMail.R_tax_charge_hpno2;
                        m_sEtaxDet[2] = wMail.R_tax_charge_email2;
                        m_bSelectEtaxDet = true;
                    } else m_bSelectEtaxDet = false;
                } else {
                    // A cancelled dialog clears both flags, so GetEtaxSql falls back to the
                    // customer's stored contacts.
                    m_bSelectEtaxMast = false;
                    m_bSelectEtaxDet = false;
                }
            }
            // Blank name or email only warns. Answering No aborts the whole validation.
            if (sToTax_charge_name == "") {
                if (MessageBoxResult.No == MessageBox.Show(
                    "공급받는자의 담당자명이 입력되지 않았습니다." + "\n\n" +
                    "상호: " + sToComp_name + "\n\n" +
                    "그래도, 발행 하시겠습니까?"
                    , "담당자명 확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))  // 기본값 : YES
                {
                    return false;
                }
            }
            if (sToTax_charge_email == "") {
                if (MessageBoxResult.No == MessageBox.Show(
                    "공급받는자의 이메일이 입력되지 않았습니다." + "\n\n" +
                    "상호: " + sToComp_name + "\n\n" +
                    "그래도, 발행 하시겠습니까?"
                    , "이메일 확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))  // 기본값 : YES
                {
                    return false;
                }
            }

            return true;
        }

        #region  btnQuery_Click
        /// <summary>
        /// Refreshes whichever list mode is checked. The two checks are independent, and each
        /// clears its grid data and selection before reloading under a wait cursor.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e) {
            if (rdoRePrn_Take.IsChecked == true) {
                m_dtTable = null;
                dataGrid1.ItemsSource = null;
                dataGrid1.SelectedItems.Clear();
                this.Cursor = System.Windows.Input.Cursors.Wait;
                RefreshSheet_Take();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            if (rdoRePrn_Stand.IsChecked == true) {
                // Grouping, data and selection are cleared first, so the refreshed sheet starts
                // with no stale selection.
                dataGrid1_Select.ClearGrouping();
                m_dtTable_Select = null;
                dataGrid1_Select.ItemsSource = null;
                dataGrid1_Select.SelectedItems.Clear();
                // Rebuilds m_sWhere and m_sCheckCondition from the current filter controls before
                // either refresh runs.
                SetNotTaxCommodWhere();
                this.Cursor = System.Windows.Input.Cursors.Wait;
                if (rdoGrid_Sum.IsChecked == true) {
                    RefreshSheet_Sum_New();
                }
                if (rdoGrid_Detail.IsChecked == true) {
                    RefreshSheet_Detail_New();
                }
                // VAT is recalculated after either sum or detail refresh.
                ReCalcVat();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion

        /// <summary>
        /// SetWhere
        /// </summary>
        /// <returns></returns>
        private void SetNotTaxCommodWhere() {
            // Builds a subquery of receipt indexes that have no tax number, have ret_pair_nidx 0,
            // and belong to a sale with at least one detail line that already has a tax number. It
            // stores " and a.nidx not in (…)" in m_sWhere. It also runs the subquery alone and
            // keeps the matching indexes as a comma list in m_sCheckCondition.
            string sSql = "";
            string subSql = "";

            //품목에 담당자정보를 가지고 있기때문에 품목에서 세금계산서정보가 있는지를 체크한다.
            //재화구분 적용, 제외 상품 SellItem
            sSql += " and a.nidx not in ( ";
            // Access needs the nested parentheses to chain more than two joins. The taxno
            // condition sits inside the join to sale_d, so only sales with an invoiced detail line
            // match.
            subSql += " SELECT a_sub1.nidx FROM (((receive AS a_sub1 ";
            subSql += " INNER JOIN customers AS c_sub1 ON a_sub1.ccode = c_sub1.code) ";
            subSql += " INNER JOIN sale_m as s_sub1 on s_sub1.midx = a_sub1.dealidx) ";
            subSql += " INNER JOIN sale_d as d_sub1 on (s_sub1.midx = d_sub1.midx and d_sub1.taxno is not null)) ";
            subSql += " WHERE ";
            subSql += " a_sub1.taxno IS NULL ";
            subSql += " AND a_sub1.ret_pair_nidx = 0 ";

            // With m_key_code at -1 the screen filters apply; otherwise only that one receipt
            // index is matched.
            if (m_key_code == -1) {
                if (cmbOffice.SelectedValue != null) {
                    subSql += string.Format(" AND a_sub1.ocode = {0}", cmbOffice.SelectedValue);
                }
                // Dates are placed between # delimiters, Access date literals, taken straight from
                // the picker text.
                subSql += string.Format(" and a_sub1.dealdate between #{0}# and #{1}#", dtpDate.Text1, dtpDate.Text2);
                // Index 0 filters on the customer's first charge code and index 1 on the second; a
                // blank employee adds no filter.
                if (CmbUserType.SelectedIndex == 0) {   //담당자
                    if (fbEmployees.Code != "" && fbEmployees.Code != null) {
                        subSql += string.Format(" and c_sub1.charge_code = {0}", fbEmployees.Code);
                    }
                } else if (CmbUserType.SelectedIndex == 1) {
                    if (fbEmployees.Code != "" && fbEmployees.Code != null) {
                        subSql += string.Format(" and c_sub1.charge_code2 = {0}", fbEmployees.Code);
                    }
                }
                if (fbCustomers.Code != "" && fbCustomers.Code != null) {
                    subSql += string.Format(" and c_sub1.code = {0}", fbCustomers.Code);
                }
                // A group filter is added only when something past the first combo entry is
                // selected.
                if (cmbGroup1.SelectedIndex > 0) {
                    subSql += string.Format(" AND c_sub1.cust_cate_code = {0}", cmbGroup1.SelectedValue);
                }
                if (cmbGroup2.SelectedIndex > 0) {
                    subSql += string.Format(" AND c_sub1.cust_cate2_code = {0}", cmbGroup2.SelectedValue);
                }
                if (cmbGroup3.SelectedIndex > 0) {
                    subSql += string.Format(" AND c_sub1.cust_cate3_code = {0}", cmbGroup3.SelectedValue);
                }
                // Each checked VAT radio adds its own filter: taxable maps to vattype 1 or 2, free
                // to 0, and zero-rated to 3.
                if (rdoVat_Tax.IsChecked == true) {
                    subSql += string.Format(" and c_sub1.vattype in (1,2)");
                }
                if (rdoVat_Free.IsChecked == true) {
                    subSql += string.Format(" and c_sub1.vattype = 0");
                }
                if (rdoVat_Zero.IsChecked == true) {
                    subSql += string.Format(" and c_sub1.vattype = 3");
                }
            } else {
                subSql += string.Format(" AND a_sub1.nidx = {0}", m_key_code);
            }
            // Grouping by nidx returns each receipt once even when several detail lines match.
            subSql += " group by a_sub1.nidx";

            sSql += subSql;
            sSql += ")";
            m_sWhere = sSql;

            DataTable dt;
            // The same subquery text runs alone to list the matching indexes.
            dt = GVar.Db.GetDataTable(subSql, false, false);
            m_sCheckCondition = "";
            if (dt != null && dt.Rows.Count > 0) {
                // The indexes are joined with commas and no trailing comma, so rows 10, 11 and 15
                // give "10,11,15". A null or empty result leaves the string empty.
                for (int i = 0; i < dt.Rows.Count; i++) {
                    DataRow dr = dt.Rows[i];
                    if (i == dt.Rows.Count - 1) {
                        m_sCheckCondition += string.Format("{0}", dr["nidx"].ToString());
                    } else {
                        m_sCheckCondition += string.Format("{0},", dr["nidx"].ToString());
                    }
                }
            }
        }
    }
}
