// Stand-in for DevExpress WPF v15.2 (the grid's event arguments and handlers), written from the client's callers.
// The drawn grid raises them for what the user does, and for what code sets through the grid's members.
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
    public delegate void CurrentColumnChangedEventHandler(object sender, CurrentColumnChangedEventArgs e);
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void ShowingEditorEventHandler(object sender, ShowingEditorEventArgs e);
    public delegate void EditorEventHandler(object sender, EditorEventArgs e);
    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);
    public delegate void CellMergeEventHandler(object sender, CellMergeEventArgs e);
    public delegate void GridCellValidationEventHandler(object sender, GridCellValidationEventArgs e);
    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);
    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public CurrentItemChangedEventArgs(RoutedEvent routedEvent, object source, object oldItem, object newItem, string columnName) : base(routedEvent, source) { OldItem = oldItem; NewItem = newItem; ColumnName = columnName; }
        public object OldItem { get; }
        public string ColumnName { get; }
        public object NewItem { get; }
    }

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemChangedEventArgs(RoutedEvent routedEvent, object source, object oldItem, object newItem) : base(routedEvent, source) { OldItem = oldItem; NewItem = newItem; }
        public object OldItem { get; }
        public object NewItem { get; }
    }

    public class CurrentColumnChangedEventArgs : RoutedEventArgs
    {
        public CurrentColumnChangedEventArgs(RoutedEvent routedEvent, object source, GridColumn newColumn) : base(routedEvent, source) { NewColumn = newColumn; }
        public GridColumn NewColumn { get; }
    }

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(RoutedEvent routedEvent, object source, int controllerRow) : base(routedEvent, source) { ControllerRow = controllerRow; }
        public int ControllerRow { get; }
    }

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(RoutedEvent routedEvent, object source, int rowHandle, GridColumn column, object value, object oldValue, object row) : base(routedEvent, source)
        { RowHandle = rowHandle; Column = column; Value = value; OldValue = oldValue; Row = row; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
        public object OldValue { get; }
        public object Row { get; }
    }

    public class ShowingEditorEventArgs : RoutedEventArgs
    {
        public ShowingEditorEventArgs(RoutedEvent routedEvent, object source, int rowHandle, GridColumn column, object row) : base(routedEvent, source) { RowHandle = rowHandle; Column = column; Row = row; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Row { get; }
        public bool Cancel { get; set; }
    }

    public class EditorEventArgs : RoutedEventArgs
    {
        public EditorEventArgs(RoutedEvent routedEvent, object source, int rowHandle, GridColumn column, BaseEdit editor) : base(routedEvent, source) { RowHandle = rowHandle; Column = column; Editor = editor; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public BaseEdit Editor { get; }
    }

    public class GridViewHitInfo
    {
        public GridViewHitInfo(int rowHandle, GridColumn column) { RowHandle = rowHandle; Column = column; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public RowDoubleClickEventArgs(RoutedEvent routedEvent, object source, MouseButton changedButton, GridViewHitInfo hitInfo) : base(routedEvent, source) { ChangedButton = changedButton; HitInfo = hitInfo; }
        public MouseButton ChangedButton { get; }
        public GridViewHitInfo HitInfo { get; }
    }

    public class GridMenuEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// This stub carries only the routed-event source. The DevExpress menu event arguments also
        /// say which menu is opening and hold the customizations a handler adds to it.
        /// </summary>
        public GridMenuEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    public class CellMergeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// This stub carries only the routed-event source. The DevExpress arguments also give the
        /// two cells being compared and the Merge and Handled settings a handler uses to decide
        /// whether they merge.
        /// </summary>
        public CellMergeEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    public class GridCellValidationEventArgs : EventArgs
    {
        public GridCellValidationEventArgs(int rowHandle, GridColumn column, object value, object row) { RowHandle = rowHandle; Column = column; Value = value; Row = row; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
        public object Row { get; }
        public bool IsValid { get; set; } = true;
        public object ErrorContent { get; set; }
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        readonly GridControl grid;
        public GridColumnDataEventArgs(GridControl grid, GridColumn column, int listSourceRowIndex, bool isGetData, object value)
        { this.grid = grid; Column = column; ListSourceRowIndex = listSourceRowIndex; IsGetData = isGetData; Value = value; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public bool IsGetData { get; }
        public object Value { get; set; }
        public object GetListSourceFieldValue(string fieldName) => grid.GetListSourceFieldValue(ListSourceRowIndex, fieldName);
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(GridColumn column, int listSourceRowIndex1, int listSourceRowIndex2, object value1, object value2, ColumnSortOrder sortOrder)
        { Column = column; ListSourceRowIndex1 = listSourceRowIndex1; ListSourceRowIndex2 = listSourceRowIndex2; Value1 = value1; Value2 = value2; SortOrder = sortOrder; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex1 { get; }
        public int ListSourceRowIndex2 { get; }
        public object Value1 { get; }
        public object Value2 { get; }
        public ColumnSortOrder SortOrder { get; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }
}

namespace DevExpress.Data
{
    public enum CustomSummaryProcess { Start, Calculate, Finalize }
    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);

    // Raised once to start, once per data row (its value and row) and once to finish; the handler keeps the value in TotalValue.
    public class CustomSummaryEventArgs : EventArgs
    {
        public CustomSummaryProcess SummaryProcess { get; internal set; }
        /// <summary>The summary item being computed.</summary>
        public object Item { get; internal set; }
        public object FieldValue { get; internal set; }
        public object Row { get; internal set; }
        public object TotalValue { get; set; }
    }
}
