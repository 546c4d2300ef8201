/*
 * Carries one gaze sample: time, camera pose, the combined gaze point, per-eye found flags, data
 * quality, and per-eye and one-eye values for eyelid distance, pupil size, angle, position and
 * pre-calibration gaze. SaveData reads these fields to build a stored record.
 */
using System;
using UnityEngine;

[Serializable]
public class GazeInput
{
	
	public double time;
	
	public Vector2 gaze
	{
		get; set;
	}
	
	public Vector3 cameraAngle;
	public Vector3 cameraPosition;

	public bool leftFound
	{
		get; set;
	}
	public bool rightFound
	{
		get; set;
	}
	public bool oneEyeFound
	{
		get; set;
	}
	public int dataQuality
	{
		get; set;
	}

	// 閉瞼度合い
	public float leftEyelidDistance;
	public float rightEyelidDistance;
	public float oneEyelidDistance;

	// 瞳孔の大きさ
	public float leftPupilSize;
	public float rightPupilSize;
	public float oneEyePupilSize;

	// 瞳孔の角度
	public float leftPupilAngle;
	public float rightPupilAngle;
	public float oneEyePupilAngle;

	// 瞳孔の位置を記録
	public Vector2 leftPupilPosition
	{
		get; set;
	}
	public Vector2 rightPupilPosition
	{
		get; set;
	}
	public Vector2 oneEyePupilPosition
	{
		get; set;
	}

	// キャリブレーション補正前の gaze を記録
	public Vector2 leftUnmap
	{
		get; set;
	}
	public Vector2 rightUnmap
	{
		get; set;
	}
	public Vector2 oneEyeUnmap
	{
		get; set;
	}

	public void gatherEyelidDistance(float leftDistance, float rightDistance)
	{
		leftEyelidDistance = leftDistance;
		rightEyelidDistance = rightDistance;
	}

	/// <summary>
	/// Merges two single-side samples: left values come only from l and right values only from r,
	/// so two separately filled samples become one. Gaze, time, camera pose, dataQuality and the
	/// one-eye fields are not copied and keep this object's values.
	/// </summary>
	public void gatherLeftRightElements(GazeInput l, GazeInput r)
	{
		leftEyelidDistance = l.leftEyelidDistance;
		rightEyelidDistance = r.rightEyelidDistance;

		leftPupilSize = l.leftPupilSize;
		rightPupilSize = r.rightPupilSize;

		leftPupilAngle = l.leftPupilAngle;
		rightPupilAngle = r.rightPupilAngle;

		leftPupilPosition = l.leftPupilPosition;
		rightPupilPosition = r.rightPupilPosition;

		leftUnmap = l.leftUnmap;
		rightUnmap = r.rightUnmap;

		leftFound = l.leftFound;
		rightFound = r.rightFound;
	}
		
}
