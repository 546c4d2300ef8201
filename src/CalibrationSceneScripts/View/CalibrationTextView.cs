/*
 * Drives the calibration scene's info text and logo image in response to notifications from a
 * calibration view model. In Awake, initViewModel subscribes to the eye-type observables from
 * EyeDataStore. Whichever one fires finds the matching one-eye or two-eye view model in the scene
 * and registers this view as its listener. After that, the view model's notifications reach
 * viewUpdate, which dispatches on the notification string to small helpers that forward to the
 * FadableText and FadableImage components.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CalibrationSceneScripts.ViewModel;
using GrapicObject;
using PublicScripts.Store;

namespace CalibrationSceneScripts.View
{
    /**
    <summary>
    CalibrationTextView.cs
    - for controlling Calibration View
    </summary>
    */
    public class CalibrationTextView : PublicScripts.View {
        /// <summary>
        /// Assigned inside the eye-type subscriptions in initViewModel, so it stays null until one
        /// of them emits.
        /// </summary>
        private CalibrationViewModel calibrationViewModel;

        /// <summary>
        /// Both references are optional: each helper returns without doing anything when its
        /// component is unassigned.
        /// </summary>
        public FadableText infoText;
        public FadableImage logoImage;

        void Awake()
        {
            initViewModel();
        }

        void Start(){
        }
        
        /// <summary>
        /// Strings this switch does not list are ignored by this view. The payload types are fixed
        /// by the case: a string for the message cases and a bool for the appear and active cases,
        /// so a different type throws InvalidCastException at the cast.
        /// </summary>
        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "SET_UN_FADE_OUT_INFO_TEXT_CALIBRATION":
                    setUnFadeOutInfoText();
                    break;
                case "SET_MSG_START_TEXT_CALIBRATION":
                    setMsgInfoText((string)data1);
                    break;
                case "REMOVE_INFO_TEXT_FADE_OUT_CALLBACK":
                    removeFadeOutCallback();
                    break;
                case "SET_APPEAR_INFO_TEXT_CALIBRATION":
                    setAppearInfoText((bool)data1);
                    break;
                case "SET_ACTIVE_START_TEXT_CALIBRATION":
                    setActiveInfoText((bool)data1);
                    break;
                case "SET_FADEOUT_FINISHED_CALLBACK_INFO_TEXT":
                    setFadeOutFinishedCallbackInfoText();
                    break;
                case "SET_MSG_AND_RESET_INFO_TEXT_CALIBRATION":
                    // The seconds value arrives as data2 and must be a boxed int, since an
                    // unboxing cast to int fails on any other numeric type.
                    setMsgAndResetInfoText((string)data1, (int)data2);
                    break;
            }
        }



        void setMsgInfoText(string msg){
            if(infoText == null){
                return;
            }
            infoText.SetMsg(msg);
        }

        void setUnFadeOutInfoText(){
            if(infoText == null){
                return;
            }
            infoText.UnFadeOut();
        }

        void setAppearInfoText(bool flag){
            if(infoText == null){
                return;
            }
            if(flag){
                infoText.SetVisible();
            }else{
                infoText.FadeOut();
            }
        }

        void setActiveInfoText(bool flag){
            if(infoText != null){
                infoText.gameObject.SetActive(flag);
            }
        }

        void removeFadeOutCallback(){
            if(infoText == null){
                return;
            }
            infoText.removeFadeOutCallback();
        }

        void setFadeOutFinishedCallbackInfoText(){
            if(infoText == null){
                return;
            }
            // Hands both methods to infoText, which decides when to call them. Together they put
            // back the trigger prompt and reveal the logo.
            infoText.setFadeFinishedCallback(ShowStartMessage, ShowLogo);
        }

        void setMsgAndResetInfoText(string msg, int seconds){
            if(infoText == null){
                return;
            }
            infoText.ShowMessageAndReset(msg, seconds);
        }

        /// <summary>
        /// Subscriptions are tied to this GameObject with AddTo, so they are disposed when it is
        /// destroyed. If both eye-type observables emit, addListener runs for each and the field
        /// keeps the view model found last.
        /// </summary>
        public override void initViewModel(){
            EyeDataStore.Instance.IsEyeTypeTwoEyesObservable()
            .Subscribe((type) =>
            {
                calibrationViewModel = this.findGameObject<TwoEyesCalibrationViewModel>();
                addListener(calibrationViewModel);
            }).AddTo(this.gameObject);

            EyeDataStore.Instance.IsEyeTypeOneEyeObservable()
            .Subscribe((_) =>
            {
                calibrationViewModel = this.findGameObject<OneEyeCalibrationViewModel>();
                addListener(calibrationViewModel);
            }).AddTo(this.gameObject);
        }

        void ShowStartMessage()
        {
            if(infoText == null){
                return;
            }
            // This replaces whatever message was shown before and forces the text visible,
            // regardless of any fade state.
            infoText.SetMsg("Press Trigger to Start Calibration");
            infoText.SetVisible();
        }

        void ShowLogo()
        {
            if(logoImage == null){
                return;
            }
            logoImage.SetVisible();
        }
    }
}
