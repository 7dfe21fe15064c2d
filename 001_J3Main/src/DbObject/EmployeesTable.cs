/*
 * Stores and reads employee records on top of TableBase. It builds INSERT and UPDATE SQL text from
 * a DataRow through the m_db append helpers, validates input before writing, and refuses deletion
 * while the employee code is referenced in other tables. It also loads one employee together with
 * the creator and updater names, and caches a code/name list for grid combo boxes. InsertRow and
 * UpdateRow set the static flag m_bComboItemsChanged so the next GetGridComboBoxItems call
 * rebuilds that cache. Login passwords are written as SHA-256 hashes, and the select query blanks
 * login_passwd while returning the stored hash as chkpasswd.
 */
using System;
using System.Data;
using System.Text;
using MjLib;
using MjLib.DB;
using J3Main.BaseClasses;
using System.Windows;

namespace J3Main.DbObject
{
    /// <summary>
    /// 사원 테이블 처리
    /// </summary>
    class EmployeesTable : TableBase
    {
        #region 테이블 상수 정의
        /// <summary>
        /// Table name and key column handed to the TableBase constructor; TableName and KeyField
        /// used later in this class come from them.
        /// </summary>
        private const string TABLE_NAME = "employees";          // 테이블명
        private const string CODE_FIELD = "code";

        /// <summary>
        /// Bounds for an employee code: the ADDNEW range check in IsValidInput uses both, and
        /// InsertRow passes CODE_MAX to GetNewCode as the upper limit.
        /// </summary>
        public const int CODE_MIN = 1;
        public const int CODE_MAX = 9999;
        #endregion 테이블 상수 정의

        #region Static Member
        /// <summary>
        /// GridViewComboBox의 ItemSource로 사용되는 DataTable
        /// </summary>
        private static DataTable m_dtGridComboBoxItems;
        #endregion Static Member

        #region Constructors
        /// <summary>
        /// Passes this table's name and key column, plus a flag whose meaning lies in TableBase, to
        /// the base constructor.
        /// </summary>
        public EmployeesTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }
        #endregion Constructors

        #region Primary Methods - DB에 최종 실행
        #region InsertRow - ADD New
        /// <summary>
        /// DB에 단일 Row 추가 (ADD New)
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns>성공여부</returns>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // 입력 데이터 Validation
            if (!_isCheckedValidity)
            {
                // Callers that already ran IsValidInput pass true to skip a second round of checks
                // and messages.
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow))
                    return false;
            }

            // Any result below 1 aborts the insert before any SQL is built or executed.
            int intNewCode = GetNewCode(_dtRow, CODE_MAX);
            if (intNewCode < 1)
                return false;

            // The column list below has 24 entries and the append calls that follow add 24 values
            // in the same order, so adding or moving a column means changing both places together.
            string strQuery = string.Empty;
            StringBuilder sbInto = new StringBuilder();
            strQuery = "INSERT INTO employees (code, name, empl_no, ocode, scode, deptcode, ssn, joindate, rejoindate, leavedate, zipcode, addr_m, addr_d, telno, hpno, hidden, remarks, email, login_id, login_passwd, auth_group_code, data_created, data_creator, data_updater) VALUES (";
            // The A helpers are used for text columns, the D helpers for dates, and the N helpers
            // for numeric codes and for raw SQL such as NULL and NOW().
            m_db.InsertAppendN(sbInto, intNewCode);
            m_db.InsertAppendA(sbInto, _dtRow["name"]);
            m_db.InsertAppendA(sbInto, _dtRow["empl_no"]);
            m_db.InsertAppendN(sbInto, _dtRow["ocode"]);
            m_db.InsertAppendN(sbInto, _dtRow["scode"]);
            m_db.InsertAppendN(sbInto, _dtRow["deptcode"]);
            m_db.InsertAppendA(sbInto, _dtRow["ssn"]);
            m_db.InsertAppendD(sbInto, _dtRow["joindate"]);
            m_db.InsertAppendD(sbInto, _dtRow["rejoindate"]);
            m_db.InsertAppendD(sbInto, _dtRow["leavedate"]);
            m_db.InsertAppendA(sbInto, _dtRow["zipcode"]);
            m_db.InsertAppendA(sbInto, _dtRow["addr_m"]);
            m_db.InsertAppendA(sbInto, _dtRow["addr_d"]);
            m_db.InsertAppendA(sbInto, _dtRow["telno"]);
            m_db.InsertAppendA(sbInto, _dtRow["hpno"]);
            m_db.InsertAppendN(sbInto, _dtRow["hidden"]);
            m_db.InsertAppendA(sbInto, _dtRow["remarks"]);
            m_db.InsertAppendA(sbInto, _dtRow["email"]);
            m_db.InsertAppendA(sbInto, _dtRow["login_id"]);
            // With no login id, the password column is written as SQL NULL whatever was typed into
            // login_passwd.
            if (string.IsNullOrEmpty(_dtRow["login_id"].ToString()) == true)
            {
                m_db.InsertAppendN(sbInto, "NULL");
            }
            else
            {
                // The hash is wrapped in quotes by hand because it goes through the N helper,
                // which the code also feeds bare NULL and NOW(). With a login id present, the
                // login_passwd text is hashed even when it is empty.
                string quotedPasswdHash = string.Format("'{0}'", Crypto.GetSHA256Hash(_dtRow["login_passwd"].ToString()));
                m_db.InsertAppendN(sbInto, quotedPasswdHash);
            }
            m_db.InsertAppendN(sbInto, _dtRow["auth_group_code"]);
            // data_created is taken from the database server's clock, not from the client.
            m_db.InsertAppendN(sbInto, "NOW()");
            m_db.InsertAppendN(sbInto, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbInto, _dtRow["data_updater"]);
            sbInto.Append(")");

            // Joins the fixed "INSERT ... VALUES (" prefix with the value list built above.
            strQuery += sbInto.ToString();

            // Zero affected rows, or a negative result, counts as failure, and the combo cache
            // flag is then left untouched.
            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            // The flag is static, so every EmployeesTable instance shares it; the next
            // GetGridComboBoxItems call reloads the list.
            m_bComboItemsChanged = true;

            return true;
        }
        #endregion InsertRow - ADD New

        #region UpdateRow - Edit
        /// <summary>
        /// 단일 Row 수정 (Edit)
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns>성공여부</returns>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // 입력 데이터 Validation
            if (!_isCheckedValidity)
            {
                // Runs the same checks as for insert, but in EDIT mode so the uniqueness helpers
                // can tell an add from an edit.
                if (!IsValidInput(SaveMode.EDIT, _dtRow))
                    return false;
            }

            // code is never in the SET list; it only selects the row in the WHERE clause.
            // data_created and data_creator are also left out, so the original creator is kept.
            string strQuery = string.Empty;
            StringBuilder sbUpdate = new StringBuilder();
            strQuery = "UPDATE employees SET ";
            m_db.UpdateAppendA(sbUpdate, _dtRow, "name");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "empl_no");
            m_db.UpdateAppendN(sbUpdate, _dtRow, "ocode");
            m_db.UpdateAppendN(sbUpdate, _dtRow, "scode");
            m_db.UpdateAppendN(sbUpdate, _dtRow, "deptcode");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "ssn");
            m_db.UpdateAppendD(sbUpdate, _dtRow, "joindate");
            m_db.UpdateAppendD(sbUpdate, _dtRow, "rejoindate");
            m_db.UpdateAppendD(sbUpdate, _dtRow, "leavedate");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "zipcode");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "addr_m");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "addr_d");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "telno");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "hpno");
            m_db.UpdateAppendN(sbUpdate, _dtRow, "hidden");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "remarks");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "email");
            m_db.UpdateAppendN(sbUpdate, _dtRow, "data_updater");
            m_db.UpdateAppendN(sbUpdate, _dtRow, "auth_group_code");
            m_db.UpdateAppendA(sbUpdate, _dtRow, "login_id");
            // Three cases apply. With no login id, the password becomes NULL. With a login id and
            // a typed password, the new hash is stored. With a login id and an empty password, the
            // column is not touched and the stored hash stays. Because GetSelectQuery loads
            // login_passwd as '', editing other fields leaves the password unchanged.
            if (string.IsNullOrEmpty(_dtRow["login_id"].ToString()) == true)
            {
                m_db.UpdateAppendN(sbUpdate, "login_passwd", "NULL");
            }
            else if (string.IsNullOrEmpty(_dtRow["login_id"].ToString()) == false && string.IsNullOrEmpty(_dtRow["login_passwd"].ToString()) == false)
            {
                // The leading comma relies on the fixed assignments above already being in the
                // buffer.
                sbUpdate.AppendFormat(", login_passwd = '{0}'", Crypto.GetSHA256Hash(_dtRow["login_passwd"].ToString()));
            }
            
            // The key is taken straight from the row's code column, not passed through ToSqlCode.
            sbUpdate.AppendFormat(" WHERE code = {0}", _dtRow[CODE_FIELD]);
            strQuery += sbUpdate.ToString();
            // Reports failure when no row was changed, for example when no employee has this code.
            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            m_bComboItemsChanged = true;

            return true;
        }
        #endregion UpdateRow - Edit

        #region DeleteRow
        /// <summary>
        /// 단일 Row 삭제 (Delete)
        /// </summary>
        /// <param name="_code"></param>
        /// <returns>성공여부</returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // Delete Condition Check
            if (!_isCheckedValidity)
            {
                // IsValidDelete performs the foreign-key checks and the creator/updater usage
                // checks, and shows its own messages.
                if (!IsValidDelete(_code))
                    return false;
            }
            // Schedule rows whose charge_code is this employee are deleted before the employee;
            // the returned count is not checked.
            m_db.ExecuteDeleteN("schedules", "charge_code", _code);

            //이 사원코드를 가지고 있는 상품에서 값을 삭제시킨다.
            string strQuery = string.Format("UPDATE product_d SET sale_charge_code = '' WHERE sale_charge_code = {0}", ToSqlCode(_code));
            // Products that name this employee as sale_charge_code get an empty string there. If
            // the code is not numeric, ToSqlCode yields NULL, and "= NULL" matches no row in SQL,
            // so nothing changes.
            m_db.ExecuteNonQuery(strQuery);

            // Only this delete's affected-row count decides the return value and whether the
            // failure message appears.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }
        #endregion DeleteRow
        #endregion Primary Methods - DB에 최종 실행

        #region Validation Check Methods
        /// <summary>
        /// Validation Check for Insert & Update
        /// </summary>
        /// <param name="_saveMode"></param>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // TableBase checks run first; their failure ends validation before any
            // employee-specific check.
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            // 문자열 Max Length Check
            if (!IsValidCaseMaxLength("사원명", "name", _dtRow, 30))
                return false;
            // Checks run in a fixed order and the first failing one ends validation, so only one
            // problem is reported per attempt.
            if (!IsValidCaseMaxLength("사원 번호", "empl_no", _dtRow, 20))
                return false;
            if (!IsValidCaseMaxLength("주민등록번호", "ssn", _dtRow, 14))
                return false;
            if (!IsValidCaseMaxLength("우편번호", "zipcode", _dtRow, 7))
                return false;
            if (!IsValidCaseMaxLength("주소동명", "addr_m", _dtRow, 150))
                return false;
            if (!IsValidCaseMaxLength("주소번지", "addr_d", _dtRow, 100))
                return false;
            if (!IsValidCaseMaxLength("전화번호", "telno", _dtRow, 20))
                return false;
            if (!IsValidCaseMaxLength("핸드폰번호", "hpno", _dtRow, 20))
                return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
                return false;
            if (!IsValidCaseMaxLength("이메일", "email", _dtRow, 50))
                return false;            
            if (!IsValidCaseMaxLength("로그인 id", "login_id", _dtRow, 20))
                return false;
            if (!IsValidCaseMaxLength("로그인 비밀번호", "login_passwd", _dtRow, 40))
                return false;         

            // 필수입력 체크
            if (!IsValidCaseRequired("성명", "name", _dtRow))
                return false;
            // GetNewRow fills ocode and scode from the logged-in user, so new rows normally pass
            // these two checks unless the user clears them.
            if (!IsValidCaseRequired("사업장", "ocode", _dtRow))
                return false;
            if (!IsValidCaseRequired("창고", "scode", _dtRow))
                return false;
            if (!IsValidCaseRequired("부서", "deptcode", _dtRow))
                return false;

            // The resident-number format check can be switched off through IsSkipValidation, while
            // the email and zip-code format checks below always run.
            if (!IsSkipValidation("ssn"))
            {
                // 주민등록번호 유효성 체크
                if (!IsValidFormat(MjLib.DataVerify.IsValidJuMinNumb, "주민등록번호", "ssn", _dtRow, true))
                    return false;
            }

            // Email 유효성 체크
            if (!IsValidFormat(MjLib.DataVerify.IsValidEmail, "이메일", "email", _dtRow, true))
                return false;

            // IsValidZipCode 유효성 체크
            if (!IsValidFormat(MjLib.DataVerify.IsValidZipCode, "우편번호", "zipcode", _dtRow, true))
                return false;

            // 숨김 범위 체크
            if (!IsValidCaseRange("자료숨김", "hidden", _dtRow, 0, 1))
                return false;

            // 유일 키 체크
            if (!IsValidCaseUniq("사원번호", "empl_no", _dtRow, true, true, _saveMode))
                return false;
            // Each uniqueness check passes the save mode, so the helper can treat the row being
            // edited differently from a new one.
            if (!IsValidCaseUniq("주민등록번호", "ssn", _dtRow, true, true, _saveMode))
                return false;
            if (!IsValidCaseUniq("이메일", "email", _dtRow, true, true, _saveMode))
                return false;
            if (!IsValidCaseUniq("전화번호", "telno", _dtRow, true, true, _saveMode))
                return false;
            if (!IsValidCaseUniq("휴대전화", "hpno", _dtRow, true, true, _saveMode))
                return false;
            // login_id differs from the other uniqueness checks in its first flag. After this
            // step, only ADDNEW rows that already carry a code get the 1..9999 range and
            // uniqueness checks; a DBNull code skips them and is left to GetNewCode in InsertRow.
            if (!IsValidCaseUniq("로그인 id", "login_id", _dtRow, false, true, _saveMode))
                return false;

            // SaveMode 에 따른 체크
            if (_saveMode == SaveMode.ADDNEW && _dtRow[KeyField] != DBNull.Value)
            {
                // 코드값 범위 체크
                if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX))
                    return false;
                // 코드 유일 키 체크
                if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode))
                    return false;
            }

            // Reached only when every check above passed.
            return true;
        }
        /// <summary>
        /// 해당 데이터가 다른 Table에서 등록/수정내역이 있는지 체크
        /// </summary>
        /// <param name="_code">지정할 Code값</param>
        /// <returns></returns>
        public bool DataRegisterCheck(string _code)
        {
            // Tables are checked in the listed order, and the first one where the code appears as
            // data_creator or data_updater shows a message with that table's title and stops. For
            // example, an employee who updated a sale_m row is refused at the sale_m entry before
            // later tables are queried.
            if (!DataRegisterErrorMessage("accounts", "계정과목", _code)) return false;
            if (!DataRegisterErrorMessage("account_briefs", "계정과목별 적요", _code)) return false;
            if (!DataRegisterErrorMessage("account_yearly_bs", "전기분 재무상태표", _code)) return false;
            if (!DataRegisterErrorMessage("account_yearly_is", "전기분 손익계산서", _code)) return false;
            if (!DataRegisterErrorMessage("account_yearly_salecost", "전기분 매출원가", _code)) return false;
            if (!DataRegisterErrorMessage("office_category", "사업장 분류", _code)) return false;
            if (!DataRegisterErrorMessage("offices", "사업장", _code)) return false;
            if (!DataRegisterErrorMessage("storehouses", "창고", _code)) return false;
            if (!DataRegisterErrorMessage("depart", "부서관리", _code)) return false;
            // The employees table itself is included, so having created or edited any employee
            // record also counts as use.
            if (!DataRegisterErrorMessage(TABLE_NAME, "사원", _code)) return false;

            if (!DataRegisterErrorMessage("customer_category", "거래처 분류1", _code)) return false;
            if (!DataRegisterErrorMessage("customer_category2", "거래처 분류2", _code)) return false;
            if (!DataRegisterErrorMessage("customer_category3", "거래처 분류3", _code)) return false;
            if (!DataRegisterErrorMessage("customers", "거래처", _code)) return false;
            if (!DataRegisterErrorMessage("customer_begin_balance", "거래처 기초 잔액", _code)) return false;
            if (!DataRegisterErrorMessage("customer_contact", "거래처 연락처", _code)) return false;
            if (!DataRegisterErrorMessage("product_maker", "상품 메이커", _code)) return false;
            if (!DataRegisterErrorMessage("product_category", "상품 분류1", _code)) return false;
            if (!DataRegisterErrorMessage("product_category2", "상품 분류2", _code)) return false;
            if (!DataRegisterErrorMessage("product_category3", "상품 분류3", _code)) return false;
            if (!DataRegisterErrorMessage("product_category_dc", "상품 분류별 할인", _code)) return false;
            if (!DataRegisterErrorMessage("product_m", "상품 마스터", _code)) return false;
            // Passing false for _bCreator limits the check to data_updater for this table.
            if (!DataRegisterErrorMessage("product_d", "상품 디테일", _code, false)) return false;
            // Passing false for _bUpdater limits the check to data_creator for this table.
            if (!DataRegisterErrorMessage("office_x_product_category", "상품 마스터", _code, true, false)) return false;

            if (!DataRegisterErrorMessage("product_set", "상품 세트 구성", _code)) return false;
            if (!DataRegisterErrorMessage("stock_begin", "기초 재고", _code)) return false;
            if (!DataRegisterErrorMessage("multi_price", "다중 단가", _code)) return false;
            if (!DataRegisterErrorMessage("multi_price_name", "다중 단가 명칭", _code)) return false;
            if (!DataRegisterErrorMessage("special_dc", "특별 할인", _code, false)) return false;
            if (!DataRegisterErrorMessage("special_price", "특별 단가", _code)) return false;
            if (!DataRegisterErrorMessage("bankbook", "계좌", _code)) return false;
            if (!DataRegisterErrorMessage("bankbook_begin", "계좌 기초 잔액", _code)) return false;
            if (!DataRegisterErrorMessage("credit_card", "회사 법인카드(신용카드)", _code)) return false;
            if (!DataRegisterErrorMessage("billnote", "어음", _code)) return false;


            if (!DataRegisterErrorMessage("customer_x_product", "거래처별 상품 지정", _code, true, false)) return false;
            if (!DataRegisterErrorMessage("customer_x_product_category", "거래처별 상품 소분류 지정", _code, true, false)) return false;
            if (!DataRegisterErrorMessage("sale_m", "매출 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("sale_d", "매출 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("buy_m", "매입 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("buy_d", "매입 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("receive", "입금", _code)) return false;
            if (!DataRegisterErrorMessage("payment", "출금", _code)) return false;
            if (!DataRegisterErrorMessage("estimate_m", "견적 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("estimate_d", "견적 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("sale_ord_m", "수주 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("sale_ord_d", "수주 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("sale_ord_sd", "수주 납품 처리", _code)) return false;
            if (!DataRegisterErrorMessage("buy_ord_m", "발주 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("buy_ord_d", "발주 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("buy_ord_sd", "발주 납품 처리", _code)) return false;

            if (!DataRegisterErrorMessage("stock_edit", "재고조정", _code)) return false;
            if (!DataRegisterErrorMessage("stock_check", "재고실사", _code)) return false;
            if (!DataRegisterErrorMessage("stock_move", "재고이동", _code)) return false;
            if (!DataRegisterErrorMessage("stock_move_plan", "재고 이동 계획", _code)) return false;
            if (!DataRegisterErrorMessage("sale_tax_m", "매출 계산서 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("sale_tax_d", "매출 계산서 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("buy_tax_m", "매입 계산서 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("buy_tax_d", "매입 계산서 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("schedules", "스케줄 관리", _code)) return false;
            if (!DataRegisterErrorMessage("constrt", "프로젝트 관리", _code)) return false;
            if (!DataRegisterErrorMessage("customer_x_constrt", "거래처별 프로젝트 지정", _code, true, false)) return false;
            if (!DataRegisterErrorMessage("constrt_begin_balance", "프로젝트 기초 잔액", _code)) return false;
            if (!DataRegisterErrorMessage("point_edit", "포인트 조정", _code)) return false;

            if (!DataRegisterErrorMessage("account_yearly_cust", "전기분 거래처별 잔액", _code)) return false;
            if (!DataRegisterErrorMessage("accountbook_m", "회계전표 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("accountbook_d", "회계전표 디테일", _code)) return false;
            if (!DataRegisterErrorMessage("constrt_begin_balance", "프로젝트 기초 잔액", _code)) return false;

            if (!DataRegisterErrorMessage("pda_regist", "PDA 등록", _code)) return false;
            if (!DataRegisterErrorMessage("pda_regist_history", "PDA 등록 내역", _code, true, false)) return false;

            if (!DataRegisterErrorMessage("cashbook_accounts", "경비관리 계정", _code)) return false;
            if (!DataRegisterErrorMessage("cashbook", "경비관리", _code)) return false;

            if (!DataRegisterErrorMessage("receipt_base", "영수증 출력 항목", _code)) return false;
            if (!DataRegisterErrorMessage("receipt_m", "영수증 출력 마스터", _code)) return false;
            if (!DataRegisterErrorMessage("receipt_d", "영수증 출력 디테일", _code)) return false;

            if (!DataRegisterErrorMessage("vanindata", "신용카드 결제 정보_카드정보", _code)) return false;
            if (!DataRegisterErrorMessage("vanoutdata", "신용카드 결제 정보_승인정보", _code)) return false;
            if (!DataRegisterErrorMessage("workshift", "근무교대 내역", _code)) return false;
            if (!DataRegisterErrorMessage("posmoney", "포스시작금액", _code)) return false;
            if (!DataRegisterErrorMessage("salehold", "포스계산보류", _code)) return false;

            if (!DataRegisterErrorMessage("ordnotice", "주문자 공지사항", _code)) return false;


            return true;
        }

        /// <summary>
        /// Returns true when the table has no row created or updated by the code; otherwise it
        /// shows the message and returns false.
        /// </summary>
        private bool DataRegisterErrorMessage(string _tableName, string _title, string _code, bool _bCreator = true, bool _bUpdater = true)
        {
            string strCondition = string.Empty;
            // A code that does not parse as a number becomes NULL, the comparisons then match no
            // row, and the check passes.
            string strCode = ToSqlCode(_code);

            strCondition = "";
            // Default condition: for code "12" it is " data_creator = 12 OR data_updater = 12". If
            // both flags are false, the later assignment wins and only data_creator is compared.
            strCondition = string.Format(" {0} = {1} OR {2} = {1}", "data_creator", strCode, "data_updater");
            if (_bCreator == false) strCondition = string.Format(" {0} = {1}", "data_updater", strCode); 
            if (_bUpdater == false) strCondition = string.Format(" {0} = {1}", "data_creator", strCode); 
    
            // Counts through the global GVar.Db rather than this instance's m_db.
            if (GVar.Db.GetRowCount(_tableName, strCondition, false) > 0)
            {
                // The message names the table by the Korean title passed in, not by its SQL name.
                MessageBox.Show(string.Format("해당 데이터가 「{0}」에서 등록 및 삭제 내역이 있어서 삭제할 수 없습니다.", _title));
                return false;
            }
            return true;
        }
        #endregion

        #region Foreign Key Constraint Check Methods
        /// <summary>
        /// DB상의 Data 삭제 제약조건 여부 확인
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        public override bool IsValidDelete(string _code)
        {
            // TableBase's own delete conditions are checked before the employee-specific ones.
            if (!base.IsValidDelete(_code)) return false;

            // 관련 테이블에서 삭제를 금지시키는 값으로 사용 중인지 체크 (없으면 삭제 가능 - True)
            //table 이름 , 데이터를 물고있는 칼럼이름, 한글 테이블 이름을 넘긴다.
            string[,] strPreventInfo = 
            { 
                {"customers", "charge_code", "거래처 주담당자"},
                {"customers", "charge_code2","거래처 부담당자"},
                {"sale_d", "charge_code", "매출전표"},
                {"buy_d", "charge_code","매입전표"},
                {"receive", "charge_code","입금전표"},
                {"payment", "charge_code","출금전표"},
                {"estimate_m", "charge_code","견적서"},
                {"sale_ord_m", "charge_code","수주"},
                {"buy_ord_m", "charge_code","발주"},
                {"payment_log", "charge_code","출금전표 로그"},
                {"receive_log", "charge_code","입금전표 로그"},
                {"accountbook_d", "charge_code","회계전표"},
                {"constrt", "charge_code","프로젝트 담당"},
            };
            // Each triple gives a table, the column that holds an employee code, and the title
            // used in the message; the helper checks whether the code is used there.
            if (!IsOkForeignKeyChecks(_code, strPreventInfo, true)) return false;


            // 다른 테이블에서 사용여부 체크
            if (!DataRegisterCheck(_code)) return false;

            // 예외 처리
            if (_code == null)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
                return false;
            }


            return true;
        }
        #endregion Foreign Key Constraint Check Methods

        #region GetData (or Load) Methods
        /// <summary>
        /// With the default "-1", the WHERE clause matches no employee whose code lies in 1..9999.
        /// The caller then gets the column layout, including the joined name columns, with no rows.
        /// </summary>
        public bool LoadDataTable(out DataTable dataTable, string _code = "-1")
        {
            // _code 값에 해당하는 Data를 Load한다.
            dataTable = GVar.Db.GetDataTable(GetSelectQuery(_code));
            // Only a null table counts as failure; an empty result still returns true.
            if (dataTable == null)
                return false;

            return true;
        }
        #endregion GetData (or Load) Methods

        #region Support Methods
        /// <summary>
        /// Employees is joined to itself twice to turn data_creator and data_updater codes into
        /// names; LEFT JOIN keeps the row when either code has no matching employee.
        /// </summary>
        private string GetSelectQuery(string _code)
        {
            string strQuery = string.Empty;
            strQuery += " SELECT ";
            strQuery += " a.code, a.name, a.empl_no, a.ocode, a.scode, a.deptcode, a.ssn, a.joindate, a.rejoindate, a.leavedate, a.zipcode, a.addr_m, a.addr_d, a.telno, a.hpno, a.hidden, a.remarks, a.email, a.data_created, a.data_creator, a.data_updated, a.data_updater ";
            strQuery += ", a.login_id, a.auth_group_code ";
            // login_passwd comes back empty so that UpdateRow leaves the stored hash alone unless
            // a new password is typed. The stored hash is returned separately as chkpasswd.
            strQuery += ", '' AS login_passwd ";
			strQuery += ", a.login_passwd AS chkpasswd" ;  
            strQuery += ", b.name AS data_creator_name ";
            strQuery += ", c.name AS data_updater_name ";
            strQuery += " FROM employees AS a ";
            strQuery += " LEFT JOIN employees AS b ON a.data_creator = b.code ";
            strQuery += " LEFT JOIN employees AS c ON a.data_updater = c.code ";
            // The code goes through ToSqlCode, so a non-numeric value turns into "a.code = NULL"
            // and returns no rows.
            strQuery += string.Format(" WHERE a.code = {0}", ToSqlCode(_code));
            return strQuery;
        }

        /// <summary>
        /// 코드 값을 SQL에 넣을 수 있는 숫자 문자열로 변환 (숫자가 아니면 NULL)
        /// </summary>
        /// <param name="_code">코드 값</param>
        /// <returns>SQL용 코드 문자열</returns>
        private static string ToSqlCode(string _code)
        {
            long nCode;
            // For example, "0012" becomes "12" and "abc" or null becomes "NULL". long.TryParse
            // also accepts surrounding spaces, so " 7 " becomes "7".
            return long.TryParse(_code, out nCode) ? nCode.ToString() : "NULL";
        }

        /// <summary>
        /// 신규레코드 생성하여 Return - Must Override for Each Table
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // Default office and storehouse come from the logged-in user, which lets the
            // required-field checks pass for new rows unless the user changes them.
            DataRow row = base.GetNewRow(_dtTable);
            // 신규레코드 사업장,창고 디폴드 값 추가
            row["ocode"] = GVar.LoginUser.OfficeCode;
            row["scode"] = GVar.LoginUser.StoreHouseCode;

            return row;
        }

        /// <summary>
        /// 코드에 해당하는 사원명을 리턴한다.
        /// </summary>
        /// <param name="_code">사원 코드</param>
        /// <param name="_db">사용할 db</param>
        /// <returns>사원명</returns>
        public static string GetName(string _code, Database _db)
        {
            // A non-numeric code becomes NULL and matches no employee.
            string strQuery = string.Format("SELECT name FROM employees WHERE code = {0}", ToSqlCode(_code));

            // The result is whatever ExecuteScalar returns for the first column of the first row.
            return _db.ExecuteScalar(strQuery, false);
        }
        #endregion Support Methods

        #region Non-Primary Methods
        #region GridViewComboBox를 위한 ItemSource를 DataTable 형식으로 리턴하는 메소드
        /// <summary>
        /// Combo Item을 위한 DataTable
        /// </summary>
        /// <param name="_db"></param>
        /// <returns></returns>
        private static bool m_bComboItemsChanged = false;

        /// <summary>
        /// The cached table is static, so the _db argument is used only when the cache is rebuilt.
        /// For example, the first call queries employees; later calls return the same table until
        /// InsertRow or UpdateRow sets m_bComboItemsChanged. Only those two methods set the flag.
        /// </summary>
        public static DataTable GetGridComboBoxItems(Database _db)
        {
            // 콤보 아이템 리스트가 없거나,
            // 리스트가 변경된 경우
            if (m_dtGridComboBoxItems == null || m_bComboItemsChanged)
            {
                // 콤보 아이템 리스트가 변경됬으면 참조가 끊어진 데이터 테이블 Disposed
                if (m_bComboItemsChanged)
                {
                    // 참조가 끈어진 오드젝트의 메모리 해제
                    if (m_dtGridComboBoxItems != null)
                        m_dtGridComboBoxItems.Dispose();

                    // 콤보 아이템 리스트 변경 flag Dead
                    m_bComboItemsChanged = false;
                }
                
                // 콤보 아이템 리스트 생성
                StringBuilder sbQuery = new StringBuilder();
                // Display text is built in SQL as name plus code in parentheses; for example, name
                // "X" with code 7 shows as "X (7)".
                sbQuery.Append("SELECT code, CONCAT(name, ' (', code, ')') AS name FROM employees");
                sbQuery.Append(" ORDER BY code");

                // Replaces the cached reference. When the flag triggered the rebuild, the previous
                // table was already disposed above.
                m_dtGridComboBoxItems = _db.GetDataTable(sbQuery.ToString(), true, false);
            }

            return m_dtGridComboBoxItems;
        }

        #endregion
        #region FindBox
        /// <summary>
        /// 데이터 검색 윈도우 객체 캡슐화
        /// </summary>
        internal class DataFind : IFindBox
        {
            /// <summary>
            /// 데이터 검색 윈도우 생성자
            /// </summary>
            /// <param name="_parms">파라메터 : FindWindowParamsBase</param>
            /// <returns>데이터 검색 윈도우 핸들</returns>
            public Window GetFindWindow(Object _parms)
            {
                // Opens the employee search window with the given parameters, which are passed
                // through unchanged.
                return new EmployeesFindWindow(_parms);
            }

            /// <summary>
            /// 데이터 검색 윈도우 파라메터 생성자 - 기본
            /// </summary>
            /// <returns>데이터 검색 윈도우 파라메터 핸들</returns>
            public FindWindowParamsBase GetFindParams()
            {
                // Default search parameters start from an empty string.
                return new EmployeesFindWindow.Params(""); ;
            }

            /// <summary>
            /// 코드, 명칭 Set
            /// </summary>
            /// <param name="_code">Code</param>
            /// <param name="_name">Name</param>
            /// <param name="_dtRow">선택된 Row Data</param>
            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                // Takes the code and the plain name column from the row chosen in the search
                // window.
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["name"].ToString();
            }

            /// <summary>
            /// 검색 코드 기준으로 해당 명칭 리턴 (유니크키 검색 실패시 오류)
            /// </summary>
            /// <param name="_code">찾을 코드 값</param>
            /// <param name="_db">사용 DB 객체</param>
            /// <returns>코드에 해당하는 명칭</returns>
            public  string GetNameByCode(string _code, Database _db)
            {
                // Delegates to the static GetName, so a non-numeric code finds no employee.
                return GetName(_code, _db);
            }
        }
        #endregion FindBox
        #endregion Non-Primary Methods
    }
}
