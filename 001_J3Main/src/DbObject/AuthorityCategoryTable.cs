/*
 * Describes how to fill a combo box from authority_category: the code is the stored value, each
 * entry is shown as "[code] name", and rows are sorted by code.
 */
using MjLib.DB;

namespace J3Main.DbObject
{
    class AuthorityCategoryTable
    {
        const string TABLE_NAME = "authority_category";
        const string CODE_FIELD = "code";
        public static Modules.FillComboBoxUtil.FillComboBoxData GetFillComboBoxData()
        {
            var filler = new Modules.FillComboBoxUtil.FillComboBoxData();
            filler.TableName = TABLE_NAME;
            filler.ValueField = CODE_FIELD;
            filler.DisplayField = "name";
            filler.SqlSelect = "CONCAT('[', code, '] ', name) AS name";
            filler.SqlOrderBy = CODE_FIELD;

            return filler;
        }
    }
}
