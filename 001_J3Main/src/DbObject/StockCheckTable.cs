/*
 * Writes stock-check records to stock_check, one row per product, site, warehouse and deal date,
 * with the counted quantity taken from act_qty. DBInsert adds a row and DBUpdate changes the date,
 * quantity, remarks and updater of an existing row found by nidx. Both methods ignore the result
 * of ExecuteNonQuery, so callers get no signal when nothing was written. The inherited InsertRow,
 * UpdateRow and DeleteRow do no database work and return true.
 */
namespace J3Main.DbObject
{
	using System.Data;
	using System.Text;

	using MjLib;
	using MjLib.DB;

	class StockCheckTable : TableBase
	{
		private const string TABLE_NAME = "stock_check";
		private const string CODE_FIELD = "code";

		//---------------------------------------------------------------------------
		public StockCheckTable(Database _db)
			: base(_db, TABLE_NAME, CODE_FIELD, true)
		{
		}

		//-------------------------------------------------------------------------------
		//	창고재고 입력
		//-------------------------------------------------------------------------------
        public void DBInsert(DataRow _dtRow,
                                string _PCode, string _OCode, string _SCode,
                                int _Usercode, string _dealdate)
        {
            StringBuilder mstText = new StringBuilder();
            string cmdText = string.Empty;

            // The appended values must follow this column order; qty takes the row's act_qty, not
            // a qty column.
            cmdText = string.Format("INSERT INTO {0}(dealdate, pcode, ocode, scode, qty, remarks, data_created, data_creator, data_updater) VALUES (", TABLE_NAME);

            this.m_db.InsertAppendN(mstText, _dealdate);
            this.m_db.InsertAppendN(mstText, _PCode);
            this.m_db.InsertAppendN(mstText, _OCode);
            this.m_db.InsertAppendN(mstText, _SCode);
            this.m_db.InsertAppendN(mstText, _dtRow["act_qty"]);
            this.m_db.InsertAppendA(mstText, _dtRow["remarks"].ToString());
            this.m_db.InsertAppendN(mstText, "NOW()");
            this.m_db.InsertAppendN(mstText, _Usercode);
            // The same user code is written as both creator and updater.
            this.m_db.InsertAppendN(mstText, _Usercode);
            mstText.Append(")");

            cmdText += mstText.ToString();

            this.m_db.ExecuteNonQuery(cmdText);
        }

        public void DBUpdate(DataRow _dtRow, string _nidx, int _Usercode, string _dealdate)
        {
            StringBuilder setText = new StringBuilder();
            string cmdText = string.Empty;
            int nidx;

            // A non-numeric nidx returns without running any SQL.
            if (!int.TryParse(_nidx, out nidx))
            {
                return;
            }

            cmdText = string.Format("UPDATE {0} SET ", TABLE_NAME);

            this.m_db.UpdateAppendN(setText, "dealdate", _dealdate);
            this.m_db.UpdateAppendN(setText, "qty", _dtRow["act_qty"]);
            this.m_db.UpdateAppendA(setText, "remarks", _dtRow["remarks"].ToString());
            this.m_db.UpdateAppendN(setText, "data_updater", _Usercode);

            setText.AppendFormat(" WHERE nidx={0}", nidx);

            cmdText += setText.ToString();

            this.m_db.ExecuteNonQuery(cmdText);
        }

		// 안씀
		public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
		{
			// These overrides do no database work and always report success; DBInsert and DBUpdate
			// do the writes.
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
