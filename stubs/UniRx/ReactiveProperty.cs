// Stand-in for UniRx's ReactiveProperty<T> and its Bool/String variants: a value holder that
// replays its current value to each new subscriber and notifies only when the value changes.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class ReactiveProperty<T> : IObservable<T>
    {
        private readonly object gate = new object();
        private readonly Subject<T> changes = new Subject<T>();
        private T value;

        public ReactiveProperty() : this(default(T))
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get { lock (gate) return value; }
            set
            {
                lock (gate)
                {
                    if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                    this.value = value;
                }
                changes.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            T current;
            IDisposable subscription;
            lock (gate)
            {
                current = value;
                subscription = changes.Subscribe(observer);
            }
            observer.OnNext(current);
            return subscription;
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    public class StringReactiveProperty : ReactiveProperty<string>
    {
        public StringReactiveProperty() { }
        public StringReactiveProperty(string initialValue) : base(initialValue) { }
    }
}
