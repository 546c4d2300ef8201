/*
 * Base for the calibration flow. It holds the UI pieces (info text, logo, calibration point, gaze
 * point), the view-model managers and per-eye gaze state. The public startCalibration() marks the
 * view as calibrating, asks CameraPrefab to switch to the untracked rig, and waits on a coroutine
 * until that switch signals. It then sets the calibration region and starts the client without
 * animation. A start failure shows a message that clears doingCalibration. resetParams parks every
 * position at the (-999, -999) sentinel and hides both points, and stop and restart both go
 * through it.
 */
using GrapicObject;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ExperimentSceneScripts
{
    public abstract class CalibrationClient : BaseInputHandler
    {
        /// <summary>
        /// Static, so the last log message is shared by all calibration clients.
        /// </summary>
        protected static string logContent = "";

        protected GameObject CalibrationCanvas;

        protected ExperimentManager experimentManager;

        protected ViewModel.OffsetCalculator offsetCalculator;

        protected ViewModel.EvaluationManager evaluationManager;

        protected ViewModel.CalibrationManager calibrationManager;

        protected ViewModel.LoadingCircleManager loadingCircleManager;

        protected ViewModel.DrawManager drawManager;

        protected CameraPrefab cameraPrefab;

        public FadableText infoText;

        public FadableImage logoImage;

        public CalibrationPoint calibration_point;

        public GameObject gazePoint;

        /// <summary>
        /// Set to -1 each time a calibration starts successfully.
        /// </summary>
        protected int left_calibration_step;

        protected int right_calibration_step;

        /// <summary>
        /// Reset sets this to 255, and each finished point move sets it to 0.
        /// </summary>
        protected int calibration_gaze_rate;

        protected bool doingCalibration;

        protected bool init_calibration;

        protected bool is_new_left_calibration;

        protected bool is_new_right_calibration;

        protected bool need_restart_calibration;

        /// <summary>
        /// Decremented by eyeTrackingDetectingCheck. With a value of 2, two calls bring it to 0 and
        /// the third marks the left eye inactive.
        /// </summary>
        protected int left_counter;

        protected int right_counter;

        protected int calibration_counter;

        protected bool isLeftStreaming;

        protected bool isRightStreaming;

        protected bool isLeftActive;

        protected bool isRightActive;

        /// <summary>
        /// Cleared by eyeTrackingDetectingCheck and resetParams. movePosition averages the two eyes
        /// only while both this and is_right_active are true.
        /// </summary>
        protected bool is_left_active { get; set; }

        protected bool is_right_active { get; set; }

        /// <summary>
        /// Vectors of this group are parked at (-999, -999) by resetParams to mean "no position
        /// yet".
        /// </summary>
        protected Vector2 left_calibration;

        protected Vector2 right_calibration;

        protected Vector2 gaze_point_position;

        protected Vector2 left_position;

        protected Vector2 right_position;

        protected VCGazeClient gazeClient;

        protected VCCalibrationClient vcCalibrationClient;

        public CalibrationStartType calibrationType { get; set; }

        public void onStreaming(bool isLeftStreaming, bool isRightStreaming)
        {
            this.isLeftStreaming = isLeftStreaming;
            this.isRightStreaming = isRightStreaming;
        }

        public void ShowLogo()
        {
            this.logoImage.SetVisible();
        }

        public void ShowStartMessage()
        {
            this.infoText.SetMsg("Press Trigger to Start Calibration");
            this.infoText.SetVisible();
        }

        protected void SetCalibrationPointColor(int process)
        {
            // A process of 0 or below gives orange. Positive values are mapped to a colour by
            // ColorUtils.
            Color32 color = process > 0 ? Utils.ColorUtils.ColorOfProcess(process) : Utils.ColorUtils.COLOR_ORANGE;
            calibration_point.GetComponent<Image>().color = color;
        }

        /// <summary>
        /// Counts down toward zero and stops there, so it never goes negative.
        /// </summary>
        protected void checkCalibrationCondition()
        {
            if (calibration_counter > 0)
            {
                calibration_counter--;
            }
        }

        /// <summary>
        /// A counter still above zero is only decremented. The eye is marked inactive only on a
        /// call made when its counter is already zero.
        /// </summary>
        protected void eyeTrackingDetectingCheck()
        {
            if (left_counter > 0)
            {
                left_counter--;
            }
            else
            {
                is_left_active = false;
            }
            if (right_counter > 0)
            {
                right_counter--;
            }
            else
            {
                is_right_active = false;
            }
        }

        /// <summary>
        /// Yields one frame at a time until init_calibration turns true. It then swaps the message
        /// and loading circle for the calibration point and clears the flag, so a later run waits
        /// for a fresh signal.
        /// </summary>
        protected IEnumerator fadeOutMsgTextOnPupilDetect()
        {
            while (!init_calibration)
            {
                yield return null;
            }
            infoText.FadeOut();
            loadingCircleManager.SetActive(false);
            calibration_point.gameObject.SetActive(true);
            init_calibration = false;
        }

        /// <summary>
        /// Runs when the calibration point finishes a move. It zeroes the gaze rate before
        /// requesting the next point from the client.
        /// </summary>
        protected void HandleCalibrationPointMoveFinished()
        {
            calibration_gaze_rate = 0;
            vcCalibrationClient.collectNextCalibrationPoint();
        }

        /// <summary>
        /// Always marks the evaluation point as moved. While either eye is being drawn the incoming
        /// point is used directly. Otherwise it is stored for its eye and, with both eyes active,
        /// averaged: left (100, 200) and right (120, 220) give (110, 210).
        /// </summary>
        protected void movePosition(bool isRightGaze, float x, float y)
        {
            evaluationManager.isPointMoved = true;
            Vector2 point = new Vector2(x, y);
            if (drawManager.isLeftEyeDrawing || drawManager.isRightEyeDrawing)
            {
                gaze_point_position = point;
            }
            else
            {
                if (isRightGaze)
                {
                    right_position = point;
                }
                else
                {
                    left_position = point;
                }

                if (is_left_active && is_right_active)
                {
                    gaze_point_position = (left_position + right_position) / 2;
                }
                else
                {
                    gaze_point_position = point;
                }
            }
        }

        public void setGazePointAnchoredPosition(Vector2 pos)
        {
            this.gazePoint.GetComponent<RectTransform>().anchoredPosition = pos;
            // The on-screen gaze point is moved before this check, so it receives -999 itself.
            // Only the draw manager gets Params.OUT_OF_SCREEN for the "no gaze" sentinel.
            if (pos.x.Equals(-999f))
            {
                pos = Params.OUT_OF_SCREEN;
            }
            drawManager.setAdminGazePointPositionInCanvas(pos);
        }

        /// <summary>
        /// Same as restartCalibration except that the calibration client is also told to stop.
        /// </summary>
        public void stopCalibration()
        {
            evaluationManager.DisableCircles();
            resetParams();
            vcCalibrationClient.stopCalibration();
        }

        public void restartCalibration()
        {
            evaluationManager.DisableCircles();
            resetParams();
        }

        /// <summary>
        /// Restores the logo and start prompt and cancels any pending text fade requested before
        /// the next Update. The start is recorded as coming from the admin button.
        /// </summary>
        public void enterCalibrationFromAdmin()
        {
            setMsgTextActive(true);
            setLogoImageActive(true);
            ShowLogo();
            ShowStartMessage();
            infoText.UnFadeOut();
            calibrationType = CalibrationStartType.AdminBtn;
        }

        public void enterEvaluationFromAdmin()
        {

        }

        /// <summary>
        /// Besides clearing flags and counters, this resets the evaluation manager, sets its past
        /// position to zero and hides both the calibration point and the gaze point.
        /// </summary>
        protected void resetParams()
        {
            init_calibration = false;
            doingCalibration = false;
            is_new_left_calibration = false;
            is_new_right_calibration = false;
            need_restart_calibration = false;
            is_left_active = false;
            is_right_active = false;

            evaluationManager.resetParams();

            left_counter = 0;
            right_counter = 0;
            calibration_counter = 0;
            calibration_gaze_rate = 255;

            gaze_point_position = new Vector2(-999f, -999f);
            evaluationManager.setPastPosition(Vector2.zero);
            left_position = new Vector2(-999f, -999f);
            right_position = new Vector2(-999f, -999f);
            left_calibration = new Vector2(-999f, -999f);
            right_calibration = new Vector2(-999f, -999f);
            calibration_point.gameObject.SetActive(false);
            gazePoint.SetActive(false);
        }

        public bool isDoingCalibration()
        {
            return doingCalibration;
        }

        public bool isCalibrationFinished()
        {
            return evaluationManager.isCalibrationFinished;
        }

        public void setGazePointPosition(Vector2 pos)
        {
            gaze_point_position = pos;
        }

        public Vector2 getGazePointPosition()
        {
            return gaze_point_position;
        }

        /// <summary>
        /// Clearing doingCalibration lets the public startCalibration() run again. The message
        /// fades after 2 seconds.
        /// </summary>
        protected void ShowMessageAndReset(string message)
        {
            this.doingCalibration = false;
            this.infoText.ShowMessageAndReset(message, 2);
        }

        public void setMsgTextActive(bool flag)
        {
            this.infoText.gameObject.SetActive(flag);
        }

        public void setLogoImageActive(bool flag)
        {
            this.logoImage.gameObject.SetActive(flag);
        }

        public void setCalibrationPointActive(bool flag)
        {
            this.calibration_point.gameObject.SetActive(flag);
        }

        public void setGazePointActive(bool flag)
        {
            this.gazePoint.SetActive(flag);
        }

        public void setInitCalibration(bool flag)
        {
            init_calibration = flag;
        }

        public void setDoingCalibration(bool flag)
        {
            doingCalibration = flag;
        }

        /// <summary>
        /// Runs once the untracked camera rig is in place. Any running calibration is stopped
        /// before the region is set from the current offsets. Starting without animation calls
        /// HandleStartCalibration immediately.
        /// </summary>
        protected void startCalibrationAfterRemoveCamera()
        {
            calibrationType = CalibrationStartType.UseCalibration;
            this.calibrationManager.turnOnCalibrationView();
            vcCalibrationClient.stopCalibration();
            var x = offsetCalculator.getXOffset();
            var y = offsetCalculator.getYOffset();
            vcCalibrationClient.setCalibrationRegion(x, y, Params.CALIBRATION_RADIUS);
            startCalibration(false);
        }

        public override void PadClicked()
        {

        }

        public override void TriggerClicked()
        {

        }

        /// <summary>
        /// Returns false without side effects while a calibration is in progress. doingCalibration
        /// is set before the camera swap, so repeated triggers during the swap are refused.
        /// </summary>
        public bool startCalibration()
        {
            if (!doingCalibration)
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.Calibration);
                doingCalibration = true;

                Subject<Unit> cameraRemoveListener = new Subject<Unit>();
                MainThreadDispatcher.StartCoroutine(waitCameraRemoveAndStartCalibration(cameraRemoveListener));
                cameraPrefab.setIsTracked(false, cameraRemoveListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Client start failure logs, shows a message and clears doingCalibration. With animation,
        /// the logo fades with its stored start callback attached, and the info text fades with its
        /// callbacks detached. Without animation, HandleStartCalibration runs at once.
        /// </summary>
        protected void startCalibration(bool withAnimation)
        {
            if (vcCalibrationClient.startCalibration())
            {
                doingCalibration = true;
                left_calibration_step = -1;
                right_calibration_step = -1;
                ViewStatusStore.Instance.setStatus(ViewStatus.Calibration);
                if (withAnimation)
                {
                    this.logoImage.setFadeOut();
                    this.infoText.removeFadeOutCallback();
                }
                else
                {
                    HandleStartCalibration();
                }
            }
            else
            {
                logContent = "Calibration Start Failed! Check Camera";
                ShowMessageAndReset(logContent);
            }
        }

        protected abstract void HandleStartCalibration();

        /// <summary>
        /// FirstOrDefault completes after the first signal. Replay plus Connect records that signal
        /// even if it arrives before the coroutine yields on it, so the wait still ends.
        /// </summary>
        private IEnumerator waitCameraRemoveAndStartCalibration(Subject<Unit> cameraRemoveListener)
        {
            var waitCameraRemoved = cameraRemoveListener.FirstOrDefault().Replay();
            waitCameraRemoved.Connect();
            yield return waitCameraRemoved.StartAsCoroutine();
            startCalibrationAfterRemoveCamera();
        }
    }
}
