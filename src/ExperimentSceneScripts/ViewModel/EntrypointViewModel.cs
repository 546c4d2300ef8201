/*
 * Runs the entry screen of the experiment scene as a series of stages: device authentication,
 * enrollment with a key and a countdown, scenario download, and a 3‑2‑1 countdown before data
 * play. Each stage records a status in ViewStatusStore and then changes the UI through
 * string‑keyed notifications, mostly via mainThreadNotify. HttpManager and SocketHandler do the
 * network work, and the public methods here update the screen for each stage's result or error
 * key. Awake must resolve the collaborators before Start uses them. Two timers share fields with
 * the rest of the class: Update drives the enrollment countdown, and an UpdateAsObservable stream
 * drives the start countdown once the status becomes TimingInProgress.
 */
using System;
using Model;
using ExperimentSceneScripts.Utils;
using PublicScripts.Store;
using PublicScripts.Utils;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace ExperimentSceneScripts.ViewModel
{
    public class EntrypointViewModel : PublicScripts.ViewModel
    {
        #region ViewStatusMethods

        /// <summary>
        /// Info‑text messages shown by the view methods below; for example,
        /// waitDeviceConnectViewControl uses wait_device_connect and scenarioLoadingView uses
        /// test_scenario.
        /// </summary>
        private const string wait_device_connect = "VR HMD is not founded Connect VR HMD and Restart Player";
        private const string verifing_infomation = "Verifing Device Infomation";

        private const string register_device = "Register the device";
        private const string test_scenario = "Test scenario download";

        private const string scenario_ready = "Scenario is ready";

        /// <summary>
        /// Prefix for the key text shown in startEnroll; enrollExpiredViewControl writes the same
        /// prefix as a literal followed by "Expired".
        /// </summary>
        private const string register_key = "Register key : ";
        private const string plz_enter_number = "Please enter your number  \n on the webpage";
        private const string regenerate_key = "Click the Trigger or Pad to regenerate the new key";

        private const string network_error = "A network error occurred. \nPlease run the app again";
        private const string parameter_not_include = "Parameter is not included";
        private const string overlap_number = "Waiting for server response";
        private const string already_authenticated = "Already authenticated";
        private const string not_enough_parameter = "Not enough parameter";
        private const string already_register_number = "Already register your enroll num";
        private const string unknown_error = "Unknown Error";

        private const string noDataAssigned = "No scenarios assigned.Please make a scenario";

        private const string time_left = "Time left\u00a0:\u00a0";

        /// <summary>
        /// httpManager, socketHandler and dataPlayViewModel are found in Awake; dataSaveViewModel
        /// is only assigned when one of the eye‑type observables in setEyeDependentClass emits, so
        /// it is null until then.
        /// </summary>
        private HttpManager httpManager;
        private DataPlayViewModel dataPlayViewModel;
        private DataSaveViewModel dataSaveViewModel;
        private SocketHandler socketHandler;

        #endregion
        
        /// <summary>
        /// Runs after Awake, so httpManager is already set when setLogCollectorUrl starts its
        /// coroutine; the status subscriptions are registered here, so only status changes made
        /// after Start reach them.
        /// </summary>
        private void Start()
        {
            setLogCollectorUrl();
            
            setEyeDependentClass();
            
            initTimingInProgressViewOnRx();
            initObservableFpsStatus();
            calcStartTime3SecOnRx();
        }

        private void Update()
        {
            // Pressing either of these joystick buttons asks for a restart; restartAuthentication
            // proceeds only when ViewStatusStore.isRestart allows it, so presses in other states
            // are ignored.
            if (Input.GetKeyDown(KeyCode.Joystick1Button12)  ||  Input.GetKeyDown(KeyCode.Joystick1Button13))
            {
                restartAuthentication();
            }
            
            // Called every frame, but the enrollment countdown only advances while
            // enrollTimeCalculatorFlag is set by startEnroll.
            calcEnrollTime();
        }

        private void restartAuthentication()
        {
            if (ViewStatusStore.Instance.isRestart())
            {
                startAuthentication();
            }
        }
        
        /// <summary>
        /// Resets the start countdown, shows the verifying layout and initializes the socket before
        /// the status becomes Authentication; the HTTP authentication coroutine is started last,
        /// after the status is already set.
        /// </summary>
        public void startAuthentication()
        {
            SentryManager.AddClassName(this.name).AddMethodName("startAuthentication").AddMessage("Start").AddBreadcrumb();
            
            parameterInitialize();
            authenticationStartView();
            
            socketHandler.socketInitialize();
            
            ViewStatusStore.Instance.setStatus(ViewStatus.Authentication);
          
            httpManager.startCoroutine_httpDeviceAuthentication();
        }

        private void authenticationStartView()
        {
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",verifing_infomation);
                    
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",true);
        }

        /// <summary>
        /// Puts the start countdown back to cStartNumber and disarms it, so a restarted run cannot
        /// resume a half‑finished 3‑2‑1 sequence.
        /// </summary>
        private void parameterInitialize()
        {
            startNumber = cStartNumber;
            startTestFlag = false;
        }

        
        
        private void setLogCollectorUrl()
        {
            SentryManager.AddClassName(this.name).AddMethodName("setLogCollectorUrl").AddMessage("Start").AddBreadcrumb();
            
            httpManager.startCoroutine_httpLogCollectorUrl();
        }

        public void startNotConfiremEnroll()
        {
            httpManager.startCoroutine_httpEnrollDevice();
        }

        /// <summary>
        /// Uses the media list already held by MediaDataUtil as a cache: a count of zero triggers a
        /// download, and any other count goes straight to the ready view without contacting the
        /// server.
        /// </summary>
        public void startGetScenario()
        {
            if (MediaDataUtil.getMediaListCount() == 0)
            {
                startGetScenarioForce();
            }
            else
            {
                dataReady();
            }
        }

        /// <summary>
        /// Downloads whatever is cached, sets ScenarioLoading, shows the loading layout, and also
        /// sends a bare "SCENARIO_LOADING" notification that carries no value.
        /// </summary>
        public void startGetScenarioForce()
        {
            httpManager.startCoroutine_httpGetScenario();
            ViewStatusStore.Instance.setStatus(ViewStatus.ScenarioLoading);
            scenarioLoadingView();
            mainThreadNotify("SCENARIO_LOADING");
        }
        
        private void scenarioLoadingView()
        {
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",test_scenario);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT", false);
        }

        public void startExperiment()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.TimingInProgress);
        }

        /// <summary>
        /// Builds the progress line from the values as given; for example dataProgress(2, 5, "40")
        /// shows "Test scenario download...( 40% )  2 / 5".
        /// </summary>
        public void dataProgress(int currentFileNumber, int fileLength ,string percentComplete)
        {
            string txt = "Test scenario download...( " + percentComplete + "% )  "+currentFileNumber+" / "+fileLength;
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",txt);
        }
        
        /// <summary>
        /// Setting ScenarioReady also fires the subscription in initObservableFpsStatus, which
        /// clears the error text; the gaze list is reset so that data from earlier runs is not
        /// carried into the next one.
        /// </summary>
        public void dataReady()
        {
            SentryManager.AddClassName(this.name).AddMethodName("dataReady").AddMessage("Start").AddBreadcrumb();
       
            ViewStatusStore.Instance.setStatus(ViewStatus.ScenarioReady);

            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT", false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT", true);
            
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);

            // The scenario name is read from DataSendParamStore at this moment, so it must be
            // stored there before dataReady is called.
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT", scenario_ready+" : "+
                                                             DataSendParamStore.Instance.getScenarioCustomName());

            GazeReceiverStore.Instance.resetList();
        }

        public void setScenarioDownloadView()
        {
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT", true);
        }

        /// <summary>
        /// Clears the cached media list first, so startGetScenario later sees only this scenario's
        /// media; a scenario with an empty sequence is reported to Sentry and shown through
        /// errorMsg with the "Error_Scenario_Has_No_Scene" key, which selects the scenario error
        /// layout.
        /// </summary>
        public void obtainScenario(Scenario scenarioData)
        {
            SentryManager.AddClassName(this.name).AddMethodName("obtainScenario").AddMessage("Start").AddBreadcrumb();
            
            MediaDataUtil.clearMediaList();
            int size = scenarioData.sequence.Count;
            if (size == 0)
            {
                SentryManager.sendError("[SecnarioSetManager][obtainScenario] ScenarioComponents Count == 0", null);
                errorMsg("Error_Scenario_Has_No_Scene");
                return;
            }
            
            // Passes 0 and the sequence count to the download.
            httpManager.downloadScenario(scenarioData,0,size);
        }
        
        /// <summary>
        /// Resolves the scene objects this class calls into; the calls in Start and in the public
        /// methods depend on these being set first.
        /// </summary>
        void Awake()
        {
            httpManager = this.findGameObject<HttpManager>();
            socketHandler = this.findGameObject<SocketHandler>();
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
        }


        /// <summary>
        /// Picks the save view model from the eye type reported by EyeDataStore: one‑eye or
        /// two‑eyes. If both observables emit, the later emission wins. AddTo ends both
        /// subscriptions when this gameObject is destroyed.
        /// </summary>
        private void setEyeDependentClass()
        {
            EyeDataStore.Instance.IsEyeTypeOneEyeObservable()
                .Subscribe(_ =>
                {
                    dataSaveViewModel = this.findGameObject<OneEyeDataSaveViewModel>();

                }).AddTo(this.gameObject);
            
            EyeDataStore.Instance.IsEyeTypeTwoEyesObservable()
                .Subscribe(_ =>
                {
                    dataSaveViewModel = this.findGameObject<TwoEyesDataSaveViewModel>();
                }).AddTo(this.gameObject);
        }
        
        
        
        
        /// <summary>
        /// Length in seconds of one countdown tick.
        /// </summary>
        private float enrollTimeSpan = 1f;
        
        private bool enrollTimeCalculatorFlag;
        private int enrollTimeMin;
        private int enrollTimeSec;
        private float enrollTimeCheck;
        
        /// <summary>
        /// Adds frame time until it passes one second, then resets the accumulator to 0 and ticks
        /// once; because of the reset, each tick takes slightly more than a second.
        /// </summary>
        private void calcEnrollTime()
        {
            if(enrollTimeCalculatorFlag)
            {
                enrollTimeCheck += Time.deltaTime;
                if (enrollTimeCheck > enrollTimeSpan)
                {
                    enrollTimeCheck = 0;
                    enrollTimeCalculator();
                }  
            }
        }

        /// <summary>
        /// One tick of the countdown. At 0:00 the countdown stops without changing the text. With a
        /// minute left and zero seconds, 2:00 becomes 1:59. Below 11 seconds the seconds are
        /// zero‑padded, so 0:10 becomes "0 : 09" and 0:01 becomes "0 : 00"; the next tick then
        /// stops the countdown.
        /// </summary>
        private void enrollTimeCalculator()
        {
            if (enrollTimeMin == 0 && enrollTimeSec == 0)
            {
                enrollTimeCalculatorFlag = false;
            }
            else
            {
                if (enrollTimeMin != 0 && enrollTimeSec == 0)
                {
                    enrollTimeMin--;
                    enrollTimeSec = 59;
                    string txt = time_left+enrollTimeMin+" : "+ enrollTimeSec;
                    notify("SET_MSG_TIME_TEXT_ENTRYPOINT", txt);
                }
                else
                {
                    if (enrollTimeSec < 11)
                    {
                        enrollTimeSec--;
                        string txt = time_left+enrollTimeMin+" : 0"+ enrollTimeSec;
                        notify("SET_MSG_TIME_TEXT_ENTRYPOINT", txt);
                    }
                    else
                    {
                        enrollTimeSec--;
                        string txt = time_left+enrollTimeMin+" : "+ enrollTimeSec;
                        notify("SET_MSG_TIME_TEXT_ENTRYPOINT", txt);
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts the enrollment countdown from timeToLive in seconds: "150" gives 2 minutes 30
        /// seconds, shown as "2 : 30". If parsing fails, time stays 0, so the display shows 0:00
        /// and the first tick stops the countdown. The data play and data send canvases are hidden
        /// so that only the entry screen is visible.
        /// </summary>
        public void startEnroll(string confirmedEnrollNum, string timeToLive)
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.Enroll);
            
            enrollTimeCalculatorFlag = true;
            int time = 0;
            Int32.TryParse(timeToLive, out time);
            
            enrollTimeMin = time / 60;
            enrollTimeSec = time % 60;
            
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",plz_enter_number);
            mainThreadNotify("SET_MSG_KEY_TEXT_ENTRYPOINT",register_key+confirmedEnrollNum);
            mainThreadNotify("SET_MSG_TIME_TEXT_ENTRYPOINT",enrollTimeMin+" : "+enrollTimeSec);
            
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            
            mainThreadNotify("SET_CANVAS_DATA_PLAY",false);
            mainThreadNotify("SET_CANVAS_DATA_SEND",false);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",true);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }


        /// <summary>
        /// The error key itself becomes the info text; errorView then picks a layout for the known
        /// keys, and for any other key only the text changes.
        /// </summary>
        public void errorMsg(string msg)
        {
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",msg);
            errorView(msg);
        }

        /// <summary>
        /// Reacts only to "Not_Error_NoDataAssigned"; any other value is ignored.
        /// </summary>
        public void notErrorMsg(string notErrorMsg)
        {
            if (notErrorMsg == "Not_Error_NoDataAssigned")
            {
                setNoDataAssigned();
            }
        }
        
        /// <summary>
        /// An empty message hides the error text; a non‑empty one shows it and sets its content.
        /// </summary>
        public void setErrorMsg(string msg)
        {
            if (msg.Length > 0)
            {
                mainThreadNotify("SET_ACTIVE_ERROR_TEXT_ENTRYPOINT",true);
                mainThreadNotify("SET_MSG_ERROR_TEXT_ENTRYPOINT",msg);    
            }
            else
            {
                mainThreadNotify("SET_ACTIVE_ERROR_TEXT_ENTRYPOINT",false);
            }
        }
        
        
        /// <summary>
        /// Maps error keys to layouts: the three enroll keys share enrollErrorViewControl, and the
        /// three scenario keys share getScenarioErrorViewControl. Keys that match no case leave the
        /// status and layout unchanged.
        /// </summary>
        private void errorView(string msg)
        {
            switch (msg)
            {
                case "Error_Device_VrHmdNotConnected":
                    waitDeviceConnectViewControl();
                    break;
                case "Error_Http_httpDeviceAuthentication":
                    authenticationErrorViewControl();
                    break;
                case "Error_Http_httpEnrollDevice":
                    enrollErrorViewControl();
                    break;
                case "Error_EnrollSocket_EVENT_CONNECT_ERROR":
                    enrollErrorViewControl();
                    break;
                case "Error_EnrollSocket_EVENT_DISCONNECT":
                    enrollErrorViewControl();
                    break;
                case "Error_Enroll_Expired":
                    enrollExpiredViewControl();
                    break;
                case "Error_Scenario_Has_No_Scene":
                case "Error_Http_httpdownloadScenario":
                case "Error_Http_httpGetScenario":
                    getScenarioErrorViewControl();
                    break;
            }
        }

        /// <summary>
        /// Uses the same AuthenticationError status as an authentication failure, but replaces the
        /// raw key text set by errorMsg with the wait_device_connect message.
        /// </summary>
        private void waitDeviceConnectViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.AuthenticationError);
            
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            
            mainThreadNotify("SET_CANVAS_DATA_PLAY",false);
            mainThreadNotify("SET_CANVAS_DATA_SEND",false);
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",wait_device_connect);
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }
        
        /// <summary>
        /// Leaves the info text exactly as errorMsg set it, which is the error key string.
        /// </summary>
        private void authenticationErrorViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.AuthenticationError);
            
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            mainThreadNotify("SET_CANVAS_DATA_PLAY",false);
            mainThreadNotify("SET_CANVAS_DATA_SEND",false);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }


        /// <summary>
        /// Shared by the HTTP enrollment failure and both socket failure keys; the info text stays
        /// as the raw key.
        /// </summary>
        private void enrollErrorViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.EnrollError);
            
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            mainThreadNotify("SET_CANVAS_DATA_PLAY",false);
            mainThreadNotify("SET_CANVAS_DATA_SEND",false);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }
        
        /// <summary>
        /// Clearing enrollTimeCalculatorFlag stops calcEnrollTime, so the fixed expired texts set
        /// below are not overwritten by later ticks.
        /// </summary>
        private void enrollExpiredViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.EnrollExpired);
            enrollTimeCalculatorFlag = false;
            
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            mainThreadNotify("SET_CANVAS_DATA_PLAY",false);
            mainThreadNotify("SET_CANVAS_DATA_SEND",false);
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",regenerate_key);
            mainThreadNotify("SET_MSG_KEY_TEXT_ENTRYPOINT","Register key : Expired");
            // Shows a fixed zero time together with the expired key; the countdown is stopped
            // above.
            mainThreadNotify("SET_MSG_TIME_TEXT_ENTRYPOINT","Time left\u00a0:\u00a0 0 : 00");
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",true);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }

        /// <summary>
        /// Used for an empty scenario and for both HTTP scenario failures; the status becomes
        /// ScenarioLoadError.
        /// </summary>
        private void getScenarioErrorViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.ScenarioLoadError);
            
            mainThreadNotify("SET_CANVAS_ENTRYPOINT",true);
            mainThreadNotify("SET_CANVAS_DATA_PLAY",false);
            mainThreadNotify("SET_CANVAS_DATA_SEND",false);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }

        /// <summary>
        /// Changes only the entry texts and images and leaves the canvases as they are.
        /// </summary>
        private void setNoDataAssigned()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.NoScenarioAssigned);
            
            mainThreadNotify("SET_MSG_INFO_TEXT_ENTRYPOINT",noDataAssigned);
            
            mainThreadNotify("SET_ACTIVE_INFO_TEXT_ENTRYPOINT",true);
            mainThreadNotify("SET_ACTIVE_KEY_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_TIME_TEXT_ENTRYPOINT",false);
            
            mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
            mainThreadNotify("SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT",false);
        }

        

        /// <summary>
        /// State shared by the start countdown: startTestFlag arms the Rx stream, startNumberTime
        /// collects frame time, and startNumber is the digit on screen, counting down from
        /// cStartNumber.
        /// </summary>
        private bool startTestFlag = false;
        private float startNumberTime = 0f;
        private const int cStartNumber = 3;
        private int startNumber = cStartNumber;

        /// <summary>
        /// Reacts when startExperiment sets TimingInProgress. On the main thread it arms the
        /// countdown, shows cStartNumber, opens the data play canvas and prepares the media board.
        /// </summary>
        private void initTimingInProgressViewOnRx()
        {
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.TimingInProgress))
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    startTestFlag = true;
                
                    mainThreadNotify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",true);
                    mainThreadNotify("SET_ACTIVE_OK_IMAGE_ENTRYPOINT",false);
                    mainThreadNotify("SET_MSG_READY_NUMBER_TEXT_ENTRYPOINT",cStartNumber.ToString());
                
                    notify("SET_CANVAS_DATA_PLAY",true);
                    dataPlayViewModel.initializeMediaBoard();
                }).AddTo(this.gameObject);
        }
        
        /// <summary>
        /// While the status is LowFPS an error line is shown, and ScenarioReady clears it; the two
        /// subscriptions only react to those two statuses.
        /// </summary>
        private void initObservableFpsStatus()
        {
            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.LowFPS))
                .Subscribe(_ =>
                {
                    setErrorMsg("Eyetracking is being checked");
                }).AddTo(this.gameObject);

            ViewStatusStore.Instance.status
                .Where(status => status.Equals(ViewStatus.ScenarioReady))
                .Subscribe(_ =>
                {
                    setErrorMsg("");
                }).AddTo(this.gameObject);
        }
        
        /// <summary>
        /// The Select updates startNumberTime as a side effect, and the second Where passes only
        /// once more than a second has built up. Starting from 3, the display shows 2, then 1. On
        /// the third tick the countdown disarms and resets to 3, a new output folder is created,
        /// the CSV header is written through dataSaveViewModel, and the view switches to data play.
        /// </summary>
        private void calcStartTime3SecOnRx()
        {
            this.UpdateAsObservable()
                .Where(_ => startTestFlag)
                .Select(_ => startNumberTime += Time.deltaTime)
                .Where(time => time > 1)
                .Subscribe(_ =>
                {
                    startNumberTime = 0;
                
                    if (startNumber > 1)
                    {
                        startNumber--;
                        notify("SET_MSG_READY_NUMBER_TEXT_ENTRYPOINT", startNumber.ToString());
                    }
                    else
                    {
                        startTestFlag = false;
                        startNumber = cStartNumber;
						
						// The folder path must be set and created before writeCsvHeader writes
						// into it.
						PathUtils.setNewFolderPath();
                        PathUtils.createNewFolder();
                        dataSaveViewModel.writeCsvHeader();
                        viewChangeToDataPlay();
                    }
                }).AddTo(this.gameObject);
        }
        
        
        /// <summary>
        /// Does one countdown step by hand with the same rules as the Rx stream. Both eye‑type
        /// branches call writeCsvHeader on dataSaveViewModel, which already holds the one‑eye or
        /// two‑eyes variant chosen in setEyeDependentClass.
        /// </summary>
        public void timeCountCalculator()
        {
            if (startNumber > 1)
            {
                startNumber--;
                notify("SET_MSG_READY_NUMBER_TEXT_ENTRYPOINT",startNumber.ToString());
            }
            else
            {
                startTestFlag = false;
                startNumber = cStartNumber;
                PathUtils.setNewFolderPath();
                PathUtils.createNewFolder();
                if (EyeDataStore.Instance.isTwoEyes())
                {
                    dataSaveViewModel.writeCsvHeader();
                }
                else
                {
                    dataSaveViewModel.writeCsvHeader();
                }
                viewChangeToDataPlay();
            }
        }

        /// <summary>
        /// Hides the countdown digit and the entry canvas, then passes control to
        /// dataPlayViewModel.checkUseCalibration.
        /// </summary>
        public void viewChangeToDataPlay()
        {
            notify("SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT",false);
            notify("SET_CANVAS_ENTRYPOINT",false);
            dataPlayViewModel.checkUseCalibration();
        }

    }
}
