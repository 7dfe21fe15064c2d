/*
 * Imports sales or purchases from the PDA database into the server in the same two passes as the
 * order import. It can also save each imported line's price as a special price for that customer
 * and product. Import_SaleBuy sets m_SaleMstRow for each PDA master, and InsertMaster_Sale
 * validates and inserts it and sets MasterIndex. The detail loop then re-keys and inserts that
 * master's PDA details, calling SaveSpecialPrice while chkProcessSpecial is checked. A button
 * handler here writes one receive row into the PDA database and runs the pay import on it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MjLib.DB;
using J3Main.DbObject;
using System.Data;
using MjLib;

namespace J3Main
{
    public partial class PdaDataSendReceiveWindow
    {
        /// <summary>
        /// BUY uses buy_m and buy_d, any other mode sale_m and sale_d, on both the PDA and the
        /// server.
        /// </summary>
        string MST_TABLE_NAME_Sale;
        string DET_TABLE_NAME_Sale;
        /// <summary>
        /// Server midx of the last master inserted by InsertMaster_Sale.
        /// </summary>
        public int MasterIndex { get; private set; }

        SaleMstTable m_SaleMstDt = null;
        SaleDetTable m_SaleDetDt = null;

        DataTable m_SaleMstTable;
        DataTable m_SaleDetTable;
        DataRow m_SaleMstRow;

        private void EJ_TEST_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            // Opens the PDA database under the program's PDA_WORK folder. It clears the receive
            // table, inserts one fixed receive row, runs Import_Pay in SALE import mode, shows the
            // result and closes the database with compaction.
            string sPdaFileName = System.Windows.Forms.Application.StartupPath + @"\PDA_WORK\dbMain.sdf";
            DbSqlCe dbCE = new DbSqlCe();
            dbCE.OpenDB(sPdaFileName, "", "");

            StringBuilder sb = new StringBuilder();
            
            // Deletes every receive row first, so the import below sees only the row inserted
            // next.
            dbCE.ExecuteNonQuery(" delete from receive ");

            sb.AppendLine("INSERT INTO receive ");
            sb.AppendLine(" (ocode, dealdate, ccode, dealtype, amount, dc, total, fee, savepoint, usepoint, subcode, submemo, card_code, bankbook_code, expiredate, charge_code, remarks, input_type, data_created, ");
            sb.AppendLine("  data_creator, data_updater)");
            sb.AppendLine(" VALUES  (1, '2016-05-13', 5, 0, 5000, 0, 5000, 0, 0, 0, '', '', '', '', '', 0, '', 1, GETDATE(), 1, 1)");
            dbCE.ExecuteNonQuery(sb.ToString());
             
            // Shows the number of imported rows, or -1 if a row failed.
            MsgBox.ShowExclamation(Import_Pay(dbCE, BizMode.SALE, 1).ToString());

            dbCE.CloseDB(isCompact: true);
        }

        /// <summary>
        /// 매출/매입을 수신합니다.
        /// </summary>
        /// <param name="dbCE"></param>
        /// <param name="eBusiMode"></param>
        /// <param name="iMode">0 : 유효성 체크 ,  1 : 데이터 가져오기</param>
        /// <returns></returns>
        private int Import_SaleBuy(DbSqlCe dbCE, BizMode eBusiMode, int iMode)
        {
            int rValue = 0;

            StringBuilder sbQuery = new StringBuilder();
            string sTmp = string.Empty;
            string sSalebuyNo = string.Empty;

            if (eBusiMode == BizMode.BUY)
            {
                MST_TABLE_NAME_Sale = "buy_m";
                DET_TABLE_NAME_Sale = "buy_d";
            }
            else
            {
                MST_TABLE_NAME_Sale = "sale_m";
                DET_TABLE_NAME_Sale = "sale_d";
            }

            m_SaleMstDt = new SaleMstTable(GVar.Db, eBusiMode);
            m_SaleDetDt = new SaleDetTable(GVar.Db, eBusiMode);

            //Main과 매칭시킬 수 없으므로 update는 하지 않음.
            m_SaleMstTable = GVar.Db.GetEmptyDataTable(MST_TABLE_NAME_Sale);
            m_SaleDetTable = GVar.Db.GetEmptyDataTable(DET_TABLE_NAME_Sale);

            /// PDA 데이터 유효성 검사
            if (iMode == 0)
            {
                // Check pass: a missing customer or product returns -1 at once, while a locked
                // month only sets -1. Any iMode other than 0 imports.
                DataTable dtVal = null;

                //거래처 체크
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT distinct ccode FROM " + MST_TABLE_NAME_Sale);
                dtVal = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (Valide_ExistCCode(dtVal))
                {
                    rValue = -1;
                    return rValue;
                }

                //품목 체크
                sbQuery.Remove(0, sbQuery.Length);
                sbQuery.AppendLine(" SELECT distinct pcode FROM " + DET_TABLE_NAME_Sale);
                sbQuery.AppendLine(" WHERE pcode <> ''");
                dtVal = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (Valide_ExistPCode(dtVal))
                {
                    rValue = -1;
                    return rValue;
                }
                
                if (Valide_ExistLockedMonth(dbCE, MST_TABLE_NAME_Sale, "dealdate"))
                {
                    rValue = -1;
                }
            }
            else // 저장모드 
            {
                //1. 서버공통 table
                sbQuery.Remove(0, sbQuery.Length);
                // Reads only the master columns the server shares; a constant input_type of 20 is
                // added.
                sbQuery.AppendLine(" SELECT midx, dealdate, dealseq, dealnum, ccode, ocode,"
                                 + "	input_type, receipt_yn,"
                                 + "	receipt_date AS receipt_date, remarks, "
                                 + " data_created, data_creator, data_updated,"
                                 + "data_updater, 20 AS input_type ");
                sbQuery.AppendLine(" FROM " + MST_TABLE_NAME_Sale);
                DataTable dtRecvTable = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (dtRecvTable.Rows.Count > 0)
                {
                    m_SaleMstTable = dtRecvTable;

                    int nMidx = 0;
                    string sDealDate = string.Empty;

                    for (int iRow = 0; iRow < dtRecvTable.Rows.Count; iRow++)
                    {   
                        //dbCE로부터 Sale MasterRow를 가져옵니다.
                        m_SaleMstRow = dtRecvTable.Rows[iRow];

                        //해당 MASTER의 midx와 거래처코드를 읽어 둡니다.
                        nMidx = int.Parse(dtRecvTable.Rows[iRow]["midx"].ToString());
                        
                        // Replaces the PDA's input_type with this window's value before
                        // validation.
                        m_SaleMstRow["input_type"] = input_type;

                        //특가저장시 사용할 거래처코드
                        int nCcode = 0;
                        // An empty ccode gives customer code 0 for the special price, and a
                        // non-numeric one makes int.Parse throw.
                        if (m_SaleMstRow["ccode"].ToString().Length > 0)
                        {
                            nCcode = int.Parse(m_SaleMstRow["ccode"].ToString());
                        }

                        #region SERVER에 자료 Write.

                        /// PC Server에 자료 Write
                        if (InsertMaster_Sale()) //PC SALE MASTER 저장...
                        {
                            /// Sale_m.midx line save
                            sTmp = MST_TABLE_NAME_Sale + ";";
                            // This rollback line has no space after the semicolon, e.g.
                            // "sale_m;midx=57" for server index 57.
                            sTmp += "midx=" + MasterIndex.ToString();
                            WriteRollBackScript(sTmp);

                            // PDA DetailTable을 가져옵니다. + 서버공통 detail table
                            sbQuery.Remove(0, sbQuery.Length);
                            // Reads every PDA detail column and adds origin_midx and origin_seq as
                            // 0 and a constant input_type of 20.
                            sbQuery.AppendLine(" SELECT * , 0 AS origin_midx, 0 AS origin_seq, 20 AS input_type");
                            sbQuery.AppendLine(" FROM " + DET_TABLE_NAME_Sale);
                            // Filters by the PDA key in nMidx, not MasterIndex, because the PDA
                            // details still carry the PDA's midx.
                            sbQuery.AppendFormat(" WHERE midx={0}", nMidx);
                            m_SaleDetTable = dbCE.GetDataTable(sbQuery.ToString(), true, false);

                            //PDA의 해당Master(midx)에 해당하는 Detail을 읽어 옵니다.
                            if (m_SaleDetTable.Rows.Count > 0)
                            {
                                for (int jRow = 0; jRow < m_SaleDetTable.Rows.Count; jRow++)
                                {
                                    DataRow detailRow = m_SaleDetTable.Rows[jRow];
                                    // Re-keys the detail to the new server master before insert.
                                    detailRow["midx"] = MasterIndex;

                                    // A failed detail insert is skipped and the loop goes on.
                                    // Special prices are saved only for lines that were inserted.
                                    if (m_SaleDetDt.InsertRow(detailRow, m_SaleMstRow, true))
                                    {
                                        //특가 저장
                                        double dPrice = 0;
                                        int nPcode = 0;
                                        // An empty price or pcode becomes 0. Price "1200", pcode
                                        // "35" and ccode "5" call SaveSpecialPrice with 1200, 35
                                        // and 5.
                                        if (detailRow["price"].ToString().Length > 0)
                                        {
                                            dPrice = double.Parse(detailRow["price"].ToString());
                                        }

                                        if (detailRow["pcode"].ToString().Length > 0)
                                        {
                                            nPcode = int.Parse(detailRow["pcode"].ToString());
                                        }

                                        if (chkProcessSpecial.IsChecked == true)
                                        {
                                            SpecialpriceTable.SaveSpecialPrice(GVar.Db, dPrice, nPcode, nCcode, eBusiMode);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        // Counts each PDA master, whether or not its insert succeeded.
                        rValue++;

                    } //-- PDA의 전체 MASTER(SALE_M) for LOOP
                }// -- PDA의 전체 MASTER(SALE_M) IF

            }//저장모드 END

            return rValue;
        }

        private bool InsertMaster_Sale()
        {
            // Returns false without inserting for a read-only user, on failed validation or when
            // InsertRow fails. Validation errors appear in a WinForms MessageBox rather than
            // MsgBox.
            if (m_isReadOnlyAuth)
            {
                MsgBox.ShowInformation("읽기전용 권한이므로 입력을 할 수 없습니다.", "");
                return false;
            }

            if (!m_SaleMstDt.IsValidInput(SaveMode.ADDNEW, m_SaleMstRow))
            {
                if (m_SaleMstDt.LastInvalidErrMessage != string.Empty)
                {
                    System.Windows.Forms.MessageBox.Show(m_SaleMstDt.LastInvalidErrMessage);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("알 수 없는 오류 발생!");
                }
                return false;
            }

            if (!m_SaleMstDt.InsertRow(m_SaleMstRow, true))
            {
                return false;
            }

            // The cast requires midx to hold an int once the insert has run.
            MasterIndex = (int)m_SaleMstRow["midx"];
            return true;
        }
    }
}
