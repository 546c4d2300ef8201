/*
 * Copies the center X and Y offsets from Params when the component starts and returns them through
 * getters. In Awake it also finds the scene's LoadingCircleManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using PublicScripts;
using PublicScripts.Utils;
using GrapicObject;
using Model;

namespace CalibrationSceneScripts.Utils{
    public class OffsetCalculator : MonoBehaviourWrapper {

        private LoadingCircleManager loadingCircleManager;
        private float xOffset;
        private float yOffset;

        private void Awake() {
            this.loadingCircleManager = this.findGameObject<LoadingCircleManager>();
        }

        private void Start() {
            // The offsets are read in Start, not Awake. Getters called before this component
            // starts return the float default of 0.
            this.xOffset = Params.CENTER_X_OFFSET;
            this.yOffset = Params.CENTER_Y_OFFSET;
        }

        private void Update() {

        }

        private void checkEyeType() {

        }

        private void offsetSetting() {

        }

        public float getXOffset() {
            return this.xOffset;
        }

        public float getYOffset() {
            return this.yOffset;
        }

        /// <summary>
        /// Translate with no Space argument moves in the transform's own local axes, not world
        /// axes.
        /// </summary>
        private void objectTranslate(Transform tr, float x, float y, float z) {
            tr.Translate(x, y, z);
        }
    }
}
