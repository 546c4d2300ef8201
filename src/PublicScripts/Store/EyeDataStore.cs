/*
 * Keeps which eye setup the gaze plugin reports, as an eye-count type and an active-eye selection.
 * It is filled once, in Awake, from the first gaze-streaming report. Other stores query the active
 * eye synchronously, for example to choose calibration pipelines, while eye-type changes are also
 * exposed reactively with a debounce.
 */
using System;
using UnityEngine;
using UniRx;
using Model;

namespace PublicScripts.Store
{
    public class EyeDataStore : Singleton<EyeDataStore>
    {
        /// <summary>
        /// Stays Default until the first gaze report with at least one streaming eye sets OneEye or
        /// TwoEyes.
        /// </summary>
        private ReactiveProperty<EyeType> eyeType = new ReactiveProperty<EyeType>(EyeType.Default);
        /// <summary>
        /// Left unset until Awake's subscription fires, it holds the enum's default value before
        /// then. The three is...Active checks compare against it.
        /// </summary>
        private EyeSelect activeEye;
        
        
        public ReactiveProperty<bool> isLeftGazeActive = new BoolReactiveProperty(false);
        public ReactiveProperty<bool> isRightGazeActive = new BoolReactiveProperty(false);

        public void init()
        {
        }

        public bool flushFlag { get; set; }
        public bool gazeDataExist { get; set; }
        public bool eyeTypeChangeFlag { get; private set; }
        /// <summary>
        /// Both subscriptions use Take(1) before Where, so only the first gaze report is ever
        /// examined. If that report has no streaming eye, the eye type and active eye are never set
        /// here.
        /// </summary>
        private void Awake()
        {
            Singleton<GazePluginClientStore>.Instance
                .bothGazeStramingAsObservable
                .Take(1)
                .Where(gazeStreaming => gazeStreaming.Item1 || gazeStreaming.Item2)
                .Subscribe(gazeStreaming =>
                {
                    bool isBothEye = gazeStreaming.Item1 && gazeStreaming.Item2;
                    setEyeType(isBothEye ? EyeType.TwoEyes : EyeType.OneEye);
                    // With both eyes streaming the result is Binocular; otherwise Item2 alone
                    // selects Right and Item1 alone selects Left.
                    setActiveEye(isBothEye ? EyeSelect.Binocular : gazeStreaming.Item2 ? EyeSelect.Right : EyeSelect.Left);
                });

            
            // When the first report has both eyes false, an error is logged and no state changes.
            Singleton<GazePluginClientStore>.Instance
                .bothGazeStramingAsObservable
                .Take(1)
                .Where(gazeStreaming => !gazeStreaming.Item1)
                .Where(gazeStreaming => !gazeStreaming.Item2)
                .Subscribe(_ =>
                {
                    Debug.LogError("Camera Connect Exception : 카메라가 연결되지 않았습니다.");
                });
        }


        public IObservable<EyeType> eyeTypeAsObservable
        {
            // Starts at Default, so subscribers attached before setEyeType see Default first.
            get { return eyeType; }
        }
        
        public ReactiveProperty<EyeType> getEyeTypeReactive()
        {
            return eyeType;
        }
        
        public EyeType getEyeType()
        {
            return eyeType.Value;
        }

        public void setEyeType(EyeType type)
        {
            eyeType.Value = type;
        }

        public bool isOneEye()
        {
            return eyeType.Value.Equals(EyeType.OneEye);
        }

        public bool isTwoEyes()
        {
            return eyeType.Value.Equals(EyeType.TwoEyes);
        }
        
        private void setActiveEye(EyeSelect eye)
        {
            activeEye = eye;
        }

        public bool isOnlyLeftEyeActive()
        {
            return activeEye.Equals(EyeSelect.Left);
        }
        
        public bool isOnlyRightEyeActive()
        {
            return activeEye.Equals(EyeSelect.Right);
        }

        public bool isBothEyeActive()
        {
            return activeEye.Equals(EyeSelect.Binocular);
        }

        /// <summary>
        /// Throttle emits a type only after 200 ms with no further change. For example, Default
        /// followed 50 ms later by OneEye yields just OneEye, which the filter passes. Results are
        /// then delivered on Unity's main thread.
        /// </summary>
        public IObservable<EyeType> IsEyeTypeOneEyeObservable()
        {
            return eyeTypeAsObservable
                .Throttle(TimeSpan.FromMilliseconds(200))
                .Where(type => type.Equals(EyeType.OneEye))
                .ObserveOnMainThread();
        }
        

        public IObservable<EyeType> IsEyeTypeTwoEyesObservable()
        {
            return eyeTypeAsObservable
                .Throttle(TimeSpan.FromMilliseconds(200))
                .Where(type => type.Equals(EyeType.TwoEyes))
                .ObserveOnMainThread();
        }

        void Start()
        {

        }
    }
}
