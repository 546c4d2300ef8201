using UnityEngine;

namespace CalibrationSceneScripts.ViewModel
{
    /// <summary>
    /// Bridges SteamVR controller release events to the registered InputHandlers: the pad to the
    /// first, the trigger to every live one (each acts only for its own eye type); with none
    /// registered the click is dropped.
    /// </summary>
    [RequireComponent(typeof(SteamVR_TrackedController))]
    public class TrackInputHandler : MonoBehaviour
    {
       private SteamVR_TrackedController _controller;

       private void Awake()
       {
       }

       private void Start()
       {
           _controller = GetComponent<SteamVR_TrackedController>();

           _controller.TriggerUnclicked += HandleTriggerClicked;
           _controller.PadUnclicked += HandlePadClicked;
       }

       private void HandlePadClicked(object sender, ClickedEventArgs e)
       {
           Debug.Log("HandlePadClicked:size=" + InputHandler.instances.Count);
           if (InputHandler.instances.Count > 0)
           {
               InputHandler.instances[0].PadClicked();
           }
       }

       private void HandleTriggerClicked(object sender, ClickedEventArgs e)
       {
           Debug.Log("HandleTriggerClicked:size=" + InputHandler.instances.Count);
           InputHandler.instances.FindAll(handler => handler != null).ForEach(handler => handler.TriggerClicked());
       }
    }
}
