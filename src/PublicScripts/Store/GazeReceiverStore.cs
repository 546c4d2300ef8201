using System;
using Model;
using UniRx;
using UnityEngine;

namespace PublicScripts.Store
{
    /// <summary>
    /// Turns the eye tracker's raw gaze into one GazeInput per eye sample, and holds the aim point
    /// that GazeReceiverViewModel works out from them. Samples arrive on the eye tracker's thread;
    /// subscribers move to the main thread themselves.
    /// </summary>
    public class GazeReceiverStore : Singleton<GazeReceiverStore>
    {
        private VCGazeClient gazeClient;
        private readonly object gate = new object();
        private Vector2 gazePosition = Vector2.zero;
        private Vector3 mainCameraAngles = Vector3.zero;
        private Vector3 mainCameraPositions = Vector3.zero;

        private readonly Subject<GazeInput> leftGaze = new Subject<GazeInput>();
        private readonly Subject<GazeInput> rightGaze = new Subject<GazeInput>();

        public IObservable<GazeInput> leftGazeStream => leftGaze;

        public IObservable<GazeInput> rightGazeStream => rightGaze;

        /// <summary>
        /// Registration waits until the eye type is known, since the subscribers filter samples by
        /// it; reading the property here also creates it.
        /// </summary>
        private void Awake()
        {
            gazeClient = VCGazeClient.getInstance();
            Singleton<EyeDataStore>.Instance.eyeTypeAsObservable
                .Where(type => !type.Equals(EyeType.Default))
                .Take(1)
                .Subscribe(_ => gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze));
        }

        /// <summary>
        /// The head pose is cached once a frame, so each sample carries the latest frame's pose.
        /// </summary>
        private void Update()
        {
            if (Camera.main == null) return;
            lock (gate)
            {
                mainCameraAngles = Camera.main.transform.eulerAngles;
                mainCameraPositions = Camera.main.transform.position;
            }
        }

        private void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
            float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            var input = newGazeInput(frame_time, gaze_x, gaze_y);
            input.leftFound = input.oneEyeFound = found;
            input.leftEyelidDistance = input.oneEyelidDistance = eyelid_distance;
            input.leftPupilSize = input.oneEyePupilSize = pupil_size;
            input.leftPupilAngle = input.oneEyePupilAngle = angle;
            input.leftPupilPosition = input.oneEyePupilPosition = new Vector2(pupil_x, pupil_y);
            input.leftUnmap = input.oneEyeUnmap = new Vector2(unmap_x, unmap_y);
            leftGaze.OnNext(input);
        }

        private void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
            float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
        {
            var input = newGazeInput(frame_time, gaze_x, gaze_y);
            input.rightFound = input.oneEyeFound = found;
            input.rightEyelidDistance = input.oneEyelidDistance = eyelid_distance;
            input.rightPupilSize = input.oneEyePupilSize = pupil_size;
            input.rightPupilAngle = input.oneEyePupilAngle = angle;
            input.rightPupilPosition = input.oneEyePupilPosition = new Vector2(pupil_x, pupil_y);
            input.rightUnmap = input.oneEyeUnmap = new Vector2(unmap_x, unmap_y);
            rightGaze.OnNext(input);
        }

        /// <summary>
        /// The eye's fields are filled twice, as that eye and as the one eye, so the sample serves
        /// both the one-eye and the two-eye record.
        /// </summary>
        private GazeInput newGazeInput(double frame_time, float gaze_x, float gaze_y)
        {
            lock (gate)
            {
                return new GazeInput
                {
                    time = frame_time,
                    gaze = new Vector2(gaze_x, gaze_y),
                    cameraAngle = mainCameraAngles,
                    cameraPosition = mainCameraPositions,
                };
            }
        }

        public void setGazePosition(Vector2 position)
        {
            lock (gate) gazePosition = position;
        }

        public Vector2 getGazePosition()
        {
            lock (gate) return gazePosition;
        }

        /// <summary>
        /// The samples waiting to be paired are held by GazeReceiverViewModel; nothing happens
        /// without one.
        /// </summary>
        public void resetList()
        {
            var receiver = findGameObject<GazeReceiverViewModel>();
            if (receiver != null) receiver.resetList();
        }

        public void callListDebug()
        {
            var receiver = findGameObject<GazeReceiverViewModel>();
            if (receiver != null) receiver.callListDebug();
        }

        private void OnApplicationQuit()
        {
            gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
        }
    }
}
