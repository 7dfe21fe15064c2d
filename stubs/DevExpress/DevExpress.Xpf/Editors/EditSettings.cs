// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Editors.Settings: the editor settings of grid columns), written
// from the client's callers.
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    public enum EditSettingsHorizontalAlignment { Left, Right, Center, Stretch }

    public abstract class BaseEditSettings : FrameworkContentElement
    {
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
    }

    public class TextEditSettings : BaseEditSettings
    {
        public string DisplayFormat { get; set; }
    }

    public class CheckEditSettings : BaseEditSettings { }
    public class DateEditSettings : TextEditSettings { }
}
