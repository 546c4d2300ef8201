/*
 * Listens for raw gaze callbacks while one-eye tracking is selected and passes each camera's
 * frame-rate status to the shared ReconnectChecker base. Start subscribes to the EyeDataStore
 * one-eye observable. Each time it emits, Start fetches the VCGazeClient instance and registers
 * the left and right handlers. Each handler marks its side active and then, unless two-eye mode is
 * set, checks that camera's fps and reports it straight away.
 */
using Model;
using static PluginParams;
using PublicScripts;
using PublicScripts.Store;
using UniRx;
using UnityEngine;
using rawGazeCallback = PluginParams.rawGazeCallback;

namespace ExperimentSceneScripts.ViewModel
{
    public class ReconnectCheckerOneEye : ReconnectChecker
    {
        private void Start()
        {
            entrypointViewModel   = findGameObject<EntrypointViewModel>();
            researcherControlVm = findGameObject<ResearcherControlVM>();
            // AddTo ties the subscription to this game object, so it is disposed when the object
            // is destroyed and no further registrations happen after that.
            Singleton<EyeDataStore>.Instance.IsEyeTypeOneEyeObservable()
                .Subscribe(_ =>
                {
                    gazeClient = VCGazeClient.getInstance();
                    gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);
                }).AddTo(gameObject);
        }

        private void Update() { }

        private void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x,
            float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            // The flag is set before the mode check, so it records that this side has sent data
            // even while in two-eye mode.
            isLeftActive = true;
            if (Singleton<EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }
            var newLeftFpsStatus = checkLeftCameraFpsStatus();
            setOnLeftStreaming(newLeftFpsStatus);
        }

        private void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
            float pupil_x,
            float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            isRightActive = true;
            if (Singleton<EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }
            var newRightFpsStatus = checkRightCameraFpsStatus();
            setOnRightStreaming(newRightFpsStatus);
        }
        
        /// <summary>
        /// True only after both sides have each delivered at least one callback since this
        /// component started.
        /// </summary>
        private bool useBothEyes()
        {
            return isLeftActive && isRightActive;
        }

        private void OnApplicationQuit()
        {
            // Nothing bad will happen when calling remove callback functions even when the callbacks have not been added yet
            // Note that when ReconnectChecker script fails to find VCGazeClient object, gazeClient will be null
            gazeClient?.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
        }
    }
}
