/*
 * Performs an online certification check against a remote MySQL registry. CheckOnlineCert
 * connects, reads from dbcertsetup whether certification is active, and obtains a user id,
 * prompting when it is empty. It then finds or inserts the user's dbcertlist row for the app and
 * compares its stored key with the caller's key, returning an eCertStat value as int. NewCertKey
 * supplies keys for new rows or rows holding key 0, EscapeSql prepares user ids for quoted SQL
 * text, and UpdateVer writes the current program and database versions for existing registrations.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;

using MjLib;
using MjLib.DB;
using J3Main;

using J3Main.CommLibForm;
using Jmarket_In;


namespace J3Main.BaseClasses
{
    public static class ModDBKey
    {
        public const int CNT_DBCERT = 20;
        static string DB_HOST = "certdb.example";
        static string DB_USER = "YOUR_DB_USER";
        static string DB_PWD = "YOUR_DB_PASSWORD";
        static string DB_NAME = "webhost";

        /// <summary>
        /// Returns an eCertStat value as int, starting from eErr. _sInsuerid receives the user id
        /// actually used and _iInCertKey the key the caller should keep; both start as the inputs.
        /// _iOutNewKey is the caller's current key and, being passed by value, is only updated
        /// locally for the key comparison.
        /// </summary>
        public static int CheckOnlineCert(int _iAppId, string _sUserId, int _iOutNewKey, out string _sInsuerid, out int _iInCertKey)
        {
            _sInsuerid = _sUserId;
            _iInCertKey = _iOutNewKey;
            int result = (int)eCertStat.eErr;
            string sqlQuery = string.Empty;
            DataTable dtResult = null;
            int iRCertKey = 0;
            bool bNewReg = false;

            Database CertDb = new DbMySQL();
            // A failed connection returns eErr.
            if (CertDb.OpenDB(DB_HOST, DB_NAME, DB_USER, DB_PWD, ";allow user variables=true;") == false)
            {
                CertDb.CloseDB(true);
                return result;
            }


            // Get Certify Status
            //-------------------
            sqlQuery = "SELECT act FROM dbcertsetup";
            dtResult = CertDb.GetDataTable(sqlQuery);
            if (dtResult == null)
                return result;
            if (dtResult.Rows.Count > 0)
            {
                // An act value of 0 in the first dbcertsetup row, or no row at all, ends the check
                // with eErr; a non-numeric act makes int.Parse throw.
                if (int.Parse(dtResult.Rows[0]["act"].ToString()) == 0)
                {
                    return result;
                }
            }
            else
            {
                CertDb.CloseDB(true);
                return result;
            }


            // An empty user id opens the registration dialog; if the dialog is cancelled or yields
            // an empty id, the result is eNoPoint.
            if (_sUserId == "")
            {
                RegOnlineIDWindow _dialog = new RegOnlineIDWindow();
                _dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                bool? ret = _dialog.ShowDialog();

                if (ret == true)
                {
                    _sUserId = _dialog.m_sLogId;
                    _sInsuerid = _dialog.m_sLogId;
                }

                if (_sUserId == "")
                {
                    result = (int)eCertStat.eNoPoint;
                    CertDb.CloseDB(true);
                    return result;
                }
            }


            // Get Cert Key
            //-------------
            sqlQuery = "SELECT * FROM dbcertlist";
            // The id passes through EscapeSql before it is placed inside quotes.
            sqlQuery += " WHERE uid = '" + EscapeSql(_sUserId) + "' and  appid = " + _iAppId;
            dtResult = null;
            dtResult = CertDb.GetDataTable(sqlQuery);

            if (dtResult.Rows.Count > 0)
            {
                // Found Key
                //----------
                DataRow dr = dtResult.Rows[0];
                string _sRecertDate = dr["recertdate"].ToString();
                // This flag is set only when an existing row is found, so the version update at
                // the end runs only for existing registrations.
                bNewReg = true;  // 신규 등록은 아님을 명시

                int _iStat = int.Parse(dr["stat"].ToString());
                switch (_iStat)
                {
                    case (int)ecertSTAT.eCertOKandNoRenewRight:  // 인증문제없이 갱신가능
                        iRCertKey = int.Parse(dr["ikey"].ToString());
                        // A stored key of 0 counts as no key yet: a new key is generated and
                        // saved, and the caller is given it.
                        if (iRCertKey == 0)
                        {
                            iRCertKey = NewCertKey();
                            sqlQuery = "";
                            sqlQuery += "UPDATE dbcertlist";
                            sqlQuery += " SET ikey = " + iRCertKey;
                            sqlQuery += " WHERE uid = '" + EscapeSql(_sUserId) + "'";
                            sqlQuery += " AND appid = " + _iAppId;
                            if (CertDb.ExecuteNonQuery(sqlQuery) > 0)
                            {
                                _iOutNewKey = iRCertKey;
                                _iInCertKey = iRCertKey;
                            }
                            else
                            {
                                MessageBox.Show("온라인 인증도중 오류발생! 인증키를 저장할 수 없습니다.", "확인");
                                CertDb.CloseDB(true);
                                return result;
                            }
                        }
                        break;
                    case (int)ecertSTAT.eCertDenied:  // 미인증인데 갱신불가능
                        result = (int)eCertStat.eNoCertNoRenew;
                        break;
                    case (int)ecertSTAT.eCertOKandRenewRight:  // 인증문제인데 갱신가능
                        result = (int)eCertStat.eNoCertButRenew;
                        break;
                }

                // Both refused states return at once; a stat value not matched above leaves result
                // at eErr and goes on to the key comparison.
                if (result == (int)eCertStat.eNoCertNoRenew || result == (int)eCertStat.eNoCertButRenew)
                {
                    CertDb.CloseDB(true);
                    return result;
                }
            }
            else
            {
                // With no row for this user and app, a row is inserted with a new key, stat 0,
                // today's date and the current program and database versions.
                iRCertKey = NewCertKey();
                sqlQuery = "";
                sqlQuery += "INSERT INTO dbcertlist";
                sqlQuery += " (uid, appid, ikey, stat, bigo, regdate, pver, dbver)";
                sqlQuery += " VALUES";
                sqlQuery += " (";
                sqlQuery += "'" + EscapeSql(_sUserId) + "'";
                sqlQuery += ", " + _iAppId;
                sqlQuery += ", " + iRCertKey;
                sqlQuery += ", 0";
                sqlQuery += ", ''";
                sqlQuery += ", '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
                sqlQuery += ", '" + GVar.AppVer + "'";
                sqlQuery += ", '" + GVar.DbVer + "'";
                sqlQuery += ")";
                if (CertDb.ExecuteNonQuery(sqlQuery) > 0)
                {
                    _iOutNewKey = iRCertKey;
                    _iInCertKey = iRCertKey;
                }
                else
                {
                    MessageBox.Show("온라인 인증도중 오류발생! 사용자정보를 저장할 수 없습니다.", "확인");
                    CertDb.CloseDB(true);
                    return result;
                }
            }

            // Example: a stored key of 1234 with a caller key of 0 means this machine lacks the
            // key, so the value saved in GVar.ConfigDB under "certkey_" plus the eCashBox id is
            // checked. An empty value counts as "0" and gives eNoKeyMatch, while a saved 1234
            // gives eCertok and returns before the version update.
            if (iRCertKey != _iOutNewKey)
            {
                string _sTmp = string.Empty;
                _sTmp = GVar.ConfigDB.GetValue("certkey_" + (int)eAppId.eCashBox, "", false);
                if (_sTmp == "")// DB에 저장된 키가 없을 시 첫번째 PC라고 판단
                    _sTmp = "0";
                if (iRCertKey == int.Parse(_sTmp))
                {
                    _iOutNewKey = iRCertKey;
                    _iInCertKey = iRCertKey;
                    result = (int)eCertStat.eCertok;
                    CertDb.CloseDB(true);
                    return result;
                }
                else
                {
                    result = (int)eCertStat.eNoKeyMatch;
                    CertDb.CloseDB(true);
                    return (int)eCertStat.eNoKeyMatch;
                }
            }

            // Update Prog Version
            //--------------------
            if (bNewReg == true)
                UpdateVer(_iAppId, _sUserId, CertDb);

            result = (int)eCertStat.eCertok;
            CertDb.CloseDB(true);
            return result;
        }

        private static int NewCertKey()
        {
            // Draws four random bytes, reads them as an unsigned 32-bit number and reduces it
            // modulo 9999, so keys range from 0 to 9998; for example, 20000 becomes 2.
            int _iRandKey = 0;
            byte[] buf = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(buf);
            }
            _iRandKey = (int)(BitConverter.ToUInt32(buf, 0) % 9999);
            return _iRandKey;
        }

        private static string EscapeSql(string _value)
        {
            // Doubles backslashes and single quotes so the value can sit inside a quoted MySQL
            // string, e.g. ab'c becomes ab''c; null is returned unchanged.
            if (_value == null)
                return _value;
            return _value.Replace("\\", "\\\\").Replace("'", "''");
        }

        // private static function >
        private static void UpdateVer(int _iAppId, string _sUserId, Database _CertDb)
        {
            // Records the current program and database versions on this user's dbcertlist row for
            // the app.
            string _sqlQuery = string.Empty;
            _sqlQuery = "";
            _sqlQuery += "update dbcertlist set";
            _sqlQuery += " pver = '" + GVar.AppVer + "'";
            _sqlQuery += " , dbver = '" + GVar.DbVer + "'";
            _sqlQuery += " where";
            _sqlQuery += " uid = '" + EscapeSql(_sUserId) + "'";
            _sqlQuery += " and appid = " + _iAppId;
            _CertDb.ExecuteNonQuery(_sqlQuery);
        }

    }
}
