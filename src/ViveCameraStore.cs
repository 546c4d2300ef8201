/*
 * Holds a camera as an observable value and reads position, local position, local rotation and
 * direction conversions from its transform.
 */
using PublicScripts;
using UniRx;
using UnityEngine;

public class ViveCameraStore : Singleton<ViveCameraStore> {
    private ReactiveProperty<Camera> camera;
    
    private void Awake() {
        // Starts empty, and every getter below reads the camera's transform, so setCamera must run
        // before any of them.
        camera = new ReactiveProperty<Camera>();
    }
    
    public void setCamera(Camera c) {
        camera.Value = c;
    }

    public Camera getCamera() {
        return camera.Value;
    }

    public Vector3 getPosition() {
        return getCamera().transform.position;
    }
    
    public Vector3 getLocalPosition() {
        return getCamera().transform.localPosition;
    }
    
    public Vector3 getLocalEulerAngles() {
        return getCamera().transform.localEulerAngles;
    }

    public Vector3 getTransformDirection(Vector3 v) {
        return getCamera().transform.TransformDirection(v);
    }
    
}
