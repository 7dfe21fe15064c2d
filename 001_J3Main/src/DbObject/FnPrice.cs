/*
 * Works out unit prices and discounts for a product and customer, then splits line amounts into
 * supply, VAT and total. Prices are tried in a fixed priority: event, special, multi, then the
 * product's own buy or sale price. Discounts follow their own order: special DC, then the customer
 * rate, then the product category rate. Each source returns -1 or 0 for "not found", and lookups
 * can open WPF dialogs unless a silent flag or a skip option stops them. The static LastPriceKind
 * and LastDcKind record which source won, so callers must read them right after the call that set
 * them. SaleReCalcPrice chains these steps for every detail row and writes the results back.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using MjLib.DB;

namespace J3Main.DbObject
{
    // 이제 여기다 다 집어넣는 겁니다
    static class FnPrice
    {
        #region 20141007 -- DEFCON 1. 모든 가격 적용 경로 확인 + 할인, DC 적용 경로 확인
        #region 가격, DC 적용 경로 정보 변수 & 정보 제공 프로퍼티(읽기 전용)

        /// <summary>
        /// GetCustPrice stores one of these in LastPriceKind. DEFAULT also covers the plain buy or
        /// sale price fallback and the 0 returned for product codes of 1 or less.
        /// </summary>
        public enum PriceKind
        {
            DEFAULT = 0,
            SPECIAL = 1,
            MULTI = 2,
            EVENT = 3,
        }

        /// <summary>
        /// Static and shared by every caller. Each GetCustPrice overload resets it to DEFAULT first
        /// and sets it only when a lookup returns something other than -1. SaleReCalcPrice reads it
        /// immediately after GetCustPrice, before any other pricing call can overwrite it.
        /// </summary>
        public static PriceKind LastPriceKind { get; private set; }
        /// <summary>
        /// Maps LastPriceKind to a display label. The fallback label appears only if a value
        /// outside the four members has been cast into the property.
        /// </summary>
        public static string LastPriceKindName
        {
            get
            {
                switch (LastPriceKind)
                {
                    case PriceKind.DEFAULT: return "기본";
                    case PriceKind.SPECIAL: return "특별";
                    case PriceKind.MULTI: return "다중";
                    case PriceKind.EVENT: return "행사";
                    default: return "????";
                }
            }
        }

        /// <summary>
        /// GetBatchDc sets CUSTOMER_DC or PROD_CLASS_DC, and GetSpecialDcAmount sets SPECIAL. Both
        /// GetAllDiscount overloads reset the kind to NONE before starting.
        /// </summary>
        public enum DiscountKind
        {
            NONE = 0,
            SPECIAL = 1,
            CUSTOMER_DC = 2,
            PROD_CLASS_DC = 3,
            QUALITY_DC = 4,
        }

        /// <summary>
        /// Selects the SaleReCalcPrice mode. COPY scales the existing price and dc by a percent.
        /// CUSTOMER re-prices through GetCustPrice and GetAllDiscount. BASIC takes the product's
        /// own price and clears dc.
        /// </summary>
        public enum PriceReCalcKind
        {
            COPY = 0,
            CUSTOMER = 1,
            BASIC = 2,
        }

        /// <summary>
        /// Like LastPriceKind, this is static and overwritten by the next discount call.
        /// GetAllDiscount and GetBatchDc reset it to NONE, and only a found discount changes it.
        /// </summary>
        public static DiscountKind LastDcKind { get; private set; }
        public static string LastDcKindName
        {
            get
            {
                switch (LastDcKind)
                {
                    case DiscountKind.NONE: return "없음";
                    case DiscountKind.SPECIAL: return "특별";
                    case DiscountKind.CUSTOMER_DC: return "거래처별";
                    case DiscountKind.PROD_CLASS_DC: return "소분류별";
                    case DiscountKind.QUALITY_DC: return "재질별";
                    default: return "????";
                }
            }
        }

        #endregion

        #region 가격 찾아내는 함수 - 설명적 상세화

        /// <summary>
        /// 3종 가격을 나누는 경우 + 다중단가 1,2,3의 선택인 경우 쓰임
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_pcode"></param>
        /// <param name="_ccode"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_ocode"></param>
        /// <param name="_sdate"></param>
        /// <param name="_multiPriceNo">다중단가 1,2,3</param>
        /// <param name="_bSilentMode"></param>
        /// <returns></returns>
        public static double GetCustPrice(Database _db,
                                            int _pcode,
                                            int _ccode,
                                            BizMode _bizMode,
                                            int _ocode,
                                            DateTime _sdate,
                                            int _multiPriceNo,
            double _buyprice,
            double _saleprice,
            double _baseprice,
                                            bool _bSilentMode = false)
        {
            double result = 0;
            LastPriceKind = PriceKind.DEFAULT;
            // A product code of 1 or less returns 0 with kind DEFAULT before any table is read.
            if (_pcode <= 1) return 0;

            // The event, special and multi chain runs only for a positive customer code. Otherwise
            // result stays 0 and falls through to the buy or sale price below.
            if (_ccode > 0)
            {
                #region 우선순위 : (행사단가강제적용) -> 특별단가 -> [3종 단가 중 선택된 다중단가] - > 3종단가

                // (행사단가강제적용)
                result = GetEventPrice(_db, _pcode, _ccode, _ocode, _sdate, _bSilentMode);
                // -1 is the shared "no price" sentinel across the lookups. A found price of 0
                // therefore still counts as found and ends the chain.
                if (result != -1)
                {
                    LastPriceKind = PriceKind.EVENT;
                    return result;
                }
                
                // 특별단가
                if (GVar.ConfigDB.OptUseSpecialPrice)
                {
                    // GetSpecialPrice checks OptUseSpecialPrice again itself. This outer check
                    // only avoids the call.
                    result = GetSpecialPrice(_db, _pcode, _ccode, _bizMode, _sdate, _bSilentMode);
                    if (result != -1)
                    {
                        LastPriceKind = PriceKind.SPECIAL;
                        return result;
                    }
                }

                // 다중단가 
                result = GetMultiPrice(_db, _pcode, _multiPriceNo, _bizMode, _ocode, _buyprice, _saleprice, _baseprice);
                // _multiPriceNo picks the multi_price row by its seq column. The three passed
                // prices are the bases that GetMultiPrice may add to or take a percentage of.
                if (result != -1)
                {
                    LastPriceKind = PriceKind.MULTI;
                    return result;
                }

                #endregion
            }

            // no special price or multi price checked on
            // 특별단가가 없거나 다중단가가 체크되었을 때
            // 3종단가
            switch (_bizMode)
            {
                // For a BizMode other than BUY or SALE, result keeps its last value: -1 from a
                // failed multi lookup, or 0 when _ccode is not positive.
                case BizMode.BUY:
                    result = _buyprice;
                    break;

                case BizMode.SALE:
                    result = _saleprice;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 3종 가격을 나누지 않는 가격
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_pcode"></param>
        /// <param name="_ccode"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_ocode"></param>
        /// <param name="_sdate"></param>
        /// <param name="_bSilentMode"></param>
        /// <returns></returns>
        public static double GetCustPrice(Database _db,
                                            int _pcode,
                                            int _ccode,
                                            BizMode _bizMode,
                                            int _ocode,
                                            DateTime _sdate,
                                            bool _bSilentMode = false)
        {
            // Unlike the first overload, this one skips the event price step. It also reads the
            // customer's price number and the product's three prices from the database itself.
            double result = 0;
            LastPriceKind = PriceKind.DEFAULT;
            if (_pcode <= 1) return 0;

            /*
             * 3종단가를 구분하는 경우는 [행사단가수동계산]연계
             */

            // 특별단가
            if (GVar.ConfigDB.OptUseSpecialPrice)
            {
                result = GetSpecialPrice(_db, _pcode, _ccode, _bizMode, _sdate, _bSilentMode);
                if (result != -1)
                {
                    LastPriceKind = PriceKind.SPECIAL;
                    return result;
                }
            }

            // 다중단가
            int priceNo = 0;

            string sql;

            // Only BUY reads buy_price_no; every other mode reads sale_price_no.
            if (_bizMode == BizMode.BUY)
            {
                sql = "buy_price_no";
            }
            else
            {
                sql = "sale_price_no";
            }
            sql = "SELECT " + sql + " FROM customers WHERE code = " + _ccode;
            // The customer's stored price number plays the role of _multiPriceNo in the first
            // overload.
            priceNo = (int)_db.ExecuteScalarObject(sql);

            DataRow rowPrice = null;
            double 매입가 = 0;
            double 매출가 = 0;
            double 기준가 = 0;

            sql = "SELECT buyprice, saleprice, baseprice FROM product_d WHERE pcode = " + _pcode + " AND ocode = " + _ocode;
            rowPrice = _db.GetDataRow(sql);
            // With no product_d row for this pcode and ocode, all three prices stay 0. The multi
            // price bases and the final fallback are then 0.
            if(rowPrice != null)
            {
                매입가 = (double)rowPrice["buyprice"];
                매출가 = (double)rowPrice["saleprice"];
                기준가 = (double)rowPrice["baseprice"];
            }
            // This is the same call as in the first overload, fed with the prices just read.
            result = GetMultiPrice(_db, _pcode, priceNo, _bizMode, _ocode, 매입가, 매출가, 기준가);

            if (result != -1)
            {
                LastPriceKind = PriceKind.MULTI;
                return result;
            }

            // 3종단가
            switch (_bizMode)
            {
                case BizMode.BUY:
                    result = 매입가;
                    break;

                case BizMode.SALE:
                    result = 매출가;
                    break;
            }

            return result;
        }
        #endregion

        #region 행사단가 찾아내는 함수 - 설명적 상세화
        /// <summary>
        /// 직거래 {0}, {1}, {2}, {3}, {4} 단가 컬럼은 있지만 {2},{3},{4} 는 사용하지 않음
        /// </summary>
        /// <param name="_pcode"></param>
        /// <param name="_ccode"></param>
        /// <param name="_ocode"></param>
        /// <param name="_sdate"></param>
        /// <param name="_bSilentMode"></param>
        /// <returns></returns>
        public static double GetEventPrice(Database _db, int _pcode, int _ccode, int _ocode, DateTime _sdate, bool _bSilentMode = false)
        {
            // Starts at the -1 sentinel. Only a matching, in-range, confirmed event price replaces
            // it.
            double result = -1;
            string s, t;
            DataRow row = null;
            DataTable dt = null;

            string name = "";//행사명

            //행사매출처 테이블을 찾아들어감
            s = "SELECT a.name, a.start_date, a.end_date, c.price ";
            // Joins the event to its customer list and its product list. Hidden events are left
            // out, and the newest event (highest nidx) sorts first.
            s += " FROM event_price AS a ";
            s += " INNER JOIN event_x_customer AS b ON a.nidx = b.nidx ";
            s += " INNER JOIN event_x_product AS c ON a.nidx = c.nidx ";
            s += " WHERE ";
            s += " a.hidden = 0 ";
            s += string.Format(" AND b.ccode = {0}", _ccode);
            s += string.Format(" AND c.pcode = {0}", _pcode);
            s += string.Format(" AND a.ocode = {0}", _ocode);

            s += " ORDER BY a.nidx DESC";

            dt = _db.GetDataTable(s, true, false);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the newest matching event is examined. If its date range misses _sdate,
                // older events for the same product are not tried.
                row = dt.Rows[0];
                // A _sdate of DateTime.MinValue skips the range check entirely and leaves result
                // at -1, so no event price applies.
                if (_sdate != DateTime.MinValue)
                {
                    // A null start or end opens that side of the range. Both ends are inclusive.
                    DateTime sundate = row["start_date"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["start_date"];
                    DateTime endate = row["end_date"] == DBNull.Value ? DateTime.MaxValue : (DateTime)row["end_date"];
                    if (_sdate >= sundate && _sdate <= endate)
                    {
                        result = (double)row["price"];
                        name = row["name"].ToString();
                    }
                }
            }


            //행사단가 적용안되면 종료
            if (result == -1)
                return result;


            //사일런트모드일때 종료
            if (_bSilentMode)
            {
                return result;
            }

            // The PC-level option is stored as text and parsed with bool.Parse. The default
            // "False" means the confirmation dialog is shown.
            if (bool.Parse(GVar.ConfigPC.GetValue("행사단가MSGSKIP", "False")))
            {
                return result;
            }


            //행사ㄷ나가 만약 존재하는 경우라면
            t = "행사["+name+"]단가 관리 품목입니다.\n\n행사단가 [ " + string.Format("{0:#,0}", result) + " ] 을 적용하시겠습니까?"
                    + "\n\n※ 이 메시지를 숨기고 싶을 경우 [기초등록]-[환경설정]의\n[2-6.행사단가]탭에 있는 [행사단가 적용시 확인 메시지 생략]을 체크하세요.";

            // Closing the dialog (null) or answering no returns -1. GetCustPrice then moves on to
            // the special price.
            bool? messageboxresult = ShowSkipMsg((int)MsgSkipWinodw.SkipType.EVENT_PRICE, t);
            if (messageboxresult == null || !(bool)messageboxresult)
            {
                return -1;
            }

            return result;
        }
        #endregion

        #region 특별 단가 찾아내는 함수 - 설명적 상세화
        public static double GetSpecialPrice(Database _db, int _pcode, int _ccode, BizMode _bizMode, DateTime _sdate, bool _bSilentMode = false)
        {
            // Starts at the -1 sentinel, so every path that finds nothing or is declined reports
            // "no special price".
            double result = -1;
            string s, t;
            DataRow row = null;

            if (!GVar.ConfigDB.OptUseSpecialPrice)//특별단가 사용안함
                return result;

            //특별단가 조건 1. 특별단가적용시 팝업선택기능 혹은 cf. 특별단가의 날짜 순서를 정렬해 사용가능하도록 한다
            int iSlectMode = GVar.ConfigDB.OptSpecialPriceType;

            // Rows are sorted by latest start_date first, and only the first row returned is used.
            s = "SELECT price, start_date, end_date "
                + "  FROM special_price "                                   //특별단가테이블에서
                + " WHERE ccode = " + _ccode
                + "    AND pcode = " + _pcode
                + "    AND biztype = " + (int)_bizMode                  //매입매출을 나누어
                + " ORDER BY start_date desc";


            row = _db.GetDataRow(s);

            if (row != null)
            {
                // OptSpecialPriceType sets how the row is used. 0 takes its price unconditionally,
                // 1 asks the user in a popup, and 2 applies the row's date range.
                switch (iSlectMode)
                {
                    #region 상시적용
                    case 0:
                        result = (double)row["price"];
                        break;
                    #endregion
                    #region 팝업선택
                    case 1:
                        // In silent mode the popup is never shown, so this mode yields -1.
                        if (_bSilentMode)
                            break;

                        // The row only proves that a special price exists; the value comes from
                        // the window. Cancelling there gives -1.
                        result = SelectSpecialPrice(_bizMode, _pcode, _ccode);//사용시에만, 실제 사용하는 경우에만
                        break;
                    #endregion
                    #region 기간으로
                    case 2:
                            // A DateTime.MinValue date leaves -1 without any message.
                            if (_sdate != DateTime.MinValue)                    //기간을 사용하지 않는 정식모드에서
                            {
                                DateTime sundate = row["start_date"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["start_date"];
                                DateTime endate = row["end_date"] == DBNull.Value ? DateTime.MaxValue : (DateTime)row["end_date"];
                                if (_sdate >= sundate && _sdate <= endate)  //설정한 기간에 있으면
                                {
                                    result = (double)row["price"];
                                }
                                else
                                {
                                    // Out of range, the user is told the valid period and the
                                    // processing date. Result stays -1, so the caller falls
                                    // through to the multi price.
                                    string sMsg = "특별단가 적용기간이 지났거나, 기간전입니다.\n\n적용기간: " + sundate.ToShortDateString() + " ~ " + endate.ToShortDateString()
                                        + "\n\n처리일자: " + _sdate;
                                    MjLib.MsgBox.ShowInformation(sMsg);
                                }
                            }
                        break; 
                    #endregion
                    // Any other option value yields -1.
                    default: break;
                }
               }

            if (result == -1)
                return result;

            if (_bSilentMode)
            {
                return result;
            }

            // This is the same text-parsed skip option as the event price, under its own key.
            if (bool.Parse(GVar.ConfigPC.GetValue("특별단가MSGSKIP", "False")))
            {
                return result;
            }


            t = "특별단가 관리 품목입니다.\n\n특별단가 [ " + string.Format("{0:#,0}", result) + " ] 을 적용하시겠습니까?"
                    + "\n\n※ 이 메시지를 숨기고 싶을 경우 [기초등록]-[환경설정]의\n[2-1.특별단가]탭에 있는 [특별단가 적용시 확인 메시지 생략]을 체크하세요.";

            // Declining the confirmation returns -1, as if no special price existed.
            if (!ConfirmSpecialPrice(t))
            {
                return -1;
            }

            return result;
        }

        // The windows stand apart, so that a lookup that shows none never loads WPF.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double SelectSpecialPrice(BizMode _bizMode, int _pcode, int _ccode)
        {
            PriceFluctuationWindow priceWindow = new PriceFluctuationWindow(_bizMode, _pcode, _ccode, 1);
            // The window's price is used only when ShowDialog returns true. Cancel or close gives
            // -1.
            return priceWindow.ShowDialog() == true ? priceWindow.price : -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ConfirmSpecialPrice(string _msg)
        {
            // Only a true dialog result counts as confirmation; false and null both decline.
            return new MsgSkipWinodw(MsgSkipWinodw.SkipType.SPECIAL_PRICE) { m_SkipMsg = _msg }.ShowDialog() == true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool? ShowSkipMsg(int _skipType, string _msg)
        {
            // The nullable result is passed through unchanged. Callers treat null the same as
            // false.
            return new MsgSkipWinodw((MsgSkipWinodw.SkipType)_skipType) { m_SkipMsg = _msg }.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double SelectMultiPrice(BizMode _bizMode, int _pcode, int _ocode)
        {
            MPriceListWindow mpw = new MPriceListWindow(_bizMode) { m_iPcode = _pcode, m_iOcode = _ocode };
            // Only an accepted dialog yields the chosen ResultValue; otherwise -1.
            return mpw.ShowDialog() == true ? mpw.ResultValue : -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsYes(string _msg, string _title)
        {
            // Only a Yes answer returns true.
            return MjLib.MsgBox.ShowYesNo(_msg, _title, true) == System.Windows.MessageBoxResult.Yes;
        }
        #endregion

        #region 다중 단가 찾아내는 함수 - 설명적 상세화
        /// <summary>
        /// Returns -1 when no multi price applies.
        /// </summary>
        public static double GetMultiPrice(Database _db, int _pcode, int _multiPriceNo, BizMode _bizMode, int _ocode, double _buyprice, double _saleprice, double _baseprice)
        {
            double result = -1;
            string sql;
            DataRow row = null;
            double dInputPrice;
            double dInputDcRate = 0;
            int iPriceRoundType = 0;
            int iPriceRoundStd = 0;
            double step = 0;
            // g_iMPriceSelection 1 lets the user pick from a list, and the picked value is
            // returned without rounding. Any other value reads the table.
            if (GVar.ConfigDB.g_iMPriceSelection == 1)
            {
                #region 선택팝업
                result = SelectMultiPrice(_bizMode, _pcode, _ocode);
                #endregion
            }
            else
            {
                sql = "SELECT m.price, m.price_type FROM multi_price AS m "
                        + " WHERE m.pcode = " + _pcode
                        + " And m.seq = " + _multiPriceNo
                        + " And m.biztype = " + (int)_bizMode
                        + " And m.ocode = " + _ocode;
                row = _db.GetDataRow(sql);
                // No row for this pcode, seq, biztype and ocode returns -1.
                if (row == null)
                {
                    return result;
                }

                MultiPriceBaseType multiPriceBaseType;

                // Each mode has its own configured base. Any mode other than BUY uses the sale
                // setting.
                if (_bizMode == BizMode.BUY)
                {
                    multiPriceBaseType = GVar.ConfigDB.BuyMultiPriceBaseType;
                }
                else
                {
                    multiPriceBaseType = GVar.ConfigDB.SaleMultiPriceBaseType;
                }

                dInputPrice = 0;
                // The base for additive and percentage types is one of the three passed prices. An
                // unlisted base type leaves it at 0.
                switch (multiPriceBaseType)
                {
                    case MultiPriceBaseType.BuyPrice:
                        dInputPrice = _buyprice;
                        break;
                    case MultiPriceBaseType.SalePrice:
                        dInputPrice = _saleprice;
                        break;
                    case MultiPriceBaseType.BasePrice:
                        dInputPrice = _baseprice;
                        break;
                }

                // The stored price column is read as an absolute price, an addition, or a
                // percentage, depending on price_type.
                dInputDcRate = (double)row["price"];

                // Type 0 uses the value as the price. Type 1 adds it to the base: base 10000 and
                // value 500 give 10500. Type 2 takes that percent of the base, rounded to
                // OptPriceDecNum decimals: 10000 at 85 gives 8500. Any other type leaves -1.
                switch (Convert.ToSByte(row["price_type"]))
                {
                    case 0:
                        result = dInputDcRate;
                        break;
                    case 1:
                        result = dInputPrice + dInputDcRate;
                        break;
                    case 2:
                        result = Math.Round(dInputPrice * (dInputDcRate / 100), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
                        break;
                }

                iPriceRoundType = 0;
                iPriceRoundStd = 0;
                int iTryParseRst;
                // Text that does not parse as an integer keeps the default 0, which turns rounding
                // off.
                if (Int32.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0", false), out iTryParseRst))
                {
                    iPriceRoundType = iTryParseRst;
                }
                if (Int32.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0", false), out iTryParseRst))
                {
                    iPriceRoundStd = iTryParseRst;
                }
                // Absolute prices (type 0) are never rounded; only derived ones are.
                if (Convert.ToSByte(row["price_type"]) != 0 && iPriceRoundType != 0)
                {
                    // The step is 10 to the power of |원단위자리수| + 1, so 0 gives 10 and 1 gives 100.
                    // A negative setting acts like its positive value.
                    step = Math.Pow(10, Math.Abs(iPriceRoundStd) + 1);
                    switch (iPriceRoundType)
                    {
                        // Mode 1 rounds to the nearest step with halves going up: 12345 with step
                        // 10 gives 1234.5, then 1235, then 12350. Mode 2 raises 12341 to 12350,
                        // and mode 3 lowers it to 12340. Other modes leave the value unrounded.
                        case 1:
                            result = Math.Round(result / step, MidpointRounding.AwayFromZero) * step;
                            break;
                        case 2:
                            result = Math.Ceiling(result / step) * step;
                            break;
                        case 3:
                            result = Math.Floor(result / step) * step;
                            break;
                    }
                }
            }
            return result;
        }
        #endregion
        #endregion
        #region 20141007 --- DEFCON 1. 모든 가격 적용 경로 확인 + 할인, DC 적용 경로 함수
        /// <summary>
        /// The out values always satisfy _tot = _supl + _vat. _dc is a discount amount, not a
        /// percent.
        /// </summary>
        public static void GetAmtVatTot(double _amount, TaxType _productTaxType, TaxCalculateType _custTaxCalcType, out double _supl, out double _vat, out double _tot, double _dc = 0)
        {
            int modeTaxCalcType;

            // Only NORMAL_TAX products follow the customer's calculation type. Every other product
            // tax type is handled as NO_TAX.
            if (_productTaxType.Equals(TaxType.NORMAL_TAX))
            {
                modeTaxCalcType = (int)_custTaxCalcType;
            }
            else
            {
                modeTaxCalcType = (int)TaxCalculateType.NO_TAX;
            }

            double vatInclAmt;
            double rawSupl;

            // Both outputs start at 0, so a calculation type not listed below yields all zeros.
            _supl = 0;
            _vat = 0;

            switch (modeTaxCalcType)
            {
                case (int)TaxCalculateType.NO_TAX:  // 면세
                case (int)TaxCalculateType.TAX_FREE_ZERO:  // 영세
                    // For no-VAT and zero-rated lines, supply is the amount minus the discount,
                    // and the total equals it.
                    _supl = _amount - _dc;
                    _vat = 0;
                    break;
                case (int)TaxCalculateType.TAX_FREE:  // 외세
                    // Here the amount already includes 10% VAT, so supply is backed out by
                    // dividing by 1.1. The 5-decimal pre-round keeps floating noise such as
                    // 9999.9999999 from moving Floor or Ceiling. For example, 11000 gives 10000
                    // supply and 1000 VAT.
                    vatInclAmt = _amount - _dc;
                    rawSupl = Math.Round((vatInclAmt / 1.1), 5);

                    // With DOWN, 10500 / 1.1 = 9545.45454 gives supply 9545 and VAT 955. VAT
                    // always takes the rounding remainder.
                    switch (GVar.ConfigDB.OptTaxRoundType)
                    {
                        case (int)ConfigDB.OptionTaxRoundType.DOWN: _supl = Math.Floor(rawSupl); break;
                        case (int)ConfigDB.OptionTaxRoundType.ROUND: _supl = Math.Round(rawSupl, MidpointRounding.AwayFromZero); break;
                        case (int)ConfigDB.OptionTaxRoundType.UP: _supl = Math.Ceiling(rawSupl); break;
                        default: break;
                    }

                    _vat = vatInclAmt - _supl;
                    break;

                case (int)TaxCalculateType.TAX_ADD:  // 가산세
                    // VAT is added on top of the amount at 10%. With ROUND, 10005 gives VAT
                    // 1000.5, which rounds to 1001. An unlisted rounding option gives VAT 0.
                    _supl = _amount;
                    switch (GVar.ConfigDB.OptTaxRoundType)
                    {
                        case (int)ConfigDB.OptionTaxRoundType.DOWN: _vat = Math.Floor(_amount * 0.1); break;
                        case (int)ConfigDB.OptionTaxRoundType.ROUND: _vat = Math.Round(_amount * 0.1, MidpointRounding.AwayFromZero); break;
                        case (int)ConfigDB.OptionTaxRoundType.UP: _vat = Math.Ceiling(_amount * 0.1); break;
                        default: _vat = 0; break;
                    }

                    // dc 변화에 따른 부가세 재계산
                    if (_dc != 0)
                    {
                        // A discount is taken from the VAT-included total, which is then split
                        // again like the included-VAT case. Amount 10000 with VAT 1000 and dc 1100
                        // leaves 9900, which splits into supply 9000 and VAT 900.
                        vatInclAmt = _supl + _vat - _dc;
                        rawSupl = Math.Round((vatInclAmt / 1.1), 5);

                        switch (GVar.ConfigDB.OptTaxRoundType)
                        {
                            case (int)ConfigDB.OptionTaxRoundType.DOWN: _supl = Math.Floor(rawSupl); break;
                            case (int)ConfigDB.OptionTaxRoundType.ROUND: _supl = Math.Round(rawSupl, MidpointRounding.AwayFromZero); break;
                            case (int)ConfigDB.OptionTaxRoundType.UP: _supl = Math.Ceiling(rawSupl); break;
                            default: break;
                        }

                        _vat = vatInclAmt - _supl;
                    }

                    break;

                default: break;
            }

            _tot = _supl + _vat;
        }

        #region DC(할인) 적용 경로.

        /// <summary>
        /// 개별 품목 당 기본 할인 비율을 가져옴.
        /// 다중 할인 순서: 고객마다 할인 -> 제품분류별 할인.
        /// -> -1 일 경우 다시 DB에서 긁어서 가져옴
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_ccode"></param>
        /// <param name="_pcode"></param>
        /// <returns></returns>
        public static double GetBatchDc(Database _db, BizMode _bizMode, int _ccode, int _pcode, double _custDcPct = -1)
        {
            LastDcKind = DiscountKind.NONE;
            // Product code 1 returns 0 with kind NONE. Only code 1 is excluded here, not lower
            // codes.
            if (_pcode == 1) return 0;

            string sql;

            // -1 means the caller has no customer rate, so it is read from buy_dcrate (BUY) or
            // sale_dcrate (every other mode).
            if (_custDcPct == -1)
            {
                sql = string.Format("select {0} from customers where code = {1}",
                                    _bizMode == BizMode.BUY ? "buy_dcrate" : "sale_dcrate", _ccode);
                _custDcPct = Convert.ToDouble(_db.ExecuteScalar(sql, false));
            }

            // Any nonzero customer rate wins, negative ones included, and the category rate is not
            // consulted.
            if (_custDcPct != 0)
            {
                LastDcKind = DiscountKind.CUSTOMER_DC;
                return _custDcPct;
            }

            // Buying never falls back to the product category rate.
            if (_bizMode == BizMode.BUY) return 0;

            double dPrdDc = GetProdClassDcPercent(_db, _ccode, _pcode);
            if (dPrdDc != 0)
            {
                LastDcKind = DiscountKind.PROD_CLASS_DC;
                return dPrdDc;
            }

            return 0;
        }

        /// <summary>
        /// DC%를 반환함. 0%는 없는것임
        /// </summary>
        /// <param name="_ccode"></param>
        /// <returns></returns>
        private static double GetProdClassDcPercent(Database _db, int _ccode, int _pcode, int _pclassCode = -1)
        {
            string sql;

            // A non-positive _pclassCode finds the product's category through product_m. A
            // positive one is used directly. GetBatchDc always passes the default -1.
            if (_pclassCode <= 0)
            {
                sql = string.Format("select dc from product_category_dc " +
                                    "where ccode = {0} and prod_cate_code = (select prod_cate_code from product_m where code = {1})",
                                   _ccode, _pcode);
            }
            else
            {
                sql = string.Format("select dc from product_category_dc " +
                                    "where ccode = {0} and prod_cate_code = {1}",
                                   _ccode, _pclassCode);
            }

            string data = _db.ExecuteScalar(sql, false);
            // An empty scalar result means no category row, which counts as 0%, i.e. no discount.
            double dc = (data == string.Empty ? 0 : Convert.ToDouble(data));

            return dc;
        }

        /// <summary>
        /// 특별 할인 (DC)를 가져옴.. 퍼센트가 아니라 금액 단위
        /// </summary>
        /// <param name="_sdate">특별 할인 유효 시간</param>
        /// <param name="_pcode"></param>
        /// <param name="_ccode"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_qty">total을 입력하지 않을 경우 qty를 계산하여 return해줌</param>
        /// <param name="_tot">각각의 dc를 입럭할 시 total가격</param>
        /// <returns></returns>
        public static double GetSpecialDcAmount(Database _db,
                                                int _pcode,
                                                int _ccode,
                                                BizMode _bizMode,
                                                DateTime _sdate,
                                                double _qty,
                                                double _tot)
        {
            // Returns an amount, not a rate. 0 means no special DC, and LastDcKind is then left as
            // it was.
            double dReturn = 0;
            string sql;
            DataRow row = null;

            if (!GVar.ConfigDB.OptUseSpecialDc)
                return 0;

            if (_pcode == 1) return 0;
            // A zero total returns 0 before the query, in both input modes.
            if (_tot == 0) return 0;
            // Rows are sorted newest start_date first, and only the first row is used, as with the
            // special price.
            sql = string.Format("SELECT dc, start_date, end_date " +
                                "FROM special_dc WHERE ccode = {0} AND pcode = {1} " +
                                "AND biztype = {2} ORDER BY start_date desc",
                                _ccode, _pcode, (int)_bizMode);
            row = _db.GetDataRow(sql);
            // With no row, or a DateTime.MinValue date, dReturn stays 0. An out-of-range row does
            // the same.
            if (row != null && _sdate != DateTime.MinValue)
            {
                DateTime sundate = row["start_date"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["start_date"];
                DateTime endate = row["end_date"] == DBNull.Value ? DateTime.MaxValue : (DateTime)row["end_date"];
                if (_sdate >= sundate && _sdate <= endate)
                {
                    dReturn = (double)row["dc"];
                }
            }

            if (dReturn == 0)
                return 0;

            #region skip dialog

            #region skip 메시지가 있는 경우

            // This is the text-parsed PC skip option again. Declining or closing the dialog
            // returns 0.
            if (!bool.Parse(GVar.ConfigPC.GetValue("특별할인MSGSKIP", "False")))
            {
                sql = "특별DC 관리 품목입니다.\n\n특별DC [ " + string.Format("{0:#,0}", dReturn) + " ] 을 적용하시겠습니까?"
                        + "\n\n※특별DC 해제는 [기초등록]-[특별할인 관리]에서 [삭제]를 하시면 됩니다."
                        + "\n  이 메시지를 숨기고 싶을 경우 [기초등록]-[환경설정]의\n  [2-3.할인]탭에 있는 [특별할인 적용시 확인 메시지 생략]을 체크하세요.";

                bool? result = ShowSkipMsg((int)MsgSkipWinodw.SkipType.SPECIAL_DC, sql);
                if (result == null || !(bool)result)
                {
                    return 0;
                }
            }

            #endregion

            #endregion
            bool isPercent;

            // Input type 0 treats the value as an amount per unit; any other type treats it as a
            // percent.
            if(GVar.ConfigDB.OptSpecialDcInputType == 0)
            {
                isPercent = false;
            }
            else
            {
                isPercent = true;

                // In percent mode, a value of 100 or more prompts whether to take it as an amount
                // instead. Yes switches to the per-unit amount.
                if(dReturn >= 100)
                {
                    sql = string.Format("특별DC값이 [{0}]입니다.\n입력한 값을 %로 계산하지 않고 금액으로 처리할까요?\n\n[   예   ] : 입력값 그대로 금액으로 처리\n[아니오] : %로 계산"
                        , dReturn);

                    if (IsYes(sql, "DC입력방법 선택"))
                    {
                        isPercent = false;
                    }
                }
            }

            // Percent: total 50000 at 10 gives 5000. Amount: 300 per unit at qty 4 gives 1200.
            // Both are rounded to OptAmtDecNum decimals.
            if (isPercent)
            {
                dReturn = Math.Round((_tot * (dReturn / 100)), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
            }
            else
            {
                dReturn = Math.Round((dReturn * _qty), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
            }
            // The kind is set only once a nonzero amount has been accepted.
            LastDcKind = DiscountKind.SPECIAL;
            return dReturn;
        }

        /// <summary>
        /// 할인 전반. 우선순위: 특별할인 - 고객별 할인 - 제품 분류, 품질별 할인
        /// </summary>
        /// <param name="_bizMode"></param>
        /// <param name="_sdate">특별할인</param>
        /// <param name="_ccode"></param>
        /// <param name="_pcode"></param>
        /// <param name="_custDcPct">고객 특별 할인</param>
        /// <param name="_qty">거래수량</param>
        /// <param name="_price">단가</param>
        /// <param name="_isSpecialPrice">무슨 특별할인 Parameter더라..?</param>
        /// <param name="_tot">qty * price</param>
        /// <returns></returns>
        public static double GetAllDiscount(Database _db,
                                            BizMode _bizMode,
                                            DateTime _sdate,
                                            int _ccode,
                                            int _pcode,
                                            double _custDcPct,
                                            double _qty,
                                            double _price,
                                            bool _isSpecialPrice,
                                            double _tot,
                                            out bool _isApplyDcToPrice)
        {
            // The out flag starts false. It turns true only on the path that returns a reduced
            // unit price instead of a discount amount.
            _isApplyDcToPrice = false;
            LastDcKind = DiscountKind.NONE;

            if (_pcode == 1) return 0;

            double dc = 0;
            // A special DC takes precedence. The customer or category rate is tried only when it
            // yields 0.
            dc = GetSpecialDcAmount(_db, _pcode, _ccode, _bizMode, _sdate, _qty, _tot);
            
            if (dc == 0)
            {
                // When the price came from the special price table, the batch discount is skipped
                // unless OptUseSpPriceAndBatchDC allows both.
                if(!_isSpecialPrice || GVar.ConfigDB.OptUseSpPriceAndBatchDC)
                {
                    double custDc = GetBatchDc(_db, _bizMode, _ccode, _pcode, _custDcPct);

                    if (custDc != 0)
                    {
                        // With OptUseCustDcToPrice, the return value is a reduced unit price, not
                        // a discount: price 12000 at 5% returns 11400. Callers must check
                        // _isApplyDcToPrice to tell the two apart.
                        if (GVar.ConfigDB.OptUseCustDcToPrice)
                        {
                            _isApplyDcToPrice = true;
                            _price -= Math.Round((_price * (custDc / 100)), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
                            return _price;
                        }

                        // Otherwise the percent is taken from the total: 50000 at 5% gives 2500,
                        // rounded to OptAmtDecNum decimals.
                        dc = Math.Round((_tot * (custDc / 100)), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                    }
                }
            }

            return dc;
        }

        /// <summary>
        /// 사실 가져오는 리턴 값을 나누는 것 같은데 _isApplyPriceType을 붙여서 일단 이렇게 해놨습니다
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_sdate"></param>
        /// <param name="_ccode"></param>
        /// <param name="_pcode"></param>
        /// <param name="_custDcPct"></param>
        /// <param name="_qty"></param>
        /// <param name="_price"></param>
        /// <param name="_isSpecialPrice"></param>
        /// <param name="_tot"></param>
        /// <returns></returns>
        public static double GetAllDiscount(Database _db,
                                            BizMode _bizMode,
                                            DateTime _sdate,
                                            int _ccode,
                                            int _pcode,
                                            double _custDcPct,
                                            double _qty,
                                            double _price,
                                            bool _isSpecialPrice,
                                            double _tot,
                                            bool _isApplyPriceType,
                                            out bool _isApplyDcToPrice)
        {
            // Same flow as the overload above, except that _isApplyPriceType, not
            // OptUseCustDcToPrice, decides whether the rate reduces the unit price.
            _isApplyDcToPrice = false;
            LastDcKind = DiscountKind.NONE;

            if (_pcode == 1) return 0;

            double dc = 0;
            dc = GetSpecialDcAmount(_db, _pcode, _ccode, _bizMode, _sdate, _qty, _tot);

            if (dc == 0)
            {
                if (!_isSpecialPrice || GVar.ConfigDB.OptUseSpPriceAndBatchDC)
                {
                    double custDc = GetBatchDc(_db, _bizMode, _ccode, _pcode, _custDcPct);
                    if (custDc != 0)
                    {
                        // When true, the return value is the reduced unit price, as in the other
                        // overload.
                        if (_isApplyPriceType)
                        {
                            _isApplyDcToPrice = true;
                            _price -= Math.Round((_price * (custDc / 100)), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
                            return _price;
                        }
                        dc = Math.Round((_tot * (custDc / 100)), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                    }
                }
            }

            return dc;
        }
        #endregion
        #endregion
        #region 20141009 --- DEFCON 1. 모든 가격 적용 경로 확인 + 할인, DC 적용 경로 함수
        #region ReCalc 가격 및 금액 재조정
        /// <summary>
        /// _calcType -> 가격 계산 방식
        /// _percent -> 백분율 계산 비율
        /// 수정할수록 사실은 Only 기준가에 대한 내 무지함 때문에 모든 DC 적용 위치를 찾아보지는 못했음... --
        /// 특히나, 행사 단가를 관리하기 복잡해서..
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_tblDet"></param>
        /// <param name="_rowCust"></param>
        /// <param name="_calcType"></param>
        /// <param name="_percent"></param>
        /// <param name="_bizMode"></param>
        /// <param name="_ocode"></param>
        /// <param name="_dealDate"></param>
        /// <returns></returns>
        public static bool SaleReCalcPrice(Database _db, DataTable _tblDet, DataRow _rowCust, PriceReCalcKind _calcType, int _percent, BizMode _bizMode, int _ocode, DateTime _dealDate)
        {
            // COPY at 100% would leave every row unchanged, so it returns true without touching
            // the table.
            if (_calcType == 0 && _percent == 100)
                return true;

            // The customer row must supply code and vattype. CUSTOMER mode also reads price_no and
            // dcrate from it.
            int ccode = (int)_rowCust["code"];
            TaxCalculateType vattype = (TaxCalculateType)Convert.ToSByte(_rowCust["vattype"]);

            int pcode;
            double qty, price, dc, supl, vat, tot;
            bool isSpecialPrice;

            // Each detail row must hold pcode, qty, price, dc and tax_type as typed values. The
            // loop overwrites price, sup_amt, vat, dc and tot_amt in place.
            foreach (DataRow row in _tblDet.Rows)
            {
                pcode = (int)row["pcode"];
                qty = (double)row["qty"];
                price = (double)row["price"];
                dc = (double)row["dc"];
                isSpecialPrice = false;

                switch (_calcType)
                {
                    case PriceReCalcKind.COPY:
                        // Price and dc are scaled to whole units with halves going up. Price 12000
                        // and dc 500 at 95% become 11400 and 475.
                        price = Math.Round(price * (_percent / 100d), 0, MidpointRounding.AwayFromZero);
                        dc = Math.Round(dc * (_percent / 100d), 0, MidpointRounding.AwayFromZero);
                        break;

                    case PriceReCalcKind.CUSTOMER:
                        // The three prices are passed as buy, sale and base, in that order, and
                        // act as the bases for multi-price types 1 and 2.
                        double[] dPrice = ProductTable.GetAllPrices(_db, pcode, _ocode);
                        price = GetCustPrice(_db, pcode, ccode, _bizMode, _ocode, _dealDate, (int)_rowCust["price_no"], dPrice[0], dPrice[1], dPrice[2]);
                        // Captured right away because the flag only lives in the shared static. It
                        // later decides whether the batch discount may apply.
                        isSpecialPrice = LastPriceKind == PriceKind.SPECIAL;
                        break;

                    case PriceReCalcKind.BASIC:
                        // The product's own price for the mode is used, and any discount is
                        // dropped.
                        price = ProductTable.GetPrice(_db, pcode, _ocode, (int)_bizMode);
                        dc = 0;
                        break;

                    default:
                        break;
                }
                //행사단가처리.. 이벤트명을 보여주면서 확인(yes/no)으로 하여도 될지...생략하여 할지는 계산형식에 의한게 아니어서..;;
                //이벤트선처리를 안하면 현재는 DB에 바로 원본의 행사단가가 입력되므로..

                TaxType productTaxType = (TaxType)Convert.ToSByte(row["tax_type"]);
                // For CUSTOMER the undiscounted amount is computed first because its total is the
                // base for a percentage discount.
                double calcAmt = Math.Round((qty * price), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                // Only COPY carries its scaled dc into the split; BASIC's dc is already 0.
                // CUSTOMER gets an undiscounted total here, which serves as the base for a
                // percentage discount.
                GetAmtVatTot(calcAmt, productTaxType, vattype, out supl, out vat, out tot, _calcType == PriceReCalcKind.CUSTOMER ? 0 : dc);
                if (_calcType == PriceReCalcKind.CUSTOMER)
                {
                    bool isApplyDcToPrice;
                    // The customer row's dcrate is passed as the known customer rate. A value of
                    // -1 there would make GetBatchDc read the rate again.
                    double dcAmt = GetAllDiscount(_db, _bizMode, _dealDate, ccode, pcode, (double)_rowCust["dcrate"], qty, price, isSpecialPrice, tot, out isApplyDcToPrice);
                    if (isApplyDcToPrice)
                    {
                        // The discount has been folded into the unit price, so dc becomes 0 and
                        // the amounts are recomputed from the new price.
                        price = dcAmt;
                        dc = 0;
                        calcAmt = Math.Round((qty * price), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                        GetAmtVatTot(calcAmt, productTaxType, vattype, out supl, out vat, out tot, dc);
                    }
                    else
                    {
                        dc = dcAmt;
                        // When no discount applies, the undiscounted split from above is kept as
                        // it is.
                        if (dc != 0)
                        {
                            calcAmt = Math.Round((qty * price), GVar.ConfigDB.OptAmtDecNum, MidpointRounding.AwayFromZero);
                            GetAmtVatTot(calcAmt, productTaxType, vattype, out supl, out vat, out tot, dc);
                        }
                    }
                }

                // The new price, amounts and discount are written back into the same detail row.
                row["price"] = price;
                row["sup_amt"] = supl;
                row["vat"] = vat;
                row["dc"] = dc;
                row["tot_amt"] = tot;
            }
            return true;
        }

        #endregion

        #endregion

        /// <summary>
        /// Applies the same 원단위처리 and 원단위자리수 rounding as the end of GetMultiPrice, but without a
        /// price type condition.
        /// </summary>
        public static double GetRoundedPrice(Database _db, double _originPrice, BizMode _bizMode)
        {
            double result = 0;
            // A zero price returns 0 without reading the settings.
            if (_originPrice == 0)
            {
                return 0;
            }
            result = _originPrice;
            int iPriceRoundType = 0;
            int iPriceRoundStd = 0;
            double step = 0;
            int iTryParseRst;
            if (Int32.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0", false), out iTryParseRst))
            {
                iPriceRoundType = iTryParseRst;
            }
            if (Int32.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0", false), out iTryParseRst))
            {
                iPriceRoundStd = iTryParseRst;
            }
            // Only a positive rounding type acts. Values above 3 compute a step but leave the
            // price unchanged.
            if (iPriceRoundType > 0)
            {
                // With 원단위자리수 0 the step is 10: mode 1 turns 12345 into 12350, mode 2 turns 12341
                // into 12350, and mode 3 turns 12349 into 12340.
                step = Math.Pow(10, Math.Abs(iPriceRoundStd) + 1);
                switch (iPriceRoundType)
                {
                    case 1:
                        result = Math.Round(result / step, MidpointRounding.AwayFromZero) * step;
                        break;
                    case 2:
                        result = Math.Ceiling(result / step) * step;
                        break;
                    case 3:
                        result = Math.Floor(result / step) * step;
                        break;
                }
            }
            return result;
        }
    }
}
