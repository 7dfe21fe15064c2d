// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Editors), written from the client's callers: editors that keep
// their EditValue (a combo box maps its selected item to it through ValueMember) and raise EditValueChanged;
// nothing is drawn.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public enum FilterCondition { Default, StartsWith, Contains, Equals, Like }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue) : base(routedEvent, source) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent("EditValueChanged", RoutingStrategy.Bubble, typeof(EditValueChangedEventHandler), typeof(BaseEdit));

        public event EditValueChangedEventHandler EditValueChanged { add { AddHandler(EditValueChangedEvent, value); } remove { RemoveHandler(EditValueChangedEvent, value); } }
        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get; set; }
        public virtual void SelectAll() { }
        protected virtual void OnEditValueChanged(object oldValue, object newValue) => RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, this, oldValue, newValue));
    }

    public class TextEdit : BaseEdit
    {
        public string Text { get => EditValue?.ToString() ?? string.Empty; set => EditValue = value; }
    }

    public class DateEdit : TextEdit
    {
        public DateTime DateTime { get => EditValue is DateTime d ? d : DateTime.MinValue; set => EditValue = value; }
    }

    public class CheckEdit : BaseEdit { }

    public class ComboBoxEdit : TextEdit
    {
        /// <summary>A list, or a DataTable (its rows, as DataRowViews).</summary>
        public object ItemsSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool IsTextEditable { get; set; } = true;

        public int SelectedIndex
        {
            get { var items = Items(); for (int i = 0; i < items.Length; i++) if (Equals(ValueOf(items[i]), EditValue)) return i; return -1; }
            set { var items = Items(); EditValue = value >= 0 && value < items.Length ? ValueOf(items[value]) : null; }
        }

        object[] Items() => ((ItemsSource as IListSource)?.GetList() ?? ItemsSource as IEnumerable)?.Cast<object>().ToArray() ?? new object[0];
        object ValueOf(object item) => string.IsNullOrEmpty(ValueMember) || item == null ? item : TypeDescriptor.GetProperties(item).Find(ValueMember, false)?.GetValue(item);
    }

    public class PopupColorEdit : BaseEdit
    {
        public Color Color { get => EditValue is Color c ? c : Colors.Transparent; set => EditValue = value; }
    }
}
