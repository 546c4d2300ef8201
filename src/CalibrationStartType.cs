/// <summary>
/// Ways a calibration can start; None is 0, the default value.
/// </summary>
public enum CalibrationStartType {
    None,
    CalibrationStartBuild,
    AdminBtn,
    UseCalibration
};
