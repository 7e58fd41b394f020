namespace Application.Share.Types
{
    /// <summary>
    /// Stage names reported through StateEvent; members keep their Chinese identifiers as declared.
    /// </summary>
    public enum StateNameType
    {
        项目,

        硬件初始化,

        扫码枪,
        流水线,
        相机1,
        相机2,
        相机3,
        到位信号,

        放行信号,
        开始流程,
    }
}
