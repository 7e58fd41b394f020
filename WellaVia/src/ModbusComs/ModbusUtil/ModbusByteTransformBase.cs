/*
 * Pads string bytes for Modbus so that text always fills whole 16-bit registers. When the base
 * transform gives an odd number of bytes, the string is encoded again with a trailing NUL char.
 * The HuiChuan subclass always reports CDAB as its order.
 */
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.ModbusComs.ModbusUtil
{
    /// <summary>
    /// Modbus的字节转换：字符串每个寄存器两个字符，不足一个寄存器的补0
    /// </summary>
    public class ModbusByteTransformBase : ByteTransformBase
    {
        public override byte[] GetBytes(string value)
        {
            byte[] bytes = base.GetBytes(value);
            return bytes.Length % 2 == 0 ? bytes : base.GetBytes(value + "\0");
        }
    }

    /// <summary>
    /// 汇川PLC的字节转换：32/64位数据总是低字在前（CDAB）
    /// </summary>
    public class ModbusHuiChuanByteTransformBase : ModbusByteTransformBase
    {
        public override EndianType EndianType
        {
            get => EndianType.CDAB;
            // The setter is empty, so assigning any EndianType leaves the getter at CDAB.
            set { }
        }
    }
}
