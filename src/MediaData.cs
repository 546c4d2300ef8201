using UnityEngine;

/// <summary>
/// Scene 데이터
/// type == 1
/// </summary>
[System.Serializable]
public class MediaData
{
    /// <summary>
    /// Scene의 아이디
    /// </summary>
	public string sceneId;
    /// <summary>
    /// Scene의 순서
    /// </summary>
	public int seq;
    /// <summary>
    /// Scene이 이미지인지 비디오인지에 대한 Scene type
    /// </summary>
	public string mediaType;
    /// <summary>
    /// 구현할 3D 화면 타입 (fixed, sphere, vr)
    /// </summary>
	public string sceneType;
    /// <summary>
    /// 파일의 경로
    /// </summary>
	public string filePath;
    /// <summary>
    /// 이미지가 유지될 시간, 비디오이면 0
    /// </summary>
	public float time;

    /// <summary>
    /// 비디오 처음 시작 지점의 x좌표
    /// type == 2
    /// </summary>
    public float startX;

    /// <summary>
    /// 비디오 처음 시작 지점의 y좌표
    /// type == 2
    /// </summary>
    public float startY;

    /// <summary>
    /// 비디오 끝 지점의 x좌표
    /// type == 2
    /// </summary>
    public float endX;

    /// <summary>
    /// 비디오 끝 지점의 y좌표
    /// type == 2
    /// </summary>
    public float endY;

    /// <summary>
    /// Camera 보정
    /// type == 2
    /// </summary>
    public bool useCalibration;
}
