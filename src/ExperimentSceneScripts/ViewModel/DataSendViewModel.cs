/*
 * Drives the screen shown after an experiment run. It shows a sending message and, when gaze data
 * exists, waits until EyeDataStore reports the CSV flushed before asking HttpManager to send;
 * otherwise it shows a wait message instead. setDelayView and transferError each arm a frame timer
 * that Update advances, and when one passes its limit the view returns to the entry point. That
 * return hides the data-send canvas, shows the entry canvas and asks CameraPrefab to stop
 * tracking. It then waits for the first signal on a Subject before either reloading a scenario or
 * reusing the current data, as chosen by scenarioChangeDuringPlayFlag.
 */
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using System.Collections; //IEnumerator
using UniRx;
using UnityEngine;
using UnityEngine.XR;

namespace ExperimentSceneScripts.ViewModel
{
    public class DataSendViewModel : PublicScripts.ViewModel
    {
        /// <summary>
        /// The three texts sent under SET_MSG_INFO_TEXT_DATA_SEND for the sending, waiting and
        /// failure states.
        /// </summary>
        private const string sending_result_data = "Sending result data";
        private const string delay_message = "Please wait";
        private const string transmission_error_message = "The results could not be sent to the server.";

        /// <summary>
        /// All three references are assigned in Awake through findGameObject, before Start and
        /// Update run.
        /// </summary>
        private HttpManager httpManager;

        private CameraPrefab cameraPrefab;

        private EntrypointViewModel entrypointViewModel;

        /// <summary>
        /// Set from outside and read when a timer fires, to choose between reloading a scenario and
        /// reusing the current data. It is then reset to false, so it applies to one return only.
        /// </summary>
        public bool scenarioChangeDuringPlayFlag = false;

        /// <summary>
        /// Armed by setDelayView. calcViewChangeTime adds frame time to viewChangeTime until the
        /// total exceeds cDelayTime.
        /// </summary>
        private bool viewChangeFlag = false;

        private float viewChangeTime = 0f;

        //If an error occurs during transfer, inspection waits for a while, so the waiting time is defined.
        private bool errorViewFlag = false;

        /// <summary>
        /// Accumulates frame time only while errorViewFlag is set, and is compared with cErrorTime.
        /// </summary>
        private float errorViewTime = 0f;

        /// <summary>
        /// Seconds the wait message stays up (2) and the error message stays up (8) before the view
        /// returns to the entry point.
        /// </summary>
        private const float cDelayTime = 2f;

        private const float cErrorTime = 8f;

        void Awake()
        {
            initGameObjects();
        }

        void Start()
        {
            // XRDevice.model is read once at start, and the matching device name and resolution
            // are stored in DataSendParamStore.
            injectDeviceResolution(XRDevice.model);
        }

        void Update()
        {
            // Both timers are checked every frame but do nothing unless their flag is set. Each
            // fires at most once per arming because it clears its own flag when it fires.
            calcViewChangeTime();
            calcErrorViewChangeTime();
        }

        public void sendExperimentDataToWeb()
        {
            SentryManager
               .AddClassName($"{gameObject.name}")
               .AddMethodName($"transferData")
               .AddMessage($"Start")
               .AddBreadcrumb();

            mainThreadNotify("SET_MSG_INFO_TEXT_DATA_SEND", sending_result_data); //特設の文章を詳細に設定

            //Check the data exists (usually exists)
            if (Singleton<EyeDataStore>.Instance.gazeDataExist)
            {
                SentryManager
                   .AddClassName($"{gameObject.name}")
                   .AddMethodName($"transferData")
                   .AddMessage($"gazeData Exist")
                   .AddBreadcrumb();

                //Wait until the gazeData is completely output to CSV
                StartCoroutine(waitFlushEnd());
            }
            else
            {
                SentryManager.sendMessage("[ResultTransferManager][transferData] gazeData not Exist");

                SentryManager
                  .AddClassName($"{gameObject.name}")
                  .AddMethodName($"transferData")
                  .AddMessage($"gazeData not Exist")
                  .AddBreadcrumb();

                // On this path nothing is sent to the server; the delay timer later returns the
                // view to the entry point.
                setDelayView();
            }
        }

        private IEnumerator waitFlushEnd()
        {
            // Polls once per frame. flushFlag is cleared by writeCsvHeader in the data-save view
            // models, so this loop continues until something sets it true again.
            while (!Singleton<EyeDataStore>.Instance.flushFlag)
            {
                yield return null;
            }

            if (Params.isBuildInUnityEditor)
                Debug.Log($"waitFlushEnd : flush flag true");

            httpManager.testDataSend();
        }

        public void setDelayView()
        {
            // Calling this again before the timer fires does not restart the 2 second count,
            // because viewChangeTime is zeroed only when the timer fires.
            viewChangeFlag = true;
            mainThreadNotify("SET_MSG_INFO_TEXT_DATA_SEND", delay_message); //遅延用の文章を設定
        }

        public void transferError()
        {
            // Same behaviour as the delay timer, but the failure text stays for 8 seconds before
            // the return to the entry point.
            errorViewFlag = true;
            mainThreadNotify("SET_MSG_INFO_TEXT_DATA_SEND", transmission_error_message); //エラー用の文言に変更
        }

        public void viewChangeToReadyView(bool isLoadNewScenario)
        {
            SentryManager
               .AddClassName($"{gameObject.name}")
               .AddMethodName("viewChangeToReadyView")
               .AddMessage("Start")
               .AddBreadcrumb();

            notify("SET_CANVAS_DATA_SEND", false); //DataSendUI
            notify("SET_CANVAS_ENTRYPOINT", true); //EntryPointUI

            // CameraPrefab receives this Subject, and waitCameraRemove continues after the first
            // value or completion on it.
            Subject<Unit> listener = new Subject<Unit>();

            MainThreadDispatcher.StartCoroutine(waitCameraRemove(listener, isLoadNewScenario));

            cameraPrefab.setIsTracked(false, listener);
        }

        IEnumerator waitCameraRemove(Subject<Unit> cameraRemoveListener, bool isLoadNewScenario)
        {
            // FirstOrDefault completes after the first value, or with a default value if the
            // Subject completes empty. Replay plus Connect subscribes right away and buffers that
            // result, so a value sent before StartAsCoroutine subscribes is not lost.
            IConnectableObservable<Unit> connectableListener = cameraRemoveListener.FirstOrDefault().Replay();
            connectableListener.Connect();
            // Suspends until the camera signal sequence has completed.
            yield return connectableListener.StartAsCoroutine();

            readyViewAfterCameraRemove(isLoadNewScenario);
        }

        private void readyViewAfterCameraRemove(bool isLoadNewScenario)
        {
            // True means a scenario is fetched again through startGetScenarioForce. Otherwise the
            // current data is reused through dataReady.
            if (isLoadNewScenario)
            {
                SentryManager
               .AddClassName($"readyViewAfterCameraRemove")
               .AddMethodName("viewChangeToReadyView")
               .AddMessage("need Load new scenario")
               .AddBreadcrumb();

                entrypointViewModel.startGetScenarioForce();

                return;
            }
            SentryManager
               .AddClassName($"readyViewAfterCameraRemove")
               .AddMethodName("viewChangeToReadyView")
               .AddMessage("need not Load new scenario")
               .AddBreadcrumb();

            entrypointViewModel.dataReady();
        }

        private void initGameObjects()
        {
            httpManager = this.findGameObject<HttpManager>();
            cameraPrefab = this.findGameObject<CameraPrefab>();
            entrypointViewModel = this.findGameObject<EntrypointViewModel>();
        }

        private void injectDeviceResolution(string deviceModel)
        {
            // The checks are case-sensitive prefixes tried in this order. Any other model leaves
            // DataSendParamStore unchanged.
            if (deviceModel.StartsWith($"Vive."))
            {
                Singleton<DataSendParamStore>.Instance.setCurrDeviceName($"{DeviceType.VIVE}");
                Singleton<DataSendParamStore>.Instance.setDeviceResolution($"{DeviceType.VIVE}");
                return;
            }

            if (deviceModel.StartsWith($"VIVE_Pro"))
            {
                Singleton<DataSendParamStore>.Instance.setCurrDeviceName($"{DeviceType.VIVE_PRO}");
                Singleton<DataSendParamStore>.Instance.setDeviceResolution($"{DeviceType.VIVE_PRO}");
            }
        }

        private void calcViewChangeTime()
        {
            if (viewChangeFlag)
            {
                viewChangeTime += Time.deltaTime;
                // Fires on the first frame where the total exceeds 2 seconds, for example after
                // about 121 frames at 60 fps.
                if (viewChangeTime > cDelayTime)
                {
                    viewChangeFlag = false;
                    viewChangeTime = 0f;
                    // The flag is read before it is reset, so a scenario change made during play
                    // applies to this return only.
                    viewChangeToReadyView(scenarioChangeDuringPlayFlag);
                    scenarioChangeDuringPlayFlag = false;
                }
            }
        }

        private void calcErrorViewChangeTime()
        {
            if (errorViewFlag)
            {
                errorViewTime += Time.deltaTime;
                if (errorViewTime > cErrorTime)
                {
                    errorViewFlag = false;
                    errorViewTime = 0f;
                    viewChangeToReadyView(scenarioChangeDuringPlayFlag);
                    scenarioChangeDuringPlayFlag = false;
                }
            }
        }
    }
}
