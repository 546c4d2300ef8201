// Stand-in for UniRx's MainThreadDispatcher: starts coroutines on the frame loop from any thread.
// Stateless (all work goes to UnityEngine.Engine), so it needs no object and survives Engine.Reset().
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public static class MainThreadDispatcher
    {
        // On the main thread the coroutine starts at once (runs to its first yield); from another
        // thread it starts at the next frame and null is returned.
        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            if (Engine.IsMainThread) return Engine.StartCoroutine(routine);
            Engine.Post(() => Engine.StartCoroutine(routine));
            return null;
        }

        public static void SendStartCoroutine(IEnumerator routine)
        {
            StartCoroutine(routine);
        }

        // From any thread: from the next frame on, one MoveNext per frame until the routine ends;
        // what it yields is not waited for. An exception is logged and ends the routine.
        public static void StartUpdateMicroCoroutine(IEnumerator routine)
        {
            Engine.Post(() => Engine.StartCoroutine(StepPerFrame(routine)));
        }

        private static IEnumerator StepPerFrame(IEnumerator routine)
        {
            while (true)
            {
                try
                {
                    if (!routine.MoveNext()) yield break;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    yield break;
                }
                yield return null;
            }
        }
    }
}
