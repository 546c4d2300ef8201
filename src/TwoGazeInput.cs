using UnityEngine;

/// <summary>
/// One paired two-eye sample: each eye's gaze point and the merged eye data (GazeInput) of the
/// pair.
/// </summary>
public class TwoGazeInput
{
	public Vector2 leftGaze;
	public Vector2 rightGaze;
	public GazeInput info;
}
