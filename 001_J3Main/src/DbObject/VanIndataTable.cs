/*
 * Writes rows of the vanindata table through the shared TableBase flow: validate, build INSERT or
 * UPDATE text column by column, then run it. The code is not generated beforehand. InsertRow
 * leaves the code for the database to assign and copies it back into the row with GetLastInsertID.
 * GetNewRow presets the office code from the logged-in user. Validation here only limits text
 * lengths, and delete adds no rule to the base class.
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
    class VanInDataTable : TableBase
    {
        const string TABLE_NAME = "vanindata";
        const string CODE_FIELD = "code";

        public VanInDataTable(Database _db) :
            base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        #region 데이터 추가/수정/삭제 관련 함수들
        /// <summary>
        /// Returns false when validation fails (unless the caller says it already ran) or when no
        /// row is inserted. On success, the row's key column holds the new code.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            // 새데이터 Insert
            string sSql = string.Format("INSERT INTO {0} (", TABLE_NAME);
            // The code column is not in this list, so the database supplies it. The 18 columns
            // must line up with the 18 Append calls below, in the same order.
            sSql += " ocode, ";
            sSql += " dealidx, ";
            sSql += " cashcard, ";
            sSql += " sno, ";
            sSql += " danno, ";
            sSql += " cardgu, ";
            sSql += " cardno, ";
            sSql += " yearmon, ";
            sSql += " price, ";
            sSql += " vat, ";
            sSql += " allot, ";
            sSql += " agreeno, ";
            sSql += " agreedate, ";
            sSql += " passwd, ";
            sSql += " cashtype,";
            sSql += " data_created, ";
            sSql += " data_creator,";
            sSql += " data_updater";
            sSql += ") VALUES (";

            StringBuilder sbValues = new StringBuilder();
            // ocode, dealidx, price, vat, cashtype and the audit user columns use the numeric
            // appender; the card and approval fields use the text appender.
            m_db.InsertAppendN(sbValues, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValues, _dtRow["dealidx"]);
            m_db.InsertAppendA(sbValues, _dtRow["cashcard"]);
            m_db.InsertAppendA(sbValues, _dtRow["sno"]);
            m_db.InsertAppendA(sbValues, _dtRow["danno"]);
            m_db.InsertAppendA(sbValues, _dtRow["cardgu"]);
            m_db.InsertAppendA(sbValues, _dtRow["cardno"]);
            m_db.InsertAppendA(sbValues, _dtRow["yearmon"]);
            m_db.InsertAppendN(sbValues, _dtRow["price"]);
            m_db.InsertAppendN(sbValues, _dtRow["vat"]);
            m_db.InsertAppendA(sbValues, _dtRow["allot"]);
            m_db.InsertAppendA(sbValues, _dtRow["agreeno"]);
            m_db.InsertAppendA(sbValues, _dtRow["agreedate"]);
            m_db.InsertAppendA(sbValues, _dtRow["passwd"]);
            m_db.InsertAppendN(sbValues, _dtRow["cashtype"]);
            // data_created gets the text NOW() instead of a value from the row.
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
            // Stores the id read right after the insert back in the row, so a later UpdateRow or
            // DeleteRow can use the same row's key.
            _dtRow[KeyField] = iOutCode;

            return true;
        }
        
        /// <summary>
        /// Rewrites every data column of the row with the matching code; data_created and
        /// data_creator keep their stored values.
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
            m_db.UpdateAppendA(sbValues, _dtRow, "cashcard");
            m_db.UpdateAppendA(sbValues, _dtRow, "sno");
            m_db.UpdateAppendA(sbValues, _dtRow, "danno");
            m_db.UpdateAppendA(sbValues, _dtRow, "cardgu");
            m_db.UpdateAppendA(sbValues, _dtRow, "cardno");
            m_db.UpdateAppendA(sbValues, _dtRow, "yearmon");
            m_db.UpdateAppendN(sbValues, _dtRow, "price");
            m_db.UpdateAppendN(sbValues, _dtRow, "vat");
            m_db.UpdateAppendA(sbValues, _dtRow, "allot");
            m_db.UpdateAppendA(sbValues, _dtRow, "agreeno");
            m_db.UpdateAppendA(sbValues, _dtRow, "agreedate");
            m_db.UpdateAppendA(sbValues, _dtRow, "passwd");
            m_db.UpdateAppendN(sbValues, _dtRow, "cashtype");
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
        /// Only maximum lengths are checked, for example yearmon up to 4 characters and passwd up
        /// to 16. cardgu, allot and the numeric columns are not checked here, and the first field
        /// that is too long stops the remaining checks.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, System.Data.DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("승인구분(0:카드결제, 1: 카드취소, 2:현금영수증, 3:현금영수증취소)", "cashcard", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("승인요청번호(예 : 전화번호, 카드번호 등..)", "sno", _dtRow, 20))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("단말기번호(고유ID)", "danno", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("카드번호", "cardno", _dtRow, 50))
            {
                return false;
            }
            
            if (!IsValidCaseMaxLength("유효기간", "yearmon", _dtRow, 4))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("원승인번호", "agreeno", _dtRow, 10))
            {
                return false;
            }
            
            if (!IsValidCaseMaxLength("원승인일자", "agreedate", _dtRow, 10))
            {
                return false;
            }

            if (!IsValidCaseMaxLength("암호", "passwd", _dtRow, 16))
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
            // The office code is preset after the base row is built, so a new row belongs to the
            // logged-in user's office unless the caller changes it.
            DataRow dr = base.GetNewRow(_dtTable);
            dr["ocode"] = GVar.LoginUser.OfficeCode;
            
            return dr;
        }
        #endregion
    }
}
