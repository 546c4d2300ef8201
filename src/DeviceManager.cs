/*
 * Returns device identifiers. In the editor build these are fixed test strings. Otherwise it gives
 * the headset serial and model number from SteamVR, or an empty string when there is no SteamVR
 * instance, and the PC ID from Unity's SystemInfo.deviceUniqueIdentifier.
 */
using PublicScripts.Utils;
using UnityEngine;

public static class DeviceManager {
    /**
     * VRのシリアルNoを取得する
     * @result VR固有の文字列
     */
    public static string getVrHmdId() {
        if (Params.isBuildInUnityEditor) {
            return "testVrHmdId";
        }

        return SteamVR.instance != null ? SteamVR.instance.hmd_SerialNumber : "";
    }

    /**
     * VR名を出力する
     * @result VR名の文字列
     */
    public static string getVrHmdType() {
        if (Params.isBuildInUnityEditor) {
            return "testVrHmdType";
        }

        return SteamVR.instance != null ? SteamVR.instance.hmd_ModelNumber : "";
    }

    /**
     * PCのHWIDを取得する
     * @result HWID
     */
    public static string getPcId() {
        if (Params.isBuildInUnityEditor) {
            return "testPcId";
        }

        return SystemInfo.deviceUniqueIdentifier;
    }
}
