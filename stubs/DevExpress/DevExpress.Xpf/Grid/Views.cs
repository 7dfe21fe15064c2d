// Stand-in for DevExpress WPF v15.2 (the grid's views: DataViewBase, GridViewBase, TableView), written from the
// client's callers. It keeps the focused row and column, the active editor whose value is written back to the cell on
// CloseEditor, and raises the events the client hooks. It draws: its template (set in code) is a GridPresenter,
// which shows the grid's rows in a WPF DataGrid and hands the user's clicks, keys and edits to the members here.
// TableView's Excel export writes the visible columns and rows to a workbook through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Focus moves only through FocusedRowHandle, whose change callback tells the grid and
    /// reschedules the presenter, so every Move method ends there and ignores handles or indexes
    /// the grid would reject. ShowEditor raises the cancelable ShowingEditor, builds an editor from
    /// the column's EditSettings (a TextEdit if none) and loads it with the cell's value.
    /// CloseEditor then posts before hiding: an unchanged value is skipped, a refused one keeps the
    /// old cell value, and an accepted one is written between CellValueChanging and
    /// CellValueChanged. Export writes only data rows, skipping group rows.
    /// </summary>
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register("FocusedRowHandle", typeof(int), typeof(DataViewBase),
            new PropertyMetadata(GridControl.InvalidRowHandle, (d, e) => ((DataViewBase)d).OnFocusedRowHandleChanged((int)e.NewValue)));
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool), typeof(DataViewBase),
            new PropertyMetadata(true, (d, e) => ((DataViewBase)d).Grid?.OnColumnsChanged()));
        public static readonly DependencyProperty AllowColumnMovingProperty = DependencyProperty.Register("AllowColumnMoving", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowFilterPanelModeProperty = DependencyProperty.Register("ShowFilterPanelMode", typeof(ShowFilterPanelMode), typeof(DataViewBase));

        public static readonly RoutedEvent CellValueChangedEvent = Register<CellValueChangedEventHandler>("CellValueChanged");
        public static readonly RoutedEvent CellValueChangingEvent = Register<CellValueChangedEventHandler>("CellValueChanging");
        public static readonly RoutedEvent ShowingEditorEvent = Register<ShowingEditorEventHandler>("ShowingEditor");
        public static readonly RoutedEvent ShownEditorEvent = Register<EditorEventHandler>("ShownEditor");
        public static readonly RoutedEvent RowDoubleClickEvent = Register<RowDoubleClickEventHandler>("RowDoubleClick");
        public static readonly RoutedEvent ShowGridMenuEvent = Register<GridMenuEventHandler>("ShowGridMenu");
        public static readonly RoutedEvent SelectionChangedEvent = Register<GridSelectionChangedEventHandler>("SelectionChanged");
        static RoutedEvent Register<T>(string name) => EventManager.RegisterRoutedEvent(name, RoutingStrategy.Direct, typeof(T), typeof(DataViewBase));

        public event CellValueChangedEventHandler CellValueChanged { add { AddHandler(CellValueChangedEvent, value); } remove { RemoveHandler(CellValueChangedEvent, value); } }
        public event CellValueChangedEventHandler CellValueChanging { add { AddHandler(CellValueChangingEvent, value); } remove { RemoveHandler(CellValueChangingEvent, value); } }
        public event ShowingEditorEventHandler ShowingEditor { add { AddHandler(ShowingEditorEvent, value); } remove { RemoveHandler(ShowingEditorEvent, value); } }
        public event EditorEventHandler ShownEditor { add { AddHandler(ShownEditorEvent, value); } remove { RemoveHandler(ShownEditorEvent, value); } }
        public event RowDoubleClickEventHandler RowDoubleClick { add { AddHandler(RowDoubleClickEvent, value); } remove { RemoveHandler(RowDoubleClickEvent, value); } }
        public event GridMenuEventHandler ShowGridMenu { add { AddHandler(ShowGridMenuEvent, value); } remove { RemoveHandler(ShowGridMenuEvent, value); } }
        public event GridSelectionChangedEventHandler SelectionChanged { add { AddHandler(SelectionChangedEvent, value); } remove { RemoveHandler(SelectionChangedEvent, value); } }

        static DataViewBase()
        {
            var template = new ControlTemplate(typeof(DataViewBase)) { VisualTree = new FrameworkElementFactory(typeof(GridPresenter)) };
            template.Seal();
            TemplateProperty.OverrideMetadata(typeof(DataViewBase), new FrameworkPropertyMetadata(template));
            IsTabStopProperty.OverrideMetadata(typeof(DataViewBase), new FrameworkPropertyMetadata(false));
        }

        bool showTotalSummary;
        public GridControl Grid { get; internal set; }
        // What draws the grid: the root of the view's template.
        internal GridPresenter Presenter { get; private set; }

        void OnFocusedRowHandleChanged(int rowHandle) { Grid?.OnFocusedRowChanged(rowHandle); Presenter?.Schedule(); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Presenter = VisualChildrenCount > 0 ? GetVisualChild(0) as GridPresenter : null;
            Presenter?.Attach(this);
        }

        // Focus given to the view goes to its focused cell.
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) Presenter?.FocusCell();
        }

        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool ShowSelectionRectangle { get; set; }
        public bool AllowSorting { get; set; } = true;
        public bool AllowColumnFiltering { get; set; } = true;
        public bool AllowColumnMoving { get => (bool)GetValue(AllowColumnMovingProperty); set => SetValue(AllowColumnMovingProperty, value); }
        public bool ShowTotalSummary { get => showTotalSummary; set { showTotalSummary = value; Presenter?.Invalidate(false); } }
        public ShowFilterPanelMode ShowFilterPanelMode { get => (ShowFilterPanelMode)GetValue(ShowFilterPanelModeProperty); set => SetValue(ShowFilterPanelModeProperty, value); }
        public string SearchString { get; set; }
        public BaseEdit ActiveEditor { get; private set; }
        public ObservableCollection<FormatCondition> FormatConditions { get; } = new ObservableCollection<FormatCondition>();

        public bool IsRowSelected(int rowHandle) => Grid != null && Grid.IsRowSelected(rowHandle);

        // ---- navigation ----
        public void MoveFocusedRow(int rowHandle) { if (Grid != null && Grid.IsValidRowHandle(rowHandle)) FocusedRowHandle = rowHandle; }
        public void MoveLastRow() => MoveToVisibleIndex(Grid == null ? -1 : Grid.VisibleRowCount - 1);
        public void MoveNextRow() => MoveToVisibleIndex(Grid == null ? -1 : Grid.GetRowVisibleIndexByHandle(FocusedRowHandle) + 1);
        internal void MovePrevRow() => MoveToVisibleIndex(Grid == null ? -1 : Grid.GetRowVisibleIndexByHandle(FocusedRowHandle) - 1);
        void MoveToVisibleIndex(int index) { if (Grid != null && index >= 0 && index < Grid.VisibleRowCount) FocusedRowHandle = Grid.GetRowHandleByVisibleIndex(index); }

        public void MoveNextCell() => MoveCell(1);
        public void MovePrevCell() => MoveCell(-1);

        // Moves the current column through the visible columns in their visible order, wrapping to the next or previous row.
        void MoveCell(int step)
        {
            if (Grid == null) return;
            var cols = Grid.Columns.VisibleInDisplayOrder.ToList();
            if (cols.Count == 0) return;
            int i = cols.IndexOf(Grid.CurrentColumn) + step;
            if (i >= cols.Count) { i = 0; MoveNextRow(); }
            else if (i < 0) { i = cols.Count - 1; MovePrevRow(); }
            Grid.CurrentColumn = cols[i];
        }

        // ---- editing ----
        // A column's AllowEditing True or False overrides the view's AllowEditing.
        internal bool CanEdit(GridColumn col) => !col.ReadOnly && (col.AllowEditing == DefaultBoolean.True || AllowEditing && col.AllowEditing != DefaultBoolean.False);

        public void ShowEditor()
        {
            var col = Grid?.CurrentColumn;
            if (ActiveEditor != null || col == null || !CanEdit(col) || !Grid.IsValidRowHandle(FocusedRowHandle) || Grid.IsGroupRowHandle(FocusedRowHandle)) return;
            var showing = new ShowingEditorEventArgs(ShowingEditorEvent, this, FocusedRowHandle, col, Grid.GetRow(FocusedRowHandle));
            RaiseEvent(showing);
            if (showing.Cancel) return;
            ActiveEditor = col.EditSettings?.CreateEditor() ?? new TextEdit();
            ActiveEditor.EditValue = Grid.GetCellValue(FocusedRowHandle, col);
            RaiseEvent(new EditorEventArgs(ShownEditorEvent, this, FocusedRowHandle, col, ActiveEditor));
            Presenter?.OnEditorShown();
        }

        public void HideEditor() { ActiveEditor = null; Presenter?.OnEditorHidden(); }

        public void PostEditor() => Post();

        // Writes the editor's value to the cell; false when the column's Validate refuses it (its error shown on the editor).
        internal bool Post()
        {
            var col = Grid?.CurrentColumn;
            if (ActiveEditor == null || col == null) return true;
            object old = Grid.GetCellValue(FocusedRowHandle, col), value = ActiveEditor.EditValue;
            if (Equals(old, value)) return true;
            var validation = new GridCellValidationEventArgs(FocusedRowHandle, col, value, Grid.GetRow(FocusedRowHandle));
            if (!col.RaiseValidate(validation)) { ActiveEditor.ToolTip = validation.ErrorContent; return false; }
            RaiseEvent(new CellValueChangedEventArgs(CellValueChangingEvent, this, FocusedRowHandle, col, value, old, Grid.GetRow(FocusedRowHandle)));
            Grid.SetCellValue(FocusedRowHandle, col, value);
            RaiseEvent(new CellValueChangedEventArgs(CellValueChangedEvent, this, FocusedRowHandle, col, value, old, Grid.GetRow(FocusedRowHandle)));
            return true;
        }

        public void CloseEditor() { PostEditor(); HideEditor(); }

        public void ClearSorting() { if (Grid != null) foreach (var c in Grid.Columns) c.SortOrder = Data.ColumnSortOrder.None; }
        public void ClearColumnsFilter() { if (Grid != null) Grid.FilterString = string.Empty; }

        // The cells are drawn by the presenter's DataGrid, not through these elements: each asked cell gets a
        // LightweightCellEditor of its own, outside the drawing, kept so that what code sets on it stays (a Foreground set
        // on it is not shown on the drawn cell).
        readonly Dictionary<(int, GridColumn), LightweightCellEditor> cells = new Dictionary<(int, GridColumn), LightweightCellEditor>();
        public FrameworkElement GetCellElementByRowHandleAndColumn(int rowHandle, GridColumn column)
        {
            if (Grid == null || column == null || !Grid.IsValidRowHandle(rowHandle)) return null;
            if (!cells.TryGetValue((rowHandle, column), out var cell)) cells[(rowHandle, column)] = cell = new LightweightCellEditor();
            return cell;
        }
    }

    public abstract class GridViewBase : DataViewBase
    {
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(GridViewBase), new PropertyMetadata(true));
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
    }

    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty AlternateRowBackgroundProperty = DependencyProperty.Register("AlternateRowBackground", typeof(Brush), typeof(TableView));
        public static readonly DependencyProperty AllowMoveColumnToDropAreaProperty = DependencyProperty.Register("AllowMoveColumnToDropArea", typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowCascadeUpdateProperty = DependencyProperty.Register("AllowCascadeUpdate", typeof(bool), typeof(TableView));
        public static readonly DependencyProperty AllowMasterDetailProperty = DependencyProperty.Register("AllowMasterDetail", typeof(bool), typeof(TableView));
        public static readonly DependencyProperty HorizontalScrollbarVisibilityProperty = DependencyProperty.Register("HorizontalScrollbarVisibility", typeof(ScrollBarVisibility), typeof(TableView));
        public static readonly DependencyProperty VerticalScrollbarVisibilityProperty = DependencyProperty.Register("VerticalScrollbarVisibility", typeof(ScrollBarVisibility), typeof(TableView));
        public static readonly DependencyProperty NewItemRowPositionProperty = DependencyProperty.Register("NewItemRowPosition", typeof(NewItemRowPosition), typeof(TableView));
        public static readonly RoutedEvent CellMergeEvent = EventManager.RegisterRoutedEvent("CellMerge", RoutingStrategy.Direct, typeof(CellMergeEventHandler), typeof(TableView));

        public event CellMergeEventHandler CellMerge { add { AddHandler(CellMergeEvent, value); } remove { RemoveHandler(CellMergeEvent, value); } }
        public Brush AlternateRowBackground { get => (Brush)GetValue(AlternateRowBackgroundProperty); set => SetValue(AlternateRowBackgroundProperty, value); }
        public bool AllowMoveColumnToDropArea { get => (bool)GetValue(AllowMoveColumnToDropAreaProperty); set => SetValue(AllowMoveColumnToDropAreaProperty, value); }
        public bool AllowCascadeUpdate { get => (bool)GetValue(AllowCascadeUpdateProperty); set => SetValue(AllowCascadeUpdateProperty, value); }
        public bool AllowMasterDetail { get => (bool)GetValue(AllowMasterDetailProperty); set => SetValue(AllowMasterDetailProperty, value); }
        public ScrollBarVisibility HorizontalScrollbarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollbarVisibilityProperty); set => SetValue(HorizontalScrollbarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollbarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollbarVisibilityProperty); set => SetValue(VerticalScrollbarVisibilityProperty, value); }
        public NewItemRowPosition NewItemRowPosition { get => (NewItemRowPosition)GetValue(NewItemRowPositionProperty); set => SetValue(NewItemRowPositionProperty, value); }
        public bool ShowVerticalLines { get; set; } = true;
        public bool ShowHorizontalLines { get; set; } = true;
        public bool ShowCheckBoxSelectorColumn { get; set; }
        public bool RetainSelectionOnClickOutsideCheckBoxSelector { get; set; }

        public void ExportToXlsx(string filePath, XlsxExportOptions options = null) => Export(new NPOI.XSSF.UserModel.XSSFWorkbook(), filePath, options?.ShowGridLines ?? true);
        public void ExportToXls(string filePath, XlsExportOptions options = null) => Export(new NPOI.HSSF.UserModel.HSSFWorkbook(), filePath, options?.ShowGridLines ?? true);

        // One sheet: the visible columns' captions, then the data rows' values in the order the grid shows them
        // (numbers as numbers, dates as dates, the rest as text).
        void Export(NPOI.SS.UserModel.IWorkbook book, string filePath, bool showGridLines)
        {
            if (Grid == null) return;
            var sheet = book.CreateSheet("Sheet1");
            sheet.DisplayGridlines = showGridLines;
            var dateStyle = book.CreateCellStyle();
            dateStyle.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
            var cols = Grid.Columns.VisibleInDisplayOrder.ToList();
            var header = sheet.CreateRow(0);
            for (int c = 0; c < cols.Count; c++) header.CreateCell(c).SetCellValue(cols[c].Header?.ToString() ?? cols[c].FieldName);
            int r = 1;
            for (int i = 0; i < Grid.VisibleRowCount; i++)
            {
                int handle = Grid.GetRowHandleByVisibleIndex(i);
                if (Grid.IsGroupRowHandle(handle)) continue;
                var row = sheet.CreateRow(r++);
                for (int c = 0; c < cols.Count; c++)
                {
                    object value = Grid.GetCellValue(handle, cols[c]);
                    var cell = row.CreateCell(c);
                    switch (value)
                    {
                        case null: case DBNull _: break;
                        case DateTime d: cell.SetCellValue(d); cell.CellStyle = dateStyle; break;
                        case bool b: cell.SetCellValue(b); break;
                        case string text: cell.SetCellValue(text); break;
                        case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal: cell.SetCellValue(Convert.ToDouble(n)); break;
                        default: cell.SetCellValue(value.ToString()); break;
                    }
                }
            }
            using (var file = new FileStream(filePath, FileMode.Create, FileAccess.Write)) book.Write(file);
        }
    }

    // The elements a cell would be drawn with; the client styles them (Background) through CellStyle.
    public class LightweightCellEditor : Control { }
    public class CellContentPresenter : Control { }

    public class FormatCondition
    {
        public string Expression { get; set; }
        public string FieldName { get; set; }
        public string PredefinedFormatName { get; set; }
    }
}
