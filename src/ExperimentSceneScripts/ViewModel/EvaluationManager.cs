/*
 * Runs the evaluation view that follows calibration. Start creates nine target circles; they are
 * then laid out on a ring around the scene centre and highlighted as the gaze point moves over
 * them. Update watches isCalibrationFinished. On the first such frame after an admin-button
 * calibration, it hides the calibration point and lays out the circles once, guarded by
 * isTestMode; on each later frame it runs CircleAnimation. The turn-on and turn-off methods toggle
 * the calibration canvas, the flags and the View's buttons, and call CalibrationManager so that
 * the calibration and evaluation views exclude each other.
 */
using System;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExperimentSceneScripts.ViewModel
{
    /// <summary>
    /// Evaluationに関する機能群を実装した
    /// Viewのコンポーネントにメッセージを送信する
    /// データ取得に際し、Storeにアクセスする可能性あり
    /// </summary>
    public class EvaluationManager : PublicScripts.ViewModel
    {
        CalibrationClient calibrationClient;
        CalibrationManager calibrationManager;
        OffsetCalculator offsetCalculator;
        ExperimentManager experimentManager;

        /// <summary>
        /// The circles CircleAnimation searches. It is null before the first layout and an empty
        /// array after DisableCircles.
        /// </summary>
        private AnimatingCircle[] animating_circles;
        /// <summary>
        /// The circle locked to the gaze. It is kept across frames until its SetPosition returns
        /// false.
        /// </summary>
        private AnimatingCircle last_selected_circle;
        /// <summary>
        /// The previous frame's gaze position, passed to the circle filter together with the
        /// current one.
        /// </summary>
        private Vector2 pastPosition;

        public GameObject circleGroup;
        GameObject CalibrationCanvas;

        public bool isEvaluationView { get; set; }
        public bool isCalibrationFinished { get; set; }
        /// <summary>
        /// Set outside this class. CircleAnimation re-checks the circles only on frames where it is
        /// true, and it clears the flag.
        /// </summary>
        public bool isPointMoved { get; set; }

        /// <summary>
        /// One-shot guard, so the layout in Update happens once per evaluation start.
        /// </summary>
        bool isTestMode { get; set; }

        private void Awake()
        {
            calibrationManager = findGameObject<CalibrationManager>();
            offsetCalculator = findGameObject<OffsetCalculator>();
            CalibrationCanvas = findGameObject("CalibrationCanvas");
            experimentManager = findGameObject<ExperimentManager>();
        }


        private void Start()
        {
            // The nine circles must exist under circleGroup before DisableCircles hides the group.
            setTestCircle();
            DisableCircles();
        }

        private void Update()
        {
            // True on one frame only: isTestMode is set inside, and only evaluationOnSetting,
            // evaluationOffSetting and resetParams clear it.
            if (isCalibrationFinished && !isTestMode)
            {
                if (calibrationClient.calibrationType.Equals(CalibrationStartType.AdminBtn))
                {
                    calibrationClient.setCalibrationPointActive(false);
                    isTestMode = true;
                    EnableCircles();
                }
            }

            if (isCalibrationFinished)
            {
                if (calibrationClient.calibrationType.Equals(CalibrationStartType.AdminBtn))
                {
                    CircleAnimation();
                }
            }
            // This runs after the uses above. calibrationClient must already be set by then, which
            // evaluationOnSetting requires anyway before isCalibrationFinished can become true.
            checkEyeType();
        }

        private void checkEyeType()
        {
            if (EyeDataStore.Instance.eyeTypeChangeFlag)
            {
                if (EyeDataStore.Instance.isOneEye())
                {
                    calibrationClient = findGameObject<OneEyeCalibrationClient>(); 
                }
                else if (EyeDataStore.Instance.isTwoEyes())
                {
                    calibrationClient = findGameObject<TwoEyesCalibrationClient>();
                }
            }

        }

        public void EnableCircles()
        {
            float circle_radius = Params.CALIBRATION_CIRCLE_RADIUS_BIG;
            // 円のサイズ
            float area_radius = Params.CALIBRATION_RADIUS * 4 * Params.RADIUS_RATIO;

            // シーンの中心位置を取得
            float x_offset = offsetCalculator.getXOffset();
            float y_offset = offsetCalculator.getYOffset();

            // 表示される9点分の座標
            DrawCirclesOnCircle(circle_radius, area_radius, x_offset * 4, y_offset * 4);
        }

        public void DrawCirclesOnCircle(float circleRadius, float areaRadius, float xOffset, float yOffset)
        {
            // FindObjectsOfType returns only active objects, so the group must be active before
            // the search. With fewer than nine circles found, the loop throws
            // IndexOutOfRangeException.
            circleGroup.SetActive(true);

            //show on off circuling circles
            animating_circles = FindObjectsOfType(typeof(AnimatingCircle)) as AnimatingCircle[];
            float sq2 = 1f / Mathf.Sqrt(2f);
            // A 3x3 grid in row order. The corners sit at 1/√2, so all eight outer points lie on a
            // circle of radius areaRadius, and index 4 is the centre. With areaRadius 100 and zero
            // offsets, index 2 lands at (70.7, -70.7) and index 5 at (100, 0).
            float[,] mult = new float[,] { { -sq2, -sq2 }, { 0f, -1f }, { sq2, -sq2 }, { -1f, 0f }, { 0f, 0f }, { 1f, 0, }, { -sq2, sq2 }, { 0f, 1f }, { sq2, sq2 } };
            
            for (int i = 0; i < 9; i++)
            {
                var circle = animating_circles[i];
                // 画面の表示位置（lx, ly）
                circle.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(mult[i, 0] * areaRadius + xOffset, mult[i, 1] * areaRadius + yOffset, 0);
                // 画面のサイズ（sx, sz）
                circle.GetComponent<RectTransform>().sizeDelta = new Vector2(circleRadius * 2f, circleRadius * 2f);
                circle.UpdatePosition();
            }
        }

        public void CircleAnimation()
        {
            // Read on every frame, whether or not the selection below runs.
            Vector2 pos = calibrationClient.getGazePointPosition();

            if (animating_circles != null)
            {
                if (isPointMoved)
                {
                    isPointMoved = false;
                    Vector2 filteredPoint = new Vector2(0f, 0f);

                    if (last_selected_circle != null)
                    {
                        // Locked path: the filtered point drives the lock check and the
                        // calibration gaze point. The lock is released once the circle rejects the
                        // scaled point.
                        filteredPoint = last_selected_circle.GetFilteredPoint(pastPosition, pos);
                        if (!last_selected_circle.SetPosition(filteredPoint * 4))
                        {
                            last_selected_circle = null;
                        }
                        calibrationClient.setGazePointPosition(filteredPoint);
                    }
                    else
                    {
                        // Unlocked path: the first circle in array order that accepts the scaled
                        // raw position becomes the locked circle.
                        foreach (AnimatingCircle circle in animating_circles)
                        {
                            if (circle.SetPosition(pos * 4))
                            {
                                filteredPoint = circle.GetFilteredPoint(pastPosition, pos);
                                last_selected_circle = circle;
                                calibrationClient.setGazePointPosition(filteredPoint);
                                break;
                            }
                        }
                    }
                }
            }

            // On every frame the raw position goes to the anchored gaze point, and pastPosition is
            // updated even when no selection ran.
            calibrationClient.setGazePointAnchoredPosition(pos);
            pastPosition = pos;
        }

        public void DisableCircles()
        {
            // An empty array rather than null, so CircleAnimation still enters its branch, but its
            // search loop finds nothing.
            animating_circles = new AnimatingCircle[0];
            circleGroup.SetActive(false);
        }


        public void turnOnEvaluationViewAdmin()
        {
            // Setting the type first makes Update take the admin-button path once
            // isCalibrationFinished is set.
            calibrationClient.calibrationType = CalibrationStartType.AdminBtn;
            turnOnEvaluationView();
        }

        public void turnOnEvaluationView()
        {
            evaluationOnSetting();
            // Runs after evaluationOnSetting and clears the calibration flags and texts. It does
            // not touch the canvas, so the canvas stays active.
            calibrationManager.calibrationOffSetting();

            mainThreadNotify("SET_CALIBRATION_BTN", false);
            mainThreadNotify("SET_EVALUTATION_BTN", isEvaluationView);
        }

        public void turnOffEvaluationView()
        {
            evaluationOffSettingAdmin();
            mainThreadNotify("SET_EVALUTATION_BTN", isEvaluationView);
        }

        private void evaluationOnSetting()
        {
            CalibrationCanvas.SetActive(true);
            isEvaluationView = true;
            // Marking calibration finished starts the test mode in Update. Resetting isTestMode
            // forces a fresh circle layout.
            isCalibrationFinished = true;
            isTestMode = false;
            calibrationClient.setMsgTextActive(false);
            calibrationClient.setLogoImageActive(false);
            calibrationClient.setGazePointActive(false);
        }

        public void evaluationOffSettingAdmin()
        {
            // The base off-setting hides the message and the logo; the admin variant shows them
            // again afterwards.
            evaluationOffSetting();
            calibrationClient.setMsgTextActive(true);
            calibrationClient.setLogoImageActive(true);
        }

        public void evaluationOffSetting()
        {
            CalibrationCanvas.SetActive(false);
            // Clearing both flags stops the circle animation in Update. CalibrationManager also
            // calls this when calibration starts.
            isEvaluationView = isCalibrationFinished = false;
            isTestMode = false;
            calibrationClient.setMsgTextActive(false);
            calibrationClient.setLogoImageActive(false);
        }

        private void setTestCircle()
        {
            for (int j = 0; j < 9; j++)
            {
                // The as-cast gives null when the loaded resource is not a GameObject, and that
                // circle is skipped. SetParent with false keeps the prefab's local layout values.
                var setcircle = Instantiate(Resources.Load("TargetCircle")) as GameObject;
                if (setcircle != null)
                {
                    setcircle.transform.SetParent(circleGroup.transform, false);
                }
            }
        }

        /// <summary>
        /// Clears the flags only; the canvas and the circles keep their current state.
        /// </summary>
        public void resetParams()
        {
            isTestMode = false;
            isCalibrationFinished = false;
            isPointMoved = false;
        }

        public void setPastPosition(Vector2 pos)
        {
            pastPosition = pos;
        }
    }
}
