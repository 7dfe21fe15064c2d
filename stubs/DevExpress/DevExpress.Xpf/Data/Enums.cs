// Stand-in for DevExpress v15.2 (DevExpress.Data and DevExpress.Utils enumerations), written from the client's callers.
namespace DevExpress.Data
{
    public enum SummaryItemType { None, Sum, Min, Max, Count, Average, Custom }
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}
