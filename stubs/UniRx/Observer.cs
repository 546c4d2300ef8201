// Stand-in for UniRx's internal observers: one built from three actions, and the guard that each
// operator's subscriber is wrapped in (nothing after the first OnError/OnCompleted; the upstream
// subscription is disposed at that point).
using System;
using System.Threading;

namespace UniRx
{
    internal sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) => onNext(value);
        public void OnError(Exception error) => onError(error);
        public void OnCompleted() => onCompleted();
    }

    internal sealed class SafeObserver<T> : IObserver<T>
    {
        private readonly IObserver<T> downstream;
        private int stopped;
        public readonly DisposableSlot Subscription = new DisposableSlot();

        public SafeObserver(IObserver<T> downstream)
        {
            this.downstream = downstream;
        }

        public void OnNext(T value)
        {
            if (Volatile.Read(ref stopped) == 0) downstream.OnNext(value);
        }

        public void OnError(Exception error)
        {
            if (Interlocked.Exchange(ref stopped, 1) != 0) return;
            try { downstream.OnError(error); }
            finally { Subscription.Dispose(); }
        }

        public void OnCompleted()
        {
            if (Interlocked.Exchange(ref stopped, 1) != 0) return;
            try { downstream.OnCompleted(); }
            finally { Subscription.Dispose(); }
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var safe = new SafeObserver<T>(observer);
            safe.Subscription.Set(subscribe(safe));
            return safe.Subscription;
        }
    }
}
