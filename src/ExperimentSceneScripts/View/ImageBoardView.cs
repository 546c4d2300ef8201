/*
 * Loads an image file onto a board when the DataPlayViewModel sends one of three draw keys, with a
 * media sequence number in data1 and the board GameObject in data2. The fixed and VR paths first
 * size and place the board's RectTransform from the media's start and end fractions, while the
 * sphere path leaves the transform alone. All three then go through setImageAndMaterial, which
 * reads the file, decodes it into a texture and puts it on the board's matched shared material.
 * Materials come from initMaterial in Start, so drawing works only after Start.
 */
using UnityEngine;
using ExperimentSceneScripts.ViewModel;
using ExperimentSceneScripts.Utils;
using System.IO;

namespace ExperimentSceneScripts.View
{
    public class ImageBoardView : ImageView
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
                case "DRAW_FIXED_IMAGE_AT_BOARD":
                    drawFixedImage((int)data1, (GameObject)data2);
                    break;
                case "DRAW_VR_IMAGE_AT_BOARD":
                    drawVrImage((int)data1, (GameObject)data2);
                    break;
                case "DRAW_SPHERE_IMAGE_AT_BOARD":
                    drawSphereImage((int)data1, (GameObject)data2);
                    break;
            }
        }


        /// <summary>
        /// Fractions are scaled by the camera's pixel size and the board is centered on its span,
        /// with y running downward: startX 0.25 and endX 0.75 at 1920 wide give scale x 960 and
        /// position x 480 + 480 = 960; startY 0.1 and endY 0.5 at 1080 high give scale y 432 and
        /// position y −108 − 216 = −324.
        /// </summary>
        private void drawFixedImage(int mediaSeq, GameObject board)
        {
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransform = board.GetComponent<RectTransform>();
            Vector3 scaled = new Vector3((mediaData.endX - mediaData.startX) * Camera.main.pixelWidth, (mediaData.endY - mediaData.startY) * Camera.main.pixelHeight, 1);

            rectTransform.localScale = scaled;
            rectTransform.anchoredPosition = new Vector3(Camera.main.pixelWidth * mediaData.startX + scaled.x / 2, -Camera.main.pixelHeight * mediaData.startY - scaled.y / 2, 1f);

            setImageAndMaterial(mediaData, board);
        }

        private void drawVrImage(int mediaSeq, GameObject board)
        {
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransform = board.GetComponent<RectTransform>();

            // scaleByPixel is 11 × tan(55.5°) / 5 ≈ 11 × 1.455 / 5 ≈ 3.20, so a full-width span
            // scales to about 28.8 and a full-height span to about 32.0 whatever the screen size,
            // while the position still uses the camera's pixel size.
            float hFovInDegrees = 111;
            float scaleByPixel = 11 * Mathf.Tan((hFovInDegrees / 2) * Mathf.Deg2Rad) / 5;
            Vector3 scaled = new Vector3((mediaData.endX - mediaData.startX) * 9 * scaleByPixel, (mediaData.endY - mediaData.startY) * 10 * scaleByPixel, 1);

            rectTransform.localScale = scaled;
            rectTransform.anchoredPosition = new Vector3(Camera.main.pixelWidth * mediaData.startX + scaled.x / 2, -Camera.main.pixelHeight * mediaData.startY - scaled.y / 2, 1);

            setImageAndMaterial(mediaData, board);
        }

        private void drawSphereImage(int mediaSeq, GameObject board)
        {
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            setImageAndMaterial(mediaData, board);
        }


        /// <summary>
        /// On any failure (missing file, empty file, or a board material that matches none of the
        /// loaded ones) an error is sent and the board's texture is left as it was.
        /// </summary>
        private void setImageAndMaterial(MediaData mediaData, GameObject board)
        {
            if (File.Exists(mediaData.filePath))
            {
                byte[] byteTexture = File.ReadAllBytes(mediaData.filePath);
                if (byteTexture.Length > 0)
                {
                    if (getMaterialOfBoard(board) != null)
                    {
                        // LoadImage replaces the 0×0 placeholder with the decoded image's size and
                        // format.
                        Texture2D texture = new Texture2D(0, 0);
                        texture.LoadImage(byteTexture);

                        // The texture goes on the shared material loaded by initMaterial, so every
                        // renderer that uses that same material object shows it.
                        getMaterialOfBoard(board).SetTexture("_MainTex", texture);
                        board.GetComponent<MeshRenderer>().material = getMaterialOfBoard(board);
                        SentryManager.AddClassName(this.name).AddMethodName("setImageAndMaterial").AddMessage("Texture set Success").AddBreadcrumb();
                    }
                    else
                    {
                        SentryManager.sendError("[DataPlayViewManager][setImageAndMaterial] Texture set Fail, getMaterialOfCurrentBoard (board) == null");
                    }
                }
                else
                {
                    SentryManager.sendError("[DataPlayViewManager][setImageAndMaterial] byteTexture is empty");
                }
            }
            else
            {
                SentryManager.sendError("[DataPlayViewManager][setImageAndMaterial] filePath not exist", "filePath:" + mediaData.filePath);
            }
        }

        public override void initViewModel()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            addListener(dataPlayViewModel);
        }
    }
}
