/*
 * Loads the researcher scene and resets the calibration init stream on wake. After start, the view
 * status switches to the calibration canvas as soon as the eye-data store reports either a one-eye
 * or a two-eye type.
 */
using PublicScripts.Store;
using UnityEngine;
using UniRx;

namespace CalibrationSceneScripts
{
    public class InitCalibrationSceneScript : MonoBehaviour
    {
        void Awake()
        {
            SceneStore.Instance.LoadResearcherScene();
            CalibrationCallbackInitStream.Instance.resetStream();
        }

        void Start()
        {
            EyeDataStore.Instance
                .IsEyeTypeOneEyeObservable()
                .Subscribe(_ =>
                {
                    ViewStatusStore.Instance.setStatus(ViewStatus.CalibrationCanvasViewOn);
                })
                .AddTo(gameObject);
            EyeDataStore.Instance
                .IsEyeTypeTwoEyesObservable()
                .Subscribe(_ =>
                {
                    ViewStatusStore.Instance.setStatus(ViewStatus.CalibrationCanvasViewOn);
                })
                .AddTo(gameObject);
        }
    }
}
