/// <summary>
/// Three data save states; Stop is 0, so it is the default.
/// </summary>
public enum DataSaveStatus {
    Stop, Save, Flush
};
