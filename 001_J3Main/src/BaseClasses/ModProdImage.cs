/*
 * Keeps product images in step between a per-product folder on this machine and an FTP server, and
 * gives WPF bitmaps for them. Every method shares the static fields below. FtpInitialize,
 * ImageSync, IsImageFtpConnect or GetFileSize(true) fill in the server settings. The
 * isFtpConnection overloads build a new FtpUtils client, test it, and point m_sFtpPath at the
 * product's folder, creating the head and product folders when missing. The private helpers
 * (FileDelete, Download_Det, GetEachFileSize) then build their paths from that m_sFtpPath. A
 * public operation must therefore connect before calling them. Upload also checks each image
 * against the licensed space before sending it.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Grid;
using MjLib;

namespace J3Main.BaseClasses
{
    public static class ModProdImage
    {
        /// <summary>
        /// Server settings, overwritten by whichever of FtpInitialize, ImageSync, IsImageFtpConnect
        /// or GetFileSize(true) ran last; the next client built uses them.
        /// </summary>
        private static string m_sFtpServerIP = string.Empty;
        private static string m_sFtpUserID = string.Empty;
        private static string m_sFtpPassword = string.Empty;
        private static string m_sFtpPort = string.Empty;
        /// <summary>
        /// Remote root folder. When set, it ends with "/" so head and product names can be appended
        /// directly; ImageSync and IsImageFtpConnect leave it empty when given no remote.
        /// </summary>
        private static string m_sFtpRemot = string.Empty;
        /// <summary>
        /// Head folder name under the remote root, computed once when the class is first used, so a
        /// license register ID that changes later is not picked up.
        /// </summary>
        private static string m_sFtpHead = GVar.License.RegisterID + "_j3";
        /// <summary>
        /// Product folder of the current operation, e.g. remote "img/", head H, code "100" gives
        /// "img/H/100". isFileExists sets it to a full file path instead, so helpers must run only
        /// after a connect call has reset it.
        /// </summary>
        private static string m_sFtpPath = string.Empty;
        /// <summary>
        /// Remote root plus head folder; GetFileSize lists it and the connect methods create it
        /// when missing.
        /// </summary>
        private static string m_sFtpPath_Head = string.Empty;

        /// <summary>
        /// Result of the most recent connection test; each connect call overwrites it.
        /// </summary>
        private static bool m_bConnection = false;
        /// <summary>
        /// Client replaced by every connect or existence check; the helpers use whichever instance
        /// is current.
        /// </summary>
        private static FtpUtils m_UtilFtp;
        /// <summary>
        /// Local image root; each product's images sit in a subfolder named by its code.
        /// </summary>
        private static string m_sLocalFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\이미지파일";

        public static BitmapImage Image_Fresh_Url(string _sData, string _sCode)
        {
            string sUrlChage = string.Empty;
            string sUrlHead = m_sFtpHead + @"/";
            string sUrl = string.Empty;

            if (_sData == "")
            {
                return null;
            }

            if (_sCode == "")
            {
                return null;
            }

            // Keeps the text after the last '/'; if there is no '/', LastIndexOf gives -1 and the
            // whole string is kept.
            sUrlChage = _sData.Substring(_sData.LastIndexOf('/') + 1, _sData.Length - _sData.LastIndexOf('/') - 1);
            sUrlChage = _sCode + @"/" + sUrlChage;

            // This check rebuilds the FTP client and overwrites m_sFtpPath as a side effect.
            if (isFileExists(sUrlChage) == false)
            {
                return null;
            }

            sUrl = @"http://image.photo-share.example/" + sUrlHead + sUrlChage;

            Uri u = new Uri(sUrl);

            return new BitmapImage(u);
        }

        /// <summary>
        /// 이미지 FTP 업로드
        /// </summary>
        /// <param name="_nRow">(R) 데이터로우</param>
        /// <param name="_bMutilSaveYn">(R) 한줄 순차 저장 여부</param>
        public static bool Upload(DataRow _nRow, bool _bMutilSaveYn)
        {
            // Connects and points m_sFtpPath at this row's code folder. On failure it returns
            // false without showing anything.
            if (isFtpConnection(_nRow) == false)
            {
                return false;
            }

            // Wait dialog stays up through the delete and upload passes and is closed before the
            // quota message.
            var waitDia = new MjWpfForms.WaitDialog(Application.Current.MainWindow, "이미지 업로드 중...");

            string sPath = string.Empty;
            string sDataPath = string.Empty;
            string sUseCapa = string.Empty;

            // The first pass removes each changed slot's previous image before any uploads.
            // int.Parse throws if a change column is not integer text.
            if (int.Parse(_nRow["pic1_change"].ToString()) == 1) { fileDeleteYn(1, _nRow); }
            if (int.Parse(_nRow["pic2_change"].ToString()) == 1) { fileDeleteYn(2, _nRow); }
            if (int.Parse(_nRow["pic3_change"].ToString()) == 1) { fileDeleteYn(3, _nRow); }
            if (int.Parse(_nRow["pic4_change"].ToString()) == 1) { fileDeleteYn(4, _nRow); }
            if (int.Parse(_nRow["pic5_change"].ToString()) == 1) { fileDeleteYn(5, _nRow); }
            if (int.Parse(_nRow["pic6_change"].ToString()) == 1) { fileDeleteYn(6, _nRow); }

            #region - 이미지1 업로드 -

            // The slot value must be an absolute URI (a file URI from the image picker), or the
            // Uri constructor throws. LocalPath turns it into the disk path.
            if (int.Parse(_nRow["pic1_change"].ToString()) == 1 && _nRow["pic1"].ToString() != "")
            {
                Uri u = new Uri(_nRow["pic1"].ToString());

                // A slot whose source file no longer exists is skipped silently and is not listed
                // in the quota message.
                if (System.IO.File.Exists(u.LocalPath) == true)
                {
                    // When the value equals the stored one, the same-named local copy and server
                    // file are deleted first, so the upload below replaces them.
                    if (_nRow["pic1"].ToString() == _nRow["pic1_back"].ToString())
                    {
                        FileDelete(_nRow["pic1_back"].ToString(), _nRow["code"].ToString());
                    }

                    // CheckUploadYn re-sums the whole server folder tree for every slot. Slots
                    // that do not fit are collected as labels for the message.
                    if (CheckUploadYn(u.LocalPath) == true)
                    {
                        // Sends the file into the product folder that isFtpConnection set at the
                        // start.
                        m_UtilFtp.Upload(m_sFtpPath, u.LocalPath.ToString());
                    }
                    else
                    {
                        sUseCapa += @"[이미지1] ";
                    }
                }
            }
            #endregion

            #region - 이미지2 업로드 -

            // Slots 2 to 6 repeat slot 1's steps with their own pic, pic_back and label.
            if (int.Parse(_nRow["pic2_change"].ToString()) == 1 && _nRow["pic2"].ToString() != "")
            {
                Uri u = new Uri(_nRow["pic2"].ToString());

                if (System.IO.File.Exists(u.LocalPath) == true)
                {
                    if (_nRow["pic2"].ToString() == _nRow["pic2_back"].ToString())
                    {
                        FileDelete(_nRow["pic2_back"].ToString(), _nRow["code"].ToString());
                    }

                    if (CheckUploadYn(u.LocalPath) == true)
                    {
                        m_UtilFtp.Upload(m_sFtpPath, u.LocalPath.ToString());
                    }
                    else
                    {
                        sUseCapa += @"[이미지2] ";
                    }
                }
            }
            #endregion

            #region - 이미지3 업로드 -

            if (int.Parse(_nRow["pic3_change"].ToString()) == 1 && _nRow["pic3"].ToString() != "")
            {
                Uri u = new Uri(_nRow["pic3"].ToString());

                if (System.IO.File.Exists(u.LocalPath) == true)
                {
                    if (_nRow["pic3"].ToString() == _nRow["pic3_back"].ToString())
                    {
                        FileDelete(_nRow["pic3_back"].ToString(), _nRow["code"].ToString());
                    }

                    if (CheckUploadYn(u.LocalPath) == true)
                    {
                        m_UtilFtp.Upload(m_sFtpPath, u.LocalPath.ToString());
                    }
                    else
                    {
                        sUseCapa += @"[이미지3] ";
                    }
                }
            }

            #endregion 

            #region - 이미지4 업로드 -

            if (int.Parse(_nRow["pic4_change"].ToString()) == 1 && _nRow["pic4"].ToString() != "")
            {
                Uri u = new Uri(_nRow["pic4"].ToString());

                if (System.IO.File.Exists(u.LocalPath) == true)
                {
                    if (_nRow["pic4"].ToString() == _nRow["pic4_back"].ToString())
                    {
                        FileDelete(_nRow["pic4_back"].ToString(), _nRow["code"].ToString());
                    }

                    if (CheckUploadYn(u.LocalPath) == true)
                    {
                        m_UtilFtp.Upload(m_sFtpPath, u.LocalPath.ToString());
                    }
                    else
                    {
                        sUseCapa += @"[이미지4] ";
                    }
                }
            }
            #endregion

            #region - 이미지5 업로드 -

            if (int.Parse(_nRow["pic5_change"].ToString()) == 1 && _nRow["pic5"].ToString() != "")
            {
                Uri u = new Uri(_nRow["pic5"].ToString());

                if (System.IO.File.Exists(u.LocalPath) == true)
                {
                    if (_nRow["pic5"].ToString() == _nRow["pic5_back"].ToString())
                    {
                        FileDelete(_nRow["pic5_back"].ToString(), _nRow["code"].ToString());
                    }

                    if (CheckUploadYn(u.LocalPath) == true)
                    {
                        m_UtilFtp.Upload(m_sFtpPath, u.LocalPath.ToString());
                    }
                    else
                    {
                        sUseCapa += @"[이미지5] ";
                    }
                }
            }
            #endregion

            #region - 이미지6 업로드 -

            if (int.Parse(_nRow["pic6_change"].ToString()) == 1 && _nRow["pic6"].ToString() != "")
            {
                Uri u = new Uri(_nRow["pic6"].ToString());

                if (System.IO.File.Exists(u.LocalPath) == true)
                {
                    if (_nRow["pic6"].ToString() == _nRow["pic6_back"].ToString())
                    {
                        FileDelete(_nRow["pic6_back"].ToString(), _nRow["code"].ToString());
                    }

                    if (CheckUploadYn(u.LocalPath) == true)
                    {
                        m_UtilFtp.Upload(m_sFtpPath, u.LocalPath.ToString());
                    }
                    else
                    {
                        sUseCapa += @"[이미지6] ";
                    }
                }
            }
            #endregion

            if (waitDia != null)
            {
                waitDia.Close();
                waitDia = null;
            }

            // With row-by-row saving the quota message is suppressed, so any slots that were
            // skipped go unreported to the caller.
            if (_bMutilSaveYn == true)
            {
                return true;
            }

            if (sUseCapa != "")
            {
                string sTrans;

                double dUseSize;
                double dMaxSzie;
                double dValue;
                double dRealCapa;

                // Reuses the client and head path from this call's connection and converts the
                // summed size with GMod.GetFileSizeTrans into the units of MaxImageSize.
                long lSize = GetFileSize(false);
                dUseSize = GMod.GetFileSizeTrans(Double.Parse(lSize.ToString()));
                dMaxSzie = Double.Parse(GVar.License.MaxImageSize.ToString());
                dValue = dMaxSzie - dUseSize;

                // The remaining space shown never goes below zero. For example, max 100 and used
                // 120 shows "0"; used 30 shows "70".
                if (dValue <= 0)
                {
                    sTrans = @"0";
                }
                else
                {
                    dRealCapa = dValue;
                    sTrans = dRealCapa.ToString();
                }

                MessageBox.Show(@"[웹이미지공유] 중 허용 용량을 초과 하였습니다." + "\n\n" + @"다음 이미지는 공유가 되지 않습니다." +
                    "\n - " + sUseCapa +

                   "\n" + "현 시점 허용된 용량은 " + sTrans + "MB 입니다." ,
                    
                    "확인");
            }

            // Returns true even when some slots were skipped for space; only the message reports
            // them.
            return true;
        }

        /// <summary>
        /// Called only with slots 1 to 6, which map to the pic and pic_back column pair of that
        /// slot.
        /// </summary>
        private static void fileDeleteYn(int _iType, DataRow _nRow)
        {
            string sType = string.Empty;
            string sTypeBack = string.Empty;

            switch (_iType)
            {
                case 1: sType = "pic1"; sTypeBack = "pic1_back"; break;
                case 2: sType = "pic2"; sTypeBack = "pic2_back"; break;
                case 3: sType = "pic3"; sTypeBack = "pic3_back"; break;
                case 4: sType = "pic4"; sTypeBack = "pic4_back"; break;
                case 5: sType = "pic5"; sTypeBack = "pic5_back"; break;
                case 6: sType = "pic6"; sTypeBack = "pic6_back"; break;
            }

            // Deletes the old file only if there was one and the slot now holds something else.
            // For example, back "a.jpg" and new "b.jpg" removes a.jpg locally and on the server; a
            // cleared slot also removes it.
            if (_nRow[sTypeBack].ToString() != "" && _nRow[sType].ToString() != _nRow[sTypeBack].ToString())
            {
                FileDelete(_nRow[sTypeBack].ToString(), _nRow["code"].ToString());
            }
        }

        /// <summary>
        /// Size of one file in the current product folder as FtpUtils reports it, or 0 when the
        /// file is absent.
        /// </summary>
        private static double GetEachFileSize(string _data, string _code)
        {
            double result = 0;

            string sFileName = string.Empty;

            long tResult = 0L;

            sFileName = _data.Substring(_data.LastIndexOf('/') + 1, _data.Length - _data.LastIndexOf('/') - 1);
            string sDataPath = m_sLocalFilePath + @"\" + _code + @"\" + sFileName;
            // The backslash form is used for the size, download and delete calls; the slash form
            // is used for the existence check.
            string sFtpPath = m_sFtpPath + @"\" + sFileName;
            string sFTPUrl = m_sFtpPath + "/" + sFileName;

            if (m_UtilFtp.IsFTPFileExsit(sFTPUrl) == true)
            {
                tResult = m_UtilFtp.GetFileSize(sFtpPath);
                result = Double.Parse(tResult.ToString());
            }

            return result;
        }

        /// <summary>
        /// 이미지 다운로드 단건
        /// </summary>
        /// <param name="_data">(R) 이미지 경로</param>
        /// <param name="_code">(R) 상품코드</param>
        public static bool Download(string _data, string _code)
        {
            // Connects, creating the code folder if needed. Returns false when there is no
            // connection or the file is not on the server; otherwise it downloads to the code's
            // local folder and returns true.
            if (isFtpConnection(_code) == false)
            {
                return false;
            }

            string sFileName = _data.Substring(_data.LastIndexOf('/') + 1, _data.Length - _data.LastIndexOf('/') - 1);
            string sDataPath = m_sLocalFilePath + @"\" + _code + @"\" + sFileName;
            string sFtpPath = m_sFtpPath + @"\" + sFileName;

            string sFTPUrl = m_sFtpPath + "/" + sFileName;

            if (m_UtilFtp.IsFTPFileExsit(sFTPUrl) == false)
            {
                return false;
            }

            m_UtilFtp.Download(sDataPath, sFtpPath);

            return true;
        }

        /// <summary>
        /// 이미지 다운로드 배열
        /// </summary>
        /// <param name="_data">(R) 이미지 경로 배열</param>
        /// <param name="_code">(R) 상품코드</param>
        public static bool Download(string[] _data, string _code)
        {
            // One connection serves all names; null or empty entries are skipped and per-file
            // results are not collected.
            if (isFtpConnection(_code) == false)
            {
                return false;
            }

            for (int i = 0; i < _data.Length; i++)
            {
                if (_data[i] != "" && _data[i] != null)
                {
                    Download_Det(_data[i], _code);
                }
            }

            return true;
        }

        /// <summary>
        /// 이미지 파일 다운로드
        /// </summary>
        private static bool Download_Det(string _data, string _code)
        {
            // Relies on m_sFtpPath already naming the product folder, set by isFtpConnection or by
            // ImageSync's loop.
            string sFileName = _data.Substring(_data.LastIndexOf('/') + 1, _data.Length - _data.LastIndexOf('/') - 1);
            string sDataPath = m_sLocalFilePath + @"\" + _code + @"\" + sFileName;
            string sFtpPath = m_sFtpPath + @"\" + sFileName;
            string sFTPUrl = m_sFtpPath + "/" + sFileName;

            if (m_UtilFtp.IsFTPFileExsit(sFTPUrl) == false)
            {
                return false;
            }

            m_UtilFtp.Download(sDataPath, sFtpPath);

            return true;
        }

        /// <summary>
        /// 이미지 파일 및 폴더 완전 삭제(해당 상품)
        /// </summary>
        /// <param name="_code">(R) 상품코드</param>
        public static bool FileAllDelete(string _code)
        {
            // The connect step creates the remote product folder if missing; both the local folder
            // and that remote folder are then removed.
            if (isFtpConnection(_code) == false)
            {
                return false;
            }

            string sPath = m_sLocalFilePath + @"\" + _code;

            if (System.IO.Directory.Exists(sPath))
            {
                FileDir.DeleteDirectory(sPath);
            }

            m_UtilFtp.RemoveDir(m_sFtpPath);

            return true;
        }

        /// <summary>
        /// 파일삭제
        /// </summary>
        private static void FileDelete(string _data, string _code)
        {
            // Removes the local copy and then the server copy, each only when present. m_sFtpPath
            // must already name the product folder.
            string sFileName = _data.Substring(_data.LastIndexOf('/') + 1, _data.Length - _data.LastIndexOf('/') - 1);
            string sDataPath = m_sLocalFilePath + @"\" + _code + @"\" + sFileName;
            string sFtpPath = m_sFtpPath + @"\" + sFileName;
            string sFTPUrl = m_sFtpPath + "/" + sFileName;

            if (System.IO.File.Exists(sDataPath))
            {
                System.IO.FileInfo fio = new System.IO.FileInfo(sDataPath);
                fio.Delete();
            }

            if (m_UtilFtp.IsFTPFileExsit(sFTPUrl) == true)
            {
                m_UtilFtp.DeleteFTP(sFtpPath);
            }
        }

        /// <summary>
        /// 파일서버 정보
        /// </summary>
        private static bool isFtpConnection(DataRow _nRow)
        {
            // sMsg receives the connection error text but is not shown; callers only see false.
            string sMsg = @"서버에 접속되어 있지 않습니다!";

            FtpInitialize();

            m_UtilFtp = new FtpUtils(m_sFtpServerIP, m_sFtpUserID, m_sFtpPassword, m_sFtpPort);
            m_bConnection = m_UtilFtp.GetRequest_NoService(m_sFtpRemot, ref sMsg);

            if (m_bConnection == false)
            {
                return false;
            }

            // The head folder is checked by parent path and name and created when missing, before
            // the product folder inside it.
            m_sFtpPath_Head = m_sFtpRemot + m_sFtpHead;

            if (m_UtilFtp.CheckFtpDir(m_sFtpRemot, m_sFtpHead) == false)
            {
                m_UtilFtp.MakeDir(m_sFtpPath_Head);
            }

            m_sFtpPath = m_sFtpRemot + m_sFtpHead + @"/" + _nRow["code"].ToString();

            // The product folder is checked under the head path by its head-relative name, e.g.
            // "H/100".
            if (m_UtilFtp.CheckFtpDir(m_sFtpPath_Head, m_sFtpHead + @"/" + _nRow["code"].ToString()) == false)
            {
                m_UtilFtp.MakeDir(m_sFtpPath);
            }

            return true;
        }

        /// <summary>
        /// Same steps as the DataRow overload, with the code passed directly.
        /// </summary>
        private static bool isFtpConnection(string _sCode)
        {
            string sMsg = @"서버에 접속되어 있지 않습니다!";

            FtpInitialize();

            m_UtilFtp = new FtpUtils(m_sFtpServerIP, m_sFtpUserID, m_sFtpPassword, m_sFtpPort);
            m_bConnection = m_UtilFtp.GetRequest_NoService(m_sFtpRemot, ref sMsg);

            if (m_bConnection == false)
            {
                return false;
            }

            m_sFtpPath_Head = m_sFtpRemot + m_sFtpHead;

            if (m_UtilFtp.CheckFtpDir(m_sFtpRemot, m_sFtpHead) == false)
            {
                m_UtilFtp.MakeDir(m_sFtpPath_Head);
            }

            m_sFtpPath = m_sFtpRemot + m_sFtpHead + @"/" + _sCode;

            if (m_UtilFtp.CheckFtpDir(m_sFtpPath_Head, m_sFtpHead + @"/" + _sCode) == false)
            {
                m_UtilFtp.MakeDir(m_sFtpPath);
            }

            return true;
        }

        private static void FtpInitialize()
        {
            // Config switch defaulting to "1". A value of 1 uses the licensed image server; any
            // other integer uses the user's own FTP settings, whose stored password is decrypted
            // with Crypto.DecryptAES128. Non-numeric text makes Int32.Parse throw.
            if (Int32.Parse(GVar.ConfigDB.GetValue("MJ_FTP서버사용", @"1", false)) == 1)
            {
                m_sFtpServerIP = GVar.License.ImageFtpServerIP;
                m_sFtpUserID = GVar.License.ImageFtpUserID;
                m_sFtpPassword = GVar.License.ImageFtpPassword;
                m_sFtpPort = GVar.License.ImageFtpPort;
                m_sFtpRemot = GVar.License.ImageFtpRemot + @"/";
            }
            else
            {
                m_sFtpServerIP = GVar.ConfigDB.GetValue("사용자FTP_주소");
                m_sFtpUserID = GVar.ConfigDB.GetValue("사용자FTP_ID");
                m_sFtpPassword = Crypto.DecryptAES128(GVar.ConfigDB.GetValue("사용자FTP_PWD"), GVar.CRYPT_KEY);
                m_sFtpPort = GVar.ConfigDB.GetValue("사용자FTP_포트");
                // "/" is appended even to an empty user remote, giving "/", unlike ImageSync and
                // IsImageFtpConnect, which leave it empty.
                m_sFtpRemot = GVar.ConfigDB.GetValue("사용자FTP_Remote") + "/";
            }
        }

        /// <summary>
        /// Checks existence without a connection test; the path is built from remote, head and the
        /// given code/name.
        /// </summary>
        private static bool isFileExists(string _sUrl)
        {
            bool bResult = false;

            FtpInitialize();

            m_UtilFtp = new FtpUtils(m_sFtpServerIP, m_sFtpUserID, m_sFtpPassword, m_sFtpPort);
            // Sets m_sFtpPath to a file path; later helper calls must reconnect first, as the
            // public methods do.
            m_sFtpPath = m_sFtpRemot + m_sFtpHead + @"/" + _sUrl;

            if (m_UtilFtp.IsFTPFileExsit(m_sFtpPath) == true)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// 이미지 로컬저장
        /// </summary>
        public static void SaveImageFile(DataRow _nRow)
        {
            // Copies each non-empty slot's source file into the local folder for the code; no
            // server access happens here.
            string sCode = _nRow["code"].ToString();

            #region - 이미지1 저장 -

            if (_nRow["pic1"].ToString() != "")
            {
                FileCopy(_nRow["pic1"].ToString(), sCode);
            }
            #endregion

            #region - 이미지2 저장 -

            if (_nRow["pic2"].ToString() != "")
            {
                FileCopy(_nRow["pic2"].ToString(), sCode);
            }
            #endregion

            #region - 이미지3 저장 -

            if (_nRow["pic3"].ToString() != "")
            {
                FileCopy(_nRow["pic3"].ToString(), sCode);
            }

            #endregion

            #region - 이미지4 저장 -

            if (_nRow["pic4"].ToString() != "")
            {
                FileCopy(_nRow["pic4"].ToString(), sCode);
            }
            #endregion

            #region - 이미지5 저장 -

            if (_nRow["pic5"].ToString() != "")
            {
                FileCopy(_nRow["pic5"].ToString(), sCode);
            }
            #endregion

            #region - 이미지6 저장 -

            if (_nRow["pic6"].ToString() != "")
            {
                FileCopy(_nRow["pic6"].ToString(), sCode);
            }
            #endregion
        }

        private static void FileCopy(string _sUri, string _sCode)
        {
            Uri u = new Uri(_sUri);
            string sFileName = _sUri.Substring(_sUri.LastIndexOf(@"/") + 1, _sUri.Length - _sUri.LastIndexOf(@"/") - 1);
            string sDataUri = u.LocalPath.ToString();
            string sCopgPath = m_sLocalFilePath + @"\" + _sCode;

            if (System.IO.File.Exists(sDataUri) == false)
            {
                return;
            }

            FileDir.CreateDirectoryIfNotExist(sCopgPath);

            if (System.IO.File.Exists(sCopgPath + @"\" + sFileName) == true)
            {
                return;
            }

            System.IO.File.Copy(sDataUri, sCopgPath + @"\" + sFileName, true);
        }

        /// <summary>
        /// With CacheOption OnLoad the image is read fully at EndInit, so the source file is not
        /// held open afterwards.
        /// </summary>
        public static BitmapImage BitmapFromUri(Uri source)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = source;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// 업로드 이미지 동기화
        /// </summary>
        public static int ImageSync(bool _bMjFtpYn, string _sJuso = "", string _sId = "", string _sPwd = "", string _sPort = "", string _sRemote = "", bool _bPassive = true)
        {
            // Reads every product except code 1 that has at least one image, connects once, and
            // creates the head folder if missing. It then downloads each listed image that exists
            // on the server and returns how many were downloaded; it returns 0 when there are no
            // rows or no connection.
            string sQry = string.Empty;
            string sCode = string.Empty;
            string sMsg = string.Empty;

            int iResult = 0;
            DataTable dt = null;

            #region - 서버 이미지 리스트 가져오기 -

            sQry = @"select code, pic1, pic2, pic3, pic4, pic5, pic6 from product_m ";

            sQry += @" where ";
            sQry += @" code <> 1 ";
            sQry += @" and (pic1 <> '' or pic2 <> '' or pic3 <> '' or pic4 <> '' or pic5 <> '' or pic6 <> '') ";
            sQry += @" order by code asc ";

            dt = GVar.Db.GetDataTable(sQry, true, false);
            #endregion

            // A null table from the query returns 0 with no message.
            if (dt == null)
            {
                return iResult;
            }

            if (dt.Rows.Count > 0)
            {
                #region - Ftp기본정보 or 자체Ftp정보 -

                // These settings stay in the shared fields after the sync until another call
                // replaces them.
                if (_bMjFtpYn == true)
                {
                    m_sFtpServerIP = GVar.License.ImageFtpServerIP;
                    m_sFtpUserID = GVar.License.ImageFtpUserID;
                    m_sFtpPassword = GVar.License.ImageFtpPassword;
                    m_sFtpPort = GVar.License.ImageFtpPort;
                    m_sFtpRemot = GVar.License.ImageFtpRemot + @"/";
                }
                else
                {
                    m_sFtpServerIP = _sJuso;
                    m_sFtpUserID = _sId;
                    m_sFtpPassword = _sPwd;
                    m_sFtpPort = _sPort;

                    if (_sRemote != "")
                    {
                        m_sFtpRemot = _sRemote + @"/";
                    }
                    else
                    {
                        m_sFtpRemot = "";
                    }
                }
                #endregion

                #region - 연결 구문 -

                m_UtilFtp = new FtpUtils(m_sFtpServerIP, m_sFtpUserID, m_sFtpPassword, m_sFtpPort);
                m_bConnection = m_UtilFtp.GetRequest_NoService(m_sFtpRemot, ref sMsg);

                // Unlike the isFtpConnection overloads, this shows the connection error text.
                if (m_bConnection == false)
                {
                    MessageBox.Show(sMsg, @"확인");
                    return iResult;
                }

                m_sFtpPath_Head = m_sFtpRemot + m_sFtpHead;

                if (m_UtilFtp.CheckFtpDir(m_sFtpRemot, m_sFtpHead) == false)
                {
                    m_UtilFtp.MakeDir(m_sFtpPath_Head);
                }

                #endregion

                #region - ProgressDialog -

                var nProgress = new MjWpfForms.ProgressDialog();

                nProgress.Show(Application.Current.MainWindow, "웹 공유이미지 다운로드 중...", dt.Rows.Count);
                #endregion

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow nRow = dt.Rows[i];

                    #region - 연결 구문 -

                    sCode = nRow["code"].ToString();

                    // Each row repoints m_sFtpPath at its code folder, creating it if needed,
                    // because Download_Det builds its paths from it.
                    m_sFtpPath = m_sFtpRemot + m_sFtpHead + @"/" + sCode;

                    if (m_UtilFtp.CheckFtpDir(m_sFtpPath_Head, m_sFtpHead + @"/" + sCode) == false)
                    {
                        m_UtilFtp.MakeDir(m_sFtpPath);
                    }

                    #endregion

                    #region - 이미지 다운로드 -

                    if (nRow["pic1"].ToString() != "")
                    {
                        // Only files found on the server and downloaded count toward the result.
                        if (Download_Det(nRow["pic1"].ToString(), sCode) == true)
                        {
                            iResult += 1;
                        }
                    }

                    if (nRow["pic2"].ToString() != "")
                    {
                        if (Download_Det(nRow["pic2"].ToString(), sCode) == true)
                        {
                            iResult += 1;
                        }
                    }

                    if (nRow["pic3"].ToString() != "")
                    {
                        if (Download_Det(nRow["pic3"].ToString(), sCode) == true)
                        {
                            iResult += 1;
                        }
                    }

                    if (nRow["pic4"].ToString() != "")
                    {
                        if (Download_Det(nRow["pic4"].ToString(), sCode) == true)
                        {
                            iResult += 1;
                        }
                    }

                    if (nRow["pic5"].ToString() != "")
                    {
                        if (Download_Det(nRow["pic5"].ToString(), sCode) == true)
                        {
                            iResult += 1;
                        }
                    }

                    if (nRow["pic6"].ToString() != "")
                    {
                        if (Download_Det(nRow["pic6"].ToString(), sCode) == true)
                        {
                            iResult += 1;
                        }
                    }
                    #endregion

                    nProgress.Increase();
                }

                nProgress.Close();
            }

            return iResult;
        }

        /// <summary>
        /// 연결유무 확인(FTP)
        /// </summary>
        public static bool IsImageFtpConnect(bool _bMjFtpYn, string _sJuso = "", string _sId = "", string _sPwd = "", string _sPort = "", string _sRemote = "", bool _bPassive = true, bool _bMessageYn = true)
        {
            // Stores the passed settings in the shared fields, tests the connection, and
            // optionally shows the error text. The settings remain in effect for later calls until
            // something else replaces them.
            string sMsg = string.Empty;

            m_sFtpServerIP = _sJuso;
            m_sFtpUserID = _sId;
            m_sFtpPassword = _sPwd;
            m_sFtpPort = _sPort;

            if (_sRemote != "")
            {
                m_sFtpRemot = _sRemote + @"/";
            }
            else
            {
                m_sFtpRemot = "";
            }

            m_UtilFtp = new FtpUtils(m_sFtpServerIP, m_sFtpUserID, m_sFtpPassword, m_sFtpPort);
            m_bConnection = m_UtilFtp.GetRequest_NoService(m_sFtpRemot, ref sMsg);

            if (m_bConnection == false)
            {
                if (_bMessageYn == true)
                {
                    MessageBox.Show(sMsg, @"확인");
                }
            }

            return m_bConnection;
        }


        /// <summary>
        /// 파일 사이즈 계산
        /// </summary>
        public static long GetFileSize(bool bFtpInit = false)
        {
            // With bFtpInit true, it connects to the licensed image server and ensures the head
            // folder exists; with false, it reuses the current client and m_sFtpPath_Head, so a
            // connection must already have set them. Returns 0 when the connection or first
            // listing fails.
            string sMsg = @"서버에 접속되어 있지 않습니다!";
            long lResult = 0;

            if (bFtpInit == true)
            {
                m_sFtpServerIP = GVar.License.ImageFtpServerIP;
                m_sFtpUserID = GVar.License.ImageFtpUserID;
                m_sFtpPassword = GVar.License.ImageFtpPassword;
                m_sFtpPort = GVar.License.ImageFtpPort;
                m_sFtpRemot = GVar.License.ImageFtpRemot + @"/";

                m_UtilFtp = new FtpUtils(m_sFtpServerIP, m_sFtpUserID, m_sFtpPassword, m_sFtpPort);
                m_bConnection = m_UtilFtp.GetRequest_NoService(m_sFtpRemot, ref sMsg);

                if (m_bConnection == false)
                {
                    return 0;
                }

                m_sFtpPath_Head = m_sFtpRemot + m_sFtpHead;

                if (m_UtilFtp.CheckFtpDir(m_sFtpRemot, m_sFtpHead) == false)
                {
                    m_UtilFtp.MakeDir(m_sFtpPath_Head);
                }
            }

            // The entries GetProdLowRank lists under the head folder are each joined to the remote
            // root and listed again. Each file's size is then fetched at head + "/" + file, and
            // the raw sizes are summed.
            string[] sfDir = m_UtilFtp.GetProdLowRank(m_sFtpPath_Head);

            if (sfDir == null)
            {
                return 0;
            }
            
            if (sfDir.Length > 0)
            {
                for (int i = 0; i < sfDir.Length; i++)
                {
                    var sfFiles = m_UtilFtp.GetProdLowRank(m_sFtpRemot + sfDir[i]);

                    if (sfFiles != null && sfFiles.Length > 0)
                    {
                        for (int j = 0; j < sfFiles.Length; j++)
                        {
                            
                            lResult += m_UtilFtp.GetFileSize(m_sFtpPath_Head + @"/" + sfFiles[j]);

                        }
                    }
                }
            }

            return lResult;
        }



        /// <summary>
        /// 업로드 유무 체크
        /// </summary>
        private static bool CheckUploadYn(string _sPath)
        {
            // Compares the file's converted size with the space left. For example, with max 100
            // and 95 used, a 6 file is refused (6 > 5) and a 5 file is accepted. Each call re-sums
            // the whole server tree through GetFileSize(false).
            bool bCheck = true;
            double dCurCapaTrans;
            double dFileCapaTrans;
            double dMaxCapa;
            double dValue;

            dCurCapaTrans = 0;
            dFileCapaTrans = 0;
            dMaxCapa = 0;
            dValue = 0;

            dCurCapaTrans = GMod.GetFileSizeTrans(Double.Parse(GMod.GetFileSize(_sPath).ToString()));
            dFileCapaTrans = GMod.GetFileSizeTrans(GetFileSize(false));
            dMaxCapa = Double.Parse(GVar.License.MaxImageSize.ToString());
            dValue = dMaxCapa - dFileCapaTrans;

            if (dCurCapaTrans > dValue)
            {
                return false;
            }

            return bCheck;
        }
    }
}
