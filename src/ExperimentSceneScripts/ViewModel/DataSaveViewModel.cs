/*
 * Buffers gaze rows as string arrays and appends them to the CSV file returned by
 * PathUtils.getCsvPath(), one comma-joined line per row. Subclasses supply writeCsvHeader, save
 * and flush, and rowData is a list field they can use as the buffer. writeHeader writes header
 * rows and clears gazeDataExist in the shared EyeDataStore singleton. writeCsvBody writes buffered
 * rows in batches, then sets gazeDataExist and, on flush, flushFlag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExperimentSceneScripts.Utils;
using PublicScripts;
using PublicScripts.Store;
using PublicScripts.Utils;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel {
    public abstract class DataSaveViewModel : PublicScripts.ViewModel {
        /// <summary>
        /// Column count of the CSV; getHeader fills indexes 0 to 33.
        /// </summary>
        protected readonly int CSV_LENGTH = 34;
        private readonly string delimiter = ",";

        protected List<string[]> rowData;

        public abstract void writeCsvHeader();
        public abstract void save(SaveData data);
        public abstract void flush();

        /// <summary>
        /// Copies the list's row references into a jagged array of the same count without cloning
        /// any row, so an empty list gives an empty array.
        /// </summary>
        private string[][] getOutputData(List<string[]> data) {
            var output = new string[data.Count][];

            for (var i = 0; i < output.Length; i++)
                output[i] = data[i];
            return output;
        }

        protected void writeCsvBody(bool isFlush, List<string[]> data) {
            // Rows accumulate until at least ten are buffered, so with 9 rows and no flush nothing
            // is written. On flush even an empty list passes this check, which appends an empty
            // string and still sets gazeDataExist.
            if (data.Count >= 10 || isFlush) {
                var output = getOutputData(data);
                int length = output.GetLength(0);
                var sb = new StringBuilder();

                for (int i = 0; i < length; i++)
                    sb.AppendLine(string.Join(delimiter, output[i]));

                var path = PathUtils.getCsvPath();

                try {
                    File.AppendAllText(path, sb.ToString());
                    // Marks that at least one body batch reached the file since the last header.
                    Singleton<EyeDataStore>.Instance.gazeDataExist = true;
                }
                catch (IOException ex) {
                    SentryManager.sendError("[Utils][writeCsvBody] Exception", "Exception:" + ex);
                    // A failed batch stays buffered for the next write, and a failed flush is not
                    // reported as finished.
                    return;
                }

                // Clears the caller's list in place, so the same buffer can be refilled for the
                // next batch.
                data.Clear();
            }

            // The flush flag is raised once the final rows are written.
            if (isFlush) {
                if (Params.isBuildInUnityEditor) Debug.Log("flush flag true");
                Singleton<EyeDataStore>.Instance.flushFlag = true;
            }
        }

        protected void writeHeader(List<string[]> data) {
            var output = getOutputData(data);
            int length = output.GetLength(0);
            var sb = new StringBuilder();

            for (int i = 0; i < length; i++)
                sb.AppendLine(string.Join(delimiter, output[i]));

            var path = PathUtils.getCsvPath();
            // Reset before the append, so the flag is false from the header onward even if the
            // header write fails; a later successful body write sets it back to true.
            Singleton<EyeDataStore>.Instance.gazeDataExist = false;

            try {
                File.AppendAllText(path, sb.ToString());
            }
            catch (IOException ex) {
                // A failed header write is only reported, and nothing is kept for a later attempt.
                SentryManager.sendError("[Utils][writeCsvHeader] Exception", "Exception:" + ex);
            }
        }

        protected string[] getHeader() {
            // This order sets the column order, and data rows line up with these names only if
            // they use the same 34 positions.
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
}
