// Stand-in for AVPro Video's IMediaInfo: what MediaPlayer.Info tells about the opened video.
namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaInfo
    {
        float GetDurationMs();
        float GetVideoFrameRate();
    }
}
