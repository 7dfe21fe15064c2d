/*
 * Stores and reads a three-level product category tree in product_category on top of TableBase.
 * InsertRow validates the row, takes a new numeric code from GetNewCode and writes it; for level-2
 * rows it then links the row's code to every office in office_x_product_category. UpdateRow writes
 * the row first, then copies the edited name into the cate1_name or cate2_name column of the
 * descendant rows. The static helpers build nine-character code2 paths (three digits per level),
 * look up names, and build combo-box SQL. That SQL can be narrowed to the categories assigned to
 * an office, to a customer, or to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;
using MjLib;
using J3Main;
using J3Main.Modules;

namespace J3Main.DbObject
{
    /// <summary>
    /// 상품분류 객체
    /// </summary>
    class ProductCategoryTable : TableBase
    {
        /// <summary>
        /// 코드 시작
        /// </summary>
        private const int CODE_MIN = 1;
        /// <summary>
        /// 코드 마지막
        /// </summary>
        private const int CODE_MAX = 999;
        /// <summary>
        /// 테이블이름
        /// </summary>
        private const string MAST_TABLE_NAME = "product_category";
        /// <summary>
        /// 키필드
        /// </summary>
        private const string MAST_TABLE_PK = "code";

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db">database객체</param>
        public ProductCategoryTable(Database _db)
            : base(_db, MAST_TABLE_NAME, MAST_TABLE_PK, true)
        {
        }

        /// <summary>
        /// 신규 저장
        /// </summary>
        /// <param name="_dtRow">데이터행객체</param>
        /// <param name="_isCheckedValidity">검사선행여/weyoaaodlrh zmsi</param>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Validation is skipped only when the caller says it already ran. A failed check
            // returns before any code is allocated or written.
            if (!_isCheckedValidity && !this.IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }
            //최종 저장할 코드값 설정(1부터 999까지 )
            int newCode = GetNewCode(_dtRow, CODE_MAX, "");

            // Any result of zero or below from GetNewCode is treated as failure, and nothing is
            // written.
            if (newCode <= 0)
            {
                return false;
            }

            // The insert uses newCode as the key. The row's own code column is not written.
            if (!InsertProdductCategoryTable(_dtRow, newCode))
            {
                return false;
            }

            // Only level-2 rows are linked to offices. The link takes the code from the row's code
            // column, not from newCode.
            if (_dtRow["lv"].ToString() == "2")
            {
                SaveOfficeXProductCategory(_dtRow);
            }
            
            return true;
        }

        /// <summary>
        /// 상품 테이블에 입력
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_code"></param>
        /// <returns></returns>
        private bool InsertProdductCategoryTable(DataRow _dtRow, int _code)
        {
            string sSql = String.Empty;

            StringBuilder sbFieldValues = new StringBuilder();

            // The column list fixes the order of the appended values below. The parenthesis opened
            // here is closed after the last value.
            sSql = String.Format("INSERT INTO  {0} (code, parent_code, code2, name, lv, cate1_name, cate2_name, remarks, data_created, data_creator, data_updater) VALUES (", MAST_TABLE_NAME);

            m_db.InsertAppendN(sbFieldValues, _code);
            // A parent_code of 0 marks a top-level category and is stored as SQL null. int.Parse
            // throws if the column is DBNull or empty, because DBNull.ToString() gives "".
            if (int.Parse(_dtRow["parent_code"].ToString()) == 0)
            {
                m_db.InsertAppendN(sbFieldValues, "null");
            }
            else
            {
                m_db.InsertAppendN(sbFieldValues, _dtRow["parent_code"]);
            }
            m_db.InsertAppendA(sbFieldValues, _dtRow["code2"]);
            m_db.InsertAppendA(sbFieldValues, _dtRow["name"]);
            m_db.InsertAppendN(sbFieldValues, _dtRow["lv"]);
            m_db.InsertAppendA(sbFieldValues, _dtRow["cate1_name"]);
            m_db.InsertAppendA(sbFieldValues, _dtRow["cate2_name"]);
            m_db.InsertAppendA(sbFieldValues, _dtRow["remarks"]);
            // data_created is taken from the database clock through NOW(), not from the row.
            m_db.InsertAppendN(sbFieldValues, "NOW()");
            m_db.InsertAppendN(sbFieldValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbFieldValues, _dtRow["data_updater"]);

            sbFieldValues.Append(")");
            sSql += sbFieldValues.ToString();

            // Success needs at least one affected row.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 수정 저장
        /// </summary>
        /// <param name="_dtRow">데이터행객체</param>
        /// <param name="_isCheckedValidity">검사선행여/weyoaaodlrh zmsi</param>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Same rule as InsertRow: validation runs unless the caller already ran it.
            if (!_isCheckedValidity && !this.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            // The category row is written before its descendants. If the cascade below fails, this
            // update has already been executed and stays in place.
            if (!UpdateProductCategoryTable(_dtRow))
            {
                return false;
            }

            if (!UpdateProductCategoryItemTable(_dtRow))
            {
                return false;
            }

            return true;
        }

        private bool UpdateProductCategoryTable(DataRow _dtRow)
        {
            string sSql = String.Empty;

            StringBuilder sbUpdateFields = new StringBuilder();

            sSql = String.Format("UPDATE product_category SET ");

            // Only the name, cate1_name, cate2_name, remarks and updater columns are set. The
            // code, parent_code, code2 and lv columns keep their inserted values.
            m_db.UpdateAppendA(sbUpdateFields, _dtRow, "name");
            m_db.UpdateAppendA(sbUpdateFields, _dtRow, "cate1_name");
            m_db.UpdateAppendA(sbUpdateFields, _dtRow, "cate2_name");
            m_db.UpdateAppendA(sbUpdateFields, _dtRow, "remarks");
            m_db.UpdateAppendN(sbUpdateFields, _dtRow, "data_updater");

            // The key is placed without quotes, so code is compared as a number.
            sbUpdateFields.AppendFormat(" WHERE {0}={1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);

            sSql += sbUpdateFields.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }
            return true;
        }

        private bool UpdateProductCategoryItemTable(DataRow _dtRow)
        {
            // lv picks which name column of the descendants receives the new name. Level-2 rows,
            // or any other lv value, skip the cascade and return true.
            string sLav = _dtRow["lv"].ToString();

            if (sLav == "0")
            {
                string sSql = String.Empty;
                string sWhere = String.Empty;
                
                StringBuilder sbUpdateFields = new StringBuilder();

                sSql = String.Format("UPDATE product_category SET ");
                
                // The WHERE keeps the children of the level-0 category (parent_code = code) plus
                // the children of those children. It does this through a union wrapped in derived
                // table a. Both {0} placeholders are filled on the AppendFormat below.
                sWhere = "  where ";
                sWhere += " code in ( ";
                sWhere += " select a.code from ( ";
                sWhere += " select code from product_category ";
                sWhere += " where ";
                sWhere += " parent_code in ( ";
                sWhere += " select code from product_category ";
                sWhere += " where  ";
                sWhere += " code in (select code from product_category ";
                sWhere += " where ";
                sWhere += " parent_code = {0})) ";
                sWhere += " union all ";
                sWhere += " select code from product_category ";
                sWhere += " where ";
                sWhere += " code in (select code from product_category ";
                sWhere += " where ";
                sWhere += " parent_code = {0})) a) ";

                // Single quotes are doubled so the name fits inside a SQL string literal. For
                // example, O'Neil becomes O''Neil.
                sbUpdateFields.AppendFormat(" {0} = '{1}'", "cate1_name", _dtRow["name"].ToString().Replace("'", "''"));
                // sWhere is used as a format string, so both {0} occurrences become this
                // category's code.
                sbUpdateFields.AppendFormat(sWhere, _dtRow[MAST_TABLE_PK]);

                sSql += sbUpdateFields.ToString();

                // Only a negative result counts as failure here. A category without children
                // updates zero rows, and that is still a success.
                if (m_db.ExecuteNonQuery(sSql) < 0)
                {
                    return false;
                }
            }
            else if (sLav == "1")
            {
                string sSql = String.Empty;
                StringBuilder sbUpdateFields = new StringBuilder();

                sSql = String.Format("UPDATE product_category SET ");

                // For a level-1 category, only its direct children carry its name, in cate2_name.
                sbUpdateFields.AppendFormat(" {0} = '{1}'", "cate2_name", _dtRow["name"].ToString().Replace("'", "''"));
                sbUpdateFields.AppendFormat(" WHERE {0}={1}", "parent_code", _dtRow[MAST_TABLE_PK]);

                sSql += sbUpdateFields.ToString();

                if (m_db.ExecuteNonQuery(sSql) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <param name="_code">키필드</param>
        /// <param name="_isCheckedValidity">검사선행여/weyoaaodlrh zmsi</param>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !this.IsValidDelete(_code))
            {
                return false;
            }

            // A delete that removes no row shows the failure message and returns false.
            if (m_db.ExecuteDeleteN(MAST_TABLE_NAME, MAST_TABLE_PK, _code) <= 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제 검사
        /// </summary>
        /// <param name="_code">키필드</param>
        public override bool IsValidDelete(string _code)
        {
            // The base checks run first; the checks below are added on top of them.
            if (!base.IsValidDelete(_code))
            {
                return false;
            }

            // 1번은 삭제 못함
            if (_code == "1")
            {
                // Code 1 is rejected with a message box, before any reference check runs.
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            // 다른 테이블 참조 검사
            string[,] additionalTables = new string[,] {
                { "product_m", "prod_cate_code", "상품관리" },
                { MAST_TABLE_NAME, "parent_code", "상품 분류" },
                { "product_category_dc", "prod_cate_code", "상품 분류별 할인" },
                { "customer_x_product_category", "prod_cate_code", "거래처별 상품 소분류 지정" }
            };

            // Each entry gives a table, its referencing column and a display label. The
            // product_category/parent_code entry blocks deleting a category that still has child
            // categories.
            if (!this.IsOkForeignKeyChecks(_code, additionalTables, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 입력폼 검사
        /// </summary>
        /// <param name="_saveMode">신규/수정</param>
        /// <param name="_dtRow">저장할행</param>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            // 검사
            if (!this.IsValidFieldMaxLength(_dtRow))
            {
                return false;
            }

            // The name is required, and must be unique according to IsValidCaseUniq with the flags
            // given.
            if (!IsValidCaseRequired("상품분류명", "name", _dtRow)) return false;
            if (!IsValidCaseUniq("상품명", "name", _dtRow, true, true, _saveMode)) return false;
            
            // A new row's code is checked for range (1..999) and uniqueness only when one was
            // entered. A DBNull code skips both checks.
            if (_saveMode == SaveMode.ADDNEW)
            {
                // 신규 일때는 코드도 같이 검사
                if (_dtRow[this.KeyField] != DBNull.Value)
                {
                    if (!IsValidCaseRange("코드", this.KeyField, _dtRow, CODE_MIN, CODE_MAX)) return false;
                    if (!IsValidCaseUniq("코드", this.KeyField, _dtRow, false, false, _saveMode)) return false;
                }
            }

            return true;
        }

        private bool IsValidFieldMaxLength(DataRow _dtRow)
        {
            // Length limits: name 50, remarks 100.
            if (!IsValidCaseMaxLength("상품명", "name", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;
            
            return true;
        }

        /// <summary>
        /// 신규 추가된행
        /// </summary>
        /// <param name="_dtTable">상품신규테이블</param>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // This adds no behaviour beyond the base row creation.
            return base.GetNewRow(_dtTable);
        }



        /// <summary>
        /// 새 분류의 code2 (아래 NewCode2). _parentCode 는 상위 분류의 코드 (lv 0 은 쓰지 않음)
        /// </summary>
        public string GetNewCode2(int _lv, int _parentCode)
        {
            // Every category's code and code2 are loaded in one query. The parent lookup and the
            // maximum search below run in memory.
            DataTable dt = m_db.GetDataTable("SELECT code, code2 FROM product_category", true, false);
            // If the query returns no table, the method returns null.
            if (dt == null)
                return null;

            string prefix = string.Empty;
            // Level 0 has no prefix, so _parentCode is ignored there. For levels 1 and 2, the
            // prefix is the first 3 or 6 characters of the parent's code2.
            if (_lv > 0)
            {
                // If no row has the parent code, the method returns null. Convert.ToInt32 runs on
                // every code until a match is found.
                DataRow parent = dt.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["code"]) == _parentCode);
                if (parent == null)
                    return null;
                // Substring throws when the parent's code2 is shorter than 3*_lv characters.
                prefix = parent["code2"].ToString().Substring(0, 3 * _lv);
            }

            return NewCode2(_lv, prefix, dt.Rows.Cast<DataRow>().Select(r => r["code2"].ToString()));
        }

        /// <summary>
        /// code2 는 9자리로 단계(lv 0~2)마다 3자리씩이다. 새 분류는 상위 분류의 앞자리(3*lv) 뒤에 같은 상위 아래에서
        /// 가장 큰 번호 + 1 을 붙이고 나머지를 0 으로 채운다. (예: 013000000 아래 첫 분류는 013001000)
        /// </summary>
        public static string NewCode2(int _lv, string _prefix, IEnumerable<string> _code2s)
        {
            // Only nine-character code2 values starting with the prefix count. The three digits at
            // this level's position are parsed, and an empty set gives 0. Example: lv 1, prefix
            // "013", rows "013000000" and "013002000" give slices 0 and 2, so the maximum is 2.
            int last = _code2s.Where(c => c.Length == 9 && c.StartsWith(_prefix))
                .Select(c => int.Parse(c.Substring(3 * _lv, 3))).DefaultIfEmpty(0).Max();

            // Continuing the example, the result is "013" + "003" + "000" = "013003000". For lv 0
            // the result is the largest first segment + 1, followed by "000000". An lv above 2
            // makes the padding count negative, and the string constructor throws.
            return _prefix + (last + 1).ToString("000") + new string('0', 6 - 3 * _lv);
        }

        /// <summary>
        /// 상품분류명을 반환
        /// </summary>
        public static string GetName(string _code, Database _db)
        {
            int iCode;
            // A non-numeric code returns an empty string without querying the database. Only the
            // parsed integer reaches the SQL.
            if (!int.TryParse(_code, out iCode))
            {
                return string.Empty;
            }
            string sSql = String.Format("select name from {0} where code = {1}", MAST_TABLE_NAME, iCode);
            return _db.ExecuteScalar(sSql, false);
        }

        /// <summary>
        /// 콤보박스 초기화를 위한 데이터반환 객체
        /// </summary>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(bool bOfficeXP = true, int _iOcode = -1)
        {
            bool bbOfficeXP = false;
            string sSql;
            int iOcode;

            // -1 means the logged-in user's office.
            if (_iOcode == -1)
            {
                iOcode = GVar.LoginUser.OfficeCode;
            }
            else
            {
                iOcode = _iOcode;
            }

            // The office filter applies only when three things hold: the caller allows it, the
            // config flag parses as true, and the office has at least one assignment row.
            // bool.Parse throws on any stored value other than True or False.
            if(bOfficeXP == true)
            {
                if(bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false)))
                {
                    bbOfficeXP = GetOfficeXProudctCateogry(iOcode);
                }
            }

            FillComboBoxUtil.FillComboBoxData retData = new FillComboBoxUtil.FillComboBoxData();
            sSql = "";
            // The filtered list keeps the office's assigned categories. It adds the level-0 and
            // level-1 rows whose first 3 or 6 code2 characters match those categories, so every
            // assigned item keeps its ancestors.
            if (bbOfficeXP == true)
            {
                sSql = " SELECT ";
                // code2_sub is the code2 prefix for the row's level. Its display text is indented
                // by two spaces per level and led by that level's three digits. Example: lv 1,
                // code2 "013002000", name X gives "013002" and "  002 X".
                sSql += " SWITCH(a.lv = 0, LEFT(a.code2,3), a.lv = 1, LEFT(a.code2,6), a.lv = 2, a.code2) AS code2_sub,  ";
                sSql += " SWITCH(a.lv = 0, LEFT(a.code2,3) & ' ' & name, a.lv = 1, '  ' & MID(a.code2,4,3) & ' ' & name, a.lv = 2, '    ' & RIGHT(a.code2,3) & ' ' & name) as name   ";
                sSql += " FROM product_category as a";
                sSql += " INNER JOIN ( ";
                sSql += " select prod_cate_code as code from office_x_product_category where ocode = " + iOcode;
                sSql += " UNION ALL ";
                sSql += " SELECT code ";
                sSql += " FROM product_category ";
                sSql += " WHERE ";
                sSql += " LEFT(code2,3) IN ( ";
                sSql += " SELECT ";
                sSql += " LEFT(code2,3) ";
                sSql += " FROM product_category ";
                sSql += " WHERE code IN ( ";
                sSql += " select prod_cate_code as code from office_x_product_category where ocode = " + iOcode;
                sSql += " )) AND lv = 0  ";
                sSql += " UNION ALL ";
                sSql += " SELECT code ";
                sSql += " FROM product_category ";
                sSql += " WHERE ";
                sSql += " LEFT(code2,6) IN ( ";
                sSql += " SELECT ";
                sSql += " LEFT(code2,6) ";
                sSql += " FROM product_category ";
                sSql += " WHERE code IN ( ";
                sSql += " select prod_cate_code as code from office_x_product_category where ocode = " + iOcode;
                sSql += " )) AND lv = 1) AS b on a.code = b.code ";
                // Sorting by code2_sub puts each parent directly before its children: "013" sorts
                // before "013002", which sorts before "013002001".
                sSql += " ORDER BY 1 ";
            }
            else
            {
                sSql = " SELECT  ";
                sSql += " SWITCH(lv = 0, LEFT(code2,3), lv = 1, LEFT(code2,6), lv = 2, code2) AS code2_sub,  ";
                sSql += " SWITCH(lv = 0, LEFT(code2,3) & ' ' & name, lv = 1, '  ' & MID(code2,4,3) & ' ' & name, lv = 2, '    ' & RIGHT(code2,3) & ' ' & name) as name   ";
                sSql += " FROM product_category  ";
                sSql += " ORDER BY 1  ";
            }

            // Only FullSql is set, together with the value and display columns it returns.
            retData.FullSql = sSql;
            retData.ValueField = "code2_sub";
            retData.DisplayField = "name";

            return retData;
        }


        /// <summary>
        /// 지정된 거래처소분류만 콤보박스에 출력하도록 처리
        /// </summary>
        /// <param name="_ccode"></param>
        /// <param name="_biztype"></param>
        /// <returns></returns>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData_CustPCategory(int _ccode, int _biztype, int _iOcode = -1)
        {
            bool bbOfficeXP = false;
            string sSql;
            int iOcode;

            if (_iOcode == -1)
            {
                iOcode = GVar.LoginUser.OfficeCode;
            }
            else
            {
                iOcode = _iOcode;
            }

            // Unlike GetFillComboBoxData, there is no caller switch here. The config flag is
            // always consulted.
            if (bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", "False", false)))
            {
                bbOfficeXP = GetOfficeXProudctCateogry(iOcode);
            }

            FillComboBoxUtil.FillComboBoxData retData = new FillComboBoxUtil.FillComboBoxData();

            // The list holds the categories assigned to customer _ccode for _biztype, plus their
            // level-0 and level-1 ancestors. The ancestors are matched by code2 prefix, as in
            // GetFillComboBoxData.
            sSql = " SELECT  ";
            sSql += " SWITCH(a.lv = 0, LEFT(a.code2,3), lv = 1, LEFT(a.code2,6), a.lv = 2, a.code2) AS code2_sub,  ";
            sSql += " SWITCH(a.lv = 0, LEFT(a.code2,3) & ' ' & name, a.lv = 1, '  ' & MID(a.code2,4,3) & ' ' & name, a.lv = 2, '    ' & RIGHT(a.code2,3) & ' ' & a.name) as name   ";
            sSql += " FROM product_category as a ";
            sSql += " INNER JOIN ( ";
            sSql += " select a.prod_cate_code as code from customer_x_product_category as a ";

            if(bbOfficeXP == true)
            {
                // When office filtering is on, each of the three customer subqueries is joined to
                // the office's assignments. This keeps only categories assigned to both the
                // customer and the office.
                sSql += " inner join office_x_product_category as b on a.prod_cate_code = b.prod_cate_code and b.ocode = " + iOcode;
            }

            sSql += " where a.ccode = " + _ccode + " and a.biztype = " + _biztype;
            sSql += " union all ";
            sSql += " select code from product_category ";
            sSql += " where ";
            sSql += " left(code2,3) in (select left(code2,3)from product_category where code in  ";
            sSql += " (select a.prod_cate_code from customer_x_product_category as a ";
            if(bbOfficeXP == true)
            {
                sSql += " inner join office_x_product_category as b on a.prod_cate_code = b.prod_cate_code and b.ocode = " + iOcode;
            }
            sSql += " where a.ccode = " + _ccode + " and a.biztype = " + _biztype;
            sSql += " )) ";
            sSql += " and lv = 0 ";
            sSql += " union all ";
            sSql += " select code from product_category ";
            sSql += " where ";
            sSql += " left(code2,6) in (select left(code2,6)from product_category where code in  ";
            sSql += " (select a.prod_cate_code from customer_x_product_category as a ";
            if (bbOfficeXP == true)
            {
                sSql += " inner join office_x_product_category as b on a.prod_cate_code = b.prod_cate_code and b.ocode = " + iOcode;
            }
            sSql += " where a.ccode = " + _ccode + " and a.biztype = " + _biztype;
            sSql += " )) ";
            sSql += " and lv = 1 ";
            sSql += " )";

            sSql += " as b ON a.code = b.code";
            // The ORDER BY repeats the code2_sub expression, so parents sort before their
            // children.
            sSql += " order by SWITCH(a.lv = 0, LEFT(a.code2,3), a.lv = 1, LEFT(a.code2,6), a.lv = 2, a.code2) ";


            retData.FullSql = sSql;
            retData.ValueField = "code2_sub";
            retData.DisplayField = "name";

            return retData;
        }

        /// <summary>
        /// 사업장별 상품 소분류 지정을 사용하는 옵션인지 확인
        /// </summary>
        /// <returns></returns>
        public static bool GetOfficeXProudctCateogry(int _iOcode = -1)
        {
            string sSql = string.Empty;
            int iOcode;
            DataTable dt = null;

            if (_iOcode == -1)
            {
                iOcode = GVar.LoginUser.OfficeCode;
            }
            else
            {
                iOcode = _iOcode;
            }
            // The office counts as using assignments if it has any row. A null table or zero rows
            // gives false.
            sSql = "select * from office_x_product_category where ocode = " + iOcode;

            dt = GVar.Db.GetDataTable(sSql, true, false);

            if (dt == null)
            {
                return false;
            }
            if (dt.Rows.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 신규 상품 분류 추가시 통합영업사업장 모두에 상품분류 추가
        /// </summary>
        /// <param name="_dtRow"></param>
        private static void SaveOfficeXProductCategory(DataRow _dtRow)
        {
            string sSql = string.Empty;
            DataTable dt = null;

            // MAST_TABLE_PK is "code", so this reads each office's code column.
            sSql = " select " + MAST_TABLE_PK + " from offices";

            dt = GVar.Db.GetDataTable(sSql, true, false);

            // Every office is visited. Offices that already hold this category are skipped through
            // the count query.
            for(int i = 0; i < dt.Rows.Count; i++)
            {
                sSql = "select count(*) from office_x_product_category";
                sSql += " where";
                sSql += " ocode = " + dt.Rows[i][MAST_TABLE_PK];
                sSql += " and prod_cate_code = " + _dtRow[MAST_TABLE_PK];

                // The count check keeps the (ocode, prod_cate_code) pair from being inserted
                // twice.
                if(int.Parse(GVar.Db.ExecuteScalar(sSql, false)) == 0)
                {
                    sSql = "";

                    sSql += " INSERT INTO office_x_product_category ";
                    sSql += "  (ocode, prod_cate_code, data_created, data_creator) ";
                    sSql += "  VALUES ( ";
                    sSql += dt.Rows[i][MAST_TABLE_PK];
                    sSql += ", " + _dtRow[MAST_TABLE_PK];
                    sSql += ", NOW()";
                    // The creator is the logged-in user, not the row's data_creator. The insert
                    // result below is not checked.
                    sSql += ", " + GVar.LoginUser.UserCode;
                    sSql += ")";

                    GVar.Db.ExecuteNonQuery(sSql);
                }
            }
        }

        /// <summary>
        /// 상품 소분류 최소값 불러옴
        /// </summary>
        /// <returns></returns>
        public static string GetCateGoryMinValue()
        {
            string sSql = string.Empty;
            string sValue = "-1";
            DataTable dt = null;

            sSql = "";
            sSql += " select ";
            // MIN over no level-2 rows is null, and IIF maps that to -1.
            sSql += " IIF(ISNULL(min(code)), -1, min(code)) as ret ";
            sSql += " from product_category ";
            sSql += " where ";
            sSql += " lv = 2 ";

            dt = GVar.Db.GetDataTable(sSql, true, false);

            // "-1" is returned when the query fails. It is also returned when the result does not
            // have exactly one row.
            if (dt == null)
            {
                return sValue;
            }
            else if (dt.Rows.Count == 1)
            {
                sValue = dt.Rows[0]["ret"].ToString();
            }

            return sValue;
        }
    }
}
