// Stand-in for the eye-tracker SDK's VCCalibrationClient (global namespace, singleton): the 9-target
// calibration run of the simulated device in EyeTrackerDevice.cs and the quality of the stored
// calibration slots. Callbacks are multicast and come on later frames, on the main thread.
using static PluginParams;

public class VCCalibrationClient
{
    private static readonly VCCalibrationClient instance = new VCCalibrationClient();
    private readonly EyeTrackerDevice device = EyeTrackerDevice.Instance;

    private VCCalibrationClient()
    {
    }

    public static VCCalibrationClient getInstance() => instance;

    public void setCalibrationCallback(calibrationCallback left, calibrationCallback right) => device.Add(device.calibration, (left, right));

    public void removeCalibrationCallback(calibrationCallback left, calibrationCallback right) => device.Remove(device.calibration, (left, right));

    /// <summary>Targets of the next run: centre (x, y) and radius, in gaze units.</summary>
    public void setCalibrationRegion(float x, float y, float radius) => device.SetRegion(x, y, radius);

    /// <summary>Starts a new run (ending any other); false when no eye camera streams.</summary>
    public bool startCalibration() => device.StartCalibration();

    public void stopCalibration() => device.StopCalibration();

    /// <summary>Collects at the target last announced, then announces the next one.</summary>
    public void collectNextCalibrationPoint() => device.CollectNextPoint();

    /// <summary>Slot of the last finished run (1..5); 0 before any.</summary>
    public int getCurrentCalibrationIndex() => device.CurrentSlot;

    /// <summary>Per target (9 each): mean distance of the mapped gaze from the target, the variance
    /// of that distance, the target and the mean mapped gaze. An empty or unknown slot gives -1
    /// everywhere.</summary>
    public void getCalibrationQuality(int slot, out float[] accuracy, out float[] variance, out float[] calibrationX,
        out float[] mappingX, out float[] calibrationY, out float[] mappingY)
    {
        float[][] q = device.Quality(slot);
        accuracy = q[0];
        variance = q[1];
        calibrationX = q[2];
        mappingX = q[3];
        calibrationY = q[4];
        mappingY = q[5];
    }
}
