namespace Application.Share.Types
{
    /// <summary>
    /// 分档机：Grading1 / Grading2 即档位的 DeviceIndex 1 / 2
    /// </summary>
    public enum GradingDeviceType
    {
        TopSide = 0,
        Grading1 = 1,
        Grading2 = 2,
    }
}
