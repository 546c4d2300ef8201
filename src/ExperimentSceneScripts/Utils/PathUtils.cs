/*
 * Builds per-scenario storage paths under the application's persistent data folder and trims a
 * saved CSV. setNewFolderPath stamps a UTC timestamp folder name, createNewFolder creates
 * scenarioPath/timestamp, and getCsvPath points at saved_data.csv inside that folder.
 * setNewFolderPath must run first, or the folder segment is empty. Every path depends on the
 * scenario id held by DataSendParamStore.
 */
using System;
using System.IO;
using UnityEngine;

namespace ExperimentSceneScripts.Utils
{
    public class PathUtils {
        
        /// <summary>
        /// Captured once at type initialisation and reused for every path built here.
        /// </summary>
        private static string persistentDataPath = Application.persistentDataPath;
        
        private static string newFolderPath { get; set; }

        public static string getCsvPath()
        {
            return getUniquePath() + "/" + newFolderPath +"/saved_data.csv";
        }

        public static void setNewFolderPath()
        {
            // Hyphen-only year-month-day-hour-minute-second names are valid folder names on any
            // platform and sort in time order as plain strings.
            newFolderPath = DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'-'HH'-'mm'-'ss");
            SentryManager.AddClassName("setNewFolderPath")
                .AddMethodName("setNewFolderPath")
                .AddMessage("newFolderPath:" + newFolderPath)
                .AddBreadcrumb();
        }

        public static void createNewFolder()
        {
            try
            {
                SentryManager.AddClassName("setNewFolderPath")
                    .AddMethodName("createNewFolder")
                    .AddMessage("Start path:" + newFolderPath)
                    .AddBreadcrumb();
                // path/datestring
                Directory.CreateDirectory(getUniquePath() + "/" + newFolderPath);
                Debug.Log(getUniquePath() + "/" + newFolderPath);
            }
            catch (IOException e)
            {
                // Only IOException is reported here; other exception types, such as
                // UnauthorizedAccessException, propagate to the caller.
                SentryManager.sendError("[Utils][createNewFolder] Exception", "Exception:" + e);
            }
        }
        
        public static string getUniquePath()
        {
            // With scenario id abc the result is persistentDataPath/TestData1/abc; a null id is
            // reported and null is returned.
            string scenarioId = Singleton<DataSendParamStore>.Instance.getScenarioId();
            if (scenarioId != null)
            {
                return persistentDataPath + "/TestData1/" + scenarioId;
            }
            SentryManager.sendError("[Utils][getUniquePath] ScenarioKey is null", null);
            return null;
        }

        public static void removeCsvLineAfterSpecificSeq(int specificSeq)
        {
            var csvPath = getCsvPath();
            // The whole file is read into memory before writing, because the same path is then
            // truncated and rewritten.
            var lines = File.ReadAllLines(csvPath);
            var header = true;
            File.WriteAllText(csvPath, string.Empty);
            using (StreamWriter sw = new StreamWriter(csvPath))
            {
                foreach (var line in lines)
                {
                    // The first line is always kept as the header, whatever it contains.
                    if (header)
                    {
                        sw.WriteLine (line);
                        header = false;
                    } 
                    else
                    {
                        var row = line.Split(',');
                        var seq = 0;
                        // Rows whose first field isn't an integer are dropped. Other rows are
                        // copied until the first seq at or above specificSeq, and everything after
                        // that is dropped even if later seqs are smaller: seqs 1,2,3,2 with
                        // specificSeq 3 keep only 1 and 2.
                        if (Int32.TryParse(row[0], out seq))
                        {
                            if (seq >= specificSeq)
                            {
                                break;
                            }
                            else
                            {
                                sw.WriteLine (line);
                            }
                        }
                    }
                }
            }
        }
    }
}
