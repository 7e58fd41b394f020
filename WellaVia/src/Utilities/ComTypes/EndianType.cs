/*
 * Word and byte orders for 32- and 64-bit values. Each Description gives the order in ABCD letters
 * for display.
 */
using System.ComponentModel;

namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// 32/64位数据的字节顺序（16位数据始终高字节在前）
    /// </summary>
    public enum EndianType
    {
        [Description("大端，ABCD")]
        ABCD,
        [Description("大端，字内字节交换，BADC")]
        BADC,
        [Description("小端，字内字节交换，CDAB")]
        CDAB,
        [Description("小端，DCBA")]
        DcbaLittleEndian,
        [Description("16位ABCD，32/64位DCBA")]
        ABCD_DCBA
    }
}
