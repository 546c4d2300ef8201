/// <summary>
/// MIMEType

/// </summary>
public class MimeType
{
    /// <summary>
    /// 이미지 PNG 파일이다.
    /// </summary>
    public const string IMAGE_PNG = "image/png";
    public const string IMAGE_JPEG = "image/jpeg";

    /// <summary>
    /// 비디오 mp4 파일이다.
    /// </summary>
    public const string VIDEO_MP4 = "video/mp4";

    public const string VIDEO_QUICKTIME = "video/quicktime";

    /// <summary>
    /// Bare subtype names without the image/ or video/ prefix; MOV pairs with video/quicktime.
    /// </summary>
    public const string PNG = "png";
    public const string JPEG = "jpeg";
    public const string MP4 = "mp4";
    public const string MOV = "mov";

}
