/*
 * Builds and edits one accounting slip at a time: a master row in accountbook_m and its numbered
 * detail rows in accountbook_d. CreateMaster or LoadMaster must run first, because they set the
 * master index and master row. DeleteAllDetails and UpdateMaster return -1 or false until one of
 * them has run, and AddDetailMain stamps every detail with the current index. Each write validates
 * the row through its table object, shows the error text in a MessageBox on failure, and goes to
 * the database at once. Creating or loading another master first clears the local tables and
 * counters.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;

using MjLib.DB;

namespace J3Main.DbObject
{
    internal class AccountBookCreate
    {
        // 멤버변수
        private AccountBookMstTable m_dbMst;
        private AccountBookDetTable m_dbDet;
        private DataTable m_dtTableMst;    // 읽어들인 미리보기 데이터 테이블
        private DataTable m_dtTableDet;    // 읽어들인 미리보기 데이터 테이블
        private DataRow m_dtRowMst;      // 새로 생성된 전(표)의 로우
        private Database m_db;           // 데이터베이스 객체

        /// <summary>
        /// Index (midx) of the master this instance currently holds; -1 means none is held.
        /// </summary>
        private int m_MasterIndex;
        /// <summary>
        /// Seq of the last detail added to the current master; it is -1 before any detail, so the
        /// first one gets 1.
        /// </summary>
        private int m_LastDetailSEQ;

        /// <summary>
        /// 생성자(Constructor)
        /// </summary>
        public AccountBookCreate(Database _db)
        {
            // 멤버변수 초기화
            m_db = _db;
            m_dbMst = new AccountBookMstTable(m_db);
            m_dbDet = new AccountBookDetTable(m_db);
            m_MasterIndex = -1;
            m_LastDetailSEQ = -1;

            CreateEmptyTable();
        }

        /// <summary>
        /// 빈 데이터 테이블을 만듭니다.
        /// </summary>
        private void CreateEmptyTable()
        {
            // Empty tables with the accountbook_m and accountbook_d columns, which GetNewRow and
            // the insert calls use as row containers.
            m_dtTableMst = m_db.GetEmptyDataTable("accountbook_m");
            m_dtTableDet = m_db.GetEmptyDataTable("accountbook_d");
        }

        
        /// <summary>
		/// 신규 일반전표의 머리(Master) 정보를 생성합니다.
		/// </summary>
        /// <param name="_date">일자</param>
        /// <param name="_ocode">manager_table.ocode 소속코드</param>
		/// <returns>성공시 마스터 인덱스 반환, 실패시 -1 반환</returns>
		public int CreateMaster(DateTime _date, int _ocode)
		{
			if (m_dtTableMst == null || m_dtTableDet == null) { return -1; }

            // Clears the previous slip so the instance holds only one master and its details; a
            // table that is still empty needs no reset.
            if (m_dtTableMst.Rows.Count > 0)
            {
                m_dtTableMst.Clear();
                m_dtTableDet.Clear();
                m_dtRowMst = null;
                m_MasterIndex = -1;
                m_LastDetailSEQ = -1;
            }

            m_dtRowMst = m_dbMst.GetNewRow(m_dtTableMst);
            m_dtRowMst["dealdate"] = _date;
            m_dtRowMst["ocode"] = _ocode;
            m_dtRowMst["input_type"] = DataInputPath.ACNT_AUTO_PC;

            m_dtRowMst["data_creator"] = GVar.LoginUser.UserCode;
            m_dtRowMst["data_updater"] = GVar.LoginUser.UserCode;

            // 유효성 검사
            if (!m_dbMst.IsValidInput(SaveMode.ADDNEW, m_dtRowMst))
            {
                // Falls back to a generic message when validation fails without setting
                // LastInvalidErrMessage.
                if (m_dbMst.LastInvalidErrMessage != string.Empty)
                    MessageBox.Show(m_dbMst.LastInvalidErrMessage);
                else
                    MessageBox.Show("알 수 없는 오류 발생!");
                return -1;
            }

            // If the insert fails, m_MasterIndex stays -1 while m_dtRowMst keeps the unsaved row.
            if (!m_dbMst.InsertRow(m_dtRowMst, true))
                return -1;

            // The key is read back from the row after InsertRow, so the insert has to leave the
            // assigned midx in m_dtRowMst; a value that is not an int makes this cast throw.
            m_MasterIndex = (int)m_dtRowMst["midx"];

            return m_MasterIndex;
		}

        /// <summary>
        /// 신규 일반전표의 내용(Detail)을 추가합니다.
        /// </summary>
        /// <param name="_acntSlipType">전표형태(1:차변, 2:대변)</param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount">금액</param>
        /// <param name="_briefNo">손익계산서(차변)/대차대조표(대변) 계정명</param>
        /// <param name="_briefCont">적요</param>
        /// <param name="_acntCustomerCode">거래처코드</param>
        /// <param name="_billNoteCode">받을어음 번호</param>
        /// <returns>성공시 상세 순번 반환, 실패시 -1 반환</returns>
        int AddDetailMain(AccountBookType _acntSlipType, string _accountCode, double _amount,
            sbyte _briefNo, string _briefCont, string _acntCustomerCode, string _billNoteCode)
        {
            // Seq numbers step by 2 from the last one, so starting from -1 the details get 1, 3, 5
            // and so on. The counter only moves after a successful insert, so a failed detail's
            // number is reused on the next call.
            int newSEQ = m_LastDetailSEQ + 2;

            DataRow tableRow = m_dbDet.GetNewRow(m_dtTableDet);
            tableRow["midx"] = m_MasterIndex;
            tableRow["seq"] = newSEQ;
            tableRow["slip_type"] = _acntSlipType;
            tableRow["account_code"] = _accountCode;

            // A blank or whitespace code leaves ac_ccode unset, and billnote_code below is handled
            // the same way.
            if (!string.IsNullOrWhiteSpace(_acntCustomerCode))
            {
                // 거래처 코드
                tableRow["ac_ccode"] = _acntCustomerCode;
            }
            
            // 적요
            if (_briefNo > 0)
            {
                // A positive brief number wins over free text. The text is looked up in
                // AccountBriefsTable by account, slip type and number, and _briefCont is ignored.
                // With 0 or a negative number, the given text is used if it is not blank.
                tableRow["brief_no"] = _briefNo;
                tableRow["brief_cont"] = AccountBriefsTable.GetBriefCont(_accountCode, _acntSlipType, _briefNo, m_db);
            }
            else if (!string.IsNullOrWhiteSpace(_briefCont))
            {
                tableRow["brief_cont"] = _briefCont;
            }

            // 금액
            if ((_acntSlipType == AccountBookType.PaymentVoucher) || _acntSlipType == AccountBookType.Debit)
            {
                // Debit and PaymentVoucher amounts go to dr_amt; every other slip type puts the
                // amount in cr_amt, and the other column is left unset.
                tableRow["dr_amt"] = _amount;
            }
            else
            {
                tableRow["cr_amt"] = _amount;
            }

            // 받을어음 번호 (BillNoteNo)
            if (!string.IsNullOrWhiteSpace(_billNoteCode))
            {
                tableRow["billnote_code"] = _billNoteCode;
            }

            // 데이터 생성자
            tableRow["data_creator"] = GVar.LoginUser.UserCode;

            // 데이터 수정자
            tableRow["data_updater"] = GVar.LoginUser.UserCode;

            // 유효성 검사
            if (!m_dbDet.IsValidInput(SaveMode.ADDNEW, tableRow))
            {
                if (m_dbDet.LastInvalidErrMessage != string.Empty)
                    MessageBox.Show(m_dbDet.LastInvalidErrMessage);
                else
                    MessageBox.Show("알 수 없는 오류 발생!");
                return -1;
            }

            // The current master row is passed to the insert together with the detail row.
            if (!m_dbDet.InsertRow(tableRow, m_dtRowMst, true))
                return -1;

            m_LastDetailSEQ = newSEQ;

            return newSEQ;
        }

        /// <summary>
        /// 신규 일반전표의 내용(Detail)을 추가합니다.
        /// </summary>
        /// <param name="_acntSlipType">전표형태(1:차변, 2:대변)</param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount">금액</param>
        /// <param name="_briefNo">손익계산서(차변)/대차대조표(대변) 계정명</param>
        /// <param name="_briefCont">적요</param>
        /// <param name="_acntCustomerCode">거래처코드</param>
        /// <param name="_billNoteCode">받을어음 번호 (BillNoteNo)</param>
        /// <returns>성공시 상세 순번 반환, 실패시 -1 반환</returns>
        public int AddDetailBillNote(AccountBookType _acntSlipType, string _accountCode, double _amount,
            sbyte _briefNo, string _briefCont, string _acntCustomerCode, string _billNoteCode)
        {
            // Works like AddDetail and also stores the bill note code when it is not blank.
            return AddDetailMain(_acntSlipType, _accountCode, _amount, _briefNo, _briefCont, _acntCustomerCode, _billNoteCode);
        }

        /// <summary>
        /// 신규 일반전표의 내용(Detail)을 추가합니다.
        /// </summary>
        /// <param name="_acntSlipType">전표형태(1:차변, 2:대변)</param>
        /// <param name="_accountCode"></param>
        /// <param name="_amount">금액</param>
        /// <param name="_briefNo">손익계산서(차변)/대차대조표(대변) 계정명</param>
        /// <param name="_briefCont">적요</param>
        /// <param name="_acntCustomerCode">거래처코드</param>
        /// <returns>성공시 상세 순번 반환, 실패시 -1 반환</returns>
        public int AddDetail(AccountBookType _acntSlipType, string _accountCode, double _amount,
            sbyte _briefNo, string _briefCont, string _acntCustomerCode)
        {
            // Passes null as the bill note code, so billnote_code is never set by this call.
            return AddDetailMain(_acntSlipType, _accountCode, _amount, _briefNo, _briefCont, _acntCustomerCode, null);
        }

        /// <summary>
        /// 인덱스에 매치되는 마스터와 내용을 일괄 삭제합니다.
        /// </summary>
        public bool DeleteMaster(int _masterIndex)
        {
            if (m_dtTableMst == null || m_dtTableDet == null) { return false; }

            // The master is deleted by its index in text form. Local state is reset only when it
            // is the slip this instance holds, so deleting another slip leaves the current one
            // usable.
            if (m_dbMst.DeleteRow(_masterIndex.ToString(), false) == true)
            {
                if (m_MasterIndex == _masterIndex)
                {
                    m_dtTableMst.Clear();
                    m_dtTableDet.Clear();
                    m_dtRowMst = null;
                    m_MasterIndex = -1;
                    m_LastDetailSEQ = -1;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 현재 마스터에 매치되는 내용을 전체 삭제합니다.
        /// </summary>
        public int DeleteAllDetails()
        {
            if (m_dtTableMst == null || m_dtTableDet == null || m_MasterIndex == -1) { return -1; }

            // Returns the count of deleted rows. A count of 0 leaves the local details and the seq
            // counter as they were, so numbering continues from the last seq.
            int rowsAffected = m_dbMst.DeleteDetails(m_MasterIndex);
            if (rowsAffected > 0)
            {
                m_dtTableDet.Clear();
                m_LastDetailSEQ = -1;
            }
            return rowsAffected;
        }

        /// <summary>
        /// 인덱스에 매치되는 자료를 불러들입니다.
        /// </summary>
        public bool LoadMaster(int _masterIndex)
        {
            if (m_dtTableMst == null || m_dtTableDet == null) { return false; }

            if (m_dtTableMst.Rows.Count > 0)
            {
                m_dtTableMst.Clear();
                m_dtTableDet.Clear();
                m_dtRowMst = null;
                m_MasterIndex = -1;
                m_LastDetailSEQ = -1;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder("");
            sb.Append("SELECT m.*");
            sb.Append(" FROM accountbook_m m");
            sb.AppendFormat(" WHERE m.midx = {0}", _masterIndex);

            // Replaces the master table with the query result. Only the master is read, so
            // m_dtTableDet stays empty and m_LastDetailSEQ stays -1; the next detail added gets
            // seq 1.
            m_dtTableMst = m_db.GetDataTable(sb.ToString(), true, false);
            // When no row matches the midx, the method returns false and m_MasterIndex stays -1.
            if (m_dtTableMst == null || m_dtTableMst.Rows.Count == 0) { return false; }
            m_dtRowMst = m_dtTableMst.Rows[0];
            m_MasterIndex = _masterIndex;

            return true;
        }

        /// <summary>
        /// 현재 데이터를 갱신합니다. (수정)
        /// </summary>
        public bool UpdateMaster(DateTime _date, int _ocode)
        {
            if (m_dtTableMst == null || m_dtTableDet == null || m_MasterIndex == -1) { return false; }

            // Date and ocode are assigned through TableBase.ChangedAssign, and the RowState check
            // right after treats an unmodified row as nothing to save.
            TableBase.ChangedAssign(m_dtRowMst, "dealdate", _date);
            TableBase.ChangedAssign(m_dtRowMst, "ocode", _ocode);
            // If the values are unchanged, the method returns true without validating or touching
            // the database.
            if (m_dtRowMst.RowState != DataRowState.Modified) { return true; }
            // The updater is set only after a real change is seen, so it does not force a save on
            // its own.
            TableBase.ChangedAssign(m_dtRowMst, "data_updater", GVar.LoginUser.UserCode);
            
            // 유효성 검사
            if (!m_dbMst.IsValidInput(SaveMode.EDIT, m_dtRowMst))
            {
                if (m_dbMst.LastInvalidErrMessage != string.Empty)
                    MessageBox.Show(m_dbMst.LastInvalidErrMessage);
                else
                    MessageBox.Show("알 수 없는 오류 발생!");
                return false;
            }

            // Returns the result of UpdateRow; a failed validation has already returned false
            // after showing its message.
            return m_dbMst.UpdateRow(m_dtRowMst, true);
        }

    }
}
