/*
 * Switches the experiment scene into and out of the calibration view. It keeps the calibration
 * canvas, the view flags, the evaluation state and the View's button states in step. Each frame it
 * picks the one-eye or two-eyes calibration client from EyeDataStore, and the turn-on and turn-off
 * methods call into that client. Turning calibration on first switches evaluation off through
 * EvaluationManager, and EvaluationManager calls calibrationOffSetting when evaluation starts, so
 * the two views exclude each other.
 */
using PublicScripts;
using PublicScripts.Utils;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExperimentSceneScripts.ViewModel
{
    /// <summary>
    /// Calibrationに関する機能群を実装した
    /// Viewのコンポーネントにメッセージを送信する
    /// データ取得に際し、Storeにアクセスする可能性あり
    /// </summary>
    public class CalibrationManager : PublicScripts.ViewModel
    {
        /// <summary>
        /// Stays null until a frame in which EyeDataStore.eyeTypeChangeFlag is set, so every
        /// turn-on and turn-off method needs such a frame to have run first.
        /// </summary>
        CalibrationClient calibrationClient;
        ExperimentManager experimentManager;
        EvaluationManager evaluationManager;
        LoadingCircleManager loadingCircleManager;

        GameObject CalibrationCanvas;

        public bool isCalibrationView { get; set; }
        public bool calibrationStartFlag { get; set; }

        private void Awake()
        {
            CalibrationCanvas = findGameObject("CalibrationCanvas");
            experimentManager = findGameObject<ExperimentManager>();
            evaluationManager = findGameObject<EvaluationManager>();
            loadingCircleManager = findGameObject<LoadingCircleManager>();
        }

        private void Start()
        {
        }

        private void Update()
        {
            checkEyeType();
        }

        private void checkEyeType()
        {
            // The client is reassigned only while the store's change flag is set; if the eye type
            // is neither one nor two eyes, the previous client is kept.
            if (EyeDataStore.Instance.eyeTypeChangeFlag)
            {
                if (EyeDataStore.Instance.isOneEye())
                {
                    calibrationClient = findGameObject<OneEyeCalibrationClient>();
                }
                else if (EyeDataStore.Instance.isTwoEyes())
                {
                    calibrationClient = findGameObject<TwoEyesCalibrationClient>();
                }
            }
        }

        ///<summary>
        ///LocalScenarioManagerから呼び出される（アドミン画面からCalibKey押下）
        ///</summary>
        public void turnOnCalibrationViewAdmin()
        {
            turnOnCalibrationView();
            // Runs after turnOnCalibrationView, so the client has already been restarted when it
            // is told that the entry came from the admin screen.
            calibrationClient.enterCalibrationFromAdmin();
        }

        ///<summary>
        ///以下はApp/[EyesType]/CalibrationClient/CalibrationClient.csから呼び出される
        ///</summary>
        public void turnOnCalibrationView()
        {
            // evaluationOffSetting deactivates EvaluationManager's own lookup of
            // "CalibrationCanvas". Activating the canvas after that call keeps it visible when
            // both lookups find the same object.
            evaluationManager.evaluationOffSetting();
            calibrationStartFlag = true;
            isCalibrationView = true;
            calibrationClient.restartCalibration();
            CalibrationCanvas.SetActive(true);

            mainThreadNotify("SET_EVALUTATION_BTN", false);
            mainThreadNotify("SET_CALIBRATION_BTN", isCalibrationView);
        }

        public void turnOffCalibrationView()
        {
            calibrationOffSetting();
            calibrationClient.stopCalibration();
            CalibrationCanvas.SetActive(false);

            mainThreadNotify("SET_CALIBRATION_BTN", false);
        }

        /// <summary>
        /// Also called by EvaluationManager when evaluation starts. It clears isCalibrationView but
        /// leaves calibrationStartFlag and the canvas as they are.
        /// </summary>
        public void calibrationOffSetting()
        {
            calibrationClient.setMsgTextActive(false);
            calibrationClient.setLogoImageActive(false);

            isCalibrationView = false;
            calibrationClient.setInitCalibration(false);
            calibrationClient.setDoingCalibration(false);

            // The guard skips the loading circle when it was never created.
            if (loadingCircleManager.isNotNull())
            {
                loadingCircleManager.SetActive(false);
            }
        }
    }
}
