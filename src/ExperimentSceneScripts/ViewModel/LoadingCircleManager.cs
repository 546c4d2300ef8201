/*
 * Owns one loading-circle object. Awake creates it from the "Circle Glass" resource under the
 * first Canvas found in the scene, and it stays hidden until SetActive(true) is called.
 */
using PublicScripts;
using PublicScripts.Utils;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExperimentSceneScripts.ViewModel
{
    /// <summary>
    /// ロード中の円の表示を管理する
    /// </summary>
    public class LoadingCircleManager : PublicScripts.MonoBehaviourWrapper
    {
        GameObject loadingCircle;

        private void Awake()
        {
            setLoadingCircle();
        }

        private void Start()
        {
        }

        private void setLoadingCircle()
        {
            // The null check keeps one instance per manager. isNotNull lets callers such as
            // CalibrationManager check before toggling it.
            if (loadingCircle == null)
            {
                loadingCircle = Instantiate(Resources.Load("Circle Glass")) as GameObject;
                loadingCircle.transform.SetParent(FindObjectOfType<Canvas>().transform, false);
                loadingCircle.SetActive(false);
            }
        }

        public Transform getLoadingCircleTr()
        {
            return loadingCircle.transform;
        }

        public void SetActive(bool flag)
        {
            loadingCircle.SetActive(flag);
        }

        public bool isNotNull()
        {
            return loadingCircle != null;
        }
    }

}
