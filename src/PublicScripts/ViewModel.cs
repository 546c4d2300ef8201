/*
 * Observer base for view models. Views register through addListener. notify calls viewUpdate on
 * each registered view in registration order, at once and on the calling thread. mainThreadNotify
 * instead queues that call as a micro coroutine on UniRx's MainThreadDispatcher, so view updates
 * run on the main thread during its update loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExperimentSceneScripts;
using ExperimentSceneScripts.ViewModel;
using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace PublicScripts
{
    public class ViewModel : MonoBehaviourWrapper
    {
        /// <summary>
        /// Created at declaration, so the null checks in Awake and addListener only matter if it
        /// were reset. Duplicates are allowed: a view added twice gets each notification twice.
        /// </summary>
        private List<View> listeners = new List<View>();
        void Awake()
        {
            if (listeners == null)
            {
                listeners = new List<View>();
            }
        }

        void Update()
        {
        }

        public void addListener(View target)
        {
            if (listeners == null)
            {
                this.listeners = new List<View>();
            }

            listeners.Add(target);
        }

        public void removeListener(View target)
        {
            // Remove takes only the first match, so a view added twice stays registered once.
            if (listeners.Contains(target))
            {
                listeners.Remove(target);
            }
            else
            {
                Debug.LogError("No such listener");
            }
        }

        public void mainThreadNotify(String notifyString, object data1 = null, object data2 = null, object data3 = null)
        {
            // The coroutine calls notify in its first step, before the yield, and then ends.
            MainThreadDispatcher.StartUpdateMicroCoroutine(main_notify(notifyString, data1, data2, data3));
        }

        private IEnumerator main_notify(String notifyString, object data1, object data2 = null, object data3 = null)
        {
            notify(notifyString, data1, data2, data3);
            yield return null;
        }

        /// <summary>
        /// func reaches main_notify as data1, so views receive the delegate as their first data
        /// value.
        /// </summary>
        public void mainThreadNotify(String notifyString, Delegate func)
        {
            MainThreadDispatcher.StartUpdateMicroCoroutine(main_notify(notifyString, func));
        }

        public void notify(string field, object data1, object data2 = null, object data3 = null)
        {
            // Views are called one after another; an exception in one stops the views after it.
            listeners.ForEach(v => v.viewUpdate(field, data1, data2, data3));
        }

        public override string ToString()
        {
            return this.GetType() + "";
        }
    }
}
