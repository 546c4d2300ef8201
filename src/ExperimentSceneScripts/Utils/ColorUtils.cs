/*
 * Supplies three fixed opaque colours and an orange shade whose green channel darkens as a process
 * value grows.
 */
using UnityEngine;

namespace ExperimentSceneScripts.Utils
{
    public class ColorUtils
    {
        public static Color32 COLOR_ORANGE = new Color32(255, 174, 0, 255);
        public static Color32 COLOR_GREEN = new Color32(125, 255, 0, 255);
        public static Color32 COLOR_BLUE = new Color32(125, 175, 255, 255);
        
        public static Color32 ColorOfProcess(int process)
        {
            // For process 20 green is 174 - 10 = 164; integer division drops odd remainders, so 21
            // gives the same shade.
            return new Color32(255, (byte)(174 - (process/2)), 0, 255);
        }
    }
}
