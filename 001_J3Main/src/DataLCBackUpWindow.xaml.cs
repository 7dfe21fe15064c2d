/*
 * Lets the user pick database files from a folder and either zip them into a backup folder on
 * disk, or use FtpUtils to upload that zip to a per-login server folder or download a chosen
 * server zip. Window_Loaded fills a list of check boxes through DBInformaion and AddLog, and
 * btnStart_Click sends the disk case through FileCompression, which copies the checked files to a
 * temp folder and zips them with CreateSample and CompressFolder. StartFtp connects and checks the
 * usage limit date, which GetLimitDate reads from a server file name. For backup it then
 * compresses, prunes the oldest server zip and uploads on a BackgroundWorker; for import it picks
 * a server zip and downloads it. FTP progress callbacks drive the progress bar on the UI thread
 * during backup and are passed on through this window's own events during import. The fields
 * fileList, pathTemp, LocalBackUpName and remoteFileName carry state between these steps, so
 * FileCompression must run before the upload copy is made.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using J3Main.Modules;
using MjLib;

#endregion

namespace J3Main
{
    /// <summary>
    ///     DataLCBackUpWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataLCBackUpWindow : Window
    {
        /// <summary>
        /// Signatures of the public events below; during import the FTP size and finish callbacks
        /// are passed on to outside listeners through them.
        /// </summary>
        public delegate void FTPDownloadTotalSizeHandle(long totalSize);

        public delegate void FTPDownloadReceivedSizeHandle(int RcvSize);

        public delegate void FTPDownloadFinished(bool bSuccess);

        /// <summary>
        /// Selects, in StartFtp, worker_DoWork and the FTP callbacks, whether a run uploads a
        /// backup or downloads one; the caller sets processType, which defaults to DATABACKUP as
        /// the first member.
        /// </summary>
        public enum DataProcessType
        {
            DATABACKUP,
            DATAIMPORT
        } ;

        private readonly IConfigManager m_cfgForm;
        private readonly IConfigManager m_cfgGrid;
        private readonly string m_dbPath;
        private readonly string m_backupPath;
        /// <summary>
        /// Full temp-folder paths of the checked files copied by FileCompression; CompressFolder
        /// zips only paths found in this list and uses its count as the progress maximum.
        /// </summary>
        private List<string> fileList = new List<string>();
        /// <summary>
        /// Backup folder plus "\temp\"; FileCompression recreates it empty on each run and deletes
        /// it after zipping.
        /// </summary>
        private string pathTemp = string.Empty;
        /// <summary>
        /// Set by StartFtp from GetRequest; FTPGetFileList, CheckMaxFileCount and GetLimitDate
        /// return early while it is false.
        /// </summary>
        private bool bConnection;

        private string ftpServerIP = "203.0.113.10"; // IP
        private string ftpUserID = "YOUR_FTP_USER"; // 사용자 이름
        private string ftpPassword = "YOUR_FTP_PASSWORD"; // 비밀번호
        private string ftpPort = "21"; //ftp 포트
        /// <summary>
        /// Once the server folder holds this many zip files or more, CheckMaxFileCount deletes the
        /// oldest before the new upload.
        /// </summary>
        private int max_backup_count = 5;

        /// <summary>
        /// ftpPath is "BK/&lt;login&gt;" and ftpFULLPath adds "/UTF8"; both are built in StartFtp
        /// and used to address server files.
        /// </summary>
        private string ftpPath = string.Empty;
        private string ftpFULLPath = string.Empty;
        private string clientID = string.Empty;
        /// <summary>
        /// Local zip path built by FileCompression as the backup folder plus "\DBS", the month and
        /// day as MMdd, the product name and ".zip", so runs on the same day reuse one name.
        /// </summary>
        private string LocalBackUpName = string.Empty;
        /// <summary>
        /// Local target handed to ftp.Download during import; the caller sets it before StartFtp
        /// runs.
        /// </summary>
        public string downLoadPath = string.Empty;

        private string utf8Folder = "UTF8";
        /// <summary>
        /// Server zip chosen by FTPGetFileList; it still carries the "UTF8/" prefix, so the
        /// download path is ftpPath + "/" + this name.
        /// </summary>
        private string ftpGetFileName = string.Empty;
        private FtpUtils ftp;

        /// <summary>
        /// Copy of the local zip that is actually uploaded, renamed with the login ID and an hourly
        /// stamp; it is deleted after a successful upload.
        /// </summary>
        private string remoteFileName = string.Empty;
        /// <summary>
        /// Set from the Upload or Download result in worker_DoWork and again in the finish
        /// callback; public so the caller can read it after the window closes.
        /// </summary>
        public bool backupSuccess;

        private BackgroundWorker worker;
        /// <summary>
        /// Transfer total from the size callback; the finish handler uses it to fill the progress
        /// bar on success.
        /// </summary>
        private int i_totalSize;

        /// <summary>
        /// Switched by the two radio buttons and read by btnStart_Click; a value set by the caller
        /// before showing the window is reflected by InitControls.
        /// </summary>
        public RetunBackupType m_DataBackupType = RetunBackupType.HARDBACKUP;

        public DataProcessType processType;
        public event FTPDownloadTotalSizeHandle ftpDNTotalSizeEvt;
        public event FTPDownloadReceivedSizeHandle ftpDNRcvSizeEvt;
        public event FTPDownloadFinished ftpDNFinishEvt;

        /// <summary>
        ///     생성자
        /// </summary>
        /// <param name="dbPath">데이터베이스 경로</param>
        /// <param name="backupPath">백업경로</param>
        public DataLCBackUpWindow(string dbPath, string backupPath)
        {
            InitializeComponent();

            // The database folder is also shown in txtDBPath, which FileCompression later reads as
            // the source of the copies.
            m_dbPath = txtDBPath.Text = dbPath;
            m_backupPath = backupPath;
        }

        /// <summary>
        ///     화면로딩 완료시
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the database folder is missing or reading it throws, the window closes right
            // after loading.
            if (!InitControls())
                Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void rBtnHardDisk_Click(object sender, RoutedEventArgs e)
        {
            m_DataBackupType = RetunBackupType.HARDBACKUP;
        }

        private void rBtnServer_Click(object sender, RoutedEventArgs e)
        {
            m_DataBackupType = RetunBackupType.SERVERBACKUP;
        }
      
        /// <summary>
        ///     컨트롤 초기화
        /// </summary>
        private bool InitControls()
        {
            if (!DBInformaion())
                return false;

            // Checks the radio button that matches the backup type already set, so the UI agrees
            // with m_DataBackupType.
            if(m_DataBackupType == RetunBackupType.HARDBACKUP)
            {
                rBtnHardDisk.IsChecked = true;
            }
            else if(m_DataBackupType == RetunBackupType.SERVERBACKUP)
            {
                rBtnServer.IsChecked = true;
            }
            return true;
        }

        /// <summary>
        ///     데이터 베이스경로와 폴더내 파일정보리턴
        /// </summary>
        private bool DBInformaion()
        {
            try
            {
                // An empty path or a missing folder makes this return false, which closes the
                // window through Window_Loaded.
                if (m_dbPath.Length > 0 && Directory.Exists(m_dbPath))
                {
                    var dirInfo = new DirectoryInfo(m_dbPath);

                    lstAddonNew.Items.Clear();
                    foreach (FileInfo fi in dirInfo.GetFiles())
                    {
                        // The test is a substring match on the whole file name, so any name
                        // containing "mdb" is listed, not only names ending in ".mdb".
                        if (fi.Name.Contains("mdb"))
                        {
                            AddLog(fi.Name);
                        }
                    }
                }
                else
                {
                    return false;
                }

                txtBackupPath.Text = m_backupPath;
                // Builds the label from the number of listed files, for example 3 files gives "3개
                // 데이터베이스 파일이 있습니다.".
                lblDataCnt.Content = lstAddonNew.Items.Count + "개 데이터베이스 파일이 있습니다.";
                lstAddonNew.SelectedIndex = 0;
                lstAddonNew.ScrollIntoView(lstAddonNew.SelectedItem);
                lstAddonNew.Focus();

            }

            catch
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// 진행정보 리스트에 추가
        /// </summary>
        /// <param name="logText"></param>
        private void AddLog(string logText)
        {
            var chkEmp = new CheckBox();
            chkEmp.Content = logText;
            // Files whose lower-cased name contains "post" start unchecked and are left out of the
            // zip unless ticked; all other files start checked.
            if (!logText.ToLower().Contains("post"))
                chkEmp.IsChecked = true;

            UpdateListboxUtil.AddListboxItem(lstAddonNew, chkEmp);

            // Keeps the item just added in view, which matters when the list grows past the
            // visible rows.
            lstAddonNew.ScrollIntoView(lstAddonNew.Items[lstAddonNew.Items.Count - 1]);
        }

        /// <summary>
        /// 경로선택
        /// </summary>
        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            try
            {
                var dlg = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = "데이터베이스 백업경로설정",
                    ShowNewFolderButton = false
                };
                dlg.ShowDialog();

                path = dlg.SelectedPath;
                txtBackupPath.Text = path;
            }
            catch (Exception ex)
            {
                MsgBox.ShowInformation(ex.Message, "");
            }
        }

        /// <summary>
        /// 백업 /  가져오기
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            
            if(m_DataBackupType == RetunBackupType.HARDBACKUP)
            {
                MessageBoxResult objResult = MsgBox.ShowYesNo(this, txtBackupPath.Text + "로 데이터를 백업하시겠습니까?\n안전한 데이터 보관을 위하여 백업을 권장합니다." , ApplicationDetails.ProductName, false);
                if (objResult == MessageBoxResult.Yes)
                {
                    // The disk backup reports completion only when FileCompression returns true; a
                    // false result leaves the dialog open with no message from here.
                    if (FileCompression())
                    {
                        MessageBoxResult objResult1 = MsgBox.ShowYesNo(this, "백업이 완료되었습니다.\n백업된 폴더를 지금 열어 확인 하시겠습니까?", ApplicationDetails.ProductName, false);
                        if (objResult1 == MessageBoxResult.Yes)
                        {
                            // Passing a folder path to Process.Start opens that folder in the
                            // shell.
                            Process.Start(txtBackupPath.Text);
                        }

                        // Setting DialogResult closes a window that was shown with ShowDialog and
                        // returns true to the caller.
                        DialogResult = true;
                    }
                }
            }
            else
            {
                MessageBoxResult objResult = MsgBox.ShowYesNo(this, "데이터를 압축후 서버로 전송하시겠습니까?", ApplicationDetails.ProductName, false);
                if (objResult == MessageBoxResult.Yes)
                {
                    bool serverAvailable = true;
                    if(!serverAvailable)
                    {
                        var winLoginServer = new LoginWebWindow();
                        winLoginServer.Owner = this;
                        if (!winLoginServer.ShowDialog().GetValueOrDefault())
                            return;
                        StartFtp(winLoginServer.MembInfo.LoginID);
                    }
                    else
                    {
                        MsgBox.ShowInformation(this, "데모유저에게는 지원하지 않는 기능입니다.", ApplicationDetails.ProductName);
                        return;
                    }
                }
            }
            
            this.Focus();
        }

        /// <summary>
        ///     ZIP파일로 압축하여 백업 경로에 저장
        /// </summary>
        private bool FileCompression()
        {
            try
            {
                // With no listed files there is nothing to copy, so the run stops before any
                // folder is touched.
                if (lstAddonNew.Items.Count == 0)
                    return false;

                pathTemp = txtBackupPath.Text + "\\temp\\";
                LocalBackUpName = txtBackupPath.Text + "\\DBS" + DateTime.Now.ToString("MMdd") + ApplicationDetails.ProductName + ".zip";
                if (!Directory.Exists(pathTemp))
                {
                    Directory.CreateDirectory(pathTemp);
                }
                else
                {
                    // Recreating the temp folder empty matters because File.Copy below is called
                    // without overwrite and would throw on a file left there by an earlier run.
                    Directory.Delete(pathTemp, true);
                    Directory.CreateDirectory(pathTemp);
                }

                if (!Directory.Exists(txtBackupPath.Text))
                {
                    Directory.CreateDirectory(txtBackupPath.Text);
                }


                fileList.Clear();
                // Each list item is cast to CheckBox, which holds because AddLog adds only check
                // boxes; only checked ones are copied.
                foreach (CheckBox chkEmp in lstAddonNew.Items)
                {
                    if (chkEmp.IsChecked == true)
                    {
                        // The source is the folder shown in txtDBPath plus the check box text,
                        // which is the bare file name added by AddLog.
                        System.IO.File.Copy(txtDBPath.Text + @"\" + chkEmp.Content, pathTemp + chkEmp.Content);
                        fileList.Add(pathTemp + chkEmp.Content.ToString());
                    }
                }

                if (fileList.Count == 0)
                {
                    return false;
                }

                Cursor = Cursors.Wait;

                // Zips the temp folder into LocalBackUpName; CompressFolder includes only the
                // paths gathered in fileList.
                CreateSample(LocalBackUpName, pathTemp);

                //폴더 삭제
                if (Directory.Exists(pathTemp))
                {
                    Directory.Delete(pathTemp, true);
                }

                Cursor = Cursors.Arrow;
                return true;
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                // Any failure while copying or zipping is passed to GMod.ExceptionCommon and
                // reported as false, after the wait cursor is restored.
                GMod.ExceptionCommon(ex, true, "");
                return false;
            }
        }

        /// <summary>
        ///     전체 확인
        /// </summary>
        private void chkAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox chkEmp in lstAddonNew.Items)
            {
                // Copies the master box state onto every listed item, checking or unchecking all
                // of them at once.
                chkEmp.IsChecked = chkAll.IsChecked;
            }
        }

        /// <summary>
        /// 종료
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     폴더를 Zip파일로 압축
        /// </summary>
        public void CreateSample(string outPathname, string folderName)
        {
            // File.Create replaces an existing zip of the same name, so a second backup on the
            // same day overwrites the first.
            FileStream fsOut = File.Create(outPathname);
            var zipStream = new ZipOutputStream(fsOut);
            // SharpZipLib compression levels run from 0 (store) to 9 (best); 6 is a middle
            // setting.
            zipStream.SetLevel(6);
            // Length of the folder prefix including its trailing separator: "D:\Bak\temp\" is 12
            // characters and already ends with a backslash, so the offset is 12 and
            // "D:\Bak\temp\a.mdb" becomes entry "a.mdb".
            int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);
            CompressFolder(folderName, zipStream, folderOffset);
            // With IsStreamOwner set, closing the zip stream also closes the underlying file
            // stream fsOut.
            zipStream.IsStreamOwner = true;
            zipStream.Close();
        }

        /// <summary>
        /// Writes each listed file under path into the open zip stream, then recurses into
        /// subfolders with the same offset, so entry names stay relative to the top folder.
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            string[] files = Directory.GetFiles(path);
            UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
            UpdateProgressUtil.SetMaximum(m_totalProgressBar, fileList.Count);

            foreach (string filename in files)
            {
                // Directory.GetFiles returns the folder path plus the file name, matching the
                // strings FileCompression stored, so only the checked copies are zipped.
                if (fileList.Contains(filename))
                {
                    var Finfo = new FileInfo(filename);
                    string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                    entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                    var newEntry = new ZipEntry(entryName);
                    newEntry.DateTime = Finfo.LastWriteTime; // Note the zip format stores 2 second granularity

                    // Setting Size before PutNextEntry gives the zip writer the entry length
                    // before its data is streamed.
                    newEntry.Size = Finfo.Length;

                    zipStream.PutNextEntry(newEntry);

                    // Zip the file in buffered chunks
                    // the "using" will close the stream even if an exception occurs
                    var buffer = new byte[4096];
                    using (FileStream streamReader = File.OpenRead(filename))
                    {
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                        
                    }
                    // The entry must be closed before PutNextEntry starts the next one.
                    zipStream.CloseEntry();
                }
                
            }
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {

                CompressFolder(folder, zipStream, folderOffset);
            }
        }

        /// <summary>
        /// Connects with the given login, checks the usage limit, then starts a background upload
        /// or download depending on processType; each call builds a new FtpUtils.
        /// </summary>
        public void StartFtp(string loginID)
		{
            backupSuccess = false;
			ftp = new FtpUtils(ftpServerIP, ftpUserID, ftpPassword, ftpPort);
			ftpPath = "BK/" + loginID;
            ftpFULLPath = "BK/" + loginID + "/" + utf8Folder;
            clientID = loginID;
            
            Cursor = Cursors.Wait;

			string Message = "서버에 접속되어 있지 않습니다!";
			// The per-user UTF8 folder is created before the connection probe on the parent
			// folder.
			ftp.MakeDir(@ftpFULLPath);
            bConnection = ftp.GetRequest(@ftpPath, ref Message);
			if (!bConnection)
			{

                // GetRequest reports "service" through Message when the login is not subscribed to
                // server backup; any other message is shown after the not-connected text.
                if (Message == "service")
                {
                    Message = "죄송합니다. 서버백업 서비스 가입자가 아닙니다.\n전화 1500-0000 으로 문의하세요.";
                }
                else
                {
                    Message = "서버에 접속되어 있지 않습니다! " + Message;
                }
				Cursor = Cursors.Arrow;
				MsgBox.ShowInformation(this, Message, ApplicationDetails.ProductName);
				return;
			}
            // 기한계산
            if (!IsOverLimitDate())
            {
                Cursor = Cursors.Arrow;
                return;
            }

            if (processType == DataProcessType.DATABACKUP)
            {
                Cursor = Cursors.Wait;
                var objWait = new MjWpfForms.WaitDialog(this, "데이터 압축중입니다. 잠시만 기다려주세요...");
                // A failed compression ends the run here, so no earlier zip is sent.
                if (!FileCompression())
                {
                    UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
                    Cursor = Cursors.Arrow;
                    objWait.Close();
                    return;
                }
                objWait.Close();
                // Pruning runs before the upload so the new file does not push the server past
                // max_backup_count.
                if (!CheckMaxFileCount())
                {
                    Cursor = Cursors.Arrow;
                    return;
                }
                // The name is the login ID, "_", an eight-digit yyMMddHH stamp, the product name
                // and ".zip"; CheckMaxFileCount compares that stamp to find the oldest file.
                remoteFileName = txtBackupPath.Text + "\\" + clientID + "_" + DateTime.Now.ToString("yyMMddHH") + ApplicationDetails.ProductName + ".zip";

                if (!System.IO.File.Exists(LocalBackUpName))
                {
                    Cursor = Cursors.Arrow;
                    MsgBox.ShowInformation(this, "[" + LocalBackUpName + "] 파일을 찾을 수 없습니다.", ApplicationDetails.ProductName);
                    return;
                }

                //다른 이름으로 복사
                System.IO.File.Copy(LocalBackUpName, remoteFileName, true);
                

                // Handlers are attached to the FtpUtils instance just created in this call, so
                // repeated runs do not stack handlers on one object.
                ftp.ftpDNTotalSizeEvt += new J3Main.FTPDownloadTotalSizeHandle(ftp_ftpDNTotalSizeEvt);
                ftp.ftpDNRcvSizeEvt += new J3Main.FTPDownloadReceivedSizeHandle(ftp_ftpDNRcvSizeEvt);
                ftp.ftpDNFinishEvt += new J3Main.FTPDownloadFinished(ftp_ftpDNFinishEvt);
 
                // The transfer runs off the UI thread; completion is handled by the finish
                // callback subscribed above, not by a RunWorkerCompleted handler.
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerAsync();
            }
            else if (processType == DataProcessType.DATAIMPORT) //가져오기
            {
                ftpGetFileName = string.Empty;
                // The download starts only when FTPGetFileList found a server zip and set a name.
                if (FTPGetFileList(ref ftpGetFileName))
                {
                    ftp.ftpDNTotalSizeEvt += new J3Main.FTPDownloadTotalSizeHandle(ftp_ftpDNTotalSizeEvt);
                    ftp.ftpDNRcvSizeEvt += new J3Main.FTPDownloadReceivedSizeHandle(ftp_ftpDNRcvSizeEvt);
                    ftp.ftpDNFinishEvt += new J3Main.FTPDownloadFinished(ftp_ftpDNFinishEvt);

                    worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.WorkerSupportsCancellation = true;
                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    worker.RunWorkerAsync();
                }
            }
            // The cursor is restored as soon as the worker starts, while the transfer goes on in
            // the background.
            Cursor = Cursors.Arrow;

		}

		/// <summary>
		/// FTP 통신을 통한 다운로드 완료시 호출되는 이벤트
		/// </summary>
		private void ftp_ftpDNFinishEvt(bool bSuccess)
		{
            // UI work here goes through Dispatcher.Invoke because the callback can arrive on the
            // worker's thread.
            if (processType == DataProcessType.DATABACKUP)
            {
                backupSuccess = bSuccess;
                if (backupSuccess)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        worker.Dispose();
                        // Fills the bar to the total reported by the size callback, so a
                        // successful upload always ends at full.
                        UpdateProgressUtil.SetValue(m_totalProgressBar, i_totalSize);
                        MsgBox.ShowInformation(this, "데이터 전송이 완료되었습니다.", ApplicationDetails.ProductName);
                    }));

                    // Only the renamed upload copy is removed; the dated local zip stays in the
                    // backup folder.
                    if (System.IO.File.Exists(remoteFileName))
                    {
                        System.IO.File.Delete(remoteFileName);
                    }
                    backupSuccess = true;
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Close();
                        
                    }));
                }
                else
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MsgBox.ShowInformation(this, "데이터 전송이 실패하였습니다.", ApplicationDetails.ProductName);
                        UpdateProgressUtil.SetValue(m_totalProgressBar, 0);
                    }));
                }
            }
            else
            {
                // During import the result is only passed on to the caller's finish event; this
                // window shows no message for it.
                backupSuccess = bSuccess;

                if (ftpDNFinishEvt != null)
                    ftpDNFinishEvt(backupSuccess);
            }
		}

        // 업로드 / 다운로드
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
            if (ftp == null)
                return;
            if (processType == DataProcessType.DATABACKUP)
            {
                backupSuccess = ftp.Upload(@ftpFULLPath, remoteFileName);
            }
            else if (processType == DataProcessType.DATAIMPORT)
            {
                // The server path includes the "UTF8/" prefix kept in ftpGetFileName, for example
                // "BK/abc/UTF8/abc_…zip" for login "abc".
                backupSuccess = ftp.Download(@downLoadPath, ftpPath + "/" + ftpGetFileName);
            }
		}

		/// <summary>
		/// FTP 통신으로 다운로드가 진행되고 있는 경우
		/// </summary>
		private void ftp_ftpDNRcvSizeEvt(int RcvSize)
		{
            try
            {
                if (processType == DataProcessType.DATABACKUP)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Each callback adds the chunk size to the bar's current value, so the bar
                        // accumulates progress toward the maximum set by the size callback.
                        UpdateProgressUtil.SetValue(m_totalProgressBar, (int)m_totalProgressBar.Value + RcvSize);
                    }));
                }
                else
                {
                    // During import progress is passed to outside listeners instead of this
                    // window's bar.
                    if (ftpDNRcvSizeEvt != null)
                        ftpDNRcvSizeEvt(RcvSize);
                }
            }
            catch 
            {
            }
		}

		private void ftp_ftpDNTotalSizeEvt(long totalSize)
		{
            try
            {
                if (processType == DataProcessType.DATABACKUP)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // The total is converted to int through its string form because the
                        // progress helpers take int values.
                        UpdateProgressUtil.SetMaximum(m_totalProgressBar,GMod.ConvertToInt(totalSize.ToString()));
                        i_totalSize = GMod.ConvertToInt(totalSize.ToString());
                    }));
                }

                else
                {
                    if (ftpDNTotalSizeEvt != null)
                        ftpDNTotalSizeEvt(totalSize);
                }

            }
            catch
            {
            }
		}

        /// <summary>
        /// DataGrid에 ZIP파일 목록표시
        /// </summary>
        /// <returns>서버에 연결되어 있지 않으면 false</returns>
        private bool FTPGetFileList(ref string ftpGetFileName)
        {
            // Fills a table of server zip files and chooses one for download; it returns false
            // when there is no connection, the listing fails or no zip exists.
            if (!bConnection)
            {
                return false;
            }
            string[] files;
            bool Success = false;

            // The name, date, size and fullpath columns are what DataListWindow receives as
            // m_dtTable when there is a choice to make.
            var dTable = new DataTable();
            dTable.Columns.Add(new DataColumn("name", typeof(string)));
            dTable.Columns.Add(new DataColumn("date", typeof(string)));
            dTable.Columns.Add(new DataColumn("size", typeof(string)));
            dTable.Columns.Add(new DataColumn("fullpath", typeof(string)));
           
            files = ftp.GetFileList(@ftpFULLPath,ref Success);
            if (files == null || Success != true) return false;
            foreach (string item in files)
            {
                // Keeps entries longer than four characters that end in ".zip" in any letter case.
                if (item.Length > 4 && item.Substring(item.Length - 4,4).ToUpper() == ".ZIP" && files.Contains(item))
                {
                    var dR = dTable.NewRow();
                    // Listed names carry the "UTF8/" prefix; only the displayed name drops it,
                    // while fullpath keeps it for the download.
                    dR["name"] = item.Replace(utf8Folder + "/", "");
                    DateTime dFileDateTime = new DateTime();
                    ftp.GetFilesInfo(@"BK/" + clientID + "/" + item, ref dFileDateTime);
                    dR["date"] = dFileDateTime.ToString("yyyy-MM-dd HH시 mm분");

                    long fileSize = ftp.GetFileSize(@"BK/" + clientID + "/" + item);
                    // Formats the value from GetFileSize with thousands separators, for example
                    // 1234567 becomes "1,234,567 Kb".
                    dR["size"] = string.Format("{0:#,##0}",fileSize) + " Kb";
                    dR["fullpath"] = item;
                    dTable.Rows.Add(dR);
                }
            }
            if (dTable.Rows.Count == 0)
            {
                MsgBox.ShowInformation(this, "서버에 보관된 파일이 없습니다.", ApplicationDetails.ProductName);
                return false;
            }
            
            // A single zip is picked without asking; with two or more the user chooses in
            // DataListWindow.
            if (dTable.Rows.Count == 1)
            {
                ftpGetFileName = dTable.Rows[0]["fullpath"].ToString();
            }
            else
            {

                var dlgestData = new DataListWindow();
                dlgestData.m_dtTable = dTable;
                dlgestData.ShowDialog();
                
                ftpGetFileName = dlgestData.selectedfileName;
            }

            return true;
        }

        /// <summary>
        /// 저장된 파일 수가 지정한 수에 이르렀으면 가장 오래된 파일을 삭제
        /// </summary>
        /// <returns>확인에 실패하면 false</returns>
        private bool CheckMaxFileCount()
        {
            if (!bConnection)
            {
                return false;
            }

            string[] files;
            string deleteFileName = string.Empty;
            int nDelCount = 0;
            string FullFileName = string.Empty;
            bool Success = false;

            try
            {

                files = ftp.GetFileList(@ftpFULLPath, ref Success);
                // A failed listing returns true, so the upload goes ahead without pruning.
                if (files == null || Success != true) return true;
	            foreach (string item in files)
	            {
                    if (item.Length > 4 && item.Substring(item.Length - 4,4).ToUpper() == ".ZIP" && files.Contains(item))
                    {
                        FullFileName = "BK/" + clientID + "/" + item;
                        nDelCount++;
                        if (deleteFileName == string.Empty)
                        {
                            deleteFileName = FullFileName;
                        }
                        else
                        {
                            // Strips the path and "<login>_" prefix and keeps the eight-digit
                            // yyMMddHH stamp; fixed-width digit strings compare like times, so
                            // "11223300" sorts before "11223344" and becomes the delete candidate.
                            string iCompare = deleteFileName.Replace("BK/" + clientID + "/" + utf8Folder + "/" + clientID + "_", "").Substring(0, 8);
                            string iTarget = item.Replace(utf8Folder + "/" + clientID + "_", "").Substring(0, 8);
                            if (iCompare.CompareTo(iTarget) > 0)
                            {
                                deleteFileName = FullFileName;
                            }
                        }
                    }   
	                
                }
				
				// With five zips stored the oldest is deleted, leaving four, so the new upload
				// brings the count back to five.
				if (deleteFileName != string.Empty && nDelCount >= max_backup_count)
				{
					ftp.DeleteFTP(deleteFileName);
				}
            }
            catch (Exception ex)
            {
                // A name too short for the eight-character stamp throws in Substring and ends up
                // here, which stops the upload.
                GMod.ExceptionCommon(ex, true, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the service may be used; it warns, without refusing, when the limit is
        /// ten days away or less.
        /// </summary>
        private bool IsOverLimitDate()
        {
            string limitDate = string.Empty;
            limitDate = GetLimitDate();

            // The current time comes from DateTimeUtil.GetNetworkTimeSafe rather than from the
            // local clock.
            DateTime dtNow = DateTimeUtil.GetNetworkTimeSafe();
            if(!IsDate(limitDate) || !IsDate(dtNow.ToString()))
            {
                MsgBox.ShowInformation(this, "사용기한 정보를 알 수 없습니다. 문의전화: 1500-0000", ApplicationDetails.ProductName);
                return false;
            }

            DateTime dtDueDate = DateTime.Parse(limitDate);
            // The due date parses as midnight, so Days stays 0 until a full day has passed: at
            // 23:00 on the due date it is still allowed, and from midnight of the next day it is
            // refused.
            TimeSpan gap = dtNow - dtDueDate;
            if (gap.Days > 0)
            {
                MsgBox.ShowInformation(this, "사용기한이 지났습니다.\n사용기한은 " + dtDueDate.ToString("yyyy년 MM월 dd일") +  "까지 입니다.\n\n문의전화: 1500-0000", ApplicationDetails.ProductName);
                return false;
            }

            // Compares calendar dates only, so the due date itself gives 0 and the ten days before
            // it also trigger the warning.
            int nAfterDay = (dtDueDate.Date - dtNow.Date).Days;
            if(nAfterDay <= 10)
            {
                MsgBox.ShowInformation(this, "사용기한이 얼마남지 않았습니다.\n사용기한은 " + dtDueDate.ToString("yyyy년 MM월 dd일") + "까지(기한 당일 사용가능) 입니다.\n\n문의전화: 1500-0000", ApplicationDetails.ProductName);
            }
            return true;
        }

        private bool IsDate(string date)
        {
            DateTime temp;
            // Parsing follows the current culture, as does DateTime.Parse in IsOverLimitDate.
            if (DateTime.TryParse(date, out temp))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the limit date from a server file name of the form "&lt;login&gt;/date_YYMMDD.txt"
        /// under ftpPath; it returns an empty string when it is not connected, finds no match or
        /// fails.
        /// </summary>
        private string GetLimitDate()
        {
            if (!bConnection)
            {
                return string.Empty;
            }
            string limitDate = string.Empty;
            bool Success = false;

            try
            {
                string[] files = ftp.GetFileList(@ftpPath, ref Success);
                if (files == null || Success != true) return limitDate;
                foreach (string item in files)
                {
                    // After the login ID is removed, the name must start with one separator
                    // followed by "date_", and enough characters must remain for that check.
                    if (item.Replace(clientID, "").Length > 6 && item.Contains(clientID) && item.Replace(clientID, "").Substring(1, 5) == "date_")
                    {
                        // Replacing "<login>/date_" with "20" and dropping ".txt" gives
                        // "20YYMMDD"; the two inserts then give "20YY-MM-DD", which DateTime can
                        // parse.
                        limitDate = item.Replace(@clientID + "/date_", "20").Replace(".txt", "");
                        limitDate = limitDate.Insert(4, @"-").Insert(7, @"-");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
                return string.Empty;
            }

            return limitDate;
            
        }
    }
}
