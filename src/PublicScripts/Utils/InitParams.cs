using UnityEngine;

namespace PublicScripts.Utils {
    public class InitParams : MonoBehaviour {
        private void Awake() {
            // Awake resets these statics on load, so values set elsewhere before this object wakes
            // are overwritten with the production addresses (or the EXP_SERVER setting).
            Params.isBuildInUnityEditor = false;
            Params.serverAddress = System.Environment.GetEnvironmentVariable("EXP_SERVER") ?? "https://www.vendor-server.example";
            Params.socketUrlAddress = System.Environment.GetEnvironmentVariable("EXP_SERVER") ?? "http://www.vendor-server.example";
    
        }
    
    }
}
