/*
 * Turns a gaze offset into equirectangular texture coordinates. It aims a secondary camera like
 * the headset camera, turned 90 degrees in yaw, then casts a ray back toward the camera from 300
 * units out. The hit direction is mapped to longitude and latitude. The result is (0,0) when there
 * is no headset camera, the gaze is exactly zero, or nothing is hit.
 */
using UnityEngine;
using PublicScripts.Utils;
using PublicScripts;

namespace ExperimentSceneScripts.Utils
{
    public class UVCalculator : PublicScripts.MonoBehaviourWrapper
    {
        public Camera subCamera;

        public Vector2 getUV(Vector2 gaze)
        {
            var ret = new Vector2(0f, 0f);
            if (!Singleton<ViveCameraStore>.Instance.getCamera())
            {
                return ret;
            }

            if (gaze.Equals(Vector2.zero))
            {
                return ret;
            }

            subCamera.transform.localPosition = Singleton<ViveCameraStore>.Instance.getLocalPosition();
            var eulerAngles = Singleton<ViveCameraStore>.Instance.getLocalEulerAngles();
            subCamera.transform.localEulerAngles =
                new Vector3(eulerAngles.x, eulerAngles.y + 90f, eulerAngles.z);
            // gaze is centred on zero, so adding 0.5 moves it into viewport space, where (0.5,
            // 0.5) is the image centre.
            var gazeRay = subCamera.ViewportPointToRay(gaze+new Vector2(0.5f, 0.5f));
            // The origin moves 300 units along the ray and the direction flips, so the cast runs
            // back toward the camera.
            gazeRay.origin = gazeRay.GetPoint(300f);
            gazeRay.direction = -gazeRay.direction;

            RaycastHit rch;
            if (Physics.Raycast(gazeRay, out rch))
            {
                // u wraps 0..1 around the vertical axis and v runs from 0 at the top to 1 at the
                // bottom; a hit straight along +x gives u = 0.5 + 0 = 0.5 and v = 0.5 - 0 = 0.5.
                var dir = rch.point.normalized;
                float u = 0.5f + Mathf.Atan2(dir.z, dir.x) / (2f * Mathf.PI);
                float v = 0.5f - Mathf.Asin(dir.y) / Mathf.PI;

                ret.Set(u, v);
            }

            return ret;
        }
    }
}
