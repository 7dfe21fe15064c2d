/*
 * Lets any thread set a WPF ProgressBar's Value or Maximum by running the assignment through the
 * bar's Dispatcher. Dispatcher.Invoke is synchronous, so the caller waits until the assignment has
 * run at Background priority.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace J3Main.Modules
{
    static class UpdateProgressUtil
    {
        private delegate void UpdateProgressDelegate(DependencyProperty dp, ProgressBar bar, int value);

        /// <summary>
        /// A single shared delegate instance serves both public methods.
        /// </summary>
        static private UpdateProgressDelegate UpdateProgress = new UpdateProgressDelegate(UpdateProgressSafe);

        private static void UpdateProgressSafe(DependencyProperty dp, ProgressBar bar, int value)
        {
            // Any property other than ValueProperty sets Maximum.
            if (dp == ProgressBar.ValueProperty)
            {
                bar.Value = value;
            }
            else // Maximum
            {
                bar.Maximum = value;
            }
        }

        public static void SetValue(object sender, int value)
        {
            if (sender == null) return;

            // A non-null sender that is not a ProgressBar is ignored silently.
            ProgressBar bar = sender as ProgressBar;
            if (bar == null) return;

            bar.Dispatcher.Invoke(UpdateProgress, DispatcherPriority.Background, ProgressBar.ValueProperty, bar, value);
            // Every successful call pauses the caller a further 10 ms, so 500 updates cost at
            // least 5 s.
            Thread.Sleep(10);

        }

        public static void SetMaximum(object sender, int value)
        {
            if (sender == null) return;

            ProgressBar bar = sender as ProgressBar;
            if (bar == null) return;

            bar.Dispatcher.Invoke(UpdateProgress, DispatcherPriority.Background, ProgressBar.MaximumProperty, bar, value);
            Thread.Sleep(10);
        }
    }
}
