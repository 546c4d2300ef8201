/// <summary>
/// Two device types; VIVE is 0, the default for unset fields.
/// </summary>
public enum DeviceType
{
    VIVE, VIVE_PRO
}
