using System;
using System.Data;
using MjLib.DB;
using MjLib;


using J3Main.BaseClasses;



namespace J3Main.DbObject
{
    /// <summary>
    /// 프로젝트관리 테이블
    /// </summary>
	class ProjectTable : TableBase
	{
        /// <summary>
        /// 프로젝트 테이블명
        /// </summary>
        const string TABLE_NAME1 = "constrt";

        /// <summary>
        /// 고객 x 프로젝트 테이블명
        /// </summary>
        const string TABLE_NAME2 = "customer_x_constrt";

        /// <summary>
        /// 프로젝트 초기잔액 테이블명
        /// </summary>
        const string TABLE_NAME3 = "constrt_begin_balance";

        /// <summary>
        /// constrt code 필드명
        /// </summary>
        const string CODE_FIELD = "code";


		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="_db">사용할 Database 객체</param>
		/// 
		public ProjectTable(Database _db)
			: base(_db, "constrt", "code", true)
		{
		}


        /// <summary>
        /// SQL 문자열 리터럴에 넣을 값의 특수문자 처리
        /// </summary>
        /// <param name="_value"></param>
        /// <returns></returns>
        private static string SqlText(object _value)
        {
            // Backslashes are doubled first, then single quotes, so the value stays as typed
            // inside a single-quoted SQL literal. For example, O'Brien becomes O''Brien and a\b
            // becomes a\\b. A null or DBNull value becomes an empty string, so the literal is ''.
            return Convert.ToString(_value).Replace("\\", "\\\\").Replace("'", "''");
        }


		/// <summary>
		/// 실제 DB 작업 전에 입력하고자하는 데이터의 유효성을 체크하는 함수
		/// </summary>
		/// <param name="_saveMode">신규(ADDNEW)인지 변경(EDIT)인지 삭제(DELETE)인지 여부</param>
		/// <param name="_dtRow"> 체크 할려는 객체</param>
		/// <returns></returns>
		/// 
		public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
		{
            // Code 필드의 타입, Null 여부에 대해 체크
            if( ! base.IsValidInput(_saveMode, _dtRow) ) {
                return false;
            }

            // DB에서의 필드 max 길이 체크
            if( !IsValidFieldMaxLength(_dtRow) ) {
                return false;
            }

            // The checks run in a fixed order: base key checks, field lengths, required name, then
            // name uniqueness. The first check that fails returns false, and the later checks do
            // not run.
            if( ! IsValidCaseRequired("프로젝트명", "const_name", _dtRow) ) {
                return false;
            }

            // The save mode is passed on so the uniqueness check knows whether the row is new or
            // edited.
            if( !IsValidCaseUniq("프로젝트명", "const_name", _dtRow, true, true, _saveMode) ) {
                return false;
            }
			
			return true;
		}


        /// <summary>
        /// DB에서의 필드 max 길이 체크
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        /// 
        private bool IsValidFieldMaxLength(DataRow _dtRow)
        {
            // 프로젝트명 : 50
            if( !IsValidCaseMaxLength("프로젝트명", "const_name", _dtRow, 50) ) {
                return false;
            }

            // 비고 : 100
            if( !IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) ) {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 프로젝트 Insert
        /// isCheckedValidity : false 일경우  IsValidInput 유효성 체킹 후 실행
        ///                     true 일경우 유효성 체크 없이 즉시 실행
        /// </summary>
        /// <param name="_dtRow">Insert 할 프로젝트 Data</param>
        /// <param name="_OCode">자신의 사업자을 GVar.LoginUser.OfficeCode 글로벌 변수에서 가져와 매개변수로 넣어준다.</param>
        /// <param name="_CCode">사용자가 선택한 고객코드를 넣어준다.</param>
        /// <param name="_isCheckedValidity">유효성 체크 유무 옵션</param>
        /// <returns></returns>
        public bool DBInsert(DataRow _dtRow, int _OCode, int _CCode, bool _isCheckedValidity = false)
        {
            // Validation runs unless the caller says it already did. A failed check returns false
            // before any code is taken or any SQL is built.
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            String start_date;
            // start_date is required. An empty or unparsable value makes Convert.ToDateTime throw.
            // The date is written in quotes as yyyy-MM-dd.
            start_date  = Convert.ToDateTime(_dtRow["start_date"].ToString()).ToString("yyyy-MM-dd");


            String completedDate;
            completedDate = string.Empty;

            // An empty complete_date, including DBNull, whose ToString is empty, is written as
            // unquoted SQL NULL. Otherwise the quotes are added here, because the query template
            // puts this value in without quotes.
            if (_dtRow["complete_date"].ToString() == string.Empty)
            {
                completedDate = "NULL";
            }
            else
            {
                completedDate = "'"+Convert.ToDateTime(_dtRow["complete_date"].ToString()).ToString("yyyy-MM-dd")+"'";
            }


            String query;
            query = string.Empty;

            // The new code is taken before the insert and is used for the project row and both
            // linked rows. It is copied into the row only after the insert reports at least one
            // affected row.
            int intCode = m_db.GetNextSeq(TABLE_NAME1, CODE_FIELD, "", -1);


            query = string.Format("INSERT INTO {0}(code, ocode, const_name, start_date, complete_date, remarks, charge_code, cust_charge_name, hidden, zipcode, addr_m, addr_d, hpno, faxno, data_created, data_creator, data_updater) VALUES", TABLE_NAME1);
            query += " (";
            query += string.Format("{0}, ", intCode);
            query += string.Format("{0}, ", _OCode);
            query += string.Format("'{0}', ", SqlText(_dtRow["const_name"]));
            query += string.Format("'{0}', ", start_date);
            query += string.Format("{0}, ", completedDate);
            query += string.Format("'{0}', ", SqlText(_dtRow["remarks"]));
            // charge_code and hidden are inserted without quotes, so they must already hold valid
            // unquoted SQL values.
            query += string.Format("{0}, ", _dtRow["charge_code"]);
            query += string.Format("'{0}', ", SqlText(_dtRow["cust_charge_name"]));
            query += string.Format("{0}, ", _dtRow["hidden"]);
            // zipcode, addr_m and addr_d always start as empty strings, and DBUpdate does not
            // change them.
            query += string.Format("'', ");
            query += string.Format("'', ");
            query += string.Format("'', ");
            query += string.Format("'{0}', ", SqlText(_dtRow["hpno"]));
            query += string.Format("'{0}', ", SqlText(_dtRow["faxno"]));
            query += "NOW(), ";
            // The logged-in user is recorded as both creator and updater.
            query += string.Format("{0}, ", GVar.LoginUser.UserCode);
            query += string.Format("{0} ", GVar.LoginUser.UserCode);
            query += ")";

    

            // If the insert affects no rows, the method returns false before any link or balance
            // row is written.
            if (m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }

            _dtRow[CODE_FIELD] = intCode;

            // The customer link and the opening-balance row are written after the project row
            // because both use its new code. Their results are not checked, so DBInsert returns
            // true once the project row is stored.
            InsertCustomer_x_ConstrtTable(_CCode, intCode);
            // begin_arrear and begin_recvbl must parse as numbers. An empty value makes
            // double.Parse throw after the project row and its link are already stored.
            InsertProjectBeginBalanceTable(_CCode, intCode, double.Parse( _dtRow["begin_arrear"].ToString()) , double.Parse(_dtRow["begin_recvbl"].ToString()));

            return true;
        }

        /// <summary>
        /// 고객 x 프로젝트 에 DB Insert
        /// 프로젝트관리 DBInsert에서 사용만 하며, 외부에서 사용하지 않음.
        /// </summary>
        /// <param name="_ccode"></param>
        /// <param name="_gcode"></param>
        /// <returns></returns>
        private bool InsertCustomer_x_ConstrtTable(int _ccode, int _gcode)
        {
            String query;
            query = string.Empty;


            query = string.Format
                (" INSERT INTO {0} (ccode, gcode, data_created, data_creator) VALUES (", TABLE_NAME2);
            query += string.Format("{0}, ", _ccode);
            query += string.Format("{0}, ", _gcode);
            query += string.Format("NOW(), ");
            query += string.Format("{0} )", GVar.LoginUser.UserCode);

            if (m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 프로젝트 초기잔액 테이블에 DB Insert
        /// 프로젝트관리 DBInsert에서 사용만 하며, 외부에서 사용하지 않음.
        /// </summary>
        /// <param name="_ccode"></param>
        /// <param name="_gcode"></param>
        /// <param name="_begin_arrear"></param>
        /// <param name="_begin_recvbl"></param>
        /// <returns></returns>
        private bool InsertProjectBeginBalanceTable(int _ccode, int _gcode, double _begin_arrear, double _begin_recvbl)
        {

            String query;
            query = string.Empty;

            query = string.Format
                (" INSERT INTO {0} (yyyymm, ccode, gcode, begin_arrear, begin_recvbl, data_created, data_creator, data_updater) VALUES (", TABLE_NAME3);
            // yyyymm 0 marks the opening-balance row, and UpdateProjectBeginBalanceTable looks the
            // row up by this value.
            query += string.Format("{0}, ", 0);
            query += string.Format("{0}, ", _ccode);
            query += string.Format("{0}, ", _gcode);
            query += string.Format("{0}, ", _begin_arrear);
            query += string.Format("{0}, ", _begin_recvbl);
            query += string.Format("NOW(), ");
            query += string.Format("{0}, ", GVar.LoginUser.UserCode);
            query += string.Format("{0} ", GVar.LoginUser.UserCode);
            query += ")";


            if (m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 프로젝트 Update
        /// isCheckedValidity : false 일경우  IsValidInput 유효성 체킹 후 실행
        ///                     true 일경우 유효성 체크 없이 즉시 실행
        /// </summary>
        /// <param name="_dtRow">Update 할 프로젝트 Data</param>
        /// <param name="_newCCode">new_ccode 새로 선택된 ccode </param>
        /// <param name="_oldCCode"> old_ccode 검색해서 불러온 ccode</param>
        /// <param name="_isCheckedValidity">유효성 체크 유무 옵션</param>
        /// <returns></returns>
        public bool DBUpdate(DataRow _dtRow, int _newCCode, int _oldCCode, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }


            string query = string.Empty;


            String start_date;
            start_date = Convert.ToDateTime(_dtRow["start_date"].ToString()).ToString("yyyy-MM-dd");


            String completedDate;
            completedDate = string.Empty;

            if (_dtRow["complete_date"].ToString() == string.Empty)
            {
                completedDate = "NULL";
            }
            else
            {
                completedDate = "'" + Convert.ToDateTime(_dtRow["complete_date"].ToString()).ToString("yyyy-MM-dd") + "'";
            }


            query = string.Format("UPDATE {0} SET ", TABLE_NAME1);
            query += string.Format("const_name = '{0}', ", SqlText(_dtRow["const_name"]));
            query += string.Format("start_date = '{0}', ", start_date);
            query += string.Format("complete_date = {0}, ", completedDate);
            query += string.Format("remarks = '{0}', ", SqlText(_dtRow["remarks"]));
            query += string.Format("charge_code = {0}, ", _dtRow["charge_code"]);
            query += string.Format("cust_charge_name = '{0}', ", SqlText(_dtRow["cust_charge_name"]));
            // hidden is converted to an integer, so a bool is written as 0 or 1.
            query += string.Format("hidden = {0}, ", Convert.ToInt32(_dtRow["hidden"]));
            query += string.Format("hpno = '{0}', ", SqlText(_dtRow["hpno"]));
            query += string.Format("faxno = '{0}', ", SqlText(_dtRow["faxno"]));
            query += string.Format("data_updater = {0} ", GVar.LoginUser.UserCode);
            // The WHERE clause also requires the logged-in office. A project of another office is
            // left unchanged, and the method returns false.
            query += string.Format(" WHERE code = {0} AND ocode = {1}", _dtRow[CODE_FIELD], GVar.LoginUser.OfficeCode);


            if (m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }

            // The cast requires the code column to hold a boxed int; any other numeric type throws
            // InvalidCastException. The link and balance updates run only after the project row
            // has changed, and their results are not checked.
            UpdateCustomer_x_ConstrtTable((int)_dtRow[CODE_FIELD], _newCCode, _oldCCode);
            UpdateProjectBeginBalanceTable(_newCCode, _oldCCode, _dtRow);

            return true;
        }


        /// <summary>
        /// 고객 x 프로젝트에 DB Update
        /// 프로젝트관리 DBUpdate에서 사용만 하며, 외부에서 사용하지 않음.
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_newccode"></param>
        /// <param name="_oldccode"></param>
        /// <returns></returns>
        private bool UpdateCustomer_x_ConstrtTable(int _code, int _newccode, int _oldccode)
        {

            String query;
            query = string.Empty;

            query = string.Format(" UPDATE {0} SET ", TABLE_NAME2);
            query += string.Format("ccode = {0}", _newccode);
            // The link row is found by the customer it had when the project was loaded, then moved
            // to the new customer. When the two codes are equal, the row keeps its customer.
            query += " WHERE ccode = " + _oldccode + " AND gcode = " + _code;

            if (m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 프로젝트 초기잔액 테이블에 DB Update
        /// 프로젝트관리 DBUpdate에서 사용만 하며, 외부에서 사용하지 않음.
        /// </summary>
        /// <param name="_newccode"></param>
        /// <param name="_oldccode"></param>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateProjectBeginBalanceTable(int _newccode, int _oldccode, DataRow _dtRow)
        {
            String query;
            query = string.Empty;

            query = string.Format("UPDATE {0} SET ", TABLE_NAME3);
            query += string.Format("ccode = {0}, ", _newccode);
            query += string.Format("begin_arrear = {0}, ", _dtRow["begin_arrear"]);
            query += string.Format("begin_recvbl = {0}, ", _dtRow["begin_recvbl"]);
            query += string.Format("data_updater = {0}", GVar.LoginUser.UserCode);
            // Only the opening-balance row (yyyymm 0) under the old customer is moved and given
            // the new amounts. Rows with other yyyymm values are not touched.
            query += " WHERE ccode = " + _oldccode + " AND yyyymm = 0 AND gcode = " + _dtRow[CODE_FIELD].ToString();

            if (m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// DB에서 의 프로젝트 삭제와 프로젝트에 속한 고객 x 프로젝트 DB 삭제
        /// isCheckedValidity : false 일경우  IsValidDelete() 유효성 체킹 후 실행
        ///                     true 일경우 유효성 체크 없이 즉시 실행
        /// </summary>
        /// <param name="_code">프로젝트 테이블의 코드(code)</param>
        /// <param name="_isCheckedValidity">유효성 체크 유무 옵션</param>
        /// <returns></returns>
        /// 
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if(! _isCheckedValidity && !IsValidDelete(_code) )
            {
                return false;
            }

            String query;
            query = string.Empty;


            // Rows that refer to the project are deleted before the project row itself. Each
            // delete must affect at least one row, or the method returns false. Deletes that have
            // already run are not undone.
            query = " DELETE FROM customer_x_constrt WHERE gcode = '" + SqlText(_code) + "'";

            if(m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }

            query = " DELETE FROM constrt_begin_balance WHERE gcode = '" + SqlText(_code) + "'";

            if(m_db.ExecuteNonQuery(query) <= 0)
            {
                return false;
            }


            // A message is shown only when the project row delete fails. The earlier failures
            // return false without a message.
            if( m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0 )
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

		/// <summary>
		/// 프로젝트 테이블에 입력하고자 하는 Row를 추가. 
		/// </summary>
		/// 
		public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{

			return true;
		}


		/// <summary>
		/// 프로젝트 테이블의 선택한 Row를 업데이트. 
		/// </summary>
		/// 
		public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			return true;
		}


		/// <summary>
		/// 지정된 Code에 해당하는 프로젝트를 프로젝트명 테이블로 부터 가져옮
		/// </summary>
		/// <param name="_code"></param>
		/// <param name="_db"></param>
		/// <returns></returns>
        public static string GetName(string _code, Database _db)
		{
			// The code is compared as a quoted string.
			string query = string.Format("SELECT const_name FROM constrt WHERE code = '{0}'", SqlText(_code));

			return _db.ExecuteScalar(query,false);
		}


		#region FindBox 처리용 클래스

		/// <summary>
		/// 프로젝트 FindBox에 사용하는 클래스
		/// </summary>
		/// 
		internal new class DataFind : IFindBox
		{
			/// <summary>
			/// The find box opens ProjectFindWindow with the caller's parameters. SetFindedData
			/// then reads code and const_name from the picked row.
			/// </summary>
			public System.Windows.Window GetFindWindow(object _parms)
			{
				return new ProjectFindWindow(_parms);
			}

			public FindWindowParamsBase GetFindParams()
			{
				return new ProjectFindWindow.Params("");
			}

			public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
			{
				_code = _dtRow[CODE_FIELD].ToString();
				_name = _dtRow["const_name"].ToString();
			}

            public string GetNameByCode(string _code, Database _db)
			{
				return GetName(_code, _db);
			}
		}

		#endregion

	}
}
