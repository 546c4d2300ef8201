/*
 * Runs two-eye calibration by linking a native gaze client and calibration client to the shared Rx
 * stores and streams. Start registers callbacks on both clients and then subscribes to calibration
 * streams and to ViewStatusStore status changes. Calibration callbacks feed progress, init and
 * step streams. Completed points advance per-eye step counters, and the view is driven through the
 * calibration streams. A trigger press starts calibration once both eyes stream. Finish,
 * evaluation and scenario states stop the client, reset parameters and hide calibration UI through
 * mainThreadNotify. Gaze handlers, trigger handling and the status subscriptions return early or
 * are filtered out unless the eye type is two eyes.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using PublicScripts.Store;
using ExperimentSceneScripts;
using PublicScripts.Utils;
using static PluginParams;
using CalibrationSceneScripts.Utils;

namespace CalibrationSceneScripts.ViewModel
{
    public class TwoEyesCalibrationViewModel : CalibrationViewModel
    {
        /// <summary>
        /// Subscribes the four stages of a calibration run. Each uses AddTo(this.gameObject), so
        /// all are disposed with this object.
        /// </summary>
        private void initObservableCalibrationStep()
        {
            calibrationInitStep();
            calibrationStep0();
            calibrationStep1To7();
            calibrationStepFinish();
        }

        private void calibrationInitStep(){
            // Take(1) comes before the filters, so only the first init signal is examined. If both
            // eyes are not active or the canvas view is off at that moment, the handler never runs
            // for this subscription. When it does run, it hides the loading circle and drops the
            // info text's fade-out callback.
            CalibrationCallbackInitStream.Instance.bothCalibrationCallbackInitStreamAsObservable
            .Take(1)
            .Where(_ => EyeDataStore.Instance.isBothEyeActive())
            .Where(_ => ViewStatusStore.Instance.isCalibrationCanvasViewOn())
            .ObserveOnMainThread()
            .Subscribe(_ =>
            {
                calibrationInitViewFadeOutFlag = true;
                setActiveLoadingCircle(false);
                removeInfoTextFadeOutCallback();
            }).AddTo(this.gameObject);
        }

        private void calibrationStep0(){
            // On each start point the marker is placed first and then the client is asked for the
            // next point, so the marker position is set before collection continues.
            CalibrationStartStream.Instance.CalibrationStartStreamAsObservable()
            .Subscribe(calibrationPoint =>
            {
                setPositionCalibrationPoint(calibrationPoint);
                vcCalibrationClient.collectNextCalibrationPoint();
            }).AddTo(this.gameObject);
        }

        private void calibrationStep1To7(){
            // Marshals points to the main thread before setCallbackAndMove, because this stream
            // can be fed from native callbacks and Unity objects must be touched on the main
            // thread.
            CalibrationingStream.Instance.CalibrationingStreamAsObservable()
            .ObserveOnMainThread()
            .Subscribe(calibrationPoint =>
            {
                setCallbackAndMove(calibrationPoint);
            }).AddTo(this.gameObject);
        }

        private void calibrationStepFinish(){
            // Three independent subscriptions route the same finished event by start type.
            // Admin-button and start-build runs move to EvaluationReady, while use-calibration
            // runs move to CalibrationFinished.
            CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable()
            .Where(_ => CalibrationStartTypeStore.Instance.isAdminBtn())
            .Subscribe(_ =>
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.EvaluationReady);
            }).AddTo(this.gameObject);

            CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable()
            .Where(_ => CalibrationStartTypeStore.Instance.isUseCalibration())
            .Subscribe(_ =>
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.CalibrationFinished);
            }).AddTo(this.gameObject);

            CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable()
            .Where(_ => CalibrationStartTypeStore.Instance.isCalibrationStartBuild())
            .Subscribe(_ =>
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.EvaluationReady);
            }).AddTo(this.gameObject);
        }
    /**
    <summary>
    void onLeftRawGaze
    - for receive left Gaze Data
    </summary>
    */
        void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            // Any raw sample counts as streaming, even when found is false; the gaze values
            // themselves are not used here.
            onLeftStreaming(true);
        }

     /**
    <summary>
    void onRightRawGaze
    - for receive Right Eye Gaze Data
    </summary>
    */
        void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle, float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            onRightStreaming(true);
        }

        /**
    <summary>
    void onLeftCalibration
    - for receive Calibration
    </summary>
    */
        void onLeftCalibration(bool finished, float progress, float point_x, float point_y)
        {
            // Every callback publishes an init signal and the current progress. Only a completed
            // point, with progress exactly 1.0f, advances the left step and publishes it together
            // with the point.
            if (EyeDataStore.Instance.isOneEye())
            {
                return;
            }

            CalibrationCallbackInitStream.Instance.leftCalibrationCallbackInitStreamAsObservable().OnNext(Unit.Default);
            CalibrationProgressStream.Instance.leftCalibrationProgressAsObservable().OnNext(progress);

            // Exact float equality is used. Starting from the reset value of -1, the first
            // completed point publishes step 0 and the second publishes step 1.
            if (progress.Equals(1.0f))
            {
                leftCalibrationStep++;
                CalibrationStepStream.Instance.leftCalibrationStepAsObservable().OnNext(new Tuple<int, Vector2>(leftCalibrationStep, new Vector2(point_x, point_y)));
            }
        }

            /**
    <summary>
    void onrightCalibration
    - for receive Calibration
    </summary>
    */
        void onRightCalibration(bool finished, float progress, float point_x, float point_y)
        {
            if (EyeDataStore.Instance.isOneEye())
            {
                return;
            }

            CalibrationCallbackInitStream.Instance.rightCalibrationCallbackInitStreamAsObservable().OnNext(Unit.Default);
            CalibrationProgressStream.Instance.rightCalibrationProgressAsObservable().OnNext(progress);

            if (progress.Equals(1.0f))
            {
                rightCalibrationStep++;
                // calibration_counter is set to Params.DETECTING_COUNTER both before and after the
                // right step is published.
                calibration_counter = Params.DETECTING_COUNTER;
                UnityEngine.Debug.Log("cali step : " + rightCalibrationStep);
                CalibrationStepStream.Instance.rightCalibrationStepAsObservable().OnNext(new Tuple<int, Vector2>(rightCalibrationStep, new Vector2(point_x, point_y)));
                calibration_counter = Params.DETECTING_COUNTER;
            }
        }

        void Awake()
        {
            initGameObject();
        }

        void Start()
        {
            // Callbacks and clients are set up before the Rx subscriptions, so the status handlers
            // below can call vcCalibrationClient without a null reference.
            AddInputListener();
            initStore();
            initGazeClient();
            initCalibrationClient();
            initEyeType();
            initCalibrationCanvasView();
            initObservableCalibrationStep();
            initScenarioReadyViewOnRx();
            initEvaluationViewOnRx();
            initCalibratioFinishedOnRx();
            initCalibrationCanvasViewOnRx();
        }

        void initEyeType()
        {
            // setHandler runs only when the two-eye observable emits, so one-eye sessions never
            // reach it.
            EyeDataStore.Instance.IsEyeTypeTwoEyesObservable()
            .Subscribe((type) =>
            {
                setHandler();
            }).AddTo(this.gameObject);
        }

        void Update()
        {
            // The keys inject completed calibration points through the same callbacks. T, Y, U, I,
            // O, P, G and H give eight points 45 degrees apart on a circle of radius 0.25 centred
            // at (0, -0.1). For example, U gives (0, 0.15) = -0.1 + 0.25, G gives (0, -0.35), and
            // Y gives about (0.177, 0.077), since √2/2 × 0.25 ≈ 0.177. J sends -888 for both
            // coordinates.
            if (EyeDataStore.Instance.isOneEye())
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.T))
            {
                onLeftCalibration(false, 1, 0.25f, -0.1f);
                onRightCalibration(false, 1, 0.25f, -0.1f);
            }
            if (Input.GetKeyDown(KeyCode.Y))
            {
                onLeftCalibration(false, 1, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
                onRightCalibration(false, 1, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
            }
            if (Input.GetKeyDown(KeyCode.U))
            {
                onLeftCalibration(false, 1, 0f, 0.15f);
                onRightCalibration(false, 1, 0f, 0.15f);
            }
            if (Input.GetKeyDown(KeyCode.I))
            {
                onLeftCalibration(false, 1, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
                onRightCalibration(false, 1, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
            }
            if (Input.GetKeyDown(KeyCode.O))
            {
                onLeftCalibration(false, 1, -0.25f, -0.1f);
                onRightCalibration(false, 1, -0.25f, -0.1f);
            }
            if (Input.GetKeyDown(KeyCode.P))
            {
                onLeftCalibration(false, 1, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
                onRightCalibration(false, 1, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
            }
            if (Input.GetKeyDown(KeyCode.G))
            {
                onLeftCalibration(false, 1, 0f, -0.35f);
                onRightCalibration(false, 1, 0f, -0.35f);
            }
            if (Input.GetKeyDown(KeyCode.H))
            {
                onLeftCalibration(false, 1, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
                onRightCalibration(false, 1, 1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f, -1f / 2f * (Mathf.Sqrt(2.0f)) * 0.25f - 0.1f);
            }
            if (Input.GetKeyDown(KeyCode.J))
            {
                onLeftCalibration(false, 1, -888, -888);
                onRightCalibration(false, 1, -888, -888);
            }
        }

        void initCalibrationCanvasView()
        {
            // Shows the logo and the info text with the press_trigger prompt as soon as Start
            // runs, before any status change.
            setActiveLogoImage(true);
            setActiveInfoText(true);
            setMsgInfoText(press_trigger);
        }

        public override void stopCalibration()
        {
            // Detaching the callbacks after stopping means later client events no longer reach
            // this instance.
            vcCalibrationClient.stopCalibration();
            vcCalibrationClient.removeCalibrationCallback(onLeftCalibration, onRightCalibration);
        }


        void OnApplicationQuit()
        {
            // gazeClient is assigned only when the two-eye observable emits, so it can still be
            // null here. The null check guards only the gaze cleanup.
            RemoveListener();
            vcCalibrationClient.stopCalibration();
            vcCalibrationClient.removeCalibrationCallback(onLeftCalibration, onRightCalibration);
            if (gazeClient != null)
            {
                gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
                gazeClient.removeStreamCheckCallback(onStreaming);
            }
        }

        void initGameObject()
        {
            offsetCalculator = this.findGameObject<OffsetCalculator>();
            cameraPrefab = this.findGameObject<CameraPrefab>();
        }

           void initGazeClient()
         {
             EyeDataStore.Instance.IsEyeTypeTwoEyesObservable()
             .Subscribe(_ =>
             {
                 // The gaze client and stream check start only in two-eye mode. onStreaming then
                 // reports stream state, which isTwoEyesStreaming relies on in TriggerClicked.
                 gazeClient = VCGazeClient.getInstance();

                 gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);
                 gazeClient.setStreamCheckCallback(onStreaming);
                 gazeClient.startStreamCheck();
             }).AddTo(this.gameObject);
         }


        void initCalibrationClient()
        {
            vcCalibrationClient = VCCalibrationClient.getInstance();
            // These are registered for every eye type. The handlers themselves return early in
            // one-eye mode.
            vcCalibrationClient.setCalibrationCallback(onLeftCalibration, onRightCalibration);
        }

        void initStore()
        {
            CalibrationStepStream.Instance.callStore();
        }

        void initCalibrationParams()
        {
            leftCalibrationStep = -1;
            rightCalibrationStep = -1;
        }

        /// <summary>
        /// In two-eye mode the pad does nothing beyond the eye-type check.
        /// </summary>
        public override void PadClicked()
        {
            if (EyeDataStore.Instance.isOneEye())
            {
                return;
            }
        }

        public override void TriggerClicked()
        {
            if (EyeDataStore.Instance.isOneEye())
            {
                return;
            }

            // The trigger acts only while the calibration canvas is shown. Without both eye
            // streams it shows the waiting message instead of starting.
            if (ViewStatusStore.Instance.isCalibrationCanvasViewOn())
            {
                if (isTwoEyesStreaming())
                {
                    // Any running calibration is stopped before a new region is set. The region is
                    // centred on the current offsets with radius Params.CALIBRATION_RADIUS, then a
                    // fresh run starts.
                    vcCalibrationClient.stopCalibration();
                    var xOffset = offsetCalculator.getXOffset();
                    var yOffset = offsetCalculator.getYOffset();
                    vcCalibrationClient.setCalibrationRegion(xOffset, yOffset, Params.CALIBRATION_RADIUS);
                    startCalibration();
                }
                else
                {
                    setActiveInfoText(true);
                    setMsgInfoText(start_stream_waiting);
                }
            }
        }

        void initCalibrationCanvasViewOnRx()
        {
            ViewStatusStore.Instance.status
                .Where(s => s.Equals(ViewStatus.CalibrationCanvasViewOn))
                .Where(_ => EyeDataStore.Instance.isTwoEyes())
                .Subscribe(_ =>
                {
                    // Resetting to -1 makes the first completed point of the next run publish step
                    // 0.
                    leftCalibrationStep = -1;
                    rightCalibrationStep = -1;

                    setNonTrackedCamera();
                    
                    mainThreadNotify("SET_APPEAR_INFO_TEXT_CALIBRATION", true);
                    mainThreadNotify("SET_APPEAR_LOGO_IMAGE_CALIBRATION", true);

                    resetParams();
                    mainThreadNotify("SET_CANVAS_CALIBRATION", true);
                    mainThreadNotify("SET_EVALUTATION_BTN", false);
                    mainThreadNotify("SET_CALIBRATION_BTN", true);
                }).AddTo(this.gameObject);
        }

        void initEvaluationViewOnRx()
        {
            // Entering evaluation stops the client and detaches the calibration callbacks, so
            // stray events cannot advance the steps.
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.EvaluationReady))
                .Where(_ => EyeDataStore.Instance.isTwoEyes())
                .Subscribe(_ =>
                {
                    resetParams();
                    vcCalibrationClient.stopCalibration();
                    vcCalibrationClient.removeCalibrationCallback(onLeftCalibration, onRightCalibration);
                }).AddTo(this.gameObject);
        }

        void initCalibratioFinishedOnRx()
        {
            // On finish, the start text, logo and loading circle are hidden before the parameters
            // are reset and the client is stopped and detached.
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.CalibrationFinished))
                .Where(_ => EyeDataStore.Instance.isTwoEyes())
                .Subscribe(_ =>
                {
                    mainThreadNotify("SET_ACTIVE_START_TEXT_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOGO_IMAGE_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOADING_CIRCLE_CALIBRATION", false);

                    resetParams();

                    vcCalibrationClient.stopCalibration();
                    vcCalibrationClient.removeCalibrationCallback(onLeftCalibration, onRightCalibration);

                }).AddTo(this.gameObject);
        }

        void initScenarioReadyViewOnRx()
        {
            // Stops calibration and hides the calibration button and canvas. Unlike the finish and
            // evaluation handlers, it leaves the calibration callbacks registered.
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.ScenarioReady))
                .Where(_ => EyeDataStore.Instance.isTwoEyes())
                .Subscribe(_ =>
                {

                    mainThreadNotify("SET_ACTIVE_START_TEXT_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOGO_IMAGE_CALIBRATION", false);

                    mainThreadNotify("SET_ACTIVE_LOADING_CIRCLE_CALIBRATION", false);

                    resetParams();

                    vcCalibrationClient.stopCalibration();
                    mainThreadNotify("SET_CALIBRATION_BTN", false);
                    mainThreadNotify("SET_CANVAS_CALIBRATION", false);

                }).AddTo(this.gameObject);
        }
    }
}
