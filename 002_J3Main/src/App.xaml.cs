/*
 * Runs one offline synchronization and then exits. It refuses a second instance through a named
 * mutex, then validates and splits the first command-line argument. It opens the MySQL database
 * through AppInit, loads the login user via IsLoginOk and GMod, and copies the sync and POS
 * settings into GVar.OffLineSyncSetInfo. It then calls OffLineSyncStart and shuts down. Every
 * stage reports through AutoSyncSendMsg, so the last message sent shows where a run stopped, and
 * OnExit closes GVar.Db whenever it was created.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using MjLib;


namespace J3Main
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a field so the named single-instance mutex stays referenced for the life of the
        /// process.
        /// </summary>
        private Mutex _mtx = null;
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            OffLieSync off = new OffLieSync();
            string Company = string.Empty;
            string AppMode = string.Empty;
            string LoginId = string.Empty;
            string dbName = string.Empty;
            string dbUser = string.Empty;
            string dbIP = string.Empty;

            off.AutoSyncSendMsg("프로그램 시작", true);

            // Runs before any argument or database work, so a second copy exits while GVar.Db is
            // still null.
            if (!Application_Startup_Common(sender, e))
            {
                off.AutoSyncSendMsg("프로그램 중복 실행으로 종료됨", true);
                this.Shutdown();
                return;
            }

            off.AutoSyncSendMsg("OffLine STEP - 1", true);

            //j3 로그인 시 사용한 정보 가져오기
            string[] str = e.Args;
            if (str == null || str.Length == 0)
            {
                off.AutoSyncSendMsg("비정상적으로 실행으로 종료", true);
                MessageBox.Show("프로그램이 비정상적으로 실행되었습니다.");
                this.Shutdown();
                return;
            }
            
            // Slashes are stripped everywhere before the marker test and again before splitting,
            // so no field below can contain a slash.
            if (!(str[0].Replace("/", "").Contains("AUKEY54")))
            {
                off.AutoSyncSendMsg("비정상적으로 실행으로 종료(step-1)", true);
                MessageBox.Show("프로그램이 비정상적으로 실행되었습니다.(step-1)");
                this.Shutdown();
                return;
            }

            off.AutoSyncSendMsg("OffLine STEP - 2", true);

            //값 파악해서 들어간다
            string[] strArry = str[0].Replace("/", "").Split(';');

            //회사 정보
            Company = strArry[1];
            // After splitting on ';', field 0 carries the marker, 1 the company, 2 the login id
            // and 3 the database host; these reads sit outside the try block, so an argument with
            // fewer than four fields throws out of this handler.
            LoginId = strArry[2];
            dbIP = strArry[3];
            //DB정보 생성
            dbName = string.Format("j3_{0}", Company);
            // Both names come from the company field: a value of abc gives database j3_abc and
            // user abc_off.
            dbUser = string.Format("{0}_off", Company);

            off.AutoSyncSendMsg("OffLine STEP - 3", true);
            
            //DB연결및 정보 가져오기
            if (!((App)Application.Current).AppInit(dbIP, dbName, dbUser))
            {
                // Reached only when the connection fails, since AppInitDb always returns true;
                // OpenMainDb has already assigned GVar.Db, so OnExit still calls CloseDB on it.
                off.AutoSyncSendMsg("DB 접속 실패로 인한 종료(step-1)", true);
                Application.Current.Shutdown();
                return;
            }

            off.AutoSyncSendMsg("OffLine STEP - 4", true);
            
            //로그인 정보 셋팅
            IsLoginOk(LoginId);

            // Startup continues whether or not the login lookup matched; GVar.LoginUser is
            // replaced only on a match.
            off.AutoSyncSendMsg("OffLine STEP - 5", true);

            // Fields 4 to 22 are read in order, each followed by a numbered message. A missing
            // field, or a text Convert.ToBoolean rejects (it takes True or False in any letter
            // case, not 1), throws into the empty catch and leaves the later settings unset. For
            // example, an argument of 10 fields logs step 11 last and leaves POS_KcpRate and
            // everything after it unset.
            try
            {
                GVar.OffLineSyncSetInfo.AllDataYn = Convert.ToBoolean(strArry[4]);            //전체자료동기
                off.AutoSyncSendMsg("OffLine STEP - 6", true);
                GVar.OffLineSyncSetInfo.CurrntStockEx = Convert.ToBoolean(strArry[5]);          //동기 후 현재고 엑셀 저장
                off.AutoSyncSendMsg("OffLine STEP - 7", true);
                GVar.OffLineSyncSetInfo.Printer_PosReceipt = strArry[6];
                off.AutoSyncSendMsg("OffLine STEP - 8", true);
                GVar.OffLineSyncSetInfo.POS_ReceiptPort = strArry[7];
                off.AutoSyncSendMsg("OffLine STEP - 9", true);
                GVar.OffLineSyncSetInfo.POS_ReceiptRate = strArry[8];
                off.AutoSyncSendMsg("OffLine STEP - 10", true);
                GVar.OffLineSyncSetInfo.POS_KcpPort = strArry[9];
                off.AutoSyncSendMsg("OffLine STEP - 11", true);
                GVar.OffLineSyncSetInfo.POS_KcpRate = strArry[10];
                off.AutoSyncSendMsg("OffLine STEP - 12", true);
                GVar.OffLineSyncSetInfo.POS_BoxPort = strArry[11];
                off.AutoSyncSendMsg("OffLine STEP - 13", true);
                GVar.OffLineSyncSetInfo.POS_BoxRate = strArry[12];
                off.AutoSyncSendMsg("OffLine STEP - 14", true);
                GVar.OffLineSyncSetInfo.POS_Van = strArry[13];
                off.AutoSyncSendMsg("OffLine STEP - 15", true);
                GVar.OffLineSyncSetInfo.POS_TerminalNo = strArry[14];
                off.AutoSyncSendMsg("OffLine STEP - 16", true);
                GVar.OffLineSyncSetInfo.POS_OutsideLock = strArry[15];
                off.AutoSyncSendMsg("OffLine STEP - 17", true);
                GVar.OffLineSyncSetInfo.POS_TerminalNoLock = strArry[16];
                off.AutoSyncSendMsg("OffLine STEP - 18", true);
                GVar.OffLineSyncSetInfo.POS_NoSign = strArry[17];
                off.AutoSyncSendMsg("OffLine STEP - 19", true);
                GVar.OffLineSyncSetInfo.POS_KcpSelfPrint = strArry[18];
                off.AutoSyncSendMsg("OffLine STEP - 20", true);
                GVar.OffLineSyncSetInfo.POS_PrintYn = strArry[19];
                off.AutoSyncSendMsg("OffLine STEP - 21", true);
                GVar.OffLineSyncSetInfo.POS_PrintType = strArry[20];
                off.AutoSyncSendMsg("OffLine STEP - 22", true);
                GVar.OffLineSyncSetInfo.POS_UpMargin = strArry[21];
                off.AutoSyncSendMsg("OffLine STEP - 23", true);
                GVar.OffLineSyncSetInfo.POS_LeftMargin = strArry[22];
            }
            catch { }

            off.AutoSyncSendMsg("OffLine STEP - 24", true);

            off.AutoSyncSendMsg("오프라인 동기화 진행", true);
            // Shutdown follows as soon as OffLineSyncStart returns, so the process lasts only as
            // long as that call.
            off.OffLineSyncStart();
            Application.Current.Shutdown();
            return;
        }

        public void ApplicationShutDown()
        {
            // Callable from any thread: Invoke runs Shutdown on the UI thread and blocks the
            // caller until it has run.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    Application.Current.Shutdown();
                }));
        }

        #region IsLoginOk(string _loginID)
        /// <summary>
        /// Finds an employee with hidden=0 and the given login id, escaped with AddSlashes inside
        /// the quoted literal, and hands the first row's code to GMod.LoadLoginUserInfo. Returns
        /// false when the query fails or no row matches, and closes the reader on both paths before
        /// returning.
        /// </summary>
        private bool IsLoginOk(string _loginID)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT e.code FROM employees e");
            query.Append(" WHERE e.hidden=0");
            query.AppendFormat(" AND e.login_id = '{0}'", GVar.Db.AddSlashes(_loginID));
            string SqlStr = query.ToString();

            System.Data.Common.DbDataReader dr;
            if (!GVar.Db.ExecuteReader(SqlStr, out dr, true)) { return false; }

            if (!dr.Read())
            {
                dr.Close();
                return false;
            }

            int userCode = (int)dr["code"];
            dr.Close();

            return GMod.LoadLoginUserInfo(userCode);                  
        }
        #endregion



        #region Application_Startup_Common(object sender, StartupEventArgs e)
        private bool Application_Startup_Common(object sender, StartupEventArgs e)
        {
            // ■ 중복 실행 방지 코드
            string strMutexName = Application.Current.GetType().Assembly.GetName().Name + "_MutaxCheck";
            bool createdNew = true;
            // The name is the assembly name plus a fixed suffix, identical for every copy, so only
            // the first instance gets createdNew true and owns the mutex.
            this._mtx = new System.Threading.Mutex(true, strMutexName, out createdNew);
            if (!createdNew)
            {
                MjLib.MsgBox.ShowInformation(string.Format("이미 '{0}' 프로그램이 실행중입니다.",
                    MjLib.ApplicationDetails.ProductName), "");
                return false;
            }

            return true;
        }
        #endregion

        #region Application_Exit(object sender, ExitEventArgs e)
        /// <summary>
        /// Db is null when startup ended before AppInit, as with a duplicate instance or a missing
        /// argument.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            if (GVar.Db != null)
            {
                GVar.Db.CloseDB(true);
            }
        }
        #endregion








        #region public bool AppInit(string _dbIP, string _dbName, string _dbUserID)
        /// <summary>
        /// - 프로그램 초기화
        /// </summary>
        /// <param name="_dbIP">DB Server IP</param>
        /// <param name="_dbName">Database</param>
        /// <param name="_dbUserID">사용자 ID</param>
        /// <returns>true : 성공, false : 실패</returns>
        public bool AppInit(string _dbIP, string _dbName, string _dbUserID)
        {
            if (!OpenMainDb(_dbIP, _dbName, _dbUserID))
            {
                return false;
            }


            if (!AppInitDb())
            {
                return false;
            }

            return true;
        }
        #endregion

        #region private bool OpenMainDb()
        private bool OpenMainDb(string _dbIP, string _dbName, string _dbUserID)
        {
            // ■ 로그 기록용 DB 객체 생성
            GVar.Db = new MjLib.DB.DbMySQL();


            string _dbUserPwd = "<ENCRYPTED_DB_PASSWORD>";

            // The stored AES-128 ciphertext is decrypted with GVar.CRYPT_KEY just before
            // connecting.
            _dbUserPwd = MjLib.Crypto.DecryptAES128(_dbUserPwd, GVar.CRYPT_KEY);
            // The options allow SQL user variables, use UTF-8 and set the default command timeout
            // to 0, which the MySQL connector treats as no limit.
            if (!GVar.Db.OpenDB(_dbIP, _dbName, _dbUserID, _dbUserPwd, ";allow user variables=true;CharSet=utf8;default command timeout=0;"))
            {
                return false;
            }
            


            return true;
        }
        #endregion

        #region private bool AppInitDb()
        private bool AppInitDb()
        {
            // ■ DB 로그 모드 설정
            MjLib.DB.SqlLogWriteType logType = MjLib.DB.SqlLogWriteType.OnlyRecord;

            int iRealLogDayCount = 3;
            bool bIncludeSelect = true;

            // Must follow OpenMainDb, which creates GVar.Db; passes the OnlyRecord mode, a day
            // count of 3 and the inclusion of SELECT statements.
            GVar.Db.InitLogWriter(logType, iRealLogDayCount, bIncludeSelect);
            
            return true;
        }
        #endregion
    }
}
