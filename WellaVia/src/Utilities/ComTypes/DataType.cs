/*
 * The members match the summary's areas in order: Output is coils, and Input is discrete inputs.
 */
namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// 数据区：线圈、离散输入、保持寄存器、输入寄存器
    /// </summary>
    public enum DataType
    {
        Output,
        Input,
        Holding,
        InputRegister
    }
}
