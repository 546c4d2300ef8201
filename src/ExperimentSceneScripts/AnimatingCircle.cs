/*
 * Turns a UI circle into a gaze target. It measures its own rect, reports whether a point falls
 * inside an enlarged hit area, and swaps between an animated outline and a static outline with a
 * target dot as points enter and leave. It also smooths incoming points relative to the centre.
 * UpdatePosition must run after the circle is placed, because SetPosition and both filters read
 * the cached centre and radius.
 */
using UnityEngine;

namespace ExperimentSceneScripts
{
    public class AnimatingCircle : MonoBehaviour
    {

        private Animator circle_animator;
        GameObject animating_circle;
        GameObject static_circle;
        GameObject target_point;
        float radius;
        float radius_hidden;
        Vector2 center;
        bool is_animating;

        static float CIRCLE_AREA_HIDDEN = 1.8f;
        static float FILTER_WEIGHT_FAST = 1f;
        static float FILTER_WEIGHT_SLOW = 0.05f;

        private void Awake()
        {
            circle_animator = GetComponent<Animator>();
            animating_circle = transform.Find("Outline").gameObject;
            static_circle = transform.Find("Outline_static").gameObject;
            target_point = transform.Find("TargetPoint").gameObject;
        }

        void Start()
        {
            StopAnimating();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void UpdatePosition()
        {
            // The radius is taken from the rect's width; for example, a width of 100 gives a hit
            // radius of 180.
            radius = GetComponent<RectTransform>().sizeDelta.x;
            center = GetComponent<RectTransform>().anchoredPosition;
            radius_hidden = radius * CIRCLE_AREA_HIDDEN;
        }

        public bool SetPosition(Vector2 point)
        {
            // Squared distances avoid a square root. With a hit radius of 180, a point 150 away
            // counts as inside, and the animation state changes only when a point enters or
            // leaves.
            bool is_point_in_circle = (point - center).sqrMagnitude < radius_hidden * radius_hidden;
            if (is_animating && !is_point_in_circle)
            {
                StopAnimating();
            }
            else if (!is_animating & is_point_in_circle)
            {
                StartAnimating();
            }
            return is_point_in_circle;
        }

        public bool IsDirection2Center(Vector2 from, Vector2 to)
        {
            float dist_from_center = (from - center).sqrMagnitude;
            float dist_to_center = (to - center).sqrMagnitude;
            return dist_to_center < dist_from_center;
        }


        public Vector2 GetFilteredPoint(Vector2 past, Vector2 current)
        {
            float past_dist = (past - center).sqrMagnitude;
            float current_dist = (current - center).sqrMagnitude;
            // The weight grows from 0.05 at the centre to 0.2 at the hit radius and stays at 0.2
            // beyond it, because Mathf.Lerp clamps; a move toward the centre uses 0.5 instead.
            // Example: with past at the centre and current 10 units to the right, the weight is
            // 0.05, so the result is 0.5 units right of past.
            float filter_weight = Mathf.Lerp(FILTER_WEIGHT_SLOW, FILTER_WEIGHT_SLOW * 4, Mathf.Sqrt(past_dist) / radius_hidden);
            if (current_dist < past_dist)
            {
                filter_weight = 0.5f;
            }
            return (current - past) * filter_weight + past;
        }

        public void StartAnimating()
        {
            circle_animator.speed = 1;
            is_animating = true;
            animating_circle.SetActive(true);
            static_circle.SetActive(false);
            target_point.SetActive(false);
        }

        public void StopAnimating()
        {
            circle_animator.speed = 0;
            // Rebind combined with a speed of zero leaves the animator stopped at its reset state.
            circle_animator.Rebind();
            is_animating = false;
            animating_circle.SetActive(false);
            static_circle.SetActive(true);
            target_point.SetActive(true);
        }
    }
}
