/*
 * In Awake, spawns the "Circle Glass" resource under the scene's Canvas and hides it. Other
 * scripts then reach that instance's transform and visibility through this component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using PublicScripts;
using PublicScripts.Utils;
using GrapicObject;
using Model;

namespace CalibrationSceneScripts.Utils{
    /// <summary>
    /// The circle exists only after this component's Awake. Before then, getLoadingCircleTr and
    /// SetActive would hit a null field, and isNotNull reports whether it exists yet.
    /// </summary>
    public class LoadingCircleManager : MonoBehaviourWrapper {

        private GameObject loadingCircle;

        private void Awake() {
            this.setLoadingCircle();
        }

        private void Start() {
        }

        private void setLoadingCircle() {
            // The null check lets the method run again without creating a second circle.
            if(this.loadingCircle == null) {
                this.loadingCircle = UnityEngine.Object.Instantiate(Resources.Load("Circle Glass")) as GameObject;
                // Passing false for worldPositionStays keeps the prefab's local layout relative to
                // the first Canvas found, instead of its world position.
                this.loadingCircle.transform.SetParent(FindObjectOfType<Canvas>().transform, false);
                this.loadingCircle.SetActive(false);
            }
        }

        public Transform getLoadingCircleTr() {
            return this.loadingCircle.transform;
        }

        public void SetActive(bool flag) {
            this.loadingCircle.SetActive(flag);
        }

        public bool isNotNull() {
            return this.loadingCircle != null;
        }


    }
}
