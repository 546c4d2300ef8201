/*
 * Drives calibration of a two-eye tracker. It subscribes to raw-gaze, stream-check and
 * calibration-point callbacks from the gaze and calibration clients, and Update polls gaze rate,
 * start conditions and detection every frame. A calibration step advances only after both eyes
 * deliver a new point and the two points agree. The first point is placed directly, later ones are
 * animated, and a point with both coordinates below -100 ends calibration. Awake resolves scene
 * objects, Start wires callbacks, and OnApplicationQuit unregisters them.
 */
using ExperimentSceneScripts.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ExperimentSceneScripts.ViewModel
{
    public class TwoEyesCalibrationClient : CalibrationClient
    {
        private WinGazeReceiverTwoEyes winGazeReceiverTwoEyes;
        
        private void Awake()
        {
            // Scene lookups and the parameter reset run in Awake, so the fields exist before Start
            // registers callbacks that use them.
            initGameObject();
            resetParams();
        }
        
        private void Start()
        {
            AddListener();

            gazeClient = VCGazeClient.getInstance();
            gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);
            gazeClient.setStreamCheckCallback(onStreaming);
            gazeClient.startStreamCheck();

            vcCalibrationClient = VCCalibrationClient.getInstance();
            vcCalibrationClient.setCalibrationCallback(onLeftCalibration, onRightCalibration);

            ShowLogo();
            ShowStartMessage();
            CalibrationCanvas.SetActive(false);
        }

        private void Update()
        {
            // One-eye mode skips every check. Otherwise checkGazeRate runs before
            // checkStartCalibration, so the rate raised this frame is what gets tested against
            // 250.
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            checkGazeRate();
            checkStartCalibration();
            eyeTrackingDetectingCheck();
            checkCalibrationCondition();
            checkEyeType();
        }

        private void checkEyeType()
        {
            // Re-registers the info text, logo and point-move callbacks after a change to two
            // eyes; the flag isn't cleared here, so this repeats every frame while it stays set.
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.eyeTypeChangeFlag
                && Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
            {
                setHandler();
            }
        }
        
        public override void PadClicked()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            // After calibration has finished, a pad click quits the application; before that it
            // does nothing.
            if (evaluationManager.isCalibrationFinished)
            {
                Application.Quit();
            }
        }
        
        private void checkStartCalibration()
        {
            // Four gates: calibration not finished, gaze rate at 250 (built up in steps of 5, so
            // 50 frames with new data), a calibration in progress, and calibration_counter at or
            // below zero.
            if (!evaluationManager.isCalibrationFinished && calibration_gaze_rate >= 250 && doingCalibration &&
                calibration_counter <= 0)
            {
                processCalibration();
            }
        }

        private void processCalibration()
        {
            if (is_new_left_calibration && is_new_right_calibration)
            {
                var left_calibration_point = new Vector2(0f, 0f);
                var start_move = false;
                if (is_new_left_calibration && is_new_right_calibration)
                {
                    is_new_left_calibration = false;
                    is_new_right_calibration = false;

                    // Both eyes must report the same point; Unity's Vector2 equality uses a very
                    // small tolerance, not exact float comparison.
                    if (left_calibration == right_calibration)
                    {
                        left_calibration_point = left_calibration;

                        // startCalibration sets both steps to -1, so the first point from both
                        // eyes arrives here as step 0 and is placed directly.
                        if (left_calibration_step == 0 && right_calibration_step == 0)
                        {
                            start_move = true;
                            init_calibration = true;
                        }
                    }
                    else
                    {
                        // A mismatch leaves both new-point flags cleared and sets
                        // need_restart_calibration, which TriggerClicked acts on.
                        logContent = "Wrong Calibration Point Received, Restart Calibration by Press Trigger Button.";
                        infoText.SetVisible();
                        infoText.SetMsg(logContent);

                        need_restart_calibration = true;
                        return;
                    }
                }

                if (start_move)
                {
                    // First point: it is placed instantly and the next point is requested at once,
                    // with no move animation to wait for.
                    infoText.removeFadeOutCallback();
                    calibration_point.SetPosition(left_calibration_point);
                    calibration_gaze_rate = 0;

                    vcCalibrationClient.collectNextCalibrationPoint();
                }
                else
                {
                    // Completion is signalled by a point with both coordinates below -100, such as
                    // (-200, -200); an ordinary point such as (0.3, -0.2) is animated instead.
                    var calibrationFinished = left_calibration_point.x < -100.0f
                                              && left_calibration_point.y < -100.0f;
                    if (calibrationFinished)
                    {
                        doingCalibration = false;
                        evaluationManager.isCalibrationFinished = true;
                        // The restart flag is set on success too, so the next trigger press
                        // restarts rather than resuming this run.
                        need_restart_calibration = true;
                        if (calibrationType.Equals(CalibrationStartType.AdminBtn))
                        {
                            // 어드민 보정화면의 보정확인 버튼에서 넘어올때 이곳에서 처리.
                            Singleton<PublicScripts.Store.ViewStatusStore>.Instance.setStatus(ViewStatus.Evaluation);
                            evaluationManager.turnOnEvaluationView();
                            return;
                        }
           
                        // Any other start type just closes the calibration view.
                        calibrationManager.turnOffCalibrationView();
                        return;
                    }

                    // When the animated move ends, HandleCalibrationPointMoveFinished, registered
                    // in setHandler, resets the gaze rate and asks for the next point.
                    calibration_point.setCallbackAndMove(left_calibration_point);
                }
            }
        }

        private void onLeftCalibration(bool finished, float progress, float point_x, float point_y)
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            // finished and progress are ignored. Each call advances the step count, stores the
            // point and re-arms calibration_counter; processCalibration consumes the point only
            // once the right eye has reported too.
            left_calibration_step += 1;

            left_calibration.x = point_x;
            left_calibration.y = point_y;
            
            calibration_counter = PublicScripts.Utils.Params.DETECTING_COUNTER;
            is_new_left_calibration = true;
        }

        private void onRightCalibration(bool finished, float progress, float point_x, float point_y)
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            // Mirror of the left callback; both flags must be set before processCalibration uses
            // either point.
            right_calibration_step += 1;

            right_calibration.x = point_x;
            right_calibration.y = point_y;

            calibration_counter = PublicScripts.Utils.Params.DETECTING_COUNTER;
            is_new_right_calibration = true;
        }

        private void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x,
            float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            // isLeftActive is set on every callback, found or not. is_left_active and left_counter
            // are set only when the pupil is found, and the gaze marker moves unless the draw
            // manager is limited to the right eye.
            isLeftActive = true;
            if (found)
            {
                is_left_active = true;
                left_counter = PublicScripts.Utils.Params.DETECTING_COUNTER;
                if (!drawManager.isEyeFlagOnlyRightEye())
                {
                    movePosition(false, gaze_x, gaze_y);                
                }
            }
        }

        private void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x,
            float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            // Mirror of the left handler; the true argument makes movePosition treat this as the
            // right eye.
            isRightActive = true;
            if (found)
            {
                is_right_active = true;
                right_counter = PublicScripts.Utils.Params.DETECTING_COUNTER;
                if (!drawManager.isEyeFlagOnlyLeftEye())
                {
                    movePosition(true, gaze_x, gaze_y);                
                }
            }
        }

        protected override void HandleStartCalibration()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            // The detecting message and loading circle appear only while either eye has had fewer
            // than two calibration callbacks.
            if (left_calibration_step < 2 || right_calibration_step < 2)
            {
                loadingCircleManager.SetActive(true);
                infoText.SetVisible();
                infoText.SetMsg("Detecting...");
                StartCoroutine(fadeOutMsgTextOnPupilDetect());
            }
        }

        private void HandleCalibrationPointMoveFinished()
        {
            // Resetting the rate makes checkGazeRate build up 250 again before the next point can
            // be processed.
            calibration_gaze_rate = 0;
            vcCalibrationClient.collectNextCalibrationPoint();
        }

        public override void TriggerClicked()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                return;
            }
            // calibrationStartFlag is a one-shot gate: it is consumed on every accepted press,
            // even when the press then does nothing else.
            if (!calibrationManager.calibrationStartFlag)
            {
                return;
            }
            calibrationManager.calibrationStartFlag = false;
            if (!doingCalibration)
            {
                if (isLeftStreaming && isRightStreaming)
                {
                    // Fresh start: stop any running calibration, set the region around the current
                    // offsets with the fixed radius, then begin.
                    if (!need_restart_calibration)
                    {
                        vcCalibrationClient.stopCalibration();
                        var xOffset = offsetCalculator.getXOffset();
                        var yOffset = offsetCalculator.getYOffset();
                        vcCalibrationClient.setCalibrationRegion(xOffset, yOffset,
                            PublicScripts.Utils.Params.CALIBRATION_RADIUS);
                        startCalibration(true);
                    }
                }
                else
                {
                    logContent = "Start Stream Failed, Restart Calibration.";
                    infoText.SetVisible();
                    infoText.SetMsg(logContent);
                }
            }

            // Checked after the start branch, so a press while a restart is pending restarts and
            // re-enters through the admin path instead of starting normally.
            if (need_restart_calibration)
            {
                restartCalibration();
                enterCalibrationFromAdmin();
            }
        }
        
        private void initGameObject()
        {
            experimentManager = findGameObject<ExperimentManager>();
            winGazeReceiverTwoEyes = findGameObject<WinGazeReceiverTwoEyes>();
            CalibrationCanvas = findGameObject("CalibrationCanvas");
            offsetCalculator = findGameObject<OffsetCalculator>();
            evaluationManager = findGameObject<EvaluationManager>();
            calibrationManager = findGameObject<CalibrationManager>();
            loadingCircleManager = findGameObject<LoadingCircleManager>();
            drawManager = findGameObject<DrawManager>();
            cameraPrefab = findGameObject<CameraPrefab>();
        }
        
        private void setHandler()
        {
            infoText.setFadeFinishedCallback(ShowStartMessage, ShowLogo);
            logoImage.setStartCalibrationCallback(HandleStartCalibration);
            calibration_point.setMoveFinishedCallback(HandleCalibrationPointMoveFinished);
        }
        
        private void checkGazeRate()
        {
            if (doingCalibration && calibration_gaze_rate < 250)
            {
                if (is_new_left_calibration || is_new_right_calibration)
                {
                    // The rate rises by 5 in each frame where either eye has an unconsumed point,
                    // and the point's colour follows it up to 250.
                    calibration_gaze_rate += 5;
                }

                SetCalibrationPointColor(calibration_gaze_rate);
            }
        }

        private void OnApplicationQuit()
        {
            RemoveListener();
            
            // Calibration is stopped before its callbacks are removed, and the active flags are
            // cleared only after every callback is unregistered.
            vcCalibrationClient.stopCalibration();

            vcCalibrationClient.removeCalibrationCallback(onLeftCalibration, onRightCalibration);
            gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
            gazeClient.removeStreamCheckCallback(onStreaming);
            
            is_left_active = false;
            is_right_active = false;
        }
        
        
        private bool useOnlyOneEye()
        {
            // True when either eye has not yet delivered a raw gaze callback, whether or not a
            // pupil was found.
            return isLeftActive == false || isRightActive == false;
        }
            
    }
}
