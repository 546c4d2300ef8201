/*
 * Records how calibration was started, as a CalibrationStartType held in a ReactiveProperty, and
 * answers by comparing the current value with a single enum member in each is-check. The value is
 * None until a setter changes it.
 */
using System;
using System.Runtime.CompilerServices;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts.Store {
    public class CalibrationStartTypeStore : Singleton<CalibrationStartTypeStore> {
        private ReactiveProperty<CalibrationStartType> type;

        /// <summary>
        /// The property exists only once Unity has run Start, so the getters and setters need to be
        /// called after that.
        /// </summary>
        private void Start() {
            type = new ReactiveProperty<CalibrationStartType>(CalibrationStartType.None);
        }

        public void init() {
        }

        public CalibrationStartType getCalibrationStartType() => type.Value;

        public void setCalibrationStartType(CalibrationStartType t) => type.Value = t;

        public bool isNone() => getCalibrationStartType().Equals(CalibrationStartType.None);

        public bool isAdminBtn() => getCalibrationStartType().Equals(CalibrationStartType.AdminBtn);

        public bool isUseCalibration() => getCalibrationStartType().Equals(CalibrationStartType.UseCalibration);

        public bool isCalibrationStartBuild() =>
            getCalibrationStartType().Equals(CalibrationStartType.CalibrationStartBuild);
    }
}
