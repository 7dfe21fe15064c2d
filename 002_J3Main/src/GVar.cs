/*
 * Holds process-wide static state: the database object that App opens and closes, the logged-in
 * user set by GMod.LoadLoginUserInfo, and the program version. It also keeps the offline sync and
 * POS settings copied from the command line, plus two sync counters. The nested MyPC class reads
 * machine details once, on first use, and starts a background lookup of the external IP. Its
 * ExternalIPAddress getter also fetches that value itself whenever the field is still empty.
 */
using System.ComponentModel;

namespace J3Main {
    /// <summary>
    /// - 글로벌 변수 모음
    /// </summary>
    static class GVar {
        /// <summary>
        /// Key that App.OpenMainDb passes to MjLib.Crypto.DecryptAES128 to recover the database
        /// password.
        /// </summary>
        public static readonly string CRYPT_KEY = "<CRYPT_KEY>";

        /// <summary>
        /// Runs on first access to any GVar member, so AppVer is set before anything reads it.
        /// </summary>
        static GVar() {
            AppVer = MjLib.ApplicationDetails.ProductVersion;
        }

        /// <summary>
        /// DB 개체
        /// </summary>
        public static MjLib.DB.Database Db { get; set; }

        /// <summary>
        /// 로그인한 사용자 정보
        /// </summary>
        public static DbObject.LoginUserInfo LoginUser { get; set; }

        /// <summary>
        /// 프로그램 버젼
        /// </summary>
        public static string AppVer { get; set; }

        /// <summary>
        /// 프로그램 설치된 DB 버젼 정보
        /// </summary>
        public static string DbVer { get; set; }

        /// <summary>
        /// - PC 정보
        /// </summary>
        public static class MyPC {
            /// <summary>
            /// 운영체제
            /// </summary>
            public static MjLib.MyPC.OsKind OS { get; private set; }

            /// <summary>
            /// 64비트 운영체제 인가
            /// </summary>
            public static bool Is64bitOS { get; private set; }

            /// <summary>
            /// MAC 주소
            /// </summary>
            public static string MacAddress { get; private set; }

            /// <summary>
            /// PC 이름
            /// </summary>
            public static string MyComputerName { get; private set; }

            /// <summary>
            /// 로컬 IP 주소
            /// </summary>
            public static string LocalIPAddress { get; private set; }

            static string m_externalIPAddress = string.Empty;
            /// <summary>
            /// 외부 IP 주소
            /// </summary>
            public static string ExternalIPAddress {
                get {
                    // An empty field means no address is known yet. The getter then does its own
                    // lookup, falls back to the loopback address on an empty result and caches it,
                    // so no later lookup follows.
                    if (m_externalIPAddress == string.Empty) {
                        m_externalIPAddress = MjLib.MyPC.GetExternalIPAddress();
                        if (m_externalIPAddress == string.Empty) {
                            m_externalIPAddress = "127.0.0.1";
                        }
                    }
                    return m_externalIPAddress;
                }
                private set {
                    m_externalIPAddress = value;
                }
            }

            // PC 정보 초기화
            static MyPC() {
                // Runs on first use of any MyPC member; these five lookups happen synchronously on
                // that thread.
                OS = MjLib.MyPC.GetOS();
                Is64bitOS = MjLib.MyPC.Is64BitOperatingSystem();
                MacAddress = MjLib.MyPC.GetMacAddress();
                MyComputerName = MjLib.MyPC.GetMyComputerName();
                LocalIPAddress = MjLib.MyPC.GetLocalIPAddress();

                // 별도 백그라운드에서 처리
                BackgroundWorker bw = new BackgroundWorker();
                // The worker writes through the private setter; an empty result leaves the field
                // empty, so the getter tries again on its next read.
                bw.DoWork += (object o, DoWorkEventArgs args) => {
                    ExternalIPAddress = MjLib.MyPC.GetExternalIPAddress();
                };
                bw.RunWorkerAsync();
            }
        }

        // 오프라인 동기화 셋팅 정보
        public static class OffLineSyncSetInfo {
            static OffLineSyncSetInfo() { }

            /// <summary>
            /// App.Application_Startup fills these from fields 4 to 22 of the first argument, in
            /// declaration order: AllDataYn is field 4 and POS_LeftMargin field 22. Fields it never
            /// reaches keep false or null.
            /// </summary>
            public static bool AllDataYn { get; set; }
            public static bool CurrntStockEx { get; set; }
            public static string Printer_PosReceipt { get; set; }
            public static string POS_ReceiptPort { get; set; }
            public static string POS_ReceiptRate { get; set; }
            public static string POS_KcpPort { get; set; }
            public static string POS_KcpRate { get; set; }
            public static string POS_BoxPort { get; set; }
            public static string POS_BoxRate { get; set; }
            public static string POS_Van { get; set; }
            public static string POS_TerminalNo { get; set; }
            public static string POS_OutsideLock { get; set; }
            public static string POS_TerminalNoLock { get; set; }
            public static string POS_NoSign { get; set; }
            public static string POS_KcpSelfPrint { get; set; }
            public static string POS_PrintYn { get; set; }
            public static string POS_PrintType { get; set; }
            public static string POS_UpMargin { get; set; }
            public static string POS_LeftMargin { get; set; }
        }

        /// <summary>
        /// 전체 동기화 데이타 수량
        /// </summary>
        public static int SyncCount { get; set; }

        /// <summary>
        /// 금번 동기화 데이타 수량
        /// </summary>
        public static int SyncThisCount { get; set; }
    }
}
