/*
 * Imports stock transfer rows from the PDA's stock_move table into the server. With iMode 0 it
 * checks that each product code used exists on the server and that no row falls in a locked month.
 * Any other value passes each PDA row with a non-empty pcode to RecSave and writes a rollback line
 * for each positive key it returns. IsDate reports whether a string parses as a date.
 */
using MjLib.DB;
using J3Main.DbObject;
using System;
using System.Data;
using System.Text;


namespace J3Main
{
    public partial class PdaDataSendReceiveWindow
    {

        #region 재고이동
        /// <summary>
        /// 재고이동 TABLE HANDLE
        /// </summary>
        StockMoveTable m_StockMoveDt = null;

        /// <summary>
        /// Holds the rows read from the PDA in the last import pass.
        /// </summary>
        DataTable m_StockMoveTable;

        /// <summary>
        /// 재고이동을 수신
        /// </summary>
        /// <param name="dbCE"></param>
        /// <param name="iMode"></param>
        /// <returns></returns>
        private int Import_StockMove(DbSqlCe dbCE, int iMode)
        {
            m_StockMoveDt = new StockMoveTable(GVar.Db);

            int rValue = 0;
            
            StringBuilder sbQuery = new StringBuilder();
            string sTmp = string.Empty;
            StringBuilder errLog = new StringBuilder();

            //PDA 데이터 유효성 검사
            if (iMode == 0)
            {
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT  distinct pcode FROM stock_move ");
                // Rows with a blank pcode are skipped here and in the import query alike.
                sbQuery.AppendLine(" WHERE pcode <> '' ");
                DataTable dtVal = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (Valide_ExistPCode(dtVal))
                {
                    rValue = -1;
                    return rValue;
                }

                // Either failed check returns -1 at once.
                if (Valide_ExistLockedMonth(dbCE, "stock_move","dealdate"))   //마감일 체크... 체크 안하드라도 다음에 값 들어가지 않게
                {
                    rValue = -1;
                    return rValue;
                }
            }
            else
            {

                //쿼리읽어오기
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT nidx, dealdate, ocode_o, ocode_i, scode_o, scode_i, pcode, ");
                sbQuery.AppendLine(" qty_box, qty_ea, qty, price, remarks, data_created, data_creator, data_updated, data_updater ");
                sbQuery.AppendLine(" FROM stock_move ");
                sbQuery.AppendLine(" WHERE pcode <> '' ");
                DataTable dtRecvTable = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (dtRecvTable.Rows.Count > 0)
                {
                    m_StockMoveTable = dtRecvTable;

                    for (int iRow = 0; iRow < m_StockMoveTable.Rows.Count; iRow++)
                    {
                        DataRow moveRow = m_StockMoveTable.Rows[iRow];
                        // Only a positive key from RecSave writes a rollback line, e.g.
                        // "stock_move;nidx=42" for key 42.
                        int nIdx = RecSave(moveRow);
                        if (nIdx > 0)
                        {
                            sTmp = "stock_move;";
                            sTmp += "nidx=" + nIdx.ToString();
                            WriteRollBackScript(sTmp);
                        }
                        // Counts every row read, whatever RecSave returned.
                        rValue++;
                    }
                }//만약 DataTable에 Rows가 있다면...
            }

            return rValue;
        }

        bool IsDate(string date)
        {
            DateTime tempDate;
            // Parses with the current culture and discards the value, so "abc" gives false.
            if (DateTime.TryParse(date, out tempDate))
                return true;
            else
                return false;
        }

        #endregion
    }
}
