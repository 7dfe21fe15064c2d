using System;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Windows;
using MjLib.DB;
using J3Main.Modules;

namespace J3Main.DbObject
{
    /// <summary>
    /// Groups are numbered 1 to 9999. Code 0 is a default row that can be neither edited nor
    /// deleted. The product_category3 branches apply only when TableName holds that name.
    /// </summary>
    class ProductCategoryGroupTable : TableBase
    {
        private const string TABLE_NAME = "product_category2";    // 테이블명

        private const string CODE_FIELD = "code";           // 코드 필드명

        private const int CODE_MIN = 1;                     // 코드 최소값
        private const int CODE_MAX = 9999;                  // 코드 최대값

        public ProductCategoryGroupTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        /// <summary>
        /// 행을 삽입한다.
        /// </summary>
        /// <param name="_dtRow">행</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // A result of zero or less means no code could be assigned, and nothing is inserted.
            int iNewCode = GetNewCode(_dtRow, CODE_MAX, string.Empty);   // 새로운 코드를 구한다.

            if (iNewCode <= 0)
                return false;

            var sbColumn = new StringBuilder();

            var sSql = string.Format("INSERT INTO {0} (code, name, remarks, data_created, data_creator, data_updater) VALUES (", TableName);
            m_db.InsertAppendN(sbColumn, iNewCode);              // {0} : 코드
            m_db.InsertAppendA(sbColumn, _dtRow["name"]);       // {1} : 그룹명
            m_db.InsertAppendA(sbColumn, _dtRow["remarks"]);    // {2} : 비고
            m_db.InsertAppendN(sbColumn, "NOW()");
            m_db.InsertAppendN(sbColumn, _dtRow["data_creator"]);
            m_db.InsertAppendN(sbColumn, _dtRow["data_updater"]);

            sbColumn.Append(")");

            sSql += sbColumn.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// 저장된 행을 수정한다.
        /// </summary>
        /// <param name="_dtRow">행</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity && !IsValidInput(SaveMode.EDIT, _dtRow))
                return false;

            var sbColumn = new StringBuilder();

            var sSql = string.Format("UPDATE {0} SET ", TableName);
            m_db.UpdateAppendA(sbColumn, _dtRow, "name");          // {0} : 그룹명
            m_db.UpdateAppendA(sbColumn, _dtRow, "remarks");       // {1} : 비고
            m_db.UpdateAppendN(sbColumn, _dtRow, "data_updater");  // {2} : 시스템 정보 : 수정자
            // code is used only to find the row and is never changed by an update.
            sbColumn.AppendFormat(" WHERE {0}={1}", KeyField, _dtRow[KeyField]);

            sSql += sbColumn.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// 저장된 행을 삭제한다.
        /// </summary>
        /// <param name="_code">행의 코드</param>
        /// <param name="_isCheckedValidity">true : 유효성 체크하지 않음</param>
        /// <returns>true : 성공, false : 실패</returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // Products are deleted before the group so that no product_m row is left pointing at a
            // removed group.
            if (!_isCheckedValidity && !IsValidDelete(_code))
                return false;
            //분류를 삭제하기 전에 해당 분류에 속한 상품 레코드를 먼저 삭제한다.
            if (TableName.ToString() == "product_category2")
            {
                // The number of deleted products is not checked. Deleting none still goes on to
                // delete the group.
                m_db.ExecuteDeleteN("product_m", "prod_cate_code2", _code);
            }
            else if (TableName.ToString() == "product_category3")
            {
                m_db.ExecuteDeleteN("product_m", "prod_cate_code3", _code);
            }


            // Deleting no group row, for example when the code no longer exists, shows a message
            // and fails.
            if (m_db.ExecuteDeleteN(TableName, KeyField, _code) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 행의 입력 유효성을 체크한다.
        /// </summary>
        /// <param name="_dtRow">행</param>
        /// <returns>true : 유효, false : 잘못된 입력</returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // Base checks run first, and any failure there stops before the group checks.
            if (!base.IsValidInput(_saveMode, _dtRow))
                return false;

            if (!IsValidCaseRequired("그룹명", "name", _dtRow))
                return false;

            if (!IsValidCaseMaxLength("그룹명", "name", _dtRow, 50))
                return false;

            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100))
                return false;

            // The name must be unique when adding and when editing.
            if (!IsValidCaseUniq("그룹명", "name", _dtRow, false, true, _saveMode))
                return false;

            if (_saveMode == SaveMode.ADDNEW)   //신규추가면
            {
                // A code is range- and uniqueness-checked only when one was typed. An empty code
                // is left for InsertRow to assign.
                if (_dtRow[KeyField] != DBNull.Value)   //사용자 코드추가값이 있으면
                {
                    // The 1 to 9999 range means code 0 cannot be added by hand.
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX))
                        return false;
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode))
                        return false;
                }
            }
            else if (_saveMode == SaveMode.EDIT) //편집모드
            {
                // The key value is compared as text against "0", whether the column holds text or a number.
                if (Convert.ToString(_dtRow[KeyField]) == "0")    //코드가 0이면
                {
                    LastInvalidErrCode = InvalidErrorType.SYSTEM_DATA;
                    LastInvalidErrMessage = Properties.Resources.MSG_DONT_EDIT_DEF_DATA;
                    LastInvalidErrField = KeyField;   // LastInvalidErrField로 Control.Tag에 입력했던 "key" 값을 넘겨줌
                    return false;    // 코드가 0이면 수정을 할 수 없다.
                }
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code))
                return false;

            // The default group 0 is refused with a message before any reference check.
            if (_code == "0")    //코드가 0이면 
            {
                MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;    // 코드가 0이면 삭제를 할 수 없다.
            }

            if (TableName.ToString() == TABLE_NAME)         //삭제할게 그룹코드 1레벨이면 ,
            {

                // Deletion is checked against products whose prod_cate_code2 holds this code.
                string[,] a_sFkInfo = new string[1, 3] {    { "product_m","prod_cate_code2","상품" } };

                if (!IsOkForeignKeyChecks(_code, a_sFkInfo, true))
                    return false;
            }
            else if (TableName.ToString() == "product_category3")
            {
                string[,] a_sFkInfo = new string[1, 3] {    { "product_m","prod_cate_code3","상품" } };

                if (!IsOkForeignKeyChecks(_code, a_sFkInfo, true))
                    return false;
            }
            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 상품그룹1(product_category2), 상품그룹2(product_category3)
        /// </summary>
        public enum TableGubunType { PRODUCT_CATEGORY2, PRODUCT_CATEGORY3 }

        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(TableGubunType _type)
        {
            return GetFillComboBoxData(_type == TableGubunType.PRODUCT_CATEGORY2 ? TABLE_NAME : "product_category3");
        }

        //콤보박스 테이블
        public static FillComboBoxUtil.FillComboBoxData GetFillComboBoxData(string _tableName)
        {
            // The combo box shows "[code] name" ordered by code, for example code 12 named Snacks
            // shows "[12] Snacks". The selected value is code.
            return new FillComboBoxUtil.FillComboBoxData
            {
                TableName = _tableName,
                ValueField = CODE_FIELD,
                DisplayField = "name",		// name, concat('[', code, '] ', name) AS name,...
                SqlSelect = "CONCAT('[', code, '] ', name) AS name",
                SqlOrderBy = CODE_FIELD
            };
        }
    }
}
