/// <summary>
/// Four canvases, numbered 0 to 3 in the order listed.
/// </summary>
public enum CustomCanvas
{
    EntrypointCanvas, DataPlayCanvas, DataSendCanvas, CalibrationCanvas
}
