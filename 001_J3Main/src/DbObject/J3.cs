/*
 * Holds compile-time string constants naming the current-stock, stock-move and stock-move-plan
 * tables and the columns they use; there is no state or logic.
 */
namespace J3Main.DbObject
{
    /// <summary>
    /// 테이블/컬럼 이름 상수 (재고이동, 현재고)
    /// </summary>
    static class J3
    {
        /// <summary>
        /// Being const, each value is copied into any assembly that references it at build time, so
        /// renaming one needs those callers rebuilt as well.
        /// </summary>
        public const string TABLE_STOCK_CURRENT = "stock_current";
        public const string TABLE_STOCK_MOVE = "stock_move";
        public const string TABLE_STOCK_MOVE_PLAN = "stock_move_plan";

        public const string COL_NIDX = "nidx";
        public const string COL_UNAME = "uname";
        public const string COL_DEALDATE = "dealdate";
        public const string COL_OCODE_O = "ocode_o";
        public const string COL_OCODE_I = "ocode_i";
        public const string COL_SCODE_O = "scode_o";
        public const string COL_SCODE_I = "scode_i";
        public const string COL_PCODE = "pcode";
        public const string COL_QTY_BOX = "qty_box";
        public const string COL_QTY_EA = "qty_ea";
        public const string COL_QTY = "qty";
        public const string COL_PRICE = "price";
        public const string COL_REMARKS = "remarks";
        public const string COL_DATA_CREATOR = "data_creator";
        public const string COL_DATA_UPDATER = "data_updater";
    }
}
