/*
 * Creates a hidden loading circle from the "Circle Glass" resource under the first Canvas found,
 * then lets callers show, hide or locate it.
 */
using UnityEngine;
using PublicScripts;

namespace EvaluationSceneScripts.Utils
{
	public class LoadingCircleManager : MonoBehaviourWrapper
	{
		private GameObject loadingCircle;
		
		// Use this for initialization
		void Awake()
		{
			this.setLoadingCircle();
		}

		// Use this for initialization
		void Start()
		{
		}
		
		private void setLoadingCircle()
		{
			// The null check means repeated calls create the circle only once.
			if (this.loadingCircle == null)
			{
				this.loadingCircle = Instantiate(Resources.Load("Circle Glass")) as GameObject;
				// worldPositionStays false keeps the prefab's local layout relative to the Canvas.
				this.loadingCircle.transform.SetParent(FindObjectOfType<Canvas>().transform, false);
				this.loadingCircle.SetActive(false);
			}
		}
		
		public Transform getLoadingCircleTr()
		{
			return this.loadingCircle.transform;
		}
		
		public void SetActive(bool flag)
		{
			this.loadingCircle.SetActive(flag);
		}

		public bool isNotNull()
		{
			return this.loadingCircle != null ? true : false;
		}
	}
}
