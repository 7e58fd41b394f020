/*
 * Holds one shared table that maps Modbus exception codes to Chinese texts. Its indexer never
 * throws: a code not in the table, such as 0x09, gives a generated text with the code in decimal
 * ("未知异常码:9").
 */
using System.Collections.Generic;

namespace WellaVia.ModbusComs.ModbusUtil
{
    /// <summary>
    /// Modbus异常码的说明
    /// </summary>
    public static class ModbusErrors
    {
        public static ModbusErrorTexts Errors { get; } = new ModbusErrorTexts
        {
            { 0x01, "非法功能码" },
            { 0x02, "非法数据地址" },
            { 0x03, "非法数据值" },
            { 0x04, "从站设备故障" },
            { 0x05, "确认，请求需要较长时间处理" },
            { 0x06, "从站设备忙" },
            { 0x07, "否定确认" },
            { 0x08, "存储奇偶性差错" },
            { 0x0A, "网关路径不可用" },
            { 0x0B, "网关目标设备响应失败" },
        };
    }

    /// <summary>
    /// 异常码说明表，未知的异常码也给出说明
    /// </summary>
    public sealed class ModbusErrorTexts : Dictionary<byte, string>
    {
        /// <summary>
        /// This `new` indexer hides the Dictionary one only when it is called through a
        /// ModbusErrorTexts reference. Through a Dictionary&lt;byte, string&gt; reference, a
        /// missing key still throws KeyNotFoundException.
        /// </summary>
        public new string this[byte code] => TryGetValue(code, out var text) ? text : $"未知异常码:{code}";
    }
}
