/*
 * Fades a Text through an Animator in the same way as FadableImage, plus a timed display.
 * ShowTextShortTime shows a message, and Update starts the fade once the given seconds have
 * passed. FadeOut only raises a flag that Update turns into an animator start, so UnFadeOut can
 * cancel a fade requested earlier in the same frame. Stored start-message and show-logo delegates
 * are attached for timed messages and detached by removeFadeOutCallback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GrapicObject
{
    public class FadableText : MonoBehaviour
    {
        public delegate void HandleFadeFinished();

        /// <summary>
        /// Marks "no timed fade pending".
        /// </summary>
        private const float SHOWING_CONTINUE = -1f;

        private RectTransform rect_transform;

        private Animator fadeout_animator;

        private Text text;

        private Color initial_color;

        private Vector3 initial_scale;

        private float showing_time = SHOWING_CONTINUE;

        private float showing_start_time;

        private bool need_fade_out;

        private HandleFadeFinished callback;

        private HandleFadeFinished start_message_del;

        private HandleFadeFinished show_logo_del;

        private bool fadeoutfinished;

        private void Awake()
        {
            rect_transform = GetComponent<RectTransform>();
            fadeout_animator = GetComponent<Animator>();
            text = GetComponent<Text>();
            initial_color = text.color;
            initial_scale = rect_transform.localScale;
            fadeout_animator.enabled = false;
        }

        void Start()
        {
            need_fade_out = false;
        }

        void Update()
        {
            // Shown at time 10 for 2 seconds, the fade starts on the first Update after 12.
            // Resetting showing_time makes it fire only once.
            if (showing_time != SHOWING_CONTINUE && showing_start_time + showing_time < Time.time)
            {
                showing_time = SHOWING_CONTINUE;
                FadeOut();
            }

            if (fadeoutfinished)
            {
                // Disabling the animator after a finished fade stops it from reapplying its
                // values.
                fadeout_animator.enabled = false;
                fadeoutfinished = false;
            }
            ProcessFadeout();
        }

        public void FadeOut()
        {
            need_fade_out = true;
        }

        /// <summary>
        /// Attaches both stored delegates, so they run when the timed fade finishes.
        /// </summary>
        public void ShowMessageAndReset(string message, float seconds)
        {
            SetFadeOutFinishedCallback(start_message_del);
            SetFadeOutFinishedCallback(show_logo_del);
            ShowTextShortTime(message, seconds);
        }

        public void UnFadeOut()
        {
            need_fade_out = false;
        }

        private void ProcessFadeout()
        {
            if (need_fade_out)
            {
                need_fade_out = false;
                fadeout_animator.enabled = true;
                fadeout_animator.Rebind();
                fadeout_animator.speed = 1.0f;
            }
        }

        public void SetMsg(string text_show)
        {
            text.text = text_show;
        }

        public void SetVisible()
        {
            // Also cancels any pending timed fade.
            showing_time = SHOWING_CONTINUE;
            fadeout_animator.enabled = false;
            text.color = initial_color;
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

        public void ShowTextShortTime(string text_show, float seconds)
        {
            SetMsg(text_show);
            SetVisible();
            // Compared against Time.time, which counts seconds.
            showing_time = seconds;
            showing_start_time = Time.time;
        }

        private void SetFadeOutFinishedCallback(HandleFadeFinished finished)
        {
            this.callback -= finished;
            this.callback += finished;
        }

        private void RemoveFadeOutFinishedCallback(HandleFadeFinished finished)
        {
            this.callback -= finished;
        }

        /// <summary>
        /// Detaches both stored delegates before fading, so this fade's completion does not invoke
        /// them.
        /// </summary>
        public void removeFadeOutCallback()
        {
            RemoveFadeOutFinishedCallback(start_message_del);
            RemoveFadeOutFinishedCallback(show_logo_del);
            FadeOut();
        }

        /// <summary>
        /// Only stores the delegates. They take effect when ShowMessageAndReset attaches them.
        /// </summary>
        public void setFadeFinishedCallback(HandleFadeFinished startMessage, HandleFadeFinished showLogo)
        {
            start_message_del = startMessage;
            show_logo_del = showLogo;
        }
    }
}
