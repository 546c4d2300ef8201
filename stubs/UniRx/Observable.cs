// Stand-in for UniRx's Observable: the operators on System.IObservable<T> that the scripts chain
// (Subscribe, Where, Select, Take, Skip, DistinctUntilChanged, AsObservable, FirstOrDefault).
// An exception thrown by a selector or predicate ends the chain with OnError; Subscribe(onNext)
// rethrows it to whoever published the value (e.g. the Update that fed the chain).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UniRx
{
    public static partial class Observable
    {
        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
            => new AnonymousObservable<T>(subscribe);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
            => source.Subscribe(new Observer<T>(onNext, e => ExceptionDispatchInfo.Capture(e).Throw(), () => { }));

        /// <summary>
        /// These operators check no source or delegate for null, unlike UniRx, which throws
        /// ArgumentNullException when the operator is called; here a null source fails only when
        /// the chain is subscribed.
        /// </summary>
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Create<T>(o => source.Subscribe(new Observer<T>(x =>
            {
                bool pass;
                try { pass = predicate(x); }
                catch (Exception e) { o.OnError(e); return; }
                if (pass) o.OnNext(x);
            }, o.OnError, o.OnCompleted)));

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
            => Create<TR>(o => source.Subscribe(new Observer<T>(x =>
            {
                TR result;
                try { result = selector(x); }
                catch (Exception e) { o.OnError(e); return; }
                o.OnNext(result);
            }, o.OnError, o.OnCompleted)));

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
            => Create<T>(o =>
            {
                // A negative count completes at once here, as zero does, unlike UniRx, which
                // throws ArgumentOutOfRangeException for a count below zero.
                if (count <= 0)
                {
                    o.OnCompleted();
                    return Disposable.Empty;
                }
                var gate = new object();
                int left = count;
                return source.Subscribe(new Observer<T>(x =>
                {
                    bool last;
                    lock (gate)
                    {
                        if (left == 0) return;
                        left--;
                        last = left == 0;
                    }
                    o.OnNext(x);
                    if (last) o.OnCompleted();
                }, o.OnError, o.OnCompleted));
            });

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
            => Create<T>(o =>
            {
                var gate = new object();
                // A negative count skips nothing here, unlike UniRx, which throws
                // ArgumentOutOfRangeException for it.
                int left = count;
                return source.Subscribe(new Observer<T>(x =>
                {
                    lock (gate)
                    {
                        if (left > 0)
                        {
                            left--;
                            return;
                        }
                    }
                    o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
            => Create<T>(o =>
            {
                var gate = new object();
                bool hasLast = false;
                T last = default(T);
                return source.Subscribe(new Observer<T>(x =>
                {
                    lock (gate)
                    {
                        if (hasLast && EqualityComparer<T>.Default.Equals(last, x)) return;
                        hasLast = true;
                        last = x;
                    }
                    o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });

        public static IObservable<T> AsObservable<T>(this IObservable<T> source)
            => Create<T>(o => source.Subscribe(o));

        // The first value then completion; completion without a value yields default(T).
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source)
            => Create<T>(o =>
            {
                int done = 0;
                return source.Subscribe(new Observer<T>(x =>
                {
                    if (Interlocked.Exchange(ref done, 1) != 0) return;
                    o.OnNext(x);
                    o.OnCompleted();
                }, o.OnError, () =>
                {
                    if (Interlocked.Exchange(ref done, 1) != 0) return;
                    o.OnNext(default(T));
                    o.OnCompleted();
                }));
            });
    }
}
