namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {
        Plc
    }
}
