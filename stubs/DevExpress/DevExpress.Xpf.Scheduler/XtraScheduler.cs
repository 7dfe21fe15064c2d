// Stand-in for DevExpress v15.2 (DevExpress.XtraScheduler: appointments, intervals, resources), written from the
// client's callers.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraScheduler
{
    public enum SchedulerViewType { Day, Week, Month, WorkWeek, Timeline }
    public enum SchedulerGroupType { None, Date, Resource }
    public enum AppointmentType { Normal, Pattern, Occurrence, ChangedOccurrence, DeletedOccurrence }

    public class TimeInterval
    {
        public TimeInterval(DateTime start, DateTime end) { Start = start; End = end; }
        public TimeInterval(DateTime start, TimeSpan duration) : this(start, start + duration) { }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class Resource
    {
        public Resource(object id) { Id = id; }
        public object Id { get; }
    }

    // Custom field values by name; a name never set reads as null.
    public class CustomFieldCollection
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public object this[string name] { get => values.TryGetValue(name, out var v) ? v : null; set => values[name] = value; }
    }

    public class Appointment
    {
        public Appointment(AppointmentType type) { Type = type; }
        public AppointmentType Type { get; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public CustomFieldCollection CustomFields { get; } = new CustomFieldCollection();
    }
}
