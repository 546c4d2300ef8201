using System;
using PublicScripts.Store;
using UniRx;
using UnityEngine;

/// <summary>
/// 視線入力プログラムの状態を保持するストア．
/// このストアの状態は各種Modelが保持するReactivePropertyによって更新する．
/// </summary>
namespace PublicScripts.Store
{
	/// <summary>
	/// Holds the viewer's overall state in one ReactiveProperty that every other part reads and
	/// writes through the methods below.
	/// </summary>
	public class ViewStatusStore : Singleton<ViewStatusStore>
	{
		public ReactiveProperty<ViewStatus> status;
		private SocketHandler socketHandler;

		private void Awake()
		{
			this.socketHandler = this.findGameObject<SocketHandler>();
			// Created in Awake so other scripts can subscribe or read it in their own Start
			// without seeing null.
			this.status = new ReactiveProperty<ViewStatus>(ViewStatus.DummyStatus);
		}

		private void Start()
		{
			// Breadcrumbs are recorded only when the value actually changes, so repeated setStatus
			// calls with the same state add nothing.
			this.status
				.DistinctUntilChanged()
				.Subscribe(s =>
				{
					SentryManager.AddClassName(nameof(ViewStatusStore))
						.AddMethodName("setStatus")
						.AddMessage("viewState:" + s)
						.AddBreadcrumb();
				}).AddTo(this.gameObject);
			
			// Unlike the breadcrumb stream this one has no DistinctUntilChanged, so the socket is
			// told of every assignment, including the initial DummyStatus and repeats. A restarted
			// experiment scene brings a new SocketHandler, which is looked up again (none while it is away).
			this.status.Subscribe(s => (socketHandler = socketHandler ? socketHandler : this.findGameObject<SocketHandler>())?.updateStatus(s)).AddTo(this.gameObject);
		}

		public void setStatus(ViewStatus s) => this.status.Value = s;

		/// <summary>
		/// Any reason other than the three known strings falls back to a plain Pause; the match is
		/// exact and case-sensitive.
		/// </summary>
		public void setPause(string reason)
		{
			switch (reason)
			{
				case "eyeTracking":
					this.setStatus(ViewStatus.Pause_eyeTrackingError);
					break;
				case "cameraStream":
					this.setStatus(ViewStatus.Pause_cameraStreamError);
					break;
				case "vrHmd":
					this.setStatus(ViewStatus.Pause_vrHmdError);
					break;
				default:
					this.setStatus(ViewStatus.Pause);
					break;
			}
		}

		public ViewStatus getStatus() => this.status.Value;

		public bool isPlay() => this.status.Value.Equals(ViewStatus.Play);

		/// <summary>
		/// True while a scenario is running, whether playing or paused for any reason.
		/// </summary>
		public bool isPlayScenario() => this.getStatus().Equals(ViewStatus.Play) ||
		                                this.getStatus().Equals(ViewStatus.Pause) ||
		                                this.getStatus().Equals(ViewStatus.Pause_cameraStreamError) ||
		                                this.getStatus().Equals(ViewStatus.Pause_eyeTrackingError) ||
		                                this.getStatus().Equals(ViewStatus.Pause_vrHmdError);

		public bool isPause() => this.status.Value.Equals(ViewStatus.Pause);

		public bool isScenarioReady() => this.status.Value.Equals(ViewStatus.ScenarioReady);

		public bool isLowFPS() => this.status.Value.Equals(ViewStatus.LowFPS);


		/// <summary>
		/// States from which the viewer has to start over.
		/// </summary>
		public bool isRestart() => this.status.Value.Equals(ViewStatus.AuthenticationError) ||
		                           this.status.Value.Equals(ViewStatus.EnrollExpired) ||
		                           this.status.Value.Equals(ViewStatus.EnrollError) ||
		                           this.status.Value.Equals(ViewStatus.ScenarioLoadError);

		/// <summary>
		/// From the request (CalibrationCanvasViewOnReady, before the calibration scene is up) to the
		/// end of the run; CalibrationStartFail counts too, so isStatusNotCalibration is false after
		/// a failed start.
		/// </summary>
		public bool isCalibration() => this.status.Value.Equals(ViewStatus.CalibrationCanvasViewOnReady) ||
		                               this.status.Value.Equals(ViewStatus.CalibrationCanvasViewOn) ||
		                               this.status.Value.Equals(ViewStatus.CalibrationStartFail) ||
		                               this.status.Value.Equals(ViewStatus.Calibrationing);

		public bool isCalibrationCanvasViewOn() => this.status.Value.Equals(ViewStatus.CalibrationCanvasViewOn);

		public bool isCalibrationing() => this.status.Value.Equals(ViewStatus.Calibrationing);

		public bool isStatusNotCalibration() => !this.isCalibration();

		public bool isEvaluation() => this.getStatus().Equals(ViewStatus.Evaluation);
	}
}
