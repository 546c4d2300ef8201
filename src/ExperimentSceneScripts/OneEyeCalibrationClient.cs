/*
 * Drives single-eye calibration. It registers for raw-gaze, stream-status and calibration-point
 * callbacks. Each frame, unless EyeDataStore reports two eyes, it advances a gaze rate, decides
 * when to act on the latest calibration point, and then starts, moves to, or ends the calibration
 * sequence. The callbacks only store points and set flags, while processCalibration, reached from
 * Update, consumes those points and clears the flags. The trigger starts or restarts calibration,
 * and the pad quits once calibration has finished; the counters, flags and UI objects are shared
 * with the CalibrationClient base.
 */
using PublicScripts.Utils;
using UnityEngine;

namespace ExperimentSceneScripts
{
    public class OneEyeCalibrationClient : CalibrationClient
    {
        private WinGazeReceiverOneEye winGazeReceiverOneEye;

        /// <summary>
        /// Scene lookups happen in Awake, so Start and the callbacks it registers can rely on them.
        /// </summary>
        private void Awake()
        {
            initGameObject();
            resetParams();
        }

        private void Start()
        {
            // Callbacks are registered here and removed in OnApplicationQuit with the same method
            // references, so each pair must stay matched.
            AddListener();

            gazeClient = VCGazeClient.getInstance();
            gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);

            gazeClient.setStreamCheckCallback(onStreaming);
            gazeClient.startStreamCheck();

            vcCalibrationClient = VCCalibrationClient.getInstance();
            vcCalibrationClient.setCalibrationCallback(onLeftCalibration, onRightCalibration);
        }

        void Update()
        {
            // In two-eye mode none of the per-frame checks run. The rate update comes before the
            // start check, so a rate that reaches 250 this frame can be acted on in the same
            // frame.
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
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
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.eyeTypeChangeFlag && Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
            {
                setHandler();
            }
        }

        private void checkGazeRate()
        {
            // While calibrating, each frame that has an unprocessed calibration point adds 5, so
            // 50 such frames take the rate from 0 to 250; the colour is refreshed on every frame
            // below 250, even when the rate does not grow.
            if (doingCalibration && calibration_gaze_rate < 250)
            {
                if (is_new_left_calibration || is_new_right_calibration)
                {
                    calibration_gaze_rate += 5;
                }

                SetCalibrationPointColor(calibration_gaze_rate);
            }
        }

        private void checkStartCalibration()
        {
            // A point is processed only once the rate has reached 250 and calibration_counter is
            // zero or below; each calibration callback resets that counter to
            // Params.DETECTING_COUNTER.
            if (!evaluationManager.isCalibrationFinished && calibration_gaze_rate >= 250 && doingCalibration && calibration_counter <= 0)
            {
                processCalibration();
            }
        }

        /// <summary>
        /// Chooses which point to use. When both eyes delivered new points, the points must be
        /// equal, or an error is shown and a restart is flagged; when only one eye did, that eye's
        /// point is used.
        /// </summary>
        private void processCalibration()
        {
            if (is_new_left_calibration || is_new_right_calibration)
            {
                Vector2 calibration = new Vector2(0f, 0f);
                bool is_start_calibration = false;

                if (is_new_left_calibration && is_new_right_calibration)
                {
                    if (left_calibration == right_calibration)
                    {
                        calibration = left_calibration;

                        // A step count of zero on the contributing side marks the opening point,
                        // which is placed directly instead of being animated.
                        if (left_calibration_step == 0 && right_calibration_step == 0)
                        {
                            is_start_calibration = true;
                            init_calibration = true;
                        }
                    }
                    else
                    {
                        logContent = "Wrong Calibration Point Received, Restart Calibration by Press Trigger Button.";
                        infoText.SetVisible();
                        infoText.SetMsg(logContent);
                        need_restart_calibration = true;
                        return;
                    }
                }
                else if (is_new_left_calibration)
                {
                    calibration = left_calibration;
                    if (left_calibration_step == 0)
                    {
                        is_start_calibration = true;
                        init_calibration = true;
                    }
                }
                else if (is_new_right_calibration)
                {
                    calibration = right_calibration;
                    if (right_calibration_step == 0)
                    {
                        is_start_calibration = true;
                        init_calibration = true;
                    }
                }
                else
                {
                    logContent = "Wrong Calibration Point Received, Restart Calibration by Press Trigger Button.";
                    infoText.SetVisible();
                    infoText.SetMsg(logContent);
                    need_restart_calibration = true;
                    return;
                }

                // There are three outcomes. The opening point is placed at once and collection of
                // the next point begins. A point with both coordinates below -100 ends
                // calibration. Any other point is animated to, and the next collection is
                // triggered when that move finishes.
                if (is_start_calibration)
                {
                    infoText.removeFadeOutCallback();
                    calibration_point.SetPosition(calibration);
                    calibration_gaze_rate = 0;
                    vcCalibrationClient.collectNextCalibrationPoint();

                }
                else if (calibration.x < -100 && calibration.y < -100)
                {
                    doingCalibration = false;
                    evaluationManager.isCalibrationFinished = true;
                    need_restart_calibration = true;
                    // After calibration ends, an admin-started run goes straight into the
                    // evaluation view, while other start types just close the calibration view;
                    // need_restart_calibration makes the next trigger press restart calibration.
                    if (calibrationType.Equals(CalibrationStartType.AdminBtn))
                    {
                        Singleton<PublicScripts.Store.ViewStatusStore>.Instance.setStatus(ViewStatus.Evaluation);
                        evaluationManager.turnOnEvaluationView();
                    }
                    else
                    {
                        calibrationManager.turnOffCalibrationView();
                    }
                }
                else
                {
                    calibration_point.setCallbackAndMove(calibration);
                }

                // Clearing both flags makes the next pass wait for a fresh calibration callback.
                is_new_left_calibration = false;
                is_new_right_calibration = false;
            }

        }

        void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            // isLeftActive is set on every callback, found or not, and feeds useBothEyes;
            // is_left_active and the detection counter are refreshed only when a pupil was found.
            isLeftActive = true;

            if (found)
            {
                is_left_active = true;
                left_counter = Params.DETECTING_COUNTER;

                // When drawing is restricted to the right eye, left samples still refresh
                // detection but are not passed to movePosition.
                if (drawManager.isEyeFlagOnlyRightEye())
                {
                    return;
                }

                // The first argument is false for the left eye and true for the right eye.
                movePosition(false, gaze_x, gaze_y);
            }
        }

        void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            isRightActive = true;
       
            if (found)
            {
                is_right_active = true;
                right_counter = Params.DETECTING_COUNTER;

                if (drawManager.isEyeFlagOnlyLeftEye())
                {
                    return;
                }

                movePosition(true, gaze_x, gaze_y);
            }
        }

        //callback function when calibration data ready
        void onLeftCalibration(bool finished, float progress, float point_x, float point_y)
        {
            // Calibration callbacks only record the point and mark it as new. The step count
            // increments on every call, and resetting calibration_counter makes
            // checkStartCalibration wait again.
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }

            left_calibration_step++;
            left_calibration.x = point_x;
            left_calibration.y = point_y;
            calibration_counter = Params.DETECTING_COUNTER;

            is_new_left_calibration = true;

        }

        void onRightCalibration(bool finished, float progress, float point_x, float point_y)
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }

            right_calibration_step++;
            right_calibration.x = point_x;
            right_calibration.y = point_y;
            calibration_counter = Params.DETECTING_COUNTER;

            is_new_right_calibration = true;
        }

        public override void PadClicked()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }

            // The pad quits the application, but only once calibration has finished.
            if (evaluationManager.isCalibrationFinished)
            {
                Application.Quit();
            }

        }

        public override void TriggerClicked()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }

            // calibrationStartFlag is consumed here, so each time it is set, only one trigger
            // press acts.
            if (!calibrationManager.calibrationStartFlag)
            {
                return;
            }

            calibrationManager.calibrationStartFlag = false;

            if (!doingCalibration)
            {
                if (isLeftStreaming || isRightStreaming)
                {
                  

                    if (!need_restart_calibration)
                    {
                        // Any running calibration is stopped and the region is set from the
                        // current offsets before a new run starts.
                        vcCalibrationClient.stopCalibration();
                        // setRegion before start Calibration
                        float x_offset = offsetCalculator.getXOffset();
                        float y_offset = offsetCalculator.getYOffset();
                        vcCalibrationClient.setCalibrationRegion(x_offset, y_offset, Params.CALIBRATION_RADIUS);
                        startCalibration(true);
                    }


                }
                else
                {
                    // Neither camera is streaming, so calibration is not started and a message
                    // asks for a restart.
                    logContent = "Start Stream Failed, Restart Calibration.";
                    infoText.SetVisible();
                    infoText.SetMsg(logContent);
                }
            }

            // A pending restart skips the normal start above and instead resets calibration and
            // re-enters it through the admin path.
            if (need_restart_calibration)
            {
                restartCalibration();
                enterCalibrationFromAdmin();
            }

        }

        private void initGameObject()
        {
            experimentManager = findGameObject<ExperimentManager>();
            winGazeReceiverOneEye = findGameObject<WinGazeReceiverOneEye>();

            CalibrationCanvas = findGameObject("CalibrationCanvas");
            offsetCalculator = findGameObject<ViewModel.OffsetCalculator>();
            evaluationManager = findGameObject<ViewModel.EvaluationManager>();
            calibrationManager = findGameObject<ViewModel.CalibrationManager>();
            loadingCircleManager = findGameObject<ViewModel.LoadingCircleManager>();
            drawManager = findGameObject<ViewModel.DrawManager>();
            cameraPrefab = findGameObject<CameraPrefab>();
        }

        /// <summary>
        /// Called whenever the eye type changes to one eye, so that the shared info text, logo and
        /// calibration point report to this client's handlers.
        /// </summary>
        private void setHandler()
        {
            infoText.setFadeFinishedCallback(ShowStartMessage, ShowLogo);
            logoImage.setStartCalibrationCallback(HandleStartCalibration);
            calibration_point.setMoveFinishedCallback(HandleCalibrationPointMoveFinished);
        }

        protected override void HandleStartCalibration()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
            {
                return;
            }

            // Shows the detecting message while either side has taken fewer than two calibration
            // steps; once both sides have two or more, nothing is shown.
            if (left_calibration_step < 2 || right_calibration_step < 2)
            {
                loadingCircleManager.SetActive(true);
                infoText.SetVisible();
                infoText.SetMsg("Detecting...");
                StartCoroutine(fadeOutMsgTextOnPupilDetect());
            }
        }

        /// <summary>
        /// Pairs with setCallbackAndMove in processCalibration: when the point arrives, the gaze
        /// rate restarts from 0 and the next point is requested.
        /// </summary>
        private void HandleCalibrationPointMoveFinished()
        {
            calibration_gaze_rate = 0;
            vcCalibrationClient.collectNextCalibrationPoint();
        }

        private void OnApplicationQuit()
        {
            RemoveListener();
            vcCalibrationClient.stopCalibration();

            vcCalibrationClient.removeCalibrationCallback(onLeftCalibration, onRightCalibration);
            gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
            gazeClient.removeStreamCheckCallback(onStreaming);

            is_left_active = false;
            is_right_active = false;
        }

        private bool useBothEyes()
        {
            return isLeftActive && isRightActive;
        }
    }
}
