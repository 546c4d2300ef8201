// Stand-in for Unity's camera, renderers, materials, textures, colliders, Physics.Raycast and Animator:
// nothing is drawn; cameras project, colliders are hit by rays, and materials, textures and animators
// keep the state that src/ sets and reads.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// A camera's viewport ray is tested against each enabled Collider that FindObjectsOfType
    /// returns, each collider type computing its own entry distance, and the nearest entry within
    /// the limit wins. A renderer copies its material's texture and color maps when it first
    /// instances it. An Animator moves between named states only through the transitions and clips
    /// filled in from outside.
    /// </summary>
    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye
        {
            Left,
            Right,
            Mono
        }

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int pixelWidth = int.Parse(Engine.Setting("EXP_SCREEN_WIDTH", "1920"));
        public int pixelHeight = int.Parse(Engine.Setting("EXP_SCREEN_HEIGHT", "1080"));

        public float aspect => (float) pixelWidth / pixelHeight;

        /// <summary>
        /// Always Mono here; in Unity it names the eye being rendered during stereo rendering.
        /// </summary>
        public MonoOrStereoscopicEye stereoActiveEye => MonoOrStereoscopicEye.Mono;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        private float TanHalf => Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ViewportPointToRay(Vector3 p)
        {
            var local = new Vector3((2 * p.x - 1) * TanHalf * aspect, (2 * p.y - 1) * TanHalf, 1);
            return new Ray(transform.position, transform.TransformDirection(local));
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x / local.z / (TanHalf * aspect) / 2 + 0.5f, local.y / local.z / TanHalf / 2 + 0.5f, local.z);
        }

        /// <summary>
        /// The eye is ignored and the mono projection is used; Unity projects with that eye's own
        /// view and projection.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p, MonoOrStereoscopicEye eye) => WorldToViewportPoint(p);
    }

    public struct Ray
    {
        private Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get => dir;
            set => dir = value.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        /// <summary>Distance along the ray to where it enters this collider; a ray starting inside misses.</summary>
        internal abstract float? Hit(Ray ray);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override float? Hit(Ray ray)
        {
            var s = transform.lossyScale;
            var r = radius * Mathf.Max(Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), Mathf.Abs(s.z));
            var oc = ray.origin - transform.TransformPoint(center);
            var b = Vector3.Dot(oc, ray.direction);
            var c = oc.sqrMagnitude - r * r;
            var disc = b * b - c;
            if (c <= 0 || disc < 0)
            {
                return null;
            }
            var t = -b - Mathf.Sqrt(disc);
            return t >= 0 ? t : (float?) null;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float? Hit(Ray ray)
        {
            // Slab test in the box's own space (scale folded into the half extents).
            var rot = Quaternion.Inverse(transform.rotation);
            var o = rot * (ray.origin - transform.TransformPoint(center));
            var d = rot * ray.direction;
            var half = Vector3.Scale(size, transform.lossyScale) / 2;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var oa = new[] { o.x, o.y, o.z };
            var da = new[] { d.x, d.y, d.z };
            var ha = new[] { Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z) };
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(da[i]) < 1e-9)
                {
                    if (Math.Abs(oa[i]) > ha[i])
                    {
                        return null;
                    }
                    continue;
                }
                var t1 = (-ha[i] - oa[i]) / da[i];
                var t2 = (ha[i] - oa[i]) / da[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near >= 0 ? near : (float?) null;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            float best = maxDistance;
            var found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                var t = c.Hit(ray);
                if (t.HasValue && t.Value <= best)
                {
                    best = t.Value;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t.Value), distance = t.Value, collider = c };
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo);
    }

    public class Shader : Object
    {
        private static readonly List<string> ids = new List<string>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.Contains(name))
                {
                    ids.Add(name);
                }
                return ids.IndexOf(name);
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Decodes a PNG or JPEG (ImageConversion.LoadImage); false when the bytes are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<int, Color>(source.colors);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Color color
        {
            get => GetColor(Shader.PropertyToID("_Color"));
            set => SetColor(Shader.PropertyToID("_Color"), value);
        }

        public void SetTexture(string property, Texture texture) => textures[property] = texture;

        public Texture GetTexture(string property) => textures.TryGetValue(property, out var t) ? t : null;

        public void SetColor(int id, Color c) => colors[id] = c;

        public Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        private bool instanced;

        /// <summary>Reading it makes this renderer's own copy, named "&lt;name&gt; (Instance)", as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    instanced = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                instanced = false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;

        public bool IsName(string name) => stateName == name || (stateName != null && stateName.EndsWith("." + name));
    }

    /// <summary>
    /// Holds bool parameters and a current state. The host gives it transitions (parameter value → state)
    /// and clip ends (state → method name called on this object's behaviours after a time), which stand
    /// in for the scene's animator controllers and animation events.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public readonly List<(string parameter, bool value, string state)> transitions = new List<(string, bool, string)>();
        public readonly Dictionary<string, (float seconds, string eventMethod, string next)> clips = new Dictionary<string, (float, string, string)>();
        public string defaultState = "Idle";
        public float speed = 1;
        private string state;
        private float stateTime;

        public string currentState => state ?? defaultState;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            foreach (var t in transitions.Where(t => t.parameter == name && t.value == value))
            {
                // The state changes at once, inside SetBool, so the state info reads the new state
                // in the same frame; Unity applies a parameter change at its next animator update,
                // through the controller's transitions.
                Play(t.state);
            }
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0;
        }

        public void Rebind()
        {
            bools.Clear();
            Play(defaultState);
        }

        /// <summary>
        /// layerIndex is ignored, as one state serves all layers; Unity reports the state of the
        /// given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = currentState };

        /// <summary>Advances the current state's clip; the engine calls it each frame for enabled animators.</summary>
        internal void Tick()
        {
            if (!clips.TryGetValue(currentState, out var clip))
            {
                return;
            }
            var before = stateTime;
            stateTime += Time.deltaTime * speed;
            if (before < clip.seconds && stateTime >= clip.seconds)
            {
                if (clip.next != null)
                {
                    Play(clip.next);
                }
                if (clip.eventMethod != null)
                {
                    gameObject.SendMessage(clip.eventMethod);
                }
            }
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Sprite : Object
    {
    }
}

namespace UnityEngine.XR
{
    public static class XRDevice
    {
        public static string model => Engine.Setting("EXP_XR_MODEL", "Vive. MV");
    }
}

namespace UnityEngine.Video
{
    /// <summary>Unity's own video player; src/ names its namespace only (the app plays video with AVPro).</summary>
    public class VideoPlayer : Behaviour
    {
    }
}
