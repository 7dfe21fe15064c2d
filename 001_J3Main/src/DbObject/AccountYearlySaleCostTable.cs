/*
 * Maps account_yearly_salecost rows, one per yyyy, ocode and account_code, to INSERT, UPDATE and
 * DELETE statements built through m_db. Each row holds eleven amount columns, begin_invn through
 * salecost. The write methods follow the pattern of the other yearly tables: optional validation,
 * one statement, timestamps set on the DataRow, and AcceptChanges. GetEndInventoryByYearlyBs reads
 * a dr_amt value from account_yearly_bs for one of two mapped account codes and returns 0 for any
 * other code or when no row exists.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using MjLib;
using MjLib.DB;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    /// <summary>
    /// 전기분 원가계산서 테이블 클래스
    /// </summary>
    class AccountYearlySaleCostTable : TableBase
    {
        const string TABLE_NAME = "account_yearly_salecost";
        const string PKEY1 = "yyyy";
        const string PKEY2 = "ocode";
        const string PKEY3 = "account_code";

        public AccountYearlySaleCostTable(Database _db)
            :
            base(_db, TABLE_NAME, PKEY1, true, PKEY2, true, PKEY3, false)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
                    return false;
            }

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            // Values are matched to columns by position, so the column list and the InsertAppend
            // calls below must stay in the same order: three keys, eleven amounts, then created,
            // creator and updater.
            strQuery = "INSERT INTO account_yearly_salecost (yyyy, ocode, account_code, begin_invn, buy_in, buy_ret, dc, trans_in, trans_out, tariff_ret, losses, losses_ret, end_invn, salecost, data_created, data_creator, data_updater) VALUES (";
            m_db.InsertAppendN(sb, _dtRow[PKEY1]);
            m_db.InsertAppendN(sb, _dtRow[PKEY2]);
            m_db.InsertAppendA(sb, _dtRow[PKEY3]);
            m_db.InsertAppendN(sb, _dtRow["begin_invn"]);
            m_db.InsertAppendN(sb, _dtRow["buy_in"]);
            m_db.InsertAppendN(sb, _dtRow["buy_ret"]);
            m_db.InsertAppendN(sb, _dtRow["dc"]);
            m_db.InsertAppendN(sb, _dtRow["trans_in"]);
            m_db.InsertAppendN(sb, _dtRow["trans_out"]);
            m_db.InsertAppendN(sb, _dtRow["tariff_ret"]);
            m_db.InsertAppendN(sb, _dtRow["losses"]);
            m_db.InsertAppendN(sb, _dtRow["losses_ret"]);
            m_db.InsertAppendN(sb, _dtRow["end_invn"]);
            m_db.InsertAppendN(sb, _dtRow["salecost"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);
            sb.Append(")");
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            //최초 생성일 업데이트
            //(!!) 여기서 가져오지 않는 이유는 ms sql서버의 타입때문에 datetime이 정확하지 않다
            //이러면 나중에 수정할 때 문제가 생긴다.
            DateTime dateValue = DateTime.Now;
            _dtRow["data_created"] = dateValue;
            _dtRow["data_updated"] = dateValue;
            // After AcceptChanges the row counts as saved, so an UpdateRow right away uses these
            // exact key values in its WHERE.
            _dtRow.AcceptChanges();

            //!!아주 중요!! 여기서 db.commit하면 안됨
            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidInput(SaveMode.EDIT, _dtRow) == false)
                    return false;
            }

            string strQuery = null;
            StringBuilder sb = new StringBuilder();

            strQuery = "UPDATE account_yearly_salecost SET ";
            // Every amount column and data_updater are rewritten from the row; none of the three
            // key columns is changed by this statement.
            m_db.UpdateAppendN(sb, _dtRow, "begin_invn");
            m_db.UpdateAppendN(sb, _dtRow, "buy_in");
            m_db.UpdateAppendN(sb, _dtRow, "buy_ret");
            m_db.UpdateAppendN(sb, _dtRow, "dc");
            m_db.UpdateAppendN(sb, _dtRow, "trans_in");
            m_db.UpdateAppendN(sb, _dtRow, "trans_out");
            m_db.UpdateAppendN(sb, _dtRow, "tariff_ret");
            m_db.UpdateAppendN(sb, _dtRow, "losses");
            m_db.UpdateAppendN(sb, _dtRow, "losses_ret");
            m_db.UpdateAppendN(sb, _dtRow, "end_invn");
            m_db.UpdateAppendN(sb, _dtRow, "salecost");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            // The WHERE uses the current key values rather than the Original version, so the row
            // is found only if its keys match those stored.
            sb.AppendFormat(" WHERE yyyy={0} AND ocode={1} AND account_code='{2}'"
                , _dtRow[KeyField], _dtRow[KeyField2], _dtRow[KeyField3].ToString().Replace("'", "''"));
            strQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(strQuery) <= 0)
                return false;

            //(!!) 여기서 가져오지 않는 이유는 ms sql서버의 타입때문에 datetime이 정확하지 않다
            //이러면 나중에 수정할 때 문제가 생긴다.
            _dtRow["data_updated"] = DateTime.Now;
            _dtRow.AcceptChanges();

            //!!아주 중요!! 여기서 db.commit하면 안됨
            return true;
        }

        public override bool DeleteRow(string _pkey1, string _pkey2, string _pkey3, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false)
            {
                if (IsValidDelete(_pkey1, _pkey2, _pkey3) == false)
                    return false;
            }

            // Both numeric keys must parse as long; otherwise the failure message is shown and
            // false is returned without a query.
            long year, ocode;
            if (long.TryParse(_pkey1, out year) == false || long.TryParse(_pkey2, out ocode) == false)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // Zero affected rows is treated as failure and shows MSG_DEL_FAIL.
            if (m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2} AND account_code='{3}'"
                                            , TableName, year, ocode, (_pkey3 ?? string.Empty).Replace("'", "''")) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns how many rows were removed for the year and office, 0 when none; no validation
        /// or message is involved.
        /// </summary>
        public int DeleteYear(int _year, int _ocode)
        {
            int alter_cnt = m_db.ExecuteNonQuery("DELETE FROM {0} WHERE yyyy={1} AND ocode={2}"
                                                                , TableName, _year, _ocode);
            return alter_cnt;
        }
        /// <summary>
        /// Only the three keys are required; every amount column may be left empty.
        /// </summary>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("년도", PKEY1, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("사업장", PKEY2, _dtRow) == false)
                return false;

            if (IsValidCaseRequired("계정과목코드", PKEY3, _dtRow) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Allows every delete; no other table is consulted.
        /// </summary>
        public override bool IsValidDelete(string _pkey1, string _pkey2, string _pkey3)
        {
            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 전기분 재ㅣ무상태표에서 기말재고를 뽑아온다
        /// </summary>
        /// <param name="_accountCode">계정 코드</param>
        /// <param name="_year">년도</param>
        /// <param name="_officeCode">사업장 코드</param>
        /// <returns></returns>
        public double GetEndInventoryByYearlyBs(string _accountCode, int _year, int _officeCode)
        {
            // Only 45100 and 45500 map to an account_yearly_bs code (14600 and 15000
            // respectively); any other code returns 0 without a query.
            string acntCode = null;
            switch (_accountCode)
            {
                case "45100":
                    acntCode = "14600";
                    break;
                case "45500":
                    acntCode = "15000";
                    break;
                default:
                    return 0;
            }

            //데이터 베이스로 부터 가져오기
            StringBuilder sb = new StringBuilder();
            // Only dr_amt is read; cr_amt of the same row plays no part in the result.
            sb.Append("SELECT dr_amt");
            sb.Append(" FROM account_yearly_bs");
            sb.AppendFormat(" WHERE yyyy = {0}", _year);
            sb.AppendFormat(" AND ocode = {0}", _officeCode);
            // acntCode is always one of the two fixed literals, so it needs no quote doubling;
            // _year and _officeCode are ints.
            sb.AppendFormat(" AND account_code = '{0}'", acntCode);

            // A null result means no matching row and gives 0; otherwise the cast unboxes, which
            // needs the returned object to be a boxed double.
            object scarValue = m_db.ExecuteScalarObject(sb.ToString());

            //데이터가 없다면
            if (scarValue == null)
                return 0;

            //데이터가 있다면
            return (double)scarValue;
        }
    }


}
