// Stand-in for UniRx's disposable helpers (internal plumbing of the operators): a run-once
// action, and a slot that disposes what is put in it if it was already disposed.
using System;
using System.Threading;

namespace UniRx
{
    internal sealed class Disposable : IDisposable
    {
        public static readonly IDisposable Empty = new Disposable(null);
        private Action action;

        public Disposable(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref action, null)?.Invoke();
        }
    }

    internal sealed class DisposableSlot : IDisposable
    {
        private readonly object gate = new object();
        private IDisposable current;
        private bool disposed;

        public bool IsDisposed { get { lock (gate) return disposed; } }

        public void Set(IDisposable d)
        {
            lock (gate)
            {
                if (!disposed)
                {
                    current = d;
                    return;
                }
            }
            d?.Dispose();
        }

        public void Dispose()
        {
            IDisposable d;
            lock (gate)
            {
                if (disposed) return;
                disposed = true;
                d = current;
                current = null;
            }
            d?.Dispose();
        }
    }
}
