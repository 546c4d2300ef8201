/*
 * Runs single-eye calibration. It registers left and right calibration and raw-gaze callbacks with
 * the native clients and forwards each callback into shared Rx streams. Its subscriptions to those
 * streams place, move and recolour the one calibration point. Every native callback returns at
 * once when the eye-data store reports two eyes, and every status reaction is filtered to one-eye
 * mode. The trigger starts calibration only on the calibration canvas with exactly one eye
 * streaming. CalibrationCanvasViewOn resets the step counters and starts the base class's camera
 * hand-off, while EvaluationReady and CalibrationFinished stop the client and detach its
 * callbacks.
 */
using System;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UnityEngine;
using UniRx;

namespace CalibrationSceneScripts.ViewModel
{
	public class OneEyeCalibrationViewModel : CalibrationViewModel
	{
        /// <summary>
        /// Called in Start before the clients are created, so the streams already have subscribers
        /// when native callbacks begin pushing into them.
        /// </summary>
        private void initRxEventOnCalibrationStep()
        {
            calibrationInitStep();
            CalibrationStep0();
            CalibrationStep1To7();
            CalibrationStepFinish();
            setRxRightCalibrationProgress();
            setRxLeftCalibrationProgress();
        }

        private void calibrationInitStep()
        {
            // Take(1) comes before the filters, so only the first init signal is tested. If it
            // fails the eye or canvas check, later signals on this subscription are not
            // considered.
            CalibrationCallbackInitStream.Instance.leftCalibrationCallbackInitStreamAsObservable().Take(1)
                .Where(_ => EyeDataStore.Instance.isOnlyLeftEyeActive())
                .Where(_ => ViewStatusStore.Instance.isCalibrationCanvasViewOn())
                .Subscribe(_ =>
                {
                    // Setting the flag releases the base class's fadeOutMsgTextOnPupilDetect wait.
                    calibrationInitViewFadeOutFlag = true;
                    setActiveLoadingCircle(false);
                    removeInfoTextFadeOutCallback();
                }).AddTo(gameObject);
            CalibrationCallbackInitStream.Instance.rightCalibrationCallbackInitStreamAsObservable().Take(1)
                .Where(_ => EyeDataStore.Instance.isOnlyRightEyeActive())
                .Where(_ => ViewStatusStore.Instance.isCalibrationCanvasViewOn())
                .Subscribe(_ =>
                {
                    calibrationInitViewFadeOutFlag = true;
                    setActiveLoadingCircle(false);
                    removeInfoTextFadeOutCallback();
                }).AddTo(gameObject);
        }

        private void CalibrationStep0()
        {
            // The first point is placed directly rather than moved, and collection of the next
            // point is requested immediately.
            CalibrationStartStream.Instance.CalibrationStartStreamAsObservable().Subscribe( calibrationPoint =>
            {
                setPositionCalibrationPoint(calibrationPoint);
                vcCalibrationClient.collectNextCalibrationPoint();
            }).AddTo(gameObject);
        }

        private void CalibrationStep1To7()
        {
            // Later points are moved with the callback registered in setHandler, which requests
            // the next point when the move ends.
            CalibrationingStream.Instance.CalibrationingStreamAsObservable().Subscribe( calibrationPoint =>
            {
                setCallbackAndMove(calibrationPoint);
            }).AddTo(gameObject);
        }

        private void CalibrationStepFinish()
        {
            // The start type selects the next status: admin button and build start go to
            // EvaluationReady, use-calibration goes to CalibrationFinished. If several predicates
            // held, each matching subscription would set its status in subscription order.
            CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable()
                .Where(_ => CalibrationStartTypeStore.Instance.isAdminBtn())
                .Subscribe(_ =>
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.EvaluationReady);
            }).AddTo(gameObject);

            CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable()
                .Where(_ => CalibrationStartTypeStore.Instance.isUseCalibration())
                .Subscribe(_ =>
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.CalibrationFinished);
            }).AddTo(gameObject);

            CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable()
                .Where(_ => CalibrationStartTypeStore.Instance.isCalibrationStartBuild())
                .Subscribe(_ =>
            {
                ViewStatusStore.Instance.setStatus(ViewStatus.EvaluationReady);
            }).AddTo(gameObject);
        }

        private void setRxRightCalibrationProgress()
        {
            // Both eyes drive the same point, so progress from either eye recolours it.
            CalibrationProgressStream.Instance.rightCalibrationProgressAsObservable().Subscribe( progress =>
            {
                setCalibrationPointColor(progress);
            }).AddTo(gameObject);
        }

        private void setRxLeftCalibrationProgress()
        {
            CalibrationProgressStream.Instance.leftCalibrationProgressAsObservable().Subscribe( progress =>
            {
                setCalibrationPointColor(progress);
            }).AddTo(gameObject);
        }

        /// <summary>
        /// The gaze values are ignored; any raw-gaze call only marks that eye as streaming.
        /// </summary>
        void onLeftRawGaze( bool found
                          , float gaze_x
                          , float gaze_y
                          , float pupil_size
                          , float angle
                          , float pupil_x
                          , float pupil_y
                          , double frame_time
                          , float eyelid_distance
                          , float unmap_x
                          , float unmap_y
                          )
        {
            onLeftStreaming(true);
        }

        void onRightRawGaze( bool found
                           , float gaze_x
                           , float gaze_y
                           , float pupil_size
                           , float angle
                           , float pupil_x
                           , float pupil_y
                           , double frame_time
                           , float eyelid_distance
                           , float unmap_x
                           , float unmap_y
                           )
        {
            onRightStreaming(true);
        }

        /// <summary>
        /// Each call emits an init signal and the progress value, and a step is counted only at
        /// full progress. Example: after the canvas opens, leftCalibrationStep is -1, so the first
        /// completed point emits (0, (point_x, point_y)) and calibration_counter is set to
        /// Params.DETECTING_COUNTER.
        /// </summary>
        void onLeftCalibration( bool finished
                              , float progress
                              , float point_x
                              , float point_y
                              )
        {
            // In two-eye mode the call returns before touching any stream.
            if ( EyeDataStore.Instance.isTwoEyes() )
            {
                return;
            }

            CalibrationCallbackInitStream.Instance.leftCalibrationCallbackInitStreamAsObservable().OnNext(Unit.Default);
            CalibrationProgressStream.Instance.leftCalibrationProgressAsObservable().OnNext(progress);
            // Equals(1f) is an exact float match, so a progress such as 0.9999 does not complete
            // the step.
            if ( progress.Equals(1f) )
            {
                leftCalibrationStep++;
                calibration_counter = Params.DETECTING_COUNTER;
                CalibrationStepStream.Instance.leftCalibrationStepAsObservable().OnNext(new Tuple<int, Vector2>(leftCalibrationStep, new Vector2(point_x, point_y)));
            }

        }

        void onRightCalibration( bool finished
                               , float progress
                               , float point_x
                               , float point_y
                               )
        {
            if ( EyeDataStore.Instance.isTwoEyes() )
            {
                return;
            }

            // Same flow as the left handler, but feeding the right-eye streams and counter.
            CalibrationCallbackInitStream.Instance.rightCalibrationCallbackInitStreamAsObservable().OnNext(Unit.Default);
            CalibrationProgressStream.Instance.rightCalibrationProgressAsObservable().OnNext(progress);
            if ( progress.Equals(1f) )
            {
                rightCalibrationStep++;
                calibration_counter = Params.DETECTING_COUNTER;
                CalibrationStepStream.Instance.rightCalibrationStepAsObservable().OnNext(new Tuple<int, Vector2>(rightCalibrationStep, new Vector2(point_x, point_y)));
            }
        }

		/// <summary>
		/// Scene lookups run in Awake, so cameraPrefab and offsetCalculator exist before any
		/// subscription made in Start can fire.
		/// </summary>
		void Awake()
		{
            initGameObject();
        }
        /// <summary>
        /// The order matters: stream subscriptions come first, then the clients that feed them,
        /// then the status reactions; the canvas is hidden at the end.
        /// </summary>
        void Start()
        {
            AddInputListener();
            initRxEventOnCalibrationStep();
            initGazeClient();
            initCalibrationClient();
            initEyeType();
            initScenarioReadyViewOnRx();
            initEvaluationViewOnRx();
            initCalibratioFinishedOnRx();
            initCalibrationCanvasViewOnRx();
            mainThreadNotify("SET_CANVAS_CALIBRATION", false);
        }

        private void initEyeType()
        {
            // setHandler is called every time the store reports the one-eye type.
            EyeDataStore.Instance.IsEyeTypeOneEyeObservable()
                .Subscribe(_ =>
                {
                    setHandler();
                }).AddTo(gameObject);
        }

        void Update()
        {
        }

        /// <summary>
        /// Stops the client and detaches both calibration callbacks; the gaze callbacks stay
        /// registered.
        /// </summary>
        public override void stopCalibration()
        {
            vcCalibrationClient.stopCalibration();
            vcCalibrationClient.removeCalibrationCallback
                ( new PluginParams.calibrationCallback(onLeftCalibration)
                , new PluginParams.calibrationCallback(onRightCalibration)
                );
        }

        void OnApplicationQuit()
        {
            RemoveListener();
            vcCalibrationClient.stopCalibration();
            vcCalibrationClient.removeCalibrationCallback
                ( new PluginParams.calibrationCallback(onLeftCalibration)
                , new PluginParams.calibrationCallback(onRightCalibration)
                );
            // gazeClient is created only once the one-eye observable fires, so it can still be
            // null here, unlike the calibration client, which Start always creates.
            if ( gazeClient != null )
            {
                gazeClient.removeRawGazeCallback
                          ( new PluginParams.rawGazeCallback(onLeftRawGaze)
                          , new PluginParams.rawGazeCallback(onRightRawGaze)
                          );
                gazeClient.removeStreamCheckCallback(onStreaming);
            }
        }

        private void initGameObject()
        {
            cameraPrefab = this.findGameObject<ExperimentSceneScripts.CameraPrefab>();
            offsetCalculator = this.findGameObject<CalibrationSceneScripts.Utils.OffsetCalculator>();
        }

        private void initGazeClient()
        {
            // The gaze client and its callbacks are set up only in one-eye mode. startStreamCheck
            // begins the checks that report through onStreaming.
            EyeDataStore.Instance.IsEyeTypeOneEyeObservable()
                .Subscribe(_ =>
                {
                    gazeClient = VCGazeClient.getInstance();
                    gazeClient.setRawGazeCallback
                        ( new PluginParams.rawGazeCallback(onLeftRawGaze)
                        , new PluginParams.rawGazeCallback(onRightRawGaze)
                        );
                    gazeClient.setStreamCheckCallback(onStreaming);
                    gazeClient.startStreamCheck();
                }).AddTo(gameObject);
        }

        private void initCalibrationClient()
        {
            // Created regardless of eye type; the callbacks themselves return early in two-eye
            // mode.
            vcCalibrationClient = VCCalibrationClient.getInstance();
            vcCalibrationClient.setCalibrationCallback
                ( new PluginParams.calibrationCallback(onLeftCalibration)
                , new PluginParams.calibrationCallback(onRightCalibration)
                );
        }

        /// <summary>
        /// Pad clicks have no effect in either mode.
        /// </summary>
        public override void PadClicked()
        {
            if ( EyeDataStore.Instance.isTwoEyes() )
            {
                return;
            }
        }

        /// <summary>
        /// Away from the calibration canvas a trigger does nothing. On the canvas it shows the
        /// waiting message unless exactly one eye is streaming.
        /// </summary>
        public override void TriggerClicked()
        {
            if ( EyeDataStore.Instance.isTwoEyes() )
            {
                return;
            }

            if (ViewStatusStore.Instance.isCalibrationCanvasViewOn())
            {
                if (isOneEyeStreaming())
                {
                    // Same sequence as the base class's setCalibrationParams: stop, set the region
                    // from the current offsets, then start.
                    vcCalibrationClient.stopCalibration();
                    float xOffset = offsetCalculator.getXOffset();
                    float yOffset = offsetCalculator.getYOffset();
                    vcCalibrationClient.setCalibrationRegion( xOffset
                                                            , yOffset
                                                            , Params.CALIBRATION_RADIUS
                                                            );
                    startCalibration();
                }
                else
                {
                    setActiveInfoText(true);
                    setMsgInfoText(start_stream_waiting);
                }
            }
        }

        private void initCalibrationCanvasViewOnRx()
        {
            // ObserveOnMainThread delivers this handler on Unity's main thread, where it starts a
            // coroutine and touches scene objects.
            ViewStatusStore.Instance.status
                .Where(s => s.Equals(ViewStatus.CalibrationCanvasViewOn))
                .Where(_ => EyeDataStore.Instance.isOneEye())
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    // Set to -1 so that the first completed point, incremented in the calibration
                    // callbacks, is reported as step 0.
                    leftCalibrationStep = -1;
                    rightCalibrationStep = -1;
                    // Region setup and the wait for the first calibration callback follow once the
                    // camera emits on the subject.
                    setNonTrackedCamera();
                    mainThreadNotify("SET_APPEAR_INFO_TEXT_CALIBRATION", true);
                    mainThreadNotify("SET_APPEAR_LOGO_IMAGE_CALIBRATION", true);
                    resetParams();
                    mainThreadNotify("SET_CANVAS_CALIBRATION", true);
                    mainThreadNotify("SET_EVALUTATION_BTN", false);
                    mainThreadNotify("SET_CALIBRATION_BTN", true);
                })
                .AddTo(gameObject);
        }

        private void initEvaluationViewOnRx()
        {
            // Leaving for evaluation resets the view state, stops the client and detaches both
            // calibration callbacks.
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.EvaluationReady))
                .Where(_ => EyeDataStore.Instance.isOneEye())
                .Subscribe(_ =>
                {
                    resetParams();
                    vcCalibrationClient.stopCalibration();
                    vcCalibrationClient.removeCalibrationCallback
                        ( new PluginParams.calibrationCallback(onLeftCalibration)
                        , new PluginParams.calibrationCallback(onRightCalibration)
                        );
                })
                .AddTo(gameObject);
        }

        private void initCalibratioFinishedOnRx()
        {
            // Same teardown as EvaluationReady, and additionally clears the fade-out flag and
            // hides the start text, logo and loading circle.
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.CalibrationFinished))
                .Where(_ => EyeDataStore.Instance.isOneEye())
                .Subscribe(_ =>
                {
                    calibrationInitViewFadeOutFlag = false;
                    mainThreadNotify("SET_ACTIVE_START_TEXT_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOGO_IMAGE_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOADING_CIRCLE_CALIBRATION", false);
                    resetParams();
                    vcCalibrationClient.stopCalibration();
                    vcCalibrationClient.removeCalibrationCallback
                        ( new PluginParams.calibrationCallback(onLeftCalibration)
                        , new PluginParams.calibrationCallback(onRightCalibration)
                        );
                })
                .AddTo(gameObject);
        }

        private void initScenarioReadyViewOnRx()
        {
            // Starting the scenario stops the client and hides the calibration UI, but keeps the
            // calibration callbacks registered.
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.ScenarioReady))
                .Where(_ => EyeDataStore.Instance.isOneEye())
                .Subscribe(_ =>
                {
                    mainThreadNotify("SET_ACTIVE_START_TEXT_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOGO_IMAGE_CALIBRATION", false);
                    mainThreadNotify("SET_ACTIVE_LOADING_CIRCLE_CALIBRATION", false);
                    resetParams();
                    vcCalibrationClient.stopCalibration();
                    mainThreadNotify("SET_CALIBRATION_BTN", false);
                    mainThreadNotify("SET_CANVAS_CALIBRATION", false);
                })
                .AddTo(gameObject);
        }
    }
}
