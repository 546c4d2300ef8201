// Stand-in for UniRx's IConnectableObservable<T>: an observable that starts listening to its
// source when Connect is called (returned by Replay()).
using System;

namespace UniRx
{
    public interface IConnectableObservable<T> : IObservable<T>
    {
        IDisposable Connect();
    }
}
