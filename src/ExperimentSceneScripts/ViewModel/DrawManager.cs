/*
 * Draws the gaze markers for the researcher: a 3D gaze sphere placed by raycasting from the
 * headset camera along the current gaze, and a 2D admin gaze point on an overlay canvas. Update
 * runs in a fixed order: it refreshes the eye-type-specific calibration client and gaze receiver,
 * then places or hides the sphere, then places or hides the admin point. The sphere is drawn only
 * while no calibration or evaluation view is open, sphere drawing is toggled on and the view
 * status counts as playing. The admin point is toggled separately. The parameterless setDrawing
 * cycles through right eye, left eye, median and off, and shows the mode on the button text.
 */
using UnityEngine;
using UnityEngine.UI;
using PublicScripts;
using PublicScripts.Utils;
using PublicScripts.Store;
using ExperimentSceneScripts.Utils;

namespace ExperimentSceneScripts.ViewModel
{
    /// <summary>
    /// 注視点や注視球などの描画を行うクラス
    /// 管理者注視点はCanvas内に作ったものをアニメーションさせている
    /// パラメータ：円のサイズ、注視球の光度、管理者注視点はそのままだとアニメーションするので消すなど
    /// </summary>
    public class DrawManager : PublicScripts.ViewModel
    {
        /// <summary>
        /// Assigned in the Inspector. Its localPosition is set from world-space hit points, and its
        /// scale from its distance to the camera.
        /// </summary>
        public GameObject gazeSphere = null;
        /// <summary>
        /// Overlay marker, placed through the linear Canvas and Scene mappings at the end of this
        /// class.
        /// </summary>
        public RectTransform adminGazePoint = null;

        /// <summary>
        /// Cached shader property ID for "_Color", so colour reads and writes skip the string
        /// lookup.
        /// </summary>
        private static readonly int MainColor = Shader.PropertyToID("_Color");

        ExperimentManager experimentManager;
        CalibrationClient calibrationClient;
        CalibrationManager calibrationManager;
        EvaluationManager evaluationManager;
        WinGazeReceiver winGazeReceiver;
        DataPlayManager dataPlayManager;
        AdminBtnManager adminBtnManager;
        /// <summary>
        /// Not looked up in Awake. It stays null until setViveCamera is called, and calcGazeSphere
        /// and viveCameraRay both need it.
        /// </summary>
        Camera viveCamera;

        public bool isLeftEyeDrawing { get; set; }
        public bool isRightEyeDrawing { get; set; }
        public bool isMedianDrawing { get; set; }
        public bool isAdminDrawing { get; set; }
        /// <summary>
        /// Changed only by the parameterless setDrawing. Together with the two view flags it
        /// decides whether setGazeSphere raycasts or hides the sphere.
        /// </summary>
        bool isGazeSphereDrawing { get; set; }


        private void Awake()
        {
            experimentManager = findGameObject<ExperimentManager>();
            calibrationManager = findGameObject<CalibrationManager>();
            evaluationManager = findGameObject<EvaluationManager>();
            dataPlayManager = findGameObject<DataPlayManager>();
            adminBtnManager = findGameObject<AdminBtnManager>();
        }

        private void Update()
        {
            // checkEyeType runs first so that the client and gaze receiver used by the two calls
            // below match the current eye type.
            checkEyeType();
            setGazeSphere();
            setAdminGazePoint();
        }

        private void checkEyeType()
        {
            // winGazeReceiver is also only set here. Until the store raises its change flag it is
            // null, and both the playing branch of setAdminGazePoint and viveCameraRay read it.
            if (EyeDataStore.Instance.eyeTypeChangeFlag)
            {
                if (EyeDataStore.Instance.isOneEye())
                {
                    calibrationClient = findGameObject<OneEyeCalibrationClient>();
                    winGazeReceiver = findGameObject<WinGazeReceiverOneEye>();
                }
                else if (EyeDataStore.Instance.isTwoEyes())
                {
                    calibrationClient = findGameObject<TwoEyesCalibrationClient>();
                    winGazeReceiver = findGameObject<WinGazeReceiverTwoEyes>();
                }
            }
        }

        public void setDrawing(bool drawing)
        {
            mainThreadNotify("SET_GAZE_DRAWING_BTN", drawing);
            // Passing true changes no flag and only updates the button. Passing false clears the
            // three eye modes but leaves isGazeSphereDrawing and the sphere's active state alone.
            if (!drawing)
            {
                isMedianDrawing = false;
                isLeftEyeDrawing = false;
                isRightEyeDrawing = false;
            }
        }

        public void setAdminDrawing()
        {
            // Each call flips the mode and pushes the new state to the admin gaze button.
            isAdminDrawing = !isAdminDrawing;
            experimentManager.setAdminGazeDrawingButton(isAdminDrawing);
        }

        private void setAdminGazePoint()
        {
            // The point is hidden on every frame while admin drawing is off, so it cannot stay
            // visible after the toggle.
            if (!isAdminDrawing)
            {
                adminGazePoint.gameObject.SetActive(false);
                return;
            }

            if (isPlayScenario())
            {
                Vector2 pos = winGazeReceiver.getGazePosition();
                // A gaze x of exactly -999 is replaced by Params.OUT_OF_SCREEN before the mapping,
                // instead of being mapped like a normal coordinate.
                if (pos.x.Equals(-999f))
                {
                    pos = Params.OUT_OF_SCREEN;
                }
                setAdminGazePointPositionInScene(pos);
            }
            else
            {
                // Outside play the point is only shown, not moved: it keeps the position last set,
                // for example by setAdminGazePointPositionInCanvas. It is shown only after a
                // finished admin-button calibration; otherwise its active state is left as it was.
                if (evaluationManager.isCalibrationFinished)
                {
                    if (calibrationClient.calibrationType.Equals(CalibrationStartType.AdminBtn))
                    {
                        adminGazePoint.gameObject.SetActive(true);
                    }
                }
            }
        }

        private void setGazeSphere()
        {
            // Any false condition hides the sphere on this frame, so closing the sphere view needs
            // no separate cleanup.
            if (isGazeSphereViewOn() && isPlayScenario())
            {
                calcGazeSphere();
            }
            else
            {
                gazeSphere.SetActive(false);
            }
        }

        /// <summary>
        /// The modes cycle Off → R → L → Median → Off. Starting with every flag false, four calls
        /// set the button texts "Draw Point R", "Draw Point L", "Draw Point Median" and "Draw
        /// Point", and the fourth hides both the sphere and the calibration gaze point.
        /// </summary>
        public void setDrawing()
        {
            if (isRightEyeDrawing)
            {
                isLeftEyeDrawing = true;
                isRightEyeDrawing = false;

                isGazeSphereDrawing = true;
                calibrationClient.gazePoint.SetActive(true);
                gazeSphere.SetActive(true);
                experimentManager.setGazeDrawingButtonText("Draw Point L");
            }
            else if (isLeftEyeDrawing)
            {
                isLeftEyeDrawing = false;
                isMedianDrawing = true;

                isGazeSphereDrawing = true;
                calibrationClient.gazePoint.SetActive(true);
                gazeSphere.SetActive(true);
                experimentManager.setGazeDrawingButtonText("Draw Point Median");
            }
            else if (isMedianDrawing)
            {
                isMedianDrawing = false;

                isGazeSphereDrawing = false;
                calibrationClient.gazePoint.SetActive(false);
                gazeSphere.SetActive(false);
                experimentManager.setGazeDrawingButtonText("Draw Point");
            }
            else
            {
                isRightEyeDrawing = true;

                isGazeSphereDrawing = true;
                calibrationClient.gazePoint.SetActive(true);
                gazeSphere.SetActive(true);
                experimentManager.setGazeDrawingButtonText("Draw Point R");
            }

            // getDrawingFlag is true in every state except off, so this reports on or off to the
            // View's button. In the off state it also clears the eye flags again.
            setDrawing(getDrawingFlag());
        }

        private void calcGazeSphere()
        {
            string sceneType = getSceneType();
            // Steps: build the gaze ray, adjust it for the media type, raycast, place the sphere,
            // then scale it by distance.
            Ray ray = viveCameraRay();
            ray = raysOnMedia(ray, sceneType);

            // With no hit the sphere is hidden, so a stale position from an earlier frame is never
            // shown.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                gazeSphere.transform.localPosition = new Vector3(hit.point.x, hit.point.y, hit.point.z);
                // The world hit point is copied into localPosition first; sphere scenes then shift
                // it further.
                setGazeSpherePositionOnSphereSceneType(sceneType, hit.point);

                if (Params.isBuildInUnityEditor)
                {
                    // The yellow ray is drawn only in editor builds, 300 units long, for 2
                    // seconds.
                    Debug.DrawRay(ray.origin, ray.direction * 300, Color.yellow, 2);
                }
                // Scaling comes after positioning because getScaleFromDistance reads the new
                // position.
                gazeSphere.transform.localScale = getScaleFromDistance();
                gazeSphere.SetActive(true);
            }
            else
            {
                gazeSphere.SetActive(false);
            }
        }

        public bool getDrawingFlag()
        {
            // True for any of the three eye modes; the admin mode does not count.
            if (isLeftEyeDrawing || isRightEyeDrawing || isMedianDrawing)
            {
                return true;
            }
            return false;
        }

        public bool isEyeFlagOnlyRightEye()
        {
            return isRightEyeDrawing;
        }

        public bool isEyeFlagOnlyLeftEye()
        {
            return isLeftEyeDrawing;
        }

        public void setViveCamera(Camera camera)
        {
            viveCamera = camera;
        }

        public void setEvaluationView(bool flag)
        {
            calibrationClient.gazePoint.SetActive(flag);
        }

        private bool isGazeSphereViewOn()
        {
            // An open calibration or evaluation view overrides the sphere toggle.
            return !calibrationManager.isCalibrationView && !evaluationManager.isEvaluationView && isGazeSphereDrawing;
        }

        private bool isPlayScenario()
        {
            // This relies on the order of ViewStatus: every status at or after ScenarioReady
            // counts as playing.
            if ((int)ViewStatusStore.Instance.getStatus() >= (int)ViewStatus.ScenarioReady)
            {
                return true;
            }
            return false;
        }

        private string getSceneType()
        {
            // The scene type of the media at the current play sequence. "sphere" is the only value
            // handled specially below.
            return MediaDataUtil.getMedia(dataPlayManager.currMediaSeq()).sceneType;
        }

        private Ray viveCameraRay()
        {
            // ViveCameraからRayを飛ばす
            var pos = winGazeReceiver.getGazePosition();
            // Ray normalises its direction, so the factor 200 does not change where it points.
            // Gaze (0, 0) casts straight along the camera's forward axis, and gaze (x, y) tilts
            // the ray by x and y per unit forward, in camera space.
            return new Ray(viveCamera.transform.position, viveCamera.transform.TransformDirection(new Vector3(pos.x, pos.y, 1f) * 200));
        }

        private Ray raysOnMedia(Ray ray, string sceneType)
        {
            if (ViewStatusStore.Instance.isPlay() || ViewStatusStore.Instance.isPause())
            {
                // For sphere media during play or pause, the ray is restarted 300 units out along
                // the gaze and reversed to point back at the camera. The nearest hit is then the
                // surface closest to that far point rather than the one closest to the camera.
                if (sceneType.Equals("sphere"))
                {
                    ray.origin = ray.GetPoint(300);
                    ray.direction = -ray.direction;
                }
            }
            return ray;
        }

        private void setGazeSpherePositionOnSphereSceneType(string sceneType, Vector3 hitPoint)
        {
            if (ViewStatusStore.Instance.isPlay() || ViewStatusStore.Instance.isPause())
            {
                // sceneTypeがsphereのとき
                if (sceneType.Equals("sphere"))
                {
                    // ローカル座標系に変換
                    var dir = gazeSphere.transform.InverseTransformDirection(hitPoint.x/GlobalDefine.SCENE_RADIUS * 2, hitPoint.y/GlobalDefine.SCENE_RADIUS * 2, hitPoint.z/GlobalDefine.SCENE_RADIUS * 2);
                    // positionの変更
                    gazeSphere.transform.localPosition -= dir;
                }
            }
        }

        /**
         * カメラから見たときの注視球の距離で決まる
         */
        private Vector3 getScaleFromDistance()
        {
            // Worked example: a sphere 150 units from the camera gets scale 1.5 on every axis, and
            // one at 50 units gets 0.5, so its on-screen size stays about constant.
            float distance = Vector3.Distance(viveCamera.transform.position, gazeSphere.transform.localPosition);
            var scaleValue = distance * 0.01f;
            return new Vector3(scaleValue, scaleValue, scaleValue);
        }

        private void changeGazeSphereColor()
        {
            var color = gazeSphere.GetComponent<Renderer>().material.GetColor(MainColor);
            // With both eyes active the colour follows the drawing mode: orange for median, green
            // for left, blue for right. With one eye active the colour follows that eye whatever
            // the mode. If nothing matches, the current colour is written back unchanged.
            if (EyeDataStore.Instance.isBothEyeActive())
            {
                if (isMedianDrawing)
                {
                    color = ColorUtils.COLOR_ORANGE;
                }
                else if (isLeftEyeDrawing)
                {
                    color = ColorUtils.COLOR_GREEN;
                }
                else if (isRightEyeDrawing)
                {
                    color = ColorUtils.COLOR_BLUE;
                }
            }
            else if (EyeDataStore.Instance.isOnlyLeftEyeActive())
            {
                color = ColorUtils.COLOR_GREEN;
            }
            else if (EyeDataStore.Instance.isOnlyRightEyeActive())
            {
                color = ColorUtils.COLOR_BLUE;
            }

            // 色変更
            gazeSphere.GetComponent<Renderer>().material.SetColor(MainColor, color);
        }

        public void setAdminGazePointPositionInCanvas(Vector2 pos)
        {
            // The Canvas mapping differs from the Scene mapping only in its coefficients, and it
            // does not activate the point.
            float posX = getXPositionInScreenSpaceOverlayOnCanvas(pos.x);
            float posY = getYPositionInScreenSpaceOverlayOnCanvas(pos.y);
            adminGazePoint.localPosition = new Vector3(posX, posY);
        }

        public void setAdminGazePointPositionInScene(Vector2 pos)
        {
            // Used while playing; unlike the Canvas variant, it also activates the point.
            float posX = getXPositionInScreenSpaceOverlayOnScene(pos.x);
            float posY = getYPositionInScreenSpaceOverlayOnScene(pos.y);
            adminGazePoint.localPosition = new Vector3(posX, posY);
            adminGazePoint.gameObject.SetActive(true);
        }

        // Overlay ver.
        private float getXPositionInScreenSpaceOverlayOnCanvas(float x)
        {
            // Example: x = 0.5 gives 446.7 * 0.5 + 46.9 = 270.25, and x = 0 gives 46.9.
            return 446.7f * x + 46.9f;
        }

        // Overlay ver.
        private float getYPositionInScreenSpaceOverlayOnCanvas(float y)
        {
            // Example: y = 0.5 gives 223.205 - 2.43 = 220.775.
            return 446.41f * y - 2.43f;
        }

        // Overlay ver.
        private float getXPositionInScreenSpaceOverlayOnScene(float x)
        {
            // Example: x = 0.5 gives 226.42 + 33.8 = 260.22.
            return 452.84f * x + 33.8f;
        }

        // Overlay ver.
        private float getYPositionInScreenSpaceOverlayOnScene(float y)
        {
            // Example: y = 0.5 gives 226.6 - 2.43 = 224.17.
            return 453.2f * y - 2.43f;
        }
    }
}
