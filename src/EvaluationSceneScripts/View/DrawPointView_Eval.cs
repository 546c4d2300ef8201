/*
 * Shows and moves two gaze markers, the participant's marker in the evaluation canvas and an admin
 * marker, in response to notifications. It registers in Awake as a listener of both
 * EvaluationViewModel and DrawPointViewModel_Eval, so either can drive it. The participant marker
 * is placed by anchoredPosition, the admin marker by localPosition.
 */
using UnityEngine;
using EvaluationSceneScripts.ViewModel;
using PublicScripts;
using PublicScripts.Store;

namespace EvaluationSceneScripts.View
{
	public class DrawPointView_Eval : PublicScripts.View
	{
		public RectTransform adminGazePoint;
		public GameObject gazePointInEvaluation;

		private EvaluationViewModel evaluationViewModel;
		private DrawPointViewModel_Eval drawPointViewModel;
		// Use this for initialization
		void Awake()
		{
			this.initViewModel();
		}
		
		void Start()
		{
		}
		
		public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
		{
			switch (notiString)
			{
				case "SET_ACTIVE_GAZE_POINT_IN_EVALUATION":
					this.setActiveGazePointInEvaluation((bool) data1);
					break;
				case "SET_POSITION_GAZE_POINT_IN_EVALUATION":
					this.setPositionGazePointInEvaluation((Vector2) data1);
					break;
				case "SET_ACTIVE_GAZE_POINT_ADMIN":
					this.setActiveGazePointAdmin((bool) data1);
					break;
				case "SET_POSITION_GAZE_POINT_ADMIN":
					// The payload must be a boxed Vector3; DrawPointViewModel_Eval sends Vector3
					// values built from converted admin coordinates.
					this.setPositionGazePointAdmin((Vector3) data1);
					break;
			}
		}

		
		private void setActiveGazePointInEvaluation(bool flag)
		{
			this.gazePointInEvaluation.SetActive(flag);
		}

		private void setPositionGazePointInEvaluation(Vector2 pos)
		{
			// GetComponent runs on every position update, and the marker must carry a
			// RectTransform.
			this.gazePointInEvaluation.GetComponent<RectTransform>().anchoredPosition = pos;
		}

		private void setActiveGazePointAdmin(bool flag)
		{
			this.adminGazePoint.gameObject.SetActive(flag);
		}

		private void setPositionGazePointAdmin(Vector3 pos)
		{
			this.adminGazePoint.transform.localPosition = pos;
		}

		public override void initViewModel()
		{
			this.evaluationViewModel = this.findGameObject<EvaluationViewModel>();
			this.addListener(this.evaluationViewModel);
			
			this.drawPointViewModel = this.findGameObject<DrawPointViewModel_Eval>();
			this.addListener(this.drawPointViewModel);
		}
	}
}
