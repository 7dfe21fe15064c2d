/*
 * Reads the bank table: it looks up a bank's alias by its code and describes a combo-box source
 * that lists banks by alias in code order.
 */
using static J3Main.Modules.FillComboBoxUtil;
using MjLib.DB;
using System;
using System.Data;
using System.Linq;

namespace J3Main.DbObject
{
    class BankTable : TableBase
    {
        public const int CODE_MIN = 1;
        public const int CODE_MAX = 9999;

        public const string TABLE_NAME = "bank";
        public const string CODE_FIELD = "code";

        public BankTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
        {
        }

        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            return true;
        }

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }

        public static string GetName(string _code, Database _db)
        {
            // Returns the bankalias column rather than a name column. The code is escaped and
            // quoted as a string literal.
            string sql = string.Format("select bankalias from {0} where code = '{1}'", TABLE_NAME, EscapeSqlValue(_code));

            return _db.ExecuteScalar(sql, false);
        }

        public static FillComboBoxData GetFillComboBoxData()
        {
            var data = new FillComboBoxData();
            data.TableName = TABLE_NAME;
            data.ValueField = "code";
            // Users pick a bank by its alias, while the stored value is the code.
            data.DisplayField = "bankalias";
            data.SqlOrderBy = "code";

            return data;
        }

        static string EscapeSqlValue(string _value)
        {
            // Doubles backslashes and single quotes; null is treated as an empty string.
            return (_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
