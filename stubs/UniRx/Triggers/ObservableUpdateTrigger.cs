// Stand-in for UniRx.Triggers' UpdateAsObservable(): a Unit each frame from the Update of a
// hidden helper component on the same GameObject; completes when the GameObject is destroyed.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Create<Unit>(o =>
            {
                o.OnCompleted();
                return Disposable.Empty;
            });
            var trigger = component.gameObject.GetComponent<ObservableUpdateTrigger>();
            if (trigger == null) trigger = component.gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.UpdateAsObservable();
        }
    }

    internal sealed class ObservableUpdateTrigger : MonoBehaviour
    {
        private readonly Subject<Unit> update = new Subject<Unit>();

        public IObservable<Unit> UpdateAsObservable() => update;

        private void Update()
        {
            update.OnNext(Unit.Default);
        }

        private void OnDestroy()
        {
            update.OnCompleted();
        }
    }
}
