namespace Application.Share.Types
{
    /// <summary>
    /// Stage names reported through StateEvent; members keep their Chinese identifiers as declared.
    /// The English names used by publishers and subscribers are the same stages.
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
        CameraClear,

        DeviceCommunication = 流水线,
        FLInpositionSgin = 到位信号,
        FLReleaseSign = 放行信号,
        FlowLineControl = 开始流程,
        Camera = 相机1,
        Camera2 = 相机2,
        Camera3 = 相机3,
        CameraState1 = 相机1,
        CameraState2 = 相机2,
        CameraState3 = 相机3,
    }
}
