/*
 * Places media from the current scenario onto board objects and controls their playback during the
 * data play stage. Each draw method looks up a MediaData record by sequence number, sizes and
 * positions the board from the record's start and end fractions (the sphere variants leave the
 * transform alone), then either loads an image file into one of nine inspector materials or opens
 * a video in the board's MediaPlayer. Video opening and finishing are watched by per-frame
 * coroutines that report back to DataPlayManager. Play, pause, seek and stop go through
 * VideoPlayerStore, and viewChangeToResultTransferView swaps to the result canvas and starts
 * sending results.
 */
using System.Collections;
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace ExperimentSceneScripts
{
    using ExperimentSceneScripts.Utils;
    using ExperimentSceneScripts.ViewModel;

    public class DataPlayViewManager : PublicScripts.MonoBehaviourWrapper
    {
        ResultTransferManager resultTransferManager;
        private DataPlayManager dataPlayManager;

        public GameObject DataPlayCanvas;
        public GameObject ResultTransferCanvas;

        /// <summary>
        /// Nine candidate materials; getMaterialOfCurrentBoard picks one by matching the board's
        /// current material name, and setImageAndMaterial writes the loaded image into that asset.
        /// </summary>
        public Material fixedImageMaterial1;
        public Material fixedImageMaterial2;
        public Material fixedImageMaterial3;
        public Material sphereImageMaterial1;
        public Material sphereImageMaterial2;
        public Material sphereImageMaterial3;
        public Material vrImageMaterial1;
        public Material vrImageMaterial2;
        public Material vrImageMaterial3;

        private void Awake()
        {
            // Resolved in Awake so the video callbacks and the canvas change can reach both
            // managers.
            resultTransferManager = findGameObject<ResultTransferManager>();
            dataPlayManager = findGameObject<DataPlayManager>();
        }

        private void Start()
        {
        }

        //---------------draw Board-------
        public void drawFixedImageAtBoard(int mediaSeq, GameObject board)
        {
            // The breadcrumb records which media sequence was being drawn, so later error reports
            // show the drawing order.
            SentryManager.AddClassName(name).AddMethodName("drawFixedImageAtBoard").AddMessage("count:" + mediaSeq).AddBreadcrumb();

            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransformComponent = board.GetComponent<RectTransform>();
            // startX/endX and startY/endY are fractions of the screen, turned into a pixel size in
            // localScale. Example with a 1920x1080 camera, startX 0.25, endX 0.75, startY 0.1,
            // endY 0.5: scale is 960 x 432.
            Vector3 scale = new Vector3((mediaData.endX - mediaData.startX) * Camera.main.pixelWidth, (mediaData.endY - mediaData.startY) * Camera.main.pixelHeight, 1.0f);
            rectTransformComponent.localScale = scale;
            // The anchored position is the box centre, with y negated so a larger startY places
            // the board lower: x = 1920*0.25 + 480 = 960, y = -(1080*0.1) - 216 = -324.
            rectTransformComponent.anchoredPosition = new Vector3((Camera.main.pixelWidth * mediaData.startX) + scale.x / 2, - (Camera.main.pixelHeight * mediaData.startY) - scale.y / 2, 1.0f);
            setImageAndMaterial(mediaData, board);

        }
        public void drawFixedVideoAtBoard(int mediaSeq, GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("drawFixedVideoAtBoard").AddMessage("count:" + mediaSeq).AddBreadcrumb();
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransformComponent = board.GetComponent<RectTransform>();
            Vector3 scale = new Vector3((mediaData.endX - mediaData.startX) * Camera.main.pixelWidth, (mediaData.endY - mediaData.startY) * Camera.main.pixelHeight, 1.0f);
            rectTransformComponent.localScale = scale;
            rectTransformComponent.anchoredPosition = new Vector3((Camera.main.pixelWidth * mediaData.startX) + scale.x / 2, -(Camera.main.pixelHeight * mediaData.startY) - scale.y / 2, 1.0f);

            // Same screen-fraction geometry as the fixed image, but the file path is opened as a
            // video rather than loaded as a texture.
            setVideoPlayer(mediaData.filePath, board);
        }

        public void drawSphereImageAtBoard(int mediaSeq, GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("drawSphereImageAtBoard").AddMessage("count:" + mediaSeq).AddBreadcrumb();
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);
            // Sphere variants keep the board's existing transform and only set its content.
            setImageAndMaterial(mediaData, board);
        }
        public void drawSphereVideoAtBoard(int mediaSeq, GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("drawSphereVideoAtBoard").AddMessage("count:" + mediaSeq).AddBreadcrumb();
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);
            setVideoPlayer(mediaData.filePath, board);
        }

        public void drawVrVideoAtBoard(int mediaSeq, GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("drawVrVideoAtBoard").AddMessage("count:" + mediaSeq).AddBreadcrumb();
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransformComponent = board.GetComponent<RectTransform>();
            float fov = 111f;
            // rate = 11 * tan(55.5°) / 5, about 3.2; the width fraction is multiplied by 9 * rate
            // and the height fraction by 10 * rate, so a full-width box (0 to 1) gets an x scale
            // of about 28.8. The position below still uses the camera's pixel size.
            float rate = 11.0f * Mathf.Tan((fov / 2.0f) * Mathf.Deg2Rad) / 5.0f;
            Vector3 scale = new Vector3((mediaData.endX - mediaData.startX) * 9.0f * rate, (mediaData.endY - mediaData.startY) * 10.0f * rate, 1.0f);
            rectTransformComponent.localScale = scale;
            rectTransformComponent.anchoredPosition = new Vector3((Camera.main.pixelWidth * mediaData.startX) + scale.x / 2, -(Camera.main.pixelHeight * mediaData.startY) - scale.y / 2, 1.0f);

            setVideoPlayer(mediaData.filePath, board);
        }

        public void drawVrImageAtBoard(int mediaSeq, GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("drawVrImageAtBoard").AddMessage("count:" + mediaSeq).AddBreadcrumb();

            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransformComponent = board.GetComponent<RectTransform>();
            float fov = 111f;
            // Same geometry as drawVrVideoAtBoard, with an image texture as the content.
            float rate = 11.0f * Mathf.Tan((fov / 2.0f) * Mathf.Deg2Rad) / 5.0f;
            Vector3 scale = new Vector3((mediaData.endX - mediaData.startX) * 9.0f * rate, (mediaData.endY - mediaData.startY) * 10.0f * rate, 1.0f);
            rectTransformComponent.localScale = scale;
            rectTransformComponent.anchoredPosition = new Vector3((Camera.main.pixelWidth * mediaData.startX) + scale.x / 2, -(Camera.main.pixelHeight * mediaData.startY) - scale.y / 2, 1.0f);

            setImageAndMaterial(mediaData, board);
        }

        //////////////////Draw Video Board Functions ///////////////

        //導入したmediaPlayerのfileロード
        //mediaPlarOpen Watcherも導入
        private void setVideoPlayer(string videoUrl, GameObject board)
        {
            Debug.Log("prev video init ");
            // The MediaPlayer must sit on the board's second child (index 1). The final false
            // opens the file without auto-playing, so playback waits for videoPlay.
            MediaPlayer mediaPlayer = board.transform.GetChild(1).GetComponent<MediaPlayer>();
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoUrl, false);

            // Each call starts two coroutines: one signals preparation once the video opens, the
            // other waits for the end of playback. Both poll every frame and end only when their
            // condition is met.
            StartCoroutine(planeMediaPlayerOpen(mediaPlayer));
            StartCoroutine(videoPlayerFinish(mediaPlayer));
            SentryManager.AddClassName(name).AddMethodName("setVideoPlayer").AddMessage("set video url:" + videoUrl).AddBreadcrumb();
        }


        private IEnumerator planeMediaPlayerOpen(MediaPlayer mp)
        {
            while (!mp.VideoOpened)
            {
                yield return null;
            }

            Debug.Log("video open!");
            videoPrepareCompleted();
        }

        private IEnumerator videoPlayerFinish(MediaPlayer mp)
        {
            // Polls Control.IsFinished each frame; when it turns true,
            // DataPlayManager.adjustVideoTime is called once.
            while (!mp.Control.IsFinished())
            {
                yield return null;
            }

            Debug.Log("video finish!");

            dataPlayManager.adjustVideoTime();
        }

        private void setImageAndMaterial(MediaData mediaData, GameObject board)
        {
            // Three checks in order (file exists, file not empty, matching material found); each
            // failure reports to SentryManager and leaves the board unchanged.
            if (File.Exists(mediaData.filePath))
            {
                byte[] byteTexture = System.IO.File.ReadAllBytes(mediaData.filePath);
                if (byteTexture.Length != 0)
                {
                    if (getMaterialOfCurrentBoard(board) != null)
                    {
                        // The 0x0 size is only a starting value; LoadImage resizes the texture to
                        // the image's own dimensions.
                        Texture2D tex = new Texture2D(0, 0);
                        tex.LoadImage(byteTexture);
                        // The texture goes onto the inspector material asset, which is then
                        // assigned to the renderer in place of the material it held.
                        getMaterialOfCurrentBoard(board).SetTexture("_MainTex", tex);
                        board.GetComponent<MeshRenderer>().material = getMaterialOfCurrentBoard(board);
                        SentryManager.AddClassName(name).AddMethodName("setImageAndMaterial").AddMessage("Texture set Success").AddBreadcrumb();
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

        private void videoPrepareCompleted()
        {
            // Marks the watcher held by DataPlayManager; planeMediaPlayerOpen calls this once per
            // opened video.
            dataPlayManager.videoPrepareWatcher.setVideoPrepared();
        }


        private Material getMaterialOfCurrentBoard(GameObject board)
        {
            // Reading renderer.material gives a per-renderer instance whose name carries an
            // "(Instance)" suffix, hence StartsWith rather than equality. Checks run in the listed
            // order and the first prefix match wins, so a material whose name is a prefix of a
            // later one's hides it.
            if (board.GetComponent<MeshRenderer>().material.name.StartsWith(fixedImageMaterial1.name))
            {
                return fixedImageMaterial1;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(fixedImageMaterial2.name))
            {
                return fixedImageMaterial2;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(fixedImageMaterial3.name))
            {
                return fixedImageMaterial3;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(sphereImageMaterial1.name))
            {
                return sphereImageMaterial1;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(sphereImageMaterial2.name))
            {
                return sphereImageMaterial2;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(sphereImageMaterial3.name))
            {
                return sphereImageMaterial3;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(vrImageMaterial1.name))
            {
                return vrImageMaterial1;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(vrImageMaterial2.name))
            {
                return vrImageMaterial2;
            }
            else if (board.GetComponent<MeshRenderer>().material.name.StartsWith(vrImageMaterial3.name))
            {
                return vrImageMaterial3;
            }
            else
            {
                // No match reports an error and returns null, which setImageAndMaterial treats as
                // a failure.
                SentryManager.sendError("[DataPlayViewManager][getMaterialOfBoard] return null");
                return null;
            }
        }

        //------------用語化のためにstoreの実装追加--------------
        public void videoPlay(GameObject board)
        {
            // Playback calls are passed to VideoPlayerStore with the board as the key; this class
            // keeps no player state of its own.
            SentryManager.AddClassName(name).AddMethodName("VideoPlayer").AddMessage("Video Play").AddBreadcrumb();
            VideoPlayerStore.Instance.Play(board);
        }

        public float getVideoTime(GameObject board)
        {
            // The board is registered with the store first, because getCurrentVideoTime takes no
            // board and reads from the store's registered player.
            VideoPlayerStore.Instance.addVideoPlayer(board);
            return VideoPlayerStore.Instance.getCurrentVideoTime();
        }

        public void setVideoTime(GameObject board, float currentVideoPlayingTime)
        {
            SentryManager.AddClassName(name).AddMethodName("setVideoTime").AddMessage("setVideoTime time:" + currentVideoPlayingTime).AddBreadcrumb();
            // Pairs with getVideoTime: a time read there can be passed back here to resume from
            // the same point.
            VideoPlayerStore.Instance.Seek(currentVideoPlayingTime, board);
        }

        public void videoStop(GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("videoStop").AddMessage("videoStop").AddBreadcrumb();
            VideoPlayerStore.Instance.Stop(board);
        }

        public void videoPause(GameObject board)
        {
            SentryManager.AddClassName(name).AddMethodName("videoPause").AddMessage("pause").AddBreadcrumb();
            VideoPlayerStore.Instance.Pause(board);
        }
        //--------------------------canvasChange----------------------
        public void viewChangeToResultTransferView()
        {
            Debug.Log("resultTransfer canvas on");
            // The data play canvas is hidden and the result canvas shown before sending starts, so
            // the result view is on screen while ResultTransferManager sends.
            DataPlayCanvas.SetActive(false);
            ResultTransferCanvas.SetActive(true);

            resultTransferManager.sendExperimentDataToWeb();
        }
    }
}
