/*
 * Routes the admin screen's button presses to the playback, drawing, calibration and evaluation
 * components, and keeps the ViewStatusStore status in step with whichever view is open. Awake
 * looks up each collaborator once, so every click handler depends on those scene objects being
 * found. Calibration and evaluation toggles only act from ScenarioReady or from their own status,
 * so one of the two views cannot be opened while the other is open. The colour picker is shown or
 * hidden by moving it, and each FPS label is shown when it is given text and hidden on request.
 */
using PublicScripts;
using ExperimentSceneScripts.ViewModel;
using UnityEngine;
using PublicScripts.Utils;
using UnityEngine.UI;
using ExperimentSceneScripts;

namespace ExperimentSceneScripts
{
    public class AdminBtnManager : MonoBehaviourWrapper
    {
        public Transform flexibleColorPicker;

        public Text leftFpsText;
        public Text rightFpsText;

        /// <summary>
        /// Resting position of the colour picker; onClickGazeColorPicker compares the picker's x
        /// against this value to decide whether the picker is currently shown.
        /// </summary>
        private readonly Vector3 COLOR_POCKER_POSITION = new Vector3(-0f, -0f);

        WinGazeReceiver winGazeReceiver;

        DataPlayViewModel dataPlayViewModel;

        DrawManager drawManager;

        CalibrationManager calibrationManager;

        EvaluationManager evaluationManager;

        void Awake()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            drawManager = findGameObject<DrawManager>();
            evaluationManager = findGameObject<EvaluationManager>();
            calibrationManager = findGameObject<CalibrationManager>();
        }

        void Start()
        {
        }

        void Update()
        {
            checkEyeType();
        }

        /// <summary>
        /// Runs every frame but only acts while EyeDataStore's change flag is set, and this method
        /// reads the flag without clearing it; if the store reports neither one nor two eyes, the
        /// previous receiver is kept.
        /// </summary>
        private void checkEyeType()
        {
            if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.eyeTypeChangeFlag)
            {
                if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isOneEye())
                {
                    winGazeReceiver = findGameObject<WinGazeReceiverOneEye>();
                }
                else if (Singleton<PublicScripts.Store.EyeDataStore>.Instance.isTwoEyes())
                {
                    winGazeReceiver = findGameObject<WinGazeReceiverTwoEyes>();
                }
            }
        }

        /// <summary>
        /// Toggles playback based on the store's status: playing pauses, paused resumes from the
        /// current time, and any other status ignores the click.
        /// </summary>
        public void onClickPlayAndPauseBtn()
        {
            if (Singleton<PublicScripts.Store.ViewStatusStore>.Instance.isPlay())
            {
                dataPlayViewModel.experimentPause(null);
            }
            else if (Singleton<PublicScripts.Store.ViewStatusStore>.Instance.isPause())
            {
                dataPlayViewModel.experimentPlayFromTime();
            }
        }

        public void onClickGazeStreamingBtn()
        {

        }

        public void onClickDrawPointBtn()
        {
            drawManager.setDrawing();
        }

        public void onClickAdminDrawBtn()
        {
            drawManager.setAdminDrawing();
        }

        /// <summary>
        /// Opening sets the status to Calibration before showing the view, and closing sets
        /// ScenarioReady before hiding it; in any other status, for example Evaluation, the click
        /// does nothing.
        /// </summary>
        public void onClickCalibrateBtn()
        {
            if (Singleton<PublicScripts.Store.ViewStatusStore>.Instance.getStatus() == ViewStatus.ScenarioReady
                || Singleton<PublicScripts.Store.ViewStatusStore>.Instance.getStatus() == ViewStatus.Calibration)
            {
                if (calibrationManager.isCalibrationView)
                {
                    Singleton<PublicScripts.Store.ViewStatusStore>.Instance.setStatus(ViewStatus.ScenarioReady);
                    calibrationManager.turnOffCalibrationView();
                }
                else
                {
                    Singleton<PublicScripts.Store.ViewStatusStore>.Instance.setStatus(ViewStatus.Calibration);
                    calibrationManager.turnOnCalibrationViewAdmin();
                }
            }
        }

        public void onClickEvaluateBtn()
        {
            if (Singleton<PublicScripts.Store.ViewStatusStore>.Instance.getStatus() == ViewStatus.ScenarioReady
                || Singleton<PublicScripts.Store.ViewStatusStore>.Instance.getStatus() == ViewStatus.Evaluation)
            {
                if (evaluationManager.isEvaluationView)
                {
                    Singleton<PublicScripts.Store.ViewStatusStore>.Instance.setStatus(ViewStatus.ScenarioReady);
                    evaluationManager.turnOffEvaluationView();
                    drawManager.setEvaluationView(false);
                }
                else
                {
                    Singleton<PublicScripts.Store.ViewStatusStore>.Instance.setStatus(ViewStatus.Evaluation);
                    evaluationManager.turnOnEvaluationViewAdmin();

                    // The drawing overlay enters evaluation mode only if drawing is already on,
                    // but closing the view always switches that mode off.
                    if (drawManager.getDrawingFlag())
                    {
                        drawManager.setEvaluationView(true);
                    }
                }
            }
        }

        public void onClickGazeColorPicker()
        {
            // This is an exact float comparison against the stored x: at x 0 the picker counts as
            // shown and is moved to x -1000, and from any other x it is put back at 0, so repeated
            // clicks alternate.
            float gazeColorPosX = flexibleColorPicker.localPosition.x;
            if (gazeColorPosX.Equals(COLOR_POCKER_POSITION.x))
            {
                flexibleColorPicker.transform.localPosition = new Vector3(-1000f, COLOR_POCKER_POSITION.y);
            }
            else
            {
                flexibleColorPicker.transform.localPosition = new Vector3(COLOR_POCKER_POSITION.x, COLOR_POCKER_POSITION.y);
            }
        }

        // for underHeadDriver text
        public void setLeftFpsText(string fps)
        {
            // Enabling the label here means callers never need to activate it separately before
            // writing text.
            leftFpsText.gameObject.SetActive(true);
            leftFpsText.text = fps;
        }

        public void setRightFpsText(string fps)
        {
            rightFpsText.gameObject.SetActive(true);
            rightFpsText.text = fps;
        }


        public void setLeftFpsTextDisable()
        {
            leftFpsText.gameObject.SetActive(false);
        }

        public void setRightFpsTextDisable()
        {
            rightFpsText.gameObject.SetActive(false);
        }
    }
}
