/*
 * Draws the blank, pre-printed part of a two-copy invoice form onto a print preview page: borders,
 * grid lines and field captions, with no invoice data. Print_Background takes the preview window
 * and appends every line and text item to its Document. It reads the paper style, the free-tax
 * flag and the left and top margins from fields of the control. The same layout is drawn twice,
 * the second copy 148 units lower and in a second colour, with a dashed cut line between them.
 * Paper style 1 gives red and blue, any other value light pink and light blue; only with style 1
 * does the free-tax flag switch to the layout without tax columns.
 */
using System.Windows.Media;
using System.Windows.Controls;
using MjLib;
using MjWpfForms;
using MjWpfForms.ZipCode;
using System.Windows.Shapes;

namespace J3Main
{
    /// <summary>
    /// 미수금관리
    /// </summary>
    public partial class ReceiveTaxManageUC : MdiChildCommon
    {
        #region 인쇄 출력정보

        #region [ 영수증 프린트 ]

        /// <summary>
        /// Adds shapes to the current page of _wnd.Document in a fixed order, returns nothing and
        /// assigns no field. Every coordinate is an offset from the origin x, y, so moving the
        /// origin moves the whole form. A new caption or line needs offsets inside the 172.5 by 122
        /// box of one copy.
        /// </summary>
        void Print_Background(PrintPreviewWindow _wnd)
        {
            // 계산서 폼의 공급자 보관용 색상
            System.Windows.Media.Color cl = Colors.Red;
            // Style 1 uses saturated colours; any other value, including 0 or a negative one,
            // falls to the pale pair. The Red set just above is only a starting value, and one of
            // these two branches always replaces it.
            if (m_iPaperStyle == 1)
                cl = Colors.Red;
            else
                cl = Colors.LightPink;

            // x and y are the top-left corner of the first copy, and h is the distance from one
            // copy's top edge to the next. Each copy's box is 122 tall, so there is a 26 unit gap
            // between the copies.
            double x = 25, y = 8, h = 148;

            // 페이지 좌측정렬
            x += m_dLeftMargin;
            // 페이지 위쪽정렬
            y += m_dUpMargin;

            // 좌우 절취선
            for (double dx = 100; dx < _wnd.pageCanvas.Width; dx = dx + 100)
            {
                // This line is built directly as a WPF Line, so each of its coordinates is passed
                // through Mm2Pixel here. It runs from the page's left edge (0) to x + 185 at
                // height y + 140, inside the gap. With zero margins the first copy ends at 130,
                // the dashed line sits at 148 and the second copy starts at 156.
                Line lnLine = new Line();
                lnLine.X1 = PrintPreviewWindow.Mm2Pixel(0);
                lnLine.Y1 = PrintPreviewWindow.Mm2Pixel(y + 140);
                lnLine.X2 = PrintPreviewWindow.Mm2Pixel(x + 185);
                lnLine.Y2 = PrintPreviewWindow.Mm2Pixel(y + 140);
                lnLine.Stroke = Brushes.Black;

                // The dash pattern draws 4 and skips 3; WPF measures these in multiples of the
                // stroke thickness.
                lnLine.StrokeDashArray = DoubleCollection.Parse("4, 3");
                _wnd.Document.AddLine(lnLine);
            }

            // Printed once per call, just above the first copy. CurrentPageIndex counts from zero,
            // so the first page shows 1.
            _wnd.Document.AddText(_wnd.Text(x, y - 5, "페이지넘버 : " + (_wnd.Document.CurrentPageIndex + 1).ToString(), cl, 10, false));

            // 계산서 공급자용과 보관용 2가지
            for (int i = 0; i < 2; i++)
            {
                // The second pass moves y down by h and switches to the blue pair. y is never
                // reset, so everything below in this pass is laid out from the shifted origin.
                if (i == 1)
                {
                    y += h;
                    if (m_iPaperStyle == 1)
                        cl = Colors.Blue;
                    else
                        cl = Colors.LightBlue;
                }

                // 계산서 테두리
                _wnd.Document.AddLine(_wnd.Line(x, y, x + 172.5, y, cl, 2));
                _wnd.Document.AddLine(_wnd.Line(x, y + 122, x + 172.5, y + 122, cl, 2));
                _wnd.Document.AddLine(_wnd.Line(x, y, x, y + 122, cl, 2));
                _wnd.Document.AddLine(_wnd.Line(x + 172.5, y, x + 172.5, y + 122, cl, 2));

                // 계산서 타이틀
                _wnd.Document.AddLine(_wnd.Line(x + 147, y, x + 147, y + 13, cl, 1));
                // Right-hand title cells: verticals at 147 and 160 split the top 13 units, and the
                // rule at 6.5 splits them into two rows. The short verticals at 151.5, 155.5, 164
                // and 168 divide the lower row into small boxes.
                _wnd.Document.AddLine(_wnd.Line(x + 160, y, x + 160, y + 13, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 147, y + 6.5, x + 172.5, y + 6.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 151.5, y + 6.5, x + 151.5, y + 13, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 155.5, y + 6.5, x + 155.5, y + 13, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 164, y + 6.5, x + 164, y + 13, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 168, y + 6.5, x + 168, y + 13, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 13, x + 172.5, y + 13, cl, 1));

                _wnd.Document.AddText(_wnd.Text(x + 1, y + 8.5, "(별지 제11호 서식)", cl, 10, false));
                // The shorter title is drawn only when the paper style is 1 and the free-tax flag
                // is set; every other case gets the tax-invoice title. The same test recurs below
                // to drop the tax columns and change captions, so all those branches must change
                // together.
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                    _wnd.Document.AddText(_wnd.Text(x + 36, y + 3, "계       산       서", cl, 21, true));
                else
                    _wnd.Document.AddText(_wnd.Text(x + 36, y + 3, "세  금  계  산  서", cl, 21, true));

                _wnd.Document.AddText(_wnd.Text(x + 83.5, y + 3, "(", cl, 21, true));
                // The first pass labels the supplier's copy and the second the recipient's copy.
                // The closing parenthesis sits at 104.5 or 106.5 because the second label is
                // wider.
                if (i == 0)
                {
                    _wnd.Document.AddText(_wnd.Text(x + 86, y + 2, "공  급  자", cl, 15));
                    _wnd.Document.AddText(_wnd.Text(x + 86, y + 6.5, "보  관  용", cl, 15));
                    _wnd.Document.AddText(_wnd.Text(x + 104.5, y + 3, ")", cl, 21, true));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(x + 86, y + 2, "공급받는자", cl, 15));
                    _wnd.Document.AddText(_wnd.Text(x + 85.8, y + 6.5, "보   관   용", cl, 15));
                    _wnd.Document.AddText(_wnd.Text(x + 106.5, y + 3, ")", cl, 21, true));
                }

                _wnd.Document.AddText(_wnd.Text(x + 131.5, y + 0.5, "책 번 호", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 131.5, y + 7, "일련번호", cl, 13.1));

                _wnd.Document.AddText(_wnd.Text(x + 156, y + 0.5, "권", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 168.5, y + 0.5, "호", cl, 14));

                // dsize is the row height of the party block, so its rows start at 13, 21.5, 30
                // and 38.5. The heavy rules at 13 and 30 frame the first two rows. The same
                // variable is reused later as the digit-cell width.
                double dsize = 8.5;
                // 공급자/공급받는자 테두리
                _wnd.Document.AddLine(_wnd.Line(x + 5.5, y + 13, x + 84.5, y + 13, cl, 2));
                _wnd.Document.AddLine(_wnd.Line(x + 5.5, y +  30, x + 84.5, y +  30, cl, 2));
                // Four thin rules for j from 0 to 3. The last one, at 38.5, separates the address
                // row from the business-type row, and the full-width rule at 46.5 closes the
                // block.
                for (int j = 0; j < 4; j++)
                {
                    _wnd.Document.AddLine(_wnd.Line(x + 5.5, y + 13 + (dsize * j), x + 84.5, y + 13 + (dsize * j), cl, 1));
                }

                // The recipient half repeats this structure, spanning 90 to 172.5 instead of 5.5
                // to 84.5.
                _wnd.Document.AddLine(_wnd.Line(x + 90, y + 13, x + 172.5, y + 13, cl, 2));
                _wnd.Document.AddLine(_wnd.Line(x + 90, y + 30, x + 172.5, y + 30, cl, 2));
                for (int j = 0; j < 4; j++)
                {
                    _wnd.Document.AddLine(_wnd.Line(x + 90, y + 13 + (dsize * j), x + 172.5, y + 13 + (dsize * j), cl, 1));
                }
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 46.5, x + 172.5, y + 46.5, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 5.5, y + 13, x + 5.5, y + 30, cl, 2)); //공급자 등록번호 사업자번호
                _wnd.Document.AddLine(_wnd.Line(x + 84.5, y + 13, x + 84.5, y + 30, cl, 2));

                _wnd.Document.AddLine(_wnd.Line(x + 5.5, y + 13, x + 5.5, y + 46.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 21, y + 13, x + 21, y + 46.5, cl, 1));
                // Short verticals from 38.3 to 46.5 box the caption placed at 49 in the bottom
                // row. The pair at 59 and 63.5 does the same for the name caption in rows two and
                // three.
                _wnd.Document.AddLine(_wnd.Line(x + 48.5, y + 38.3, x + 48.5, y + 46.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 53, y + 38.3, x + 53, y + 46.5, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 59, y + 21.5, x + 59, y + 30, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 63.5, y + 21.5, x + 63.5, y + 30, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 84.5, y + 13, x + 84.5, y + 46.5, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 90, y + 13, x + 90, y + 30, cl, 2)); //공급받는자 등록번호 사업자번호
                _wnd.Document.AddLine(_wnd.Line(x + 90, y + 13, x + 90, y + 46.5, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 106, y + 13, x + 106, y + 46.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 133, y + 38.3, x + 133, y + 46.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 137.5, y + 38.3, x + 137.5, y + 46.5, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 144, y + 21.5, x + 144, y + 30, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 148.5, y + 21.5, x + 148.5, y + 30, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 172.5, y + 13, x + 172.5, y + 46.5, cl, 1));

                // 공급받는자/공급자 등록번호,상호(법인명),사업장주소,업태,종목
                _wnd.Document.AddText(_wnd.Text(x + 1, y + 17, "공", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 1, y + 27, "급", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 1, y + 37, "자", cl, 14));
                // Captions use three zones: single characters down the narrow strip from 0 to 5.5,
                // field captions between 5.5 and 21, and open space to the right of 21 for data.
                // The recipient block repeats them shifted by about 85.
                _wnd.Document.AddText(_wnd.Text(x + 6, y + 14.5, "등록번호", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 6.3, y + 21, "상     호", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 6.7, y + 25, "(법인명)", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 6.3, y + 29.8, "사 업 장", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 6.7, y + 33.8, "주    소", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 6.3, y + 39.8, "업     태", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 59.3, y + 21, "성", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 59.3, y + 25, "명", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 79.5, y + 23.5, "(인)", cl, 10));
                _wnd.Document.AddText(_wnd.Text(x + 49, y + 37.9, "종", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 49, y + 41.9, "목", cl, 14));

                _wnd.Document.AddText(_wnd.Text(x + 85.5, y + 17, "공", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 85.5, y + 22, "급", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 85.5, y + 27, "받", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 85.5, y + 32, "는", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 85.5, y + 37, "자", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 90.7, y + 14.5, "등록번호", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 91, y + 21, "상     호", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 91.4, y + 25, "(법인명)", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 91, y + 29.8, "사 업 장", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 91.4, y + 33.8, "주    소", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 91, y + 39.8, "업     태", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 144.2, y + 21, "성", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 144.2, y + 25, "명", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 167, y + 23.5, "(인)", cl, 10));
                _wnd.Document.AddText(_wnd.Text(x + 133.5, y + 37.9, "종", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 133.5, y + 41.9, "목", cl, 14));

                // 년월일, 공급가액 테두리,명칭,비고,세액
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    // Heavy frame of the date and amount band from 46.5 to 64. It ends at 85.5 in
                    // the free-tax layout, which has no tax amount column, and at 127.6 otherwise.
                    _wnd.Document.AddLine(_wnd.Line(x + 0, y + 46.5, x + 85.5, y + 46.5, cl, 2));
                    _wnd.Document.AddLine(_wnd.Line(x + 0, y + 64, x + 85.5, y + 64, cl, 2));
                }
                else 
                {
                    _wnd.Document.AddLine(_wnd.Line(x + 0, y + 46.5, x + 127.6, y + 46.5, cl, 2));
                    _wnd.Document.AddLine(_wnd.Line(x + 0, y + 64, x + 127.6, y + 64, cl, 2));
                }

                // This thin rule at 51 separates the band's header captions from the digit
                // captions. It spans the full width, so it also crosses the remarks area right of
                // the frame.
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 51, x + 172.5, y + 51, cl, 1));

                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                    _wnd.Document.AddLine(_wnd.Line(x + 0, y + 55, x + 85.5, y + 55, cl, 1));
                else
                    _wnd.Document.AddLine(_wnd.Line(x + 0, y + 55, x + 127.6, y + 55, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 64, x + 172.5, y + 64, cl, 1));
                // Date columns: year from 0 to 9.5, month to 18 and day to 26.5. The cell from
                // 26.5 to 39 holds the blank-count caption, and the amount digits start at 39.
                _wnd.Document.AddLine(_wnd.Line(x + 9.5, y + 51, x + 9.5, y + 64, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 18, y + 51, x + 18, y + 64, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 26.5, y + 46.5, x + 26.5, y + 64, cl, 1));

                _wnd.Document.AddLine(_wnd.Line(x + 39, y + 51, x + 39, y + 64, cl, 1));

                // Digit grid: each cell is 4.2 wide starting at 43.5, so line j sits at 43.5 + 4.2
                // * j. For example j = 10 gives 85.5 and j = 20 gives 127.5.
                dsize = 4.2;
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                {
                    // Free-tax layout: 11 lines, j from 0 to 10. Only j = 10, at 85.5, runs up to
                    // 46.5 to close the amount header. The others start at 51, leaving the header
                    // caption one open cell.
                    for (int j = 0; j < 11; j++)
                    {
                        if (j == 10)
                            _wnd.Document.AddLine(_wnd.Line(x + 43.5 + dsize * j, y + 46.5, x + 43.5 + dsize * j, y + 64, cl, 1));
                        else
                            _wnd.Document.AddLine(_wnd.Line(x + 43.5 + dsize * j, y + 51, x + 43.5 + dsize * j, y + 64, cl, 1));
                    }
                    _wnd.Document.AddLine(_wnd.Line(x + 85.5, y + 46.5, x + 85.5, y + 64, cl, 2));
                }
                else
                {
                    // Tax layout: 21 lines covering both amount and tax. j = 10 (85.5) divides
                    // amount from tax and j = 20 (127.5) closes the tax; both run the full band
                    // height, while the others stop at 51.
                    for (int j = 0; j < 21; j++)
                    {
                        if (j == 10 || j == 20)
                            _wnd.Document.AddLine(_wnd.Line(x + 43.5 + dsize * j, y + 46.5, x + 43.5 + dsize * j, y + 64, cl, 1));
                        else
                            _wnd.Document.AddLine(_wnd.Line(x + 43.5 + dsize * j, y + 51, x + 43.5 + dsize * j, y + 64, cl, 1));
                    }
                    // The heavy right edge lies at 127.6, 0.1 beyond the last thin digit line at
                    // 127.5.
                    _wnd.Document.AddLine(_wnd.Line(x + 127.6, y + 46.5, x + 127.6, y + 64, cl, 2));
                }

                _wnd.Document.AddText(_wnd.Text(x + 6.3, y + 46.2, "작     성", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 2.8, y + 50.4, "년", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 11.7, y + 50.4, "월", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 20, y + 50.4, "일", cl, 14));

                _wnd.Document.AddText(_wnd.Text(x + 40, y + 46.2, "공     급     가     액", cl, 14));
                // Digit captions sit in the cells drawn above. The first, at 39.4, fills the 39 to
                // 43.5 cell, and each following one is about 4.2 further right, eleven in all
                // ending at 81.4.
                _wnd.Document.AddText(_wnd.Text(x + 27.5, y + 50.4, "공란수", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 39.4, y + 50.4, "백", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 43.8, y + 50.4, "십", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 48, y + 50.4, "억", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 52.2, y + 50.4, "천", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 56.4, y + 50.4, "백", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 60.6, y + 50.4, "십", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 65, y + 50.4, "만", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 69.2, y + 50.4, "천", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 73.3, y + 50.4, "백", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 77.4, y + 50.4, "십", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 81.4, y + 50.4, "일", cl, 14));

                // The free-tax layout puts only a remarks caption to the right of 85.5. The tax
                // layout adds ten digit captions from 85.8 to 123.3, a tax header, and moves the
                // remarks caption to 140.
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                    _wnd.Document.AddText(_wnd.Text(x + 110, y + 46.2, "비                        고", cl, 14));
                else
                {
                    _wnd.Document.AddText(_wnd.Text(x + 85.8, y + 50.4, "십", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 90, y + 50.4, "억", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 94.2, y + 50.4, "천", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 98.5, y + 50.4, "백", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 102.5, y + 50.4, "십", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 106.8, y + 50.4, "만", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 111, y + 50.4, "천", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 115.2, y + 50.4, "백", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 119.3, y + 50.4, "십", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 123.3, y + 50.4, "일", cl, 14));

                    _wnd.Document.AddText(_wnd.Text(x + 96.5, y + 46.2, "세          액", cl, 14));
                    _wnd.Document.AddText(_wnd.Text(x + 140, y + 46.2, "비          고", cl, 14));
                }

                // 품목명 테두리
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 68, x + 172.5, y + 68, cl, 1));
                // Item table: a header band from 64 to 68, then four item rows 8.5 tall ending at
                // 110.5, where the totals row begins.
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 76.5, x + 172.5, y + 76.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 85, x + 172.5, y + 85, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 93.5, x + 172.5, y + 93.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 102, x + 172.5, y + 102, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 110.5, x + 172.5, y + 110.5, cl, 1));
                // This partial rule at 114.5 splits the five totals cells into a caption strip and
                // a value area. It stops at 133.5, so the last cell on the right keeps its full
                // height for its sentence.
                _wnd.Document.AddLine(_wnd.Line(x + 0, y + 114.5, x + 133.5, y + 114.5, cl, 1));

                // Item columns run from 0 to 172.5: date, item and spec, unit, quantity, unit
                // price and supply amount. The last column starts at 143, and its caption depends
                // on the layout.
                _wnd.Document.AddLine(_wnd.Line(x + 10.9, y + 64, x + 10.9, y + 110.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 63.5, y + 64, x + 63.5, y + 110.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 72, y + 64, x + 72, y + 110.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 89.7, y + 64, x + 89.7, y + 110.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 115, y + 64, x + 115, y + 110.5, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 143, y + 64, x + 143, y + 110.5, cl, 1));
                // Totals row: verticals every 26.5, from 26.5 to 133.5, give five cells for the
                // captions below.
                _wnd.Document.AddLine(_wnd.Line(x + 26.5, y + 110.5, x + 26.5, y + 122, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 53, y + 110.5, x + 53, y + 122, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 79.5, y + 110.5, x + 79.5, y + 122, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 106, y + 110.5, x + 106, y + 122, cl, 1));
                _wnd.Document.AddLine(_wnd.Line(x + 133.5, y + 110.5, x + 133.5, y + 122, cl, 1));
                _wnd.Document.AddText(_wnd.Text(x + 2, y + 63.7, "월일", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 23.6, y + 63.7, "품   목   /   규   격", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 64.4, y + 63.7, "단위", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 76.2, y + 63.7, "수  량", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 96, y + 63.7, "단     가", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 120.3, y + 63.7, "공 급 가 액", cl, 13));
                // Same test as the title: the last item column is labelled remarks in the free-tax
                // layout and tax otherwise. Its grid lines are the same in both layouts.
                if (m_iPaperStyle == 1 && m_bchkFreeTaxForm)
                    _wnd.Document.AddText(_wnd.Text(x + 150.3, y + 63.7, "비       고", cl, 13));
                else
                    _wnd.Document.AddText(_wnd.Text(x + 150.3, y + 63.7, "세       액", cl, 13));

                // 총합계
                _wnd.Document.AddText(_wnd.Text(x + 4.5, y + 110.1, "합 계 금 액", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 32.3, y + 110.1, "현       금", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 58.8, y + 110.1, "수       표", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 85.2, y + 110.1, "어       음", cl, 13));
                _wnd.Document.AddText(_wnd.Text(x + 109.1, y + 110.1, "외 상 미 수 금", cl, 13));

                // Caption for the rightmost totals cell. The run of spaces inside the string
                // leaves a gap within the printed sentence.
                _wnd.Document.AddText(_wnd.Text(x + 136, y + 113.5, "이 금액을           함.", cl, 14));

                // The footer texts sit at y + 122, the bottom border of each copy, so each copy
                // carries its own footer just below its box.
                _wnd.Document.AddText(_wnd.Text(x + 2, y + 122, "샘플소프트 http://vendor.example", cl, 14));
                _wnd.Document.AddText(_wnd.Text(x + 124.8, y + 122, "프로그램 및 용지 문의 : 0000-0000", cl, 11));
            }
        }
        #endregion

        #endregion
    }
}
