// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Editors.Settings: the editor settings of grid columns), written
// from the client's callers. The grid draws by them: a cell's display format and alignment, a combo column's
// DisplayMember text (GetDisplayText gives it to a printout), a check box; and a cell edits with the drawn editor
// CreateEditor gives.
using System.Collections;
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    public enum EditSettingsHorizontalAlignment { Left, Right, Center, Stretch }

    public abstract class BaseEditSettings : FrameworkContentElement
    {
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
        public string DisplayFormat { get; set; }
        public bool AllowNullInput { get; set; }
        public bool ValidateOnTextInput { get; set; } = true;

        // The editor the grid opens on a cell of a column with these settings.
        internal virtual BaseEdit CreateEditor() => new TextEdit();
    }

    public class TextEditSettings : BaseEditSettings
    {
        public TextWrapping TextWrapping { get; set; }
    }

    public class CheckEditSettings : BaseEditSettings
    {
        internal override BaseEdit CreateEditor() => new CheckEdit();
    }

    public class DateEditSettings : TextEditSettings
    {
        internal override BaseEdit CreateEditor() => new DateEdit();
    }

    public class ComboBoxEditSettings : TextEditSettings
    {
        public object ItemsSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool IsTextEditable { get; set; } = true;
        public bool AutoComplete { get; set; }
        public bool IncrementalFiltering { get; set; }
        public bool AllowSpinOnMouseWheel { get; set; } = true;
        public FilterCondition FilterCondition { get; set; }

        internal override BaseEdit CreateEditor() => new ComboBoxEdit { ItemsSource = ItemsSource, DisplayMember = DisplayMember, ValueMember = ValueMember, IsTextEditable = IsTextEditable };

        /// <summary>The text a value is shown as: its item's DisplayMember (the value itself where the list holds none).</summary>
        public string GetDisplayText(object editValue)
            => System.Convert.ToString(ComboBoxEdit.FindItem(ItemsSource, ValueMember, editValue) is object item ? ComboBoxEdit.MemberOf(item, DisplayMember) : editValue);
    }
}
