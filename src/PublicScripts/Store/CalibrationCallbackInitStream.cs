/*
 * Holds one pair of UniRx subjects, for left and right calibration callback-init events, each
 * created on the first call to its accessor and then shared. The both-sides property zips the
 * right stream with the left one, so it emits once per left/right pair, matched in order: two
 * lefts and one right give one emission. A new zip is built on every read of that property.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts.Store {
    /**
     * ================================================
     * 어떠한 이유에서든 callback listener가 초기화 되는 시점을 스트림으로 관리
     * 
     */
    public class CalibrationCallbackInitStream : Singleton<CalibrationCallbackInitStream> {
        private Subject<Unit> leftCalibrationCallbackInitStream;
        private Subject<Unit> rightCalibrationCallbackInitStream;

        /// <summary>
        /// Replaces both subjects, so existing subscriptions, including zips built earlier, stay on
        /// the old instances and see no later events.
        /// </summary>
        public void resetStream() {
            leftCalibrationCallbackInitStream = new Subject<Unit>();
            rightCalibrationCallbackInitStream = new Subject<Unit>();
        }

        public Subject<Unit> leftCalibrationCallbackInitStreamAsObservable()
            => leftCalibrationCallbackInitStream ?? (leftCalibrationCallbackInitStream = new Subject<Unit>());

        public Subject<Unit> rightCalibrationCallbackInitStreamAsObservable()
            => rightCalibrationCallbackInitStream ?? (rightCalibrationCallbackInitStream = new Subject<Unit>());

        /**
         * ================================================
         * 유저는 캘리브레이션을 항상 좌/우 둘 다 진행하기 때문에 zip을 사용해서 둘 다 들어오는 스트림을 받고 싶음
         */
        public IObservable<Unit> bothCalibrationCallbackInitStreamAsObservable
            => rightCalibrationCallbackInitStreamAsObservable().Zip(leftCalibrationCallbackInitStreamAsObservable(),
                (right, left) => Unit.Default
            );
    }
}
