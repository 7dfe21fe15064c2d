/*
 * Records opening stock for a product at a site and warehouse in stock_begin and keeps current
 * stock in step through StockCurrentTable.UpdateQty. An insert passes the full opening quantity to
 * UpdateQty, and a quantity update passes only the difference from the row's original value. The
 * inherited InsertRow, UpdateRow and DeleteRow do no database work and return true.
 */
namespace J3Main.DbObject
{
	using System.Data;
	using System.Text;

	using MjLib;
	using MjLib.DB;

	class StockBeginTable : TableBase
	{
		private const string TABLE_NAME = "stock_begin";
		/// <summary>
		/// In the caller's rows, code holds the product code, which is written to the pcode column;
		/// the generated id goes into nidx.
		/// </summary>
		private const string CODE_FIELD = "code";

		//---------------------------------------------------------------------------
		public StockBeginTable(Database _db)
			: base(_db, TABLE_NAME, CODE_FIELD, true)
		{
		}

		//-------------------------------------------------------------------------------
		//	창고재고 입력
		//-------------------------------------------------------------------------------
		public bool DBInsert(DataRow _dtRow,	int _OCode, int _SCode)
		{
			StringBuilder mstText = new StringBuilder();
			string cmdText = string.Empty;
			// An empty qty is treated as "0" for the stock adjustment after the insert.
			string QTY = _dtRow["qty"].ToString();
			if (QTY == string.Empty)
			{
				QTY = "0";
			}

			// The price stored with the opening stock is the product's buyprice for the given
			// site, read from product_d.
			string Buyprice = this.m_db.ExecuteScalar(
				string.Format("SELECT d.buyprice FROM product_d AS d WHERE d.pcode = {0} and d.ocode = {1}", _dtRow[CODE_FIELD],_OCode.ToString()), false);
			cmdText = string.Format("INSERT INTO {0}(yyyymm, pcode, ocode, scode, qty, price, remarks, data_created, data_creator, data_updater) VALUES (", TABLE_NAME);

			this.m_db.InsertAppendN(mstText, 0);	// yyyymm			=> 0(고정)
			this.m_db.InsertAppendN(mstText, _dtRow[CODE_FIELD]);	//pcode
			this.m_db.InsertAppendN(mstText, _OCode);
			this.m_db.InsertAppendN(mstText, _SCode);
			this.m_db.InsertAppendN(mstText, _dtRow["qty"]);
			this.m_db.InsertAppendN(mstText, Buyprice);
			this.m_db.InsertAppendA(mstText, _dtRow["remarks"]);
			this.m_db.InsertAppendN(mstText, "NOW()");
			this.m_db.InsertAppendN(mstText, _dtRow["data_creator"]);
			this.m_db.InsertAppendN(mstText, _dtRow["data_updater"]);
			mstText.Append(")");

			cmdText += mstText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			// The generated id is written to nidx, not to code, because code holds the product.
			_dtRow["nidx"] = this.m_db.GetLastInsertID();

            double lastqty = 0;
			lastqty = double.Parse(QTY);
			int intPcode = int.Parse(_dtRow[CODE_FIELD].ToString());

			// Current stock rises by the full opening quantity; for example, qty 10 adds 10. This
			// runs only after the insert affected a row.
			StockCurrentTable.UpdateQty(this.m_db, intPcode, lastqty, _SCode, _OCode, false); 
			return true;
		}

		/// <summary>
		/// The row needs an original version, as for a row loaded from the database and then
		/// edited, because reading DataRowVersion.Original throws on a newly added row.
		/// </summary>
		public bool UpdateStockBeginQty(DataRow _dtRow, int _OCode = 0, int _SCode = 0)
		{
			StringBuilder setText = new StringBuilder();
			string cmdText = string.Empty;
			int Usercode = GVar.LoginUser.UserCode;
			string QTY = _dtRow["qty"].ToString();
			if (QTY == string.Empty)
			{
				QTY = "0";
			}

			cmdText = string.Format("UPDATE {0} SET ", TABLE_NAME);

			this.m_db.UpdateAppendN(setText, "qty", QTY);
			this.m_db.UpdateAppendN(setText, _dtRow, "data_updater");

			setText.AppendFormat(" WHERE nidx={0}", _dtRow["nidx"]);

			cmdText += setText.ToString();

			// When no row matches the nidx, false is returned and current stock is left unchanged.
			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			int intPcode = int.Parse(_dtRow[CODE_FIELD].ToString());

			// An empty original qty counts as 0. For example, original 5 and new 8 pass +3 to
			// UpdateQty, and original 8 and new 5 pass -3.
			double curqty = _dtRow["qty", DataRowVersion.Original].ToString() == string.Empty ? 0 : double.Parse(_dtRow["qty", DataRowVersion.Original].ToString());
			double lastqty = double.Parse(QTY);

			StockCurrentTable.UpdateQty(this.m_db, intPcode, lastqty - curqty, _SCode, _OCode, false); 
			return true;
		}

		/// <summary>재고기초번호 수정(단가)</summary>
		public bool UpdateStockBeginPrice(DataRow _dtRow)
		{
			StringBuilder setText = new StringBuilder();
			string cmdText = string.Empty;
			// An empty price is written as 0, and current stock is not touched by a price change.
			string QTY = _dtRow["price"].ToString();
			if (QTY == string.Empty)
			{
				QTY = "0";
			}

			cmdText = string.Format("UPDATE {0} SET ", TABLE_NAME);

			this.m_db.UpdateAppendN(setText, "price", QTY);
			this.m_db.UpdateAppendN(setText, _dtRow, "data_updater");

			setText.AppendFormat(" WHERE nidx={0}", _dtRow["nidx"]);

			cmdText += setText.ToString();

			if (this.m_db.ExecuteNonQuery(cmdText) <= 0)
			{
				return false;
			}

			return true;
		}

		// 안씀
		public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
		{
			// These overrides do no database work and always report success; use DBInsert and the
			// Update methods instead.
			return true;
		}

		// 안씀
		public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			return true;
		}

		// 안씀
		public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
		{
			return true;
		}
	}
}
