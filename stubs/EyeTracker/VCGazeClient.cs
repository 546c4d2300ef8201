// Stand-in for the eye-tracker SDK's VCGazeClient (global namespace, singleton): gaze, raw-gaze and
// stream-check callbacks of the simulated device in EyeTrackerDevice.cs. Callbacks are multicast
// (set adds, remove takes away an equal pair) and are called on the main thread.
using static PluginParams;

public class VCGazeClient
{
    private static readonly VCGazeClient instance = new VCGazeClient();
    private readonly EyeTrackerDevice device = EyeTrackerDevice.Instance;

    private VCGazeClient()
    {
    }

    public static VCGazeClient getInstance() => instance;

    public void setRawGazeCallback(rawGazeCallback left, rawGazeCallback right) => device.Add(device.rawGaze, (left, right));

    public void removeRawGazeCallback(rawGazeCallback left, rawGazeCallback right) => device.Remove(device.rawGaze, (left, right));

    public void setGazeCallback(gazeCallback left, gazeCallback right) => device.Add(device.gaze, (left, right));

    public void removeGazeCallback(gazeCallback left, gazeCallback right) => device.Remove(device.gaze, (left, right));

    public void setStreamCheckCallback(streamCheckCallback callback) => device.Add(device.streamCheck, callback);

    public void removeStreamCheckCallback(streamCheckCallback callback) => device.Remove(device.streamCheck, callback);

    /// <summary>Reports soon, then every second until stopStreamCheck.</summary>
    public void startStreamCheck() => device.SetStreamCheck(true);

    public void stopStreamCheck() => device.SetStreamCheck(false);

    /// <summary>One report soon, whether or not checking is on.</summary>
    public void checkStreamStatus() => device.RequestStreamReport();

    /// <summary>Raw-gaze and gaze callbacks run only while tracking.</summary>
    public void startTracking() => device.SetTracking(true);

    public void stopTracking() => device.SetTracking(false);

    /// <summary>Samples carry the eyelid distance only while this stream is on (0 otherwise).</summary>
    public void startStreamEyelidDistance() => device.SetEyelidStream(true);

    public void stopStreamEyelidDistance() => device.SetEyelidStream(false);
}
