/*
 * Drives the researcher panel through host commands such as click, type, enter, exit and color,
 * and checks it by searching the printed UI for an object's row and the label line under it. Each
 * test starts its own stub server, boots the app and then polls with App.RunUntil, because fades,
 * scene loads and state changes land over frames. The last two tests boot through
 * BackendTests.Start with the example scenario and the enrolled mode so the app reaches
 * ScenarioReady, and one reads the server's results to see typed participant data uploaded.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The researcher panel (ResearcherScene), driven by the host's input and read from its print.</summary>
    public class ResearcherTests
    {
        /// <summary>The printed row of a visible object and, for a button, its label: "" when not shown.</summary>
        private static string Row(string name)
        {
            var lines = App.Ui().Split('\n');
            // The name must stand between spaces, so a name found inside a longer one does not
            // match; the first matching line wins.
            var i = Array.FindIndex(lines, l => l.Contains($" {name} "));
            if (i < 0)
            {
                // Callers assert that an object is hidden by comparing with this empty string, and
                // Shows treats it as not visible.
                return "";
            }
            // The next line counts as a button label only if it starts with "text Text "; the
            // bound check keeps a row on the last line from reading past the array.
            var label = i + 1 < lines.Length && lines[i + 1].TrimStart().StartsWith("text Text ") ? lines[i + 1].Trim() : "";
            // Label splits this at " | " and takes the text inside the first pair of quotes, so a
            // label line holding "ON" gives ON, and a row with no label gives null.
            return lines[i].Trim() + " | " + label;
        }

        /// <summary>The label of a visible button.</summary>
        private static string Label(string name) => Row(name).Split(" | ")[1].Split('"').ElementAtOrDefault(1);

        /// <summary>
        /// Every part must be a substring of the row; with no parts this checks only that the
        /// object is visible.
        /// </summary>
        private static bool Shows(string name, params string[] parts) => Row(name) != "" && parts.All(Row(name).Contains);

        /// <summary>
        /// Printed normal colours of a button; in these tests blue goes with on, selected or ready
        /// states, red with off or incomplete ones and white with unselected ones.
        /// </summary>
        private const string Blue = "normal=#42ADD9FF", Red = "normal=#D63232FF", White = "normal=#FCFCFCFF";

        [Fact]
        public void SettingsButtonsShowAndHideThePanel()
        {
            // Disposing at the end of the test kills the node process, so no server outlives its
            // test.
            using var server = new StubServer();
            App.Start(server);
            Assert.True(App.RunUntil(() => Shows("SettingOpenBtn"), 5));
            Assert.Equal("", Row("SettingPanel"));

            // The checks right after each click run no frames, so showing and hiding the panel
            // takes effect within the click itself.
            App.Input("click SettingOpenBtn");
            Assert.True(Shows("SettingPanel") && Shows("SettingCloseBtn") && Shows("appStatusExportBtn"));
            Assert.Equal("", Row("SettingOpenBtn"));

            App.Input("click SettingCloseBtn");
            Assert.True(Shows("SettingOpenBtn"));
            Assert.Equal("", Row("SettingPanel") + Row("SettingCloseBtn"));
        }

        [Fact]
        public void PanelShowsIndicatorsAndTheOverlayOfExportedOnes()
        {
            using var server = new StubServer();
            // Only the left eye is set, so the left streaming indicator reads ON in blue and the
            // right one reads OFF in red.
            App.Start(server, eyes: "left");
            Assert.True(App.RunUntil(() => Shows("leftGazeStreamingStatusBtn", Blue, "\"ON\"") && Shows("rightGazeStreamingStatusBtn", Red, "\"OFF\""), 5),
                App.Ui());
            Assert.True(Shows("rightEyeTrackingStatusBtn", Red));
            // The tracking indicator shows the camera's frames per second (the stand-in sends about 100).
            Assert.True(App.RunUntil(() => int.TryParse(Label("leftEyeTrackingStatusBtn"), out var fps) && fps > 50, 5), App.Ui());

            // Exported indicators appear on the overlay; the remove button fades in on hover and out on leaving.
            App.Input("click SettingOpenBtn");
            App.Input("click appStatusExportBtn");
            App.Input("click drawPointExportBtn");
            // Exporting turns the export button blue with a check, and the overlay gains a white
            // draw-point copy reading None.
            Assert.True(App.RunUntil(() => Shows("appStatusExportBtn", Blue, "sprite=white_check") && Shows("drawPointStatusExternalBtn", White, "\"None\""), 2));
            // The overlay's app status copy carries the same label as the panel's appStatusBtn at
            // this moment.
            Assert.True(Shows("appStatusExternalBtn", $"\"{Label("appStatusBtn")}\""), App.Ui());
            // An indicator that was not exported keeps a white export button with a minus sprite.
            Assert.True(Shows("drawPointExportBtn", Blue) && Shows("leftGazeStreamingExportBtn", White, "sprite=white_minus"));
            Assert.Equal("", Row("externalGroupRemoveBtn"));
            App.Run(0.3); // the fade-out that hides the remove button at start is over
            // Pointer enter and exit on the overlay group start fades, so each result is awaited
            // over frames.
            App.Input("enter externalButtonGroup");
            Assert.True(App.RunUntil(() => Shows("externalGroupRemoveBtn", "image=#FFFFFFFF sprite=white_x"), 2));
            App.Input("exit externalButtonGroup");
            Assert.True(App.RunUntil(() => Row("externalGroupRemoveBtn") == "", 2));
            // Leaving and coming back at once: the button stays.
            App.Input("enter externalButtonGroup");
            App.Input("exit externalButtonGroup");
            App.Input("enter externalButtonGroup");
            // After 0.6 s the button is still full white, so entering again stopped the fade-out
            // that the exit began.
            App.Run(0.6);
            Assert.True(Shows("externalGroupRemoveBtn", "image=#FFFFFFFF"), App.Ui());

            // The remove button hides the overlay and shows it again; un-exporting takes one off.
            App.Input("enter externalButtonGroup");
            // The first click hides the overlay's indicators and gives the button a minus sprite;
            // the second brings them back with the x sprite.
            App.Input("click externalGroupRemoveBtn");
            Assert.True(App.RunUntil(() => Row("appStatusExternalBtn") == "" && Shows("externalGroupRemoveBtn", "sprite=white_minus"), 2));
            App.Input("click externalGroupRemoveBtn");
            Assert.True(App.RunUntil(() => Shows("appStatusExternalBtn") && Shows("externalGroupRemoveBtn", "sprite=white_x"), 2));
            // Un-exporting the app status removes only its overlay copy; the draw-point copy
            // stays.
            App.Input("click appStatusExportBtn");
            Assert.True(App.RunUntil(() => Row("appStatusExternalBtn") == "" && Shows("drawPointStatusExternalBtn"), 2));
        }

        [Fact]
        public void SceneButtonsLoadTheirSceneAndMarkIt()
        {
            using var server = new StubServer();
            App.Start(server);
            // Asserts that the named scene's button is blue with a check while the other two are
            // white with a right chevron.
            void Current(string scene)
            {
                Assert.True(App.RunUntil(() => Shows($"open{scene}SceneBtn", Blue, "sprite=white_check"), 5), App.Ui());
                foreach (var other in new[] { "Calibration", "Evaluation", "Experiment" }.Where(o => o != scene))
                {
                    Assert.True(Shows($"open{other}SceneBtn", White, "sprite=white_right_chevron"), App.Ui());
                }
            }
            Current("Experiment");

            App.Input("click openCalibrationSceneBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("[CalibrationCanvas]"), 5));
            Current("Calibration");
            App.Input("click openEvaluationSceneBtn");
            // The evaluation canvas must appear and the calibration one must be gone, so loading
            // one scene replaces the other.
            Assert.True(App.RunUntil(() => App.Ui().Contains("[EvaluationCanvas]") && !App.Ui().Contains("[CalibrationCanvas]"), 5));
            Current("Evaluation");
            App.Input("click openExperimentSceneBtn");
            // Waits for the evaluation canvas to leave and for the experiment button to be printed
            // again before checking the marks.
            Assert.True(App.RunUntil(() => !App.Ui().Contains("[EvaluationCanvas]") && Shows("openExperimentSceneBtn"), 5));
            Current("Experiment");
        }

        [Fact]
        public void CalibrationResultToggleShowsTheSlotInTheEvaluationScene()
        {
            using var server = new StubServer();
            App.Start(server);
            Assert.True(App.RunUntil(() => Shows("toggleCalibrationResultInEvaluationBtn", White, "sprite=white_minus"), 5));
            // Outside the evaluation scene the click changes nothing; 0.2 s of frames pass before
            // checking that.
            App.Input("click toggleCalibrationResultInEvaluationBtn"); // only in the evaluation scene
            App.Run(0.2);
            Assert.True(Shows("toggleCalibrationResultInEvaluationBtn", White, "sprite=white_minus") && Row("calibrationResultOption") == "");

            App.Input("click openEvaluationSceneBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("[EvaluationCanvas]"), 5));
            App.Input("click toggleCalibrationResultInEvaluationBtn");
            Assert.True(App.RunUntil(() => Shows("toggleCalibrationResultInEvaluationBtn", Blue, "sprite=white_check") && Shows("calibrationResultOption"), 2), App.Ui());
            App.Input("click toggleCalibrationResultInEvaluationBtn");
            Assert.True(App.RunUntil(() => Shows("toggleCalibrationResultInEvaluationBtn", White, "sprite=white_minus") && Row("calibrationResultOption") == "", 2), App.Ui());
        }

        [Fact]
        public void DrawPointModeAndColourShowTheGazeMarkers()
        {
            using var server = new StubServer();
            App.Start(server);
            Assert.True(App.RunUntil(() => Shows("openEvaluationSceneBtn", "sprite="), 5));
            App.Input("click openEvaluationSceneBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("[EvaluationCanvas]"), 5));
            // Neither gaze marker is printed before a draw-point mode is picked.
            Assert.True(App.RunUntil(() => Row("GazePointInEvaluation") + Row("AdminGazePoint") == "", 2));

            // The participant's marker, in the picked colour; the button shows the colour too.
            App.Input("click drawPointContentNext");
            // One step from None shows the participant's marker in the default colour, the same
            // #FFAE00FF the researcher's marker has in the play test.
            Assert.True(App.RunUntil(() => Shows("GazePointInEvaluation", "#FFAE00FF"), 2), App.Ui());
            App.Input("click SettingOpenBtn");
            // Red, green and blue are given from 0 to 1, so 0 0 1 makes the marker #0000FFFF; the
            // button circle shows that colour with alpha E6.
            App.Input("color ColorPicker 0 0 1");
            Assert.True(App.RunUntil(() => Shows("GazePointInEvaluation", "#0000FFFF") && Shows("GazePointColorButtonCircle", "normal=#0000FFE6"), 2), App.Ui());

            // "Left Gaze Only Admin": the marker on the researcher's view instead.
            Enumerable.Range(0, 3).ToList().ForEach(_ => App.Input("click drawPointContentNext"));
            // Four steps in, the marker leaves the participant's view and shows on the
            // researcher's view in the picked colour.
            Assert.True(App.RunUntil(() => Shows("AdminGazePoint", "#0000FFFF") && Row("GazePointInEvaluation") == "", 2), App.Ui());

            // A reloaded panel keeps the colour: back to the experiment, then to the evaluation again.
            App.Input("click openExperimentSceneBtn");
            Assert.True(App.RunUntil(() => !App.Ui().Contains("[EvaluationCanvas]") && Shows("openEvaluationSceneBtn", "sprite=white_right_chevron"), 5));
            App.Input("click openEvaluationSceneBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("[EvaluationCanvas]"), 5));
            App.Input("click SettingOpenBtn");
            // One step again shows the participant's marker, so the mode starts over after the
            // reload while the colour is kept.
            App.Input("click drawPointContentNext");
            Assert.True(App.RunUntil(() => Shows("GazePointInEvaluation", "#0000FFFF") && Shows("GazePointColorButtonCircle", "normal=#0000FFE6"), 2), App.Ui());
        }

        [Fact]
        public void QuickStartStartsThePlayWhichThePanelPausesAndMarks()
        {
            using var server = new StubServer(BackendTests.Example, "enrolled");
            BackendTests.Start(server);
            Assert.True(App.RunUntil(() => Shows("quickStartStatusBtn", Blue, "\"ScenarioReady\""), 15), App.Ui());

            // Job 6: the button turns blue once the name and age are filled; an empty field is underlined red.
            Assert.True(Shows("quickStartBtn", Red));
            App.Input("type ageInputField 30");
            // Typing only the age turns the button blue, so the name field already holds a value
            // at this point.
            Assert.True(App.RunUntil(() => Shows("quickStartBtn", Blue) && Shows("ageInputField", "image=#FFFFFFFF"), 2));
            // Typing no text empties the name field, which turns the button red and underlines the
            // field in red.
            App.Input("type experimentNameInputField");
            Assert.True(App.RunUntil(() => Shows("quickStartBtn", Red) && Shows("experimentNameInputField", "image=#D63232FF"), 2));
            // Clicking the red button starts nothing: after 0.2 s the status is still
            // ScenarioReady.
            App.Input("click quickStartBtn");
            App.Run(0.2);
            Assert.True(Shows("appStatusBtn", "\"ScenarioReady\""));
            App.Input("type experimentNameInputField pilot");
            Assert.True(App.RunUntil(() => Shows("quickStartBtn", Blue) && Shows("experimentNameInputField", "image=#FFFFFFFF"), 2));
            App.Input("click quickStartBtn");
            // A valid start passes through TimingInProgress, with the button red, before reaching
            // Play.
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"TimingInProgress\"") && Shows("quickStartBtn", Red), 2));
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"Play\""), 6), App.Ui());

            // Job 9: the play/pause button pauses and resumes.
            App.Input("click playAndPauseBtn");
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"Pause\""), 2));
            App.Input("click playAndPauseBtn");
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"Play\""), 2));

            // Job 12: the draw-point button steps None, right, left, both, then right on the researcher's view.
            // The participant's marker is printed only in an in-scenario mode.
            Assert.DoesNotContain("[headset] marker GazePointInScenario at", App.Ui());
            // The first step from None prints the participant's marker in the scenario.
            App.Input("click drawPointBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("[headset] marker GazePointInScenario at"), 2), App.Ui());
            Enumerable.Range(0, 3).ToList().ForEach(_ => App.Input("click drawPointBtn"));
            // Three more steps put the researcher's marker on screen in the default colour.
            Assert.True(App.RunUntil(() => Shows("AdminGazePoint", "#FFAE00FF"), 2), App.Ui());

            // The participant data typed in the panel reach the uploaded result.
            Assert.True(App.RunUntil(() => server.Get("/admin/results").Contains("\"customName\":\"pilot\",\"age\":\"30\",\"gender\":\"Male\""), 15),
                server.Get("/admin/results"));
        }

        [Fact]
        public void CalibrateAndEvaluateButtonsOpenTheirScenesAndToggleBack()
        {
            using var server = new StubServer(BackendTests.Example, "enrolled");
            BackendTests.Start(server);
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"ScenarioReady\""), 15), App.Ui());

            // The first click opens the calibration scene with its prompt and marks it; the second
            // click closes it and brings the status back to ScenarioReady.
            App.Input("click calibrateBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("Press Trigger to Start Calibration") && Shows("openCalibrationSceneBtn", Blue, "sprite=white_check")
                && Shows("appStatusBtn", "\"CalibrationCanvasViewOn\""), 5), App.Ui());
            App.Input("click calibrateBtn");
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"ScenarioReady\"") && !App.Ui().Contains("Press Trigger"), 2), App.Ui());

            // The evaluate button does the same with the evaluation scene and the Evaluation
            // status.
            App.Input("click evaluateBtn");
            Assert.True(App.RunUntil(() => App.Ui().Contains("[EvaluationCanvas]") && Shows("openEvaluationSceneBtn", Blue, "sprite=white_check")
                && Shows("appStatusBtn", "\"Evaluation\""), 5), App.Ui());
            App.Input("click evaluateBtn");
            Assert.True(App.RunUntil(() => Shows("appStatusBtn", "\"ScenarioReady\""), 2), App.Ui());
        }
    }
}
