/*
 * Moves a product_category row under a new parent. UpdateRow validates the row, then
 * UpdateProductCategoryItemTable calls Insert_text. Insert_text reads the database to build a new
 * nine-character code2 and the category names into instance fields. The method then writes
 * parent_code, code2, cate1_name and cate2_name back to the row found by code_before. The fields
 * Code2, Cate1_name and Cate2_name are how the two methods share results, so Insert_text must run
 * before the UPDATE text is built.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using MjLib.DB;

namespace J3Main.DbObject
{
    class ProductCategoryMoveTable : TableBase
    {
        private const string MAST_TABLE_NAME = "product_category";    // 마스터 테이블명
        private const string MAST_TABLE_PK = "code";    // 마스터 테이블 기본키

        /// <summary>
        /// These fields are set by Insert_text and read by the UPDATE. A field not assigned for the
        /// current level keeps whatever an earlier call on this instance left; Code2 starts as null
        /// and the names as empty strings.
        /// </summary>
        string Code2;
        string Cate1_name = string.Empty, Cate2_name = string.Empty;

        public ProductCategoryMoveTable(Database _db)
            : base(_db, "product_category", "code", true)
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
        /// 저장된 행을 수정한다.
        /// </summary>
        /// <param name="_dtRow">행</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Uses the inherited IsValidInput in edit mode unless _isCheckedValidity is true.
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            if (!UpdateProductCategoryItemTable(_dtRow))
                return false;

            return true;
        }

        private bool UpdateProductCategoryItemTable(DataRow _dtRow)
        {
            // lv_before picks which segment of code2 is generated, and code_after names the
            // category whose prefix and names are read. Both go through Int32.Parse, so a DBNull
            // or non-numeric value throws FormatException. The return value of Insert_text is not
            // used.
            Insert_text(Int32.Parse(_dtRow["lv_before"].ToString()), Int32.Parse(_dtRow["code_after"].ToString()));

            string sSql = string.Empty;
            StringBuilder sbColumn = new StringBuilder();

            sSql = "UPDATE product_category SET ";

            // parent_code is written unquoted from code_after, while the three text values are
            // quoted with single quotes doubled. A null Code2 is formatted as an empty string,
            // giving code2 = ''.
            sbColumn.AppendFormat(" parent_code = {0}, ", _dtRow["code_after"]);
            sbColumn.AppendFormat(" code2 = '{0}', ", EscapeSqlText(Code2));
            sbColumn.AppendFormat(" cate1_name = '{0}', ", EscapeSqlText(Cate1_name));
            sbColumn.AppendFormat(" cate2_name = '{0}' ", EscapeSqlText(Cate2_name));

            // The row to move is picked by code_before; no matching row means zero affected rows
            // and a false result.
            sbColumn.AppendFormat(" WHERE {0}={1}", MAST_TABLE_PK, _dtRow["code_before"]);

            sSql += sbColumn.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
                return false;

            return true;
        }

        private static string EscapeSqlText(string _text)
        {
            // Doubling each single quote keeps the text inside one SQL literal, so it's becomes
            // it''s; null is returned unchanged.
            return (_text == null) ? _text : _text.Replace("'", "''");
        }

        /// <summary>
        /// Each query reads at most its first row. An _lv other than 0, 1 or 2 reads nothing and
        /// leaves all three fields unchanged. The method returns true on every path.
        /// </summary>
        private bool Insert_text(int _lv, int _code)
        {
            DbDataReader dr = null;

            string strSql;
            if (_lv == 0)
            {
                // Level 0 takes the largest distinct three-digit prefix of code2, adds one,
                // left-pads the result to three digits with string(3-len(n),'0'), and appends
                // '000000'. Example: a largest prefix of 004 gives 5, padded to 005, so Code2
                // becomes 005000000. The names are not touched at this level.
                strSql = " select string(3-len(MAX(code2) + 1),'0')& clng(MAX(code2) + 1) & '000000' as new_code2 from (";
                strSql += " select left(code2,3) as code2 from product_category";
                strSql += " group by left(code2,3)) as a";

                if (GVar.Db.ExecuteReader(strSql, out dr, true))
                {
                    if (dr.Read())
                    {
                        // A NULL result yields an empty Code2; no row read leaves Code2 as it was.
                        Code2 = (dr["new_code2"] == DBNull.Value) ? string.Empty : dr["new_code2"].ToString();
                    }

                    dr.Close();
                }
            }
            else
            {
                if (_lv == 1)
                {
                    strSql = " SELECT ";
                    // Level 1 keeps the first three characters of category _code's code2. It takes
                    // the largest middle segment among codes sharing that prefix, adds one, pads
                    // it, and appends '000'. Example: prefix 005 with largest middle 002 gives
                    // 005003000.
                    strSql += " LEFT(code2,3) & string(3-len(MAX(MID(code2,4,3)) + 1),'0')& clng(MAX(MID(code2,4,3)) + 1) & '000' as new_code2 ";
                    strSql += " FROM product_category ";
                    strSql += " WHERE code2 LIKE  ";
                    strSql += " (select left(code2 , 3) from product_category where  ";
                    strSql += " code = " + _code;
                    strSql += " ) & '%' ";
                    strSql += " GROUP BY ";
                    strSql += " LEFT(code2,3) ";

                    string strSql1;

                    // Cate1_name becomes the name of category _code itself; Cate2_name is not set
                    // at this level.
                    strSql1 = " select name from product_category";
                    strSql1 += " where ";
                    strSql1 += " code = " + _code;

                    if (GVar.Db.ExecuteReader(strSql, out dr, true))
                    {
                        if (dr.Read())
                        {
                            Code2 = (dr["new_code2"] == DBNull.Value) ? string.Empty : dr["new_code2"].ToString();
                        }

                        dr.Close();
                    }

                    if (GVar.Db.ExecuteReader(strSql1, out dr, true))
                    {
                        if (dr.Read())
                        {
                            Cate1_name = (dr["name"] == DBNull.Value) ? string.Empty : dr["name"].ToString();
                        }

                        dr.Close();
                    }
                }
                else if (_lv == 2)
                {
                    strSql = " SELECT   ";
                    // Level 2 uses the same pattern on the first six characters, incrementing the
                    // last three digits. Example: prefix 005003 with largest last segment 001
                    // gives 005003002.
                    strSql += " LEFT(code2,6) & string(3-len(MAX(RIGHT(code2,3)) + 1),'0') & clng(MAX(RIGHT(code2,3)) + 1) AS new_code2  ";
                    strSql += " FROM product_category  ";
                    strSql += " WHERE code2 LIKE   ";
                    strSql += " (select LEFT(code2,6) from product_category where  ";
                    strSql += " code = " + _code;
                    strSql += " ) & '%' ";
                    strSql += " GROUP BY ";
                    strSql += " LEFT(code2,6) ";

                    string strSql2;

                    // Joins category _code to its parent through parent_code: name1 is the
                    // parent's name and name2 is the category's own name.
                    strSql2 = " select a.name as name1, b.name2 as name2 from product_category a,";
                    strSql2 += " (select name as name2, parent_code from product_category where ";
                    strSql2 += " code = " + _code;
                    strSql2 += ") b ";
                    strSql2 += " where a.code = b.parent_code";

                    if (GVar.Db.ExecuteReader(strSql, out dr, true))
                    {
                        if (dr.Read())
                        {
                            Code2 = (dr["new_code2"] == DBNull.Value) ? string.Empty : dr["new_code2"].ToString();
                        }

                        dr.Close();
                    }

                    if (GVar.Db.ExecuteReader(strSql2, out dr, true))
                    {
                        if (dr.Read())
                        {
                            // Both names are set only if the join returns a row; a category whose
                            // parent_code matches no code leaves both unchanged.
                            Cate1_name = (dr["name1"] == DBNull.Value) ? string.Empty : dr["name1"].ToString();
                            Cate2_name = (dr["name2"] == DBNull.Value) ? string.Empty : dr["name2"].ToString();
                        }

                        dr.Close();
                    }
                }
            }

            if (dr != null)
                dr.Close();

            return true;
        }
    }
}
