using System.Collections.Generic;
using PublicScripts;
using PublicScripts.Store;
using UnityEngine;

namespace CalibrationSceneScripts.ViewModel
{
    /// <summary>
    /// The static list is shared by every handler; the controller forwards trigger clicks to every
    /// live entry and pad clicks to the first.
    /// </summary>
    public abstract class InputHandler : PublicScripts.ViewModel
    {
        public static List<InputHandler> instances = new List<InputHandler>();

        /// <summary>
        /// Duplicate registration is ignored, so each handler appears at most once.
        /// </summary>
        public void AddInputListener( )
        {
            if ( !instances.Contains(this) )
            {
                instances.Add(this);
            }
        }

        public void RemoveListener()
        {
            if ( instances.Contains(this) )
            {
                instances.Remove(this);
            }
        }

        /// <summary>
        /// Mouse button and R both act as the trigger; Escape quits. Key-up is polled in
        /// LateUpdate, once per rendered frame, so each release is handled once.
        /// </summary>
        protected void LateUpdate()
        {
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                TriggerClicked();
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Application.Quit();
            }

            if(Input.GetKeyUp(KeyCode.R))
            {
                TriggerClicked();
            }
        }

        public abstract void PadClicked();
        public abstract void TriggerClicked();
    }
}
