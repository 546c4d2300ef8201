// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): the members that src/ calls, with Unity's lifecycle rules, run by Engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Unity objects here are plain C# objects whose destroyed flag makes them compare equal to
    /// null and convert to false, so Unity-style null checks keep working after Destroy. A
    /// GameObject keeps its Transform at index 0 of its component list and registers itself with
    /// Engine, which owns activation, lifecycle messages and lookups, while each component reaches
    /// everything through its owner.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        /// <summary>
        /// A runtime hash of the reference: unlike Unity's instance ID it is not guaranteed unique,
        /// and since GetHashCode returns it, two live objects can share a hash.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => GetInstanceID();

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        /// <summary>
        /// The delay t is ignored and the object goes to Engine.Destroy at once; Unity waits t
        /// seconds before destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // The mark goes on the root of the hierarchy even when target is a child; Unity
                // applies DontDestroyOnLoad only to root objects and warns for others.
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static Object Instantiate(Object original) => Engine.Instantiate(original, null);

        public static T Instantiate<T>(T original) where T : Object => (T) Engine.Instantiate(original, null);

        public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, parent);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T) Engine.Instantiate(original, parent);

        public static Object FindObjectOfType(Type type) => Engine.FindActive(type).FirstOrDefault();

        public static T FindObjectOfType<T>() where T : Object => (T) FindObjectOfType(typeof(T));

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Engine.FindActive(type).ToArray();
            var array = Array.CreateInstance(type, found.Length);
            Array.Copy(found, array, found.Length);
            return (Object[]) array;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => (T[]) FindObjectsOfType(typeof(T));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool keepOnLoad;
        internal Func<GameObject> factory;
        public string tag = "Untagged";
        public int layer;
        public Scene scene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Made outside a scene load, it belongs to the active scene (the first loaded), as in Unity.
            scene = Engine.BuildingScene.name != null ? Engine.BuildingScene : Engine.LoadedScenes.FirstOrDefault();
            AttachTransform(components.Any(c => typeof(RectTransform).IsAssignableFrom(c)) ? new RectTransform() : new Transform());
            Engine.Register(this);
            foreach (var c in components.Where(c => !typeof(Transform).IsAssignableFrom(c)))
            {
                AddComponent(c);
            }
        }

        private void AttachTransform(Transform t)
        {
            t.owner = this;
            components.Add(t);
        }

        public Transform transform => (Transform) components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            var before = Engine.ActiveBehaviours(this);
            active = value;
            Engine.ActiveChanged(this, before);
        }

        public bool CompareTag(string t) => tag == t;

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    var rt = new RectTransform();
                    rt.CopyFrom(transform);
                    rt.owner = this;
                    components[0] = rt;
                }
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var r in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (r != null && GetComponent(r) == null)
                    {
                        AddComponent(r);
                    }
                }
            }
            var c = (Component) Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T GetComponent<T>() => (T) (object) GetComponent(typeof(T));

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);

        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.children.ToList())
            {
                Collect(child, list, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default;
        }

        /// <summary>Finds an active object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name) => Engine.FindActive(typeof(GameObject)).Cast<GameObject>()
            .FirstOrDefault(g => g.name == name || (name.Contains("/") && g.transform.PathMatches(name)));

        public static GameObject FindWithTag(string tag) => Engine.FindActive(typeof(GameObject)).Cast<GameObject>().FirstOrDefault(g => g.tag == tag);

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public void SendMessage(string methodName) => components.OfType<MonoBehaviour>().ToList().ForEach(m => Engine.Call(m, methodName));
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner?.name;
            set => owner.name = value;
        }

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string t) => owner.CompareTag(t);

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public void SendMessage(string methodName) => owner.SendMessage(methodName);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                var wasActive = isActiveAndEnabled;
                isEnabled = value;
                Engine.EnabledChanged(this, wasActive);
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine, this);

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator) m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this, null);

        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));

        private IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Call(this, methodName);
        }

        public static void print(object message) => Debug.Log(message);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped; Unity's RangeAttribute keeps them in its min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped; Unity's HeaderAttribute keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
