/*
 * Runs the flow from device authentication to the start of gaze recording. A left or right mouse
 * click restarts authentication when the view status store reports a restart, and other components
 * call the public methods to move through enrollment, scenario download and experiment start. Most
 * of these methods pass straight to the view manager or the HTTP manager. startExperiment arms a
 * countdown that Update advances once per second. When the countdown ends, a new output folder is
 * created, the CSV header is written through the save manager chosen by checkEyeType, and the view
 * switches to data play, so an eye type must be set before that happens.
 */
using ExperimentSceneScripts;
using ExperimentSceneScripts.Utils;
using PublicScripts;
using PublicScripts.Store;
using UnityEngine;

public class AuthenticationManager : MonoBehaviourWrapper {

    private Utils utils;
    private AuthenticationViewManager authenticationViewManager;
    private HttpManager httpManager;
    private SocketHandler socketHandler;
    private DataSaveManager dataSaveManager;
    private WinGazeReceiver winGazeReceiver;

    /// <summary>
    /// Countdown length in ticks: startNumber starts here and is reset to it by parameterInitialize
    /// and when the countdown finishes.
    /// </summary>
    private const int cStartNumber = 3;
    private int startNumber = cStartNumber;
    /// <summary>
    /// Set only by startExperiment, so Update ticks the countdown only between startExperiment and
    /// the end of the countdown.
    /// </summary>
    private bool startTestFlag;
    private float startNumberTime;

    /// <summary>
    /// Finds the collaborators in Awake so that Start can already use httpManager; the save manager
    /// and gaze receiver depend on the eye type, so checkEyeType finds them later instead.
    /// </summary>
    private void Awake() {
        authenticationViewManager = findGameObject<AuthenticationViewManager>();
        httpManager = findGameObject<HttpManager>();
        socketHandler = findGameObject<SocketHandler>();
        utils = findGameObject<Utils>();
    }

    private void Start() {
        setLogCollectorUrl();
    }

    /// <summary>
    /// Called on every mouse click, but authentication restarts only while the view status store
    /// says a restart is allowed.
    /// </summary>
    private void restartAuthentication() {
        if (Singleton<ViewStatusStore>.Instance.isRestart()) {
            startAuthentication();
        }
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1)) {
            restartAuthentication();
        }

        if (startTestFlag) {
            // Adds up frame time and ticks once it passes one second; resetting to zero instead of
            // subtracting drops the extra fraction, so each tick takes a little over a second.
            startNumberTime += Time.deltaTime;
            if (startNumberTime > 1) {
                startNumberTime = 0.0f;
                timeCountCalculator();
            }
        }

        // Runs every frame, so a change of eye type takes effect on the next frame.
        checkEyeType();
    }

    /// <summary>
    /// This method never clears eyeTypeChangeFlag, so the lookups repeat every frame while it stays
    /// set; if the store reports neither one nor two eyes, the previous references are kept.
    /// </summary>
    private void checkEyeType() {
        if (Singleton<EyeDataStore>.Instance.eyeTypeChangeFlag) {
            if (Singleton<EyeDataStore>.Instance.isOneEye()) {
                dataSaveManager = findGameObject<OneEyeDataSaveManager>();
                winGazeReceiver = findGameObject<WinGazeReceiverOneEye>();
            }
            else if (Singleton<EyeDataStore>.Instance.isTwoEyes()) {
                dataSaveManager = findGameObject<TwoEyesDataSaveManager>();
                winGazeReceiver = findGameObject<WinGazeReceiverTwoEyes>();
            }
        }
    }

    private void parameterInitialize() {
        startNumber = cStartNumber;
        startTestFlag = false;
    }

    private void setLogCollectorUrl() {
        SentryManager.AddClassName(name)
           .AddMethodName("setLogCollectorUrl")
           .AddMessage("Start")
           .AddBreadcrumb();
        httpManager.startCoroutine_httpLogCollectorUrl();
    }

    /// <summary>
    /// Resets the countdown state first, then reinitializes the socket and shows the authentication
    /// view before the device authentication request starts.
    /// </summary>
    private void startAuthentication() {
        SentryManager.AddClassName(name)
           .AddMethodName("startAuthentication")
           .AddMessage("Start")
           .AddBreadcrumb();
        parameterInitialize();
        socketHandler.socketInitialize();
        authenticationViewManager.authenticationViewControl();
        httpManager.startCoroutine_httpDeviceAuthentication();
    }

    public void startNotConfiremEnroll() {
        httpManager.startCoroutine_httpEnrollDevice();
    }

    public void startEnroll(string confirmedEnrollNum, string timeToLive) {
        authenticationViewManager.enrollViewControl(confirmedEnrollNum, timeToLive);
    }

    public void startGetScenario() {
        // サーバからシナリオを取得
        httpManager.startCoroutine_httpGetScenario();
        authenticationViewManager.getScenarioViewControl();
    }

    /// <summary>
    /// The view is given the full countdown value before Update starts counting it down.
    /// </summary>
    public void startExperiment() {
        startTestFlag = true;
        authenticationViewManager.startTest(cStartNumber);
        Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.TimingInProgress);
        authenticationViewManager.viewChangeToPrepareDataPlay();
    }

    public void errorMsg(string msg) {
        authenticationViewManager.authenticationError(msg);
    }

    public void notErrorMsg(string msg) {
        authenticationViewManager.notAuthenticationError(msg);
    }

    public void dataProgress(int currentUrlNumber, int urlArrayLength, string percentComplete) {
        authenticationViewManager.dataProgress(currentUrlNumber, urlArrayLength, percentComplete);
    }

    public void setErrorMsg(string msg) {
        authenticationViewManager.setErrorMsg(msg);
    }

    public void dataReady() {
        SentryManager.AddClassName(name)
           .AddMethodName("dataReady")
           .AddMessage("Start")
           .AddBreadcrumb();
        authenticationViewManager.dataReady();

        // winGazeReceiver stays null until checkEyeType has seen a known eye type, so the reset is
        // skipped before then.
        if (winGazeReceiver != null)
            winGazeReceiver.resetParams();
    }

    /// <summary>
    /// Worked trace from 3: the first tick shows 2 and the second shows 1; on the third tick 1 is
    /// not above 1, so recording starts about three seconds after startExperiment and startNumber
    /// goes back to 3.
    /// </summary>
    private void timeCountCalculator() {
        if (startNumber > 1) {
            startNumber--;
            authenticationViewManager.setReadyNumber(startNumber);
        }
        else {
            startTestFlag = false;
            startNumber = cStartNumber;
            // The new folder path is set before writeCsvHeader because the save manager gets its
            // CSV path from PathUtils at write time.
            PathUtils.setNewFolderPath();
            PathUtils.createNewFolder();
            if (Singleton<EyeDataStore>.Instance.isTwoEyes()) {
                dataSaveManager.writeCsvHeader();
            }
            else {
                dataSaveManager.writeCsvHeader();
            }

            authenticationViewManager.viewChangeToDataPlay();
        }
    }

    public void setScenarioDownloadView() {
        authenticationViewManager.scenarioDownloadViewControl();
    }
}
