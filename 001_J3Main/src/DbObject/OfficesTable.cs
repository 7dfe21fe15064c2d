using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using MjLib.DB;
using static J3Main.Modules.FillComboBoxUtil;
using J3Main.BaseClasses;
using System.IO;
using System.Windows.Controls;
using System.Text;

namespace J3Main.DbObject
{
    /// <summary>
    /// 사업장 테이블
    /// 
    /// 유니크 컬럼 목록 : 상호명!, 사업자번호
    /// </summary>
    class OfficesTable : TableBase
    {
        #region 테이블 구조적 속성 및 상수

        /// <summary>
        /// 테이블 명
        /// </summary>
        private const string TABLE_NAME = "offices";

        /// <summary>
        /// 코드 컬럼명
        /// 주 : KeyField 컬럼명과 같아야 함!
        /// </summary>
        private const string CODE_FIELD = "code";
        /// <summary>
        /// 코드를 숫자로 변환 시 최소값
        /// </summary>
        private const int CODE_MIN = 1;
        /// <summary>
        /// 코드를 숫자로 변환 시 최대값
        /// </summary>
        private const int CODE_MAX = 9999;

        #endregion

        /// <summary>
        /// 전체 자료의 수
        /// </summary>
        private static int m_countAll = -1;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db"></param>
        public OfficesTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        /// <summary>
        /// 신규 자료 입력
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity">미리 체크가 되었으면 true, 아직 안되었으면 false</param>
        /// <returns></returns>
        public override bool InsertRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // 입력 오류를 제대로 처리 못한 경우
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // 컬럼 코드 자동 채번
            int newCode = GetNewCode(_dtRow, CODE_MAX);
            // A code of zero or less counts as failure, so nothing is inserted and no child rows
            // are created.
            if (newCode <= 0)
                return false;

            // 쿼리문 생성
            string sql;
            // sql holds the column list and sbSql the VALUES list. Values are matched to columns
            // by position, so each append below must keep the same order as the columns above.
            StringBuilder sbSql = new StringBuilder();

            //{ //[BEGIN] INSERT INTO offices 쿼리문 구문

            sql = String.Concat(
                "INSERT INTO offices (",

                    "code, ",
                    "office_cate_code, ",
                    "comp_name, ",
                    "ceo_name, ",
                    "comp_sn, ",
                    "sub_comp_sn, ",
                    "zipcode, ",
                    "addr_m, ",
                    "addr_d, ",
                    "biz_status, ",
                    "biz_item, ",
                    "telno1, ",
                    "telno2, ",
                    "faxno, ",
                    "hpno, ",
                    "opendate, ",
                    "hidden, ",
                    "remarks, ",
                    "email, ",
                    "tax_charge_name, ",
                    "tax_charge_hpno, ",
                    "tax_charge_email, ",
                    "seal_img1, ",
                    "seal_img1_type, ",
                    "data_created, ",
                    "data_creator, ",
                    "data_updater",

                ") VALUES ("
            );


            m_db.InsertAppendN(sbSql, newCode);                    // code
            m_db.InsertAppendN(sbSql, _dtRow["office_cate_code"]);    // office_cate_code
            m_db.InsertAppendA(sbSql, _dtRow["comp_name"]);        // comp_name
            m_db.InsertAppendA(sbSql, _dtRow["ceo_name"]);         // ceo_name
            m_db.InsertAppendA(sbSql, _dtRow["comp_sn"]);          // comp_sn
            m_db.InsertAppendA(sbSql, _dtRow["sub_comp_sn"]);      // sub_comp_sn
            m_db.InsertAppendA(sbSql, _dtRow["zipcode"]);          // zipcode
            m_db.InsertAppendA(sbSql, _dtRow["addr_m"]);           // addr_m
            m_db.InsertAppendA(sbSql, _dtRow["addr_d"]);           // addr_d
            m_db.InsertAppendA(sbSql, _dtRow["biz_status"]);       // biz_status
            m_db.InsertAppendA(sbSql, _dtRow["biz_item"]);         // biz_item
            m_db.InsertAppendA(sbSql, _dtRow["telno1"]);           // telno1
            m_db.InsertAppendA(sbSql, _dtRow["telno2"]);           // telno2
            m_db.InsertAppendA(sbSql, _dtRow["faxno"]);            // faxno
            m_db.InsertAppendA(sbSql, _dtRow["hpno"]);             // hpno
            m_db.InsertAppendD(sbSql, _dtRow["opendate"]);         // opendate
            m_db.InsertAppendN(sbSql, _dtRow["hidden"]);           // hidden
            m_db.InsertAppendA(sbSql, _dtRow["remarks"]);          // remarks
            m_db.InsertAppendA(sbSql, _dtRow["email"]);            // email
            m_db.InsertAppendA(sbSql, _dtRow["tax_charge_name"]);  // tax_charge_name
            m_db.InsertAppendA(sbSql, _dtRow["tax_charge_hpno"]);  // tax_charge_hpno
            m_db.InsertAppendA(sbSql, _dtRow["tax_charge_email"]); // tax_charge_email
            // The seal image is not written into the SQL text. This placeholder is bound to the
            // parameter created below, and the two names must match.
            m_db.InsertAppendN(sbSql, "@seal_img1");               // seal_img1
            m_db.InsertAppendA(sbSql, _dtRow["seal_img1_type"]);   // seal_img1_type
            // NOW() goes through the same N variant as the numbers, so the database fills
            // data_created itself.
            m_db.InsertAppendN(sbSql, "NOW()");                    // data_created
            m_db.InsertAppendN(sbSql, _dtRow["data_creator"]);     // data_creator
            m_db.InsertAppendN(sbSql, _dtRow["data_updater"]);     // data_updater

            sbSql.Append(")");

            sql += sbSql.ToString();

            //} //[END] INSERT INTO offices 쿼리문 구문

            // DB 파라미터를 설정
            DbParameter[] sp = new DbParameter[1];
            // Binds the row's seal_img1 value to the placeholder in the VALUES list.
            sp[0] = m_db.CreateDbParameter("@seal_img1", _dtRow["seal_img1"]);

            // 신규 등록
            if (m_db.ExecuteNonQuery(sql, sp) <= 0)
                return false;

            // 자료가 추가 되었으니...
            GetCountAll(m_db, true);


            //{ //[BEGIN] 사업장에 속해 있는 자식 테이블 세팅

            CreateProductDetail(newCode);                                     // 제품(군)부 테이블
            // The child rows are created only after the offices row exists, because both use
            // newCode as their office code. Their results are not checked, so InsertRow returns
            // true once the offices row is written, even if the price copy or the default
            // storehouse fails.
            CreateDefaultStoreHouse(newCode, _dtRow);                         // 기본 창고 설정

            //} //[END] 사업장에 속해 있는 자식 테이블 세팅


            return true;
        }

        /// <summary>
        /// [제품(군)부]테이블에 빈 항목 생성
        /// </summary>
        /// <param name="_newCode"></param>
        /// <returns></returns>
        private bool CreateProductDetail(int _newCode)
        {
            // Copies every product_d row of office 1, the head office, to the new office, keeping
            // pcode, prices, charge code, hidden flag and updater. For example, 120 rows under
            // ocode 1 give 120 new rows under the new code. If office 1 has none, zero rows are
            // inserted, and the < 0 test below still counts that as success.
            string sqlItem1 = string.Concat(
                "INSERT INTO product_d ",
                    "(pcode, ocode, buyprice, saleprice, baseprice, sale_charge_code, hidden, data_updater)"

                    // 본점
                    + " SELECT pcode, " + _newCode.ToString() + ", buyprice, saleprice, baseprice, sale_charge_code, hidden, data_updater"

                    + " FROM product_d WHERE ocode = 1");

            // 실행
            if (m_db.ExecuteNonQuery(sqlItem1) < 0)
                return false;


            return true;
        }

        /// <summary>
        /// 사업장에 속해 있는 기본 창고를 설정
        /// </summary>
        /// <param name="_officeCode"></param>
        /// <param name="_officeDtRow"></param>
        /// <returns></returns>
        private bool CreateDefaultStoreHouse(int _officeCode, DataRow _officeDtRow)
        {
            // 창고 테이블 핸들러
            StoreHousesTable tableHandle = new StoreHousesTable(m_db);

            // 테이블 구조만 가져오도록 빈 테이블을 복사함
            DataTable dt = m_db.GetEmptyDataTable("storehouses");

            // 빈 dt에 테이블 구조를 보여주는 빈 row 추가
            tableHandle.GetNewRow(dt);


            // 부모 코드를 대입하고
            tableHandle.Office_code = _officeCode;

            // dt에 있는 빈 row를 변수에 대입시키는 등 작업하고
            DataRow wDr = dt.Rows[0];

            // 사업장 이름으로 창고 이름 설정
            TableBase.ChangedAssign(wDr, "name", _officeDtRow["comp_name"].ToString() + " 창고");


            // 데이터 입력 시 무결성 검사
            bool okOrBack = tableHandle.IsValidInput(SaveMode.ADDNEW, wDr);
            // When validation fails, the offices row and the copied prices already exist. This
            // path only shows a message and returns false.
            if (okOrBack == false)
            {
                string ingMsg = String.Concat(
                    "기본 창고 생성 실패!"
                    );

                // 검사에서 걸러지지 못한 오류라면 메시지를 보여준다.
                if (tableHandle.LastInvalidErrMessage != string.Empty)
                    ingMsg += "\n\n" + tableHandle.LastInvalidErrMessage;

                // 메시징!
                MessageBox.Show(ingMsg);

                return false;
            }

            // 등록자 표기!
            wDr["data_creator"] = _officeDtRow["data_creator"].ToString();
            // A new storehouse takes the office's creator as both its creator and its updater.
            wDr["data_updater"] = _officeDtRow["data_creator"].ToString();

            // 성공했으면, 실제 DB에 넣는다
            if (tableHandle.InsertRow(wDr, true) == false)
                return false;


            return true;
        }


        /// <summary>
        /// 자료 갱신
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity">미리 체크가 되었으면 true, 아직 안되었으면 false</param>
        /// <returns></returns>
        public override bool UpdateRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // 입력 오류를 제대로 처리 못한 경우
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            // 쿼리문 생성
            string sql;
            StringBuilder sbSql = new StringBuilder();


            //{ //[BEGIN] UPDATE offices 쿼리문 구문

            sql = "UPDATE offices SET ";


            m_db.UpdateAppendN(sbSql, _dtRow, "office_cate_code");    // office_cate_code
            m_db.UpdateAppendA(sbSql, _dtRow, "comp_name");        // comp_name
            m_db.UpdateAppendA(sbSql, _dtRow, "ceo_name");         // ceo_name
            m_db.UpdateAppendA(sbSql, _dtRow, "comp_sn");          // comp_sn
            m_db.UpdateAppendA(sbSql, _dtRow, "sub_comp_sn");      // sub_comp_sn
            m_db.UpdateAppendA(sbSql, _dtRow, "zipcode");          // zipcode
            m_db.UpdateAppendA(sbSql, _dtRow, "addr_m");           // addr_m
            m_db.UpdateAppendA(sbSql, _dtRow, "addr_d");           // addr_d
            m_db.UpdateAppendA(sbSql, _dtRow, "biz_status");       // biz_status
            m_db.UpdateAppendA(sbSql, _dtRow, "biz_item");         // biz_item
            m_db.UpdateAppendA(sbSql, _dtRow, "telno1");           // telno1
            m_db.UpdateAppendA(sbSql, _dtRow, "telno2");           // telno2
            m_db.UpdateAppendA(sbSql, _dtRow, "faxno");            // faxno
            m_db.UpdateAppendA(sbSql, _dtRow, "hpno");             // hpno
            m_db.UpdateAppendD(sbSql, _dtRow, "opendate");         // opendate
            m_db.UpdateAppendN(sbSql, _dtRow, "hidden");           // hidden
            m_db.UpdateAppendA(sbSql, _dtRow, "remarks");          // remarks
            m_db.UpdateAppendA(sbSql, _dtRow, "email");            // email
            m_db.UpdateAppendA(sbSql, _dtRow, "tax_charge_name");  // tax_charge_name
            m_db.UpdateAppendA(sbSql, _dtRow, "tax_charge_hpno");  // tax_charge_hpno
            m_db.UpdateAppendA(sbSql, _dtRow, "tax_charge_email"); // tax_charge_email
            // Unlike the other columns, this one does not read a row column by name. It always
            // sets seal_img1 from the @seal_img1 parameter, so every update writes the image with
            // whatever the row holds.
            m_db.UpdateAppendN(sbSql, "seal_img1", "@seal_img1");    // seal_img1
            m_db.UpdateAppendA(sbSql, _dtRow, "seal_img1_type");   // seal_img1_type
            m_db.UpdateAppendN(sbSql, _dtRow, "data_updater");     // data_updater

            // The key value goes into the SQL text as the row holds it. KeyField must name the
            // same column as CODE_FIELD.
            sbSql.AppendFormat(" WHERE {0}={1}", this.KeyField, _dtRow[KeyField]);
            //} //[END] UPDATE offices 쿼리문 구문


            sql += sbSql.ToString();

            // DB 파라미터를 설정
            DbParameter[] sp = new DbParameter[1];
            // Uses the same parameter name as the placeholder in the SET list above.
            sp[0] = m_db.CreateDbParameter("@seal_img1", _dtRow["seal_img1"]);
            
            // 갱신
            if (m_db.ExecuteNonQuery(sql, sp) <= 0)
                return false;

            return true;

        }

        /// <summary>
        /// 자료삭제
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_isCheckedValidity">미리 체크가 되었으면 true, 아직 안되었으면 false</param>
        /// <returns></returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // 잘못된 입력 감지
            if (!_isCheckedValidity && !IsValidDelete(_code))
                return false;


            // 사업장 코드는 숫자로만 쿼리에 사용
            int officeCode;
            // As in IsValidDelete, a non-numeric code becomes 0, and only the integer is put into
            // the query.
            int.TryParse(_code, out officeCode);

            // 창고 리스트 : 사업장에 소속돼 있으면서 소속된 사업장이 하나 밖에 없는 경우
            string sql = "SELECT a.scode FROM office_x_storehouse a " +
                "INNER JOIN (SELECT scode FROM office_x_storehouse GROUP BY scode HAVING COUNT(*) = 1) b ON a.scode = b.scode " +
                "WHERE a.ocode = " + officeCode.ToString();

            // This is the same selection as in IsValidDelete: only storehouses whose sole link in
            // office_x_storehouse is this office. Each DeleteRow below is told the check is done,
            // since IsValidDelete covered these storehouses unless the caller skipped it.
            DataTable dt = m_db.GetDataTable(sql, true, false);

            if (dt != null)
            {
                // 창고 테이블 핸들러
                StoreHousesTable tableHandle = new StoreHousesTable(m_db);

                // 창고 갯수만큼 돌면서
                foreach (DataRow dr in dt.Rows)
                {
                    // 위에서 IsValidDelete(..) 항목에서 이미 한번 검사했기 때문에 다시 팝업 메시지를 보여줄 필요는 없다.
                    bool okOrBack = tableHandle.DeleteRow(
                        dr["scode"].ToString(),   // 창고 코드
                        true                      // 이미 검사함 표시
                        );
                    // The first storehouse that cannot be removed stops the whole delete before
                    // any ocode table below or the office row is touched.
                    if (okOrBack == false)
                    {
                        MessageBox.Show("사업장에 소속된 창고를 삭제할 수 없습니다." + "\n" + "\n" + "창고 삭제가 가능해야 사업장을 삭제 할 수 있습니다.");
                        dt.Dispose();
                        return false;
                    }
                }

                dt.Dispose();
            }



            // 기초재고량
            m_db.ExecuteDeleteN("stock_begin", "ocode", _code);

            // 현재재고량
            m_db.ExecuteDeleteN("stock_current", "ocode", _code);

            // [제품(군)부]테이블
            m_db.ExecuteDeleteN("product_d", "ocode", _code);

            // [사업장/창고]테이블
            m_db.ExecuteDeleteN("office_x_storehouse", "ocode", _code);

            // [화폐단위 '별도' 금액]테이블
            m_db.ExecuteDeleteN("multi_price", "ocode", _code);

            // [실재고조사]테이블
            m_db.ExecuteDeleteN("stock_check", "ocode", _code);

            // [재고변경 보정]테이블
            m_db.ExecuteDeleteN("stock_edit", "ocode", _code);


            // 삭제
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                // The office row is deleted last, after its storehouses and every ocode table. The
                // counts from the child deletes are not checked, so an office with no stock or
                // price rows still deletes. Only this delete decides the result.
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // 자료가 감소 되었으니...
            GetCountAll(m_db, true);

            return true;
        }


        /// <summary>
        /// Lets search boxes look up offices. It opens OfficesFindWindow and maps a chosen row to
        /// its code and comp_name.
        /// </summary>
        internal class DataFind : IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                Window wFindWindow = new OfficesFindWindow(_parms);
                return wFindWindow as Window;
            }
             
            public FindWindowParamsBase GetFindParams()
            {
                return new OfficesFindWindow.Params(string.Empty);
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["comp_name"].ToString();
            }

            public string GetNameByCode(string _code, Database _db)
            {
                return GetName(_code, _db);
            }
        }

        #region '데이터 체크' 항목

        /// <summary>
        /// 각 입력 항목들의 내용이 잘 못된 입력이 있는지 검사
        /// </summary>
        /// <param name="_saveMode">신규자료, 갱신 중인지 flag</param>
        /// <param name="_dtRow">입력 중인 컬럼들을 갖은 행</param>
        /// <returns></returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // 팝업 메시지를 보여줌
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            // 상호명
            if (!IsValidCaseRequired("상호명", "comp_name", _dtRow)) return false;
            // The checks run in order, and the first failure returns false, so only one problem is
            // reported at a time. Required and length checks come first, then formats, then the
            // uniqueness checks against stored rows.
            if (!IsValidCaseMaxLength("상호명", "comp_name", _dtRow, 70)) return false;

            // 대표자명
            if (!IsValidCaseMaxLength("대표자명", "ceo_name", _dtRow, 30)) return false;

            // 사업자번호
            if (!IsValidCaseMaxLength("사업자번호", "comp_sn", _dtRow, 14)) return false;

            // 종사업장번호
            if (!IsValidCaseMaxLength("종사업장번호", "sub_comp_sn", _dtRow, 4)) return false;

            // 우편번호
            if (!IsValidCaseMaxLength("우편번호", "zipcode", _dtRow, 7)) return false;

            // 주소동명
            if (!IsValidCaseMaxLength("주소동명", "addr_m", _dtRow, 150)) return false;

            // 주소번지
            if (!IsValidCaseMaxLength("주소번지", "addr_d", _dtRow, 100)) return false;

            // 업태
            if (!IsValidCaseMaxLength("업태", "biz_status", _dtRow, 40)) return false;

            // 종목
            if (!IsValidCaseMaxLength("종목", "biz_item", _dtRow, 40)) return false;

            // 전화번호1
            if (!IsValidCaseMaxLength("전화번호1", "telno1", _dtRow, 20)) return false;

            // 전화번호2
            if (!IsValidCaseMaxLength("전화번호2", "telno2", _dtRow, 20)) return false;

            // 팩스번호
            if (!IsValidCaseMaxLength("팩스번호", "faxno", _dtRow, 20)) return false;

            // 핸드폰번호
            if (!IsValidCaseMaxLength("핸드폰번호", "hpno", _dtRow, 20)) return false;

            // 비고
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;

            // 이메일주소
            if (!IsValidCaseMaxLength("이메일", "email", _dtRow, 50)) return false;

            // 계산서 담당자 명
            if (!IsValidCaseMaxLength("계산서 담당자명", "tax_charge_name", _dtRow, 30)) return false;

            // 계산서 담당자 핸드폰번호
            if (!IsValidCaseMaxLength("계산서 담당자 핸드폰번호", "tax_charge_hpno", _dtRow, 20)) return false;

            // 계산서 담당자 이메일
            if (!IsValidCaseMaxLength("계산서 담당자 이메일", "tax_charge_email", _dtRow, 50)) return false;
            /******************************************************************************/

            // 유효성 체크 생략 대상이 아니면
            if (IsSkipValidation("comp_sn") == false)
            {
                // 사업자번호
                if (!IsValidFormat(MjLib.DataVerify.IsValidSaUpJuMinNumb, "사업자번호", "comp_sn", _dtRow, true)) return false;
            }

            // 종사업장번호
            if (!IsValidFormatSubCompSn("종사업장 번호", "sub_comp_sn", _dtRow)) return false;

            // 우편번호
            if (!IsValidFormat(MjLib.DataVerify.IsValidZipCode, "우편번호", "zipcode", _dtRow, true)) return false;

            // 이메일주소
            if (!IsValidFormat(MjLib.DataVerify.IsValidEmail, "이메일", "email", _dtRow, true)) return false;

            // 계산서 담당자 이메일
            if (!IsValidFormat(MjLib.DataVerify.IsValidEmail, "계산서 담당자 이메일", "tax_charge_email", _dtRow, true)) return false;
            /******************************************************************************/

            // 상호명
            if (!IsValidCaseUniq("상호명", "comp_name", _dtRow, true, true, _saveMode)) return false;

            // 사업자번호
            if (!IsValidCaseUniq("사업자번호", "comp_sn", _dtRow, true, true, _saveMode)) return false;

            // Code checks apply only to new rows that already carry a code. A DBNull code is left
            // to GetNewCode in InsertRow. A given code must lie in 1 to 9999 and pass the
            // uniqueness check.
            if (_saveMode == SaveMode.ADDNEW)
            { //[BEGIN] 신규 등록 건에 대한 체크 ===============================================
                if (_dtRow[this.KeyField] != System.DBNull.Value)
                {
                    // 코드 범위 체크
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX)) return false;

                    // 코드 무결성 체크
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode)) return false;
                }
            } //[END] 신규 등록 건에 대한 체크 =================================================
            

                return true;
        }



        /// <summary>
        /// IsValidDelete 함수에서 사용할 상세 자식 노드 정의
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        public override bool IsValidDelete(string _code)
        {
            // 팝업 메시지를 보여줌
            if (!base.IsValidDelete(_code))
                return false;


            #region 본점은 삭제 불가

            // 본점은 사업장 코드가 '1'번이다.
            if (_code == "1")
            {
                // Code "1" is the head office, and it is also the office whose product_d rows
                // every new office copies.
                MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            #endregion

            // 사업장이 지워질 경우, 외래키로 참조하는 테이블 목록들
            string[,] fkTables = new string[,] {
                { "accountbook_m", "ocode", "회계전표" }, 
                { "bankbook", "ocode", "계좌" }, 
                { "billnote", "ocode", "어음" },
                { "buy_m", "ocode", "매입" },
                { "buy_ord_m", "ocode", "발주" },
                { "buy_tax_m", "ocode", "매입계산서" },
                { "cashbook", "ocode", "경비관리" },
                { "customers", "ocode", "거래처" },
                { "employees", "ocode", "사용자(직원)" },
                { "estimate_m", "ocode", "견적서" },
                { "payment", "ocode", "출금" },
                { "receive", "ocode", "입금" },
                { "sale_m", "ocode", "매출" },
                { "sale_ord_m", "ocode", "수주" },
                { "sale_tax_m", "ocode", "매출계산서" },
                { "stock_move", "ocode_o", "창고이동(출사업장)" },
                { "stock_move", "ocode_i", "창고이동(입사업장)" },
                { "stock_move_plan", "ocode_o", "창고이동계획(출사업장)" },
                { "stock_move_plan", "ocode_i", "창고이동계획(입사업장)" }
            };

            // 사업장이 지워질 경우, 외래키로 참조하면 삭제를 허용할 수 없는 상황 체크
            if (IsOkForeignKeyChecks(_code, fkTables) == false)
                return false;



            // '사업장' 다대다 'n:m' 테이블들에 한해서만 체크!
            // '사업장'은 1 대 다 '창고'를 가질 수 있는데, 
            // 창고에 소속돼 있으면서 소속된 사업장이 하나 밖에 없는 경우라면,
            // 창고에 삭제 가능 여부를 체크!


            // 사업장 코드는 숫자로만 쿼리에 사용
            int officeCode;
            // TryParse leaves officeCode at 0 when _code is not a number, so the query then looks
            // for ocode 0. Only the parsed integer reaches the SQL text.
            int.TryParse(_code, out officeCode);

            // 창고 리스트 : 사업장에 소속돼 있으면서 소속된 사업장이 하나 밖에 없는 경우
            string sql = "SELECT a.scode FROM office_x_storehouse a " +
                "INNER JOIN (SELECT scode FROM office_x_storehouse GROUP BY scode HAVING COUNT(*) = 1) b ON a.scode = b.scode " +
                "WHERE a.ocode = " + officeCode.ToString();

            // This query must stay the same as the one in DeleteRow, because the storehouses
            // checked here are the ones DeleteRow later removes without checking again. It picks
            // only storehouses linked to this office and to no other. For example, storehouse 5
            // linked to offices 2 and 3 is left alone, while storehouse 7 linked only to office 2
            // must be deletable before office 2 can go.
            DataTable dt = m_db.GetDataTable(sql, true, false);

            if (dt != null)
            {
                // 창고 테이블 핸들러
                StoreHousesTable tableHandle = new StoreHousesTable(m_db);

                // 창고 갯수만큼 돌면서
                foreach (DataRow dr in dt.Rows)
                {
                    // 창고 삭제 가능 여부 체크
                    bool okOrBack = tableHandle.IsValidDelete(dr["scode"].ToString());
                    // The first storehouse that cannot be deleted blocks the office. The table is
                    // disposed on this path as well.
                    if (okOrBack == false)
                    {
                        MessageBox.Show("사업장에 소속된 창고를 삭제할 수 없습니다." + "\n" + "\n" + "창고 삭제가 가능해야 사업장을 삭제 할 수 있습니다.");
                        dt.Dispose();
                        return false;
                    }
                }

                dt.Dispose();
            }


            return true;
        }

        #endregion

        #region ‘신규입력’ 항목

        /// <summary>
        /// 신규 자료 입력 버튼 누를 시, _dtRow 에 미리 바인딩 하고 싶은 데이터들을 선언
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // 부모 기능을 이용하되,
            DataRow wDr = base.GetNewRow(_dtTable);

            // 그 외, 추가 해줄 코드들을 추가
            wDr["opendate"] = DateTime.Today;

            // 결과를 리턴
            return wDr;
        }

        #endregion
        #region '기타' 항목

        /// <summary>
        /// 이 테이블에서 코드에 해당하는 레코드의 이름을 가지고 옴
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public static string GetName(string _code, Database _db)
        {
            // A non-numeric _code parses to 0 and is looked up as code 0.
            int officeCode;
            int.TryParse(_code, out officeCode);

            string sql = string.Format("select comp_name from {0} where code = {1}", TABLE_NAME, officeCode);

            return _db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 콤보박스에 가질 데이터 기초 정보를 제공
        /// </summary>
        /// <param name="_isFillHiddenData">숨기기 Row 까지 가지고 올 것인가?</param>
        /// <returns></returns>
        public static FillComboBoxData GetFillComboBoxData(bool _isFillHiddenData = false)
        {
            FillComboBoxData fcbData = new FillComboBoxData();

            fcbData.TableName = TABLE_NAME;
            fcbData.ValueField = CODE_FIELD;
            fcbData.DisplayField = "comp_name";
            // The display text puts the code in front and is aliased back to comp_name, so
            // DisplayField still finds it. For example, code 3 named "Seoul" shows as "[3] Seoul".
            fcbData.SqlSelect = "CONCAT('[', code, '] ', comp_name) AS comp_name";

            // Without the flag, only rows with hidden = 0 are listed.
            if (!_isFillHiddenData)
                fcbData.SqlWhere = "hidden = 0";

            fcbData.SqlOrderBy = CODE_FIELD;

            return fcbData;
        }

        /// <summary>
        /// 모든 자료의 수를 관리함! (쿼리문 실행 먼저 하고 GetCountAll() 문을 호출할 것!)
        /// </summary>
        /// <returns></returns>
        public static int GetCountAll(Database _db, bool _isRefresh = false)
        {
            // 또는 _isRefresh = true 일 경우 다시 카운트
            if (_isRefresh || m_countAll == -1)
                m_countAll = _db.GetRowCount(TABLE_NAME);

            // m_countAll is static, so one cached count serves every instance and every Database
            // passed in. A value of -1 means nothing has been counted yet. Code that changes rows
            // must refresh it after its query runs, as InsertRow and DeleteRow do.
            return m_countAll;
        }

        /// <summary>
        /// 도장 이미지의 경로를 얻는다.
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public static string GetSealFilePath(MjLib.DB.Database _db, DataRow _dtRow)
        {
            /***************************************************************************************/
            // 도장 이미지 : seal_img1

            // 도장 이미지가 없다면...
            if (_dtRow["seal_img1"] == DBNull.Value)
            {
                // 도장 이미지가 빈 경우 그 경로도 빈 경로를 리턴하도록 함
                return string.Empty;
            }

            // 도장 이미지파일의 전체 경로를 리턴
            string levelFilePath = GetDownloadFileFullPath(_dtRow["seal_img1_type"].ToString(), _db.DbName, TABLE_NAME, "seal_img1", _dtRow[CODE_FIELD].ToString());

            // BLOB 데이터를 경로에 파일로 저장했으면...
            if (GetFileFromBlob((byte[])_dtRow["seal_img1"], levelFilePath, (DateTime)_dtRow["data_updated"]))
            {
                // 로딩을 한다
                return levelFilePath;
            }
            // 파일이 존재하지 않는 예외 상황일 경우
            else
            {
                // 파일이 존재 안함 표시
                return string.Empty;
            }
            /***************************************************************************************/
        }

        /// <summary>
        /// 사업장 코드를 주고 도장 이미지 파일 경로를 불러온다. (사업장 설정에서 도장이미지를 전체 다시 불러오기 위함)
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_officeCode"></param>
        /// <returns></returns>
        public static string GetSealFilePath(MjLib.DB.Database _db, int _officeCode)
        {
            // This overload returns null when there is no image, where the DataRow overload
            // returns an empty string. It reads the type and update time first, and fetches the
            // blob only when the local file is not reported as current.
            string sql;

            /***************************************************************************************/
            // [도장 이미지] ======================

            // 해당 파일을 다운로드 받아 놓은 적이 있는지 체크
            //{ //[BEGIN] 쿼리 생성
            sql = string.Format("SELECT seal_img1_type, data_updated FROM offices WHERE code = {0} AND seal_img1 IS NOT NULL", _officeCode);
            //} //[END] 쿼리 생성

            // 도장 이미지의 MIME, 업데이트 날짜 가져옴
            DataRow dataRowSealInfo = _db.GetDataRow(sql);
            // No row means the office does not exist or has no seal image.
            if (dataRowSealInfo == null)
            {
                return null;
            }

            // 도장 이미지 정보가 NULL 이거나 BLOB 데이터가 정상적이지 않은 경우
            if (dataRowSealInfo["seal_img1_type"].ToString() == string.Empty)
                return null;

            // 서버 업데이트 된 날짜를 가져옴
            DateTime dtDataUpdated = (DateTime)dataRowSealInfo["data_updated"];

            // 파일의 전체 경로를 구함
            string savePath = GetDownloadFileFullPath(dataRowSealInfo["seal_img1_type"].ToString(), _db.DbName, TABLE_NAME, "seal_img1", _officeCode.ToString());
            
            // 로컬에 받아 놓은 도장 이미지가 최신이면 그 경로를 리턴한다.
            if (TableBase.IsLastUpdatedFile(savePath, dtDataUpdated))
                return savePath;
            // ==================================

            /***************************************************************************************/
            // 도장 이미지를 다운로드 받을 필요가 있는 상황!



            /***************************************************************************************/

            //{ //[BEGIN] 도장 이미지 바이너리 데이터 가져오기
            sql = string.Format("SELECT seal_img1 FROM offices WHERE code = {0}", _officeCode);
            // The blob is read only on this path, when the local copy needs replacing.
            object varSealImg = _db.ExecuteScalarObject(sql);
            // The image can be cleared between the two queries, so a DBNull blob is handled here
            // too.
            if (dataRowSealInfo == null || varSealImg == DBNull.Value)
            {
                return null;
            }
            //} //[END] 도장 이미지 바이너리 데이터 가져오기


            // BLOB 파일을 가지고 옴
            if (GetFileFromBlob((byte[])varSealImg, savePath, dtDataUpdated))
            {
                //{ //[BEGIN] 파일의 경로를 리턴

                return savePath;

                //} //[END] 파일의 경로를 리턴
            }
            /***************************************************************************************/

            return null;
        }

        /// <summary>
        /// 사업장의 도장이미지를 바이너리 형태로 리턴
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_officeCode"></param>
        /// <returns></returns>
        public static byte[] GetSealArray(MjLib.DB.Database _db, int _officeCode)
        {
            // 도장이미지 가져오기
            string sealPath = GetSealFilePath(_db, _officeCode);

            // 경로를 가져오지 못한 경우
            if (sealPath == null)
                return null;


            byte[] bImage = null;

            // 파일을 읽어 들임.
            try
            {
                bImage = File.ReadAllBytes(sealPath);

                return bImage;
            }
            catch (Exception ex)
            {
                // Read errors are reported through GMod.ExceptionCommon and give null, the same
                // result as having no image.
                GMod.ExceptionCommon(ex);
                return null;
            }

        }

        /// <summary>
        /// 사업장에 지정된 도장 이미지를 가져오기
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_officeCode"></param>
        /// <param name="_imgControl"></param>
        public static void GetSealToImage(MjLib.DB.Database _db, int _officeCode, Image _imgControl)
        {
            // 기본 이미지를 리셋
            _imgControl.Source = null;

            // 도장이미지를 바이너리 형태로 가져오기
            byte[] bSeal = GetSealArray(_db, _officeCode);

            // 등록된 도장 이미지가 없으면...
            if (bSeal == null)
                return;
            
            // 블랍 이미지를 이미지 컨트롤에 표시
            BlobToImage(bSeal, _imgControl);
        }
        #endregion
    }
}
