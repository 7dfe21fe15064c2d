/*
 * Imports payment or receipt records from the PDA database into the server's pay table, in the
 * same two passes as the other imports. With iMode 0 it checks customer codes and locked months.
 * Any other value reads each PDA row, checks its date and amounts with IsValid, and inserts it
 * through InsertRow_Biz. BUY reads the PDA's payment table and any other mode its receive table.
 */
using MjLib;
using J3Main.DbObject;
using MjLib.DB;
using System;
using System.Data;
using System.Text;

namespace J3Main
{
    public partial class PdaDataSendReceiveWindow
    {
        string MST_TABLE_NAME_Pay;
        RecvPayTable m_RecvPayDt = null;
        DataTable m_RecvPayTable;

        /// <summary>
        /// 입금/출금을 수신합니다.
        /// </summary>
        /// <param name="dbCE"></param>
        /// <param name="_bizMode"></param>
        /// <param name="iMode">0 : 유효성 체크 ,  1 : 데이터 가져오기</param>
        /// <returns></returns>
        private int Import_Pay(DbSqlCe dbCE, BizMode _bizMode, int iMode)
        {
            int rValue = 0;
            m_RecvPayDt = new RecvPayTable(GVar.Db);
            string sBizMode = string.Empty;

            if (_bizMode == BizMode.BUY)
            {
                sBizMode = "payment";
            }
            else
            {
                sBizMode = "receive";
            }

            StringBuilder sbQuery = new StringBuilder();
            if (iMode == 0)
            {
                sbQuery.Remove(0, sbQuery.Length);

                DataTable dtCheck = null;

                //거래처
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT distinct ccode FROM " + sBizMode);
                dtCheck = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (Valide_ExistCCode(dtCheck))
                {
                    rValue = -1;
                    return rValue;
                }

                // A locked month sets -1 but, unlike the customer check, does not return at once.
                if (Valide_ExistLockedMonth(dbCE, sBizMode, "dealdate"))
                {
                    rValue = -1;
                }
            }
            else
            {
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT m.nidx, m.ocode, m.dealdate, m.ccode, m.dealtype, m.amount, m.dc, m.total, m.fee, m.savepoint, m.usepoint, m.subcode, m.submemo, ");
                sbQuery.AppendLine(" m.card_code, m.bankbook_code, m.expiredate, m.charge_code, m.remarks, 20 AS input_type, ");
                sbQuery.AppendLine(" m.data_created, m.data_creator, m.data_updated, m.data_updater,  m.billnote_code, 0 AS dealidx, 0 AS gcode,  ");
                // Customer balances are netted both ways: arrear 3000 and receivable 1000 give
                // cur_arrear 2000 and cur_recvbl -2000.
                sbQuery.AppendLine(" c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, 0 AS ret_pair_nidx, 0 AS approvaltype, 0 AS pos_close_key, 0 AS changemoney");
                sbQuery.AppendLine(" FROM  " + sBizMode + " m ");
                // The inner join drops PDA rows whose ccode has no row in the PDA's customers
                // table.
                sbQuery.AppendLine(" inner join customers c on m.ccode = c.code ");
                DataTable dtRecvTable = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (dtRecvTable.Rows.Count > 0)
                {
                    m_RecvPayTable = dtRecvTable;

                    string sDealDate = string.Empty;
                    for (int iRow = 0; iRow < dtRecvTable.Rows.Count; iRow++)
                    {
                        // DateTime.Parse throws on a date string it cannot read.
                        DateTime dealDate = DateTime.Parse(dtRecvTable.Rows[iRow]["dealdate"].ToString());
                        double amount = GMod.ConvertToDouble(dtRecvTable.Rows[iRow]["amount"].ToString());
                        double dc = GMod.ConvertToDouble(dtRecvTable.Rows[iRow]["dc"].ToString());
                        int dealType = GMod.ConvertToInt(dtRecvTable.Rows[iRow]["dealtype"].ToString());

                        // The first row that fails IsValid or InsertRow_Biz ends the import with
                        // -1, and rows inserted before it stay.
                        if (!IsValid(dealDate, amount, dc))
                            return -1;

                        // Replaces the PDA's input_type with this window's input_type value.
                        dtRecvTable.Rows[iRow]["input_type"] = input_type;

                        if (!m_RecvPayDt.InsertRow_Biz(dtRecvTable.Rows[iRow], true, _bizMode))
                            return -1;

                        rValue++;
                    }
                }
            }

            return rValue;
        }


        /// <summary>
        /// 저장 가능한 입력값인지 확인하기.
        /// </summary>
        /// <returns></returns>
        private bool IsValid(DateTime dealdate, double amount, double dc)
        {
            // Rejects a date on or before the last closing date and shows a message. A deal dated
            // exactly at the closing date is rejected too, since Compare returns 0.
            if (DateTime.Compare(dealdate, GVar.ConfigDB.LastClosingDate) <= 0)
            {
                string re = string.Format("마감일({0:yyyy-MM-dd}) 이전의 날짜는 전표를 변경, 등록 및 삭제할 수 없습니다.\n\n[마감해제] 후 처리가 가능합니다.", GVar.ConfigDB.LastClosingDate);
                MsgBox.ShowInformation(re, "확인");
                return false;
            }


            // Compares against midnight today. Any later day, and any time after midnight today,
            // is rejected without a message.
            if (dealdate > DateTime.Today)
            {
                return false;
            }

            // A row with both amount and dc at zero is rejected without a message.
            if(amount == 0 && dc == 0)
            {
                return false;
            }

            return true;
        }
  
    }
}
