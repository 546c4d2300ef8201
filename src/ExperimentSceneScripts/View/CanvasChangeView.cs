/*
 * Switches the experiment scene's three top-level canvases on or off in response to notifications
 * from the view models it listens to. Awake registers it as a listener on EntrypointViewModel,
 * DataPlayViewModel, DataSendViewModel and TestObject; every notification reaches viewUpdate,
 * which maps its string to one canvas and applies data1 as the active flag.
 */
using PublicScripts;
using UnityEngine;

namespace ExperimentSceneScripts.View
{
    using ExperimentSceneScripts.ViewModel;

    public class CanvasChangeView : PublicScripts.View
    {
        //ViewModel的な
        private EntrypointViewModel entrypointViewModel;
        private DataPlayViewModel dataPlayViewModel;
        private DataSendViewModel dataSendViewModel;

        private TestObject _testObject;

        //GameObject
        public Transform EntrypointCanvas;
        public Transform DataPlayCanvas;
        public Transform DataSendCanvas;

        void Awake()
        {
            // Registration in Awake puts the listeners in place before any view model's Start can
            // send a notification.
            initViewModel();
        }

        void Start()
        {
        }

        //----descentMethod------
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            // data1 must be a boxed bool, or the cast throws InvalidCastException. Unknown strings
            // are ignored, and data2 and data3 are not used.
            switch (notiString)
            {
                case "SET_CANVAS_ENTRYPOINT":
                    setCanvasEntrypoint((bool)data1);
                    break;

                case "SET_CANVAS_DATA_PLAY":
                    setCanvasDataPlay((bool)data1);
                    break;

                case "SET_CANVAS_DATA_SEND":
                    setCanvasDataSend((bool)data1);
                    break;
            }
        }

        private void setCanvasEntrypoint(bool flag)
        {
            EntrypointCanvas.gameObject.SetActive(flag);
        }

        private void setCanvasDataPlay(bool flag)
        {
            DataPlayCanvas.gameObject.SetActive(flag);
        }

        private void setCanvasDataSend(bool flag)
        {
            DataSendCanvas.gameObject.SetActive(flag);
        }
        public override void initViewModel()
        {
            entrypointViewModel = findGameObject<EntrypointViewModel>();
            addListener(entrypointViewModel);

            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            addListener(dataPlayViewModel);

            dataSendViewModel = findGameObject<DataSendViewModel>();
            addListener(dataSendViewModel);

            _testObject = findGameObject<TestObject>();
            addListener(_testObject);
        }

        public void initCanvas()
        {

        }
    }
}
