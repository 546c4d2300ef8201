// Stand-in for the eye-tracker hardware behind VCGazeClient and VCCalibrationClient: a simulated pair
// of eye cameras (the eyes named by the EXP_EYES setting: left, right, both or none) watched by a
// simulated participant. A background thread keeps the 10 ms clock; each due tick is worked out and
// its callbacks are called on the main thread through UnityEngine.Engine.Post.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using static PluginParams;

internal sealed class EyeTrackerDevice
{
    public static readonly EyeTrackerDevice Instance = new EyeTrackerDevice();

    private const int TickMs = 10;          // 100 Hz per eye
    private const int ReportMs = 1000;      // stream-check period
    private const int DetectMs = 200;       // from startCalibration to the first target
    private const int ProgressMs = 100;     // progress callbacks while collecting
    private const int CollectMs = 300;      // collection time at one target
    private const int Targets = 9;
    private const int SlotCount = 5;        // slots 1..5; 0 = none yet
    private const double CirclePeriodMs = 16000;
    private const float End = -888f;

    public readonly List<(rawGazeCallback, rawGazeCallback)> rawGaze = new List<(rawGazeCallback, rawGazeCallback)>();
    public readonly List<(gazeCallback, gazeCallback)> gaze = new List<(gazeCallback, gazeCallback)>();
    public readonly List<streamCheckCallback> streamCheck = new List<streamCheckCallback>();
    public readonly List<(calibrationCallback, calibrationCallback)> calibration = new List<(calibrationCallback, calibrationCallback)>();

    private enum Phase { Idle, Detecting, Waiting, Collecting }

    private readonly object gate = new object();
    private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    private readonly double clockStart = Math.Floor((DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds);
    private readonly System.Random random = new System.Random(7);
    private int postedFrame = -1;   // frame count when the pending Step was posted; -1: none pending
    private double lastTick;

    private readonly bool[] eyes = new bool[2];   // [0] left, [1] right
    private bool tracking, streamChecking, reportWanted, eyelidStreaming;
    private double nextReport;

    private float centerX, centerY, radius = 0.25f;
    private Phase phase = Phase.Idle;
    private double phaseStart;
    private int run, target, progressSent;   // run: bumped by each start and stop
    private readonly float[,] targets = new float[Targets, 2];
    private readonly List<(int target, float x, float y)>[] collected = { new List<(int, float, float)>(), new List<(int, float, float)>() };
    // Per eye: unmapped -> mapped gaze, x = ax*u + bx, y = ay*v + by (identity until a run finishes).
    private readonly float[][] mapping = { new float[] { 1, 0, 1, 0 }, new float[] { 1, 0, 1, 0 } };
    private readonly float[][][] slots = new float[SlotCount + 1][][];
    private int finishedRuns;

    public int CurrentSlot { get { lock (gate) return finishedRuns == 0 ? 0 : (finishedRuns - 1) % SlotCount + 1; } }

    private EyeTrackerDevice()
    {
        lastTick = clockStart;
        ReadEyes();
        var thread = new Thread(Run) { IsBackground = true, Name = "EyeTrackerDevice" };
        thread.Start();
    }

    public void Add<T>(List<T> list, T item)
    {
        lock (gate) list.Add(item);
    }

    // Takes away the last equal entry (delegates are equal by target and method); no entry, no change.
    public void Remove<T>(List<T> list, T item)
    {
        lock (gate)
        {
            int i = list.LastIndexOf(item);
            if (i >= 0) list.RemoveAt(i);
        }
    }

    public void SetTracking(bool on)
    {
        lock (gate) tracking = on;
    }

    public void SetEyelidStream(bool on)
    {
        lock (gate) eyelidStreaming = on;
    }

    public void SetStreamCheck(bool on)
    {
        lock (gate)
        {
            streamChecking = on;
            reportWanted |= on;
        }
    }

    public void RequestStreamReport()
    {
        lock (gate) reportWanted = true;
    }

    public void SetRegion(float x, float y, float r)
    {
        lock (gate)
        {
            centerX = x;
            centerY = y;
            radius = r;
        }
    }

    public bool StartCalibration()
    {
        lock (gate)
        {
            if (!eyes[0] && !eyes[1]) return false;
            // The 9 points in the order of the app's evaluation circles (EvaluationViewModel): rows from
            // the bottom, left to right; the outer eight on the region's circle, the fifth at its centre.
            float d = radius / MathF.Sqrt(2f);
            float[] dx = { -d, 0, d, -radius, 0, radius, -d, 0, d };
            float[] dy = { -d, -radius, -d, 0, 0, 0, d, radius, d };
            for (int i = 0; i < Targets; i++)
            {
                targets[i, 0] = centerX + dx[i];
                targets[i, 1] = centerY + dy[i];
            }
            collected[0].Clear();
            collected[1].Clear();
            target = 0;
            run++;
            phase = Phase.Detecting;
            phaseStart = lastTick;
            return true;
        }
    }

    public void StopCalibration()
    {
        lock (gate)
        {
            run++;
            phase = Phase.Idle;
        }
    }

    // Only while a target is shown and waiting; otherwise (idle, detecting, collecting) nothing.
    public void CollectNextPoint()
    {
        lock (gate)
        {
            if (phase != Phase.Waiting) return;
            phase = Phase.Collecting;
            phaseStart = lastTick;
            progressSent = 0;
        }
    }

    public float[][] Quality(int slot)
    {
        var result = new float[6][];
        lock (gate)
        {
            for (int i = 0; i < 6; i++)
            {
                result[i] = slot > 0 && slot <= SlotCount && slots[slot] != null ? (float[])slots[slot][i].Clone() : Filled(-1f);
            }
        }
        return result;
    }

    // The clock: asks the frame loop for a Step every 10 ms, one at a time. A posted Step runs at the
    // next frame, so one still pending two frames later was dropped (Engine.Reset) and is posted again.
    private void Run()
    {
        while (true)
        {
            Thread.Sleep(TickMs);
            int frame = Time.frameCount;
            int posted = Volatile.Read(ref postedFrame);
            if (posted >= 0 && frame - posted < 2) continue;
            Volatile.Write(ref postedFrame, frame);
            Engine.Post(Step);
        }
    }

    // Main thread: works out every tick due since the last one (a stall over a second is skipped).
    private void Step()
    {
        Volatile.Write(ref postedFrame, -1);
        double now = clockStart + clock.ElapsedMilliseconds;
        lock (gate)
        {
            ReadEyes();
            if (now - lastTick > ReportMs) lastTick = now - TickMs;
        }
        while (true)
        {
            List<Action> calls;
            lock (gate)
            {
                if (lastTick + TickMs > now) return;
                lastTick += TickMs;
                calls = Tick(lastTick);
            }
            foreach (Action call in calls) call();
        }
    }

    private void ReadEyes()
    {
        string setting = (Engine.Setting("EXP_EYES", "both") ?? "").Trim().ToLowerInvariant();
        eyes[0] = setting != "right" && setting != "none";
        eyes[1] = setting != "left" && setting != "none";
    }

    // Under the lock: the device's work for one tick; returns the callbacks to make, in order.
    private List<Action> Tick(double t)
    {
        var calls = new List<Action>();
        if (reportWanted || (streamChecking && t >= nextReport))
        {
            reportWanted = false;
            nextReport = t + ReportMs;
            bool left = eyes[0], right = eyes[1];
            calls.Add(() => Each(streamCheck, cb => cb(left, right)));
        }

        if (tracking || phase == Phase.Collecting)
        {
            (float x, float y) look = Look(t);
            // Per eye: gaze x, y, pupil size, angle, pupil x, y (camera pixels), eyelid, unmapped x, y.
            var samples = new float[2][];
            for (int e = 0; e < 2; e++)
            {
                if (!eyes[e]) continue;
                // The camera's unmapped gaze: scaled, shifted per eye, with fixation noise.
                float u = look.x * 0.9f + (e == 0 ? -0.03f : 0.03f) + Noise();
                float v = look.y * 0.9f + 0.02f + Noise();
                if (phase == Phase.Collecting) collected[e].Add((target, u, v));
                float[] m = mapping[e];
                samples[e] = new[]
                {
                    m[0] * u + m[1], m[2] * v + m[3],
                    30f + 2f * (float)Math.Sin(t * 2 * Math.PI / 4000),
                    (float)(Math.Atan2(look.y, look.x) * 180 / Math.PI),
                    320f + u * 400f, 240f - v * 400f,
                    eyelidStreaming ? 10f + 0.5f * (float)Math.Sin(t * 2 * Math.PI / 3000) : 0f,
                    u, v
                };
            }
            if (tracking)
            {
                float[] l = samples[0], r = samples[1];
                calls.Add(() => Each(rawGaze, pair =>
                {
                    if (l != null) pair.Item1?.Invoke(true, l[0], l[1], l[2], l[3], l[4], l[5], t, l[6], l[7], l[8]);
                    if (r != null) pair.Item2?.Invoke(true, r[0], r[1], r[2], r[3], r[4], r[5], t, r[6], r[7], r[8]);
                }));
                calls.Add(() => Each(gaze, pair =>
                {
                    if (l != null) pair.Item1?.Invoke(t, l[0], l[1]);
                    if (r != null) pair.Item2?.Invoke(t, r[0], r[1]);
                }));
            }
        }

        double elapsed = t - phaseStart;
        if (phase == Phase.Detecting && elapsed >= DetectMs)
        {
            phase = Phase.Waiting;
            calls.Add(Calibration(false, 1f, targets[0, 0], targets[0, 1]));
        }
        else if (phase == Phase.Collecting && elapsed >= CollectMs)
        {
            target++;
            if (target < Targets)
            {
                phase = Phase.Waiting;
                calls.Add(Calibration(false, 1f, targets[target, 0], targets[target, 1]));
            }
            else
            {
                Finish();
                calls.Add(Calibration(true, 1f, End, End));
            }
        }
        else if (phase == Phase.Collecting && elapsed >= (progressSent + 1) * ProgressMs)
        {
            progressSent++;
            calls.Add(Calibration(false, progressSent * ProgressMs / (float)CollectMs, targets[target, 0], targets[target, 1]));
        }
        return calls;
    }

    // Where the simulated participant looks: at the shown target during a run, else a slow circle
    // around the calibration region.
    private (float x, float y) Look(double t)
    {
        if (phase == Phase.Detecting) return (centerX, centerY);
        if (phase != Phase.Idle) return (targets[target, 0], targets[target, 1]);
        double a = 2 * Math.PI * (t % CirclePeriodMs) / CirclePeriodMs;
        return (centerX + radius * (float)Math.Cos(a), centerY + radius * (float)Math.Sin(a));
    }

    private float Noise()
    {
        // Gaussian, standard deviation 0.004 view units (Box-Muller).
        double u1 = 1.0 - random.NextDouble(), u2 = random.NextDouble();
        return (float)(0.004 * Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2));
    }

    private Action Calibration(bool finished, float progress, float x, float y)
    {
        bool left = eyes[0], right = eyes[1];
        int thisRun = run;
        return () =>
        {
            // A run stopped or restarted by an earlier callback of the same tick sends no more.
            lock (gate) if (run != thisRun) return;
            Each(calibration, pair =>
            {
                if (left) pair.Item1?.Invoke(finished, progress, x, y);
                if (right) pair.Item2?.Invoke(finished, progress, x, y);
            });
        };
    }

    // Under the lock, after the ninth target: fits each eye's mapping to the targets by least squares,
    // rates the run with it and stores it in the next slot; the new mapping then applies to gaze.
    private void Finish()
    {
        phase = Phase.Idle;
        for (int e = 0; e < 2; e++)
        {
            if (collected[e].Count == 0) continue;
            var xs = new List<(double, double)>();
            var ys = new List<(double, double)>();
            foreach (var s in collected[e])
            {
                xs.Add((s.x, targets[s.target, 0]));
                ys.Add((s.y, targets[s.target, 1]));
            }
            (mapping[e][0], mapping[e][1]) = Fit(xs);
            (mapping[e][2], mapping[e][3]) = Fit(ys);
        }

        float[][] q = { Filled(-1f), Filled(-1f), Filled(-1f), Filled(-1f), Filled(-1f), Filled(-1f) };
        for (int k = 0; k < Targets; k++)
        {
            double n = 0, sumD = 0, sumD2 = 0, sumX = 0, sumY = 0;
            for (int e = 0; e < 2; e++)
            {
                float[] m = mapping[e];
                foreach (var s in collected[e])
                {
                    if (s.target != k) continue;
                    double x = m[0] * s.x + m[1], y = m[2] * s.y + m[3];
                    double d = Math.Sqrt((x - targets[k, 0]) * (x - targets[k, 0]) + (y - targets[k, 1]) * (y - targets[k, 1]));
                    n++;
                    sumD += d;
                    sumD2 += d * d;
                    sumX += x;
                    sumY += y;
                }
            }
            q[2][k] = targets[k, 0];
            q[4][k] = targets[k, 1];
            if (n == 0) continue;
            q[0][k] = (float)(sumD / n);
            q[1][k] = (float)Math.Max(0, sumD2 / n - (sumD / n) * (sumD / n));
            q[3][k] = (float)(sumX / n);
            q[5][k] = (float)(sumY / n);
        }
        finishedRuns++;
        slots[(finishedRuns - 1) % SlotCount + 1] = q;
        collected[0].Clear();
        collected[1].Clear();
    }

    private static bool OfDestroyed(object item)
    {
        if (item is System.Runtime.CompilerServices.ITuple pair)
        {
            for (int i = 0; i < pair.Length; i++)
            {
                if (OfDestroyed(pair[i])) return true;
            }
            return false;
        }
        return item is Delegate d && d.Target is UnityEngine.Object o && o == null;
    }

    private static (float, float) Fit(List<(double u, double t)> points)
    {
        double n = points.Count, su = 0, st = 0, suu = 0, sut = 0;
        foreach (var p in points)
        {
            su += p.u;
            st += p.t;
            suu += p.u * p.u;
            sut += p.u * p.t;
        }
        double varU = suu - su * su / n;
        double a = varU > 1e-12 ? (sut - su * st / n) / varU : 1;
        return ((float)a, (float)((st - a * su) / n));
    }

    private static float[] Filled(float value)
    {
        var array = new float[Targets];
        Array.Fill(array, value);
        return array;
    }

    // Calls each callback of a snapshot of the list, so callbacks may add or remove callbacks; one
    // that throws is logged and the others still run. A callback of a destroyed object is taken
    // away instead: its scene is gone, and after Engine.Reset (a new start of the app) the last
    // start's objects must not be called.
    private void Each<T>(List<T> list, Action<T> call)
    {
        T[] snapshot;
        lock (gate) snapshot = list.ToArray();
        foreach (T item in snapshot)
        {
            if (OfDestroyed(item))
            {
                Remove(list, item);
                continue;
            }
            try
            {
                call(item);
            }
            catch (Exception e)
            {
                Debug.LogError("[EyeTracker] callback failed: " + e);
            }
        }
    }
}
