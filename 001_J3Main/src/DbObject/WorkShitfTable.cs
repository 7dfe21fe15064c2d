/*
 * Writes rows of the workshift table, each with a generated code, a shift time, regucode, the
 * office, eight qty columns and audit columns. InsertRow stamps the shift time with NOW(), while
 * InsertRowPlanB and UpdateRow take the time from the row and rewrite it as "yyyy-MM-dd HH:mm:ss"
 * text. Codes come from GetNewCode, up to CODE_MAX, before the insert. GetNewRow presets the
 * office and the audit user columns, so a row made there already carries them.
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
    /// 근무 교대 마감 테이블을 관리
    /// </summary> 
    class WorkShitfTable : TableBase
    {
        #region 상수값들..

        /// <summary>
        /// 사용할 수 있는 값의 범위_MIN
        /// </summary>
        public const int CODE_MIN = 1;
        /// <summary>
        /// 사용할 수 있는 값의 범위_MAX
        /// </summary>
        public const int CODE_MAX = 999999999;
        #endregion

        const string TABLE_NAME = "workshift";
        const string CODE_FIELD = "code";

        public WorkShitfTable(Database _db) :
            base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        #region 데이터 추가/수정/삭제 관련 함수들
        /// <summary>
        /// Validates unless the caller says it already did, gets a new code, then inserts with
        /// shifttime set to NOW(); any shifttime already in the row is ignored.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            // 코드 얻어오기
            int iNewCode = GetNewCode(_dtRow, CODE_MAX, "");
            // Zero or a negative code means none was obtained, and nothing is inserted.
            if (iNewCode <= 0)
            {
                return false;
            }

            // 새데이터 Insert
            string sSql = string.Format("INSERT INTO {0} (", TABLE_NAME);
            // Sixteen columns are listed, and the values appended below must follow the same
            // order, one per column.
            sSql += "code, ";
            sSql += "shifttime, ";
            sSql += "remarks, ";
            sSql += "regucode, ";
            sSql += "ocode, ";
            sSql += "qty50000, ";
            sSql += "qty10000, ";
            sSql += "qty5000, ";
            sSql += "qty1000, ";
            sSql += "qty500, ";
            sSql += "qty100, ";
            sSql += "qty50, ";
            sSql += "qty10, ";
            sSql += "data_created, ";
            sSql += "data_creator,";
            sSql += "data_updater";
            sSql += ") VALUES (";

            StringBuilder sbValues = new StringBuilder();
            m_db.InsertAppendN(sbValues, iNewCode);
            // In this path, shifttime and data_created both receive the same NOW() text.
            m_db.InsertAppendN(sbValues, "NOW()");
            m_db.InsertAppendA(sbValues, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValues, _dtRow["regucode"]);
            m_db.InsertAppendN(sbValues, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty50000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty10000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty5000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty1000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty500"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty100"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty50"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty10"]);
            m_db.InsertAppendN(sbValues, "NOW()");
            m_db.InsertAppendN(sbValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValues, _dtRow["data_updater"]);

            sbValues.Append(")");
            sSql += sbValues.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as InsertRow, except that the shift time comes from the row, which lets a caller
        /// record a time other than the current one.
        /// </summary>
        public bool InsertRowPlanB(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            // 코드 얻어오기
            int iNewCode = GetNewCode(_dtRow, CODE_MAX, "");
            if (iNewCode <= 0)
            {
                return false;
            }

            // 새데이터 Insert
            string sSql = string.Format("INSERT INTO {0} (", TABLE_NAME);
            sSql += "code, ";
            sSql += "shifttime, ";
            sSql += "remarks, ";
            sSql += "regucode, ";
            sSql += "ocode, ";
            sSql += "qty50000, ";
            sSql += "qty10000, ";
            sSql += "qty5000, ";
            sSql += "qty1000, ";
            sSql += "qty500, ";
            sSql += "qty100, ";
            sSql += "qty50, ";
            sSql += "qty10, ";
            sSql += "data_created, ";
            sSql += "data_creator,";
            sSql += "data_updater";
            sSql += ") VALUES (";

            StringBuilder sbValues = new StringBuilder();
            m_db.InsertAppendN(sbValues, iNewCode);


            // The row value is read as text and parsed with Convert.ToDateTime using the current
            // culture. Unless the result is DateTime.MinValue, it is rewritten in 24-hour form;
            // for example, a time of 9:05:07 PM is written as 21:05:07.
            string realTime = _dtRow["shifttime"].ToString();

            DateTime dTime = Convert.ToDateTime(realTime);
            if(dTime != DateTime.MinValue)
            {
                realTime = dTime.ToString("yyyy-MM-dd HH:mm:ss");
            } 
            // The normalised time is appended as text, where InsertRow uses NOW() instead.
            m_db.InsertAppendA(sbValues, realTime);


            m_db.InsertAppendA(sbValues, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValues, _dtRow["regucode"]);
            m_db.InsertAppendN(sbValues, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty50000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty10000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty5000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty1000"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty500"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty100"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty50"]);
            m_db.InsertAppendN(sbValues, _dtRow["qty10"]);
            m_db.InsertAppendN(sbValues, "NOW()");
            m_db.InsertAppendN(sbValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValues, _dtRow["data_updater"]);

            sbValues.Append(")");
            sSql += sbValues.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Rewrites shifttime and every other column except code, data_created and data_creator in
        /// the row with the matching code.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            // DB 테이블에 UPDATE
            string sSql = string.Format("UPDATE {0} SET ", TABLE_NAME);
            StringBuilder sbValues = new StringBuilder();

            // Uses the same parse-and-reformat as InsertRowPlanB. This UpdateAppendA overload
            // takes a column name and a ready value instead of reading the value from the row.
            string shiftTime = _dtRow["shifttime"].ToString();
            DateTime dTime = Convert.ToDateTime(shiftTime);
            if (dTime != DateTime.MinValue)
            {
                shiftTime = dTime.ToString("yyyy-MM-dd HH:mm:ss");
            } 
            m_db.UpdateAppendA(sbValues, "shifttime", shiftTime);

            m_db.UpdateAppendA(sbValues, _dtRow, "remarks");
            m_db.UpdateAppendN(sbValues, _dtRow, "regucode");
            m_db.UpdateAppendN(sbValues, _dtRow, "ocode");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty50000");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty10000");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty5000");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty1000");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty500");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty100");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty50");
            m_db.UpdateAppendN(sbValues, _dtRow, "qty10");

            m_db.UpdateAppendN(sbValues, _dtRow, "data_updater");

            // The key value from the row goes into the WHERE clause as it stands.
            sbValues.AppendFormat(" WHERE {0} = {1}", KeyField, _dtRow[KeyField]);
            sSql += sbValues.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows MSG_DEL_FAIL and returns false when no row was removed.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidDelete(_code))
            {
                return false;
            }

            // 삭제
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
        /// Beyond the base checks, only remarks (up to 255) is checked, plus, for a new row that
        /// already holds a code, that the code is unused. No range check is applied to a supplied
        /// code.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, System.Data.DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 255))
            {
                return false;
            }

            if (_saveMode == SaveMode.ADDNEW)
            {
                // 코드 있는지 확인
                if (_dtRow[KeyField] != System.DBNull.Value)
                {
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
        /// 삭제 가능 여부
        /// </summary> 
        public override bool IsValidDelete(string _code)
        {
            // No rule is added beyond the base class check.
            if (!base.IsValidDelete(_code))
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
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // Unlike the other GetNewRow overrides shown, this one also fills data_creator and
            // data_updater with the logged-in user's code, along with ocode.
            DataRow dr = base.GetNewRow(_dtTable);

            dr["ocode"] = GVar.LoginUser.OfficeCode;
            dr["data_creator"] = GVar.LoginUser.UserCode;
            dr["data_updater"] = GVar.LoginUser.UserCode;

            return dr;
        }
        #endregion
    }
}
