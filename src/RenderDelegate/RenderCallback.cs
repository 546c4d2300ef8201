/*
 * Delegates for media rendering steps, keyed by a media sequence number.
 */
namespace RenderDelegate
{
    /// <summary>
    /// All follow-up callbacks are optional and default to null.
    /// </summary>
    public delegate void PreRenderCallback(int mediaSeq, AfterReadyCallback afterReadyCallback = null, RenderCallback renderCallback = null, PreRenderCallback preRenderCallback = null);

    /// <summary>
    /// Same as PreRenderCallback but with no RenderCallback parameter.
    /// </summary>
    public delegate void RenderCallback(int mediaSeq, AfterReadyCallback afterReadyCallback = null, PreRenderCallback preRenderCallback = null);

    public delegate void AfterReadyCallback();
}
