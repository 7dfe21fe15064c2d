using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;

using MjLib;
using MjLib.DB;

namespace J3Main.Modules
{

    // 1. Quick Menu 를 통한 메뉴 형식은 LayOut 변동이 거의 없으니, 현재는 SettingGridLayoutClick() 를 통한
    //    Grid Layout 정보가 Memory 로 저장(기존 Setting DB 로부터 로드된 것을 수정함), DB 저장하지 않음
    // 2. 그래도 지속적으로 Grid Layout 을 수정할 필요가 있게 되면 App 종료시 혹은 2중 쓰기(Double Writing)
    //    을 통해 Memory 에서 부터 DB 로의 저장을 통해 유지할 수 있도록 한다.
    // 3. 경우에 따라 UI 가 GridLayoutUtil.SetGridLayout(GridData <-> GCfg.SetValue()) 에서만
    //    UI 상태를 알고 있는 Grid(기상청 예보 : 강수, 날씨) 이 Grid 를 SetValue 로 DB 에 저장할 수 있음, 
    //    다만 Double Writing 을 한다면 해당 Grid 의 UI 상태도 SetGridLayout 와 별도로 Memory 를 Update 하도록 GetValue() 함수도
    //    제공하여 Memory 상태와 SetGridLayout 을 관리해준다.

    // 주의) 2012-12-22 : 출고리스트 Main menu 만 하더라도 Lookup 된 대리점 거래처여도 대리점 외상수금이 되는 Master 에서는 
    //  딱 그  Lookup 된 ID 정보로 되지 않고 로긴한 대리점 거래처 정보로 세팅되므로 Query 정보가 다른건 이해하나, Grid Layout 
    //  저장은 제공해주지 않으면 혼돈이 되므로 현 방식으로 유지

    /// <summary>
    /// Same pattern as UserConfig, but it works on user_grid_config, keyed by grid_name, and
    /// holds layout XML that is compressed in the database.
    /// </summary>
    public class UserGridConfig : IConfigManager
    {
        Database m_db;

        int m_userCode;
        string m_menuName;
        /// <summary>
        /// Grid name to plain layout XML for this user and menu, loaded once in the constructor.
        /// </summary>
        Dictionary<string, string> mDict = new Dictionary<string, string>();

        public UserGridConfig(Database _db, int _userCode, string _menuName)
        {
            m_db = _db;
            m_userCode = _userCode;
            m_menuName = _menuName;

            LoadConfig();
        }
        public string GetID() { return m_menuName; }


        private void LoadConfig()
        {
            string tGridName = string.Empty;
            string tLayoutXml = string.Empty;

            string sql = string.Format(
                  "SELECT grid_name, layout_xml FROM user_grid_config"
                + " WHERE user_code = {0} AND menu_name = '{1}'"
                , m_userCode, m_db.AddSlashes(m_menuName));

            DataTable tDtbl = m_db.GetDataTable(sql, true, false);
            foreach (DataRow row in tDtbl.Rows)
            {
                tGridName = row["grid_name"].ToString();
                tLayoutXml = row["layout_xml"].ToString();
                // 2017-09-19
                if (tLayoutXml != string.Empty)
                {
                    // Layouts are stored zipped as Base64. An empty value is stored as is and
                    // skipped here, so an empty layout round-trips as empty.
                    tLayoutXml = CompressUtil.UnZipFromBase64String(tLayoutXml);
                }
                // A repeated grid_name throws on Add and stops loading.
                mDict.Add(tGridName, tLayoutXml);
            }
            tDtbl.Dispose(); return;
        }

        private void SaveConfigOneItem(string _gridName, string _layoutXml)
        {
            // Mirrors the load side: only non-empty XML is zipped, so callers always see plain
            // XML.
            string zipData = _layoutXml == string.Empty ? string.Empty 
                : CompressUtil.ZipToBase64String(_layoutXml);

            StringBuilder whereTemp = new StringBuilder();
            whereTemp.AppendFormat("user_code={0}", m_userCode);
            whereTemp.AppendFormat(" AND menu_name='{0}'", m_db.AddSlashes(m_menuName));
            whereTemp.AppendFormat(" AND grid_name='{0}'", m_db.AddSlashes(_gridName));

            // The existence check and the UPDATE share this WHERE, so both match on user_code,
            // menu_name and grid_name.
            string where = whereTemp.ToString();

            // 2017-10-10 만일 UPDATE 시 한 두번째 쿼리 동작을 넣을 경우 : WebExcptuin 발생이 된다면 CookieContainer 가
            // 제대로 만들어지고('a=b') UPDATE 된 DB 에 대한 SELECT 를 못하는 현상이 생기는 듯 함. 될수 있으면 INSERT OR UPDATE
            // 쿼리수행을 62 초 이내에 1번만 하도록 해야 함
            if (m_db.IsExistRow("user_grid_config", where))
            {
                whereTemp.Clear();
                whereTemp.Append("UPDATE user_grid_config SET");
                whereTemp.AppendFormat(" layout_xml = '{0}'", zipData);
                whereTemp.Append(", data_updated = NOW()");
                whereTemp.AppendFormat(" WHERE {0}", where);
                m_db.ExecuteNonQuery(whereTemp.ToString());
            }
            else
            {
                whereTemp.Clear();
                whereTemp.Append("INSERT INTO user_grid_config (");
                whereTemp.Append("user_code, menu_name, grid_name, layout_xml");
                whereTemp.Append(") VALUES (");
                whereTemp.AppendFormat(" {0}", m_userCode);
                whereTemp.AppendFormat(", '{0}'", m_db.AddSlashes(m_menuName));
                whereTemp.AppendFormat(", '{0}'", m_db.AddSlashes(_gridName));
                whereTemp.AppendFormat(", '{0}'", zipData);
                whereTemp.Append(")");
                m_db.ExecuteNonQuery(whereTemp.ToString());
            }
        }


        // ===================================================================
        // API - 자세한 API 사용은 App.cs 에 초기에 Set, Get 으로 테스트 해 볼 것
        // ===================================================================
        public string GetValue(string _gridName, string _defaultLayoutXml)
        {
            string value;
            if (!mDict.TryGetValue(_gridName, out value))
            {
                // The default stays in memory only. No row is written until SetValue.
                mDict.Add(_gridName, _defaultLayoutXml);
                return _defaultLayoutXml;
            }
            else
            {
                return value;
            }
        }

        public bool SetValue(string _gridName, string _layoutXml)
        {
            try
            {
                // 2017-10-10 VALUE 생각남 : 동일한 value 면 UI 에서 call 하더라도 DB 액세스 할 필요 없음

                string value;
                if (!mDict.TryGetValue(_gridName, out value))
                {
                    // Caching before saving means a save that throws, such as on access denied, is
                    // not repeated for the same layout. Later calls find it unchanged and skip the
                    // database.
                    mDict.Add(_gridName, _layoutXml);
                    // 2018-08-13 CRM 의 GRID Layout 저장이 AccessDenied 의 경우 오류를 발생시키는 Exception 으로,
                    // 현상은 첫s 시 AccessDenied 가 되고 계속 Grid 를 선택할 때마다 SQL 액세스 및 Exception 이 발생
                    SaveConfigOneItem(_gridName, _layoutXml);
                }
                else
                {
                    if (value != _layoutXml)
                    {
                        // On change the same order holds: memory first, then the save.
                        mDict[_gridName] = _layoutXml;
                        // 2018-08-13
                        SaveConfigOneItem(_gridName, _layoutXml);
                    }
                }

                return true;
            }
            catch (Exception ee)
            {
                // Errors go to a message box and return false, so callers keep running.
                MessageBox.Show(ee.Message, "SetValue");
                return false;
            }
        }

        // ===================================================================

        private void DeleteConfigOneItem(string _gridName)
        {
            StringBuilder whereTemp = new StringBuilder();
            whereTemp.Append("DELETE FROM user_grid_config");
            whereTemp.AppendFormat(" WHERE user_code = {0}", m_userCode);
            whereTemp.AppendFormat(" AND menu_name = '{0}'", m_db.AddSlashes(m_menuName));
            whereTemp.AppendFormat(" AND grid_name = '{0}'", m_db.AddSlashes(_gridName));
            m_db.ExecuteNonQuery(whereTemp.ToString());
            return;
        }

        public void DeleteKey(string _gridName)
        {
            try
            {
                // Only cached grids are deleted from the database. An uncached name is ignored.
                if (!mDict.ContainsKey(_gridName))
                {
                    return;
                }
                else
                {
                    // The memory entry goes before the DELETE, so a failed DELETE leaves the row
                    // to come back on the next load.
                    mDict.Remove(_gridName);

                    DeleteConfigOneItem(_gridName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DeleteKey");
            }
        }

    }
}
