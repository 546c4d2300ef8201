/*
 * Shows status text for the data-sending step: Awake finds the DataSendViewModel and passes it to
 * addListener, and each "SET_MSG_INFO_TEXT_DATA_SEND" notification replaces infoText's text with
 * the string in data1.
 */
using UnityEngine;
using UnityEngine.UI;
using ExperimentSceneScripts.ViewModel;

namespace ExperimentSceneScripts.View
{
    public class DataSendView : PublicScripts.View
    {
        private DataSendViewModel dataSendViewModel;
        public Text infoText;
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
                case "SET_MSG_INFO_TEXT_DATA_SEND":
                    setInfoText((string)data1);
                    break;
            }
        }
        /// <summary>
        /// infoText is not null-checked, so it must be assigned in the Inspector before this key
        /// arrives; a null msg is passed straight through.
        /// </summary>
        private void setInfoText(string msg)
        {
            infoText.text = msg;
        }

        public override void initViewModel()
        {
            dataSendViewModel = findGameObject<DataSendViewModel>();
            addListener(dataSendViewModel);
        }
    }
}
