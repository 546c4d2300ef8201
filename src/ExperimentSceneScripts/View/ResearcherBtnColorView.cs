/*
 * Recolours buttons, button labels and input field backgrounds when registered view models send
 * notification strings. Awake subscribes this view to five view models. Each notification then
 * goes through viewUpdate to one setter: data1 carries the target control and data2 a colour where
 * one is needed. Each button setter copies the button's ColorBlock, edits the copy and assigns it
 * back.
 */
using PublicScripts;
using UnityEngine;
using UnityEngine.UI;

namespace ExperimentSceneScripts.View
{
    public class ResearcherBtnColorView : PublicScripts.View
    {
        private QuickStartVM quickStartVM;
        private AppStatusVM appStatusVM;
        private ColorPickerVM colorPickerVM;
        private RoomChangeVM roomChangeVM;

        /// <summary>
        /// Subscribing in Awake puts the listeners in place before the Start methods of objects
        /// loaded with this one run.
        /// </summary>
        void Awake()
        {
            initViewModel();
        }

        void Start()
        {
        }

        /// <summary>
        /// Unknown strings are ignored, and payloads are cast without checks. data2 must hold
        /// exactly a boxed Color or Color32, as the case expects; unboxing a Color32 as Color
        /// throws InvalidCastException.
        /// </summary>
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3  = null)
        {
            switch (notiString)
            {
                case "SET_BUTTON_COLOR_GREEN_ON_RESEARCHER_SETTINGS":
                    setBtnColorGreen((Button) data1);
                    break;
                case "SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS":
                    setBtnColorRed((Button) data1);
                    break;
                case "SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS":
                    setBtnColorWhite((Button) data1);
                    break;
                case "SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS":
                    setBtnColorBlue((Button) data1);
                    break;
                case "SET_BUTTON_COLOR_AUTO_ON_RESEARCHER_SETTINGS":
                    setBtnColorAuto((Button) data1, (Color) data2);
                    break;
                case "SET_BUTTON_TEXT_COLOR_BLACK_ON_RESEARCHER_SETTINGS":
                    setBtnTextColorBlack((Button) data1);
                    break;
                case "SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS":
                    setBtnTextColorWhite((Button) data1);
                    break;
                case "SET_TEXT_FIELD_UNDER_LINE_COLOR_ON_RESEARCHER_SETTINGS":
                    setTextFieldUnderLineColor((InputField) data1, (Color) data2);
                    break;
                case "SET_TEXT_FIELD_UNDER_LINE_COLOR32_ON_RESEARCHER_SETTINGS":
                    setTextFieldUnderLineColor32((InputField) data1, (Color32) data2);
                    break;
            }
        }
        
        void setBtnColorGreen(Button btn)
        {
            // ColorBlock is a struct, so edits to this copy take effect only when it is assigned
            // back to btn.colors.
            var colors = btn.colors;
            colors.normalColor = new Color32(22, 212, 118, 255);
            colors.highlightedColor = new Color32(103, 208, 99, 255);
            colors.pressedColor = new Color32(81, 180, 77, 255);
            colors.disabledColor = new Color32(81, 180, 77, 255);
            btn.colors = colors;
        }
        
        void setBtnColorRed(Button btn)
        {
            var colors = btn.colors;
            colors.normalColor = new Color32(214, 50, 50, 255);
            colors.highlightedColor = new Color32(186, 40, 40, 255);
            colors.pressedColor = new Color32(168, 34, 34, 255);
            // Disabled keeps the normal red, while the green, white and blue setters reuse the
            // pressed shade.
            colors.disabledColor = new Color32(214, 50, 50, 255);
            btn.colors = colors;
        }
        
        void setBtnColorWhite(Button btn)
        {
            var colors = btn.colors;
            colors.normalColor = new Color32(252, 252, 252, 255);
            colors.highlightedColor = new Color32(232, 232, 232, 255);
            colors.pressedColor = new Color32(214, 214, 214, 255);
            colors.disabledColor = new Color32(214, 214, 214, 255);
            btn.colors = colors;
        }
        
        void setBtnColorBlue(Button btn)
        {
            var colors = btn.colors;
            colors.normalColor = new Color32(66,173,217, 255);
            colors.highlightedColor = new Color32(56,163,187, 255);
            colors.pressedColor = new Color32(46,153,187, 255);
            colors.disabledColor = new Color32(46,153,187, 255);
            btn.colors = colors;
        }
        
        void setBtnColorAuto(Button btn, Color c)
        {
            var colors = btn.colors;
            // Only alpha tells the states apart: normal 0.9, highlighted 0.8, pressed 1.0. The
            // incoming alpha is discarded, and disabledColor is left as it was.
            colors.normalColor = new Color(c.r, c.g, c.b, 0.9f);
            colors.highlightedColor = new Color(c.r, c.g, c.b, 0.8f);
            colors.pressedColor = new Color(c.r, c.g, c.b, 1.0f);
            btn.colors = colors;
        }
        
        void setBtnTextColorBlack(Button btn)
        {
            // Inactive children are searched too; a button with no Text child throws
            // NullReferenceException.
            btn.GetComponentInChildren<Text>(true).color = Color.black;
        }
        
        void setBtnTextColorWhite(Button btn)
        {
            btn.GetComponentInChildren<Text>(true).color = Color.white;
        }

        void setTextFieldUnderLineColor(InputField field, Color c)
        {
            // Tints the field's Image graphic; the colour of the typed text is unchanged.
            field.image.color = c;
        }
        
        void setTextFieldUnderLineColor32(InputField field, Color32 c)
        {
            // Color32 converts to Color implicitly on assignment, so this matches the Color
            // overload apart from how the payload is unboxed.
            field.image.color = c;
        }
        

        /// <summary>
        /// Each view model found is kept in a field and registered, so a notification from any of
        /// them reaches viewUpdate.
        /// </summary>
        public override void initViewModel()
        {
            quickStartVM = findGameObject<QuickStartVM>();
            addListener(quickStartVM);
            
            appStatusVM = findGameObject<AppStatusVM>();
            addListener(appStatusVM);
            
            colorPickerVM = findGameObject<ColorPickerVM>();
            addListener(colorPickerVM);
            
            // This view registers with five view models but holds their references without using
            // them elsewhere; the calibration-result toggle's colours come from the fifth.
            roomChangeVM = findGameObject < RoomChangeVM>();
            addListener(roomChangeVM);
            addListener(findGameObject<CalibrationResultVM>());
        }
    }
}
