// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Docking), written from the client's callers: a layout of groups
// and document panels kept as a tree, with a controller that activates and closes panels and raises the manager's
// events. The manager shows its layout root; a group shows its items side by side, a document group shows its panels
// as tabs (a header strip with captions and close buttons, every panel kept in the tree and the selected one shown).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    public enum ClosePageButtonShowMode { Default, InActiveTabPageHeader, InAllTabPageHeaders, InActiveTabPageAndTabControlHeader, InAllTabPagesAndTabControlHeader, InTabControlHeader, NoWhere }

    public abstract class BaseLayoutItem : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(BaseLayoutItem));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public new LayoutGroup Parent { get; internal set; }
        public UIElement Control => Content as UIElement;
        public virtual IEnumerable<BaseLayoutItem> Descendants() { yield return this; }
    }

    public class LayoutPanel : BaseLayoutItem { }
    public class DocumentPanel : LayoutPanel { }

    [ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        int selectedTabIndex = -1;
        internal DockLayoutManager RootManager;

        public LayoutGroup()
        {
            Items.CollectionChanged += (s, e) =>
            {
                foreach (BaseLayoutItem i in e.OldItems ?? new BaseLayoutItem[0]) if (i.Parent == this) i.Parent = null;
                foreach (BaseLayoutItem i in e.NewItems ?? new BaseLayoutItem[0]) i.Parent = this;
                // The selected tab stays on its item when others come or go before it.
                if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex < selectedTabIndex) selectedTabIndex--;
                else if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex <= selectedTabIndex) selectedTabIndex++;
                if (selectedTabIndex >= Items.Count) selectedTabIndex = Items.Count - 1;
                OnItemsChanged();
            };
        }

        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();
        public int SelectedTabIndex { get => selectedTabIndex; set { selectedTabIndex = value; OnItemsChanged(); } }
        public bool HasVisibleItems => Items.Any(i => i.Visibility == Visibility.Visible);
        public void Add(BaseLayoutItem item) => Items.Add(item);
        public void Insert(int index, BaseLayoutItem item) => Items.Insert(System.Math.Min(System.Math.Max(index, 0), Items.Count), item);
        public override IEnumerable<BaseLayoutItem> Descendants() => new[] { this }.Concat(Items.SelectMany(i => i.Descendants()));

        internal DockLayoutManager Manager => Parent?.Manager ?? RootManager;

        // A plain group lays its items side by side.
        protected virtual void OnItemsChanged()
        {
            var panel = Content as UniformGrid ?? (UniformGrid)(Content = new UniformGrid { Rows = 1 });
            foreach (var gone in panel.Children.OfType<BaseLayoutItem>().Except(Items).ToList()) panel.Children.Remove(gone);
            for (int i = 0; i < Items.Count; i++)
                if (!panel.Children.Contains(Items[i])) panel.Children.Insert(System.Math.Min(i, panel.Children.Count), Items[i]);
        }
    }

    public class DocumentGroup : LayoutGroup
    {
        sealed class Tab { public Border Page; public StackPanel Header; public Button Close; }

        ClosePageButtonShowMode closeMode;
        readonly ListBox headers = new ListBox { BorderThickness = new Thickness(0) };
        readonly Button closeActive = new Button { Content = "×", Padding = new Thickness(4, 0, 4, 0), Focusable = false };
        readonly System.Windows.Controls.Grid pages = new System.Windows.Controls.Grid();
        readonly Dictionary<BaseLayoutItem, Tab> tabs = new Dictionary<BaseLayoutItem, Tab>();
        bool updating;

        public DocumentGroup()
        {
            var strip = new DockPanel();
            DockPanel.SetDock(closeActive, Dock.Right);
            strip.Children.Add(closeActive);
            strip.Children.Add(headers);
            ScrollViewer.SetHorizontalScrollBarVisibility(headers, ScrollBarVisibility.Disabled);
            headers.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            headers.SelectionChanged += (s, e) => { if (!updating && headers.SelectedIndex >= 0) Activate(Items[headers.SelectedIndex]); };
            closeActive.Click += (s, e) => { if (SelectedTabIndex >= 0 && SelectedTabIndex < Items.Count) CloseItem(Items[SelectedTabIndex]); };
            var root = new DockPanel();
            DockPanel.SetDock(strip, Dock.Top);
            root.Children.Add(strip);
            root.Children.Add(pages);
            Content = root;
            OnItemsChanged();
        }

        public ClosePageButtonShowMode ClosePageButtonShowMode { get => closeMode; set { closeMode = value; OnItemsChanged(); } }
        /// <summary>
        /// The mode is only stored, and every panel stays in the tree whatever it is set to, unlike
        /// DevExpress, where None (the default) keeps only the selected tab's content loaded.
        /// </summary>
        public TabContentCacheMode TabContentCacheMode { get; set; }

        void Activate(BaseLayoutItem item) { if (Manager != null) Manager.DockController.Activate(item); else SelectedTabIndex = Items.IndexOf(item); }
        void CloseItem(BaseLayoutItem item) { if (Manager != null) Manager.DockController.Close(item); else Items.Remove(item); }

        // Every panel stays in the tree (so it loads once and keeps its state); only the selected one is shown.
        protected override void OnItemsChanged()
        {
            updating = true;
            foreach (var gone in tabs.Keys.Except(Items).ToList()) { pages.Children.Remove(tabs[gone].Page); tabs[gone].Page.Child = null; tabs.Remove(gone); }
            foreach (var item in Items.Where(i => !tabs.ContainsKey(i))) pages.Children.Add((tabs[item] = NewTab(item)).Page);
            if (!headers.Items.Cast<object>().SequenceEqual(Items.Select(i => tabs[i].Header)))
            {
                headers.Items.Clear();
                foreach (var item in Items) headers.Items.Add(tabs[item].Header);
            }
            bool inAll = closeMode == ClosePageButtonShowMode.InAllTabPageHeaders || closeMode == ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader;
            bool inActive = closeMode == ClosePageButtonShowMode.InActiveTabPageHeader || closeMode == ClosePageButtonShowMode.InActiveTabPageAndTabControlHeader;
            for (int i = 0; i < Items.Count; i++)
            {
                var tab = tabs[Items[i]];
                bool selected = i == SelectedTabIndex;
                tab.Page.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
                tab.Close.Visibility = inAll || inActive && selected ? Visibility.Visible : Visibility.Collapsed;
            }
            headers.SelectedIndex = SelectedTabIndex;
            closeActive.Visibility = closeMode == ClosePageButtonShowMode.Default || closeMode == ClosePageButtonShowMode.InTabControlHeader
                || closeMode == ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader || closeMode == ClosePageButtonShowMode.InActiveTabPageAndTabControlHeader
                ? Visibility.Visible : Visibility.Collapsed;
            updating = false;
        }

        // A tab: the page that holds the panel, and a header with its caption and close button.
        Tab NewTab(BaseLayoutItem item)
        {
            var caption = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
            caption.SetBinding(ContentPresenter.ContentProperty, new Binding("Caption") { Source = item });
            var tab = new Tab { Page = new Border { Child = item }, Header = new StackPanel { Orientation = Orientation.Horizontal },
                Close = new Button { Content = "×", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), Focusable = false } };
            tab.Close.Click += (s, e) => CloseItem(item);
            tab.Header.Children.Add(caption);
            tab.Header.Children.Add(tab.Close);
            return tab;
        }
    }

    public class LayoutRoot : LayoutGroup { }

    public class DockController
    {
        readonly DockLayoutManager manager;
        internal DockController(DockLayoutManager manager) { this.manager = manager; }

        public BaseLayoutItem ActiveItem { get; private set; }

        public void Activate(BaseLayoutItem item)
        {
            // Only DockItemActivated is raised, with no cancellable DockItemActivating before it,
            // unlike DevExpress, which raises both.
            if (item == null || ActiveItem == item) return;
            var old = ActiveItem;
            ActiveItem = item;
            if (item.Parent != null) item.Parent.SelectedTabIndex = item.Parent.Items.IndexOf(item);
            manager.RaiseEvent(new DockItemActivatedEventArgs(DockLayoutManager.DockItemActivatedEvent, manager, item, old));
        }

        // Asks the manager's DockItemClosing handlers; a cancelled close leaves the item where it is.
        public bool Close(BaseLayoutItem item)
        {
            var closing = new ItemCancelEventArgs(DockLayoutManager.DockItemClosingEvent, manager, item);
            manager.RaiseEvent(closing);
            if (closing.Cancel) return false;
            // The closed item is only taken out of its group, and no DockItemClosed event follows,
            // unlike DevExpress, which raises DockItemClosed once the close is done.
            var group = item.Parent;
            group?.Items.Remove(item);
            if (ActiveItem == item)
            {
                ActiveItem = null;
                if (group != null && group.Items.Count > 0) Activate(group.Items[System.Math.Max(group.SelectedTabIndex, 0)]);
            }
            return true;
        }
    }

    // Shows its layout root, which shows the groups and panels under it.
    [ContentProperty("LayoutRoot")]
    public class DockLayoutManager : Control
    {
        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register("LayoutRoot", typeof(LayoutGroup), typeof(DockLayoutManager),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue is LayoutGroup old) old.RootManager = null;
                if (e.NewValue is LayoutGroup root) root.RootManager = (DockLayoutManager)d;
            }));
        public static readonly RoutedEvent DockItemActivatedEvent = EventManager.RegisterRoutedEvent("DockItemActivated", RoutingStrategy.Direct, typeof(DockItemActivatedEventHandler), typeof(DockLayoutManager));
        public static readonly RoutedEvent DockItemClosingEvent = EventManager.RegisterRoutedEvent("DockItemClosing", RoutingStrategy.Direct, typeof(DockItemCancelEventHandler), typeof(DockLayoutManager));

        public DockLayoutManager()
        {
            DockController = new DockController(this);
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("LayoutRoot") { RelativeSource = RelativeSource.TemplatedParent });
            Template = new ControlTemplate(typeof(DockLayoutManager)) { VisualTree = presenter };
            LayoutRoot = new LayoutRoot();
        }

        public event DockItemActivatedEventHandler DockItemActivated { add { AddHandler(DockItemActivatedEvent, value); } remove { RemoveHandler(DockItemActivatedEvent, value); } }
        public event DockItemCancelEventHandler DockItemClosing { add { AddHandler(DockItemClosingEvent, value); } remove { RemoveHandler(DockItemClosingEvent, value); } }

        public LayoutGroup LayoutRoot { get => (LayoutGroup)GetValue(LayoutRootProperty); set => SetValue(LayoutRootProperty, value); }
        public DockController DockController { get; }
        public ObservableCollection<BaseLayoutItem> DecomposedItems { get; } = new ObservableCollection<BaseLayoutItem>();
        /// <summary>
        /// The actions are only collected, and this layout shows no context menu, so removing an
        /// item by name changes nothing here, unlike DevExpress, which applies them to its dock
        /// item menus.
        /// </summary>
        public ObservableCollection<IControllerAction> ContextMenuCustomizations { get; } = new ObservableCollection<IControllerAction>();

        public BaseLayoutItem[] GetItems() => (LayoutRoot?.Descendants() ?? Enumerable.Empty<BaseLayoutItem>()).Where(i => i != LayoutRoot).ToArray();
        public BaseLayoutItem GetItem(string name) => GetItems().FirstOrDefault(i => i.Name == name);
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public delegate void DockItemActivatedEventHandler(object sender, DockItemActivatedEventArgs e);
    public delegate void DockItemCancelEventHandler(object sender, ItemCancelEventArgs e);

    public class DockItemActivatedEventArgs : RoutedEventArgs
    {
        public DockItemActivatedEventArgs(RoutedEvent routedEvent, object source, BaseLayoutItem item, BaseLayoutItem oldItem) : base(routedEvent, source) { Item = item; OldItem = oldItem; }
        public BaseLayoutItem Item { get; }
        public BaseLayoutItem OldItem { get; }
    }

    public class ItemCancelEventArgs : RoutedEventArgs
    {
        public ItemCancelEventArgs(RoutedEvent routedEvent, object source, BaseLayoutItem item) : base(routedEvent, source) { Item = item; }
        public BaseLayoutItem Item { get; }
        public bool Cancel { get; set; }
    }
}
