/*
 * Holds the x and y offsets that callers pass into the calibration region. Both are set once in
 * Start from Params.CENTER_X_OFFSET and Params.CENTER_Y_OFFSET, and read as 0 before that because
 * float fields default to zero.
 */
using PublicScripts;
using PublicScripts.Utils;
using UnityEngine;

namespace EvaluationSceneScripts.Utils
{
    public class OffsetCalculator : MonoBehaviourWrapper
    {
        LoadingCircleManager loadingCircleManager;
        private float xOffset;
        private float yOffset;

        void Awake()
        {
            loadingCircleManager = findGameObject<LoadingCircleManager>();
        }

        void Start()
        {
            xOffset = Params.CENTER_X_OFFSET;
            yOffset = Params.CENTER_Y_OFFSET;
        }

        void Update()
        {
        }

        void offsetSetting()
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

        void objectTranslate(Transform tr, float x, float y, float z)
        {
            // Transform.Translate with no Space argument moves relative to the transform's own
            // axes.
            tr.Translate(x, y, z);
        }
    }
}
