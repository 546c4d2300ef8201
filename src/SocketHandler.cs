/*
 * Connects the app to a Socket.IO server and turns server events into view-model calls.
 * startEnrollSocket opens a socket for the enrollment phase. startSocket opens the main socket,
 * which reacts to scenario changes, pause, resume and test start. Both methods first disconnect
 * any earlier sockets and send the session cookie. The event handlers pass their work to Unity's
 * main thread by queuing one-shot coroutines through UniRx's MainThreadDispatcher; each main_
 * method makes one call and yields once. The two controlled-destroy flags separate planned
 * disconnects from unexpected ones, which are shown through entrypointViewModel.errorMsg. Status
 * changes go back to the server through updateStatus.
 */
using Socket.Quobject.SocketIoClientDotNet.Client;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using PublicScripts;
using PublicScripts.Utils;
using PublicScripts.Store;
using ExperimentSceneScripts.View;
using ExperimentSceneScripts.ViewModel;
using ExperimentSceneScripts.Utils;
using IoSocket = Socket.Quobject.SocketIoClientDotNet.Client.Socket;

public class SocketHandler : PublicScripts.MonoBehaviourWrapper
{

	private HttpManager httpManager;
	private EntrypointViewModel entrypointViewModel;
	private Cookies cookies;
	private DataPlayViewModel dataPlayViewModel;
	private DataSendViewModel dataSendViewModel;
	private ExperimentSceneScripts.Utils.Utils utils;


	private string socketToken;
	private string socketUrl;
	private int socketPort;
	/// <summary>
	/// enrollSocket serves only the enrollment phase and socket only the main phase. Each call of
	/// either start method disconnects both before creating its own socket.
	/// </summary>
	private IoSocket enrollSocket;
	private IoSocket socket;
	/// <summary>
	/// Rebuilt by initAuthCookie on each start, so it holds just the current session cookie under
	/// connect.sid.
	/// </summary>
	private Dictionary<string, string> authCookie = new Dictionary<string, string>();
	private bool isEnrollSocketControledDestroy = false; // 意図したDestroyでtrue. OnDestory時のDisconnectで問題を避ける
	private bool isSocketControledDestroy = false; // 意図したDestroyでtrue. OnDestory時のDisconnectで問題を避ける

	private int reconnectAttempCount = 0;

	/// <summary>
	/// The last status logged by main_updateStatus. Because it starts as DummyStatus, the first
	/// status other than DummyStatus produces a breadcrumb.
	/// </summary>
	private ViewStatus prevStatus = ViewStatus.DummyStatus;

	/// <summary>
	/// Resolves the view models and managers that the handlers call. These references must be set
	/// before either socket is started.
	/// </summary>
	private void Awake()
	{
		dataPlayViewModel = this.findGameObject<DataPlayViewModel>();
		entrypointViewModel = this.findGameObject<EntrypointViewModel>();
		httpManager = this.findGameObject<HttpManager>();
		cookies = this.findGameObject<Cookies>();
		utils = this.findGameObject<ExperimentSceneScripts.Utils.Utils>();
		dataSendViewModel = this.findGameObject<DataSendViewModel>();
	}

	/// <summary>
	/// Disconnects both sockets so they do not outlive this object, as a planned disconnect.
	/// </summary>
	private void OnDestroy()
	{
		// The flags are set before Disconnect so the EVENT_DISCONNECT handlers treat the resulting
		// disconnect as planned and skip the error report.
		isEnrollSocketControledDestroy = true;
		isSocketControledDestroy = true;
		if (enrollSocket != null)
		{
			enrollSocket.Disconnect();
		}
		if (socket != null)
		{
			socket.Disconnect();
		}
	}

	/// <summary>
	/// Disconnects any leftover sockets, then clears both flags so that a later unexpected
	/// disconnect of the new sockets is reported again. The socket fields are not cleared here;
	/// each start method overwrites only the field it creates.
	/// </summary>
	public void socketInitialize()
	{
		if (enrollSocket != null)
		{
			SentryManager.AddClassName("SocketHandler").AddMethodName("socketInitialize").AddMessage("enrollSocket Disconnect").AddBreadcrumb();
			enrollSocket.Disconnect();
		}
		if (socket != null)
		{
			SentryManager.AddClassName("SocketHandler").AddMethodName("socketInitialize").AddMessage("socket Disconnect").AddBreadcrumb();
			socket.Disconnect();
		}
		isEnrollSocketControledDestroy = false;
		isSocketControledDestroy = false;
	}

	/// <summary>
	/// Clear comes first because Dictionary.Add throws on a duplicate key, which would happen on
	/// the second start without it.
	/// </summary>
	private void initAuthCookie()
	{
		authCookie.Clear();
		authCookie.Add("connect.sid", cookies.GetSessionCookie());
	}

	/// <summary>
	/// Each main_ coroutine wraps a single call so that MainThreadDispatcher.SendStartCoroutine can
	/// run it on the main thread, and it finishes after one yield.
	/// </summary>
	public IEnumerator main_startNotConfiremEnroll()
	{
		entrypointViewModel.startNotConfiremEnroll();
		yield return null;
	}

	public IEnumerator main_startAuthentication()
	{
		entrypointViewModel.startAuthentication();
		yield return null;
	}

	public IEnumerator main_errorReport(string msg)
	{
		entrypointViewModel.errorMsg(msg);
		yield return null;
	}

	public IEnumerator main_startGetScenario()
	{
		entrypointViewModel.startGetScenario();
		yield return null;
	}

	IEnumerator main_startGetScenarioForce()
	{
		entrypointViewModel.startGetScenarioForce();
		yield return null;
	}

	public IEnumerator main_startTest()
	{
		entrypointViewModel.startExperiment();
		yield return null;
	}

	public IEnumerator main_experimentPause()
	{
		dataPlayViewModel.experimentPause(null);
		yield return null;
	}

	public IEnumerator main_experimentPlayFromTime()
	{
		dataPlayViewModel.experimentPlayFromTime();
		yield return null;
	}

	/// <summary>
	/// Enrollment flow: on connect, the view model starts the not-confirmed enrollment step.
	/// enrollSuccess moves on to authentication and enrollExpired reports an error, and both mark
	/// the coming disconnect as planned.
	/// </summary>
	public void startEnrollSocket()
	{
		SentryManager.sendMessage("[SocketManager][startEnrollSocket] Start");
		SentryManager.AddClassName("SocketHandler").AddMethodName("startEnrollSocket").AddMessage("Start").AddBreadcrumb();
		socketInitialize();
		socketUrl = Params.socketUrlAddress;
		initAuthCookie();

		IO.Options opt = new IO.Options
		{
			Cookies = authCookie
		};

		// The path /socket is appended to the configured address; startSocket uses the same
		// endpoint.
		enrollSocket = IO.Socket(socketUrl + "/socket", opt);

		enrollSocket.On(IoSocket.EVENT_CONNECT, () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendMessage("[SocketManager][startEnrollSocket] EVENT_CONNECT"));
			SentryManager.AddClassName("SocketHandler").AddMethodName("startEnrollSocket").AddMessage("EVENT_CONNECT").AddBreadcrumb();
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_startNotConfiremEnroll());
		});
		enrollSocket.On(IoSocket.EVENT_DISCONNECT, () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendMessage("[SocketManager][startEnrollSocket] EVENT_DISCONNECT"));
			SentryManager.AddClassName("SocketHandler").AddMethodName("startEnrollSocket").AddMessage("EVENT_DISCONNECT").AddBreadcrumb();
			// After enrollSuccess or enrollExpired the flag is true, so a later disconnect of the
			// enrollment socket is not shown as an error.
			if (!isEnrollSocketControledDestroy)
			{
				UniRx.MainThreadDispatcher.SendStartCoroutine(main_errorReport("Error_EnrollSocket_EVENT_DISCONNECT"));
			}
		});
		// A failed connection attempt is sent to Sentry as an error and is also shown as an error
		// message.
		enrollSocket.On(IoSocket.EVENT_CONNECT_ERROR, () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendError("[SocketManager][startEnrollSocket] EVENT_CONNECT_ERROR"));
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_errorReport("Error_EnrollSocket_EVENT_CONNECT_ERROR"));
		});

		// ユーザー登録が完了した時
		enrollSocket.On("enrollSuccess", () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendMessage("[SocketManager][startEnrollSocket] enrollSuccess"));
			SentryManager.AddClassName("SocketHandler").AddMethodName("startEnrollSocket").AddMessage("enrollSuccess").AddBreadcrumb();
			isEnrollSocketControledDestroy = true;
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_startAuthentication());
		});

		// ユーザー登録が期限切れした時
		enrollSocket.On("enrollExpired", () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendMessage("[SocketManager][startEnrollSocket] enrollExpired"));
			SentryManager.AddClassName("SocketHandler").AddMethodName("startEnrollSocket").AddMessage("enrollExpired").AddBreadcrumb();
			isEnrollSocketControledDestroy = true;
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_errorReport("Error_Enroll_Expired"));
		});
	}

	/// <summary>
	/// Main flow: on connect the scenario is fetched, and the handlers below act on server commands
	/// according to the current ViewStatus.
	/// </summary>
	public void startSocket()
	{
		SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("Start").AddBreadcrumb();
		socketInitialize();
		socketUrl = Params.socketUrlAddress;
		initAuthCookie();

		IO.Options opt = new IO.Options
		{
			Cookies = authCookie
		};
		socket = IO.Socket(socketUrl + "/socket", opt);

		socket.On(IoSocket.EVENT_CONNECT, () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendMessage("[SocketManager][startSocket] EVENT_CONNECT"));
			SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("EVENT_CONNECT").AddBreadcrumb();
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_startGetScenario());
		});
		socket.On(IoSocket.EVENT_DISCONNECT, () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendMessage("[SocketManager][startSocket] EVENT_DISCONNECT"));
			SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("EVENT_DISCONNECT").AddBreadcrumb();
			if (!isSocketControledDestroy)
			{
				UniRx.MainThreadDispatcher.SendStartCoroutine(main_errorReport("Error_Socket_EVENT_DISCONNECT"));
			}
		});
		socket.On(IoSocket.EVENT_CONNECT_ERROR, () => {
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_sendError("[SocketManager][startSocket] EVENT_CONNECT_ERROR"));
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_errorReport("Error_Socket_EVENT_CONNECT_ERROR"));
		});

		// The effect of a scenario change depends on the status. With no scenario assigned,
		// scenario ready or load error, the scenario is fetched again by force. While loading,
		// downloadStopSign is set on HttpManager. During timing, play, the pause statuses, end of
		// experiment or result transfer, only scenarioChangeDuringPlayFlag is set. Any other
		// status ignores the event.
		socket.On("scenarioChange", () => {
			var status = Singleton<ViewStatusStore>.Instance.getStatus();
			if (status == ViewStatus.NoScenarioAssigned || status == ViewStatus.ScenarioReady || status == ViewStatus.ScenarioLoadError)
			{
				SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("scenarioChange").AddBreadcrumb();
				UniRx.MainThreadDispatcher.SendStartCoroutine(main_startGetScenarioForce());
			}
			else if (status == ViewStatus.ScenarioLoading) {
				SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage(
					"scenarioChange when ScenarioLoading").AddBreadcrumb();
				httpManager.downloadStopSign = true;
			}
			else if (
					status == ViewStatus.TimingInProgress ||
					status == ViewStatus.ScenarioLoading ||
					status == ViewStatus.Play ||
					status == ViewStatus.Pause ||
					status == ViewStatus.Pause_cameraStreamError ||
					status == ViewStatus.Pause_eyeTrackingError ||
					status == ViewStatus.Pause_vrHmdError ||
					status == ViewStatus.EndExperiment ||
					status == ViewStatus.ResultTransfer)
			{
				SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("scenarioChange when playing").AddBreadcrumb();
				dataSendViewModel.scenarioChangeDuringPlayFlag = true;
			}


		});

		// A pause is applied only while playing, so repeated pause events have no further effect.
		socket.On("experimentPause", () => {
			SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("experimentPause").AddBreadcrumb();
			var status = Singleton<ViewStatusStore>.Instance.getStatus();
			if (status == ViewStatus.Play)
			{
				UniRx.MainThreadDispatcher.SendStartCoroutine(main_experimentPause());
			}
		});

		// Resume applies to the plain pause and to each error pause status, and restarts playback
		// through experimentPlayFromTime.
		socket.On("experimentResume", () => {
			SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("experimentResume").AddBreadcrumb();
			var status = Singleton<ViewStatusStore>.Instance.getStatus();
			if (
				status == ViewStatus.Pause ||
				status == ViewStatus.Pause_vrHmdError ||
				status == ViewStatus.Pause_eyeTrackingError ||
				status == ViewStatus.Pause_cameraStreamError
			)
			{
				UniRx.MainThreadDispatcher.SendStartCoroutine(main_experimentPlayFromTime());
			}
		});

		// The payload is turned into a string and parsed into ScenarioStartData. The test starts
		// only in ScenarioReady and only when testName is present. The participant values are
		// stored before startExperiment is queued, so they are in place when it runs; age and
		// gender are stored even if null.
		socket.On("scenarioStart", (testStartData) => {
			SentryManager.AddClassName("SocketHandler").AddMethodName("startSocket").AddMessage("scenarioStart").AddBreadcrumb();
			ScenarioStartData startData = JsonUtility.FromJson<ScenarioStartData>(testStartData.ToString());

			ViewStatus status = Singleton<ViewStatusStore>.Instance.getStatus();
			if (status == ViewStatus.ScenarioReady)
			{
				if (startData.testName != null)
				{
					Singleton<DataSendParamStore>.Instance.setTestName(startData.testName);
					Singleton<DataSendParamStore>.Instance.setAge(startData.age);
					Singleton<DataSendParamStore>.Instance.setGender(startData.gender);
					UniRx.MainThreadDispatcher.SendStartCoroutine(main_startTest());
				}
			}
		});
	}

	/// <summary>
	/// Does nothing until startSocket has created the main socket; the emit itself is queued onto
	/// the main thread.
	/// </summary>
	public void updateStatus(ViewStatus status)
	{
		if (socket != null)
		{
			UniRx.MainThreadDispatcher.SendStartCoroutine(main_updateStatus(status));
		}
	}

	/// <summary>
	/// Emits every status, repeats included, but adds a breadcrumb only when the status differs
	/// from prevStatus. For example, Play, Play, Pause sends three events and records two
	/// breadcrumbs.
	/// </summary>
	public IEnumerator main_updateStatus(ViewStatus status)
	{
		socket.Emit("updateStatus", status);

		if (!prevStatus.Equals(status))
		{
			prevStatus = status;
			SentryManager.AddClassName("SocketHandler").AddMethodName("main_updateStatus").AddMessage("status:" + status).AddBreadcrumb();
		}
		yield return null;
	}

	/// <summary>
	/// Lets socket callbacks send Sentry messages and errors from the main thread; logger is passed
	/// on unchanged.
	/// </summary>
	public IEnumerator main_sendMessage(string message, string logger = null)
	{
		SentryManager.sendMessage(message, logger);
		yield return null;
	}

	public IEnumerator main_sendError(string error, string logger = null)
	{
		SentryManager.sendError(error, logger);
		yield return null;
	}

	/// <summary>
	/// Unity calls this on quit; switching the store lets code that reads ViewStatusStore see
	/// ApplicationQuit.
	/// </summary>
	public void OnApplicationQuit()
	{
		Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.ApplicationQuit);
	}
}
