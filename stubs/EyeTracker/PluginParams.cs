// Stand-in for the eye-tracker SDK's PluginParams: the delegate types that VCGazeClient and
// VCCalibrationClient call back through. A static class, so `using static PluginParams;` and
// `PluginParams.rawGazeCallback` both work.
public static class PluginParams
{
    /// <summary>One eye's sample: gaze in centre-origin view units (about -0.5..0.5), frame_time in
    /// Unix-epoch milliseconds, unmap_x/y the gaze before calibration mapping.</summary>
    public delegate void rawGazeCallback(bool found, float gaze_x, float gaze_y, float pupil_size, float angle,
        float pupil_x, float pupil_y, double frame_time, float eyelid_distance, float unmap_x, float unmap_y);

    public delegate void gazeCallback(double frame_time, float gaze_x, float gaze_y);

    public delegate void streamCheckCallback(bool isLeftStreaming, bool isRightStreaming);

    /// <summary>progress rises while a target is collected; exactly 1 announces the next target
    /// (point_x/y), and (-888, -888) ends the run.</summary>
    public delegate void calibrationCallback(bool finished, float progress, float point_x, float point_y);
}
