// The eye-tracker part of the scenes: the researcher scene's FPS/streaming checkers, the researcher
// control view model they report to, and the gaze receiver that turns GazeReceiverStore's samples
// into the aim point and the recorded rows. The stores themselves (GazePluginClientStore, EyeDataStore,
// GazeReceiverStore, ReconnectCheckClientStore) make themselves through Singleton<T>.
using ExperimentSceneScripts.ViewModel;
using PublicScripts;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // The researcher scene is loaded beside every scene (experiment, calibration, evaluation), so
        // the gaze receiver placed here keeps GazeReceiverStore's aim point current in all of them;
        // it finds DataPlayViewModel, if the scene beside it has one, in Awake. The checkers find
        // ResearcherControlVM in Start. Objects carry their full type names, as findGameObject looks
        // them up (the researcher panel's buttons find ResearcherControlVM so).
        static partial void ResearcherSceneEyeTracker(Transform root)
        {
            Obj(typeof(ResearcherControlVM).ToString(), root, typeof(ResearcherControlVM));
            Obj(typeof(ReconnectCheckerOneEye).ToString(), root, typeof(ReconnectCheckerOneEye));
            Obj(typeof(ReconnectCheckerTwoEyes).ToString(), root, typeof(ReconnectCheckerTwoEyes));
            Obj(typeof(GazeReceiverViewModel).ToString(), root, typeof(GazeReceiverViewModel));
        }
    }
}
