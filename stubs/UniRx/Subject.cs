// Stand-in for UniRx's Subject<T>: a hot observable that hands each OnNext to its current
// subscribers. Thread-safe: subscribe and publish from any thread; each dispatch uses a snapshot.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly object gate = new object();
        private IObserver<T>[] observers = new IObserver<T>[0];
        private bool stopped;
        private Exception error;

        public void OnNext(T value)
        {
            IObserver<T>[] snapshot;
            lock (gate)
            {
                if (stopped) return;
                snapshot = observers;
            }
            foreach (var o in snapshot) o.OnNext(value);
        }

        public void OnError(Exception e)
        {
            foreach (var o in Stop(e)) o.OnError(e);
        }

        public void OnCompleted()
        {
            foreach (var o in Stop(null)) o.OnCompleted();
        }

        private IObserver<T>[] Stop(Exception e)
        {
            lock (gate)
            {
                if (stopped) return new IObserver<T>[0];
                stopped = true;
                error = e;
                var snapshot = observers;
                observers = new IObserver<T>[0];
                return snapshot;
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (gate)
            {
                if (!stopped)
                {
                    var list = new List<IObserver<T>>(observers) { observer };
                    observers = list.ToArray();
                    return new Disposable(() => Remove(observer));
                }
            }
            if (error != null) observer.OnError(error);
            else observer.OnCompleted();
            return Disposable.Empty;
        }

        private void Remove(IObserver<T> observer)
        {
            lock (gate)
            {
                var list = new List<IObserver<T>>(observers);
                list.Remove(observer);
                observers = list.ToArray();
            }
        }
    }
}
