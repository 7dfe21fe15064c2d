using System;
using System.Data;
using System.Windows;
using MjLib.DB;
using J3Main.BaseClasses;

namespace J3Main.DbObject
{
    /// <summary>
    /// 거래처별 직원(연락처) : 거래처(ccode)마다 순번(seq)으로 구분
    /// </summary>
    class CustomerContactTable : TableBase
    {
        private const string TABLE_NAME = "customer_contact";
        private const string CODE_FIELD = "seq";

        public CustomerContactTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true, "ccode", true)
        {
        }

        public static string GetName(string _code, Database _db)
        {
            int seq;
            if (!int.TryParse(_code, out seq)) return string.Empty;

            return _db.ExecuteScalar(string.Format("SELECT name FROM {0} WHERE {1} = {2}", TABLE_NAME, CODE_FIELD, seq), false);
        }

        #region FindBox
        internal class DataFind : IFindBox
        {
            public Window GetFindWindow(object _parms)
            {
                return new CustomerContactFindWindow(_parms);
            }

            public FindWindowParamsBase GetFindParams()
            {
                return new CustomerContactFindWindow.Params("");
            }

            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                _code = _dtRow[CODE_FIELD].ToString();
                _name = _dtRow["name"].ToString();
            }

            public string GetNameByCode(string _code, Database _db)
            {
                return GetName(_code, _db);
            }
        }
        #endregion FindBox
    }
}
