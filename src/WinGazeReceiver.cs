/*
 * Receives raw per-eye gaze samples through VCGazeClient callbacks, tracks which eyes are
 * reporting, and forwards samples to DataPlayManager while it is saving or flushing. The abstract
 * base holds the shared state: activity flags, per-eye countdowns, per-eye sample lists, and the
 * last camera pose and gaze position. WinGazeReceiverOneEye registers its handlers in Start and
 * removes them on application quit. Update counts the countdowns down and caches the camera pose
 * that each stored sample is stamped with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExperimentSceneScripts.ViewModel;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UniRx;
using UnityEngine;
using static PluginParams;

/// <summary>
/// Shared state for gaze receivers; subclasses decide how raw samples fill the per-eye lists and
/// when the activity flags are set.
/// </summary>
public abstract class WinGazeReceiver : MonoBehaviourWrapper
{
    protected DataPlayManager dataPlayManager;
    protected UnityMainThreadDispatcher unityMainThreadDispatcher;
    protected ExperimentManager experimentManager;
    protected VCGazeClient gazeClient;

    protected bool isLeftActive = false;
    protected bool isRightActive = false;

    protected int leftCounter = 0;
    protected int rightCounter = 0;

    protected List<GazeInput> leftEyeList = new List<GazeInput>();
    protected List<GazeInput> rightEyeList = new List<GazeInput>();

    protected Vector3 mainCameraAngles = Vector3.zero;
    protected Vector3 mainCameraPositions = Vector3.zero;

    protected Vector2 gazePosition = Vector2.zero;
    
    protected Vector2 leftGazePosition = Vector2.zero;
    protected Vector2 rightGazePosition = Vector2.zero;
    
    public abstract void connectVrex();

    public abstract bool isConnectVrex();

    public abstract void resetParams();

    public abstract void callListDebug();

    public abstract Vector2 getGazePosition();

    /// <summary>
    /// Sends a message to Sentry from inside a coroutine, so a caller can start it through a
    /// dispatcher; the coroutine ends after yielding once.
    /// </summary>
    protected IEnumerator mainSendMessage(string message, string logger = null)
    {
        SentryManager.sendMessage(message, logger);
        yield return null;
    }

    protected void resetList()
    {
        leftEyeList.Clear();
        rightEyeList.Clear();
    }
    
    /// <summary>
    /// Runs once per frame. A flag clears only on the Update after its counter reaches zero: if the
    /// counter were refilled to 3, the flag would drop on the fourth Update without a new sample.
    /// </summary>
    protected void eyeTrackingDetectingCheck()
    {
        if (leftCounter > 0)
        {
            leftCounter--;
        }
        else
        {
            isLeftActive = false;
        }

        if (rightCounter > 0)
        {
            rightCounter--;

        }
        else
        {
            isRightActive = false;            
        }        
    }

    /// <summary>
    /// Treats an eyelid distance strictly below 5 as closed; exactly 5 counts as open.
    /// </summary>
    protected bool getBlinkStatus(float eyelidDistacne)
    {
        return eyelidDistacne < 5;
    }
}

public class WinGazeReceiverOneEye : WinGazeReceiver
{
    private void Awake()
    {
        // Resolved in Awake so dataPlayManager exists before Start registers the handlers that
        // read it.
        unityMainThreadDispatcher = findGameObject<UnityMainThreadDispatcher>();
                
        dataPlayManager = findGameObject<DataPlayManager>();
        
        experimentManager = findGameObject<ExperimentManager>();
    }

    void Start()
    {
        gazeClient = VCGazeClient.getInstance();
        // From here on the client calls these handlers for each eye; the same delegates are
        // removed on quit.
        gazeClient.setRawGazeCallback(onLeftRawGaze, onRightRawGaze);
    }

    void Update()
    {
        // While both eyes report, this receiver stops refreshing the pose; the activity countdown
        // runs on, so the flags clear once an eye stops reporting.
        eyeTrackingDetectingCheck();
        if (useBothEyes()) return;
        
        // The cached pose is stamped onto every stored sample; without a main camera the previous
        // pose, initially zero, is reused.
        if (Camera.main != null)
        {
            mainCameraAngles = Camera.main.transform.eulerAngles;
            mainCameraPositions = Camera.main.transform.position;
        }
        else
        {
            Debug.Log("camera null");
        }
    }

    void onLeftRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
        float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
    {
        // Marked active before the two-eye check, so the flag is set even when the two-eye store
        // takes over; only the countdown refill is skipped in that case.
        isLeftActive = true;

        if (Singleton<EyeDataStore>.Instance.isTwoEyes())
        {
            return;
        }

        leftCounter = Params.DETECTING_COUNTER;

        // Samples are kept only while saving or flushing; otherwise the handler just updates the
        // gaze position.
        if (dataPlayManager.saveStatus.Equals(DataSaveStatus.Save) ||
            dataPlayManager.saveStatus.Equals(DataSaveStatus.Flush))
        {                       
            leftEyeList.Add(new GazeInput()
            {
                time = frame_time,
                gaze = new Vector2(gaze_x, gaze_y),
                oneEyeFound = found,                
                cameraAngle = mainCameraAngles,
                cameraPosition = mainCameraPositions,
                oneEyelidDistance = eyelid_distance,
                oneEyePupilPosition = new Vector2(pupil_x, pupil_y),
                oneEyePupilAngle = angle,
                oneEyePupilSize = pupil_size,
                oneEyeUnmap = new Vector2(unmap_x, unmap_y),                
            });
            
            // The list was just appended to, so this check passes and the oldest stored sample is
            // forwarded and removed at once.
            if (checkLeftGazeData()) gatherLeftEyeData();
        }

        setGazePosition(gaze_x, gaze_y);
    }

    void onRightRawGaze(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
        float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y)
    {
        isRightActive = true;

        if (Singleton<EyeDataStore>.Instance.isTwoEyes())
        {
            return;
        }

        rightCounter = Params.DETECTING_COUNTER;

        if (dataPlayManager.saveStatus.Equals(DataSaveStatus.Save) ||
            dataPlayManager.saveStatus.Equals(DataSaveStatus.Flush))
        {                        
            rightEyeList.Add(new GazeInput()
            {
                time = frame_time,
                gaze = new Vector2(gaze_x, gaze_y),
                oneEyeFound = found,                
                cameraAngle = mainCameraAngles,
                cameraPosition = mainCameraPositions,
                oneEyelidDistance = eyelid_distance,
                oneEyePupilPosition = new Vector2(pupil_x, pupil_y),
                oneEyePupilAngle = angle,
                oneEyePupilSize = pupil_size,
                oneEyeUnmap = new Vector2(unmap_x, unmap_y),                
            });
            
            if (checkRightGazeData()) gatherRightEyeData();
        }

        setGazePosition(gaze_x, gaze_y);
    }

    void gatherLeftEyeData()
    {
        // Takes the oldest sample, sets its quality to 1, hands it to DataPlayManager in a
        // coroutine started through UniRx's MainThreadDispatcher, then removes it from the list.
        GazeInput tmpData = leftEyeList[0];

        tmpData.dataQuality = 1;

        MainThreadDispatcher.SendStartCoroutine(mainSaveGazeInput(tmpData.gaze, tmpData));

        leftEyeList.RemoveAt(0);
    }

    void gatherRightEyeData()
    {
        GazeInput tmpData = rightEyeList[0];

        tmpData.dataQuality = 1;

        MainThreadDispatcher.SendStartCoroutine(mainSaveGazeInput(tmpData.gaze, tmpData));

        rightEyeList.RemoveAt(0);
    }

    bool checkLeftGazeData()
    {
        return (leftEyeList.Count != 0);
    }

    bool checkRightGazeData()
    {
        return (rightEyeList.Count != 0);
    }

    /// <summary>
    /// Holds the latest sample from either eye, so getGazePosition reflects whichever handler ran
    /// last.
    /// </summary>
    void setGazePosition(float x, float y)
    {
        gazePosition = new Vector2(x, y);
    }

    IEnumerator mainSaveGazeInput(Vector2 gaze, GazeInput info)
    {
        dataPlayManager.saveOneEyeGazeInput(gaze, info);
        yield return null;
    }

    bool useBothEyes()
    {
        return isLeftActive && isRightActive;
    }

    public override void resetParams()
    {
        // The counters are not reset, so a countdown already in progress keeps running down in
        // Update.
        isLeftActive = isRightActive = false;
        resetList();
    }

    private void OnApplicationQuit()
    {
        gazeClient.removeRawGazeCallback(onLeftRawGaze, onRightRawGaze);
    }

    public override void connectVrex()
    {
    }

    /// <summary>
    /// This receiver has no connection step and always reports not connected.
    /// </summary>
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
