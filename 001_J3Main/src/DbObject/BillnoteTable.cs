/*
 * Builds INSERT, UPDATE and DELETE statements for the billnote table as literal SQL text and runs
 * them through the shared Database. Date columns are rewritten as yyyy-MM-dd, and quoted codes are
 * escaped. Each write first runs IsValidInput or IsValidDelete, unless the caller says that
 * validation was already done. InsertRow_Begin does the same insert as InsertRow and then adds a
 * matching row to billnote_begin, which DeleteRow removes before the bill itself. Static helpers
 * supply combo-box sources from code_dictionary and a code lookup, and the nested DataFind
 * connects a search window to them.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using MjLib.DB;
using J3Main.Modules;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
	/// <summary>
	/// 어음 관리의 DB I/O를 담당한다.  
	/// </summary>
	internal class BillnoteTable : TableBase
	{
		/// <summary>
		/// The key is the code column typed in by the user; no generated id is read back after an
		/// insert.
		/// </summary>
		public BillnoteTable(Database _db)
			: base(_db, BASE_TABLE, BASE_TABLE_PK, false)
		{
		}


		#region Member variables and constants

		public const string BASE_TABLE = "billnote";
		public const string BASE_TABLE_PK = "code";
		/// <summary>
		/// Shared lookup table read by the GetFillComboBoxData methods, each of which filters it by
		/// one category.
		/// </summary>
		private const string CODE_TABLE_NAME = "code_dictionary";
		private const string CODE_TABLE_PK = "code";

		/// <summary>
		/// Companion table holding one code per bill; InsertRow_Begin adds its rows and DeleteRow
		/// removes them.
		/// </summary>
		private const string BEGIN_TABLE_NAME = "billnote_begin";
		private const string BEGIN_TABLE_PK = "code";

		#endregion

		/// <summary>
		/// Does the same insert as InsertRow and then adds a billnote_begin row with the same code.
		/// It returns true only when both statements affect at least one row. The billnote row is
		/// written first, so a false from the second step comes back with the first row already
		/// stored.
		/// </summary>
		public bool InsertRow_Begin(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			// Skipping validation is meant for callers that have already run IsValidInput with
			// ADDNEW on this row.
			if (!_isCheckedValidity && !(IsValidInput(SaveMode.ADDNEW, _dtRow)))
			{
				return false;
			}

			string sql = string.Empty;
			StringBuilder sb = new StringBuilder();
			// The values below are appended in exactly the order of this 22-column list. Adding or
			// moving a column means changing both the list and the appends at the same position.
			sql = string.Format("INSERT INTO {0} (code, ocode, billpart, billtype, bankcode, amount, publisher, issuedate, expiredate, backsign,  ccode, dealdate, hidden, remarks, billstat, ccode2, outdate, outamount, outbigo," +
								"data_created, data_creator, data_updater) VALUES (", BASE_TABLE);

			m_db.InsertAppendA(sb, _dtRow["code"]);
			m_db.InsertAppendN(sb, _dtRow["ocode"]);
			m_db.InsertAppendN(sb, _dtRow["billpart"]);
			m_db.InsertAppendN(sb, _dtRow["billtype"]);
			m_db.InsertAppendA(sb, _dtRow["bankcode"]);
			m_db.InsertAppendN(sb, _dtRow["amount"]);
			m_db.InsertAppendA(sb, _dtRow["publisher"]);
			// DBNull.Value.ToString() is empty, so a null date takes the else branch and is
			// written as null. Other text is parsed by Convert.ToDateTime, which throws on text it
			// cannot read, and is rewritten as yyyy-MM-dd, which drops any time part. The original
			// text is kept only when it parses to DateTime.MinValue.
			if (_dtRow["issuedate"].ToString() != string.Empty)
			{
				string _issuedate = _dtRow["issuedate"].ToString();
				DateTime _date = Convert.ToDateTime(_issuedate);
				if (_date != DateTime.MinValue)
				{
					_issuedate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _issuedate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}

			if (_dtRow["expiredate"].ToString() != string.Empty)
			{
				string _expiredate = _dtRow["expiredate"].ToString();
				DateTime _date = Convert.ToDateTime(_expiredate);
				if (_date != DateTime.MinValue)
				{
					_expiredate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _expiredate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}
			m_db.InsertAppendA(sb, _dtRow["backsign"]);

			// An unset ccode, which GetNewRow fills with DBNull, is passed on as null instead of
			// as the row value.
			if (_dtRow["ccode"].ToString() != string.Empty)
			{
				m_db.InsertAppendN(sb, _dtRow["ccode"]);
			}
			else
			{
				m_db.InsertAppendN(sb, null);
			}
			if (_dtRow["dealdate"].ToString() != string.Empty)
			{
				string _dealdate = _dtRow["dealdate"].ToString();
				DateTime _date = Convert.ToDateTime(_dealdate);
				if (_date != DateTime.MinValue)
				{
					_dealdate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _dealdate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}

			m_db.InsertAppendN(sb, _dtRow["hidden"]);
			m_db.InsertAppendA(sb, _dtRow["remarks"]);
			m_db.InsertAppendN(sb, _dtRow["billstat"]);

			if (_dtRow["ccode2"].ToString() != string.Empty)
			{
				m_db.InsertAppendN(sb, _dtRow["ccode2"]);
			}
			else
			{
				m_db.InsertAppendN(sb, null);
			}
			if (_dtRow["outdate"].ToString() != string.Empty)
			{
				string _outdate = _dtRow["outdate"].ToString();
				DateTime _date = Convert.ToDateTime(_outdate);
				if (_date != DateTime.MinValue)
				{
					_outdate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _outdate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}
			
			m_db.InsertAppendN(sb, _dtRow["outamount"]);
			m_db.InsertAppendA(sb, _dtRow["outbigo"]);

			// Fills data_created with the NOW() text rather than with a value from the row.
			m_db.InsertAppendN(sb, "NOW()");
			m_db.InsertAppendN(sb, _dtRow["data_creator"]);
			m_db.InsertAppendN(sb, _dtRow["data_updater"]);
			sb.Append(")");

			sql += sb.ToString();

			// Fewer than one affected row returns false before the key is copied or the begin row
			// is added.
			if (m_db.ExecuteNonQuery(sql) <= 0)
			{
				return false;
			}

			// KeyField is filled from code only after the insert has succeeded.
			_dtRow[KeyField] = _dtRow["code"];

			// Runs only after the bill row exists, so billnote_begin never gets a code whose bill
			// insert failed.
			if (!Insert_Begin(_dtRow["code"].ToString()))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Adds the billnote_begin row for one bill, passing the code through InsertAppendA just as
		/// the bill's own code column is.
		/// </summary>
		private bool Insert_Begin(string _code)
		{
			string sql = string.Empty;
			StringBuilder sb = new StringBuilder();
			sql = string.Format("INSERT INTO {0} (code) VALUES (", BEGIN_TABLE_NAME);

			m_db.InsertAppendA(sb, _code);

			sb.Append(")");

			sql += sb.ToString();

			if (m_db.ExecuteNonQuery(sql) <= 0)
			{
				return false;
			}
			return true;
		}


		/// <param name="_isCheckedValidity">실제 insert 전에 유효성검사를 했는지 여부로 true 면 기 실시</param>
		public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			// Builds one INSERT for all 22 columns from the row's current values, handling dates
			// and customer codes as InsertRow_Begin does. It copies code into KeyField on success
			// and returns false when validation fails or no row is affected.
			if (!_isCheckedValidity && !(IsValidInput(SaveMode.ADDNEW, _dtRow)))
			{
				return false;
			}

			string sql = string.Empty;
			StringBuilder sb = new StringBuilder();
			sql = string.Format("INSERT INTO {0} (code, ocode, billpart, billtype, bankcode, amount, publisher, issuedate, expiredate, backsign,  ccode, dealdate, hidden, remarks, billstat, ccode2, outdate, outamount, outbigo," +
								"data_created, data_creator, data_updater) VALUES (", BASE_TABLE);

			m_db.InsertAppendA(sb, _dtRow["code"]);
			m_db.InsertAppendN(sb, _dtRow["ocode"]);
			m_db.InsertAppendN(sb, _dtRow["billpart"]);
			m_db.InsertAppendN(sb, _dtRow["billtype"]);
			m_db.InsertAppendA(sb, _dtRow["bankcode"]);
			m_db.InsertAppendN(sb, _dtRow["amount"]);
			m_db.InsertAppendA(sb, _dtRow["publisher"]);
			// Empty or DBNull becomes null; any other value is parsed and written as yyyy-MM-dd.
			if (_dtRow["issuedate"].ToString() != string.Empty)
			{
				string _issuedate = _dtRow["issuedate"].ToString();
				DateTime _date = Convert.ToDateTime(_issuedate);
				if (_date != DateTime.MinValue)
				{
					_issuedate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _issuedate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}

			if (_dtRow["expiredate"].ToString() != string.Empty)
			{
				string _expiredate = _dtRow["expiredate"].ToString();
				DateTime _date = Convert.ToDateTime(_expiredate);
				if (_date != DateTime.MinValue)
				{
					_expiredate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _expiredate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}
			m_db.InsertAppendA(sb, _dtRow["backsign"]);

			if (_dtRow["ccode"].ToString() != string.Empty)
			{
				m_db.InsertAppendN(sb, _dtRow["ccode"]);
			}
			else
			{
				m_db.InsertAppendN(sb, null);
			}
			if (_dtRow["dealdate"].ToString() != string.Empty)
			{
				string _dealdate = _dtRow["dealdate"].ToString();
				DateTime _date = Convert.ToDateTime(_dealdate);
				if (_date != DateTime.MinValue)
				{
					_dealdate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _dealdate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}

			m_db.InsertAppendN(sb, _dtRow["hidden"]);
			m_db.InsertAppendA(sb, _dtRow["remarks"]);
			m_db.InsertAppendN(sb, _dtRow["billstat"]);

			if (_dtRow["ccode2"].ToString() != string.Empty)
			{
				m_db.InsertAppendN(sb, _dtRow["ccode2"]);
			}
			else
			{
				m_db.InsertAppendN(sb, null);
			}
			if (_dtRow["outdate"].ToString() != string.Empty)
			{
				string _outdate = _dtRow["outdate"].ToString();
				DateTime _date = Convert.ToDateTime(_outdate);
				if (_date != DateTime.MinValue)
				{
					_outdate = _date.ToString("yyyy-MM-dd");
				}
				m_db.InsertAppendD(sb, _outdate);
			}
			else
			{
				m_db.InsertAppendD(sb, null);
			}

			m_db.InsertAppendN(sb, _dtRow["outamount"]);
			m_db.InsertAppendA(sb, _dtRow["outbigo"]);

			m_db.InsertAppendN(sb, "NOW()");
			m_db.InsertAppendN(sb, _dtRow["data_creator"]);
			m_db.InsertAppendN(sb, _dtRow["data_updater"]);
			sb.Append(")");

			sql += sb.ToString();

			if (m_db.ExecuteNonQuery(sql) <= 0)
			{
				return false;
			}

			_dtRow[KeyField] = _dtRow["code"];

			return true;
		}

		/// <param name="_isCheckedValidity">실제 update 전에 유효성검사를 했는지 여부로 true 면 기 실시</param>
		public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			// Sets every column except code, data_created and data_creator, and finds the row by
			// its code, so this method cannot change the code itself.
			if (!_isCheckedValidity && !(IsValidInput(SaveMode.EDIT, _dtRow)))
			{
				return false;
			}

			string sql = string.Empty;
			StringBuilder sb = new StringBuilder();
			sql = string.Format("UPDATE {0} SET ", BASE_TABLE);

			m_db.UpdateAppendN(sb, _dtRow, "ocode");
			m_db.UpdateAppendN(sb, _dtRow, "billpart");
			m_db.UpdateAppendN(sb, _dtRow, "billtype");
			m_db.UpdateAppendA(sb, _dtRow, "bankcode");
			m_db.UpdateAppendN(sb, _dtRow, "amount");
			m_db.UpdateAppendA(sb, _dtRow, "publisher");

			if (_dtRow["issuedate"].ToString() != string.Empty)
			{
				string _issuedate = _dtRow["issuedate"].ToString();
				DateTime _date = Convert.ToDateTime(_issuedate);
				if (_date != DateTime.MinValue)
				{
					_issuedate = _date.ToString("yyyy-MM-dd");
				}
				m_db.UpdateAppendA(sb, "issuedate", _issuedate);
			}
			else
			{
				m_db.UpdateAppendA(sb, "issuedate", null);
			}

			if (_dtRow["expiredate"].ToString() != string.Empty)
			{
				string _expiredate = _dtRow["expiredate"].ToString();
				DateTime _date = Convert.ToDateTime(_expiredate);
				if (_date != DateTime.MinValue)
				{
					_expiredate = _date.ToString("yyyy-MM-dd");
				}
				m_db.UpdateAppendA(sb, "expiredate", _expiredate);
			}
			else
			{
				m_db.UpdateAppendA(sb, "expiredate", null);
			}

			m_db.UpdateAppendA(sb, _dtRow, "backsign");
			if (_dtRow["ccode"].ToString() != string.Empty)
			{
				m_db.UpdateAppendN(sb, _dtRow, "ccode");
			}
			else
			{
				m_db.UpdateAppendN(sb, "ccode", null);
			}
			if (_dtRow["dealdate"].ToString() != string.Empty)
			{
				string _dealdate = _dtRow["dealdate"].ToString();
				DateTime _date = Convert.ToDateTime(_dealdate);
				if (_date != DateTime.MinValue)
				{
					_dealdate = _date.ToString("yyyy-MM-dd");
				}
				m_db.UpdateAppendA(sb, "dealdate", _dealdate);
			}
			else
			{
				m_db.UpdateAppendA(sb, "dealdate", null);
			}

			m_db.UpdateAppendN(sb, _dtRow, "hidden");
			m_db.UpdateAppendA(sb, _dtRow, "remarks");
			m_db.UpdateAppendN(sb, _dtRow, "billstat");

			// This branch tests for DBNull rather than for empty text, so an empty string in
			// ccode2 is passed on as the row value.
			if (_dtRow["ccode2"] != DBNull.Value)
			{
				m_db.UpdateAppendN(sb, _dtRow, "ccode2");
			}
			else
			{
				m_db.UpdateAppendN(sb, "ccode2", null);
			}

			if (_dtRow["outdate"].ToString() != string.Empty)
			{
				string _outdate = _dtRow["outdate"].ToString();
				DateTime _date = Convert.ToDateTime(_outdate);
				if (_date != DateTime.MinValue)
				{
					_outdate = _date.ToString("yyyy-MM-dd");
				}
				m_db.UpdateAppendA(sb, "outdate", _outdate);
			}
			else
			{
				m_db.UpdateAppendA(sb, "outdate", null);
			}

			
			m_db.UpdateAppendN(sb, _dtRow, "outamount");
			m_db.UpdateAppendA(sb, _dtRow, "outbigo");

			// Only the updater is recorded; this statement sets no update time.
			m_db.UpdateAppendN(sb, _dtRow, "data_updater");

			// The code is quoted after backslashes and single quotes are doubled; for example,
			// a'b\c is written as 'a''b\\c'.
			sb.AppendFormat(" WHERE {0} = '{1}'", "code", _dtRow["code"].ToString().Replace("\\", "\\\\").Replace("'", "''"));

			sql += sb.ToString();

			if (m_db.ExecuteNonQuery(sql) <= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Deletes the billnote_begin row and then the bill. When validation is skipped, a null
		/// code reaches the escaping and becomes ''.
		/// </summary>
		public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
		{
			if (!_isCheckedValidity && !(IsValidDelete(_code)))
			{
				return false;
			}
			_code = "'" + (_code ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'";

			// The affected count is ignored here, so a bill that has no begin row can still be
			// deleted.
			m_db.ExecuteDeleteN(BEGIN_TABLE_NAME, "code", _code);

			// Only the bill row's count decides the result; zero rows shows the delete-failed
			// message.
			if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
			{
				MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the base checks, then length limits, then required fields, then uniqueness of code,
		/// and stops at the first failure. The limits are code 20, publisher 30, backsign 50, and
		/// remarks and outbigo 100.
		/// </summary>
		public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
		{
			if (!(base.IsValidInput(_saveMode, _dtRow)))
			{
				return false;
			}

			// 글자 수 체크

			if (!(IsValidCaseMaxLength("어음번호", "code", _dtRow, 20)))
			{
				return false;
			}

			if (!(IsValidCaseMaxLength("발행인", "publisher", _dtRow, 30)))
			{
				return false;
			}

			if (!(IsValidCaseMaxLength("배서인", "backsign", _dtRow, 50)))
			{
				return false;
			}


			if (!(IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)))
			{
				return false;
			}

			if (!(IsValidCaseMaxLength("처리메모", "outbigo", _dtRow, 100)))
			{
				return false;
			}


			// 필수 입력 항목 체크
			if (!(IsValidCaseRequired("어음번호", "code", _dtRow)))
			{
				return false;
			}

			if (!(IsValidCaseRequired("어음종류", "billtype", _dtRow)))
			{
				return false;
			}
			if (!(IsValidCaseRequired("지급은행", "bankcode", _dtRow)))
			{
				return false;
			}
			
			if (!(IsValidCaseRequired("액면가", "amount", _dtRow)))
			{
				return false;
			}

			if (!(IsValidCaseRequired("발행일자", "issuedate", _dtRow)))
			{
				return false;
			}

			if (!(IsValidCaseRequired("만기일자", "expiredate", _dtRow)))
			{
				return false;
			}

			if (!(IsValidCaseRequired("수령업체 혹은 지급업체", "ccode", _dtRow)))
			{
				return false;
			}

			if (!(IsValidCaseRequired("수령일자 혹은 지급일자", "dealdate", _dtRow)))
			{
				return false;
			}

			// 유일(Uniq) 여부 체크
			if (!IsValidCaseUniq("어음번호", "code", _dtRow, false, true, _saveMode))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Rejects a null code with the select-a-row message after the base check, and then runs
		/// the reference check on the tables in param.
		/// </summary>
		public override bool IsValidDelete(string _code)
		{
			if (!(base.IsValidDelete(_code)))
			{
				return false;
			}

			if (_code == null)
			{
				MessageBox.Show(Properties.Resources.MSG_DEL_SELECT);
				return false;
			}
			// Each row gives a table, its referencing column and a screen label; payment and
			// receive both point to a bill through billnote_code.
			string[,] param = new string[,] 
			{ 
				{ "payment", "billnote_code", "출금관리"}, 
				{ "receive", "billnote_code", "입금관리"}, 
			};

			if (!(this.IsOkForeignKeyChecks(_code, param, true)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A new bill starts in the logged-in user's office with both customer codes set to DBNull,
		/// which the inserts turn into null.
		/// </summary>
		public override DataRow GetNewRow(DataTable _dtTable)
		{
			DataRow dtRow = base.GetNewRow(_dtTable);

			dtRow["ocode"] = GVar.LoginUser.OfficeCode;
			dtRow["ccode"] = DBNull.Value;
			dtRow["ccode2"] = DBNull.Value;
			return dtRow;
		}


        /// <summary>
        /// 코드로부터 이름을 구해서 반환
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public static string GetName(string _code, Database _db)
		{
			// Selects code itself, so the result is that same code when the bill exists. The input
			// is escaped as in UpdateRow.
			string sql = string.Format("SELECT code FROM {0} WHERE code = '{1}'",
									BASE_TABLE, (_code ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''"));

			return _db.ExecuteScalar(sql, false);
		}

        /// <summary>
        /// Returns code_dictionary entries of category 12, using code as the value and name as the
        /// display text, ordered by code. The 13 and 14 variants differ only in the category
        /// number.
        /// </summary>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData12()
        {
            FillComboBoxUtil.FillComboBoxData data = new FillComboBoxUtil.FillComboBoxData();
            data.TableName = CODE_TABLE_NAME;
            data.ValueField = "code";
            data.DisplayField = "name";
            data.SqlWhere = "cate_code = 12";
            data.SqlOrderBy = "code";
            return data;
        }

        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData13()
        {
            FillComboBoxUtil.FillComboBoxData data = new FillComboBoxUtil.FillComboBoxData();
            data.TableName = CODE_TABLE_NAME;
            data.ValueField = "code";
            data.DisplayField = "name";
            data.SqlWhere = "cate_code = 13";
            data.SqlOrderBy = "code";
            return data;
        }

        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData14()
        {
            FillComboBoxUtil.FillComboBoxData data = new FillComboBoxUtil.FillComboBoxData();
            data.TableName = CODE_TABLE_NAME;
            data.ValueField = "code";
            data.DisplayField = "name";
            data.SqlWhere = "cate_code = 14";
            data.SqlOrderBy = "code";
            return data;
        }

		/// <summary>
		/// Opens BillnoteFindWindow with empty starting params and reports the chosen row's code as
		/// both the code and the name, matching GetName.
		/// </summary>
		internal class DataFind : IFindBox
		{
			public Window GetFindWindow(object _parms)
			{
				return new BillnoteFindWindow(_parms);
			}

			public FindWindowParamsBase GetFindParams()
			{
				return new BillnoteFindWindow.Params("");
			}

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
			{
				_code = _dtRow["code"].ToString();
                _name = _dtRow["code"].ToString();
			}

			public string GetNameByCode(string _code, Database _db)
			{
				return BillnoteTable.GetName(_code, _db);
			}

		}
	}
}
