/*
 * Builds and toggles the group of evaluation target circles on notifications from
 * EvaluationViewModel, which it registers with in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using EvaluationSceneScripts.ViewModel;
using PublicScripts;
using PublicScripts.Store;

namespace EvaluationSceneScripts.View
{
	public class EvaluationView : PublicScripts.View
	{
		private EvaluationViewModel evaluationViewModel;
		public GameObject circleGroup;

		void Awake()
		{
			this.initViewModel();
			this.initCanvas();
		}
		
		void Start()
		{
		}

		public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
		{
			switch (notiString)
			{
				case "INIT_CIRCLE_GROUP_EVALUATION":
					this.initEvaluationCircleGroup();
					break;
				case "SET_ACTIVE_CIRCLE_GROUP_EVALUATION":
					this.setActiveCircleGroup((bool) data1);
					break;
			}
		}

		private void initEvaluationCircleGroup()
		{
			// Creates nine TargetCircle_Eval copies, matching the nine positions that
			// EvaluationViewModel.DrawCirclesOnCircle assigns; each further notification adds nine
			// more.
			for (int i = 0; i < 9; i++)
			{
				var obj = Instantiate(this.findResources<GameObject>("TargetCircle/TargetCircle_Eval"));
				if (obj != null)
				{
					// worldPositionStays false, so each circle keeps its prefab-local layout under
					// circleGroup.
					obj.transform.SetParent(this.circleGroup.transform, false);
				}
			}
		}
		
		private void setActiveCircleGroup(bool flag)
		{
			// Skips when circleGroup is unassigned.
			if (this.circleGroup != null)
			{
				this.circleGroup.SetActive(flag);
			}
		}

		public override void initViewModel()
		{
			this.evaluationViewModel = this.findGameObject<EvaluationViewModel>();
			this.addListener(this.evaluationViewModel);
		}
		
		private void initCanvas()
		{
			
		}
	}
}
