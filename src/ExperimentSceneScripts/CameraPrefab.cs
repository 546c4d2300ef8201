/*
 * Keeps exactly one of two camera rig prefabs, tracked or untracked, loaded from Resources. It
 * points ViveCameraStore and the optional canvases at the rig's child tagged MainCamera.
 * setIsTracked runs a coroutine that finds the other rig by its instantiated name, destroys it,
 * creates the requested one and signals the listener a frame later. Start creates a rig from
 * isTracked, which is false unless setIsTracked ran first.
 */
using GrapicObject;
using PublicScripts;
using System.Collections;
using UniRx;
using UnityEngine;

namespace ExperimentSceneScripts
{
    public class CameraPrefab : MonoBehaviourWrapper
    {
        private string CameraRig = "[CameraRig]";

        private string CameraRigNoTrack = "[CameraRigNoTrack]";

        /// <summary>
        /// Unity appends this suffix to names of instantiated objects, so rigs are found by prefab
        /// name plus suffix.
        /// </summary>
        private string clone = "(Clone)";

        private bool isTracked;

        public Canvas DataSendCanvas;

        public Canvas fixedBoardCanvas;

        private GameObject canvasObject;

        private GameObject cameraObject;

        private Camera canvasCamera;

        private string camToBeCreated;

        private string camToBeRemoved;

        void Awake()
        {
        }

        void Start()
        {
            GameObject prefabCamera;
            if (isTracked)
            {
                prefabCamera = Instantiate(Resources.Load(CameraRig)) as GameObject;
            }
            else
            {
                prefabCamera = Instantiate(Resources.Load(CameraRigNoTrack)) as GameObject;
            }
            setOtherCamera(prefabCamera);
        }

        public void setIsTracked(bool flag, Subject<Unit> cameraRemoveListener)
        {
            isTracked = flag;
            if (isTracked)
            {
                StartCoroutine(setCamera(CameraRigNoTrack, CameraRig, cameraRemoveListener));
            }
            else
            {
                StartCoroutine(setCamera(CameraRig, CameraRigNoTrack, cameraRemoveListener));
            }
        }

        private IEnumerator setCamera(string cameraToBeRemoved, string cameraToBeCreated, Subject<Unit> cameraRemoveListener)
        {
            this.camToBeCreated = cameraToBeCreated;
            this.camToBeRemoved = cameraToBeRemoved;
            // When the requested rig already exists, nothing is destroyed or created and the
            // listener is signalled at once.
            if (GameObject.Find(this.camToBeCreated + clone) != null)
            {
                cameraRemoveListener.OnNext(Unit.Default);
                yield break;
            }
            GameObject cameraToRemove = GameObject.Find(this.camToBeRemoved + clone);
            if (cameraToRemove != null)
            {
                Destroy(cameraToRemove);
            }

            GameObject prefabCamera = Instantiate(Resources.Load(this.camToBeCreated)) as GameObject;

            setOtherCamera(prefabCamera);
            // Destroy takes effect at the end of the frame, so waiting one frame means the old rig
            // is gone before the listener is signalled.
            yield return null;
            if (cameraRemoveListener != null) { cameraRemoveListener.OnNext(Unit.Default); }
        }

        /// <summary>
        /// Searches direct children only and returns the first one tagged MainCamera, or null when
        /// there is none.
        /// </summary>
        private Camera getMainCamera(Transform prefabCameraTr)
        {
            int childCnt = prefabCameraTr.childCount;
            for (int i = 0; i < childCnt; i++)
            {
                if (prefabCameraTr.GetChild(i).CompareTag("MainCamera"))
                {
                    return prefabCameraTr.GetChild(i).GetComponent<Camera>();
                }
            }
            return null;
        }

        /// <summary>
        /// With no tagged camera, the store and canvases keep their previous camera and only a log
        /// line is written.
        /// </summary>
        private void setOtherCamera(GameObject prefabCamera)
        {
            canvasCamera = getMainCamera(prefabCamera.transform);
            if (canvasCamera != null)
            {
                ViveCameraStore.Instance.setCamera(canvasCamera);
                if (DataSendCanvas != null)
                {
                    DataSendCanvas.worldCamera = canvasCamera;
                }
                if (fixedBoardCanvas != null)
                {
                    fixedBoardCanvas.worldCamera = canvasCamera;
                }
            }
            else
            {
                Debug.Log("Camera Not Found");
            }
        }
    }
}
