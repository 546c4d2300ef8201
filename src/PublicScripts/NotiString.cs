/*
 * Message keys that view models pass to notify or mainThreadNotify and that views compare in
 * viewUpdate. Each key is matched by its string value, so values must stay distinct; two keys with
 * one value could not be told apart. Most values repeat the constant's name, but some do not, so
 * senders and views should use the constants rather than write the strings.
 */
using UnityEngine;

namespace PublicScripts
{
public class NotiString
{

    #region CANVAS_TEXT

    /// <summary>
    /// Canvas-level keys for the entry point, data play, data send and calibration canvases.
    /// </summary>
    public const string SET_CANVAS_ENTRYPOINT = "SET_CANVAS_ENTRYPOINT";

    //Player
    public const string SET_CANVAS_DATA_PLAY = "SET_CANVAS_DATA_PLAY";
    public const string SET_CANVAS_DATA_SEND = "SET_CANVAS_DATA_SEND";


    //Calibration Canvas
    public const string SET_CANVAS_CALIBRATION = "SET_CANVAS_CALIBRATION";

    #region AT_ENTRYPOINT_CANVAS

    /// <summary>
    /// Visibility keys for entry point canvas elements. The FPS keys below show the shared pattern
    /// in the shown senders: a SET_ACTIVE_ key carries a bool and a SET_MSG_ key carries the text.
    /// </summary>
    public const string SET_ACTIVE_INFO_TEXT_ENTRYPOINT = "SET_ACTIVE_INFO_TEXT_ENTRYPOINT";

    public const string SET_ACTIVE_KEY_TEXT_ENTRYPOINT = "SET_ACTIVE_KEY_TEXT_ENTRYPOINT";

    public const string SET_ACTIVE_TIME_TEXT_ENTRYPOINT = "SET_ACTIVE_TIME_TEXT_ENTRYPOINT";

    public const string SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT = "SET_ACTIVE_READY_NUMBER_TEXT_ENTRYPOINT";

    public const string SET_ACTIVE_OK_IMAGE_ENTRYPOINT = "SET_ACTIVE_OK_IMAGE_ENTRYPOINT";

    public const string SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT = "SET_ACTIVE_PROGRESS_CIRCLE_ENTRYPOINT";

    public const string SET_ACTIVE_ERROR_TEXT_ENTRYPOINT = "SET_ACTIVE_ERROR_TEXT_ENTRYPOINT";


    /// <summary>
    /// Text keys for the same entry point elements as the SET_ACTIVE_ keys above; the OK image and
    /// progress circle have no text key.
    /// </summary>
    public const string SET_MSG_INFO_TEXT_ENTRYPOINT = "SET_MSG_INFO_TEXT_ENTRYPOINT";

    public const string SET_MSG_READY_NUMBER_TEXT_ENTRYPOINT = "SET_MSG_READY_NUMBER_TEXT_ENTRYPOINT";

    public const string SET_MSG_KEY_TEXT_ENTRYPOINT = "SET_MSG_KEY_TEXT_ENTRYPOINT";

    public const string SET_MSG_TIME_TEXT_ENTRYPOINT = "SET_MSG_TIME_TEXT_ENTRYPOINT";

    public const string SET_MSG_ERROR_TEXT_ENTRYPOINT = "SET_MSG_ERROR_TEXT_ENTRYPOINT";

    /// <summary>
    /// Kept inside the entry point region, although it has no SET_ prefix.
    /// </summary>
    public const string SCENARIO_LOADING = "SCENARIO_LOADING";
    #endregion
    
    #region AT_DATA_PLAY_CANVAS

    /// <summary>
    /// Video playback keys for the data play canvas.
    /// </summary>
    public const string SET_VIDEO_TIME = "SET_VIDEO_TIME";

    public const string SET_VIDEO_PLAY = "SET_VIDEO_PLAY";
    
    public const string SET_VIDEO_PAUSE = "SET_VIDEO_PAUSE";
    
    public const string SET_VIDEO_STOP = "SET_VIDEO_STOP";

    /// <summary>
    /// Board drawing keys, one per pair of content kind (fixed, VR, sphere) and media (image,
    /// video).
    /// </summary>
    public const string DRAW_FIXED_IMAGE_AT_BOARD = "DRAW_FIXED_IMAGE_AT_BOARD";
    
    public const string DRAW_FIXED_VIDEO_AT_BOARD = "DRAW_FIXED_VIDEO_AT_BOARD";
    
    public const string DRAW_VR_IMAGE_AT_BOARD = "DRAW_VR_IMAGE_AT_BOARD";
    
    public const string DRAW_VR_VIDEO_AT_BOARD = "DRAW_VR_VIDEO_AT_BOARD";
    
    public const string DRAW_SPHERE_IMAGE_AT_BOARD = "DRAW_SPHERE_IMAGE_AT_BOARD";
    
    public const string DRAW_SPHERE_VIDEO_AT_BOARD = "DRAW_SPHERE_VIDEO_AT_BOARD";
    
    #endregion
    
    #region AT_DATA_SEND_CANVAS
    
    /// <summary>
    /// The only key in the data send canvas region.
    /// </summary>
    public const string SET_MSG_INFO_TEXT_DATA_SEND = "SET_MSG_INFO_TEXT_DATA_SEND";
    #endregion
    
    #endregion

    /// <summary>
    /// Keys below sit outside the canvas regions.
    /// </summary>
    public const string CLOSE_IMAGE_TEXTURE = "CLOSE_IMAGE_TEXTURE";

    /// <summary>
    /// Researcher panel button keys.
    /// </summary>
    public const string SET_PLAY_PAUSE_BTN_RESEARCHER = "SET_PLAY_PAUSE_BTN_RESEARCHER";

    public const string SET_GAZE_STREAMING_BTN = "SET_GAZE_STREAMING_BTN";

    public const string SET_LEFT_GAZE_TRACKING_BTN = "SET_LEFT_GAZE_TRACKING_BTN";
    
    public const string SET_RIGHT_GAZE_TRACKING_BTN = "SET_RIGHT_GAZE_TRACKING_BTN";

    public const string SET_GAZE_DRAWING_BTN = "SET_GAZE_DRAWING_BTN";

    public const string SET_MSG_GAZE_DRAWING_BTN = "SET_MSG_GAZE_DRAWING_BTN";

    public const string SET_CALIBRATION_BTN = "SET_CALIBRATION_BTN";

    public const string SET_EVALUTATION_BTN = "SET_EVALUTATION_BTN";

    /// <summary>
    /// ResearcherControlVM sends this with a null Delegate as its data.
    /// </summary>
    public const string SET_COLOR_PICKER_BTN = "SET_COLOR_PICKER_BTN";

    /// <summary>
    /// Gaze point keys for the scenario view; the inverse variant is separate from the plain
    /// position key.
    /// </summary>
    public const string SET_ACTIVE_GAZE_POINT_IN_SCENARIO = "SET_ACTIVE_GAZE_POINT_IN_SCENARIO";

    public const string SET_POSITION_GAZE_POINT_IN_SCENARIO = "SET_POSITION_GAZE_POINT_IN_SCENARIO";

    public const string SET_POSITION_GAZE_POINT_INVERSE_IN_SCENARIO = "SET_POSITION_GAZE_POINT_INVERSE_IN_SCENARIO";

    public const string SET_SCALE_GAZE_POINT_IN_SCENARIO = "SET_SCALE_GAZE_POINT_IN_SCENARIO";

    /// <summary>
    /// Gaze point keys for the admin view.
    /// </summary>
    public const string SET_ACTIVE_GAZE_POINT_ADMIN = "SET_ACTIVE_GAZE_POINT_ADMIN";

    public const string SET_POSITION_GAZE_POINT_ADMIN = "SET_POSITION_GAZE_POINT_ADMIN";

    /// <summary>
    /// ResearcherControlVM sends the SET_ACTIVE_ FPS keys with true or false and the SET_MSG_ FPS
    /// keys with the FPS string, one pair for each eye.
    /// </summary>
    public const string SET_ACTIVE_LEFT_FPS_TEXT = "SET_ACTIVE_LEFT_FPS_TEXT";
    
    public const string SET_MSG_LEFT_FPS_TEXT = "SET_MSG_LEFT_FPS_TEXT";
    
    public const string SET_ACTIVE_RIGHT_FPS_TEXT = "SET_ACTIVE_RIGHT_FPS_TEXT";
    
    public const string SET_MSG_RIGHT_FPS_TEXT = "SET_MSG_RIGHT_FPS_TEXT";

    /// <summary>
    /// Names a fade-out callback removal for info text.
    /// </summary>
    public const string REMOVE_INFO_TEXT_FADE_OUT_CALLBACK = "REMOVE_INFO_TEXT_FADE_OUT_CALLBACK";


    //calibration strings

    public const string SET_UN_FADE_OUT_INFO_TEXT_CALIBRATION = "SET_UN_FADE_OUT_INFO_TEXT_CALIBRATION";

    /// <summary>
    /// Calibration keys start here.
    /// </summary>
    public const string SET_MSG_AND_RESET_INFO_TEXT_CALIBRATION = "SET_MSG_AND_RESET_INFO_TEXT_CALIBRATION";

    public const string SET_POSITION_CALIBRATION_POINT = "SET_POSITION_CALIBRATION_POINT";

    public const string SET_FADEOUT_FINISHED_CALLBACK_INFO_TEXT = "SET_FADEOUT_FINISHED_CALLBACK_INFO_TEXT";

    public const string SET_START_CALIBRATION_CALLBACK_LOGO_IMAGE = "SET_START_CALIBRATION_CALLBACK_LOGO_IMAGE";

    public const string SET_CALLBACK_AND_MOVE_CALIBRATION_POINT = "SET_CALLBACK_AND_MOVE_CALIBRATION_POINT";


    public const string SET_MOVE_FINISHED_CALLBACK_CALIBRATION_POINT = "SET_MOVE_FINISHED_CALLBACK_CALIBRATION_POINT";

    public const string SET_ACTIVE_LOGO_IMAGE_CALIBRATION = "SET_ACTIVE_LOGO_IMAGE_CALIBRATION";

    public const string SET_APPEAR_LOGO_IMAGE_CALIBRATION = "SET_APPEAR_LOGO_IMAGE_CALIBRATION";
    
    public const string SET_APPEAR_INFO_TEXT_CALIBRATION = "SET_APPEAR_INFO_TEXT_CALIBRATION";

    /// <summary>
    /// The value reads START where the name reads INFO; views must match the value.
    /// </summary>
    public const string SET_ACTIVE_INFO_TEXT_CALIBRATION = "SET_ACTIVE_START_TEXT_CALIBRATION";

    public const string SET_ACTIVE_LOADING_CIRCLE_CALIBRATION = "SET_ACTIVE_LOADING_CIRCLE_CALIBRATION";

    public const string SET_ACTIVE_CALIBRATION_POINT = "SET_ACTIVE_CALIBRATION_POINT";

    public const string SET_FADEOUT_INFO_TEXT_CALIBRATION = "SET_FADEOUT_INFO_TEXT_CALIBRATION";

    /// <summary>
    /// Also differs from its name, with START in the value.
    /// </summary>
    public const string SET_MSG_INFO_TEXT_CALIBRATION = "SET_MSG_START_TEXT_CALIBRATION";

    public const string SET_COLOR_CALIBRATION_POINT = "SET_COLOR_CALIBRATION_POINT";
    
    //evaluation strings
    public const string SET_ACTIVE_GAZE_POINT_IN_EVALUATION = "SET_ACTIVE_GAZE_POINT_IN_EVALUATION";
    
    /// <summary>
    /// Evaluation keys for the gaze point and circle group.
    /// </summary>
    public const string SET_POSITION_GAZE_POINT_IN_EVALUATION = "SET_POSITION_GAZE_POINT_IN_EVALUATION";
    
    public const string INIT_CIRCLE_GROUP_EVALUATION = "INIT_CIRCLE_GROUP_EVALUATION";

    public const string SET_ACTIVE_CIRCLE_GROUP_EVALUATION = "SET_ACTIVE_CIRCLE_GROUP_EVALUATION";
    
    //Researcher Settings strings
    
    public const string SET_BUTTON_COLOR_GREEN_ON_RESEARCHER_SETTINGS = "SET_BUTTON_COLOR_GREEN_ON_RESEARCHER_SETTINGS";
    
    /// <summary>
    /// Button colour keys: QuickStartVM sends them with the target Button as the only data value.
    /// </summary>
    public const string SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS = "SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS";
    
    public const string SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS = "SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS";
    
    public const string SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS = "SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS";

    /// <summary>
    /// ColorPickerVM sends this with the Button and the Color to apply.
    /// </summary>
    public const string SET_BUTTON_COLOR_AUTO_ON_RESEARCHER_SETTINGS = "SET_BUTTON_COLOR_AUTO_ON_RESEARCHER_SETTINGS";
    
    
    
    public const string SET_BUTTON_TEXT_COLOR_BLACK_ON_RESEARCHER_SETTINGS =
        "SET_BUTTON_TEXT_COLOR_BLACK_ON_RESEARCHER_SETTINGS";
    
    /// <summary>
    /// QuickStartVM sends this with the app status Button before recolouring it.
    /// </summary>
    public const string SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS =
        "SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS";

    /// <summary>
    /// Sent with the Button and the text for its child, such as a status name.
    /// </summary>
    public const string SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS =
        "SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS";

    /// <summary>
    /// Two variants by colour type: QuickStartVM sends a Color (white) with the Color key and a
    /// Color32 (red) with the COLOR32 key, each with the InputField.
    /// </summary>
    public const string SET_TEXT_FIELD_UNDER_LINE_COLOR_ON_RESEARCHER_SETTINGS =
        "SET_TEXT_FIELD_UNDER_LINE_COLOR_ON_RESEARCHER_SETTINGS";

    public const string SET_TEXT_FIELD_UNDER_LINE_COLOR32_ON_RESEARCHER_SETTINGS =
        "SET_TEXT_FIELD_UNDER_LINE_COLOR32_ON_RESEARCHER_SETTINGS";

    public const string SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS = "SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS";

    /// <summary>
    /// External button and game object keys.
    /// </summary>
    public const string SET_EXTERNAL_BUTTON_POSITION = "SET_EXTERNAL_BUTTON_POSITION";

    public const string SET_ACTIVE_EXTERNAL_BUTTON_LIST = "SET_ACTIVE_EXTERNAL_BUTTON_LIST";

    public const string SET_ACTIVE_EXTERNAL_BUTTON = "SET_ACTIVE_EXTERNAL_BUTTON";

    public const string SET_ACTIVE_EXTERNAL_GAMEOBJECT = "SET_ACTIVE_EXTERNAL_GAMEOBJECT";
    
    public const string SET_EXTERNAL_CALIBRATION_RESULT_BTN_POSITION = "SET_EXTERNAL_CALIBRATION_RESULT_BTN_POSITION";

    
    
    //Admin Result Canvas
    public const string SET_CALIBRATION_RESULT_MAPPING_DATA_IN_EVALUATION =
        "SET_CALIBRATION_RESULT_MAPPING_DATA_IN_EVALUATION";
    
    /// <summary>
    /// Admin result keys for calibration result accuracy, variance and mapping data during
    /// evaluation.
    /// </summary>
    public const string SET_TEXT_CALIBRATION_RESULT_ACCURACY_IN_EVALUATION =
        "SET_TEXT_CALIBRATION_RESULT_ACCURACY_IN_EVALUATION";
    
    public const string SET_CALIBRATION_RESULT_VARIANCE_IN_EVALUATION =
        "SET_CALIBRATION_RESULT_VARIANCE_IN_EVALUATION";
    
    public const string SET_ACTIVE_MAPPING_POINTS = "SET_ACTIVE_MAPPING_POINTS";

    public const string SET_ACTIVE_MAPPING_DATA_ALL = "SET_ACTIVE_MAPPING_DATA_ALL";
    
    
    
    
    public const string ASD = "asd";
}
}
