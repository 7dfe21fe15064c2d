/*
 * Builds printable trade statements by adding lines, texts and bordered text boxes to a
 * PrintPreviewWindow document, one document page per statement page. PrintRcpt turns a layout code
 * into one runner. Each runner clears the canvas, sets the current page, and then calls a form,
 * header, product and bottom routine in that order; the product routine returns the item index the
 * next page resumes from. Half-A4 layouts draw an upper and a lower copy per sheet, full-A4
 * layouts draw one copy, and the slip layouts draw only the first statement. Shared state is the
 * frame colours chosen per layout, the slip Y positions handed from header to product to bottom,
 * and print-once flags on each statement's TotalInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using J3Main.BaseClasses;
using J3Main.DbObject;

namespace J3Main.BaseClasses
{
	/// <summary>
	/// 거래명세서 인쇄
	/// </summary>
	public class ReceiptPrint
	{
		/// <summary>
		/// Options read at drawing time for margins, field switches, font sizes, row rules and the
		/// default layout code.
		/// </summary>
		private ReceiptOptionWindow m_receiptOptions;	// 거래명세서 인쇄 옵션
		/// <summary>
		/// When true, every runner skips its bottom (totals) routine and the constructor switches
		/// the title to the outgoing-stock title; headers and items still print.
		/// </summary>
		private bool		m_stockMove;				// 재고 이동 상태에서 거래명세서 인쇄 여부
		/// <summary>
		/// Statements in print order. The multi-page runners walk every entry, but the two slip
		/// runners read only index 0.
		/// </summary>
		private List<PrintData> m_printDataList;		// 인쇄 데이터
		/// <summary>
		/// Handed to the preview as m_PageCount before InitializeDocument. Page indices are
		/// assigned separately, by a running counter over each statement's own PageCount.
		/// </summary>
		private int			m_totalPageCount;			// 인쇄해야할 총 페이지 수

		/// <summary>
		/// Set once in the constructor from SealKind and drawn by every header routine when
		/// IsPrintSeal is on.
		/// </summary>
		private string		m_SealPath;					// 인감 이미지 경로
		private string		m_Title;					// 제목

		/// <summary>
		/// Written by both slip header routines as the Y of the rule under the column titles; the
		/// slip product routines start their first row 3 units below it.
		/// </summary>
		private double		m_dRCPTProductY;			// 품목 시작 Y좌표
		/// <summary>
		/// Written by the slip product routines as the Y just below the last item row; the slip
		/// bottom routines place every row at an offset from it, so the header, product and bottom
		/// order must hold.
		/// </summary>
		private double		m_dRCPTBottomY;				// 품목 종료 Y좌표

		/// <summary>
		/// Read once in the constructor; when false, the half and full forms add the vendor footer
		/// texts below the frame, and when true they are left out.
		/// </summary>
		private bool	    b_BottomMjView;

		/// <summary>
		/// Frame colours: red for the upper half copy and blue for the lower half copy and for the
		/// full form. SetLineColorTransparency replaces both before each layout runs, so their
		/// value follows the last PrintRcpt call.
		/// </summary>
		private Color		m_RedColor = Colors.Red;
		private Color       m_BlueColor = Colors.Blue;

		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="_option">인쇄 옵션</param>
		/// <param name="_totalPageCount">인쇄해야할 총 페이지 수</param>
		/// <param name="_printDataList">인쇄 데이터</param>
		/// <param name="_stockMove">재고 이동 상태에서 거래명세서 인쇄 여부</param>
		public ReceiptPrint(ReceiptOptionWindow _option, int _totalPageCount, List<PrintData> _printDataList, bool _stockMove = false)
		{
			m_receiptOptions	= _option;

			m_stockMove			= _stockMove;
			// The list and its PrintData objects are kept as given, not copied; the product
			// routines set print-once flags on each statement's Total, so the caller's objects
			// change while printing.
			m_printDataList		= _printDataList;
			m_totalPageCount	= _totalPageCount;

			// Default title, replaced below in stock-move mode; both titles are spaced one letter
			// apart and drawn in 28-point type in the title box of each form.
			m_Title				= "거 래 명 세 표";

			if (_stockMove)
				m_Title		= "출 고 명 세 표";

			// SealKind 0 selects OfficeSeal; any other value selects Seal. Only the chosen path is
			// kept.
			if (m_receiptOptions.SealKind == 0) {		// 사각 인감 사용
				m_SealPath		= m_receiptOptions.OfficeSeal;
			}
			else {										// 도장 등록한 인감 사용
				m_SealPath		= m_receiptOptions.Seal;
			}

            // bool.Parse accepts only True or False, ignoring case and surrounding white space, so
            // any other stored text throws FormatException here and the constructor fails.
            b_BottomMjView          = bool.Parse( GVar.ConfigDB.GetValue("엠제이광고표시안함", "False", false));
		}
        /// <summary>
        /// With bTrnas true both frame colours keep their hue and take alpha iTrans out of 255, so
        /// 100 gives about 39 percent opacity; iTrans outside 0 to 255 makes byte.Parse throw
        /// OverflowException. With bTrnas false both return to opaque Red and Blue, so a layout
        /// never inherits the alpha of an earlier call.
        /// </summary>
        private void SetLineColorTransparency(bool bTrnas = false, int iTrans = 0)
        {
            if(bTrnas == true)
            {
                m_RedColor = Color.FromArgb(byte.Parse(iTrans.ToString()), 255, 0, 0);
                m_BlueColor = Color.FromArgb(byte.Parse(iTrans.ToString()), 0, 0, 255);
                return;
            }
            m_RedColor = Colors.Red;
            m_BlueColor = Colors.Blue;
            return;
        }
		/// <summary>
		/// 거래명세서 인쇄
		/// </summary>
		/// <param name="win">인쇄 화면</param>
		/// <param name="_mKey">거래명세서 상단 인쇄 종류 코드 [-1: 거래명세서 인쇄 설정 화면의 인쇄 상단 종류])</param>
		public void PrintRcpt(PrintPreviewWindow win, int _mKey = -1, int _itype = 0)
		{
			// -1 defers to the layout stored in the options; any other value overrides it for this
			// call only.
			int mKey	= _mKey;

			if (_mKey == -1)
				mKey	= m_receiptOptions.PrintPapaerType;

			// Codes come in pairs: 0, 2, 4 and 6 use frame colours at alpha 100 and pass false as
			// the form flag, while 1, 3, 5 and 7 use opaque colours and pass true. Codes 8 and 9
			// are the slip layouts. A code outside 0 to 9 matches no case, so nothing is
			// initialised or drawn.
			switch (mKey)
			{
				case 0:
					// 업태, 종목 < A4 2칸 거래명세서 >
					SetLineColorTransparency(true, 100);
					ReceiptPrintA4Half(win, false);
					break;
				case 1: 
					// 업태, 종목 < A4 2칸 거래명세서 > (양식용)
					SetLineColorTransparency(false, 0);
					ReceiptPrintA4Half(win, true);
					break;
				case 2:
					// 비고 < A4 2칸 거래명세서 >
					SetLineColorTransparency(true, 100);
					ReceiptPrintA4HalfBigo(win, false);
					break;
				case 3:
					// 비고 < A4 2칸 거래명세서 > (양식용)
					SetLineColorTransparency(false, 0);
					ReceiptPrintA4HalfBigo(win, true);
					break;
				case 4:
					// 업태, 종목 < A4 전체 크기 거래명세서 (줄수 42줄) >
					SetLineColorTransparency(true, 100);
					// 42 rows of 4.25 units fill the 178.5-unit item area of the full form; the
					// 21-row codes use 8.5-unit rows over the same area.
					ReceiptPrintA4AllLine(win, false, 42);
					break;
				case 5: 
					// 업태, 종목 < A4 전체 크기 거래명세서 (줄수 42줄) > (양식용)
					SetLineColorTransparency(false, 0);
					ReceiptPrintA4AllLine(win, true, 42);
					break;
				case 6:
					// 업태, 종목 < A4 전체 크기 거래명세서 (줄수 21줄) >
					SetLineColorTransparency(true, 100);
					ReceiptPrintA4AllLine(win, false, 21);
					break;
				case 7: 
					// 업태, 종목 < A4 전체 크기 거래명세서 (줄수 21줄) > (양식용)
					SetLineColorTransparency(false, 0);
					ReceiptPrintA4AllLine(win, true, 21);
					break;
				case 8:
					// 업태, 종목 < RCPT 거래명세서(A타입) > (양식없음)
					SetLineColorTransparency(false, 0);
					// Both slip layouts take opaque colours, but their header, product and bottom
					// routines draw everything in black or the receive colour.
					ReceiptPrintRCPT_A(win, true);
					break;
				case 9:
					// 업태, 종목 < RCPT 거래명세서(B타입) > (양식있음)
					SetLineColorTransparency(false, 0);
					ReceiptPrintRCPT_B(win, true);
					break;
			}
		}

		/// <summary>
		/// A4 2칸 거래명세서 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_isDrawForm"></param>
		private void ReceiptPrintA4Half(PrintPreviewWindow _win, bool _isDrawForm)
		{
			// The form flag and the total page count are handed to the preview before
			// InitializeDocument is called.
			_win.m_bPrintBack	= _isDrawForm;
			_win.m_PageCount	= m_totalPageCount;
			_win.InitializeDocument();

			// docPageCnt keeps counting across statements, so the first page of the second
			// statement follows the last page of the first. prdIdx restarts at 0 for each
			// statement.
			int docPageCnt		= 0;
			foreach (PrintData pData in m_printDataList)
			{
				int pageCnt		= pData.PageCount;
				int prdIdx		= 0;
				// Each statement gets exactly PageCount pages, even if its items run out earlier;
				// such pages still get a form and header.
				for (int pCnt = 0; pCnt < pageCnt; pCnt++)
				{
					// Clears the canvas before each page is composed.
					_win.pageCanvas.Children.Clear();

					_win.Document.CurrentPageIndex	= docPageCnt;
					var pageData	= _win.Document.CurrentPage;

					ReceiptPrintA4HalfForm(_win);								// 서식 출력
					ReceiptPrintA4HalfHeader(_win, pData, pCnt);				// 상단 출력
					// The returned index feeds the next page. For example, with 20 items, no
					// notice and 15 rows per copy, page 0 draws indices 0 to 14 and returns 15, so
					// page 1 starts at index 15.
					prdIdx = ReceiptPrintA4HalfProduct(_win, pData, pCnt, prdIdx, pageCnt - 1);	// 품목 출력
					// In stock-move mode the totals band is left empty on every page.
					if (!m_stockMove)
					{
						ReceiptPrintA4HalfBottom(_win, pData, pCnt);			// 하단 출력
					}

					docPageCnt++;
				}
			}

			// Renders once, after every page of every statement has been added.
			_win.DrawPage();
		}

		/// <summary>
		/// 전체 크기의 거래명세서 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_isDrawForm"></param>
		/// <param name="_productLineNumber">할당된 품목 수 [21, 42]</param>
		private void ReceiptPrintA4AllLine(PrintPreviewWindow _win, bool _isDrawForm, int _productLineNumber)
		{
			_win.m_bPrintBack	= _isDrawForm;
			_win.m_PageCount	= m_totalPageCount;
			_win.InitializeDocument();

			int docPageCnt		= 0;
			foreach (PrintData pData in m_printDataList)
			{
				int pageCnt		= pData.PageCount;
				int prdIdx		= 0;
				for (int pCnt = 0; pCnt < pageCnt; pCnt++)
				{
					_win.pageCanvas.Children.Clear();

					_win.Document.CurrentPageIndex	= docPageCnt;
					var pageData	= _win.Document.CurrentPage;

					ReceiptPrintA4AllForm(_win);								// 서식 출력
					ReceiptPrintA4AllHeader(_win, pData, pCnt);					// 상단 출력
					// _productLineNumber (21 or 42) sets both the row height and how many items
					// fit before the page breaks.
					prdIdx = ReceiptPrintA4AllProduct(_win, pData, _productLineNumber, pCnt, prdIdx, pageCnt - 1);	// 품목 출력
					if (!m_stockMove)
					{
						ReceiptPrintA4AllBottom(_win, pData, pCnt);				// 하단 출력
					}

					docPageCnt++;
				}
			}

			_win.DrawPage();
		}

        #region A4 2칸 거래명세서 (업태, 종목)

        /// <summary>
		/// A4 2칸 거래명세서 서식 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		private void ReceiptPrintA4HalfForm(PrintPreviewWindow _win)
		{
            // The upper copy starts in the red frame colour; it switches to blue once pCnt reaches
            // 1.
            Color selColor = this.m_RedColor;

			// Every half-layout routine starts from this origin, 18.5 and 12.5 plus the option
			// margins, and moves 148 units down for the lower copy. Changing the origin here means
			// changing it in the header, product and bottom routines too, or the text will miss
			// the cells.
			double x		= 18.5 + m_receiptOptions.marginX;
			double y		= 12.5 + m_receiptOptions.marginY;

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				// PrintA4HalfPaperUpDown 2 skips the upper copy and 1 stops before the lower copy;
				// any other value draws both. The same two checks repeat in every half-layout
				// routine and must stay identical across them.
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}

				// The cut line sits at y + 136 while y still holds the upper copy's origin. The
				// loop runs once per 100-unit step from 100 up to Width - 619, and each pass adds
				// the same dashed line; a canvas width of 719 or less adds none.
				if (pCnt == 1)
				{
					// 절취선 처리하기
					for (double tearLinePosX = 100; tearLinePosX < _win.pageCanvas.Width - 619; tearLinePosX += 100)
					{
						Line tearLine = new Line();			
						tearLine.X1		= PrintPreviewWindow.Mm2Pixel(0);
						tearLine.Y1		= PrintPreviewWindow.Mm2Pixel(y + 136);
						tearLine.X2		= PrintPreviewWindow.Mm2Pixel(_win.pageCanvas.Width - 619);
						tearLine.Y2		= PrintPreviewWindow.Mm2Pixel(y + 136);
						tearLine.Stroke	= System.Windows.Media.Brushes.Black;         
						tearLine.StrokeDashArray	= DoubleCollection.Parse("4, 3");
						_win.Document.AddLine(tearLine);
					}

					// Puts the lower copy 148 units down, on the second half of the sheet.
					y		+= 148;		// 다음 용지 처리
				}
                if (pCnt == 1)
                {
                    selColor = this.m_BlueColor;
                }
				//========================================
				// 양식 인쇄
				//========================================
				// 헤더
                 
				_win.Document.AddLine(_win.Line(x,				y + 8,		x + 184.5,	y + 8,		selColor, 2));
				// Outer frame spans x to x + 184.5 and y + 8 to y + 123 in width-2 strokes. The
				// thinner box from y - 4 to y + 7 between x + 64 and x + 119 holds the title, and
				// the two small boxes on the top row hold the date cell (left) and the receiver
				// cell (right).
				_win.Document.AddLine(_win.Line(x,				y + 123,	x + 184.5,	y + 123,	selColor, 2));
				_win.Document.AddLine(_win.Line(x,				y + 8,		x,			y + 123,	selColor, 2));
				_win.Document.AddLine(_win.Line(x + 184.5,		y + 8,		x + 184.5,	y + 123,	selColor, 2));

				_win.Document.AddLine(_win.Line(x + 64,			y - 4,		x + 119,	y - 4,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 64,			y + 7,		x + 119,	y + 7,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 64,			y - 4,		x + 64,		y + 7,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 119,		y - 4,		x + 119,	y + 7,		selColor, 1));

				_win.Document.AddLine(_win.Line(x,				y + 0,		x + 63,		y + 0,		selColor, 2));
				_win.Document.AddLine(_win.Line(x,				y + 0,		x,			y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 63,			y + 0,		x + 63,		y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 11,			y + 0,		x + 11,		y + 8,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 133,		y + 0,		x + 184.5,	y + 0,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 133,		y + 0,		x + 133,	y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 184.5,		y + 0,		x + 184.5,	y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 145.5,		y + 0,		x + 145.5,	y + 8,		selColor, 1));

				// Supplier grid rows step 8.5 units from y + 8 to y + 42 between x + 5 and x +
				// 85.5; the recipient grid repeats it from x + 90.5 to x + 184.5. The header
				// routines place their boxes inside these same cells.
				_win.Document.AddLine(_win.Line(x + 5,			y + 16.5,	x + 85.5,	y + 16.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 5,			y + 25,		x + 85.5,	y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 5,			y + 33.5,	x + 85.5,	y + 33.5,	selColor, 1));

				_win.Document.AddLine(_win.Line(x + 5,			y + 8,		x + 5,		y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 11,			y + 8,		x + 11,		y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 58,			y + 16.5,	x + 58,		y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 64,			y + 16.5,	x + 64,		y + 25,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 39,			y + 33.5,	x + 39,		y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 45,			y + 33.5,	x + 45,		y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 90.5,		y + 16.5,	x + 184.5,	y + 16.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 25,		x + 184.5,	y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 33.5,	x + 184.5,	y + 33.5,	selColor, 1));

				_win.Document.AddLine(_win.Line(x + 85.5,		y + 8,		x + 85.5,	y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 8,		x + 90.5,	y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 96.5,		y + 8,		x + 96.5,	y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 143.5,		y + 16.5,	x + 143.5,	y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 149.5,		y + 16.5,	x + 149.5,	y + 25,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 128.5,		y + 33.5,	x + 128.5,	y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 134.5,		y + 33.5,	x + 134.5,	y + 42,		selColor, 1));

				// 품목
				_win.Document.AddLine(_win.Line(x,				y + 42,		x + 184.5,	y + 42,		selColor, 1));

				// Item grid lines every 8.5 units from y + 50.5 to y + 110, plus one at y + 114.5.
				// Each band holds two 4.25 rows, so y + 50.5 to y + 114.25 gives the 15 rows the
				// product routine counts on.
				_win.Document.AddLine(_win.Line(x,				y + 50.5,	x + 184.5,	y + 50.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 59  ,	x + 184.5,	y + 59,		selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 67.5,	x + 184.5,	y + 67.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 76  ,	x + 184.5,	y + 76,		selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 84.5,	x + 184.5,	y + 84.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 93,		x + 184.5,	y + 93,		selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 101.5,	x + 184.5,	y + 101.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 110,	x + 184.5,	y + 110,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 114.5,	x + 184.5,	y + 114.5,	selColor, 1));

				// Dividers at x + 79, 90.5, 111, 132.5 and 159 separate name, unit, quantity,
				// price, amount and VAT. The product routine's box X values sit about one unit
				// inside these lines.
				_win.Document.AddLine(_win.Line(x + 79,			y + 42,		x + 79,		y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 42,		x + 90.5,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 111,		y + 42,		x + 111,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 132.5,		y + 42,		x + 132.5,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 159,		y + 42,		x + 159,	y + 114.5,	selColor, 1));
				
				// 규격 처리
				if (m_receiptOptions.IsProdSplitNorm)
				{
					// The spec divider moves left from the unit column by NormLen. NormLen 25 puts
					// it at x + 54, and the product routine then gives the name x + 1 to x + 53
					// and the spec x + 55 to x + 78.
					double x_lineMove	= m_receiptOptions.NormLen;
					double x_linePos	= 79 - x_lineMove;

					// A 0.3-wide, 64-tall bordered box serves as the divider, covering y + 50.5 to
					// y + 114.5.
					_win.Document.AddBorder(_win.Border(x + x_linePos, y + 50.5, 0.3, 64, "", selColor, 1000, TextAlignment.Center, false, false, true, true));
				}

				// 공급
				_win.Document.AddLine(_win.Line(x + 11,			y + 114.5,	x + 11,		y + 123,	selColor, 1));

				// 세액
				_win.Document.AddLine(_win.Line(x + 43.5,		y + 114.5,	x + 43.5,	y + 123,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 48.5,		y + 114.5,	x + 48.5,	y + 123,	selColor, 1));

				// 합계
				_win.Document.AddLine(_win.Line(x + 80.5,		y + 114.5,	x + 80.5,	y + 123,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 85.5,		y + 114.5,	x + 85.5,	y + 123,	selColor, 1));

				// 전미수, 미수금
				_win.Document.AddLine(_win.Line(x + 114.5,		y + 114.5,	x + 114.5,	y + 123,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 121.5,		y + 114.5,	x + 121.5,	y + 123,	selColor, 1));

				_win.Document.AddLine(_win.Line(x + 149,		y + 114.5,	x + 149,	y + 123,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 156,		y + 114.5,	x + 156,	y + 123,	selColor, 1));

				// 제목
				_win.Document.AddText(_win.Text(x + 68,			y - 4,		m_Title, selColor, 28, true));

				// The upper copy is labelled as the supplier's copy and the lower as the
				// recipient's; the header routine also prints different extras on each copy.
				if (pCnt == 0)
					_win.Document.AddText(_win.Text(x + 160,	y - 5,      "(공급자 보관용)", selColor, 13));
				else
					_win.Document.AddText(_win.Text(x + 153,	y - 5,      "(공급받는자 보관용)", selColor, 13));

				// 일자, 인수자
				_win.Document.AddText(_win.Text(x + 2,			y + 1.5f,   "일자", selColor, 13));
				_win.Document.AddText(_win.Text(x + 134,		y + 1.5f,	"인수자", selColor, 13));

				// 공급자
				_win.Document.AddText(_win.Text(x + 1,			y + 13,		"공", selColor, 12));
				_win.Document.AddText(_win.Text(x + 1,			y + 23,		"급", selColor, 12));
				_win.Document.AddText(_win.Text(x + 1,			y + 33,		"자", selColor, 12));

				_win.Document.AddText(_win.Text(x + 5 + 0.5,	y + 8.5,	"등록", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,	y + 12,		"번호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,	y + 19,		"상호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 59 + 0.5,	y + 17,		"성", selColor, 10));
				_win.Document.AddText(_win.Text(x + 59 + 0.5,	y + 21,		"명", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,	y + 27.5f,	"주소", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,	y + 36,		"업태", selColor, 10));
				_win.Document.AddText(_win.Text(x + 40 + 0.5,	y + 34,		"종", selColor, 10));
				_win.Document.AddText(_win.Text(x + 40 + 0.5,	y + 38,		"목", selColor, 10));

				// 공급받는자
				_win.Document.AddText(_win.Text(x + 86.5,		y + 13,		"공", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,		y + 18,		"급", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,		y + 23,		"받", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,		y + 28,		"는", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,		y + 33,		"자", selColor, 12));

				_win.Document.AddText(_win.Text(x + 91,			y + 8.5,	"등록", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,			y + 12,		"번호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,			y + 19,		"상호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 145,		y + 17,		"성", selColor, 10));
				_win.Document.AddText(_win.Text(x + 145,		y + 21,		"명", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,			y + 27.5f,	"주소", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,			y + 36,		"업태", selColor, 10));
				_win.Document.AddText(_win.Text(x + 130,		y + 34,		"종", selColor, 10));
				_win.Document.AddText(_win.Text(x + 130,		y + 38,		"목", selColor, 10));

				// 품목
                _win.Document.AddText(_win.Text(x + 25,		y + 44.0f,	"품    목  (규    격)", selColor, 14));
				_win.Document.AddText(_win.Text(x + 80,			y + 44.0f,	"단 위", selColor, 14));
                _win.Document.AddText(_win.Text(x + 96.5,       y + 44.0f,  "수  량", selColor, 14));
                // The box/piece hint appears only when both the option and GVar.IsBoxUse are on.
                // The product routine uses the same test to switch to box/piece quantity text. The
                // hint is always black, whatever the frame colour.
                if( this.m_receiptOptions.IsBoxQtyView && GVar.IsBoxUse == true )
                {
                    _win.Document.AddText(_win.Text(x + 95.5, y + 48, "(박스/낱개)", Colors.Black, 9,false));
                }
				_win.Document.AddText(_win.Text(x + 116,		y + 44.0f,	"단   가", selColor, 14));
				_win.Document.AddText(_win.Text(x + 139,		y + 44.0f,	"금    액", selColor, 14));
				_win.Document.AddText(_win.Text(x + 166,		y + 44.0f,	"세   액", selColor, 14));

				// 합계
				_win.Document.AddText(_win.Text(x + 2,			y + 114.5f,	"공 급", selColor, 12));
				_win.Document.AddText(_win.Text(x + 2,			y + 118.5f,	"가 액", selColor, 12));

				_win.Document.AddText(_win.Text(x + 44.5,		y + 114.5f,	"세", selColor, 12));
				_win.Document.AddText(_win.Text(x + 44.5,		y + 118.5f,	"액", selColor, 12));

				_win.Document.AddText(_win.Text(x + 81.5,		y + 114.5f,	"합", selColor, 12));
				_win.Document.AddText(_win.Text(x + 81.5,		y + 118.5f,	"계", selColor, 12));

				_win.Document.AddText(_win.Text(x + 115,		y + 117,	"전미수", selColor, 8));
				_win.Document.AddText(_win.Text(x + 149.5,		y + 117,	"미수금", selColor, 8));

                // Footer texts go just below the frame at y + 123.5 on each copy.
                if (this.b_BottomMjView == false)
                {
                    _win.Document.AddText(_win.Text(x + 1, y + 123.5f, "예시소프트 http://www.vendor.example", selColor, 14));
                    _win.Document.AddText(_win.Text(x + 138, y + 123.5f, "프로그램 및 용지 문의 : 0000-0000", selColor, 11));
                }
			}
		}

		/// <summary>
		/// A4 2칸 거래명세서 상단 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="pageIndex"></param>
		private void ReceiptPrintA4HalfHeader(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			// Header text is black on both copies; only the form lines take the frame colours.
			Color selColor		= Colors.Black;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}
		
				if (pCnt == 1)
				{
					y	+= 148;		// 다음 용지 처리
				}

				// Counts within one statement: pageIndex 1 of PageCount 3 prints (2/3),
				// right-aligned above the frame.
				string pageText	= string.Format("({0}/{1})", pageIndex + 1, _data.PageCount);
				_win.Document.AddBorder(_win.Border(x + 160,	y - 10, 20, 5, pageText, selColor, 13, TextAlignment.Right, false, false, false, true));

				//========================================
				// 거래일자
				string issueDate, dealNum;

				// Hyphens are removed and the first eight characters are read as year, month and
				// day, so yyyy-MM-dd becomes the spelled-out date. Fewer than eight characters
				// after removal throw ArgumentOutOfRangeException. When IsPrintIssueDate is off,
				// the whole date cell, deal number included, stays empty.
				if (m_receiptOptions.IsPrintIssueDate)
				{
					if (m_receiptOptions.IsFreeIssueDate)
						issueDate	= m_receiptOptions.FreeIssueDate.Replace("-", string.Empty);
					else
						issueDate	= _data.DealdateTo.Replace("-", string.Empty);

					issueDate	= string.Format("{0}년 {1}월 {2}일", issueDate.Substring(0, 4), issueDate.Substring(4, 2), issueDate.Substring(6, 2));

					// 거래번호
					dealNum	= string.Empty;
					// Characters 6 to 9 and 10 to 11 are joined with a hyphen, so XXXXXX123456
					// prints 1234-56. A non-empty number shorter than 12 characters throws
					// ArgumentOutOfRangeException, and a null DealnumTo throws on Equals.
					if (m_receiptOptions.IsPrintDealNum && !_data.DealnumTo.Equals(string.Empty))
					{
						dealNum		= _data.DealnumTo;
						dealNum		= string.Format("{0}-{1}", dealNum.Substring(6, 4), dealNum.Substring(10, 2));
					}

					_win.Document.AddBorder(_win.Border(x + 12,		y + 0,		50, 8, issueDate + "  " + dealNum, selColor, 13, TextAlignment.Center, false, false, false, true));
				}

				//============================================================
				// 인수자
				_win.Document.AddBorder(_win.Border(x + 146.5,	y + 0,		37, 8, "", selColor, 13, TextAlignment.Center, false, false, false, true));

				//============================================================
				// 공급자
				FromInfo fromInfo		= _data.From;

				// KorPad cuts each field to the byte count given (52 for the name, 84 for the
				// joined address) before it goes in its box. The cut is by encoded bytes, not by
				// box width.
				if (m_receiptOptions.IsPrintFromInfo)
				{
					_win.Document.AddBorder(_win.Border(x + 12,		y + 8,		72.5, 8.5,	fromInfo.CompSn,							selColor, 14,	TextAlignment.Center,	false,	false, false, true));

					// Address main and detail parts are joined with no separator.
					_win.Document.AddBorder(_win.Border(x + 12,		y + 16.5,	45,   8.5,	KorPad(fromInfo.CompName,			52	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
					_win.Document.AddBorder(_win.Border(x + 65,		y + 16.5,	23,   8.5,	KorPad(fromInfo.CeoName,			24	, false),   selColor,    13, TextAlignment.Left,		false,	false, false, true));

					_win.Document.AddBorder(_win.Border(x + 12,		y + 25,	    72.5, 8.5,	KorPad(fromInfo.AddrM + fromInfo.AddrD,	84	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));

					_win.Document.AddBorder(_win.Border(x + 12,		y + 33.5,	28,   8.5,	KorPad(fromInfo.BizStats,			32	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
					_win.Document.AddBorder(_win.Border(x + 46,		y + 33.5,	38.5, 8.5,	KorPad(fromInfo.BizItem ,			44	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
				}

				//============================================================
				// 인감
				if (m_receiptOptions.IsPrintSeal)
				{
					// SealSize times 10 gives both sides, so 1.5 yields a 15-unit square placed at
					// x + 76 over the name row.
					_win.Document.AddBorder(_win.Border(x + 76,		y + 14.75,	m_receiptOptions.SealSize * 10, m_receiptOptions.SealSize * 10,  m_SealPath,         selColor, 14, TextAlignment.Left, false, true, false, true));
				}

				//============================================================
				// 공급받는자
				ToInfo toInfo		= _data.To;
				// Recipient text uses the option size plus 10, so ToFontSize 3 prints at 13
				// points; supplier text stays at a fixed 13.
				int toFontSize		= m_receiptOptions.ToFontSize + 10;

				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 8,	85, 8.5,	toInfo.CompSn,							selColor, 14,			TextAlignment.Center,	false,	false, false, true));

				// With IsPrintCustCode2, Code2 and a space come before the name, and the joined
				// text is cut to 52 bytes, so a long code shortens the visible name.
				string sCustName = m_receiptOptions.IsPrintCustCode2 ? 
					 toInfo.Code2 + " " + toInfo.CompName
					 : toInfo.CompName;
				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 16.5,	45, 8.5,	KorPad(sCustName ,			52	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 150.5,	y + 16.5,	34, 8.5,	KorPad(toInfo.CeoName,			36	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 25,	    86, 8.5,	KorPad(toInfo.AddrM + toInfo.AddrD,		100	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 33.5,	30, 8.5,	KorPad(toInfo.BizStats,			32	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 135.5,	y + 33.5,	48, 8.5,	KorPad(toInfo.BizItem ,			52	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));

				//============================================================
				// 기타 내용
				if (pCnt == 0)
				{
					// 공급받는자 전화번호
					if (m_receiptOptions.IsPrintToTel)
					{
						_win.Document.AddBorder(_win.Border(x + 1,    y - 6,	 61, 6,   toInfo.PrintTel,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));
					}

					// 담당자
					if (m_receiptOptions.IsPrintToCharge)
					{
						string chargeName		= string.Format("담당자: {0}", _data.ChargeName);

						_win.Document.AddBorder(_win.Border(x + 1,	 y + 130,	 40, 5,	chargeName,                 selColor, 12,	TextAlignment.Left,		false,	false, false, true)); 
					}

					// 출력일시
					if (m_receiptOptions.IsPrintA4HalfIssueDateTime)
					{
						// Reads the clock at drawing time, formatted as month/day hour:minute; it
						// prints only on the upper copy.
						string issueDateTime	= string.Format("출력: {0:MM/dd HH:mm}", DateTime.Now);
						_win.Document.AddBorder(_win.Border(x + 70,	 y + 130,	 44.5, 5, issueDateTime,             selColor, 12,	TextAlignment.Center,	false,	false, false, true)); 
					}
					// 공급받는자 비고
					if (m_receiptOptions.IsPrintCustMemo)
					{
						_win.Document.AddBorder(_win.Border(x + 119.5,	y + 130,	 65, 5, KorPad(toInfo.CustRemarks , 40, false),               selColor, 12,	TextAlignment.Right,	false,	false, false, true)); 
					}

					// 전표 비고
					if (m_receiptOptions.IsPrintSlipBigo)
					{
						string slipText			= string.Format("전표비고: {0}", _data.SlipBigo);
						_win.Document.AddBorder(_win.Border(x + 64,		y - 9,		 100, 5, slipText, selColor,  12,	TextAlignment.Left,     false,  false, false, false));
					}
				}
				else
				{
					// bankText starts empty. With IsPrintFromCharge off but IsPrintBankbook on, it
					// begins with a space before the account text. The box is added even when both
					// options are off, with empty text.
					string bankText			= string.Empty;

					// 담당자
					if (m_receiptOptions.IsPrintFromCharge)
						bankText			= string.Format("담당자: {0}", _data.ChargeName);

					// 계좌번호
					if (m_receiptOptions.IsPrintBankbook)
						bankText			+= string.Format(" {0}", _data.BankAccountFullInfo);

					// The line runs the full 182.5 width above the lower copy's frame at y - 10.
					_win.Document.AddBorder(_win.Border(x + 1,      y - 10, 182.5, 5,  bankText,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));

					// 공급자 전화번호
					if (m_receiptOptions.IsPrintFromTel)
					{
						// The supplier phone goes on the lower copy only; the upper copy shows the
						// recipient phone instead.
						_win.Document.AddBorder(_win.Border(x + 1,	 y - 5,	 61, 5,   fromInfo.PrintTel,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));
					}

					// 전표 비고
					if (m_receiptOptions.IsPrintSlipBigo)
					{
						string slipText			= string.Format("전표비고: {0}", _data.SlipBigo);
						_win.Document.AddBorder(_win.Border(x + 1,  y + 127.5,  100, 5, slipText,   selColor,  12,	TextAlignment.Left,     false, false, false, false));
					}
					// 공급받는자 비고
					if (m_receiptOptions.IsPrintCustMemoTo)
					{
						// The lower copy uses its own option, IsPrintCustMemoTo, and places the
						// memo 2.5 units higher than on the upper copy.
						_win.Document.AddBorder(_win.Border(x + 119.5,	y + 127.5,	 65, 5, KorPad(toInfo.CustRemarks , 40, false),               selColor, 12,	TextAlignment.Right,	false,	false, false, true)); 
					}
				}
			}
		}

		/// <summary>
		/// A4 2칸 거래명세서 품목 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="_pageIndex"></param>
		/// <param name="_startIndex"></param>
		/// <param name="_lastIndex"></param>
		/// <returns></returns>
		private int ReceiptPrintA4HalfProduct(PrintPreviewWindow _win, PrintData _data, int _pageIndex, int _startIndex, int _lastIndex)
		{
			// Returns the index one past the last item drawn. Both copies start from _startIndex
			// and draw the same items, so the lower copy's value is the one returned. It stays 0
			// when nothing is drawn because _startIndex is at or past the end of ProductList.
			Color selColor		= Colors.Black;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;
			double prdFontSize	= m_receiptOptions.ProdNameFontSize;

			int returnNext		= 0;

			// Picks the page that carries the notice: the statement's last page when
			// IsLastPageUseNoticeView is set, otherwise page 0.
			int lastPage	= 0;
			if (m_receiptOptions.IsLastPageUseNoticeView)
				lastPage	= _lastIndex;
			else
				lastPage	= 0;

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}

				if (pCnt == 1)
				{
					y +=148;
				}

				//
				// 품목 출력 y 좌표 위치
				double posY			= y + 50.5;

				// Reset for each copy, so both copies show the same date tags.
				string beforeTag	= string.Empty;

				int prodCnt			= 0;
				for (int prdIdx = _startIndex; prdIdx < _data.ProductList.Count; prdIdx++)
				{
					ProductInfo pInfo	= _data.ProductList[prdIdx];

					// 품목 + 규격 => 하나의 품목명으로 ..
					string prodName	    = string.Empty;

					// The sequence is the list index plus 1 in two digits, so index 6 prints 07
					// and index 99 onward prints three digits.
					if (m_receiptOptions.IsPrintDealSeq)
					{
						prodName		+= string.Format("{0:00}", prdIdx + 1);
					}

					// Tags print only when the statement spans more than one date. The first item
					// of each date gets a space plus characters 5 to 9 of Dealdate (yyyy-MM-dd
					// gives MM-dd). Later items of the same date get six spaces, the same width as
					// the tag. A Dealdate shorter than 10 characters throws
					// ArgumentOutOfRangeException.
					if (m_receiptOptions.IsPrintDealdate && !_data.DealdateFrom.Equals(_data.DealdateTo))
					{
						string afterTag	= string.Empty;

						if (beforeTag.Equals(pInfo.Dealdate))
						{
							afterTag	= string.Empty;
							prodName	+= new string(' ', 6);
						}
						else
						{
							beforeTag	= pInfo.Dealdate;
							prodName	+= string.Format(" {0}", pInfo.Dealdate.Substring(5, 5));
						}
					}

					// Barcode must be non-null while IsPrintBarcode is on, since Equals is called
					// on it.
					if (m_receiptOptions.IsPrintBarcode && !pInfo.Barcode.Equals(string.Empty))
					{
						prodName		+= string.Format(" {0}", pInfo.Barcode);
					}

					// The name always follows after a space, so the text begins with a space when
					// no sequence number or tag precedes it.
					prodName			+= string.Format(" {0}", pInfo.Name);

					string prodNorm		= pInfo.Norm;

					// Side remarks are appended after a space even when PRemarks is empty or null,
					// so the spec then ends in a space and is never empty.
					if (m_receiptOptions.IsPrintNormSideRemarks)
					{
						prodNorm		+= string.Format(" {0}", pInfo.PRemarks);
					}

					// Must match the divider position in ReceiptPrintA4HalfForm, which uses the
					// same 79 - NormLen.
					double x_normLen	= m_receiptOptions.NormLen;
					double x_prodLen	= 79 - x_normLen;

					// Split mode gives the spec its own box after the divider; merged mode appends
					// it to the name in one 77-wide box. In both modes the upper copy shows the
					// spec only with IsPrintFromNorm and the lower copy only with IsPrintToNorm.
					if (m_receiptOptions.IsProdSplitNorm)
					{
						_win.Document.AddBorder(_win.Border(x + 1,			posY,		x_prodLen - 2,	4.25,	prodName,		selColor,				prdFontSize,    TextAlignment.Left,		false,  false, false, false));
						if (pCnt == 0)
						{
							if (m_receiptOptions.IsPrintFromNorm && !prodNorm.Equals(string.Empty))
							{
								_win.Document.AddBorder(_win.Border(x + x_prodLen + 1,	posY,		x_normLen  - 2,	4.25,	prodNorm,		selColor,				12,    TextAlignment.Left,		false,  false, false, false));
							}
						}
                        else
                        {
                            // 공급받는자 인쇄시 규격 출력
                            if (m_receiptOptions.IsPrintToNorm && !prodNorm.Equals(string.Empty))
                            {
                                _win.Document.AddBorder(_win.Border(x + x_prodLen + 1, posY, x_normLen - 2, 4.25, prodNorm, selColor, 12, TextAlignment.Left, false, false, false, false));
                            }
                        }
					}
					else
					{
						if (pCnt == 0)
						{
							if (m_receiptOptions.IsPrintFromNorm && !prodNorm.Equals(string.Empty))
							{
								prodName	+= string.Format(" {0}", prodNorm);
							}
						}
						else
						{
							// 공급받는자 인쇄시 규격 출력
							if (m_receiptOptions.IsPrintToNorm && !prodNorm.Equals(string.Empty))
							{
								prodName	+= string.Format(" {0}", prodNorm);
							}
						}
						_win.Document.AddBorder(_win.Border(x + 1,		    posY,		77,	4.25,	prodName,		selColor,				prdFontSize,    TextAlignment.Left,		false,  false, false, false));
					}

					_win.Document.AddBorder(_win.Border(x + 80,		    posY,		9.5,	4.25,	pInfo.Unit,		selColor,				12,	TextAlignment.Left,	    false,	false, false, true));

					// A zero quantity prints blank. A negative quantity turns red only when
					// IsReturnColor is on; otherwise it prints in black with its sign.
					Color qntColor  = selColor;
					string showQnt	= string.Empty;
					if (pInfo.Qty == 0)
					{
						showQnt		= string.Empty;
					}
					else if (pInfo.Qty < 0 && m_receiptOptions.IsReturnColor)
					{
						qntColor	= Colors.Red;
						// Rounds to the configured quantity decimals with halves away from zero,
						// so 2.5 at 0 decimals gives 3 and -2.5 gives -3; the result is then
						// formatted by SetComma.
						showQnt		= _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}
					else 
					{
						showQnt 	= _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					// Box view replaces the rounded text with raw BoxQty/PceQty(Qty), such as
					// 3/4(40), even for a zero quantity. Texts over 11 characters get a box 2.5
					// units further left, 23 wide instead of 18.5, in 10-point type.
					if (this.m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
					{
						showQnt = pInfo.BoxQty + "/" + pInfo.PceQty + "(" + pInfo.Qty + ")";

                        if (showQnt.Length > 11)
                        {
                            _win.Document.AddBorder(_win.Border(x + 89, posY, 23, 4.25, showQnt, qntColor, 10, TextAlignment.Right, false, false, false, true));
                        }
                        else
                        {
						    _win.Document.AddBorder(_win.Border(x + 91.5, posY, 18.5, 4.25, showQnt, qntColor, 12, TextAlignment.Right, false, false, false, true));
                        }
					}
					else
					{
						_win.Document.AddBorder(_win.Border(x + 91.5,		posY,		18.5,	4.25,	showQnt,	qntColor,				12,	TextAlignment.Right,	false,	false, false, true));
					}

					// Price prints even when zero, with no IsShowZeroAmount test here, unlike
					// amount and VAT.
					if (m_receiptOptions.IsPrintPrice)
					{
						string showPrice	= _win.SetComma(Math.Round(pInfo.Price, GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero).ToString());
						_win.Document.AddBorder(_win.Border(x + 112,		posY,		19.5,	4.25,	showPrice,				selColor,				12,	TextAlignment.Right,	false,	false, false, true));
					}

					if (m_receiptOptions.IsPrintAmount)
					{
						// With IsAddVat the amount column shows Amount + Vat, so 10000 and 1000
						// give 11000 before formatting. A zero sum prints 0 only with
						// IsShowZeroAmount, otherwise nothing.
						double itemAmount	= pInfo.Amount;
						if(m_receiptOptions.IsAddVat)
							itemAmount += pInfo.Vat;

						string showAmount;
						if (itemAmount == 0)
						{
							showAmount	= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
						}
						else
						{
							showAmount	= _win.SetComma(Math.Round(itemAmount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
						}

						_win.Document.AddBorder(_win.Border(x + 133.5,	posY,		24.5,	4.25,	showAmount, 			Colors.Black,   		    12,	TextAlignment.Right,	false,	false, false, true));
					}

                    // 세액 비고 사용여부 : 세액은 "단가 * 수량"으로 계산
					if (m_receiptOptions.IsPrintVatRemarks)
					{
						_win.Document.AddBorder(_win.Border(x + 160,		posY,		23.5,	4.25,	pInfo.Remarks,			Colors.Black,   		    12,	TextAlignment.Left,	    false,	false,  false, false));
					}
					else if(m_receiptOptions.IsPrintSupplyPriceVat)
					{
						string showVat		= string.Empty;

						if (pInfo.Vat == 0)
						{
							showVat		= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
						}
						else
						{
							showVat		= _win.SetComma(Math.Round(pInfo.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
						}

						_win.Document.AddBorder(_win.Border(x + 160,		posY,		23.5,	4.25,	showVat, 			Colors.Black,   		      12,	TextAlignment.Right,	false,	false, false, true));
					}

					// Each item moves posY down one 4.25 row.
					posY			+= 4.25;
					// Set before the break test, so the item that triggers the break counts as
					// drawn and the next page starts after it.
					returnNext		 = prdIdx + 1;
					
					int lastLineCnt	= 0;
					if (m_receiptOptions.IsUseNotice)
						lastLineCnt = 11;
					else
						lastLineCnt = 14;

					// && binds tighter than ||, so this reads as (notice page, row count reached,
					// notice on and notice text present) or fifteen rows drawn. prodCnt is tested
					// before it is incremented, so prodCnt 14 means the fifteenth row was just
					// drawn. prodCnt counts the rows on this copy, not the index into the whole
					// ProductList. With a notice, lastLineCnt 11 stops after the twelfth row, giving 12 item
					// rows plus the 3 notice rows, which fill the 15.
					if (	_pageIndex == lastPage
						&&	prodCnt == lastLineCnt
						&&	m_receiptOptions.IsUseNotice
						&& !m_receiptOptions.Notice.Length.Equals(0)
						|| prodCnt == 14)
					{
						break;
					}

					prodCnt++;
				}

				// 모든 품목 출력
				int restLine		= 15;

				//==============================================================
				// 알림란 처리
				if (_pageIndex == lastPage)
				{
					// The notice block draws only on the page chosen as lastPage, and only when
					// notices are enabled and the text is not empty.
					if (m_receiptOptions.IsUseNotice)
					{
						if (!m_receiptOptions.Notice.Length.Equals(0))
						{
							// The three vertical label cells fill rows 13 to 15 (y + 101.5, 105.75
							// and 110), the rows left free when the item loop stops after 12 rows.
							_win.Document.AddBorder(_win.Border(x,	y + 101.5,	11, 4.25,	"알",				Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));
							_win.Document.AddBorder(_win.Border(x,	y + 105.75,	11, 4.25,	"림",				Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));
							_win.Document.AddBorder(_win.Border(x,	y + 110,	11, 4.5, "판",  Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));

							// Splitting on both CR and LF with empty parts removed means a CRLF
							// break or a blank line produces no empty row.
							string[] splitNotice		= m_receiptOptions.Notice.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

							double linePos		= 0;
							int subLength		= 0;

							for (int cnt = 0; cnt < splitNotice.Length; cnt++)
							{
								if (cnt > 0)
								{
									linePos		+= 4.25;
								}

								// Each notice line is cut to its first 56 characters and placed
								// 4.25 units below the previous one, starting at y + 97.
								subLength			= 56;
								if (splitNotice[cnt].Length < 56)
								{
									subLength		= splitNotice[cnt].Length;
								}

								_win.Document.AddBorder(_win.Border(x + 11,	y + 97 + linePos,	173.7,	13, splitNotice[cnt].Substring(0, subLength),   				Colors.Black,	12,    TextAlignment.Left,	    false,  false, false, true));
							}

							// The notice takes 3 of the 15 rows. The line below then subtracts one
							// per item drawn, found as (posY - (y + 50.5)) / 4.25. For example, 5
							// items on the notice page leave 15 - 3 - 5 = 7 free rows for summary
							// lines.
							restLine -= 3;
						}
					}
				}

				// 공백으로 인한 처리 사항
				restLine			= restLine - Convert.ToInt32((posY - (y + 50.5)) / 4.25);

				// DC 처리
				if (restLine > 0 && m_receiptOptions.IsDcChangeTotal && !_data.Total.Dc.Equals(0) && _data.Total.IsPrintDc.Equals(false))
				{
					// The DC row needs a free row, DC shown net in the total, a non-zero DC and no
					// earlier DC row for this statement. The flag is set only while drawing the
					// lower copy, so the upper copy of the same page also gets the row and later
					// pages skip it. When only the upper copy prints, the flag is never set here.
					string showDc		= string.Format("DC : {0}", _win.SetComma(Math.Round(_data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString()));
					
					_win.Document.AddBorder(_win.Border(x + 133.5,	posY,		24.5,	4.25,	showDc,	          		Colors.Black,   		    12,	TextAlignment.Right,	false,	false, false, true));

					// on가 텍스트
					if (pCnt == 1)
						_data.Total.IsPrintDc	= true;

					posY		+= 4.25;
					restLine--;
				}

				// 수량 처리
				if (restLine > 0 && m_receiptOptions.IsPrintQntSum && !_data.Total.Qty.Equals(0) && _data.Total.IsPrintQty.Equals(false))
				{
					// Same print-once rule as the DC row; red is used for a negative total only
					// when IsReturnColor is on.
					Color qntColor  = selColor;
					string showQnt	= string.Empty;
					if (Convert.ToDouble(_data.Total.Qty) == 0)
					{
						showQnt		= string.Empty;
					}
					else if (_data.Total.Qty < 0 && m_receiptOptions.IsReturnColor)
					{
						qntColor	= Colors.Red;
						showQnt		= _win.SetComma(Math.Round(_data.Total.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}
					else 
					{
						showQnt 	= _win.SetComma(Math.Round(_data.Total.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					_win.Document.AddBorder(_win.Border(x + 1,	posY,		79,	4.25,	"[수량합계]",	qntColor,							12,	TextAlignment.Left,	    false,	false, false, true));

					if (m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
					{
						// Box view shows the raw total box and piece counts with the total
						// quantity in parentheses, with the same 11-character switch to a smaller,
						// wider box as item rows.
						showQnt = _data.Total.BoxQty + "/" + _data.Total.PceQty + "(" + _data.Total.Qty + ")";
                        if (showQnt.Length > 11)
                        {
					        _win.Document.AddBorder(_win.Border(x + 89, posY, 23, 4.25, showQnt, qntColor, 10, TextAlignment.Right, false, false, false, true));
                        }
                        else
                        {
                            _win.Document.AddBorder(_win.Border(x + 91.5, posY, 18.5, 4.25, showQnt, qntColor, 12, TextAlignment.Right, false, false, false, true));
                        }
					}
					else
					{
						_win.Document.AddBorder(_win.Border(x + 91.5,	posY,		18.5,	4.25,	showQnt,						qntColor,							12,	TextAlignment.Right,	false,	false, false, true));
					}

					// on가 텍스트
					if (pCnt == 1)
						_data.Total.IsPrintQty	= true;

					posY		+= 4.25;
					restLine--;
				}

				// 입금 처리
				if (restLine > 0 && m_receiptOptions.IsPrintReceive && !_data.Total.Receive.Equals(0) && _data.Total.IsPrintReceive.Equals(false))
				{
					// Formatted with #,##0, so the receive total rounds to a whole number whatever
					// the configured amount decimals. Label and value both use the statement's
					// ReceiveTxtColor.
					string showReceive			= _data.Total.Receive.ToString("#,##0");

					_win.Document.AddBorder(_win.Border(x + 1,		posY,		79,		4.25,	"[ 입  금 ]",							_data.ReceiveTxtColor,				12,	TextAlignment.Left,	    false,	false, false, true));
					_win.Document.AddBorder(_win.Border(x + 133.5,	posY,		24.5,	4.25,	showReceive,							_data.ReceiveTxtColor,				12,	TextAlignment.Right,	false,	false, false, true));

					// on가 텍스트
					if (pCnt == 1)
						_data.Total.IsPrintReceive	= true;

					posY		+= 4.25;
					restLine--;
				}

				// 이하 여백
				if (restLine > 0)
				{
					// When a row is still free after the summary rows, an end-of-list marker goes
					// in the name area; a full copy gets none.
					string showRest		= "==== 이 하 여 백 ====";
					_win.Document.AddBorder(_win.Border(x,		posY,		79.5,	4.25,	showRest,		selColor,							12,	TextAlignment.Center,	false,	false, false, true));
				}
			}

			return returnNext;
		}

		/// <summary>
		/// A4 2칸 거래명세서 하단 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="pageIndex"></param>
		private void ReceiptPrintA4HalfBottom(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			// Returns before drawing anything when totals are off; the option applies to both
			// copies.
			if (!m_receiptOptions.IsPrintTotalAmount) return;

			Color selColor		= Colors.Black;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;

			// A trimmed, non-blank Unit plus one space is put before every amount in the band; a
			// blank Unit adds nothing.
			string unit			= string.Empty;
			if (!m_receiptOptions.Unit.TrimEnd().Equals(string.Empty))
			{
				unit			= m_receiptOptions.Unit.TrimEnd() + " ";
			}

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}

				if (pCnt == 1)
				{
					y			+= 148;
				}

				// PrintTotalAmountType 0 prints totals on the first page only and 1 on the last
				// page only; any other value prints them on every page. The test sits inside the
				// copy loop, so both copies follow the same rule. For example, with PageCount 3
				// and type 1, only page index 2 gets totals.
				if (m_receiptOptions.PrintTotalAmountType == 0 && pageIndex != 0)
				{
					continue;
				}

				if(m_receiptOptions.PrintTotalAmountType == 1 && pageIndex != _data.PageCount - 1)
				{
					continue;
				}

				string showAll		= unit;

				// With IsDcChangeTotal the total is Amount + Vat - Dc, so 10000, 1000 and 500 give
				// 10500; otherwise Dc is ignored here. The supply and VAT cells below never
				// subtract Dc.
				if (m_receiptOptions.IsDcChangeTotal)
				{
					showAll		+= _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat - _data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				}
				else
				{
					showAll		+= _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				}

				// The total goes in the cell right of the total label, x + 86.5 to x + 113.5.
				_win.Document.AddBorder(_win.Border(x+86.5,		y+114.5,	27,		8.5,	showAll,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

				if (m_receiptOptions.IsPrintSupplyPriceVat)
				{
					string showSum	    = unit + _win.SetComma(Math.Round(_data.Total.Amount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+12,		y+114.5,	30.5,   8.5,	showSum,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

					string showVat	    = unit + _win.SetComma(Math.Round(_data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+49.5,		y+114.5,	30,		8.5,	showVat,							selColor,		13,    TextAlignment.Right,	false, false, false, true));
				}

				// Previous receivable and current receivable fill the last two value cells of the
				// band.
				if (m_receiptOptions.IsPrintReceivable)
				{
					string beforeRecv   = unit + _win.SetComma(Math.Round(_data.Total.BeforeRecvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+122.5,	y+114.5,	25.5,   8.5,	beforeRecv,							selColor,		13,	TextAlignment.Right,	false, false, false, true));

					string recv			= unit + _win.SetComma(Math.Round(_data.Total.Recvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+157,		y+114.5,	26.5,	8.5,	recv,							selColor,		13,	TextAlignment.Right,	false, false, false, true));
				}
			}
		}

		#endregion

		#region A4 2칸 거래명세서 (비고)

		/// <summary>
		/// A4 2칸 거래명세서 (비고)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_isDrawForm"></param>
		private void ReceiptPrintA4HalfBigo(PrintPreviewWindow _win, bool _isDrawForm)
		{
			// Same page loop as ReceiptPrintA4Half, using the remarks-column form, header, product
			// and bottom routines.
			_win.m_bPrintBack	= _isDrawForm;
			_win.m_PageCount	= m_totalPageCount;
			_win.InitializeDocument();

			int docPageCnt		= 0;
			foreach (PrintData pData in m_printDataList)
			{
				int pageCnt		= pData.PageCount;
				int prdIdx		= 0;
				for (int pCnt = 0; pCnt < pageCnt; pCnt++)
				{
					_win.pageCanvas.Children.Clear();

					_win.Document.CurrentPageIndex	= docPageCnt;
					var pageData	= _win.Document.CurrentPage;

					ReceiptPrintA4HalfBigoForm(_win);							// 서식 출력
					ReceiptPrintA4HalfBigoHeader(_win, pData, pCnt);			// 상단 출력
					prdIdx = ReceiptPrintA4HalfBigoProduct(_win, pData, pCnt, prdIdx, pageCnt - 1);	// 품목 출력
					if (!m_stockMove)
					{
						ReceiptPrintA4HalfBigoBottom(_win, pData, pCnt);		// 하단 출력
					}

					docPageCnt++;
				}
			}

			_win.DrawPage();
		}

		/// <summary>
		/// A4 2칸 거래명세서 서식 출력 (비고)
		/// </summary>
		/// <param name="_win"></param>
		private void ReceiptPrintA4HalfBigoForm(PrintPreviewWindow _win)
		{
            // Same frame, header grid and copy handling as ReceiptPrintA4HalfForm; only the item
            // columns and their titles differ.
            Color selColor = this.m_RedColor;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}

				// Same cut line as the first half form, at y + 136 of the upper copy.
				if (pCnt == 1)
				{
					// 절취선 처리하기
					for (double tearLinePosX = 100; tearLinePosX < _win.pageCanvas.Width - 619; tearLinePosX += 100)
					{
						Line tearLine = new Line();			
						tearLine.X1		= PrintPreviewWindow.Mm2Pixel(0);
						tearLine.Y1		= PrintPreviewWindow.Mm2Pixel(y + 136);
						tearLine.X2		= PrintPreviewWindow.Mm2Pixel(_win.pageCanvas.Width - 619);
						tearLine.Y2		= PrintPreviewWindow.Mm2Pixel(y + 136);
						tearLine.Stroke	= System.Windows.Media.Brushes.Black;         
						tearLine.StrokeDashArray	= DoubleCollection.Parse("4, 3");
						_win.Document.AddLine(tearLine);
					}

					y		+= 148;		// 다음 용지 처리
				}
                if (pCnt == 1)
                {
                    selColor = this.m_BlueColor;
                }

				//========================================
				// 양식 인쇄
				//========================================
				// 헤더
				_win.Document.AddLine(_win.Line(x,				y + 8,		x + 184.5,	y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x,				y + 123,	x + 184.5,	y + 123,	selColor, 2));
				_win.Document.AddLine(_win.Line(x,				y + 8,		x,			y + 123,	selColor, 2));
				_win.Document.AddLine(_win.Line(x + 184.5,		y + 8,		x + 184.5,	y + 123,	selColor, 2));

				_win.Document.AddLine(_win.Line(x + 64,			y - 4,		x + 119,	y - 4,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 64,			y + 7,		x + 119,	y + 7,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 64,			y - 4,		x + 64,		y + 7,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 119,		y - 4,		x + 119,	y + 7,		selColor, 1));

				_win.Document.AddLine(_win.Line(x,				y + 0,		x + 63,		y + 0,		selColor, 2));
				_win.Document.AddLine(_win.Line(x,				y + 0,		x,			y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 63,			y + 0,		x + 63,		y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 11,			y + 0,		x + 11,		y + 8,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 133,		y + 0,		x + 184.5,	y + 0,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 133,		y + 0,		x + 133,	y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 184.5,		y + 0,		x + 184.5,	y + 8,		selColor, 2));
				_win.Document.AddLine(_win.Line(x + 145.5,		y + 0,		x + 145.5,	y + 8,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 5,			y + 16.5,	x + 85.5,	y + 16.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 5,			y + 25,		x + 85.5,	y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 5,			y + 33.5,	x + 85.5,	y + 33.5,	selColor, 1));

				_win.Document.AddLine(_win.Line(x + 5,			y + 8,		x + 5,		y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 11,			y + 8,		x + 11,		y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 58,			y + 16.5,	x + 58,		y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 64,			y + 16.5,	x + 64,		y + 25,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 39,			y + 33.5,	x + 39,		y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 45,			y + 33.5,	x + 45,		y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 90.5,		y + 16.5,	x + 184.5,	y + 16.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 25,		x + 184.5,	y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 33.5,	x + 184.5,	y + 33.5,	selColor, 1));

				_win.Document.AddLine(_win.Line(x + 85.5,		y + 8,		x + 85.5,	y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 8,		x + 90.5,	y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 96.5,		y + 8,		x + 96.5,	y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 143.5,		y + 16.5,	x + 143.5,	y + 25,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 149.5,		y + 16.5,	x + 149.5,	y + 25,		selColor, 1));

				_win.Document.AddLine(_win.Line(x + 128.5,		y + 33.5,	x + 128.5,	y + 42,		selColor, 1));
				_win.Document.AddLine(_win.Line(x + 134.5,		y + 33.5,	x + 134.5,	y + 42,		selColor, 1));

				// 품목
				_win.Document.AddLine(_win.Line(x,				y + 42,		x + 184.5,	y + 42,		selColor, 1));

				_win.Document.AddLine(_win.Line(x,				y + 50.5,	x + 184.5,	y + 50.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 59  ,	x + 184.5,	y + 59,		selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 67.5,	x + 184.5,	y + 67.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 76  ,	x + 184.5,	y + 76,		selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 84.5,	x + 184.5,	y + 84.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 93,		x + 184.5,	y + 93,		selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 101.5,	x + 184.5,	y + 101.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 110,	x + 184.5,	y + 110,	selColor, 1));
				_win.Document.AddLine(_win.Line(x,				y + 114.5,	x + 184.5,	y + 114.5,	selColor, 1));

				// Dividers at x + 69.5, 79.5, 90.5, 111, 135 and 159 narrow the name column and
				// add a remarks column on the right. Every X in ReceiptPrintA4HalfBigoProduct is
				// set against these lines.
				_win.Document.AddLine(_win.Line(x + 69.5,		y + 42,		x + 69.5,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 79.5,		y + 42,		x + 79.5,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 90.5,		y + 42,		x + 90.5,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 111,		y + 42,		x + 111,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 135,		y + 42,		x + 135,	y + 114.5,	selColor, 1));
				_win.Document.AddLine(_win.Line(x + 159,		y + 42,		x + 159,	y + 114.5,	selColor, 1));

				// 규격 처리
				if (m_receiptOptions.IsProdSplitNorm)
				{
					// The spec divider is measured from the narrower 69.5 name column, so NormLen
					// 25 puts it at x + 44.5.
					double x_lineMove	= m_receiptOptions.NormLen;
					double x_linePos	= 69.5 - x_lineMove;

					_win.Document.AddBorder(_win.Border(x + x_linePos, y + 50.5, 0.3,  64,  "", selColor, 1000, TextAlignment.Center,false, false, true,true));
				}

				// 공급
				_win.Document.AddLine(_win.Line(x + 11,  y + 114.5,  x + 11,  y + 123, selColor, 1));

				// 세액
				_win.Document.AddLine(_win.Line(x + 43.5,  y + 114.5,  x + 43.5,  y + 123, selColor, 1));
				_win.Document.AddLine(_win.Line(x + 48.5,  y + 114.5,  x + 48.5,  y + 123, selColor, 1));

				// 합계
				_win.Document.AddLine(_win.Line(x + 80.5,  y + 114.5,  x + 80.5,  y + 123, selColor, 1));
				_win.Document.AddLine(_win.Line(x + 85.5,  y + 114.5,  x + 85.5,  y + 123, selColor, 1));

				// 전미수, 미수금
				_win.Document.AddLine(_win.Line(x + 114.5,  y + 114.5,  x + 114.5,  y + 123, selColor, 1));
				_win.Document.AddLine(_win.Line(x + 121.5,  y + 114.5,  x + 121.5,  y + 123, selColor, 1));

				_win.Document.AddLine(_win.Line(x + 149,  y + 114.5,  x + 149,  y + 123, selColor, 1));
				_win.Document.AddLine(_win.Line(x + 156,  y + 114.5,  x + 156,  y + 123, selColor, 1));


				// 제목
				_win.Document.AddText(_win.Text(x + 68,	 y - 4, m_Title, selColor, 28, true));

				// 공급자, 공급받는자
				if (pCnt == 0)
					_win.Document.AddText(_win.Text(x + 160,  y - 5, "(공급자 보관용)", selColor, 13));
				else
					_win.Document.AddText(_win.Text(x + 153,  y - 5, "(공급받는자 보관용)", selColor, 13));

				// 일자, 인수자
				_win.Document.AddText(_win.Text(x + 2,  y + 1.5f, "일자", selColor, 13));
				_win.Document.AddText(_win.Text(x + 134,  y + 1.5f, "인수자", selColor, 13));

				// 공급자
				_win.Document.AddText(_win.Text(x + 1,  y + 13, "공", selColor, 12));
				_win.Document.AddText(_win.Text(x + 1,  y + 23, "급", selColor, 12));
				_win.Document.AddText(_win.Text(x + 1,  y + 33, "자", selColor, 12));

				_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 8.5, "등록", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 12, "번호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 19, "상호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 59 + 0.5,  y + 17, "성", selColor, 10));
				_win.Document.AddText(_win.Text(x + 59 + 0.5,  y + 21, "명", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 27.5f, "주소", selColor, 10));
				_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 36, "업태", selColor, 10));
				_win.Document.AddText(_win.Text(x + 40 + 0.5,  y + 34, "종", selColor, 10));
				_win.Document.AddText(_win.Text(x + 40 + 0.5,  y + 38, "목", selColor, 10));

				// 공급받는자
				_win.Document.AddText(_win.Text(x + 86.5,  y + 13, "공", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,  y + 18, "급", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,  y + 23, "받", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,  y + 28, "는", selColor, 12));
				_win.Document.AddText(_win.Text(x + 86.5,  y + 33, "자", selColor, 12));

				_win.Document.AddText(_win.Text(x + 91,  y + 8.5, "등록", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,  y + 12, "번호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,  y + 19, "상호", selColor, 10));
				_win.Document.AddText(_win.Text(x + 145,  y + 17, "성", selColor, 10));
				_win.Document.AddText(_win.Text(x + 145,  y + 21, "명", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,  y + 27.5f, "주소", selColor, 10));
				_win.Document.AddText(_win.Text(x + 91,  y + 36, "업태", selColor, 10));
				_win.Document.AddText(_win.Text(x + 130,  y + 34, "종", selColor, 10));
				_win.Document.AddText(_win.Text(x + 130,  y + 38, "목", selColor, 10));

				// 품목
                _win.Document.AddText(_win.Text(x + 21.5,     y + 44.0f,	"품    목  (규    격)", selColor, 14));
				_win.Document.AddText(_win.Text(x + 70.7,	y + 44.0f,	"단위", selColor, 14));
                _win.Document.AddText(_win.Text(x + 81,      y + 44.0f,  "수 량", selColor, 14));
                if (this.m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
                {
                    _win.Document.AddText(_win.Text(x + 79, y + 47.5f, "(박스/낱개)", Colors.Black, 9, false));
                }
				_win.Document.AddText(_win.Text(x + 95.3,	y + 44.0f,	"단   가", selColor, 14));
				_win.Document.AddText(_win.Text(x + 117,	y + 44.0f,	"금    액", selColor, 14));
				_win.Document.AddText(_win.Text(x + 141.5,	y + 44.0f,	"세   액", selColor, 14));
				// This title heads the remarks column that ReceiptPrintA4HalfBigoProduct fills
				// from each item's Remarks.
				_win.Document.AddText(_win.Text(x + 166,	y + 44.0f,	"비   고", selColor, 14));

				// 합계
				_win.Document.AddText(_win.Text(x + 2,  y + 114.5f, "공 급", selColor, 12));
				_win.Document.AddText(_win.Text(x + 2,  y + 118.5f, "가 액", selColor, 12));

				_win.Document.AddText(_win.Text(x + 44.5,  y + 114.5f, "세", selColor, 12));
				_win.Document.AddText(_win.Text(x + 44.5,  y + 118.5f, "액", selColor, 12));

				_win.Document.AddText(_win.Text(x + 81.5,  y + 114.5f, "합", selColor, 12));
				_win.Document.AddText(_win.Text(x + 81.5,  y + 118.5f, "계", selColor, 12));

				_win.Document.AddText(_win.Text(x + 115,  y + 117, "전미수", selColor, 8));
				_win.Document.AddText(_win.Text(x + 149.5,  y + 117, "미수금", selColor, 8));


                if (this.b_BottomMjView == false)
                {
                    _win.Document.AddText(_win.Text(x + 1, y + 123.5f, "예시소프트 http://www.vendor.example", selColor, 14));
                    _win.Document.AddText(_win.Text(x + 138, y + 123.5f, "프로그램 및 용지 문의 : 0000-0000", selColor, 11));
                }
			}
		}

		/// <summary>
		/// A4 2칸 거래명세서 상단 출력 (비고)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="pageIndex"></param>
		private void ReceiptPrintA4HalfBigoHeader(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			// Mirrors ReceiptPrintA4HalfHeader, with a few different byte limits and positions.
			Color selColor		= Colors.Black;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}
		
				if (pCnt == 1)
				{
					y	+= 148;		// 다음 용지 처리
				}

				// Same per-statement page text, e.g. (1/2) on the first of two pages.
				string pageText	= string.Format("({0}/{1})", pageIndex + 1, _data.PageCount);
				_win.Document.AddBorder(_win.Border(x + 160,	y - 10, 20, 5, pageText, selColor, 13, TextAlignment.Right, false, false, false, true));

				//==================================================================
				// 일자
				string issueDate, dealNum;

				// Same date and deal-number rules as the first half header: at least eight
				// characters after hyphens are removed, and at least 12 characters for a non-empty
				// deal number.
				if (m_receiptOptions.IsPrintIssueDate)
				{
					if (m_receiptOptions.IsFreeIssueDate)
						issueDate	= m_receiptOptions.FreeIssueDate.Replace("-", string.Empty);
					else
						issueDate	= _data.DealdateTo.Replace("-", string.Empty);

					issueDate	    = string.Format("{0}년 {1}월 {2}일", issueDate.Substring(0, 4), issueDate.Substring(4, 2), issueDate.Substring(6, 2));

					// 거래번호
					dealNum	= string.Empty;
					if (m_receiptOptions.IsPrintDealNum && !_data.DealnumTo.Equals(string.Empty))
					{
						dealNum		= _data.DealnumTo;
						dealNum		= string.Format("{0}-{1}", dealNum.Substring(6, 4), dealNum.Substring(10, 2));
					}

					_win.Document.AddBorder(_win.Border(x + 12,		y + 0,		50, 8,	issueDate + "  " + dealNum, selColor, 13, TextAlignment.Center, false, false, false, true));
				}
				// Empty bordered box in the receiver cell of the top row.
				_win.Document.AddBorder(_win.Border(x + 146.5,	y + 0,		37, 8,	"", selColor, 13, TextAlignment.Center, false, false, false, true));

				//============================================================
				// 공급자
				FromInfo fromInfo		= _data.From;

				if (m_receiptOptions.IsPrintFromInfo)
				{
					_win.Document.AddBorder(_win.Border(x + 12,		y + 8,		72.5, 8.5,	fromInfo.CompSn,							selColor, 14,	TextAlignment.Center,	false,	false, false, true));

					_win.Document.AddBorder(_win.Border(x + 12,		y + 16.5,	45,   8.5,	KorPad(fromInfo.CompName,			52	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
					_win.Document.AddBorder(_win.Border(x + 65,		y + 16.5,	23,   8.5,	KorPad(fromInfo.CeoName,			24	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));

					// This layout cuts the supplier address at 82 bytes instead of 84.
					_win.Document.AddBorder(_win.Border(x + 12,		y + 25,	    72.5, 8.5,	KorPad(fromInfo.AddrM + fromInfo.AddrD,	 82	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));

					// Business type gets a 26-wide box and 28 bytes here, against 28 and 32 in the
					// first half header.
					_win.Document.AddBorder(_win.Border(x + 12,		y + 33.5,	26,   8.5,	KorPad(fromInfo.BizStats,			28	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
					_win.Document.AddBorder(_win.Border(x + 46,		y + 33.5,	38.5, 8.5,	KorPad(fromInfo.BizItem ,			44	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
				}

				//============================================================
				// 인감
				if (m_receiptOptions.IsPrintSeal)
				{
					_win.Document.AddBorder(_win.Border(x + 76,		y + 14.75,	m_receiptOptions.SealSize * 10, m_receiptOptions.SealSize * 10, m_SealPath,			selColor, 14, TextAlignment.Left, false, true, false, true));
				}

				//============================================================
				// 공급받는자
				ToInfo toInfo		= _data.To;
				// Same recipient font rule: option size plus 10.
				int toFontSize		= m_receiptOptions.ToFontSize + 10;

				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 8,	     85, 8.5,	toInfo.CompSn,							selColor, 14,			TextAlignment.Center,	false,	false, false, true));
                
                string sCustName    = m_receiptOptions.IsPrintCustCode2 ? 
                                     toInfo.Code2 + " " + toInfo.CompName
                                     : toInfo.CompName;
				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 16.5,	45, 8.5,	KorPad(sCustName ,			52	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 150.5,	y + 16.5,	33, 8.5,	KorPad(toInfo.CeoName,			36	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 25,	     86, 8.5,	KorPad(toInfo.AddrM + toInfo.AddrD,		100	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 97.5,	y + 33.5,	30, 8.5,	KorPad(toInfo.BizStats,			32	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 135.5,	y + 33.5,	48, 8.5,	KorPad(toInfo.BizItem ,			52	, false),	selColor, toFontSize,	TextAlignment.Left,		false,	false, false, true));

				//============================================================
				// 기타 내용
				if (pCnt == 0)
				{
					// 공급받는자 전화번호
					if (m_receiptOptions.IsPrintToTel)
					{
						_win.Document.AddBorder(_win.Border(x + 1,    y - 6,	 61, 6,   toInfo.PrintTel,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));
					}

					// 담당자
					if (m_receiptOptions.IsPrintToCharge)
					{
						string chargeName		= string.Format("담당자: {0}", _data.ChargeName);

						_win.Document.AddBorder(_win.Border(x + 1,	 y + 130,	 40, 5, chargeName,                  selColor, 12,	TextAlignment.Left,		false,	false, false, true)); 
					}

					// 출력일시
					if (m_receiptOptions.IsPrintA4HalfIssueDateTime)
					{
						string issueDateTime	= string.Format("출력: {0:MM/dd HH:mm}", DateTime.Now);
						_win.Document.AddBorder(_win.Border(x + 70,	 y + 130,	 44.5, 5, issueDateTime,             selColor, 12,	TextAlignment.Center,	false,	false, false, true)); 
					}
					// 공급받는자 비고
					if (m_receiptOptions.IsPrintCustMemo)
					{
						_win.Document.AddBorder(_win.Border(x + 119.5,	y + 130,	 65, 5, KorPad(toInfo.CustRemarks , 40, false),               selColor, 12,	TextAlignment.Right,	false,	false, false, true)); 
					}

					// 전표 비고
					if (m_receiptOptions.IsPrintSlipBigo)
					{
						string slipText			= string.Format("전표비고: {0}", _data.SlipBigo);
						// The slip memo sits 1 unit higher here (y - 10) than in the first half
						// header (y - 9).
						_win.Document.AddBorder(_win.Border(x + 64,		y - 10,		 100, 5, slipText, selColor,  12,	TextAlignment.Left,     false,  false, false, false));
					}
				}
				else
				{
					string bankText			= string.Empty;

					// 담당자
					if (m_receiptOptions.IsPrintFromCharge)
						bankText			= string.Format("담당자: {0}", _data.ChargeName);

					// 계좌번호
					if (m_receiptOptions.IsPrintBankbook)
						bankText			+= string.Format(" {0}", _data.BankAccountFullInfo);

					// Added even when its text is empty, as in the first half header.
					_win.Document.AddBorder(_win.Border(x + 1,      y - 10, 182.5, 5,  bankText,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));


					// 공급자 전화번호
					if (m_receiptOptions.IsPrintFromTel)
					{
						_win.Document.AddBorder(_win.Border(x + 1,	 y - 5,	 61, 5,   fromInfo.PrintTel,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));
					}

					// 전표 비고
					if (m_receiptOptions.IsPrintSlipBigo)
					{
						string slipText			= string.Format("전표비고: {0}", _data.SlipBigo);
						_win.Document.AddBorder(_win.Border(x + 1,  y + 127.5,  100, 5, slipText,   selColor,  12,	TextAlignment.Left,     false, false, false, false));
					}
					// 공급받는자 비고
					if (m_receiptOptions.IsPrintCustMemoTo)
					{
						_win.Document.AddBorder(_win.Border(x + 119.5,	   y + 127.5,	     65, 5, KorPad(toInfo.CustRemarks , 40, false),               selColor, 12,	TextAlignment.Right,	false,	false, false, true)); 
					}
				}
			}
		}

		/// <summary>
		/// A4 2칸 거래명세서 품목 출력 (비고)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="_pageIndex"></param>
		/// <param name="_startIndex"></param>
		/// <param name="_lastIndex"></param>
		/// <returns></returns>
		private int ReceiptPrintA4HalfBigoProduct(PrintPreviewWindow _win, PrintData _data, int _pageIndex, int _startIndex, int _lastIndex)
		{
			// Same paging contract as ReceiptPrintA4HalfProduct: the return value is one past the
			// last drawn index, and both copies draw the same items from _startIndex.
			Color selColor		= Colors.Black;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;
			double prdFontSize	= m_receiptOptions.ProdNameFontSize;

			int returnNext		= 0;

			// The notice page is the last page with IsLastPageUseNoticeView, otherwise page 0.
			int lastPage	= 0;
			if (m_receiptOptions.IsLastPageUseNoticeView)
				lastPage	= _lastIndex;
			else
				lastPage	= 0;

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}

				if (pCnt == 1)
				{
					y +=148;
				}

				//
				// 품목 출력 y 좌표 위치
				double posY			= y + 50.5;

				// Reset per copy so both copies tag the same items.
				string beforeTag	= string.Empty;

				int prodCnt			= 0;
				for (int prdIdx = _startIndex; prdIdx < _data.ProductList.Count; prdIdx++)
				{
					ProductInfo pInfo	= _data.ProductList[prdIdx];

					// 품목 + 규격 => 하나의 품목명으로 ..
					string prodName	    = string.Empty;

					if (m_receiptOptions.IsPrintDealSeq)
					{
						prodName		+= string.Format("{0:00}", prdIdx + 1);
					}

					if (m_receiptOptions.IsPrintDealdate && !_data.DealdateFrom.Equals(_data.DealdateTo))
					{
						string afterTag	= string.Empty;

						if (beforeTag.Equals(pInfo.Dealdate))
						{
							afterTag	= string.Empty;
							prodName	+= new string(' ', 6);
						}
						else
						{
							beforeTag	= pInfo.Dealdate;
							prodName	+= string.Format(" {0}", pInfo.Dealdate.Substring(5, 5));
						}
					}

					if (m_receiptOptions.IsPrintBarcode && !pInfo.Barcode.Equals(string.Empty))
					{
						prodName		+= string.Format(" {0}", pInfo.Barcode);
					}

					prodName			+= string.Format(" {0}", pInfo.Name);

					string prodNorm		= pInfo.Norm;

					if (m_receiptOptions.IsPrintNormSideRemarks)
					{
						prodNorm		+= string.Format(" {0}", pInfo.PRemarks);
					}

					double x_normLen	= m_receiptOptions.NormLen;
					// Must match ReceiptPrintA4HalfBigoForm's divider at 69.5 - NormLen.
					double x_prodLen	= 69.5 - x_normLen;

					// Split and merged spec handling follow the same copy-specific flags as the
					// first half layout, inside a 68.5-wide name area.
					if (m_receiptOptions.IsProdSplitNorm)
					{
						_win.Document.AddBorder(_win.Border(x + 1,			posY,		x_prodLen - 2,	4.25,	prodName,		selColor,				prdFontSize,    TextAlignment.Left,		false,  false, false, false));
						if (pCnt == 0)
						{
							if (m_receiptOptions.IsPrintFromNorm && !prodNorm.Equals(string.Empty))
							{
								_win.Document.AddBorder(_win.Border(x + x_prodLen + 1,	posY,		x_normLen  - 2,	4.25,	prodNorm,		selColor,				12,    TextAlignment.Left,		false,  false, false, false));
							}
						}
                        else
                        {
                            // 공급받는자 인쇄시 규격 출력
                            if (m_receiptOptions.IsPrintToNorm && !prodNorm.Equals(string.Empty))
                            {
                                _win.Document.AddBorder(_win.Border(x + x_prodLen + 1, posY, x_normLen - 2, 4.25, prodNorm, selColor, 12, TextAlignment.Left, false, false, false, false));
                            }
                        }
					}
					else
					{
						if (pCnt == 0)
						{
							if (m_receiptOptions.IsPrintFromNorm && !prodNorm.Equals(string.Empty))
							{
								prodName	+= string.Format(" {0}", prodNorm);
							}
						}
						else
						{
							// 공급받는자 인쇄시 규격 출력
							if (m_receiptOptions.IsPrintToNorm && !prodNorm.Equals(string.Empty))
							{
								prodName	+= string.Format(" {0}", prodNorm);
							}
						}
						_win.Document.AddBorder(_win.Border(x + 1,		    posY,		68.5,	4.25,	prodName,		selColor,				prdFontSize,    TextAlignment.Left,		false,  false, false, false));
					}

					// The unit box starts one unit right of the x + 69.5 divider and is 8 wide.
					_win.Document.AddBorder(_win.Border(x + 70.5,		posY,		8,		4.25,	pInfo.Unit,		selColor,				12,	TextAlignment.Left,	    false,	false, false, true));

					// 수량
					Color qntColor  = selColor;
					string showQnt	= string.Empty;
					if (pInfo.Qty == 0)
					{
						showQnt		= string.Empty;
					}
					else if (pInfo.Qty < 0 && m_receiptOptions.IsReturnColor)
					{
						qntColor	= Colors.Red;
						showQnt		= _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}
					else 
					{
						showQnt 	= _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					// Box view uses raw values as BoxQty/PceQty(Qty), shown even when the quantity
					// is zero.
					if (this.m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
					{
						showQnt = pInfo.BoxQty + "/" + pInfo.PceQty + "(" + pInfo.Qty + ")";
                        // The quantity column is only 9 wide here, so box text over 7 characters
                        // goes in a 25-wide, left-aligned box at x + 79 in 10-point type. Shorter
                        // text uses a 15-wide, right-aligned box at x + 76.
                        if (showQnt.Length > 7)
                        {
					        _win.Document.AddBorder(_win.Border(x + 79, posY, 25, 4.25, showQnt, qntColor, 10, TextAlignment.Left, false, false, false, true));
                        }
                        else
                        {
                            _win.Document.AddBorder(_win.Border(x + 76, posY, 15, 4.25, showQnt, qntColor, 12, TextAlignment.Right, false, false, false, true));
                        }
					}
					else
					{
						// Plain quantities sit right-aligned in the 9-wide column between x + 80.5
						// and x + 89.5.
						_win.Document.AddBorder(_win.Border(x + 80.5,		posY,		9,		4.25,	showQnt,	qntColor,				12,	TextAlignment.Right,	false,	false, false, true));
					}

					if (m_receiptOptions.IsPrintPrice)
					{
						string showPrice	= _win.SetComma(Math.Round(pInfo.Price, GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero).ToString());
						// Price prints even at zero, as in the first half layout.
						_win.Document.AddBorder(_win.Border(x + 91.5,		posY,		18.5,	4.25,	showPrice,				selColor,				12,	TextAlignment.Right,	false,	false, false, true));
					}

					if (m_receiptOptions.IsPrintAmount)
					{
						double itemAmount	= pInfo.Amount;

						if(m_receiptOptions.IsAddVat)
							itemAmount		+= pInfo.Vat;

						string showAmount;
						if (itemAmount == 0)
						{
							showAmount	= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
						}
						else
						{
							showAmount	= _win.SetComma(Math.Round(itemAmount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
						}

						_win.Document.AddBorder(_win.Border(x + 112,	posY,		22,		4.25,	showAmount, 			Colors.Black,   		    12,	TextAlignment.Right,	false,	false, false, true));
					}

                    // 세액 비고 사용여부 : 세액은 "단가 * 수량"으로 계산
					if (m_receiptOptions.IsPrintSupplyPriceVat)
					{
						// VAT and remarks are separate columns in this layout, so
						// IsPrintSupplyPriceVat and IsPrintVatRemarks act independently.
						string showVat		= string.Empty;

						if (pInfo.Vat == 0)
						{
							showVat		= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
						}
						else
						{
							showVat		= _win.SetComma(Math.Round(pInfo.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
						}

						_win.Document.AddBorder(_win.Border(x + 136,		posY,		22,		4.25,	showVat, 			Colors.Black,   		   12,	TextAlignment.Right,	false,	false, false, true));
					}

					// Remarks fill the extra column between x + 159 and the right frame.
					if (m_receiptOptions.IsPrintVatRemarks)
					{
						_win.Document.AddBorder(_win.Border(x + 160,		posY,		23.5,	4.25,	pInfo.Remarks,			Colors.Black,   		    12,	TextAlignment.Left,	    false,	false,  false, false));
					}

					// One 4.25 row per item; returnNext moves with it before the break test.
					posY			+= 4.25;
					returnNext		 = prdIdx + 1;

					int lastLineCnt	= 0;
					if (m_receiptOptions.IsUseNotice)
						lastLineCnt = 11;
					else
						lastLineCnt = 14;

					// Same row limit as the other half-page layout: 15 rows, or a stop after the
					// twelfth row on the notice page.
					if (	_pageIndex == lastPage
						&&	prodCnt == lastLineCnt
						&&	m_receiptOptions.IsUseNotice
						&& !m_receiptOptions.Notice.Length.Equals(0)
						|| prodCnt == 14)
					{
						break;
					}

					prodCnt++;
				}

				// 모든 품목 출력
				int restLine		= 15;

				//==============================================================
				// 알림란 처리
				if (_pageIndex == lastPage)
				{
					if (m_receiptOptions.IsUseNotice)
					{
						if (!m_receiptOptions.Notice.Length.Equals(0))
						{
							_win.Document.AddBorder(_win.Border(x,	y + 101.5,	11, 4.25,	"알",				Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));
							_win.Document.AddBorder(_win.Border(x,	y + 105.75,	11, 4.25,	"림",				Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));
							_win.Document.AddBorder(_win.Border(x,	y + 110,	11, 4.5, "판",  Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));

							// The notice is split and drawn as in the first half layout: CR and LF
							// both split, empty parts are dropped, each line is cut to 56
							// characters, and text starts at y + 97.
							string[] splitNotice		= m_receiptOptions.Notice.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

							double linePos		= 0;
							int subLength		= 0;

							for (int cnt = 0; cnt < splitNotice.Length; cnt++)
							{
								if (cnt > 0)
								{
									linePos		+= 4.25;
								}

								subLength			= 56;
								if (splitNotice[cnt].Length < 56)
								{
									subLength		= splitNotice[cnt].Length;
								}

								_win.Document.AddBorder(_win.Border(x + 11,	y + 97 + linePos,	173.7,	13, splitNotice[cnt].Substring(0, subLength),   				Colors.Black,	12,    TextAlignment.Left,	   false,  false, false, true));
							}

							// Three rows go to the notice, then one per drawn item is subtracted
							// below, as in the first half layout.
							restLine -= 3;
						}
					}
				}

				// 공백으로 인한 처리 사항
				restLine			= restLine - Convert.ToInt32((posY - (y + 50.5)) / 4.25);

				// DC 처리
				if (restLine > 0 && m_receiptOptions.IsDcChangeTotal && !_data.Total.Dc.Equals(0) && _data.Total.IsPrintDc.Equals(false))
				{
					// Same print-once DC rule, with the flag set while drawing the lower copy.
					string showDc		= string.Format("DC : {0}", _win.SetComma(Math.Round(_data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString()));
					
					// The DC amount sits in this layout's amount column at x + 112.
					_win.Document.AddBorder(_win.Border(x + 112,	posY,		22,		4.25,	showDc,	          		Colors.Black,   		    12,	TextAlignment.Right,	false,	false, false, true));

					// on가 텍스트
					if (pCnt == 1)
						_data.Total.IsPrintDc	= true;

					posY		+= 4.25;
					restLine--;
				}

				// 수량 처리
				if (restLine > 0 && m_receiptOptions.IsPrintQntSum && !_data.Total.Qty.Equals(0) && _data.Total.IsPrintQty.Equals(false))
				{
					// Same print-once quantity-total rule as the first half layout.
					Color qntColor  = selColor;
					string showQnt	= string.Empty;
					if (Convert.ToDouble(_data.Total.Qty) == 0)
					{
						showQnt		= string.Empty;
					}
					else if (_data.Total.Qty < 0 && m_receiptOptions.IsReturnColor)
					{
						qntColor	= Colors.Red;
						showQnt		= _win.SetComma(Math.Round(_data.Total.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}
					else 
					{
						showQnt 	= _win.SetComma(Math.Round(_data.Total.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					_win.Document.AddBorder(_win.Border(x + 1,	posY,		79,	4.25,	"[수량합계]",	qntColor,							12,	TextAlignment.Left,	    false,	false, false, true));

					if (m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
					{
						showQnt = _data.Total.BoxQty + "/" + _data.Total.PceQty + "(" + _data.Total.Qty + ")";
                        // The 7-character threshold and box positions match the item rows of this
                        // layout.
                        if (showQnt.Length > 7)
                        {
					        _win.Document.AddBorder(_win.Border(x + 79, posY, 25, 4.25, showQnt, qntColor, 10, TextAlignment.Left, false, false, false, true));
                        }
                        else
                        {
                            _win.Document.AddBorder(_win.Border(x + 76, posY, 15, 4.25, showQnt, qntColor, 12, TextAlignment.Right, false, false, false, true));
                        }
					}
					else
					{
						_win.Document.AddBorder(_win.Border(x + 80.5,	posY,		9,		4.25,	showQnt,						qntColor,							12,	TextAlignment.Right,	false,	false, false, true));
					}

					// on가 텍스트
					if (pCnt == 1)
						_data.Total.IsPrintQty	= true;

					posY		+= 4.25;
					restLine--;
				}

				// 입금 처리
				if (restLine > 0 && m_receiptOptions.IsPrintReceive && !_data.Total.Receive.Equals(0) && _data.Total.IsPrintReceive.Equals(false))
				{
					// Formatted with #,##0, which rounds to whole numbers.
					string showReceive			= _data.Total.Receive.ToString("#,##0");

					_win.Document.AddBorder(_win.Border(x + 1,		posY,		79,		4.25,	"[ 입  금 ]",							_data.ReceiveTxtColor,				12,	TextAlignment.Left,	    false,	false, false, true));
					_win.Document.AddBorder(_win.Border(x + 112,	posY,		22,		4.25,	showReceive,							_data.ReceiveTxtColor,				12,	TextAlignment.Right,	false,	false, false, true));

					// on가 텍스트
					if (pCnt == 1)
						_data.Total.IsPrintReceive	= true;

					posY		+= 4.25;
					restLine--;
				}

				// 이하 여백
				if (restLine > 0)
				{
					string showRest		= "==== 이 하 여 백 ====";
					// The marker is 70.5 wide to match this layout's name column.
					_win.Document.AddBorder(_win.Border(x,		posY,		70.5,	4.25,	showRest,		selColor,							12,	TextAlignment.Center,	false,	false, false, true));
				}
			}

			return returnNext;
		}

		/// <summary>
		/// A4 2칸 거래명세서 하단 출력 (비고)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="pageIndex"></param>
		private void ReceiptPrintA4HalfBigoBottom(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			// Same totals band and page rule as ReceiptPrintA4HalfBottom; the band grid is
			// identical in both half forms.
			if (!m_receiptOptions.IsPrintTotalAmount) return;

			Color selColor		= Colors.Black;

			double x			= 18.5 + m_receiptOptions.marginX;
			double y			= 12.5 + m_receiptOptions.marginY;

			string unit			= string.Empty;
			if (!m_receiptOptions.Unit.TrimEnd().Equals(string.Empty))
			{
				unit			= m_receiptOptions.Unit.TrimEnd() + " ";
			}

			// A4 용지 2칸 처리
			for (int pCnt = 0; pCnt < 2; pCnt++)
			{
				if (pCnt == 0 && m_receiptOptions.PrintA4HalfPaperUpDown == 2)
				{
					continue;
				}

				if (pCnt == 1 && m_receiptOptions.PrintA4HalfPaperUpDown == 1)
				{
					break;
				}

				if (pCnt == 1)
				{
					y			+= 148;
				}

				// Type 0 limits totals to the first page, type 1 to the last page, and any other
				// value prints them on every page.
				if (m_receiptOptions.PrintTotalAmountType == 0 && pageIndex != 0)
				{
					continue;
				}

				if(m_receiptOptions.PrintTotalAmountType == 1 && pageIndex != _data.PageCount - 1)
				{
					continue;
				}

				string showAll		= unit;

				if (m_receiptOptions.IsDcChangeTotal)
				{
					showAll		+= _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat - _data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				}
				else
				{
					showAll		+= _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				}

				// Net or gross total, depending on IsDcChangeTotal, in the total value cell.
				_win.Document.AddBorder(_win.Border(x+86.5,		y+114.5,	27,		8.5,	showAll,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

				if (m_receiptOptions.IsPrintSupplyPriceVat)
				{
					string showSum	    = unit + _win.SetComma(Math.Round(_data.Total.Amount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+12,		y+114.5,	30.5,   8.5,	showSum,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

					string showVat	    = unit + _win.SetComma(Math.Round(_data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+49.5,		y+114.5,	30,		8.5,	showVat,							selColor,		13,    TextAlignment.Right,	false, false, false, true));
				}

				if (m_receiptOptions.IsPrintReceivable)
				{
					string beforeRecv   = unit + _win.SetComma(Math.Round(_data.Total.BeforeRecvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+122.5,	y+114.5,	25.5,   8.5,	beforeRecv,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

					string recv			= unit + _win.SetComma(Math.Round(_data.Total.Recvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					_win.Document.AddBorder(_win.Border(x+157,		y+114.5,	26.5,	8.5,	recv,							selColor,		13,    TextAlignment.Right,	false, false, false, true));
				}
			}
		}

		#endregion

		#region 전체 크기의 거래명세서 (업태, 종목)

		/// <summary>
		/// A4 전체 서식 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		private void ReceiptPrintA4AllForm(PrintPreviewWindow _win)
		{
            // A single copy per page, drawn in the blue frame colour only; there is no copy loop
            // and no cut line.
            Color selColor = this.m_BlueColor;

			// Every full-layout routine uses this origin, 13 and 25 plus the margins; changing it
			// here means changing it in the header, product and bottom routines too.
			double x			= 13 + m_receiptOptions.marginX;
			double y			= 25 + m_receiptOptions.marginY;

			//========================================
			// 양식 인쇄
			//========================================
			// 헤더
			_win.Document.AddLine(_win.Line(x,				y + 8,		x + 184.5,	y + 8,		selColor, 2));
			// The frame runs from y + 8 to y + 254.
			_win.Document.AddLine(_win.Line(x,				y + 254,	x + 184.5,	y + 254,	selColor, 2));
			_win.Document.AddLine(_win.Line(x,				y + 8,		x,			y + 254,	selColor, 2));
			_win.Document.AddLine(_win.Line(x + 184.5,		y + 8,		x + 184.5,	y + 254,	selColor, 2));

			_win.Document.AddLine(_win.Line(x + 64,			y - 4,		x + 119,	y - 4,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 64,			y + 7,		x + 119,	y + 7,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 64,			y - 4,		x + 64,		y + 7,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 119,		y - 4,		x + 119,	y + 7,		selColor, 1));

			_win.Document.AddLine(_win.Line(x,				y + 0,		x + 63,		y + 0,		selColor, 2));
			_win.Document.AddLine(_win.Line(x,				y + 0,		x,			y + 8,		selColor, 2));
			_win.Document.AddLine(_win.Line(x + 63,			y + 0,		x + 63,		y + 8,		selColor, 2));
			_win.Document.AddLine(_win.Line(x + 11,			y + 0,		x + 11,		y + 8,		selColor, 1));

			_win.Document.AddLine(_win.Line(x + 5,			y + 16.5,	x + 85.5,	y + 16.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 5,			y + 25,		x + 85.5,	y + 25,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 5,			y + 33.5,	x + 85.5,	y + 33.5,	selColor, 1));

			_win.Document.AddLine(_win.Line(x + 5,			y + 8,		x + 5,		y + 42,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 11,			y + 8,		x + 11,		y + 42,		selColor, 1));

			_win.Document.AddLine(_win.Line(x + 58,			y + 16.5,	x + 58,		y + 25,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 64,			y + 16.5,	x + 64,		y + 25,		selColor, 1));

			_win.Document.AddLine(_win.Line(x + 39,			y + 33.5,	x + 39,		y + 42,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 45,			y + 33.5,	x + 45,		y + 42,		selColor, 1));

			_win.Document.AddLine(_win.Line(x + 90.5,		y + 16.5,	x + 184.5,	y + 16.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 90.5,		y + 25,		x + 184.5,	y + 25,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 90.5,		y + 33.5,	x + 184.5,	y + 33.5,	selColor, 1));

			_win.Document.AddLine(_win.Line(x + 85.5,		y + 8,		x + 85.5,	y + 42,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 90.5,		y + 8,		x + 90.5,	y + 42,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 96.5,		y + 8,		x + 96.5,	y + 42,		selColor, 1));

			_win.Document.AddLine(_win.Line(x + 143.5,		y + 16.5,	x + 143.5,	y + 25,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 149.5,		y + 16.5,	x + 149.5,	y + 25,		selColor, 1));

			_win.Document.AddLine(_win.Line(x + 128.5,		y + 33.5,	x + 128.5,	y + 42,		selColor, 1));
			_win.Document.AddLine(_win.Line(x + 134.5,		y + 33.5,	x + 134.5,	y + 42,		selColor, 1));

			// 품목
			_win.Document.AddLine(_win.Line(x,				y + 42,		x + 184.5,	y + 42,		selColor, 1));

			// Item lines every 8.5 units from y + 50.5 to y + 229, 178.5 units in all, which holds
			// 42 rows of 4.25 or 21 rows of 8.5.
			_win.Document.AddLine(_win.Line(x,				y + 50.5,	x + 184.5,	y + 50.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 59  ,	x + 184.5,	y + 59,		selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 67.5,	x + 184.5,	y + 67.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 76  ,	x + 184.5,	y + 76,		selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 84.5,	x + 184.5,	y + 84.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 93,		x + 184.5,	y + 93,		selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 101.5,	x + 184.5,	y + 101.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 110,	x + 184.5,	y + 110,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 118.5,	x + 184.5,	y + 118.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 127,	x + 184.5,	y + 127,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 135.5,	x + 184.5,	y + 135.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 144,	x + 184.5,	y + 144,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 152.5,	x + 184.5,	y + 152.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 161,	x + 184.5,	y + 161,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 169.5,	x + 184.5,	y + 169.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 178,	x + 184.5,	y + 178,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 186.5,	x + 184.5,	y + 186.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 195,	x + 184.5,	y + 195,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 203.5,	x + 184.5,	y + 203.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 212,	x + 184.5,	y + 212,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 220.5,	x + 184.5,	y + 220.5,	selColor, 1));
			_win.Document.AddLine(_win.Line(x,				y + 229,	x + 184.5,	y + 229,	selColor, 1));

			// Same column positions as the first half form, extended down to y + 229.
			_win.Document.AddLine(_win.Line(x + 79,			y + 42,		x + 79,		y + 229,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 90.5,		y + 42,		x + 90.5,	y + 229,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 111,		y + 42,		x + 111,	y + 229,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 132.5,		y + 42,		x + 132.5,	y + 229,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 159,		y + 42,		x + 159,	y + 229,	selColor, 1));

			// 비고
			_win.Document.AddLine(_win.Line(x + 11,			y + 229,	x + 11,		y + 245.5,	selColor, 1));

			// 합계
			_win.Document.AddLine(_win.Line(x,				y + 245.5,	x + 184.5,	y + 245.5,	selColor, 1));

			// The remarks band from y + 229 to y + 245.5 receives the slip memo, bank text,
			// previous receivable and point lines. The totals band below it runs to the frame
			// bottom at y + 254.
			_win.Document.AddLine(_win.Line(x + 11,			y + 245.5,	x + 11,		y + 254,	selColor, 1));

			_win.Document.AddLine(_win.Line(x + 41.5,		y + 245.5,	x + 41.5,	y + 254,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 46.5,		y + 245.5,	x + 46.5,	y + 254,	selColor, 1));

			_win.Document.AddLine(_win.Line(x + 74.5,		y + 245.5,	x + 74.5,	y + 254,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 79,			y + 245.5,	x + 79,		y + 254,	selColor, 1));

			_win.Document.AddLine(_win.Line(x + 111,		y + 245.5,	x + 111,	y + 254,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 119,		y + 245.5,	x + 119,	y + 254,	selColor, 1));

			_win.Document.AddLine(_win.Line(x + 146,		y + 245.5,	x + 146,	y + 254,	selColor, 1));
			_win.Document.AddLine(_win.Line(x + 153.5,		y + 245.5,	x + 153.5,	y + 254,	selColor, 1));
			
			// 규격 처리
			if (m_receiptOptions.IsProdSplitNorm)
			{
				double x_lineMove	= m_receiptOptions.NormLen;
				double x_linePos	= 79 - x_lineMove;

				// This divider is 178.5 tall, matching the full item area.
				_win.Document.AddBorder(_win.Border(x + x_linePos, y + 50.5, 0.3,  178.5,  "", selColor, 1000, TextAlignment.Center,false, false, true,true));
			}

			// 제목
			_win.Document.AddText(_win.Text(x + 68,	 y - 4, m_Title, selColor, 28, true));

			// 일자
			_win.Document.AddText(_win.Text(x + 2,  y + 1.5f, "일자", selColor, 13));

			// 공급자
			_win.Document.AddText(_win.Text(x + 1,  y + 13, "공", selColor, 12));
			_win.Document.AddText(_win.Text(x + 1,  y + 23, "급", selColor, 12));
			_win.Document.AddText(_win.Text(x + 1,  y + 33, "자", selColor, 12));

			_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 8.5, "등록", selColor, 10));
			_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 12, "번호", selColor, 10));
			_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 19, "상호", selColor, 10));
			_win.Document.AddText(_win.Text(x + 59 + 0.5,  y + 17, "성", selColor, 10));
			_win.Document.AddText(_win.Text(x + 59 + 0.5,  y + 21, "명", selColor, 10));
			_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 27.5f, "주소", selColor, 10));
			_win.Document.AddText(_win.Text(x + 5 + 0.5,  y + 36, "업태", selColor, 10));
			_win.Document.AddText(_win.Text(x + 40 + 0.5,  y + 34, "종", selColor, 10));
			_win.Document.AddText(_win.Text(x + 40 + 0.5,  y + 38, "목", selColor, 10));

			// 공급받는자
			_win.Document.AddText(_win.Text(x + 86.5,  y + 13, "공", selColor, 12));
			_win.Document.AddText(_win.Text(x + 86.5,  y + 18, "급", selColor, 12));
			_win.Document.AddText(_win.Text(x + 86.5,  y + 23, "받", selColor, 12));
			_win.Document.AddText(_win.Text(x + 86.5,  y + 28, "는", selColor, 12));
			_win.Document.AddText(_win.Text(x + 86.5,  y + 33, "자", selColor, 12));

			_win.Document.AddText(_win.Text(x + 91,  y + 8.5, "등록", selColor, 10));
			_win.Document.AddText(_win.Text(x + 91,  y + 12, "번호", selColor, 10));
			_win.Document.AddText(_win.Text(x + 91,  y + 19, "상호", selColor, 10));
			_win.Document.AddText(_win.Text(x + 145,  y + 17, "성", selColor, 10));
			_win.Document.AddText(_win.Text(x + 145,  y + 21,  "명", selColor, 10));
			_win.Document.AddText(_win.Text(x + 91,  y + 27.5f,  "주소", selColor, 10));
			_win.Document.AddText(_win.Text(x + 91,  y + 36, "업태", selColor, 10));
			_win.Document.AddText(_win.Text(x + 130,  y + 34, "종", selColor, 10));
			_win.Document.AddText(_win.Text(x + 130,  y + 38, "목", selColor, 10));

			// 품목
			_win.Document.AddText(_win.Text(x + 5,	y + 44.0f,	"코드/일자", selColor, 14));
			_win.Document.AddText(_win.Text(x + 43,	y + 44.0f,	"품  목 / 규  격", selColor, 14));
			_win.Document.AddText(_win.Text(x + 80,	y + 44.0f,	"단 위", selColor, 14));
			_win.Document.AddText(_win.Text(x + 96,	y + 44.0f,	"수  량", selColor, 14));
            if (this.m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
            {
                _win.Document.AddText(_win.Text(x + 95, y + 47.5f, "(박스/낱개)", Colors.Black, 9, false));
            }
			_win.Document.AddText(_win.Text(x + 116,	y + 44.0f,	"단   가", selColor, 14));
			_win.Document.AddText(_win.Text(x + 139,	y + 44.0f,	"금    액", selColor, 14));
			_win.Document.AddText(_win.Text(x + 166,	y + 44.0f,	"세   액", selColor, 14));

			// 비고 (세로로 출력하기)
			_win.Document.AddText(_win.Text(x + 3.5f,	y + 232.5f,	"비", selColor, 13));
			_win.Document.AddText(_win.Text(x + 3.5f,	y + 238.0f,	"고", selColor, 13));

			// 합계
			_win.Document.AddText(_win.Text(x + 2,  y + 245.5f,	"공 급", selColor, 12));
			_win.Document.AddText(_win.Text(x + 2,  y + 249.5f,  "가 액", selColor, 12));

			_win.Document.AddText(_win.Text(x + 42.5,  y + 245.5f,	"세", selColor, 12));
			_win.Document.AddText(_win.Text(x + 42.5,  y + 249.5f,	"액", selColor, 12));

			_win.Document.AddText(_win.Text(x + 75,  y + 245.5f,	"합", selColor, 12));
			_win.Document.AddText(_win.Text(x + 75,  y + 249.5f,	"계", selColor, 12));

			// The totals band has cells for receivable and receiver; the previous receivable
			// prints in the remarks band instead.
			_win.Document.AddText(_win.Text(x + 112,  y + 248.5f,	"미수금", selColor, 8));
			_win.Document.AddText(_win.Text(x + 146.5,  y + 248.5f,	"인수자", selColor, 8));

            // Only one footer text, under the right end of the frame.
            if (this.b_BottomMjView == false)
            {
                _win.Document.AddText(_win.Text(x + 135, y + 254.5f, "용지공급처 : 예시소프트 0000-0000", selColor, 11));
            }
		}

		/// <summary>
		/// A4 전체 상단 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="pageIndex"></param>
		private void ReceiptPrintA4AllHeader(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			// Same supplier, seal and recipient cells as the half headers, but for one copy only,
			// with the extras moved inside the frame.
			Color selColor		= Colors.Black;

			double x			= 13 + m_receiptOptions.marginX;
			double y			= 25 + m_receiptOptions.marginY;

			string pageText	= string.Format("({0}/{1})", pageIndex + 1, _data.PageCount);
			// Page text sits at y - 20, above the title box.
			_win.Document.AddBorder(_win.Border(x + 160,	y - 20, 20, 5, pageText, selColor, 13, TextAlignment.Right, false, false, false, true));

			//==================================================================
			// 일자
			string issueDate, dealNum;

			// Same rules as the half headers: at least eight characters after hyphen removal for
			// the date, and at least 12 characters for a non-empty deal number.
			if (m_receiptOptions.IsPrintIssueDate)
			{
				if (m_receiptOptions.IsFreeIssueDate)
					issueDate    = m_receiptOptions.FreeIssueDate.Replace("-", string.Empty);
				else
					issueDate	= _data.DealdateTo.Replace("-", string.Empty);

				issueDate	= string.Format("{0}년 {1}월 {2}일", issueDate.Substring(0, 4), issueDate.Substring(4, 2), issueDate.Substring(6, 2));

				// 거래번호
				dealNum	= string.Empty;
				if (m_receiptOptions.IsPrintDealNum && !_data.DealnumTo.Equals(string.Empty))
				{
					dealNum		= _data.DealnumTo;
					dealNum		= string.Format("{0}-{1}", dealNum.Substring(6, 4), dealNum.Substring(10, 2));
				}

				_win.Document.AddBorder(_win.Border(x + 12,		y + 0,		50, 8, issueDate + "  " + dealNum, selColor, 13, TextAlignment.Center, false, false, false, true));
			}

			//============================================================
			_win.Document.AddBorder(_win.Border(x + 146.5,	y + 0,		37, 8, "", selColor, 13, TextAlignment.Center, false, false, false, true));

			//============================================================
			// 공급자
			FromInfo fromInfo		= _data.From;

			// Supplier limits match the remarks half header: 82 bytes for the address and 28 for
			// business type.
			if (m_receiptOptions.IsPrintFromInfo)
			{
				_win.Document.AddBorder(_win.Border(x + 12,		y + 8,		72.5, 8.5,	fromInfo.CompSn,							selColor, 14,	TextAlignment.Center,	false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 12,		y + 16.5,	45,   8.5,	KorPad(fromInfo.CompName,			52	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 65,		y + 16.5,	23,   8.5,	KorPad(fromInfo.CeoName,			24	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 12,		y + 25,	    72.5, 8.5,	KorPad(fromInfo.AddrM + fromInfo.AddrD,	 82	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 12,		y + 33.5,	26,   8.5,	KorPad(fromInfo.BizStats,			28	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 46,		y + 33.5,	38.5, 8.5,	KorPad(fromInfo.BizItem ,			44	, false),	selColor, 13,	TextAlignment.Left,		false,	false, false, true));
			}

			//============================================================
			// 인감
			if (m_receiptOptions.IsPrintSeal)
			{
				_win.Document.AddBorder(_win.Border(x + 76,		y + 14.75,	m_receiptOptions.SealSize * 10, m_receiptOptions.SealSize * 10, m_SealPath,			selColor, 14, TextAlignment.Left, false, true, false, true));
			}

			//============================================================
			// 공급받는자
			ToInfo toInfo		= _data.To;
            // Recipient text uses the option size plus 10, as in the half layouts.
            int toFontSize      = m_receiptOptions.ToFontSize + 10;

            _win.Document.AddBorder(_win.Border(x + 97.5, y + 8, 85, 8.5, toInfo.CompSn, selColor, 14, TextAlignment.Center, false, false, false, true));

            string sCustName = m_receiptOptions.IsPrintCustCode2 ?
                 toInfo.Code2 + " " + toInfo.CompName
                 : toInfo.CompName;

            _win.Document.AddBorder(_win.Border(x + 97.5, y + 16.5, 45, 8.5, KorPad(sCustName, 52, false), selColor, toFontSize, TextAlignment.Left, false, false, false, true));
            _win.Document.AddBorder(_win.Border(x + 150.5, y + 16.5, 33, 8.5, KorPad(toInfo.CeoName, 36, false), selColor, toFontSize, TextAlignment.Left, false, false, false, true));

            _win.Document.AddBorder(_win.Border(x + 97.5, y + 25, 86, 8.5, KorPad(toInfo.AddrM + toInfo.AddrD, 100, false), selColor, toFontSize, TextAlignment.Left, false, false, false, true));

            _win.Document.AddBorder(_win.Border(x + 97.5, y + 33.5, 30, 8.5, KorPad(toInfo.BizStats, 32, false), selColor, toFontSize, TextAlignment.Left, false, false, false, true));
            // Business item gets a 50-wide box and 56 bytes here, more than the half layouts
            // allow.
            _win.Document.AddBorder(_win.Border(x + 135.5, y + 33.5, 50, 8.5, KorPad(toInfo.BizItem, 56, false), selColor, toFontSize, TextAlignment.Left, false, false, false, true));

			//============================================================
			// 기타 내용
			if (m_receiptOptions.IsPrintFromTel)
			{
				// Supplier and recipient phones stack in the space right of the title, 4.25 units
				// apart.
				_win.Document.AddBorder(_win.Border(x + 119.5,	   y - 1,	     60, 4.25, fromInfo.PrintTel,   selColor, 12,	TextAlignment.Left,	false,	false, false, true));
			}
			if (m_receiptOptions.IsPrintToTel)
			{
				_win.Document.AddBorder(_win.Border(x + 119.5,	   y + 3.25,	     60, 4.25, toInfo.PrintTel,	 selColor, 12,	TextAlignment.Left,	false,	false, false, true));
			}

			if (m_receiptOptions.IsPrintSlipBigo)
			{
				string slipText			= string.Format("전표비고: {0}", _data.SlipBigo);

				// The slip memo takes the first line of the remarks band.
				_win.Document.AddBorder(_win.Border(x + 14.5,	y + 230,		170, 4.25, slipText,							selColor, 12,	TextAlignment.Left,	false,	false, false, false));
			}

			if (m_receiptOptions.IsPrintBankbook)
			{
				// Bank text takes the second line of the remarks band, with no charge-name prefix;
				// BankAccountFullInfo is empty unless the PrintData constructor filled it.
				_win.Document.AddBorder(_win.Border(x + 14.5,	y + 235,		170, 4.25, _data.BankAccountFullInfo,			selColor, 12,	TextAlignment.Left,	false,	false, false, true));
			}
		}

		/// <summary>
		/// A4 전체 품목 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="_productLineNumber"></param>
		/// <param name="_pageIndex"></param>
		/// <param name="_startIndex"></param>
		/// <param name="_lastIndex"></param>
		/// <returns></returns>
		private int ReceiptPrintA4AllProduct(PrintPreviewWindow _win, PrintData _data, int _productLineNumber, int _pageIndex, int _startIndex, int _lastIndex)
		{
			// Returns one past the last drawn index, or 0 when _startIndex is at or past the end
			// of ProductList. Unlike the half layouts, it draws one copy and sets the print-once
			// flags on every draw.
			Color selColor		= Colors.Black;
			bool textVertical	= false;

			double x			= 13 + m_receiptOptions.marginX;
			double y			= 25 + m_receiptOptions.marginY;
			double prdFontSize	= m_receiptOptions.ProdNameFontSize;

			// 결과 값
			int returnNext		= 0;

			// 품목 출력 y 좌표 위치
			double posY			= y + 50.5;

			// Lives for one call, so the first item on each page shows its date tag again.
			string beforeTag	= string.Empty;
			double itemHeight	= 0;

            // 21 rows use 8.5-unit rows; any other count uses 4.25.
            if (_productLineNumber == 21)
                itemHeight = 8.5;
            else 
                itemHeight = 4.25;

			int prodCnt			= 0;
			// The notice page is the statement's last page with IsLastPageUseNoticeView, otherwise
			// page 0.
			int lastPage		= 0;
			if (m_receiptOptions.IsLastPageUseNoticeView)
				lastPage	= _lastIndex;
			else
				lastPage	= 0;

			for (int prdIdx = _startIndex; prdIdx < _data.ProductList.Count; prdIdx++)
			{
				// 품목 정보 가져오기
				ProductInfo pInfo	= _data.ProductList[prdIdx];
				
				// 품목 + 규격 => 하나의 품목명으로 ..
				string prodName	    = string.Empty;

				if (m_receiptOptions.IsPrintDealSeq)
				{
					prodName		+= string.Format("{0:00}", prdIdx + 1);
				}

				// Same date tag rule as the half layouts: the first item of each date gets "
				// MM-dd", later items get six spaces, and only when the statement spans more than
				// one date.
				if (m_receiptOptions.IsPrintDealdate && !_data.DealdateFrom.Equals(_data.DealdateTo))
				{
					string afterTag	= string.Empty;

					if (beforeTag.Equals(pInfo.Dealdate))
					{
						afterTag	= string.Empty;
						prodName	+= new string(' ', 6);
					}
					else
					{
						beforeTag	= pInfo.Dealdate;
						prodName	+= string.Format(" {0}", pInfo.Dealdate.Substring(5, 5));
					}
				}

				if (m_receiptOptions.IsPrintBarcode && !pInfo.Barcode.Equals(string.Empty))
				{
					prodName		+= string.Format(" {0}", pInfo.Barcode);
				}

                prodName			+= string.Format(" {0}", pInfo.Name);

				string prodNorm		= pInfo.Norm;

				if (m_receiptOptions.IsPrintNormSideRemarks)
				{
					prodNorm		+= string.Format(" {0}", pInfo.PRemarks);
				}

				double x_normLen	= m_receiptOptions.NormLen;
				double x_prodLen	= 79 - x_normLen;

				// Unlike the half layouts, the spec ignores the supplier and recipient flags: it
				// gets its own box in split mode and is otherwise appended to the name when
				// non-empty.
				if (m_receiptOptions.IsProdSplitNorm)
				{
					_win.Document.AddBorder(_win.Border(x + 1,			posY,		x_prodLen - 2,	itemHeight,	prodName,		selColor,				prdFontSize,    TextAlignment.Left,		false,  false, false, textVertical)); 
					_win.Document.AddBorder(_win.Border(x + x_prodLen + 1,	posY,		x_normLen  - 2,	itemHeight,	prodNorm,		selColor,				12,    TextAlignment.Left,		false,  false, false, textVertical));
				}
				else
				{
					if (!prodNorm.Equals(string.Empty))
					{
						prodName	+= string.Format(" {0}", prodNorm);
					}
					_win.Document.AddBorder(_win.Border(x + 1,		    posY,		77,	itemHeight,	prodName,		selColor,				prdFontSize,    TextAlignment.Left,		false,  false, false, textVertical));
				}

				// Every numeric box takes the current row height, so 21-row pages give 8.5-tall
				// cells.
				_win.Document.AddBorder(_win.Border(x + 80,		    posY,		9.5,	itemHeight,	pInfo.Unit,		selColor,				12,	TextAlignment.Left,	    false,	false, false, true));

				// 수량
				Color qntColor  = selColor;
				string showQnt	= string.Empty;
				if (pInfo.Qty == 0)
				{
					showQnt		= string.Empty;
				}
				else if (pInfo.Qty < 0 && m_receiptOptions.IsReturnColor)
				{
					qntColor	= Colors.Red;
					showQnt		= _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
				}
				else 
				{
					showQnt 	= _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
				}

				// 박스수량
				if (this.m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
				{
					// Raw BoxQty/PceQty(Qty) with the same 11-character switch to a smaller, wider
					// box as the first half layout.
					showQnt = pInfo.BoxQty + "/" + pInfo.PceQty + "(" + pInfo.Qty + ")";
                    if (showQnt.Length > 11)
                    {
					    _win.Document.AddBorder(_win.Border(x + 89, posY, 23, itemHeight, showQnt, qntColor, 10, TextAlignment.Right, false, false, false, true));
                    }
                    else
                    {
                        _win.Document.AddBorder(_win.Border(x + 91.5, posY, 18.5, itemHeight, showQnt, qntColor, 12, TextAlignment.Right, false, false, false, true));
                    }
				}
				else
				{
					_win.Document.AddBorder(_win.Border(x + 91.5,		posY,		18.5,	itemHeight,	showQnt,	qntColor,				12,	TextAlignment.Right,	false,	false, false, true));
				}

				// 단가
				if (m_receiptOptions.IsPrintPrice)
				{
					string showPrice	= string.Empty;

					// Price follows the zero rule here: 0 prints only with IsShowZeroAmount.
					if (pInfo.Price == 0)
					{
						showPrice	= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
					}
					else
					{
						showPrice	= _win.SetComma(Math.Round(pInfo.Price, GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					_win.Document.AddBorder(_win.Border(x + 112,		posY,		19.5,	itemHeight,	showPrice,				selColor,				12,	TextAlignment.Right,	false,	false, false, true));
				}

				// 금액
				if (m_receiptOptions.IsPrintAmount)
				{
					// With IsAddVat the amount column shows Amount + Vat.
					double itemAmount	= pInfo.Amount;
					if(m_receiptOptions.IsAddVat)
						itemAmount += pInfo.Vat;

					string showAmount;
					if (itemAmount == 0)
					{
						showAmount	= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
					}
					else
					{
						showAmount	= _win.SetComma(Math.Round(itemAmount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					_win.Document.AddBorder(_win.Border(x + 133.5,		posY,		24.5,	itemHeight,	showAmount, 			Colors.Black,   		    12,	TextAlignment.Right,	false,	false, false, true));
				}

				// 세액 (세액은 "단가 * 수량"으로 계산)
				if (m_receiptOptions.IsPrintVatRemarks) // 비고 출력일 경우
				{
					// Remarks take priority over VAT in the last column, as in the first half
					// layout.
					_win.Document.AddBorder(_win.Border(x + 160,		posY,		23.5,	itemHeight,	pInfo.Remarks,			Colors.Black,   		    12,	TextAlignment.Left,	    false,	false,  false, textVertical));
				}
				else if(m_receiptOptions.IsPrintSupplyPriceVat)
				{
					string showVat		= string.Empty;

					if (pInfo.Vat == 0)
					{
						showVat		= (m_receiptOptions.IsShowZeroAmount) ? "0" : string.Empty;
					}
					else
					{
						showVat		= _win.SetComma(Math.Round(pInfo.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
					}

					_win.Document.AddBorder(_win.Border(x + 160,		posY,		23.5,	itemHeight,	showVat, 			Colors.Black,   		      12,	TextAlignment.Right,	false,	false, false, true));
				}

				// posY moves by the row height, 4.25 or 8.5.
				posY			+= itemHeight;
				returnNext		 = prdIdx + 1;

                int lastLineCnt = 0;
                // Last prodCnt on the notice page: 21 lines give 18 and 42 lines give 37.
                if (_productLineNumber == 21)
                {
                    lastLineCnt = _productLineNumber - 2 - 1;
                }
                else 
                {
                    lastLineCnt = _productLineNumber - 4 - 1;
                }

				// Same precedence as the half layouts: without a notice, the page stops after
				// _productLineNumber items, for example after prodCnt 41 for 42 rows.
				if (	_pageIndex == lastPage
					&&	prodCnt == lastLineCnt
					&&	m_receiptOptions.IsUseNotice
					&& !m_receiptOptions.Notice.Length.Equals(0)
					|| prodCnt == _productLineNumber - 1 )
				{
					break;
				}

				prodCnt++;
			}

			// 모든 품목 출력
			int restLine		= _productLineNumber;

			//==============================================================
			// 알림란 처리
			if (_pageIndex == lastPage)
			{
				// restLine starts at the full row count and loses 3 here. For example, 42 rows
				// with a notice and 38 items leave 42 - 3 - 38 = 1 row, while 21 rows with 19
				// items leave -1, so no summary row fits.
				if (m_receiptOptions.IsUseNotice)
				{
					if (!m_receiptOptions.Notice.Length.Equals(0))
					{
						// Notice labels sit at y + 212, 216.25 and 220.5, and the text starts at y
						// + 207.8; these positions are fixed whatever the row height.
						_win.Document.AddBorder(_win.Border(x,	y + 212,	11, 4.25,	"알",				Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));
						_win.Document.AddBorder(_win.Border(x,	y + 216.25,	11, 4.25,	"림",				Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));
						_win.Document.AddBorder(_win.Border(x,	y + 220.5,	11, 4.5, "판",  Colors.Black,	12,    TextAlignment.Center,	false,  false, false, true));

						// Split and truncated as in the half layouts: CR and LF both split, empty
						// parts are dropped, and each line is cut to 56 characters.
						string[] splitNotice		= m_receiptOptions.Notice.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

						double linePos		= 0;
						int subLength		= 0;

						for (int cnt = 0; cnt < splitNotice.Length; cnt++)
						{
							if (cnt > 0)
							{
								linePos		+= 4.25;
							}

							subLength			= 56;
							if (splitNotice[cnt].Length < 56)
							{
								subLength		= splitNotice[cnt].Length;
							}

							_win.Document.AddBorder(_win.Border(x + 11,	y + 207.8 + linePos,	173.7,	13, splitNotice[cnt].Substring(0, subLength),   				Colors.Black,	12,    TextAlignment.Left,	   false,  false, false, true));
						}

						restLine	-= 3;
					}
				}
			}

			// 공백으로 인한 처리 사항
			restLine			= restLine - Convert.ToInt32((posY - (y + 50.5)) / itemHeight);

			// DC 처리
			if (restLine > 0 && m_receiptOptions.IsDcChangeTotal && !_data.Total.Dc.Equals(0) && _data.Total.IsPrintDc.Equals(false))
			{
				// The DC row prints once per statement, on the first page with a free row after
				// the items.
				string showDc		= string.Format("DC : {0}", _win.SetComma(Math.Round(_data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString()));
					
				_win.Document.AddBorder(_win.Border(x + 133.5,	posY,		24.5,	itemHeight,	showDc,	          		Colors.Black,   		    12,	TextAlignment.Right,	false,	false, false, true));

				// on가 텍스트
				_data.Total.IsPrintDc	= true;

				posY		+= itemHeight;
				restLine--;
			}

			// 수량 처리
			if (restLine > 0 && m_receiptOptions.IsPrintQntSum && !_data.Total.Qty.Equals(0) && _data.Total.IsPrintQty.Equals(false))
			{
				// Same print-once rule as DC, with red for a negative total when IsReturnColor is
				// on.
				Color qntColor  = selColor;
				string showQnt	= string.Empty;
				if (Convert.ToDouble(_data.Total.Qty) == 0)
				{
					showQnt		= string.Empty;
				}
				else if (_data.Total.Qty < 0 && m_receiptOptions.IsReturnColor)
				{
					qntColor	= Colors.Red;
					showQnt		= _win.SetComma(Math.Round(_data.Total.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
				}
				else 
				{
					showQnt 	= _win.SetComma(Math.Round(_data.Total.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
				}

				_win.Document.AddBorder(_win.Border(x + 1,	posY,		79,	itemHeight,	"[수량합계]",	qntColor,							12,	TextAlignment.Left,	    false,	false, false, true));

				if (m_receiptOptions.IsBoxQtyView == true && GVar.IsBoxUse == true)
				{
					showQnt = _data.Total.BoxQty + "/" + _data.Total.PceQty + "(" + _data.Total.Qty + ")";
                    if (showQnt.Length > 11)
                    {
					    _win.Document.AddBorder(_win.Border(x + 89, posY, 23, itemHeight, showQnt, qntColor, 10, TextAlignment.Right, false, false, false, true));
                    }
                    else
                    {
                        _win.Document.AddBorder(_win.Border(x + 91.5, posY, 18.5, itemHeight, showQnt, qntColor, 12, TextAlignment.Right, false, false, false, true));
                    }
				}
				else
				{
					_win.Document.AddBorder(_win.Border(x + 91.5,	posY,		18.5,	itemHeight,	showQnt,						qntColor,							12,	TextAlignment.Right,	false,	false, false, true));
				}

				// on가 텍스트
				_data.Total.IsPrintQty	= true;

				posY		+= itemHeight;
				restLine--;
			}

			// 입금 처리
			if (restLine > 0 && m_receiptOptions.IsPrintReceive && !_data.Total.Receive.Equals(0) && _data.Total.IsPrintReceive.Equals(false))
			{
				// Unlike the half layouts, the receive amount uses the configured amount decimals
				// and SetComma.
				string showReceive			= _win.SetComma(Math.Round(_data.Total.Receive, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

				_win.Document.AddBorder(_win.Border(x + 1,		posY,		79,		itemHeight,	"[ 입  금 ]",							_data.ReceiveTxtColor,				12,	TextAlignment.Left,	    false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 133.5,	posY,		24.5,	itemHeight,	showReceive,							_data.ReceiveTxtColor,				12,	TextAlignment.Right,	false,	false, false, true));

				// on가 텍스트
				_data.Total.IsPrintReceive	= true;

				posY		+= itemHeight;
				restLine--;
			}

			// 이하 여백
			if (restLine > 0)
			{
				string showRest			= "==== 이 하 여 백 ====";
				// The marker keeps a 4.25 height even on 8.5-unit rows.
				_win.Document.AddBorder(_win.Border(x,		posY,		79.5,	4.25,	showRest,		selColor,							12,	TextAlignment.Center,	false,	false, false, true));
			}

			return returnNext;
		}

		/// <summary>
		/// A4 전체 하단 출력 (업태, 종목)
		/// </summary>
		/// <param name="_win"></param>
		/// <param name="_data"></param>
		/// <param name="pageIndex"></param>
		private void ReceiptPrintA4AllBottom(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			// Totals off, or a page excluded by the page rule, returns before anything is drawn.
			if (!m_receiptOptions.IsPrintTotalAmount) return;

			// Type 0 keeps only the first page and type 1 only the last; any other value prints
			// totals on every page.
			if (m_receiptOptions.PrintTotalAmountType == 0 && pageIndex != 0)
			{
				return;
			}

			if(m_receiptOptions.PrintTotalAmountType == 1 && pageIndex != _data.PageCount - 1)
			{
				return;
			}

			Color selColor		= Colors.Black;

			double x			= 13 + m_receiptOptions.marginX;
			double y			= 25 + m_receiptOptions.marginY;

			// A trimmed, non-blank Unit plus a space goes before each amount; a blank Unit adds
			// nothing.
			string unit			= string.Empty;
			if (!m_receiptOptions.Unit.TrimEnd().Equals(string.Empty))
			{
				unit			= m_receiptOptions.Unit.TrimEnd() + " ";
			}

			string showAll		= unit;

			if (m_receiptOptions.IsDcChangeTotal)
			{
				// Net of Dc only with IsDcChangeTotal; the supply and VAT cells never subtract it.
				showAll		+= _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat - _data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
			}
			else
			{
				showAll		+= _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
			}

			_win.Document.AddBorder(_win.Border(x+80,		y+245.5,	30,		8.5,	showAll,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

			if (m_receiptOptions.IsPrintSupplyPriceVat)
			{
				string showSum	    = unit + _win.SetComma(Math.Round(_data.Total.Amount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				_win.Document.AddBorder(_win.Border(x+12,		y+245.5,	28.5,   8.5,	showSum,							selColor,		13,    TextAlignment.Right,	false, false, false, true));

				string showVat	    = unit + _win.SetComma(Math.Round(_data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				_win.Document.AddBorder(_win.Border(x+47.5,		y+245.5,	26,		8.5,	showVat,							selColor,		13,    TextAlignment.Right,	false, false, false, true));
			}

			if (m_receiptOptions.IsPrintReceivable)
			{
				// The previous receivable prints with its own label in the remarks band at y +
				// 240; the current receivable goes in the totals band.
				string beforeRecv   = "전미수 : " + unit + _win.SetComma(Math.Round(_data.Total.BeforeRecvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				_win.Document.AddBorder(_win.Border(x+14.5,		y+240,	    55,   5,	beforeRecv,							selColor,		13,    TextAlignment.Left,	false, false, false, true));

				string recv			= unit + _win.SetComma(Math.Round(_data.Total.Recvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				_win.Document.AddBorder(_win.Border(x+120,		y+245.5,	25,		8.5,	recv,							selColor,		13,    TextAlignment.Right,	false, false, false, true));
			}

			if (m_receiptOptions.IsPrintPoint)
			{
				// Point totals use #,##0, so fractions round to whole numbers; they share the y +
				// 240 line with the previous receivable, further right.
				string showNum			= string.Format("[포인트] 적립:{0} 사용:{1} 잔여:{2}", _data.Total.SavePoint.ToString("#,##0"), _data.Total.UsePoint.ToString("#,##0"), _data.Total.CurPont.ToString("#,##0")); 
				_win.Document.AddBorder(_win.Border(x + 70.5,	y+240,		113,		5,	showNum,						selColor,		13,		TextAlignment.Left,		false,  false, false, true));
			}
		}

		#endregion

		#region RCPT 거래명세서

		/// <summary>
		/// Prints only m_printDataList[0] on document page 0, so an empty list throws
		/// ArgumentOutOfRangeException and later statements are not printed.
		/// </summary>
		private void ReceiptPrintRCPT_A(PrintPreviewWindow _win, bool _isDrawForm)
		{
			_win.m_bPrintBack	= _isDrawForm;
			_win.m_PageCount	= m_totalPageCount;
			_win.InitializeDocument();

			int docPageCnt      = 0;
            // Only the first statement is read; its PageCount is not used.
            PrintData pData     = m_printDataList[0];

			_win.pageCanvas.Children.Clear();

			_win.Document.CurrentPageIndex	= docPageCnt;
			var pageData	= _win.Document.CurrentPage;

			// The order is required: the header sets m_dRCPTProductY for the product routine, and
			// the product routine sets m_dRCPTBottomY for the bottom routine.
			ReceiptPrintRCPT_A_Form_Header(_win, pData);					       // 서식, 상단 출력
			ReceiptPrintRCPT_A_Product(_win, pData, 0, 0);	                       // 품목 출력
			if (!m_stockMove)
			{
				ReceiptPrintRCPT_A_Bottom(_win, pData, docPageCnt);		           // 하단 출력
			}

			_win.DrawPage();
		}

		private void ReceiptPrintRCPT_A_Form_Header(PrintPreviewWindow _win, PrintData _data)
		{
			Color selColor		= Colors.Black;
            
            // DealdateTo needs at least 10 characters; hyphens become dots, so yyyy-MM-dd prints
            // as yyyy.MM.dd.
            string issueDate    = _data.DealdateTo.Substring(0, 10).Replace("-", ".");

			string dealNum	    = string.Empty;
			// A null DealnumTo throws here. From character 6 on, the first four characters and the
			// rest are joined with a hyphen, so XXXXXX123456 prints 1234-56; a non-empty number
			// under 10 characters throws ArgumentOutOfRangeException.
			if ( _data.DealnumTo != string.Empty)
			{
				dealNum		= _data.DealnumTo.Substring( 6);
                dealNum     = dealNum.Substring( 0, 4) + "-" + dealNum.Substring(4);
			}

			// The slip origin is 5 and 5 plus the margins, and all rows are placed relative to it.
			double x			= 5 + m_receiptOptions.marginX;
			double y			= 5 + m_receiptOptions.marginY;

			FromInfo fromInfo   = _data.From;
			ToInfo toInfo		= _data.To;
            
            _win.Document.AddBorder(_win.Border(x + 1, y, 70, 10, "거래명세표", selColor, 14, TextAlignment.Center, false, false, false, true));

            _win.Document.AddText(_win.Text(x + 1, y + 10, "*상    호: " + KorPad(fromInfo.CompName, 32, false), selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 15, "*주    소: " + KorPad(fromInfo.AddrM, 32, false), selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 20, "           " + KorPad(fromInfo.AddrD, 32, false), selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 25, "*등록번호: " + fromInfo.CompSn, selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 30, "*대 표 자: " + KorPad(fromInfo.CeoName, 32, false), selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 35, "*전화번호: " + fromInfo.Telno, selColor, 12, false));

            _win.Document.AddText(_win.Text(x + 1, y + 42, "*거 래 처: " + KorPad(toInfo.CompName, 26, false), selColor, 14, false));
            _win.Document.AddText(_win.Text(x + 1, y + 49, "*거래일자: " + issueDate + " *거래번호: " + dealNum, selColor, 12, false));

            // Rules drawn as text rows at y + 54 and y + 61 frame the column titles.
            _win.Document.AddText(_win.Text(x + 1, y + 54, "-----------------------------------------------", selColor, 13, false ));
            _win.Document.AddText(_win.Text(x + 1, y + 58, "상품명          수량         단가         금액", selColor, 12, false ));
            _win.Document.AddText(_win.Text(x + 1, y + 61, "-----------------------------------------------", selColor, 13, false));

            // Records the lower rule's Y; the product routine starts 3 units below it.
            m_dRCPTProductY = y + 61;
		}
        /// <summary>
        /// Places every item 4.25 below the previous one, with no row limit or paging, so a long
        /// list simply runs down the page. It always returns 0; its result is the m_dRCPTBottomY it
        /// leaves for the bottom routine.
        /// </summary>
        private int ReceiptPrintRCPT_A_Product(PrintPreviewWindow _win, PrintData _data, int _pageIndex, int _startIndex)
		{
			Color selColor		= Colors.Black;

			double x			= 5 + m_receiptOptions.marginX;
			double y			= m_dRCPTProductY + 3;

			string beforeTag	= string.Empty;
			double itemHeight	= 0;

            itemHeight          = 4.25;

			for (int prdIdx = _startIndex; prdIdx < _data.ProductList.Count; prdIdx++)
			{
				// 품목 정보 가져오기
				ProductInfo pInfo	= _data.ProductList[prdIdx];
				
				// 품목 + 규격 => 하나의 품목명으로 ..
				string prodName	    = pInfo.Name + pInfo.Norm;

				// Quantity, price and amount round with their configured decimals, halves away
				// from zero; the amount here excludes VAT.
				string qtyText       = _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
				string priceText     = _win.SetComma(Math.Round(pInfo.Price, GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero).ToString());
				string amountText    = _win.SetComma(Math.Round(pInfo.Amount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

				// Name and spec are joined with no separator and cut to 11 bytes by KorPad, so a
				// two-byte name shows at most five characters.
				_win.Document.AddBorder(_win.Border(x + 1, y, 20.0, 8.5, KorPad(prodName, 11, false), selColor, 11, TextAlignment.Left, false, false, false, true));

				_win.Document.AddBorder(_win.Border(x + 21, y, 10, 8.5,		 qtyText,				    selColor,				11,	TextAlignment.Right,	false,	false, false, true));

				_win.Document.AddBorder(_win.Border(x + 31, y, 15, 8.5,		 priceText,					selColor,				11,     TextAlignment.Right,	false,  false, false, true)); 
				_win.Document.AddBorder(_win.Border(x + 48, y, 15, 8.5,		 amountText,				selColor,				11,	    TextAlignment.Right,	false,	false, false, true));

				y		+= itemHeight;
			}

            // Y just below the last row; with no items it equals the start Y.
            m_dRCPTBottomY  = y;

			return 0;
		}
        /// <summary>
        /// Rows step 5 units from m_dRCPTBottomY + 2, each new row added only if its option holds,
        /// so later rows move up when earlier ones are skipped.
        /// </summary>
        private void ReceiptPrintRCPT_A_Bottom(PrintPreviewWindow _win, PrintData _data, int pageIndex)
		{
			if (!m_receiptOptions.IsPrintTotalAmount) return;
			Color selColor		= Colors.Black;

			double x			= 5 + m_receiptOptions.marginX;

			string showAmount		= string.Empty;
            string showDC           = string.Empty;

			// Sales show Amount + Vat and do not subtract Dc; the discount gets its own row below.
			showAmount		        += _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

            double dItemHeight       = 2;

            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "-----------------------------------------------", selColor, 13, false));

            dItemHeight              = dItemHeight + 5;
			_win.Document.AddBorder(_win.Border(x + 1,	    m_dRCPTBottomY + dItemHeight,	20.0, 4.25,	"*당일매출: ",          _data.ReceiveTxtColor,          13,    TextAlignment.Left,	    false,	false, false, true));
			_win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	26.5, 4.25,	showAmount,             _data.ReceiveTxtColor,          13,     TextAlignment.Right,	 false,  false, false, true));

            dItemHeight              = dItemHeight + 5;
            // The discount row always prints, even when it is zero.
            showDC                   = showDC + _win.SetComma(Math.Round(_data.Total.Dc, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
            _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 20.0, 4.25, "*할    인: ", _data.ReceiveTxtColor, 13, TextAlignment.Left, false, false, false, true));
            _win.Document.AddBorder(_win.Border(x + 35, m_dRCPTBottomY + dItemHeight, 26.5, 4.25, showDC, _data.ReceiveTxtColor, 13, TextAlignment.Right, false, false, false, true));

			// 전미수
			if (m_receiptOptions.IsPrintReceivable)
			{
                dItemHeight      = dItemHeight + 5;
				string beforeRecv   = _win.SetComma(Math.Round(_data.Total.BeforeRecvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
				_win.Document.AddBorder(_win.Border(x + 1,       m_dRCPTBottomY + dItemHeight,	20.0, 4.25,	"*전일미수:",			_data.ReceiveTxtColor,			13,	TextAlignment.Left,	    false,	false, false, true));
				_win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	26.5, 4.25,	beforeRecv,				selColor,						13,	TextAlignment.Right,	false,	false, false, true));
            }

            //입금
            if (m_receiptOptions.IsPrintReceive && !_data.Total.Receive.Equals(0) && _data.Total.IsPrintReceive.Equals(false))
            {
                // Receive prints only when it is non-zero and not already marked as printed; this
                // routine never sets the mark.
                dItemHeight = dItemHeight + 5;
                string showReceive = _win.SetComma(Math.Round(_data.Total.Receive, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

                _win.Document.AddBorder(_win.Border(x + 1,      m_dRCPTBottomY + dItemHeight,   20.0, 4.25, "*수    금:",    _data.ReceiveTxtColor,          13, TextAlignment.Left, false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35,     m_dRCPTBottomY + dItemHeight,   26.5, 4.25, showReceive,    _data.ReceiveTxtColor,          13, TextAlignment.Right, false, false, false, true));
            }

            // 미수잔액
		    if (m_receiptOptions.IsPrintReceivable)
		    {
                // The receivable balance pairs with the previous receivable; both depend on
                // IsPrintReceivable.
                dItemHeight = dItemHeight + 5;
                string recv = _win.SetComma(Math.Round(_data.Total.Recvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

			    _win.Document.AddBorder(_win.Border(x + 1,      m_dRCPTBottomY + dItemHeight,	20.0, 4.25, "*미수잔액:",	    _data.ReceiveTxtColor,			13,  TextAlignment.Left,	false,	false, false, true));
			    _win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	26.5, 4.25,	recv,				selColor,						13,  TextAlignment.Right,	false,	false, false, true));
		    }

            // 포인트 정보 출력
            if (GVar.ConfigDB.AddonPointManage)
            {
                // 이전 포인트 계산
                int previousPoint   = J3Main.DbObject.PointEditTable.GetPointType(GVar.Db, GMod.ConvertToInt(_data.To.Code));
                // The looked-up value is printed as the remaining balance, and the prior balance
                // is worked back from it: lookup - SavePoint + UsePoint. For example, lookup 1000,
                // saved 50 and used 200 give a prior of 1150.
                double point        = previousPoint - _data.Total.SavePoint + _data.Total.UsePoint;
                // Point values print as raw ToString output, with no grouping or rounding.
                string prevPoint    = point.ToString();

                // The point block sits between two rules, with rows 4 units apart.
                dItemHeight			= dItemHeight + 3;
                _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "-----------------------------------------------", selColor, 13, false));

                dItemHeight				= dItemHeight + 4;
                _win.Document.AddBorder(_win.Border(x + 1,       m_dRCPTBottomY + dItemHeight,	 20.0, 4.25, "*이전포인트", _data.ReceiveTxtColor, 12, TextAlignment.Left,    false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	 26.5, 4.25, prevPoint,               selColor, 12,		  TextAlignment.Right,	 false, false, false, true));

                dItemHeight				= dItemHeight + 4;
                _win.Document.AddBorder(_win.Border(x + 1,       m_dRCPTBottomY + dItemHeight,	 20.0, 4.25, "*적립포인트", _data.ReceiveTxtColor, 12, TextAlignment.Left,    false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	 26.5, 4.25, _data.Total.SavePoint.ToString(), selColor, 12, TextAlignment.Right, false, false, false, true));

                dItemHeight				= dItemHeight + 4;
                _win.Document.AddBorder(_win.Border(x + 1,       m_dRCPTBottomY + dItemHeight,	 20.0, 4.25, "*사용포인트", _data.ReceiveTxtColor, 12, TextAlignment.Left,    false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	 26.5, 4.25, _data.Total.UsePoint.ToString(), selColor, 12, TextAlignment.Right, false, false, false, true));

                dItemHeight				= dItemHeight + 4;
                _win.Document.AddBorder(_win.Border(x + 1,       m_dRCPTBottomY + dItemHeight,	 20.0, 4.25, "*잔여포인트", _data.ReceiveTxtColor, 12, TextAlignment.Left,    false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35,      m_dRCPTBottomY + dItemHeight,	 26.5, 4.25, previousPoint.ToString(), selColor, 12, TextAlignment.Right, false, false, false, true));
            }

            // 끝 표시
            dItemHeight			= dItemHeight + 3;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "-----------------------------------------------", selColor, 13, false));

            dItemHeight				= dItemHeight + 4;
            // Issue time reads the clock at drawing time.
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "*발행일시: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm"), selColor, 12, false));

            // 계좌번호
            if (m_receiptOptions.IsPrintBankbook && !_data.BankAccountFullInfo.Equals(string.Empty))
            {
                dItemHeight				= dItemHeight + 4;
                // BankAccountFullInfo is split on commas. Parts 0 and 1 go on the first line after
                // an asterisk and part 2 on the second; fewer than three parts throw
                // IndexOutOfRangeException, and parts after the third are dropped.
                string[] strAry	        = _data.BankAccountFullInfo.Split(',');

                string strBankLine1 = "*" + strAry[0] + " " + strAry[1];
                string strBankLine2 = strAry[2];
                _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 60.0, 8.5, KorPad(strBankLine1, 60, false), selColor, 12, TextAlignment.Left, false, false, false, true));
                dItemHeight				= dItemHeight + 4;
                _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 60.0, 8.5, KorPad(strBankLine2, 60, false), selColor, 12, TextAlignment.Left, false, false, false, true));
            }

            // Four single-space texts, each one unit lower, end the slip about four units below
            // the last printed row.
            dItemHeight             = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
            dItemHeight             = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
            dItemHeight             = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
            dItemHeight             = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
		}

        #endregion

        #region RCPT 2 거래명세표
        /// <summary>
        /// Same single-slip flow and call order as ReceiptPrintRCPT_A, with the shorter header and
        /// bottom.
        /// </summary>
        private void ReceiptPrintRCPT_B(PrintPreviewWindow _win, bool _isDrawForm)
        {
            _win.m_bPrintBack   = _isDrawForm;
            _win.m_PageCount    = m_totalPageCount;
            _win.InitializeDocument();

            int docPageCnt      = 0;
            // Only the first statement is printed; an empty list throws
            // ArgumentOutOfRangeException.
            PrintData pData     = m_printDataList[0];

            _win.pageCanvas.Children.Clear();

            _win.Document.CurrentPageIndex  = docPageCnt;
            var pageData        = _win.Document.CurrentPage;

            ReceiptPrintRCPT_B_Form_Header(_win, pData); // 서식, 상단 출력
            ReceiptPrintRCPT_B_Product(_win, pData, 0, 0); // 품목 출력
            if (!m_stockMove)
            {
                ReceiptPrintRCPT_B_Bottom(_win, pData, docPageCnt);  // 하단 출력
            }

            _win.DrawPage();
        }
        private void ReceiptPrintRCPT_B_Form_Header(PrintPreviewWindow _win, PrintData _data)
        {
            Color selColor  = Colors.Black;

            // DealdateTo needs at least 10 characters; hyphens become dots.
            string issueDate    = _data.DealdateTo.Substring(0, 10).Replace("-", ".");

            double x    = 5 + m_receiptOptions.marginX;
            double y    = 5 + m_receiptOptions.marginY;

            FromInfo fromInfo = _data.From;
            ToInfo toInfo   = _data.To;

            // The shorter header has no deal number or supplier address, so the column rule ends
            // at y + 39 instead of y + 61.
            _win.Document.AddBorder(_win.Border(x + 1, y, 70, 10, "계 산 서", selColor, 14, TextAlignment.Center, false, false, false, true));

            // Customer name is cut to 32 bytes before the suffix is appended.
            _win.Document.AddText(_win.Text(x + 1, y + 10, KorPad(toInfo.CompName, 32, false) + " 귀하", selColor, 14, false));
            _win.Document.AddText(_win.Text(x + 1, y + 18, "일자 : " + issueDate, selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 23, "상호 : " + KorPad(fromInfo.CompName, 32, false), selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 28, "TEL  : " + fromInfo.Telno, selColor, 12, false));

            _win.Document.AddText(_win.Text(x + 1, y + 32, "-----------------------------------------------", selColor, 13, false));
            _win.Document.AddText(_win.Text(x + 1, y + 36, "상품명          수량         단가         금액", selColor, 12, false));
            _win.Document.AddText(_win.Text(x + 1, y + 39, "-----------------------------------------------", selColor, 13, false));

            // The product routine starts 3 units below this rule.
            m_dRCPTProductY = y + 39;
        }
        /// <summary>
        /// Same row placement as ReceiptPrintRCPT_A_Product: no limit, 4.25 per item, name and spec
        /// joined and cut to 11 bytes, and it always returns 0.
        /// </summary>
        private int ReceiptPrintRCPT_B_Product(PrintPreviewWindow _win, PrintData _data, int _pageIndex, int _startIndex)
        {
            Color selColor      = Colors.Black;

            double x            = 5 + m_receiptOptions.marginX;
            double y            = m_dRCPTProductY + 3;

            string beforeTag    = string.Empty;
            double itemHeight   = 0;

            itemHeight          = 4.25;

            for (int prdIdx = _startIndex; prdIdx < _data.ProductList.Count; prdIdx++)
            {
                // 품목 정보 가져오기
                ProductInfo pInfo   = _data.ProductList[prdIdx];

                // 품목 + 규격 => 하나의 품목명으로 ..
                string prodName     = pInfo.Name + pInfo.Norm;

                string qtyText      = _win.SetComma(Math.Round(pInfo.Qty, GVar.ConfigDB.OptQtyDecNum, MidpointRounding.AwayFromZero).ToString());
                string priceText    = _win.SetComma(Math.Round(pInfo.Price, GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero).ToString());
                string amountText   = _win.SetComma(Math.Round(pInfo.Amount, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

                _win.Document.AddBorder(_win.Border(x + 1, y, 20.0, 8.5, KorPad(prodName, 11, false), selColor, 11, TextAlignment.Left, false, false, false, true));

                _win.Document.AddBorder(_win.Border(x + 21, y, 10, 8.5, qtyText, selColor, 11, TextAlignment.Right, false, false, false, true));

                _win.Document.AddBorder(_win.Border(x + 31, y, 15, 8.5, priceText, selColor, 11, TextAlignment.Right, false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 48, y, 15, 8.5, amountText, selColor, 11, TextAlignment.Right, false, false, false, true));

                y       += itemHeight;
            }

            // Read by ReceiptPrintRCPT_B_Bottom as the base for every row.
            m_dRCPTBottomY  = y;

            return 0;
        }
        /// <summary>
        /// Like ReceiptPrintRCPT_A_Bottom but with no discount row, point block or bank lines.
        /// </summary>
        private void ReceiptPrintRCPT_B_Bottom(PrintPreviewWindow _win, PrintData _data, int pageIndex)
        {
            if (!m_receiptOptions.IsPrintTotalAmount) return;
            Color selColor      = Colors.Black;

            double x            = 5 + m_receiptOptions.marginX;

            string showAmount       = string.Empty;
            string showDC           = string.Empty;

            // Sales show Amount + Vat without subtracting Dc, and this layout has no separate
            // discount row.
            showAmount              += _win.SetComma(Math.Round(_data.Total.Amount + _data.Total.Vat, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

            double dItemHeight      = 2;

            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "-----------------------------------------------", selColor, 13, false));

            dItemHeight             = dItemHeight + 5;
            _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 20.0, 4.25, "매  출:", _data.ReceiveTxtColor , 13, TextAlignment.Left, false, false, false, true));
            _win.Document.AddBorder(_win.Border(x + 35, m_dRCPTBottomY + dItemHeight, 26.5, 4.25, showAmount, _data.ReceiveTxtColor , 13, TextAlignment.Right, false, false, false, true));

            // 전미수
            if (m_receiptOptions.IsPrintReceivable)
            {
                dItemHeight         = dItemHeight + 5;
                string beforeRecv   = _win.SetComma(Math.Round(_data.Total.BeforeRecvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());
                _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 20.0, 4.25,		"전미수:", _data.ReceiveTxtColor,   13,  TextAlignment.Left,     false,  false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35, m_dRCPTBottomY + dItemHeight, 26.5, 4.25,		beforeRecv, selColor,   13, TextAlignment.Right,      false, false, false, true));
            }

            //입금
            if (m_receiptOptions.IsPrintReceive && !_data.Total.Receive.Equals(0) && _data.Total.IsPrintReceive.Equals(false))
            {
                dItemHeight         = dItemHeight + 5;
                string showReceive  = _win.SetComma(Math.Round(_data.Total.Receive, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

                _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 20.0, 4.25, "입  금:", _data.ReceiveTxtColor, 13, TextAlignment.Left,  false,  false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35, m_dRCPTBottomY + dItemHeight, 26.5, 4.25, showReceive, _data.ReceiveTxtColor, 13, TextAlignment.Right, false, false, false, true));
            }

            // 미수잔액
            if (m_receiptOptions.IsPrintReceivable)
            {
                dItemHeight         = dItemHeight + 5;
                string recv         = _win.SetComma(Math.Round(_data.Total.Recvbl, GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero).ToString());

                // The balance row uses the same Recvbl value as the first slip's balance row.
                _win.Document.AddBorder(_win.Border(x + 1, m_dRCPTBottomY + dItemHeight, 20.0, 4.25, "총잔액:", _data.ReceiveTxtColor, 13, TextAlignment.Left, false, false, false, true));
                _win.Document.AddBorder(_win.Border(x + 35, m_dRCPTBottomY + dItemHeight, 26.5, 4.25, recv, selColor, 13, TextAlignment.Right, false, false, false, true));
            }

            // 끝 표시
            dItemHeight         = dItemHeight + 3;
            // The closing rule, issue time and trailing blank texts follow the same spacing as the
            // first slip.
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "-----------------------------------------------", selColor, 13, false));

            dItemHeight         = dItemHeight + 4;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, "*발행일시: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm"), selColor, 12, false));

            dItemHeight         = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
            dItemHeight         = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
            dItemHeight         = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
            dItemHeight         = dItemHeight + 1;
            _win.Document.AddText(_win.Text(x + 1, m_dRCPTBottomY + dItemHeight, " ", selColor, 12, false));
        }
        #endregion

		#region 기타 메서드
		/// <summary>
		/// 문자열 처리 길이에 따른 공백문자 처리
		/// </summary>
		/// <param name="text"></param>
		/// <param name="length">공백을 포함할 전체</param>
		/// <param name="isLeftPad">[true: 왼쪽에 딱 붙임, false: 오른쪽에 딱 붙임]</param>
		/// <returns></returns>
		private string KorPad(string text, int length, bool isLeftPad)
		{
			// Works on Encoding.Default bytes, not characters. The result holds exactly length
			// bytes: text first and spaces after when isLeftPad is false, spaces first when true.
			// Every caller here passes false. A length of 0 returns an empty string.
			if (length == 0)
			{
				return "";
			}

			// The padding buffer starts as length space bytes and is what gets decoded and
			// returned.
			byte[] padding = new byte[length];
			for (int i = 0; i < padding.Length; i++)
			{
				padding[i] = System.Text.Encoding.Default.GetBytes(" ")[0];
			}

			// null일 경우 패딩 캐릭터만 리턴
			if (text == null)
			{
				// Null text yields length spaces, so a missing field still fills its width.
				return System.Text.Encoding.Default.GetString(padding, 0, padding.Length);
			}

			byte[] byteText;

			try
			{
				byteText	= System.Text.Encoding.Default.GetBytes(text);
			}
			catch (Exception)
			{
				return "";
			}

			int textLength = byteText.Length;

			// 스트링 길이  비교
			if (textLength <= length)
			{
				// Fitting text goes into the buffer; length 6 with the three-byte text ABC gives
				// ABC plus three spaces, or three spaces plus ABC when isLeftPad is true.
				if (isLeftPad)
				{
					System.Array.Copy(byteText, 0, padding, length - byteText.Length, byteText.Length);
				}
				else
				{
					System.Array.Copy(byteText, 0, padding, 0, byteText.Length);
				}
			}
			else
			{
				//한글이 포함된 경우 길이 짤림 처리
				int korCnt	= 0;
				// For longer text, the scan walks back from byte length - 1 over bytes with the
				// high bit set, stopping at the first byte below 0x80. An odd count means the cut
				// would leave half of a two-byte character at the end. Example: length 4 and bytes
				// 41 B0 A1 B0 A1 give high bytes at 3, 2 and 1 (count 3), so byte 3 becomes a
				// space.
				for (int korIndex = length - 1; korIndex >= 0; korIndex--)
				{
					if ((byteText[korIndex] & 0x80) == 0)
					{
						break;
					}

					korCnt++;
				}

				// 홀수일경우 자릿수 맞춤 처리
				if (korCnt % 2 == 1)
				{
					byteText[length - 1]	= System.Text.Encoding.Default.GetBytes(" ")[0];
				}

				// Only the first length bytes are kept; the rest of the text is dropped.
				System.Array.Copy(byteText, 0, padding, 0, length);
			}

			try
			{
				// 패딩된 전체 바이트를 string으로 변경
				return System.Text.Encoding.Default.GetString(padding, 0, padding.Length);
			}
			catch (Exception)
			{
				// A decoding failure returns an empty string instead of padding.
				return "";
			}
		}
		#endregion

		#region 내부 출력 양식 클래스

		/// <summary>
		/// 공급자 정보
		/// </summary>
		public class FromInfo
		{
			/// <summary>
			/// Values for the supplier cells. AddrM and AddrD are printed joined with no separator,
			/// and the slip layouts read Telno while the forms read PrintTel.
			/// </summary>
			public string CompSn { get; set; }
			public string CompName { get; set; }
			public string CeoName { get; set; }
			public string AddrM { get; set; }
			public string AddrD { get; set; }
			public string BizStats { get; set; }
			public string BizItem { get; set; }
			public string Telno { get; set; }
			public string Hpno { get; set; }
			public string Faxno { get; set; }
			public string Email { get; set; }

			public string PrintTel { get; set; }				// 출력 되는 전화번호
		}

		/// <summary>
		/// 공급받는자 정보
		/// </summary>
		public class ToInfo
		{
			/// <summary>
			/// The first slip layout converts Code to an int for the point lookup.
			/// </summary>
			public string Code { get; set; }
			public string Code1 { get; set; }
			/// <summary>
			/// Put before the company name when IsPrintCustCode2 is on.
			/// </summary>
			public string Code2 { get; set; }
            public BizMode Biztype { get; set; }
			public string CompName { get; set; }
			public string CompAlias { get; set; }
			public string CeoName { get; set; }
			public string CompSn { get; set; }
			public string AddrM { get; set; }
			public string AddrD { get; set; }
			public string BizStats { get; set; }
			public string BizItem { get; set; }
			public string Telno { get; set; }
			public string Hpno { get; set; }
			public string Faxno { get; set; }
			public string Email { get; set; }
			/// <summary>
			/// Cut to 40 bytes and printed under the frame on either half copy.
			/// </summary>
			public string CustRemarks { get; set; }

			public string PrintTel { get; set; }				// 출력 되는 전화번호
		}

		/// <summary>
		/// 품목 정보
		/// </summary>
		public class ProductInfo
		{
			public int Code { get; set; }
			/// <summary>
			/// Needs at least 10 characters in yyyy-MM-dd form whenever date tags print, since
			/// characters 5 to 9 are read.
			/// </summary>
			public string Dealdate { get; set; }
			public string Barcode { get; set; }
			public string Name { get; set; }
			/// <summary>
			/// Printed next to the name, either in its own box or appended after a space; the slips
			/// append it with no space.
			/// </summary>
			public string Norm { get; set; }
			public string Unit { get; set; }
			public double Qty { get; set; }
			public double Price { get; set; }
			public double Amount { get; set; }
			public double Vat { get; set; }
			public double Dc { get; set; }
			/// <summary>
			/// Shown in the last column when IsPrintVatRemarks is on.
			/// </summary>
			public string Remarks { get; set; }
			public string PRemarks { get; set; }                // 규격에 표시될 비고

            /// <summary>
            /// Used only for box view, printed raw as BoxQty/PceQty(Qty).
            /// </summary>
            public double BoxQty { get; set; }
            public double PceQty { get; set; }

			/// <summary>
			/// 
			/// </summary>
			/// <param name="_code"></param>
			/// <param name="_dealdate"></param>
			/// <param name="_barcode"></param>
			/// <param name="_name"></param>
			/// <param name="_norm"></param>
			/// <param name="_unit"></param>
			/// <param name="_qty"></param>
			/// <param name="_price"></param>
			/// <param name="_amount"></param>
			/// <param name="_vat"></param>
			/// <param name="_dc"></param>
			/// <param name="_remarks"></param>
			/// <param name="_premarks"></param>
			public ProductInfo(int _code, string _dealdate, string _barcode, string _name, string _norm, string _unit, double _qty, double _price, double _amount, double _vat, double _dc, string _remarks, string _premarks, double _boxqty, double _pceqty)
			{
				// Copies every argument as given; no validation or rounding happens here.
				Code		= _code;
				Dealdate	= _dealdate;
				Barcode		= _barcode;
				Name		= _name;
				Norm		= _norm;
				Unit		= _unit;
				Qty			= _qty;
				Price		= _price;
				Amount		= _amount;
				Vat			= _vat;
				Dc			= _dc;
				Remarks		= _remarks;
				PRemarks	= _premarks;
                BoxQty      = _boxqty;
                PceQty      = _pceqty;
			}

            /// <summary>
            /// Quantity-only constructor: Price, Amount, Vat and Dc stay 0 and Remarks and PRemarks
            /// stay null, so the priced columns see zeros and the spec with side remarks gets only
            /// a trailing space.
            /// </summary>
            public ProductInfo(int _code, string _dealdate, string _barcode, string _name, string _norm, string _unit, double _qty, double _boxqty, double _pceqty)
			{
				Code		= _code;
				Dealdate	= _dealdate;
				Barcode		= _barcode;
				Name		= _name;
				Norm		= _norm;
				Unit		= _unit;
				Qty			= _qty;
                BoxQty      = _boxqty;
                PceQty      = _pceqty;

			}
		}

		/// <summary>
		/// 총계 정보
		/// </summary>
		public class TotalInfo
		{
			/// <summary>
			/// Dc, Qty and Receive feed the summary rows under the items; Amount, Vat, BeforeRecvbl
			/// and Recvbl feed the totals band.
			/// </summary>
			public double Dc { get; set; }
			public double Qty { get; set; }
			public double Receive { get; set; }
			/// <summary>
			/// Print-once markers, set by the product routines after a summary row is drawn and
			/// read on later pages of the same statement. They start false and nothing here resets
			/// them, so drawing the same PrintData again skips rows already marked.
			/// </summary>
			public bool IsPrintDc { get; set; }
			public bool IsPrintQty { get; set; }
			public bool IsPrintReceive { get; set; }
			public double Amount { get; set; }
			public double Vat { get; set; }
			public double BeforeRecvbl { get; set; }
			public double Recvbl { get; set; }
			/// <summary>
			/// Shown with #,##0 in the full layout and raw in the first slip layout.
			/// </summary>
			public double SavePoint { get; set; }
			public double UsePoint { get; set; }
			public double CurPont { get; set; }
            public double BoxQty { get; set; }
            public double PceQty { get; set; }

			/// <summary>
			/// 기본 생성자
			/// </summary>
			public TotalInfo()
			{
				// Everything starts at zero or false, so a fresh total prints no summary rows
				// until its values are set.
				this.Dc				= 0;
				this.Qty			= 0;
				this.Receive		= 0;
				this.IsPrintDc		= false;
				this.IsPrintQty		= false;
				this.IsPrintReceive	= false;
				this.Amount			= 0;
				this.Vat			= 0;
				this.BeforeRecvbl	= 0;
				this.Recvbl			= 0;
				this.SavePoint		= 0;
				this.UsePoint		= 0;
				this.CurPont		= 0;
                this.BoxQty         = 0;
                this.PceQty         = 0;
			}
		}

		/// <summary>
		/// 인쇄 데이터
		/// </summary>
		public class PrintData
		{
			public string Key { get; set; }
			/// <summary>
			/// Sets how many pages this statement gets and the denominator of its page text.
			/// </summary>
			public int PageCount { get; set; }
			public FromInfo From { get; set; }
			public ToInfo To { get; set; }
			/// <summary>
			/// Read by index in every product routine; the items themselves are not modified here.
			/// </summary>
			public List<ProductInfo> ProductList { get; set; }
			/// <summary>
			/// Shared across every page of the statement and mutated through its print-once flags.
			/// </summary>
			public TotalInfo Total { get; set; }
			/// <summary>
			/// DealdateFrom is compared with DealdateTo only to decide whether item date tags
			/// print; DealdateTo also supplies the issue date.
			/// </summary>
			public string DealdateFrom { get; set; }
			public string DealdateTo { get; set; }
			public string DealnumFrom { get; set; }
			/// <summary>
			/// Needs at least 12 characters in the forms and 10 in the slip when non-empty; null
			/// throws in both.
			/// </summary>
			public string DealnumTo { get; set; }
			public string ChargeName { get; set; }
			/// <summary>
			/// Comma-separated in the form the slip layout splits into three parts.
			/// </summary>
			public string BankAccountFullInfo { get; set; }
			/// <summary>
			/// Colour for receive text, and for the slip labels and sales values.
			/// </summary>
			public Color ReceiveTxtColor { get; set; }

			/// <summary>
			/// 비고 사항
			/// </summary>
			public string SlipBigo { get; set; }

			/// <summary>
			/// 기본 생성자
			/// </summary>
			public PrintData(ReceiptOptionWindow _option, string _key, int _pageCount, FromInfo _from, ToInfo _to, List<ProductInfo> _productList, TotalInfo _total, string _dealdateFrom, string _dealdateTo, string _dealnumFrom, string _dealnumTo, string _chargeName, string _SlipBigo = "")
			{
				this.Key			= _key;
				this.PageCount		= _pageCount;
				this.From			= _from;
				this.To				= _to;
				this.ProductList	= _productList;
				this.Total			= _total;
				this.DealdateFrom	= _dealdateFrom;
				this.DealdateTo		= _dealdateTo;
				this.DealnumFrom	= _dealnumFrom;
				this.DealnumTo		= _dealnumTo;
				this.ChargeName		= _chargeName;
				// Starts empty, so the bank lines and the slip's empty test see a non-null string.
				this.BankAccountFullInfo	= string.Empty;

				// 계좌 정보
				if (_option.IsPrintBankbook && !_option.Bankbook.Equals(string.Empty))
				{
					// Loaded only when the option is on and a bankbook is chosen; otherwise it
					// stays empty.
					this.BankAccountFullInfo		= J3Main.DbObject.BankbookTable.GetFullData(_option.Bankbook, GVar.Db);
				}

				// Black is the default.
				this.ReceiveTxtColor		= Colors.Black;

				// 입금 폰트 색상
				if (_option.IsPrintReceive)
				{
					// BitConverter follows machine byte order. On little-endian hardware the
					// lowest byte becomes alpha, so 0x11223344 gives A 0x44, R 0x33, G 0x22, B
					// 0x11. The colour is set only when IsPrintReceive is on; otherwise it stays
					// black.
					byte[] iToByte				= BitConverter.GetBytes(Convert.ToInt32(_option.PrintReceiveColor));
					this.ReceiveTxtColor		= Color.FromArgb( iToByte[0], iToByte[1], iToByte[2], iToByte[3]);
				}

				// The slip memo defaults to an empty string when the argument is omitted.
				this.SlipBigo       = _SlipBigo;
			}
		}

		#endregion
	}
}
