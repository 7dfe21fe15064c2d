/*
 * Holds the permission flags of one authority group and answers permission questions from them.
 * LoadAllAuthority must run first: after AuthorityPatch.CheckPatch succeeds, it fills one map from
 * item code to four allow flags (view, input, edit, delete) and another map from item code to
 * display name. GetValue reads those flags. CheckAuth wraps GetValue and shows a warning box when
 * access is denied. The sub-code overloads join two codes with an underscore before the same
 * lookup. Groups 1 and 2 skip the stored flags and get the caller's admin value instead.
 */
using DevExpress.XtraPrinting;
using MjLib;
using MjLib.DB;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows;

namespace J3Main.DbObject
{
    class Authority
    {
        /// <summary>
        /// Maps each item code to its four allow flags. It is emptied on each load and filled only
        /// for non-admin groups.
        /// </summary>
        Dictionary<string, AuthoritySetting> m_data;
        /// <summary>
        /// Maps item codes to display names, used only to label the denial message. For admin
        /// groups it keeps whatever was last loaded, because loading stops before it is cleared.
        /// </summary>
        Dictionary<string, string> m_itemNames;
        Database m_db;
        public int AuthGroupCode { get; private set; }

        public Authority(Database _db, int _authGroupCode)
        {
            m_db = _db;
            AuthGroupCode = _authGroupCode;
            m_data = new Dictionary<string, AuthoritySetting>();
            m_itemNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns an empty string for an unknown code, so the denial message then shows empty
        /// brackets.
        /// </summary>
        string GetItemName(string _authItemCode)
        {
            if (m_itemNames.TryGetValue(_authItemCode, out string ret) == false)
                return string.Empty;

            return ret;
        }

        public bool IsAdmin
        {
            get
            {
                if (AuthGroupCode == 1)
                    return true;

                return false;
            }
        }

        public bool IsOfficeAdmin
        {
            get
            {
                if (AuthGroupCode == 2)
                    return true;

                return false;
            }
        }
        /// <summary>
        /// True for groups 1 and 2. LoadAllAuthority and GetValue both use it to bypass the stored
        /// flags.
        /// </summary>
        public bool IsAdminOrOfficeAdmin
        {
            get
            {
                if (AuthGroupCode == 1
                    || AuthGroupCode == 2) 
                    return true;

                return false;
            }
        }

        public bool LoadAllAuthority()
        {
            AuthorityPatch ap = new AuthorityPatch(m_db);
            // If the patch check fails, nothing is cleared and the flags loaded earlier stay in
            // place.
            if (ap.CheckPatch() == false)
                return false;

            m_data.Clear();

            // Admin groups need no rows: m_data stays empty and GetValue answers from _adminValue.
            if (IsAdminOrOfficeAdmin)
                return true;

            // AuthGroupCode is an int, so it is formatted straight into the query text.
            string sql = string.Format("SELECT auth_item_code, view_auth_allow, input_auth_allow, edit_auth_allow, del_auth_allow FROM authority_set WHERE auth_group_code = {0}", AuthGroupCode);

            try
            {
                DbDataReader reader;
                if (m_db.ExecuteReader(sql, out reader) == false)
                    return false;

                while (reader.Read())
                {
                    AuthoritySetting setting = new AuthoritySetting();
                    // A NULL or non-boolean column makes the cast throw. The catch below then
                    // reports it, and the load returns false with m_data only partly filled.
                    setting.AllowView = (bool)reader[1];
                    setting.AllowInput = (bool)reader[2];
                    setting.AllowEdit = (bool)reader[3];
                    setting.AllowDel = (bool)reader[4];

                    // A duplicate item code within the group makes Add throw, which also ends in
                    // the catch with a false result.
                    m_data.Add(reader[0].ToString(), setting);
                }
                reader.Close();

                m_itemNames.Clear();

                sql = "SELECT code, name FROM authority_item";
                if (m_db.ExecuteReader(sql, out reader) == false)
                    return false;

                while (reader.Read())
                {
                    // Duplicate codes in authority_item likewise throw and fail the whole load.
                    m_itemNames.Add(reader[0].ToString(), reader[1].ToString());
                }

                reader.Dispose();
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Answers in this order: admin groups get _adminValue, unknown item codes get
        /// _defaultValue, and otherwise the flag matching _authType is returned. An unrecognised
        /// type also falls back to _defaultValue.
        /// </summary>
        public bool GetValue(string _authItemCode, AuthorityType _authType, bool _defaultValue = false, bool _adminValue = true)
        {
            if (IsAdminOrOfficeAdmin)
                return _adminValue;

            if (m_data.TryGetValue(_authItemCode, out AuthoritySetting ret) == false)
                return _defaultValue;

            switch (_authType)
            {
                case AuthorityType.VIEW_OR_USE:
                    return ret.AllowView;
                case AuthorityType.INPUT:
                    return ret.AllowInput;
                case AuthorityType.EDIT:
                    return ret.AllowEdit;
                case AuthorityType.DEL:
                    return ret.AllowDel;
                default:
                    return _defaultValue;
            }
        }

        /// <summary>
        /// Builds the combined key: item "A" with sub code "3" is looked up as "A_3".
        /// </summary>
        public bool GetValue(string _authItemCode, string _authItemSubCode, AuthorityType _authType, bool _defaultValue = false, bool _adminValue = true)        {
            return GetValue(string.Format("{0}_{1}", _authItemCode, _authItemSubCode), _authType, _defaultValue, _adminValue);
        }

        /// <summary>
        /// Returns true at once when GetValue allows. Otherwise it picks a label for the type
        /// (view/use, input, edit, delete, or empty for others) and, unless _isShowMsg is false,
        /// shows an exclamation box. The box names the item and type and asks the user to contact
        /// the program administrator.
        /// </summary>
        public bool CheckAuth(string _authItemCode, AuthorityType _authType, bool _defaultValue = false, bool _adminValue = true, bool _isShowMsg = true)
        {
            if (GetValue(_authItemCode, _authType, _defaultValue, _adminValue))
                return true;

            string typeName;

            switch (_authType)
            {
                case AuthorityType.VIEW_OR_USE:
                    typeName = "조회/사용";
                    break;
                case AuthorityType.INPUT:
                    typeName = "입력(등록)";
                    break;
                case AuthorityType.EDIT:
                    typeName = "수정";
                    break;
                case AuthorityType.DEL:
                    typeName = "삭제";
                    break;
                default:
                    typeName = string.Empty;
                    break;
            }

            if (_isShowMsg)
            {
                string msg = string.Format("[{0}] {1} 권한이 없습니다.\n\n프로그램 관리자에게 사용권한에 대해 문의바랍니다.", GetItemName(_authItemCode), typeName);

                MsgBox.ShowExclamation(msg, "");
            }

            return false;
        }

        /// <summary>
        /// Joins the codes as "{item}_{sub}" but does not forward a message flag, so a denial
        /// through this overload always shows the warning box.
        /// </summary>
        public bool CheckAuth(string _authItemCode, string _authItemSubCode, AuthorityType _authType, bool _defaultValue = false, bool _adminValue = true )
        {
            return CheckAuth(string.Format("{0}_{1}", _authItemCode, _authItemSubCode), _authType, _defaultValue, _adminValue);
        }


        public bool IsShowBuyPrice
        {
            get 
            {
                // Non-admin groups see buy prices only when this item is stored with view allowed;
                // a missing item means hidden. Admin groups always see them.
                return GetValue("(GV)BuyPriceShow", AuthorityType.VIEW_OR_USE, false, true);
            }
        }


        class AuthoritySetting
        {
            public bool AllowView { get; set; }
            public bool AllowInput { get; set; }
            public bool AllowEdit { get; set; }
            public bool AllowDel { get; set; }
        }

    }
}
