// Stand-in for the UnityMainThreadDispatcher asset: src/ only looks the component up
// (WinGazeReceiver) and never calls it, so it has no members; the app hands work to the main
// thread through UniRx's MainThreadDispatcher instead.
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
}
