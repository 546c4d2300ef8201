/*
 * Shared base for the calibration screens: it holds the streaming flags, step counters and
 * clients, and turns every UI change into a named mainThreadNotify call. Starting a calibration
 * runs in a set order. setNonTrackedCamera hands the camera a subject, and a coroutine waits for
 * the subject's first value. The region is then set from the offset calculator, and a second
 * coroutine waits for calibrationInitViewFadeOutFlag before it shows the point and sets status
 * Calibrationing. Subclasses set that flag, create the gaze and calibration clients, and implement
 * stopCalibration.
 */
using System;
using PublicScripts;
using System.Collections;
using PublicScripts.Store;
using PublicScripts.Utils;
using UnityEngine;
using UniRx;

namespace CalibrationSceneScripts.ViewModel
{
    public abstract class CalibrationViewModel : InputHandler
    {

        /// <summary>
        /// Info-text messages; start_stream_waiting is shown when the client refuses to start or
        /// when no single eye is streaming.
        /// </summary>
        protected const string press_trigger = "Press Trigger to Start Calibration";
        protected const string wrong_calibration = "Wrong Calibration Point Received, Restart Calibration by Press Trigger Button.";
        protected const string detecting = "Detecting...";
        protected const string start_stream_waiting = "Start Stream Waiting... Please try again in a few seconds.";
        protected CalibrationSceneScripts.Utils.OffsetCalculator offsetCalculator;
        protected ExperimentSceneScripts.CameraPrefab cameraPrefab;

        /// <summary>
        /// Subclasses increment these each time a point reaches full progress. The one-eye view
        /// resets them to -1 when the canvas opens, so the first completed point is step 0.
        /// </summary>
        protected int leftCalibrationStep = 0;
        protected int rightCalibrationStep = 0;

        /// <summary>
        /// A subclass sets this on the first calibration callback. fadeOutMsgTextOnPupilDetect
        /// polls it every frame and clears it again after switching the view.
        /// </summary>
        protected bool calibrationInitViewFadeOutFlag = false;

        protected int left_counter = 0;
        protected int right_counter = 0;
        protected int calibration_counter = 0;

        /// <summary>
        /// Written by the raw-gaze and stream-check callbacks; resetParams leaves them untouched.
        /// </summary>
        protected bool isLeftStreaming = false;
        protected bool isRightStreaming = false;

        protected VCGazeClient gazeClient;
        protected VCCalibrationClient vcCalibrationClient;

        public abstract void stopCalibration();

        protected void setNonTrackedCamera()
        {
            // The waiting coroutine is started before setIsTracked receives the subject, so its
            // subscription is in place first.
            var removeListener = new Subject<Unit>();
            MainThreadDispatcher.StartCoroutine(waitCameraRemoveAndStartCalibration(removeListener));
            cameraPrefab.setIsTracked(false, removeListener);
        }

        IEnumerator waitCameraRemoveAndStartCalibration(Subject<Unit> cameraRemoveListener)
        {
            // FirstOrDefault completes after one value, or with the default value if the subject
            // completes empty. Replay followed by Connect subscribes at once and keeps that value,
            // so an emission made before StartAsCoroutine begins waiting is not lost.
            IConnectableObservable<Unit> replay = cameraRemoveListener.FirstOrDefault().Replay();
            replay.Connect();
            // Region and view setup wait until the first camera-removal signal arrives.
            yield return replay.StartAsCoroutine();
            setCalibrationParams();
            setCalibrationViewOn();
        }

        void setCalibrationParams()
        {
            // Any running calibration is stopped before the new region is set from the two offsets
            // and Params.CALIBRATION_RADIUS.
            vcCalibrationClient.stopCalibration();
            float xOffset = offsetCalculator.getXOffset();
            float yOffset = offsetCalculator.getYOffset();
            vcCalibrationClient.setCalibrationRegion( xOffset
                                                   , yOffset
                                                   , Params.CALIBRATION_RADIUS
                                                   );
        }

        public void setCalibrationViewOn()
        {
            StartCoroutine(fadeOutMsgTextOnPupilDetect());
        }

        public void startCalibration()
        {
            // The client's startCalibration reports whether it started. On success the logo and
            // info text are hidden and the loading circle stays up until the first calibration
            // callback arrives.
            if ( vcCalibrationClient.startCalibration() )
            {
                setAppearLogoImage(false);
                setAppearInfoText(false);
                setActiveLoadingCircle(true);
            }
            else
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.CalibrationStartFail);
                // On failure the status becomes CalibrationStartFail and the waiting message is
                // shown, with 2 passed as the seconds argument.
                ShowMessageAndReset(start_stream_waiting, 2);
            }
        }

        public void restartCalibration()
        {
            resetParams();
        }

        /// <summary>
        /// Clears the fade-out flag and the counters and hides the point; the step counters and
        /// streaming flags are kept.
        /// </summary>
        protected void resetParams()
        {
            calibrationInitViewFadeOutFlag = false;
            left_counter = 0;
            right_counter = 0;
            calibration_counter = 0;
            setActiveCalibrationPoint(false);
        }

        public void onRightStreaming(bool streamingFlag)
        {
            isRightStreaming = streamingFlag;
        }
        public void onLeftStreaming(bool streamingFlag)
        {
            isLeftStreaming = streamingFlag;
        }
        public void onStreaming(bool isLeftStreaming, bool isRightStreaming)
        {
            this.isLeftStreaming = isLeftStreaming;
            this.isRightStreaming = isRightStreaming;
        }
        /// <summary>
        /// True only when exactly one eye streams. Both eyes streaming is logged as an error and
        /// returns false; neither eye streaming returns false without a log.
        /// </summary>
        protected bool isOneEyeStreaming()
        {
            if ( isLeftStreaming && isRightStreaming )
            {
                Debug.LogError("isOneEyeStreaming, but Binocular");
                return false;
            }
            else
            {
                return isLeftStreaming || isRightStreaming;
            }
        }
        /// <summary>
        /// Both flags true is the only true case; every other combination is logged together with
        /// both flag values.
        /// </summary>
        protected bool isTwoEyesStreaming()
        {
            if ( isLeftStreaming && isRightStreaming )
            {
                return true;
            }
            else
            {
                Debug.LogError("isTwoEyesStreaming, but Monocular or another error : isLeftStreaming : " + isLeftStreaming + ", isRightStreaming : " + isRightStreaming );
                return false;
            }
        }

        /// <summary>
        /// Each time the point finishes a move, the client is asked to collect the next calibration
        /// point.
        /// </summary>
        protected void setHandler()
        {
            setFadeoutFinishedCallbackInfoText();
            setMoveFinishedCallbackCalibrationPoint(HandleCalibrationPointMoveFinished);
        }
        protected void HandleCalibrationPointMoveFinished()
        {
            vcCalibrationClient.collectNextCalibrationPoint();
        }

        /// <summary>
        /// Empty defaults; OneEyeCalibrationViewModel overrides both.
        /// </summary>
        public override void PadClicked()
        { }
        public override void TriggerClicked()
        { }

        /// <summary>
        /// Each setter below posts a string key and its argument through mainThreadNotify; whatever
        /// handles that key does the UI work.
        /// </summary>
        protected void setAppearLogoImage( bool flag )
        {
            mainThreadNotify("SET_APPEAR_LOGO_IMAGE_CALIBRATION", flag);
        }

        protected void setAppearInfoText( bool flag )
        {
            mainThreadNotify("SET_APPEAR_INFO_TEXT_CALIBRATION", flag);
        }

        protected void setActiveLogoImage(bool flag)
        {
            mainThreadNotify("SET_ACTIVE_LOGO_IMAGE_CALIBRATION", flag);
        }

        protected void setActiveInfoText( bool flag )
        {
            mainThreadNotify("SET_ACTIVE_START_TEXT_CALIBRATION", flag);
        }

        protected void setMsgInfoText( string msg )
        {
            mainThreadNotify("SET_MSG_START_TEXT_CALIBRATION", msg );
        }

        protected void removeInfoTextFadeOutCallback()
        {
            mainThreadNotify("REMOVE_INFO_TEXT_FADE_OUT_CALLBACK");
        }

        protected void setUnFadeOutInfoText()
        {
            mainThreadNotify("SET_UN_FADE_OUT_INFO_TEXT_CALIBRATION");
        }

        protected void setActiveLoadingCircle( bool flag )
        {
            mainThreadNotify("SET_ACTIVE_LOADING_CIRCLE_CALIBRATION", flag);
        }

        protected void setActiveCalibrationPoint( bool flag )
        {
            mainThreadNotify("SET_ACTIVE_CALIBRATION_POINT", flag);
        }

        protected void setPositionCalibrationPoint( Vector2 point )
        {
            mainThreadNotify("SET_POSITION_CALIBRATION_POINT", point);
        }

        protected void setCallbackAndMove( Vector2 point)
        {
            mainThreadNotify("SET_CALLBACK_AND_MOVE_CALIBRATION_POINT", point);
        }

        protected void setCalibrationPointColor( float process )
        {
            // Progress is scaled by 250 and truncated, so 0.5 gives 125 and 1 gives 250. Any
            // progress at or below zero uses COLOR_ORANGE instead of ColorOfProcess.
            int colorValue = (int)( process * 250 );
            Color32 color = process <= 0 ? CalibrationSceneScripts.Utils.ColorUtils.COLOR_ORANGE
                : CalibrationSceneScripts.Utils.ColorUtils.ColorOfProcess(colorValue);
            mainThreadNotify("SET_COLOR_CALIBRATION_POINT", color);
        }

        protected void setFadeoutFinishedCallbackInfoText()
        {
            mainThreadNotify("SET_FADEOUT_FINISHED_CALLBACK_INFO_TEXT");
        }

        protected void setStartCalibrationCallbackLogoImage(Action action)
        {
            mainThreadNotify("SET_START_CALIBRATION_CALLBACK_LOGO_IMAGE", action);
        }

        protected void setMoveFinishedCallbackCalibrationPoint(Action action)
        {
            mainThreadNotify("SET_MOVE_FINISHED_CALLBACK_CALIBRATION_POINT", action);
        }

        /// <summary>
        /// Yields once per frame until the flag is set, then swaps the info text and loading circle
        /// for the calibration point. Clearing the flag lets the next calibration wait again.
        /// </summary>
        protected IEnumerator fadeOutMsgTextOnPupilDetect()
        {
            while (!calibrationInitViewFadeOutFlag)
            {
                yield return null;
            }

            setActiveInfoText(false);
            setActiveLoadingCircle(false);
            setActiveCalibrationPoint(true);
            calibrationInitViewFadeOutFlag = false;
            ViewStatusStore.Instance.setStatus(ViewStatus.Calibrationing);
        }

        protected void ShowMessageAndReset( string message, int seconds )
        {
            mainThreadNotify("SET_MSG_AND_RESET_INFO_TEXT_CALIBRATION", message, seconds);
        }
    }
}
