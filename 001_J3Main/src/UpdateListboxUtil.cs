/*
 * Adds an item to a WPF ListBox from any thread by running Items.Add synchronously on the list's
 * Dispatcher at Background priority.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace J3Main
{
    static class UpdateListboxUtil
    {
        private delegate void UpdateListboxDelegate(ListBox list, Object item);

        static private UpdateListboxDelegate UpdateListbox = new UpdateListboxDelegate(UpdateListboxSafe);

        private static void UpdateListboxSafe(ListBox list, object item)
        {
            list.Items.Add(item);
        }

        public static void AddListboxItem(object sender, Object item)
        {
            if (sender == null) return;

            ListBox list = sender as ListBox;
            if (list == null) return;

            list.Dispatcher.Invoke(UpdateListbox, DispatcherPriority.Background, list, item);
            // Each added item also pauses the caller 10 ms. Null and non-ListBox senders are
            // ignored.
            Thread.Sleep(10);
        }
    }
}
