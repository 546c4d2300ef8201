using System.Collections;
using ExperimentSceneScripts.ViewModel;
using PublicScripts.Store;
using PublicScripts.Utils;
using UniRx;
using UnityEngine;

/// <summary>
/// Two-eye receiver: it records samples only while the store is not in one-eye mode, pairing each
/// left sample with the right sample of the same frame.
/// </summary>
public class WinGazeReceiverTwoEyes : WinGazeReceiver
{
    /// <summary>
    /// Pairing reads both queues, and the two eyes' callbacks may come on different threads.
    /// </summary>
    private readonly object listGate = new object();

    private void Awake()
    {
        unityMainThreadDispatcher = findGameObject<UnityMainThreadDispatcher>();

        dataPlayManager = findGameObject<DataPlayManager>();

        experimentManager = findGameObject<ExperimentManager>();
    }

    void Start()
    {
        gazeClient = VCGazeClient.getInstance();
        // Registered here and removed on quit with the same method pair.
        gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);
    }

    void Update()
    {
        // Until both eyes report, the one-eye receiver refreshes the pose and the countdown.
        if (!useBothEyes()) return;

        if (Camera.main != null)
        {
            mainCameraAngles = Camera.main.transform.eulerAngles;
            mainCameraPositions = Camera.main.transform.position;
        }
        else
        {
            Debug.Log("camera null");
        }
        eyeTrackingDetectingCheck();
    }

    void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
        float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
    {
        isLeftActive = true;

        if (Singleton<EyeDataStore>.Instance.isOneEye())
        {
            return;
        }

        leftCounter = Params.DETECTING_COUNTER;

        if (isSaving())
        {
            lock (listGate)
            {
                leftEyeList.Add(new GazeInput()
                {
                    time = frame_time,
                    gaze = new Vector2(gaze_x, gaze_y),
                    leftFound = found,
                    cameraAngle = mainCameraAngles,
                    cameraPosition = mainCameraPositions,
                    leftEyelidDistance = eyelid_distance,
                    leftPupilPosition = new Vector2(pupil_x, pupil_y),
                    leftPupilAngle = angle,
                    leftPupilSize = pupil_size,
                    leftUnmap = new Vector2(unmap_x, unmap_y),
                });
                gatherTwoEyeData();
            }
        }

        leftGazePosition = new Vector2(gaze_x, gaze_y);
        setGazePosition();
    }

    void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
        float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
    {
        isRightActive = true;

        if (Singleton<EyeDataStore>.Instance.isOneEye())
        {
            return;
        }

        rightCounter = Params.DETECTING_COUNTER;

        if (isSaving())
        {
            lock (listGate)
            {
                rightEyeList.Add(new GazeInput()
                {
                    time = frame_time,
                    gaze = new Vector2(gaze_x, gaze_y),
                    rightFound = found,
                    cameraAngle = mainCameraAngles,
                    cameraPosition = mainCameraPositions,
                    rightEyelidDistance = eyelid_distance,
                    rightPupilPosition = new Vector2(pupil_x, pupil_y),
                    rightPupilAngle = angle,
                    rightPupilSize = pupil_size,
                    rightUnmap = new Vector2(unmap_x, unmap_y),
                });
                gatherTwoEyeData();
            }
        }

        rightGazePosition = new Vector2(gaze_x, gaze_y);
        setGazePosition();
    }

    bool isSaving()
    {
        return dataPlayManager.saveStatus.Equals(DataSaveStatus.Save) ||
               dataPlayManager.saveStatus.Equals(DataSaveStatus.Flush);
    }

    /// <summary>
    /// Pairs the queue heads while both queues hold a sample. Heads less than 7 ms apart are one
    /// frame: the earlier one carries both eyes' data and the pair is saved. Otherwise the older
    /// head has no partner and is dropped.
    /// </summary>
    void gatherTwoEyeData()
    {
        while (leftEyeList.Count != 0 && rightEyeList.Count != 0)
        {
            GazeInput left = leftEyeList[0];
            GazeInput right = rightEyeList[0];

            if (System.Math.Abs(left.time - right.time) < 7)
            {
                GazeInput info = left.time < right.time ? left : right;
                info.gatherLeftRightElements(left, right);
                info.dataQuality = 1;

                // The save is sent to Unity's main thread through the dispatcher.
                MainThreadDispatcher.SendStartCoroutine(mainSaveTwoEyesGazeInput(left.gaze, right.gaze, info));

                leftEyeList.RemoveAt(0);
                rightEyeList.RemoveAt(0);
                return;
            }

            if (left.time < right.time)
            {
                leftEyeList.RemoveAt(0);
            }
            else
            {
                rightEyeList.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// The aim point is the midpoint of both eyes' latest gaze.
    /// </summary>
    void setGazePosition()
    {
        gazePosition = (leftGazePosition + rightGazePosition) / 2;
    }

    IEnumerator mainSaveTwoEyesGazeInput(Vector2 leftGaze, Vector2 rightGaze, GazeInput info)
    {
        dataPlayManager.saveTwoEyesGazeInput(leftGaze, rightGaze, info);
        yield return null;
    }

    bool useBothEyes()
    {
        return isLeftActive && isRightActive;
    }

    public override void resetParams()
    {
        // Clears both flags and queues; the counters keep their values until the next samples
        // arrive.
        isLeftActive = isRightActive = false;
        lock (listGate)
        {
            resetList();
        }
    }

    private void OnApplicationQuit()
    {
        gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
    }

    public override void connectVrex()
    {
    }

    public override bool isConnectVrex()
    {
        return false;
    }

    public override void callListDebug()
    {
        if (Params.isBuildInUnityEditor)
            Debug.Log("left eye : " + leftEyeList.Count + " , right eye : " + rightEyeList.Count);
    }

    public override Vector2 getGazePosition()
    {
        return gazePosition;
    }
}
