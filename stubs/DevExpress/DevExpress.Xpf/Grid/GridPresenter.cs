// Stand-in for DevExpress WPF v15.2: the drawing of a grid's view (DevExpress draws it with its own row, cell and
// editor controls). It draws with WPF's own DataGrid: the rows the grid shows (filter, sorting and grouping applied; a
// group row as its caption and group summary texts), one column per visible GridColumn in display order, the cells'
// display texts, the columns' editors, and the total summaries in a footer under their columns. What the user does
// goes to the stand-in's own members, which raise the events the client hooks: a click or an arrow key sets
// FocusedRowHandle and CurrentColumn, the drawn selection sets SelectedItems, a double click raises RowDoubleClick, an
// edit goes through ShowEditor (ShowingEditor) and Post (Validate, then the cell setter with CellValueChanging and
// CellValueChanged), a header click sorts the column. What code changes on the grid is drawn again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    // The root of a view's template.
    sealed class GridPresenter : DockPanel
    {
        readonly DataGrid dataGrid = new DataGrid
        {
            AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, CanUserResizeRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column, SelectionUnit = DataGridSelectionUnit.FullRow,
            GridLinesVisibility = DataGridGridLinesVisibility.All, HorizontalGridLinesBrush = Brushes.LightGray, VerticalGridLinesBrush = Brushes.LightGray,
        };
        readonly StackPanel footer = new StackPanel { Orientation = Orientation.Horizontal };
        readonly Dictionary<GridColumn, GridCellColumn> drawnColumns = new Dictionary<GridColumn, GridCellColumn>();
        readonly Dictionary<int, GridCellColumn> columnsByKey = new Dictionary<int, GridCellColumn>();
        int nextKey;
        Dictionary<int, GridRowItem> items = new Dictionary<int, GridRowItem>();
        bool scheduled, columnsDirty, rowsDirty, footerDirty, applying, beginning, editing, ending;
        DataGridCellInfo editedCell;
        int shownHandle = GridControl.InvalidRowHandle;
        GridColumn shownColumn;

        public GridPresenter()
        {
            var footerBar = new Border { Child = footer, ClipToBounds = true, Background = SystemColors.ControlBrush, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0) };
            SetDock(footerBar, Dock.Bottom);
            Children.Add(footerBar);
            Children.Add(dataGrid);
            // Each row gets cells of its own kind (a group row's are texts).
            VirtualizingPanel.SetVirtualizationMode(dataGrid, VirtualizationMode.Standard);
            // A group row is drawn bold on a grey ground.
            var groupRow = new DataTrigger { Binding = new Binding(nameof(GridRowItem.IsGroup)), Value = true };
            groupRow.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            groupRow.Setters.Add(new Setter(Control.BackgroundProperty, SystemColors.ControlBrush));
            dataGrid.RowStyle = new Style(typeof(DataGridRow)) { Triggers = { groupRow } };

            dataGrid.CurrentCellChanged += OnCurrentCellChanged;
            dataGrid.SelectionChanged += OnSelectionChanged;
            dataGrid.BeginningEdit += OnBeginningEdit;
            dataGrid.Sorting += OnSorting;
            dataGrid.ColumnReordered += (s, e) => ((GridCellColumn)e.Column).Column.VisibleIndex = e.Column.DisplayIndex;
            dataGrid.MouseDoubleClick += OnMouseDoubleClick;
            dataGrid.PreviewKeyDown += OnPreviewKeyDown;
            dataGrid.TextInput += OnTextInput;
            // An edit ends as the focus leaves the grid (for a button of the screen, say).
            dataGrid.IsKeyboardFocusWithinChanged += (s, e) => { if (!(bool)e.NewValue && editing && !ending) dataGrid.CommitEdit(DataGridEditingUnit.Cell, true); };
            // The footer follows the rows' horizontal scrolling.
            dataGrid.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) =>
            {
                if (e.OriginalSource is ScrollViewer rows && rows.TemplatedParent == dataGrid) footer.RenderTransform = new TranslateTransform(-e.HorizontalOffset, 0);
            }));
        }

        internal DataViewBase View { get; private set; }
        GridControl Grid => View?.Grid;

        internal void Attach(DataViewBase view) { View = view; Invalidate(true); }

        #region From the grid to the drawing

        /// <summary>Draws the columns and footer again, and the rows too when <paramref name="rows"/>.</summary>
        internal void Invalidate(bool rows)
        {
            columnsDirty = footerDirty = true;
            rowsDirty |= rows;
            Schedule();
        }

        /// <summary>A row's values changed: its cells and the footer are drawn again.</summary>
        internal void RowChanged(int rowHandle)
        {
            if (items.TryGetValue(rowHandle, out var item)) item.Refresh();
            footerDirty = true;
            Schedule();
        }

        /// <summary>Moves the drawn focus and selection to the grid's once what is pending has run.</summary>
        internal void Schedule()
        {
            if (scheduled) return;
            scheduled = true;
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(Update));
        }

        // Rows are not redrawn under an open editor: they are once it closes.
        void Update()
        {
            scheduled = false;
            var view = View;
            var grid = Grid;
            if (grid == null) return;
            bool layout = columnsDirty;
            if (columnsDirty) SyncColumns(view, grid);
            if (rowsDirty && !editing) RebuildRows(grid);
            if (layout || footerDirty) UpdateFooter(view, grid);
            footerDirty = false;
            ApplyFocus(view, grid);
        }

        GridCellColumn DrawnColumn(GridColumn column)
        {
            if (drawnColumns.TryGetValue(column, out var drawn)) return drawn;
            drawnColumns[column] = drawn = new GridCellColumn(this, column, nextKey++);
            columnsByKey[drawn.Key] = drawn;
            column.DrawnWidth = () => drawn.ActualWidth;
            return drawn;
        }

        void SyncColumns(DataViewBase view, GridControl grid)
        {
            dataGrid.SelectionMode = grid.SelectionMode == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            dataGrid.CanUserSortColumns = view.AllowSorting;
            dataGrid.CanUserReorderColumns = view.AllowColumnMoving;
            var drawn = grid.Columns.VisibleInDisplayOrder.Select(DrawnColumn).ToList();
            applying = true;
            if (!drawn.SequenceEqual(dataGrid.Columns.Cast<GridCellColumn>()) && !editing)
            {
                dataGrid.Columns.Clear();
                foreach (var c in drawn) dataGrid.Columns.Add(c);
            }
            // A column taken out of the grid and no longer drawn is let go (screens that take their columns out and add
            // new ones on each query).
            foreach (var gone in drawnColumns.Where(c => !grid.Columns.Contains(c.Key) && !dataGrid.Columns.Contains(c.Value)).ToList())
            {
                drawnColumns.Remove(gone.Key);
                columnsByKey.Remove(gone.Value.Key);
                gone.Key.DrawnWidth = null;
            }
            foreach (var c in drawn) c.Sync(view, grid);
            applying = false;
            columnsDirty = editing;
        }

        void RebuildRows(GridControl grid)
        {
            applying = true;
            // Ends the edit of the row left open by the last cell's edit.
            dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            items = new Dictionary<int, GridRowItem>();
            var list = new List<GridRowItem>();
            for (int i = 0; i < grid.VisibleRowCount; i++)
            {
                int handle = grid.GetRowHandleByVisibleIndex(i);
                var item = new GridRowItem(this, handle, grid.IsGroupRowHandle(handle));
                items[handle] = item;
                list.Add(item);
            }
            dataGrid.ItemsSource = list;
            applying = false;
            rowsDirty = false;
            shownHandle = GridControl.InvalidRowHandle;
        }

        // The total summary items' texts under their columns, when the view shows the footer.
        void UpdateFooter(DataViewBase view, GridControl grid)
        {
            ((Border)footer.Parent).Visibility = view.ShowTotalSummary ? Visibility.Visible : Visibility.Collapsed;
            footer.Children.Clear();
            if (!view.ShowTotalSummary) return;
            foreach (var column in dataGrid.Columns.OrderBy(c => c.DisplayIndex).Cast<GridCellColumn>())
            {
                var summaries = grid.TotalSummary.Where(s => (s.ShowInColumn ?? s.FieldName) == column.Column.FieldName);
                var text = new TextBlock
                {
                    Text = string.Join(" ", summaries.Select(s => Format(grid.GetTotalSummaryValue(s), s.DisplayFormat))),
                    Padding = new Thickness(3, 2, 3, 2), TextTrimming = TextTrimming.CharacterEllipsis,
                    TextAlignment = column.IsRightAligned ? TextAlignment.Right : TextAlignment.Left,
                };
                text.SetBinding(WidthProperty, new Binding(nameof(DataGridColumn.ActualWidth)) { Source = column });
                footer.Children.Add(text);
            }
        }

        // The drawn current cell and selection become the grid's focused row and column and its selected rows; a
        // focus that moved is scrolled to.
        void ApplyFocus(DataViewBase view, GridControl grid)
        {
            items.TryGetValue(view.FocusedRowHandle, out var item);
            var column = grid.CurrentColumn != null && drawnColumns.TryGetValue(grid.CurrentColumn, out var current) && dataGrid.Columns.Contains(current)
                ? current : dataGrid.Columns.OrderBy(c => c.DisplayIndex).FirstOrDefault() as GridCellColumn;
            // The first column, drawn as current where the grid has none, becomes the grid's current column (Enter moves on
            // from it, a double click past the last cell reports it); a CurrentColumnChanged handler that moves on from it
            // is drawn in the next pass.
            if (grid.CurrentColumn == null && item != null && column != null) grid.CurrentColumn = column.Column;
            applying = true;
            if (item != null && column != null)
            {
                // Compared by item and column (the grid's carries its owner): setting it again would end an edit under way.
                if (dataGrid.CurrentCell.Item != item || dataGrid.CurrentCell.Column != column) dataGrid.CurrentCell = new DataGridCellInfo(item, column);
                if (item.Handle != shownHandle || column.Column != shownColumn)
                {
                    dataGrid.ScrollIntoView(item, column);
                    shownHandle = item.Handle;
                    shownColumn = column.Column;
                    if (dataGrid.IsKeyboardFocusWithin) FocusCell();
                }
            }
            if (dataGrid.SelectionMode == DataGridSelectionMode.Single)
            {
                if (dataGrid.SelectedItem != item) dataGrid.SelectedItem = item;
            }
            else
            {
                var selected = grid.GetSelectedRowHandles().Select(h => items.TryGetValue(h, out var i) ? i : null).Where(i => i != null).ToList();
                if (selected.Count != dataGrid.SelectedItems.Count || !selected.All(dataGrid.SelectedItems.Contains))
                {
                    dataGrid.SelectedItems.Clear();
                    foreach (var i in selected) dataGrid.SelectedItems.Add(i);
                }
            }
            applying = false;
        }

        /// <summary>Gives the keyboard focus to the drawn current cell (or the rows), once they are drawn.</summary>
        internal void FocusCell() => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            if (editing) return;
            var cell = dataGrid.CurrentCell;
            if (!cell.IsValid) { dataGrid.Focus(); return; }
            dataGrid.ScrollIntoView(cell.Item, cell.Column);
            dataGrid.UpdateLayout();
            (Ancestor<DataGridCell>(cell.Column.GetCellContent(cell.Item)) ?? (UIElement)dataGrid).Focus();
        }));

        #endregion

        #region From the user to the grid

        void FocusFromUser(GridRowItem item, GridCellColumn column)
        {
            var view = View;
            var grid = Grid;
            if (item == null || grid == null) return;
            // An editor that code opened and the grid does not show closes as the focus leaves its cell.
            if (view.ActiveEditor != null && !editing && !beginning) view.CloseEditor();
            view.FocusedRowHandle = item.Handle;
            if (column != null) grid.CurrentColumn = column.Column;
            shownHandle = item.Handle;
            shownColumn = column?.Column;
        }

        // A click or an arrow key that leaves a cell whose edit could not end (a value that does not read or that
        // Validate refused) goes back to that cell and its editor.
        void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (applying || !dataGrid.CurrentCell.IsValid) return;
            if (!editing) { FocusFromUser(dataGrid.CurrentCell.Item as GridRowItem, dataGrid.CurrentCell.Column as GridCellColumn); return; }
            applying = true;
            dataGrid.CurrentCell = editedCell;
            applying = false;
            Schedule();
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { if (editing) View?.ActiveEditor?.Inner?.Focus(); }));
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The rows' and editors' selection stays inside the grid, which raises its own SelectionChanged.
            e.Handled = true;
            var grid = Grid;
            // A click that goes back to a cell whose edit could not end leaves the selection as it was.
            if (applying || editing || e.OriginalSource != dataGrid || grid == null || grid.SelectionMode == MultiSelectMode.None) return;
            var rows = dataGrid.SelectedItems.OfType<GridRowItem>().Where(i => !i.IsGroup).Select(i => grid.GetRow(i.Handle)).ToList();
            if (rows.Count == grid.SelectedItems.Count && rows.All(grid.SelectedItems.Contains)) return;
            grid.BeginSelection();
            foreach (var row in grid.SelectedItems.Except(rows).ToList()) grid.SelectedItems.Remove(row);
            foreach (var row in rows.Except(grid.SelectedItems).ToList()) grid.SelectedItems.Add(row);
            grid.EndSelection();
        }

        // The edit starts on the cell the view focuses, through ShowEditor (which ShowingEditor may refuse); none starts
        // while another cell's edit is open.
        void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (editing) { e.Cancel = true; return; }
            var item = e.Row.Item as GridRowItem;
            var column = e.Column as GridCellColumn;
            var view = View;
            FocusFromUser(item, column);
            if (view?.Grid == null || item == null || column == null || item.IsGroup || view.FocusedRowHandle != item.Handle || view.Grid.CurrentColumn != column.Column) { e.Cancel = true; return; }
            beginning = true;
            view.ShowEditor();
            beginning = false;
            e.Cancel = view.ActiveEditor == null;
            editing = !e.Cancel;
            editedCell = new DataGridCellInfo(item, column);
        }

        /// <summary>An editor that code opened is shown in its cell.</summary>
        internal void OnEditorShown()
        {
            if (beginning) return;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (editing || View?.ActiveEditor == null) return;
                ApplyFocus(View, Grid);
                beginning = true;
                dataGrid.BeginEdit();
                beginning = false;
            }));
        }

        /// <summary>An editor that code closed leaves its cell.</summary>
        internal void OnEditorHidden()
        {
            if (ending || !editing) return;
            ending = true;
            dataGrid.CancelEdit(DataGridEditingUnit.Cell);
            ending = false;
            editing = false;
            Schedule();
        }

        /// <summary>Ends the cell's edit: the value in the field's type goes through the view's Post; false keeps the
        /// editor open (a value that does not read as the field's type, or one that Validate refuses).</summary>
        internal bool Commit()
        {
            var view = View;
            var editor = view?.ActiveEditor;
            var column = view?.Grid?.CurrentColumn;
            if (editor == null || column == null) { editing = false; return true; }
            // A date typed into the picker is read first, as the picker's own Enter or lost focus would (the grid takes its
            // Enter, and the edit ends before the picker loses the focus): empty text is no date, text that does not read
            // keeps the date.
            if (editor.Inner is DatePicker picker)
                picker.SetCurrentValue(DatePicker.SelectedDateProperty, string.IsNullOrWhiteSpace(picker.Text) ? null : DateTime.TryParse(picker.Text, out var typed) ? typed : picker.SelectedDate);
            if (!ToFieldType(editor.EditValue, view.Grid.GetFieldType(view.FocusedRowHandle, column), out var value))
            {
                editor.ToolTip = string.Format(CultureInfo.CurrentCulture, "{0}: ?", editor.EditValue);
                return false;
            }
            editor.EditValue = value;
            ending = true;
            try
            {
                if (!view.Post()) return false;
                view.HideEditor();
            }
            catch (DataException ex) { editor.ToolTip = ex.Message; return false; }
            finally { ending = false; }
            editing = false;
            Schedule();
            return true;
        }

        internal void Cancel()
        {
            editing = false;
            if (ending) return;
            ending = true;
            View?.HideEditor();
            ending = false;
            Schedule();
        }

        // What the user typed, read as the field's type: empty text is no value, a date for a text field is written as
        // the grid shows it; false when it does not read.
        static bool ToFieldType(object value, Type type, out object result)
        {
            result = value;
            if (type == null || value == null || value is DBNull || type.IsInstanceOfType(value)) return true;
            type = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (type == typeof(string)) result = value is DateTime ? Format(value, null) : value.ToString();
                else if (value is string text && text.Trim().Length == 0) result = null;
                else if (value is string number && Type.GetTypeCode(type) >= TypeCode.SByte && Type.GetTypeCode(type) <= TypeCode.Decimal)
                    result = Convert.ChangeType(decimal.Parse(number, NumberStyles.Any, CultureInfo.CurrentCulture), type, CultureInfo.CurrentCulture);
                else result = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException) { return false; }
        }

        internal void OnDrawnWidthChanged(GridCellColumn column)
        {
            if (!applying && column.Width.IsAbsolute && column.Width.Value != column.Column.Width) column.Column.Width = column.Width.Value;
        }

        // A header click sorts by the column alone: ascending, then descending.
        void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            var grid = Grid;
            var column = (e.Column as GridCellColumn)?.Column;
            if (grid == null || column == null || !View.AllowSorting) return;
            var order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            foreach (var c in grid.Columns) if (c != column && c.SortOrder != ColumnSortOrder.None) c.SortOrder = ColumnSortOrder.None;
            column.SortOrder = order;
        }

        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var hit = dataGrid.InputHitTest(e.GetPosition(dataGrid)) as DependencyObject;
            if (!(Ancestor<DataGridRow>(hit)?.Item is GridRowItem item) || View == null) return;
            // The cell's column; past the last cell, the focused one (screens read HitInfo.Column's field).
            var column = (Ancestor<DataGridCell>(hit)?.Column as GridCellColumn)?.Column ?? Grid?.CurrentColumn;
            View.RaiseEvent(new RowDoubleClickEventArgs(DataViewBase.RowDoubleClickEvent, View, e.ChangedButton, new GridViewHitInfo(item.Handle, column)));
        }

        // A character typed on a cell starts its edit and becomes the editor's text (a template column does not start
        // one itself). Where no edit starts (a read-only grid or cell), the key goes on to the grid's own text search.
        void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!editing && View != null && !string.IsNullOrEmpty(e.Text) && !e.Text.All(char.IsControl) && dataGrid.BeginEdit(e)) e.Handled = true;
        }

        // In an editable view Enter ends the edit and moves to the next cell (the screens' CurrentColumnChanged
        // handlers skip the cells Enter should not stop on). A key the IME takes (Hangul) starts the edit and goes on to
        // the editor.
        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.ImeProcessed && !editing && View != null) { dataGrid.BeginEdit(e); return; }
            if (e.Key != Key.Enter || Keyboard.Modifiers != ModifierKeys.None || View == null || !View.AllowEditing) return;
            // Enter in an open list or calendar picks from it.
            var inner = View.ActiveEditor?.Inner;
            if ((inner as ComboBox)?.IsDropDownOpen == true || (inner as DatePicker)?.IsDropDownOpen == true) return;
            e.Handled = true;
            if (editing && !dataGrid.CommitEdit(DataGridEditingUnit.Cell, true)) return;
            View.MoveNextCell();
        }

        static T Ancestor<T>(DependencyObject d) where T : DependencyObject
        {
            while (d != null && !(d is T)) d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            return d as T;
        }

        #endregion

        #region Cells

        // A data cell's text (a check column's state); a group row's caption in its first column, and its group
        // summaries under their columns.
        internal object CellContent(GridRowItem item, int key)
        {
            var grid = Grid;
            if (grid == null || !columnsByKey.TryGetValue(key, out var drawn)) return null;
            var column = drawn.Column;
            if (!item.IsGroup)
            {
                object value = grid.GetCellValue(item.Handle, column);
                return column.EditSettings is CheckEditSettings ? (object)CheckEdit.IsChecked(value) : CellText(value, column);
            }
            string text = string.Join(" ", grid.GroupSummary.Where(s => (s.ShowInColumn ?? s.FieldName) == column.FieldName)
                .Select(s => Format(grid.GetGroupSummaryValue(item.Handle, s), s.DisplayFormat)));
            var grouped = grid.GetGroupColumn(item.Handle);
            if (drawn.DisplayIndex != 0 || grouped == null) return text;
            string indent = "";
            for (int p = grid.GetParentRowHandle(item.Handle); p != GridControl.InvalidRowHandle; p = grid.GetParentRowHandle(p)) indent += "    ";
            return (indent + (grouped.Header ?? grouped.FieldName) + ": " + CellText(grid.GetCellValue(item.Handle, grouped), grouped) + " " + text).TrimEnd();
        }

        // A combo column shows its DisplayMember text for the value; the column's display format applies.
        static string CellText(object value, GridColumn column)
        {
            if (column.EditSettings is ComboBoxEditSettings combo && ComboBoxEdit.FindItem(combo.ItemsSource, combo.ValueMember, value) is object item)
                value = ComboBoxEdit.MemberOf(item, combo.DisplayMember);
            return Format(value, column.EditSettings?.DisplayFormat ?? column.Format);
        }

        // A composite format ("{0:N0}건") or a plain one ("#,##0.##"); a date without one as yyyy-MM-dd (and its time).
        static string Format(object value, string format)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (string.IsNullOrEmpty(format)) return value is DateTime d ? d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss") : value.ToString();
            if (format.Contains("{0")) return string.Format(CultureInfo.CurrentCulture, format, value);
            return value is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : value.ToString();
        }

        #endregion
    }

    // A drawn row: a data row or a group row of the grid, by its row handle; its cells read the grid.
    sealed class GridRowItem : INotifyPropertyChanged
    {
        readonly GridPresenter presenter;
        public GridRowItem(GridPresenter presenter, int handle, bool isGroup) { this.presenter = presenter; Handle = handle; IsGroup = isGroup; }
        public int Handle { get; }
        public bool IsGroup { get; }
        /// <summary>The cell under the drawn column numbered <paramref name="key"/>.</summary>
        public object this[int key] => presenter.CellContent(this, key);
        public event PropertyChangedEventHandler PropertyChanged;
        public void Refresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Binding.IndexerName));
    }

    // A drawn column: its cells show the GridColumn's texts, and edit through the view's active editor (a template
    // column, whose editing element is that editor; the presenter starts the edit on a key typed on the cell).
    sealed class GridCellColumn : DataGridTemplateColumn
    {
        readonly GridPresenter presenter;
        public GridCellColumn(GridPresenter presenter, GridColumn column, int key) { this.presenter = presenter; Column = column; Key = key; }
        public GridColumn Column { get; }
        public int Key { get; }
        public bool IsRightAligned => Column.EditSettings?.HorizontalContentAlignment == EditSettingsHorizontalAlignment.Right || Column.HorizontalContentAlignment == HorizontalAlignment.Right;

        // Header (its band's above it), Width, read-only unless the view and the column allow editing, sort arrow.
        internal void Sync(DataViewBase view, GridControl grid)
        {
            var band = grid.Bands.FirstOrDefault(b => b.Columns.Contains(Column));
            object header = Column.Header ?? Column.FieldName;
            Header = band == null ? header : band.Header + Environment.NewLine + header;
            var width = double.IsNaN(Column.Width) ? DataGridLength.Auto : new DataGridLength(Column.Width);
            if (Width.UnitType != width.UnitType || width.IsAbsolute && Width.Value != width.Value) Width = width;
            if (Column.MinWidth > 0) MinWidth = Column.MinWidth;
            IsReadOnly = !view.CanEdit(Column);
            SortMemberPath = Column.FieldName;
            SortDirection = Column.SortOrder == ColumnSortOrder.None ? (ListSortDirection?)null
                : Column.SortOrder == ColumnSortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var binding = new Binding("[" + Key + "]") { Mode = BindingMode.OneWay };
            if (Column.EditSettings is CheckEditSettings && dataItem is GridRowItem row && !row.IsGroup)
            {
                var box = new CheckBox { IsHitTestVisible = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center };
                box.SetBinding(ToggleButton.IsCheckedProperty, binding);
                return box;
            }
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center, TextAlignment = IsRightAligned ? TextAlignment.Right : TextAlignment.Left };
            text.SetBinding(TextBlock.TextProperty, binding);
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => presenter.View?.ActiveEditor ?? (FrameworkElement)new TextBlock();

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            (editingElement as BaseEdit)?.StartEdit(editingEventArgs);
            return null;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement) => presenter.Commit();
        protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue) => presenter.Cancel();

        // A width the user drags is the column's Width (which the saved layout keeps).
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == WidthProperty) presenter?.OnDrawnWidthChanged(this);
        }
    }
}
