/*
 * Starts a database backup, with a flag that lets a run start only once per instance. ExecBackup
 * records the requested type. For the hard backup type or the enum's zero value, it calls
 * HardBackup. HardBackup returns false, so those calls return false before the flag is set. Any
 * other type sets the flag and returns true. Nothing in this class clears the flag, so later
 * ExecBackup calls on the same instance return false at the first check.
 */
using System.Windows;
using System.Windows.Controls;

using System.Runtime.InteropServices;

using MjWpfForms;

namespace J3Main
{
    /// <summary>
    /// 사용자가 지정한 DB를 백업(Backup) 합니다.
    /// </summary>
	public class DBBackup
	{
        private bool m_bGoingBackup = false;
        private RetunBackupType m_DataBackupType = RetunBackupType.HARDBACKUP;

		public DBBackup()
		{
		}

        #region [자식 클래스..]
        [StructLayout(LayoutKind.Sequential)]
        public class SHELLEXECUTEINFO
        {
            /// <summary>
            /// 60 equals fifteen 4-byte fields, which is the size of this sequential layout in a
            /// 32-bit process.
            /// </summary>
            public int cbSize = 60;
            public int fMask;
            public int hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public int hInstApp;
            public int lpIDList;
            public string lpClass;
            public int hkeyClass;
            public int dwHotKey;
            public int hIcon;
            public int hProcess;
        }

        #endregion

        [DllImport("Shell32.dll")] extern static int SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHELLEXECUTEINFO psfi, uint cbFileInfo, SHELLEXECUTEINFO uFlags);
        [DllImport("shell32.dll")] public static extern int ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowcmd);

        /// <summary>
        /// Returns true without reading any of its arguments.
        /// </summary>
        public bool ExecBackUpAuto(string noclosefrm = "", string sDBPath = "", MainWindow _main = null)
        {
            return true;
        }

		public bool ExecBackup(RetunBackupType _BackupType, bool bAuto = false, string noclosefrm = "", string sDBPath = "")
		{
			bool bRet = false;

			// A backup already marked as started makes every further call return false without
			// changing the stored type.
			if (m_bGoingBackup == true) { return bRet; }

			m_DataBackupType = _BackupType;

            if (m_DataBackupType == 0)
			{
				bRet = HardBackup();
				if (bRet == false) { return bRet; }
            }
            else if (m_DataBackupType == RetunBackupType.HARDBACKUP) 
            {
                bRet = HardBackup();
                if (bRet == false) { return bRet; }
            }
			
            m_bGoingBackup = true;
     
            return true;
		}

        private bool HardBackup()
		{
			return false;
		}
	}
}
