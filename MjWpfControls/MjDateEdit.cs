using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;

namespace MjWpfControls
{
    /// <summary>A date editor: EditValue holds the chosen date (today to begin with, null when cleared), shown through a DatePicker.</summary>
    public class MjDateEdit : BaseEdit
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MjDateEdit));

        public MjDateEdit()
        {
            EditValue = System.DateTime.Today;
            var picker = new FrameworkElementFactory(typeof(DatePicker));
            picker.SetBinding(DatePicker.SelectedDateProperty, new Binding("EditValue") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            picker.SetBinding(IsHitTestVisibleProperty, new Binding("IsReadOnly") { RelativeSource = RelativeSource.TemplatedParent, Converter = new NotConverter() });
            Template = new ControlTemplate(typeof(MjDateEdit)) { VisualTree = picker };
        }

        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        /// <summary>The chosen date; DateTime.MinValue when none is chosen.</summary>
        public DateTime DateTime { get => DateTerm.ToDate(EditValue) ?? DateTime.MinValue; set => EditValue = value; }

        /// <summary>The chosen date as "yyyy-MM-dd".</summary>
        public string DateText => DateTerm.Text(DateTime);

        public void ToDay() => EditValue = DateTime.Today;

        /// <summary>The chosen date for a DataRow: DBNull when none is chosen.</summary>
        public object GetSelectedDateDbNull() => (object)DateTerm.ToDate(EditValue) ?? DBNull.Value;

        sealed class NotConverter : IValueConverter
        {
            public object Convert(object value, Type t, object p, System.Globalization.CultureInfo c) => !(value is bool b && b);
            public object ConvertBack(object value, Type t, object p, System.Globalization.CultureInfo c) => !(value is bool b && b);
        }
    }
}
