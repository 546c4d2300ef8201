/*
 * Writes single-eye gaze samples as CSV rows through the DataSaveViewModel base. writeCsvHeader
 * clears EyeDataStore.flushFlag, writes the header row on its own and empties the buffer. save
 * then fills one row per sample and passes the buffer to writeCsvBody, and flush passes it again
 * with true. Columns used only for a second eye hold "empty", and gaze-derived columns hold
 * "unknown" when no gaze was found.
 */
using PublicScripts;
using PublicScripts.Store;
using System.Collections.Generic;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel
{
    public class OneEyeDataSaveViewModel : DataSaveViewModel
    {
        /// <summary>
        /// Filler for the columns that only two-eye recording fills.
        /// </summary>
        private readonly string emptyStr = "empty";

        //文字列は"empty"となってるところはemptyStr
        private void Start()
        {
            // Gives save a buffer even if it runs before writeCsvHeader replaces the list.
            rowData = new List<string[]>();
            rowData.Clear();
        }

        public override void writeCsvHeader()
        {
            Singleton<EyeDataStore>.Instance.flushFlag = false;
            rowData = new List<string[]>();
            rowData.Add(getHeader());
            writeHeader(rowData);
            // Cleared so the header row is not passed again along with the body rows.
            rowData.Clear();
        }

        public override void save(SaveData data)
        {
            // The single eye's values go in the columns that TwoEyesDataSaveViewModel uses for the
            // right eye (5–6, 9–10, 18, 20, 23, 25, 28–29, 32–33). The left-eye columns hold
            // emptyStr.
            var rowArray = new string[CSV_LENGTH];
            rowArray[0] = $"{data.seq}";
            rowArray[1] = $"{data.time}";
            rowArray[2] = $"{data.sceneId}";
            rowArray[3] = emptyStr;
            rowArray[4] = emptyStr;
            rowArray[5] = $"{data.gazeXY.x}";
            rowArray[6] = $"{data.gazeXY.y}";
            rowArray[7] = emptyStr;
            rowArray[8] = emptyStr;
            rowArray[9] = $"{data.gazeUV.x}";
            rowArray[10] = $"{data.gazeUV.y}";
            rowArray[11] = $"{data.cameraAngles.x}";
            rowArray[12] = $"{data.cameraAngles.y}";
            rowArray[13] = $"{data.cameraAngles.z}";
            rowArray[14] = $"{data.cameraPositions.x}";
            rowArray[15] = $"{data.cameraPositions.y}";
            rowArray[16] = $"{data.cameraPositions.z}";
            rowArray[17] = emptyStr;
            rowArray[18] = $"{data.found}";
            rowArray[19] = emptyStr;
            rowArray[20] = $"{data.eyelidDistance}";
            rowArray[21] = $"{data.dataQuality}";
            rowArray[22] = emptyStr;
            rowArray[23] = $"{data.pupilSize}";
            rowArray[24] = emptyStr;
            rowArray[25] = $"{data.pupilAngle}";
            rowArray[26] = emptyStr;
            rowArray[27] = emptyStr;
            rowArray[28] = $"{data.pupilPosition.x}";
            rowArray[29] = $"{data.pupilPosition.y}";
            rowArray[30] = emptyStr;
            rowArray[31] = emptyStr;
            rowArray[32] = $"{data.unmap.x}";
            rowArray[33] = $"{data.unmap.y}";
            //視線がない場合、必要な座標は"unknown"で記録する
            if (!data.found)
            {
                // Only gaze-derived columns are replaced. The found flag (18), eyelid distance
                // (20), quality (21) and camera columns keep their values.
                rowArray[5] = "unknown";
                rowArray[6] = "unknown";
                rowArray[9] = "unknown";
                rowArray[10] = "unknown";
                rowArray[23] = "unknown";
                rowArray[25] = "unknown";
                rowArray[28] = "unknown";
                rowArray[29] = "unknown";
                rowArray[32] = "unknown";
                rowArray[33] = "unknown";
            }
            rowData.Add(rowArray);
            writeCsvBody(false, rowData);
        }
        
        public override void flush()
        {
            writeCsvBody(true, rowData);
        }
    }
}
