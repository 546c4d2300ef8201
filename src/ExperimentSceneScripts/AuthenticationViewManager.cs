/*
 * Drives the authentication canvas of the experiment scene through its stages: waiting for the
 * headset, verifying the device, showing an enrollment key with a countdown, downloading the test
 * scenario, and showing it ready before play starts. Each ...ViewControl method records the stage
 * in ViewStatusStore and then sets the three canvases and six indicator objects to that stage's
 * layout. Error and notice codes arrive as strings at authenticationError and
 * notAuthenticationError, which map them onto those layouts. enrollViewControl arms a
 * once-per-second countdown that Update drives through enrollTimeCalculator until it reaches zero
 * or enrollExpiredViewControl stops it. Hand-off to playback goes through
 * viewChangeToPrepareDataPlay and then viewChangeToDataPlay into DataPlayManager.
 */
using System;
using PublicScripts.Store;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace ExperimentSceneScripts
{
    using ExperimentSceneScripts.Utils;
    using ExperimentSceneScripts.ViewModel;

    public class AuthenticationViewManager : PublicScripts.MonoBehaviourWrapper
    {
        //view string
        private const string wait_device_connect = "VR HMD is not founded Connect VR HMD and Restart Player";
        private const string verifing_infomation = "Verifing Device Infomation";
        private const string register_device = "Register the device";
        private const string test_scenario = "Test scenario download";
        private const string scenario_ready = "Scenario is ready";
        /// <summary>
        /// Prefix for the key line; enrollViewControl appends the enrollment number and
        /// enrollExpiredViewControl appends Expired.
        /// </summary>
        private const string register_key = "Register key : ";
        private const string plz_enter_number = "Please enter your number  \n on the webpage";
        private const string regenerate_key = "Click the Trigger or Pad to regenerate the new key";

        //error string
        private const string network_error = "A network error occurred. \nPlease run the app again";
        private const string parameter_not_include = "Parameter is not included";
        private const string overlap_number = "Waiting for server response";
        private const string already_authenticated = "Already authenticated";
        private const string not_enough_parameter = "Not enough parameter";
        private const string already_register_number = "Already register your enroll num";
        private const string unknown_error = "Unknown Error";
        private const string noDataAssigned = "No scenarios assigned.Please make a scenario";

        /// <summary>
        /// Prefix for the countdown line; the minutes and seconds follow it, separated by " : ".
        /// </summary>
        private const string time_left = "Time left : ";

        //variable
        private DataPlayManager dataPlayManager;
        private Utils.Utils utils;
        /// <summary>
        /// Seconds of accumulated frame time between countdown ticks; Update compares
        /// enrollTimeCheck against it.
        /// </summary>
        private float enrollTimeSpan = 1;

        //scene Object To find
        public GameObject AuthenticationCanvas;
        public GameObject DataPlayCanvas;
        public GameObject ResultTransferCanvas;
        public GameObject infoText;
        public GameObject OKImage;
        public GameObject progressCircle;
        public GameObject keyText;
        public GameObject timeText;
        public GameObject readyNumberText;
        public GameObject errorText;

        //enroll Time
        private bool enrollTimeCalculatorFlag = false;
        private int enrollTimeMin = 0;
        private int enrollTimeSec = 0;
        /// <summary>
        /// Frame time accumulated since the last countdown tick.
        /// </summary>
        private float enrollTimeCheck;

        private void Awake()
        {
            // Resolved in Awake so dataPlayManager exists before viewChangeToPrepareDataPlay or
            // viewChangeToDataPlay use it.
            dataPlayManager = findGameObject<DataPlayManager>();
            utils = findGameObject<Utils.Utils>();
        }

        private void Update()
        {
            if (enrollTimeCalculatorFlag)
            {
                // Once the sum passes one second it is reset to zero rather than reduced, so any
                // overshoot is dropped and each tick takes at least one full second of frame time.
                enrollTimeCheck += Time.deltaTime;
                if (enrollTimeCheck > enrollTimeSpan)
                {
                    enrollTimeCheck = 0;
                    enrollTimeCalculator();
                }
            }
        }

        //AuthenticationCanvas
        public void waitDeviceConnectViewControl()
        {
            // Shares the AuthenticationError status with authenticationErrorViewControl, but
            // writes its own message and so replaces whatever authenticationError put in infoText.
            ViewStatusStore.Instance.setStatus(ViewStatus.AuthenticationError);
            setInfoText(wait_device_connect);
            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);

            infoText.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        public void authenticationViewControl()
        {
            // Among the layouts that set all three canvases, only this one shows the progress
            // circle.
            ViewStatusStore.Instance.setStatus(ViewStatus.Authentication);
            setInfoText(verifing_infomation);

            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(true);
        }

        public void authenticationErrorViewControl()
        {
            // Leaves infoText untouched, so the message shown is whatever the caller wrote before,
            // such as the raw code set by authenticationError.
            ViewStatusStore.Instance.setStatus(ViewStatus.AuthenticationError);
            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        public void enrollViewControl(string confirmedEnrollNum, string timeToLive)
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.Enroll);
            // Arms the countdown; from the next frame Update calls enrollTimeCalculator about once
            // per second.
            enrollTimeCalculatorFlag = true;

            //Time Set
            int ttl;
            // Text that is not an integer leaves ttl at 0, which shows 0 : 0 and stops the
            // countdown on its first tick. Example: "125" gives 2 minutes and 5 seconds, shown as
            // "Time left : 2 : 5" because this first text does not zero-pad the seconds.
            int.TryParse(timeToLive, out ttl);
            enrollTimeMin = ttl / 60;
            enrollTimeSec = ttl % 60;

            setInfoText(plz_enter_number);
            setKeyText(register_key + confirmedEnrollNum);
            setTimeText(time_left + enrollTimeMin + " : " + enrollTimeSec);

            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(true);
            timeText.SetActive(true);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        public void enrollErrorViewControl()
        {
            // Keeps the existing infoText like the authentication error layout;
            // authenticationError routes three different enrollment codes here.
            ViewStatusStore.Instance.setStatus(ViewStatus.EnrollError);
            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        public void enrollExpiredViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.EnrollExpired);
            // Stops the countdown so Update no longer overwrites the fixed 0 : 00 text set below.
            enrollTimeCalculatorFlag = false;
            setInfoText(regenerate_key);
            setKeyText(register_key + "Expired");
            setTimeText(time_left + " 0 : 00");

            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(true);
            timeText.SetActive(true);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        public void getScenarioViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.ScenarioLoading);
            // This message is later replaced by dataProgress with a percentage and file count
            // while the download runs.
            setInfoText(test_scenario);
            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        public void getScenarioErrorViewControl()
        {
            ViewStatusStore.Instance.setStatus(ViewStatus.ScenarioLoadError);
            AuthenticationCanvas.SetActive(true);
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(false);
            infoText.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            readyNumberText.SetActive(false);
            OKImage.SetActive(false);
            progressCircle.SetActive(false);
        }

        /// <summary>
        /// if have no data assigned from server to device
        /// </summary>
        public void setNoDataAssigned()
        {
            // Changes only the status, the message and four indicators; canvas activation and
            // readyNumberText stay as the previous layout left them.
            ViewStatusStore.Instance.setStatus(ViewStatus.NoScenarioAssigned);
            progressCircle.SetActive(false);
            OKImage.SetActive(false);
            keyText.SetActive(false);
            timeText.SetActive(false);
            setInfoText(noDataAssigned);
        }


        //enroll wait calculate
        private void enrollTimeCalculator()
        {
            // 0:00 is terminal: the flag is cleared and the text is left as it is. The expired
            // layout is shown only when authenticationError receives Error_Enroll_Expired.
            if (enrollTimeMin == 0 && enrollTimeSec == 0)
            {
                enrollTimeCalculatorFlag = false;
                return;
            }

            // Borrow a minute: 2 : 00 becomes 1 : 59; the seconds are 59 here, so no zero padding
            // is needed.
            if (enrollTimeMin != 0 && enrollTimeSec == 0)
            {
                enrollTimeMin--;
                enrollTimeSec = 59;

                setTimeText(time_left + enrollTimeMin + " : " + enrollTimeSec);
                return;
            }

            // Example: 2 : 05 becomes 2 : 04 and 2 : 01 becomes 2 : 00, both padded because the
            // seconds drop below 10; 2 : 15 becomes 2 : 14 without padding.
            enrollTimeSec -= 1;

            if (enrollTimeSec < 10)
            {
                setTimeText(time_left + enrollTimeMin + " : 0" + enrollTimeSec);
                return;
            }
            else
            {
                setTimeText(time_left + enrollTimeMin + " : " + enrollTimeSec);
                return;
            }
        }


        public void setStatusReady()
        {
            // The display name is read from DataSendParamStore, so the store must already hold the
            // scenario when this runs; canvases are not changed here.
            ViewStatusStore.Instance.setStatus(ViewStatus.ScenarioReady);
            progressCircle.SetActive(false);
            OKImage.SetActive(true);
            keyText.SetActive(false);
            timeText.SetActive(false);
            setInfoText(scenario_ready + " : " + DataSendParamStore.Instance.getScenarioCustomName());
        }


        public void setInfoText(string msg)
        {
            // Needs a UI Text component on the object; setKeyText and setTimeText follow the same
            // pattern for their objects.
            infoText.GetComponent<Text>().text = msg;
        }

        public void setKeyText(string msg)
        {
            keyText.GetComponent<Text>().text = msg;
        }

        public void setTimeText(string msg)
        {
            timeText.GetComponent<Text>().text = msg;
        }


        public void startTest(int cStartNumber)
        {
            // Swaps the OK mark for the number text and shows the starting count.
            readyNumberText.SetActive(true);
            OKImage.SetActive(false);
            setReadyNumber(cStartNumber);
        }

        public void setReadyNumber(int num)
        {
            // Concatenating with an empty string turns the int into its decimal text, e.g. 3 shows
            // as "3".
            readyNumberText.GetComponent<Text>().text = "" + num;
        }

        //dataPlay Check
        public void dataProgress(int curFileNumber, int fileLength, string percentComplete)
        {
            // Example: (2, 5, "40") shows "Test scenario download...( 40% )  2 / 5";
            // percentComplete arrives already formatted as text.
            setInfoText("Test scenario download...( " + percentComplete + "% )  " + curFileNumber + " / " + fileLength);
        }

        public void dataReady()
        {
            // Forwards to setStatusReady for callers that mark the end of the download.
            setStatusReady();
        }

        public void viewChangeToPrepareDataPlay()
        {
            // The canvas is activated before initializeMediaBoard, so it is already active when
            // DataPlayManager sets up the media board.
            DataPlayCanvas.SetActive(true);
            dataPlayManager.initializeMediaBoard();
        }

        public void viewChangeToDataPlay()
        {
            // Hides the countdown number and the whole authentication canvas, leaving the data
            // play canvas visible if viewChangeToPrepareDataPlay ran, then hands control to
            // DataPlayManager.
            readyNumberText.SetActive(false);
            AuthenticationCanvas.SetActive(false);
            //ready to check
            dataPlayManager.checkUseCalibration();
        }
        public void setErrorMsg(string msg)
        {
            // An empty message hides the error object instead of showing blank text; msg must not
            // be null, since its Length is read.
            if (msg.Length > 0)
            {
                errorText.SetActive(true);
                errorText.GetComponent<Text>().text = msg;
            }
            else
            {
                errorText.SetActive(false);
            }
        }

        //////////////////////////// executeInFirst //////////////////////////

        /// <summary>
        /// authentication fail action(first)
        /// </summary>
        /// <param name="errorMsg">クエリパラメータにつけて送られてくるエラーの内容</param>
        public void authenticationError(string errorMsg)
        {
            // The raw code is written first: the authentication, enrollment and scenario error
            // layouts keep it on screen, while the device-wait and expired layouts overwrite it. A
            // code matching no case changes the text but no layout or status.
            infoText.GetComponent<Text>().text = errorMsg;
            switch (errorMsg)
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

                case "Error_Http_httpGetScenario":
                    getScenarioErrorViewControl();
                    break;

                case "Error_Http_httpdownloadScenario":
                    getScenarioErrorViewControl();
                    break;

                case "Error_Scenario_Has_No_Scene":
                    getScenarioErrorViewControl();
                    break;
            }
        }

        public void notAuthenticationError(string notErrorMsg)
        {
            // Only Not_Error_NoDataAssigned has an effect; any other notice is ignored.
            if(notErrorMsg.Equals("Not_Error_NoDataAssigned"))
            {
                setNoDataAssigned();
            }
        }

        public void scenarioDownloadViewControl()
        {
            // Touches only two objects and sets no status, so it relies on an authentication
            // layout already being on screen.
            keyText.SetActive(false);
            progressCircle.SetActive(true);
        }
    }
}
