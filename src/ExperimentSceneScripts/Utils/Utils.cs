/*
 * Gives a MonoBehaviour two helpers: a random four-digit zero-padded enrol number, and a mapping
 * from a MIME type to a file extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PublicScripts.Utils;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Params = PublicScripts.Utils.Params;

namespace ExperimentSceneScripts.Utils
{
    public class Utils : MonoBehaviour
    {
        private string newFolderPath { get; set; }
        private readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private double startingPoint;
        private string persistentDataPath;

        private void Start()
        {
            persistentDataPath = Application.persistentDataPath;
        }

        public string generateEnrollNumber()
        {
            // The int overload of Range excludes the maximum, so values run 0..9998; the nested
            // checks pad to four digits, so 7 becomes 0007 and 42 becomes 0042.
            var enrollNumber = UnityEngine.Random.Range(0, 9999);
            if (enrollNumber >= 10)
            {
                if (enrollNumber >= 100)
                {
                    if (enrollNumber >= 1000)
                    {
                        return String.Concat(enrollNumber);
                    }
                    else
                    {
                        return String.Concat("0", enrollNumber);
                    }
                }
                else
                {
                    return String.Concat("00", enrollNumber);
                }
            }
            else
            {
                return String.Concat("000", enrollNumber);
            }
        }

        public string getMediaExtension(string mimeType)
        {
            switch (mimeType)
            {
                case "video/mp4":
                    return "mp4";
                case "video/quicktime":
                    return "mov";
                case "image/png":
                    return "png";
                case "image/jpeg":
                    return "jpeg";
            }

            // Unlisted types drop their first six characters, which removes a video/ or image/
            // prefix, so image/gif gives gif; a string shorter than six characters throws
            // ArgumentOutOfRangeException.
            return mimeType.Remove(0, 6);
        }
    }
}
