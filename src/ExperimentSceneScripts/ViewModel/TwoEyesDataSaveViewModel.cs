/*
 * Writes two-eye gaze samples as CSV rows through the DataSaveViewModel base, with the same call
 * order as the single-eye saver. writeCsvHeader resets EyeDataStore.flushFlag and writes the
 * header. save appends one row per sample and passes the buffer to writeCsvBody, and flush passes
 * it again with true. When an eye was not found, its gaze-derived columns hold "unknown".
 */
using PublicScripts;
using PublicScripts.Store;
using System.Collections.Generic;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel
{
    public class TwoEyesDataSaveViewModel : DataSaveViewModel
    {
        void Start()
        {
            // Gives save a buffer even if it runs before writeCsvHeader replaces the list.
            rowData = new List<string[]>();
            rowData.Clear();
        }

        public override void writeCsvHeader()
        {
            // Clearing flushFlag here makes waitFlushEnd in DataSendViewModel wait again until it
            // is set true.
            Singleton<EyeDataStore>.Instance.flushFlag = false;
            rowData = new List<string[]>() { getHeader() };
            writeHeader(rowData);
            // The header row is removed from the buffer so that body writes start with samples
            // only.
            rowData.Clear();
        }

        public override void save(SaveData data)
        {
            // After the sequence, time and scene columns, left and right values alternate in
            // column pairs. Camera angles and positions (11–16) and data quality (21) are shared
            // by both eyes.
            var row = new string[CSV_LENGTH];

            row[0] = $"{data.seq}";
            row[1] = $"{data.time}";
            row[2] = $"{data.sceneId}";
            row[3] = $"{data.leftGazeXY.x}";
            row[4] = $"{data.leftGazeXY.y}";
            row[5] = $"{data.rightGazeXY.x}";
            row[6] = $"{data.rightGazeXY.y}";
            row[7] = $"{data.leftGazeUV.x}";
            row[8] = $"{data.leftGazeUV.y}";
            row[9] = $"{data.rightGazeUV.x}";
            row[10] = $"{data.rightGazeUV.y}";
            row[11] = $"{data.cameraAngles.x}";
            row[12] = $"{data.cameraAngles.y}";
            row[13] = $"{data.cameraAngles.z}";
            row[14] = $"{data.cameraPositions.x }";
            row[15] = $"{data.cameraPositions.y}";
            row[16] = $"{data.cameraPositions.z}";
            row[17] = $"{data.leftFound}";
            row[18] = $"{data.rightFound}";
            row[19] = $"{data.leftEyelidDistance}";
            row[20] = $"{data.rightEyelidDistance}";
            row[21] = $"{data.dataQuality}";
            row[22] = $"{data.leftPupilSize}";
            row[23] = $"{data.rightPupilSize}";
            row[24] = $"{data.leftPupilAngle}";
            row[25] = $"{data.rightPupilAngle}";
            row[26] = $"{data.leftPupilPosition.x}";
            row[27] = $"{data.leftPupilPosition.y}";
            row[28] = $"{data.rightPupilPosition.x}";
            row[29] = $"{data.rightPupilPosition.y}";
            row[30] = $"{data.leftUnmap.x}";
            row[31] = $"{data.leftUnmap.y}";
            row[32] = $"{data.rightUnmap.x}";
            row[33] = $"{data.rightUnmap.y}";
            //視線がない場合、必要な座標は"unknown"で記録する
            if (!data.leftFound)
            {
                // Each eye is checked on its own, so a row can hold one eye's values and "unknown"
                // for the other. The found flags (17–18) and eyelid distances (19–20) are never
                // replaced.
                row[3] = "unknown";
                row[4] = "unknown";
                row[7] = "unknown";
                row[8] = "unknown";
                row[22] = "unknown";
                row[24] = "unknown";
                row[26] = "unknown";
                row[27] = "unknown";
                row[30] = "unknown";
                row[31] = "unknown";
            }
            if (!data.rightFound)
            {
                row[5] = "unknown";
                row[6] = "unknown";
                row[9] = "unknown";
                row[10] = "unknown";
                row[23] = "unknown";
                row[25] = "unknown";
                row[28] = "unknown";
                row[29] = "unknown";
                row[32] = "unknown";
                row[33] = "unknown";
            }
            // Every sample is added to the shared buffer before writeCsvBody is called with false.
            rowData.Add(row);
            writeCsvBody(false, rowData);
        }

        public override void flush()
        {
            writeCsvBody(true, rowData);
        }
    }
}
