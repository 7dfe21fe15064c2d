/*
 * Draws a two-copy tax invoice onto a print preview window from the rows of m_dtTable_Print. It
 * also holds this screen's helpers for transactions, accounting entries, e-tax serial numbering
 * and saved options. Print_Header_Data draws the invoice-level fields from the first row, and
 * Print_Product_Data draws the item lines from every row. Both read the same option flags and the
 * margins m_dLeftMargin and m_dUpMargin, and both repeat one layout twice, 148 units apart. KorPad
 * cuts or pads text to a fixed byte width so it fits its box. InsertAccountbook_Mast turns the ids
 * in m_sPrnno into one accounting entry per invoice through InsertAccountbook_Det.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Linq;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Core;

using MjLib;
using MjLib.DB;
using MjWpfForms;
using J3Main.BaseClasses;
using MjWpfControls;

namespace J3Main
{
    /// <summary>
    /// SaleTaxManageUC.xaml에 대한 상호 작용 논리
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        // 출력물 기본 설정 --------------------------------------------------------------------
        // 문서상단부 출력메서드
        private void Print_Header_Data(PrintPreviewWindow _wnd)
        {
            Color _color = Colors.Black;

            // These are the base coordinates of the form. Every field below is placed as an offset
            // from dLeft and dStep, so adding the user margins here shifts the whole printout at
            // once.
            double dLeft = 25;
            double dStep = 8;
            // This is the vertical distance between the two copies on one page. The second loop
            // pass adds it to dStep, so the same offsets land in the lower copy.
            double dBox = 148;

            dLeft += this.m_dLeftMargin;
            dStep += this.m_dUpMargin;

            // Header values are read from row 0 only, so m_dtTable_Print must hold at least one
            // row before this method runs.
            DataRow dtRow = this.m_dtTable_Print.Rows[0];

            // Pass j = 0 draws the upper copy and pass j = 1 the lower copy. Only a few fields
            // differ between the passes: the phone line and the person in charge.
            for (int j = 0; j < 2; j++)
            {
                if (j == 1)  // 두 번째 출력 영역
                {
                    dStep += dBox;
                }

                // The upper copy shows the receiving side's phone and fax (telno, faxno). The
                // lower copy shows the sending side's (otelno1, ofaxno).
                if (m_bchk_Phone)   // 폰번호 표시여부
                {
                    if (j == 0)  // 첫 번째 출력 영역 - 공급받는자
                    {
                        string sTmp = "[수신 T:" + dtRow["telno"].ToString() + " F:" + dtRow["faxno"].ToString() + "]";
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 1, dStep, 80, 4, sTmp, _color, 11, TextAlignment.Left, false, false, false, true));
                    }
                    else    // 두 번째 출력 영역 - 공급자
                    {
                        string sTmp = "[송신 T:" + dtRow["otelno1"].ToString() + " F:" + dtRow["ofaxno"].ToString() + "]";
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 1, dStep, 80, 4, sTmp, _color, 11, TextAlignment.Left, false, false, false, true));
                    }
                }

                // The person in charge is printed only on the upper copy, 130 units below that
                // copy's top.
                if (m_bchkDamDang && j == 0)    // 담당자명 표시여부
                {
                    string sTmp = "담당자 : " + dtRow["charge_name"].ToString();
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 1, dStep + 130, 80, 5, sTmp, _color, 11, TextAlignment.Left, false, false, false, true));
                }

                if (m_bchkPrnBookNo)    // 책번호, 호수 인쇄
                {
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 147, dStep, 8, 6.5, dtRow["bookno1"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 160, dStep, 8, 6.5, dtRow["bookno2"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                }

                if (m_bchkSeal) // 인감 출력여부
                {
                    // With seal kind 0, the seal file path is looked up by an office code held in
                    // the PC configuration, which defaults to the login user's office code. Any
                    // other kind uses a seal path stored directly in the configuration. int.Parse
                    // throws if the stored office code is not numeric.
                    if(m_iSealKInd == 0)    // 인감출력 구분
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 74.5, dStep + 18, 15, 15, J3Main.DbObject.OfficesTable.GetSealFilePath(GVar.Db, int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString()))), _color, 14, TextAlignment.Center, false, true, false, true));
                    else
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 74.5, dStep + 18, 15, 15, GVar.ConfigPC.GetValue("세금계산서인쇄_도장", "").ToString(), _color, 14, TextAlignment.Center, false, true, false, true));
                }

                // 전자발행 일련번호 표시
                double dSerialSTX = 4.20;
                if (m_bchkPrnSerial)
                {
                    // Six cells, 4.2 units apart, each receive one character of taxsn. For
                    // example, j2 = 2 sits at dLeft + 147 + 8.4. taxsn must be at least six
                    // characters long, or Substring throws.
                    for (int j2 = 0; j2 < 6; j2++)
                    {
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 147 + (dSerialSTX * j2), dStep + 6.5, 4.2, 6, dtRow["taxsn"].ToString().Substring(j2, 1), _color, 14, TextAlignment.Center, false, false, false, true));
                    }
                }

                // The supplier block is drawn only when this flag is set. The receiver block below
                // is always drawn.
                if (m_bchkCPPrn)    // 세금계산서 공통상단 고정
                {
                    // 공급자
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 21.5, dStep + 13, 62.5, 9, dtRow["ocomp_sn"].ToString(), _color, 16, TextAlignment.Center, true, false, false, true));
                    // KorPad cuts or pads each value to a fixed byte count (43 bytes here) so that
                    // long names stay within their box. The counts differ per field to match each
                    // box width.
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 21.5, dStep + 20.8, 38, 9, KorPad(dtRow["ocomp_name"].ToString(), 43, false), _color, 12, TextAlignment.Left, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 63.8, dStep + 20.8, 16, 9, KorPad(dtRow["oceo_name"].ToString(), 20, false), _color, 12, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 21.5, dStep + 29.5, 62.5, 9, KorPad(dtRow["oaddr"].ToString(), 78, false), _color, 12, TextAlignment.Left, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 21.5, dStep + 37.62, 27, 9, KorPad(dtRow["obiz_status"].ToString(), 32, false), _color, 12, TextAlignment.Left, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 53.5, dStep + 37.62, 31, 9, KorPad(dtRow["obiz_item"].ToString(), 37, false), _color, 12, TextAlignment.Left, false, false, false, true));
                }

                // 공급받는자
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 106.5, dStep + 13, 66, 9, dtRow["comp_sn"].ToString(), _color, 16, TextAlignment.Center, true, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 106.5, dStep + 20.8, 38, 9, KorPad(dtRow["comp_name"].ToString(), 45, false), _color, 12, TextAlignment.Left, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 149, dStep + 20.8, 18, 9, KorPad(dtRow["ceo_name"].ToString(), 20, false), _color, 12, TextAlignment.Center, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 106.5, dStep + 29.5, 66, 9, KorPad(dtRow["addr"].ToString(), 82, false), _color, 12, TextAlignment.Left, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 106.5, dStep + 37.62, 27, 9, KorPad(dtRow["biz_status"].ToString(), 32, false), _color, 12, TextAlignment.Left, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 138, dStep + 37.62, 34.5, 9, KorPad(dtRow["biz_item"].ToString(), 40, false), _color, 12, TextAlignment.Left, false, false, false, true));

                //작성일자
                if (m_iPrintDateType == 1)
                {
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dStep + 55, 9.3, 8.5, dtRow["writeyear"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 9.8, dStep + 55, 7.9, 8.5, dtRow["writemonth"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 18.2, dStep + 55, 8, 8.5, dtRow["writeyday"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                }
                else if (m_iPrintDateType == 2)
                {
                    _wnd.Document.AddBorder(_wnd.Border(dLeft, dStep + 55, 9.3, 8.5, dtRow["writeyear"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 9.8, dStep + 55, 7.9, 8.5, dtRow["writemonth"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
                }

                //총계금액-공급가액
                int iLeftLength = 0;
                // This is the count of unused leading digit cells. For example, a total_sup of
                // 1500000 has 7 digits, so the box shows 11 - 7 = 4. int.Parse throws if the value
                // does not fit an int or is not a whole number.
                iLeftLength = 11 - int.Parse(dtRow["total_sup"].ToString()).ToString().Length;
                // 왼쪽 여백
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 27, dStep + 55, 11.5, 8.5, iLeftLength.ToString(), _color, 14, TextAlignment.Center, false, false, false, true));


                double dStep_TS1 = 4.25; // 세금계산서 금액란 간격
                // Eleven digit cells, 4.25 units apart, each take one character of the total_sup
                // text. The column text must therefore be at least 11 characters long, or
                // Substring throws.
                for (int j2 = 0; j2 < 11; j2++)
                {
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 39 + (dStep_TS1 * j2), dStep + 55, 4, 8.5, dtRow["total_sup"].ToString().Substring(j2, 1), _color, 14, TextAlignment.Center, false, false, false, true));
                }

                //총계금액-세액
                if (!(m_iPaperStyle == 1 && m_bchkFreeTaxForm))  // 전자발행 프리양식일때는 인쇄 안함
                {
                    // When m_bchkTaxZero is set, all ten VAT characters are printed even for a
                    // zero tax. Otherwise the VAT digits appear only when total_vat parses to a
                    // non-zero number.
                    if( m_bchkTaxZero )
                    {
                        for (int j2 = 0; j2 < 10; j2++)
                        {
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 85.5 + (dStep_TS1 * j2), dStep + 55, 4, 8.5, dtRow["total_vat"].ToString().Substring(j2, 1), _color, 14, TextAlignment.Center, false, false, false, true));
                        }
                    }
                    else
                    {
                        // double.Parse throws if total_vat holds text that is not a number.
                        if (dtRow["total_vat"] != null && double.Parse(dtRow["total_vat"].ToString()) != 0)
                        {
                            for (int j2 = 0; j2 < 10; j2++)
                            {
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + 85.5 + (dStep_TS1 * j2), dStep + 55, 4, 8.5, dtRow["total_vat"].ToString().Substring(j2, 1), _color, 14, TextAlignment.Center, false, false, false, true));
                            }
                        }
                    }
                }
                    
                //비고란
                if (m_bchkPrintBigo)
                {
                    // Remarks are cut to 84 bytes so they stay inside the two-line remarks box.
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 127.8, dStep + 51, 44.5, 12.7, KorPad(dtRow["remarks"].ToString(), 84, false), _color, 12, TextAlignment.Left, false, false, false, true));
                }

                //합계금액
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 1, dStep + 114.5, 25, 7, "￦" + _wnd.SetComma(dtRow["total"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                //현금
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 27, dStep + 114.5, 25.5, 7, "", _color, 12, TextAlignment.Right, false, false, false, true));

                //수표
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 53.8, dStep + 114.5, 25.5, 7, "", _color, 12, TextAlignment.Right, false, false, false, true));

                //어음
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 80, dStep + 114.5, 25.5, 7, "", _color, 12, TextAlignment.Right, false, false, false, true));

                //외상미수금
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 107, dStep + 114.5, 26, 7, "", _color, 12, TextAlignment.Right, false, false, false, true));

                //영수/청구 선택
                _wnd.Document.AddBorder(_wnd.Border(dLeft + 152, dStep + 112.5, 14.5, 7, dtRow["recved_name"].ToString(), _color, 14, TextAlignment.Center, false, false, false, true));
            }
        }

        // 세금계산서 품목출력 메서드
        private void Print_Product_Data(PrintPreviewWindow _wnd)
        {
            Color _color = Colors.Black;

            // Same origin and margin handling as the header, so item rows line up with the header
            // fields.
            double dLeft = 25;
            double dStep = 8;
            double dBox = 148;

            dLeft += this.m_dLeftMargin;
            dStep += this.m_dUpMargin;

            int iRowCount = 0;
            // Every row of m_dtTable_Print is one item line. The row count decides whether lines
            // are printed one by one or merged.
            iRowCount = m_dtTable_Print.Rows.Count;

            // merge 행일 때 합계를 구하기 위한 변수
            double dQtySum = 0;
            double dPriceSum = 0;
            double dSup_amtSum = 0;
            double dVatSum = 0;
            string sDealDateMerge = string.Empty;   // 4행째 - 날짜 구분 저장용
            string sProductMerge = string.Empty;    // 4행째 - 품명 저장용
            string sDealDate = string.Empty;        // String sDealDate 변경

            for (int j = 0; j < 2; j++)
            {
                if (j == 1)  // 두 번째 출력 영역
                {
                    dStep += dBox;
                }

                // Item row i sits at dStep + 67.5 + 8.5 * i. For example, the third item (i = 2)
                // is drawn at dStep + 84.5.
                double dStep_TS = 8.5; // 세금계산서 품목란 앤터 간격

                for (int i = 0; i < iRowCount; i++)
                {
                    DataRow dtRow = this.m_dtTable_Print.Rows[i];
                    ///날짜 형식 / 월 / ""
                    if (m_iDealDateType == 0)
                    {
                        sDealDate = string.Empty;
                    }
                    else if (m_iDealDateType == 1)
                    {
                        sDealDate = dtRow["dealdate"].ToString();
                    }
                    else if(m_iDealDateType == 2)
                    {
                        sDealDate = dtRow["dealmonth"].ToString() + "월";
                    }

                    // The first three items each get their own line, using slots 0 to 2.
                    if (i < 3)  // 품목행 3줄 까지
                    {
                        //월
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 0.8, dStep + 67.5 + (dStep_TS * i), 9.5, 9, sDealDate, _color, 12, TextAlignment.Center, false, false, false, true));

                        //품명
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 11.5, dStep + 67.5 + (dStep_TS * i), 52, 9, dtRow["pname"].ToString(), _color, m_dFontSize, TextAlignment.Left, false, false, false, true));

                        //규격
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 63.5, dStep + 67.5 + (dStep_TS * i), 8, 9, dtRow["unit"].ToString(), _color, 12, TextAlignment.Center, false, false, false, true));

                        //수량
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 72.5, dStep + 67.5 + (dStep_TS * i), 16.5, 9, _wnd.SetComma(dtRow["qty"].ToString()).Equals("0") ? string.Empty : _wnd.SetComma(dtRow["qty"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                        //단가
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 90, dStep + 67.5 + (dStep_TS * i), 24.5, 9, _wnd.SetComma(dtRow["price"].ToString()).Equals("0") ? string.Empty : _wnd.SetComma(dtRow["price"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                        //공급가액
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 115.5, dStep + 67.5 + (dStep_TS * i), 27, 9, _wnd.SetComma(dtRow["sup_amt"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                        //세액
                        if (!(m_iPaperStyle == 1 && m_bchkFreeTaxForm))  // 전자발행 프리양식일때는 인쇄 안함
                        {
                            // Per-line VAT follows the same rule as the header: it is always
                            // printed with m_bchkTaxZero, and otherwise only when non-zero.
                            if(m_bchkTaxZero)
                            {
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + 143.5, dStep + 67.5 + (dStep_TS * i), 28.5, 9, _wnd.SetComma(dtRow["vat"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));
                            }
                            else
                            {
                                if (dtRow["vat"] != null && double.Parse(dtRow["vat"].ToString()) != 0)
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 143.5, dStep + 67.5 + (dStep_TS * i), 28.5, 9, _wnd.SetComma(dtRow["vat"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));
                                }
                            }
                        }
                    }
                    else if (iRowCount < 4) // 행 갯수가 4개 이상 출력일 경우
                    {
                        //월
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 0.8, dStep + 67.5 + (dStep_TS * i), 9.5, 9, sDealDate, _color, 12, TextAlignment.Center, false, false, false, true));

                        //품명
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 11.5, dStep + 67.5 + (dStep_TS * i), 52, 9, dtRow["pname"].ToString(), _color, m_dFontSize, TextAlignment.Left, false, false, false, true));

                        //규격
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 63.5, dStep + 67.5 + (dStep_TS * i), 8, 9, dtRow["unit"].ToString(), _color, 12, TextAlignment.Center, false, false, false, true));

                        //수량
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 72.5, dStep + 67.5 + (dStep_TS * i), 16.5, 9, _wnd.SetComma(dtRow["qty"].ToString()).Equals("0") ? string.Empty : _wnd.SetComma(dtRow["qty"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                        //단가
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 90, dStep + 67.5 + (dStep_TS * i), 24.5, 9, _wnd.SetComma(dtRow["price"].ToString()).Equals("0") ? string.Empty : _wnd.SetComma(dtRow["price"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                        //공급가액
                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 115.5, dStep + 67.5 + (dStep_TS * i), 27, 9, _wnd.SetComma(dtRow["sup_amt"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                        //세액
                        if (!(m_iPaperStyle == 1 && m_bchkFreeTaxForm))  // 전자발행 프리양식일때는 인쇄 안함
                        {
                            if(m_bchkTaxZero)
                            {
                                _wnd.Document.AddBorder(_wnd.Border(dLeft + 143.5, dStep + 67.5 + (dStep_TS * i), 28.5, 9, _wnd.SetComma(dtRow["vat"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));
                            }
                            else
                            {
                                if (dtRow["vat"] != null && double.Parse(dtRow["vat"].ToString()) != 0)
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 143.5, dStep + 67.5 + (dStep_TS * i), 28.5, 9, _wnd.SetComma(dtRow["vat"].ToString()), _color, 12, TextAlignment.Right, false, false, false, true));
                                }
                            }
                        }
                    }
                    else    // 행 갯수가 4개 이상일 땐 서머리 표시
                    {
                        // With 6 rows, index 3 starts the sums, indexes 4 and 5 are added to them,
                        // and the summary is drawn when i reaches 5.
                        if(i == 3)  // 첫번째 품목 표시 및 건수 표시
                        {
                            if (m_iDealDateType == 0)
                            {
                                sDealDateMerge = string.Empty;
                            }
                            else if (m_iDealDateType == 1)
                            {
                                sDealDateMerge = dtRow["dealdate"].ToString();
                            }
                            else if (m_iDealDateType == 2)
                            {
                                sDealDateMerge = dtRow["dealmonth"].ToString() + "월";
                            }
                            // Only the first merged item's name is kept; later items add to the
                            // sums but not to the name.
                            sProductMerge = dtRow["pname"].ToString();
                            dQtySum = double.Parse(dtRow["qty"].ToString());
                            dPriceSum = double.Parse(dtRow["price"].ToString());
                            dSup_amtSum = double.Parse(dtRow["sup_amt"].ToString());
                            dVatSum = double.Parse(dtRow["vat"].ToString());
                            
                        }
                        else    // 두번째 품목 표시 및 합산
                        {
                            // The merged date is overwritten on every row, so the summary shows
                            // the last item's date.
                            if (m_iDealDateType == 0)
                            {
                                sDealDateMerge = string.Empty;
                            }
                            else if (m_iDealDateType == 1)
                            {
                                sDealDateMerge = dtRow["dealdate"].ToString();
                            }
                            else if (m_iDealDateType == 2)
                            {
                                sDealDateMerge = dtRow["dealmonth"].ToString() + "월";
                            }
                            dQtySum += double.Parse(dtRow["qty"].ToString());
                            dPriceSum += double.Parse(dtRow["price"].ToString());
                            dSup_amtSum += double.Parse(dtRow["sup_amt"].ToString());
                            dVatSum += double.Parse(dtRow["vat"].ToString());
                        } // end if 품목행 merge 영역

                        // The summary line is drawn once, after the last row has been added.
                        if(i == (iRowCount-1))  // 마지막 행 일 때 표준 메서드 호출
                        {
                            // With exactly 4 rows there is nothing extra to count, so no suffix is
                            // added. With 6 rows the name gets the suffix with 2, for the two
                            // items beyond the first merged one.
                            if(iRowCount-4 != 0)
                                sProductMerge = sProductMerge + "외 " + (iRowCount - 4).ToString() + "건";
                            //월
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 0.8, dStep + 67.5 + (dStep_TS * 3), 9.5, 9, sDealDateMerge, _color, 12, TextAlignment.Center, false, false, false, true));

                            //품명
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 11.5, dStep + 67.5 + (dStep_TS * 3), 52, 9, sProductMerge, _color, m_dFontSize, TextAlignment.Left, false, false, false, true));

                            //규격
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 63.5, dStep + 67.5 + (dStep_TS * 3), 8, 9, "", _color, 12, TextAlignment.Center, false, false, false, true));

                            //수량
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 72.5, dStep + 67.5 + (dStep_TS * 3), 16.5, 9, _wnd.SetComma(dQtySum.ToString()).Equals("0") ? string.Empty : _wnd.SetComma(dQtySum.ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                            //단가
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 90, dStep + 67.5 + (dStep_TS * 3), 24.5, 9, "", _color, 12, TextAlignment.Right, false, false, false, true));

                            //공급가액
                            _wnd.Document.AddBorder(_wnd.Border(dLeft + 115.5, dStep + 67.5 + (dStep_TS * 3), 27, 9, _wnd.SetComma(dSup_amtSum.ToString()), _color, 12, TextAlignment.Right, false, false, false, true));

                            //세액
                            if (!(m_iPaperStyle == 1 && m_bchkFreeTaxForm))  // 전자발행 프리양식일때는 인쇄 안함
                            {
                               if(m_bchkTaxZero)
                               {
                                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 143.5, dStep + 67.5 + (dStep_TS * 3), 28.5, 9, _wnd.SetComma(dVatSum.ToString()), _color, 12, TextAlignment.Right, false, false, false, true));
                               }
                               else
                               {
                                    if (dVatSum != 0)
                                    {
                                        _wnd.Document.AddBorder(_wnd.Border(dLeft + 143.5, dStep + 67.5 + (dStep_TS * 3), 28.5, 9, _wnd.SetComma(dVatSum.ToString()), _color, 12, TextAlignment.Right, false, false, false, true));
                                    }
                               }
                            }
                        }
                    }
                }

                // The end-of-items marker goes into the first free slot. That is slot 2 for two
                // items, slot 0 for an empty table, and slot 4 after a summary line.
                if(iRowCount < 4)
                {
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 11, dStep + 67.5 + (dStep_TS * iRowCount), 52, 9, "====이하여백====", _color, 14, TextAlignment.Center, false, false, false, true));
                }
                else
                {
                    _wnd.Document.AddBorder(_wnd.Border(dLeft + 11, dStep + 67.5 + (dStep_TS * 4), 52, 9, "====이하여백====", _color, 14, TextAlignment.Center, false, false, false, true));
                }
            }
        }


        // 트랜잭션 설정부분
        private void SetAutoCommit()
        {
            // Turns autocommit back on for the shared connection GVar.Db, so each statement
            // commits on its own again.
            string sSql = string.Empty;

            sSql = "SET AUTOCOMMIT = 1";

            GVar.Db.ExecuteNonQuery(sSql);
        }
        /// <summary>
        /// Turns autocommit off on the shared connection, so later statements stay pending until
        /// SetCommit or SetRollback runs. Every statement sent through GVar.Db in between is
        /// affected.
        /// </summary>
        private void SetUnAutoCommit()
        {
            string sSql = string.Empty;

            sSql = "SET AUTOCOMMIT = 0";

            GVar.Db.ExecuteNonQuery(sSql);
        }
        /// <summary>
        /// Commits everything issued on the shared connection since autocommit was turned off.
        /// </summary>
        private void SetCommit()
        {
            string sSql = string.Empty;

            sSql = "commit";

            GVar.Db.ExecuteNonQuery(sSql);
        }
        /// <summary>
        /// Discards everything issued on the shared connection since autocommit was turned off or
        /// since the last commit.
        /// </summary>
        private void SetRollback()
        {
            string sSql = string.Empty;

            sSql = "rollback";

            GVar.Db.ExecuteNonQuery(sSql);
        }
        
        // 인쇄(디자인) 시 데이터 선택 메서드
        private string PrnSelect_Test()
        {
            // An empty grid selection returns an empty string, which adds no condition.
            string sTmpWhere = string.Empty;

            // Where 절 대입
            foreach (DataRowView _view in dataGrid1.SelectedItems)    // 선택된 행만큼 where 조건을 OR 로 대입
            {
                // Each selected grid row adds one midx/seq pair. The result starts with " or", so
                // it can only be appended after an existing condition that uses the aliases a and
                // b.
                sTmpWhere += string.Format(" or (a.midx = {0} and b.seq = {1})", _view.Row["midx"].ToString(), _view.Row["seq"].ToString());
            }

            return sTmpWhere;
        }
        //--------------------------------------------------------------------------------

        private void btnETaxManage_Nts_Click(object sender, RoutedEventArgs e)
        {
            // Returns without opening anything if the e-tax service login does not succeed.
            if (!ModETax_OpenNet.OPNET_LogIn(this.Owner, false))     // 오픈넷 로그인
                return;

            // Opens the e-tax management screen as an MDI child of the application's main window.
            MdiChildCommon _m = new ETaxV3ManageUC();      // 국세청 팝업
            ((MainWindow)System.Windows.Application.Current.MainWindow).MdiChildShow(_m);
        }

        private void btnETaxManage_Email_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("준비중입니다", "확인");
            return;
        }

        private void GetETaxStartSerial(string _sMidx)
        {
            string sWhere;
            string sSql = "";

            // Reads the office code and the four-digit year of the invoice's write date. These two
            // values scope the serial and book numbers. int.Parse throws if _sMidx is not numeric.
            sSql = "select ocode, FORMAT(writedate,'yyyy') as writedate from sale_tax_m where midx = " + int.Parse(_sMidx);
            DataTable dtTable = GVar.Db.GetDataTable(sSql, true, false);

            int iOCode;
            string sYear;
            // If no invoice row is found, the login user's office and the current year are used
            // instead.
            if (dtTable.Rows.Count == 0)
            {
                iOCode = GVar.LoginUser.OfficeCode;
                sYear = System.DateTime.Now.ToString("yyyy");
            }
            else
            {
                DataRow dtRow = dtTable.Rows[0];
                iOCode = int.Parse(dtRow["ocode"].ToString());
                sYear = dtRow["writedate"].ToString();
            }

            // All three outputs are cleared first, so stale values from an earlier call cannot
            // remain if a lookup below throws.
            m_sTaxSn = string.Empty;
            m_sBookNo = string.Empty;
            m_sIsueNo = string.Empty;

            // Numbering is counted per office and per year, by matching writedate against the year
            // prefix.
            sWhere = " ocode = " + iOCode;
            sWhere += " and writedate like '" + sYear + "%'";

            // 다음 코드 가져오기
            m_sTaxSn = m_dbObject.GetNextCode(sWhere, "taxsn", 6).ToString();

            //다음 책번호 조회
            string m_sNextBookNo = m_dbObject.GetMaxCode(sWhere, "bookno1", 3).ToString();
            // A highest book number of 0 means no book exists yet, so numbering starts at book
            // 001.
            if (int.Parse(m_sNextBookNo) == 0)
            {
                m_sBookNo = "001";
            }
            else
            {
                m_sBookNo = m_sNextBookNo;
            }


            //다음 호수 
            sWhere = sWhere + " and bookno1 = " + int.Parse(m_sBookNo);
            // The next issue number is searched only inside the chosen book.
            m_sNextBookNo = m_dbObject.GetNextCode(sWhere, "bookno2", 3).ToString();
            // An issue number longer than three characters starts a new book. For example, if book
            // 005 yields "1000", the book becomes "006" and the issue number "001".
            if (m_sNextBookNo.Length > 3)   //호수의 길이가 넘을 때 책번호를 +1 해서 보내고 호수를 001로 초기화
            {
                m_sBookNo = (int.Parse(m_sBookNo) + 1).ToString().PadLeft(3, '0');
                m_sNextBookNo = "001";
            }
            m_sIsueNo = m_sNextBookNo;
        }

        // 차변 대변 기초 현황 업데이트
        private void InsertAccountbook_Mast()
        {
            // m_sPrnno is expected to start with a separator, such as ",12,15,12". That gives 12,
            // 15, 12, and Distinct reduces it to 12 and 15, so each invoice is posted once.
            string[] sArr = m_sPrnno.Substring(1).Split(new Char[] { ',' });
            string[] sDistincts = sArr.Distinct<String>().ToArray();

            for (int i = 0; i < sDistincts.Length; i++)
            {
                InsertAccountbook_Det(int.Parse(sDistincts[i]));
            }
        }
        private void InsertAccountbook_Det(int _iNidx)
        {
            string sSql = string.Empty;
            int iTAccountbook_code;
            J3Main.DbObject.AccountBookCreate AccountBook = new J3Main.DbObject.AccountBookCreate(GVar.Db);

            // Each result row is one detail line of invoice _iNidx, joined with that invoice's
            // summed supply amount and VAT and with the customer's code.
            sSql = " select m.midx, d.seq, m.ccode, c.code, d.pname, d.sup_amt, t.sumamt, t.sumvat from (((sale_tax_m as m";
            sSql += " inner join sale_tax_d as d on m.midx = d.midx)";
            sSql += " inner join ";
            sSql += " (select m.midx, sum(sup_amt) as sumamt, sum(vat) as sumvat from sale_tax_m as m";
            sSql += " inner join sale_tax_d as d on m.midx = d.midx";
            sSql += " where m.midx = " + _iNidx;
            sSql += " group by m.midx) as t on m.midx = t.midx)";
            sSql += " inner join account_cust as c on c.ccode = m.ccode) ";
            sSql += " where";
            sSql += " m.midx = " + _iNidx;
            sSql += " order by d.seq";

            DataTable dt = GVar.Db.GetDataTable(sSql, true, false);

            // An invoice with no detail lines, or with no matching customer, gets no accounting
            // master.
            if(dt.Rows.Count == 0)
            {
                return;
            }

            // The accounting master is dated today and belongs to the login user's office, not the
            // invoice's office.
            iTAccountbook_code = AccountBook.CreateMaster(System.DateTime.Today, GVar.LoginUser.OfficeCode);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow _row = dt.Rows[i];

                // The debit line is added once, on the first row, for supply total plus VAT. The
                // (double) casts require these columns to come back as double.
                if (i == 0)
                {
                    AccountBook.AddDetail(AccountBookType.Debit, "10800", (double)_row["sumamt"] + (double)_row["sumvat"], 0, string.Empty, _row["code"].ToString());
                }

                // Each detail line becomes one credit carrying its own supply amount and item
                // name.
                AccountBook.AddDetail(AccountBookType.Credit, "40100", (double)_row["sup_amt"], 0, _row["pname"].ToString(), _row["code"].ToString());

                // The VAT credit is added once, on the last row, so debits equal credits. For
                // example, lines of 100 and 200 with 30 VAT give a debit of 330 and credits of
                // 100, 200 and 30.
                if(i == dt.Rows.Count-1)
                {
                    AccountBook.AddDetail(AccountBookType.Credit, "25500", (double)_row["sumvat"], 0, string.Empty, _row["code"].ToString());
                }

            }

            // Stores the new master code on the invoice, which links the invoice to its accounting
            // entry.
            sSql = "update sale_tax_m set";
            sSql += " accountbook_code = " + iTAccountbook_code;
            sSql += " where";
            sSql += " midx = " + _iNidx;

            GVar.Db.ExecuteNonQuery(sSql);
        }
        private bool DeleteAccountbook(int _iMstIdx)
        {
            J3Main.DbObject.AccountBookCreate AccountBook = new J3Main.DbObject.AccountBookCreate(GVar.Db);

            // Returns whatever DeleteMaster reports for the given master index.
            if (AccountBook.DeleteMaster(_iMstIdx))
                return true;
            else
                return false;
        }

        //201902 configuser setvalue
        private void expander1_Collapsed(object sender, RoutedEventArgs e)
        {
            // Both expander handlers save the current expanded state, so the layout is restored
            // from m_cfgForm next time.
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }

        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }

        private void chkCardExcept_Click(object sender, RoutedEventArgs e)
        {
            // The option is saved before the query runs, so it persists even if the query fails.
            m_cfgForm.SetValue("chkCardExcept", chkCardExcept.IsChecked.ToString());

            //조회버튼 누른걸로 처리
            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        //로그인 초기화
        private void InitEtaxMail()
        {
            // Clears the first three entries of both mail arrays. Both arrays must hold at least
            // three elements.
            for(int i = 0; i < 3; i++)
            {
                m_sEtaxMast[i] = "";
                m_sEtaxDet[i] = "";
            }
        }

        private void cmbCardType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing was deselected, as with a first selection, the handler neither saves
            // the choice nor queries.
            if (e.RemovedItems.Count == 0)
                return;

            m_cfgForm.SetValue("결제구분", cmbCardType.SelectedIndex.ToString());

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cmbPublishType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0)
                return;

            // Saves the publish-type index and then refreshes the list, in the same way as the
            // payment-type combo.
            m_cfgForm.SetValue("발행구분", cmbPublishType.SelectedIndex.ToString());

            btnQuery.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        


        /// <summary>
        /// Fits text into exactly length bytes of the default ANSI encoding. Short text is padded
        /// with spaces on the side chosen by isLeftPad, and long text is cut at a byte boundary.
        /// This keeps fixed-width print boxes aligned when Korean characters take more than one
        /// byte.
        /// </summary>
        private String KorPad(String text, int length, Boolean isLeftPad) 
        {
            if (length == 0)
                return "";
    
            byte[] bytes;
    
            int iLength = 0;
            // The buffer is filled with spaces first, so any byte not overwritten below prints as
            // blank and the result always has length bytes.
            byte[] resultBytes = new byte[length];
    
            for (int i = 0; i < resultBytes.Length; i++)
            {
                resultBytes[i] = Encoding.Default.GetBytes(" ")[0];
            }
    
            // Null text gives a string of length spaces rather than an empty string.
            if (text == null)
            {
                return Encoding.Default.GetString(resultBytes, 0, resultBytes.Length);    
            }
    
            try
            {    
                bytes = Encoding.Default.GetBytes(text);
            }
            catch (Exception)
            {
                return "";    
            }
    
            iLength = bytes.Length;
            // Text that fits is copied to the right end when isLeftPad is true and to the left end
            // otherwise. For example, "AB" with length 5 gives "   AB" or "AB   ".
            if (iLength <= length)
            {    
                if (isLeftPad) 
                {
                    System.Array.Copy(bytes, 0, resultBytes, length - bytes.Length, bytes.Length);
                }
                else
                {
                    System.Array.Copy(bytes, 0, resultBytes, 0, bytes.Length);
                }
            }
            else
            {    
                int cnt = 0;
    
                // This counts the bytes with the high bit set, going backwards from the last kept
                // byte. The count stops at the first byte without the high bit.
                for (int i = length - 1; i >= 0; i--)
                {
                    if ((bytes[i] & 0x80) == 0)
                        break;
                    cnt++;
                }
    
                // An odd count means the last kept byte is half of a two-byte character, so it is
                // blanked instead of printing a broken character. For example, 3 high-bit bytes at
                // the end means the final one is replaced by a space.
                if ((cnt % 2) == 1)
                {
                    bytes[length - 1] = Encoding.Default.GetBytes(" ")[0];	
                }
    
                // Only the first length bytes are kept, so the result is exactly the box's byte
                // width.
                System.Array.Copy(bytes, 0, resultBytes, 0, length);
            }
    
            try 
            {
                return Encoding.Default.GetString(resultBytes, 0, resultBytes.Length);
            } 
            catch (Exception) 
            {    
                return "";    
            }
        }

    }
}
