/*
 * Shows the result-transfer messages and returns the scene to the entry view after results are
 * sent. viewChangeToReadyView swaps canvases, waits for CameraPrefab to signal through a Subject
 * that tracking has been removed, and only then either asks EntrypointViewModel to fetch a new
 * scenario or marks the current one ready. setFinishView, setDelayView and transferError only
 * replace the status text.
 */
using System.Collections;
using ExperimentSceneScripts.ViewModel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ExperimentSceneScripts
{
    using ExperimentSceneScripts.Utils;
    using ExperimentSceneScripts.ViewModel;

    public class ResultTransferViewManager : PublicScripts.MonoBehaviourWrapper
    {
        private EntrypointViewModel entrypointViewModel;
        private CameraPrefab cameraPrefab;
        public GameObject AuthenticationCanves;
        public GameObject ResultTransferCanves;
        public GameObject progressCircle;
        public GameObject infoText;

        private Utils.Utils utils;
        bool viewChangeFlag;
        private const string sending_result_data = "Sending result data";
        private const string delay_message = "Please wait";
        private const string transmission_error_message = "The results could not be sent to the server.";

        private void Awake()
        {
            cameraPrefab = findGameObject<CameraPrefab>();
            entrypointViewModel = findGameObject<EntrypointViewModel>();
            utils = findGameObject<Utils.Utils>();
        }

        public void setFinishView()
        {
            infoText.GetComponent<Text>().text = sending_result_data;
        }

        public void setDelayView()
        {
            infoText.GetComponent<Text>().text = delay_message;
        }

        /// <summary>
        ///  readyView=entrypointView
        ///  not for isLoadNewScenario==false cameraRemove(for use local Scenario)
        /// </summary>
        public void viewChangeToReadyView(bool isLoadNewScenario)
        {
            SentryManager.AddClassName(name).AddMethodName("viewChangeToReadyView").AddMessage("Start").AddBreadcrumb();
            ResultTransferCanves.SetActive(false);
            AuthenticationCanves.SetActive(true);

            // The waiting coroutine is started before setIsTracked is called, so the removal
            // signal cannot be missed.
            Subject<Unit> cameraRemoveListener = new Subject<Unit>();
            // Runs on UniRx's MainThreadDispatcher, so the wait is not bound to this component's
            // own coroutines.
            MainThreadDispatcher.StartCoroutine(waitCameraRemove(cameraRemoveListener, isLoadNewScenario));

            cameraPrefab.setIsTracked(false, cameraRemoveListener);
        }

        /// <summary>
        /// cameraRemoveWait(until camera Remove,isLoadNewScenario->false)
        /// </summary>
        private IEnumerator waitCameraRemove(Subject<Unit> cameraRemoveListener, bool isLoadNewScenario)
        {
            // FirstOrDefault completes after the first signal, or on completion with none; Replay
            // plus Connect subscribes at once and keeps that value for StartAsCoroutine even if it
            // arrives early.
            var cameraRemovedWatcher = cameraRemoveListener
                .FirstOrDefault()
                .Replay();
            cameraRemovedWatcher.Connect();

            yield return cameraRemovedWatcher.StartAsCoroutine();
            readyViewAfterCameraRemove(isLoadNewScenario);
        }

        /// <summary>
        /// after cameraRemove ReadyViewState
        /// </summary>
        private void readyViewAfterCameraRemove(bool isLoadNewScenario)
        {
            // true fetches a new scenario; false reuses the loaded one and goes straight to the
            // ready state.
            if (isLoadNewScenario)
            {
                SentryManager.AddClassName("readyViewAfterCameraRemove").AddMethodName("viewChangeToReadyView").AddMessage("need Load new scenario").AddBreadcrumb();
                //Wait connection load scenario
                entrypointViewModel.startGetScenario();
            }
            else
            {
                SentryManager.AddClassName("readyViewAfterCameraRemove").AddMethodName("viewChangeToReadyView").AddMessage("need not Load new scenario").AddBreadcrumb();
                entrypointViewModel.dataReady();
            }
        }

        /// <summary>
        /// before StartCamera sendExperimentDataToWeb fail
        /// </summary>
        public void transferError()
        {
            infoText.GetComponent<Text>().text = transmission_error_message;
        }

    }
}
