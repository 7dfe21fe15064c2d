/*
 * Resolves where the main Access database file lives and wraps the Windows WNetUseConnection call
 * for attaching a share to a drive letter. GetServerDBPath reads two application settings. It
 * prefers the file under the network drive only when both settings are set and that file exists.
 * Otherwise it falls back to the DBS folder under the program's base directory. It reports the
 * choice through its out flag and through GVar.ClientDBYn.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace J3Main.BaseClasses
{
    /// <summary>
    /// Maps the server share through mpr.dll and chooses between the network and local database
    /// file.
    /// </summary>
    /// <summary>WNetUseConnection 의 NETRESOURCE 구조체</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct NetworkResource
    {
        /// <summary>
        /// Field order and types follow the Win32 NETRESOURCE layout, which Sequential layout
        /// passes to the marshaller in declaration order, so the fields must not be reordered.
        /// CharSet.Auto makes the strings match the W or A form of the call.
        /// </summary>
        public uint Scope, Type, DisplayType, Usage;
        public string LocalName, RemoteName, Comment, Provider;
    }

    public class modNetWork
    {
        /// <summary>
        /// 서버 드라이브 연결
        /// </summary>
        [DllImport("mpr.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Auto)]
        public static extern int WNetUseConnection(IntPtr ownerWindowHandle,
                                                         [MarshalAs(UnmanagedType.Struct)]
                                                         ref NetworkResource networkResource,
                                                         string password,
                                                         string userID,
                                                         uint flag,
                                                         StringBuilder accessNameStringBuilder,
                                                         ref int bufferSize,
                                                         out uint result);

        /// <summary>
        /// 서버 드라이브 연결
        /// </summary>
        /// <param name="networkDrive"></param>
        /// <param name="shareFolder"></param>
        /// <param name="userID"></param>
        /// <param name="password"></param>
        public static int ConnectNetworkDrive(string networkDrive,
                                                string shareFolder,
                                                string userID,
                                                string password)
        {
            // Scope, DisplayType, Usage and Comment keep their zero or null defaults; Type 1
            // requests a disk resource.
            NetworkResource resource = new NetworkResource();

            resource.Type = 0x1;
            resource.LocalName = networkDrive;
            resource.RemoteName = shareFolder;
            resource.Provider = null;

            uint flags = 0u;
            // The access-name buffer and its size are passed in, but their contents are never
            // read. The call runs with no owner window and flags 0, and the method returns
            // WNetUseConnection's code: 0 on success, otherwise a Win32 error code.
            int bufferSize = 64;
            StringBuilder accessName = new StringBuilder(bufferSize);
            uint result = 0;
            return WNetUseConnection(IntPtr.Zero, ref resource, password, userID, flags, accessName, ref bufferSize, out result);
        }

        /// <summary>
        /// 서버 DB 경로를 반환
        /// </summary>
        /// <param name="_bClientDBYn">서버 여부</param>
        /// <returns>경로</returns>
        public static string GetServerDBPath(out bool _bClientDBYn)
        {
            string result = "";
            string sNetworkPath_new = "";
            _bClientDBYn = false;

            sNetworkPath_new = J3Main.Properties.Settings.Default.DB_NetworkPath;
            string sNetworkPath = J3Main.Properties.Settings.Default.DB_NetworkDrive;
            // DB_NetworkPath only decides whether the network branch is taken; the path itself is
            // built from DB_NetworkDrive.
            if (sNetworkPath_new != "" && sNetworkPath != "")
            {
                // A drive setting of "Z:" yields Z:\\DBS\dbMain.mdb, because the first literal
                // contributes two backslashes.
                result = sNetworkPath + "\\\\DBS" + "\\dbMain.mdb";
                // A missing network file falls back to the local copy and leaves the flag false,
                // so the flag is true only when the network file exists.
                if (!System.IO.File.Exists(result))
                {
                    result = System.AppDomain.CurrentDomain.BaseDirectory + @"DBS\dbMain.mdb";
                }
                else
                {
                    _bClientDBYn = true;
                }
            }
            else
            {
                result = System.AppDomain.CurrentDomain.BaseDirectory + @"DBS\dbMain.mdb";
            }

            // The shared flag is overwritten on every call, including with false when the local
            // path is chosen.
            GVar.ClientDBYn = _bClientDBYn;

            return result;
        }
    }
}
