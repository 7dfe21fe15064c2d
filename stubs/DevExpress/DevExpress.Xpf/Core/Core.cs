// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Core and .Bars), written from the client's callers.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public enum TabContentCacheMode { None, CacheAllTabs, CacheTabsOnSelecting }

    public class ContentControlBase : ContentControl { }

    // Themes are not drawn here; the theme name given to an element is kept on it.
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static string GetThemeName(DependencyObject obj) => (string)obj.GetValue(ThemeNameProperty);
        public static void SetThemeName(DependencyObject obj, string value) => obj.SetValue(ThemeNameProperty, value);
    }
}

namespace DevExpress.Xpf.Bars
{
    public interface IControllerAction { }

    // A customization of a built-in context menu: removes the named item.
    public class RemoveBarItemAndLinkAction : IControllerAction { public string ItemName { get; set; } }

    public class PopupMenu : FrameworkContentElement { public ObservableCollection<object> Items { get; } = new ObservableCollection<object>(); }
}
