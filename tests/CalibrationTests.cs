using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvaluationSceneScripts;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Calibration (one eye, two eyes, a failed start, a scenario's), evaluation and scene switching.</summary>
    public class CalibrationTests
    {
        private const string Prompt = "\"Press Trigger to Start Calibration\"";

        private static string Scenes() => string.Join(",", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));

        private static ViewStatus Status => ViewStatusStore.Instance.getStatus();

        /// <summary>The scene button that shows the check: the current scene's.</summary>
        private static bool Current(string button) => App.Ui().Split('\n').Any(l => l.Contains($"button {button} ") && l.Contains("sprite=white_check"));

        private static bool Shows(string row) => App.Ui().Contains(row);

        private static GameObject Find(string name) => GameObject.Find(name);

        /// <summary>
        /// Boots with an enrolled headset and no scenario and, once the app has settled, opens the
        /// calibration scene from the researcher's scene button.
        /// </summary>
        private static void OpenCalibrationScene(StubServer server, string eyes)
        {
            BackendTests.Start(server, eyes: eyes);
            Assert.True(App.RunUntil(() => Status == ViewStatus.NoScenarioAssigned && App.Logged("[GazePluginClientStore] streaming"), 5), Status.ToString());
            App.Input("click openCalibrationSceneBtn");
            Assert.True(App.RunUntil(() => ViewStatusStore.Instance.isCalibrationCanvasViewOn() && Current("openCalibrationSceneBtn"), 5), Scenes());
            Assert.Equal("ResearcherScene,CalibrationScene", Scenes());
            Assert.True(Shows("text InfoText " + Prompt), App.Ui());
            // As a person would, looks at the prompt a moment: the untracked rig is set and the cameras reported.
            App.Run(0.5);
        }

        /// <summary>Runs until the status is reached, noting each place the calibration point stood and each colour it had.</summary>
        private static (HashSet<Vector2> places, HashSet<Color> colours) RunCalibration(ViewStatus end)
        {
            var places = new HashSet<Vector2>();
            var colours = new HashSet<Color>();
            Assert.True(App.RunUntil(() =>
            {
                var point = Find("CalibrationPoint");
                if (point != null)
                {
                    places.Add(point.GetComponent<RectTransform>().anchoredPosition);
                    colours.Add(point.GetComponent<Image>().color);
                }
                return Status == end;
            }, 12), Status.ToString());
            return (places, colours);
        }

        [Fact]
        public void TwoEyeCalibrationFromTheTriggerLeadsToEvaluationWithTargetsAndQuality()
        {
            using var server = new StubServer(null, "enrolled");
            OpenCalibrationScene(server, "both");

            App.Input("trigger");
            var (places, _) = RunCalibration(ViewStatus.Evaluation);
            Assert.True(places.Count >= 9, string.Join(" ", places));

            // EvaluationReady brought the evaluation scene beside the researcher scene, with nine targets.
            Assert.True(App.RunUntil(() => Scenes() == "ResearcherScene,EvaluationScene" && Current("openEvaluationSceneBtn"), 2), Scenes());
            AnimatingCircle[] targets = null;
            Assert.True(App.RunUntil(() => (targets = UnityEngine.Object.FindObjectsOfType<AnimatingCircle>()).Length == 9, 2));
            bool Animates(AnimatingCircle c) => c.transform.Find("Outline").gameObject.activeSelf;
            Assert.DoesNotContain(targets, Animates);

            // The participant's gaze goes round the outer targets: the one under it animates.
            Assert.True(App.RunUntil(() =>
            {
                var gaze = GazeReceiverStore.Instance.getGazePosition() * 4;
                var nearest = targets.OrderBy(c => (c.GetComponent<RectTransform>().anchoredPosition - gaze).sqrMagnitude).First();
                return targets.Count(Animates) == 1 && Animates(nearest);
            }, 4));

            // Calibration quality: the slot just calibrated shows its marks; an empty slot hides them.
            App.Input("click toggleCalibrationResultInEvaluationBtn");
            Assert.True(App.RunUntil(() => Find("MappingPoints") != null && Shows("text Accuracy \"accuracy : 0.0"), 2), App.Ui());
            var slot = VCCalibrationClient.getInstance().getCurrentCalibrationIndex();
            Assert.InRange(slot, 1, 4);
            var label = Find("resultSlotContent").GetComponentInChildren<Text>();
            while (label.text != (slot + 1).ToString())
            {
                App.Input("click calibrationResultOptionNext");
            }
            Assert.True(App.RunUntil(() => Find("MappingPoints") == null, 2), App.Ui());

            // The experiment button starts the experiment scene anew, whose statuses reach the server.
            int Reports() => server.Output.Count(l => l.EndsWith(" NoScenarioAssigned"));
            var reports = Reports();
            App.Input("click openExperimentSceneBtn");
            Assert.True(App.RunUntil(() => Scenes() == "ExperimentScene,ResearcherScene" && Current("openExperimentSceneBtn"), 3), Scenes());
            Assert.True(App.RunUntil(() => Reports() > reports, 10), string.Join("\n", server.Output));
        }

        [Fact]
        public void OneEyeCalibrationFromTheCalibrateButtonColoursThePointAndEnds()
        {
            using var server = new StubServer(Scenario(false), "enrolled");
            BackendTests.Start(server, eyes: "right");
            Assert.True(App.RunUntil(() => Status == ViewStatus.ScenarioReady, 10), Status.ToString());
            App.Input("click calibrateBtn");
            Assert.True(App.RunUntil(() => ViewStatusStore.Instance.isCalibrationCanvasViewOn(), 5), Status.ToString());
            Assert.Equal("ResearcherScene,CalibrationScene", Scenes());
            App.Run(0.5);

            App.Input("trigger");
            var (places, colours) = RunCalibration(ViewStatus.Evaluation);
            Assert.True(places.Count >= 9, string.Join(" ", places));
            // Orange turning red as each point is collected.
            Assert.True(colours.Count(c => c.r == 1 && c.g < 174 / 255f && c.b == 0) >= 3, string.Join(" ", colours));
            Assert.True(App.RunUntil(() => Scenes() == "ResearcherScene,EvaluationScene", 2), Scenes());
        }

        [Fact]
        public void FailedStartShowsTheWaitMessageThenThePromptAgain()
        {
            using var server = new StubServer(null, "enrolled");
            OpenCalibrationScene(server, "both");

            // The cameras stop just after a streaming report, so the view model still counts them as streaming.
            var reported = false;
            PluginParams.streamCheckCallback report = (left, right) => reported = true;
            VCGazeClient.getInstance().setStreamCheckCallback(report);
            try
            {
                Assert.True(App.RunUntil(() => reported, 2));
                Environment.SetEnvironmentVariable("EXP_EYES", "none");
                App.Run(0.05);
                App.Input("trigger");
                Assert.True(App.RunUntil(() => Shows("text InfoText \"Start Stream Waiting... Please try again in a few seconds.\""), 1), App.Ui());
                Assert.Equal(ViewStatus.CalibrationStartFail, Status);
                // After two seconds the message fades out and the prompt comes back.
                Assert.True(App.RunUntil(() => Shows("text InfoText " + Prompt), 4), App.Ui());
            }
            finally
            {
                VCGazeClient.getInstance().removeStreamCheckCallback(report);
                Environment.SetEnvironmentVariable("EXP_EYES", "both");
            }
        }

        [Fact]
        public void ScenarioCalibrationReturnsToThePausedExperimentWhichPlaysOn()
        {
            using var server = new StubServer(Scenario(true), "enrolled");
            BackendTests.Start(server);
            Assert.True(App.RunUntil(() => Status == ViewStatus.ScenarioReady, 10), Status.ToString());
            server.Post("/admin/start", "{\"testName\":\"calibrated\",\"age\":\"30\",\"gender\":\"Male\"}");

            // After the first picture the calibration the second asks for comes over the paused experiment.
            Assert.True(App.RunUntil(() => ViewStatusStore.Instance.isCalibrationCanvasViewOn(), 10), Status.ToString());
            Assert.Equal("ExperimentScene,ResearcherScene,CalibrationScene", Scenes());
            Assert.Equal(1, MediaSeqStore.Instance.getMediaSeq());
            App.Run(0.5);
            App.Input("trigger");
            RunCalibration(ViewStatus.CalibrationFinished);

            // The calibration scene goes; the experiment plays the second picture, then sends the result.
            Assert.True(App.RunUntil(() => Status == ViewStatus.Play, 3), Status.ToString());
            Assert.Equal("ExperimentScene,ResearcherScene", Scenes());
            Assert.Equal(1, MediaSeqStore.Instance.getMediaSeq());
            Assert.True(App.RunUntil(() => server.Output.Any(l => l.Contains("POST /api/v1/exp-result/ 200")), 10));
            // Gaze time stops while the calibration pauses the experiment, so the second picture is recorded too.
            var scenes = File.ReadLines(ExperimentSceneScripts.Utils.PathUtils.getCsvPath()).Skip(1).Select(l => l.Split(',')[2]);
            Assert.Equal(new[] { "one", "two" }, scenes.Distinct());
        }

        /// <summary>A scenario of two one-second pictures; the second asks for a calibration when useCalibration.</summary>
        private static string Scenario(bool useCalibration)
        {
            var dir = Directory.CreateTempSubdirectory("scenario").FullName;
            File.WriteAllBytes(Path.Combine(dir, "dot.png"), Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
            var file = Path.Combine(dir, "scenario.json");
            File.WriteAllText(file, "{\"customName\":\"Calibrated\",\"sequence\":[{\"_id\":\"one\",\"file\":\"dot.png\",\"elapsedTime_ms\":1000}," +
                $"{{\"_id\":\"two\",\"file\":\"dot.png\",\"elapsedTime_ms\":1000,\"useCalibration\":{useCalibration.ToString().ToLowerInvariant()}}}]}}");
            return file;
        }
    }
}
