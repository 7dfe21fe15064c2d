/*
 * Recomputes inventory cost for a comma-separated list of product codes over a date range, or
 * carries balances forward into begin-of-period tables, and signals a ManualResetEvent when the
 * work ends. The constructor captures the inputs. ThreadPoolCallback runs Calculate, which opens a
 * private MySQL connection, dispatches on the calculation type and closes the connection again.
 * The FIFO and moving-average passes load inbound layers since the last begin-stock month and
 * consume them with outbound quantities dated before the start date. They then cost each outbound
 * row in the period and write that cost back to sale, stock-move and stock-edit rows. The stock
 * transfer mode repeats the pre-period consumption for each office and inserts the remaining
 * layers and shortages as new begin-stock rows.
 */
using System;
using System.Linq;

using System.Data;
using System.Globalization;
using System.Threading;

using J3Main.DbObject;

namespace J3Main.BaseClasses
{
    /// <summary>
    /// One instance serves one calculation at a time: its fields hold the inputs plus working
    /// tables that the calculation methods read and overwrite on every run.
    /// </summary>
    public class ModProdCalcMutilThread
    {
        /// <summary>
        /// Outcome of the last ThreadPoolCallback run; it stays false unless Calculate returns
        /// true, and it is assigned before the done event is set.
        /// </summary>
        private bool _bSuccYn = false;
        public bool m_bSuccYn { get { return _bSuccYn; } }
        #region 멤버
        // 입력 변수
        private string m_sPcode;
        /// <summary>
        /// Period start; the day before it closes the pre-period window used to consume earlier
        /// outflows, and the start date itself goes to GetLastBeginMonth and to the customer
        /// balance lookup.
        /// </summary>
        private DateTime m_dtStartDate;
        /// <summary>
        /// Period end; outbound rows are taken up to this date, and for the logged-in office the
        /// inbound layers also run through it.
        /// </summary>
        private DateTime m_dtEndDate;
        /// <summary>
        /// When true, a purchase unit price is tot_amt/qty with VAT included; when false it is
        /// (tot_amt - vat)/qty.
        /// </summary>
        private bool m_bAddVat;
        /// <summary>
        /// 0 selects FIFO, 1 moving average, 2 customer balance transfer and 3 begin-stock
        /// transfer; any other value makes Calculate return false.
        /// </summary>
        private int m_iCalcType;    // 계산방법
        /// <summary>
        /// Passed as the last argument of InsertBaseBaln and written, quoted, as the yyyymm value
        /// of each inserted stock_begin row.
        /// </summary>
        private string m_sTemp = string.Empty;

        /// <summary>
        /// Each instance creates its own connection object, so separate workers do not share a
        /// connection.
        /// </summary>
        private MjLib.DB.Database m_db = new MjLib.DB.DbMySQL();

        #region 이동평균법
        /// <summary>
        /// Copy of the outbound table made by ProdCalc_MoveAvg before any row changes;
        /// SetMovePriceColumns adds a calctype column to it.
        /// </summary>
        private DataTable m_dTOutTable_Back;    // 출고테이블 백업
        /// <summary>
        /// Copy of the inbound layers taken before the pre-period consumption, so it keeps the
        /// original quantities; GetBeforeMovePrice reads it and sets calctype to 1 on each layer it
        /// has averaged in.
        /// </summary>
        private DataTable m_dTInTable_Back;     // 입고테이블 백업
        /// <summary>
        /// Pre-period outflows, one row per transaction, from GetOutDataTable_Day; they are
        /// replayed through GetBeforeMovePrice to bring the moving-average ledger up to the start
        /// date.
        /// </summary>
        private DataTable m_dTOutBeforeTable_Back;  //이전 출고
        /// <summary>
        /// Moving-average ledger built by SetMovePriceColumns: each row holds the running quantity,
        /// total stock value (jegoprice) and average unit price for one product and store after one
        /// event.
        /// </summary>
        private DataTable m_dTMoveTable_Back;       //원가변경 테이블

        /// <summary>
        /// Last seq handed to a ledger row; the newest row for a product and store is found by
        /// sorting seq descending, so the counter only grows during a run.
        /// </summary>
        private int m_iMoveSeq = 0;
        #endregion
        #region 재고 전송
        /// <summary>
        /// Begin-stock rows to insert: a zero grid of office, product and store combinations, plus
        /// remaining layers merged in by price.
        /// </summary>
        private DataTable m_dTStock;
        /// <summary>
        /// Copy of the zero grid that collects pre-period shortages as negative quantities before
        /// ReturnTableCreate folds them into m_dTStock.
        /// </summary>
        private DataTable m_dTStock_Temp;
        #endregion

        #endregion

        #region Thread
        /// <summary>
        /// Supplied by the caller and Set in ThreadPoolCallback's finally block even when Calculate
        /// throws; this class never resets it.
        /// </summary>
        private ManualResetEvent _doneEvent;                // 스레드가 끝났는지 체크
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_sPcode"></param>
        /// <param name="_dtStartDate"></param>
        /// <param name="_dtEndDate"></param>
        /// <param name="_bAddVat"></param>
        /// <param name="_iCalcType"></param>
        /// <param name="_sTemp"></param>
        public ModProdCalcMutilThread( string _sPcode, DateTime _dtStartDate, DateTime _dtEndDate, bool _bAddVat, int _iCalcType, ManualResetEvent doneEvent, string _sTemp = "")
        {
            // The product list is normalized first, so a malformed code throws FormatException or
            // OverflowException from long.Parse and the object is never constructed.
            m_sPcode = ToCodeList(_sPcode);
            m_dtStartDate = _dtStartDate;
            m_dtEndDate = _dtEndDate;
            m_bAddVat = _bAddVat;
            m_iCalcType = _iCalcType;
            m_sTemp = _sTemp;

            _doneEvent = doneEvent;
        }
        /// <summary>
        /// Rewrites a comma list of codes in canonical integer form: each item is trimmed, parsed
        /// as a long and printed back, so " 12, 007" becomes "12,7". Null or empty input is
        /// returned unchanged, while an empty item such as the middle of "1,,2" or any non-number
        /// throws.
        /// </summary>
        private static string ToCodeList(string _sCodes)
        {
            if (string.IsNullOrEmpty(_sCodes))
            {
                return _sCodes;
            }
            return string.Join(",", _sCodes.Split(',').Select(s => long.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }
        /// <summary>
        /// Entry point for a thread-pool work item; threadContext must be a boxed int.
        /// </summary>
        public void ThreadPoolCallback(Object threadContext)
        {
            try
            {
                // Any other object makes this cast throw InvalidCastException; the finally block
                // still signals the event.
                int threadIndex = (int)threadContext;

                // If Calculate throws, _bSuccYn keeps its previous value while the event is still
                // set.
                _bSuccYn = Calculate();
            }
            finally
            {
                // 스레드가 일을 다했으면 완료.
                _doneEvent.Set();
            }
        }
        /// <summary>
        /// 계산
        /// </summary>
        /// <returns></returns>
        public bool Calculate()
        {
            // Stays false for a failed connection or an unrecognized calculation type.
            bool bSuccYn = false;

            // 초기화
            if (!DB_Open())
            {
                return false;
            }

            // Exactly one branch runs; each returns its own success flag, and the two costing
            // passes return false only when their outbound or inbound query yields null.
            if (m_iCalcType == 0)
            {
                bSuccYn = ProdCalc_FiFo();
            }
            else if (m_iCalcType == 1)
            {
                bSuccYn = ProdCalc_MoveAvg();
            }
            else if (m_iCalcType == 2)
            {
                bSuccYn = Transfer_Misu_Mast();
            }
            else if (m_iCalcType == 3)
            {
                bSuccYn = Transfer_Stock_Mast();
            }

            // Reached only when the chosen branch returns normally.
            DB_Close();

            return bSuccYn;
        }

        /// <summary>
        /// Opens m_db with the license's database host and name and a login formed by appending
        /// "_cal" to the registered ID.
        /// </summary>
        private bool DB_Open()
        {
            string sDbPassWd = J3Main.Properties.Settings.Default.DB_PASSWD;
            // An empty setting falls back to the literal below; either value is decrypted with
            // GVar.CRYPT_KEY before it is used.
            if (sDbPassWd == string.Empty)
            {
                sDbPassWd = "ENCRYPTED_DB_PASSWORD_PLACEHOLDER";
            }
            sDbPassWd = MjLib.Crypto.DecryptAES128(sDbPassWd, GVar.CRYPT_KEY);

            // The suffix enables user variables and UTF-8 and sets the command timeout to 0, which
            // the MySQL connector reads as no time limit on each command.
            if (!m_db.OpenDB(GVar.License.RegisterDbIp, GVar.License.RegisterDbName, GVar.License.RegisterID + "_cal", sDbPassWd, ";allow user variables=true;CharSet=utf8;default command timeout=0;"))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Exceptions from closing are swallowed, so Calculate still returns the branch result.
        /// </summary>
        private void DB_Close()
        {
            try
            {
                m_db.CloseDB(true);
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion

        #region 재고 계산

        /// <summary>
        /// Costs each outbound row of the period by first-in, first-out consumption of inbound
        /// layers and writes the cost back. It loads outbound rows, loads layers since the last
        /// begin-stock month and consumes pre-period outflows. It then zeroes the period's sale
        /// costs and costs each outbound row in order.
        /// </summary>
        private bool ProdCalc_FiFo()
        {
            string sSql = string.Empty, sAddVatSQL = string.Empty, sLastDay = string.Empty, sLastMon = string.Empty;
            string sDealDate = string.Empty;
            string sFindStr = string.Empty;
            double dwBillBal, dwCalcQty;

            DataTable dtOutTable = null;
            DataTable dtInTable = null;
            DataTable dtOutBefore = null;
            DataTable dtReturnTable = null;

            sAddVatSQL = string.Empty;
            sAddVatSQL = " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sAddVatSQL += " and d.pcode <> 1";

            // Null means the query failed or the period has no outbound rows for these products;
            // either way nothing is written and the method returns false.
            dtOutTable = GetOutDataTable();
            if (dtOutTable == null)
            {
                return false;
            }
            DataRow row, returnRow;
            double dwPrice = -1, dwMoney = 0;
            string sType = string.Empty;

            DataRow[] _Rows;

            DataTable dtCalc;

            // The pre-period window ends the day before the start date; a start on the 1st gives
            // the last day of the previous month.
            DateTime _BeforeDay = m_dtStartDate.AddDays(-1);
            string sEndDate = _BeforeDay.Date.ToString("yyyy-MM-dd");
            // A month in "YYYY-MM" form becomes the numeric yyyymm filter "YYYYMM" and the window
            // start "YYYY-MM-01". The "0000-00" result gives filter 0 and the earliest possible
            // date, so every earlier transaction counts.
            sLastMon = DbObject.Options.GetLastBeginMonth(m_db, m_dtStartDate);
            sLastDay = string.Empty;
            if (sLastMon != "0000-00")
            {
                sLastDay = sLastMon.Replace("-", "");
                sDealDate = sLastMon + "-01";
            }
            else
            {
                sLastDay = "0";
                sDealDate = "0000-01-01";
            }

            // Layers run from the window start through the period end for the logged-in office,
            // ordered by date, part, midx and seq, which is the FIFO order used below.
            dtInTable = GetInDataTable(sDealDate, sEndDate, sLastDay);
            if (dtInTable == null)
            {
                return false;
            }
            // 사용량 전부를 처리한다.
            dtOutBefore = GetOutBeforeDataTable(sDealDate, sEndDate, sLastDay);
            // Each aggregated pre-period outflow eats the oldest layers that still have stock for
            // the same product and store. With layers of 4 and 6 and an outflow of 7, the layers
            // are left at 0 and 3. Outflow beyond all layers is dropped here.
            if (dtOutBefore != null)
            {
                for (int i = 0; i < dtOutBefore.Rows.Count; i++)
                {
                    row = dtOutBefore.Rows[i];
                    dwBillBal = (double)row["sumqnt"];
                    sFindStr = string.Empty;
                    sFindStr = "pcode = " + row["pcode"].ToString();
                    sFindStr += " and scode = " + row["scode"].ToString();
                    sFindStr += " and qty > 0";

                    _Rows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                    if (_Rows.Length > 0)
                    {
                        dwCalcQty = 0;
                        for (int r = 0; r < _Rows.Length; r++)
                        {
                            dwCalcQty = (double)_Rows[r]["qty"];
                            // Takes the whole layer or only what is still owed, whichever is
                            // smaller.
                            if (dwBillBal <= dwCalcQty)
                            {
                                dwCalcQty = dwBillBal;
                            }
                            _Rows[r]["qty"] = (double)_Rows[r]["qty"] - dwCalcQty;
                            dwBillBal = dwBillBal - dwCalcQty;
                            if (dwBillBal == 0)
                            {
                                break;
                            }
                        }
                    }

                }
            }

            // Commits the reduced quantities as the table's current values before period costing
            // starts.
            dtInTable.AcceptChanges();

            dwPrice = -1;

            dtInTable.Copy();

            sSql = string.Empty;
            // Every period sale line for these products restarts at cost 0, because set-component
            // costs below are added onto the parent line with cost_amt = cost_amt + the
            // component's cost.
            sSql = " update sale_m as a ";
            sSql += " inner join sale_d as b on a.midx = b.midx ";
            sSql += " set ";
            sSql += " b.cost_amt = 0 ";
            sSql += " where ";
            sSql += " a.dealdate between #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " AND b.qty <> 0 ";
            sSql += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND b.pcode in (" + m_sPcode + ")";
            m_db.ExecuteNonQuery(sSql);

            // Outbound rows arrive sorted by product, store, date and type, so layers are consumed
            // in transaction order for each product and store.
            for (int i = 0; i < dtOutTable.Rows.Count; i++)
            {
                row = dtOutTable.Rows[i];

                dwBillBal = (double)row["qty"];
                // Keeps the original signed quantity for the unit-price divisions and the return
                // comparison, while dwBillBal shrinks during consumption.
                double dwClacTmpQnt = dwBillBal;


                dwMoney = 0;
                sType = row["maintype"].ToString();


                // A sale line with a negative quantity is a customer return: it is costed from the
                // sale it refers to and consumes no layers.
                if (dwBillBal < 0 && sType == "1")
                {
                    int _scode = (int)row["scode"];
                    int _pcode = int.Parse(row["setcode"].ToString());
                    int _ccode = int.Parse(row["ccode"].ToString());
                    DateTime _Date = System.Convert.ToDateTime(row["dealdate"].ToString());

                    // For a component row setcode is the parent product, so the referenced sale is
                    // searched by the parent code.
                    dtReturnTable = GetReturnDataTable(_scode, _pcode, _ccode, _Date.ToString("yyyy-MM-dd"), int.Parse(row["midx"].ToString()), int.Parse(row["seq"].ToString()));
                    // Without a referenced sale the return is costed at the product's buy price;
                    // for example qty -2 at 150 gives -300.
                    if(dtReturnTable == null)
                    {
                        dwPrice = (double)row["bprice"];
                        dwMoney = (dwPrice * dwBillBal);
                    }
                    else
                    {
                        double _dwReturnQty = 0;
                        double _dwPrice_sum = 0;
                        bool bExitYn = false;
                        for(int r = 0; r < dtReturnTable.Rows.Count; r++)
                        {
                            returnRow = dtReturnTable.Rows[r];


                            dtCalc = null;
                            sSql = string.Empty;
                            // Component rows read the component's own cost from sale_d_set, and
                            // ordinary rows read the sale_d line.
                            if (row["setcode"].ToString() != row["pcode"].ToString())
                            {
                                sSql = " select s.cost_amt, s.qty from sale_d_set as s ";
                                sSql += " where ";
                                sSql += " s.midx = " + returnRow["midx"];
                                sSql += " and s.seq = " + returnRow["seq"];
                                sSql += " and s.pcode = " + row["pcode"].ToString();
                            }
                            else
                            {
                                sSql = " select s.cost_amt, s.qty from sale_d as s ";
                                sSql += " where ";
                                sSql += " s.midx = " + returnRow["midx"];
                                sSql += " and s.seq = " + returnRow["seq"];
                            }
                            dtCalc = m_db.GetDataTable(sSql, true, false);

                            // The first referenced line found in the database decides the price.
                            // Returning all 4 units of a line that cost 440 gives exactly -440,
                            // while returning 1 of them gives round(440/4, 2) * -1 = -110.
                            if (dtCalc.Rows.Count > 0)
                            {
                                _dwReturnQty = (double)dtCalc.Rows[0]["qty"];
                                _dwPrice_sum = (double)dtCalc.Rows[0]["cost_amt"];
                                dwPrice = Math.Round(_dwPrice_sum / _dwReturnQty, 2);

                                if (_dwReturnQty == Math.Abs(dwClacTmpQnt))
                                {
                                    dwMoney = _dwPrice_sum * -1;
                                }
                                else
                                {
                                    dwMoney = dwPrice * dwClacTmpQnt;
                                }
                                bExitYn = true;
                                break;
                            }
                        }

                        // None of the referenced lines exists in the database, so the buy price is
                        // used as above.
                        if(!bExitYn)
                        {
                            dwPrice = (double)row["bprice"];
                            dwMoney = (dwPrice * dwBillBal);
                        }
                    }

                    _Rows = dtInTable.Select("midx = " + row["midx"].ToString() + " and seq = " + row["seq"].ToString() + " and part = 5", "pcode, scode, dealdate, part, midx, seq");
                    if (_Rows.Length > 0)
                    {
                    }
                }
                else
                {

                    // Every other row consumes layers that still have stock for the same product
                    // and store: positive sales, stock moves out, losses and purchase returns.
                    sFindStr = string.Empty;
                    sFindStr = " qty > 0";
                    sFindStr = sFindStr + " and pcode = " + row["pcode"].ToString();
                    sFindStr = sFindStr + " and scode = " + row["scode"].ToString();

                    // The filter does not restrict layers by date, so any layer with stock left up
                    // to the period end can be taken.
                    _Rows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                    // With no stock left, the row is costed at the newest layer's price, or at the
                    // buy price when the product and store have no layers at all; 5 units with a
                    // newest layer at 120 cost 600.
                    if (_Rows.Length == 0)
                    {
                        sFindStr = string.Empty;
                        sFindStr = "pcode = " + row["pcode"].ToString();
                        sFindStr = sFindStr + " and scode = " + row["scode"].ToString();

                        DataRow[] _RowsCheck = dtInTable.Select(sFindStr, "pcode, scode, dealdate desc");

                        if (_RowsCheck.Length == 0)
                        {
                            dwPrice = (double)row["bprice"];         // 원가일이 입력이 안되었을때
                        }
                        else
                        {
                            dwPrice = (double)_RowsCheck[0]["price"];         // 원가일이 입력이 안되었을때
                        }

                        dwMoney += (dwPrice * dwBillBal);
                    }
                    else
                    {
                        dwCalcQty = 0;

                        // Walks the layers oldest first, adding layer price times the quantity
                        // taken; dwPrice ends at the price of the last layer touched. Issuing 7
                        // units against 4 at 100 and 6 at 110 costs 400 + 330 = 730 and leaves the
                        // second layer at 3.
                        for (int r = 0; r < _Rows.Length; r++)
                        {
                            dwCalcQty = (double)_Rows[r]["qty"];
                            if (dwBillBal <= dwCalcQty)
                            {
                                dwCalcQty = dwBillBal;
                            }

                            if ((double)_Rows[r]["qty"] > 0)
                            {
                                // 금액
                                dwMoney += (double)_Rows[r]["price"] * dwCalcQty;
                                // 출고가
                                dwPrice = (double)_Rows[r]["price"];
                            }
                            else if (dwPrice > 0)
                            {
                                // 금액
                                dwMoney += (dwPrice * dwBillBal);
                            }

                            _Rows[r]["qty"] = (double)_Rows[r]["qty"] - dwCalcQty;
                            // Committed after each layer, so the reduced quantity is the current
                            // value for the rows that follow.
                            dtInTable.AcceptChanges();

                            dwBillBal = dwBillBal - dwCalcQty;
                            if (dwBillBal == 0)
                            {
                                break;
                            }
                        }

                        // Quantity left after all layers is costed at the row's bprice; stock-move
                        // and stock-edit rows carry bprice 0, so their remainder adds nothing.
                        if (dwBillBal > 0)
                        {
                            // 금액
                            dwMoney += ((double)row["bprice"] * dwBillBal);
                            // 출고가
                            dwPrice = (double)row["bprice"];
                        }
                    }
                }
                // Type 5, the purchase return, has no case: it only uses up layers and writes no
                // cost.
                switch (sType)
                {
                    case "1":       // 판매
                        // A sale that still has no cost falls back to its quantity times the buy
                        // price.
                        if (dwMoney == 0)
                        {
                            dwMoney = (double)row["qty"] * (double)row["bprice"];
                        }
                        // A set component adds its cost onto the parent sale line and also stores
                        // it on its own sale_d_set row. A set with components costing 300 and 200
                        // ends with cost_amt 500 on the parent line.
                        if (row["pcode"].ToString() != row["setcode"].ToString())
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = cost_amt + " + dwMoney;
                            sSql += " where ";
                            sSql += " midx = " + row["midx"];
                            sSql += " and seq = " + row["seq"];
                            m_db.ExecuteNonQuery(sSql);

                            sSql = string.Empty;
                            sSql = " update sale_d_set set";
                            sSql = sSql + " cost_amt = " + dwMoney;
                            sSql += " where ";
                            sSql += " midx = " + row["midx"];
                            sSql += " and seq = " + row["seq"];
                            sSql += " and pcode = " + row["pcode"];
                            m_db.ExecuteNonQuery(sSql);
                        }
                        else
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = " + dwMoney;
                            sSql += " where ";
                            sSql += " midx = " + row["midx"];
                            sSql += " and seq = " + row["seq"];
                            m_db.ExecuteNonQuery(sSql);
                        }

                        sFindStr = string.Empty;
                        sFindStr = "midx = " + row["midx"].ToString();
                        sFindStr = sFindStr + " and seq = " + row["seq"].ToString();
                        sFindStr += " and part = 5";

                        _Rows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                        bool bReturnFind = false;
                        if (_Rows.Length > 0)
                        {
                            sFindStr = string.Empty;
                            sFindStr = "pcode = " + row["pcode"].ToString();
                            sFindStr += " and qty <> 0 ";
                            sFindStr = sFindStr + " and price = " + dwPrice;

                            DataRow[] _PriceRows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                            for (int k = 0; k < _Rows.Length; k++)
                            {
                            }



                        }
                        break;
                    case "2":       //이동재고
                            // The unit price of the move is its cost over its quantity, rounded to
                            // OptPriceDecNum places; 730 over 7 with 2 places gives 104.29. The
                            // outbound query skips zero quantities, so the divisor is not zero.
                            double dwMovePrice = Math.Round(dwMoney / dwClacTmpQnt, GVar.ConfigDB.OptPriceDecNum);

                            sSql = string.Empty;
                            sSql = " update stock_move set";
                            sSql = sSql + " price = " + dwMovePrice;
                            sSql += " where ";
                            sSql += " nidx = " + row["midx"];
                            // Only a changed price is written, and only then is the receiving
                            // layer updated.
                            sSql += " and price <> " + dwMovePrice;
                            if (m_db.ExecuteNonQuery(sSql) > 0)
                            {
                                sFindStr = string.Empty;
                                sFindStr = "midx = " + row["midx"].ToString();
                                sFindStr += " and part = 2";

                                // The move's inbound layer (part 2 with the same nidx) takes the
                                // new price, so later outflows that consume that layer are costed
                                // at it.
                                _Rows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                                if (_Rows.Length > 0)
                                {
                                    _Rows[0]["price"] = dwMovePrice;
                                    dtInTable.AcceptChanges();
                                }
                            }
                        break;
                    case "3":       // 실사, 폐기

                            // Loss rows carry the stock_edit quantity negated to a positive value,
                            // so cost over quantity gives a positive unit price.
                            sSql = string.Empty;
                            sSql = " update stock_edit set";
                            sSql = sSql + " price =" + Math.Round(dwMoney / dwClacTmpQnt, GVar.ConfigDB.OptPriceDecNum);
                            sSql += " where ";
                            sSql += " nidx = " + row["midx"];
                            m_db.ExecuteNonQuery(sSql);
                            break;
                }
            }

            return true;
        }

        /// <summary>
        /// Costs each outbound row of the period at the running moving-average price for its
        /// product and store. Pre-period receipts and issues are replayed first to build the
        /// average, and the costs are written back in the same way as in ProdCalc_FiFo.
        /// </summary>
        private bool ProdCalc_MoveAvg()
        {
            string sSql = string.Empty, sAddVatSQL = string.Empty, sLastDay = string.Empty, sLastMon = string.Empty;
            string sDealDate = string.Empty;
            string sFindStr = string.Empty;
            double dwBillBal, dwCalcQty;

            DataTable dtOutTable = null;
            DataTable dtInTable = null;
            DataTable dtOutBefore = null;

            // All shared working tables and the ledger counter are reset, so a new run on the same
            // instance starts from an empty ledger.
            m_dTOutTable_Back = null;
            m_dTInTable_Back = null;
            m_dTOutBeforeTable_Back = null;
            m_dTMoveTable_Back = null;

            m_iMoveSeq = 0;

            

            sAddVatSQL = string.Empty;
            sAddVatSQL = " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sAddVatSQL += " and d.pcode <> 1";

            dtOutTable = GetOutDataTable();
            if (dtOutTable == null)
            {
                return false;
            }
            // Copy taken before any row of the outbound table changes.
            m_dTOutTable_Back = dtOutTable.Copy();
            DataRow row;
            double dwPrice = -1, dwMoney = 0;
            string sType = string.Empty;

            DataRow[] _Rows;

            dwPrice = -1;

            DateTime _BeforeDay = m_dtStartDate.AddDays(-1);
            string sEndDate = _BeforeDay.Date.ToString("yyyy-MM-dd");
            sLastMon = DbObject.Options.GetLastBeginMonth(m_db, m_dtStartDate);
            sLastDay = string.Empty;
            if (sLastMon != "0000-00")
            {
                sLastDay = sLastMon.Replace("-", "");
                sDealDate = sLastMon + "-01";
            }
            else
            {
                sLastDay = "0";
                sDealDate = "0000-01-01";
            }

            dtInTable = GetInDataTable(sDealDate, sEndDate, sLastDay);
            if (dtInTable == null)
            {
                return false;
            }
            if (dtInTable != null)
            {
                // The copy is taken before the pre-period consumption below, so the moving average
                // sees full layer quantities.
                m_dTInTable_Back = dtInTable.Copy();
            }

            // 사용량 전부를 처리한다.
            dtOutBefore = GetOutBeforeDataTable(sDealDate, sEndDate, sLastDay);
            // Same FIFO consumption of pre-period outflows as in ProdCalc_FiFo, applied to
            // dtInTable only.
            if (dtOutBefore != null)
            {
                for (int i = 0; i < dtOutBefore.Rows.Count; i++)
                {
                    row = dtOutBefore.Rows[i];

                    dwBillBal = (double)row["sumqnt"];

                    sFindStr = string.Empty;
                    sFindStr = "pcode = " + row["pcode"].ToString();
                    sFindStr = sFindStr + " and scode = " + row["scode"].ToString();
                    sFindStr += " and qty > 0";

                    _Rows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                    if (_Rows.Length > 0)
                    {
                        dwCalcQty = 0;
                        for (int r = 0; r < _Rows.Length; r++)
                        {
                            dwCalcQty = (double)_Rows[r]["qty"];
                            if (dwBillBal <= dwCalcQty)
                            {
                                dwCalcQty = dwBillBal;
                            }
                            _Rows[r]["qty"] = (double)_Rows[r]["qty"] - dwCalcQty;
                            dtInTable.AcceptChanges();
                            dwBillBal = dwBillBal - dwCalcQty;
                            if (dwBillBal == 0)
                            {
                                break;
                            }
                        }
                    }

                }
            }

            // Pre-period outflows are loaded transaction by transaction rather than aggregated,
            // because the average depends on the order of receipts and issues.
            m_dTOutBeforeTable_Back = GetOutDataTable_Day(sDealDate, sEndDate);
            // Must run after the backup tables are assigned: it creates the ledger and adds the
            // calctype column that GetBeforeMovePrice filters and sets.
            SetMovePriceColumns();
            if (m_dTOutBeforeTable_Back != null)
            {
                // Replaying each pre-period outflow in order advances the ledger and marks
                // averaged layers; only these side effects matter here, because the returned cost
                // is not used.
                for (int i = 0; i < m_dTOutBeforeTable_Back.Rows.Count; i++)
                {
                    DataRow _Row = m_dTOutBeforeTable_Back.Rows[i];
                    int _pcode = (int)_Row["pcode"];
                    int _scode = (int)_Row["scode"];
                    DateTime _Date = System.Convert.ToDateTime(_Row["dealdate"].ToString());
                    double _Price = GetBeforeMovePrice(_pcode, _scode, _Date.ToString("yyyy-MM-dd"), (double)_Row["qty"]);
                }
            }
            // As in the FIFO pass, period sale costs restart at 0 before components add onto their
            // parent lines.
            sSql = string.Empty;
            sSql = " update sale_m as a ";
            sSql += " inner join sale_d as b on a.midx = b.midx ";
            sSql += " set ";
            sSql += " b.cost_amt = 0 ";
            sSql += " where ";
            sSql += " a.dealdate between #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " AND b.qty <> 0 ";
            sSql += " AND a.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND b.pcode in (" + m_sPcode + ")";
            m_db.ExecuteNonQuery(sSql);

            for (int i = 0; i < dtOutTable.Rows.Count; i++)
            {
                row = dtOutTable.Rows[i];

                dwBillBal = (double)row["qty"];
                double dwClacTmpQnt = dwBillBal;

                dwMoney = 0;
                sType = row["maintype"].ToString();

                // 금액계산 시작
                int _prodcode = (int)row["pcode"];
                int _scode = (int)row["scode"];
                DateTime _prodDate = System.Convert.ToDateTime(row["dealdate"].ToString());

                // The row's cost is its quantity at the average in effect on its date, after
                // folding in any receipts up to that date not yet averaged. A return's negative
                // quantity gives a negative cost and raises the ledger quantity.
                dwMoney += GetBeforeMovePrice(_prodcode, _scode, _prodDate.ToString("yyyy-MM-dd"), (double)row["qty"]);
                // 금액계산 끝

                switch (sType)
                {
                    case "1":       // 판매
                        // Same write-back as in the FIFO pass: a component adds to its parent line
                        // and stores its own cost on sale_d_set.
                        if (row["pcode"].ToString() != row["setcode"].ToString())
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = cost_amt + " + dwMoney;
                            sSql += " where ";
                            sSql += " midx = " + row["midx"];
                            sSql += " and seq = " + row["seq"];
                            m_db.ExecuteNonQuery(sSql);

                            sSql = string.Empty;
                            sSql = " update sale_d_set set";
                            sSql = sSql + " cost_amt = " + dwMoney;
                            sSql += " where ";
                            sSql += " midx = " + row["midx"];
                            sSql += " and seq = " + row["seq"];
                            sSql += " and pcode = " + row["pcode"];
                            m_db.ExecuteNonQuery(sSql);
                        }
                        else
                        {
                            sSql = string.Empty;
                            sSql = " update sale_d set";
                            sSql = sSql + " cost_amt = " + dwMoney;
                            sSql += " where ";
                            sSql += " midx = " + row["midx"];
                            sSql += " and seq = " + row["seq"];
                            m_db.ExecuteNonQuery(sSql);
                        }
                        break;
                    case "2":       //이동재고
                        // Average cost per moved unit, rounded to OptPriceDecNum places. Only a
                        // changed price is written, and unlike the FIFO pass the receiving layer
                        // is not updated.
                        dwPrice = Math.Round(dwMoney / dwClacTmpQnt, GVar.ConfigDB.OptPriceDecNum);
                        sSql = string.Empty;
                        sSql = " update stock_move set";
                        sSql = sSql + " price = " + dwPrice;
                        sSql += " where ";
                        sSql += " nidx = " + row["midx"];
                        sSql += " and price <> " + dwPrice;
                        m_db.ExecuteNonQuery(sSql);

                        
                        break;
                    case "3":       // 실사, 폐기
                        sSql = string.Empty;
                        sSql = " update stock_edit set";
                        // Loss quantity is positive in the outbound table, so this gives a
                        // positive unit price.
                        sSql = sSql + " price =" + Math.Round(dwMoney / dwClacTmpQnt, GVar.ConfigDB.OptPriceDecNum);
                        sSql += " where ";
                        sSql += " nidx = " + row["midx"];
                        m_db.ExecuteNonQuery(sSql);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns every outbound line of the period for the product list and the logged-in office.
        /// It returns null when the query fails, after the failure is reported, and also when the
        /// query finds nothing.
        /// </summary>
        private DataTable GetOutDataTable()
        {
            DataTable dt = null;
            string sAddVatSQL = string.Empty, sSql = string.Empty, sSql_Union = string.Empty;
            sAddVatSQL = string.Empty;
            sSql = " SELECT";
            // Type 1: ordinary sale lines of non-set products, with this office's buy price as
            // bprice and setcode equal to pcode.
            sSql += " 1 as maintype, d.pcode, d.scode, d.qty, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((sale_m as s ";
            sSql += " INNER JOIN sale_d as d on s.midx = d.midx) ";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";

            sSql += " s.dealdate between #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " AND d.qty <> 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode in (" + m_sPcode + ")";

            // Lines with slip_type 11 are left out, as in the other period and pre-period sale
            // queries.
            sSql += " AND d.slip_type <> 11";

            sSql += " UNION ALL";
            // Type 2: stock moves leaving this office, keyed by the source store scode_o, with
            // bprice, seq and ccode 0.
            sSql += " SELECT 2 AS maintype, s.pcode, s.scode_o as scode, s.qty as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sSql += " FROM stock_move AS s";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql += " s.dealdate BETWEEN #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " AND s.qty <> 0 ";
            sSql += " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode in (" + m_sPcode + ")";

            sSql += " UNION ALL";
            // Type 3: negative stock edits (losses), negated so the quantity is positive.
            sSql += " SELECT 3 AS maintype, s.pcode, s.scode as scode, s.qty * -1  as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sSql += " FROM stock_edit AS s ";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE ";

            sSql += " s.dealdate BETWEEN #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " AND s.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode in (" + m_sPcode + ")";

            // 입고 반품
            sSql += " UNION ALL";
            // Type 5: purchase returns (negative buy lines), negated to a positive quantity.
            sSql += " SELECT 5 AS maintype, d.pcode, d.scode, d.qty * -1 as qnt, s.midx, s.dealdate, p.buyprice AS bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d AS p ON (m.code = p.pcode AND p.ocode = " + GVar.LoginUser.OfficeCode + "))";

            sSql += " WHERE s.dealdate BETWEEN #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode in (" + m_sPcode + ")";

            sSql += " UNION ALL";
            sSql += " SELECT ";
            // Type 1 again for set components: pcode is the component and setcode is the parent
            // product on the sale line, and the product list filters on the component code.
            sSql += " 1 as maintype,  t.pcode as pcode, d.scode, t.qty as qnt, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode ";
            sSql += " FROM ((((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " INNER JOIN product_m as m on m.code = t.pcode) ";
            sSql += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql += " s.dealdate between #" + m_dtStartDate.ToString("yyyy-MM-dd") + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
            sSql += " and t.qty <> 0  ";
            sSql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " and d.slip_type <> 11";
            sSql += " AND t.pcode in (" + m_sPcode + ")";

            // The bare 1 sorts by the first column, maintype, so on one date sales come before
            // moves, losses and purchase returns.
            sSql += " order by pcode, scode, dealdate, 1, midx, seq";

            try
            {
                dt = m_db.GetDataTable(sSql, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);

                return null;
            }
            // An empty result is reported as null, the same as a failure.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// 입고
        /// </summary>
        /// <returns></returns>
        private DataTable GetInDataTable(string _sDataFrom, string _sDataTo, string _sLastMon, int _iOcode = -1)
        {
            // Builds inbound layers from begin stock, purchases, moves in, positive stock edits
            // and sale returns. With _iOcode -1 it uses the logged-in office and runs to the
            // period end; with an explicit office it runs to _sDataTo instead.
            DataTable dt = null;

            string sAddVatSQL = string.Empty, sSql = string.Empty, sSql_Union = string.Empty;
            sAddVatSQL = string.Empty;

            sSql = string.Empty;
            // The outer select fills in a missing price: any non-purchase layer priced 0 takes the
            // buy price from product_d for the office joined below.
            sSql = " select m.part, m.pcode, m.scode, m.qty, ";
            sSql += " IIF(m.part <> 1 AND m.price = 0, pd.buyprice, m.price) AS price, ";
            sSql += " m.dealdate, m.midx, m.seq ";
            sSql += " from ";
            sSql += " (select ";
            // Part 0: begin stock of month _sLastMon, with no date filter, a date taken from
            // data_created and only non-negative quantities; negative begin stock counts as
            // outflow in GetOutBeforeDataTable.
            sSql += " 0 as part, s.pcode, s.scode, s.qty, s.price, ";
            sSql += " FORMAT(s.data_created, 'yyyy-mm-dd') as dealdate,";
            sSql += " s.nidx as midx, 0 as seq";
            sSql += " from stock_begin as s";
            sSql += " inner join product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " where";
            sSql += " s.yyyymm = " + _sLastMon;
            if (_iOcode == -1)
            {
                sSql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " and s.ocode = " + _iOcode;
            }
            sSql += " AND s.pcode in (" + m_sPcode + ")";
            sSql += " and s.qty >= 0";

            sSql += " union all";
            sSql += " select ";
            sSql += " 1 as part, d.pcode, d.scode, d.qty ";

            // Part 1: purchase lines with a positive quantity. With tot_amt 110, vat 10 and qty 4
            // the unit price is 25 without VAT, or 27.5 when m_bAddVat is set.
            if (!m_bAddVat)
            {
                sSql += " ,((d.tot_amt - d.vat)/d.qty) as price ";
            }
            else
            {
                sSql += " ,(d.tot_amt/d.qty) as price ";
            }

            sSql += " ,s.dealdate, s.midx as midx, d.seq as seq";
            sSql += " from (((buy_m as s";
            sSql += " inner join buy_d as d on s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " where";
            if (_iOcode == -1)
            {
                sSql += " s.dealdate between #" + _sDataFrom + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
                sSql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
                sSql += " and s.ocode = " + _iOcode;
            }
            sSql += " and d.qty > 0";
            sSql += " AND d.pcode in (" + m_sPcode + ")";

            if (_iOcode == -1)
            {
                // 이동재고 입고
                sSql += " UNION ALL";
                // Part 2: moves arriving at this office, keyed by the destination store scode_i
                // and priced with the move's own price.
                sSql += " SELECT 2 AS part, s.pcode, s.scode_i AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
                sSql += " FROM stock_move AS s";
                sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
                sSql += " AND s.ocode_i = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " UNION ALL";
                sSql += " SELECT 2 AS part, s.pcode, s.scode_i AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
                sSql += " FROM stock_move AS s";
                sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
                sSql += " AND s.ocode_i = " + _iOcode;
            }

            // These two filters complete the move-in part built in either branch above.
            sSql += " AND s.qty <> 0 ";
            sSql += " AND s.pcode in (" + m_sPcode + ")";

            if (_iOcode == -1)
            {
                // 실사재고 입고
                sSql += " UNION ALL";
                // Part 3: stock edits; the quantity filter is appended after the branch.
                sSql += " SELECT 3 AS part, s.pcode, s.scode AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
                sSql += " FROM stock_edit AS s";
                sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
                sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                // 실사재고 입고
                sSql += " UNION ALL";
                sSql += " SELECT 3 AS part, s.pcode, s.scode AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
                sSql += " FROM stock_edit AS s";
                sSql += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
                sSql += " AND s.ocode = " + _iOcode;
            }

            // Applies to the stock-edit part from either branch, so only gains become layers.
            sSql += " AND s.qty > 0 ";
            sSql += " AND s.pcode in (" + m_sPcode + ")";

            // 판매 반품입고
            sSql += " UNION ALL";
            // Part 5: customer returns of ordinary products, negated to a positive quantity and
            // priced at cost_amt over qty of the return line; -440 over -4 gives 110.
            sSql += " SELECT 5 AS part, d.pcode, d.scode, d.qty * -1 as qty,(d.cost_amt / d.qty) as price, s.dealdate, s.midx as midx, d.seq as seq";
            sSql += " FROM ((sale_m AS s";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS p ON (d.pcode = p.code and p.set_yn = 0)) ";
            if (_iOcode == -1)
            {
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
                sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
                sSql += " AND s.ocode = " + _iOcode;
            }
            sSql += " AND d.qty < 0 ";
            sSql += " AND d.pcode in (" + m_sPcode + ")";
            sSql += " and d.slip_type <> 11";

            sSql += " UNION ALL";
            sSql += " SELECT ";
            // Part 5 for set components carries price 0, so the outer select replaces it with the
            // buy price.
            sSql += " 5 as part,  t.pcode as pcode, d.scode, t.qty * -1 as qnt, 0 as price, s.dealdate, s.midx as midx, t.seq as seq ";
            sSql += " FROM (((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " INNER JOIN product_m as p on p.code = t.pcode) ";
            if (_iOcode == -1)
            {
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + m_dtEndDate.ToString("yyyy-MM-dd") + "#";
                sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
                sSql += " AND s.ocode = " + _iOcode;
            }
            sSql += " AND t.qty < 0 ";
            sSql += " AND t.pcode in (" + m_sPcode + ")";
            sSql += " AND d.slip_type <> 11";

            sSql += " ) as m";

            if (_iOcode == -1)
            {
                sSql += " inner join product_d as pd on (m.pcode = pd.pcode and pd.ocode = " + GVar.LoginUser.OfficeCode + ")";
            }
            else
            {
                sSql += " inner join product_d as pd on (m.pcode = pd.pcode and pd.ocode = " + _iOcode + ")";
            }

            // This order decides which layer FIFO consumes first: the older date, then the lower
            // part, midx and seq.
            sSql += " order by m.pcode, m.scode, m.dealdate, m.part, m.midx, m.seq";

            try
            {
                dt = m_db.GetDataTable(sSql, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);

                return null;
            }

            // Unlike the outbound queries, an empty result comes back as an empty table, not null.
            return dt;
        }
        /// <summary>
        /// 이전 출고
        /// </summary>
        /// <returns></returns>
        private DataTable GetOutBeforeDataTable(string _sDataFrom, string _sDataTo, string _sLastMon = "0", int _iOcode = -1)
        {
            // Sums outbound quantities per part, product and store over a window, all as positive
            // numbers, for consuming layers before the period starts. It returns null on failure
            // or when nothing is found.
            DataTable dt = null;

            string sAddVatSQL = string.Empty, sSql = string.Empty, sSql_Union = string.Empty;
            sAddVatSQL = string.Empty;
            sSql = string.Empty;
            // Part 0: negative begin stock of month _sLastMon, negated, so a begin balance of -3
            // counts as 3 already issued.
            sSql = " select 0 as part, pcode, scode, ";
            // A null sum is read as 0 in this and each later part.
            sSql += " IIF(ISNULL(sum(qty)), 0, sum(qty))  * -1 as sumqnt";
            sSql += " from stock_begin ";
            sSql += " where ";
            sSql += " yyyymm = " + _sLastMon;
            if (_iOcode == -1)
            {
                sSql += " and ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " and ocode = " + _iOcode;
            }
            sSql += " and qty < 0 ";
            sSql += " AND pcode in (" + m_sPcode + ")";
            sSql += " group by pcode, scode ";

            sSql += " UNION ALL";
            sSql += " select";
            // Part 1: positive sale lines only; customer returns are inbound layers in
            // GetInDataTable.
            sSql += " 1 as part, d.pcode, d.scode, ";
            sSql += " IIF(ISNULL(sum(d.qty)), 0, sum(d.qty)) as sumqnt";
            sSql += " from (((sale_m as s";
            sSql += " inner join sale_d as d on s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " where";
            sSql += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " and d.qty > 0";
            if (_iOcode == -1)
            {
                sSql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " and s.ocode = " + _iOcode;
            }
            sSql += " AND d.pcode in (" + m_sPcode + ")";

            sSql += " and d.slip_type <> 11";

            sSql += " group by d.pcode, d.scode";

            sSql += " UNION ALL";
            // Part 2: moves leaving the office, grouped by source store.
            sSql += " SELECT 2 AS part, s.pcode, s.scode_o as scode, ";
            sSql += " IIF(ISNULL(sum(s.qty)), 0, sum(s.qty)) as sumqnt ";
            sSql += " from stock_move AS s ";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql += " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND s.qty <> 0 ";
            if (_iOcode == -1)
            {
                sSql += " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " AND s.ocode_o = " + _iOcode;
            }
            sSql += " AND s.pcode in (" + m_sPcode + ")";
            sSql += " GROUP BY s.pcode, s.scode_o";

            sSql += " UNION ALL";
            // Part 3: losses from negative stock edits, negated.
            sSql += " SELECT 3 AS part, s.pcode, s.scode as scode, ";
            sSql += " IIF(ISNULL(sum(s.qty * -1)), 0, sum(s.qty * -1)) as sumqnt";
            sSql += " FROM stock_edit AS s";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql += " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND s.qty < 0 ";
            if (_iOcode == -1)
            {
                sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " AND s.ocode = " + _iOcode;
            }
            sSql += " AND s.pcode in (" + m_sPcode + ")";
            sSql += " GROUP BY s.pcode, s.scode";

            sSql += " UNION ALL";
            // Part 5: purchase returns, negated.
            sSql += " SELECT 5 AS part, d.pcode, d.scode, ";
            sSql += " IIF(ISNULL(SUM(d.qty) * -1), 0, SUM(d.qty) * -1) AS sumqnt ";
            sSql += " FROM ((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.set_yn = 0)) ";
            sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND d.qty < 0 ";
            if (_iOcode == -1)
            {
                sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " AND s.ocode = " + _iOcode;
            }
            sSql += " AND d.pcode in (" + m_sPcode + ")";
            sSql += " GROUP BY d.pcode, d.scode";

            sSql += " UNION ALL";
            sSql += " SELECT ";
            // Set components are summed per component and store, without the product_m and
            // product_d joins the other sale parts use.
            sSql += " 1 as part,  t.pcode as pcode, d.scode, ";
            sSql += " IIF(ISNULL(sum(t.qty)), 0, sum(t.qty)) AS sumqnt ";
            sSql += " FROM ((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " where";
            sSql += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " and t.qty > 0";
            if (_iOcode == -1)
            {
                sSql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            }
            else
            {
                sSql += " and s.ocode = " + _iOcode;
            }
            sSql += " AND t.pcode in (" + m_sPcode + ")";
            sSql += " AND d.slip_type <> 11";

            sSql += " group by t.pcode, d.scode";

            // Sorted by product, then by the third column (scode), then by part.
            sSql += " order by pcode, 3, 1";

            try
            {
                dt = m_db.GetDataTable(sSql, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);

                return null;
            }

            if (dt.Rows.Count == 0)
            {
                return null;
            }

            return dt;
        }


        /// <summary>
        /// 출고 날짜별 이동평균
        /// </summary>
        /// <returns></returns>
        private DataTable GetOutDataTable_Day(string _sDataFrom, string _sDataTo)
        {
            // Returns the same rows as GetOutDataTable, but for a window the caller gives;
            // ProdCalc_MoveAvg uses it for the individual pre-period transactions.
            DataTable dt = null;
            string sAddVatSQL = string.Empty, sSql = string.Empty, sSql_Union = string.Empty;
            sAddVatSQL = string.Empty;
            sSql = " SELECT";
            sSql += " 1 as maintype, d.pcode, d.scode, d.qty, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((sale_m as s ";
            sSql += " INNER JOIN sale_d as d on s.midx = d.midx) ";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";

            sSql += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND d.qty <> 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode in (" + m_sPcode + ")";

            sSql += " AND d.slip_type <> 11";

            sSql += " UNION ALL";
            sSql += " SELECT 2 AS maintype, s.pcode, s.scode_o as scode, s.qty as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sSql += " FROM stock_move AS s";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE";
            sSql += " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND s.qty <> 0 ";
            sSql += " AND s.ocode_o = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode in (" + m_sPcode + ")";

            sSql += " UNION ALL";
            sSql += " SELECT 3 AS maintype, s.pcode, s.scode as scode, s.qty * -1  as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sSql += " FROM stock_edit AS s ";
            sSql += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sSql += " WHERE ";
            sSql += " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND s.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND s.pcode in (" + m_sPcode + ")";

            // 입고 반품
            sSql += " UNION ALL";
            sSql += " SELECT 5 AS maintype, d.pcode, d.scode, d.qty * -1 as qnt, s.midx, s.dealdate, p.buyprice AS bprice, d.seq, s.ccode, d.pcode as setcode";
            sSql += " FROM (((buy_m AS s";
            sSql += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sSql += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sSql += " INNER JOIN product_d AS p ON (m.code = p.pcode AND p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " AND d.qty < 0 ";
            sSql += " AND s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " AND d.pcode in (" + m_sPcode + ")";

            sSql += " UNION ALL";
            sSql += " SELECT ";
            sSql += " 1 as maintype,  t.pcode as pcode, d.scode, t.qty as qnt, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode ";
            sSql += " FROM ((((sale_m AS s ";
            sSql += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sSql += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sSql += " INNER JOIN product_m as m on m.code = t.pcode) ";
            sSql += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + GVar.LoginUser.OfficeCode + "))";
            sSql += " WHERE ";
            sSql += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sSql += " and t.qty <> 0  ";
            sSql += " and s.ocode = " + GVar.LoginUser.OfficeCode;
            sSql += " and d.slip_type <> 11";
            sSql += " AND t.pcode in (" + m_sPcode + ")";

            // Same ordering as GetOutDataTable: product, store, date, type, midx and seq.
            sSql += " order by pcode, scode, dealdate, 1, midx, seq";

            try
            {
                dt = m_db.GetDataTable(sSql, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);

                return null;
            }
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }
        /// <summary>
        /// 반품 데이터 참조 검색
        /// </summary>
        /// <returns></returns>
        private DataTable GetReturnDataTable(int _scode, int _pcode, int _ccode, string _dealdate, int _midx, int _seq)
        {
            // Finds the sale line or lines a return refers to. It uses the recorded origin line
            // when the return carries one, and otherwise earlier positive sales of the same
            // product, store and customer, newest slip first with its highest seq. It returns null
            // when the lookup fails or finds nothing.
            DataTable dt = null;
            DataTable dtReturnTime;

            string sSql = string.Empty;

            sSql = string.Empty;

            // 출고로 나가는 반품상황과 재계산 상황 체크
            // 재계산 상황시 원가일 가져옴
            sSql = "";
            // A zero in origin_midx or origin_seq means the return has no link, so such a line is
            // not selected.
            sSql = " select a.origin_midx, a.origin_seq from sale_d as a ";
            sSql += " where  ";
            sSql += " a.midx = " + _midx;
            sSql += " and a.seq = " + _seq;
            sSql += " and a.origin_midx <> 0 ";
            sSql += " and a.origin_seq <> 0 ";

            dtReturnTime = m_db.GetDataTable(sSql, true, false);
            if (dtReturnTime != null)
            {
                // Exactly one linked row: look up that original line directly.
                if (dtReturnTime.Rows.Count == 1)
                {
                    // 원가 계산
                    sSql = "";
                    sSql = " select s.midx, d.seq as seq from sale_m as s";
                    sSql += " inner join sale_d as d on s.midx = d.midx";
                    sSql += " where";
                    sSql += " s.midx = " + dtReturnTime.Rows[0]["origin_midx"].ToString();
                    sSql += " and d.seq = " + dtReturnTime.Rows[0]["origin_seq"].ToString();
                    sSql += " order by s.midx desc";
                }
                else
                {
                    // 원가 계산
                    sSql = "";
                    // No link: fall back to the customer's sales of this product and store dated
                    // strictly before the return.
                    sSql = " select s.midx, max(d.seq) as seq from sale_m as s";
                    sSql += " inner join sale_d as d on s.midx = d.midx";
                    sSql += " where";
                    sSql += " s.ocode = " + GVar.LoginUser.OfficeCode;
                    sSql += " and d.scode = " + _scode;
                    sSql += " and d.pcode = " + _pcode;
                    sSql += " and s.ccode = " + _ccode;
                    sSql += " and s.dealdate < #" + _dealdate + "#";
                    sSql += " and d.qty > 0";
                    sSql += " group by s.midx";
                    sSql += " order by s.midx desc";
                }
            }
            else
            {
                // 원가 계산
                sSql = "";
                // Same fallback when the link query returns no table.
                sSql = " select s.midx, max(d.seq) as seq from sale_m as s";
                sSql += " inner join sale_d as d on s.midx = d.midx";
                sSql += " where";
                sSql += " s.ocode = " + GVar.LoginUser.OfficeCode;
                sSql += " and d.scode = " + _scode;
                sSql += " and d.pcode = " + _pcode;
                sSql += " and s.ccode = " + _ccode;
                sSql += " and s.dealdate < #" + _dealdate + "#";
                sSql += " and d.qty > 0";
                sSql += " group by s.midx";
                sSql += " order by s.midx desc";
            }


            try
            {
                dt = m_db.GetDataTable(sSql, true, false);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true);
                return null;
            }

            // An empty result becomes null, so ProdCalc_FiFo then costs the return at the buy
            // price.
            if (dt.Rows.Count == 0)
            {
                return null;
            }

            return dt;

        }
        /// <summary>
        /// 이전 이동평균 계산
        /// </summary>
        /// <param name="_pcode"></param>
        /// <param name="_scode"></param>
        /// <param name="_datadate"></param>
        /// <returns></returns>
        private double GetBeforeMovePrice(int _pcode, int _scode, string _datadate, double _qty)
        {
            // Returns the cost of issuing _qty units of a product from a store on _datadate under
            // the moving average, and records the issue in m_dTMoveTable_Back. Receipts up to that
            // date not yet averaged (calctype 0, part 5 returns excluded) are folded in first.
            // Each call continues from the ledger state the previous call left.
            string sFindStr = String.Empty;

            double dwQty = 0; // 계산 QTY
            double dwQty_Befor = 0;
            double dwCalcQty = 0;
            double dwAvgPrice_ = 0;
            double dwAvgPrice = 0;
            double dwJeGoPrice_ = 0;
            double dwJeGoPrice = 0;
            double dwJeGoEndPrice = 0;
            double dwAvgEndPrice = 0;
            double dwRetPrice = 0;

            // 입고량과 계산
            sFindStr = string.Empty;
            sFindStr = " qty > 0";
            sFindStr = sFindStr + " and pcode = " + _pcode.ToString();
            sFindStr = sFindStr + " and scode = " + _scode.ToString();
            sFindStr = sFindStr + " and dealdate <= '" + _datadate + "'";
            sFindStr += " and calctype = 0";
            sFindStr += " and part <> 5"; // 판매반품
            // Sorted by date and then part, so receipts on one day are averaged in as begin stock,
            // purchases, moves and edits.
            DataRow[] _InRows = m_dTInTable_Back.Select(sFindStr, "pcode, scode, dealdate, part");

            // No new receipts: the issue is taken from the newest ledger row of this product and
            // store.
            if (_InRows.Length == 0)
            {
                //재고 없을경우
                if (m_dTMoveTable_Back.Rows.Count == 0)
                {
                    return dwRetPrice;
                }
                else
                {
                    sFindStr = string.Empty;
                    sFindStr = " pcode = " + _pcode.ToString();
                    sFindStr = sFindStr + " and scode = " + _scode.ToString();
                    sFindStr = sFindStr + " and dealdate <= '" + _datadate + "'";
                    DataRow[] _PreRows = m_dTMoveTable_Back.Select(sFindStr, "seq desc");

                    if (_PreRows.Length == 0)
                    {
                        return dwRetPrice;
                    }
                    else
                    {
                        dwQty_Befor = (double)_PreRows[0]["qty"];
                        // Nothing on hand gives cost 0 and no ledger row.
                        if (dwQty_Befor <= 0)
                        {
                            return 0;
                        }
                        dwAvgPrice_ = (double)_PreRows[0]["avgprice"];
                        dwJeGoPrice_ = (double)_PreRows[0]["jegoprice"];
                        dwCalcQty = _qty;
                        dwJeGoPrice = (double)_PreRows[0]["avgprice"];
                        dwAvgPrice = (dwCalcQty * dwJeGoPrice);
                        // Only stock on hand is costed: with 3 on hand at 100 and 5 issued the
                        // cost is 300, but the new ledger row still subtracts all 5 and ends at
                        // -2.
                        if (dwQty_Befor >= dwCalcQty)
                        {
                            dwRetPrice += (dwJeGoPrice * dwCalcQty);
                        }
                        else if (dwQty_Befor < dwCalcQty)
                        {
                            dwRetPrice += (dwJeGoPrice * dwQty_Befor);
                        }

                        dwQty = dwQty_Befor - dwCalcQty;
                        dwJeGoEndPrice = dwJeGoPrice_ - dwAvgPrice;
                        // The average is rounded to 2 places, and a quantity of exactly 0 gives an
                        // average of 0.
                        if (dwQty != 0)
                            dwAvgEndPrice = Math.Round(dwJeGoEndPrice / dwQty, 2);
                        else
                            dwAvgEndPrice = 0;

                        DataRow _Row;

                        _Row = m_dTMoveTable_Back.NewRow();
                        m_iMoveSeq++;
                        _Row["seq"] = m_iMoveSeq;
                        _Row["dealdate"] = _datadate;
                        _Row["pcode"] = _pcode;
                        _Row["scode"] = _scode;
                        _Row["qty"] = dwQty;
                        _Row["jegoprice"] = dwJeGoEndPrice;
                        _Row["avgprice"] = dwAvgEndPrice;


                        m_dTMoveTable_Back.Rows.Add(_Row);
                    }
                }
            }

            // 계산
            for (int i = 0; i < _InRows.Length; i++)
            {
                // Receipts are averaged in one at a time, and the requested issue is applied after
                // the last one.
                if ((int)_InRows[i]["calctype"] == 0)
                {
                    // An empty ledger is opened by this receipt at its own price; 10 at 100 gives
                    // a value of 1000 and an average of 100.
                    if (m_dTMoveTable_Back.Rows.Count == 0)
                    {
                        DataRow _Row;

                        _Row = m_dTMoveTable_Back.NewRow();
                        m_iMoveSeq++;
                        _Row["seq"] = m_iMoveSeq;
                        _Row["dealdate"] = _InRows[i]["dealdate"].ToString();
                        _Row["pcode"] = (int)_InRows[i]["pcode"];
                        _Row["scode"] = (int)_InRows[i]["scode"];
                        _Row["qty"] = (double)_InRows[i]["qty"];
                        _Row["jegoprice"] = ((double)_InRows[i]["price"] * (double)_InRows[i]["qty"]);
                        _Row["avgprice"] = (double)_InRows[i]["price"];


                        m_dTMoveTable_Back.Rows.Add(_Row);

                        _InRows[i]["calctype"] = 1;
                        m_dTInTable_Back.AcceptChanges();

                        // With a single receipt the issue is applied at once at that average; with
                        // more, the later receipts blend in first and the last one triggers the
                        // issue.
                        if (_InRows.Length == 1)
                        {
                            sFindStr = string.Empty;
                            sFindStr = " pcode = " + _pcode.ToString();
                            sFindStr = sFindStr + " and scode = " + _scode.ToString();
                            sFindStr = sFindStr + " and dealdate <= '" + _datadate + "'";
                            DataRow[] _PreRows = m_dTMoveTable_Back.Select(sFindStr, "seq desc");

                            dwQty_Befor = (double)_PreRows[0]["qty"];
                            dwAvgPrice_ = (double)_PreRows[0]["avgprice"];
                            dwJeGoPrice_ = (double)_PreRows[0]["jegoprice"];
                            dwCalcQty = _qty;
                            dwJeGoPrice = (double)_PreRows[0]["avgprice"];
                            dwAvgPrice = (dwCalcQty * dwJeGoPrice);

                            dwRetPrice += dwAvgPrice;
                            dwQty = dwQty_Befor - dwCalcQty;
                            dwJeGoEndPrice = dwJeGoPrice_ - dwAvgPrice;
                            if (dwQty != 0)
                                dwAvgEndPrice = Math.Round(dwJeGoEndPrice / dwQty, 2);
                            else
                                dwAvgEndPrice = 0;

                            _Row = m_dTMoveTable_Back.NewRow();
                            m_iMoveSeq++;
                            _Row["seq"] = m_iMoveSeq;
                            _Row["dealdate"] = _datadate;
                            _Row["pcode"] = _pcode;
                            _Row["scode"] = _scode;
                            _Row["qty"] = dwQty;
                            _Row["jegoprice"] = dwJeGoEndPrice;
                            _Row["avgprice"] = dwAvgEndPrice;


                            m_dTMoveTable_Back.Rows.Add(_Row);
                        }

                    }
                    else
                    {
                        sFindStr = string.Empty;
                        sFindStr = " pcode = " + _pcode.ToString();
                        sFindStr = sFindStr + " and scode = " + _scode.ToString();
                        sFindStr = sFindStr + " and dealdate <= '" + _datadate + "'";
                        DataRow[] _MoveRows = m_dTMoveTable_Back.Select(sFindStr, "seq desc");
                        // The ledger has rows, but none yet for this product and store on or
                        // before the date, so this receipt opens it as above.
                        if (_MoveRows.Length == 0)
                        {
                            DataRow _Row;

                            _Row = m_dTMoveTable_Back.NewRow();
                            m_iMoveSeq++;
                            _Row["seq"] = m_iMoveSeq;
                            _Row["dealdate"] = _InRows[i]["dealdate"].ToString();
                            _Row["pcode"] = (int)_InRows[i]["pcode"];
                            _Row["scode"] = (int)_InRows[i]["scode"];
                            _Row["qty"] = (double)_InRows[i]["qty"];
                            _Row["jegoprice"] = ((double)_InRows[i]["price"] * (double)_InRows[i]["qty"]);
                            _Row["avgprice"] = (double)_InRows[i]["price"];


                            m_dTMoveTable_Back.Rows.Add(_Row);

                            _InRows[i]["calctype"] = 1;
                            m_dTInTable_Back.AcceptChanges();

                            if (_InRows.Length == 1)
                            {
                                sFindStr = string.Empty;
                                sFindStr = " pcode = " + _pcode.ToString();
                                sFindStr = sFindStr + " and scode = " + _scode.ToString();
                                sFindStr = sFindStr + " and dealdate <= '" + _datadate + "'";
                                DataRow[] _PreRows = m_dTMoveTable_Back.Select(sFindStr, "seq desc");

                                dwQty_Befor = (double)_PreRows[0]["qty"];
                                dwAvgPrice_ = (double)_PreRows[0]["avgprice"];
                                dwJeGoPrice_ = (double)_PreRows[0]["jegoprice"];
                                dwCalcQty = _qty;
                                dwJeGoPrice = (double)_PreRows[0]["avgprice"];
                                dwAvgPrice = (dwCalcQty * dwJeGoPrice);

                                dwRetPrice += dwAvgPrice;
                                dwQty = dwQty_Befor - dwCalcQty;
                                dwJeGoEndPrice = dwJeGoPrice_ - dwAvgPrice;
                                if (dwQty != 0)
                                    dwAvgEndPrice = Math.Round(dwJeGoEndPrice / dwQty, 2);
                                else
                                    dwAvgEndPrice = 0;

                                _Row = m_dTMoveTable_Back.NewRow();
                                m_iMoveSeq++;
                                _Row["seq"] = m_iMoveSeq;
                                _Row["dealdate"] = _datadate;
                                _Row["pcode"] = _pcode;
                                _Row["scode"] = _scode;
                                _Row["qty"] = dwQty;
                                _Row["jegoprice"] = dwJeGoEndPrice;
                                _Row["avgprice"] = dwAvgEndPrice;


                                m_dTMoveTable_Back.Rows.Add(_Row);
                            }
                        }
                        else
                        {
                            // The receipt blends into the newest ledger row: 10 on hand worth 1000
                            // plus 5 received at 130 gives 15 worth 1650, an average of 110.
                            dwQty_Befor = (double)_MoveRows[0]["qty"];
                            dwAvgPrice_ = (double)_MoveRows[0]["avgprice"];
                            dwJeGoPrice_ = (double)_MoveRows[0]["jegoprice"];
                            dwQty = (double)_InRows[i]["qty"];
                            dwJeGoPrice = (double)_InRows[i]["price"];
                            dwAvgPrice = (dwQty * dwJeGoPrice);

                            dwQty = dwQty_Befor + dwQty;
                            dwJeGoEndPrice = dwJeGoPrice_ + dwAvgPrice;
                            if (dwQty != 0)
                                dwAvgEndPrice = Math.Round(dwJeGoEndPrice / dwQty, 2);
                            else
                                dwAvgEndPrice = 0;

                            DataRow _Row;

                            _Row = m_dTMoveTable_Back.NewRow();
                            m_iMoveSeq++;
                            _Row["seq"] = m_iMoveSeq;
                            _Row["dealdate"] = _InRows[i]["dealdate"].ToString();
                            _Row["pcode"] = (int)_InRows[i]["pcode"];
                            _Row["scode"] = (int)_InRows[i]["scode"];
                            _Row["qty"] = dwQty;
                            _Row["jegoprice"] = dwJeGoEndPrice;
                            _Row["avgprice"] = dwAvgEndPrice;


                            m_dTMoveTable_Back.Rows.Add(_Row);

                            _InRows[i]["calctype"] = 1;
                            m_dTInTable_Back.AcceptChanges();

                            dwQty_Befor = dwQty;
                            dwAvgPrice_ = dwAvgEndPrice;
                            dwJeGoPrice_ = dwJeGoEndPrice;

                            // After the last receipt, _qty is issued at the new average: 3 units
                            // cost 330, leaving 12 worth 1320 at 110.
                            if ((_InRows.Length - 1) == i)
                            {
                                dwCalcQty = _qty;
                                dwJeGoPrice = dwAvgPrice_;
                                dwAvgPrice = (dwCalcQty * dwJeGoPrice);

                                dwRetPrice += dwAvgPrice ;
                                dwQty = dwQty_Befor - dwCalcQty;
                                dwJeGoEndPrice = dwJeGoPrice_ - dwAvgPrice;
                                if (dwQty != 0)
                                    dwAvgEndPrice = Math.Round(dwJeGoEndPrice / dwQty, 2);
                                else
                                    dwAvgEndPrice = 0;

                                _Row = m_dTMoveTable_Back.NewRow();
                                m_iMoveSeq++;
                                _Row["seq"] = m_iMoveSeq;
                                _Row["dealdate"] = _datadate;
                                _Row["pcode"] = _pcode;
                                _Row["scode"] = _scode;
                                _Row["qty"] = dwQty;
                                _Row["jegoprice"] = dwJeGoEndPrice;
                                _Row["avgprice"] = dwAvgEndPrice;

                                m_dTMoveTable_Back.Rows.Add(_Row);
                            }
                        }
                    }
                }
            }

            // This is 0 when nothing was on hand or the product and store have no receipt history.
            return dwRetPrice;
        }
        /// <summary>
        /// 이동평균 컬럼 설정
        /// </summary>
        private void SetMovePriceColumns()
        {
            // Creates an empty ledger in place of any previous one and adds calctype, defaulting
            // to 0, to each backup table that exists. Adding the column twice to the same table
            // throws DuplicateNameException, so this runs once for each fresh set of backups.
            m_dTMoveTable_Back = new DataTable();
            m_dTMoveTable_Back.Columns.Add("seq", typeof(int));
            m_dTMoveTable_Back.Columns.Add("dealdate", typeof(string));
            m_dTMoveTable_Back.Columns.Add("pcode", typeof(int));
            m_dTMoveTable_Back.Columns.Add("scode", typeof(int));
            m_dTMoveTable_Back.Columns.Add("qty", typeof(double));
            m_dTMoveTable_Back.Columns.Add("jegoprice", typeof(double));
            m_dTMoveTable_Back.Columns.Add("avgprice", typeof(double));

            // Existing rows take the default 0, which GetBeforeMovePrice's cast to int and its
            // calctype = 0 filter depend on.
            if (m_dTOutTable_Back != null)
            {
                DataColumn calctype = new DataColumn("calctype", typeof(int)); calctype.DefaultValue = 0;
                m_dTOutTable_Back.Columns.Add(calctype);
            }
            if (m_dTInTable_Back != null)
            {
                DataColumn calctype = new DataColumn("calctype", typeof(int)); calctype.DefaultValue = 0;
                m_dTInTable_Back.Columns.Add(calctype);
            }
            if (m_dTOutBeforeTable_Back != null)
            {
                DataColumn calctype = new DataColumn("calctype", typeof(int)); calctype.DefaultValue = 0;
                m_dTOutBeforeTable_Back.Columns.Add(calctype);
            }
        }
        #endregion

        #region 기초재고 설정
        private bool Transfer_Misu_Mast()
        {
            string sSql = string.Empty;

            DataTable _dt = null;

            // Reads each customer's balances before the start date and inserts them as base
            // balances tagged with m_sTemp; m_sPcode is passed to the lookup as its last argument.
            // The method returns true whatever the inserts do.
            _dt = CustomersTable.GetCustAllPrev(m_db, m_dtStartDate.ToString("yyyy-MM-dd"), m_sPcode).Copy();

            for (int i = 0; i < _dt.Rows.Count; i++)
            {
                DataRow _Row = _dt.Rows[i];

                // Each value is converted through its string form with double.Parse, which uses
                // the current culture.
                CustomersTable.InsertBaseBaln(m_db, _Row["ccode"].ToString(),
                                                    double.Parse(_Row["arrear"].ToString()),
                                                    double.Parse(_Row["recvbl"].ToString()),
                                                    double.Parse(_Row["pt"].ToString()), 
                                                    m_sTemp);
            }

            return true;
        }

        private bool Transfer_Stock_Mast()
        {
            string sSql = string.Empty;
            DataTable dtOffice = null;



            DateTime _BeforeDay = m_dtStartDate.AddDays(-1);
            string sEndDate = _BeforeDay.Date.ToString("yyyy-MM-dd");

            // Zero grid as a cross join of every office, every listed non-set product except code
            // 1 and every storehouse, with qty, price, midx and seq at 0; the group by removes
            // duplicate combinations.
            sSql = " select a.code as ocode, b.code as pcode, c.code as scode, 0.0 as qty, 0.0 as price, 0 as midx, 0 as seq ";
            sSql += " from offices as a, product_m as b, storehouses as c ";
            sSql += " where";
            sSql += " b.code in (" + m_sPcode + ")";
            sSql += " and b.code <> 1";
            sSql += " and b.set_yn = 0";
            sSql += " group by a.code, b.code, c.code ";
            sSql += " order by a.code, b.code, c.code ";

            m_dTStock = m_db.GetDataTable(sSql, true, false);
            // The temp copy starts with the same zero rows, so TempTableCreate finds an existing
            // row for every grid combination.
            m_dTStock_Temp = m_dTStock.Copy();


            sSql = " select code from offices group by code";
            dtOffice = m_db.GetDataTable(sSql, true, false);
            // Every office is processed against the same two tables, and the result of
            // Transfer_Stock_Det is not checked.
            for (int i = 0; i < dtOffice.Rows.Count; i++)
            {
                DataRow _Row = dtOffice.Rows[i];

                Transfer_Stock_Det(int.Parse(_Row["code"].ToString()));
            }

            if (m_dTStock.Rows.Count > 0)
            {
                // Every row, including combinations still at 0, becomes a stock_begin row with
                // yyyymm from m_sTemp and the current user as creator and updater.
                for (int i = 0; i < m_dTStock.Rows.Count; i++)
                {
                    DataRow row = m_dTStock.Rows[i];

                    sSql = "";
                    sSql = "INSERT INTO stock_begin (yyyymm, pcode, ocode, scode, qty, price,";
                    sSql += "data_created, data_creator,data_updater) VALUES (";
                    sSql += " '" + m_sTemp + "'";
                    sSql += ", " + int.Parse(row["pcode"].ToString());
                    sSql += ", " + int.Parse(row["ocode"].ToString());
                    sSql += ", " + int.Parse(row["scode"].ToString());
                    sSql += ", " + double.Parse(row["qty"].ToString());
                    sSql += ", " + double.Parse(row["price"].ToString());
                    sSql += ", NOW()";
                    sSql += ", " + GVar.LoginUser.UserCode;
                    sSql += ", " + GVar.LoginUser.UserCode;
                    sSql += " )";

                    m_db.ExecuteNonQuery(sSql);
                }
            }


            return true;

        }
        private bool Transfer_Stock_Det( int _iOcode)
        {
            string sSql = string.Empty, sAddVatSQL = string.Empty, sLastDay = string.Empty, sLastMon = string.Empty;
            string sDealDate = string.Empty;
            string sFindStr = string.Empty;
            double dwBillBal, dwCalcQty;

            // Consumes one office's pre-period outflows against its layers up to the day before
            // the start date. It then records what remains: unmet outflow goes through
            // TempTableCreate and leftover layers through ReturnTableCreate.
            int _ocode = _iOcode;

            m_dtStartDate.ToString("yyyy-MM-dd");

            DateTime _BeforeDay = m_dtStartDate.AddDays(-1);
            string sEndDate = _BeforeDay.Date.ToString("yyyy-MM-dd");

            DataTable dtInTable = null;
            DataTable dtOutBefore = null;

            sAddVatSQL = string.Empty;
            sAddVatSQL = " and s.ocode = " + _ocode;
            sAddVatSQL += " and d.pcode <> 1";


            sLastMon = DbObject.Options.GetLastBeginMonth(m_db, m_dtStartDate);
            sLastDay = string.Empty;
            if (sLastMon != "0000-00")
            {
                sLastDay = sLastMon.Replace("-", "");
                sDealDate = sLastMon + "-01";
            }
            else
            {
                sLastDay = "0";
                sDealDate = "0000-00-00";
            }

            // With an explicit office, layers and outflows both stop at sEndDate, the day before
            // the start date.
            dtInTable = GetInDataTable(sDealDate, sEndDate, sLastDay, _ocode);
            // If the layer query fails, this office adds nothing to the begin stock.
            if (dtInTable == null)
            {
                return false;
            }


            dtOutBefore = GetOutBeforeDataTable(sDealDate, sEndDate, sLastDay, _ocode);

            if (dtOutBefore != null)
            {
                for (int i = 0; i < dtOutBefore.Rows.Count; i++)
                {
                    DataRow row = dtOutBefore.Rows[i];

                    dwBillBal = (double)row["sumqnt"];

                    sFindStr = string.Empty;
                    sFindStr = "pcode = " + row["pcode"].ToString();
                    sFindStr = sFindStr + " and scode = " + row["scode"].ToString();
                    sFindStr += " and qty > 0";

                    DataRow[] _Rows;

                    _Rows = dtInTable.Select(sFindStr, "pcode, scode, dealdate, part, midx, seq");
                    if (_Rows.Length > 0)
                    {
                        dwCalcQty = 0;
                        for (int r = 0; r < _Rows.Length; r++)
                        {
                            dwCalcQty = (double)_Rows[r]["qty"];
                            if (dwBillBal <= dwCalcQty)
                            {
                                dwCalcQty = dwBillBal;
                            }
                            _Rows[r]["qty"] = (double)_Rows[r]["qty"] - dwCalcQty;
                            dwBillBal = dwBillBal - dwCalcQty;
                            if (dwBillBal == 0)
                            {
                                break;
                            }
                        }
                    }
                    // Outflow that no layer could cover is kept as a shortage; 10 issued against 4
                    // in stock records 6.
                    if (dwBillBal > 0)
                    {
                        TempTableCreate(_ocode,
                            row["pcode"].ToString(),
                            row["scode"].ToString(),
                            dwBillBal);
                    }

                }
            }

            dtInTable.AcceptChanges();

            // Must follow the consumption, because only quantities still non-zero are merged.
            ReturnTableCreate(dtInTable, _iOcode);

            return true;
        }

        /// <summary>
        /// Records a shortage of _Qty for an office, product and store as a negative quantity in
        /// m_dTStock_Temp, subtracting it from every matching row or adding a new row at price 0; a
        /// grid row at 0 and a shortage of 6 becomes -6.
        /// </summary>
        private void TempTableCreate(int _iOcode, string _sPcode, string _sScode, double _Qty)
        {
            bool bnew = false;

            string sFindStr = string.Empty;

            if (m_dTStock_Temp.Rows.Count == 0)
            {
                bnew = true;
            }
            else
            {
                sFindStr = string.Empty;
                sFindStr = "pcode = " + _sPcode;
                sFindStr = sFindStr + " and scode = " + _sScode;
                sFindStr = sFindStr + " and ocode = " + _iOcode;

                DataRow[] _Rows = m_dTStock_Temp.Select(sFindStr);
                if (_Rows.Length > 0)
                {
                    bnew = false;
                    for (int r = 0; r < _Rows.Length; r++)
                    {
                        // Each matching row is reduced by the same amount.
                        _Rows[r]["qty"] = double.Parse(_Rows[r]["qty"].ToString()) + (_Qty * -1);
                        _Rows[r].AcceptChanges();
                    }
                }
                else
                {
                    bnew = true;
                }
            }

            if (bnew)
            {
                DataRow _Row = m_dTStock_Temp.NewRow();
                _Row["pcode"] = _sPcode;
                _Row["ocode"] = _iOcode;
                _Row["scode"] = _sScode;
                _Row["qty"] = (_Qty * -1);
                _Row["price"] = 0;
                m_dTStock_Temp.Rows.Add(_Row);
            }
        }

        /// <summary>
        /// Merges one office's remaining layers and shortages into m_dTStock, matching on product,
        /// store, office and exact price.
        /// </summary>
        private void ReturnTableCreate(DataTable _dtInTable, int _iOcode)
        {
            string sFindStr = string.Empty;

            DataRow _Row;

            sFindStr = string.Empty;
            sFindStr = "qty <> 0";

            // Layers with any non-zero quantity left are taken in slip order. A layer of 3 at 100
            // joins an existing row at 100 or starts a new row that carries the layer's midx and
            // seq, so layers at different prices stay separate rows.
            DataRow[] _Rows = _dtInTable.Select(sFindStr, " midx, seq ");
            if (_Rows.Length > 0)
            {
                for (int i = 0; i < _Rows.Length; i++)
                {
                    sFindStr = string.Empty;
                    sFindStr = "pcode = " + _Rows[i]["pcode"].ToString();
                    sFindStr = sFindStr + " and scode = " + _Rows[i]["scode"];
                    sFindStr = sFindStr + " and ocode = " + _iOcode;
                    sFindStr = sFindStr + " and price = " + double.Parse(_Rows[i]["price"].ToString());

                    DataRow[] _Check = m_dTStock.Select(sFindStr);
                    if (_Check.Length > 0)
                    {
                        _Check[0]["qty"] = double.Parse(_Check[0]["qty"].ToString()) + double.Parse(_Rows[i]["qty"].ToString());
                        _Check[0].AcceptChanges();
                    }
                    else
                    {
                        _Row = m_dTStock.NewRow();
                        _Row["pcode"] = _Rows[i]["pcode"];
                        _Row["ocode"] = _iOcode;
                        _Row["scode"] = _Rows[i]["scode"];
                        _Row["qty"] = _Rows[i]["qty"];
                        _Row["price"] = _Rows[i]["price"];
                        _Row["midx"] = _Rows[i]["midx"];
                        _Row["seq"] = _Rows[i]["seq"];
                        m_dTStock.Rows.Add(_Row);
                    }
                }
            }



            // Each row in m_dTStock_Temp that belongs to the current office is folded into that
            // office's rows by product, store and price.
            if (m_dTStock_Temp.Rows.Count > 0)
            {
                for (int i = 0; i < m_dTStock_Temp.Rows.Count; i++)
                {
                    DataRow row = m_dTStock_Temp.Rows[i];
                    // Rows of other offices are left for their own call.
                    if (row["ocode"].ToString() != _iOcode.ToString())
                    {
                        continue;
                    }

                    sFindStr = string.Empty;
                    sFindStr = "pcode = " + row["pcode"].ToString();
                    sFindStr = sFindStr + " and scode = " + row["scode"];
                    sFindStr = sFindStr + " and ocode = " + _iOcode;
                    // Temp rows are all at price 0, so a shortage of 6 turns the price-0 grid row
                    // of that product and store into -6.
                    sFindStr = sFindStr + " and price = " + double.Parse(row["price"].ToString());

                    DataRow[] _Check = m_dTStock.Select(sFindStr);
                    if (_Check.Length > 0)
                    {
                        _Check[0]["qty"] = double.Parse(_Check[0]["qty"].ToString()) + double.Parse(row["qty"].ToString());
                        _Check[0].AcceptChanges();
                    }
                    else
                    {
                        _Row = m_dTStock.NewRow();
                        _Row["pcode"] = row["pcode"];
                        _Row["ocode"] = _iOcode;
                        _Row["scode"] = row["scode"];
                        _Row["qty"] = row["qty"];
                        _Row["price"] = row["price"];
                        _Row["midx"] = row["midx"];
                        _Row["seq"] = row["seq"];
                        m_dTStock.Rows.Add(_Row);
                    }
                }
            }
            // Commits the merged values before Transfer_Stock_Mast inserts the rows.
            m_dTStock.AcceptChanges();
        }
        #endregion
    }
}
