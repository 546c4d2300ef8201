// Stand-in for the SteamVR plugin's namespace Valve.VR, which TrackInput.cs imports and does not
// otherwise use; the namespace exists through this one marker type.
namespace Valve.VR
{
    internal static class OpenVR
    {
    }
}
