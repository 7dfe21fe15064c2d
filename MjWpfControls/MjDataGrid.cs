using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using MjLib;

namespace MjWpfControls
{
    /// <summary>The maker's grid: a DevExpress GridControl that keeps its column layout through the IConfigManager
    /// handed to SetMjStyle, formats its number columns, adds footer summaries and subtotal rows, and prints.</summary>
    public partial class MjDataGrid : GridControl
    {
        [Flags]
        public enum MjDataGridStyle
        {
            Default = 0,
            /// <summary>Several rows can be selected (checked) at once.</summary>
            MultiSelect = 1,
            /// <summary>The group panel is shown.</summary>
            GroupPanel = 2,
            /// <summary>A list to read or pick from: the view is not editable, so a typed key searches the list (a column
            /// that its screen edits says AllowEditing True).</summary>
            ReadOnly = 4,
            // The names the screens use: the grid's own look unless they name one of the above.
            ALL_EXCEPT_HIERARCHY_ROW = Default, ALL_IM = Default, AutoAll = Default, BASIC4 = Default, COPY = Default,
            CUSTOM_FOOTER_FIXED_TOTAL = Default, ClickableSort = Default, CustomColumnChooser = Default,
            DEFAULT = Default, DEFAULT_EDIT = Default, DELETE_IF = Default, DETAIL = Default, DETAIL_EDIT = Default,
            EDIT = Default, ENABLE_READONLY = Default, EditView = Default, Editable = Default,
            EditableProtectRowStatus = Default, FixedTotalSummary = Default, GRID_DEFAULT = Default,
            GRID_UPDATE_GRID_SUMMARY = Default, HeaderInFixedTwoBand = Default, INDICATOR_USE = Default,
            JG_Subject_List = Default, MAIN_ADD_COLUMN_STYLE_ADD_MODIFY = Default,
            MAIN_SUB = Default, MODE4 = Default, MasterDetail = Default, NO4 = Default,
            NORMAL = Default, NO_CHECKBOX = Default, Normal = Default, NormalWithDetails = Default, NotDelete = Default,
            Nothing = Default, Original = Default, Print = Default, QUERY = Default, READY_STOCKOUT = Default,
            ROW_NUMBERS_ONLY = Default, Report = Default, Reporting = Default,
            SALE_SPREAD_EDITABLE_HIDE_COLUMN_STYLE = Default, SHOW_ROWNUM = Default,
            STANDARD_EDIT = Default, STYLE_DETAIL = Default, SUM = Default,
            ShowAll = Default, SmallHeadBand = Default, Static = Default, 예당라인 = Default,
            MjBasicWithCheckBox = MultiSelect, RowIndexWithCheckBox = MultiSelect, RowNumberCheckBox = MultiSelect,
            // The read-only lists and the find windows' lists (ProductFindWindow, CustomersFindWindow, AcntFindWindow...).
            READ = ReadOnly, READONLY = ReadOnly, READ_MODE = ReadOnly, READ_MODE_FROZEN_WITH_COMMA = ReadOnly,
            READ_ONLY = ReadOnly, READ_ONLY_NO_CHECKBOX = ReadOnly, ReadOnlyForm = ReadOnly, ReadOnlyStyle = ReadOnly,
            ReadOnlyView = ReadOnly, VIEW = ReadOnly, ViewOnly = ReadOnly, SQL_VIEW = ReadOnly,
            Common2 = ReadOnly, ListSearch = ReadOnly, MS_SEARCH = ReadOnly, Popup = ReadOnly, PriceFind = ReadOnly,
            SEARCH_FORM_COMMON = ReadOnly, SINGLE_SELECT = ReadOnly, SelectRow = ReadOnly, SelectRow_FixOff = ReadOnly,
            SingleSelectWithNumber = ReadOnly,
            MULTIROWSELECT_NO_EDIT = MultiSelect | ReadOnly, SINGLE_MULTI_SELECT = MultiSelect | ReadOnly,
            // A sales list whose checked rows are acted on together (ProductWasteManageUC's 폐기 and selected count).
            SALE = MultiSelect,
            // Grouped rows of which the selected ones are acted on together (StockMoveReceiptUC's publish and print).
            GROUP_CNT_VISIBLE = GroupPanel | MultiSelect,
        }

        /// <summary>The footer summary SetMjStyle adds: a row count in the first column; or, while the screen adds no
        /// footer item itself, a sum (an average) under each column the screen formats as a number.</summary>
        public enum CustomSummaryType
        {
            None = 0, NONE = None, 없음 = None,
            Count = 1, OnlyCount = Count, RECORD_COUNT = Count, DataCount = Count, COUNT_RECORD = Count, CLICKED_AMOUNT_COUNT = Count,
            Sum = 2, SUM = Sum, SumOnly = Sum, SALE = Sum, SELECTED_SUM = Sum, MANUAL = Sum,
            Average = 3, AVG = Average,
        }

        /// <summary>Whether the column of a field is one that Enter stops on.</summary>
        public delegate bool IsTabStopColumnDelegate(string fieldName);

        /// <summary>How the column headers are drawn (by the view).</summary>
        public enum HeaderShowMethods { Default, Dev }

        /// <summary>Formats the views name for quantity and price columns.</summary>
        public const string QTY_FORMAT = "#,##0.#####", PRICE_FORMAT = "#,##0.#####";

        public static readonly DependencyProperty IsTextSearchEnabledProperty = DependencyProperty.Register("IsTextSearchEnabled", typeof(bool), typeof(MjDataGrid));
        public static readonly DependencyProperty AllowColumnMenuProperty = DependencyProperty.Register("AllowColumnMenu", typeof(bool), typeof(MjDataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty HeaderShowMethodProperty = DependencyProperty.Register("HeaderShowMethod", typeof(HeaderShowMethods), typeof(MjDataGrid));
        public static readonly DependencyProperty IsPrintLandscapeProperty = DependencyProperty.Register("IsPrintLandscape", typeof(bool), typeof(MjDataGrid));

        IConfigManager m_cfg;
        FrameworkElement m_owner;
        string m_defaultLayout;
        string m_searchText = string.Empty;
        int m_lastTyped;
        CustomSummaryType m_numberFooter;
        readonly System.Collections.Generic.List<GridSummaryItem> m_numberFooterItems = new System.Collections.Generic.List<GridSummaryItem>();
        readonly System.Collections.Generic.Dictionary<string, string> m_numberFormats = new System.Collections.Generic.Dictionary<string, string>();
        int m_footerDataRows;

        /// <summary>Typing in the grid moves to the row whose current-column text starts with what was typed.</summary>
        public bool IsTextSearchEnabled { get => (bool)GetValue(IsTextSearchEnabledProperty); set => SetValue(IsTextSearchEnabledProperty, value); }
        /// <summary>Whether the column headers' menu may open (drawn by the view).</summary>
        public bool AllowColumnMenu { get => (bool)GetValue(AllowColumnMenuProperty); set => SetValue(AllowColumnMenuProperty, value); }
        public HeaderShowMethods HeaderShowMethod { get => (HeaderShowMethods)GetValue(HeaderShowMethodProperty); set => SetValue(HeaderShowMethodProperty, value); }
        /// <summary>Printouts go landscape even when their content does not ask for it.</summary>
        public bool IsPrintLandscape { get => (bool)GetValue(IsPrintLandscapeProperty); set => SetValue(IsPrintLandscapeProperty, value); }

        /// <summary>True while the Enter key is down in the grid.</summary>
        public bool IsEnterKeyPressed { get; private set; }

        public MjDataGrid() { CustomSummary += OnCustomSummary; }

        // ---- style and layout ----

        /// <summary>Sets the grid up for a screen: the layout the user saved for this grid (its Name) in <paramref name="cfg"/>
        /// is restored (MjSaveLayout saves it again), and the style and footer summary are applied.</summary>
        public void SetMjStyle(IConfigManager cfg, FrameworkElement owner, MjDataGridStyle style = MjDataGridStyle.Default,
            CustomSummaryType summaryType = CustomSummaryType.None, bool showCustomSummary = false, MjDataGridStyleBuilder builder = null)
        {
            m_cfg = cfg;
            m_owner = owner;
            if (View == null) View = new TableView();
            if ((style & MjDataGridStyle.MultiSelect) != 0 && SelectionMode == MultiSelectMode.None) SelectionMode = MultiSelectMode.MultipleRow;
            if ((style & MjDataGridStyle.GroupPanel) != 0 && View is GridViewBase gv) gv.ShowGroupPanel = true;
            if ((style & MjDataGridStyle.ReadOnly) != 0) { View.AllowEditing = false; IsTextSearchEnabled = true; }
            if (builder != null && builder.DefaultFontSzie > 0) FontSize = builder.DefaultFontSzie;
            var first = VisibleColumns().FirstOrDefault();
            if (summaryType == CustomSummaryType.Count && first != null)
                TotalSummary.Add(new GridSummaryItem { FieldName = first.FieldName, SummaryType = SummaryItemType.Count, DisplayFormat = "{0:N0}건" });
            if (showCustomSummary || summaryType != CustomSummaryType.None) View.ShowTotalSummary = true;
            bool screenFooter = TotalSummary.Except(m_numberFooterItems).Any();
            m_numberFooter = !screenFooter && (summaryType == CustomSummaryType.Sum || summaryType == CustomSummaryType.Average) ? summaryType : CustomSummaryType.None;
            foreach (var number in m_numberFormats) AddNumberFooter(number.Key, number.Value);
            m_defaultLayout = LayoutXml();
            if (cfg != null) RestoreLayout(cfg.GetValue(LayoutKey, string.Empty));
        }

        public void SetMjStyle(IConfigManager cfg, FrameworkElement owner, MjDataGridStyle style, MjDataGridStyleBuilder builder,
            bool showCustomSummary = false, CustomSummaryType? summaryType = null)
            => SetMjStyle(cfg, owner, style, summaryType ?? CustomSummaryType.None, showCustomSummary, builder);

        /// <summary>Saves the columns' widths, order and visibility in the IConfigManager given to SetMjStyle.</summary>
        public void MjSaveLayout() => m_cfg?.SetValue(LayoutKey, LayoutXml());

        /// <summary>Puts the columns back as the view first had them.</summary>
        public void RestoreDefaultLayout() { if (m_defaultLayout != null) RestoreLayout(m_defaultLayout); }

        string LayoutKey => string.IsNullOrEmpty(Name) ? "MjDataGrid" : Name;

        string LayoutXml() => GridText.LayoutToXml(Columns.Select(c => new ColumnLayout { FieldName = c.FieldName, Width = c.Width, VisibleIndex = c.VisibleIndex, Visible = c.Visible }));

        void RestoreLayout(string xml)
        {
            foreach (var saved in GridText.LayoutFromXml(xml))
            {
                var col = Columns[saved.FieldName];
                if (col == null) continue;
                col.Width = saved.Width;
                col.VisibleIndex = saved.VisibleIndex;
                col.Visible = saved.Visible;
            }
        }

        System.Collections.Generic.IEnumerable<GridColumn> VisibleColumns()
            => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ThenBy(c => Columns.IndexOf(c));

        // ---- columns ----

        /// <summary>Shows the field's numbers right aligned with up to <paramref name="decimals"/> places (always that many when
        /// <paramref name="isFixedPoint"/>), zero as blank when <paramref name="isHideZero"/>, thousands separated when <paramref name="useComma"/>.
        /// Under a Sum or Average summary type of SetMjStyle the footer totals (averages) the field the same way, while the
        /// screen adds no footer item itself.</summary>
        public void SetColumnTypeNumber(string fieldName, int decimals, bool isFixedPoint = false, bool isHideZero = false, bool useComma = true)
        {
            string format = NumericText.FormatString(decimals, isFixedPoint, isHideZero, useComma);
            SetColumnFormat(fieldName, format);
            m_numberFormats[fieldName] = format;
            AddNumberFooter(fieldName, format);
        }

        void AddNumberFooter(string fieldName, string format)
        {
            if (m_numberFooter == CustomSummaryType.None || Columns[fieldName] == null || m_numberFooterItems.Any(s => s.FieldName == fieldName)) return;
            var item = new GridSummaryItem { FieldName = fieldName, SummaryType = SummaryItemType.Custom, DisplayFormat = "{0:" + format + "}", ShowInColumn = fieldName };
            m_numberFooterItems.Add(item);
            TotalSummary.Add(item);
        }

        /// <summary>Shows the field's rates (12.5 is 12.5%) with a percent sign.</summary>
        public void SetColumnTypePercent(string fieldName, int decimals = 2)
            => SetColumnFormat(fieldName, NumericText.FormatString(decimals) + "'%'");

        void SetColumnFormat(string fieldName, string format)
        {
            var col = Columns[fieldName];
            if (col == null) return;
            col.EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
            { DisplayFormat = format, HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Right };
        }

        public void SetColumnHidden(string fieldName, bool hidden)
        {
            var col = Columns[fieldName];
            if (col == null) return;
            col.Visible = col.ShowInColumnChooser = col.AllowPrinting = !hidden;
        }

        /// <summary>The first visible column, in the order shown, that Enter stops on.</summary>
        public GridColumn GetFirstTabColumn(IsTabStopColumnDelegate isTabStopColumn) => VisibleColumns().FirstOrDefault(c => isTabStopColumn(c.FieldName));

        // ---- summaries ----

        /// <summary>A footer summary of the field, shown with <paramref name="decimals"/> places ("합계: " before it
        /// when <paramref name="withCaption"/>) under its own column or <paramref name="showInColumn"/>.</summary>
        public void AddTotalSummary(string fieldName, int decimals, SummaryItemType type = SummaryItemType.Sum, bool withCaption = true, string showInColumn = null)
        {
            // The screen's own footer takes the place of the one SetMjStyle's summary type puts under the number columns.
            m_numberFooter = CustomSummaryType.None;
            foreach (var own in m_numberFooterItems) TotalSummary.Remove(own);
            m_numberFooterItems.Clear();
            TotalSummary.Add(new GridSummaryItem { FieldName = fieldName, SummaryType = type, DisplayFormat = SummaryFormat(decimals, withCaption), ShowInColumn = showInColumn ?? fieldName });
            if (View != null) View.ShowTotalSummary = true;
        }

        /// <summary>A sum of the field in each group row.</summary>
        public void AddGroupSummary(string fieldName, int decimals, bool withCaption = true)
            => GroupSummary.Add(new GridSummaryItem { FieldName = fieldName, SummaryType = SummaryItemType.Sum, DisplayFormat = SummaryFormat(decimals, withCaption), ShowInColumn = fieldName });

        // A Custom footer totals the field over the data rows shown, leaving out the subtotal rows added to the report;
        // the Average footer of the number columns divides that by the data rows.
        void OnCustomSummary(object sender, CustomSummaryEventArgs e)
        {
            if (e.SummaryProcess == CustomSummaryProcess.Start) { e.TotalValue = 0m; m_footerDataRows = 0; }
            else if (e.SummaryProcess == CustomSummaryProcess.Calculate)
            {
                e.TotalValue = SubTotalRows.AddToCustomFooter((decimal)e.TotalValue, e.Row, e.FieldValue);
                m_footerDataRows += (int)SubTotalRows.AddToCustomFooter(0m, e.Row, 1);   // one for a data row, none for a total row
            }
            else if (m_numberFooter == CustomSummaryType.Average && e.Item is GridSummaryItem item && m_numberFooterItems.Contains(item))
                e.TotalValue = m_footerDataRows == 0 ? null : (object)((decimal)e.TotalValue / m_footerDataRows);
        }

        static string SummaryFormat(int decimals, bool withCaption) => (withCaption ? "합계: " : "") + "{0:" + NumericText.FormatString(decimals) + "}";

        // ---- subtotal rows (see SubTotalRows) ----

        public void AddSubTotalRowSingleIndicate(System.Data.DataTable table, string groupField, string[] sumFields, string title, string titleField)
            => AddSubTotals(table, new[] { groupField }, sumFields, title, new[] { titleField });

        public void AddSubTotalRowSingleIndicate(System.Data.DataTable table, string groupField, string[] sumFields, string title, string[] titleFields)
            => AddSubTotals(table, new[] { groupField }, sumFields, title, titleFields);

        public void AddSubTotalRowMutliIndicate(System.Data.DataTable table, string[] groupFields, string[] sumFields, string title, string titleField)
            => AddSubTotals(table, groupFields, sumFields, title, new[] { titleField });

        /// <summary>Appends the grand total of every data row (<paramref name="groupField"/> does not narrow it: the total spans all groups).</summary>
        public void AddGrandTotalSummaryRow(System.Data.DataTable table, string groupField, string[] sumFields, string title, string titleField)
        {
            BeginDataUpdate();
            SubTotalRows.AddGrandTotal(table, sumFields, title, new[] { titleField });
            EndDataUpdate();
        }

        void AddSubTotals(System.Data.DataTable table, string[] groupFields, string[] sumFields, string title, string[] titleFields)
        {
            BeginDataUpdate();
            SubTotalRows.AddSubTotals(table, groupFields, sumFields, title, titleFields);
            EndDataUpdate();
        }

        // ---- focus, keys and selection ----

        /// <summary>The value of the focused cell.</summary>
        public object GetFocusedValue() => View == null || CurrentColumn == null ? null : GetCellValue(View.FocusedRowHandle, CurrentColumn);

        /// <summary>In a column's Validate handler: keeps the validated cell current and clears its error, so that an
        /// Enter which closed the editor without a value does not leave the cell in error.</summary>
        public void StayCurrentCell(GridCellValidationEventArgs e)
        {
            e.IsValid = true;
            e.ErrorContent = null;
            if (View != null) View.FocusedRowHandle = e.RowHandle;
            CurrentColumn = e.Column;
        }

        /// <summary>In a CurrentItemChanged handler: moving to another row (without Ctrl or Shift) selects that row alone.</summary>
        public void RowChangedSelection(CurrentItemChangedEventArgs e)
        {
            if (View == null || (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0) return;
            BeginSelection();
            UnselectAll();
            SelectItem(View.FocusedRowHandle);
            EndSelection();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) IsEnterKeyPressed = true;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) IsEnterKeyPressed = false;
            base.OnPreviewKeyUp(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            IsEnterKeyPressed = false;
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (!IsTextSearchEnabled || View == null || CurrentColumn == null || View.ActiveEditor != null || string.IsNullOrEmpty(e.Text)) return;
            if (unchecked(Environment.TickCount - m_lastTyped) > 1000) m_searchText = string.Empty;
            m_lastTyped = Environment.TickCount;
            m_searchText += e.Text;
            var handles = Enumerable.Range(0, VisibleRowCount).Select(GetRowHandleByVisibleIndex).ToList();
            int i = ItemSearch.Find(handles.Select(h => IsGroupRowHandle(h) ? null : GetCellValue(h, CurrentColumn)?.ToString()).ToList(), m_searchText, MjTextSearchMode.StartsWith);
            if (i >= 0) { View.FocusedRowHandle = handles[i]; e.Handled = true; }
        }
    }

    /// <summary>The look SetMjStyle gives a grid on a touch screen: its font size (the row height is the view's drawing).</summary>
    public class MjDataGridStyleBuilder
    {
        public double DefaultRowHeight { get; set; }
        public double DefaultFontSzie { get; set; }
    }
}
