/*
 * Imports orders or purchase orders from the PDA's SQL CE database into the server database, in
 * one of two passes chosen by iMode. The check pass confirms that the customer and product codes
 * the PDA used exist on the server. The import pass copies each PDA master row and its detail
 * rows. The passes share fields: Import_Orders sets m_SaleOrderMstRow, InsertMaster_SaleOrder
 * validates and inserts it and stores the resulting midx in masterIndex_SaleOrder, and the detail
 * loop then re-keys its rows to that index. So the master row must be assigned before
 * InsertMaster_SaleOrder runs, and the details must follow it.
 */
using J3Main.DbObject;
using MjLib;
using MjLib.DB;
using System.Data;
using System.Text;

namespace J3Main
{
    public partial class PdaDataSendReceiveWindow
    {
        /// <summary>
        /// Server-side table helpers for the current BizMode, rebuilt on each Import_Orders call;
        /// they do the validation and inserts.
        /// </summary>
        SaleOrderMstTable m_SaleOrderMstDt = null;
        SaleOrderDetTable m_SaleOrderDetDt = null;

        /// <summary>
        /// These start as empty tables with the server schema and are replaced by the tables read
        /// from the PDA during import.
        /// </summary>
        DataTable m_SaleOrderMstTable;
        DataTable m_SaleOrderDetTable;
        /// <summary>
        /// The master row now being imported; InsertMaster_SaleOrder reads it, so it must be set
        /// first.
        /// </summary>
        DataRow m_SaleOrderMstRow;

        BizMode m_SaleOrderBizMode = BizMode.BUY;
        /// <summary>
        /// Set on each call: buy_ord_m and buy_ord_d for BUY, sale_ord_m and sale_ord_d for any
        /// other mode. The same names are queried on the PDA side.
        /// </summary>
        string MST_TABLE_NAME_SaleOrder;
        string DET_TABLE_NAME_SaleOrder;
        /// <summary>
        /// Server midx of the last inserted master, read back from the row after InsertRow;
        /// imported detail rows take this value as their midx.
        /// </summary>
        public int masterIndex_SaleOrder { get; private set; }

        /// <summary>
        /// pdaMain의 거래처코드 체크
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private bool Valide_ExistCCode(DataTable dt)
        {
            // Checks every row without stopping early and returns true if any ccode gets a count
            // of zero or less from the server customer table. For codes 5 and 7 where only 5
            // exists, the result is true; an empty table gives false.
            bool re = false;
            for (int iRow = 0; iRow < dt.Rows.Count; iRow++)
            {
                int nCnt = GetSQLCount_MYSQL(CUSTOMERS_TABLE_NAME, " code = " + GMod.ConvertToInt(dt.Rows[iRow]["ccode"].ToString()));
                if (nCnt <= 0)
                {
                    re = true;
                }
            }
            return re;
        }

        /// <summary>
        /// pdaDtl의 제품코드 체크
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private bool Valide_ExistPCode(DataTable dt)
        {
            // Same check as Valide_ExistCCode, applied to each pcode against product_m.
            bool re = false;
            for (int iRow = 0; iRow < dt.Rows.Count; iRow++)
            {
                int nCnt = GetSQLCount_MYSQL("product_m", " code = " + GMod.ConvertToInt(dt.Rows[iRow]["pcode"].ToString()));
                if (nCnt <= 0)
                {
                    re = true;
                }
            }
            return re;
        }

        /// <summary>
        /// 수주/발주를 수신합니다.
        /// </summary>
        /// <param name="dbCE"></param>
        /// <param name="_bizMode"></param>
        /// <param name="iMode">0 : 유효성 체크 ,  1 : 데이터 가져오기</param>
        /// <returns></returns>
        private int Import_Orders(DbSqlCe dbCE, BizMode _bizMode, int iMode)
        {
            if (_bizMode == BizMode.BUY)
            {
                MST_TABLE_NAME_SaleOrder = "buy_ord_m";
                DET_TABLE_NAME_SaleOrder = "buy_ord_d";
            }
            else
            {
                MST_TABLE_NAME_SaleOrder = "sale_ord_m";
                DET_TABLE_NAME_SaleOrder = "sale_ord_d";
            }

            m_SaleOrderMstDt = new SaleOrderMstTable(GVar.Db, _bizMode);
            m_SaleOrderDetDt = new SaleOrderDetTable(GVar.Db, _bizMode);

            //Main과 매칭시킬 수 없으므로 update는 하지 않음.
            m_SaleOrderMstTable = GVar.Db.GetEmptyDataTable(MST_TABLE_NAME_SaleOrder);
            m_SaleOrderDetTable = GVar.Db.GetEmptyDataTable(DET_TABLE_NAME_SaleOrder);

            int rValue = 0;

            StringBuilder sbQuery = new StringBuilder();
            string sTmp = string.Empty;
            StringBuilder errLog = new StringBuilder();


            //PDA 데이터 유효성 검사
            if (iMode == 0)
            {
                // Check pass: returns -1 at the first failed check and 0 otherwise. Any iMode
                // other than 0 takes the import branch below.
                DataTable dtVal = null;

                //거래처 체크
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT distinct ccode FROM " + MST_TABLE_NAME_SaleOrder);
                dtVal = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (Valide_ExistCCode(dtVal))
                {
                    rValue = -1;
                    return rValue;
                }

                //품목 체크
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT distinct pcode FROM " + DET_TABLE_NAME_SaleOrder);
                // Blank product codes are left out, so detail rows with no product do not fail the
                // check.
                sbQuery.AppendLine(" WHERE pcode <> ''");
                dtVal = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (Valide_ExistPCode(dtVal))
                {
                    rValue = -1;
                    return rValue;
                }

                Valide_ExistLockedMonth(dbCE, MST_TABLE_NAME_SaleOrder, "orddate");
            }
            else
            {
                //1. PDA + 서버공통 table
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT  midx, orddate, deliverydate, route, ordstate, ccode, ocode, charge_code, input_type, remarks, data_creator, data_updater, data_created, data_updated, ");
                sbQuery.AppendLine(" '' AS consignee_name, '' AS consignee_zipcode, '' AS consignee_addr_m, '' AS consignee_addr_d, '' AS consignee_telno, ");
                // Server columns that the PDA lacks are filled with blanks or 0, so each row fits
                // the server master layout.
                sbQuery.AppendLine(" '' AS consignee_hpno, '' AS transport_msg, '' AS tracking_number, 0 AS freight_term, 20 AS input_type, gcode ");
                sbQuery.AppendLine(" FROM " + MST_TABLE_NAME_SaleOrder);
                DataTable dtRecvTable = dbCE.GetDataTable(sbQuery.ToString(), true, false);

                if (dtRecvTable.Rows.Count > 0)
                {
                    m_SaleOrderMstTable = dtRecvTable;
                    int nMidx = 0;
                    string sCcode = string.Empty;
                    string sDealDate = string.Empty;
                    for (int iRow = 0; iRow < dtRecvTable.Rows.Count; iRow++)
                    {
                        //PDA 자료 READ
                        m_SaleOrderMstRow = dtRecvTable.Rows[iRow];
                        // The PDA's own midx is kept before the insert. The detail query below
                        // must match PDA rows by it, while the inserted details take the server
                        // index.
                        nMidx = int.Parse(dtRecvTable.Rows[iRow]["midx"].ToString());

                        // Replaces the PDA's input_type with this window's input_type value.
                        m_SaleOrderMstRow["input_type"] = input_type;

                        #region PC Server에 자료 Write

                        //PC Server 반영
                        if (InsertMaster_SaleOrder())
                        {
                            /// Roll back Script
                            sTmp = MST_TABLE_NAME_SaleOrder + ";";
                            // Records the table and key of each inserted master; for server index
                            // 123 in SALE mode the line is "sale_ord_m; midx=123".
                            sTmp += " midx=" + masterIndex_SaleOrder.ToString();

                            WriteRollBackScript(sTmp);

                            // PDA + 서버공통 detail table
                            sbQuery.Remove(0, sbQuery.Length);
                            sbQuery.AppendLine(" SELECT midx, seq, pcode, pname, pnorm, qty, price, sup_amt, vat, dc, tot_amt, tax_type, box_qty, pce_qty, remarks, data_created, data_creator, data_updater, data_updated, 20 AS input_type ");
                            sbQuery.AppendLine(" FROM " + DET_TABLE_NAME_SaleOrder);
                            sbQuery.AppendFormat(" WHERE midx={0}", nMidx);
                            m_SaleOrderDetTable = dbCE.GetDataTable(sbQuery.ToString(), true, false);

                            if (m_SaleOrderDetTable.Rows.Count > 0)
                            {
                                for (int jRow = 0; jRow < m_SaleOrderDetTable.Rows.Count; jRow++)
                                {
                                    DataRow detailRow = m_SaleOrderDetTable.Rows[jRow];
                                    // Re-keys the detail to the server master before validation
                                    // and insert.
                                    detailRow["midx"] = masterIndex_SaleOrder;

                                    // The first invalid detail ends the whole import with -1.
                                    // Masters and details already inserted stay, and their masters
                                    // are listed in the rollback script.
                                    if (!m_SaleOrderDetDt.IsValidInput(SaveMode.ADDNEW, detailRow))
                                    {
                                        return -1;
                                    }

                                    m_SaleOrderDetDt.InsertRow(detailRow, m_SaleOrderMstRow, true);
                                }
                            }
                        }
                        #endregion
                        // Counts each PDA master row handled, including one whose master insert
                        // returned false and whose details were therefore skipped.
                        rValue++;


                    } // main for문
                }// main if문
            }

            return rValue;
        }

        private bool InsertMaster_SaleOrder()
        {
            // Returns false without inserting for a read-only user, on failed validation or when
            // InsertRow fails. Only on success does it update masterIndex_SaleOrder.
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.", "");
                return false;
            }

            if (!m_SaleOrderMstDt.IsValidInput(SaveMode.ADDNEW, m_SaleOrderMstRow))
            {
                if (m_SaleOrderMstDt.LastInvalidErrMessage != string.Empty)
                {
                    // Shows the validator's own message, or a generic one when that message is
                    // empty.
                    MsgBox.ShowInformation(m_SaleOrderMstDt.LastInvalidErrMessage, "");
                }
                else
                {
                    MsgBox.ShowInformation("알 수 없는 오류 발생!", "");
                }

                return false;
            }

            if (!m_SaleOrderMstDt.InsertRow(m_SaleOrderMstRow, true))
            {
                return false;
            }

            // The cast requires midx to hold an int once the insert has run.
            masterIndex_SaleOrder = (int)m_SaleOrderMstRow["midx"];
            return true;
        }
    }
}
