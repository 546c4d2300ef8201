// Stand-in for UniRx's Zip (instance and static Observable.Zip): pairs the nth value of one
// source with the nth value of the other; unmatched values wait. Completes when a completed
// source has no waiting values left.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<TR> Zip<T1, T2, TR>(this IObservable<T1> first, IObservable<T2> second, Func<T1, T2, TR> selector)
            => Create<TR>(o =>
            {
                var gate = new object();
                var left = new Queue<T1>();
                var right = new Queue<T2>();
                bool leftDone = false, rightDone = false;

                // Called under gate: emits every complete pair, then completes if nothing more can pair.
                void Drain()
                {
                    while (left.Count > 0 && right.Count > 0)
                    {
                        TR result;
                        try { result = selector(left.Dequeue(), right.Dequeue()); }
                        catch (Exception e) { o.OnError(e); return; }
                        o.OnNext(result);
                    }
                    if ((leftDone && left.Count == 0) || (rightDone && right.Count == 0)) o.OnCompleted();
                }

                var d1 = first.Subscribe(new Observer<T1>(
                    x => { lock (gate) { left.Enqueue(x); Drain(); } },
                    e => { lock (gate) o.OnError(e); },
                    () => { lock (gate) { leftDone = true; Drain(); } }));
                var d2 = second.Subscribe(new Observer<T2>(
                    x => { lock (gate) { right.Enqueue(x); Drain(); } },
                    e => { lock (gate) o.OnError(e); },
                    () => { lock (gate) { rightDone = true; Drain(); } }));
                return new Disposable(() =>
                {
                    d1.Dispose();
                    d2.Dispose();
                });
            });
    }
}
