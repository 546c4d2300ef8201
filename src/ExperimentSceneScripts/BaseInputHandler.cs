/*
 * Polls mouse and keyboard releases once per rendered frame and routes them to two abstract
 * handlers that subclasses implement. Escape quits the application. A static list shared by all
 * subclasses serves as a registry of handlers.
 */
using PublicScripts;
using System.Collections.Generic;
using UnityEngine;

namespace ExperimentSceneScripts
{
    public abstract class BaseInputHandler : MonoBehaviourWrapper
    {
        /// <summary>
        /// Shared by every subclass instance. AddListener never adds the same handler twice, and
        /// RemoveListener is a no-op for an unregistered handler.
        /// </summary>
        public static List<BaseInputHandler> instances = new List<BaseInputHandler>();

        /// <summary>
        /// Input "Up" events are reset each rendered frame, so they are polled once per rendered
        /// frame, in LateUpdate.
        /// </summary>
        protected void LateUpdate()
        {

            if (Input.GetMouseButtonUp(0))
            {
                TriggerClicked();
            }
            if (Input.GetMouseButtonUp(1))
            {
                PadClicked();
            }
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Application.Quit();
            }
            // The R key is a second way to fire the same handler as the left mouse button.
            if (Input.GetKeyUp(KeyCode.R))
            {
                TriggerClicked();
            }
        }

        public abstract void PadClicked();

        public abstract void TriggerClicked();

        public void AddListener()
        {
            if (!instances.Contains(this))
            {
                instances.Add(this);
            }
        }

        public void RemoveListener()
        {
            if (instances.Contains(this))
            {
                instances.Remove(this);
            }
        }
    }
}
