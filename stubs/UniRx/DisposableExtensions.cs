// Stand-in for UniRx's AddTo(GameObject): ties a subscription to a GameObject's life; it is
// disposed when the GameObject is destroyed (at once if it is already gone).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }
    }

    // Hidden helper component: disposes what was added to its GameObject when that is destroyed.
    internal sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        private bool finished;

        public void Add(IDisposable disposable)
        {
            if (finished) disposable.Dispose();
            else disposables.Add(disposable);
        }

        private void OnDestroy()
        {
            finished = true;
            var all = disposables.ToArray();
            disposables.Clear();
            foreach (var d in all) d.Dispose();
        }
    }
}
