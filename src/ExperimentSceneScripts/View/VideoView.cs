/*
 * Passes playback commands from the DataPlayViewModel to the VideoPlayerStore singleton: seek,
 * play, pause and stop, each for the board GameObject in data1. Awake finds the view model and
 * passes it to addListener.
 */
using UnityEngine;
using ExperimentSceneScripts.ViewModel;
using UnityEngine.Video;
using RenderHeads.Media.AVProVideo;

namespace ExperimentSceneScripts.View
{
    public class VideoView : PublicScripts.View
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
                case "SET_VIDEO_TIME":
                    // data2 is unboxed as float, so the time must be boxed as exactly a float; a
                    // boxed double or int throws InvalidCastException.
                    setVideoTime((GameObject)data1, (float)data2);
                    break;
                case "SET_VIDEO_PLAY":
                    setVideoPlay((GameObject)data1);
                    break;
                case "SET_VIDEO_PAUSE":
                    setVideoPause((GameObject)data1);
                    break;
                case "SET_VIDEO_STOP":
                    setVideoStop((GameObject)data1);
                    break;
            }
        }

        private void setVideoTime(GameObject board, float time)
        {
            Singleton<VideoPlayerStore>.Instance.Seek(time, board);
        }

        private void setVideoPlay(GameObject board)
        {
            Singleton<VideoPlayerStore>.Instance.Play(board);
        }

        private void setVideoPause(GameObject board)
        {
            Singleton<VideoPlayerStore>.Instance.Pause(board);
        }

        private void setVideoStop(GameObject board)
        {
            Singleton<VideoPlayerStore>.Instance.Stop(board);
        }


        public override void initViewModel()
        {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
            addListener(dataPlayViewModel);
        }
    }
}
