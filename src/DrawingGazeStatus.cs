/// <summary>
/// Gaze drawing modes in plain and Admin forms; None is the default.
/// </summary>
public enum DrawingGazeStatus
{
    None, LeftGaze, RightGaze, BothGaze, AdminLeftGaze, AdminRightGaze, AdminBothGaze
};
