/*
 * viewUpdate maps notification strings onto the logo image, the calibration point and the loading
 * circle. Each target's setter returns quietly when that target is null. Awake finds the
 * LoadingCircleManager first. It then subscribes to the eye-data store, so whichever eye-type
 * observable fires decides whether a two-eye or one-eye view model is found and passed to
 * addListener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using PublicScripts;
using PublicScripts.Utils;
using PublicScripts.Store;
using GrapicObject;
using Model;
using CalibrationSceneScripts.ViewModel;
using CalibrationSceneScripts.Utils;

namespace CalibrationSceneScripts.View{
    public class CalibrationView : PublicScripts.View {

        /// <summary>
        /// Null until an eye-type observable emits. If both emit, the later one overwrites this
        /// field, but both were already passed to addListener.
        /// </summary>
        private CalibrationViewModel calibrationViewModel;
        public FadableImage logoImage;
        private LoadingCircleManager loadingCircleManager;
        public CalibrationPoint calibration_point;

        private void Awake() {
            this.initGameObject();
            this.initViewModel();
        }

        // Use this for initialization
        private void Start() {
        }

        /// <summary>
        /// data1 is cast to the type each key expects: bool, Vector2, Action or Color32. A value of
        /// another type throws InvalidCastException. A null for a bool, Vector2 or Color32 key
        /// throws NullReferenceException on unboxing. Keys not listed fall through and do nothing.
        /// </summary>
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null){
            switch (notiString) {
                case "SET_APPEAR_LOGO_IMAGE_CALIBRATION":
                    this.setAppearLogoImage((bool)data1);
                    break;
                case "SET_ACTIVE_LOGO_IMAGE_CALIBRATION":
                    this.setActiveLogoImage((bool)data1);
                    break;
                case "SET_ACTIVE_LOADING_CIRCLE_CALIBRATION":
                    this.setActiveLoadingCircle((bool)data1);
                    break;
                case "SET_ACTIVE_CALIBRATION_POINT":
                    this.setActiveCalibrationPoint((bool)data1);
                    break;
                case "SET_POSITION_CALIBRATION_POINT":
                    this.setPositionCalibrationPoint((Vector2)data1);
                    break;
                case "SET_MOVE_FINISHED_CALLBACK_CALIBRATION_POINT":
                    this.setMoveFinishedCallbackCalibrationPoint((Action)data1);
                    break;
                case "SET_COLOR_CALIBRATION_POINT":
                    this.setColorCalibrationPoint((Color32)data1);
                    break;
                case "SET_START_CALIBRATION_CALLBACK_LOGO_IMAGE":
                    this.setStartCalibrationCallbackLogoImage((Action)data1);
                    break;
                case "SET_CALLBACK_AND_MOVE_CALIBRATION_POINT":
                    this.setCallbackAndMove((Vector2)data1);
                    break;
            }
        }

        /// <summary>
        /// When showing, the object is activated before SetVisible so it is active when made
        /// visible. When hiding, it only fades out and stays active; deactivating needs
        /// SET_ACTIVE_LOGO_IMAGE_CALIBRATION.
        /// </summary>
        private void setAppearLogoImage(bool flag) {
            if(logoImage == null) {
                return;
            }

            if(flag) {
                logoImage.gameObject.SetActive(true);
                logoImage.SetVisible();
            } else {
                logoImage.setFadeOut();
            }
        }

        private void setActiveLogoImage(bool flag) {
            if(logoImage == null) {
                return;
            }

            logoImage.gameObject.SetActive(flag);
        }

        private void setActiveCalibrationPoint(bool flag) {
            if(calibration_point == null) {
                return;
            }

            calibration_point.gameObject.SetActive(flag);
        }

        private void setPositionCalibrationPoint(Vector2 pos) {
            if(calibration_point == null) {
                return;
            }

            calibration_point.SetPosition(pos);
        }

        private void setColorCalibrationPoint(Color32 color) {
            if(calibration_point == null) {
                return;
            }

            // Looks up the Image on every call, so the calibration point must carry an Image
            // component.
            calibration_point.GetComponent<Image>().color = color;
        }

        private void setMoveFinishedCallbackCalibrationPoint(Action action) {
            if(calibration_point == null) {
                return;
            }

            // Wraps the plain Action in the delegate type that CalibrationPoint's setter takes.
            this.calibration_point.setMoveFinishedCallback(new CalibrationPoint.HandleMovingFinished(action));
        }

        private void setCallbackAndMove(Vector2 point) {
            if(calibration_point == null) {
                return;
            }

            this.calibration_point.setCallbackAndMove(point);
        }

        /// <summary>
        /// The manager is null if initGameObject found none, and then this call is ignored.
        /// </summary>
        private void setActiveLoadingCircle(bool flag) {
            if(loadingCircleManager == null) {
                return;
            }

            this.loadingCircleManager.SetActive(flag);
        }

        private void setStartCalibrationCallbackLogoImage(Action action) {
            if(logoImage == null) {
                return;
            }

            // Wraps the Action in FadableImage's delegate type, as for the calibration point.
            this.logoImage.setStartCalibrationCallback(new FadableImage.HandleFadeFinished(action));
        }

        /// <summary>
        /// AddTo ties both subscriptions to this gameObject, so they end when it is destroyed. Each
        /// emission looks up the view model again and calls addListener again.
        /// </summary>
        public override void initViewModel() {
            EyeDataStore.Instance.IsEyeTypeTwoEyesObservable().Subscribe(_ => 
            {
                this.calibrationViewModel = this.findGameObject<TwoEyesCalibrationViewModel>();
                this.addListener(this.calibrationViewModel);
            }).AddTo(gameObject);
            EyeDataStore.Instance.IsEyeTypeOneEyeObservable().Subscribe(_ => 
            {
                this.calibrationViewModel = this.findGameObject<OneEyeCalibrationViewModel>();
                this.addListener(this.calibrationViewModel);
            }).AddTo(gameObject);
        }

        /// <summary>
        /// The guard stops a repeated call from replacing a manager that was already found.
        /// </summary>
        private void initGameObject() {
            if(this.loadingCircleManager != null) {
                return;
            }

            this.loadingCircleManager = this.findGameObject<LoadingCircleManager>();
        }
    }
}
