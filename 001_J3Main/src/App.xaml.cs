/*
 * Starts the offline client and lets only one instance run, using a named mutex. It carries saved
 * settings over once after an upgrade and appends every first-chance exception to a timestamped
 * file under the UnHandledException folder. Application_Startup then checks the command line,
 * finds the offline MDB for the given DB code and calls AppInit. AppInit opens that database into
 * GVar.Db, loads options into GVar.ConfigDB, checks the system block and runs the schema patch,
 * then installs the DevExpress localizers. The login window appears only after all of this
 * succeeds, and OnExit closes whatever GVar.Db holds.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Diagnostics;
using MjLib;
using MjWpfControls;
using DevExpress.Utils.Localization;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Printing;
using J3Main.DbObject;
using MjLib.DB;
using J3Main.Properties;
using J3Main.Modules;


namespace J3Main
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Kept in a field so the mutex object stays referenced, and its ownership held, for as long as
    /// the application runs.
    /// </summary>
    private System.Threading.Mutex _mtx;

    /// <summary>
    /// Set when another instance owns the mutex; Application_Startup reads it because Shutdown
    /// alone does not end the startup handler.
    /// </summary>
    private bool _alreadyRunning;

    /// <summary>
    /// Per-thread re-entrancy guard: writing the log can throw again, which would raise
    /// FirstChanceException on the same thread and recurse without this flag.
    /// </summary>
    [ThreadStatic]
    private static bool _writingFirstChanceLog;

    private void Application_Startup_Common(object sender, StartupEventArgs e)
    {
      //=== Mutex 설정 ===
      string appGuid = System.Windows.Application.Current.GetType().Assembly.GetName().Name + AppKinds.CS.ToString() + "_MutaxCheck";
      bool createdNew = true;

      //해당 어플리케이션 이름을 바탕으로 Mutex생성/체크
      //--여기 하나의 Mutex는 해당 어플리케이션에서만 제한적이다.
      _mtx = new System.Threading.Mutex(true, appGuid, out createdNew);
      // createdNew is false when some process already holds a mutex of this name; the user is
      // told, the flag is set and shutdown is requested.
      if (createdNew == false)
      {
        MsgBox.ShowInformation(string.Format("이미 '{0}' 프로그램이 실행중입니다.", MjLib.ApplicationDetails.ProductName), "");
        _alreadyRunning = true;
        this.Shutdown();
        return;
      }

      //=== Upgrade 여부확인 ===
      //환경설정파일(config)이 있는 경로를 찾아서 설치폴더의 (exe파일경로) 설정파일을 불러올 경우 해당 경로로 새로 환경설정 값을 생성하고
      //그렇지 않은경우는 설치폴더의 (exe파일경로) 설정파일을 제대로 불러온다
      if (Settings.Default.UpgradeRequired)
      {
        // Upgrade pulls values saved by a previous version into the current settings; clearing the
        // flag and saving makes later starts skip this block.
        Settings.Default.Upgrade();

        //업그레이드 여부 flag 변경
        Settings.Default.UpgradeRequired = false;
        Settings.Default.Save();
      }

      // First-chance notifications fire for every thrown exception, caught or not, before any
      // catch runs, so this logs far more than crashes.
      AppDomain.CurrentDomain.FirstChanceException += new EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs>((senders, error) =>
      {
        if (_writingFirstChanceLog) return;
        _writingFirstChanceLog = true;
        // Any failure while building or writing the entry is swallowed by the empty catch, and
        // finally always clears the guard.
        try
        {
        StringBuilder strBuild = new StringBuilder();
        strBuild.AppendLine(error.Exception.GetType().FullName);
        strBuild.AppendLine(error.Exception.Message);
        // The recorded stack is the current thread's call stack inside this handler, taken with a
        // new StackTrace rather than from the exception object.
        StackTrace st = new StackTrace();
        strBuild.AppendLine(st.ToString());
        strBuild.AppendLine();

        string dirPath = AppDomain.CurrentDomain.BaseDirectory + "UnHandledException";
        if (!System.IO.Directory.Exists(dirPath))
        {
          System.IO.Directory.CreateDirectory(dirPath);
        }
        // The file name has one-second resolution (yyyyMMdd_HHmmss_ then logFile.txt), so
        // exceptions within the same second append to one file.
        string filePath = dirPath + @"\" + DateTime.Now.ToString("yyyyMMdd_HHmmss_") + "logFile.txt";
        System.IO.File.AppendAllText(filePath, strBuild.ToString());
        }
        catch
        {
        }
        finally
        {
          _writingFirstChanceLog = false;
        }
      });
    }

    protected override void OnExit(ExitEventArgs e)
    {
      base.OnExit(e);
      // GVar.Db is null only when startup ended before OpenMainDb ran, such as a second instance
      // or a missing offline file.
      if (GVar.Db != null) GVar.Db.CloseDB(true);
    }

    public bool AppInit(string _dbIP, string _dbName, string _dbUserID)
    {
      FileDir.CreateDirectoryIfNotExist(AppDomain.CurrentDomain.BaseDirectory + @"DBS");

      DateTime lastRunDt = Settings.Default.LastRunDate;
      // Only the month of the stored last-run date is compared with today's; when it differs the
      // date is saved first, then AppAssistNet.exe, if it sits beside the executable, is started
      // with an /exec argument carrying AskView_Monthly as an integer.
      if (lastRunDt.Month != DateTime.Today.Month)
      {
        Settings.Default.LastRunDate = DateTime.Today;
        Settings.Default.Save();

        if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "AppAssistNet.exe"))
        {
          Process.Start(AppDomain.CurrentDomain.BaseDirectory + "AppAssistNet.exe", "/exec;p=" + (int)AppAssistWorkKind.AskView_Monthly);
        }
      }

      // Order matters: AppInitDb uses the GVar.Db that OpenMainDb creates, and either failure
      // returns before the localizers are installed.
      if (OpenMainDb(_dbIP, _dbName, _dbUserID) == false) return false;
      if (AppInitDb() == false) return false;

      XtraLocalizer<GridControlStringId>.Active = new CustomDXGridLocalizer();
      XtraLocalizer<DockingStringId>.Active = new CustomDockingLocalizer();
      XtraLocalizer<PrintingStringId>.Active = new CustomPrintingLocalizer();

      return true;
    }

    /// <summary>
    /// Jego 메인 DB 연결
    /// </summary>
    /// <returns></returns>
    private bool OpenMainDb(string _dbIP, string _dbName, string _dbUserID)
    {
      // Assigned before opening, so OnExit still calls CloseDB when OpenDB fails.
      GVar.Db = new DbMDB();

      string dbPassWD = Settings.Default.DB_PASSWD;
      // When no password is stored, a fallback ciphertext is used; either way the value is
      // decrypted with GVar.CRYPT_KEY before connecting.
      if (dbPassWD == string.Empty) dbPassWD = "<ENCRYPTED_DEFAULT_DB_PASSWORD>";
      dbPassWD = MjLib.Crypto.DecryptAES128(dbPassWD, GVar.CRYPT_KEY);

      if (GVar.Db.OpenDB(_dbIP, _dbName, _dbUserID, dbPassWD) == false)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Jego DB 연결 처리
    /// </summary>
    /// <returns></returns>
    private bool AppInitDb()
    {
      // Logging is set up before any query in this method runs.
      GVar.Db.InitLogWriter((MjLib.DB.SqlLogWriteType)GVar.LOG_WRITE_TYPE, GVar.LOG_LEVEL_WRITE, GVar.LOG_INCLUDE_ROLL);

      GVar.ConfigDB = new Options(GVar.Db);
      if (GVar.ConfigDB.LoadAllOptions() == false) return false;

      // A blocked system returns false here, before the patch check runs.
      if (AppBlockYn() == true) return false;

      //DB 패치 확인
      AppOffDbPatch dbPatcher = new AppOffDbPatch();
      if (dbPatcher.CheckDBpatch(GVar.Db) == false) return false;

      return true;
    }

    /// <summary>
    /// 차단한 모듈 확인
    /// </summary>
    /// <returns>차단유무</returns>
    private bool AppBlockYn()
    {
      bool rtnBool = false;
      string tmpStr = string.Empty;
      string blockMsg = string.Empty;
      string blockPos = string.Empty;
      string blockDate = string.Empty;
      // The option holds a numeric reason code, defaulting to "0" which means no block; codes 1, 2
      // and 3 are DB update, partial work-voucher deletion and voucher closing.
      tmpStr = GVar.ConfigDB.GetValue("시스템차단사유", "0", false);
      if (int.Parse(tmpStr) != 0)
      {
        //자리비움 끝나서 복귀가능
        blockPos = GVar.ConfigDB.GetValue("시스템차단자리", "", false);
        // Case-insensitive match: the computer that set the block is let in, and for codes 1 to 3
        // it is told the job ended abnormally and GMod.SystemLock(0) is called. Other codes pass
        // silently. Example: stored 'OFFICE-PC', local 'office-pc', code 2 shows the deletion
        // message and returns false.
        if (MyPC.GetMyComputerName().ToString().ToLower() == blockPos.ToLower())
        {
          switch (int.Parse(tmpStr))
          {
            case 1: MessageBox.Show("[DB업데이트] 중 비정상적으로 종료되었습니다.", "천년경영CS"); GMod.SystemLock(0); break;
            case 2: MessageBox.Show("[작업전표 부분삭제] 중 비정상적으로 종료되었습니다.", "천년경영CS"); GMod.SystemLock(0); break;
            case 3: MessageBox.Show("[전표마감] 중 비정상적으로 종료되었습니다.", "천년경영CS"); GMod.SystemLock(0); break;
          }
          return rtnBool;
        }

        // Any other computer sees the blocking PC name and start time and is refused; an unknown
        // non-zero code still blocks, only without the leading description.
        blockDate = GVar.ConfigDB.GetValue("시스템차단시간", "", false);
        switch (int.Parse(tmpStr))
        {
          case 1: blockMsg = "DB업데이트 중입니다.(통상 1~5분정도 소요됩니다.)"; break;
          case 2: blockMsg = "작업전표 부분삭제 중 입니다.(통상 5~30분정도 소요됩니다.)"; break;
          case 3: blockMsg = "전표마감 중 입니다.(통상 1~10분정도 소요됩니다.)"; break;
        }
        blockMsg = blockMsg + "\n잠시 후 접속바랍니다.\n\n처리자 컴퓨터명: " + blockPos + "\n처리    시작일시: " 
          + blockDate + "\n\n※ 처리도중 비정상적인 종료를 한 경우엔 위 [처리자 컴퓨터]로\n로그인 하시면 차단이 해제됩니다.";
        MessageBox.Show(blockMsg, "천년경영CS");

        rtnBool = true;
      }
      return rtnBool;
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
      string dBCode = string.Empty;
      Application_Startup_Common(sender, e);
      if (_alreadyRunning) return;

      string[] startArgs = e.Args;

      // Launch arguments are required; a start without them is treated as abnormal and ends.
      if (startArgs == null || startArgs.Length == 0)
      {
        MessageBox.Show("프로그램이 비정상적으로 실행되었습니다.");
        this.Shutdown();
        return;
      }

      if (startArgs[0].Replace("/", "").Contains("AUKEY54") == false)
      {
        MessageBox.Show("프로그램이 비정상적으로 실행되었습니다.(step-1)");
        this.Shutdown();
        return;
      }

      // Example: '/AUKEY54;12' becomes 'AUKEY54;12', splits into 'AUKEY54' and '12', and selects
      // DBS\dbOffLine_12.mdb.
      string[] InArgs = startArgs[0].Replace("/", "").Split(';');
      dBCode = InArgs[1];

      string fileName = AppDomain.CurrentDomain.BaseDirectory + @"DBS\dbOffLine_" + dBCode + ".mdb";
      if (System.IO.File.Exists(fileName) == false)
      {
        MsgBox.ShowInformation("오프라인 DB가 없습니다. \n동기화 후 실행바랍니다.", "오프라인");
        this.Shutdown();
        return;
      }

      LoginWindow lw;
      AppUpdate updWindow;

      // The MDB path is passed as the server argument, with empty name and user.
      if (AppInit(fileName, string.Empty, string.Empty) == false)
      {
        // After a failed init the update window is shown only when the patcher's static
        // IsAppUpgrading flag is set.
        if (AppOffDbPatch.IsAppUpgrading == true)
        {
          updWindow = new AppUpdate();
          updWindow.ShowUpdateWindow(null, true);
        }
        this.Shutdown();
        return;
      }

      lw = new LoginWindow();
      lw.Show();
    }
  }
}
