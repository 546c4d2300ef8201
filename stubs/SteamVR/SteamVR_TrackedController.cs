// Stand-in for the SteamVR plugin's SteamVR_TrackedController: a controller component whose
// trigger and pad release events are raised by the host's input (RaiseTriggerUnclicked,
// RaisePadUnclicked) in place of the real controller.
using UnityEngine;

public struct ClickedEventArgs
{
}

public delegate void ClickedEventHandler(object sender, ClickedEventArgs e);

public class SteamVR_TrackedController : MonoBehaviour
{
    public event ClickedEventHandler TriggerUnclicked;
    public event ClickedEventHandler PadUnclicked;

    public void RaiseTriggerUnclicked()
    {
        TriggerUnclicked?.Invoke(this, new ClickedEventArgs());
    }

    public void RaisePadUnclicked()
    {
        PadUnclicked?.Invoke(this, new ClickedEventArgs());
    }
}
