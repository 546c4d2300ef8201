/*
 * Keeps separate float subjects for left and right calibration progress. Each is created on the
 * first call to its accessor and then reused, so producers and subscribers of one side meet on the
 * same instance.
 */
using System.Runtime.CompilerServices;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts.Store {
    public class CalibrationProgressStream : Singleton<CalibrationProgressStream> {
        private Subject<float> leftCalibrationProgressStream;
        private Subject<float> rightCalibrationProgressStream;

        public Subject<float> leftCalibrationProgressAsObservable()
            => leftCalibrationProgressStream ?? (leftCalibrationProgressStream = new Subject<float>());

        public Subject<float> rightCalibrationProgressAsObservable()
            => rightCalibrationProgressStream ?? (rightCalibrationProgressStream = new Subject<float>());
    }
}
