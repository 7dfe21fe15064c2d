/*
 * Stores per-customer special unit prices in the special_price table and updates the related
 * product master and detail rows. SaveSpecialPrice checks for an existing row for one product,
 * customer and business type, then either inserts it through InsertRow or changes the price
 * through UpdateRow. InsertRow and UpdateRow also handle an optional remarks column, which is used
 * only when the caller's table has it. Every write builds its SQL text with the m_db append
 * helpers, fails when no row is affected, and an insert copies the generated nidx back into the
 * caller's row.
 */
namespace J3Main.DbObject
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Text;

	using MjLib;
	using MjLib.DB;

	class SpecialpriceTable : TableBase
	{
		/// <summary>
		/// The base class receives this table name and key column, and InsertRow writes the
		/// generated id into that key column of the row.
		/// </summary>
		private const string BASE_TABLE = "special_price";
		private const string BASE_TABLE_PK = "nidx";

		private const string MAST_TABLE_NAME = "product_m";
		private const string MAST_TABLE_PK = "code";
		private const string DET_TABLE_NAME = "product_d";
		/// <summary>
		/// pcode is both the product column in product_d and the product column name in
		/// special_price, so the insert and update code use this constant for special_price as
		/// well.
		/// </summary>
		private const string DET_TABLE_PK = "pcode";

		private const int CODE_MIN = 1;
		private const int CODE_MAX = 9999;

		//---------------------------------------------------------------------------
		public SpecialpriceTable(Database _db)
			: base(_db, BASE_TABLE, BASE_TABLE_PK, true)
		{
		}

		//---------------------------------------------------------------------------
		//	기본 정보 갱신
		//-------------------------------------------------------------------------------
		public bool UpdateRow_Product(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			// Passing true skips the name and norm length checks.
			if (!_isCheckedValidity)
			{
				if (!IsValidInput_new(_dtRow))
				{
					return false;
				}
			}

			// The detail table is updated only after the master update changes a row; either
			// failure returns false right away.
			if (!this.UpdateProductMastTable(_dtRow))
			{
				return false;
			}

			if (!this.UpdateProductDetTable(_dtRow))
			{
				return false;
			}

			return true;
		}

		private bool UpdateProductMastTable(DataRow _dtRow)
		{
			string cmdText = string.Empty;
			StringBuilder setText = new StringBuilder();

			cmdText = "UPDATE product_m SET ";
			this.m_db.UpdateAppendA(setText, _dtRow, "name");
			this.m_db.UpdateAppendA(setText, _dtRow, "norm");
			this.m_db.UpdateAppendN(setText, _dtRow, "data_updater");
			// The master row is found by the row's code column.
			setText.AppendFormat(" WHERE {0} = {1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);
			cmdText += setText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Rejects the row when name or norm is longer than 100 characters; the Korean labels are
		/// passed along for the message text.
		/// </summary>
		public bool IsValidInput_new(DataRow _dtRow)
		{
			if (!this.IsValidCaseMaxLength("상품명", "name", _dtRow, 100))
			{
				return false;
			}
			if (!this.IsValidCaseMaxLength("규격", "norm", _dtRow, 100))
			{
				return false;
			}
			return true;
		}

		private bool UpdateProductDetTable(DataRow _dtRow)
		{
			string cmdText = string.Empty;
			StringBuilder setText = new StringBuilder();

			cmdText = "UPDATE product_d SET ";
			this.m_db.UpdateAppendN(setText, _dtRow, "buyprice");
			this.m_db.UpdateAppendN(setText, _dtRow, "saleprice");
			this.m_db.UpdateAppendN(setText, _dtRow, "data_updater");
			// The detail row is matched by product and site, and its pcode takes the value of the
			// row's code column.
			setText.AppendFormat(" WHERE {0} = {1} and {2} = {3}", DET_TABLE_PK, _dtRow[MAST_TABLE_PK], "ocode", _dtRow["ocode"]);
			cmdText += setText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			return true;
		}


		//-------------------------------------------------------------------------------
		//	신규 저장
		//-------------------------------------------------------------------------------

		public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{

			StringBuilder mstText = new StringBuilder();
			string cmdText = string.Empty;
			DateTime StartDateTime;
			DateTime EndDateTime;
			string StartDate = string.Empty;
			string EndDate = string.Empty;

			// The values appended below must follow this column order, because the VALUES list is
			// built by position.
			cmdText = string.Format("INSERT INTO {0} (pcode, ccode, biztype, price, start_date, end_date, remarks, data_created, data_creator, data_updater) VALUES (", BASE_TABLE);

			this.m_db.InsertAppendN(mstText, _dtRow[DET_TABLE_PK]);
			this.m_db.InsertAppendN(mstText, _dtRow["ccode"]);
			this.m_db.InsertAppendN(mstText, _dtRow["biztype"]);
			this.m_db.InsertAppendN(mstText, _dtRow["price"]);
			#region 일자 null 체크
			// An empty start_date becomes null; otherwise the text is parsed and, unless it parses
			// to DateTime.MinValue, reformatted as yyyy-MM-dd.
			if (_dtRow["start_date"].ToString() != string.Empty)
			{
				StartDate = _dtRow["start_date"].ToString();
				// Convert.ToDateTime throws on text that is not a date.
				StartDateTime = Convert.ToDateTime(StartDate);

				if (StartDateTime != DateTime.MinValue)
				{
					StartDate = StartDateTime.ToString("yyyy-MM-dd");
				}
				// In this insert the dates go through InsertAppendD, while UpdateRow writes them
				// with UpdateAppendA.
				this.m_db.InsertAppendD(mstText, StartDate);
			}
			else
			{
				this.m_db.InsertAppendD(mstText, null);
			}
			if (_dtRow["end_date"].ToString() != string.Empty)
			{
				EndDate = _dtRow["end_date"].ToString();
				EndDateTime = Convert.ToDateTime(EndDate);

				if (EndDateTime != DateTime.MinValue)
				{
					EndDate = EndDateTime.ToString("yyyy-MM-dd");
				}
				this.m_db.InsertAppendD(mstText, EndDate);
			}
			else
			{
				this.m_db.InsertAppendD(mstText, null);
			}
			#endregion
			// When the caller's table has no remarks column, null is inserted so the VALUES list
			// still lines up with the column list.
			this.m_db.InsertAppendA(mstText, _dtRow.Table.Columns.Contains("remarks") ? _dtRow["remarks"] : null);
			// data_created takes the SQL NOW() expression.
			this.m_db.InsertAppendN(mstText, "NOW()");
			this.m_db.InsertAppendN(mstText, _dtRow["data_creator"]);
			this.m_db.InsertAppendN(mstText, _dtRow["data_updater"]);
			mstText.Append(")");

			cmdText += mstText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			// The new nidx is stored in the caller's row so later updates and deletes can find it.
			int curPk = this.m_db.GetLastInsertID();

			_dtRow[KeyField] = curPk;

			return true;
		}

		public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			StringBuilder setText = new StringBuilder();
			string cmdText = string.Empty;
			DateTime StartDateTime;
			DateTime EndDateTime;
			string StartDate = string.Empty;
			string EndDate = string.Empty;

			cmdText = string.Format("UPDATE {0} SET ", BASE_TABLE);

			// Every special_price column is rewritten, including product, customer and business
			// type, and the row is found by nidx.
			this.m_db.UpdateAppendN(setText, _dtRow, DET_TABLE_PK);
			this.m_db.UpdateAppendN(setText, _dtRow, "ccode");
			this.m_db.UpdateAppendN(setText, _dtRow, "biztype");
			this.m_db.UpdateAppendN(setText, _dtRow, "price");
			#region 일자 null 체크
			// Dates are normalized as in InsertRow, and empty values are set to null.
			if (_dtRow["start_date"].ToString() != string.Empty)
			{
				StartDate = _dtRow["start_date"].ToString();
				StartDateTime = Convert.ToDateTime(StartDate);
				if (StartDateTime != DateTime.MinValue)
				{
					StartDate = StartDateTime.ToString("yyyy-MM-dd");
				}
				this.m_db.UpdateAppendA(setText, "start_date", StartDate);
			}
			else
			{
				this.m_db.UpdateAppendA(setText, "start_date", null);
			}
			if (_dtRow["end_date"].ToString() != string.Empty)
			{
				EndDate = _dtRow["end_date"].ToString();
				EndDateTime = Convert.ToDateTime(EndDate);

				if (EndDateTime != DateTime.MinValue)
				{
					EndDate = EndDateTime.ToString("yyyy-MM-dd");
				}
				this.m_db.UpdateAppendA(setText, "end_date", EndDate);
			}
			else
			{
				this.m_db.UpdateAppendA(setText, "end_date", null);
			}
			#endregion
			// remarks is written only when the row's table has that column; otherwise the stored
			// remarks stay as they are.
			if (_dtRow.Table.Columns.Contains("remarks")) this.m_db.UpdateAppendA(setText, _dtRow, "remarks");
			this.m_db.UpdateAppendN(setText, _dtRow, "data_updater");

			// nidx must already be set in the row, either loaded from the table or filled in by
			// InsertRow.
			setText.AppendFormat(" WHERE {0} = {1}", BASE_TABLE_PK, _dtRow[BASE_TABLE_PK]);

			cmdText += setText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works like InsertRow without dates or remarks, so those columns are not part of this
		/// insert.
		/// </summary>
		public bool InsertRow_Batch(DataRow _dtRow, bool _isCheckedValidity = false)
		{

			StringBuilder mstText = new StringBuilder();
			string cmdText = string.Empty;

			cmdText = string.Format("INSERT INTO {0} (pcode, ccode, biztype, price, data_created, data_creator, data_updater) VALUES (", BASE_TABLE);

			this.m_db.InsertAppendN(mstText, _dtRow[DET_TABLE_PK]);
			this.m_db.InsertAppendN(mstText, _dtRow["ccode"]);
			this.m_db.InsertAppendN(mstText, _dtRow["biztype"]);
			this.m_db.InsertAppendN(mstText, _dtRow["price"]);
			this.m_db.InsertAppendN(mstText, "NOW()");
			this.m_db.InsertAppendN(mstText, _dtRow["data_creator"]);
			this.m_db.InsertAppendN(mstText, _dtRow["data_updater"]);
			mstText.Append(")");

			cmdText += mstText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			int curPk = this.m_db.GetLastInsertID();

			_dtRow[KeyField] = curPk;

			return true;
		}

		/// <summary>
		/// Leaves start_date, end_date and remarks unchanged.
		/// </summary>
		public bool UpdateRow_Batch(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			StringBuilder setText = new StringBuilder();
			string cmdText = string.Empty;

			cmdText = string.Format("UPDATE {0} SET ", BASE_TABLE);

			this.m_db.UpdateAppendN(setText, _dtRow, DET_TABLE_PK);
			this.m_db.UpdateAppendN(setText, _dtRow, "ccode");
			this.m_db.UpdateAppendN(setText, _dtRow, "biztype");
			this.m_db.UpdateAppendN(setText, _dtRow, "price");
			this.m_db.UpdateAppendN(setText, _dtRow, "data_updater");

			setText.AppendFormat(" WHERE {0} = {1}", BASE_TABLE_PK, _dtRow[BASE_TABLE_PK]);

			cmdText += setText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			return true;
		}

		public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
		{
			string cmdText = string.Empty;
			int nidx;

			// A code that is not a whole number returns false without running SQL.
			if (!int.TryParse(_code, out nidx))
			{
				return false;
			}

			cmdText = string.Format("DELETE FROM {0}", BASE_TABLE);

			cmdText = cmdText + " WHERE nidx = " + nidx;

			// Returns false when no row has that nidx.
			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accepts every row and every delete.
		/// </summary>
		public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
		{
			return true;
		}

		public override bool IsValidDelete(string _code)
		{
			return true;
		}


		public override DataRow GetNewRow(DataTable _dtTable)
		{
			DataRow dr = base.GetNewRow(_dtTable);


			return dr;
		}

		/// <summary>
		/// Keeps at most one price per product, customer and business type: it inserts when no row
		/// matches, returns true when the stored price already equals _price, and otherwise updates
		/// price and data_updater.
		/// </summary>
		public static bool SaveSpecialPrice(Database _db, double _price, int _pcode, int _ccode, BizMode _bizMode)
		{
			string sql = string.Format("SELECT * FROM special_price WHERE pcode = {0} AND ccode = {1} AND biztype = {2}", _pcode, _ccode, (int)_bizMode);

			DataTable dt = _db.GetDataTable(sql, true, false);

			// A failed lookup, meaning a null table, returns false.
			if (dt == null)
			{
				return false;
			}


			SpecialpriceTable gTable = new SpecialpriceTable(_db);
			DataRow dr;

			if (dt.Rows.Count == 0)
			{
				// The new row uses the schema of the queried special_price table, so it includes
				// the remarks column and InsertRow writes its value.
				dr = gTable.GetNewRow(dt);

				dr[DET_TABLE_PK] = _pcode;
				dr["ccode"] = _ccode;
				dr["biztype"] = (int)_bizMode;
				dr["price"] = _price;

				return gTable.InsertRow(dr);
			}

			// Only the first matching row is used.
			dr = dt.Rows[0];

			// The unboxing cast needs price to be a non-null double. For example, stored 1200.0
			// and _price 1200.0 return true with no write.
			if ((double)dr["price"] == _price)
			{
				return true;
			}

			dr["price"] = _price;
			// Because the loaded row has a remarks column, UpdateRow also writes its current
			// remarks back.
			dr["data_updater"] = GVar.LoginUser.UserCode;

			return gTable.UpdateRow(dr);
		}

		//-------------------------------------------------------------------------------
		//	거래처별 특별단가 목록 : 상품코드, 상품명, 규격과 사업장(_ocode)의 매입가/매출가를 붙인다
		//-------------------------------------------------------------------------------
		public static DataTable GetListByCustomer(Database _db, int _ccode, BizMode _bizMode, int _ocode)
		{
			// The inner join drops price rows with no product_m row. The left join keeps rows
			// without a product_d entry for the site, and their buyprice and saleprice are null.
			string sql = "SELECT b.nidx, b.pcode, b.ccode, b.biztype, b.price, b.start_date, b.end_date, b.data_creator, b.data_updater,"
				+ " a.code1, a.name, a.norm, d.buyprice, d.saleprice"
				+ " FROM (special_price AS b INNER JOIN product_m AS a ON b.pcode = a.code)"
				+ " LEFT JOIN product_d AS d ON (b.pcode = d.pcode AND d.ocode = @ocode)"
				+ " WHERE b.ccode = @ccode AND b.biztype = @biztype ORDER BY a.code";
			// The site, customer and business type are sent as parameters that match the named
			// placeholders.
			DbParameter[] ps = { _db.CreateDbParameter("@ocode", _ocode), _db.CreateDbParameter("@ccode", _ccode), _db.CreateDbParameter("@biztype", (int)_bizMode) };

			return _db.GetDataTable(sql, ps, false);
		}
	}
}
