/*
 * Runs the whole app end to end against a StubServer. Each test starts the server with an optional
 * scenario file and an optional auth mode ("enrolled", "http-error", "bad-body"), starts the app
 * through Start, then advances it with App.RunUntil until the shown UI text or ViewStatusStore
 * reaches the expected state. Server-side effects are read back through the admin endpoints
 * (/admin/state, /admin/logs) and the server's Output lines. Server events are injected by posting
 * to /admin/enroll and /admin/scenario.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using ExperimentSceneScripts.Utils;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Authentication, enrollment, scenario loading, status reports, error logging and quit, against the stub server.</summary>
    public class BackendTests
    {
        /// <summary>
        /// The example scenario's picture.png and clip.mp4 are later expected as media0.png and
        /// media1.mp4 in the app's data folder.
        /// </summary>
        public static readonly string Example = Path.Combine(StubServer.Root, "example", "scenario.json");

        /// <summary>
        /// Reads the store on every access, so it can be polled inside RunUntil conditions.
        /// </summary>
        private static ViewStatus Status => ViewStatusStore.Instance.getStatus();

        /// <summary>
        /// Starts the app and runs until its scenes are loaded (the stores are made by the scene, not
        /// by a test's look). The media list of an earlier test is dropped, as a new process has none.
        /// </summary>
        internal static void Start(StubServer server, string hmdSerial = "LHR-TEST0001", string eyes = "both")
        {
            MediaDataUtil.clearMediaList();
            App.Start(server, eyes, hmdSerial);
            // Two loaded scenes mark the end of startup; if that is not reached within 5, RunUntil
            // gives false and the test fails here.
            Assert.True(App.RunUntil(() => SceneManager.sceneCount == 2, 5));
        }

        /// <summary>
        /// Matches a substring anywhere in App.Ui(), polling for up to 10 by default.
        /// </summary>
        internal static bool UiShows(string text, double seconds = 10) => App.RunUntil(() => App.Ui().Contains(text), seconds);

        /// <summary>
        /// Fetches and parses the admin state afresh on each call, so repeated polls see current
        /// values.
        /// </summary>
        private static JsonElement State(StubServer server) => JsonDocument.Parse(server.Get("/admin/state")).RootElement;

        [Fact]
        public void EnrollmentShowsAKeyAndTheServersConfirmationAuthenticatesTheDevice()
        {
            using var server = new StubServer(Example);
            Start(server);
            // The enroll key only becomes a JSON number once the app has asked for one; on failure
            // the server's output is printed to show how far it got.
            Assert.True(App.RunUntil(() => State(server).GetProperty("enrollKey").ValueKind == JsonValueKind.Number, 10), string.Join("\n", server.Output));
            var key = State(server).GetProperty("enrollKey").GetInt32();
            Assert.True(UiShows("Register key : " + key));
            Assert.True(UiShows("Time left\u00a0:\u00a01 : 59"), App.Ui());
            Assert.Equal(ViewStatus.Enroll, Status);

            // Posting the key to /admin/enroll plays the server's confirmation; the reply must
            // contain "sent":1 before the app is expected to reach the ready screen.
            Assert.Contains("\"sent\":1", server.Post("/admin/enroll", "{\"key\":" + key + "}"));
            Assert.True(UiShows("Scenario is ready : Example"), App.Ui());
            Assert.Contains(server.Output, l => l.StartsWith("socket connect main LHR-TEST0001"));
            var device = State(server).GetProperty("devices")[0];
            Assert.Equal("Vive. MV", device.GetProperty("model").GetString());
            // The registered device must carry this machine's SystemInfo.deviceUniqueIdentifier as
            // its pcId.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, device.GetProperty("pcId").GetString());

            // The log collector named by /device/log/ got the breadcrumbs and events of the way.
            var logs = server.Get("/admin/logs");
            // The first authentication is refused as not enrolled, and that response must reach
            // the log collector along with the later enrollSuccess info event.
            Assert.Contains("[HttpManager][httpDeviceAuthentication] response:not enrolled device", logs);
            Assert.Contains("\"message\":\"[SocketManager][startEnrollSocket] enrollSuccess\",\"level\":\"info\"", logs);
        }

        [Fact]
        public void TheScenarioIsDownloadedToTheDataFolderAndEachStatusIsReported()
        {
            using var server = new StubServer(Example, "enrolled");
            Start(server);
            Assert.True(UiShows("Scenario is ready : Example"), App.Ui());
            Assert.Equal(ViewStatus.ScenarioReady, Status);
            var folder = PathUtils.getUniquePath();
            // Built with Path.Combine so that the expected suffix uses the platform's path
            // separator.
            Assert.EndsWith(Path.Combine("TestData1", "example-scenario"), folder);
            Assert.Equal(File.ReadAllBytes(Path.Combine(StubServer.Root, "example", "picture.png")), File.ReadAllBytes(Path.Combine(folder, "media0.png")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(StubServer.Root, "example", "clip.mp4")), File.ReadAllBytes(Path.Combine(folder, "media1.mp4")));
            // ScenarioReady (7) is waited for because the report can arrive after the UI changes;
            // ScenarioLoading (6) is then only checked as already present.
            Assert.True(server.WaitFor(l => l == "updateStatus LHR-TEST0001 7 ScenarioReady", 5));
            Assert.Contains("updateStatus LHR-TEST0001 6 ScenarioLoading", server.Output);
        }

        [Fact]
        public void QuitReportsApplicationQuitAndTheSocketCloses()
        {
            using var server = new StubServer(Example, "enrolled");
            Start(server);
            Assert.True(UiShows("Scenario is ready : Example"));
            // A status emitted before the socket connects is sent once it does; quitting before
            // that would lose it, in Unity as here.
            Assert.True(server.WaitFor(l => l == "updateStatus LHR-TEST0001 7 ScenarioReady", 10));
            App.Input("quit");
            // A single tick lets the app handle the quit input before the log and socket checks.
            Engine.Tick();
            Assert.True(App.Logged("[Sentry] event (info): Application Quit"));
            // On failure, both the server output and the app log are printed.
            Assert.True(server.WaitFor(l => l == "updateStatus LHR-TEST0001 27 ApplicationQuit", 5), string.Join("\n", server.Output) + "\n--- app ---\n" + string.Join("\n", App.Log));
            Assert.True(server.WaitFor(l => l.StartsWith("socket disconnect main LHR-TEST0001"), 5));
        }

        [Fact]
        public void WithoutAHeadsetNoAuthenticationIsAsked()
        {
            using var server = new StubServer(Example);
            Start(server, hmdSerial: "none");
            Assert.True(UiShows("VR HMD is not founded Connect VR HMD and Restart Player"), App.Ui());
            Assert.Equal(ViewStatus.AuthenticationError, Status);
            // With hmdSerial "none", no request path containing /device/auth/ may reach the
            // server.
            Assert.DoesNotContain(server.Output, l => l.Contains("/device/auth/"));
        }

        [Theory]
        [InlineData("http-error")]
        [InlineData("bad-body")]
        public void AFailedAuthenticationShowsItsErrorAndAllowsARestart(string authMode)
        {
            using var server = new StubServer(Example, authMode);
            Start(server);
            Assert.True(UiShows("Error_Http_httpDeviceAuthentication"), App.Ui());
            Assert.Equal(ViewStatus.AuthenticationError, Status);
            // Both auth modes lead to the same error text and leave the store in restart mode.
            Assert.True(ViewStatusStore.Instance.isRestart());
        }

        [Fact]
        public void AnExpiredKeyShowsExpiredAndTheTriggerAsksForANewKey()
        {
            // Gives each enroll key a lifetime of 1500 ms, so the first key expires while the test
            // waits.
            using var server = new StubServer(Example, enrollTtlMs: 1500);
            Start(server);
            Assert.True(UiShows("Register key : Expired"), App.Ui());
            Assert.Equal(ViewStatus.EnrollExpired, Status);
            // "joy 12" is the trigger that asks for a new key. Success means two "enroll key "
            // lines that do not end in "expired": the first key and the new one.
            App.Input("joy 12");
            Assert.True(App.RunUntil(() => server.Output.Count(l => l.StartsWith("enroll key ") && !l.EndsWith("expired")) == 2, 10));
            Assert.True(UiShows("Register key : " + State(server).GetProperty("enrollKey").GetInt32()), App.Ui());
        }

        [Fact]
        public void WithoutAScenarioItSaysSoAndEachScenarioChangeLoadsAgain()
        {
            // A null scenario file starts the server with no scenario assigned.
            using var server = new StubServer(null, "enrolled");
            Start(server);
            Assert.True(UiShows("No scenarios assigned.Please make a scenario"), App.Ui());
            Assert.Equal(ViewStatus.NoScenarioAssigned, Status);

            // A scenario whose sequence is empty must end in ScenarioLoadError, not a ready state.
            Assert.Contains("\"sent\":1", server.Post("/admin/scenario", "{\"customName\":\"Empty\",\"sequence\":[]}"));
            Assert.True(UiShows("Error_Scenario_Has_No_Scene"), App.Ui());
            Assert.Equal(ViewStatus.ScenarioLoadError, Status);

            // Posting an object with only a file switches to the example scenario, which must then
            // load as before.
            server.Post("/admin/scenario", JsonSerializer.Serialize(new { file = Example }));
            Assert.True(UiShows("Scenario is ready : Example"), App.Ui());
        }

        [Fact]
        public void AScenarioChangeWhileLoadingStopsTheDownloadAndLoadsTheNewScenario()
        {
            using var server = new StubServer(Example, "enrolled");
            Start(server);
            Assert.True(App.RunUntil(() => Status == ViewStatus.ScenarioLoading, 10));
            // No frame runs until the socket thread has taken the event, so the app is still loading.
            var changed = new { _id = "changed", customName = "Changed", sequence = new[] { new { file = Path.Combine(StubServer.Root, "example", "picture.png") } } };
            server.Post("/admin/scenario", JsonSerializer.Serialize(changed));
            var http = Object.FindObjectOfType<HttpManager>();
            // SpinWait blocks the test thread without ticking frames, for up to 5000 ms, until the
            // socket thread sets downloadStopSign.
            Assert.True(SpinWait.SpinUntil(() => http.downloadStopSign, 5000));
            Assert.True(UiShows("Scenario is ready : Changed"), App.Ui());
            // Two scenario fetches are expected, the first and the changed one. The media count of
            // 1 matches the changed sequence's single file, showing that the stopped download left
            // nothing behind.
            Assert.Equal(2, server.Output.Count(l => l.StartsWith("HTTP GET /api/v1/device/scenario/")));
            Assert.Equal(1, MediaDataUtil.getMediaListCount());
        }
    }
}
