/*
 * Each test restarts the app with an eyes setting (left, right, both or none) and checks the
 * stores that hold the tracker's state: the eye type and streaming flags, camera FPS, gaze inputs,
 * and a full calibration run. Every component is looked up again after a restart with Live, so no
 * reference from an earlier app instance is used. Current reads an observable's present value by
 * subscribing and disposing at once. The calibration test wires the calibration callbacks and step
 * streams the way the calibration view models do, so the client runs through all its targets with
 * no scene open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using PublicScripts.Store;
using UniRx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The eye tracker as the app joins it: eye type, camera FPS, gaze samples and calibration.</summary>
    public class EyeTrackerTests
    {
        /// <summary>
        /// FindObjectOfType returns the first active instance, or null before the object exists,
        /// which the callers handle with null-conditional checks.
        /// </summary>
        private static T Live<T>() where T : Object => Object.FindObjectOfType<T>();

        /// <summary>
        /// False until the store exists and its reactive eye type holds something other than
        /// Default.
        /// </summary>
        private static bool EyeTypeKnown() => Live<EyeDataStore>()?.getEyeTypeReactive()?.Value is EyeType t && t != EyeType.Default;

        /// <summary>
        /// Gives default(T) (false for bool) if the observable does not emit during Subscribe, so
        /// it only reads observables that replay their latest value.
        /// </summary>
        private static T Current<T>(IObservable<T> property)
        {
            var value = default(T);
            property.Subscribe(v => value = v).Dispose();
            return value;
        }

        [Fact]
        public void TheFirstStreamReportSetsTheEyeTypeAndTheStreamingFlags()
        {
            var cases = new[]
            {
                ("left", EyeType.OneEye, true, false, "eye type : OneEye (Left)"),
                ("right", EyeType.OneEye, false, true, "eye type : OneEye (Right)"),
                ("both", EyeType.TwoEyes, true, true, "eye type : TwoEyes"),
                ("none", EyeType.Default, false, false, "Camera Connect Exception")
            };
            // Each case restarts the app, and a case counts as settled once its log line appears.
            foreach (var (eyes, type, left, right, log) in cases)
            {
                App.Start(eyes: eyes);
                Assert.True(App.RunUntil(() => App.Logged(log), 3), eyes);
                var eyeData = Live<EyeDataStore>();
                Assert.Equal(type, eyeData.getEyeType());
                // The only-left and only-right flags are checked just for a one-eye type.
                if (type == EyeType.OneEye)
                {
                    Assert.Equal(left, eyeData.isOnlyLeftEyeActive());
                    Assert.Equal(right, eyeData.isOnlyRightEyeActive());
                }
                var plugin = Live<GazePluginClientStore>();
                // The streaming flags must match the eyes started with; with none, both stay
                // false.
                Assert.Equal((left, right), (Current(plugin.leftGazeStramingAsObservable()), Current(plugin.rightGazeStramingAsObservable())));
                if (type == EyeType.TwoEyes)
                {
                    // A later report (the FPS checker's) does not change the eye type.
                    plugin.onStreaming(true, false);
                    App.Run(0.5);
                    Assert.Equal(EyeType.TwoEyes, eyeData.getEyeType());
                }
            }
        }

        [Fact]
        public void EachCameraFpsReachesReconnectCheckClientStore()
        {
            foreach (var (eyes, right) in new[] { ("left", false), ("both", true) })
            {
                App.Start(eyes: eyes);
                // Waits for the left FPS text and, when a right camera is expected, the right one
                // too.
                Assert.True(App.RunUntil(() => Live<ReconnectCheckClientStore>()?.leftFpsText.Value != null
                    && (!right || Live<ReconnectCheckClientStore>().rightFpsText.Value != null), 3), eyes);
                var store = Live<ReconnectCheckClientStore>();
                Assert.InRange(int.Parse(store.leftFpsText.Value), 80, 120);
                if (right)
                {
                    Assert.InRange(int.Parse(store.rightFpsText.Value), 80, 120);
                }
                else
                {
                    // With only the left camera running, the right FPS text is never set.
                    Assert.Null(store.rightFpsText.Value);
                }
            }
        }

        [Fact]
        public void GazeReachesGazeReceiverStoreAsGazeInputAndMovesTheAimPoint()
        {
            App.Start(eyes: "both");
            Assert.True(App.RunUntil(EyeTypeKnown, 3));
            var store = Live<GazeReceiverStore>();
            var left = new List<GazeInput>();
            var right = new List<GazeInput>();
            using (store.leftGazeStream.Subscribe(left.Add))
            using (store.rightGazeStream.Subscribe(right.Add))
            {
                Assert.True(App.RunUntil(() => right.Count >= 30, 3));
            }
            // Sample times are Unix epoch milliseconds, so each must lie within the last 3 s and
            // not in the future.
            double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds;
            Assert.Equal(left.Count, right.Count);
            for (int i = 0; i < left.Count; i++)
            {
                Assert.InRange(left[i].time, now - 3000, now + 1);
                // Samples are paired by index, and a left and right sample with the same index are
                // less than 7 ms apart.
                Assert.True(Math.Abs(left[i].time - right[i].time) < 7);
                Assert.InRange(left[i].gaze.x, -0.5f, 0.5f);
                Assert.InRange(left[i].gaze.y, -0.5f, 0.5f);
                Assert.True(left[i].leftFound && right[i].rightFound);
                Assert.True(left[i].leftPupilSize > 0 && right[i].rightPupilSize > 0);
                Assert.True(left[i].leftEyelidDistance > 0 && right[i].rightEyelidDistance > 0);
            }
            Assert.True(left.Select(g => g.gaze).Distinct().Count() > 1, "the gaze moves");
            // With two eyes the gaze position is the mean of the latest left and right gaze: (0.1,
            // 0.2) and (0.3, 0.0) give (0.2, 0.1).
            Assert.Equal((left.Last().gaze + right.Last().gaze) / 2, store.getGazePosition());

            // One eye: only that eye's stream, its values also in the one-eye fields the one-eye record reads.
            App.Start(eyes: "right");
            Assert.True(App.RunUntil(EyeTypeKnown, 3));
            store = Live<GazeReceiverStore>();
            left.Clear();
            right.Clear();
            using (store.leftGazeStream.Subscribe(left.Add))
            using (store.rightGazeStream.Subscribe(right.Add))
            {
                Assert.True(App.RunUntil(() => right.Count >= 10, 3));
            }
            Assert.Empty(left);
            // With one eye the one-eye fields repeat the right eye's found flag, pupil size and
            // unmap.
            Assert.All(right, g => Assert.Equal((g.rightFound, g.rightPupilSize, g.rightUnmap), (g.oneEyeFound, g.oneEyePupilSize, g.oneEyeUnmap)));
            // With one eye the gaze position is the right eye's latest gaze, with no averaging.
            Assert.Equal(right.Last().gaze, store.getGazePosition());
        }

        [Fact]
        public void CalibrationRunGoesThroughTheStepStreamsAndRatesItsSlot()
        {
            App.Start(eyes: "both");
            Assert.True(App.RunUntil(EyeTypeKnown, 3));
            // The step streams and the start-type store build their pipelines in Start.
            _ = CalibrationStepStream.Instance;
            _ = CalibrationStartTypeStore.Instance;
            // One short run lets the Start methods build their pipelines before anything
            // subscribes.
            App.Run(0.05);

            var client = VCCalibrationClient.getInstance();
            var progress = new List<(float progress, Vector2 point)>();
            var targets = new List<Vector2>();
            bool finished = false;
            int leftStep = -1, rightStep = -1;
            // As the calibration view models do: each callback with progress 1 is the next step of its eye.
            PluginParams.calibrationCallback onLeft = (_, p, x, y) =>
            {
                // Steps are numbered from 0, and only a callback with progress exactly 1 advances
                // the step.
                if (p.Equals(1f)) CalibrationStepStream.Instance.leftCalibrationStepAsObservable().OnNext(Tuple.Create(++leftStep, new Vector2(x, y)));
            };
            PluginParams.calibrationCallback onRight = (_, p, x, y) =>
            {
                // Only the right callback records progress and points, so the assertions below
                // follow the right eye.
                progress.Add((p, new Vector2(x, y)));
                if (p.Equals(1f)) CalibrationStepStream.Instance.rightCalibrationStepAsObservable().OnNext(Tuple.Create(++rightStep, new Vector2(x, y)));
            };
            var subscriptions = new List<IDisposable>
            {
                CalibrationStartStream.Instance.CalibrationStartStreamAsObservable().Subscribe(p =>
                {
                    targets.Add(p);
                    // Each announced target, the first from the start stream and the rest from the
                    // calibrating stream, is recorded and makes the client collect the next point.
                    client.collectNextCalibrationPoint();
                }),
                CalibrationingStream.Instance.CalibrationingStreamAsObservable().Subscribe(p =>
                {
                    targets.Add(p);
                    client.collectNextCalibrationPoint();
                }),
                CalibrationFinishedStream.Instance.CalibrationFinishedStreamAsObservable().Subscribe(_ => finished = true)
            };
            client.setCalibrationCallback(onLeft, onRight);
            try
            {
                // Stops any calibration already running before the region is set.
                client.stopCalibration();
                // The region's centre (0, -0.1) and radius 0.25 are what the target positions are
                // checked against below.
                client.setCalibrationRegion(0, -0.1f, 0.25f);
                Assert.True(client.startCalibration());
                // No progress has arrived on return from startCalibration; callbacks only come in
                // later frames.
                Assert.Empty(progress);
                Assert.True(App.RunUntil(() => finished, 5));
            }
            finally
            {
                client.removeCalibrationCallback(onLeft, onRight);
                subscriptions.ForEach(d => d.Dispose());
            }

            // Nine targets on the region (eight on its circle, one at its centre), then the end marker.
            Assert.Equal(9, targets.Distinct().Count());
            // Eight targets lie within 1e-4 of radius 0.25 from the centre; the ninth is the
            // centre itself.
            Assert.Equal(8, targets.Count(t => Math.Abs((t - new Vector2(0, -0.1f)).magnitude - 0.25f) < 1e-4));
            Assert.Equal(new Vector2(-888, -888), progress.Last().point);
            // Ten callbacks at progress 1: one for each of the nine targets and one carrying the
            // (-888, -888) end marker.
            Assert.Equal(10, progress.Count(p => p.progress.Equals(1f)));
            // Between targets the progress rises below 1 at the target being collected.
            for (int i = 1; i < progress.Count; i++)
            {
                // Below 1, progress keeps rising at the same point until that target's callback at
                // progress 1.
                if (progress[i].progress < 1f)
                {
                    Assert.True(progress[i].progress > 0 && progress[i].progress > (progress[i - 1].progress < 1f ? progress[i - 1].progress : 0));
                    Assert.Equal(progress[i - 1].point, progress[i].point);
                }
            }

            int slot = client.getCurrentCalibrationIndex();
            // The slot written must be one of 1 to 5.
            Assert.InRange(slot, 1, 5);
            client.getCalibrationQuality(slot, out var accuracy, out var variance, out var calibrationX, out var mappingX, out var calibrationY, out var mappingY);
            // The recorded calibration points are the announced targets, in the same order.
            Assert.Equal(targets, calibrationX.Zip(calibrationY, (x, y) => new Vector2(x, y)));
            Assert.All(accuracy, a => Assert.InRange(a, 0f, 0.02f));
            Assert.All(variance, v => Assert.InRange(v, 0f, 0.001f));
            for (int k = 0; k < 9; k++)
            {
                // Each mapped point lies within 0.02 of its target.
                Assert.True((new Vector2(mappingX[k], mappingY[k]) - targets[k]).magnitude < 0.02f);
            }
            client.getCalibrationQuality(0, out accuracy, out _, out _, out _, out _, out _);
            // Slot 0 reads as unrated: its first accuracy is -1.
            Assert.Equal(-1f, accuracy[0]);
        }
    }
}
