/*
 * Catalogue of PLC choices. Each member's Description is its display name, and its ProtocolType
 * attribute is the protocol it uses. The five Siemens members all use S7 and take their names from
 * SiemensPlcType through nameof, so renaming a SiemensPlcType member also changes its name here.
 */
using System.ComponentModel;
using WellaVia.Utilities.Attributes;

namespace WellaVia.Utilities.ComTypes
{
    /// <summary>
    /// PLC设备目录：Description是设备名称（西门子的名称即SiemensPlcType），ProtocolType是所用协议
    /// </summary>
    [DeviceType(DeviceType.Plc)]
    public enum PlcDevice
    {
        [Description("ModbusTcp"), ProtocolType(ProtocolType.ModbusTcp)]
        ModbusTcp,
        [Description("HuiChuanModbusTcp"), ProtocolType(ProtocolType.HuiChuanModbusTcp)]
        HuiChuanModbusTcp,
        [Description(nameof(SiemensPlcType.S7200)), ProtocolType(ProtocolType.S7)]
        S7200,
        [Description(nameof(SiemensPlcType.S7200Smart)), ProtocolType(ProtocolType.S7)]
        S7200Smart,
        [Description(nameof(SiemensPlcType.S7300)), ProtocolType(ProtocolType.S7)]
        S7300,
        [Description(nameof(SiemensPlcType.S71200)), ProtocolType(ProtocolType.S7)]
        S71200,
        [Description(nameof(SiemensPlcType.S71500)), ProtocolType(ProtocolType.S7)]
        S71500
    }
}
