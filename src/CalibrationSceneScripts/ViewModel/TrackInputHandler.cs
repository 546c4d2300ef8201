using UnityEngine;

namespace CalibrationSceneScripts.ViewModel
{
    /// <summary>
    /// Bridges SteamVR controller release events to the first registered InputHandler; with none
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
           if (InputHandler.instances.Count > 0)
           {
               InputHandler.instances[0].TriggerClicked();
           }
       }
    }
}
