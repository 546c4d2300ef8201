/*
 * Records a breadcrumb for each successful left or right raw-gaze stream check, using a fixed
 * class and method label built through SentryManager's chain.
 */
using PublicScripts;
using UnityEngine;

public class SentryStore : Singleton<SentryStore> {

    public void GazeReceiverVM_onLeftRawGaze() {
        SentryManager.AddClassName("GazeReceiver")
            .AddMethodName("onLeftRawGaze")
            .AddMessage("StreamCheck Success")
            .AddBreadcrumb();
    }

    public void GazeReceiverVM_onRightRawGaze() {
        SentryManager.AddClassName("WinGazeReceiver")
            .AddMethodName("onRightRawGaze")
            .AddMessage("StreamCheck Success")
            .AddBreadcrumb();
    }
}
