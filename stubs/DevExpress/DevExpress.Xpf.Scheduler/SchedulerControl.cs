// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Scheduler), written from the client's callers. The control keeps
// its view type, limit interval, selection and storage (mappings and data source); it draws no calendar. The
// appointments it hands out are those the user would select, so SelectedAppointments stays empty here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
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

    public abstract class SchedulerViewBase : FrameworkContentElement
    {
        public TimeInterval SelectedInterval { get; private set; } = new TimeInterval(DateTime.Today, TimeSpan.Zero);
        internal event EventHandler SelectionChanged;

        public void SetSelection(TimeInterval interval, Resource resource)
        {
            SelectedInterval = interval;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DayView : SchedulerViewBase { }
    public class MonthView : SchedulerViewBase { public int WeekCount { get; set; } = 5; }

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
        public AppointmentMapping Mappings { get; set; } = new AppointmentMapping();
        public ObservableCollection<SchedulerCustomFieldMapping> CustomFieldMappings { get; } = new ObservableCollection<SchedulerCustomFieldMapping>();
        public object DataSource { get; set; }
    }

    public class SchedulerStorage : FrameworkContentElement
    {
        readonly Dictionary<object, Resource> resources = new Dictionary<object, Resource>();
        public AppointmentStorage AppointmentStorage { get; set; } = new AppointmentStorage();
        public Resource CreateResource(object id) => resources.TryGetValue(id, out var r) ? r : resources[id] = new Resource(id);
        public Appointment CreateAppointment(AppointmentType type) => new Appointment(type);
    }

    public class SchedulerControl : Control
    {
        public static readonly DependencyProperty ActiveViewTypeProperty = DependencyProperty.Register("ActiveViewType", typeof(SchedulerViewType), typeof(SchedulerControl),
            new PropertyMetadata(SchedulerViewType.Day, (d, e) => ((SchedulerControl)d).ActiveViewChanged?.Invoke(d, EventArgs.Empty)));

        DayView dayView;
        MonthView monthView;

        public SchedulerControl() { DayView = new DayView(); MonthView = new MonthView(); }

        public event SchedulerMenuEventHandler PopupMenuShowing;
        public event EditAppointmentFormEventHandler EditAppointmentFormShowing;
        public event AppointmentResizeEventHandler AppointmentResizing;
        public event EventHandler ActiveViewChanged;
        public event EventHandler SelectionChanged;

        public SchedulerViewType ActiveViewType { get => (SchedulerViewType)GetValue(ActiveViewTypeProperty); set => SetValue(ActiveViewTypeProperty, value); }
        public DayView DayView { get => dayView; set => dayView = Hook(dayView, value); }
        public MonthView MonthView { get => monthView; set => monthView = Hook(monthView, value); }
        public SchedulerViewBase ActiveView => ActiveViewType == SchedulerViewType.Month ? (SchedulerViewBase)MonthView : DayView;
        public SchedulerStorage Storage { get; set; } = new SchedulerStorage();
        public TimeInterval LimitInterval { get; set; } = new TimeInterval(DateTime.MinValue, DateTime.MaxValue);
        public SchedulerGroupType GroupType { get; set; }
        public TimeInterval SelectedInterval => ActiveView.SelectedInterval;
        public List<Appointment> SelectedAppointments { get; } = new List<Appointment>();

        T Hook<T>(T old, T view) where T : SchedulerViewBase
        {
            if (old != null) old.SelectionChanged -= OnViewSelectionChanged;
            if (view != null) view.SelectionChanged += OnViewSelectionChanged;
            return view;
        }

        void OnViewSelectionChanged(object sender, EventArgs e) { if (sender == ActiveView) SelectionChanged?.Invoke(this, EventArgs.Empty); }
    }
}
