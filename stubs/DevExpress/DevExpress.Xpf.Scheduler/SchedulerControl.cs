// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Scheduler), written from the client's callers. The control
// draws its active view with plain WPF elements: the month view as WeekCount weeks of days (weeks begin on Sunday, as
// the screen counts them) from the week of the shown month's first day, the day view as the shown day's half-hour
// slots. Each day or slot holds the appointments read from the storage's data source through its appointment mapping
// (start, end, subject, description) and custom field mappings. The views share one selection: a click selects a
// cell (SelectedInterval, SelectionChanged), a click on an appointment selects it (SelectedAppointments) and its cell;
// a double click that no MouseDoubleClick handler took raises EditAppointmentFormShowing with the appointment, or with
// a new one on the cell; a right click raises PopupMenuShowing and shows the items left in the menu. Days outside the
// limit interval are greyed and can't be selected. Appointments are not dragged or resized here (AppointmentResizing
// is never raised). The print adapter prints the view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.XtraScheduler;

namespace DevExpress.Xpf.Scheduler
{
    public delegate void SchedulerMenuEventHandler(object sender, SchedulerMenuEventArgs e);
    public delegate void EditAppointmentFormEventHandler(object sender, EditAppointmentFormEventArgs e);
    public delegate void AppointmentResizeEventHandler(object sender, AppointmentResizeEventArgs e);

    public class SchedulerMenuEventArgs : RoutedEventArgs
    {
        public SchedulerMenuEventArgs(PopupMenu menu) { Menu = menu; }
        public PopupMenu Menu { get; }
    }

    public class EditAppointmentFormEventArgs : EventArgs
    {
        public EditAppointmentFormEventArgs(Appointment appointment, Window form) { Appointment = appointment; Form = form; }
        public Appointment Appointment { get; }
        public Window Form { get; set; }
        public bool Cancel { get; set; }
    }

    public class AppointmentResizeEventArgs : EventArgs
    {
        public AppointmentResizeEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; }
        public bool Allow { get; set; } = true;
        public bool Handled { get; set; }
    }

    // A view of its scheduler, whose selection all its views share.
    public abstract class SchedulerViewBase : FrameworkContentElement
    {
        internal SchedulerControl Control;

        public TimeInterval SelectedInterval => Control.Selection;

        public void SetSelection(TimeInterval interval, Resource resource) => Control.Select(interval);
    }

    public class DayView : SchedulerViewBase { }

    public class MonthView : SchedulerViewBase
    {
        int weekCount = 5;
        public int WeekCount { get => weekCount; set { weekCount = value; Control?.Redraw(); } }
    }

    public class SchedulerCustomFieldMapping
    {
        public string Name { get; set; }
        public string Member { get; set; }
    }

    public class AppointmentMapping
    {
        public string Start { get; set; }
        public string End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
    }

    public class AppointmentStorage
    {
        object dataSource;
        internal SchedulerStorage Owner;

        public AppointmentMapping Mappings { get; set; } = new AppointmentMapping();
        public ObservableCollection<SchedulerCustomFieldMapping> CustomFieldMappings { get; } = new ObservableCollection<SchedulerCustomFieldMapping>();
        public object DataSource { get => dataSource; set { dataSource = value; Owner?.Control?.OnDataChanged(); } }

        // The data source's rows (a table's rows, or a list's items) as appointments, read through the mappings; a member
        // the row lacks reads as null, and a row whose start is no date gives none. An appointment without an end
        // after its start ends where it starts.
        internal List<Appointment> Read()
        {
            var appointments = new List<Appointment>();
            var rows = DataSource is IListSource source ? source.GetList() : DataSource as IEnumerable;
            foreach (var row in rows ?? new object[0])
            {
                var properties = TypeDescriptor.GetProperties(row);
                object Value(string member) => string.IsNullOrEmpty(member) ? null : properties.Find(member, true)?.GetValue(row);
                if (!(Value(Mappings.Start) is DateTime start) && !DateTime.TryParse(Convert.ToString(Value(Mappings.Start)), out start)) continue;
                if (!(Value(Mappings.End) is DateTime end) && !DateTime.TryParse(Convert.ToString(Value(Mappings.End)), out end) || end < start) end = start;
                var appointment = new Appointment(AppointmentType.Normal)
                {
                    Start = start,
                    End = end,
                    Subject = Convert.ToString(Value(Mappings.Subject)),
                    Description = Convert.ToString(Value(Mappings.Description)),
                };
                foreach (var field in CustomFieldMappings) appointment.CustomFields[field.Name] = Value(field.Member);
                appointments.Add(appointment);
            }
            return appointments;
        }
    }

    public class SchedulerStorage : FrameworkContentElement
    {
        readonly Dictionary<object, Resource> resources = new Dictionary<object, Resource>();
        AppointmentStorage appointmentStorage;
        internal SchedulerControl Control;

        public SchedulerStorage() { AppointmentStorage = new AppointmentStorage(); }

        public AppointmentStorage AppointmentStorage { get => appointmentStorage; set { appointmentStorage = value; value.Owner = this; Control?.OnDataChanged(); } }
        public Resource CreateResource(object id) => resources.TryGetValue(id, out var r) ? r : resources[id] = new Resource(id);
        public Appointment CreateAppointment(AppointmentType type) => new Appointment(type);
    }

    public class SchedulerControl : Control
    {
        public static readonly DependencyProperty ActiveViewTypeProperty = DependencyProperty.Register("ActiveViewType", typeof(SchedulerViewType), typeof(SchedulerControl),
            new PropertyMetadata(SchedulerViewType.Day, (d, e) =>
            {
                ((SchedulerControl)d).ActiveViewChanged?.Invoke(d, EventArgs.Empty);
                ((SchedulerControl)d).Redraw();
            }));
        static readonly Brush SelectedCell = new SolidColorBrush(Color.FromRgb(0xCC, 0xE4, 0xF7)), OutsideLimit = new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xEE));

        DayView dayView;
        MonthView monthView;
        SchedulerStorage storage;
        TimeInterval limitInterval = new TimeInterval(DateTime.MinValue, DateTime.MaxValue);
        List<Appointment> appointments = new List<Appointment>();
        readonly PendingDraw redraw;
        Border view;

        public SchedulerControl()
        {
            redraw = new PendingDraw(Dispatcher, () =>
            {
                if (view == null) return;
                var shown = BuildView(ShownDay(), true);
                // The day view keeps its scroller, so that it stays at the hours the user scrolled to.
                if (ActiveViewType == SchedulerViewType.Month) view.Child = shown;
                else if (view.Child is ScrollViewer day) day.Content = shown;
                else view.Child = new ScrollViewer { Content = shown, Focusable = false };
            });
            Template = new ControlTemplate(typeof(SchedulerControl)) { VisualTree = new FrameworkElementFactory(typeof(Border), "view") };
            DayView = new DayView();
            MonthView = new MonthView();
            Storage = new SchedulerStorage();
        }

        public event SchedulerMenuEventHandler PopupMenuShowing;
        public event EditAppointmentFormEventHandler EditAppointmentFormShowing;
        public event AppointmentResizeEventHandler AppointmentResizing;
        public event EventHandler ActiveViewChanged;
        public event EventHandler SelectionChanged;

        public SchedulerViewType ActiveViewType { get => (SchedulerViewType)GetValue(ActiveViewTypeProperty); set => SetValue(ActiveViewTypeProperty, value); }
        public DayView DayView { get => dayView; set { dayView = value; value.Control = this; Redraw(); } }
        public MonthView MonthView { get => monthView; set { monthView = value; value.Control = this; Redraw(); } }
        public SchedulerViewBase ActiveView => ActiveViewType == SchedulerViewType.Month ? (SchedulerViewBase)MonthView : DayView;
        public SchedulerStorage Storage { get => storage; set { storage = value; value.Control = this; OnDataChanged(); } }
        public TimeInterval LimitInterval { get => limitInterval; set { limitInterval = value; Redraw(); } }
        public SchedulerGroupType GroupType { get; set; }
        public TimeInterval SelectedInterval => ActiveView.SelectedInterval;
        public List<Appointment> SelectedAppointments { get; } = new List<Appointment>();

        internal TimeInterval Selection { get; private set; } = new TimeInterval(DateTime.Today, TimeSpan.Zero);

        internal void Select(TimeInterval interval)
        {
            Selection = interval;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            Redraw();
        }

        // New data gives new appointments: the old selection of appointments goes with the old ones.
        internal void OnDataChanged()
        {
            appointments = Storage.AppointmentStorage.Read();
            SelectedAppointments.Clear();
            Redraw();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            view = (Border)GetTemplateChild("view");
            Redraw();
        }

        internal void Redraw() => redraw.Ask();

        // The page the print adapter prints: the active view of the interval's first day, under its month or day.
        internal UIElement PrintView(TimeInterval interval, Size area)
        {
            var day = interval.Start.Date;
            var page = new DockPanel { Width = area.Width, Height = area.Height };
            var caption = new TextBlock { Text = day.ToString(ActiveViewType == SchedulerViewType.Month ? "yyyy-MM" : "yyyy-MM-dd ddd"), FontSize = 16, FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) };
            DockPanel.SetDock(caption, Dock.Top);
            page.Children.Add(caption);
            page.Children.Add(BuildView(day, false));
            return page;
        }

        // The selected day, or the limit's first day when the selection lies outside the limit.
        DateTime ShownDay() => InLimit(Selection.Start) ? Selection.Start.Date : LimitInterval.Start.Date;

        bool InLimit(DateTime time) => time.Date >= LimitInterval.Start.Date && (time.Date < LimitInterval.End || time.Date == LimitInterval.Start.Date);

        // Whether [start, end) meets the cell [from, to); an interval without length meets the cell it starts in.
        static bool Meets(DateTime start, DateTime end, DateTime from, DateTime to) => start < to && (end > from || start >= from);

        // The month view: the weekday names over WeekCount weeks from the Sunday on or before the month's first day. The
        // day view: the day over its half-hour slots. Only a live view shows the selection.
        FrameworkElement BuildView(DateTime day, bool live)
        {
            var names = new UniformGrid { Rows = 1 };
            var cells = new UniformGrid();
            if (ActiveViewType == SchedulerViewType.Month)
            {
                var first = new DateTime(day.Year, day.Month, 1);
                first = first.AddDays(-(int)first.DayOfWeek);
                for (int i = 0; i < 7; i++) names.Children.Add(new TextBlock { Text = first.AddDays(i).ToString("ddd"), TextAlignment = TextAlignment.Center });
                cells.Columns = 7;
                cells.Rows = MonthView.WeekCount;
                for (int i = 0; i < 7 * MonthView.WeekCount; i++) cells.Children.Add(Cell(first.AddDays(i), first.AddDays(i + 1), first.AddDays(i).Day.ToString(), Orientation.Vertical, live));
            }
            else
            {
                names.Children.Add(new TextBlock { Text = day.ToString("yyyy-MM-dd ddd"), TextAlignment = TextAlignment.Center });
                cells.Columns = 1;
                for (var slot = day; slot < day.AddDays(1); slot = slot.AddMinutes(30))
                    cells.Children.Add(Cell(slot, slot.AddMinutes(30), slot.Minute == 0 ? slot.ToString("HH:mm") : "", Orientation.Horizontal, live));
                if (live) cells.Height = 48 * 24;
            }
            DockPanel.SetDock(names, Dock.Top);
            return new DockPanel { Background = Brushes.White, Children = { names, cells } };
        }

        // A cell: its caption and the appointments that meet it, each tagged with what a click on it selects.
        Border Cell(DateTime from, DateTime to, string caption, Orientation orientation, bool live)
        {
            var items = new StackPanel { Orientation = orientation };
            items.Children.Add(new TextBlock { Text = caption, MinWidth = orientation == Orientation.Horizontal ? 44 : 0, Margin = new Thickness(3, 1, 3, 1),
                Foreground = InLimit(from) ? Brushes.Black : Brushes.Gray });
            foreach (var appointment in appointments.Where(a => Meets(a.Start, a.End, from, to)))
            {
                bool selected = live && SelectedAppointments.Contains(appointment);
                items.Children.Add(new Border
                {
                    Tag = appointment,
                    ToolTip = string.IsNullOrEmpty(appointment.Description) ? null : appointment.Description,
                    Margin = new Thickness(2, 0, 2, 1),
                    Padding = new Thickness(2, 0, 2, 0),
                    Background = selected ? Brushes.Gold : Brushes.LightGoldenrodYellow,
                    BorderBrush = Brushes.DarkGoldenrod,
                    BorderThickness = new Thickness(selected ? 2 : 1),
                    Child = new TextBlock { Text = appointment.Subject, TextTrimming = TextTrimming.CharacterEllipsis },
                });
            }
            bool cellSelected = live && (ActiveViewType == SchedulerViewType.Month || Selection.End - Selection.Start < TimeSpan.FromDays(1))
                && Meets(Selection.Start, Selection.End, from, to);
            return new Border
            {
                Tag = new TimeInterval(from, to),
                Background = !InLimit(from) ? OutsideLimit : cellSelected ? SelectedCell : Brushes.White,
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0.5),
                ClipToBounds = true,
                Child = items,
            };
        }

        // What the element under the mouse, or the nearest element around it, is tagged with.
        T Tagged<T>(object source) where T : class
        {
            for (var element = source as DependencyObject; element != null && element != this;
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                if (element is FrameworkElement framework && framework.Tag is T tagged) return tagged;
            }
            return null;
        }

        // Selects the cell under the mouse, and the appointment there if any; false outside a cell or the limit.
        bool SelectAt(MouseButtonEventArgs e, out TimeInterval cell, out Appointment appointment)
        {
            cell = Tagged<TimeInterval>(e.OriginalSource);
            appointment = Tagged<Appointment>(e.OriginalSource);
            if (cell == null || !InLimit(cell.Start)) return false;
            SelectedAppointments.Clear();
            if (appointment != null) SelectedAppointments.Add(appointment);
            Select(cell);
            return true;
        }

        void ShowEditForm(Appointment appointment, TimeInterval cell)
        {
            if (appointment == null)
            {
                appointment = Storage.CreateAppointment(AppointmentType.Normal);
                appointment.Start = cell.Start;
                appointment.End = cell.End;
            }
            var args = new EditAppointmentFormEventArgs(appointment, null);
            EditAppointmentFormShowing?.Invoke(this, args);
            if (!args.Cancel) args.Form?.ShowDialog();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 1) SelectAt(e, out _, out _);
        }

        // The MouseDoubleClick handlers come first; a double click none of them took opens the edit form.
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!e.Handled && e.ChangedButton == MouseButton.Left && Tagged<TimeInterval>(e.OriginalSource) is TimeInterval cell && InLimit(cell.Start))
                ShowEditForm(Tagged<Appointment>(e.OriginalSource), cell);
        }

        // The menu of the cell or appointment under the mouse: one item that opens it (or a new one on the cell), which
        // the PopupMenuShowing handlers may change; what is left is shown.
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (!SelectAt(e, out var cell, out var appointment)) return;
            var open = new MenuItem { Header = appointment == null ? "새 일정" : "열기" };
            open.Click += (s, a) => ShowEditForm(appointment, cell);
            var menu = new PopupMenu();
            menu.Items.Add(open);
            PopupMenuShowing?.Invoke(this, new SchedulerMenuEventArgs(menu));
            if (menu.Items.Count > 0) new ContextMenu { ItemsSource = menu.Items, PlacementTarget = this, IsOpen = true };
            e.Handled = true;
        }
    }
}
