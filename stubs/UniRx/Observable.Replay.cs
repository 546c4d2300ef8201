// Stand-in for UniRx's Replay(): after Connect it records every value (and the end) of its source
// and plays the record to each subscriber before the live values, so nothing sent between Connect
// and a later Subscribe is lost.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static partial class Observable
    {
        public static IConnectableObservable<T> Replay<T>(this IObservable<T> source)
            => new ReplayConnectable<T>(source);

        private sealed class ReplayConnectable<T> : IConnectableObservable<T>
        {
            private readonly object gate = new object();
            private readonly IObservable<T> source;
            private readonly List<T> record = new List<T>();
            private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
            private IDisposable connection;
            private bool completed;
            private Exception error;

            public ReplayConnectable(IObservable<T> source)
            {
                this.source = source;
            }

            public IDisposable Connect()
            {
                lock (gate)
                {
                    if (connection == null)
                    {
                        var slot = new DisposableSlot();
                        connection = slot;
                        slot.Set(source.Subscribe(new Observer<T>(OnNext, OnError, OnCompleted)));
                    }
                    var current = connection;
                    return new Disposable(() =>
                    {
                        lock (gate)
                        {
                            if (connection == current) connection = null;
                        }
                        current.Dispose();
                    });
                }
            }

            // Replay and live delivery both run under gate, so each subscriber sees the values in order.
            public IDisposable Subscribe(IObserver<T> observer)
            {
                lock (gate)
                {
                    foreach (var x in record) observer.OnNext(x);
                    if (error != null)
                    {
                        observer.OnError(error);
                        return Disposable.Empty;
                    }
                    if (completed)
                    {
                        observer.OnCompleted();
                        return Disposable.Empty;
                    }
                    observers.Add(observer);
                    return new Disposable(() => { lock (gate) observers.Remove(observer); });
                }
            }

            private void OnNext(T value)
            {
                lock (gate)
                {
                    if (completed || error != null) return;
                    record.Add(value);
                    foreach (var o in observers.ToArray()) o.OnNext(value);
                }
            }

            private void OnError(Exception e)
            {
                lock (gate)
                {
                    if (completed || error != null) return;
                    error = e;
                    foreach (var o in observers.ToArray()) o.OnError(e);
                    observers.Clear();
                }
            }

            private void OnCompleted()
            {
                lock (gate)
                {
                    if (completed || error != null) return;
                    completed = true;
                    foreach (var o in observers.ToArray()) o.OnCompleted();
                    observers.Clear();
                }
            }
        }
    }
}
