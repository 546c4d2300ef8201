// Stand-in for VRUiKits' LaserInputModule: the scene's one instance and the pointer it follows.
using UnityEngine;

namespace VRUiKits.Utils
{
    public class LaserInputModule : MonoBehaviour
    {
        public static LaserInputModule instance;

        public Pointer pointer;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
