/*
 * Runs the quick start form. It fills the experiment name with the current time, checks the name
 * and age fields, colours the start button blue or red and arms quickStartFlag. On a click it
 * stores name, age and gender in DataSendParamStore and starts the experiment through
 * EntrypointViewModel. Field edits and status changes each push into quickStartBtnColorStream,
 * whose two filters decide the colour. The app status button shows the current ViewStatusStore
 * status.
 */
using System;
using ExperimentSceneScripts.ViewModel;
using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
namespace PublicScripts
{
    public class QuickStartVM : ViewModel
    {
        /// <summary>
        /// Carries no data; each subscriber reads the fields and status at the moment of emission.
        /// </summary>
        private Subject<Unit> quickStartBtnColorStream = new Subject<Unit>();

        public InputField experimentNameInputField;

        public InputField ageInputField;

        public Button quickStartBtn;

        public GameObject genderContent;
        
        public Button appStatusBtn;

        /// <summary>
        /// Written only by the two stream subscribers; a click does nothing while it is false.
        /// </summary>
        private bool quickStartFlag = false;

        public void Start()
        {
            // The stream must have subscribers before anything calls OnNext, because a Subject
            // does not replay earlier values to later subscribers.
            initQuickStartBtnColorStream();
            setCurrentDateAtExperimentName();
            initObserverViewChangeOnRx();
        }

        private void setCurrentDateAtExperimentName()
        {
            // Two-digit month.day, then 24-hour hour:minute, then "_experiment"; the name contains
            // a colon.
            experimentNameInputField.text = DateTime.Now.ToString("MM.dd_HH:mm") + "_experiment";
        }

        public void onExperimentNameValueChanged()
        {
            quickStartBtnColorStream.OnNext(Unit.Default);
            setTextFieldUnderLineColor(experimentNameInputField);
        }

        public void onAgeValueChanged()
        {
            quickStartBtnColorStream.OnNext(Unit.Default);
            setTextFieldUnderLineColor(ageInputField);
        }

        public void onQuickStartBtnClick()
        {
            if (quickStartFlag)
            {
                var expName = experimentNameInputField.text;
                var age = ageInputField.text;
                // Gender is read from the first Text component found under genderContent.
                var gender = genderContent.GetComponentInChildren<Text>().text;
                Singleton<DataSendParamStore>.Instance.setTestName(expName);
                Singleton<DataSendParamStore>.Instance.setAge(age);
                Singleton<DataSendParamStore>.Instance.setGender(gender);
                // Looked up on every click rather than cached.
                var entrypointVM = findGameObject<EntrypointViewModel>();
                if (entrypointVM != null) entrypointVM.startExperiment();
                else Debug.LogError("");
            }
        }

        /// <summary>
        /// Only length is checked, so a field holding just spaces counts as filled.
        /// </summary>
        private bool isTextFieldFilled(InputField field) => field.text.Length != 0;
        private bool isTextFieldEmpty(InputField field) => field.text.Length == 0;

        /// <summary>
        /// A filled field gets a white underline; an empty one gets red, sent as a Color32 under
        /// its own key.
        /// </summary>
        private void setTextFieldUnderLineColor(InputField field)
        {
            if (isTextFieldFilled(field))
                mainThreadNotify(NotiString.SET_TEXT_FIELD_UNDER_LINE_COLOR_ON_RESEARCHER_SETTINGS, field, Color.white);
            else
                mainThreadNotify(NotiString.SET_TEXT_FIELD_UNDER_LINE_COLOR32_ON_RESEARCHER_SETTINGS, field, new Color32(214, 50, 50, 255));
        }

        private void initQuickStartBtnColorStream()
        {
            // The blue branch needs ScenarioReady and both fields filled. The red condition below
            // is its exact negation, so each emission reaches exactly one branch and
            // quickStartFlag always matches the last colour.
            quickStartBtnColorStream.AsObservable()
                .Where(_ => Singleton<ViewStatusStore>.Instance.isScenarioReady())
                .Where(_ => isTextFieldFilled(experimentNameInputField))
                .Where(_ => isTextFieldFilled(ageInputField))
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    mainThreadNotify(NotiString.SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS, quickStartBtn);
                    // The flag is set at once, while the colour change is only queued for the main
                    // thread.
                    quickStartFlag = true;
                }).AddTo(this.gameObject);
            //red
            quickStartBtnColorStream.AsObservable()
                .Where(_ => !Singleton<ViewStatusStore>.Instance.isScenarioReady() || isTextFieldEmpty(experimentNameInputField) || isTextFieldEmpty(ageInputField))
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    mainThreadNotify(NotiString.SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS, quickStartBtn);
                    quickStartFlag = false;
                }).AddTo(this.gameObject);
        }

        private void initObserverViewChangeOnRx()
        {
            // Re-checking on every status change turns the button red when the status leaves
            // ScenarioReady, even without an edit.
            Singleton<ViewStatusStore>.Instance.status
                .Subscribe(_ =>
                {
                    quickStartBtnColorStream.OnNext(Unit.Default);
                }).AddTo(this.gameObject);
            
            // ScenarioReady shows blue; any other status shows red. Both get white text and the
            // status name.
            Singleton<ViewStatusStore>.Instance.status
                .Where(s => s.Equals(ViewStatus.ScenarioReady))
                .ObserveOnMainThread()
                .Subscribe(status =>
                {
                    mainThreadNotify(NotiString.SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS,appStatusBtn);
                    mainThreadNotify(NotiString.SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS, appStatusBtn);
                    mainThreadNotify(NotiString.SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS, appStatusBtn, status.ToString());
                }).AddTo(this.gameObject);
            
            Singleton<ViewStatusStore>.Instance.status
                .Where(s => !s.Equals(ViewStatus.ScenarioReady))
                .ObserveOnMainThread()
                .Subscribe(status =>
                {
                    mainThreadNotify(NotiString.SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS,appStatusBtn);
                    mainThreadNotify(NotiString.SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS, appStatusBtn);
                    mainThreadNotify(NotiString.SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS, appStatusBtn, status.ToString());
                }).AddTo(this.gameObject);
        }
    }
}
