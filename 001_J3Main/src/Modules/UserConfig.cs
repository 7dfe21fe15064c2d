/*
 * Keeps per-user, per-menu key/value settings in a dictionary backed by the user_config table. The
 * constructor loads every row for its user code and menu name once. After that, GetValue reads
 * only memory. SetValue and DeleteKey change the dictionary first and then write the one affected
 * row. String values pass through AddSlashes before being placed in SQL text, while the int user
 * code goes in unquoted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;

using MjLib;

using MjLib.DB;

namespace J3Main.Modules
{
    /// <summary>
    /// user_config 테이블에 user_code, menu_name, config_key 별로 config_val 을 저장
    /// </summary>
    public class UserConfig : IConfigManager
    {
        Database m_db;

        int m_userCode;
        string m_menuName;
        /// <summary>
        /// Holds the loaded rows plus any defaults cached by GetValue that were never written to
        /// the table.
        /// </summary>
        Dictionary<string, string> mDict = new Dictionary<string, string>();

        public UserConfig(Database _db, int _userCode, string _menuName)
        {
            m_db = _db;
            m_userCode = _userCode;
            m_menuName = _menuName;

            LoadConfig();
        }
        public string GetID() { return m_menuName; }

        private void LoadConfig()
        {
            string sql = string.Format(
                    "SELECT config_key, config_val"
                  + " FROM user_config WHERE user_code = {0} AND menu_name = '{1}'"
                , m_userCode, m_db.AddSlashes(m_menuName));

            DataTable tDtbl = m_db.GetDataTable(sql, true, false);
            foreach (DataRow row in tDtbl.Rows)
            {
                // Dictionary.Add throws ArgumentException if two rows share a config_key, which
                // aborts the constructor.
                mDict.Add(row["config_key"].ToString(), row["config_val"].ToString());
            }
            tDtbl.Dispose(); return;
        }
        private void SaveConfigOneItem(string _configKey, string _configValue)
        {
            StringBuilder whereTemp = new StringBuilder();
            whereTemp.AppendFormat("user_code={0}", m_userCode);
            whereTemp.AppendFormat(" AND menu_name='{0}'", m_db.AddSlashes(m_menuName));
            whereTemp.AppendFormat(" AND config_key='{0}'", m_db.AddSlashes(_configKey));

            string where = whereTemp.ToString();

            // The existence check and the UPDATE or INSERT run as two separate statements.
            if (m_db.IsExistRow("user_config", where))
            {
                whereTemp.Clear();
                whereTemp.Append("UPDATE user_config SET");
                whereTemp.AppendFormat(" config_val = '{0}'", m_db.AddSlashes(_configValue));
                // data_updated is set only here. An INSERT leaves that column to whatever the
                // table provides.
                whereTemp.Append(", data_updated = NOW()");
                whereTemp.AppendFormat(" WHERE {0}", where);
                m_db.ExecuteNonQuery(whereTemp.ToString());
            }
            else
            {
                whereTemp.Clear();
                whereTemp.Append("INSERT INTO user_config (");
                whereTemp.Append("user_code, menu_name, config_key, config_val");
                whereTemp.Append(") VALUES (");
                whereTemp.AppendFormat(" {0}", m_userCode);
                whereTemp.AppendFormat(", '{0}'", m_db.AddSlashes(m_menuName));
                whereTemp.AppendFormat(", '{0}'", m_db.AddSlashes(_configKey));
                whereTemp.AppendFormat(", '{0}'", m_db.AddSlashes(_configValue));
                whereTemp.Append(")");
                m_db.ExecuteNonQuery(whereTemp.ToString());
            }
        }


        // ===================================================================
        // API - 자세한 API 사용은 App.cs 에 초기에 Set, Get 으로 테스트 해 볼 것
        // ===================================================================
        public string GetValue(string _configKey, string _defaultValue)
        {
            string value;
            if (!mDict.TryGetValue(_configKey, out value))
            {
                // The default is cached but not saved. A later SetValue with that same value
                // matches the cache, so nothing reaches the database.
                mDict.Add(_configKey, _defaultValue);
                return _defaultValue;
            }
            else
            {
                return value;
            }

        }

        public bool SetValue(string _configKey, string _configValue)
        {
            try
            {
                string value;
                if (!mDict.TryGetValue(_configKey, out value))
                {
                    // Memory is updated before the save. If SaveConfigOneItem throws, the
                    // dictionary keeps the new value while the table does not, and the method
                    // returns false.
                    mDict.Add(_configKey, _configValue);
                    SaveConfigOneItem(_configKey, _configValue);
                }
                else
                {
                    // 2017-10-10 VALUE 생각남 : 동일한 value 면 UI 에서 call 하더라도 DB 액세스 할 필요 없음
                    if (value != _configValue)
                    {
                        mDict[_configKey] = _configValue;
                        SaveConfigOneItem(_configKey, _configValue);
                    }
                }
                return true;
            }
            catch (Exception ee)
            {
                // Errors are shown to the user and reported only through the false return, not
                // rethrown.
                MessageBox.Show(ee.Message, "SetValue");
                return false;
            }
        }

        // ===================================================================

        private void DeleteConfigOneItem(string _configKey)
        {
            StringBuilder whereTemp = new StringBuilder();
            whereTemp.Append("DELETE FROM user_config");
            whereTemp.AppendFormat(" WHERE user_code = {0}", m_userCode);
            whereTemp.AppendFormat(" AND menu_name = '{0}'", m_db.AddSlashes(m_menuName));
            whereTemp.AppendFormat(" AND config_key = '{0}'", m_db.AddSlashes(_configKey));
            m_db.ExecuteNonQuery(whereTemp.ToString());
            return;
        }

        public void DeleteKey(string _configKey)
        {
            try
            {
                // Only keys present in memory, whether loaded or cached, are deleted. Any other
                // key's row stays in the table.
                if (!mDict.ContainsKey(_configKey))
                {
                    return;
                }
                else
                {
                    mDict.Remove(_configKey);

                    DeleteConfigOneItem(_configKey);
                }
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box. By then the key is already gone from memory
                // even if the DELETE failed.
                MessageBox.Show(ex.Message, "DeleteKey");
            }
        }

    }
}
