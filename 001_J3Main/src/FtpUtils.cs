using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace J3Main
{
    class FtpUtils
    {
        // Delegate 함수 
        public event FTPDownloadTotalSizeHandle ftpDNTotalSizeEvt;
        /// <summary>
        /// Progress events for Upload and Download: the total-size event gets the length divided by
        /// 1024, and this one is raised with a constant 300 roughly every 301 chunks, not with the
        /// real byte count.
        /// </summary>
        public event FTPDownloadReceivedSizeHandle ftpDNRcvSizeEvt;
        /// <summary>
        /// Raised once per Upload or Download that gets past its setup: true after all chunks are
        /// written, false from the catch block.
        /// </summary>
        public event FTPDownloadFinished ftpDNFinishEvt;

        // FTP 기본 정보
        string ftpServerIP;
        string ftpUserID;
        string ftpPassword;
        string ftpPort;
        /// <summary>
        /// Used to decode every listing and response body, so it must match the server's file-name
        /// encoding or names will not compare equal.
        /// </summary>
        Encoding ftpEncoding;
        /// <summary>
        /// Set to true in the constructor and never changed by the code shown, so every request
        /// that copies it uses passive mode.
        /// </summary>
        bool usePassive;

        public FtpUtils(string ip, string id, string pw, string port)
        {
            ftpServerIP = ip;
            ftpUserID = id;
            ftpPassword = pw;
            ftpPort = port;
            this.usePassive = true;
            // A config value of 1 (the default when the key is missing) selects UTF-8, any other
            // integer selects euc-kr, and a non-numeric value makes int.Parse throw from the
            // constructor.
            if (int.Parse(GVar.ConfigDB.GetValue("MJ_FTP서버사용", "1")) == 1)
                ftpEncoding = Encoding.GetEncoding("UTF-8");
            else
                ftpEncoding = Encoding.GetEncoding("euc-kr");
        }

        /// <summary>
        /// Used as a connectivity check: returns true only if the folder listing holds at least one
        /// line. An empty listing sets returnReason to "service", and an exception puts its message
        /// there.
        /// </summary>
        public bool GetRequest(string subFolder, ref string returnReason)
        {
            StringBuilder result = new StringBuilder();
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + subFolder));
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                WebResponse response = ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                reader.Close();
                response.Close();

                // An empty listing fails here even though the server answered, so an empty folder
                // is reported the same as an unavailable service.
                if (result.ToString() == string.Empty)
                {
                    returnReason = "service";
                    return false;
                }

                result.Remove(result.ToString().LastIndexOf('\n'), 1);
                return true;
            }
            catch (Exception ex)
            {
                returnReason = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks only that a ListDirectory request on the path is accepted; the reply is closed
        /// unread. Any empty field fails fast with a fixed message before any network call.
        /// </summary>
        public bool GetRequest_NoService(string sRemot, ref string returnReason)
        {
            //서버 서비스 확인 없이 단지 파일이 있는지에 대한 확인을 한다.
            if (
                (ftpServerIP == "") || (ftpUserID == "") || (ftpPassword == "") || (ftpPort == ""))
            {
                returnReason = "FTP 서버에 연결되지 않았습니다.";
                return false;
            }

            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + sRemot));
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                WebResponse response = ftp.GetResponse();
                response.Close();
            }
            catch (Exception ex)
            {
                returnReason = ex.Message;
                //연결 실패
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the path with ListDirectoryDetails and searches the Unix-style lines for a
        /// non-directory entry named like the last path segment. Returns false if the request
        /// throws.
        /// </summary>
        public bool IsFTPFileExsit(string ftpFilePath)
        {
            bool rst = false;
            string fileName = this.GetFileName(ftpFilePath);

            StringBuilder result = new StringBuilder();

            // The request is built outside the try, so a malformed URI throws to the caller
            // instead of returning false.
            FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + ftpFilePath));
            ftp.UseBinary = true;
            ftp.UsePassive = this.usePassive;
            ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

            FtpWebResponse response = null;
            string fileData = string.Empty;

            try
            {
                using (response = ftp.GetResponse() as FtpWebResponse)
                {
                    if (response != null)
                    {
                        var reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                        fileData = reader.ReadToEnd();
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            // Lines are split on Environment.NewLine, so the reply's line endings must match the
            // local platform's for rows to separate.
            string[] rows = fileData.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            string comp;
            foreach (string row in rows)
            {
                string[] datas = row.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // Rows whose permission field starts with 'd' are directories and are skipped.
                if (datas[0][0] != 'd')
                {
                    comp = "";
                    // Fields 0 to 7 are permissions, link count, owner, group, size and three
                    // date/time fields; fields from index 8 on are the name. They are joined
                    // without spaces, so "my file.txt" becomes "myfile.txt".
                    for (int i = 0; i < datas.Length; i++)
                        if (i > 7)
                            comp += datas[i];
                    // Spaces are stripped from the wanted name as well, so the match ignores
                    // spacing inside names but is case-sensitive.
                    if (comp == fileName.Replace(" ", ""))
                    {
                        rst = true;
                        break;
                    }
                }
            }

            return rst;
        }

        /// <summary>
        /// Returns the last non-empty '/' segment: "a/b/c.txt" gives "c.txt" and "a/b/" gives "b".
        /// </summary>
        private string GetFileName(string ftpFilePath)
        {
            string[] paths = ftpFilePath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            return paths[paths.Length - 1];
        }

        private ICredentials GetCredentials()
        {
            return new NetworkCredential(ftpUserID, ftpPassword);
        }

        /// <summary>
        /// Uploads a local file into folder under its own file name: folder "up" and local
        /// "C:\data\a.bin" target ".../up/a.bin". The file stream and request stream are opened
        /// before the try, so failures there propagate instead of returning false.
        /// </summary>
        public bool Upload(string folder, string filename)
        {
            FileInfo objFile = new FileInfo(filename);
            string url = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + folder + "/" + objFile.Name;
            FtpWebRequest ftp;
            Uri serverUri = new Uri(url);
            ftp = (FtpWebRequest)WebRequest.Create(serverUri);
            ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            ftp.Method = WebRequestMethods.Ftp.UploadFile;
            FileStream objfilestream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            Stream objReqstream = ftp.GetRequestStream();

            try
            {
                byte[] _buf = new byte[1024];
                long fullsize = objfilestream.Length;
                // Total is reported in KB by integer division, so a 5,242,880-byte file reports
                // 5120 and anything under 1024 bytes reports 0.
                long fullSizeByte = fullsize / 1024;

                // 1/1024로 했을경우 프로그래스바가 움직이는데 시간이 너무 오래 걸려서 수정한다.
                if (ftpDNTotalSizeEvt != null)
                    ftpDNTotalSizeEvt(fullSizeByte);

                int readLen = 0;
                int count = 0;
                while (true)
                {
                    readLen = objfilestream.Read(_buf, 0, _buf.Length);
                    if (readLen == 0) // 읽을 것 없으면 빠져 나간다
                        break;

                    objReqstream.Write(_buf, 0, readLen);

                    // count is checked before it is incremented, so the first progress event comes
                    // after the 302nd chunk and then every 301 chunks. A file of 301 chunks or
                    // fewer raises no progress event at all.
                    if (ftpDNRcvSizeEvt != null && count > 300)
                    {
                        ftpDNRcvSizeEvt(300);
                        count = 0;
                    }
                    count++;

                }

                // The request stream must be closed before the upload is complete on the server,
                // which is why the finish event is raised only after this.
                objReqstream.Close();
                objfilestream.Close();

                if (ftpDNFinishEvt != null)
                    ftpDNFinishEvt(true);

            }
            catch (Exception ex)
            {
                // Both streams are closed here too; the request stream close is wrapped separately
                // because it can throw again on a broken transfer.
                GMod.ExceptionCommon(ex);

                objfilestream.Close();
                try { objReqstream.Close(); }
                catch { }

                if (ftpDNFinishEvt != null)
                    ftpDNFinishEvt(false);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes one remote file. KeepAlive is false so the control connection is closed after
        /// this single command. Every error, including a missing file, is ignored and nothing is
        /// returned.
        /// </summary>
        public void DeleteFTP(string fileName)
        {
            try
            {
                string uri;
                uri = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + fileName;

                FtpWebRequest reqFTP;

                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + fileName));
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.DeleteFile;
                string result = string.Empty;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                long size = response.ContentLength;
                Stream datastream = response.GetResponseStream();
                StreamReader sr = new StreamReader(datastream, ftpEncoding);
                result = sr.ReadToEnd();
                sr.Close();
                datastream.Close();
                response.Close();
            }
            catch
            {
            } // 그냥 오류 넘기자. . . 오류난다고 해서 다른 로직과는  연관이 없다
        }

        /// <summary>
        /// Asks for the file's modification time; dt is assigned only on success and keeps its
        /// prior value when false is returned.
        /// </summary>
        public bool GetFilesInfo(string filename, ref DateTime dt)
        {
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + filename));
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftp.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                dt = response.LastModified;
                response.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns raw ListDirectoryDetails lines unparsed. On failure it returns whatever lines
        /// were collected before the exception, possibly an empty list, never null.
        /// </summary>
        public List<string> GetFilesDetailList(string subFolder)
        {
            List<string> filesDetailList = new List<string>();
            string line = null;
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + subFolder));
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                WebResponse response = ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                while ((line = reader.ReadLine()) != null)
                {
                    filesDetailList.Add(line);
                }
                reader.Close();
                response.Close();

                return filesDetailList;
            }
            catch
            {
                return filesDetailList;
            }
        }

        /// <summary>
        /// Returns the plain name listing of a folder. For "a.txt" and "b.txt" the builder holds
        /// "a.txt\nb.txt\n", the last '\n' is removed, and the split gives two names.
        /// </summary>
        public string[] GetFileList(string subFolder, ref Boolean bResult)
        {
            string[] downloadFiles;
            StringBuilder result = new StringBuilder();
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + subFolder));
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                WebResponse response = ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                if (result.ToString() == string.Empty)
                {
                    // An empty listing leaves the builder empty, so the split below still returns
                    // one empty string rather than an empty array.
                    bResult = false;
                }
                else
                {
                    bResult = true;
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                }

                reader.Close();
                response.Close();

                return result.ToString().Split('\n');
            }
            catch
            {
                // On an exception the result is null and bResult is left unchanged, so callers
                // must check for null before trusting bResult.
                downloadFiles = null;
                return downloadFiles;
            }
        }

        /// <summary>
        /// Creates the parent folder of a local file path when the file does not exist yet.
        /// DirectoryInfo.Create also builds missing intermediate folders. It always returns true,
        /// and exceptions are not caught.
        /// </summary>
        public Boolean checkDir(string localFullPathFile)
        {
            FileInfo fInfo = new FileInfo(localFullPathFile);
            if (!fInfo.Exists)
            {
                DirectoryInfo di = new DirectoryInfo(fInfo.DirectoryName);
                if (!di.Exists)
                    di.Create();
            }

            return true;
        }

        /// <summary>
        /// Downloads serverFullPathFile to localFullPathFile, creating the local folder first.
        /// Returns false on any failure, after closing whatever streams were opened and raising the
        /// finish event with false.
        /// </summary>
        public bool Download(string localFullPathFile, string serverFullPathFile)
        {
            FtpWebRequest ftp = null;
            FileStream localFileStream = null;
            Stream remoteStream = null;
            FtpWebResponse response = null;

            try
            {
                // 디렉터리 확인 및 체크
                checkDir(localFullPathFile);

                // 로컬 파일
                localFileStream = new FileStream(localFullPathFile, FileMode.Create);

                // 서버 파일
                string sRemote = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + serverFullPathFile;
                // FileMode.Create above has already truncated or created the local file, so a
                // failed request leaves an empty or partial file behind.
                ftp = (FtpWebRequest)WebRequest.Create(new Uri(sRemote));
                ftp.Method = WebRequestMethods.Ftp.DownloadFile;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                response = (FtpWebResponse)ftp.GetResponse();
                remoteStream = response.GetResponseStream();

                // 파일 사이즈
                long fullSize = response.ContentLength;

                // 1/1024로 했을경우 프로그래스바가 움직이는데 시간이 너무 오래 걸려서 수정한다.
                long fullSizeByte = fullSize / 1024;

                if (ftpDNTotalSizeEvt != null)
                    ftpDNTotalSizeEvt(fullSizeByte);

                int readSize = 1024;
                int readLen;
                byte[] buffer = new byte[readSize];
                // The first chunk is read before the loop so the loop condition can stop on a
                // 0-byte read. Each pass writes the current chunk and reads the next one.
                readLen = remoteStream.Read(buffer, 0, readSize);

                int chkCount = 0;
                while (readLen > 0)
                {
                    localFileStream.Write(buffer, 0, readLen);
                    readLen = remoteStream.Read(buffer, 0, readSize);

                    // Same counting as Upload: the first 300 event comes after roughly 302 chunks
                    // and then every 301, and leftover chunks after the last event are never
                    // reported.
                    if (ftpDNRcvSizeEvt != null && chkCount > 300)
                    {
                        ftpDNRcvSizeEvt(300);
                        chkCount = 0;
                    }
                    chkCount++;

                }
                // 파일 핸들을 닫는다.
                remoteStream.Close();
                localFileStream.Close();
                response.Close();

                // 다운로드 완료 이벤트
                if (ftpDNFinishEvt != null)
                    ftpDNFinishEvt(true);

                return true;
            }
            catch
            {
                // Each stream is checked for null because the exception may come before it was
                // opened.
                if (remoteStream != null)
                    remoteStream.Close();

                if (localFileStream != null)
                    localFileStream.Close();

                if (response != null)
                    response.Close();

                if (ftpDNFinishEvt != null)
                    ftpDNFinishEvt(false);

                // 실패
                return false;
            }

        }

        /// <summary>
        /// Returns the server-reported size in bytes from ContentLength. A 0 result covers both an
        /// empty file and any failure.
        /// </summary>
        public long GetFileSize(string filename)
        {
            FtpWebRequest ftp;
            long fileSize = 0;
            try
            {
                ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + filename));
                ftp.Method = WebRequestMethods.Ftp.GetFileSize;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                System.IO.Stream ftpStream = response.GetResponseStream();
                fileSize = response.ContentLength;
                ftpStream.Close();
                response.Close();
                return fileSize;
            }
            catch
            {
                return fileSize;
            }
        }

        /// <summary>
        /// Renames a remote file to RenameTo; every error is ignored, so the caller cannot tell
        /// whether the rename happened.
        /// </summary>
        public void Rename(string currentFilename, string newFilename)
        {
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + currentFilename));
                ftp.Method = WebRequestMethods.Ftp.Rename;
                ftp.RenameTo = newFilename;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                ftpStream.Close();
                response.Close();
            }
            catch
            {
            } // 오류만 안났으면 된다.
        }

        /// <summary>
        /// Creates one remote directory; returns false on any error, including when the directory
        /// already exists.
        /// </summary>
        public Boolean MakeDir(string dirName)
        {
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + dirName));
                ftp.Method = WebRequestMethods.Ftp.MakeDirectory;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                ftpStream.Close();
                response.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Empties the folder through RemoveFile first, because RemoveDirectory is sent only after
        /// its entries are gone. Returns false if the final remove fails, for example when entries
        /// that DeleteFTP could not remove are still there.
        /// </summary>
        public Boolean RemoveDir(string dirName)
        {
            RemoveFile(dirName);

            // 오류를 제거 하고 . .
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + dirName));
                ftp.Method = WebRequestMethods.Ftp.RemoveDirectory;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                ftpStream.Close();
                response.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists _dirName and calls DeleteFTP on each entry. A listing error stops the loop
        /// silently.
        /// </summary>
        private void RemoveFile(string _dirName)
        {
            string result;
            string removeStr = string.Empty;
            try
            {
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + _dirName));
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                result = reader.ReadToEnd();
                // Only "\r\n" separates entries here, and empty pieces are dropped.
                string[] files = result.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                reader.Close();
                response.Close();

                for (int i = 0; i < files.Length; i++)
                {
                    // Keeps the part after the last '/', so "logs/a.txt" gives "a.txt" and a bare
                    // "a.txt" stays unchanged (LastIndexOf gives -1, start 0).
                    removeStr = ((string)(files[i])).Substring(((string)(files[i])).LastIndexOf('/') + 1, ((string)(files[i])).Length - ((string)(files[i])).LastIndexOf('/') - 1);
                    // The path is joined with a backslash, and DeleteFTP swallows its own errors,
                    // so a failed delete does not stop the loop.
                    DeleteFTP(_dirName + "\\" + removeStr);
                }
            }
            catch
            {
                // 오류 넘기자
            }
        }

        /// <summary>
        /// Lists rootPath and returns true only when one entry equals dirName exactly,
        /// case-sensitively. An empty listing or any error gives false.
        /// </summary>
        public Boolean CheckFtpDir(string rootPath, string dirName)
        {
            try
            {
                string result;
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + rootPath));
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                result = reader.ReadToEnd();
                string[] files = result.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                reader.Close();
                response.Close();
                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i].ToString() == dirName)
                        return true;
                }
                return false;
            }
            catch
            {
                // 오류 넘기자
                return false;
            }
        }

        /// <summary>
        /// Returns the entry names under rootPath split on "\r\n" with empties dropped, so an empty
        /// folder gives an empty array. Any error returns null.
        /// </summary>
        public string[] GetProdLowRank(string rootPath)
        {
            string[] files = null;
            try
            {
                string result;
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ":" + ftpPort + "/" + rootPath));
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                ftp.UseBinary = true;
                ftp.UsePassive = this.usePassive;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream(), ftpEncoding);
                result = reader.ReadToEnd();
                files = result.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                reader.Close();
                response.Close();

                return files;
            }
            catch
            {
                // 오류 넘기자
                return files;
            }
        }
    }
}
