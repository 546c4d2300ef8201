/*
 * Base class for CSV writers that collect gaze rows in rowData and append them to the file at
 * PathUtils.getCsvPath. Subclasses write the 34-column header through writeHeader and add one row
 * per save call. writeCsvBody appends the buffer and clears it once it holds ten or more rows. A
 * flush writes whatever is left and then sets EyeDataStore.flushFlag. getHeader sets the column
 * order, and every subclass save must fill its columns in the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ExperimentSceneScripts.Utils;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UnityEngine;

public abstract class DataSaveManager : MonoBehaviourWrapper {
    protected List<string[]> rowData;
    private readonly string delimiter = ",";
    /// <summary>
    /// Column count; getHeader and both save implementations fill indices 0 to 33.
    /// </summary>
    protected readonly int CSV_LENGTH = 34;

    /**
     * csvファイルにヘッダを出力する
     */
    public abstract void writeCsvHeader();

    /**
     * データを保存する
     */
    public abstract void save(SaveData data);

    /**
     * csvファイルにデータを書き込む
     */
    public abstract void flush();

    /**
     * 出力するデータを文字列配列で取得する。
     */
    private string[][] getOutputData(List<string[]> data) {
        // Copies the row references into an array; the string arrays are shared with the list, not
        // copied.
        var output = new string[data.Count][];

        for (var i = 0; i < output.Length; ++i) output[i] = data[i];

        return output;
    }

    /**
     * csvファイルにbodyを出力する
     */
    protected void writeCsvBody(bool isFlush, List<string[]> data) {
        // Example: saves 1 to 9 only collect rows, and the tenth save writes all ten; a flush
        // writes any count, including zero, in which case an empty string is appended.
        if (data.Count >= 10 | isFlush) {
            var outputData = getOutputData(data);
            var length = outputData.GetLength(0);
            var stringBuilder = new StringBuilder();

            for (var index = 0; index < length; ++index) stringBuilder.AppendLine(string.Join(delimiter, outputData[index]));
            var path = PathUtils.getCsvPath();

            try {
                File.AppendAllText(path, stringBuilder.ToString());
                // Set only after a body write succeeds, so it means at least one batch reached the
                // file.
                Singleton<EyeDataStore>.Instance.gazeDataExist = true;
            }
            catch (IOException e) {
                SentryManager.sendError($"[Utils][writeCsvBody] Exception",
                    $"Exception:{e}");
                // A failed batch stays buffered for the next write, and a failed flush is not
                // reported as finished.
                return;
            }

            // The buffer is cleared only after a successful append, so no row is written twice.
            data.Clear();
        }

        // The flush flag is set once the final rows are written, or when there were none left.
        if (isFlush) {
            if (Params.isBuildInUnityEditor)
                Debug.Log("flush flag true");

            Singleton<EyeDataStore>.Instance.flushFlag = true;
        }
    }

    /**
     * csvファイルにヘッダを出力する
     */
    protected void writeHeader(List<string[]> data) {
        var outputData = getOutputData(data);
        var length = outputData.GetLength(0);
        var stringBuilder = new StringBuilder();
        for (var index = 0; index < length; ++index) stringBuilder.AppendLine(string.Join(delimiter, outputData[index]));

        var path = PathUtils.getCsvPath();

        try {
            File.AppendAllText(path, stringBuilder.ToString());
        }
        catch (IOException e) {
            SentryManager.sendError($"[Utils][writeCsvHeader] Exception",
                $"Exception:{e}");
        }
    }

    /// <summary>
    /// Columns 3 to 10 and 17 to 33 come in left/right pairs; one-eye data fills only the
    /// right-hand column of each pair.
    /// </summary>
    protected string[] getHeader() {
        var header = new string[CSV_LENGTH];

        header[0] = "Seq";
        header[1] = "Time";
        header[2] = "Scene Id";
        header[3] = "Left Gaze X";
        header[4] = "Left Gaze Y";
        header[5] = "Right Gaze X";
        header[6] = "Right Gaze Y";
        header[7] = "Left Gaze U";
        header[8] = "Left Gaze V";
        header[9] = "Right Gaze U";
        header[10] = "Right Gaze V";
        header[11] = "Camera angle X";
        header[12] = "Camera angle Y";
        header[13] = "Camera angle Z";
        header[14] = "Camera position X";
        header[15] = "Camera position Y";
        header[16] = "Camera position Z";
        header[17] = "Left Found";
        header[18] = "Right Found";
        header[19] = "Left Eyelid Distance";
        header[20] = "Right Eyelid Distance";
        header[21] = "Data Quality";
        header[22] = "Left Pupil Size";
        header[23] = "Right Pupil Size";
        header[24] = "Left Pupil Angle";
        header[25] = "Right Pupil Angle";
        header[26] = "Left Pupil Position X";
        header[27] = "Left Pupil Position Y";
        header[28] = "Right Pupil Position X";
        header[29] = "Right Pupil Position Y";
        header[30] = "Left Unmap X";
        header[31] = "Left Unmap Y";
        header[32] = "Right Unmap X";
        header[33] = "Right Unmap Y";

        return header;
    }
}
