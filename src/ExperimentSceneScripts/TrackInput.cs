/*
 * Forwards SteamVR controller trigger and pad releases to the first registered BaseInputHandler.
 * Only the handler at index 0 receives input, and nothing happens when no handler is registered.
 */
using UnityEngine;
using PublicScripts.Utils;
using Valve.VR;

namespace ExperimentSceneScripts
{
    [RequireComponent(typeof(SteamVR_TrackedController))]
    public class TrackInput : MonoBehaviour
    {
        SteamVR_TrackedController _controller;

        void Awake()
        {

        }

        void Start()
        {
            _controller = GetComponent<SteamVR_TrackedController>();

            // Subscribing to the unclick events means the handlers fire when a button is released,
            // not when it is pressed.
            _controller.TriggerUnclicked += HandleTriggerClicked;
            _controller.PadUnclicked += HandlePadClicked;
        }

        void HandlePadClicked(object sender, ClickedEventArgs e)
        {
            Debug.Log("HandlePadClicked:size=" + BaseInputHandler.instances.Count);
            if (BaseInputHandler.instances.Count>0)
            {
                BaseInputHandler.instances[0].PadClicked();
            }
        }

        void HandleTriggerClicked(object sender, ClickedEventArgs e)
        {
            Debug.Log("HandleTriggerClicked:size=" + BaseInputHandler.instances.Count);
            if (BaseInputHandler.instances.Count > 0)
            {
                BaseInputHandler.instances[0].TriggerClicked();
            }
        }
    }
}
