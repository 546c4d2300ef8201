/*
 * Displays calibration results on mapping points. Each point is a child of mappingPoints, with a
 * variance marker as its child 0 and an accuracy Text as its child 1. The view model sends named
 * notifications to viewUpdate, which unboxes the payloads and routes them by point index; unknown
 * names are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using PublicScripts.Store;
using PublicScripts;
using System.Linq;

namespace EvaluationSceneScripts.View
{
	public class CalibrationResultView: PublicScripts.View
	{
		public Transform mappingPoints;
		private CalibrationResultVM calibrationResultVM;
		private const int VARIANCE_CHILD_INDEX = 0;
		private const int ACCURACY_CHILD_INDEX = 1;
		
		
		private void Start()
		{
			this.initViewModel();
		}

		public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
		{
			switch (notiString)
			{
				case "SET_TEXT_CALIBRATION_RESULT_ACCURACY_IN_EVALUATION":
					// Unboxing needs the exact boxed types, an int index and a float, or it throws
					// InvalidCastException.
					this.setTextCalibrationResultAccuracy((int)data1,(float)data2);
					break;
				case "SET_CALIBRATION_RESULT_VARIANCE_IN_EVALUATION":
					this.setCalibrationResultVariance((int)data1, (float)data2);
					break;
				case "SET_CALIBRATION_RESULT_MAPPING_DATA_IN_EVALUATION":
					this.setCalibrationResultMappingData((int)data1,(Vector2)data2);
					break;
				case "SET_ACTIVE_MAPPING_POINTS":
					this.setActiveMappingPoints((bool)data1);
					break;
				case "SET_ACTIVE_MAPPING_DATA_ALL":
					this.setActiveMappingDataAll((bool) data1);
					break;
			}
		}
		
		// 出力を文字列が収まる量に制限している
		private void setTextCalibrationResultAccuracy(int childIndex, float accuracy)
		{
			Transform mappingData = this.getChildOfMappingData(childIndex, ACCURACY_CHILD_INDEX);
			if (mappingData == null) return;
			
			var accuracy_str = accuracy.ToString();
			// Keeps at most five characters, so 0.123456 shows as 0.123 and 12.3456 as 12.34.
			accuracy_str = accuracy_str.Substring(0, Mathf.Min(5, accuracy_str.Length));
			
			mappingData.GetComponent<Text>().text = "accuracy : " + accuracy_str;
		}
		
		// サイズに制限をかけている．
		private void setCalibrationResultVariance(int childIndex, float variance)
		{
			Transform mappingData = this.getChildOfMappingData(childIndex, VARIANCE_CHILD_INDEX);
			if (mappingData == null) return;
			
			// A linear scale clamped to [2.5, 15]. Variance 0.00001 gives 6.25 + 1.875 = 8.125,
			// variance 0 gives 1.875, which is raised to 2.5, and from 0.000021 upward the size
			// caps at 15.
			var size = variance * 625000f + 1.875f;
			size = Mathf.Min(size, 15f);
			size = Mathf.Max(size, 2.5f);
			
			mappingData.localScale = new Vector3(size, size, size);
		}

		private void setCalibrationResultMappingData(int childIndex, Vector2 mappingData)
		{
			var mappingPoint = this.getMappingPoint(childIndex);
			mappingPoint.localPosition = mappingData;
		}

		private void setActiveMappingPoints(bool flag)
		{
			this.mappingPoints.gameObject.SetActive(flag);
		}
		
		private void setActiveMappingDataAll(bool flag)
		{
			var childCount = this.mappingPoints.childCount;
			for (int i = 0; i < childCount; i++)
			{
				this.mappingPoints.GetChild(i).gameObject.SetActive(flag);
			}
		}
		
		
		private Transform getMappingPoint(int index)
		{
			// An index at or beyond childCount yields null, which the text and variance setters
			// skip.
			if (index < this.mappingPoints.childCount) return this.mappingPoints.GetChild(index);
			
			return null;
		}
		
		private Transform getChildOfMappingData(int index, int childIndex)
		{
			Transform mappingData = this.getMappingPoint(index);
			// GetChild throws if the point has fewer children than childIndex requires.
			if (mappingData != null) return mappingData.GetChild(childIndex);
				return null;
		}

		
		public override void initViewModel()
		{
			this.calibrationResultVM = this.findGameObject<CalibrationResultVM>();
			if (this.calibrationResultVM == null)
			{
				Debug.Log("calibraiton result vm is null");
			}
			this.addListener(this.calibrationResultVM);
		}
		
	}
}
