/*
 * Maintains product_loadplace rows keyed by office (ocode), product (pcode) and storehouse
 * (scode). Each row holds a load place text and minimum and maximum optimum quantities. The
 * single-row TableBase overrides write nothing and report success. Callers use the Mutil_ methods
 * instead, which take a table of rows for one office and insert, update or delete each row.
 * IsNewYN decides per row, by a count query, whether the row already exists. Inserts go through
 * InsertLoadPlaces, which writes one copy for each office linked to the row's storehouse. An
 * _iType of 0 touches loadplace, 1 the min/max quantities, and 2 all three.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;
using MjLib;

namespace J3Main.DbObject
{
    /// <summary>
    /// 상품적재지 관련 테이블(DataAccess Object) 
    /// </summary>
    class ProductLoadTable : TableBase
    {
        /// <summary>
        /// 테이블 이름
        /// </summary>
        private const string TABLE_NAME = "product_loadplace";

        /// <summary>
        /// 코드 필드이름1
        /// </summary>
        private const string CODE_FIELD1 = "ocode";
        /// <summary>
        /// 코드 필드이름2
        /// </summary>
        private const string CODE_FIELD2 = "pcode";
        /// <summary>
        /// 코드 필드이름3
        /// </summary>
        private const string CODE_FIELD3 = "scode";

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db">database객체 및 테이블이름</param>
        public ProductLoadTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD1, true, CODE_FIELD2, true, CODE_FIELD3, true)
        {
        }

        /// <summary>
        /// 신규 추가된행 테이블에 저장
        /// </summary>
        /// <param name="_dtRow">데이터행객체</param>
        /// <param name="_isCheckedValidity">검사선행여/weyoaaodlrh zmsi</param>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // This writes nothing and always reports success; UpdateRow and DeleteRow below do the
            // same.
            return true;
        }

        /// <summary>
        /// 기존행 수정
        /// </summary>
        /// <param name="_dtRow">데이터행객체</param>
        /// <param name="_isCheckedValidity">검사선행여/weyoaaodlrh zmsi</param>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        /// <summary>
        /// 상품코드로 지정된 행 삭제
        /// </summary>
        /// <param name="_code">키필드</param>
        /// <param name="_isCheckedValidity">검사선행여/weyoaaodlrh zmsi</param>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }

        /// <summary>
        /// 상품 신규추가시 상품적재지도 적재상품코드에 맞춰서 처리를 진행한다
        /// </summary>
        /// <param name="_dtTable">신규 추가된 테이블</param>
        public bool Mutil_Insert(DataTable _dtTable)
        {
            // Each row is inserted for every office, because no office is passed. The loop stops
            // at the first failure, and rows already inserted stay.
            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow nRow = _dtTable.Rows[i];
                if (!this.InsertLoadPlaces(nRow))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 상품적재지 수정
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public bool Mutil_Update(DataTable _dtTable)
        {
            int iOcode = -1;
            int iPcode = -1;
            // An empty table does nothing and returns true.
            if(_dtTable.Rows.Count > 0)
            {
                // The office and product come from the first row only. The (int) casts need the
                // columns to hold Int32 values.
                iPcode = (int)_dtTable.Rows[0][CODE_FIELD2];
                iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];
                // All load places of the product in this office are deleted before reinserting, so
                // rows missing from _dtTable disappear. The delete result is not checked.
                Mutil_Delete(iPcode, iOcode);
            
                for (int i = 0; i < _dtTable.Rows.Count; i++)
                {
                    DataRow nRow = _dtTable.Rows[i];
                    if (!this.InsertLoadPlaces(nRow, iOcode))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// 상품적재지를 통합영업사업장별로 모두 집어넣어준다
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool InsertLoadPlaces(DataRow _dtRow, int _iOcode = -1)
        {
            DataTable dt;

            // 사업장 목록
            string sSql = string.Empty;
            bool returnBool = true;

            // GROUP BY returns each office code once. Passing _iOcode narrows the list to that
            // office.
            sSql = " select code from offices ";

            if(_iOcode != -1)
            {
                sSql += " where code = " + _iOcode;
            }

            sSql += " group by code";
            dt = m_db.GetDataTable(sSql, true, false);

            // A query with no matching office returns false. The table is used without a null
            // check.
            if(dt.Rows.Count == 0)
            {
                return false;
            }

            // 데이터를 넣어준다.
            for (int i = 0; i < dt.Rows.Count; ++i)
            {
                DataRow row = dt.Rows[i];

                // Offices not linked to the row's storehouse in office_x_storehouse are skipped.
                // Example: of three offices, if only two are linked, two rows are inserted. If
                // every office is skipped, the result stays true.
                string sSql2 = string.Format("select count(*) as cnt from office_x_storehouse where ocode = {0} and scode = {1}", row["code"], _dtRow[CODE_FIELD3]);
                if (int.Parse(GVar.Db.ExecuteScalar(sSql2, false).ToString()) <= 0)
                {
                    continue;
                }

                string sSql3 = string.Empty;
                StringBuilder sbFieldName = new StringBuilder();
                // The appended values below must follow this column order.
                sSql3 = "INSERT INTO product_loadplace (ocode, pcode, scode, loadplace, min_optimum_qty, ";
                sSql3 += "max_optimum_qty , data_created, data_creator, data_updater) VALUES (";

                m_db.InsertAppendN(sbFieldName, row["code"]);
                m_db.InsertAppendN(sbFieldName, _dtRow[CODE_FIELD2]);
                m_db.InsertAppendN(sbFieldName, _dtRow[CODE_FIELD3]);
                m_db.InsertAppendA(sbFieldName, _dtRow["loadplace"]);
                m_db.InsertAppendA(sbFieldName, _dtRow["min_optimum_qty"]);
                m_db.InsertAppendA(sbFieldName, _dtRow["max_optimum_qty"]);
                m_db.InsertAppendN(sbFieldName, "NOW()");
                m_db.InsertAppendN(sbFieldName, _dtRow["data_creator"]);
                m_db.InsertAppendN(sbFieldName, _dtRow["data_updater"]);

                sbFieldName.Append(")");
                sSql3 += sbFieldName.ToString();

                // The first failed insert ends the loop with false. Offices handled earlier keep
                // their rows.
                if (m_db.ExecuteNonQuery(sSql3) <= 0)
                {
                    returnBool = false;

                    break;
                }
                else
                {
                    returnBool = true;
                }
            }

            return returnBool;
        }

        /// <summary>
        /// 상품적재지/최소/최대 수정
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public bool Mutil_Update_All(DataTable _dtTable)
        {
            // The first row's office is used for all inserts, so the table must have at least one
            // row.
            int iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];

            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow nRow = _dtTable.Rows[i];
                // Each row is checked in the database. Missing rows are inserted; existing rows
                // get all three value columns updated.
                if (IsNewYN(nRow))
                {
                    if (!this.InsertLoadPlaces(nRow, iOcode))
                    {
                        return false;
                    }
                }
                else
                {
                    // 수정
                    if (!UpdateRow_New(nRow, 2))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 상품적제지 수정
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public bool Mutil_Update_LoadPlace(DataTable _dtTable)
        {
            // Same flow as Mutil_Update_All, but existing rows get only loadplace updated.
            int iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];

            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow nRow = _dtTable.Rows[i];
                if (IsNewYN(nRow))
                {
                    if (!this.InsertLoadPlaces(nRow, iOcode))
                    {
                        return false;
                    }
                }
                else
                {
                    // 수정
                    if (!UpdateRow_New(nRow, 0))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 상품 최소,최대적정개고 수정
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public bool Mutil_Update_Optimum(DataTable _dtTable)
        {
            // Same flow, but existing rows get only the min/max quantities updated.
            int iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];

            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow nRow = _dtTable.Rows[i];
                if (IsNewYN(nRow))
                {
                    if (!this.InsertLoadPlaces(nRow, iOcode))
                    {
                        return false;
                    }
                }
                else
                {
                    // 수정
                    if (!UpdateRow_New(nRow, 1))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool UpdateRow_New(DataRow _dtRow, int _iType)
        {
            string sSql = string.Empty;

            StringBuilder sbUpdateFields = new StringBuilder();

            sSql = "UPDATE product_loadplace SET ";

            // Any _iType other than 0, 1 or 2 updates only data_updater.
            if (_iType == 0)
            {
                m_db.UpdateAppendA(sbUpdateFields, _dtRow, "loadplace");
            }
            else if (_iType == 1)
            {
                m_db.UpdateAppendN(sbUpdateFields, _dtRow, "min_optimum_qty");
                m_db.UpdateAppendN(sbUpdateFields, _dtRow, "max_optimum_qty");
            }
            else if (_iType == 2)
            {
                m_db.UpdateAppendA(sbUpdateFields, _dtRow, "loadplace");
                m_db.UpdateAppendN(sbUpdateFields, _dtRow, "min_optimum_qty");
                m_db.UpdateAppendN(sbUpdateFields, _dtRow, "max_optimum_qty");
            }

            m_db.UpdateAppendN(sbUpdateFields, _dtRow, "data_updater");

            // All three key columns identify the row, with the values placed without quotes.
            sbUpdateFields.AppendFormat(" WHERE {0}={1} and {2} = {3} and {4} = {5}",
                CODE_FIELD2, _dtRow[CODE_FIELD2],
                CODE_FIELD1, _dtRow[CODE_FIELD1],
                CODE_FIELD3, _dtRow[CODE_FIELD3]);

            sSql += sbUpdateFields.ToString();

            // If no row matches the keys, the method returns false.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }
            return true;
        }

        private bool IsNewYN(DataRow _nRow)
        {
            string sSql = string.Empty;
            bool sReturn = false;

            int iPcode = (int)_nRow[CODE_FIELD2];
            int iOcode = (int)_nRow[CODE_FIELD1];
            int iScode = (int)_nRow[CODE_FIELD3];

            sSql = "";

            sSql += " select count(*) as cnt from product_loadplace as a ";
            sSql += " where  ";
            sSql += " a.ocode = " + iOcode;
            sSql += " and a.pcode = " + iPcode;
            sSql += " and a.scode = " + iScode;

            // A row is new only when no row has the same office, product and storehouse.
            if (int.Parse(GVar.Db.ExecuteScalar(sSql, false).ToString()) > 0)
            {
                sReturn = false;
            }
            else
            {
                sReturn = true;
            }

            return sReturn;
        }

        public bool Mutil_Delete_LoadPlace(DataTable _dtTable)
        {
            int iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];

            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow nRow = _dtTable.Rows[i];
                // Rows not yet in the table have nothing to delete and are skipped.
                if (IsNewYN(nRow))
                {
                    continue;
                }

                //적재지만 지우는지 체크해서 지울였하면 지운다
                if (!IsDeleteYN(nRow, 0))
                {
                    // If the row still has a nonzero min or max, only loadplace is rewritten from
                    // the row. Otherwise the whole row is deleted, and that delete result is not
                    // checked.
                    if (!UpdateRow_New(nRow, 0))
                    {
                        return false;
                    }
                }
                else
                {
                    // 테이블 자체를 지움.
                    this.Mutil_Delete_New(nRow);
                }
            }

            return true;
        }

        public bool Mutil_Delete_Optimum(DataTable _dtTable)
        {
            int iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];

            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow nRow = _dtTable.Rows[i];
                // Rows not yet in the table are skipped.
                if (IsNewYN(nRow))
                {
                    continue;
                }

                //최소,최대 적정재고만 삭제하는 거라면 삭제
                if (!IsDeleteYN(nRow, 1))
                {
                    // 수정
                    if (!UpdateRow_New(nRow, 1))
                    {
                        // If the row still has a non-empty loadplace, only the quantities are
                        // rewritten. Otherwise the whole row is deleted.
                        return false;
                    }
                }
                else
                {
                    // 테이블 자체를 지움.
                    this.Mutil_Delete_New(nRow);
                }
            }

            return true;
        }

        private bool IsDeleteYN(DataRow _nRow, int _iType)
        {
            string sSql = string.Empty;
            bool sReturn = false;

            int iPcode = (int)_nRow[CODE_FIELD2];
            int iOcode = (int)_nRow[CODE_FIELD1];
            int iScode = (int)_nRow[CODE_FIELD3];

            sSql = "";

            sSql += " select count(*) as cnt from product_loadplace as a ";
            sSql += " where  ";
            sSql += " a.ocode = " + iOcode;
            sSql += " and a.pcode = " + iPcode;
            sSql += " and a.scode = " + iScode;

            // IsDeleteYN returns true when nothing else is left in the row. Type 0 looks for a
            // nonzero min or max; any other type looks for a non-empty loadplace. Example: min 5,
            // max 0, type 0 gives a count of 1, so the result is false and the row is kept.
            if (_iType == 0)
            {
                sSql += " and (min_optimum_qty <> 0 or max_optimum_qty <> 0)";
            }
            else
            {
                // A null loadplace fails the <> '' test, so it counts as empty.
                sSql += " and loadplace <> ''";
            }

            if (int.Parse(GVar.Db.ExecuteScalar(sSql, false).ToString()) > 0)
            {
                sReturn = false;
            }
            else
            {
                sReturn = true;
            }

            return sReturn;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // This adds no behaviour beyond the base row creation.
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 관련 테이블에서 상품코드에 해당되는 상품삭제
        /// </summary>
        /// <param name="_iPcode">상품 코드 값</param>
        public void Mutil_Delete(int _iPcode, int _iOcode)
        {
            string sSql = string.Empty;
            // Every storehouse row of the product in that office is removed. The result is
            // ignored.
            sSql = string.Format("DELETE FROM {0} WHERE pcode = {1} and ocode = {2}", TABLE_NAME, _iPcode, _iOcode);

            m_db.ExecuteNonQuery(sSql);
        }

        public void Mutil_Delete_New(DataRow _nRow)
        {
            string sSql = string.Empty;


            // Only the single row matching all three keys is removed.
            sSql = string.Format("DELETE FROM {0} WHERE pcode = {1} and ocode = {2} and scode = {3}",
                TABLE_NAME, _nRow[CODE_FIELD2], _nRow[CODE_FIELD1], _nRow[CODE_FIELD3]);

            m_db.ExecuteNonQuery(sSql);

        }
    }
}
