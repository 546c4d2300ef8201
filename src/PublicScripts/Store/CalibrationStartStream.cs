/*
 * Hands out one lazily created Vector2 subject that every caller shares. A Subject buffers
 * nothing, so a subscriber attached after an OnNext misses that value.
 */
using System.Runtime.CompilerServices;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts.Store {
    /**
     * ================================================
     * CalibrationStartStream.cs
     * calibration의 시작을 알려주는 스트림.
     * 
     */
    public class CalibrationStartStream : Singleton<CalibrationStartStream> {
        private Subject<Vector2> calibrationStartStream;

        public Subject<Vector2> CalibrationStartStreamAsObservable()
            => calibrationStartStream ?? (calibrationStartStream = new Subject<Vector2>());
    }

}
