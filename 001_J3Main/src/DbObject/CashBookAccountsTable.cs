/*
 * Maintains the expense and income account list in cashbook_accounts. The insert leaves the key to
 * the database and reads it back with GetLastInsertID, while update and delete find the row by
 * that key. After a successful insert or update, the row's timestamps are set from the local clock
 * and AcceptChanges marks the row unchanged. Deletion first runs IsValidDelete against
 * cashbook.acntcode. The static members feed combo boxes, name lookups and the nested DataFind.
 */
using System.Data;
using System.Text;
using System.Windows;
using MjLib.DB;
using J3Main.Modules;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
	/// <summary>
	/// 경비 계정과목
	/// </summary>
	internal class CashBookAccountsTable : TableBase
	{
		public CashBookAccountsTable(Database _db)
			: base(_db, TABLE_NAME, CODE_FIELD, true)
		{
		}


		#region Member variables and constants

		private const string TABLE_NAME = "cashbook_accounts";
		private const string CODE_FIELD = "code";

		#endregion

		/// <param name="_isCheckedValidity">실제 insert 전에 유효성검사를 했는지 여부로 true 면 기 실시</param>
		public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			// code is left out of the column list; after the insert, GetLastInsertID supplies the
			// new key, which is written into KeyField.
			if (!_isCheckedValidity && !(IsValidInput(SaveMode.ADDNEW, _dtRow)))
			{
				return false;
			}

			string sql = string.Empty;
			StringBuilder sb = new StringBuilder();
			sql = "INSERT INTO cashbook_accounts (name, `section`, profits_yn, hidden, data_created, data_creator, data_updater) VALUES (";

			m_db.InsertAppendA(sb, _dtRow["name"]);
			m_db.InsertAppendN(sb, _dtRow["section"]);
			m_db.InsertAppendN(sb, _dtRow["profits_yn"]);
			m_db.InsertAppendN(sb, _dtRow["hidden"]);

			m_db.InsertAppendN(sb, "NOW()");
			m_db.InsertAppendN(sb, _dtRow["data_creator"]);
			m_db.InsertAppendN(sb, _dtRow["data_updater"]);

			sb.Append(")");

			sql += sb.ToString();

			if (m_db.ExecuteNonQuery(sql) <= 0)
			{
				return false;
			}

			int code = m_db.GetLastInsertID();
			_dtRow[KeyField] = code;

			// Both timestamps get one local time so the row matches without being reread, and
			// AcceptChanges then clears its modified state.
			System.DateTime now = System.DateTime.Now;
			_dtRow["data_created"] = now;
			_dtRow["data_updated"] = now;
			_dtRow.AcceptChanges();

			return true;
		}

		/// <param name="_isCheckedValidity">실제 update 전에 유효성검사를 했는지 여부로 true 면 기 실시</param>
		public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			if (!_isCheckedValidity && !(IsValidInput(SaveMode.EDIT, _dtRow)))
			{
				return false;
			}

			string sql = string.Empty;
			StringBuilder sb = new StringBuilder();
			sql = "UPDATE cashbook_accounts SET ";

			m_db.UpdateAppendA(sb, _dtRow, "name");
			// section is passed by its backtick-quoted name, the same quoting the insert's column
			// list uses.
			m_db.UpdateAppendN(sb, "`section`", _dtRow["section"]);
			m_db.UpdateAppendN(sb, _dtRow, "profits_yn");
			m_db.UpdateAppendN(sb, _dtRow, "hidden");
			m_db.UpdateAppendN(sb, _dtRow, "data_updater");
			// The key is written unquoted, as the numeric value read back at insert.
			sb.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);

			sql += sb.ToString();

			if (m_db.ExecuteNonQuery(sql) <= 0)
			{
				return false;
			}
			_dtRow["data_updated"] = System.DateTime.Now;
			_dtRow.AcceptChanges();

			return true;
		}

		public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
		{
			if (!_isCheckedValidity && !(IsValidDelete(_code)))
			{
				return false;
			}

			// The code is passed to ExecuteDeleteN as given, without the quoting that
			// BillnoteTable adds.
			if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
			{
				MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The name is required, at most 50 characters long and unique; the checks stop at the
		/// first failure.
		/// </summary>
		public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
		{
			if (!(base.IsValidInput(_saveMode, _dtRow)))
			{
				return false;
			}

			// division 필수 입력 항목 체크
			if (!(IsValidCaseRequired("계정명", "name", _dtRow)))
			{
				return false;
			}


			// division 유일(Uniq) 여부 체크
			if (!(IsValidCaseMaxLength("계정명", "name", _dtRow, 50)))
			{
				return false;
			}

			if (!IsValidCaseUniq("계정명", "name", _dtRow, false, true, _saveMode))
			{
				return false;
			}

			// division 관련된 DB 값 체크
			if (_saveMode != SaveMode.ADDNEW)
			{
			}

			return true;
		}
		public override bool IsValidDelete(string _code)
		{
			if (!(base.IsValidDelete(_code)))
			{
				return false;
			}

			// cashbook.acntcode is the only listed reference to an account.
			string[,] param = new string[,] 
			{ 
				{ "cashbook", "acntcode", "경비관리"}, 
			};

			if (!(this.IsOkForeignKeyChecks(_code, param, true)))
			{
				return false;
			}

			return true;
		}

		public override DataRow GetNewRow(DataTable _dtTable)
		{
			DataRow dtRow = base.GetNewRow(_dtTable);
			dtRow["section"] = 1; // 경비(지출) 계정, 0은 수입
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
			// Returns the name of the account with a matching code, escaping the code the same way
			// BillnoteTable does.
			string sql = string.Format("SELECT name FROM {0} WHERE code = '{1}'",
									TABLE_NAME, (_code ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''"));

			return _db.ExecuteScalar(sql, false);
		}

		/// <summary>
		/// ComboBox에 Code 관련한 내용을 넣기 위해 보낸다.  
		/// </summary>
        /// <returns></returns>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData()
		{
            FillComboBoxUtil.FillComboBoxData data = new FillComboBoxUtil.FillComboBoxData();
			data.TableName = TABLE_NAME;
			data.ValueField = CODE_FIELD;
            data.DisplayField = "name";
			data.SqlOrderBy = CODE_FIELD;
			return data;
		}

		/// <summary>
		/// ComboBox에 Code 관련한 내용을 넣기 위해 보낸다.  
		/// </summary>
        /// <returns></returns>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxDataWithParam(BizMode _BizMode)
		{
            FillComboBoxUtil.FillComboBoxData data = new FillComboBoxUtil.FillComboBoxData();
			data.ValueField = CODE_FIELD;
			data.DisplayField = "name";
			
			// Lists only accounts whose section equals the numeric value of _BizMode, so the
			// enum's numbers must match the section values. FullSql carries the whole query, so
			// TableName and SqlOrderBy stay unset.
			string _sql = "select code, name from cashbook_accounts";
			_sql += " WHERE `section` = " + ((int)_BizMode).ToString();
			_sql += " ORDER BY name";
			data.FullSql = _sql;
			return data;
		}

		/// <summary>
		/// Returns the chosen row's code and name, and resolves a code to its name through GetName.
		/// </summary>
		internal class DataFind : IFindBox
		{
			public Window GetFindWindow(object _parms)
			{
				return new CashBookAccountsFindWindow(_parms);
			}

			public FindWindowParamsBase GetFindParams()
			{
				return new CashBookAccountsFindWindow.Params("");
			}

			public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
			{
				_code = _dtRow[CODE_FIELD].ToString();
				_name = _dtRow["name"].ToString();
			}

			public string GetNameByCode(string _code, Database _db)
			{
				return CashBookAccountsTable.GetName(_code, _db);
			}

		}
	}
}
