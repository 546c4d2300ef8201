/*
 * Fades a RawImage with an Animator that is enabled only while fading. When HandleFadeOutFinished
 * is called, it flags the next Update to disable the animator and runs any attached callbacks.
 * SetVisible restores the colour and scale captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GrapicObject
{
    public class FadableImage : MonoBehaviour
    {
        public delegate void HandleFadeFinished();

        private RectTransform rect_transform;

        private Animator fadeout_animator;

        private RawImage raw_image;

        private Color initial_color;

        private Vector3 initial_scale;

        private HandleFadeFinished callback;
        private HandleFadeFinished start_calibration_del;

        private bool fadeoutfinished;

        private void Awake()
        {
            rect_transform = GetComponent<RectTransform>();
            fadeout_animator = GetComponent<Animator>();
            raw_image = GetComponent<RawImage>();
            initial_color = raw_image.color;
            initial_scale = rect_transform.localScale;
            fadeout_animator.enabled = false;
        }

        void Start()
        {

        }

        void Update()
        {
            if (fadeoutfinished)
            {
                fadeout_animator.enabled = false;
                fadeoutfinished = false;
            }
        }

        public void FadeOut()
        {
            fadeout_animator.enabled = true;
            // Rebind resets the animator so every fade restarts from its first frame.
            fadeout_animator.Rebind();
            fadeout_animator.speed = 1.0f;
        }

        /// <summary>
        /// Attaches the delegate given to setStartCalibrationCallback, so it runs when this fade
        /// finishes.
        /// </summary>
        public void setFadeOut()
        {
            SetFadeOutFinishedCallback(start_calibration_del);
            FadeOut();
        }

        public void SetVisible()
        {
            fadeout_animator.enabled = false;
            raw_image.color = initial_color;
            rect_transform.localScale = initial_scale;
        }

        public void HandleFadeOutFinished()
        {
            fadeoutfinished = true;
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Remove-then-add keeps each delegate attached at most once.
        /// </summary>
        private void SetFadeOutFinishedCallback(HandleFadeFinished finished)
        {
            this.callback -= finished;
            this.callback += finished;
        }

        public void RemoveFadeOutFinishedCallback(HandleFadeFinished finished)
        {
            this.callback -= finished;
        }

        public void setStartCalibrationCallback(HandleFadeFinished startCallback)
        {
            start_calibration_del = startCallback;
        }
    }
}
