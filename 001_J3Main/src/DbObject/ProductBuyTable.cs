/*
 * Writes purchase rows into product_buy, keyed by ocode, pcode and ccode, in batches taken from a
 * DataTable. Mutil_Insert adds each row through InsertCustBuys. Mutil_Update first clears the
 * stored rows for the first row's pcode and ocode through Mutil_Delete, then adds the whole table
 * again the same way. Each row becomes its own INSERT statement run through m_db.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using MjLib.DB;

namespace J3Main.DbObject
{
    class ProductBuyTable : TableBase
    {
        private const string TABLE_NAME = "product_buy";    // 테이블명

        private const string CODE_FIELD1 = "ocode";         // 코드 필드명
        private const string CODE_FIELD2 = "pcode";         // 코드 필드명
        private const string CODE_FIELD3 = "ccode";         // 코드 필드명

        public ProductBuyTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD1, true, CODE_FIELD2, true, CODE_FIELD3, true)
        {
        }

        /// <summary>
        /// 행을 삽입한다.
        /// </summary>
        /// <param name="_dtRow">행</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        /// <summary>
        /// 저장된 행을 수정한다.
        /// </summary>
        /// <param name="_dtRow">행</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        /// <summary>
        /// 저장된 행을 삭제한다.
        /// </summary>
        /// <param name="_code">행의 코드</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }

        /// <summary>
        /// Stops at the first row whose insert affects no rows and returns false; rows inserted
        /// before it are not removed by this method. An empty table inserts nothing and returns
        /// true.
        /// </summary>
        public bool Mutil_Insert(DataTable _dtTable)
        {
            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow dr = _dtTable.Rows[i];

                if (!InsertCustBuys(dr))
                    return false;
            }

            return true;
        }

        public bool Mutil_Update(DataTable _dtTable)            //수정시 저장되었던 해당 상품을 다 삭제하고서 insert 한다.
        {
            // Only the first row's pcode and ocode are read, so the table must hold at least one
            // row or Rows[0] throws. Both casts need the columns to hold boxed int values.
            // Example: a first row with pcode 12 and ocode 5 clears every stored row for that
            // pair, and then all rows are inserted.
            int _iCcode = (int)_dtTable.Rows[0][CODE_FIELD2];
            int _iOcode = (int)_dtTable.Rows[0][CODE_FIELD1];

            // The argument order matches Mutil_Delete's (pcode, ocode); the local named _iCcode
            // holds the pcode value.
            Mutil_Delete(_iCcode, _iOcode);

            for (int i = 0; i < _dtTable.Rows.Count; i++)
            {
                DataRow dr = _dtTable.Rows[i];

                if (!InsertCustBuys(dr))
                    return false;
            }

            return true;
        }

        private bool InsertCustBuys(DataRow _dtRow)
        {

            bool result;

            string sSql;
            StringBuilder sbColumn = new StringBuilder();

            // The row must carry ocode, pcode, ccode, main_yn and data_creator columns, or the
            // indexer throws.
            sSql = "INSERT INTO product_buy (ocode, pcode, ccode, main_yn, data_created, data_creator) VALUES (";

            m_db.InsertAppendN(sbColumn, _dtRow[CODE_FIELD1]);
            m_db.InsertAppendN(sbColumn, _dtRow[CODE_FIELD2]);
            m_db.InsertAppendN(sbColumn, _dtRow[CODE_FIELD3]);
            m_db.InsertAppendN(sbColumn, _dtRow["main_yn"]);
            // The creation time is passed as the text NOW() rather than as a client-side time.
            m_db.InsertAppendN(sbColumn, "NOW()");
            m_db.InsertAppendN(sbColumn, _dtRow["data_creator"]);
            sbColumn.Append(")");

            sSql += sbColumn.ToString();

            // A count of zero or less is taken as failure.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
                result = false;

            else
                result = true;

            return result;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        public void Mutil_Delete(int _iPcode, int _iOcode)
        {
            string sSql = string.Empty;

            // Example: pcode 12 and ocode 5 give DELETE FROM product_buy WHERE pcode = 12 and
            // ocode = 5.
            sSql = string.Format("DELETE FROM {0} WHERE pcode = {1} and ocode = {2}", TABLE_NAME, _iPcode, _iOcode);

            // The affected-row count is not checked, so a pair with no stored rows passes without
            // error, which lets Mutil_Update run for a first save.
            m_db.ExecuteNonQuery(sSql);
        }
    }
}
