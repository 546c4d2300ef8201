/*
 * Routes per-eye calibration step reports into start, in-progress and finished streams held by
 * other singletons. Producers push (step, position) tuples into the right and left subjects. Start
 * wires filters that send each report down the pipeline matching the active eye reported by
 * EyeDataStore. A step of 0 starts calibration; later steps with x above -500 are forwarded as
 * in-progress positions; steps above 8 with x equal to -888 signal completion. In binocular mode
 * the two eyes' reports are paired in arrival order and their positions averaged.
 */
using System;
using UnityEngine;
using UniRx;
using System.Linq;

namespace PublicScripts.Store
{
    public class CalibrationStepStream : Singleton<CalibrationStepStream>
    {
        /// <summary>
        /// Each tuple carries a step index (Item1) and a screen-space position (Item2); both
        /// subjects are created on first access rather than here.
        /// </summary>
        private Subject<Tuple<int, Vector2>> rightCalibrationStepStream;
        private Subject<Tuple<int, Vector2>> leftCalibrationStepStream;

        /// <summary>
        /// Returns the Subject itself, so producers can call OnNext on it as well as subscribe. The
        /// ??= makes every caller share one instance no matter who calls first.
        /// </summary>
        public Subject<Tuple<int, Vector2>> rightCalibrationStepAsObservable()
        {
            return rightCalibrationStepStream ??= new Subject<Tuple<int, Vector2>>();
        }

        public Subject<Tuple<int, Vector2>> leftCalibrationStepAsObservable()
        {
            return leftCalibrationStepStream ??= new Subject<Tuple<int, Vector2>>();
        }

        /// <summary>
        /// Zip pairs the nth right report with the nth left report and emits only once both have
        /// arrived. Because this is an expression-bodied property, each read builds a new Zip, so
        /// every pipeline below keeps its own pairing buffers.
        /// </summary>
        public IObservable<Tuple<Tuple<int, Vector2>, Tuple<int, Vector2>>> bothEyeCalibrationStepAsObservable =>
            Observable.Zip(rightCalibrationStepAsObservable(), leftCalibrationStepAsObservable(),
                (right, left) => new Tuple<Tuple<int, Vector2>, Tuple<int, Vector2>>(right, left));

        /// <summary>
        /// The pipelines exist only after Start runs; a Subject does not replay, so values pushed
        /// into the subjects earlier are not routed.
        /// </summary>
        private void Start()
        {
            startStream();
            ingStream();
            finishedStream();
        }


        /// <summary>
        /// Handles step 0 for each eye mode. Each branch also checks the active eye, so a single
        /// report is forwarded by at most one of the three pipelines.
        /// </summary>
        private void startStream()
        {
            rightCalibrationStepAsObservable()
                .Where(t => t.Item1 == 0)
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyRightEyeActive())
                .Subscribe(t =>
                {
                    // A start type is written only when none is recorded, so a type set elsewhere
                    // before step 0 is kept. Otherwise CalibrationStartBuild is recorded before
                    // the start position is published.
                    if (Singleton<CalibrationStartTypeStore>.Instance.isNone())
                    {
                        Singleton<CalibrationStartTypeStore>.Instance
                            .setCalibrationStartType(CalibrationStartType.CalibrationStartBuild);
                    }

                    Singleton<CalibrationStartStream>.Instance.CalibrationStartStreamAsObservable().OnNext(t.Item2);
                }).AddTo(gameObject);
            
            leftCalibrationStepAsObservable()
                .Where(t => t.Item1 == 0)
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyLeftEyeActive())
                .Subscribe(t =>
                {
                    if (Singleton<CalibrationStartTypeStore>.Instance.isNone())
                    {
                        Singleton<CalibrationStartTypeStore>.Instance
                            .setCalibrationStartType(CalibrationStartType.CalibrationStartBuild);
                    }

                    Singleton<CalibrationStartStream>.Instance.CalibrationStartStreamAsObservable().OnNext(t.Item2);
                }).AddTo(gameObject);
            
            bothEyeCalibrationStepAsObservable
                .Where(t => t.Item1.Item1 == 0)
                .Where(t => t.Item2.Item1 == 0)
                .Where(_ => Singleton<EyeDataStore>.Instance.isBothEyeActive())
                .Subscribe(t =>
                {
                    if (Singleton<CalibrationStartTypeStore>.Instance.isNone())
                    {
                        Singleton<CalibrationStartTypeStore>.Instance
                            .setCalibrationStartType(CalibrationStartType.CalibrationStartBuild);
                    }
                    // Averages the paired positions; for example, right (100, 200) and left (300,
                    // 400) give (200, 300).
                    var midpoint =(t.Item1.Item2 + t.Item2.Item2) / 2f;

                    Singleton<CalibrationStartStream>.Instance.CalibrationStartStreamAsObservable().OnNext(midpoint);
                }).AddTo(gameObject);
        }

        /// <summary>
        /// Forwards every nonzero step whose x is above -500. For example, a report (9, (-888, 0))
        /// fails x &gt; -500, so a completion report never reaches CalibrationingStream.
        /// </summary>
        private void ingStream()
        {
            rightCalibrationStepAsObservable()
                .Where(t => t.Item1 != 0)
                .Where(t => t.Item2.x > -500)
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyRightEyeActive())
                .Subscribe(t =>
                {
                    Singleton<CalibrationingStream>.Instance.CalibrationingStreamAsObservable().OnNext(t.Item2);
                }).AddTo(gameObject);

            leftCalibrationStepAsObservable()
                .Where(t => t.Item1 != 0)
                .Where(t => t.Item2.x > -500)
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyLeftEyeActive())
                .Subscribe(t =>
                {
                    Singleton<CalibrationingStream>.Instance.CalibrationingStreamAsObservable().OnNext(t.Item2);
                }).AddTo(gameObject);

            // Both entries of the zipped pair must pass the step and x checks; if either eye
            // fails, the whole pair is dropped.
            bothEyeCalibrationStepAsObservable
                .Where(t => t.Item1.Item1 != 0)
                .Where(t => t.Item2.Item1 != 0)
                .Where(t => t.Item1.Item2.x > -500)
                .Where(t => t.Item2.Item2.x > -500)
                .Where(_ => Singleton<EyeDataStore>.Instance.isBothEyeActive())
                .Subscribe(t =>
                {
                    var midpoint =(t.Item1.Item2 + t.Item2.Item2) / 2f;
                    Singleton<CalibrationingStream>.Instance.CalibrationingStreamAsObservable().OnNext(midpoint);
                }).AddTo(gameObject);
        }

        /// <summary>
        /// Single-eye completion needs step &gt; 8, x exactly -888, the matching active eye, and a
        /// start type of either admin button or use-calibration. These are split into one
        /// subscription per start type.
        /// </summary>
        private void finishedStream()
        {
            rightCalibrationStepAsObservable()
                .Where(t => t.Item1 > 8)
                .Where(t => t.Item2.x.Equals(-888f))
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyRightEyeActive())
                .Where(_ => Singleton<CalibrationStartTypeStore>.Instance.isAdminBtn())
                .Subscribe(_ =>
                {
                    Singleton<CalibrationFinishedStream>.Instance.CalibrationFinishedStreamAsObservable()
                        .OnNext(Unit.Default);
                }).AddTo(gameObject);
            
            rightCalibrationStepAsObservable()
                .Where(t => t.Item1 > 8)
                .Where(t => t.Item2.x.Equals(-888f))
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyRightEyeActive())
                .Where(_ => Singleton<CalibrationStartTypeStore>.Instance.isUseCalibration())
                .Subscribe(_ =>
                {
                    Singleton<CalibrationFinishedStream>.Instance.CalibrationFinishedStreamAsObservable()
                        .OnNext(Unit.Default);
                }).AddTo(gameObject);
            
            leftCalibrationStepAsObservable()
                .Where(t => t.Item1 > 8)
                .Where(t => t.Item2.x.Equals(-888f))
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyLeftEyeActive())
                .Where(_ => Singleton<CalibrationStartTypeStore>.Instance.isAdminBtn())
                .Subscribe(_ =>
                {
                    Singleton<CalibrationFinishedStream>.Instance.CalibrationFinishedStreamAsObservable()
                        .OnNext(Unit.Default);
                }).AddTo(gameObject);

            leftCalibrationStepAsObservable()
                .Where(t => t.Item1 > 8)
                .Where(t => t.Item2.x.Equals(-888f))
                .Where(_ => Singleton<EyeDataStore>.Instance.isOnlyLeftEyeActive())
                .Where(_ => Singleton<CalibrationStartTypeStore>.Instance.isUseCalibration())
                .Subscribe(_ =>
                {
                    Singleton<CalibrationFinishedStream>.Instance.CalibrationFinishedStreamAsObservable()
                        .OnNext(Unit.Default);
                }).AddTo(gameObject);

            // Unlike the single-eye branches, the binocular completion applies no start-type
            // check; it only requires both paired reports to meet the step and -888 conditions.
            bothEyeCalibrationStepAsObservable
                .Where(t => t.Item1.Item1 > 8)
                .Where(t => t.Item2.Item1 > 8)
                .Where(t => t.Item1.Item2.x.Equals(-888f))
                .Where(t => t.Item2.Item2.x.Equals(-888f))
                .Where(_ => Singleton<EyeDataStore>.Instance.isBothEyeActive())
                .Subscribe(t =>
                {
                    Debug.Log("cali finished stream");
                    Singleton<CalibrationFinishedStream>.Instance.CalibrationFinishedStreamAsObservable()
                        .OnNext(Unit.Default);
                }).AddTo(gameObject);
        }

        public void callStore()
        {
        }
    }
}
