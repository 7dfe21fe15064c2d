/*
 * Draws estimates and purchase orders into a PrintPreviewWindow, in millimetres on A4, following
 * the "{kind}인쇄_*" and "{kind}_칼럼길이N" settings read through m_cfgForm. Print is the only entry
 * point. It sizes the document, looks up the product codes once into m_codes, and builds the
 * header info list. Then, for each page, it sets the current page and calls DrawHeader and
 * DrawLines, and calls DrawFooter on the last page only. GetColumns is called again by both
 * DrawLines and DrawFooter, so the total row lines up with the item columns. Every drawing helper
 * adds to whichever page is current in _win.Document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;

namespace J3Main.BaseClasses
{
	/// <summary>
	/// 견적서/발주서 인쇄 : 설정창(EstimateSaveOptionWindow, SaleOrderSaveOptionWindow)이 저장한 "{종류}인쇄_*", "{종류}_칼럼길이N" 설정대로
	/// A4 한 장에 LINES_PER_PAGE 품목씩 PrintPreviewWindow 에 그린다. (좌표는 mm)
	/// </summary>
	class EstimatePrint
	{
		/// <summary>
		/// Each page holds 25 item rows, each LINE_HEIGHT (6.5 mm) tall. The table spans LEFT 15 to
		/// 195 mm.
		/// </summary>
		private const int LINES_PER_PAGE = 25;
		private const double LINE_HEIGHT = 6.5;
		private const double LEFT = 15, WIDTH = 180;

		/// <summary>
		/// 설정창 인쇄 그리드의 칼럼 순서 : 그 폭이 "{종류}_칼럼길이" + 순서(1부터)에 저장된다.
		/// </summary>
		private static readonly string[] PRINT_FIELDS = { "pname", "pnorm", "unit", "qty", "price", "sup_amt", "vat", "tot_amt", "remarks" };

		private readonly IConfigManager m_cfgForm;
		private readonly string m_kind;            // 견적서, 발주서 : 설정 키의 앞부분이며 기본 제목
		private readonly Color m_color = Colors.Black;

		/// <summary>
		/// 품목마다 인쇄할 상품의 코드 (pcode : 바코드 또는 관리코드), 코드를 인쇄하지 않으면 null
		/// </summary>
		private Dictionary<int, string> m_codes;

		public EstimatePrint(IConfigManager _cfgForm, string _kind)
		{
			m_cfgForm = _cfgForm;
			m_kind = _kind;
		}

		/// <summary>
		/// All print options share the prefix m_kind + "인쇄_". For example, key "폰트크기" under kind
		/// 견적서 reads "견적서인쇄_폰트크기".
		/// </summary>
		private string Option(string _key, string _defaultValue)
		{
			return m_cfgForm.GetValue(m_kind + "인쇄_" + _key, _defaultValue);
		}

		private bool IsOn(string _key, bool _defaultValue)
		{
			bool value;
			// A missing or unparsable value falls back to _defaultValue.
			return bool.TryParse(Option(_key, _defaultValue.ToString()), out value) ? value : _defaultValue;
		}

		/// <summary>
		/// 문서를 그린다.
		/// </summary>
		/// <param name="_infos">받는 쪽에 적을 항목 (제목, 값) : 값이 빈 항목은 적지 않는다</param>
		/// <param name="_lines">품목 (pcode, pname, pnorm, qty, box_qty, pce_qty, price, sup_amt, vat, tot_amt, remarks, 있으면 unit)</param>
		/// <param name="_footers">품목 아래에 적을 항목 (제목, 값)</param>
		/// <returns>페이지 수</returns>
		public int Print(PrintPreviewWindow _win, string _custName, DateTime _date, string _number, DateTime _deliveryDate,
			IList<KeyValuePair<string, string>> _infos, DataTable _lines, IList<KeyValuePair<string, string>> _footers)
		{
			// Ceiling division, with at least one page. 0 rows give 1 page, 25 give 1 and 26 give
			// 2.
			int pageCount = Math.Max(1, (_lines.Rows.Count + LINES_PER_PAGE - 1) / LINES_PER_PAGE);
			_win.m_bPrintBack = true;
			_win.m_PageCount = pageCount;
			_win.InitializeDocument();

			string codeField = CodeField();
			// Each distinct pcode is looked up once in product_m. A product that is not found maps
			// through the null row to an empty string. m_codes stays null when codes are not
			// printed, and GetColumns then leaves out the code column.
			m_codes = codeField == null ? null : _lines.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["pcode"])).Distinct()
				.ToDictionary(pcode => pcode, pcode => Convert.ToString(GVar.Db.GetDataRow("product_m", "code", pcode.ToString(), true)?[codeField]));

			string vatType = Option("부가세설정", "부가세포함");
			// The stored size is increased by 4, so the default "8" prints item rows at 12.
			double fontSize = int.Parse(Option("폰트크기", "8")) + 4;
			int officeCode = IsOn("로그인사업장", true) ? GVar.LoginUser.OfficeCode : int.Parse(Option("사업장설정", GVar.LoginUser.OfficeCode.ToString()));

			List<KeyValuePair<string, string>> infos = new List<KeyValuePair<string, string>>();
			// The first two characters of the kind build the labels, e.g. "견적" gives "견적일자" and
			// "견적번호".
			string prefix = m_kind.Substring(0, 2);
			infos.Add(new KeyValuePair<string, string>(prefix + "일자", _date.ToString(Option("일자설정", "yyyy-MM-dd"))));
			if (IsOn("견적번호인쇄", true))
				infos.Add(new KeyValuePair<string, string>(prefix + "번호", _number));
			if (IsOn("납품예정일인쇄", true))
				infos.Add(new KeyValuePair<string, string>("납품예정일", _deliveryDate.ToString(Option("일자설정", "yyyy-MM-dd"))));
			// Caller-supplied infos come after date, number and delivery date. Entries whose value
			// equals the empty string are dropped.
			infos.AddRange(_infos.Where(info => info.Value != string.Empty));

			for (int page = 0; page < pageCount; page++)
			{
				// AddLine, AddText and AddBorder target Document.CurrentPage, so the index must be
				// set before anything for this page is drawn.
				_win.Document.CurrentPageIndex = page;
				DrawHeader(_win, page, pageCount, _custName, infos, officeCode, _lines, vatType);
				double y = DrawLines(_win, _lines, page * LINES_PER_PAGE, vatType, fontSize);
				// The total row and footers go only under the last page's items, starting at the y
				// that DrawLines returned.
				if (page == pageCount - 1)
					DrawFooter(_win, y, _lines, _footers, vatType, fontSize);
			}

			_win.DrawPage();
			return pageCount;
		}

		/// <summary>
		/// 인쇄할 상품 코드의 칼럼 (product_m) : 견적서는 "바코드인쇄"이면 바코드, 발주서는 "코드인쇄"이면 "코드설정"(0 바코드, 1 관리코드). 없으면 null
		/// </summary>
		private string CodeField()
		{
			if (!IsOn(m_kind == "견적서" ? "바코드인쇄" : "코드인쇄", true))
				return null;
			// Estimates always print the barcode column pce_bcode1. Orders print code2 only when
			// "코드설정" is "1".
			return m_kind != "견적서" && Option("코드설정", "0") == "1" ? "code2" : "pce_bcode1";
		}

		/// <summary>
		/// 수량을 박스/낱개로 인쇄 (설정 "수량을박스낱개로", 박스 관리를 쓸 때) : 박스/낱개(수량)
		/// </summary>
		private bool IsBoxQty()
		{
			return IsOn("수량을박스낱개로", false) && GVar.IsBoxUse;
		}

		private void Text(PrintPreviewWindow _win, double _x, double _y, double _w, string _text, double _size, TextAlignment _align = TextAlignment.Left, bool _bold = false)
		{
			_win.Document.AddBorder(_win.Border(_x, _y, _w, LINE_HEIGHT, _text, m_color, _size, _align, _bold, false, false, false));
		}

		private void HLine(PrintPreviewWindow _win, double _y, int _thick = 1)
		{
			_win.Document.AddLine(_win.Line(LEFT, _y, LEFT + WIDTH, _y, m_color, _thick));
		}

		private static double Sum(DataTable _lines, string _field)
		{
			return _lines.Rows.Cast<DataRow>().Sum(row => Convert.ToDouble(row[_field]));
		}

		/// <summary>
		/// 제목, 받는 쪽 항목, 공급자 정보와 도장, 합계금액
		/// </summary>
		private void DrawHeader(PrintPreviewWindow _win, int _page, int _pageCount, string _custName, List<KeyValuePair<string, string>> _infos, int _officeCode, DataTable _lines, string _vatType)
		{
			// A custom title is used only when "제목설정" is "사용자_정의"; otherwise the kind itself is
			// the title.
			string title = Option("제목설정", m_kind) == "사용자_정의" ? Option("제목텍스트", m_kind) : m_kind;
			_win.Document.AddBorder(_win.Border(LEFT, 10, WIDTH, 14, title, m_color, 28, TextAlignment.Center, true, false, false, false));
			// The page counter sits right-aligned at the top right, e.g. "(2/3)" on the second of
			// three pages.
			Text(_win, LEFT + WIDTH - 30, 26, 30, string.Format("({0}/{1})", _page + 1, _pageCount), 11, TextAlignment.Right);

			// Receiver lines start under the customer name at y 32, each one LINE_HEIGHT lower
			// (38.5, 45, …).
			double y = 32;
			Text(_win, LEFT, y, 90, _custName + " 귀하", 16, TextAlignment.Left, true);
			foreach (KeyValuePair<string, string> info in _infos)
			{
				y += LINE_HEIGHT;
				Text(_win, LEFT, y, 90, string.Format("{0} : {1}", info.Key, info.Value), 12);
			}

			if (IsOn("공급자정보인쇄", true))
			{
				DataRow office = GVar.Db.GetDataRow("offices", "code", _officeCode.ToString(), true);
				if (office != null)
				{
					string[] texts =
					{
						"등록번호 : " + office["comp_sn"],
						string.Format("상호 : {0}   대표 : {1}", office["comp_name"], office["ceo_name"]),
						string.Format("주소 : {0} {1}", office["addr_m"], office["addr_d"]),
						string.Format("업태 : {0}   종목 : {1}", office["biz_status"], office["biz_item"]),
						string.Format("전화 : {0}   팩스 : {1}", office["telno1"], office["faxno"]),
					};
					for (int i = 0; i < texts.Length; i++)
						Text(_win, LEFT + 95, 32 + LINE_HEIGHT * i, 85, texts[i], 11);
				}
			}

			// The seal is drawn on the first page only. A size setting of "1.8" gives an 18 mm
			// square placed at x 177, flush with the right edge.
			if (_page == 0 && IsOn("도장인쇄", false))
			{
				string sealPath = Option("도장종류", "0") == "1" ? Option("도장파일경로", string.Empty) : OfficesTable.GetSealFilePath(GVar.Db, _officeCode);
				double size = double.Parse(Option("도장사이즈", "1.8")) * 10;
				if (!string.IsNullOrEmpty(sealPath))
					_win.Document.AddBorder(_win.Border(LEFT + WIDTH - size, 36, size, size, sealPath, m_color, 12, TextAlignment.Left, false, true));
			}

			if (IsOn("합계인쇄", true) && IsOn("단가금액인쇄", true))
			{
				string vatText = _vatType == "부가세포함" ? " (부가세 포함)" : (_vatType == "부가세별도" ? " (부가세 별도)" : string.Empty);
				// The headline total sums tot_amt when VAT is included, otherwise sup_amt.
				double total = Sum(_lines, _vatType == "부가세포함" ? "tot_amt" : "sup_amt");
				Text(_win, LEFT, 82, WIDTH, string.Format("합계금액 : {0} 원{1}", ControlsUtil.GetNumComma(total), vatText), 15, TextAlignment.Left, true);
			}
		}

		/// <summary>
		/// 인쇄할 칼럼 : (필드, 제목, 폭, 숫자여부). No 와 상품 코드 뒤의 칼럼은 설정창 인쇄 그리드의 칼럼 폭("{종류}_칼럼길이N")의 비율로 남는 폭을 나눈다.
		/// </summary>
		private List<Tuple<string, string, double, bool>> GetColumns(DataTable _lines, string _vatType)
		{
			bool isPrice = IsOn("단가금액인쇄", true);
			bool isVat = _vatType == "부가세포함";
			var titles = new Dictionary<string, string>
			{
				{ "pname", "품명" }, { "pnorm", "규격" }, { "unit", "단위" }, { "qty", IsBoxQty() ? "수량(박스/낱개)" : "수량" }, { "price", "단가" },
				{ "sup_amt", isVat ? "공급가액" : "금액" }, { "vat", "세액" }, { "tot_amt", "합계" }, { "remarks", "비고" },
			};
			var shown = new Dictionary<string, bool>
			{
				{ "pnorm", IsOn("규격인쇄", true) }, { "unit", _lines.Columns.Contains("unit") }, { "price", isPrice }, { "sup_amt", isPrice },
				{ "vat", isPrice && isVat }, { "tot_amt", isPrice && isVat },
			};

			var columns = new List<Tuple<string, string, double, bool>>();
			for (int i = 0; i < PRINT_FIELDS.Length; i++)
			{
				string field = PRINT_FIELDS[i];
				double width;
				// Fields missing from shown (pname, qty, remarks) are always printed. A field
				// whose stored width does not parse is left out, and widths below 1 are raised to
				// 1. Amount fields are flagged numeric for right alignment and comma formatting.
				if ((!shown.ContainsKey(field) || shown[field]) && double.TryParse(m_cfgForm.GetValue(m_kind + "_칼럼길이" + (i + 1), "100"), out width))
					columns.Add(Tuple.Create(field, titles[field], Math.Max(width, 1d), field != "pname" && field != "pnorm" && field != "unit" && field != "remarks"));
			}

			var fixedColumns = new List<Tuple<string, string, double, bool>> { Tuple.Create("no", "No", 8d, true) };
			if (m_codes != null)
				fixedColumns.Add(Tuple.Create("code", CodeField() == "code2" ? "관리코드" : "바코드", 26d, false));
			// Fixed columns keep their width; the rest share what remains in proportion. With
			// codes (8 + 26 = 34 mm) and nine columns at the default 100, the rate is 146/900, so
			// each column gets about 16.2 mm.
			double rate = (WIDTH - fixedColumns.Sum(col => col.Item3)) / columns.Sum(col => col.Item3);
			return fixedColumns.Concat(columns.Select(col => Tuple.Create(col.Item1, col.Item2, col.Item3 * rate, col.Item4))).ToList();
		}

		/// <summary>
		/// 칼럼 제목과 _start 부터 한 페이지의 품목
		/// </summary>
		/// <returns>품목 아래 y좌표</returns>
		private double DrawLines(PrintPreviewWindow _win, DataTable _lines, int _start, string _vatType, double _fontSize)
		{
			var columns = GetColumns(_lines, _vatType);
			// The table starts at y 92, below the headline total at y 82. A thick rule marks the
			// top of the header row.
			double y = 92;
			HLine(_win, y, 2);
			double x = LEFT;
			foreach (var col in columns)
			{
				Text(_win, x, y, col.Item3, col.Item2, 12, TextAlignment.Center, true);
				x += col.Item3;
			}
			y += LINE_HEIGHT;
			HLine(_win, y);

			// Rows are drawn from _start up to 25 rows or the end of the table. Page 1 (start 25)
			// draws rows 25–49.
			for (int i = _start; i < _lines.Rows.Count && i < _start + LINES_PER_PAGE; i++)
			{
				DataRow row = _lines.Rows[i];
				x = LEFT;
				foreach (var col in columns)
				{
					string text;
					// Numbering uses the row's overall index, so it continues across pages (the
					// second page begins at 26).
					if (col.Item1 == "no")
						text = (i + 1).ToString();
					else if (col.Item1 == "code")
						text = m_codes[Convert.ToInt32(row["pcode"])];
					else if (col.Item1 == "qty" && IsBoxQty())
						text = string.Format("{0}/{1}({2})", ControlsUtil.GetNumComma(row["box_qty"]), ControlsUtil.GetNumComma(row["pce_qty"]), ControlsUtil.GetNumComma(row["qty"]));
					else
						text = col.Item4 ? ControlsUtil.GetNumComma(row[col.Item1]) : row[col.Item1].ToString();
					// Numeric columns are right-aligned and text columns left-aligned, each in the
					// width GetColumns computed.
					Text(_win, x, y, col.Item3, text, _fontSize, col.Item4 ? TextAlignment.Right : TextAlignment.Left);
					x += col.Item3;
				}
				y += LINE_HEIGHT;
				HLine(_win, y);
			}

			// For a full page this is 92 + 6.5 × 26 = 261 mm.
			return y;
		}

		/// <summary>
		/// 마지막 페이지 : 합계 줄과 아래 항목
		/// </summary>
		private void DrawFooter(PrintPreviewWindow _win, double _y, DataTable _lines, IList<KeyValuePair<string, string>> _footers, string _vatType, double _fontSize)
		{
			double y = _y;
			if (IsOn("합계인쇄", true))
			{
				double x = LEFT;
				foreach (var col in GetColumns(_lines, _vatType))
				{
					// Only qty, sup_amt, vat and tot_amt are summed. The label "합계" sits in the
					// pname column, and all other cells are blank.
					string text = col.Item1 == "pname" ? "합계" : (col.Item1 == "qty" || col.Item1 == "sup_amt" || col.Item1 == "vat" || col.Item1 == "tot_amt" ? ControlsUtil.GetNumComma(Sum(_lines, col.Item1)) : string.Empty);
					Text(_win, x, y, col.Item3, text, _fontSize, col.Item1 == "pname" ? TextAlignment.Center : TextAlignment.Right, true);
					x += col.Item3;
				}
				y += LINE_HEIGHT;
				HLine(_win, y, 2);
			}

			// Footers with a value equal to the empty string are skipped. Each remaining footer
			// takes a full-width line below the previous one.
			foreach (KeyValuePair<string, string> footer in _footers.Where(item => item.Value != string.Empty))
			{
				y += LINE_HEIGHT;
				Text(_win, LEFT, y, WIDTH, string.Format("{0} : {1}", footer.Key, footer.Value), 12);
			}
		}
	}
}
