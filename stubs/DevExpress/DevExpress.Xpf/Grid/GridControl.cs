// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Grid.GridControl), written from the client's callers.
// It keeps the rows of its ItemsSource, row handles (list indexes; group rows negative), sorting by the columns'
// SortOrder (through CustomColumnSort where the grid hooks it), grouping by GroupIndex, FilterString (through
// DataView.RowFilter), focus and selection, reads and writes cell values in the rows themselves, and computes the total
// and group summaries over the data rows shown. It draws: its template (set in code) shows its View, which draws
// the rows, cells, editors and footer with WPF's own DataGrid (see GridPresenter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Data;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row, MultipleRow, Cell }
    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld, RemoveOld }

    public abstract class DataControlBase : Control
    {
        public static readonly RoutedEvent CurrentItemChangedEvent = EventManager.RegisterRoutedEvent("CurrentItemChanged", RoutingStrategy.Direct, typeof(CurrentItemChangedEventHandler), typeof(DataControlBase));
        public event CurrentItemChangedEventHandler CurrentItemChanged { add { AddHandler(CurrentItemChangedEvent, value); } remove { RemoveHandler(CurrentItemChangedEvent, value); } }
    }

    [ContentProperty("Columns")]
    public class GridControl : DataControlBase
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(DataViewBase), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged((DataViewBase)e.OldValue, (DataViewBase)e.NewValue)));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(MultiSelectMode), typeof(GridControl),
            new PropertyMetadata(MultiSelectMode.None, (d, e) => ((GridControl)d).OnColumnsChanged()));
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(AutoGenerateColumnsMode), typeof(GridControl));
        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register("FilterString", typeof(string), typeof(GridControl),
            new PropertyMetadata(string.Empty, (d, e) => ((GridControl)d).RefreshData()));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnCurrentItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty CurrentColumnProperty = DependencyProperty.Register("CurrentColumn", typeof(GridColumn), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnCurrentColumnChanged((GridColumn)e.NewValue)));

        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Direct, typeof(SelectedItemChangedEventHandler), typeof(GridControl));
        public static readonly RoutedEvent CurrentColumnChangedEvent = EventManager.RegisterRoutedEvent("CurrentColumnChanged", RoutingStrategy.Direct, typeof(CurrentColumnChangedEventHandler), typeof(GridControl));
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Direct, typeof(GridSelectionChangedEventHandler), typeof(GridControl));

        public event SelectedItemChangedEventHandler SelectedItemChanged { add { AddHandler(SelectedItemChangedEvent, value); } remove { RemoveHandler(SelectedItemChangedEvent, value); } }
        public event CurrentColumnChangedEventHandler CurrentColumnChanged { add { AddHandler(CurrentColumnChangedEvent, value); } remove { RemoveHandler(CurrentColumnChangedEvent, value); } }
        public event GridSelectionChangedEventHandler SelectionChanged { add { AddHandler(SelectionChangedEvent, value); } remove { RemoveHandler(SelectionChangedEvent, value); } }
        public event GridColumnDataEventHandler CustomUnboundColumnData;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event CustomSummaryEventHandler CustomSummary;

        sealed class GroupRow { public int Parent = InvalidRowHandle; public object Value; public GridColumn Column; public List<int> Children = new List<int>(); }

        IList rows = new object[0];
        List<int> visible;
        HashSet<int> visibleSet;
        Dictionary<int, GroupRow> groups = new Dictionary<int, GroupRow>();
        Dictionary<int, int> parents = new Dictionary<int, int>();
        int selectionLock;

        // The grid shows its View (which draws the rows) inside a border.
        static GridControl()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var view = new FrameworkElementFactory(typeof(ContentPresenter));
            view.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ViewProperty));
            border.AppendChild(view);
            var template = new ControlTemplate(typeof(GridControl)) { VisualTree = border };
            template.Seal();
            TemplateProperty.OverrideMetadata(typeof(GridControl), new FrameworkPropertyMetadata(template));
            IsTabStopProperty.OverrideMetadata(typeof(GridControl), new FrameworkPropertyMetadata(false));
        }

        public GridControl()
        {
            Columns = new GridColumnCollection(this);
            Bands = new ObservableCollection<GridControlBand>();
            Bands.CollectionChanged += (s, e) =>
            {
                foreach (GridControlBand b in e.OldItems ?? new GridControlBand[0]) b.Owner = null;
                foreach (GridControlBand b in e.NewItems ?? new GridControlBand[0]) b.Owner = this;
            };
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += (s, e) =>
            {
                View?.Presenter?.Schedule();
                var changed = e.NewItems ?? e.OldItems;
                if (selectionLock == 0) RaiseSelectionChanged(changed?.Count == 1 ? rows.IndexOf(changed[0]) : InvalidRowHandle);
            };
            TotalSummary = new ObservableCollection<GridSummaryItem>();
            TotalSummary.CollectionChanged += (s, e) => View?.Presenter?.Invalidate(false);
            GroupSummary = new ObservableCollection<GridSummaryItem>();
        }

        // Focus given to the grid goes to its focused cell.
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) View?.Presenter?.FocusCell();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public AutoGenerateColumnsMode AutoGenerateColumns { get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public string FilterString { get => (string)GetValue(FilterStringProperty); set => SetValue(FilterStringProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public GridColumn CurrentColumn { get => (GridColumn)GetValue(CurrentColumnProperty); set => SetValue(CurrentColumnProperty, value); }
        public GridColumnCollection Columns { get; }
        public ObservableCollection<GridControlBand> Bands { get; }
        public ObservableCollection<object> SelectedItems { get; }
        public ObservableCollection<GridSummaryItem> TotalSummary { get; }
        public ObservableCollection<GridSummaryItem> GroupSummary { get; }

        // ---- rows and handles ----
        List<int> Visible => visible ?? (visible = BuildVisible());
        public int VisibleRowCount => Visible.Count;
        Dictionary<int, GroupRow> Groups { get { var _ = Visible; return groups; } }
        internal bool IsValidRowHandle(int rowHandle) { var _ = Visible; return visibleSet.Contains(rowHandle); }
        public bool IsGroupRowHandle(int rowHandle) => Groups.ContainsKey(rowHandle);
        public int GetRowHandleByVisibleIndex(int visibleIndex) => visibleIndex >= 0 && visibleIndex < Visible.Count ? Visible[visibleIndex] : InvalidRowHandle;
        internal int GetRowVisibleIndexByHandle(int rowHandle) => Visible.IndexOf(rowHandle);
        /// <summary>
        /// In this stub a data row's handle is its index in the source list, whatever the sorting
        /// or filter. In DevExpress, data row handles follow the order the rows are shown in, so
        /// once rows are sorted or filtered a handle and a list index differ.
        /// </summary>
        public int GetListIndexByRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count ? rowHandle : -1;
        public int GetRowHandleByListIndex(int listIndex) => listIndex >= 0 && listIndex < rows.Count ? listIndex : InvalidRowHandle;
        public object GetRowByListIndex(int listIndex) => listIndex >= 0 && listIndex < rows.Count ? rows[listIndex] : null;
        public object GetRow(int rowHandle) => GetRowByListIndex(GetListIndexByRowHandle(rowHandle));
        public object GetFocusedRow() => View == null ? null : GetRow(View.FocusedRowHandle);
        public int[] GetSelectedRowHandles() => SelectedItems.Select(r => rows.IndexOf(r)).Where(h => h >= 0).ToArray();

        public int GetParentRowHandle(int rowHandle)
        {
            if (Groups.TryGetValue(rowHandle, out var g)) return g.Parent;
            return parents.TryGetValue(rowHandle, out var p) ? p : InvalidRowHandle;
        }
        public int GetChildRowCount(int groupRowHandle) => Groups.TryGetValue(groupRowHandle, out var g) ? g.Children.Count : 0;
        public int GetChildRowHandle(int groupRowHandle, int childIndex) =>
            Groups.TryGetValue(groupRowHandle, out var g) && childIndex >= 0 && childIndex < g.Children.Count ? g.Children[childIndex] : InvalidRowHandle;
        public int GetDataRowHandleByGroupRowHandle(int groupRowHandle)
        {
            int h = groupRowHandle;
            while (IsGroupRowHandle(h)) h = GetChildRowHandle(h, 0);
            return h;
        }

        public object GetCellValue(int rowHandle, string fieldName) => GetCellValue(rowHandle, Columns[fieldName], fieldName);
        public object GetCellValue(int rowHandle, GridColumn column) => GetCellValue(rowHandle, column, column?.FieldName);

        object GetCellValue(int rowHandle, GridColumn column, string fieldName)
        {
            if (Groups.TryGetValue(rowHandle, out var g)) return g.Column?.FieldName == fieldName ? g.Value : null;
            int index = GetListIndexByRowHandle(rowHandle);
            if (index < 0) return null;
            if (column != null && column.UnboundType != UnboundColumnType.Bound)
            {
                var e = new GridColumnDataEventArgs(this, column, index, true, null);
                CustomUnboundColumnData?.Invoke(this, e);
                return e.Value;
            }
            return ReadField(rows[index], fieldName);
        }

        public void SetCellValue(int rowHandle, string fieldName, object value) => SetCellValue(rowHandle, Columns[fieldName], fieldName, value);
        public void SetCellValue(int rowHandle, GridColumn column, object value) => SetCellValue(rowHandle, column, column?.FieldName, value);

        void SetCellValue(int rowHandle, GridColumn column, string fieldName, object value)
        {
            int index = GetListIndexByRowHandle(rowHandle);
            if (index < 0) return;
            if (column != null && column.UnboundType != UnboundColumnType.Bound)
                CustomUnboundColumnData?.Invoke(this, new GridColumnDataEventArgs(this, column, index, false, value));
            else
                WriteField(rows[index], fieldName, value);
        }

        internal object GetListSourceFieldValue(int listIndex, string fieldName) => listIndex >= 0 && listIndex < rows.Count ? ReadField(rows[listIndex], fieldName) : null;

        // The type a cell of the column holds: the row's field type, an unbound column's type, else its value's.
        internal Type GetFieldType(int rowHandle, GridColumn column)
        {
            var row = GetRow(rowHandle);
            switch (column.UnboundType)
            {
                case UnboundColumnType.Integer: return typeof(int);
                case UnboundColumnType.Decimal: return typeof(decimal);
                case UnboundColumnType.DateTime: return typeof(DateTime);
                case UnboundColumnType.String: return typeof(string);
                case UnboundColumnType.Boolean: return typeof(bool);
                case UnboundColumnType.Bound:
                    var table = (row as DataRowView)?.Row.Table ?? (row as DataRow)?.Table;
                    if (table != null) return table.Columns.Contains(column.FieldName) ? table.Columns[column.FieldName].DataType : null;
                    var p = row == null || row is DataRowView ? null : TypeDescriptor.GetProperties(row).Find(column.FieldName, false);
                    if (p != null) return p.PropertyType;
                    break;
            }
            var value = GetCellValue(rowHandle, column);
            return value == null || value is DBNull ? null : value.GetType();
        }

        static object ReadField(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field)) return null;
            if (row is DataRowView drv) return drv.Row.Table.Columns.Contains(field) ? drv[field] : null;
            if (row is DataRow dr) return dr.Table.Columns.Contains(field) ? dr[field] : null;
            return TypeDescriptor.GetProperties(row).Find(field, false)?.GetValue(row);
        }

        static void WriteField(object row, string field, object value)
        {
            if (row == null || string.IsNullOrEmpty(field)) return;
            if (row is DataRowView drv) { if (drv.Row.Table.Columns.Contains(field)) drv[field] = value ?? DBNull.Value; return; }
            if (row is DataRow dr) { if (dr.Table.Columns.Contains(field)) dr[field] = value ?? DBNull.Value; return; }
            var p = TypeDescriptor.GetProperties(row).Find(field, false);
            if (p != null && !p.IsReadOnly) p.SetValue(row, value == null || p.PropertyType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
        }

        // ---- data source ----
        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (rows is IBindingList ob) ob.ListChanged -= OnListChanged;
            if (rows is INotifyCollectionChanged oc) oc.CollectionChanged -= OnCollectionChanged;
            rows = ToList(newValue);
            if (rows is IBindingList nb) nb.ListChanged += OnListChanged;
            else if (rows is INotifyCollectionChanged nc) nc.CollectionChanged += OnCollectionChanged;
            // Only AddNew generates columns here, and only for sources that are an ITypedList,
            // such as a DataView. DevExpress also generates columns in the KeepOld and RemoveOld
            // modes, and reads the item properties of other sources too.
            if (AutoGenerateColumns == AutoGenerateColumnsMode.AddNew && rows is ITypedList tl)
                foreach (PropertyDescriptor p in tl.GetItemProperties(null))
                    if (Columns[p.Name] == null) Columns.Add(new GridColumn { FieldName = p.Name, Header = p.Name });
            selectionLock++;
            SelectedItems.Clear();
            selectionLock--;
            Invalidate();
            // A reload leaves the old row first, then focuses the first row of the new source.
            if (View == null) { CurrentItem = null; return; }
            View.FocusedRowHandle = InvalidRowHandle;
            View.FocusedRowHandle = VisibleRowCount > 0 ? Visible[0] : InvalidRowHandle;
        }

        static IList ToList(object source)
        {
            switch (source)
            {
                case null: return new object[0];
                case DataTable t: return t.DefaultView;
                case DataSet s: return s.Tables.Count > 0 ? s.Tables[0].DefaultView : (IList)new object[0];
                case IListSource ls: return ls.GetList();
                case IList l: return l;
                case IEnumerable e: return e.Cast<object>().ToList();
                default: return new[] { source };
            }
        }

        // A changed value moves rows only when sorting, grouping or a filter depends on values; else only its row is redrawn.
        void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType >= ListChangedType.ItemChanged)
            {
                if (!string.IsNullOrWhiteSpace(FilterString) || Columns.Any(c => c.GroupIndex >= 0 || c.SortOrder != ColumnSortOrder.None)) Invalidate();
                else View?.Presenter?.RowChanged(e.NewIndex);
            }
            else OnRowsChanged();
        }
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnRowsChanged();

        void OnRowsChanged()
        {
            Invalidate();
            selectionLock++;
            var kept = new HashSet<object>(rows.Cast<object>());
            foreach (var r in SelectedItems.Where(r => !kept.Contains(r)).ToList()) SelectedItems.Remove(r);
            selectionLock--;
            if (View == null) return;
            // The focus stays on its row where the row is still there, else on the same place.
            int focused = CurrentItem == null ? -1 : rows.IndexOf(CurrentItem);
            if (focused < 0) focused = View.FocusedRowHandle;
            if (!IsValidRowHandle(focused))
            {
                int near = Math.Min(Math.Max(focused, 0), rows.Count - 1);
                focused = IsValidRowHandle(near) ? near : VisibleRowCount > 0 ? Visible[0] : InvalidRowHandle;
            }
            View.FocusedRowHandle = focused;
            CurrentItem = GetRow(focused);
        }

        public void RefreshData() { Invalidate(); if (View != null && !IsValidRowHandle(View.FocusedRowHandle)) OnRowsChanged(); }
        public void RefreshRow(int rowHandle) => View?.Presenter?.RowChanged(rowHandle);

        // The rows shown are worked out again when next asked, and the view redraws them.
        void Invalidate() { visible = null; View?.Presenter?.Invalidate(true); }
        internal void OnColumnsChanged() => View?.Presenter?.Invalidate(false);
        /// <summary>
        /// BeginDataUpdate does nothing in this stub, so each change made before EndDataUpdate
        /// still rebuilds and redraws the rows, and EndDataUpdate only refreshes. In DevExpress,
        /// updates are held back until EndDataUpdate.
        /// </summary>
        public void BeginDataUpdate() { }
        public void EndDataUpdate() => RefreshData();

        List<int> BuildVisible()
        {
            groups.Clear();
            parents.Clear();
            var data = Sort(Enumerable.Range(0, rows.Count).Where(PassesFilter().Invoke)).ToList();
            var groupCols = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            var result = new List<int>();
            AddGroups(result, data, groupCols, 0, InvalidRowHandle);
            visibleSet = new HashSet<int>(result);
            return result;
        }

        void AddGroups(List<int> result, List<int> data, List<GridColumn> groupCols, int level, int parent)
        {
            if (level >= groupCols.Count)
            {
                foreach (int h in data) { result.Add(h); if (parent != InvalidRowHandle) { parents[h] = parent; groups[parent].Children.Add(h); } }
                return;
            }
            var col = groupCols[level];
            // Groups are ordered ascending by their value here, whatever the grouping column's
            // SortOrder. In DevExpress, a grouped column's sort order also orders its group rows.
            foreach (var g in data.GroupBy(h => ReadField(rows[h], col.FieldName)).OrderBy(g => g.Key as IComparable, Comparer<IComparable>.Create(CompareKeys)))
            {
                int handle = -1 - groups.Count;
                groups[handle] = new GroupRow { Parent = parent, Value = g.Key, Column = col };
                if (parent != InvalidRowHandle) groups[parent].Children.Add(handle);
                result.Add(handle);
                AddGroups(result, g.ToList(), groupCols, level + 1, handle);
            }
        }

        // The data rows in the order of the sorted columns (by SortIndex, then column order); rows that compare equal keep
        // their list order. Where the grid hooks CustomColumnSort it is asked first for each pair (the client sets no
        // SortMode: its handlers pin a total row and leave the other pairs to the values); the grid reverses a
        // descending column's result.
        IEnumerable<int> Sort(IEnumerable<int> data)
        {
            var sorted = Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex).ToList();
            if (sorted.Count == 0) return data;
            return data.OrderBy(h => h, Comparer<int>.Create((a, b) =>
            {
                foreach (var col in sorted)
                {
                    object v1 = GetCellValue(a, col), v2 = GetCellValue(b, col);
                    var e = new CustomColumnSortEventArgs(col, a, b, v1, v2, col.SortOrder);
                    CustomColumnSort?.Invoke(this, e);
                    int r = e.Handled ? e.Result : CompareKeys(v1 as IComparable, v2 as IComparable);
                    if (r != 0) return col.SortOrder == ColumnSortOrder.Descending ? -r : r;
                }
                return 0;
            }));
        }

        static int CompareKeys(IComparable a, IComparable b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            try { return a.CompareTo(b); } catch (ArgumentException) { return string.CompareOrdinal(a.ToString(), b.ToString()); }
        }

        Func<int, bool> PassesFilter()
        {
            string filter = FilterString;
            // Where the source is not a DataView, this stub ignores the filter and lets every row
            // pass. DevExpress applies FilterString to any data source.
            if (string.IsNullOrWhiteSpace(filter) || !(rows is DataView dv)) return i => true;
            // The criteria the client writes ([field] op value, #date#, Like '..', is null, And/Or) read the same
            // as a DataView row filter once the brackets inside Like patterns are escaped.
            filter = Regex.Replace(filter, @"(?i)(\blike\s+)'((?:[^']|'')*)'", m => m.Groups[1].Value + "'" + Regex.Replace(m.Groups[2].Value, @"[\[\]\*]", "[$0]") + "'");
            var kept = new HashSet<DataRow>(new DataView(dv.Table, filter, null, DataViewRowState.CurrentRows).Cast<DataRowView>().Select(r => r.Row));
            return i => kept.Contains(((DataRowView)rows[i]).Row);
        }

        // ---- summaries ----
        /// <summary>The item's value over every data row shown (the filter applied).</summary>
        public object GetTotalSummaryValue(GridSummaryItem item) => Summarize(item, Visible.Where(h => !IsGroupRowHandle(h)).ToList());

        /// <summary>The item's value over the data rows under the group row.</summary>
        public object GetGroupSummaryValue(int groupRowHandle, GridSummaryItem item) => IsGroupRowHandle(groupRowHandle) ? Summarize(item, DataRowsUnder(groupRowHandle).ToList()) : null;

        IEnumerable<int> DataRowsUnder(int groupRowHandle) => Groups[groupRowHandle].Children.SelectMany(h => IsGroupRowHandle(h) ? DataRowsUnder(h) : new[] { h });

        // Sum and Average read numbers (as decimal); Min and Max compare the values themselves; Custom asks CustomSummary.
        object Summarize(GridSummaryItem item, List<int> handles)
        {
            var values = handles.Select(h => GetCellValue(h, item.FieldName)).Where(v => v != null && !(v is DBNull)).ToList();
            var numbers = values.OfType<IConvertible>().Where(v => v.GetTypeCode() >= TypeCode.SByte && v.GetTypeCode() <= TypeCode.Decimal).Select(v => v.ToDecimal(null)).ToList();
            switch (item.SummaryType)
            {
                case SummaryItemType.Count: return handles.Count;
                case SummaryItemType.Sum: return numbers.Sum();
                case SummaryItemType.Average: return numbers.Count == 0 ? null : (object)numbers.Average();
                case SummaryItemType.Min: return values.OrderBy(v => v as IComparable, Comparer<IComparable>.Create(CompareKeys)).FirstOrDefault();
                case SummaryItemType.Max: return values.OrderBy(v => v as IComparable, Comparer<IComparable>.Create(CompareKeys)).LastOrDefault();
                case SummaryItemType.Custom:
                    if (CustomSummary == null) return null;
                    var e = new CustomSummaryEventArgs { SummaryProcess = CustomSummaryProcess.Start, Item = item };
                    CustomSummary(this, e);
                    e.SummaryProcess = CustomSummaryProcess.Calculate;
                    foreach (int h in handles) { e.Row = GetRow(h); e.FieldValue = GetCellValue(h, item.FieldName); CustomSummary(this, e); }
                    e.SummaryProcess = CustomSummaryProcess.Finalize;
                    e.Row = e.FieldValue = null;
                    CustomSummary(this, e);
                    return e.TotalValue;
                default: return null;
            }
        }

        // ---- grouping ----
        public void GroupBy(string fieldName) => GroupBy(Columns[fieldName]);
        public void GroupBy(GridColumn column) { if (column != null && column.GroupIndex < 0) column.GroupIndex = Columns.Count(c => c.GroupIndex >= 0); }
        public void ClearGrouping() { foreach (var c in Columns) c.GroupIndex = -1; }
        /// <summary>
        /// This does nothing in this stub, unlike DevExpress, which expands every group row. Here
        /// group rows keep no collapsed state, and BuildVisible always lists their children.
        /// </summary>
        public void ExpandAllGroups() { }
        internal void OnGroupingChanged() => Invalidate();
        internal GridColumn GetGroupColumn(int groupRowHandle) => Groups.TryGetValue(groupRowHandle, out var g) ? g.Column : null;

        // ---- focus ----
        void OnViewChanged(DataViewBase oldView, DataViewBase newView)
        {
            if (oldView != null) oldView.Grid = null;
            if (newView != null) { newView.Grid = this; newView.FocusedRowHandle = VisibleRowCount > 0 ? Visible[0] : InvalidRowHandle; }
        }

        // Without multi-selection the selection is the focused row; with it, a focused row is selected when none is.
        internal void OnFocusedRowChanged(int rowHandle)
        {
            var row = GetRow(rowHandle);
            CurrentItem = row;
            if (selectionLock > 0 || row == null) return;
            if (SelectionMode != MultiSelectMode.None) { if (SelectedItems.Count == 0) SelectedItems.Add(row); return; }
            if (SelectedItems.Count == 1 && SelectedItems[0] == row) return;
            selectionLock++;
            SelectedItems.Clear();
            SelectedItems.Add(row);
            selectionLock--;
            RaiseSelectionChanged(rowHandle);
        }

        // The selected item is the focused row: setting it moves the focus there.
        void OnSelectedItemChanged(object oldItem, object newItem)
        {
            RaiseEvent(new SelectedItemChangedEventArgs(SelectedItemChangedEvent, this, oldItem, newItem));
            if (newItem != null && rows.IndexOf(newItem) >= 0) CurrentItem = newItem;
        }

        void OnCurrentColumnChanged(GridColumn column)
        {
            RaiseEvent(new CurrentColumnChangedEventArgs(CurrentColumnChangedEvent, this, column));
            View?.Presenter?.Schedule();
        }

        void OnCurrentItemChanged(object oldItem, object newItem)
        {
            SelectedItem = newItem;
            int index = newItem == null ? -1 : rows.IndexOf(newItem);
            if (View != null && index >= 0 && View.FocusedRowHandle != index) View.FocusedRowHandle = index;
            RaiseEvent(new CurrentItemChangedEventArgs(CurrentItemChangedEvent, this, oldItem, newItem, CurrentColumn?.FieldName));
        }

        // ---- selection ----
        public void BeginSelection() => selectionLock++;
        public void EndSelection() { if (selectionLock > 0 && --selectionLock == 0) RaiseSelectionChanged(InvalidRowHandle); }
        public void SelectItem(int rowHandle) { var r = GetRow(rowHandle); if (r != null && !SelectedItems.Contains(r)) SelectedItems.Add(r); }
        public void UnselectItem(int rowHandle) { var r = GetRow(rowHandle); if (r != null) SelectedItems.Remove(r); }
        public void SelectAll() { BeginSelection(); foreach (int h in Visible) SelectItem(h); EndSelection(); }
        public void UnselectAll() { BeginSelection(); SelectedItems.Clear(); EndSelection(); }
        // The grid and its view both report a change of selection; controllerRow is the one row changed, if only one.
        void RaiseSelectionChanged(int controllerRow)
        {
            RaiseEvent(new GridSelectionChangedEventArgs(SelectionChangedEvent, this, controllerRow));
            View?.RaiseEvent(new GridSelectionChangedEventArgs(DataViewBase.SelectionChangedEvent, View, controllerRow));
        }

        internal bool IsRowSelected(int rowHandle) { var r = GetRow(rowHandle); return r != null && SelectedItems.Contains(r); }
    }
}
