/// <summary>
/// 大理英利到位信号：仅当 EapConfig.UseGaltavoArrived 为 true 时由流水线读取；该开关固定为 false，
/// 信号来源不在本程序中，因此读取时报错（轮询把错误记入日志）。
/// </summary>
public static class GaltaVo
{
    public static int Arrived() => throw new NotSupportedException("GaltaVo arrival signal is not part of this program");
}
