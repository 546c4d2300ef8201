// Stand-in for the SteamVR plugin's SteamVR class: SteamVR.instance is the connected headset, with
// the serial and model number from the settings EXP_HMD_SERIAL (default "LHR-STANDIN01"; "none"
// means no headset, and instance is null) and EXP_HMD_MODEL (default "Vive. MV", the model that
// an HTC Vive reports and that DataSendViewModel accepts as a Vive).
using UnityEngine;

public class SteamVR
{
    private static SteamVR current;

    public string hmd_SerialNumber { get; }
    public string hmd_ModelNumber { get; }

    private SteamVR(string serial, string model)
    {
        hmd_SerialNumber = serial;
        hmd_ModelNumber = model;
    }

    public static SteamVR instance
    {
        get
        {
            string serial = Engine.Setting("EXP_HMD_SERIAL", "LHR-STANDIN01");
            if (string.Equals(serial, "none", System.StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string model = Engine.Setting("EXP_HMD_MODEL", "Vive. MV");
            if (current == null || current.hmd_SerialNumber != serial || current.hmd_ModelNumber != model)
            {
                current = new SteamVR(serial, model);
            }
            return current;
        }
    }
}
