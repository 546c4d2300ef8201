/*
 * Turns the three scene buttons and two view statuses into scene loads through the SceneStore
 * singleton, and restyles the buttons whenever the current scene changes. Each click handler only
 * pushes into its own Subject. Filtered subscriptions on that Subject then pick an action from the
 * current scene, so a click in a scene that no filter matches does nothing. Leaving the
 * calibration scene by button first stops the calibration view model if one is found. All
 * subscriptions are tied to this GameObject through AddTo, so they end when it is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using PublicScripts.Store;
using PublicScripts.Model;
using CalibrationSceneScripts.ViewModel;

namespace PublicScripts
{
    public class RoomChangeVM : ViewModel
    {
        /// <summary>
        /// Plain Subjects with no replay: a click before Start has wired the subscriptions has no
        /// listener and is dropped.
        /// </summary>
        Subject<Unit> calibrationSceneOpenStream = new Subject<Unit>();
        Subject<Unit> evaluationSceneOpenStream = new Subject<Unit>();
        Subject<Unit> experimentSceneOpenStream = new Subject<Unit>();
        /// <summary>
        /// Loaded once in Start. The check icon marks the button of the current scene and the
        /// chevron marks the other two.
        /// </summary>
        private Sprite roundCheckIcon;
        private Sprite roundRightChevron;

        /// <summary>
        /// Used only as targets of the styling notifications sent when the scene changes.
        /// </summary>
        public Button openCalibrationSceneBtn;
        public Button openEvaluationSceneBtn;
        public Button openExperimentSceneBtn;

        private void Awake()
        {
            // Awake runs before any Start, so both stores are initialized before this component's
            // subscriptions, or any Start that reads them, touch them.
            Singleton<SceneStore>.Instance.init();
            Singleton<CalibrationStartTypeStore>.Instance.init();
        }

        void Start()
        {
            // Must come before the button-shape subscriptions, whose handlers read these sprites
            // if currentSceneStream emits as soon as they subscribe.
            initUseSprite();
            initObservableViewStatus();
            
            initObservableCalibrationSceneOpenBtnFlag();
            initObservableEvaluationSceneOpenBtnFlag();
            initObservableExperimentSceneOpenBtnFlag();
            initObservableSceneOpenBtnForButtonShape();
            initObservableEvaluationSceneFlag();
        }
        
        private void initObservableViewStatus()
        {
            // A view status of EvaluationReady loads the evaluation scene from any scene,
            // independent of the buttons; CalibrationFinished (a scenario's calibration) goes back
            // to the experiment.
            Singleton<ViewStatusStore>.Instance.status
                .Where(status=>status.Equals(ViewStatus.EvaluationReady))
                .ObserveOnMainThread()
                .Subscribe(_=>{
                    // ObserveOnMainThread above makes this LoadScene run on Unity's main thread,
                    // whichever thread pushed the status.
                    Singleton<SceneStore>.Instance.LoadScene(SceneList.EvaluationScene);
                }).AddTo(this.gameObject);
            Singleton<ViewStatusStore>.Instance.status
                .Where(status=>status.Equals(ViewStatus.CalibrationFinished))
                .ObserveOnMainThread()
                .Subscribe(_=>Singleton<SceneStore>.Instance.LoadScene(SceneList.ExperimentScene))
                .AddTo(this.gameObject);
        }

        /// <summary>
        /// Each handler only emits Unit.Default. What the click does is decided entirely by the
        /// filters wired in Start.
        /// </summary>
        public void onCalibrationSceneOpenBtnClick(){ calibrationSceneOpenStream.OnNext(Unit.Default); }

        public void onEvaluationSceneOpenBtnClick(){ evaluationSceneOpenStream.OnNext(Unit.Default); }

        public void onExperimentSceneOpenBtnClick(){ experimentSceneOpenStream.OnNext(Unit.Default); }

        private void initUseSprite()
        {
            roundCheckIcon = Resources.Load<Sprite>("Blue UI Pack/white_check");
            roundRightChevron = Resources.Load<Sprite>("Blue UI Pack/white_right_chevron");
        }
        
        private void initObservableCalibrationSceneOpenBtnFlag()
        {
            // Fires only when isNotCalibrationScene() is true. AdminBtn is recorded before
            // LoadScene so the store already holds the start type when the load begins.
            calibrationSceneOpenStream
                .Where(_=>Singleton<SceneStore>.Instance.isNotCalibrationScene())
                .Subscribe(_=>{
                    Singleton<CalibrationStartTypeStore>.Instance
                        .setCalibrationStartType(CalibrationStartType.AdminBtn);
                    Singleton<SceneStore>.Instance.LoadScene(SceneList.CalibrationScene);
                }).AddTo(this.gameObject);
        }

        // キャリブレーションシーンで該当ボタンを押下したとき、シーンを開く
        private void initObservableEvaluationSceneOpenBtnFlag()
        {
            evaluationSceneOpenStream
                .Where(_=>Singleton<SceneStore>.Instance.isCalibrationScene())
                .Subscribe(_=>{
                    // If no matching calibration view model is found, the load goes ahead without
                    // stopping anything.
                    CalibrationViewModel calibrationVM = getCalibrationVM();
                    if(calibrationVM != null){ calibrationVM.stopCalibration(); }
                    Singleton<SceneStore>.Instance.LoadScene(SceneList.EvaluationScene);
                }).AddTo(this.gameObject);

            // In the experiment scene there is no calibration to stop, so it loads directly. When
            // neither isCalibrationScene() nor isExperimentScene() holds, this button does
            // nothing.
            evaluationSceneOpenStream
                .Where(_=>Singleton<SceneStore>.Instance.isExperimentScene())
                .Subscribe(_=>{ Singleton<SceneStore>.Instance.LoadScene(SceneList.EvaluationScene); })
                .AddTo(this.gameObject);
        }

        private void initObservableExperimentSceneOpenBtnFlag()
        {
            experimentSceneOpenStream
                .Where(_=>Singleton<SceneStore>.Instance.isCalibrationScene())
                .Subscribe(_=>{
                    CalibrationViewModel calibrationVM = getCalibrationVM();
                    if(calibrationVM != null){ calibrationVM.stopCalibration(); }
                    Singleton<SceneStore>.Instance.LoadScene(SceneList.ExperimentScene);
                }).AddTo(this.gameObject);

            // Same pattern as the evaluation button: from the evaluation scene it loads directly,
            // and in any scene matching neither filter the click is ignored.
            experimentSceneOpenStream
                .Where(_=>Singleton<SceneStore>.Instance.isEvaluationScene())
                .Subscribe(_=>{ Singleton<SceneStore>.Instance.LoadScene(SceneList.ExperimentScene); })
                .AddTo(this.gameObject);
        }

        private void initObservableSceneOpenBtnForButtonShape()
        {
            // There is one subscription per scene. Each gives that scene's button the check icon
            // and blue colour and the other two the chevron and white. For example, entering
            // EvaluationScene sets evaluation to check and blue, and calibration and experiment to
            // chevron and white. Scenes other than these three leave the buttons unchanged.
            Singleton<SceneStore>.Instance.currentSceneStream
                .Where(currentScene=>currentScene.Equals(SceneList.CalibrationScene))
                .ObserveOnMainThread()
                .Subscribe(_=>{
                    // Each call passes a named notification, the target button and, for image
                    // changes, the sprite to mainThreadNotify.
                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openCalibrationSceneBtn, roundCheckIcon);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", openCalibrationSceneBtn);

                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openEvaluationSceneBtn, roundRightChevron);
                    mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", openEvaluationSceneBtn);

                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openExperimentSceneBtn, roundRightChevron);
                    mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", openExperimentSceneBtn);
                }).AddTo(this.gameObject);

            Singleton<SceneStore>.Instance.currentSceneStream
                .Where(currentScene=>currentScene.Equals(SceneList.EvaluationScene))
                .ObserveOnMainThread()
                .Subscribe(_=>{
                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openCalibrationSceneBtn, roundRightChevron);
                    mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", openCalibrationSceneBtn);

                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openEvaluationSceneBtn, roundCheckIcon);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", openEvaluationSceneBtn);

                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openExperimentSceneBtn, roundRightChevron);
                    mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", openExperimentSceneBtn);
                }).AddTo(this.gameObject);

            Singleton<SceneStore>.Instance.currentSceneStream
                .Where(currentScene=>currentScene.Equals(SceneList.ExperimentScene))
                .ObserveOnMainThread()
                .Subscribe(_=>{
                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openCalibrationSceneBtn, roundRightChevron);
                    mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", openCalibrationSceneBtn);

                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openEvaluationSceneBtn, roundRightChevron);
                    mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", openEvaluationSceneBtn);

                    mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", openExperimentSceneBtn, roundCheckIcon);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", openExperimentSceneBtn);
                }).AddTo(this.gameObject);
        }

        /// <summary>
        /// Searches for TwoEyesCalibrationViewModel when isTwoEyes() is true, otherwise for
        /// OneEyeCalibrationViewModel. It may return null, which both callers check.
        /// </summary>
        private CalibrationViewModel getCalibrationVM()
        {
            if(Singleton<EyeDataStore>.Instance.isTwoEyes()){ return findGameObject<TwoEyesCalibrationViewModel>(); }
            return findGameObject<OneEyeCalibrationViewModel>();
        }

        private void initObservableEvaluationSceneFlag()
        {
            // Whenever the current scene becomes anything but EvaluationScene, the calibration
            // result button flag is cleared if a CalibrationResultVM is found. Unlike the styling
            // subscriptions, this one has no ObserveOnMainThread.
            Singleton<SceneStore>.Instance.currentSceneStream
                .Where(currentScene=>!currentScene.Equals(SceneList.EvaluationScene))
                .Subscribe(_=>{
                    CalibrationResultVM calibrationResultVM = findGameObject<CalibrationResultVM>();
                    if(calibrationResultVM != null){ calibrationResultVM.setCalibrationResultBtnFlag(false); }
                }).AddTo(this.gameObject);
        }
    }
}
