/*
 * Works out first-in-first-out stock layers and outflow costs for one product at one office. It
 * reads purchases, sales, stock moves, stock edits and opening stock through GVar.Db, and the
 * per-day path writes costs back to the sale, move and edit tables. GetProdCalc_FiFo rebuilds the
 * layers left as of the day before the base date: it draws down the inflow rows from
 * GetInDataTable by the summed earlier outflows from GetOutBeforeDataTable, then merges what stays
 * by storehouse and price into the public m_ReturnTable, adding any shortfall through m_TempTable.
 * GetProdCalc_FiFo_Unit does the same drawdown, then prices each outflow of the base date itself
 * against the remaining layers, or from the original sale for returns. Both public entries first
 * clear the cost of sale lines with product code 1 dated before the day before the base date. The
 * static fields are shared between calls: GetInDataTable sets m_bSetYn and GetOutBeforeDataTable
 * reads it, so the inflow query has to run first.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using J3Main.DbObject;



namespace J3Main.BaseClasses
{
    public static class ModProdCalc
    {
        /// <summary>
        /// Result of GetProdCalc_FiFo, with columns ocode, pcode, scode, qty, price, midx and seq.
        /// It is reset to null on every entry and stays null when the hidden-cost update fails or
        /// the product code is not numeric.
        /// </summary>
        public static DataTable m_ReturnTable = null;
        /// <summary>
        /// Built with the same zero rows as m_ReturnTable. It collects each storehouse's shortfall
        /// as a negative quantity, which ReturnTableCreate then folds into the result.
        /// </summary>
        public static DataTable m_TempTable = null;
        /// <summary>
        /// Written by GetInDataTable from product_m.set_yn of the requested code.
        /// GetOutBeforeDataTable reads it later to decide whether to match the code itself or its
        /// children in product_set.
        /// </summary>
        static bool m_bSetYn;
        /// <summary>
        /// 0 means no stock_move row is excluded. GetProdCalc_FiFo_Unit does not assign it, so that
        /// path uses whatever value the last GetProdCalc_FiFo call stored.
        /// </summary>
        static int m_stockMoveNidx = 0;       // 이동입력(출고)는 가지고 오면 안됨.

        #region *** 출고계산 FiFo ***
        /// <summary>
        /// Returns the stock layers still on hand at the end of the day before _dtBasedate, one row
        /// per storehouse and price, for one office and one product code.
        /// </summary>
        public static DataTable GetProdCalc_FiFo(DateTime _dtBasedate, int _iOcode, string _sPcode, int _stockMoveNidx = 0)
        {
            string sQry = string.Empty;
            string _sDate = string.Empty;
            // The cutoff is the day before the base date, so outflows on the base date itself are
            // not drawn down here.
            _sDate = _dtBasedate.AddDays(-1).ToString("yyyy-MM-dd");


            m_ReturnTable = null;
            m_TempTable = null;
            
            m_stockMoveNidx = _stockMoveNidx;

            // 히든을 0으로 초기화
            if (SetProdHiddenZero(_sDate) == false)
            {
                return m_ReturnTable;
            }

            long lPcode;
            // The code is pasted unquoted into SQL and DataTable filters. A non-numeric code
            // therefore stops here, after the hidden-cost update has already run, and null is
            // returned.
            if (long.TryParse(_sPcode, out lPcode) == false)
            {
                return m_ReturnTable;
            }

            // Because no join condition links the three tables, this yields one zero row per
            // storehouse for the given office and product; the group by removes duplicates. It
            // yields nothing when the product is a set or is code 1, so the tables keep their
            // columns but start empty.
            sQry = " select a.code as ocode, b.code as pcode, c.code as scode, 0 as qty, 0 as price, 0 as midx, 0 as seq ";
            sQry += " from offices as a, product_m as b, storehouses as c ";
            sQry += " where";
            sQry += " a.code = " + _iOcode;
            sQry += " and b.code = " + _sPcode;
            sQry += " and b.code <> 1";                                             // 운송히든은 제외.
            sQry += " and b.set_yn = 0";
            sQry += " group by a.code, b.code, c.code ";
            m_ReturnTable = GVar.Db.GetDataTable(sQry); // same RecordSource
            // Two separate tables with identical seed rows: one receives remaining layers, the
            // other receives shortfalls, and ReturnTableCreate merges them.
            m_TempTable = GVar.Db.GetDataTable(sQry);   // same RecordSource

            ProdCalc_FiFo(_dtBasedate, _iOcode, _sPcode);

            return m_ReturnTable;
        }

        /// <summary>
        /// Drives the FIFO drawdown for GetProdCalc_FiFo and leaves its result in m_ReturnTable and
        /// m_TempTable.
        /// </summary>
        static void ProdCalc_FiFo(DateTime _dtBasedate, int _iOcode, string _sPcode)
        {
            int iOcode = _iOcode;
            string sPcode = _sPcode;
            string sDate = _dtBasedate.AddDays(-1).ToString("yyyy-MM-dd");
            DataTable inTable = null;
            DataTable outBeforeTable = null;
            string sBDate;
            string sLastMon;
            double dSumQnt;
            string whr;
            DataRow[] drSearch;
            double dCalcQty;
            
            // The returned month has the form yyyy-MM. "0000-00" means no opening month was found,
            // so every opening row with yyyymm 0 and all documents from year 0 onward are used.
            sBDate = J3Main.DbObject.Options.GetLastBeginMonth(GVar.Db, _dtBasedate);
            sLastMon = string.Empty;

            if (sBDate != "0000-00")
            {
                // yyyy-MM becomes yyyyMM for the stock_begin.yyyymm filter, and the first day of
                // that month becomes the start date for the document queries.
                sLastMon = sBDate.Replace("-", "");
                sBDate = sBDate + "-01";

            }
            else
            {
                sLastMon = "0";
                sBDate = "0000-01-01";

            }

            // GetInDataTable is called before GetOutBeforeDataTable because it sets m_bSetYn,
            // which the outflow query reads.
            inTable = GetInDataTable(iOcode, sBDate, sDate, sLastMon, sPcode);
            outBeforeTable = GetOutBeforeDataTable(iOcode, sBDate, sDate, sPcode, sLastMon);

            if (outBeforeTable != null)
            {
                for (int i = 0; i < outBeforeTable.Rows.Count; i++)
                {
                    DataRow dr = outBeforeTable.Rows[i];
                    // sumqnt is positive for an outflow: sales as stored, and opening stock, stock
                    // edits and purchase returns negated by the query.
                    dSumQnt = (double)dr["sumqnt"];
                    whr = string.Empty;
                    whr = "pcode = " + dr["pcode"].ToString();
                    whr += " and scode = " + dr["scode"].ToString();
                    whr += " and qty > 0";
                    // Layers are taken in the same order the inflow query sorts by: date, then
                    // part (opening 0, purchase 1, move 2, edit 3, sale return 5), then document
                    // and line. The filter qty > 0 skips layers emptied by an earlier outflow
                    // group.
                    drSearch = inTable.Select(whr, "pcode, scode, dealdate, part, midx, seq");
                    if (drSearch.Length > 0)
                    {
                        dCalcQty = 0;

                        for (int j = 0; j < drSearch.Length; j++)
                        {
                            // Worked example: layers 10 at 100 and 5 at 120, outflow 12. The first
                            // layer gives all 10 and becomes 0, leaving 2; the second gives 2 and
                            // keeps 3, and the loop stops. Only 3 at 120 remains.
                            dCalcQty = (double)drSearch[j]["qty"];

                            if (dSumQnt <= dCalcQty)
                                dCalcQty = dSumQnt;

                            drSearch[j]["qty"] = (double)drSearch[j]["qty"] - dCalcQty;
                            dSumQnt -= dCalcQty;

                            if (dSumQnt == 0)
                                break;

                        }
                    }

                    // The outflow exceeded every layer of this storehouse, so the rest is recorded
                    // as negative stock rather than lost.
                    if (dSumQnt > 0)
                        TempTableCreate(iOcode, dr["pcode"].ToString(), dr["scode"].ToString(), dSumQnt);
                }
            }


            // Commits the reduced quantities as the rows' current and original values before
            // ReturnTableCreate reads them.
            inTable.AcceptChanges();
            
            ReturnTableCreate(inTable, iOcode);
        }

        // 판매 테이블에 자세트 히든인 경우 (매출등록의 임시생성시), 해당 원가를 0으로 초기화.
        static bool SetProdHiddenZero(string _sDate)
        {
            string sQry = string.Empty;

            sQry = string.Empty;
            sQry = " update sale_m as a ";
            sQry += " inner join sale_d as b on a.midx = b.midx ";
            sQry += " set ";
            sQry += " b.cost_amt = 0 ";
            sQry += " where ";
            sQry += " a.dealdate < #" + _sDate + "#";
            sQry += " and b.pcode = 1 ";

            if (GVar.Db.ExecuteNonQuery(sQry) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Adds a shortfall of _Qty to m_TempTable as a negative quantity for the given product,
        /// storehouse and office.
        /// </summary>
        static void TempTableCreate(int _iOcode, string _sPcode, string _sScode, double _Qty)
        {
            bool bIns = false;
            string sWhr = string.Empty;
            
            // The table is empty only when the seed query found no rows, as with a set product;
            // otherwise each storehouse already has a zero row to subtract from.
            if (m_TempTable.Rows.Count == 0)
            {
                bIns = true;
            }
            else
            {
                sWhr = string.Empty;
                sWhr = "pcode = " + _sPcode;
                sWhr += " and scode = " + _sScode;
                sWhr += " and ocode = " + _iOcode;
                
                DataRow[] drRs = m_TempTable.Select(sWhr);
                if (drRs.Length > 0)
                {
                    bIns = false;
                    for (int i = 0; i < drRs.Length; i++)
                    {
                        // The seed query groups by office, product and storehouse, so normally one
                        // row matches. Every match is reduced, so a zero seed row and a shortfall
                        // of 4 give -4.
                        drRs[i]["qty"] = double.Parse(drRs[i]["qty"].ToString()) + (_Qty * -1);
                        drRs[i].AcceptChanges();
                    }
                }
                else
                {
                    bIns = true;
                }
            }

            if (bIns)
            {
                // A new row gets price 0 and leaves midx and seq unset, so it can merge into a
                // price-0 row of m_ReturnTable later.
                DataRow dr = m_TempTable.NewRow();
                dr["pcode"] = _sPcode;
                dr["ocode"] = _iOcode;
                dr["scode"] = _sScode;
                dr["qty"] = _Qty * -1;
                dr["price"] = 0;
                m_TempTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Merges the remaining layers, then the shortfalls, into m_ReturnTable, summing quantities
        /// of rows that share product, storehouse, office and price.
        /// </summary>
        static void ReturnTableCreate(DataTable _dtInTable, int _iOcode)
        {
            string sWhr = string.Empty;

            sWhr = string.Empty;
            sWhr = "qty <> 0";
            // Layers used up to 0 are dropped, and ordering by midx and seq sets which layer's
            // midx and seq a merged row keeps.
            DataRow[] drArr = _dtInTable.Select(sWhr,  " midx, seq ");
            if (drArr.Length > 0)
            {
                for (int i = 0; i < drArr.Length; i++)
                {
                    sWhr = string.Empty;
                    sWhr = "pcode = " + drArr[i]["pcode"].ToString();
                    sWhr += " and scode = " + drArr[i]["scode"];
                    sWhr += " and ocode = " + _iOcode;
                    // Rows with equal price share one output row. For example, 3 at 120 and 2 at
                    // 120 become 5 at 120, keeping the first layer's midx and seq.
                    sWhr += " and price = " + double.Parse(drArr[i]["price"].ToString());

                    DataRow[] drRs = m_ReturnTable.Select(sWhr);
                    if (drRs.Length > 0)
                    {
                        drRs[0]["qty"] = double.Parse(drRs[0]["qty"].ToString()) + double.Parse(drArr[i]["qty"].ToString());
                        drRs[0].AcceptChanges();
                    }
                    else
                    {
                        DataRow dr = m_ReturnTable.NewRow();
                        dr["pcode"] = drArr[i]["pcode"];
                        dr["ocode"] = _iOcode;
                        dr["scode"] = drArr[i]["scode"];
                        dr["qty"] = drArr[i]["qty"];
                        dr["price"] = drArr[i]["price"];

                        dr["midx"] = drArr[i]["midx"];
                        dr["seq"] = drArr[i]["seq"];

                        m_ReturnTable.Rows.Add(dr);
                    }
                }
            }

            // Seed rows add 0. A shortfall row has price 0, so it lands on the storehouse's
            // price-0 seed row; a seed of 0 plus a shortfall of -4 gives -4 at price 0.
            if (m_TempTable.Rows.Count > 0)
            {
                for (int i = 0; i < m_TempTable.Rows.Count; i++)
                {
                    DataRow dr = m_TempTable.Rows[i];
                    sWhr = string.Empty;
                    sWhr = "pcode = " + dr["pcode"].ToString();
                    sWhr += " and scode = " + dr["scode"];
                    sWhr += " and ocode = " + _iOcode;
                    sWhr += " and price = " + double.Parse(dr["price"].ToString());





                    DataRow[] drRs = m_ReturnTable.Select(sWhr);
                    if (drRs.Length > 0)
                    {
                        drRs[0]["qty"] = double.Parse(drRs[0]["qty"].ToString()) + double.Parse(dr["qty"].ToString());
                        drRs[0].AcceptChanges();
                    }
                    else
                    {

                        DataRow _dr = m_ReturnTable.NewRow();
                        _dr["pcode"] = dr["pcode"];
                        _dr["ocode"] = _iOcode;
                        _dr["scode"] = dr["scode"];
                        _dr["qty"] = dr["qty"];
                        _dr["price"] = dr["price"];

                        _dr["midx"] = dr["midx"];
                        _dr["seq"] = dr["seq"];

                        m_ReturnTable.Rows.Add(_dr);
                    }
                }
            }

        }

        #endregion


        /// <summary>
        /// Lists every outflow line of one product at one office on exactly _sDate. maintype 1 is
        /// sales (returns come through with negative qty), 2 is moves out, 3 is stock edits below
        /// zero, 5 is purchase returns, and 1 again covers set components. Returns null when
        /// nothing is found or the query throws.
        /// </summary>
        private static  DataTable GetOutDataTable(int _iOcode, string _sDate, string _sPcode)
        {
            DataTable dt = null;
            string sQry = string.Empty;
            
            sQry = string.Empty;

            sQry = " SELECT";
            // setcode holds the sale line's product. In the last branch it differs from pcode,
            // which tells the caller the row is a set component.
            sQry += " 1 as maintype, d.pcode, d.scode, d.qty, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode";
            sQry += " FROM (((sale_m as s ";
            sQry += " INNER JOIN sale_d as d on s.midx = d.midx) ";
            sQry += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sQry += " INNER JOIN product_d as p on (m.code = p.pcode and p.ocode = " + _iOcode + "))";
            sQry += " WHERE ";
            sQry += " s.dealdate = #" + _sDate + "#";
            sQry += " AND d.pcode = " + _sPcode;
            sQry += " AND d.qty <> 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND d.pcode <> 1";                        // 운송히든은 공용코드.
            sQry += " AND d.slip_type <> " + Convert.ToInt32(SlipType.SALE_CONSIGNMENT);            // 위탁은 수불부에영향 없음

            sQry += " UNION ALL";


            // Moves and stock edits carry no purchase price, so bprice is 0 for types 2 and 3.
            sQry += " SELECT 2 AS maintype, s.pcode, s.scode_o as scode, s.qty as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sQry += " FROM stock_move AS s";
            sQry += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " WHERE";
            sQry += " s.dealdate = #" + _sDate + "#";
            sQry += " AND p.code = " + _sPcode;
            sQry += " AND s.qty <> 0 ";
            sQry += " AND s.ocode_o = " + _iOcode;
            sQry += " AND s.pcode <> 1";
            sQry += " UNION ALL";
            // Stock edits and purchase returns are stored as negative quantities and are negated
            // so they count as positive outflows.
            sQry += " SELECT 3 AS maintype, s.pcode, s.scode as scode, s.qty * -1  as qty, s.nidx as midx, s.dealdate, 0 as bprice, 0 as seq, 0 as ccode, s.pcode as setcode";
            sQry += " FROM stock_edit AS s ";
            sQry += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " WHERE ";
            sQry += " s.dealdate = #" + _sDate + "#";
            sQry += " AND p.code = " + _sPcode;
            sQry += " AND s.qty < 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND s.pcode <> 1";
            sQry += " UNION ALL";

            sQry += " SELECT 5 AS maintype, d.pcode, d.scode, d.qty * -1 as qnt, s.midx, s.dealdate, p.buyprice AS bprice, d.seq, s.ccode, d.pcode as setcode";
            sQry += " FROM (((buy_m AS s";
            sQry += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sQry += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sQry += " INNER JOIN product_d AS p ON (m.code = p.pcode AND p.ocode = " + _iOcode + "))";
            sQry += " WHERE s.dealdate = #" + _sDate + "#";
            sQry += " AND m.code = " + _sPcode;
            sQry += " AND d.qty < 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND d.pcode <> 1";

            sQry += " UNION ALL";

            sQry += " SELECT ";
            // Component rows are selected by the parent line's product code, so a set code yields
            // one row per component with the component code in pcode.
            sQry += " 1 as maintype,  t.pcode as pcode, d.scode, t.qty as qnt, s.midx, s.dealdate, p.buyprice as bprice, d.seq, s.ccode, d.pcode as setcode ";
            sQry += " FROM ((((sale_m AS s ";
            sQry += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sQry += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sQry += " INNER JOIN product_m as m on m.code = t.pcode) ";
            sQry += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + _iOcode + "))";
            sQry += " WHERE ";
            sQry += " s.dealdate = #" + _sDate + "#";
            sQry += " AND d.pcode = " + _sPcode;
            sQry += " and t.qty <> 0  ";
            sQry += " and s.ocode = " + _iOcode;
            sQry += " and d.slip_type <> " + Convert.ToInt32(SlipType.SALE_CONSIGNMENT);     // 위탁은 제외
            
            // The column 1 in the order clause is maintype, so lines of the same date run sales,
            // moves, edits, then purchase returns.
            sQry += " order by pcode, scode, dealdate, 1, midx, seq";

            try
            {
                dt = GVar.Db.GetDataTable(sQry);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true); return null;
            }

            if (dt.Rows.Count == 0)
                return null;

            return dt;

        }


        /// <summary>
        /// Lists inflow layers from _sDataFrom to _sDataTo: opening stock of month _sLastMon,
        /// purchases, moves in, positive stock edits and sale returns, each with a unit price. For
        /// a set code it matches the set's children instead, and it sets m_bSetYn as a side effect.
        /// </summary>
        private static DataTable GetInDataTable(int _iOcode, string _sDataFrom, string _sDataTo, string _sLastMon, string _sPcode)
        {
            string sQry = string.Empty;
            DataTable dt = null;
            DataTable resDt = null;

            sQry = string.Empty;

            sQry = "select set_yn from product_m where code = " + _sPcode; // 세트인지 낱개도 포함되는지 확인.
            dt = GVar.Db.GetDataTable(sQry);

            if (dt != null)
            {
                if (dt.Rows.Count == 1)
                {
                    // Any set_yn other than "0" counts as a set. A missing or duplicated product
                    // row leaves m_bSetYn false.
                    if (dt.Rows[0]["set_yn"].ToString() != "0")
                        m_bSetYn = true;
                    else
                        m_bSetYn = false;
                }
                else
                    m_bSetYn = false;
            }
            else
                m_bSetYn = false;
            sQry = "";
            sQry = " select m.part, m.pcode, m.scode, m.qty, ";
            // For non-purchase layers with no price, the office's buy price from product_d is used
            // instead. Set component returns, selected with price 0, are therefore priced at
            // buyprice.
            sQry += " IIF(m.part <> 1 AND m.price = 0, pd.buyprice, m.price) AS price, ";
            sQry += " m.dealdate, m.midx, m.seq ";
            sQry += " from ";
            sQry += " (select ";
            sQry += " 0 as part, s.pcode, s.scode, s.qty, s.price , ";
            // Opening rows have no deal date, so their creation date sorts them among the
            // documents.
            sQry += " FORMAT(s.data_created, 'yyyy-mm-dd') as dealdate,";
            sQry += " s.nidx as midx, 0 as seq";
            sQry += " from stock_begin as s";
            sQry += " inner join product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " where";
            sQry += " s.yyyymm = " + _sLastMon;
            if (m_bSetYn == false)
                sQry += " AND s.pcode = " + _sPcode;
            else
                sQry += " AND s.pcode in ( select child_pcode from product_set as pset where pset.parent_pcode = " + _sPcode + ")";
            sQry += " and s.ocode = " + _iOcode;
            sQry += " and s.pcode <> 1";                                    // 운송히든 제외
            // Negative opening stock is left out here; GetOutBeforeDataTable counts it as an
            // outflow instead.
            sQry += " and s.qty >= 0";
            sQry += " union all";
            sQry += " select ";
            sQry += " 1 as part, d.pcode, d.scode, d.qty ";

            // The option is compared with the text "False". By default the unit cost excludes VAT:
            // a line of 3 units with tot_amt 330 and vat 30 gives a price of 100.
            if (GVar.ConfigDB.GetValue("매출이익계산_매입원가부가세포함", false.ToString(), false) == false.ToString())    // 매출이익계산_매입원가부가세포함 옵션에 따라 부가세포함한 원가로 계산이 되느냐.
                sQry += " ,((d.tot_amt - d.vat)/d.qty) as price ";
            else
                sQry += " ,(d.tot_amt/d.qty) as price ";

            sQry += " ,s.dealdate, s.midx as midx, d.seq as seq";
            sQry += " from (((buy_m as s";
            sQry += " inner join buy_d as d on s.midx = d.midx)";
            sQry += " inner join product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sQry += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + _iOcode + "))";
            sQry += " where";
            sQry += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            if (m_bSetYn == false)
                sQry += " and m.code = " + _sPcode;
            else
                sQry += " AND  m.code in ( select child_pcode from product_set as pset where pset.parent_pcode = " + _sPcode + ")";
            sQry += " and d.qty > 0";
            sQry += " and s.ocode = " + _iOcode;
            sQry += " and d.pcode <> 1";                                     // 운송히든 제외
            sQry += " UNION ALL";

            sQry += " SELECT 2 AS part, s.pcode, s.scode_i AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
            sQry += " FROM stock_move AS s";
            sQry += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            if (m_bSetYn == false)
                sQry += " and p.code = " + _sPcode;
            else
                sQry += " AND p.code in ( select child_pcode from product_set as pset where pset.parent_pcode = " + _sPcode + ")";
            sQry += " AND s.qty <> 0 ";
            sQry += " AND s.ocode_i = " + _iOcode;
            sQry += " AND s.pcode <> 1";                                    // 운송히든 제외

            // Keeps the move currently being entered out of the layers, as GetOutBeforeDataTable
            // does for the outgoing side.
            if (m_stockMoveNidx != 0) sQry += " AND s.nidx <> " + m_stockMoveNidx;       // 이동입력(출고)는 가지고 오면 안됨.

            sQry += " UNION ALL";

            sQry += " SELECT 3 AS part, s.pcode, s.scode AS scode, s.qty AS qty, s.price as price, s.dealdate, s.nidx as midx, 0 as seq";
            sQry += " FROM stock_edit AS s";
            sQry += " INNER JOIN product_m AS p ON (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            if (m_bSetYn == false)
                sQry += " and p.code = " + _sPcode;
            else
                sQry += " AND p.code in ( select child_pcode from product_set as pset where pset.parent_pcode = " + _sPcode + ")";
            sQry += " AND s.qty > 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND s.pcode <> 1 ";
            sQry += " UNION ALL";

            // Sale returns come back as positive layers priced at the cost the return line already
            // carries per unit.
            sQry += " SELECT 5 AS part, d.pcode, d.scode, d.qty * -1 as qty,(d.cost_amt / d.qty) as price, s.dealdate, s.midx as midx, d.seq as seq";
            sQry += " FROM ((sale_m AS s";
            sQry += " INNER JOIN sale_d AS d ON s.midx = d.midx)";
            sQry += " INNER JOIN product_m AS p ON (d.pcode = p.code and p.set_yn = 0)) ";
            sQry += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sQry += " and p.code = " + _sPcode;
            sQry += " AND d.qty < 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND d.pcode <> 1 ";
            sQry += " and d.slip_type <> " + Convert.ToInt32(SlipType.SALE_CONSIGNMENT);     // 위탁은 제외
            sQry += " UNION ALL";

            sQry += " SELECT ";
            sQry += " 5 as part,  t.pcode as pcode, d.scode, t.qty * -1 as qnt, 0 as price, s.dealdate, s.midx as midx, t.seq as seq ";
            sQry += " FROM (((sale_m AS s ";
            sQry += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sQry += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sQry += " INNER JOIN product_m as p on p.code = t.pcode) ";
            sQry += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sQry += " AND t.pcode = " + _sPcode;
            sQry += " AND t.qty < 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND d.pcode <> 1 ";
            sQry += " AND d.slip_type <> " + Convert.ToInt32(SlipType.SALE_CONSIGNMENT);     // 위탁은 제외
            sQry += " ) as m";
            // Layers of a product with no product_d row for this office drop out of the result.
            sQry += " inner join product_d as pd on (m.pcode = pd.pcode and pd.ocode = " + _iOcode + ")";
            // This order matches the sort used when layers are consumed, so date ties are broken
            // by part, then document and line.
            sQry += " order by m.pcode, m.scode, m.dealdate, m.part, m.midx, m.seq";

            try
            {
                resDt = GVar.Db.GetDataTable(sQry);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true); return null;
            }

            return resDt;
        }

        /// <summary>
        /// Earlier outflows summed per product, storehouse and type, from the opening month to the
        /// given date. Negative opening stock counts as an outflow. Opening rows are filtered by
        /// the given branch code. Null sums become 0.
        /// </summary>
        private static DataTable GetOutBeforeDataTable(int _iOcode, string _sDataFrom, string _sDataTo, string _sPcode, string _sLastMon = "0")
        {
            DataTable dt = null;
            string sQry = string.Empty;


            sQry = string.Empty;
            // The queries sum per storehouse within each part, so one storehouse can yield several
            // rows, each drawn down separately by the caller.
            sQry = " select 0 as part, pcode, scode, ";
            sQry += " IIF(ISNULL(sum(qty)), 0, sum(qty))  * -1 as sumqnt";
            sQry += " from stock_begin ";
            sQry += " where ";
            sQry += " yyyymm = " + _sLastMon;
            sQry += " and pcode = " + _sPcode;
            sQry += " and ocode = " + _iOcode;
            sQry += " and qty < 0 ";
            sQry += " group by pcode, scode ";
            sQry += " UNION ALL";

            sQry += "  select";
            sQry += " 1 as part, d.pcode, d.scode, ";
            sQry += " IIF(ISNULL(sum(d.qty)), 0, sum(d.qty)) as sumqnt";
            sQry += " from (((sale_m as s";
            sQry += " inner join sale_d as d on s.midx = d.midx)";
            sQry += " INNER JOIN product_m AS m ON (d.pcode = m.code AND m.set_yn = 0)) ";
            sQry += " inner join product_d as p on (m.code = p.pcode and p.ocode = " + _iOcode + "))";
            sQry += " where";
            sQry += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sQry += " and m.code = " + _sPcode;
            sQry += " and d.qty > 0";
            sQry += " and s.ocode = " + _iOcode;
            sQry += " and d.pcode <> 1";                     // 운송히든 제외
            sQry += " and d.slip_type <> " + Convert.ToInt32(SlipType.SALE_CONSIGNMENT);     // 위탁은 제외
            sQry += " group by d.pcode, d.scode";
            sQry += " UNION ALL";

            sQry += " SELECT 2 AS part, s.pcode, s.scode_o as scode, ";
            sQry += " IIF(ISNULL(sum(s.qty)), 0, sum(s.qty)) as sumqnt ";
            sQry += " from stock_move AS s ";
            sQry += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " WHERE";
            sQry += " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sQry += " and p.code = " + _sPcode;
            sQry += " AND s.qty <> 0 ";
            sQry += " AND s.ocode_o = " + _iOcode;
            sQry += " and s.pcode <> 1";                    // 운송히든 제외

            if (m_stockMoveNidx != 0) sQry += " AND s.nidx <> " + m_stockMoveNidx;   // 화면상의 이동출고는 계산에 반영 안해야 함
            
            sQry += " GROUP BY s.pcode, s.scode_o";
            sQry += " UNION ALL";



            sQry += " SELECT 3 AS part, s.pcode, s.scode as scode, ";
            sQry += " IIF(ISNULL(sum(s.qty * -1)), 0, sum(s.qty * -1)) as sumqnt";
            sQry += " FROM stock_edit AS s";
            sQry += " INNER JOIN product_m as p on (s.pcode = p.code and p.set_yn = 0) ";
            sQry += " WHERE";
            sQry += " s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sQry += " and p.code = " + _sPcode;
            sQry += " AND s.qty < 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " and s.pcode <> 1";                    // 운송히든 제외
            sQry += " GROUP BY s.pcode, s.scode";
            sQry += " UNION ALL";

            sQry += " SELECT 5 AS part, d.pcode, d.scode, ";
            sQry += " IIF(ISNULL(SUM(d.qty) * -1), 0, SUM(d.qty) * -1) AS sumqnt ";
            sQry += " FROM ((buy_m AS s";
            sQry += " INNER JOIN buy_d AS d ON s.midx = d.midx)";
            sQry += " INNER JOIN product_m AS p ON (d.pcode = p.code AND p.set_yn = 0)) ";
            sQry += " WHERE s.dealdate BETWEEN #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            sQry += " and p.code = " + _sPcode;
            sQry += " AND d.qty < 0 ";
            sQry += " AND s.ocode = " + _iOcode;
            sQry += " AND d.pcode <> 1";                    // 운송히든 제외
            sQry += " GROUP BY d.pcode, d.scode";
            sQry += " UNION ALL";

            sQry += " SELECT ";
            sQry += " 1 as part, t.pcode as pcode, d.scode, ";
            sQry += " IIF(ISNULL(sum(t.qty)), 0, sum(t.qty)) AS sumqnt ";
            sQry += " FROM ((sale_m AS s ";
            sQry += " INNER JOIN sale_d AS d ON s.midx = d.midx) ";
            sQry += " INNER JOIN sale_d_set AS t ON (d.midx = t.midx AND d.seq = t.seq)) ";
            sQry += " where";
            sQry += " s.dealdate between #" + _sDataFrom + "# AND #" + _sDataTo + "#";
            // Relies on m_bSetYn from the GetInDataTable call made just before, so set codes match
            // their component rows here too.
            if (m_bSetYn == false)
                sQry += " and t.pcode = " + _sPcode;
            else
                sQry += " and t.pcode in ( select child_pcode from product_set as pset where pset.parent_pcode = " + _sPcode + ")";
            sQry += " and t.qty > 0";
            sQry += " and s.ocode = " + _iOcode;
            sQry += " and d.pcode <> 1";                     // 운송히든 제외
            sQry += " AND d.slip_type <> " + Convert.ToInt32(SlipType.SALE_CONSIGNMENT);     // 위탁은 제외
            sQry += " group by t.pcode, d.scode";
            // Column 3 is scode and column 1 is part, so rows come grouped by storehouse in part
            // order.
            sQry += " order by pcode, 3, 1";

            try
            {
                dt = GVar.Db.GetDataTable(sQry);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true); return null;
            }
            return dt;
        }

        /// <summary>
        /// Finds the sale line a return should take its cost from. It returns midx and seq rows, or
        /// null when nothing is found or the query throws.
        /// </summary>
        private static DataTable GetReturnDataTable(int _scode, int _pcode, int _ccode, string _dealdate, int _midx, int _seq)
        {
            DataTable dt = null;
            DataTable resDt = null;
            string sQry = string.Empty;

            sQry = string.Empty;
            sQry = "";


            sQry = " select a.origin_midx, a.origin_seq from sale_d as a ";
            sQry += " where  ";
            sQry += " a.midx = " + _midx;
            sQry += " and a.seq = " + _seq;
            // A zero origin means the return line has no link to its original sale.
            sQry += " and a.origin_midx <> 0 ";
            sQry += " and a.origin_seq <> 0 ";

            dt = GVar.Db.GetDataTable(sQry);

            if (dt != null)
            {
                // With exactly one linked origin, that original line is read directly.
                if (dt.Rows.Count == 1)
                {
                    sQry = "";
                    sQry = " select s.midx, d.seq as seq from sale_m as s";
                    sQry += " inner join sale_d as d on s.midx = d.midx";
                    sQry += " where";
                    sQry += " s.midx = " + dt.Rows[0]["origin_midx"].ToString();
                    sQry += " and d.seq = " + dt.Rows[0]["origin_seq"].ToString();
                    sQry += " order by s.midx desc";
                }
                else
                {
                    sQry = "";
                    // Without a single link, the search uses earlier positive sales to the same
                    // customer of the same product in the same storehouse, at the logged-in user's
                    // office. It takes the highest seq of each document, newest document first.
                    sQry = " select s.midx, max(d.seq) as seq from sale_m as s";
                    sQry += " inner join sale_d as d on s.midx = d.midx";
                    sQry += " where";
                    sQry += " s.ocode = " + GVar.LoginUser.OfficeCode;
                    sQry += " and d.scode = " + _scode;
                    sQry += " and d.pcode = " + _pcode;
                    sQry += " and s.ccode = " + _ccode;
                    sQry += " and s.dealdate < '" + _dealdate + "'";
                    sQry += " and d.qty > 0";
                    sQry += " group by s.midx";
                    sQry += " order by s.midx desc";
                }
            }
            else
            {
                sQry = "";
                sQry = " select s.midx, max(d.seq) as seq from sale_m as s";
                sQry += " inner join sale_d as d on s.midx = d.midx";
                sQry += " where";
                sQry += " s.ocode = " + GVar.LoginUser.OfficeCode;
                sQry += " and d.scode = " + _scode;
                sQry += " and d.pcode = " + _pcode;
                sQry += " and s.ccode = " + _ccode;
                sQry += " and s.dealdate < '" + _dealdate + "'";
                sQry += " and d.qty > 0";
                sQry += " group by s.midx";
                sQry += " order by s.midx desc";
            }

            try
            {
                resDt = GVar.Db.GetDataTable(sQry);
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true); return null;
            }

            if (resDt.Rows.Count == 0)
                return null;

            return resDt;
        }

        #region 출고계산  수불부화면에서 사용하던 FiFo를 가지고 옴.  (성능 향상, 기존 수불부 화면 변경 없음)

        /// <summary>
        /// Returns false only when the hidden-cost update fails. A non-numeric code returns true
        /// without computing anything.
        /// </summary>
        public static bool GetProdCalc_FiFo_Unit(DateTime _dtBasedate, int _iOcode, string _sPcode)
        {
            string sQry = string.Empty;
            string _sDate = "";

            _sDate = _dtBasedate.AddDays(-1).ToString("yyyy-MM-dd");

            m_ReturnTable = null;
            m_TempTable = null;

            
            // 히든을 0으로 초기화
            if (SetProdHiddenZero(_sDate) == false)
            {
                return false;
            }

            long lPcode;
            if (long.TryParse(_sPcode, out lPcode) == false)
            {
                return true;
            }

            
            ProdCalc_FiFo_Unit(_dtBasedate, _iOcode, _sPcode);

            return true;
        }

        /// <summary>
        /// Prices every outflow of one product on _dtBasedate against the FIFO layers left before
        /// it, then writes the costs into sale_d, sale_d_set, stock_move and stock_edit.
        /// </summary>
        static void ProdCalc_FiFo_Unit(DateTime _dtBasedate, int _iOcode, string _sPcode)
        {
            int iOcode = _iOcode;
            string sPcode = _sPcode;
            string sLastdate = _dtBasedate.ToString("yyyy-MM-dd");
            string sDate = _dtBasedate.AddDays(-1).ToString("yyyy-MM-dd");
            string sQry;
            DataTable outTable = null;
            DataTable inTable = null;
            DataTable outBeforeTable = null;
            string sBDate;
            string sLastMon;
            double dSumQnt;
            string whr;
            DataRow[] drSearch;
            double dQty;
            double dCalcQty;
            double dTempAmt = 0;
            sBDate = J3Main.DbObject.Options.GetLastBeginMonth(GVar.Db, _dtBasedate);
            sLastMon = string.Empty;

            if (sBDate != "0000-00")
            {
                sLastMon = sBDate.Replace("-", "");
                sBDate = sBDate + "-01";

            }
            else
            {
                sLastMon = "0";
                sBDate = "0000-01-01";

            }


            // With no outflows on the day, nothing is computed and no cost is cleared.
            outTable = GetOutDataTable(iOcode, sLastdate, sPcode);
            if (outTable == null)
                return;

            // Inflows run through the base date itself, so same-day purchases can supply the day's
            // outflows; earlier outflows stop at the day before.
            inTable = GetInDataTable(iOcode, sBDate, sLastdate, sLastMon, sPcode);
            outBeforeTable = GetOutBeforeDataTable(iOcode, sBDate, sDate, sPcode, sLastMon);

            // Same drawdown as ProdCalc_FiFo, except that a shortfall is not recorded and the
            // excess is simply dropped.
            if (outBeforeTable != null)
            {
                for (int i = 0; i < outBeforeTable.Rows.Count; i++)
                {
                    DataRow dr = outBeforeTable.Rows[i];
                    dSumQnt = (double)dr["sumqnt"];
                    whr = string.Empty;
                    whr = "pcode = " + dr["pcode"].ToString();
                    whr += " and scode = " + dr["scode"].ToString();
                    whr += " and qty > 0";
                    drSearch = inTable.Select(whr, "pcode, scode, dealdate, part, midx, seq");
                    if (drSearch.Length > 0)
                    {
                        dCalcQty = 0;

                        for (int j = 0; j < drSearch.Length; j++)
                        {
                            dCalcQty = (double)drSearch[j]["qty"];

                            if (dSumQnt <= dCalcQty)
                                dCalcQty = dSumQnt;

                            drSearch[j]["qty"] = (double)drSearch[j]["qty"] - dCalcQty;
                            dSumQnt -= dCalcQty;

                            if (dSumQnt == 0)
                                break;

                        }
                    }
                }
            }


            inTable.AcceptChanges();
            // -1 means no price found yet. dTempAmt carries across outflow rows, and the layer loop
            // below uses it for a layer with no quantity left only when it is positive.
            dTempAmt = -1;
            
            // 당일 판매의 원가를 0으로 초기화한다.
            sQry = string.Empty;
            // This must run before the loop. For set components, each component's cost is added
            // onto the parent line with cost_amt + amount, so a stale cost from an earlier run
            // would otherwise be counted again.
            sQry = " update sale_m as a ";
            sQry += " inner join sale_d as b on a.midx = b.midx ";
            sQry += " set ";
            sQry += " b.cost_amt = 0 ";
            sQry += " where ";
            sQry += " a.dealdate = #" + sLastdate + "#";
            sQry += " AND b.pcode = " + sPcode;
            sQry += " AND b.qty <> 0 ";
            sQry += " AND a.ocode = " + iOcode;
            sQry += " AND b.pcode <> 1";

            GVar.Db.ExecuteNonQuery(sQry);

            // Rows are handled in query order, and the quantities taken from layers persist, so
            // later outflows on the day draw from later layers.
            for (int i = 0; i < outTable.Rows.Count; i++)
            {
                DataRow dr = outTable.Rows[i];
                dQty = (double)dr["qty"];

                double dOrgOutQty;
                double dbTotAmt = 0;
                string sType = dr["maintype"].ToString();

                // The original quantity is kept because dQty is reduced during consumption, while
                // unit prices for moves and edits divide by the full quantity.
                dOrgOutQty = dQty;
                
                // 판매 반품건은 원거래의 원가를 가져옴
                if (dQty < 0 && sType == "1")
                {
                    // For a component row, setcode is the parent set's code, so the original sale
                    // is looked up by the product on the sale line.
                    int _scode, _pcode, _ccode;
                    _scode = (int)dr["scode"];
                    _pcode = int.Parse(dr["setcode"].ToString());
                    _ccode = int.Parse(dr["ccode"].ToString());

                    DateTime _dealdate = Convert.ToDateTime(dr["dealdate"].ToString());

                    DataTable retDt = GetReturnDataTable(_scode, _pcode, _ccode, _dealdate.ToString("yyyy-MM-dd"), int.Parse(dr["midx"].ToString()), int.Parse(dr["seq"].ToString()));

                    // No original sale found: the return is valued at the office buy price, and
                    // the total is negative because dQty is.
                    if (retDt == null)
                    {
                        dTempAmt = (double)dr["bprice"];
                        dbTotAmt = dTempAmt * dQty;
                    }
                    else
                    {
                        double dGetQty = 0;
                        double dGetCostAmt = 0;
                        bool bQtyOn = false;
                        
                        for (int p = 0; p < retDt.Rows.Count; p++)
                        {
                            DataRow drRet = retDt.Rows[p];
                            DataTable getDt = null;
                            string sGetQry = string.Empty;

                            // A component return takes its cost from the matching sale_d_set row
                            // of the original; a plain return takes it from the original sale_d
                            // line.
                            if (dr["setcode"].ToString() != dr["pcode"].ToString())
                            {
                                sGetQry = " select s.cost_amt, s.qty from sale_d_set as s ";
                                sGetQry += " where ";
                                sGetQry += " s.midx = " + drRet["midx"];
                                sGetQry += " and s.seq = " + drRet["seq"];
                                sGetQry += " and s.pcode = " + dr["pcode"].ToString();
                            }
                            else
                            {
                                sGetQry = " select s.cost_amt, s.qty from sale_d as s ";
                                sGetQry += " where ";
                                sGetQry += " s.midx = " + drRet["midx"];
                                sGetQry += " and s.seq = " + drRet["seq"];
                            }

                            getDt = GVar.Db.GetDataTable(sGetQry);

                            if (getDt.Rows.Count > 0)
                            {
                                dGetQty = (double)getDt.Rows[0]["qty"];
                                dGetCostAmt = (double)getDt.Rows[0]["cost_amt"];
                                // Worked example: the original sold 4 units at cost 1000, giving a
                                // unit cost of 250. Returning all 4 reverses exactly -1000;
                                // returning 1 gives 250 × -1 = -250.
                                dTempAmt = Math.Round(dGetCostAmt / dGetQty, 2);
                                
                                if (dGetQty == Math.Abs(dQty)){
                                    dbTotAmt = dGetCostAmt * -1;
                                }else{
                                    dbTotAmt = dTempAmt * dQty;
                                }
                                
                                bQtyOn = true;
                                break;
                            }     

                            // This fallback runs for each original row with no cost row, and a
                            // later match overrides it and stops the loop.
                            if (bQtyOn == false)
                            {
                                dTempAmt = (double)dr["bprice"];
                                dbTotAmt = dTempAmt * dQty;
                            }                     
                        }			
                    }
                }
                else
                {

                    // Sales, moves, edits and purchase returns take cost from the oldest layers
                    // that still hold stock.
                    whr = string.Empty;
                    whr = " qty > 0";
                    whr = whr + " and pcode = " + dr["pcode"].ToString();
                    whr = whr + " and scode = " + dr["scode"].ToString();
                    drSearch = inTable.Select(whr, "pcode, scode, dealdate, part, midx, seq");
                    // No layer has stock left. The newest layer's price is used, or the buy price
                    // if the storehouse has no layer at all.
                    if (drSearch.Length == 0)
                    {
                        whr = string.Empty;
                        whr = "pcode = " + dr["pcode"].ToString();
                        whr += " and scode = " + dr["scode"].ToString();

                        DataRow[] drFind = inTable.Select(whr, "pcode, scode, dealdate desc");

                        if (drFind.Length == 0)
                            dTempAmt = (double)dr["bprice"];
                        else
                            dTempAmt = (double)drFind[0]["price"];

                        dbTotAmt += dTempAmt * dQty;
                    }
                    else
                    {
                        dSumQnt = 0;
                        
                        for (int j = 0; j < drSearch.Length; j++)
                        {
                            dSumQnt = (double)drSearch[j]["qty"];

                            // Each step takes the smaller of the layer and the remaining outflow.
                            // Layers 3 at 120 and 5 at 130 with an outflow of 4 give 3 × 120 + 1 ×
                            // 130 = 490.
                            if (dQty <= dSumQnt)
                                dSumQnt = dQty;

                            if ((double)drSearch[j]["qty"] > 0)
                            {
                                dbTotAmt += (double)drSearch[j]["price"] * dSumQnt;
                                dTempAmt = (double)drSearch[j]["price"];
                            }
                            else
                            {
                                if (dTempAmt > 0)
                                {
                                    dbTotAmt += dTempAmt * dQty;
                                }
                            }

                            drSearch[j]["qty"] = (double)drSearch[j]["qty"] - dSumQnt;
                            // The reduction is committed at once so that the next outflow row's
                            // Select sees the layer already drawn down.
                            inTable.AcceptChanges();
                            dQty -= dSumQnt;

                            if (dQty == 0)
                                break;

                        }

                        // Quantity beyond all layers is costed at the office buy price, so layers
                        // of 3 at 120 and an outflow of 10 give 360 + 7 × bprice.
                        if (dQty > 0)
                        {

                            dbTotAmt += (double)dr["bprice"] * dQty;
                            dTempAmt = (double)dr["bprice"];
                        }
                    }
                }


                // Type 5 (purchase return) has no case, so its cost only uses up layers and is not
                // written anywhere.
                switch (sType)
                {
                    // 매출
                    case "1":
                        if (dbTotAmt == 0)   // 원거래의 수량과 맞지 않을 경우 과거 원가 사용.
                        {
                            dbTotAmt = (double)dr["qty"] * (double)dr["bprice"];
                        }

                        // A component's cost is added onto the parent sale line, which was zeroed
                        // above, and stored as-is on its own sale_d_set row.
                        if (dr["pcode"].ToString() != dr["setcode"].ToString())
                        {
                            sQry = string.Empty;
                            sQry = " update sale_d set";
                            sQry += " cost_amt = cost_amt + " + dbTotAmt;
                            sQry += " where ";
                            sQry += " midx = " + dr["midx"];
                            sQry += " and seq = " + dr["seq"];
                            GVar.Db.ExecuteNonQuery(sQry);

                            sQry = string.Empty;
                            sQry = " update sale_d_set set";
                            sQry += " cost_amt = " +  dbTotAmt;
                            sQry += " where ";
                            sQry += " midx = " + dr["midx"];
                            sQry += " and seq = " + dr["seq"];
                            sQry += " and pcode = " + dr["pcode"];
                            GVar.Db.ExecuteNonQuery(sQry);
                        }
                        else
                        {
                            sQry = string.Empty;
                            sQry = " update sale_d set";
                            sQry += " cost_amt = " +  dbTotAmt;
                            sQry += " where ";
                            sQry += " midx = " + dr["midx"];
                            sQry += " and seq = " + dr["seq"];
                            GVar.Db.ExecuteNonQuery(sQry);
                        }
                        break;
                    // 이동입력
                    case "2":
                        // The move is stored as a unit price rounded to the configured decimals: a
                        // total of 490 over 4 units gives 122.5.
                        double _fPrice = Math.Round(dbTotAmt / dOrgOutQty, GVar.ConfigDB.OptPriceDecNum);

                        sQry = string.Empty;
                        sQry = " update stock_move set";
                        sQry += " price = " + _fPrice;
                        sQry += " where ";
                        sQry += " nidx = " + dr["midx"];
                        // Only a changed price counts as an update, and only then is the in-memory
                        // part-2 layer with the same nidx repriced.
                        sQry += " and price <> " + _fPrice;
                        if (GVar.Db.ExecuteNonQuery(sQry) > 0)
                        {
                            whr = string.Empty;
                            whr = "midx = " + dr["midx"];
                            whr += " and part = 2";

                            DataRow[] _dRow = inTable.Select(whr, "pcode, scode, dealdate, part, midx, seq");

                            if (_dRow.Length > 0)
                            {
                                // Later outflows in this loop that draw on this move's layer then
                                // use the new price.
                                _dRow[0]["price"] = _fPrice;
                                inTable.AcceptChanges();
                            }
                        }
                        break;
                    // 재고수정
                    case "3":
                        sQry = string.Empty;
                        sQry = " update stock_edit set";
                        // The stock edit gets the same rounded unit price, written without a check
                        // for change.
                        sQry += " price =" + Math.Round(dbTotAmt / dOrgOutQty, GVar.ConfigDB.OptPriceDecNum);
                        sQry += " where ";
                        sQry += " nidx = " + dr["midx"];
                        GVar.Db.ExecuteNonQuery(sQry);
                        break;
                }
            }

        }
        #endregion





    }

    
}
