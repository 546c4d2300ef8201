/*
 * Provides min and max helpers over variable argument lists, and a static media list built from
 * scenario components. Callers clear the list, append one entry per scene with
 * addSceneInMedialist, then read entries back by position or count. All callers share the same
 * list until clearMediaList swaps in a new one. Each entry copies a scene's id, type, media kind,
 * elapsed time, layout rectangle, calibration flag and file path.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using UnityEngine;

namespace ExperimentSceneScripts.Utils
{
    public class MathUtils
    {
        /// <summary>
        /// Linear scan that keeps the smallest value seen; an empty argument list returns 0 instead
        /// of throwing, so a result of 0 can't tell empty input from a real minimum of 0.
        /// </summary>
        public static double Min(params double[] values)
        {
            int len = values.Length;
            if (len == 0)
                return 0;
            double minVal = values[0];
            for (int i = 1; i < len; i++)
                if (values[i] < minVal)
                    minVal = values[i];
            return minVal;
        }
        
        
        /// <summary>
        /// Same scan as the double overload, for ints; empty input also returns 0.
        /// </summary>
        public static int Min(params int[] values)
        {
            int len = values.Length;
            if (len == 0)
                return 0;
            int minVal = values[0];
            for (int i = 1; i < len; i++)
                if (values[i] < minVal)
                    minVal = values[i];
            return minVal;
        }
        
        /// <summary>
        /// Linear scan that keeps the largest value; empty input returns 0, as in Min.
        /// </summary>
        public static double Max(params double[] values)
        {
            int len = values.Length;
            if (len == 0)
                return 0;
            double maxVal = values[0];
            for (int i = 1; i < len; i++)
                if (values[i] > maxVal)
                    maxVal = values[i];
            return maxVal;
        }
        
        /// <summary>
        /// Integer version of the scan above, with the same 0 for empty input.
        /// </summary>
        public static int Max(params int[] values)
        {
            int len = values.Length;
            if (len == 0)
                return 0;
            int maxVal = values[0];
            for (int i = 1; i < len; i++)
                if (values[i] > maxVal)
                    maxVal = values[i];
            return maxVal;
        }
    }
    

    public static class MediaDataUtil
    {
        /// <summary>
        /// getMediaList hands out this live instance, so Add or Remove calls made through it change
        /// what getMedia and getMediaListCount report.
        /// </summary>
        static List<MediaData> mediaList = new List<MediaData>();

        public static List<MediaData> getMediaList()
        {
            return mediaList;
        }
        
        /// <summary>
        /// seq is a list index, not matched against the entries' seq field; an index outside
        /// 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public static MediaData getMedia(int seq)
        {
            return mediaList[seq];
        }
        
        public static int getMediaListCount()
        {
            return mediaList.Count;
        }

        public static void clearMediaList()
        {
            // Replaces rather than clears, so a list obtained earlier from getMediaList keeps its
            // old entries.
            mediaList = new List<MediaData>();
        }

        public static void addSceneInMedialist(ScenarioComponent scenarioComponent, int seq, string filePath)
        {
            var sceneType = scenarioComponent.sceneType;
            string mediaType = "";
            // Substring match: "image/png" gives image and "video/mp4" gives video; any other type
            // is reported and the entry is still added with an empty mediaType.
            if (scenarioComponent.mimetype.Contains("image"))
            {
                mediaType = "image";
            } else if (scenarioComponent.mimetype.Contains("video"))
            {
                mediaType = "video";
            }
            else
            {
                SentryManager.sendError("[MediaDataUtil][addSceneInMedialist] scenarioComponent mimetype not contain 'image/video'", null);
            }
            
            // seq is stored as given, with no check for duplicates or order.
            mediaList.Add(new MediaData
            {
                seq = seq,
                sceneId = scenarioComponent._id,
                sceneType = sceneType,
                mediaType = mediaType,
                time = scenarioComponent.elapsedTime_ms,
                startX = scenarioComponent.layoutSetting.startX,
                startY = scenarioComponent.layoutSetting.startY,
                endX = scenarioComponent.layoutSetting.endX,
                endY = scenarioComponent.layoutSetting.endY,
                useCalibration = scenarioComponent.useCalibration,
                filePath = filePath
            });
        }
    }
}
