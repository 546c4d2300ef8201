/*
 * Two-eye counterpart of the one-eye checker: it listens to raw gaze from both cameras while
 * two-eye tracking is selected and feeds their frame-rate results into the shared streaming state.
 * Start subscribes to the EyeDataStore two-eye observable and, each time it emits, fetches the
 * VCGazeClient instance and registers both handlers. Unlike the one-eye version, each handler adds
 * its result to a per-side status collection and lets setOnStreamingTwoEyes decide the combined
 * state, so neither camera is reported on its own.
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
    public class ReconnectCheckerTwoEyes : ReconnectChecker
    {
        private void Start()
        {
            entrypointViewModel = findGameObject<EntrypointViewModel>();
            researcherControlVm = findGameObject<ResearcherControlVM>();
            Singleton<EyeDataStore>.Instance.IsEyeTypeTwoEyesObservable()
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
            // This is recorded before the mode guard, so useOnlyOneEye reflects this side even in
            // one-eye mode.
            isLeftActive = true;
            if (Singleton<EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            var newLeftFpsStatus = checkLeftCameraFpsStatus();
            // A check that is still in progress has no result yet, so it is neither stored nor
            // allowed to trigger a combined update.
            if (newLeftFpsStatus.Equals(FpsStatus.BeingChecked))
            {
                return;
            }
            leftFpsStatus.Add(newLeftFpsStatus);
            setOnStreamingTwoEyes();
        }

        private void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
            float pupil_x,
            float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            isRightActive = true;
            if (Singleton<EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            var newRightFpsStatus = checkRightCameraFpsStatus();
            if (newRightFpsStatus.Equals(FpsStatus.BeingChecked))
            {
                return;
            }
            rightFpsStatus.Add(newRightFpsStatus);
            setOnStreamingTwoEyes();
        }
        
        private bool useOnlyOneEye()
        {
            // True whenever either side has not yet delivered a callback; for example, if only the
            // left side is active, this returns true.
            return (!isLeftActive || !isRightActive);
        }
        
        private void OnApplicationQuit()
        {
            // Nothing bad will happen when calling remove callback functions even when the callbacks have not been added yet
            // Note that when ReconnectChecker script fails to find VCGazeClient object, gazeClient will be null
            gazeClient?.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
        }
    }
}
