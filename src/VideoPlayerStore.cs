/*
 * Holds one MediaPlayer reference shared through the singleton and wraps playback, seeking, timing
 * and frame queries on it. Each method that takes a board first looks up the MediaPlayer on the
 * board's second child and stores it, then calls the parameterless form. The stored player
 * therefore stays set for later calls. Playback calls record a Sentry breadcrumb first, so the
 * board forms record two. Time queries return -1 while no player is stored.
 */
using PublicScripts;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

public class VideoPlayerStore : Singleton<VideoPlayerStore> {

    private MediaPlayer mediaPlayer;
    /// <summary>
    /// Holds the value given to setVideoDuration, which is separate from the player's own length
    /// that getVideoEndTime reads.
    /// </summary>
    private int videoDuration;

    public bool isMediaPlayerNotNull() {
        return mediaPlayer != null;
    }

    public bool isMediaPlayerNull() {
        return mediaPlayer == null;
    }
    
    public void setVideoPlayer(MediaPlayer mp) {
        mediaPlayer = mp;
    }
    
    public MediaPlayer getVideoPlayer() {
        return mediaPlayer;
    }

    public void removeVideoPlayer() {
        mediaPlayer = null;
    }

    public bool IsPlaying() {
        // Gives false with no player, while isVideoFinished gives true with no player, so a
        // missing player counts as finished but not playing.
        return mediaPlayer != null && mediaPlayer.Control.IsPlaying();
    }

    public bool isVideoFinished() {
        return mediaPlayer == null || mediaPlayer.Control.IsFinished();
    }

    public int getVideoDuration() {
        // The stored duration is reported only while a player is set, and removing the player does
        // not clear it, so it returns once a new player is set.
        if (mediaPlayer != null) {
            return videoDuration;
        }

        return -1;
    }

    public void setVideoDuration(int duration) {
        // Ignored, with a log line, while no player is set, so call it after addVideoPlayer or
        // setVideoPlayer.
        if (mediaPlayer != null) {
            videoDuration = duration;
        } else {
            Debug.Log("videoPlayer null");
        }
    }

    public int getCurrentVideoTime(GameObject board) {
        addVideoPlayer(board);
        return getCurrentVideoTime();
    }

    public int getCurrentVideoTime() {
        if (mediaPlayer != null) {
            // Milliseconds from the player, rounded down: 1234.9 ms gives 1234.
            return Mathf.FloorToInt(mediaPlayer.Control.GetCurrentTimeMs());
        }

        return -1;
    }

    public int getVideoEndTime(GameObject board) {
        addVideoPlayer(board);
        return getVideoEndTime();
    }

    public int getVideoEndTime() {
        if (mediaPlayer != null) {
            // The total length in milliseconds, rounded down the same way as the current time.
            return Mathf.FloorToInt(mediaPlayer.Info.GetDurationMs());
        }

        return -1;
    }

    /// <summary>
    /// Expects the MediaPlayer on the board's second child, at index 1. If there are fewer than two
    /// children or no component is there, it logs an error and keeps the previous player, so later
    /// calls act on that one.
    /// </summary>
    public void addVideoPlayer(GameObject board) {
        if (board.transform.childCount < 2) {
            Debug.LogError("Not exist MediaPlayer");
            return;
        }

        if (board.transform.GetChild(1).GetComponent<MediaPlayer>() != null) {
            setVideoPlayer(board.transform.GetChild(1).GetComponent<MediaPlayer>());
        } else {
            Debug.LogError("Not exist MediaPlayer");
        }
    }

    /// <summary>
    /// Does the same lookup as addVideoPlayer without logging. A second child with no MediaPlayer
    /// clears the stored player, while a board with fewer than two children leaves it unchanged.
    /// </summary>
    public void checkVideoPlayer(GameObject board) {
        if (board.transform.childCount < 2) {
            return;
        }

        if (board.transform.GetChild(1).GetComponent<MediaPlayer>() != null) {
            setVideoPlayer(board.transform.GetChild(1).GetComponent<MediaPlayer>());
        } else {
            removeVideoPlayer();
        }
    }

    public void Play(GameObject board) {
        // This breadcrumb is labelled with this object's name; Play then adds its own.
        SentryManager.AddClassName(name)
            .AddMethodName("VideoPlayer")
            .AddMessage("Video Play")
            .AddBreadcrumb();
        
        // If the lookup fails, whatever player was stored before is the one started.
        addVideoPlayer(board);
        Play();
    }

    public void Play() {
        SentryManager.AddClassName("VideoPlayerStore")
            .AddMethodName("Play")
            .AddMessage("Video Play")
            .AddBreadcrumb();
        
        // Ignored while no player is set; addVideoPlayer has logged the missing one.
        if (mediaPlayer != null) {
            mediaPlayer.Control.Play();
        }
    }

    public void Pause(GameObject board) {
        SentryManager.AddClassName(name)
            .AddMethodName("videoPause")
            .AddMessage("pause")
            .AddBreadcrumb();
        
        addVideoPlayer(board);
        Pause();
    }

    public void Pause() {
        SentryManager.AddClassName("VideoPlayerStore")
            .AddMethodName("Pause")
            .AddMessage("Video Pause")
            .AddBreadcrumb();
        
        if (mediaPlayer != null) {
            mediaPlayer.Control.Pause();
        }
    }
    
    public void Stop(GameObject board) {
        SentryManager.AddClassName(name)
            .AddMethodName("videoPause")
            .AddMessage("stop")
            .AddBreadcrumb();
        
        // Stops the player stored after the lookup, which is the previous one if the board has
        // none.
        addVideoPlayer(board);
        Stop();
    }

    public void Stop() {
        SentryManager.AddClassName("VideoPlayerStore")
            .AddMethodName("Stop")
            .AddMessage("Video Stop")
            .AddBreadcrumb();
        
        if (mediaPlayer != null) {
            mediaPlayer.Control.Stop();
        }
    }

    public void OpenVideoFromFile(string videoUrl, GameObject board) {
        Debug.Log("open video from file");
        
        addVideoPlayer(board);
        // Opening goes to the stored player; a failed open only writes a log line.
        if (!OpenVideoFromFile(videoUrl)) {
            Debug.Log("video open Fail! ");
        }
    }
    
    public bool OpenVideoFromFile(string path)
    {
        // Opens the path as an absolute path or URL with autoplay off, so Play has to be called
        // separately. A stored player is required.
        return mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, path, false);
    }

    public bool isVideoOpened() {
        // A stored player is required.
        return mediaPlayer.VideoOpened;
    }

    public void Seek(float targetTime, GameObject board) {
        SentryManager.AddClassName(name)
            .AddMethodName("setVideoTime")
            .AddMessage("setVideoTime time:" + targetTime)
            .AddBreadcrumb();

        addVideoPlayer(board);
        Seek(targetTime);
    }

    public void Seek(float targetTime) {
        SentryManager.AddClassName("VideoPlayerStore")
            .AddMethodName("Seek")
            .AddMessage("Seek Video")
            .AddBreadcrumb();
        
        if (mediaPlayer != null) {
            // The target time is passed to the player unchanged.
            mediaPlayer.Control.Seek(targetTime);
        }
    }

    /// <summary>
    /// The frame index at the current time: 2000 ms at 30 fps gives 60.
    /// </summary>
    public int getVideoFrame2() {
        if (mediaPlayer != null) {
            var currentMs = mediaPlayer.Control.GetCurrentTimeMs();
            var frameRate = getVideoFrameRate2();
            return Mathf.FloorToInt(currentMs * frameRate / 1000f);
        }
        
        return -1;
    }
    
    public int getVideoLastFrame2() {
        // At 30 fps a 10500 ms video gives 315, and if the frame rate is reported as 0 the result
        // is 0.
        if (mediaPlayer != null) {
            var endMs = mediaPlayer.Info.GetDurationMs();
            var frameRate = getVideoFrameRate2();
            // Same seconds-times-fps as getVideoFrame2.
            return Mathf.FloorToInt(endMs * frameRate / 1000f);
        }
        
        return -1;
    }



    public float getVideoFrameRate2() {
        if (mediaPlayer != null) {
            return mediaPlayer.Info.GetVideoFrameRate();
        }
            
        // 0 means no player.
        return 0f;
    }

    public void setVideoVolumn(float volumnValue) {
        // The value is passed to the player unchanged; nothing happens without a player.
        if (mediaPlayer != null) {
            mediaPlayer.Control.SetVolume(volumnValue);
        }
    }

}
