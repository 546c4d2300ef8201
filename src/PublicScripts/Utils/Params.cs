/*
 * Holds app-wide settings as const and static members: server addresses, calibration geometry and
 * timing values, per-eye headset resolutions, error-code strings and a reconnect counter. Const
 * members are compiled into the code that uses them. Static fields can be changed at run time, and
 * every reader then sees the new value.
 */
using UnityEngine;

namespace PublicScripts.Utils {
    public class Params : MonoBehaviour {
        /// <summary>
        /// Because this is a const, any branch that tests it has its outcome fixed at compile time.
        /// </summary>
        public const bool isRealGazeData = true;

        public const string testVrHmdId = "testVrHmdId";

        public const string testPcId = "testPcId";

        public const string testVrHmdType = "testVrHmdType";

        public enum TestCircleType {
            TYPE_FEW_CIRCLES, TYPE_MANY_CIRCLES
        }

        /// <summary>
        /// InitParams.Awake writes false here again when it runs.
        /// </summary>
        public static bool isBuildInUnityEditor = false;

        public const string PROD_SERVER_ADDRESS = "https://www.vendor-server.example";
        public const string PROD_SERVER_SOCKET_ADDRESS = "http://www.vendor-server.example";

        /// <summary>
        /// When EXP_SERVER is set, its value is used for both the HTTP and the socket address. When
        /// it is not set, each address falls back to its own constant. These initializers run when
        /// Params is first used.
        /// </summary>
        public static string serverAddress = System.Environment.GetEnvironmentVariable("EXP_SERVER") ?? PROD_SERVER_ADDRESS;
        public static string socketUrlAddress = System.Environment.GetEnvironmentVariable("EXP_SERVER") ?? PROD_SERVER_SOCKET_ADDRESS;

        public static TestCircleType testType = TestCircleType.TYPE_MANY_CIRCLES;

        public static float CALIBRATION_RADIUS = 0.25f;

        public static float CENTER_X_OFFSET = 0f;
        public static float CENTER_Y_OFFSET = -0.1f;

        public const float VIVE_WIDTH_PER_EYE = 1080;
        public const float VIVE_HEIGHT_PER_EYE = 1200;
        public const float VIVERPO_WIDTH_PER_EYE = 1440;
        public const float VIVEPRO_HEIGHT_PER_EYE = 1600;

        public static float CALIBRATION_CIRCLE_RADIUS_BIG = 0.06f;
        public static float CALIBRATION_CIRCLE_RADIUS_SMALL = 0.07f;
        public static int DETECTING_COUNTER = 5;

        public static float RADIUS_RATIO = 1f;
        public static float REACTION_SPEED = 1f;

        public const int EYE_TRACKER_FPS = 100;

        public static Color32 LAUNCHER_SCREEN_TARGET_COLOR = new Color32(255, 30, 0, 179);

        public static Vector2 OUT_OF_SCREEN = new Vector2(-2.34f, -2.23f);

        /// <summary>
        /// Each error-code string equals its constant name. The download-scenario code is the
        /// exception: its value spells "download" in lower case, so string matches must use that
        /// exact value.
        /// </summary>
        public const string Error_Device_VrHmdNotConnected = "Error_Device_VrHmdNotConnected";

        public const string Error_Http_httpDeviceAuthentication = "Error_Http_httpDeviceAuthentication";
        public const string Error_Http_httpEnrollDevice = "Error_Http_httpEnrollDevice";
        public const string Error_Http_httpGetScenarioId = "Error_Http_httpGetScenarioId";
        public const string Error_Http_httpGetScenario = "Error_Http_httpGetScenario";
        public const string Error_Http_httpDownloadScenario = "Error_Http_httpdownloadScenario";

        public const string Error_EnrollSocket_EVENT_CONNECT_ERROR = "Error_EnrollSocket_EVENT_CONNECT_ERROR";
        public const string Error_EnrollSocket_EVENT_DISCONNECT = "Error_EnrollSocket_EVENT_DISCONNECT";
        public const string Error_Socket_EVENT_CONNECT_ERROR = "Error_Socket_EVENT_CONNECT_ERROR";
        public const string Error_Socket_EVENT_DISCONNECT = "Error_Socket_EVENT_DISCONNECT";

        public const string Error_Enroll_Expired = "Error_Enroll_Expired";
        public const string Error_Local_EnrollFail = "Error_Local_EnrollFail";

        public const string Error_Scenario_Has_No_Scene = "Error_Scenario_Has_No_Scene";
        public const string Not_Error_NoDataAssigned = "Not_Error_NoDataAssigned";

        /// <summary>
        /// This is a mutable static that starts at 0 and is shared by every user of Params.
        /// </summary>
        public static int RECONNECT_COUNT = 0;
    }
}
