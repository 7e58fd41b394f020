/*
 * Numbers the process states in bands of ten, so each stage has its own range.
 */
namespace Prirelin.Wpf.Barcodes.Assets.Enums
{
    public enum EProcessState
    {
        空闲,

        到位信号 = 10,

        扫码1 = 20,

        /// <summary>
        /// The following members take implicit values counting up from 20, so they run from 21 to
        /// 27 and stay below the explicit 30.
        /// </summary>
        扫码2,

        扫码3,

        扫防伪码,

        读取PLC条码1,

        读取PLC条码2,

        读取PLC条码3,

        读取PLC防伪,

        反馈MES = 30,

        放行 = 40,

        记录 = 50,

        更新组件状态 = 60,

        /// <summary>
        /// 分档放行：等待分档机取走组件(产线状态复位)
        /// </summary>
        扫描条码组件 = 70

    }
}
