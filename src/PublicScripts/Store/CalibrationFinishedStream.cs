/*
 * Creates one Subject on first access and hands the same instance to every caller, for both
 * pushing and observing the finished signal.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts.Store {
    public class CalibrationFinishedStream : Singleton<CalibrationFinishedStream> {
        private Subject<Unit> calibrationFinishedStream;

        public Subject<Unit> CalibrationFinishedStreamAsObservable()
            => calibrationFinishedStream ?? (calibrationFinishedStream = new Subject<Unit>());
    }
}
