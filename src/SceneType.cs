/// <summary>
/// SceneType

/// </summary>
public class SceneType
{
    /// <summary>
    /// The underscore is needed because fixed is a reserved C# keyword.
    /// </summary>
    public const string _fixed = "fixed";
    public const string sphere = "sphere";
    public const string vr = "vr";
}
