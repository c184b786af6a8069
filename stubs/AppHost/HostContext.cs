// Part of the stand-in for the phone platform: the main thread's queue. The app's handlers are
// async void, and their builder tells this context when one starts and ends, so the host knows when
// every handler has come to rest.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AppHost
{
    class HostContext : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int operations;

        public int Operations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        public bool TryTake(TimeSpan wait, out Action work) => queue.TryTake(out work, wait);
    }
}
