/*
 * Saves discount entries in product_category_dc, keyed by ccode and prod_cate_code together.
 * InsertRow and UpdateRow each build one SQL statement from a DataRow and run it through m_db.
 * Both first call IsValidInput_new unless the caller says the row was already checked. Success
 * means the statement affected at least one row.
 */
using System.Data;
using System.Text;
using System.Data.Common;
using MjLib.DB;

namespace J3Main.DbObject
{
    class ProductCategoryDcTable : TableBase
    {
        private const string MAST_TABLE_NAME = "product_category_dc";    // 마스터 테이블명
        private const string MAST_TABLE_PK = "code";    // 마스터 테이블 기본키
        private const string MAST_TABLE_Fk1 = "ccode";    // 마스터 테이블 기본키
        private const string MAST_TABLE_Fk2 = "prod_cate_code";    // 마스터 테이블 기본키

        /// <summary>
        /// Passes ccode and prod_cate_code to the base as field names, each with a true flag; the
        /// MAST constants are not used here.
        /// </summary>
        public ProductCategoryDcTable(Database _db)
            : base(_db, "product_category_dc", "ccode", true, "prod_cate_code", true)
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
            // Validation runs only when _isCheckedValidity is false; true skips it.
            if (!_isCheckedValidity && !IsValidInput_new(_dtRow))
                return false;

            string sSql;
            StringBuilder sbColumn = new StringBuilder();

            // The row must carry ccode, prod_cate_code, dc, remarks, data_creator and data_updater
            // columns, or the indexer throws. Remarks is the only value appended with
            // InsertAppendA, and the creation time is the text NOW().
            sSql = "INSERT INTO product_category_dc (ccode, prod_cate_code, dc, remarks, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sbColumn, _dtRow[MAST_TABLE_Fk1]);
            m_db.InsertAppendN(sbColumn, _dtRow[MAST_TABLE_Fk2]);
            m_db.InsertAppendN(sbColumn, _dtRow["dc"]);
            m_db.InsertAppendA(sbColumn, _dtRow["remarks"]);
            m_db.InsertAppendN(sbColumn, "NOW()");
            m_db.InsertAppendN(sbColumn, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbColumn, _dtRow["data_updater"]);
            sbColumn.Append(")");

            sSql += sbColumn.ToString();

            // A count of zero or less is taken as failure.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
                return false;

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
            if (!_isCheckedValidity && !IsValidInput_new(_dtRow))
                return false;

            string sSql;
            StringBuilder sbColumn = new StringBuilder();

            // Only dc, remarks and data_updater are changed; the key columns themselves are never
            // rewritten.
            sSql = "UPDATE product_category_dc SET ";
            m_db.UpdateAppendN(sbColumn, _dtRow, "dc");
            m_db.UpdateAppendA(sbColumn, _dtRow, "remarks");
            m_db.UpdateAppendN(sbColumn, _dtRow, "data_updater");
            // The key pair comes from the row itself, so a pair with no stored row affects zero
            // rows and returns false. Example: ccode 3 and prod_cate_code 7 give WHERE ccode=3 and
            // prod_cate_code = 7.
            sbColumn.AppendFormat(" WHERE {0}={1} and {2} = {3}", MAST_TABLE_Fk1, _dtRow[MAST_TABLE_Fk1], MAST_TABLE_Fk2, _dtRow[MAST_TABLE_Fk2]);
            sSql += sbColumn.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
                return false;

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
        /// Checks only the max length of remarks, 100, with the label 비고 for the message. The
        /// inherited IsValidInput is not called, so no required-field or uniqueness checks run for
        /// this table.
        /// </summary>
        public bool IsValidInput_new(DataRow _dtRow)
        {
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
                return false;

            return true;
        }
    }
}
