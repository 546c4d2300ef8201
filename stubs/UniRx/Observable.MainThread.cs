// Stand-in for UniRx's main-thread operators: ObserveOnMainThread, Throttle and StartAsCoroutine.
// Values reach the frame loop through UnityEngine.Engine.Post, so these may be fed from any thread.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public static partial class Observable
    {
        // Always deferred: each notification runs on the main thread at the start of a later frame,
        // in the order it arrived; nothing is delivered after the subscription is disposed.
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
            => Create<T>(o =>
            {
                var life = new DisposableSlot();
                life.Set(source.Subscribe(new Observer<T>(
                    x => PostUnlessDisposed(life, () => o.OnNext(x)),
                    e => PostUnlessDisposed(life, () => o.OnError(e)),
                    () => PostUnlessDisposed(life, o.OnCompleted))));
                return life;
            });

        // Emits a value once dueTime has passed without a newer one (on the main thread); on
        // completion a pending value is emitted at once, then the completion. The time is kept on
        // the frame loop, as UniRx's main-thread scheduler does, so throttles started in one order
        // with the same dueTime emit in that order.
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
            => Create<T>(o =>
            {
                var gate = new object();
                var life = new DisposableSlot();
                T latest = default(T);
                bool pending = false;
                long generation = 0;

                void Fire(long expected)
                {
                    T value;
                    lock (gate)
                    {
                        if (!pending || generation != expected) return;
                        pending = false;
                        value = latest;
                    }
                    PostUnlessDisposed(life, () => o.OnNext(value));
                }

                life.Set(source.Subscribe(new Observer<T>(x =>
                {
                    long mine;
                    lock (gate)
                    {
                        latest = x;
                        pending = true;
                        mine = ++generation;
                    }
                    Engine.Post(() => Engine.StartCoroutine(After(dueTime, () => Fire(mine))));
                }, e =>
                {
                    lock (gate)
                    {
                        pending = false;
                        generation++;
                    }
                    PostUnlessDisposed(life, () => o.OnError(e));
                }, () =>
                {
                    T value;
                    bool flush;
                    lock (gate)
                    {
                        flush = pending;
                        value = latest;
                        pending = false;
                        generation++;
                    }
                    PostUnlessDisposed(life, () =>
                    {
                        if (flush) o.OnNext(value);
                        o.OnCompleted();
                    });
                })));
                return life;
            });

        private static IEnumerator After(TimeSpan dueTime, Action action)
        {
            var due = Time.realtimeSinceStartup + dueTime.TotalSeconds;
            while (Time.realtimeSinceStartup < due) yield return null;
            action();
        }

        // A coroutine that ends when the source completes (or fails); yield it to wait for that.
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source)
            => MainThreadDispatcher.StartCoroutine(WaitForEnd(source));

        private sealed class EndFlag
        {
            public volatile bool Ended;
            public Exception Error;
        }

        private static IEnumerator WaitForEnd<T>(IObservable<T> source)
        {
            var flag = new EndFlag();
            using (source.Subscribe(new Observer<T>(_ => { }, e =>
            {
                flag.Error = e;
                flag.Ended = true;
            }, () => flag.Ended = true)))
            {
                while (!flag.Ended) yield return null;
            }
            if (flag.Error != null) Debug.LogError(flag.Error);
        }

        private static void PostUnlessDisposed(DisposableSlot life, Action action)
            => Engine.Post(() =>
            {
                if (!life.IsDisposed) action();
            });
    }
}
