/*
 * Clears the image shown on a board when the DataPlayViewModel sends "CLOSE_IMAGE_TEXTURE". Awake
 * runs initViewModel to find that view model and pass it to addListener. Start loads the shared
 * board materials through initMaterial, and clearing needs them, so it works only after Start has
 * run.
 */
using UnityEngine;
using ExperimentSceneScripts.ViewModel;

namespace ExperimentSceneScripts.View
{
    public class CloseImageView : ImageView
    {
        private DataPlayViewModel dataPlayViewModel;

        private void Awake()
        {
            initViewModel();
        }

        private void Start()
        {
            initMaterial();
        }

        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "CLOSE_IMAGE_TEXTURE":
                    closeImageTexture((GameObject)data1);
                    break;
            }
        }

        /// <summary>
        /// The texture is removed from the matched shared material, then that material is put back
        /// on the board's MeshRenderer; if no material name matches, an error is sent and the board
        /// stays as it was.
        /// </summary>
        private void closeImageTexture(GameObject board)
        {
            Material material = getMaterialOfBoard(board);
            if (material != null)
            {
                material.SetTexture("_MainTex", null);
                board.GetComponent<MeshRenderer>().material = material;
            }
            else
            {
                SentryManager.sendError("[DataPlayViewModel][close image  ] Fail getMaterialOfBoard (board) is null");
            }
        }

        public override void initViewModel()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            addListener(dataPlayViewModel);
        }
    }
}
