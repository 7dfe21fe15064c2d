/*
 * Draws the fixed, preprinted part of a two-copy invoice form onto the current print-preview page,
 * so that a later pass can write the data values into the cells. The single method picks a colour
 * from m_iPaperStyle and shifts the drawing by the user margins. It draws a dashed divider and a
 * page-number label once, then draws the same frame, header, party blocks, amount grid, item table
 * and totals row twice. The second copy sits 148 units lower and uses a blue shade. The
 * combination of m_iPaperStyle == 1 with m_bchkFreeTaxForm switches the layout to a variant with
 * no tax-amount columns.
 */
using MjLib;
using MjLib.DB;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace J3Main
{
    public partial class SaleTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Every shape and label is added to _wnd.Document in the order drawn, and nothing is
        /// returned. All coordinates below are offsets from ofsX/ofsY, so moving the whole form
        /// only needs the base offsets or margins changed.
        /// </summary>
        private void Print_Background(PrintPreviewWindow _wnd)
        {
            // Colour of the first copy; it is replaced by a blue shade before the second copy is
            // drawn, so both copies share this one variable.
            Color lineColor;

            // Paper style 1 gets the saturated red, and any other value, including 0 or unexpected
            // numbers, falls through to the lighter pink.
            if (m_iPaperStyle == 1)
            {
                lineColor = Colors.Red;
            }
            else
            {
                lineColor = Colors.LightPink;
            }

            // Fixed base position of the form's top-left corner before margins; the text and line
            // calls take these form units directly, unlike the dashed divider below, which
            // converts through Mm2Pixel itself.
            double ofsX = 25;
            double ofsY = 8;
            // Vertical distance between the two copies. With a frame 122 tall, this leaves a
            // 26-unit band between them for the footer text and the dashed divider.
            double dOffSet = 148;

            // User margins are added once, here, so every later coordinate shifts with them. For
            // example, m_dLeftMargin = 5 gives ofsX = 30, and the right frame edge then lands at
            // 202.5.
            ofsX += m_dLeftMargin;
            ofsY += m_dUpMargin;

            // The loop count depends only on the canvas width (width 650 gives 6 passes for i =
            // 100..600), but i is not used in the coordinates, so every pass adds a line at the
            // same place.
            for (double i = 100; i < _wnd.pageCanvas.Width; i += 100)
            {
                Line line = new Line();
                line.X1 = PrintPreviewWindow.Mm2Pixel(0);
                // The divider sits at ofsY + 140, which falls between the first copy's bottom edge
                // (ofsY + 122) and the second copy's top (ofsY + 148).
                line.Y1 = PrintPreviewWindow.Mm2Pixel((ofsY + 140));
                // The line runs from the page's left edge (x = 0, not ofsX) to 12.5 units past the
                // frame's right edge, so it spans the left margin as well.
                line.X2 = PrintPreviewWindow.Mm2Pixel((ofsX + 185));
                line.Y2 = PrintPreviewWindow.Mm2Pixel((ofsY + 140));
                line.Stroke = Brushes.Black;
                // WPF reads dash arrays in multiples of the stroke thickness, so "4, 3" gives
                // dashes four thicknesses long with gaps of three.
                line.StrokeDashArray = DoubleCollection.Parse("4, 3");
                _wnd.Document.AddLine(line);
            }

            // CurrentPageIndex is zero-based, hence the + 1, so the first page reads 1. The label
            // sits 5 units above the first copy and is drawn only once per page, not per copy.
            _wnd.Document.AddText(_wnd.Text(ofsX, (ofsY - 5), "페이지넘버 : " + (_wnd.Document.CurrentPageIndex + 1).ToString(), lineColor, 10));

            // f = 0 draws the first copy at the top and f = 1 draws the second copy below it. The
            // two passes differ only in vertical offset, colour and the copy-type label.
            for(int f = 0; f < 2; f++)
            {
                if (f == 1)
                {
                    // ofsY is changed in place rather than copied, so every coordinate in the rest
                    // of this pass, and ofsY after the loop, includes the 148 shift.
                    ofsY += dOffSet;

                    if (m_iPaperStyle == 1)
                    {
                        lineColor = Colors.Blue;
                    }
                    else
                    {
                        lineColor = Colors.LightBlue;
                    }
                }

                // Outer frame: a 172.5 by 122 rectangle drawn as four separate lines, using the
                // heavier trailing argument 2 that marks outlines and section borders.
                _wnd.Document.AddLine(_wnd.Line(ofsX        , ofsY       , ofsX + 172.5, ofsY      , lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX        , ofsY + 122 , ofsX + 172.5, ofsY + 122, lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX        , ofsY       , ofsX        , ofsY + 122, lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 172.5, ofsY       , ofsX + 172.5, ofsY + 122, lineColor, 2));
                // Small grid in the top-right corner (x 147..172.5, y 0..13), split in half at
                // 6.5. The upper half has cells for the two header numbers; the lower half is cut
                // by the verticals at 151.5, 155.5, 164 and 168.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 147  , ofsY       , ofsX + 147  , ofsY + 13  , lineColor, 1));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 160  , ofsY       , ofsX + 160  , ofsY + 13  , lineColor, 1));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 147  , ofsY + 6.5 , ofsX + 172.5, ofsY + 6.5 , lineColor, 1));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 151.5, ofsY + 6.5 , ofsX + 151.5, ofsY + 13  , lineColor, 1));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 155.5, ofsY + 6.5 , ofsX + 155.5, ofsY + 13  , lineColor, 1));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 164  , ofsY + 6.5 , ofsX + 164  , ofsY + 13  , lineColor, 1));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 168  , ofsY + 6.5 , ofsX + 168  , ofsY + 13  , lineColor, 1));
                // Bottom of the title band. Everything above y = 13 is header, and the two party
                // blocks start here.
                _wnd.Document.AddLine(_wnd.Line(ofsX        , ofsY + 13  , ofsX + 172.5, ofsY + 13  , lineColor, 1));
                _wnd.Document.AddText(_wnd.Text(ofsX + 1    , ofsY + 8.5 , "(별지 제11호 서식)"     , lineColor, 10));

                // Only paper style 1 with the free-tax checkbox set uses the shorter title; every
                // other combination, including style 1 without the checkbox, prints the
                // tax-invoice title.
                if( (m_iPaperStyle == 1) && (m_bchkFreeTaxForm) )
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 36  , ofsY + 3.0, "계       산       서"   , lineColor, 21, true));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 36  , ofsY + 3.0, "세  금  계  산  서"   , lineColor, 21, true));
                }

                // The opening bracket is fixed, but the closing bracket's x differs between copies
                // (104.5 and 106.5) because the second copy's two-line label is wider.
                _wnd.Document.AddText(_wnd.Text(ofsX + 83.5, ofsY + 3   , "(" , lineColor, 21, true));

                // The first copy is labelled as kept by the supplier and the second as kept by the
                // recipient, matching the supplier/recipient order of the two party blocks below.
                if(f == 0)
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 86  , ofsY + 2   , "공  급  자" , lineColor, 15));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 86  , ofsY + 6.5 , "보  관  용" , lineColor, 15));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 104.5, ofsY + 3 , ")" , lineColor, 21, true));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 86  , ofsY + 2   , "공급받는자" , lineColor, 15));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 85.8, ofsY + 6.5 , "보   관   용" , lineColor, 15));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 106.5, ofsY + 3 , ")" , lineColor, 21, true));
                }
                // Labels for the top-right number grid; they are drawn per copy, so each copy
                // carries its own copy of them.
                _wnd.Document.AddText(_wnd.Text(ofsX + 131.5, ofsY + 0.5 , "책 번 호" , lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 131.5, ofsY + 7.0 , "일련번호" , lineColor, 13.1));
                _wnd.Document.AddText(_wnd.Text(ofsX + 156  , ofsY + 0.5 , "권" , lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 168.5, ofsY + 0.5 , "호" , lineColor, 14));

                // Row pitch of the party blocks: i = 0..3 gives horizontal lines at 13, 21.5, 30
                // and 38.5, so the lowest row runs from 38.5 to the block bottom at 46.5.
                double dYOff = 8.5;

                // Heavy lines at 13 and 30 enclose the first two rows of the left block; the loop
                // below then redraws those positions thin, so the heavy lines and thin lines
                // overlap there.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 5.5 , ofsY + 13, ofsX + 84.5 , ofsY + 13, lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 5.5 , ofsY + 30, ofsX + 84.5 , ofsY + 30, lineColor, 2));

                for(int i = 0; i < 4; i++)
                {
                    _wnd.Document.AddLine(_wnd.Line(ofsX + 5.5 , (ofsY + 13) + ( dYOff * i), ofsX + 84.5 , (ofsY + 13) + ( dYOff * i), lineColor));
                }

                // The right block repeats the left block's rows between x 90 and 172.5, leaving a
                // narrow strip at x 84.5..90 for the vertical recipient label.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 90  , ofsY + 13, ofsX + 172.5, ofsY + 13, lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 90  , ofsY + 30, ofsX + 172.5, ofsY + 30, lineColor, 2));

                for (int i = 0; i < 4; i++)
                {
                    _wnd.Document.AddLine(_wnd.Line(ofsX + 90  , (ofsY + 13) + (dYOff * i), ofsX + 172.5, (ofsY + 13) + (dYOff * i), lineColor));
                }

                // Full-width line closing both party blocks at 46.5; the amount header row starts
                // here.
                _wnd.Document.AddLine(_wnd.Line(ofsX      , ofsY + 46.5 , ofsX + 172.5, ofsY + 46.5, lineColor));

                // Heavy verticals bound the top two rows only (13..30), and the thin verticals
                // after them run the full block height to 46.5.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 5.5, ofsY + 13  , ofsX + 5.5 , ofsY + 30  , lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 84.5, ofsY + 13  , ofsX + 84.5, ofsY + 30  , lineColor, 2));

                _wnd.Document.AddLine(_wnd.Line(ofsX + 5.5, ofsY + 13, ofsX + 5.5, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 21 , ofsY + 13, ofsX + 21 , ofsY + 46.5, lineColor));
                // The short verticals at 48.5/53 cover only the bottom row (38.3..46.5) and make a
                // narrow label cell inside it; 59/63.5 do the same for the middle band (21.5..30).
                // The right block repeats this at x + 84.5 (133/137.5, 144/148.5).
                _wnd.Document.AddLine(_wnd.Line(ofsX + 48.5 , ofsY + 38.3, ofsX + 48.5, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 53 , ofsY + 38.3, ofsX + 53, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 59, ofsY + 21.5, ofsX + 59, ofsY + 30, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 63.5, ofsY + 21.5, ofsX + 63.5, ofsY + 30, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 84.5, ofsY + 13, ofsX + 84.5, ofsY + 46.5, lineColor));

                _wnd.Document.AddLine(_wnd.Line(ofsX + 90, ofsY + 13, ofsX + 90, ofsY + 30, lineColor, 2));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 90, ofsY + 13, ofsX + 90, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 106, ofsY + 13, ofsX + 106, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 133, ofsY + 38.3, ofsX + 133, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 137.5, ofsY + 38.3, ofsX + 137.5, ofsY + 46.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 144, ofsY + 21.5, ofsX + 144, ofsY + 30, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 148.5, ofsY + 21.5, ofsX + 148.5, ofsY + 30, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 172.5, ofsY + 13, ofsX + 172.5, ofsY + 46.5, lineColor));

                // Single-character labels are stacked vertically in the left strip (x + 1) to
                // spell the party name down the block; the right block's strip at x + 85.5 uses
                // five characters at 5-unit steps instead of three at 10.
                _wnd.Document.AddText(_wnd.Text(ofsX + 1, ofsY + 17, "공", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 1, ofsY + 27, "급", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 1, ofsY + 37, "자", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 6, ofsY + 14.5, "등록번호", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 6.3, ofsY + 21, "상     호", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 6.7, ofsY + 25, "(법인명)", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 6.3, ofsY + 29.8, "사 업 장", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 6.7, ofsY + 33.8, "주    소", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 6.3, ofsY + 39.8, "업     태", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 59.3, ofsY + 21, "성", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 59.3, ofsY + 25, "명", lineColor, 14));
                // Small seal mark placed at the right end of the name row in each block (79.5 and
                // 167).
                _wnd.Document.AddText(_wnd.Text(ofsX + 79.5, ofsY + 23.5, "(인)", lineColor, 10));
                _wnd.Document.AddText(_wnd.Text(ofsX + 49, ofsY + 37.9, "종", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 49, ofsY + 41.9, "목", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 85.5, ofsY + 17, "공", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 85.5, ofsY + 22, "급", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 85.5, ofsY + 27, "받", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 85.5, ofsY + 32, "는", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 85.5, ofsY + 37, "자", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 90.7, ofsY + 14.5, "등록번호", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 91, ofsY + 21, "상     호", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 91.4, ofsY + 25, "(법인명)", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 91, ofsY + 29.8, "사 업 장", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 91.4, ofsY + 33.8, "주    소", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 91, ofsY + 39.8, "업     태", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 144.2, ofsY + 21, "성", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 144.2, ofsY + 25, "명", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 167, ofsY + 23.5, "(인)", lineColor, 10));
                _wnd.Document.AddText(_wnd.Text(ofsX + 133.5, ofsY + 37.9, "종", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 133.5, ofsY + 41.9, "목", lineColor, 14));

                // The free-tax variant has only the supply-amount columns, so its heavy header
                // lines stop at 85.5. The tax variant extends them to 127.6 to cover the
                // tax-amount digits as well.
                if ((m_iPaperStyle == 1) && (m_bchkFreeTaxForm ))
                {
                    _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 46.5, ofsX + 85.5, ofsY + 46.5, lineColor, 2));
                    _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 64, ofsX + 85.5, ofsY + 64, lineColor, 2));
                }
                else
                {
                    _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 46.5, ofsX + 127.6, ofsY + 46.5, lineColor, 2));
                    _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 64, ofsX + 127.6, ofsY + 64, lineColor, 2));
                }
                
                // The thin line at 51 separates the amount headings (46.5..51) from the
                // digit-place labels (51..55) and runs across the full width, including the
                // remarks area.
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 51, ofsX + 172.5, ofsY + 51, lineColor));

                
                if ((m_iPaperStyle == 1) && (m_bchkFreeTaxForm))
                {
                    _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 55, ofsX + 85.5, ofsY + 55, lineColor));
                }
                else
                {
                    _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 55, ofsX + 127.6, ofsY + 55, lineColor));
                }
                

                // Thin full-width line at 64; it redraws the heavy line above at the same y over
                // its short span and extends it to the right frame edge.
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 64, ofsX + 172.5, ofsY + 64, lineColor));
                // Date and blank-count columns: verticals at 9.5 and 18 split year/month/day, 26.5
                // starts the blank-count cell (from 46.5, so the heading sits above), and 39
                // starts the first digit column.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 9.5, ofsY + 51, ofsX + 9.5, ofsY + 64, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 18, ofsY + 51, ofsX + 18, ofsY + 64, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 26.5, ofsY + 46.5, ofsX + 26.5, ofsY + 64, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 39, ofsY + 51, ofsX + 39, ofsY + 64, lineColor));
                
                // Width of one digit column. Columns start at 43.5, so column i sits at 43.5 +
                // 4.2·i; for example i = 10 gives 85.5 and i = 20 gives 127.5.
                double dxoff = 4.2;

                if ((m_iPaperStyle == 1) && (m_bchkFreeTaxForm))
                {
                    // 11 verticals at 43.5..85.5 bound the digit cells of the supply amount. Only
                    // the last one (i = 10, x = 85.5) rises to 46.5, closing the amount heading.
                    for(int i= 0; i < 11; i++)
                    {
                        if( i == 10)
                        {
                            _wnd.Document.AddLine(_wnd.Line(ofsX + 43.5 + (i * dxoff), ofsY + 46.5, ofsX + 43.5 + (i * dxoff), ofsY + 64, lineColor));
                        }
                        else
                        {
                            _wnd.Document.AddLine(_wnd.Line(ofsX + 43.5 + (i * dxoff), ofsY + 51, ofsX + 43.5 + (i * dxoff), ofsY + 64, lineColor));
                        }
                    }

                    // Heavy right edge of the amount grid, placed exactly on the i = 10 column
                    // line.
                    _wnd.Document.AddLine(_wnd.Line(ofsX + 85.5, ofsY + 46.5, ofsX + 85.5, ofsY + 64, lineColor, 2));
                }
                else
                {
                    // 21 verticals span supply and tax digits up to 127.5. The ones at i = 10 and
                    // i = 20 run full height to split the supply-amount, tax-amount and remarks
                    // headings.
                    for (int i = 0; i < 21; i++)
                    {
                        if (i == 10 || i == 20)
                        {
                            _wnd.Document.AddLine(_wnd.Line(ofsX + 43.5 + (i * dxoff), ofsY + 46.5, ofsX + 43.5 + (i * dxoff), ofsY + 64, lineColor));
                        }
                        else
                        {
                            _wnd.Document.AddLine(_wnd.Line(ofsX + 43.5 + (i * dxoff), ofsY + 51, ofsX + 43.5 + (i * dxoff), ofsY + 64, lineColor));
                        }
                    }

                    // The heavy edge is at 127.6, 0.1 right of the last computed column (127.5),
                    // so the two lines sit side by side rather than exactly overlapping.
                    _wnd.Document.AddLine(_wnd.Line(ofsX + 127.6, ofsY + 46.5, ofsX + 127.6, ofsY + 64, lineColor, 2));
                }

                _wnd.Document.AddText(_wnd.Text(ofsX + 6.3, ofsY + 46.2, "작     성", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 2.8, ofsY + 50.4, "년", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 11.7, ofsY + 50.4, "월", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 20, ofsY + 50.4, "일", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 40, ofsY + 46.2, "공     급     가     액", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 27.5, ofsY + 50.4, "공란수", lineColor, 14));
                // Eleven digit-place labels, one per 4.2-wide column starting at 39.4. Their x
                // values are hand-tuned and only roughly follow 39.4 + 4.2·i, so changing dxoff
                // does not move them.
                _wnd.Document.AddText(_wnd.Text(ofsX + 39.4, ofsY + 50.4, "백", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 43.8, ofsY + 50.4, "십", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 48, ofsY + 50.4, "억", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 52.2, ofsY + 50.4, "천", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 56.4, ofsY + 50.4, "백", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 60.6, ofsY + 50.4, "십", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 65, ofsY + 50.4, "만", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 69.2, ofsY + 50.4, "천", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 73.3, ofsY + 50.4, "백", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 77.4, ofsY + 50.4, "십", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 81.4, ofsY + 50.4, "일", lineColor, 14));

                // The free-tax variant has no tax digits, so the remarks heading takes the space
                // from 85.5 to the frame edge. The tax variant draws ten more place labels and the
                // tax and remarks headings.
                if ((m_iPaperStyle == 1) && (m_bchkFreeTaxForm))
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 110, ofsY + 46.2, "비                        고", lineColor, 14));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 85.8, ofsY + 50.4, "십", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 90, ofsY + 50.4, "억", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 94.2, ofsY + 50.4, "천", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 98.5, ofsY + 50.4, "백", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 102.5, ofsY + 50.4, "십", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 106.8, ofsY + 50.4, "만", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 111, ofsY + 50.4, "천", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 115.2, ofsY + 50.4, "백", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 119.3, ofsY + 50.4, "십", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 123.3, ofsY + 50.4, "일", lineColor, 14));

                    _wnd.Document.AddText(_wnd.Text(ofsX + 96.5, ofsY + 46.2, "세          액", lineColor, 14));
                    _wnd.Document.AddText(_wnd.Text(ofsX + 140, ofsY + 46.2, "비          고", lineColor, 14));
                }

                // Item table: a header row from 64 to 68, then five 8.5-tall rows whose lines fall
                // at 76.5, 85, 93.5 and 102, closed at 110.5.
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 68, ofsX + 172.5, ofsY + 68, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 76.5, ofsX + 172.5, ofsY + 76.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 85, ofsX + 172.5, ofsY + 85, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 93.5, ofsX + 172.5, ofsY + 93.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 102, ofsX + 172.5, ofsY + 102, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 110.5, ofsX + 172.5, ofsY + 110.5, lineColor));
                // Partial line at 114.5 over the first five totals cells only (up to 133.5); it
                // separates their labels from the values, while the last cell stays undivided for
                // the closing sentence.
                _wnd.Document.AddLine(_wnd.Line(ofsX, ofsY + 114.5, ofsX + 133.5, ofsY + 114.5, lineColor));

                // Item-table column edges: date, item/spec, unit, quantity, unit price, supply
                // amount and the final column from 143 to the frame edge.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 10.9, ofsY + 64, ofsX + 10.9, ofsY + 110.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 63.5, ofsY + 64, ofsX + 63.5, ofsY + 110.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 72, ofsY + 64, ofsX + 72, ofsY + 110.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 89.7, ofsY + 64, ofsX + 89.7, ofsY + 110.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 115, ofsY + 64, ofsX + 115, ofsY + 110.5, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 143, ofsY + 64, ofsX + 143, ofsY + 110.5, lineColor));
                // Totals-row cells are about 26.5 wide (26.5, 53, 79.5, 106, 133.5). They do not
                // line up with the item-table columns above, which stop at 110.5.
                _wnd.Document.AddLine(_wnd.Line(ofsX + 26.5, ofsY + 110.5, ofsX + 26.5, ofsY + 122, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 53, ofsY + 110.5, ofsX + 53, ofsY + 122, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 79.5, ofsY + 110.5, ofsX + 79.5, ofsY + 122, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 106, ofsY + 110.5, ofsX + 106, ofsY + 122, lineColor));
                _wnd.Document.AddLine(_wnd.Line(ofsX + 133.5, ofsY + 110.5, ofsX + 133.5, ofsY + 122, lineColor));
                _wnd.Document.AddText(_wnd.Text(ofsX + 2, ofsY + 63.7, "월일", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 23.6, ofsY + 63.7, "품   목   /   규   격", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 64.4, ofsY + 63.7, "단위", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 76.2, ofsY + 63.7, "수  량", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 96, ofsY + 63.7, "단     가", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 120.3, ofsY + 63.7, "공 급 가 액", lineColor, 13));

                // The last item column holds remarks in the free-tax variant and tax amount
                // otherwise, matching the amount header above.
                if ((m_iPaperStyle == 1) && (m_bchkFreeTaxForm))
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 150.3, ofsY + 63.7, "비       고", lineColor, 13));
                }
                else
                {
                    _wnd.Document.AddText(_wnd.Text(ofsX + 150.3, ofsY + 63.7, "세       액", lineColor, 13));
                }
                _wnd.Document.AddText(_wnd.Text(ofsX + 4.5, ofsY + 110.1, "합 계 금 액", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 32.3, ofsY + 110.1, "현       금", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 58.8, ofsY + 110.1, "수       표", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 85.2, ofsY + 110.1, "어       음", lineColor, 13));
                _wnd.Document.AddText(_wnd.Text(ofsX + 109.1, ofsY + 110.1, "외 상 미 수 금", lineColor, 13));
                // The wide gap in this sentence leaves room for a word to be written or printed
                // into the form later.
                _wnd.Document.AddText(_wnd.Text(ofsX + 136, ofsY + 113.5, "이 금액을           함.", lineColor, 14));

                // Both footer strings sit at y = 122, just under the frame's bottom edge, inside
                // the gap before the dashed divider or the page edge.
                _wnd.Document.AddText(_wnd.Text(ofsX + 2, ofsY + 122, "샘플소프트 http://www.sample-soft.example", lineColor, 14));
                _wnd.Document.AddText(_wnd.Text(ofsX + 124.8, ofsY + 122, "프로그램 및 용지 문의 : 1500-0000", lineColor, 11));
                
            }

        }


    }
}
