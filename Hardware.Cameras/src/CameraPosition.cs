namespace Hardware.Cameras
{
    /// <summary>
    /// 相机位置；未定义 (0) 表示所有相机
    /// </summary>
    public enum CameraPosition
    {
        未定义 = 0,
        Camera1,
        Camera2,
        Camera3,
        Left,
    }
}
