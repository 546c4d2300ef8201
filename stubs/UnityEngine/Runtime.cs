// Stand-in for Unity's coroutine and yield types, Time, Input, Debug, Application, Resources,
// SceneManager and SystemInfo: the members that src/ calls, fed by Engine and the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines run as a stack of enumerators: a yielded enumerator is pushed and run in place,
    /// and any other yielded value is kept as the thing waited on, with its resume time taken from
    /// Time at the moment of the yield. Resume ends an owned routine once its owner is gone or its
    /// object is inactive, and advances it only when that wait is over. Time and Input change only
    /// in their Advance and NextFrame methods.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        private readonly bool owned;
        internal bool done;
        private object waitingOn;
        private float resumeAt;
        private int yieldFrame;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            stack.Push(routine);
            this.owner = owner;
            owned = !ReferenceEquals(owner, null);
        }

        internal bool Runs(IEnumerator routine) => stack.Contains(routine);

        internal void Stop() => done = true;

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    done = true;
                    return;
                }
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = top.Current;
                yieldFrame = Engine.FrameCount;
                if (waitingOn is WaitForSeconds w)
                {
                    resumeAt = Time.time + w.seconds;
                }
                else if (waitingOn is WaitForSecondsRealtime wr)
                {
                    resumeAt = Time.realtimeSinceStartup + wr.waitTime;
                }
                return;
            }
        }

        private bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeAt;
                case WaitForSecondsRealtime _:
                    return Time.realtimeSinceStartup >= resumeAt;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case Coroutine c:
                    return c.done;
                case AsyncOperation a:
                    return a.isDone;
                default:
                    // WaitForEndOfFrame, null and any other value land here and resume on a later
                    // frame; Unity resumes after WaitForEndOfFrame at the end of the same frame.
                    return Engine.FrameCount > yieldFrame;
            }
        }

        internal void Resume()
        {
            if (done)
            {
                return;
            }
            if (owned && (owner == null || !owner.gameObject.activeInHierarchy))
            {
                done = true;
                return;
            }
            if (Ready())
            {
                Advance();
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;

        public virtual float progress => isDone ? 1 : 0;
    }

    public static class Time
    {
        private static double last;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Returns the scaled deltaTime, so it follows timeScale; Unity's unscaledDeltaTime ignores
        /// timeScale.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1;
        public static int frameCount => Engine.FrameCount;
        public static float realtimeSinceStartup => (float) Engine.Clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            var now = Engine.Clock.Elapsed.TotalSeconds;
            deltaTime = (float) (now - last) * timeScale;
            time += deltaTime;
            last = now;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4,
        Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9,
        Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14,
        Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19
    }

    /// <summary>Keys and buttons that the host feeds; a change shows from the next frame on, as in Unity.</summary>
    public static class Input
    {
        private static readonly object Gate = new object();
        private static readonly List<(KeyCode key, bool down)> queued = new List<(KeyCode, bool)>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        /// <summary>Queues a press (down) or release of a key or button for the next frame.</summary>
        public static void Feed(KeyCode key, bool down)
        {
            lock (Gate)
            {
                queued.Add((key, down));
            }
        }

        internal static void NextFrame()
        {
            lock (Gate)
            {
                pressed.Clear();
                released.Clear();
                // One change per key a frame, so a press and its release are seen on two frames.
                var seen = new HashSet<KeyCode>();
                foreach (var (key, down) in queued.ToList())
                {
                    if (!seen.Add(key))
                    {
                        continue;
                    }
                    queued.Remove((key, down));
                    if (down && held.Add(key))
                    {
                        pressed.Add(key);
                    }
                    else if (!down && held.Remove(key))
                    {
                        released.Add(key);
                    }
                }
            }
        }

        internal static void Clear()
        {
            lock (Gate)
            {
                queued.Clear();
                held.Clear();
                pressed.Clear();
                released.Clear();
            }
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static bool GetKeyUp(KeyCode key) => released.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool anyKeyDown => pressed.Count > 0;
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly object Gate = new object();

        private static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            lock (Gate)
            {
                Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            }
            Application.Raise(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for each Debug message, on the thread that logged it.</summary>
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>
        /// The stack trace passed is always empty; Unity passes the logging call's stack trace.
        /// </summary>
        internal static void Raise(string text, LogType type) => logMessageReceivedThreaded?.Invoke(text, "", type);

        public static string persistentDataPath => Engine.Setting("EXP_DATA_DIR",
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EyeTrackingExperiment"));

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static void Quit() => Engine.RequestQuit();
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.LoadResource(path, null);

        public static Object Load(string path, Type systemTypeInstance) => Engine.LoadResource(path, systemTypeInstance);

        public static T Load<T>(string path) where T : Object => Engine.LoadResource(path, typeof(T)) as T;

        /// <summary>
        /// Frees nothing and returns an operation that is already done; Unity unloads unused assets
        /// over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class SystemInfo
    {
        /// <summary>A stable id of this machine: a hash of its machine id, or of its host name.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = System.IO.File.Exists("/etc/machine-id") ? System.IO.File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
            }
        }

        public static string deviceName => Environment.MachineName;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public Scene(string name) => this.name = name;

        public string name { get; }

        public bool isLoaded => Engine.LoadedScenes.Contains(this);
    }

    public static class SceneManager
    {
        /// <summary>The load completes at the start of the next frame, as in Unity.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueLoad(sceneName, mode);

        /// <summary>The scene's objects go at the start of the next frame, before that frame's loads.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Engine.QueueUnload(sceneName);
            // The operation reports isDone and progress 1 at once, though the objects go only on
            // the next frame; Unity's operation stays unfinished until the unload ends.
            return new AsyncOperation();
        }

        public static Scene GetActiveScene() => Engine.LoadedScenes.FirstOrDefault();

        public static int sceneCount => Engine.LoadedScenes.Count;

        public static Scene GetSceneAt(int index) => Engine.LoadedScenes[index];
    }
}
