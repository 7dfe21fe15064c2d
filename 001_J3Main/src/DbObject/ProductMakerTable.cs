/*
 * Stores product makers in product_maker, with codes from 1 to 9999. Insert and update run
 * IsValidInput unless the caller already ran it. Insert takes its code from GetNewCode. Delete
 * first removes product_m rows that use the maker, then the maker itself. Code 0 cannot be edited
 * or deleted. The static GetFillComboBoxData describes a combo list showing "[code] name".
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;
using MjLib;
using J3Main;
using J3Main.Modules;

namespace J3Main.DbObject
{
    /// <summary>
    /// 상품메이커 관련 테이블(DataAccess Object) 
    /// </summary>
    class ProductMakerTable : TableBase
    {
        #region Const

        /// <summary>
        /// 테이블 이름
        /// </summary>
        private const string TABLE_NAME = "product_maker";

        /// <summary>
        /// 키필드
        /// </summary>
        private const string CODE_FIELD = "code";

        /// <summary>
        /// 코드 시작
        /// </summary>
        private const int CODE_MIN = 1;

        /// <summary>
        /// 코드 마지막
        /// </summary>
        private const int CODE_MAX = 9999;

        #endregion

        #region 생성자

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db">database객체 및 테이블이름</param>
        public ProductMakerTable(Database _db)
            : base(_db, "product_maker", "code", true)
        {
        }

        #endregion

        #region 저장/수정/삭제

        /// <summary>
        /// 신규 추가된행 테이블에 저장
        /// </summary>
        /// <param name="_dtRow">데이터행객체</param>
        /// <param name="_isCheckedValidity">검사선행여</param>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Validation is skipped only when the caller says it already ran.
            if (!_isCheckedValidity && !this.IsValidInput(SaveMode.ADDNEW, _dtRow))
            {
                return false;
            }

            //최종 저장할 코드값 설정(1부터 9999까지 )
            int newCode = this.GetNewCode(_dtRow, CODE_MAX, "");
            // Any code of zero or below is treated as failure, and nothing is written.
            if (newCode <= 0)
            {
                return false;
            }

            StringBuilder sbFieldValues = new StringBuilder();

            // SQL문 
            string sSql = string.Format("INSERT INTO {0} (code, name, remarks, data_created, data_creator, data_updater) VALUES (", this.TableName);
            // The key written is newCode, not the row's code column. The values follow the column
            // list above.
            m_db.InsertAppendN(sbFieldValues, newCode);
            m_db.InsertAppendA(sbFieldValues, _dtRow["name"]);
            m_db.InsertAppendA(sbFieldValues, _dtRow["remarks"]);
            m_db.InsertAppendN(sbFieldValues, "NOW()");
            m_db.InsertAppendN(sbFieldValues, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbFieldValues, _dtRow["data_updater"]);

            sbFieldValues.Append(")");
            sSql += sbFieldValues.ToString();

            // 실제 DB반영여부 리턴
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 기존행 수정
        /// </summary>
        /// <param name="_dtRow">데이터행객체</param>
        /// <param name="_isCheckedValidity">검사선행여</param>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !this.IsValidInput(SaveMode.EDIT, _dtRow))
            {
                return false;
            }

            StringBuilder sReturn = new StringBuilder();
            // SQL문 
            string sSql = string.Format("UPDATE {0} SET ", this.TableName);

            // Only the name, remarks and updater columns change; the code is used in WHERE only.
            m_db.UpdateAppendA(sReturn, _dtRow, "name");
            m_db.UpdateAppendA(sReturn, _dtRow, "remarks");
            m_db.UpdateAppendN(sReturn, _dtRow, "data_updater");

            sReturn.AppendFormat(" WHERE {0}={1}", this.KeyField, _dtRow[this.KeyField]);

            sSql += sReturn.ToString();

            // 실제 DB반영여부 리턴
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <param name="_code">키필드</param>
        /// <param name="_isCheckedValidity">검사선행여</param>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // 삭제 가능 여부 판단
            if (!_isCheckedValidity && !this.IsValidDelete(_code))
            {
                return false;
            }

            // Products with this maker are deleted before the maker itself, and the result of this
            // delete is not checked.
            m_db.ExecuteDeleteN("product_m", "maker_code", _code);

            // If the maker delete removes no row, a message is shown and the method returns false.
            if (m_db.ExecuteDeleteN(this.TableName, this.KeyField, _code) <= 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }

        #endregion

        #region 검사

        /// <summary>
        /// 입력폼 검사
        /// </summary>
        /// <param name="_saveMode">신규/수정</param>
        /// <param name="_dtRow">저장할행</param>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow))
            {
                return false;
            }

            // 검사
            if (!this.IsValidCaseRequired("메이커명", "name", _dtRow)) return false;
            if (!this.IsValidCaseMaxLength("메이커명", "name", _dtRow, 50)) return false;
            if (!this.IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;
            // The name must be unique according to IsValidCaseUniq with the flags given.
            if (!this.IsValidCaseUniq("메이커명", "name", _dtRow, false, true, _saveMode)) return false;

            // A new row's code is checked for range and uniqueness only when one was entered.
            if (_saveMode == SaveMode.ADDNEW)
            {
                // 신규 일때는 코드도 같이 검사
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    if (!this.IsValidCaseRange("코드", this.KeyField, _dtRow, CODE_MIN, CODE_MAX)) return false;
                    if (!this.IsValidCaseUniq("코드", this.KeyField, _dtRow, false, false, _saveMode)) return false;
                }
            }
            else if (_saveMode == SaveMode.EDIT) 
            {
                // 나입니다라는 코드 수정 불가
                if (Convert.ToString(_dtRow[this.KeyField]) == "0")
                {
                    // Editing code 0 is rejected. The reason is stored in the LastInvalid* fields
                    // instead of being shown.
                    LastInvalidErrCode = InvalidErrorType.SYSTEM_DATA;
                    LastInvalidErrMessage = Properties.Resources.MSG_DONT_EDIT_DEF_DATA;
                    LastInvalidErrField = this.KeyField;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 삭제 검사
        /// </summary>
        /// <param name="_code">키필드</param>
        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
            {
                return false;
            }

            // 나입니다(0) 코드는 삭제 못함
            if (_code == "0")
            {
                // Deleting code 0 is rejected with a message box, before the reference check runs.
                System.Windows.MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            // 다른 테이블 참조 검사
            string[,] additionalTables = new string[,] {
                { "product_m", "maker_code", "상품" }
            };

            // The product_m/maker_code entry checks whether products still use this maker.
            if (!this.IsOkForeignKeyChecks(_code, additionalTables, true))
            {
                return false;
            }

            return true;
        }

         /// <summary>
        /// 신규 추가된행
        /// </summary>
        /// <param name="_dtTable">상품신규테이블</param>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #endregion


        #region 외부데이터 엑세스용

        /// <summary>
        /// 콤보박스 초기화를 위한 데이터반환 객체
        /// </summary>
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData()
        {
            // The list shows "[code] name", ordered by code. Example: code 12 with name X shows
            // "[12] X", and its value is 12.
            return new FillComboBoxUtil.FillComboBoxData()
                { 
                    TableName = TABLE_NAME, 
                    ValueField = CODE_FIELD, 
                    DisplayField = "name",
                    SqlSelect = "CONCAT('[', code, '] ', name) AS name",
                    SqlOrderBy = CODE_FIELD
                };
        }
        #endregion
    }
}
