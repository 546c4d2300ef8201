using System;
using UniRx;
using UnityEngine;

namespace PublicScripts.Store
{
    /// <summary>
    /// Holds whether each eye camera is streaming and whether each eye is found. It starts the eye
    /// tracker itself and takes the first streaming report from the tracker's stream check, since
    /// EyeDataStore sets the eye type from that report and ReconnectChecker only reports once the
    /// eye type is known. Later reports come from ReconnectChecker through on*Streaming.
    /// </summary>
    public class GazePluginClientStore : Singleton<GazePluginClientStore>
    {
        private VCGazeClient gazeClient;
        private readonly object firstReportGate = new object();
        private bool firstReportTaken;

        /// <summary>
        /// Replays the current state, so panels built after a scene load show it at once; both
        /// start as not streaming.
        /// </summary>
        private readonly ReactiveProperty<bool> leftGazeStraming = new BoolReactiveProperty(false);
        private readonly ReactiveProperty<bool> rightGazeStraming = new BoolReactiveProperty(false);

        /// <summary>
        /// Not replayed: EyeDataStore takes only the first value, so it must be a real report.
        /// </summary>
        private readonly Subject<Tuple<bool, bool>> bothGazeStraming = new Subject<Tuple<bool, bool>>();

        public ReactiveProperty<bool> leftEyeFoundFlag = new BoolReactiveProperty(false);
        public ReactiveProperty<bool> rightEyeFoundFlag = new BoolReactiveProperty(false);

        public void init()
        {
        }

        /// <summary>
        /// Starts the eye tracker as PluginClient.Awake does, with a stream-check callback that
        /// takes only the first report.
        /// </summary>
        private void Awake()
        {
            gazeClient = VCGazeClient.getInstance();
            gazeClient.setStreamCheckCallback(onFirstStreamCheck);
            gazeClient.startStreamCheck();

            gazeClient.startTracking();
            gazeClient.startStreamEyelidDistance();
            gazeClient.checkStreamStatus();
        }

        /// <summary>
        /// May run off the main thread. The eye-type property is read before the report goes out,
        /// since EyeDataStore.setEyeType throws until it exists; the eye type it sets is logged.
        /// </summary>
        private void onFirstStreamCheck(bool isLeftStreaming, bool isRightStreaming)
        {
            lock (firstReportGate)
            {
                if (firstReportTaken) return;
                firstReportTaken = true;
            }
            gazeClient.removeStreamCheckCallback(onFirstStreamCheck);

            var eyeDataStore = Singleton<EyeDataStore>.Instance;
            _ = eyeDataStore.eyeTypeAsObservable;
            onStreaming(isLeftStreaming, isRightStreaming);
            string oneEye = !eyeDataStore.isOneEye() ? "" : eyeDataStore.isOnlyRightEyeActive() ? " (Right)" : " (Left)";
            Debug.Log("[GazePluginClientStore] streaming left:" + isLeftStreaming + " right:" + isRightStreaming
                + " -> eye type : " + eyeDataStore.getEyeType() + oneEye);
        }

        public IObservable<Tuple<bool, bool>> bothGazeStramingAsObservable => bothGazeStraming;

        public IObservable<bool> leftGazeStramingAsObservable() => leftGazeStraming;

        public IObservable<bool> rightGazeStramingAsObservable() => rightGazeStraming;

        public IObservable<bool> leftEyeFoundAsObservable() => leftEyeFoundFlag;

        public IObservable<bool> rightEyeFoundAsObservable() => rightEyeFoundFlag;

        public void onLeftStreaming(bool isStreaming)
        {
            leftGazeStraming.Value = isStreaming;
        }

        public void onRightStreaming(bool isStreaming)
        {
            rightGazeStraming.Value = isStreaming;
        }

        public void onStreaming(bool isLeftStreaming, bool isRightStreaming)
        {
            leftGazeStraming.Value = isLeftStreaming;
            rightGazeStraming.Value = isRightStreaming;
            bothGazeStraming.OnNext(Tuple.Create(isLeftStreaming, isRightStreaming));
        }

        private void OnApplicationQuit()
        {
            gazeClient.removeStreamCheckCallback(onFirstStreamCheck);
            gazeClient.stopStreamCheck();
            gazeClient.stopStreamEyelidDistance();
            gazeClient.stopTracking();
        }
    }
}
