/*
 * Each test writes a scenario JSON file to a temp folder, starts the app against a StubServer and
 * begins a session from the server's admin start or from LeftShift+S. It then checks what the app
 * did: what was shown, the CSV at PathUtils.getCsvPath() and the result the server received.
 * SentGaze has to be created before BackendTests.Start so that it catches every raw sample;
 * AssertRowsMatch then ties each CSV row back to one of those samples. Result, ReadCsv and F read
 * back what the app and server produced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using ExperimentSceneScripts.Utils;
using PublicScripts.Store;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>An experiment run: start, play, gaze recorded to CSV, pause and resume, upload.</summary>
    public class ExperimentTests
    {
        private static ViewStatus Status => ViewStatusStore.Instance.getStatus();

        /// <summary>
        /// The same picture is used by the default scenario and by the Changed scenario of the
        /// one-eye test.
        /// </summary>
        private static readonly string Picture = Path.Combine(StubServer.Root, "example", "picture.png");

        /// <summary>A scenario of an image on a fixed board (1 s) and a 0.5 s video on a VR board.</summary>
        private static string Scenario(string name = "Test", params object[] scenes)
        {
            // The two-scene default is used only when no scenes are passed; any scenes given
            // replace it, so Scenario("Video", clip) has one scene.
            if (scenes.Length == 0)
            {
                scenes = new object[]
                {
                    new { _id = "picture", file = Picture, sceneType = "fixed", elapsedTime_ms = 1000 },
                    new { _id = "clip", file = Path.Combine(StubServer.Root, "tests", "data", "short.mp4"), sceneType = "vr", elapsedTime_ms = 500 }
                };
            }
            // Every call gets a new temp folder, so a second scenario built in the same test does
            // not overwrite the first.
            var file = Path.Combine(Directory.CreateTempSubdirectory("scenario").FullName, "scenario.json");
            // The _id is the lowercased name, so "Test" becomes "test", which the upload test
            // expects as scenarioId.
            File.WriteAllText(file, JsonSerializer.Serialize(new { _id = name.ToLowerInvariant(), customName = name, sequence = scenes }));
            return file;
        }

        /// <summary>The raw gaze samples the eye-tracker stand-in sends, per eye, while a test runs.</summary>
        private sealed class SentGaze : IDisposable
        {
            /// <summary>
            /// Only time, gaze x, gaze y and pupil are kept for each sample; the callback's other
            /// arguments are dropped.
            /// </summary>
            public readonly List<(double time, float x, float y, float pupil)> Left = new List<(double, float, float, float)>();
            public readonly List<(double time, float x, float y, float pupil)> Right = new List<(double, float, float, float)>();
            /// <summary>
            /// The delegates are kept in fields so Dispose removes the same instances the
            /// constructor registered.
            /// </summary>
            private readonly PluginParams.rawGazeCallback left, right;

            public SentGaze()
            {
                left = (found, x, y, pupil, angle, px, py, time, eyelid, ux, uy) => Left.Add((time, x, y, pupil));
                right = (found, x, y, pupil, angle, px, py, time, eyelid, ux, uy) => Right.Add((time, x, y, pupil));
                // Registration happens on construction, so the tests create this with using before
                // starting the app and the callbacks are removed when the test ends.
                VCGazeClient.getInstance().setRawGazeCallback(left, right);
            }

            public void Dispose() => VCGazeClient.getInstance().removeRawGazeCallback(left, right);
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same on every machine locale.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Treats the first line as the header and splits each later line on commas, pairing fields
        /// with header names by position; Zip stops at the shorter list, and ToDictionary throws if
        /// two headers share a name.
        /// </summary>
        private static List<Dictionary<string, string>> ReadCsv(string path)
        {
            var lines = File.ReadAllLines(path);
            var header = lines[0].Split(',');
            return lines.Skip(1).Select(l => header.Zip(l.Split(','), (h, v) => (h, v)).ToDictionary(p => p.h, p => p.v)).ToList();
        }

        /// <summary>
        /// Each row holds a sample the stand-in sent for that eye (gaze and pupil), and its time is the
        /// sample's time less one fixed start; the rows cover the scenario, scene by scene.
        /// </summary>
        private static void AssertRowsMatch(List<Dictionary<string, string>> rows, List<(double time, float x, float y, float pupil)> sent, string eye)
        {
            // The bounds fit the default scenario, which runs about 1.5 s (1000 ms picture plus
            // 500 ms clip).
            Assert.InRange(rows.Count, 100, 170);
            var starts = new HashSet<double>();
            foreach (var row in rows)
            {
                // Single requires exactly one sent sample with these exact float coordinates, so
                // the row must hold the gaze value unrounded; no match or two matches throws.
                var sample = sent.Single(s => s.x == F(row[eye + " Gaze X"]) && s.y == F(row[eye + " Gaze Y"]));
                Assert.Equal(sample.pupil, F(row[eye + " Pupil Size"]));
                var time = double.Parse(row["Time"], CultureInfo.InvariantCulture);
                // The offset between a sample's own time and the row's Time is collected for every
                // row.
                starts.Add(sample.time - time);
                // Time up to 1000 ms falls in the one-second picture scene; anything later belongs
                // to the clip.
                Assert.Equal(time <= 1000 ? "picture" : "clip", row["Scene Id"]);
                Assert.InRange(F(row[eye + " Gaze U"]), 0.01f, 0.99f);
            }
            // A single offset means every row's Time is its sample time less one start: a sample
            // at 5000.0 written as 12.0 gives 4988.0, and every other row must give 4988.0 too.
            Assert.Single(starts);
            var times = rows.Select(r => double.Parse(r["Time"], CultureInfo.InvariantCulture)).ToList();
            // The first row is within 30 ms of the start and the last lies near the 1500 ms end of
            // the scenario.
            Assert.InRange(times.Min(), 0, 30);
            Assert.InRange(times.Max(), 1450, 1700);
        }

        /// <summary>
        /// Single throws unless the server holds exactly one result.
        /// </summary>
        private static JsonElement Result(StubServer server) => JsonDocument.Parse(server.Get("/admin/results")).RootElement.EnumerateArray().Single();

        [Fact]
        public void TheServersStartPlaysTheScenarioRecordsBothEyesAndUploadsTheResult()
        {
            using var server = new StubServer(Scenario(), "enrolled");
            using var gaze = new SentGaze();
            BackendTests.Start(server);
            Assert.True(BackendTests.UiShows("Scenario is ready : Test"), App.Ui());
            // The admin start reply must contain "sent":1 before the session is awaited.
            Assert.Contains("\"sent\":1", server.Post("/admin/start", "{\"testName\":\"p01\",\"age\":\"31\",\"gender\":\"female\"}"));
            Assert.True(App.RunUntil(() => Status == ViewStatus.TimingInProgress, 5));
            // During TimingInProgress the countdown shows 3.
            Assert.Contains("text ReadyNumberText \"3\"", App.Ui());

            // What is shown while it plays: the playing board and its picture or video.
            var seen = new HashSet<string>();
            // Polls every frame while playing and notes what the playing board shows; the loop
            // ends when "Please wait" appears after the run.
            Assert.True(App.RunUntil(() =>
            {
                var board = RenderBoardStore.Instance.getPlayingBoard();
                if (Status == ViewStatus.Play && board != null && board.activeInHierarchy)
                {
                    var texture = board.GetComponent<Renderer>().sharedMaterial.mainTexture;
                    // A board's MediaPlayer is read from its second child, and only when that
                    // child exists.
                    var player = board.transform.childCount > 1 ? board.transform.GetChild(1).GetComponent<MediaPlayer>() : null;
                    // Trailing 1, 2 and 3 are trimmed so numbered boards share one name:
                    // "FixedImageBoard2" with a 64x36 texture is noted as "FixedImageBoard 64x36".
                    seen.Add(board.name.TrimEnd('1', '2', '3') + (texture != null ? " " + texture.width + "x" + texture.height : "") +
                             (player != null && player.Control.IsPlaying() ? " playing" : ""));
                }
                return App.Ui().Contains("text InfoText \"Please wait\"");
            }, 12), App.Ui());
            Assert.Contains("FixedImageBoard 64x36", seen);
            Assert.Contains("VrVideoBoard playing", seen);
            // After the run the app goes back to showing the ready scenario.
            Assert.True(BackendTests.UiShows("Scenario is ready : Test"), App.Ui());

            var rows = ReadCsv(PathUtils.getCsvPath());
            AssertRowsMatch(rows, gaze.Left, "Left");
            AssertRowsMatch(rows, gaze.Right, "Right");

            var result = Result(server);
            var metadata = result.GetProperty("metadata");
            Assert.Equal("test", metadata.GetProperty("scenarioId").GetString());
            Assert.Equal("p01", metadata.GetProperty("customName").GetString());
            Assert.Equal("31", metadata.GetProperty("age").GetString());
            Assert.Equal("female", metadata.GetProperty("gender").GetString());
            Assert.Equal("VIVE", metadata.GetProperty("deviceName").GetString());
            Assert.Equal("1080", metadata.GetProperty("deviceWidth").GetString());
            Assert.Equal("TwoEyes", metadata.GetProperty("eyeType").GetString());
            Assert.Equal("Binocular", metadata.GetProperty("eyeSelect").GetString());
            var folder = result.GetProperty("folder").GetString();
            // The uploaded CSV, named after the testName p01, must be byte-identical to the local
            // file.
            Assert.Equal(File.ReadAllBytes(PathUtils.getCsvPath()), File.ReadAllBytes(Path.Combine(folder, "p01.csv")));
        }

        [Fact]
        public void LeftShiftSStartsAOneEyeRecordingAndTheNextSessionTakesTheChangedScenario()
        {
            using var server = new StubServer(Scenario(), "enrolled");
            using var gaze = new SentGaze();
            BackendTests.Start(server, eyes: "right");
            Assert.True(BackendTests.UiShows("Scenario is ready : Test"), App.Ui());
            // The key starts a session with no start body from the server, so the metadata read
            // below comes from the app alone.
            App.Input("key LeftShift+S");
            Assert.True(App.RunUntil(() => Status == ViewStatus.Play, 6));
            // The path is read while the first session plays, so the rows checked below are the
            // first session's.
            var csv = PathUtils.getCsvPath();
            // A scenario assigned during the session is fetched when it ends.
            server.Post("/admin/scenario", JsonSerializer.Serialize(new { file = Scenario("Changed", new { _id = "picture", file = Picture, elapsedTime_ms = 300 }) }));
            Assert.True(BackendTests.UiShows("Scenario is ready : Changed", 12), App.Ui());

            var rows = ReadCsv(csv);
            // In a right-eye recording every Left Gaze X cell holds "empty".
            Assert.All(rows, r => Assert.Equal("empty", r["Left Gaze X"]));
            AssertRowsMatch(rows, gaze.Right, "Right");
            var metadata = Result(server).GetProperty("metadata");
            Assert.Equal("OneEye", metadata.GetProperty("eyeType").GetString());
            Assert.Equal("Right", metadata.GetProperty("eyeSelect").GetString());
            // With no start body the expected age is "25".
            Assert.Equal("25", metadata.GetProperty("age").GetString());

            // The next session in the same run times its gaze from its own start.
            App.Input("key LeftShift+S");
            Assert.True(App.RunUntil(() => Status == ViewStatus.EndExperiment, 8));
            Assert.True(BackendTests.UiShows("Scenario is ready : Changed"), App.Ui());
            var times = ReadCsv(PathUtils.getCsvPath()).Select(r => double.Parse(r["Time"], CultureInfo.InvariantCulture)).ToList();
            // The Changed scenario has a single 300 ms picture, hence the much smaller row count.
            Assert.InRange(times.Count, 20, 50);
            // A minimum near zero shows the second session's times start from its own beginning
            // and do not continue from the first session.
            Assert.InRange(times.Min(), 0, 30);
        }

        [Fact]
        public void PauseAndResumeKeepTheVideoTimeAndRecordNothingInBetween()
        {
            // A 2 s clip leaves room to pause once more than 500 ms has played.
            var clip = new { _id = "clip", file = Path.Combine(StubServer.Root, "example", "clip.mp4"), sceneType = "vr", elapsedTime_ms = 2000 };
            using var server = new StubServer(Scenario("Video", clip), "enrolled");
            BackendTests.Start(server);
            Assert.True(BackendTests.UiShows("Scenario is ready : Video"), App.Ui());
            server.Post("/admin/start", "{\"testName\":\"p02\"}");
            Assert.True(App.RunUntil(() => Status == ViewStatus.Play && VideoPlayerStore.Instance.getCurrentVideoTime() > 500, 8));

            server.Post("/admin/pause");
            Assert.True(App.RunUntil(() => Status == ViewStatus.Pause, 5));
            // A short run lets the pause settle before the frozen video time is read; after
            // another 0.5 s it must be exactly the same.
            App.Run(0.1);
            var paused = VideoPlayerStore.Instance.getCurrentVideoTime();
            App.Run(0.5);
            Assert.Equal(paused, VideoPlayerStore.Instance.getCurrentVideoTime());
            Assert.False(VideoPlayerStore.Instance.IsPlaying());

            server.Post("/admin/resume");
            Assert.True(App.RunUntil(() => Status == ViewStatus.Play, 5));
            App.Run(0.1);
            // After resuming and a 0.1 s run, playback goes on from where it stopped, at most 300
            // ms on.
            Assert.InRange(VideoPlayerStore.Instance.getCurrentVideoTime(), paused, paused + 300);
            Assert.True(BackendTests.UiShows("Scenario is ready : Video", 10), App.Ui());

            // Gaze time stops with the video, so the rows leave no gap for the pause.
            var times = ReadCsv(PathUtils.getCsvPath()).Select(r => double.Parse(r["Time"], CultureInfo.InvariantCulture)).ToList();
            // The pause lasted over 0.6 s, so if gaze time kept running some gap between
            // consecutive rows would exceed 150 ms.
            Assert.InRange(times.Zip(times.Skip(1), (a, b) => b - a).Max(), 0, 150);
        }

        [Fact]
        public void AFailedUploadSaysSo()
        {
            using var server = new StubServer(Scenario(), "enrolled");
            BackendTests.Start(server);
            Assert.True(BackendTests.UiShows("Scenario is ready : Test"), App.Ui());
            // The failure is set up before the start so that the result upload gets a 500.
            server.Post("/admin/fail", "{\"path\":\"/api/v1/exp-result/\",\"status\":500}");
            server.Post("/admin/start", "{\"testName\":\"p03\"}");
            Assert.True(BackendTests.UiShows("The results could not be sent to the server.", 10), App.Ui());
            Assert.Contains("HTTP POST /api/v1/exp-result/ 500", server.Output);
            // After the failed POST the server holds no result.
            Assert.Equal(0, JsonDocument.Parse(server.Get("/admin/results")).RootElement.GetArrayLength());
        }
    }
}
