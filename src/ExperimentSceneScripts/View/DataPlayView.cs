/*
 * Finds the DataPlayViewModel in Awake and passes it to addListener, so the registration happens
 * before any Start method in the loaded scene runs.
 */
using UnityEngine;
using ExperimentSceneScripts.ViewModel;
using UnityEngine.Video;
using RenderHeads.Media.AVProVideo;

namespace ExperimentSceneScripts.View
{
    public class DataPlayView : PublicScripts.View
    {
        private DataPlayViewModel dataPlayViewModel;

        private void Awake()
        {
            initViewModel();
        }

        private void Start()
        {
            
        }

        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "asd":
                    break;
            }
        }

        public override void initViewModel()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            addListener(dataPlayViewModel);
        }
    }
}
