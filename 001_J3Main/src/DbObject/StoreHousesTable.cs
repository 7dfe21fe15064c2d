/*
 * Keeps the storehouses table and its office_x_storehouse link rows in step, and builds SQL for
 * name lookups, combo box lists and the first visible storehouse of an office. InsertRow validates
 * the row, inserts the storehouse with a code from GetNewCode, then links it to an office chosen
 * through the Office_code field, which that one insert uses up. DeleteRow runs IsValidDelete
 * first, which refuses the default code and any code still referenced elsewhere, then removes the
 * link rows before the storehouse itself. The nested DataFind class connects the find window to
 * these lookups.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Windows.Controls;
using MjLib;
using MjLib.DB;
using J3Main.Modules;
using J3Main.Properties;
using System.Data;

namespace J3Main.DbObject
{
    /// <summary>
    /// 저장소 리스트 테이블을 관리
    /// </summary> 
    class StoreHousesTable : TableBase
    {
        const string TABLE_NAME = "storehouses";
        const string CODE_FIELD = "code";
        /// <summary>
        /// CODE_MIN and CODE_MAX bound storehouse codes; IsValidInput repeats the same 1 to 9999
        /// range as literal numbers, so a change to one needs the same change to the other.
        /// </summary>
        const int CODE_MIN = 1;
        const int CODE_MAX = 9999;
        /// <summary>
        /// Office that the next InsertRow links the new storehouse to; -1 means the logged-in
        /// user's office. InsertXOffice resets it to -1 after one use, so a caller who wants
        /// another office must set it again before each insert.
        /// </summary>
        public int Office_code = -1;

        public StoreHousesTable(Database _db) :
            base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        #region 데이터 추가/수정/삭제 관련 함수들
        /// <summary>
        /// Returns false at the first failing step: validation (skipped when the caller says it
        /// already ran), the storehouse insert, then the office link insert. The link insert comes
        /// second because its row carries the storehouse code.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            if(!InsertStorehouses(_dtRow))
            {
                return false;
            }

            if(!InsertXOffice(_dtRow))
            {
                return false;
            }

            return true;
        }

        private bool InsertStorehouses(System.Data.DataRow _dtRow)
        {
            // GetNewCode is capped at CODE_MAX; zero or a negative result means no code was
            // obtained, and nothing is inserted.
            int iNewCode = GetNewCode(_dtRow, CODE_MAX, "");
            if (iNewCode <= 0)
            {
                return false;
            }

            // Thirteen columns are listed here, and the Append calls below must supply exactly one
            // value per column in the same order.
            string sSql = "INSERT INTO " + TableName + " (";
            sSql += "code, ";
            sSql += "name, ";
            sSql += "zipcode, ";
            sSql += "addr_m, ";
            sSql += "addr_d, ";
            sSql += "telno, ";
            sSql += "faxno, ";
            sSql += "hpno, ";
            sSql += "hidden, ";
            sSql += "remarks, ";
            sSql += "data_created, ";
            sSql += "data_creator, ";
            sSql += "data_updater ";
            sSql += ") VALUES (";
            StringBuilder sbValues = new StringBuilder();

            m_db.InsertAppendN(sbValues, iNewCode);
            m_db.InsertAppendA(sbValues, _dtRow["name"]);
            m_db.InsertAppendA(sbValues, _dtRow["zipcode"]);
            m_db.InsertAppendA(sbValues, _dtRow["addr_m"]);
            m_db.InsertAppendA(sbValues, _dtRow["addr_d"]);
            m_db.InsertAppendA(sbValues, _dtRow["telno"]);
            m_db.InsertAppendA(sbValues, _dtRow["faxno"]);
            m_db.InsertAppendA(sbValues, _dtRow["hpno"]);
            // hidden, data_creator and data_updater go through the numeric appender, not the text
            // one used for the name, address and phone fields.
            m_db.InsertAppendN(sbValues, _dtRow["hidden"]);
            m_db.InsertAppendA(sbValues, _dtRow["remarks"]);
            // data_created gets the text NOW() rather than a value taken from the row.
            m_db.InsertAppendN(sbValues, "NOW()");
            m_db.InsertAppendN(sbValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValues, _dtRow["data_updater"]);

            sbValues.Append(")");
            sSql += sbValues.ToString();

            // Any result of zero or less, including no row affected, counts as failure.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        private bool InsertXOffice(System.Data.DataRow _dtRow)
        {
            string sSql = "INSERT INTO office_x_storehouse (";
            sSql += "ocode, ";
            sSql += "scode";
            sSql += ") VALUES (";

            StringBuilder sbValues = new StringBuilder();
            // An Office_code of -1 falls back to GVar.LoginUser.OfficeCode. Any other value is
            // used once and then reset; for example, if it is set to 5, this insert writes (5,
            // code) and the next insert links to the login office again.
            if(Office_code == -1)
            {
                m_db.InsertAppendN(sbValues, GVar.LoginUser.OfficeCode);
            }
            else
            {
                m_db.InsertAppendN(sbValues, Office_code);
                Office_code = -1;
            }
            // The storehouse code is read from the row's key column, so the row must hold that
            // code when this runs.
            m_db.InsertAppendN(sbValues, _dtRow[CODE_FIELD]);

            sbValues.Append(")");
            sSql += sbValues.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Rewrites the name, address, phone, hidden, remarks and updater columns of the storehouse
        /// with the matching code. The code, data_created and data_creator keep their stored
        /// values, and the office link stays as it is.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            string sSql = "UPDATE " + TableName + " SET ";
            StringBuilder sbValues = new StringBuilder();

            m_db.UpdateAppendA(sbValues, _dtRow, "name");
            m_db.UpdateAppendA(sbValues, _dtRow, "zipcode");
            m_db.UpdateAppendA(sbValues, _dtRow, "addr_m");
            m_db.UpdateAppendA(sbValues, _dtRow, "addr_d");
            m_db.UpdateAppendA(sbValues, _dtRow, "telno");
            m_db.UpdateAppendA(sbValues, _dtRow, "faxno");
            m_db.UpdateAppendA(sbValues, _dtRow, "hpno");
            m_db.UpdateAppendN(sbValues, _dtRow, "hidden");
            m_db.UpdateAppendA(sbValues, _dtRow, "remarks");
            m_db.UpdateAppendN(sbValues, _dtRow, "data_updater");

            // The key value is taken from the row and written into the WHERE clause as it stands.
            sbValues.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);
            sSql += sbValues.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The delete count for the link rows is not checked, because a storehouse may have no
        /// links. Only a storehouse delete that removes nothing shows MSG_DEL_FAIL and returns
        /// false.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
            {
                return false;
            }

            // 오피스*창고를 먼저 지운다
            m_db.ExecuteDeleteN("office_x_storehouse", "scode", _code);

            // 창고 삭제
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }
        #endregion

        #region 유효성 검사들..
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: base checks, required name,
        /// maximum lengths (for example name 70, zipcode 7, addr_m 150), zip code format, unique
        /// name, the hidden rule, and then the rules for a new code.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, System.Data.DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            if (!IsValidCaseRequired("창고명", "name", _dtRow))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("창고명", "name", _dtRow, 70))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("우편번호", "zipcode", _dtRow, 7))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("주소동명", "addr_m", _dtRow, 150))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("주소번지", "addr_d", _dtRow, 100))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("전화번호", "telno", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("팩스번호", "faxno", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("핸드폰번호", "hpno", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
            {
                return false;
            }

            if (!IsValidFormat(MjLib.DataVerify.IsValidZipCode, "우편번호", "zipcode", _dtRow, true))
            {
                return false;
            }

            if (!IsValidCaseUniq("창고명", "name", _dtRow, true, true, _saveMode))
            {
                return false;
            }

            // Compares the column's text with "True", which is the text form of a true Boolean.
            // Only then is employees.scode checked through IsOkHiddenChecks; each row of checks is
            // {table, column, label}.
            if (_dtRow["hidden"].ToString() == "True")
            {
                string[,] checks = new[,]
                {
                    { "employees", "scode", "사원테이블"}, 
                };

                if (!IsOkHiddenChecks(_dtRow[CODE_FIELD].ToString(), checks))
                {
                    return false;
                }
            }

            // For a new row, a code entered by the user must lie between 1 and 9999 and must be
            // unused. A DBNull code skips both checks and leaves the choice of code to GetNewCode
            // during the insert.
            if (_saveMode == SaveMode.ADDNEW)
            {
                // 코드 있는지 확인
                if (_dtRow[KeyField] != System.DBNull.Value)
                {
                    // 코드 사이즈 체크
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, 1, 9999))
                    {
                        return false;
                    }

                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode))
                    {
                        return false;
                    }
                }
            }
            else
            {
            }

            return true;
        }

        /// <summary>
        /// 창고 삭제 가능 여부
        /// </summary> 
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
            {
                return false;
            }

            // 기본값.. 창고(코드 1번)은 지울수 없다
            if(_code == "1")
            {
                MessageBox.Show(Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            // Lists every table and column that may still hold this storehouse code. stock_move
            // and stock_move_plan each appear twice because both their scode_o and scode_i columns
            // are checked.
            string[,] checks = new[,]
            {

                { "buy_d", "scode", "매입전표"},         
                { "employees", "scode", "사원테이블" },         
                { "sale_d", "scode", "매출전표"},         
                { "stock_begin", "scode", "기초재고테이블"},         
                { "stock_check", "scode", "재고실사테이블"},         
                { "stock_current", "scode", "현재고테이블"},         
                { "stock_edit", "scode", "재고조정테이블"},         
                { "stock_move", "scode_o", "재고이동테이블"},         
                { "stock_move", "scode_i", "재고이동테이블"},         
                { "stock_move_plan", "scode_o", "재고이동계획테이블"},         
                { "stock_move_plan", "scode_i", "재고이동계획테이블"}, 
            };

            if (!IsOkForeignKeyChecks(_code, checks, true))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region 신규 데이터 Row생성
        /// <summary>
        /// 자료 추가 INSERT시 필요한 데이터를 가진 DataRow를 생성한다.
        /// </summary>
        /// <returns></returns>
        public override System.Data.DataRow GetNewRow(System.Data.DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }
        #endregion


        #region 기타 유틸함수들..
        /// <summary>
        /// Returns the name for a code given as text. Non-numeric input such as "A1" returns an
        /// empty string without querying, and only the parsed int is placed in the SQL.
        /// </summary>
        public static string GetName(string _code, Database _db)
        {
            int iCode;
            if (!int.TryParse(_code, out iCode))
            {
                return string.Empty;
            }

            string sql = string.Format("select name from {0} where code = {1}",
                TABLE_NAME, iCode);

            return _db.ExecuteScalar(sql, false);
        }
        #endregion

        #region 창고 리스트를 사용하기 위한 함수들..
        
        /// <summary>
        /// The value comes from code and the display text is "[code] name"; for example, code 3
        /// named Main shows "[3] Main". An office code above 0 limits the list to storehouses
        /// linked to that office, and 0 or less lists all of them. Hidden rows are always left out.
        /// A non-empty _sOrder is appended after ORDER BY as given; otherwise the list is sorted by
        /// name.
        /// </summary>
        public static J3Main.Modules.FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(int _officeCode, string _sOrder = "")
        {
            J3Main.Modules.FillComboBoxUtil.FillComboBoxData data =
              new J3Main.Modules.FillComboBoxUtil.FillComboBoxData();

            data.ValueField = CODE_FIELD;
            data.DisplayField = "name";

            string sql = "SELECT s.code, CONCAT('[', s.code, '] ', s.name) as name FROM storehouses s";
            if (_officeCode > 0)
            {
                sql += string.Format(" INNER JOIN office_x_storehouse os ON (os.scode = s.code AND os.ocode = {0})", _officeCode);
            }
            sql += " WHERE s.hidden = 0";

            if(_sOrder != "")
            {
                sql += " ORDER BY " + _sOrder;
            }
            else
            {
                sql += " ORDER BY s.name";
            }

            data.FullSql = sql;

            return data;
        }

        #region StoreHousesFindWidget 사용을위해서..

        /// <summary>
        /// 검색창 조회를 위한
        /// </summary>
        internal class DataFind : J3Main.BaseClasses.IFindBox
        {
            /// <summary>
            /// Passes the caller's parameter object unchanged to a new StoreHousesFindWindow.
            /// </summary>
            public System.Windows.Window GetFindWindow(object _parms)
            {
                return new StoreHousesFindWindow(_parms);
            }

            public J3Main.BaseClasses.FindWindowParamsBase GetFindParams()
            {
                // The default find parameters start from an empty string.
                return new StoreHousesFindWindow.Params("");
            }

            /// <summary>
            /// Copies the selected row's code and name columns into the out values as text.
            /// </summary>
            public void SetFindedData(out string _code, out string _name, System.Data.DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["name"].ToString();
            }

            /// <summary>
            /// Uses the same parse-and-query path as the static GetName.
            /// </summary>
            public string GetNameByCode(string _code, Database _db)
            {
                return StoreHousesTable.GetName(_code, _db);
            }
        }
        #endregion

        /// <summary>
        /// Returns the lowest code among non-hidden storehouses linked to the office and outputs
        /// its name. If no row matches, or the table is null, it returns -1 and "(미지정)". The table
        /// is disposed before returning.
        /// </summary>
        public static int GetFirstData(Database _db, int _officeCode, out string _storehouseName)
        {
            int id;

            string sql = "SELECT TOP 1 s.code, s.name FROM storehouses s";
            sql += string.Format(" INNER JOIN office_x_storehouse os ON (os.scode = s.code AND os.ocode = {0})", _officeCode);
            sql += " WHERE s.hidden = 0";
            sql += " ORDER BY s.code ";

            System.Data.DataTable table = _db.GetDataTable(sql, true, false);

            if (table == null || table.Rows.Count < 1)
            {
                id = -1;
                _storehouseName = "(미지정)";
            }
            else
            {
                // The code column is cast directly to int, so the query must return it as an int.
                id = (int)table.Rows[0][CODE_FIELD];
                _storehouseName = table.Rows[0]["name"].ToString();
            }

            if (table != null)
            {
                table.Dispose();
            }

            return id;
        }
        #endregion
    }
}
