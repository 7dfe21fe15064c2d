/*
 * Shared helpers for the J3 windows cover login setup, saving and restoring window size and
 * position, duplicate-value prompts, error display, value conversion, splitting quantities into
 * boxes, bowls and pieces, and number and file-size formatting. LoadLoginUserInfo fills the global
 * state in GVar (LoginUser, Auth, ConfigPC, ConfigEmail) that several other helpers read. It must
 * therefore succeed before GetUserConfig with type 1, GetUserGridConfig, ExportToExcel or
 * ReCalculateBoxQty are used. WindowLoadedCommon and WindowClosingCommon work as a pair: closing
 * writes WindowWidth, WindowHeight, WindowLeft and WindowTop to a config store, and loading reads
 * the same keys back. The string conversion helpers turn null, empty or unparsable text into 0 or
 * an empty string instead of throwing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlTypes;
using MjLib;
using J3Main.DbObject;
using J3Main.Modules;
using System.Globalization;

namespace J3Main {
    internal static class GMod {
        // 관련 정보 로드 및 초기화
        public static bool LoadLoginUserInfo(int _userCode) {

            // config dat 설정
            GVar.ConfigPC = new UserConfig(GVar.Db, _userCode, "AppConfig");
            GVar.ConfigEmail = new UserConfig(GVar.Db, _userCode, "EmailOptionWindow");

            string sql;
            sql = string.Format("SELECT e.name, e.login_id, e.ocode, e.scode, e.auth_group_code, o.comp_name, s.name AS sname", _userCode);
            sql += " FROM employees e";
            sql += " INNER JOIN offices o ON e.ocode = o.code";
            sql += " LEFT JOIN storehouses s ON e.scode = s.code";
            sql += string.Format(" WHERE e.code = {0}", _userCode);

            var dt = GVar.Db.GetDataTable(sql);

            // On this path neither LoginUser nor Auth is replaced, so values from any earlier
            // login stay in GVar.
            if (dt == null || dt.Rows.Count == 0) {
                return false;
            }

            // login user information
            GVar.LoginUser = new LoginUserInfo();
            GVar.LoginUser.UserCode = _userCode;

            GVar.LoginUser.UserName = dt.Rows[0]["name"].ToString();
            GVar.LoginUser.UserID = dt.Rows[0]["login_id"].ToString();
            GVar.LoginUser.OfficeCode = (int)dt.Rows[0]["ocode"];
            GVar.LoginUser.OfficeName = dt.Rows[0]["comp_name"].ToString();

            int storeHouseCode;
            string storeHouseName;
            // A null scode is marked with -1 so the fallback below can tell that no storehouse is
            // assigned to this employee.
            if (dt.Rows[0]["scode"] == DBNull.Value) {
                storeHouseCode = -1;
                storeHouseName = "";
            } else {
                storeHouseCode = (int)dt.Rows[0]["scode"];
                storeHouseName = dt.Rows[0]["sname"].ToString();
            }

            // 권한(Authority)
            GVar.Auth = new Authority(GVar.Db, (int)dt.Rows[0]["auth_group_code"]);
            GVar.LoginUser.IsAdmin = GVar.Auth.IsAdmin;
            GVar.LoginUser.IsOfficeAdmin = GVar.Auth.IsOfficeAdmin;
            GVar.LoginUser.IsAdminOrOfficeAdmin = GVar.Auth.IsAdminOrOfficeAdmin;

            // The table is disposed only after its last column read; the early return above does
            // not reach this.
            dt.Dispose();

            // The fallback takes the first storehouse of the user's office from
            // StoreHousesTable.GetFirstData, which also returns its name through the out
            // parameter; -1 again means none exists.
            if (storeHouseCode == -1) {
                // 사용할 창고로 지정된 창고가 없는 경우 대체할 창고 선정
                storeHouseCode = StoreHousesTable.GetFirstData(GVar.Db, GVar.LoginUser.OfficeCode, out storeHouseName);
                if (storeHouseCode == -1) {
                    // On this failure path GVar.LoginUser and GVar.Auth are already set, but the
                    // storehouse fields are not, and the caller gets false.
                    MessageBox.Show("해당 사업장에 등록된 창고가 한건도 없습니다. 창고 등록 후 로그인이 가능합니다.");
                    return false;
                }
            }
            GVar.LoginUser.StoreHouseCode = storeHouseCode;
            GVar.LoginUser.StoreHouseName = storeHouseName;
            // This runs only after the storehouse is settled, so a login rejected above never
            // loads the full authority data.
            GVar.Auth.LoadAllAuthority();       // 권한자료 미리 로드

            return true;
        }

        /// <summary>
        /// 프로그램 환경 설정 '컴퓨터별 설정' 또는 '사용자별 설정'을 리턴한다.
        ///  - 컴퓨터별 설정 파일은 실행 폴더의 DBS\FormIni 폴더 하위에 저장 됨.
        ///  - 사용자별 설정은 DB에 사용자별로 저장 됨.
        /// </summary>
        /// <param name="_formName">폼 이름</param>
        /// <param name="_configType">설정 유형(0: 컴퓨터별 설정, 1: 사용자별 설정)</param>
        /// <returns></returns>
        public static IConfigManager GetUserConfig(string _formName, int _configType = 1) {
            // Type 0 returns a file-backed XmlConfig at BaseDirectory +
            // DBS\FormIni\<_formName>.dat and creates the folder first. For example, "SaleWindow"
            // maps to ...\DBS\FormIni\SaleWindow.dat. Type 1 returns a DB-backed UserConfig keyed
            // by the logged-in user's code, which needs GVar.LoginUser. Any other value returns
            // null.
            string path;

            switch (_configType) {
            case 0:     // 컴퓨터별 설정
                // 개발자 노트: Properties.Settings.Default를 사용하여 설정을 저장하면 자동으로 파일이 생성되지만,
                // 이렇게 사용 할 경우 UAC 관련 오류가 발생되어 직접 DAT 파일로 저장하도록 처리했다.

                path = AppDomain.CurrentDomain.BaseDirectory + @"DBS\FormIni";
                FileDir.CreateDirectoryIfNotExist(path);
                return new XmlConfig(path + @"\" + _formName + ".dat");
            case 1: // 사용자별 설정
                return new UserConfig(GVar.Db, GVar.LoginUser.UserCode, _formName);
            default:
                return null;
            }
        }

        /// <summary>
        /// 설정이 저장되는 곳(_location)으로 GetUserConfig(_formName, 설정 유형)
        /// </summary>
        public static IConfigManager GetUserConfig(string _formName, BizConfigLocation _location) {
            // The enum is cast to int and routed to the numeric overload, so BizConfigLocation
            // values must equal 0 or 1 to get a config store instead of null.
            return GetUserConfig(_formName, (int)_location);
        }

        /// <summary>
        /// 사용자별 그리드 설정을 저장하는 파일 인터페이스를 리턴한다.
        /// </summary>
        /// <param name="_formName">그리드 설정 식별 이름(폼 이름)</param>
        /// <returns></returns>
        public static IConfigManager GetUserGridConfig(string _formName) {
            // Unlike GetUserConfig, there is no file-based choice here; grid settings go to the DB
            // for GVar.LoginUser, which must already be set.
            return new UserGridConfig(GVar.Db, GVar.LoginUser.UserCode, _formName);
        }


        // J3 내부에서 폼 생성 시의 호출 공통 함수
        public static bool WindowLoadedCommon(Window _wnd, IConfigManager _cfgFile = null) {

            // Logs the window's type name and title to the DB message log before anything is
            // restored.
            GVar.Db.MsgLogWrite(string.Format("#[LOAD] {0}({1})", _wnd.GetType().Name, _wnd.Title));

            // The 800x300 minimum is applied only to resizable windows that still have MinHeight 0
            // and open larger than that. A 1024x768 window gets MinWidth 800 and MinHeight 300,
            // while a 700-wide window keeps no minimum.
            if (_wnd.ResizeMode == ResizeMode.CanResize || _wnd.ResizeMode == ResizeMode.CanResizeWithGrip) {
                //최소 창크기 재 설정인데 기본값이 0이므로 새로 입력 처리
                if (_wnd.MinHeight == 0 && _wnd.Width > 800 && _wnd.Height > 300) {
                    _wnd.MinWidth = 800;
                    _wnd.MinHeight = 300;
                }
            }

            // Size is restored before location, and the two never act on the same window. Size
            // restoration recenters only windows whose startup location is not Manual, while
            // location restoration applies only to Manual windows.
            if (_cfgFile != null) {
                LoadWindowSize(_wnd, _cfgFile);
            }

            if (_cfgFile != null) {
                LoadWindowLocation(_wnd, _cfgFile);
            }

            return true;
        }

        // '컨피그 파일'에서 윈도우 크기를 읽어와서 윈도우에 바인딩
        private static void LoadWindowSize(Window _win, IConfigManager _config) {
            // Non-resizable windows keep their designed size, and nothing is read from the config.
            if (_win.ResizeMode != ResizeMode.CanResizeWithGrip && _win.ResizeMode != ResizeMode.CanResize) {
                return;
            }

            // 크기가 달라진 경우에만 윈도우 크기 조정
            var orgWidth = _win.Width;
            var orgHeight = _win.Height;
            // The current size is the default, so a missing key leaves that dimension unchanged.
            // The stored text is parsed with the current culture, the same culture SaveWindowSize
            // uses in ToString.
            var width = Convert.ToDouble(_config.GetValue("WindowWidth", orgWidth.ToString()));
            var height = Convert.ToDouble(_config.GetValue("WindowHeight", orgHeight.ToString()));

            if (orgWidth == width && orgHeight == height) {
                return;
            }

            // For a centered window, Left and Top are then moved by half the size change so the
            // center stays in place. Growing from 800 to 1000 wide shifts Left by -100.
            _win.Width = width;
            _win.Height = height;

            // Window 크기 변경시 중앙위치에서 벗어나는 것 보정
            if (_win.WindowStartupLocation != WindowStartupLocation.Manual) {
                //중앙  배치이면
                _win.Left = _win.Left - ((width - orgWidth) / 2);
                _win.Top = _win.Top - ((height - orgHeight) / 2);
            }

        }

        //Windows the location.
        private static void LoadWindowLocation(Window _win, IConfigManager _config) {
            // Window 위치
            if (_win.WindowStartupLocation != WindowStartupLocation.Manual) {
                // Only windows with Manual startup location use a saved position; centered windows
                // are placed by WPF.
                return;
            }

            var orgLeft = _win.Left;
            var orgTop = _win.Top;

            // The current Left and Top are the defaults, so a window that was never saved keeps
            // its position.
            var left = Convert.ToDouble(_config.GetValue("WindowLeft", orgLeft.ToString()));
            var top = Convert.ToDouble(_config.GetValue("WindowTop", orgTop.ToString()));

            if (orgLeft == left && orgTop == top) {
                return;
            }

            _win.Left = left;
            _win.Top = top;

        }

        // J3 내부에서 폼 닫을 때의 호출 공통 함수
        public static void WindowClosingCommon(Window _wnd, IConfigManager _cfgFile = null) {
            // Uses the same log format as the load call, then saves size and location. Load and
            // close must get the same IConfigManager target for the values to round-trip.
            GVar.Db.MsgLogWrite(string.Format("#[CLOSE] {0}({1})", _wnd.GetType().Name, _wnd.Title));

            if (_cfgFile != null) {
                SaveWindowSize(_wnd, _cfgFile);
            }

            if (_cfgFile != null) {
                SaveWindowLocation(_wnd, _cfgFile);
            }
        }


        /// <summary>
        /// 윈도우 마지막 크기(width/height)를 DB에 저장
        /// </summary>
        /// <param name="_win"></param>
        private static void SaveWindowSize(Window _win, IConfigManager _config) {
            // This is the same resizable check as in LoadWindowSize, so fixed-size windows never
            // write WindowWidth or WindowHeight.
            if (_win.ResizeMode != ResizeMode.CanResizeWithGrip && _win.ResizeMode != ResizeMode.CanResize) {
                return;
            }

            _config.SetValue("WindowWidth", _win.Width.ToString());
            _config.SetValue("WindowHeight", _win.Height.ToString());

        }

        // 윈도우 마지막 로케이션(left/top)를 DB에 저장
        private static void SaveWindowLocation(Window _win, IConfigManager _config) {
            // Window 위치
            if (_win.WindowStartupLocation != WindowStartupLocation.Manual) {
                // Mirrors LoadWindowLocation: centered windows write no position.
                return;
            }

            _config.SetValue("WindowLeft", _win.Left.ToString());
            _config.SetValue("WindowTop", _win.Top.ToString());
        }


        // 지정테이블(client_info)의 각 필드가 지정 텍스트 값의 자료가 이미 존재하는지 확인
        // 값이 이미 존재할 경우, [예/아니오] MsgBox 출력
        public static bool IsValidateUniq(string _title, string _table, string _fieldName, string _fieldValue, string _sqlWhere, bool _isShowYesNoMsg) {
            // 이미 등록된 자료가 없으면 YES 리턴
            if (GVar.Db.IsUniq(_table, _fieldName, _fieldValue, _sqlWhere, false)) {
                return true;
            }

            // 등록된 자료가 있으면 [예/아니요] MsgBox 출력
            if (_isShowYesNoMsg) {
                // When the value already exists, _isShowYesNoMsg decides the outcome. The Yes/No
                // box defaults to No, so pressing Enter rejects the duplicate, and only an
                // explicit Yes returns true.
                if (MessageBox.Show(string.Format("『{0}』는 이미 등록된 {1}입니다.\n\n그래도, 등록하시겠습니까?",
                        _fieldValue,
                        _title),
                        string.Format("동일 {0} 발견", _title),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    return true;
                }

            } else
            // 그냥 MessageBox.Show
            {
                MessageBox.Show(string.Format("『{0}』는 이미 등록된 {1}입니다.", _fieldValue, _title), string.Format("동일 {0} 발견", _title));
            }

            // Reached after the plain notice, or after the user declines the duplicate.
            return false;
        }

        public static bool IsValidateUniq(string _title, string _table, string _fieldName, Control _ctlFieldValue, string _sqlWhere, bool _isShowYesNoMsg) {
            return false;
        }

        /// <summary>
        /// 공통 예외처리
        /// </summary>
        /// <param name="_ex">예외</param>
        /// <param name="_isShowMessageBox">메시지박스에 예외사항 출력</param>
        /// <param name="_messageBoxCaption">예외메시지 출력 제목</param>
        public static void ExceptionCommon(Exception _ex, bool _isShowMessageBox = true, string _messageBoxCaption = "") {

            // The box shows the exception message, the declaring type and member from TargetSite,
            // and Source. With _isShowMessageBox false, the method has no effect.
            if (_isShowMessageBox) {
                MessageBox.Show(_ex.Message + string.Format("\n\nTargetSite: {0}.{1}", _ex.TargetSite.DeclaringType, _ex.TargetSite)
                                            + string.Format("\nSource: {0}", _ex.Source), _messageBoxCaption,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// This shortcut always shows the box, with the given caption.
        /// </summary>
        public static void ExceptionCommon(Exception _ex, string _messageBoxCaption) {
            GMod.ExceptionCommon(_ex, true, _messageBoxCaption);
        }

        public static void ComboHideDataInit(ComboBox _cmb, int _defaultSelectedIndex = 1) {
            // Items are cleared first so repeated calls do not duplicate them. Index 0 includes
            // hidden data, 1 excludes it and is the default, and 2 shows only hidden data.
            _cmb.Items.Clear();
            _cmb.Items.Add("숨김 자료 포함");
            _cmb.Items.Add("숨김 자료 제외");
            _cmb.Items.Add("숨김 자료만");
            _cmb.SelectedIndex = _defaultSelectedIndex;
        }


        #region
        // 날짜 반환 및 형변환 부분

        //-. object를 Nullable<DateTime> 형으로 변환
        public static DateTime? ConvertToDateTime(object _value) {
            // Null and DBNull give null. Any other value must be a boxed DateTime, because the
            // unboxing cast throws otherwise.
            return (_value == DBNull.Value || _value == null) ? (DateTime?)null : (DateTime)_value;
        }

        //-. string형을 double로 형변환
        public static double ConvertToDouble(string _value) {
            double d = 0;

            if (_value == null || _value == string.Empty) {
                d = 0;
            } else {
                // TryParse uses the current culture, and unparsable text such as "abc" gives 0,
                // the same as null or empty.
                if (double.TryParse(_value, out d) == false) {
                    d = 0;
                }
            }
            return d;
        }
        //-. string형을 int로 형변환
        public static int ConvertToInt(string _value) {
            int i = 0;

            if (_value == null || _value == string.Empty) {
                i = 0;
            } else {
                // Only integer text parses, and TryParse leaves i at 0 on failure, so "3.5" gives
                // 0. The exact strings "True" and "False" map to 1 and 0, so a bool's ToString
                // output can be read back as an int.
                if (!int.TryParse(_value, out i)) {
                    if (_value == "True") {
                        i = 1;
                    } else if (_value == "False") {
                        i = 0;
                    }
                }
            }
            return i;
        }
        //-. string형을 DateTime으로 형변환
        public static string ConvertToDateTimeString(string _value) {
            DateTime d;
            string s = string.Empty;

            if (_value == null || _value.Length == 0) {
                return string.Empty;
            }

            // Text that DateTime.TryParse accepts in the current culture is normalized to 24-hour
            // yyyy-MM-dd HH:mm:ss, so a date-only value becomes that date at 00:00:00. Unparsable
            // text gives an empty string.
            if (DateTime.TryParse(_value, out d)) {
                s = d.ToString("yyyy-MM-dd HH:mm:ss");
            } else {
                s = string.Empty;
            }

            return s;
        }

        public static decimal ConvertToDecimal(string _value) {
            decimal d = 0;

            if (_value == null || _value == string.Empty) {
                d = 0;
            } else {
                // Same rules as ConvertToDouble: null, empty or unparsable text all give 0.
                if (decimal.TryParse(_value, out d) == false) {
                    d = 0;
                }
            }

            return d;
        }
        #endregion

        // 전산재고 계산 나머지 구하는 함수
        public static double DivisionOrMod(double qty, int packqty, int type) {
            // type = 0 몫, type = 1 나머지
            if (type == 0) {
                // A pack size of 0 returns 0 instead of dividing.
                if (packqty == 0) {
                    return 0;
                }

                double d = 0;
                try {
                    // The quotient is truncated toward zero: qty 25 with packqty 12 gives 2.083…,
                    // then 2, and qty -25 gives -2.
                    d = qty / packqty;
                    d = Math.Truncate(d);
                } catch {
                    return 0;
                }

                return d;
            } else {
                // Any type other than 0 takes this branch, not only 1. The remainder keeps the
                // sign of qty, as C# % does, so qty 25 with packqty 12 gives 1 and qty -25 gives
                // -1.
                if (packqty == 0) {
                    return 0;
                }

                double d = 0;
                try {
                    d = qty % packqty;
                } catch {
                    return 0;
                }

                return d;
            }
        }

        // 숫자를 'n,nnn' 형식으로 변환
        public static string NumberFormat(double _val, int _decimalPlaces, bool _isFixedPoint = false, bool _isHideZero = false) {
            string format;
            // "#,###" renders 0 as an empty string, which is how _isHideZero hides zeros, while
            // "#,##0" keeps a single 0.
            if (_isHideZero) {
                format = "#,###";
            } else {
                format = "#,##0";
            }

            // Fixed point pads with '0' placeholders, and otherwise '#' drops trailing zeros. For
            // 1234.5 with 2 places, fixed gives "1,234.50" and not fixed gives "1,234.5".
            if (_decimalPlaces > 0) {
                // 소숫점 지정된 경우
                if (_isFixedPoint) {
                    format = format + "." + new string('0', _decimalPlaces);
                } else {
                    format = format + "." + new string('#', _decimalPlaces);
                }
            }

            // Group and decimal separators come from the current culture.
            return _val.ToString(format);
        }

        #region MoveContract3U.dll을 리팩토링한 부분

        // 그리드 엑셀 내보내기 메서드
        public static bool ExportToExcel(MjWpfControls.MjDataGrid _dataGrid) {

            // Needs GVar.Auth from login. Without the "(GV)ExcelExp" authority, an information box
            // is shown and false is returned before the grid is touched.
            if (!GVar.Auth.GetValue("(GV)ExcelExp", DbObject.AuthorityType.VIEW_OR_USE, false, true)) {
                MjLib.MsgBox.ShowInformation(
                    "[엑셀 내보내기] 권한이 없습니다.\n\n" +
                    "프로그램 관리자에게 사용권한에 대해 문의바랍니다."
                );
                return false;
            }

            return _dataGrid.ExportToExcel(false, true);   
        }

        public static string GetExcelConnectString(string _path) {

            // Only the last four characters are checked, and the path must be at least four
            // characters long for Substring. "a.xls" ends in ".xls" and gets the Jet 4.0 / Excel
            // 8.0 string. "a.xlsx" ends in "xlsx", which has no dot, and gets the ACE 12.0 / Excel
            // 12.0 string, as does mixed case such as ".Xls".
            string _fileName = _path.Substring(_path.Length - 4, 4);
            if (_fileName.Contains(".xls") || _fileName.Contains(".XLS"))
                return string.Format("Provider=Microsoft.Jet.OLEDB.4.0; Extended Properties = Excel 8.0; Data Source = {0};", _path);
            else
                return string.Format("Provider=Microsoft.ACE.OLEDB.12.0; Extended Properties = Excel 12.0;Data Source = {0};", _path);

        }

        // 기타 메서드
        public static DataTable GetCodeDictionary(int _categoryCode) {
            // Returns the code and name rows of one category sorted by code, exactly as
            // GetDataTable returns them for this query.
            string sql = string.Format("SELECT code, name FROM code_dictionary WHERE cate_code = {0} ORDER BY code", _categoryCode);

            return GVar.Db.GetDataTable(sql);
        }

        // 매입,매출의 경우 차변or대변 기초 계산 메서드
        public static AccountDrCrType GetAcntDrCr(AccountBookType _acntBookType) {
            // Payment vouchers and Debit map to debit, deposit slips and Credit map to credit, and
            // None or any unlisted value falls back to debit.
            switch (_acntBookType) {
            case AccountBookType.None:  return AccountDrCrType.Debit;
            case AccountBookType.PaymentVoucher:    return AccountDrCrType.Debit;
            case AccountBookType.DepositSlip: return AccountDrCrType.Credit;
            case AccountBookType.Debit: return AccountDrCrType.Debit;
            case AccountBookType.Credit:    return AccountDrCrType.Credit;
            default:    return AccountDrCrType.Debit;
            }
        }

        #endregion

        #region J2_POS
        public static void ReCalculateBoxQty(DataTable _table, int _rowHandle, string _boxFieldName = "box_qty", string _pieceFieldName = "piece_qty", string _qtyFieldName = "qty") {
            // Returns without change for a null table or a negative row index.
            if (_table == null || _table.Rows.Count < 0 || _rowHandle < 0) {
                return;
            }

            // IsBoxUse reads ConfigPC on every call, so ConfigPC must already be set.
            if (GVar.IsBoxUse == false) {
                return;
            }

            var row = _table.Rows[_rowHandle];
            // The row needs a packqty column and the named qty column, both holding text that
            // double.Parse accepts; a DBNull becomes empty text and throws.
            double packQty = double.Parse(row["packqty"].ToString());
            double qty = double.Parse(row[_qtyFieldName].ToString());

            // Qty 0 clears both fields, and a pack size under 1 puts everything into pieces. A
            // pack size of exactly 1 puts everything into boxes. Otherwise boxes get the truncated
            // quotient and pieces the remainder, so qty 25 with packqty 12 gives 2 boxes and 1
            // piece.
            if (qty == 0) {
                _table.Rows[_rowHandle][_boxFieldName] = 0;
                _table.Rows[_rowHandle][_pieceFieldName] = 0;
            } else if (packQty < 1) {
                _table.Rows[_rowHandle][_boxFieldName] = 0;
                _table.Rows[_rowHandle][_pieceFieldName] = qty;
            } else if (packQty == 1) {
                _table.Rows[_rowHandle][_boxFieldName] = qty;
                _table.Rows[_rowHandle][_pieceFieldName] = 0;
            } else {
                _table.Rows[_rowHandle][_boxFieldName] = (int)(qty / packQty);
                _table.Rows[_rowHandle][_pieceFieldName] = qty % packQty;
            }
        }


        /// <summary>
        /// The total is converted to long first, dropping fractions: 25.7 with pack 12 gives 2
        /// boxes and 1 piece. A pack size of 0 means no boxes, with the truncated total as pieces.
        /// </summary>
        public static void CalculateQtyToBox(double _totQty, int _packQty, out double _boxQty, out double _pieceQty) {
            if (_packQty == 0) {
                _boxQty = 0;
                _pieceQty = Math.Truncate(_totQty);
                return;
            }

            long remainder;
            _boxQty = System.Math.DivRem((long)_totQty, (long)_packQty, out remainder);
            _pieceQty = remainder;
        }

        // 수량을 박스,볼,낱개 수량으로 변환
        public static void CalculateQtyToBox(double _totQty, int _boxPackQty, int _bowlPackQty, out double _boxQty, out double _bowlQty, out double _pieceQty) {
            // Each level whose pack size is 0 is skipped. With box 24 and bowl 6, a total of 57
            // gives 2 boxes and remainder 9, then 1 bowl and 3 pieces. With box 0 and bowl 6 it
            // gives 9 bowls and 3 pieces, and with bowl 0 the box remainder goes straight to
            // pieces.
            long bowlQty, pieceQty;

            if (_boxPackQty == 0) {
                _boxQty = 0;
                if (_bowlPackQty == 0) {
                    _bowlQty = 0;
                    _pieceQty = Math.Truncate(_totQty);
                    return;
                }
                _bowlQty = System.Math.DivRem((long)_totQty, (long)_bowlPackQty, out pieceQty);
                _pieceQty = pieceQty;
                return;
            }
            _boxQty = System.Math.DivRem((long)_totQty, (long)_boxPackQty, out bowlQty);
            if (_bowlPackQty == 0) {
                _bowlQty = 0;
                _pieceQty = bowlQty;
                return;
            }
            _bowlQty = System.Math.DivRem(bowlQty, (long)_bowlPackQty, out pieceQty);
            _pieceQty = pieceQty;
        }

        public static void CalculateBoxToQty(int _packQty, double _boxQty, double _pieceQty, out double _totQty) {
            // Inverse of the two-level split: 2 boxes of 12 plus 1 piece gives 25.
            _totQty = _boxQty * _packQty + _pieceQty;
        }

        #endregion

        public static bool SystemLock(int iLockType) {
            bool bOK = false;

            // Type 0 only resets the reason to "0", so the machine name and time from an earlier
            // lock stay in ConfigDB. Any other type stores the type number as the reason, together
            // with this computer's name and the current local time.
            if (iLockType == 0) {
                GVar.ConfigDB.SetValue("시스템차단사유", "0");
            } else {
                GVar.ConfigDB.SetValue("시스템차단사유", iLockType.ToString());
                GVar.ConfigDB.SetValue("시스템차단자리", MyPC.GetMyComputerName());
                GVar.ConfigDB.SetValue("시스템차단시간", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            bOK = true;

            return bOK;
        }

        public static SaleTypesCategory GetSaleTypesCategory(SaleType _saleType) {
            // Return and Discard count as returns, and FreeAddition, Gift and Sample as free
            // items. Normal and any unlisted type fall into the normal category.
            switch (_saleType) {
            case SaleType.Normal: return SaleTypesCategory.NormalCategory;

            case SaleType.Return:
            case SaleType.Discard:
                return SaleTypesCategory.ReturnCategory;

            case SaleType.FreeAddition:
            case SaleType.Gift:
            case SaleType.Sample:
                return SaleTypesCategory.FreeCategory;

            default: return SaleTypesCategory.NormalCategory;
            }
        }

        public static bool IsValidateNumber(string _sText) {
            bool bRet = false;

            double dValue;
            // NumberStyles.Any with the invariant culture accepts signs, thousands commas, a '.'
            // decimal point, exponents and surrounding spaces. So "1,234.5" is valid whatever the
            // user's locale.
            bRet = double.TryParse(_sText, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dValue);

            return bRet;
        }

        public static long GetFileSize(string _sFilePath) {

            // FileInfo.Length throws for a file that does not exist.
            return new System.IO.FileInfo(_sFilePath).Length;
        }

        public static double GetFileSizeTrans(double _dByte, int _iType = 0) {

            //default 0 kbye
            double dRetByte = 0;

            // Zero bytes returns 0, and so does any _iType other than 0, 1 or 2.
            if (_dByte == 0) {
                return dRetByte;
            }

            switch (_iType) {
            case 0:     //kbyte
                // Dividing, formatting with "0.##" and parsing back rounds to at most two
                // decimals: 1536 bytes gives 1.5 and 1000 bytes gives 0.98. Both steps use the
                // current culture, so the round trip holds.
                dRetByte = double.Parse(string.Format("{0:0.##}", _dByte / 1024));
                break;
            case 1:     //Mbyte
                dRetByte = double.Parse(string.Format("{0:0.##}", _dByte / 1048576));
                break;
            case 2:    //Gbyte
                dRetByte = double.Parse(string.Format("{0:0.##}", _dByte / 1073741824));
                break;
            default:

                break;
            }

            return dRetByte;
        }
    }

}
