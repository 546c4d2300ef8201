// Stand-in for AVPro Video's IMediaControl: the playback controls that MediaPlayer.Control gives.
namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsFinished();
        float GetCurrentTimeMs();
        void Play();
        void Pause();
        void Stop();
        void Seek(float timeMs);
        void SetVolume(float volume);
    }
}
