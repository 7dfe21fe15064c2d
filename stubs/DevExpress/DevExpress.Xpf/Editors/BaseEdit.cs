// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Editors), written from the client's callers: editors that keep
// their EditValue (a combo box maps its selected item to it through ValueMember) and raise EditValueChanged. They
// draw: each one's template (set in code) hosts the plain WPF control that fits (TextBox, DatePicker, CheckBox,
// ComboBox, a ComboBox of colours), bound both ways to EditValue and read-only while IsReadOnly is set. A grid cell
// edits through the same editors.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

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
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(BaseEdit));
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent("EditValueChanged", RoutingStrategy.Bubble, typeof(EditValueChangedEventHandler), typeof(BaseEdit));

        public event EditValueChangedEventHandler EditValueChanged { add { AddHandler(EditValueChangedEvent, value); } remove { RemoveHandler(EditValueChangedEvent, value); } }
        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public virtual void SelectAll() { }
        protected virtual void OnEditValueChanged(object oldValue, object newValue) => RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, this, oldValue, newValue));

        // The WPF control the template hosts.
        internal Control Inner { get { ApplyTemplate(); return VisualChildrenCount > 0 ? GetVisualChild(0) as Control : null; } }

        // A grid cell starts editing with this editor: it takes the focus (and what started the edit, where it fits).
        internal virtual void StartEdit(RoutedEventArgs e) => Inner?.Focus();

        // The template of an editor type: its control bound both ways to EditValue (through the converter) and kept
        // from input while IsReadOnly.
        internal static void SetTemplate(Type editor, FrameworkElementFactory control, DependencyProperty valueProperty, Func<object, object> toControl, Func<object, object> toValue)
        {
            control.SetBinding(valueProperty, new Binding("EditValue") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Converter = new ValueConverter(toControl, toValue) });
            control.SetBinding(IsHitTestVisibleProperty, new Binding("IsReadOnly") { RelativeSource = RelativeSource.TemplatedParent, Converter = new ValueConverter(v => !(bool)v, null) });
            var template = new ControlTemplate(editor) { VisualTree = control };
            template.Seal();
            TemplateProperty.OverrideMetadata(editor, new FrameworkPropertyMetadata(template));
        }
    }

    sealed class ValueConverter : IValueConverter
    {
        readonly Func<object, object> to, back;
        public ValueConverter(Func<object, object> to, Func<object, object> back) { this.to = to; this.back = back; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => to(value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => back == null ? Binding.DoNothing : back(value);
    }

    public class TextEdit : BaseEdit
    {
        static TextEdit()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Center);
            box.SetBinding(TextBox.IsReadOnlyProperty, new Binding("IsReadOnly") { RelativeSource = RelativeSource.TemplatedParent });
            SetTemplate(typeof(TextEdit), box, TextBox.TextProperty, v => v is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : v is DBNull ? "" : v?.ToString() ?? "", v => v);
        }

        public string Text { get => EditValue?.ToString() ?? string.Empty; set => EditValue = value; }
        public override void SelectAll() => (Inner as TextBox)?.SelectAll();

        // A key typed on the cell becomes the text (a date picker's, in its text box) after what the ShownEditor handlers
        // queued, such as SelectAll; else all the text is selected.
        internal override void StartEdit(RoutedEventArgs e)
        {
            base.StartEdit(e);
            if (!((Inner as TextBox ?? Inner?.Template?.FindName("PART_TextBox", Inner)) is TextBox box)) return;
            if (e is TextCompositionEventArgs typed && typed.Text is string text) Dispatcher.BeginInvoke(new Action(() => { box.Text = text; box.Select(text.Length, 0); }));
            else box.SelectAll();
        }
    }

    public class DateEdit : TextEdit
    {
        static DateEdit() => SetTemplate(typeof(DateEdit), new FrameworkElementFactory(typeof(DatePicker)), DatePicker.SelectedDateProperty,
            v => v is DateTime d ? d : v is string s && DateTime.TryParse(s, out d) ? d : (DateTime?)null, v => v);

        public DateTime DateTime { get => EditValue is DateTime d ? d : DateTime.MinValue; set => EditValue = value; }
    }

    public class CheckEdit : BaseEdit
    {
        static CheckEdit()
        {
            var box = new FrameworkElementFactory(typeof(CheckBox));
            box.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            box.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            SetTemplate(typeof(CheckEdit), box, ToggleButton.IsCheckedProperty, v => IsChecked(v), v => v);
        }

        // A check box's state of a value: a bool, a number other than 0, or "1", "Y", "True".
        internal static bool IsChecked(object value)
        {
            switch (value)
            {
                case bool b: return b;
                case string s: return s == "1" || s.Equals("Y", StringComparison.OrdinalIgnoreCase) || s.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
                case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal: return n.ToDecimal(null) != 0;
                default: return false;
            }
        }

        // A click that starts the edit also ticks or unticks the box.
        internal override void StartEdit(RoutedEventArgs e)
        {
            base.StartEdit(e);
            if (e is MouseButtonEventArgs && !IsReadOnly) EditValue = !IsChecked(EditValue);
        }
    }

    public class ComboBoxEdit : TextEdit
    {
        static ComboBoxEdit()
        {
            var box = new FrameworkElementFactory(typeof(ComboBox));
            box.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ItemsSource") { RelativeSource = RelativeSource.TemplatedParent, Converter = new ValueConverter(ItemsOf, null) });
            box.SetBinding(ItemsControl.DisplayMemberPathProperty, new Binding("DisplayMember") { RelativeSource = RelativeSource.TemplatedParent });
            box.SetBinding(Selector.SelectedValuePathProperty, new Binding("ValueMember") { RelativeSource = RelativeSource.TemplatedParent });
            box.SetBinding(ComboBox.IsEditableProperty, new Binding("IsTextEditable") { RelativeSource = RelativeSource.TemplatedParent });
            // The edit value is shown as the item that holds it, though its type may differ (a cell's number, a list's key).
            box.SetBinding(Selector.SelectedValueProperty, new MultiBinding { Mode = BindingMode.TwoWay, Converter = new ItemValueConverter(),
                Bindings = { new Binding("EditValue") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay }, new Binding { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.OneWay } } });
            box.SetBinding(IsHitTestVisibleProperty, new Binding("IsReadOnly") { RelativeSource = RelativeSource.TemplatedParent, Converter = new ValueConverter(v => !(bool)v, null) });
            var template = new ControlTemplate(typeof(ComboBoxEdit)) { VisualTree = box };
            template.Seal();
            TemplateProperty.OverrideMetadata(typeof(ComboBoxEdit), new FrameworkPropertyMetadata(template));
        }

        /// <summary>A list, or a DataTable (its rows, as DataRowViews).</summary>
        public object ItemsSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool IsTextEditable { get; set; } = true;

        public int SelectedIndex
        {
            get { var items = ItemsOf(ItemsSource); for (int i = 0; i < items.Length; i++) if (Equals(MemberOf(items[i], ValueMember), EditValue)) return i; return -1; }
            set { var items = ItemsOf(ItemsSource); EditValue = value >= 0 && value < items.Length ? MemberOf(items[value], ValueMember) : null; }
        }

        // A click that starts the edit opens the list.
        internal override void StartEdit(RoutedEventArgs e)
        {
            Inner?.Focus();
            if (e is MouseButtonEventArgs && Inner is ComboBox box) box.IsDropDownOpen = true;
        }

        internal static object[] ItemsOf(object source) => ((source as IListSource)?.GetList() ?? source as IEnumerable)?.Cast<object>().ToArray() ?? new object[0];
        internal static object MemberOf(object item, string member) => string.IsNullOrEmpty(member) || item == null ? item : TypeDescriptor.GetProperties(item).Find(member, false)?.GetValue(item);

        // The item whose value is the given one, compared as text where the types differ.
        internal static object FindItem(object source, string valueMember, object value)
            => value == null || value is DBNull ? null : ItemsOf(source).FirstOrDefault(i => MemberOf(i, valueMember) is object v && (Equals(v, value) || v.ToString() == value.ToString()));

        sealed class ItemValueConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
                => values[1] is ComboBoxEdit edit ? MemberOf(FindItem(edit.ItemsSource, edit.ValueMember, values[0]), edit.ValueMember) : null;
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => new[] { value, Binding.DoNothing };
        }
    }

    public class PopupColorEdit : BaseEdit
    {
        // The named colours, and those shown that are none of them.
        static readonly ObservableCollection<object> Choices = new ObservableCollection<object>(typeof(Colors).GetProperties().Select(p => new { Name = p.Name, Color = (Color)p.GetValue(null) }));

        // The colours, each shown as a swatch and its name.
        static PopupColorEdit()
        {
            var box = new FrameworkElementFactory(typeof(ComboBox));
            box.SetValue(ItemsControl.ItemsSourceProperty, Choices);
            box.SetValue(Selector.SelectedValuePathProperty, "Color");
            var item = new FrameworkElementFactory(typeof(StackPanel));
            item.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(WidthProperty, 24.0);
            swatch.SetValue(HeightProperty, 12.0);
            swatch.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            swatch.SetBinding(Shape.FillProperty, new Binding("Color") { Converter = new ValueConverter(v => new SolidColorBrush((Color)v), null) });
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            item.AppendChild(swatch);
            item.AppendChild(name);
            var template = new DataTemplate { VisualTree = item };
            template.Seal();
            box.SetValue(ItemsControl.ItemTemplateProperty, template);
            SetTemplate(typeof(PopupColorEdit), box, Selector.SelectedValueProperty, Listed, v => v);
        }

        // A colour that is none of the named ones joins the list as it is shown, so that it stays the value (a value
        // the list lacks would be shown and written back as none).
        static object Listed(object value)
        {
            if (value is Color c && !Choices.Any(i => Equals(ComboBoxEdit.MemberOf(i, "Color"), c))) Choices.Add(new { Name = c.ToString(), Color = c });
            return value;
        }

        public Color Color { get => EditValue is Color c ? c : Colors.Transparent; set => EditValue = value; }
    }
}
