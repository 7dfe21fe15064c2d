/*
 * POS device and printing settings are each kept in a private static field and saved to the
 * options table under 'OFF,' plus the property name. Each setter deletes the existing row and
 * inserts the new value before updating the field, which keeps one row per name. Each getter
 * returns only the field and never reads the table, so a value is seen only after it has been set
 * in this process. Strings pass through EscapeSqlText, ints are concatenated as digits and bools
 * as True or False text, and GVar.Db must be connected before any setter runs.
 */
using System;

namespace J3Main {
    /// <summary>
    /// 전역변수 정의 Class
    /// </summary>
    internal static partial class GVar {
        #region SPPosMaster 패키지의 설정 값

        // SQL 문자열 리터럴에 넣을 값의 작은따옴표 이스케이프
        private static string EscapeSqlText(string _value) {
            // Doubles single quotes so the value fits inside a '...' literal: it's becomes it''s.
            // Null stays null, and concatenating null yields '', so a null setting is stored as
            // empty text.
            return _value == null ? null : _value.Replace("'", "''");
        }

        /// <summary>
        /// Starts as null, since nothing here loads it from the table.
        /// </summary>
        private static string _Printer_PosReceipt;
        public static string Printer_PosReceipt {
            get {
                return _Printer_PosReceipt;
            }
            set {
                // If the insert throws, the row is already deleted and the field keeps its old
                // value, because the assignment comes last.
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,Printer_PosReceipt'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,Printer_PosReceipt', '" + EscapeSqlText(value) + "')");
                _Printer_PosReceipt = value;
            }
        }

        private static string _POS_ReceiptPort;
        public static string POS_ReceiptPort {
            get {
                return _POS_ReceiptPort;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_ReceiptPort'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_ReceiptPort', '" + EscapeSqlText(value) + "')");
                _POS_ReceiptPort = value;
            }
        }

        private static int _POS_ReceiptRate;
        public static int POS_ReceiptRate {
            get {
                return _POS_ReceiptRate;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_ReceiptRate'");
                // The int is concatenated inside quotes, so 5 is stored as the text '5'.
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_ReceiptRate', '" + value + "')");
                _POS_ReceiptRate = value;
            }
        }

        private static string _POS_KcpPort;
        public static string POS_KcpPort {
            get {
                return _POS_KcpPort;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_KcpPort'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_KcpPort', '" + EscapeSqlText(value) + "')");
                _POS_KcpPort = value;
            }
        }

        private static int _POS_KcpRate;
        public static int POS_KcpRate {
            get {
                return _POS_KcpRate;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_KcpRate'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_KcpRate', '" + value + "')");
                _POS_KcpRate = value;
            }
        }

        private static string _POS_BoxPort;
        public static string POS_BoxPort {
            get {
                return _POS_BoxPort;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_BoxPort'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_BoxPort', '" + EscapeSqlText(value) + "')");
                _POS_BoxPort = value;
            }
        }

        private static int _POS_BoxRate;
        public static int POS_BoxRate {
            get {
                return _POS_BoxRate;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_BoxRate'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_BoxRate', '" + value + "')");
                _POS_BoxRate = value;
            }
        }

        private static int _POS_Van;
        public static int POS_Van {
            get {
                return _POS_Van;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_Van'");
                // Unlike the other int settings, the value is inserted without quotes, as a
                // numeric literal.
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_Van', " + value + ")");
                _POS_Van = value;
            }
        }

        private static string _POS_TerminalNo;
        public static string POS_TerminalNo {
            get {
                return _POS_TerminalNo;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_TerminalNo'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_TerminalNo', '" + EscapeSqlText(value) + "')");
                _POS_TerminalNo = value;
            }
        }

        /// <summary>
        /// Bool settings start false until their setter runs.
        /// </summary>
        private static bool _POS_OutsideLock;
        public static bool POS_OutsideLock {
            get {
                return _POS_OutsideLock;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_OutsideLock'");
                // A bool concatenates as "True" or "False", and that text is what the table holds.
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_OutsideLock', '" + value + "')");
                _POS_OutsideLock = value;
            }
        }

        private static bool _POS_TerminalNoLock;
        public static bool POS_TerminalNoLock {
            get {
                return _POS_TerminalNoLock;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_TerminalNoLock'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_TerminalNoLock', '" + value + "')");
                _POS_TerminalNoLock = value;
            }
        }

        private static bool _POS_NoSign;
        public static bool POS_NoSign {
            get {
                return _POS_NoSign;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_NoSign'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_NoSign', '" + value + "')");
                _POS_NoSign = value;
            }
        }

        private static bool _POS_KcpSelfPrint;
        public static bool POS_KcpSelfPrint {
            get {
                return _POS_KcpSelfPrint;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_KcpSelfPrint'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_KcpSelfPrint', '" + value + "')");
                _POS_KcpSelfPrint = value;
            }
        }

        private static bool _POS_PrintYn;
        public static bool POS_PrintYn {
            get {
                return _POS_PrintYn;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_PrintYn'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_PrintYn', '" + value + "')");
                _POS_PrintYn = value;
            }
        }

        private static string _POS_PrintType;
        public static string POS_PrintType {
            get {
                return _POS_PrintType;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_PrintType'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_PrintType', '" + EscapeSqlText(value) + "')");
                _POS_PrintType = value;
            }
        }

        /// <summary>
        /// Margins are kept as strings and escaped like other text; nothing here checks that they
        /// are numeric.
        /// </summary>
        private static string _POS_UpMargin;
        public static string POS_UpMargin {
            get {
                return _POS_UpMargin;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_UpMargin'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_UpMargin', '" + EscapeSqlText(value) + "')");
                _POS_UpMargin = value;
            }
        }

        private static string _POS_LeftMargin;
        public static string POS_LeftMargin {
            get {
                return _POS_LeftMargin;
            }
            set {
                Db.ExecuteNonQuery("DELETE FROM options WHERE optname = 'OFF,POS_LeftMargin'");
                Db.ExecuteNonQuery("INSERT INTO options (optname, optvalue) VALUES('OFF,POS_LeftMargin', '" + EscapeSqlText(value) + "')");
                _POS_LeftMargin = value;
            }
        }

        #endregion
    }
}
