/*
 * Shows or hides the entry point's OK image and progress circle on notifications from the
 * EntrypointViewModel, which Awake finds and passes to addListener. Both GameObjects are optional,
 * and a key for an unassigned one is ignored.
 */
using UnityEngine;
using ExperimentSceneScripts.ViewModel;

namespace ExperimentSceneScripts.View
{
    public class EntrypointView : PublicScripts.View
    {
        private EntrypointViewModel entrypointViewModel;
        public GameObject OKImage;
        public GameObject progressCircle;


        private void Awake()
        {
            initViewModel();
        }

        private void Start()
        {
            
        }

        /// <summary>
        /// Both keys unbox data1 as bool, so a missing or non-bool value throws before the null
        /// checks are reached.
        /// </summary>
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "SET_ACTIVE_OK_IMAGE_ENTRYPOINT":
                    setActiveOKImage((bool)data1);
                    break;
                case "SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT":
                    setActiveProgressCircle((bool)data1);
                    break;
            }
        }

        private void setActiveOKImage(bool flag)
        {
            if (OKImage != null)
            {
                OKImage.SetActive(flag);
            }
        }

        private void setActiveProgressCircle(bool flag)
        {
            if (progressCircle != null)
            {
                progressCircle.SetActive(flag);
            }
        }

        public override void initViewModel()
        {
            entrypointViewModel = findGameObject<EntrypointViewModel>();
            addListener(entrypointViewModel);
        }
    }
}
