/*
 * Process-wide state and constants shared across J3 are held as static properties. These include
 * the DB connection, the login user, authority, the config stores and version strings;
 * GMod.LoadLoginUserInfo fills LoginUser, Auth, ConfigPC and ConfigEmail. The nested MyPC gathers
 * machine facts once in its static constructor and fetches the external IP on a background worker,
 * so ExternalIPAddress can be null just after first use. CodeName maps numeric codes to display
 * names, and IsBoxUse and IsBowlUse re-read the PC config on every access.
 */
using System.Windows.Media;
using System.Windows;
using J3Main.DbObject;

namespace J3Main {
    /// <summary>
    /// 전역변수 정의 Class
    /// </summary>
    internal static partial class GVar {
        public const int APP_CODE = 53;
        public const AppKinds APP_KIND = AppKinds.CS;
        public static readonly string CRYPT_KEY = "CRYPT_KEY_PLACEHOLDER";
        // SQL 로그 (Database.InitLogWriter : 기록 방식, 보관 일수, SELECT 포함 여부) - 동기화 프로그램과 같은 값
        public const int LOG_WRITE_TYPE = (int)MjLib.DB.SqlLogWriteType.OnlyRecord;
        public const int LOG_LEVEL_WRITE = 3;
        public const bool LOG_INCLUDE_ROLL = true;

        public static class MyPC {
            public static MjLib.MyPC.OsKind OS { get; private set; }
            public static bool Is64bitOS { get; private set; }
            public static string MacAddress { get; private set; }
            public static string MyComputerName { get; private set; }
            public static string LocalIPAddress { get; private set; }
            public static string ExternalIPAddress { get; private set; }

            static MyPC() {
                OS = MjLib.MyPC.GetOS();
                Is64bitOS = MjLib.MyPC.Is64BitOperatingSystem();
                MacAddress = MjLib.MyPC.GetMacAddress();
                MyComputerName = MjLib.MyPC.GetMyComputerName();
                LocalIPAddress = MjLib.MyPC.GetLocalIPAddress();

                // No completion handler is attached; ExternalIPAddress is simply assigned from the
                // worker thread when the lookup returns.
                System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                bw.DoWork += (o, args) => {
                    ExternalIPAddress = MjLib.MyPC.GetExternalIPAddress();
                };
                bw.RunWorkerAsync();
            }
        }
        public static class AppColor {
            public static readonly Color FORM_DEFAULT_COLOR = Color.FromRgb(204, 226, 244);
            /// <summary>
            /// Sale windows share the default form color.
            /// </summary>
            public static readonly Color FORM_SALE_COLOR = FORM_DEFAULT_COLOR;
            public static readonly Color FORM_BUY_COLOR = Color.FromRgb(250, 230, 198);
            public static readonly Color FORM_BUYSALE_COLOR = Color.FromRgb(216, 237, 216);
        }
        public static class CodeName {
            public enum CodeType {
                TAX_MODE = 0
            }
            /// <summary>
            /// Returns null for a CodeType that has no name table; otherwise it returns a name or
            /// an UNKNOWN marker.
            /// </summary>
            public static string GetName(CodeType _type, int _code) {
                string[] nameArr = null;

                switch (_type) {
                case CodeType.TAX_MODE:
                    nameArr = m_taxModeNames;
                    break;
                }

                if (nameArr == null) {
                    return null;
                }

                return GetNameSafe(nameArr, _code);
            }

            static string GetNameSafe(string[] _arr, int _code) {
                // Codes index the array directly. TAX_MODE 0 and 1 give the two tax-mode names,
                // while 5 gives "(UNKNOWN:5".
                if (_code >= 0 && _code < _arr.Length) {
                    return _arr[_code];
                }
                return string.Format("(UNKNOWN:{0}", _code);
            }

            /// <summary>
            /// The array order defines the codes: 0 is tax-exempt and 1 is taxable.
            /// </summary>
            static string[] m_taxModeNames = { "면세", "과세" };
        }

        // 일반 정보
        public static MjLib.DB.Database Db { get; set; }                    // DB Connection

        public static LicenseInfo License { get; set; } = new LicenseInfo();

        public static LoginUserInfo LoginUser { get; set; }
        public static Options ConfigDB { get; set; }
        public static MjLib.IConfigManager ConfigPC { get; set; }           //PC환경설정
        public static MjLib.IConfigManager ConfigEmail { get; set; }        //이메일 환경 설정

        public static Authority Auth { get; set; }
        public static string AppVer { get; set; } = MjLib.ApplicationDetails.ProductVersion;

        public static string DbVer { get; set; }

        // 박스/볼 사용 여부
        public static bool IsBoxUse {
            // bool.Parse accepts only True or False text, ignoring case and surrounding spaces,
            // and the default "False" applies when the key is absent. ConfigPC must be set, which
            // LoadLoginUserInfo does.
            get { return bool.Parse(ConfigPC.GetValue("박스관리여부", "False")); }
        }
        public static bool IsBowlUse {
            get { return bool.Parse(ConfigPC.GetValue("볼관리여부", "False")); }
        }

        // DB 연결 유형
        public static bool ClientDBYn { get; set; }
        /// <summary>
        /// Read once from the application settings when GVar's static initializers run; later
        /// changes to the setting do not update it.
        /// </summary>
        public static int NetworkSvType { get; set; } = Properties.Settings.Default.DB_NetworkSvType;

    }
}
