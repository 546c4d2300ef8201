/// <summary>
/// Frame-rate states, including BeingChecked; LowFPS is 0, the default value.
/// </summary>
public enum FpsStatus
{
    LowFPS, NormalFPS, BeingChecked
};
