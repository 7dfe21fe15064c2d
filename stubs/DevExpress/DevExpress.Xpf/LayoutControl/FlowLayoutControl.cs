// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.LayoutControl.FlowLayoutControl), written from the client's callers.
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.LayoutControl
{
    public class FlowLayoutControl : ItemsControl
    {
        Size itemsSize;
        public Size MaximizedElementOriginalSize { get; set; } = new Size(double.NaN, double.NaN);
        public event EventHandler<ValueChangedEventArgs<Size>> ItemsSizeChanged;

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var size = base.ArrangeOverride(arrangeBounds);
            if (size != itemsSize) { var old = itemsSize; itemsSize = size; ItemsSizeChanged?.Invoke(this, new ValueChangedEventArgs<Size>(old, size)); }
            return size;
        }
    }
}

namespace DevExpress.Xpf.Core
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }
}
