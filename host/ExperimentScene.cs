// ExperimentScene's backend and experiment-run part: the server connection (Sentry, cookies, HTTP,
// Socket.IO), the entry, play and send screens with their view models and views, the 18 media
// boards, the CSV writers, the camera rig prefabs and the UV sphere — each object with the name,
// components and inspector fields that the scripts look up.
using System;
using ExperimentSceneScripts;
using ExperimentSceneScripts.Utils;
using ExperimentSceneScripts.View;
using ExperimentSceneScripts.ViewModel;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The fixed boards' canvas sits this far in front of the start camera and is scaled so that
        // its 1920x1080 pixels fill a 60° view, as a screen-space camera canvas would.
        private const float FixedCanvasDistance = 10f;

        private static GameObject dataSendCanvas;

        static partial void RegisterExperimentPrefabs()
        {
            Engine.RegisterPrefab("[CameraRig]", () => CameraRig("[CameraRig]"));
            Engine.RegisterPrefab("[CameraRigNoTrack]", () => CameraRig("[CameraRigNoTrack]"));
        }

        /// <summary>A camera rig: its direct child "Camera" is the MainCamera at the rig's origin.</summary>
        private static GameObject CameraRig(string name)
        {
            var rig = Obj(name);
            var eye = Obj("Camera", rig.transform, typeof(Camera));
            eye.tag = "MainCamera";
            return rig;
        }

        static partial void ExperimentSceneNetwork(Transform root)
        {
            Obj("SentryManager", root, typeof(SentryManager));
            Obj("Cookies", root, typeof(Cookies));
            Obj("HttpManager", root, typeof(HttpManager));
            Obj("SocketHandler", root, typeof(SocketHandler));
            Obj("ExperimentSceneScripts.Utils.Utils", root, typeof(ExperimentSceneScripts.Utils.Utils));
            Obj("EntrypointViewModel", root, typeof(EntrypointViewModel));
            Obj("DataSendViewModel", root, typeof(DataSendViewModel));

            // The entry screen: status text, enroll key and time, 3-2-1 number, OK and progress images.
            var entry = Canvas("EntrypointCanvas", root);
            var text = Add<EntrypointTextView>(Obj("EntrypointTextView", root));
            Set(text, "infoText", Label("InfoText", entry));
            Set(text, "keyText", Label("KeyText", entry));
            Set(text, "timeText", Label("TimeText", entry));
            Set(text, "readyNumberText", Label("ReadyNumberText", entry));
            Set(text, "errorText", Label("ErrorText", entry));
            var images = Add<EntrypointView>(Obj("EntrypointView", root));
            Set(images, "OKImage", Obj("OKImage", entry.transform, typeof(RectTransform), typeof(Image)));
            Set(images, "progressCircle", Obj("ProgressCircle", entry.transform, typeof(RectTransform), typeof(Image)));

            // The play screen has nothing of its own to show; the boards are in the world.
            var play = Canvas("DataPlayCanvas", root);
            play.SetActive(false);

            var send = dataSendCanvas = Canvas("DataSendCanvas", root);
            Set(Add<DataSendView>(Obj("DataSendView", root)), "infoText", Label("InfoText", send));
            send.SetActive(false);

            var canvases = Add<CanvasChangeView>(Obj("CanvasChangeView", root));
            Set(canvases, "EntrypointCanvas", entry.transform);
            Set(canvases, "DataPlayCanvas", play.transform);
            Set(canvases, "DataSendCanvas", send.transform);
        }

        static partial void ExperimentScenePlay(Transform root)
        {
            var play = Obj("DataPlayViewModel", root, typeof(DataPlayViewModel)).GetComponent<DataPlayViewModel>();
            Obj("OneEyeDataSaveViewModel", root, typeof(OneEyeDataSaveViewModel));
            Obj("TwoEyesDataSaveViewModel", root, typeof(TwoEyesDataSaveViewModel));
            Obj("HotkeyManager", root, typeof(HotkeyManager));
            Obj("DataPlayView", root, typeof(DataPlayView));
            Obj("ImageBoardView", root, typeof(ImageBoardView));
            Obj("CloseImageView", root, typeof(CloseImageView));
            Obj("VideoBoardView", root, typeof(VideoBoardView));
            Obj("VideoView", root, typeof(VideoView));

            // Fixed boards: quads on a canvas in front of the start camera, scaled in pixels by the views.
            var fixedCanvas = Canvas("FixedBoardCanvas", root);
            fixedCanvas.transform.position = new Vector3(0, 0, FixedCanvasDistance);
            fixedCanvas.transform.localScale = Vector3.one * (2 * FixedCanvasDistance * Mathf.Tan(30 * Mathf.Deg2Rad) / 1080);
            // VR boards play 11 units in front of the origin, sphere boards around it.
            var vrBoards = Obj("VrBoards", root);
            var sphereBoards = Obj("SphereBoards", root);
            for (var i = 1; i <= 3; i++)
            {
                Set(play, "fixedImageBoard" + i, Board("FixedImageBoard" + i, fixedCanvas.transform, "FixedImageMaterial" + i, false, false));
                Set(play, "fixedVideoBoard" + i, Board("FixedVideoBoard" + i, fixedCanvas.transform, "FixedVideoMaterial" + i, true, false));
                Set(play, "vrImageBoard" + i, Board("VrImageBoard" + i, vrBoards.transform, "VrImageMaterial" + i, false, false));
                Set(play, "vrVideoBoard" + i, Board("VrVideoBoard" + i, vrBoards.transform, "VrVideoMaterial" + i, true, false));
                Set(play, "sphereImageBoard" + i, Board("SphereImageBoard" + i, sphereBoards.transform, "SphereImageMaterial" + i, false, true));
                Set(play, "sphereVideoBoard" + i, Board("SphereVideoBoard" + i, sphereBoards.transform, "SphereVideoMaterial" + i, true, true));
            }

            // The camera rig is made by CameraPrefab from the prefabs; the send screen and the fixed
            // boards' canvas follow its camera.
            var rig = Add<CameraPrefab>(Obj("CameraPrefab", root));
            Set(rig, "DataSendCanvas", dataSendCanvas.GetComponent<Canvas>());
            Set(rig, "fixedBoardCanvas", fixedCanvas.GetComponent<Canvas>());

            // UV of a gaze: a ray from 300 units out along the gaze, back to the sphere around the origin.
            var uv = Add<UVCalculator>(Obj("ExperimentSceneScripts.Utils.UVCalculator", root));
            Set(uv, "subCamera", Obj("SubCamera", root, typeof(Camera)).GetComponent<Camera>());
            Add<SphereCollider>(Obj("UVSphere", root)).radius = 100f;

            // The gaze marker: a small sphere in the scenario, and a dot on the researcher's gaze canvas.
            Obj("DrawPointViewModel", root, typeof(DrawPointViewModel));
            var marker = Obj("GazePointInScenario", root, typeof(MeshRenderer));
            marker.GetComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("GazePointMaterial");
            marker.SetActive(false);
            var adminCanvas = Canvas("AdminGazeCanvas", root);
            adminCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
            var dot = Obj("AdminGazePoint", adminCanvas.transform, typeof(RectTransform), typeof(Image));
            Set(Add<GazePointScript>(dot), "image", dot.GetComponent<Image>());
            dot.SetActive(false);
            var drawView = Add<DrawPointView>(Obj("DrawPointView", root));
            Set(drawView, "gazePointInScenario", marker);
            Set(drawView, "adminGazePoint", dot.GetComponent<RectTransform>());
            Set(drawView, "AdminGazeCanvas", adminCanvas);
        }

        private static GameObject Canvas(string name, Transform parent) =>
            Obj(name, parent, typeof(RectTransform), typeof(Canvas));

        private static Text Label(string name, GameObject canvas) =>
            Obj(name, canvas.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

        /// <summary>
        /// A media board: a unit quad (or a sphere) with its material placeholder and a collider; a
        /// video board's child 1 holds the MediaPlayer. Boards wait hidden until the play shows them.
        /// </summary>
        private static GameObject Board(string name, Transform parent, string material, bool video, bool sphere)
        {
            var board = Obj(name, parent, typeof(RectTransform), typeof(MeshRenderer));
            board.GetComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>(material);
            if (sphere)
            {
                Add<SphereCollider>(board).radius = 50f;
            }
            else
            {
                Add<BoxCollider>(board).size = new Vector3(1, 1, 0.01f);
            }
            if (video)
            {
                Obj("Screen", board.transform);
                Obj("VideoPlayer", board.transform, typeof(MediaPlayer));
            }
            board.SetActive(false);
            return board;
        }
    }
}
