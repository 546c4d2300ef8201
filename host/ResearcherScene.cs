// ResearcherScene's panel: the researcher's view models and views, the canvas with its buttons,
// option lists ("dropdowns") and input fields, and their click and value-changed targets wired as the
// scene's persistent listeners would be. Objects carry the names of the fields that hold them.
using System;
using ExperimentSceneScripts.View;
using ExperimentSceneScripts.ViewModel;
using PublicScripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VRUiKits.Utils;

namespace Host
{
    public static partial class Scenes
    {
        static partial void ResearcherSceneObjects(Transform root) => ResearcherPanel.Build(root);

        private static class ResearcherPanel
        {
            public static void Build(Transform root)
            {
                // Placed just before by the eye-tracker part (host/EyeTracker.cs).
                var control = GameObject.Find(typeof(ResearcherControlVM).ToString()).GetComponent<ResearcherControlVM>();

                var quickStart = Vm<QuickStartVM>(root);
                var appStatus = Vm<AppStatusVM>(root);
                var roomChange = Vm<RoomChangeVM>(root);
                var settings = Vm<SettingsBtnVM>(root);
                var colorPicker = Vm<ColorPickerVM>(root);
                var calibrationResult = Vm<CalibrationResultVM>(root);
                Vm<ResearcherBtnView>(root);
                Vm<ResearcherBtnColorView>(root);

                var canvas = Obj("ResearcherCanvas", root, typeof(RectTransform), typeof(Canvas)).transform;

                // Quick start: experiment name, age, gender, the start button and the status it waits for.
                var quick = Panel("quickStartPanel", canvas);
                quickStart.experimentNameInputField = Field("experimentNameInputField", quick, quickStart.onExperimentNameValueChanged);
                quickStart.ageInputField = Field("ageInputField", quick, quickStart.onAgeValueChanged);
                quickStart.genderContent = Options("genderContent", quick, null, "Male", "Female").gameObject;
                quickStart.quickStartBtn = Btn("quickStartBtn", quick, "Quick Start", quickStart.onQuickStartBtnClick);
                quickStart.appStatusBtn = Btn("quickStartStatusBtn", quick, "");

                // The researcher's controls.
                var controls = Panel("controlPanel", canvas);
                Btn("playAndPauseBtn", controls, "Play / Pause", control.onClickPlayAndPauseBtn);
                Btn("drawPointBtn", controls, "Draw Point", control.onClickDrawPointBtn);
                Btn("calibrateBtn", controls, "Calibrate", control.onClickCalibrateBtn);
                Btn("evaluateBtn", controls, "Evaluate", control.onClickEvaluateBtn);

                // Scene buttons: the current scene's button shows a check.
                var scenes = Panel("scenePanel", canvas);
                roomChange.openCalibrationSceneBtn = Btn("openCalibrationSceneBtn", scenes, "Calibration", roomChange.onCalibrationSceneOpenBtnClick);
                roomChange.openEvaluationSceneBtn = Btn("openEvaluationSceneBtn", scenes, "Evaluation", roomChange.onEvaluationSceneOpenBtnClick);
                roomChange.openExperimentSceneBtn = Btn("openExperimentSceneBtn", scenes, "Experiment", roomChange.onExperimentSceneOpenBtnClick);

                // Calibration quality (evaluation scene): the toggle and the slot it shows.
                var quality = Panel("calibrationResultPanel", canvas);
                calibrationResult.toggleCalibrationResultInEvaluationBtn = Btn("toggleCalibrationResultInEvaluationBtn", quality, "Calibration Result",
                    calibrationResult.onCalibratulResultExternalToggleBtnClick);
                var slots = Options("calibrationResultOption", quality, "resultSlotContent", "1", "2", "3", "4", "5");
                calibrationResult.calibrationResultOption = slots.gameObject;
                calibrationResult.resultSlotContent = slots.optionLabel.transform.parent.gameObject;
                slots.gameObject.SetActive(false);

                // The indicators: each camera's streaming, each eye's tracking (its frame rate), the
                // app status and the draw-point mode.
                var status = Panel("statusPanel", canvas);
                appStatus.leftGazeStreamingStatusBtn = Btn("leftGazeStreamingStatusBtn", status, "");
                appStatus.rightGazeStreamingStatusBtn = Btn("rightGazeStreamingStatusBtn", status, "");
                appStatus.leftEyeTrackingStatusBtn = Btn("leftEyeTrackingStatusBtn", status, "");
                appStatus.rightEyeTrackingStatusBtn = Btn("rightEyeTrackingStatusBtn", status, "");
                appStatus.appStatusBtn = Btn("appStatusBtn", status, "");
                appStatus.drawPointContent = Options("drawPointContent", status, null, "None", "Left Gaze", "Right Gaze", "Both Gaze",
                    "Left Gaze Only Admin", "Right Gaze Only Admin", "Both Gaze Only Admin").gameObject;

                // Settings: the open/close buttons and the panel with the indicators' export toggles
                // and the gaze-point colour.
                var open = Btn("SettingOpenBtn", canvas, "Settings", settings.onSettingOpenBtnClick);
                var close = Btn("SettingCloseBtn", canvas, "Close", settings.onSettingCloseBtnClick);
                var panel = Panel("SettingPanel", canvas);
                settings.SettingOpenBtn = open.gameObject;
                settings.SettingCloseBtn = close.gameObject;
                settings.SettingPanel = panel.gameObject;
                appStatus.leftGazeStreamingExportBtn = Btn("leftGazeStreamingExportBtn", panel, null, appStatus.onLeftGazeStreamingExportBtnClick);
                appStatus.rightGazeStreamingExportBtn = Btn("rightGazeStreamingExportBtn", panel, null, appStatus.onRightGazeStreamingExportBtnClick);
                appStatus.leftEyeTrackingExportBtn = Btn("leftEyeTrackingExportBtn", panel, null, appStatus.onLeftEyeTrackingExportBtnClick);
                appStatus.rightEyeTrackingExportBtn = Btn("rightEyeTrackingExportBtn", panel, null, appStatus.onRightEyeTrackingExportBtnClick);
                appStatus.drawPointExportBtn = Btn("drawPointExportBtn", panel, null, appStatus.onDrawPointExportBtnClick);
                appStatus.appStatusExportBtn = Btn("appStatusExportBtn", panel, null, appStatus.onAppStatusExportBtnClick);
                colorPicker.ColorPicker = Obj("ColorPicker", panel, typeof(RectTransform), typeof(FlexibleColorPicker)).GetComponent<FlexibleColorPicker>();
                colorPicker.GazePointColorButtonCircle = Btn("GazePointColorButtonCircle", panel, null, control.onClickColorPickerBtn);
                close.gameObject.SetActive(false);
                panel.gameObject.SetActive(false);

                // The overlay of exported indicators, shown when chosen; its remove button fades in on hover.
                var group = Panel("externalButtonGroup", canvas);
                group.gameObject.AddComponent<ExternalAppStatusBtnGroup>();
                appStatus.externalButtonGroup = group.gameObject;
                appStatus.leftGazeStreamingStatusExternalBtn = Btn("leftGazeStreamingStatusExternalBtn", group, "L Streaming", active: false);
                appStatus.rightGazeStreamingStatusExternalBtn = Btn("rightGazeStreamingStatusExternalBtn", group, "R Streaming", active: false);
                appStatus.leftEyeTrackingStatusExternalBtn = Btn("leftEyeTrackingStatusExternalBtn", group, "", active: false);
                appStatus.rightEyeTrackingStatusExternalBtn = Btn("rightEyeTrackingStatusExternalBtn", group, "", active: false);
                appStatus.drawPointStatusExternalBtn = Btn("drawPointStatusExternalBtn", group, "", active: false);
                appStatus.appStatusExternalBtn = Btn("appStatusExternalBtn", group, "", active: false);
                appStatus.externalGroupRemoveBtn = Btn("externalGroupRemoveBtn", group, null, appStatus.onExternalAppStatusRemoveButtonClick, false);
                appStatus.externalGroupRemoveBtn.image.sprite = Resources.Load<Sprite>("Blue UI Pack/white_x");
            }

            /// <summary>A view model or view on an object named after its full type name, as findGameObject looks it up.</summary>
            private static T Vm<T>(Transform root) where T : Component => Obj(typeof(T).ToString(), root, typeof(T)).GetComponent<T>();

            private static Transform Panel(string name, Transform parent) => Obj(name, parent, typeof(RectTransform), typeof(Image)).transform;

            private static Text Label(string name, Transform parent, string text)
            {
                var label = Obj(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
                label.text = text;
                return label;
            }

            /// <summary>A button with its Image and, when a label is given, a child Text.</summary>
            private static Button Btn(string name, Transform parent, string label, UnityAction onClick = null, bool active = true)
            {
                var go = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(Button));
                var button = go.GetComponent<Button>();
                button.targetGraphic = go.GetComponent<Image>();
                if (label != null)
                {
                    Label("Text", go.transform, label);
                }
                if (onClick != null)
                {
                    button.onClick.AddListener(onClick);
                }
                go.SetActive(active);
                return button;
            }

            /// <summary>An input field: its Image is the underline, its child Text the typed text.</summary>
            private static InputField Field(string name, Transform parent, Action onValueChanged)
            {
                var go = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(InputField));
                var field = go.GetComponent<InputField>();
                field.targetGraphic = go.GetComponent<Image>();
                field.textComponent = Label("Text", go.transform, "");
                field.onValueChanged.AddListener(_ => onValueChanged());
                return field;
            }

            /// <summary>
            /// A list of options: its label (in a content object of its own when named) shows the
            /// chosen one, "Option" until the list starts; a button steps to the next.
            /// </summary>
            private static OptionsManager Options(string name, Transform parent, string contentName, params string[] options)
            {
                var go = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(OptionsManager));
                var manager = go.GetComponent<OptionsManager>();
                manager.options.AddRange(options);
                var content = contentName == null ? go.transform : Panel(contentName, go.transform);
                manager.optionLabel = Label("Label", content, "Option");
                Btn(name + "Next", go.transform, ">", manager.NextOption);
                return manager;
            }
        }
    }
}
