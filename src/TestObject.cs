/*
 * Runs debug controls for the experiment scene while Params.isBuildInUnityEditor is set. Each
 * frame, key presses subscribe a log to the right-gaze flag, toggle the data play canvas through a
 * main-thread notification, write log lines, and draw the stored camera's forward ray, and the
 * view status is copied into a text label. The class also holds a quick-start routine that fills
 * the shared send parameters before starting the experiment. A second routine casts a grid of rays
 * from the stored camera and places a sphere wherever one hits.
 */
using System;
using System.Collections.Generic;
using ExperimentSceneScripts.ViewModel;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TestObject : ViewModel {

    /// <summary>
    /// Looked up in Start, and quickStart calls into it, so quickStart has to run after Start.
    /// </summary>
    private EntrypointViewModel entrypointViewModel;
    public Camera subCamera;
    public GameObject gazesphere;
    public Transform DataPlayCanvas;
    /// <summary>
    /// Starts false; the logger added with V reacts only to true values.
    /// </summary>
    public ReactiveProperty<bool> isRightGazeActive = new BoolReactiveProperty(false);
    public ReactiveProperty<int> aaa;
    
    public Text dummyText;

    private void Start() {
        entrypointViewModel = findGameObject<EntrypointViewModel>();
    }

    void Update() {
        // All key handling and the label update are skipped unless this flag is set.
        if (Params.isBuildInUnityEditor) {
            if (Input.GetKeyDown(KeyCode.V)) {
                // Each press adds one more subscription that stays alive, so after three presses a
                // change to true writes three log lines.
                subscribeRightGazeActiveLog();
            }

            if (Input.GetKeyDown(KeyCode.B)) {
                toggleDataPlayCanvas();
            }

            if (Input.GetKeyDown(KeyCode.N)) {
                nnnnn();
            }

            if (Input.GetKeyDown(KeyCode.D)) {
                // Uses the same format as the quick-start test names, for example 0314_0905.
                Debug.Log(DateTime.Now.ToString("MMdd_HHmm"));
            }

            if (Input.GetKeyDown(KeyCode.Z)) {
                // The ray starts at the stored camera's position and points along that camera's
                // forward axis in world space.
                var lookAt = new Ray(ViveCameraStore.Instance.getPosition(), 
                    ViveCameraStore.Instance.getTransformDirection(new Vector3(0f, 0f, 1f)));
                // The line starts at the main camera rather than at the ray's origin, runs 300
                // units along the stored camera's forward direction, and stays in the Scene view
                // for 100 seconds.
                Debug.DrawRay(Camera.main.transform.position, lookAt.direction * 300, Color.magenta, 100);
            }

            // The label is optional; when it is assigned it shows the view status name every
            // frame.
            if (dummyText != null) {
                dummyText.text = ViewStatusStore.Instance.status.Value.ToString();
            }
        }
    } 

    private void subscribeRightGazeActiveLog() {
        // A ReactiveProperty sends its current value on subscribe, so subscribing while the flag
        // is already true logs at once.
        isRightGazeActive.Where(active => active).Subscribe(active => {
            Debug.Log("active : " + active);
        });
    }

    private void toggleDataPlayCanvas() {
        var currentStatus = DataPlayCanvas.gameObject.activeSelf;
        // Passes the inverse of the canvas's own active flag under the SET_CANVAS_DATA_PLAY key,
        // so each B press asks for the opposite state.
        mainThreadNotify("SET_CANVAS_DATA_PLAY", !currentStatus);
    }

    private void nnnnn() {
        Debug.Log("nnnnn");
    }

    private void quickStart(String experimentHost) {
        // The host is appended straight after the timestamp with no separator, so host A gives
        // 0314_0905A.
        var paramVo = new ScenarioStartData {
            testName = DateTime.Now.ToString("MMdd_HHmm") + experimentHost, 
            age = "20",
            gender = "male"
        };

        // Runs only from the ScenarioReady view status; in any other status the call does nothing.
        if (ViewStatusStore.Instance.getStatus() == ViewStatus.ScenarioReady && paramVo.testName != null) {
            // The shared send-parameter store is filled before startExperiment is called.
            DataSendParamStore.Instance.setTestName(paramVo.testName);
            DataSendParamStore.Instance.setAge(paramVo.age);
            DataSendParamStore.Instance.setGender(paramVo.gender);

            entrypointViewModel.startExperiment();
        }
    }

    private void placeGazeSpheresOnGrid() {
        // The offsets form an 11 by 11 grid from -0.5 to 0.5 in steps of 0.1 on both axes. That
        // makes 121 entries in x-major order: every y value for x = -0.5 first, then x = -0.4, and
        // so on.
        var list = new List<Vector2>();
           list.Add(new Vector2( -0.5f, -0.5f));
            list.Add(new Vector2( -0.5f, -0.4f));
            list.Add(new Vector2( -0.5f, -0.3f));
            list.Add(new Vector2( -0.5f, -0.2f));
            list.Add(new Vector2( -0.5f, -0.1f));
            list.Add(new Vector2( -0.5f, 0f));
            list.Add(new Vector2( -0.5f, 0.1f));
            list.Add(new Vector2( -0.5f, 0.2f));
            list.Add(new Vector2( -0.5f, 0.3f));
            list.Add(new Vector2( -0.5f, 0.4f));
            list.Add(new Vector2( -0.5f, 0.5f));
            list.Add(new Vector2( -0.4f, -0.5f));
            list.Add(new Vector2( -0.4f, -0.4f));
            list.Add(new Vector2( -0.4f, -0.3f));
            list.Add(new Vector2( -0.4f, -0.2f));
            list.Add(new Vector2( -0.4f, -0.1f));
            list.Add(new Vector2( -0.4f, 0f));
            list.Add(new Vector2( -0.4f, 0.1f));
            list.Add(new Vector2( -0.4f, 0.2f));
            list.Add(new Vector2( -0.4f, 0.3f));
            list.Add(new Vector2( -0.4f, 0.4f));
            list.Add(new Vector2( -0.4f, 0.5f));
            list.Add(new Vector2( -0.3f, -0.5f));
            list.Add(new Vector2( -0.3f, -0.4f));
            list.Add(new Vector2( -0.3f, -0.3f));
            list.Add(new Vector2( -0.3f, -0.2f));
            list.Add(new Vector2( -0.3f, -0.1f));
            list.Add(new Vector2( -0.3f, 0f));
            list.Add(new Vector2( -0.3f, 0.1f));
            list.Add(new Vector2( -0.3f, 0.2f));
            list.Add(new Vector2( -0.3f, 0.3f));
            list.Add(new Vector2( -0.3f, 0.4f));
            list.Add(new Vector2( -0.3f, 0.5f));
            list.Add(new Vector2( -0.2f, -0.5f));
            list.Add(new Vector2( -0.2f, -0.4f));
            list.Add(new Vector2( -0.2f, -0.3f));
            list.Add(new Vector2( -0.2f, -0.2f));
            list.Add(new Vector2( -0.2f, -0.1f));
            list.Add(new Vector2( -0.2f, 0f));
            list.Add(new Vector2( -0.2f, 0.1f));
            list.Add(new Vector2( -0.2f, 0.2f));
            list.Add(new Vector2( -0.2f, 0.3f));
            list.Add(new Vector2( -0.2f, 0.4f));
            list.Add(new Vector2( -0.2f, 0.5f));
            list.Add(new Vector2( -0.1f, -0.5f));
            list.Add(new Vector2( -0.1f, -0.4f));
            list.Add(new Vector2( -0.1f, -0.3f));
            list.Add(new Vector2( -0.1f, -0.2f));
            list.Add(new Vector2( -0.1f, -0.1f));
            list.Add(new Vector2( -0.1f, 0f));
            list.Add(new Vector2( -0.1f, 0.1f));
            list.Add(new Vector2( -0.1f, 0.2f));
            list.Add(new Vector2( -0.1f, 0.3f));
            list.Add(new Vector2( -0.1f, 0.4f));
            list.Add(new Vector2( -0.1f, 0.5f));
            list.Add(new Vector2( 0f, -0.5f));
            list.Add(new Vector2( 0f, -0.4f));
            list.Add(new Vector2( 0f, -0.3f));
            list.Add(new Vector2( 0f, -0.2f));
            list.Add(new Vector2( 0f, -0.1f));
            list.Add(new Vector2( 0f, 0f));
            list.Add(new Vector2( 0f, 0.1f));
            list.Add(new Vector2( 0f, 0.2f));
            list.Add(new Vector2( 0f, 0.3f));
            list.Add(new Vector2( 0f, 0.4f));
            list.Add(new Vector2( 0f, 0.5f));
            list.Add(new Vector2( 0.1f, -0.5f));
            list.Add(new Vector2( 0.1f, -0.4f));
            list.Add(new Vector2( 0.1f, -0.3f));
            list.Add(new Vector2( 0.1f, -0.2f));
            list.Add(new Vector2( 0.1f, -0.1f));
            list.Add(new Vector2( 0.1f, 0f));
            list.Add(new Vector2( 0.1f, 0.1f));
            list.Add(new Vector2( 0.1f, 0.2f));
            list.Add(new Vector2( 0.1f, 0.3f));
            list.Add(new Vector2( 0.1f, 0.4f));
            list.Add(new Vector2( 0.1f, 0.5f));
            list.Add(new Vector2( 0.2f, -0.5f));
            list.Add(new Vector2( 0.2f, -0.4f));
            list.Add(new Vector2( 0.2f, -0.3f));
            list.Add(new Vector2( 0.2f, -0.2f));
            list.Add(new Vector2( 0.2f, -0.1f));
            list.Add(new Vector2( 0.2f, 0f));
            list.Add(new Vector2( 0.2f, 0.1f));
            list.Add(new Vector2( 0.2f, 0.2f));
            list.Add(new Vector2( 0.2f, 0.3f));
            list.Add(new Vector2( 0.2f, 0.4f));
            list.Add(new Vector2( 0.2f, 0.5f));
            list.Add(new Vector2( 0.3f, -0.5f));
            list.Add(new Vector2( 0.3f, -0.4f));
            list.Add(new Vector2( 0.3f, -0.3f));
            list.Add(new Vector2( 0.3f, -0.2f));
            list.Add(new Vector2( 0.3f, -0.1f));
            list.Add(new Vector2( 0.3f, 0f));
            list.Add(new Vector2( 0.3f, 0.1f));
            list.Add(new Vector2( 0.3f, 0.2f));
            list.Add(new Vector2( 0.3f, 0.3f));
            list.Add(new Vector2( 0.3f, 0.4f));
            list.Add(new Vector2( 0.3f, 0.5f));
            list.Add(new Vector2( 0.4f, -0.5f));
            list.Add(new Vector2( 0.4f, -0.4f));
            list.Add(new Vector2( 0.4f, -0.3f));
            list.Add(new Vector2( 0.4f, -0.2f));
            list.Add(new Vector2( 0.4f, -0.1f));
            list.Add(new Vector2( 0.4f, 0f));
            list.Add(new Vector2( 0.4f, 0.1f));
            list.Add(new Vector2( 0.4f, 0.2f));
            list.Add(new Vector2( 0.4f, 0.3f));
            list.Add(new Vector2( 0.4f, 0.4f));
            list.Add(new Vector2( 0.4f, 0.5f));
            list.Add(new Vector2( 0.5f, -0.5f));
            list.Add(new Vector2( 0.5f, -0.4f));
            list.Add(new Vector2( 0.5f, -0.3f));
            list.Add(new Vector2( 0.5f, -0.2f));
            list.Add(new Vector2( 0.5f, -0.1f));
            list.Add(new Vector2( 0.5f, 0f));
            list.Add(new Vector2( 0.5f, 0.1f));
            list.Add(new Vector2( 0.5f, 0.2f));
            list.Add(new Vector2( 0.5f, 0.3f));
            list.Add(new Vector2( 0.5f, 0.4f));
            list.Add(new Vector2( 0.5f, 0.5f));
           
           // Each offset becomes the direction (x, y, 1) in camera space, which is then turned
           // into world space. The factor of 200 only changes the length, which a ray ignores, so
           // the corner (0.5, 0.5) aims about 35 degrees off forward. With no distance given, the
           // cast reaches any collider along the line, and a miss adds nothing.
           foreach (var offset in list) {
               if (Physics.Raycast(new Ray(ViveCameraStore.Instance.getPosition(), ViveCameraStore.Instance.getTransformDirection(new Vector3(offset.x, offset.y, 1f) * 200)), out var hit)) {     
                   // Loads the GazeSphere resource on every hit and creates a separate copy with
                   // no parent, so its localPosition is the same as its world position.
                   var gaze = Instantiate(Resources.Load("GazeSphere")) as GameObject;
                   // The copy is placed exactly at the hit point and then made active.
                   gaze.transform.localPosition = new Vector3(hit.point.x, hit.point.y, hit.point.z); 
                   gaze.SetActive(true);
               }
           }
    }
}
