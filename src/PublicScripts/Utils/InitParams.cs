using UnityEngine;

namespace PublicScripts.Utils {
    public class InitParams : MonoBehaviour {
        private void Awake() {
            // Awake resets these statics on load, so values set elsewhere before this object wakes
            // are overwritten with the production addresses.
            Params.isBuildInUnityEditor = false;
            Params.serverAddress = "https://www.vendor-server.example";
            Params.socketUrlAddress = "http://www.vendor-server.example";
    
        }
    
    }
}
