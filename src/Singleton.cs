using PublicScripts;
using UnityEngine;

/// <summary>
/// Base of the shared stores. Instance returns the live component, or makes a GameObject named after
/// the type with the component on it (its Awake has run when Instance returns). The object is kept
/// across scene loads. Once made, Instance may be read from the socket and eye-tracker threads.
/// </summary>
public class Singleton<T> : MonoBehaviourWrapper where T : MonoBehaviourWrapper
{
    private static readonly object instanceLock = new object();
    private static T instance;

    public static T Instance
    {
        get
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = (T) FindObjectOfType(typeof(T));
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).ToString()).AddComponent<T>();
                    }
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }
    }
}
