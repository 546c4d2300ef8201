/*
 * Holds fixed colors and derives a shade that moves from orange toward red as an integer progress
 * value grows.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GrapicObject;
using Model;
using CalibrationSceneScripts.Utils;
using PublicScripts.Utils;

namespace CalibrationSceneScripts.Utils{
    public class ColorUtils {

        public static Color32 COLOR_ORANGE = new Color32(255, 174, 0, 255);
        public static Color32 COLOR_GREEN = new Color32(125, 255, 0, 255);
        public static Color32 COLOR_BLUE = new Color32(125, 175, 255, 255);

        /// <summary>
        /// Green is 174 minus process/2 with integer division. Process 0 gives 174, the same as
        /// COLOR_ORANGE, and process 100 gives 124. Green stays in byte range for 0 to 349.
        /// </summary>
        public static Color32 ColorOfProcess(int process) {
            return new Color32(
                255,
                (byte)(174 - (process/2)),
                0,
                255);
        }
    }
}
