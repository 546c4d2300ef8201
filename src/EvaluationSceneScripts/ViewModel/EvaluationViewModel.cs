/*
 * Runs the evaluation step. In Start it asks the view to build nine target circles. When
 * ViewStatusStore switches to Evaluation, it resets the buttons and gaze marker and lays the
 * circles out with a coroutine. While the status stays Evaluation, circleAnimation runs every
 * frame: it hit-tests the gaze against the circles, locks onto the first circle hit, then feeds
 * only that circle smoothed points until they leave its area.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvaluationSceneScripts.Utils;
using PublicScripts;
using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;

namespace EvaluationSceneScripts.ViewModel
{
	public class EvaluationViewModel : PublicScripts.ViewModel
	{
		public GameObject CircleGroup;
		private OffsetCalculator offsetCalculator;
		private DrawPointViewModel_Eval drawPointViewModel;
		private Transform CalibrationCanvas;

		private AnimatingCircle[] animatingCircles;
		/// <summary>
		/// The circle the gaze is locked onto; while it is set, no other circle is tested.
		/// </summary>
		private AnimatingCircle lastSelectedCircle;
		/// <summary>
		/// Holds the previous frame's raw gaze, not the filtered point; setPastPosition can
		/// overwrite it.
		/// </summary>
		private Vector2 pastPosition = new Vector2();

		void Awake()
		{
			this.initGameObject();
			this.DisableCircles();
		}

		// Use this for initialization
		void Start()
		{
			this.initEvaluationCircleGroup();
			this.initDrawCircleOnRx();
			this.initCircleAnimationOnRx();
			this.initEvaluationViewOnRx();
		}

		public void offSetting()
		{
			this.mainThreadNotify("SET_EVALUTATION_BTN",false);
		}
		
		private void initGameObject()
		{
			this.offsetCalculator = this.findGameObject<OffsetCalculator>();
			this.drawPointViewModel = this.findGameObject<DrawPointViewModel_Eval>();
		}

		private void initEvaluationCircleGroup()
		{
			this.mainThreadNotify("INIT_CIRCLE_GROUP_EVALUATION");
		}
		
		private void EnableCircles()
		{
			var circleRadius = PublicScripts.Utils.Params.CALIBRATION_CIRCLE_RADIUS_BIG;
			var areaRadius = PublicScripts.Utils.Params.CALIBRATION_RADIUS * 4f * PublicScripts.Utils.Params.RADIUS_RATIO;

			var xOffset = this.offsetCalculator.getXOffset();
			var yOffset = this.offsetCalculator.getYOffset();

			// Offsets are scaled by 4 to match the gaze points, which circleAnimation also
			// multiplies by 4.
			this.StartCoroutine(DrawCirclesOnCircle(circleRadius, areaRadius, xOffset * 4, yOffset * 4));
		}

		private IEnumerator DrawCirclesOnCircle(float circleRadius, float areaRadius, float xOffset,float yOffset)
		{
			this.notify("SET_ACTIVE_CIRCLE_GROUP_EVALUATION", true);
			
			// Polls once per frame until the instantiated circles exist, relying on DisableCircles
			// having left an empty, non-null array.
			while (this.animatingCircles.Length == 0)
			{
				this.animatingCircles = FindObjectsOfType(typeof(AnimatingCircle)) as AnimatingCircle[];
				yield return null;
			}
			
			float inverseRootTwo = 1f / Mathf.Sqrt(2f);

			// The center plus eight points on the unit circle at 45° steps, ordered row by row
			// from bottom-left. With areaRadius 100 and no offset, index 2 lands at about (70.7,
			// -70.7).
			float[,] coords = {
				{-inverseRootTwo, -inverseRootTwo},
				{0f, -1f},
				{inverseRootTwo, -inverseRootTwo},
				{-1f, 0f},
				{0f, 0f},
				{1f, 0f},
				{-inverseRootTwo, inverseRootTwo},
				{0f, 1f},
				{inverseRootTwo, inverseRootTwo}
			};

			for (int i = 0; i < 9; i++)
			{
				AnimatingCircle animatingCircle = this.animatingCircles[i];
				animatingCircle.GetComponent<RectTransform>().anchoredPosition3D = 
					new Vector3(coords[i, 0] * areaRadius + xOffset, coords[i, 1] * areaRadius + yOffset, 0);
				animatingCircle.GetComponent<RectTransform>().sizeDelta = new Vector2(circleRadius * 2, circleRadius * 2);
				// Must follow the size and position writes, because UpdatePosition caches the
				// center and hit radius from the RectTransform.
				animatingCircle.UpdatePosition();
			}

		}
		
		private void circleAnimation()
		{
			Vector2 gazePoint = GazeReceiverStore.Instance.getGazePosition();

			if(animatingCircles != null)
			{
				var filtered_point = new Vector2(x: 0, y: 0);
				// Smoothing applies only once a circle is selected. SetPosition stops that
				// circle's animation itself when the point leaves, so clearing the reference is
				// enough.
				if (lastSelectedCircle != null)
				{
					// フィルタを通して平滑化
					filtered_point = lastSelectedCircle.GetFilteredPoint(pastPosition, gazePoint);
					// 選択しているサークルの内部にいるかどうか判定し，いないならnull
					if (!lastSelectedCircle.SetPosition(filtered_point * 4f))
					{
						lastSelectedCircle = null;
					}
				}
				else
				{
					// 現在の視線が円の中にあるか確認
					// あるならアニメーション再生
					foreach (var animatingCircle in animatingCircles)
					{
						// The first circle in array order whose area contains the gaze wins;
						// misses leave idle circles unchanged.
						if (animatingCircle.SetPosition(gazePoint * 4f))
						{
							lastSelectedCircle = animatingCircle;
							break;
						}
					}
				}
			}
			
			// Stored unfiltered, so the next frame's filter blends from this raw point.
			pastPosition = gazePoint;
		}

		public void DisableCircles()
		{
			animatingCircles = new AnimatingCircle[0]; // 残りの処理で数を見るのでこの1文は削除しちゃダメ
			this.notify("SET_ACTIVE_CIRCLE_GROUP_EVALUATION", false);
		}
		
		public void setPastPosition(Vector2 pos)
		{
			pastPosition = pos;
		}
		
		/*outside method*/

		private void initDrawCircleOnRx()
		{
		}

		private void initCircleAnimationOnRx()
		{
			// Fires every frame, but only while the status is Evaluation.
			this.UpdateAsObservable()
				.Where(_ => ViewStatusStore.Instance.isEvaluation())
				.Subscribe(_ =>
				{
					this.circleAnimation();
				}).AddTo(gameObject);
		}

		private void initEvaluationViewOnRx()
		{
			// ReactiveProperty delivers its current value on subscription, so a status already set
			// to Evaluation before Start still runs this block.
			ViewStatusStore.Instance.status
				.Where(status => status.Equals(ViewStatus.Evaluation))
				.Subscribe(_=>
				{
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_EVALUATION",false);
					this.mainThreadNotify("SET_CALIBRATION_BTN",false);
					this.mainThreadNotify("SET_EVALUTATION_BTN",true);
					this.EnableCircles();
				}).AddTo(gameObject);
		}
	}
}
