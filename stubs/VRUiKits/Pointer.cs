// Stand-in for VRUiKits' Pointer: what the laser input module points with.
namespace VRUiKits.Utils
{
    public enum Pointer
    {
        LeftHand,
        Eye
    }
}
