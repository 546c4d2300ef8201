/*
 * Turns single-eye SaveData into rows with the shared 34 columns. The left-eye-only columns hold
 * "empty", and the eye's values go into the right-eye columns. When the eye is not found, its
 * gaze, pupil and unmap columns become "unknown". Rows are buffered and written through the base
 * class, which writes every tenth row or on flush.
 */
using System.Collections.Generic;
using PublicScripts.Store;

public class OneEyeDataSaveManager : DataSaveManager {
    private readonly string emptyStr = "empty";

    private void Awake() {
    }

    /// <summary>
    /// rowData is created here, so save must not run before Start or it would add to a null list.
    /// </summary>
    private void Start() {
        rowData = new List<string[]>();
        rowData.Clear();
    }

    /**
     * csvファイルにヘッダを出力する
     */
    public override void writeCsvHeader() {
        // Clears the flush state before each new file so that readers wait for this recording's
        // flush.
        Singleton<EyeDataStore>.Instance.flushFlag = false;

        // Swapping in a new list drops any rows buffered before the header, so a new file never
        // gets rows from the previous one.
        rowData = new List<string[]>();

        rowData.Add(getHeader());
        writeHeader(rowData);

        rowData.Clear();
    }

    /**
     * データを保存する
     */
    public override void save(SaveData data) {
        var runData = new string[CSV_LENGTH];

        runData[0] = $"{data.seq}";
        runData[1] = $"{data.time}";
        runData[2] = data.sceneId ?? "";
        runData[3] = emptyStr;
        runData[4] = emptyStr;
        runData[5] = $"{data.gazeXY.x}";
        runData[6] = $"{data.gazeXY.y}";
        runData[7] = emptyStr;
        runData[8] = emptyStr;
        runData[9] = $"{data.gazeUV.x}";
        runData[10] = $"{data.gazeUV.y}";
        runData[11] = $"{data.cameraAngles.x}";
        runData[12] = $"{data.cameraAngles.y}";
        runData[13] = $"{data.cameraAngles.z}";
        runData[14] = $"{data.cameraPositions.x}";
        runData[15] = $"{data.cameraPositions.y}";
        runData[16] = $"{data.cameraPositions.z}";
        runData[17] = emptyStr;
        // The found flag goes in the Right Found column; Left Found holds "empty".
        runData[18] = data.found.ToString() ?? "";
        runData[19] = emptyStr;
        runData[20] = $"{data.eyelidDistance}";
        runData[21] = $"{data.dataQuality}";
        runData[22] = emptyStr ?? "";
        runData[23] = $"{data.pupilSize}";
        runData[24] = emptyStr ?? "";
        runData[25] = $"{data.pupilAngle}";
        runData[26] = emptyStr ?? "";
        runData[27] = emptyStr ?? "";
        runData[28] = $"{data.pupilPosition.x}";
        runData[29] = $"{data.pupilPosition.y}";
        runData[30] = emptyStr ?? "";
        runData[31] = emptyStr ?? "";
        runData[32] = $"{data.unmap.x}";
        runData[33] = $"{data.unmap.y}";

        // Camera, found, eyelid distance and data quality columns keep their values even when the
        // eye is not found.
        if (!data.found) {
            runData[5] = "unknown";
            runData[6] = "unknown";
            runData[9] = "unknown";
            runData[10] = "unknown";
            runData[23] = "unknown";
            runData[25] = "unknown";
            runData[28] = "unknown";
            runData[29] = "unknown";
            runData[32] = "unknown";
            runData[33] = "unknown";
        }

        rowData.Add(runData);

        writeCsvBody(false, rowData);
    }

    /// <summary>
    /// Writes any remaining rows even if there are fewer than ten, then sets the flush flag.
    /// </summary>
    public override void flush() {
        writeCsvBody(true, rowData);
    }
}
