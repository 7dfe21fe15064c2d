/*
 * Writes stock move rows and planned stock move rows through two TableBase subclasses that turn
 * DataRow values into SQL text and run it on the Database held by the base class.
 * StockMovePlanTable only stores rows. StockMoveTable also keeps stock_current in step through
 * StockCurrentTable.UpdateQty: after a successful insert it takes the quantity from the sending
 * ocode/scode pair and adds it to the receiving pair. On update it reads the stored row first and
 * books the differences between old and new values. LoadDataTable returns one move joined with its
 * product_m, product_d, storehouses, offices, employees and product_category rows.
 */
using System;
using System.Linq;
using System.Text;
using MjLib;
using System.Data;
using System.Data.Common;

//재고 이동 (재고 테이블에 바로 적용 되므로 재고 현황 반영 불가)

namespace J3Main.DbObject
{
    /// <summary>
    /// Stores rows in the plan table only; none of its methods change stock_current.
    /// </summary>
    class StockMovePlanTable : TableBase
    {
        /// <summary>
        /// Insert and update use TABLE_NAME, while the delete names J3.TABLE_STOCK_MOVE_PLAN
        /// directly, which is the same constant.
        /// </summary>
        const string TABLE_NAME = J3.TABLE_STOCK_MOVE_PLAN;
        const string CODE_FIELD = J3.COL_UNAME;

        #region 초기화, 파괴

        // 생성자, 소멸자
        public StockMovePlanTable(MjLib.DB.Database _db)
            : base(_db, J3.TABLE_STOCK_MOVE_PLAN, J3.COL_UNAME, true)
        {
        }
        #endregion
       
        // 새로운 DataRow 를 만든다
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #region 처리 함수

        // 제품 하나를 지운다
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            string query = string.Empty;
            long nidx;
            // The key must parse as a long; anything else returns false without touching the
            // database, and false is also returned when no row had that nidx.
            if (!long.TryParse(_code, out nidx)) return false;
            query = " DELETE FROM " + J3.TABLE_STOCK_MOVE_PLAN + " WHERE nidx = " + nidx;

            if (m_db.ExecuteNonQuery(query) <= 0) return false;

            return true;
        }

        // 제품 하나를 추가한다
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            string query = string.Empty;

            // insert 쿼리문 만들기            
            query = String.Format("INSERT INTO {0}(dealdate, ocode_o, ocode_i, scode_o, scode_i, pcode, qty_box, qty_ea, qty, price, remarks, ismoved, data_created, data_creator, data_updater) VALUES ("
                                   , TABLE_NAME);

            // dealdate goes straight into the query text as a quoted yyyy-MM-dd literal ahead of
            // the builder's values, so the builder must supply the remaining columns in list
            // order.
            query += " '" + String.Format("{0:yyyy-MM-dd}", _dtRow[J3.COL_DEALDATE]) + "', ";
            m_db.InsertAppendN(builder, _dtRow[J3.COL_OCODE_O]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_OCODE_I]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_SCODE_O]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_SCODE_I]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_PCODE]);
            // qty_box and qty_ea are stored as 0 on insert, whatever the row holds; UpdateRow
            // later writes the row's values for them.
            m_db.InsertAppendN(builder, 0);
            m_db.InsertAppendN(builder, 0);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_QTY]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_PRICE]);
            m_db.InsertAppendA(builder, _dtRow[J3.COL_REMARKS]);
            // ismoved starts as 0 for every new plan row.
            m_db.InsertAppendA(builder, 0);
            // NOW() is passed as text so the database supplies data_created; UpdateRow leaves
            // data_created untouched.
            m_db.InsertAppendN(builder, "NOW()");
            m_db.InsertAppendN(builder, _dtRow[J3.COL_DATA_CREATOR]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_DATA_UPDATER]);

            builder.Append(")");
            query += builder.ToString();

            m_db.ExecuteNonQuery(query);

            return true;
        }

        // 제품 하나를 수정한다
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            string query = string.Empty;

            // Every listed column is overwritten from the row matched by nidx; ismoved,
            // data_created and data_creator are not in the list.
            query = string.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(builder, "dealdate", "'" + String.Format("{0:yyyy-MM-dd}", _dtRow[J3.COL_DEALDATE]) + "'");
            m_db.UpdateAppendN(builder, "ocode_o", _dtRow[J3.COL_OCODE_O]);
            m_db.UpdateAppendN(builder, "ocode_i", _dtRow[J3.COL_OCODE_I]);
            m_db.UpdateAppendN(builder, "scode_o", _dtRow[J3.COL_SCODE_O]);
            m_db.UpdateAppendN(builder, "scode_i", _dtRow[J3.COL_SCODE_I]);
            m_db.UpdateAppendN(builder, "pcode", _dtRow[J3.COL_PCODE]);
            m_db.UpdateAppendN(builder, "qty_box", _dtRow[J3.COL_QTY_BOX]);
            m_db.UpdateAppendN(builder, "qty_ea", _dtRow[J3.COL_QTY_EA]);
            m_db.UpdateAppendN(builder, "qty", _dtRow[J3.COL_QTY]);
            m_db.UpdateAppendN(builder, "price", _dtRow[J3.COL_PRICE]);
            // Single quotes in remarks are doubled before it is wrapped in quotes, because the
            // value is passed as ready SQL text.
            m_db.UpdateAppendN(builder, "remarks", "'" + _dtRow[J3.COL_REMARKS].ToString().Replace("'", "''") + "'");
            m_db.UpdateAppendN(builder, "data_updater", _dtRow[J3.COL_DATA_UPDATER]);

            builder.AppendFormat(" WHERE nidx={0}", _dtRow[J3.COL_NIDX]);
            query += builder.ToString();

            m_db.ExecuteNonQuery(query);

            return true;
        }

        #endregion
    }

    class StockMoveTable : TableBase
    {
        const string TABLE_NAME = J3.TABLE_STOCK_MOVE;
        const string CODE_FIELD = J3.COL_UNAME;
        /// <summary>
        /// True by default, so inserts run UpdateQty without the alert lookup or dialog; UpdateRow
        /// does not pass it, so edits can raise alerts.
        /// </summary>
        public  bool _isStockAlertOff = true;

        #region 초기화, 파괴

        // 생성자, 소멸자
        public StockMoveTable(MjLib.DB.Database _db)
            : base(_db, J3.TABLE_STOCK_MOVE, J3.COL_UNAME, true)
        {
        }
        #endregion
       
        // 새로운 DataRow 를 만든다
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #region 처리 함수

        // 제품 하나를 지운다
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            string query = string.Empty;
            long nidx;
            if (!long.TryParse(_code, out nidx)) return false;
            query = " DELETE FROM " + J3.TABLE_STOCK_MOVE + " WHERE nidx = " + nidx;

            if (m_db.ExecuteNonQuery(query) <= 0) return false;

            return true;
        }

        // 획득한 DataRow에 대해, DB의 삽입 쿼리를 작성한다
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            string query = string.Empty;

            // insert 쿼리문 만들기            
            query = String.Format("INSERT INTO {0}(dealdate, ocode_o, ocode_i, scode_o, scode_i, pcode, qty_box, qty_ea, qty, price, remarks, data_created, data_creator, data_updater) VALUES ("
                                   , TABLE_NAME);

            query += " '" + String.Format("{0:yyyy-MM-dd}", _dtRow[J3.COL_DEALDATE]) + "', ";
            m_db.InsertAppendN(builder, _dtRow[J3.COL_OCODE_O]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_OCODE_I]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_SCODE_O]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_SCODE_I]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_PCODE]);
            // The column layout matches the plan insert without ismoved, and qty_box and qty_ea
            // are again stored as 0.
            m_db.InsertAppendN(builder, 0);
            m_db.InsertAppendN(builder, 0);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_QTY]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_PRICE]);
            m_db.InsertAppendA(builder, _dtRow[J3.COL_REMARKS]);
            m_db.InsertAppendN(builder, "NOW()");
            m_db.InsertAppendN(builder, _dtRow[J3.COL_DATA_CREATOR]);
            m_db.InsertAppendN(builder, _dtRow[J3.COL_DATA_UPDATER]);

            builder.Append(")");
            query += builder.ToString();

            // excute
            if (m_db.ExecuteNonQuery(query) <= 0) return false;
            else
            {
                // 재고량 업데이트   //stock_current update
                int pcode = int.Parse(_dtRow[J3.COL_PCODE].ToString());
                // These parses need the row's pcode, qty, scode and ocode values to be non-null
                // numeric text; a failure throws after the stock_move row has already been
                // inserted.
                double qty = double.Parse(_dtRow[J3.COL_QTY].ToString());
                int scodeIn = int.Parse(_dtRow[J3.COL_SCODE_I].ToString());
                int scodeOut = int.Parse(_dtRow[J3.COL_SCODE_O].ToString());
                int ocodeIn = int.Parse(_dtRow[J3.COL_OCODE_I].ToString());
                int ocodeOut = int.Parse(_dtRow[J3.COL_OCODE_O].ToString());
                // A move of 5 takes 5 from the sending scode/ocode and adds 5 to the receiving
                // pair, with the sending side updated first.
                StockCurrentTable.UpdateQty(GVar.Db, pcode, qty * -1, scodeOut, ocodeOut, _isStockAlertOff);
                StockCurrentTable.UpdateQty(GVar.Db, pcode, qty, scodeIn, ocodeIn, _isStockAlertOff);                
            }

            return true;
        }

        // 획득한 DataRow에 대해, DB의 갱신 쿼리를 작성한다
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            string query = string.Empty;

            // The stored row is read before the UPDATE runs because its old pcode, qty, scode and
            // ocode values are needed afterwards to book the differences.
            DataRow dr = m_db.GetDataRow(TABLE_NAME, J3.COL_NIDX, _dtRow[J3.COL_NIDX].ToString(), true);
            query = String.Format("UPDATE {0} SET ", TABLE_NAME);
            m_db.UpdateAppendN(builder, "dealdate", "'" + String.Format("{0:yyyy-MM-dd}", _dtRow[J3.COL_DEALDATE]) + "'");
            m_db.UpdateAppendN(builder, "ocode_o", _dtRow[J3.COL_OCODE_O]);
            m_db.UpdateAppendN(builder, "ocode_i", _dtRow[J3.COL_OCODE_I]);
            m_db.UpdateAppendN(builder, "scode_o", _dtRow[J3.COL_SCODE_O]);
            m_db.UpdateAppendN(builder, "scode_i", _dtRow[J3.COL_SCODE_I]);
            m_db.UpdateAppendN(builder, "pcode", _dtRow[J3.COL_PCODE]);
            m_db.UpdateAppendN(builder, "qty_box", _dtRow[J3.COL_QTY_BOX]);
            m_db.UpdateAppendN(builder, "qty_ea", _dtRow[J3.COL_QTY_EA]);
            m_db.UpdateAppendN(builder, "qty", _dtRow[J3.COL_QTY]);
            m_db.UpdateAppendN(builder, "price", _dtRow[J3.COL_PRICE]);
            m_db.UpdateAppendN(builder, "remarks", "'" + _dtRow[J3.COL_REMARKS].ToString().Replace("'", "''") + "'");
            m_db.UpdateAppendN(builder, "data_updater", _dtRow[J3.COL_DATA_UPDATER]);

            builder.AppendFormat(" WHERE nidx={0}", _dtRow[J3.COL_NIDX]);
            query += builder.ToString();

            // excute
            if (m_db.ExecuteNonQuery(query) <= 0) return false;
            else
            {
                // 재고량 업데이트   //stock_current update
                int pcode = int.Parse(_dtRow[J3.COL_PCODE].ToString());
                double qty = double.Parse(_dtRow[J3.COL_QTY].ToString());
                int scodeIn = int.Parse(_dtRow[J3.COL_SCODE_I].ToString());
                int scodeOut = int.Parse(_dtRow[J3.COL_SCODE_O].ToString());
                int ocodeIn = int.Parse(_dtRow[J3.COL_OCODE_I].ToString());
                int ocodeOut = int.Parse(_dtRow[J3.COL_OCODE_O].ToString());

                double upQty = 0;
                // The stored columns are parsed like the new values, so a null or non-numeric
                // stored value throws after the UPDATE has already run.
                double oldQty = double.Parse(dr[J3.COL_QTY].ToString());
                int oldPcode = int.Parse(dr[J3.COL_PCODE].ToString());
                int oldScodeIn = int.Parse(dr[J3.COL_SCODE_I].ToString());
                int oldScodeOut = int.Parse(dr[J3.COL_SCODE_O].ToString());
                int oldOcodeIn = int.Parse(dr[J3.COL_OCODE_I].ToString());
                int oldOcodeOut = int.Parse(dr[J3.COL_OCODE_O].ToString());
                // A quantity change books only the difference, at the new ends: old 5 and new 8
                // give upQty 3, so -3 on the sending side and +3 on the receiving side.
                if (oldQty != qty) // 수량이 바뀐 경우
                {
                    upQty = qty - oldQty;
                    if (upQty != 0)
                    {
                        StockCurrentTable.UpdateQty(GVar.Db, pcode, upQty * -1, scodeOut, ocodeOut);
                        StockCurrentTable.UpdateQty(GVar.Db, pcode, upQty, scodeIn, ocodeIn);
                    }
                }

                // A product change reverses the old quantity for the old product at the old
                // ends, then books it for the new product at the old ends.
                if (oldPcode != pcode)  // 제품 코드가 바뀐 경우
                {
                    StockCurrentTable.UpdateQty(GVar.Db, oldPcode, oldQty, oldScodeOut, oldOcodeOut);
                    StockCurrentTable.UpdateQty(GVar.Db, oldPcode, oldQty * -1, oldScodeIn, oldOcodeIn);
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty * -1, oldScodeOut, oldOcodeOut);
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty, oldScodeIn, oldOcodeIn);
                }

                // A sending warehouse change returns the old quantity to the old warehouse and takes
                // it from the new one, both within the old sending office.
                if (oldScodeOut != scodeOut)  // 창고 코드가 바뀐 경우
                {
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty, oldScodeOut, oldOcodeOut);
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty * -1, scodeOut, oldOcodeOut);
                }
                // A sending ocode change moves oldQty between ocodes at the new sending scode, so
                // together with the scode step it carries the whole amount. Moving 5 from old pair
                // (A, X) to new (B, Y) gives (A, X) +5 and (B, X) -5, then (B, X) +5 and (B, Y)
                // -5, netting +5 at (A, X) and -5 at (B, Y).
                if (oldOcodeOut != ocodeOut)  // 사업장 코드가 바뀐 경우
                {
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty, scodeOut, oldOcodeOut);
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty * -1, scodeOut, ocodeOut);
                }
                // A receiving scode change takes oldQty back from the old scode and adds it at the
                // new one, both within the old receiving ocode; the ocode step below then carries
                // it on to the new ocode.
                if (oldScodeIn != scodeIn)  // 창고 코드가 바뀐 경우
                {
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty * -1, oldScodeIn, oldOcodeIn);
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty, scodeIn, oldOcodeIn);
                }
                // A receiving office change takes the old quantity back from the old office and adds
                // it to the new one, both at the new receiving warehouse.
                if (oldOcodeIn != ocodeIn)  // 사업장 코드가 바뀐 경우
                {
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty * -1, scodeIn, oldOcodeIn);
                    StockCurrentTable.UpdateQty(GVar.Db, pcode, oldQty, scodeIn, ocodeIn);
                }
            }

            // Returns true once the UPDATE changed a row, since the UpdateQty calls return nothing
            // to check.
            return true;
        }



        /// <summary>
        /// Fills dataTable with the stock_move row whose nidx equals _code; a non-numeric code
        /// gives null and false, and a null result from GetDataTable also gives false.
        /// </summary>
        public bool LoadDataTable(out DataTable dataTable, string _code = "-1")
        {
            long nidx;
            if (!long.TryParse(_code, out nidx))
            {
                dataTable = null;
                return false;
            }
            // Runs on GVar.Db rather than the m_db given to the constructor.
            dataTable = GVar.Db.GetDataTable(GetSelectQuery(nidx.ToString()), true, false);
            if (dataTable == null) return false;

            return true;
        }

        // 재고이동 조회하기
        private string GetSelectQuery(string _code)
        {
            string query = string.Empty;

            query += "SELECT s.dealdate, s.scode_o, ho.name AS sname_o, s.scode_i, hi.name AS sname_i";
            query += ", s.dealnum";
            query += ", p.code as pcode, p.code1 as pcode1, p.code2 as pcode2, p.pce_bcode1, p.name AS pname, p.norm, p.packqty, s.nidx, p.code2";
            query += ", s.qty_box, s.qty_ea, s.qty, s.price, s.remarks";
            query += ", s.ocode_o, s.ocode_i, fo.comp_name AS oname_o, fi.comp_name AS oname_i";
            query += ", u.name AS uname, s.data_creator, s.data_updater, d.saleprice";
            query += " FROM stock_move AS s";
            // Every join is INNER, so the move is returned only if product_d has a row for its
            // pcode under the sending ocode and all the joined product, storehouse, office,
            // employee and category rows exist; pcodes of 1 or below are excluded.
            query += " INNER JOIN product_d AS d ON (s.pcode = d.pcode AND s.ocode_o = d.ocode AND d.pcode > 1 ";
            query += ")";
            query += " INNER JOIN product_m AS p ON (s.pcode = p.code AND p.code > 1)";
            query += " INNER JOIN storehouses AS ho ON (s.scode_o = ho.code)";
            query += " INNER JOIN storehouses AS hi ON (s.scode_i = hi.code)";
            query += " INNER JOIN offices AS fo ON (s.ocode_o = fo.code)";
            query += " INNER JOIN offices AS fi ON (s.ocode_i = fi.code)";
            query += " INNER JOIN employees AS u ON (u.code = s.data_creator)";
            query += " INNER JOIN product_category AS pc ON (p.prod_cate_code = pc.code)";
            // _code arrives from LoadDataTable after parsing as a long, so only a number reaches
            // this WHERE.
            query += string.Format(" WHERE s.nidx = {0}", _code);     

            return query;
        }


        #endregion
    }
}
