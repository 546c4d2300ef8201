/*
 * Moves a UI calibration marker with an ease-in/ease-out curve over MOVING_TIME seconds. Timing
 * starts only once the animator reaches its "MovingPoint" state, after which registered callbacks
 * run. SetPosition jumps on the next Update and also sets the origin of the next move.
 * visualizeProgress scales the animation speed.
 */
using UnityEngine;

namespace GrapicObject
{
    public class CalibrationPoint : MonoBehaviour
    {
        public delegate void HandleMovingFinished();

        /// <summary>
        /// Seconds, compared against Time.time.
        /// </summary>
        private const float MOVING_TIME = 0.3f;

        private HandleMovingFinished point_move_del;

        private HandleMovingFinished callbacks;
        private Animator anim;
        private RectTransform rect_transform;
        private float start_time;

        private bool is_moving;
        private bool start_time_set;
        private bool is_position_set;
        private Vector2 new_position;

        private Vector2 target_point;
        private Vector2 past_point;
        private Vector2 current_point;

        /// <summary>
        /// Twice the distance over MOVING_TIME, so each half of the move covers exactly half the
        /// distance.
        /// </summary>
        private Vector2 max_velocity;

        private void Awake()
        {
            anim = GetComponent<Animator>();
            rect_transform = GetComponent<RectTransform>();
            is_moving = false;
            anim.SetBool("isMoving", is_moving);
        }

        void Start()
        {
        }

        void Update()
        {
            if (is_position_set)
            {
                is_position_set = false;
                // A jump also becomes past_point, the starting point for the next MovePoint.
                past_point = new_position;
                rect_transform.anchoredPosition = new_position;
            }
            if (is_moving)
            {
                if (!start_time_set)
                {
                    anim.SetBool("isMoving", is_moving);
                    // Until the animator is in MovingPoint, the point stays still and the clock
                    // does not start.
                    if (anim.GetCurrentAnimatorStateInfo(0).IsName("MovingPoint"))
                    {
                        start_time = Time.time;
                        start_time_set = true;
                    }
                }
                else
                {
                    float time = Time.time;
                    if (time > start_time + MOVING_TIME)
                    {
                        // Snaps exactly to the target and fires callbacks once per finished move.
                        past_point = target_point;
                        current_point = target_point;
                        is_moving = false;
                        anim.SetBool("isMoving", is_moving);
                        if (callbacks != null)
                        {
                            callbacks();
                        }
                    }
                    else if (time > start_time + MOVING_TIME / 2)
                    {
                        // Second half eases out from the target backward. For a 100-unit move, at
                        // 0.225 s the remaining time is 0.075, giving 100 - 666.7*0.0056/0.3,
                        // about 87.5.
                        current_point = target_point;
                        float time_part = (start_time + MOVING_TIME) - time;
                        current_point -= (max_velocity * ((time_part * time_part) / MOVING_TIME));
                    }
                    else
                    {
                        // First half eases in. For a 100-unit move (max_velocity 666.7), at 0.15 s
                        // the offset is 666.7*0.0225/0.3 = 50, the midpoint.
                        float time_part = time - start_time;
                        current_point = past_point;
                        current_point += (max_velocity * ((time_part * time_part) / MOVING_TIME));
                    }
                    rect_transform.anchoredPosition = current_point;
                }
            }
        }

        /// <summary>
        /// Removing before adding keeps a delegate from being registered twice.
        /// </summary>
        public void SetMovingFinishedCallback(HandleMovingFinished callback)
        {
            this.callbacks -= callback;
            this.callbacks += callback;
        }

        public void RemoveMovingFinishedCallback(HandleMovingFinished callback)
        {
            this.callbacks -= callback;
        }

        public void MovePoint(Vector2 to_point)
        {
            is_moving = true;
            start_time_set = false;
            target_point = to_point;
            max_velocity = ((target_point - past_point) * 2) / MOVING_TIME;
        }

        public void SetPosition(Vector2 position)
        {
            new_position = position;
            is_position_set = true;
        }

        public void setMoveFinishedCallback(HandleMovingFinished moveCallback)
        {
            point_move_del = moveCallback;
        }

        /// <summary>
        /// Attaches the delegate stored by setMoveFinishedCallback before starting the move.
        /// </summary>
        public void setCallbackAndMove(Vector2 caliPoint)
        {
            SetMovingFinishedCallback(point_move_del);
            MovePoint(caliPoint);
        }

        public void visualizeProgress(float progress)
        {
            if (is_moving)
            {
                anim.speed = 1.0f;
            }
            else
            {
                // Progress 0 gives speed 2.0, 0.25 gives 1.25, and 1 gives 0.5, so the animation
                // slows as progress grows.
                anim.speed = 2.0f - Mathf.Sqrt(progress) * 1.5f;
            }
        }
    }
}
