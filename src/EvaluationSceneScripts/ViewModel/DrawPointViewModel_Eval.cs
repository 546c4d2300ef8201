/*
 * Decides which gaze markers are visible and where they go, based on the shared
 * DrawingGazeStatusStore. setDrawing steps the status through a fixed cycle. Per-frame UniRx
 * streams read the status and the latest gaze from GazeReceiverStore, then notify listening views
 * to show, hide and move the participant or admin marker. Admin positions pass through a linear
 * conversion into the admin canvas.
 */
using UnityEngine;
using PublicScripts;
using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;
using EvaluationSceneScripts;

namespace EvaluationSceneScripts.ViewModel
{
	public class DrawPointViewModel_Eval : PublicScripts.ViewModel
	{
		void Awake()
		{
			this.initRxEventOnDrawingGazeStatus();
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{

		}
		
		/// <summary>
		/// Each call advances one step: None, RightGaze, LeftGaze, BothGaze, AdminRightGaze,
		/// AdminLeftGaze, AdminBothGaze, then back to None. A status outside this chain is left
		/// unchanged.
		/// </summary>
		public void setDrawing()
		{
			if (DrawingGazeStatusStore.Instance.isNone())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.RightGaze);
			}
			else if(DrawingGazeStatusStore.Instance.isRightGaze())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.LeftGaze);
			}
			else if(DrawingGazeStatusStore.Instance.isLeftGaze())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.BothGaze);
			}
			else if (DrawingGazeStatusStore.Instance.isBothGaze())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.AdminRightGaze);
			}
			else if (DrawingGazeStatusStore.Instance.isRightGazeOnlyAdmin())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.AdminLeftGaze);
			}
			else if(DrawingGazeStatusStore.Instance.isLeftGazeOnlyAdmin())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.AdminBothGaze);
			}
			else if (DrawingGazeStatusStore.Instance.isBothGazeOnlyAdmin())
			{
				DrawingGazeStatusStore.Instance.setStatus(DrawingGazeStatus.None);
			}

		}
		
		private void setDrawingBtnColor(bool drawFlag)
		{
			this.mainThreadNotify("SET_GAZE_DRAWING_BTN", drawFlag);
		}

		public bool getDrawingFlag()
		{
			return DrawingGazeStatusStore.Instance.isDrawing();
		}

		public void setActiveGazePointInCalibrationCanvas(bool flag)
		{
			this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_EVALUATION",flag);
		}
		
		private void initRxEventOnDrawingGazeStatus()
		{
					
			// Each stream is checked every frame, so visibility notifications repeat each frame
			// while a status holds. AddTo disposes the subscriptions when this GameObject is
			// destroyed.
			this.UpdateAsObservable()
				.Where(_=> DrawingGazeStatusStore.Instance.isNormalDraw())
				.ObserveOnMainThread()
				.Subscribe(_ =>
				{
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_EVALUATION",true);
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN",false);
				}).AddTo(this.gameObject);
			
			this.UpdateAsObservable()
				.Where(_=> DrawingGazeStatusStore.Instance.isAdmin())
				.Subscribe(_ =>
				{
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN",true);
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_EVALUATION",false);
				}).AddTo(this.gameObject);
			
			this.UpdateAsObservable()
				.Where(_=> DrawingGazeStatusStore.Instance.isNone())
				.Subscribe(_ =>
				{
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_IN_EVALUATION",false);
					this.mainThreadNotify("SET_ACTIVE_GAZE_POINT_ADMIN",false);
				}).AddTo(this.gameObject);
			
			
			this.UpdateAsObservable()
				.Where(x => DrawingGazeStatusStore.Instance.isNormalDraw())
				.ObserveOnMainThread()
				.Subscribe(_ =>
				{
					// Sent on every frame of normal drawing, so the participant marker follows the
					// latest gaze without smoothing.
					this.mainThreadNotify("SET_POSITION_GAZE_POINT_IN_EVALUATION",GazeReceiverStore.Instance.getGazePosition());
				})
				.AddTo(this.gameObject);
				
					
			this.UpdateAsObservable()
				.Where(x => DrawingGazeStatusStore.Instance.isAdmin())
				.Subscribe(_ =>
				{
					// The admin stream first converts the gaze to admin canvas coordinates; for
					// example, gaze (0.5, 0.5) becomes (270.25, 220.775).
					Vector3 pos = GazeReceiverStore.Instance.getGazePosition();
					pos = this.calcAdminGazePointPositionInCanvas(pos);
					this.mainThreadNotify("SET_POSITION_GAZE_POINT_ADMIN",pos);
				})
				.AddTo(this.gameObject);
		}
		
		public void setGazePointAnchoredPosition(Vector2 pos)
		{
			
			this.mainThreadNotify("SET_POSITION_GAZE_POINT_IN_EVALUATION",pos);
			
			// Exact comparison: only an x of exactly -999 swaps in OUT_OF_SCREEN, and only for the
			// admin marker; the participant marker has already received pos unchanged.
			if (pos.x.Equals(-999.0f))
			{
				pos = PublicScripts.Utils.Params.OUT_OF_SCREEN;
			}
			this.setAdminGazePointPositionInCanvas(pos);
		}
		
		
		public void setAdminGazePointPositionInCanvas(Vector2 pos)
		{
			var xPos = this.getXPositionInScreenSpaceOverlayOnCanvas(pos.x);
			var yPos = this.getYPositionInScreenSpaceOverlayOnCanvas(pos.y);
			// Same conversion as calcAdminGazePointPositionInCanvas, but sends the result instead
			// of returning it.
			this.mainThreadNotify("SET_POSITION_GAZE_POINT_ADMIN",new Vector3(xPos, yPos));
		}
		
				
		public Vector3 calcAdminGazePointPositionInCanvas(Vector2 pos)
		{
			var xPos = this.getXPositionInScreenSpaceOverlayOnCanvas(pos.x);
			var yPos = this.getYPositionInScreenSpaceOverlayOnCanvas(pos.y);
			return new Vector3(xPos, yPos);
		}
		
		private float getXPositionInScreenSpaceOverlayOnCanvas(float x)
		{
			// Linear map: x = 0 gives 46.9 and x = 1 gives 493.6.
			return 446.7f * x + 46.9f;
		}

		private float getYPositionInScreenSpaceOverlayOnCanvas(float y)
		{
			// Linear map: y = 0 gives -2.43 and y = 1 gives 443.98.
			return 446.41f * y - 2.43f;
		}
	}
}
