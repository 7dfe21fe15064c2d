/*
 * Shared helpers. LoadLoginUserInfo builds GVar.LoginUser for an employee code from employees
 * joined with offices and storehouses, and uses ConvertToInt for the possibly missing storehouse
 * code. The two converters turn loosely typed strings into an int or a fixed date-time text,
 * falling back to 0 or an empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace J3Main
{
    /// <summary>
    /// - 자주 사용되는 기능 모듈
    /// </summary>
    static class GMod
    {
        #region public static bool LoadLoginUserInfo(int _userCode)
        /// <summary>
        /// - 로그인 유저 정보 구조체에 데이터 저장 시킴
        /// </summary>
        /// <param name="_userCode"></param>
        /// <returns></returns>
        public static bool LoadLoginUserInfo(int _userCode)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT e.name, e.login_id, e.ocode, e.scode, e.auth_group_code");
            query.Append(", o.comp_name, s.name AS sname");
            query.Append(" FROM employees e");
            query.Append(" INNER JOIN offices o ON e.ocode = o.code");
            query.Append(" LEFT JOIN storehouses s ON e.scode = s.code");
            // The int code goes in unquoted; the INNER JOIN on offices means an employee whose
            // ocode has no office row yields no row, and the method returns false with
            // GVar.LoginUser untouched.
            query.AppendFormat(" WHERE e.code = {0}", _userCode);
            string SqlStr = query.ToString();


            System.Data.DataTable dt = GVar.Db.GetDataTable(SqlStr, true, false);
            if (dt == null || dt.Rows.Count == 0)
            {
                return false;
            }

            // A new object replaces any earlier one; the admin flags are not read here, so they
            // stay false.
            GVar.LoginUser = new DbObject.LoginUserInfo();
            GVar.LoginUser.UserCode = _userCode;
            GVar.LoginUser.UserName = dt.Rows[0]["name"].ToString();
            GVar.LoginUser.UserID = dt.Rows[0]["login_id"].ToString();
            GVar.LoginUser.OfficeCode = (int)dt.Rows[0]["ocode"];
            GVar.LoginUser.OfficeName = dt.Rows[0]["comp_name"].ToString();
            // With no storehouse the LEFT JOIN yields DBNull, whose ToString is empty, so the code
            // becomes 0 and the name empty.
            GVar.LoginUser.StoreHouseCode = ConvertToInt(dt.Rows[0]["scode"].ToString());
            GVar.LoginUser.StoreHouseName = dt.Rows[0]["sname"].ToString();

            dt.Dispose();
            return true;
        }
        #endregion

        /// <summary>
        /// - 문자열을 정수로 변환 ('True' => 1, 변환 불가 => 0)
        /// </summary>
        public static int ConvertToInt(string _value)
        {
            int val = 0;

            if (_value == null || _value == string.Empty)
            {
                val = 0;
            }
            else if (!int.TryParse(_value, out val))
            {
                // A failed TryParse has already set val to 0, so only the exact text True changes
                // it. The match is case-sensitive, so true, 4.5 or abc all give 0, while 42 with
                // surrounding spaces gives 42.
                if (_value == "True")
                {
                    val = 1;
                }
                else if (_value == "False")
                {
                    val = 0;
                }
            }

            return val;
        }

        /// <summary>
        /// 값 포맷팅 : 공란 혹은 날짜양식이 맞지 않는 경우 공란으로 처리
        /// </summary>
        /// <param name="_value">컨버팅할 값</param>
        /// <returns>yyyy-MM-dd HH:mm:ss</returns>
        public static string ConvertToDateTimeString(string _value)
        {
            DateTime dtSource;
            string strRetVal = string.Empty;

            if (_value == null || _value.Length == 0)
            {
                return string.Empty;
            }

            // Parsing uses the current culture; any parsable value comes back in 24-hour
            // yyyy-MM-dd HH:mm:ss form, and a date-only input gets 00:00:00.
            if (DateTime.TryParse(_value, out dtSource))
            {
                strRetVal = dtSource.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                strRetVal = string.Empty;
            }

            return strRetVal;
        }
    }
}
