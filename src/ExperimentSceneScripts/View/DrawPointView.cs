/*
 * Places two gaze markers from notifications sent by the DrawPointViewModel: a marker inside the
 * scene and a UI marker on an admin canvas. Keys show or hide each marker and move it, and for the
 * scene marker they also turn it to face the camera and rescale it by distance. Camera position
 * and field of view come from the ViveCameraStore singleton. Awake caches the admin canvas
 * RectTransform that admin placement reads, so AdminGazeCanvas must be assigned before Awake.
 */
using UnityEngine;
using ExperimentSceneScripts.ViewModel;
using UnityEngine.UI;

namespace ExperimentSceneScripts.View
{
    public class DrawPointView : PublicScripts.View
    {

        public GameObject gazePointInScenario;
        public RectTransform adminGazePoint;

        public GameObject AdminGazeCanvas;
        private RectTransform adminGazeCanvasRectTransform;

        private DrawPointViewModel drawPointViewModel;


        private void Awake()
        {
            initViewModel();
            adminGazeCanvasRectTransform = AdminGazeCanvas.GetComponent<RectTransform>();
        }

        private void Start()
        {
            
        }

        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "SET_ACTIVE_GAZE_POINT_IN_SCENARIO":
                    setActiveGazePointInScenario((bool)data1);
                    break;
                case "SET_POSITION_GAZE_POINT_IN_SCENARIO":
                    setPositionGazePointInScenario((Vector3)data1);
                    break;
                case "SET_POSITION_GAZE_POINT_INVERSE_IN_SCENARIO":
                    setPositionGazePointInverseInScenario((Vector3)data1, (Vector3)data2);
                    break;
                case "SET_SCALE_GAZE_POINT_IN_SCENARIO":
                    setScaleGazePointInScenario();
                    break;
                case "SET_ACTIVE_GAZE_POINT_ADMIN":
                    setActiveGazePointAdmin((bool)data1);
                    break;
                case "SET_POSITION_GAZE_POINT_ADMIN":
                    setPositionGazePointAdmin((Vector3)data1);
                    break;
            }
        }


        private void setActiveGazePointInScenario(bool flag)
        {
            gazePointInScenario.SetActive(flag);
        }

        private void setPositionGazePointInScenario(Vector3 pos)
        {
            gazePointInScenario.transform.localPosition = pos;
        }

        /// <summary>
        /// The marker sits at 99% of the hit point's coordinates, e.g. (0, 0, 10) becomes (0, 0,
        /// 9.9), slightly toward the parent's origin; localPosition is set first because the look
        /// direction below reads the updated world position.
        /// </summary>
        private void setPositionGazePointInverseInScenario(Vector3 calcPos, Vector3 hitPoint)
        {
            gazePointInScenario.transform.localPosition = hitPoint * 0.99f;

            // Turns the marker's forward axis from the marker toward the camera, with world up as
            // the roll reference.
            Quaternion lookRotation = Quaternion.LookRotation(Singleton<ViveCameraStore>.Instance.getPosition() - gazePointInScenario.transform.position, Vector3.up);

            gazePointInScenario.transform.rotation = lookRotation;
        }

        /// <summary>
        /// Scale changes only when SET_SCALE_GAZE_POINT_IN_SCENARIO arrives, so later moves do not
        /// rescale the marker by themselves.
        /// </summary>
        private void setScaleGazePointInScenario()
        {
            gazePointInScenario.transform.localScale = getScaleFromDistance();
        }

        private void setActiveGazePointAdmin(bool flag)
        {
            adminGazePoint.gameObject.SetActive(flag);
        }

        /// <summary>
        /// Each axis multiplies the scaled screen coordinate by the canvas size and by tan of half
        /// the camera's fieldOfView; with 60°, tan 30° ≈ 0.577, so x = 0.5 on a 1000-wide canvas
        /// gives 0.5 × 1000 × 0.577 ≈ 288.7, and the same factor is used for y.
        /// </summary>
        private void setPositionGazePointAdmin(Vector3 scaledScreenPosition)
        {
            float fovInDegrees = Singleton<ViveCameraStore>.Instance.getCamera().fieldOfView;
            float GazeCanvasX = scaledScreenPosition.x * adminGazeCanvasRectTransform.sizeDelta.x * Mathf.Tan((fovInDegrees) / 2 * Mathf.Deg2Rad);
            float GazeCanvasY = scaledScreenPosition.y * adminGazeCanvasRectTransform.sizeDelta.y * Mathf.Tan((fovInDegrees) / 2 * Mathf.Deg2Rad);

            adminGazePoint.localPosition = new Vector3(GazeCanvasX, GazeCanvasY);
        }

        public override void initViewModel()
        {
            drawPointViewModel = findGameObject<DrawPointViewModel>();
            addListener(drawPointViewModel);
        }

        /// <summary>
        /// Scale grows linearly at 1% of the distance on every axis, so a marker 5 units away gets
        /// 0.05; the distance pairs the camera's world position with the marker's local position.
        /// </summary>
        private Vector3 getScaleFromDistance()
        {
            //distance from gaze pointer to head
            float distance= Vector3.Distance(Singleton<ViveCameraStore>.Instance.getPosition(), gazePointInScenario.transform.localPosition);
            float scale = distance * 0.01f;
            return new Vector3(scale, scale, scale);
        }
    }
}
