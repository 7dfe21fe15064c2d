/*
 * Data access for per-product additional prices in multi_price, plus helpers that edit product
 * master and detail rows and build the price-slot list for combo boxes. Insert and update of
 * multi_price check the remarks length first, unless the caller says the row is already checked,
 * and treat zero affected rows as failure. UpdateRow_Product updates product_m and then product_d,
 * in that order. The static list builders treat BOTH as SALE and use numbered labels for slots
 * that have no name in multi_price_name.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using MjLib;
using System.Windows.Controls;
using MjLib.DB;


namespace J3Main.DbObject
{
    class MultpriceTable : TableBase
    {
        private const int NIDX_MIN = 1;
        private const int NIDX_MAX = 1000000;
        
        private const string MAST_TABLE_NAME = "product_m";
        private const string MAST_TABLE_PK = "code";

        private const string DET_TABLE_NAME = "product_d";
        private const string DET_TABLE_PK = "pcode";

        private const string CAT_TABLE_NAME = "multi_price";
        private const string CAT_TABLE_PK = "nidx";

        /// <summary>
        /// The base class is bound to multi_price with nidx as key; the product_m and product_d
        /// constants serve only the product update helpers.
        /// </summary>
        public MultpriceTable(MjLib.DB.Database _db) : base(_db, CAT_TABLE_NAME, CAT_TABLE_PK, true)
        {
        }
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput_MutitPrice(_dtRow))
            {
                return false;
            }
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();  
            

            sql = "INSERT INTO multi_price (ocode, biztype, pcode, seq, price, price_type, remarks, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["biztype"]);
            m_db.InsertAppendN(sb, _dtRow[DET_TABLE_PK]);
            m_db.InsertAppendN(sb, _dtRow["seq"]);
            m_db.InsertAppendN(sb, _dtRow["price"]);
            m_db.InsertAppendN(sb, _dtRow["price_type"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }

            // The generated nidx is written back into the row so a later UpdateRow or DeleteRow
            // can address it.
            int newNIDX = m_db.GetLastInsertID();
            _dtRow[CAT_TABLE_PK] = newNIDX;
            return true;
        }
        
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput_MutitPrice(_dtRow))
            {
                return false;
            }
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();
            sql = "UPDATE multi_price SET ";
            m_db.UpdateAppendA(sb, _dtRow, "ocode");
            m_db.UpdateAppendA(sb, _dtRow, "biztype");
            m_db.UpdateAppendA(sb, _dtRow, DET_TABLE_PK);
            m_db.UpdateAppendN(sb, _dtRow, "seq");
            m_db.UpdateAppendN(sb, _dtRow, "price");
            m_db.UpdateAppendN(sb, _dtRow, "price_type");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // The row is found by nidx alone, so every other column, including pcode and seq, can
            // be changed.
            sb.AppendFormat(" WHERE {0} = {1}", CAT_TABLE_PK, _dtRow[CAT_TABLE_PK]);
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }
            return true;
        }
        public bool UpdateRow_Product(DataRow _dtRow, bool _isCheckedValidity = false)
        {

            // IsValidInput_new runs first even when _isCheckedValidity is true; only its result is
            // ignored then.
            if(!IsValidInput_new(_dtRow) && !_isCheckedValidity)
            {
                return false;
            }
            // Nothing in this method undoes the product_m update if the product_d update then
            // fails.
            if (!UpdateProductMastTable(_dtRow))
            {
                return false;
            }
            if (!UpdateProductDetTable(_dtRow))
            {
                return false;
            }
            return true;
        }
        private bool UpdateProductMastTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();

            sql = "UPDATE product_m SET ";
            m_db.UpdateAppendA(sb, _dtRow, "code2");
            m_db.UpdateAppendA(sb, _dtRow, "norm");
            m_db.UpdateAppendA(sb, _dtRow, "pce_bcode1");
            m_db.UpdateAppendN(sb, _dtRow, "packqty");
            
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            sb.AppendFormat(" WHERE {0} = {1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }
            return true;
        }

        private bool UpdateProductDetTable(DataRow _dtRow)
        {
            string sql = string.Empty;
            StringBuilder sb = new StringBuilder();

            sql = "UPDATE product_d SET ";
            m_db.UpdateAppendN(sb, _dtRow, "buyprice");
            m_db.UpdateAppendN(sb, _dtRow, "saleprice");
            m_db.UpdateAppendN(sb, _dtRow, "baseprice");
            m_db.UpdateAppendN(sb, _dtRow, "min_optimum_qty");
            m_db.UpdateAppendN(sb, _dtRow, "max_optimum_qty");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            // product_d is matched by pcode equal to the row's code plus ocode, so the row must
            // carry both; a detail row missing for that office makes the update report failure.
            sb.AppendFormat(" WHERE {0} = {1} and {2} = {3}", DET_TABLE_PK, _dtRow[MAST_TABLE_PK], "ocode", _dtRow["ocode"]);
            sql += sb.ToString();

            if (m_db.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }
            return true;
        }

        public bool IsValidInput_new(DataRow _dtRow)
        {
            if (!IsValidCaseMaxLength("관리코드", "code2", _dtRow, 30))
            {
                return false;
            }
            if (!IsValidCaseMaxLength("낱개 바코드1", "pce_bcode1", _dtRow, 50))
            {
                return false;
            }
            return true;
        }
        public bool IsValidInput_MutitPrice(DataRow _dtRow)
        {
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
            {
                return false;
            }
            return true;
        }
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
            {
                return false;
            }
            if (m_db.ExecuteDeleteN(CAT_TABLE_NAME, CAT_TABLE_PK, _code) <= 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 멀티단가 콤보박스
        /// </summary>
        /// <param name="_cmb"></param>
        /// <param name="_bizmode"></param>
        /// <param name="_Selectindex"></param>
        public static void GetFillComboBoxMultiPrice(ComboBox _cmb, BizMode _bizmode, int _Selectindex = 0)
        {
            // Items are KeyValuePair entries in seq order from 0, so a list index equals its price
            // slot, and DisplayMemberPath shows the name.
            _cmb.ItemsSource = GetComboBoxMultiPriceList(_bizmode);
            _cmb.DisplayMemberPath = "Value";
            if (_Selectindex == 0)
            {
                _cmb.SelectedIndex = 0;
            }
            else
            {
                _cmb.SelectedIndex = _Selectindex;
            }
        }

        public static List<KeyValuePair<int, string>> GetComboBoxMultiPriceList(BizMode _bizmode)
        {

            if (_bizmode == BizMode.BOTH)
            _bizmode = BizMode.SALE;

            DataTable dt;
            DataTable dtmax;
            int cnt;


            string sql = "select seq, IIF(pricename = '', CONCAT(seq,'번 단가'), pricename) AS pricename from multi_price_name " +
                        "  where  biztype = " + (int)_bizmode + " order by seq asc ";
            dt = GVar.Db.GetDataTable(sql, true, false);

            // The slot count is the highest seq used in multi_price for this business type, or 0
            // when there is none.
            string sql_max = " select IIF(ISNULL(max(seq)),0,max(seq)) as max_num from multi_price " + 
                            "   where    biztype = " + (int)_bizmode;
            dtmax = GVar.Db.GetDataTable(sql_max, true, false);
            DataRow maxdr = dtmax.Rows[0];

            cnt= int.Parse(maxdr["max_num"].ToString());

            // At least slots 1 to 5 are always listed: max seq 3 gives 5 slots and max seq 8 gives
            // 8. Named slots above the count are not listed.
            if (cnt < 6)
            {
                cnt = 5;
            }

            // Slot 0 is always the default price. Each other slot takes its name from
            // multi_price_name when a row for that seq exists, with blank names already turned
            // into numbered labels by the query, and otherwise gets a numbered label.
            if (dt.Rows.Count > 0)
            {
                List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
                list.Add(new KeyValuePair<int, string>(0, "기본단가"));
                for (int i = 1; i <= cnt; i++)
                {
                    DataRow dr = null;
                    DataRow[] found = dt.Select("seq = " + i);
                    if (found.Length > 0)
                    {
                        dr = found[0];
                    }
                    else
                    {
                        dr = null;
                    }
                    if (dr != null)
                    {
                        list.Add(new KeyValuePair<int, string>(i, dr["pricename"].ToString()));
                    }
                    else
                    {
                        list.Add(new KeyValuePair<int, string>(i, i.ToString() + "번 단가"));
                    }
                }

                return list;
            }
            else
            {
                List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
                list.Add(new KeyValuePair<int, string>(0, "기본단가"));
                for (int i = 1; i <= cnt; i++)
                {
                    list.Add(new KeyValuePair<int, string>(i, i.ToString() + "번 단가"));
                }
                return list;
            }
        }

        /// <summary>
        /// Unlike MultiPriceNameTable.GetMultiPriceName, this queries even for seq 0 and uses
        /// GVar.Db; the fallback labels apply only when no row comes back.
        /// </summary>
        public static string GetMultiPriceName(BizMode _bizmode, int _iSeq)
        {
            
            string retmultipricename = "";
            if (_bizmode == BizMode.BOTH)
                _bizmode = BizMode.SALE;

            DataTable dt = null;

            string sql = "select seq, IIF(pricename = '', CONCAT(seq,'번 단가'), pricename) AS pricename from multi_price_name " +
                        "  where  biztype = " + (int)_bizmode + 
                        "  and seq = " + _iSeq + 
                        " order by seq asc ";
            dt = GVar.Db.GetDataTable(sql, true, false);


            if (dt.Rows.Count > 0)
            {
                retmultipricename = dt.Rows[0]["pricename"].ToString();
                return retmultipricename;
            }
            else
            {
                if(_iSeq == 0)
                {
                    retmultipricename = "기본단가";
                }
                else
                {
                    retmultipricename = _iSeq.ToString() + "번 단가";
                }
                return retmultipricename;
            }
            
        }
    }
}
