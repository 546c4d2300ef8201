// CalibrationScene and EvaluationScene, and the prefabs they load ("Circle Glass" and
// "TargetCircle/TargetCircle_Eval"): the objects, names and inspector fields the calibration and
// evaluation scripts look up, with the animator controllers their animations need (the fades end by
// calling HandleFadeOutFinished; the calibration point's "isMoving" leads to "MovingPoint").
using CalibrationSceneScripts;
using CalibrationSceneScripts.View;
using CalibrationSceneScripts.ViewModel;
using EvaluationSceneScripts;
using EvaluationSceneScripts.View;
using EvaluationSceneScripts.ViewModel;
using ExperimentSceneScripts;
using GrapicObject;
using UnityEngine;
using UnityEngine.UI;
using CalibrationLoadingCircle = CalibrationSceneScripts.Utils.LoadingCircleManager;
using CalibrationOffset = CalibrationSceneScripts.Utils.OffsetCalculator;
using EvaluationLoadingCircle = EvaluationSceneScripts.Utils.LoadingCircleManager;
using EvaluationOffset = EvaluationSceneScripts.Utils.OffsetCalculator;

namespace Host
{
    public static partial class Scenes
    {
        private const float FadeSeconds = 0.5f;
        private const int TargetCount = 9;

        static partial void RegisterCalibrationScenes()
        {
            Engine.RegisterScene("CalibrationScene", CalibrationScene);
            Engine.RegisterScene("EvaluationScene", EvaluationScene);
            Engine.RegisterPrefab("Circle Glass", LoadingCircle);
            Engine.RegisterPrefab("TargetCircle/TargetCircle_Eval", TargetCircle);
        }

        /// <summary>
        /// The participant's calibration canvas (logo, prompt, moving point), both eye-type view
        /// models with their views, and a controller whose trigger starts the run. CameraPrefab swaps
        /// the rig for the untracked one while calibrating.
        /// </summary>
        private static void CalibrationScene()
        {
            Obj("InitCalibrationSceneScript", null, typeof(InitCalibrationSceneScript));
            Obj("CameraPrefab", null, typeof(CameraPrefab));
            var canvas = Obj("CalibrationCanvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            Named<CalibrationLoadingCircle>();
            Named<CalibrationOffset>();
            Named<OneEyeCalibrationViewModel>();
            Named<TwoEyesCalibrationViewModel>();

            var logo = Obj("LogoImage", canvas, typeof(RectTransform), typeof(RawImage), typeof(Animator), typeof(FadableImage));
            Fade(logo);
            var info = Obj("InfoText", canvas, typeof(RectTransform), typeof(Text), typeof(Animator), typeof(FadableText));
            info.GetComponent<Text>().text = "Press Trigger to Start Calibration";
            Fade(info);
            var point = Obj("CalibrationPoint", canvas, typeof(RectTransform), typeof(Image), typeof(Animator), typeof(CalibrationPoint));
            var move = point.GetComponent<Animator>();
            move.transitions.Add(("isMoving", true, "MovingPoint"));
            move.transitions.Add(("isMoving", false, "Idle"));
            point.SetActive(false);

            var view = Named<CalibrationView>();
            view.logoImage = logo.GetComponent<FadableImage>();
            view.calibration_point = point.GetComponent<CalibrationPoint>();
            var textView = Named<CalibrationTextView>();
            textView.infoText = info.GetComponent<FadableText>();
            textView.logoImage = view.logoImage;

            // TrackInputHandler requires the SteamVR controller, which the host's trigger command presses.
            Obj("Controller (right)", null, typeof(TrackInputHandler));
        }

        /// <summary>
        /// The participant's canvas with the group the nine targets go in and the gaze cursor, and
        /// the operator's overlay with the operator cursor and the calibration quality marks (per
        /// point: variance mark, accuracy text), shown when the researcher toggles them.
        /// </summary>
        private static void EvaluationScene()
        {
            Obj("InitEvaluationSceneScript", null, typeof(InitEvaluationSceneScript));
            var canvas = Obj("EvaluationCanvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            Named<EvaluationLoadingCircle>();
            Named<EvaluationOffset>();
            var circleGroup = Obj("CircleGroup", canvas, typeof(RectTransform));
            Named<EvaluationViewModel>().CircleGroup = circleGroup;
            Named<EvaluationView>().circleGroup = circleGroup;
            Named<DrawPointViewModel_Eval>();
            var gazePoint = Cursor("GazePointInEvaluation", canvas);

            var overlay = Obj("OperatorCanvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            var drawView = Named<DrawPointView_Eval>();
            drawView.gazePointInEvaluation = gazePoint;
            drawView.adminGazePoint = Cursor("AdminGazePoint", overlay).GetComponent<RectTransform>();
            var mappingPoints = Obj("MappingPoints", overlay, typeof(RectTransform));
            for (var i = 0; i < TargetCount; i++)
            {
                var mark = Obj("MappingPoint" + i, mappingPoints.transform, typeof(RectTransform));
                Obj("Variance", mark.transform, typeof(RectTransform), typeof(Image));
                Obj("Accuracy", mark.transform, typeof(RectTransform), typeof(Text));
            }
            mappingPoints.SetActive(false);
            Named<CalibrationResultView>().mappingPoints = mappingPoints.transform;
        }

        /// <summary>A component on an object named after its full type name, as findGameObject looks it up.</summary>
        private static T Named<T>() where T : Component => Obj(typeof(T).ToString(), null, typeof(T)).GetComponent<T>();

        /// <summary>A gaze cursor whose colour follows the researcher's colour picker.</summary>
        private static GameObject Cursor(string name, Transform parent)
        {
            var go = Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(GazePointScript));
            go.GetComponent<GazePointScript>().image = go.GetComponent<Image>();
            return go;
        }

        /// <summary>The fade-out controller: its clip ends by calling HandleFadeOutFinished.</summary>
        private static void Fade(GameObject go)
        {
            var animator = go.GetComponent<Animator>();
            animator.defaultState = "FadeOut";
            animator.clips["FadeOut"] = (FadeSeconds, "HandleFadeOutFinished", "Faded");
        }

        private static GameObject LoadingCircle()
        {
            var go = new GameObject("Circle Glass", typeof(RectTransform), typeof(Image), typeof(Animator));
            go.GetComponent<Animator>().defaultState = "Spin";
            return go;
        }

        /// <summary>An evaluation target: the animated outline, and the static outline with its point.</summary>
        private static GameObject TargetCircle()
        {
            var go = new GameObject("TargetCircle_Eval", typeof(RectTransform), typeof(Animator), typeof(EvaluationSceneScripts.AnimatingCircle));
            go.GetComponent<Animator>().defaultState = "Shrink";
            foreach (var part in new[] { "Outline", "Outline_static", "TargetPoint" })
            {
                Obj(part, go.transform, typeof(RectTransform), typeof(Image));
            }
            return go;
        }
    }
}
