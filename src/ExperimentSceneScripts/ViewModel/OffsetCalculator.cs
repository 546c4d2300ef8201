/*
 * Holds the X and Y offsets of the scene centre that EvaluationManager uses to place its circles.
 * The values are copied from Params.CENTER_X_OFFSET and Params.CENTER_Y_OFFSET.
 */
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using ExperimentSceneScripts.ViewModel;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel
{
    /// <summary>
    /// 注視点のオフセットを保持する
    /// </summary>
    public class OffsetCalculator : PublicScripts.MonoBehaviourWrapper
    {
        LoadingCircleManager loadingCircleManager;
        private float xOffset;
        private float yOffset;

        private void Awake()
        {
            loadingCircleManager = findGameObject<LoadingCircleManager>();
        }

        private void Start()
        {
            // The offsets are copied in Start, so a getter called before Start returns the float
            // default 0.
            xOffset = Params.CENTER_X_OFFSET;
            yOffset = Params.CENTER_Y_OFFSET;
        }

        private void Update()
        {
        }

        private void offsetSetting()
        {
        }

        public float getXOffset()
        {
            return xOffset;
        }

        public float getYOffset()
        {
            return yOffset;
        }

        private void objectTranslate(Transform tr, float x, float y, float z)
        {
            tr.Translate(x, y, z);
        }
    }
}
