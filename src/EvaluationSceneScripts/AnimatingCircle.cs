/*
 * Shows one evaluation target whose Animator starts when a gaze point enters an enlarged hit area
 * and stops and resets when the point leaves. UpdatePosition must run after the RectTransform is
 * laid out. It caches the center and hit radius that SetPosition, IsDirection2Center and
 * GetFilteredPoint read. StartAnimating and StopAnimating swap the animated outline for the static
 * outline and target point. is_animating keeps SetPosition from restarting a running animation.
 */
using UnityEngine;

namespace EvaluationSceneScripts
{
	public class AnimatingCircle : MonoBehaviour
	{
		/*** References ***/
		private Animator circle_animator;
		private GameObject animating_circle;
		private GameObject static_circle;
		private GameObject target_point;

		// Circle parameters
		private float radius;
		/// <summary>
		/// Hit radius, CIRCLE_AREA_HIDDEN times radius. It stays 0 until UpdatePosition runs, and
		/// until then no point is ever in the area because a squared distance is never below 0.
		/// </summary>
		private float radius_hidden;
		private Vector2 center;
		private bool is_animating = false;

		private static float FILTER_WEIGHT_FAST = 1.0f;
		private static float FILTER_WEIGHT_SLOW = 0.05f;
		private static float CIRCLE_AREA_HIDDEN = 1.8f;

		/**************** Main method ***************/
		// Initialization
		void Awake()
		{
			circle_animator = GetComponent<Animator>();
			// Find returns null for a missing child, so .gameObject throws if Outline,
			// Outline_static or TargetPoint is absent.
			animating_circle = this.transform.Find("Outline").gameObject;
			static_circle = this.transform.Find("Outline_static").gameObject;
			target_point = this.transform.Find("TargetPoint").gameObject;
		}

		// First gameobject behavior
		void Start()
		{
			StopAnimating();
		}

		void Update()
		{
		}
		/**************** Main method ***************/

		/*** Public methods ***/
		// Update BtnPosition and radius
		public void UpdatePosition()
		{
			radius = GetComponent<RectTransform>().sizeDelta.x;
			center = GetComponent<RectTransform>().anchoredPosition;
			radius_hidden = radius * CIRCLE_AREA_HIDDEN;
		}

		// 視線のポイントから次の動きを判断する
		public bool SetPosition(Vector2 point)
		{
			// Judge if the point is in the area
			var is_point_in_area = (point - center).sqrMagnitude < radius_hidden * radius_hidden;

			// Entering and leaving each toggle the state once. With radius 50, radius_hidden is
			// 90: a point 80 away starts the animation (6400 < 8100) and a point 95 away stops it.
			if (is_animating)
			{
				if (!is_point_in_area)
				{
					StopAnimating();
				}
			}
			else
			{
				if (is_point_in_area)
				{
					StartAnimating();
				}
			}

			return is_point_in_area;
		}


		public bool IsDirection2Center(Vector2 from, Vector2 to)
		{
			var past_distance_sqr = (from - center).sqrMagnitude;
			var current_distance_sqr = (to - center).sqrMagnitude;
			// Equal distances return false; only a strictly closer point counts as moving toward
			// the center.
			return (current_distance_sqr < past_distance_sqr);
		}
		
		
		public Vector2 GetFilteredPoint(Vector2 past, Vector2 current)
		{
			// Calculate the distance from the center
			float past_distance_sqr = (past - center).sqrMagnitude;
			// The weight grows from 0.05 at the center to 0.2 at radius_hidden, with Lerp clamping
			// beyond that, and moving toward the center overrides it with 0.5. For example, past
			// at half of radius_hidden gives 0.125, so the result moves 12.5% of the way from past
			// to current.
			float current_distance_sqr = (current - center).sqrMagnitude;

			// Calculate filter wieght
			float filter_weight = Mathf.Lerp(FILTER_WEIGHT_SLOW, 0.2f, (Mathf.Sqrt(past_distance_sqr)/radius_hidden)); 
			if(current_distance_sqr < past_distance_sqr)
			{
				filter_weight = 0.5f;
			}
			// Calculate the filtered point
			return (current - past) * filter_weight + past;
		}
		
		
		// アニメーションを再生する
		public void StartAnimating()
		{
			circle_animator.speed = 1f;
			is_animating = true;

			// game objects
			animating_circle.SetActive(true);
			static_circle.SetActive(false);
			target_point.SetActive(false);
		}
		
		// アニメーションをストップして初期化する
		public void StopAnimating()
		{
			circle_animator.speed = 0f;
			// Rebind returns the Animator to its default pose so the next StartAnimating plays
			// from the beginning.
			circle_animator.Rebind();
			is_animating = false;

			// game objects
			animating_circle.SetActive(false);
			static_circle.SetActive(true);
			target_point.SetActive(true);
		}
	}
}
