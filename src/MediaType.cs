/// <summary>
/// Two media kinds with lowercase names; image is 0, the default.
/// </summary>
public enum MediaType {
   image, video
};
