/// <summary>
/// Global view states for authentication, enrollment, scenario loading, calibration, evaluation,
/// playback, pause errors and quit. Members take implicit values from 0 in order, so inserting one
/// shifts every later value.
/// </summary>
public enum ViewStatus
{
    Authentication,
    AuthenticationError,
    Enroll,
    EnrollExpired,
    EnrollError,
    NoScenarioAssigned,
    ScenarioLoading,
    ScenarioReady,
    ScenarioLoadError,
    LowFPS,
    TimingInProgress,
    CalibrationCanvasViewOnReady,
    CalibrationCanvasViewOn,
    Calibrationing,
    CalibrationStartFail,
    CalibrationFinished,
    EvaluationReady,
    Evaluation,
    Play,
    Pause,
    Pause_cameraStreamError,
    Pause_eyeTrackingError,
    Pause_vrHmdError,
    EndExperiment,
    ResultTransfer,
    AdminCalibrationFinished,
    DummyStatus,
    ApplicationQuit,
    Calibration
}
