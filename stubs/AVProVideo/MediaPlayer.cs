// Stand-in for AVPro Video's MediaPlayer: OpenVideoFromFile reads the MP4 file's header (duration
// from moov/mvhd, frame rate from the video track); VideoOpened turns true on the next frame; the
// playback position advances with UnityEngine.Time while playing and the video is finished at its
// end. No pictures are decoded.
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Control and Info are the same Playback object; each OpenVideoFromFile closes it first, which
    /// bumps its generation, so a ready callback posted for an earlier open sees a different
    /// generation and neither marks the player opened nor starts it.
    /// </summary>
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL
        }

        private readonly Playback playback = new Playback();

        public IMediaControl Control => playback;

        public IMediaInfo Info => playback;

        public bool VideoOpened => playback.opened;

        /// <summary>
        /// The location argument is ignored here, unlike AVPro Video, where it picks the folder
        /// that a relative path is resolved against.
        /// </summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            playback.Close();
            string file = path;
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                file = uri.LocalPath;
            }
            Mp4Header header;
            try
            {
                header = Mp4Header.Read(file);
            }
            catch (Exception e)
            {
                Debug.LogError("[AVPro] cannot open " + path + ": " + e.Message);
                return false;
            }
            Debug.Log("[AVPro] opened " + path + " (" + header.durationMs + " ms, " + header.frameRate + " fps)");
            int generation = playback.Load(header);
            // Like the real player, the video is ready only on a later frame.
            Engine.Post(() =>
            {
                if (playback.generation == generation)
                {
                    playback.opened = true;
                    if (autoPlay)
                    {
                        playback.Play();
                    }
                }
            });
            return true;
        }

        private class Playback : IMediaControl, IMediaInfo
        {
            public int generation;
            public bool opened;
            private bool loaded;
            private float durationMs;
            private float frameRate;
            private bool playing;
            private float positionMs;
            private float playStartTime;

            public void Close()
            {
                generation++;
                opened = false;
                loaded = false;
                playing = false;
                positionMs = 0f;
                durationMs = 0f;
                frameRate = 0f;
            }

            public int Load(Mp4Header header)
            {
                loaded = true;
                durationMs = header.durationMs;
                frameRate = header.frameRate;
                return generation;
            }

            public bool IsPlaying() => playing && !IsFinished();

            public bool IsFinished() => loaded && GetCurrentTimeMs() >= durationMs;

            public float GetCurrentTimeMs()
            {
                if (!playing)
                {
                    return positionMs;
                }
                return Math.Min(durationMs, positionMs + (Time.time - playStartTime) * 1000f);
            }

            public void Play()
            {
                if (!loaded || playing)
                {
                    return;
                }
                playing = true;
                playStartTime = Time.time;
            }

            public void Pause()
            {
                positionMs = GetCurrentTimeMs();
                playing = false;
            }

            public void Stop()
            {
                Pause();
            }

            public void Seek(float timeMs)
            {
                positionMs = Math.Max(0f, Math.Min(durationMs, timeMs));
                playStartTime = Time.time;
            }

            public void SetVolume(float value)
            {
                // No sound is played, so there is no volume to set.
            }

            public float GetDurationMs() => durationMs;

            public float GetVideoFrameRate() => frameRate;
        }
    }
}
