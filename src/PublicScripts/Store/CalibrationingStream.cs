/*
 * Creates one Vector2 subject on first access and returns that same shared instance on every later
 * call.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts.Store {
    public class CalibrationingStream : Singleton<CalibrationingStream> {
        private Subject<Vector2> calibrationingStream;

        public Subject<Vector2> CalibrationingStreamAsObservable()
            => calibrationingStream ?? (calibrationingStream = new Subject<Vector2>());
    }
}
