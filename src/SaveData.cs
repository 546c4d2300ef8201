/*
 * Builds one stored gaze record from a GazeInput plus gaze coordinates, sequence number, time and
 * scene id that are already computed. The first constructor fills the left and right field sets
 * and the second fills the single-eye set; the fields of the other set keep their defaults. For
 * each eye that the sample marks as not found, the gaze, pupil and pre-calibration values are
 * replaced by the UNKNOWN sentinels instead of the passed or sampled values.
 */
using System;
using UnityEngine;

[Serializable]
public class SaveData
{
	/// <summary>
	/// These are marked NonSerialized so the sentinels are not written into each record; -100 in a
	/// field marks a value that is missing because the eye was not found.
	/// </summary>
	[NonSerialized]
	readonly Vector2 UNKNOWN = new Vector2(-100.0f, -100.0f);
	[NonSerialized]
	readonly float UNKNOWN_F = -100.0f;

	public string sceneId;
	public int seq;

	public double time;

	public Vector3 cameraAngles;
	public Vector3 cameraPositions;

	public bool leftFound;
	public bool rightFound;
	public int dataQuality;

	public Vector2 leftGazeXY;
	public Vector2 rightGazeXY;

	public Vector2 leftGazeUV;
	public Vector2 rightGazeUV;

	public float leftEyelidDistance;
	public float rightEyelidDistance;
	public float leftPupilSize;
	public float rightPupilSize;
	public float leftPupilAngle;
	public float rightPupilAngle;

	public Vector2 gazeXY;
	public Vector2 gazeUV;

	public bool isBlink;
	public float eyelidDistance;
	public float pupilSize;
	public float pupilAngle;
	public Vector2 pupilPosition;
	public Vector2 unmap;
	public bool found;

	// 瞳孔の位置を記録
	public Vector2 leftPupilPosition
	{
		get; set;
	}
	public Vector2 rightPupilPosition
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

	/// <summary>
	/// Eyelid distances, found flags, dataQuality and camera pose are copied whether or not an eye
	/// was found. For example, with leftFound false and rightFound true, leftGazeXY becomes (-100,
	/// -100) while rightGazeXY is the given rightXY.
	/// </summary>
	public SaveData(Vector2 leftXY, Vector2 rightXY, Vector2 leftUV, Vector2 rightUV, int seq, double time, string sceneId, GazeInput info)
	{
		this.seq = seq;
		this.time = time;
		this.sceneId = sceneId;

		this.cameraAngles = info.cameraAngle;
		this.cameraPositions = info.cameraPosition;

		this.leftEyelidDistance = info.leftEyelidDistance;
		this.rightEyelidDistance = info.rightEyelidDistance;

		this.leftFound = info.leftFound;
		this.rightFound = info.rightFound;
		this.dataQuality = info.dataQuality;

		if (info.leftFound)
		{
			this.leftGazeUV = leftUV;
			this.leftGazeXY = leftXY;

			this.leftPupilSize = info.leftPupilSize;
			this.leftPupilAngle = info.leftPupilAngle;

			this.leftPupilPosition = info.leftPupilPosition;
			this.leftUnmap = info.leftUnmap;

		}
		else
		{
			this.leftGazeUV = UNKNOWN;
			this.leftGazeXY = UNKNOWN;

			this.leftPupilSize = UNKNOWN_F;
			this.leftPupilAngle = UNKNOWN_F;

			this.leftPupilPosition = UNKNOWN;
			this.leftUnmap = UNKNOWN;

		}

		if (info.rightFound)
		{
			this.rightGazeUV = rightUV;
			this.rightGazeXY = rightXY;

			this.rightPupilSize = info.rightPupilSize;
			this.rightPupilAngle = info.rightPupilAngle;

			this.rightPupilPosition = info.rightPupilPosition;
			this.rightUnmap = info.rightUnmap;

		}
		else
		{
			this.rightGazeUV = UNKNOWN;
			this.rightGazeXY = UNKNOWN;

			this.rightPupilSize = UNKNOWN_F;
			this.rightPupilAngle = UNKNOWN_F;

			this.rightPupilPosition = UNKNOWN;
			this.rightUnmap = UNKNOWN;
		}
	}

	/// <summary>
	/// Single-eye variant: found comes from oneEyeFound and chooses between the passed xy and uv
	/// plus the one-eye pupil values, or the sentinels. The left and right fields stay at their
	/// defaults.
	/// </summary>
	public SaveData(Vector2 xy, Vector2 uv, int seq, double time, string sceneId, GazeInput info)
	{
		this.seq = seq;
		this.time = time;
		this.sceneId = sceneId;

		this.cameraAngles = info.cameraAngle;
		this.cameraPositions = info.cameraPosition;

		this.eyelidDistance = info.oneEyelidDistance;

		this.dataQuality = info.dataQuality;
		this.found = info.oneEyeFound;

		if (found)
		{
			this.gazeXY = xy;
			this.gazeUV = uv;

			this.pupilSize = info.oneEyePupilSize;
			this.pupilAngle = info.oneEyePupilAngle;

			this.pupilPosition = info.oneEyePupilPosition;
			this.unmap = info.oneEyeUnmap;
		}
		else
		{
			this.gazeXY = UNKNOWN;
			this.gazeUV = UNKNOWN;

			this.pupilSize = UNKNOWN_F;
			this.pupilAngle = UNKNOWN_F;

			this.pupilPosition = UNKNOWN;
			this.unmap = UNKNOWN;
		}
	}
}
