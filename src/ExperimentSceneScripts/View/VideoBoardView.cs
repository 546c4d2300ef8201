/*
 * Opens a video file for a board when the DataPlayViewModel sends one of three draw keys, with a
 * media sequence number in data1 and the board in data2. Fixed and VR boards are first sized and
 * placed from the media's start and end fractions, and sphere boards are not. setVideoPlayer hands
 * the file path and board to the VideoPlayerStore singleton, then starts two coroutines on its
 * player. One reports to the view model's videoPrepareWatcher once the video opens, and the other
 * calls adjustVideoTime once playback finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExperimentSceneScripts.ViewModel;
using ExperimentSceneScripts.Utils;
using RenderHeads.Media.AVProVideo;

namespace ExperimentSceneScripts.View
{
    public class VideoBoardView : PublicScripts.View
    {
        private DataPlayViewModel dataPlayViewModel;

        private void Awake()
        {
            initViewModel();
        }

        private void Start()
        {

        }

        public override void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null)
        {
            switch (notiString)
            {
                case "DRAW_FIXED_VIDEO_AT_BOARD":
                    drawFixedVideo((int)data1, (GameObject)data2);
                    break;
                case "DRAW_VR_VIDEO_AT_BOARD":
                    drawVrVideo((int)data1, (GameObject)data2);
                    break;
                case "DRAW_SPHERE_VIDEO_AT_BOARD":
                    drawSphereVideo((int)data1, (GameObject)data2);
                    break;
            }
        }

        private void drawFixedVideo(int mediaSeq, GameObject board)
        {
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransform = board.GetComponent<RectTransform>();
            // Same layout as fixed images: startX 0.25 and endX 0.75 at 1920 pixels give a width
            // of 960 centered at x 960, and y is negative so the board runs downward from its
            // anchor.
            Vector3 scaled = new Vector3((mediaData.endX - mediaData.startX) * Camera.main.pixelWidth, (mediaData.endY - mediaData.startY) * Camera.main.pixelHeight, 1);

            rectTransform.localScale = scaled;
            rectTransform.anchoredPosition = new Vector3(Camera.main.pixelWidth * mediaData.startX + scaled.x / 2, -Camera.main.pixelHeight * mediaData.startY - scaled.y / 2, 1f);

            setVideoPlayer(mediaData.filePath, board);
        }

        private void drawVrVideo(int mediaSeq, GameObject board)
        {
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            RectTransform rectTransform = board.GetComponent<RectTransform>();

            // scaleByPixel is about 3.20 (11 × tan 55.5° / 5), so widths and heights do not depend
            // on screen size while positions still do.
            float hFovInDegrees = 111;
            float scaleByPixel = 11 * Mathf.Tan((hFovInDegrees / 2) * Mathf.Deg2Rad) / 5;
            Vector3 scaled = new Vector3((mediaData.endX - mediaData.startX) * 9 * scaleByPixel, (mediaData.endY - mediaData.startY) * 10 * scaleByPixel, 1);

            rectTransform.localScale = scaled;
            rectTransform.anchoredPosition = new Vector3(Camera.main.pixelWidth * mediaData.startX + scaled.x / 2, -Camera.main.pixelHeight * mediaData.startY - scaled.y / 2, 1);

            setVideoPlayer(mediaData.filePath, board);
        }

        private void drawSphereVideo(int mediaSeq, GameObject board)
        {
            MediaData mediaData = MediaDataUtil.getMedia(mediaSeq);

            setVideoPlayer(mediaData.filePath, board);
        }




        public override void initViewModel()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            addListener(dataPlayViewModel);
        }

        /// <summary>
        /// The player is read from the store right after opening, so both coroutines watch
        /// whichever player getVideoPlayer returns at that moment; coroutines from earlier calls
        /// are not stopped here and keep polling their own player.
        /// </summary>
        private void setVideoPlayer(string videoUrl, GameObject board)
        {
            Singleton<VideoPlayerStore>.Instance.OpenVideoFromFile(videoUrl, board);

            MediaPlayer mp = Singleton<VideoPlayerStore>.Instance.getVideoPlayer();


            // Both coroutines run on this MonoBehaviour, so they end if its GameObject is
            // deactivated or destroyed, and their notifications are then never sent.
            StartCoroutine(planeMediaPlayerOpen(mp));
            StartCoroutine(videoPlayerFinish(mp));

            SentryManager.AddClassName(this.name).AddMethodName("setVideoPlayer").AddMessage("set video url:" + videoUrl).AddBreadcrumb();
        }

        private IEnumerator planeMediaPlayerOpen(RenderHeads.Media.AVProVideo.MediaPlayer mp)
        {
            // Polls once per frame; if the video never opens, this loop never ends.
            while (!mp.VideoOpened)
            {
                yield return null;
            }

            Debug.Log("video open!");
            videoPrepareCompleted();
        }

        private void videoPrepareCompleted()
        {
            dataPlayViewModel.videoPrepareWatcher.setVideoPrepared();
        }

        private IEnumerator videoPlayerFinish(RenderHeads.Media.AVProVideo.MediaPlayer mp)
        {
            // Starts polling at once, before the video has opened.
            while (!mp.Control.IsFinished())
            {
                yield return null;
            }

            Debug.Log("video finish!");

            dataPlayViewModel.adjustVideoTime();
        }
    }
}
