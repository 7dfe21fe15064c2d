// Stand-in helper for the DevExpress WPF v15.2 controls that draw themselves (chart, scheduler): a draw asked for
// many times in a run of changes (a new data source, its members, the size) is done once, after them.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

// The scheduler's control draws through PendingDraw, and its report lays out its page through PrintPages.
[assembly: InternalsVisibleTo("DevExpress.Xpf.Scheduler.v15.2")]

namespace DevExpress.Xpf.Core
{
    sealed class PendingDraw
    {
        readonly Dispatcher dispatcher;
        readonly Action draw;
        bool pending;

        internal PendingDraw(Dispatcher dispatcher, Action draw) { this.dispatcher = dispatcher; this.draw = draw; }

        internal void Ask()
        {
            if (pending) return;
            pending = true;
            dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { pending = false; draw(); }));
        }
    }
}
