// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Docking), written from the client's callers: a layout of groups
// and document panels kept as a tree, with a controller that activates and closes panels and raises the manager's
// events; nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    public enum ClosePageButtonShowMode { Default, InActiveTabPageHeader, InAllTabPageHeaders, InActiveTabPageAndTabControlHeader, InAllTabPagesAndTabControlHeader, InTabControlHeader, NoWhere }

    public abstract class BaseLayoutItem : ContentControl
    {
        public object Caption { get; set; }
        public new LayoutGroup Parent { get; internal set; }
        public UIElement Control => Content as UIElement;
        public virtual IEnumerable<BaseLayoutItem> Descendants() { yield return this; }
    }

    public class LayoutPanel : BaseLayoutItem { }
    public class DocumentPanel : LayoutPanel { }

    [ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        public LayoutGroup()
        {
            Items.CollectionChanged += (s, e) =>
            {
                foreach (BaseLayoutItem i in e.OldItems ?? new BaseLayoutItem[0]) if (i.Parent == this) i.Parent = null;
                foreach (BaseLayoutItem i in e.NewItems ?? new BaseLayoutItem[0]) i.Parent = this;
                if (SelectedTabIndex >= Items.Count) SelectedTabIndex = Items.Count - 1;
            };
        }

        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();
        public int SelectedTabIndex { get; set; } = -1;
        public bool HasVisibleItems => Items.Any(i => i.Visibility == Visibility.Visible);
        public void Add(BaseLayoutItem item) => Items.Add(item);
        public void Insert(int index, BaseLayoutItem item) => Items.Insert(System.Math.Min(System.Math.Max(index, 0), Items.Count), item);
        public override IEnumerable<BaseLayoutItem> Descendants() => new[] { this }.Concat(Items.SelectMany(i => i.Descendants()));
    }

    public class DocumentGroup : LayoutGroup
    {
        public ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }
        public TabContentCacheMode TabContentCacheMode { get; set; }
    }

    public class LayoutRoot : LayoutGroup { }

    public class DockController
    {
        readonly DockLayoutManager manager;
        internal DockController(DockLayoutManager manager) { this.manager = manager; }

        public BaseLayoutItem ActiveItem { get; private set; }

        public void Activate(BaseLayoutItem item)
        {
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

    [ContentProperty("LayoutRoot")]
    public class DockLayoutManager : Control
    {
        public static readonly RoutedEvent DockItemActivatedEvent = EventManager.RegisterRoutedEvent("DockItemActivated", RoutingStrategy.Direct, typeof(DockItemActivatedEventHandler), typeof(DockLayoutManager));
        public static readonly RoutedEvent DockItemClosingEvent = EventManager.RegisterRoutedEvent("DockItemClosing", RoutingStrategy.Direct, typeof(DockItemCancelEventHandler), typeof(DockLayoutManager));

        public DockLayoutManager() { DockController = new DockController(this); }

        public event DockItemActivatedEventHandler DockItemActivated { add { AddHandler(DockItemActivatedEvent, value); } remove { RemoveHandler(DockItemActivatedEvent, value); } }
        public event DockItemCancelEventHandler DockItemClosing { add { AddHandler(DockItemClosingEvent, value); } remove { RemoveHandler(DockItemClosingEvent, value); } }

        public LayoutGroup LayoutRoot { get; set; } = new LayoutRoot();
        public DockController DockController { get; }
        public ObservableCollection<BaseLayoutItem> DecomposedItems { get; } = new ObservableCollection<BaseLayoutItem>();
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
