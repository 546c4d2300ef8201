/*
 * Base for board views that show images: it holds nine materials, three each for fixed, sphere and
 * VR boards, and maps a board back to one of them by its material's name. The shown subclasses
 * call initMaterial in Start, which loads the materials by name from a Resources folder, and only
 * then use getMaterialOfBoard. One material object is shared by every board and subclass that
 * matches it. viewUpdate and initViewModel do nothing here and are overridden by the image views.
 */
using UnityEngine;

namespace ExperimentSceneScripts.View
{
    public class ImageView : PublicScripts.View
    {
        // 고정 이미지 머터리얼
        private Material fixedImageMaterial1;
        private Material fixedImageMaterial2;
        private Material fixedImageMaterial3;

        // 구형 이미지 머터리얼
        private Material sphereImageMaterial1;
        private Material sphereImageMaterial2;
        private Material sphereImageMaterial3;

        // VR 이미지 머터리얼
        private Material vrImageMaterial1;
        private Material vrImageMaterial2;
        private Material vrImageMaterial3;

        private void Start()
        {
        }

        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
        }

        public override void initViewModel()
        {
        }



        /// <summary>
        /// Resources.Load returns null for a name it cannot find, and a null entry makes
        /// getMaterialOfBoard throw when it reads that entry's name.
        /// </summary>
        protected void initMaterial()
        {
            fixedImageMaterial1 = Resources.Load<Material>("FixedImageMaterial1");
            fixedImageMaterial2 = Resources.Load<Material>("FixedImageMaterial2");
            fixedImageMaterial3 = Resources.Load<Material>("FixedImageMaterial3");

            sphereImageMaterial1 = Resources.Load<Material>("SphereImageMaterial1");
            sphereImageMaterial2 = Resources.Load<Material>("SphereImageMaterial2");
            sphereImageMaterial3 = Resources.Load<Material>("SphereImageMaterial3");

            vrImageMaterial1 = Resources.Load<Material>("VrImageMaterial1");
            vrImageMaterial2 = Resources.Load<Material>("VrImageMaterial2");
            vrImageMaterial3 = Resources.Load<Material>("VrImageMaterial3");
        }


        /// <summary>
        /// Names are matched by prefix because the instance returned by Renderer.material is named
        /// after its source plus a suffix such as " (Instance)". Checks run in declaration order
        /// and the first match wins; with no match an error is sent and null is returned, which
        /// callers check. The board must have a Renderer.
        /// </summary>
        protected Material getMaterialOfBoard(GameObject board)
        {
            string materialName = board.GetComponent<Renderer>().material.name;

            if (materialName.StartsWith(fixedImageMaterial1.name))
            {
                return fixedImageMaterial1;
            }
            else if (materialName.StartsWith(fixedImageMaterial2.name))
            {
                return fixedImageMaterial2;
            }
            else if (materialName.StartsWith(fixedImageMaterial3.name))
            {
                return fixedImageMaterial3;
            }
            else if (materialName.StartsWith(sphereImageMaterial1.name))
            {
                return sphereImageMaterial1;
            }
            else if (materialName.StartsWith(sphereImageMaterial2.name))
            {
                return sphereImageMaterial2;
            }
            else if (materialName.StartsWith(sphereImageMaterial3.name))
            {
                return sphereImageMaterial3;
            }
            else if (materialName.StartsWith(vrImageMaterial1.name))
            {
                return vrImageMaterial1;
            }
            else if (materialName.StartsWith(vrImageMaterial2.name))
            {
                return vrImageMaterial2;
            }
            else if (materialName.StartsWith(vrImageMaterial3.name))
            {
                return vrImageMaterial3;
            }
            else
            {
                SentryManager.sendError("[DataPlayManager][getMaterialOfBoard] return null");
                return null;
            }
        }
    }
}
