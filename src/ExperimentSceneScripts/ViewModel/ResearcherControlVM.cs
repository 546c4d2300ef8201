/*
 * Turns researcher panel button presses into actions that depend on the shared ViewStatusStore
 * status. Play and pause go to DataPlayViewModel and drawing goes to DrawPointViewModel; both are
 * looked up once in Awake. The calibration and evaluation buttons toggle between ScenarioReady and
 * their own statuses, and calibration also loads its scene. FPS text and colour picker requests go
 * out as notifications that this view model's registered views handle on the main thread.
 */
using PublicScripts;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.UI;

namespace ExperimentSceneScripts.ViewModel
{
    public class ResearcherControlVM : PublicScripts.ViewModel
    {
        
        /// <summary>
        /// Set once in Awake through initGameObject; if no component is found it stays null, and
        /// that is only logged.
        /// </summary>
        DataPlayViewModel dataPlayViewModel;
        DrawPointViewModel drawPointViewModel;


        void Awake()
        {
            initGameObject();
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        
        }

        public void onClickPlayAndPauseBtn()
        {
            // When the status is neither play nor pause, the click does nothing.
            if (Singleton<ViewStatusStore>.Instance.isPlay())
            {
                dataPlayViewModel.experimentPause(null);
            }
            else if(Singleton<ViewStatusStore>.Instance.isPause())
            {
                
                dataPlayViewModel.experimentPlayFromTime();
            }
        }

        public void onClickDrawPointBtn()
        {
            // Drawing toggles only while the status is PlayScenario; in any other status the click
            // is ignored.
            if (Singleton<ViewStatusStore>.Instance.isPlayScenario()) drawPointViewModel.setDrawing();
        }
        
        /// <summary>
        /// Calibration toggles: from ScenarioReady it opens the calibration scene as the admin's
        /// calibration (CalibrationCanvasViewOnReady), and from calibration it returns to
        /// ScenarioReady.
        /// </summary>
        public void onClickCalibrateBtn()
        {
            if (Singleton<ViewStatusStore>.Instance.isScenarioReady() || Singleton<ViewStatusStore>.Instance.isCalibration())
            {
                if (Singleton<ViewStatusStore>.Instance.isCalibration())
                {
                    Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.ScenarioReady);
                }
                else
                {
                    // The start type is stored first, so it is already in the store when the
                    // status changes and the calibration scene loads.
                    Singleton<CalibrationStartTypeStore>.Instance.setCalibrationStartType(CalibrationStartType.AdminBtn);
                    Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.CalibrationCanvasViewOnReady);
                    Singleton<SceneStore>.Instance.LoadScene(PublicScripts.Model.SceneList.CalibrationScene);
                }
            }
        }
        
        
        public void onClickEvaluateBtn()
        {
            // Acts only from ScenarioReady or Evaluation. From Evaluation it returns to
            // ScenarioReady; from ScenarioReady it sets EvaluationReady, not Evaluation.
            if (Singleton<ViewStatusStore>.Instance.getStatus() == ViewStatus.ScenarioReady || Singleton<ViewStatusStore>.Instance.getStatus() == ViewStatus.Evaluation)
            {
                if (Singleton<ViewStatusStore>.Instance.isEvaluation()) {
                    Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.ScenarioReady);
                }
                else
                {
                    Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.EvaluationReady);
                }
            }
        }

        /// <summary>
        /// The cast to Delegate selects the Delegate overload of mainThreadNotify rather than the
        /// one taking objects, so no data value is sent.
        /// </summary>
        public void onClickColorPickerBtn() => mainThreadNotify(NotiString.SET_COLOR_PICKER_BTN, (System.Delegate)null);

        /// <summary>
        /// The text is made visible before its message is set; both notifications are queued in
        /// that order.
        /// </summary>
        public void setLeftFpsText(string fps)
        {
            mainThreadNotify(NotiString.SET_ACTIVE_LEFT_FPS_TEXT, true);
            mainThreadNotify(NotiString.SET_MSG_LEFT_FPS_TEXT, fps);
        }
        
        public void setRightFpsText(string fps)
        {
            mainThreadNotify(NotiString.SET_ACTIVE_RIGHT_FPS_TEXT, true);
            mainThreadNotify(NotiString.SET_MSG_RIGHT_FPS_TEXT, fps);
        }
        /// <summary>
        /// Only hides the text; the last FPS message is left as it was.
        /// </summary>
        public void setLeftFpsTextDisable()
        {
            mainThreadNotify(NotiString.SET_ACTIVE_LEFT_FPS_TEXT, false);
        }
        
        public void setRightFpsTextDisable()
        {
            mainThreadNotify(NotiString.SET_ACTIVE_RIGHT_FPS_TEXT, false);
        }
        
        
        /// <summary>
        /// findGameObject first tries a GameObject named after the type's full name and then falls
        /// back to any active object of that type.
        /// </summary>
        private void initGameObject()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            if (dataPlayViewModel == null)
            {
                Debug.Log("dpvm null");
            }
            drawPointViewModel = findGameObject<DrawPointViewModel>();
            if (drawPointViewModel == null)
            {
                Debug.Log("drawpvm null");
            }
        }
    }
}
