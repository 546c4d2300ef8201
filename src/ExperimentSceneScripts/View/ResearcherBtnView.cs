/*
 * Handles notifications about button images, layout, visibility and labels from the view models
 * this view subscribes to in Awake. viewUpdate dispatches on the notification string and casts the
 * untyped payloads to the control, list, sprite, flag or text each handler needs.
 */
using System.Collections.Generic;
using PublicScripts;
using UnityEngine;
using UnityEngine.UI;

namespace ExperimentSceneScripts.View
{
    public class ResearcherBtnView : PublicScripts.View
    {
        private QuickStartVM quickStartVM;
        private AppStatusVM appStatusVM;
        private ColorPickerVM colorPickerVM;
        private RoomChangeVM roomChangeVM;
        private CalibrationResultVM calibrationResultVM;

        void Awake()
        {
            // Subscribing in Awake puts listeners in place before the Start methods of objects
            // loaded with this one.
            initViewModel();
        }

        void Start()
        {
        }

        /// <summary>
        /// Unmatched strings are ignored; bool flags arrive boxed in data2, and a null there throws
        /// when unboxed.
        /// </summary>
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS":
                    setBtnImage((Button) data1, (Sprite) data2);
                    break;
                case "SET_EXTERNAL_BUTTON_POSITION":
                    setPositionExternalBtn((List<Button>) data1);
                    break;
                case "SET_ACTIVE_EXTERNAL_BUTTON_LIST":
                    setActiveExternalBtnList((List<Button>) data1, (bool) data2);
                    break;
                case "SET_ACTIVE_EXTERNAL_BUTTON":
                    setActiveExternalBtn((Button) data1, (bool) data2);
                    break;
                case "SET_ACTIVE_EXTERNAL_GAMEOBJECT":
                    setActiveExternalObject((GameObject) data1, (bool) data2);
                    break;
                case "SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS":
                    setTextAtBtnChild((Button) data1, (string) data2);
                    break;
            }
        }
        
        void setBtnImage(Button btn, Sprite sprite)
        {
            btn.image.sprite = sprite;
        }
        
        /// <summary>
        /// Activates each button and stacks them upward from y = -160 in steps of 40, so three
        /// buttons land at -160, -120 and -80, each relative to its own anchor.
        /// </summary>
        void setPositionExternalBtn(List<Button> list)
        {
            var y = -160;
            foreach (var btn in list)
            {
                btn.gameObject.SetActive(true);
                // The Vector3 converts to anchoredPosition's Vector2, so x is always 0 and z is
                // dropped.
                btn.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, y);
                y = y + 40;
            }
        }
        
        /// <summary>
        /// Every button in the list gets the same flag; their positions are not touched.
        /// </summary>
        void setActiveExternalBtnList(List<Button> list, bool flag)
        {
            foreach (var btn in list)
            {
                 btn.gameObject.SetActive(flag);
            }
        }

        
        void setActiveExternalBtn(Button btn, bool flag)
        {
            btn.gameObject.SetActive(flag);
        }

        void setActiveExternalObject(GameObject go, bool flag)
        {
            go.SetActive(flag);
        }

        
        void setTextAtBtnChild(Button btn, string text)
        {
            // Only the first Text found in the children receives the label, on a hidden button too.
            btn.GetComponentInChildren<Text>(true).text = text;
        }

        /// <summary>
        /// Each view model found is kept in a field and registered as a listener, so a notification
        /// from any of the five reaches viewUpdate.
        /// </summary>
        public override void initViewModel()
        {
            quickStartVM = findGameObject<QuickStartVM>();
            addListener(quickStartVM);
            
            appStatusVM = findGameObject<AppStatusVM>();
            addListener(appStatusVM);
            
            colorPickerVM = findGameObject<ColorPickerVM>();
            addListener(colorPickerVM);
            
            roomChangeVM = findGameObject < RoomChangeVM>();
            addListener(roomChangeVM);

            // CalibrationResultVM is registered too, as in the color view, so
            // calibration-result notifications can reach this view too.
            calibrationResultVM = findGameObject<CalibrationResultVM>();
            addListener(calibrationResultVM);
        }
    }
}
