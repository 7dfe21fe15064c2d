/*
 * Pulls the data recorded on a connected handheld into the PC database. ReceivePDA first gets the
 * user's confirmation and checks the required components, the connection, the running task and the
 * registration count. It then uses CmdWhoDevice and XmlRead to write the handheld's logged-in ID
 * to sPath, reads it back with ReadUTF8TextFile and requires it to match the PC login. It copies
 * the handheld database into a PDA_WORK folder, opens it as dbCE and runs eight import steps
 * twice: pass 0 validates and pass 1 imports, with ResultLog deciding after each step whether to
 * go on. Once dbCE is open, every exit closes it with compaction, and the finally block restores
 * the cursor on all paths.
 */
using OpenNETCF.Desktop.Communication;
using MjLib;
using J3Main.DbObject;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Xml;
using MjLib.DB;
using MjWpfForms;
using System.IO;

namespace J3Main
{
    /// <summary>
    /// PdaDataSendReceiveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PdaDataSendReceiveWindow : Window
    {
        private void ReceivePDA()
        {
            MessageBoxResult result = MsgBox.ShowYesNo(this, "정말 PDA에서 처리한 자료를 PC로 가져오기 하시겠습니까?", "가져오기(PDA -> PC)");

            if (result == MessageBoxResult.No) return;

            if (m_bNetFramework3Installed == false || m_bSqlCEInstalled == false)
            {
                MsgBox.ShowInformation("자료 송수신을 위한 필수파일이 설치되어 있지 않습니다.", "설치 확인");
                // Switches to the tab at index 3 so the user lands where the missing components
                // are shown.
                tabMain.SelectedIndex = 3;
                return;
            }

            try
            {
                tabMain.SelectedIndex = 0;
                if (!RapiConnect())
                {
                    return;
                }
                // Stops when TaskIsRunning reports true for the given name and action text.
                if (TaskIsRunning("MJPDAL3", "가져오기")) return;

                PdaRegistWindow pdaWin = new PdaRegistWindow(rapi);
                mDeviePath = pdaWin.GetDevicePath();

                if (!pdaWin.PdaIDRef())
                {
                    MsgBox.ShowExclamation("연결된 PDA가 없습니다.", "");
                    return;
                }
                    
                // A PDA is refused only when more are registered than the license allows. With a
                // license for 3, a count of 3 passes and a count of 4 stops.
                if (GVar.License.PdaLicenseNum < pdaWin.GetPdaRegistCnt())
                {
                    MsgBox.ShowExclamation("PDA 등록횟수 오류입니다.", "");
                    return;
                }

                // The rollback name carries the time to the second plus the user code. The log
                // name carries only the day, so all imports on one day share one log file name.
                m_sFileNameRollback = DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + "_" + GVar.LoginUser.UserCode.ToString() + ".dat";
                m_sFileNameLog = DateTime.Now.ToString("yyyy_MM_dd") + "_imp.log";

                AddLog("");
                AddLog("가져오기 시작 - " + GVar.LoginUser.UserID.ToString() + "(" + GVar.LoginUser.UserName + ")");
                waitWin = new WaitDialog(Owner, "가져오기 중입니다. 잠시만 기다려주세요...");
                Cursor = Cursors.Wait;

                //기존파일삭제
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                }

                AddLog("PDA사용자 확인중...");
                CmdWhoDevice();
                if (!File.Exists(sPath))
                {
                    AddLog("PDA사용자 확인 실패!");
                    MsgBox.ShowInformation("PDA사용자를 알 수 없습니다.", "");
                    waitWin.Close();
                    Cursor = Cursors.Arrow;  //default
                    return;
                }
                else
                {
                    // The ID read here must equal the PC login ID exactly. ReadUTF8TextFile trims
                    // surrounding spaces but keeps case.
                    string sTxt = ReadUTF8TextFile(sPath);
                    if (GVar.LoginUser.UserID != sTxt)
                    {
                        AddLog("PDA와 PC의 사용자 다름. PDA 로그인ID: " + sTxt);
                        MsgBox.ShowInformation("PDA와 PC의 사용자가 일치하지 않습니다.", "");
                        waitWin.Close();
                        return;
                    }
                }

                // The work folder sits beside the executable and is created on first use.
                string sPdaFolder = System.Windows.Forms.Application.StartupPath + @"\PDA_WORK";

                if (!Directory.Exists(sPdaFolder))
                {
                    Directory.CreateDirectory(sPdaFolder);
                }

                //PDA에서 복사
                pcSdfFile = sPdaFolder + @"\dbMain.sdf";
                // Deleting the old copy first means the check after DataFromTerminal fails
                // whenever the copy itself did not produce a file.
                if (File.Exists(pcSdfFile))
                {
                    File.Delete(pcSdfFile);
                }
                DataFromTerminal(pcSdfFile, pdaSdfFile);

                if (!File.Exists(pcSdfFile))
                {
                    MsgBox.ShowExclamation("PDA DB파일 복사실패!", "");
                    waitWin.Close();
                    Cursor = Cursors.Arrow;  //default
                    return;
                }

                #region 첫번째 체크
                dbCE = new DbSqlCe();
                dbCE.OpenDB(pcSdfFile, "", "");

                //1. PDA의 프로그램버전 확인
                StringBuilder sbQuery = new StringBuilder();
                sbQuery.AppendLine(" SELECT value FROM sendinfo WHERE code = 2 ");
                // If sendinfo has no row with code 2, m_sPDA_Ver keeps whatever value it held
                // before.
                DataTable dtPdaVer = dbCE.GetDataTable(sbQuery.ToString(), true, false);
                if (dtPdaVer.Rows.Count > 0)
                {
                    m_sPDA_Ver = dtPdaVer.Rows[0]["value"].ToString();
                }

                // This only ever sets the flag to true. When the check passes, the flag keeps its
                // earlier value.
                if (GVar.Auth.GetValue(this.GetType().Name, BizMode.BOTH.ToString(), DbObject.AuthorityType.INPUT, false, true) == false) //쓰기 권한 체크.
                {
                    m_isReadOnlyAuth = true;
                }
                #endregion

                #region 데이터 유효성 검사
                string sMsg = string.Empty;
                int nCnt = 0;
                //0 : 유효성 체크 ,  1 : 데이터 가져오기
                for (int iMode = 0; iMode <= 1; iMode++)
                {
                    AddLog("");
                    AddLog("-----------------------------------------------");
                    if (iMode == 0)
                    {
                        AddLog("데이터 유효성 검사 시작");
                        sMsg = "유효성 검사중...";
                    }
                    else
                    {
                        AddLog("데이터 가져오기 시작");
                        sMsg = "가져오는중...";
                    }
                    AddLog("-----------------------------------------------");
                    AddLog("");

                    /// 발주
                    AddLog("발주 데이터 " + sMsg);
                    nCnt = Import_Orders(dbCE, BizMode.BUY, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        // A failed step ends the whole import right here. The compacting close is
                        // done through IMPORT_FINISH_RTN, and the steps after it never run.
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 수주
                    AddLog("수주 데이터 " + sMsg);
                    nCnt = Import_Orders(dbCE, BizMode.SALE, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 매입
                    AddLog("매입 데이터 " + sMsg);
                    nCnt = Import_SaleBuy(dbCE, BizMode.BUY, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 매출
                    AddLog("매출 데이터 " + sMsg);
                    nCnt = Import_SaleBuy(dbCE, BizMode.SALE, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 입금 
                    AddLog("입금 데이터 " + sMsg);
                    nCnt = Import_Pay(dbCE, BizMode.SALE, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 출금
                    AddLog("출금 데이터 " + sMsg);
                    nCnt = Import_Pay(dbCE, BizMode.BUY, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 재고실사
                    AddLog("재고실사 데이터 " + sMsg);
                    nCnt = Import_StockRealCheck(dbCE, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }

                    /// 재고이동
                    AddLog("재고이동 데이터 " + sMsg);
                    nCnt = Import_StockMove(dbCE, iMode);
                    if (!ResultLog(nCnt, iMode))
                    {
                        IMPORT_FINISH_RTN(dbCE);
                        waitWin.Close();
                        return;
                    }
                }

                AddLog("PDA로부터 가져오기 완료...");
                string sDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                lblPdaLastdtImp.Content = "최종 전송일: " + sDate;
                // The last-import time is stored under a key ending in the user's code, so each
                // user keeps their own value.
                GVar.ConfigDB.SetValue("PdaLastdtImp_" + GVar.LoginUser.UserCode.ToString(), sDate);
                MsgBox.ShowInformation("PDA로부터 데이터 가져오기를 완료하였습니다.", "");

                waitWin.Close();
                dbCE.CloseDB(isCompact: true);
                #endregion
            }
            catch (Exception ex)
            {
                // Closes the wait dialog and the handheld file before GMod.ExceptionCommon handles
                // the error.
                waitWin.Close();
                dbCE.CloseDB(isCompact: true);
                GMod.ExceptionCommon(ex);
            }
            finally
            {
                // The finally block runs after every early return as well, so each exit ends with
                // the arrow cursor.
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// device의 마지막로긴유저 사용자 가져오기
        /// </summary>
        private void CmdWhoDevice()
        {
            // The local copies from an earlier run are removed first, so that a failed copy cannot
            // leave an old login ID to be read.
            if (File.Exists(pda_workPath + @"\WhoDevice.txt"))
            {
                File.Delete(pda_workPath + @"\WhoDevice.txt");
            }

            if (File.Exists(pda_workPath + @"\AppConfig.xml"))
            {
                File.Delete(pda_workPath + @"\AppConfig.xml");
            }

            try
            {
                if (!RapiConnect())
                {
                    return;
                }

                // device에 AppConfig 파일 확인
                bool existsPda = rapi.DeviceFileExists(mDeviePath + @"\DBS\AppConfig.xml");
                // A missing config file only shows a message. sPath then stays unwritten, and the
                // caller reports an unknown user.
                if (!existsPda)
                {
                    MsgBox.ShowInformation("PDA에서 AppConfig파일을 찾을 수 없습니다.\n경로: " + mDeviePath + @"\DBS\AppConfig.xml");
                    return;
                }

                // device의 AppConfig 복사
                rapi.CopyFileFromDevice(pda_workPath + @"\AppConfig.xml", mDeviePath + @"\DBS\AppConfig.xml", true);

                // When XmlRead finds no ID, the result is empty and sPath is not written, which
                // the caller handles the same way as a missing file.
                string sTxt = XmlRead(pda_workPath + @"\AppConfig.xml");

                if (sTxt.Length > 0)
                {
                    // Written with Encoding.Default so that ReadUTF8TextFile, which reads with the
                    // same encoding, gets the text back unchanged.
                    File.WriteAllText(sPath, sTxt, Encoding.Default);   //UTF-8에서는 정상인식 안됨... 'Default'로 해줘야 함.
                }

            }
            catch (RAPIException ex)
            {
                MsgBox.ShowExclamation("디바이스에 해당 파일 복사 실패\n" + ex.Message);
                rapi.Disconnect();
            }
        }

        private string XmlRead(string xmlFileName)
        {
            string sTxt = string.Empty;
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch any external DTD or entity that the file
            // refers to.
            doc.XmlResolver = null;
            doc.Load(xmlFileName);
            XmlNodeList nodeList = doc.SelectNodes("/env/LoginEmpID");

            // Returns the first non-empty LoginEmpID. With no such node, or with only empty ones,
            // the result is an empty string.
            foreach (XmlNode xn in nodeList)
            {
                sTxt = xn.InnerText;
                if (sTxt.Length > 0)
                {
                    break;
                }
            }
            return sTxt;
        }

        private string ReadUTF8TextFile(string sPath)
        {
            string sTxt = string.Empty;

            StreamReader tr = new StreamReader(sPath, System.Text.Encoding.Default);

            string line;
            // Only the last line is kept. For "kim01\r\n" the result is "kim01", but for
            // "kim01\r\n\r\n" the last line is empty, so the result is "".
            while ((line = tr.ReadLine()) != null)
            {
                sTxt = line;
            }

            if (sTxt.Length > 0)
            {
                sTxt = sTxt.Trim();
            }

            tr.Close();

            return sTxt;
        }

        /// <summary>
        /// 가져오기 마무리
        /// </summary>
        private void IMPORT_FINISH_RTN(DbSqlCe dbCE)
        {
            dbCE.CloseDB(isCompact: true);
        }

        /// <summary>
        /// 롤백 스크립트 작성
        /// </summary>
        /// <param name="sLog"></param>
        private void WriteRollBackScript(string sLog)
        {
            // The file name has one-second resolution. Two calls within the same second by the
            // same user produce the same name, and WriteAllText replaces the first file.
            string sPdaFileName = pda_RollbackPath + @"\" + DateTime.Now.ToString("yyyy_MM_dd_HHmmss_") + GVar.LoginUser.UserID + ".dat";
            File.WriteAllText(sPdaFileName, sLog, Encoding.Default);   //UTF-8에서는 정상인식 안됨... 'Default'로 해줘야 함.
        }

        /// <summary>
        /// 마감일 체크 검사
        /// </summary>
        /// <returns></returns>
        private bool Valide_ExistLockedMonth(DbSqlCe dbCE, string tableName, string dateField)
        {
            bool re = false;

            StringBuilder sbQuery = new StringBuilder();
            // MAX over no matching rows still returns one row holding NULL. The DBNull test is
            // therefore what yields false when no date lies before the closing date.
            sbQuery.AppendLine(" SELECT MAX(" + dateField + ") FROM " + tableName);
            // The comparison is strict. A row dated exactly on LastClosingDate does not count as
            // locked.
            sbQuery.AppendLine(" WHERE " + dateField + "< '" + GVar.ConfigDB.LastClosingDate.ToString("yyyy-MM-dd") + "'");
            DataTable dtCcheck = dbCE.GetDataTable(sbQuery.ToString(), true, false);
            if (dtCcheck.Rows.Count > 0 && dtCcheck.Rows[0][0] != DBNull.Value)
            {
                re = true;
            }
            else
            {
                re = false;
            }

            return re;
        }

        /// <summary>
        /// SDF에서 COUNT체크
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        private int GetSQLCount(DbSqlCe dbCE, string tableName, string condition)
        {
            // Both a null dbCE and a query that returns zero rows give -1. A count of 0 is never
            // returned.
            int re = -1;

            if (dbCE == null) return re;

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.AppendLine(" SELECT * FROM " + tableName);
            // condition is inserted as raw SQL, so callers must pass a complete WHERE expression.
            sbQuery.AppendLine(" WHERE " + condition);
            DataTable dtCheck = dbCE.GetDataTable(sbQuery.ToString(), true, false);
            if (dtCheck.Rows.Count > 0)
            {
                re = dtCheck.Rows.Count;
            }

            return re;
        }

        /// <summary>
        /// 테이블 ROW 체크
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="condition">WHERE 조건</param>
        /// <returns></returns>
        private int GetSQLCount_MYSQL(string tableName, string condition)
        {
            int re = -1;

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.AppendLine(" SELECT * FROM " + tableName);
            sbQuery.AppendLine(" WHERE " + condition);
            // Same counting rule as GetSQLCount, run against GVar.Db. Zero rows also returns -1
            // here.
            DataTable dtCheck = GVar.Db.GetDataTable(sbQuery.ToString(), true, false);
            if (dtCheck.Rows.Count > 0)
            {
                re = dtCheck.Rows.Count;
            }

            return re;
        }

        /// <summary>
        /// 가져오기 결과 로그
        /// </summary>
        /// <param name="nCnt"></param>
        /// <param name="iMode"></param>
        /// <returns></returns>
        bool ResultLog(int nCnt, int iMode)
        {
            bool rValue = false;

            // Only -1 stops the import. Every other value, including 0, lets the next step run.
            if (nCnt == -1)
            {
                AddLog("  > 오류발생! 처리중단");
                return rValue;
            }
            else
            {
                if (iMode == 0)
                {
                    AddLog("  > 유효성 검사완료");
                }
                else
                {
                    // In pass 1, nCnt is logged as the number of records handled by that step.
                    AddLog("  > " + nCnt + "건 처리완료");
                }
            }
            AddLog("");

            rValue = true;
            return rValue;
        }
    }
}
