/*
 * Lays out a received tax invoice on a print preview window and supports the related database
 * work. Print_Header_Data and Print_Product_Data both read m_dtTable_Print and the form's print
 * options, and each draws the same layout twice, the second copy 148 lower on the page. The header
 * fields come from the first row and the item lines from every row. GetETaxStartSerial fills
 * m_sTaxSn, m_sBookNo and m_sIsueNo for one invoice, and InsertAccountbook_Mast turns the ids in
 * m_sPrnno into accounting book entries linked back to sale_tax_m. KorPad cuts or pads text to a
 * byte width so that it fits the fixed boxes of the form.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

using MjLib;
using MjWpfForms.ZipCode;
using J3Main.BaseClasses;
using J3Main.DbObject;
using ICSharpCode.SharpZipLib.Zip;

namespace J3Main
{
    /// <summary>
    /// 수신세금계산서 관리
    /// </summary>
    public partial class ReceiveTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Draws the header and total fields from row 0 of m_dtTable_Print onto both copies. Each
        /// field is a Border placed at offsets from _x and _y, and optional fields appear only when
        /// their m_bchk option is set.
        /// </summary>
        private void Print_Header_Data(PrintPreviewWindow _wnd)
        {
            System.Windows.Media.Color _front = System.Windows.Media.Colors.Black;
            double _x, _y, _pageGap;
            _x = 25;
            _y = 8;
            _pageGap = 148;

            // The user's margins are applied once here, so every field on both copies moves
            // together with them.
            _x = _x + m_dLeftMargin;
            _y = _y + m_dUpMargin;

            // The table must hold at least one row. Every header value, including the amounts,
            // comes from this first row only.
            DataRow _dr = m_dtTable_Print.Rows[0];

            // Pass 0 draws the upper copy. Pass 1 first moves _y down by _pageGap and then repeats
            // the same offsets for the lower copy.
            for (int i = 0; i < 2; i++)
            {
                if (i == 1)
                    _y = _y + _pageGap;

                string _sTelFaxNo;
                //전화번호 사용에 체크가 되어있는 경우
                if (m_bchk_Phone == true)
                {
                    // The upper copy shows the receiving side's telno/faxno, and the lower copy
                    // shows the sending side's otelno1/ofaxno.
                    if (i == 0)
                    {
                        _sTelFaxNo = "[수신 T:" + _dr["telno"].ToString() + " F:" + _dr["faxno"].ToString() + "]";
                        _wnd.Document.AddBorder(_wnd.Border(_x + 1, _y, 80, 4, _sTelFaxNo, _front, 11, TextAlignment.Left, false, false, false, true));
                    }
                    else
                    {
                        _sTelFaxNo = "[송신 T:" + _dr["otelno1"].ToString() + " F:" + _dr["ofaxno"].ToString() + "]";
                        _wnd.Document.AddBorder(_wnd.Border(_x + 1, _y, 80, 4, _sTelFaxNo, _front, 11, TextAlignment.Left, false, false, false, true));
                    }
                }

                //담당자 사용에 체크되어있는 경우
                if (m_bchkDamDang == true && i == 0)
                {
                    // The person-in-charge line is drawn on the upper copy only, 130 below the top
                    // of that copy.
                    string _sDamdang;
                    _sDamdang = "담당자 : " + _dr["charge_name"].ToString();
                    _wnd.Document.AddBorder(_wnd.Border(_x + 1, _y+130, 80, 5, _sDamdang, _front, 11, TextAlignment.Left, false, false, false, true));
                }

                //책권호 사용에 체크된 경우
                if (m_bchkPrnBookNo == true)
                {
                    // The two parts of the book number go into two boxes, 8 wide, at x+147 and
                    // x+160.
                    _wnd.Document.AddBorder(_wnd.Border(_x + 147, _y, 8, 6.5, _dr["bookno1"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 160, _y, 8, 6.5, _dr["bookno2"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                }

                //도장 사용에 체크되어 있는 경우
                if (m_bchkSeal == true)
                {
                    //도장 이미지 파일이 2가지 인경우 도장종류를 선택가능
                    //사업장에 등록된 도장과, 로컬에 체크된 도장 2가지 인듯
                    if (m_iSealKInd == 0)
                        _wnd.Document.AddBorder(_wnd.Border(_x + 74.5, _y + 18, 15, 15, OfficesTable.GetSealFilePath(GVar.Db, int.Parse(GVar.ConfigPC.GetValue("세금계산서인쇄_사업장설정", GVar.LoginUser.OfficeCode.ToString()))), _front, 14, TextAlignment.Center, false, true, false, true));
                    else
                        _wnd.Document.AddBorder(_wnd.Border(_x + 74.5, _y + 18, 15, 15, GVar.ConfigPC.GetValue("세금계산서인쇄_도장", "").ToString(), _front, 14, TextAlignment.Center, false, true, false, true));
                }

                //일련번호 사용에 체크되어 있는 경우
                double _gap = 4.2;
                // taxsn is drawn one character per box, with the boxes 4.2 apart, so the text must
                // be at least six characters long. For example, box 5 sits at x+147+21.
                if (m_bchkPrnSerial == true)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        _wnd.Document.AddBorder(_wnd.Border(_x + 147 + (_gap * j), _y + 6.5, 4.2, 6, _dr["taxsn"].ToString().Substring(j, 1), _front, 14, TextAlignment.Center, false, false, false, true));
                    }
                }

                //공급자사업장출력에 체크되어있는 경우
                if (m_bchkCPPrn == true)
                {
                    // The supplier block uses the o-prefixed columns. Each text field goes through
                    // KorPad with a byte width matched to its box, so long names are cut and short
                    // ones are padded on the right with spaces.
                    _wnd.Document.AddBorder(_wnd.Border(_x + 21.5, _y + 13, 62.5, 9, _dr["ocomp_sn"].ToString(), _front, 16, TextAlignment.Center, true, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 21.5, _y + 20.8, 38, 9, KorPad(_dr["ocomp_name"].ToString(), 43,false), _front, 12, TextAlignment.Left, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 63.8, _y + 20.8, 16, 9, KorPad(_dr["oceo_name"].ToString(), 20,false), _front, 12, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 21.5, _y + 29.5, 62.5, 9, KorPad(_dr["oaddr"].ToString(), 78,false) , _front, 12, TextAlignment.Left, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 21.5, _y + 37.62, 27, 9, KorPad(_dr["obiz_status"].ToString(), 32, false), _front, 12, TextAlignment.Left, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 53.5, _y + 37.62, 31, 9, KorPad(_dr["obiz_item"].ToString(), 37, false), _front, 12, TextAlignment.Left, false, false, false, true));
                }

                //공급받는자사업자등록번호
                _wnd.Document.AddBorder(_wnd.Border(_x + 106.5, _y + 13, 66, 9, _dr["comp_sn"].ToString(), _front, 16, TextAlignment.Center, true, false, false, true));
                // The receiver block is always drawn and uses the same layout as the supplier
                // block, with byte widths sized to its slightly wider boxes.
                _wnd.Document.AddBorder(_wnd.Border(_x + 106.5, _y + 20.8, 38, 9, KorPad(_dr["comp_name"].ToString(), 45, false), _front, 12, TextAlignment.Left, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(_x + 149, _y + 20.8, 18, 9, KorPad(_dr["ceo_name"].ToString(), 20, false), _front, 12, TextAlignment.Center, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(_x + 106.5, _y + 29.5, 66, 9, KorPad(_dr["addr"].ToString(), 82, false), _front, 12, TextAlignment.Left, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(_x + 106.5, _y + 37.62, 27, 9, KorPad(_dr["biz_status"].ToString(), 32, false), _front, 12, TextAlignment.Left, false, false, false, true));
                _wnd.Document.AddBorder(_wnd.Border(_x + 138, _y + 37.62, 34.5, 9, KorPad(_dr["biz_item"].ToString(), 40, false), _front, 12, TextAlignment.Left, false, false, false, true));
                
                //출력일자
                if (m_iPrintDateType == 1)
                {
                    // Print date type 1 prints year, month and day. Type 2 leaves out the day, and
                    // any other value prints no date.
                    _wnd.Document.AddBorder(_wnd.Border(_x, _y + 55, 9.3, 8.5, _dr["writeyear"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 9.8, _y + 55, 7.9, 8.5, _dr["writemonth"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 18.2, _y + 55, 8, 8.5, _dr["writeyday"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                }
                else if (m_iPrintDateType == 2)
                {
                    _wnd.Document.AddBorder(_wnd.Border(_x, _y + 55, 9.3, 8.5, _dr["writeyear"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                    _wnd.Document.AddBorder(_wnd.Border(_x + 9.8, _y + 55, 7.9, 8.5, _dr["writemonth"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
                }

                int _length = 0;
                // This computes the count of blank leading places in the 11-place supply amount.
                // int.Parse drops leading zeros or spaces, so only significant digits are counted.
                // For example, text "00001500000" parses to 1500000, which has 7 digits, so 4 is
                // printed.
                _length = 11 - int.Parse(_dr["total_sup"].ToString()).ToString().Length;

                _wnd.Document.AddBorder(_wnd.Border(_x + 27, _y + 55, 11.5, 8.5, _length.ToString(), _front, 14, TextAlignment.Center, false, false, false, true));

                _gap = 4.25;
                for (int j = 0; j < 11; j++)
                {
                    // The raw total_sup text is split into 11 single-character boxes, so it must
                    // be at least 11 characters long.
                    _wnd.Document.AddBorder(_wnd.Border(_x + 39 + (_gap * j), _y + 55, 4, 8.5, _dr["total_sup"].ToString().Substring(j, 1), _front, 14, TextAlignment.Center, false, false, false, true));
                }
                // VAT digits are skipped only for paper style 1 combined with the free-tax form
                // option. With m_bchkTaxZero set they are printed even when VAT is zero; otherwise
                // they are printed only when total_vat parses to a non-zero value. Either way, ten
                // characters of total_vat are read.
                if (m_iPaperStyle != 1 || m_bchkFreeTaxForm == false)
                {
                    if (m_bchkTaxZero == true)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            _wnd.Document.AddBorder(_wnd.Border(_x + 85.5 + (_gap * j), _y + 55, 4, 8.5, _dr["total_vat"].ToString().Substring(j, 1), _front, 14, TextAlignment.Center, false, false, false, true));
                        }
                    }
                    else if (_dr["total_vat"] != null && double.Parse(_dr["total_vat"].ToString()) != 0)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            _wnd.Document.AddBorder(_wnd.Border(_x + 85.5 + (_gap * j), _y + 55, 4, 8.5, _dr["total_vat"].ToString().Substring(j, 1), _front, 14, TextAlignment.Center, false, false, false, true));
                        }
                    }
                }

                //비고 사용에 체크되어 있는 경우
                if (m_bchkPrintBigo == true)
                {
                    // The remarks text is cut or padded to 84 bytes to fit the 44.5-wide box.
                    _wnd.Document.AddBorder(_wnd.Border(_x + 127.8, _y + 51, 44.5, 12.7, KorPad(_dr["remarks"].ToString(), 84, false), _front, 12, TextAlignment.Left, false, false, false, true));
                }

                //합계금액
                _wnd.Document.AddBorder(_wnd.Border(_x + 1, _y + 114.5, 25, 7, "￦" + _wnd.SetComma(_dr["total"].ToString()), _front, 12, TextAlignment.Right, false, false, false, true));

                //현금
                _wnd.Document.AddBorder(_wnd.Border(_x + 27, _y + 114.5, 25.5, 7, "", _front, 12, TextAlignment.Right, false, false, false, true));
                //수표
                _wnd.Document.AddBorder(_wnd.Border(_x + 53.8, _y + 114.5, 25.5, 7, "", _front, 12, TextAlignment.Right, false, false, false, true));
                //어음
                _wnd.Document.AddBorder(_wnd.Border(_x + 80, _y + 114.5, 25.5, 7, "", _front, 12, TextAlignment.Right, false, false, false, true));
                //외상미수금
                _wnd.Document.AddBorder(_wnd.Border(_x + 107, _y + 114.5, 26, 7, "", _front, 12, TextAlignment.Right, false, false, false, true));

                // recved_name goes into the 14.5-wide box near the bottom of each copy, 2 above
                // the payment row.
                _wnd.Document.AddBorder(_wnd.Border(_x + 152, _y + 112.5, 14.5, 7, _dr["recved_name"].ToString(), _front, 14, TextAlignment.Center, false, false, false, true));
            }
        }

        /// <summary>
        /// Draws the item lines from every row of m_dtTable_Print on both copies. The form has four
        /// item slots. With fewer than four rows each row gets its own slot; otherwise rows 0 to 2
        /// are drawn one by one and every row from index 3 on is merged into the fourth slot. An
        /// end-of-items marker follows the last slot used.
        /// </summary>
        private void Print_Product_Data(PrintPreviewWindow _wnd)
        {
            System.Windows.Media.Color _front = System.Windows.Media.Colors.Black;
            double _x, _y, _pageGap;
            _x = 25;
            _y = 8;
            _pageGap = 148;

            //좌우 공급하는 자는 건수 4를 기준으로 삼는다.

            _x = _x + m_dLeftMargin;
            _y = _y + m_dUpMargin;

            int _iCount = 0;
            _iCount = m_dtTable_Print.Rows.Count;

            //4건을 넘으면 4번째 행부터 합산하여 한 줄로 출력할 변수
            double lastQty = 0;
            // These accumulators for the merged fourth slot live outside the copy loop. The j == 3
            // branch assigns them rather than adding, so the second copy starts again from row 3's
            // values.
            double lastPrice = 0;
            double lastSupAmt = 0;
            double lastVat = 0;
            string lastDealDate = string.Empty;
            string lastPname = string.Empty;
            string _sDealDate = string.Empty;
            for (int i = 0; i < 2; i++)
            {
                if (i == 1)
                    _y = _y + _pageGap;

                // Each item line sits 8.5 below the one before it, starting at 67.5 below the top
                // of the copy.
                double _space = 8.5;
                for (int j = 0; j < _iCount; j++)
                {
                    DataRow _dr = m_dtTable_Print.Rows[j];

                    //공급내역 일자 숨기기.....
                    if (m_iDealDateType == 0)
                    {
                        // Deal date type 0 hides the date, type 1 shows dealdate, and type 2 shows
                        // dealmonth with a month suffix. Any other value keeps the text from the
                        // previous row, which starts out empty.
                        _sDealDate = string.Empty;
                    }
                    else if (m_iDealDateType == 1)
                    {
                        _sDealDate = _dr["dealdate"].ToString();
                    }
                    else if (m_iDealDateType == 2)
                    {
                        _sDealDate = _dr["dealmonth"].ToString() + "월";
                    }

                    // With exactly four rows the condition fails for row 3, so that row goes
                    // through the merged path: it is printed alone in slot 4, with no "외 n건"
                    // suffix and with blank unit and price.
                    if (j < 3 || _iCount < 4) //4건 이하는 모두, 초과시 3건까지 개별 출력
                    {
                        _wnd.Document.AddBorder(_wnd.Border(_x + 0.8, _y + 67.5 + (_space * j), 9.5, 9, _sDealDate, _front, 12, TextAlignment.Center, false, false, false, true));
                        _wnd.Document.AddBorder(_wnd.Border(_x + 11.5, _y + 67.5 + (_space * j), 52, 9, _dr["pname"].ToString(), _front, m_dFontSize, TextAlignment.Left, false, false, false, true));
                        _wnd.Document.AddBorder(_wnd.Border(_x + 63.5, _y + 67.5 + (_space * j), 8, 9, _dr["unit"].ToString(), _front, 12, TextAlignment.Center, false, false, false, true));
                        // Quantity and price are left blank when the formatted value is exactly
                        // "0". Supply amount is always printed.
                        _wnd.Document.AddBorder(_wnd.Border(_x + 72.5, _y + 67.5 + (_space * j), 16.5, 9, _wnd.SetComma(_dr["qty"].ToString()).Equals("0") ? string.Empty : _wnd.SetComma(_dr["qty"].ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                        _wnd.Document.AddBorder(_wnd.Border(_x + 90, _y + 67.5 + (_space * j), 24.5, 9, _wnd.SetComma(_dr["price"].ToString()).Equals("0") ? string.Empty : _wnd.SetComma(_dr["price"].ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                        _wnd.Document.AddBorder(_wnd.Border(_x + 115.5, _y + 67.5 + (_space * j), 27, 9, _wnd.SetComma(_dr["sup_amt"].ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
              
                        // The same VAT rule as the header total applies to each line: it is hidden
                        // for paper style 1 with the free-tax form, forced with m_bchkTaxZero, and
                        // otherwise printed only when non-zero.
                        if (m_iPaperStyle != 1 || m_bchkFreeTaxForm == false)
                        {
                            if (m_bchkTaxZero == true)
                            {
                                _wnd.Document.AddBorder(_wnd.Border(_x + 143.5, _y + 67.5 + (_space * j), 28.5, 9, _wnd.SetComma(_dr["vat"].ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                            }
                            else if (_dr["vat"] != null && double.Parse(_dr["vat"].ToString()) != 0)
                            {
                                _wnd.Document.AddBorder(_wnd.Border(_x + 143.5, _y + 67.5 + (_space * j), 28.5, 9, _wnd.SetComma(_dr["vat"].ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                            }
                        }
                    }
                    else
                    {
                        // Row 3 seeds the merged line with its own name and values. Each later row
                        // adds its quantity, price, supply amount and VAT to them.
                        if (j == 3)
                        {
                            if (m_iDealDateType == 0)
                            {
                                lastDealDate = string.Empty;
                            }
                            else if (m_iDealDateType == 1)
                            {
                                lastDealDate = _dr["dealdate"].ToString();
                            }
                            else if (m_iDealDateType == 2)
                            {
                                lastDealDate = _dr["dealmonth"].ToString() + "월";
                            }
                            lastPname = _dr["pname"].ToString();
                            lastQty = double.Parse(_dr["qty"].ToString());
                            lastPrice = double.Parse(_dr["price"].ToString());
                            lastSupAmt = double.Parse(_dr["sup_amt"].ToString());
                            lastVat = double.Parse(_dr["vat"].ToString());
                        }
                        else
                        {
                            // A later row also overwrites the date, so the merged line shows the
                            // date of the last row.
                            if (m_iDealDateType == 0)
                            {
                                lastDealDate = string.Empty;
                            }
                            else if (m_iDealDateType == 1)
                            {
                                lastDealDate = _dr["dealdate"].ToString();
                            }
                            else if (m_iDealDateType == 2)
                            {
                                lastDealDate = _dr["dealmonth"].ToString() + "월";
                            }
                            lastQty += double.Parse(_dr["qty"].ToString());
                            lastPrice += double.Parse(_dr["price"].ToString());
                            lastSupAmt += double.Parse(_dr["sup_amt"].ToString());
                            lastVat += double.Parse(_dr["vat"].ToString());
                        }
                        // The merged line is drawn only once the last row has been added, always
                        // in slot 3, the fourth line.
                        if (j == (_iCount - 1))
                        {
                            if (_iCount - 4 != 0)
                            {
                                // The merged line shows row 3's name followed by a count of the
                                // other merged rows. For example, with 6 rows, rows 3, 4 and 5 are
                                // merged and the text reads "<row 3 name>외 2건".
                                lastPname = lastPname + "외 " + (_iCount - 4).ToString() + "건";
                            }
                            _wnd.Document.AddBorder(_wnd.Border(_x + 0.8, _y + 67.5 + (_space * 3), 9.5, 9, lastDealDate, _front, 12, TextAlignment.Center, false, false, false, true));
                            _wnd.Document.AddBorder(_wnd.Border(_x + 11.5, _y + 67.5 + (_space * 3), 52, 9, lastPname, _front, m_dFontSize, TextAlignment.Left, false, false, false, true));
                            // Unit and unit price are left blank on the merged line because it
                            // stands for several rows.
                            _wnd.Document.AddBorder(_wnd.Border(_x + 63.5, _y + 67.5 + (_space * 3), 8, 9, "", _front, 12, TextAlignment.Center, false, false, false, true));
                            _wnd.Document.AddBorder(_wnd.Border(_x + 72.5, _y + 67.5 + (_space * 3), 16.5, 9, _wnd.SetComma(lastQty.ToString()).Equals("0") ? string.Empty : _wnd.SetComma(lastQty.ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                            _wnd.Document.AddBorder(_wnd.Border(_x + 90, _y + 67.5 + (_space * 3), 24.5, 9, "", _front, 12, TextAlignment.Right, false, false, false, true));
                            _wnd.Document.AddBorder(_wnd.Border(_x + 115.5, _y + 67.5 + (_space * 3), 27, 9, _wnd.SetComma(lastSupAmt.ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                            if (m_iPaperStyle != 1 || m_bchkFreeTaxForm == false)
                            {
                                if (m_bchkTaxZero == true)
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(_x + 143.5, _y + 67.5 + (_space * 3), 28.5, 9, _wnd.SetComma(lastVat.ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                                }
                                else if (lastVat != 0)
                                {
                                    _wnd.Document.AddBorder(_wnd.Border(_x + 143.5, _y + 67.5 + (_space * 3), 28.5, 9, _wnd.SetComma(lastVat.ToString()), _front, 12, TextAlignment.Right, false, false, false, true));
                                }
                            }
                        }
                    }
                }
            
                // The marker goes just below the last slot used. For example, 2 rows put it at
                // 67.5 + 17; four or more rows put it below the fourth slot, at 67.5 + 34.
                if (_iCount < 4)
                    _wnd.Document.AddBorder(_wnd.Border(_x + 11 , _y + 67.5 + (_space * _iCount) , 52 , 9, "====이하여백====", _front, 14,TextAlignment.Center, false, false, false, true));
                else
                    _wnd.Document.AddBorder(_wnd.Border(_x + 11, _y + 67.5 + (_space * 4), 52, 9, "====이하여백====", _front, 14, TextAlignment.Center, false, false, false, true));
            }
        }

        /// <summary>
        /// SET AUTOCOMMIT is a session setting, so it applies to the connection GVar.Db runs it on.
        /// SetUnAutoCommit, SetCommit and SetRollback below work the same way through plain
        /// statements.
        /// </summary>
        private void SetAutoCommit()
        {
            String _sQuery = String.Empty;
            _sQuery = "SET AUTOCOMMIT = 1";
            GVar.Db.ExecuteNonQuery(_sQuery);
        }

        private void SetUnAutoCommit()
        {
            String _sQuery = String.Empty;
            _sQuery = "SET AUTOCOMMIT = 0";
            GVar.Db.ExecuteNonQuery(_sQuery);
        }

        private void SetCommit()
        {
            String _sQuery = String.Empty;
            _sQuery = "commit";
            GVar.Db.ExecuteNonQuery(_sQuery);

        }

        private void SetRollback()
        {
            String _sQuery = String.Empty;
            _sQuery = "rollback";
            GVar.Db.ExecuteNonQuery(_sQuery);
        }


        /// <summary>
        /// Builds one OR clause per selected grid row, matching midx on alias a and seq on alias b.
        /// For example, rows (10,1) and (10,2) give " or (a.midx = 10 and b.seq = 1) or (a.midx =
        /// 10 and b.seq = 2)". Each clause starts with " or ", so the result must follow an
        /// existing condition, and an empty selection returns an empty string.
        /// </summary>
        private string PrnSelect_Test()
        {

            string _sql = string.Empty;

            foreach (DataRowView dr in this.dataGrid1.SelectedItems)
            {
                _sql += string.Format(" or (a.midx = {0} and b.seq = {1})", dr.Row["midx"].ToString(), dr.Row["seq"].ToString());
            }
            return _sql;
        }

        #region 전자세금계산서 발행

#region Nts
        /// <summary>
        /// The OpenNet login must succeed first; if it fails, nothing is opened. Otherwise a new
        /// ETaxV3ManageUC is shown as a child of the main window, which must be a MainWindow.
        /// </summary>
        private void btnETaxManage_Nts_Click(object sender, RoutedEventArgs e) {

			//로그인을 하고 들어간다!!!!!!!
            if (ModETax_OpenNet.OPNET_LogIn(this.Owner, false) == false)
                return;
            
            MdiChildCommon _frm = new ETaxV3ManageUC();
			((MainWindow)Application.Current.MainWindow).MdiChildShow(_frm);
        }
#endregion

#region Email 
        /// <summary>
        /// The email issuing button only shows a not-ready message.
        /// </summary>
        private void btnETaxManage_Email_Click(object sender, RoutedEventArgs e) {
			MessageBox.Show("준비중입니다","확인");
		}
#endregion
#endregion

        /// <summary>
        /// Finds the next tax serial, book number and issue number for invoice _sMidx, counted
        /// within that invoice's office and write year. When sale_tax_m has no row for the id, the
        /// login office and the current year are used instead.
        /// </summary>
        private void GetETaxStartSerial(string _sMidx)
        {
            string _sWhere;
            string sCk_Code = "";

            // int.Parse makes a non-numeric id throw before the query is built.
            sCk_Code = "select ocode, FORMAT(writedate,'yyyy') as writedate from sale_tax_m where midx = " + int.Parse(_sMidx);
            DataTable dtMaster = GVar.Db.GetDataTable(sCk_Code, true, false);

            string _sOfficeCode;
            string _sWriteYear;
            if (dtMaster.Rows.Count == 0)
            {
                _sOfficeCode = GVar.LoginUser.OfficeCode.ToString();
                _sWriteYear = DateTime.Now.ToString("yyyy");
            }
            else
            {
                DataRow _dr = dtMaster.Rows[0];
                // Parsing and re-printing ocode drops any leading zeros so that it matches the
                // numeric comparison in the where clause.
                _sOfficeCode = int.Parse(_dr["ocode"].ToString()).ToString();
                _sWriteYear = _dr["writedate"].ToString();
            }

            m_sTaxSn = string.Empty;
            m_sBookNo = string.Empty;
            m_sIsueNo = string.Empty;

            _sWhere = " ocode = " + _sOfficeCode;
            _sWhere = _sWhere + " and writedate like '" + _sWriteYear + "%'";

            // The tax serial is requested at width 6 under the same office-and-year filter as the
            // book numbers.
            m_sTaxSn = m_dbObject.GetNextCode(_sWhere, "taxsn", 6).ToString();


            string _sNextCodeWhere = _sWhere;
            string _sTempCode;
            _sTempCode = m_dbObject.GetMaxCode(_sNextCodeWhere, "bookno1", 3).ToString();
            // A maximum book number of 0 means no book exists yet for that office and year, so
            // numbering starts at "001". Otherwise the current highest book is kept and its issue
            // numbers continue.
            if (int.Parse(_sTempCode) == 0)
            {
                m_sBookNo = "001";
            }
            else
            {
                m_sBookNo = _sTempCode;
            }

            // int.Parse turns a padded book number such as "001" into 1 for the bookno1
            // comparison.
            _sNextCodeWhere = _sNextCodeWhere + " and bookno1 = " + int.Parse(m_sBookNo);
            _sTempCode = m_dbObject.GetNextCode(_sNextCodeWhere, "bookno2", 3).ToString();
            // When the returned issue code is longer than three characters, as 1000 would be, the
            // book is full. For example, book "004" then becomes "005" and the issue number
            // restarts at "001".
            if (_sTempCode.Length > 3)
            {
                m_sBookNo = (int.Parse(m_sBookNo) + 1).ToString().PadLeft(3, '0');
                _sTempCode = "001";
            }
            m_sIsueNo = _sTempCode;
        }

        /// <summary>
        /// m_sPrnno holds invoice ids after a leading separator character, which Substring(1)
        /// drops; it must be non-empty. Distinct makes each invoice get one entry. For example,
        /// ",12,15,12" posts invoices 12 and 15 once each.
        /// </summary>
        private void InsertAccountbook_Mast()
        {
            string[] _sArr = m_sPrnno.Substring(1).Split(',');
            string[] _sDistincts = _sArr.Distinct().ToArray();
            for (int i = 0; i < _sDistincts.Length; i++)
            {
                InsertAccountbook_Det(int.Parse(_sDistincts[i]));
            }
        }

        /// <summary>
        /// Creates one accounting book master for invoice _iNidx and adds balanced details to it.
        /// The query returns one row per detail line in seq order, each carrying the invoice totals
        /// sumamt and sumvat from the grouped subquery. An invoice with no detail rows or no
        /// matching account_cust row returns before any master is created.
        /// </summary>
        private void InsertAccountbook_Det(int _iNidx)
        {
            string _sQuery = string.Empty;
            int _iMstIdx;
            AccountBookCreate _abc = new AccountBookCreate(GVar.Db);

            _sQuery = " select m.midx, d.seq, m.ccode, c.code, d.pname, d.sup_amt, t.sumamt, t.sumvat from (((sale_tax_m as m ";
            _sQuery = _sQuery + " inner join sale_tax_d as d on m.midx = d.midx) ";
            _sQuery = _sQuery + " inner join ";
            _sQuery = _sQuery + " (select m.midx, sum(sup_amt) as sumamt, sum(vat) as sumvat from sale_tax_m as m ";
            _sQuery = _sQuery + " inner join sale_tax_d as d on m.midx = d.midx ";
            _sQuery = _sQuery + " where m.midx = " + _iNidx;
            _sQuery = _sQuery + " group by m.midx) as t on m.midx = t.midx) ";
            _sQuery = _sQuery + " inner join account_cust as c on c.ccode = m.ccode) ";
            _sQuery = _sQuery + " where";
            _sQuery = _sQuery + " m.midx = " + _iNidx;
            _sQuery = _sQuery + " order by d.seq";

            DataTable _dt = GVar.Db.GetDataTable(_sQuery, true, false);
            if (_dt.Rows.Count == 0)
                return;

            // The master is dated today and belongs to the login user's office, whatever the
            // invoice's own date or office.
            _iMstIdx = _abc.CreateMaster(DateTime.Today, GVar.LoginUser.OfficeCode);

            for (int i = 0; i < _dt.Rows.Count; i++)
            {
                DataRow _dr = _dt.Rows[i];
                if (i == 0)
                {
                    // The first row adds the single debit of supply plus VAT. For example, lines
                    // of 100000 and 50000 with 15000 VAT give a debit of 165000 against credits of
                    // 100000, 50000 and 15000. The direct casts unbox, so these columns must come
                    // back as double.
                    _abc.AddDetail(AccountBookType.Debit, "10800", (double)_dr["sumamt"] + (double)_dr["sumvat"], 0, string.Empty, _dr["code"].ToString());
                }
                // Each detail line is credited with its own supply amount and product name, so the
                // line credits add up to sumamt.
                _abc.AddDetail(AccountBookType.Credit, "40100", (double)_dr["sup_amt"], 0, _dr["pname"].ToString(), _dr["code"].ToString());
                if (i == _dt.Rows.Count - 1)
                {
                    // The last row adds the VAT credit, which balances the debit that was added on
                    // the first row.
                    _abc.AddDetail(AccountBookType.Credit, "25500", (double)_dr["sumvat"], 0, string.Empty, _dr["code"].ToString());
                }
            }

            // Stores the new master id on the invoice as accountbook_code.
            _sQuery = "update sale_tax_m set";
            _sQuery = _sQuery + " accountbook_code = " + _iMstIdx;
            _sQuery = _sQuery + " where";
            _sQuery = _sQuery + " midx = " + _iNidx;

            GVar.Db.ExecuteNonQuery(_sQuery);
        }

        /// <summary>
        /// Returns the result of DeleteMaster for the given master id.
        /// </summary>
        private bool DeleteAccountbook(int _iMstIdx)
        {
            AccountBookCreate _abc = new AccountBookCreate(GVar.Db);

            if (_abc.DeleteMaster(_iMstIdx) == true)
                return true;

            return false;
        }

        #region EventHandler
        private void expander1_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both handlers save the current IsExpanded text ("True" or "False") under the key
            // "expander1".
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }

        private void expander1_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            m_cfgForm.SetValue("expander1", expander1.IsExpanded.ToString());
        }
        #endregion

        /// <summary>
        /// Clears the first three slots of m_sEtaxMast and m_sEtaxDet, so both arrays need at least
        /// three elements.
        /// </summary>
        private void InitEtaxMail()
        {
            for (int i = 0; i < 3; i++)
            {
                m_sEtaxMast[i] = "";
                m_sEtaxDet[i] = "";
            }
        }

        /// <summary>
        /// Returns text cut or padded to exactly length bytes in Encoding.Default, using the byte
        /// count as printed width. Under a double-byte code page each Korean character counts as
        /// two. isLeftPad puts the padding before the text instead of after it.
        /// </summary>
        private string KorPad(string text, int length, bool isLeftPad)
        {
            // A length of 0 gives an empty string, and a null text gives length spaces.
            if (length == 0)
                return "";

            int inByteSize;
            byte[] basebytes;
            byte[] bytesPadText = new byte[length];
            int i;
            // The output buffer starts as all spaces, so any part not overwritten by text becomes
            // padding.
            for (i = 0; i < bytesPadText.Length; i++)
                bytesPadText[i] = Encoding.Default.GetBytes(" ")[0];

            if (text == null)
                return Encoding.Default.GetString(bytesPadText, 0, bytesPadText.Length);

            try {
                basebytes = Encoding.Default.GetBytes(text);
            } catch (Exception) { return ""; }

            inByteSize = basebytes.Length;

            // Text that fits is copied to the end of the buffer for left padding, or to the start
            // for right padding. For example, "AB" with length 5 and right padding gives "AB   ".
            if (inByteSize <= length) {
                if (isLeftPad) {
                    Array.Copy(basebytes, 0, bytesPadText, length - basebytes.Length, basebytes.Length);
                }
                else {
                    Array.Copy(basebytes, 0, bytesPadText, 0, basebytes.Length);
                }
            }
            else {
                int highByteRun = 0;
                // Counts the run of high-bit bytes that ends at the cut. An odd count means the
                // last kept byte is the first half of a two-byte character, so it is replaced with
                // a space instead of leaving half a character. Example: length 5 with five
                // high-bit bytes in a row gives a run of 5, so byte 4 becomes a space and two whole
                // characters remain.
                for (int j = length - 1 ; j >= 0; j--)
                {
                    if ((basebytes[j] & 0x80) == 0)
                        break;
                    highByteRun++;
                }

                if (highByteRun % 2 == 1)
                    basebytes[length - 1] = Encoding.Default.GetBytes(" ")[0];
                // After the possible space replacement only the first length bytes are kept, so
                // the buffer needs no padding.
                Array.Copy(basebytes, 0, bytesPadText, 0, length);
            }

            try {
                // Any failure to decode the padded bytes returns an empty string.
                return Encoding.Default.GetString(bytesPadText, 0, bytesPadText.Length);
            } catch (Exception) { return ""; }
        }
    }
}
