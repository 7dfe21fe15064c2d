/*
 * Holds the licence state of the running installation and fills it from either a positional option
 * string (SetLicenseOptions) or local configuration (SetLicenseOptions_MDB). Both loaders ask the
 * registration web endpoint whether POS is registered, using the PC's MAC address plus drive
 * serial as the key. The string loader also asks the same endpoint about the accounting module.
 * Server answers are cached in application settings, so an empty response falls back to the last
 * known state. IsDemoUser must be set before either loader runs, because it forces several
 * features on and changes the PDA count default.
 */
using System;
using System.Text;

namespace J3Main.DbObject
{
    class LicenseInfo
    {
        /// <summary>
        /// The defaults mark the instance as a demo user, so a loader called before IsDemoUser is
        /// changed treats it as demo.
        /// </summary>
        public LicenseInfo()
        {
            IsDemoUser = true;
            ExpirationDate = new DateTime(1900, 1, 1);
            PdaLicenseNum = 0;
            UserLicenseNum = 0;
        }

        public bool IsDemoUser { get; set; }
        public string RegisterID { get; set; }
        public string RegisterName { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int PdaLicenseNum { get; set; }
        public int UserLicenseNum { get; set; }

        public int MaxDbSize { get; set; }
        public int CurDbSize { get; set; }

        public bool IsBarcodeLicensed { get; set; }
        public bool IsPosLicensed { get; set; }
        public bool IsCidLicensed { get; set; }
        public bool IsOpenMarketLicensed { get; set; }
        public int OnlineBankLicenseNum { get; set; }
        public bool IsSecurityPackLicensed { get; set; }
        public int SmartOrderLicenseNum { get; set; }
        public bool IsAcntLicensed { get; set; }
        public string RegisterDbIp { get; set; }
        public string RegisterDbName { get; set; }
        public int MaxImageSize { get; set; }
        public string ImageFtpServerIP { get; set; }
        public string ImageFtpUserID { get; set; }
        public string ImageFtpPassword { get; set; }
        public string ImageFtpPort { get; set; }
        public string ImageFtpRemot { get; set; }

        public void SetLicenseOptions(string _optionsData)
        {
            // A blank or whitespace-only string shows an error and returns without touching any
            // flag, so values from an earlier load stay in place.
            if (_optionsData.Trim() == string.Empty)
            {
                MjLib.MsgBox.ShowError("추가옵션 설정값이 공란입니다.\n고객센터(0000-0000)에 문의바랍니다.", "");
                return;
            }
            // The string is read by fixed position: index 0 barcode, 2 CID, 5-6 PDA count, 7 open
            // market, 8-9 online bank count, 10 security pack and 15 accounting. A position past
            // the end reads as empty and so as not licensed; e.g. a 12-character string leaves
            // accounting off for a non-demo user.
            IsBarcodeLicensed = (SafeSubstring(_optionsData, 0, 1) == "1")||IsDemoUser;//바코드리더
            // POS ignores the string and comes from the server check in PosRegYn, so every load
            // makes a web request.
            IsPosLicensed = PosRegYn()||IsDemoUser;
            IsCidLicensed = (SafeSubstring(_optionsData, 2, 1) == "1");//전화청구자동현금영수증 
            IsOpenMarketLicensed = (SafeSubstring(_optionsData, 7, 1) == "1");//오픈마켓
            IsSecurityPackLicensed = (SafeSubstring(_optionsData, 10, 1) == "1");
            // A demo user always gets accounting; otherwise position 15 must be 1 and the server
            // must confirm app code "048".
            if (IsDemoUser)
            {
                IsAcntLicensed = true;
            }
            else if(SafeSubstring(_optionsData, 15, 1) == "1")
            {
                // The stored setting is passed as the fallback for when the server gives no usable
                // answer, and it is saved again only when the new result differs.
                IsAcntLicensed = IsMacOptionReg("048", "회계관리", Properties.Settings.Default.IsRegistedAcntMod);

                if (IsAcntLicensed != Properties.Settings.Default.IsRegistedAcntMod)
                {
                    Properties.Settings.Default.IsRegistedAcntMod = IsAcntLicensed;
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                IsAcntLicensed = false;
            }

            // The PDA count is the two characters at 5-6, e.g. "03" gives 3, and a demo user with
            // "00" gets 1. The online bank count has no demo default, so "00" stays 0 even for
            // demo users. A string too short for either slice gives an empty value, which fails
            // parsing and shows an error.
            PdaLicenseNum = GetLicenseNum("PDA라이선스", SafeSubstring(_optionsData, 5, 2), 1);
            OnlineBankLicenseNum = GetLicenseNum("은행연계옵션 라이선스", SafeSubstring(_optionsData, 8, 2));

            // POS implies barcode, so this runs after both flags have their final values.
            if (IsPosLicensed && !IsBarcodeLicensed)
            {
                IsBarcodeLicensed = true;
            }
        }

        /// <summary>
        /// Loader used without an option string: barcode is on only for demo users unless POS turns
        /// it on, and the PDA count comes from local config. The other feature flags keep their
        /// current values.
        /// </summary>
        public void SetLicenseOptions_MDB()
        {
            IsBarcodeLicensed = false || IsDemoUser;
            IsPosLicensed = PosRegYn() || IsDemoUser;

            PdaLicenseNum = PdaLimitNum();

            if (IsPosLicensed && !IsBarcodeLicensed)
            {
                IsBarcodeLicensed = true;
            }
        }

        /// <summary>
        /// Returns true only for ret "2" or, when no known ret arrives, for a cached UsePosMac of
        /// "1". This method never writes "1" to UsePosMac; it only clears it.
        /// </summary>
        public bool PosRegYn()
        {
            bool result = false;
            string strSendData = string.Empty;
            string product_code = "047";
            string postUrl = string.Empty;
            postUrl = "https://ralnetia.co/html/ProgramRegist/loginProcess.php";

            // The machine key is the MAC address followed by the drive serial, built the same way
            // in IsMacOptionReg.
            string MAC = GVar.MyPC.MacAddress + MjLib.MyPC.GetDriveSerialNumber("");
            string user_mac = MAC;

            strSendData = "&parm_user_mac=" + user_mac + "&parm_app_code=" + product_code + "&aaz=1";

            string webResult = string.Empty;

            webResult = Modules.NetUtil.GetWebPostResult(postUrl, strSendData, System.Text.Encoding.UTF8, System.Text.Encoding.UTF8);

            // An empty response falls back to the cached setting, so a failed request keeps a
            // previously granted POS.
            if (webResult == "")
            {
                if (Properties.Settings.Default.UsePosMac == "1")
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }

            // A leading ";" is added when missing, so WebResultParseData gets the same shape
            // either way before "ret" is read.
            if (webResult.Substring(0, 1) != ";")
            {
                webResult = ";" + webResult;
            }

            string ret = string.Empty;

            ret = Modules.NetUtil.WebResultParseData(webResult, "ret");

            // ret -1 returns false and keeps the cache. 0, 1 and 3 also clear UsePosMac so the
            // offline fallback stops granting POS. 2 grants POS without writing the cache.
            switch (ret)
            {
                case "-1":
                    {
                        return result;
                    }
                case "0":
                    {
                        Properties.Settings.Default.UsePosMac = "0";
                        Properties.Settings.Default.Save();
                        return result;
                    }
                case "1":
                    {
                        Properties.Settings.Default.UsePosMac = "0";
                        Properties.Settings.Default.Save();
                        return result;
                    }
                case "2":
                    {
                        return true;
                    }
                case "3":
                    {
                        System.Windows.MessageBox.Show("POS정품 사용기한이 만료되었습니다.\n\n계속 사용을 원하시면 재등록 해 주시기 바랍니다.\n\n등록문의: 0000-0000감사합니다.", "확인");
                        Properties.Settings.Default.UsePosMac = "0";
                        Properties.Settings.Default.Save();
                        return result;
                    }
            }

            // Any other ret value is treated like no answer and uses the cached setting.
            if (Properties.Settings.Default.UsePosMac == "1")
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Same request as PosRegYn for any app code, but without a cache of its own: _prevRegisted
        /// is returned for an empty response or an unknown ret, and the caller stores the result.
        /// _title is used only in the expiry message.
        /// </summary>
        private bool IsMacOptionReg(string app_code, string _title, bool _prevRegisted)
        {
            string strSendData = string.Empty;
            string postUrl = string.Empty;

            postUrl = "https://ralnetia.co/html/ProgramRegist/loginProcess.php";

            string MAC = GVar.MyPC.MacAddress + MjLib.MyPC.GetDriveSerialNumber("");
            string user_mac = MAC;

            strSendData = "&parm_user_mac=" + user_mac + "&parm_app_code=" + app_code;

            string webResult = string.Empty;

            webResult = Modules.NetUtil.GetWebPostResult(postUrl, strSendData, System.Text.Encoding.UTF8, System.Text.Encoding.UTF8);

            if (webResult == "")
            {
                return _prevRegisted;
            }

            if (webResult.Substring(0, 1) != ";")
            {
                webResult = ";" + webResult;
            }

            string ret = string.Empty;

            ret = Modules.NetUtil.WebResultParseData(webResult, "ret");

            // 0, 1 and -1 mean not registered, 2 registered, and 3 expired; 3 shows a message
            // before returning false.
            switch (ret)
            {
                case "0":
                case "1":
                case "-1":
                    {
                        return false;
                    }
                case "2":
                    {
                        return true;
                    }
                case "3":
                    {
                        System.Windows.MessageBox.Show(_title + " 정품 사용기한이 만료되었습니다.\n\n계속 사용을 원하시면 재등록 해 주시기 바랍니다.\n\n등록문의: 0000-0000감사합니다.", "확인");
                        return false;
                    }
            }

            return _prevRegisted;
        }

        // 문자열 일부만 안전하게 잘라내기(원본이 더 짧은 경우 길이 조정하지않고 공백 문자열 반환)
        private string SafeSubstring(string _text, int _startIndex, int _length)
        {
            // E.g. a 10-character text with start 10 and length 1 gives an empty string, which
            // never equals "1", so that flag reads as off.
            if (_text.Length < _startIndex + _length)
            {
                return string.Empty;
            }
            return _text.Substring(_startIndex, _length);
        }

        // 문자열 사용자 수량라이선스 데이터 숫자로 변환
        private int GetLicenseNum(string _title, string _data, int _demoUserDefault = -1)
        {
            // A parse failure, including an empty slice, shows an error with the raw text and
            // yields 0. A _demoUserDefault of -1 means no demo override; otherwise a demo user
            // whose count parses to 0 gets that default instead.
            int result = 0;
            if (!int.TryParse(_data, out result))
            {
                MjLib.MsgBox.ShowError(_title + "(" + _data + ") 형식이 잘못되었습니다.\n고객센터(0000-0000)에 문의바랍니다.", "");
                result = 0;
            }
            if (result == 0 && _demoUserDefault != -1 && IsDemoUser)
            {
                result = _demoUserDefault;
            }
            return result;
        }

        /// <summary>
        /// Returns the PDA count stored in local config, or 0 when its check value doesn't match or
        /// its test period has ended; a mismatch also writes 0 back to config. pdaregnum must hold
        /// an integer string, or int.Parse throws.
        /// </summary>
        private int PdaLimitNum()
        {
            int nPdaNum = 0;
            int serialnumber;
            string strSerial = string.Empty;

            nPdaNum = int.Parse(GVar.ConfigDB.GetValue("pdaregnum", "0", false));
            string strRegSerial = GVar.ConfigDB.GetValue("pdaregnumsn", "0", false);
            string strLimitDate = GVar.ConfigDB.GetValue("pdareg기한", "", false);
            DateTime today = DateTime.Today;

            if (nPdaNum > 0)
            {
                // The expected check value is computed from the count and compared as text with
                // the stored pdaregnumsn.
                serialnumber = 3172900 + int.Parse((Math.Pow(10, (nPdaNum+1)) * nPdaNum).ToString());
                strSerial = serialnumber.ToString();
                if (strSerial != strRegSerial)
                {
                    System.Windows.MessageBox.Show("PDA연동 사용수와 인증번호가 일치하지 않아 PDA연동기능이 중단됩니다.", "확인");
                    GVar.ConfigDB.SetValue("pdaregnum", "0");
                    nPdaNum = 0;
                }

                // The date check still runs after a mismatch reset. Days count from midnight
                // today: a limit 3 days ahead gives 3 and a warning, and yesterday gives -1 and
                // counts as expired.
                if (strLimitDate != "")
                {
                    DateTime limitDate = Convert.ToDateTime(strLimitDate);
                    double remainDays = (limitDate - today).TotalDays;
                    if (remainDays < 0)
                    {
                        // Only Yes clears the count and date in config; either answer returns 0
                        // for this run, and after No the prompt appears again next time.
                        if (MjLib.MsgBox.ShowYesNo("PDA연동 테스트 기한이 지났습니다.\n\n다음부터 이메시지를 보이지 않을까요?", "PDA 사용기한", false) == System.Windows.MessageBoxResult.Yes)
                        {
                            GVar.ConfigDB.SetValue("pdaregnum", "0");
                            GVar.ConfigDB.SetValue("pdareg기한", "");
                        }
                        nPdaNum = 0;
                    }
                    else if (remainDays < 5)
                    {
                        System.Windows.MessageBox.Show("PDA연동 테스트 기한이 얼마남지 않았습니다.\n\n사용기한 : " + strLimitDate, "확인");
                    }
                }
            }

            return nPdaNum;
        }
    }
}
