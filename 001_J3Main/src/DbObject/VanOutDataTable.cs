/*
 * Handles the vanoutdata table the same way the vanindata table is handled: validate, build INSERT
 * or UPDATE text column by column, run it, and after an insert copy the code assigned by the
 * database back into the row with GetLastInsertID. GetNewRow presets the office code from the
 * logged-in user. Validation only limits the lengths of text fields.
 */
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
    /// 밴사 건별 승인 테이블을 관리
    /// </summary> 
    class VanOutDataTable : TableBase
    {
        const string TABLE_NAME = "vanoutdata";
        const string CODE_FIELD = "code";

        public VanOutDataTable(Database _db) :
            base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        #region 데이터 추가/수정/삭제 관련 함수들
        /// <summary>
        /// Returns false on failed validation (unless the caller says it already ran) or when no
        /// row is inserted; after success, the new code is in the row.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            // 새데이터 Insert
            string sSql = string.Format("INSERT INTO {0} (", TABLE_NAME);
            // Seventeen columns are listed, with no code column, so the database supplies the
            // code. Each column needs a matching Append below, in the same order.
            sSql += " ocode, ";
            sSql += " dealidx, ";
            sSql += " response, ";
            sSql += " buycom, ";
            sSql += " buyiino, ";
            sSql += " agreedate, ";
            sSql += " agreeweek, ";
            sSql += " unino, ";
            sSql += " agreeno, ";
            sSql += " outcom, ";
            sSql += " memno, ";
            sSql += " memcom, ";
            sSql += " account, ";
            sSql += " tradeno, ";
            sSql += " data_created, ";
            sSql += " data_creator,";
            sSql += " data_updater";
            sSql += ") VALUES (";

            StringBuilder sbValues = new StringBuilder();
            // Only ocode, dealidx and the audit columns use the numeric appender; the rest,
            // including account and tradeno, are appended as text.
            m_db.InsertAppendN(sbValues, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValues, _dtRow["dealidx"]);
            m_db.InsertAppendA(sbValues, _dtRow["response"]);
            m_db.InsertAppendA(sbValues, _dtRow["buycom"]);
            m_db.InsertAppendA(sbValues, _dtRow["buyiino"]);
            m_db.InsertAppendA(sbValues, _dtRow["agreedate"]);
            m_db.InsertAppendA(sbValues, _dtRow["agreeweek"]);
            m_db.InsertAppendA(sbValues, _dtRow["unino"]);
            m_db.InsertAppendA(sbValues, _dtRow["agreeno"]);
            m_db.InsertAppendA(sbValues, _dtRow["outcom"]);
            m_db.InsertAppendA(sbValues, _dtRow["memno"]);
            m_db.InsertAppendA(sbValues, _dtRow["memcom"]);
            m_db.InsertAppendA(sbValues, _dtRow["account"]);
            m_db.InsertAppendA(sbValues, _dtRow["tradeno"]);
            // data_created gets the text NOW() rather than a row value.
            m_db.InsertAppendN(sbValues, "NOW()");
            m_db.InsertAppendN(sbValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbValues, _dtRow["data_updater"]);

            sbValues.Append(")");
            sSql += sbValues.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            // Insert 된 row의 code를 dtRow에 추가한다.
            int iOutCode = m_db.GetLastInsertID();
            // Stores the id read right after the insert in the row's key column, so the same row
            // can then be used for an update keyed on it.
            _dtRow[KeyField] = iOutCode;

            return true;
        }
        
        /// <summary>
        /// Rewrites every column except code, data_created and data_creator in the row with the
        /// matching code; zero affected rows means false.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            // DB 테이블에 UPDATE
            string sSql = "UPDATE " + TableName + " SET ";
            StringBuilder sbValues = new StringBuilder();

            m_db.UpdateAppendN(sbValues, _dtRow, "ocode");
            m_db.UpdateAppendN(sbValues, _dtRow, "dealidx");
            m_db.UpdateAppendA(sbValues, _dtRow, "response");
            m_db.UpdateAppendA(sbValues, _dtRow, "buycom");
            m_db.UpdateAppendA(sbValues, _dtRow, "buyiino");
            m_db.UpdateAppendA(sbValues, _dtRow, "agreedate");
            m_db.UpdateAppendA(sbValues, _dtRow, "agreeweek");
            m_db.UpdateAppendA(sbValues, _dtRow, "unino");
            m_db.UpdateAppendA(sbValues, _dtRow, "agreeno");
            m_db.UpdateAppendA(sbValues, _dtRow, "outcom");
            m_db.UpdateAppendA(sbValues, _dtRow, "memno");
            m_db.UpdateAppendA(sbValues, _dtRow, "memcom");
            m_db.UpdateAppendA(sbValues, _dtRow, "account");
            m_db.UpdateAppendA(sbValues, _dtRow, "tradeno");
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

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }
        #endregion

        #region 유효성 검사들..
        /// <summary>
        /// Only length limits are checked, for example unino 20, agreeno 15, and outcom and memcom
        /// 14. ocode and dealidx are not checked here, and the first failing field stops the rest.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, System.Data.DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }
            
            if (!IsValidCaseMaxLength("응답 코드", "response", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("매입사 코드", "buycom", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("매입 일련번호", "buyiino", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("승인일시", "agreedate", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("승인요일", "agreeweek", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("거래고유번호", "unino", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("승인번호", "agreeno", _dtRow, 15))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("발급사명", "outcom", _dtRow, 14))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("가맹점번호", "memno", _dtRow, 15))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("매입사명", "memcom", _dtRow, 14))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("정산INDEX", "account", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("거래일련번호", "tradeno", _dtRow, 14))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제 가능 여부
        /// </summary> 
        public override bool IsValidDelete(string _code)
        {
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
            // ocode is set to the logged-in user's office once the base row exists.
            DataRow dr = base.GetNewRow(_dtTable);
            dr["ocode"] = GVar.LoginUser.OfficeCode;

            return dr;
        }
        #endregion
    }
}
