/*
 * Maps multi-price slot numbers to display names per business type, stored in multi_price_name
 * keyed by biztype and seq. Inserts and updates go through TableBase validation and SQL helpers.
 * The static GetMultiPriceName resolves a slot to a name, with fallback labels when no name row
 * exists.
 */
using System.Data;
using System.Linq;
using System.Text;
using MjLib.DB;

namespace J3Main.DbObject
{
    class MultiPriceNameTable : TableBase
    {
        private const string MAST_TABLE_NAME = "multi_price_name";
        private const string MAST_TABLE_PK1 = "biztype";
        private const string MAST_TABLE_PK2 = "seq";

        /// <summary>
        /// Only biztype is handed to the base class as the key field; UpdateRow builds its own
        /// two-column WHERE from biztype and seq.
        /// </summary>
        public MultiPriceNameTable(Database _db) : base(_db, MAST_TABLE_NAME, MAST_TABLE_PK1, true)
        {
        }
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput_new(_dtRow))
            {
                return false;
            }
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();

            // The database sets data_created through NOW(); the creator and updater columns come
            // from the row.
            sql = "INSERT INTO multi_price_name (biztype, seq, pricename, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, _dtRow[MAST_TABLE_PK1]);
            m_db.InsertAppendN(sb, _dtRow[MAST_TABLE_PK2]);
            m_db.InsertAppendA(sb, _dtRow["pricename"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }

            return true;
        }
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput_new(_dtRow))
            {
                return false;
            }
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();

            sql = "UPDATE multi_price_name SET ";
            m_db.UpdateAppendA(sb, _dtRow, "pricename");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // Only pricename and data_updater change; biztype and seq only identify the row. Zero
            // affected rows counts as failure.
            sb.AppendFormat(" WHERE {0} = {1} and {2} = {3}", MAST_TABLE_PK1, _dtRow[MAST_TABLE_PK1], MAST_TABLE_PK2, _dtRow[MAST_TABLE_PK2]);
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }
            return true;
        }
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }

        public bool IsValidInput_new(DataRow _dtRow)
        {
            if (!IsValidCaseMaxLength("단가명칭", "pricename", _dtRow, 50))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// A slot of 0 or below is the default price and is named without a query. Any other slot
        /// whose lookup yields an empty string gets a numbered label; e.g. seq 3 with no row yields
        /// "3번 단가".
        /// </summary>
        public static string GetMultiPriceName(Database _db, BizMode _bizMode, int priceSeq)
        {
            string pricename = string.Empty;
            
            if (priceSeq <= 0)
            {
                pricename = "기본단가";
            }
            else
            {
                string sql = "select pricename from multi_price_name where biztype = " + (int)_bizMode + " and seq = " + priceSeq;
                pricename = _db.ExecuteScalar(sql, false);
            }

            if (pricename == string.Empty)
            {
                pricename = priceSeq.ToString() + "번 단가";
            }
            return pricename;
        }
    }
}
