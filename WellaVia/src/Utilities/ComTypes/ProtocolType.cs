/*
 * Protocols a device can use. Description is the name shown, in Chinese for the HuiChuan and
 * Siemens entries.
 */
using System.ComponentModel;

namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// 通讯协议，Description是界面上显示的名称
    /// </summary>
    public enum ProtocolType
    {
        [Description("ModbusTcp")]
        ModbusTcp,
        [Description("汇川ModbusTcp")]
        HuiChuanModbusTcp,
        [Description("西门子S7")]
        S7,
        [Description("Tcp")]
        Tcp
    }
}
