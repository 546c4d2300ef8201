/*
 * Keeps the experiment's left and right gaze-tracking buttons in step with the eye-tracking
 * plugin. Awake registers the gaze, raw-gaze and stream-status callbacks and starts tracking.
 * Raw-gaze callbacks record when each eye last reported and set its button to whether a pupil was
 * found. Stream-status reports record which cameras are streaming, and Update turns a button off
 * when its eye has been silent longer than the timeout. OnApplicationQuit removes the callbacks
 * and stops what Awake started.
 */
using System;
using PublicScripts;
using PublicScripts.Utils;
using UnityEngine;

namespace ExperimentSceneScripts
{
    public class PluginClient : MonoBehaviourWrapper
    {
        private VCGazeClient gazeClient;
        /// <summary>
        /// Timeout in milliseconds; an eye that has been silent for more than 3000 ms has its
        /// button turned off.
        /// </summary>
        private double streamCheckTime = 3000d;
        private ExperimentManager experimentManager;

        private double lastLeftStreamReceivedTime;
        private double lastRightStreamReceivedTime;
        private bool isStreaming;
        private bool beforeStreamingCheckOnce = true;

        private bool isLeftStreaming;
        private bool isRightStreaming;

        private void onLeftGaze(double frame_time, float gaze_x, float gaze_y)
        {
        }

        private void onRightGaze(double frame_time, float gaze_x, float gaze_y)
        {
        }

        private void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
            float pupil_x, float pupil_y, double frame_time,
            float eyelid_distance, float unmap_x, float unmap_y)
        {
            // Stores the plugin's frame_time, which streamingCheck later subtracts from the
            // current epoch milliseconds.
            lastLeftStreamReceivedTime = frame_time;
            experimentManager.setLeftGazeTrackingButton(found);
        }

        private void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
            float pupil_x, float pupil_y, double frame_time,
            float eyelid_distance, float unmap_x, float unmap_y)
        {
            lastRightStreamReceivedTime = frame_time;
            experimentManager.setRightGazeTrackingButton(found);

        }

        public void onStreaming(bool isLeftStreaming, bool isRightStreaming)
        {
            this.isLeftStreaming = isLeftStreaming;
            this.isRightStreaming = isRightStreaming;
            isStreaming = isLeftStreaming | isRightStreaming;

            // Both times restart from now, so each status report gives each eye a fresh 3000 ms
            // before the timeout can fire.
            lastLeftStreamReceivedTime = getCurrTimeMilliseconds();
            lastRightStreamReceivedTime = getCurrTimeMilliseconds();

            // Unless both cameras are streaming, both buttons are turned off, including the one
            // whose camera still streams; later raw-gaze callbacks can turn them back on.
            if (!(isLeftStreaming & isRightStreaming))
            {
                experimentManager.setLeftGazeTrackingButton(false);
                experimentManager.setRightGazeTrackingButton(false);
            }
        }


        void Awake()
        {
            experimentManager = findGameObject<ExperimentManager>();
            gazeClient = VCGazeClient.getInstance();

            // Init Callback
            gazeClient.setGazeCallback(onLeftGaze, onRightGaze);
            gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);

            gazeClient.setStreamCheckCallback(onStreaming);
            gazeClient.startStreamCheck();

            gazeClient.startTracking();
            gazeClient.startStreamEyelidDistance();
            gazeClient.checkStreamStatus();

        }

        // Use this for initialization
        void Start()
        {
            
        }

        void Update()
        {
            streamingCheck(lastLeftStreamReceivedTime, experimentManager.setLeftGazeTrackingButton);
            streamingCheck(lastRightStreamReceivedTime, experimentManager.setRightGazeTrackingButton);
        }

        private void streamingCheck(double lastReceivedTime, Action<bool> gazetrackingBtn)
        {
            // The timeout runs once a stream-status report has said a camera streams.
            if (isStreaming)
            {
                // Example: a last report at 10000 ms and a current time of 13001 ms give 3001,
                // which is above 3000, so the button goes off; this repeats every frame until a
                // new report arrives.
                bool isTimeout = getCurrTimeMilliseconds() - lastReceivedTime > streamCheckTime;

                if (isTimeout)
                {
                    gazetrackingBtn(false);
                }
            }
        }

        void OnApplicationQuit()
        {
            Debug.Log("---------- plugin client QUIT ----------");
            gazeClient.removeGazeCallback(onLeftGaze, onRightGaze);
            gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
            gazeClient.removeStreamCheckCallback(onStreaming);

            gazeClient.stopStreamCheck();
            gazeClient.stopStreamEyelidDistance();
            gazeClient.stopTracking();
        }

        private double getCurrTimeMilliseconds()
        {
            DateTime baseDateTime = new DateTime(1970, 1, 1);
            // Milliseconds since the Unix epoch, rounded up to a whole number.
            return Math.Ceiling((DateTime.UtcNow - baseDateTime).TotalMilliseconds);
        }
    }
}
