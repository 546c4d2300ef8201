/*
 * Places the gaze marker during scenario playback according to the drawing mode in
 * DrawingGazeStatusStore. setDrawing steps that mode through a fixed cycle. Per-frame UniRx
 * subscriptions set up in Awake read the mode and the play state, set
 * isGazePointInScenarioDrawing, and show or hide the in-scene and admin markers. While drawing is
 * on, each frame turns the current gaze position from GazeReceiverStore into a ray from the
 * headset camera and raycasts it against the scene. The result is sent as a world hit point for
 * the in-scene marker or as a centred viewport offset for the admin marker, all through
 * mainThreadNotify messages.
 */
using ExperimentSceneScripts.Utils;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel
{
    public class DrawPointViewModel : PublicScripts.ViewModel
    {
        /// <summary>
        /// Set true by the mode subscriptions while a drawing mode is active during play, and false
        /// when the mode is None or playback stops. It gates the per-frame marker placement.
        /// </summary>
        private bool isGazePointInScenarioDrawing { get; set; }

        private DataPlayViewModel dataPlayViewModel;

        void Awake()
        {
            initViewModel();
            initGazePointViewInScenario();
            initRxEventOnDrawingGazeStatus();
        }

        void Start()
        {
        }


        void Update()
        {
        }

        private bool isPlayScenario()
        {
            return Singleton<ViewStatusStore>.Instance.isPlayScenario();
        }

        public void setDrawing()
        {
            // Each call advances one step: None to RightGaze, then LeftGaze, BothGaze,
            // AdminRightGaze, AdminLeftGaze, AdminBothGaze and back to None. Only the first
            // matching branch runs, and a status matching none of these checks is left as it is.
            if (Singleton<DrawingGazeStatusStore>.Instance.isNone())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.RightGaze);
            }
            else if (Singleton<DrawingGazeStatusStore>.Instance.isRightGaze())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.LeftGaze);
            }
            else if (Singleton<DrawingGazeStatusStore>.Instance.isLeftGaze())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.BothGaze);
            }
            else if (Singleton<DrawingGazeStatusStore>.Instance.isBothGaze())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.AdminRightGaze);
            }
            else if (Singleton<DrawingGazeStatusStore>.Instance.isRightGazeOnlyAdmin())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.AdminLeftGaze);
            }
            else if (Singleton<DrawingGazeStatusStore>.Instance.isLeftGazeOnlyAdmin())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.AdminBothGaze);
            }
            else if (Singleton<DrawingGazeStatusStore>.Instance.isBothGazeOnlyAdmin())
            {
                Singleton<DrawingGazeStatusStore>.Instance.setStatus(DrawingGazeStatus.None);
            }
        }

        private void setDrawingBtnColor(bool drawFlag)
        {
            mainThreadNotify("SET_GAZE_DRAWING_BTN", drawFlag);
        }

        public bool getDrawingFlag()
        {
            return Singleton<DrawingGazeStatusStore>.Instance.isDrawing();
        }

        private void initViewModel()
        {
            dataPlayViewModel = this.findGameObject<DataPlayViewModel>();
        }

        private void initGazePointViewInScenario()
        {
            // Normal modes: each frame, while drawing is on and a scenario plays, the raw gaze
            // position is raycast into the scene by setGazeSphere. All subscriptions made here are
            // bound with AddTo to this GameObject and end when it is destroyed.
            this.UpdateAsObservable()
               .Where(_ => isGazePointInScenarioDrawing)
               .Where(x => Singleton<DrawingGazeStatusStore>.Instance.isNormalDraw())
               .Where(_ => isPlayScenario()).Select(_ =>
               {
                   return Singleton<GazeReceiverStore>.Instance.getGazePosition();
               }).Subscribe(gazePosition =>
               {
                   setGazeSphere(gazePosition);
               }).AddTo(this.gameObject);

            // Admin modes: the same gaze position becomes a viewport offset around the screen
            // centre instead of a world point.
            this.UpdateAsObservable()
               .Where(_ => isGazePointInScenarioDrawing)
               .Where(x => Singleton<DrawingGazeStatusStore>.Instance.isAdmin())
               .Where(_ => isPlayScenario()).Select(_ =>
               {
                   return calcAdminGazePointPositionInCanvas(Singleton<GazeReceiverStore>.Instance.getGazePosition());
               }).Subscribe(gazePosition =>
               {
                   mainThreadNotify("SET_POSITION_GAZE_POINT_ADMIN", gazePosition);
               }).AddTo(this.gameObject);

            // Hides the in-scene marker on every frame where the flag is off or no scenario plays,
            // so it does not stay visible after release or after playback ends.
            this.UpdateAsObservable()
                .Where(_ => !isGazePointInScenarioDrawing || !isPlayScenario())
                .Subscribe(_ => {
                    mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_SCENARIO", false);
                }).AddTo(this.gameObject);
        }

        private void initRxEventOnDrawingGazeStatus()
        {
            //press
            //normalMode
            this.UpdateAsObservable()
               .Where(x => Singleton<DrawingGazeStatusStore>.Instance.isNormalDraw())
               .Where(_ => isPlayScenario())
               .ObserveOnMainThread()
               .Subscribe(_ =>
               {
                   // Re-applied every frame while the mode holds, so the in-scene marker stays on
                   // and the admin marker stays off continuously, not only when the mode changes.
                   isGazePointInScenarioDrawing = true;
                   mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_SCENARIO", true);
                   mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN", false);
               }).AddTo(this.gameObject);

            //adminMode
            this.UpdateAsObservable()
               .Where(x => Singleton<DrawingGazeStatusStore>.Instance.isAdmin())
               .Where(_ => isPlayScenario())
               .Subscribe(_ =>
               {
                   // Admin mode shows the admin marker and hides the in-scene one, again on every
                   // frame while the mode holds.
                   isGazePointInScenarioDrawing = true;
                   mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN", true);
                   mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_SCENARIO", false);
               }).AddTo(this.gameObject);

            //release
            this.UpdateAsObservable()
               .Where(x => Singleton<DrawingGazeStatusStore>.Instance.isNone())
               .Subscribe(_ =>
               {
                   // Status None clears drawing whether or not a scenario is playing.
                   isGazePointInScenarioDrawing = false;
                   mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_SCENARIO", false);
                   mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN", false);
               }).AddTo(this.gameObject);

            this.UpdateAsObservable()
                .Where(_ => !isPlayScenario())
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    // Leaving playback clears the flag regardless of mode. During play, a normal
                    // or admin mode sets it again on the next frame its subscription runs.
                    isGazePointInScenarioDrawing = false;
                    mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_SCENARIO", false);
                    mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN", false);
                }).AddTo(this.gameObject);

        }

        //管理者のアイコンを表示する場所を求めて即時反映する
        public void setAdminGazePointPositionInCanvas(Vector2 pos)
        {
            // Linear map from a centred offset to canvas units. For example, (0.25, 0.1) gives x =
            // 446.7 × 0.25 + 46.9 = 158.575 and y = 446.41 × 0.1 − 2.43 = 42.211.
            var x = getXPositionInScreenSpaceOverlayOnCanvas(pos.x);
            var y = getYPositionInScreenSpaceOverlayOnCanvas(pos.y);
            mainThreadNotify("SET_POSITION_GAZE_POINT_ADMIN", new Vector3(x, y));
        }

        public void setAdminGazePointPositionInScene(Vector2 pos)
        {
            // Same form as the canvas mapping but with its own coefficients; for example, x = 0.25
            // gives 452.84 × 0.25 + 33.8 = 147.01. Unlike the canvas version, it also makes the
            // admin marker visible.
            var x = getXPositionInScreenSpaceOverlayOnScene(pos.x);
            var y = getYPositionInScreenSpaceOverlayOnScene(pos.y);
            mainThreadNotify("SET_POSITION_GAZE_POINT_ADMIN", new Vector3(x, y));
            mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN", true);
        }

        //注視点がキャンバス上にいくようにする
        public Vector3 calcAdminGazePointPositionInCanvas(Vector2 pos)
        {
            // Builds the same ray as setGazeSphere, including the reversal for sphere scenes.
            string sceneType = getSceneType();
            var cameraRay = viveCameraRay(pos);
            var ray = raysOnMedia(cameraRay, sceneType);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                // The viewport point is taken for the eye currently rendering, then shifted by 0.5
                // so the screen centre becomes (0, 0); a hit at viewport (0.75, 0.5) gives (0.25,
                // 0). The Vector2 widens to a Vector3 with z = 0.
                var viewportPoint = Camera.main.WorldToViewportPoint(hit.point, Camera.main.stereoActiveEye);
                return new Vector2(viewportPoint.x - 0.5f, viewportPoint.y - 0.5f);
            }

            // With no hit the result is (0, 0, 0), the same value a hit at the screen centre
            // produces.
            return new Vector3(0f, 0f, 0f);
        }

        private float getXPositionInScreenSpaceOverlayOnCanvas(float x)
        {
            return 446.7f * x + (46.9f);
        }

        private float getYPositionInScreenSpaceOverlayOnCanvas(float y)
        {
            return 446.41f * y + (-2.43f);
        }

        private float getXPositionInScreenSpaceOverlayOnScene(float x)
        {
            return 452.84f * x + (33.8f);
        }

        private float getYPositionInScreenSpaceOverlayOnScene(float y)
        {
            return 453.2f * y + (-2.43f);
        }

        private void setGazeSphere(Vector2 gazePosition)
        {
            string sceneType = getSceneType();
            var cameraRay = viveCameraRay(gazePosition);
            var ray = raysOnMedia(cameraRay, sceneType);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                if (isSphereScene(sceneType))
                {
                    var p = hit.point;
                    // Each hit coordinate is divided by SCENE_RADIUS and doubled, so a hit at
                    // distance SCENE_RADIUS from the world origin gives a vector of length 2. Both
                    // this scaled point and the raw hit point are sent.
                    Vector3 normalizeP = new Vector3(p.x / GlobalDefine.SCENE_RADIUS * 2, p.y / GlobalDefine.SCENE_RADIUS * 2, p.z / GlobalDefine.SCENE_RADIUS * 2);
                    mainThreadNotify("SET_POSITION_GAZE_POINT_INVERSE_IN_SCENARIO", normalizeP, hit.point);
                }
                else
                    mainThreadNotify("SET_POSITION_GAZE_POINT_IN_SCENARIO", hit.point);

                if (Params.isBuildInUnityEditor)
                    Debug.DrawRay(ray.origin, ray.direction * GlobalDefine.SCENE_RADIUS * 1.5f, Color.yellow, 2);

                //再生スピードに応じてScaleを変更する
                base.mainThreadNotify("SET_SCALE_GAZE_POINT_IN_SCENARIO");
            }
            else
            {
                // A miss hides the in-scene marker rather than leaving it at its last position.
                mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_SCENARIO", false);
            }
        }

        private string getSceneType()
        {
            // The scene type comes from the media entry for the current sequence number in
            // MediaSeqStore.
            return MediaDataUtil.getMedia(Singleton<MediaSeqStore>.Instance.currMediaSeq()).sceneType;
        }

        private Ray viveCameraRay(Vector2 gazePos)
        {
            // The gaze (x, y) is used as the camera-space direction (x, y, 1) and turned to world
            // space by ViveCameraStore. Ray normalises its direction, so the factor 200 does not
            // change the ray.
            return new Ray(Singleton<ViveCameraStore>.Instance.getPosition(), Singleton<ViveCameraStore>.Instance.getTransformDirection(new Vector3(gazePos.x, gazePos.y, 1) * 200));
        }

        private Ray raysOnMedia(Ray ray, string sceneType)
        {
            if (sceneType.Equals("sphere"))
            {
                // For sphere scenes the origin moves 1.5 scene radii out along the gaze and the
                // direction is flipped, so the cast runs back toward the camera. Ray is a struct,
                // so only this local copy changes.
                ray.origin = ray.GetPoint(GlobalDefine.SCENE_RADIUS * 1.5f);
                ray.direction = ray.direction * -1;
            }

            return ray;

        }

        private bool isSphereScene(string sceneType)
        {
            return sceneType.Equals("sphere");
        }
    }
}
