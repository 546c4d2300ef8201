/*
 * Lookup helpers shared by views and view models: find components by type, find objects by name,
 * load Resources assets and find canvases by enum name.
 */
using UnityEngine;

namespace PublicScripts
{
    public class MonoBehaviourWrapper : MonoBehaviour
    {
        /// <summary>
        /// A GameObject named like typeof(T).ToString() includes the namespace and wins if it
        /// exists, even when it has no T component, in which case the result is null. Otherwise the
        /// first active object of type T is used; null if none.
        /// </summary>
        protected T findGameObject<T>() where T : Component
        {
            var t = typeof(T);
            if (GameObject.Find(t.ToString()) != null)
            {
                return GameObject.Find(t.ToString()).GetComponent<T>();
            }
            if (FindObjectOfType(t) != null)
            {
                return (T) FindObjectOfType(t);
            }
            return null;
        }
        
        protected GameObject findGameObject(string objectName)
        {
            return GameObject.Find(objectName) != null ? GameObject.Find(objectName) : null;
        }
        
        /// <summary>
        /// Loads with type T but returns an untyped Object, unlike findResources.
        /// </summary>
        public Object findResourcesObject<T>(string resourceName) => Resources.Load(resourceName, typeof(T));
        
        /// <summary>
        /// The as cast gives null when the asset is missing or is not a T.
        /// </summary>
        protected T findResources<T>(string resourceName) where T : Object => Resources.Load(resourceName) as T;
        
        /// <summary>
        /// The CustomCanvas value's name must equal the canvas GameObject's name.
        /// </summary>
        protected Transform findCanvas(CustomCanvas canvas)
        {
            var canvasString = canvas.ToString();
            return GameObject.Find(canvasString) != null ? GameObject.Find(canvasString).transform : null;
        }

        protected bool viewModelCheck(ViewModel viewModel) => viewModel != null;
    }
}
