// Stand-in for DevExpress WPF v15.2 (grid columns, bands and summary items), written from the client's callers.
// The grid draws each visible column (a band's header above its columns' headers, the total summaries in its
// footer); a change to what a column shows (header, visibility, width, editor settings, editing, sort order) redraws it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public abstract class ColumnBase : FrameworkContentElement
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(DefaultBoolean), typeof(ColumnBase),
            new PropertyMetadata(DefaultBoolean.Default, (d, e) => ((ColumnBase)d).OnLayoutChanged()));
        object header;
        bool visible = true, readOnly;
        double width = double.NaN, minWidth;
        BaseEditSettings editSettings;
        ColumnSortOrder sortOrder;

        public DefaultBoolean AllowEditing { get => (DefaultBoolean)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public string FieldName { get; set; }
        public object Header { get => header; set { header = value; OnLayoutChanged(); } }
        public object HeaderCaption => Header;
        public bool Visible { get => visible; set { visible = value; OnLayoutChanged(); } }
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnLayoutChanged(); } }
        public double Width { get => width; set { width = value; OnLayoutChanged(); } }
        public double MinWidth { get => minWidth; set { minWidth = value; OnLayoutChanged(); } }
        // The width the grid draws the column at; before it is drawn, its Width (or MinWidth).
        public double ActualWidth => DrawnWidth?.Invoke() > 0 ? DrawnWidth() : double.IsNaN(Width) ? MinWidth : Width;
        internal System.Func<double> DrawnWidth { get; set; }
        public bool ShowInColumnChooser { get; set; } = true;
        public bool AllowPrinting { get; set; } = true;
        public bool? AllowCellMerge { get; set; }
        public HorizontalAlignment HorizontalHeaderContentAlignment { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public Style CellStyle { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public BaseEditSettings EditSettings { get => editSettings; set { editSettings = value; OnLayoutChanged(); } }
        public UnboundColumnType UnboundType { get; set; }
        public ColumnSortOrder SortOrder { get => sortOrder; set { sortOrder = value; OnSortChanged(); } }
        public int SortIndex { get; set; } = -1;
        public string Format { get; set; }
        public bool IsSmart { get; set; }
        public event GridCellValidationEventHandler Validate;

        internal bool RaiseValidate(GridCellValidationEventArgs e) { Validate?.Invoke(this, e); return e.IsValid; }
        internal virtual void OnLayoutChanged() { }
        internal virtual void OnSortChanged() { }
    }

    public class GridColumn : ColumnBase
    {
        int groupIndex = -1, pendingVisibleIndex = -1;
        internal GridControl Owner { get; set; }
        internal int PendingVisibleIndex => pendingVisibleIndex;

        // The column's place among the visible columns of its grid, in display order; -1 when hidden.
        public int VisibleIndex
        {
            get => Owner == null ? pendingVisibleIndex : Owner.Columns.VisibleIndexOf(this);
            set { if (Owner == null) pendingVisibleIndex = value; else { Owner.Columns.MoveToVisibleIndex(this, value); OnLayoutChanged(); } }
        }
        public int GroupIndex { get => groupIndex; set { groupIndex = value; Owner?.OnGroupingChanged(); } }
        internal override void OnLayoutChanged() => Owner?.OnColumnsChanged();
        internal override void OnSortChanged() => Owner?.OnGroupingChanged();
        // The grid's total summary items on this column; null while there are none.
        public IList<GridSummaryItem> TotalSummaries => Owner?.TotalSummary.Where(s => s.FieldName == FieldName).ToList() is List<GridSummaryItem> l && l.Count > 0 ? l : null;
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        readonly GridControl owner;
        internal GridColumnCollection(GridControl owner) { this.owner = owner; }

        public GridColumn this[string fieldName] => GetColumnByFieldName(fieldName);
        public GridColumn GetColumnByFieldName(string fieldName) => this.FirstOrDefault(c => c.FieldName == fieldName);
        /// <summary>
        /// BeginUpdate and EndUpdate do nothing in this stub, unlike DevExpress, where column
        /// changes made between them are held back until EndUpdate. Here each added, removed or
        /// changed column redraws the grid at once.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        // Display order of the columns, which VisibleIndex reads and moves; new columns go last unless they ask for a place.
        readonly List<GridColumn> display = new List<GridColumn>();
        internal IEnumerable<GridColumn> VisibleInDisplayOrder => display.Where(c => c.Visible);
        internal int VisibleIndexOf(GridColumn column) => column.Visible ? VisibleInDisplayOrder.ToList().IndexOf(column) : -1;

        internal void MoveToVisibleIndex(GridColumn column, int visibleIndex)
        {
            display.Remove(column);
            var visible = VisibleInDisplayOrder.ToList();
            display.Insert(visibleIndex < 0 || visibleIndex >= visible.Count ? display.Count : display.IndexOf(visible[visibleIndex]), column);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            foreach (GridColumn c in e.OldItems ?? new GridColumn[0]) { c.Owner = null; display.Remove(c); }
            foreach (GridColumn c in e.NewItems ?? new GridColumn[0])
            {
                int wanted = c.PendingVisibleIndex;
                c.Owner = owner;
                display.Add(c);
                if (wanted >= 0) MoveToVisibleIndex(c, wanted);
            }
            owner.OnGroupingChanged();
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems() { foreach (var c in this) c.Owner = null; display.Clear(); base.ClearItems(); }
    }

    // A header over several columns; its columns also belong to the grid's Columns while the band is in the grid.
    [ContentProperty("Columns")]
    public class GridControlBand : FrameworkContentElement
    {
        GridControl owner;
        public GridControlBand() { Columns.CollectionChanged += (s, e) => Sync(e.OldItems, e.NewItems); }
        public object Header { get; set; }
        public int VisibleIndex { get; set; } = -1;
        public bool Visible { get; set; } = true;
        public HorizontalAlignment HorizontalHeaderContentAlignment { get; set; }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        internal GridControl Owner
        {
            get => owner;
            set { if (owner != null) Sync(Columns, null); owner = value; if (owner != null) Sync(null, Columns); }
        }

        void Sync(System.Collections.IList removed, System.Collections.IList added)
        {
            if (owner == null) return;
            foreach (GridColumn c in removed ?? new GridColumn[0]) owner.Columns.Remove(c);
            foreach (GridColumn c in added ?? new GridColumn[0]) if (!owner.Columns.Contains(c)) owner.Columns.Add(c);
        }
    }

    public class GridSummaryItem : FrameworkContentElement
    {
        public string FieldName { get; set; }
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; }
        public string ShowInColumn { get; set; }
    }
}
