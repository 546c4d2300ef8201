/*
 * Measures the frame rate of the left and right cameras in one-second windows and publishes each
 * window's frame count as text. It turns the resulting NormalFPS or LowFPS verdicts into streaming
 * on/off calls on GazePluginClientStore. Each check call counts one frame; it returns a verdict
 * when a window closes and BeingChecked otherwise. The protected methods are the entry points: the
 * per-camera checks, the per-camera streaming updates, and setOnStreamingTwoEyes, which pairs
 * queued left and right verdicts. The three streaming methods share one normalFpsCount, so their
 * streaks of normal verdicts add together.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using PublicScripts;
using PublicScripts.Utils;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;

namespace ExperimentSceneScripts.ViewModel
{
    /// <summary>
    /// 統合シーンで使う想定
    /// 各シーンでViewStatusに変更がかかったときにisScenarioReadyの値を初期化する必要アリ
    /// </summary>
    public class ReconnectChecker : MonoBehaviourWrapper
    {
        protected VCGazeClient gazeClient;
        protected EntrypointViewModel entrypointViewModel;
        protected ResearcherControlVM researcherControlVm;
        /// <summary>
        /// Each timer starts on the first check call for its camera and restarts when a window
        /// closes.
        /// </summary>
        protected Stopwatch leftTimer = new Stopwatch();
        protected Stopwatch rightTimer = new Stopwatch();
        /// <summary>
        /// Frames counted in the current window, including the call that closes it.
        /// </summary>
        protected int leftCount = 0;
        protected int rightCount = 0;
        /// <summary>
        /// The last stored verdict. It changes only while the view status is ScenarioReady or
        /// LowFPS.
        /// </summary>
        protected FpsStatus leftCameraStatus = FpsStatus.BeingChecked;
        protected FpsStatus rightCameraStatus = FpsStatus.BeingChecked;
        /// <summary>
        /// The latest window count as text, or "reset" after setOnStreamingTwoEyes drops a
        /// one-sided queue.
        /// </summary>
        public ReactiveProperty<string> leftFpsText = new StringReactiveProperty();
        public ReactiveProperty<string> rightFpsText = new StringReactiveProperty();
        protected bool isLeftActive = false;
        protected bool isRightActive = false;
        /// <summary>
        /// Queues that setOnStreamingTwoEyes consumes from the front, one left and one right entry
        /// at a time.
        /// </summary>
        protected List<FpsStatus> leftFpsStatus = new List<FpsStatus>();
        protected List<FpsStatus> rightFpsStatus = new List<FpsStatus>();
        protected bool rightCameraStatusChangeFlag = false;
        protected bool leftCameraStatusChangeFlag = false;
        /// <summary>
        /// True after a run of five normal pairs; false after a low pair or a queue reset.
        /// </summary>
        protected bool normalFpsFlag = true;
        /// <summary>
        /// One streak counter shared by the left, right and paired streaming methods.
        /// </summary>
        private int normalFpsCount = 0;

        protected FpsStatus checkLeftCameraFpsStatus()
        {
            var status = isLowFPSLeft();
            // Mid-window calls return BeingChecked and leave the stored status alone.
            if (status.Equals(FpsStatus.BeingChecked))
            {
                return status;
            }

            // The verdict is always returned, but it is stored only in these two view statuses.
            if (ViewStatusStore.Instance.isScenarioReady() || ViewStatusStore.Instance.isLowFPS())
            {
                setLeftCameraFpsStatus(status);
            }
            return status;
        }

        protected FpsStatus checkRightCameraFpsStatus()
        {
            var status = isLowFPSRight();
            if (status.Equals(FpsStatus.BeingChecked))
            {
                return status;
            }

            if (ViewStatusStore.Instance.isScenarioReady() || ViewStatusStore.Instance.isLowFPS())
            {
                setRightCameraFpsStatus(status);
            }
            return status;
        }

        private FpsStatus isLowFPSLeft()
        {
            // The first call starts the timer with the count already at 1. The first call at 1000
            // ms or later closes the window. The raw count is not scaled by the elapsed time, so a
            // window that closes at 1400 ms is judged by the same threshold.
            leftCount += 1;
            if (leftTimer.IsRunning)
            {
                if (leftTimer.ElapsedMilliseconds >= 1000)
                {
                    // The text update goes to the main thread through MainThreadDispatcher. It is
                    // sent before the counter resets, so it shows the count of the window just
                    // closed.
                    MainThreadDispatcher.SendStartCoroutine(setFpsText(false, leftCount.ToString()));
                    var status = getFpsStatus(leftCount);
                    leftTimer.Restart();
                    leftCount = 0;
                    return status;
                }
                return FpsStatus.BeingChecked;
            }
            leftTimer.Start();
            return FpsStatus.BeingChecked;
        }

        private FpsStatus isLowFPSRight()
        {
            rightCount += 1;
            if (rightTimer.IsRunning)
            {
                if (rightTimer.ElapsedMilliseconds >= 1000)
                {
                    MainThreadDispatcher.SendStartCoroutine(setFpsText(true, rightCount.ToString()));
                    var status = getFpsStatus(rightCount);
                    rightTimer.Restart();
                    rightCount = 0;
                    return status;
                }
                return FpsStatus.BeingChecked;
            }
            rightTimer.Start();
            return FpsStatus.BeingChecked;
        }

        /// <summary>
        /// Sets both the reactive text and the researcher view's text, then yields once.
        /// </summary>
        private IEnumerator setFpsText(bool isRight, string fps)
        {
            if (isRight)
            {
                rightFpsText.Value = fps;
                researcherControlVm.setRightFpsText(fps);
            }
            else
            {
                leftFpsText.Value = fps;
                researcherControlVm.setLeftFpsText(fps);
            }
            yield return null;
        }

        protected void setLeftCameraFpsStatus(FpsStatus s)
        {
            leftCameraStatus = s;
        }

        protected void setRightCameraFpsStatus(FpsStatus s)
        {
            rightCameraStatus = s;
        }

        private FpsStatus getFpsStatus(int count)
        {
            // A window of N calls is NormalFPS exactly when N >= Params.RECONNECT_COUNT; one call
            // fewer gives LowFPS.
            if (count >= Params.RECONNECT_COUNT)
            {
                return FpsStatus.NormalFPS;
            }
            return FpsStatus.LowFPS;
        }

        private void setUnusedTextDisable()
        {
            // The other camera's text is disabled only when exactly one camera is active: left
            // alone disables the right text, and right alone disables the left. With neither
            // active, nothing happens.
            if(isLeftActive && isRightActive)
            {
                return;
            }
            else if (isLeftActive)
            {
                MainThreadDispatcher.SendStartCoroutine(setFpsTextDisable(true));
            }
            else if (isRightActive)
            {
                MainThreadDispatcher.SendStartCoroutine(setFpsTextDisable(false));
            }
        }

        private IEnumerator setFpsTextDisable(bool isRight)
        {
            if (isRight)
            {
                researcherControlVm.setRightFpsTextDisable();
            }
            else
            {
                researcherControlVm.setLeftFpsTextDisable();
            }
            yield return null;
        }

        protected void setOnLeftStreaming(FpsStatus fpsStatus)
        {
            // onLeftStreaming(true) fires only on the fifth consecutive normal verdict. Later ones
            // do not fire it again, since the counter keeps rising past 5. BeingChecked changes
            // nothing.
            if (fpsStatus.Equals(FpsStatus.NormalFPS)) {
                normalFpsCount += 1;
                if(normalFpsCount == 5)
                {
                    GazePluginClientStore.Instance.onLeftStreaming(true);
                }
                setUnusedTextDisable();
                return;
            }
            else if (fpsStatus.Equals(FpsStatus.LowFPS))
            {
                // A single low verdict resets the streak and reports streaming off immediately.
                normalFpsCount = 0;
                GazePluginClientStore.Instance.onLeftStreaming(false);
                setUnusedTextDisable();
                return;
            }
        }

        protected void setOnRightStreaming(FpsStatus fpsStatus)
        {
            // Same rules as the left camera, on the same shared counter.
            if (fpsStatus.Equals(FpsStatus.NormalFPS))
            {
                normalFpsCount += 1;
                if (normalFpsCount == 5)
                {
                    GazePluginClientStore.Instance.onRightStreaming(true);
                }
                setUnusedTextDisable();
                return;
            }
            else if (fpsStatus.Equals(FpsStatus.LowFPS))
            {
                normalFpsCount = 0;
                GazePluginClientStore.Instance.onRightStreaming(false);
                setUnusedTextDisable();
                return;
            }
        }

        protected void setOnStreamingTwoEyes()
        {
            // 左がカウントされていないとき、右のリストに値が残り続けるので
            if (leftFpsStatus.Count == 0)
            {
                // With no left entries and more than three right entries, the right queue is
                // dropped and the left text shows "reset". With three or fewer, it waits.
                if(rightFpsStatus.Count > 3)
                {
                    MainThreadDispatcher.SendStartCoroutine(setFpsText(false, "reset"));
                    rightFpsStatus.RemoveRange(0, rightFpsStatus.Count);
                    normalFpsFlag = false;
                    normalFpsCount = 0;
                }
                return;
            }
            if (rightFpsStatus.Count == 0)
            {
                // Mirror case: the left queue is dropped and the right text shows "reset".
                if (leftFpsStatus.Count > 3)
                {
                    MainThreadDispatcher.SendStartCoroutine(setFpsText(true, "reset"));
                    leftFpsStatus.RemoveRange(0, leftFpsStatus.Count);
                    normalFpsFlag = false;
                    normalFpsCount = 0;
                }
                return;
            }

            // Only the oldest entry of each queue is compared, so left and right verdicts pair in
            // arrival order.
            var leftFPS = leftFpsStatus[0];
            var rightFPS = rightFpsStatus[0];


            if (leftFPS.Equals(FpsStatus.NormalFPS) && rightFPS.Equals(FpsStatus.NormalFPS))
            {
                // Example: five normal pairs in a row call onStreaming(true, true) on the fifth.
                // The counter then returns to 0, so the call repeats after each further five.
                normalFpsCount += 1;
                if (normalFpsCount == 5)
                {
                    GazePluginClientStore.Instance.onStreaming(true, true);
                    normalFpsCount = 0;
                    normalFpsFlag = true;
                }
                leftFpsStatus.RemoveAt(0);
                rightFpsStatus.RemoveAt(0);
                return;
            }
            else if (leftFPS.Equals(FpsStatus.LowFPS) || rightFPS.Equals(FpsStatus.LowFPS))
            {
                // Example: a pair of left LowFPS and right NormalFPS resets the streak and calls
                // onStreaming(false, true).
                normalFpsCount = 0;
                normalFpsFlag = false;
                // Each flag passed here is true for a camera that is not running low.
                GazePluginClientStore.Instance.onStreaming(!leftFPS.Equals(FpsStatus.LowFPS), !rightFPS.Equals(FpsStatus.LowFPS));
                leftFpsStatus.RemoveAt(0);
                rightFpsStatus.RemoveAt(0);
                return;
            }
        }
    }
}
