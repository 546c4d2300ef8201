/*
 * Turns two-eye SaveData into rows with the shared 34 columns, with left and right values in their
 * own columns. The missing-eye checks for left and right run separately, so one lost eye marks
 * only its own columns "unknown". Rows collect in rowData and go through the base class, which
 * writes every tenth row or on flush. writeCsvHeader resets the flush flag and replaces the
 * buffer, so each new file starts empty.
 */
using System.Collections.Generic;
using PublicScripts.Store;

public class TwoEyesDataSaveManager : DataSaveManager {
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

        // Swapping in a new list drops any rows buffered before the header.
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
        runData[3] = $"{data.leftGazeXY.x}";
        runData[4] = $"{data.leftGazeXY.y}";
        runData[5] = $"{data.rightGazeXY.x}";
        runData[6] = $"{data.rightGazeXY.y}";
        runData[7] = $"{data.leftGazeUV.x}";
        runData[8] = $"{data.leftGazeUV.y}";
        runData[9] = $"{data.rightGazeUV.x}";
        runData[10] = $"{data.rightGazeUV.y}";
        runData[11] = $"{data.cameraAngles.x}";
        runData[12] = $"{data.cameraAngles.y}";
        runData[13] = $"{data.cameraAngles.z}";
        runData[14] = $"{data.cameraPositions.x}";
        runData[15] = $"{data.cameraPositions.y}";
        runData[16] = $"{data.cameraPositions.z}";
        // Found flags are written as text and are never changed to "unknown".
        runData[17] = data.leftFound.ToString() ?? "";
        runData[18] = data.rightFound.ToString() ?? "";
        runData[19] = $"{data.leftEyelidDistance}";
        runData[20] = $"{data.rightEyelidDistance}";
        runData[21] = $"{data.dataQuality}";
        runData[22] = $"{data.leftPupilSize}";
        runData[23] = $"{data.rightPupilSize}";
        runData[24] = $"{data.leftPupilAngle}";
        runData[25] = $"{data.rightPupilAngle}";
        runData[26] = $"{data.leftPupilPosition.x}";
        runData[27] = $"{data.leftPupilPosition.y}";
        runData[28] = $"{data.rightPupilPosition.x}";
        runData[29] = $"{data.rightPupilPosition.y}";
        runData[30] = $"{data.leftUnmap.x}";
        runData[31] = $"{data.leftUnmap.y}";
        runData[32] = $"{data.rightUnmap.x}";
        runData[33] = $"{data.rightUnmap.y}";

        // Example: with leftFound false and rightFound true, columns 3, 4, 7, 8, 22, 24, 26, 27,
        // 30 and 31 become "unknown", while all right-eye values stay.
        if (!data.leftFound) {
            runData[3] = "unknown";
            runData[4] = "unknown";
            runData[7] = "unknown";
            runData[8] = "unknown";
            runData[22] = "unknown";
            runData[24] = "unknown";
            runData[26] = "unknown";
            runData[27] = "unknown";
            runData[30] = "unknown";
            runData[31] = "unknown";
        }

        // Checked separately from the left eye, so when both are missing every gaze, pupil and
        // unmap column is "unknown", but camera, eyelid and quality values stay.
        if (!data.rightFound) {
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

        // The base class writes only once ten rows have built up, so most calls just buffer.
        writeCsvBody(false, rowData);
    }

    /// <summary>
    /// Writes any remaining rows even if there are fewer than ten, then sets the flush flag.
    /// </summary>
    public override void flush() {
        writeCsvBody(true, rowData);
    }
}
