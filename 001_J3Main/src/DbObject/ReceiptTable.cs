/*
 * Saves receipts as a master row in receipt_m and line rows in receipt_d, and supplies combo-box
 * data listing the masters. A caller inserts the master first through InsertRow_Mast, which writes
 * the database-generated nidx back into the DataRow. Each detail row then carries that nidx with
 * its own seq into InsertRow_Det. Masters are validated through IsValidInput and details through
 * the base checks only, unless the caller passes _isCheckedValidity as true. Both inserts return
 * false when the statement affects no rows.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;

using J3Main;
using J3Main.BaseClasses;
using J3Main.Modules;




namespace J3Main.DbObject {
    class ReceiptTable : TableBase {


        const string MAST_TABLE_NAME = "receipt_m";
        const string MAST_TABLE_PK = "nidx";

        const string DET_TABLE_NAME = "receipt_d";
        const string DET_TABLE_PK1 = "nidx";
        const string DET_TABLE_PK2 = "seq";


        /// <summary>
        /// The base is given receipt_m and nidx, so KeyField and the inherited checks refer to the
        /// master table, not receipt_d.
        /// </summary>
        public ReceiptTable(Database _db)
            : base(_db, "receipt_m", "nidx", true) {
        }


        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false) {
            return true;
        }



        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false) {

            return true;


        }


        public override bool DeleteRow(string _code, bool _isCheckedValidity = false) {
            return true;
        }




        /// <summary>
        /// Passing _isCheckedValidity as true inserts without any checks. On success the row's
        /// KeyField holds the new id, which later detail rows need as their nidx.
        /// </summary>
        public bool InsertRow_Mast(DataRow _dtRow, bool _isCheckedValidity = false) {

            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;


            String query = string.Empty;
            StringBuilder sb = new StringBuilder();


            // nidx is not in the column list, so the database assigns it and it is read back after
            // the insert.
            query = string.Format("INSERT INTO {0} ( name, r_type, data_created, data_creator, data_updater ) VALUES (", MAST_TABLE_NAME);
            m_db.InsertAppendA(sb, _dtRow["name"]);
            m_db.InsertAppendN(sb, _dtRow["r_type"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            query += sb.ToString();


            if (m_db.ExecuteNonQuery(query) <= 0) {
                return false;
            }

            // Read straight after the insert, before any other statement runs on m_db, so the
            // DataRow gets the key of the row just written.
            int intCode = m_db.GetLastInsertID();
            _dtRow[KeyField] = intCode;


            return true;
        }


        /// <summary>
        /// Returns false without inserting if the base checks fail. seq and nidx are taken from the
        /// row exactly as given, with no check here for a duplicate pair.
        /// </summary>
        public bool InsertRow_Det(DataRow _dtRow, bool _isCheckedValidity = false) {

            if (!_isCheckedValidity && !base.IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;


            String query = string.Empty;
            StringBuilder sb = new StringBuilder();

            // Each detail line carries its master nidx and its own seq, both taken from the row,
            // so the master row must be saved first to have an nidx.
            // Master-specific checks (nidx uniqueness in receipt_m, name length) do not apply here.
            query = string.Format("INSERT INTO {0} ( nidx, seq, rcode, prod_length, qty_length, price_lenght, total_lenght, `memo`, data_created, data_creator,data_updater) VALUES (", DET_TABLE_NAME);

            m_db.InsertAppendN(sb, _dtRow["nidx"]);
            m_db.InsertAppendN(sb, _dtRow[DET_TABLE_PK2]);
            m_db.InsertAppendN(sb, _dtRow["rcode"]);
            m_db.InsertAppendN(sb, _dtRow["prod_length"]);
            m_db.InsertAppendN(sb, _dtRow["qty_length"]);
            m_db.InsertAppendN(sb, _dtRow["price_lenght"]);
            m_db.InsertAppendN(sb, _dtRow["total_lenght"]);
            m_db.InsertAppendA(sb, _dtRow["memo"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            query += sb.ToString();


            if (m_db.ExecuteNonQuery(query) <= 0) {
                return false;
            }


            return true;
        }


        /// <summary>
        /// 레코드 저장전에 입력된 필드들이 유효한 값이 들어가 있는지 체크
        /// </summary>
        /// <param name="_saveMode">신규(ADDNEW), 수정(EDIT), 삭제(DELETE)</param>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow) {

            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            if (!IsValidFieldMaxLength(_dtRow))
                return false;


            // nidx uniqueness is checked only for new rows that already hold a key. A master
            // awaiting a generated nidx has DBNull there and skips the check.
            if (_saveMode == SaveMode.ADDNEW) {
                if (_dtRow[KeyField] != DBNull.Value) {
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode))
                        return false;
                }
            }
            else {

            }

            return true;
        }


        /// <summary>
        /// Only name is length-checked here, with a 30-character limit.
        /// </summary>
        private bool IsValidFieldMaxLength(DataRow _dtRow) {

            // 영수증명 : 30
            if (!IsValidCaseMaxLength("영수증명", "name", _dtRow, 30))
                return false;

            return true;
        }


        public override System.Data.DataRow GetNewRow(System.Data.DataTable _dtTable) {

            return base.GetNewRow(_dtTable);
        }


        /// <summary>
        /// The combo stores nidx, shows name and sorts by nidx.
        /// </summary>
        public static J3Main.Modules.FillComboBoxUtil.FillComboBoxData GetFillComboBoxData() {

            return new J3Main.Modules.FillComboBoxUtil.FillComboBoxData() {

                TableName = MAST_TABLE_NAME,
                ValueField = "nidx",
                DisplayField = "name",
                SqlOrderBy = "nidx"
            };
        }

        /// <summary>
        /// 영수증의 명칭을 불러오기 위한 함수
        /// </summary>
        /// <returns></returns>
        public static J3Main.Modules.FillComboBoxUtil.FillComboBoxData GetFillComboBoxData2()
        {
            J3Main.Modules.FillComboBoxUtil.FillComboBoxData _data = new J3Main.Modules.FillComboBoxUtil.FillComboBoxData();

            _data.ValueField = "nidx";
            _data.DisplayField = "name";

            // UNION ALL appends one fixed entry with value 0 after the receipt_m rows, so the
            // combo offers a choice with no master record. No ORDER BY is set, unlike
            // GetFillComboBoxData.
            string sql = "select nidx, name from receipt_m";
                   sql += " union all ";
                   sql += " select 0 as nidx, '거래명세표' as name from dual ";

            _data.FullSql = sql;
            return _data;
        }
    }
}
