/*
 * Drives the entry point screen's text fields from notifications sent by the EntrypointViewModel,
 * which Awake finds and passes to addListener. Each of the five Text fields has two keys, one
 * setting its string and one showing or hiding its GameObject, so setting a string does not make a
 * hidden field visible. Every field is optional: each setter returns early when its field is null,
 * so a key for an unassigned field does nothing. Unity's null comparison also treats a destroyed
 * Text as null.
 */
using UnityEngine;
using UnityEngine.UI;
using ExperimentSceneScripts.ViewModel;

namespace ExperimentSceneScripts.View
{
    public class EntrypointTextView : PublicScripts.View
    {
        public Text infoText;
        public Text readyNumberText;
        public Text keyText;
        public Text timeText;
        public Text errorText;

        private EntrypointViewModel entrypointViewModel;


        private void Awake()
        {
            initViewModel();
        }

        private void Start()
        {

        }

        /// <summary>
        /// data1 is cast without checks: a text key with a non-string value throws
        /// InvalidCastException, and an active key with a null data1 throws NullReferenceException
        /// on unboxing to bool; keys not listed are ignored.
        /// </summary>
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "SET_MSG_INFO_TEXT_ENTRYPOINT":
                    setMsgInfoText((string)data1);
                    break;
                case "SET_ACTIVE_INFO_TEXT_ENTRYPOINT":
                    setActiveInfoText((bool)data1);
                    break;
                case "SET_MSG_KEY_TEXT_ENTRYPOINT":
                    setMsgKeyText((string)data1);
                    break;
                case "SET_ACTIVE_KEY_TEXT_ENTRYPOINT":
                    setActiveKeyText((bool)data1);
                    break;
                case "SET_MSG_TIME_TEXT_ENTRYPOINT":
                    setMsgTimeText((string)data1);
                    break;
                case "SET_ACTIVE_TIME_TEXT_ENTRYPOINT":
                    setActiveTimeText((bool)data1);
                    break;
                case "SET_MSG_READY_NUMBER_TEXT_ENTRYPOINT":
                    setMsgReadyNumberText((string)data1);
                    break;
                case "SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT":
                    setActiveReadyNumberText((bool)data1);
                    break;
                case "SET_MSG_ERROR_TEXT_ENTRYPOINT":
                    setMsgErrorText((string)data1);
                    break;
                case "SET_ACTIVE_ERROR_TEXT_ENTRYPOINT":
                    setActiveErrorText((bool)data1);
                    break;
            }
        }
        /// <summary>
        /// A null msg reaches Text.text unchanged.
        /// </summary>
        private void setMsgInfoText(string msg)
        {
            if (infoText == null)
            {
                return;
            }

            infoText.text = msg;
        }

        private void setMsgReadyNumberText(string msg)
        {
            if (readyNumberText == null)
            {
                return;
            }

            readyNumberText.text = msg;
        }

        private void setMsgKeyText(string msg)
        {
            if (keyText == null)
            {
                return;
            }

            keyText.text = msg;
        }

        private void setMsgTimeText(string msg)
        {
            if (timeText == null)
            {
                return;
            }

            timeText.text = msg;
        }

        /// <summary>
        /// Hiding deactivates the Text's whole GameObject, children included, not just the Text
        /// component; its string is kept and shows again once reactivated.
        /// </summary>
        private void setActiveInfoText(bool flag)
        {
            if (infoText == null)
            {
                return;
            }

            infoText.gameObject.SetActive(flag);
        }

        private void setActiveKeyText(bool flag)
        {
            if (keyText == null)
            {
                return;
            }

            keyText.gameObject.SetActive(flag);
        }

        private void setActiveTimeText(bool flag)
        {
            if (timeText == null)
            {
                return;
            }
            timeText.gameObject.SetActive(flag);
        }

        private void setActiveReadyNumberText(bool flag)
        {
            if (readyNumberText == null)
            {
                return;
            }

            readyNumberText.gameObject.SetActive(flag);
        }

        private void setMsgErrorText(string msg)
        {
            if (errorText == null)
            {
                return;
            }

            errorText.text = msg;
        }

        private void setActiveErrorText(bool flag)
        {
            if (errorText == null)
            {
                return;
            }
            errorText.gameObject.SetActive(flag);
        }

        public override void initViewModel()
        {
            entrypointViewModel = findGameObject<EntrypointViewModel>();
            addListener(entrypointViewModel);
        }
    }
}
